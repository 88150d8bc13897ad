namespace CyneTra.AssetModule
{
    partial class frmCreateSymbology
    {
        /// <summary>
        /// 必需的设计器变量。
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 清理所有正在使用的资源。
        /// </summary>
        /// <param name="disposing">如果应释放托管资源，为 true；否则为 false。</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 设计器支持所需的方法 - 不要修改
        /// 使用代码编辑器修改此方法的内容。
        /// </summary>
        private void InitializeComponent()
        {
            this.label2 = new System.Windows.Forms.Label();
            this.button1 = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.txtComment = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.cmbName = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chkLinkType4 = new System.Windows.Forms.CheckBox();
            this.chkSubcatchment = new System.Windows.Forms.CheckBox();
            this.chkLinkType3 = new System.Windows.Forms.CheckBox();
            this.chkLinkType2 = new System.Windows.Forms.CheckBox();
            this.chkLinkType1 = new System.Windows.Forms.CheckBox();
            this.chkLinkType0 = new System.Windows.Forms.CheckBox();
            this.chkNodeType3 = new System.Windows.Forms.CheckBox();
            this.chkNodeType2 = new System.Windows.Forms.CheckBox();
            this.chkNodeType1 = new System.Windows.Forms.CheckBox();
            this.chkNodeType0 = new System.Windows.Forms.CheckBox();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(15, 14);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(128, 20);
            this.label2.TabIndex = 36;
            this.label2.Text = "Symbology name:";
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(18, 195);
            this.button1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 34);
            this.button1.TabIndex = 33;
            this.button1.Text = "&Cancel";
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(271, 195);
            this.okButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(100, 34);
            this.okButton.TabIndex = 32;
            this.okButton.Text = "&OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // txtComment
            // 
            this.txtComment.Location = new System.Drawing.Point(205, 47);
            this.txtComment.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtComment.Multiline = true;
            this.txtComment.Name = "txtComment";
            this.txtComment.Size = new System.Drawing.Size(166, 53);
            this.txtComment.TabIndex = 44;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(15, 50);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(83, 20);
            this.label3.TabIndex = 43;
            this.label3.Text = "Comments:";
            // 
            // cmbName
            // 
            this.cmbName.FormattingEnabled = true;
            this.cmbName.Location = new System.Drawing.Point(205, 11);
            this.cmbName.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbName.Name = "cmbName";
            this.cmbName.Size = new System.Drawing.Size(166, 28);
            this.cmbName.TabIndex = 45;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.chkLinkType4);
            this.groupBox1.Controls.Add(this.chkSubcatchment);
            this.groupBox1.Controls.Add(this.chkLinkType3);
            this.groupBox1.Controls.Add(this.chkLinkType2);
            this.groupBox1.Controls.Add(this.chkLinkType1);
            this.groupBox1.Controls.Add(this.chkLinkType0);
            this.groupBox1.Controls.Add(this.chkNodeType3);
            this.groupBox1.Controls.Add(this.chkNodeType2);
            this.groupBox1.Controls.Add(this.chkNodeType1);
            this.groupBox1.Controls.Add(this.chkNodeType0);
            this.groupBox1.Location = new System.Drawing.Point(15, 107);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(356, 80);
            this.groupBox1.TabIndex = 46;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Apply to";
            // 
            // chkLinkType4
            // 
            this.chkLinkType4.AutoSize = true;
            this.chkLinkType4.Location = new System.Drawing.Point(8, 56);
            this.chkLinkType4.Name = "chkLinkType4";
            this.chkLinkType4.Size = new System.Drawing.Size(72, 24);
            this.chkLinkType4.TabIndex = 9;
            this.chkLinkType4.Text = "Outlet";
            this.chkLinkType4.UseVisualStyleBackColor = true;
            // 
            // chkSubcatchment
            // 
            this.chkSubcatchment.AutoSize = true;
            this.chkSubcatchment.Location = new System.Drawing.Point(8, 26);
            this.chkSubcatchment.Name = "chkSubcatchment";
            this.chkSubcatchment.Size = new System.Drawing.Size(125, 24);
            this.chkSubcatchment.TabIndex = 8;
            this.chkSubcatchment.Text = "Subcatchment";
            this.chkSubcatchment.UseVisualStyleBackColor = true;
            // 
            // chkLinkType3
            // 
            this.chkLinkType3.AutoSize = true;
            this.chkLinkType3.Location = new System.Drawing.Point(264, 26);
            this.chkLinkType3.Name = "chkLinkType3";
            this.chkLinkType3.Size = new System.Drawing.Size(61, 24);
            this.chkLinkType3.TabIndex = 7;
            this.chkLinkType3.Text = "Weir";
            this.chkLinkType3.UseVisualStyleBackColor = true;
            // 
            // chkLinkType2
            // 
            this.chkLinkType2.AutoSize = true;
            this.chkLinkType2.Location = new System.Drawing.Point(179, 26);
            this.chkLinkType2.Name = "chkLinkType2";
            this.chkLinkType2.Size = new System.Drawing.Size(75, 24);
            this.chkLinkType2.TabIndex = 6;
            this.chkLinkType2.Text = "Orifice";
            this.chkLinkType2.UseVisualStyleBackColor = true;
            // 
            // chkLinkType1
            // 
            this.chkLinkType1.AutoSize = true;
            this.chkLinkType1.Location = new System.Drawing.Point(97, 26);
            this.chkLinkType1.Name = "chkLinkType1";
            this.chkLinkType1.Size = new System.Drawing.Size(69, 24);
            this.chkLinkType1.TabIndex = 5;
            this.chkLinkType1.Text = "Pump";
            this.chkLinkType1.UseVisualStyleBackColor = true;
            // 
            // chkLinkType0
            // 
            this.chkLinkType0.AutoSize = true;
            this.chkLinkType0.Location = new System.Drawing.Point(6, 26);
            this.chkLinkType0.Name = "chkLinkType0";
            this.chkLinkType0.Size = new System.Drawing.Size(83, 24);
            this.chkLinkType0.TabIndex = 4;
            this.chkLinkType0.Text = "Conduit";
            this.chkLinkType0.UseVisualStyleBackColor = true;
            // 
            // chkNodeType3
            // 
            this.chkNodeType3.AutoSize = true;
            this.chkNodeType3.Location = new System.Drawing.Point(264, 26);
            this.chkNodeType3.Name = "chkNodeType3";
            this.chkNodeType3.Size = new System.Drawing.Size(83, 24);
            this.chkNodeType3.TabIndex = 3;
            this.chkNodeType3.Text = "Storage";
            this.chkNodeType3.UseVisualStyleBackColor = true;
            // 
            // chkNodeType2
            // 
            this.chkNodeType2.AutoSize = true;
            this.chkNodeType2.Location = new System.Drawing.Point(179, 26);
            this.chkNodeType2.Name = "chkNodeType2";
            this.chkNodeType2.Size = new System.Drawing.Size(79, 24);
            this.chkNodeType2.TabIndex = 2;
            this.chkNodeType2.Text = "Divider";
            this.chkNodeType2.UseVisualStyleBackColor = true;
            // 
            // chkNodeType1
            // 
            this.chkNodeType1.AutoSize = true;
            this.chkNodeType1.Location = new System.Drawing.Point(97, 26);
            this.chkNodeType1.Name = "chkNodeType1";
            this.chkNodeType1.Size = new System.Drawing.Size(76, 24);
            this.chkNodeType1.TabIndex = 1;
            this.chkNodeType1.Text = "Outfall";
            this.chkNodeType1.UseVisualStyleBackColor = true;
            // 
            // chkNodeType0
            // 
            this.chkNodeType0.AutoSize = true;
            this.chkNodeType0.Location = new System.Drawing.Point(6, 26);
            this.chkNodeType0.Name = "chkNodeType0";
            this.chkNodeType0.Size = new System.Drawing.Size(85, 24);
            this.chkNodeType0.TabIndex = 0;
            this.chkNodeType0.Text = "Junction";
            this.chkNodeType0.UseVisualStyleBackColor = true;
            // 
            // frmCreateSymbology
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(393, 247);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.cmbName);
            this.Controls.Add(this.txtComment);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCreateSymbology";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Save Symbology";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.TextBox txtComment;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ComboBox cmbName;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox chkNodeType0;
        private System.Windows.Forms.CheckBox chkNodeType2;
        private System.Windows.Forms.CheckBox chkNodeType1;
        private System.Windows.Forms.CheckBox chkNodeType3;
        private System.Windows.Forms.CheckBox chkLinkType3;
        private System.Windows.Forms.CheckBox chkLinkType2;
        private System.Windows.Forms.CheckBox chkLinkType1;
        private System.Windows.Forms.CheckBox chkLinkType0;
        private System.Windows.Forms.CheckBox chkSubcatchment;
        private System.Windows.Forms.CheckBox chkLinkType4;
    }
}
