#nullable disable
namespace CyneTra.AssetModule.Water
{
    partial class frmIdleFacility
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
            this.label1 = new System.Windows.Forms.Label();
            this.txtPumps = new System.Windows.Forms.TextBox();
            this.label2 = new System.Windows.Forms.Label();
            this.txtValves = new System.Windows.Forms.TextBox();
            this.button1 = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 12);
            this.label1.Name = "label1";
            this.label1.Text = "Idle pumps:";
            // 
            // txtPumps
            // 
            this.txtPumps.Location = new System.Drawing.Point(15, 36);
            this.txtPumps.Multiline = true;
            this.txtPumps.Name = "txtPumps";
            this.txtPumps.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtPumps.Size = new System.Drawing.Size(200, 240);
            this.txtPumps.TabIndex = 0;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(225, 12);
            this.label2.Name = "label2";
            this.label2.Text = "Idle valves:";
            // 
            // txtValves
            // 
            this.txtValves.Location = new System.Drawing.Point(225, 36);
            this.txtValves.Multiline = true;
            this.txtValves.Name = "txtValves";
            this.txtValves.ScrollBars = System.Windows.Forms.ScrollBars.Vertical;
            this.txtValves.Size = new System.Drawing.Size(200, 240);
            this.txtValves.TabIndex = 1;
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(15, 288);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 34);
            this.button1.TabIndex = 3;
            this.button1.Text = "&Cancel";
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(325, 288);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(100, 34);
            this.okButton.TabIndex = 2;
            this.okButton.Text = "&OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // frmIdleFacility
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button1;
            this.ClientSize = new System.Drawing.Size(440, 336);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtPumps);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtValves);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmIdleFacility";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Idle Facilities";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtPumps;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtValves;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button okButton;
    }
}
