namespace CyneTra.AssetModule
{
    partial class frmScenarioDesigner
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmScenarioDesigner));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnMap = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.panel1 = new System.Windows.Forms.Panel();
            this.panel2 = new System.Windows.Forms.Panel();
            this.treeScenario = new System.Windows.Forms.TreeView();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.btnAdd = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.btnMakeCurrent = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnRename = new System.Windows.Forms.ToolStripButton();
            this.btnEditNote = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnReport = new System.Windows.Forms.ToolStripButton();
            this.tab = new DevExpress.XtraTab.XtraTabControl();
            this.pageAlternative = new DevExpress.XtraTab.XtraTabPage();
            this.grid = new DevExpress.XtraGrid.GridControl();
            this.gridView1 = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.pageOptions = new DevExpress.XtraTab.XtraTabPage();
            this.cmbDemandTwinSet = new System.Windows.Forms.ComboBox();
            this.chkDemandTwinSet = new System.Windows.Forms.CheckBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.chkIncludeControlLink = new System.Windows.Forms.CheckBox();
            this.cmbSavedQuery = new System.Windows.Forms.ComboBox();
            this.chkSavedQuery = new System.Windows.Forms.CheckBox();
            this.toolStrip1.SuspendLayout();
            this.panel1.SuspendLayout();
            this.panel2.SuspendLayout();
            this.toolStrip2.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tab)).BeginInit();
            this.tab.SuspendLayout();
            this.pageAlternative.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).BeginInit();
            this.pageOptions.SuspendLayout();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnZoom,
            this.btnMap,
            this.toolStripSeparator2,
            this.btnOptions});
            this.toolStrip1.Location = new System.Drawing.Point(10, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(852, 34);
            this.toolStrip1.TabIndex = 20;
            this.toolStrip1.Text = "toolStrip1";
            this.toolStrip1.Visible = false;
            // 
            // btnZoom
            // 
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(29, 31);
            // 
            // btnMap
            // 
            this.btnMap.Name = "btnMap";
            this.btnMap.Size = new System.Drawing.Size(29, 31);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 34);
            // 
            // btnOptions
            // 
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(29, 31);
            // 
            // panel1
            // 
            this.panel1.Controls.Add(this.panel2);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(10, 0);
            this.panel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(476, 437);
            this.panel1.TabIndex = 21;
            // 
            // panel2
            // 
            this.panel2.Controls.Add(this.treeScenario);
            this.panel2.Controls.Add(this.toolStrip2);
            this.panel2.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel2.Location = new System.Drawing.Point(0, 0);
            this.panel2.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.panel2.Name = "panel2";
            this.panel2.Padding = new System.Windows.Forms.Padding(10, 6, 10, 0);
            this.panel2.Size = new System.Drawing.Size(476, 437);
            this.panel2.TabIndex = 5;
            // 
            // treeScenario
            // 
            this.treeScenario.Dock = System.Windows.Forms.DockStyle.Fill;
            this.treeScenario.HideSelection = false;
            this.treeScenario.Location = new System.Drawing.Point(10, 33);
            this.treeScenario.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.treeScenario.Name = "treeScenario";
            this.treeScenario.Size = new System.Drawing.Size(456, 404);
            this.treeScenario.TabIndex = 0;
            this.treeScenario.AfterSelect += new System.Windows.Forms.TreeViewEventHandler(this.treeScenario_AfterSelect);
            this.treeScenario.NodeMouseDoubleClick += new System.Windows.Forms.TreeNodeMouseClickEventHandler(this.treeScenario_NodeMouseDoubleClick);
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnAdd,
            this.btnDelete,
            this.btnMakeCurrent,
            this.toolStripSeparator3,
            this.btnRename,
            this.btnEditNote,
            this.toolStripSeparator1,
            this.btnReport});
            this.toolStrip2.Location = new System.Drawing.Point(10, 6);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(456, 27);
            this.toolStrip2.TabIndex = 10;
            this.toolStrip2.Text = "toolStrip2";
            this.toolStrip2.ItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.toolStrip2_ItemClicked);
            // 
            // btnAdd
            // 
            this.btnAdd.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
            this.btnAdd.ImageTransparentColor = System.Drawing.Color.White;
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(29, 24);
            this.btnAdd.Text = "Add";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.White;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(29, 24);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnMakeCurrent
            // 
            this.btnMakeCurrent.Image = ((System.Drawing.Image)(resources.GetObject("btnMakeCurrent.Image")));
            this.btnMakeCurrent.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMakeCurrent.Name = "btnMakeCurrent";
            this.btnMakeCurrent.Size = new System.Drawing.Size(121, 24);
            this.btnMakeCurrent.Text = "Make Current";
            this.btnMakeCurrent.Click += new System.EventHandler(this.btnMakeCurrent_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            // 
            // btnRename
            // 
            this.btnRename.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnRename.Image = ((System.Drawing.Image)(resources.GetObject("btnRename.Image")));
            this.btnRename.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRename.Name = "btnRename";
            this.btnRename.Size = new System.Drawing.Size(29, 24);
            this.btnRename.Text = "Rename";
            this.btnRename.Click += new System.EventHandler(this.btnRename_Click);
            // 
            // btnEditNote
            // 
            this.btnEditNote.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnEditNote.Image = ((System.Drawing.Image)(resources.GetObject("btnEditNote.Image")));
            this.btnEditNote.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnEditNote.Name = "btnEditNote";
            this.btnEditNote.Size = new System.Drawing.Size(29, 24);
            this.btnEditNote.Text = "Edit Note";
            this.btnEditNote.Click += new System.EventHandler(this.btnEditNote_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnReport
            // 
            this.btnReport.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnReport.Image = ((System.Drawing.Image)(resources.GetObject("btnReport.Image")));
            this.btnReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnReport.Name = "btnReport";
            this.btnReport.Size = new System.Drawing.Size(29, 24);
            this.btnReport.Text = "Status Report";
            this.btnReport.Click += new System.EventHandler(this.btnReport_Click);
            // 
            // tab
            // 
            this.tab.Dock = System.Windows.Forms.DockStyle.Right;
            this.tab.Location = new System.Drawing.Point(486, 0);
            this.tab.Name = "tab";
            this.tab.SelectedTabPage = this.pageAlternative;
            this.tab.Size = new System.Drawing.Size(437, 437);
            this.tab.TabIndex = 31;
            this.tab.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] {
            this.pageAlternative,
            this.pageOptions});
            // 
            // pageAlternative
            // 
            this.pageAlternative.Controls.Add(this.grid);
            this.pageAlternative.Name = "pageAlternative";
            this.pageAlternative.Size = new System.Drawing.Size(435, 407);
            this.pageAlternative.Text = "Twin Sets";
            // 
            // grid
            // 
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.Location = new System.Drawing.Point(0, 0);
            this.grid.MainView = this.gridView1;
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(435, 407);
            this.grid.TabIndex = 0;
            this.grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridView1});
            // 
            // gridView1
            // 
            this.gridView1.GridControl = this.grid;
            this.gridView1.Name = "gridView1";
            this.gridView1.ShowingEditor += new System.ComponentModel.CancelEventHandler(this.gridView1_ShowingEditor);
            // 
            // pageOptions
            // 
            this.pageOptions.Controls.Add(this.cmbDemandTwinSet);
            this.pageOptions.Controls.Add(this.chkDemandTwinSet);
            this.pageOptions.Controls.Add(this.groupBox1);
            this.pageOptions.Name = "pageOptions";
            this.pageOptions.Padding = new System.Windows.Forms.Padding(10);
            this.pageOptions.Size = new System.Drawing.Size(435, 407);
            this.pageOptions.Text = "Options";
            // 
            // cmbDemandTwinSet
            // 
            this.cmbDemandTwinSet.FormattingEnabled = true;
            this.cmbDemandTwinSet.Location = new System.Drawing.Point(235, 192);
            this.cmbDemandTwinSet.Name = "cmbDemandTwinSet";
            this.cmbDemandTwinSet.Size = new System.Drawing.Size(172, 24);
            this.cmbDemandTwinSet.TabIndex = 3;
            // 
            // chkDemandTwinSet
            // 
            this.chkDemandTwinSet.AutoSize = true;
            this.chkDemandTwinSet.Location = new System.Drawing.Point(33, 194);
            this.chkDemandTwinSet.Name = "chkDemandTwinSet";
            this.chkDemandTwinSet.Size = new System.Drawing.Size(171, 20);
            this.chkDemandTwinSet.TabIndex = 2;
            this.chkDemandTwinSet.Text = "Apply Demand Twin Set:";
            this.chkDemandTwinSet.UseVisualStyleBackColor = true;
            this.chkDemandTwinSet.CheckedChanged += new System.EventHandler(this.chkDemandTwinSet_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.chkIncludeControlLink);
            this.groupBox1.Controls.Add(this.cmbSavedQuery);
            this.groupBox1.Controls.Add(this.chkSavedQuery);
            this.groupBox1.Dock = System.Windows.Forms.DockStyle.Top;
            this.groupBox1.Location = new System.Drawing.Point(10, 10);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(415, 154);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Network Scope";
            // 
            // chkIncludeControlLink
            // 
            this.chkIncludeControlLink.AutoSize = true;
            this.chkIncludeControlLink.Location = new System.Drawing.Point(68, 76);
            this.chkIncludeControlLink.Name = "chkIncludeControlLink";
            this.chkIncludeControlLink.Size = new System.Drawing.Size(317, 20);
            this.chkIncludeControlLink.TabIndex = 2;
            this.chkIncludeControlLink.Text = "Automatically include connected pumps and valves";
            this.chkIncludeControlLink.UseVisualStyleBackColor = true;
            // 
            // cmbSavedQuery
            // 
            this.cmbSavedQuery.FormattingEnabled = true;
            this.cmbSavedQuery.Location = new System.Drawing.Point(225, 32);
            this.cmbSavedQuery.Name = "cmbSavedQuery";
            this.cmbSavedQuery.Size = new System.Drawing.Size(172, 24);
            this.cmbSavedQuery.TabIndex = 1;
            // 
            // chkSavedQuery
            // 
            this.chkSavedQuery.AutoSize = true;
            this.chkSavedQuery.Location = new System.Drawing.Point(23, 34);
            this.chkSavedQuery.Name = "chkSavedQuery";
            this.chkSavedQuery.Size = new System.Drawing.Size(196, 20);
            this.chkSavedQuery.TabIndex = 0;
            this.chkSavedQuery.Text = "Apply to a Query Set of links:";
            this.chkSavedQuery.UseVisualStyleBackColor = true;
            this.chkSavedQuery.CheckedChanged += new System.EventHandler(this.chkSavedQuery_CheckedChanged);
            // 
            // frmScenarioDesigner
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(933, 449);
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.tab);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmScenarioDesigner";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Scenario Manager";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmScenarioDesigner_FormClosing);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.panel1.ResumeLayout(false);
            this.panel2.ResumeLayout(false);
            this.panel2.PerformLayout();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.tab)).EndInit();
            this.tab.ResumeLayout(false);
            this.pageAlternative.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridView1)).EndInit();
            this.pageOptions.ResumeLayout(false);
            this.pageOptions.PerformLayout();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.Panel panel1;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.ToolStripButton btnMap;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.TreeView treeScenario;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton btnAdd;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.ToolStripButton btnMakeCurrent;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnReport;
        private DevExpress.XtraTab.XtraTabControl tab;
        private DevExpress.XtraTab.XtraTabPage pageAlternative;
        private DevExpress.XtraTab.XtraTabPage pageOptions;
        private DevExpress.XtraGrid.GridControl grid;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.CheckBox chkSavedQuery;
        private System.Windows.Forms.ComboBox cmbSavedQuery;
        private System.Windows.Forms.ComboBox cmbDemandTwinSet;
        private System.Windows.Forms.CheckBox chkDemandTwinSet;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btnRename;
        private System.Windows.Forms.ToolStripButton btnEditNote;
        private System.Windows.Forms.CheckBox chkIncludeControlLink;
    }
}
