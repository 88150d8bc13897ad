namespace CyneTra.AssetModule.Report
{
    partial class frmAssetDetailReport
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAssetDetailReport));
            this.gridReport = new DevExpress.XtraGrid.GridControl();
            this.gridViewReport = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnSelect = new System.Windows.Forms.ToolStripButton();
            this.btnAllRecords = new System.Windows.Forms.ToolStripButton();
            this.btnSelectedRecords = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnCopy = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnDrawCOFLOF = new System.Windows.Forms.ToolStripButton();
            this.btnMap = new System.Windows.Forms.ToolStripButton();
            this.btnRiskMap = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuRiskColorCodeLOF = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRiskColorCodeCOF = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuRiskResetMap = new System.Windows.Forms.ToolStripMenuItem();
            this.btnPath = new System.Windows.Forms.ToolStripButton();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.gridReport)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gridReport
            // 
            this.gridReport.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridReport.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridReport.Location = new System.Drawing.Point(10, 27);
            this.gridReport.MainView = this.gridViewReport;
            this.gridReport.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridReport.Name = "gridReport";
            this.gridReport.Size = new System.Drawing.Size(967, 461);
            this.gridReport.TabIndex = 20;
            this.gridReport.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewReport});
            // 
            // gridViewReport
            // 
            this.gridViewReport.DetailHeight = 437;
            this.gridViewReport.GridControl = this.gridReport;
            this.gridViewReport.Name = "gridViewReport";
            this.gridViewReport.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.gridViewReport_CustomDrawCell);
            this.gridViewReport.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridViewReport_CellValueChanged);
            this.gridViewReport.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(this.gridViewReport_CustomColumnSort);
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSelect,
            this.btnAllRecords,
            this.btnSelectedRecords,
            this.toolStripSeparator4,
            this.btnCopy,
            this.toolStripSeparator1,
            this.btnZoom,
            this.btnDrawCOFLOF,
            this.btnMap,
            this.btnRiskMap,
            this.btnPath,
            this.btnOptions,
            this.toolStripSeparator2,
            this.btnDelete});
            this.toolStrip1.Location = new System.Drawing.Point(10, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(967, 27);
            this.toolStrip1.TabIndex = 22;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnSelect
            // 
            this.btnSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSelect.Image")));
            this.btnSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(29, 24);
            this.btnSelect.Text = "Select assets on the map";
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // btnAllRecords
            // 
            this.btnAllRecords.Image = ((System.Drawing.Image)(resources.GetObject("btnAllRecords.Image")));
            this.btnAllRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAllRecords.Name = "btnAllRecords";
            this.btnAllRecords.Size = new System.Drawing.Size(108, 24);
            this.btnAllRecords.Text = "All Records";
            this.btnAllRecords.ToolTipText = "Show all records";
            this.btnAllRecords.Click += new System.EventHandler(this.btnAllRecords_Click);
            // 
            // btnSelectedRecords
            // 
            this.btnSelectedRecords.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectedRecords.Image")));
            this.btnSelectedRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelectedRecords.Name = "btnSelectedRecords";
            this.btnSelectedRecords.Size = new System.Drawing.Size(147, 24);
            this.btnSelectedRecords.Text = "Selected Records";
            this.btnSelectedRecords.ToolTipText = "Show selected records only";
            this.btnSelectedRecords.Click += new System.EventHandler(this.btnSelectedRecords_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 27);
            // 
            // btnCopy
            // 
            this.btnCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnCopy.Image")));
            this.btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(67, 24);
            this.btnCopy.Text = "Copy";
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnZoom
            // 
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(73, 24);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_ClickAsync);
            // 
            // btnDrawCOFLOF
            // 
            this.btnDrawCOFLOF.Image = ((System.Drawing.Image)(resources.GetObject("btnMap.Image")));
            this.btnDrawCOFLOF.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDrawCOFLOF.Name = "btnDrawCOFLOF";
            this.btnDrawCOFLOF.Size = new System.Drawing.Size(156, 24);
            this.btnDrawCOFLOF.Text = "Create Map Display";
            this.btnDrawCOFLOF.Click += new System.EventHandler(this.btnDrawCOFLOF_Click);
            // 
            // btnMap
            // 
            this.btnMap.Image = ((System.Drawing.Image)(resources.GetObject("btnMap.Image")));
            this.btnMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMap.Name = "btnMap";
            this.btnMap.Size = new System.Drawing.Size(108, 24);
            this.btnMap.Text = "Color Code";
            this.btnMap.Click += new System.EventHandler(this.btnMap_Click);
            // 
            // btnRiskMap
            // 
            this.btnRiskMap.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuRiskColorCodeLOF,
            this.mnuRiskColorCodeCOF,
            this.toolStripSeparator3,
            this.mnuRiskResetMap});
            this.btnRiskMap.Image = ((System.Drawing.Image)(resources.GetObject("btnRiskMap.Image")));
            this.btnRiskMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRiskMap.Name = "btnRiskMap";
            this.btnRiskMap.Size = new System.Drawing.Size(123, 24);
            this.btnRiskMap.Text = "Color Code";
            this.btnRiskMap.ButtonClick += new System.EventHandler(this.btnRiskMap_ButtonClick);
            // 
            // mnuRiskColorCodeLOF
            // 
            this.mnuRiskColorCodeLOF.Name = "mnuRiskColorCodeLOF";
            this.mnuRiskColorCodeLOF.Size = new System.Drawing.Size(198, 26);
            this.mnuRiskColorCodeLOF.Text = "Color Code LOF";
            this.mnuRiskColorCodeLOF.Click += new System.EventHandler(this.mnuRiskColorCodeLOF_Click);
            // 
            // mnuRiskColorCodeCOF
            // 
            this.mnuRiskColorCodeCOF.Name = "mnuRiskColorCodeCOF";
            this.mnuRiskColorCodeCOF.Size = new System.Drawing.Size(198, 26);
            this.mnuRiskColorCodeCOF.Text = "Color Code COF";
            this.mnuRiskColorCodeCOF.Click += new System.EventHandler(this.mnuRiskColorCodeCOF_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(195, 6);
            // 
            // mnuRiskResetMap
            // 
            this.mnuRiskResetMap.Name = "mnuRiskResetMap";
            this.mnuRiskResetMap.Size = new System.Drawing.Size(198, 26);
            this.mnuRiskResetMap.Text = "Reset Map";
            this.mnuRiskResetMap.Click += new System.EventHandler(this.mnuRiskResetMap_Click);
            // 
            // btnPath
            // 
            this.btnPath.Image = ((System.Drawing.Image)(resources.GetObject("btnPath.Image")));
            this.btnPath.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPath.Name = "btnPath";
            this.btnPath.Size = new System.Drawing.Size(61, 24);
            this.btnPath.Text = "Path";
            this.btnPath.ToolTipText = "Decision path";
            this.btnPath.Click += new System.EventHandler(this.btnPath_Click);
            // 
            // btnOptions
            // 
            this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
            this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(85, 24);
            this.btnOptions.Text = "Options";
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // btnDelete
            // 
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(77, 24);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // frmAssetDetailReport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(987, 500);
            this.Controls.Add(this.gridReport);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmAssetDetailReport";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Report";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmAssetDetailReport_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.gridReport)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private DevExpress.XtraGrid.GridControl gridReport;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewReport;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.ToolStripButton btnDrawCOFLOF;
        private System.Windows.Forms.ToolStripButton btnMap;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnCopy;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.ToolStripSplitButton btnRiskMap;
        private System.Windows.Forms.ToolStripMenuItem mnuRiskColorCodeLOF;
        private System.Windows.Forms.ToolStripMenuItem mnuRiskColorCodeCOF;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem mnuRiskResetMap;
        private System.Windows.Forms.ToolStripButton btnPath;
        private System.Windows.Forms.ToolStripButton btnSelect;
        private System.Windows.Forms.ToolStripButton btnAllRecords;
        private System.Windows.Forms.ToolStripButton btnSelectedRecords;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton btnOptions;
    }
}
