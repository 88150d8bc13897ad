namespace CyneTra.AssetModule
{
    public partial class frmFaultView
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmFaultView));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnScanVideo = new System.Windows.Forms.ToolStripButton();
            this.btnScanInspections = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSelectPipe = new System.Windows.Forms.ToolStripButton();
            this.btnScore = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnHoloView = new System.Windows.Forms.ToolStripButton();
            this.btnHeatMap = new System.Windows.Forms.ToolStripButton();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.grid = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSave,
            this.toolStripSeparator2,
            this.btnScanVideo,
            this.btnScanInspections,
            this.toolStripSeparator3,
            this.btnSelectPipe,
            this.btnScore,
            this.btnDelete,
            this.btnClear,
            this.toolStripSeparator1,
            this.btnHoloView,
            this.btnHeatMap,
            this.btnOptions});
            this.toolStrip1.Location = new System.Drawing.Point(10, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(960, 27);
            this.toolStrip1.TabIndex = 13;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnSave
            // 
            this.btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSave.Image = ((System.Drawing.Image)(resources.GetObject("btnSave.Image")));
            this.btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSave.Name = "btnSave";
            this.btnSave.Size = new System.Drawing.Size(29, 24);
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // btnScanVideo
            // 
            this.btnScanVideo.Image = ((System.Drawing.Image)(resources.GetObject("btnScanVideo.Image")));
            this.btnScanVideo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnScanVideo.Name = "btnScanVideo";
            this.btnScanVideo.Size = new System.Drawing.Size(107, 24);
            this.btnScanVideo.Text = "Scan Video";
            this.btnScanVideo.Click += new System.EventHandler(this.btnScanVideo_Click);
            // 
            // btnScanInspections
            // 
            this.btnScanInspections.Image = ((System.Drawing.Image)(resources.GetObject("btnScanInspections.Image")));
            this.btnScanInspections.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnScanInspections.Name = "btnScanInspections";
            this.btnScanInspections.Size = new System.Drawing.Size(142, 24);
            this.btnScanInspections.Text = "Scan Inspections";
            this.btnScanInspections.Click += new System.EventHandler(this.btnScanInspections_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            // 
            // btnSelectPipe
            // 
            this.btnSelectPipe.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectPipe.Image")));
            this.btnSelectPipe.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelectPipe.Name = "btnSelectPipe";
            this.btnSelectPipe.Size = new System.Drawing.Size(106, 24);
            this.btnSelectPipe.Text = "Select Pipe";
            this.btnSelectPipe.Click += new System.EventHandler(this.btnSelectPipe_Click);
            // 
            // btnScore
            // 
            this.btnScore.Image = ((System.Drawing.Image)(resources.GetObject("btnScore.Image")));
            this.btnScore.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnScore.Name = "btnScore";
            this.btnScore.Size = new System.Drawing.Size(70, 24);
            this.btnScore.Text = "Score";
            this.btnScore.Click += new System.EventHandler(this.btnScore_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.White;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(77, 24);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnClear
            // 
            this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
            this.btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(67, 24);
            this.btnClear.Text = "Clear";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnHoloView
            // 
            this.btnHoloView.Image = ((System.Drawing.Image)(resources.GetObject("btnHoloView.Image")));
            this.btnHoloView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnHoloView.Name = "btnHoloView";
            this.btnHoloView.Size = new System.Drawing.Size(98, 24);
            this.btnHoloView.Text = "HoloView";
            this.btnHoloView.Click += new System.EventHandler(this.btnHoloView_Click);
            // 
            // btnHeatMap
            // 
            this.btnHeatMap.Image = ((System.Drawing.Image)(resources.GetObject("btnHeatMap.Image")));
            this.btnHeatMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnHeatMap.Name = "btnHeatMap";
            this.btnHeatMap.Size = new System.Drawing.Size(99, 24);
            this.btnHeatMap.Text = "Heat Map";
            this.btnHeatMap.Click += new System.EventHandler(this.btnHeatMap_Click);
            // 
            // btnOptions
            // 
            this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
            this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.RightToLeftAutoMirrorImage = true;
            this.btnOptions.Size = new System.Drawing.Size(85, 24);
            this.btnOptions.Text = "Options";
            this.btnOptions.ToolTipText = "btnOptions";
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // grid
            // 
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.Location = new System.Drawing.Point(10, 27);
            this.grid.MainView = this.gridView1;
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(960, 523);
            this.grid.TabIndex = 14;
            this.grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            this.grid.ViewRegistered += new DevExpress.XtraGrid.ViewOperationEventHandler(this.grid_ViewRegistered);
            // 
            // gridView1
            // 
            this.gridView1.GridControl = this.grid;
            this.gridView1.Name = "gridView1";
            this.gridView1.RowCellClick += new DevExpress.XtraGrid.Views.Grid.RowCellClickEventHandler(this.gridView1_RowCellClick);
            this.gridView1.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridView1_CellValueChanged);
            // 
            // frmFaultView
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(980, 562);
            this.Controls.Add(this.grid);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmFaultView";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Digital Condition Inspection (DCI)";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmFaultView_FormClosing);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
