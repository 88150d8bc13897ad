namespace CyneTra.ModelModule.SWMM
{
    partial class frmInflow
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmInflow));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.btnRemove = new System.Windows.Forms.Button();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPageDirect = new System.Windows.Forms.TabPage();
            this.gridDirect = new DevExpress.XtraGrid.GridControl();
            this.gridViewDirect = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnDirectCopy = new System.Windows.Forms.ToolStripButton();
            this.btnDirectRows = new System.Windows.Forms.ToolStripButton();
            this.btnDirectAdd = new System.Windows.Forms.ToolStripButton();
            this.btnDirectDelete = new System.Windows.Forms.ToolStripButton();
            this.btnDirectClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnDirectCalculateField = new System.Windows.Forms.ToolStripButton();
            this.cmbDirectField = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnDirectSave = new System.Windows.Forms.ToolStripButton();
            this.tabPageDWF = new System.Windows.Forms.TabPage();
            this.gridDWF = new DevExpress.XtraGrid.GridControl();
            this.gridViewDWF = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStrip2 = new System.Windows.Forms.ToolStrip();
            this.btnDWFCopy = new System.Windows.Forms.ToolStripButton();
            this.btnDWFRows = new System.Windows.Forms.ToolStripButton();
            this.btnDWFAdd = new System.Windows.Forms.ToolStripButton();
            this.btnDWFDelete = new System.Windows.Forms.ToolStripButton();
            this.btnDWFClear = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnDWFCalculateField = new System.Windows.Forms.ToolStripButton();
            this.cmbDWFField = new System.Windows.Forms.ToolStripComboBox();
            this.toolStripSeparator4 = new System.Windows.Forms.ToolStripSeparator();
            this.btnDWFSave = new System.Windows.Forms.ToolStripButton();
            this.tabPageRDII = new System.Windows.Forms.TabPage();
            this.txtArea = new System.Windows.Forms.TextBox();
            this.label10 = new System.Windows.Forms.Label();
            this.cmbUHGroup = new System.Windows.Forms.ComboBox();
            this.label11 = new System.Windows.Forms.Label();
            this.tabControl1.SuspendLayout();
            this.tabPageDirect.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridDirect)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewDirect)).BeginInit();
            this.toolStrip1.SuspendLayout();
            this.tabPageDWF.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridDWF)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewDWF)).BeginInit();
            this.toolStrip2.SuspendLayout();
            this.tabPageRDII.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(626, 368);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(94, 29);
            this.btnOK.TabIndex = 3;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(10, 368);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(94, 29);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // btnRemove
            // 
            this.btnRemove.Location = new System.Drawing.Point(526, 368);
            this.btnRemove.Name = "btnRemove";
            this.btnRemove.Size = new System.Drawing.Size(94, 29);
            this.btnRemove.TabIndex = 6;
            this.btnRemove.Text = "Remove";
            this.btnRemove.UseVisualStyleBackColor = true;
            this.btnRemove.Click += new System.EventHandler(this.btnRemove_Click);
            // 
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPageDirect);
            this.tabControl1.Controls.Add(this.tabPageDWF);
            this.tabControl1.Controls.Add(this.tabPageRDII);
            this.tabControl1.Location = new System.Drawing.Point(10, 3);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(710, 359);
            this.tabControl1.TabIndex = 7;
            // 
            // tabPageDirect
            // 
            this.tabPageDirect.Controls.Add(this.gridDirect);
            this.tabPageDirect.Controls.Add(this.toolStrip1);
            this.tabPageDirect.Location = new System.Drawing.Point(4, 29);
            this.tabPageDirect.Name = "tabPageDirect";
            this.tabPageDirect.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageDirect.Size = new System.Drawing.Size(702, 326);
            this.tabPageDirect.TabIndex = 0;
            this.tabPageDirect.Text = "Direct";
            this.tabPageDirect.UseVisualStyleBackColor = true;
            // 
            // gridDirect
            // 
            this.gridDirect.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridDirect.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridDirect.Location = new System.Drawing.Point(3, 31);
            this.gridDirect.MainView = this.gridViewDirect;
            this.gridDirect.Margin = new System.Windows.Forms.Padding(4);
            this.gridDirect.Name = "gridDirect";
            this.gridDirect.Size = new System.Drawing.Size(696, 292);
            this.gridDirect.TabIndex = 28;
            this.gridDirect.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewDirect});
            // 
            // gridViewDirect
            // 
            this.gridViewDirect.DetailHeight = 431;
            this.gridViewDirect.GridControl = this.gridDirect;
            this.gridViewDirect.Name = "gridViewDirect";
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnDirectCopy,
            this.btnDirectRows,
            this.btnDirectAdd,
            this.btnDirectDelete,
            this.btnDirectClear,
            this.toolStripSeparator1,
            this.btnDirectCalculateField,
            this.cmbDirectField,
            this.toolStripSeparator2,
            this.btnDirectSave});
            this.toolStrip1.Location = new System.Drawing.Point(3, 3);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(696, 28);
            this.toolStrip1.TabIndex = 27;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnDirectCopy
            // 
            this.btnDirectCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDirectCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnDirectCopy.Image")));
            this.btnDirectCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDirectCopy.Name = "btnDirectCopy";
            this.btnDirectCopy.Size = new System.Drawing.Size(29, 25);
            this.btnDirectCopy.Text = "Copy";
            // 
            // btnDirectRows
            // 
            this.btnDirectRows.Image = ((System.Drawing.Image)(resources.GetObject("btnDirectRows.Image")));
            this.btnDirectRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDirectRows.Name = "btnDirectRows";
            this.btnDirectRows.Size = new System.Drawing.Size(68, 25);
            this.btnDirectRows.Text = "Rows";
            // 
            // btnDirectAdd
            // 
            this.btnDirectAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnDirectAdd.Image")));
            this.btnDirectAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDirectAdd.Name = "btnDirectAdd";
            this.btnDirectAdd.Size = new System.Drawing.Size(61, 25);
            this.btnDirectAdd.Text = "Add";
            // 
            // btnDirectDelete
            // 
            this.btnDirectDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDirectDelete.Image")));
            this.btnDirectDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDirectDelete.Name = "btnDirectDelete";
            this.btnDirectDelete.Size = new System.Drawing.Size(77, 25);
            this.btnDirectDelete.Text = "Delete";
            // 
            // btnDirectClear
            // 
            this.btnDirectClear.Image = ((System.Drawing.Image)(resources.GetObject("btnDirectClear.Image")));
            this.btnDirectClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDirectClear.Name = "btnDirectClear";
            this.btnDirectClear.Size = new System.Drawing.Size(67, 25);
            this.btnDirectClear.Text = "Clear";
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 28);
            // 
            // btnDirectCalculateField
            // 
            this.btnDirectCalculateField.Image = ((System.Drawing.Image)(resources.GetObject("btnDirectCalculateField.Image")));
            this.btnDirectCalculateField.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDirectCalculateField.Name = "btnDirectCalculateField";
            this.btnDirectCalculateField.Size = new System.Drawing.Size(130, 25);
            this.btnDirectCalculateField.Text = "Calculate Field";
            // 
            // cmbDirectField
            // 
            this.cmbDirectField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDirectField.Name = "cmbDirectField";
            this.cmbDirectField.Size = new System.Drawing.Size(121, 28);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 28);
            // 
            // btnDirectSave
            // 
            this.btnDirectSave.Image = ((System.Drawing.Image)(resources.GetObject("btnDirectSave.Image")));
            this.btnDirectSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDirectSave.Name = "btnDirectSave";
            this.btnDirectSave.Size = new System.Drawing.Size(64, 25);
            this.btnDirectSave.Text = "Save";
            // 
            // tabPageDWF
            // 
            this.tabPageDWF.Controls.Add(this.gridDWF);
            this.tabPageDWF.Controls.Add(this.toolStrip2);
            this.tabPageDWF.Location = new System.Drawing.Point(4, 29);
            this.tabPageDWF.Name = "tabPageDWF";
            this.tabPageDWF.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageDWF.Size = new System.Drawing.Size(702, 326);
            this.tabPageDWF.TabIndex = 1;
            this.tabPageDWF.Text = "Dry Weather";
            this.tabPageDWF.UseVisualStyleBackColor = true;
            // 
            // gridDWF
            // 
            this.gridDWF.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridDWF.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridDWF.Location = new System.Drawing.Point(3, 31);
            this.gridDWF.MainView = this.gridViewDWF;
            this.gridDWF.Margin = new System.Windows.Forms.Padding(4);
            this.gridDWF.Name = "gridDWF";
            this.gridDWF.Size = new System.Drawing.Size(696, 292);
            this.gridDWF.TabIndex = 28;
            this.gridDWF.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewDWF});
            // 
            // gridViewDWF
            // 
            this.gridViewDWF.DetailHeight = 431;
            this.gridViewDWF.GridControl = this.gridDWF;
            this.gridViewDWF.Name = "gridViewDWF";
            // 
            // toolStrip2
            // 
            this.toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnDWFCopy,
            this.btnDWFRows,
            this.btnDWFAdd,
            this.btnDWFDelete,
            this.btnDWFClear,
            this.toolStripSeparator3,
            this.btnDWFCalculateField,
            this.cmbDWFField,
            this.toolStripSeparator4,
            this.btnDWFSave});
            this.toolStrip2.Location = new System.Drawing.Point(3, 3);
            this.toolStrip2.Name = "toolStrip2";
            this.toolStrip2.Size = new System.Drawing.Size(696, 28);
            this.toolStrip2.TabIndex = 27;
            this.toolStrip2.Text = "toolStrip2";
            // 
            // btnDWFCopy
            // 
            this.btnDWFCopy.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDWFCopy.Image = ((System.Drawing.Image)(resources.GetObject("btnDWFCopy.Image")));
            this.btnDWFCopy.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDWFCopy.Name = "btnDWFCopy";
            this.btnDWFCopy.Size = new System.Drawing.Size(29, 25);
            this.btnDWFCopy.Text = "Copy";
            // 
            // btnDWFRows
            // 
            this.btnDWFRows.Image = ((System.Drawing.Image)(resources.GetObject("btnDWFRows.Image")));
            this.btnDWFRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDWFRows.Name = "btnDWFRows";
            this.btnDWFRows.Size = new System.Drawing.Size(68, 25);
            this.btnDWFRows.Text = "Rows";
            // 
            // btnDWFAdd
            // 
            this.btnDWFAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnDWFAdd.Image")));
            this.btnDWFAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDWFAdd.Name = "btnDWFAdd";
            this.btnDWFAdd.Size = new System.Drawing.Size(61, 25);
            this.btnDWFAdd.Text = "Add";
            // 
            // btnDWFDelete
            // 
            this.btnDWFDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDWFDelete.Image")));
            this.btnDWFDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDWFDelete.Name = "btnDWFDelete";
            this.btnDWFDelete.Size = new System.Drawing.Size(77, 25);
            this.btnDWFDelete.Text = "Delete";
            // 
            // btnDWFClear
            // 
            this.btnDWFClear.Image = ((System.Drawing.Image)(resources.GetObject("btnDWFClear.Image")));
            this.btnDWFClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDWFClear.Name = "btnDWFClear";
            this.btnDWFClear.Size = new System.Drawing.Size(67, 25);
            this.btnDWFClear.Text = "Clear";
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 28);
            // 
            // btnDWFCalculateField
            // 
            this.btnDWFCalculateField.Image = ((System.Drawing.Image)(resources.GetObject("btnDWFCalculateField.Image")));
            this.btnDWFCalculateField.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDWFCalculateField.Name = "btnDWFCalculateField";
            this.btnDWFCalculateField.Size = new System.Drawing.Size(130, 25);
            this.btnDWFCalculateField.Text = "Calculate Field";
            // 
            // cmbDWFField
            // 
            this.cmbDWFField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbDWFField.Name = "cmbDWFField";
            this.cmbDWFField.Size = new System.Drawing.Size(121, 28);
            // 
            // toolStripSeparator4
            // 
            this.toolStripSeparator4.Name = "toolStripSeparator4";
            this.toolStripSeparator4.Size = new System.Drawing.Size(6, 28);
            // 
            // btnDWFSave
            // 
            this.btnDWFSave.Image = ((System.Drawing.Image)(resources.GetObject("btnDWFSave.Image")));
            this.btnDWFSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDWFSave.Name = "btnDWFSave";
            this.btnDWFSave.Size = new System.Drawing.Size(64, 25);
            this.btnDWFSave.Text = "Save";
            // 
            // tabPageRDII
            // 
            this.tabPageRDII.Controls.Add(this.txtArea);
            this.tabPageRDII.Controls.Add(this.label10);
            this.tabPageRDII.Controls.Add(this.cmbUHGroup);
            this.tabPageRDII.Controls.Add(this.label11);
            this.tabPageRDII.Location = new System.Drawing.Point(4, 29);
            this.tabPageRDII.Name = "tabPageRDII";
            this.tabPageRDII.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageRDII.Size = new System.Drawing.Size(702, 326);
            this.tabPageRDII.TabIndex = 2;
            this.tabPageRDII.Text = "RDII";
            this.tabPageRDII.UseVisualStyleBackColor = true;
            // 
            // txtArea
            // 
            this.txtArea.Location = new System.Drawing.Point(215, 64);
            this.txtArea.Name = "txtArea";
            this.txtArea.Size = new System.Drawing.Size(166, 27);
            this.txtArea.TabIndex = 15;
            // 
            // label10
            // 
            this.label10.AutoSize = true;
            this.label10.Location = new System.Drawing.Point(16, 68);
            this.label10.Name = "label10";
            this.label10.Size = new System.Drawing.Size(116, 20);
            this.label10.TabIndex = 14;
            this.label10.Text = "Sewershed area:";
            // 
            // cmbUHGroup
            // 
            this.cmbUHGroup.FormattingEnabled = true;
            this.cmbUHGroup.Location = new System.Drawing.Point(215, 21);
            this.cmbUHGroup.Name = "cmbUHGroup";
            this.cmbUHGroup.Size = new System.Drawing.Size(166, 28);
            this.cmbUHGroup.TabIndex = 13;
            // 
            // label11
            // 
            this.label11.AutoSize = true;
            this.label11.Location = new System.Drawing.Point(16, 25);
            this.label11.Name = "label11";
            this.label11.Size = new System.Drawing.Size(164, 20);
            this.label11.TabIndex = 12;
            this.label11.Text = "Unit hydrograph group:";
            // 
            // frmInflow
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(735, 403);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.btnRemove);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmInflow";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Inflow";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmInflow_KeyDown);
            this.tabControl1.ResumeLayout(false);
            this.tabPageDirect.ResumeLayout(false);
            this.tabPageDirect.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridDirect)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewDirect)).EndInit();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.tabPageDWF.ResumeLayout(false);
            this.tabPageDWF.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridDWF)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewDWF)).EndInit();
            this.toolStrip2.ResumeLayout(false);
            this.toolStrip2.PerformLayout();
            this.tabPageRDII.ResumeLayout(false);
            this.tabPageRDII.PerformLayout();
            this.ResumeLayout(false);
        }

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Button btnRemove;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPageDirect;
        private System.Windows.Forms.TabPage tabPageDWF;
        private System.Windows.Forms.TabPage tabPageRDII;
        private System.Windows.Forms.TextBox txtArea;
        private System.Windows.Forms.Label label10;
        private System.Windows.Forms.ComboBox cmbUHGroup;
        private System.Windows.Forms.Label label11;
        private DevExpress.XtraGrid.GridControl gridDirect;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewDirect;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnDirectCopy;
        private System.Windows.Forms.ToolStripButton btnDirectRows;
        private System.Windows.Forms.ToolStripButton btnDirectAdd;
        private System.Windows.Forms.ToolStripButton btnDirectDelete;
        private System.Windows.Forms.ToolStripButton btnDirectClear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnDirectCalculateField;
        private System.Windows.Forms.ToolStripComboBox cmbDirectField;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnDirectSave;
        private DevExpress.XtraGrid.GridControl gridDWF;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewDWF;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton btnDWFCopy;
        private System.Windows.Forms.ToolStripButton btnDWFRows;
        private System.Windows.Forms.ToolStripButton btnDWFAdd;
        private System.Windows.Forms.ToolStripButton btnDWFDelete;
        private System.Windows.Forms.ToolStripButton btnDWFClear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btnDWFCalculateField;
        private System.Windows.Forms.ToolStripComboBox cmbDWFField;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator4;
        private System.Windows.Forms.ToolStripButton btnDWFSave;
    }
}
