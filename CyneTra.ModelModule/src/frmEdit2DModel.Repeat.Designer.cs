using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Provides control for editing 2D Model and displaying/navigating 2D modeling output.
    /// </summary>
    public partial class frmEdit2DModel : Form
    {
        /// <summary>
        /// Defines the user interface of the editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmEdit2DModel));
            this.toolStrip7 = new System.Windows.Forms.ToolStrip();
            this.btnDefine2DArea = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuPickSubcatchment = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuPickPolygon = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuSimplify2DArea = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuRedraw2DArea = new System.Windows.Forms.ToolStripMenuItem();
            this.btnCreateMesh = new System.Windows.Forms.ToolStripButton();
            this.btnRun = new System.Windows.Forms.ToolStripButton();
            this.btnStatusReport = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAutoBackword = new System.Windows.Forms.ToolStripButton();
            this.btnBackword = new System.Windows.Forms.ToolStripButton();
            this.cmbTime = new System.Windows.Forms.ToolStripComboBox();
            this.btnForward = new System.Windows.Forms.ToolStripButton();
            this.btnAutoForward = new System.Windows.Forms.ToolStripButton();
            this.btnStop = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.brnWorstCase = new System.Windows.Forms.ToolStripButton();
            this.btnResetMap = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuRedrawMesh = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuExportResults = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tabControl1 = new DevExpress.XtraTab.XtraTabControl();
            this.tabPageOptions = new DevExpress.XtraTab.XtraTabPage();
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.tabPageVoids = new DevExpress.XtraTab.XtraTabPage();
            this.gridVoids = new DevExpress.XtraGrid.GridControl();
            this.gridViewVoids = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip4 = new System.Windows.Forms.ToolStrip();
            this.btnVoidAdd = new System.Windows.Forms.ToolStripButton();
            this.btnVoidDelete = new System.Windows.Forms.ToolStripButton();
            this.btnVoidClear = new System.Windows.Forms.ToolStripButton();
            this.tabPageMeshAreas = new DevExpress.XtraTab.XtraTabPage();
            this.gridMeshAreas = new DevExpress.XtraGrid.GridControl();
            this.gridViewMeshAreas = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnMeshAdd = new System.Windows.Forms.ToolStripButton();
            this.btnMeshDelete = new System.Windows.Forms.ToolStripButton();
            this.btnMeshClear = new System.Windows.Forms.ToolStripButton();
            this.btnMeshBulkEditing = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnInfiltration = new System.Windows.Forms.ToolStripButton();
            this.tabPageBreakLines = new DevExpress.XtraTab.XtraTabPage();
            this.gridBreakLines = new DevExpress.XtraGrid.GridControl();
            this.gridViewBreakLines = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.btnLineAdd = new System.Windows.Forms.ToolStripButton();
            this.btnLineDelete = new System.Windows.Forms.ToolStripButton();
            this.btnLineClear = new System.Windows.Forms.ToolStripButton();
            this.tabPageWalls = new DevExpress.XtraTab.XtraTabPage();
            this.gridWalls = new DevExpress.XtraGrid.GridControl();
            this.gridViewWalls = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip3 = new System.Windows.Forms.ToolStrip();
            this.btnWallSetLayer = new System.Windows.Forms.ToolStripButton();
            this.btnWallAdd = new System.Windows.Forms.ToolStripButton();
            this.btWallDelete = new System.Windows.Forms.ToolStripButton();
            this.btnWallClear = new System.Windows.Forms.ToolStripButton();
            this.tabPageBoundaryLines = new DevExpress.XtraTab.XtraTabPage();
            this.gridBoundaryLine = new DevExpress.XtraGrid.GridControl();
            this.gridViewBoundaryLine = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolBoundaryLine = new System.Windows.Forms.ToolStrip();
            this.btnSetBoundaryLayer = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            this.btnImportBoundaryLine = new System.Windows.Forms.ToolStripButton();
            this.btnCreateBoundaryLine = new System.Windows.Forms.ToolStripButton();
            this.btnBoundaryLineDelete = new System.Windows.Forms.ToolStripButton();
            this.btnBoundaryLineClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            this.btnBoundaryLineBulkEditing = new System.Windows.Forms.ToolStripButton();
            this.tabPagePointSources = new DevExpress.XtraTab.XtraTabPage();
            this.gridPointSource = new DevExpress.XtraGrid.GridControl();
            this.gridViewPointSource = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip5 = new System.Windows.Forms.ToolStrip();
            this.btnSetPointSourceLayer = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            this.btnImportPointSource = new System.Windows.Forms.ToolStripButton();
            this.btnCreatePointSource = new System.Windows.Forms.ToolStripButton();
            this.btnDeleteSourcePoint = new System.Windows.Forms.ToolStripButton();
            this.btnClearPointSource = new System.Windows.Forms.ToolStripButton();
            this.btnSourcePointBulkEditing = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.btnImportWallLines = new System.Windows.Forms.ToolStripButton();
            this.toolStrip7.SuspendLayout();
            this.panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tabControl1)).BeginInit();
            this.tabControl1.SuspendLayout();
            this.tabPageOptions.SuspendLayout();
            this.tabPageVoids.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridVoids)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewVoids)).BeginInit();
            this.toolStrip4.SuspendLayout();
            this.tabPageMeshAreas.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridMeshAreas)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewMeshAreas)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.tabPageBreakLines.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridBreakLines)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewBreakLines)).BeginInit();
            this.toolStrip2.SuspendLayout();
            this.tabPageWalls.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridWalls)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewWalls)).BeginInit();
            this.toolStrip3.SuspendLayout();
            this.tabPageBoundaryLines.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridBoundaryLine)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewBoundaryLine)).BeginInit();
            this.toolBoundaryLine.SuspendLayout();
            this.tabPagePointSources.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridPointSource)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewPointSource)).BeginInit();
            this.toolStrip5.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip7
            // 
            this.toolStrip7.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip7.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnDefine2DArea,
            this.btnCreateMesh,
            this.btnRun,
            this.btnStatusReport,
            this.toolStripSeparator6,
            this.btnAutoBackword,
            this.btnBackword,
            this.cmbTime,
            this.btnForward,
            this.btnAutoForward,
            this.btnStop,
            this.toolStripSeparator1,
            this.brnWorstCase,
            this.btnResetMap,
            this.toolStripSeparator2,
            this.btnOptions});
            this.toolStrip7.Location = new System.Drawing.Point(10, 5);
            this.toolStrip7.Name = "toolStrip7";
            this.toolStrip7.Size = new System.Drawing.Size(1100, 28);
            this.toolStrip7.TabIndex = 34;
            this.toolStrip7.Text = "toolStrip7";
            this.toolStrip7.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip7_ItemClicked);
            //
            // btnDefine2DArea
            //
            this.btnDefine2DArea.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuPickSubcatchment,
            this.mnuPickPolygon,
            this.toolStripSeparator4,
            this.mnuSimplify2DArea,
            this.mnuRedraw2DArea});
            this.btnDefine2DArea.Image = ((System.Drawing.Image)(resources.GetObject("btnDefine2DArea.Image")));
            this.btnDefine2DArea.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDefine2DArea.Name = "btnDefine2DArea";
            this.btnDefine2DArea.Size = new System.Drawing.Size(102, 25);
            this.btnDefine2DArea.Text = "2D Area";
            this.btnDefine2DArea.ToolTipText = "Define 2D Area";
            this.btnDefine2DArea.ButtonClick += new System.EventHandler(this.btnDefine2DArea_Click);
            //
            // mnuPickSubcatchment
            //
            this.mnuPickSubcatchment.Image = ((System.Drawing.Image)(resources.GetObject("mnuPickSubcatchment.Image")));
            this.mnuPickSubcatchment.Name = "mnuPickSubcatchment";
            this.mnuPickSubcatchment.Size = new System.Drawing.Size(320, 26);
            this.mnuPickSubcatchment.Text = "Pick a Subcatchment as 2D Area";
            this.mnuPickSubcatchment.Click += new System.EventHandler(this.mnuPickSubcatchment_Click);
            //
            // mnuPickPolygon
            //
            this.mnuPickPolygon.Image = ((System.Drawing.Image)(resources.GetObject("mnuPickPolygon.Image")));
            this.mnuPickPolygon.Name = "mnuPickPolygon";
            this.mnuPickPolygon.Size = new System.Drawing.Size(320, 26);
            this.mnuPickPolygon.Text = "Pick a Polygon from 2D Area Layer";
            this.mnuPickPolygon.Click += new System.EventHandler(this.mnuPickPolygon_Click);
            //
            // toolStripSeparator4
            //
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(317, 6);
            //
            // mnuSimplify2DArea
            //
            this.mnuSimplify2DArea.Name = "mnuSimplify2DArea";
            this.mnuSimplify2DArea.Size = new System.Drawing.Size(320, 26);
            this.mnuSimplify2DArea.Text = "Simplify 2D Area ...";
            this.mnuSimplify2DArea.Click += new System.EventHandler(this.mnuSimplify2DArea_Click);
            //
            // mnuRedraw2DArea
            //
            this.mnuRedraw2DArea.Name = "mnuRedraw2DArea";
            this.mnuRedraw2DArea.Size = new System.Drawing.Size(320, 26);
            this.mnuRedraw2DArea.Text = "Redraw 2D Area";
            this.mnuRedraw2DArea.Click += new System.EventHandler(this.mnuRedraw2DArea_Click);
            //
            // btnCreateMesh
            //
            this.btnCreateMesh.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnCreateMesh.Image = ((System.Drawing.Image)(resources.GetObject("btnCreateMesh.Image")));
            this.btnCreateMesh.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCreateMesh.Name = "btnCreateMesh";
            this.btnCreateMesh.Size = new System.Drawing.Size(29, 25);
            this.btnCreateMesh.Text = "Create Mesh";
            this.btnCreateMesh.Click += new System.EventHandler(this.btnCreateMesh_Click);
            //
            // btnRun
            //
            this.btnRun.Image = ((System.Drawing.Image)(resources.GetObject("btnRun.Image")));
            this.btnRun.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(58, 25);
            this.btnRun.Text = "Run";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            //
            // btnStatusReport
            //
            this.btnStatusReport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnStatusReport.Image = ((System.Drawing.Image)(resources.GetObject("btnStatusReport.Image")));
            this.btnStatusReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnStatusReport.Name = "btnStatusReport";
            this.btnStatusReport.Size = new System.Drawing.Size(29, 25);
            this.btnStatusReport.Text = "Status Report";
            this.btnStatusReport.Click += new System.EventHandler(this.btnStatusReport_Click);
            //
            // toolStripSeparator6
            //
            this.toolStripSeparator6.Name = "toolStripSeparator6";
            this.toolStripSeparator6.Size = new System.Drawing.Size(6, 28);
            //
            // btnAutoBackword
            //
            this.btnAutoBackword.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAutoBackword.Image = ((System.Drawing.Image)(resources.GetObject("btnAutoBackword.Image")));
            this.btnAutoBackword.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAutoBackword.Name = "btnAutoBackword";
            this.btnAutoBackword.Size = new System.Drawing.Size(29, 25);
            this.btnAutoBackword.Text = "Auto Backword";
            this.btnAutoBackword.Click += new System.EventHandler(this.btnAutoBackword_Click);
            //
            // btnBackword
            //
            this.btnBackword.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnBackword.Image = ((System.Drawing.Image)(resources.GetObject("btnBackword.Image")));
            this.btnBackword.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnBackword.Name = "btnBackword";
            this.btnBackword.Size = new System.Drawing.Size(29, 25);
            this.btnBackword.Text = "Backword";
            this.btnBackword.Click += new System.EventHandler(this.btnBackword_Click);
            //
            // cmbTime
            //
            this.cmbTime.Name = "cmbTime";
            this.cmbTime.Size = new System.Drawing.Size(180, 28);
            this.cmbTime.SelectedIndexChanged += new System.EventHandler(this.cmbTime_SelectedIndexChanged);
            //
            // btnForward
            //
            this.btnForward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnForward.Image = ((System.Drawing.Image)(resources.GetObject("btnForward.Image")));
            this.btnForward.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnForward.Name = "btnForward";
            this.btnForward.Size = new System.Drawing.Size(29, 25);
            this.btnForward.Text = "Forward";
            this.btnForward.Click += new System.EventHandler(this.btnForward_Click);
            //
            // btnAutoForward
            //
            this.btnAutoForward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAutoForward.Image = ((System.Drawing.Image)(resources.GetObject("btnAutoForward.Image")));
            this.btnAutoForward.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAutoForward.Name = "btnAutoForward";
            this.btnAutoForward.Size = new System.Drawing.Size(29, 25);
            this.btnAutoForward.Text = "Auto Forward";
            this.btnAutoForward.Click += new System.EventHandler(this.btnAutoForward_Click);
            //
            // btnStop
            //
            this.btnStop.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnStop.Image = ((System.Drawing.Image)(resources.GetObject("btnStop.Image")));
            this.btnStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(29, 25);
            this.btnStop.Text = "Stop";
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            //
            // toolStripSeparator1
            //
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 28);
            //
            // brnWorstCase
            //
            this.brnWorstCase.Image = ((System.Drawing.Image)(resources.GetObject("brnWorstCase.Image")));
            this.brnWorstCase.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.brnWorstCase.Name = "brnWorstCase";
            this.brnWorstCase.Size = new System.Drawing.Size(106, 25);
            this.brnWorstCase.Text = "Worst Case";
            this.brnWorstCase.Click += new System.EventHandler(this.brnWorstCase_Click);
            //
            // btnResetMap
            //
            this.btnResetMap.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuRedrawMesh,
            this.mnuExportResults});
            this.btnResetMap.Image = ((System.Drawing.Image)(resources.GetObject("btnResetMap.Image")));
            this.btnResetMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnResetMap.Name = "btnResetMap";
            this.btnResetMap.Size = new System.Drawing.Size(118, 25);
            this.btnResetMap.Text = "Reset Map";
            this.btnResetMap.ButtonClick += new System.EventHandler(this.btnResetMap_Click);
            //
            // mnuRedrawMesh
            //
            this.mnuRedrawMesh.Name = "mnuRedrawMesh";
            this.mnuRedrawMesh.Size = new System.Drawing.Size(234, 26);
            this.mnuRedrawMesh.Text = "Redraw Mesh";
            this.mnuRedrawMesh.Click += new System.EventHandler(this.mnuRedrawMesh_Click);
            //
            // mnuExportResults
            //
            this.mnuExportResults.Name = "mnuExportResults";
            this.mnuExportResults.Size = new System.Drawing.Size(234, 26);
            this.mnuExportResults.Text = "Export All Time Steps";
            this.mnuExportResults.Visible = false;
            this.mnuExportResults.Click += new System.EventHandler(this.mnuExportResults_Click);
            //
            // toolStripSeparator2
            //
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 28);
            //
            // btnOptions
            //
            this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
            this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(79, 25);
            this.btnOptions.Text = "Option";
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            //
            // panel1
            //
            this.panel1.Controls.Add(this.tabControl1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(10, 33);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(0, 5, 0, 0);
            this.panel1.Size = new System.Drawing.Size(1100, 597);
            this.panel1.TabIndex = 36;
            //
            // tabControl1
            //
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 5);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.Padding = new System.Windows.Forms.Padding(5);
            this.tabControl1.SelectedTabPage = this.tabPageOptions;
            this.tabControl1.Size = new System.Drawing.Size(1100, 592);
            this.tabControl1.TabIndex = 2;
            this.tabControl1.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabPageOptions,
            this.tabPageVoids,
            this.tabPageMeshAreas,
            this.tabPageBreakLines,
            this.tabPageWalls,
            this.tabPageBoundaryLines,
            this.tabPagePointSources});
            //
            // tabPageOptions
            //
            this.tabPageOptions.Controls.Add(this.propertyGrid1);
            this.tabPageOptions.Name = "tabPageOptions";
            this.tabPageOptions.Size = new System.Drawing.Size(1098, 562);
            this.tabPageOptions.Text = "2D Area";
            //
            // propertyGrid1
            //
            this.propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.propertyGrid1.Location = new System.Drawing.Point(0, 0);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new System.Drawing.Size(1098, 562);
            this.propertyGrid1.TabIndex = 1;
            this.propertyGrid1.PropertyValueChanged += new System.Windows.Forms.PropertyValueChangedEventHandler(this.propertyGrid1_PropertyValueChanged);
            //
            // tabPageVoids
            //
            this.tabPageVoids.Controls.Add(this.gridVoids);
            this.tabPageVoids.Controls.Add(this.toolStrip4);
            this.tabPageVoids.Name = "tabPageVoids";
            this.tabPageVoids.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageVoids.Size = new System.Drawing.Size(1098, 562);
            this.tabPageVoids.Text = "Voids";
            //
            // gridVoids
            //
            this.gridVoids.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridVoids.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.gridVoids.Location = new System.Drawing.Point(5, 32);
            this.gridVoids.MainView = this.gridViewVoids;
            this.gridVoids.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.gridVoids.Name = "gridVoids";
            this.gridVoids.Size = new System.Drawing.Size(1088, 525);
            this.gridVoids.TabIndex = 34;
            this.gridVoids.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewVoids});
            //
            // gridViewVoids
            //
            this.gridViewVoids.DetailHeight = 431;
            this.gridViewVoids.GridControl = this.gridVoids;
            this.gridViewVoids.Name = "gridViewVoids";
            this.gridViewVoids.OptionsEditForm.PopupEditFormWidth = 914;
            this.gridViewVoids.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridView_CellValueChanged);
            //
            // toolStrip4
            //
            this.toolStrip4.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip4.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnVoidAdd,
            this.btnVoidDelete,
            this.btnVoidClear});
            this.toolStrip4.Location = new System.Drawing.Point(5, 5);
            this.toolStrip4.Name = "toolStrip4";
            this.toolStrip4.Size = new System.Drawing.Size(1088, 27);
            this.toolStrip4.TabIndex = 35;
            this.toolStrip4.Text = "toolStrip4";
            //
            // btnVoidAdd
            //
            this.btnVoidAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnVoidAdd.Image")));
            this.btnVoidAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnVoidAdd.Name = "btnVoidAdd";
            this.btnVoidAdd.Size = new System.Drawing.Size(61, 24);
            this.btnVoidAdd.Text = "Add";
            this.btnVoidAdd.Click += new System.EventHandler(this.btnVoidAdd_Click);
            //
            // btnVoidDelete
            //
            this.btnVoidDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnVoidDelete.Image")));
            this.btnVoidDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnVoidDelete.Name = "btnVoidDelete";
            this.btnVoidDelete.Size = new System.Drawing.Size(77, 24);
            this.btnVoidDelete.Text = "Delete";
            this.btnVoidDelete.Click += new System.EventHandler(this.btnVoidDelete_Click);
            //
            // btnVoidClear
            //
            this.btnVoidClear.Image = ((System.Drawing.Image)(resources.GetObject("btnVoidClear.Image")));
            this.btnVoidClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnVoidClear.Name = "btnVoidClear";
            this.btnVoidClear.Size = new System.Drawing.Size(67, 24);
            this.btnVoidClear.Text = "Clear";
            this.btnVoidClear.Click += new System.EventHandler(this.btnVoidClear_Click);
            //
            // tabPageMeshAreas
            //
            this.tabPageMeshAreas.Controls.Add(this.gridMeshAreas);
            this.tabPageMeshAreas.Controls.Add(this.toolStrip1);
            this.tabPageMeshAreas.Name = "tabPageMeshAreas";
            this.tabPageMeshAreas.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageMeshAreas.Size = new System.Drawing.Size(1098, 562);
            this.tabPageMeshAreas.Text = "Land Uses";
            //
            // gridMeshAreas
            //
            this.gridMeshAreas.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridMeshAreas.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.gridMeshAreas.Location = new System.Drawing.Point(5, 32);
            this.gridMeshAreas.MainView = this.gridViewMeshAreas;
            this.gridMeshAreas.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.gridMeshAreas.Name = "gridMeshAreas";
            this.gridMeshAreas.Size = new System.Drawing.Size(1088, 525);
            this.gridMeshAreas.TabIndex = 34;
            this.gridMeshAreas.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewMeshAreas});
            //
            // gridViewMeshAreas
            //
            this.gridViewMeshAreas.DetailHeight = 431;
            this.gridViewMeshAreas.GridControl = this.gridMeshAreas;
            this.gridViewMeshAreas.Name = "gridViewMeshAreas";
            this.gridViewMeshAreas.OptionsEditForm.PopupEditFormWidth = 914;
            this.gridViewMeshAreas.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridView_CellValueChanged);
            //
            // toolStrip1
            //
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnMeshAdd,
            this.btnMeshDelete,
            this.btnMeshClear,
            this.btnMeshBulkEditing,
            this.toolStripSeparator3,
            this.btnInfiltration});
            this.toolStrip1.Location = new System.Drawing.Point(5, 5);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1088, 27);
            this.toolStrip1.TabIndex = 36;
            this.toolStrip1.Text = "toolStrip1";
            //
            // btnMeshAdd
            //
            this.btnMeshAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnMeshAdd.Image")));
            this.btnMeshAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMeshAdd.Name = "btnMeshAdd";
            this.btnMeshAdd.Size = new System.Drawing.Size(61, 24);
            this.btnMeshAdd.Text = "Add";
            this.btnMeshAdd.Click += new System.EventHandler(this.btnMeshAdd_Click);
            //
            // btnMeshDelete
            //
            this.btnMeshDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnMeshDelete.Image")));
            this.btnMeshDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMeshDelete.Name = "btnMeshDelete";
            this.btnMeshDelete.Size = new System.Drawing.Size(77, 24);
            this.btnMeshDelete.Text = "Delete";
            this.btnMeshDelete.Click += new System.EventHandler(this.btnMeshDelete_Click);
            //
            // btnMeshClear
            //
            this.btnMeshClear.Image = ((System.Drawing.Image)(resources.GetObject("btnMeshClear.Image")));
            this.btnMeshClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMeshClear.Name = "btnMeshClear";
            this.btnMeshClear.Size = new System.Drawing.Size(67, 24);
            this.btnMeshClear.Text = "Clear";
            this.btnMeshClear.Click += new System.EventHandler(this.btnMeshClear_Click);
            //
            // btnMeshBulkEditing
            //
            this.btnMeshBulkEditing.Image = ((System.Drawing.Image)(resources.GetObject("btnMeshBulkEditing.Image")));
            this.btnMeshBulkEditing.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMeshBulkEditing.Name = "btnMeshBulkEditing";
            this.btnMeshBulkEditing.Size = new System.Drawing.Size(112, 24);
            this.btnMeshBulkEditing.Text = "Bulk Editing";
            this.btnMeshBulkEditing.Click += new System.EventHandler(this.btnMeshBulkEditing_Click);
            //
            // toolStripSeparator3
            //
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            //
            // btnInfiltration
            //
            this.btnInfiltration.Image = ((System.Drawing.Image)(resources.GetObject("btnInfiltration.Image")));
            this.btnInfiltration.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnInfiltration.Name = "btnInfiltration";
            this.btnInfiltration.Size = new System.Drawing.Size(102, 24);
            this.btnInfiltration.Text = "Infiltration";
            this.btnInfiltration.Click += new System.EventHandler(this.btnInfiltration_Click);
            //
            // tabPageBreakLines
            //
            this.tabPageBreakLines.Controls.Add(this.gridBreakLines);
            this.tabPageBreakLines.Controls.Add(this.toolStrip2);
            this.tabPageBreakLines.Name = "tabPageBreakLines";
            this.tabPageBreakLines.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageBreakLines.Size = new System.Drawing.Size(1098, 562);
            this.tabPageBreakLines.Text = "Break Lines";
            //
            // gridBreakLines
            //
            this.gridBreakLines.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridBreakLines.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.gridBreakLines.Location = new System.Drawing.Point(5, 32);
            this.gridBreakLines.MainView = this.gridViewBreakLines;
            this.gridBreakLines.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.gridBreakLines.Name = "gridBreakLines";
            this.gridBreakLines.Size = new System.Drawing.Size(1088, 525);
            this.gridBreakLines.TabIndex = 36;
            this.gridBreakLines.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewBreakLines});
            //
            // gridViewBreakLines
            //
            this.gridViewBreakLines.DetailHeight = 431;
            this.gridViewBreakLines.GridControl = this.gridBreakLines;
            this.gridViewBreakLines.Name = "gridViewBreakLines";
            this.gridViewBreakLines.OptionsEditForm.PopupEditFormWidth = 914;
            this.gridViewBreakLines.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridView_CellValueChanged);
            //
            // toolStrip2
            //
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnLineAdd,
            this.btnLineDelete,
            this.btnLineClear});
            this.toolStrip2.Location = new System.Drawing.Point(5, 5);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(1088, 27);
            this.toolStrip2.TabIndex = 37;
            this.toolStrip2.Text = "toolStrip2";
            //
            // btnLineAdd
            //
            this.btnLineAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnLineAdd.Image")));
            this.btnLineAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnLineAdd.Name = "btnLineAdd";
            this.btnLineAdd.Size = new System.Drawing.Size(61, 24);
            this.btnLineAdd.Text = "Add";
            this.btnLineAdd.Click += new System.EventHandler(this.btnLineAdd_Click);
            //
            // btnLineDelete
            //
            this.btnLineDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnLineDelete.Image")));
            this.btnLineDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnLineDelete.Name = "btnLineDelete";
            this.btnLineDelete.Size = new System.Drawing.Size(77, 24);
            this.btnLineDelete.Text = "Delete";
            this.btnLineDelete.Click += new System.EventHandler(this.btnLineDelete_Click);
            //
            // btnLineClear
            //
            this.btnLineClear.Image = ((System.Drawing.Image)(resources.GetObject("btnLineClear.Image")));
            this.btnLineClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnLineClear.Name = "btnLineClear";
            this.btnLineClear.Size = new System.Drawing.Size(67, 24);
            this.btnLineClear.Text = "Clear";
            this.btnLineClear.Click += new System.EventHandler(this.btnLineClear_Click);
            //
            // tabPageWalls
            //
            this.tabPageWalls.Controls.Add(this.gridWalls);
            this.tabPageWalls.Controls.Add(this.toolStrip3);
            this.tabPageWalls.Name = "tabPageWalls";
            this.tabPageWalls.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageWalls.Size = new System.Drawing.Size(1098, 562);
            this.tabPageWalls.Text = "Walls";
            //
            // gridWalls
            //
            this.gridWalls.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridWalls.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.gridWalls.Location = new System.Drawing.Point(5, 32);
            this.gridWalls.MainView = this.gridViewWalls;
            this.gridWalls.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.gridWalls.Name = "gridWalls";
            this.gridWalls.Size = new System.Drawing.Size(1088, 525);
            this.gridWalls.TabIndex = 34;
            this.gridWalls.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewWalls});
            //
            // gridViewWalls
            //
            this.gridViewWalls.DetailHeight = 431;
            this.gridViewWalls.GridControl = this.gridWalls;
            this.gridViewWalls.Name = "gridViewWalls";
            this.gridViewWalls.OptionsEditForm.PopupEditFormWidth = 914;
            this.gridViewWalls.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridView_CellValueChanged);
            //
            // toolStrip3
            //
            this.toolStrip3.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnWallSetLayer,
            this.toolStripSeparator9,
            this.btnImportWallLines,
            this.btnWallAdd,
            this.btWallDelete,
            this.btnWallClear});
            this.toolStrip3.Location = new System.Drawing.Point(5, 5);
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.Size = new System.Drawing.Size(1088, 27);
            this.toolStrip3.TabIndex = 36;
            this.toolStrip3.Text = "toolStrip3";
            //
            // btnWallSetLayer
            //
            this.btnWallSetLayer.Image = ((System.Drawing.Image)(resources.GetObject("btnWallSetLayer.Image")));
            this.btnWallSetLayer.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnWallSetLayer.Name = "btnWallSetLayer";
            this.btnWallSetLayer.Size = new System.Drawing.Size(126, 24);
            this.btnWallSetLayer.Text = "Set Wall Layer";
            this.btnWallSetLayer.Click += new System.EventHandler(this.btnWallSetLayer_Click);
            //
            // btnWallAdd
            //
            this.btnWallAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnWallAdd.Image")));
            this.btnWallAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnWallAdd.Name = "btnWallAdd";
            this.btnWallAdd.Size = new System.Drawing.Size(61, 24);
            this.btnWallAdd.Text = "Add";
            this.btnWallAdd.Click += new System.EventHandler(this.btnWallAdd_Click);
            //
            // btWallDelete
            //
            this.btWallDelete.Image = ((System.Drawing.Image)(resources.GetObject("btWallDelete.Image")));
            this.btWallDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btWallDelete.Name = "btWallDelete";
            this.btWallDelete.Size = new System.Drawing.Size(77, 24);
            this.btWallDelete.Text = "Delete";
            this.btWallDelete.Click += new System.EventHandler(this.btnWallDelete_Click);
            //
            // btnWallClear
            //
            this.btnWallClear.Image = ((System.Drawing.Image)(resources.GetObject("btnWallClear.Image")));
            this.btnWallClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnWallClear.Name = "btnWallClear";
            this.btnWallClear.Size = new System.Drawing.Size(67, 24);
            this.btnWallClear.Text = "Clear";
            this.btnWallClear.Click += new System.EventHandler(this.btnWallClear_Click);
            //
            // tabPageBoundaryLines
            //
            this.tabPageBoundaryLines.Controls.Add(this.gridBoundaryLine);
            this.tabPageBoundaryLines.Controls.Add(this.toolBoundaryLine);
            this.tabPageBoundaryLines.Name = "tabPageBoundaryLines";
            this.tabPageBoundaryLines.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageBoundaryLines.Size = new System.Drawing.Size(1098, 562);
            this.tabPageBoundaryLines.Text = "Boundary Lines";
            //
            // gridBoundaryLine
            //
            this.gridBoundaryLine.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridBoundaryLine.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.gridBoundaryLine.Location = new System.Drawing.Point(5, 32);
            this.gridBoundaryLine.MainView = this.gridViewBoundaryLine;
            this.gridBoundaryLine.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.gridBoundaryLine.Name = "gridBoundaryLine";
            this.gridBoundaryLine.Size = new System.Drawing.Size(1088, 525);
            this.gridBoundaryLine.TabIndex = 37;
            this.gridBoundaryLine.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewBoundaryLine});
            //
            // gridViewBoundaryLine
            //
            this.gridViewBoundaryLine.DetailHeight = 431;
            this.gridViewBoundaryLine.GridControl = this.gridBoundaryLine;
            this.gridViewBoundaryLine.Name = "gridViewBoundaryLine";
            this.gridViewBoundaryLine.OptionsEditForm.PopupEditFormWidth = 914;
            this.gridViewBoundaryLine.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridView_CellValueChanged);
            //
            // toolBoundaryLine
            //
            this.toolBoundaryLine.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolBoundaryLine.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSetBoundaryLayer,
            this.toolStripSeparator7,
            this.btnImportBoundaryLine,
            this.btnCreateBoundaryLine,
            this.btnBoundaryLineDelete,
            this.btnBoundaryLineClear,
            this.toolStripSeparator5,
            this.btnBoundaryLineBulkEditing});
            this.toolBoundaryLine.Location = new System.Drawing.Point(5, 5);
            this.toolBoundaryLine.Name = "toolBoundaryLine";
            this.toolBoundaryLine.Size = new System.Drawing.Size(1088, 27);
            this.toolBoundaryLine.TabIndex = 38;
            this.toolBoundaryLine.Text = "toolStrip5";
            //
            // btnSetBoundaryLayer
            //
            this.btnSetBoundaryLayer.Image = ((System.Drawing.Image)(resources.GetObject("btnSetBoundaryLayer.Image")));
            this.btnSetBoundaryLayer.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSetBoundaryLayer.Name = "btnSetBoundaryLayer";
            this.btnSetBoundaryLayer.Size = new System.Drawing.Size(160, 24);
            this.btnSetBoundaryLayer.Text = "Set Boundary Layer";
            this.btnSetBoundaryLayer.Click += new System.EventHandler(this.btnSetBoundaryLayer_Click);
            //
            // toolStripSeparator7
            //
            this.toolStripSeparator7.Name = "toolStripSeparator7";
            this.toolStripSeparator7.Size = new System.Drawing.Size(6, 27);
            //
            // btnImportBoundaryLine
            //
            this.btnImportBoundaryLine.Image = ((System.Drawing.Image)(resources.GetObject("btnImportBoundaryLine.Image")));
            this.btnImportBoundaryLine.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnImportBoundaryLine.Name = "btnImportBoundaryLine";
            this.btnImportBoundaryLine.Size = new System.Drawing.Size(78, 24);
            this.btnImportBoundaryLine.Text = "Import";
            this.btnImportBoundaryLine.Click += new System.EventHandler(this.btnImportBoundaryLine_Click);
            //
            // btnCreateBoundaryLine
            //
            this.btnCreateBoundaryLine.Image = ((System.Drawing.Image)(resources.GetObject("btnCreateBoundaryLine.Image")));
            this.btnCreateBoundaryLine.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCreateBoundaryLine.Name = "btnCreateBoundaryLine";
            this.btnCreateBoundaryLine.Size = new System.Drawing.Size(142, 24);
            this.btnCreateBoundaryLine.Text = "Snap to 2D Area";
            this.btnCreateBoundaryLine.ToolTipText = "Create a boundary line by digitizing a polygon snapped to a 2D Area.";
            this.btnCreateBoundaryLine.Click += new System.EventHandler(this.btnCreateBoundaryLine_Click);
            //
            // btnBoundaryLineDelete
            //
            this.btnBoundaryLineDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnBoundaryLineDelete.Image")));
            this.btnBoundaryLineDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnBoundaryLineDelete.Name = "btnBoundaryLineDelete";
            this.btnBoundaryLineDelete.Size = new System.Drawing.Size(77, 24);
            this.btnBoundaryLineDelete.Text = "Delete";
            this.btnBoundaryLineDelete.Click += new System.EventHandler(this.btnBoundaryLineDelete_Click);
            //
            // btnBoundaryLineClear
            //
            this.btnBoundaryLineClear.Image = ((System.Drawing.Image)(resources.GetObject("btnBoundaryLineClear.Image")));
            this.btnBoundaryLineClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnBoundaryLineClear.Name = "btnBoundaryLineClear";
            this.btnBoundaryLineClear.Size = new System.Drawing.Size(67, 24);
            this.btnBoundaryLineClear.Text = "Clear";
            this.btnBoundaryLineClear.Click += new System.EventHandler(this.btnBoundaryLineClear_Click);
            //
            // toolStripSeparator5
            //
            this.toolStripSeparator5.Name = "toolStripSeparator5";
            this.toolStripSeparator5.Size = new System.Drawing.Size(6, 27);
            //
            // btnBoundaryLineBulkEditing
            //
            this.btnBoundaryLineBulkEditing.Image = ((System.Drawing.Image)(resources.GetObject("btnBoundaryLineBulkEditing.Image")));
            this.btnBoundaryLineBulkEditing.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnBoundaryLineBulkEditing.Name = "btnBoundaryLineBulkEditing";
            this.btnBoundaryLineBulkEditing.Size = new System.Drawing.Size(112, 24);
            this.btnBoundaryLineBulkEditing.Text = "Bulk Editing";
            this.btnBoundaryLineBulkEditing.Click += new System.EventHandler(this.btnBoundaryLineBulkEditing_Click);
            //
            // tabPagePointSources
            //
            this.tabPagePointSources.Controls.Add(this.gridPointSource);
            this.tabPagePointSources.Controls.Add(this.toolStrip5);
            this.tabPagePointSources.Name = "tabPagePointSources";
            this.tabPagePointSources.Padding = new System.Windows.Forms.Padding(3);
            this.tabPagePointSources.Size = new System.Drawing.Size(1098, 562);
            this.tabPagePointSources.Text = "Point Sources";
            //
            // gridPointSource
            //
            this.gridPointSource.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPointSource.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.gridPointSource.Location = new System.Drawing.Point(3, 30);
            this.gridPointSource.MainView = this.gridViewPointSource;
            this.gridPointSource.Margin = new System.Windows.Forms.Padding(5, 4, 5, 4);
            this.gridPointSource.Name = "gridPointSource";
            this.gridPointSource.Size = new System.Drawing.Size(1092, 529);
            this.gridPointSource.TabIndex = 39;
            this.gridPointSource.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewPointSource});
            //
            // gridViewPointSource
            //
            this.gridViewPointSource.DetailHeight = 431;
            this.gridViewPointSource.GridControl = this.gridPointSource;
            this.gridViewPointSource.Name = "gridViewPointSource";
            this.gridViewPointSource.OptionsEditForm.PopupEditFormWidth = 914;
            this.gridViewPointSource.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridView_CellValueChanged);
            //
            // toolStrip5
            //
            this.toolStrip5.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip5.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSetPointSourceLayer,
            this.toolStripSeparator8,
            this.btnImportPointSource,
            this.btnCreatePointSource,
            this.btnDeleteSourcePoint,
            this.btnClearPointSource,
            this.btnSourcePointBulkEditing});
            this.toolStrip5.Location = new System.Drawing.Point(3, 3);
            this.toolStrip5.Name = "toolStrip5";
            this.toolStrip5.Size = new System.Drawing.Size(1092, 27);
            this.toolStrip5.TabIndex = 40;
            this.toolStrip5.Text = "toolStrip5";
            //
            // btnSetPointSourceLayer
            //
            this.btnSetPointSourceLayer.Image = ((System.Drawing.Image)(resources.GetObject("btnSetPointSourceLayer.Image")));
            this.btnSetPointSourceLayer.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSetPointSourceLayer.Name = "btnSetPointSourceLayer";
            this.btnSetPointSourceLayer.Size = new System.Drawing.Size(179, 24);
            this.btnSetPointSourceLayer.Text = "Set Point Source Layer";
            this.btnSetPointSourceLayer.Click += new System.EventHandler(this.btnSetPointSourceLayer_Click);
            //
            // btnImportPointSource
            //
            this.btnImportPointSource.Image = ((System.Drawing.Image)(resources.GetObject("btnImportPointSource.Image")));
            this.btnImportPointSource.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnImportPointSource.Name = "btnImportPointSource";
            this.btnImportPointSource.Size = new System.Drawing.Size(78, 24);
            this.btnImportPointSource.Text = "Import";
            this.btnImportPointSource.ToolTipText = "Import point sources from the layer";
            this.btnImportPointSource.Click += new System.EventHandler(this.btnImportPointSource_Click);
            //
            // btnCreatePointSource
            //
            this.btnCreatePointSource.Image = ((System.Drawing.Image)(resources.GetObject("btnCreatePointSource.Image")));
            this.btnCreatePointSource.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCreatePointSource.Name = "btnCreatePointSource";
            this.btnCreatePointSource.Size = new System.Drawing.Size(76, 24);
            this.btnCreatePointSource.Text = "Create";
            this.btnCreatePointSource.ToolTipText = "Create a point source by clicking on the map.";
            this.btnCreatePointSource.Click += new System.EventHandler(this.btnCreatePointSource_Click);
            //
            // btnDeleteSourcePoint
            //
            this.btnDeleteSourcePoint.Image = ((System.Drawing.Image)(resources.GetObject("btnDeleteSourcePoint.Image")));
            this.btnDeleteSourcePoint.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDeleteSourcePoint.Name = "btnDeleteSourcePoint";
            this.btnDeleteSourcePoint.Size = new System.Drawing.Size(77, 24);
            this.btnDeleteSourcePoint.Text = "Delete";
            this.btnDeleteSourcePoint.ToolTipText = "Delete a source point";
            this.btnDeleteSourcePoint.Click += new System.EventHandler(this.btnDeleteSourcePoint_Click);
            //
            // btnClearPointSource
            //
            this.btnClearPointSource.Image = ((System.Drawing.Image)(resources.GetObject("btnClearPointSource.Image")));
            this.btnClearPointSource.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClearPointSource.Name = "btnClearPointSource";
            this.btnClearPointSource.Size = new System.Drawing.Size(67, 24);
            this.btnClearPointSource.Text = "Clear";
            this.btnClearPointSource.ToolTipText = "Delete all point sources";
            this.btnClearPointSource.Click += new System.EventHandler(this.btnClearPointSource_Click);
            //
            // btnSourcePointBulkEditing
            //
            this.btnSourcePointBulkEditing.Image = ((System.Drawing.Image)(resources.GetObject("btnSourcePointBulkEditing.Image")));
            this.btnSourcePointBulkEditing.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSourcePointBulkEditing.Name = "btnSourcePointBulkEditing";
            this.btnSourcePointBulkEditing.Size = new System.Drawing.Size(112, 24);
            this.btnSourcePointBulkEditing.Text = "Bulk Editing";
            this.btnSourcePointBulkEditing.Click += new System.EventHandler(this.btnSourcePointBulkEditing_Click);
            //
            // toolStripSeparator8
            //
            this.toolStripSeparator8.Name = "toolStripSeparator8";
            this.toolStripSeparator8.Size = new System.Drawing.Size(6, 27);
            //
            // toolStripSeparator9
            //
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(6, 27);
            //
            // btnImportWallLines
            //
            this.btnImportWallLines.Image = ((System.Drawing.Image)(resources.GetObject("btnImportWallLines.Image")));
            this.btnImportWallLines.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnImportWallLines.Name = "btnImportWallLines";
            this.btnImportWallLines.Size = new System.Drawing.Size(78, 24);
            this.btnImportWallLines.Text = "Import";
            this.btnImportWallLines.ToolTipText = "Import walls from GIS";
            this.btnImportWallLines.Click += new System.EventHandler(this.btnImportWallLines_Click);
            //
            // frmEdit2DModel
            //
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1120, 641);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip7);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmEdit2DModel";
            this.Padding = new System.Windows.Forms.Padding(10, 5, 10, 11);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "2D Modeling";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmEdit2DModel_FormClosing);
            this.toolStrip7.ResumeLayout(false);
            this.toolStrip7.PerformLayout();
            this.panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.tabControl1)).EndInit();
            this.tabControl1.ResumeLayout(false);
            this.tabPageOptions.ResumeLayout(false);
            this.tabPageVoids.ResumeLayout(false);
            this.tabPageVoids.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridVoids)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewVoids)).EndInit();
            this.toolStrip4.ResumeLayout(false);
            this.toolStrip4.PerformLayout();
            this.tabPageMeshAreas.ResumeLayout(false);
            this.tabPageMeshAreas.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridMeshAreas)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewMeshAreas)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tabPageBreakLines.ResumeLayout(false);
            this.tabPageBreakLines.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridBreakLines)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewBreakLines)).EndInit();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.tabPageWalls.ResumeLayout(false);
            this.tabPageWalls.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridWalls)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewWalls)).EndInit();
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.tabPageBoundaryLines.ResumeLayout(false);
            this.tabPageBoundaryLines.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridBoundaryLine)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewBoundaryLine)).EndInit();
            this.toolBoundaryLine.ResumeLayout(false);
            this.toolBoundaryLine.PerformLayout();
            this.tabPagePointSources.ResumeLayout(false);
            this.tabPagePointSources.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridPointSource)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewPointSource)).EndInit();
            this.toolStrip5.ResumeLayout(false);
            this.toolStrip5.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
