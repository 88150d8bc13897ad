namespace CyneTra.AssetModule.RDII
{
    partial class frmEditRDIICal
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmEditRDIICal));
            this.toolStrip7 = new System.Windows.Forms.ToolStrip();
            this.btnDataExtration = new System.Windows.Forms.ToolStripButton();
            this.btnExtractedResults = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnRun = new System.Windows.Forms.ToolStripButton();
            this.btnRTKResults = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lstAssetID = new System.Windows.Forms.ListBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnRemoveJunction = new System.Windows.Forms.ToolStripButton();
            this.btnClearJunction = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.panel3 = new System.Windows.Forms.Panel();
            this.btnAddAsset = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.cmbAssetID = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbUHGroup = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.panel2 = new System.Windows.Forms.Panel();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.grid = new DevExpress.XtraGrid.GridControl();
            this.gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.btnAdd = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.btnRows = new System.Windows.Forms.ToolStripButton();
            this.btnCalculateField = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPlot = new System.Windows.Forms.ToolStripButton();
            this.toolStrip7.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.panel3.SuspendLayout();
            this.panel2.SuspendLayout();
            this.groupBox2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).BeginInit();
            this.toolStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip7
            // 
            this.toolStrip7.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip7.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnDataExtration,
            this.btnExtractedResults,
            this.toolStripSeparator4,
            this.btnRun,
            this.btnRTKResults,
            this.toolStripSeparator3,
            this.btnOptions});
            this.toolStrip7.Location = new System.Drawing.Point(10, 5);
            this.toolStrip7.Name = "toolStrip7";
            this.toolStrip7.Size = new System.Drawing.Size(777, 27);
            this.toolStrip7.TabIndex = 34;
            this.toolStrip7.Text = "toolStrip7";
            // 
            // btnDataExtration
            // 
            this.btnDataExtration.Image = ((System.Drawing.Image)(resources.GetObject("btnDataExtration.Image")));
            this.btnDataExtration.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDataExtration.Name = "btnDataExtration";
            this.btnDataExtration.Size = new System.Drawing.Size(135, 24);
            this.btnDataExtration.Text = "Data Extraction";
            this.btnDataExtration.ToolTipText = "Extract rainfall events and DWF patterns from the measurement data.";
            this.btnDataExtration.Click += new System.EventHandler(this.btnDataExtration_Click);
            // 
            // btnExtractedResults
            // 
            this.btnExtractedResults.Image = ((System.Drawing.Image)(resources.GetObject("btnExtractedResults.Image")));
            this.btnExtractedResults.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnExtractedResults.Name = "btnExtractedResults";
            this.btnExtractedResults.Size = new System.Drawing.Size(145, 24);
            this.btnExtractedResults.Text = "Extracted Results";
            this.btnExtractedResults.ToolTipText = "Rainfall events and DWF patterns.";
            this.btnExtractedResults.Click += new System.EventHandler(this.btnExtractedResults_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 27);
            // 
            // btnRun
            // 
            this.btnRun.Image = ((System.Drawing.Image)(resources.GetObject("btnRun.Image")));
            this.btnRun.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(135, 24);
            this.btnRun.Text = "Calibration Run";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // btnRTKResults
            // 
            this.btnRTKResults.Image = ((System.Drawing.Image)(resources.GetObject("btnRTKResults.Image")));
            this.btnRTKResults.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRTKResults.Name = "btnRTKResults";
            this.btnRTKResults.Size = new System.Drawing.Size(131, 24);
            this.btnRTKResults.Text = "Calibrated RTK";
            this.btnRTKResults.ToolTipText = "Calibrated RTK";
            this.btnRTKResults.Click += new System.EventHandler(this.btnRTKResults_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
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
            // panel1
            // 
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(10, 32);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(5);
            this.panel1.Size = new System.Drawing.Size(218, 454);
            this.panel1.TabIndex = 36;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lstAssetID);
            this.groupBox1.Controls.Add(this.toolStrip1);
            this.groupBox1.Controls.Add(this.panel3);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(5, 5);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(2, 2, 2, 0);
            this.groupBox1.Size = new System.Drawing.Size(208, 444);
            this.groupBox1.TabIndex = 36;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Target Unit Hydrograph";
            // 
            // lstAssetID
            // 
            this.lstAssetID.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstAssetID.FormattingEnabled = true;
            this.lstAssetID.ItemHeight = 20;
            this.lstAssetID.Location = new System.Drawing.Point(2, 215);
            this.lstAssetID.Name = "lstAssetID";
            this.lstAssetID.Size = new System.Drawing.Size(204, 229);
            this.lstAssetID.TabIndex = 5;
            this.lstAssetID.SelectedIndexChanged += new System.EventHandler(this.lstAssetID_SelectedIndexChanged);
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnRemoveJunction,
            this.btnClearJunction,
            this.toolStripSeparator2,
            this.btnZoom});
            this.toolStrip1.Location = new System.Drawing.Point(2, 188);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(204, 27);
            this.toolStrip1.TabIndex = 24;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnRemoveJunction
            // 
            this.btnRemoveJunction.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnRemoveJunction.Image = ((System.Drawing.Image)(resources.GetObject("btnRemoveJunction.Image")));
            this.btnRemoveJunction.ImageTransparentColor = System.Drawing.Color.White;
            this.btnRemoveJunction.Name = "btnRemoveJunction";
            this.btnRemoveJunction.Size = new System.Drawing.Size(29, 24);
            this.btnRemoveJunction.Text = "Delete";
            this.btnRemoveJunction.Click += new System.EventHandler(this.btnRemoveJunction_Click);
            // 
            // btnClearJunction
            // 
            this.btnClearJunction.Image = ((System.Drawing.Image)(resources.GetObject("btnClearJunction.Image")));
            this.btnClearJunction.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClearJunction.Name = "btnClearJunction";
            this.btnClearJunction.Size = new System.Drawing.Size(67, 24);
            this.btnClearJunction.Text = "Clear";
            this.btnClearJunction.Click += new System.EventHandler(this.btnClearJunction_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // btnZoom
            // 
            this.btnZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(29, 24);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.btnAddAsset);
            this.panel3.Controls.Add(this.label3);
            this.panel3.Controls.Add(this.cmbAssetID);
            this.panel3.Controls.Add(this.label2);
            this.panel3.Controls.Add(this.cmbUHGroup);
            this.panel3.Controls.Add(this.label1);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(2, 22);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(204, 166);
            this.panel3.TabIndex = 4;
            // 
            // btnAddAsset
            // 
            this.btnAddAsset.Image = ((System.Drawing.Image)(resources.GetObject("btnAddAsset.Image")));
            this.btnAddAsset.Location = new System.Drawing.Point(169, 95);
            this.btnAddAsset.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.btnAddAsset.Name = "btnAddAsset";
            this.btnAddAsset.Size = new System.Drawing.Size(32, 30);
            this.btnAddAsset.TabIndex = 9;
            this.btnAddAsset.UseVisualStyleBackColor = true;
            this.btnAddAsset.Click += new System.EventHandler(this.btnAddAsset_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(4, 137);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(166, 20);
            this.label3.TabIndex = 8;
            this.label3.Text = "Measurement locations:";
            // 
            // cmbAssetID
            // 
            this.cmbAssetID.FormattingEnabled = true;
            this.cmbAssetID.Location = new System.Drawing.Point(4, 97);
            this.cmbAssetID.Name = "cmbAssetID";
            this.cmbAssetID.Size = new System.Drawing.Size(159, 28);
            this.cmbAssetID.TabIndex = 7;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 73);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(147, 20);
            this.label2.TabIndex = 6;
            this.label2.Text = "Associated junctions:";
            // 
            // cmbUHGroup
            // 
            this.cmbUHGroup.FormattingEnabled = true;
            this.cmbUHGroup.Location = new System.Drawing.Point(4, 33);
            this.cmbUHGroup.Name = "cmbUHGroup";
            this.cmbUHGroup.Size = new System.Drawing.Size(198, 28);
            this.cmbUHGroup.TabIndex = 5;
            this.cmbUHGroup.SelectedIndexChanged += new System.EventHandler(this.cmbUHGroup_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(96, 20);
            this.label1.TabIndex = 4;
            this.label1.Text = "UH group ID:";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.groupBox2);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(228, 32);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(5);
            this.panel2.Size = new System.Drawing.Size(559, 454);
            this.panel2.TabIndex = 37;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.grid);
            this.groupBox2.Controls.Add(this.toolStrip2);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox2.Location = new System.Drawing.Point(5, 5);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(549, 444);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Measurement data";
            // 
            // grid
            // 
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.grid.Location = new System.Drawing.Point(3, 50);
            this.grid.MainView = this.gridView;
            this.grid.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(543, 391);
            this.grid.TabIndex = 22;
            this.grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView});
            this.grid.ProcessGridKey += new System.Windows.Forms.KeyEventHandler(this.grid_ProcessGridKey);
            // 
            // gridView
            // 
            this.gridView.DetailHeight = 437;
            this.gridView.GridControl = this.grid;
            this.gridView.Name = "gridView";
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnAdd,
            this.btnDelete,
            this.btnRows,
            this.btnCalculateField,
            this.toolStripSeparator1,
            this.btnPlot});
            this.toolStrip2.Location = new System.Drawing.Point(3, 23);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(543, 27);
            this.toolStrip2.TabIndex = 23;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnAdd
            // 
            this.btnAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
            this.btnAdd.ImageTransparentColor = System.Drawing.Color.White;
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(29, 24);
            this.btnAdd.Text = "Add";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.White;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(29, 24);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnRows
            // 
            this.btnRows.Image = ((System.Drawing.Image)(resources.GetObject("btnRows.Image")));
            this.btnRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRows.Name = "btnRows";
            this.btnRows.Size = new System.Drawing.Size(68, 24);
            this.btnRows.Text = "Rows";
            this.btnRows.Click += new System.EventHandler(this.btnRows_Click);
            // 
            // btnCalculateField
            // 
            this.btnCalculateField.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnCalculateField.Image = ((System.Drawing.Image)(resources.GetObject("btnCalculateField.Image")));
            this.btnCalculateField.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCalculateField.Name = "btnCalculateField";
            this.btnCalculateField.Size = new System.Drawing.Size(29, 24);
            this.btnCalculateField.Text = "Calculate Field - Multiplier";
            this.btnCalculateField.Click += new System.EventHandler(this.btnCalculateField_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnPlot
            // 
            this.btnPlot.Image = ((System.Drawing.Image)(resources.GetObject("btnPlot.Image")));
            this.btnPlot.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPlot.Name = "btnPlot";
            this.btnPlot.Size = new System.Drawing.Size(59, 24);
            this.btnPlot.Text = "Plot";
            this.btnPlot.Click += new System.EventHandler(this.btnPlot_Click);
            // 
            // frmEditRDIICal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(797, 496);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip7);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmEditRDIICal";
            this.Padding = new System.Windows.Forms.Padding(10, 5, 10, 10);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "RDII Calibarion";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmEditMSXModel_FormClosing);
            this.toolStrip7.ResumeLayout(false);
            this.toolStrip7.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            this.panel2.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).EndInit();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ToolStrip toolStrip7;
        private System.Windows.Forms.ToolStripButton btnRun;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ListBox lstAssetID;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cmbAssetID;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbUHGroup;
        private System.Windows.Forms.Label label1;
        private DevExpress.XtraGrid.GridControl grid;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton btnAdd;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.ToolStripButton btnRows;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnCalculateField;
        private System.Windows.Forms.Button btnAddAsset;
        private System.Windows.Forms.ToolStripButton btnPlot;
        private System.Windows.Forms.ToolStripButton btnRTKResults;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnRemoveJunction;
        private System.Windows.Forms.ToolStripButton btnClearJunction;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.ToolStripButton btnDataExtration;
        private System.Windows.Forms.ToolStripButton btnExtractedResults;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
    }
}
