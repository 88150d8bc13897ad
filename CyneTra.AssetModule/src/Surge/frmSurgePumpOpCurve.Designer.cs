using System.Collections.Generic;

namespace CyneTra.AssetModule.Surge
{
    partial class frmSurgePumpOpCurve
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Clean up any resources being used.
        /// </summary>
        /// <param name="disposing">true if managed resources should be disposed; otherwise, false.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSurgePumpOpCurve));
            panel1 = new System.Windows.Forms.Panel();
            grid = new DevExpress.XtraGrid.GridControl();
            gridView = new DevExpress.XtraGrid.Views.Grid.GridView();
            panel3 = new System.Windows.Forms.Panel();
            txtTag = new System.Windows.Forms.TextBox();
            label2 = new System.Windows.Forms.Label();
            panel2 = new System.Windows.Forms.Panel();
            toolStrip2 = new System.Windows.Forms.ToolStrip();
            btnSave = new System.Windows.Forms.ToolStripButton();
            btnAdd = new System.Windows.Forms.ToolStripButton();
            btnInsert = new System.Windows.Forms.ToolStripButton();
            btnDelete = new System.Windows.Forms.ToolStripButton();
            btnSetRows = new System.Windows.Forms.ToolStripButton();
            lblNote = new System.Windows.Forms.Label();
            panel1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)grid).BeginInit();
            ((System.ComponentModel.ISupportInitialize)gridView).BeginInit();
            panel3.SuspendLayout();
            panel2.SuspendLayout();
            toolStrip2.SuspendLayout();
            SuspendLayout();
            // 
            // panel1
            // 
            panel1.Controls.Add(grid);
            panel1.Controls.Add(panel3);
            panel1.Controls.Add(panel2);
            panel1.Dock = System.Windows.Forms.DockStyle.Left;
            panel1.Location = new System.Drawing.Point(10, 12);
            panel1.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            panel1.Name = "panel1";
            panel1.Padding = new System.Windows.Forms.Padding(0, 0, 10, 0);
            panel1.Size = new System.Drawing.Size(499, 430);
            panel1.TabIndex = 0;
            // 
            // grid
            // 
            grid.Dock = System.Windows.Forms.DockStyle.Fill;
            grid.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            grid.Location = new System.Drawing.Point(0, 35);
            grid.MainView = gridView;
            grid.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            grid.Name = "grid";
            grid.Size = new System.Drawing.Size(489, 323);
            grid.TabIndex = 19;
            grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] { gridView });
            // 
            // gridView
            // 
            gridView.DetailHeight = 437;
            gridView.GridControl = grid;
            gridView.Name = "gridView";
            gridView.CellValueChanged += gridView_CellValueChanged;
            gridView.BeforeLeaveRow += gridView_BeforeLeaveRow;
            // 
            // panel3
            // 
            panel3.Controls.Add(lblNote);
            panel3.Controls.Add(txtTag);
            panel3.Controls.Add(label2);
            panel3.Dock = System.Windows.Forms.DockStyle.Bottom;
            panel3.Location = new System.Drawing.Point(0, 358);
            panel3.Name = "panel3";
            panel3.Size = new System.Drawing.Size(489, 72);
            panel3.TabIndex = 23;
            // 
            // txtTag
            // 
            txtTag.Location = new System.Drawing.Point(56, 37);
            txtTag.Name = "txtTag";
            txtTag.Size = new System.Drawing.Size(198, 27);
            txtTag.TabIndex = 1;
            txtTag.TextChanged += txtTag_TextChanged;
            // 
            // label2
            // 
            label2.AutoSize = true;
            label2.Location = new System.Drawing.Point(3, 40);
            label2.Name = "label2";
            label2.Size = new System.Drawing.Size(35, 20);
            label2.TabIndex = 0;
            label2.Text = "Tag:";
            //
            // lblNote
            // 
            lblNote.AutoSize = true;
            lblNote.Location = new System.Drawing.Point(3, 4);
            lblNote.Name = "lblNote";
            lblNote.Size = new System.Drawing.Size(458, 20);
            lblNote.TabIndex = 18;
            lblNote.Text = "Note: The speed ratio is ignored when the change type is set to Trip.";
            // 
            // panel2
            // 
            panel2.Controls.Add(toolStrip2);
            panel2.Dock = System.Windows.Forms.DockStyle.Top;
            panel2.Location = new System.Drawing.Point(0, 0);
            panel2.Name = "panel2";
            panel2.Size = new System.Drawing.Size(489, 35);
            panel2.TabIndex = 21;
            // 
            // toolStrip2
            // 
            toolStrip2.ImageScalingSize = new System.Drawing.Size(20, 20);
            toolStrip2.Items.AddRange(new System.Windows.Forms.ToolStripItem[] { btnSave, btnAdd, btnInsert, btnDelete, btnSetRows });
            toolStrip2.Location = new System.Drawing.Point(0, 0);
            toolStrip2.Name = "toolStrip2";
            toolStrip2.Size = new System.Drawing.Size(489, 27);
            toolStrip2.TabIndex = 20;
            toolStrip2.Text = "toolStrip2";
            // 
            // btnSave
            // 
            btnSave.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            btnSave.Image = (System.Drawing.Image)resources.GetObject("btnSave.Image");
            btnSave.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnSave.Name = "btnSave";
            btnSave.Size = new System.Drawing.Size(29, 24);
            btnSave.Text = "Save";
            btnSave.Click += btnSave_Click;
            // 
            // btnAdd
            // 
            btnAdd.Image = (System.Drawing.Image)resources.GetObject("btnAdd.Image");
            btnAdd.ImageTransparentColor = System.Drawing.Color.White;
            btnAdd.Name = "btnAdd";
            btnAdd.Size = new System.Drawing.Size(61, 24);
            btnAdd.Text = "Add";
            btnAdd.Click += btnAdd_Click;
            // 
            // btnInsert
            // 
            btnInsert.Image = (System.Drawing.Image)resources.GetObject("btnInsert.Image");
            btnInsert.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnInsert.Name = "btnInsert";
            btnInsert.Size = new System.Drawing.Size(69, 24);
            btnInsert.Text = "Insert";
            btnInsert.Click += btnInsert_Click;
            // 
            // btnDelete
            // 
            btnDelete.Image = (System.Drawing.Image)resources.GetObject("btnDelete.Image");
            btnDelete.ImageTransparentColor = System.Drawing.Color.White;
            btnDelete.Name = "btnDelete";
            btnDelete.Size = new System.Drawing.Size(77, 24);
            btnDelete.Text = "Delete";
            btnDelete.Click += btnDelete_Click;
            // 
            // btnSetRows
            // 
            btnSetRows.Image = (System.Drawing.Image)resources.GetObject("btnSetRows.Image");
            btnSetRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            btnSetRows.Name = "btnSetRows";
            btnSetRows.Size = new System.Drawing.Size(93, 24);
            btnSetRows.Text = "Set Rows";
            btnSetRows.Visible = false;
            // 
            // frmSurgePumpOpCurve
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(519, 454);
            Controls.Add(panel1);
            Icon = (System.Drawing.Icon)resources.GetObject("$this.Icon");
            KeyPreview = true;
            Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            Name = "frmSurgePumpOpCurve";
            Padding = new System.Windows.Forms.Padding(10, 12, 10, 12);
            StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            Text = "Curve";
            FormClosing += frmCurve_FormClosing;
            KeyDown += frmCurve_KeyDown;
            panel1.ResumeLayout(false);
            ((System.ComponentModel.ISupportInitialize)grid).EndInit();
            ((System.ComponentModel.ISupportInitialize)gridView).EndInit();
            panel3.ResumeLayout(false);
            panel3.PerformLayout();
            panel2.ResumeLayout(false);
            panel2.PerformLayout();
            toolStrip2.ResumeLayout(false);
            toolStrip2.PerformLayout();
            ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Panel panel1;
        private DevExpress.XtraGrid.GridControl grid;
        private DevExpress.XtraGrid.Views.Grid.GridView gridView;
        private System.Windows.Forms.ToolStrip toolStrip2;
        private System.Windows.Forms.ToolStripButton btnAdd;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private System.Windows.Forms.ToolStripButton btnSetRows;
        private System.Windows.Forms.Panel panel2;
        private System.Windows.Forms.Panel panel3;
        private System.Windows.Forms.TextBox txtTag;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ToolStripButton btnInsert;
        private System.Windows.Forms.ToolStripButton btnSave;
        private System.Windows.Forms.Label lblNote;
    }
}
