namespace CyneTra.AssetModule
{
    partial class frmAssetGraphScatter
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAssetGraphScatter));
            toolStrip1 = new System.Windows.Forms.ToolStrip();
            btnZoom = new System.Windows.Forms.ToolStripButton();
            btnMap = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            btnOptions = new System.Windows.Forms.ToolStripButton();
            panel1 = new System.Windows.Forms.Panel();
            panel3 = new System.Windows.Forms.Panel();
            cmbY = new System.Windows.Forms.ComboBox();
            label2 = new System.Windows.Forms.Label();
            cmbX = new System.Windows.Forms.ComboBox();
            label1 = new System.Windows.Forms.Label();
            chart = new DevExpress.XtraCharts.ChartControl();
            toolStrip1.SuspendLayout();
            panel1.SuspendLayout();
            panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)chart).BeginInit();
            SuspendLayout();
            // 
            // toolStrip1
            // 
            toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { btnZoom, btnMap, toolStripSeparator2, btnOptions });
            toolStrip1.Location = new System.Drawing.Point(10, 0);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Size = new System.Drawing.Size(852, 27);
            toolStrip1.TabIndex = 20;
            toolStrip1.Text = "toolStrip1";
            toolStrip1.Visible = false;
            // 
            // btnZoom
            // 
            btnZoom.Image = (System.Drawing.Image)resources.GetObject("btnZoom.Image");
            btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnZoom.Name = "btnZoom";
            btnZoom.Size = new System.Drawing.Size(73, 24);
            btnZoom.Text = "Zoom";
            btnZoom.Click += btnZoom_Click;
            // 
            // btnMap
            // 
            btnMap.Image = (System.Drawing.Image)resources.GetObject("btnMap.Image");
            btnMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnMap.Name = "btnMap";
            btnMap.Size = new System.Drawing.Size(108, 24);
            btnMap.Text = "Color Code";
            btnMap.Click += btnMap_Click;
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // btnOptions
            // 
            btnOptions.Image = (System.Drawing.Image)resources.GetObject("btnOptions.Image");
            btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnOptions.Name = "btnOptions";
            btnOptions.Size = new System.Drawing.Size(85, 24);
            btnOptions.Text = "Options";
            btnOptions.Click += btnOptions_Click;
            // 
            // panel1
            // 
            panel1.Controls.Add(panel3);
            panel1.Dock = System.Windows.Forms.DockStyle.Left;
            panel1.Location = new System.Drawing.Point(10, 0);
            panel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(139, 550);
            panel1.TabIndex = 21;
            // 
            // panel3
            // 
            panel3.Controls.Add(cmbY);
            panel3.Controls.Add(label2);
            panel3.Controls.Add(cmbX);
            panel3.Controls.Add(label1);
            panel3.Dock = System.Windows.Forms.DockStyle.Top;
            panel3.Location = new System.Drawing.Point(0, 0);
            panel3.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            panel3.Name = "panel3";
            panel3.Size = new System.Drawing.Size(139, 246);
            panel3.TabIndex = 4;
            // 
            // cmbY
            // 
            cmbY.FormattingEnabled = true;
            cmbY.Location = new System.Drawing.Point(11, 108);
            cmbY.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            cmbY.Name = "cmbY";
            cmbY.Size = new System.Drawing.Size(119, 28);
            cmbY.TabIndex = 6;
            cmbY.SelectedIndexChanged += cmbY_SelectedIndexChanged;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(11, 84);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(51, 20);
            label2.TabIndex = 5;
            label2.Text = "Y Axis:";
            // 
            // cmbX
            // 
            cmbX.FormattingEnabled = true;
            cmbX.Location = new System.Drawing.Point(11, 35);
            cmbX.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            cmbX.Name = "cmbX";
            cmbX.Size = new System.Drawing.Size(119, 28);
            cmbX.TabIndex = 4;
            cmbX.SelectedIndexChanged += cmbX_SelectedIndexChanged;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(11, 11);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(52, 20);
            label1.TabIndex = 3;
            label1.Text = "X Axis:";
            // 
            // chart
            // 
            chart.Dock = System.Windows.Forms.DockStyle.Fill;
            chart.Legend.Name = "Default Legend";
            chart.Location = new System.Drawing.Point(149, 0);
            chart.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            chart.Name = "chart";
            chart.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
            chart.Size = new System.Drawing.Size(713, 550);
            chart.TabIndex = 29;
            chart.CustomDrawSeriesPoint += chartResults_CustomDrawSeriesPoint;
            chart.MouseUp += chart_MouseUp;
            // 
            // frmAssetGraphScatter
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(872, 562);
            Controls.Add(chart);
            Controls.Add(panel1);
            Controls.Add(toolStrip1);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            Name = "frmAssetGraphScatter";
            Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Graph";
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            panel1.ResumeLayout(false);
            panel3.ResumeLayout(false);
            panel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)chart).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.Panel panel1;
        private DevExpress.XtraCharts.ChartControl chart;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.ToolStripButton btnMap;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.ComboBox cmbX;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbY;
        private System.Windows.Forms.Label label2;
    }
}
