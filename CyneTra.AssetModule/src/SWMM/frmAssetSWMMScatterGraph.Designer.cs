namespace CyneTra.AssetModule.SWMM
{
    partial class frmAssetSWMMScatterGraph
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAssetSWMMScatterGraph));
            toolStrip1 = new ClickThroughToolStrip();
            btnZoom = new System.Windows.Forms.ToolStripButton();
            btnMap = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            btnOptions = new System.Windows.Forms.ToolStripButton();
            panel1 = new System.Windows.Forms.Panel();
            panel2 = new System.Windows.Forms.Panel();
            panel4 = new System.Windows.Forms.Panel();
            treeScenario = new System.Windows.Forms.TreeView();
            panel5 = new System.Windows.Forms.Panel();
            label2 = new System.Windows.Forms.Label();
            panel3 = new System.Windows.Forms.Panel();
            cmbCompareParameter = new System.Windows.Forms.ComboBox();
            label3 = new System.Windows.Forms.Label();
            cmbParameter = new System.Windows.Forms.ComboBox();
            label1 = new System.Windows.Forms.Label();
            chkShowZero = new System.Windows.Forms.CheckBox();
            toolStrip2 = new ClickThroughToolStrip();
            btnSelect = new System.Windows.Forms.ToolStripButton();
            btnReport = new System.Windows.Forms.ToolStripSplitButton();
            mnuAllParameterReport = new System.Windows.Forms.ToolStripMenuItem();
            btnSave = new System.Windows.Forms.ToolStripButton();
            btnCopy = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            btnGraphOptions = new System.Windows.Forms.ToolStripButton();
            btnDesigner = new System.Windows.Forms.ToolStripButton();
            chart = new DevExpress.XtraCharts.ChartControl();
            toolStrip1.SuspendLayout();
            panel1.SuspendLayout();
            panel2.SuspendLayout();
            panel4.SuspendLayout();
            panel5.SuspendLayout();
            panel3.SuspendLayout();
            toolStrip2.SuspendLayout();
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
            panel1.Controls.Add(panel2);
            panel1.Controls.Add(panel3);
            panel1.Dock = System.Windows.Forms.DockStyle.Left;
            panel1.Location = new System.Drawing.Point(10, 27);
            panel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(240, 523);
            panel1.TabIndex = 21;
            // 
            // panel2
            // 
            panel2.Controls.Add(panel4);
            panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            panel2.Location = new System.Drawing.Point(0, 116);
            panel2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            panel2.Name = "panel2";
            panel2.Padding = new System.Windows.Forms.Padding(10, 0, 10, 0);
            panel2.Size = new System.Drawing.Size(240, 407);
            panel2.TabIndex = 5;
            // 
            // panel4
            // 
            panel4.Controls.Add(treeScenario);
            panel4.Controls.Add(panel5);
            panel4.Dock = System.Windows.Forms.DockStyle.Fill;
            panel4.Location = new System.Drawing.Point(10, 0);
            panel4.Name = "panel4";
            panel4.Size = new System.Drawing.Size(220, 407);
            panel4.TabIndex = 1;
            // 
            // treeScenario
            // 
            treeScenario.Dock = System.Windows.Forms.DockStyle.Fill;
            treeScenario.Location = new System.Drawing.Point(0, 30);
            treeScenario.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            treeScenario.Name = "treeScenario";
            treeScenario.Size = new System.Drawing.Size(220, 377);
            treeScenario.TabIndex = 0;
            treeScenario.BeforeCheck += treeScenario_BeforeCheck;
            treeScenario.AfterCheck += treeScenario_AfterCheck;
            treeScenario.BeforeSelect += treeScenario_BeforeSelect;
            // 
            // panel5
            // 
            panel5.Controls.Add(label2);
            panel5.Dock = System.Windows.Forms.DockStyle.Top;
            panel5.Location = new System.Drawing.Point(0, 0);
            panel5.Name = "panel5";
            panel5.Size = new System.Drawing.Size(220, 30);
            panel5.TabIndex = 11;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(3, 4);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(75, 20);
            label2.TabIndex = 5;
            label2.Text = "Scenarios:";
            // 
            // panel3
            // 
            panel3.Controls.Add(cmbCompareParameter);
            panel3.Controls.Add(label3);
            panel3.Controls.Add(cmbParameter);
            panel3.Controls.Add(label1);
            panel3.Controls.Add(chkShowZero);
            panel3.Dock = System.Windows.Forms.DockStyle.Top;
            panel3.Location = new System.Drawing.Point(0, 0);
            panel3.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            panel3.Name = "panel3";
            panel3.Size = new System.Drawing.Size(240, 116);
            panel3.TabIndex = 4;
            // 
            // cmbCompareParameter
            // 
            cmbCompareParameter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cmbCompareParameter.FormattingEnabled = true;
            cmbCompareParameter.Location = new System.Drawing.Point(14, 81);
            cmbCompareParameter.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            cmbCompareParameter.Name = "cmbCompareParameter";
            cmbCompareParameter.Size = new System.Drawing.Size(219, 28);
            cmbCompareParameter.TabIndex = 9;
            cmbCompareParameter.SelectedIndexChanged += cmbCompareParameter_SelectedIndexChanged;
            // 
            // label3
            // 
            label3.AutoSize = true;
            label3.Location = new System.Drawing.Point(14, 57);
            label3.Name = "label3";
            label3.Size = new System.Drawing.Size(51, 20);
            label3.TabIndex = 8;
            label3.Text = "Y-axis:";
            // 
            // cmbParameter
            // 
            cmbParameter.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            cmbParameter.FormattingEnabled = true;
            cmbParameter.Location = new System.Drawing.Point(80, 16);
            cmbParameter.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            cmbParameter.Name = "cmbParameter";
            cmbParameter.Size = new System.Drawing.Size(148, 28);
            cmbParameter.TabIndex = 4;
            cmbParameter.SelectedIndexChanged += cmbParameter_SelectedIndexChanged;
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(13, 19);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(52, 20);
            label1.TabIndex = 3;
            label1.Text = "X-axis:";
            // 
            // chkShowZero
            // 
            chkShowZero.AutoSize = true;
            chkShowZero.Location = new System.Drawing.Point(10, 109);
            chkShowZero.Name = "chkShowZero";
            chkShowZero.Size = new System.Drawing.Size(197, 24);
            chkShowZero.TabIndex = 7;
            chkShowZero.Text = "Show zero level on Y axis";
            chkShowZero.UseVisualStyleBackColor = true;
            chkShowZero.Visible = false;
            chkShowZero.CheckedChanged += chkShowZero_CheckedChanged;
            // 
            // toolStrip2
            // 
            toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { btnSelect, btnReport, btnSave, btnCopy, toolStripSeparator1, btnGraphOptions, btnDesigner });
            toolStrip2.Location = new System.Drawing.Point(10, 0);
            toolStrip2.Name = "toolStrip2";
            toolStrip2.Size = new System.Drawing.Size(1019, 27);
            toolStrip2.TabIndex = 21;
            toolStrip2.Text = "toolStrip2";
            // 
            // btnSelect
            // 
            btnSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnSelect.Image = (System.Drawing.Image)resources.GetObject("btnSelect.Image");
            btnSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnSelect.Name = "btnSelect";
            btnSelect.Size = new System.Drawing.Size(29, 24);
            btnSelect.Text = "Select";
            btnSelect.Click += btnSelect_Click;
            // 
            // btnReport
            // 
            btnReport.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] { mnuAllParameterReport });
            btnReport.Image = (System.Drawing.Image)resources.GetObject("btnReport.Image");
            btnReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnReport.Name = "btnReport";
            btnReport.Size = new System.Drawing.Size(93, 24);
            btnReport.Text = "Report";
            btnReport.ButtonClick += btnReport_Click;
            // 
            // mnuAllParameterReport
            // 
            mnuAllParameterReport.Name = "mnuAllParameterReport";
            mnuAllParameterReport.Size = new System.Drawing.Size(246, 26);
            mnuAllParameterReport.Text = "Report (All Parameters)";
            mnuAllParameterReport.Click += mnuAllParameterReport_Click;
            // 
            // btnSave
            // 
            btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnSave.Image = (System.Drawing.Image)resources.GetObject("btnSave.Image");
            btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnSave.Name = "btnSave";
            btnSave.Size = new System.Drawing.Size(29, 24);
            btnSave.Text = "Save";
            btnSave.Click += btnSave_Click;
            // 
            // btnCopy
            // 
            btnCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnCopy.Image = (System.Drawing.Image)resources.GetObject("btnCopy.Image");
            btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnCopy.Name = "btnCopy";
            btnCopy.Size = new System.Drawing.Size(29, 24);
            btnCopy.Text = "Copy";
            btnCopy.ToolTipText = "Copy graph image to clipboard";
            btnCopy.Click += btnCopy_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnGraphOptions
            // 
            btnGraphOptions.Image = (System.Drawing.Image)resources.GetObject("btnGraphOptions.Image");
            btnGraphOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnGraphOptions.Name = "btnGraphOptions";
            btnGraphOptions.Size = new System.Drawing.Size(85, 24);
            btnGraphOptions.Text = "Options";
            btnGraphOptions.Click += btnGraphOptions_Click;
            // 
            // btnDesigner
            // 
            btnDesigner.Image = (System.Drawing.Image)resources.GetObject("btnDesigner.Image");
            btnDesigner.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnDesigner.Name = "btnDesigner";
            btnDesigner.Size = new System.Drawing.Size(92, 24);
            btnDesigner.Text = "Designer";
            btnDesigner.ToolTipText = "Change graph style";
            btnDesigner.Click += btnDesigner_Click;
            // 
            // chart
            // 
            chart.Dock = System.Windows.Forms.DockStyle.Fill;
            chart.Legend.Name = "Default Legend";
            chart.Location = new System.Drawing.Point(250, 27);
            chart.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            chart.Name = "chart";
            chart.RuntimeHitTesting = true;
            chart.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
            chart.Size = new System.Drawing.Size(779, 523);
            chart.TabIndex = 29;
            chart.CustomDrawSeriesPoint += chartResults_CustomDrawSeriesPoint;
            chart.CustomDrawAxisLabel += chart_CustomDrawAxisLabel;
            chart.MouseClick += chart_MouseClick;
            chart.MouseUp += chart_MouseUp;
            // 
            // frmAssetSWMMScatterGraph
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1039, 562);
            Controls.Add(chart);
            Controls.Add(panel1);
            Controls.Add(toolStrip1);
            Controls.Add(toolStrip2);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            KeyPreview = true;
            Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            Name = "frmAssetSWMMScatterGraph";
            Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Graph";
            FormClosing += frmAssetSWMMGraph_FormClosing;
            KeyDown += frmAssetSWMMGraph_KeyDown;
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            panel1.ResumeLayout(false);
            panel2.ResumeLayout(false);
            panel4.ResumeLayout(false);
            panel5.ResumeLayout(false);
            panel5.PerformLayout();
            panel3.ResumeLayout(false);
            panel3.PerformLayout();
            toolStrip2.ResumeLayout(false);
            toolStrip2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)chart).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.Panel panel1;
        private DevExpress.XtraCharts.ChartControl chart;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.ToolStripButton btnMap;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TreeView treeScenario;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbParameter;
        
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkShowZero;
        private System.Windows.Forms.ComboBox cmbCompareParameter;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton btnGraphOptions;
        private System.Windows.Forms.ToolStripSplitButton btnReport;
        private System.Windows.Forms.ToolStripMenuItem mnuAllParameterReport;
        private System.Windows.Forms.ToolStripButton btnSelect;
        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.ToolStripButton btnDesigner;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.ToolStripButton btnCopy;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.Panel panel5;
    }
}
