namespace CyneTra.ModelModule.SWMM
{
    partial class frmClimatology
    {
        private System.ComponentModel.IContainer components = null;

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmClimatology));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.tab = new DevExpress.XtraTab.XtraTabControl();
            this.tabPageTemperature = new DevExpress.XtraTab.XtraTabPage();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.optTempUnitFahrenheit = new System.Windows.Forms.RadioButton();
            this.optTempUnitCelsius = new System.Windows.Forms.RadioButton();
            this.optTempUnitTenth = new System.Windows.Forms.RadioButton();
            this.txtTempStartReading = new System.Windows.Forms.TextBox();
            this.chkTempStartReading = new System.Windows.Forms.CheckBox();
            this.btnBrowse = new System.Windows.Forms.Button();
            this.txtTempFile = new System.Windows.Forms.TextBox();
            this.optTimeFile = new System.Windows.Forms.RadioButton();
            this.cmbTempTimeseries = new System.Windows.Forms.ComboBox();
            this.optTempTimeseries = new System.Windows.Forms.RadioButton();
            this.optTempNoData = new System.Windows.Forms.RadioButton();
            this.tabPageEvaperation = new DevExpress.XtraTab.XtraTabPage();
            this.chkEvapDryPeriod = new System.Windows.Forms.CheckBox();
            this.cmbEvapPattern = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.gridEvapMonthAvg = new DevExpress.XtraGrid.GridControl();
            this.gridViewEvapMonthAvg = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.gridEvapClimateFile = new DevExpress.XtraGrid.GridControl();
            this.gridViewEvapClimateFile = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.txtEvapConstant = new System.Windows.Forms.TextBox();
            this.lblEvapTitle = new System.Windows.Forms.Label();
            this.cmbEvapDatasource = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbEvapTS = new System.Windows.Forms.ComboBox();
            this.tabPageWindSpeed = new DevExpress.XtraTab.XtraTabPage();
            this.gridWindSpeed = new DevExpress.XtraGrid.GridControl();
            this.gridViewWindSpeed = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.optWindSpeedMonthAvg = new System.Windows.Forms.RadioButton();
            this.optWindSpeedFile = new System.Windows.Forms.RadioButton();
            this.tabPageSnowMelt = new DevExpress.XtraTab.XtraTabPage();
            this.gridSnowMelt = new System.Windows.Forms.PropertyGrid();
            this.tabPageAreaDepletion = new DevExpress.XtraTab.XtraTabPage();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnNoDeplection = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnImpervious = new System.Windows.Forms.ToolStripButton();
            this.btnPervious = new System.Windows.Forms.ToolStripButton();
            this.gridDepletion = new DevExpress.XtraGrid.GridControl();
            this.gridViewDepletion = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.tabPageAjustments = new DevExpress.XtraTab.XtraTabPage();
            this.gridAjustment = new DevExpress.XtraGrid.GridControl();
            this.gridViewAjustment = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolWashoff = new System.Windows.Forms.ToolStrip();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            ((System.ComponentModel.ISupportInitialize)(this.tab)).BeginInit();
            this.tab.SuspendLayout();
            this.tabPageTemperature.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.tabPageEvaperation.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridEvapMonthAvg)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewEvapMonthAvg)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridEvapClimateFile)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewEvapClimateFile)).BeginInit();
            this.tabPageWindSpeed.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridWindSpeed)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewWindSpeed)).BeginInit();
            this.tabPageSnowMelt.SuspendLayout();
            this.tabPageAreaDepletion.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridDepletion)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewDepletion)).BeginInit();
            this.tabPageAjustments.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridAjustment)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewAjustment)).BeginInit();
            this.toolWashoff.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(509, 457);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(94, 29);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnCancel.Location = new System.Drawing.Point(15, 456);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(94, 29);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // tab
            // 
            this.tab.Location = new System.Drawing.Point(15, 3);
            this.tab.Name = "tab";
            this.tab.Padding = new System.Windows.Forms.Padding(5);
            this.tab.SelectedTabPage = this.tabPageTemperature;
            this.tab.Size = new System.Drawing.Size(588, 443);
            this.tab.TabIndex = 5;
            this.tab.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.tabPageTemperature,
            this.tabPageEvaperation,
            this.tabPageWindSpeed,
            this.tabPageSnowMelt,
            this.tabPageAreaDepletion,
            this.tabPageAjustments});
            // 
            // tabPageTemperature
            // 
            this.tabPageTemperature.Controls.Add(this.groupBox1);
            this.tabPageTemperature.Name = "tabPageTemperature";
            this.tabPageTemperature.Size = new System.Drawing.Size(586, 413);
            this.tabPageTemperature.Text = "Temperature";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.label3);
            this.groupBox1.Controls.Add(this.groupBox2);
            this.groupBox1.Controls.Add(this.txtTempStartReading);
            this.groupBox1.Controls.Add(this.chkTempStartReading);
            this.groupBox1.Controls.Add(this.btnBrowse);
            this.groupBox1.Controls.Add(this.txtTempFile);
            this.groupBox1.Controls.Add(this.optTimeFile);
            this.groupBox1.Controls.Add(this.cmbTempTimeseries);
            this.groupBox1.Controls.Add(this.optTempTimeseries);
            this.groupBox1.Controls.Add(this.optTempNoData);
            this.groupBox1.Location = new System.Drawing.Point(14, 17);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(557, 374);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Temperature Datasource";
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(414, 175);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(87, 16);
            this.label3.TabIndex = 12;
            this.label3.Text = "(mm/dd/yyyy)";
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.optTempUnitFahrenheit);
            this.groupBox2.Controls.Add(this.optTempUnitCelsius);
            this.groupBox2.Controls.Add(this.optTempUnitTenth);
            this.groupBox2.Location = new System.Drawing.Point(62, 214);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(345, 134);
            this.groupBox2.TabIndex = 11;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Temperature Units for GHCN Files";
            // 
            // optTempUnitFahrenheit
            // 
            this.optTempUnitFahrenheit.AutoSize = true;
            this.optTempUnitFahrenheit.Location = new System.Drawing.Point(25, 83);
            this.optTempUnitFahrenheit.Name = "optTempUnitFahrenheit";
            this.optTempUnitFahrenheit.Size = new System.Drawing.Size(140, 20);
            this.optTempUnitFahrenheit.TabIndex = 2;
            this.optTempUnitFahrenheit.TabStop = true;
            this.optTempUnitFahrenheit.Text = "Degrees Fahrenheit";
            this.optTempUnitFahrenheit.UseVisualStyleBackColor = true;
            // 
            // optTempUnitCelsius
            // 
            this.optTempUnitCelsius.AutoSize = true;
            this.optTempUnitCelsius.Location = new System.Drawing.Point(25, 57);
            this.optTempUnitCelsius.Name = "optTempUnitCelsius";
            this.optTempUnitCelsius.Size = new System.Drawing.Size(119, 20);
            this.optTempUnitCelsius.TabIndex = 1;
            this.optTempUnitCelsius.TabStop = true;
            this.optTempUnitCelsius.Text = "Degrees Celsius";
            this.optTempUnitCelsius.UseVisualStyleBackColor = true;
            // 
            // optTempUnitTenth
            // 
            this.optTempUnitTenth.AutoSize = true;
            this.optTempUnitTenth.Location = new System.Drawing.Point(25, 31);
            this.optTempUnitTenth.Name = "optTempUnitTenth";
            this.optTempUnitTenth.Size = new System.Drawing.Size(177, 20);
            this.optTempUnitTenth.TabIndex = 0;
            this.optTempUnitTenth.TabStop = true;
            this.optTempUnitTenth.Text = "Tenths of Degrees Celsius";
            this.optTempUnitTenth.UseVisualStyleBackColor = true;
            // 
            // txtTempStartReading
            // 
            this.txtTempStartReading.Location = new System.Drawing.Point(244, 172);
            this.txtTempStartReading.Name = "txtTempStartReading";
            this.txtTempStartReading.Size = new System.Drawing.Size(163, 23);
            this.txtTempStartReading.TabIndex = 10;
            // 
            // chkTempStartReading
            // 
            this.chkTempStartReading.AutoSize = true;
            this.chkTempStartReading.Location = new System.Drawing.Point(62, 174);
            this.chkTempStartReading.Name = "chkTempStartReading";
            this.chkTempStartReading.Size = new System.Drawing.Size(145, 20);
            this.chkTempStartReading.TabIndex = 9;
            this.chkTempStartReading.Text = "Start reading file at:";
            this.chkTempStartReading.UseVisualStyleBackColor = true;
            // 
            // btnBrowse
            // 
            this.btnBrowse.Location = new System.Drawing.Point(462, 127);
            this.btnBrowse.Name = "btnBrowse";
            this.btnBrowse.Size = new System.Drawing.Size(84, 31);
            this.btnBrowse.TabIndex = 8;
            this.btnBrowse.Text = "Browse...";
            this.btnBrowse.UseVisualStyleBackColor = true;
            this.btnBrowse.Click += new System.EventHandler(this.btnBrowse_Click);
            // 
            // txtTempFile
            // 
            this.txtTempFile.Location = new System.Drawing.Point(62, 131);
            this.txtTempFile.Name = "txtTempFile";
            this.txtTempFile.Size = new System.Drawing.Size(394, 23);
            this.txtTempFile.TabIndex = 4;
            // 
            // optTimeFile
            // 
            this.optTimeFile.AutoSize = true;
            this.optTimeFile.Location = new System.Drawing.Point(23, 105);
            this.optTimeFile.Name = "optTimeFile";
            this.optTimeFile.Size = new System.Drawing.Size(145, 20);
            this.optTimeFile.TabIndex = 3;
            this.optTimeFile.TabStop = true;
            this.optTimeFile.Text = "External climate file:";
            this.optTimeFile.UseVisualStyleBackColor = true;
            // 
            // cmbTempTimeseries
            // 
            this.cmbTempTimeseries.FormattingEnabled = true;
            this.cmbTempTimeseries.Location = new System.Drawing.Point(244, 67);
            this.cmbTempTimeseries.Name = "cmbTempTimeseries";
            this.cmbTempTimeseries.Size = new System.Drawing.Size(302, 24);
            this.cmbTempTimeseries.TabIndex = 2;
            // 
            // optTempTimeseries
            // 
            this.optTempTimeseries.AutoSize = true;
            this.optTempTimeseries.Location = new System.Drawing.Point(23, 68);
            this.optTempTimeseries.Name = "optTempTimeseries";
            this.optTempTimeseries.Size = new System.Drawing.Size(100, 20);
            this.optTempTimeseries.TabIndex = 1;
            this.optTempTimeseries.TabStop = true;
            this.optTempTimeseries.Text = "Time series:";
            this.optTempTimeseries.UseVisualStyleBackColor = true;
            // 
            // optTempNoData
            // 
            this.optTempNoData.AutoSize = true;
            this.optTempNoData.Location = new System.Drawing.Point(23, 33);
            this.optTempNoData.Name = "optTempNoData";
            this.optTempNoData.Size = new System.Drawing.Size(72, 20);
            this.optTempNoData.TabIndex = 0;
            this.optTempNoData.TabStop = true;
            this.optTempNoData.Text = "No data";
            this.optTempNoData.UseVisualStyleBackColor = true;
            // 
            // tabPageEvaperation
            // 
            this.tabPageEvaperation.Controls.Add(this.chkEvapDryPeriod);
            this.tabPageEvaperation.Controls.Add(this.cmbEvapPattern);
            this.tabPageEvaperation.Controls.Add(this.label2);
            this.tabPageEvaperation.Controls.Add(this.gridEvapMonthAvg);
            this.tabPageEvaperation.Controls.Add(this.gridEvapClimateFile);
            this.tabPageEvaperation.Controls.Add(this.txtEvapConstant);
            this.tabPageEvaperation.Controls.Add(this.lblEvapTitle);
            this.tabPageEvaperation.Controls.Add(this.cmbEvapDatasource);
            this.tabPageEvaperation.Controls.Add(this.label1);
            this.tabPageEvaperation.Controls.Add(this.cmbEvapTS);
            this.tabPageEvaperation.Name = "tabPageEvaperation";
            this.tabPageEvaperation.Size = new System.Drawing.Size(586, 413);
            this.tabPageEvaperation.Text = "Evaporation";
            // 
            // chkEvapDryPeriod
            // 
            this.chkEvapDryPeriod.AutoSize = true;
            this.chkEvapDryPeriod.Location = new System.Drawing.Point(17, 369);
            this.chkEvapDryPeriod.Name = "chkEvapDryPeriod";
            this.chkEvapDryPeriod.Size = new System.Drawing.Size(221, 20);
            this.chkEvapDryPeriod.TabIndex = 32;
            this.chkEvapDryPeriod.Text = "Evaporate only during dry periods";
            this.chkEvapDryPeriod.UseVisualStyleBackColor = true;
            // 
            // cmbEvapPattern
            // 
            this.cmbEvapPattern.FormattingEnabled = true;
            this.cmbEvapPattern.Location = new System.Drawing.Point(318, 347);
            this.cmbEvapPattern.Name = "cmbEvapPattern";
            this.cmbEvapPattern.Size = new System.Drawing.Size(151, 24);
            this.cmbEvapPattern.TabIndex = 31;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(17, 350);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(251, 16);
            this.label2.TabIndex = 30;
            this.label2.Text = "Monthly soil recoverage pattern (optional):";
            // 
            // gridEvapMonthAvg
            // 
            this.gridEvapMonthAvg.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridEvapMonthAvg.Location = new System.Drawing.Point(17, 86);
            this.gridEvapMonthAvg.MainView = this.gridViewEvapMonthAvg;
            this.gridEvapMonthAvg.Margin = new System.Windows.Forms.Padding(4);
            this.gridEvapMonthAvg.Name = "gridEvapMonthAvg";
            this.gridEvapMonthAvg.Size = new System.Drawing.Size(452, 254);
            this.gridEvapMonthAvg.TabIndex = 29;
            this.gridEvapMonthAvg.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewEvapMonthAvg});
            // 
            // gridViewEvapMonthAvg
            // 
            this.gridViewEvapMonthAvg.DetailHeight = 431;
            this.gridViewEvapMonthAvg.GridControl = this.gridEvapMonthAvg;
            this.gridViewEvapMonthAvg.Name = "gridViewEvapMonthAvg";
            // 
            // gridEvapClimateFile
            // 
            this.gridEvapClimateFile.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridEvapClimateFile.Location = new System.Drawing.Point(17, 86);
            this.gridEvapClimateFile.MainView = this.gridViewEvapClimateFile;
            this.gridEvapClimateFile.Margin = new System.Windows.Forms.Padding(4);
            this.gridEvapClimateFile.Name = "gridEvapClimateFile";
            this.gridEvapClimateFile.Size = new System.Drawing.Size(452, 254);
            this.gridEvapClimateFile.TabIndex = 28;
            this.gridEvapClimateFile.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewEvapClimateFile});
            // 
            // gridViewEvapClimateFile
            // 
            this.gridViewEvapClimateFile.DetailHeight = 431;
            this.gridViewEvapClimateFile.GridControl = this.gridEvapClimateFile;
            this.gridViewEvapClimateFile.Name = "gridViewEvapClimateFile";
            // 
            // txtEvapConstant
            // 
            this.txtEvapConstant.Location = new System.Drawing.Point(227, 52);
            this.txtEvapConstant.Name = "txtEvapConstant";
            this.txtEvapConstant.Size = new System.Drawing.Size(125, 23);
            this.txtEvapConstant.TabIndex = 8;
            // 
            // lblEvapTitle
            // 
            this.lblEvapTitle.AutoSize = true;
            this.lblEvapTitle.Location = new System.Drawing.Point(17, 55);
            this.lblEvapTitle.Name = "lblEvapTitle";
            this.lblEvapTitle.Size = new System.Drawing.Size(159, 16);
            this.lblEvapTitle.TabIndex = 7;
            this.lblEvapTitle.Text = "Daily evaperation (in/day):";
            // 
            // cmbEvapDatasource
            // 
            this.cmbEvapDatasource.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbEvapDatasource.FormattingEnabled = true;
            this.cmbEvapDatasource.Location = new System.Drawing.Point(227, 13);
            this.cmbEvapDatasource.Name = "cmbEvapDatasource";
            this.cmbEvapDatasource.Size = new System.Drawing.Size(242, 24);
            this.cmbEvapDatasource.TabIndex = 6;
            this.cmbEvapDatasource.SelectedIndexChanged += new System.EventHandler(this.cmbEvapDatasource_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(17, 16);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(146, 16);
            this.label1.TabIndex = 5;
            this.label1.Text = "Evaperation datasource:";
            // 
            // cmbEvapTS
            // 
            this.cmbEvapTS.FormattingEnabled = true;
            this.cmbEvapTS.Location = new System.Drawing.Point(227, 55);
            this.cmbEvapTS.Name = "cmbEvapTS";
            this.cmbEvapTS.Size = new System.Drawing.Size(242, 24);
            this.cmbEvapTS.TabIndex = 9;
            // 
            // tabPageWindSpeed
            // 
            this.tabPageWindSpeed.Controls.Add(this.gridWindSpeed);
            this.tabPageWindSpeed.Controls.Add(this.optWindSpeedMonthAvg);
            this.tabPageWindSpeed.Controls.Add(this.optWindSpeedFile);
            this.tabPageWindSpeed.Name = "tabPageWindSpeed";
            this.tabPageWindSpeed.Size = new System.Drawing.Size(586, 413);
            this.tabPageWindSpeed.Text = "Wind Speed";
            // 
            // gridWindSpeed
            // 
            this.gridWindSpeed.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridWindSpeed.Location = new System.Drawing.Point(54, 88);
            this.gridWindSpeed.MainView = this.gridViewWindSpeed;
            this.gridWindSpeed.Margin = new System.Windows.Forms.Padding(4);
            this.gridWindSpeed.Name = "gridWindSpeed";
            this.gridWindSpeed.Size = new System.Drawing.Size(509, 301);
            this.gridWindSpeed.TabIndex = 30;
            this.gridWindSpeed.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewWindSpeed});
            // 
            // gridViewWindSpeed
            // 
            this.gridViewWindSpeed.DetailHeight = 431;
            this.gridViewWindSpeed.GridControl = this.gridWindSpeed;
            this.gridViewWindSpeed.Name = "gridViewWindSpeed";
            // 
            // optWindSpeedMonthAvg
            // 
            this.optWindSpeedMonthAvg.AutoSize = true;
            this.optWindSpeedMonthAvg.Location = new System.Drawing.Point(29, 61);
            this.optWindSpeedMonthAvg.Name = "optWindSpeedMonthAvg";
            this.optWindSpeedMonthAvg.Size = new System.Drawing.Size(193, 20);
            this.optWindSpeedMonthAvg.TabIndex = 7;
            this.optWindSpeedMonthAvg.TabStop = true;
            this.optWindSpeedMonthAvg.Text = "Use monthly averages (mph)";
            this.optWindSpeedMonthAvg.UseVisualStyleBackColor = true;
            // 
            // optWindSpeedFile
            // 
            this.optWindSpeedFile.AutoSize = true;
            this.optWindSpeedFile.Location = new System.Drawing.Point(29, 26);
            this.optWindSpeedFile.Name = "optWindSpeedFile";
            this.optWindSpeedFile.Size = new System.Drawing.Size(144, 20);
            this.optWindSpeedFile.TabIndex = 6;
            this.optWindSpeedFile.TabStop = true;
            this.optWindSpeedFile.Text = "Use climate file data";
            this.optWindSpeedFile.UseVisualStyleBackColor = true;
            // 
            // tabPageSnowMelt
            // 
            this.tabPageSnowMelt.Controls.Add(this.gridSnowMelt);
            this.tabPageSnowMelt.Name = "tabPageSnowMelt";
            this.tabPageSnowMelt.Padding = new System.Windows.Forms.Padding(10, 5, 10, 10);
            this.tabPageSnowMelt.Size = new System.Drawing.Size(586, 413);
            this.tabPageSnowMelt.Text = "Snow Melt";
            // 
            // gridSnowMelt
            // 
            this.gridSnowMelt.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridSnowMelt.Location = new System.Drawing.Point(10, 5);
            this.gridSnowMelt.Name = "gridSnowMelt";
            this.gridSnowMelt.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            this.gridSnowMelt.Size = new System.Drawing.Size(566, 398);
            this.gridSnowMelt.TabIndex = 3;
            // 
            // tabPageAreaDepletion
            // 
            this.tabPageAreaDepletion.Controls.Add(this.groupBox3);
            this.tabPageAreaDepletion.Name = "tabPageAreaDepletion";
            this.tabPageAreaDepletion.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageAreaDepletion.Size = new System.Drawing.Size(586, 413);
            this.tabPageAreaDepletion.Text = "Area Depletion";
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.toolStrip1);
            this.groupBox3.Controls.Add(this.gridDepletion);
            this.groupBox3.Location = new System.Drawing.Point(24, 8);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(545, 383);
            this.groupBox3.TabIndex = 0;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Fraction of Area Covered by Snow";
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnNoDeplection,
            this.toolStripSeparator1,
            this.btnImpervious,
            this.btnPervious});
            this.toolStrip1.Location = new System.Drawing.Point(3, 19);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(539, 27);
            this.toolStrip1.TabIndex = 29;
            this.toolStrip1.Text = "toolStrip2";
            // 
            // btnNoDeplection
            // 
            this.btnNoDeplection.Image = ((System.Drawing.Image)(resources.GetObject("btnNoDeplection.Image")));
            this.btnNoDeplection.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnNoDeplection.Name = "btnNoDeplection";
            this.btnNoDeplection.Size = new System.Drawing.Size(123, 24);
            this.btnNoDeplection.Text = "No Depletion";
            this.btnNoDeplection.Click += new System.EventHandler(this.btnNoDeplection_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnImpervious
            // 
            this.btnImpervious.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnImpervious.Image = ((System.Drawing.Image)(resources.GetObject("btnImpervious.Image")));
            this.btnImpervious.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnImpervious.Name = "btnImpervious";
            this.btnImpervious.Size = new System.Drawing.Size(184, 24);
            this.btnImpervious.Text = "Natural Area (Impervious)";
            this.btnImpervious.Click += new System.EventHandler(this.btnImpervious_Click);
            // 
            // btnPervious
            // 
            this.btnPervious.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Text;
            this.btnPervious.Image = ((System.Drawing.Image)(resources.GetObject("btnPervious.Image")));
            this.btnPervious.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPervious.Name = "btnPervious";
            this.btnPervious.Size = new System.Drawing.Size(165, 24);
            this.btnPervious.Text = "Natural Area (Pervious)";
            this.btnPervious.ToolTipText = "Natural Area (Pervious)";
            this.btnPervious.Click += new System.EventHandler(this.btnPervious_Click);
            // 
            // gridDepletion
            // 
            this.gridDepletion.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridDepletion.Location = new System.Drawing.Point(19, 50);
            this.gridDepletion.MainView = this.gridViewDepletion;
            this.gridDepletion.Margin = new System.Windows.Forms.Padding(4);
            this.gridDepletion.Name = "gridDepletion";
            this.gridDepletion.Size = new System.Drawing.Size(507, 313);
            this.gridDepletion.TabIndex = 28;
            this.gridDepletion.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewDepletion});
            // 
            // gridViewDepletion
            // 
            this.gridViewDepletion.DetailHeight = 431;
            this.gridViewDepletion.GridControl = this.gridDepletion;
            this.gridViewDepletion.Name = "gridViewDepletion";
            // 
            // tabPageAjustments
            // 
            this.tabPageAjustments.Controls.Add(this.gridAjustment);
            this.tabPageAjustments.Controls.Add(this.toolWashoff);
            this.tabPageAjustments.Name = "tabPageAjustments";
            this.tabPageAjustments.Padding = new System.Windows.Forms.Padding(5);
            this.tabPageAjustments.Size = new System.Drawing.Size(586, 413);
            this.tabPageAjustments.Text = "Adjustments";
            // 
            // gridAjustment
            // 
            this.gridAjustment.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridAjustment.Location = new System.Drawing.Point(5, 32);
            this.gridAjustment.MainView = this.gridViewAjustment;
            this.gridAjustment.Margin = new System.Windows.Forms.Padding(4);
            this.gridAjustment.Name = "gridAjustment";
            this.gridAjustment.Size = new System.Drawing.Size(572, 372);
            this.gridAjustment.TabIndex = 28;
            this.gridAjustment.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewAjustment});
            // 
            // gridViewAjustment
            // 
            this.gridViewAjustment.DetailHeight = 431;
            this.gridViewAjustment.GridControl = this.gridAjustment;
            this.gridViewAjustment.Name = "gridViewAjustment";
            // 
            // toolWashoff
            // 
            this.toolWashoff.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolWashoff.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnClear});
            this.toolWashoff.Location = new System.Drawing.Point(5, 5);
            this.toolWashoff.Name = "toolWashoff";
            this.toolWashoff.Size = new System.Drawing.Size(576, 27);
            this.toolWashoff.TabIndex = 27;
            this.toolWashoff.Text = "toolStrip2";
            // 
            // btnClear
            // 
            this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
            this.btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(67, 24);
            this.btnClear.Text = "Clear";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // frmClimatology
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(614, 494);
            this.Controls.Add(this.tab);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmClimatology";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Climatology";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmClimatology_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.tab)).EndInit();
            this.tab.ResumeLayout(false);
            this.tabPageTemperature.ResumeLayout(false);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.tabPageEvaperation.ResumeLayout(false);
            this.tabPageEvaperation.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridEvapMonthAvg)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewEvapMonthAvg)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridEvapClimateFile)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewEvapClimateFile)).EndInit();
            this.tabPageWindSpeed.ResumeLayout(false);
            this.tabPageWindSpeed.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridWindSpeed)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewWindSpeed)).EndInit();
            this.tabPageSnowMelt.ResumeLayout(false);
            this.tabPageAreaDepletion.ResumeLayout(false);
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridDepletion)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewDepletion)).EndInit();
            this.tabPageAjustments.ResumeLayout(false);
            this.tabPageAjustments.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridAjustment)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewAjustment)).EndInit();
            this.toolWashoff.ResumeLayout(false);
            this.toolWashoff.PerformLayout();
            this.ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private DevExpress.XtraTab.XtraTabControl tab;
        private DevExpress.XtraTab.XtraTabPage tabPageSnowMelt;
        private DevExpress.XtraTab.XtraTabPage tabPageAreaDepletion;
        private DevExpress.XtraTab.XtraTabPage tabPageAjustments;
        private System.Windows.Forms.PropertyGrid gridSnowMelt;
        private DevExpress.XtraGrid.GridControl gridAjustment;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewAjustment;
        private System.Windows.Forms.ToolStrip toolWashoff;
        private System.Windows.Forms.ToolStripButton btnClear;
        private DevExpress.XtraTab.XtraTabPage tabPageTemperature;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton optTempNoData;
        private System.Windows.Forms.TextBox txtTempFile;
        private System.Windows.Forms.RadioButton optTimeFile;
        private System.Windows.Forms.ComboBox cmbTempTimeseries;
        private System.Windows.Forms.RadioButton optTempTimeseries;
        private System.Windows.Forms.CheckBox chkTempStartReading;
        private System.Windows.Forms.Button btnBrowse;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton optTempUnitFahrenheit;
        private System.Windows.Forms.RadioButton optTempUnitCelsius;
        private System.Windows.Forms.RadioButton optTempUnitTenth;
        private System.Windows.Forms.TextBox txtTempStartReading;
        private DevExpress.XtraTab.XtraTabPage tabPageEvaperation;
        private System.Windows.Forms.TextBox txtEvapConstant;
        private System.Windows.Forms.Label lblEvapTitle;
        private System.Windows.Forms.ComboBox cmbEvapDatasource;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbEvapTS;
        private DevExpress.XtraGrid.GridControl gridEvapClimateFile;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewEvapClimateFile;
        private DevExpress.XtraGrid.GridControl gridEvapMonthAvg;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewEvapMonthAvg;
        private System.Windows.Forms.CheckBox chkEvapDryPeriod;
        private System.Windows.Forms.ComboBox cmbEvapPattern;
        private System.Windows.Forms.Label label2;
        private DevExpress.XtraTab.XtraTabPage tabPageWindSpeed;
        private System.Windows.Forms.RadioButton optWindSpeedFile;
        private DevExpress.XtraGrid.GridControl gridWindSpeed;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewWindSpeed;
        private System.Windows.Forms.RadioButton optWindSpeedMonthAvg;
        private System.Windows.Forms.GroupBox groupBox3;
        private DevExpress.XtraGrid.GridControl gridDepletion;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewDepletion;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnNoDeplection;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnImpervious;
        private System.Windows.Forms.ToolStripButton btnPervious;
    }
}
