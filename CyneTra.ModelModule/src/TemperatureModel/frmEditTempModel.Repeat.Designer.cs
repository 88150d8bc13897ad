namespace CyneTra.ModelModule.TemperatureModel
{
    partial class frmEditTempModel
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmEditTempModel));
            this.toolStrip7 = new System.Windows.Forms.ToolStrip();
            this.btnRun = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.btnStatusReport = new System.Windows.Forms.ToolStripButton();
            this.btnHeatMap = new System.Windows.Forms.ToolStripButton();
            this.btnResetMap = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tabControl1 = new DevExpress.XtraTab.XtraTabControl();
            this.tabPageOptions = new DevExpress.XtraTab.XtraTabPage();
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.tabPageConduits = new DevExpress.XtraTab.XtraTabPage();
            this.gridConduits = new DevExpress.XtraGrid.GridControl();
            this.gridViewConduits = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip4 = new System.Windows.Forms.ToolStrip();
            this.btnPipeLoad = new System.Windows.Forms.ToolStripButton();
            this.btnPipeClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPipeRows = new System.Windows.Forms.ToolStripButton();
            this.btnPipeAdd = new System.Windows.Forms.ToolStripButton();
            this.btnPipeDelete = new System.Windows.Forms.ToolStripButton();
            this.btnPipeBulkEditing = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuPipeFieldCalculator = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPipeZoom = new System.Windows.Forms.ToolStripButton();
            this.tabPageStorages = new DevExpress.XtraTab.XtraTabPage();
            this.gridStorages = new DevExpress.XtraGrid.GridControl();
            this.gridViewStorages = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnStorageLoad = new System.Windows.Forms.ToolStripButton();
            this.btnStorageClear = new System.Windows.Forms.ToolStripButton();
            this.btnStorageDelete = new System.Windows.Forms.ToolStripButton();
            this.btnStorageBulkEditing = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuStorageFieldCalculator = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnStorageZoom = new System.Windows.Forms.ToolStripButton();
            this.tabPageInflowDirect = new DevExpress.XtraTab.XtraTabPage();
            this.gridInflowDirect = new DevExpress.XtraGrid.GridControl();
            this.gridViewInflowDirect = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.btnDirectLoad = new System.Windows.Forms.ToolStripButton();
            this.btnDirectClear = new System.Windows.Forms.ToolStripButton();
            this.btnDirectDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnDirectZoom = new System.Windows.Forms.ToolStripButton();
            this.tabPageInflowDWF = new DevExpress.XtraTab.XtraTabPage();
            this.gridInflowDWF = new DevExpress.XtraGrid.GridControl();
            this.gridViewInflowDWF = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip3 = new System.Windows.Forms.ToolStrip();
            this.btnDWFLoad = new System.Windows.Forms.ToolStripButton();
            this.btnDWFClear = new System.Windows.Forms.ToolStripButton();
            this.btnDWFDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.btnDWFZoom = new System.Windows.Forms.ToolStripButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtTitle = new System.Windows.Forms.TextBox();
            this.btnDirectBulkEditing = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuDirectFieldCalculator = new System.Windows.Forms.ToolStripMenuItem();
            this.btnDWFBulkEditing = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuDWFFieldCalculator = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip7.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl1)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.tabPageOptions.SuspendLayout();
            this.tabPageConduits.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridConduits)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewConduits)).BeginInit();
            this.toolStrip4.SuspendLayout();
            this.tabPageStorages.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridStorages)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewStorages)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.tabPageInflowDirect.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridInflowDirect)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewInflowDirect)).BeginInit();
            this.toolStrip2.SuspendLayout();
            this.tabPageInflowDWF.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridInflowDWF)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewInflowDWF)).BeginInit();
            this.toolStrip3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip7
            // 
            this.toolStrip7.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip7.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnRun,
            this.toolStripSeparator6,
            this.btnStatusReport,
            this.btnHeatMap,
            this.btnResetMap});
            this.toolStrip7.Location = new System.Drawing.Point(10, 5);
            this.toolStrip7.Name = "toolStrip7";
            this.toolStrip7.Size = new System.Drawing.Size(750, 27);
            this.toolStrip7.TabIndex = 34;
            this.toolStrip7.Text = "toolStrip7";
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
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 27);
            // 
            // btnStatusReport
            // 
            this.btnStatusReport.Image = ((System.Drawing.Image)(resources.GetObject("btnStatusReport.Image")));
            this.btnStatusReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnStatusReport.Name = "btnStatusReport";
            this.btnStatusReport.Size = new System.Drawing.Size(122, 24);
            this.btnStatusReport.Text = "Status Report";
            this.btnStatusReport.Click += new System.EventHandler(this.btnStatusReport_Click);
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
            // btnResetMap
            // 
            this.btnResetMap.Image = ((System.Drawing.Image)(resources.GetObject("btnResetMap.Image")));
            this.btnResetMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnResetMap.Name = "btnResetMap";
            this.btnResetMap.Size = new System.Drawing.Size(103, 24);
            this.btnResetMap.Text = "Reset Map";
            this.btnResetMap.Click += new System.EventHandler(this.btnResetMap_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.tabControl1);
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(10, 32);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.panel1.Size = new System.Drawing.Size(750, 521);
            this.panel1.TabIndex = 36;
            // 
            // tabControl1
            // 
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 86);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Padding = new System.Windows.Forms.Padding(5);
            this.tabControl1.SelectedTabPage = this.tabPageOptions;
            this.tabControl1.Size = new System.Drawing.Size(750, 435);
            this.tabControl1.TabIndex = 2;
            this.tabControl1.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabPageOptions,
            this.tabPageConduits,
            this.tabPageStorages,
            this.tabPageInflowDirect,
            this.tabPageInflowDWF});
            // 
            // tabPageOptions
            // 
            this.tabPageOptions.Controls.Add(this.propertyGrid1);
            this.tabPageOptions.Name = "tabPageOptions";
            this.tabPageOptions.Size = new System.Drawing.Size(748, 405);
            this.tabPageOptions.Text = "Options";
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid1.Location = new System.Drawing.Point(0, 0);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new System.Drawing.Size(748, 405);
            this.propertyGrid1.TabIndex = 1;
            this.propertyGrid1.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGrid1_PropertyValueChanged);
            // 
            // tabPageConduits
            // 
            this.tabPageConduits.Controls.Add(this.gridConduits);
            this.tabPageConduits.Controls.Add(this.toolStrip4);
            this.tabPageConduits.Name = "tabPageConduits";
            this.tabPageConduits.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageConduits.Size = new System.Drawing.Size(748, 405);
            this.tabPageConduits.Text = "Conduits";
            // 
            // gridConduits
            // 
            this.gridConduits.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridConduits.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridConduits.Location = new System.Drawing.Point(5, 32);
            this.gridConduits.MainView = this.gridViewConduits;
            this.gridConduits.Margin = new System.Windows.Forms.Padding(4);
            this.gridConduits.Name = "gridConduits";
            this.gridConduits.Size = new System.Drawing.Size(738, 368);
            this.gridConduits.TabIndex = 34;
            this.gridConduits.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewConduits});
            // 
            // gridViewConduits
            // 
            this.gridViewConduits.DetailHeight = 431;
            this.gridViewConduits.GridControl = this.gridConduits;
            this.gridViewConduits.Name = "gridViewConduits";
            this.gridViewConduits.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridViewConduits_CellValueChanged);
            // 
            // toolStrip4
            // 
            this.toolStrip4.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip4.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnPipeLoad,
            this.btnPipeClear,
            this.toolStripSeparator4,
            this.btnPipeRows,
            this.btnPipeAdd,
            this.btnPipeDelete,
            this.btnPipeBulkEditing,
            this.toolStripSeparator1,
            this.btnPipeZoom});
            this.toolStrip4.Location = new System.Drawing.Point(5, 5);
            this.toolStrip4.Name = "toolStrip4";
            this.toolStrip4.Size = new System.Drawing.Size(738, 27);
            this.toolStrip4.TabIndex = 33;
            this.toolStrip4.Text = "toolStrip4";
            // 
            // btnPipeLoad
            // 
            this.btnPipeLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnPipeLoad.Image")));
            this.btnPipeLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPipeLoad.Name = "btnPipeLoad";
            this.btnPipeLoad.Size = new System.Drawing.Size(66, 24);
            this.btnPipeLoad.Text = "Load";
            this.btnPipeLoad.Click += new System.EventHandler(this.btnPipeLoad_Click);
            // 
            // btnPipeClear
            // 
            this.btnPipeClear.Image = ((System.Drawing.Image)(resources.GetObject("btnPipeClear.Image")));
            this.btnPipeClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPipeClear.Name = "btnPipeClear";
            this.btnPipeClear.Size = new System.Drawing.Size(67, 24);
            this.btnPipeClear.Text = "Clear";
            this.btnPipeClear.Click += new System.EventHandler(this.btnPipeClear_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 27);
            this.toolStripSeparator4.Visible = false;
            // 
            // btnPipeRows
            // 
            this.btnPipeRows.Image = ((System.Drawing.Image)(resources.GetObject("btnPipeRows.Image")));
            this.btnPipeRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPipeRows.Name = "btnPipeRows";
            this.btnPipeRows.Size = new System.Drawing.Size(68, 24);
            this.btnPipeRows.Text = "Rows";
            this.btnPipeRows.Visible = false;
            this.btnPipeRows.Click += new System.EventHandler(this.btnPipeRows_Click);
            // 
            // btnPipeAdd
            // 
            this.btnPipeAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnPipeAdd.Image")));
            this.btnPipeAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPipeAdd.Name = "btnPipeAdd";
            this.btnPipeAdd.Size = new System.Drawing.Size(61, 24);
            this.btnPipeAdd.Text = "Add";
            this.btnPipeAdd.Visible = false;
            this.btnPipeAdd.Click += new System.EventHandler(this.btnPipeAdd_Click);
            // 
            // btnPipeDelete
            // 
            this.btnPipeDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnPipeDelete.Image")));
            this.btnPipeDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPipeDelete.Name = "btnPipeDelete";
            this.btnPipeDelete.Size = new System.Drawing.Size(77, 24);
            this.btnPipeDelete.Text = "Delete";
            this.btnPipeDelete.Click += new System.EventHandler(this.btnPipeDelete_Click);
            // 
            // btnPipeBulkEditing
            // 
            this.btnPipeBulkEditing.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuPipeFieldCalculator});
            this.btnPipeBulkEditing.Image = ((System.Drawing.Image)(resources.GetObject("btnPipeBulkEditing.Image")));
            this.btnPipeBulkEditing.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPipeBulkEditing.Name = "btnPipeBulkEditing";
            this.btnPipeBulkEditing.Size = new System.Drawing.Size(127, 24);
            this.btnPipeBulkEditing.Text = "Bulk Editing";
            this.btnPipeBulkEditing.ButtonClick += new System.EventHandler(this.btnPipeBulkEditing_ButtonClick);
            // 
            // mnuPipeFieldCalculator
            // 
            this.mnuPipeFieldCalculator.Image = ((System.Drawing.Image)(resources.GetObject("mnuPipeFieldCalculator.Image")));
            this.mnuPipeFieldCalculator.Name = "mnuPipeFieldCalculator";
            this.mnuPipeFieldCalculator.Size = new System.Drawing.Size(208, 26);
            this.mnuPipeFieldCalculator.Text = "Field Calculator ...";
            this.mnuPipeFieldCalculator.Click += new System.EventHandler(this.mnuPipeFieldCalculator_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnPipeZoom
            // 
            this.btnPipeZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPipeZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnPipeZoom.Image")));
            this.btnPipeZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPipeZoom.Name = "btnPipeZoom";
            this.btnPipeZoom.Size = new System.Drawing.Size(29, 24);
            this.btnPipeZoom.Text = "Zoom";
            this.btnPipeZoom.Click += new System.EventHandler(this.btnPipeZoom_Click);
            // 
            // tabPageStorages
            // 
            this.tabPageStorages.Controls.Add(this.gridStorages);
            this.tabPageStorages.Controls.Add(this.toolStrip1);
            this.tabPageStorages.Name = "tabPageStorages";
            this.tabPageStorages.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageStorages.Size = new System.Drawing.Size(748, 405);
            this.tabPageStorages.Text = "Storages";
            // 
            // gridStorages
            // 
            this.gridStorages.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridStorages.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridStorages.Location = new System.Drawing.Point(5, 32);
            this.gridStorages.MainView = this.gridViewStorages;
            this.gridStorages.Margin = new System.Windows.Forms.Padding(4);
            this.gridStorages.Name = "gridStorages";
            this.gridStorages.Size = new System.Drawing.Size(738, 368);
            this.gridStorages.TabIndex = 34;
            this.gridStorages.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewStorages});
            // 
            // gridViewStorages
            // 
            this.gridViewStorages.DetailHeight = 431;
            this.gridViewStorages.GridControl = this.gridStorages;
            this.gridViewStorages.Name = "gridViewStorages";
            this.gridViewStorages.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridViewStorages_CellValueChanged);
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnStorageLoad,
            this.btnStorageClear,
            this.btnStorageDelete,
            this.btnStorageBulkEditing,
            this.toolStripSeparator2,
            this.btnStorageZoom});
            this.toolStrip1.Location = new System.Drawing.Point(5, 5);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(738, 27);
            this.toolStrip1.TabIndex = 35;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnStorageLoad
            // 
            this.btnStorageLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnStorageLoad.Image")));
            this.btnStorageLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnStorageLoad.Name = "btnStorageLoad";
            this.btnStorageLoad.Size = new System.Drawing.Size(66, 24);
            this.btnStorageLoad.Text = "Load";
            this.btnStorageLoad.Click += new System.EventHandler(this.btnStorageLoad_Click);
            // 
            // btnStorageClear
            // 
            this.btnStorageClear.Image = ((System.Drawing.Image)(resources.GetObject("btnStorageClear.Image")));
            this.btnStorageClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnStorageClear.Name = "btnStorageClear";
            this.btnStorageClear.Size = new System.Drawing.Size(67, 24);
            this.btnStorageClear.Text = "Clear";
            this.btnStorageClear.Click += new System.EventHandler(this.btnStorageClear_Click);
            // 
            // btnStorageDelete
            // 
            this.btnStorageDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnStorageDelete.Image")));
            this.btnStorageDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnStorageDelete.Name = "btnStorageDelete";
            this.btnStorageDelete.Size = new System.Drawing.Size(77, 24);
            this.btnStorageDelete.Text = "Delete";
            this.btnStorageDelete.Click += new System.EventHandler(this.btnStorageDelete_Click);
            // 
            // btnStorageBulkEditing
            // 
            this.btnStorageBulkEditing.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuStorageFieldCalculator});
            this.btnStorageBulkEditing.Image = ((System.Drawing.Image)(resources.GetObject("btnStorageBulkEditing.Image")));
            this.btnStorageBulkEditing.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnStorageBulkEditing.Name = "btnStorageBulkEditing";
            this.btnStorageBulkEditing.Size = new System.Drawing.Size(127, 24);
            this.btnStorageBulkEditing.Text = "Bulk Editing";
            this.btnStorageBulkEditing.ButtonClick += new System.EventHandler(this.btnStorageBulkEditing_ButtonClick);
            // 
            // mnuStorageFieldCalculator
            // 
            this.mnuStorageFieldCalculator.Image = ((System.Drawing.Image)(resources.GetObject("mnuStorageFieldCalculator.Image")));
            this.mnuStorageFieldCalculator.Name = "mnuStorageFieldCalculator";
            this.mnuStorageFieldCalculator.Size = new System.Drawing.Size(224, 26);
            this.mnuStorageFieldCalculator.Text = "Field Calculator ...";
            this.mnuStorageFieldCalculator.Click += new System.EventHandler(this.mnuStorageFieldCalculator_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // btnStorageZoom
            // 
            this.btnStorageZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnStorageZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnStorageZoom.Image")));
            this.btnStorageZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnStorageZoom.Name = "btnStorageZoom";
            this.btnStorageZoom.Size = new System.Drawing.Size(29, 24);
            this.btnStorageZoom.Text = "Zoom";
            this.btnStorageZoom.Click += new System.EventHandler(this.btnStorageZoom_Click);
            // 
            // tabPageInflowDirect
            // 
            this.tabPageInflowDirect.Controls.Add(this.gridInflowDirect);
            this.tabPageInflowDirect.Controls.Add(this.toolStrip2);
            this.tabPageInflowDirect.Name = "tabPageInflowDirect";
            this.tabPageInflowDirect.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageInflowDirect.Size = new System.Drawing.Size(748, 405);
            this.tabPageInflowDirect.Text = "Inflows - Direct";
            // 
            // gridInflowDirect
            // 
            this.gridInflowDirect.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridInflowDirect.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridInflowDirect.Location = new System.Drawing.Point(5, 32);
            this.gridInflowDirect.MainView = this.gridViewInflowDirect;
            this.gridInflowDirect.Margin = new System.Windows.Forms.Padding(4);
            this.gridInflowDirect.Name = "gridInflowDirect";
            this.gridInflowDirect.Size = new System.Drawing.Size(738, 368);
            this.gridInflowDirect.TabIndex = 36;
            this.gridInflowDirect.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewInflowDirect});
            // 
            // gridViewInflowDirect
            // 
            this.gridViewInflowDirect.DetailHeight = 431;
            this.gridViewInflowDirect.GridControl = this.gridInflowDirect;
            this.gridViewInflowDirect.Name = "gridViewInflowDirect";
            this.gridViewInflowDirect.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridViewInflowDirect_CellValueChanged);
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnDirectLoad,
            this.btnDirectClear,
            this.btnDirectDelete,
            this.btnDirectBulkEditing,
            this.toolStripSeparator3,
            this.btnDirectZoom});
            this.toolStrip2.Location = new System.Drawing.Point(5, 5);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(738, 27);
            this.toolStrip2.TabIndex = 37;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnDirectLoad
            // 
            this.btnDirectLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnDirectLoad.Image")));
            this.btnDirectLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDirectLoad.Name = "btnDirectLoad";
            this.btnDirectLoad.Size = new System.Drawing.Size(66, 24);
            this.btnDirectLoad.Text = "Load";
            this.btnDirectLoad.Click += new System.EventHandler(this.btnDirectLoad_Click);
            // 
            // btnDirectClear
            // 
            this.btnDirectClear.Image = ((System.Drawing.Image)(resources.GetObject("btnDirectClear.Image")));
            this.btnDirectClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDirectClear.Name = "btnDirectClear";
            this.btnDirectClear.Size = new System.Drawing.Size(67, 24);
            this.btnDirectClear.Text = "Clear";
            this.btnDirectClear.Click += new System.EventHandler(this.btnDirectClear_Click);
            // 
            // btnDirectDelete
            // 
            this.btnDirectDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDirectDelete.Image")));
            this.btnDirectDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDirectDelete.Name = "btnDirectDelete";
            this.btnDirectDelete.Size = new System.Drawing.Size(77, 24);
            this.btnDirectDelete.Text = "Delete";
            this.btnDirectDelete.Click += new System.EventHandler(this.btnDirectDelete_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            // 
            // btnDirectZoom
            // 
            this.btnDirectZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDirectZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnDirectZoom.Image")));
            this.btnDirectZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDirectZoom.Name = "btnDirectZoom";
            this.btnDirectZoom.Size = new System.Drawing.Size(29, 24);
            this.btnDirectZoom.Text = "Zoom";
            this.btnDirectZoom.Click += new System.EventHandler(this.btnDirectZoom_Click);
            // 
            // tabPageInflowDWF
            // 
            this.tabPageInflowDWF.Controls.Add(this.gridInflowDWF);
            this.tabPageInflowDWF.Controls.Add(this.toolStrip3);
            this.tabPageInflowDWF.Name = "tabPageInflowDWF";
            this.tabPageInflowDWF.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageInflowDWF.Size = new System.Drawing.Size(748, 405);
            this.tabPageInflowDWF.Text = "Inflows - DWF";
            // 
            // gridInflowDWF
            // 
            this.gridInflowDWF.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridInflowDWF.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridInflowDWF.Location = new System.Drawing.Point(5, 32);
            this.gridInflowDWF.MainView = this.gridViewInflowDWF;
            this.gridInflowDWF.Margin = new System.Windows.Forms.Padding(4);
            this.gridInflowDWF.Name = "gridInflowDWF";
            this.gridInflowDWF.Size = new System.Drawing.Size(738, 368);
            this.gridInflowDWF.TabIndex = 34;
            this.gridInflowDWF.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewInflowDWF});
            // 
            // gridViewInflowDWF
            // 
            this.gridViewInflowDWF.DetailHeight = 431;
            this.gridViewInflowDWF.GridControl = this.gridInflowDWF;
            this.gridViewInflowDWF.Name = "gridViewInflowDWF";
            this.gridViewInflowDWF.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridViewInflowDWF_CellValueChanged);
            // 
            // toolStrip3
            // 
            this.toolStrip3.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnDWFLoad,
            this.btnDWFClear,
            this.btnDWFDelete,
            this.btnDWFBulkEditing,
            this.toolStripSeparator5,
            this.btnDWFZoom});
            this.toolStrip3.Location = new System.Drawing.Point(5, 5);
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.Size = new System.Drawing.Size(738, 27);
            this.toolStrip3.TabIndex = 36;
            this.toolStrip3.Text = "toolStrip3";
            // 
            // btnDWFLoad
            // 
            this.btnDWFLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnDWFLoad.Image")));
            this.btnDWFLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDWFLoad.Name = "btnDWFLoad";
            this.btnDWFLoad.Size = new System.Drawing.Size(66, 24);
            this.btnDWFLoad.Text = "Load";
            this.btnDWFLoad.Click += new System.EventHandler(this.btnDWFLoad_Click);
            // 
            // btnDWFClear
            // 
            this.btnDWFClear.Image = ((System.Drawing.Image)(resources.GetObject("btnDWFClear.Image")));
            this.btnDWFClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDWFClear.Name = "btnDWFClear";
            this.btnDWFClear.Size = new System.Drawing.Size(67, 24);
            this.btnDWFClear.Text = "Clear";
            this.btnDWFClear.Click += new System.EventHandler(this.btnDWFClear_Click);
            // 
            // btnDWFDelete
            // 
            this.btnDWFDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDWFDelete.Image")));
            this.btnDWFDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDWFDelete.Name = "btnDWFDelete";
            this.btnDWFDelete.Size = new System.Drawing.Size(77, 24);
            this.btnDWFDelete.Text = "Delete";
            this.btnDWFDelete.Click += new System.EventHandler(this.btnDWFDelete_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 27);
            // 
            // btnDWFZoom
            // 
            this.btnDWFZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDWFZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnDWFZoom.Image")));
            this.btnDWFZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDWFZoom.Name = "btnDWFZoom";
            this.btnDWFZoom.Size = new System.Drawing.Size(29, 24);
            this.btnDWFZoom.Text = "Zoom";
            this.btnDWFZoom.Click += new System.EventHandler(this.btnDWFZoom_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtTitle);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(0, 5);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(10, 5, 10, 10);
            this.groupBox1.Size = new System.Drawing.Size(750, 81);
            this.groupBox1.TabIndex = 36;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Title";
            // 
            // txtTitle
            // 
            this.txtTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtTitle.Location = new System.Drawing.Point(10, 25);
            this.txtTitle.Multiline = true;
            this.txtTitle.Name = "txtTitle";
            this.txtTitle.Size = new System.Drawing.Size(730, 46);
            this.txtTitle.TabIndex = 0;
            this.txtTitle.TextChanged += new System.EventHandler(this.txtTitle_TextChanged);
            // 
            // btnDirectBulkEditing
            // 
            this.btnDirectBulkEditing.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuDirectFieldCalculator});
            this.btnDirectBulkEditing.Image = ((System.Drawing.Image)(resources.GetObject("btnDirectBulkEditing.Image")));
            this.btnDirectBulkEditing.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDirectBulkEditing.Name = "btnDirectBulkEditing";
            this.btnDirectBulkEditing.Size = new System.Drawing.Size(127, 24);
            this.btnDirectBulkEditing.Text = "Bulk Editing";
            this.btnDirectBulkEditing.ButtonClick += new System.EventHandler(this.btnDirectBulkEditing_ButtonClick);
            // 
            // mnuDirectFieldCalculator
            // 
            this.mnuDirectFieldCalculator.Image = ((System.Drawing.Image)(resources.GetObject("mnuDirectFieldCalculator.Image")));
            this.mnuDirectFieldCalculator.Name = "mnuDirectFieldCalculator";
            this.mnuDirectFieldCalculator.Size = new System.Drawing.Size(224, 26);
            this.mnuDirectFieldCalculator.Text = "Field Calculator ...";
            this.mnuDirectFieldCalculator.Click += new System.EventHandler(this.mnuDirectFieldCalculator_Click);
            // 
            // btnDWFBulkEditing
            // 
            this.btnDWFBulkEditing.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuDWFFieldCalculator});
            this.btnDWFBulkEditing.Image = ((System.Drawing.Image)(resources.GetObject("btnDWFBulkEditing.Image")));
            this.btnDWFBulkEditing.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDWFBulkEditing.Name = "btnDWFBulkEditing";
            this.btnDWFBulkEditing.Size = new System.Drawing.Size(127, 24);
            this.btnDWFBulkEditing.Text = "Bulk Editing";
            this.btnDWFBulkEditing.ButtonClick += new System.EventHandler(this.btnDWFBulkEditing_ButtonClick);
            // 
            // mnuDWFFieldCalculator
            // 
            this.mnuDWFFieldCalculator.Image = ((System.Drawing.Image)(resources.GetObject("mnuDWFFieldCalculator.Image")));
            this.mnuDWFFieldCalculator.Name = "mnuDWFFieldCalculator";
            this.mnuDWFFieldCalculator.Size = new System.Drawing.Size(224, 26);
            this.mnuDWFFieldCalculator.Text = "Field Calculator ...";
            this.mnuDWFFieldCalculator.Click += new System.EventHandler(this.mnuDWFFieldCalculator_Click);
            // 
            // frmEditTempModel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(770, 563);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip7);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmEditTempModel";
            this.Padding = new System.Windows.Forms.Padding(10, 5, 10, 10);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Temperature Modeling";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmEditMSXModel_FormClosing);
            this.toolStrip7.ResumeLayout(false);
            this.toolStrip7.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl1)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tabPageOptions.ResumeLayout(false);
            this.tabPageConduits.ResumeLayout(false);
            this.tabPageConduits.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridConduits)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewConduits)).EndInit();
            this.toolStrip4.ResumeLayout(false);
            this.toolStrip4.PerformLayout();
            this.tabPageStorages.ResumeLayout(false);
            this.tabPageStorages.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridStorages)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewStorages)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tabPageInflowDirect.ResumeLayout(false);
            this.tabPageInflowDirect.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridInflowDirect)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewInflowDirect)).EndInit();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.tabPageInflowDWF.ResumeLayout(false);
            this.tabPageInflowDWF.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridInflowDWF)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewInflowDWF)).EndInit();
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip7;
        private System.Windows.Forms.ToolStripButton btnRun;
        private System.Windows.Forms.Panel panel1;
        private DevExpress.XtraTab.XtraTabControl tabControl1;
        private DevExpress.XtraTab.XtraTabPage tabPageConduits;
        private DevExpress.XtraGrid.GridControl gridConduits;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewConduits;
        private System.Windows.Forms.ToolStrip toolStrip4;
        private System.Windows.Forms.ToolStripButton btnPipeLoad;
        private System.Windows.Forms.ToolStripButton btnPipeClear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton btnPipeRows;
        private System.Windows.Forms.ToolStripButton btnPipeAdd;
        private System.Windows.Forms.ToolStripButton btnPipeDelete;
        private DevExpress.XtraTab.XtraTabPage tabPageStorages;
        private DevExpress.XtraGrid.GridControl gridStorages;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewStorages;
        private DevExpress.XtraTab.XtraTabPage tabPageInflowDWF;
        private DevExpress.XtraGrid.GridControl gridInflowDWF;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewInflowDWF;
        private DevExpress.XtraTab.XtraTabPage tabPageInflowDirect;
        private DevExpress.XtraGrid.GridControl gridInflowDirect;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewInflowDirect;
        private System.Windows.Forms.ToolStripButton btnStatusReport;
        private System.Windows.Forms.ToolStripButton btnPipeZoom;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnStorageLoad;
        private System.Windows.Forms.ToolStripButton btnStorageClear;
        private System.Windows.Forms.ToolStripButton btnStorageDelete;
        private System.Windows.Forms.ToolStripButton btnStorageZoom;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton btnDirectLoad;
        private System.Windows.Forms.ToolStripButton btnDirectClear;
        private System.Windows.Forms.ToolStripButton btnDirectDelete;
        private System.Windows.Forms.ToolStripButton btnDirectZoom;
        private System.Windows.Forms.ToolStrip toolStrip3;
        private System.Windows.Forms.ToolStripButton btnDWFLoad;
        private System.Windows.Forms.ToolStripButton btnDWFClear;
        private System.Windows.Forms.ToolStripButton btnDWFDelete;
        private System.Windows.Forms.ToolStripButton btnDWFZoom;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripButton btnHeatMap;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripButton btnResetMap;
        private System.Windows.Forms.PropertyGrid propertyGrid1;
        private DevExpress.XtraTab.XtraTabPage tabPageOptions;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox txtTitle;
        private System.Windows.Forms.ToolStripSplitButton btnPipeBulkEditing;
        private System.Windows.Forms.ToolStripMenuItem mnuPipeFieldCalculator;
        private System.Windows.Forms.ToolStripSplitButton btnStorageBulkEditing;
        private System.Windows.Forms.ToolStripMenuItem mnuStorageFieldCalculator;
        private System.Windows.Forms.ToolStripSplitButton btnDirectBulkEditing;
        private System.Windows.Forms.ToolStripMenuItem mnuDirectFieldCalculator;
        private System.Windows.Forms.ToolStripSplitButton btnDWFBulkEditing;
        private System.Windows.Forms.ToolStripMenuItem mnuDWFFieldCalculator;
    }
}
