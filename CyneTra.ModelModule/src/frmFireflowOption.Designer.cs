namespace CyneTra.ModelModule
{
    partial class frmFireflowOption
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
            this.okButton = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.txtMinPressure = new System.Windows.Forms.TextBox();
            this.txtDemand = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.label12 = new System.Windows.Forms.Label();
            this.txtCat5 = new DevExpress.XtraEditors.TextEdit();
            this.label9 = new System.Windows.Forms.Label();
            this.txtCat4 = new DevExpress.XtraEditors.TextEdit();
            this.label8 = new System.Windows.Forms.Label();
            this.txtCat3 = new DevExpress.XtraEditors.TextEdit();
            this.label7 = new System.Windows.Forms.Label();
            this.txtCat2 = new DevExpress.XtraEditors.TextEdit();
            this.label6 = new System.Windows.Forms.Label();
            this.txtCat1 = new DevExpress.XtraEditors.TextEdit();
            this.label5 = new System.Windows.Forms.Label();
            this.label4 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.chkCalculateResidualPressure = new System.Windows.Forms.CheckBox();
            this.chkCalculateMaxFireflow = new System.Windows.Forms.CheckBox();
            this.lblMaxVelocity = new System.Windows.Forms.Label();
            this.txtMaxVelocity = new System.Windows.Forms.TextBox();
            this.chkApplySavedSelection = new System.Windows.Forms.CheckBox();
            this.cmbSelection = new System.Windows.Forms.ComboBox();
            this.chkCalculateAvailableFlow = new System.Windows.Forms.CheckBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lblLengthUnit = new System.Windows.Forms.Label();
            this.lblDiameterUnit = new System.Windows.Forms.Label();
            this.txtLoss = new System.Windows.Forms.TextBox();
            this.lblLoss = new System.Windows.Forms.Label();
            this.txtRughness = new System.Windows.Forms.TextBox();
            this.lblRoughness = new System.Windows.Forms.Label();
            this.txtLength = new System.Windows.Forms.TextBox();
            this.lblLength = new System.Windows.Forms.Label();
            this.txtDiameter = new System.Windows.Forms.TextBox();
            this.lblDiameter = new System.Windows.Forms.Label();
            this.chkApplyLateral = new System.Windows.Forms.CheckBox();
            this.optMinPressure = new System.Windows.Forms.RadioButton();
            this.optMaxVelocity = new System.Windows.Forms.RadioButton();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.chkMinResPressure = new System.Windows.Forms.CheckBox();
            this.lblFlowUnit = new System.Windows.Forms.Label();
            this.groupOptions = new System.Windows.Forms.GroupBox();
            this.lblLimitingPressure = new System.Windows.Forms.Label();
            this.lblLimitingVelocity = new System.Windows.Forms.Label();
            this.lblLimitingPressureUnit = new System.Windows.Forms.Label();
            this.txtLimitingVelocity = new System.Windows.Forms.TextBox();
            this.txtLimitingPressure = new System.Windows.Forms.TextBox();
            this.lblLimitingVelocityUnit = new System.Windows.Forms.Label();
            this.lblMaxFlowMinPressure = new System.Windows.Forms.Label();
            this.lblMinPressure = new System.Windows.Forms.Label();
            this.txtMaxFlowMinPressure = new System.Windows.Forms.TextBox();
            this.lblExtendedHours = new System.Windows.Forms.Label();
            this.txtDuration = new System.Windows.Forms.TextBox();
            this.chkExtend = new System.Windows.Forms.CheckBox();
            this.label10 = new System.Windows.Forms.Label();
            this.cmbTime = new System.Windows.Forms.ComboBox();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.txtDescription = new System.Windows.Forms.TextBox();
            this.tabPage3 = new System.Windows.Forms.TabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.groupHydrantConnect = new System.Windows.Forms.GroupBox();
            this.optHydrantLatLayer = new System.Windows.Forms.RadioButton();
            this.optHydrantPipeID = new System.Windows.Forms.RadioButton();
            this.cmbHydrantPipeIDFld = new System.Windows.Forms.ComboBox();
            this.btnAutoAssociate = new System.Windows.Forms.Button();
            this.lblSearchDistance = new System.Windows.Forms.Label();
            this.cmbLateralLayer = new System.Windows.Forms.ComboBox();
            this.cmbHydrantLengthFld = new System.Windows.Forms.ComboBox();
            this.txtHydrantDistance = new System.Windows.Forms.TextBox();
            this.lblHydrantLenFld = new System.Windows.Forms.Label();
            this.lblElevationLayer = new System.Windows.Forms.Label();
            this.cmbElevationData = new System.Windows.Forms.ComboBox();
            this.btnUpdateHydrantSymbol = new System.Windows.Forms.Button();
            this.cmbHydrantIDFld = new System.Windows.Forms.ComboBox();
            this.lblHydrantIDFld = new System.Windows.Forms.Label();
            this.cmbHydrantLayer = new System.Windows.Forms.ComboBox();
            this.optTargetHydrant = new System.Windows.Forms.RadioButton();
            this.optTargetJunction = new System.Windows.Forms.RadioButton();
            this.chkDualConstraints = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.txtCat5.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCat4.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCat3.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCat2.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCat1.Properties)).BeginInit();
            this.groupBox2.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            this.groupOptions.SuspendLayout();
            this.tabPage2.SuspendLayout();
            this.tabPage3.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupHydrantConnect.SuspendLayout();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(646, 491);
            this.okButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(100, 34);
            this.okButton.TabIndex = 25;
            this.okButton.Text = "&OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(28, 491);
            this.button1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 34);
            this.button1.TabIndex = 26;
            this.button1.Text = "&Cancel";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // txtMinPressure
            // 
            this.txtMinPressure.Location = new System.Drawing.Point(411, 54);
            this.txtMinPressure.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtMinPressure.Name = "txtMinPressure";
            this.txtMinPressure.Size = new System.Drawing.Size(67, 27);
            this.txtMinPressure.TabIndex = 28;
            // 
            // txtDemand
            // 
            this.txtDemand.Location = new System.Drawing.Point(200, 14);
            this.txtDemand.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtDemand.Name = "txtDemand";
            this.txtDemand.Size = new System.Drawing.Size(68, 27);
            this.txtDemand.TabIndex = 30;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(13, 17);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(179, 20);
            this.label2.TabIndex = 29;
            this.label2.Text = "Default fire flow demand:";
            // 
            // label12
            // 
            this.label12.AutoSize = true;
            this.label12.Location = new System.Drawing.Point(351, 168);
            this.label12.Name = "label12";
            this.label12.Size = new System.Drawing.Size(61, 20);
            this.label12.TabIndex = 77;
            this.label12.Text = "The rest";
            // 
            // txtCat5
            // 
            this.txtCat5.Location = new System.Drawing.Point(351, 166);
            this.txtCat5.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtCat5.Name = "txtCat5";
            this.txtCat5.Properties.MaskSettings.Set("MaskManagerType", typeof(DevExpress.Data.Mask.NumericMaskManager));
            this.txtCat5.Properties.MaskSettings.Set("mask", "P");
            this.txtCat5.Size = new System.Drawing.Size(81, 22);
            this.txtCat5.TabIndex = 39;
            this.txtCat5.Visible = false;
            // 
            // label9
            // 
            this.label9.AutoSize = true;
            this.label9.Location = new System.Drawing.Point(46, 170);
            this.label9.Name = "label9";
            this.label9.Size = new System.Drawing.Size(74, 20);
            this.label9.TabIndex = 38;
            this.label9.Text = "High Risk:";
            // 
            // txtCat4
            // 
            this.txtCat4.Location = new System.Drawing.Point(349, 138);
            this.txtCat4.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtCat4.Name = "txtCat4";
            this.txtCat4.Size = new System.Drawing.Size(81, 22);
            this.txtCat4.TabIndex = 37;
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(44, 141);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(42, 20);
            this.label8.TabIndex = 36;
            this.label8.Text = "Poor:";
            // 
            // txtCat3
            // 
            this.txtCat3.Location = new System.Drawing.Point(349, 108);
            this.txtCat3.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtCat3.Name = "txtCat3";
            this.txtCat3.Size = new System.Drawing.Size(81, 22);
            this.txtCat3.TabIndex = 35;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(44, 112);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(35, 20);
            this.label7.TabIndex = 34;
            this.label7.Text = "Fair:";
            // 
            // txtCat2
            // 
            this.txtCat2.Location = new System.Drawing.Point(349, 78);
            this.txtCat2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtCat2.Name = "txtCat2";
            this.txtCat2.Size = new System.Drawing.Size(81, 22);
            this.txtCat2.TabIndex = 33;
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(44, 81);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(49, 20);
            this.label6.TabIndex = 32;
            this.label6.Text = "Good:";
            // 
            // txtCat1
            // 
            this.txtCat1.Location = new System.Drawing.Point(349, 48);
            this.txtCat1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtCat1.Name = "txtCat1";
            this.txtCat1.Properties.MaskSettings.Set("MaskManagerType", typeof(DevExpress.Data.Mask.NumericMaskManager));
            this.txtCat1.Properties.MaskSettings.Set("mask", "P");
            this.txtCat1.Size = new System.Drawing.Size(81, 22);
            this.txtCat1.TabIndex = 31;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(44, 52);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(71, 20);
            this.label5.TabIndex = 30;
            this.label5.Text = "Excellent:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.label4.Location = new System.Drawing.Point(327, 28);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(151, 16);
            this.label4.TabIndex = 29;
            this.label4.Text = "Fire Flow Availability";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.label3.Location = new System.Drawing.Point(38, 28);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(83, 16);
            this.label3.TabIndex = 28;
            this.label3.Text = "Categories";
            // 
            // chkCalculateResidualPressure
            // 
            this.chkCalculateResidualPressure.AutoSize = true;
            this.chkCalculateResidualPressure.Location = new System.Drawing.Point(16, 26);
            this.chkCalculateResidualPressure.Name = "chkCalculateResidualPressure";
            this.chkCalculateResidualPressure.Size = new System.Drawing.Size(207, 24);
            this.chkCalculateResidualPressure.TabIndex = 32;
            this.chkCalculateResidualPressure.Text = "Compute residual pressure";
            this.chkCalculateResidualPressure.UseVisualStyleBackColor = true;
            // 
            // chkCalculateMaxFireflow
            // 
            this.chkCalculateMaxFireflow.AutoSize = true;
            this.chkCalculateMaxFireflow.Location = new System.Drawing.Point(34, 86);
            this.chkCalculateMaxFireflow.Name = "chkCalculateMaxFireflow";
            this.chkCalculateMaxFireflow.Size = new System.Drawing.Size(221, 24);
            this.chkCalculateMaxFireflow.TabIndex = 33;
            this.chkCalculateMaxFireflow.Text = "Compute maximum fire flow";
            this.chkCalculateMaxFireflow.UseVisualStyleBackColor = true;
            this.chkCalculateMaxFireflow.CheckedChanged += new System.EventHandler(this.chkCalculateMaxFireflow_CheckedChanged);
            // 
            // lblMaxVelocity
            // 
            this.lblMaxVelocity.AutoSize = true;
            this.lblMaxVelocity.Location = new System.Drawing.Point(297, 150);
            this.lblMaxVelocity.Name = "lblMaxVelocity";
            this.lblMaxVelocity.Size = new System.Drawing.Size(31, 20);
            this.lblMaxVelocity.TabIndex = 38;
            this.lblMaxVelocity.Text = "ft/s";
            // 
            // txtMaxVelocity
            // 
            this.txtMaxVelocity.Location = new System.Drawing.Point(214, 148);
            this.txtMaxVelocity.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtMaxVelocity.Name = "txtMaxVelocity";
            this.txtMaxVelocity.Size = new System.Drawing.Size(77, 27);
            this.txtMaxVelocity.TabIndex = 37;
            // 
            // chkApplySavedSelection
            // 
            this.chkApplySavedSelection.AutoSize = true;
            this.chkApplySavedSelection.Location = new System.Drawing.Point(34, 222);
            this.chkApplySavedSelection.Name = "chkApplySavedSelection";
            this.chkApplySavedSelection.Size = new System.Drawing.Size(349, 24);
            this.chkApplySavedSelection.TabIndex = 39;
            this.chkApplySavedSelection.Text = "Apply to junctions/pipes within Saved Selection:";
            this.chkApplySavedSelection.UseVisualStyleBackColor = true;
            this.chkApplySavedSelection.CheckedChanged += new System.EventHandler(this.chkApplySavedSelection_CheckedChanged);
            // 
            // cmbSelection
            // 
            this.cmbSelection.FormattingEnabled = true;
            this.cmbSelection.Location = new System.Drawing.Point(57, 252);
            this.cmbSelection.Name = "cmbSelection";
            this.cmbSelection.Size = new System.Drawing.Size(461, 28);
            this.cmbSelection.TabIndex = 42;
            // 
            // chkCalculateAvailableFlow
            // 
            this.chkCalculateAvailableFlow.AutoSize = true;
            this.chkCalculateAvailableFlow.Location = new System.Drawing.Point(16, 56);
            this.chkCalculateAvailableFlow.Name = "chkCalculateAvailableFlow";
            this.chkCalculateAvailableFlow.Size = new System.Drawing.Size(362, 24);
            this.chkCalculateAvailableFlow.TabIndex = 43;
            this.chkCalculateAvailableFlow.Text = "Compute available fire flow @ minimum pressure:";
            this.chkCalculateAvailableFlow.UseVisualStyleBackColor = true;
            this.chkCalculateAvailableFlow.CheckedChanged += new System.EventHandler(this.chkCalculateAvailableFlow_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lblLengthUnit);
            this.groupBox2.Controls.Add(this.lblDiameterUnit);
            this.groupBox2.Controls.Add(this.txtLoss);
            this.groupBox2.Controls.Add(this.lblLoss);
            this.groupBox2.Controls.Add(this.txtRughness);
            this.groupBox2.Controls.Add(this.lblRoughness);
            this.groupBox2.Controls.Add(this.txtLength);
            this.groupBox2.Controls.Add(this.lblLength);
            this.groupBox2.Controls.Add(this.txtDiameter);
            this.groupBox2.Controls.Add(this.lblDiameter);
            this.groupBox2.Controls.Add(this.chkApplyLateral);
            this.groupBox2.Location = new System.Drawing.Point(17, 321);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(694, 95);
            this.groupBox2.TabIndex = 44;
            this.groupBox2.TabStop = false;
            // 
            // lblLengthUnit
            // 
            this.lblLengthUnit.AutoSize = true;
            this.lblLengthUnit.Location = new System.Drawing.Point(542, 27);
            this.lblLengthUnit.Name = "lblLengthUnit";
            this.lblLengthUnit.Size = new System.Drawing.Size(19, 20);
            this.lblLengthUnit.TabIndex = 37;
            this.lblLengthUnit.Text = "ft";
            // 
            // lblDiameterUnit
            // 
            this.lblDiameterUnit.AutoSize = true;
            this.lblDiameterUnit.Location = new System.Drawing.Point(235, 27);
            this.lblDiameterUnit.Name = "lblDiameterUnit";
            this.lblDiameterUnit.Size = new System.Drawing.Size(21, 20);
            this.lblDiameterUnit.TabIndex = 36;
            this.lblDiameterUnit.Text = "in";
            // 
            // txtLoss
            // 
            this.txtLoss.Location = new System.Drawing.Point(469, 59);
            this.txtLoss.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtLoss.Name = "txtLoss";
            this.txtLoss.Size = new System.Drawing.Size(67, 27);
            this.txtLoss.TabIndex = 35;
            // 
            // lblLoss
            // 
            this.lblLoss.AutoSize = true;
            this.lblLoss.Location = new System.Drawing.Point(310, 62);
            this.lblLoss.Name = "lblLoss";
            this.lblLoss.Size = new System.Drawing.Size(129, 20);
            this.lblLoss.TabIndex = 34;
            this.lblLoss.Text = "Lateral minor loss:";
            // 
            // txtRughness
            // 
            this.txtRughness.Location = new System.Drawing.Point(162, 59);
            this.txtRughness.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtRughness.Name = "txtRughness";
            this.txtRughness.Size = new System.Drawing.Size(67, 27);
            this.txtRughness.TabIndex = 33;
            // 
            // lblRoughness
            // 
            this.lblRoughness.AutoSize = true;
            this.lblRoughness.Location = new System.Drawing.Point(23, 62);
            this.lblRoughness.Name = "lblRoughness";
            this.lblRoughness.Size = new System.Drawing.Size(128, 20);
            this.lblRoughness.TabIndex = 32;
            this.lblRoughness.Text = "Lateral roughness:";
            // 
            // txtLength
            // 
            this.txtLength.Location = new System.Drawing.Point(469, 24);
            this.txtLength.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtLength.Name = "txtLength";
            this.txtLength.Size = new System.Drawing.Size(67, 27);
            this.txtLength.TabIndex = 31;
            // 
            // lblLength
            // 
            this.lblLength.AutoSize = true;
            this.lblLength.Location = new System.Drawing.Point(310, 27);
            this.lblLength.Name = "lblLength";
            this.lblLength.Size = new System.Drawing.Size(153, 20);
            this.lblLength.TabIndex = 30;
            this.lblLength.Text = "Default lateral length:";
            // 
            // txtDiameter
            // 
            this.txtDiameter.Location = new System.Drawing.Point(162, 24);
            this.txtDiameter.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtDiameter.Name = "txtDiameter";
            this.txtDiameter.Size = new System.Drawing.Size(67, 27);
            this.txtDiameter.TabIndex = 29;
            // 
            // lblDiameter
            // 
            this.lblDiameter.AutoSize = true;
            this.lblDiameter.Location = new System.Drawing.Point(23, 27);
            this.lblDiameter.Name = "lblDiameter";
            this.lblDiameter.Size = new System.Drawing.Size(121, 20);
            this.lblDiameter.TabIndex = 1;
            this.lblDiameter.Text = "Lateral diameter:";
            // 
            // chkApplyLateral
            // 
            this.chkApplyLateral.AutoSize = true;
            this.chkApplyLateral.Location = new System.Drawing.Point(6, 0);
            this.chkApplyLateral.Name = "chkApplyLateral";
            this.chkApplyLateral.Size = new System.Drawing.Size(217, 24);
            this.chkApplyLateral.TabIndex = 0;
            this.chkApplyLateral.Text = "Include Hydrant Lateral Loss";
            this.chkApplyLateral.UseVisualStyleBackColor = true;
            this.chkApplyLateral.CheckedChanged += new System.EventHandler(this.chkApplyLateral_CheckedChanged);
            // 
            // optMinPressure
            // 
            this.optMinPressure.AutoSize = true;
            this.optMinPressure.Location = new System.Drawing.Point(55, 116);
            this.optMinPressure.Name = "optMinPressure";
            this.optMinPressure.Size = new System.Drawing.Size(152, 24);
            this.optMinPressure.TabIndex = 45;
            this.optMinPressure.TabStop = true;
            this.optMinPressure.Text = "Minimum pressure";
            this.optMinPressure.UseVisualStyleBackColor = true;
            this.optMinPressure.CheckedChanged += new System.EventHandler(this.optMinPressure_CheckedChanged);
            // 
            // optMaxVelocity
            // 
            this.optMaxVelocity.AutoSize = true;
            this.optMaxVelocity.Location = new System.Drawing.Point(55, 146);
            this.optMaxVelocity.Name = "optMaxVelocity";
            this.optMaxVelocity.Size = new System.Drawing.Size(154, 24);
            this.optMaxVelocity.TabIndex = 46;
            this.optMaxVelocity.TabStop = true;
            this.optMaxVelocity.Text = "Maximum velocity:";
            this.optMaxVelocity.UseVisualStyleBackColor = true;
            this.optMaxVelocity.CheckedChanged += new System.EventHandler(this.optMaxVelocity_CheckedChanged);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Controls.Add(this.tabPage3);
            this.tabControl1.Location = new System.Drawing.Point(7, 15);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(741, 468);
            this.tabControl1.TabIndex = 47;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.chkMinResPressure);
            this.tabPage1.Controls.Add(this.lblFlowUnit);
            this.tabPage1.Controls.Add(this.groupOptions);
            this.tabPage1.Controls.Add(this.lblExtendedHours);
            this.tabPage1.Controls.Add(this.txtDuration);
            this.tabPage1.Controls.Add(this.chkExtend);
            this.tabPage1.Controls.Add(this.label10);
            this.tabPage1.Controls.Add(this.cmbTime);
            this.tabPage1.Controls.Add(this.label2);
            this.tabPage1.Controls.Add(this.txtDemand);
            this.tabPage1.Location = new System.Drawing.Point(4, 29);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(733, 435);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Settings";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // chkMinResPressure
            // 
            this.chkMinResPressure.AutoSize = true;
            this.chkMinResPressure.Location = new System.Drawing.Point(348, 53);
            this.chkMinResPressure.Name = "chkMinResPressure";
            this.chkMinResPressure.Size = new System.Drawing.Size(223, 24);
            this.chkMinResPressure.TabIndex = 74;
            this.chkMinResPressure.Text = "Report min. residual pressure";
            this.chkMinResPressure.UseVisualStyleBackColor = true;
            // 
            // lblFlowUnit
            // 
            this.lblFlowUnit.AutoSize = true;
            this.lblFlowUnit.Location = new System.Drawing.Point(274, 17);
            this.lblFlowUnit.Name = "lblFlowUnit";
            this.lblFlowUnit.Size = new System.Drawing.Size(40, 20);
            this.lblFlowUnit.TabIndex = 73;
            this.lblFlowUnit.Text = "gpm";
            // 
            // groupOptions
            // 
            this.groupOptions.Controls.Add(this.chkDualConstraints);
            this.groupOptions.Controls.Add(this.lblLimitingPressure);
            this.groupOptions.Controls.Add(this.lblLimitingVelocity);
            this.groupOptions.Controls.Add(this.lblLimitingPressureUnit);
            this.groupOptions.Controls.Add(this.txtLimitingVelocity);
            this.groupOptions.Controls.Add(this.txtLimitingPressure);
            this.groupOptions.Controls.Add(this.lblLimitingVelocityUnit);
            this.groupOptions.Controls.Add(this.lblMaxFlowMinPressure);
            this.groupOptions.Controls.Add(this.lblMinPressure);
            this.groupOptions.Controls.Add(this.txtMaxFlowMinPressure);
            this.groupOptions.Controls.Add(this.chkCalculateResidualPressure);
            this.groupOptions.Controls.Add(this.txtMaxVelocity);
            this.groupOptions.Controls.Add(this.lblMaxVelocity);
            this.groupOptions.Controls.Add(this.chkCalculateMaxFireflow);
            this.groupOptions.Controls.Add(this.chkApplySavedSelection);
            this.groupOptions.Controls.Add(this.cmbSelection);
            this.groupOptions.Controls.Add(this.txtMinPressure);
            this.groupOptions.Controls.Add(this.chkCalculateAvailableFlow);
            this.groupOptions.Controls.Add(this.optMaxVelocity);
            this.groupOptions.Controls.Add(this.optMinPressure);
            this.groupOptions.Location = new System.Drawing.Point(13, 84);
            this.groupOptions.Name = "groupOptions";
            this.groupOptions.Size = new System.Drawing.Size(686, 298);
            this.groupOptions.TabIndex = 72;
            this.groupOptions.TabStop = false;
            this.groupOptions.Text = "Options";
            // 
            // lblLimitingPressure
            // 
            this.lblLimitingPressure.AutoSize = true;
            this.lblLimitingPressure.Location = new System.Drawing.Point(335, 151);
            this.lblLimitingPressure.Name = "lblLimitingPressure";
            this.lblLimitingPressure.Size = new System.Drawing.Size(125, 20);
            this.lblLimitingPressure.TabIndex = 55;
            this.lblLimitingPressure.Text = "Limiting pressure:";
            // 
            // lblLimitingVelocity
            // 
            this.lblLimitingVelocity.AutoSize = true;
            this.lblLimitingVelocity.Location = new System.Drawing.Point(335, 120);
            this.lblLimitingVelocity.Name = "lblLimitingVelocity";
            this.lblLimitingVelocity.Size = new System.Drawing.Size(121, 20);
            this.lblLimitingVelocity.TabIndex = 54;
            this.lblLimitingVelocity.Text = "Limiting velocity:";
            // 
            // lblLimitingPressureUnit
            // 
            this.lblLimitingPressureUnit.AutoSize = true;
            this.lblLimitingPressureUnit.Location = new System.Drawing.Point(545, 151);
            this.lblLimitingPressureUnit.Name = "lblLimitingPressureUnit";
            this.lblLimitingPressureUnit.Size = new System.Drawing.Size(28, 20);
            this.lblLimitingPressureUnit.TabIndex = 53;
            this.lblLimitingPressureUnit.Text = "psi";
            // 
            // txtLimitingVelocity
            // 
            this.txtLimitingVelocity.Location = new System.Drawing.Point(462, 117);
            this.txtLimitingVelocity.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtLimitingVelocity.Name = "txtLimitingVelocity";
            this.txtLimitingVelocity.Size = new System.Drawing.Size(77, 27);
            this.txtLimitingVelocity.TabIndex = 52;
            // 
            // txtLimitingPressure
            // 
            this.txtLimitingPressure.Location = new System.Drawing.Point(462, 148);
            this.txtLimitingPressure.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtLimitingPressure.Name = "txtLimitingPressure";
            this.txtLimitingPressure.Size = new System.Drawing.Size(77, 27);
            this.txtLimitingPressure.TabIndex = 50;
            // 
            // lblLimitingVelocityUnit
            // 
            this.lblLimitingVelocityUnit.AutoSize = true;
            this.lblLimitingVelocityUnit.Location = new System.Drawing.Point(545, 120);
            this.lblLimitingVelocityUnit.Name = "lblLimitingVelocityUnit";
            this.lblLimitingVelocityUnit.Size = new System.Drawing.Size(31, 20);
            this.lblLimitingVelocityUnit.TabIndex = 51;
            this.lblLimitingVelocityUnit.Text = "ft/s";
            // 
            // lblMaxFlowMinPressure
            // 
            this.lblMaxFlowMinPressure.AutoSize = true;
            this.lblMaxFlowMinPressure.Location = new System.Drawing.Point(297, 120);
            this.lblMaxFlowMinPressure.Name = "lblMaxFlowMinPressure";
            this.lblMaxFlowMinPressure.Size = new System.Drawing.Size(28, 20);
            this.lblMaxFlowMinPressure.TabIndex = 49;
            this.lblMaxFlowMinPressure.Text = "psi";
            // 
            // lblMinPressure
            // 
            this.lblMinPressure.AutoSize = true;
            this.lblMinPressure.Location = new System.Drawing.Point(484, 57);
            this.lblMinPressure.Name = "lblMinPressure";
            this.lblMinPressure.Size = new System.Drawing.Size(28, 20);
            this.lblMinPressure.TabIndex = 48;
            this.lblMinPressure.Text = "psi";
            // 
            // txtMaxFlowMinPressure
            // 
            this.txtMaxFlowMinPressure.Location = new System.Drawing.Point(214, 117);
            this.txtMaxFlowMinPressure.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtMaxFlowMinPressure.Name = "txtMaxFlowMinPressure";
            this.txtMaxFlowMinPressure.Size = new System.Drawing.Size(77, 27);
            this.txtMaxFlowMinPressure.TabIndex = 47;
            // 
            // lblExtendedHours
            // 
            this.lblExtendedHours.AutoSize = true;
            this.lblExtendedHours.Location = new System.Drawing.Point(274, 53);
            this.lblExtendedHours.Name = "lblExtendedHours";
            this.lblExtendedHours.Size = new System.Drawing.Size(55, 20);
            this.lblExtendedHours.TabIndex = 71;
            this.lblExtendedHours.Text = "hour(s)";
            // 
            // txtDuration
            // 
            this.txtDuration.Location = new System.Drawing.Point(227, 50);
            this.txtDuration.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtDuration.Name = "txtDuration";
            this.txtDuration.Size = new System.Drawing.Size(41, 27);
            this.txtDuration.TabIndex = 70;
            // 
            // chkExtend
            // 
            this.chkExtend.AutoSize = true;
            this.chkExtend.Location = new System.Drawing.Point(13, 53);
            this.chkExtend.Name = "chkExtend";
            this.chkExtend.Size = new System.Drawing.Size(215, 24);
            this.chkExtend.TabIndex = 69;
            this.chkExtend.Text = "Extended fire flow duration:";
            this.chkExtend.UseVisualStyleBackColor = true;
            this.chkExtend.CheckedChanged += new System.EventHandler(this.chkExtend_CheckedChanged);
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(348, 21);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(73, 20);
            this.label10.TabIndex = 68;
            this.label10.Text = "EPS Time:";
            // 
            // cmbTime
            // 
            this.cmbTime.FormattingEnabled = true;
            this.cmbTime.Location = new System.Drawing.Point(436, 18);
            this.cmbTime.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbTime.Name = "cmbTime";
            this.cmbTime.Size = new System.Drawing.Size(263, 28);
            this.cmbTime.TabIndex = 67;
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.txtDescription);
            this.tabPage2.Controls.Add(this.label12);
            this.tabPage2.Controls.Add(this.txtCat5);
            this.tabPage2.Controls.Add(this.label4);
            this.tabPage2.Controls.Add(this.label9);
            this.tabPage2.Controls.Add(this.label3);
            this.tabPage2.Controls.Add(this.txtCat4);
            this.tabPage2.Controls.Add(this.label5);
            this.tabPage2.Controls.Add(this.label8);
            this.tabPage2.Controls.Add(this.txtCat1);
            this.tabPage2.Controls.Add(this.txtCat3);
            this.tabPage2.Controls.Add(this.label6);
            this.tabPage2.Controls.Add(this.label7);
            this.tabPage2.Controls.Add(this.txtCat2);
            this.tabPage2.Location = new System.Drawing.Point(4, 29);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(733, 435);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "System Safety Categories";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new System.Drawing.Point(38, 245);
            this.txtDescription.Multiline = true;
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.ReadOnly = true;
            this.txtDescription.Size = new System.Drawing.Size(646, 122);
            this.txtDescription.TabIndex = 78;
            this.txtDescription.Text = "Note: The safety rating is based on fire flow availability. Once the maximum fire flow has been calculated, it is used as the available fire flow for this evaluation.";
            // 
            // tabPage3
            // 
            this.tabPage3.Controls.Add(this.groupBox1);
            this.tabPage3.Controls.Add(this.groupBox2);
            this.tabPage3.Location = new System.Drawing.Point(4, 29);
            this.tabPage3.Name = "tabPage3";
            this.tabPage3.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage3.Size = new System.Drawing.Size(733, 435);
            this.tabPage3.TabIndex = 2;
            this.tabPage3.Text = "Advanced";
            this.tabPage3.UseVisualStyleBackColor = true;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.groupHydrantConnect);
            this.groupBox1.Controls.Add(this.lblElevationLayer);
            this.groupBox1.Controls.Add(this.cmbElevationData);
            this.groupBox1.Controls.Add(this.btnUpdateHydrantSymbol);
            this.groupBox1.Controls.Add(this.cmbHydrantIDFld);
            this.groupBox1.Controls.Add(this.lblHydrantIDFld);
            this.groupBox1.Controls.Add(this.cmbHydrantLayer);
            this.groupBox1.Controls.Add(this.optTargetHydrant);
            this.groupBox1.Controls.Add(this.optTargetJunction);
            this.groupBox1.Location = new System.Drawing.Point(17, 15);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(694, 291);
            this.groupBox1.TabIndex = 73;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Analysis Target";
            // 
            // groupHydrantConnect
            // 
            this.groupHydrantConnect.Controls.Add(this.optHydrantLatLayer);
            this.groupHydrantConnect.Controls.Add(this.optHydrantPipeID);
            this.groupHydrantConnect.Controls.Add(this.cmbHydrantPipeIDFld);
            this.groupHydrantConnect.Controls.Add(this.btnAutoAssociate);
            this.groupHydrantConnect.Controls.Add(this.lblSearchDistance);
            this.groupHydrantConnect.Controls.Add(this.cmbLateralLayer);
            this.groupHydrantConnect.Controls.Add(this.cmbHydrantLengthFld);
            this.groupHydrantConnect.Controls.Add(this.txtHydrantDistance);
            this.groupHydrantConnect.Controls.Add(this.lblHydrantLenFld);
            this.groupHydrantConnect.Location = new System.Drawing.Point(6, 93);
            this.groupHydrantConnect.Name = "groupHydrantConnect";
            this.groupHydrantConnect.Size = new System.Drawing.Size(682, 141);
            this.groupHydrantConnect.TabIndex = 69;
            this.groupHydrantConnect.TabStop = false;
            this.groupHydrantConnect.Text = "Hydrant Connectivity";
            // 
            // optHydrantLatLayer
            // 
            this.optHydrantLatLayer.AutoSize = true;
            this.optHydrantLatLayer.Location = new System.Drawing.Point(10, 102);
            this.optHydrantLatLayer.Name = "optHydrantLatLayer";
            this.optHydrantLatLayer.Size = new System.Drawing.Size(204, 24);
            this.optHydrantLatLayer.TabIndex = 67;
            this.optHydrantLatLayer.TabStop = true;
            this.optHydrantLatLayer.Text = "Connected to lateral layer:";
            this.optHydrantLatLayer.UseVisualStyleBackColor = true;
            this.optHydrantLatLayer.CheckedChanged += new System.EventHandler(this.optHydrantLatLayer_CheckedChanged);
            // 
            // optHydrantPipeID
            // 
            this.optHydrantPipeID.AutoSize = true;
            this.optHydrantPipeID.Location = new System.Drawing.Point(10, 26);
            this.optHydrantPipeID.Name = "optHydrantPipeID";
            this.optHydrantPipeID.Size = new System.Drawing.Size(192, 24);
            this.optHydrantPipeID.TabIndex = 66;
            this.optHydrantPipeID.TabStop = true;
            this.optHydrantPipeID.Text = "Associated pipe ID field:";
            this.optHydrantPipeID.UseVisualStyleBackColor = true;
            this.optHydrantPipeID.CheckedChanged += new System.EventHandler(this.optHydrantPipeID_CheckedChanged);
            // 
            // cmbHydrantPipeIDFld
            // 
            this.cmbHydrantPipeIDFld.FormattingEnabled = true;
            this.cmbHydrantPipeIDFld.Location = new System.Drawing.Point(208, 26);
            this.cmbHydrantPipeIDFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbHydrantPipeIDFld.Name = "cmbHydrantPipeIDFld";
            this.cmbHydrantPipeIDFld.Size = new System.Drawing.Size(89, 28);
            this.cmbHydrantPipeIDFld.TabIndex = 65;
            // 
            // btnAutoAssociate
            // 
            this.btnAutoAssociate.Location = new System.Drawing.Point(490, 24);
            this.btnAutoAssociate.Name = "btnAutoAssociate";
            this.btnAutoAssociate.Size = new System.Drawing.Size(178, 29);
            this.btnAutoAssociate.TabIndex = 63;
            this.btnAutoAssociate.Text = "Auto Associate to Pipes";
            this.btnAutoAssociate.UseVisualStyleBackColor = true;
            this.btnAutoAssociate.Click += new System.EventHandler(this.btnAutoAssociate_Click);
            // 
            // lblSearchDistance
            // 
            this.lblSearchDistance.AutoSize = true;
            this.lblSearchDistance.Location = new System.Drawing.Point(304, 29);
            this.lblSearchDistance.Name = "lblSearchDistance";
            this.lblSearchDistance.Size = new System.Drawing.Size(115, 20);
            this.lblSearchDistance.TabIndex = 61;
            this.lblSearchDistance.Text = "Search distance:";
            // 
            // cmbLateralLayer
            // 
            this.cmbLateralLayer.FormattingEnabled = true;
            this.cmbLateralLayer.Location = new System.Drawing.Point(304, 101);
            this.cmbLateralLayer.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbLateralLayer.Name = "cmbLateralLayer";
            this.cmbLateralLayer.Size = new System.Drawing.Size(364, 28);
            this.cmbLateralLayer.TabIndex = 57;
            // 
            // cmbHydrantLengthFld
            // 
            this.cmbHydrantLengthFld.FormattingEnabled = true;
            this.cmbHydrantLengthFld.Location = new System.Drawing.Point(429, 64);
            this.cmbHydrantLengthFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbHydrantLengthFld.Name = "cmbHydrantLengthFld";
            this.cmbHydrantLengthFld.Size = new System.Drawing.Size(239, 28);
            this.cmbHydrantLengthFld.TabIndex = 57;
            // 
            // txtHydrantDistance
            // 
            this.txtHydrantDistance.Location = new System.Drawing.Point(429, 25);
            this.txtHydrantDistance.Name = "txtHydrantDistance";
            this.txtHydrantDistance.Size = new System.Drawing.Size(55, 27);
            this.txtHydrantDistance.TabIndex = 62;
            // 
            // lblHydrantLenFld
            // 
            this.lblHydrantLenFld.AutoSize = true;
            this.lblHydrantLenFld.Location = new System.Drawing.Point(136, 67);
            this.lblHydrantLenFld.Name = "lblHydrantLenFld";
            this.lblHydrantLenFld.Size = new System.Drawing.Size(261, 20);
            this.lblHydrantLenFld.TabIndex = 56;
            this.lblHydrantLenFld.Text = "Hydrant lateral length field (optional):";
            // 
            // lblElevationLayer
            // 
            this.lblElevationLayer.AutoSize = true;
            this.lblElevationLayer.Location = new System.Drawing.Point(37, 249);
            this.lblElevationLayer.Name = "lblElevationLayer";
            this.lblElevationLayer.Size = new System.Drawing.Size(166, 20);
            this.lblElevationLayer.TabIndex = 68;
            this.lblElevationLayer.Text = "Hydrant elevation layer:";
            // 
            // cmbElevationData
            // 
            this.cmbElevationData.FormattingEnabled = true;
            this.cmbElevationData.Location = new System.Drawing.Point(310, 246);
            this.cmbElevationData.Name = "cmbElevationData";
            this.cmbElevationData.Size = new System.Drawing.Size(364, 28);
            this.cmbElevationData.TabIndex = 67;
            // 
            // btnUpdateHydrantSymbol
            // 
            this.btnUpdateHydrantSymbol.Location = new System.Drawing.Point(555, 55);
            this.btnUpdateHydrantSymbol.Name = "btnUpdateHydrantSymbol";
            this.btnUpdateHydrantSymbol.Size = new System.Drawing.Size(133, 29);
            this.btnUpdateHydrantSymbol.TabIndex = 66;
            this.btnUpdateHydrantSymbol.Text = "Update Symbols";
            this.btnUpdateHydrantSymbol.UseVisualStyleBackColor = true;
            this.btnUpdateHydrantSymbol.Click += new System.EventHandler(this.btnUpdateHydrantSymbol_Click);
            // 
            // cmbHydrantIDFld
            // 
            this.cmbHydrantIDFld.FormattingEnabled = true;
            this.cmbHydrantIDFld.Location = new System.Drawing.Point(435, 55);
            this.cmbHydrantIDFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbHydrantIDFld.Name = "cmbHydrantIDFld";
            this.cmbHydrantIDFld.Size = new System.Drawing.Size(114, 28);
            this.cmbHydrantIDFld.TabIndex = 57;
            // 
            // lblHydrantIDFld
            // 
            this.lblHydrantIDFld.AutoSize = true;
            this.lblHydrantIDFld.Location = new System.Drawing.Point(310, 58);
            this.lblHydrantIDFld.Name = "lblHydrantIDFld";
            this.lblHydrantIDFld.Size = new System.Drawing.Size(118, 20);
            this.lblHydrantIDFld.TabIndex = 56;
            this.lblHydrantIDFld.Text = "Hydrant ID field:";
            // 
            // cmbHydrantLayer
            // 
            this.cmbHydrantLayer.FormattingEnabled = true;
            this.cmbHydrantLayer.Location = new System.Drawing.Point(149, 55);
            this.cmbHydrantLayer.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbHydrantLayer.Name = "cmbHydrantLayer";
            this.cmbHydrantLayer.Size = new System.Drawing.Size(154, 28);
            this.cmbHydrantLayer.TabIndex = 53;
            this.cmbHydrantLayer.SelectedIndexChanged += new System.EventHandler(this.cmbHydrantLayer_SelectedIndexChanged);
            // 
            // optTargetHydrant
            // 
            this.optTargetHydrant.AutoSize = true;
            this.optTargetHydrant.Location = new System.Drawing.Point(16, 56);
            this.optTargetHydrant.Name = "optTargetHydrant";
            this.optTargetHydrant.Size = new System.Drawing.Size(122, 24);
            this.optTargetHydrant.TabIndex = 1;
            this.optTargetHydrant.TabStop = true;
            this.optTargetHydrant.Text = "Hydrant layer:";
            this.optTargetHydrant.UseVisualStyleBackColor = true;
            this.optTargetHydrant.CheckedChanged += new System.EventHandler(this.optTargetHydrant_CheckedChanged);
            // 
            // optTargetJunction
            // 
            this.optTargetJunction.AutoSize = true;
            this.optTargetJunction.Location = new System.Drawing.Point(16, 26);
            this.optTargetJunction.Name = "optTargetJunction";
            this.optTargetJunction.Size = new System.Drawing.Size(90, 24);
            this.optTargetJunction.TabIndex = 0;
            this.optTargetJunction.TabStop = true;
            this.optTargetJunction.Text = "Junctions";
            this.optTargetJunction.UseVisualStyleBackColor = true;
            this.optTargetJunction.CheckedChanged += new System.EventHandler(this.optTargetJunction_CheckedChanged);
            // 
            // chkDualConstraints
            // 
            this.chkDualConstraints.AutoSize = true;
            this.chkDualConstraints.Location = new System.Drawing.Point(57, 182);
            this.chkDualConstraints.Name = "chkDualConstraints";
            this.chkDualConstraints.Size = new System.Drawing.Size(137, 24);
            this.chkDualConstraints.TabIndex = 56;
            this.chkDualConstraints.Text = "Dual constraints";
            this.chkDualConstraints.UseVisualStyleBackColor = true;
            // 
            // frmFireflowOption
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(765, 544);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmFireflowOption";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Run Options - System Safety";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmFireflowOption_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.txtCat5.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCat4.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCat3.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCat2.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCat1.Properties)).EndInit();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            this.groupOptions.ResumeLayout(false);
            this.groupOptions.PerformLayout();
            this.tabPage2.ResumeLayout(false);
            this.tabPage2.PerformLayout();
            this.tabPage3.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupHydrantConnect.ResumeLayout(false);
            this.groupHydrantConnect.PerformLayout();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.TextBox txtMinPressure;
        private System.Windows.Forms.TextBox txtDemand;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label label3;
        private DevExpress.XtraEditors.TextEdit txtCat1;
        private DevExpress.XtraEditors.TextEdit txtCat5;
        private System.Windows.Forms.Label label9;
        private DevExpress.XtraEditors.TextEdit txtCat4;
        private System.Windows.Forms.Label label8;
        private DevExpress.XtraEditors.TextEdit txtCat3;
        private System.Windows.Forms.Label label7;
        private DevExpress.XtraEditors.TextEdit txtCat2;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.CheckBox chkCalculateResidualPressure;
        private System.Windows.Forms.CheckBox chkCalculateMaxFireflow;
        private System.Windows.Forms.Label lblMaxVelocity;
        private System.Windows.Forms.TextBox txtMaxVelocity;
        private System.Windows.Forms.CheckBox chkApplySavedSelection;
        private System.Windows.Forms.ComboBox cmbSelection;
        private System.Windows.Forms.Label label12;
        private System.Windows.Forms.CheckBox chkCalculateAvailableFlow;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox txtLoss;
        private System.Windows.Forms.Label lblLoss;
        private System.Windows.Forms.TextBox txtRughness;
        private System.Windows.Forms.Label lblRoughness;
        private System.Windows.Forms.TextBox txtLength;
        private System.Windows.Forms.Label lblLength;
        private System.Windows.Forms.TextBox txtDiameter;
        private System.Windows.Forms.Label lblDiameter;
        private System.Windows.Forms.CheckBox chkApplyLateral;
        private System.Windows.Forms.Label lblLengthUnit;
        private System.Windows.Forms.Label lblDiameterUnit;
        private System.Windows.Forms.RadioButton optMinPressure;
        private System.Windows.Forms.RadioButton optMaxVelocity;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        private System.Windows.Forms.TabPage tabPage2;
        private System.Windows.Forms.GroupBox groupOptions;
        private System.Windows.Forms.Label lblExtendedHours;
        private System.Windows.Forms.TextBox txtDuration;
        private System.Windows.Forms.CheckBox chkExtend;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.ComboBox cmbTime;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton optTargetHydrant;
        private System.Windows.Forms.RadioButton optTargetJunction;
        private System.Windows.Forms.ComboBox cmbHydrantLayer;
        private System.Windows.Forms.ComboBox cmbHydrantIDFld;
        private System.Windows.Forms.Label lblHydrantIDFld;
        private System.Windows.Forms.Button btnAutoAssociate;
        private System.Windows.Forms.TextBox txtHydrantDistance;
        private System.Windows.Forms.Label lblSearchDistance;
        private System.Windows.Forms.TabPage tabPage3;
        private System.Windows.Forms.ComboBox cmbHydrantPipeIDFld;
        private System.Windows.Forms.Button btnUpdateHydrantSymbol;
        private System.Windows.Forms.TextBox txtMaxFlowMinPressure;
        private System.Windows.Forms.Label lblMaxFlowMinPressure;
        private System.Windows.Forms.Label lblMinPressure;
        private System.Windows.Forms.Label lblElevationLayer;
        private System.Windows.Forms.ComboBox cmbElevationData;
        private System.Windows.Forms.Label lblFlowUnit;
        private System.Windows.Forms.CheckBox chkMinResPressure;
        private System.Windows.Forms.TextBox txtDescription;
        private System.Windows.Forms.Label lblLimitingPressure;
        private System.Windows.Forms.Label lblLimitingVelocity;
        private System.Windows.Forms.Label lblLimitingPressureUnit;
        private System.Windows.Forms.TextBox txtLimitingVelocity;
        private System.Windows.Forms.TextBox txtLimitingPressure;
        private System.Windows.Forms.Label lblLimitingVelocityUnit;
        private System.Windows.Forms.ComboBox cmbHydrantLengthFld;
        private System.Windows.Forms.Label lblHydrantLenFld;
        private System.Windows.Forms.GroupBox groupHydrantConnect;
        private System.Windows.Forms.RadioButton optHydrantPipeID;
        private System.Windows.Forms.RadioButton optHydrantLatLayer;
        private System.Windows.Forms.ComboBox cmbLateralLayer;
        private System.Windows.Forms.CheckBox chkDualConstraints;
    }
}
