namespace CyneTra.AssetModule.MSX
{
    partial class frmEditMSXModel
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmEditMSXModel));
            this.toolStrip7 = new System.Windows.Forms.ToolStrip();
            this.btnImport = new System.Windows.Forms.ToolStripButton();
            this.btnResetDefault = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.btnRun = new System.Windows.Forms.ToolStripButton();
            this.btnStatusReport = new System.Windows.Forms.ToolStripButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtTitle = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tabControl1 = new DevExpress.XtraTab.XtraTabControl();
            this.tabPageOptions = new DevExpress.XtraTab.XtraTabPage();
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.tabPageSpecies = new DevExpress.XtraTab.XtraTabPage();
            this.gridSpecies = new DevExpress.XtraGrid.GridControl();
            this.gridViewSpecies = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnSpeciesRows = new System.Windows.Forms.ToolStripButton();
            this.btnSpeciesAdd = new System.Windows.Forms.ToolStripButton();
            this.btnSpeciesDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSpeciesClear = new System.Windows.Forms.ToolStripButton();
            this.tabPageCoefficients = new DevExpress.XtraTab.XtraTabPage();
            this.gridCoefficients = new DevExpress.XtraGrid.GridControl();
            this.gridViewCoefficients = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.btnCoefRows = new System.Windows.Forms.ToolStripButton();
            this.btnCoefAdd = new System.Windows.Forms.ToolStripButton();
            this.btnCoefDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnCoefClear = new System.Windows.Forms.ToolStripButton();
            this.tabPageTerms = new DevExpress.XtraTab.XtraTabPage();
            this.gridTerms = new DevExpress.XtraGrid.GridControl();
            this.gridViewTerms = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip3 = new System.Windows.Forms.ToolStrip();
            this.btnTermsRows = new System.Windows.Forms.ToolStripButton();
            this.btnTermsAdd = new System.Windows.Forms.ToolStripButton();
            this.btnTermsDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnTermsClear = new System.Windows.Forms.ToolStripButton();
            this.tabPageParameter = new DevExpress.XtraTab.XtraTabPage();
            this.gridParameter = new DevExpress.XtraGrid.GridControl();
            this.gridViewParameter = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip9 = new System.Windows.Forms.ToolStrip();
            this.btnParameterLoad = new System.Windows.Forms.ToolStripButton();
            this.btnParameterClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.btnParameterRows = new System.Windows.Forms.ToolStripButton();
            this.btnParameterAdd = new System.Windows.Forms.ToolStripButton();
            this.btnParameterDelete = new System.Windows.Forms.ToolStripButton();
            this.btnParameterSelect = new System.Windows.Forms.ToolStripButton();
            this.tabPagePipes = new DevExpress.XtraTab.XtraTabPage();
            this.gridPipes = new DevExpress.XtraGrid.GridControl();
            this.gridViewPipes = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip4 = new System.Windows.Forms.ToolStrip();
            this.btnPipeLoad = new System.Windows.Forms.ToolStripButton();
            this.btnPipeClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPipeRows = new System.Windows.Forms.ToolStripButton();
            this.btnPipeAdd = new System.Windows.Forms.ToolStripButton();
            this.btnPipeDelete = new System.Windows.Forms.ToolStripButton();
            this.tabPageTanks = new DevExpress.XtraTab.XtraTabPage();
            this.gridTanks = new DevExpress.XtraGrid.GridControl();
            this.gridViewTanks = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip5 = new System.Windows.Forms.ToolStrip();
            this.btnTankLoad = new System.Windows.Forms.ToolStripButton();
            this.btnTankClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.btnTankRows = new System.Windows.Forms.ToolStripButton();
            this.btnTankAdd = new System.Windows.Forms.ToolStripButton();
            this.btnTankDelete = new System.Windows.Forms.ToolStripButton();
            this.tabPageSource = new DevExpress.XtraTab.XtraTabPage();
            this.gridSource = new DevExpress.XtraGrid.GridControl();
            this.gridViewSource = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip8 = new System.Windows.Forms.ToolStrip();
            this.btnSourceRows = new System.Windows.Forms.ToolStripButton();
            this.btnSourceAdd = new System.Windows.Forms.ToolStripButton();
            this.btnSourceDelete = new System.Windows.Forms.ToolStripButton();
            this.btnSourceClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSourceSelect = new System.Windows.Forms.ToolStripButton();
            this.btnSourceLoad = new System.Windows.Forms.ToolStripButton();
            this.btnSourceZoom = new System.Windows.Forms.ToolStripButton();
            this.tabPageQuality = new DevExpress.XtraTab.XtraTabPage();
            this.gridQuality = new DevExpress.XtraGrid.GridControl();
            this.gridViewQuality = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip6 = new System.Windows.Forms.ToolStrip();
            this.btnQualityRows = new System.Windows.Forms.ToolStripButton();
            this.btnQualityAdd = new System.Windows.Forms.ToolStripButton();
            this.btnQualityDelete = new System.Windows.Forms.ToolStripButton();
            this.btnQualityClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.btnQualitySelect = new System.Windows.Forms.ToolStripButton();
            this.btnQualityLoad = new System.Windows.Forms.ToolStripButton();
            this.btnQualityZoom = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            this.btnParameterZoom = new System.Windows.Forms.ToolStripButton();
            this.toolStrip7.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl1)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.tabPageOptions.SuspendLayout();
            this.tabPageSpecies.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridSpecies)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewSpecies)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.tabPageCoefficients.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridCoefficients)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewCoefficients)).BeginInit();
            this.toolStrip2.SuspendLayout();
            this.tabPageTerms.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridTerms)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewTerms)).BeginInit();
            this.toolStrip3.SuspendLayout();
            this.tabPageParameter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridParameter)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewParameter)).BeginInit();
            this.toolStrip9.SuspendLayout();
            this.tabPagePipes.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridPipes)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewPipes)).BeginInit();
            this.toolStrip4.SuspendLayout();
            this.tabPageTanks.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridTanks)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewTanks)).BeginInit();
            this.toolStrip5.SuspendLayout();
            this.tabPageSource.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewSource)).BeginInit();
            this.toolStrip8.SuspendLayout();
            this.tabPageQuality.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridQuality)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewQuality)).BeginInit();
            this.toolStrip6.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip7
            // 
            this.toolStrip7.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip7.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnImport,
            this.btnResetDefault,
            this.toolStripSeparator8,
            this.btnRun,
            this.btnStatusReport});
            this.toolStrip7.Location = new System.Drawing.Point(10, 5);
            this.toolStrip7.Name = "toolStrip7";
            this.toolStrip7.Size = new System.Drawing.Size(729, 27);
            this.toolStrip7.TabIndex = 34;
            this.toolStrip7.Text = "toolStrip7";
            this.toolStrip7.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip_ItemClicked);
            // 
            // btnImport
            // 
            this.btnImport.Image = ((System.Drawing.Image)(resources.GetObject("btnImport.Image")));
            this.btnImport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnImport.Name = "btnImport";
            this.btnImport.Size = new System.Drawing.Size(78, 24);
            this.btnImport.Text = "Import";
            this.btnImport.Click += new System.EventHandler(this.btnImport_Click);
            // 
            // btnResetDefault
            // 
            this.btnResetDefault.Image = ((System.Drawing.Image)(resources.GetObject("btnResetDefault.Image")));
            this.btnResetDefault.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnResetDefault.Name = "btnResetDefault";
            this.btnResetDefault.Size = new System.Drawing.Size(140, 24);
            this.btnResetDefault.Text = "Reset to Default";
            this.btnResetDefault.Click += new System.EventHandler(this.btnResetDefault_Click);
            // 
            // toolStripSeparator8
            // 
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(6, 27);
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
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtTitle);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(10, 32);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(10, 5, 10, 10);
            this.groupBox1.Size = new System.Drawing.Size(729, 87);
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
            this.txtTitle.Size = new System.Drawing.Size(709, 52);
            this.txtTitle.TabIndex = 0;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.tabControl1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(10, 119);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.panel1.Size = new System.Drawing.Size(729, 390);
            this.panel1.TabIndex = 36;
            // 
            // tabControl1
            // 
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 5);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Padding = new System.Windows.Forms.Padding(5);
            this.tabControl1.SelectedTabPage = this.tabPageOptions;
            this.tabControl1.Size = new System.Drawing.Size(729, 385);
            this.tabControl1.TabIndex = 2;
            this.tabControl1.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabPageOptions,
            this.tabPageSpecies,
            this.tabPageCoefficients,
            this.tabPageTerms,
            this.tabPageParameter,
            this.tabPagePipes,
            this.tabPageTanks,
            this.tabPageSource,
            this.tabPageQuality});
            // 
            // tabPageOptions
            // 
            this.tabPageOptions.Controls.Add(this.propertyGrid1);
            this.tabPageOptions.Name = "tabPageOptions";
            this.tabPageOptions.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageOptions.Size = new System.Drawing.Size(727, 355);
            this.tabPageOptions.Text = "Options";
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid1.Location = new System.Drawing.Point(5, 5);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new System.Drawing.Size(717, 345);
            this.propertyGrid1.TabIndex = 0;
            // 
            // tabPageSpecies
            // 
            this.tabPageSpecies.Controls.Add(this.gridSpecies);
            this.tabPageSpecies.Controls.Add(this.toolStrip1);
            this.tabPageSpecies.Name = "tabPageSpecies";
            this.tabPageSpecies.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageSpecies.Size = new System.Drawing.Size(727, 355);
            this.tabPageSpecies.Text = "Species";
            // 
            // gridSpecies
            // 
            this.gridSpecies.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridSpecies.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridSpecies.Location = new System.Drawing.Point(5, 32);
            this.gridSpecies.MainView = this.gridViewSpecies;
            this.gridSpecies.Margin = new System.Windows.Forms.Padding(4);
            this.gridSpecies.Name = "gridSpecies";
            this.gridSpecies.Size = new System.Drawing.Size(717, 318);
            this.gridSpecies.TabIndex = 28;
            this.gridSpecies.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewSpecies});
            // 
            // gridViewSpecies
            // 
            this.gridViewSpecies.DetailHeight = 431;
            this.gridViewSpecies.GridControl = this.gridSpecies;
            this.gridViewSpecies.Name = "gridViewSpecies";
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSpeciesRows,
            this.btnSpeciesAdd,
            this.btnSpeciesDelete,
            this.toolStripSeparator3,
            this.btnSpeciesClear});
            this.toolStrip1.Location = new System.Drawing.Point(5, 5);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(717, 27);
            this.toolStrip1.TabIndex = 27;
            this.toolStrip1.Text = "toolStrip1";
            this.toolStrip1.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip_ItemClicked);
            // 
            // btnSpeciesRows
            // 
            this.btnSpeciesRows.Image = ((System.Drawing.Image)(resources.GetObject("btnSpeciesRows.Image")));
            this.btnSpeciesRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSpeciesRows.Name = "btnSpeciesRows";
            this.btnSpeciesRows.Size = new System.Drawing.Size(68, 24);
            this.btnSpeciesRows.Text = "Rows";
            this.btnSpeciesRows.Click += new System.EventHandler(this.btnSpeciesRows_Click);
            // 
            // btnSpeciesAdd
            // 
            this.btnSpeciesAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnSpeciesAdd.Image")));
            this.btnSpeciesAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSpeciesAdd.Name = "btnSpeciesAdd";
            this.btnSpeciesAdd.Size = new System.Drawing.Size(61, 24);
            this.btnSpeciesAdd.Text = "Add";
            this.btnSpeciesAdd.Click += new System.EventHandler(this.btnSpeciesAdd_Click);
            // 
            // btnSpeciesDelete
            // 
            this.btnSpeciesDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnSpeciesDelete.Image")));
            this.btnSpeciesDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSpeciesDelete.Name = "btnSpeciesDelete";
            this.btnSpeciesDelete.Size = new System.Drawing.Size(77, 24);
            this.btnSpeciesDelete.Text = "Delete";
            this.btnSpeciesDelete.Click += new System.EventHandler(this.btnSpeciesDelete_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            // 
            // btnSpeciesClear
            // 
            this.btnSpeciesClear.Image = ((System.Drawing.Image)(resources.GetObject("btnSpeciesClear.Image")));
            this.btnSpeciesClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSpeciesClear.Name = "btnSpeciesClear";
            this.btnSpeciesClear.Size = new System.Drawing.Size(67, 24);
            this.btnSpeciesClear.Text = "Clear";
            this.btnSpeciesClear.Click += new System.EventHandler(this.btnSpeciesClear_Click);
            // 
            // tabPageCoefficients
            // 
            this.tabPageCoefficients.Controls.Add(this.gridCoefficients);
            this.tabPageCoefficients.Controls.Add(this.toolStrip2);
            this.tabPageCoefficients.Name = "tabPageCoefficients";
            this.tabPageCoefficients.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageCoefficients.Size = new System.Drawing.Size(727, 355);
            this.tabPageCoefficients.Text = "Coefficients";
            // 
            // gridCoefficients
            // 
            this.gridCoefficients.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridCoefficients.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridCoefficients.Location = new System.Drawing.Point(5, 32);
            this.gridCoefficients.MainView = this.gridViewCoefficients;
            this.gridCoefficients.Margin = new System.Windows.Forms.Padding(4);
            this.gridCoefficients.Name = "gridCoefficients";
            this.gridCoefficients.Size = new System.Drawing.Size(717, 318);
            this.gridCoefficients.TabIndex = 30;
            this.gridCoefficients.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewCoefficients});
            // 
            // gridViewCoefficients
            // 
            this.gridViewCoefficients.DetailHeight = 431;
            this.gridViewCoefficients.GridControl = this.gridCoefficients;
            this.gridViewCoefficients.Name = "gridViewCoefficients";
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnCoefRows,
            this.btnCoefAdd,
            this.btnCoefDelete,
            this.toolStripSeparator1,
            this.btnCoefClear});
            this.toolStrip2.Location = new System.Drawing.Point(5, 5);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(717, 27);
            this.toolStrip2.TabIndex = 29;
            this.toolStrip2.Text = "toolStrip2";
            this.toolStrip2.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip_ItemClicked);
            // 
            // btnCoefRows
            // 
            this.btnCoefRows.Image = ((System.Drawing.Image)(resources.GetObject("btnCoefRows.Image")));
            this.btnCoefRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCoefRows.Name = "btnCoefRows";
            this.btnCoefRows.Size = new System.Drawing.Size(68, 24);
            this.btnCoefRows.Text = "Rows";
            this.btnCoefRows.Click += new System.EventHandler(this.btnCoefRows_Click);
            // 
            // btnCoefAdd
            // 
            this.btnCoefAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnCoefAdd.Image")));
            this.btnCoefAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCoefAdd.Name = "btnCoefAdd";
            this.btnCoefAdd.Size = new System.Drawing.Size(61, 24);
            this.btnCoefAdd.Text = "Add";
            this.btnCoefAdd.Click += new System.EventHandler(this.btnCoefAdd_Click);
            // 
            // btnCoefDelete
            // 
            this.btnCoefDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnCoefDelete.Image")));
            this.btnCoefDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCoefDelete.Name = "btnCoefDelete";
            this.btnCoefDelete.Size = new System.Drawing.Size(77, 24);
            this.btnCoefDelete.Text = "Delete";
            this.btnCoefDelete.Click += new System.EventHandler(this.btnCoefDelete_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnCoefClear
            // 
            this.btnCoefClear.Image = ((System.Drawing.Image)(resources.GetObject("btnCoefClear.Image")));
            this.btnCoefClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCoefClear.Name = "btnCoefClear";
            this.btnCoefClear.Size = new System.Drawing.Size(67, 24);
            this.btnCoefClear.Text = "Clear";
            this.btnCoefClear.Click += new System.EventHandler(this.btnCoefClear_Click);
            // 
            // tabPageTerms
            // 
            this.tabPageTerms.Controls.Add(this.gridTerms);
            this.tabPageTerms.Controls.Add(this.toolStrip3);
            this.tabPageTerms.Name = "tabPageTerms";
            this.tabPageTerms.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageTerms.Size = new System.Drawing.Size(727, 355);
            this.tabPageTerms.Text = "Terms";
            // 
            // gridTerms
            // 
            this.gridTerms.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridTerms.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridTerms.Location = new System.Drawing.Point(5, 32);
            this.gridTerms.MainView = this.gridViewTerms;
            this.gridTerms.Margin = new System.Windows.Forms.Padding(4);
            this.gridTerms.Name = "gridTerms";
            this.gridTerms.Size = new System.Drawing.Size(717, 318);
            this.gridTerms.TabIndex = 32;
            this.gridTerms.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewTerms});
            // 
            // gridViewTerms
            // 
            this.gridViewTerms.DetailHeight = 431;
            this.gridViewTerms.GridControl = this.gridTerms;
            this.gridViewTerms.Name = "gridViewTerms";
            // 
            // toolStrip3
            // 
            this.toolStrip3.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnTermsRows,
            this.btnTermsAdd,
            this.btnTermsDelete,
            this.toolStripSeparator2,
            this.btnTermsClear});
            this.toolStrip3.Location = new System.Drawing.Point(5, 5);
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.Size = new System.Drawing.Size(717, 27);
            this.toolStrip3.TabIndex = 31;
            this.toolStrip3.Text = "toolStrip3";
            this.toolStrip3.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip_ItemClicked);
            // 
            // btnTermsRows
            // 
            this.btnTermsRows.Image = ((System.Drawing.Image)(resources.GetObject("btnTermsRows.Image")));
            this.btnTermsRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnTermsRows.Name = "btnTermsRows";
            this.btnTermsRows.Size = new System.Drawing.Size(68, 24);
            this.btnTermsRows.Text = "Rows";
            this.btnTermsRows.Click += new System.EventHandler(this.btnTermsRows_Click);
            // 
            // btnTermsAdd
            // 
            this.btnTermsAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnTermsAdd.Image")));
            this.btnTermsAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnTermsAdd.Name = "btnTermsAdd";
            this.btnTermsAdd.Size = new System.Drawing.Size(61, 24);
            this.btnTermsAdd.Text = "Add";
            this.btnTermsAdd.Click += new System.EventHandler(this.btnTermsAdd_Click);
            // 
            // btnTermsDelete
            // 
            this.btnTermsDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnTermsDelete.Image")));
            this.btnTermsDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnTermsDelete.Name = "btnTermsDelete";
            this.btnTermsDelete.Size = new System.Drawing.Size(77, 24);
            this.btnTermsDelete.Text = "Delete";
            this.btnTermsDelete.Click += new System.EventHandler(this.btnTermsDelete_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // btnTermsClear
            // 
            this.btnTermsClear.Image = ((System.Drawing.Image)(resources.GetObject("btnTermsClear.Image")));
            this.btnTermsClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnTermsClear.Name = "btnTermsClear";
            this.btnTermsClear.Size = new System.Drawing.Size(67, 24);
            this.btnTermsClear.Text = "Clear";
            this.btnTermsClear.Click += new System.EventHandler(this.btnTermsClear_Click);
            // 
            // tabPageParameter
            // 
            this.tabPageParameter.Controls.Add(this.gridParameter);
            this.tabPageParameter.Controls.Add(this.toolStrip9);
            this.tabPageParameter.Name = "tabPageParameter";
            this.tabPageParameter.Size = new System.Drawing.Size(727, 355);
            this.tabPageParameter.Text = "Parameters";
            // 
            // gridParameter
            // 
            this.gridParameter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridParameter.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridParameter.Location = new System.Drawing.Point(0, 27);
            this.gridParameter.MainView = this.gridViewParameter;
            this.gridParameter.Margin = new System.Windows.Forms.Padding(4);
            this.gridParameter.Name = "gridParameter";
            this.gridParameter.Size = new System.Drawing.Size(727, 328);
            this.gridParameter.TabIndex = 36;
            this.gridParameter.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewParameter});
            // 
            // gridViewParameter
            // 
            this.gridViewParameter.DetailHeight = 431;
            this.gridViewParameter.GridControl = this.gridParameter;
            this.gridViewParameter.Name = "gridViewParameter";
            // 
            // toolStrip9
            // 
            this.toolStrip9.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip9.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnParameterLoad,
            this.btnParameterClear,
            this.toolStripSeparator9,
            this.btnParameterRows,
            this.btnParameterAdd,
            this.btnParameterDelete,
            this.toolStripSeparator10,
            this.btnParameterSelect,
            this.btnParameterZoom});
            this.toolStrip9.Location = new System.Drawing.Point(0, 0);
            this.toolStrip9.Name = "toolStrip9";
            this.toolStrip9.Size = new System.Drawing.Size(727, 27);
            this.toolStrip9.TabIndex = 35;
            this.toolStrip9.Text = "toolStrip9";
            this.toolStrip9.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip_ItemClicked);
            // 
            // btnParameterLoad
            // 
            this.btnParameterLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnParameterLoad.Image")));
            this.btnParameterLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnParameterLoad.Name = "btnParameterLoad";
            this.btnParameterLoad.Size = new System.Drawing.Size(143, 24);
            this.btnParameterLoad.Text = "Load Parameters";
            this.btnParameterLoad.ToolTipText = "Load parameters specified in Coefficients tab";
            this.btnParameterLoad.Click += new System.EventHandler(this.btnParameterLoad_Click);
            // 
            // btnParameterClear
            // 
            this.btnParameterClear.Image = ((System.Drawing.Image)(resources.GetObject("btnParameterClear.Image")));
            this.btnParameterClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnParameterClear.Name = "btnParameterClear";
            this.btnParameterClear.Size = new System.Drawing.Size(67, 24);
            this.btnParameterClear.Text = "Clear";
            this.btnParameterClear.Click += new System.EventHandler(this.btnParameterClear_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(6, 27);
            // 
            // btnParameterRows
            // 
            this.btnParameterRows.Image = ((System.Drawing.Image)(resources.GetObject("btnParameterRows.Image")));
            this.btnParameterRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnParameterRows.Name = "btnParameterRows";
            this.btnParameterRows.Size = new System.Drawing.Size(68, 24);
            this.btnParameterRows.Text = "Rows";
            this.btnParameterRows.Click += new System.EventHandler(this.btnParameterRows_Click);
            // 
            // btnParameterAdd
            // 
            this.btnParameterAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnParameterAdd.Image")));
            this.btnParameterAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnParameterAdd.Name = "btnParameterAdd";
            this.btnParameterAdd.Size = new System.Drawing.Size(61, 24);
            this.btnParameterAdd.Text = "Add";
            this.btnParameterAdd.Click += new System.EventHandler(this.btnParameterAdd_Click);
            // 
            // btnParameterDelete
            // 
            this.btnParameterDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnParameterDelete.Image")));
            this.btnParameterDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnParameterDelete.Name = "btnParameterDelete";
            this.btnParameterDelete.Size = new System.Drawing.Size(77, 24);
            this.btnParameterDelete.Text = "Delete";
            this.btnParameterDelete.Click += new System.EventHandler(this.btnParameterDelete_Click);
            // 
            // btnParameterSelect
            // 
            this.btnParameterSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnParameterSelect.Image")));
            this.btnParameterSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnParameterSelect.Name = "btnParameterSelect";
            this.btnParameterSelect.Size = new System.Drawing.Size(73, 24);
            this.btnParameterSelect.Text = "Select";
            this.btnParameterSelect.ToolTipText = "Select a tank or pipe on the map";
            this.btnParameterSelect.Click += new System.EventHandler(this.btnParameterSelect_Click);
            // 
            // tabPagePipes
            // 
            this.tabPagePipes.Controls.Add(this.gridPipes);
            this.tabPagePipes.Controls.Add(this.toolStrip4);
            this.tabPagePipes.Name = "tabPagePipes";
            this.tabPagePipes.Padding = new System.Windows.Forms.Padding(5);
            this.tabPagePipes.Size = new System.Drawing.Size(727, 355);
            this.tabPagePipes.Text = "Pipe Reactions";
            // 
            // gridPipes
            // 
            this.gridPipes.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPipes.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridPipes.Location = new System.Drawing.Point(5, 32);
            this.gridPipes.MainView = this.gridViewPipes;
            this.gridPipes.Margin = new System.Windows.Forms.Padding(4);
            this.gridPipes.Name = "gridPipes";
            this.gridPipes.Size = new System.Drawing.Size(717, 318);
            this.gridPipes.TabIndex = 34;
            this.gridPipes.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewPipes});
            // 
            // gridViewPipes
            // 
            this.gridViewPipes.DetailHeight = 431;
            this.gridViewPipes.GridControl = this.gridPipes;
            this.gridViewPipes.Name = "gridViewPipes";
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
            this.btnPipeDelete});
            this.toolStrip4.Location = new System.Drawing.Point(5, 5);
            this.toolStrip4.Name = "toolStrip4";
            this.toolStrip4.Size = new System.Drawing.Size(717, 27);
            this.toolStrip4.TabIndex = 33;
            this.toolStrip4.Text = "toolStrip4";
            this.toolStrip4.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip_ItemClicked);
            // 
            // btnPipeLoad
            // 
            this.btnPipeLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnPipeLoad.Image")));
            this.btnPipeLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPipeLoad.Name = "btnPipeLoad";
            this.btnPipeLoad.Size = new System.Drawing.Size(120, 24);
            this.btnPipeLoad.Text = "Load Species";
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
            // 
            // btnPipeRows
            // 
            this.btnPipeRows.Image = ((System.Drawing.Image)(resources.GetObject("btnPipeRows.Image")));
            this.btnPipeRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPipeRows.Name = "btnPipeRows";
            this.btnPipeRows.Size = new System.Drawing.Size(68, 24);
            this.btnPipeRows.Text = "Rows";
            this.btnPipeRows.Click += new System.EventHandler(this.btnPipeRows_Click);
            // 
            // btnPipeAdd
            // 
            this.btnPipeAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnPipeAdd.Image")));
            this.btnPipeAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPipeAdd.Name = "btnPipeAdd";
            this.btnPipeAdd.Size = new System.Drawing.Size(61, 24);
            this.btnPipeAdd.Text = "Add";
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
            // tabPageTanks
            // 
            this.tabPageTanks.Controls.Add(this.gridTanks);
            this.tabPageTanks.Controls.Add(this.toolStrip5);
            this.tabPageTanks.Name = "tabPageTanks";
            this.tabPageTanks.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageTanks.Size = new System.Drawing.Size(727, 355);
            this.tabPageTanks.Text = "Tank Reactions";
            // 
            // gridTanks
            // 
            this.gridTanks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridTanks.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridTanks.Location = new System.Drawing.Point(5, 32);
            this.gridTanks.MainView = this.gridViewTanks;
            this.gridTanks.Margin = new System.Windows.Forms.Padding(4);
            this.gridTanks.Name = "gridTanks";
            this.gridTanks.Size = new System.Drawing.Size(717, 318);
            this.gridTanks.TabIndex = 34;
            this.gridTanks.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewTanks});
            // 
            // gridViewTanks
            // 
            this.gridViewTanks.DetailHeight = 431;
            this.gridViewTanks.GridControl = this.gridTanks;
            this.gridViewTanks.Name = "gridViewTanks";
            // 
            // toolStrip5
            // 
            this.toolStrip5.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip5.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnTankLoad,
            this.btnTankClear,
            this.toolStripSeparator5,
            this.btnTankRows,
            this.btnTankAdd,
            this.btnTankDelete});
            this.toolStrip5.Location = new System.Drawing.Point(5, 5);
            this.toolStrip5.Name = "toolStrip5";
            this.toolStrip5.Size = new System.Drawing.Size(717, 27);
            this.toolStrip5.TabIndex = 33;
            this.toolStrip5.Text = "toolStrip5";
            this.toolStrip5.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip_ItemClicked);
            // 
            // btnTankLoad
            // 
            this.btnTankLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnTankLoad.Image")));
            this.btnTankLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnTankLoad.Name = "btnTankLoad";
            this.btnTankLoad.Size = new System.Drawing.Size(120, 24);
            this.btnTankLoad.Text = "Load Species";
            this.btnTankLoad.Click += new System.EventHandler(this.btnTankLoad_Click);
            // 
            // btnTankClear
            // 
            this.btnTankClear.Image = ((System.Drawing.Image)(resources.GetObject("btnTankClear.Image")));
            this.btnTankClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnTankClear.Name = "btnTankClear";
            this.btnTankClear.Size = new System.Drawing.Size(67, 24);
            this.btnTankClear.Text = "Clear";
            this.btnTankClear.Click += new System.EventHandler(this.btnTankClear_Click);
            // 
            // toolStripSeparator5
            // 
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 27);
            // 
            // btnTankRows
            // 
            this.btnTankRows.Image = ((System.Drawing.Image)(resources.GetObject("btnTankRows.Image")));
            this.btnTankRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnTankRows.Name = "btnTankRows";
            this.btnTankRows.Size = new System.Drawing.Size(68, 24);
            this.btnTankRows.Text = "Rows";
            this.btnTankRows.Click += new System.EventHandler(this.btnTankRows_Click);
            // 
            // btnTankAdd
            // 
            this.btnTankAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnTankAdd.Image")));
            this.btnTankAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnTankAdd.Name = "btnTankAdd";
            this.btnTankAdd.Size = new System.Drawing.Size(61, 24);
            this.btnTankAdd.Text = "Add";
            this.btnTankAdd.Click += new System.EventHandler(this.btnTankAdd_Click);
            // 
            // btnTankDelete
            // 
            this.btnTankDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnTankDelete.Image")));
            this.btnTankDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnTankDelete.Name = "btnTankDelete";
            this.btnTankDelete.Size = new System.Drawing.Size(77, 24);
            this.btnTankDelete.Text = "Delete";
            this.btnTankDelete.Click += new System.EventHandler(this.btnTankDelete_Click);
            // 
            // tabPageSource
            // 
            this.tabPageSource.Controls.Add(this.gridSource);
            this.tabPageSource.Controls.Add(this.toolStrip8);
            this.tabPageSource.Name = "tabPageSource";
            this.tabPageSource.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageSource.Size = new System.Drawing.Size(727, 355);
            this.tabPageSource.Text = "Sources";
            // 
            // gridSource
            // 
            this.gridSource.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridSource.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridSource.Location = new System.Drawing.Point(5, 32);
            this.gridSource.MainView = this.gridViewSource;
            this.gridSource.Margin = new System.Windows.Forms.Padding(4);
            this.gridSource.Name = "gridSource";
            this.gridSource.Size = new System.Drawing.Size(717, 318);
            this.gridSource.TabIndex = 36;
            this.gridSource.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewSource});
            // 
            // gridViewSource
            // 
            this.gridViewSource.DetailHeight = 431;
            this.gridViewSource.GridControl = this.gridSource;
            this.gridViewSource.Name = "gridViewSource";
            // 
            // toolStrip8
            // 
            this.toolStrip8.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip8.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSourceRows,
            this.btnSourceAdd,
            this.btnSourceDelete,
            this.btnSourceClear,
            this.toolStripSeparator7,
            this.btnSourceSelect,
            this.btnSourceLoad,
            this.btnSourceZoom});
            this.toolStrip8.Location = new System.Drawing.Point(5, 5);
            this.toolStrip8.Name = "toolStrip8";
            this.toolStrip8.Size = new System.Drawing.Size(717, 27);
            this.toolStrip8.TabIndex = 35;
            this.toolStrip8.Text = "toolStrip8";
            this.toolStrip8.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip_ItemClicked);
            // 
            // btnSourceRows
            // 
            this.btnSourceRows.Image = ((System.Drawing.Image)(resources.GetObject("btnSourceRows.Image")));
            this.btnSourceRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSourceRows.Name = "btnSourceRows";
            this.btnSourceRows.Size = new System.Drawing.Size(68, 24);
            this.btnSourceRows.Text = "Rows";
            this.btnSourceRows.Click += new System.EventHandler(this.btnSourceRows_Click);
            // 
            // btnSourceAdd
            // 
            this.btnSourceAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnSourceAdd.Image")));
            this.btnSourceAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSourceAdd.Name = "btnSourceAdd";
            this.btnSourceAdd.Size = new System.Drawing.Size(61, 24);
            this.btnSourceAdd.Text = "Add";
            this.btnSourceAdd.Click += new System.EventHandler(this.btnSourceAdd_Click);
            // 
            // btnSourceDelete
            // 
            this.btnSourceDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnSourceDelete.Image")));
            this.btnSourceDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSourceDelete.Name = "btnSourceDelete";
            this.btnSourceDelete.Size = new System.Drawing.Size(77, 24);
            this.btnSourceDelete.Text = "Delete";
            this.btnSourceDelete.Click += new System.EventHandler(this.btnSourceDelete_Click);
            // 
            // btnSourceClear
            // 
            this.btnSourceClear.Image = ((System.Drawing.Image)(resources.GetObject("btnSourceClear.Image")));
            this.btnSourceClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSourceClear.Name = "btnSourceClear";
            this.btnSourceClear.Size = new System.Drawing.Size(67, 24);
            this.btnSourceClear.Text = "Clear";
            this.btnSourceClear.Click += new System.EventHandler(this.btnSourceClear_Click);
            // 
            // toolStripSeparator7
            // 
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(6, 27);
            // 
            // btnSourceSelect
            // 
            this.btnSourceSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSourceSelect.Image")));
            this.btnSourceSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSourceSelect.Name = "btnSourceSelect";
            this.btnSourceSelect.Size = new System.Drawing.Size(114, 24);
            this.btnSourceSelect.Text = "Select Node";
            this.btnSourceSelect.Click += new System.EventHandler(this.btnSourceSelect_Click);
            // 
            // btnSourceLoad
            // 
            this.btnSourceLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnSourceLoad.Image")));
            this.btnSourceLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSourceLoad.Name = "btnSourceLoad";
            this.btnSourceLoad.Size = new System.Drawing.Size(120, 24);
            this.btnSourceLoad.Text = "Load Species";
            this.btnSourceLoad.Click += new System.EventHandler(this.btnSourceLoad_Click);
            // 
            // btnSourceZoom
            // 
            this.btnSourceZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSourceZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnSourceZoom.Image")));
            this.btnSourceZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSourceZoom.Name = "btnSourceZoom";
            this.btnSourceZoom.Size = new System.Drawing.Size(29, 24);
            this.btnSourceZoom.Text = "Zoom";
            this.btnSourceZoom.Click += new System.EventHandler(this.btnSourceZoom_Click);
            // 
            // tabPageQuality
            // 
            this.tabPageQuality.Controls.Add(this.gridQuality);
            this.tabPageQuality.Controls.Add(this.toolStrip6);
            this.tabPageQuality.Name = "tabPageQuality";
            this.tabPageQuality.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageQuality.Size = new System.Drawing.Size(727, 355);
            this.tabPageQuality.Text = "Init. Quality";
            // 
            // gridQuality
            // 
            this.gridQuality.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridQuality.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridQuality.Location = new System.Drawing.Point(5, 32);
            this.gridQuality.MainView = this.gridViewQuality;
            this.gridQuality.Margin = new System.Windows.Forms.Padding(4);
            this.gridQuality.Name = "gridQuality";
            this.gridQuality.Size = new System.Drawing.Size(717, 318);
            this.gridQuality.TabIndex = 34;
            this.gridQuality.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewQuality});
            // 
            // gridViewQuality
            // 
            this.gridViewQuality.DetailHeight = 431;
            this.gridViewQuality.GridControl = this.gridQuality;
            this.gridViewQuality.Name = "gridViewQuality";
            // 
            // toolStrip6
            // 
            this.toolStrip6.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip6.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnQualityRows,
            this.btnQualityAdd,
            this.btnQualityDelete,
            this.btnQualityClear,
            this.toolStripSeparator6,
            this.btnQualitySelect,
            this.btnQualityLoad,
            this.btnQualityZoom});
            this.toolStrip6.Location = new System.Drawing.Point(5, 5);
            this.toolStrip6.Name = "toolStrip6";
            this.toolStrip6.Size = new System.Drawing.Size(717, 27);
            this.toolStrip6.TabIndex = 36;
            this.toolStrip6.Text = "toolStrip6";
            this.toolStrip6.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip_ItemClicked);
            // 
            // btnQualityRows
            // 
            this.btnQualityRows.Image = ((System.Drawing.Image)(resources.GetObject("btnQualityRows.Image")));
            this.btnQualityRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnQualityRows.Name = "btnQualityRows";
            this.btnQualityRows.Size = new System.Drawing.Size(68, 24);
            this.btnQualityRows.Text = "Rows";
            this.btnQualityRows.Click += new System.EventHandler(this.btnQualityRows_Click);
            // 
            // btnQualityAdd
            // 
            this.btnQualityAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnQualityAdd.Image")));
            this.btnQualityAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnQualityAdd.Name = "btnQualityAdd";
            this.btnQualityAdd.Size = new System.Drawing.Size(61, 24);
            this.btnQualityAdd.Text = "Add";
            this.btnQualityAdd.Click += new System.EventHandler(this.btnQualityAdd_Click);
            // 
            // btnQualityDelete
            // 
            this.btnQualityDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnQualityDelete.Image")));
            this.btnQualityDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnQualityDelete.Name = "btnQualityDelete";
            this.btnQualityDelete.Size = new System.Drawing.Size(77, 24);
            this.btnQualityDelete.Text = "Delete";
            this.btnQualityDelete.Click += new System.EventHandler(this.btnQualityDelete_Click);
            // 
            // btnQualityClear
            // 
            this.btnQualityClear.Image = ((System.Drawing.Image)(resources.GetObject("btnQualityClear.Image")));
            this.btnQualityClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnQualityClear.Name = "btnQualityClear";
            this.btnQualityClear.Size = new System.Drawing.Size(67, 24);
            this.btnQualityClear.Text = "Clear";
            this.btnQualityClear.Click += new System.EventHandler(this.btnQualityClear_Click);
            // 
            // toolStripSeparator6
            // 
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 27);
            // 
            // btnQualitySelect
            // 
            this.btnQualitySelect.Image = ((System.Drawing.Image)(resources.GetObject("btnQualitySelect.Image")));
            this.btnQualitySelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnQualitySelect.Name = "btnQualitySelect";
            this.btnQualitySelect.Size = new System.Drawing.Size(73, 24);
            this.btnQualitySelect.Text = "Select";
            this.btnQualitySelect.Click += new System.EventHandler(this.btnQualitySelect_Click);
            // 
            // btnQualityLoad
            // 
            this.btnQualityLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnQualityLoad.Image")));
            this.btnQualityLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnQualityLoad.Name = "btnQualityLoad";
            this.btnQualityLoad.Size = new System.Drawing.Size(120, 24);
            this.btnQualityLoad.Text = "Load Species";
            this.btnQualityLoad.Click += new System.EventHandler(this.btnQualityLoad_Click);
            // 
            // btnQualityZoom
            // 
            this.btnQualityZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnQualityZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnQualityZoom.Image")));
            this.btnQualityZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnQualityZoom.Name = "btnQualityZoom";
            this.btnQualityZoom.Size = new System.Drawing.Size(29, 24);
            this.btnQualityZoom.Text = "Zoom";
            this.btnQualityZoom.Click += new System.EventHandler(this.btnQualityZoom_Click);
            // 
            // toolStripSeparator10
            // 
            this.toolStripSeparator10.Name = "toolStripSeparator10";
            this.toolStripSeparator10.Size = new System.Drawing.Size(6, 27);
            // 
            // btnParameterZoom
            // 
            this.btnParameterZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnParameterZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnParameterZoom.Image")));
            this.btnParameterZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnParameterZoom.Name = "btnParameterZoom";
            this.btnParameterZoom.Size = new System.Drawing.Size(29, 24);
            this.btnParameterZoom.Text = "Zoom";
            this.btnParameterZoom.Click += new System.EventHandler(this.btnParameterZoom_Click);
            // 
            // frmEditMSXModel
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(749, 519);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.toolStrip7);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "frmEditMSXModel";
            this.Padding = new System.Windows.Forms.Padding(10, 5, 10, 10);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Edit MSX Model";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmEditMSXModel_FormClosing);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmEditMSXModel_KeyDown);
            this.toolStrip7.ResumeLayout(false);
            this.toolStrip7.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl1)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tabPageOptions.ResumeLayout(false);
            this.tabPageSpecies.ResumeLayout(false);
            this.tabPageSpecies.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridSpecies)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewSpecies)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tabPageCoefficients.ResumeLayout(false);
            this.tabPageCoefficients.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridCoefficients)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewCoefficients)).EndInit();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.tabPageTerms.ResumeLayout(false);
            this.tabPageTerms.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridTerms)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewTerms)).EndInit();
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.tabPageParameter.ResumeLayout(false);
            this.tabPageParameter.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridParameter)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewParameter)).EndInit();
            this.toolStrip9.ResumeLayout(false);
            this.toolStrip9.PerformLayout();
            this.tabPagePipes.ResumeLayout(false);
            this.tabPagePipes.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridPipes)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewPipes)).EndInit();
            this.toolStrip4.ResumeLayout(false);
            this.toolStrip4.PerformLayout();
            this.tabPageTanks.ResumeLayout(false);
            this.tabPageTanks.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridTanks)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewTanks)).EndInit();
            this.toolStrip5.ResumeLayout(false);
            this.toolStrip5.PerformLayout();
            this.tabPageSource.ResumeLayout(false);
            this.tabPageSource.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewSource)).EndInit();
            this.toolStrip8.ResumeLayout(false);
            this.toolStrip8.PerformLayout();
            this.tabPageQuality.ResumeLayout(false);
            this.tabPageQuality.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridQuality)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewQuality)).EndInit();
            this.toolStrip6.ResumeLayout(false);
            this.toolStrip6.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip7;
        private System.Windows.Forms.ToolStripButton btnImport;
        private System.Windows.Forms.ToolStripButton btnRun;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox txtTitle;
        private System.Windows.Forms.Panel panel1;
        private DevExpress.XtraTab.XtraTabControl tabControl1;
        private DevExpress.XtraTab.XtraTabPage tabPageCoefficients;
        private DevExpress.XtraGrid.GridControl gridCoefficients;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewCoefficients;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton btnCoefRows;
        private System.Windows.Forms.ToolStripButton btnCoefAdd;
        private System.Windows.Forms.ToolStripButton btnCoefDelete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnCoefClear;
        private DevExpress.XtraTab.XtraTabPage tabPageOptions;
        private System.Windows.Forms.PropertyGrid propertyGrid1;
        private DevExpress.XtraTab.XtraTabPage tabPageSpecies;
        private DevExpress.XtraGrid.GridControl gridSpecies;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewSpecies;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnSpeciesRows;
        private System.Windows.Forms.ToolStripButton btnSpeciesAdd;
        private System.Windows.Forms.ToolStripButton btnSpeciesDelete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btnSpeciesClear;
        private DevExpress.XtraTab.XtraTabPage tabPageTerms;
        private DevExpress.XtraGrid.GridControl gridTerms;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewTerms;
        private System.Windows.Forms.ToolStrip toolStrip3;
        private System.Windows.Forms.ToolStripButton btnTermsRows;
        private System.Windows.Forms.ToolStripButton btnTermsAdd;
        private System.Windows.Forms.ToolStripButton btnTermsDelete;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnTermsClear;
        private DevExpress.XtraTab.XtraTabPage tabPagePipes;
        private DevExpress.XtraGrid.GridControl gridPipes;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewPipes;
        private System.Windows.Forms.ToolStrip toolStrip4;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private DevExpress.XtraTab.XtraTabPage tabPageTanks;
        private DevExpress.XtraGrid.GridControl gridTanks;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewTanks;
        private System.Windows.Forms.ToolStrip toolStrip5;
        private System.Windows.Forms.ToolStripButton btnTankLoad;
        private System.Windows.Forms.ToolStripButton btnTankClear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator5;
        private System.Windows.Forms.ToolStripButton btnTankRows;
        private System.Windows.Forms.ToolStripButton btnTankAdd;
        private System.Windows.Forms.ToolStripButton btnTankDelete;
        private DevExpress.XtraTab.XtraTabPage tabPageQuality;
        private DevExpress.XtraGrid.GridControl gridQuality;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewQuality;
        private DevExpress.XtraTab.XtraTabPage tabPageSource;
        private DevExpress.XtraGrid.GridControl gridSource;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewSource;
        private System.Windows.Forms.ToolStrip toolStrip8;
        private System.Windows.Forms.ToolStripButton btnSourceLoad;
        private System.Windows.Forms.ToolStripButton btnSourceClear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator7;
        private System.Windows.Forms.ToolStripButton btnSourceRows;
        private System.Windows.Forms.ToolStripButton btnSourceAdd;
        private System.Windows.Forms.ToolStripButton btnSourceDelete;
        private System.Windows.Forms.ToolStripButton btnPipeLoad;
        private System.Windows.Forms.ToolStripButton btnPipeClear;
        private System.Windows.Forms.ToolStripButton btnPipeRows;
        private System.Windows.Forms.ToolStripButton btnPipeAdd;
        private System.Windows.Forms.ToolStripButton btnPipeDelete;
        private System.Windows.Forms.ToolStripButton btnSourceSelect;
        private System.Windows.Forms.ToolStripButton btnSourceZoom;
        private System.Windows.Forms.ToolStrip toolStrip6;
        private System.Windows.Forms.ToolStripButton btnQualityRows;
        private System.Windows.Forms.ToolStripButton btnQualityAdd;
        private System.Windows.Forms.ToolStripButton btnQualityDelete;
        private System.Windows.Forms.ToolStripButton btnQualityClear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator6;
        private System.Windows.Forms.ToolStripButton btnQualitySelect;
        private System.Windows.Forms.ToolStripButton btnQualityLoad;
        private System.Windows.Forms.ToolStripButton btnQualityZoom;
        private System.Windows.Forms.ToolStripButton btnResetDefault;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator8;
        private System.Windows.Forms.ToolStripButton btnStatusReport;
        private DevExpress.XtraTab.XtraTabPage tabPageParameter;
        private DevExpress.XtraGrid.GridControl gridParameter;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewParameter;
        private System.Windows.Forms.ToolStrip toolStrip9;
        private System.Windows.Forms.ToolStripButton btnParameterLoad;
        private System.Windows.Forms.ToolStripButton btnParameterClear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripButton btnParameterRows;
        private System.Windows.Forms.ToolStripButton btnParameterAdd;
        private System.Windows.Forms.ToolStripButton btnParameterDelete;
        private System.Windows.Forms.ToolStripButton btnParameterSelect;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator10;
        private System.Windows.Forms.ToolStripButton btnParameterZoom;
    }
}
