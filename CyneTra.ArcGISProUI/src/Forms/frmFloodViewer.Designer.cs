namespace CyneTra.ArcGISProUI.AquaViewHost
{
    partial class frmFloodViewer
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
            this.panelMap = new System.Windows.Forms.Panel();
            this.trackTime = new System.Windows.Forms.TrackBar();
            this.chkMaxDepth = new System.Windows.Forms.CheckBox();
            this.lblStatus = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.trackTime)).BeginInit();
            this.SuspendLayout();
            // 
            // panelMap
            // 
            this.panelMap.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.panelMap.BackColor = System.Drawing.Color.White;
            this.panelMap.BorderStyle = System.Windows.Forms.BorderStyle.FixedSingle;
            this.panelMap.Location = new System.Drawing.Point(12, 12);
            this.panelMap.Name = "panelMap";
            this.panelMap.Size = new System.Drawing.Size(760, 470);
            this.panelMap.TabIndex = 0;
            // 
            // trackTime
            // 
            this.trackTime.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.trackTime.Location = new System.Drawing.Point(12, 490);
            this.trackTime.Name = "trackTime";
            this.trackTime.Size = new System.Drawing.Size(640, 45);
            this.trackTime.TabIndex = 1;
            this.trackTime.Scroll += new System.EventHandler(this.trackTime_Scroll);
            // 
            // chkMaxDepth
            // 
            this.chkMaxDepth.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.chkMaxDepth.AutoSize = true;
            this.chkMaxDepth.Location = new System.Drawing.Point(665, 495);
            this.chkMaxDepth.Name = "chkMaxDepth";
            this.chkMaxDepth.TabIndex = 2;
            this.chkMaxDepth.Text = "Max. depth";
            this.chkMaxDepth.CheckedChanged += new System.EventHandler(this.chkMaxDepth_CheckedChanged);
            // 
            // lblStatus
            // 
            this.lblStatus.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.lblStatus.Location = new System.Drawing.Point(12, 538);
            this.lblStatus.Name = "lblStatus";
            this.lblStatus.Size = new System.Drawing.Size(760, 18);
            this.lblStatus.TabIndex = 3;
            // 
            // frmFloodViewer
            // 
            this.ClientSize = new System.Drawing.Size(784, 561);
            this.Controls.Add(this.panelMap);
            this.Controls.Add(this.trackTime);
            this.Controls.Add(this.chkMaxDepth);
            this.Controls.Add(this.lblStatus);
            this.Name = "frmFloodViewer";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Flood Viewer";
            ((System.ComponentModel.ISupportInitialize)(this.trackTime)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Panel panelMap;
        private System.Windows.Forms.TrackBar trackTime;
        private System.Windows.Forms.CheckBox chkMaxDepth;
        private System.Windows.Forms.Label lblStatus;
    }
}
