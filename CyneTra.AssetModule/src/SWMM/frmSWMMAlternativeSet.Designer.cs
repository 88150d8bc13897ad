namespace CyneTra.AssetModule.SWMM
{
    partial class frmSWMMAlternativeSet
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
            this.components = new System.ComponentModel.Container();
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSWMMAlternativeSet));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnNew = new System.Windows.Forms.ToolStripSplitButton();
            this.mnuCreateGlobal = new System.Windows.Forms.ToolStripMenuItem();
            this.mnuCreateFromSel = new System.Windows.Forms.ToolStripMenuItem();
            this.btnClone = new System.Windows.Forms.ToolStripButton();
            this.btnMergeTo = new System.Windows.Forms.ToolStripDropDownButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnTwinAttribute = new System.Windows.Forms.ToolStripButton();
            this.tree = new System.Windows.Forms.TreeView();
            this.imageList1 = new System.Windows.Forms.ImageList(this.components);
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnNew,
            this.btnClone,
            this.btnMergeTo,
            this.btnDelete,
            this.toolStripSeparator1,
            this.btnTwinAttribute});
            this.toolStrip1.Location = new System.Drawing.Point(10, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(552, 27);
            this.toolStrip1.TabIndex = 0;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnNew
            // 
            this.btnNew.DropDownItems.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.mnuCreateGlobal,
            this.mnuCreateFromSel});
            this.btnNew.Image = ((System.Drawing.Image)(resources.GetObject("btnNew.Image")));
            this.btnNew.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnNew.Name = "btnNew";
            this.btnNew.Size = new System.Drawing.Size(91, 24);
            this.btnNew.Text = "Create";
            this.btnNew.ButtonClick += new System.EventHandler(this.btnNew_Click);
            // 
            // mnuCreateGlobal
            // 
            this.mnuCreateGlobal.Name = "mnuCreateGlobal";
            this.mnuCreateGlobal.Size = new System.Drawing.Size(301, 26);
            this.mnuCreateGlobal.Text = "Create Global Twin Sets";
            this.mnuCreateGlobal.Click += new System.EventHandler(this.mnuCreateGlobal_Click);
            // 
            // mnuCreateFromSel
            // 
            this.mnuCreateFromSel.Name = "mnuCreateFromSel";
            this.mnuCreateFromSel.Size = new System.Drawing.Size(301, 26);
            this.mnuCreateFromSel.Text = "Create Twin Sets from Selection";
            this.mnuCreateFromSel.Click += new System.EventHandler(this.mnuCreateFromSel_Click);
            // 
            // btnClone
            // 
            this.btnClone.Image = ((System.Drawing.Image)(resources.GetObject("btnClone.Image")));
            this.btnClone.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClone.Name = "btnClone";
            this.btnClone.Size = new System.Drawing.Size(71, 24);
            this.btnClone.Text = "Clone";
            this.btnClone.Click += new System.EventHandler(this.btnClone_Click);
            // 
            // btnMergeTo
            // 
            this.btnMergeTo.Image = ((System.Drawing.Image)(resources.GetObject("btnMergeTo.Image")));
            this.btnMergeTo.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMergeTo.Name = "btnMergeTo";
            this.btnMergeTo.Size = new System.Drawing.Size(104, 24);
            this.btnMergeTo.Text = "Merge to";
            this.btnMergeTo.DropDownOpening += new System.EventHandler(this.btnMergeTo_DropDownOpening);
            this.btnMergeTo.DropDownItemClicked += new System.Windows.Forms.ToolStripItemClickedEventHandler(this.btnMergeTo_DropDownItemClicked);
            // 
            // btnDelete
            // 
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(77, 24);
            this.btnDelete.Text = "Delete";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnTwinAttribute
            // 
            this.btnTwinAttribute.Image = ((System.Drawing.Image)(resources.GetObject("btnTwinAttribute.Image")));
            this.btnTwinAttribute.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnTwinAttribute.Name = "btnTwinAttribute";
            this.btnTwinAttribute.Size = new System.Drawing.Size(132, 24);
            this.btnTwinAttribute.Text = "Twin Attributes";
            this.btnTwinAttribute.Click += new System.EventHandler(this.btnTwinAttribute_Click);
            // 
            // tree
            // 
            this.tree.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tree.ImageIndex = 0;
            this.tree.ImageList = this.imageList1;
            this.tree.Location = new System.Drawing.Point(10, 27);
            this.tree.Name = "tree";
            this.tree.SelectedImageIndex = 0;
            this.tree.Size = new System.Drawing.Size(552, 442);
            this.tree.TabIndex = 1;
            // 
            // imageList1
            // 
            this.imageList1.ColorDepth = System.Windows.Forms.ColorDepth.Depth32Bit;
            this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
            this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
            this.imageList1.Images.SetKeyName(0, "FolderClose");
            this.imageList1.Images.SetKeyName(1, "FolderOpen");
            this.imageList1.Images.SetKeyName(2, "Alternative");
            // 
            // frmSWMMAlternativeSet
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(572, 481);
            this.Controls.Add(this.tree);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmSWMMAlternativeSet";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Twin Sets";
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.TreeView tree;
        private System.Windows.Forms.ImageList imageList1;
        private System.Windows.Forms.ToolStripDropDownButton btnMergeTo;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.ToolStripSplitButton btnNew;
        private System.Windows.Forms.ToolStripMenuItem mnuCreateFromSel;
        private System.Windows.Forms.ToolStripButton btnTwinAttribute;
        private System.Windows.Forms.ToolStripButton btnClone;
        private System.Windows.Forms.ToolStripMenuItem mnuCreateGlobal;
    }
}
