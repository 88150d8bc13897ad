namespace CyneTra.AssetModule
{
    partial class frmInspectionQA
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
            DevExpress.XtraGrid.GridLevelNode gridLevelNode1 = new DevExpress.XtraGrid.GridLevelNode();
            DevExpress.XtraGrid.GridLevelNode gridLevelNode2 = new DevExpress.XtraGrid.GridLevelNode();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmInspectionQA));
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumn2 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn3 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridInspection = new DevExpress.XtraGrid.GridControl();
            this.gridViewInspection = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridColumn4 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn5 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn6 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn7 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn8 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn9 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn10 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn11 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn12 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn13 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn14 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn15 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn16 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn17 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridDetail = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.colInspectionID1 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colCondition = new DevExpress.XtraGrid.Columns.GridColumn();
            this.grid = new DevExpress.XtraGrid.GridControl();
            this.gridMaster = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.colInspectionID = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colDate = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colPipeID = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colUpstream = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colDownstream = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colDirection = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colMedia = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colPeakScore = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colQuickScore = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colTotalScore = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colMeanScore = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colStructualPeakScore = new DevExpress.XtraGrid.Columns.GridColumn();
            this.colOMPeakScore = new DevExpress.XtraGrid.Columns.GridColumn();
            this.gridColumn1 = new DevExpress.XtraGrid.Columns.GridColumn();
            this.wizardControl1 = new DevExpress.XtraWizard.WizardControl();
            this.welcomeWizardPage1 = new DevExpress.XtraWizard.WelcomeWizardPage();
            this.panel2 = new System.Windows.Forms.Panel();
            this.optPACP = new System.Windows.Forms.RadioButton();
            this.label2 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.optExisting = new System.Windows.Forms.RadioButton();
            this.txtSamplePercent = new DevExpress.XtraEditors.TextEdit();
            this.txtPACP = new System.Windows.Forms.TextBox();
            this.btnPACP = new System.Windows.Forms.Button();
            this.wizardPageQCHeader = new DevExpress.XtraWizard.WizardPage();
            this.txtInspectionQC = new System.Windows.Forms.RichTextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.completionWizardPage1 = new DevExpress.XtraWizard.CompletionWizardPage();
            this.txtSummary = new System.Windows.Forms.RichTextBox();
            this.wizardPageQCDetail = new DevExpress.XtraWizard.WizardPage();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnHoloView = new System.Windows.Forms.ToolStripButton();
            this.btnGoToDefect = new System.Windows.Forms.ToolStripButton();
            this.cmbInspection = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridInspection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewInspection)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridDetail)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridMaster)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl1)).BeginInit();
            this.wizardControl1.SuspendLayout();
            this.welcomeWizardPage1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtSamplePercent.Properties)).BeginInit();
            this.wizardPageQCHeader.SuspendLayout();
            this.panel1.SuspendLayout();
            this.completionWizardPage1.SuspendLayout();
            this.wizardPageQCDetail.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // gridView1
            // 
            this.gridView1.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumn2,
            this.gridColumn3});
            this.gridView1.DetailHeight = 437;
            this.gridView1.GridControl = this.gridInspection;
            this.gridView1.Name = "gridView1";
            // 
            // gridColumn2
            // 
            this.gridColumn2.Caption = "Inspection";
            this.gridColumn2.FieldName = "InspectionID";
            this.gridColumn2.MinWidth = 25;
            this.gridColumn2.Name = "gridColumn2";
            this.gridColumn2.OptionsColumn.AllowEdit = false;
            this.gridColumn2.Visible = true;
            this.gridColumn2.VisibleIndex = 0;
            this.gridColumn2.Width = 94;
            // 
            // gridColumn3
            // 
            this.gridColumn3.Caption = "Condition";
            this.gridColumn3.FieldName = "ConditionID";
            this.gridColumn3.MinWidth = 25;
            this.gridColumn3.Name = "gridColumn3";
            this.gridColumn3.Visible = true;
            this.gridColumn3.VisibleIndex = 1;
            this.gridColumn3.Width = 94;
            // 
            // gridInspection
            // 
            this.gridInspection.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridInspection.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            gridLevelNode1.LevelTemplate = this.gridView1;
            gridLevelNode1.RelationName = "Level1";
            this.gridInspection.LevelTree.Nodes.AddRange(new DevExpress.XtraGrid.GridLevelNode[] {
            gridLevelNode1});
            this.gridInspection.Location = new System.Drawing.Point(0, 0);
            this.gridInspection.MainView = this.gridViewInspection;
            this.gridInspection.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.gridInspection.Name = "gridInspection";
            this.gridInspection.Size = new System.Drawing.Size(1046, 306);
            this.gridInspection.TabIndex = 17;
            this.gridInspection.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewInspection,
            this.gridView1});
            // 
            // gridViewInspection
            // 
            this.gridViewInspection.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.gridColumn4,
            this.gridColumn5,
            this.gridColumn6,
            this.gridColumn7,
            this.gridColumn8,
            this.gridColumn9,
            this.gridColumn10,
            this.gridColumn11,
            this.gridColumn12,
            this.gridColumn13,
            this.gridColumn14,
            this.gridColumn15,
            this.gridColumn16,
            this.gridColumn17});
            this.gridViewInspection.DetailHeight = 546;
            this.gridViewInspection.GridControl = this.gridInspection;
            this.gridViewInspection.Name = "gridViewInspection";
            this.gridViewInspection.OptionsDetail.ShowDetailTabs = false;
            // 
            // gridColumn4
            // 
            this.gridColumn4.Caption = "Inspection";
            this.gridColumn4.FieldName = "InspectionID";
            this.gridColumn4.MinWidth = 25;
            this.gridColumn4.Name = "gridColumn4";
            this.gridColumn4.OptionsColumn.AllowEdit = false;
            this.gridColumn4.Visible = true;
            this.gridColumn4.VisibleIndex = 0;
            this.gridColumn4.Width = 94;
            // 
            // gridColumn5
            // 
            this.gridColumn5.Caption = "Date";
            this.gridColumn5.FieldName = "Date";
            this.gridColumn5.MinWidth = 25;
            this.gridColumn5.Name = "gridColumn5";
            this.gridColumn5.OptionsColumn.AllowEdit = false;
            this.gridColumn5.Visible = true;
            this.gridColumn5.VisibleIndex = 1;
            this.gridColumn5.Width = 94;
            // 
            // gridColumn6
            // 
            this.gridColumn6.Caption = "Pipe ID";
            this.gridColumn6.FieldName = "PipeID";
            this.gridColumn6.MinWidth = 25;
            this.gridColumn6.Name = "gridColumn6";
            this.gridColumn6.OptionsColumn.AllowEdit = false;
            this.gridColumn6.Visible = true;
            this.gridColumn6.VisibleIndex = 2;
            this.gridColumn6.Width = 94;
            // 
            // gridColumn7
            // 
            this.gridColumn7.Caption = "Upstream MH";
            this.gridColumn7.FieldName = "Upstream_MH";
            this.gridColumn7.MinWidth = 25;
            this.gridColumn7.Name = "gridColumn7";
            this.gridColumn7.OptionsColumn.AllowEdit = false;
            this.gridColumn7.Visible = true;
            this.gridColumn7.VisibleIndex = 3;
            this.gridColumn7.Width = 94;
            // 
            // gridColumn8
            // 
            this.gridColumn8.Caption = "Downstream MH";
            this.gridColumn8.FieldName = "Downstream_MH";
            this.gridColumn8.MinWidth = 25;
            this.gridColumn8.Name = "gridColumn8";
            this.gridColumn8.OptionsColumn.AllowEdit = false;
            this.gridColumn8.Visible = true;
            this.gridColumn8.VisibleIndex = 4;
            this.gridColumn8.Width = 94;
            // 
            // gridColumn9
            // 
            this.gridColumn9.Caption = "Direction";
            this.gridColumn9.FieldName = "Direction";
            this.gridColumn9.MinWidth = 25;
            this.gridColumn9.Name = "gridColumn9";
            this.gridColumn9.OptionsColumn.AllowEdit = false;
            this.gridColumn9.Visible = true;
            this.gridColumn9.VisibleIndex = 5;
            this.gridColumn9.Width = 94;
            // 
            // gridColumn10
            // 
            this.gridColumn10.Caption = "Video";
            this.gridColumn10.FieldName = "VideoName";
            this.gridColumn10.MinWidth = 25;
            this.gridColumn10.Name = "gridColumn10";
            this.gridColumn10.Visible = true;
            this.gridColumn10.VisibleIndex = 6;
            this.gridColumn10.Width = 94;
            // 
            // gridColumn11
            // 
            this.gridColumn11.Caption = "Peak Score";
            this.gridColumn11.FieldName = "PeakScore";
            this.gridColumn11.MinWidth = 25;
            this.gridColumn11.Name = "gridColumn11";
            this.gridColumn11.OptionsColumn.AllowEdit = false;
            this.gridColumn11.Visible = true;
            this.gridColumn11.VisibleIndex = 7;
            this.gridColumn11.Width = 94;
            // 
            // gridColumn12
            // 
            this.gridColumn12.Caption = "Quick Score";
            this.gridColumn12.FieldName = "QuickScore";
            this.gridColumn12.MinWidth = 25;
            this.gridColumn12.Name = "gridColumn12";
            this.gridColumn12.OptionsColumn.AllowEdit = false;
            this.gridColumn12.Visible = true;
            this.gridColumn12.VisibleIndex = 8;
            this.gridColumn12.Width = 94;
            // 
            // gridColumn13
            // 
            this.gridColumn13.Caption = "Total Score";
            this.gridColumn13.FieldName = "TotalScore";
            this.gridColumn13.MinWidth = 25;
            this.gridColumn13.Name = "gridColumn13";
            this.gridColumn13.OptionsColumn.AllowEdit = false;
            this.gridColumn13.Visible = true;
            this.gridColumn13.VisibleIndex = 9;
            this.gridColumn13.Width = 94;
            // 
            // gridColumn14
            // 
            this.gridColumn14.Caption = "Mean Score";
            this.gridColumn14.FieldName = "MeanScore";
            this.gridColumn14.MinWidth = 25;
            this.gridColumn14.Name = "gridColumn14";
            this.gridColumn14.OptionsColumn.AllowEdit = false;
            this.gridColumn14.Visible = true;
            this.gridColumn14.VisibleIndex = 10;
            this.gridColumn14.Width = 94;
            // 
            // gridColumn15
            // 
            this.gridColumn15.Caption = "Structual Peak Score";
            this.gridColumn15.FieldName = "StructuralPeakScore";
            this.gridColumn15.MinWidth = 25;
            this.gridColumn15.Name = "gridColumn15";
            this.gridColumn15.OptionsColumn.AllowEdit = false;
            this.gridColumn15.Visible = true;
            this.gridColumn15.VisibleIndex = 11;
            this.gridColumn15.Width = 94;
            // 
            // gridColumn16
            // 
            this.gridColumn16.Caption = "O&M Peak Score";
            this.gridColumn16.FieldName = "OMPeakScore";
            this.gridColumn16.MinWidth = 25;
            this.gridColumn16.Name = "gridColumn16";
            this.gridColumn16.OptionsColumn.AllowEdit = false;
            this.gridColumn16.Visible = true;
            this.gridColumn16.VisibleIndex = 12;
            this.gridColumn16.Width = 94;
            // 
            // gridColumn17
            // 
            this.gridColumn17.Caption = "Total Draft R&R Cost";
            this.gridColumn17.FieldName = "TotalCost";
            this.gridColumn17.MinWidth = 25;
            this.gridColumn17.Name = "gridColumn17";
            this.gridColumn17.OptionsColumn.AllowEdit = false;
            this.gridColumn17.Visible = true;
            this.gridColumn17.VisibleIndex = 13;
            this.gridColumn17.Width = 94;
            // 
            // gridDetail
            // 
            this.gridDetail.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colInspectionID1,
            this.colCondition});
            this.gridDetail.DetailHeight = 437;
            this.gridDetail.GridControl = this.grid;
            this.gridDetail.Name = "gridDetail";
            // 
            // colInspectionID1
            // 
            this.colInspectionID1.Caption = "Inspection";
            this.colInspectionID1.FieldName = "InspectionID";
            this.colInspectionID1.MinWidth = 25;
            this.colInspectionID1.Name = "colInspectionID1";
            this.colInspectionID1.OptionsColumn.AllowEdit = false;
            this.colInspectionID1.Visible = true;
            this.colInspectionID1.VisibleIndex = 0;
            this.colInspectionID1.Width = 94;
            // 
            // colCondition
            // 
            this.colCondition.Caption = "Condition";
            this.colCondition.FieldName = "ConditionID";
            this.colCondition.MinWidth = 25;
            this.colCondition.Name = "colCondition";
            this.colCondition.Visible = true;
            this.colCondition.VisibleIndex = 1;
            this.colCondition.Width = 94;
            // 
            // grid
            // 
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            gridLevelNode2.LevelTemplate = this.gridDetail;
            gridLevelNode2.RelationName = "Level1";
            this.grid.LevelTree.Nodes.AddRange(new DevExpress.XtraGrid.GridLevelNode[] {
            gridLevelNode2});
            this.grid.Location = new System.Drawing.Point(0, 27);
            this.grid.MainView = this.gridMaster;
            this.grid.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(1066, 417);
            this.grid.TabIndex = 18;
            this.grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridMaster,
            this.gridDetail});
            // 
            // gridMaster
            // 
            this.gridMaster.Columns.AddRange(new DevExpress.XtraGrid.Columns.GridColumn[] {
            this.colInspectionID,
            this.colDate,
            this.colPipeID,
            this.colUpstream,
            this.colDownstream,
            this.colDirection,
            this.colMedia,
            this.colPeakScore,
            this.colQuickScore,
            this.colTotalScore,
            this.colMeanScore,
            this.colStructualPeakScore,
            this.colOMPeakScore,
            this.gridColumn1});
            this.gridMaster.DetailHeight = 546;
            this.gridMaster.GridControl = this.grid;
            this.gridMaster.Name = "gridMaster";
            this.gridMaster.OptionsDetail.ShowDetailTabs = false;
            this.gridMaster.MasterRowEmpty += new DevExpress.XtraGrid.Views.Grid.MasterRowEmptyEventHandler(this.gridMaster_MasterRowEmpty);
            this.gridMaster.MasterRowExpanded += new DevExpress.XtraGrid.Views.Grid.CustomMasterRowEventHandler(this.gridMaster_MasterRowExpanded);
            this.gridMaster.MasterRowGetChildList += new DevExpress.XtraGrid.Views.Grid.MasterRowGetChildListEventHandler(this.gridMaster_MasterRowGetChildList);
            this.gridMaster.MasterRowGetRelationName += new DevExpress.XtraGrid.Views.Grid.MasterRowGetRelationNameEventHandler(this.gridMaster_MasterRowGetRelationName);
            this.gridMaster.MasterRowGetRelationCount += new DevExpress.XtraGrid.Views.Grid.MasterRowGetRelationCountEventHandler(this.gridMaster_MasterRowGetRelationCount);
            // 
            // colInspectionID
            // 
            this.colInspectionID.Caption = "Inspection";
            this.colInspectionID.FieldName = "InspectionID";
            this.colInspectionID.MinWidth = 25;
            this.colInspectionID.Name = "colInspectionID";
            this.colInspectionID.OptionsColumn.AllowEdit = false;
            this.colInspectionID.Visible = true;
            this.colInspectionID.VisibleIndex = 0;
            this.colInspectionID.Width = 94;
            // 
            // colDate
            // 
            this.colDate.Caption = "Date";
            this.colDate.FieldName = "Date";
            this.colDate.MinWidth = 25;
            this.colDate.Name = "colDate";
            this.colDate.OptionsColumn.AllowEdit = false;
            this.colDate.Visible = true;
            this.colDate.VisibleIndex = 1;
            this.colDate.Width = 94;
            // 
            // colPipeID
            // 
            this.colPipeID.Caption = "Pipe ID";
            this.colPipeID.FieldName = "PipeID";
            this.colPipeID.MinWidth = 25;
            this.colPipeID.Name = "colPipeID";
            this.colPipeID.OptionsColumn.AllowEdit = false;
            this.colPipeID.Visible = true;
            this.colPipeID.VisibleIndex = 2;
            this.colPipeID.Width = 94;
            // 
            // colUpstream
            // 
            this.colUpstream.Caption = "Upstream MH";
            this.colUpstream.FieldName = "Upstream_MH";
            this.colUpstream.MinWidth = 25;
            this.colUpstream.Name = "colUpstream";
            this.colUpstream.OptionsColumn.AllowEdit = false;
            this.colUpstream.Visible = true;
            this.colUpstream.VisibleIndex = 3;
            this.colUpstream.Width = 94;
            // 
            // colDownstream
            // 
            this.colDownstream.Caption = "Downstream MH";
            this.colDownstream.FieldName = "Downstream_MH";
            this.colDownstream.MinWidth = 25;
            this.colDownstream.Name = "colDownstream";
            this.colDownstream.OptionsColumn.AllowEdit = false;
            this.colDownstream.Visible = true;
            this.colDownstream.VisibleIndex = 4;
            this.colDownstream.Width = 94;
            // 
            // colDirection
            // 
            this.colDirection.Caption = "Direction";
            this.colDirection.FieldName = "Direction";
            this.colDirection.MinWidth = 25;
            this.colDirection.Name = "colDirection";
            this.colDirection.OptionsColumn.AllowEdit = false;
            this.colDirection.Visible = true;
            this.colDirection.VisibleIndex = 5;
            this.colDirection.Width = 94;
            // 
            // colMedia
            // 
            this.colMedia.Caption = "Video";
            this.colMedia.FieldName = "VideoName";
            this.colMedia.MinWidth = 25;
            this.colMedia.Name = "colMedia";
            this.colMedia.Visible = true;
            this.colMedia.VisibleIndex = 6;
            this.colMedia.Width = 94;
            // 
            // colPeakScore
            // 
            this.colPeakScore.Caption = "Peak Score";
            this.colPeakScore.FieldName = "PeakScore";
            this.colPeakScore.MinWidth = 25;
            this.colPeakScore.Name = "colPeakScore";
            this.colPeakScore.OptionsColumn.AllowEdit = false;
            this.colPeakScore.Visible = true;
            this.colPeakScore.VisibleIndex = 7;
            this.colPeakScore.Width = 94;
            // 
            // colQuickScore
            // 
            this.colQuickScore.Caption = "Quick Score";
            this.colQuickScore.FieldName = "QuickScore";
            this.colQuickScore.MinWidth = 25;
            this.colQuickScore.Name = "colQuickScore";
            this.colQuickScore.OptionsColumn.AllowEdit = false;
            this.colQuickScore.Visible = true;
            this.colQuickScore.VisibleIndex = 8;
            this.colQuickScore.Width = 94;
            // 
            // colTotalScore
            // 
            this.colTotalScore.Caption = "Total Score";
            this.colTotalScore.FieldName = "TotalScore";
            this.colTotalScore.MinWidth = 25;
            this.colTotalScore.Name = "colTotalScore";
            this.colTotalScore.OptionsColumn.AllowEdit = false;
            this.colTotalScore.Visible = true;
            this.colTotalScore.VisibleIndex = 9;
            this.colTotalScore.Width = 94;
            // 
            // colMeanScore
            // 
            this.colMeanScore.Caption = "Mean Score";
            this.colMeanScore.FieldName = "MeanScore";
            this.colMeanScore.MinWidth = 25;
            this.colMeanScore.Name = "colMeanScore";
            this.colMeanScore.OptionsColumn.AllowEdit = false;
            this.colMeanScore.Visible = true;
            this.colMeanScore.VisibleIndex = 10;
            this.colMeanScore.Width = 94;
            // 
            // colStructualPeakScore
            // 
            this.colStructualPeakScore.Caption = "Structual Peak Score";
            this.colStructualPeakScore.FieldName = "StructuralPeakScore";
            this.colStructualPeakScore.MinWidth = 25;
            this.colStructualPeakScore.Name = "colStructualPeakScore";
            this.colStructualPeakScore.OptionsColumn.AllowEdit = false;
            this.colStructualPeakScore.Visible = true;
            this.colStructualPeakScore.VisibleIndex = 11;
            this.colStructualPeakScore.Width = 94;
            // 
            // colOMPeakScore
            // 
            this.colOMPeakScore.Caption = "O&M Peak Score";
            this.colOMPeakScore.FieldName = "OMPeakScore";
            this.colOMPeakScore.MinWidth = 25;
            this.colOMPeakScore.Name = "colOMPeakScore";
            this.colOMPeakScore.OptionsColumn.AllowEdit = false;
            this.colOMPeakScore.Visible = true;
            this.colOMPeakScore.VisibleIndex = 12;
            this.colOMPeakScore.Width = 94;
            // 
            // gridColumn1
            // 
            this.gridColumn1.Caption = "Total Draft R&R Cost";
            this.gridColumn1.FieldName = "TotalCost";
            this.gridColumn1.MinWidth = 25;
            this.gridColumn1.Name = "gridColumn1";
            this.gridColumn1.OptionsColumn.AllowEdit = false;
            this.gridColumn1.Visible = true;
            this.gridColumn1.VisibleIndex = 13;
            this.gridColumn1.Width = 94;
            // 
            // wizardControl1
            // 
            this.wizardControl1.Controls.Add(this.welcomeWizardPage1);
            this.wizardControl1.Controls.Add(this.wizardPageQCHeader);
            this.wizardControl1.Controls.Add(this.completionWizardPage1);
            this.wizardControl1.Controls.Add(this.wizardPageQCDetail);
            this.wizardControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizardControl1.ImageOptions.ImageWidth = 216;
            this.wizardControl1.Margin = new System.Windows.Forms.Padding(4);
            this.wizardControl1.MinimumSize = new System.Drawing.Size(117, 123);
            this.wizardControl1.Name = "wizardControl1";
            this.wizardControl1.Pages.AddRange(new DevExpress.XtraWizard.BaseWizardPage[] {
            this.welcomeWizardPage1,
            this.wizardPageQCHeader,
            this.wizardPageQCDetail,
            this.completionWizardPage1});
            this.wizardControl1.Size = new System.Drawing.Size(1106, 622);
            this.wizardControl1.NextClick += new DevExpress.XtraWizard.WizardCommandButtonClickEventHandler(this.wizardControl1_NextClick);
            // 
            // welcomeWizardPage1
            // 
            this.welcomeWizardPage1.Controls.Add(this.panel2);
            this.welcomeWizardPage1.IntroductionText = "This wizard will guide you through the process of inspection data quality control.";
            this.welcomeWizardPage1.Margin = new System.Windows.Forms.Padding(4);
            this.welcomeWizardPage1.Name = "welcomeWizardPage1";
            this.welcomeWizardPage1.Padding = new System.Windows.Forms.Padding(10, 30, 10, 25);
            this.welcomeWizardPage1.Size = new System.Drawing.Size(850, 458);
            this.welcomeWizardPage1.Text = "Welcome to Inspection QC wizard";
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.cmbInspection);
            this.panel2.Controls.Add(this.optPACP);
            this.panel2.Controls.Add(this.label2);
            this.panel2.Controls.Add(this.label3);
            this.panel2.Controls.Add(this.optExisting);
            this.panel2.Controls.Add(this.txtSamplePercent);
            this.panel2.Controls.Add(this.txtPACP);
            this.panel2.Controls.Add(this.btnPACP);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(10, 30);
            this.panel2.Name = "panel2";
            this.panel2.Size = new System.Drawing.Size(830, 403);
            this.panel2.TabIndex = 34;
            // 
            // optPACP
            // 
            this.optPACP.AutoSize = true;
            this.optPACP.Checked = true;
            this.optPACP.Location = new System.Drawing.Point(14, 68);
            this.optPACP.Name = "optPACP";
            this.optPACP.Size = new System.Drawing.Size(134, 24);
            this.optPACP.TabIndex = 4;
            this.optPACP.TabStop = true;
            this.optPACP.Text = "PACP Database:";
            this.optPACP.UseVisualStyleBackColor = true;
            this.optPACP.CheckedChanged += new System.EventHandler(this.optPACP_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(14, 16);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(321, 20);
            this.label2.TabIndex = 9;
            this.label2.Text = "Please specify a data source of inspection data:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(14, 187);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(154, 20);
            this.label3.TabIndex = 33;
            this.label3.Text = "Sampling percentage:";
            // 
            // optExisting
            // 
            this.optExisting.AutoSize = true;
            this.optExisting.Location = new System.Drawing.Point(14, 123);
            this.optExisting.Name = "optExisting";
            this.optExisting.Size = new System.Drawing.Size(156, 24);
            this.optExisting.TabIndex = 5;
            this.optExisting.Text = "Existing inspection:";
            this.optExisting.UseVisualStyleBackColor = true;
            this.optExisting.CheckedChanged += new System.EventHandler(this.optExisting_CheckedChanged);
            // 
            // txtSamplePercent
            // 
            this.txtSamplePercent.Location = new System.Drawing.Point(245, 187);
            this.txtSamplePercent.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtSamplePercent.Name = "txtSamplePercent";
            this.txtSamplePercent.Properties.MaskSettings.Set("MaskManagerType", typeof(DevExpress.Data.Mask.NumericMaskManager));
            this.txtSamplePercent.Properties.MaskSettings.Set("mask", "P");
            this.txtSamplePercent.Size = new System.Drawing.Size(81, 22);
            this.txtSamplePercent.TabIndex = 32;
            // 
            // txtPACP
            // 
            this.txtPACP.Location = new System.Drawing.Point(187, 67);
            this.txtPACP.Name = "txtPACP";
            this.txtPACP.Size = new System.Drawing.Size(475, 27);
            this.txtPACP.TabIndex = 6;
            this.txtPACP.TextChanged += new System.EventHandler(this.txtPACP_TextChanged);
            // 
            // btnPACP
            // 
            this.btnPACP.Location = new System.Drawing.Point(668, 65);
            this.btnPACP.Name = "btnPACP";
            this.btnPACP.Size = new System.Drawing.Size(89, 31);
            this.btnPACP.TabIndex = 7;
            this.btnPACP.Text = "Browse...";
            this.btnPACP.UseVisualStyleBackColor = true;
            this.btnPACP.Click += new System.EventHandler(this.btnPACP_Click);
            // 
            // wizardPageQCHeader
            // 
            this.wizardPageQCHeader.Controls.Add(this.txtInspectionQC);
            this.wizardPageQCHeader.Controls.Add(this.panel1);
            this.wizardPageQCHeader.DescriptionText = "";
            this.wizardPageQCHeader.Margin = new System.Windows.Forms.Padding(4);
            this.wizardPageQCHeader.Name = "wizardPageQCHeader";
            this.wizardPageQCHeader.Padding = new System.Windows.Forms.Padding(10);
            this.wizardPageQCHeader.Size = new System.Drawing.Size(1066, 444);
            this.wizardPageQCHeader.Text = "Check header accuracy";
            // 
            // txtInspectionQC
            // 
            this.txtInspectionQC.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtInspectionQC.Location = new System.Drawing.Point(10, 326);
            this.txtInspectionQC.Name = "txtInspectionQC";
            this.txtInspectionQC.Size = new System.Drawing.Size(1046, 108);
            this.txtInspectionQC.TabIndex = 2;
            this.txtInspectionQC.Text = "";
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.gridInspection);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(10, 10);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(0, 0, 0, 10);
            this.panel1.Size = new System.Drawing.Size(1046, 316);
            this.panel1.TabIndex = 1;
            // 
            // completionWizardPage1
            // 
            this.completionWizardPage1.Controls.Add(this.txtSummary);
            this.completionWizardPage1.FinishText = "You have successfully completed inspection data QC.";
            this.completionWizardPage1.Margin = new System.Windows.Forms.Padding(4);
            this.completionWizardPage1.Name = "completionWizardPage1";
            this.completionWizardPage1.Padding = new System.Windows.Forms.Padding(0, 30, 0, 30);
            this.completionWizardPage1.Size = new System.Drawing.Size(850, 458);
            // 
            // txtSummary
            // 
            this.txtSummary.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtSummary.Location = new System.Drawing.Point(0, 30);
            this.txtSummary.Name = "txtSummary";
            this.txtSummary.Size = new System.Drawing.Size(850, 398);
            this.txtSummary.TabIndex = 2;
            this.txtSummary.Text = "";
            // 
            // wizardPageQCDetail
            // 
            this.wizardPageQCDetail.Controls.Add(this.grid);
            this.wizardPageQCDetail.Controls.Add(this.toolStrip1);
            this.wizardPageQCDetail.DescriptionText = "Verify defact coding in detail table.";
            this.wizardPageQCDetail.Name = "wizardPageQCDetail";
            this.wizardPageQCDetail.Size = new System.Drawing.Size(1066, 444);
            this.wizardPageQCDetail.Text = "Check detail accuracy";
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnZoom,
            this.btnHoloView,
            this.btnGoToDefect});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(1066, 27);
            this.toolStrip1.TabIndex = 17;
            this.toolStrip1.Text = "toolStrip1";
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
            // btnHoloView
            // 
            this.btnHoloView.Image = ((System.Drawing.Image)(resources.GetObject("btnHoloView.Image")));
            this.btnHoloView.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnHoloView.Name = "btnHoloView";
            this.btnHoloView.Size = new System.Drawing.Size(98, 24);
            this.btnHoloView.Text = "HoloView";
            this.btnHoloView.ToolTipText = "Display inspection in HoloView";
            this.btnHoloView.Click += new System.EventHandler(this.btnHoloView_Click);
            // 
            // btnGoToDefect
            // 
            this.btnGoToDefect.Image = ((System.Drawing.Image)(resources.GetObject("btnGoToDefect.Image")));
            this.btnGoToDefect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGoToDefect.Name = "btnGoToDefect";
            this.btnGoToDefect.Size = new System.Drawing.Size(70, 24);
            this.btnGoToDefect.Text = "Pause";
            this.btnGoToDefect.Click += new System.EventHandler(this.btnGoToDefect_Click);
            // 
            // cmbInspection
            // 
            this.cmbInspection.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbInspection.FormattingEnabled = true;
            this.cmbInspection.Location = new System.Drawing.Point(187, 122);
            this.cmbInspection.Name = "cmbInspection";
            this.cmbInspection.Size = new System.Drawing.Size(139, 28);
            this.cmbInspection.TabIndex = 34;
            // 
            // frmInspectionQA
            // 
            this.ClientSize = new System.Drawing.Size(1106, 622);
            this.Controls.Add(this.wizardControl1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Name = "frmInspectionQA";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Inspection Data Quality Control";
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmInspectionQA_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridInspection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewInspection)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridDetail)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridMaster)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl1)).EndInit();
            this.wizardControl1.ResumeLayout(false);
            this.welcomeWizardPage1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtSamplePercent.Properties)).EndInit();
            this.wizardPageQCHeader.ResumeLayout(false);
            this.panel1.ResumeLayout(false);
            this.completionWizardPage1.ResumeLayout(false);
            this.wizardPageQCDetail.ResumeLayout(false);
            this.wizardPageQCDetail.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
        }

        private DevExpress.XtraWizard.WizardControl wizardControl1;
        private DevExpress.XtraWizard.WelcomeWizardPage welcomeWizardPage1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnPACP;
        private System.Windows.Forms.TextBox txtPACP;
        private System.Windows.Forms.RadioButton optExisting;
        private System.Windows.Forms.RadioButton optPACP;
        private DevExpress.XtraWizard.WizardPage wizardPageQCHeader;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RichTextBox txtSpatialRef;
        private System.Windows.Forms.Button btnSelect;
        private System.Windows.Forms.RadioButton optImport;
        private System.Windows.Forms.RadioButton optActiveMap;
        private System.Windows.Forms.RadioButton optUndefined;
        private DevExpress.XtraWizard.CompletionWizardPage completionWizardPage1;
        private DevExpress.XtraWizard.WizardPage wizardPageQCDetail;
        private System.Windows.Forms.Label label3;
        private DevExpress.XtraEditors.TextEdit txtSamplePercent;
        private System.Windows.Forms.RichTextBox txtInspectionQC;
        private System.Windows.Forms.Panel panel1;
        private DevExpress.XtraGrid.GridControl gridInspection;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn2;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn3;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewInspection;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn4;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn5;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn6;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn7;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn8;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn9;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn10;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn11;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn12;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn13;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn14;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn15;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn16;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn17;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.ToolStripButton btnHoloView;
        private DevExpress.XtraGrid.GridControl grid;
        private DevExpress.XtraGrid.Views.Grid.GridView gridDetail;
        private DevExpress.XtraGrid.Columns.GridColumn colInspectionID1;
        private DevExpress.XtraGrid.Columns.GridColumn colCondition;
        private DevExpress.XtraGrid.Views.Grid.GridView gridMaster;
        private DevExpress.XtraGrid.Columns.GridColumn colInspectionID;
        private DevExpress.XtraGrid.Columns.GridColumn colDate;
        private DevExpress.XtraGrid.Columns.GridColumn colPipeID;
        private DevExpress.XtraGrid.Columns.GridColumn colUpstream;
        private DevExpress.XtraGrid.Columns.GridColumn colDownstream;
        private DevExpress.XtraGrid.Columns.GridColumn colDirection;
        private DevExpress.XtraGrid.Columns.GridColumn colMedia;
        private DevExpress.XtraGrid.Columns.GridColumn colPeakScore;
        private DevExpress.XtraGrid.Columns.GridColumn colQuickScore;
        private DevExpress.XtraGrid.Columns.GridColumn colTotalScore;
        private DevExpress.XtraGrid.Columns.GridColumn colMeanScore;
        private DevExpress.XtraGrid.Columns.GridColumn colStructualPeakScore;
        private DevExpress.XtraGrid.Columns.GridColumn colOMPeakScore;
        private DevExpress.XtraGrid.Columns.GridColumn gridColumn1;
        private System.Windows.Forms.RichTextBox txtSummary;
        private System.Windows.Forms.ToolStripButton btnGoToDefect;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.ComboBox cmbInspection;
    }
}
