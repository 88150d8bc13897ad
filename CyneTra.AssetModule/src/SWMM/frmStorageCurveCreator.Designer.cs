namespace CyneTra.AssetModule.SWMM
{
    partial class frmStorageCurveCreator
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmStorageCurveCreator));
            this.logoPictureBox = new System.Windows.Forms.PictureBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cmbElevationData = new System.Windows.Forms.ComboBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnCreate = new System.Windows.Forms.Button();
            this.groupTargetField = new System.Windows.Forms.GroupBox();
            this.btnRedraw = new System.Windows.Forms.Button();
            this.cmbCurve = new System.Windows.Forms.ComboBox();
            this.txtTotalStation = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.btnCreateLine = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupTargetField.SuspendLayout();
            this.SuspendLayout();
            // 
            // logoPictureBox
            // 
            this.logoPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("logoPictureBox.Image")));
            this.logoPictureBox.Location = new System.Drawing.Point(3, 6);
            this.logoPictureBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.logoPictureBox.Name = "logoPictureBox";
            this.logoPictureBox.Size = new System.Drawing.Size(198, 273);
            this.logoPictureBox.TabIndex = 13;
            this.logoPictureBox.TabStop = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cmbElevationData);
            this.groupBox1.Location = new System.Drawing.Point(208, 6);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(331, 66);
            this.groupBox1.TabIndex = 14;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Elevation Layer";
            // 
            // cmbElevationData
            // 
            this.cmbElevationData.FormattingEnabled = true;
            this.cmbElevationData.Location = new System.Drawing.Point(18, 26);
            this.cmbElevationData.Name = "cmbElevationData";
            this.cmbElevationData.Size = new System.Drawing.Size(294, 28);
            this.cmbElevationData.TabIndex = 1;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(210, 245);
            this.btnClose.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(100, 34);
            this.btnClose.TabIndex = 35;
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnCreate
            // 
            this.btnCreate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCreate.Location = new System.Drawing.Point(438, 245);
            this.btnCreate.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnCreate.Name = "btnCreate";
            this.btnCreate.Size = new System.Drawing.Size(100, 34);
            this.btnCreate.TabIndex = 34;
            this.btnCreate.Text = "Create";
            this.btnCreate.Click += new System.EventHandler(this.btnAssignElevation_Click);
            // 
            // groupTargetField
            // 
            this.groupTargetField.Controls.Add(this.btnRedraw);
            this.groupTargetField.Controls.Add(this.cmbCurve);
            this.groupTargetField.Location = new System.Drawing.Point(208, 78);
            this.groupTargetField.Name = "groupTargetField";
            this.groupTargetField.Size = new System.Drawing.Size(331, 70);
            this.groupTargetField.TabIndex = 36;
            this.groupTargetField.TabStop = false;
            this.groupTargetField.Text = "Storage Curve";
            // 
            // btnRedraw
            // 
            this.btnRedraw.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRedraw.Location = new System.Drawing.Point(215, 22);
            this.btnRedraw.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnRedraw.Name = "btnRedraw";
            this.btnRedraw.Size = new System.Drawing.Size(97, 34);
            this.btnRedraw.TabIndex = 39;
            this.btnRedraw.Text = "Redraw";
            this.btnRedraw.Click += new System.EventHandler(this.btnRedraw_Click);
            // 
            // cmbCurve
            // 
            this.cmbCurve.FormattingEnabled = true;
            this.cmbCurve.Location = new System.Drawing.Point(18, 26);
            this.cmbCurve.Name = "cmbCurve";
            this.cmbCurve.Size = new System.Drawing.Size(190, 28);
            this.cmbCurve.TabIndex = 5;
            // 
            // txtTotalStation
            // 
            this.txtTotalStation.Location = new System.Drawing.Point(423, 154);
            this.txtTotalStation.Name = "txtTotalStation";
            this.txtTotalStation.Size = new System.Drawing.Size(97, 27);
            this.txtTotalStation.TabIndex = 3;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(226, 157);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(168, 20);
            this.label1.TabIndex = 37;
            this.label1.Text = "Number of curve points:";
            // 
            // btnCreateLine
            // 
            this.btnCreateLine.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCreateLine.Location = new System.Drawing.Point(226, 189);
            this.btnCreateLine.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnCreateLine.Name = "btnCreateLine";
            this.btnCreateLine.Size = new System.Drawing.Size(294, 34);
            this.btnCreateLine.TabIndex = 38;
            this.btnCreateLine.Text = "Create Storage Polygon on the Map >";
            this.btnCreateLine.Click += new System.EventHandler(this.btnCreateLine_Click);
            // 
            // frmStorageCurveCreator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(554, 299);
            this.Controls.Add(this.btnCreateLine);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.groupTargetField);
            this.Controls.Add(this.txtTotalStation);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnCreate);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.logoPictureBox);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmStorageCurveCreator";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Storage Curve Creator";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmElevationManager_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupTargetField.ResumeLayout(false);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PictureBox logoPictureBox;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cmbElevationData;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnCreate;
        private System.Windows.Forms.GroupBox groupTargetField;
        private System.Windows.Forms.TextBox txtTotalStation;
        private System.Windows.Forms.ComboBox cmbCurve;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Button btnRedraw;
        private System.Windows.Forms.Button btnCreateLine;
    }
}
