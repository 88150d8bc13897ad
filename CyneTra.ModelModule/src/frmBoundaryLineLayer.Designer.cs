namespace CyneTra.ModelModule
{
    partial class frmBoundaryLineLayer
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
            this.okButton = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.cmbTSFld = new System.Windows.Forms.ComboBox();
            this.lblHydrantPipeIDFld = new System.Windows.Forms.Label();
            this.btnCreateLayer = new System.Windows.Forms.Button();
            this.cmbIDFld = new System.Windows.Forms.ComboBox();
            this.lblHydrantIDFld = new System.Windows.Forms.Label();
            this.cmbLayer = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chkRemoveGIS = new System.Windows.Forms.CheckBox();
            this.btnUpdateSymbol = new System.Windows.Forms.Button();
            this.cmbLevelFld = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbRCFld = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(420, 304);
            this.okButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(100, 34);
            this.okButton.TabIndex = 25;
            this.okButton.Text = "&OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(19, 304);
            this.button1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 34);
            this.button1.TabIndex = 26;
            this.button1.Text = "&Cancel";
            this.button1.Click += new System.EventHandler(this.button1_Click);
            // 
            // cmbTSFld
            // 
            this.cmbTSFld.FormattingEnabled = true;
            this.cmbTSFld.Location = new System.Drawing.Point(211, 132);
            this.cmbTSFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbTSFld.Name = "cmbTSFld";
            this.cmbTSFld.Size = new System.Drawing.Size(180, 28);
            this.cmbTSFld.TabIndex = 65;
            // 
            // lblHydrantPipeIDFld
            // 
            this.lblHydrantPipeIDFld.AutoSize = true;
            this.lblHydrantPipeIDFld.Location = new System.Drawing.Point(19, 135);
            this.lblHydrantPipeIDFld.Name = "lblHydrantPipeIDFld";
            this.lblHydrantPipeIDFld.Size = new System.Drawing.Size(186, 20);
            this.lblHydrantPipeIDFld.TabIndex = 64;
            this.lblHydrantPipeIDFld.Text = "Timeseries field (optional):";
            // 
            // btnCreateLayer
            // 
            this.btnCreateLayer.Location = new System.Drawing.Point(19, 213);
            this.btnCreateLayer.Name = "btnCreateLayer";
            this.btnCreateLayer.Size = new System.Drawing.Size(372, 34);
            this.btnCreateLayer.TabIndex = 63;
            this.btnCreateLayer.Text = "Create Boundary Layer";
            this.btnCreateLayer.UseVisualStyleBackColor = true;
            this.btnCreateLayer.Click += new System.EventHandler(this.btnCreateLayer_Click);
            // 
            // cmbIDFld
            // 
            this.cmbIDFld.FormattingEnabled = true;
            this.cmbIDFld.Location = new System.Drawing.Point(211, 60);
            this.cmbIDFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbIDFld.Name = "cmbIDFld";
            this.cmbIDFld.Size = new System.Drawing.Size(180, 28);
            this.cmbIDFld.TabIndex = 57;
            // 
            // lblHydrantIDFld
            // 
            this.lblHydrantIDFld.AutoSize = true;
            this.lblHydrantIDFld.Location = new System.Drawing.Point(19, 63);
            this.lblHydrantIDFld.Name = "lblHydrantIDFld";
            this.lblHydrantIDFld.Size = new System.Drawing.Size(128, 20);
            this.lblHydrantIDFld.TabIndex = 56;
            this.lblHydrantIDFld.Text = "Boundary ID field:";
            // 
            // cmbLayer
            // 
            this.cmbLayer.FormattingEnabled = true;
            this.cmbLayer.Location = new System.Drawing.Point(211, 16);
            this.cmbLayer.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbLayer.Name = "cmbLayer";
            this.cmbLayer.Size = new System.Drawing.Size(180, 28);
            this.cmbLayer.TabIndex = 53;
            this.cmbLayer.SelectedIndexChanged += new System.EventHandler(this.cmbLayer_SelectedIndexChanged);
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(19, 19);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(139, 20);
            this.label1.TabIndex = 56;
            this.label1.Text = "Boundary line layer:";
            // 
            // chkRemoveGIS
            // 
            this.chkRemoveGIS.AutoSize = true;
            this.chkRemoveGIS.Location = new System.Drawing.Point(19, 253);
            this.chkRemoveGIS.Name = "chkRemoveGIS";
            this.chkRemoveGIS.Size = new System.Drawing.Size(333, 24);
            this.chkRemoveGIS.TabIndex = 66;
            this.chkRemoveGIS.Text = "Remove associated GIS feature upon deletion";
            this.chkRemoveGIS.UseVisualStyleBackColor = true;
            // 
            // btnUpdateSymbol
            // 
            this.btnUpdateSymbol.Location = new System.Drawing.Point(397, 15);
            this.btnUpdateSymbol.Name = "btnUpdateSymbol";
            this.btnUpdateSymbol.Size = new System.Drawing.Size(126, 29);
            this.btnUpdateSymbol.TabIndex = 67;
            this.btnUpdateSymbol.Text = "Update Symbols";
            this.btnUpdateSymbol.UseVisualStyleBackColor = true;
            this.btnUpdateSymbol.Click += new System.EventHandler(this.btnUpdateSymbol_Click);
            // 
            // cmbLevelFld
            // 
            this.cmbLevelFld.FormattingEnabled = true;
            this.cmbLevelFld.Location = new System.Drawing.Point(211, 96);
            this.cmbLevelFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbLevelFld.Name = "cmbLevelFld";
            this.cmbLevelFld.Size = new System.Drawing.Size(180, 28);
            this.cmbLevelFld.TabIndex = 69;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(19, 99);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(150, 20);
            this.label2.TabIndex = 68;
            this.label2.Text = "Level field (optional):";
            // 
            // cmbRCFld
            // 
            this.cmbRCFld.FormattingEnabled = true;
            this.cmbRCFld.Location = new System.Drawing.Point(239, 168);
            this.cmbRCFld.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbRCFld.Name = "cmbRCFld";
            this.cmbRCFld.Size = new System.Drawing.Size(152, 28);
            this.cmbRCFld.TabIndex = 71;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(19, 171);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(198, 20);
            this.label3.TabIndex = 70;
            this.label3.Text = "Rating curve field (optional):";
            // 
            // frmBoundaryLineLayer
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(536, 357);
            this.Controls.Add(this.cmbRCFld);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.cmbLevelFld);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.btnUpdateSymbol);
            this.Controls.Add(this.chkRemoveGIS);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cmbTSFld);
            this.Controls.Add(this.cmbIDFld);
            this.Controls.Add(this.lblHydrantPipeIDFld);
            this.Controls.Add(this.btnCreateLayer);
            this.Controls.Add(this.cmbLayer);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.lblHydrantIDFld);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmBoundaryLineLayer";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Set Boundary Line Layer";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmFireflowOption_KeyDown);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.ComboBox cmbLayer;
        private System.Windows.Forms.ComboBox cmbIDFld;
        private System.Windows.Forms.Label lblHydrantIDFld;
        private System.Windows.Forms.Button btnCreateLayer;
        private System.Windows.Forms.ComboBox cmbTSFld;
        private System.Windows.Forms.Label lblHydrantPipeIDFld;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkRemoveGIS;
        private System.Windows.Forms.Button btnUpdateSymbol;
        private System.Windows.Forms.ComboBox cmbLevelFld;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbRCFld;
        private System.Windows.Forms.Label label3;
    }
}
