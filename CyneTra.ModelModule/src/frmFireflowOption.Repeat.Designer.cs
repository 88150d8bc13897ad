using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using DevExpress.XtraEditors;

namespace CyneTra.ModelModule;

partial class frmFireflowOption
{
	private IContainer components = null;

	private Button okButton;

	private Button button1;

	private TextBox txtMinPressure;

	private TextBox txtDemand;

	private Label label2;

	private TextEdit txtCat1;

	private TextEdit txtCat5;

	private Label label9;

	private TextEdit txtCat4;

	private Label label8;

	private TextEdit txtCat3;

	private Label label7;

	private TextEdit txtCat2;

	private Label label6;

	private Label label5;

	private Label label4;

	private Label label3;

	private CheckBox chkCalculateResidualPressure;

	private CheckBox chkCalculateMaxFireflow;

	private Label lblMaxVelocity;

	private TextBox txtMaxVelocity;

	private CheckBox chkApplySavedSelection;

	private ComboBox cmbSelection;

	private Label label12;

	private CheckBox chkCalculateAvailableFlow;

	private GroupBox groupBox2;

	private TextBox txtLoss;

	private Label lblLoss;

	private TextBox txtRughness;

	private Label lblRoughness;

	private TextBox txtLength;

	private Label lblLength;

	private TextBox txtDiameter;

	private Label lblDiameter;

	private CheckBox chkApplyLateral;

	private Label lblLengthUnit;

	private Label lblDiameterUnit;

	private RadioButton optMinPressure;

	private RadioButton optMaxVelocity;

	private TabControl tabControl1;

	private TabPage tabPage1;

	private TabPage tabPage2;

	private GroupBox groupOptions;

	private Label lblExtendedHours;

	private TextBox txtDuration;

	private CheckBox chkExtend;

	private Label label10;

	private ComboBox cmbTime;

	private GroupBox groupBox1;

	private RadioButton optTargetHydrant;

	private RadioButton optTargetJunction;

	private ComboBox cmbHydrantLayer;

	private ComboBox cmbHydrantIDFld;

	private Label lblHydrantIDFld;

	private Button btnAutoAssociate;

	private TextBox txtHydrantDistance;

	private Label lblSearchDistance;

	private TabPage tabPage3;

	private ComboBox cmbHydrantPipeIDFld;

	private Button btnUpdateHydrantSymbol;

	private TextBox txtMaxFlowMinPressure;

	private Label lblMaxFlowMinPressure;

	private Label lblMinPressure;

	private Label lblElevationLayer;

	private ComboBox cmbElevationData;

	private Label lblFlowUnit;

	private CheckBox chkMinResPressure;

	private TextBox txtDescription;

	private Label lblLimitingPressure;

	private Label lblLimitingVelocity;

	private Label lblLimitingPressureUnit;

	private TextBox txtLimitingVelocity;

	private TextBox txtLimitingPressure;

	private Label lblLimitingVelocityUnit;

	private ComboBox cmbHydrantLengthFld;

	private Label lblHydrantLenFld;

	private GroupBox groupHydrantConnect;

	private RadioButton optHydrantPipeID;

	private RadioButton optHydrantLatLayer;

	private ComboBox cmbLateralLayer;

	private CheckBox chkDualConstraints;

	protected override void Dispose(bool disposing)
	{
		if (disposing && components != null)
		{
			components.Dispose();
		}
		base.Dispose(disposing);
	}

