using System.ComponentModel;
using System.Windows.Forms;

namespace CyneTra.ModelModule {
	partial class frmAffectedCustomers {
		/// <summary>
		/// Required designer variable.
		/// </summary>
		private IContainer components = null;

		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		/// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
		protected override void Dispose(bool disposing) {
			if (disposing && components != null) {
				components.Dispose();
			}
			base.Dispose(disposing);
		}

		#region - Windows Form Designer generated code -

		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmAffectedCustomers));
            this.btnOK = new System.Windows.Forms.Button();
            this.panel1 = new System.Windows.Forms.Panel();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.gridIsolated = new DevExpress.XtraGrid.GridControl();
            this.gridViewIsolated = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.tabPage2 = new System.Windows.Forms.TabPage();
            this.gridLowPressure = new DevExpress.XtraGrid.GridControl();
            this.gridViewLowPressure = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnCopy = new System.Windows.Forms.ToolStripButton();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.panel1.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridIsolated)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewIsolated)).BeginInit();
            this.tabPage2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridLowPressure)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewLowPressure)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(326, 379);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(94, 29);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.tabControl1);
            this.panel1.Controls.Add(this.toolStrip1);
            this.panel1.Location = new System.Drawing.Point(14, 5);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(406, 368);
            this.panel1.TabIndex = 7;
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Controls.Add(this.tabPage2);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(0, 27);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(406, 341);
            this.tabControl1.TabIndex = 25;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.gridIsolated);
            this.tabPage1.Location = new System.Drawing.Point(4, 29);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(398, 308);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Isolated Customers";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // gridIsolated
            // 
            this.gridIsolated.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridIsolated.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridIsolated.Location = new System.Drawing.Point(3, 3);
            this.gridIsolated.MainView = this.gridViewIsolated;
            this.gridIsolated.Margin = new System.Windows.Forms.Padding(4);
            this.gridIsolated.Name = "gridIsolated";
            this.gridIsolated.Size = new System.Drawing.Size(392, 302);
            this.gridIsolated.TabIndex = 37;
            this.gridIsolated.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewIsolated});
            // 
            // gridViewIsolated
            // 
            this.gridViewIsolated.DetailHeight = 431;
            this.gridViewIsolated.GridControl = this.gridIsolated;
            this.gridViewIsolated.Name = "gridViewIsolated";
            this.gridViewIsolated.MasterRowExpanded += new DevExpress.XtraGrid.Views.Grid.CustomMasterRowEventHandler(this.gridViewIsolated_MasterRowExpanded);
            // 
            // tabPage2
            // 
            this.tabPage2.Controls.Add(this.gridLowPressure);
            this.tabPage2.Location = new System.Drawing.Point(4, 29);
            this.tabPage2.Name = "tabPage2";
            this.tabPage2.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage2.Size = new System.Drawing.Size(398, 308);
            this.tabPage2.TabIndex = 1;
            this.tabPage2.Text = "Low Pressure Customers";
            this.tabPage2.UseVisualStyleBackColor = true;
            // 
            // gridLowPressure
            // 
            this.gridLowPressure.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridLowPressure.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridLowPressure.Location = new System.Drawing.Point(3, 3);
            this.gridLowPressure.MainView = this.gridViewLowPressure;
            this.gridLowPressure.Margin = new System.Windows.Forms.Padding(4);
            this.gridLowPressure.Name = "gridLowPressure";
            this.gridLowPressure.Size = new System.Drawing.Size(392, 302);
            this.gridLowPressure.TabIndex = 38;
            this.gridLowPressure.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewLowPressure});
            // 
            // gridViewLowPressure
            // 
            this.gridViewLowPressure.DetailHeight = 431;
            this.gridViewLowPressure.GridControl = this.gridLowPressure;
            this.gridViewLowPressure.Name = "gridViewLowPressure";
            this.gridViewLowPressure.MasterRowExpanded += new DevExpress.XtraGrid.Views.Grid.CustomMasterRowEventHandler(this.gridViewLowPressure_MasterRowExpanded);
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnCopy,
            this.btnZoom});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(406, 27);
            this.toolStrip1.TabIndex = 24;
            this.toolStrip1.Text = "toolStrip1";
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
            // btnZoom
            // 
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(73, 24);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
            // 
            // frmAffectedCustomers
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(435, 419);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmAffectedCustomers";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Affected Customers";
            this.panel1.ResumeLayout(false);
            this.panel1.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridIsolated)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewIsolated)).EndInit();
            this.tabPage2.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.gridLowPressure)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewLowPressure)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);

		}

        #endregion
        private Button btnOK;
        private Panel panel1;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewIsolated;
        private DevExpress.XtraGrid.GridControl gridIsolated;
        private ToolStrip toolStrip1;
        private TabControl tabControl1;
        private TabPage tabPage1;
        private TabPage tabPage2;
        private ToolStripButton btnZoom;
        private ToolStripButton btnCopy;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewLowPressure;
        private DevExpress.XtraGrid.GridControl gridLowPressure;
	}
}
