#nullable disable
namespace CyneTra.AssetModule
{
    partial class frmAssetGraphWorkspace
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
            this.toolStrip1 = new CyneTra.AssetModule.ClickThroughToolStrip();
            this.btnNewGraph = new System.Windows.Forms.ToolStripDropDownButton();
            this.btnSave = new System.Windows.Forms.ToolStripButton();
            this.btnSaveAs = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnTabs = new System.Windows.Forms.ToolStripButton();
            this.btnSideBySide = new System.Windows.Forms.ToolStripButton();
            this.btnStacked = new System.Windows.Forms.ToolStripButton();
            this.btnGrid = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnControls = new System.Windows.Forms.ToolStripButton();
            this.btnRefresh = new System.Windows.Forms.ToolStripButton();
            this.tabDocuments = new System.Windows.Forms.TabControl();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnNewGraph,
            this.btnSave,
            this.btnSaveAs,
            this.toolStripSeparator1,
            this.btnTabs,
            this.btnSideBySide,
            this.btnStacked,
            this.btnGrid,
            this.toolStripSeparator2,
            this.btnControls,
            this.btnRefresh});
            this.toolStrip1.Location = new System.Drawing.Point(0, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.TabIndex = 0;
            // 
            // btnNewGraph
            // 
            this.btnNewGraph.Name = "btnNewGraph";
            this.btnNewGraph.Text = "New Graph";
            // 
            // btnSave
            // 
            this.btnSave.Name = "btnSave";
            this.btnSave.Text = "Save";
            this.btnSave.Click += new System.EventHandler(this.btnSave_Click);
            // 
            // btnSaveAs
            // 
            this.btnSaveAs.Name = "btnSaveAs";
            this.btnSaveAs.Text = "Save As";
            this.btnSaveAs.Click += new System.EventHandler(this.btnSaveAs_Click);
            // 
            // btnTabs
            // 
            this.btnTabs.Name = "btnTabs";
            this.btnTabs.Text = "Tabs";
            this.btnTabs.Click += new System.EventHandler(this.btnTabs_Click);
            // 
            // btnSideBySide
            // 
            this.btnSideBySide.Name = "btnSideBySide";
            this.btnSideBySide.Text = "Side by Side";
            this.btnSideBySide.Click += new System.EventHandler(this.btnSideBySide_Click);
            // 
            // btnStacked
            // 
            this.btnStacked.Name = "btnStacked";
            this.btnStacked.Text = "Stacked";
            this.btnStacked.Click += new System.EventHandler(this.btnStacked_Click);
            // 
            // btnGrid
            // 
            this.btnGrid.Name = "btnGrid";
            this.btnGrid.Text = "Grid";
            this.btnGrid.Click += new System.EventHandler(this.btnGrid_Click);
            // 
            // btnControls
            // 
            this.btnControls.Checked = true;
            this.btnControls.Name = "btnControls";
            this.btnControls.Text = "Controls";
            this.btnControls.Click += new System.EventHandler(this.btnControls_Click);
            // 
            // btnRefresh
            // 
            this.btnRefresh.Name = "btnRefresh";
            this.btnRefresh.Text = "Refresh All";
            this.btnRefresh.Click += new System.EventHandler(this.btnRefresh_Click);
            // 
            // tabDocuments
            // 
            this.tabDocuments.Dock = System.Windows.Forms.DockStyle.Top;
            this.tabDocuments.Name = "tabDocuments";
            this.tabDocuments.ShowToolTips = true;
            this.tabDocuments.Size = new System.Drawing.Size(1000, 24);
            this.tabDocuments.TabIndex = 1;
            this.tabDocuments.Visible = false;
            this.tabDocuments.SelectedIndexChanged += new System.EventHandler(this.tabDocuments_SelectedIndexChanged);
            // 
            // frmAssetGraphWorkspace
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1000, 700);
            this.Controls.Add(this.tabDocuments);
            this.Controls.Add(this.toolStrip1);
            this.IsMdiContainer = true;
            this.Name = "frmAssetGraphWorkspace";
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Graph Workspace";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private CyneTra.AssetModule.ClickThroughToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripDropDownButton btnNewGraph;
        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.ToolStripButton btnSaveAs;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnTabs;
        private System.Windows.Forms.ToolStripButton btnSideBySide;
        private System.Windows.Forms.ToolStripButton btnStacked;
        private System.Windows.Forms.ToolStripButton btnGrid;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnControls;
        private System.Windows.Forms.ToolStripButton btnRefresh;
        private System.Windows.Forms.TabControl tabDocuments;
    }
}
