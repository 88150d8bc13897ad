namespace CyneTra.ModelModule
{
    partial class frmValveCriticalityReport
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmValveCriticalityReport));
            this.gridValve = new DevExpress.XtraGrid.GridControl();
            this.gridViewValve = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnFile = new System.Windows.Forms.ToolStripDropDownButton();
            this.mnuExportIsolatedCustomers = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuExportLowPressureCustomers = new System.Windows.Forms.ToolStripMenuItem();
            this.btnSelect = new System.Windows.Forms.ToolStripButton();
            this.btnAllRecords = new System.Windows.Forms.ToolStripButton();
            this.btnSelectedRecords = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnCopy = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAffected = new System.Windows.Forms.ToolStripButton();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnMap = new System.Windows.Forms.ToolStripButton();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPagePond = new System.Windows.Forms.TabPage();
            this.gridPond = new DevExpress.XtraGrid.GridControl();
            this.gridViewPond = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.tabPageValve = new System.Windows.Forms.TabPage();
            this.tabPagePipe = new System.Windows.Forms.TabPage();
            this.gridPipe = new DevExpress.XtraGrid.GridControl();
            this.gridViewPipe = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuChangeID = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.gridValve)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewValve)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPagePond.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridPond)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewPond)).BeginInit();
            this.tabPageValve.SuspendLayout();
            this.tabPagePipe.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridPipe)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewPipe)).BeginInit();
            this.SuspendLayout();
            // 
            // gridValve
            // 
            this.gridValve.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridValve.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridValve.Location = new System.Drawing.Point(3, 3);
            this.gridValve.MainView = this.gridViewValve;
            this.gridValve.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridValve.Name = "gridValve";
            this.gridValve.Size = new System.Drawing.Size(904, 422);
            this.gridValve.TabIndex = 20;
            this.gridValve.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewValve});
            // 
            // gridViewValve
            // 
            this.gridViewValve.DetailHeight = 437;
            this.gridViewValve.GridControl = this.gridValve;
            this.gridViewValve.Name = "gridViewValve";
            this.gridViewValve.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.gridViewReport_CustomDrawCell);
            this.gridViewValve.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridViewReport_CellValueChanged);
            this.gridViewValve.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(this.gridViewReport_CustomColumnSort);
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnFile,
            this.btnSelect,
            this.btnAllRecords,
            this.btnSelectedRecords,
            this.toolStripSeparator4,
            this.btnCopy,
            this.toolStripSeparator1,
            this.btnAffected,
            this.btnZoom,
            this.btnMap});
            this.toolStrip1.Location = new System.Drawing.Point(10, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(918, 27);
            this.toolStrip1.TabIndex = 22;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnFile
            // 
            this.btnFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuExportIsolatedCustomers,
            this.mnuExportLowPressureCustomers,
            this.toolStripSeparator2,
            this.mnuChangeID});
            this.btnFile.Image = ((System.Drawing.Image)(resources.GetObject("btnFile.Image")));
            this.btnFile.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnFile.Name = "btnFile";
            this.btnFile.Size = new System.Drawing.Size(46, 24);
            this.btnFile.Text = "File";
            // 
            // mnuExportIsolatedCustomers
            // 
            this.mnuExportIsolatedCustomers.Image = ((System.Drawing.Image)(resources.GetObject("mnuExportIsolatedCustomers.Image")));
            this.mnuExportIsolatedCustomers.Name = "mnuExportIsolatedCustomers";
            this.mnuExportIsolatedCustomers.Size = new System.Drawing.Size(310, 26);
            this.mnuExportIsolatedCustomers.Text = "Export Isolated Customers ...";
            this.mnuExportIsolatedCustomers.Click += new System.EventHandler(this.mnuExportIsolatedCustomers_Click);
            // 
            // mnuExportLowPressureCustomers
            // 
            this.mnuExportLowPressureCustomers.Image = ((System.Drawing.Image)(resources.GetObject("mnuExportLowPressureCustomers.Image")));
            this.mnuExportLowPressureCustomers.Name = "mnuExportLowPressureCustomers";
            this.mnuExportLowPressureCustomers.Size = new System.Drawing.Size(310, 26);
            this.mnuExportLowPressureCustomers.Text = "Export Low Pressure Customers ...";
            this.mnuExportLowPressureCustomers.Click += new System.EventHandler(this.mnuExportLowPressureCustomers_Click);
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
            // btnAffected
            // 
            this.btnAffected.Image = ((System.Drawing.Image)(resources.GetObject("btnAffected.Image")));
            this.btnAffected.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAffected.Name = "btnAffected";
            this.btnAffected.Size = new System.Drawing.Size(163, 24);
            this.btnAffected.Text = "Affected Customers";
            this.btnAffected.Click += new System.EventHandler(this.btnAffected_Click);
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
            // btnMap
            // 
            this.btnMap.Image = ((System.Drawing.Image)(resources.GetObject("btnMap.Image")));
            this.btnMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMap.Name = "btnMap";
            this.btnMap.Size = new System.Drawing.Size(108, 24);
            this.btnMap.Text = "Color Code";
            this.btnMap.Visible = false;
            this.btnMap.Click += new System.EventHandler(this.btnMap_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPagePond);
            this.tabControl1.Controls.Add(this.tabPageValve);
            this.tabControl1.Controls.Add(this.tabPagePipe);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(10, 27);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(918, 461);
            this.tabControl1.TabIndex = 23;
            // 
            // tabPagePond
            // 
            this.tabPagePond.Controls.Add(this.gridPond);
            this.tabPagePond.Location = new System.Drawing.Point(4, 29);
            this.tabPagePond.Name = "tabPagePond";
            this.tabPagePond.Padding = new System.Windows.Forms.Padding(3);
            this.tabPagePond.Size = new System.Drawing.Size(910, 428);
            this.tabPagePond.TabIndex = 2;
            this.tabPagePond.Text = "Pounded Area";
            this.tabPagePond.UseVisualStyleBackColor = true;
            // 
            // gridPond
            // 
            this.gridPond.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPond.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridPond.Location = new System.Drawing.Point(3, 3);
            this.gridPond.MainView = this.gridViewPond;
            this.gridPond.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridPond.Name = "gridPond";
            this.gridPond.Size = new System.Drawing.Size(904, 422);
            this.gridPond.TabIndex = 21;
            this.gridPond.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewPond});
            // 
            // gridViewPond
            // 
            this.gridViewPond.DetailHeight = 437;
            this.gridViewPond.GridControl = this.gridPond;
            this.gridViewPond.Name = "gridViewPond";
            // 
            // tabPageValve
            // 
            this.tabPageValve.Controls.Add(this.gridValve);
            this.tabPageValve.Location = new System.Drawing.Point(4, 29);
            this.tabPageValve.Name = "tabPageValve";
            this.tabPageValve.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageValve.Size = new System.Drawing.Size(910, 428);
            this.tabPageValve.TabIndex = 0;
            this.tabPageValve.Text = "Valve";
            this.tabPageValve.UseVisualStyleBackColor = true;
            // 
            // tabPagePipe
            // 
            this.tabPagePipe.Controls.Add(this.gridPipe);
            this.tabPagePipe.Location = new System.Drawing.Point(4, 29);
            this.tabPagePipe.Name = "tabPagePipe";
            this.tabPagePipe.Padding = new System.Windows.Forms.Padding(3);
            this.tabPagePipe.Size = new System.Drawing.Size(910, 428);
            this.tabPagePipe.TabIndex = 1;
            this.tabPagePipe.Text = "Pipe";
            this.tabPagePipe.UseVisualStyleBackColor = true;
            // 
            // gridPipe
            // 
            this.gridPipe.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPipe.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridPipe.Location = new System.Drawing.Point(3, 3);
            this.gridPipe.MainView = this.gridViewPipe;
            this.gridPipe.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridPipe.Name = "gridPipe";
            this.gridPipe.Size = new System.Drawing.Size(904, 422);
            this.gridPipe.TabIndex = 21;
            this.gridPipe.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewPipe});
            // 
            // gridViewPipe
            // 
            this.gridViewPipe.DetailHeight = 437;
            this.gridViewPipe.GridControl = this.gridPipe;
            this.gridViewPipe.Name = "gridViewPipe";
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(307, 6);
            // 
            // mnuChangeID
            // 
            this.mnuChangeID.Name = "mnuChangeID";
            this.mnuChangeID.Size = new System.Drawing.Size(310, 26);
            this.mnuChangeID.Text = "Change Pounded IDs ...";
            this.mnuChangeID.Click += new System.EventHandler(this.mnuChangeID_Click);
            // 
            // frmValveCriticalityReport
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(938, 500);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmValveCriticalityReport";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Valve Criticality Report";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmAssetDetailReport_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.gridValve)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewValve)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPagePond.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridPond)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewPond)).EndInit();
            this.tabPageValve.ResumeLayout(false);
            this.tabPagePipe.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridPipe)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewPipe)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private DevExpress.XtraGrid.GridControl gridValve;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewValve;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.ToolStripButton btnMap;
        private System.Windows.Forms.ToolStripButton btnCopy;
        private System.Windows.Forms.ToolStripButton btnSelect;
        private System.Windows.Forms.ToolStripButton btnAllRecords;
        private System.Windows.Forms.ToolStripButton btnSelectedRecords;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPageValve;
        private System.Windows.Forms.TabPage tabPagePipe;
        private DevExpress.XtraGrid.GridControl gridPipe;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewPipe;
        private System.Windows.Forms.TabPage tabPagePond;
        private DevExpress.XtraGrid.GridControl gridPond;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewPond;
        private System.Windows.Forms.ToolStripButton btnAffected;
        private System.Windows.Forms.ToolStripDropDownButton btnFile;
        private System.Windows.Forms.ToolStripMenuItem mnuExportIsolatedCustomers;
        private System.Windows.Forms.ToolStripMenuItem mnuExportLowPressureCustomers;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripMenuItem mnuChangeID;
    }
}
