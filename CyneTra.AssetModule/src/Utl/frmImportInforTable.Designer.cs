namespace CyneTra.AssetModule.Utl
{
    partial class frmImportInforTable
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmImportInforTable));
            label2 = new System.Windows.Forms.Label();
            button1 = new System.Windows.Forms.Button();
            okButton = new System.Windows.Forms.Button();
            txtFile = new System.Windows.Forms.TextBox();
            chkDataStructure = new System.Windows.Forms.CheckBox();
            chkRecords = new System.Windows.Forms.CheckBox();
            btnBrowse = new System.Windows.Forms.Button();
            SuspendLayout();
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(15, 73);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(64, 20);
            label2.TabIndex = 36;
            label2.Text = "DBF file:";
            // 
            // button1
            // 
            button1.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            button1.Location = new System.Drawing.Point(456, 113);
            button1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            button1.Name = "button1";
            button1.Size = new System.Drawing.Size(100, 34);
            button1.TabIndex = 33;
            button1.Text = "&Cancel";
            // 
            // okButton
            // 
            okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            okButton.Location = new System.Drawing.Point(573, 113);
            okButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(100, 34);
            okButton.TabIndex = 32;
            okButton.Text = "Import";
            okButton.Click += okButton_Click;
            // 
            // txtFile
            // 
            txtFile.Location = new System.Drawing.Point(85, 68);
            txtFile.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            txtFile.Name = "txtFile";
            txtFile.Size = new System.Drawing.Size(546, 27);
            txtFile.TabIndex = 41;
            txtFile.TextChanged += txtFile_TextChanged;
            // 
            // chkDataStructure
            // 
            chkDataStructure.AutoSize = true;
            chkDataStructure.Location = new System.Drawing.Point(15, 7);
            chkDataStructure.Name = "chkDataStructure";
            chkDataStructure.Size = new System.Drawing.Size(221, 24);
            chkDataStructure.TabIndex = 42;
            chkDataStructure.Text = "Import fields (data structure)";
            chkDataStructure.UseVisualStyleBackColor = true;
            chkDataStructure.CheckedChanged += chkDataStructure_CheckedChanged;
            // 
            // chkRecords
            // 
            chkRecords.AutoSize = true;
            chkRecords.Location = new System.Drawing.Point(15, 37);
            chkRecords.Name = "chkRecords";
            chkRecords.Size = new System.Drawing.Size(129, 24);
            chkRecords.TabIndex = 43;
            chkRecords.Text = "Import records";
            chkRecords.UseVisualStyleBackColor = true;
            chkRecords.CheckedChanged += chkRecords_CheckedChanged;
            // 
            // btnBrowse
            // 
            btnBrowse.Image = (System.Drawing.Image)resources.GetObject("btnBrowse.Image");
            btnBrowse.Location = new System.Drawing.Point(637, 69);
            btnBrowse.Name = "btnBrowse";
            btnBrowse.Size = new System.Drawing.Size(37, 29);
            btnBrowse.TabIndex = 44;
            btnBrowse.UseVisualStyleBackColor = true;
            btnBrowse.Click += btnBrowse_Click;
            // 
            // frmImportInforTable
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(689, 166);
            Controls.Add(btnBrowse);
            Controls.Add(chkRecords);
            Controls.Add(chkDataStructure);
            Controls.Add(txtFile);
            Controls.Add(label2);
            Controls.Add(button1);
            Controls.Add(okButton);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmImportInforTable";
            Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Import Information Table from DBF Table";
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.TextBox txtFile;
        private System.Windows.Forms.CheckBox chkDataStructure;
        private System.Windows.Forms.CheckBox chkRecords;
        private System.Windows.Forms.Button btnBrowse;
    }
}
