namespace CyneTra.AssetModule
{
    public partial class DocWinProperty : System.Windows.Forms.UserControl
    {
        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(DocWinProperty));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnSelect = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuApplySelection = new System.Windows.Forms.ToolStripMenuItem();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnEditField = new System.Windows.Forms.ToolStripButton();
            this.btnHyperlink = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuEditHyperlink = new System.Windows.Forms.ToolStripMenuItem();
            this.btnMapTools = new System.Windows.Forms.ToolStripDropDownButton();
            this.mnuIsolation = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuChangeGeometry = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSimplify = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuReverseGeometry = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuConvert = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTraceDown = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuTraceUp = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuPumpEfficiency = new System.Windows.Forms.ToolStripMenuItem();
            this.seperatorPumpEfficient = new System.Windows.Forms.ToolStripSeparator();
            this.mnuSaveAsDefault = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuInfoTable = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuDelete = new System.Windows.Forms.ToolStripMenuItem();
            this.btnHoloView = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnGraph = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuMultipleGraph = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuProfileGraph = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparatorSurge = new System.Windows.Forms.ToolStripSeparator();
            this.mnuSurgeGraph = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSurgeMultipleGraph = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuSurgeProfile = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2D = new System.Windows.Forms.ToolStripSeparator();
            this.mnu2DMultipleGraph = new System.Windows.Forms.ToolStripMenuItem();
            this.btnControl = new System.Windows.Forms.ToolStripButton();
            this.toolSeperator = new System.Windows.Forms.ToolStripSeparator();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.btnIsolation = new System.Windows.Forms.ToolStripButton();
            this.btnReassignMeters = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuShowMeters = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuClearMap = new System.Windows.Forms.ToolStripMenuItem();
            this.btnLiveSelect = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuClearTraceNodes = new System.Windows.Forms.ToolStripMenuItem();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.tab = new DevExpress.XtraTab.XtraTabControl();
            this.tabPageGeneral = new DevExpress.XtraTab.XtraTabPage();
            this.propertyGridGeneral = new System.Windows.Forms.PropertyGrid();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.btnAssetSave = new System.Windows.Forms.ToolStripButton();
            this.btnAssetFieldOptions = new System.Windows.Forms.ToolStripButton();
            this.tabPageModel = new DevExpress.XtraTab.XtraTabPage();
            this.propertyGridModel = new System.Windows.Forms.PropertyGrid();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cmbID = new System.Windows.Forms.ComboBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.toolStripSearch = new System.Windows.Forms.ToolStrip();
            this.btnSearchID = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuMapFinder = new System.Windows.Forms.ToolStripMenuItem();
            this.tabPageCondition = new DevExpress.XtraTab.XtraTabPage();
            this.propertyGridCondition = new System.Windows.Forms.PropertyGrid();
            this.tabPageRisk = new DevExpress.XtraTab.XtraTabPage();
            this.propertyGridRisk = new System.Windows.Forms.PropertyGrid();
            this.mnuScatterGraph = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.tab)).BeginInit();
            this.tab.SuspendLayout();
            this.tabPageGeneral.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.tabPageModel.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.toolStripSearch.SuspendLayout();
            this.tabPageCondition.SuspendLayout();
            this.tabPageRisk.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSelect,
            this.btnZoom,
            this.btnEditField,
            this.btnHyperlink,
            this.btnMapTools,
            this.btnHoloView,
            this.toolStripSeparator1,
            this.btnGraph,
            this.btnControl,
            this.toolSeperator,
            this.btnDelete,
            this.btnIsolation,
            this.btnReassignMeters,
            this.btnLiveSelect,
            this.btnOptions});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(387, 27);
            this.toolStrip1.TabIndex = 14;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnSelect
            // 
            this.btnSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSelect.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuApplySelection});
            this.btnSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSelect.Image")));
            this.btnSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(39, 24);
            this.btnSelect.Text = "Select";
            this.btnSelect.ButtonClick += new System.EventHandler(this.btnSelect_Click);
            // 
            // mnuApplySelection
            // 
            this.mnuApplySelection.Name = "mnuApplySelection";
            this.mnuApplySelection.Size = new System.Drawing.Size(196, 26);
            this.mnuApplySelection.Text = "Apply Selection";
            this.mnuApplySelection.Click += new System.EventHandler(this.mnuApplySelection_Click);
            // 
            // btnZoom
            // 
            this.btnZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(29, 24);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.ToolTipText = "Zoom to Asset";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
            // 
            // btnEditField
            // 
            this.btnEditField.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnEditField.Image = ((System.Drawing.Image)(resources.GetObject("btnEditField.Image")));
            this.btnEditField.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnEditField.Name = "btnEditField";
            this.btnEditField.Size = new System.Drawing.Size(29, 24);
            this.btnEditField.Text = "Edit Field";
            this.btnEditField.ToolTipText = "Edit active field";
            this.btnEditField.Click += new System.EventHandler(this.btnEditField_Click);
            // 
            // btnHyperlink
            // 
            this.btnHyperlink.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnHyperlink.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuEditHyperlink});
            this.btnHyperlink.Image = ((System.Drawing.Image)(resources.GetObject("btnHyperlink.Image")));
            this.btnHyperlink.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnHyperlink.Name = "btnHyperlink";
            this.btnHyperlink.Size = new System.Drawing.Size(39, 24);
            this.btnHyperlink.Text = "Hyperlink";
            this.btnHyperlink.ButtonClick += new System.EventHandler(this.btnHyperlink_ButtonClick);
            // 
            // mnuEditHyperlink
            // 
            this.mnuEditHyperlink.Name = "mnuEditHyperlink";
            this.mnuEditHyperlink.Size = new System.Drawing.Size(185, 26);
            this.mnuEditHyperlink.Text = "Edit Hyperlink";
            this.mnuEditHyperlink.Click += new System.EventHandler(this.mnuEditHyperlink_Click);
            // 
            // btnMapTools
            // 
            this.btnMapTools.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnMapTools.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuIsolation,
            this.mnuChangeGeometry,
            this.mnuSimplify,
            this.mnuReverseGeometry,
            this.mnuConvert,
            this.mnuTraceDown,
            this.mnuTraceUp,
            this.toolStripSeparator2,
            this.mnuPumpEfficiency,
            this.seperatorPumpEfficient,
            this.mnuSaveAsDefault,
            this.mnuInfoTable,
            this.toolStripSeparator4,
            this.mnuDelete});
            this.btnMapTools.Image = ((System.Drawing.Image)(resources.GetObject("btnMapTools.Image")));
            this.btnMapTools.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMapTools.Name = "btnMapTools";
            this.btnMapTools.Size = new System.Drawing.Size(34, 24);
            this.btnMapTools.Text = "Tools";
            this.btnMapTools.DropDownOpening += new System.EventHandler(this.btnMapTools_DropDownOpening);
            // 
            // mnuIsolation
            // 
            this.mnuIsolation.Image = ((System.Drawing.Image)(resources.GetObject("mnuIsolation.Image")));
            this.mnuIsolation.Name = "mnuIsolation";
            this.mnuIsolation.Size = new System.Drawing.Size(244, 26);
            this.mnuIsolation.Text = "Isolation";
            this.mnuIsolation.Click += new System.EventHandler(this.btnIsolation_Click);
            // 
            // mnuChangeGeometry
            // 
            this.mnuChangeGeometry.Name = "mnuChangeGeometry";
            this.mnuChangeGeometry.Size = new System.Drawing.Size(244, 26);
            this.mnuChangeGeometry.Text = "Change Geometry ...";
            this.mnuChangeGeometry.Click += new System.EventHandler(this.mnuChangeGeometry_Click);
            // 
            // mnuSimplify
            // 
            this.mnuSimplify.Name = "mnuSimplify";
            this.mnuSimplify.Size = new System.Drawing.Size(244, 26);
            this.mnuSimplify.Text = "Simplify Subcatchment";
            this.mnuSimplify.Click += new System.EventHandler(this.mnuSimplify_Click);
            // 
            // mnuReverseGeometry
            // 
            this.mnuReverseGeometry.Image = ((System.Drawing.Image)(resources.GetObject("mnuReverseGeometry.Image")));
            this.mnuReverseGeometry.Name = "mnuReverseGeometry";
            this.mnuReverseGeometry.Size = new System.Drawing.Size(244, 26);
            this.mnuReverseGeometry.Text = "Reverse Geometry";
            this.mnuReverseGeometry.Click += new System.EventHandler(this.mnuReverseGeometry_Click);
            // 
            // mnuConvert
            // 
            this.mnuConvert.Name = "mnuConvert";
            this.mnuConvert.Size = new System.Drawing.Size(244, 26);
            this.mnuConvert.Text = "Convert To";
            this.mnuConvert.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.mnuConvert_DropDownItemClicked);
            // 
            // mnuTraceDown
            // 
            this.mnuTraceDown.Name = "mnuTraceDown";
            this.mnuTraceDown.Size = new System.Drawing.Size(244, 26);
            this.mnuTraceDown.Text = "Trace Downstream";
            this.mnuTraceDown.Click += new System.EventHandler(this.mnuTraceDown_Click);
            // 
            // mnuTraceUp
            // 
            this.mnuTraceUp.Name = "mnuTraceUp";
            this.mnuTraceUp.Size = new System.Drawing.Size(244, 26);
            this.mnuTraceUp.Text = "Trace Upstream";
            this.mnuTraceUp.Click += new System.EventHandler(this.mnuTraceUp_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(241, 6);
            // 
            // mnuPumpEfficiency
            // 
            this.mnuPumpEfficiency.Image = ((System.Drawing.Image)(resources.GetObject("mnuPumpEfficiency.Image")));
            this.mnuPumpEfficiency.Name = "mnuPumpEfficiency";
            this.mnuPumpEfficiency.Size = new System.Drawing.Size(244, 26);
            this.mnuPumpEfficiency.Text = "Pump Operations ...";
            this.mnuPumpEfficiency.Click += new System.EventHandler(this.mnuPumpEfficiency_Click);
            // 
            // seperatorPumpEfficient
            // 
            this.seperatorPumpEfficient.Name = "seperatorPumpEfficient";
            this.seperatorPumpEfficient.Size = new System.Drawing.Size(241, 6);
            // 
            // mnuSaveAsDefault
            // 
            this.mnuSaveAsDefault.Image = ((System.Drawing.Image)(resources.GetObject("mnuSaveAsDefault.Image")));
            this.mnuSaveAsDefault.Name = "mnuSaveAsDefault";
            this.mnuSaveAsDefault.Size = new System.Drawing.Size(244, 26);
            this.mnuSaveAsDefault.Text = "Save as Default";
            this.mnuSaveAsDefault.Click += new System.EventHandler(this.mnuSaveAsDefault_Click);
            // 
            // mnuInfoTable
            // 
            this.mnuInfoTable.Image = ((System.Drawing.Image)(resources.GetObject("mnuInfoTable.Image")));
            this.mnuInfoTable.Name = "mnuInfoTable";
            this.mnuInfoTable.Size = new System.Drawing.Size(244, 26);
            this.mnuInfoTable.Text = "Information Table ...";
            this.mnuInfoTable.Click += new System.EventHandler(this.mnuInfoTable_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(241, 6);
            // 
            // mnuDelete
            // 
            this.mnuDelete.Name = "mnuDelete";
            this.mnuDelete.Size = new System.Drawing.Size(244, 26);
            this.mnuDelete.Text = "Delete";
            this.mnuDelete.Click += new System.EventHandler(this.mnuDelete_Click);
            // 
            // btnHoloView
            // 
            this.btnHoloView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnHoloView.Image = ((System.Drawing.Image)(resources.GetObject("btnHoloView.Image")));
            this.btnHoloView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnHoloView.Name = "btnHoloView";
            this.btnHoloView.Size = new System.Drawing.Size(29, 24);
            this.btnHoloView.Text = "HoloView";
            this.btnHoloView.ToolTipText = "Display inspection in HoloView";
            this.btnHoloView.Visible = false;
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnGraph
            // 
            this.btnGraph.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnGraph.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuScatterGraph,
            this.mnuMultipleGraph,
            this.mnuProfileGraph,
            this.toolStripSeparatorSurge,
            this.mnuSurgeGraph,
            this.mnuSurgeMultipleGraph,
            this.mnuSurgeProfile,
            this.toolStripSeparator2D,
            this.mnu2DMultipleGraph});
            this.btnGraph.Image = ((System.Drawing.Image)(resources.GetObject("btnGraph.Image")));
            this.btnGraph.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGraph.Name = "btnGraph";
            this.btnGraph.Size = new System.Drawing.Size(39, 24);
            this.btnGraph.Text = "Graph";
            this.btnGraph.ButtonClick += new System.EventHandler(this.btnGraph_Click);
            this.btnGraph.DropDownOpening += new System.EventHandler(this.btnGraph_DropDownOpening);
            // 
            // mnuMultipleGraph
            // 
            this.mnuMultipleGraph.Image = ((System.Drawing.Image)(resources.GetObject("mnuMultipleGraph.Image")));
            this.mnuMultipleGraph.Name = "mnuMultipleGraph";
            this.mnuMultipleGraph.Size = new System.Drawing.Size(233, 26);
            this.mnuMultipleGraph.Text = "Multiple Graph";
            this.mnuMultipleGraph.ToolTipText = "Show graphs on selected assets";
            this.mnuMultipleGraph.Click += new System.EventHandler(this.mnuMultipleGraph_Click);
            // 
            // mnuProfileGraph
            // 
            this.mnuProfileGraph.Image = ((System.Drawing.Image)(resources.GetObject("mnuProfileGraph.Image")));
            this.mnuProfileGraph.Name = "mnuProfileGraph";
            this.mnuProfileGraph.Size = new System.Drawing.Size(233, 26);
            this.mnuProfileGraph.Text = "Profile Graph";
            this.mnuProfileGraph.ToolTipText = "Show profile graph on selected nodes";
            this.mnuProfileGraph.Click += new System.EventHandler(this.mnuProfileGraph_Click);
            // 
            // toolStripSeparatorSurge
            // 
            this.toolStripSeparatorSurge.Name = "toolStripSeparatorSurge";
            this.toolStripSeparatorSurge.Size = new System.Drawing.Size(230, 6);
            // 
            // mnuSurgeGraph
            // 
            this.mnuSurgeGraph.Image = ((System.Drawing.Image)(resources.GetObject("mnuSurgeGraph.Image")));
            this.mnuSurgeGraph.Name = "mnuSurgeGraph";
            this.mnuSurgeGraph.Size = new System.Drawing.Size(233, 26);
            this.mnuSurgeGraph.Text = "Surge Graph";
            this.mnuSurgeGraph.Click += new System.EventHandler(this.mnuSurgeGraph_Click);
            // 
            // mnuSurgeMultipleGraph
            // 
            this.mnuSurgeMultipleGraph.Image = ((System.Drawing.Image)(resources.GetObject("mnuSurgeMultipleGraph.Image")));
            this.mnuSurgeMultipleGraph.Name = "mnuSurgeMultipleGraph";
            this.mnuSurgeMultipleGraph.Size = new System.Drawing.Size(233, 26);
            this.mnuSurgeMultipleGraph.Text = "Surge Multiple Graph";
            this.mnuSurgeMultipleGraph.Click += new System.EventHandler(this.mnuSurgeMultipleGraph_Click);
            // 
            // mnuSurgeProfile
            // 
            this.mnuSurgeProfile.Image = ((System.Drawing.Image)(resources.GetObject("mnuSurgeProfile.Image")));
            this.mnuSurgeProfile.Name = "mnuSurgeProfile";
            this.mnuSurgeProfile.Size = new System.Drawing.Size(233, 26);
            this.mnuSurgeProfile.Text = "Surge Profile";
            this.mnuSurgeProfile.Click += new System.EventHandler(this.mnuSurgeProfile_Click);
            // 
            // toolStripSeparator2D
            // 
            this.toolStripSeparator2D.Name = "toolStripSeparator2D";
            this.toolStripSeparator2D.Size = new System.Drawing.Size(230, 6);
            // 
            // mnu2DMultipleGraph
            // 
            this.mnu2DMultipleGraph.Image = ((System.Drawing.Image)(resources.GetObject("mnu2DMultipleGraph.Image")));
            this.mnu2DMultipleGraph.Name = "mnu2DMultipleGraph";
            this.mnu2DMultipleGraph.Size = new System.Drawing.Size(233, 26);
            this.mnu2DMultipleGraph.Text = "2D Multiple Graph";
            this.mnu2DMultipleGraph.Click += new System.EventHandler(this.mnu2DMultipleGraph_Click);
            // 
            // btnControl
            // 
            this.btnControl.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnControl.Image = ((System.Drawing.Image)(resources.GetObject("btnControl.Image")));
            this.btnControl.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnControl.Name = "btnControl";
            this.btnControl.Size = new System.Drawing.Size(29, 24);
            this.btnControl.Text = "Simple Control";
            this.btnControl.Click += new System.EventHandler(this.btnControl_Click);
            // 
            // toolSeperator
            // 
            this.toolSeperator.Name = "toolSeperator";
            this.toolSeperator.Size = new System.Drawing.Size(6, 27);
            // 
            // btnDelete
            // 
            this.btnDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.White;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(29, 24);
            this.btnDelete.Text = "Delete";
            this.btnDelete.ToolTipText = "Remove a selected inspection";
            this.btnDelete.Visible = false;
            // 
            // btnIsolation
            // 
            this.btnIsolation.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnIsolation.Image = ((System.Drawing.Image)(resources.GetObject("btnIsolation.Image")));
            this.btnIsolation.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnIsolation.Name = "btnIsolation";
            this.btnIsolation.Size = new System.Drawing.Size(29, 24);
            this.btnIsolation.Text = "Isolation";
            this.btnIsolation.Visible = false;
            this.btnIsolation.Click += new System.EventHandler(this.btnIsolation_Click);
            // 
            // btnReassignMeters
            // 
            this.btnReassignMeters.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnReassignMeters.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuShowMeters,
            this.mnuClearMap});
            this.btnReassignMeters.Image = ((System.Drawing.Image)(resources.GetObject("btnReassignMeters.Image")));
            this.btnReassignMeters.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnReassignMeters.Name = "btnReassignMeters";
            this.btnReassignMeters.Size = new System.Drawing.Size(39, 24);
            this.btnReassignMeters.Text = "toolStripSplitButton1";
            this.btnReassignMeters.ToolTipText = "Reassign Meters";
            this.btnReassignMeters.ButtonClick += new System.EventHandler(this.btnReassignMeters_ButtonClick);
            // 
            // mnuShowMeters
            // 
            this.mnuShowMeters.Name = "mnuShowMeters";
            this.mnuShowMeters.Size = new System.Drawing.Size(241, 26);
            this.mnuShowMeters.Text = "Show Assigned Meters";
            this.mnuShowMeters.Click += new System.EventHandler(this.mnuShowMeters_Click);
            // 
            // mnuClearMap
            // 
            this.mnuClearMap.Name = "mnuClearMap";
            this.mnuClearMap.Size = new System.Drawing.Size(241, 26);
            this.mnuClearMap.Text = "Clear Map";
            this.mnuClearMap.Click += new System.EventHandler(this.mnuClearMap_Click);
            // 
            // btnLiveSelect
            // 
            this.btnLiveSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnLiveSelect.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuClearTraceNodes});
            this.btnLiveSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnLiveSelect.Image")));
            this.btnLiveSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnLiveSelect.Name = "btnLiveSelect";
            this.btnLiveSelect.Size = new System.Drawing.Size(39, 24);
            this.btnLiveSelect.Text = "Select Water Sources";
            this.btnLiveSelect.ToolTipText = "Select Water Sources";
            this.btnLiveSelect.Visible = false;
            this.btnLiveSelect.ButtonClick += new System.EventHandler(this.btnLiveSelect_Click);
            // 
            // mnuClearTraceNodes
            // 
            this.mnuClearTraceNodes.Name = "mnuClearTraceNodes";
            this.mnuClearTraceNodes.Size = new System.Drawing.Size(207, 26);
            this.mnuClearTraceNodes.Text = "Clear trace nodes";
            this.mnuClearTraceNodes.ToolTipText = "Clear trace nodes";
            this.mnuClearTraceNodes.Click += new System.EventHandler(this.mnuClearTraceNodes_Click);
            // 
            // btnOptions
            // 
            this.btnOptions.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
            this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(29, 24);
            this.btnOptions.Text = "Options";
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Location = new System.Drawing.Point(0, 27);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(387, 392);
            this.pictureBox1.TabIndex = 15;
            this.pictureBox1.TabStop = false;
            // 
            // tab
            // 
            this.tab.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tab.HeaderLocation = DevExpress.XtraTab.TabHeaderLocation.Right;
            this.tab.Location = new System.Drawing.Point(0, 27);
            this.tab.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tab.Name = "tab";
            this.tab.SelectedTabPage = this.tabPageGeneral;
            this.tab.Size = new System.Drawing.Size(387, 392);
            this.tab.TabIndex = 16;
            this.tab.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabPageGeneral,
            this.tabPageModel,
            this.tabPageCondition,
            this.tabPageRisk});
            // 
            // tabPageGeneral
            // 
            this.tabPageGeneral.Controls.Add(this.propertyGridGeneral);
            this.tabPageGeneral.Controls.Add(this.toolStrip2);
            this.tabPageGeneral.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabPageGeneral.Name = "tabPageGeneral";
            this.tabPageGeneral.Size = new System.Drawing.Size(385, 362);
            this.tabPageGeneral.Text = "Asset";
            // 
            // propertyGridGeneral
            // 
            this.propertyGridGeneral.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridGeneral.Location = new System.Drawing.Point(0, 27);
            this.propertyGridGeneral.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.propertyGridGeneral.Name = "propertyGridGeneral";
            this.propertyGridGeneral.PropertySort = System.Windows.Forms.PropertySort.Categorized;
            this.propertyGridGeneral.Size = new System.Drawing.Size(385, 335);
            this.propertyGridGeneral.TabIndex = 0;
            this.propertyGridGeneral.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGridGeneral_PropertyValueChanged);
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnAssetSave,
            this.btnAssetFieldOptions});
            this.toolStrip2.Location = new System.Drawing.Point(0, 0);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(385, 27);
            this.toolStrip2.TabIndex = 22;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnAssetSave
            // 
            this.btnAssetSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAssetSave.Enabled = false;
            this.btnAssetSave.Image = ((System.Drawing.Image)(resources.GetObject("btnAssetSave.Image")));
            this.btnAssetSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAssetSave.Name = "btnAssetSave";
            this.btnAssetSave.Size = new System.Drawing.Size(29, 24);
            this.btnAssetSave.Text = "Save";
            this.btnAssetSave.Click += new System.EventHandler(this.btnAssetSave_Click);
            // 
            // btnAssetFieldOptions
            // 
            this.btnAssetFieldOptions.Enabled = false;
            this.btnAssetFieldOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnAssetFieldOptions.Image")));
            this.btnAssetFieldOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAssetFieldOptions.Name = "btnAssetFieldOptions";
            this.btnAssetFieldOptions.Size = new System.Drawing.Size(121, 24);
            this.btnAssetFieldOptions.Text = "Field Options";
            this.btnAssetFieldOptions.Click += new System.EventHandler(this.btnAssetFieldOptions_Click);
            // 
            // tabPageModel
            // 
            this.tabPageModel.Controls.Add(this.propertyGridModel);
            this.tabPageModel.Controls.Add(this.panel1);
            this.tabPageModel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabPageModel.Name = "tabPageModel";
            this.tabPageModel.Size = new System.Drawing.Size(385, 362);
            this.tabPageModel.Text = "Digital Twin";
            // 
            // propertyGridModel
            // 
            this.propertyGridModel.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridModel.Location = new System.Drawing.Point(0, 29);
            this.propertyGridModel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.propertyGridModel.Name = "propertyGridModel";
            this.propertyGridModel.Size = new System.Drawing.Size(385, 333);
            this.propertyGridModel.TabIndex = 0;
            this.propertyGridModel.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGridModel_PropertyValueChanged);
            this.propertyGridModel.SelectedGridItemChanged += new System.Windows.Forms.SelectedGridItemChangedEventHandler(this.propertyGridModel_SelectedGridItemChanged);
            this.propertyGridModel.SelectedObjectsChanged += new System.EventHandler(this.propertyGridModel_SelectedObjectsChanged);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.cmbID);
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(0, 0);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(385, 29);
            this.panel1.TabIndex = 3;
            // 
            // cmbID
            // 
            this.cmbID.Dock = System.Windows.Forms.DockStyle.Fill;
            this.cmbID.FormattingEnabled = true;
            this.cmbID.Location = new System.Drawing.Point(0, 0);
            this.cmbID.Name = "cmbID";
            this.cmbID.Size = new System.Drawing.Size(271, 24);
            this.cmbID.TabIndex = 1;
            this.cmbID.SelectedIndexChanged += new System.EventHandler(this.cmbID_SelectedIndexChanged);
            this.cmbID.KeyDown += new System.Windows.Forms.KeyEventHandler(this.cmbID_KeyDown);
            this.cmbID.PreviewKeyDown += new System.Windows.Forms.PreviewKeyDownEventHandler(this.cmbID_PreviewKeyDown);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.toolStripSearch);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Right;
            this.panel2.Location = new System.Drawing.Point(271, 0);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(114, 29);
            this.panel2.TabIndex = 3;
            // 
            // toolStripSearch
            // 
            this.toolStripSearch.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.toolStripSearch.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStripSearch.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStripSearch.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSearchID});
            this.toolStripSearch.Location = new System.Drawing.Point(6, 0);
            this.toolStripSearch.Name = "toolStripSearch";
            this.toolStripSearch.Size = new System.Drawing.Size(105, 27);
            this.toolStripSearch.TabIndex = 2;
            this.toolStripSearch.Text = "toolStrip3";
            // 
            // btnSearchID
            // 
            this.btnSearchID.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuMapFinder});
            this.btnSearchID.Image = ((System.Drawing.Image)(resources.GetObject("btnSearchID.Image")));
            this.btnSearchID.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSearchID.Name = "btnSearchID";
            this.btnSearchID.Size = new System.Drawing.Size(92, 24);
            this.btnSearchID.Text = "Search";
            this.btnSearchID.ToolTipText = "Search ID";
            this.btnSearchID.ButtonClick += new System.EventHandler(this.btnSearchID_ButtonClick);
            // 
            // mnuMapFinder
            // 
            this.mnuMapFinder.Name = "mnuMapFinder";
            this.mnuMapFinder.Size = new System.Drawing.Size(180, 26);
            this.mnuMapFinder.Text = "Map Finder ...";
            this.mnuMapFinder.Click += new System.EventHandler(this.mnuMapFinder_Click);
            // 
            // tabPageCondition
            // 
            this.tabPageCondition.Controls.Add(this.propertyGridCondition);
            this.tabPageCondition.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabPageCondition.Name = "tabPageCondition";
            this.tabPageCondition.Size = new System.Drawing.Size(385, 362);
            this.tabPageCondition.Text = "Condition";
            // 
            // propertyGridCondition
            // 
            this.propertyGridCondition.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridCondition.Location = new System.Drawing.Point(0, 0);
            this.propertyGridCondition.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.propertyGridCondition.Name = "propertyGridCondition";
            this.propertyGridCondition.Size = new System.Drawing.Size(385, 362);
            this.propertyGridCondition.TabIndex = 0;
            // 
            // tabPageRisk
            // 
            this.tabPageRisk.Controls.Add(this.propertyGridRisk);
            this.tabPageRisk.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.tabPageRisk.Name = "tabPageRisk";
            this.tabPageRisk.Size = new System.Drawing.Size(385, 362);
            this.tabPageRisk.Text = "Risk";
            // 
            // propertyGridRisk
            // 
            this.propertyGridRisk.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGridRisk.Location = new System.Drawing.Point(0, 0);
            this.propertyGridRisk.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.propertyGridRisk.Name = "propertyGridRisk";
            this.propertyGridRisk.Size = new System.Drawing.Size(385, 362);
            this.propertyGridRisk.TabIndex = 1;
            // 
            // mnuScatterGraph
            // 
            this.mnuScatterGraph.Image = ((System.Drawing.Image)(resources.GetObject("mnuScatterGraph.Image")));
            this.mnuScatterGraph.Name = "mnuScatterGraph";
            this.mnuScatterGraph.Size = new System.Drawing.Size(233, 26);
            this.mnuScatterGraph.Text = "Scatter Graph";
            this.mnuScatterGraph.Click += new System.EventHandler(this.mnuScatterGraph_Click);
            // 
            // DocWinProperty
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.Controls.Add(this.tab);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.toolStrip1);
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "DocWinProperty";
            this.Size = new System.Drawing.Size(387, 419);
            this.Load += new System.EventHandler(this.DocWinProperty_Load);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.tab)).EndInit();
            this.tab.ResumeLayout(false);
            this.tabPageGeneral.ResumeLayout(false);
            this.tabPageGeneral.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.tabPageModel.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.toolStripSearch.ResumeLayout(false);
            this.toolStripSearch.PerformLayout();
            this.tabPageCondition.ResumeLayout(false);
            this.tabPageRisk.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
    }
}
