namespace CyneTra.AssetModule
{
    partial class frmCreateAssetRisk
    {
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCreateAssetRisk));
            this.wizd = new DevExpress.XtraWizard.WizardControl();
            this.welcomeWizardPage1 = new DevExpress.XtraWizard.WelcomeWizardPage();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.optGIS = new System.Windows.Forms.RadioButton();
            this.optML = new System.Windows.Forms.RadioButton();
            this.groupBox4 = new System.Windows.Forms.GroupBox();
            this.chkPeakLOF = new System.Windows.Forms.CheckBox();
            this.chkPeakCOF = new System.Windows.Forms.CheckBox();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.cmbQuery = new System.Windows.Forms.ComboBox();
            this.optScopeSavedQuery = new System.Windows.Forms.RadioButton();
            this.cmbSelection = new System.Windows.Forms.ComboBox();
            this.optScopeSavedSelection = new System.Windows.Forms.RadioButton();
            this.optScopeSelection = new System.Windows.Forms.RadioButton();
            this.optScopeAllAssets = new System.Windows.Forms.RadioButton();
            this.wizardPageCOFResults = new DevExpress.XtraWizard.WizardPage();
            this.gridCOFResults = new DevExpress.XtraGrid.GridControl();
            this.gridViewCOFResults = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.completionWizardPage1 = new DevExpress.XtraWizard.CompletionWizardPage();
            this.gridRisk = new DevExpress.XtraGrid.GridControl();
            this.gridViewRisk = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip3 = new System.Windows.Forms.ToolStrip();
            this.btnCopy = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnMap = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuColorCodeLOF = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuColorCodeCOF = new System.Windows.Forms.ToolStripMenuItem();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.mnuResetMap = new System.Windows.Forms.ToolStripMenuItem();
            this.wizardPageRiskMatrix = new DevExpress.XtraWizard.WizardPage();
            this.txtCOFWeight = new DevExpress.XtraEditors.TextEdit();
            this.txtLOFWeight = new DevExpress.XtraEditors.TextEdit();
            this.lblCOF = new System.Windows.Forms.Label();
            this.lblLOF = new System.Windows.Forms.Label();
            this.chkApplyRiskWeighting = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.optRiskRating = new System.Windows.Forms.RadioButton();
            this.cmbRiskMatrix = new System.Windows.Forms.ComboBox();
            this.lblRiskMatrix = new System.Windows.Forms.Label();
            this.optClassification = new System.Windows.Forms.RadioButton();
            this.optNormalization = new System.Windows.Forms.RadioButton();
            this.panelClassification = new System.Windows.Forms.Panel();
            this.label13 = new System.Windows.Forms.Label();
            this.label11 = new System.Windows.Forms.Label();
            this.lblRest = new System.Windows.Forms.Label();
            this.txtCOFVeryHighBreaker = new DevExpress.XtraEditors.TextEdit();
            this.txtCOFVeryLowBreaker = new DevExpress.XtraEditors.TextEdit();
            this.txtCOFHighBreaker = new DevExpress.XtraEditors.TextEdit();
            this.txtCOFLowBreaker = new DevExpress.XtraEditors.TextEdit();
            this.txtLOFVeryHighBreaker = new DevExpress.XtraEditors.TextEdit();
            this.txtLOFHighBreaker = new DevExpress.XtraEditors.TextEdit();
            this.txtLOFLowBreaker = new DevExpress.XtraEditors.TextEdit();
            this.txtLOFVeryLowBreaker = new DevExpress.XtraEditors.TextEdit();
            this.optDivideByValue = new System.Windows.Forms.RadioButton();
            this.optDivideByPercentage = new System.Windows.Forms.RadioButton();
            this.label5 = new System.Windows.Forms.Label();
            this.txtCOFVeryHigh = new DevExpress.XtraEditors.TextEdit();
            this.txtLOFVeryHigh = new DevExpress.XtraEditors.TextEdit();
            this.lblVeryHigh = new System.Windows.Forms.Label();
            this.txtCOFVeryLow = new DevExpress.XtraEditors.TextEdit();
            this.txtLOFVeryLow = new DevExpress.XtraEditors.TextEdit();
            this.lblVeryLow = new System.Windows.Forms.Label();
            this.txtCOFHigh = new DevExpress.XtraEditors.TextEdit();
            this.txtCOFLow = new DevExpress.XtraEditors.TextEdit();
            this.txtLOFHigh = new DevExpress.XtraEditors.TextEdit();
            this.txtLOFLow = new DevExpress.XtraEditors.TextEdit();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.gridMatrix = new DevExpress.XtraGrid.GridControl();
            this.gridViewMatrix = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.panelRiskRating = new System.Windows.Forms.Panel();
            this.txtBreaker4 = new DevExpress.XtraEditors.TextEdit();
            this.txtBreaker3 = new DevExpress.XtraEditors.TextEdit();
            this.txtBreaker2 = new DevExpress.XtraEditors.TextEdit();
            this.txtBreaker1 = new DevExpress.XtraEditors.TextEdit();
            this.chkAbsoluteScore = new System.Windows.Forms.CheckBox();
            this.label12 = new System.Windows.Forms.Label();
            this.label9 = new System.Windows.Forms.Label();
            this.txtCat4 = new DevExpress.XtraEditors.TextEdit();
            this.label8 = new System.Windows.Forms.Label();
            this.txtCat3 = new DevExpress.XtraEditors.TextEdit();
            this.label7 = new System.Windows.Forms.Label();
            this.txtCat2 = new DevExpress.XtraEditors.TextEdit();
            this.label6 = new System.Windows.Forms.Label();
            this.txtCat1 = new DevExpress.XtraEditors.TextEdit();
            this.label10 = new System.Windows.Forms.Label();
            this.lblRiskScore = new System.Windows.Forms.Label();
            this.lblRating = new System.Windows.Forms.Label();
            this.wizardPageCOFSetup = new DevExpress.XtraWizard.WizardPage();
            this.gridCOFSetup = new DevExpress.XtraGrid.GridControl();
            this.gridViewCOFSetup = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnCOFSelectAll = new System.Windows.Forms.ToolStripButton();
            this.btnCOFAdd = new System.Windows.Forms.ToolStripButton();
            this.btnCOFEdit = new System.Windows.Forms.ToolStripButton();
            this.btnCOFDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnCOFClassify = new System.Windows.Forms.ToolStripButton();
            this.wizardPageLOFSetup = new DevExpress.XtraWizard.WizardPage();
            this.gridLOFSetup = new DevExpress.XtraGrid.GridControl();
            this.gridViewLOFSetup = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.btnLOFSelectAll = new System.Windows.Forms.ToolStripButton();
            this.btnLOFAdd = new System.Windows.Forms.ToolStripButton();
            this.btnLOFEdit = new System.Windows.Forms.ToolStripButton();
            this.btnLOFDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnLOFClassify = new System.Windows.Forms.ToolStripButton();
            this.wizardPageLOFResults = new DevExpress.XtraWizard.WizardPage();
            this.gridLOFResults = new DevExpress.XtraGrid.GridControl();
            this.gridViewLOFResults = new DevExpress.XtraGrid.Views.Grid.GridView();
            ((System.ComponentModel.ISupportInitialize)(this.wizd)).BeginInit();
            this.wizd.SuspendLayout();
            this.welcomeWizardPage1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox4.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.wizardPageCOFResults.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridCOFResults)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewCOFResults)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.completionWizardPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridRisk)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewRisk)).BeginInit();
            this.toolStrip3.SuspendLayout();
            this.wizardPageRiskMatrix.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtCOFWeight.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLOFWeight.Properties)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.panelClassification.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtCOFVeryHighBreaker.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCOFVeryLowBreaker.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCOFHighBreaker.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCOFLowBreaker.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLOFVeryHighBreaker.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLOFHighBreaker.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLOFLowBreaker.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLOFVeryLowBreaker.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCOFVeryHigh.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLOFVeryHigh.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCOFVeryLow.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLOFVeryLow.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCOFHigh.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCOFLow.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLOFHigh.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLOFLow.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridMatrix)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewMatrix)).BeginInit();
            this.panelRiskRating.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtBreaker4.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtBreaker3.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtBreaker2.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtBreaker1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCat4.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCat3.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCat2.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCat1.Properties)).BeginInit();
            this.wizardPageCOFSetup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridCOFSetup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewCOFSetup)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.wizardPageLOFSetup.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridLOFSetup)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewLOFSetup)).BeginInit();
            this.toolStrip2.SuspendLayout();
            this.wizardPageLOFResults.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridLOFResults)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewLOFResults)).BeginInit();
            this.SuspendLayout();
            // 
            // wizd
            // 
            this.wizd.Controls.Add(this.welcomeWizardPage1);
            this.wizd.Controls.Add(this.wizardPageCOFResults);
            this.wizd.Controls.Add(this.completionWizardPage1);
            this.wizd.Controls.Add(this.wizardPageRiskMatrix);
            this.wizd.Controls.Add(this.wizardPageCOFSetup);
            this.wizd.Controls.Add(this.wizardPageLOFSetup);
            this.wizd.Controls.Add(this.wizardPageLOFResults);
            this.wizd.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizd.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("wizd.ImageOptions.Image")));
            this.wizd.ImageOptions.Layout = System.Windows.Forms.ImageLayout.Center;
            this.wizd.Location = new System.Drawing.Point(0, 0);
            this.wizd.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.wizd.MinimumSize = new System.Drawing.Size(100, 125);
            this.wizd.Name = "wizd";
            this.wizd.Pages.AddRange(new DevExpress.XtraWizard.BaseWizardPage[] {
            this.welcomeWizardPage1,
            this.wizardPageLOFSetup,
            this.wizardPageLOFResults,
            this.wizardPageCOFSetup,
            this.wizardPageCOFResults,
            this.wizardPageRiskMatrix,
            this.completionWizardPage1});
            this.wizd.Size = new System.Drawing.Size(903, 699);
            this.wizd.Text = "Risk wizard";
            this.wizd.SelectedPageChanging += new DevExpress.XtraWizard.WizardPageChangingEventHandler(this.wizd_SelectedPageChanging);
            this.wizd.FinishClick += new System.ComponentModel.CancelEventHandler(this.wizd_FinishClick);
            this.wizd.CancelClick += new System.ComponentModel.CancelEventHandler(this.wizd_CancelClick);
            this.wizd.NextClick += new DevExpress.XtraWizard.WizardCommandButtonClickEventHandler(this.wizd_NextClick);
            this.wizd.PrevClick += new DevExpress.XtraWizard.WizardCommandButtonClickEventHandler(this.wizd_PrevClick);
            // 
            // welcomeWizardPage1
            // 
            this.welcomeWizardPage1.Controls.Add(this.groupBox2);
            this.welcomeWizardPage1.Controls.Add(this.groupBox4);
            this.welcomeWizardPage1.Controls.Add(this.groupBox3);
            this.welcomeWizardPage1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.welcomeWizardPage1.Name = "welcomeWizardPage1";
            this.welcomeWizardPage1.Padding = new System.Windows.Forms.Padding(10, 50, 20, 20);
            this.welcomeWizardPage1.Size = new System.Drawing.Size(678, 535);
            this.welcomeWizardPage1.Text = "Select datasource";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.optGIS);
            this.groupBox2.Controls.Add(this.optML);
            this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox2.Location = new System.Drawing.Point(10, 254);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(5);
            this.groupBox2.Size = new System.Drawing.Size(648, 149);
            this.groupBox2.TabIndex = 0;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "LOF Datasource";
            // 
            // optGIS
            // 
            this.optGIS.AutoSize = true;
            this.optGIS.Location = new System.Drawing.Point(17, 70);
            this.optGIS.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.optGIS.Name = "optGIS";
            this.optGIS.Size = new System.Drawing.Size(88, 24);
            this.optGIS.TabIndex = 1;
            this.optGIS.TabStop = true;
            this.optGIS.Text = "GIS Data";
            this.optGIS.UseVisualStyleBackColor = true;
            this.optGIS.CheckedChanged += new System.EventHandler(this.optGIS_CheckedChanged);
            // 
            // optML
            // 
            this.optML.AutoSize = true;
            this.optML.Location = new System.Drawing.Point(17, 29);
            this.optML.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.optML.Name = "optML";
            this.optML.Size = new System.Drawing.Size(120, 24);
            this.optML.TabIndex = 0;
            this.optML.TabStop = true;
            this.optML.Text = "AI/ML Results";
            this.optML.UseVisualStyleBackColor = true;
            this.optML.CheckedChanged += new System.EventHandler(this.optML_CheckedChanged);
            // 
            // groupBox4
            // 
            this.groupBox4.Controls.Add(this.chkPeakLOF);
            this.groupBox4.Controls.Add(this.chkPeakCOF);
            this.groupBox4.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupBox4.Location = new System.Drawing.Point(10, 403);
            this.groupBox4.Name = "groupBox4";
            this.groupBox4.Size = new System.Drawing.Size(648, 112);
            this.groupBox4.TabIndex = 4;
            this.groupBox4.TabStop = false;
            // 
            // chkPeakLOF
            // 
            this.chkPeakLOF.AutoSize = true;
            this.chkPeakLOF.Location = new System.Drawing.Point(16, 35);
            this.chkPeakLOF.Name = "chkPeakLOF";
            this.chkPeakLOF.Size = new System.Drawing.Size(200, 24);
            this.chkPeakLOF.TabIndex = 3;
            this.chkPeakLOF.Text = "Use peak LOF as total LOF";
            this.chkPeakLOF.UseVisualStyleBackColor = true;
            // 
            // chkPeakCOF
            // 
            this.chkPeakCOF.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left;
            this.chkPeakCOF.AutoSize = true;
            this.chkPeakCOF.Location = new System.Drawing.Point(16, 65);
            this.chkPeakCOF.Name = "chkPeakCOF";
            this.chkPeakCOF.Size = new System.Drawing.Size(206, 24);
            this.chkPeakCOF.TabIndex = 4;
            this.chkPeakCOF.Text = "Use peak COF as total COF";
            this.chkPeakCOF.UseVisualStyleBackColor = true;
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.cmbQuery);
            this.groupBox3.Controls.Add(this.optScopeSavedQuery);
            this.groupBox3.Controls.Add(this.cmbSelection);
            this.groupBox3.Controls.Add(this.optScopeSavedSelection);
            this.groupBox3.Controls.Add(this.optScopeSelection);
            this.groupBox3.Controls.Add(this.optScopeAllAssets);
            this.groupBox3.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox3.Location = new System.Drawing.Point(10, 50);
            this.groupBox3.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Padding = new System.Windows.Forms.Padding(5);
            this.groupBox3.Size = new System.Drawing.Size(648, 204);
            this.groupBox3.TabIndex = 3;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Risk Scope";
            // 
            // cmbQuery
            // 
            this.cmbQuery.FormattingEnabled = true;
            this.cmbQuery.Location = new System.Drawing.Point(207, 158);
            this.cmbQuery.Name = "cmbQuery";
            this.cmbQuery.Size = new System.Drawing.Size(178, 28);
            this.cmbQuery.TabIndex = 47;
            // 
            // optScopeSavedQuery
            // 
            this.optScopeSavedQuery.AutoSize = true;
            this.optScopeSavedQuery.Location = new System.Drawing.Point(17, 159);
            this.optScopeSavedQuery.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.optScopeSavedQuery.Name = "optScopeSavedQuery";
            this.optScopeSavedQuery.Size = new System.Drawing.Size(116, 24);
            this.optScopeSavedQuery.TabIndex = 46;
            this.optScopeSavedQuery.TabStop = true;
            this.optScopeSavedQuery.Text = "Saved Query:";
            this.optScopeSavedQuery.UseVisualStyleBackColor = true;
            this.optScopeSavedQuery.CheckedChanged += new System.EventHandler(this.optScopeSavedQuery_CheckedChanged);
            // 
            // cmbSelection
            // 
            this.cmbSelection.FormattingEnabled = true;
            this.cmbSelection.Location = new System.Drawing.Point(207, 114);
            this.cmbSelection.Name = "cmbSelection";
            this.cmbSelection.Size = new System.Drawing.Size(178, 28);
            this.cmbSelection.TabIndex = 43;
            // 
            // optScopeSavedSelection
            // 
            this.optScopeSavedSelection.AutoSize = true;
            this.optScopeSavedSelection.Location = new System.Drawing.Point(19, 115);
            this.optScopeSavedSelection.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.optScopeSavedSelection.Name = "optScopeSavedSelection";
            this.optScopeSavedSelection.Size = new System.Drawing.Size(138, 24);
            this.optScopeSavedSelection.TabIndex = 2;
            this.optScopeSavedSelection.TabStop = true;
            this.optScopeSavedSelection.Text = "Saved Selection:";
            this.optScopeSavedSelection.UseVisualStyleBackColor = true;
            this.optScopeSavedSelection.CheckedChanged += new System.EventHandler(this.optScopeSavedSelection_CheckedChanged);
            // 
            // optScopeSelection
            // 
            this.optScopeSelection.AutoSize = true;
            this.optScopeSelection.Location = new System.Drawing.Point(19, 72);
            this.optScopeSelection.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.optScopeSelection.Name = "optScopeSelection";
            this.optScopeSelection.Size = new System.Drawing.Size(165, 24);
            this.optScopeSelection.TabIndex = 1;
            this.optScopeSelection.TabStop = true;
            this.optScopeSelection.Text = "ArcGIS Pro Selection";
            this.optScopeSelection.UseVisualStyleBackColor = true;
            this.optScopeSelection.CheckedChanged += new System.EventHandler(this.optScopeSelection_CheckedChanged);
            // 
            // optScopeAllAssets
            // 
            this.optScopeAllAssets.AutoSize = true;
            this.optScopeAllAssets.Location = new System.Drawing.Point(19, 31);
            this.optScopeAllAssets.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.optScopeAllAssets.Name = "optScopeAllAssets";
            this.optScopeAllAssets.Size = new System.Drawing.Size(93, 24);
            this.optScopeAllAssets.TabIndex = 0;
            this.optScopeAllAssets.TabStop = true;
            this.optScopeAllAssets.Text = "All Assets";
            this.optScopeAllAssets.UseVisualStyleBackColor = true;
            this.optScopeAllAssets.CheckedChanged += new System.EventHandler(this.optScopeAllAssets_CheckedChanged);
            // 
            // wizardPageCOFResults
            // 
            this.wizardPageCOFResults.Controls.Add(this.gridCOFResults);
            this.wizardPageCOFResults.Controls.Add(this.pictureBox1);
            this.wizardPageCOFResults.DescriptionText = "";
            this.wizardPageCOFResults.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.wizardPageCOFResults.Name = "wizardPageCOFResults";
            this.wizardPageCOFResults.Size = new System.Drawing.Size(863, 521);
            this.wizardPageCOFResults.Text = "COF results";
            // 
            // gridCOFResults
            // 
            this.gridCOFResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridCOFResults.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridCOFResults.Location = new System.Drawing.Point(0, 0);
            this.gridCOFResults.MainView = this.gridViewCOFResults;
            this.gridCOFResults.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridCOFResults.Name = "gridCOFResults";
            this.gridCOFResults.Size = new System.Drawing.Size(863, 521);
            this.gridCOFResults.TabIndex = 11;
            this.gridCOFResults.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewCOFResults});
            // 
            // gridViewCOFResults
            // 
            this.gridViewCOFResults.DetailHeight = 437;
            this.gridViewCOFResults.GridControl = this.gridCOFResults;
            this.gridViewCOFResults.Name = "gridViewCOFResults";
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.pictureBox1.Location = new System.Drawing.Point(0, 0);
            this.pictureBox1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(863, 521);
            this.pictureBox1.TabIndex = 7;
            this.pictureBox1.TabStop = false;
            // 
            // completionWizardPage1
            // 
            this.completionWizardPage1.Controls.Add(this.gridRisk);
            this.completionWizardPage1.Controls.Add(this.toolStrip3);
            this.completionWizardPage1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.completionWizardPage1.Name = "completionWizardPage1";
            this.completionWizardPage1.Size = new System.Drawing.Size(678, 535);
            this.completionWizardPage1.Text = "Risk results";
            // 
            // gridRisk
            // 
            this.gridRisk.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridRisk.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridRisk.Location = new System.Drawing.Point(0, 27);
            this.gridRisk.MainView = this.gridViewRisk;
            this.gridRisk.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridRisk.Name = "gridRisk";
            this.gridRisk.Size = new System.Drawing.Size(678, 508);
            this.gridRisk.TabIndex = 12;
            this.gridRisk.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewRisk});
            // 
            // gridViewRisk
            // 
            this.gridViewRisk.DetailHeight = 437;
            this.gridViewRisk.GridControl = this.gridRisk;
            this.gridViewRisk.Name = "gridViewRisk";
            this.gridViewRisk.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.gridViewRisk_CustomDrawCell);
            this.gridViewRisk.CustomColumnSort += new DevExpress.XtraGrid.Views.Base.CustomColumnSortEventHandler(this.gridViewRisk_CustomColumnSort);
            // 
            // toolStrip3
            // 
            this.toolStrip3.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnCopy,
            this.toolStripSeparator3,
            this.btnZoom,
            this.btnMap});
            this.toolStrip3.Location = new System.Drawing.Point(0, 0);
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.Size = new System.Drawing.Size(678, 27);
            this.toolStrip3.TabIndex = 22;
            this.toolStrip3.Text = "toolStrip3";
            // 
            // btnCopy
            // 
            this.btnCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnCopy.Image")));
            this.btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(67, 24);
            this.btnCopy.Text = "Copy";
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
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
            // btnMap
            // 
            this.btnMap.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuColorCodeLOF,
            this.mnuColorCodeCOF,
            this.toolStripSeparator4,
            this.mnuResetMap});
            this.btnMap.Image = ((System.Drawing.Image)(resources.GetObject("btnMap.Image")));
            this.btnMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMap.Name = "btnMap";
            this.btnMap.Size = new System.Drawing.Size(123, 24);
            this.btnMap.Text = "Color Code";
            this.btnMap.Visible = false;
            this.btnMap.ButtonClick += new System.EventHandler(this.btnMap_Click);
            // 
            // mnuColorCodeLOF
            // 
            this.mnuColorCodeLOF.Name = "mnuColorCodeLOF";
            this.mnuColorCodeLOF.Size = new System.Drawing.Size(198, 26);
            this.mnuColorCodeLOF.Text = "Color Code LOF";
            this.mnuColorCodeLOF.Click += new System.EventHandler(this.mnuColorCodeLOF_Click);
            // 
            // mnuColorCodeCOF
            // 
            this.mnuColorCodeCOF.Name = "mnuColorCodeCOF";
            this.mnuColorCodeCOF.Size = new System.Drawing.Size(198, 26);
            this.mnuColorCodeCOF.Text = "Color Code COF";
            this.mnuColorCodeCOF.Click += new System.EventHandler(this.mnuColorCodeCOF_Click);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(195, 6);
            // 
            // mnuResetMap
            // 
            this.mnuResetMap.Name = "mnuResetMap";
            this.mnuResetMap.Size = new System.Drawing.Size(198, 26);
            this.mnuResetMap.Text = "Reset Map";
            this.mnuResetMap.Click += new System.EventHandler(this.mnuResetMap_Click);
            // 
            // wizardPageRiskMatrix
            // 
            this.wizardPageRiskMatrix.Controls.Add(this.txtCOFWeight);
            this.wizardPageRiskMatrix.Controls.Add(this.txtLOFWeight);
            this.wizardPageRiskMatrix.Controls.Add(this.lblCOF);
            this.wizardPageRiskMatrix.Controls.Add(this.lblLOF);
            this.wizardPageRiskMatrix.Controls.Add(this.chkApplyRiskWeighting);
            this.wizardPageRiskMatrix.Controls.Add(this.groupBox1);
            this.wizardPageRiskMatrix.Controls.Add(this.panelClassification);
            this.wizardPageRiskMatrix.Controls.Add(this.panelRiskRating);
            this.wizardPageRiskMatrix.DescriptionText = "Choose a risk calculation method";
            this.wizardPageRiskMatrix.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.wizardPageRiskMatrix.Name = "wizardPageRiskMatrix";
            this.wizardPageRiskMatrix.Size = new System.Drawing.Size(863, 521);
            this.wizardPageRiskMatrix.Text = "Risk calculation method";
            // 
            // txtCOFWeight
            // 
            this.txtCOFWeight.Location = new System.Drawing.Point(592, 16);
            this.txtCOFWeight.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtCOFWeight.Name = "txtCOFWeight";
            this.txtCOFWeight.Size = new System.Drawing.Size(52, 22);
            this.txtCOFWeight.TabIndex = 41;
            this.txtCOFWeight.EditValueChanged += new System.EventHandler(this.txtCOFWeight_EditValueChanged);
            // 
            // txtLOFWeight
            // 
            this.txtLOFWeight.Location = new System.Drawing.Point(473, 16);
            this.txtLOFWeight.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtLOFWeight.Name = "txtLOFWeight";
            this.txtLOFWeight.Size = new System.Drawing.Size(58, 22);
            this.txtLOFWeight.TabIndex = 40;
            this.txtLOFWeight.EditValueChanged += new System.EventHandler(this.txtLOFWeight_EditValueChanged);
            // 
            // lblCOF
            // 
            this.lblCOF.AutoSize = true;
            this.lblCOF.Location = new System.Drawing.Point(650, 20);
            this.lblCOF.Name = "lblCOF";
            this.lblCOF.Size = new System.Drawing.Size(36, 20);
            this.lblCOF.TabIndex = 39;
            this.lblCOF.Text = "COF";
            // 
            // lblLOF
            // 
            this.lblLOF.AutoSize = true;
            this.lblLOF.Location = new System.Drawing.Point(537, 21);
            this.lblLOF.Name = "lblLOF";
            this.lblLOF.Size = new System.Drawing.Size(55, 20);
            this.lblLOF.TabIndex = 38;
            this.lblLOF.Text = "LOF   +";
            // 
            // chkApplyRiskWeighting
            // 
            this.chkApplyRiskWeighting.AutoSize = true;
            this.chkApplyRiskWeighting.Location = new System.Drawing.Point(255, 16);
            this.chkApplyRiskWeighting.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.chkApplyRiskWeighting.Name = "chkApplyRiskWeighting";
            this.chkApplyRiskWeighting.Size = new System.Drawing.Size(169, 24);
            this.chkApplyRiskWeighting.TabIndex = 37;
            this.chkApplyRiskWeighting.Text = "Apply risk weighting:";
            this.chkApplyRiskWeighting.UseVisualStyleBackColor = true;
            this.chkApplyRiskWeighting.CheckedChanged += new System.EventHandler(this.chkApplyRiskWeighting_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.optRiskRating);
            this.groupBox1.Controls.Add(this.cmbRiskMatrix);
            this.groupBox1.Controls.Add(this.lblRiskMatrix);
            this.groupBox1.Controls.Add(this.optClassification);
            this.groupBox1.Controls.Add(this.optNormalization);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Left;
            this.groupBox1.Location = new System.Drawing.Point(0, 0);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBox1.Size = new System.Drawing.Size(236, 521);
            this.groupBox1.TabIndex = 21;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Risk calculation method";
            // 
            // optRiskRating
            // 
            this.optRiskRating.AutoSize = true;
            this.optRiskRating.Location = new System.Drawing.Point(11, 168);
            this.optRiskRating.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.optRiskRating.Name = "optRiskRating";
            this.optRiskRating.Size = new System.Drawing.Size(99, 24);
            this.optRiskRating.TabIndex = 4;
            this.optRiskRating.TabStop = true;
            this.optRiskRating.Text = "Risk rating";
            this.optRiskRating.UseVisualStyleBackColor = true;
            this.optRiskRating.CheckedChanged += new System.EventHandler(this.optRiskRating_CheckedChanged);
            // 
            // cmbRiskMatrix
            // 
            this.cmbRiskMatrix.FormattingEnabled = true;
            this.cmbRiskMatrix.Location = new System.Drawing.Point(118, 121);
            this.cmbRiskMatrix.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbRiskMatrix.Name = "cmbRiskMatrix";
            this.cmbRiskMatrix.Size = new System.Drawing.Size(83, 28);
            this.cmbRiskMatrix.TabIndex = 3;
            this.cmbRiskMatrix.SelectedIndexChanged += new System.EventHandler(this.cmbRiskMatrix_SelectedIndexChanged);
            // 
            // lblRiskMatrix
            // 
            this.lblRiskMatrix.AutoSize = true;
            this.lblRiskMatrix.Location = new System.Drawing.Point(37, 125);
            this.lblRiskMatrix.Name = "lblRiskMatrix";
            this.lblRiskMatrix.Size = new System.Drawing.Size(84, 20);
            this.lblRiskMatrix.TabIndex = 2;
            this.lblRiskMatrix.Text = "Risk matrix:";
            // 
            // optClassification
            // 
            this.optClassification.AutoSize = true;
            this.optClassification.Location = new System.Drawing.Point(11, 75);
            this.optClassification.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.optClassification.Name = "optClassification";
            this.optClassification.Size = new System.Drawing.Size(121, 24);
            this.optClassification.TabIndex = 1;
            this.optClassification.TabStop = true;
            this.optClassification.Text = "Risk grouping";
            this.optClassification.UseVisualStyleBackColor = true;
            this.optClassification.CheckedChanged += new System.EventHandler(this.optClassification_CheckedChanged);
            // 
            // optNormalization
            // 
            this.optNormalization.AutoSize = true;
            this.optNormalization.Location = new System.Drawing.Point(11, 32);
            this.optNormalization.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.optNormalization.Name = "optNormalization";
            this.optNormalization.Size = new System.Drawing.Size(106, 24);
            this.optNormalization.TabIndex = 0;
            this.optNormalization.TabStop = true;
            this.optNormalization.Text = "Risk scaling";
            this.optNormalization.UseVisualStyleBackColor = true;
            this.optNormalization.CheckedChanged += new System.EventHandler(this.optNormalization_CheckedChanged);
            // 
            // panelClassification
            // 
            this.panelClassification.Controls.Add(this.label13);
            this.panelClassification.Controls.Add(this.label11);
            this.panelClassification.Controls.Add(this.lblRest);
            this.panelClassification.Controls.Add(this.txtCOFVeryHighBreaker);
            this.panelClassification.Controls.Add(this.txtCOFVeryLowBreaker);
            this.panelClassification.Controls.Add(this.txtCOFHighBreaker);
            this.panelClassification.Controls.Add(this.txtCOFLowBreaker);
            this.panelClassification.Controls.Add(this.txtLOFVeryHighBreaker);
            this.panelClassification.Controls.Add(this.txtLOFHighBreaker);
            this.panelClassification.Controls.Add(this.txtLOFLowBreaker);
            this.panelClassification.Controls.Add(this.txtLOFVeryLowBreaker);
            this.panelClassification.Controls.Add(this.optDivideByValue);
            this.panelClassification.Controls.Add(this.optDivideByPercentage);
            this.panelClassification.Controls.Add(this.label5);
            this.panelClassification.Controls.Add(this.txtCOFVeryHigh);
            this.panelClassification.Controls.Add(this.txtLOFVeryHigh);
            this.panelClassification.Controls.Add(this.lblVeryHigh);
            this.panelClassification.Controls.Add(this.txtCOFVeryLow);
            this.panelClassification.Controls.Add(this.txtLOFVeryLow);
            this.panelClassification.Controls.Add(this.lblVeryLow);
            this.panelClassification.Controls.Add(this.txtCOFHigh);
            this.panelClassification.Controls.Add(this.txtCOFLow);
            this.panelClassification.Controls.Add(this.txtLOFHigh);
            this.panelClassification.Controls.Add(this.txtLOFLow);
            this.panelClassification.Controls.Add(this.label4);
            this.panelClassification.Controls.Add(this.label3);
            this.panelClassification.Controls.Add(this.label2);
            this.panelClassification.Controls.Add(this.label1);
            this.panelClassification.Controls.Add(this.gridMatrix);
            this.panelClassification.Location = new System.Drawing.Point(255, 51);
            this.panelClassification.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panelClassification.Name = "panelClassification";
            this.panelClassification.Size = new System.Drawing.Size(597, 455);
            this.panelClassification.TabIndex = 42;
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(506, 420);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(61, 20);
            this.label13.TabIndex = 78;
            this.label13.Text = "The rest";
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(506, 385);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(61, 20);
            this.label11.TabIndex = 77;
            this.label11.Text = "The rest";
            // 
            // lblRest
            // 
            this.lblRest.AutoSize = true;
            this.lblRest.Location = new System.Drawing.Point(494, 360);
            this.lblRest.Name = "lblRest";
            this.lblRest.Size = new System.Drawing.Size(73, 20);
            this.lblRest.TabIndex = 63;
            this.lblRest.Text = "Very High";
            // 
            // txtCOFVeryHighBreaker
            // 
            this.txtCOFVeryHighBreaker.Location = new System.Drawing.Point(397, 420);
            this.txtCOFVeryHighBreaker.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtCOFVeryHighBreaker.Name = "txtCOFVeryHighBreaker";
            this.txtCOFVeryHighBreaker.Size = new System.Drawing.Size(81, 22);
            this.txtCOFVeryHighBreaker.TabIndex = 62;
            // 
            // txtCOFVeryLowBreaker
            // 
            this.txtCOFVeryLowBreaker.Location = new System.Drawing.Point(136, 420);
            this.txtCOFVeryLowBreaker.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtCOFVeryLowBreaker.Name = "txtCOFVeryLowBreaker";
            this.txtCOFVeryLowBreaker.Size = new System.Drawing.Size(81, 22);
            this.txtCOFVeryLowBreaker.TabIndex = 61;
            // 
            // txtCOFHighBreaker
            // 
            this.txtCOFHighBreaker.Location = new System.Drawing.Point(310, 420);
            this.txtCOFHighBreaker.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtCOFHighBreaker.Name = "txtCOFHighBreaker";
            this.txtCOFHighBreaker.Size = new System.Drawing.Size(81, 22);
            this.txtCOFHighBreaker.TabIndex = 60;
            // 
            // txtCOFLowBreaker
            // 
            this.txtCOFLowBreaker.Location = new System.Drawing.Point(223, 420);
            this.txtCOFLowBreaker.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtCOFLowBreaker.Name = "txtCOFLowBreaker";
            this.txtCOFLowBreaker.Size = new System.Drawing.Size(81, 22);
            this.txtCOFLowBreaker.TabIndex = 59;
            // 
            // txtLOFVeryHighBreaker
            // 
            this.txtLOFVeryHighBreaker.Location = new System.Drawing.Point(397, 385);
            this.txtLOFVeryHighBreaker.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtLOFVeryHighBreaker.Name = "txtLOFVeryHighBreaker";
            this.txtLOFVeryHighBreaker.Size = new System.Drawing.Size(81, 22);
            this.txtLOFVeryHighBreaker.TabIndex = 58;
            // 
            // txtLOFHighBreaker
            // 
            this.txtLOFHighBreaker.Location = new System.Drawing.Point(310, 385);
            this.txtLOFHighBreaker.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtLOFHighBreaker.Name = "txtLOFHighBreaker";
            this.txtLOFHighBreaker.Size = new System.Drawing.Size(81, 22);
            this.txtLOFHighBreaker.TabIndex = 57;
            // 
            // txtLOFLowBreaker
            // 
            this.txtLOFLowBreaker.Location = new System.Drawing.Point(223, 385);
            this.txtLOFLowBreaker.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtLOFLowBreaker.Name = "txtLOFLowBreaker";
            this.txtLOFLowBreaker.Size = new System.Drawing.Size(81, 22);
            this.txtLOFLowBreaker.TabIndex = 56;
            // 
            // txtLOFVeryLowBreaker
            // 
            this.txtLOFVeryLowBreaker.Location = new System.Drawing.Point(136, 385);
            this.txtLOFVeryLowBreaker.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtLOFVeryLowBreaker.Name = "txtLOFVeryLowBreaker";
            this.txtLOFVeryLowBreaker.Size = new System.Drawing.Size(81, 22);
            this.txtLOFVeryLowBreaker.TabIndex = 55;
            // 
            // optDivideByValue
            // 
            this.optDivideByValue.AutoSize = true;
            this.optDivideByValue.Location = new System.Drawing.Point(340, 320);
            this.optDivideByValue.Name = "optDivideByValue";
            this.optDivideByValue.Size = new System.Drawing.Size(146, 24);
            this.optDivideByValue.TabIndex = 54;
            this.optDivideByValue.TabStop = true;
            this.optDivideByValue.Text = "By absolute value";
            this.optDivideByValue.UseVisualStyleBackColor = true;
            this.optDivideByValue.CheckedChanged += new System.EventHandler(this.optDivideByValue_CheckedChanged);
            // 
            // optDivideByPercentage
            // 
            this.optDivideByPercentage.AutoSize = true;
            this.optDivideByPercentage.Location = new System.Drawing.Point(136, 320);
            this.optDivideByPercentage.Name = "optDivideByPercentage";
            this.optDivideByPercentage.Size = new System.Drawing.Size(125, 24);
            this.optDivideByPercentage.TabIndex = 53;
            this.optDivideByPercentage.TabStop = true;
            this.optDivideByPercentage.Text = "By percentage";
            this.optDivideByPercentage.UseVisualStyleBackColor = true;
            this.optDivideByPercentage.CheckedChanged += new System.EventHandler(this.optDivideByPercentage_CheckedChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(6, 322);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(124, 20);
            this.label5.TabIndex = 52;
            this.label5.Text = "Dividing method:";
            // 
            // txtCOFVeryHigh
            // 
            this.txtCOFVeryHigh.Location = new System.Drawing.Point(397, 420);
            this.txtCOFVeryHigh.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtCOFVeryHigh.Name = "txtCOFVeryHigh";
            this.txtCOFVeryHigh.Size = new System.Drawing.Size(81, 22);
            this.txtCOFVeryHigh.TabIndex = 51;
            // 
            // txtLOFVeryHigh
            // 
            this.txtLOFVeryHigh.Location = new System.Drawing.Point(397, 385);
            this.txtLOFVeryHigh.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtLOFVeryHigh.Name = "txtLOFVeryHigh";
            this.txtLOFVeryHigh.Size = new System.Drawing.Size(81, 22);
            this.txtLOFVeryHigh.TabIndex = 50;
            // 
            // lblVeryHigh
            // 
            this.lblVeryHigh.AutoSize = true;
            this.lblVeryHigh.Location = new System.Drawing.Point(421, 360);
            this.lblVeryHigh.Name = "lblVeryHigh";
            this.lblVeryHigh.Size = new System.Drawing.Size(41, 20);
            this.lblVeryHigh.TabIndex = 49;
            this.lblVeryHigh.Text = "High";
            // 
            // txtCOFVeryLow
            // 
            this.txtCOFVeryLow.Location = new System.Drawing.Point(136, 420);
            this.txtCOFVeryLow.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtCOFVeryLow.Name = "txtCOFVeryLow";
            this.txtCOFVeryLow.Size = new System.Drawing.Size(81, 22);
            this.txtCOFVeryLow.TabIndex = 48;
            // 
            // txtLOFVeryLow
            // 
            this.txtLOFVeryLow.Location = new System.Drawing.Point(136, 385);
            this.txtLOFVeryLow.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtLOFVeryLow.Name = "txtLOFVeryLow";
            this.txtLOFVeryLow.Size = new System.Drawing.Size(81, 22);
            this.txtLOFVeryLow.TabIndex = 47;
            // 
            // lblVeryLow
            // 
            this.lblVeryLow.AutoSize = true;
            this.lblVeryLow.Location = new System.Drawing.Point(144, 360);
            this.lblVeryLow.Name = "lblVeryLow";
            this.lblVeryLow.Size = new System.Drawing.Size(68, 20);
            this.lblVeryLow.TabIndex = 46;
            this.lblVeryLow.Text = "Very Low";
            // 
            // txtCOFHigh
            // 
            this.txtCOFHigh.Location = new System.Drawing.Point(310, 420);
            this.txtCOFHigh.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtCOFHigh.Name = "txtCOFHigh";
            this.txtCOFHigh.Size = new System.Drawing.Size(81, 22);
            this.txtCOFHigh.TabIndex = 45;
            // 
            // txtCOFLow
            // 
            this.txtCOFLow.Location = new System.Drawing.Point(223, 420);
            this.txtCOFLow.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtCOFLow.Name = "txtCOFLow";
            this.txtCOFLow.Size = new System.Drawing.Size(81, 22);
            this.txtCOFLow.TabIndex = 44;
            // 
            // txtLOFHigh
            // 
            this.txtLOFHigh.Location = new System.Drawing.Point(310, 385);
            this.txtLOFHigh.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtLOFHigh.Name = "txtLOFHigh";
            this.txtLOFHigh.Size = new System.Drawing.Size(81, 22);
            this.txtLOFHigh.TabIndex = 43;
            // 
            // txtLOFLow
            // 
            this.txtLOFLow.Location = new System.Drawing.Point(223, 385);
            this.txtLOFLow.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtLOFLow.Name = "txtLOFLow";
            this.txtLOFLow.Size = new System.Drawing.Size(81, 22);
            this.txtLOFLow.TabIndex = 42;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(325, 360);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(64, 20);
            this.label4.TabIndex = 41;
            this.label4.Text = "Medium";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(240, 360);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(36, 20);
            this.label3.TabIndex = 40;
            this.label3.Text = "Low";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(6, 420);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(124, 20);
            this.label2.TabIndex = 39;
            this.label2.Text = "COF level divider:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 385);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(121, 20);
            this.label1.TabIndex = 38;
            this.label1.Text = "LOF level divider:";
            // 
            // gridMatrix
            // 
            this.gridMatrix.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridMatrix.Location = new System.Drawing.Point(3, 4);
            this.gridMatrix.MainView = this.gridViewMatrix;
            this.gridMatrix.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridMatrix.Name = "gridMatrix";
            this.gridMatrix.Size = new System.Drawing.Size(576, 309);
            this.gridMatrix.TabIndex = 37;
            this.gridMatrix.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewMatrix});
            // 
            // gridViewMatrix
            // 
            this.gridViewMatrix.DetailHeight = 437;
            this.gridViewMatrix.GridControl = this.gridMatrix;
            this.gridViewMatrix.Name = "gridViewMatrix";
            this.gridViewMatrix.CustomDrawCell += new DevExpress.XtraGrid.Views.Base.RowCellCustomDrawEventHandler(this.gridViewMatrix_CustomDrawCell);
            this.gridViewMatrix.CustomRowFilter += new DevExpress.XtraGrid.Views.Base.RowFilterEventHandler(this.gridViewMatrix_CustomRowFilter);
            // 
            // panelRiskRating
            // 
            this.panelRiskRating.Controls.Add(this.txtBreaker4);
            this.panelRiskRating.Controls.Add(this.txtBreaker3);
            this.panelRiskRating.Controls.Add(this.txtBreaker2);
            this.panelRiskRating.Controls.Add(this.txtBreaker1);
            this.panelRiskRating.Controls.Add(this.chkAbsoluteScore);
            this.panelRiskRating.Controls.Add(this.label12);
            this.panelRiskRating.Controls.Add(this.label9);
            this.panelRiskRating.Controls.Add(this.txtCat4);
            this.panelRiskRating.Controls.Add(this.label8);
            this.panelRiskRating.Controls.Add(this.txtCat3);
            this.panelRiskRating.Controls.Add(this.label7);
            this.panelRiskRating.Controls.Add(this.txtCat2);
            this.panelRiskRating.Controls.Add(this.label6);
            this.panelRiskRating.Controls.Add(this.txtCat1);
            this.panelRiskRating.Controls.Add(this.label10);
            this.panelRiskRating.Controls.Add(this.lblRiskScore);
            this.panelRiskRating.Controls.Add(this.lblRating);
            this.panelRiskRating.Location = new System.Drawing.Point(255, 49);
            this.panelRiskRating.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panelRiskRating.Name = "panelRiskRating";
            this.panelRiskRating.Size = new System.Drawing.Size(597, 461);
            this.panelRiskRating.TabIndex = 43;
            // 
            // txtBreaker4
            // 
            this.txtBreaker4.Location = new System.Drawing.Point(133, 206);
            this.txtBreaker4.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtBreaker4.Name = "txtBreaker4";
            this.txtBreaker4.Properties.MaskSettings.Set("MaskManagerType", typeof(DevExpress.Data.Mask.NumericMaskManager));
            this.txtBreaker4.Properties.MaskSettings.Set("MaskManagerSignature", "allowNull=False");
            this.txtBreaker4.Properties.MaskSettings.Set("mask", "f");
            this.txtBreaker4.Size = new System.Drawing.Size(75, 22);
            this.txtBreaker4.TabIndex = 81;
            // 
            // txtBreaker3
            // 
            this.txtBreaker3.Location = new System.Drawing.Point(133, 171);
            this.txtBreaker3.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtBreaker3.Name = "txtBreaker3";
            this.txtBreaker3.Properties.MaskSettings.Set("MaskManagerType", typeof(DevExpress.Data.Mask.NumericMaskManager));
            this.txtBreaker3.Properties.MaskSettings.Set("MaskManagerSignature", "allowNull=False");
            this.txtBreaker3.Properties.MaskSettings.Set("mask", "f");
            this.txtBreaker3.Size = new System.Drawing.Size(75, 22);
            this.txtBreaker3.TabIndex = 80;
            // 
            // txtBreaker2
            // 
            this.txtBreaker2.Location = new System.Drawing.Point(133, 136);
            this.txtBreaker2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtBreaker2.Name = "txtBreaker2";
            this.txtBreaker2.Properties.MaskSettings.Set("MaskManagerType", typeof(DevExpress.Data.Mask.NumericMaskManager));
            this.txtBreaker2.Properties.MaskSettings.Set("MaskManagerSignature", "allowNull=False");
            this.txtBreaker2.Properties.MaskSettings.Set("mask", "f");
            this.txtBreaker2.Size = new System.Drawing.Size(75, 22);
            this.txtBreaker2.TabIndex = 79;
            // 
            // txtBreaker1
            // 
            this.txtBreaker1.Location = new System.Drawing.Point(133, 101);
            this.txtBreaker1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtBreaker1.Name = "txtBreaker1";
            this.txtBreaker1.Properties.MaskSettings.Set("MaskManagerType", typeof(DevExpress.Data.Mask.NumericMaskManager));
            this.txtBreaker1.Properties.MaskSettings.Set("MaskManagerSignature", "allowNull=False");
            this.txtBreaker1.Properties.MaskSettings.Set("mask", "f");
            this.txtBreaker1.Size = new System.Drawing.Size(75, 22);
            this.txtBreaker1.TabIndex = 78;
            // 
            // chkAbsoluteScore
            // 
            this.chkAbsoluteScore.AutoSize = true;
            this.chkAbsoluteScore.Location = new System.Drawing.Point(19, 28);
            this.chkAbsoluteScore.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.chkAbsoluteScore.Name = "chkAbsoluteScore";
            this.chkAbsoluteScore.Size = new System.Drawing.Size(200, 24);
            this.chkAbsoluteScore.TabIndex = 77;
            this.chkAbsoluteScore.Text = "Use absolute score values";
            this.chkAbsoluteScore.UseVisualStyleBackColor = true;
            this.chkAbsoluteScore.CheckedChanged += new System.EventHandler(this.chkAbsoluteScore_CheckedChanged);
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(130, 245);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(61, 20);
            this.label12.TabIndex = 76;
            this.label12.Text = "The rest";
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(16, 245);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(86, 20);
            this.label9.TabIndex = 75;
            this.label9.Text = "Negligible: ";
            // 
            // txtCat4
            // 
            this.txtCat4.Location = new System.Drawing.Point(133, 206);
            this.txtCat4.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtCat4.Name = "txtCat4";
            this.txtCat4.Size = new System.Drawing.Size(75, 22);
            this.txtCat4.TabIndex = 74;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(29, 208);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(39, 20);
            this.label8.TabIndex = 73;
            this.label8.Text = "Low:";
            // 
            // txtCat3
            // 
            this.txtCat3.Location = new System.Drawing.Point(133, 171);
            this.txtCat3.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtCat3.Name = "txtCat3";
            this.txtCat3.Size = new System.Drawing.Size(75, 22);
            this.txtCat3.TabIndex = 72;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(16, 175);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(67, 20);
            this.label7.TabIndex = 71;
            this.label7.Text = "Medium:";
            // 
            // txtCat2
            // 
            this.txtCat2.Location = new System.Drawing.Point(133, 136);
            this.txtCat2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtCat2.Name = "txtCat2";
            this.txtCat2.Size = new System.Drawing.Size(75, 22);
            this.txtCat2.TabIndex = 70;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(29, 138);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(44, 20);
            this.label6.TabIndex = 69;
            this.label6.Text = "High:";
            // 
            // txtCat1
            // 
            this.txtCat1.Location = new System.Drawing.Point(133, 101);
            this.txtCat1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtCat1.Name = "txtCat1";
            this.txtCat1.Size = new System.Drawing.Size(75, 22);
            this.txtCat1.TabIndex = 68;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(16, 105);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(66, 20);
            this.label10.TabIndex = 67;
            this.label10.Text = "Extreme:";
            // 
            // lblRiskScore
            // 
            this.lblRiskScore.AutoSize = true;
            this.lblRiskScore.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.lblRiskScore.Location = new System.Drawing.Point(109, 70);
            this.lblRiskScore.Name = "lblRiskScore";
            this.lblRiskScore.Size = new System.Drawing.Size(124, 16);
            this.lblRiskScore.TabIndex = 66;
            this.lblRiskScore.Text = "Top risk score %";
            // 
            // lblRating
            // 
            this.lblRating.AutoSize = true;
            this.lblRating.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.lblRating.Location = new System.Drawing.Point(20, 70);
            this.lblRating.Name = "lblRating";
            this.lblRating.Size = new System.Drawing.Size(60, 16);
            this.lblRating.TabIndex = 65;
            this.lblRating.Text = "Ratings";
            // 
            // wizardPageCOFSetup
            // 
            this.wizardPageCOFSetup.Controls.Add(this.gridCOFSetup);
            this.wizardPageCOFSetup.Controls.Add(this.toolStrip1);
            this.wizardPageCOFSetup.DescriptionText = "";
            this.wizardPageCOFSetup.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.wizardPageCOFSetup.Name = "wizardPageCOFSetup";
            this.wizardPageCOFSetup.Size = new System.Drawing.Size(863, 521);
            this.wizardPageCOFSetup.Text = "Setup COF criteria";
            // 
            // gridCOFSetup
            // 
            this.gridCOFSetup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridCOFSetup.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridCOFSetup.Location = new System.Drawing.Point(0, 27);
            this.gridCOFSetup.MainView = this.gridViewCOFSetup;
            this.gridCOFSetup.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridCOFSetup.Name = "gridCOFSetup";
            this.gridCOFSetup.Size = new System.Drawing.Size(863, 494);
            this.gridCOFSetup.TabIndex = 12;
            this.gridCOFSetup.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewCOFSetup});
            // 
            // gridViewCOFSetup
            // 
            this.gridViewCOFSetup.DetailHeight = 437;
            this.gridViewCOFSetup.GridControl = this.gridCOFSetup;
            this.gridViewCOFSetup.Name = "gridViewCOFSetup";
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnCOFSelectAll,
            this.btnCOFAdd,
            this.btnCOFEdit,
            this.btnCOFDelete,
            this.toolStripSeparator1,
            this.btnCOFClassify});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(863, 27);
            this.toolStrip1.TabIndex = 11;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnCOFSelectAll
            // 
            this.btnCOFSelectAll.Image = ((System.Drawing.Image)(resources.GetObject("btnCOFSelectAll.Image")));
            this.btnCOFSelectAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCOFSelectAll.Name = "btnCOFSelectAll";
            this.btnCOFSelectAll.Size = new System.Drawing.Size(95, 24);
            this.btnCOFSelectAll.Text = "Select All";
            this.btnCOFSelectAll.Click += new System.EventHandler(this.btnCOFSelectAll_Click);
            // 
            // btnCOFAdd
            // 
            this.btnCOFAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnCOFAdd.Image")));
            this.btnCOFAdd.ImageTransparentColor = System.Drawing.Color.White;
            this.btnCOFAdd.Name = "btnCOFAdd";
            this.btnCOFAdd.Size = new System.Drawing.Size(61, 24);
            this.btnCOFAdd.Text = "Add";
            this.btnCOFAdd.Visible = false;
            this.btnCOFAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnCOFEdit
            // 
            this.btnCOFEdit.Image = ((System.Drawing.Image)(resources.GetObject("btnCOFEdit.Image")));
            this.btnCOFEdit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCOFEdit.Name = "btnCOFEdit";
            this.btnCOFEdit.Size = new System.Drawing.Size(59, 24);
            this.btnCOFEdit.Text = "Edit";
            this.btnCOFEdit.Click += new System.EventHandler(this.btnCOFEdit_Click);
            // 
            // btnCOFDelete
            // 
            this.btnCOFDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnCOFDelete.Image")));
            this.btnCOFDelete.ImageTransparentColor = System.Drawing.Color.White;
            this.btnCOFDelete.Name = "btnCOFDelete";
            this.btnCOFDelete.Size = new System.Drawing.Size(77, 24);
            this.btnCOFDelete.Text = "Delete";
            this.btnCOFDelete.Visible = false;
            this.btnCOFDelete.Click += new System.EventHandler(this.btnCOFDelete_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            this.toolStripSeparator1.Visible = false;
            // 
            // btnCOFClassify
            // 
            this.btnCOFClassify.Image = ((System.Drawing.Image)(resources.GetObject("btnCOFClassify.Image")));
            this.btnCOFClassify.ImageTransparentColor = System.Drawing.Color.White;
            this.btnCOFClassify.Name = "btnCOFClassify";
            this.btnCOFClassify.Size = new System.Drawing.Size(83, 24);
            this.btnCOFClassify.Text = "Scoring";
            this.btnCOFClassify.Visible = false;
            this.btnCOFClassify.Click += new System.EventHandler(this.btnCOFClassify_ClickAsync);
            // 
            // wizardPageLOFSetup
            // 
            this.wizardPageLOFSetup.Controls.Add(this.gridLOFSetup);
            this.wizardPageLOFSetup.Controls.Add(this.toolStrip2);
            this.wizardPageLOFSetup.DescriptionText = "";
            this.wizardPageLOFSetup.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.wizardPageLOFSetup.Name = "wizardPageLOFSetup";
            this.wizardPageLOFSetup.Size = new System.Drawing.Size(863, 521);
            this.wizardPageLOFSetup.Text = "Setup LOF criteria";
            // 
            // gridLOFSetup
            // 
            this.gridLOFSetup.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridLOFSetup.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridLOFSetup.Location = new System.Drawing.Point(0, 27);
            this.gridLOFSetup.MainView = this.gridViewLOFSetup;
            this.gridLOFSetup.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridLOFSetup.Name = "gridLOFSetup";
            this.gridLOFSetup.Size = new System.Drawing.Size(863, 494);
            this.gridLOFSetup.TabIndex = 14;
            this.gridLOFSetup.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewLOFSetup});
            // 
            // gridViewLOFSetup
            // 
            this.gridViewLOFSetup.DetailHeight = 437;
            this.gridViewLOFSetup.GridControl = this.gridLOFSetup;
            this.gridViewLOFSetup.Name = "gridViewLOFSetup";
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnLOFSelectAll,
            this.btnLOFAdd,
            this.btnLOFEdit,
            this.btnLOFDelete,
            this.toolStripSeparator2,
            this.btnLOFClassify});
            this.toolStrip2.Location = new System.Drawing.Point(0, 0);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(863, 27);
            this.toolStrip2.TabIndex = 13;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnLOFSelectAll
            // 
            this.btnLOFSelectAll.Image = ((System.Drawing.Image)(resources.GetObject("btnLOFSelectAll.Image")));
            this.btnLOFSelectAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnLOFSelectAll.Name = "btnLOFSelectAll";
            this.btnLOFSelectAll.Size = new System.Drawing.Size(95, 24);
            this.btnLOFSelectAll.Text = "Select All";
            this.btnLOFSelectAll.Click += new System.EventHandler(this.btnLOFSelectAll_Click);
            // 
            // btnLOFAdd
            // 
            this.btnLOFAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnLOFAdd.Image")));
            this.btnLOFAdd.ImageTransparentColor = System.Drawing.Color.White;
            this.btnLOFAdd.Name = "btnLOFAdd";
            this.btnLOFAdd.Size = new System.Drawing.Size(61, 24);
            this.btnLOFAdd.Text = "Add";
            this.btnLOFAdd.Visible = false;
            this.btnLOFAdd.Click += new System.EventHandler(this.btnLOFAdd_Click);
            // 
            // btnLOFEdit
            // 
            this.btnLOFEdit.Image = ((System.Drawing.Image)(resources.GetObject("btnLOFEdit.Image")));
            this.btnLOFEdit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnLOFEdit.Name = "btnLOFEdit";
            this.btnLOFEdit.Size = new System.Drawing.Size(59, 24);
            this.btnLOFEdit.Text = "Edit";
            this.btnLOFEdit.Click += new System.EventHandler(this.btnLOFEdit_Click);
            // 
            // btnLOFDelete
            // 
            this.btnLOFDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnLOFDelete.Image")));
            this.btnLOFDelete.ImageTransparentColor = System.Drawing.Color.White;
            this.btnLOFDelete.Name = "btnLOFDelete";
            this.btnLOFDelete.Size = new System.Drawing.Size(77, 24);
            this.btnLOFDelete.Text = "Delete";
            this.btnLOFDelete.Visible = false;
            this.btnLOFDelete.Click += new System.EventHandler(this.btnLOFDelete_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            this.toolStripSeparator2.Visible = false;
            // 
            // btnLOFClassify
            // 
            this.btnLOFClassify.Image = ((System.Drawing.Image)(resources.GetObject("btnLOFClassify.Image")));
            this.btnLOFClassify.ImageTransparentColor = System.Drawing.Color.White;
            this.btnLOFClassify.Name = "btnLOFClassify";
            this.btnLOFClassify.Size = new System.Drawing.Size(83, 24);
            this.btnLOFClassify.Text = "Scoring";
            this.btnLOFClassify.Visible = false;
            this.btnLOFClassify.Click += new System.EventHandler(this.btnLOFClassify_ClickAsync);
            // 
            // wizardPageLOFResults
            // 
            this.wizardPageLOFResults.Controls.Add(this.gridLOFResults);
            this.wizardPageLOFResults.DescriptionText = "Display LOF results.  Note: LOF results will be normalized as 0 to 1 during risk " +
    "calculation.";
            this.wizardPageLOFResults.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.wizardPageLOFResults.Name = "wizardPageLOFResults";
            this.wizardPageLOFResults.Size = new System.Drawing.Size(863, 521);
            this.wizardPageLOFResults.Text = "LOF results";
            // 
            // gridLOFResults
            // 
            this.gridLOFResults.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridLOFResults.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridLOFResults.Location = new System.Drawing.Point(0, 0);
            this.gridLOFResults.MainView = this.gridViewLOFResults;
            this.gridLOFResults.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.gridLOFResults.Name = "gridLOFResults";
            this.gridLOFResults.Size = new System.Drawing.Size(863, 521);
            this.gridLOFResults.TabIndex = 12;
            this.gridLOFResults.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewLOFResults});
            // 
            // gridViewLOFResults
            // 
            this.gridViewLOFResults.DetailHeight = 437;
            this.gridViewLOFResults.GridControl = this.gridLOFResults;
            this.gridViewLOFResults.Name = "gridViewLOFResults";
            // 
            // frmCreateAssetRisk
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(903, 699);
            this.Controls.Add(this.wizd);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmCreateAssetRisk";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Risk Calculation";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmCreateAssetRisk_FormClosing);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmCreateAssetRisk_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.wizd)).EndInit();
            this.wizd.ResumeLayout(false);
            this.welcomeWizardPage1.ResumeLayout(false);
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox4.ResumeLayout(false);
            this.groupBox4.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.wizardPageCOFResults.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridCOFResults)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewCOFResults)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.completionWizardPage1.ResumeLayout(false);
            this.completionWizardPage1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridRisk)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewRisk)).EndInit();
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.wizardPageRiskMatrix.ResumeLayout(false);
            this.wizardPageRiskMatrix.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtCOFWeight.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLOFWeight.Properties)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.panelClassification.ResumeLayout(false);
            this.panelClassification.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtCOFVeryHighBreaker.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCOFVeryLowBreaker.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCOFHighBreaker.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCOFLowBreaker.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLOFVeryHighBreaker.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLOFHighBreaker.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLOFLowBreaker.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLOFVeryLowBreaker.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCOFVeryHigh.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLOFVeryHigh.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCOFVeryLow.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLOFVeryLow.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCOFHigh.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCOFLow.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLOFHigh.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtLOFLow.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridMatrix)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewMatrix)).EndInit();
            this.panelRiskRating.ResumeLayout(false);
            this.panelRiskRating.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtBreaker4.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtBreaker3.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtBreaker2.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtBreaker1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCat4.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCat3.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCat2.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCat1.Properties)).EndInit();
            this.wizardPageCOFSetup.ResumeLayout(false);
            this.wizardPageCOFSetup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridCOFSetup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewCOFSetup)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.wizardPageLOFSetup.ResumeLayout(false);
            this.wizardPageLOFSetup.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridLOFSetup)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewLOFSetup)).EndInit();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.wizardPageLOFResults.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridLOFResults)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewLOFResults)).EndInit();
            this.ResumeLayout(false);

        }
    }
}
