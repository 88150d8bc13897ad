namespace CyneTra.ModelModule
{
    partial class frmEdit2DModel
    {
        #region Windows Form Designer generated code

        // <summary>
        // Required method for Designer support - do not modify
        // the contents of this method with the code editor.
        // </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmEdit2DModel));
            toolStrip7 = new System.Windows.Forms.ToolStrip();
            btnDefine2DArea = new System.Windows.Forms.ToolStripSplitButton();
            mnuPickSubcatchment = new System.Windows.Forms.ToolStripMenuItem();
            mnuPickPolygon = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            mnuSimplify2DArea = new System.Windows.Forms.ToolStripMenuItem();
            mnuRedraw2DArea = new System.Windows.Forms.ToolStripMenuItem();
            btnCreateMesh = new System.Windows.Forms.ToolStripButton();
            btnRun = new System.Windows.Forms.ToolStripButton();
            btnStatusReport = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            btnAutoBackword = new System.Windows.Forms.ToolStripButton();
            btnBackword = new System.Windows.Forms.ToolStripButton();
            cmbTime = new System.Windows.Forms.ToolStripComboBox();
            btnForward = new System.Windows.Forms.ToolStripButton();
            btnAutoForward = new System.Windows.Forms.ToolStripButton();
            btnStop = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            brnWorstCase = new System.Windows.Forms.ToolStripButton();
            btnResetMap = new System.Windows.Forms.ToolStripSplitButton();
            mnuRedrawMesh = new System.Windows.Forms.ToolStripMenuItem();
            mnuExportResults = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            btnOptions = new System.Windows.Forms.ToolStripButton();
            panel1 = new System.Windows.Forms.Panel();
            tabControl1 = new DevExpress.XtraTab.XtraTabControl();
            tabPageOptions = new DevExpress.XtraTab.XtraTabPage();
            propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            tabPageVoids = new DevExpress.XtraTab.XtraTabPage();
            gridVoids = new DevExpress.XtraGrid.GridControl();
            gridViewVoids = new DevExpress.XtraGrid.Views.Grid.GridView();
            toolStrip4 = new System.Windows.Forms.ToolStrip();
            btnVoidAdd = new System.Windows.Forms.ToolStripButton();
            btnVoidDelete = new System.Windows.Forms.ToolStripButton();
            btnVoidClear = new System.Windows.Forms.ToolStripButton();
            tabPageMeshAreas = new DevExpress.XtraTab.XtraTabPage();
            gridMeshAreas = new DevExpress.XtraGrid.GridControl();
            gridViewMeshAreas = new DevExpress.XtraGrid.Views.Grid.GridView();
            toolStrip1 = new System.Windows.Forms.ToolStrip();
            btnMeshAdd = new System.Windows.Forms.ToolStripButton();
            btnMeshDelete = new System.Windows.Forms.ToolStripButton();
            btnMeshClear = new System.Windows.Forms.ToolStripButton();
            btnMeshBulkEditing = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            btnInfiltration = new System.Windows.Forms.ToolStripButton();
            tabPageBreakLines = new DevExpress.XtraTab.XtraTabPage();
            gridBreakLines = new DevExpress.XtraGrid.GridControl();
            gridViewBreakLines = new DevExpress.XtraGrid.Views.Grid.GridView();
            toolStrip2 = new System.Windows.Forms.ToolStrip();
            btnLineAdd = new System.Windows.Forms.ToolStripButton();
            btnLineDelete = new System.Windows.Forms.ToolStripButton();
            btnLineClear = new System.Windows.Forms.ToolStripButton();
            tabPageWalls = new DevExpress.XtraTab.XtraTabPage();
            gridWalls = new DevExpress.XtraGrid.GridControl();
            gridViewWalls = new DevExpress.XtraGrid.Views.Grid.GridView();
            toolStrip3 = new System.Windows.Forms.ToolStrip();
            btnWallSetLayer = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            btnImportWallLines = new System.Windows.Forms.ToolStripButton();
            btnWallAdd = new System.Windows.Forms.ToolStripButton();
            btWallDelete = new System.Windows.Forms.ToolStripButton();
            btnWallClear = new System.Windows.Forms.ToolStripButton();
            tabPageBoundaryLines = new DevExpress.XtraTab.XtraTabPage();
            gridBoundaryLine = new DevExpress.XtraGrid.GridControl();
            gridViewBoundaryLine = new DevExpress.XtraGrid.Views.Grid.GridView();
            toolBoundaryLine = new System.Windows.Forms.ToolStrip();
            btnSetBoundaryLayer = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            btnImportBoundaryLine = new System.Windows.Forms.ToolStripButton();
            btnCreateBoundaryLine = new System.Windows.Forms.ToolStripButton();
            btnBoundaryLineDelete = new System.Windows.Forms.ToolStripButton();
            btnBoundaryLineClear = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            btnBoundaryLineBulkEditing = new System.Windows.Forms.ToolStripButton();
            tabPagePointSources = new DevExpress.XtraTab.XtraTabPage();
            gridPointSource = new DevExpress.XtraGrid.GridControl();
            gridViewPointSource = new DevExpress.XtraGrid.Views.Grid.GridView();
            toolStrip5 = new System.Windows.Forms.ToolStrip();
            btnSetPointSourceLayer = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            btnImportPointSource = new System.Windows.Forms.ToolStripButton();
            btnCreatePointSource = new System.Windows.Forms.ToolStripButton();
            btnDeleteSourcePoint = new System.Windows.Forms.ToolStripButton();
            btnClearPointSource = new System.Windows.Forms.ToolStripButton();
            btnSourcePointBulkEditing = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            btnWallProperties = new System.Windows.Forms.ToolStripButton();
            toolStrip7.SuspendLayout();
            panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)tabControl1).BeginInit();
            tabControl1.SuspendLayout();
            tabPageOptions.SuspendLayout();
            tabPageVoids.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gridVoids).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridViewVoids).BeginInit();
            toolStrip4.SuspendLayout();
            tabPageMeshAreas.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gridMeshAreas).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridViewMeshAreas).BeginInit();
            toolStrip1.SuspendLayout();
            tabPageBreakLines.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gridBreakLines).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridViewBreakLines).BeginInit();
            toolStrip2.SuspendLayout();
            tabPageWalls.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gridWalls).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridViewWalls).BeginInit();
            toolStrip3.SuspendLayout();
            tabPageBoundaryLines.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gridBoundaryLine).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridViewBoundaryLine).BeginInit();
            toolBoundaryLine.SuspendLayout();
            tabPagePointSources.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)gridPointSource).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridViewPointSource).BeginInit();
            toolStrip5.SuspendLayout();
            SuspendLayout();
            // 
            // toolStrip7
            // 
            toolStrip7.ImageScalingSize = new System.Drawing.Size(20, 20);
            toolStrip7.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { btnDefine2DArea, btnCreateMesh, btnRun, btnStatusReport, toolStripSeparator6, btnAutoBackword, btnBackword, cmbTime, btnForward, btnAutoForward, btnStop, toolStripSeparator1, brnWorstCase, btnResetMap, toolStripSeparator2, btnOptions });
            toolStrip7.Location = new System.Drawing.Point(10, 5);
            toolStrip7.Name = "toolStrip7";
            toolStrip7.Size = new System.Drawing.Size(1100, 28);
            toolStrip7.TabIndex = 34;
            toolStrip7.Text = "toolStrip7";
            toolStrip7.ItemClicked += toolStrip7_ItemClicked;
            // 
            // btnDefine2DArea
            // 
            btnDefine2DArea.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { mnuPickSubcatchment, mnuPickPolygon, toolStripSeparator4, mnuSimplify2DArea, mnuRedraw2DArea });
            btnDefine2DArea.Image = (System.Drawing.Image)resources.GetObject("btnDefine2DArea.Image");
            btnDefine2DArea.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnDefine2DArea.Name = "btnDefine2DArea";
            btnDefine2DArea.Size = new System.Drawing.Size(102, 25);
            btnDefine2DArea.Text = "2D Area";
            btnDefine2DArea.ToolTipText = "Define 2D Area";
            btnDefine2DArea.ButtonClick += btnDefine2DArea_Click;
            // 
            // mnuPickSubcatchment
            // 
            mnuPickSubcatchment.Image = (System.Drawing.Image)resources.GetObject("mnuPickSubcatchment.Image");
            mnuPickSubcatchment.Name = "mnuPickSubcatchment";
            mnuPickSubcatchment.Size = new System.Drawing.Size(320, 26);
            mnuPickSubcatchment.Text = "Pick a Subcatchment as 2D Area";
            mnuPickSubcatchment.Click += mnuPickSubcatchment_Click;
            // 
            // mnuPickPolygon
            // 
            mnuPickPolygon.Image = (System.Drawing.Image)resources.GetObject("mnuPickPolygon.Image");
            mnuPickPolygon.Name = "mnuPickPolygon";
            mnuPickPolygon.Size = new System.Drawing.Size(320, 26);
            mnuPickPolygon.Text = "Pick a Polygon from 2D Area Layer";
            mnuPickPolygon.Click += mnuPickPolygon_Click;
            // 
            // toolStripSeparator4
            // 
            toolStripSeparator4.Name = "toolStripSeparator4";
            toolStripSeparator4.Size = new System.Drawing.Size(317, 6);
            // 
            // mnuSimplify2DArea
            // 
            mnuSimplify2DArea.Name = "mnuSimplify2DArea";
            mnuSimplify2DArea.Size = new System.Drawing.Size(320, 26);
            mnuSimplify2DArea.Text = "Simplify 2D Area ...";
            mnuSimplify2DArea.Click += mnuSimplify2DArea_Click;
            // 
            // mnuRedraw2DArea
            // 
            mnuRedraw2DArea.Name = "mnuRedraw2DArea";
            mnuRedraw2DArea.Size = new System.Drawing.Size(320, 26);
            mnuRedraw2DArea.Text = "Redraw 2D Area";
            mnuRedraw2DArea.Click += mnuRedraw2DArea_Click;
            // 
            // btnCreateMesh
            // 
            btnCreateMesh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnCreateMesh.Image = (System.Drawing.Image)resources.GetObject("btnCreateMesh.Image");
            btnCreateMesh.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnCreateMesh.Name = "btnCreateMesh";
            btnCreateMesh.Size = new System.Drawing.Size(29, 25);
            btnCreateMesh.Text = "Create Mesh";
            btnCreateMesh.Click += btnCreateMesh_Click;
            // 
            // btnRun
            // 
            btnRun.Image = (System.Drawing.Image)resources.GetObject("btnRun.Image");
            btnRun.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnRun.Name = "btnRun";
            btnRun.Size = new System.Drawing.Size(58, 25);
            btnRun.Text = "Run";
            btnRun.Click += btnRun_Click;
            // 
            // btnStatusReport
            // 
            btnStatusReport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnStatusReport.Image = (System.Drawing.Image)resources.GetObject("btnStatusReport.Image");
            btnStatusReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnStatusReport.Name = "btnStatusReport";
            btnStatusReport.Size = new System.Drawing.Size(29, 25);
            btnStatusReport.Text = "Status Report";
            btnStatusReport.Click += btnStatusReport_Click;
            // 
            // toolStripSeparator6
            // 
            toolStripSeparator6.Name = "toolStripSeparator6";
            toolStripSeparator6.Size = new System.Drawing.Size(6, 28);
            // 
            // btnAutoBackword
            // 
            btnAutoBackword.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnAutoBackword.Image = (System.Drawing.Image)resources.GetObject("btnAutoBackword.Image");
            btnAutoBackword.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnAutoBackword.Name = "btnAutoBackword";
            btnAutoBackword.Size = new System.Drawing.Size(29, 25);
            btnAutoBackword.Text = "Auto Backword";
            btnAutoBackword.Click += btnAutoBackword_Click;
            // 
            // btnBackword
            // 
            btnBackword.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnBackword.Image = (System.Drawing.Image)resources.GetObject("btnBackword.Image");
            btnBackword.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnBackword.Name = "btnBackword";
            btnBackword.Size = new System.Drawing.Size(29, 25);
            btnBackword.Text = "Backword";
            btnBackword.Click += btnBackword_Click;
            // 
            // cmbTime
            // 
            cmbTime.Name = "cmbTime";
            cmbTime.Size = new System.Drawing.Size(180, 28);
            cmbTime.SelectedIndexChanged += cmbTime_SelectedIndexChanged;
            // 
            // btnForward
            // 
            btnForward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnForward.Image = (System.Drawing.Image)resources.GetObject("btnForward.Image");
            btnForward.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnForward.Name = "btnForward";
            btnForward.Size = new System.Drawing.Size(29, 25);
            btnForward.Text = "Forward";
            btnForward.Click += btnForward_Click;
            // 
            // btnAutoForward
            // 
            btnAutoForward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnAutoForward.Image = (System.Drawing.Image)resources.GetObject("btnAutoForward.Image");
            btnAutoForward.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnAutoForward.Name = "btnAutoForward";
            btnAutoForward.Size = new System.Drawing.Size(29, 25);
            btnAutoForward.Text = "Auto Forward";
            btnAutoForward.Click += btnAutoForward_Click;
            // 
            // btnStop
            // 
            btnStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnStop.Image = (System.Drawing.Image)resources.GetObject("btnStop.Image");
            btnStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnStop.Name = "btnStop";
            btnStop.Size = new System.Drawing.Size(29, 25);
            btnStop.Text = "Stop";
            btnStop.Click += btnStop_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(6, 28);
            // 
            // brnWorstCase
            // 
            brnWorstCase.Image = (System.Drawing.Image)resources.GetObject("brnWorstCase.Image");
            brnWorstCase.ImageTransparentColor = System.Drawing.Color.Magenta;
            brnWorstCase.Name = "brnWorstCase";
            brnWorstCase.Size = new System.Drawing.Size(106, 25);
            brnWorstCase.Text = "Worst Case";
            brnWorstCase.Click += brnWorstCase_Click;
            // 
            // btnResetMap
            // 
            btnResetMap.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { mnuRedrawMesh, mnuExportResults });
            btnResetMap.Image = (System.Drawing.Image)resources.GetObject("btnResetMap.Image");
            btnResetMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnResetMap.Name = "btnResetMap";
            btnResetMap.Size = new System.Drawing.Size(118, 25);
            btnResetMap.Text = "Reset Map";
            btnResetMap.ButtonClick += btnResetMap_Click;
            // 
            // mnuRedrawMesh
            // 
            mnuRedrawMesh.Name = "mnuRedrawMesh";
            mnuRedrawMesh.Size = new System.Drawing.Size(234, 26);
            mnuRedrawMesh.Text = "Redraw Mesh";
            mnuRedrawMesh.Click += mnuRedrawMesh_Click;
            // 
            // mnuExportResults
            // 
            mnuExportResults.Name = "mnuExportResults";
            mnuExportResults.Size = new System.Drawing.Size(234, 26);
            mnuExportResults.Text = "Export All Time Steps";
            mnuExportResults.Visible = false;
            mnuExportResults.Click += mnuExportResults_Click;
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new System.Drawing.Size(6, 28);
            // 
            // btnOptions
            // 
            btnOptions.Image = (System.Drawing.Image)resources.GetObject("btnOptions.Image");
            btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnOptions.Name = "btnOptions";
            btnOptions.Size = new System.Drawing.Size(79, 25);
            btnOptions.Text = "Option";
            btnOptions.Click += btnOptions_Click;
            // 
            // panel1
            // 
            panel1.Controls.Add(tabControl1);
            panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            panel1.Location = new System.Drawing.Point(10, 33);
            panel1.Name = "panel1";
            panel1.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            panel1.Size = new System.Drawing.Size(1100, 597);
            panel1.TabIndex = 36;
            // 
            // tabControl1
            // 
            tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            tabControl1.Location = new System.Drawing.Point(0, 5);
            tabControl1.Name = "tabControl1";
            tabControl1.Padding = new System.Windows.Forms.Padding(5);
            tabControl1.SelectedTabPage = tabPageOptions;
            tabControl1.Size = new System.Drawing.Size(1100, 592);
            tabControl1.TabIndex = 2;
            tabControl1.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] { tabPageOptions, tabPageVoids, tabPageMeshAreas, tabPageBreakLines, tabPageWalls, tabPageBoundaryLines, tabPagePointSources });
            // 
            // tabPageOptions
            // 
            tabPageOptions.Controls.Add(propertyGrid1);
            tabPageOptions.Name = "tabPageOptions";
            tabPageOptions.Size = new System.Drawing.Size(1098, 562);
            tabPageOptions.Text = "2D Area";
            // 
            // propertyGrid1
            // 
            propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            propertyGrid1.Location = new System.Drawing.Point(0, 0);
            propertyGrid1.Name = "propertyGrid1";
            propertyGrid1.Size = new System.Drawing.Size(1098, 562);
            propertyGrid1.TabIndex = 1;
            propertyGrid1.PropertyValueChanged += propertyGrid1_PropertyValueChanged;
            // 
            // tabPageVoids
            // 
            tabPageVoids.Controls.Add(gridVoids);
            tabPageVoids.Controls.Add(toolStrip4);
            tabPageVoids.Name = "tabPageVoids";
            tabPageVoids.Padding = new System.Windows.Forms.Padding(5);
            tabPageVoids.Size = new System.Drawing.Size(1098, 562);
            tabPageVoids.Text = "Voids";
            // 
            // gridVoids
            // 
            gridVoids.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // gridVoids.EmbeddedNavigator
            // 
            gridVoids.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            gridVoids.Location = new System.Drawing.Point(5, 32);
            gridVoids.MainView = gridViewVoids;
            gridVoids.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            gridVoids.Name = "gridVoids";
            gridVoids.Size = new System.Drawing.Size(1088, 525);
            gridVoids.TabIndex = 34;
            gridVoids.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridViewVoids });
            // 
            // gridViewVoids
            // 
            gridViewVoids.DetailHeight = 431;
            gridViewVoids.GridControl = gridVoids;
            gridViewVoids.Name = "gridViewVoids";
            gridViewVoids.OptionsEditForm.PopupEditFormWidth = 914;
            gridViewVoids.CellValueChanged += gridView_CellValueChanged;
            // 
            // toolStrip4
            // 
            toolStrip4.ImageScalingSize = new System.Drawing.Size(20, 20);
            toolStrip4.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { btnVoidAdd, btnVoidDelete, btnVoidClear });
            toolStrip4.Location = new System.Drawing.Point(5, 5);
            toolStrip4.Name = "toolStrip4";
            toolStrip4.Size = new System.Drawing.Size(1088, 27);
            toolStrip4.TabIndex = 35;
            toolStrip4.Text = "toolStrip4";
            // 
            // btnVoidAdd
            // 
            btnVoidAdd.Image = (System.Drawing.Image)resources.GetObject("btnVoidAdd.Image");
            btnVoidAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnVoidAdd.Name = "btnVoidAdd";
            btnVoidAdd.Size = new System.Drawing.Size(61, 24);
            btnVoidAdd.Text = "Add";
            btnVoidAdd.Click += btnVoidAdd_Click;
            // 
            // btnVoidDelete
            // 
            btnVoidDelete.Image = (System.Drawing.Image)resources.GetObject("btnVoidDelete.Image");
            btnVoidDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnVoidDelete.Name = "btnVoidDelete";
            btnVoidDelete.Size = new System.Drawing.Size(77, 24);
            btnVoidDelete.Text = "Delete";
            btnVoidDelete.Click += btnVoidDelete_Click;
            // 
            // btnVoidClear
            // 
            btnVoidClear.Image = (System.Drawing.Image)resources.GetObject("btnVoidClear.Image");
            btnVoidClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnVoidClear.Name = "btnVoidClear";
            btnVoidClear.Size = new System.Drawing.Size(67, 24);
            btnVoidClear.Text = "Clear";
            btnVoidClear.Click += btnVoidClear_Click;
            // 
            // tabPageMeshAreas
            // 
            tabPageMeshAreas.Controls.Add(gridMeshAreas);
            tabPageMeshAreas.Controls.Add(toolStrip1);
            tabPageMeshAreas.Name = "tabPageMeshAreas";
            tabPageMeshAreas.Padding = new System.Windows.Forms.Padding(5);
            tabPageMeshAreas.Size = new System.Drawing.Size(1098, 562);
            tabPageMeshAreas.Text = "Land Uses";
            // 
            // gridMeshAreas
            // 
            gridMeshAreas.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // gridMeshAreas.EmbeddedNavigator
            // 
            gridMeshAreas.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            gridMeshAreas.Location = new System.Drawing.Point(5, 32);
            gridMeshAreas.MainView = gridViewMeshAreas;
            gridMeshAreas.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            gridMeshAreas.Name = "gridMeshAreas";
            gridMeshAreas.Size = new System.Drawing.Size(1088, 525);
            gridMeshAreas.TabIndex = 34;
            gridMeshAreas.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridViewMeshAreas });
            // 
            // gridViewMeshAreas
            // 
            gridViewMeshAreas.DetailHeight = 431;
            gridViewMeshAreas.GridControl = gridMeshAreas;
            gridViewMeshAreas.Name = "gridViewMeshAreas";
            gridViewMeshAreas.OptionsEditForm.PopupEditFormWidth = 914;
            gridViewMeshAreas.CellValueChanged += gridView_CellValueChanged;
            // 
            // toolStrip1
            // 
            toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { btnMeshAdd, btnMeshDelete, btnMeshClear, btnMeshBulkEditing, toolStripSeparator3, btnInfiltration });
            toolStrip1.Location = new System.Drawing.Point(5, 5);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Size = new System.Drawing.Size(1088, 27);
            toolStrip1.TabIndex = 36;
            toolStrip1.Text = "toolStrip1";
            // 
            // btnMeshAdd
            // 
            btnMeshAdd.Image = (System.Drawing.Image)resources.GetObject("btnMeshAdd.Image");
            btnMeshAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnMeshAdd.Name = "btnMeshAdd";
            btnMeshAdd.Size = new System.Drawing.Size(61, 24);
            btnMeshAdd.Text = "Add";
            btnMeshAdd.Click += btnMeshAdd_Click;
            // 
            // btnMeshDelete
            // 
            btnMeshDelete.Image = (System.Drawing.Image)resources.GetObject("btnMeshDelete.Image");
            btnMeshDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnMeshDelete.Name = "btnMeshDelete";
            btnMeshDelete.Size = new System.Drawing.Size(77, 24);
            btnMeshDelete.Text = "Delete";
            btnMeshDelete.Click += btnMeshDelete_Click;
            // 
            // btnMeshClear
            // 
            btnMeshClear.Image = (System.Drawing.Image)resources.GetObject("btnMeshClear.Image");
            btnMeshClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnMeshClear.Name = "btnMeshClear";
            btnMeshClear.Size = new System.Drawing.Size(67, 24);
            btnMeshClear.Text = "Clear";
            btnMeshClear.Click += btnMeshClear_Click;
            // 
            // btnMeshBulkEditing
            // 
            btnMeshBulkEditing.Image = (System.Drawing.Image)resources.GetObject("btnMeshBulkEditing.Image");
            btnMeshBulkEditing.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnMeshBulkEditing.Name = "btnMeshBulkEditing";
            btnMeshBulkEditing.Size = new System.Drawing.Size(112, 24);
            btnMeshBulkEditing.Text = "Bulk Editing";
            btnMeshBulkEditing.Click += btnMeshBulkEditing_Click;
            // 
            // toolStripSeparator3
            // 
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            // 
            // btnInfiltration
            // 
            btnInfiltration.Image = (System.Drawing.Image)resources.GetObject("btnInfiltration.Image");
            btnInfiltration.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnInfiltration.Name = "btnInfiltration";
            btnInfiltration.Size = new System.Drawing.Size(102, 24);
            btnInfiltration.Text = "Infiltration";
            btnInfiltration.Click += btnInfiltration_Click;
            // 
            // tabPageBreakLines
            // 
            tabPageBreakLines.Controls.Add(gridBreakLines);
            tabPageBreakLines.Controls.Add(toolStrip2);
            tabPageBreakLines.Name = "tabPageBreakLines";
            tabPageBreakLines.Padding = new System.Windows.Forms.Padding(5);
            tabPageBreakLines.Size = new System.Drawing.Size(1098, 562);
            tabPageBreakLines.Text = "Break Lines";
            // 
            // gridBreakLines
            // 
            gridBreakLines.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // gridBreakLines.EmbeddedNavigator
            // 
            gridBreakLines.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            gridBreakLines.Location = new System.Drawing.Point(5, 32);
            gridBreakLines.MainView = gridViewBreakLines;
            gridBreakLines.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            gridBreakLines.Name = "gridBreakLines";
            gridBreakLines.Size = new System.Drawing.Size(1088, 525);
            gridBreakLines.TabIndex = 36;
            gridBreakLines.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridViewBreakLines });
            // 
            // gridViewBreakLines
            // 
            gridViewBreakLines.DetailHeight = 431;
            gridViewBreakLines.GridControl = gridBreakLines;
            gridViewBreakLines.Name = "gridViewBreakLines";
            gridViewBreakLines.OptionsEditForm.PopupEditFormWidth = 914;
            gridViewBreakLines.CellValueChanged += gridView_CellValueChanged;
            // 
            // toolStrip2
            // 
            toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { btnLineAdd, btnLineDelete, btnLineClear });
            toolStrip2.Location = new System.Drawing.Point(5, 5);
            toolStrip2.Name = "toolStrip2";
            toolStrip2.Size = new System.Drawing.Size(1088, 27);
            toolStrip2.TabIndex = 37;
            toolStrip2.Text = "toolStrip2";
            // 
            // btnLineAdd
            // 
            btnLineAdd.Image = (System.Drawing.Image)resources.GetObject("btnLineAdd.Image");
            btnLineAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnLineAdd.Name = "btnLineAdd";
            btnLineAdd.Size = new System.Drawing.Size(61, 24);
            btnLineAdd.Text = "Add";
            btnLineAdd.Click += btnLineAdd_Click;
            // 
            // btnLineDelete
            // 
            btnLineDelete.Image = (System.Drawing.Image)resources.GetObject("btnLineDelete.Image");
            btnLineDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnLineDelete.Name = "btnLineDelete";
            btnLineDelete.Size = new System.Drawing.Size(77, 24);
            btnLineDelete.Text = "Delete";
            btnLineDelete.Click += btnLineDelete_Click;
            // 
            // btnLineClear
            // 
            btnLineClear.Image = (System.Drawing.Image)resources.GetObject("btnLineClear.Image");
            btnLineClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnLineClear.Name = "btnLineClear";
            btnLineClear.Size = new System.Drawing.Size(67, 24);
            btnLineClear.Text = "Clear";
            btnLineClear.Click += btnLineClear_Click;
            // 
            // tabPageWalls
            // 
            tabPageWalls.Controls.Add(gridWalls);
            tabPageWalls.Controls.Add(toolStrip3);
            tabPageWalls.Name = "tabPageWalls";
            tabPageWalls.Padding = new System.Windows.Forms.Padding(5);
            tabPageWalls.Size = new System.Drawing.Size(1098, 562);
            tabPageWalls.Text = "Linear Structures";
            // 
            // gridWalls
            // 
            gridWalls.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // gridWalls.EmbeddedNavigator
            // 
            gridWalls.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            gridWalls.Location = new System.Drawing.Point(5, 32);
            gridWalls.MainView = gridViewWalls;
            gridWalls.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            gridWalls.Name = "gridWalls";
            gridWalls.Size = new System.Drawing.Size(1088, 525);
            gridWalls.TabIndex = 34;
            gridWalls.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridViewWalls });
            // 
            // gridViewWalls
            // 
            gridViewWalls.DetailHeight = 431;
            gridViewWalls.GridControl = gridWalls;
            gridViewWalls.Name = "gridViewWalls";
            gridViewWalls.OptionsEditForm.PopupEditFormWidth = 914;
            gridViewWalls.CellValueChanged += gridView_CellValueChanged;
            // 
            // toolStrip3
            // 
            toolStrip3.ImageScalingSize = new System.Drawing.Size(20, 20);
            toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { btnWallSetLayer, toolStripSeparator9, btnImportWallLines, btnWallAdd, btWallDelete, btnWallClear, toolStripSeparator10, btnWallProperties });
            toolStrip3.Location = new System.Drawing.Point(5, 5);
            toolStrip3.Name = "toolStrip3";
            toolStrip3.Size = new System.Drawing.Size(1088, 27);
            toolStrip3.TabIndex = 36;
            toolStrip3.Text = "toolStrip3";
            // 
            // btnWallSetLayer
            // 
            btnWallSetLayer.Image = (System.Drawing.Image)resources.GetObject("btnWallSetLayer.Image");
            btnWallSetLayer.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnWallSetLayer.Name = "btnWallSetLayer";
            btnWallSetLayer.Size = new System.Drawing.Size(156, 24);
            btnWallSetLayer.Text = "Set Structure Layer";
            btnWallSetLayer.Click += btnWallSetLayer_Click;
            // 
            // toolStripSeparator9
            // 
            toolStripSeparator9.Name = "toolStripSeparator9";
            toolStripSeparator9.Size = new System.Drawing.Size(6, 27);
            // 
            // btnImportWallLines
            // 
            btnImportWallLines.Image = (System.Drawing.Image)resources.GetObject("btnImportWallLines.Image");
            btnImportWallLines.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnImportWallLines.Name = "btnImportWallLines";
            btnImportWallLines.Size = new System.Drawing.Size(78, 24);
            btnImportWallLines.Text = "Import";
            btnImportWallLines.ToolTipText = "Import linear structures from GIS";
            btnImportWallLines.Click += btnImportWallLines_Click;
            // 
            // btnWallAdd
            // 
            btnWallAdd.Image = (System.Drawing.Image)resources.GetObject("btnWallAdd.Image");
            btnWallAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnWallAdd.Name = "btnWallAdd";
            btnWallAdd.Size = new System.Drawing.Size(61, 24);
            btnWallAdd.Text = "Add";
            btnWallAdd.Click += btnWallAdd_Click;
            // 
            // btWallDelete
            // 
            btWallDelete.Image = (System.Drawing.Image)resources.GetObject("btWallDelete.Image");
            btWallDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            btWallDelete.Name = "btWallDelete";
            btWallDelete.Size = new System.Drawing.Size(77, 24);
            btWallDelete.Text = "Delete";
            btWallDelete.Click += btnWallDelete_Click;
            // 
            // btnWallClear
            // 
            btnWallClear.Image = (System.Drawing.Image)resources.GetObject("btnWallClear.Image");
            btnWallClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnWallClear.Name = "btnWallClear";
            btnWallClear.Size = new System.Drawing.Size(67, 24);
            btnWallClear.Text = "Clear";
            btnWallClear.Click += btnWallClear_Click;
            // 
            // tabPageBoundaryLines
            // 
            tabPageBoundaryLines.Controls.Add(gridBoundaryLine);
            tabPageBoundaryLines.Controls.Add(toolBoundaryLine);
            tabPageBoundaryLines.Name = "tabPageBoundaryLines";
            tabPageBoundaryLines.Padding = new System.Windows.Forms.Padding(5);
            tabPageBoundaryLines.Size = new System.Drawing.Size(1098, 562);
            tabPageBoundaryLines.Text = "Boundary Lines";
            // 
            // gridBoundaryLine
            // 
            gridBoundaryLine.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // gridBoundaryLine.EmbeddedNavigator
            // 
            gridBoundaryLine.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            gridBoundaryLine.Location = new System.Drawing.Point(5, 32);
            gridBoundaryLine.MainView = gridViewBoundaryLine;
            gridBoundaryLine.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            gridBoundaryLine.Name = "gridBoundaryLine";
            gridBoundaryLine.Size = new System.Drawing.Size(1088, 525);
            gridBoundaryLine.TabIndex = 37;
            gridBoundaryLine.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridViewBoundaryLine });
            // 
            // gridViewBoundaryLine
            // 
            gridViewBoundaryLine.DetailHeight = 431;
            gridViewBoundaryLine.GridControl = gridBoundaryLine;
            gridViewBoundaryLine.Name = "gridViewBoundaryLine";
            gridViewBoundaryLine.OptionsEditForm.PopupEditFormWidth = 914;
            gridViewBoundaryLine.CellValueChanged += gridView_CellValueChanged;
            // 
            // toolBoundaryLine
            // 
            toolBoundaryLine.ImageScalingSize = new System.Drawing.Size(20, 20);
            toolBoundaryLine.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { btnSetBoundaryLayer, toolStripSeparator7, btnImportBoundaryLine, btnCreateBoundaryLine, btnBoundaryLineDelete, btnBoundaryLineClear, toolStripSeparator5, btnBoundaryLineBulkEditing });
            toolBoundaryLine.Location = new System.Drawing.Point(5, 5);
            toolBoundaryLine.Name = "toolBoundaryLine";
            toolBoundaryLine.Size = new System.Drawing.Size(1088, 27);
            toolBoundaryLine.TabIndex = 38;
            toolBoundaryLine.Text = "toolStrip5";
            // 
            // btnSetBoundaryLayer
            // 
            btnSetBoundaryLayer.Image = (System.Drawing.Image)resources.GetObject("btnSetBoundaryLayer.Image");
            btnSetBoundaryLayer.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnSetBoundaryLayer.Name = "btnSetBoundaryLayer";
            btnSetBoundaryLayer.Size = new System.Drawing.Size(160, 24);
            btnSetBoundaryLayer.Text = "Set Boundary Layer";
            btnSetBoundaryLayer.Click += btnSetBoundaryLayer_Click;
            // 
            // toolStripSeparator7
            // 
            toolStripSeparator7.Name = "toolStripSeparator7";
            toolStripSeparator7.Size = new System.Drawing.Size(6, 27);
            // 
            // btnImportBoundaryLine
            // 
            btnImportBoundaryLine.Image = (System.Drawing.Image)resources.GetObject("btnImportBoundaryLine.Image");
            btnImportBoundaryLine.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnImportBoundaryLine.Name = "btnImportBoundaryLine";
            btnImportBoundaryLine.Size = new System.Drawing.Size(78, 24);
            btnImportBoundaryLine.Text = "Import";
            btnImportBoundaryLine.Click += btnImportBoundaryLine_Click;
            // 
            // btnCreateBoundaryLine
            // 
            btnCreateBoundaryLine.Image = (System.Drawing.Image)resources.GetObject("btnCreateBoundaryLine.Image");
            btnCreateBoundaryLine.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnCreateBoundaryLine.Name = "btnCreateBoundaryLine";
            btnCreateBoundaryLine.Size = new System.Drawing.Size(142, 24);
            btnCreateBoundaryLine.Text = "Snap to 2D Area";
            btnCreateBoundaryLine.ToolTipText = "Create a boundary line by digitizing a polygon snapped to a 2D Area.";
            btnCreateBoundaryLine.Click += btnCreateBoundaryLine_Click;
            // 
            // btnBoundaryLineDelete
            // 
            btnBoundaryLineDelete.Image = (System.Drawing.Image)resources.GetObject("btnBoundaryLineDelete.Image");
            btnBoundaryLineDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnBoundaryLineDelete.Name = "btnBoundaryLineDelete";
            btnBoundaryLineDelete.Size = new System.Drawing.Size(77, 24);
            btnBoundaryLineDelete.Text = "Delete";
            btnBoundaryLineDelete.Click += btnBoundaryLineDelete_Click;
            // 
            // btnBoundaryLineClear
            // 
            btnBoundaryLineClear.Image = (System.Drawing.Image)resources.GetObject("btnBoundaryLineClear.Image");
            btnBoundaryLineClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnBoundaryLineClear.Name = "btnBoundaryLineClear";
            btnBoundaryLineClear.Size = new System.Drawing.Size(67, 24);
            btnBoundaryLineClear.Text = "Clear";
            btnBoundaryLineClear.Click += btnBoundaryLineClear_Click;
            // 
            // toolStripSeparator5
            // 
            toolStripSeparator5.Name = "toolStripSeparator5";
            toolStripSeparator5.Size = new System.Drawing.Size(6, 27);
            // 
            // btnBoundaryLineBulkEditing
            // 
            btnBoundaryLineBulkEditing.Image = (System.Drawing.Image)resources.GetObject("btnBoundaryLineBulkEditing.Image");
            btnBoundaryLineBulkEditing.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnBoundaryLineBulkEditing.Name = "btnBoundaryLineBulkEditing";
            btnBoundaryLineBulkEditing.Size = new System.Drawing.Size(112, 24);
            btnBoundaryLineBulkEditing.Text = "Bulk Editing";
            btnBoundaryLineBulkEditing.Click += btnBoundaryLineBulkEditing_Click;
            // 
            // tabPagePointSources
            // 
            tabPagePointSources.Controls.Add(gridPointSource);
            tabPagePointSources.Controls.Add(toolStrip5);
            tabPagePointSources.Name = "tabPagePointSources";
            tabPagePointSources.Padding = new System.Windows.Forms.Padding(3);
            tabPagePointSources.Size = new System.Drawing.Size(1098, 562);
            tabPagePointSources.Text = "Point Sources";
            // 
            // gridPointSource
            // 
            gridPointSource.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // gridPointSource.EmbeddedNavigator
            // 
            gridPointSource.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            gridPointSource.Location = new System.Drawing.Point(3, 30);
            gridPointSource.MainView = gridViewPointSource;
            gridPointSource.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            gridPointSource.Name = "gridPointSource";
            gridPointSource.Size = new System.Drawing.Size(1092, 529);
            gridPointSource.TabIndex = 39;
            gridPointSource.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridViewPointSource });
            // 
            // gridViewPointSource
            // 
            gridViewPointSource.DetailHeight = 431;
            gridViewPointSource.GridControl = gridPointSource;
            gridViewPointSource.Name = "gridViewPointSource";
            gridViewPointSource.OptionsEditForm.PopupEditFormWidth = 914;
            gridViewPointSource.CellValueChanged += gridView_CellValueChanged;
            // 
            // toolStrip5
            // 
            toolStrip5.ImageScalingSize = new System.Drawing.Size(20, 20);
            toolStrip5.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { btnSetPointSourceLayer, toolStripSeparator8, btnImportPointSource, btnCreatePointSource, btnDeleteSourcePoint, btnClearPointSource, btnSourcePointBulkEditing });
            toolStrip5.Location = new System.Drawing.Point(3, 3);
            toolStrip5.Name = "toolStrip5";
            toolStrip5.Size = new System.Drawing.Size(1092, 27);
            toolStrip5.TabIndex = 40;
            toolStrip5.Text = "toolStrip5";
            // 
            // btnSetPointSourceLayer
            // 
            btnSetPointSourceLayer.Image = (System.Drawing.Image)resources.GetObject("btnSetPointSourceLayer.Image");
            btnSetPointSourceLayer.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnSetPointSourceLayer.Name = "btnSetPointSourceLayer";
            btnSetPointSourceLayer.Size = new System.Drawing.Size(179, 24);
            btnSetPointSourceLayer.Text = "Set Point Source Layer";
            btnSetPointSourceLayer.Click += btnSetPointSourceLayer_Click;
            // 
            // toolStripSeparator8
            // 
            toolStripSeparator8.Name = "toolStripSeparator8";
            toolStripSeparator8.Size = new System.Drawing.Size(6, 27);
            // 
            // btnImportPointSource
            // 
            btnImportPointSource.Image = (System.Drawing.Image)resources.GetObject("btnImportPointSource.Image");
            btnImportPointSource.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnImportPointSource.Name = "btnImportPointSource";
            btnImportPointSource.Size = new System.Drawing.Size(78, 24);
            btnImportPointSource.Text = "Import";
            btnImportPointSource.ToolTipText = "Import point sources from the layer";
            btnImportPointSource.Click += btnImportPointSource_Click;
            // 
            // btnCreatePointSource
            // 
            btnCreatePointSource.Image = (System.Drawing.Image)resources.GetObject("btnCreatePointSource.Image");
            btnCreatePointSource.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnCreatePointSource.Name = "btnCreatePointSource";
            btnCreatePointSource.Size = new System.Drawing.Size(76, 24);
            btnCreatePointSource.Text = "Create";
            btnCreatePointSource.ToolTipText = "Create a point source by clicking on the map.";
            btnCreatePointSource.Click += btnCreatePointSource_Click;
            // 
            // btnDeleteSourcePoint
            // 
            btnDeleteSourcePoint.Image = (System.Drawing.Image)resources.GetObject("btnDeleteSourcePoint.Image");
            btnDeleteSourcePoint.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnDeleteSourcePoint.Name = "btnDeleteSourcePoint";
            btnDeleteSourcePoint.Size = new System.Drawing.Size(77, 24);
            btnDeleteSourcePoint.Text = "Delete";
            btnDeleteSourcePoint.ToolTipText = "Delete a source point";
            btnDeleteSourcePoint.Click += btnDeleteSourcePoint_Click;
            // 
            // btnClearPointSource
            // 
            btnClearPointSource.Image = (System.Drawing.Image)resources.GetObject("btnClearPointSource.Image");
            btnClearPointSource.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnClearPointSource.Name = "btnClearPointSource";
            btnClearPointSource.Size = new System.Drawing.Size(67, 24);
            btnClearPointSource.Text = "Clear";
            btnClearPointSource.ToolTipText = "Delete all point sources";
            btnClearPointSource.Click += btnClearPointSource_Click;
            // 
            // btnSourcePointBulkEditing
            // 
            btnSourcePointBulkEditing.Image = (System.Drawing.Image)resources.GetObject("btnSourcePointBulkEditing.Image");
            btnSourcePointBulkEditing.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnSourcePointBulkEditing.Name = "btnSourcePointBulkEditing";
            btnSourcePointBulkEditing.Size = new System.Drawing.Size(112, 24);
            btnSourcePointBulkEditing.Text = "Bulk Editing";
            btnSourcePointBulkEditing.Click += btnSourcePointBulkEditing_Click;
            // 
            // toolStripSeparator10
            // 
            toolStripSeparator10.Name = "toolStripSeparator10";
            toolStripSeparator10.Size = new System.Drawing.Size(6, 27);
            // 
            // btnWallProperties
            // 
            btnWallProperties.Image = (System.Drawing.Image)resources.GetObject("btnWallProperties.Image");
            btnWallProperties.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnWallProperties.Name = "btnWallProperties";
            btnWallProperties.Size = new System.Drawing.Size(163, 24);
            btnWallProperties.Text = "Structure Properties";
            btnWallProperties.ToolTipText = "Edit linear structure properties";
            btnWallProperties.Click += btnWallProperties_Click;
            // 
            // frmEdit2DModel
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1120, 641);
            Controls.Add(panel1);
            Controls.Add(toolStrip7);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Name = "frmEdit2DModel";
            Padding = new System.Windows.Forms.Padding(10, 5, 10, 11);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "2D Modeling";
            FormClosing += frmEdit2DModel_FormClosing;
            toolStrip7.ResumeLayout(false);
            toolStrip7.PerformLayout();
            panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)tabControl1).EndInit();
            tabControl1.ResumeLayout(false);
            tabPageOptions.ResumeLayout(false);
            tabPageVoids.ResumeLayout(false);
            tabPageVoids.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)gridVoids).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridViewVoids).EndInit();
            toolStrip4.ResumeLayout(false);
            toolStrip4.PerformLayout();
            tabPageMeshAreas.ResumeLayout(false);
            tabPageMeshAreas.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)gridMeshAreas).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridViewMeshAreas).EndInit();
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            tabPageBreakLines.ResumeLayout(false);
            tabPageBreakLines.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)gridBreakLines).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridViewBreakLines).EndInit();
            toolStrip2.ResumeLayout(false);
            toolStrip2.PerformLayout();
            tabPageWalls.ResumeLayout(false);
            tabPageWalls.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)gridWalls).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridViewWalls).EndInit();
            toolStrip3.ResumeLayout(false);
            toolStrip3.PerformLayout();
            tabPageBoundaryLines.ResumeLayout(false);
            tabPageBoundaryLines.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)gridBoundaryLine).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridViewBoundaryLine).EndInit();
            toolBoundaryLine.ResumeLayout(false);
            toolBoundaryLine.PerformLayout();
            tabPagePointSources.ResumeLayout(false);
            tabPagePointSources.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)gridPointSource).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridViewPointSource).EndInit();
            toolStrip5.ResumeLayout(false);
            toolStrip5.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion
    }
}
