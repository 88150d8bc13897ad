namespace CyneTra.AssetModule
{
    partial class frmManholeInspection
    {
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmManholeInspection));
            gridDetail = new DevExpress.XtraGrid.Views.Grid.GridView();
            gridColumn2 = new DevExpress.XtraGrid.Columns.GridColumn();
            grid = new DevExpress.XtraGrid.GridControl();
            gridConnection = new DevExpress.XtraGrid.Views.Grid.GridView();
            gridMaster = new DevExpress.XtraGrid.Views.Grid.GridView();
            colInspectionID = new DevExpress.XtraGrid.Columns.GridColumn();
            colActive = new DevExpress.XtraGrid.Columns.GridColumn();
            colSourceID = new DevExpress.XtraGrid.Columns.GridColumn();
            colDate = new DevExpress.XtraGrid.Columns.GridColumn();
            colManholeID = new DevExpress.XtraGrid.Columns.GridColumn();
            colManholeNum = new DevExpress.XtraGrid.Columns.GridColumn();
            colMedia = new DevExpress.XtraGrid.Columns.GridColumn();
            colPeakScore = new DevExpress.XtraGrid.Columns.GridColumn();
            colQuickScore = new DevExpress.XtraGrid.Columns.GridColumn();
            colTotalScore = new DevExpress.XtraGrid.Columns.GridColumn();
            colMeanScore = new DevExpress.XtraGrid.Columns.GridColumn();
            colStructualPeakScore = new DevExpress.XtraGrid.Columns.GridColumn();
            colOMPeakScore = new DevExpress.XtraGrid.Columns.GridColumn();
            colTotalDraft = new DevExpress.XtraGrid.Columns.GridColumn();
            toolStrip1 = new System.Windows.Forms.ToolStrip();
            mnuFile = new System.Windows.Forms.ToolStripDropDownButton();
            mnuOpen = new System.Windows.Forms.ToolStripMenuItem();
            mnuSaveAs = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator5 = new System.Windows.Forms.ToolStripSeparator();
            mnuCost = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator8 = new System.Windows.Forms.ToolStripSeparator();
            mnuExportCSV = new System.Windows.Forms.ToolStripMenuItem();
            toolStripSeparator7 = new System.Windows.Forms.ToolStripSeparator();
            mnuCondtionTable = new System.Windows.Forms.ToolStripMenuItem();
            mnuConnectionTable = new System.Windows.Forms.ToolStripMenuItem();
            btnImport = new System.Windows.Forms.ToolStripSplitButton();
            mnuImportSurveyData = new System.Windows.Forms.ToolStripMenuItem();
            mnuImportITPipes = new System.Windows.Forms.ToolStripMenuItem();
            mnuImportT4Vault = new System.Windows.Forms.ToolStripMenuItem();
            btnRehabCost = new System.Windows.Forms.ToolStripButton();
            btnCopy = new System.Windows.Forms.ToolStripButton();
            btnSave = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            btnValidate = new System.Windows.Forms.ToolStripSplitButton();
            mnuUpdateAssetData = new System.Windows.Forms.ToolStripMenuItem();
            mnuAssetUpdateHistory = new System.Windows.Forms.ToolStripMenuItem();
            mnuRefreshActiveStatus = new System.Windows.Forms.ToolStripMenuItem();
            btnScore = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            btnSelect = new System.Windows.Forms.ToolStripButton();
            btnAllRecords = new System.Windows.Forms.ToolStripButton();
            btnSelectedRecords = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator6 = new System.Windows.Forms.ToolStripSeparator();
            btnZoom = new System.Windows.Forms.ToolStripButton();
            btnHoloView = new System.Windows.Forms.ToolStripButton();
            btnHeatMap = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            btnBulkEditing = new System.Windows.Forms.ToolStripSplitButton();
            mnuFieldCalculator = new System.Windows.Forms.ToolStripMenuItem();
            btnDelete = new System.Windows.Forms.ToolStripButton();
            btnClear = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            btnOptions = new System.Windows.Forms.ToolStripSplitButton();
            mnuFieldOptions = new System.Windows.Forms.ToolStripMenuItem();
            btnStandards = new System.Windows.Forms.ToolStripDropDownButton();
            mnuDefectCode = new System.Windows.Forms.ToolStripMenuItem();
            btnDefectCode = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            toolStripSeparator10 = new System.Windows.Forms.ToolStripSeparator();
            ((System.ComponentModel.ISupportInitialize)gridDetail).BeginInit();
            ((System.ComponentModel.ISupportInitialize)grid).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridConnection).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridMaster).BeginInit();
            toolStrip1.SuspendLayout();
            SuspendLayout();
            // 
            // gridDetail
            // 
            gridDetail.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] { gridColumn2 });
            gridDetail.DetailHeight = 262;
            gridDetail.GridControl = grid;
            gridDetail.Name = "gridDetail";
            gridDetail.OptionsEditForm.PopupEditFormWidth = 700;
            // 
            // gridColumn2
            // 
            gridColumn2.Caption = "gridColumn2";
            gridColumn2.MinWidth = 22;
            gridColumn2.Name = "gridColumn2";
            gridColumn2.Visible = true;
            gridColumn2.VisibleIndex = 0;
            gridColumn2.Width = 82;
            // 
            // grid
            // 
            grid.Dock = System.Windows.Forms.DockStyle.Fill;
            grid.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            grid.LevelTree.Nodes.AddRange(new DevExpress.XtraGrid.GridLevelNode[] { new DevExpress.XtraGrid.GridLevelNode() { LevelTemplate = gridDetail, RelationName = "Level1" }, new DevExpress.XtraGrid.GridLevelNode() { LevelTemplate = gridConnection, RelationName = "Level2" } });
            grid.Location = new System.Drawing.Point(9, 27);
            grid.MainView = gridMaster;
            grid.Margin = new System.Windows.Forms.Padding(4, 4, 4, 4);
            grid.Name = "grid";
            grid.Size = new System.Drawing.Size(1012, 399);
            grid.TabIndex = 14;
            grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridConnection, gridMaster, gridDetail });
            grid.ViewRegistered += grid_ViewRegistered;
            // 
            // gridConnection
            // 
            gridConnection.DetailHeight = 262;
            gridConnection.GridControl = grid;
            gridConnection.Name = "gridConnection";
            gridConnection.OptionsEditForm.PopupEditFormWidth = 700;
            // 
            // gridMaster
            // 
            gridMaster.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] { colInspectionID, colActive, colSourceID, colDate, colManholeID, colManholeNum, colMedia, colPeakScore, colQuickScore, colTotalScore, colMeanScore, colStructualPeakScore, colOMPeakScore, colTotalDraft });
            gridMaster.DetailHeight = 409;
            gridMaster.GridControl = grid;
            gridMaster.Name = "gridMaster";
            gridMaster.OptionsEditForm.PopupEditFormWidth = 700;
            gridMaster.MasterRowEmpty += gridMaster_MasterRowEmpty;
            gridMaster.MasterRowGetChildList += gridMaster_MasterRowGetChildList;
            gridMaster.MasterRowGetRelationName += gridMaster_MasterRowGetRelationName;
            gridMaster.MasterRowGetRelationCount += gridMaster_MasterRowGetRelationCount;
            gridMaster.CellValueChanged += gridMaster_CellValueChanged;
            // 
            // colInspectionID
            // 
            colInspectionID.Caption = "Inspection";
            colInspectionID.FieldName = "InspectionID";
            colInspectionID.MinWidth = 22;
            colInspectionID.Name = "colInspectionID";
            colInspectionID.OptionsColumn.AllowEdit = false;
            colInspectionID.Visible = true;
            colInspectionID.VisibleIndex = 0;
            colInspectionID.Width = 82;
            // 
            // colActive
            // 
            colActive.Caption = "Active";
            colActive.FieldName = "Active";
            colActive.MinWidth = 22;
            colActive.Name = "colActive";
            colActive.Visible = true;
            colActive.VisibleIndex = 1;
            colActive.Width = 82;
            // 
            // colSourceID
            // 
            colSourceID.Caption = "Source ID";
            colSourceID.FieldName = "SourceID";
            colSourceID.MinWidth = 22;
            colSourceID.Name = "colSourceID";
            colSourceID.Visible = true;
            colSourceID.VisibleIndex = 2;
            colSourceID.Width = 82;
            // 
            // colDate
            // 
            colDate.Caption = "Date";
            colDate.FieldName = "Inspection_Date";
            colDate.MinWidth = 22;
            colDate.Name = "colDate";
            colDate.OptionsColumn.AllowEdit = false;
            colDate.Visible = true;
            colDate.VisibleIndex = 3;
            colDate.Width = 82;
            // 
            // colManholeID
            // 
            colManholeID.Caption = "Manhole ID";
            colManholeID.FieldName = "AssetId";
            colManholeID.MinWidth = 22;
            colManholeID.Name = "colManholeID";
            colManholeID.Visible = true;
            colManholeID.VisibleIndex = 4;
            colManholeID.Width = 82;
            // 
            // colManholeNum
            // 
            colManholeNum.Caption = "Manhole Number";
            colManholeNum.FieldName = "Manhole_Number";
            colManholeNum.MinWidth = 22;
            colManholeNum.Name = "colManholeNum";
            colManholeNum.Visible = true;
            colManholeNum.VisibleIndex = 5;
            colManholeNum.Width = 82;
            // 
            // colMedia
            // 
            colMedia.Caption = "Video";
            colMedia.FieldName = "VideoName";
            colMedia.MinWidth = 22;
            colMedia.Name = "colMedia";
            colMedia.Visible = true;
            colMedia.VisibleIndex = 6;
            colMedia.Width = 82;
            // 
            // colPeakScore
            // 
            colPeakScore.Caption = "Peak Score";
            colPeakScore.FieldName = "PeakScore";
            colPeakScore.MinWidth = 22;
            colPeakScore.Name = "colPeakScore";
            colPeakScore.OptionsColumn.AllowEdit = false;
            colPeakScore.Visible = true;
            colPeakScore.VisibleIndex = 7;
            colPeakScore.Width = 82;
            // 
            // colQuickScore
            // 
            colQuickScore.Caption = "Quick Score";
            colQuickScore.FieldName = "QuickScore";
            colQuickScore.MinWidth = 22;
            colQuickScore.Name = "colQuickScore";
            colQuickScore.OptionsColumn.AllowEdit = false;
            colQuickScore.Visible = true;
            colQuickScore.VisibleIndex = 8;
            colQuickScore.Width = 82;
            // 
            // colTotalScore
            // 
            colTotalScore.Caption = "Total Score";
            colTotalScore.FieldName = "TotalScore";
            colTotalScore.MinWidth = 22;
            colTotalScore.Name = "colTotalScore";
            colTotalScore.OptionsColumn.AllowEdit = false;
            colTotalScore.Visible = true;
            colTotalScore.VisibleIndex = 9;
            colTotalScore.Width = 82;
            // 
            // colMeanScore
            // 
            colMeanScore.Caption = "Mean Score";
            colMeanScore.FieldName = "MeanScore";
            colMeanScore.MinWidth = 22;
            colMeanScore.Name = "colMeanScore";
            colMeanScore.OptionsColumn.AllowEdit = false;
            colMeanScore.Visible = true;
            colMeanScore.VisibleIndex = 10;
            colMeanScore.Width = 82;
            // 
            // colStructualPeakScore
            // 
            colStructualPeakScore.Caption = "Structual Peak Score";
            colStructualPeakScore.FieldName = "StructuralPeakScore";
            colStructualPeakScore.MinWidth = 22;
            colStructualPeakScore.Name = "colStructualPeakScore";
            colStructualPeakScore.OptionsColumn.AllowEdit = false;
            colStructualPeakScore.Visible = true;
            colStructualPeakScore.VisibleIndex = 11;
            colStructualPeakScore.Width = 82;
            // 
            // colOMPeakScore
            // 
            colOMPeakScore.Caption = "O&M Peak Score";
            colOMPeakScore.FieldName = "OMPeakScore";
            colOMPeakScore.MinWidth = 22;
            colOMPeakScore.Name = "colOMPeakScore";
            colOMPeakScore.OptionsColumn.AllowEdit = false;
            colOMPeakScore.Visible = true;
            colOMPeakScore.VisibleIndex = 12;
            colOMPeakScore.Width = 82;
            // 
            // colTotalDraft
            // 
            colTotalDraft.Caption = "Total Draft R&R Cost";
            colTotalDraft.FieldName = "TotalCost";
            colTotalDraft.MinWidth = 22;
            colTotalDraft.Name = "colTotalDraft";
            colTotalDraft.OptionsColumn.AllowEdit = false;
            colTotalDraft.Visible = true;
            colTotalDraft.VisibleIndex = 13;
            colTotalDraft.Width = 82;
            // 
            // toolStrip1
            // 
            toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { mnuFile, btnImport, toolStripSeparator9, btnStandards, toolStripSeparator10, btnRehabCost, btnCopy, btnSave, toolStripSeparator1, btnValidate, btnScore, toolStripSeparator2, btnSelect, btnAllRecords, btnSelectedRecords, toolStripSeparator6, btnZoom, btnHoloView, btnHeatMap, toolStripSeparator3, btnBulkEditing, btnDelete, btnClear, toolStripSeparator4, btnOptions });
            toolStrip1.Location = new System.Drawing.Point(9, 0);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Size = new System.Drawing.Size(1012, 27);
            toolStrip1.TabIndex = 13;
            toolStrip1.Text = "toolStrip1";
            // 
            // mnuFile
            // 
            mnuFile.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            mnuFile.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { mnuOpen, mnuSaveAs, toolStripSeparator5, mnuCost, toolStripSeparator8, mnuExportCSV, toolStripSeparator7, mnuCondtionTable, mnuConnectionTable });
            mnuFile.Image = (System.Drawing.Image)resources.GetObject("mnuFile.Image");
            mnuFile.ImageTransparentColor = System.Drawing.Color.Magenta;
            mnuFile.Name = "mnuFile";
            mnuFile.Size = new System.Drawing.Size(38, 24);
            mnuFile.Text = "File";
            // 
            // mnuOpen
            // 
            mnuOpen.Image = (System.Drawing.Image)resources.GetObject("mnuOpen.Image");
            mnuOpen.Name = "mnuOpen";
            mnuOpen.Size = new System.Drawing.Size(179, 22);
            mnuOpen.Text = "Open";
            mnuOpen.Click += mnuOpen_Click;
            // 
            // mnuSaveAs
            // 
            mnuSaveAs.Image = (System.Drawing.Image)resources.GetObject("mnuSaveAs.Image");
            mnuSaveAs.Name = "mnuSaveAs";
            mnuSaveAs.Size = new System.Drawing.Size(179, 22);
            mnuSaveAs.Text = "Save As";
            mnuSaveAs.Click += mnuSaveAs_Click;
            // 
            // toolStripSeparator5
            // 
            toolStripSeparator5.Name = "toolStripSeparator5";
            toolStripSeparator5.Size = new System.Drawing.Size(176, 6);
            // 
            // mnuCost
            // 
            mnuCost.Image = (System.Drawing.Image)resources.GetObject("mnuCost.Image");
            mnuCost.Name = "mnuCost";
            mnuCost.Size = new System.Drawing.Size(179, 22);
            mnuCost.Text = "R&&R Cost ...";
            mnuCost.Click += btnRehabCost_Click;
            // 
            // toolStripSeparator8
            // 
            toolStripSeparator8.Name = "toolStripSeparator8";
            toolStripSeparator8.Size = new System.Drawing.Size(176, 6);
            // 
            // mnuExportCSV
            // 
            mnuExportCSV.Image = (System.Drawing.Image)resources.GetObject("mnuExportCSV.Image");
            mnuExportCSV.Name = "mnuExportCSV";
            mnuExportCSV.Size = new System.Drawing.Size(179, 22);
            mnuExportCSV.Text = "Export to CSV";
            mnuExportCSV.Click += mnuExportCSV_Click;
            // 
            // toolStripSeparator7
            // 
            toolStripSeparator7.Name = "toolStripSeparator7";
            toolStripSeparator7.Size = new System.Drawing.Size(176, 6);
            // 
            // mnuCondtionTable
            // 
            mnuCondtionTable.Image = (System.Drawing.Image)resources.GetObject("mnuCondtionTable.Image");
            mnuCondtionTable.Name = "mnuCondtionTable";
            mnuCondtionTable.Size = new System.Drawing.Size(179, 22);
            mnuCondtionTable.Text = "Condtion Table ...";
            mnuCondtionTable.Click += mnuCondtionTable_Click;
            // 
            // mnuConnectionTable
            // 
            mnuConnectionTable.Image = (System.Drawing.Image)resources.GetObject("mnuConnectionTable.Image");
            mnuConnectionTable.Name = "mnuConnectionTable";
            mnuConnectionTable.Size = new System.Drawing.Size(179, 22);
            mnuConnectionTable.Text = "Connection Table ...";
            mnuConnectionTable.Click += mnuConnectionTable_Click;
            // 
            // btnImport
            // 
            btnImport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { mnuImportSurveyData, mnuImportITPipes, mnuImportT4Vault });
            btnImport.Image = (System.Drawing.Image)resources.GetObject("btnImport.Image");
            btnImport.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnImport.Name = "btnImport";
            btnImport.Size = new System.Drawing.Size(79, 24);
            btnImport.Text = "Import";
            btnImport.ToolTipText = "Import a PACP database";
            btnImport.ButtonClick += btnImport_Click;
            // 
            // mnuImportSurveyData
            // 
            mnuImportSurveyData.Name = "mnuImportSurveyData";
            mnuImportSurveyData.Size = new System.Drawing.Size(187, 22);
            mnuImportSurveyData.Text = "Import Survey Data ...";
            mnuImportSurveyData.Click += mnuImportSurveyData_Click;
            // 
            // mnuImportITPipes
            // 
            mnuImportITPipes.Name = "mnuImportITPipes";
            mnuImportITPipes.Size = new System.Drawing.Size(187, 22);
            mnuImportITPipes.Text = "Import ITPipes ...";
            mnuImportITPipes.Click += mnuImportITPipes_Click;
            // 
            // mnuImportT4Vault
            // 
            mnuImportT4Vault.Name = "mnuImportT4Vault";
            mnuImportT4Vault.Size = new System.Drawing.Size(187, 22);
            mnuImportT4Vault.Text = "Import t4 Vault ...";
            mnuImportT4Vault.Click += mnuImportT4Vault_Click;
            // 
            // btnRehabCost
            // 
            btnRehabCost.Image = (System.Drawing.Image)resources.GetObject("btnRehabCost.Image");
            btnRehabCost.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnRehabCost.Name = "btnRehabCost";
            btnRehabCost.Size = new System.Drawing.Size(82, 24);
            btnRehabCost.Text = "R&&R Cost";
            btnRehabCost.ToolTipText = "R&R Cost";
            btnRehabCost.Visible = false;
            btnRehabCost.Click += btnRehabCost_Click;
            // 
            // btnCopy
            // 
            btnCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnCopy.Image = (System.Drawing.Image)resources.GetObject("btnCopy.Image");
            btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnCopy.Name = "btnCopy";
            btnCopy.Size = new System.Drawing.Size(24, 24);
            btnCopy.Text = "Copy";
            btnCopy.Click += btnCopy_Click;
            // 
            // btnSave
            // 
            btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnSave.Image = (System.Drawing.Image)resources.GetObject("btnSave.Image");
            btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnSave.Name = "btnSave";
            btnSave.Size = new System.Drawing.Size(24, 24);
            btnSave.Text = "Save";
            btnSave.Click += btnSave_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnValidate
            // 
            btnValidate.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { mnuUpdateAssetData, mnuAssetUpdateHistory, new System.Windows.Forms.ToolStripSeparator(), mnuRefreshActiveStatus });
            btnValidate.Image = (System.Drawing.Image)resources.GetObject("btnValidate.Image");
            btnValidate.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnValidate.Name = "btnValidate";
            btnValidate.Size = new System.Drawing.Size(84, 24);
            btnValidate.Text = "Validate";
            btnValidate.ToolTipText = "Validate inspection data";
            btnValidate.ButtonClick += btnValidate_Click;
            // 
            // mnuUpdateAssetData
            // 
            mnuUpdateAssetData.Name = "mnuUpdateAssetData";
            mnuUpdateAssetData.Text = "Update Asset Data...";
            mnuUpdateAssetData.ToolTipText = "Update manhole asset data with inspection results";
            mnuUpdateAssetData.Click += mnuUpdateAssetData_Click;
            // 
            // mnuAssetUpdateHistory
            // 
            mnuAssetUpdateHistory.Name = "mnuAssetUpdateHistory";
            mnuAssetUpdateHistory.Text = "Asset Update History...";
            mnuAssetUpdateHistory.ToolTipText = "View asset changes made through Update Asset Data";
            mnuAssetUpdateHistory.Click += mnuAssetUpdateHistory_Click;
            // 
            // mnuRefreshActiveStatus
            // 
            mnuRefreshActiveStatus.Name = "mnuRefreshActiveStatus";
            mnuRefreshActiveStatus.Size = new System.Drawing.Size(184, 22);
            mnuRefreshActiveStatus.Text = "Refresh Active Status";
            mnuRefreshActiveStatus.Click += mnuRefreshActiveStatus_Click;
            // 
            // btnScore
            // 
            btnScore.Image = (System.Drawing.Image)resources.GetObject("btnScore.Image");
            btnScore.ImageTransparentColor = System.Drawing.Color.White;
            btnScore.Name = "btnScore";
            btnScore.Size = new System.Drawing.Size(119, 24);
            btnScore.Text = "Score and Rehab";
            btnScore.ToolTipText = "Assign inspection scores and rehab recommendations based on condition data.";
            btnScore.Click += btnScore_Click;
            //
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // btnSelect
            // 
            btnSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnSelect.Image = (System.Drawing.Image)resources.GetObject("btnSelect.Image");
            btnSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnSelect.Name = "btnSelect";
            btnSelect.Size = new System.Drawing.Size(24, 24);
            btnSelect.Text = "Select";
            btnSelect.ToolTipText = "Select assets on the map";
            btnSelect.Click += btnSelect_Click;
            // 
            // btnAllRecords
            // 
            btnAllRecords.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnAllRecords.Image = (System.Drawing.Image)resources.GetObject("btnAllRecords.Image");
            btnAllRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnAllRecords.Name = "btnAllRecords";
            btnAllRecords.Size = new System.Drawing.Size(24, 24);
            btnAllRecords.Text = "All Records";
            btnAllRecords.ToolTipText = "Show all records";
            btnAllRecords.Click += btnAllRecords_Click;
            // 
            // btnSelectedRecords
            // 
            btnSelectedRecords.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnSelectedRecords.Image = (System.Drawing.Image)resources.GetObject("btnSelectedRecords.Image");
            btnSelectedRecords.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnSelectedRecords.Name = "btnSelectedRecords";
            btnSelectedRecords.Size = new System.Drawing.Size(24, 24);
            btnSelectedRecords.Text = "Selected Records";
            btnSelectedRecords.ToolTipText = "Show selected records only";
            btnSelectedRecords.Click += btnSelectedRecords_Click;
            // 
            // toolStripSeparator6
            // 
            toolStripSeparator6.Name = "toolStripSeparator6";
            toolStripSeparator6.Size = new System.Drawing.Size(6, 27);
            // 
            // btnZoom
            // 
            btnZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnZoom.Image = (System.Drawing.Image)resources.GetObject("btnZoom.Image");
            btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnZoom.Name = "btnZoom";
            btnZoom.Size = new System.Drawing.Size(24, 24);
            btnZoom.Text = "Zoom";
            btnZoom.Click += btnZoom_ClickAsync;
            // 
            // btnHoloView
            // 
            btnHoloView.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnHoloView.Image = (System.Drawing.Image)resources.GetObject("btnHoloView.Image");
            btnHoloView.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnHoloView.Name = "btnHoloView";
            btnHoloView.Size = new System.Drawing.Size(24, 24);
            btnHoloView.Text = "HoloView";
            btnHoloView.ToolTipText = "Display inspection in HoloView";
            btnHoloView.Click += btnHoloView_Click;
            // 
            // btnHeatMap
            // 
            btnHeatMap.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnHeatMap.Image = (System.Drawing.Image)resources.GetObject("btnHeatMap.Image");
            btnHeatMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnHeatMap.Name = "btnHeatMap";
            btnHeatMap.Size = new System.Drawing.Size(24, 24);
            btnHeatMap.Text = "Heat Map";
            btnHeatMap.Click += btnHeatMap_Click;
            // 
            // toolStripSeparator3
            // 
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            // 
            // btnBulkEditing
            // 
            btnBulkEditing.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnBulkEditing.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { mnuFieldCalculator });
            btnBulkEditing.Image = (System.Drawing.Image)resources.GetObject("btnBulkEditing.Image");
            btnBulkEditing.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnBulkEditing.Name = "btnBulkEditing";
            btnBulkEditing.Size = new System.Drawing.Size(36, 24);
            btnBulkEditing.Text = "Bulk Editing";
            btnBulkEditing.ButtonClick += btnBulkEditing_ButtonClick;
            // 
            // mnuFieldCalculator
            // 
            mnuFieldCalculator.Image = (System.Drawing.Image)resources.GetObject("mnuFieldCalculator.Image");
            mnuFieldCalculator.Name = "mnuFieldCalculator";
            mnuFieldCalculator.Size = new System.Drawing.Size(168, 22);
            mnuFieldCalculator.Text = "Field Calculator ,,,";
            mnuFieldCalculator.Click += mnuFieldCalculator_Click;
            // 
            // btnDelete
            // 
            btnDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnDelete.Image = (System.Drawing.Image)resources.GetObject("btnDelete.Image");
            btnDelete.ImageTransparentColor = System.Drawing.Color.White;
            btnDelete.Name = "btnDelete";
            btnDelete.Size = new System.Drawing.Size(24, 24);
            btnDelete.Text = "Delete";
            btnDelete.ToolTipText = "Remove a selected inspection";
            btnDelete.Click += btnDelete_Click;
            // 
            // btnClear
            // 
            btnClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnClear.Image = (System.Drawing.Image)resources.GetObject("btnClear.Image");
            btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnClear.Name = "btnClear";
            btnClear.Size = new System.Drawing.Size(24, 24);
            btnClear.Text = "Clear All";
            btnClear.Click += btnClear_Click;
            // 
            // toolStripSeparator4
            // 
            toolStripSeparator4.Name = "toolStripSeparator4";
            toolStripSeparator4.Size = new System.Drawing.Size(6, 27);
            // 
            // btnOptions
            // 
            btnOptions.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { mnuFieldOptions });
            btnOptions.Image = (System.Drawing.Image)resources.GetObject("btnOptions.Image");
            btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnOptions.Name = "btnOptions";
            btnOptions.Size = new System.Drawing.Size(85, 24);
            btnOptions.Text = "Options";
            btnOptions.ButtonClick += btnOptions_Click;
            // 
            // mnuFieldOptions
            // 
            mnuFieldOptions.Name = "mnuFieldOptions";
            mnuFieldOptions.Size = new System.Drawing.Size(144, 22);
            mnuFieldOptions.Text = "Field Options";
            mnuFieldOptions.Click += mnuFieldOptions_Click;
            // 
            // btnStandards
            // 
            btnStandards.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            btnStandards.Name = "btnStandards";
            btnStandards.Size = new System.Drawing.Size(72, 24);
            btnStandards.Text = "Standards";
            // 
            // mnuDefectCode
            // 
            mnuDefectCode.Image = (System.Drawing.Image)resources.GetObject("mnuDefectCode.Image");
            mnuDefectCode.Name = "mnuDefectCode";
            mnuDefectCode.Size = new System.Drawing.Size(219, 26);
            mnuDefectCode.Text = "Defect Code ...";
            mnuDefectCode.Click += btnDefectCode_Click;
            // 
            // btnDefectCode
            // 
            btnDefectCode.Image = (System.Drawing.Image)resources.GetObject("btnDefectCode.Image");
            btnDefectCode.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnDefectCode.Name = "btnDefectCode";
            btnDefectCode.Size = new System.Drawing.Size(116, 24);
            btnDefectCode.Text = "Defect Code";
            btnDefectCode.ToolTipText = "Display defect codes";
            btnDefectCode.Visible = false;
            btnDefectCode.Click += btnDefectCode_Click;
            // 
            // toolStripSeparator9
            // 
            toolStripSeparator9.Name = "toolStripSeparator9";
            toolStripSeparator9.Size = new System.Drawing.Size(6, 27);
            // 
            // toolStripSeparator10
            // 
            toolStripSeparator10.Name = "toolStripSeparator10";
            toolStripSeparator10.Size = new System.Drawing.Size(6, 27);
            // 
            // frmManholeInspection
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1030, 435);
            Controls.Add(grid);
            Controls.Add(toolStrip1);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Name = "frmManholeInspection";
            Padding = new System.Windows.Forms.Padding(9, 0, 9, 9);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Manhole Inspection";
            FormClosing += frmInspection_FormClosing;
            Load += frmManholeInspection_Load;
            ((System.ComponentModel.ISupportInitialize)gridDetail).EndInit();
            ((System.ComponentModel.ISupportInitialize)grid).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridConnection).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridMaster).EndInit();
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            ResumeLayout(false);
            PerformLayout();
        }

    }
}
