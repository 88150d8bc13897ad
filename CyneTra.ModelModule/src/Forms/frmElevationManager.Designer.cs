namespace CyneTra.ModelModule
{
    partial class frmElevationManager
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
            this.lblElevationData = new System.Windows.Forms.Label();
            this.cmbElevationData = new System.Windows.Forms.ComboBox();
            this.lblNodeTypes = new System.Windows.Forms.Label();
            this.lstNodeTypes = new System.Windows.Forms.CheckedListBox();
            this.chkOverwrite = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblElevationData
            // 
            this.lblElevationData.AutoSize = true;
            this.lblElevationData.Location = new System.Drawing.Point(12, 15);
            this.lblElevationData.Name = "lblElevationData";
            this.lblElevationData.Text = "Elevation data:";
            // 
            // cmbElevationData
            // 
            this.cmbElevationData.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbElevationData.Location = new System.Drawing.Point(110, 12);
            this.cmbElevationData.Name = "cmbElevationData";
            this.cmbElevationData.Size = new System.Drawing.Size(230, 21);
            this.cmbElevationData.TabIndex = 0;
            // 
            // lblNodeTypes
            // 
            this.lblNodeTypes.AutoSize = true;
            this.lblNodeTypes.Location = new System.Drawing.Point(12, 45);
            this.lblNodeTypes.Name = "lblNodeTypes";
            this.lblNodeTypes.Text = "Assign to:";
            // 
            // lstNodeTypes
            // 
            this.lstNodeTypes.CheckOnClick = true;
            this.lstNodeTypes.Location = new System.Drawing.Point(110, 45);
            this.lstNodeTypes.Name = "lstNodeTypes";
            this.lstNodeTypes.Size = new System.Drawing.Size(230, 64);
            this.lstNodeTypes.TabIndex = 1;
            // 
            // chkOverwrite
            // 
            this.chkOverwrite.AutoSize = true;
            this.chkOverwrite.Location = new System.Drawing.Point(110, 118);
            this.chkOverwrite.Name = "chkOverwrite";
            this.chkOverwrite.TabIndex = 2;
            this.chkOverwrite.Text = "Overwrite existing values";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(184, 148);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(265, 148);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // frmElevationManager
            // 
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(354, 183);
            this.Controls.Add(this.lblElevationData);
            this.Controls.Add(this.cmbElevationData);
            this.Controls.Add(this.lblNodeTypes);
            this.Controls.Add(this.lstNodeTypes);
            this.Controls.Add(this.chkOverwrite);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmElevationManager";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Elevation Manager";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblElevationData;
        private System.Windows.Forms.ComboBox cmbElevationData;
        private System.Windows.Forms.Label lblNodeTypes;
        private System.Windows.Forms.CheckedListBox lstNodeTypes;
        private System.Windows.Forms.CheckBox chkOverwrite;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
