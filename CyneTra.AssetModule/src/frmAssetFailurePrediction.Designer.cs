namespace CyneTra.AssetModule
{
    partial class frmAssetFailurePrediction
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAssetFailurePrediction));
            this.wizd = new DevExpress.XtraWizard.WizardControl();
            this.welcomeWizardPage1 = new DevExpress.XtraWizard.WelcomeWizardPage();
            this.opt30Years = new System.Windows.Forms.RadioButton();
            this.opt20Years = new System.Windows.Forms.RadioButton();
            this.opt15Years = new System.Windows.Forms.RadioButton();
            this.chkRecreate = new System.Windows.Forms.CheckBox();
            this.opt10Years = new System.Windows.Forms.RadioButton();
            this.opt5Years = new System.Windows.Forms.RadioButton();
            this.completionWizardPage1 = new DevExpress.XtraWizard.CompletionWizardPage();
            this.chart = new DevExpress.XtraCharts.ChartControl();
            this.wizardPage1 = new DevExpress.XtraWizard.WizardPage();
            this.grid = new DevExpress.XtraGrid.GridControl();
            this.gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip3 = new System.Windows.Forms.ToolStrip();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnMap = new System.Windows.Forms.ToolStripButton();
            this.btnCopy = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            ((System.ComponentModel.ISupportInitialize)(this.wizd)).BeginInit();
            this.wizd.SuspendLayout();
            this.welcomeWizardPage1.SuspendLayout();
            this.completionWizardPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.chart)).BeginInit();
            this.wizardPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).BeginInit();
            this.toolStrip3.SuspendLayout();
            this.SuspendLayout();
            // 
            // wizd
            // 
            this.wizd.Controls.Add(this.welcomeWizardPage1);
            this.wizd.Controls.Add(this.completionWizardPage1);
            this.wizd.Controls.Add(this.wizardPage1);
            this.wizd.Dock = System.Windows.Forms.DockStyle.Fill;
            this.wizd.ImageOptions.Image = ((System.Drawing.Image)(resources.GetObject("wizd.ImageOptions.Image")));
            this.wizd.ImageOptions.ImageWidth = 247;
            this.wizd.ImageOptions.Layout = System.Windows.Forms.ImageLayout.Center;
            this.wizd.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.wizd.MinimumSize = new System.Drawing.Size(133, 154);
            this.wizd.Name = "wizd";
            this.wizd.Pages.AddRange(new DevExpress.XtraWizard.BaseWizardPage[] {
            this.welcomeWizardPage1,
            this.wizardPage1,
            this.completionWizardPage1});
            this.wizd.Size = new System.Drawing.Size(955, 608);
            this.wizd.FinishClick += new System.ComponentModel.CancelEventHandler(this.wizd_FinishClick);
            this.wizd.NextClick += new DevExpress.XtraWizard.WizardCommandButtonClickEventHandler(this.wizd_NextClick);
            // 
            // welcomeWizardPage1
            // 
            this.welcomeWizardPage1.Controls.Add(this.opt30Years);
            this.welcomeWizardPage1.Controls.Add(this.opt20Years);
            this.welcomeWizardPage1.Controls.Add(this.opt15Years);
            this.welcomeWizardPage1.Controls.Add(this.chkRecreate);
            this.welcomeWizardPage1.Controls.Add(this.opt10Years);
            this.welcomeWizardPage1.Controls.Add(this.opt5Years);
            this.welcomeWizardPage1.IntroductionText = "Please choose a time line to predict the failures of your assets based on the machine learning model.";
            this.welcomeWizardPage1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.welcomeWizardPage1.Name = "welcomeWizardPage1";
            this.welcomeWizardPage1.Size = new System.Drawing.Size(668, 444);
            this.welcomeWizardPage1.Text = "Failure Prediction";
            // 
            // opt30Years
            // 
            this.opt30Years.AutoSize = true;
            this.opt30Years.Location = new System.Drawing.Point(4, 190);
            this.opt30Years.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.opt30Years.Name = "opt30Years";
            this.opt30Years.Size = new System.Drawing.Size(84, 24);
            this.opt30Years.TabIndex = 5;
            this.opt30Years.Text = "30 years";
            this.opt30Years.UseVisualStyleBackColor = true;
            // 
            // opt20Years
            // 
            this.opt20Years.AutoSize = true;
            this.opt20Years.Location = new System.Drawing.Point(4, 156);
            this.opt20Years.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.opt20Years.Name = "opt20Years";
            this.opt20Years.Size = new System.Drawing.Size(84, 24);
            this.opt20Years.TabIndex = 4;
            this.opt20Years.Text = "20 years";
            this.opt20Years.UseVisualStyleBackColor = true;
            // 
            // opt15Years
            // 
            this.opt15Years.AutoSize = true;
            this.opt15Years.Location = new System.Drawing.Point(4, 122);
            this.opt15Years.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.opt15Years.Name = "opt15Years";
            this.opt15Years.Size = new System.Drawing.Size(84, 24);
            this.opt15Years.TabIndex = 3;
            this.opt15Years.Text = "15 years";
            this.opt15Years.UseVisualStyleBackColor = true;
            // 
            // chkRecreate
            // 
            this.chkRecreate.AutoSize = true;
            this.chkRecreate.Location = new System.Drawing.Point(4, 279);
            this.chkRecreate.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.chkRecreate.Name = "chkRecreate";
            this.chkRecreate.Size = new System.Drawing.Size(172, 24);
            this.chkRecreate.TabIndex = 2;
            this.chkRecreate.Text = "Re-create Predictions";
            this.chkRecreate.UseVisualStyleBackColor = true;
            // 
            // opt10Years
            // 
            this.opt10Years.AutoSize = true;
            this.opt10Years.Checked = true;
            this.opt10Years.Location = new System.Drawing.Point(4, 88);
            this.opt10Years.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.opt10Years.Name = "opt10Years";
            this.opt10Years.Size = new System.Drawing.Size(84, 24);
            this.opt10Years.TabIndex = 1;
            this.opt10Years.TabStop = true;
            this.opt10Years.Text = "10 years";
            this.opt10Years.UseVisualStyleBackColor = true;
            // 
            // opt5Years
            // 
            this.opt5Years.AutoSize = true;
            this.opt5Years.Location = new System.Drawing.Point(4, 54);
            this.opt5Years.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.opt5Years.Name = "opt5Years";
            this.opt5Years.Size = new System.Drawing.Size(76, 24);
            this.opt5Years.TabIndex = 0;
            this.opt5Years.Text = "5 years";
            this.opt5Years.UseVisualStyleBackColor = true;
            // 
            // completionWizardPage1
            // 
            this.completionWizardPage1.Controls.Add(this.chart);
            this.completionWizardPage1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.completionWizardPage1.Name = "completionWizardPage1";
            this.completionWizardPage1.Size = new System.Drawing.Size(668, 444);
            this.completionWizardPage1.Text = "Failure Prediction Summary";
            // 
            // chart
            // 
            this.chart.Dock = System.Windows.Forms.DockStyle.Fill;
            this.chart.Legend.Name = "Default Legend";
            this.chart.Location = new System.Drawing.Point(0, 0);
            this.chart.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.chart.Name = "chart";
            this.chart.SeriesSerializable = new DevExpress.XtraCharts.Series[0];
            this.chart.Size = new System.Drawing.Size(668, 444);
            this.chart.TabIndex = 0;
            // 
            // wizardPage1
            // 
            this.wizardPage1.Controls.Add(this.grid);
            this.wizardPage1.Controls.Add(this.toolStrip3);
            this.wizardPage1.DescriptionText = "";
            this.wizardPage1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.wizardPage1.Name = "wizardPage1";
            this.wizardPage1.Size = new System.Drawing.Size(915, 430);
            this.wizardPage1.Text = "Failure Prediction Results";
            // 
            // grid
            // 
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.grid.Location = new System.Drawing.Point(0, 27);
            this.grid.MainView = this.gridView;
            this.grid.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(915, 403);
            this.grid.TabIndex = 23;
            this.grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView});
            // 
            // gridView
            // 
            this.gridView.DetailHeight = 437;
            this.gridView.GridControl = this.grid;
            this.gridView.Name = "gridView";
            // 
            // toolStrip3
            // 
            this.toolStrip3.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip3.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnCopy,
            this.toolStripSeparator1,
            this.btnZoom,
            this.btnMap});
            this.toolStrip3.Location = new System.Drawing.Point(0, 0);
            this.toolStrip3.Name = "toolStrip3";
            this.toolStrip3.Size = new System.Drawing.Size(915, 27);
            this.toolStrip3.TabIndex = 24;
            this.toolStrip3.Text = "toolStrip3";
            // 
            // btnZoom
            // 
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(73, 24);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
            // 
            // btnMap
            // 
            this.btnMap.Image = ((System.Drawing.Image)(resources.GetObject("btnMap.Image")));
            this.btnMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMap.Name = "btnMap";
            this.btnMap.Size = new System.Drawing.Size(108, 24);
            this.btnMap.Text = "Color Code";
            this.btnMap.Click += new System.EventHandler(this.btnMap_Click);
            // 
            // btnCopy
            // 
            this.btnCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnCopy.Image")));
            this.btnCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnCopy.Name = "btnCopy";
            this.btnCopy.Size = new System.Drawing.Size(67, 24);
            this.btnCopy.Text = "Copy";
            this.btnCopy.Click += new System.EventHandler(this.btnCopy_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // frmAssetFailurePrediction
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(955, 608);
            this.Controls.Add(this.wizd);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.Name = "frmAssetFailurePrediction";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "AI Asset Failure Prediction";
            ((System.ComponentModel.ISupportInitialize)(this.wizd)).EndInit();
            this.wizd.ResumeLayout(false);
            this.welcomeWizardPage1.ResumeLayout(false);
            this.welcomeWizardPage1.PerformLayout();
            this.completionWizardPage1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.chart)).EndInit();
            this.wizardPage1.ResumeLayout(false);
            this.wizardPage1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView)).EndInit();
            this.toolStrip3.ResumeLayout(false);
            this.toolStrip3.PerformLayout();
            this.ResumeLayout(false);
        }

        private DevExpress.XtraWizard.WizardControl wizd;
        private DevExpress.XtraWizard.WelcomeWizardPage welcomeWizardPage1;
        private DevExpress.XtraWizard.CompletionWizardPage completionWizardPage1;
        private System.Windows.Forms.RadioButton opt10Years;
        private System.Windows.Forms.RadioButton opt5Years;
        private DevExpress.XtraCharts.ChartControl chart;
        private System.Windows.Forms.CheckBox chkRecreate;
        private DevExpress.XtraWizard.WizardPage wizardPage1;
        private DevExpress.XtraGrid.GridControl grid;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView;
        private System.Windows.Forms.ToolStrip toolStrip3;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.ToolStripButton btnMap;
        private System.Windows.Forms.RadioButton opt30Years;
        private System.Windows.Forms.RadioButton opt20Years;
        private System.Windows.Forms.RadioButton opt15Years;
        private System.Windows.Forms.ToolStripButton btnCopy;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
    }
}
