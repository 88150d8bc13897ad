#nullable disable
namespace CyneTra.AssetModule
{
    partial class frmInspectionImportITPipes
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
            this.lblAPIKey = new System.Windows.Forms.Label();
            this.txtAPIKey = new DevExpress.XtraEditors.TextEdit();
            this.btnConnect = new System.Windows.Forms.Button();
            this.lblProject = new System.Windows.Forms.Label();
            this.cmbProject = new DevExpress.XtraEditors.ComboBoxEdit();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblAPIKey
            // 
            this.lblAPIKey.AutoSize = true;
            this.lblAPIKey.Location = new System.Drawing.Point(15, 17);
            this.lblAPIKey.Name = "lblAPIKey";
            this.lblAPIKey.TabIndex = 0;
            this.lblAPIKey.Text = "API key:";
            // 
            // txtAPIKey
            // 
            this.txtAPIKey.Location = new System.Drawing.Point(100, 14);
            this.txtAPIKey.Name = "txtAPIKey";
            this.txtAPIKey.Properties.PasswordChar = '*';
            this.txtAPIKey.Size = new System.Drawing.Size(222, 26);
            this.txtAPIKey.TabIndex = 1;
            // 
            // btnConnect
            // 
            this.btnConnect.Location = new System.Drawing.Point(332, 10);
            this.btnConnect.Name = "btnConnect";
            this.btnConnect.Size = new System.Drawing.Size(90, 34);
            this.btnConnect.TabIndex = 2;
            this.btnConnect.Text = "Co&nnect";
            this.btnConnect.Click += new System.EventHandler(this.btnConnect_Click);
            // 
            // lblProject
            // 
            this.lblProject.AutoSize = true;
            this.lblProject.Location = new System.Drawing.Point(15, 57);
            this.lblProject.Name = "lblProject";
            this.lblProject.TabIndex = 3;
            this.lblProject.Text = "Project:";
            // 
            // cmbProject
            // 
            this.cmbProject.Location = new System.Drawing.Point(100, 54);
            this.cmbProject.Name = "cmbProject";
            this.cmbProject.Properties.TextEditStyle = DevExpress.XtraEditors.Controls.TextEditStyles.DisableTextEditor;
            this.cmbProject.Size = new System.Drawing.Size(322, 26);
            this.cmbProject.TabIndex = 4;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(15, 100);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 34);
            this.btnCancel.TabIndex = 6;
            this.btnCancel.Text = "&Cancel";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(322, 100);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(100, 34);
            this.btnOK.TabIndex = 5;
            this.btnOK.Text = "&Import";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // frmInspectionImportITPipes
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(440, 148);
            this.Controls.Add(this.lblAPIKey);
            this.Controls.Add(this.txtAPIKey);
            this.Controls.Add(this.btnConnect);
            this.Controls.Add(this.lblProject);
            this.Controls.Add(this.cmbProject);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmInspectionImportITPipes";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Import ITpipes Inspections";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblAPIKey;
        private DevExpress.XtraEditors.TextEdit txtAPIKey;
        private System.Windows.Forms.Button btnConnect;
        private System.Windows.Forms.Label lblProject;
        private DevExpress.XtraEditors.ComboBoxEdit cmbProject;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
    }
}
