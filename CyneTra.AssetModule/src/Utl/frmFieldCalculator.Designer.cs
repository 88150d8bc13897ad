namespace CyneTra.AssetModule.Utl
{
    partial class frmFieldCalculator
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmFieldCalculator));
            this.button1 = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.label3 = new System.Windows.Forms.Label();
            this.cmbOperation = new System.Windows.Forms.ComboBox();
            this.lblDecimal = new System.Windows.Forms.Label();
            this.cmbDecimal = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.lblTargetField = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtValue1 = new DevExpress.XtraEditors.TextEdit();
            this.cmbOperation1 = new System.Windows.Forms.ComboBox();
            this.cmbField1 = new System.Windows.Forms.ComboBox();
            this.grpField2 = new System.Windows.Forms.GroupBox();
            this.txtValue2 = new DevExpress.XtraEditors.TextEdit();
            this.cmbOperation2 = new System.Windows.Forms.ComboBox();
            this.cmbField2 = new System.Windows.Forms.ComboBox();
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtValue1.Properties)).BeginInit();
            this.grpField2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtValue2.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(15, 293);
            this.button1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 34);
            this.button1.TabIndex = 33;
            this.button1.Text = "&Cancel";
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(322, 293);
            this.okButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(100, 34);
            this.okButton.TabIndex = 32;
            this.okButton.Text = "Calculate";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.label3.Location = new System.Drawing.Point(15, 136);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(79, 16);
            this.label3.TabIndex = 34;
            this.label3.Text = "Operation:";
            // 
            // cmbOperation
            // 
            this.cmbOperation.FormattingEnabled = true;
            this.cmbOperation.Location = new System.Drawing.Point(112, 130);
            this.cmbOperation.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbOperation.Name = "cmbOperation";
            this.cmbOperation.Size = new System.Drawing.Size(72, 28);
            this.cmbOperation.TabIndex = 36;
            this.cmbOperation.SelectedIndexChanged += new System.EventHandler(this.cmbOperation_SelectedIndexChanged);
            // 
            // lblDecimal
            // 
            this.lblDecimal.AutoSize = true;
            this.lblDecimal.Location = new System.Drawing.Point(83, 250);
            this.lblDecimal.Name = "lblDecimal";
            this.lblDecimal.Size = new System.Drawing.Size(108, 20);
            this.lblDecimal.TabIndex = 38;
            this.lblDecimal.Text = "decimal places";
            // 
            // cmbDecimal
            // 
            this.cmbDecimal.FormattingEnabled = true;
            this.cmbDecimal.Location = new System.Drawing.Point(15, 247);
            this.cmbDecimal.Name = "cmbDecimal";
            this.cmbDecimal.Size = new System.Drawing.Size(57, 28);
            this.cmbDecimal.TabIndex = 48;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.label1.Location = new System.Drawing.Point(15, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(91, 16);
            this.label1.TabIndex = 49;
            this.label1.Text = "Target field:";
            // 
            // lblTargetField
            // 
            this.lblTargetField.AutoSize = true;
            this.lblTargetField.Location = new System.Drawing.Point(128, 11);
            this.lblTargetField.Name = "lblTargetField";
            this.lblTargetField.Size = new System.Drawing.Size(83, 20);
            this.lblTargetField.TabIndex = 50;
            this.lblTargetField.Text = "target field";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtValue1);
            this.groupBox1.Controls.Add(this.cmbOperation1);
            this.groupBox1.Controls.Add(this.cmbField1);
            this.groupBox1.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.groupBox1.Location = new System.Drawing.Point(18, 45);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(404, 76);
            this.groupBox1.TabIndex = 52;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Field 1";
            // 
            // txtValue1
            // 
            this.txtValue1.Location = new System.Drawing.Point(266, 26);
            this.txtValue1.Name = "txtValue1";
            this.txtValue1.Size = new System.Drawing.Size(116, 22);
            this.txtValue1.TabIndex = 38;
            // 
            // cmbOperation1
            // 
            this.cmbOperation1.FormattingEnabled = true;
            this.cmbOperation1.Location = new System.Drawing.Point(172, 27);
            this.cmbOperation1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbOperation1.Name = "cmbOperation1";
            this.cmbOperation1.Size = new System.Drawing.Size(91, 28);
            this.cmbOperation1.TabIndex = 37;
            this.cmbOperation1.SelectedIndexChanged += new System.EventHandler(this.cmbOperation1_SelectedIndexChanged);
            // 
            // cmbField1
            // 
            this.cmbField1.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbField1.FormattingEnabled = true;
            this.cmbField1.Location = new System.Drawing.Point(15, 26);
            this.cmbField1.Name = "cmbField1";
            this.cmbField1.Size = new System.Drawing.Size(151, 28);
            this.cmbField1.TabIndex = 0;
            // 
            // grpField2
            // 
            this.grpField2.Controls.Add(this.txtValue2);
            this.grpField2.Controls.Add(this.cmbOperation2);
            this.grpField2.Controls.Add(this.cmbField2);
            this.grpField2.Font = new System.Drawing.Font("Segoe UI", 9F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.grpField2.Location = new System.Drawing.Point(15, 165);
            this.grpField2.Name = "grpField2";
            this.grpField2.Size = new System.Drawing.Size(404, 76);
            this.grpField2.TabIndex = 53;
            this.grpField2.TabStop = false;
            this.grpField2.Text = "Field 2";
            // 
            // txtValue2
            // 
            this.txtValue2.Location = new System.Drawing.Point(269, 30);
            this.txtValue2.Name = "txtValue2";
            this.txtValue2.Size = new System.Drawing.Size(116, 22);
            this.txtValue2.TabIndex = 38;
            // 
            // cmbOperation2
            // 
            this.cmbOperation2.FormattingEnabled = true;
            this.cmbOperation2.Location = new System.Drawing.Point(172, 27);
            this.cmbOperation2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbOperation2.Name = "cmbOperation2";
            this.cmbOperation2.Size = new System.Drawing.Size(91, 28);
            this.cmbOperation2.TabIndex = 37;
            this.cmbOperation2.SelectedIndexChanged += new System.EventHandler(this.cmbOperation2_SelectedIndexChanged);
            // 
            // cmbField2
            // 
            this.cmbField2.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbField2.FormattingEnabled = true;
            this.cmbField2.Location = new System.Drawing.Point(15, 26);
            this.cmbField2.Name = "cmbField2";
            this.cmbField2.Size = new System.Drawing.Size(151, 28);
            this.cmbField2.TabIndex = 0;
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.Location = new System.Drawing.Point(351, -2);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(49, 41);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.CenterImage;
            this.pictureBox1.TabIndex = 54;
            this.pictureBox1.TabStop = false;
            // 
            // frmFieldCalculator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(434, 346);
            this.Controls.Add(this.pictureBox1);
            this.Controls.Add(this.grpField2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.lblTargetField);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmbDecimal);
            this.Controls.Add(this.lblDecimal);
            this.Controls.Add(this.cmbOperation);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmFieldCalculator";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Calculate Field";
            this.groupBox1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.txtValue1.Properties)).EndInit();
            this.grpField2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.txtValue2.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cmbOperation;
        private System.Windows.Forms.Label lblDecimal;
        private System.Windows.Forms.ComboBox cmbDecimal;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblTargetField;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cmbOperation1;
        private System.Windows.Forms.ComboBox cmbField1;
        private System.Windows.Forms.GroupBox grpField2;
        private DevExpress.XtraEditors.TextEdit txtValue2;
        private System.Windows.Forms.ComboBox cmbOperation2;
        private System.Windows.Forms.ComboBox cmbField2;
        private System.Windows.Forms.PictureBox pictureBox1;
        private DevExpress.XtraEditors.TextEdit txtValue1;
    }
}