	private void InitializeComponent()
	{
		okButton = new Button();
		button1 = new Button();
		txtMinPressure = new TextBox();
		txtDemand = new TextBox();
		label2 = new Label();
		label12 = new Label();
		txtCat5 = new TextEdit();
		label9 = new Label();
		txtCat4 = new TextEdit();
		label8 = new Label();
		txtCat3 = new TextEdit();
		label7 = new Label();
		txtCat2 = new TextEdit();
		label6 = new Label();
		txtCat1 = new TextEdit();
		label5 = new Label();
		label4 = new Label();
		label3 = new Label();
		chkCalculateResidualPressure = new CheckBox();
		chkCalculateMaxFireflow = new CheckBox();
		lblMaxVelocity = new Label();
		txtMaxVelocity = new TextBox();
		chkApplySavedSelection = new CheckBox();
		cmbSelection = new ComboBox();
		chkCalculateAvailableFlow = new CheckBox();
		groupBox2 = new GroupBox();
		lblLengthUnit = new Label();
		lblDiameterUnit = new Label();
		txtLoss = new TextBox();
		lblLoss = new Label();
		txtRughness = new TextBox();
		lblRoughness = new Label();
		txtLength = new TextBox();
		lblLength = new Label();
		txtDiameter = new TextBox();
		lblDiameter = new Label();
		chkApplyLateral = new CheckBox();
		optMinPressure = new RadioButton();
		optMaxVelocity = new RadioButton();
		tabControl1 = new TabControl();
		tabPage1 = new TabPage();
		chkMinResPressure = new CheckBox();
		lblFlowUnit = new Label();
		groupOptions = new GroupBox();
		lblLimitingPressure = new Label();
		lblLimitingVelocity = new Label();
		lblLimitingPressureUnit = new Label();
		txtLimitingVelocity = new TextBox();
		txtLimitingPressure = new TextBox();
		lblLimitingVelocityUnit = new Label();
		lblMaxFlowMinPressure = new Label();
		lblMinPressure = new Label();
		txtMaxFlowMinPressure = new TextBox();
		lblExtendedHours = new Label();
		txtDuration = new TextBox();
		chkExtend = new CheckBox();
		label10 = new Label();
		cmbTime = new ComboBox();
		tabPage2 = new TabPage();
		txtDescription = new TextBox();
		tabPage3 = new TabPage();
		groupBox1 = new GroupBox();
		groupHydrantConnect = new GroupBox();
		optHydrantLatLayer = new RadioButton();
		optHydrantPipeID = new RadioButton();
		cmbHydrantPipeIDFld = new ComboBox();
		btnAutoAssociate = new Button();
		lblSearchDistance = new Label();
		cmbLateralLayer = new ComboBox();
		cmbHydrantLengthFld = new ComboBox();
		txtHydrantDistance = new TextBox();
		lblHydrantLenFld = new Label();
		lblElevationLayer = new Label();
		cmbElevationData = new ComboBox();
		btnUpdateHydrantSymbol = new Button();
		cmbHydrantIDFld = new ComboBox();
		lblHydrantIDFld = new Label();
		cmbHydrantLayer = new ComboBox();
		optTargetHydrant = new RadioButton();
		optTargetJunction = new RadioButton();
		chkDualConstraints = new CheckBox();
		((ISupportInitialize)txtCat5.Properties).BeginInit();
		((ISupportInitialize)txtCat4.Properties).BeginInit();
		((ISupportInitialize)txtCat3.Properties).BeginInit();
		((ISupportInitialize)txtCat2.Properties).BeginInit();
		((ISupportInitialize)txtCat1.Properties).BeginInit();
		groupBox2.SuspendLayout();
		tabControl1.SuspendLayout();
		tabPage1.SuspendLayout();
		groupOptions.SuspendLayout();
		tabPage2.SuspendLayout();
		tabPage3.SuspendLayout();
		groupBox1.SuspendLayout();
		groupHydrantConnect.SuspendLayout();
		SuspendLayout();
		okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		okButton.Location = new Point(646, 491);
		okButton.Margin = new Padding(4, 5, 4, 5);
		okButton.Name = "okButton";
		okButton.Size = new Size(100, 34);
		okButton.TabIndex = 25;
		okButton.Text = "&OK";
		okButton.Click += okButton_Click;
		button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
		button1.DialogResult = DialogResult.Cancel;
		button1.Location = new Point(28, 491);
		button1.Margin = new Padding(4, 5, 4, 5);
		button1.Name = "button1";
		button1.Size = new Size(100, 34);
		button1.TabIndex = 26;
		button1.Text = "&Cancel";
		button1.Click += button1_Click;
		txtMinPressure.Location = new Point(411, 54);
		txtMinPressure.Margin = new Padding(3, 4, 3, 4);
		txtMinPressure.Name = "txtMinPressure";
		txtMinPressure.Size = new Size(67, 27);
		txtMinPressure.TabIndex = 28;
		txtDemand.Location = new Point(200, 14);
		txtDemand.Margin = new Padding(3, 4, 3, 4);
		txtDemand.Name = "txtDemand";
		txtDemand.Size = new Size(68, 27);
		txtDemand.TabIndex = 30;
		label2.AutoSize = true;
		label2.Location = new Point(13, 17);
		label2.Name = "label2";
		label2.Size = new Size(179, 20);
		label2.TabIndex = 29;
		label2.Text = "Default fire flow demand:";
		label12.AutoSize = true;
		label12.Location = new Point(351, 168);
		label12.Name = "label12";
		label12.Size = new Size(61, 20);
		label12.TabIndex = 77;
		label12.Text = "The rest";
		txtCat5.Location = new Point(351, 166);
		txtCat5.Margin = new Padding(3, 4, 3, 4);
		txtCat5.Name = "txtCat5";
		txtCat5.Properties.MaskSettings.Set("MaskManagerType", typeof(DevExpress.Data.Mask.NumericMaskManager));
		txtCat5.Properties.MaskSettings.Set("mask", "P");
		txtCat5.Size = new Size(81, 22);
		txtCat5.TabIndex = 39;
		txtCat5.Visible = false;
		label9.AutoSize = true;
		label9.Location = new Point(46, 170);
		label9.Name = "label9";
		label9.Size = new Size(74, 20);
		label9.TabIndex = 38;
		label9.Text = "High Risk:";
		txtCat4.Location = new Point(349, 138);
		txtCat4.Margin = new Padding(3, 4, 3, 4);
		txtCat4.Name = "txtCat4";
		txtCat4.Size = new Size(81, 22);
		txtCat4.TabIndex = 37;
		label8.AutoSize = true;
		label8.Location = new Point(44, 141);
		label8.Name = "label8";
		label8.Size = new Size(42, 20);
		label8.TabIndex = 36;
		label8.Text = "Poor:";
		txtCat3.Location = new Point(349, 108);
		txtCat3.Margin = new Padding(3, 4, 3, 4);
		txtCat3.Name = "txtCat3";
		txtCat3.Size = new Size(81, 22);
		txtCat3.TabIndex = 35;
		label7.AutoSize = true;
		label7.Location = new Point(44, 112);
		label7.Name = "label7";
		label7.Size = new Size(35, 20);
		label7.TabIndex = 34;
		label7.Text = "Fair:";
		txtCat2.Location = new Point(349, 78);
		txtCat2.Margin = new Padding(3, 4, 3, 4);
		txtCat2.Name = "txtCat2";
		txtCat2.Size = new Size(81, 22);
		txtCat2.TabIndex = 33;
		label6.AutoSize = true;
		label6.Location = new Point(44, 81);
		label6.Name = "label6";
		label6.Size = new Size(49, 20);
		label6.TabIndex = 32;
		label6.Text = "Good:";
		txtCat1.Location = new Point(349, 48);
		txtCat1.Margin = new Padding(3, 4, 3, 4);
		txtCat1.Name = "txtCat1";
		txtCat1.Properties.MaskSettings.Set("MaskManagerType", typeof(DevExpress.Data.Mask.NumericMaskManager));
		txtCat1.Properties.MaskSettings.Set("mask", "P");
		txtCat1.Size = new Size(81, 22);
		txtCat1.TabIndex = 31;
		label5.AutoSize = true;
		label5.Location = new Point(44, 52);
		label5.Name = "label5";
		label5.Size = new Size(71, 20);
		label5.TabIndex = 30;
		label5.Text = "Excellent:";
		label4.AutoSize = true;
		label4.Font = new Font("Microsoft Sans Serif", 7.8f, FontStyle.Bold, GraphicsUnit.Point);
		label4.Location = new Point(327, 28);
		label4.Name = "label4";
		label4.Size = new Size(151, 16);
		label4.TabIndex = 29;
		label4.Text = "Fire Flow Availability";
		label3.AutoSize = true;
		label3.Font = new Font("Microsoft Sans Serif", 7.8f, FontStyle.Bold, GraphicsUnit.Point);
		label3.Location = new Point(38, 28);
		label3.Name = "label3";
		label3.Size = new Size(83, 16);
		label3.TabIndex = 28;
		label3.Text = "Categories";
		chkCalculateResidualPressure.AutoSize = true;
		chkCalculateResidualPressure.Location = new Point(16, 26);
		chkCalculateResidualPressure.Name = "chkCalculateResidualPressure";
		chkCalculateResidualPressure.Size = new Size(207, 24);
		chkCalculateResidualPressure.TabIndex = 32;
		chkCalculateResidualPressure.Text = "Compute residual pressure";
		chkCalculateResidualPressure.UseVisualStyleBackColor = true;
		chkCalculateMaxFireflow.AutoSize = true;
		chkCalculateMaxFireflow.Location = new Point(34, 86);
		chkCalculateMaxFireflow.Name = "chkCalculateMaxFireflow";
		chkCalculateMaxFireflow.Size = new Size(221, 24);
		chkCalculateMaxFireflow.TabIndex = 33;
		chkCalculateMaxFireflow.Text = "Compute maximum fire flow";
		chkCalculateMaxFireflow.UseVisualStyleBackColor = true;
		chkCalculateMaxFireflow.CheckedChanged += chkCalculateMaxFireflow_CheckedChanged;
		lblMaxVelocity.AutoSize = true;
		lblMaxVelocity.Location = new Point(297, 150);
		lblMaxVelocity.Name = "lblMaxVelocity";
		lblMaxVelocity.Size = new Size(31, 20);
		lblMaxVelocity.TabIndex = 38;
		lblMaxVelocity.Text = "ft/s";
		txtMaxVelocity.Location = new Point(214, 148);
		txtMaxVelocity.Margin = new Padding(3, 4, 3, 4);
		txtMaxVelocity.Name = "txtMaxVelocity";
		txtMaxVelocity.Size = new Size(77, 27);
		txtMaxVelocity.TabIndex = 37;
		chkApplySavedSelection.AutoSize = true;
		chkApplySavedSelection.Location = new Point(34, 222);
		chkApplySavedSelection.Name = "chkApplySavedSelection";
		chkApplySavedSelection.Size = new Size(349, 24);
		chkApplySavedSelection.TabIndex = 39;
		chkApplySavedSelection.Text = "Apply to junctions/pipes within Saved Selection:";
		chkApplySavedSelection.UseVisualStyleBackColor = true;
		chkApplySavedSelection.CheckedChanged += chkApplySavedSelection_CheckedChanged;
		cmbSelection.FormattingEnabled = true;
		cmbSelection.Location = new Point(57, 252);
		cmbSelection.Name = "cmbSelection";
		cmbSelection.Size = new Size(461, 28);
		cmbSelection.TabIndex = 42;
		chkCalculateAvailableFlow.AutoSize = true;
		chkCalculateAvailableFlow.Location = new Point(16, 56);
		chkCalculateAvailableFlow.Name = "chkCalculateAvailableFlow";
		chkCalculateAvailableFlow.Size = new Size(362, 24);
		chkCalculateAvailableFlow.TabIndex = 43;
		chkCalculateAvailableFlow.Text = "Compute available fire flow @ minimum pressure:";
		chkCalculateAvailableFlow.UseVisualStyleBackColor = true;
		chkCalculateAvailableFlow.CheckedChanged += chkCalculateAvailableFlow_CheckedChanged;
		groupBox2.Controls.Add(lblLengthUnit);
		groupBox2.Controls.Add(lblDiameterUnit);
		groupBox2.Controls.Add(txtLoss);
		groupBox2.Controls.Add(lblLoss);
		groupBox2.Controls.Add(txtRughness);
		groupBox2.Controls.Add(lblRoughness);
		groupBox2.Controls.Add(txtLength);
		groupBox2.Controls.Add(lblLength);
		groupBox2.Controls.Add(txtDiameter);
		groupBox2.Controls.Add(lblDiameter);
		groupBox2.Controls.Add(chkApplyLateral);
		groupBox2.Location = new Point(17, 321);
		groupBox2.Name = "groupBox2";
		groupBox2.Size = new Size(694, 95);
		groupBox2.TabIndex = 44;
		groupBox2.TabStop = false;
		lblLengthUnit.AutoSize = true;
		lblLengthUnit.Location = new Point(542, 27);
		lblLengthUnit.Name = "lblLengthUnit";
		lblLengthUnit.Size = new Size(19, 20);
		lblLengthUnit.TabIndex = 37;
		lblLengthUnit.Text = "ft";
		lblDiameterUnit.AutoSize = true;
		lblDiameterUnit.Location = new Point(235, 27);
		lblDiameterUnit.Name = "lblDiameterUnit";
		lblDiameterUnit.Size = new Size(21, 20);
		lblDiameterUnit.TabIndex = 36;
		lblDiameterUnit.Text = "in";
		txtLoss.Location = new Point(469, 59);
		txtLoss.Margin = new Padding(3, 4, 3, 4);
		txtLoss.Name = "txtLoss";
		txtLoss.Size = new Size(67, 27);
		txtLoss.TabIndex = 35;
		lblLoss.AutoSize = true;
		lblLoss.Location = new Point(310, 62);
		lblLoss.Name = "lblLoss";
		lblLoss.Size = new Size(129, 20);
		lblLoss.TabIndex = 34;
		lblLoss.Text = "Lateral minor loss:";
		txtRughness.Location = new Point(162, 59);
		txtRughness.Margin = new Padding(3, 4, 3, 4);
		txtRughness.Name = "txtRughness";
		txtRughness.Size = new Size(67, 27);
		txtRughness.TabIndex = 33;
		lblRoughness.AutoSize = true;
		lblRoughness.Location = new Point(23, 62);
		lblRoughness.Name = "lblRoughness";
		lblRoughness.Size = new Size(128, 20);
		lblRoughness.TabIndex = 32;
		lblRoughness.Text = "Lateral roughness:";
		txtLength.Location = new Point(469, 24);
		txtLength.Margin = new Padding(3, 4, 3, 4);
		txtLength.Name = "txtLength";
		txtLength.Size = new Size(67, 27);
		txtLength.TabIndex = 31;
		lblLength.AutoSize = true;
		lblLength.Location = new Point(310, 27);
		lblLength.Name = "lblLength";
		lblLength.Size = new Size(153, 20);
		lblLength.TabIndex = 30;
		lblLength.Text = "Default lateral length:";
		txtDiameter.Location = new Point(162, 24);
		txtDiameter.Margin = new Padding(3, 4, 3, 4);
		txtDiameter.Name = "txtDiameter";
		txtDiameter.Size = new Size(67, 27);
		txtDiameter.TabIndex = 29;
		lblDiameter.AutoSize = true;
		lblDiameter.Location = new Point(23, 27);
		lblDiameter.Name = "lblDiameter";
		lblDiameter.Size = new Size(121, 20);
		lblDiameter.TabIndex = 1;
		lblDiameter.Text = "Lateral diameter:";
		chkApplyLateral.AutoSize = true;
		chkApplyLateral.Location = new Point(6, 0);
		chkApplyLateral.Name = "chkApplyLateral";
		chkApplyLateral.Size = new Size(217, 24);
		chkApplyLateral.TabIndex = 0;
		chkApplyLateral.Text = "Include Hydrant Lateral Loss";
		chkApplyLateral.UseVisualStyleBackColor = true;
		chkApplyLateral.CheckedChanged += chkApplyLateral_CheckedChanged;
		optMinPressure.AutoSize = true;
		optMinPressure.Location = new Point(55, 116);
		optMinPressure.Name = "optMinPressure";
		optMinPressure.Size = new Size(152, 24);
		optMinPressure.TabIndex = 45;
		optMinPressure.TabStop = true;
		optMinPressure.Text = "Minimum pressure";
		optMinPressure.UseVisualStyleBackColor = true;
		optMinPressure.CheckedChanged += optMinPressure_CheckedChanged;
		optMaxVelocity.AutoSize = true;
		optMaxVelocity.Location = new Point(55, 146);
		optMaxVelocity.Name = "optMaxVelocity";
		optMaxVelocity.Size = new Size(154, 24);
		optMaxVelocity.TabIndex = 46;
		optMaxVelocity.TabStop = true;
		optMaxVelocity.Text = "Maximum velocity:";
		optMaxVelocity.UseVisualStyleBackColor = true;
		optMaxVelocity.CheckedChanged += optMaxVelocity_CheckedChanged;
		tabControl1.Controls.Add(tabPage1);
		tabControl1.Controls.Add(tabPage2);
		tabControl1.Controls.Add(tabPage3);
		tabControl1.Location = new Point(7, 15);
		tabControl1.Name = "tabControl1";
		tabControl1.SelectedIndex = 0;
		tabControl1.Size = new Size(741, 468);
		tabControl1.TabIndex = 47;
		tabPage1.Controls.Add(chkMinResPressure);
		tabPage1.Controls.Add(lblFlowUnit);
		tabPage1.Controls.Add(groupOptions);
		tabPage1.Controls.Add(lblExtendedHours);
		tabPage1.Controls.Add(txtDuration);
		tabPage1.Controls.Add(chkExtend);
		tabPage1.Controls.Add(label10);
		tabPage1.Controls.Add(cmbTime);
		tabPage1.Controls.Add(label2);
		tabPage1.Controls.Add(txtDemand);
		tabPage1.Location = new Point(4, 29);
		tabPage1.Name = "tabPage1";
		tabPage1.Padding = new Padding(3);
		tabPage1.Size = new Size(733, 435);
		tabPage1.TabIndex = 0;
		tabPage1.Text = "Settings";
		tabPage1.UseVisualStyleBackColor = true;
		chkMinResPressure.AutoSize = true;
		chkMinResPressure.Location = new Point(348, 53);
		chkMinResPressure.Name = "chkMinResPressure";
		chkMinResPressure.Size = new Size(223, 24);
		chkMinResPressure.TabIndex = 74;
		chkMinResPressure.Text = "Report min. residual pressure";
		chkMinResPressure.UseVisualStyleBackColor = true;
		lblFlowUnit.AutoSize = true;
		lblFlowUnit.Location = new Point(274, 17);
		lblFlowUnit.Name = "lblFlowUnit";
		lblFlowUnit.Size = new Size(40, 20);
		lblFlowUnit.TabIndex = 73;
		lblFlowUnit.Text = "gpm";
		groupOptions.Controls.Add(chkDualConstraints);
		groupOptions.Controls.Add(lblLimitingPressure);
		groupOptions.Controls.Add(lblLimitingVelocity);
		groupOptions.Controls.Add(lblLimitingPressureUnit);
		groupOptions.Controls.Add(txtLimitingVelocity);
		groupOptions.Controls.Add(txtLimitingPressure);
		groupOptions.Controls.Add(lblLimitingVelocityUnit);
		groupOptions.Controls.Add(lblMaxFlowMinPressure);
		groupOptions.Controls.Add(lblMinPressure);
		groupOptions.Controls.Add(txtMaxFlowMinPressure);
		groupOptions.Controls.Add(chkCalculateResidualPressure);
		groupOptions.Controls.Add(txtMaxVelocity);
		groupOptions.Controls.Add(lblMaxVelocity);
		groupOptions.Controls.Add(chkCalculateMaxFireflow);
		groupOptions.Controls.Add(chkApplySavedSelection);
		groupOptions.Controls.Add(cmbSelection);
		groupOptions.Controls.Add(txtMinPressure);
		groupOptions.Controls.Add(chkCalculateAvailableFlow);
		groupOptions.Controls.Add(optMaxVelocity);
		groupOptions.Controls.Add(optMinPressure);
		groupOptions.Location = new Point(13, 84);
		groupOptions.Name = "groupOptions";
		groupOptions.Size = new Size(686, 298);
		groupOptions.TabIndex = 72;
		groupOptions.TabStop = false;
		groupOptions.Text = "Options";
		lblLimitingPressure.AutoSize = true;
		lblLimitingPressure.Location = new Point(335, 151);
		lblLimitingPressure.Name = "lblLimitingPressure";
		lblLimitingPressure.Size = new Size(125, 20);
		lblLimitingPressure.TabIndex = 55;
		lblLimitingPressure.Text = "Limiting pressure:";
		lblLimitingVelocity.AutoSize = true;
		lblLimitingVelocity.Location = new Point(335, 120);
		lblLimitingVelocity.Name = "lblLimitingVelocity";
		lblLimitingVelocity.Size = new Size(121, 20);
		lblLimitingVelocity.TabIndex = 54;
		lblLimitingVelocity.Text = "Limiting velocity:";
		lblLimitingPressureUnit.AutoSize = true;
		lblLimitingPressureUnit.Location = new Point(545, 151);
		lblLimitingPressureUnit.Name = "lblLimitingPressureUnit";
		lblLimitingPressureUnit.Size = new Size(28, 20);
		lblLimitingPressureUnit.TabIndex = 53;
		lblLimitingPressureUnit.Text = "psi";
		txtLimitingVelocity.Location = new Point(462, 117);
		txtLimitingVelocity.Margin = new Padding(3, 4, 3, 4);
		txtLimitingVelocity.Name = "txtLimitingVelocity";
		txtLimitingVelocity.Size = new Size(77, 27);
		txtLimitingVelocity.TabIndex = 52;
		txtLimitingPressure.Location = new Point(462, 148);
		txtLimitingPressure.Margin = new Padding(3, 4, 3, 4);
		txtLimitingPressure.Name = "txtLimitingPressure";
		txtLimitingPressure.Size = new Size(77, 27);
		txtLimitingPressure.TabIndex = 50;
		lblLimitingVelocityUnit.AutoSize = true;
		lblLimitingVelocityUnit.Location = new Point(545, 120);
		lblLimitingVelocityUnit.Name = "lblLimitingVelocityUnit";
		lblLimitingVelocityUnit.Size = new Size(31, 20);
		lblLimitingVelocityUnit.TabIndex = 51;
		lblLimitingVelocityUnit.Text = "ft/s";
		lblMaxFlowMinPressure.AutoSize = true;
		lblMaxFlowMinPressure.Location = new Point(297, 120);
		lblMaxFlowMinPressure.Name = "lblMaxFlowMinPressure";
		lblMaxFlowMinPressure.Size = new Size(28, 20);
		lblMaxFlowMinPressure.TabIndex = 49;
		lblMaxFlowMinPressure.Text = "psi";
		lblMinPressure.AutoSize = true;
		lblMinPressure.Location = new Point(484, 57);
		lblMinPressure.Name = "lblMinPressure";
		lblMinPressure.Size = new Size(28, 20);
		lblMinPressure.TabIndex = 48;
		lblMinPressure.Text = "psi";
		txtMaxFlowMinPressure.Location = new Point(214, 117);
		txtMaxFlowMinPressure.Margin = new Padding(3, 4, 3, 4);
		txtMaxFlowMinPressure.Name = "txtMaxFlowMinPressure";
		txtMaxFlowMinPressure.Size = new Size(77, 27);
		txtMaxFlowMinPressure.TabIndex = 47;
		lblExtendedHours.AutoSize = true;
		lblExtendedHours.Location = new Point(274, 53);
		lblExtendedHours.Name = "lblExtendedHours";
		lblExtendedHours.Size = new Size(55, 20);
		lblExtendedHours.TabIndex = 71;
		lblExtendedHours.Text = "hour(s)";
		txtDuration.Location = new Point(227, 50);
		txtDuration.Margin = new Padding(3, 4, 3, 4);
		txtDuration.Name = "txtDuration";
		txtDuration.Size = new Size(41, 27);
		txtDuration.TabIndex = 70;
		chkExtend.AutoSize = true;
		chkExtend.Location = new Point(13, 53);
		chkExtend.Name = "chkExtend";
		chkExtend.Size = new Size(215, 24);
		chkExtend.TabIndex = 69;
		chkExtend.Text = "Extended fire flow duration:";
		chkExtend.UseVisualStyleBackColor = true;
		chkExtend.CheckedChanged += chkExtend_CheckedChanged;
		label10.AutoSize = true;
		label10.Location = new Point(348, 21);
		label10.Name = "label10";
		label10.Size = new Size(73, 20);
		label10.TabIndex = 68;
		label10.Text = "EPS Time:";
		cmbTime.FormattingEnabled = true;
		cmbTime.Location = new Point(436, 18);
		cmbTime.Margin = new Padding(3, 4, 3, 4);
		cmbTime.Name = "cmbTime";
		cmbTime.Size = new Size(263, 28);
		cmbTime.TabIndex = 67;
		tabPage2.Controls.Add(txtDescription);
		tabPage2.Controls.Add(label12);
		tabPage2.Controls.Add(txtCat5);
		tabPage2.Controls.Add(label4);
		tabPage2.Controls.Add(label9);
		tabPage2.Controls.Add(label3);
		tabPage2.Controls.Add(txtCat4);
		tabPage2.Controls.Add(label5);
		tabPage2.Controls.Add(label8);
		tabPage2.Controls.Add(txtCat1);
		tabPage2.Controls.Add(txtCat3);
		tabPage2.Controls.Add(label6);
		tabPage2.Controls.Add(label7);
		tabPage2.Controls.Add(txtCat2);
		tabPage2.Location = new Point(4, 29);
		tabPage2.Name = "tabPage2";
		tabPage2.Padding = new Padding(3);
		tabPage2.Size = new Size(733, 435);
		tabPage2.TabIndex = 1;
		tabPage2.Text = "System Safety Categories";
		tabPage2.UseVisualStyleBackColor = true;
		txtDescription.Location = new Point(38, 245);
		txtDescription.Multiline = true;
		txtDescription.Name = "txtDescription";
		txtDescription.ReadOnly = true;
		txtDescription.Size = new Size(646, 122);
		txtDescription.TabIndex = 78;
		txtDescription.Text = "Note: The safety rating is based on fire flow availability. Once the maximum fire flow has been calculated, it is used as the available fire flow for this evaluation.";
		tabPage3.Controls.Add(groupBox1);
		tabPage3.Controls.Add(groupBox2);
		tabPage3.Location = new Point(4, 29);
		tabPage3.Name = "tabPage3";
		tabPage3.Padding = new Padding(3);
		tabPage3.Size = new Size(733, 435);
		tabPage3.TabIndex = 2;
		tabPage3.Text = "Advanced";
		tabPage3.UseVisualStyleBackColor = true;
		groupBox1.Controls.Add(groupHydrantConnect);
		groupBox1.Controls.Add(lblElevationLayer);
		groupBox1.Controls.Add(cmbElevationData);
		groupBox1.Controls.Add(btnUpdateHydrantSymbol);
		groupBox1.Controls.Add(cmbHydrantIDFld);
		groupBox1.Controls.Add(lblHydrantIDFld);
		groupBox1.Controls.Add(cmbHydrantLayer);
		groupBox1.Controls.Add(optTargetHydrant);
		groupBox1.Controls.Add(optTargetJunction);
		groupBox1.Location = new Point(17, 15);
		groupBox1.Name = "groupBox1";
		groupBox1.Size = new Size(694, 291);
		groupBox1.TabIndex = 73;
		groupBox1.TabStop = false;
		groupBox1.Text = "Analysis Target";
		groupHydrantConnect.Controls.Add(optHydrantLatLayer);
		groupHydrantConnect.Controls.Add(optHydrantPipeID);
		groupHydrantConnect.Controls.Add(cmbHydrantPipeIDFld);
		groupHydrantConnect.Controls.Add(btnAutoAssociate);
		groupHydrantConnect.Controls.Add(lblSearchDistance);
		groupHydrantConnect.Controls.Add(cmbLateralLayer);
		groupHydrantConnect.Controls.Add(cmbHydrantLengthFld);
		groupHydrantConnect.Controls.Add(txtHydrantDistance);
		groupHydrantConnect.Controls.Add(lblHydrantLenFld);
		groupHydrantConnect.Location = new Point(6, 93);
		groupHydrantConnect.Name = "groupHydrantConnect";
		groupHydrantConnect.Size = new Size(682, 141);
		groupHydrantConnect.TabIndex = 69;
		groupHydrantConnect.TabStop = false;
		groupHydrantConnect.Text = "Hydrant Connectivity";
		optHydrantLatLayer.AutoSize = true;
		optHydrantLatLayer.Location = new Point(10, 102);
		optHydrantLatLayer.Name = "optHydrantLatLayer";
		optHydrantLatLayer.Size = new Size(204, 24);
		optHydrantLatLayer.TabIndex = 67;
		optHydrantLatLayer.TabStop = true;
		optHydrantLatLayer.Text = "Connected to lateral layer:";
		optHydrantLatLayer.UseVisualStyleBackColor = true;
		optHydrantLatLayer.CheckedChanged += optHydrantLatLayer_CheckedChanged;
		optHydrantPipeID.AutoSize = true;
		optHydrantPipeID.Location = new Point(10, 26);
		optHydrantPipeID.Name = "optHydrantPipeID";
		optHydrantPipeID.Size = new Size(192, 24);
		optHydrantPipeID.TabIndex = 66;
		optHydrantPipeID.TabStop = true;
		optHydrantPipeID.Text = "Associated pipe ID field:";
		optHydrantPipeID.UseVisualStyleBackColor = true;
		optHydrantPipeID.CheckedChanged += optHydrantPipeID_CheckedChanged;
		cmbHydrantPipeIDFld.FormattingEnabled = true;
		cmbHydrantPipeIDFld.Location = new Point(208, 26);
		cmbHydrantPipeIDFld.Margin = new Padding(3, 4, 3, 4);
		cmbHydrantPipeIDFld.Name = "cmbHydrantPipeIDFld";
		cmbHydrantPipeIDFld.Size = new Size(89, 28);
		cmbHydrantPipeIDFld.TabIndex = 65;
		btnAutoAssociate.Location = new Point(490, 24);
		btnAutoAssociate.Name = "btnAutoAssociate";
		btnAutoAssociate.Size = new Size(178, 29);
		btnAutoAssociate.TabIndex = 63;
		btnAutoAssociate.Text = "Auto Associate to Pipes";
		btnAutoAssociate.UseVisualStyleBackColor = true;
		btnAutoAssociate.Click += btnAutoAssociate_Click;
		lblSearchDistance.AutoSize = true;
		lblSearchDistance.Location = new Point(304, 29);
		lblSearchDistance.Name = "lblSearchDistance";
		lblSearchDistance.Size = new Size(115, 20);
		lblSearchDistance.TabIndex = 61;
		lblSearchDistance.Text = "Search distance:";
		cmbLateralLayer.FormattingEnabled = true;
		cmbLateralLayer.Location = new Point(304, 101);
		cmbLateralLayer.Margin = new Padding(3, 4, 3, 4);
		cmbLateralLayer.Name = "cmbLateralLayer";
		cmbLateralLayer.Size = new Size(364, 28);
		cmbLateralLayer.TabIndex = 57;
		cmbHydrantLengthFld.FormattingEnabled = true;
		cmbHydrantLengthFld.Location = new Point(429, 64);
		cmbHydrantLengthFld.Margin = new Padding(3, 4, 3, 4);
		cmbHydrantLengthFld.Name = "cmbHydrantLengthFld";
		cmbHydrantLengthFld.Size = new Size(239, 28);
		cmbHydrantLengthFld.TabIndex = 57;
		txtHydrantDistance.Location = new Point(429, 25);
		txtHydrantDistance.Name = "txtHydrantDistance";
		txtHydrantDistance.Size = new Size(55, 27);
		txtHydrantDistance.TabIndex = 62;
		lblHydrantLenFld.AutoSize = true;
		lblHydrantLenFld.Location = new Point(136, 67);
		lblHydrantLenFld.Name = "lblHydrantLenFld";
		lblHydrantLenFld.Size = new Size(261, 20);
		lblHydrantLenFld.TabIndex = 56;
		lblHydrantLenFld.Text = "Hydrant lateral length field (optional):";
		lblElevationLayer.AutoSize = true;
		lblElevationLayer.Location = new Point(37, 249);
		lblElevationLayer.Name = "lblElevationLayer";
		lblElevationLayer.Size = new Size(166, 20);
		lblElevationLayer.TabIndex = 68;
		lblElevationLayer.Text = "Hydrant elevation layer:";
		cmbElevationData.FormattingEnabled = true;
		cmbElevationData.Location = new Point(310, 246);
		cmbElevationData.Name = "cmbElevationData";
		cmbElevationData.Size = new Size(364, 28);
		cmbElevationData.TabIndex = 67;
		btnUpdateHydrantSymbol.Location = new Point(555, 55);
		btnUpdateHydrantSymbol.Name = "btnUpdateHydrantSymbol";
		btnUpdateHydrantSymbol.Size = new Size(133, 29);
		btnUpdateHydrantSymbol.TabIndex = 66;
		btnUpdateHydrantSymbol.Text = "Update Symbols";
		btnUpdateHydrantSymbol.UseVisualStyleBackColor = true;
		btnUpdateHydrantSymbol.Click += btnUpdateHydrantSymbol_Click;
		cmbHydrantIDFld.FormattingEnabled = true;
		cmbHydrantIDFld.Location = new Point(435, 55);
		cmbHydrantIDFld.Margin = new Padding(3, 4, 3, 4);
		cmbHydrantIDFld.Name = "cmbHydrantIDFld";
		cmbHydrantIDFld.Size = new Size(114, 28);
		cmbHydrantIDFld.TabIndex = 57;
		lblHydrantIDFld.AutoSize = true;
		lblHydrantIDFld.Location = new Point(310, 58);
		lblHydrantIDFld.Name = "lblHydrantIDFld";
		lblHydrantIDFld.Size = new Size(118, 20);
		lblHydrantIDFld.TabIndex = 56;
		lblHydrantIDFld.Text = "Hydrant ID field:";
		cmbHydrantLayer.FormattingEnabled = true;
		cmbHydrantLayer.Location = new Point(149, 55);
		cmbHydrantLayer.Margin = new Padding(3, 4, 3, 4);
		cmbHydrantLayer.Name = "cmbHydrantLayer";
		cmbHydrantLayer.Size = new Size(154, 28);
		cmbHydrantLayer.TabIndex = 53;
		cmbHydrantLayer.SelectedIndexChanged += cmbHydrantLayer_SelectedIndexChanged;
		optTargetHydrant.AutoSize = true;
		optTargetHydrant.Location = new Point(16, 56);
		optTargetHydrant.Name = "optTargetHydrant";
		optTargetHydrant.Size = new Size(122, 24);
		optTargetHydrant.TabIndex = 1;
		optTargetHydrant.TabStop = true;
		optTargetHydrant.Text = "Hydrant layer:";
		optTargetHydrant.UseVisualStyleBackColor = true;
		optTargetHydrant.CheckedChanged += optTargetHydrant_CheckedChanged;
		optTargetJunction.AutoSize = true;
		optTargetJunction.Location = new Point(16, 26);
		optTargetJunction.Name = "optTargetJunction";
		optTargetJunction.Size = new Size(90, 24);
		optTargetJunction.TabIndex = 0;
		optTargetJunction.TabStop = true;
		optTargetJunction.Text = "Junctions";
		optTargetJunction.UseVisualStyleBackColor = true;
		optTargetJunction.CheckedChanged += optTargetJunction_CheckedChanged;
		chkDualConstraints.AutoSize = true;
		chkDualConstraints.Location = new Point(57, 182);
		chkDualConstraints.Name = "chkDualConstraints";
		chkDualConstraints.Size = new Size(137, 24);
		chkDualConstraints.TabIndex = 56;
		chkDualConstraints.Text = "Dual constraints";
		chkDualConstraints.UseVisualStyleBackColor = true;
		base.AutoScaleDimensions = new SizeF(8f, 20f);
		base.AutoScaleMode = AutoScaleMode.Font;
		base.ClientSize = new Size(765, 544);
		base.Controls.Add(tabControl1);
		base.Controls.Add(button1);
		base.Controls.Add(okButton);
		base.FormBorderStyle = FormBorderStyle.FixedDialog;
		base.KeyPreview = true;
		base.Margin = new Padding(4, 5, 4, 5);
		base.MaximizeBox = false;
		base.MinimizeBox = false;
		base.Name = "frmFireflowOption";
		base.Padding = new Padding(12, 14, 12, 14);
		base.ShowIcon = false;
		base.ShowInTaskbar = false;
		base.StartPosition = FormStartPosition.CenterParent;
		Text = "Run Options - System Safety";
		base.KeyDown += frmFireflowOption_KeyDown;
		((ISupportInitialize)txtCat5.Properties).EndInit();
		((ISupportInitialize)txtCat4.Properties).EndInit();
		((ISupportInitialize)txtCat3.Properties).EndInit();
		((ISupportInitialize)txtCat2.Properties).EndInit();
		((ISupportInitialize)txtCat1.Properties).EndInit();
		groupBox2.ResumeLayout(false);
		groupBox2.PerformLayout();
		tabControl1.ResumeLayout(false);
		tabPage1.ResumeLayout(false);
		tabPage1.PerformLayout();
		groupOptions.ResumeLayout(false);
		groupOptions.PerformLayout();
		tabPage2.ResumeLayout(false);
		tabPage2.PerformLayout();
		tabPage3.ResumeLayout(false);
		groupBox1.ResumeLayout(false);
		groupBox1.PerformLayout();
		groupHydrantConnect.ResumeLayout(false);
		groupHydrantConnect.PerformLayout();
		ResumeLayout(false);
	}
}
