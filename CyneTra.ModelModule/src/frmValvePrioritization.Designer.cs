namespace CyneTra.ModelModule
{
    partial class frmValvePrioritization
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmValvePrioritization));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtCloseValveClause = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbValveIDFld = new System.Windows.Forms.ComboBox();
            this.lblValveIDFld = new System.Windows.Forms.Label();
            this.lblWhereClause = new System.Windows.Forms.Label();
            this.txtWhereClause = new System.Windows.Forms.TextBox();
            this.cmbClosablePipes = new System.Windows.Forms.ComboBox();
            this.optClosablePipes = new System.Windows.Forms.RadioButton();
            this.optSystemValve = new System.Windows.Forms.RadioButton();
            this.cmbSystemValve = new System.Windows.Forms.ComboBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            this.btnRun = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnSummary = new System.Windows.Forms.ToolStripButton();
            this.btnReport = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnExport = new System.Windows.Forms.ToolStripButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.optPipeIDField = new System.Windows.Forms.RadioButton();
            this.cmbPipeIDField = new System.Windows.Forms.ComboBox();
            this.optSearchDistance = new System.Windows.Forms.RadioButton();
            this.optLateral = new System.Windows.Forms.RadioButton();
            this.cmbLateral = new System.Windows.Forms.ComboBox();
            this.txtDistance = new System.Windows.Forms.TextBox();
            this.cmbCustomer = new System.Windows.Forms.ComboBox();
            this.label6 = new System.Windows.Forms.Label();
            this.lblPressureUnit = new System.Windows.Forms.Label();
            this.txtMinPressure = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.chkSelection = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.InitialImage = null;
            this.pictureBox1.Location = new System.Drawing.Point(12, 4);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(268, 397);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.txtCloseValveClause);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.cmbValveIDFld);
            this.groupBox1.Controls.Add(this.lblValveIDFld);
            this.groupBox1.Controls.Add(this.lblWhereClause);
            this.groupBox1.Controls.Add(this.txtWhereClause);
            this.groupBox1.Controls.Add(this.cmbClosablePipes);
            this.groupBox1.Controls.Add(this.optClosablePipes);
            this.groupBox1.Controls.Add(this.optSystemValve);
            this.groupBox1.Controls.Add(this.cmbSystemValve);
            this.groupBox1.Location = new System.Drawing.Point(295, 34);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(478, 169);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Isolation Options";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(5, 91);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(136, 20);
            this.label2.TabIndex = 64;
            this.label2.Text = "Closed valve query:";
            // 
            // txtCloseValveClause
            // 
            this.txtCloseValveClause.Location = new System.Drawing.Point(157, 88);
            this.txtCloseValveClause.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtCloseValveClause.Name = "txtCloseValveClause";
            this.txtCloseValveClause.Size = new System.Drawing.Size(315, 27);
            this.txtCloseValveClause.TabIndex = 63;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(6, 23);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(133, 20);
            this.label1.TabIndex = 62;
            this.label1.Text = "System valve layer:";
            // 
            // cmbValveIDFld
            // 
            this.cmbValveIDFld.FormattingEnabled = true;
            this.cmbValveIDFld.Location = new System.Drawing.Point(235, 122);
            this.cmbValveIDFld.Name = "cmbValveIDFld";
            this.cmbValveIDFld.Size = new System.Drawing.Size(236, 28);
            this.cmbValveIDFld.TabIndex = 61;
            // 
            // lblValveIDFld
            // 
            this.lblValveIDFld.AutoSize = true;
            this.lblValveIDFld.Location = new System.Drawing.Point(5, 130);
            this.lblValveIDFld.Name = "lblValveIDFld";
            this.lblValveIDFld.Size = new System.Drawing.Size(150, 20);
            this.lblValveIDFld.TabIndex = 60;
            this.lblValveIDFld.Text = "System valve ID field:";
            // 
            // lblWhereClause
            // 
            this.lblWhereClause.AutoSize = true;
            this.lblWhereClause.Location = new System.Drawing.Point(6, 55);
            this.lblWhereClause.Name = "lblWhereClause";
            this.lblWhereClause.Size = new System.Drawing.Size(145, 20);
            this.lblWhereClause.TabIndex = 59;
            this.lblWhereClause.Text = "Enabled valve query:";
            // 
            // txtWhereClause
            // 
            this.txtWhereClause.Location = new System.Drawing.Point(157, 52);
            this.txtWhereClause.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtWhereClause.Name = "txtWhereClause";
            this.txtWhereClause.Size = new System.Drawing.Size(315, 27);
            this.txtWhereClause.TabIndex = 58;
            // 
            // cmbClosablePipes
            // 
            this.cmbClosablePipes.FormattingEnabled = true;
            this.cmbClosablePipes.Location = new System.Drawing.Point(234, 122);
            this.cmbClosablePipes.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbClosablePipes.Name = "cmbClosablePipes";
            this.cmbClosablePipes.Size = new System.Drawing.Size(237, 28);
            this.cmbClosablePipes.TabIndex = 53;
            this.cmbClosablePipes.Visible = false;
            // 
            // optClosablePipes
            // 
            this.optClosablePipes.AutoSize = true;
            this.optClosablePipes.Location = new System.Drawing.Point(8, 126);
            this.optClosablePipes.Name = "optClosablePipes";
            this.optClosablePipes.Size = new System.Drawing.Size(130, 24);
            this.optClosablePipes.TabIndex = 52;
            this.optClosablePipes.TabStop = true;
            this.optClosablePipes.Text = "Closable pipes:";
            this.optClosablePipes.UseVisualStyleBackColor = true;
            this.optClosablePipes.Visible = false;
            this.optClosablePipes.CheckedChanged += new System.EventHandler(this.optClosablePipes_CheckedChanged);
            // 
            // optSystemValve
            // 
            this.optSystemValve.AutoSize = true;
            this.optSystemValve.Location = new System.Drawing.Point(9, 21);
            this.optSystemValve.Name = "optSystemValve";
            this.optSystemValve.Size = new System.Drawing.Size(154, 24);
            this.optSystemValve.TabIndex = 51;
            this.optSystemValve.TabStop = true;
            this.optSystemValve.Text = "System valve layer:";
            this.optSystemValve.UseVisualStyleBackColor = true;
            this.optSystemValve.Visible = false;
            // 
            // cmbSystemValve
            // 
            this.cmbSystemValve.FormattingEnabled = true;
            this.cmbSystemValve.Location = new System.Drawing.Point(235, 20);
            this.cmbSystemValve.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbSystemValve.Name = "cmbSystemValve";
            this.cmbSystemValve.Size = new System.Drawing.Size(237, 28);
            this.cmbSystemValve.TabIndex = 50;
            this.cmbSystemValve.SelectedIndexChanged += new System.EventHandler(this.cmbSystemValve_SelectedIndexChanged);
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnClear,
            this.btnRun,
            this.toolStripSeparator1,
            this.btnSummary,
            this.btnReport,
            this.toolStripSeparator2,
            this.btnExport});
            this.toolStrip1.Location = new System.Drawing.Point(283, 4);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(231, 27);
            this.toolStrip1.TabIndex = 22;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnClear
            // 
            this.btnClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
            this.btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(29, 24);
            this.btnClear.Text = "Clear Results";
            this.btnClear.Visible = false;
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
            // btnSummary
            // 
            this.btnSummary.Image = ((System.Drawing.Image)(resources.GetObject("btnSummary.Image")));
            this.btnSummary.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSummary.Name = "btnSummary";
            this.btnSummary.Size = new System.Drawing.Size(95, 24);
            this.btnSummary.Text = "Summary";
            this.btnSummary.ToolTipText = "Outage Summary";
            this.btnSummary.Visible = false;
            this.btnSummary.Click += new System.EventHandler(this.btnSummary_Click);
            // 
            // btnReport
            // 
            this.btnReport.Image = ((System.Drawing.Image)(resources.GetObject("btnReport.Image")));
            this.btnReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnReport.Name = "btnReport";
            this.btnReport.Size = new System.Drawing.Size(78, 24);
            this.btnReport.Text = "Report";
            this.btnReport.Click += new System.EventHandler(this.btnReport_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            this.toolStripSeparator2.Visible = false;
            // 
            // btnExport
            // 
            this.btnExport.Image = ((System.Drawing.Image)(resources.GetObject("btnExport.Image")));
            this.btnExport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnExport.Name = "btnExport";
            this.btnExport.Size = new System.Drawing.Size(76, 24);
            this.btnExport.Text = "Export";
            this.btnExport.ToolTipText = "Export results to GIS";
            this.btnExport.Click += new System.EventHandler(this.btnExport_Click);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.optPipeIDField);
            this.groupBox3.Controls.Add(this.cmbPipeIDField);
            this.groupBox3.Controls.Add(this.optSearchDistance);
            this.groupBox3.Controls.Add(this.optLateral);
            this.groupBox3.Controls.Add(this.cmbLateral);
            this.groupBox3.Controls.Add(this.txtDistance);
            this.groupBox3.Controls.Add(this.cmbCustomer);
            this.groupBox3.Controls.Add(this.label6);
            this.groupBox3.Location = new System.Drawing.Point(295, 209);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(478, 157);
            this.groupBox3.TabIndex = 59;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Affected Customers";
            // 
            // optPipeIDField
            // 
            this.optPipeIDField.AutoSize = true;
            this.optPipeIDField.Location = new System.Drawing.Point(9, 120);
            this.optPipeIDField.Name = "optPipeIDField";
            this.optPipeIDField.Size = new System.Drawing.Size(192, 24);
            this.optPipeIDField.TabIndex = 65;
            this.optPipeIDField.TabStop = true;
            this.optPipeIDField.Text = "Associated pipe ID field:";
            this.optPipeIDField.UseVisualStyleBackColor = true;
            this.optPipeIDField.CheckedChanged += new System.EventHandler(this.optPipeIDField_CheckedChanged);
            // 
            // cmbPipeIDField
            // 
            this.cmbPipeIDField.FormattingEnabled = true;
            this.cmbPipeIDField.Location = new System.Drawing.Point(235, 118);
            this.cmbPipeIDField.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbPipeIDField.Name = "cmbPipeIDField";
            this.cmbPipeIDField.Size = new System.Drawing.Size(236, 28);
            this.cmbPipeIDField.TabIndex = 64;
            // 
            // optSearchDistance
            // 
            this.optSearchDistance.AutoSize = true;
            this.optSearchDistance.Location = new System.Drawing.Point(9, 58);
            this.optSearchDistance.Name = "optSearchDistance";
            this.optSearchDistance.Size = new System.Drawing.Size(181, 24);
            this.optSearchDistance.TabIndex = 63;
            this.optSearchDistance.TabStop = true;
            this.optSearchDistance.Text = "Within search distance:";
            this.optSearchDistance.UseVisualStyleBackColor = true;
            this.optSearchDistance.CheckedChanged += new System.EventHandler(this.optSearchDistance_CheckedChanged);
            // 
            // optLateral
            // 
            this.optLateral.AutoSize = true;
            this.optLateral.Location = new System.Drawing.Point(9, 88);
            this.optLateral.Name = "optLateral";
            this.optLateral.Size = new System.Drawing.Size(204, 24);
            this.optLateral.TabIndex = 62;
            this.optLateral.TabStop = true;
            this.optLateral.Text = "Connected to lateral layer:";
            this.optLateral.UseVisualStyleBackColor = true;
            this.optLateral.CheckedChanged += new System.EventHandler(this.optLateral_CheckedChanged);
            // 
            // cmbLateral
            // 
            this.cmbLateral.FormattingEnabled = true;
            this.cmbLateral.Location = new System.Drawing.Point(235, 86);
            this.cmbLateral.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbLateral.Name = "cmbLateral";
            this.cmbLateral.Size = new System.Drawing.Size(236, 28);
            this.cmbLateral.TabIndex = 61;
            // 
            // txtDistance
            // 
            this.txtDistance.Location = new System.Drawing.Point(235, 54);
            this.txtDistance.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtDistance.Name = "txtDistance";
            this.txtDistance.Size = new System.Drawing.Size(236, 27);
            this.txtDistance.TabIndex = 59;
            // 
            // cmbCustomer
            // 
            this.cmbCustomer.FormattingEnabled = true;
            this.cmbCustomer.Location = new System.Drawing.Point(235, 21);
            this.cmbCustomer.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbCustomer.Name = "cmbCustomer";
            this.cmbCustomer.Size = new System.Drawing.Size(236, 28);
            this.cmbCustomer.TabIndex = 57;
            this.cmbCustomer.SelectedIndexChanged += new System.EventHandler(this.cmbCustomer_SelectedIndexChanged);
            // 
            // label6
            // 
            this.label6.AutoSize = true;
            this.label6.Location = new System.Drawing.Point(9, 24);
            this.label6.Name = "label6";
            this.label6.Size = new System.Drawing.Size(170, 20);
            this.label6.TabIndex = 56;
            this.label6.Text = "Affected customer layer:";
            // 
            // lblPressureUnit
            // 
            this.lblPressureUnit.AutoSize = true;
            this.lblPressureUnit.Location = new System.Drawing.Point(745, 376);
            this.lblPressureUnit.Name = "lblPressureUnit";
            this.lblPressureUnit.Size = new System.Drawing.Size(28, 20);
            this.lblPressureUnit.TabIndex = 62;
            this.lblPressureUnit.Text = "psi";
            this.lblPressureUnit.Visible = false;
            // 
            // txtMinPressure
            // 
            this.txtMinPressure.Location = new System.Drawing.Point(552, 373);
            this.txtMinPressure.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtMinPressure.Name = "txtMinPressure";
            this.txtMinPressure.Size = new System.Drawing.Size(187, 27);
            this.txtMinPressure.TabIndex = 61;
            this.txtMinPressure.Visible = false;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(317, 376);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(219, 20);
            this.label5.TabIndex = 60;
            this.label5.Text = "Minimum pressure requirement:";
            this.label5.Visible = false;
            // 
            // chkSelection
            // 
            this.chkSelection.AutoSize = true;
            this.chkSelection.Location = new System.Drawing.Point(295, 373);
            this.chkSelection.Name = "chkSelection";
            this.chkSelection.Size = new System.Drawing.Size(222, 24);
            this.chkSelection.TabIndex = 63;
            this.chkSelection.Text = "Apply to selected pipes only.";
            this.chkSelection.UseVisualStyleBackColor = true;
            // 
            // frmValvePrioritization
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(785, 413);
            this.Controls.Add(this.chkSelection);
            this.Controls.Add(this.lblPressureUnit);
            this.Controls.Add(this.txtMinPressure);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmValvePrioritization";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Valve Replacement Prioritization";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmValvePrioritization_FormClosing);
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnClear;
        private System.Windows.Forms.ToolStripButton btnRun;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnSummary;
        private System.Windows.Forms.ToolStripButton btnExport;
        private System.Windows.Forms.ComboBox cmbSystemValve;
        private System.Windows.Forms.ToolStripButton btnReport;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ComboBox cmbClosablePipes;
        private System.Windows.Forms.RadioButton optClosablePipes;
        private System.Windows.Forms.RadioButton optSystemValve;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.RadioButton optPipeIDField;
        private System.Windows.Forms.ComboBox cmbPipeIDField;
        private System.Windows.Forms.RadioButton optSearchDistance;
        private System.Windows.Forms.RadioButton optLateral;
        private System.Windows.Forms.ComboBox cmbLateral;
        private System.Windows.Forms.TextBox txtDistance;
        private System.Windows.Forms.ComboBox cmbCustomer;
        private System.Windows.Forms.Label label6;
        private System.Windows.Forms.Label lblWhereClause;
        private System.Windows.Forms.TextBox txtWhereClause;
        private System.Windows.Forms.Label lblPressureUnit;
        private System.Windows.Forms.TextBox txtMinPressure;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbValveIDFld;
        private System.Windows.Forms.Label lblValveIDFld;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtCloseValveClause;
        private System.Windows.Forms.CheckBox chkSelection;
    }
}
