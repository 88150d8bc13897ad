namespace CyneTra.ModelModule
{
    partial class frmReportOptions
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null)) components.Dispose();
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.lblPrecision = new System.Windows.Forms.Label();
            this.numPrecision = new System.Windows.Forms.NumericUpDown();
            this.chkDisplayUnit = new System.Windows.Forms.CheckBox();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numPrecision)).BeginInit();
            this.SuspendLayout();
            this.lblPrecision.AutoSize = true;
            this.lblPrecision.Location = new System.Drawing.Point(12, 15);
            this.lblPrecision.Name = "lblPrecision";
            this.lblPrecision.Text = "Decimal places:";
            this.numPrecision.Location = new System.Drawing.Point(120, 12);
            this.numPrecision.Maximum = new decimal(new int[] { 8, 0, 0, 0 });
            this.numPrecision.Name = "numPrecision";
            this.numPrecision.Size = new System.Drawing.Size(60, 20);
            this.chkDisplayUnit.AutoSize = true;
            this.chkDisplayUnit.Location = new System.Drawing.Point(15, 42);
            this.chkDisplayUnit.Name = "chkDisplayUnit";
            this.chkDisplayUnit.Text = "Display units";
            this.btnOK.Location = new System.Drawing.Point(60, 72);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 23);
            this.btnOK.Text = "OK";
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(141, 72);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 23);
            this.btnCancel.Text = "Cancel";
            this.AcceptButton = this.btnOK;
            this.CancelButton = this.btnCancel;
            this.ClientSize = new System.Drawing.Size(230, 106);
            this.Controls.Add(this.lblPrecision);
            this.Controls.Add(this.numPrecision);
            this.Controls.Add(this.chkDisplayUnit);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.btnCancel);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmReportOptions";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Report Options";
            ((System.ComponentModel.ISupportInitialize)(this.numPrecision)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label lblPrecision;
        private System.Windows.Forms.NumericUpDown numPrecision;
        private System.Windows.Forms.CheckBox chkDisplayUnit;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
    }
}
