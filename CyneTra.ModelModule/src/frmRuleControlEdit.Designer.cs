namespace CyneTra.ModelModule
{
    partial class frmRuleControlEdit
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmRuleControlEdit));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.lblStatement = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbStateType = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.lblRuleID = new System.Windows.Forms.Label();
            this.txtRuleID = new System.Windows.Forms.TextBox();
            this.cmbKeywordRule = new System.Windows.Forms.ComboBox();
            this.cmbKeywordCondition = new System.Windows.Forms.ComboBox();
            this.cmbKeywordAction = new System.Windows.Forms.ComboBox();
            this.cmbKeywordPriority = new System.Windows.Forms.ComboBox();
            this.cmbPriority = new System.Windows.Forms.ComboBox();
            this.groupCondition = new System.Windows.Forms.GroupBox();
            this.cmbParameterExpression = new System.Windows.Forms.ComboBox();
            this.cmbParameterVariable = new System.Windows.Forms.ComboBox();
            this.cmbParameterValve = new System.Windows.Forms.ComboBox();
            this.cmbParameterPump = new System.Windows.Forms.ComboBox();
            this.cmbParameterPipe = new System.Windows.Forms.ComboBox();
            this.cmbParameterReservoir = new System.Windows.Forms.ComboBox();
            this.cmbParameterJunction = new System.Windows.Forms.ComboBox();
            this.label5 = new System.Windows.Forms.Label();
            this.txtValue = new System.Windows.Forms.TextBox();
            this.cmbRelation = new System.Windows.Forms.ComboBox();
            this.lblRelation = new System.Windows.Forms.Label();
            this.cmbParameterLink = new System.Windows.Forms.ComboBox();
            this.cmbParameterTank = new System.Windows.Forms.ComboBox();
            this.cmbParameterNode = new System.Windows.Forms.ComboBox();
            this.cmbParameterSystem = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.lblConditionAssetID = new System.Windows.Forms.Label();
            this.btnConditionAssetID = new System.Windows.Forms.Button();
            this.txtAssetIDCondition = new System.Windows.Forms.TextBox();
            this.cmbAssetTypeCondition = new System.Windows.Forms.ComboBox();
            this.lblConditionAssetType = new System.Windows.Forms.Label();
            this.groupVariable = new System.Windows.Forms.GroupBox();
            this.cmbVariableJunction = new System.Windows.Forms.ComboBox();
            this.cmbVariableReservoir = new System.Windows.Forms.ComboBox();
            this.cmbVariableTank = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtVariableName = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.lblVariableAssetID = new System.Windows.Forms.Label();
            this.btnVariableAssetID = new System.Windows.Forms.Button();
            this.txtAssetIDVariable = new System.Windows.Forms.TextBox();
            this.cmbAssetTypeVariable = new System.Windows.Forms.ComboBox();
            this.label11 = new System.Windows.Forms.Label();
            this.cmbVariableNode = new System.Windows.Forms.ComboBox();
            this.cmbVariableLink = new System.Windows.Forms.ComboBox();
            this.cmbVariablePump = new System.Windows.Forms.ComboBox();
            this.cmbVariableValve = new System.Windows.Forms.ComboBox();
            this.cmbVariablePipe = new System.Windows.Forms.ComboBox();
            this.cmbVariableSystem = new System.Windows.Forms.ComboBox();
            this.groupAction = new System.Windows.Forms.GroupBox();
            this.cmbActionVariable = new System.Windows.Forms.ComboBox();
            this.lblVariable = new System.Windows.Forms.Label();
            this.btnSelectLink = new System.Windows.Forms.Button();
            this.txtLinkID = new System.Windows.Forms.TextBox();
            this.cmbLinkType = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtSetting = new System.Windows.Forms.TextBox();
            this.optStatusSetting = new System.Windows.Forms.RadioButton();
            this.optStatusClose = new System.Windows.Forms.RadioButton();
            this.optStatusOpen = new System.Windows.Forms.RadioButton();
            this.lblLinkID = new System.Windows.Forms.Label();
            this.label10 = new System.Windows.Forms.Label();
            this.groupExpression = new System.Windows.Forms.GroupBox();
            this.txtExpression = new System.Windows.Forms.TextBox();
            this.label6 = new System.Windows.Forms.Label();
            this.txtExpressionName = new System.Windows.Forms.TextBox();
            this.label8 = new System.Windows.Forms.Label();
            this.cmbKeywordExpression = new System.Windows.Forms.ComboBox();
            this.cmbKeywordVariable = new System.Windows.Forms.ComboBox();
            this.groupBox3.SuspendLayout();
            this.groupCondition.SuspendLayout();
            this.groupVariable.SuspendLayout();
            this.groupAction.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupExpression.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(47, 412);
            this.btnOK.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 36);
            this.btnOK.TabIndex = 11;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(373, 412);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 36);
            this.btnCancel.TabIndex = 12;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.lblStatement);
            this.groupBox3.Location = new System.Drawing.Point(12, 298);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(484, 107);
            this.groupBox3.TabIndex = 29;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Statement";
            // 
            // lblStatement
            // 
            this.lblStatement.Location = new System.Drawing.Point(16, 26);
            this.lblStatement.Multiline = true;
            this.lblStatement.Name = "lblStatement";
            this.lblStatement.ReadOnly = true;
            this.lblStatement.Size = new System.Drawing.Size(462, 62);
            this.lblStatement.TabIndex = 0;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(27, 9);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(113, 20);
            this.label1.TabIndex = 37;
            this.label1.Text = "Statement type:";
            // 
            // cmbStateType
            // 
            this.cmbStateType.FormattingEnabled = true;
            this.cmbStateType.Location = new System.Drawing.Point(27, 37);
            this.cmbStateType.Name = "cmbStateType";
            this.cmbStateType.Size = new System.Drawing.Size(113, 28);
            this.cmbStateType.TabIndex = 38;
            this.cmbStateType.SelectedIndexChanged += new System.EventHandler(this.cmbStateType_SelectedIndexChanged);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(179, 9);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(70, 20);
            this.label2.TabIndex = 39;
            this.label2.Text = "Keyword:";
            // 
            // lblRuleID
            // 
            this.lblRuleID.AutoSize = true;
            this.lblRuleID.Location = new System.Drawing.Point(334, 9);
            this.lblRuleID.Name = "lblRuleID";
            this.lblRuleID.Size = new System.Drawing.Size(27, 20);
            this.lblRuleID.TabIndex = 40;
            this.lblRuleID.Text = "ID:";
            // 
            // txtRuleID
            // 
            this.txtRuleID.Location = new System.Drawing.Point(334, 38);
            this.txtRuleID.Name = "txtRuleID";
            this.txtRuleID.Size = new System.Drawing.Size(80, 27);
            this.txtRuleID.TabIndex = 41;
            this.txtRuleID.TextChanged += new System.EventHandler(this.txtRuleID_TextChanged);
            // 
            // cmbKeywordRule
            // 
            this.cmbKeywordRule.FormattingEnabled = true;
            this.cmbKeywordRule.Location = new System.Drawing.Point(179, 37);
            this.cmbKeywordRule.Name = "cmbKeywordRule";
            this.cmbKeywordRule.Size = new System.Drawing.Size(113, 28);
            this.cmbKeywordRule.TabIndex = 42;
            // 
            // cmbKeywordCondition
            // 
            this.cmbKeywordCondition.FormattingEnabled = true;
            this.cmbKeywordCondition.Location = new System.Drawing.Point(179, 37);
            this.cmbKeywordCondition.Name = "cmbKeywordCondition";
            this.cmbKeywordCondition.Size = new System.Drawing.Size(113, 28);
            this.cmbKeywordCondition.TabIndex = 43;
            this.cmbKeywordCondition.SelectedIndexChanged += new System.EventHandler(this.cmbKeywordCondition_SelectedIndexChanged);
            // 
            // cmbKeywordAction
            // 
            this.cmbKeywordAction.FormattingEnabled = true;
            this.cmbKeywordAction.Location = new System.Drawing.Point(179, 37);
            this.cmbKeywordAction.Name = "cmbKeywordAction";
            this.cmbKeywordAction.Size = new System.Drawing.Size(113, 28);
            this.cmbKeywordAction.TabIndex = 44;
            this.cmbKeywordAction.SelectedIndexChanged += new System.EventHandler(this.cmbKeywordAction_SelectedIndexChanged);
            // 
            // cmbKeywordPriority
            // 
            this.cmbKeywordPriority.FormattingEnabled = true;
            this.cmbKeywordPriority.Location = new System.Drawing.Point(179, 37);
            this.cmbKeywordPriority.Name = "cmbKeywordPriority";
            this.cmbKeywordPriority.Size = new System.Drawing.Size(113, 28);
            this.cmbKeywordPriority.TabIndex = 45;
            // 
            // cmbPriority
            // 
            this.cmbPriority.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPriority.FormattingEnabled = true;
            this.cmbPriority.Location = new System.Drawing.Point(334, 38);
            this.cmbPriority.Name = "cmbPriority";
            this.cmbPriority.Size = new System.Drawing.Size(94, 28);
            this.cmbPriority.TabIndex = 46;
            this.cmbPriority.SelectedIndexChanged += new System.EventHandler(this.cmbPriority_SelectedIndexChanged);
            // 
            // groupCondition
            // 
            this.groupCondition.Controls.Add(this.cmbParameterExpression);
            this.groupCondition.Controls.Add(this.cmbParameterVariable);
            this.groupCondition.Controls.Add(this.cmbParameterValve);
            this.groupCondition.Controls.Add(this.cmbParameterPump);
            this.groupCondition.Controls.Add(this.cmbParameterPipe);
            this.groupCondition.Controls.Add(this.cmbParameterReservoir);
            this.groupCondition.Controls.Add(this.cmbParameterJunction);
            this.groupCondition.Controls.Add(this.label5);
            this.groupCondition.Controls.Add(this.txtValue);
            this.groupCondition.Controls.Add(this.cmbRelation);
            this.groupCondition.Controls.Add(this.lblRelation);
            this.groupCondition.Controls.Add(this.cmbParameterLink);
            this.groupCondition.Controls.Add(this.cmbParameterTank);
            this.groupCondition.Controls.Add(this.cmbParameterNode);
            this.groupCondition.Controls.Add(this.cmbParameterSystem);
            this.groupCondition.Controls.Add(this.label4);
            this.groupCondition.Controls.Add(this.lblConditionAssetID);
            this.groupCondition.Controls.Add(this.btnConditionAssetID);
            this.groupCondition.Controls.Add(this.txtAssetIDCondition);
            this.groupCondition.Controls.Add(this.cmbAssetTypeCondition);
            this.groupCondition.Controls.Add(this.lblConditionAssetType);
            this.groupCondition.Location = new System.Drawing.Point(18, 71);
            this.groupCondition.Name = "groupCondition";
            this.groupCondition.Size = new System.Drawing.Size(482, 197);
            this.groupCondition.TabIndex = 47;
            this.groupCondition.TabStop = false;
            this.groupCondition.Text = "Condition";
            // 
            // cmbParameterExpression
            // 
            this.cmbParameterExpression.FormattingEnabled = true;
            this.cmbParameterExpression.Location = new System.Drawing.Point(22, 109);
            this.cmbParameterExpression.Name = "cmbParameterExpression";
            this.cmbParameterExpression.Size = new System.Drawing.Size(113, 28);
            this.cmbParameterExpression.TabIndex = 68;
            this.cmbParameterExpression.SelectedIndexChanged += new System.EventHandler(this.cmbParameterVariable_SelectedIndexChanged);
            this.cmbParameterExpression.TextChanged += new System.EventHandler(this.cmbParameterVariable_SelectedIndexChanged);
            // 
            // cmbParameterVariable
            // 
            this.cmbParameterVariable.FormattingEnabled = true;
            this.cmbParameterVariable.Location = new System.Drawing.Point(22, 108);
            this.cmbParameterVariable.Name = "cmbParameterVariable";
            this.cmbParameterVariable.Size = new System.Drawing.Size(113, 28);
            this.cmbParameterVariable.TabIndex = 67;
            this.cmbParameterVariable.SelectedIndexChanged += new System.EventHandler(this.cmbParameterVariable_SelectedIndexChanged);
            this.cmbParameterVariable.TextChanged += new System.EventHandler(this.cmbParameterVariable_SelectedIndexChanged);
            // 
            // cmbParameterValve
            // 
            this.cmbParameterValve.FormattingEnabled = true;
            this.cmbParameterValve.Location = new System.Drawing.Point(22, 109);
            this.cmbParameterValve.Name = "cmbParameterValve";
            this.cmbParameterValve.Size = new System.Drawing.Size(113, 28);
            this.cmbParameterValve.TabIndex = 64;
            this.cmbParameterValve.SelectedIndexChanged += new System.EventHandler(this.cmbParameterValve_SelectedIndexChanged);
            // 
            // cmbParameterPump
            // 
            this.cmbParameterPump.FormattingEnabled = true;
            this.cmbParameterPump.Location = new System.Drawing.Point(23, 109);
            this.cmbParameterPump.Name = "cmbParameterPump";
            this.cmbParameterPump.Size = new System.Drawing.Size(113, 28);
            this.cmbParameterPump.TabIndex = 63;
            this.cmbParameterPump.SelectedIndexChanged += new System.EventHandler(this.cmbParameterPump_SelectedIndexChanged);
            // 
            // cmbParameterPipe
            // 
            this.cmbParameterPipe.FormattingEnabled = true;
            this.cmbParameterPipe.Location = new System.Drawing.Point(23, 109);
            this.cmbParameterPipe.Name = "cmbParameterPipe";
            this.cmbParameterPipe.Size = new System.Drawing.Size(113, 28);
            this.cmbParameterPipe.TabIndex = 62;
            this.cmbParameterPipe.SelectedIndexChanged += new System.EventHandler(this.cmbParameterPipe_SelectedIndexChanged);
            // 
            // cmbParameterReservoir
            // 
            this.cmbParameterReservoir.FormattingEnabled = true;
            this.cmbParameterReservoir.Location = new System.Drawing.Point(22, 109);
            this.cmbParameterReservoir.Name = "cmbParameterReservoir";
            this.cmbParameterReservoir.Size = new System.Drawing.Size(113, 28);
            this.cmbParameterReservoir.TabIndex = 61;
            this.cmbParameterReservoir.SelectedIndexChanged += new System.EventHandler(this.cmbParameterReservoir_SelectedIndexChanged);
            // 
            // cmbParameterJunction
            // 
            this.cmbParameterJunction.FormattingEnabled = true;
            this.cmbParameterJunction.Location = new System.Drawing.Point(23, 110);
            this.cmbParameterJunction.Name = "cmbParameterJunction";
            this.cmbParameterJunction.Size = new System.Drawing.Size(113, 28);
            this.cmbParameterJunction.TabIndex = 60;
            this.cmbParameterJunction.SelectedIndexChanged += new System.EventHandler(this.cmbParameterJunction_SelectedIndexChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(324, 86);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(48, 20);
            this.label5.TabIndex = 59;
            this.label5.Text = "Value:";
            // 
            // txtValue
            // 
            this.txtValue.Location = new System.Drawing.Point(324, 110);
            this.txtValue.Name = "txtValue";
            this.txtValue.Size = new System.Drawing.Size(95, 27);
            this.txtValue.TabIndex = 58;
            this.txtValue.TextChanged += new System.EventHandler(this.txtValue_TextChanged);
            // 
            // cmbRelation
            // 
            this.cmbRelation.FormattingEnabled = true;
            this.cmbRelation.Location = new System.Drawing.Point(169, 110);
            this.cmbRelation.Name = "cmbRelation";
            this.cmbRelation.Size = new System.Drawing.Size(113, 28);
            this.cmbRelation.TabIndex = 57;
            this.cmbRelation.SelectedIndexChanged += new System.EventHandler(this.cmbRelation_SelectedIndexChanged);
            // 
            // lblRelation
            // 
            this.lblRelation.AutoSize = true;
            this.lblRelation.Location = new System.Drawing.Point(169, 87);
            this.lblRelation.Name = "lblRelation";
            this.lblRelation.Size = new System.Drawing.Size(67, 20);
            this.lblRelation.TabIndex = 56;
            this.lblRelation.Text = "Relation:";
            // 
            // cmbParameterLink
            // 
            this.cmbParameterLink.FormattingEnabled = true;
            this.cmbParameterLink.Location = new System.Drawing.Point(23, 110);
            this.cmbParameterLink.Name = "cmbParameterLink";
            this.cmbParameterLink.Size = new System.Drawing.Size(113, 28);
            this.cmbParameterLink.TabIndex = 55;
            this.cmbParameterLink.SelectedIndexChanged += new System.EventHandler(this.cmbParameterLink_SelectedIndexChanged);
            // 
            // cmbParameterTank
            // 
            this.cmbParameterTank.FormattingEnabled = true;
            this.cmbParameterTank.Location = new System.Drawing.Point(23, 110);
            this.cmbParameterTank.Name = "cmbParameterTank";
            this.cmbParameterTank.Size = new System.Drawing.Size(113, 28);
            this.cmbParameterTank.TabIndex = 54;
            this.cmbParameterTank.SelectedIndexChanged += new System.EventHandler(this.cmbParameterTank_SelectedIndexChanged);
            // 
            // cmbParameterNode
            // 
            this.cmbParameterNode.FormattingEnabled = true;
            this.cmbParameterNode.Location = new System.Drawing.Point(23, 110);
            this.cmbParameterNode.Name = "cmbParameterNode";
            this.cmbParameterNode.Size = new System.Drawing.Size(113, 28);
            this.cmbParameterNode.TabIndex = 53;
            this.cmbParameterNode.SelectedIndexChanged += new System.EventHandler(this.cmbParameterNode_SelectedIndexChanged);
            // 
            // cmbParameterSystem
            // 
            this.cmbParameterSystem.FormattingEnabled = true;
            this.cmbParameterSystem.Location = new System.Drawing.Point(23, 110);
            this.cmbParameterSystem.Name = "cmbParameterSystem";
            this.cmbParameterSystem.Size = new System.Drawing.Size(113, 28);
            this.cmbParameterSystem.TabIndex = 52;
            this.cmbParameterSystem.SelectedIndexChanged += new System.EventHandler(this.cmbParameterSystem_SelectedIndexChanged);
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(23, 87);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(79, 20);
            this.label4.TabIndex = 51;
            this.label4.Text = "Parameter:";
            // 
            // lblConditionAssetID
            // 
            this.lblConditionAssetID.AutoSize = true;
            this.lblConditionAssetID.Location = new System.Drawing.Point(169, 23);
            this.lblConditionAssetID.Name = "lblConditionAssetID";
            this.lblConditionAssetID.Size = new System.Drawing.Size(66, 20);
            this.lblConditionAssetID.TabIndex = 50;
            this.lblConditionAssetID.Text = "Asset ID:";
            // 
            // btnConditionAssetID
            // 
            this.btnConditionAssetID.Image = ((System.Drawing.Image)(resources.GetObject("btnConditionAssetID.Image")));
            this.btnConditionAssetID.Location = new System.Drawing.Point(286, 46);
            this.btnConditionAssetID.Name = "btnConditionAssetID";
            this.btnConditionAssetID.Size = new System.Drawing.Size(33, 29);
            this.btnConditionAssetID.TabIndex = 49;
            this.btnConditionAssetID.UseVisualStyleBackColor = true;
            this.btnConditionAssetID.Click += new System.EventHandler(this.btnConditionAssetID_Click);
            // 
            // txtAssetIDCondition
            // 
            this.txtAssetIDCondition.Location = new System.Drawing.Point(169, 47);
            this.txtAssetIDCondition.Name = "txtAssetIDCondition";
            this.txtAssetIDCondition.Size = new System.Drawing.Size(111, 27);
            this.txtAssetIDCondition.TabIndex = 48;
            this.txtAssetIDCondition.TextChanged += new System.EventHandler(this.txtAssetIDCondition_TextChanged);
            // 
            // cmbAssetTypeCondition
            // 
            this.cmbAssetTypeCondition.FormattingEnabled = true;
            this.cmbAssetTypeCondition.Location = new System.Drawing.Point(22, 47);
            this.cmbAssetTypeCondition.Name = "cmbAssetTypeCondition";
            this.cmbAssetTypeCondition.Size = new System.Drawing.Size(113, 28);
            this.cmbAssetTypeCondition.TabIndex = 47;
            this.cmbAssetTypeCondition.SelectedIndexChanged += new System.EventHandler(this.cmbAssetTypeCondition_SelectedIndexChanged);
            // 
            // lblConditionAssetType
            // 
            this.lblConditionAssetType.AutoSize = true;
            this.lblConditionAssetType.Location = new System.Drawing.Point(22, 23);
            this.lblConditionAssetType.Name = "lblConditionAssetType";
            this.lblConditionAssetType.Size = new System.Drawing.Size(80, 20);
            this.lblConditionAssetType.TabIndex = 46;
            this.lblConditionAssetType.Text = "Asset type:";
            // 
            // groupVariable
            // 
            this.groupVariable.Controls.Add(this.cmbVariableJunction);
            this.groupVariable.Controls.Add(this.cmbVariableReservoir);
            this.groupVariable.Controls.Add(this.cmbVariableTank);
            this.groupVariable.Controls.Add(this.label3);
            this.groupVariable.Controls.Add(this.txtVariableName);
            this.groupVariable.Controls.Add(this.label7);
            this.groupVariable.Controls.Add(this.lblVariableAssetID);
            this.groupVariable.Controls.Add(this.btnVariableAssetID);
            this.groupVariable.Controls.Add(this.txtAssetIDVariable);
            this.groupVariable.Controls.Add(this.cmbAssetTypeVariable);
            this.groupVariable.Controls.Add(this.label11);
            this.groupVariable.Controls.Add(this.cmbVariableNode);
            this.groupVariable.Controls.Add(this.cmbVariableLink);
            this.groupVariable.Controls.Add(this.cmbVariablePump);
            this.groupVariable.Controls.Add(this.cmbVariableValve);
            this.groupVariable.Controls.Add(this.cmbVariablePipe);
            this.groupVariable.Controls.Add(this.cmbVariableSystem);
            this.groupVariable.Location = new System.Drawing.Point(11, 79);
            this.groupVariable.Name = "groupVariable";
            this.groupVariable.Size = new System.Drawing.Size(498, 210);
            this.groupVariable.TabIndex = 69;
            this.groupVariable.TabStop = false;
            this.groupVariable.Text = "Variable";
            // 
            // cmbVariableJunction
            // 
            this.cmbVariableJunction.FormattingEnabled = true;
            this.cmbVariableJunction.Location = new System.Drawing.Point(23, 163);
            this.cmbVariableJunction.Name = "cmbVariableJunction";
            this.cmbVariableJunction.Size = new System.Drawing.Size(113, 28);
            this.cmbVariableJunction.TabIndex = 72;
            this.cmbVariableJunction.SelectedIndexChanged += new System.EventHandler(this.cmbParameterVariable_SelectedIndexChanged);
            // 
            // cmbVariableReservoir
            // 
            this.cmbVariableReservoir.FormattingEnabled = true;
            this.cmbVariableReservoir.Location = new System.Drawing.Point(23, 163);
            this.cmbVariableReservoir.Name = "cmbVariableReservoir";
            this.cmbVariableReservoir.Size = new System.Drawing.Size(113, 28);
            this.cmbVariableReservoir.TabIndex = 71;
            this.cmbVariableReservoir.SelectedIndexChanged += new System.EventHandler(this.cmbParameterVariable_SelectedIndexChanged);
            // 
            // cmbVariableTank
            // 
            this.cmbVariableTank.FormattingEnabled = true;
            this.cmbVariableTank.Location = new System.Drawing.Point(23, 164);
            this.cmbVariableTank.Name = "cmbVariableTank";
            this.cmbVariableTank.Size = new System.Drawing.Size(113, 28);
            this.cmbVariableTank.TabIndex = 70;
            this.cmbVariableTank.SelectedIndexChanged += new System.EventHandler(this.cmbParameterVariable_SelectedIndexChanged);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(16, 21);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(52, 20);
            this.label3.TabIndex = 69;
            this.label3.Text = "Name:";
            // 
            // txtVariableName
            // 
            this.txtVariableName.Location = new System.Drawing.Point(16, 45);
            this.txtVariableName.Name = "txtVariableName";
            this.txtVariableName.Size = new System.Drawing.Size(111, 27);
            this.txtVariableName.TabIndex = 68;
            this.txtVariableName.TextChanged += new System.EventHandler(this.txtVariableName_TextChanged);
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(20, 139);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(79, 20);
            this.label7.TabIndex = 51;
            this.label7.Text = "Parameter:";
            // 
            // lblVariableAssetID
            // 
            this.lblVariableAssetID.AutoSize = true;
            this.lblVariableAssetID.Location = new System.Drawing.Point(166, 75);
            this.lblVariableAssetID.Name = "lblVariableAssetID";
            this.lblVariableAssetID.Size = new System.Drawing.Size(66, 20);
            this.lblVariableAssetID.TabIndex = 50;
            this.lblVariableAssetID.Text = "Asset ID:";
            // 
            // btnVariableAssetID
            // 
            this.btnVariableAssetID.Image = ((System.Drawing.Image)(resources.GetObject("btnVariableAssetID.Image")));
            this.btnVariableAssetID.Location = new System.Drawing.Point(283, 98);
            this.btnVariableAssetID.Name = "btnVariableAssetID";
            this.btnVariableAssetID.Size = new System.Drawing.Size(33, 29);
            this.btnVariableAssetID.TabIndex = 49;
            this.btnVariableAssetID.UseVisualStyleBackColor = true;
            this.btnVariableAssetID.Click += new System.EventHandler(this.btnVariableAssetID_Click);
            // 
            // txtAssetIDVariable
            // 
            this.txtAssetIDVariable.Location = new System.Drawing.Point(166, 99);
            this.txtAssetIDVariable.Name = "txtAssetIDVariable";
            this.txtAssetIDVariable.Size = new System.Drawing.Size(111, 27);
            this.txtAssetIDVariable.TabIndex = 48;
            this.txtAssetIDVariable.TextChanged += new System.EventHandler(this.txtAssetIDVariable_TextChanged);
            // 
            // cmbAssetTypeVariable
            // 
            this.cmbAssetTypeVariable.FormattingEnabled = true;
            this.cmbAssetTypeVariable.Location = new System.Drawing.Point(19, 99);
            this.cmbAssetTypeVariable.Name = "cmbAssetTypeVariable";
            this.cmbAssetTypeVariable.Size = new System.Drawing.Size(113, 28);
            this.cmbAssetTypeVariable.TabIndex = 47;
            this.cmbAssetTypeVariable.SelectedIndexChanged += new System.EventHandler(this.cmbAssetTypeVariable_SelectedIndexChanged);
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(19, 75);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(80, 20);
            this.label11.TabIndex = 46;
            this.label11.Text = "Asset type:";
            // 
            // cmbVariableNode
            // 
            this.cmbVariableNode.FormattingEnabled = true;
            this.cmbVariableNode.Location = new System.Drawing.Point(22, 162);
            this.cmbVariableNode.Name = "cmbVariableNode";
            this.cmbVariableNode.Size = new System.Drawing.Size(113, 28);
            this.cmbVariableNode.TabIndex = 66;
            this.cmbVariableNode.SelectedIndexChanged += new System.EventHandler(this.cmbParameterVariable_SelectedIndexChanged);
            // 
            // cmbVariableLink
            // 
            this.cmbVariableLink.FormattingEnabled = true;
            this.cmbVariableLink.Location = new System.Drawing.Point(22, 162);
            this.cmbVariableLink.Name = "cmbVariableLink";
            this.cmbVariableLink.Size = new System.Drawing.Size(113, 28);
            this.cmbVariableLink.TabIndex = 65;
            this.cmbVariableLink.SelectedIndexChanged += new System.EventHandler(this.cmbParameterVariable_SelectedIndexChanged);
            // 
            // cmbVariablePump
            // 
            this.cmbVariablePump.FormattingEnabled = true;
            this.cmbVariablePump.Location = new System.Drawing.Point(22, 162);
            this.cmbVariablePump.Name = "cmbVariablePump";
            this.cmbVariablePump.Size = new System.Drawing.Size(113, 28);
            this.cmbVariablePump.TabIndex = 64;
            this.cmbVariablePump.SelectedIndexChanged += new System.EventHandler(this.cmbParameterVariable_SelectedIndexChanged);
            // 
            // cmbVariableValve
            // 
            this.cmbVariableValve.FormattingEnabled = true;
            this.cmbVariableValve.Location = new System.Drawing.Point(22, 162);
            this.cmbVariableValve.Name = "cmbVariableValve";
            this.cmbVariableValve.Size = new System.Drawing.Size(113, 28);
            this.cmbVariableValve.TabIndex = 63;
            this.cmbVariableValve.SelectedIndexChanged += new System.EventHandler(this.cmbParameterVariable_SelectedIndexChanged);
            // 
            // cmbVariablePipe
            // 
            this.cmbVariablePipe.FormattingEnabled = true;
            this.cmbVariablePipe.Location = new System.Drawing.Point(22, 162);
            this.cmbVariablePipe.Name = "cmbVariablePipe";
            this.cmbVariablePipe.Size = new System.Drawing.Size(113, 28);
            this.cmbVariablePipe.TabIndex = 55;
            this.cmbVariablePipe.SelectedIndexChanged += new System.EventHandler(this.cmbParameterVariable_SelectedIndexChanged);
            // 
            // cmbVariableSystem
            // 
            this.cmbVariableSystem.FormattingEnabled = true;
            this.cmbVariableSystem.Location = new System.Drawing.Point(22, 162);
            this.cmbVariableSystem.Name = "cmbVariableSystem";
            this.cmbVariableSystem.Size = new System.Drawing.Size(113, 28);
            this.cmbVariableSystem.TabIndex = 67;
            this.cmbVariableSystem.SelectedIndexChanged += new System.EventHandler(this.cmbParameterVariable_SelectedIndexChanged);
            // 
            // groupAction
            // 
            this.groupAction.Controls.Add(this.cmbActionVariable);
            this.groupAction.Controls.Add(this.lblVariable);
            this.groupAction.Controls.Add(this.btnSelectLink);
            this.groupAction.Controls.Add(this.txtLinkID);
            this.groupAction.Controls.Add(this.cmbLinkType);
            this.groupAction.Controls.Add(this.groupBox1);
            this.groupAction.Controls.Add(this.lblLinkID);
            this.groupAction.Controls.Add(this.label10);
            this.groupAction.Location = new System.Drawing.Point(22, 71);
            this.groupAction.Name = "groupAction";
            this.groupAction.Size = new System.Drawing.Size(484, 200);
            this.groupAction.TabIndex = 48;
            this.groupAction.TabStop = false;
            this.groupAction.Text = "Action";
            // 
            // cmbActionVariable
            // 
            this.cmbActionVariable.FormattingEnabled = true;
            this.cmbActionVariable.Location = new System.Drawing.Point(170, 49);
            this.cmbActionVariable.Name = "cmbActionVariable";
            this.cmbActionVariable.Size = new System.Drawing.Size(113, 28);
            this.cmbActionVariable.TabIndex = 73;
            // 
            // lblVariable
            // 
            this.lblVariable.AutoSize = true;
            this.lblVariable.Location = new System.Drawing.Point(170, 25);
            this.lblVariable.Name = "lblVariable";
            this.lblVariable.Size = new System.Drawing.Size(66, 20);
            this.lblVariable.TabIndex = 55;
            this.lblVariable.Text = "Variable:";
            // 
            // btnSelectLink
            // 
            this.btnSelectLink.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectLink.Image")));
            this.btnSelectLink.Location = new System.Drawing.Point(286, 48);
            this.btnSelectLink.Name = "btnSelectLink";
            this.btnSelectLink.Size = new System.Drawing.Size(33, 29);
            this.btnSelectLink.TabIndex = 54;
            this.btnSelectLink.UseVisualStyleBackColor = true;
            this.btnSelectLink.Click += new System.EventHandler(this.btnSelectLink_Click);
            // 
            // txtLinkID
            // 
            this.txtLinkID.Location = new System.Drawing.Point(170, 48);
            this.txtLinkID.Name = "txtLinkID";
            this.txtLinkID.Size = new System.Drawing.Size(110, 27);
            this.txtLinkID.TabIndex = 53;
            this.txtLinkID.TextChanged += new System.EventHandler(this.txtLinkID_TextChanged);
            // 
            // cmbLinkType
            // 
            this.cmbLinkType.FormattingEnabled = true;
            this.cmbLinkType.Location = new System.Drawing.Point(22, 48);
            this.cmbLinkType.Name = "cmbLinkType";
            this.cmbLinkType.Size = new System.Drawing.Size(115, 28);
            this.cmbLinkType.TabIndex = 52;
            this.cmbLinkType.SelectedIndexChanged += new System.EventHandler(this.cmbLinkType_SelectedIndexChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtSetting);
            this.groupBox1.Controls.Add(this.optStatusSetting);
            this.groupBox1.Controls.Add(this.optStatusClose);
            this.groupBox1.Controls.Add(this.optStatusOpen);
            this.groupBox1.Location = new System.Drawing.Point(16, 82);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(449, 109);
            this.groupBox1.TabIndex = 51;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Status";
            // 
            // txtSetting
            // 
            this.txtSetting.Location = new System.Drawing.Point(154, 61);
            this.txtSetting.Name = "txtSetting";
            this.txtSetting.Size = new System.Drawing.Size(272, 27);
            this.txtSetting.TabIndex = 3;
            this.txtSetting.TextChanged += new System.EventHandler(this.txtSetting_TextChanged);
            // 
            // optStatusSetting
            // 
            this.optStatusSetting.AutoSize = true;
            this.optStatusSetting.Location = new System.Drawing.Point(19, 61);
            this.optStatusSetting.Name = "optStatusSetting";
            this.optStatusSetting.Size = new System.Drawing.Size(77, 24);
            this.optStatusSetting.TabIndex = 2;
            this.optStatusSetting.TabStop = true;
            this.optStatusSetting.Text = "Setting";
            this.optStatusSetting.UseVisualStyleBackColor = true;
            this.optStatusSetting.CheckedChanged += new System.EventHandler(this.optStatusSetting_CheckedChanged);
            // 
            // optStatusClose
            // 
            this.optStatusClose.AutoSize = true;
            this.optStatusClose.Location = new System.Drawing.Point(154, 26);
            this.optStatusClose.Name = "optStatusClose";
            this.optStatusClose.Size = new System.Drawing.Size(75, 24);
            this.optStatusClose.TabIndex = 1;
            this.optStatusClose.TabStop = true;
            this.optStatusClose.Text = "Closed";
            this.optStatusClose.UseVisualStyleBackColor = true;
            this.optStatusClose.CheckedChanged += new System.EventHandler(this.optStatusClose_CheckedChanged);
            // 
            // optStatusOpen
            // 
            this.optStatusOpen.AutoSize = true;
            this.optStatusOpen.Location = new System.Drawing.Point(19, 26);
            this.optStatusOpen.Name = "optStatusOpen";
            this.optStatusOpen.Size = new System.Drawing.Size(66, 24);
            this.optStatusOpen.TabIndex = 0;
            this.optStatusOpen.TabStop = true;
            this.optStatusOpen.Text = "Open";
            this.optStatusOpen.UseVisualStyleBackColor = true;
            this.optStatusOpen.CheckedChanged += new System.EventHandler(this.optStatusOpen_CheckedChanged);
            // 
            // lblLinkID
            // 
            this.lblLinkID.AutoSize = true;
            this.lblLinkID.Location = new System.Drawing.Point(170, 23);
            this.lblLinkID.Name = "lblLinkID";
            this.lblLinkID.Size = new System.Drawing.Size(57, 20);
            this.lblLinkID.TabIndex = 50;
            this.lblLinkID.Text = "Link ID:";
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(22, 23);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(71, 20);
            this.label10.TabIndex = 46;
            this.label10.Text = "Link type:";
            // 
            // groupExpression
            // 
            this.groupExpression.Controls.Add(this.txtExpression);
            this.groupExpression.Controls.Add(this.label6);
            this.groupExpression.Controls.Add(this.txtExpressionName);
            this.groupExpression.Controls.Add(this.label8);
            this.groupExpression.Location = new System.Drawing.Point(11, 79);
            this.groupExpression.Name = "groupExpression";
            this.groupExpression.Size = new System.Drawing.Size(489, 213);
            this.groupExpression.TabIndex = 70;
            this.groupExpression.TabStop = false;
            this.groupExpression.Text = "Expression";
            // 
            // txtExpression
            // 
            this.txtExpression.Location = new System.Drawing.Point(16, 113);
            this.txtExpression.Name = "txtExpression";
            this.txtExpression.Size = new System.Drawing.Size(451, 27);
            this.txtExpression.TabIndex = 70;
            this.txtExpression.TextChanged += new System.EventHandler(this.txtExpression_TextChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(16, 21);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(52, 20);
            this.label6.TabIndex = 69;
            this.label6.Text = "Name:";
            // 
            // txtExpressionName
            // 
            this.txtExpressionName.Location = new System.Drawing.Point(16, 45);
            this.txtExpressionName.Name = "txtExpressionName";
            this.txtExpressionName.Size = new System.Drawing.Size(111, 27);
            this.txtExpressionName.TabIndex = 68;
            this.txtExpressionName.TextChanged += new System.EventHandler(this.txtExpressionName_TextChanged);
            // 
            // label8
            // 
            this.label8.AutoSize = true;
            this.label8.Location = new System.Drawing.Point(16, 90);
            this.label8.Name = "label8";
            this.label8.Size = new System.Drawing.Size(82, 20);
            this.label8.TabIndex = 51;
            this.label8.Text = "Expression:";
            // 
            // cmbKeywordExpression
            // 
            this.cmbKeywordExpression.FormattingEnabled = true;
            this.cmbKeywordExpression.Location = new System.Drawing.Point(179, 37);
            this.cmbKeywordExpression.Name = "cmbKeywordExpression";
            this.cmbKeywordExpression.Size = new System.Drawing.Size(113, 28);
            this.cmbKeywordExpression.TabIndex = 71;
            // 
            // cmbKeywordVariable
            // 
            this.cmbKeywordVariable.FormattingEnabled = true;
            this.cmbKeywordVariable.Location = new System.Drawing.Point(179, 37);
            this.cmbKeywordVariable.Name = "cmbKeywordVariable";
            this.cmbKeywordVariable.Size = new System.Drawing.Size(113, 28);
            this.cmbKeywordVariable.TabIndex = 72;
            this.cmbKeywordVariable.TextChanged += new System.EventHandler(this.cmbParameterVariable_SelectedIndexChanged);
            // 
            // frmRuleControlEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(526, 474);
            this.Controls.Add(this.cmbKeywordVariable);
            this.Controls.Add(this.cmbKeywordExpression);
            this.Controls.Add(this.txtRuleID);
            this.Controls.Add(this.lblRuleID);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.cmbStateType);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.cmbPriority);
            this.Controls.Add(this.cmbKeywordAction);
            this.Controls.Add(this.cmbKeywordCondition);
            this.Controls.Add(this.cmbKeywordRule);
            this.Controls.Add(this.cmbKeywordPriority);
            this.Controls.Add(this.groupAction);
            this.Controls.Add(this.groupVariable);
            this.Controls.Add(this.groupExpression);
            this.Controls.Add(this.groupCondition);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmRuleControlEdit";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit Rule-Based Control";
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.groupCondition.ResumeLayout(false);
            this.groupCondition.PerformLayout();
            this.groupVariable.ResumeLayout(false);
            this.groupVariable.PerformLayout();
            this.groupAction.ResumeLayout(false);
            this.groupAction.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupExpression.ResumeLayout(false);
            this.groupExpression.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbStateType;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Label lblRuleID;
        private System.Windows.Forms.TextBox txtRuleID;
        private System.Windows.Forms.ComboBox cmbKeywordRule;
        private System.Windows.Forms.ComboBox cmbKeywordCondition;
        private System.Windows.Forms.ComboBox cmbKeywordAction;
        private System.Windows.Forms.ComboBox cmbKeywordPriority;
        private System.Windows.Forms.ComboBox cmbPriority;
        private System.Windows.Forms.GroupBox groupCondition;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.TextBox txtValue;
        private System.Windows.Forms.ComboBox cmbRelation;
        private System.Windows.Forms.Label lblRelation;
        private System.Windows.Forms.ComboBox cmbParameterLink;
        private System.Windows.Forms.ComboBox cmbParameterTank;
        private System.Windows.Forms.ComboBox cmbParameterNode;
        private System.Windows.Forms.ComboBox cmbParameterSystem;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.Label lblConditionAssetID;
        private System.Windows.Forms.Button btnConditionAssetID;
        private System.Windows.Forms.TextBox txtAssetIDCondition;
        private System.Windows.Forms.ComboBox cmbAssetTypeCondition;
        private System.Windows.Forms.Label lblConditionAssetType;
        private System.Windows.Forms.GroupBox groupAction;
        private System.Windows.Forms.Button btnSelectLink;
        private System.Windows.Forms.TextBox txtLinkID;
        private System.Windows.Forms.ComboBox cmbLinkType;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox txtSetting;
        private System.Windows.Forms.RadioButton optStatusSetting;
        private System.Windows.Forms.RadioButton optStatusClose;
        private System.Windows.Forms.RadioButton optStatusOpen;
        private System.Windows.Forms.Label lblLinkID;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.ComboBox cmbParameterReservoir;
        private System.Windows.Forms.ComboBox cmbParameterJunction;
        private System.Windows.Forms.ComboBox cmbParameterPipe;
        private System.Windows.Forms.ComboBox cmbParameterValve;
        private System.Windows.Forms.ComboBox cmbParameterPump;
        private System.Windows.Forms.TextBox lblStatement;
        private System.Windows.Forms.GroupBox groupVariable;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtVariableName;
        private System.Windows.Forms.ComboBox cmbVariableSystem;
        private System.Windows.Forms.ComboBox cmbVariableNode;
        private System.Windows.Forms.ComboBox cmbVariableLink;
        private System.Windows.Forms.ComboBox cmbVariablePump;
        private System.Windows.Forms.ComboBox cmbVariableValve;
        private System.Windows.Forms.ComboBox cmbVariablePipe;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.Label lblVariableAssetID;
        private System.Windows.Forms.Button btnVariableAssetID;
        private System.Windows.Forms.TextBox txtAssetIDVariable;
        private System.Windows.Forms.ComboBox cmbAssetTypeVariable;
        private System.Windows.Forms.Label label11;
        private System.Windows.Forms.GroupBox groupExpression;
        private System.Windows.Forms.TextBox txtExpression;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.TextBox txtExpressionName;
        private System.Windows.Forms.Label label8;
        private System.Windows.Forms.ComboBox cmbVariableReservoir;
        private System.Windows.Forms.ComboBox cmbVariableTank;
        private System.Windows.Forms.ComboBox cmbVariableJunction;
        private System.Windows.Forms.ComboBox cmbKeywordExpression;
        private System.Windows.Forms.ComboBox cmbKeywordVariable;
        private System.Windows.Forms.ComboBox cmbParameterExpression;
        private System.Windows.Forms.ComboBox cmbParameterVariable;
        private System.Windows.Forms.ComboBox cmbActionVariable;
        private System.Windows.Forms.Label lblVariable;
    }
}
