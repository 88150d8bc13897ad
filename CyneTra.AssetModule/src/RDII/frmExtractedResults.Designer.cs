namespace CyneTra.AssetModule.RDII
{
    partial class frmExtractedResults
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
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
        /// Required method for Designer support
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmExtractedResults));
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageEvent = new System.Windows.Forms.TabPage();
            this.chartEvent = new DevExpress.XtraCharts.ChartControl();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnEventReport = new System.Windows.Forms.ToolStripButton();
            this.tabPageDWF = new System.Windows.Forms.TabPage();
            this.chartDWF = new DevExpress.XtraCharts.ChartControl();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.btnDWFReport = new System.Windows.Forms.ToolStripButton();
            this.tabControl1.SuspendLayout();
            this.tabPageEvent.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chartEvent)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.tabPageDWF.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chartDWF)).BeginInit();
            this.toolStrip2.SuspendLayout();
            this.SuspendLayout();
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageEvent);
            this.tabControl1.Controls.Add(this.tabPageDWF);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(12, 5);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(701, 401);
            this.tabControl1.TabIndex = 0;
            // 
            // tabPageEvent
            // 
            this.tabPageEvent.Controls.Add(this.chartEvent);
            this.tabPageEvent.Controls.Add(this.toolStrip1);
            this.tabPageEvent.Location = new System.Drawing.Point(4, 29);
            this.tabPageEvent.Name = "tabPageEvent";
            this.tabPageEvent.Padding = new System.Windows.Forms.Padding(10, 5, 10, 10);
            this.tabPageEvent.Size = new System.Drawing.Size(693, 368);
            this.tabPageEvent.TabIndex = 0;
            this.tabPageEvent.Text = "Rainfall Events";
            this.tabPageEvent.UseVisualStyleBackColor = true;
            // 
            // chartEvent
            // 
            this.chartEvent.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chartEvent.Location = new System.Drawing.Point(10, 32);
            this.chartEvent.Name = "chartEvent";
            this.chartEvent.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
            this.chartEvent.Size = new System.Drawing.Size(673, 326);
            this.chartEvent.TabIndex = 0;
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnEventReport});
            this.toolStrip1.Location = new System.Drawing.Point(10, 5);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(673, 27);
            this.toolStrip1.TabIndex = 1;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnEventReport
            // 
            this.btnEventReport.Image = ((System.Drawing.Image)(resources.GetObject("btnEventReport.Image")));
            this.btnEventReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnEventReport.Name = "btnEventReport";
            this.btnEventReport.Size = new System.Drawing.Size(78, 24);
            this.btnEventReport.Text = "Report";
            this.btnEventReport.Click += new System.EventHandler(this.btnEventReport_Click);
            // 
            // tabPageDWF
            // 
            this.tabPageDWF.Controls.Add(this.chartDWF);
            this.tabPageDWF.Controls.Add(this.toolStrip2);
            this.tabPageDWF.Location = new System.Drawing.Point(4, 29);
            this.tabPageDWF.Name = "tabPageDWF";
            this.tabPageDWF.Padding = new System.Windows.Forms.Padding(10, 5, 10, 10);
            this.tabPageDWF.Size = new System.Drawing.Size(693, 368);
            this.tabPageDWF.TabIndex = 1;
            this.tabPageDWF.Text = "DWF Patterns";
            this.tabPageDWF.UseVisualStyleBackColor = true;
            // 
            // chartDWF
            // 
            this.chartDWF.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chartDWF.Location = new System.Drawing.Point(10, 32);
            this.chartDWF.Name = "chartDWF";
            this.chartDWF.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
            this.chartDWF.Size = new System.Drawing.Size(673, 326);
            this.chartDWF.TabIndex = 3;
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnDWFReport});
            this.toolStrip2.Location = new System.Drawing.Point(10, 5);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(673, 27);
            this.toolStrip2.TabIndex = 2;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnDWFReport
            // 
            this.btnDWFReport.Image = ((System.Drawing.Image)(resources.GetObject("btnDWFReport.Image")));
            this.btnDWFReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDWFReport.Name = "btnDWFReport";
            this.btnDWFReport.Size = new System.Drawing.Size(78, 24);
            this.btnDWFReport.Text = "Report";
            this.btnDWFReport.Click += new System.EventHandler(this.btnDWFReport_Click);
            // 
            // frmExtractedResults
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(725, 420);
            this.Controls.Add(this.tabControl1);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "frmExtractedResults";
            this.Padding = new System.Windows.Forms.Padding(12, 5, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Extracted Results";
            this.tabControl1.ResumeLayout(false);
            this.tabPageEvent.ResumeLayout(false);
            this.tabPageEvent.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chartEvent)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tabPageDWF.ResumeLayout(false);
            this.tabPageDWF.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chartDWF)).EndInit();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPageEvent;
        private System.Windows.Forms.TabPage tabPageDWF;
        private DevExpress.XtraCharts.ChartControl chartEvent;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnEventReport;
        private DevExpress.XtraCharts.ChartControl chartDWF;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton btnDWFReport;
    }
}
