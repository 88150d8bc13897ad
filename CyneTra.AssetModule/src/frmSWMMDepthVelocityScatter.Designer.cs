namespace CyneTra.AssetModule
{
    partial class frmSWMMDepthVelocityScatter
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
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
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSWMMScatter));
            this.panel1 = new System.Windows.Forms.Panel();
            this.lstAssets = new System.Windows.Forms.ListBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.panel3 = new System.Windows.Forms.Panel();
            this.txtFroude = new System.Windows.Forms.TextBox();
            this.lblFroude = new System.Windows.Forms.Label();
            this.chkShowFroude = new System.Windows.Forms.CheckBox();
            this.lblFlowUnit = new System.Windows.Forms.Label();
            this.txtMaxFlow = new System.Windows.Forms.TextBox();
            this.lblMaxFlow = new System.Windows.Forms.Label();
            this.chkFlowCurve = new System.Windows.Forms.CheckBox();
            this.chkModel = new System.Windows.Forms.CheckBox();
            this.txtN2 = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtN1 = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label3 = new System.Windows.Forms.Label();
            this.chart = new DevExpress.XtraCharts.ChartControl();
            this.panel1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lstAssets);
            this.panel1.Controls.Add(this.toolStrip1);
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(10, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.panel1.Size = new System.Drawing.Size(187, 550);
            this.panel1.TabIndex = 21;
            // 
            // lstAssets
            // 
            this.lstAssets.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstAssets.FormattingEnabled = true;
            this.lstAssets.ItemHeight = 20;
            this.lstAssets.Location = new System.Drawing.Point(5, 382);
            this.lstAssets.Name = "lstAssets";
            this.lstAssets.Size = new System.Drawing.Size(177, 168);
            this.lstAssets.TabIndex = 5;
            this.lstAssets.SelectedIndexChanged += new System.EventHandler(this.lstAssets_SelectedIndexChanged);
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { this.btnZoom, this.btnOptions });
            this.toolStrip1.Location = new System.Drawing.Point(5, 355);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(177, 27);
            this.toolStrip1.TabIndex = 21;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnZoom
            // 
            this.btnZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(29, 24);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
            // 
            // btnOptions
            // 
            this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
            this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(85, 24);
            this.btnOptions.Text = "Options";
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.txtFroude);
            this.panel3.Controls.Add(this.lblFroude);
            this.panel3.Controls.Add(this.chkShowFroude);
            this.panel3.Controls.Add(this.lblFlowUnit);
            this.panel3.Controls.Add(this.txtMaxFlow);
            this.panel3.Controls.Add(this.lblMaxFlow);
            this.panel3.Controls.Add(this.chkFlowCurve);
            this.panel3.Controls.Add(this.chkModel);
            this.panel3.Controls.Add(this.txtN2);
            this.panel3.Controls.Add(this.label2);
            this.panel3.Controls.Add(this.txtN1);
            this.panel3.Controls.Add(this.label1);
            this.panel3.Controls.Add(this.label3);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(5, 0);
            this.panel3.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(177, 355);
            this.panel3.TabIndex = 4;
            // 
            // txtFroude
            // 
            this.txtFroude.Location = new System.Drawing.Point(67, 242);
            this.txtFroude.Name = "txtFroude";
            this.txtFroude.Size = new System.Drawing.Size(76, 27);
            this.txtFroude.TabIndex = 41;
            // 
            // lblFroude
            // 
            this.lblFroude.AutoSize = true;
            this.lblFroude.Location = new System.Drawing.Point(3, 245);
            this.lblFroude.Name = "lblFroude";
            this.lblFroude.Size = new System.Drawing.Size(58, 20);
            this.lblFroude.TabIndex = 40;
            this.lblFroude.Text = "Froude:";
            // 
            // chkShowFroude
            // 
            this.chkShowFroude.AutoSize = true;
            this.chkShowFroude.Location = new System.Drawing.Point(3, 215);
            this.chkShowFroude.Name = "chkShowFroude";
            this.chkShowFroude.Size = new System.Drawing.Size(155, 24);
            this.chkShowFroude.TabIndex = 39;
            this.chkShowFroude.Text = "Show Iso-Fr Curves";
            this.chkShowFroude.UseVisualStyleBackColor = true;
            this.chkShowFroude.CheckedChanged += new System.EventHandler(this.chkShowFroude_CheckedChanged);
            // 
            // lblFlowUnit
            // 
            this.lblFlowUnit.AutoSize = true;
            this.lblFlowUnit.Location = new System.Drawing.Point(111, 171);
            this.lblFlowUnit.Name = "lblFlowUnit";
            this.lblFlowUnit.Size = new System.Drawing.Size(27, 20);
            this.lblFlowUnit.TabIndex = 38;
            this.lblFlowUnit.Text = "cfs";
            // 
            // txtMaxFlow
            // 
            this.txtMaxFlow.Location = new System.Drawing.Point(3, 168);
            this.txtMaxFlow.Name = "txtMaxFlow";
            this.txtMaxFlow.Size = new System.Drawing.Size(106, 27);
            this.txtMaxFlow.TabIndex = 37;
            // 
            // lblMaxFlow
            // 
            this.lblMaxFlow.AutoSize = true;
            this.lblMaxFlow.Location = new System.Drawing.Point(3, 145);
            this.lblMaxFlow.Name = "lblMaxFlow";
            this.lblMaxFlow.Size = new System.Drawing.Size(76, 20);
            this.lblMaxFlow.TabIndex = 36;
            this.lblMaxFlow.Text = "Max. flow:";
            // 
            // chkFlowCurve
            // 
            this.chkFlowCurve.AutoSize = true;
            this.chkFlowCurve.Location = new System.Drawing.Point(3, 118);
            this.chkFlowCurve.Name = "chkFlowCurve";
            this.chkFlowCurve.Size = new System.Drawing.Size(154, 24);
            this.chkFlowCurve.TabIndex = 35;
            this.chkFlowCurve.Text = "Show Iso-Q Curves";
            this.chkFlowCurve.UseVisualStyleBackColor = true;
            this.chkFlowCurve.CheckedChanged += new System.EventHandler(this.chkFlowCurve_CheckedChanged);
            // 
            // chkModel
            // 
            this.chkModel.AutoSize = true;
            this.chkModel.Location = new System.Drawing.Point(3, 296);
            this.chkModel.Name = "chkModel";
            this.chkModel.Size = new System.Drawing.Size(148, 24);
            this.chkModel.TabIndex = 34;
            this.chkModel.Text = "Show model data";
            this.chkModel.UseVisualStyleBackColor = true;
            this.chkModel.CheckedChanged += new System.EventHandler(this.chkModel_CheckedChanged);
            // 
            // txtN2
            // 
            this.txtN2.Location = new System.Drawing.Point(3, 76);
            this.txtN2.Name = "txtN2";
            this.txtN2.Size = new System.Drawing.Size(127, 27);
            this.txtN2.TabIndex = 33;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(3, 53);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(106, 20);
            this.label2.TabIndex = 32;
            this.label2.Text = "Mannings (n2):";
            // 
            // txtN1
            // 
            this.txtN1.Location = new System.Drawing.Point(3, 23);
            this.txtN1.Name = "txtN1";
            this.txtN1.Size = new System.Drawing.Size(127, 27);
            this.txtN1.TabIndex = 31;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(3, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(106, 20);
            this.label1.TabIndex = 30;
            this.label1.Text = "Mannings (n1):";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(0, 335);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(169, 20);
            this.label3.TabIndex = 7;
            this.label3.Text = "Click ID to refresh graph";
            // 
            // chart
            // 
            this.chart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chart.Legend.Name = "Default Legend";
            this.chart.Location = new System.Drawing.Point(197, 0);
            this.chart.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.chart.Name = "chart";
            this.chart.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
            this.chart.Size = new System.Drawing.Size(823, 550);
            this.chart.TabIndex = 29;
            this.chart.CustomDrawSeriesPoint += new DevExpress.XtraCharts.CustomDrawSeriesPointEventHandler(this.chartResults_CustomDrawSeriesPoint);
            this.chart.MouseUp += new System.Windows.Forms.MouseEventHandler(this.chart_MouseUp);
            // 
            // frmSWMMScatter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1030, 562);
            this.Controls.Add(this.chart);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmSWMMScatter";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Depth-Velocity Scatter Plot";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private DevExpress.XtraCharts.ChartControl chart;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.ListBox lstAssets;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.CheckBox chkModel;
        private System.Windows.Forms.TextBox txtN2;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtN1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label lblFlowUnit;
        private System.Windows.Forms.TextBox txtMaxFlow;
        private System.Windows.Forms.Label lblMaxFlow;
        private System.Windows.Forms.CheckBox chkFlowCurve;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.TextBox txtFroude;
        private System.Windows.Forms.Label lblFroude;
        private System.Windows.Forms.CheckBox chkShowFroude;
    }
}
