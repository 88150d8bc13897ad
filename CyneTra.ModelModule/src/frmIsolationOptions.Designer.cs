namespace CyneTra.ModelModule
{
    partial class frmIsolationOptions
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            this.okButton = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.lblPressureChangeUnit = new System.Windows.Forms.Label();
            this.txtMinPressureChange = new System.Windows.Forms.TextBox();
            this.label7 = new System.Windows.Forms.Label();
            this.chkBlankDisconnect = new System.Windows.Forms.CheckBox();
            this.lblPressureUnit = new System.Windows.Forms.Label();
            this.txtMinPressure = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.okButton.Location = new System.Drawing.Point(312, 126);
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
            this.button1.Location = new System.Drawing.Point(16, 126);
            this.button1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 34);
            this.button1.TabIndex = 26;
            this.button1.Text = "&Cancel";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // lblPressureChangeUnit
            // 
            this.lblPressureChangeUnit.AutoSize = true;
            this.lblPressureChangeUnit.Location = new System.Drawing.Point(385, 49);
            this.lblPressureChangeUnit.Name = "lblPressureChangeUnit";
            this.lblPressureChangeUnit.Size = new System.Drawing.Size(28, 20);
            this.lblPressureChangeUnit.TabIndex = 70;
            this.lblPressureChangeUnit.Text = "psi";
            // 
            // txtMinPressureChange
            // 
            this.txtMinPressureChange.Location = new System.Drawing.Point(258, 46);
            this.txtMinPressureChange.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtMinPressureChange.Name = "txtMinPressureChange";
            this.txtMinPressureChange.Size = new System.Drawing.Size(121, 27);
            this.txtMinPressureChange.TabIndex = 69;
            // 
            // label7
            // 
            this.label7.AutoSize = true;
            this.label7.Location = new System.Drawing.Point(19, 49);
            this.label7.Name = "label7";
            this.label7.Size = new System.Drawing.Size(186, 20);
            this.label7.TabIndex = 68;
            this.label7.Text = "Minimum pressure change:";
            // 
            // chkBlankDisconnect
            // 
            this.chkBlankDisconnect.AutoSize = true;
            this.chkBlankDisconnect.Location = new System.Drawing.Point(22, 83);
            this.chkBlankDisconnect.Name = "chkBlankDisconnect";
            this.chkBlankDisconnect.Size = new System.Drawing.Size(216, 24);
            this.chkBlankDisconnect.TabIndex = 67;
            this.chkBlankDisconnect.Text = "Disable disconnected assets";
            this.chkBlankDisconnect.UseVisualStyleBackColor = true;
            // 
            // lblPressureUnit
            // 
            this.lblPressureUnit.AutoSize = true;
            this.lblPressureUnit.Location = new System.Drawing.Point(384, 14);
            this.lblPressureUnit.Name = "lblPressureUnit";
            this.lblPressureUnit.Size = new System.Drawing.Size(28, 20);
            this.lblPressureUnit.TabIndex = 66;
            this.lblPressureUnit.Text = "psi";
            // 
            // txtMinPressure
            // 
            this.txtMinPressure.Location = new System.Drawing.Point(258, 14);
            this.txtMinPressure.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtMinPressure.Name = "txtMinPressure";
            this.txtMinPressure.Size = new System.Drawing.Size(121, 27);
            this.txtMinPressure.TabIndex = 65;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(19, 14);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(219, 20);
            this.label5.TabIndex = 64;
            this.label5.Text = "Minimum pressure requirement:";
            // 
            // frmIsolationOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(430, 179);
            this.Controls.Add(this.lblPressureChangeUnit);
            this.Controls.Add(this.txtMinPressureChange);
            this.Controls.Add(this.label7);
            this.Controls.Add(this.chkBlankDisconnect);
            this.Controls.Add(this.lblPressureUnit);
            this.Controls.Add(this.txtMinPressure);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmIsolationOptions";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Options - Isolation";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Label lblPressureChangeUnit;
        private System.Windows.Forms.TextBox txtMinPressureChange;
        private System.Windows.Forms.Label label7;
        private System.Windows.Forms.CheckBox chkBlankDisconnect;
        private System.Windows.Forms.Label lblPressureUnit;
        private System.Windows.Forms.TextBox txtMinPressure;
        private System.Windows.Forms.Label label5;
    }
}
