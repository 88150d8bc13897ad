namespace CyneTra.AssetModule
{
    partial class frmCreateAssetMap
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmCreateAssetMap));
            this.logoPictureBox = new System.Windows.Forms.PictureBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.optDataTypeRUL = new System.Windows.Forms.RadioButton();
            this.optDataTypeInspection = new System.Windows.Forms.RadioButton();
            this.optDataTypeRehab = new System.Windows.Forms.RadioButton();
            this.optDataTypeLCCA = new System.Windows.Forms.RadioButton();
            this.optDataTypeFailurePrediction = new System.Windows.Forms.RadioButton();
            this.optDataTypeRisk = new System.Windows.Forms.RadioButton();
            this.btnCreateMap = new System.Windows.Forms.Button();
            this.chkHeatMap = new System.Windows.Forms.CheckBox();
            this.chkLabel = new System.Windows.Forms.CheckBox();
            this.lblNodeDecimals = new System.Windows.Forms.Label();
            this.cmbDecimal = new System.Windows.Forms.ComboBox();
            this.cmbField = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnClearSelection = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.SuspendLayout();
            // 
            // logoPictureBox
            // 
            this.logoPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("logoPictureBox.Image")));
            this.logoPictureBox.Location = new System.Drawing.Point(16, 6);
            this.logoPictureBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.logoPictureBox.Name = "logoPictureBox";
            this.logoPictureBox.Size = new System.Drawing.Size(198, 368);
            this.logoPictureBox.SizeMode = System.Windows.Forms.PictureBoxSizeMode.StretchImage;
            this.logoPictureBox.TabIndex = 13;
            this.logoPictureBox.TabStop = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.optDataTypeRUL);
            this.groupBox1.Controls.Add(this.optDataTypeInspection);
            this.groupBox1.Controls.Add(this.optDataTypeRehab);
            this.groupBox1.Controls.Add(this.optDataTypeLCCA);
            this.groupBox1.Controls.Add(this.optDataTypeFailurePrediction);
            this.groupBox1.Controls.Add(this.optDataTypeRisk);
            this.groupBox1.Location = new System.Drawing.Point(235, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(413, 202);
            this.groupBox1.TabIndex = 14;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Color Map Datasource";
            // 
            // optDataTypeRUL
            // 
            this.optDataTypeRUL.AutoSize = true;
            this.optDataTypeRUL.Location = new System.Drawing.Point(20, 141);
            this.optDataTypeRUL.Name = "optDataTypeRUL";
            this.optDataTypeRUL.Size = new System.Drawing.Size(174, 24);
            this.optDataTypeRUL.TabIndex = 5;
            this.optDataTypeRUL.TabStop = true;
            this.optDataTypeRUL.Text = "Remaining Useful Life";
            this.optDataTypeRUL.UseVisualStyleBackColor = true;
            this.optDataTypeRUL.CheckedChanged += new System.EventHandler(this.optDataTypeRUL_CheckedChanged);
            // 
            // optDataTypeInspection
            // 
            this.optDataTypeInspection.AutoSize = true;
            this.optDataTypeInspection.Location = new System.Drawing.Point(20, 21);
            this.optDataTypeInspection.Name = "optDataTypeInspection";
            this.optDataTypeInspection.Size = new System.Drawing.Size(98, 24);
            this.optDataTypeInspection.TabIndex = 4;
            this.optDataTypeInspection.TabStop = true;
            this.optDataTypeInspection.Text = "Inspection";
            this.optDataTypeInspection.UseVisualStyleBackColor = true;
            this.optDataTypeInspection.CheckedChanged += new System.EventHandler(this.optDataTypeInspection_CheckedChanged);
            // 
            // optDataTypeRehab
            // 
            this.optDataTypeRehab.AutoSize = true;
            this.optDataTypeRehab.Location = new System.Drawing.Point(20, 171);
            this.optDataTypeRehab.Name = "optDataTypeRehab";
            this.optDataTypeRehab.Size = new System.Drawing.Size(60, 24);
            this.optDataTypeRehab.TabIndex = 3;
            this.optDataTypeRehab.TabStop = true;
            this.optDataTypeRehab.Text = "R&&R";
            this.optDataTypeRehab.UseVisualStyleBackColor = true;
            this.optDataTypeRehab.CheckedChanged += new System.EventHandler(this.optDataTypeRehab_CheckedChanged);
            // 
            // optDataTypeLCCA
            // 
            this.optDataTypeLCCA.AutoSize = true;
            this.optDataTypeLCCA.Location = new System.Drawing.Point(20, 111);
            this.optDataTypeLCCA.Name = "optDataTypeLCCA";
            this.optDataTypeLCCA.Size = new System.Drawing.Size(64, 24);
            this.optDataTypeLCCA.TabIndex = 2;
            this.optDataTypeLCCA.TabStop = true;
            this.optDataTypeLCCA.Text = "LCCA";
            this.optDataTypeLCCA.UseVisualStyleBackColor = true;
            this.optDataTypeLCCA.CheckedChanged += new System.EventHandler(this.optDataTypeLCCA_CheckedChanged);
            // 
            // optDataTypeFailurePrediction
            // 
            this.optDataTypeFailurePrediction.AutoSize = true;
            this.optDataTypeFailurePrediction.Location = new System.Drawing.Point(20, 81);
            this.optDataTypeFailurePrediction.Name = "optDataTypeFailurePrediction";
            this.optDataTypeFailurePrediction.Size = new System.Drawing.Size(208, 24);
            this.optDataTypeFailurePrediction.TabIndex = 1;
            this.optDataTypeFailurePrediction.TabStop = true;
            this.optDataTypeFailurePrediction.Text = "AI failure prediction results";
            this.optDataTypeFailurePrediction.UseVisualStyleBackColor = true;
            this.optDataTypeFailurePrediction.CheckedChanged += new System.EventHandler(this.optDataTypeFailurePrediction_CheckedChanged);
            // 
            // optDataTypeRisk
            // 
            this.optDataTypeRisk.AutoSize = true;
            this.optDataTypeRisk.Location = new System.Drawing.Point(20, 51);
            this.optDataTypeRisk.Name = "optDataTypeRisk";
            this.optDataTypeRisk.Size = new System.Drawing.Size(102, 24);
            this.optDataTypeRisk.TabIndex = 0;
            this.optDataTypeRisk.TabStop = true;
            this.optDataTypeRisk.Text = "Risk results";
            this.optDataTypeRisk.UseVisualStyleBackColor = true;
            this.optDataTypeRisk.CheckedChanged += new System.EventHandler(this.optDataTypeRisk_CheckedChanged);
            // 
            // btnCreateMap
            // 
            this.btnCreateMap.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCreateMap.Location = new System.Drawing.Point(548, 340);
            this.btnCreateMap.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnCreateMap.Name = "btnCreateMap";
            this.btnCreateMap.Size = new System.Drawing.Size(100, 34);
            this.btnCreateMap.TabIndex = 34;
            this.btnCreateMap.Text = "Create Map";
            this.btnCreateMap.Click += new System.EventHandler(this.btnCreateMap_Click);
            // 
            // chkHeatMap
            // 
            this.chkHeatMap.AutoSize = true;
            this.chkHeatMap.Location = new System.Drawing.Point(234, 255);
            this.chkHeatMap.Name = "chkHeatMap";
            this.chkHeatMap.Size = new System.Drawing.Size(147, 24);
            this.chkHeatMap.TabIndex = 39;
            this.chkHeatMap.Text = "Display heat map";
            this.chkHeatMap.UseVisualStyleBackColor = true;
            // 
            // chkLabel
            // 
            this.chkLabel.AutoSize = true;
            this.chkLabel.Location = new System.Drawing.Point(234, 285);
            this.chkLabel.Name = "chkLabel";
            this.chkLabel.Size = new System.Drawing.Size(123, 24);
            this.chkLabel.TabIndex = 42;
            this.chkLabel.Text = "Display labels";
            this.chkLabel.UseVisualStyleBackColor = true;
            this.chkLabel.Visible = false;
            // 
            // lblNodeDecimals
            // 
            this.lblNodeDecimals.AutoSize = true;
            this.lblNodeDecimals.Location = new System.Drawing.Point(458, 286);
            this.lblNodeDecimals.Name = "lblNodeDecimals";
            this.lblNodeDecimals.Size = new System.Drawing.Size(108, 20);
            this.lblNodeDecimals.TabIndex = 52;
            this.lblNodeDecimals.Text = "decimal places";
            this.lblNodeDecimals.Visible = false;
            // 
            // cmbDecimal
            // 
            this.cmbDecimal.FormattingEnabled = true;
            this.cmbDecimal.Location = new System.Drawing.Point(408, 283);
            this.cmbDecimal.Name = "cmbDecimal";
            this.cmbDecimal.Size = new System.Drawing.Size(44, 28);
            this.cmbDecimal.TabIndex = 51;
            this.cmbDecimal.Visible = false;
            // 
            // cmbField
            // 
            this.cmbField.FormattingEnabled = true;
            this.cmbField.Location = new System.Drawing.Point(318, 214);
            this.cmbField.Name = "cmbField";
            this.cmbField.Size = new System.Drawing.Size(248, 28);
            this.cmbField.TabIndex = 50;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(234, 217);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(44, 20);
            this.label1.TabIndex = 49;
            this.label1.Text = "Field:";
            // 
            // btnClearSelection
            // 
            this.btnClearSelection.Location = new System.Drawing.Point(235, 340);
            this.btnClearSelection.Name = "btnClearSelection";
            this.btnClearSelection.Size = new System.Drawing.Size(141, 34);
            this.btnClearSelection.TabIndex = 53;
            this.btnClearSelection.Text = "Clear Selection";
            this.btnClearSelection.UseVisualStyleBackColor = true;
            this.btnClearSelection.Click += new System.EventHandler(this.btnClearSelection_Click);
            // 
            // frmCreateAssetMap
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(664, 393);
            this.Controls.Add(this.btnClearSelection);
            this.Controls.Add(this.lblNodeDecimals);
            this.Controls.Add(this.cmbDecimal);
            this.Controls.Add(this.cmbField);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.chkLabel);
            this.Controls.Add(this.chkHeatMap);
            this.Controls.Add(this.btnCreateMap);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.logoPictureBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCreateAssetMap";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create Asset Map Display";
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmCreateAssetMap_KeyUp);
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox logoPictureBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.Button btnCreateMap;
        private System.Windows.Forms.CheckBox chkHeatMap;
        private System.Windows.Forms.RadioButton optDataTypeFailurePrediction;
        private System.Windows.Forms.RadioButton optDataTypeRisk;
        private System.Windows.Forms.CheckBox chkLabel;
        private System.Windows.Forms.Label lblNodeDecimals;
        private System.Windows.Forms.ComboBox cmbDecimal;
        private System.Windows.Forms.ComboBox cmbField;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton optDataTypeRehab;
        private System.Windows.Forms.RadioButton optDataTypeLCCA;
        private System.Windows.Forms.Button btnClearSelection;
        private System.Windows.Forms.RadioButton optDataTypeRUL;
        private System.Windows.Forms.RadioButton optDataTypeInspection;
    }
}
