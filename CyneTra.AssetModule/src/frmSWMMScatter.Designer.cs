namespace CyneTra.AssetModule
{
    partial class frmSWMMScatter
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSWMMScatter));
            this.panel1 = new System.Windows.Forms.Panel();
            this.lstAssets = new System.Windows.Forms.ListBox();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.panel3 = new System.Windows.Forms.Panel();
            this.cmbEventWindow = new System.Windows.Forms.ComboBox();
            this.label4 = new System.Windows.Forms.Label();
            this.gridControl1 = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.btnLoad = new System.Windows.Forms.ToolStripButton();
            this.btnAdd = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtLowerPercent = new DevExpress.XtraEditors.TextEdit();
            this.txtUpperPrecent = new DevExpress.XtraEditors.TextEdit();
            this.label2 = new System.Windows.Forms.Label();
            this.optValue = new System.Windows.Forms.RadioButton();
            this.optPercent = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.txtUpperValue = new System.Windows.Forms.TextBox();
            this.txtLowerValue = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.chart = new DevExpress.XtraCharts.ChartControl();
            this.chkLabel = new System.Windows.Forms.CheckBox();
            this.panel1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.panel3.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.toolStrip2.SuspendLayout();
            this.groupBox1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtLowerPercent.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtUpperPrecent.Properties)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
            this.SuspendLayout();
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.lstAssets);
            this.panel1.Controls.Add(this.toolStrip1);
            this.panel1.Controls.Add(this.panel3);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Left;
            this.panel1.Location = new System.Drawing.Point(10, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel1.Name = "panel1";
            this.panel1.Padding = new System.Windows.Forms.Padding(5, 0, 5, 0);
            this.panel1.Size = new System.Drawing.Size(354, 565);
            this.panel1.TabIndex = 21;
            // 
            // lstAssets
            // 
            this.lstAssets.Dock = System.Windows.Forms.DockStyle.Fill;
            this.lstAssets.FormattingEnabled = true;
            this.lstAssets.ItemHeight = 20;
            this.lstAssets.Location = new System.Drawing.Point(5, 427);
            this.lstAssets.Name = "lstAssets";
            this.lstAssets.Size = new System.Drawing.Size(344, 138);
            this.lstAssets.TabIndex = 5;
            this.lstAssets.SelectedIndexChanged += new System.EventHandler(this.lstAssets_SelectedIndexChanged);
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnZoom,
            this.btnOptions});
            this.toolStrip1.Location = new System.Drawing.Point(5, 400);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(344, 27);
            this.toolStrip1.TabIndex = 21;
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
            // btnOptions
            // 
            this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
            this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(85, 24);
            this.btnOptions.Text = "Options";
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // panel3
            // 
            this.panel3.Controls.Add(this.chkLabel);
            this.panel3.Controls.Add(this.cmbEventWindow);
            this.panel3.Controls.Add(this.label4);
            this.panel3.Controls.Add(this.gridControl1);
            this.panel3.Controls.Add(this.toolStrip2);
            this.panel3.Controls.Add(this.groupBox1);
            this.panel3.Controls.Add(this.label3);
            this.panel3.Dock = System.Windows.Forms.DockStyle.Top;
            this.panel3.Location = new System.Drawing.Point(5, 0);
            this.panel3.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel3.Name = "panel3";
            this.panel3.Size = new System.Drawing.Size(344, 400);
            this.panel3.TabIndex = 4;
            // 
            // cmbEventWindow
            // 
            this.cmbEventWindow.FormattingEnabled = true;
            this.cmbEventWindow.Location = new System.Drawing.Point(191, 129);
            this.cmbEventWindow.Name = "cmbEventWindow";
            this.cmbEventWindow.Size = new System.Drawing.Size(83, 28);
            this.cmbEventWindow.TabIndex = 44;
            this.cmbEventWindow.Visible = false;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(4, 137);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(110, 20);
            this.label4.TabIndex = 43;
            this.label4.Text = "Event windows:";
            // 
            // gridControl1
            // 
            this.gridControl1.Location = new System.Drawing.Point(4, 191);
            this.gridControl1.MainView = this.gridView1;
            this.gridControl1.Name = "gridControl1";
            this.gridControl1.Size = new System.Drawing.Size(337, 148);
            this.gridControl1.TabIndex = 44;
            this.gridControl1.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.GridControl = this.gridControl1;
            this.gridView1.Name = "gridView1";
            // 
            // toolStrip2
            // 
            this.toolStrip2.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnLoad,
            this.btnAdd,
            this.btnDelete,
            this.btnClear});
            this.toolStrip2.Location = new System.Drawing.Point(4, 161);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(204, 27);
            this.toolStrip2.TabIndex = 43;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnLoad
            // 
            this.btnLoad.Image = ((System.Drawing.Image)(resources.GetObject("btnLoad.Image")));
            this.btnLoad.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnLoad.Name = "btnLoad";
            this.btnLoad.Size = new System.Drawing.Size(66, 24);
            this.btnLoad.Text = "Load";
            this.btnLoad.Click += new System.EventHandler(this.btnLoad_Click);
            // 
            // btnAdd
            // 
            this.btnAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
            this.btnAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(29, 24);
            this.btnAdd.Text = "Add";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(29, 24);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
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
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtLowerPercent);
            this.groupBox1.Controls.Add(this.txtUpperPrecent);
            this.groupBox1.Controls.Add(this.label2);
            this.groupBox1.Controls.Add(this.optValue);
            this.groupBox1.Controls.Add(this.optPercent);
            this.groupBox1.Controls.Add(this.label1);
            this.groupBox1.Controls.Add(this.txtUpperValue);
            this.groupBox1.Controls.Add(this.txtLowerValue);
            this.groupBox1.Location = new System.Drawing.Point(3, 3);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(327, 124);
            this.groupBox1.TabIndex = 42;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Bounds";
            // 
            // txtLowerPercent
            // 
            this.txtLowerPercent.Location = new System.Drawing.Point(143, 88);
            this.txtLowerPercent.Name = "txtLowerPercent";
            this.txtLowerPercent.Size = new System.Drawing.Size(127, 22);
            this.txtLowerPercent.TabIndex = 37;
            // 
            // txtUpperPrecent
            // 
            this.txtUpperPrecent.Location = new System.Drawing.Point(144, 56);
            this.txtUpperPrecent.Name = "txtUpperPrecent";
            this.txtUpperPrecent.Size = new System.Drawing.Size(127, 22);
            this.txtUpperPrecent.TabIndex = 36;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(16, 88);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(99, 20);
            this.label2.TabIndex = 32;
            this.label2.Text = "Lower bound:";
            // 
            // optValue
            // 
            this.optValue.AutoSize = true;
            this.optValue.Location = new System.Drawing.Point(188, 26);
            this.optValue.Name = "optValue";
            this.optValue.Size = new System.Drawing.Size(66, 24);
            this.optValue.TabIndex = 1;
            this.optValue.TabStop = true;
            this.optValue.Text = "Value";
            this.optValue.UseVisualStyleBackColor = true;
            this.optValue.CheckedChanged += new System.EventHandler(this.optValue_CheckedChanged);
            // 
            // optPercent
            // 
            this.optPercent.AutoSize = true;
            this.optPercent.Location = new System.Drawing.Point(16, 26);
            this.optPercent.Name = "optPercent";
            this.optPercent.Size = new System.Drawing.Size(103, 24);
            this.optPercent.TabIndex = 0;
            this.optPercent.TabStop = true;
            this.optPercent.Text = "Percentage";
            this.optPercent.UseVisualStyleBackColor = true;
            this.optPercent.CheckedChanged += new System.EventHandler(this.optPercent_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(16, 53);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(100, 20);
            this.label1.TabIndex = 30;
            this.label1.Text = "Upper bound:";
            // 
            // txtUpperValue
            // 
            this.txtUpperValue.Location = new System.Drawing.Point(144, 52);
            this.txtUpperValue.Name = "txtUpperValue";
            this.txtUpperValue.Size = new System.Drawing.Size(127, 27);
            this.txtUpperValue.TabIndex = 34;
            // 
            // txtLowerValue
            // 
            this.txtLowerValue.Location = new System.Drawing.Point(144, 85);
            this.txtLowerValue.Name = "txtLowerValue";
            this.txtLowerValue.Size = new System.Drawing.Size(127, 27);
            this.txtLowerValue.TabIndex = 35;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(0, 374);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(206, 20);
            this.label3.TabIndex = 7;
            this.label3.Text = "Click asset ID to refresh graph";
            // 
            // chart
            // 
            this.chart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chart.Legend.Name = "Default Legend";
            this.chart.Location = new System.Drawing.Point(364, 0);
            this.chart.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.chart.Name = "chart";
            this.chart.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
            this.chart.Size = new System.Drawing.Size(708, 565);
            this.chart.TabIndex = 29;
            this.chart.CustomDrawSeriesPoint += new DevExpress.XtraCharts.CustomDrawSeriesPointEventHandler(this.chartResults_CustomDrawSeriesPoint);
            this.chart.MouseUp += new System.Windows.Forms.MouseEventHandler(this.chart_MouseUp);
            // 
            // chkLabel
            // 
            this.chkLabel.AutoSize = true;
            this.chkLabel.Location = new System.Drawing.Point(3, 345);
            this.chkLabel.Name = "chkLabel";
            this.chkLabel.Size = new System.Drawing.Size(188, 24);
            this.chkLabel.TabIndex = 45;
            this.chkLabel.Text = "Label event window IDs";
            this.chkLabel.UseVisualStyleBackColor = true;
            // 
            // frmSWMMScatter
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1082, 577);
            this.Controls.Add(this.chart);
            this.Controls.Add(this.panel1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmSWMMScatter";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Scatter Plot";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel3.ResumeLayout(false);
            this.panel3.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridControl1)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.txtLowerPercent.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.txtUpperPrecent.Properties)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Panel panel1;
        private DevExpress.XtraCharts.ChartControl chart;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.ListBox lstAssets;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton optValue;
        private System.Windows.Forms.RadioButton optPercent;
        private System.Windows.Forms.ComboBox cmbEventWindow;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtLowerValue;
        private System.Windows.Forms.TextBox txtUpperValue;
        private System.Windows.Forms.Label label2;
        private DevExpress.XtraEditors.TextEdit txtLowerPercent;
        private DevExpress.XtraEditors.TextEdit txtUpperPrecent;
        private DevExpress.XtraGrid.GridControl gridControl1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton btnLoad;
        private System.Windows.Forms.ToolStripButton btnAdd;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.ToolStripButton btnClear;
        private System.Windows.Forms.CheckBox chkLabel;
    }
}
