#nullable disable
namespace CyneTra.AssetModule
{
    partial class frmGeoBreakHistory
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
            this.lblBreakLayer = new System.Windows.Forms.Label();
            this.cmbBreakLayer = new System.Windows.Forms.ComboBox();
            this.lblDistance = new System.Windows.Forms.Label();
            this.txtDistance = new DevExpress.XtraEditors.TextEdit();
            this.lblField = new System.Windows.Forms.Label();
            this.cmbField = new System.Windows.Forms.ComboBox();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnOK = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblBreakLayer
            // 
            this.lblBreakLayer.AutoSize = true;
            this.lblBreakLayer.Location = new System.Drawing.Point(15, 17);
            this.lblBreakLayer.Name = "lblBreakLayer";
            this.lblBreakLayer.TabIndex = 0;
            this.lblBreakLayer.Text = "Break records layer:";
            // 
            // cmbBreakLayer
            // 
            this.cmbBreakLayer.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbBreakLayer.Location = new System.Drawing.Point(200, 14);
            this.cmbBreakLayer.Name = "cmbBreakLayer";
            this.cmbBreakLayer.Size = new System.Drawing.Size(222, 28);
            this.cmbBreakLayer.TabIndex = 1;
            // 
            // lblDistance
            // 
            this.lblDistance.AutoSize = true;
            this.lblDistance.Location = new System.Drawing.Point(15, 53);
            this.lblDistance.Name = "lblDistance";
            this.lblDistance.TabIndex = 2;
            this.lblDistance.Text = "Search distance:";
            // 
            // txtDistance
            // 
            this.txtDistance.Location = new System.Drawing.Point(200, 50);
            this.txtDistance.Name = "txtDistance";
            this.txtDistance.Size = new System.Drawing.Size(222, 26);
            this.txtDistance.TabIndex = 3;
            // 
            // lblField
            // 
            this.lblField.AutoSize = true;
            this.lblField.Location = new System.Drawing.Point(15, 89);
            this.lblField.Name = "lblField";
            this.lblField.TabIndex = 4;
            this.lblField.Text = "Pipe break count field:";
            // 
            // cmbField
            // 
            this.cmbField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbField.Location = new System.Drawing.Point(200, 86);
            this.cmbField.Name = "cmbField";
            this.cmbField.Size = new System.Drawing.Size(222, 28);
            this.cmbField.TabIndex = 5;
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(15, 128);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(100, 34);
            this.btnCancel.TabIndex = 7;
            this.btnCancel.Text = "&Cancel";
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(322, 128);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(100, 34);
            this.btnOK.TabIndex = 6;
            this.btnOK.Text = "&OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // frmGeoBreakHistory
            // 
            this.AcceptButton = this.btnOK;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(440, 176);
            this.Controls.Add(this.lblBreakLayer);
            this.Controls.Add(this.cmbBreakLayer);
            this.Controls.Add(this.lblDistance);
            this.Controls.Add(this.txtDistance);
            this.Controls.Add(this.lblField);
            this.Controls.Add(this.cmbField);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmGeoBreakHistory";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Break History Data";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblBreakLayer;
        private System.Windows.Forms.ComboBox cmbBreakLayer;
        private System.Windows.Forms.Label lblDistance;
        private DevExpress.XtraEditors.TextEdit txtDistance;
        private System.Windows.Forms.Label lblField;
        private System.Windows.Forms.ComboBox cmbField;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnOK;
    }
}
