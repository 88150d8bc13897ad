namespace CyneTra.AssetModule
{
	partial class frmEditWaterCal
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
			System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmEditWaterCal));
			this.toolStrip7 = new System.Windows.Forms.ToolStrip();
			this.btnRun = new System.Windows.Forms.ToolStripButton();
			this.btnGrouping = new System.Windows.Forms.ToolStripButton();
			this.btnApplyModel = new System.Windows.Forms.ToolStripButton();
			this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
			this.btnOptions = new System.Windows.Forms.ToolStripButton();
			this.panel1 = new System.Windows.Forms.Panel();
			this.groupBox1 = new System.Windows.Forms.GroupBox();
			this.lstAssets = new System.Windows.Forms.ListBox();
			this.toolStrip1 = new System.Windows.Forms.ToolStrip();
			this.btnZoom = new System.Windows.Forms.ToolStripButton();
			this.panel3 = new System.Windows.Forms.Panel();
			this.btnDataSource = new System.Windows.Forms.Button();
			this.label3 = new System.Windows.Forms.Label();
			this.cmbParameter = new System.Windows.Forms.ComboBox();
			this.label1 = new System.Windows.Forms.Label();
			this.panelOpt = new System.Windows.Forms.Panel();
			this.groupBox2 = new System.Windows.Forms.GroupBox();
			this.gridOpt = new DevExpress.XtraGrid.GridControl();
			this.gridViewOpt = new DevExpress.XtraGrid.Views.Grid.GridView();
			this.toolStrip2 = new System.Windows.Forms.ToolStrip();
			this.btnOptAdd = new System.Windows.Forms.ToolStripButton();
			this.btnOptRemove = new System.Windows.Forms.ToolStripButton();
			this.btnOptClear = new System.Windows.Forms.ToolStripButton();
			this.btnOptRoughness = new System.Windows.Forms.ToolStripButton();
			this.panel2 = new System.Windows.Forms.Panel();
			this.chart = new DevExpress.XtraCharts.ChartControl();
			this.groupMain = new DevExpress.XtraEditors.GroupControl();
			this.groupRoughness = new DevExpress.XtraEditors.GroupControl();
			this.txtRoughness = new DevExpress.XtraEditors.TextEdit();
			this.chkRoughness = new System.Windows.Forms.CheckBox();
			this.trackRoughness = new DevExpress.XtraEditors.TrackBarControl();
			this.groupControl4 = new DevExpress.XtraEditors.GroupControl();
			this.lstPipeGroup = new System.Windows.Forms.ListBox();
			this.groupValve = new DevExpress.XtraEditors.GroupControl();
			this.txtValve = new DevExpress.XtraEditors.TextEdit();
			this.chkValve = new System.Windows.Forms.CheckBox();
			this.trackValve = new DevExpress.XtraEditors.TrackBarControl();
			this.groupPump = new DevExpress.XtraEditors.GroupControl();
			this.txtPump = new DevExpress.XtraEditors.TextEdit();
			this.chkPump = new System.Windows.Forms.CheckBox();
			this.trackPump = new DevExpress.XtraEditors.TrackBarControl();
			this.btnOptRun = new System.Windows.Forms.ToolStripButton();
			this.toolStrip7.SuspendLayout();
			this.panel1.SuspendLayout();
			this.groupBox1.SuspendLayout();
			this.toolStrip1.SuspendLayout();
			this.panel3.SuspendLayout();
			this.panelOpt.SuspendLayout();
			this.groupBox2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.gridOpt)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.gridViewOpt)).BeginInit();
			this.toolStrip2.SuspendLayout();
			this.panel2.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.groupMain)).BeginInit();
			this.groupMain.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.groupRoughness)).BeginInit();
			this.groupRoughness.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.txtRoughness.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackRoughness)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackRoughness.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.groupControl4)).BeginInit();
			this.groupControl4.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.groupValve)).BeginInit();
			this.groupValve.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.txtValve.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackValve)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackValve.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.groupPump)).BeginInit();
			this.groupPump.SuspendLayout();
			((System.ComponentModel.ISupportInitialize)(this.txtPump.Properties)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackPump)).BeginInit();
			((System.ComponentModel.ISupportInitialize)(this.trackPump.Properties)).BeginInit();
			this.SuspendLayout();
			// 
			// toolStrip7
			// 
			this.toolStrip7.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.toolStrip7.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.btnRun,
			this.btnGrouping,
			this.btnApplyModel,
			this.toolStripSeparator3,
			this.btnOptions});
			this.toolStrip7.Location = new System.Drawing.Point(10, 5);
			this.toolStrip7.Name = "toolStrip7";
			this.toolStrip7.Size = new System.Drawing.Size(1233, 27);
			this.toolStrip7.TabIndex = 34;
			this.toolStrip7.Text = "toolStrip7";
			// 
			// btnRun
			// 
			this.btnRun.Image = ((System.Drawing.Image)(resources.GetObject("btnRun.Image")));
			this.btnRun.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnRun.Name = "btnRun";
			this.btnRun.Size = new System.Drawing.Size(135, 24);
			this.btnRun.Text = "Calibration Run";
			this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
			// 
			// btnGrouping
			// 
			this.btnGrouping.Image = ((System.Drawing.Image)(resources.GetObject("btnGrouping.Image")));
			this.btnGrouping.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnGrouping.Name = "btnGrouping";
			this.btnGrouping.Size = new System.Drawing.Size(95, 24);
			this.btnGrouping.Text = "Grouping";
			this.btnGrouping.Click += new System.EventHandler(this.btnGrouping_Click);
			// 
			// btnApplyModel
			// 
			this.btnApplyModel.Image = ((System.Drawing.Image)(resources.GetObject("btnApplyModel.Image")));
			this.btnApplyModel.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnApplyModel.Name = "btnApplyModel";
			this.btnApplyModel.Size = new System.Drawing.Size(137, 24);
			this.btnApplyModel.Text = "Apply to Model";
			this.btnApplyModel.Click += new System.EventHandler(this.btnApplyModel_Click);
			// 
			// toolStripSeparator3
			// 
			this.toolStripSeparator3.Name = "toolStripSeparator3";
			this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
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
			this.panel1.Controls.Add(this.panelOpt);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel1.Location = new System.Drawing.Point(10, 32);
			this.panel1.Name = "panel1";
			this.panel1.Padding = new System.Windows.Forms.Padding(5);
			this.panel1.Size = new System.Drawing.Size(242, 600);
			this.panel1.TabIndex = 36;
			// 
			// groupBox1
			// 
			this.groupBox1.Controls.Add(this.lstAssets);
			this.groupBox1.Controls.Add(this.toolStrip1);
			this.groupBox1.Controls.Add(this.panel3);
			this.groupBox1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox1.Location = new System.Drawing.Point(5, 5);
			this.groupBox1.Name = "groupBox1";
			this.groupBox1.Padding = new System.Windows.Forms.Padding(2, 2, 2, 10);
			this.groupBox1.Size = new System.Drawing.Size(232, 325);
			this.groupBox1.TabIndex = 36;
			this.groupBox1.TabStop = false;
			this.groupBox1.Text = "Calibration Data";
			// 
			// lstAssets
			// 
			this.lstAssets.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstAssets.FormattingEnabled = true;
			this.lstAssets.ItemHeight = 20;
			this.lstAssets.Location = new System.Drawing.Point(2, 148);
			this.lstAssets.Name = "lstAssets";
			this.lstAssets.Size = new System.Drawing.Size(228, 167);
			this.lstAssets.TabIndex = 5;
			this.lstAssets.SelectedIndexChanged += new System.EventHandler(this.lstAssets_SelectedIndexChanged);
			// 
			// toolStrip1
			// 
			this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.btnZoom});
			this.toolStrip1.Location = new System.Drawing.Point(2, 121);
			this.toolStrip1.Name = "toolStrip1";
			this.toolStrip1.Size = new System.Drawing.Size(228, 27);
			this.toolStrip1.TabIndex = 24;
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
			// panel3
			// 
			this.panel3.Controls.Add(this.btnDataSource);
			this.panel3.Controls.Add(this.label3);
			this.panel3.Controls.Add(this.cmbParameter);
			this.panel3.Controls.Add(this.label1);
			this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
			this.panel3.Location = new System.Drawing.Point(2, 22);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(228, 99);
			this.panel3.TabIndex = 4;
			// 
			// btnDataSource
			// 
			this.btnDataSource.Location = new System.Drawing.Point(181, 26);
			this.btnDataSource.Name = "btnDataSource";
			this.btnDataSource.Size = new System.Drawing.Size(35, 29);
			this.btnDataSource.TabIndex = 9;
			this.btnDataSource.Text = "...";
			this.btnDataSource.UseVisualStyleBackColor = true;
			this.btnDataSource.Click += new System.EventHandler(this.btnDataSource_Click);
			// 
			// label3
			// 
			this.label3.AutoSize = true;
			this.label3.Location = new System.Drawing.Point(5, 68);
			this.label3.Name = "label3";
			this.label3.Size = new System.Drawing.Size(72, 20);
			this.label3.TabIndex = 8;
			this.label3.Text = "Asset IDs:";
			// 
			// cmbParameter
			// 
			this.cmbParameter.FormattingEnabled = true;
			this.cmbParameter.Location = new System.Drawing.Point(5, 27);
			this.cmbParameter.Name = "cmbParameter";
			this.cmbParameter.Size = new System.Drawing.Size(170, 28);
			this.cmbParameter.TabIndex = 5;
			this.cmbParameter.SelectedIndexChanged += new System.EventHandler(this.cmbParameter_SelectedIndexChanged);
			// 
			// label1
			// 
			this.label1.AutoSize = true;
			this.label1.Location = new System.Drawing.Point(3, 4);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(79, 20);
			this.label1.TabIndex = 4;
			this.label1.Text = "Parameter:";
			// 
			// panelOpt
			// 
			this.panelOpt.Controls.Add(this.groupBox2);
			this.panelOpt.Controls.Add(this.toolStrip2);
			this.panelOpt.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.panelOpt.Location = new System.Drawing.Point(5, 330);
			this.panelOpt.Name = "panelOpt";
			this.panelOpt.Size = new System.Drawing.Size(232, 265);
			this.panelOpt.TabIndex = 37;
			// 
			// groupBox2
			// 
			this.groupBox2.Controls.Add(this.gridOpt);
			this.groupBox2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.groupBox2.Location = new System.Drawing.Point(0, 27);
			this.groupBox2.Name = "groupBox2";
			this.groupBox2.Size = new System.Drawing.Size(232, 238);
			this.groupBox2.TabIndex = 26;
			this.groupBox2.TabStop = false;
			this.groupBox2.Text = "GA Target Nodes";
			// 
			// gridOpt
			// 
			this.gridOpt.Dock = System.Windows.Forms.DockStyle.Fill;
			this.gridOpt.Location = new System.Drawing.Point(3, 23);
			this.gridOpt.MainView = this.gridViewOpt;
			this.gridOpt.Name = "gridOpt";
			this.gridOpt.Size = new System.Drawing.Size(226, 212);
			this.gridOpt.TabIndex = 0;
			this.gridOpt.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
			this.gridViewOpt});
			// 
			// gridViewOpt
			// 
			this.gridViewOpt.GridControl = this.gridOpt;
			this.gridViewOpt.Name = "gridViewOpt";
			// 
			// toolStrip2
			// 
			this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
			this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
			this.btnOptAdd,
			this.btnOptRemove,
			this.btnOptClear,
			this.btnOptRoughness,
			this.btnOptRun});
			this.toolStrip2.Location = new System.Drawing.Point(0, 0);
			this.toolStrip2.Name = "toolStrip2";
			this.toolStrip2.Size = new System.Drawing.Size(232, 27);
			this.toolStrip2.TabIndex = 25;
			this.toolStrip2.Text = "toolStrip2";
			// 
			// btnOptAdd
			// 
			this.btnOptAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnOptAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnOptAdd.Image")));
			this.btnOptAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnOptAdd.Name = "btnOptAdd";
			this.btnOptAdd.Size = new System.Drawing.Size(29, 24);
			this.btnOptAdd.Text = "Add";
			this.btnOptAdd.ToolTipText = "Add";
			this.btnOptAdd.Click += new System.EventHandler(this.btnOptAdd_Click);
			// 
			// btnOptRemove
			// 
			this.btnOptRemove.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnOptRemove.Image = ((System.Drawing.Image)(resources.GetObject("btnOptRemove.Image")));
			this.btnOptRemove.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnOptRemove.Name = "btnOptRemove";
			this.btnOptRemove.Size = new System.Drawing.Size(29, 24);
			this.btnOptRemove.Text = "Remove";
			this.btnOptRemove.ToolTipText = "Remove";
			this.btnOptRemove.Click += new System.EventHandler(this.btnOptRemove_Click);
			// 
			// btnOptClear
			// 
			this.btnOptClear.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnOptClear.Image = ((System.Drawing.Image)(resources.GetObject("btnOptClear.Image")));
			this.btnOptClear.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnOptClear.Name = "btnOptClear";
			this.btnOptClear.Size = new System.Drawing.Size(29, 24);
			this.btnOptClear.Text = "Clear";
			this.btnOptClear.ToolTipText = "Clear";
			this.btnOptClear.Click += new System.EventHandler(this.btnOptClear_Click);
			// 
			// btnOptRoughness
			// 
			this.btnOptRoughness.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
			this.btnOptRoughness.Image = ((System.Drawing.Image)(resources.GetObject("btnOptRoughness.Image")));
			this.btnOptRoughness.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnOptRoughness.Name = "btnOptRoughness";
			this.btnOptRoughness.Size = new System.Drawing.Size(29, 24);
			this.btnOptRoughness.Text = "Roughness";
			this.btnOptRoughness.Click += new System.EventHandler(this.btnOptRoughness_Click);
			// 
			// panel2
			// 
			this.panel2.Controls.Add(this.chart);
			this.panel2.Controls.Add(this.groupMain);
			this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel2.Location = new System.Drawing.Point(252, 32);
			this.panel2.Name = "panel2";
			this.panel2.Padding = new System.Windows.Forms.Padding(5);
			this.panel2.Size = new System.Drawing.Size(991, 600);
			this.panel2.TabIndex = 37;
			// 
			// chart
			// 
			this.chart.Dock = System.Windows.Forms.DockStyle.Fill;
			this.chart.Legend.Name = "Default Legend";
			this.chart.Location = new System.Drawing.Point(5, 5);
			this.chart.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
			this.chart.Name = "chart";
			this.chart.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
			this.chart.Size = new System.Drawing.Size(981, 321);
			this.chart.TabIndex = 30;
			// 
			// groupMain
			// 
			this.groupMain.CaptionLocation = DevExpress.Utils.Locations.Left;
			this.groupMain.Controls.Add(this.groupRoughness);
			this.groupMain.Controls.Add(this.groupControl4);
			this.groupMain.Controls.Add(this.groupValve);
			this.groupMain.Controls.Add(this.groupPump);
			this.groupMain.Dock = System.Windows.Forms.DockStyle.Bottom;
			this.groupMain.Location = new System.Drawing.Point(5, 326);
			this.groupMain.Name = "groupMain";
			this.groupMain.Size = new System.Drawing.Size(981, 269);
			this.groupMain.TabIndex = 32;
			this.groupMain.Text = "Parameter Tuning";
			// 
			// groupRoughness
			// 
			this.groupRoughness.AppearanceCaption.BackColor = System.Drawing.Color.White;
			this.groupRoughness.AppearanceCaption.Options.UseBackColor = true;
			this.groupRoughness.Controls.Add(this.txtRoughness);
			this.groupRoughness.Controls.Add(this.chkRoughness);
			this.groupRoughness.Controls.Add(this.trackRoughness);
			this.groupRoughness.Location = new System.Drawing.Point(612, 4);
			this.groupRoughness.Name = "groupRoughness";
			this.groupRoughness.Size = new System.Drawing.Size(220, 262);
			this.groupRoughness.TabIndex = 55;
			this.groupRoughness.Text = "Roughness";
			// 
			// txtRoughness
			// 
			this.txtRoughness.Location = new System.Drawing.Point(5, 32);
			this.txtRoughness.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.txtRoughness.Name = "txtRoughness";
			this.txtRoughness.Size = new System.Drawing.Size(202, 22);
			this.txtRoughness.TabIndex = 41;
			this.txtRoughness.EditValueChanged += new System.EventHandler(this.txtNImperv_EditValueChanged);
			// 
			// chkRoughness
			// 
			this.chkRoughness.AutoSize = true;
			this.chkRoughness.Location = new System.Drawing.Point(16, 240);
			this.chkRoughness.Name = "chkRoughness";
			this.chkRoughness.Size = new System.Drawing.Size(68, 20);
			this.chkRoughness.TabIndex = 42;
			this.chkRoughness.Text = "Locked";
			this.chkRoughness.UseVisualStyleBackColor = true;
			this.chkRoughness.CheckedChanged += new System.EventHandler(this.chkRoughness_CheckedChanged);
			// 
			// trackRoughness
			// 
			this.trackRoughness.Location = new System.Drawing.Point(16, 61);
			this.trackRoughness.Name = "trackRoughness";
			this.trackRoughness.Properties.LabelAppearance.Options.UseTextOptions = true;
			this.trackRoughness.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.trackRoughness.Properties.Maximum = 100;
			this.trackRoughness.Properties.Minimum = -100;
			this.trackRoughness.Properties.Orientation = System.Windows.Forms.Orientation.Vertical;
			this.trackRoughness.Size = new System.Drawing.Size(56, 160);
			this.trackRoughness.TabIndex = 0;
			this.trackRoughness.Value = 0;
			this.trackRoughness.EditValueChanged += new System.EventHandler(this.trackRoughness_EditValueChanged);
			// 
			// groupControl4
			// 
			this.groupControl4.AppearanceCaption.BackColor = System.Drawing.Color.White;
			this.groupControl4.AppearanceCaption.Options.UseBackColor = true;
			this.groupControl4.Controls.Add(this.lstPipeGroup);
			this.groupControl4.Location = new System.Drawing.Point(370, 4);
			this.groupControl4.Name = "groupControl4";
			this.groupControl4.Size = new System.Drawing.Size(236, 262);
			this.groupControl4.TabIndex = 53;
			this.groupControl4.Text = "Pipe Groups";
			// 
			// lstPipeGroup
			// 
			this.lstPipeGroup.Dock = System.Windows.Forms.DockStyle.Fill;
			this.lstPipeGroup.FormattingEnabled = true;
			this.lstPipeGroup.ItemHeight = 16;
			this.lstPipeGroup.Location = new System.Drawing.Point(2, 28);
			this.lstPipeGroup.Name = "lstPipeGroup";
			this.lstPipeGroup.Size = new System.Drawing.Size(232, 232);
			this.lstPipeGroup.TabIndex = 6;
			this.lstPipeGroup.SelectedIndexChanged += new System.EventHandler(this.lstPipeGroup_SelectedIndexChanged);
			this.lstPipeGroup.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lstPipeGroup_MouseDoubleClick);
			// 
			// groupValve
			// 
			this.groupValve.AppearanceCaption.BackColor = System.Drawing.Color.White;
			this.groupValve.AppearanceCaption.Options.UseBackColor = true;
			this.groupValve.Controls.Add(this.txtValve);
			this.groupValve.Controls.Add(this.chkValve);
			this.groupValve.Controls.Add(this.trackValve);
			this.groupValve.Location = new System.Drawing.Point(201, 4);
			this.groupValve.Name = "groupValve";
			this.groupValve.Size = new System.Drawing.Size(163, 262);
			this.groupValve.TabIndex = 52;
			this.groupValve.Text = "TCV Setting";
			// 
			// txtValve
			// 
			this.txtValve.Location = new System.Drawing.Point(5, 32);
			this.txtValve.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.txtValve.Name = "txtValve";
			this.txtValve.Size = new System.Drawing.Size(150, 22);
			this.txtValve.TabIndex = 41;
			this.txtValve.EditValueChanged += new System.EventHandler(this.txtSlope_EditValueChanged);
			// 
			// chkValve
			// 
			this.chkValve.AutoSize = true;
			this.chkValve.Location = new System.Drawing.Point(16, 237);
			this.chkValve.Name = "chkValve";
			this.chkValve.Size = new System.Drawing.Size(68, 20);
			this.chkValve.TabIndex = 42;
			this.chkValve.Text = "Locked";
			this.chkValve.UseVisualStyleBackColor = true;
			this.chkValve.CheckedChanged += new System.EventHandler(this.chkValve_CheckedChanged);
			// 
			// trackValve
			// 
			this.trackValve.Location = new System.Drawing.Point(16, 61);
			this.trackValve.Name = "trackValve";
			this.trackValve.Properties.LabelAppearance.Options.UseTextOptions = true;
			this.trackValve.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.trackValve.Properties.Maximum = 100;
			this.trackValve.Properties.Minimum = -100;
			this.trackValve.Properties.Orientation = System.Windows.Forms.Orientation.Vertical;
			this.trackValve.Size = new System.Drawing.Size(56, 160);
			this.trackValve.TabIndex = 0;
			this.trackValve.Value = 0;
			this.trackValve.EditValueChanged += new System.EventHandler(this.trackSlope_EditValueChanged);
			// 
			// groupPump
			// 
			this.groupPump.AppearanceCaption.BackColor = System.Drawing.Color.White;
			this.groupPump.AppearanceCaption.Options.UseBackColor = true;
			this.groupPump.Controls.Add(this.txtPump);
			this.groupPump.Controls.Add(this.chkPump);
			this.groupPump.Controls.Add(this.trackPump);
			this.groupPump.Location = new System.Drawing.Point(32, 4);
			this.groupPump.Name = "groupPump";
			this.groupPump.Size = new System.Drawing.Size(163, 262);
			this.groupPump.TabIndex = 51;
			this.groupPump.Text = "Pump Curve";
			// 
			// txtPump
			// 
			this.txtPump.Location = new System.Drawing.Point(5, 32);
			this.txtPump.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
			this.txtPump.Name = "txtPump";
			this.txtPump.Size = new System.Drawing.Size(153, 22);
			this.txtPump.TabIndex = 41;
			this.txtPump.EditValueChanged += new System.EventHandler(this.txtWidth_EditValueChanged);
			// 
			// chkPump
			// 
			this.chkPump.AutoSize = true;
			this.chkPump.Location = new System.Drawing.Point(16, 237);
			this.chkPump.Name = "chkPump";
			this.chkPump.Size = new System.Drawing.Size(68, 20);
			this.chkPump.TabIndex = 42;
			this.chkPump.Text = "Locked";
			this.chkPump.UseVisualStyleBackColor = true;
			this.chkPump.CheckedChanged += new System.EventHandler(this.chkPump_CheckedChanged);
			// 
			// trackPump
			// 
			this.trackPump.Location = new System.Drawing.Point(16, 61);
			this.trackPump.Name = "trackPump";
			this.trackPump.Properties.LabelAppearance.Options.UseTextOptions = true;
			this.trackPump.Properties.LabelAppearance.TextOptions.HAlignment = DevExpress.Utils.HorzAlignment.Center;
			this.trackPump.Properties.Maximum = 100;
			this.trackPump.Properties.Minimum = -100;
			this.trackPump.Properties.Orientation = System.Windows.Forms.Orientation.Vertical;
			this.trackPump.Size = new System.Drawing.Size(56, 160);
			this.trackPump.TabIndex = 0;
			this.trackPump.Value = 0;
			this.trackPump.EditValueChanged += new System.EventHandler(this.trackWidth_EditValueChanged);
			// 
			// btnOptRun
			// 
			this.btnOptRun.Image = ((System.Drawing.Image)(resources.GetObject("btnOptRun.Image")));
			this.btnOptRun.ImageTransparentColor = System.Drawing.Color.Magenta;
			this.btnOptRun.Name = "btnOptRun";
			this.btnOptRun.Size = new System.Drawing.Size(82, 24);
			this.btnOptRun.Text = "GA Run";
			this.btnOptRun.ToolTipText = "GA Calibration Run";
			this.btnOptRun.Click += new System.EventHandler(this.btnOptRun_Click);
			// 
			// frmEditWaterCal
			// 
			this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
			this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
			this.ClientSize = new System.Drawing.Size(1253, 642);
			this.Controls.Add(this.panel2);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.toolStrip7);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.Name = "frmEditWaterCal";
			this.Padding = new System.Windows.Forms.Padding(10, 5, 10, 10);
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "Sensitivity Based Parameter Tuning / GA Calibration ";
			this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmEditMSXModel_FormClosing);
			this.toolStrip7.ResumeLayout(false);
			this.toolStrip7.PerformLayout();
			this.panel1.ResumeLayout(false);
			this.groupBox1.ResumeLayout(false);
			this.groupBox1.PerformLayout();
			this.toolStrip1.ResumeLayout(false);
			this.toolStrip1.PerformLayout();
			this.panel3.ResumeLayout(false);
			this.panel3.PerformLayout();
			this.panelOpt.ResumeLayout(false);
			this.panelOpt.PerformLayout();
			this.groupBox2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.gridOpt)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.gridViewOpt)).EndInit();
			this.toolStrip2.ResumeLayout(false);
			this.toolStrip2.PerformLayout();
			this.panel2.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.groupMain)).EndInit();
			this.groupMain.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.groupRoughness)).EndInit();
			this.groupRoughness.ResumeLayout(false);
			this.groupRoughness.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.txtRoughness.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackRoughness.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackRoughness)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.groupControl4)).EndInit();
			this.groupControl4.ResumeLayout(false);
			((System.ComponentModel.ISupportInitialize)(this.groupValve)).EndInit();
			this.groupValve.ResumeLayout(false);
			this.groupValve.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.txtValve.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackValve.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackValve)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.groupPump)).EndInit();
			this.groupPump.ResumeLayout(false);
			this.groupPump.PerformLayout();
			((System.ComponentModel.ISupportInitialize)(this.txtPump.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackPump.Properties)).EndInit();
			((System.ComponentModel.ISupportInitialize)(this.trackPump)).EndInit();
			this.ResumeLayout(false);
			this.PerformLayout();
		}

		private System.Windows.Forms.ToolStrip toolStrip7;
		private System.Windows.Forms.ToolStripButton btnRun;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.GroupBox groupBox1;
		private System.Windows.Forms.Panel panel2;
		private System.Windows.Forms.ListBox lstAssets;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.Label label3;
		private System.Windows.Forms.ComboBox cmbParameter;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ToolStrip toolStrip1;
		private System.Windows.Forms.ToolStripButton btnZoom;
		private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
		private System.Windows.Forms.ToolStripButton btnOptions;
		private DevExpress.XtraCharts.ChartControl chart;
		private DevExpress.XtraEditors.TrackBarControl trackPump;
		private DevExpress.XtraEditors.TextEdit txtPump;
		private System.Windows.Forms.CheckBox chkPump;
		private DevExpress.XtraEditors.GroupControl groupMain;
		private DevExpress.XtraEditors.GroupControl groupControl4;
		private DevExpress.XtraEditors.GroupControl groupValve;
		private DevExpress.XtraEditors.TextEdit txtValve;
		private System.Windows.Forms.CheckBox chkValve;
		private DevExpress.XtraEditors.TrackBarControl trackValve;
		private DevExpress.XtraEditors.GroupControl groupPump;
		private DevExpress.XtraEditors.GroupControl groupRoughness;
		private DevExpress.XtraEditors.TextEdit txtRoughness;
		private System.Windows.Forms.CheckBox chkRoughness;
		private DevExpress.XtraEditors.TrackBarControl trackRoughness;
		private System.Windows.Forms.ToolStripButton btnApplyModel;
		private System.Windows.Forms.Button btnDataSource;
		private System.Windows.Forms.ToolStripButton btnGrouping;
		private System.Windows.Forms.ListBox lstPipeGroup;
		private System.Windows.Forms.Panel panelOpt;
		private System.Windows.Forms.ToolStrip toolStrip2;
		private System.Windows.Forms.ToolStripButton btnOptAdd;
		private System.Windows.Forms.ToolStripButton btnOptRemove;
		private System.Windows.Forms.GroupBox groupBox2;
		private DevExpress.XtraGrid.GridControl gridOpt;
		private DevExpress.XtraGrid.Views.Grid.GridView gridViewOpt;
		private System.Windows.Forms.ToolStripButton btnOptClear;
		private System.Windows.Forms.ToolStripButton btnOptRoughness;
		private System.Windows.Forms.ToolStripButton btnOptRun;
	}
}
