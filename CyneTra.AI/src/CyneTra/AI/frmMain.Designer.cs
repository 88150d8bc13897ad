namespace CyneTra.AI
{
    partial class frmMain
    {
        private System.Windows.Forms.Label lblModel;
        private System.Windows.Forms.ProgressBar progressBar;
        private System.Windows.Forms.TextBox txtLog;

        private void InitializeComponent()
        {
            this.lblModel = new System.Windows.Forms.Label();
            this.progressBar = new System.Windows.Forms.ProgressBar();
            this.txtLog = new System.Windows.Forms.TextBox();
            this.SuspendLayout();
            // lblModel
            this.lblModel.Dock = System.Windows.Forms.DockStyle.Top;
            this.lblModel.Height = 24;
            this.lblModel.Name = "lblModel";
            // progressBar
            this.progressBar.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.progressBar.Name = "progressBar";
            // txtLog
            this.txtLog.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtLog.Multiline = true;
            this.txtLog.ReadOnly = true;
            this.txtLog.WordWrap = false;
            this.txtLog.ScrollBars = System.Windows.Forms.ScrollBars.Both;
            this.txtLog.Font = new System.Drawing.Font("Courier New", 9F);
            this.txtLog.Name = "txtLog";
            // frmMain
            this.ClientSize = new System.Drawing.Size(800, 500);
            this.Controls.Add(this.txtLog);
            this.Controls.Add(this.progressBar);
            this.Controls.Add(this.lblModel);
            this.Name = "frmMain";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
