using CyneTra.Core;

namespace CyneTra.AssetModule
{
    partial class DocWinData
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

        #region Component Designer generated code

        /// <summary> 
        /// Required method for Designer support - do not modify 
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocWinData));
            this.tab = new DevExpress.XtraTab.XtraTabControl();
            this.tabPageData = new DevExpress.XtraTab.XtraTabPage();
            this.treeViewData = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.toolStripAsset = new System.Windows.Forms.ToolStrip();
            this.lblAssetType = new System.Windows.Forms.ToolStripLabel();
            this.cmbAssetType = new System.Windows.Forms.ToolStripComboBox();
            this.tabPageModel = new DevExpress.XtraTab.XtraTabPage();
            this.treeViewModel = new System.Windows.Forms.TreeView();
            this.tabPageSelection = new DevExpress.XtraTab.XtraTabPage();
            this.treeViewSelection = new System.Windows.Forms.TreeView();
            this.tabPageTools = new DevExpress.XtraTab.XtraTabPage();
            this.treeViewTool = new System.Windows.Forms.TreeView();
            this.panel1 = new System.Windows.Forms.Panel();
            this.btnScenario = new DevExpress.XtraEditors.DropDownButton();
            this.contextMenuScenario = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuAlternativeSet = new System.Windows.Forms.ToolStripMenuItem();
            this.btnCreateScenario = new System.Windows.Forms.Button();
            this.lblTime = new System.Windows.Forms.Label();
            this.trackTime = new System.Windows.Forms.TrackBar();
            this.cmbTime = new System.Windows.Forms.ComboBox();
            this.cmbScenario = new System.Windows.Forms.ComboBox();
            this.lblScenario = new System.Windows.Forms.Label();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.btnAddSelection = new System.Windows.Forms.ToolStripSplitButton();
            this.btnRemoveSelection = new System.Windows.Forms.ToolStripButton();
            this.btnClearSelection = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSaveSelection = new System.Windows.Forms.ToolStripDropDownButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSelectionOptions = new System.Windows.Forms.ToolStripButton();
            this.contextMenuQuery = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuNewQuery = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuEditQuery = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuCloneQuery = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuExecuteBranch = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.mnuDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.contextMenuTwin = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuTwinNew = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTwinEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTwinClone = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTwinBatchRun = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTwinTable = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTwinHeaderTable = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTwinDetailTable = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTwinClearResults = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripTwinSeparator = new System.Windows.Forms.ToolStripSeparator();
            this.mnuTwinDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTwinLoad = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTwinSave = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTwinRefresh = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.contextMenuAsset = new System.Windows.Forms.ContextMenuStrip(this.components);
            this.mnuAssetNew = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuActivate = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuAssetEdit = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuAssetClone = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuAssetBatchRun = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSensibilitySeperator = new System.Windows.Forms.ToolStripSeparator();
            this.mnuAssetSensitivity = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRiskGrouping = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuAssetSeperator = new System.Windows.Forms.ToolStripSeparator();
            this.mnuAssetDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuAssetRefresh = new System.Windows.Forms.ToolStripMenuItem();
            ((System.ComponentModel.ISupportInitialize)(this.tab)).BeginInit();
            this.tab.SuspendLayout();
            this.tabPageData.SuspendLayout();
            this.toolStripAsset.SuspendLayout();
            this.tabPageModel.SuspendLayout();
            this.tabPageSelection.SuspendLayout();
            this.tabPageTools.SuspendLayout();
            this.panel1.SuspendLayout();
            this.contextMenuScenario.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackTime)).BeginInit();
            this.toolStrip2.SuspendLayout();
            this.contextMenuQuery.SuspendLayout();
            this.contextMenuTwin.SuspendLayout();
            this.contextMenuAsset.SuspendLayout();
            this.SuspendLayout();
            // 
            // tab
            // 
            this.tab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tab.HeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Bottom;
            this.tab.Location = new System.Drawing.Point(0, 155);
            this.tab.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tab.Name = "tab";
            this.tab.SelectedTabPage = this.tabPageData;
            this.tab.Size = new System.Drawing.Size(412, 463);
            this.tab.TabIndex = 17;
            this.tab.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabPageData,
            this.tabPageModel,
            this.tabPageSelection,
            this.tabPageTools});
            // 
            // tabPageData
            // 
            this.tabPageData.Controls.Add(this.treeViewData);
            this.tabPageData.Controls.Add(this.toolStripAsset);
            this.tabPageData.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabPageData.Name = "tabPageData";
            this.tabPageData.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.tabPageData.Size = new System.Drawing.Size(410, 433);
            this.tabPageData.Text = "Asset";
            // 
            // treeViewData
            // 
            this.treeViewData.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeViewData.ImageIndex = 0;
            this.treeViewData.ImageList = this.imageList1;
            this.treeViewData.Location = new System.Drawing.Point(0, 33);
            this.treeViewData.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.treeViewData.Name = "treeViewData";
            this.treeViewData.SelectedImageIndex = 0;
            this.treeViewData.Size = new System.Drawing.Size(410, 400);
            this.treeViewData.TabIndex = 0;
            this.treeViewData.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeViewData_NodeMouseDoubleClick);
            this.treeViewData.MouseUp += new System.Windows.Forms.MouseEventHandler(this.treeViewData_MouseUp);
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth8Bit;
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "FolderClose");
            this.imageList1.Images.SetKeyName(1, "FolderOpen");
            this.imageList1.Images.SetKeyName(2, "Inspection");
            this.imageList1.Images.SetKeyName(3, "DefectCode");
            this.imageList1.Images.SetKeyName(4, "RehabCost");
            this.imageList1.Images.SetKeyName(5, "Report");
            this.imageList1.Images.SetKeyName(6, "ReportAndChart");
            this.imageList1.Images.SetKeyName(7, "SummaryReport");
            this.imageList1.Images.SetKeyName(8, "SummaryChart");
            this.imageList1.Images.SetKeyName(9, "Map");
            this.imageList1.Images.SetKeyName(10, "Toolbox");
            this.imageList1.Images.SetKeyName(11, "3DMap");
            this.imageList1.Images.SetKeyName(12, "Pattern");
            this.imageList1.Images.SetKeyName(13, "Curve");
            this.imageList1.Images.SetKeyName(14, "SimpleControl");
            this.imageList1.Images.SetKeyName(15, "RuleBasedControl");
            this.imageList1.Images.SetKeyName(16, "Safty");
            this.imageList1.Images.SetKeyName(17, "Option");
            this.imageList1.Images.SetKeyName(18, "Tool");
            this.imageList1.Images.SetKeyName(19, "Seperator");
            this.imageList1.Images.SetKeyName(20, "Project");
            this.imageList1.Images.SetKeyName(21, "SavedSelection.png");
            this.imageList1.Images.SetKeyName(22, "SavedQuery");
            this.imageList1.Images.SetKeyName(23, "SystemCurve");
            this.imageList1.Images.SetKeyName(24, "FireflowCapacity");
            this.imageList1.Images.SetKeyName(25, "ContourMap");
            this.imageList1.Images.SetKeyName(26, "Summary");
            this.imageList1.Images.SetKeyName(27, "Climate.png");
            this.imageList1.Images.SetKeyName(28, "Groundwater.png");
            this.imageList1.Images.SetKeyName(29, "Snow.png");
            this.imageList1.Images.SetKeyName(30, "UnitHydrograph.png");
            this.imageList1.Images.SetKeyName(31, "LID.png");
            this.imageList1.Images.SetKeyName(32, "Street.png");
            this.imageList1.Images.SetKeyName(33, "Inlet.png");
            this.imageList1.Images.SetKeyName(34, "River.png");
            this.imageList1.Images.SetKeyName(35, "Pollutant.png");
            this.imageList1.Images.SetKeyName(36, "Land.png");
            this.imageList1.Images.SetKeyName(37, "Timeseries.png");
            this.imageList1.Images.SetKeyName(38, "fire.png");
            this.imageList1.Images.SetKeyName(39, "DoubleHydrant.png");
            this.imageList1.Images.SetKeyName(40, "Subtotal");
            this.imageList1.Images.SetKeyName(41, "Risk");
            this.imageList1.Images.SetKeyName(42, "DecisionTree.png");
            this.imageList1.Images.SetKeyName(43, "Energy");
            this.imageList1.Images.SetKeyName(44, "QC");
            this.imageList1.Images.SetKeyName(45, "Graph");
            this.imageList1.Images.SetKeyName(46, "Flooding");
            this.imageList1.Images.SetKeyName(47, "H2S");
            this.imageList1.Images.SetKeyName(48, "Lab.png");
            this.imageList1.Images.SetKeyName(49, "RDII");
            this.imageList1.Images.SetKeyName(50, "PressureZone");
            this.imageList1.Images.SetKeyName(51, "Isolation");
            this.imageList1.Images.SetKeyName(52, "Thermometer");
            this.imageList1.Images.SetKeyName(53, "RUL");
            this.imageList1.Images.SetKeyName(54, "Rain");
            this.imageList1.Images.SetKeyName(55, "Capacity.png");
            this.imageList1.Images.SetKeyName(56, "StatusReport.png");
            this.imageList1.Images.SetKeyName(57, "HGL.ico");
            this.imageList1.Images.SetKeyName(58, "floodmanhole.png");
            this.imageList1.Images.SetKeyName(59, "Surge.png");
            this.imageList1.Images.SetKeyName(60, "crack-32.png");
            this.imageList1.Images.SetKeyName(61, "Log.png");
            this.imageList1.Images.SetKeyName(62, "LOF");
            this.imageList1.Images.SetKeyName(63, "COF");
            this.imageList1.Images.SetKeyName(64, "ValvePriority");
            this.imageList1.Images.SetKeyName(65, "Tag");
            this.imageList1.Images.SetKeyName(66, "Calibration");
            this.imageList1.Images.SetKeyName(67, "Ajust");
            this.imageList1.Images.SetKeyName(68, "QuerySet");
            this.imageList1.Images.SetKeyName(69, "SCADAData");
            this.imageList1.Images.SetKeyName(70, "Sensor");
            this.imageList1.Images.SetKeyName(71, "HydrantFlushing");
            this.imageList1.Images.SetKeyName(72, "Import");
            this.imageList1.Images.SetKeyName(73, "Connect");
            this.imageList1.Images.SetKeyName(74, "ImportScenarios");
            // 
            // toolStripAsset
            // 
            this.toolStripAsset.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStripAsset.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblAssetType,
            this.cmbAssetType});
            this.toolStripAsset.Location = new System.Drawing.Point(0, 5);
            this.toolStripAsset.Name = "toolStripAsset";
            this.toolStripAsset.Size = new System.Drawing.Size(410, 28);
            this.toolStripAsset.TabIndex = 1;
            this.toolStripAsset.Text = "toolStrip1";
            // 
            // lblAssetType
            // 
            this.lblAssetType.Name = "lblAssetType";
            this.lblAssetType.Size = new System.Drawing.Size(127, 25);
            this.lblAssetType.Text = "Active Asset Type:";
            // 
            // cmbAssetType
            // 
            this.cmbAssetType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbAssetType.Name = "cmbAssetType";
            this.cmbAssetType.Size = new System.Drawing.Size(121, 28);
            this.cmbAssetType.SelectedIndexChanged += new System.EventHandler(this.cmbAssetType_SelectedIndexChanged);
            // 
            // tabPageModel
            // 
            this.tabPageModel.Controls.Add(this.treeViewModel);
            this.tabPageModel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabPageModel.Name = "tabPageModel";
            this.tabPageModel.Size = new System.Drawing.Size(410, 433);
            this.tabPageModel.Text = "Digital Twin";
            // 
            // treeViewModel
            // 
            this.treeViewModel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeViewModel.ImageIndex = 0;
            this.treeViewModel.ImageList = this.imageList1;
            this.treeViewModel.Location = new System.Drawing.Point(0, 0);
            this.treeViewModel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.treeViewModel.Name = "treeViewModel";
            this.treeViewModel.SelectedImageIndex = 0;
            this.treeViewModel.Size = new System.Drawing.Size(410, 433);
            this.treeViewModel.TabIndex = 1;
            this.treeViewModel.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeViewModel_NodeMouseDoubleClick);
            this.treeViewModel.KeyDown += new System.Windows.Forms.KeyEventHandler(this.treeViewModel_KeyDown);
            this.treeViewModel.MouseUp += new System.Windows.Forms.MouseEventHandler(this.treeViewModel_MouseUp);
            // 
            // tabPageSelection
            // 
            this.tabPageSelection.Controls.Add(this.treeViewSelection);
            this.tabPageSelection.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabPageSelection.Name = "tabPageSelection";
            this.tabPageSelection.Size = new System.Drawing.Size(410, 433);
            this.tabPageSelection.Text = "Selection";
            // 
            // treeViewSelection
            // 
            this.treeViewSelection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeViewSelection.ImageIndex = 0;
            this.treeViewSelection.ImageList = this.imageList1;
            this.treeViewSelection.Location = new System.Drawing.Point(0, 0);
            this.treeViewSelection.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.treeViewSelection.Name = "treeViewSelection";
            this.treeViewSelection.SelectedImageIndex = 0;
            this.treeViewSelection.Size = new System.Drawing.Size(410, 433);
            this.treeViewSelection.TabIndex = 12;
            this.treeViewSelection.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeViewSelection_NodeMouseDoubleClick);
            this.treeViewSelection.MouseUp += new System.Windows.Forms.MouseEventHandler(this.treeViewSelection_MouseUp);
            // 
            // tabPageTools
            // 
            this.tabPageTools.Controls.Add(this.treeViewTool);
            this.tabPageTools.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabPageTools.Name = "tabPageTools";
            this.tabPageTools.Size = new System.Drawing.Size(410, 433);
            this.tabPageTools.Text = "Tools";
            // 
            // treeViewTool
            // 
            this.treeViewTool.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeViewTool.ImageIndex = 0;
            this.treeViewTool.ImageList = this.imageList1;
            this.treeViewTool.Location = new System.Drawing.Point(0, 0);
            this.treeViewTool.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.treeViewTool.Name = "treeViewTool";
            this.treeViewTool.SelectedImageIndex = 0;
            this.treeViewTool.Size = new System.Drawing.Size(410, 433);
            this.treeViewTool.TabIndex = 0;
            this.treeViewTool.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeViewTool_NodeMouseDoubleClick);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.btnScenario);
            this.panel1.Controls.Add(this.btnCreateScenario);
            this.panel1.Controls.Add(this.lblTime);
            this.panel1.Controls.Add(this.trackTime);
            this.panel1.Controls.Add(this.cmbTime);
            this.panel1.Controls.Add(this.cmbScenario);
            this.panel1.Controls.Add(this.lblScenario);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 27);
            this.panel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(412, 128);
            this.panel1.TabIndex = 2;
            // 
            // btnScenario
            // 
            this.btnScenario.ContextMenuStrip = this.contextMenuScenario;
            this.btnScenario.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnScenario.ImageOptions.Image")));
            this.btnScenario.Location = new System.Drawing.Point(246, 8);
            this.btnScenario.Name = "btnScenario";
            this.btnScenario.Size = new System.Drawing.Size(44, 28);
            this.btnScenario.TabIndex = 6;
            this.btnScenario.Click += new System.EventHandler(this.btnCreateScenario_Click);
            // 
            // contextMenuScenario
            // 
            this.contextMenuScenario.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuScenario.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuAlternativeSet});
            this.contextMenuScenario.Name = "contextMenuScenario";
            this.contextMenuScenario.Size = new System.Drawing.Size(180, 30);
            // 
            // mnuAlternativeSet
            // 
            this.mnuAlternativeSet.Image = ((System.Drawing.Image)(resources.GetObject("mnuAlternativeSet.Image")));
            this.mnuAlternativeSet.Name = "mnuAlternativeSet";
            this.mnuAlternativeSet.Size = new System.Drawing.Size(179, 26);
            this.mnuAlternativeSet.Text = "Alternative Set";
            // 
            // btnCreateScenario
            // 
            this.btnCreateScenario.Image = ((System.Drawing.Image)(resources.GetObject("btnCreateScenario.Image")));
            this.btnCreateScenario.Location = new System.Drawing.Point(246, 8);
            this.btnCreateScenario.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.btnCreateScenario.Name = "btnCreateScenario";
            this.btnCreateScenario.Size = new System.Drawing.Size(44, 28);
            this.btnCreateScenario.TabIndex = 5;
            this.btnCreateScenario.UseVisualStyleBackColor = true;
            this.btnCreateScenario.Visible = false;
            this.btnCreateScenario.Click += new System.EventHandler(this.btnCreateScenario_Click);
            // 
            // lblTime
            // 
            this.lblTime.AutoSize = true;
            this.lblTime.Location = new System.Drawing.Point(3, 49);
            this.lblTime.Name = "lblTime";
            this.lblTime.Size = new System.Drawing.Size(45, 20);
            this.lblTime.TabIndex = 4;
            this.lblTime.Text = "Time:";
            // 
            // trackTime
            // 
            this.trackTime.Location = new System.Drawing.Point(6, 82);
            this.trackTime.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.trackTime.Name = "trackTime";
            this.trackTime.Size = new System.Drawing.Size(284, 56);
            this.trackTime.TabIndex = 3;
            this.trackTime.Scroll += new System.EventHandler(this.trackTime_Scroll);
            // 
            // cmbTime
            // 
            this.cmbTime.FormattingEnabled = true;
            this.cmbTime.Location = new System.Drawing.Point(71, 45);
            this.cmbTime.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbTime.Name = "cmbTime";
            this.cmbTime.Size = new System.Drawing.Size(219, 28);
            this.cmbTime.TabIndex = 2;
            this.cmbTime.SelectedIndexChanged += new System.EventHandler(this.cmbTime_SelectedIndexChanged);
            // 
            // cmbScenario
            // 
            this.cmbScenario.FormattingEnabled = true;
            this.cmbScenario.Location = new System.Drawing.Point(71, 8);
            this.cmbScenario.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbScenario.Name = "cmbScenario";
            this.cmbScenario.Size = new System.Drawing.Size(169, 28);
            this.cmbScenario.TabIndex = 1;
            this.cmbScenario.SelectedIndexChanged += new System.EventHandler(this.cmbScenario_SelectedIndexChanged);
            // 
            // lblScenario
            // 
            this.lblScenario.AutoSize = true;
            this.lblScenario.Location = new System.Drawing.Point(3, 11);
            this.lblScenario.Name = "lblScenario";
            this.lblScenario.Size = new System.Drawing.Size(69, 20);
            this.lblScenario.TabIndex = 0;
            this.lblScenario.Text = "Scenario:";
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnAddSelection,
            this.btnRemoveSelection,
            this.btnClearSelection,
            this.toolStripSeparator1,
            this.btnSaveSelection,
            this.toolStripSeparator3,
            this.btnSelectionOptions});
            this.toolStrip2.Location = new System.Drawing.Point(0, 0);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(412, 27);
            this.toolStrip2.TabIndex = 18;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnAddSelection
            // 
            this.btnAddSelection.Image = ((System.Drawing.Image)(resources.GetObject("btnAddSelection.Image")));
            this.btnAddSelection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAddSelection.Name = "btnAddSelection";
            this.btnAddSelection.Size = new System.Drawing.Size(88, 24);
            this.btnAddSelection.Text = "Select";
            this.btnAddSelection.ToolTipText = "Select Asset";
            this.btnAddSelection.ButtonClick += new System.EventHandler(this.btnAddSelection_Click);
            this.btnAddSelection.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.btnAddSelection_DropDownItemClicked);
            // 
            // btnRemoveSelection
            // 
            this.btnRemoveSelection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnRemoveSelection.Image = ((System.Drawing.Image)(resources.GetObject("btnRemoveSelection.Image")));
            this.btnRemoveSelection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRemoveSelection.Name = "btnRemoveSelection";
            this.btnRemoveSelection.Size = new System.Drawing.Size(29, 24);
            this.btnRemoveSelection.Text = "Remove Selection";
            this.btnRemoveSelection.Click += new System.EventHandler(this.btnRemoveSelection_Click);
            // 
            // btnClearSelection
            // 
            this.btnClearSelection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnClearSelection.Image = ((System.Drawing.Image)(resources.GetObject("btnClearSelection.Image")));
            this.btnClearSelection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClearSelection.Name = "btnClearSelection";
            this.btnClearSelection.Size = new System.Drawing.Size(29, 24);
            this.btnClearSelection.Text = "Clear Selection";
            this.btnClearSelection.Click += new System.EventHandler(this.btnClearSelection_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnSaveSelection
            // 
            this.btnSaveSelection.Image = ((System.Drawing.Image)(resources.GetObject("btnSaveSelection.Image")));
            this.btnSaveSelection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSaveSelection.Name = "btnSaveSelection";
            this.btnSaveSelection.Size = new System.Drawing.Size(94, 24);
            this.btnSaveSelection.Text = "Save As";
            this.btnSaveSelection.ToolTipText = "Save Selection";
            this.btnSaveSelection.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.btnSaveSelection_DropDownItemClicked);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            // 
            // btnSelectionOptions
            // 
            this.btnSelectionOptions.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSelectionOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectionOptions.Image")));
            this.btnSelectionOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelectionOptions.Name = "btnSelectionOptions";
            this.btnSelectionOptions.Size = new System.Drawing.Size(29, 24);
            this.btnSelectionOptions.Text = "Selection Options";
            this.btnSelectionOptions.Click += new System.EventHandler(this.btnSelectionOptions_Click);
            // 
            // contextMenuQuery
            // 
            this.contextMenuQuery.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuQuery.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuNewQuery,
            this.mnuEditQuery,
            this.mnuCloneQuery,
            this.mnuExecuteBranch,
            this.mnuSeparator,
            this.mnuDelete,
            this.mnuRefresh});
            this.contextMenuQuery.Name = "contextMenuQuery";
            this.contextMenuQuery.Size = new System.Drawing.Size(179, 154);
            // 
            // mnuNewQuery
            // 
            this.mnuNewQuery.Name = "mnuNewQuery";
            this.mnuNewQuery.Size = new System.Drawing.Size(178, 24);
            this.mnuNewQuery.Text = "New ...";
            this.mnuNewQuery.Click += new System.EventHandler(this.mnuNewQuery_Click);
            // 
            // mnuEditQuery
            // 
            this.mnuEditQuery.Name = "mnuEditQuery";
            this.mnuEditQuery.Size = new System.Drawing.Size(178, 24);
            this.mnuEditQuery.Text = "Edit ...";
            this.mnuEditQuery.Click += new System.EventHandler(this.mnuEditQuery_Click);
            // 
            // mnuCloneQuery
            // 
            this.mnuCloneQuery.Name = "mnuCloneQuery";
            this.mnuCloneQuery.Size = new System.Drawing.Size(178, 24);
            this.mnuCloneQuery.Text = "Clone  ...";
            this.mnuCloneQuery.Click += new System.EventHandler(this.mnuCloneQuery_Click);
            // 
            // mnuExecuteBranch
            // 
            this.mnuExecuteBranch.Name = "mnuExecuteBranch";
            this.mnuExecuteBranch.Size = new System.Drawing.Size(178, 24);
            this.mnuExecuteBranch.Text = "Execute Branch";
            this.mnuExecuteBranch.Visible = false;
            this.mnuExecuteBranch.Click += new System.EventHandler(this.mnuExecuteBranch_Click);
            // 
            // mnuSeparator
            // 
            this.mnuSeparator.Name = "mnuSeparator";
            this.mnuSeparator.Size = new System.Drawing.Size(175, 6);
            // 
            // mnuDelete
            // 
            this.mnuDelete.Name = "mnuDelete";
            this.mnuDelete.Size = new System.Drawing.Size(178, 24);
            this.mnuDelete.Text = "Delete";
            this.mnuDelete.Click += new System.EventHandler(this.mnuDelete_Click);
            // 
            // mnuRefresh
            // 
            this.mnuRefresh.Name = "mnuRefresh";
            this.mnuRefresh.Size = new System.Drawing.Size(178, 24);
            this.mnuRefresh.Text = "Refresh";
            this.mnuRefresh.Click += new System.EventHandler(this.mnuRefresh_Click);
            // 
            // contextMenuTwin
            // 
            this.contextMenuTwin.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuTwin.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuTwinNew,
            this.mnuTwinEdit,
            this.mnuTwinClone,
            this.mnuTwinBatchRun,
            this.mnuTwinTable,
            this.mnuTwinHeaderTable,
            this.mnuTwinDetailTable,
            this.mnuTwinClearResults,
            this.toolStripTwinSeparator,
            this.mnuTwinDelete,
            this.mnuTwinLoad,
            this.mnuTwinSave,
            this.mnuTwinRefresh});
            this.contextMenuTwin.Name = "contextMenuQuery";
            this.contextMenuTwin.Size = new System.Drawing.Size(217, 322);
            // 
            // mnuTwinNew
            // 
            this.mnuTwinNew.Name = "mnuTwinNew";
            this.mnuTwinNew.Size = new System.Drawing.Size(216, 26);
            this.mnuTwinNew.Text = "New ...";
            this.mnuTwinNew.Click += new System.EventHandler(this.mnuTwinNew_Click);
            // 
            // mnuTwinEdit
            // 
            this.mnuTwinEdit.Name = "mnuTwinEdit";
            this.mnuTwinEdit.Size = new System.Drawing.Size(216, 26);
            this.mnuTwinEdit.Text = "Edit ...";
            this.mnuTwinEdit.Click += new System.EventHandler(this.mnuTwinEdit_Click);
            // 
            // mnuTwinClone
            // 
            this.mnuTwinClone.Name = "mnuTwinClone";
            this.mnuTwinClone.Size = new System.Drawing.Size(216, 26);
            this.mnuTwinClone.Text = "Clone ...";
            this.mnuTwinClone.Click += new System.EventHandler(this.mnuTwinClone_Click);
            // 
            // mnuTwinBatchRun
            // 
            this.mnuTwinBatchRun.Image = ((System.Drawing.Image)(resources.GetObject("mnuTwinBatchRun.Image")));
            this.mnuTwinBatchRun.Name = "mnuTwinBatchRun";
            this.mnuTwinBatchRun.Size = new System.Drawing.Size(216, 26);
            this.mnuTwinBatchRun.Text = "Batch Run ...";
            this.mnuTwinBatchRun.Click += new System.EventHandler(this.mnuTwinBatchRun_Click);
            // 
            // mnuTwinTable
            // 
            this.mnuTwinTable.Image = ((System.Drawing.Image)(resources.GetObject("mnuTwinTable.Image")));
            this.mnuTwinTable.Name = "mnuTwinTable";
            this.mnuTwinTable.Size = new System.Drawing.Size(216, 26);
            this.mnuTwinTable.Text = "Table ...";
            this.mnuTwinTable.Visible = false;
            this.mnuTwinTable.Click += new System.EventHandler(this.mnuTwinTable_Click);
            // 
            // mnuTwinHeaderTable
            // 
            this.mnuTwinHeaderTable.Image = ((System.Drawing.Image)(resources.GetObject("mnuTwinHeaderTable.Image")));
            this.mnuTwinHeaderTable.Name = "mnuTwinHeaderTable";
            this.mnuTwinHeaderTable.Size = new System.Drawing.Size(216, 26);
            this.mnuTwinHeaderTable.Text = "Header Table ...";
            this.mnuTwinHeaderTable.Visible = false;
            this.mnuTwinHeaderTable.Click += new System.EventHandler(this.mnuTwinHeaderTable_Click);
            // 
            // mnuTwinDetailTable
            // 
            this.mnuTwinDetailTable.Image = ((System.Drawing.Image)(resources.GetObject("mnuTwinDetailTable.Image")));
            this.mnuTwinDetailTable.Name = "mnuTwinDetailTable";
            this.mnuTwinDetailTable.Size = new System.Drawing.Size(216, 26);
            this.mnuTwinDetailTable.Text = "Detail Table ...";
            this.mnuTwinDetailTable.Visible = false;
            this.mnuTwinDetailTable.Click += new System.EventHandler(this.mnuTwinDetailTable_Click);
            // 
            // mnuTwinClearResults
            // 
            this.mnuTwinClearResults.Image = ((System.Drawing.Image)(resources.GetObject("mnuTwinClearResults.Image")));
            this.mnuTwinClearResults.Name = "mnuTwinClearResults";
            this.mnuTwinClearResults.Size = new System.Drawing.Size(216, 26);
            this.mnuTwinClearResults.Text = "Clear Output Results";
            this.mnuTwinClearResults.Visible = false;
            this.mnuTwinClearResults.Click += new System.EventHandler(this.mnuTwinClearResults_Click);
            // 
            // toolStripTwinSeparator
            // 
            this.toolStripTwinSeparator.Name = "toolStripTwinSeparator";
            this.toolStripTwinSeparator.Size = new System.Drawing.Size(213, 6);
            // 
            // mnuTwinDelete
            // 
            this.mnuTwinDelete.Name = "mnuTwinDelete";
            this.mnuTwinDelete.Size = new System.Drawing.Size(216, 26);
            this.mnuTwinDelete.Text = "Delete";
            this.mnuTwinDelete.Click += new System.EventHandler(this.mnuTwinDelete_Click);
            // 
            // mnuTwinLoad
            // 
            this.mnuTwinLoad.Name = "mnuTwinLoad";
            this.mnuTwinLoad.Size = new System.Drawing.Size(216, 26);
            this.mnuTwinLoad.Text = "Load ...";
            this.mnuTwinLoad.Click += new System.EventHandler(this.mnuTwinLoad_Click);
            // 
            // mnuTwinSave
            // 
            this.mnuTwinSave.Name = "mnuTwinSave";
            this.mnuTwinSave.Size = new System.Drawing.Size(216, 26);
            this.mnuTwinSave.Text = "Save ...";
            this.mnuTwinSave.Click += new System.EventHandler(this.mnuTwinSave_Click);
            // 
            // mnuTwinRefresh
            // 
            this.mnuTwinRefresh.Name = "mnuTwinRefresh";
            this.mnuTwinRefresh.Size = new System.Drawing.Size(216, 26);
            this.mnuTwinRefresh.Text = "Refresh";
            this.mnuTwinRefresh.Visible = false;
            this.mnuTwinRefresh.Click += new System.EventHandler(this.mnuTwinRefresh_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(221, 6);
            // 
            // contextMenuAsset
            // 
            this.contextMenuAsset.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.contextMenuAsset.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuAssetNew,
            this.mnuActivate,
            this.mnuAssetEdit,
            this.mnuAssetClone,
            this.mnuAssetBatchRun,
            this.mnuSensibilitySeperator,
            this.mnuAssetSensitivity,
            this.mnuRiskGrouping,
            this.mnuAssetSeperator,
            this.mnuAssetDelete,
            this.mnuAssetRefresh});
            this.contextMenuAsset.Name = "contextMenuQuery";
            this.contextMenuAsset.Size = new System.Drawing.Size(215, 232);
            // 
            // mnuAssetNew
            // 
            this.mnuAssetNew.Name = "mnuAssetNew";
            this.mnuAssetNew.Size = new System.Drawing.Size(214, 24);
            this.mnuAssetNew.Text = "New ...";
            this.mnuAssetNew.Click += new System.EventHandler(this.mnuAssetNew_Click);
            // 
            // mnuActivate
            // 
            this.mnuActivate.Name = "mnuActivate";
            this.mnuActivate.Size = new System.Drawing.Size(214, 24);
            this.mnuActivate.Text = "Activate";
            this.mnuActivate.Click += new System.EventHandler(this.mnuActivate_Click);
            // 
            // mnuAssetEdit
            // 
            this.mnuAssetEdit.Name = "mnuAssetEdit";
            this.mnuAssetEdit.Size = new System.Drawing.Size(214, 24);
            this.mnuAssetEdit.Text = "Edit ...";
            this.mnuAssetEdit.Click += new System.EventHandler(this.mnuAssetEdit_Click);
            // 
            // mnuAssetClone
            // 
            this.mnuAssetClone.Name = "mnuAssetClone";
            this.mnuAssetClone.Size = new System.Drawing.Size(214, 24);
            this.mnuAssetClone.Text = "Clone ...";
            this.mnuAssetClone.Click += new System.EventHandler(this.mnuAssetClone_Click);
            // 
            // mnuAssetBatchRun
            // 
            this.mnuAssetBatchRun.Name = "mnuAssetBatchRun";
            this.mnuAssetBatchRun.Size = new System.Drawing.Size(214, 24);
            this.mnuAssetBatchRun.Text = "Batch Run";
            this.mnuAssetBatchRun.Click += new System.EventHandler(this.mnuAssetBatchRun_Click);
            // 
            // mnuSensibilitySeperator
            // 
            this.mnuSensibilitySeperator.Name = "mnuSensibilitySeperator";
            this.mnuSensibilitySeperator.Size = new System.Drawing.Size(211, 6);
            // 
            // mnuAssetSensitivity
            // 
            this.mnuAssetSensitivity.Name = "mnuAssetSensitivity";
            this.mnuAssetSensitivity.Size = new System.Drawing.Size(214, 24);
            this.mnuAssetSensitivity.Text = "Sensitivity Analysis ...";
            this.mnuAssetSensitivity.Visible = false;
            this.mnuAssetSensitivity.Click += new System.EventHandler(this.mnuAssetSensitivity_Click);
            // 
            // mnuRiskGrouping
            // 
            this.mnuRiskGrouping.Name = "mnuRiskGrouping";
            this.mnuRiskGrouping.Size = new System.Drawing.Size(214, 24);
            this.mnuRiskGrouping.Text = "Risk Grouping ...";
            this.mnuRiskGrouping.Click += new System.EventHandler(this.mnuRiskGrouping_Click);
            // 
            // mnuAssetSeperator
            // 
            this.mnuAssetSeperator.Name = "mnuAssetSeperator";
            this.mnuAssetSeperator.Size = new System.Drawing.Size(211, 6);
            // 
            // mnuAssetDelete
            // 
            this.mnuAssetDelete.Name = "mnuAssetDelete";
            this.mnuAssetDelete.Size = new System.Drawing.Size(214, 24);
            this.mnuAssetDelete.Text = "Delete";
            this.mnuAssetDelete.Click += new System.EventHandler(this.mnuAssetDelete_Click);
            // 
            // mnuAssetRefresh
            // 
            this.mnuAssetRefresh.Name = "mnuAssetRefresh";
            this.mnuAssetRefresh.Size = new System.Drawing.Size(214, 24);
            this.mnuAssetRefresh.Text = "Refresh";
            this.mnuAssetRefresh.Click += new System.EventHandler(this.mnuAssetRefresh_Click);
            // 
            // DocWinData
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tab);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip2);
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "DocWinData";
            this.Size = new System.Drawing.Size(412, 618);
            this.Load += new System.EventHandler(this.DocWinData_Load);
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.DocWinData_KeyDown);
            this.Resize += new System.EventHandler(this.DocWinData_Resize);
            ((System.ComponentModel.ISupportInitialize)(this.tab)).EndInit();
            this.tab.ResumeLayout(false);
            this.tabPageData.ResumeLayout(false);
            this.tabPageData.PerformLayout();
            this.toolStripAsset.ResumeLayout(false);
            this.toolStripAsset.PerformLayout();
            this.tabPageModel.ResumeLayout(false);
            this.tabPageSelection.ResumeLayout(false);
            this.tabPageTools.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.contextMenuScenario.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.trackTime)).EndInit();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.contextMenuQuery.ResumeLayout(false);
            this.contextMenuTwin.ResumeLayout(false);
            this.contextMenuAsset.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
