namespace CyneTra.AssetModule
{
    partial class frmAssetRegistration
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAssetRegistration));
            this.wizd = new DevExpress.XtraWizard.WizardControl();
            this.welcomeWizardPage1 = new DevExpress.XtraWizard.WelcomeWizardPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.btnBrowse = new System.Windows.Forms.ToolStripButton();
            this.btnUpload = new System.Windows.Forms.ToolStripButton();
            this.btnDownload = new System.Windows.Forms.ToolStripButton();
            this.btnSyncData = new System.Windows.Forms.ToolStripButton();
            this.chkAssetDataLock = new System.Windows.Forms.CheckBox();
            this.chkLogChanges = new System.Windows.Forms.CheckBox();
            this.label17 = new System.Windows.Forms.Label();
            this.txtDataLocation = new System.Windows.Forms.TextBox();
            this.panel1 = new System.Windows.Forms.Panel();
            this.cmbAssetCategory = new System.Windows.Forms.ComboBox();
            this.cmbUnitType = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label15 = new System.Windows.Forms.Label();
            this.label14 = new System.Windows.Forms.Label();
            this.cmbReferenceYear = new System.Windows.Forms.ComboBox();
            this.wizardPage1 = new DevExpress.XtraWizard.WizardPage();
            this.cmbIDField10 = new System.Windows.Forms.ComboBox();
            this.cmbIDField9 = new System.Windows.Forms.ComboBox();
            this.lstAssetLayer10 = new System.Windows.Forms.ListBox();
            this.lstAssetLayer9 = new System.Windows.Forms.ListBox();
            this.frmOptionalFields = new System.Windows.Forms.GroupBox();
            this.cmbDepthField = new System.Windows.Forms.ComboBox();
            this.label16 = new System.Windows.Forms.Label();
            this.cmbMaterialField = new System.Windows.Forms.ComboBox();
            this.lblMaterialField = new System.Windows.Forms.Label();
            this.cmbInstllYearField = new System.Windows.Forms.ComboBox();
            this.lblInstallYearField = new System.Windows.Forms.Label();
            this.cmbLengthField = new System.Windows.Forms.ComboBox();
            this.lblLengthField = new System.Windows.Forms.Label();
            this.cmbDiameterField = new System.Windows.Forms.ComboBox();
            this.lblDiameterField = new System.Windows.Forms.Label();
            this.cmbDiameterField0 = new System.Windows.Forms.ComboBox();
            this.cmbMaterialField0 = new System.Windows.Forms.ComboBox();
            this.cmbInstllYearField0 = new System.Windows.Forms.ComboBox();
            this.cmbLengthField0 = new System.Windows.Forms.ComboBox();
            this.cmbDepthField0 = new System.Windows.Forms.ComboBox();
            this.cmbIDField8 = new System.Windows.Forms.ComboBox();
            this.cmbIDField7 = new System.Windows.Forms.ComboBox();
            this.cmbIDField6 = new System.Windows.Forms.ComboBox();
            this.lstAssetLayer8 = new System.Windows.Forms.ListBox();
            this.lstAssetLayer7 = new System.Windows.Forms.ListBox();
            this.lstAssetLayer6 = new System.Windows.Forms.ListBox();
            this.cmbToIDField = new System.Windows.Forms.ComboBox();
            this.cmbIDField5 = new System.Windows.Forms.ComboBox();
            this.cmbIDField4 = new System.Windows.Forms.ComboBox();
            this.cmbIDField3 = new System.Windows.Forms.ComboBox();
            this.cmbIDField1 = new System.Windows.Forms.ComboBox();
            this.lstAssetLayer5 = new System.Windows.Forms.ListBox();
            this.lstAssetLayer4 = new System.Windows.Forms.ListBox();
            this.lstAssetLayer3 = new System.Windows.Forms.ListBox();
            this.lstAssetLayer2 = new System.Windows.Forms.ListBox();
            this.lstAssetLayer1 = new System.Windows.Forms.ListBox();
            this.lstAssetLayer0 = new System.Windows.Forms.ListBox();
            this.cmbIDField2 = new System.Windows.Forms.ComboBox();
            this.lblToIDField = new System.Windows.Forms.Label();
            this.cmbFromIDField = new System.Windows.Forms.ComboBox();
            this.lblFromIDFld = new System.Windows.Forms.Label();
            this.cmbIDField0 = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.chkShowLayerDataSourcePath = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.lstAssetType = new System.Windows.Forms.ListBox();
            this.completionWizardPage1 = new DevExpress.XtraWizard.CompletionWizardPage();
            this.wizardPage2 = new DevExpress.XtraWizard.WizardPage();
            this.grpModel = new System.Windows.Forms.GroupBox();
            this.btnModelFile = new System.Windows.Forms.Button();
            this.txtModelFile = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.optModelWaterGEM = new System.Windows.Forms.RadioButton();
            this.optModelInfoWater = new System.Windows.Forms.RadioButton();
            this.optModelEpanet = new System.Windows.Forms.RadioButton();
            this.wizardPage3 = new DevExpress.XtraWizard.WizardPage();
            this.txtCMMSPassword = new System.Windows.Forms.TextBox();
            this.label9 = new System.Windows.Forms.Label();
            this.txtCMMSUser = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.txtCMMSServer = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.label6 = new System.Windows.Forms.Label();
            this.cmbCMMSVendor = new System.Windows.Forms.ComboBox();
            this.wizardPage4 = new DevExpress.XtraWizard.WizardPage();
            this.textBox1 = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.textBox2 = new System.Windows.Forms.TextBox();
            this.label11 = new System.Windows.Forms.Label();
            this.textBox3 = new System.Windows.Forms.TextBox();
            this.label12 = new System.Windows.Forms.Label();
            this.label13 = new System.Windows.Forms.Label();
            this.cmbRealTimeType = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.wizd)).BeginInit();
            this.wizd.SuspendLayout();
            this.welcomeWizardPage1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            this.panel1.SuspendLayout();
            this.wizardPage1.SuspendLayout();
            this.frmOptionalFields.SuspendLayout();
            this.wizardPage2.SuspendLayout();
            this.grpModel.SuspendLayout();
            this.wizardPage3.SuspendLayout();
            this.wizardPage4.SuspendLayout();
            this.SuspendLayout();
            // 
            // wizd
            // 
            this.wizd.Controls.Add(this.welcomeWizardPage1);
            this.wizd.Controls.Add(this.wizardPage1);
            this.wizd.Controls.Add(this.completionWizardPage1);
            this.wizd.Controls.Add(this.wizardPage2);
            this.wizd.Controls.Add(this.wizardPage3);
            this.wizd.Controls.Add(this.wizardPage4);
            this.wizd.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizd.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("wizd.ImageOptions.Image")));
            this.wizd.ImageOptions.ImageWidth = 247;
            this.wizd.ImageOptions.Layout = System.Windows.Forms.ImageLayout.Zoom;
            this.wizd.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.wizd.MinimumSize = new System.Drawing.Size(133, 154);
            this.wizd.Name = "wizd";
            this.wizd.Pages.AddRange(new DevExpress.XtraWizard.BaseWizardPage[] {
            this.welcomeWizardPage1,
            this.wizardPage1,
            this.wizardPage2,
            this.wizardPage3,
            this.wizardPage4,
            this.completionWizardPage1});
            this.wizd.Size = new System.Drawing.Size(1070, 649);
            this.wizd.FinishClick += new System.ComponentModel.CancelEventHandler(this.wizd_FinishClick);
            // 
            // welcomeWizardPage1
            // 
            this.welcomeWizardPage1.Controls.Add(this.groupBox1);
            this.welcomeWizardPage1.Controls.Add(this.panel1);
            this.welcomeWizardPage1.IntroductionText = "This wizard will guide you to register your existing asset data resource.";
            this.welcomeWizardPage1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.welcomeWizardPage1.Name = "welcomeWizardPage1";
            this.welcomeWizardPage1.Padding = new System.Windows.Forms.Padding(5, 30, 5, 30);
            this.welcomeWizardPage1.Size = new System.Drawing.Size(783, 485);
            this.welcomeWizardPage1.Text = "Asset Registration Wizard";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.toolStrip2);
            this.groupBox1.Controls.Add(this.chkAssetDataLock);
            this.groupBox1.Controls.Add(this.chkLogChanges);
            this.groupBox1.Controls.Add(this.label17);
            this.groupBox1.Controls.Add(this.txtDataLocation);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(5, 211);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.groupBox1.Size = new System.Drawing.Size(773, 244);
            this.groupBox1.TabIndex = 2;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Multi-User Environment (Optional)";
            // 
            // toolStrip2
            // 
            this.toolStrip2.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnBrowse,
            this.btnUpload,
            this.btnDownload,
            this.btnSyncData});
            this.toolStrip2.Location = new System.Drawing.Point(621, 43);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(129, 27);
            this.toolStrip2.TabIndex = 46;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnBrowse
            // 
            this.btnBrowse.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnBrowse.Image = ((System.Drawing.Image)(resources.GetObject("btnBrowse.Image")));
            this.btnBrowse.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(29, 24);
            this.btnBrowse.Text = "Browse";
            this.btnBrowse.ToolTipText = "Select a centralized data location";
            this.btnBrowse.Click += new System.EventHandler(this.btnDataLocation_Click);
            // 
            // btnUpload
            // 
            this.btnUpload.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnUpload.Image = ((System.Drawing.Image)(resources.GetObject("btnUpload.Image")));
            this.btnUpload.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnUpload.Name = "btnUpload";
            this.btnUpload.Size = new System.Drawing.Size(29, 24);
            this.btnUpload.Text = "Upload";
            this.btnUpload.ToolTipText = "Upload the project data to the centralized location";
            this.btnUpload.Click += new System.EventHandler(this.btnUpload_Click);
            // 
            // btnDownload
            // 
            this.btnDownload.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDownload.Image = ((System.Drawing.Image)(resources.GetObject("btnDownload.Image")));
            this.btnDownload.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDownload.Name = "btnDownload";
            this.btnDownload.Size = new System.Drawing.Size(29, 24);
            this.btnDownload.Text = "Download";
            this.btnDownload.ToolTipText = "Download the project data to a local drive.";
            this.btnDownload.Click += new System.EventHandler(this.btnDownload_Click);
            // 
            // btnSyncData
            // 
            this.btnSyncData.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSyncData.Image = ((System.Drawing.Image)(resources.GetObject("btnSyncData.Image")));
            this.btnSyncData.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSyncData.Name = "btnSyncData";
            this.btnSyncData.Size = new System.Drawing.Size(29, 24);
            this.btnSyncData.Text = "Sync";
            this.btnSyncData.ToolTipText = "Synchronize project data";
            this.btnSyncData.Click += new System.EventHandler(this.btnSync_Click);
            // 
            // chkAssetDataLock
            // 
            this.chkAssetDataLock.AutoSize = true;
            this.chkAssetDataLock.Location = new System.Drawing.Point(19, 150);
            this.chkAssetDataLock.Name = "chkAssetDataLock";
            this.chkAssetDataLock.Size = new System.Drawing.Size(287, 24);
            this.chkAssetDataLock.TabIndex = 44;
            this.chkAssetDataLock.Text = "Create editing lock on inspection data ";
            this.chkAssetDataLock.UseVisualStyleBackColor = true;
            // 
            // chkLogChanges
            // 
            this.chkLogChanges.AutoSize = true;
            this.chkLogChanges.Location = new System.Drawing.Point(18, 106);
            this.chkLogChanges.Name = "chkLogChanges";
            this.chkLogChanges.Size = new System.Drawing.Size(165, 24);
            this.chkLogChanges.TabIndex = 43;
            this.chkLogChanges.Text = "Log project changes";
            this.chkLogChanges.UseVisualStyleBackColor = true;
            // 
            // label17
            // 
            this.label17.AutoSize = true;
            this.label17.Location = new System.Drawing.Point(19, 43);
            this.label17.Name = "label17";
            this.label17.Size = new System.Drawing.Size(179, 20);
            this.label17.TabIndex = 39;
            this.label17.Text = "Centralized data location:";
            // 
            // txtDataLocation
            // 
            this.txtDataLocation.Location = new System.Drawing.Point(270, 43);
            this.txtDataLocation.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtDataLocation.Name = "txtDataLocation";
            this.txtDataLocation.Size = new System.Drawing.Size(348, 27);
            this.txtDataLocation.TabIndex = 40;
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.cmbAssetCategory);
            this.panel1.Controls.Add(this.cmbUnitType);
            this.panel1.Controls.Add(this.label1);
            this.panel1.Controls.Add(this.label15);
            this.panel1.Controls.Add(this.label14);
            this.panel1.Controls.Add(this.cmbReferenceYear);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel1.Location = new System.Drawing.Point(5, 30);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(773, 181);
            this.panel1.TabIndex = 11;
            // 
            // cmbAssetCategory
            // 
            this.cmbAssetCategory.FormattingEnabled = true;
            this.cmbAssetCategory.Location = new System.Drawing.Point(270, 20);
            this.cmbAssetCategory.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbAssetCategory.Name = "cmbAssetCategory";
            this.cmbAssetCategory.Size = new System.Drawing.Size(228, 28);
            this.cmbAssetCategory.TabIndex = 0;
            this.cmbAssetCategory.Visible = false;
            // 
            // cmbUnitType
            // 
            this.cmbUnitType.FormattingEnabled = true;
            this.cmbUnitType.Location = new System.Drawing.Point(270, 117);
            this.cmbUnitType.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbUnitType.Name = "cmbUnitType";
            this.cmbUnitType.Size = new System.Drawing.Size(228, 28);
            this.cmbUnitType.TabIndex = 10;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(19, 24);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(184, 20);
            this.label1.TabIndex = 1;
            this.label1.Text = "Choose an Asset Category:";
            this.label1.Visible = false;
            // 
            // label15
            // 
            this.label15.AutoSize = true;
            this.label15.Location = new System.Drawing.Point(18, 121);
            this.label15.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label15.Name = "label15";
            this.label15.Size = new System.Drawing.Size(123, 20);
            this.label15.TabIndex = 9;
            this.label15.Text = "Default unit type:";
            // 
            // label14
            // 
            this.label14.AutoSize = true;
            this.label14.Location = new System.Drawing.Point(18, 83);
            this.label14.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label14.Name = "label14";
            this.label14.Size = new System.Drawing.Size(214, 20);
            this.label14.TabIndex = 7;
            this.label14.Text = "Please specify a reference year:";
            // 
            // cmbReferenceYear
            // 
            this.cmbReferenceYear.FormattingEnabled = true;
            this.cmbReferenceYear.Location = new System.Drawing.Point(270, 79);
            this.cmbReferenceYear.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbReferenceYear.Name = "cmbReferenceYear";
            this.cmbReferenceYear.Size = new System.Drawing.Size(228, 28);
            this.cmbReferenceYear.TabIndex = 8;
            // 
            // wizardPage1
            // 
            this.wizardPage1.Controls.Add(this.cmbIDField10);
            this.wizardPage1.Controls.Add(this.cmbIDField9);
            this.wizardPage1.Controls.Add(this.lstAssetLayer10);
            this.wizardPage1.Controls.Add(this.lstAssetLayer9);
            this.wizardPage1.Controls.Add(this.frmOptionalFields);
            this.wizardPage1.Controls.Add(this.cmbIDField8);
            this.wizardPage1.Controls.Add(this.cmbIDField7);
            this.wizardPage1.Controls.Add(this.cmbIDField6);
            this.wizardPage1.Controls.Add(this.lstAssetLayer8);
            this.wizardPage1.Controls.Add(this.lstAssetLayer7);
            this.wizardPage1.Controls.Add(this.lstAssetLayer6);
            this.wizardPage1.Controls.Add(this.cmbToIDField);
            this.wizardPage1.Controls.Add(this.cmbIDField5);
            this.wizardPage1.Controls.Add(this.cmbIDField4);
            this.wizardPage1.Controls.Add(this.cmbIDField3);
            this.wizardPage1.Controls.Add(this.cmbIDField1);
            this.wizardPage1.Controls.Add(this.lstAssetLayer5);
            this.wizardPage1.Controls.Add(this.lstAssetLayer4);
            this.wizardPage1.Controls.Add(this.lstAssetLayer3);
            this.wizardPage1.Controls.Add(this.lstAssetLayer2);
            this.wizardPage1.Controls.Add(this.lstAssetLayer1);
            this.wizardPage1.Controls.Add(this.lstAssetLayer0);
            this.wizardPage1.Controls.Add(this.cmbIDField2);
            this.wizardPage1.Controls.Add(this.lblToIDField);
            this.wizardPage1.Controls.Add(this.cmbFromIDField);
            this.wizardPage1.Controls.Add(this.lblFromIDFld);
            this.wizardPage1.Controls.Add(this.cmbIDField0);
            this.wizardPage1.Controls.Add(this.label4);
            this.wizardPage1.Controls.Add(this.label3);
            this.wizardPage1.Controls.Add(this.chkShowLayerDataSourcePath);
            this.wizardPage1.Controls.Add(this.label2);
            this.wizardPage1.Controls.Add(this.lstAssetType);
            this.wizardPage1.DescriptionText = "Map your asset data to AquaTwin data model";
            this.wizardPage1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.wizardPage1.Name = "wizardPage1";
            this.wizardPage1.Size = new System.Drawing.Size(1030, 471);
            this.wizardPage1.Text = "Data Mapping";
            // 
            // cmbIDField10
            // 
            this.cmbIDField10.FormattingEnabled = true;
            this.cmbIDField10.Location = new System.Drawing.Point(709, 49);
            this.cmbIDField10.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbIDField10.Name = "cmbIDField10";
            this.cmbIDField10.Size = new System.Drawing.Size(255, 28);
            this.cmbIDField10.TabIndex = 39;
            // 
            // cmbIDField9
            // 
            this.cmbIDField9.FormattingEnabled = true;
            this.cmbIDField9.Location = new System.Drawing.Point(709, 49);
            this.cmbIDField9.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbIDField9.Name = "cmbIDField9";
            this.cmbIDField9.Size = new System.Drawing.Size(255, 28);
            this.cmbIDField9.TabIndex = 38;
            // 
            // lstAssetLayer10
            // 
            this.lstAssetLayer10.FormattingEnabled = true;
            this.lstAssetLayer10.ItemHeight = 20;
            this.lstAssetLayer10.Location = new System.Drawing.Point(203, 49);
            this.lstAssetLayer10.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.lstAssetLayer10.Name = "lstAssetLayer10";
            this.lstAssetLayer10.Size = new System.Drawing.Size(300, 404);
            this.lstAssetLayer10.TabIndex = 37;
            this.lstAssetLayer10.SelectedIndexChanged += new System.EventHandler(this.lstAssetLayer10_SelectedIndexChanged);
            // 
            // lstAssetLayer9
            // 
            this.lstAssetLayer9.FormattingEnabled = true;
            this.lstAssetLayer9.ItemHeight = 20;
            this.lstAssetLayer9.Location = new System.Drawing.Point(203, 49);
            this.lstAssetLayer9.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.lstAssetLayer9.Name = "lstAssetLayer9";
            this.lstAssetLayer9.Size = new System.Drawing.Size(300, 404);
            this.lstAssetLayer9.TabIndex = 36;
            this.lstAssetLayer9.SelectedIndexChanged += new System.EventHandler(this.lstAssetLayer9_SelectedIndexChanged);
            // 
            // frmOptionalFields
            // 
            this.frmOptionalFields.Controls.Add(this.cmbDepthField);
            this.frmOptionalFields.Controls.Add(this.label16);
            this.frmOptionalFields.Controls.Add(this.cmbMaterialField);
            this.frmOptionalFields.Controls.Add(this.lblMaterialField);
            this.frmOptionalFields.Controls.Add(this.cmbInstllYearField);
            this.frmOptionalFields.Controls.Add(this.lblInstallYearField);
            this.frmOptionalFields.Controls.Add(this.cmbLengthField);
            this.frmOptionalFields.Controls.Add(this.lblLengthField);
            this.frmOptionalFields.Controls.Add(this.cmbDiameterField);
            this.frmOptionalFields.Controls.Add(this.lblDiameterField);
            this.frmOptionalFields.Controls.Add(this.cmbDiameterField0);
            this.frmOptionalFields.Controls.Add(this.cmbMaterialField0);
            this.frmOptionalFields.Controls.Add(this.cmbInstllYearField0);
            this.frmOptionalFields.Controls.Add(this.cmbLengthField0);
            this.frmOptionalFields.Controls.Add(this.cmbDepthField0);
            this.frmOptionalFields.Location = new System.Drawing.Point(519, 176);
            this.frmOptionalFields.Name = "frmOptionalFields";
            this.frmOptionalFields.Size = new System.Drawing.Size(481, 254);
            this.frmOptionalFields.TabIndex = 35;
            this.frmOptionalFields.TabStop = false;
            this.frmOptionalFields.Text = "Optional Fields";
            // 
            // cmbDepthField
            // 
            this.cmbDepthField.FormattingEnabled = true;
            this.cmbDepthField.Location = new System.Drawing.Point(190, 189);
            this.cmbDepthField.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbDepthField.Name = "cmbDepthField";
            this.cmbDepthField.Size = new System.Drawing.Size(255, 28);
            this.cmbDepthField.TabIndex = 44;
            // 
            // label16
            // 
            this.label16.AutoSize = true;
            this.label16.Location = new System.Drawing.Point(12, 192);
            this.label16.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label16.Name = "label16";
            this.label16.Size = new System.Drawing.Size(132, 20);
            this.label16.TabIndex = 43;
            this.label16.Text = "Buried depth field:";
            // 
            // cmbMaterialField
            // 
            this.cmbMaterialField.FormattingEnabled = true;
            this.cmbMaterialField.Location = new System.Drawing.Point(190, 75);
            this.cmbMaterialField.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbMaterialField.Name = "cmbMaterialField";
            this.cmbMaterialField.Size = new System.Drawing.Size(255, 28);
            this.cmbMaterialField.TabIndex = 42;
            // 
            // lblMaterialField
            // 
            this.lblMaterialField.AutoSize = true;
            this.lblMaterialField.Location = new System.Drawing.Point(12, 78);
            this.lblMaterialField.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblMaterialField.Name = "lblMaterialField";
            this.lblMaterialField.Size = new System.Drawing.Size(101, 20);
            this.lblMaterialField.TabIndex = 41;
            this.lblMaterialField.Text = "Material field:";
            // 
            // cmbInstllYearField
            // 
            this.cmbInstllYearField.FormattingEnabled = true;
            this.cmbInstllYearField.Location = new System.Drawing.Point(190, 113);
            this.cmbInstllYearField.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbInstllYearField.Name = "cmbInstllYearField";
            this.cmbInstllYearField.Size = new System.Drawing.Size(255, 28);
            this.cmbInstllYearField.TabIndex = 40;
            // 
            // lblInstallYearField
            // 
            this.lblInstallYearField.AutoSize = true;
            this.lblInstallYearField.Location = new System.Drawing.Point(12, 116);
            this.lblInstallYearField.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblInstallYearField.Name = "lblInstallYearField";
            this.lblInstallYearField.Size = new System.Drawing.Size(151, 20);
            this.lblInstallYearField.TabIndex = 39;
            this.lblInstallYearField.Text = "Installation year field:";
            // 
            // cmbLengthField
            // 
            this.cmbLengthField.FormattingEnabled = true;
            this.cmbLengthField.Location = new System.Drawing.Point(190, 151);
            this.cmbLengthField.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbLengthField.Name = "cmbLengthField";
            this.cmbLengthField.Size = new System.Drawing.Size(255, 28);
            this.cmbLengthField.TabIndex = 38;
            // 
            // lblLengthField
            // 
            this.lblLengthField.AutoSize = true;
            this.lblLengthField.Location = new System.Drawing.Point(12, 154);
            this.lblLengthField.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblLengthField.Name = "lblLengthField";
            this.lblLengthField.Size = new System.Drawing.Size(91, 20);
            this.lblLengthField.TabIndex = 37;
            this.lblLengthField.Text = "Length field:";
            // 
            // cmbDiameterField
            // 
            this.cmbDiameterField.FormattingEnabled = true;
            this.cmbDiameterField.Location = new System.Drawing.Point(190, 37);
            this.cmbDiameterField.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbDiameterField.Name = "cmbDiameterField";
            this.cmbDiameterField.Size = new System.Drawing.Size(255, 28);
            this.cmbDiameterField.TabIndex = 36;
            // 
            // lblDiameterField
            // 
            this.lblDiameterField.AutoSize = true;
            this.lblDiameterField.Location = new System.Drawing.Point(12, 40);
            this.lblDiameterField.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblDiameterField.Name = "lblDiameterField";
            this.lblDiameterField.Size = new System.Drawing.Size(141, 20);
            this.lblDiameterField.TabIndex = 35;
            this.lblDiameterField.Text = "Diameter/Size field:";
            // 
            // cmbDiameterField0
            // 
            this.cmbDiameterField0.FormattingEnabled = true;
            this.cmbDiameterField0.Location = new System.Drawing.Point(190, 37);
            this.cmbDiameterField0.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbDiameterField0.Name = "cmbDiameterField0";
            this.cmbDiameterField0.Size = new System.Drawing.Size(255, 28);
            this.cmbDiameterField0.TabIndex = 45;
            // 
            // cmbMaterialField0
            // 
            this.cmbMaterialField0.FormattingEnabled = true;
            this.cmbMaterialField0.Location = new System.Drawing.Point(190, 75);
            this.cmbMaterialField0.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbMaterialField0.Name = "cmbMaterialField0";
            this.cmbMaterialField0.Size = new System.Drawing.Size(255, 28);
            this.cmbMaterialField0.TabIndex = 42;
            // 
            // cmbInstllYearField0
            // 
            this.cmbInstllYearField0.FormattingEnabled = true;
            this.cmbInstllYearField0.Location = new System.Drawing.Point(190, 113);
            this.cmbInstllYearField0.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbInstllYearField0.Name = "cmbInstllYearField0";
            this.cmbInstllYearField0.Size = new System.Drawing.Size(255, 28);
            this.cmbInstllYearField0.TabIndex = 40;
            // 
            // cmbLengthField0
            // 
            this.cmbLengthField0.FormattingEnabled = true;
            this.cmbLengthField0.Location = new System.Drawing.Point(190, 151);
            this.cmbLengthField0.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbLengthField0.Name = "cmbLengthField0";
            this.cmbLengthField0.Size = new System.Drawing.Size(255, 28);
            this.cmbLengthField0.TabIndex = 38;
            // 
            // cmbDepthField0
            // 
            this.cmbDepthField0.FormattingEnabled = true;
            this.cmbDepthField0.Location = new System.Drawing.Point(190, 189);
            this.cmbDepthField0.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbDepthField0.Name = "cmbDepthField0";
            this.cmbDepthField0.Size = new System.Drawing.Size(255, 28);
            this.cmbDepthField0.TabIndex = 44;
            // 
            // cmbIDField8
            // 
            this.cmbIDField8.FormattingEnabled = true;
            this.cmbIDField8.Location = new System.Drawing.Point(709, 49);
            this.cmbIDField8.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbIDField8.Name = "cmbIDField8";
            this.cmbIDField8.Size = new System.Drawing.Size(255, 28);
            this.cmbIDField8.TabIndex = 26;
            // 
            // cmbIDField7
            // 
            this.cmbIDField7.FormattingEnabled = true;
            this.cmbIDField7.Location = new System.Drawing.Point(709, 49);
            this.cmbIDField7.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbIDField7.Name = "cmbIDField7";
            this.cmbIDField7.Size = new System.Drawing.Size(255, 28);
            this.cmbIDField7.TabIndex = 25;
            // 
            // cmbIDField6
            // 
            this.cmbIDField6.FormattingEnabled = true;
            this.cmbIDField6.Location = new System.Drawing.Point(709, 49);
            this.cmbIDField6.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbIDField6.Name = "cmbIDField6";
            this.cmbIDField6.Size = new System.Drawing.Size(255, 28);
            this.cmbIDField6.TabIndex = 24;
            // 
            // lstAssetLayer8
            // 
            this.lstAssetLayer8.FormattingEnabled = true;
            this.lstAssetLayer8.ItemHeight = 20;
            this.lstAssetLayer8.Location = new System.Drawing.Point(203, 52);
            this.lstAssetLayer8.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.lstAssetLayer8.Name = "lstAssetLayer8";
            this.lstAssetLayer8.Size = new System.Drawing.Size(300, 404);
            this.lstAssetLayer8.TabIndex = 23;
            this.lstAssetLayer8.SelectedIndexChanged += new System.EventHandler(this.lstAssetLayer8_SelectedIndexChangedAsync);
            // 
            // lstAssetLayer7
            // 
            this.lstAssetLayer7.FormattingEnabled = true;
            this.lstAssetLayer7.ItemHeight = 20;
            this.lstAssetLayer7.Location = new System.Drawing.Point(203, 52);
            this.lstAssetLayer7.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.lstAssetLayer7.Name = "lstAssetLayer7";
            this.lstAssetLayer7.Size = new System.Drawing.Size(300, 404);
            this.lstAssetLayer7.TabIndex = 22;
            this.lstAssetLayer7.SelectedIndexChanged += new System.EventHandler(this.lstAssetLayer7_SelectedIndexChangedAsync);
            // 
            // lstAssetLayer6
            // 
            this.lstAssetLayer6.FormattingEnabled = true;
            this.lstAssetLayer6.ItemHeight = 20;
            this.lstAssetLayer6.Location = new System.Drawing.Point(203, 52);
            this.lstAssetLayer6.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.lstAssetLayer6.Name = "lstAssetLayer6";
            this.lstAssetLayer6.Size = new System.Drawing.Size(300, 404);
            this.lstAssetLayer6.TabIndex = 21;
            this.lstAssetLayer6.SelectedIndexChanged += new System.EventHandler(this.lstAssetLayer6_SelectedIndexChangedAsync);
            // 
            // cmbToIDField
            // 
            this.cmbToIDField.FormattingEnabled = true;
            this.cmbToIDField.Location = new System.Drawing.Point(709, 128);
            this.cmbToIDField.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbToIDField.Name = "cmbToIDField";
            this.cmbToIDField.Size = new System.Drawing.Size(255, 28);
            this.cmbToIDField.TabIndex = 20;
            // 
            // cmbIDField5
            // 
            this.cmbIDField5.FormattingEnabled = true;
            this.cmbIDField5.Location = new System.Drawing.Point(709, 49);
            this.cmbIDField5.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbIDField5.Name = "cmbIDField5";
            this.cmbIDField5.Size = new System.Drawing.Size(255, 28);
            this.cmbIDField5.TabIndex = 19;
            // 
            // cmbIDField4
            // 
            this.cmbIDField4.FormattingEnabled = true;
            this.cmbIDField4.Location = new System.Drawing.Point(709, 49);
            this.cmbIDField4.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbIDField4.Name = "cmbIDField4";
            this.cmbIDField4.Size = new System.Drawing.Size(255, 28);
            this.cmbIDField4.TabIndex = 18;
            // 
            // cmbIDField3
            // 
            this.cmbIDField3.FormattingEnabled = true;
            this.cmbIDField3.Location = new System.Drawing.Point(709, 49);
            this.cmbIDField3.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbIDField3.Name = "cmbIDField3";
            this.cmbIDField3.Size = new System.Drawing.Size(255, 28);
            this.cmbIDField3.TabIndex = 17;
            // 
            // cmbIDField1
            // 
            this.cmbIDField1.FormattingEnabled = true;
            this.cmbIDField1.Location = new System.Drawing.Point(709, 49);
            this.cmbIDField1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbIDField1.Name = "cmbIDField1";
            this.cmbIDField1.Size = new System.Drawing.Size(255, 28);
            this.cmbIDField1.TabIndex = 16;
            // 
            // lstAssetLayer5
            // 
            this.lstAssetLayer5.FormattingEnabled = true;
            this.lstAssetLayer5.ItemHeight = 20;
            this.lstAssetLayer5.Location = new System.Drawing.Point(203, 52);
            this.lstAssetLayer5.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.lstAssetLayer5.Name = "lstAssetLayer5";
            this.lstAssetLayer5.Size = new System.Drawing.Size(300, 404);
            this.lstAssetLayer5.TabIndex = 15;
            this.lstAssetLayer5.SelectedIndexChanged += new System.EventHandler(this.lstAssetLayer5_SelectedIndexChanged);
            // 
            // lstAssetLayer4
            // 
            this.lstAssetLayer4.FormattingEnabled = true;
            this.lstAssetLayer4.ItemHeight = 20;
            this.lstAssetLayer4.Location = new System.Drawing.Point(203, 52);
            this.lstAssetLayer4.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.lstAssetLayer4.Name = "lstAssetLayer4";
            this.lstAssetLayer4.Size = new System.Drawing.Size(300, 404);
            this.lstAssetLayer4.TabIndex = 14;
            this.lstAssetLayer4.SelectedIndexChanged += new System.EventHandler(this.lstAssetLayer4_SelectedIndexChanged);
            // 
            // lstAssetLayer3
            // 
            this.lstAssetLayer3.FormattingEnabled = true;
            this.lstAssetLayer3.ItemHeight = 20;
            this.lstAssetLayer3.Location = new System.Drawing.Point(203, 52);
            this.lstAssetLayer3.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.lstAssetLayer3.Name = "lstAssetLayer3";
            this.lstAssetLayer3.Size = new System.Drawing.Size(300, 404);
            this.lstAssetLayer3.TabIndex = 13;
            this.lstAssetLayer3.SelectedIndexChanged += new System.EventHandler(this.lstAssetLayer3_SelectedIndexChanged);
            // 
            // lstAssetLayer2
            // 
            this.lstAssetLayer2.FormattingEnabled = true;
            this.lstAssetLayer2.ItemHeight = 20;
            this.lstAssetLayer2.Location = new System.Drawing.Point(203, 52);
            this.lstAssetLayer2.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.lstAssetLayer2.Name = "lstAssetLayer2";
            this.lstAssetLayer2.Size = new System.Drawing.Size(300, 404);
            this.lstAssetLayer2.TabIndex = 12;
            this.lstAssetLayer2.SelectedIndexChanged += new System.EventHandler(this.lstAssetLayer2_SelectedIndexChanged);
            // 
            // lstAssetLayer1
            // 
            this.lstAssetLayer1.FormattingEnabled = true;
            this.lstAssetLayer1.ItemHeight = 20;
            this.lstAssetLayer1.Location = new System.Drawing.Point(203, 52);
            this.lstAssetLayer1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.lstAssetLayer1.Name = "lstAssetLayer1";
            this.lstAssetLayer1.Size = new System.Drawing.Size(300, 404);
            this.lstAssetLayer1.TabIndex = 11;
            this.lstAssetLayer1.SelectedIndexChanged += new System.EventHandler(this.lstAssetLayer1_SelectedIndexChanged);
            // 
            // lstAssetLayer0
            // 
            this.lstAssetLayer0.FormattingEnabled = true;
            this.lstAssetLayer0.ItemHeight = 20;
            this.lstAssetLayer0.Location = new System.Drawing.Point(203, 52);
            this.lstAssetLayer0.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.lstAssetLayer0.Name = "lstAssetLayer0";
            this.lstAssetLayer0.Size = new System.Drawing.Size(300, 404);
            this.lstAssetLayer0.TabIndex = 10;
            this.lstAssetLayer0.SelectedIndexChanged += new System.EventHandler(this.lstAssetLayer0_SelectedIndexChanged);
            // 
            // cmbIDField2
            // 
            this.cmbIDField2.FormattingEnabled = true;
            this.cmbIDField2.Location = new System.Drawing.Point(709, 49);
            this.cmbIDField2.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbIDField2.Name = "cmbIDField2";
            this.cmbIDField2.Size = new System.Drawing.Size(255, 28);
            this.cmbIDField2.TabIndex = 9;
            // 
            // lblToIDField
            // 
            this.lblToIDField.AutoSize = true;
            this.lblToIDField.Location = new System.Drawing.Point(531, 131);
            this.lblToIDField.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblToIDField.Name = "lblToIDField";
            this.lblToIDField.Size = new System.Drawing.Size(119, 20);
            this.lblToIDField.TabIndex = 8;
            this.lblToIDField.Text = "To node ID field:";
            // 
            // cmbFromIDField
            // 
            this.cmbFromIDField.FormattingEnabled = true;
            this.cmbFromIDField.Location = new System.Drawing.Point(709, 90);
            this.cmbFromIDField.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbFromIDField.Name = "cmbFromIDField";
            this.cmbFromIDField.Size = new System.Drawing.Size(255, 28);
            this.cmbFromIDField.TabIndex = 7;
            // 
            // lblFromIDFld
            // 
            this.lblFromIDFld.AutoSize = true;
            this.lblFromIDFld.Location = new System.Drawing.Point(531, 93);
            this.lblFromIDFld.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblFromIDFld.Name = "lblFromIDFld";
            this.lblFromIDFld.Size = new System.Drawing.Size(137, 20);
            this.lblFromIDFld.TabIndex = 6;
            this.lblFromIDFld.Text = "From node ID field:";
            // 
            // cmbIDField0
            // 
            this.cmbIDField0.FormattingEnabled = true;
            this.cmbIDField0.Location = new System.Drawing.Point(709, 49);
            this.cmbIDField0.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbIDField0.Name = "cmbIDField0";
            this.cmbIDField0.Size = new System.Drawing.Size(255, 28);
            this.cmbIDField0.TabIndex = 5;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(531, 52);
            this.label4.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(61, 20);
            this.label4.TabIndex = 4;
            this.label4.Text = "ID field:";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(199, 28);
            this.label3.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(70, 20);
            this.label3.TabIndex = 3;
            this.label3.Text = "GIS layer:";
            // 
            // chkShowLayerDataSourcePath
            // 
            this.chkShowLayerDataSourcePath.AutoSize = true;
            this.chkShowLayerDataSourcePath.Location = new System.Drawing.Point(285, 25);
            this.chkShowLayerDataSourcePath.Name = "chkShowLayerDataSourcePath";
            this.chkShowLayerDataSourcePath.Size = new System.Drawing.Size(182, 24);
            this.chkShowLayerDataSourcePath.TabIndex = 40;
            this.chkShowLayerDataSourcePath.Text = "Show data source path";
            this.chkShowLayerDataSourcePath.UseVisualStyleBackColor = true;
            this.chkShowLayerDataSourcePath.CheckedChanged += new System.EventHandler(this.chkShowLayerDataSourcePath_CheckedChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(17, 26);
            this.label2.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(142, 20);
            this.label2.TabIndex = 2;
            this.label2.Text = "Select an asset type:";
            // 
            // lstAssetType
            // 
            this.lstAssetType.FormattingEnabled = true;
            this.lstAssetType.ItemHeight = 20;
            this.lstAssetType.Location = new System.Drawing.Point(21, 52);
            this.lstAssetType.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.lstAssetType.Name = "lstAssetType";
            this.lstAssetType.Size = new System.Drawing.Size(153, 404);
            this.lstAssetType.TabIndex = 1;
            this.lstAssetType.SelectedIndexChanged += new System.EventHandler(this.lstAssetType_SelectedIndexChanged);
            // 
            // completionWizardPage1
            // 
            this.completionWizardPage1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.completionWizardPage1.Name = "completionWizardPage1";
            this.completionWizardPage1.Size = new System.Drawing.Size(783, 485);
            // 
            // wizardPage2
            // 
            this.wizardPage2.Controls.Add(this.grpModel);
            this.wizardPage2.DescriptionText = "Associate your asset data with a hydraulic model.";
            this.wizardPage2.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.wizardPage2.Name = "wizardPage2";
            this.wizardPage2.Size = new System.Drawing.Size(1030, 471);
            this.wizardPage2.Text = "Link to Hydraulic Model";
            // 
            // grpModel
            // 
            this.grpModel.Controls.Add(this.btnModelFile);
            this.grpModel.Controls.Add(this.txtModelFile);
            this.grpModel.Controls.Add(this.label5);
            this.grpModel.Controls.Add(this.optModelWaterGEM);
            this.grpModel.Controls.Add(this.optModelInfoWater);
            this.grpModel.Controls.Add(this.optModelEpanet);
            this.grpModel.Location = new System.Drawing.Point(4, 5);
            this.grpModel.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.grpModel.Name = "grpModel";
            this.grpModel.Padding = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.grpModel.Size = new System.Drawing.Size(720, 462);
            this.grpModel.TabIndex = 0;
            this.grpModel.TabStop = false;
            this.grpModel.Text = "Choose a model";
            // 
            // btnModelFile
            // 
            this.btnModelFile.Location = new System.Drawing.Point(561, 276);
            this.btnModelFile.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnModelFile.Name = "btnModelFile";
            this.btnModelFile.Size = new System.Drawing.Size(40, 31);
            this.btnModelFile.TabIndex = 5;
            this.btnModelFile.Text = "...";
            this.btnModelFile.UseVisualStyleBackColor = true;
            this.btnModelFile.Click += new System.EventHandler(this.btnModelFile_Click);
            // 
            // txtModelFile
            // 
            this.txtModelFile.Location = new System.Drawing.Point(216, 276);
            this.txtModelFile.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.txtModelFile.Name = "txtModelFile";
            this.txtModelFile.Size = new System.Drawing.Size(336, 27);
            this.txtModelFile.TabIndex = 4;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(16, 280);
            this.label5.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(124, 20);
            this.label5.TabIndex = 3;
            this.label5.Text = "Select model file:";
            // 
            // optModelWaterGEM
            // 
            this.optModelWaterGEM.AutoSize = true;
            this.optModelWaterGEM.Enabled = false;
            this.optModelWaterGEM.Location = new System.Drawing.Point(16, 170);
            this.optModelWaterGEM.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.optModelWaterGEM.Name = "optModelWaterGEM";
            this.optModelWaterGEM.Size = new System.Drawing.Size(100, 24);
            this.optModelWaterGEM.TabIndex = 2;
            this.optModelWaterGEM.Text = "WaterGEM";
            this.optModelWaterGEM.UseVisualStyleBackColor = true;
            this.optModelWaterGEM.Visible = false;
            // 
            // optModelInfoWater
            // 
            this.optModelInfoWater.AutoSize = true;
            this.optModelInfoWater.Enabled = false;
            this.optModelInfoWater.Location = new System.Drawing.Point(16, 104);
            this.optModelInfoWater.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.optModelInfoWater.Name = "optModelInfoWater";
            this.optModelInfoWater.Size = new System.Drawing.Size(95, 24);
            this.optModelInfoWater.TabIndex = 1;
            this.optModelInfoWater.Text = "InfoWater";
            this.optModelInfoWater.UseVisualStyleBackColor = true;
            this.optModelInfoWater.Visible = false;
            // 
            // optModelEpanet
            // 
            this.optModelEpanet.AutoSize = true;
            this.optModelEpanet.Checked = true;
            this.optModelEpanet.Location = new System.Drawing.Point(16, 44);
            this.optModelEpanet.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.optModelEpanet.Name = "optModelEpanet";
            this.optModelEpanet.Size = new System.Drawing.Size(82, 24);
            this.optModelEpanet.TabIndex = 0;
            this.optModelEpanet.TabStop = true;
            this.optModelEpanet.Text = "EPANET";
            this.optModelEpanet.UseVisualStyleBackColor = true;
            // 
            // wizardPage3
            // 
            this.wizardPage3.Controls.Add(this.txtCMMSPassword);
            this.wizardPage3.Controls.Add(this.label9);
            this.wizardPage3.Controls.Add(this.txtCMMSUser);
            this.wizardPage3.Controls.Add(this.label8);
            this.wizardPage3.Controls.Add(this.txtCMMSServer);
            this.wizardPage3.Controls.Add(this.label7);
            this.wizardPage3.Controls.Add(this.label6);
            this.wizardPage3.Controls.Add(this.cmbCMMSVendor);
            this.wizardPage3.DescriptionText = "Connect to your Computerized Maintenance Management System (CMMS).";
            this.wizardPage3.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.wizardPage3.Name = "wizardPage3";
            this.wizardPage3.Size = new System.Drawing.Size(1030, 471);
            this.wizardPage3.Text = "CMMS Connection";
            this.wizardPage3.Visible = false;
            // 
            // txtCMMSPassword
            // 
            this.txtCMMSPassword.Location = new System.Drawing.Point(191, 195);
            this.txtCMMSPassword.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.txtCMMSPassword.Name = "txtCMMSPassword";
            this.txtCMMSPassword.PasswordChar = '*';
            this.txtCMMSPassword.Size = new System.Drawing.Size(228, 27);
            this.txtCMMSPassword.TabIndex = 7;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(4, 200);
            this.label9.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(73, 20);
            this.label9.TabIndex = 6;
            this.label9.Text = "Password:";
            // 
            // txtCMMSUser
            // 
            this.txtCMMSUser.Location = new System.Drawing.Point(191, 139);
            this.txtCMMSUser.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.txtCMMSUser.Name = "txtCMMSUser";
            this.txtCMMSUser.Size = new System.Drawing.Size(228, 27);
            this.txtCMMSUser.TabIndex = 5;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(4, 142);
            this.label8.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(85, 20);
            this.label8.TabIndex = 4;
            this.label8.Text = "User Name:";
            // 
            // txtCMMSServer
            // 
            this.txtCMMSServer.Location = new System.Drawing.Point(191, 79);
            this.txtCMMSServer.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.txtCMMSServer.Name = "txtCMMSServer";
            this.txtCMMSServer.Size = new System.Drawing.Size(228, 27);
            this.txtCMMSServer.TabIndex = 3;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(4, 82);
            this.label7.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(100, 20);
            this.label7.TabIndex = 2;
            this.label7.Text = "CMMS Server:";
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(4, 26);
            this.label6.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(161, 20);
            this.label6.TabIndex = 1;
            this.label6.Text = "Select a CMMS vendor:";
            // 
            // cmbCMMSVendor
            // 
            this.cmbCMMSVendor.FormattingEnabled = true;
            this.cmbCMMSVendor.Location = new System.Drawing.Point(191, 21);
            this.cmbCMMSVendor.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbCMMSVendor.Name = "cmbCMMSVendor";
            this.cmbCMMSVendor.Size = new System.Drawing.Size(228, 28);
            this.cmbCMMSVendor.TabIndex = 0;
            // 
            // wizardPage4
            // 
            this.wizardPage4.Controls.Add(this.textBox1);
            this.wizardPage4.Controls.Add(this.label10);
            this.wizardPage4.Controls.Add(this.textBox2);
            this.wizardPage4.Controls.Add(this.label11);
            this.wizardPage4.Controls.Add(this.textBox3);
            this.wizardPage4.Controls.Add(this.label12);
            this.wizardPage4.Controls.Add(this.label13);
            this.wizardPage4.Controls.Add(this.cmbRealTimeType);
            this.wizardPage4.DescriptionText = "Connect your asset to real time data sources such as sensors, SCADA systems, etc.";
            this.wizardPage4.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.wizardPage4.Name = "wizardPage4";
            this.wizardPage4.Size = new System.Drawing.Size(1030, 471);
            this.wizardPage4.Text = "Real Time Data Connection";
            this.wizardPage4.Visible = false;
            // 
            // textBox1
            // 
            this.textBox1.Location = new System.Drawing.Point(261, 194);
            this.textBox1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.textBox1.Name = "textBox1";
            this.textBox1.PasswordChar = '*';
            this.textBox1.Size = new System.Drawing.Size(228, 27);
            this.textBox1.TabIndex = 15;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(7, 199);
            this.label10.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(73, 20);
            this.label10.TabIndex = 14;
            this.label10.Text = "Password:";
            // 
            // textBox2
            // 
            this.textBox2.Location = new System.Drawing.Point(261, 138);
            this.textBox2.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.textBox2.Name = "textBox2";
            this.textBox2.Size = new System.Drawing.Size(228, 27);
            this.textBox2.TabIndex = 13;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(7, 141);
            this.label11.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(82, 20);
            this.label11.TabIndex = 12;
            this.label11.Text = "User name:";
            // 
            // textBox3
            // 
            this.textBox3.Location = new System.Drawing.Point(261, 78);
            this.textBox3.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.textBox3.Name = "textBox3";
            this.textBox3.Size = new System.Drawing.Size(228, 27);
            this.textBox3.TabIndex = 11;
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(7, 81);
            this.label12.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(157, 20);
            this.label12.TabIndex = 10;
            this.label12.Text = "Real Time Data server:";
            // 
            // label13
            // 
            this.label13.AutoSize = true;
            this.label13.Location = new System.Drawing.Point(7, 25);
            this.label13.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label13.Name = "label13";
            this.label13.Size = new System.Drawing.Size(203, 20);
            this.label13.TabIndex = 9;
            this.label13.Text = "Select a Real Time Data type:";
            // 
            // cmbRealTimeType
            // 
            this.cmbRealTimeType.FormattingEnabled = true;
            this.cmbRealTimeType.Location = new System.Drawing.Point(261, 20);
            this.cmbRealTimeType.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbRealTimeType.Name = "cmbRealTimeType";
            this.cmbRealTimeType.Size = new System.Drawing.Size(228, 28);
            this.cmbRealTimeType.TabIndex = 8;
            // 
            // frmAssetRegistration
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1070, 649);
            this.Controls.Add(this.wizd);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "frmAssetRegistration";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Asset Registration";
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmAssetRegistration_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.wizd)).EndInit();
            this.wizd.ResumeLayout(false);
            this.welcomeWizardPage1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.wizardPage1.ResumeLayout(false);
            this.wizardPage1.PerformLayout();
            this.frmOptionalFields.ResumeLayout(false);
            this.frmOptionalFields.PerformLayout();
            this.wizardPage2.ResumeLayout(false);
            this.grpModel.ResumeLayout(false);
            this.grpModel.PerformLayout();
            this.wizardPage3.ResumeLayout(false);
            this.wizardPage3.PerformLayout();
            this.wizardPage4.ResumeLayout(false);
            this.wizardPage4.PerformLayout();
            this.ResumeLayout(false);
        }

        private DevExpress.XtraWizard.WizardControl wizd;
        private DevExpress.XtraWizard.WelcomeWizardPage welcomeWizardPage1;
        private DevExpress.XtraWizard.WizardPage wizardPage1;
        private DevExpress.XtraWizard.CompletionWizardPage completionWizardPage1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbAssetCategory;
        private System.Windows.Forms.ListBox lstAssetType;
        private System.Windows.Forms.ComboBox cmbIDField2;
        private System.Windows.Forms.Label lblToIDField;
        private System.Windows.Forms.ComboBox cmbFromIDField;
        private System.Windows.Forms.Label lblFromIDFld;
        private System.Windows.Forms.ComboBox cmbIDField0;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox chkShowLayerDataSourcePath;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ListBox lstAssetLayer5;
        private System.Windows.Forms.ListBox lstAssetLayer4;
        private System.Windows.Forms.ListBox lstAssetLayer3;
        private System.Windows.Forms.ListBox lstAssetLayer2;
        private System.Windows.Forms.ListBox lstAssetLayer1;
        private System.Windows.Forms.ListBox lstAssetLayer0;
        private System.Windows.Forms.ComboBox cmbIDField5;
        private System.Windows.Forms.ComboBox cmbIDField4;
        private System.Windows.Forms.ComboBox cmbIDField3;
        private System.Windows.Forms.ComboBox cmbIDField1;
        private System.Windows.Forms.ComboBox cmbToIDField;
        private DevExpress.XtraWizard.WizardPage wizardPage2;
        private System.Windows.Forms.GroupBox grpModel;
        private System.Windows.Forms.Button btnModelFile;
        private System.Windows.Forms.TextBox txtModelFile;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.RadioButton optModelWaterGEM;
        private System.Windows.Forms.RadioButton optModelInfoWater;
        private System.Windows.Forms.RadioButton optModelEpanet;
        private DevExpress.XtraWizard.WizardPage wizardPage3;
        private System.Windows.Forms.TextBox txtCMMSPassword;
        private System.Windows.Forms.Label label9;
        private System.Windows.Forms.TextBox txtCMMSUser;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.TextBox txtCMMSServer;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.ComboBox cmbCMMSVendor;
        private DevExpress.XtraWizard.WizardPage wizardPage4;
        private System.Windows.Forms.TextBox textBox1;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.TextBox textBox2;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.TextBox textBox3;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.Label label13;
        private System.Windows.Forms.ComboBox cmbRealTimeType;
        private System.Windows.Forms.ListBox lstAssetLayer8;
        private System.Windows.Forms.ListBox lstAssetLayer7;
        private System.Windows.Forms.ListBox lstAssetLayer6;
        private System.Windows.Forms.ComboBox cmbIDField8;
        private System.Windows.Forms.ComboBox cmbIDField7;
        private System.Windows.Forms.ComboBox cmbIDField6;
        private System.Windows.Forms.ComboBox cmbReferenceYear;
        private System.Windows.Forms.Label label14;
        private System.Windows.Forms.GroupBox frmOptionalFields;
        private System.Windows.Forms.ComboBox cmbMaterialField;
        private System.Windows.Forms.Label lblMaterialField;
        private System.Windows.Forms.ComboBox cmbInstllYearField;
        private System.Windows.Forms.Label lblInstallYearField;
        private System.Windows.Forms.ComboBox cmbLengthField;
        private System.Windows.Forms.Label lblLengthField;
        private System.Windows.Forms.ComboBox cmbDiameterField;
        private System.Windows.Forms.Label lblDiameterField;
        private System.Windows.Forms.ComboBox cmbUnitType;
        private System.Windows.Forms.Label label15;
        private System.Windows.Forms.ListBox lstAssetLayer9;
        private System.Windows.Forms.ListBox lstAssetLayer10;
        private System.Windows.Forms.ComboBox cmbIDField9;
        private System.Windows.Forms.ComboBox cmbIDField10;
        private System.Windows.Forms.ComboBox cmbDepthField;
        private System.Windows.Forms.Label label16;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.Label label17;
        private System.Windows.Forms.TextBox txtDataLocation;
        private System.Windows.Forms.CheckBox chkLogChanges;
        private System.Windows.Forms.ComboBox cmbDiameterField0;
        private System.Windows.Forms.ComboBox cmbMaterialField0;
        private System.Windows.Forms.ComboBox cmbInstllYearField0;
        private System.Windows.Forms.ComboBox cmbLengthField0;
        private System.Windows.Forms.ComboBox cmbDepthField0;
        private System.Windows.Forms.CheckBox chkAssetDataLock;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton btnBrowse;
        private System.Windows.Forms.ToolStripButton btnUpload;
        private System.Windows.Forms.ToolStripButton btnDownload;
        private System.Windows.Forms.ToolStripButton btnSyncData;
    }
}
