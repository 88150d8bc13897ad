namespace CyneTra.AssetModule.Risk
{
    partial class frmEditRiskSensitivity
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmEditRiskSensitivity));
            this.toolStrip7 = new System.Windows.Forms.ToolStrip();
            this.btnRun = new System.Windows.Forms.ToolStripButton();
            this.btnApplyModel = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnRiskDetail = new System.Windows.Forms.ToolStripButton();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.lstRisks = new System.Windows.Forms.ListBox();
            this.panel2 = new System.Windows.Forms.Panel();
            this.chart = new DevExpress.XtraCharts.ChartControl();
            this.groupMain = new DevExpress.XtraEditors.GroupControl();
            this.groupLOFWeight = new DevExpress.XtraEditors.GroupControl();
            this.txtLOF = new DevExpress.XtraEditors.TextEdit();
            this.chkLOF = new System.Windows.Forms.CheckBox();
            this.trackLOF = new DevExpress.XtraEditors.TrackBarControl();
            this.groupLOFParameter = new DevExpress.XtraEditors.GroupControl();
            this.lstLOFParameter = new System.Windows.Forms.ListBox();
            this.groupCOFWeight = new DevExpress.XtraEditors.GroupControl();
            this.trackCOF = new DevExpress.XtraEditors.TrackBarControl();
            this.txtCOF = new DevExpress.XtraEditors.TextEdit();
            this.chkCOF = new System.Windows.Forms.CheckBox();
            this.groupCOFParameter = new DevExpress.XtraEditors.GroupControl();
            this.lstCOFParameter = new System.Windows.Forms.ListBox();
            this.toolStrip7.SuspendLayout();
            this.panel1.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.panel2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupMain)).BeginInit();
            this.groupMain.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupLOFWeight)).BeginInit();
            this.groupLOFWeight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtLOF.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackLOF)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackLOF.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupLOFParameter)).BeginInit();
            this.groupLOFParameter.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.groupCOFWeight)).BeginInit();
            this.groupCOFWeight.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackCOF)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackCOF.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCOF.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupCOFParameter)).BeginInit();
            this.groupCOFParameter.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip7
            // 
            this.toolStrip7.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip7.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnRun,
            this.btnApplyModel,
            this.toolStripSeparator3,
            this.btnRiskDetail,
            this.btnOptions});
            this.toolStrip7.Location = new System.Drawing.Point(10, 5);
            this.toolStrip7.Name = "toolStrip7";
            this.toolStrip7.Size = new System.Drawing.Size(1226, 27);
            this.toolStrip7.TabIndex = 34;
            this.toolStrip7.Text = "toolStrip7";
            // 
            // btnRun
            // 
            this.btnRun.Image = ((System.Drawing.Image)(resources.GetObject("btnRun.Image")));
            this.btnRun.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(58, 24);
            this.btnRun.Text = "Run";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // btnApplyModel
            // 
            this.btnApplyModel.Image = ((System.Drawing.Image)(resources.GetObject("btnApplyModel.Image")));
            this.btnApplyModel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnApplyModel.Name = "btnApplyModel";
            this.btnApplyModel.Size = new System.Drawing.Size(194, 24);
            this.btnApplyModel.Text = "Apply Weighting Factors";
            this.btnApplyModel.Click += new System.EventHandler(this.btnApplyModel_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            // 
            // btnRiskDetail
            // 
            this.btnRiskDetail.Image = ((System.Drawing.Image)(resources.GetObject("btnRiskDetail.Image")));
            this.btnRiskDetail.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRiskDetail.Name = "btnRiskDetail";
            this.btnRiskDetail.Size = new System.Drawing.Size(109, 24);
            this.btnRiskDetail.Text = "Risk Details";
            this.btnRiskDetail.Click += new System.EventHandler(this.btnRiskDetail_Click);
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
            // panel1
            // 
            this.panel1.Controls.Add(this.groupBox1);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(10, 32);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(5);
            this.panel1.Size = new System.Drawing.Size(218, 600);
            this.panel1.TabIndex = 36;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.lstRisks);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.groupBox1.Location = new System.Drawing.Point(5, 5);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Padding = new System.Windows.Forms.Padding(2, 2, 2, 0);
            this.groupBox1.Size = new System.Drawing.Size(208, 590);
            this.groupBox1.TabIndex = 36;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Risk Scenarios";
            // 
            // lstRisks
            // 
            this.lstRisks.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstRisks.FormattingEnabled = true;
            this.lstRisks.ItemHeight = 20;
            this.lstRisks.Location = new System.Drawing.Point(2, 22);
            this.lstRisks.Name = "lstRisks";
            this.lstRisks.Size = new System.Drawing.Size(204, 568);
            this.lstRisks.TabIndex = 5;
            this.lstRisks.SelectedIndexChanged += new System.EventHandler(this.lstRisks_SelectedIndexChanged);
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.chart);
            this.panel2.Controls.Add(this.groupMain);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(228, 32);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(5);
            this.panel2.Size = new System.Drawing.Size(1008, 600);
            this.panel2.TabIndex = 37;
            // 
            // chart
            // 
            this.chart.Dock = System.Windows.Forms.DockStyle.Fill;
            // 
            // chart.Legend
            // 
            this.chart.Legend.Name = "Default Legend";
            this.chart.Location = new System.Drawing.Point(5, 5);
            this.chart.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.chart.Name = "chart";
            this.chart.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
            this.chart.Size = new System.Drawing.Size(998, 321);
            this.chart.TabIndex = 30;
            // 
            // groupMain
            // 
            this.groupMain.CaptionLocation = DevExpress.Utils.Locations.Left;
            this.groupMain.Controls.Add(this.groupLOFWeight);
            this.groupMain.Controls.Add(this.groupLOFParameter);
            this.groupMain.Controls.Add(this.groupCOFWeight);
            this.groupMain.Controls.Add(this.groupCOFParameter);
            this.groupMain.Dock = System.Windows.Forms.DockStyle.Bottom;
            this.groupMain.Location = new System.Drawing.Point(5, 326);
            this.groupMain.Name = "groupMain";
            this.groupMain.Size = new System.Drawing.Size(998, 269);
            this.groupMain.TabIndex = 32;
            this.groupMain.Text = "Parameter Tuning";
            // 
            // groupLOFWeight
            // 
            this.groupLOFWeight.AppearanceCaption.BackColor = System.Drawing.Color.White;
            this.groupLOFWeight.AppearanceCaption.Options.UseBackColor = true;
            this.groupLOFWeight.Controls.Add(this.txtLOF);
            this.groupLOFWeight.Controls.Add(this.chkLOF);
            this.groupLOFWeight.Controls.Add(this.trackLOF);
            this.groupLOFWeight.Location = new System.Drawing.Point(270, 4);
            this.groupLOFWeight.Name = "groupLOFWeight";
            this.groupLOFWeight.Size = new System.Drawing.Size(220, 262);
            this.groupLOFWeight.TabIndex = 57;
            this.groupLOFWeight.Text = "LOF Weight";
            // 
            // txtLOF
            // 
            this.txtLOF.Location = new System.Drawing.Point(5, 32);
            this.txtLOF.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtLOF.Name = "txtLOF";
            this.txtLOF.Size = new System.Drawing.Size(210, 22);
            this.txtLOF.TabIndex = 41;
            this.txtLOF.EditValueChanged += new System.EventHandler(this.txtLOF_EditValueChanged);
            // 
            // chkLOF
            // 
            this.chkLOF.AutoSize = true;
            this.chkLOF.Enabled = false;
            this.chkLOF.Location = new System.Drawing.Point(16, 227);
            this.chkLOF.Name = "chkLOF";
            this.chkLOF.Size = new System.Drawing.Size(67, 20);
            this.chkLOF.TabIndex = 42;
            this.chkLOF.Text = "Enable";
            this.chkLOF.UseVisualStyleBackColor = true;
            this.chkLOF.CheckedChanged += new System.EventHandler(this.chkLOF_CheckedChanged);
            // 
            // trackLOF
            // 
            this.trackLOF.Location = new System.Drawing.Point(16, 61);
            this.trackLOF.Name = "trackLOF";
            this.trackLOF.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.trackLOF.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.trackLOF.Properties.Maximum = 100;
            this.trackLOF.Properties.Minimum = -100;
            this.trackLOF.Properties.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trackLOF.Size = new System.Drawing.Size(56, 160);
            this.trackLOF.TabIndex = 0;
            this.trackLOF.Value = 0;
            this.trackLOF.EditValueChanged += new System.EventHandler(this.trackLOF_EditValueChanged);
            // 
            // groupLOFParameter
            // 
            this.groupLOFParameter.AppearanceCaption.BackColor = System.Drawing.Color.White;
            this.groupLOFParameter.AppearanceCaption.Options.UseBackColor = true;
            this.groupLOFParameter.Controls.Add(this.lstLOFParameter);
            this.groupLOFParameter.Location = new System.Drawing.Point(30, 4);
            this.groupLOFParameter.Name = "groupLOFParameter";
            this.groupLOFParameter.Size = new System.Drawing.Size(236, 262);
            this.groupLOFParameter.TabIndex = 56;
            this.groupLOFParameter.Text = "LOF Parameters";
            // 
            // lstLOFParameter
            // 
            this.lstLOFParameter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstLOFParameter.FormattingEnabled = true;
            this.lstLOFParameter.ItemHeight = 16;
            this.lstLOFParameter.Location = new System.Drawing.Point(2, 28);
            this.lstLOFParameter.Name = "lstLOFParameter";
            this.lstLOFParameter.Size = new System.Drawing.Size(232, 232);
            this.lstLOFParameter.TabIndex = 6;
            this.lstLOFParameter.SelectedIndexChanged += new System.EventHandler(this.lstLOFParameter_SelectedIndexChanged);
            // 
            // groupCOFWeight
            // 
            this.groupCOFWeight.AppearanceCaption.BackColor = System.Drawing.Color.White;
            this.groupCOFWeight.AppearanceCaption.Options.UseBackColor = true;
            this.groupCOFWeight.Controls.Add(this.trackCOF);
            this.groupCOFWeight.Controls.Add(this.txtCOF);
            this.groupCOFWeight.Controls.Add(this.chkCOF);
            this.groupCOFWeight.Location = new System.Drawing.Point(761, 4);
            this.groupCOFWeight.Name = "groupCOFWeight";
            this.groupCOFWeight.Size = new System.Drawing.Size(220, 262);
            this.groupCOFWeight.TabIndex = 55;
            this.groupCOFWeight.Text = "COF Weight";
            // 
            // trackCOF
            // 
            this.trackCOF.Location = new System.Drawing.Point(16, 61);
            this.trackCOF.Name = "trackCOF";
            this.trackCOF.Properties.LabelAppearance.Options.UseTextOptions = true;
            this.trackCOF.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
            this.trackCOF.Properties.Maximum = 100;
            this.trackCOF.Properties.Minimum = -100;
            this.trackCOF.Properties.Orientation = System.Windows.Forms.Orientation.Vertical;
            this.trackCOF.Size = new System.Drawing.Size(56, 160);
            this.trackCOF.TabIndex = 43;
            this.trackCOF.Value = 0;
            this.trackCOF.EditValueChanged += new System.EventHandler(this.trackCOF_EditValueChanged);
            // 
            // txtCOF
            // 
            this.txtCOF.Location = new System.Drawing.Point(5, 32);
            this.txtCOF.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtCOF.Name = "txtCOF";
            this.txtCOF.Size = new System.Drawing.Size(202, 22);
            this.txtCOF.TabIndex = 41;
            this.txtCOF.EditValueChanged += new System.EventHandler(this.txtCOF_EditValueChanged);
            // 
            // chkCOF
            // 
            this.chkCOF.AutoSize = true;
            this.chkCOF.Enabled = false;
            this.chkCOF.Location = new System.Drawing.Point(16, 227);
            this.chkCOF.Name = "chkCOF";
            this.chkCOF.Size = new System.Drawing.Size(67, 20);
            this.chkCOF.TabIndex = 42;
            this.chkCOF.Text = "Enable";
            this.chkCOF.UseVisualStyleBackColor = true;
            this.chkCOF.CheckedChanged += new System.EventHandler(this.chkCOF_CheckedChanged);
            // 
            // groupCOFParameter
            // 
            this.groupCOFParameter.AppearanceCaption.BackColor = System.Drawing.Color.White;
            this.groupCOFParameter.AppearanceCaption.Options.UseBackColor = true;
            this.groupCOFParameter.Controls.Add(this.lstCOFParameter);
            this.groupCOFParameter.Location = new System.Drawing.Point(521, 4);
            this.groupCOFParameter.Name = "groupCOFParameter";
            this.groupCOFParameter.Size = new System.Drawing.Size(236, 262);
            this.groupCOFParameter.TabIndex = 53;
            this.groupCOFParameter.Text = "COF Parameters";
            // 
            // lstCOFParameter
            // 
            this.lstCOFParameter.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstCOFParameter.FormattingEnabled = true;
            this.lstCOFParameter.ItemHeight = 16;
            this.lstCOFParameter.Location = new System.Drawing.Point(2, 28);
            this.lstCOFParameter.Name = "lstCOFParameter";
            this.lstCOFParameter.Size = new System.Drawing.Size(232, 232);
            this.lstCOFParameter.TabIndex = 6;
            this.lstCOFParameter.SelectedIndexChanged += new System.EventHandler(this.lstCOFParameter_SelectedIndexChanged);
            // 
            // frmEditRiskSensitivity
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1246, 642);
            this.Controls.Add(this.panel2);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.toolStrip7);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmEditRiskSensitivity";
            this.Padding = new System.Windows.Forms.Padding(10, 5, 10, 10);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Risk-Based Sensitivity Analysis";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmEditMSXModel_FormClosing);
            this.toolStrip7.ResumeLayout(false);
            this.toolStrip7.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupMain)).EndInit();
            this.groupMain.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupLOFWeight)).EndInit();
            this.groupLOFWeight.ResumeLayout(false);
            this.groupLOFWeight.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtLOF.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackLOF.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackLOF)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupLOFParameter)).EndInit();
            this.groupLOFParameter.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.groupCOFWeight)).EndInit();
            this.groupCOFWeight.ResumeLayout(false);
            this.groupCOFWeight.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.trackCOF.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.trackCOF)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtCOF.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.groupCOFParameter)).EndInit();
            this.groupCOFParameter.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.ToolStrip toolStrip7;
        private System.Windows.Forms.ToolStripButton btnRun;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.ListBox lstRisks;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private DevExpress.XtraCharts.ChartControl chart;
        private DevExpress.XtraEditors.GroupControl groupMain;
        private DevExpress.XtraEditors.GroupControl groupCOFParameter;
        private DevExpress.XtraEditors.GroupControl groupCOFWeight;
        private DevExpress.XtraEditors.TextEdit txtCOF;
        private System.Windows.Forms.CheckBox chkCOF;
        private System.Windows.Forms.ToolStripButton btnApplyModel;
        private System.Windows.Forms.ListBox lstCOFParameter;
        private DevExpress.XtraEditors.GroupControl groupLOFWeight;
        private DevExpress.XtraEditors.TextEdit txtLOF;
        private System.Windows.Forms.CheckBox chkLOF;
        private DevExpress.XtraEditors.TrackBarControl trackLOF;
        private DevExpress.XtraEditors.GroupControl groupLOFParameter;
        private System.Windows.Forms.ListBox lstLOFParameter;
        private DevExpress.XtraEditors.TrackBarControl trackCOF;
        private System.Windows.Forms.ToolStripButton btnRiskDetail;
    }
}
