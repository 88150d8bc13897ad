namespace CyneTra.AssetModule
{
    partial class frmRemainUsefulLife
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmRemainUsefulLife));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            this.btnAssetGroup = new System.Windows.Forms.ToolStripButton();
            this.btnRun = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnReport = new System.Windows.Forms.ToolStripButton();
            this.btnMap = new System.Windows.Forms.ToolStripButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.optGIS = new System.Windows.Forms.RadioButton();
            this.optML = new System.Windows.Forms.RadioButton();
            this.cmbInstallYearField = new System.Windows.Forms.ComboBox();
            this.lblInstallYearField = new System.Windows.Forms.Label();
            this.chkSelection = new System.Windows.Forms.CheckBox();
            this.label1 = new System.Windows.Forms.Label();
            this.txtDefaultLife = new System.Windows.Forms.TextBox();
            this.toolStrip1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnClear,
            this.btnAssetGroup,
            this.btnRun,
            this.toolStripSeparator1,
            this.btnReport,
            this.btnMap});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(516, 27);
            this.toolStrip1.TabIndex = 22;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnClear
            // 
            this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
            this.btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(117, 24);
            this.btnClear.Text = "Clear Results";
            this.btnClear.Visible = false;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // btnAssetGroup
            // 
            this.btnAssetGroup.Image = ((System.Drawing.Image)(resources.GetObject("btnAssetGroup.Image")));
            this.btnAssetGroup.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAssetGroup.Name = "btnAssetGroup";
            this.btnAssetGroup.Size = new System.Drawing.Size(113, 24);
            this.btnAssetGroup.Text = "Asset Group";
            this.btnAssetGroup.Click += new System.EventHandler(this.btnAssetGroup_Click);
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
            this.btnReport.Size = new System.Drawing.Size(78, 24);
            this.btnReport.Text = "Report";
            this.btnReport.Click += new System.EventHandler(this.btnPipeReport_Click);
            // 
            // btnMap
            // 
            this.btnMap.Image = ((System.Drawing.Image)(resources.GetObject("btnMap.Image")));
            this.btnMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMap.Name = "btnMap";
            this.btnMap.Size = new System.Drawing.Size(108, 24);
            this.btnMap.Text = "Color Code";
            this.btnMap.ToolTipText = "Create a leakage map";
            this.btnMap.Visible = false;
            this.btnMap.Click += new System.EventHandler(this.btnMap_Click);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.optGIS);
            this.groupBox2.Controls.Add(this.optML);
            this.groupBox2.Location = new System.Drawing.Point(12, 31);
            this.groupBox2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Padding = new System.Windows.Forms.Padding(5);
            this.groupBox2.Size = new System.Drawing.Size(466, 117);
            this.groupBox2.TabIndex = 23;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "LOF Datasource";
            // 
            // optGIS
            // 
            this.optGIS.AutoSize = true;
            this.optGIS.Location = new System.Drawing.Point(19, 72);
            this.optGIS.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.optGIS.Name = "optGIS";
            this.optGIS.Size = new System.Drawing.Size(88, 24);
            this.optGIS.TabIndex = 1;
            this.optGIS.TabStop = true;
            this.optGIS.Text = "GIS Data";
            this.optGIS.UseVisualStyleBackColor = true;
            // 
            // optML
            // 
            this.optML.AutoSize = true;
            this.optML.Location = new System.Drawing.Point(19, 31);
            this.optML.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.optML.Name = "optML";
            this.optML.Size = new System.Drawing.Size(120, 24);
            this.optML.TabIndex = 0;
            this.optML.TabStop = true;
            this.optML.Text = "AI/ML Results";
            this.optML.UseVisualStyleBackColor = true;
            // 
            // cmbInstallYearField
            // 
            this.cmbInstallYearField.FormattingEnabled = true;
            this.cmbInstallYearField.Location = new System.Drawing.Point(268, 161);
            this.cmbInstallYearField.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.cmbInstallYearField.Name = "cmbInstallYearField";
            this.cmbInstallYearField.Size = new System.Drawing.Size(196, 28);
            this.cmbInstallYearField.TabIndex = 42;
            // 
            // lblInstallYearField
            // 
            this.lblInstallYearField.AutoSize = true;
            this.lblInstallYearField.Location = new System.Drawing.Point(31, 164);
            this.lblInstallYearField.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.lblInstallYearField.Name = "lblInstallYearField";
            this.lblInstallYearField.Size = new System.Drawing.Size(190, 20);
            this.lblInstallYearField.TabIndex = 41;
            this.lblInstallYearField.Text = "Asset installation year field:";
            // 
            // chkSelection
            // 
            this.chkSelection.AutoSize = true;
            this.chkSelection.Location = new System.Drawing.Point(31, 239);
            this.chkSelection.Name = "chkSelection";
            this.chkSelection.Size = new System.Drawing.Size(225, 24);
            this.chkSelection.TabIndex = 43;
            this.chkSelection.Text = "Apply to selected assets only.";
            this.chkSelection.UseVisualStyleBackColor = true;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(31, 205);
            this.label1.Margin = new System.Windows.Forms.Padding(4, 0, 4, 0);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(194, 20);
            this.label1.TabIndex = 44;
            this.label1.Text = "Default asset life expectancy:";
            // 
            // txtDefaultLife
            // 
            this.txtDefaultLife.Location = new System.Drawing.Point(268, 202);
            this.txtDefaultLife.Name = "txtDefaultLife";
            this.txtDefaultLife.Size = new System.Drawing.Size(196, 27);
            this.txtDefaultLife.TabIndex = 45;
            // 
            // frmRemainUsefulLife
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(516, 288);
            this.Controls.Add(this.txtDefaultLife);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.chkSelection);
            this.Controls.Add(this.cmbInstallYearField);
            this.Controls.Add(this.lblInstallYearField);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.toolStrip1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmRemainUsefulLife";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Remaining Useful Life";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmEarthquake_FormClosing);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmRemainUsefulLife_KeyUp);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnClear;
        private System.Windows.Forms.ToolStripButton btnRun;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnReport;
        private System.Windows.Forms.ToolStripButton btnMap;
        private System.Windows.Forms.ToolStripButton btnAssetGroup;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton optGIS;
        private System.Windows.Forms.RadioButton optML;
        private System.Windows.Forms.ComboBox cmbInstallYearField;
        private System.Windows.Forms.Label lblInstallYearField;
        private System.Windows.Forms.CheckBox chkSelection;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtDefaultLife;
    }
}
