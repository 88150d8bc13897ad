namespace CyneTra.ModelModule
{
	partial class frmFireflowCapacityCurve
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmFireflowCapacityCurve));
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.btnRun = new System.Windows.Forms.ToolStripButton();
			this.btnTable = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
			this.btnReport = new System.Windows.Forms.ToolStripButton();
			this.btnMap = new System.Windows.Forms.ToolStripButton();
			this.btnOptions = new System.Windows.Forms.ToolStripButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.lblUnit = new System.Windows.Forms.Label();
			this.txtIncrement = new System.Windows.Forms.TextBox();
			this.optIncrement = new System.Windows.Forms.RadioButton();
			this.cmbInterval = new System.Windows.Forms.ComboBox();
			this.optInterval = new System.Windows.Forms.RadioButton();
			this.toolStrip2 = new System.Windows.Forms.ToolStrip();
			this.btnSelect = new System.Windows.Forms.ToolStripButton();
			this.btnZoom = new System.Windows.Forms.ToolStripButton();
			this.btnFlash = new System.Windows.Forms.ToolStripButton();
			this.cmbTargetPumpID = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.chartResults = new DevExpress.XtraCharts.ChartControl();
			this.toolStrip1.SuspendLayout();
			this.panel1.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.toolStrip2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.chartResults)).BeginInit();
			this.SuspendLayout();
			// 
			// toolStrip1
			// 
			this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.btnRun,
			this.btnTable,
			this.toolStripSeparator2,
			this.btnReport,
			this.btnMap,
			this.btnOptions});
			this.toolStrip1.Location = new System.Drawing.Point(10, 0);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(852, 27);
			this.toolStrip1.TabIndex = 20;
			this.toolStrip1.Text = "toolStrip1";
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
			// btnTable
			// 
			this.btnTable.Image = ((System.Drawing.Image)(resources.GetObject("btnTable.Image")));
			this.btnTable.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnTable.Name = "btnTable";
			this.btnTable.Size = new System.Drawing.Size(68, 24);
			this.btnTable.Text = "Table";
			this.btnTable.Click += new System.EventHandler(this.btnTable_Click);
			// 
			// toolStripSeparator2
			// 
			this.toolStripSeparator2.Name = "toolStripSeparator2";
			this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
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
			// btnMap
			// 
			this.btnMap.Image = ((System.Drawing.Image)(resources.GetObject("btnMap.Image")));
			this.btnMap.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnMap.Name = "btnMap";
			this.btnMap.Size = new System.Drawing.Size(63, 24);
			this.btnMap.Text = "Map";
			this.btnMap.Click += new System.EventHandler(this.btnMap_Click);
			// 
			// btnOptions
			// 
			this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
			this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnOptions.Name = "btnOptions";
			this.btnOptions.Size = new System.Drawing.Size(134, 24);
			this.btnOptions.Text = "Report Options";
			this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.groupBox1);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel1.Location = new System.Drawing.Point(10, 27);
			this.panel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.panel1.Name = "panel1";
			this.panel1.Padding = new System.Windows.Forms.Padding(0, 0, 10, 0);
			this.panel1.Size = new System.Drawing.Size(212, 523);
			this.panel1.TabIndex = 21;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.lblUnit);
			this.groupBox1.Controls.Add(this.txtIncrement);
			this.groupBox1.Controls.Add(this.optIncrement);
			this.groupBox1.Controls.Add(this.cmbInterval);
			this.groupBox1.Controls.Add(this.optInterval);
			this.groupBox1.Controls.Add(this.toolStrip2);
			this.groupBox1.Controls.Add(this.cmbTargetPumpID);
			this.groupBox1.Controls.Add(this.label1);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox1.Location = new System.Drawing.Point(0, 0);
			this.groupBox1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Padding = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.groupBox1.Size = new System.Drawing.Size(202, 523);
			this.groupBox1.TabIndex = 0;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Target junction";
			// 
			// lblUnit
			// 
			this.lblUnit.AutoSize = true;
			this.lblUnit.Location = new System.Drawing.Point(144, 261);
			this.lblUnit.Name = "lblUnit";
			this.lblUnit.Size = new System.Drawing.Size(40, 20);
			this.lblUnit.TabIndex = 27;
			this.lblUnit.Text = "gpm";
			// 
			// txtIncrement
			// 
			this.txtIncrement.Location = new System.Drawing.Point(46, 258);
			this.txtIncrement.Name = "txtIncrement";
			this.txtIncrement.Size = new System.Drawing.Size(94, 27);
			this.txtIncrement.TabIndex = 26;
			// 
			// optIncrement
			// 
			this.optIncrement.AutoSize = true;
			this.optIncrement.Location = new System.Drawing.Point(6, 228);
			this.optIncrement.Name = "optIncrement";
			this.optIncrement.Size = new System.Drawing.Size(134, 24);
			this.optIncrement.TabIndex = 25;
			this.optIncrement.TabStop = true;
			this.optIncrement.Text = "Flow increment:";
			this.optIncrement.UseVisualStyleBackColor = true;
			this.optIncrement.CheckedChanged += new System.EventHandler(this.optMethod_CheckedChanged);
			// 
			// cmbInterval
			// 
			this.cmbInterval.FormattingEnabled = true;
			this.cmbInterval.Location = new System.Drawing.Point(46, 183);
			this.cmbInterval.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.cmbInterval.Name = "cmbInterval";
			this.cmbInterval.Size = new System.Drawing.Size(148, 28);
			this.cmbInterval.TabIndex = 24;
			// 
			// optInterval
			// 
			this.optInterval.AutoSize = true;
			this.optInterval.Location = new System.Drawing.Point(6, 152);
			this.optInterval.Name = "optInterval";
			this.optInterval.Size = new System.Drawing.Size(164, 24);
			this.optInterval.TabIndex = 23;
			this.optInterval.TabStop = true;
			this.optInterval.Text = "Number of intervals:";
			this.optInterval.UseVisualStyleBackColor = true;
			this.optInterval.CheckedChanged += new System.EventHandler(this.optMethod_CheckedChanged);
			// 
			// toolStrip2
			// 
			this.toolStrip2.Dock = System.Windows.Forms.DockStyle.None;
			this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.btnSelect,
			this.btnZoom,
			this.btnFlash});
			this.toolStrip2.Location = new System.Drawing.Point(94, 96);
			this.toolStrip2.Name = "toolStrip2";
			this.toolStrip2.Size = new System.Drawing.Size(100, 27);
			this.toolStrip2.TabIndex = 22;
			this.toolStrip2.Text = "toolStrip2";
			// 
			// btnSelect
			// 
			this.btnSelect.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSelect.Image")));
			this.btnSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnSelect.Name = "btnSelect";
			this.btnSelect.Size = new System.Drawing.Size(29, 24);
			this.btnSelect.Text = "Select";
			this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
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
			// btnFlash
			// 
			this.btnFlash.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnFlash.Image = ((System.Drawing.Image)(resources.GetObject("btnFlash.Image")));
			this.btnFlash.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnFlash.Name = "btnFlash";
			this.btnFlash.Size = new System.Drawing.Size(29, 24);
			this.btnFlash.Text = "Flash";
			this.btnFlash.ToolTipText = "Flash the junction on the map";
			this.btnFlash.Click += new System.EventHandler(this.btnFlash_Click);
			// 
			// cmbTargetPumpID
			// 
			this.cmbTargetPumpID.FormattingEnabled = true;
			this.cmbTargetPumpID.Location = new System.Drawing.Point(6, 64);
			this.cmbTargetPumpID.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.cmbTargetPumpID.Name = "cmbTargetPumpID";
			this.cmbTargetPumpID.Size = new System.Drawing.Size(188, 28);
			this.cmbTargetPumpID.TabIndex = 3;
			this.cmbTargetPumpID.Click += new System.EventHandler(this.cmbTargetPumpID_Click);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(6, 40);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(85, 20);
			this.label1.TabIndex = 2;
			this.label1.Text = "Junction ID:";
			// 
			// chartResults
			// 
			this.chartResults.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chartResults.Legend.Name = "Default Legend";
			this.chartResults.Location = new System.Drawing.Point(222, 27);
			this.chartResults.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.chartResults.Name = "chartResults";
			this.chartResults.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
			this.chartResults.Size = new System.Drawing.Size(640, 523);
			this.chartResults.TabIndex = 29;
			this.chartResults.CustomDrawSeriesPoint += new DevExpress.XtraCharts.CustomDrawSeriesPointEventHandler(this.chartResults_CustomDrawSeriesPoint);
			// 
			// frmFireflowCapacityCurve
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(872, 562);
			this.Controls.Add(this.chartResults);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.toolStrip1);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.Name = "frmFireflowCapacityCurve";
			this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Fire Flow Capacity Curve";
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.toolStrip2.ResumeLayout(false);
			this.toolStrip2.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.chartResults)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton btnRun;
		private System.Windows.Forms.Panel panel1;
		private DevExpress.XtraCharts.ChartControl chartResults;
		private System.Windows.Forms.ToolStripButton btnOptions;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.ComboBox cmbTargetPumpID;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ToolStripButton btnReport;
		private System.Windows.Forms.ToolStripButton btnTable;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
		private System.Windows.Forms.ToolStripButton btnMap;
		private System.Windows.Forms.ToolStrip toolStrip2;
		private System.Windows.Forms.ToolStripButton btnSelect;
		private System.Windows.Forms.ToolStripButton btnZoom;
		private System.Windows.Forms.ToolStripButton btnFlash;
		private System.Windows.Forms.TextBox txtIncrement;
		private System.Windows.Forms.RadioButton optIncrement;
		private System.Windows.Forms.ComboBox cmbInterval;
		private System.Windows.Forms.RadioButton optInterval;
		private System.Windows.Forms.Label lblUnit;
	}
}
