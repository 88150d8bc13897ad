namespace CyneTra.ModelModule
{
    partial class frmPopulateConnectivity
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmPopulateConnectivity));
            this.logoPictureBox = new System.Windows.Forms.PictureBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.btnClearConnectivity = new System.Windows.Forms.Button();
            this.chkSelection = new System.Windows.Forms.CheckBox();
            this.chkCreateJunction = new System.Windows.Forms.CheckBox();
            this.chkOverwrite = new System.Windows.Forms.CheckBox();
            this.btnPopulateConnect = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // logoPictureBox
            // 
            this.logoPictureBox.Dock = System.Windows.Forms.DockStyle.Left;
            this.logoPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("logoPictureBox.Image")));
            this.logoPictureBox.Location = new System.Drawing.Point(12, 14);
            this.logoPictureBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.logoPictureBox.Name = "logoPictureBox";
            this.logoPictureBox.Size = new System.Drawing.Size(175, 270);
            this.logoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.Zoom;
            this.logoPictureBox.TabIndex = 13;
            this.logoPictureBox.TabStop = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.btnClearConnectivity);
            this.groupBox1.Controls.Add(this.chkSelection);
            this.groupBox1.Controls.Add(this.chkCreateJunction);
            this.groupBox1.Controls.Add(this.chkOverwrite);
            this.groupBox1.Location = new System.Drawing.Point(203, 14);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(510, 225);
            this.groupBox1.TabIndex = 14;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Connectivity Settings";
            // 
            // btnClearConnectivity
            // 
            this.btnClearConnectivity.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClearConnectivity.Location = new System.Drawing.Point(364, 178);
            this.btnClearConnectivity.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnClearConnectivity.Name = "btnClearConnectivity";
            this.btnClearConnectivity.Size = new System.Drawing.Size(139, 34);
            this.btnClearConnectivity.TabIndex = 35;
            this.btnClearConnectivity.Text = "Clear Connectivity";
            this.btnClearConnectivity.Click += new System.EventHandler(this.btnClearConnectivity_Click);
            // 
            // chkSelection
            // 
            this.chkSelection.AutoSize = true;
            this.chkSelection.Location = new System.Drawing.Point(18, 184);
            this.chkSelection.Name = "chkSelection";
            this.chkSelection.Size = new System.Drawing.Size(215, 24);
            this.chkSelection.TabIndex = 2;
            this.chkSelection.Text = "Apply to selected links only.";
            this.chkSelection.UseVisualStyleBackColor = true;
            // 
            // chkCreateJunction
            // 
            this.chkCreateJunction.AutoSize = true;
            this.chkCreateJunction.Location = new System.Drawing.Point(18, 84);
            this.chkCreateJunction.Name = "chkCreateJunction";
            this.chkCreateJunction.Size = new System.Drawing.Size(171, 24);
            this.chkCreateJunction.TabIndex = 1;
            this.chkCreateJunction.Text = "Create new junctions.";
            this.chkCreateJunction.UseVisualStyleBackColor = true;
            // 
            // chkOverwrite
            // 
            this.chkOverwrite.AutoSize = true;
            this.chkOverwrite.Location = new System.Drawing.Point(18, 40);
            this.chkOverwrite.Name = "chkOverwrite";
            this.chkOverwrite.Size = new System.Drawing.Size(370, 24);
            this.chkOverwrite.TabIndex = 0;
            this.chkOverwrite.Text = "Overwrite existing upstream/downstream node IDs.";
            this.chkOverwrite.UseVisualStyleBackColor = true;
            // 
            // btnPopulateConnect
            // 
            this.btnPopulateConnect.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnPopulateConnect.Location = new System.Drawing.Point(521, 245);
            this.btnPopulateConnect.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnPopulateConnect.Name = "btnPopulateConnect";
            this.btnPopulateConnect.Size = new System.Drawing.Size(192, 34);
            this.btnPopulateConnect.TabIndex = 34;
            this.btnPopulateConnect.Text = "Build Connectivity";
            this.btnPopulateConnect.Click += new System.EventHandler(this.btnPopulate_Click);
            // 
            // frmPopulateConnectivity
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(730, 298);
            this.Controls.Add(this.btnPopulateConnect);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.logoPictureBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmPopulateConnectivity";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Connectivity Builder";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmPopulateConnectivity_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);

        }
        #endregion
        private System.Windows.Forms.PictureBox logoPictureBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnPopulateConnect;
        private System.Windows.Forms.CheckBox chkCreateJunction;
        private System.Windows.Forms.CheckBox chkOverwrite;
        private System.Windows.Forms.CheckBox chkSelection;
        private System.Windows.Forms.Button btnClearConnectivity;
    }
}
