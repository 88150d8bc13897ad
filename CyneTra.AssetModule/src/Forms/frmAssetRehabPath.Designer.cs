#nullable disable
namespace CyneTra.AssetModule
{
    partial class frmAssetRehabPath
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
            this.lstPath = new System.Windows.Forms.ListView();
            this.colStep = new System.Windows.Forms.ColumnHeader();
            this.colID = new System.Windows.Forms.ColumnHeader();
            this.colDescription = new System.Windows.Forms.ColumnHeader();
            this.colDecision = new System.Windows.Forms.ColumnHeader();
            this.btnClose = new DevExpress.XtraEditors.SimpleButton();
            this.SuspendLayout();
            // 
            // lstPath
            // 
            this.lstPath.Columns.AddRange(new System.Windows.Forms.ColumnHeader[] {
            this.colStep,
            this.colID,
            this.colDescription,
            this.colDecision});
            this.lstPath.FullRowSelect = true;
            this.lstPath.Location = new System.Drawing.Point(12, 12);
            this.lstPath.Name = "lstPath";
            this.lstPath.Size = new System.Drawing.Size(676, 300);
            this.lstPath.TabIndex = 0;
            this.lstPath.UseCompatibleStateImageBehavior = false;
            this.lstPath.View = System.Windows.Forms.View.Details;
            // 
            // colStep
            // 
            this.colStep.Text = "Step";
            this.colStep.Width = 50;
            // 
            // colID
            // 
            this.colID.Text = "Process";
            this.colID.Width = 110;
            // 
            // colDescription
            // 
            this.colDescription.Text = "Description";
            this.colDescription.Width = 220;
            // 
            // colDecision
            // 
            this.colDecision.Text = "Condition / Action";
            this.colDecision.Width = 280;
            // 
            // btnClose
            // 
            this.btnClose.Location = new System.Drawing.Point(588, 322);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(100, 30);
            this.btnClose.TabIndex = 1;
            this.btnClose.Text = "&Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // frmAssetRehabPath
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 16F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(700, 364);
            this.Controls.Add(this.lstPath);
            this.Controls.Add(this.btnClose);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmAssetRehabPath";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Decision Path";
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.ListView lstPath;
        private System.Windows.Forms.ColumnHeader colStep;
        private System.Windows.Forms.ColumnHeader colID;
        private System.Windows.Forms.ColumnHeader colDescription;
        private System.Windows.Forms.ColumnHeader colDecision;
        private DevExpress.XtraEditors.SimpleButton btnClose;
    }
}
