namespace CyneTra.AssetModule;

partial class frmAssetProjectOptions
{
  private System.ComponentModel.IContainer components = null;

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
    components = new System.ComponentModel.Container();
    label2 = new Label();
    lblBudget = new Label();
    button1 = new Button();
    okButton = new Button();
    cmbRiskLevel = new ComboBox();
    label3 = new Label();
    txtDistance = new TextBox();
    cmbMaxLinks = new ComboBox();
    label4 = new Label();
    txtBudget = new TextBox();
    groupBox1 = new GroupBox();
    optByLength = new RadioButton();
    optByCost = new RadioButton();
    txtLength = new TextBox();
    lblLength = new Label();
    chkApplyRiskWeighting = new CheckBox();
    cmbRiskWeight = new ComboBox();
    toolTip1 = new ToolTip(components);
    groupBox1.SuspendLayout();
    SuspendLayout();
    // 
    // label2
    // 
    label2.AutoSize = true;
    label2.Location = new Point(15, 171);
    label2.Name = "label2";
    label2.Size = new Size(136, 20);
    label2.TabIndex = 36;
    label2.Text = "Minimum risk level:";
    // 
    // lblBudget
    // 
    lblBudget.AutoSize = true;
    lblBudget.Location = new Point(15, 101);
    lblBudget.Name = "lblBudget";
    lblBudget.Size = new Size(181, 20);
    lblBudget.TabIndex = 34;
    lblBudget.Text = "Maximum project budget:";
    // 
    // button1
    // 
    button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
    button1.DialogResult = DialogResult.Cancel;
    button1.Location = new Point(15, 317);
    button1.Margin = new Padding(5, 5, 5, 5);
    button1.Name = "button1";
    button1.Size = new Size(101, 35);
    button1.TabIndex = 33;
    button1.Text = "&Cancel";
    // 
    // okButton
    // 
    okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Left;
    okButton.Location = new Point(267, 317);
    okButton.Margin = new Padding(5, 5, 5, 5);
    okButton.Name = "okButton";
    okButton.Size = new Size(101, 35);
    okButton.TabIndex = 32;
    okButton.Text = "&OK";
    okButton.Click += okButton_Click;
    // 
    // cmbRiskLevel
    // 
    cmbRiskLevel.FormattingEnabled = true;
    cmbRiskLevel.Location = new Point(200, 168);
    cmbRiskLevel.Margin = new Padding(3, 4, 3, 4);
    cmbRiskLevel.Name = "cmbRiskLevel";
    cmbRiskLevel.Size = new Size(171, 28);
    cmbRiskLevel.TabIndex = 39;
    // 
    // label3
    // 
    label3.AutoSize = true;
    label3.Location = new Point(15, 244);
    label3.Name = "label3";
    label3.Size = new Size(183, 20);
    label3.TabIndex = 40;
    label3.Text = "Maximum search distance:";
    // 
    // txtDistance
    // 
    txtDistance.Location = new Point(200, 241);
    txtDistance.Margin = new Padding(3, 4, 3, 4);
    txtDistance.Name = "txtDistance";
    txtDistance.Size = new Size(171, 27);
    txtDistance.TabIndex = 41;
    // 
    // cmbMaxLinks
    // 
    cmbMaxLinks.FormattingEnabled = true;
    cmbMaxLinks.Location = new Point(200, 205);
    cmbMaxLinks.Margin = new Padding(3, 4, 3, 4);
    cmbMaxLinks.Name = "cmbMaxLinks";
    cmbMaxLinks.Size = new Size(171, 28);
    cmbMaxLinks.TabIndex = 43;
    // 
    // label4
    // 
    label4.AutoSize = true;
    label4.Location = new Point(15, 209);
    label4.Name = "label4";
    label4.Size = new Size(161, 20);
    label4.TabIndex = 42;
    label4.Text = "Maximum tracing links:";
    // 
    // txtBudget
    // 
    txtBudget.Location = new Point(200, 97);
    txtBudget.Margin = new Padding(3, 4, 3, 4);
    txtBudget.Name = "txtBudget";
    txtBudget.Size = new Size(171, 27);
    txtBudget.TabIndex = 44;
    // 
    // groupBox1
    // 
    groupBox1.Controls.Add(optByLength);
    groupBox1.Controls.Add(optByCost);
    groupBox1.Location = new Point(18, 11);
    groupBox1.Name = "groupBox1";
    groupBox1.Size = new Size(350, 79);
    groupBox1.TabIndex = 45;
    groupBox1.TabStop = false;
    groupBox1.Text = "Project Sizing Method";
    // 
    // optByLength
    // 
    optByLength.AutoSize = true;
    optByLength.Location = new Point(202, 35);
    optByLength.Name = "optByLength";
    optByLength.Size = new Size(92, 24);
    optByLength.TabIndex = 1;
    optByLength.TabStop = true;
    optByLength.Text = "By length";
    optByLength.UseVisualStyleBackColor = true;
    optByLength.CheckedChanged += optByLength_CheckedChanged;
    // 
    // optByCost
    // 
    optByCost.AutoSize = true;
    optByCost.Location = new Point(21, 35);
    optByCost.Name = "optByCost";
    optByCost.Size = new Size(77, 24);
    optByCost.TabIndex = 0;
    optByCost.TabStop = true;
    optByCost.Text = "By cost";
    optByCost.UseVisualStyleBackColor = true;
    optByCost.CheckedChanged += optByCost_CheckedChanged;
    // 
    // txtLength
    // 
    txtLength.Location = new Point(200, 132);
    txtLength.Margin = new Padding(3, 4, 3, 4);
    txtLength.Name = "txtLength";
    txtLength.Size = new Size(171, 27);
    txtLength.TabIndex = 47;
    // 
    // lblLength
    // 
    lblLength.AutoSize = true;
    lblLength.Location = new Point(15, 136);
    lblLength.Name = "lblLength";
    lblLength.Size = new Size(91, 20);
    lblLength.TabIndex = 46;
    lblLength.Text = "Total length:";
    // 
    // chkApplyRiskWeighting
    // 
    chkApplyRiskWeighting.AutoSize = true;
    chkApplyRiskWeighting.Location = new Point(15, 281);
    chkApplyRiskWeighting.Name = "chkApplyRiskWeighting";
    chkApplyRiskWeighting.Size = new Size(135, 24);
    chkApplyRiskWeighting.TabIndex = 51;
    chkApplyRiskWeighting.Text = "Average risk by:";
    chkApplyRiskWeighting.UseVisualStyleBackColor = true;
    chkApplyRiskWeighting.CheckedChanged += chkApplyRiskWeighting_CheckedChanged;
    // 
    // cmbRiskWeight
    // 
    cmbRiskWeight.DropDownStyle = ComboBoxStyle.DropDownList;
    cmbRiskWeight.FormattingEnabled = true;
    cmbRiskWeight.Location = new Point(200, 276);
    cmbRiskWeight.Name = "cmbRiskWeight";
    cmbRiskWeight.Size = new Size(171, 28);
    cmbRiskWeight.TabIndex = 50;
    cmbRiskWeight.SelectedIndexChanged += cmbRiskWeight_SelectedIndexChanged;
    // 
    // frmAssetProjectOptions
    // 
    AutoScaleDimensions = new SizeF(8F, 20F);
    AutoScaleMode = AutoScaleMode.Font;
    ClientSize = new Size(390, 371);
    Controls.Add(cmbRiskWeight);
    Controls.Add(chkApplyRiskWeighting);
    Controls.Add(txtLength);
    Controls.Add(lblLength);
    Controls.Add(groupBox1);
    Controls.Add(txtBudget);
    Controls.Add(cmbMaxLinks);
    Controls.Add(label4);
    Controls.Add(txtDistance);
    Controls.Add(label3);
    Controls.Add(cmbRiskLevel);
    Controls.Add(label2);
    Controls.Add(lblBudget);
    Controls.Add(button1);
    Controls.Add(okButton);
    FormBorderStyle = FormBorderStyle.FixedDialog;
    Margin = new Padding(5, 5, 5, 5);
    MaximizeBox = false;
    MinimizeBox = false;
    Name = "frmAssetProjectOptions";
    Padding = new Padding(11, 13, 11, 13);
    ShowIcon = false;
    ShowInTaskbar = false;
    StartPosition = FormStartPosition.CenterParent;
    Text = "Options";
    groupBox1.ResumeLayout(false);
    groupBox1.PerformLayout();
    ResumeLayout(false);
    PerformLayout();
  }

  private Label label2;
  private Label lblBudget;
  private Button button1;
  private Button okButton;
  private ComboBox cmbRiskLevel;
  private Label label3;
  private TextBox txtDistance;
  private ComboBox cmbMaxLinks;
  private Label label4;
  private TextBox txtBudget;
  private GroupBox groupBox1;
  private RadioButton optByLength;
  private RadioButton optByCost;
  private TextBox txtLength;
  private Label lblLength;
  private CheckBox chkApplyRiskWeighting;
  private ComboBox cmbRiskWeight;
  private ToolTip toolTip1;
}
