namespace CyneTra.AssetModule.Report
{
    partial class frmGenericGraph
    {
        private System.ComponentModel.IContainer? components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmGenericGraph));
            chart = new DevExpress.XtraCharts.ChartControl();
            ((System.ComponentModel.ISupportInitialize)chart).BeginInit();
            SuspendLayout();
            // 
            // chart
            // 
            chart.Dock = System.Windows.Forms.DockStyle.Fill;
            chart.Location = new System.Drawing.Point(10, 10);
            chart.Name = "chart";
            chart.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
            chart.Size = new System.Drawing.Size(662, 402);
            chart.TabIndex = 0;
            // 
            // frmGenericGraph
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(682, 422);
            Controls.Add(chart);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Name = "frmGenericGraph";
            Padding = new System.Windows.Forms.Padding(10);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Graph";
            ((System.ComponentModel.ISupportInitialize)chart).EndInit();
            ResumeLayout(false);
        }

        private DevExpress.XtraCharts.ChartControl chart;
    }
}
