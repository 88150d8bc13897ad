namespace CyneTra.AssetModule.Surge
{
    partial class frmSurgeTank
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

        #region Windows Form Designer generated code

        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSurgeTank));
            this.label1 = new System.Windows.Forms.Label();
            this.cmbType = new System.Windows.Forms.ComboBox();
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.txtID = new System.Windows.Forms.TextBox();
            this.btnSelect = new System.Windows.Forms.Button();
            this.btnSelectNode = new System.Windows.Forms.Button();
            this.txtNodeID = new System.Windows.Forms.TextBox();
            this.lblNodeID = new System.Windows.Forms.Label();
            this.toolStripOperation = new System.Windows.Forms.ToolStrip();
            this.btnOperationAddCurve = new System.Windows.Forms.ToolStripButton();
            this.btnOperationEditCurve = new System.Windows.Forms.ToolStripButton();
            this.toolStripOperation.SuspendLayout();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 14);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(43, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Type:";
            // 
            // cmbType
            // 
            this.cmbType.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbType.FormattingEnabled = true;
            this.cmbType.Location = new System.Drawing.Point(119, 11);
            this.cmbType.Name = "cmbType";
            this.cmbType.Size = new System.Drawing.Size(352, 28);
            this.cmbType.TabIndex = 1;
            this.cmbType.SelectedIndexChanged += new System.EventHandler(this.cmbType_SelectedIndexChanged);
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.Location = new System.Drawing.Point(15, 140);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            this.propertyGrid1.Size = new System.Drawing.Size(456, 380);
            this.propertyGrid1.TabIndex = 2;
            // 
            // btnOK
            // 
            this.btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            this.btnOK.Location = new System.Drawing.Point(377, 545);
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
            this.btnCancel.Location = new System.Drawing.Point(15, 545);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(94, 29);
            this.btnCancel.TabIndex = 4;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(15, 46);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(85, 20);
            this.label2.TabIndex = 5;
            this.label2.Text = "Junction ID:";
            // 
            // txtID
            // 
            this.txtID.Location = new System.Drawing.Point(119, 43);
            this.txtID.Name = "txtID";
            this.txtID.Size = new System.Drawing.Size(312, 27);
            this.txtID.TabIndex = 6;
            // 
            // btnSelect
            // 
            this.btnSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnSelect.Image")));
            this.btnSelect.Location = new System.Drawing.Point(437, 43);
            this.btnSelect.Name = "btnSelect";
            this.btnSelect.Size = new System.Drawing.Size(34, 27);
            this.btnSelect.TabIndex = 77;
            this.btnSelect.UseVisualStyleBackColor = true;
            this.btnSelect.Click += new System.EventHandler(this.btnSelect_Click);
            // 
            // btnSelectNode
            // 
            this.btnSelectNode.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectNode.Image")));
            this.btnSelectNode.Location = new System.Drawing.Point(437, 76);
            this.btnSelectNode.Name = "btnSelectNode";
            this.btnSelectNode.Size = new System.Drawing.Size(34, 27);
            this.btnSelectNode.TabIndex = 86;
            this.btnSelectNode.UseVisualStyleBackColor = true;
            this.btnSelectNode.Click += new System.EventHandler(this.btnSelectNode_Click);
            // 
            // txtNodeID
            // 
            this.txtNodeID.Location = new System.Drawing.Point(180, 76);
            this.txtNodeID.Name = "txtNodeID";
            this.txtNodeID.Size = new System.Drawing.Size(251, 27);
            this.txtNodeID.TabIndex = 85;
            // 
            // lblNodeID
            // 
            this.lblNodeID.AutoSize = true;
            this.lblNodeID.Location = new System.Drawing.Point(15, 79);
            this.lblNodeID.Name = "lblNodeID";
            this.lblNodeID.Size = new System.Drawing.Size(143, 20);
            this.lblNodeID.TabIndex = 84;
            this.lblNodeID.Text = "Monitoring node ID:";
            // 
            // toolStripOperation
            // 
            this.toolStripOperation.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStripOperation.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStripOperation.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnOperationAddCurve,
            this.btnOperationEditCurve});
            this.toolStripOperation.Location = new System.Drawing.Point(15, 110);
            this.toolStripOperation.Name = "toolStripOperation";
            this.toolStripOperation.Size = new System.Drawing.Size(254, 27);
            this.toolStripOperation.TabIndex = 87;
            this.toolStripOperation.Text = "toolStrip8";
            // 
            // btnOperationAddCurve
            // 
            this.btnOperationAddCurve.Image = ((System.Drawing.Image)(resources.GetObject("btnOperationAddCurve.Image")));
            this.btnOperationAddCurve.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOperationAddCurve.Name = "btnOperationAddCurve";
            this.btnOperationAddCurve.Size = new System.Drawing.Size(102, 24);
            this.btnOperationAddCurve.Text = "Add Curve";
            this.btnOperationAddCurve.Click += new System.EventHandler(this.btnOperationAddCurve_Click);
            // 
            // btnOperationEditCurve
            // 
            this.btnOperationEditCurve.Image = ((System.Drawing.Image)(resources.GetObject("btnOperationEditCurve.Image")));
            this.btnOperationEditCurve.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOperationEditCurve.Name = "btnOperationEditCurve";
            this.btnOperationEditCurve.Size = new System.Drawing.Size(100, 24);
            this.btnOperationEditCurve.Text = "Edit Curve";
            this.btnOperationEditCurve.Click += new System.EventHandler(this.btnOperationEditCurve_Click);
            // 
            // frmSurgeTank
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(486, 591);
            this.Controls.Add(this.toolStripOperation);
            this.Controls.Add(this.btnSelectNode);
            this.Controls.Add(this.txtNodeID);
            this.Controls.Add(this.lblNodeID);
            this.Controls.Add(this.btnSelect);
            this.Controls.Add(this.txtID);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.Controls.Add(this.propertyGrid1);
            this.Controls.Add(this.cmbType);
            this.Controls.Add(this.label1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSurgeTank";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Surge Protection Device";
            this.toolStripOperation.ResumeLayout(false);
            this.toolStripOperation.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbType;
        private System.Windows.Forms.PropertyGrid propertyGrid1;
        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtID;
        private System.Windows.Forms.Button btnSelect;
        private System.Windows.Forms.Button btnSelectNode;
        private System.Windows.Forms.TextBox txtNodeID;
        private System.Windows.Forms.Label lblNodeID;
        private System.Windows.Forms.ToolStrip toolStripOperation;
        private System.Windows.Forms.ToolStripButton btnOperationAddCurve;
        private System.Windows.Forms.ToolStripButton btnOperationEditCurve;
    }
}
