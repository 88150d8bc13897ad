namespace CyneTra.AssetModule
{
    partial class frmScenarioSummary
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmScenarioSummary));
            this.xtraTabControl1 = new DevExpress.XtraTab.XtraTabControl();
            this.tabPageStatistics = new DevExpress.XtraTab.XtraTabPage();
            this.txtSummary = new System.Windows.Forms.RichTextBox();
            this.tabPageSystemFlow = new DevExpress.XtraTab.XtraTabPage();
            this.chart = new DevExpress.XtraCharts.ChartControl();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.lblParameter = new System.Windows.Forms.ToolStripLabel();
            this.cmbParameter = new System.Windows.Forms.ToolStripComboBox();
            this.btnReport = new System.Windows.Forms.ToolStripButton();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.tabPageSystemCondition = new DevExpress.XtraTab.XtraTabPage();
            this.txtSystemCondition = new System.Windows.Forms.RichTextBox();
            this.tabPageContinuity = new DevExpress.XtraTab.XtraTabPage();
            this.txtContinuity = new System.Windows.Forms.RichTextBox();
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabControl1)).BeginInit();
            this.xtraTabControl1.SuspendLayout();
            this.tabPageStatistics.SuspendLayout();
            this.tabPageSystemFlow.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.tabPageSystemCondition.SuspendLayout();
            this.tabPageContinuity.SuspendLayout();
            this.SuspendLayout();
            // 
            // xtraTabControl1
            // 
            this.xtraTabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.xtraTabControl1.Location = new System.Drawing.Point(12, 14);
            this.xtraTabControl1.Name = "xtraTabControl1";
            this.xtraTabControl1.SelectedTabPage = this.tabPageStatistics;
            this.xtraTabControl1.Size = new System.Drawing.Size(773, 442);
            this.xtraTabControl1.TabIndex = 43;
            this.xtraTabControl1.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabPageStatistics,
            this.tabPageSystemFlow,
            this.tabPageSystemCondition,
            this.tabPageContinuity});
            // 
            // tabPageStatistics
            // 
            this.tabPageStatistics.Controls.Add(this.txtSummary);
            this.tabPageStatistics.Name = "tabPageStatistics";
            this.tabPageStatistics.Padding = new System.Windows.Forms.Padding(10);
            this.tabPageStatistics.Size = new System.Drawing.Size(771, 412);
            this.tabPageStatistics.Text = "Statistics";
            // 
            // txtSummary
            // 
            this.txtSummary.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtSummary.Location = new System.Drawing.Point(10, 10);
            this.txtSummary.Name = "txtSummary";
            this.txtSummary.Size = new System.Drawing.Size(751, 392);
            this.txtSummary.TabIndex = 3;
            this.txtSummary.Text = "";
            // 
            // tabPageSystemFlow
            // 
            this.tabPageSystemFlow.Controls.Add(this.chart);
            this.tabPageSystemFlow.Controls.Add(this.toolStrip1);
            this.tabPageSystemFlow.Name = "tabPageSystemFlow";
            this.tabPageSystemFlow.Size = new System.Drawing.Size(771, 412);
            this.tabPageSystemFlow.Text = "System Graphs";
            // 
            // chart
            // 
            this.chart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chart.Legend.Name = "Default Legend";
            this.chart.Location = new System.Drawing.Point(0, 28);
            this.chart.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.chart.Name = "chart";
            this.chart.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
            this.chart.Size = new System.Drawing.Size(771, 384);
            this.chart.TabIndex = 32;
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.lblParameter,
            this.cmbParameter,
            this.btnReport,
            this.btnOptions});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(771, 28);
            this.toolStrip1.TabIndex = 33;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // lblParameter
            // 
            this.lblParameter.Name = "lblParameter";
            this.lblParameter.Size = new System.Drawing.Size(79, 25);
            this.lblParameter.Text = "Parameter:";
            // 
            // cmbParameter
            // 
            this.cmbParameter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbParameter.Name = "cmbParameter";
            this.cmbParameter.Size = new System.Drawing.Size(180, 28);
            this.cmbParameter.SelectedIndexChanged += new System.EventHandler(this.cmbParameter_SelectedIndexChanged);
            // 
            // btnReport
            // 
            this.btnReport.Image = ((System.Drawing.Image)(resources.GetObject("btnReport.Image")));
            this.btnReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnReport.Name = "btnReport";
            this.btnReport.Size = new System.Drawing.Size(78, 25);
            this.btnReport.Text = "Report";
            this.btnReport.Click += new System.EventHandler(this.btnReport_Click);
            // 
            // btnOptions
            // 
            this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
            this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(85, 25);
            this.btnOptions.Text = "Options";
            this.btnOptions.Visible = false;
            // 
            // tabPageSystemCondition
            // 
            this.tabPageSystemCondition.Controls.Add(this.txtSystemCondition);
            this.tabPageSystemCondition.Name = "tabPageSystemCondition";
            this.tabPageSystemCondition.Padding = new System.Windows.Forms.Padding(10);
            this.tabPageSystemCondition.Size = new System.Drawing.Size(771, 412);
            this.tabPageSystemCondition.Text = "System Condition";
            // 
            // txtSystemCondition
            // 
            this.txtSystemCondition.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtSystemCondition.Location = new System.Drawing.Point(10, 10);
            this.txtSystemCondition.Name = "txtSystemCondition";
            this.txtSystemCondition.ReadOnly = true;
            this.txtSystemCondition.Size = new System.Drawing.Size(751, 392);
            this.txtSystemCondition.TabIndex = 5;
            this.txtSystemCondition.Text = "";
            // 
            // tabPageContinuity
            // 
            this.tabPageContinuity.Controls.Add(this.txtContinuity);
            this.tabPageContinuity.Name = "tabPageContinuity";
            this.tabPageContinuity.Padding = new System.Windows.Forms.Padding(10);
            this.tabPageContinuity.Size = new System.Drawing.Size(771, 412);
            this.tabPageContinuity.Text = "Continuity Error";
            // 
            // txtContinuity
            // 
            this.txtContinuity.Dock = System.Windows.Forms.DockStyle.Fill;
            this.txtContinuity.Location = new System.Drawing.Point(10, 10);
            this.txtContinuity.Name = "txtContinuity";
            this.txtContinuity.ReadOnly = true;
            this.txtContinuity.Size = new System.Drawing.Size(751, 392);
            this.txtContinuity.TabIndex = 4;
            this.txtContinuity.Text = "";
            // 
            // frmScenarioSummary
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(797, 470);
            this.Controls.Add(this.xtraTabControl1);
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmScenarioSummary";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "System Summary";
            ((System.ComponentModel.ISupportInitialize)(this.xtraTabControl1)).EndInit();
            this.xtraTabControl1.ResumeLayout(false);
            this.tabPageStatistics.ResumeLayout(false);
            this.tabPageSystemFlow.ResumeLayout(false);
            this.tabPageSystemFlow.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tabPageSystemCondition.ResumeLayout(false);
            this.tabPageContinuity.ResumeLayout(false);
            this.ResumeLayout(false);

        }

        #endregion

        private DevExpress.XtraTab.XtraTabControl xtraTabControl1;
        private DevExpress.XtraTab.XtraTabPage tabPageStatistics;
        private System.Windows.Forms.RichTextBox txtSummary;
        private DevExpress.XtraTab.XtraTabPage tabPageContinuity;
        private System.Windows.Forms.RichTextBox txtContinuity;
        private DevExpress.XtraTab.XtraTabPage tabPageSystemFlow;
        private DevExpress.XtraCharts.ChartControl chart;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnReport;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.ToolStripLabel lblParameter;
        private System.Windows.Forms.ToolStripComboBox cmbParameter;
        private DevExpress.XtraTab.XtraTabPage tabPageSystemCondition;
        private System.Windows.Forms.RichTextBox txtSystemCondition;
    }
}
