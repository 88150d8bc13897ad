namespace CyneTra.ModelModule
{
    partial class frmCalculateDemand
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
            if (disposing && (components != null))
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
            this.button1 = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.lblValue = new System.Windows.Forms.Label();
            this.lblOperation = new System.Windows.Forms.Label();
            this.cmbOperation = new System.Windows.Forms.ComboBox();
            this.txtValue = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtRemoveCategory = new System.Windows.Forms.TextBox();
            this.optRemoveCategory = new System.Windows.Forms.RadioButton();
            this.txtUpdateCategory = new System.Windows.Forms.TextBox();
            this.optUpdateCategory = new System.Windows.Forms.RadioButton();
            this.cmbRemovePattern = new System.Windows.Forms.ComboBox();
            this.optRemove = new System.Windows.Forms.RadioButton();
            this.optNew = new System.Windows.Forms.RadioButton();
            this.cmbPattern = new System.Windows.Forms.ComboBox();
            this.optPattern = new System.Windows.Forms.RadioButton();
            this.optAllDemand = new System.Windows.Forms.RadioButton();
            this.lblNewDemand = new System.Windows.Forms.Label();
            this.txtNewDemand = new System.Windows.Forms.TextBox();
            this.lblNewPattern = new System.Windows.Forms.Label();
            this.cmbNewPattern = new System.Windows.Forms.ComboBox();
            this.txtNewCategory = new System.Windows.Forms.TextBox();
            this.lblCategory = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(339, 347);
            this.button1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 34);
            this.button1.TabIndex = 33;
            this.button1.Text = "&Cancel";
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(499, 347);
            this.okButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(100, 34);
            this.okButton.TabIndex = 32;
            this.okButton.Text = "&OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // lblValue
            // 
            this.lblValue.AutoSize = true;
            this.lblValue.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.lblValue.Location = new System.Drawing.Point(483, 14);
            this.lblValue.Name = "lblValue";
            this.lblValue.Size = new System.Drawing.Size(47, 16);
            this.lblValue.TabIndex = 35;
            this.lblValue.Text = "Value";
            // 
            // lblOperation
            // 
            this.lblOperation.AutoSize = true;
            this.lblOperation.Font = new System.Drawing.Font("Microsoft Sans Serif", 7.8F, System.Drawing.FontStyle.Bold, System.Drawing.GraphicsUnit.Point);
            this.lblOperation.Location = new System.Drawing.Point(336, 14);
            this.lblOperation.Name = "lblOperation";
            this.lblOperation.Size = new System.Drawing.Size(75, 16);
            this.lblOperation.TabIndex = 34;
            this.lblOperation.Text = "Operation";
            // 
            // cmbOperation
            // 
            this.cmbOperation.FormattingEnabled = true;
            this.cmbOperation.Location = new System.Drawing.Point(339, 49);
            this.cmbOperation.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbOperation.Name = "cmbOperation";
            this.cmbOperation.Size = new System.Drawing.Size(135, 28);
            this.cmbOperation.TabIndex = 36;
            // 
            // txtValue
            // 
            this.txtValue.Location = new System.Drawing.Point(480, 49);
            this.txtValue.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtValue.Name = "txtValue";
            this.txtValue.Size = new System.Drawing.Size(117, 27);
            this.txtValue.TabIndex = 37;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtRemoveCategory);
            this.groupBox1.Controls.Add(this.optRemoveCategory);
            this.groupBox1.Controls.Add(this.txtUpdateCategory);
            this.groupBox1.Controls.Add(this.optUpdateCategory);
            this.groupBox1.Controls.Add(this.cmbRemovePattern);
            this.groupBox1.Controls.Add(this.optRemove);
            this.groupBox1.Controls.Add(this.optNew);
            this.groupBox1.Controls.Add(this.cmbPattern);
            this.groupBox1.Controls.Add(this.optPattern);
            this.groupBox1.Controls.Add(this.optAllDemand);
            this.groupBox1.Location = new System.Drawing.Point(15, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(297, 375);
            this.groupBox1.TabIndex = 38;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Method";
            // 
            // txtRemoveCategory
            // 
            this.txtRemoveCategory.Location = new System.Drawing.Point(41, 324);
            this.txtRemoveCategory.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtRemoveCategory.Name = "txtRemoveCategory";
            this.txtRemoveCategory.Size = new System.Drawing.Size(208, 27);
            this.txtRemoveCategory.TabIndex = 44;
            // 
            // optRemoveCategory
            // 
            this.optRemoveCategory.AutoSize = true;
            this.optRemoveCategory.Location = new System.Drawing.Point(16, 293);
            this.optRemoveCategory.Name = "optRemoveCategory";
            this.optRemoveCategory.Size = new System.Drawing.Size(245, 24);
            this.optRemoveCategory.TabIndex = 43;
            this.optRemoveCategory.TabStop = true;
            this.optRemoveCategory.Text = "Remove Demands with category";
            this.optRemoveCategory.UseVisualStyleBackColor = true;
            // 
            // txtUpdateCategory
            // 
            this.txtUpdateCategory.Location = new System.Drawing.Point(41, 153);
            this.txtUpdateCategory.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtUpdateCategory.Name = "txtUpdateCategory";
            this.txtUpdateCategory.Size = new System.Drawing.Size(208, 27);
            this.txtUpdateCategory.TabIndex = 42;
            // 
            // optUpdateCategory
            // 
            this.optUpdateCategory.AutoSize = true;
            this.optUpdateCategory.Location = new System.Drawing.Point(16, 122);
            this.optUpdateCategory.Name = "optUpdateCategory";
            this.optUpdateCategory.Size = new System.Drawing.Size(240, 24);
            this.optUpdateCategory.TabIndex = 41;
            this.optUpdateCategory.TabStop = true;
            this.optUpdateCategory.Text = "Update Demands with category";
            this.optUpdateCategory.UseVisualStyleBackColor = true;
            // 
            // cmbRemovePattern
            // 
            this.cmbRemovePattern.FormattingEnabled = true;
            this.cmbRemovePattern.Location = new System.Drawing.Point(41, 258);
            this.cmbRemovePattern.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbRemovePattern.Name = "cmbRemovePattern";
            this.cmbRemovePattern.Size = new System.Drawing.Size(208, 28);
            this.cmbRemovePattern.TabIndex = 40;
            // 
            // optRemove
            // 
            this.optRemove.AutoSize = true;
            this.optRemove.Location = new System.Drawing.Point(16, 227);
            this.optRemove.Name = "optRemove";
            this.optRemove.Size = new System.Drawing.Size(233, 24);
            this.optRemove.TabIndex = 39;
            this.optRemove.TabStop = true;
            this.optRemove.Text = "Remove Demands with Pattern";
            this.optRemove.UseVisualStyleBackColor = true;
            this.optRemove.CheckedChanged += new System.EventHandler(this.optRemove_CheckedChanged);
            // 
            // optNew
            // 
            this.optNew.AutoSize = true;
            this.optNew.Location = new System.Drawing.Point(16, 188);
            this.optNew.Name = "optNew";
            this.optNew.Size = new System.Drawing.Size(176, 24);
            this.optNew.TabIndex = 38;
            this.optNew.TabStop = true;
            this.optNew.Text = "Append New demand";
            this.optNew.UseVisualStyleBackColor = true;
            this.optNew.CheckedChanged += new System.EventHandler(this.optNew_CheckedChanged);
            // 
            // cmbPattern
            // 
            this.cmbPattern.FormattingEnabled = true;
            this.cmbPattern.Location = new System.Drawing.Point(41, 87);
            this.cmbPattern.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbPattern.Name = "cmbPattern";
            this.cmbPattern.Size = new System.Drawing.Size(208, 28);
            this.cmbPattern.TabIndex = 37;
            // 
            // optPattern
            // 
            this.optPattern.AutoSize = true;
            this.optPattern.Location = new System.Drawing.Point(16, 56);
            this.optPattern.Name = "optPattern";
            this.optPattern.Size = new System.Drawing.Size(231, 24);
            this.optPattern.TabIndex = 1;
            this.optPattern.TabStop = true;
            this.optPattern.Text = "Update Demands with Pattern:";
            this.optPattern.UseVisualStyleBackColor = true;
            this.optPattern.CheckedChanged += new System.EventHandler(this.optPattern_CheckedChanged);
            // 
            // optAllDemand
            // 
            this.optAllDemand.AutoSize = true;
            this.optAllDemand.Location = new System.Drawing.Point(16, 26);
            this.optAllDemand.Name = "optAllDemand";
            this.optAllDemand.Size = new System.Drawing.Size(168, 24);
            this.optAllDemand.TabIndex = 0;
            this.optAllDemand.TabStop = true;
            this.optAllDemand.Text = "Update All Demands";
            this.optAllDemand.UseVisualStyleBackColor = true;
            this.optAllDemand.CheckedChanged += new System.EventHandler(this.optAllDemand_CheckedChanged);
            // 
            // lblNewDemand
            // 
            this.lblNewDemand.AutoSize = true;
            this.lblNewDemand.Location = new System.Drawing.Point(338, 120);
            this.lblNewDemand.Name = "lblNewDemand";
            this.lblNewDemand.Size = new System.Drawing.Size(69, 20);
            this.lblNewDemand.TabIndex = 39;
            this.lblNewDemand.Text = "Demand:";
            // 
            // txtNewDemand
            // 
            this.txtNewDemand.Location = new System.Drawing.Point(480, 113);
            this.txtNewDemand.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtNewDemand.Name = "txtNewDemand";
            this.txtNewDemand.Size = new System.Drawing.Size(117, 27);
            this.txtNewDemand.TabIndex = 40;
            // 
            // lblNewPattern
            // 
            this.lblNewPattern.AutoSize = true;
            this.lblNewPattern.Location = new System.Drawing.Point(338, 169);
            this.lblNewPattern.Name = "lblNewPattern";
            this.lblNewPattern.Size = new System.Drawing.Size(58, 20);
            this.lblNewPattern.TabIndex = 41;
            this.lblNewPattern.Text = "Pattern:";
            // 
            // cmbNewPattern
            // 
            this.cmbNewPattern.FormattingEnabled = true;
            this.cmbNewPattern.Location = new System.Drawing.Point(480, 166);
            this.cmbNewPattern.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbNewPattern.Name = "cmbNewPattern";
            this.cmbNewPattern.Size = new System.Drawing.Size(117, 28);
            this.cmbNewPattern.TabIndex = 42;
            // 
            // txtNewCategory
            // 
            this.txtNewCategory.Location = new System.Drawing.Point(480, 217);
            this.txtNewCategory.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtNewCategory.Name = "txtNewCategory";
            this.txtNewCategory.Size = new System.Drawing.Size(117, 27);
            this.txtNewCategory.TabIndex = 44;
            // 
            // lblCategory
            // 
            this.lblCategory.AutoSize = true;
            this.lblCategory.Location = new System.Drawing.Point(338, 224);
            this.lblCategory.Name = "lblCategory";
            this.lblCategory.Size = new System.Drawing.Size(72, 20);
            this.lblCategory.TabIndex = 43;
            this.lblCategory.Text = "Category:";
            // 
            // frmCalculateDemand
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(612, 413);
            this.Controls.Add(this.cmbNewPattern);
            this.Controls.Add(this.txtNewCategory);
            this.Controls.Add(this.lblCategory);
            this.Controls.Add(this.lblNewPattern);
            this.Controls.Add(this.txtNewDemand);
            this.Controls.Add(this.lblNewDemand);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.txtValue);
            this.Controls.Add(this.cmbOperation);
            this.Controls.Add(this.lblValue);
            this.Controls.Add(this.lblOperation);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCalculateDemand";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Calculate Demand Field";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Label lblValue;
        private System.Windows.Forms.Label lblOperation;
        private System.Windows.Forms.ComboBox cmbOperation;
        private System.Windows.Forms.TextBox txtValue;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton optNew;
        private System.Windows.Forms.ComboBox cmbPattern;
        private System.Windows.Forms.RadioButton optPattern;
        private System.Windows.Forms.RadioButton optAllDemand;
        private System.Windows.Forms.Label lblNewDemand;
        private System.Windows.Forms.TextBox txtNewDemand;
        private System.Windows.Forms.Label lblNewPattern;
        private System.Windows.Forms.ComboBox cmbNewPattern;
        private System.Windows.Forms.ComboBox cmbRemovePattern;
        private System.Windows.Forms.RadioButton optRemove;
        private System.Windows.Forms.TextBox txtRemoveCategory;
        private System.Windows.Forms.RadioButton optRemoveCategory;
        private System.Windows.Forms.TextBox txtUpdateCategory;
        private System.Windows.Forms.RadioButton optUpdateCategory;
        private System.Windows.Forms.TextBox txtNewCategory;
        private System.Windows.Forms.Label lblCategory;
    }
}
