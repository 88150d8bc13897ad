using DevExpress.XtraEditors;

namespace CyneTra.AssetModule
{
    partial class frmAssetRehabAddBranch
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.txtID = new DevExpress.XtraEditors.TextEdit();
            this.labelControl1 = new DevExpress.XtraEditors.LabelControl();
            this.labelControl2 = new DevExpress.XtraEditors.LabelControl();
            this.txtDescription = new DevExpress.XtraEditors.TextEdit();
            this.chkIsAction = new DevExpress.XtraEditors.CheckEdit();
            this.lblDataSource = new DevExpress.XtraEditors.LabelControl();
            this.cmbDataSource = new DevExpress.XtraEditors.ComboBoxEdit();
            this.boxQuery = new System.Windows.Forms.GroupBox();
            this.queryEditor = new CyneTra.AssetModule.QueryEditorControl();
            this.txtQuery = new System.Windows.Forms.TextBox();
            this.cmbFieldOperation2 = new DevExpress.XtraEditors.ComboBoxEdit();
            this.cmbFieldOperation1 = new DevExpress.XtraEditors.ComboBoxEdit();
            this.txtCompareValue2 = new DevExpress.XtraEditors.TextEdit();
            this.cmbField2 = new System.Windows.Forms.ComboBox();
            this.cmbConnectionType = new System.Windows.Forms.ComboBox();
            this.cmbField1 = new System.Windows.Forms.ComboBox();
            this.txtCompareValue1 = new DevExpress.XtraEditors.TextEdit();
            this.cmbCompareValue1 = new DevExpress.XtraEditors.ComboBoxEdit();
            this.cmbCompareValue2 = new DevExpress.XtraEditors.ComboBoxEdit();
            this.boxSpecialQuery = new System.Windows.Forms.GroupBox();
            this.lblSQValue = new DevExpress.XtraEditors.LabelControl();
            this.txtSQValue = new System.Windows.Forms.TextBox();
            this.btnSQValueTypeBuilder = new System.Windows.Forms.Button();
            this.txtSQValueType = new System.Windows.Forms.TextBox();
            this.lblSQValueType = new DevExpress.XtraEditors.LabelControl();
            this.cmbSQType = new System.Windows.Forms.ComboBox();
            this.labelControl5 = new DevExpress.XtraEditors.LabelControl();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.cmbAction = new DevExpress.XtraEditors.ComboBoxEdit();
            this.lblAction = new DevExpress.XtraEditors.LabelControl();
            this.cmbTableIDFld = new System.Windows.Forms.ComboBox();
            this.cmbLayerIDFld = new System.Windows.Forms.ComboBox();
            this.lblIDField = new DevExpress.XtraEditors.LabelControl();
            this.cmbLayer = new System.Windows.Forms.ComboBox();
            this.lblLayer = new DevExpress.XtraEditors.LabelControl();
            this.cmbTable = new System.Windows.Forms.ComboBox();
            this.groupBranches = new System.Windows.Forms.GroupBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.txtNoComments = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtYesComments = new System.Windows.Forms.TextBox();
            this.cmbNo = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbYes = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chkConditionTable = new System.Windows.Forms.CheckBox();
            this.cmbDetailTableType = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.txtID.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtDescription.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkIsAction.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbDataSource.Properties)).BeginInit();
            this.boxQuery.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbFieldOperation2.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbFieldOperation1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCompareValue2.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCompareValue1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbCompareValue1.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbCompareValue2.Properties)).BeginInit();
            this.boxSpecialQuery.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbAction.Properties)).BeginInit();
            this.groupBranches.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // txtID
            // 
            this.txtID.Enabled = false;
            this.txtID.Location = new System.Drawing.Point(83, 7);
            this.txtID.Name = "txtID";
            this.txtID.Size = new System.Drawing.Size(132, 20);
            this.txtID.TabIndex = 0;
            // 
            // labelControl1
            // 
            this.labelControl1.Location = new System.Drawing.Point(10, 10);
            this.labelControl1.Name = "labelControl1";
            this.labelControl1.Size = new System.Drawing.Size(15, 13);
            this.labelControl1.TabIndex = 1;
            this.labelControl1.Text = "ID:";
            // 
            // labelControl2
            // 
            this.labelControl2.Location = new System.Drawing.Point(8, 36);
            this.labelControl2.Name = "labelControl2";
            this.labelControl2.Size = new System.Drawing.Size(57, 13);
            this.labelControl2.TabIndex = 2;
            this.labelControl2.Text = "Description:";
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new System.Drawing.Point(83, 33);
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.Size = new System.Drawing.Size(393, 20);
            this.txtDescription.TabIndex = 3;
            // 
            // chkIsAction
            // 
            this.chkIsAction.Location = new System.Drawing.Point(225, 7);
            this.chkIsAction.Name = "chkIsAction";
            this.chkIsAction.Properties.Caption = "Is a Rehab Action";
            this.chkIsAction.Size = new System.Drawing.Size(120, 20);
            this.chkIsAction.TabIndex = 4;
            this.chkIsAction.CheckedChanged += new System.EventHandler(this.chkIsAction_CheckedChanged);
            // 
            // lblDataSource
            // 
            this.lblDataSource.Location = new System.Drawing.Point(10, 63);
            this.lblDataSource.Name = "lblDataSource";
            this.lblDataSource.Size = new System.Drawing.Size(63, 13);
            this.lblDataSource.TabIndex = 5;
            this.lblDataSource.Text = "Data Source:";
            // 
            // cmbDataSource
            // 
            this.cmbDataSource.Location = new System.Drawing.Point(83, 60);
            this.cmbDataSource.Name = "cmbDataSource";
            this.cmbDataSource.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbDataSource.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cmbDataSource.Size = new System.Drawing.Size(132, 20);
            this.cmbDataSource.TabIndex = 6;
            this.cmbDataSource.SelectedIndexChanged += new System.EventHandler(this.cmbDataSource_SelectedIndexChanged);
            this.cmbDataSource.SelectedValueChanged += new System.EventHandler(this.cmbDataSource_SelectedValueChanged);
            // 
            // boxQuery
            // 
            this.boxQuery.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.boxQuery.Controls.Add(this.queryEditor);
            this.boxQuery.Controls.Add(this.txtQuery);
            this.boxQuery.Location = new System.Drawing.Point(5, 114);
            this.boxQuery.Name = "boxQuery";
            this.boxQuery.Size = new System.Drawing.Size(474, 209);
            this.boxQuery.TabIndex = 8;
            this.boxQuery.TabStop = false;
            this.boxQuery.Text = "Query";
            // 
            // queryEditor
            // 
            this.queryEditor.AccessibleName = "EditQueryEditor";
            this.queryEditor.AutoScroll = true;
            this.queryEditor.Dock = System.Windows.Forms.DockStyle.Fill;
            this.queryEditor.Location = new System.Drawing.Point(3, 19);
            this.queryEditor.MinimumSize = new System.Drawing.Size(425, 70);
            this.queryEditor.Name = "queryEditor";
            this.queryEditor.Size = new System.Drawing.Size(468, 187);
            this.queryEditor.TabIndex = 70;
            // 
            // txtQuery
            // 
            this.txtQuery.Location = new System.Drawing.Point(6, 76);
            this.txtQuery.Multiline = true;
            this.txtQuery.Name = "txtQuery";
            this.txtQuery.Size = new System.Drawing.Size(251, 50);
            this.txtQuery.TabIndex = 8;
            this.txtQuery.Visible = false;
            // 
            // cmbFieldOperation2
            // 
            this.cmbFieldOperation2.Location = new System.Drawing.Point(155, 46);
            this.cmbFieldOperation2.Name = "cmbFieldOperation2";
            this.cmbFieldOperation2.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbFieldOperation2.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cmbFieldOperation2.Size = new System.Drawing.Size(81, 20);
            this.cmbFieldOperation2.TabIndex = 68;
            // 
            // cmbFieldOperation1
            // 
            this.cmbFieldOperation1.Location = new System.Drawing.Point(155, 20);
            this.cmbFieldOperation1.Name = "cmbFieldOperation1";
            this.cmbFieldOperation1.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbFieldOperation1.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cmbFieldOperation1.Size = new System.Drawing.Size(81, 20);
            this.cmbFieldOperation1.TabIndex = 67;
            // 
            // txtCompareValue2
            // 
            this.txtCompareValue2.Location = new System.Drawing.Point(242, 48);
            this.txtCompareValue2.Name = "txtCompareValue2";
            this.txtCompareValue2.Size = new System.Drawing.Size(141, 20);
            this.txtCompareValue2.TabIndex = 66;
            // 
            // cmbField2
            // 
            this.cmbField2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbField2.FormattingEnabled = true;
            this.cmbField2.Location = new System.Drawing.Point(6, 48);
            this.cmbField2.Name = "cmbField2";
            this.cmbField2.Size = new System.Drawing.Size(136, 23);
            this.cmbField2.TabIndex = 65;
            this.cmbField2.SelectedIndexChanged += new System.EventHandler(this.cmbField2_SelectedIndexChanged);
            // 
            // cmbConnectionType
            // 
            this.cmbConnectionType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbConnectionType.FormattingEnabled = true;
            this.cmbConnectionType.Location = new System.Drawing.Point(388, 17);
            this.cmbConnectionType.Name = "cmbConnectionType";
            this.cmbConnectionType.Size = new System.Drawing.Size(69, 23);
            this.cmbConnectionType.TabIndex = 64;
            this.cmbConnectionType.SelectedIndexChanged += new System.EventHandler(this.cmbConnectionType_SelectedIndexChanged);
            // 
            // cmbField1
            // 
            this.cmbField1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbField1.FormattingEnabled = true;
            this.cmbField1.Location = new System.Drawing.Point(6, 20);
            this.cmbField1.Name = "cmbField1";
            this.cmbField1.Size = new System.Drawing.Size(136, 23);
            this.cmbField1.TabIndex = 62;
            this.cmbField1.SelectedIndexChanged += new System.EventHandler(this.cmbField1_SelectedIndexChanged);
            // 
            // txtCompareValue1
            // 
            this.txtCompareValue1.Location = new System.Drawing.Point(242, 20);
            this.txtCompareValue1.Name = "txtCompareValue1";
            this.txtCompareValue1.Size = new System.Drawing.Size(141, 20);
            this.txtCompareValue1.TabIndex = 63;
            // 
            // cmbCompareValue1
            // 
            this.cmbCompareValue1.Location = new System.Drawing.Point(242, 21);
            this.cmbCompareValue1.Name = "cmbCompareValue1";
            this.cmbCompareValue1.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbCompareValue1.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cmbCompareValue1.Size = new System.Drawing.Size(141, 20);
            this.cmbCompareValue1.TabIndex = 18;
            this.cmbCompareValue1.Visible = false; 
            // 
            // cmbCompareValue2
            // 
            this.cmbCompareValue2.Location = new System.Drawing.Point(242, 48);
            this.cmbCompareValue2.Name = "cmbCompareValue2";
            this.cmbCompareValue2.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbCompareValue2.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cmbCompareValue2.Size = new System.Drawing.Size(73, 20);
            this.cmbCompareValue2.TabIndex = 69;
            this.cmbCompareValue2.Visible = false;
            // 
            // boxSpecialQuery
            // 
            this.boxSpecialQuery.Controls.Add(this.lblSQValue);
            this.boxSpecialQuery.Controls.Add(this.txtSQValue);
            this.boxSpecialQuery.Controls.Add(this.btnSQValueTypeBuilder);
            this.boxSpecialQuery.Controls.Add(this.txtSQValueType);
            this.boxSpecialQuery.Controls.Add(this.lblSQValueType);
            this.boxSpecialQuery.Controls.Add(this.cmbSQType);
            this.boxSpecialQuery.Controls.Add(this.labelControl5);
            this.boxSpecialQuery.Location = new System.Drawing.Point(5, 193);
            this.boxSpecialQuery.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.boxSpecialQuery.Name = "boxSpecialQuery";
            this.boxSpecialQuery.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.boxSpecialQuery.Size = new System.Drawing.Size(474, 81);
            this.boxSpecialQuery.TabIndex = 36;
            this.boxSpecialQuery.TabStop = false;
            this.boxSpecialQuery.Text = "Special Query";
            // 
            // lblSQValue
            // 
            this.lblSQValue.Location = new System.Drawing.Point(298, 50);
            this.lblSQValue.Name = "lblSQValue";
            this.lblSQValue.Size = new System.Drawing.Size(30, 13);
            this.lblSQValue.TabIndex = 37;
            this.lblSQValue.Text = "Value:";
            // 
            // txtSQValue
            // 
            this.txtSQValue.Location = new System.Drawing.Point(336, 46);
            this.txtSQValue.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtSQValue.Name = "txtSQValue";
            this.txtSQValue.Size = new System.Drawing.Size(126, 23);
            this.txtSQValue.TabIndex = 36;
            // 
            // btnSQValueTypeBuilder
            // 
            this.btnSQValueTypeBuilder.Location = new System.Drawing.Point(232, 46);
            this.btnSQValueTypeBuilder.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.btnSQValueTypeBuilder.Name = "btnSQValueTypeBuilder";
            this.btnSQValueTypeBuilder.Size = new System.Drawing.Size(24, 20);
            this.btnSQValueTypeBuilder.TabIndex = 38;
            this.btnSQValueTypeBuilder.Text = "...";
            this.btnSQValueTypeBuilder.UseVisualStyleBackColor = true;
            this.btnSQValueTypeBuilder.Click += new System.EventHandler(this.btnSQValueTypeBuilder_Click);
            // 
            // txtSQValueType
            // 
            this.txtSQValueType.Location = new System.Drawing.Point(115, 46);
            this.txtSQValueType.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtSQValueType.Name = "txtSQValueType";
            this.txtSQValueType.Size = new System.Drawing.Size(112, 23);
            this.txtSQValueType.TabIndex = 35;
            // 
            // lblSQValueType
            // 
            this.lblSQValueType.Location = new System.Drawing.Point(10, 52);
            this.lblSQValueType.Name = "lblSQValueType";
            this.lblSQValueType.Size = new System.Drawing.Size(60, 13);
            this.lblSQValueType.TabIndex = 34;
            this.lblSQValueType.Text = "Rehab type:";
            // 
            // cmbSQType
            // 
            this.cmbSQType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbSQType.FormattingEnabled = true;
            this.cmbSQType.Location = new System.Drawing.Point(115, 16);
            this.cmbSQType.Name = "cmbSQType";
            this.cmbSQType.Size = new System.Drawing.Size(347, 23);
            this.cmbSQType.TabIndex = 33;
            this.cmbSQType.SelectedIndexChanged += new System.EventHandler(this.cmbSQType_SelectedIndexChanged);
            // 
            // labelControl5
            // 
            this.labelControl5.Location = new System.Drawing.Point(10, 25);
            this.labelControl5.Name = "labelControl5";
            this.labelControl5.Size = new System.Drawing.Size(59, 13);
            this.labelControl5.TabIndex = 32;
            this.labelControl5.Text = "Query type:";
            // 
            // btnOK
            // 
            this.btnOK.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)));
            this.btnOK.Location = new System.Drawing.Point(11, 453);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(66, 27);
            this.btnOK.TabIndex = 11;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCancel.Location = new System.Drawing.Point(373, 453);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(66, 27);
            this.btnCancel.TabIndex = 12;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // cmbAction
            // 
            this.cmbAction.Location = new System.Drawing.Point(83, 60);
            this.cmbAction.Name = "cmbAction";
            this.cmbAction.Properties.Buttons.AddRange(new DevExpress.XtraEditors.Controls.EditorButton[] {
            new DevExpress.XtraEditors.Controls.EditorButton(DevExpress.XtraEditors.Controls.ButtonPredefines.Combo)});
            this.cmbAction.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cmbAction.Size = new System.Drawing.Size(132, 20);
            this.cmbAction.TabIndex = 17;
            // 
            // lblAction
            // 
            this.lblAction.Location = new System.Drawing.Point(10, 63);
            this.lblAction.Name = "lblAction";
            this.lblAction.Size = new System.Drawing.Size(67, 13);
            this.lblAction.TabIndex = 16;
            this.lblAction.Text = "Rehab action:";
            // 
            // cmbTableIDFld
            // 
            this.cmbTableIDFld.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTableIDFld.FormattingEnabled = true;
            this.cmbTableIDFld.Location = new System.Drawing.Point(335, 84);
            this.cmbTableIDFld.Name = "cmbTableIDFld";
            this.cmbTableIDFld.Size = new System.Drawing.Size(141, 23);
            this.cmbTableIDFld.TabIndex = 35;
            // 
            // cmbLayerIDFld
            // 
            this.cmbLayerIDFld.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLayerIDFld.FormattingEnabled = true;
            this.cmbLayerIDFld.Location = new System.Drawing.Point(335, 85);
            this.cmbLayerIDFld.Name = "cmbLayerIDFld";
            this.cmbLayerIDFld.Size = new System.Drawing.Size(141, 23);
            this.cmbLayerIDFld.TabIndex = 33;
            // 
            // lblIDField
            // 
            this.lblIDField.Location = new System.Drawing.Point(261, 89);
            this.lblIDField.Name = "lblIDField";
            this.lblIDField.Size = new System.Drawing.Size(68, 13);
            this.lblIDField.TabIndex = 32;
            this.lblIDField.Text = "Asset ID field:";
            // 
            // cmbLayer
            // 
            this.cmbLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbLayer.FormattingEnabled = true;
            this.cmbLayer.Location = new System.Drawing.Point(83, 84);
            this.cmbLayer.Name = "cmbLayer";
            this.cmbLayer.Size = new System.Drawing.Size(132, 23);
            this.cmbLayer.TabIndex = 31;
            this.cmbLayer.SelectedIndexChanged += new System.EventHandler(this.cmbLayer_SelectedIndexChanged);
            // 
            // lblLayer
            // 
            this.lblLayer.Location = new System.Drawing.Point(10, 89);
            this.lblLayer.Name = "lblLayer";
            this.lblLayer.Size = new System.Drawing.Size(31, 13);
            this.lblLayer.TabIndex = 30;
            this.lblLayer.Text = "Layer:";
            // 
            // cmbTable
            // 
            this.cmbTable.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTable.FormattingEnabled = true;
            this.cmbTable.Location = new System.Drawing.Point(83, 84);
            this.cmbTable.Name = "cmbTable";
            this.cmbTable.Size = new System.Drawing.Size(132, 23);
            this.cmbTable.TabIndex = 34;
            this.cmbTable.SelectedIndexChanged += new System.EventHandler(this.cmbTable_SelectedIndexChanged);
            // 
            // groupBranches
            // 
            this.groupBranches.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBranches.Controls.Add(this.groupBox2);
            this.groupBranches.Controls.Add(this.groupBox1);
            this.groupBranches.Controls.Add(this.cmbNo);
            this.groupBranches.Controls.Add(this.label2);
            this.groupBranches.Controls.Add(this.cmbYes);
            this.groupBranches.Controls.Add(this.label1);
            this.groupBranches.Location = new System.Drawing.Point(5, 328);
            this.groupBranches.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBranches.Name = "groupBranches";
            this.groupBranches.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBranches.Size = new System.Drawing.Size(474, 120);
            this.groupBranches.TabIndex = 37;
            this.groupBranches.TabStop = false;
            this.groupBranches.Text = "Branches";
            // 
            // groupBox2
            // 
            this.groupBox2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.groupBox2.Controls.Add(this.txtNoComments);
            this.groupBox2.Location = new System.Drawing.Point(262, 46);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox2.Size = new System.Drawing.Size(199, 69);
            this.groupBox2.TabIndex = 5;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Comments:";
            // 
            // txtNoComments
            // 
            this.txtNoComments.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtNoComments.Location = new System.Drawing.Point(5, 20);
            this.txtNoComments.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtNoComments.Multiline = true;
            this.txtNoComments.Name = "txtNoComments";
            this.txtNoComments.Size = new System.Drawing.Size(189, 46);
            this.txtNoComments.TabIndex = 0;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtYesComments);
            this.groupBox1.Location = new System.Drawing.Point(16, 46);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox1.Size = new System.Drawing.Size(199, 69);
            this.groupBox1.TabIndex = 4;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Comments:";
            // 
            // txtYesComments
            // 
            this.txtYesComments.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom)
            | System.Windows.Forms.AnchorStyles.Left)
            | System.Windows.Forms.AnchorStyles.Right)));
            this.txtYesComments.Location = new System.Drawing.Point(5, 20);
            this.txtYesComments.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtYesComments.Multiline = true;
            this.txtYesComments.Name = "txtYesComments";
            this.txtYesComments.Size = new System.Drawing.Size(189, 46);
            this.txtYesComments.TabIndex = 0;
            // 
            // cmbNo
            // 
            this.cmbNo.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.cmbNo.FormattingEnabled = true;
            this.cmbNo.Location = new System.Drawing.Point(362, 21);
            this.cmbNo.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cmbNo.Name = "cmbNo";
            this.cmbNo.Size = new System.Drawing.Size(67, 23);
            this.cmbNo.TabIndex = 3;
            // 
            // label2
            // 
            this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(259, 23);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(90, 15);
            this.label2.TabIndex = 2;
            this.label2.Text = "\"No\" branch ID:";
            // 
            // cmbYes
            // 
            this.cmbYes.FormattingEnabled = true;
            this.cmbYes.Location = new System.Drawing.Point(114, 21);
            this.cmbYes.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cmbYes.Name = "cmbYes";
            this.cmbYes.Size = new System.Drawing.Size(67, 23);
            this.cmbYes.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(10, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(91, 15);
            this.label1.TabIndex = 0;
            this.label1.Text = "\"Yes\" branch ID:";
            // 
            // chkConditionTable
            // 
            this.chkConditionTable.AutoSize = true;
            this.chkConditionTable.Location = new System.Drawing.Point(225, 60);
            this.chkConditionTable.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.chkConditionTable.Name = "chkConditionTable";
            this.chkConditionTable.Size = new System.Drawing.Size(111, 19);
            this.chkConditionTable.TabIndex = 74;
            this.chkConditionTable.Text = "Condition table:";
            this.chkConditionTable.UseVisualStyleBackColor = true;
            this.chkConditionTable.CheckedChanged += new System.EventHandler(this.chkConditionTable_CheckedChanged);
            // 
            // cmbDetailTableType
            // 
            this.cmbDetailTableType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDetailTableType.FormattingEnabled = true;
            this.cmbDetailTableType.Location = new System.Drawing.Point(335, 56);
            this.cmbDetailTableType.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cmbDetailTableType.Name = "cmbDetailTableType";
            this.cmbDetailTableType.Size = new System.Drawing.Size(141, 23);
            this.cmbDetailTableType.TabIndex = 75;
            this.cmbDetailTableType.SelectedIndexChanged += new System.EventHandler(this.cmbDetailTableType_SelectedIndexChanged);
            // 
            // frmAssetRehabAddBranch
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(490, 486);
            this.Controls.Add(this.cmbDetailTableType);
            this.Controls.Add(this.chkConditionTable);
            this.Controls.Add(this.groupBranches);
            this.Controls.Add(this.lblIDField);
            this.Controls.Add(this.lblLayer);
            this.Controls.Add(this.cmbTable);
            this.Controls.Add(this.lblAction);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.lblDataSource);
            this.Controls.Add(this.chkIsAction);
            this.Controls.Add(this.txtDescription);
            this.Controls.Add(this.labelControl2);
            this.Controls.Add(this.labelControl1);
            this.Controls.Add(this.txtID);
            this.Controls.Add(this.cmbDataSource);
            this.Controls.Add(this.cmbAction);
            this.Controls.Add(this.boxQuery);
            this.Controls.Add(this.boxSpecialQuery);
            this.Controls.Add(this.cmbLayer);
            this.Controls.Add(this.cmbTableIDFld);
            this.Controls.Add(this.cmbLayerIDFld);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.MinimumSize = new System.Drawing.Size(506, 525);
            this.Name = "frmAssetRehabAddBranch";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Add New Branch";
            this.Load += new System.EventHandler(this.frmAssetRehabAddBranch_Load);
            ((System.ComponentModel.ISupportInitialize)(this.txtID.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtDescription.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chkIsAction.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbDataSource.Properties)).EndInit();
            this.boxQuery.ResumeLayout(false);
            this.boxQuery.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbFieldOperation2.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbFieldOperation1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCompareValue2.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCompareValue1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbCompareValue1.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.cmbCompareValue2.Properties)).EndInit();
            this.boxSpecialQuery.ResumeLayout(false);
            this.boxSpecialQuery.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.cmbAction.Properties)).EndInit();
            this.groupBranches.ResumeLayout(false);
            this.groupBranches.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private TextEdit txtID;
        private LabelControl labelControl1;
        private LabelControl labelControl2;
        private TextEdit txtDescription;
        private CheckEdit chkIsAction;
        private LabelControl lblDataSource;
        private ComboBoxEdit cmbDataSource;
        private System.Windows.Forms.GroupBox boxQuery;
        private System.Windows.Forms.TextBox txtQuery;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private ComboBoxEdit cmbAction;
        private LabelControl lblAction;
        private ComboBoxEdit cmbFieldOperation2;
        private ComboBoxEdit cmbFieldOperation1;
        private TextEdit txtCompareValue2;
        private System.Windows.Forms.ComboBox cmbField2;
        private System.Windows.Forms.ComboBox cmbConnectionType;
        private TextEdit txtCompareValue1;
        private System.Windows.Forms.ComboBox cmbField1;
        private ComboBoxEdit cmbCompareValue2;
        private ComboBoxEdit cmbCompareValue1;
        private System.Windows.Forms.ComboBox cmbTableIDFld;
        private System.Windows.Forms.ComboBox cmbLayerIDFld;
        private LabelControl lblIDField;
        private System.Windows.Forms.ComboBox cmbLayer;
        private LabelControl lblLayer;
        private System.Windows.Forms.ComboBox cmbTable;
        private System.Windows.Forms.GroupBox boxSpecialQuery;
        private LabelControl lblSQValue;
        private System.Windows.Forms.TextBox txtSQValue;
        private System.Windows.Forms.Button btnSQValueTypeBuilder;
        private System.Windows.Forms.TextBox txtSQValueType;
        private LabelControl lblSQValueType;
        private System.Windows.Forms.ComboBox cmbSQType;
        private LabelControl labelControl5;
        private System.Windows.Forms.GroupBox groupBranches;
        private System.Windows.Forms.ComboBox cmbNo;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbYes;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkConditionTable;
        private System.Windows.Forms.ComboBox cmbDetailTableType;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox txtNoComments;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox txtYesComments;
        private QueryEditorControl queryEditor;
    }
}
