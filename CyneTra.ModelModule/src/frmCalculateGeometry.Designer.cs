namespace CyneTra.ModelModule
{
    partial class frmCalculateGeometry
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
            this.btnCalculate = new System.Windows.Forms.Button();
            this.lblLengthScaling = new System.Windows.Forms.Label();
            this.txtLengthFactor = new System.Windows.Forms.TextBox();
            this.chkSelection = new System.Windows.Forms.CheckBox();
            this.chkCalcaulateLength = new System.Windows.Forms.CheckBox();
            this.chkCalculateArea = new System.Windows.Forms.CheckBox();
            this.txtAreaFactor = new System.Windows.Forms.TextBox();
            this.lblAreaScaling = new System.Windows.Forms.Label();
            this.SuspendLayout();
            // 
            // btnCalculate
            // 
            this.btnCalculate.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnCalculate.Location = new System.Drawing.Point(306, 103);
            this.btnCalculate.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnCalculate.Name = "btnCalculate";
            this.btnCalculate.Size = new System.Drawing.Size(128, 34);
            this.btnCalculate.TabIndex = 34;
            this.btnCalculate.Text = "Calculate";
            this.btnCalculate.Click += new System.EventHandler(this.btnCalculate_Click);
            // 
            // lblLengthScaling
            // 
            this.lblLengthScaling.AutoSize = true;
            this.lblLengthScaling.Location = new System.Drawing.Point(207, 18);
            this.lblLengthScaling.Name = "lblLengthScaling";
            this.lblLengthScaling.Size = new System.Drawing.Size(150, 20);
            this.lblLengthScaling.TabIndex = 36;
            this.lblLengthScaling.Text = "Length scaling factor:";
            // 
            // txtLengthFactor
            // 
            this.txtLengthFactor.Location = new System.Drawing.Point(363, 15);
            this.txtLengthFactor.Name = "txtLengthFactor";
            this.txtLengthFactor.Size = new System.Drawing.Size(71, 27);
            this.txtLengthFactor.TabIndex = 37;
            // 
            // chkSelection
            // 
            this.chkSelection.AutoSize = true;
            this.chkSelection.Location = new System.Drawing.Point(15, 109);
            this.chkSelection.Name = "chkSelection";
            this.chkSelection.Size = new System.Drawing.Size(186, 24);
            this.chkSelection.TabIndex = 41;
            this.chkSelection.Text = "Apply to selection only.";
            this.chkSelection.UseVisualStyleBackColor = true;
            // 
            // chkCalcaulateLength
            // 
            this.chkCalcaulateLength.AutoSize = true;
            this.chkCalcaulateLength.Location = new System.Drawing.Point(15, 17);
            this.chkCalcaulateLength.Name = "chkCalcaulateLength";
            this.chkCalcaulateLength.Size = new System.Drawing.Size(172, 24);
            this.chkCalcaulateLength.TabIndex = 44;
            this.chkCalcaulateLength.Text = "Calculate pipe length";
            this.chkCalcaulateLength.UseVisualStyleBackColor = true;
            // 
            // chkCalculateArea
            // 
            this.chkCalculateArea.AutoSize = true;
            this.chkCalculateArea.Location = new System.Drawing.Point(15, 59);
            this.chkCalculateArea.Name = "chkCalculateArea";
            this.chkCalculateArea.Size = new System.Drawing.Size(190, 24);
            this.chkCalculateArea.TabIndex = 47;
            this.chkCalculateArea.Text = "Calculate subcatch. area";
            this.chkCalculateArea.UseVisualStyleBackColor = true;
            // 
            // txtAreaFactor
            // 
            this.txtAreaFactor.Location = new System.Drawing.Point(363, 57);
            this.txtAreaFactor.Name = "txtAreaFactor";
            this.txtAreaFactor.Size = new System.Drawing.Size(71, 27);
            this.txtAreaFactor.TabIndex = 46;
            // 
            // lblAreaScaling
            // 
            this.lblAreaScaling.AutoSize = true;
            this.lblAreaScaling.Location = new System.Drawing.Point(207, 60);
            this.lblAreaScaling.Name = "lblAreaScaling";
            this.lblAreaScaling.Size = new System.Drawing.Size(136, 20);
            this.lblAreaScaling.TabIndex = 45;
            this.lblAreaScaling.Text = "Area scaling factor:";
            // 
            // frmCalculateGeometry
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(451, 158);
            this.Controls.Add(this.chkCalculateArea);
            this.Controls.Add(this.txtAreaFactor);
            this.Controls.Add(this.lblAreaScaling);
            this.Controls.Add(this.chkCalcaulateLength);
            this.Controls.Add(this.chkSelection);
            this.Controls.Add(this.txtLengthFactor);
            this.Controls.Add(this.lblLengthScaling);
            this.Controls.Add(this.btnCalculate);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCalculateGeometry";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Calculate Geometry";
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button btnCalculate;
        private System.Windows.Forms.Label lblLengthScaling;
        private System.Windows.Forms.TextBox txtLengthFactor;
        private System.Windows.Forms.CheckBox chkSelection;
        private System.Windows.Forms.CheckBox chkCalcaulateLength;
        private System.Windows.Forms.CheckBox chkCalculateArea;
        private System.Windows.Forms.TextBox txtAreaFactor;
        private System.Windows.Forms.Label lblAreaScaling;
    }
}
