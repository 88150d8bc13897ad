namespace CyneTra.ModelModule
{
    partial class frmGroupFireflow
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGroupFireflow));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnLoad = new System.Windows.Forms.ToolStripButton();
            this.btnPickJunction = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            this.btnRun = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnGraph = new System.Windows.Forms.ToolStripButton();
            this.btnMap = new System.Windows.Forms.ToolStripDropDownButton();
            this.mnuColorCodeMinPress = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuColorCodeAvailFlow = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuContourMinPress = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuContourAvailFlow = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuHeatMapMinPressure = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuHeatMapAvailFlow = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuResetMap = new System.Windows.Forms.ToolStripMenuItem();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.grid = new DevExpress.XtraGrid.GridControl();
            this.gridViewFireflowDemand = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewFireflowDemand)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnLoad,
            this.btnPickJunction,
            this.btnDelete,
            this.btnClear,
            this.btnRun,
            this.toolStripSeparator1,
            this.btnGraph,
            this.btnMap,
            this.btnZoom,
            this.toolStripSeparator2,
            this.btnOptions});
            this.toolStrip1.Location = new System.Drawing.Point(10, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(739, 27);
            this.toolStrip1.TabIndex = 20;
            this.toolStrip1.Text = "toolStrip1";
            this.toolStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip1_ItemClicked);
            // 
            // btnLoad
            // 
            this.btnLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnLoad.Image")));
            this.btnLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Size = new System.Drawing.Size(66, 24);
            this.btnLoad.Text = "Load";
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
            // 
            // btnPickJunction
            // 
            this.btnPickJunction.Image = ((System.Drawing.Image)(resources.GetObject("btnPickJunction.Image")));
            this.btnPickJunction.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPickJunction.Name = "btnPickJunction";
            this.btnPickJunction.Size = new System.Drawing.Size(106, 24);
            this.btnPickJunction.Text = "Add Group";
            this.btnPickJunction.ToolTipText = "Pick a Junction from the map";
            this.btnPickJunction.Click += new System.EventHandler(this.btnPickJunction_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(77, 24);
            this.btnDelete.Text = "Delete";
            this.btnDelete.ToolTipText = "Delete a record";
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
            // btnRun
            // 
            this.btnRun.Image = ((System.Drawing.Image)(resources.GetObject("btnRun.Image")));
            this.btnRun.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(58, 24);
            this.btnRun.Text = "Run";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnGraph
            // 
            this.btnGraph.Image = ((System.Drawing.Image)(resources.GetObject("btnGraph.Image")));
            this.btnGraph.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGraph.Name = "btnGraph";
            this.btnGraph.Size = new System.Drawing.Size(73, 24);
            this.btnGraph.Text = "Graph";
            this.btnGraph.Click += new System.EventHandler(this.btnGraph_Click);
            // 
            // btnMap
            // 
            this.btnMap.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuColorCodeMinPress,
            this.mnuColorCodeAvailFlow,
            this.toolStripSeparator3,
            this.mnuContourMinPress,
            this.mnuContourAvailFlow,
            this.toolStripSeparator4,
            this.mnuHeatMapMinPressure,
            this.mnuHeatMapAvailFlow,
            this.toolStripSeparator5,
            this.mnuResetMap});
            this.btnMap.Image = ((System.Drawing.Image)(resources.GetObject("btnMap.Image")));
            this.btnMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMap.Name = "btnMap";
            this.btnMap.Size = new System.Drawing.Size(73, 24);
            this.btnMap.Text = "Map";
            this.btnMap.ToolTipText = "Create Map";
            // 
            // mnuColorCodeMinPress
            // 
            this.mnuColorCodeMinPress.Name = "mnuColorCodeMinPress";
            this.mnuColorCodeMinPress.Size = new System.Drawing.Size(334, 26);
            this.mnuColorCodeMinPress.Text = "Color Code Min. Pressure";
            this.mnuColorCodeMinPress.Click += new System.EventHandler(this.mnuColorCodeMinPress_Click);
            // 
            // mnuColorCodeAvailFlow
            // 
            this.mnuColorCodeAvailFlow.Name = "mnuColorCodeAvailFlow";
            this.mnuColorCodeAvailFlow.Size = new System.Drawing.Size(334, 26);
            this.mnuColorCodeAvailFlow.Text = "Color Code Available Fire Flow";
            this.mnuColorCodeAvailFlow.Click += new System.EventHandler(this.mnuColorCodeAvailFlow_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(331, 6);
            // 
            // mnuContourMinPress
            // 
            this.mnuContourMinPress.Name = "mnuContourMinPress";
            this.mnuContourMinPress.Size = new System.Drawing.Size(334, 26);
            this.mnuContourMinPress.Text = "Create Min. Pressure Contour";
            this.mnuContourMinPress.Click += new System.EventHandler(this.mnuContourMinPress_Click);
            // 
            // mnuContourAvailFlow
            // 
            this.mnuContourAvailFlow.Name = "mnuContourAvailFlow";
            this.mnuContourAvailFlow.Size = new System.Drawing.Size(334, 26);
            this.mnuContourAvailFlow.Text = "Create Available Fire Flow Contour";
            this.mnuContourAvailFlow.Click += new System.EventHandler(this.mnuContourAvailFlow_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(331, 6);
            // 
            // mnuHeatMapMinPressure
            // 
            this.mnuHeatMapMinPressure.Name = "mnuHeatMapMinPressure";
            this.mnuHeatMapMinPressure.Size = new System.Drawing.Size(334, 26);
            this.mnuHeatMapMinPressure.Text = "Create Min. Pressure Heat Map";
            this.mnuHeatMapMinPressure.Click += new System.EventHandler(this.mnuHeatMapMinPressure_Click);
            // 
            // mnuHeatMapAvailFlow
            // 
            this.mnuHeatMapAvailFlow.Name = "mnuHeatMapAvailFlow";
            this.mnuHeatMapAvailFlow.Size = new System.Drawing.Size(334, 26);
            this.mnuHeatMapAvailFlow.Text = "Create Available Fire Flow Heat Map";
            this.mnuHeatMapAvailFlow.Click += new System.EventHandler(this.mnuHeatMapAvailFlow_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(331, 6);
            // 
            // mnuResetMap
            // 
            this.mnuResetMap.Name = "mnuResetMap";
            this.mnuResetMap.Size = new System.Drawing.Size(334, 26);
            this.mnuResetMap.Text = "Reset Map";
            this.mnuResetMap.Click += new System.EventHandler(this.mnuResetMap_Click);
            // 
            // btnZoom
            // 
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(73, 24);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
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
            this.panel1.Controls.Add(this.grid);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(10, 27);
            this.panel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(739, 273);
            this.panel1.TabIndex = 21;
            // 
            // grid
            // 
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.grid.Location = new System.Drawing.Point(0, 0);
            this.grid.MainView = this.gridViewFireflowDemand;
            this.grid.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(739, 273);
            this.grid.TabIndex = 21;
            this.grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewFireflowDemand});
            // 
            // gridViewFireflowDemand
            // 
            this.gridViewFireflowDemand.DetailHeight = 437;
            this.gridViewFireflowDemand.GridControl = this.grid;
            this.gridViewFireflowDemand.Name = "gridViewFireflowDemand";
            this.gridViewFireflowDemand.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridViewFireflowDemand_CellValueChanged);
            // 
            // frmGroupFireflow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(759, 312);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmGroupFireflow";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Wildfire Risk and Resilience Analysis";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmGroupFireflow_FormClosing);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewFireflowDemand)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnLoad;
        private System.Windows.Forms.ToolStripButton btnRun;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.Panel panel1;
        private DevExpress.XtraGrid.GridControl grid;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewFireflowDemand;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.ToolStripButton btnClear;
        private System.Windows.Forms.ToolStripButton btnPickJunction;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.ToolStripButton btnGraph;
        private System.Windows.Forms.ToolStripDropDownButton btnMap;
        private System.Windows.Forms.ToolStripMenuItem mnuColorCodeMinPress;
        private System.Windows.Forms.ToolStripMenuItem mnuColorCodeAvailFlow;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripMenuItem mnuContourMinPress;
        private System.Windows.Forms.ToolStripMenuItem mnuContourAvailFlow;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripMenuItem mnuHeatMapMinPressure;
        private System.Windows.Forms.ToolStripMenuItem mnuHeatMapAvailFlow;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripMenuItem mnuResetMap;
    }
}
