namespace CyneTra.ModelModule
{
    partial class frmSystemCurve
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
            this.lblPump = new System.Windows.Forms.Label();
            this.cmbTargetPumpID = new System.Windows.Forms.ComboBox();
            this.lblMaxFlow = new System.Windows.Forms.Label();
            this.txtMaxFlow = new System.Windows.Forms.TextBox();
            this.lblIntervals = new System.Windows.Forms.Label();
            this.txtIntervals = new System.Windows.Forms.TextBox();
            this.btnRun = new System.Windows.Forms.Button();
            this.chartResults = new DevExpress.XtraCharts.ChartControl();
            this.btnClose = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.chartResults)).BeginInit();
            this.SuspendLayout();
            // 
            // lblPump
            // 
            this.lblPump.AutoSize = true;
            this.lblPump.Location = new System.Drawing.Point(12, 15);
            this.lblPump.Name = "lblPump";
            this.lblPump.Text = "Target pump:";
            // 
            // cmbTargetPumpID
            // 
            this.cmbTargetPumpID.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbTargetPumpID.Location = new System.Drawing.Point(95, 12);
            this.cmbTargetPumpID.Name = "cmbTargetPumpID";
            this.cmbTargetPumpID.Size = new System.Drawing.Size(140, 21);
            this.cmbTargetPumpID.TabIndex = 0;
            this.cmbTargetPumpID.SelectedIndexChanged += new System.EventHandler(this.cmbTargetPumpID_SelectedIndexChanged);
            // 
            // lblMaxFlow
            // 
            this.lblMaxFlow.AutoSize = true;
            this.lblMaxFlow.Location = new System.Drawing.Point(250, 15);
            this.lblMaxFlow.Name = "lblMaxFlow";
            this.lblMaxFlow.Text = "Max. flow:";
            // 
            // txtMaxFlow
            // 
            this.txtMaxFlow.Location = new System.Drawing.Point(315, 12);
            this.txtMaxFlow.Name = "txtMaxFlow";
            this.txtMaxFlow.Size = new System.Drawing.Size(70, 20);
            this.txtMaxFlow.TabIndex = 1;
            // 
            // lblIntervals
            // 
            this.lblIntervals.AutoSize = true;
            this.lblIntervals.Location = new System.Drawing.Point(395, 15);
            this.lblIntervals.Name = "lblIntervals";
            this.lblIntervals.Text = "Intervals:";
            // 
            // txtIntervals
            // 
            this.txtIntervals.Location = new System.Drawing.Point(455, 12);
            this.txtIntervals.Name = "txtIntervals";
            this.txtIntervals.Size = new System.Drawing.Size(45, 20);
            this.txtIntervals.TabIndex = 2;
            // 
            // btnRun
            // 
            this.btnRun.Location = new System.Drawing.Point(515, 10);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(75, 23);
            this.btnRun.TabIndex = 3;
            this.btnRun.Text = "Run";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // chartResults
            // 
            this.chartResults.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) | System.Windows.Forms.AnchorStyles.Left) | System.Windows.Forms.AnchorStyles.Right)));
            this.chartResults.Diagram = new DevExpress.XtraCharts.XYDiagram();
            this.chartResults.Location = new System.Drawing.Point(12, 42);
            this.chartResults.Name = "chartResults";
            this.chartResults.Size = new System.Drawing.Size(578, 330);
            this.chartResults.TabIndex = 4;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.Location = new System.Drawing.Point(515, 380);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(75, 23);
            this.btnClose.TabIndex = 5;
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // frmSystemCurve
            // 
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(602, 415);
            this.Controls.Add(this.lblPump);
            this.Controls.Add(this.cmbTargetPumpID);
            this.Controls.Add(this.lblMaxFlow);
            this.Controls.Add(this.txtMaxFlow);
            this.Controls.Add(this.lblIntervals);
            this.Controls.Add(this.txtIntervals);
            this.Controls.Add(this.btnRun);
            this.Controls.Add(this.chartResults);
            this.Controls.Add(this.btnClose);
            this.MinimizeBox = false;
            this.Name = "frmSystemCurve";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "System Head Curve";
            ((System.ComponentModel.ISupportInitialize)(this.chartResults)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label lblPump;
        private System.Windows.Forms.ComboBox cmbTargetPumpID;
        private System.Windows.Forms.Label lblMaxFlow;
        private System.Windows.Forms.TextBox txtMaxFlow;
        private System.Windows.Forms.Label lblIntervals;
        private System.Windows.Forms.TextBox txtIntervals;
        private System.Windows.Forms.Button btnRun;
        private DevExpress.XtraCharts.ChartControl chartResults;
        private System.Windows.Forms.Button btnClose;
    }
}
