namespace CyneTra.ModelModule
{
    partial class frmPopulateConnectivity
    {
        /// <summary>
        /// Required designer variable.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        private System.Windows.Forms.PictureBox logoPictureBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnPopulateConnect;
        private System.Windows.Forms.CheckBox chkCreateJunction;
        private System.Windows.Forms.CheckBox chkOverwrite;
        private System.Windows.Forms.CheckBox chkSelection;
        private System.Windows.Forms.Button btnClearConnectivity;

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
            logoPictureBox = new System.Windows.Forms.PictureBox();
            groupBox1 = new System.Windows.Forms.GroupBox();
            btnClearConnectivity = new System.Windows.Forms.Button();
            chkSelection = new System.Windows.Forms.CheckBox();
            chkCreateJunction = new System.Windows.Forms.CheckBox();
            chkOverwrite = new System.Windows.Forms.CheckBox();
            btnPopulateConnect = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)logoPictureBox).BeginInit();
            groupBox1.SuspendLayout();
            SuspendLayout();
            // 
            // logoPictureBox
            // 
            logoPictureBox.Image = (System.Drawing.Image)resources.GetObject("logoPictureBox.Image");
            logoPictureBox.Location = new System.Drawing.Point(16, 6);
            logoPictureBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            logoPictureBox.Name = "logoPictureBox";
            logoPictureBox.Size = new System.Drawing.Size(198, 265);
            logoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            logoPictureBox.TabIndex = 13;
            logoPictureBox.TabStop = false;
            // 
            // groupBox1
            // 
            groupBox1.Controls.Add(btnClearConnectivity);
            groupBox1.Controls.Add(chkSelection);
            groupBox1.Controls.Add(chkCreateJunction);
            groupBox1.Controls.Add(chkOverwrite);
            groupBox1.Location = new System.Drawing.Point(221, 6);
            groupBox1.Name = "groupBox1";
            groupBox1.Size = new System.Drawing.Size(510, 225);
            groupBox1.TabIndex = 14;
            groupBox1.TabStop = false;
            groupBox1.Text = "Connectivity Settings";
            // 
            // btnClearConnectivity
            // 
            btnClearConnectivity.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnClearConnectivity.Location = new System.Drawing.Point(364, 178);
            btnClearConnectivity.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            btnClearConnectivity.Name = "btnClearConnectivity";
            btnClearConnectivity.Size = new System.Drawing.Size(139, 34);
            btnClearConnectivity.TabIndex = 35;
            btnClearConnectivity.Text = "Clear Connectivity";
            btnClearConnectivity.Click += btnClearConnectivity_Click;
            // 
            // chkSelection
            // 
            chkSelection.AutoSize = true;
            chkSelection.Location = new System.Drawing.Point(18, 184);
            chkSelection.Name = "chkSelection";
            chkSelection.Size = new System.Drawing.Size(215, 24);
            chkSelection.TabIndex = 2;
            chkSelection.Text = "Apply to selected links only.";
            chkSelection.UseVisualStyleBackColor = true;
            // 
            // chkCreateJunction
            // 
            chkCreateJunction.AutoSize = true;
            chkCreateJunction.Location = new System.Drawing.Point(18, 84);
            chkCreateJunction.Name = "chkCreateJunction";
            chkCreateJunction.Size = new System.Drawing.Size(171, 24);
            chkCreateJunction.TabIndex = 1;
            chkCreateJunction.Text = "Create new junctions.";
            chkCreateJunction.UseVisualStyleBackColor = true;
            // 
            // chkOverwrite
            // 
            chkOverwrite.AutoSize = true;
            chkOverwrite.Location = new System.Drawing.Point(18, 40);
            chkOverwrite.Name = "chkOverwrite";
            chkOverwrite.Size = new System.Drawing.Size(370, 24);
            chkOverwrite.TabIndex = 0;
            chkOverwrite.Text = "Overwrite existing upstream/downstream node IDs.";
            chkOverwrite.UseVisualStyleBackColor = true;
            // 
            // btnPopulateConnect
            // 
            btnPopulateConnect.Anchor = System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right;
            btnPopulateConnect.Location = new System.Drawing.Point(539, 237);
            btnPopulateConnect.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            btnPopulateConnect.Name = "btnPopulateConnect";
            btnPopulateConnect.Size = new System.Drawing.Size(192, 34);
            btnPopulateConnect.TabIndex = 34;
            btnPopulateConnect.Text = "Build Connectivity";
            btnPopulateConnect.Click += btnPopulate_Click;
            // 
            // frmPopulateConnectivity
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(747, 290);
            Controls.Add(btnPopulateConnect);
            Controls.Add(groupBox1);
            Controls.Add(logoPictureBox);
            FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            KeyPreview = true;
            Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmPopulateConnectivity";
            Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            Text = "Connectivity Builder";
            KeyDown += frmPopulateConnectivity_KeyDown;
            ((System.ComponentModel.ISupportInitialize)logoPictureBox).EndInit();
            groupBox1.ResumeLayout(false);
            groupBox1.PerformLayout();
            ResumeLayout(false);
        }

        #endregion
    }
}
