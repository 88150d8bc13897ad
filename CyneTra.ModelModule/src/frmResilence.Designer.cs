namespace CyneTra.ModelModule
{
    partial class frmResilence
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

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmResilence));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cmbValveIDFld = new System.Windows.Forms.ComboBox();
            this.lblValveIDFld = new System.Windows.Forms.Label();
            this.cmbSystemValve = new System.Windows.Forms.ComboBox();
            this.optValve = new System.Windows.Forms.RadioButton();
            this.cmbSelection = new System.Windows.Forms.ComboBox();
            this.optSavedSelection = new System.Windows.Forms.RadioButton();
            this.optFullNetwork = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbTime = new System.Windows.Forms.ComboBox();
            this.chkComputeIdle = new System.Windows.Forms.CheckBox();
            this.lblHeadlossUnit = new System.Windows.Forms.Label();
            this.lblVelocityUnit = new System.Windows.Forms.Label();
            this.lblPressureUnit = new System.Windows.Forms.Label();
            this.txtMaxHeadloss = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtMaxVelcity = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtMinPressure = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.lblVolUnit = new System.Windows.Forms.Label();
            this.txtConsumed = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            this.btnRun = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnReport = new System.Windows.Forms.ToolStripButton();
            this.btnSummary = new System.Windows.Forms.ToolStripButton();
            this.btnMap = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Dock = System.Windows.Forms.DockStyle.Left;
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.InitialImage = null;
            this.pictureBox1.Location = new System.Drawing.Point(12, 14);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(263, 440);
            this.pictureBox1.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cmbValveIDFld);
            this.groupBox1.Controls.Add(this.lblValveIDFld);
            this.groupBox1.Controls.Add(this.cmbSystemValve);
            this.groupBox1.Controls.Add(this.optValve);
            this.groupBox1.Controls.Add(this.cmbSelection);
            this.groupBox1.Controls.Add(this.optSavedSelection);
            this.groupBox1.Controls.Add(this.optFullNetwork);
            this.groupBox1.Location = new System.Drawing.Point(281, 44);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(434, 169);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Analysis Target";
            // 
            // cmbValveIDFld
            // 
            this.cmbValveIDFld.FormattingEnabled = true;
            this.cmbValveIDFld.Location = new System.Drawing.Point(235, 126);
            this.cmbValveIDFld.Name = "cmbValveIDFld";
            this.cmbValveIDFld.Size = new System.Drawing.Size(178, 28);
            this.cmbValveIDFld.TabIndex = 53;
            // 
            // lblValveIDFld
            // 
            this.lblValveIDFld.AutoSize = true;
            this.lblValveIDFld.Location = new System.Drawing.Point(40, 129);
            this.lblValveIDFld.Name = "lblValveIDFld";
            this.lblValveIDFld.Size = new System.Drawing.Size(150, 20);
            this.lblValveIDFld.TabIndex = 52;
            this.lblValveIDFld.Text = "System valve ID field:";
            // 
            // cmbSystemValve
            // 
            this.cmbSystemValve.FormattingEnabled = true;
            this.cmbSystemValve.Location = new System.Drawing.Point(235, 90);
            this.cmbSystemValve.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbSystemValve.Name = "cmbSystemValve";
            this.cmbSystemValve.Size = new System.Drawing.Size(178, 28);
            this.cmbSystemValve.TabIndex = 51;
            this.cmbSystemValve.SelectedIndexChanged += new System.EventHandler(this.cmbSystemValve_SelectedIndexChanged);
            // 
            // optValve
            // 
            this.optValve.AutoSize = true;
            this.optValve.Location = new System.Drawing.Point(23, 91);
            this.optValve.Name = "optValve";
            this.optValve.Size = new System.Drawing.Size(176, 24);
            this.optValve.TabIndex = 43;
            this.optValve.TabStop = true;
            this.optValve.Text = "System valves in layer:";
            this.optValve.UseVisualStyleBackColor = true;
            this.optValve.CheckedChanged += new System.EventHandler(this.optValve_CheckedChanged);
            // 
            // cmbSelection
            // 
            this.cmbSelection.FormattingEnabled = true;
            this.cmbSelection.Location = new System.Drawing.Point(235, 55);
            this.cmbSelection.Name = "cmbSelection";
            this.cmbSelection.Size = new System.Drawing.Size(178, 28);
            this.cmbSelection.TabIndex = 42;
            // 
            // optSavedSelection
            // 
            this.optSavedSelection.AutoSize = true;
            this.optSavedSelection.Location = new System.Drawing.Point(23, 56);
            this.optSavedSelection.Name = "optSavedSelection";
            this.optSavedSelection.Size = new System.Drawing.Size(193, 24);
            this.optSavedSelection.TabIndex = 1;
            this.optSavedSelection.TabStop = true;
            this.optSavedSelection.Text = "Pipes in saved selection: ";
            this.optSavedSelection.UseVisualStyleBackColor = true;
            this.optSavedSelection.CheckedChanged += new System.EventHandler(this.optSavedSelection_CheckedChanged);
            // 
            // optFullNetwork
            // 
            this.optFullNetwork.AutoSize = true;
            this.optFullNetwork.Location = new System.Drawing.Point(23, 26);
            this.optFullNetwork.Name = "optFullNetwork";
            this.optFullNetwork.Size = new System.Drawing.Size(88, 24);
            this.optFullNetwork.TabIndex = 0;
            this.optFullNetwork.TabStop = true;
            this.optFullNetwork.Text = "All pipes";
            this.optFullNetwork.UseVisualStyleBackColor = true;
            this.optFullNetwork.CheckedChanged += new System.EventHandler(this.optFullNetwork_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.cmbTime);
            this.groupBox2.Controls.Add(this.chkComputeIdle);
            this.groupBox2.Controls.Add(this.lblHeadlossUnit);
            this.groupBox2.Controls.Add(this.lblVelocityUnit);
            this.groupBox2.Controls.Add(this.lblPressureUnit);
            this.groupBox2.Controls.Add(this.txtMaxHeadloss);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.txtMaxVelcity);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.txtMinPressure);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.lblVolUnit);
            this.groupBox2.Controls.Add(this.txtConsumed);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Location = new System.Drawing.Point(281, 219);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(434, 239);
            this.groupBox2.TabIndex = 16;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Resilience Criteria";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(23, 27);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(70, 20);
            this.label2.TabIndex = 68;
            this.label2.Text = "EPS time:";
            // 
            // cmbTime
            // 
            this.cmbTime.FormattingEnabled = true;
            this.cmbTime.Location = new System.Drawing.Point(235, 24);
            this.cmbTime.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbTime.Name = "cmbTime";
            this.cmbTime.Size = new System.Drawing.Size(116, 28);
            this.cmbTime.TabIndex = 67;
            // 
            // chkComputeIdle
            // 
            this.chkComputeIdle.AutoSize = true;
            this.chkComputeIdle.Location = new System.Drawing.Point(23, 205);
            this.chkComputeIdle.Name = "chkComputeIdle";
            this.chkComputeIdle.Size = new System.Drawing.Size(147, 24);
            this.chkComputeIdle.TabIndex = 58;
            this.chkComputeIdle.Text = "Flag idle facilities";
            this.chkComputeIdle.UseVisualStyleBackColor = true;
            // 
            // lblHeadlossUnit
            // 
            this.lblHeadlossUnit.AutoSize = true;
            this.lblHeadlossUnit.Location = new System.Drawing.Point(357, 133);
            this.lblHeadlossUnit.Name = "lblHeadlossUnit";
            this.lblHeadlossUnit.Size = new System.Drawing.Size(71, 20);
            this.lblHeadlossUnit.TabIndex = 57;
            this.lblHeadlossUnit.Text = "ft/1000 ft";
            // 
            // lblVelocityUnit
            // 
            this.lblVelocityUnit.AutoSize = true;
            this.lblVelocityUnit.Location = new System.Drawing.Point(357, 98);
            this.lblVelocityUnit.Name = "lblVelocityUnit";
            this.lblVelocityUnit.Size = new System.Drawing.Size(31, 20);
            this.lblVelocityUnit.TabIndex = 56;
            this.lblVelocityUnit.Text = "ft/s";
            // 
            // lblPressureUnit
            // 
            this.lblPressureUnit.AutoSize = true;
            this.lblPressureUnit.Location = new System.Drawing.Point(357, 63);
            this.lblPressureUnit.Name = "lblPressureUnit";
            this.lblPressureUnit.Size = new System.Drawing.Size(28, 20);
            this.lblPressureUnit.TabIndex = 55;
            this.lblPressureUnit.Text = "psi";
            // 
            // txtMaxHeadloss
            // 
            this.txtMaxHeadloss.Location = new System.Drawing.Point(235, 130);
            this.txtMaxHeadloss.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtMaxHeadloss.Name = "txtMaxHeadloss";
            this.txtMaxHeadloss.Size = new System.Drawing.Size(116, 27);
            this.txtMaxHeadloss.TabIndex = 54;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(23, 133);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(178, 20);
            this.label4.TabIndex = 53;
            this.label4.Text = "Maximum headloss/1000:";
            // 
            // txtMaxVelcity
            // 
            this.txtMaxVelcity.Location = new System.Drawing.Point(235, 95);
            this.txtMaxVelcity.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtMaxVelcity.Name = "txtMaxVelcity";
            this.txtMaxVelcity.Size = new System.Drawing.Size(116, 27);
            this.txtMaxVelcity.TabIndex = 52;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(23, 98);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(133, 20);
            this.label3.TabIndex = 51;
            this.label3.Text = "Maximum velocity:";
            // 
            // txtMinPressure
            // 
            this.txtMinPressure.Location = new System.Drawing.Point(235, 60);
            this.txtMinPressure.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtMinPressure.Name = "txtMinPressure";
            this.txtMinPressure.Size = new System.Drawing.Size(116, 27);
            this.txtMinPressure.TabIndex = 50;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(23, 63);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(134, 20);
            this.label5.TabIndex = 49;
            this.label5.Text = "Minimum pressure:";
            // 
            // lblVolUnit
            // 
            this.lblVolUnit.AutoSize = true;
            this.lblVolUnit.Location = new System.Drawing.Point(321, 170);
            this.lblVolUnit.Name = "lblVolUnit";
            this.lblVolUnit.Size = new System.Drawing.Size(107, 20);
            this.lblVolUnit.TabIndex = 2;
            this.lblVolUnit.Text = "gal/capita/day";
            // 
            // txtConsumed
            // 
            this.txtConsumed.Location = new System.Drawing.Point(235, 167);
            this.txtConsumed.Name = "txtConsumed";
            this.txtConsumed.Size = new System.Drawing.Size(80, 27);
            this.txtConsumed.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(23, 170);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(181, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Avg. water vol. consumed:";
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnClear,
            this.btnRun,
            this.toolStripSeparator1,
            this.btnReport,
            this.btnSummary,
            this.btnMap});
            this.toolStrip1.Location = new System.Drawing.Point(284, 14);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(342, 27);
            this.toolStrip1.TabIndex = 23;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnClear
            // 
            this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
            this.btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(117, 24);
            this.btnClear.Text = "Clear Results";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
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
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnReport
            // 
            this.btnReport.Image = ((System.Drawing.Image)(resources.GetObject("btnReport.Image")));
            this.btnReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnReport.Name = "btnReport";
            this.btnReport.RightToLeftAutoMirrorImage = true;
            this.btnReport.Size = new System.Drawing.Size(148, 24);
            this.btnReport.Text = "Resilience Report";
            this.btnReport.Click += new System.EventHandler(this.btnReport_Click);
            // 
            // btnSummary
            // 
            this.btnSummary.Image = ((System.Drawing.Image)(resources.GetObject("btnSummary.Image")));
            this.btnSummary.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSummary.Name = "btnSummary";
            this.btnSummary.Size = new System.Drawing.Size(95, 24);
            this.btnSummary.Text = "Summary";
            this.btnSummary.ToolTipText = "Outage Summary";
            this.btnSummary.Visible = false;
            // 
            // btnMap
            // 
            this.btnMap.Image = ((System.Drawing.Image)(resources.GetObject("btnMap.Image")));
            this.btnMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMap.Name = "btnMap";
            this.btnMap.Size = new System.Drawing.Size(106, 24);
            this.btnMap.Text = "Worst Case";
            this.btnMap.ToolTipText = "Create a worst case map";
            this.btnMap.Visible = false;
            // 
            // frmResilence
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(730, 468);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmResilence";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Pipe Criticality Analysis";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cmbSelection;
        private System.Windows.Forms.RadioButton optSavedSelection;
        private System.Windows.Forms.RadioButton optFullNetwork;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label lblVolUnit;
        private System.Windows.Forms.TextBox txtConsumed;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtMaxHeadloss;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtMaxVelcity;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtMinPressure;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label lblHeadlossUnit;
        private System.Windows.Forms.Label lblVelocityUnit;
        private System.Windows.Forms.Label lblPressureUnit;
        private System.Windows.Forms.RadioButton optValve;
        private System.Windows.Forms.ComboBox cmbSystemValve;
        private System.Windows.Forms.ComboBox cmbValveIDFld;
        private System.Windows.Forms.Label lblValveIDFld;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnClear;
        private System.Windows.Forms.ToolStripButton btnRun;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnReport;
        private System.Windows.Forms.ToolStripButton btnSummary;
        private System.Windows.Forms.ToolStripButton btnMap;
        private System.Windows.Forms.CheckBox chkComputeIdle;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbTime;
    }
}
