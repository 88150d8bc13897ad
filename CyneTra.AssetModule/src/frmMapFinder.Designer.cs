#nullable disable
namespace CyneTra.AssetModule
{
    partial class frmMapFinder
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmMapFinder));
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.optSubcatchment = new System.Windows.Forms.RadioButton();
            this.optLink = new System.Windows.Forms.RadioButton();
            this.optNode = new System.Windows.Forms.RadioButton();
            this.label1 = new System.Windows.Forms.Label();
            this.txtID = new System.Windows.Forms.TextBox();
            this.groupAdjacent = new System.Windows.Forms.GroupBox();
            this.lstAdjacent = new System.Windows.Forms.ListBox();
            this.btnFind = new System.Windows.Forms.Button();
            this.btnZoom = new System.Windows.Forms.Button();
            this.groupBox1.SuspendLayout();
            this.groupAdjacent.SuspendLayout();
            this.SuspendLayout();
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.optSubcatchment);
            this.groupBox1.Controls.Add(this.optLink);
            this.groupBox1.Controls.Add(this.optNode);
            this.groupBox1.Location = new System.Drawing.Point(15, 7);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(113, 217);
            this.groupBox1.TabIndex = 0;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Asset Type";
            // 
            // optSubcatchment
            // 
            this.optSubcatchment.AutoSize = true;
            this.optSubcatchment.Location = new System.Drawing.Point(6, 158);
            this.optSubcatchment.Name = "optSubcatchment";
            this.optSubcatchment.Size = new System.Drawing.Size(93, 24);
            this.optSubcatchment.TabIndex = 2;
            this.optSubcatchment.TabStop = true;
            this.optSubcatchment.Text = "Subcatch.";
            this.optSubcatchment.UseVisualStyleBackColor = true;
            this.optSubcatchment.CheckedChanged += new System.EventHandler(this.optSubcatchment_CheckedChanged);
            // 
            // optLink
            // 
            this.optLink.AutoSize = true;
            this.optLink.Location = new System.Drawing.Point(6, 93);
            this.optLink.Name = "optLink";
            this.optLink.Size = new System.Drawing.Size(56, 24);
            this.optLink.TabIndex = 1;
            this.optLink.TabStop = true;
            this.optLink.Text = "Link";
            this.optLink.UseVisualStyleBackColor = true;
            this.optLink.CheckedChanged += new System.EventHandler(this.optLink_CheckedChanged);
            // 
            // optNode
            // 
            this.optNode.AutoSize = true;
            this.optNode.Location = new System.Drawing.Point(6, 40);
            this.optNode.Name = "optNode";
            this.optNode.Size = new System.Drawing.Size(67, 24);
            this.optNode.TabIndex = 0;
            this.optNode.TabStop = true;
            this.optNode.Text = "Node";
            this.optNode.UseVisualStyleBackColor = true;
            this.optNode.CheckedChanged += new System.EventHandler(this.optNode_CheckedChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(134, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(27, 20);
            this.label1.TabIndex = 1;
            this.label1.Text = "ID:";
            // 
            // txtID
            // 
            this.txtID.Location = new System.Drawing.Point(167, 11);
            this.txtID.Name = "txtID";
            this.txtID.Size = new System.Drawing.Size(133, 27);
            this.txtID.TabIndex = 2;
            this.txtID.Click += new System.EventHandler(this.txtID_Click);
            this.txtID.KeyDown += new System.Windows.Forms.KeyEventHandler(this.txtID_KeyDown);
            // 
            // groupAdjacent
            // 
            this.groupAdjacent.Controls.Add(this.lstAdjacent);
            this.groupAdjacent.Location = new System.Drawing.Point(134, 47);
            this.groupAdjacent.Name = "groupAdjacent";
            this.groupAdjacent.Size = new System.Drawing.Size(209, 142);
            this.groupAdjacent.TabIndex = 3;
            this.groupAdjacent.TabStop = false;
            this.groupAdjacent.Text = "Adjacent Nodes";
            // 
            // lstAdjacent
            // 
            this.lstAdjacent.FormattingEnabled = true;
            this.lstAdjacent.ItemHeight = 20;
            this.lstAdjacent.Location = new System.Drawing.Point(17, 26);
            this.lstAdjacent.Name = "lstAdjacent";
            this.lstAdjacent.Size = new System.Drawing.Size(175, 104);
            this.lstAdjacent.TabIndex = 0;
            this.lstAdjacent.SelectedIndexChanged += new System.EventHandler(this.lstAdjacent_SelectedIndexChanged);
            this.lstAdjacent.MouseDoubleClick += new System.Windows.Forms.MouseEventHandler(this.lstAdjacent_MouseDoubleClick);
            // 
            // btnFind
            // 
            this.btnFind.Location = new System.Drawing.Point(249, 195);
            this.btnFind.Name = "btnFind";
            this.btnFind.Size = new System.Drawing.Size(94, 29);
            this.btnFind.TabIndex = 4;
            this.btnFind.Text = "Find";
            this.btnFind.UseVisualStyleBackColor = true;
            this.btnFind.Click += new System.EventHandler(this.btnFind_Click);
            // 
            // btnZoom
            // 
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.Location = new System.Drawing.Point(306, 10);
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(37, 29);
            this.btnZoom.TabIndex = 5;
            this.btnZoom.UseVisualStyleBackColor = true;
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
            // 
            // frmMapFinder
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(357, 234);
            this.Controls.Add(this.btnZoom);
            this.Controls.Add(this.btnFind);
            this.Controls.Add(this.groupAdjacent);
            this.Controls.Add(this.txtID);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmMapFinder";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Map Finder";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmMapFinder_KeyDown);
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupAdjacent.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.RadioButton optSubcatchment;
        private System.Windows.Forms.RadioButton optLink;
        private System.Windows.Forms.RadioButton optNode;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtID;
        private System.Windows.Forms.GroupBox groupAdjacent;
        private System.Windows.Forms.ListBox lstAdjacent;
        private System.Windows.Forms.Button btnFind;
        private System.Windows.Forms.Button btnZoom;
    }
}
