using System.Windows.Forms;

namespace CyneTra.AssetModule.Risk
{
    partial class frmRiskSensitivityOptions
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Label label1;

        /// <summary>
        ///  Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.Windows.Forms.CheckBox chkAutoRun;
        private System.Windows.Forms.TextBox txtMinLOFWeight;
        private System.Windows.Forms.TextBox txtMaxLOFWeight;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtMaxCOFWeight;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtMinCOFWeight;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.CheckBox chkSummaryByLength;
        private System.Windows.Forms.CheckBox chkLabelPercentage;

        #region Windows Form Designer generated code

        /// <summary>
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            button1 = new Button();
            okButton = new Button();
            label1 = new Label();
            chkAutoRun = new CheckBox();
            txtMinLOFWeight = new TextBox();
            txtMaxLOFWeight = new TextBox();
            label3 = new Label();
            txtMaxCOFWeight = new TextBox();
            label4 = new Label();
            txtMinCOFWeight = new TextBox();
            label5 = new Label();
            chkSummaryByLength = new CheckBox();
            chkLabelPercentage = new CheckBox();
            SuspendLayout();
            // 
            // button1
            // 
            button1.Anchor = AnchorStyles.None;
            button1.DialogResult = DialogResult.Cancel;
            button1.Location = new System.Drawing.Point(14, 264);
            button1.Margin = new Padding(4, 5, 4, 5);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(100, 34);
            button1.TabIndex = 33;
            button1.Text = "&Cancel";
            // 
            // okButton
            // 
            okButton.Anchor = AnchorStyles.None;
            okButton.Location = new System.Drawing.Point(202, 264);
            okButton.Margin = new Padding(4, 5, 4, 5);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(100, 34);
            okButton.TabIndex = 32;
            okButton.Text = "&OK";
            okButton.Click += okButton_Click;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(15, 47);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(117, 20);
            label1.TabIndex = 34;
            label1.Text = "Min. LOF weight:";
            // 
            // chkAutoRun
            // 
            chkAutoRun.AutoSize = true;
            chkAutoRun.Location = new System.Drawing.Point(15, 222);
            chkAutoRun.Name = "chkAutoRun";
            chkAutoRun.Size = new System.Drawing.Size(174, 24);
            chkAutoRun.TabIndex = 43;
            chkAutoRun.Text = "Automatically run risk";
            chkAutoRun.UseVisualStyleBackColor = true;
            // 
            // txtMinLOFWeight
            // 
            txtMinLOFWeight.Enabled = false;
            txtMinLOFWeight.Location = new System.Drawing.Point(203, 44);
            txtMinLOFWeight.Name = "txtMinLOFWeight";
            txtMinLOFWeight.Size = new System.Drawing.Size(100, 27);
            txtMinLOFWeight.TabIndex = 46;
            // 
            // txtMaxLOFWeight
            // 
            txtMaxLOFWeight.Location = new System.Drawing.Point(203, 11);
            txtMaxLOFWeight.Name = "txtMaxLOFWeight";
            txtMaxLOFWeight.Size = new System.Drawing.Size(100, 27);
            txtMaxLOFWeight.TabIndex = 48;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(15, 14);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(120, 20);
            label3.TabIndex = 47;
            label3.Text = "Max. LOF weight:";
            // 
            // txtMaxCOFWeight
            // 
            txtMaxCOFWeight.Location = new System.Drawing.Point(203, 87);
            txtMaxCOFWeight.Name = "txtMaxCOFWeight";
            txtMaxCOFWeight.Size = new System.Drawing.Size(100, 27);
            txtMaxCOFWeight.TabIndex = 52;
            // 
            // label4
            // 
            label4.AutoSize = true;
            label4.Location = new System.Drawing.Point(13, 90);
            label4.Name = "label4";
            label4.Size = new System.Drawing.Size(120, 20);
            label4.TabIndex = 51;
            label4.Text = "Max. COF weight";
            // 
            // txtMinCOFWeight
            // 
            txtMinCOFWeight.Enabled = false;
            txtMinCOFWeight.Location = new System.Drawing.Point(203, 120);
            txtMinCOFWeight.Name = "txtMinCOFWeight";
            txtMinCOFWeight.Size = new System.Drawing.Size(100, 27);
            txtMinCOFWeight.TabIndex = 50;
            // 
            // label5
            // 
            label5.AutoSize = true;
            label5.Location = new System.Drawing.Point(14, 123);
            label5.Name = "label5";
            label5.Size = new System.Drawing.Size(117, 20);
            label5.TabIndex = 49;
            label5.Text = "Min. COF weight";
            // 
            // chkSummaryByLength
            // 
            chkSummaryByLength.AutoSize = true;
            chkSummaryByLength.Location = new System.Drawing.Point(15, 159);
            chkSummaryByLength.Name = "chkSummaryByLength";
            chkSummaryByLength.Size = new System.Drawing.Size(264, 24);
            chkSummaryByLength.TabIndex = 53;
            chkSummaryByLength.Text = "Create risk summary by pipe length";
            chkSummaryByLength.UseVisualStyleBackColor = true;
            // 
            // chkLabelPercentage
            // 
            chkLabelPercentage.AutoSize = true;
            chkLabelPercentage.Location = new System.Drawing.Point(15, 192);
            chkLabelPercentage.Name = "chkLabelPercentage";
            chkLabelPercentage.Size = new System.Drawing.Size(191, 24);
            chkLabelPercentage.TabIndex = 54;
            chkLabelPercentage.Text = "Label percentage values";
            chkLabelPercentage.UseVisualStyleBackColor = true;
            // 
            // frmRiskSensitivityOptions
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(318, 317);
            Controls.Add(chkLabelPercentage);
            Controls.Add(chkSummaryByLength);
            Controls.Add(txtMaxCOFWeight);
            Controls.Add(label4);
            Controls.Add(txtMinCOFWeight);
            Controls.Add(label5);
            Controls.Add(txtMaxLOFWeight);
            Controls.Add(label3);
            Controls.Add(txtMinLOFWeight);
            Controls.Add(chkAutoRun);
            Controls.Add(label1);
            Controls.Add(button1);
            Controls.Add(okButton);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Margin = new Padding(4, 5, 4, 5);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmRiskSensitivityOptions";
            Padding = new Padding(12, 14, 12, 14);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Options";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion Windows Form Designer generated code
    }
}
