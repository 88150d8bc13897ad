namespace CyneTra.ModelModule
{
    partial class frmSWMMRuleControlEdit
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.lblStateType = new System.Windows.Forms.Label();
            this.cmbStateType = new System.Windows.Forms.ComboBox();
            this.lblKeyword = new System.Windows.Forms.Label();
            this.cmbKeyword = new System.Windows.Forms.ComboBox();
            this.lblObject = new System.Windows.Forms.Label();
            this.cmbObject = new System.Windows.Forms.ComboBox();
            this.lblID = new System.Windows.Forms.Label();
            this.txtID = new System.Windows.Forms.TextBox();
            this.lblAttribute = new System.Windows.Forms.Label();
            this.cmbAttribute = new System.Windows.Forms.ComboBox();
            this.lblRelation = new System.Windows.Forms.Label();
            this.cmbRelation = new System.Windows.Forms.ComboBox();
            this.lblValue = new System.Windows.Forms.Label();
            this.txtValue = new System.Windows.Forms.TextBox();
            this.lblStatement = new System.Windows.Forms.Label();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblStateType
            // 
            this.lblStateType.AutoSize = true;
            this.lblStateType.Location = new System.Drawing.Point(12, 15);
            this.lblStateType.Name = "lblStateType";
            this.lblStateType.Text = "Statement:";
            // 
            // cmbStateType
            // 
            this.cmbStateType.Location = new System.Drawing.Point(90, 12);
            this.cmbStateType.Name = "cmbStateType";
            this.cmbStateType.Size = new System.Drawing.Size(260, 21);
            this.cmbStateType.TabIndex = 0;
            this.cmbStateType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbStateType.SelectedIndexChanged += new System.EventHandler(this.cmbStateType_SelectedIndexChanged);
            // 
            // lblKeyword
            // 
            this.lblKeyword.AutoSize = true;
            this.lblKeyword.Location = new System.Drawing.Point(12, 43);
            this.lblKeyword.Name = "lblKeyword";
            this.lblKeyword.Text = "Keyword:";
            // 
            // cmbKeyword
            // 
            this.cmbKeyword.Location = new System.Drawing.Point(90, 40);
            this.cmbKeyword.Name = "cmbKeyword";
            this.cmbKeyword.Size = new System.Drawing.Size(260, 21);
            this.cmbKeyword.TabIndex = 1;
            this.cmbKeyword.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbKeyword.SelectedIndexChanged += new System.EventHandler(this.Field_Changed);
            // 
            // lblObject
            // 
            this.lblObject.AutoSize = true;
            this.lblObject.Location = new System.Drawing.Point(12, 71);
            this.lblObject.Name = "lblObject";
            this.lblObject.Text = "Object:";
            // 
            // cmbObject
            // 
            this.cmbObject.Location = new System.Drawing.Point(90, 68);
            this.cmbObject.Name = "cmbObject";
            this.cmbObject.Size = new System.Drawing.Size(260, 21);
            this.cmbObject.TabIndex = 2;
            this.cmbObject.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbObject.SelectedIndexChanged += new System.EventHandler(this.Field_Changed);
            // 
            // lblID
            // 
            this.lblID.AutoSize = true;
            this.lblID.Location = new System.Drawing.Point(12, 99);
            this.lblID.Name = "lblID";
            this.lblID.Text = "ID:";
            // 
            // txtID
            // 
            this.txtID.Location = new System.Drawing.Point(90, 96);
            this.txtID.Name = "txtID";
            this.txtID.Size = new System.Drawing.Size(260, 21);
            this.txtID.TabIndex = 3;
            this.txtID.TextChanged += new System.EventHandler(this.Field_Changed);
            // 
            // lblAttribute
            // 
            this.lblAttribute.AutoSize = true;
            this.lblAttribute.Location = new System.Drawing.Point(12, 127);
            this.lblAttribute.Name = "lblAttribute";
            this.lblAttribute.Text = "Attribute:";
            // 
            // cmbAttribute
            // 
            this.cmbAttribute.Location = new System.Drawing.Point(90, 124);
            this.cmbAttribute.Name = "cmbAttribute";
            this.cmbAttribute.Size = new System.Drawing.Size(260, 21);
            this.cmbAttribute.TabIndex = 4;
            this.cmbAttribute.TextChanged += new System.EventHandler(this.Field_Changed);
            // 
            // lblRelation
            // 
            this.lblRelation.AutoSize = true;
            this.lblRelation.Location = new System.Drawing.Point(12, 155);
            this.lblRelation.Name = "lblRelation";
            this.lblRelation.Text = "Relation:";
            // 
            // cmbRelation
            // 
            this.cmbRelation.Location = new System.Drawing.Point(90, 152);
            this.cmbRelation.Name = "cmbRelation";
            this.cmbRelation.Size = new System.Drawing.Size(260, 21);
            this.cmbRelation.TabIndex = 5;
            this.cmbRelation.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbRelation.SelectedIndexChanged += new System.EventHandler(this.Field_Changed);
            // 
            // lblValue
            // 
            this.lblValue.AutoSize = true;
            this.lblValue.Location = new System.Drawing.Point(12, 183);
            this.lblValue.Name = "lblValue";
            this.lblValue.Text = "Value:";
            // 
            // txtValue
            // 
            this.txtValue.Location = new System.Drawing.Point(90, 180);
            this.txtValue.Name = "txtValue";
            this.txtValue.Size = new System.Drawing.Size(260, 21);
            this.txtValue.TabIndex = 6;
            this.txtValue.TextChanged += new System.EventHandler(this.Field_Changed);
            // 
            // lblStatement
            // 
            this.lblStatement.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.lblStatement.Location = new System.Drawing.Point(12, 208);
            this.lblStatement.Name = "lblStatement";
            this.lblStatement.Size = new System.Drawing.Size(338, 23);
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(194, 241);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(275, 241);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // frmSWMMRuleControlEdit
            // 
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(364, 276);
            this.Controls.Add(this.lblStateType);
            this.Controls.Add(this.cmbStateType);
            this.Controls.Add(this.lblKeyword);
            this.Controls.Add(this.cmbKeyword);
            this.Controls.Add(this.lblObject);
            this.Controls.Add(this.cmbObject);
            this.Controls.Add(this.lblID);
            this.Controls.Add(this.txtID);
            this.Controls.Add(this.lblAttribute);
            this.Controls.Add(this.cmbAttribute);
            this.Controls.Add(this.lblRelation);
            this.Controls.Add(this.cmbRelation);
            this.Controls.Add(this.lblValue);
            this.Controls.Add(this.txtValue);
            this.Controls.Add(this.lblStatement);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSWMMRuleControlEdit";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Rule Statement";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblStateType;
        private System.Windows.Forms.ComboBox cmbStateType;
        private System.Windows.Forms.Label lblKeyword;
        private System.Windows.Forms.ComboBox cmbKeyword;
        private System.Windows.Forms.Label lblObject;
        private System.Windows.Forms.ComboBox cmbObject;
        private System.Windows.Forms.Label lblID;
        private System.Windows.Forms.TextBox txtID;
        private System.Windows.Forms.Label lblAttribute;
        private System.Windows.Forms.ComboBox cmbAttribute;
        private System.Windows.Forms.Label lblRelation;
        private System.Windows.Forms.ComboBox cmbRelation;
        private System.Windows.Forms.Label lblValue;
        private System.Windows.Forms.TextBox txtValue;
        private System.Windows.Forms.Label lblStatement;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
