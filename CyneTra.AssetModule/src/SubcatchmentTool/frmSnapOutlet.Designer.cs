namespace CyneTra.AssetModule.SubcatchmentTool
{
    partial class frmSnapOutlet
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSnapOutlet));
            this.logoPictureBox = new System.Windows.Forms.PictureBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnRun = new System.Windows.Forms.Button();
            this.cmbInput = new System.Windows.Forms.ComboBox();
            this.lblAccumLyr = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtOutput = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtDescription = new System.Windows.Forms.TextBox();
            this.lblOK = new System.Windows.Forms.Label();
            this.lblError = new System.Windows.Forms.Label();
            this.chkSnap = new System.Windows.Forms.CheckBox();
            this.chkSelection = new System.Windows.Forms.CheckBox();
            this.txtDistance = new System.Windows.Forms.TextBox();
            this.lblMapUnit = new System.Windows.Forms.Label();
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // logoPictureBox
            // 
            this.logoPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("logoPictureBox.Image")));
            this.logoPictureBox.Location = new System.Drawing.Point(3, 8);
            this.logoPictureBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.logoPictureBox.Name = "logoPictureBox";
            this.logoPictureBox.Size = new System.Drawing.Size(173, 291);
            this.logoPictureBox.TabIndex = 13;
            this.logoPictureBox.TabStop = false;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(192, 264);
            this.btnClose.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(100, 34);
            this.btnClose.TabIndex = 35;
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnRun
            // 
            this.btnRun.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.btnRun.Location = new System.Drawing.Point(496, 266);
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
            this.cmbInput.Location = new System.Drawing.Point(381, 38);
            this.cmbInput.Name = "cmbInput";
            this.cmbInput.Size = new System.Drawing.Size(216, 28);
            this.cmbInput.TabIndex = 36;
            // 
            // lblAccumLyr
            // 
            this.lblAccumLyr.AutoSize = true;
            this.lblAccumLyr.Location = new System.Drawing.Point(192, 41);
            this.lblAccumLyr.Name = "lblAccumLyr";
            this.lblAccumLyr.Size = new System.Drawing.Size(129, 20);
            this.lblAccumLyr.TabIndex = 37;
            this.lblAccumLyr.Text = "Flow accum. layer:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(192, 118);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(94, 20);
            this.label2.TabIndex = 38;
            this.label2.Text = "Output layer:";
            // 
            // txtOutput
            // 
            this.txtOutput.Location = new System.Drawing.Point(381, 115);
            this.txtOutput.Name = "txtOutput";
            this.txtOutput.Size = new System.Drawing.Size(215, 27);
            this.txtOutput.TabIndex = 39;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtDescription);
            this.groupBox1.Location = new System.Drawing.Point(192, 148);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(404, 88);
            this.groupBox1.TabIndex = 40;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Description";
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new System.Drawing.Point(16, 26);
            this.txtDescription.Multiline = true;
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.Size = new System.Drawing.Size(368, 51);
            this.txtDescription.TabIndex = 40;
            // 
            // lblOK
            // 
            this.lblOK.AutoSize = true;
            this.lblOK.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblOK.Location = new System.Drawing.Point(208, 239);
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
            this.lblError.Location = new System.Drawing.Point(208, 239);
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(44, 20);
            this.lblError.TabIndex = 42;
            this.lblError.Text = "Error:";
            this.lblError.Visible = false;
            // 
            // chkSnap
            // 
            this.chkSnap.AutoSize = true;
            this.chkSnap.Location = new System.Drawing.Point(192, 8);
            this.chkSnap.Name = "chkSnap";
            this.chkSnap.Size = new System.Drawing.Size(264, 24);
            this.chkSnap.TabIndex = 45;
            this.chkSnap.Text = "Snap to highest flow accum. within:";
            this.chkSnap.UseVisualStyleBackColor = true;
            this.chkSnap.CheckedChanged += new System.EventHandler(this.chkSnap_CheckedChanged);
            // 
            // chkSelection
            // 
            this.chkSelection.AutoSize = true;
            this.chkSelection.Location = new System.Drawing.Point(192, 72);
            this.chkSelection.Name = "chkSelection";
            this.chkSelection.Size = new System.Drawing.Size(243, 24);
            this.chkSelection.TabIndex = 49;
            this.chkSelection.Text = "Apply to nodes in selection only";
            this.chkSelection.UseVisualStyleBackColor = true;
            // 
            // txtDistance
            // 
            this.txtDistance.Location = new System.Drawing.Point(465, 6);
            this.txtDistance.Name = "txtDistance";
            this.txtDistance.Size = new System.Drawing.Size(42, 27);
            this.txtDistance.TabIndex = 50;
            // 
            // lblMapUnit
            // 
            this.lblMapUnit.AutoSize = true;
            this.lblMapUnit.Location = new System.Drawing.Point(513, 8);
            this.lblMapUnit.Name = "lblMapUnit";
            this.lblMapUnit.Size = new System.Drawing.Size(84, 20);
            this.lblMapUnit.TabIndex = 51;
            this.lblMapUnit.Text = "(map units)";
            // 
            // frmSnapOutlet
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(612, 325);
            this.Controls.Add(this.lblMapUnit);
            this.Controls.Add(this.txtDistance);
            this.Controls.Add(this.chkSelection);
            this.Controls.Add(this.chkSnap);
            this.Controls.Add(this.lblOK);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.txtOutput);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.lblAccumLyr);
            this.Controls.Add(this.cmbInput);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnRun);
            this.Controls.Add(this.logoPictureBox);
            this.Controls.Add(this.lblError);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSnapOutlet";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Pour Points";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmSnapOutlet_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.PictureBox logoPictureBox;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnRun;
        private System.Windows.Forms.ComboBox cmbInput;
        private System.Windows.Forms.Label lblAccumLyr;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtOutput;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox txtDescription;
        private System.Windows.Forms.Label lblOK;
        private System.Windows.Forms.Label lblError;
        private System.Windows.Forms.CheckBox chkSnap;
        private System.Windows.Forms.CheckBox chkSelection;
        private System.Windows.Forms.TextBox txtDistance;
        private System.Windows.Forms.Label lblMapUnit;
    }
}
