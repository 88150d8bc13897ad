namespace CyneTra.ModelModule.SWMM
{
    partial class frmSnowPack
    {
        /// <summary>
        ///  Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        ///  Clean up any resources being used.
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
        ///  Required method for Designer support - do not modify
        ///  the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            btnOK = new System.Windows.Forms.Button();
            btnCancel = new System.Windows.Forms.Button();
            tab = new DevExpress.XtraTab.XtraTabControl();
            tabPagePlowable = new DevExpress.XtraTab.XtraTabPage();
            gridPlowable = new System.Windows.Forms.PropertyGrid();
            tabPageImpervious = new DevExpress.XtraTab.XtraTabPage();
            gridImpervious = new System.Windows.Forms.PropertyGrid();
            tabPagePervious = new DevExpress.XtraTab.XtraTabPage();
            gridPervious = new System.Windows.Forms.PropertyGrid();
            tabPageRemoval = new DevExpress.XtraTab.XtraTabPage();
            gridRemoval = new System.Windows.Forms.PropertyGrid();
            ((System.ComponentModel.ISupportInitialize)tab).BeginInit();
            tab.SuspendLayout();
            tabPagePlowable.SuspendLayout();
            tabPageImpervious.SuspendLayout();
            tabPagePervious.SuspendLayout();
            tabPageRemoval.SuspendLayout();
            SuspendLayout();
            // 
            // btnOK
            // 
            btnOK.DialogResult = System.Windows.Forms.DialogResult.OK;
            btnOK.Location = new System.Drawing.Point(608, 407);
            btnOK.Name = "btnOK";
            btnOK.Size = new System.Drawing.Size(94, 29);
            btnOK.TabIndex = 3;
            btnOK.Text = "OK";
            btnOK.UseVisualStyleBackColor = true;
            btnOK.Click += btnOK_Click;
            // 
            // btnCancel
            // 
            btnCancel.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            btnCancel.Location = new System.Drawing.Point(15, 406);
            btnCancel.Name = "btnCancel";
            btnCancel.Size = new System.Drawing.Size(94, 29);
            btnCancel.TabIndex = 4;
            btnCancel.Text = "Cancel";
            btnCancel.UseVisualStyleBackColor = true;
            // 
            // tab
            // 
            tab.Location = new System.Drawing.Point(15, 17);
            tab.Name = "tab";
            tab.Padding = new System.Windows.Forms.Padding(5);
            tab.SelectedTabPage = tabPagePlowable;
            tab.Size = new System.Drawing.Size(687, 384);
            tab.TabIndex = 5;
            tab.TabPages.AddRange(new DevExpress.XtraTab.XtraTabPage[] { tabPagePlowable, tabPageImpervious, tabPagePervious, tabPageRemoval });
            // 
            // tabPagePlowable
            // 
            tabPagePlowable.Controls.Add(gridPlowable);
            tabPagePlowable.Name = "tabPagePlowable";
            tabPagePlowable.Size = new System.Drawing.Size(685, 354);
            tabPagePlowable.Text = "Plowable";
            // 
            // gridPlowable
            // 
            gridPlowable.Dock = System.Windows.Forms.DockStyle.Fill;
            gridPlowable.Location = new System.Drawing.Point(0, 0);
            gridPlowable.Name = "gridPlowable";
            gridPlowable.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            gridPlowable.Size = new System.Drawing.Size(685, 354);
            gridPlowable.TabIndex = 3;
            // 
            // tabPageImpervious
            // 
            tabPageImpervious.Controls.Add(gridImpervious);
            tabPageImpervious.Name = "tabPageImpervious";
            tabPageImpervious.Size = new System.Drawing.Size(685, 354);
            tabPageImpervious.Text = "Impervious";
            // 
            // gridImpervious
            // 
            gridImpervious.Dock = System.Windows.Forms.DockStyle.Fill;
            gridImpervious.Location = new System.Drawing.Point(0, 0);
            gridImpervious.Name = "gridImpervious";
            gridImpervious.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            gridImpervious.Size = new System.Drawing.Size(685, 354);
            gridImpervious.TabIndex = 4;
            // 
            // tabPagePervious
            // 
            tabPagePervious.Controls.Add(gridPervious);
            tabPagePervious.Name = "tabPagePervious";
            tabPagePervious.Size = new System.Drawing.Size(685, 354);
            tabPagePervious.Text = "Pervious";
            // 
            // gridPervious
            // 
            gridPervious.Dock = System.Windows.Forms.DockStyle.Fill;
            gridPervious.Location = new System.Drawing.Point(0, 0);
            gridPervious.Name = "gridPervious";
            gridPervious.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            gridPervious.Size = new System.Drawing.Size(685, 354);
            gridPervious.TabIndex = 4;
            // 
            // tabPageRemoval
            // 
            tabPageRemoval.Controls.Add(gridRemoval);
            tabPageRemoval.Name = "tabPageRemoval";
            tabPageRemoval.Size = new System.Drawing.Size(685, 354);
            tabPageRemoval.Text = "Removal";
            // 
            // gridRemoval
            // 
            gridRemoval.Dock = System.Windows.Forms.DockStyle.Fill;
            gridRemoval.Location = new System.Drawing.Point(0, 0);
            gridRemoval.Name = "gridRemoval";
            gridRemoval.PropertySort = System.Windows.Forms.PropertySort.NoSort;
            gridRemoval.Size = new System.Drawing.Size(685, 354);
            gridRemoval.TabIndex = 4;
            // 
            // frmSnowPack
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(718, 449);
            Controls.Add(tab);
            Controls.Add(btnCancel);
            Controls.Add(btnOK);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            KeyPreview = true;
            Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmSnowPack";
            Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Snow Pack";
            KeyDown += frmSnowPack_KeyDown;
            ((System.ComponentModel.ISupportInitialize)tab).EndInit();
            tab.ResumeLayout(false);
            tabPagePlowable.ResumeLayout(false);
            tabPageImpervious.ResumeLayout(false);
            tabPagePervious.ResumeLayout(false);
            tabPageRemoval.ResumeLayout(false);
            ResumeLayout(false);
        }

        #endregion

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private DevExpress.XtraTab.XtraTabControl tab;
        private DevExpress.XtraTab.XtraTabPage tabPagePlowable;
        private DevExpress.XtraTab.XtraTabPage tabPageImpervious;
        private DevExpress.XtraTab.XtraTabPage tabPagePervious;
        private System.Windows.Forms.PropertyGrid gridPlowable;
        private System.Windows.Forms.PropertyGrid gridImpervious;
        private System.Windows.Forms.PropertyGrid gridPervious;
        private DevExpress.XtraTab.XtraTabPage tabPageRemoval;
        private System.Windows.Forms.PropertyGrid gridRemoval;
    }
}
