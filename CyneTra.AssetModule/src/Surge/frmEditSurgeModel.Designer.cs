using System.Windows.Forms;

namespace CyneTra.AssetModule.Surge
{
    partial class frmEditSurgeModel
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmEditSurgeModel));
            this.toolStripMain = new System.Windows.Forms.ToolStrip();
            this.btnImport = new System.Windows.Forms.ToolStripButton();
            this.btnResetDefault = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.btnRun = new System.Windows.Forms.ToolStripButton();
            this.btnStatusReport = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.btnCalculator = new System.Windows.Forms.ToolStripButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtTitle = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tabControl1 = new DevExpress.XtraTab.XtraTabControl();
            this.tabPageOperation = new DevExpress.XtraTab.XtraTabPage();
            this.gridOperation = new DevExpress.XtraGrid.GridControl();
            this.gridViewOperation = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStripOperation = new System.Windows.Forms.ToolStrip();
            this.btnOperationRows = new System.Windows.Forms.ToolStripButton();
            this.btnOperationAdd = new System.Windows.Forms.ToolStripButton();
            this.btnOperationDelete = new System.Windows.Forms.ToolStripButton();
            this.btnOperationClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOperationAddCurve = new System.Windows.Forms.ToolStripButton();
            this.btnOperationEditCurve = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOperationSelect = new System.Windows.Forms.ToolStripButton();
            this.btnOperationZoom = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOperationProperties = new System.Windows.Forms.ToolStripButton();
            this.tabPageWave = new DevExpress.XtraTab.XtraTabPage();
            this.gridWave = new DevExpress.XtraGrid.GridControl();
            this.gridViewWave = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStripWave = new System.Windows.Forms.ToolStrip();
            this.btnWaveLoad = new System.Windows.Forms.ToolStripButton();
            this.btnWaveRows = new System.Windows.Forms.ToolStripButton();
            this.btnWaveAdd = new System.Windows.Forms.ToolStripButton();
            this.btnWaveDelete = new System.Windows.Forms.ToolStripButton();
            this.btnWaveClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnWaveZoom = new System.Windows.Forms.ToolStripButton();
            this.tabPageSurgeTank = new DevExpress.XtraTab.XtraTabPage();
            this.gridSurgeTank = new DevExpress.XtraGrid.GridControl();
            this.gridViewSurgeTank = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStripSurgeTank = new System.Windows.Forms.ToolStrip();
            this.btnSurgeTankRows = new System.Windows.Forms.ToolStripButton();
            this.btnSurgeTankAdd = new System.Windows.Forms.ToolStripButton();
            this.btnSurgeTankDelete = new System.Windows.Forms.ToolStripButton();
            this.btnSurgeTankClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSurgeTankSelect = new System.Windows.Forms.ToolStripButton();
            this.btnSurgeTankZoom = new System.Windows.Forms.ToolStripButton();
            this.btnSurgeTankGraph = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSurgeTankProperty = new System.Windows.Forms.ToolStripButton();
            this.tabPageSurgeValve = new DevExpress.XtraTab.XtraTabPage();
            this.gridSurgeValve = new DevExpress.XtraGrid.GridControl();
            this.gridViewSurgeValve = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStripSurgeValve = new System.Windows.Forms.ToolStrip();
            this.btnSurgeValveRows = new System.Windows.Forms.ToolStripButton();
            this.btnSurgeValveAdd = new System.Windows.Forms.ToolStripButton();
            this.btnSurgeValveDelete = new System.Windows.Forms.ToolStripButton();
            this.btnSurgeValveClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSurgeValveSelect = new System.Windows.Forms.ToolStripButton();
            this.btnSurgeValveMonitoringNode = new System.Windows.Forms.ToolStripButton();
            this.btnSurgeValveZoom = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSurgeValveProperties = new System.Windows.Forms.ToolStripButton();
            this.tabPageSurgeLeak = new DevExpress.XtraTab.XtraTabPage();
            this.gridLeak = new DevExpress.XtraGrid.GridControl();
            this.gridViewLeak = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStripLeak = new System.Windows.Forms.ToolStrip();
            this.btnSurgeLeakRows = new System.Windows.Forms.ToolStripButton();
            this.btnSurgeLeakAdd = new System.Windows.Forms.ToolStripButton();
            this.btnSurgeLeakDelete = new System.Windows.Forms.ToolStripButton();
            this.btnSurgeLeakClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator11 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSurgeLeakSelectPipe = new System.Windows.Forms.ToolStripButton();
            this.btnSurgeLeakZoom = new System.Windows.Forms.ToolStripButton();
            this.tabPageEventTime = new DevExpress.XtraTab.XtraTabPage();
            this.propertyGridEventTime = new System.Windows.Forms.PropertyGrid();
            this.tabPageOptions = new DevExpress.XtraTab.XtraTabPage();
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.toolStripMain.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl1)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.tabPageOperation.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridOperation)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewOperation)).BeginInit();
            this.toolStripOperation.SuspendLayout();
            this.tabPageWave.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridWave)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewWave)).BeginInit();
            this.toolStripWave.SuspendLayout();
            this.tabPageSurgeTank.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridSurgeTank)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewSurgeTank)).BeginInit();
            this.toolStripSurgeTank.SuspendLayout();
            this.tabPageSurgeValve.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridSurgeValve)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewSurgeValve)).BeginInit();
            this.toolStripSurgeValve.SuspendLayout();
            this.tabPageSurgeLeak.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridLeak)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewLeak)).BeginInit();
            this.toolStripLeak.SuspendLayout();
            this.tabPageEventTime.SuspendLayout();
            this.tabPageOptions.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStripMain
            // 
            this.toolStripMain.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStripMain.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnImport,
            this.btnResetDefault,
            this.toolStripSeparator8,
            this.btnRun,
            this.btnStatusReport,
            this.toolStripSeparator10,
            this.btnCalculator});
            this.toolStripMain.Location = new System.Drawing.Point(10, 5);
            this.toolStripMain.Name = "toolStripMain";
            this.toolStripMain.Size = new System.Drawing.Size(875, 27);
            this.toolStripMain.TabIndex = 34;
            this.toolStripMain.Text = "toolStrip7";
            this.toolStripMain.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStripMain_ItemClicked);
            // 
            // btnImport
            // 
            this.btnImport.Image = ((System.Drawing.Image)(resources.GetObject("btnImport.Image")));
            this.btnImport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(78, 24);
            this.btnImport.Text = "Import";
            this.btnImport.Visible = false;
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // btnResetDefault
            // 
            this.btnResetDefault.Image = ((System.Drawing.Image)(resources.GetObject("btnResetDefault.Image")));
            this.btnResetDefault.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnResetDefault.Name = "btnResetDefault";
            this.btnResetDefault.Size = new System.Drawing.Size(140, 24);
            this.btnResetDefault.Text = "Reset to Default";
            this.btnResetDefault.Visible = false;
            this.btnResetDefault.Click += new System.EventHandler(this.btnResetDefault_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(6, 27);
            this.toolStripSeparator8.Visible = false;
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
            // btnStatusReport
            // 
            this.btnStatusReport.Image = ((System.Drawing.Image)(resources.GetObject("btnStatusReport.Image")));
            this.btnStatusReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnStatusReport.Name = "btnStatusReport";
            this.btnStatusReport.Size = new System.Drawing.Size(122, 24);
            this.btnStatusReport.Text = "Status Report";
            this.btnStatusReport.Click += new System.EventHandler(this.btnStatusReport_Click);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(6, 27);
            // 
            // btnCalculator
            // 
            this.btnCalculator.Image = ((System.Drawing.Image)(resources.GetObject("btnCalculator.Image")));
            this.btnCalculator.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCalculator.Name = "btnCalculator";
            this.btnCalculator.Size = new System.Drawing.Size(186, 24);
            this.btnCalculator.Text = "Wave Speed Calculator";
            this.btnCalculator.Click += new System.EventHandler(this.btnCalculator_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtTitle);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(10, 32);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(10, 5, 10, 10);
            this.groupBox1.Size = new System.Drawing.Size(875, 87);
            this.groupBox1.TabIndex = 35;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Title";
            // 
            // txtTitle
            // 
            this.txtTitle.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtTitle.Location = new System.Drawing.Point(10, 25);
            this.txtTitle.Multiline = true;
            this.txtTitle.Name = "txtTitle";
            this.txtTitle.Size = new System.Drawing.Size(855, 52);
            this.txtTitle.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.tabControl1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(10, 119);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.panel1.Size = new System.Drawing.Size(875, 402);
            this.panel1.TabIndex = 36;
            // 
            // tabControl1
            // 
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 5);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Padding = new System.Windows.Forms.Padding(5);
            this.tabControl1.SelectedTabPage = this.tabPageOperation;
            this.tabControl1.Size = new System.Drawing.Size(875, 397);
            this.tabControl1.TabIndex = 2;
            this.tabControl1.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabPageOperation,
            this.tabPageWave,
            this.tabPageSurgeTank,
            this.tabPageSurgeValve,
            this.tabPageSurgeLeak,
            this.tabPageEventTime,
            this.tabPageOptions});
            // 
            // tabPageOperation
            // 
            this.tabPageOperation.Controls.Add(this.gridOperation);
            this.tabPageOperation.Controls.Add(this.toolStripOperation);
            this.tabPageOperation.Name = "tabPageOperation";
            this.tabPageOperation.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageOperation.Size = new System.Drawing.Size(873, 367);
            this.tabPageOperation.Text = "Operational Changes";
            // 
            // gridOperation
            // 
            this.gridOperation.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridOperation.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridOperation.Location = new System.Drawing.Point(5, 32);
            this.gridOperation.MainView = this.gridViewOperation;
            this.gridOperation.Margin = new System.Windows.Forms.Padding(4);
            this.gridOperation.Name = "gridOperation";
            this.gridOperation.Size = new System.Drawing.Size(863, 330);
            this.gridOperation.TabIndex = 36;
            this.gridOperation.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewOperation});
            // 
            // gridViewOperation
            // 
            this.gridViewOperation.DetailHeight = 431;
            this.gridViewOperation.GridControl = this.gridOperation;
            this.gridViewOperation.Name = "gridViewOperation";
            // 
            // toolStripOperation
            // 
            this.toolStripOperation.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStripOperation.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnOperationRows,
            this.btnOperationAdd,
            this.btnOperationDelete,
            this.btnOperationClear,
            this.toolStripSeparator1,
            this.btnOperationAddCurve,
            this.btnOperationEditCurve,
            this.toolStripSeparator7,
            this.btnOperationSelect,
            this.btnOperationZoom,
            this.toolStripSeparator9,
            this.btnOperationProperties});
            this.toolStripOperation.Location = new System.Drawing.Point(5, 5);
            this.toolStripOperation.Name = "toolStripOperation";
            this.toolStripOperation.Size = new System.Drawing.Size(863, 27);
            this.toolStripOperation.TabIndex = 35;
            this.toolStripOperation.Text = "toolStrip8";
            this.toolStripOperation.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStripOperation_ItemClicked);
            // 
            // btnOperationRows
            // 
            this.btnOperationRows.Image = ((System.Drawing.Image)(resources.GetObject("btnOperationRows.Image")));
            this.btnOperationRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOperationRows.Name = "btnOperationRows";
            this.btnOperationRows.Size = new System.Drawing.Size(68, 24);
            this.btnOperationRows.Text = "Rows";
            this.btnOperationRows.Click += new System.EventHandler(this.btnOperationRows_Click);
            // 
            // btnOperationAdd
            // 
            this.btnOperationAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnOperationAdd.Image")));
            this.btnOperationAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOperationAdd.Name = "btnOperationAdd";
            this.btnOperationAdd.Size = new System.Drawing.Size(61, 24);
            this.btnOperationAdd.Text = "Add";
            this.btnOperationAdd.Click += new System.EventHandler(this.btnOperationAdd_Click);
            // 
            // btnOperationDelete
            // 
            this.btnOperationDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnOperationDelete.Image")));
            this.btnOperationDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOperationDelete.Name = "btnOperationDelete";
            this.btnOperationDelete.Size = new System.Drawing.Size(77, 24);
            this.btnOperationDelete.Text = "Delete";
            this.btnOperationDelete.Click += new System.EventHandler(this.btnOperationDelete_Click);
            // 
            // btnOperationClear
            // 
            this.btnOperationClear.Image = ((System.Drawing.Image)(resources.GetObject("btnOperationClear.Image")));
            this.btnOperationClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOperationClear.Name = "btnOperationClear";
            this.btnOperationClear.Size = new System.Drawing.Size(67, 24);
            this.btnOperationClear.Text = "Clear";
            this.btnOperationClear.Click += new System.EventHandler(this.btnOperationClear_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnOperationAddCurve
            // 
            this.btnOperationAddCurve.Image = ((System.Drawing.Image)(resources.GetObject("btnOperationAddCurve.Image")));
            this.btnOperationAddCurve.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOperationAddCurve.Name = "btnOperationAddCurve";
            this.btnOperationAddCurve.Size = new System.Drawing.Size(102, 24);
            this.btnOperationAddCurve.Text = "Add Curve";
            this.btnOperationAddCurve.Click += new System.EventHandler(this.btnOperationAddCurve_Click);
            // 
            // btnOperationEditCurve
            // 
            this.btnOperationEditCurve.Image = ((System.Drawing.Image)(resources.GetObject("btnOperationEditCurve.Image")));
            this.btnOperationEditCurve.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOperationEditCurve.Name = "btnOperationEditCurve";
            this.btnOperationEditCurve.Size = new System.Drawing.Size(100, 24);
            this.btnOperationEditCurve.Text = "Edit Curve";
            this.btnOperationEditCurve.Click += new System.EventHandler(this.btnOperationEditCurve_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(6, 27);
            // 
            // btnOperationSelect
            // 
            this.btnOperationSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnOperationSelect.Image")));
            this.btnOperationSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOperationSelect.Name = "btnOperationSelect";
            this.btnOperationSelect.Size = new System.Drawing.Size(73, 24);
            this.btnOperationSelect.Text = "Select";
            this.btnOperationSelect.ToolTipText = "Select an asset on the map";
            this.btnOperationSelect.Click += new System.EventHandler(this.btnOperationSelect_Click);
            // 
            // btnOperationZoom
            // 
            this.btnOperationZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnOperationZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnOperationZoom.Image")));
            this.btnOperationZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOperationZoom.Name = "btnOperationZoom";
            this.btnOperationZoom.Size = new System.Drawing.Size(29, 24);
            this.btnOperationZoom.Text = "Zoom";
            this.btnOperationZoom.Click += new System.EventHandler(this.btnOperationZoom_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(6, 27);
            // 
            // btnOperationProperties
            // 
            this.btnOperationProperties.Image = ((System.Drawing.Image)(resources.GetObject("btnOperationProperties.Image")));
            this.btnOperationProperties.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOperationProperties.Name = "btnOperationProperties";
            this.btnOperationProperties.Size = new System.Drawing.Size(100, 24);
            this.btnOperationProperties.Text = "Properties";
            this.btnOperationProperties.Click += new System.EventHandler(this.btnOperationProperties_Click);
            // 
            // tabPageWave
            // 
            this.tabPageWave.Controls.Add(this.gridWave);
            this.tabPageWave.Controls.Add(this.toolStripWave);
            this.tabPageWave.Name = "tabPageWave";
            this.tabPageWave.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageWave.Size = new System.Drawing.Size(873, 367);
            this.tabPageWave.Text = "Pipe Wave Speed";
            // 
            // gridWave
            // 
            this.gridWave.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridWave.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridWave.Location = new System.Drawing.Point(5, 32);
            this.gridWave.MainView = this.gridViewWave;
            this.gridWave.Margin = new System.Windows.Forms.Padding(4);
            this.gridWave.Name = "gridWave";
            this.gridWave.Size = new System.Drawing.Size(863, 330);
            this.gridWave.TabIndex = 38;
            this.gridWave.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewWave});
            // 
            // gridViewWave
            // 
            this.gridViewWave.DetailHeight = 431;
            this.gridViewWave.GridControl = this.gridWave;
            this.gridViewWave.Name = "gridViewWave";
            // 
            // toolStripWave
            // 
            this.toolStripWave.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStripWave.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnWaveLoad,
            this.btnWaveRows,
            this.btnWaveAdd,
            this.btnWaveDelete,
            this.btnWaveClear,
            this.toolStripSeparator2,
            this.btnWaveZoom});
            this.toolStripWave.Location = new System.Drawing.Point(5, 5);
            this.toolStripWave.Name = "toolStripWave";
            this.toolStripWave.Size = new System.Drawing.Size(863, 27);
            this.toolStripWave.TabIndex = 37;
            this.toolStripWave.Text = "toolStrip1";
            this.toolStripWave.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStripWave_ItemClicked);
            // 
            // btnWaveLoad
            // 
            this.btnWaveLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnWaveLoad.Image")));
            this.btnWaveLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnWaveLoad.Name = "btnWaveLoad";
            this.btnWaveLoad.Size = new System.Drawing.Size(105, 24);
            this.btnWaveLoad.Text = "Load Pipes";
            this.btnWaveLoad.Click += new System.EventHandler(this.btnWaveLoad_Click);
            // 
            // btnWaveRows
            // 
            this.btnWaveRows.Image = ((System.Drawing.Image)(resources.GetObject("btnWaveRows.Image")));
            this.btnWaveRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnWaveRows.Name = "btnWaveRows";
            this.btnWaveRows.Size = new System.Drawing.Size(68, 24);
            this.btnWaveRows.Text = "Rows";
            this.btnWaveRows.Click += new System.EventHandler(this.btnWaveRows_Click);
            // 
            // btnWaveAdd
            // 
            this.btnWaveAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnWaveAdd.Image")));
            this.btnWaveAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnWaveAdd.Name = "btnWaveAdd";
            this.btnWaveAdd.Size = new System.Drawing.Size(61, 24);
            this.btnWaveAdd.Text = "Add";
            this.btnWaveAdd.Click += new System.EventHandler(this.btnWaveAdd_Click);
            // 
            // btnWaveDelete
            // 
            this.btnWaveDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnWaveDelete.Image")));
            this.btnWaveDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnWaveDelete.Name = "btnWaveDelete";
            this.btnWaveDelete.Size = new System.Drawing.Size(77, 24);
            this.btnWaveDelete.Text = "Delete";
            this.btnWaveDelete.Click += new System.EventHandler(this.btnWaveDelete_Click);
            // 
            // btnWaveClear
            // 
            this.btnWaveClear.Image = ((System.Drawing.Image)(resources.GetObject("btnWaveClear.Image")));
            this.btnWaveClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnWaveClear.Name = "btnWaveClear";
            this.btnWaveClear.Size = new System.Drawing.Size(67, 24);
            this.btnWaveClear.Text = "Clear";
            this.btnWaveClear.Click += new System.EventHandler(this.btnWaveClear_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // btnWaveZoom
            // 
            this.btnWaveZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnWaveZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnWaveZoom.Image")));
            this.btnWaveZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnWaveZoom.Name = "btnWaveZoom";
            this.btnWaveZoom.Size = new System.Drawing.Size(29, 24);
            this.btnWaveZoom.Text = "Zoom";
            this.btnWaveZoom.Click += new System.EventHandler(this.btnWaveZoom_Click);
            // 
            // tabPageSurgeTank
            // 
            this.tabPageSurgeTank.Controls.Add(this.gridSurgeTank);
            this.tabPageSurgeTank.Controls.Add(this.toolStripSurgeTank);
            this.tabPageSurgeTank.Name = "tabPageSurgeTank";
            this.tabPageSurgeTank.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageSurgeTank.Size = new System.Drawing.Size(873, 367);
            this.tabPageSurgeTank.Text = "Surge Protection Devices";
            // 
            // gridSurgeTank
            // 
            this.gridSurgeTank.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridSurgeTank.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridSurgeTank.Location = new System.Drawing.Point(5, 32);
            this.gridSurgeTank.MainView = this.gridViewSurgeTank;
            this.gridSurgeTank.Margin = new System.Windows.Forms.Padding(4);
            this.gridSurgeTank.Name = "gridSurgeTank";
            this.gridSurgeTank.Size = new System.Drawing.Size(863, 330);
            this.gridSurgeTank.TabIndex = 38;
            this.gridSurgeTank.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewSurgeTank});
            // 
            // gridViewSurgeTank
            // 
            this.gridViewSurgeTank.DetailHeight = 431;
            this.gridViewSurgeTank.GridControl = this.gridSurgeTank;
            this.gridViewSurgeTank.Name = "gridViewSurgeTank";
            // 
            // toolStripSurgeTank
            // 
            this.toolStripSurgeTank.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStripSurgeTank.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSurgeTankRows,
            this.btnSurgeTankAdd,
            this.btnSurgeTankDelete,
            this.btnSurgeTankClear,
            this.toolStripSeparator4,
            this.btnSurgeTankSelect,
            this.btnSurgeTankZoom,
            this.btnSurgeTankGraph,
            this.toolStripSeparator3,
            this.btnSurgeTankProperty});
            this.toolStripSurgeTank.Location = new System.Drawing.Point(5, 5);
            this.toolStripSurgeTank.Name = "toolStripSurgeTank";
            this.toolStripSurgeTank.Size = new System.Drawing.Size(863, 27);
            this.toolStripSurgeTank.TabIndex = 37;
            this.toolStripSurgeTank.Text = "toolStrip8";
            this.toolStripSurgeTank.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStripSurgeTank_ItemClicked);
            // 
            // btnSurgeTankRows
            // 
            this.btnSurgeTankRows.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeTankRows.Image")));
            this.btnSurgeTankRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeTankRows.Name = "btnSurgeTankRows";
            this.btnSurgeTankRows.Size = new System.Drawing.Size(68, 24);
            this.btnSurgeTankRows.Text = "Rows";
            this.btnSurgeTankRows.Click += new System.EventHandler(this.btnSurgeTankRows_Click);
            // 
            // btnSurgeTankAdd
            // 
            this.btnSurgeTankAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeTankAdd.Image")));
            this.btnSurgeTankAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeTankAdd.Name = "btnSurgeTankAdd";
            this.btnSurgeTankAdd.Size = new System.Drawing.Size(61, 24);
            this.btnSurgeTankAdd.Text = "Add";
            this.btnSurgeTankAdd.Click += new System.EventHandler(this.btnSurgeTankAdd_Click);
            // 
            // btnSurgeTankDelete
            // 
            this.btnSurgeTankDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeTankDelete.Image")));
            this.btnSurgeTankDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeTankDelete.Name = "btnSurgeTankDelete";
            this.btnSurgeTankDelete.Size = new System.Drawing.Size(77, 24);
            this.btnSurgeTankDelete.Text = "Delete";
            this.btnSurgeTankDelete.Click += new System.EventHandler(this.btnSurgeTankDelete_Click);
            // 
            // btnSurgeTankClear
            // 
            this.btnSurgeTankClear.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeTankClear.Image")));
            this.btnSurgeTankClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeTankClear.Name = "btnSurgeTankClear";
            this.btnSurgeTankClear.Size = new System.Drawing.Size(67, 24);
            this.btnSurgeTankClear.Text = "Clear";
            this.btnSurgeTankClear.Click += new System.EventHandler(this.btnSurgeTankClear_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 27);
            // 
            // btnSurgeTankSelect
            // 
            this.btnSurgeTankSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeTankSelect.Image")));
            this.btnSurgeTankSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeTankSelect.Name = "btnSurgeTankSelect";
            this.btnSurgeTankSelect.Size = new System.Drawing.Size(131, 24);
            this.btnSurgeTankSelect.Text = "Select Junction";
            this.btnSurgeTankSelect.ToolTipText = "Select an asset on the map";
            this.btnSurgeTankSelect.Click += new System.EventHandler(this.btnSurgeTankSelect_Click);
            // 
            // btnSurgeTankZoom
            // 
            this.btnSurgeTankZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSurgeTankZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeTankZoom.Image")));
            this.btnSurgeTankZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeTankZoom.Name = "btnSurgeTankZoom";
            this.btnSurgeTankZoom.Size = new System.Drawing.Size(29, 24);
            this.btnSurgeTankZoom.Text = "Zoom";
            this.btnSurgeTankZoom.Click += new System.EventHandler(this.btnSurgeTankZoom_Click);
            // 
            // btnSurgeTankGraph
            // 
            this.btnSurgeTankGraph.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeTankGraph.Image")));
            this.btnSurgeTankGraph.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeTankGraph.Name = "btnSurgeTankGraph";
            this.btnSurgeTankGraph.Size = new System.Drawing.Size(73, 24);
            this.btnSurgeTankGraph.Text = "Graph";
            this.btnSurgeTankGraph.Click += new System.EventHandler(this.btnSurgeTankGraph_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            // 
            // btnSurgeTankProperty
            // 
            this.btnSurgeTankProperty.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeTankProperty.Image")));
            this.btnSurgeTankProperty.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeTankProperty.Name = "btnSurgeTankProperty";
            this.btnSurgeTankProperty.Size = new System.Drawing.Size(100, 24);
            this.btnSurgeTankProperty.Text = "Properties";
            this.btnSurgeTankProperty.Click += new System.EventHandler(this.btnSurgeTankProperty_Click);
            // 
            // tabPageSurgeValve
            // 
            this.tabPageSurgeValve.Controls.Add(this.gridSurgeValve);
            this.tabPageSurgeValve.Controls.Add(this.toolStripSurgeValve);
            this.tabPageSurgeValve.Name = "tabPageSurgeValve";
            this.tabPageSurgeValve.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageSurgeValve.PageVisible = false;
            this.tabPageSurgeValve.Size = new System.Drawing.Size(873, 367);
            this.tabPageSurgeValve.Text = "Surge Valves";
            // 
            // gridSurgeValve
            // 
            this.gridSurgeValve.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridSurgeValve.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridSurgeValve.Location = new System.Drawing.Point(5, 32);
            this.gridSurgeValve.MainView = this.gridViewSurgeValve;
            this.gridSurgeValve.Margin = new System.Windows.Forms.Padding(4);
            this.gridSurgeValve.Name = "gridSurgeValve";
            this.gridSurgeValve.Size = new System.Drawing.Size(863, 330);
            this.gridSurgeValve.TabIndex = 40;
            this.gridSurgeValve.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewSurgeValve});
            // 
            // gridViewSurgeValve
            // 
            this.gridViewSurgeValve.DetailHeight = 431;
            this.gridViewSurgeValve.GridControl = this.gridSurgeValve;
            this.gridViewSurgeValve.Name = "gridViewSurgeValve";
            // 
            // toolStripSurgeValve
            // 
            this.toolStripSurgeValve.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStripSurgeValve.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSurgeValveRows,
            this.btnSurgeValveAdd,
            this.btnSurgeValveDelete,
            this.btnSurgeValveClear,
            this.toolStripSeparator5,
            this.btnSurgeValveSelect,
            this.btnSurgeValveMonitoringNode,
            this.btnSurgeValveZoom,
            this.toolStripSeparator6,
            this.btnSurgeValveProperties});
            this.toolStripSurgeValve.Location = new System.Drawing.Point(5, 5);
            this.toolStripSurgeValve.Name = "toolStripSurgeValve";
            this.toolStripSurgeValve.Size = new System.Drawing.Size(863, 27);
            this.toolStripSurgeValve.TabIndex = 39;
            this.toolStripSurgeValve.Text = "toolStrip8";
            this.toolStripSurgeValve.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStripSurgeValve_ItemClicked);
            // 
            // btnSurgeValveRows
            // 
            this.btnSurgeValveRows.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeValveRows.Image")));
            this.btnSurgeValveRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeValveRows.Name = "btnSurgeValveRows";
            this.btnSurgeValveRows.Size = new System.Drawing.Size(68, 24);
            this.btnSurgeValveRows.Text = "Rows";
            this.btnSurgeValveRows.Click += new System.EventHandler(this.btnSurgeValveRows_Click);
            // 
            // btnSurgeValveAdd
            // 
            this.btnSurgeValveAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeValveAdd.Image")));
            this.btnSurgeValveAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeValveAdd.Name = "btnSurgeValveAdd";
            this.btnSurgeValveAdd.Size = new System.Drawing.Size(61, 24);
            this.btnSurgeValveAdd.Text = "Add";
            this.btnSurgeValveAdd.Click += new System.EventHandler(this.btnSurgeValveAdd_Click);
            // 
            // btnSurgeValveDelete
            // 
            this.btnSurgeValveDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeValveDelete.Image")));
            this.btnSurgeValveDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeValveDelete.Name = "btnSurgeValveDelete";
            this.btnSurgeValveDelete.Size = new System.Drawing.Size(77, 24);
            this.btnSurgeValveDelete.Text = "Delete";
            this.btnSurgeValveDelete.Click += new System.EventHandler(this.btnSurgeValveDelete_Click);
            // 
            // btnSurgeValveClear
            // 
            this.btnSurgeValveClear.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeValveClear.Image")));
            this.btnSurgeValveClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeValveClear.Name = "btnSurgeValveClear";
            this.btnSurgeValveClear.Size = new System.Drawing.Size(67, 24);
            this.btnSurgeValveClear.Text = "Clear";
            this.btnSurgeValveClear.Click += new System.EventHandler(this.btnSurgeValveClear_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 27);
            // 
            // btnSurgeValveSelect
            // 
            this.btnSurgeValveSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeValveSelect.Image")));
            this.btnSurgeValveSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeValveSelect.Name = "btnSurgeValveSelect";
            this.btnSurgeValveSelect.Size = new System.Drawing.Size(112, 24);
            this.btnSurgeValveSelect.Text = "Select Valve";
            this.btnSurgeValveSelect.ToolTipText = "Select an asset on the map";
            this.btnSurgeValveSelect.Click += new System.EventHandler(this.btnSurgeValveSelect_Click);
            // 
            // btnSurgeValveMonitoringNode
            // 
            this.btnSurgeValveMonitoringNode.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeValveMonitoringNode.Image")));
            this.btnSurgeValveMonitoringNode.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeValveMonitoringNode.Name = "btnSurgeValveMonitoringNode";
            this.btnSurgeValveMonitoringNode.Size = new System.Drawing.Size(148, 24);
            this.btnSurgeValveMonitoringNode.Text = "Monitoring Node";
            this.btnSurgeValveMonitoringNode.ToolTipText = "Select a junction on the map for the monitoring node";
            this.btnSurgeValveMonitoringNode.Click += new System.EventHandler(this.btnSurgeValveMonitoringNode_Click);
            // 
            // btnSurgeValveZoom
            // 
            this.btnSurgeValveZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSurgeValveZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeValveZoom.Image")));
            this.btnSurgeValveZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeValveZoom.Name = "btnSurgeValveZoom";
            this.btnSurgeValveZoom.Size = new System.Drawing.Size(29, 24);
            this.btnSurgeValveZoom.Text = "Zoom";
            this.btnSurgeValveZoom.Click += new System.EventHandler(this.btnSurgeValveZoom_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 27);
            // 
            // btnSurgeValveProperties
            // 
            this.btnSurgeValveProperties.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeValveProperties.Image")));
            this.btnSurgeValveProperties.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeValveProperties.Name = "btnSurgeValveProperties";
            this.btnSurgeValveProperties.Size = new System.Drawing.Size(100, 24);
            this.btnSurgeValveProperties.Text = "Properties";
            this.btnSurgeValveProperties.Click += new System.EventHandler(this.btnSurgeValveProperties_Click);
            // 
            // tabPageSurgeLeak
            // 
            this.tabPageSurgeLeak.Controls.Add(this.gridLeak);
            this.tabPageSurgeLeak.Controls.Add(this.toolStripLeak);
            this.tabPageSurgeLeak.Name = "tabPageSurgeLeak";
            this.tabPageSurgeLeak.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageSurgeLeak.Size = new System.Drawing.Size(873, 367);
            this.tabPageSurgeLeak.Text = "Break Analysis";
            // 
            // gridLeak
            // 
            this.gridLeak.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridLeak.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridLeak.Location = new System.Drawing.Point(5, 32);
            this.gridLeak.MainView = this.gridViewLeak;
            this.gridLeak.Margin = new System.Windows.Forms.Padding(4);
            this.gridLeak.Name = "gridLeak";
            this.gridLeak.Size = new System.Drawing.Size(863, 330);
            this.gridLeak.TabIndex = 40;
            this.gridLeak.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewLeak});
            // 
            // gridViewLeak
            // 
            this.gridViewLeak.DetailHeight = 431;
            this.gridViewLeak.GridControl = this.gridLeak;
            this.gridViewLeak.Name = "gridViewLeak";
            // 
            // toolStripLeak
            // 
            this.toolStripLeak.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStripLeak.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSurgeLeakRows,
            this.btnSurgeLeakAdd,
            this.btnSurgeLeakDelete,
            this.btnSurgeLeakClear,
            this.toolStripSeparator11,
            this.btnSurgeLeakSelectPipe,
            this.btnSurgeLeakZoom});
            this.toolStripLeak.Location = new System.Drawing.Point(5, 5);
            this.toolStripLeak.Name = "toolStripLeak";
            this.toolStripLeak.Size = new System.Drawing.Size(863, 27);
            this.toolStripLeak.TabIndex = 39;
            this.toolStripLeak.Text = "toolStrip8";
            this.toolStripLeak.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStripLeak_ItemClicked);
            // 
            // btnSurgeLeakRows
            // 
            this.btnSurgeLeakRows.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeLeakRows.Image")));
            this.btnSurgeLeakRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeLeakRows.Name = "btnSurgeLeakRows";
            this.btnSurgeLeakRows.Size = new System.Drawing.Size(68, 24);
            this.btnSurgeLeakRows.Text = "Rows";
            this.btnSurgeLeakRows.Visible = false;
            // 
            // btnSurgeLeakAdd
            // 
            this.btnSurgeLeakAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeLeakAdd.Image")));
            this.btnSurgeLeakAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeLeakAdd.Name = "btnSurgeLeakAdd";
            this.btnSurgeLeakAdd.Size = new System.Drawing.Size(61, 24);
            this.btnSurgeLeakAdd.Text = "Add";
            this.btnSurgeLeakAdd.Visible = false;
            // 
            // btnSurgeLeakDelete
            // 
            this.btnSurgeLeakDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeLeakDelete.Image")));
            this.btnSurgeLeakDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeLeakDelete.Name = "btnSurgeLeakDelete";
            this.btnSurgeLeakDelete.Size = new System.Drawing.Size(77, 24);
            this.btnSurgeLeakDelete.Text = "Delete";
            this.btnSurgeLeakDelete.Click += new System.EventHandler(this.btnSurgeLeakDelete_Click);
            // 
            // btnSurgeLeakClear
            // 
            this.btnSurgeLeakClear.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeLeakClear.Image")));
            this.btnSurgeLeakClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeLeakClear.Name = "btnSurgeLeakClear";
            this.btnSurgeLeakClear.Size = new System.Drawing.Size(67, 24);
            this.btnSurgeLeakClear.Text = "Clear";
            this.btnSurgeLeakClear.Click += new System.EventHandler(this.btnSurgeLeakClear_Click);
            // 
            // toolStripSeparator11
            // 
            this.toolStripSeparator11.Name = "toolStripSeparator11";
            this.toolStripSeparator11.Size = new System.Drawing.Size(6, 27);
            // 
            // btnSurgeLeakSelectPipe
            // 
            this.btnSurgeLeakSelectPipe.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeLeakSelectPipe.Image")));
            this.btnSurgeLeakSelectPipe.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeLeakSelectPipe.Name = "btnSurgeLeakSelectPipe";
            this.btnSurgeLeakSelectPipe.Size = new System.Drawing.Size(106, 24);
            this.btnSurgeLeakSelectPipe.Text = "Select Pipe";
            this.btnSurgeLeakSelectPipe.ToolTipText = "Select an asset on the map";
            this.btnSurgeLeakSelectPipe.Click += new System.EventHandler(this.btnSurgeLeakSelectPipe_Click);
            // 
            // btnSurgeLeakZoom
            // 
            this.btnSurgeLeakZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSurgeLeakZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnSurgeLeakZoom.Image")));
            this.btnSurgeLeakZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSurgeLeakZoom.Name = "btnSurgeLeakZoom";
            this.btnSurgeLeakZoom.Size = new System.Drawing.Size(29, 24);
            this.btnSurgeLeakZoom.Text = "Zoom";
            this.btnSurgeLeakZoom.Click += new System.EventHandler(this.btnSurgeLeakZoom_Click);
            // 
            // tabPageEventTime
            // 
            this.tabPageEventTime.Controls.Add(this.propertyGridEventTime);
            this.tabPageEventTime.Name = "tabPageEventTime";
            this.tabPageEventTime.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageEventTime.Size = new System.Drawing.Size(873, 367);
            this.tabPageEventTime.Text = "Event Time";
            // 
            // propertyGridEventTime
            // 
            this.propertyGridEventTime.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridEventTime.Location = new System.Drawing.Point(5, 5);
            this.propertyGridEventTime.Name = "propertyGridEventTime";
            this.propertyGridEventTime.Size = new System.Drawing.Size(863, 357);
            this.propertyGridEventTime.TabIndex = 1;
            // 
            // tabPageOptions
            // 
            this.tabPageOptions.Controls.Add(this.propertyGrid1);
            this.tabPageOptions.Name = "tabPageOptions";
            this.tabPageOptions.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageOptions.Size = new System.Drawing.Size(873, 367);
            this.tabPageOptions.Text = "Options";
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid1.Location = new System.Drawing.Point(5, 5);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new System.Drawing.Size(863, 357);
            this.propertyGrid1.TabIndex = 0;
            // 
            // frmEditSurgeModel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(895, 531);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.toolStripMain);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "frmEditSurgeModel";
            this.Padding = new System.Windows.Forms.Padding(10, 5, 10, 10);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit Surge Model";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmEditSurgeModel_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmEditSurgeModel_KeyDown);
            this.toolStripMain.ResumeLayout(false);
            this.toolStripMain.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl1)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tabPageOperation.ResumeLayout(false);
            this.tabPageOperation.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridOperation)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewOperation)).EndInit();
            this.toolStripOperation.ResumeLayout(false);
            this.toolStripOperation.PerformLayout();
            this.tabPageWave.ResumeLayout(false);
            this.tabPageWave.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridWave)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewWave)).EndInit();
            this.toolStripWave.ResumeLayout(false);
            this.toolStripWave.PerformLayout();
            this.tabPageSurgeTank.ResumeLayout(false);
            this.tabPageSurgeTank.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridSurgeTank)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewSurgeTank)).EndInit();
            this.toolStripSurgeTank.ResumeLayout(false);
            this.toolStripSurgeTank.PerformLayout();
            this.tabPageSurgeValve.ResumeLayout(false);
            this.tabPageSurgeValve.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridSurgeValve)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewSurgeValve)).EndInit();
            this.toolStripSurgeValve.ResumeLayout(false);
            this.toolStripSurgeValve.PerformLayout();
            this.tabPageSurgeLeak.ResumeLayout(false);
            this.tabPageSurgeLeak.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridLeak)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewLeak)).EndInit();
            this.toolStripLeak.ResumeLayout(false);
            this.toolStripLeak.PerformLayout();
            this.tabPageEventTime.ResumeLayout(false);
            this.tabPageOptions.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private ToolStrip toolStripMain;
        private ToolStripButton btnImport;
        private ToolStripButton btnRun;
        private GroupBox groupBox1;
        private TextBox txtTitle;
        private Panel panel1;
        private DevExpress.XtraTab.XtraTabControl tabControl1;
        private DevExpress.XtraTab.XtraTabPage tabPageOptions;
        private PropertyGrid propertyGrid1;
        private ToolStripButton toolStripButton11;
        private ToolStripButton toolStripButton12;
        private ToolStripButton toolStripButton13;
        private ToolStripButton toolStripButton14;
        private ToolStripButton toolStripButton15;
        private DevExpress.XtraTab.XtraTabPage tabPageOperation;
        private DevExpress.XtraGrid.GridControl gridOperation;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewOperation;
        private ToolStrip toolStripOperation;
        private ToolStripButton btnOperationClear;
        private ToolStripSeparator toolStripSeparator7;
        private ToolStripButton btnOperationRows;
        private ToolStripButton btnOperationAdd;
        private ToolStripButton btnOperationDelete;
        private ToolStripButton btnOperationSelect;
        private ToolStripButton btnOperationZoom;
        private ToolStripButton btnResetDefault;
        private ToolStripSeparator toolStripSeparator8;
        private ToolStripButton btnStatusReport;
        private ToolStripSeparator toolStripSeparator1;
        private ToolStripButton btnOperationAddCurve;
        private ToolStripButton btnOperationEditCurve;
        private DevExpress.XtraTab.XtraTabPage tabPageWave;
        private DevExpress.XtraGrid.GridControl gridWave;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewWave;
        private ToolStrip toolStripWave;
        private ToolStripButton btnWaveLoad;
        private ToolStripButton btnWaveRows;
        private ToolStripButton btnWaveAdd;
        private ToolStripButton btnWaveDelete;
        private ToolStripButton btnWaveClear;
        private ToolStripSeparator toolStripSeparator2;
        private ToolStripButton btnWaveZoom;
        private DevExpress.XtraTab.XtraTabPage tabPageSurgeTank;
        private DevExpress.XtraGrid.GridControl gridSurgeTank;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewSurgeTank;
        private ToolStrip toolStripSurgeTank;
        private ToolStripButton btnSurgeTankRows;
        private ToolStripButton btnSurgeTankAdd;
        private ToolStripButton btnSurgeTankDelete;
        private ToolStripButton btnSurgeTankClear;
        private ToolStripSeparator toolStripSeparator4;
        private ToolStripButton btnSurgeTankSelect;
        private ToolStripButton btnSurgeTankZoom;
        private ToolStripButton btnSurgeTankProperty;
        private ToolStripSeparator toolStripSeparator3;
        private DevExpress.XtraTab.XtraTabPage tabPageSurgeValve;
        private DevExpress.XtraGrid.GridControl gridSurgeValve;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewSurgeValve;
        private ToolStrip toolStripSurgeValve;
        private ToolStripButton btnSurgeValveRows;
        private ToolStripButton btnSurgeValveAdd;
        private ToolStripButton btnSurgeValveDelete;
        private ToolStripButton btnSurgeValveClear;
        private ToolStripSeparator toolStripSeparator5;
        private ToolStripButton btnSurgeValveSelect;
        private ToolStripButton btnSurgeValveZoom;
        private ToolStripSeparator toolStripSeparator6;
        private ToolStripButton btnSurgeValveProperties;
        private ToolStripButton btnSurgeValveMonitoringNode;
        private ToolStripSeparator toolStripSeparator9;
        private ToolStripButton btnOperationProperties;
        private ToolStripButton btnSurgeTankGraph;
        private DevExpress.XtraTab.XtraTabPage tabPageEventTime;
        private PropertyGrid propertyGridEventTime;
        private ToolStripSeparator toolStripSeparator10;
        private ToolStripButton btnCalculator;
        private DevExpress.XtraTab.XtraTabPage tabPageSurgeLeak;
        private DevExpress.XtraGrid.GridControl gridLeak;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewLeak;
        private ToolStrip toolStripLeak;
        private ToolStripButton btnSurgeLeakRows;
        private ToolStripButton btnSurgeLeakAdd;
        private ToolStripButton btnSurgeLeakDelete;
        private ToolStripButton btnSurgeLeakClear;
        private ToolStripSeparator toolStripSeparator11;
        private ToolStripButton btnSurgeLeakSelectPipe;
        private ToolStripButton btnSurgeLeakZoom;
    }
}
