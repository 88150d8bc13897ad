namespace CyneTra.AssetModule.FloodModeling
{
    partial class frmFloodReach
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmFloodReach));
            this.logoPictureBox = new System.Windows.Forms.PictureBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnRun = new System.Windows.Forms.Button();
            this.cmbInput = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtDescription = new System.Windows.Forms.TextBox();
            this.lblOK = new System.Windows.Forms.Label();
            this.lblError = new System.Windows.Forms.Label();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnAutoBackward = new System.Windows.Forms.ToolStripButton();
            this.btnBackward = new System.Windows.Forms.ToolStripButton();
            this.lblTime = new System.Windows.Forms.ToolStripLabel();
            this.cmbTime = new System.Windows.Forms.ToolStripComboBox();
            this.btnForward = new System.Windows.Forms.ToolStripButton();
            this.btnAutoForward = new System.Windows.Forms.ToolStripButton();
            this.btnStop = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnWorstCase = new System.Windows.Forms.ToolStripButton();
            this.chkFloodedNode = new System.Windows.Forms.CheckBox();
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // logoPictureBox
            // 
            this.logoPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("logoPictureBox.Image")));
            this.logoPictureBox.Location = new System.Drawing.Point(12, 33);
            this.logoPictureBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.logoPictureBox.Name = "logoPictureBox";
            this.logoPictureBox.Size = new System.Drawing.Size(173, 260);
            this.logoPictureBox.TabIndex = 13;
            this.logoPictureBox.TabStop = false;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(193, 259);
            this.btnClose.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(100, 34);
            this.btnClose.TabIndex = 35;
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnRun
            // 
            this.btnRun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRun.Location = new System.Drawing.Point(448, 259);
            this.btnRun.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(100, 34);
            this.btnRun.TabIndex = 34;
            this.btnRun.Text = "Run";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // cmbInput
            // 
            this.cmbInput.FormattingEnabled = true;
            this.cmbInput.Location = new System.Drawing.Point(334, 43);
            this.cmbInput.Name = "cmbInput";
            this.cmbInput.Size = new System.Drawing.Size(200, 28);
            this.cmbInput.TabIndex = 36;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(193, 43);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(109, 20);
            this.label1.TabIndex = 37;
            this.label1.Text = "Elevation layer:";
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtDescription);
            this.groupBox1.Location = new System.Drawing.Point(193, 116);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(355, 96);
            this.groupBox1.TabIndex = 40;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Description";
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new System.Drawing.Point(16, 26);
            this.txtDescription.Multiline = true;
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.Size = new System.Drawing.Size(325, 58);
            this.txtDescription.TabIndex = 40;
            // 
            // lblOK
            // 
            this.lblOK.AutoSize = true;
            this.lblOK.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblOK.Location = new System.Drawing.Point(193, 224);
            this.lblOK.Name = "lblOK";
            this.lblOK.Size = new System.Drawing.Size(29, 20);
            this.lblOK.TabIndex = 41;
            this.lblOK.Text = "OK";
            this.lblOK.Visible = false;
            // 
            // lblError
            // 
            this.lblError.AutoSize = true;
            this.lblError.ForeColor = System.Drawing.Color.OrangeRed;
            this.lblError.Location = new System.Drawing.Point(193, 224);
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(44, 20);
            this.lblError.TabIndex = 42;
            this.lblError.Text = "Error:";
            this.lblError.Visible = false;
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnAutoBackward,
            this.btnBackward,
            this.lblTime,
            this.cmbTime,
            this.btnForward,
            this.btnAutoForward,
            this.btnStop,
            this.toolStripSeparator1,
            this.btnWorstCase});
            this.toolStrip1.Location = new System.Drawing.Point(12, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(546, 28);
            this.toolStrip1.TabIndex = 44;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnAutoBackward
            // 
            this.btnAutoBackward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAutoBackward.Image = ((System.Drawing.Image)(resources.GetObject("btnAutoBackward.Image")));
            this.btnAutoBackward.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAutoBackward.Name = "btnAutoBackward";
            this.btnAutoBackward.Size = new System.Drawing.Size(29, 25);
            this.btnAutoBackward.Text = "Auto Backward";
            this.btnAutoBackward.ToolTipText = "Auto Backward";
            this.btnAutoBackward.Click += new System.EventHandler(this.btnAutoBackward_Click);
            // 
            // btnBackward
            // 
            this.btnBackward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnBackward.Image = ((System.Drawing.Image)(resources.GetObject("btnBackward.Image")));
            this.btnBackward.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnBackward.Name = "btnBackward";
            this.btnBackward.RightToLeftAutoMirrorImage = true;
            this.btnBackward.Size = new System.Drawing.Size(29, 25);
            this.btnBackward.Text = "Move Backward";
            this.btnBackward.Click += new System.EventHandler(this.btnBackward_Click);
            // 
            // lblTime
            // 
            this.lblTime.Name = "lblTime";
            this.lblTime.Size = new System.Drawing.Size(45, 25);
            this.lblTime.Text = "Time:";
            // 
            // cmbTime
            // 
            this.cmbTime.Name = "cmbTime";
            this.cmbTime.Size = new System.Drawing.Size(180, 28);
            this.cmbTime.SelectedIndexChanged += new System.EventHandler(this.cmbTime_SelectedIndexChanged);
            // 
            // btnForward
            // 
            this.btnForward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnForward.Image = ((System.Drawing.Image)(resources.GetObject("btnForward.Image")));
            this.btnForward.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnForward.Name = "btnForward";
            this.btnForward.Size = new System.Drawing.Size(29, 25);
            this.btnForward.Text = "Move Forward";
            this.btnForward.Click += new System.EventHandler(this.btnForward_Click);
            // 
            // btnAutoForward
            // 
            this.btnAutoForward.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnAutoForward.Image = ((System.Drawing.Image)(resources.GetObject("btnAutoForward.Image")));
            this.btnAutoForward.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAutoForward.Name = "btnAutoForward";
            this.btnAutoForward.Size = new System.Drawing.Size(29, 25);
            this.btnAutoForward.Text = "Auto Forward";
            this.btnAutoForward.Click += new System.EventHandler(this.btnAutoForward_Click);
            // 
            // btnStop
            // 
            this.btnStop.Image = ((System.Drawing.Image)(resources.GetObject("btnStop.Image")));
            this.btnStop.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnStop.Name = "btnStop";
            this.btnStop.Size = new System.Drawing.Size(64, 25);
            this.btnStop.Text = "Stop";
            this.btnStop.Click += new System.EventHandler(this.btnStop_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 28);
            // 
            // btnWorstCase
            // 
            this.btnWorstCase.Image = ((System.Drawing.Image)(resources.GetObject("btnWorstCase.Image")));
            this.btnWorstCase.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnWorstCase.Name = "btnWorstCase";
            this.btnWorstCase.Size = new System.Drawing.Size(106, 25);
            this.btnWorstCase.Text = "Worst Case";
            this.btnWorstCase.ToolTipText = "Show worst case scenario";
            this.btnWorstCase.Click += new System.EventHandler(this.btnWorstCase_Click);
            // 
            // chkFloodedNode
            // 
            this.chkFloodedNode.AutoSize = true;
            this.chkFloodedNode.Location = new System.Drawing.Point(209, 86);
            this.chkFloodedNode.Name = "chkFloodedNode";
            this.chkFloodedNode.Size = new System.Drawing.Size(221, 24);
            this.chkFloodedNode.TabIndex = 45;
            this.chkFloodedNode.Text = "Apply to flooded nodes only";
            this.chkFloodedNode.UseVisualStyleBackColor = true;
            // 
            // frmFloodReach
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(570, 315);
            this.Controls.Add(this.chkFloodedNode);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.lblOK);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmbInput);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnRun);
            this.Controls.Add(this.logoPictureBox);
            this.Controls.Add(this.lblError);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmFloodReach";
            this.Padding = new System.Windows.Forms.Padding(12, 0, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Urban Flood Simulation";
            this.FormClosed += new System.Windows.Forms.FormClosedEventHandler(this.frmFloodReach_FormClosed);
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox logoPictureBox;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnRun;
        private System.Windows.Forms.ComboBox cmbInput;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox txtDescription;
        private System.Windows.Forms.Label lblOK;
        private System.Windows.Forms.Label lblError;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnAutoBackward;
        private System.Windows.Forms.ToolStripButton btnBackward;
        private System.Windows.Forms.ToolStripLabel lblTime;
        private System.Windows.Forms.ToolStripComboBox cmbTime;
        private System.Windows.Forms.ToolStripButton btnForward;
        private System.Windows.Forms.ToolStripButton btnAutoForward;
        private System.Windows.Forms.ToolStripButton btnStop;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.CheckBox chkFloodedNode;
        private System.Windows.Forms.ToolStripButton btnWorstCase;
    }
}
