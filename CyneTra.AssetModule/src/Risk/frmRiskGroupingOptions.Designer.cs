namespace CyneTra.AssetModule.Risk
{
    partial class frmRiskGroupingOptions
    {
        /// <summary> 
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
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
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.button1 = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cmbField = new System.Windows.Forms.ComboBox();
            this.optPoundID = new System.Windows.Forms.RadioButton();
            this.optField = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.txtSymSize = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbNormMethod = new System.Windows.Forms.ComboBox();
            this.chkApplyRiskWeighting = new System.Windows.Forms.CheckBox();
            this.toolTip1 = new System.Windows.Forms.ToolTip(this.components);
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(13, 178);
            this.button1.Margin = new System.Windows.Forms.Padding(4);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(88, 26);
            this.button1.TabIndex = 33;
            this.button1.Text = "&Cancel";
            // 
            // okButton
            // 
            this.okButton.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.okButton.Location = new System.Drawing.Point(226, 178);
            this.okButton.Margin = new System.Windows.Forms.Padding(4);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(88, 26);
            this.okButton.TabIndex = 32;
            this.okButton.Text = "&OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cmbField);
            this.groupBox1.Controls.Add(this.optPoundID);
            this.groupBox1.Controls.Add(this.optField);
            this.groupBox1.Location = new System.Drawing.Point(13, 13);
            this.groupBox1.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.groupBox1.Size = new System.Drawing.Size(300, 97);
            this.groupBox1.TabIndex = 34;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Asset Grouping Option";
            // 
            // cmbField
            // 
            this.cmbField.FormattingEnabled = true;
            this.cmbField.Location = new System.Drawing.Point(108, 28);
            this.cmbField.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cmbField.Name = "cmbField";
            this.cmbField.Size = new System.Drawing.Size(176, 23);
            this.cmbField.TabIndex = 2;
            // 
            // optPoundID
            // 
            this.optPoundID.AutoSize = true;
            this.optPoundID.Location = new System.Drawing.Point(17, 66);
            this.optPoundID.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.optPoundID.Name = "optPoundID";
            this.optPoundID.Size = new System.Drawing.Size(211, 19);
            this.optPoundID.TabIndex = 1;
            this.optPoundID.TabStop = true;
            this.optPoundID.Text = "Pound IDs of valve criticality results";
            this.optPoundID.UseVisualStyleBackColor = true;
            this.optPoundID.CheckedChanged += new System.EventHandler(this.optPoundID_CheckedChanged);
            // 
            // optField
            // 
            this.optField.AutoSize = true;
            this.optField.Location = new System.Drawing.Point(17, 29);
            this.optField.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.optField.Name = "optField";
            this.optField.Size = new System.Drawing.Size(71, 19);
            this.optField.TabIndex = 0;
            this.optField.TabStop = true;
            this.optField.Text = "GIS field:";
            this.optField.UseVisualStyleBackColor = true;
            this.optField.CheckedChanged += new System.EventHandler(this.optField_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(13, 151);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(130, 15);
            this.label1.TabIndex = 50;
            this.label1.Text = "Risk group symbol size:";
            // 
            // txtSymSize
            // 
            this.txtSymSize.Location = new System.Drawing.Point(161, 148);
            this.txtSymSize.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.txtSymSize.Name = "txtSymSize";
            this.txtSymSize.Size = new System.Drawing.Size(52, 23);
            this.txtSymSize.TabIndex = 51;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(216, 152);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(68, 15);
            this.label2.TabIndex = 52;
            this.label2.Text = "(map units)";
            // 
            // cmbNormMethod
            // 
            this.cmbNormMethod.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbNormMethod.FormattingEnabled = true;
            this.cmbNormMethod.Location = new System.Drawing.Point(121, 117);
            this.cmbNormMethod.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.cmbNormMethod.Name = "cmbNormMethod";
            this.cmbNormMethod.Size = new System.Drawing.Size(193, 23);
            this.cmbNormMethod.TabIndex = 54;
            this.cmbNormMethod.SelectedIndexChanged += new System.EventHandler(this.cmbNormMethod_SelectedIndexChanged);
            // 
            // chkApplyRiskWeighting
            // 
            this.chkApplyRiskWeighting.AutoSize = true;
            this.chkApplyRiskWeighting.Location = new System.Drawing.Point(13, 120);
            this.chkApplyRiskWeighting.Margin = new System.Windows.Forms.Padding(3, 2, 3, 2);
            this.chkApplyRiskWeighting.Name = "chkApplyRiskWeighting";
            this.chkApplyRiskWeighting.Size = new System.Drawing.Size(90, 19);
            this.chkApplyRiskWeighting.TabIndex = 55;
            this.chkApplyRiskWeighting.Text = "Avg. risk by:";
            this.chkApplyRiskWeighting.UseVisualStyleBackColor = true;
            this.chkApplyRiskWeighting.CheckedChanged += new System.EventHandler(this.chkApplyRiskWeighting_CheckedChanged);
            // 
            // frmRiskGroupingOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(7F, 15F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(326, 222);
            this.Controls.Add(this.chkApplyRiskWeighting);
            this.Controls.Add(this.cmbNormMethod);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtSymSize);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmRiskGroupingOptions";
            this.Padding = new System.Windows.Forms.Padding(10);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Options";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cmbField;
        private System.Windows.Forms.RadioButton optPoundID;
        private System.Windows.Forms.RadioButton optField;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtSymSize;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbNormMethod;
        private System.Windows.Forms.CheckBox chkApplyRiskWeighting;
        private System.Windows.Forms.ToolTip toolTip1;
    }
}
