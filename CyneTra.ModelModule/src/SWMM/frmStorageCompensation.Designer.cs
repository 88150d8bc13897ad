namespace CyneTra.ModelModule.SWMM
{
    partial class frmStorageCompensation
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
            if (disposing && (components != null))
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
            chkOverwrite = new System.Windows.Forms.CheckBox();
            btnCalculate = new System.Windows.Forms.Button();
            lblSelection = new System.Windows.Forms.Label();
            propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            SuspendLayout();
            // 
            // chkOverwrite
            // 
            chkOverwrite.AutoSize = true;
            chkOverwrite.Location = new System.Drawing.Point(15, 505);
            chkOverwrite.Name = "chkOverwrite";
            chkOverwrite.Size = new System.Drawing.Size(357, 24);
            chkOverwrite.TabIndex = 0;
            chkOverwrite.Text = "Overwrite existing compensated storage volumes";
            chkOverwrite.UseVisualStyleBackColor = true;
            // 
            // btnCalculate
            // 
            btnCalculate.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnCalculate.Location = new System.Drawing.Point(320, 538);
            btnCalculate.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            btnCalculate.Name = "btnCalculate";
            btnCalculate.Size = new System.Drawing.Size(126, 34);
            btnCalculate.TabIndex = 34;
            btnCalculate.Text = "Calculate";
            btnCalculate.Click += btnCalculate_Click;
            // 
            // lblSelection
            // 
            lblSelection.AutoSize = true;
            lblSelection.Location = new System.Drawing.Point(15, 545);
            lblSelection.Name = "lblSelection";
            lblSelection.Size = new System.Drawing.Size(50, 20);
            lblSelection.TabIndex = 35;
            lblSelection.Text = "label1";
            // 
            // propertyGrid1
            // 
            propertyGrid1.Location = new System.Drawing.Point(15, 8);
            propertyGrid1.Name = "propertyGrid1";
            propertyGrid1.Size = new System.Drawing.Size(431, 491);
            propertyGrid1.TabIndex = 36;
            // 
            // frmStorageCompensation
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(462, 591);
            Controls.Add(propertyGrid1);
            Controls.Add(lblSelection);
            Controls.Add(chkOverwrite);
            Controls.Add(btnCalculate);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            KeyPreview = true;
            Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmStorageCompensation";
            Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Service Lateral Storage Compensation";
            KeyDown += frmPopulateConnectivity_KeyDown;
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Button btnCalculate;
        private System.Windows.Forms.CheckBox chkOverwrite;
        private System.Windows.Forms.Label lblSelection;
        private System.Windows.Forms.PropertyGrid propertyGrid1;
    }
}
