#nullable disable
namespace CyneTra.AssetModule.Surge
{
    partial class frmInertiaCalculator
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
            this.propertyGrid1 = new System.Windows.Forms.PropertyGrid();
            this.label1 = new System.Windows.Forms.Label();
            this.cmbPumpFile = new System.Windows.Forms.ComboBox();
            this.lblSpecificSpeed = new System.Windows.Forms.Label();
            this.btnCalculate = new System.Windows.Forms.Button();
            this.button1 = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // propertyGrid1
            // 
            this.propertyGrid1.Location = new System.Drawing.Point(15, 12);
            this.propertyGrid1.Name = "propertyGrid1";
            this.propertyGrid1.Size = new System.Drawing.Size(420, 400);
            this.propertyGrid1.TabIndex = 0;
            this.propertyGrid1.ToolbarVisible = false;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 425);
            this.label1.Name = "label1";
            this.label1.TabIndex = 1;
            this.label1.Text = "Pump file:";
            // 
            // cmbPumpFile
            // 
            this.cmbPumpFile.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPumpFile.Location = new System.Drawing.Point(120, 422);
            this.cmbPumpFile.Name = "cmbPumpFile";
            this.cmbPumpFile.Size = new System.Drawing.Size(315, 28);
            this.cmbPumpFile.TabIndex = 2;
            // 
            // lblSpecificSpeed
            // 
            this.lblSpecificSpeed.AutoSize = true;
            this.lblSpecificSpeed.Location = new System.Drawing.Point(15, 460);
            this.lblSpecificSpeed.Name = "lblSpecificSpeed";
            this.lblSpecificSpeed.TabIndex = 3;
            this.lblSpecificSpeed.Text = "Specific speed:";
            // 
            // btnCalculate
            // 
            this.btnCalculate.Location = new System.Drawing.Point(335, 455);
            this.btnCalculate.Name = "btnCalculate";
            this.btnCalculate.Size = new System.Drawing.Size(100, 34);
            this.btnCalculate.TabIndex = 4;
            this.btnCalculate.Text = "Calculate";
            this.btnCalculate.Click += new System.EventHandler(this.btnCalculate_Click);
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(15, 500);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 34);
            this.button1.TabIndex = 6;
            this.button1.Text = "&Cancel";
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(335, 500);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(100, 34);
            this.okButton.TabIndex = 5;
            this.okButton.Text = "&OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // frmInertiaCalculator
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button1;
            this.ClientSize = new System.Drawing.Size(450, 548);
            this.Controls.Add(this.propertyGrid1);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmbPumpFile);
            this.Controls.Add(this.lblSpecificSpeed);
            this.Controls.Add(this.btnCalculate);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmInertiaCalculator";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Pump Inertia Calculator";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.PropertyGrid propertyGrid1;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.ComboBox cmbPumpFile;
        private System.Windows.Forms.Label lblSpecificSpeed;
        private System.Windows.Forms.Button btnCalculate;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button okButton;
    }
}
