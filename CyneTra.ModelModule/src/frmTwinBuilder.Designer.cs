namespace CyneTra.ModelModule
{
    partial class frmTwinBuilder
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
            this.wizardControl1 = new DevExpress.XtraWizard.WizardControl();
            this.welcomeWizardPage1 = new DevExpress.XtraWizard.WelcomeWizardPage();
            this.chkUpdateExisiting = new System.Windows.Forms.CheckBox();
            this.label2 = new System.Windows.Forms.Label();
            this.btnEPANET = new System.Windows.Forms.Button();
            this.txtEPA = new System.Windows.Forms.TextBox();
            this.optAssetData = new System.Windows.Forms.RadioButton();
            this.optEPA = new System.Windows.Forms.RadioButton();
            this.wizardPageSpatialReference = new DevExpress.XtraWizard.WizardPage();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.txtSpatialRef = new System.Windows.Forms.RichTextBox();
            this.btnSelect = new System.Windows.Forms.Button();
            this.optImport = new System.Windows.Forms.RadioButton();
            this.optActiveMap = new System.Windows.Forms.RadioButton();
            this.optUndefined = new System.Windows.Forms.RadioButton();
            this.completionWizardPage1 = new DevExpress.XtraWizard.CompletionWizardPage();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.txtSummary = new System.Windows.Forms.RichTextBox();
            this.wizardPageAssignAttribute = new DevExpress.XtraWizard.WizardPage();
            this.lblMapUnit = new System.Windows.Forms.Label();
            this.txtSearchDistance = new System.Windows.Forms.TextBox();
            this.lblSearchDistance = new System.Windows.Forms.Label();
            this.cmbElevationData = new System.Windows.Forms.ComboBox();
            this.chkAssignElevation = new System.Windows.Forms.CheckBox();
            this.chkProportionalDemand = new System.Windows.Forms.CheckBox();
            this.txtDefaultDemand = new System.Windows.Forms.TextBox();
            this.lblDefaultDemand = new System.Windows.Forms.Label();
            this.chkInsertJunction = new System.Windows.Forms.CheckBox();
            this.cmbSysteValveIDFld = new System.Windows.Forms.ComboBox();
            this.lblIDFld = new System.Windows.Forms.Label();
            this.cmbSystemValve = new System.Windows.Forms.ComboBox();
            this.chkSystemValve = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl1)).BeginInit();
            this.wizardControl1.SuspendLayout();
            this.welcomeWizardPage1.SuspendLayout();
            this.wizardPageSpatialReference.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.completionWizardPage1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.wizardPageAssignAttribute.SuspendLayout();
            this.SuspendLayout();
            // 
            // wizardControl1
            // 
            this.wizardControl1.Controls.Add(this.welcomeWizardPage1);
            this.wizardControl1.Controls.Add(this.wizardPageSpatialReference);
            this.wizardControl1.Controls.Add(this.completionWizardPage1);
            this.wizardControl1.Controls.Add(this.wizardPageAssignAttribute);
            this.wizardControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizardControl1.ImageOptions.ImageWidth = 216;
            this.wizardControl1.Margin = new System.Windows.Forms.Padding(4);
            this.wizardControl1.MinimumSize = new System.Drawing.Size(117, 123);
            this.wizardControl1.Name = "wizardControl1";
            this.wizardControl1.Pages.AddRange(new DevExpress.XtraWizard.BaseWizardPage[] {
            this.welcomeWizardPage1,
            this.wizardPageSpatialReference,
            this.wizardPageAssignAttribute,
            this.completionWizardPage1});
            this.wizardControl1.Size = new System.Drawing.Size(795, 532);
            this.wizardControl1.SelectedPageChanging += new DevExpress.XtraWizard.WizardPageChangingEventHandler(this.wizardControl1_SelectedPageChanging);
            this.wizardControl1.NextClick += new DevExpress.XtraWizard.WizardCommandButtonClickEventHandler(this.wizardControl1_NextClickAsync);
            // 
            // welcomeWizardPage1
            // 
            this.welcomeWizardPage1.Controls.Add(this.chkUpdateExisiting);
            this.welcomeWizardPage1.Controls.Add(this.label2);
            this.welcomeWizardPage1.Controls.Add(this.btnEPANET);
            this.welcomeWizardPage1.Controls.Add(this.txtEPA);
            this.welcomeWizardPage1.Controls.Add(this.optAssetData);
            this.welcomeWizardPage1.Controls.Add(this.optEPA);
            this.welcomeWizardPage1.IntroductionText = "This wizard will guide you through the process of creating a digital twin.";
            this.welcomeWizardPage1.Margin = new System.Windows.Forms.Padding(4);
            this.welcomeWizardPage1.Name = "welcomeWizardPage1";
            this.welcomeWizardPage1.Size = new System.Drawing.Size(539, 368);
            this.welcomeWizardPage1.Text = "Welcome to Twin Builder";
            // 
            // chkUpdateExisiting
            // 
            this.chkUpdateExisiting.AutoSize = true;
            this.chkUpdateExisiting.Location = new System.Drawing.Point(136, 165);
            this.chkUpdateExisiting.Name = "chkUpdateExisiting";
            this.chkUpdateExisiting.Size = new System.Drawing.Size(219, 20);
            this.chkUpdateExisiting.TabIndex = 10;
            this.chkUpdateExisiting.Text = "Update to the existing digital twin";
            this.chkUpdateExisiting.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 41);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(282, 16);
            this.label2.TabIndex = 9;
            this.label2.Text = "Please specify a data source for the digital twin:";
            // 
            // btnEPANET
            // 
            this.btnEPANET.Location = new System.Drawing.Point(438, 73);
            this.btnEPANET.Name = "btnEPANET";
            this.btnEPANET.Size = new System.Drawing.Size(89, 23);
            this.btnEPANET.TabIndex = 7;
            this.btnEPANET.Text = "Browse...";
            this.btnEPANET.UseVisualStyleBackColor = true;
            this.btnEPANET.Click += new System.EventHandler(this.btnEPANET_Click);
            // 
            // txtEPA
            // 
            this.txtEPA.Location = new System.Drawing.Point(136, 72);
            this.txtEPA.Name = "txtEPA";
            this.txtEPA.Size = new System.Drawing.Size(296, 23);
            this.txtEPA.TabIndex = 6;
            // 
            // optAssetData
            // 
            this.optAssetData.AutoSize = true;
            this.optAssetData.Location = new System.Drawing.Point(16, 128);
            this.optAssetData.Name = "optAssetData";
            this.optAssetData.Size = new System.Drawing.Size(310, 20);
            this.optAssetData.TabIndex = 5;
            this.optAssetData.Text = "Network (Utility Network, Local Government, etc.)";
            this.optAssetData.UseVisualStyleBackColor = true;
            this.optAssetData.CheckedChanged += new System.EventHandler(this.optAssetData_CheckedChanged);
            // 
            // optEPA
            // 
            this.optEPA.AutoSize = true;
            this.optEPA.Checked = true;
            this.optEPA.Location = new System.Drawing.Point(16, 73);
            this.optEPA.Name = "optEPA";
            this.optEPA.Size = new System.Drawing.Size(73, 20);
            this.optEPA.TabIndex = 4;
            this.optEPA.TabStop = true;
            this.optEPA.Text = "EPANET";
            this.optEPA.UseVisualStyleBackColor = true;
            this.optEPA.CheckedChanged += new System.EventHandler(this.optEPA_CheckedChanged);
            // 
            // wizardPageSpatialReference
            // 
            this.wizardPageSpatialReference.Controls.Add(this.groupBox2);
            this.wizardPageSpatialReference.Controls.Add(this.btnSelect);
            this.wizardPageSpatialReference.Controls.Add(this.optImport);
            this.wizardPageSpatialReference.Controls.Add(this.optActiveMap);
            this.wizardPageSpatialReference.Controls.Add(this.optUndefined);
            this.wizardPageSpatialReference.DescriptionText = "Specify the spatial reference of the digital twin";
            this.wizardPageSpatialReference.Margin = new System.Windows.Forms.Padding(4);
            this.wizardPageSpatialReference.Name = "wizardPageSpatialReference";
            this.wizardPageSpatialReference.Size = new System.Drawing.Size(755, 354);
            this.wizardPageSpatialReference.Text = "Specify spatial reference";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.txtSpatialRef);
            this.groupBox2.Location = new System.Drawing.Point(36, 123);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(701, 214);
            this.groupBox2.TabIndex = 12;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Spatial reference";
            // 
            // txtSpatialRef
            // 
            this.txtSpatialRef.Location = new System.Drawing.Point(7, 22);
            this.txtSpatialRef.Name = "txtSpatialRef";
            this.txtSpatialRef.Size = new System.Drawing.Size(688, 176);
            this.txtSpatialRef.TabIndex = 5;
            this.txtSpatialRef.Text = "";
            // 
            // btnSelect
            // 
            this.btnSelect.Location = new System.Drawing.Point(294, 48);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(39, 26);
            this.btnSelect.TabIndex = 11;
            this.btnSelect.Text = "...";
            this.btnSelect.UseVisualStyleBackColor = true;
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // optImport
            // 
            this.optImport.AutoSize = true;
            this.optImport.Location = new System.Drawing.Point(36, 51);
            this.optImport.Name = "optImport";
            this.optImport.Size = new System.Drawing.Size(160, 20);
            this.optImport.TabIndex = 10;
            this.optImport.TabStop = true;
            this.optImport.Text = "Select from ArcGIS Pro";
            this.optImport.UseVisualStyleBackColor = true;
            this.optImport.CheckedChanged += new System.EventHandler(this.optImport_CheckedChanged);
            // 
            // optActiveMap
            // 
            this.optActiveMap.AutoSize = true;
            this.optActiveMap.Location = new System.Drawing.Point(36, 19);
            this.optActiveMap.Name = "optActiveMap";
            this.optActiveMap.Size = new System.Drawing.Size(90, 20);
            this.optActiveMap.TabIndex = 9;
            this.optActiveMap.TabStop = true;
            this.optActiveMap.Text = "Active Map";
            this.optActiveMap.UseVisualStyleBackColor = true;
            this.optActiveMap.CheckedChanged += new System.EventHandler(this.optActiveMap_CheckedChanged);
            // 
            // optUndefined
            // 
            this.optUndefined.AutoSize = true;
            this.optUndefined.Location = new System.Drawing.Point(36, 86);
            this.optUndefined.Name = "optUndefined";
            this.optUndefined.Size = new System.Drawing.Size(85, 20);
            this.optUndefined.TabIndex = 7;
            this.optUndefined.TabStop = true;
            this.optUndefined.Text = "Undefined";
            this.optUndefined.UseVisualStyleBackColor = true;
            this.optUndefined.CheckedChanged += new System.EventHandler(this.optUndefined_CheckedChanged);
            // 
            // completionWizardPage1
            // 
            this.completionWizardPage1.Controls.Add(this.groupBox3);
            this.completionWizardPage1.FinishText = "You have successfully created the digital twin.";
            this.completionWizardPage1.Margin = new System.Windows.Forms.Padding(4);
            this.completionWizardPage1.Name = "completionWizardPage1";
            this.completionWizardPage1.Size = new System.Drawing.Size(539, 368);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.txtSummary);
            this.groupBox3.Location = new System.Drawing.Point(18, 34);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(513, 303);
            this.groupBox3.TabIndex = 1;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Model Summary";
            // 
            // txtSummary
            // 
            this.txtSummary.Location = new System.Drawing.Point(18, 34);
            this.txtSummary.Name = "txtSummary";
            this.txtSummary.Size = new System.Drawing.Size(481, 259);
            this.txtSummary.TabIndex = 1;
            this.txtSummary.Text = "";
            // 
            // wizardPageAssignAttribute
            // 
            this.wizardPageAssignAttribute.Controls.Add(this.lblMapUnit);
            this.wizardPageAssignAttribute.Controls.Add(this.txtSearchDistance);
            this.wizardPageAssignAttribute.Controls.Add(this.lblSearchDistance);
            this.wizardPageAssignAttribute.Controls.Add(this.cmbElevationData);
            this.wizardPageAssignAttribute.Controls.Add(this.chkAssignElevation);
            this.wizardPageAssignAttribute.Controls.Add(this.chkProportionalDemand);
            this.wizardPageAssignAttribute.Controls.Add(this.txtDefaultDemand);
            this.wizardPageAssignAttribute.Controls.Add(this.lblDefaultDemand);
            this.wizardPageAssignAttribute.Controls.Add(this.chkInsertJunction);
            this.wizardPageAssignAttribute.Controls.Add(this.cmbSysteValveIDFld);
            this.wizardPageAssignAttribute.Controls.Add(this.lblIDFld);
            this.wizardPageAssignAttribute.Controls.Add(this.cmbSystemValve);
            this.wizardPageAssignAttribute.Controls.Add(this.chkSystemValve);
            this.wizardPageAssignAttribute.DescriptionText = "Specify the options to assign elevation, demand/inflow and other attributes";
            this.wizardPageAssignAttribute.Name = "wizardPageAssignAttribute";
            this.wizardPageAssignAttribute.Size = new System.Drawing.Size(755, 354);
            this.wizardPageAssignAttribute.Text = "Assign digital twin attributes";
            // 
            // lblMapUnit
            // 
            this.lblMapUnit.AutoSize = true;
            this.lblMapUnit.Location = new System.Drawing.Point(423, 139);
            this.lblMapUnit.Name = "lblMapUnit";
            this.lblMapUnit.Size = new System.Drawing.Size(67, 16);
            this.lblMapUnit.TabIndex = 49;
            this.lblMapUnit.Text = "(Map Unit)";
            // 
            // txtSearchDistance
            // 
            this.txtSearchDistance.Location = new System.Drawing.Point(252, 136);
            this.txtSearchDistance.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtSearchDistance.Name = "txtSearchDistance";
            this.txtSearchDistance.Size = new System.Drawing.Size(166, 23);
            this.txtSearchDistance.TabIndex = 48;
            // 
            // lblSearchDistance
            // 
            this.lblSearchDistance.AutoSize = true;
            this.lblSearchDistance.Location = new System.Drawing.Point(14, 139);
            this.lblSearchDistance.Name = "lblSearchDistance";
            this.lblSearchDistance.Size = new System.Drawing.Size(207, 16);
            this.lblSearchDistance.TabIndex = 47;
            this.lblSearchDistance.Text = "Junction/Manhole Search Distance:";
            // 
            // cmbElevationData
            // 
            this.cmbElevationData.FormattingEnabled = true;
            this.cmbElevationData.Location = new System.Drawing.Point(252, 57);
            this.cmbElevationData.Name = "cmbElevationData";
            this.cmbElevationData.Size = new System.Drawing.Size(166, 24);
            this.cmbElevationData.TabIndex = 9;
            // 
            // chkAssignElevation
            // 
            this.chkAssignElevation.AutoSize = true;
            this.chkAssignElevation.Location = new System.Drawing.Point(17, 59);
            this.chkAssignElevation.Name = "chkAssignElevation";
            this.chkAssignElevation.Size = new System.Drawing.Size(155, 20);
            this.chkAssignElevation.TabIndex = 8;
            this.chkAssignElevation.Text = "Assign elevation data:";
            this.chkAssignElevation.UseVisualStyleBackColor = true;
            this.chkAssignElevation.CheckedChanged += new System.EventHandler(this.chkAssignElevation_CheckedChanged);
            // 
            // chkProportionalDemand
            // 
            this.chkProportionalDemand.AutoSize = true;
            this.chkProportionalDemand.Location = new System.Drawing.Point(487, 102);
            this.chkProportionalDemand.Name = "chkProportionalDemand";
            this.chkProportionalDemand.Size = new System.Drawing.Size(167, 20);
            this.chkProportionalDemand.TabIndex = 7;
            this.chkProportionalDemand.Text = "Proportional to pipe size";
            this.chkProportionalDemand.UseVisualStyleBackColor = true;
            // 
            // txtDefaultDemand
            // 
            this.txtDefaultDemand.Location = new System.Drawing.Point(252, 99);
            this.txtDefaultDemand.Name = "txtDefaultDemand";
            this.txtDefaultDemand.Size = new System.Drawing.Size(166, 23);
            this.txtDefaultDemand.TabIndex = 6;
            // 
            // lblDefaultDemand
            // 
            this.lblDefaultDemand.AutoSize = true;
            this.lblDefaultDemand.Location = new System.Drawing.Point(14, 102);
            this.lblDefaultDemand.Name = "lblDefaultDemand";
            this.lblDefaultDemand.Size = new System.Drawing.Size(102, 16);
            this.lblDefaultDemand.TabIndex = 5;
            this.lblDefaultDemand.Text = "Default demand:";
            // 
            // chkInsertJunction
            // 
            this.chkInsertJunction.AutoSize = true;
            this.chkInsertJunction.Location = new System.Drawing.Point(17, 220);
            this.chkInsertJunction.Name = "chkInsertJunction";
            this.chkInsertJunction.Size = new System.Drawing.Size(393, 20);
            this.chkInsertJunction.TabIndex = 4;
            this.chkInsertJunction.Text = "Insert new junction when the connecting node can not be found";
            this.chkInsertJunction.UseVisualStyleBackColor = true;
            this.chkInsertJunction.Visible = false;
            // 
            // cmbSysteValveIDFld
            // 
            this.cmbSysteValveIDFld.FormattingEnabled = true;
            this.cmbSysteValveIDFld.Location = new System.Drawing.Point(557, 15);
            this.cmbSysteValveIDFld.Name = "cmbSysteValveIDFld";
            this.cmbSysteValveIDFld.Size = new System.Drawing.Size(166, 24);
            this.cmbSysteValveIDFld.TabIndex = 3;
            // 
            // lblIDFld
            // 
            this.lblIDFld.AutoSize = true;
            this.lblIDFld.Location = new System.Drawing.Point(484, 17);
            this.lblIDFld.Name = "lblIDFld";
            this.lblIDFld.Size = new System.Drawing.Size(52, 16);
            this.lblIDFld.TabIndex = 2;
            this.lblIDFld.Text = "ID field:";
            // 
            // cmbSystemValve
            // 
            this.cmbSystemValve.FormattingEnabled = true;
            this.cmbSystemValve.Location = new System.Drawing.Point(252, 15);
            this.cmbSystemValve.Name = "cmbSystemValve";
            this.cmbSystemValve.Size = new System.Drawing.Size(166, 24);
            this.cmbSystemValve.TabIndex = 1;
            this.cmbSystemValve.SelectedIndexChanged += new System.EventHandler(this.cmbSystemValve_SelectedIndexChanged);
            // 
            // chkSystemValve
            // 
            this.chkSystemValve.AutoSize = true;
            this.chkSystemValve.Location = new System.Drawing.Point(17, 17);
            this.chkSystemValve.Name = "chkSystemValve";
            this.chkSystemValve.Size = new System.Drawing.Size(181, 20);
            this.chkSystemValve.TabIndex = 0;
            this.chkSystemValve.Text = "Import system valve layer:";
            this.chkSystemValve.UseVisualStyleBackColor = true;
            this.chkSystemValve.CheckedChanged += new System.EventHandler(this.chkSystemValve_CheckedChanged);
            // 
            // frmTwinBuilder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(795, 532);
            this.Controls.Add(this.wizardControl1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmTwinBuilder";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Twin Builder";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmTwinBuilder_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.wizardControl1)).EndInit();
            this.wizardControl1.ResumeLayout(false);
            this.welcomeWizardPage1.ResumeLayout(false);
            this.welcomeWizardPage1.PerformLayout();
            this.wizardPageSpatialReference.ResumeLayout(false);
            this.wizardPageSpatialReference.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.completionWizardPage1.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.wizardPageAssignAttribute.ResumeLayout(false);
            this.wizardPageAssignAttribute.PerformLayout();
            this.ResumeLayout(false);
        }

        private DevExpress.XtraWizard.WizardControl wizardControl1;
        private DevExpress.XtraWizard.WelcomeWizardPage welcomeWizardPage1;
        private DevExpress.XtraWizard.WizardPage wizardPageSpatialReference;
        private DevExpress.XtraWizard.CompletionWizardPage completionWizardPage1;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.RichTextBox txtSummary;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button btnEPANET;
        private System.Windows.Forms.TextBox txtEPA;
        private System.Windows.Forms.RadioButton optAssetData;
        private System.Windows.Forms.RadioButton optEPA;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RichTextBox txtSpatialRef;
        private System.Windows.Forms.Button btnSelect;
        private System.Windows.Forms.RadioButton optImport;
        private System.Windows.Forms.RadioButton optActiveMap;
        private System.Windows.Forms.RadioButton optUndefined;
        private DevExpress.XtraWizard.WizardPage wizardPageAssignAttribute;
        private System.Windows.Forms.ComboBox cmbElevationData;
        private System.Windows.Forms.CheckBox chkAssignElevation;
        private System.Windows.Forms.CheckBox chkProportionalDemand;
        private System.Windows.Forms.TextBox txtDefaultDemand;
        private System.Windows.Forms.Label lblDefaultDemand;
        private System.Windows.Forms.CheckBox chkInsertJunction;
        private System.Windows.Forms.ComboBox cmbSysteValveIDFld;
        private System.Windows.Forms.Label lblIDFld;
        private System.Windows.Forms.ComboBox cmbSystemValve;
        private System.Windows.Forms.CheckBox chkSystemValve;
        private System.Windows.Forms.CheckBox chkUpdateExisiting;
        private System.Windows.Forms.Label lblMapUnit;
        private System.Windows.Forms.TextBox txtSearchDistance;
        private System.Windows.Forms.Label lblSearchDistance;
    }
}
