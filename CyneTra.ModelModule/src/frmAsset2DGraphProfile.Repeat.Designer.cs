namespace CyneTra.ModelModule
{
    partial class frmAsset2DGraphProfile
    {
        /// <summary>
        /// 필수 디자이너 변수입니다.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 사용 중인 모든 리소스를 정리합니다.
        /// </summary>
        /// <param name="disposing">관리되는 리소스를 삭제해야 하면 true이고, 그렇지 않으면 false입니다.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 디자이너에서 생성한 코드

        /// <summary>
        /// 디자이너 지원에 필요한 메서드입니다. 
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마세요.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAsset2DGraphProfile));
            toolStrip1 = new System.Windows.Forms.ToolStrip();
            btnSelectLink = new System.Windows.Forms.ToolStripButton();
            btnMapSelection = new System.Windows.Forms.ToolStripButton();
            btnSave = new System.Windows.Forms.ToolStripButton();
            btnOptions = new System.Windows.Forms.ToolStripButton();
            btnDesigner = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            btnExport = new System.Windows.Forms.ToolStripButton();
            btnReport = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            btnAutoBackward = new System.Windows.Forms.ToolStripButton();
            btnBackward = new System.Windows.Forms.ToolStripButton();
            lblTime = new System.Windows.Forms.ToolStripLabel();
            cmbTime = new System.Windows.Forms.ToolStripComboBox();
            btnForward = new System.Windows.Forms.ToolStripButton();
            btnAutoForward = new System.Windows.Forms.ToolStripButton();
            btnStop = new System.Windows.Forms.ToolStripButton();
            toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            btnWorstCase = new System.Windows.Forms.ToolStripButton();
            panel1 = new System.Windows.Forms.Panel();
            panel2 = new System.Windows.Forms.Panel();
            lstAssets = new System.Windows.Forms.ListBox();
            toolStrip2 = new System.Windows.Forms.ToolStrip();
            btnReverse = new System.Windows.Forms.ToolStripButton();
            btnClear = new System.Windows.Forms.ToolStripButton();
            btnZoom = new System.Windows.Forms.ToolStripButton();
            panel4 = new System.Windows.Forms.Panel();
            propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            panel3 = new System.Windows.Forms.Panel();
            label2 = new System.Windows.Forms.Label();
            chkShowZero = new System.Windows.Forms.CheckBox();
            chart = new DevExpress.XtraCharts.ChartControl();
            toolStrip1.SuspendLayout();
            panel1.SuspendLayout();
            panel2.SuspendLayout();
            toolStrip2.SuspendLayout();
            panel4.SuspendLayout();
            panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)chart).BeginInit();
            SuspendLayout();
            // 
            // toolStrip1
            // 
            toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { btnSelectLink, btnMapSelection, btnSave, btnOptions, btnDesigner, toolStripSeparator3, btnExport, btnReport, toolStripSeparator2, btnAutoBackward, btnBackward, lblTime, cmbTime, btnForward, btnAutoForward, btnStop, toolStripSeparator1, btnWorstCase });
            toolStrip1.Location = new System.Drawing.Point(10, 0);
            toolStrip1.Name = "toolStrip1";
            toolStrip1.Size = new System.Drawing.Size(1390, 28);
            toolStrip1.TabIndex = 20;
            toolStrip1.Text = "toolStrip1";
            // 
            // btnSelectLink
            // 
            btnSelectLink.Image = (System.Drawing.Image)resources.GetObject("btnSelectLink.Image");
            btnSelectLink.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnSelectLink.Name = "btnSelectLink";
            btnSelectLink.Size = new System.Drawing.Size(155, 25);
            btnSelectLink.Text = "Create Profile Path";
            btnSelectLink.Click += btnSelectLink_Click;
            // 
            // btnMapSelection
            // 
            btnMapSelection.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnMapSelection.Image = (System.Drawing.Image)resources.GetObject("btnMapSelection.Image");
            btnMapSelection.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnMapSelection.Name = "btnMapSelection";
            btnMapSelection.Size = new System.Drawing.Size(29, 25);
            btnMapSelection.Text = "Add to Map Selection";
            btnMapSelection.Click += btnMapSelection_Click;
            // 
            // btnSave
            // 
            btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnSave.Image = (System.Drawing.Image)resources.GetObject("btnSave.Image");
            btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnSave.Name = "btnSave";
            btnSave.Size = new System.Drawing.Size(29, 25);
            btnSave.Text = "Save";
            btnSave.ToolTipText = "Save";
            btnSave.Click += btnSave_Click;
            // 
            // btnOptions
            // 
            btnOptions.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnOptions.Image = (System.Drawing.Image)resources.GetObject("btnOptions.Image");
            btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnOptions.Name = "btnOptions";
            btnOptions.Size = new System.Drawing.Size(29, 25);
            btnOptions.Text = "Options";
            btnOptions.Click += btnOptions_Click;
            // 
            // btnDesigner
            // 
            btnDesigner.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnDesigner.Image = (System.Drawing.Image)resources.GetObject("btnDesigner.Image");
            btnDesigner.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnDesigner.Name = "btnDesigner";
            btnDesigner.Size = new System.Drawing.Size(29, 25);
            btnDesigner.Text = "Designer";
            btnDesigner.ToolTipText = "Change graph style";
            btnDesigner.Click += btnDesigner_Click;
            // 
            // toolStripSeparator3
            // 
            toolStripSeparator3.Name = "toolStripSeparator3";
            toolStripSeparator3.Size = new System.Drawing.Size(6, 28);
            // 
            // btnExport
            // 
            btnExport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnExport.Image = (System.Drawing.Image)resources.GetObject("btnExport.Image");
            btnExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnExport.Name = "btnExport";
            btnExport.Size = new System.Drawing.Size(29, 25);
            btnExport.Text = "Export";
            btnExport.Click += btnExport_Click;
            // 
            // btnReport
            // 
            btnReport.Image = (System.Drawing.Image)resources.GetObject("btnReport.Image");
            btnReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnReport.Name = "btnReport";
            btnReport.Size = new System.Drawing.Size(78, 25);
            btnReport.Text = "Report";
            btnReport.Visible = false;
            btnReport.Click += btnReport_Click;
            // 
            // toolStripSeparator2
            // 
            toolStripSeparator2.Name = "toolStripSeparator2";
            toolStripSeparator2.Size = new System.Drawing.Size(6, 28);
            // 
            // btnAutoBackward
            // 
            btnAutoBackward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnAutoBackward.Image = (System.Drawing.Image)resources.GetObject("btnAutoBackward.Image");
            btnAutoBackward.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnAutoBackward.Name = "btnAutoBackward";
            btnAutoBackward.Size = new System.Drawing.Size(29, 25);
            btnAutoBackward.Text = "Auto Backward";
            btnAutoBackward.ToolTipText = "Auto Backward";
            btnAutoBackward.Click += btnAutoBackward_Click;
            // 
            // btnBackward
            // 
            btnBackward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnBackward.Image = (System.Drawing.Image)resources.GetObject("btnBackward.Image");
            btnBackward.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnBackward.Name = "btnBackward";
            btnBackward.RightToLeftAutoMirrorImage = true;
            btnBackward.Size = new System.Drawing.Size(29, 25);
            btnBackward.Text = "Move Backward";
            btnBackward.Click += btnBackward_Click;
            // 
            // lblTime
            // 
            lblTime.Name = "lblTime";
            lblTime.Size = new System.Drawing.Size(45, 25);
            lblTime.Text = "Time:";
            // 
            // cmbTime
            // 
            cmbTime.Name = "cmbTime";
            cmbTime.Size = new System.Drawing.Size(180, 28);
            cmbTime.SelectedIndexChanged += cmbTime_SelectedIndexChanged;
            // 
            // btnForward
            // 
            btnForward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnForward.Image = (System.Drawing.Image)resources.GetObject("btnForward.Image");
            btnForward.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnForward.Name = "btnForward";
            btnForward.Size = new System.Drawing.Size(29, 25);
            btnForward.Text = "Move Forward";
            btnForward.Click += btnForward_Click;
            // 
            // btnAutoForward
            // 
            btnAutoForward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnAutoForward.Image = (System.Drawing.Image)resources.GetObject("btnAutoForward.Image");
            btnAutoForward.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnAutoForward.Name = "btnAutoForward";
            btnAutoForward.Size = new System.Drawing.Size(29, 25);
            btnAutoForward.Text = "Auto Forward";
            btnAutoForward.Click += btnAutoForward_Click;
            // 
            // btnStop
            // 
            btnStop.Image = (System.Drawing.Image)resources.GetObject("btnStop.Image");
            btnStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnStop.Name = "btnStop";
            btnStop.Size = new System.Drawing.Size(64, 25);
            btnStop.Text = "Stop";
            btnStop.Click += btnStop_Click;
            // 
            // toolStripSeparator1
            // 
            toolStripSeparator1.Name = "toolStripSeparator1";
            toolStripSeparator1.Size = new System.Drawing.Size(6, 28);
            // 
            // btnWorstCase
            // 
            btnWorstCase.Image = (System.Drawing.Image)resources.GetObject("btnWorstCase.Image");
            btnWorstCase.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnWorstCase.Name = "btnWorstCase";
            btnWorstCase.Size = new System.Drawing.Size(106, 25);
            btnWorstCase.Text = "Worst Case";
            btnWorstCase.ToolTipText = "Show worst case scenario";
            btnWorstCase.Click += btnWorstCase_Click;
            // 
            // panel1
            // 
            panel1.Controls.Add(panel2);
            panel1.Controls.Add(panel3);
            panel1.Dock = System.Windows.Forms.DockStyle.Left;
            panel1.Location = new System.Drawing.Point(10, 28);
            panel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            panel1.Name = "panel1";
            panel1.Size = new System.Drawing.Size(261, 444);
            panel1.TabIndex = 21;
            // 
            // panel2
            // 
            panel2.Controls.Add(lstAssets);
            panel2.Controls.Add(toolStrip2);
            panel2.Controls.Add(panel4);
            panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            panel2.Location = new System.Drawing.Point(0, 29);
            panel2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            panel2.Name = "panel2";
            panel2.Padding = new System.Windows.Forms.Padding(10, 6, 10, 0);
            panel2.Size = new System.Drawing.Size(261, 415);
            panel2.TabIndex = 5;
            // 
            // lstAssets
            // 
            lstAssets.Dock = System.Windows.Forms.DockStyle.Fill;
            lstAssets.FormattingEnabled = true;
            lstAssets.ItemHeight = 20;
            lstAssets.Location = new System.Drawing.Point(10, 33);
            lstAssets.Name = "lstAssets";
            lstAssets.Size = new System.Drawing.Size(241, 168);
            lstAssets.TabIndex = 0;
            lstAssets.MouseDoubleClick += lstAssets_MouseDoubleClick;
            lstAssets.SelectedIndexChanged += lstAssets_SelectedIndexChanged;
            // 
            // toolStrip2
            // 
            toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { btnReverse, btnClear, btnZoom });
            toolStrip2.Location = new System.Drawing.Point(10, 6);
            toolStrip2.Name = "toolStrip2";
            toolStrip2.Size = new System.Drawing.Size(241, 27);
            toolStrip2.TabIndex = 2;
            toolStrip2.Text = "toolStrip2";
            // 
            // btnReverse
            // 
            btnReverse.Image = (System.Drawing.Image)resources.GetObject("btnReverse.Image");
            btnReverse.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnReverse.Name = "btnReverse";
            btnReverse.Size = new System.Drawing.Size(84, 24);
            btnReverse.Text = "Reverse";
            btnReverse.ToolTipText = "Reverse link order";
            btnReverse.Click += btnReverse_Click;
            // 
            // btnClear
            // 
            btnClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnClear.Image = (System.Drawing.Image)resources.GetObject("btnClear.Image");
            btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnClear.Name = "btnClear";
            btnClear.Size = new System.Drawing.Size(29, 24);
            btnClear.Text = "Clear";
            btnClear.ToolTipText = "Clear links in the profile";
            btnClear.Click += btnClear_Click;
            // 
            // btnZoom
            // 
            btnZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnZoom.Image = (System.Drawing.Image)resources.GetObject("btnZoom.Image");
            btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnZoom.Name = "btnZoom";
            btnZoom.Size = new System.Drawing.Size(29, 24);
            btnZoom.Text = "Zoom";
            btnZoom.ToolTipText = "Select and zoom to the link";
            btnZoom.Click += btnZoom_Click;
            // 
            // panel4
            // 
            panel4.Controls.Add(propertyGrid1);
            panel4.Dock = System.Windows.Forms.DockStyle.Bottom;
            panel4.Location = new System.Drawing.Point(10, 201);
            panel4.Name = "panel4";
            panel4.Size = new System.Drawing.Size(241, 214);
            panel4.TabIndex = 1;
            // 
            // propertyGrid1
            // 
            propertyGrid1.Dock = System.Windows.Forms.DockStyle.Fill;
            propertyGrid1.Location = new System.Drawing.Point(0, 0);
            propertyGrid1.Name = "propertyGrid1";
            propertyGrid1.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            propertyGrid1.Size = new System.Drawing.Size(241, 214);
            propertyGrid1.TabIndex = 3;
            // 
            // panel3
            // 
            panel3.Controls.Add(label2);
            panel3.Controls.Add(chkShowZero);
            panel3.Dock = System.Windows.Forms.DockStyle.Top;
            panel3.Location = new System.Drawing.Point(0, 0);
            panel3.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            panel3.Name = "panel3";
            panel3.Size = new System.Drawing.Size(261, 29);
            panel3.TabIndex = 4;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(10, 7);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(72, 20);
            label2.TabIndex = 5;
            label2.Text = "Mesh IDs:";
            // 
            // chkShowZero
            // 
            chkShowZero.AutoSize = true;
            chkShowZero.Location = new System.Drawing.Point(10, 3);
            chkShowZero.Name = "chkShowZero";
            chkShowZero.Size = new System.Drawing.Size(197, 24);
            chkShowZero.TabIndex = 7;
            chkShowZero.Text = "Show zero level on Y axis";
            chkShowZero.UseVisualStyleBackColor = true;
            chkShowZero.Visible = false;
            chkShowZero.CheckedChanged += chkShowZero_CheckedChanged;
            // 
            // chart
            // 
            chart.CrosshairEnabled = DevExpress.Utils.DefaultBoolean.False;
            chart.Dock = System.Windows.Forms.DockStyle.Fill;
            chart.Legend.Name = "Default Legend";
            chart.Location = new System.Drawing.Point(271, 28);
            chart.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            chart.Name = "chart";
            chart.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
            chart.Size = new System.Drawing.Size(1129, 444);
            chart.TabIndex = 29;
            chart.ToolTipEnabled = DevExpress.Utils.DefaultBoolean.False;
            chart.CustomDrawSeriesPoint += chartResults_CustomDrawSeriesPoint;
            chart.MouseDoubleClick += chart_MouseDoubleClick;
            // 
            // frmAsset2DGraphProfile
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(1410, 484);
            Controls.Add(chart);
            Controls.Add(panel1);
            Controls.Add(toolStrip1);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            Name = "frmAsset2DGraphProfile";
            Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Profile";
            FormClosing += frmAssetSWMMGraphProfile_FormClosing;
            toolStrip1.ResumeLayout(false);
            toolStrip1.PerformLayout();
            panel1.ResumeLayout(false);
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            toolStrip2.ResumeLayout(false);
            toolStrip2.PerformLayout();
            panel4.ResumeLayout(false);
            panel3.ResumeLayout(false);
            panel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)chart).EndInit();
            ResumeLayout(false);
            PerformLayout();
        }

        #endregion

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.Panel panel1;
        private DevExpress.XtraCharts.ChartControl chart;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.CheckBox chkShowZero;
        private System.Windows.Forms.ToolStripButton btnReport;
        private System.Windows.Forms.ToolStripLabel lblTime;
        private System.Windows.Forms.ToolStripComboBox cmbTime;
        private System.Windows.Forms.ToolStripButton btnAutoBackward;
        private System.Windows.Forms.ToolStripButton btnBackward;
        private System.Windows.Forms.ToolStripButton btnForward;
        private System.Windows.Forms.ToolStripButton btnAutoForward;
        private System.Windows.Forms.ToolStripButton btnSelectLink;
        private System.Windows.Forms.ListBox lstAssets;
        private System.Windows.Forms.ToolStripButton btnStop;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnWorstCase;
        private System.Windows.Forms.ToolStripButton btnExport;
        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btnMapSelection;
        private System.Windows.Forms.ToolStripButton btnDesigner;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton btnReverse;
        private System.Windows.Forms.ToolStripButton btnClear;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.Panel panel4;
        private System.Windows.Forms.PropertyGrid propertyGrid1;
    }
}
