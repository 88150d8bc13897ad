#nullable disable
namespace CyneTra.AssetModule
{
    partial class frmUDFPrintRange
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
            this.rdoAll = new System.Windows.Forms.RadioButton();
            this.rdoCurrent = new System.Windows.Forms.RadioButton();
            this.rdoRange = new System.Windows.Forms.RadioButton();
            this.numStart = new System.Windows.Forms.NumericUpDown();
            this.lblTo = new System.Windows.Forms.Label();
            this.numEnd = new System.Windows.Forms.NumericUpDown();
            this.chkLandscape = new System.Windows.Forms.CheckBox();
            this.button1 = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            ((System.ComponentModel.ISupportInitialize)(this.numStart)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.numEnd)).BeginInit();
            this.SuspendLayout();
            // 
            // rdoAll
            // 
            this.rdoAll.AutoSize = true;
            this.rdoAll.Location = new System.Drawing.Point(15, 14);
            this.rdoAll.Name = "rdoAll";
            this.rdoAll.TabIndex = 0;
            this.rdoAll.Text = "All sequences";
            // 
            // rdoCurrent
            // 
            this.rdoCurrent.AutoSize = true;
            this.rdoCurrent.Location = new System.Drawing.Point(15, 44);
            this.rdoCurrent.Name = "rdoCurrent";
            this.rdoCurrent.TabIndex = 1;
            this.rdoCurrent.Text = "Current sequence";
            // 
            // rdoRange
            // 
            this.rdoRange.AutoSize = true;
            this.rdoRange.Location = new System.Drawing.Point(15, 74);
            this.rdoRange.Name = "rdoRange";
            this.rdoRange.TabIndex = 2;
            this.rdoRange.Text = "Sequences";
            // 
            // numStart
            // 
            this.numStart.Location = new System.Drawing.Point(130, 72);
            this.numStart.Name = "numStart";
            this.numStart.Size = new System.Drawing.Size(70, 26);
            this.numStart.TabIndex = 3;
            // 
            // lblTo
            // 
            this.lblTo.AutoSize = true;
            this.lblTo.Location = new System.Drawing.Point(208, 75);
            this.lblTo.Name = "lblTo";
            this.lblTo.Text = "to";
            // 
            // numEnd
            // 
            this.numEnd.Location = new System.Drawing.Point(236, 72);
            this.numEnd.Name = "numEnd";
            this.numEnd.Size = new System.Drawing.Size(70, 26);
            this.numEnd.TabIndex = 4;
            // 
            // chkLandscape
            // 
            this.chkLandscape.AutoSize = true;
            this.chkLandscape.Location = new System.Drawing.Point(15, 110);
            this.chkLandscape.Name = "chkLandscape";
            this.chkLandscape.TabIndex = 5;
            this.chkLandscape.Text = "Landscape pages";
            // 
            // button1
            // 
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(15, 146);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 34);
            this.button1.TabIndex = 7;
            this.button1.Text = "&Cancel";
            // 
            // okButton
            // 
            this.okButton.Location = new System.Drawing.Point(222, 146);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(100, 34);
            this.okButton.TabIndex = 6;
            this.okButton.Text = "&Print...";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // frmUDFPrintRange
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.button1;
            this.ClientSize = new System.Drawing.Size(338, 194);
            this.Controls.Add(this.rdoAll);
            this.Controls.Add(this.rdoCurrent);
            this.Controls.Add(this.rdoRange);
            this.Controls.Add(this.numStart);
            this.Controls.Add(this.lblTo);
            this.Controls.Add(this.numEnd);
            this.Controls.Add(this.chkLandscape);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmUDFPrintRange";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Print Flush Book";
            ((System.ComponentModel.ISupportInitialize)(this.numStart)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.numEnd)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.RadioButton rdoAll;
        private System.Windows.Forms.RadioButton rdoCurrent;
        private System.Windows.Forms.RadioButton rdoRange;
        private System.Windows.Forms.NumericUpDown numStart;
        private System.Windows.Forms.Label lblTo;
        private System.Windows.Forms.NumericUpDown numEnd;
        private System.Windows.Forms.CheckBox chkLandscape;
        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button okButton;
    }
}
