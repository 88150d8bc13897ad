#nullable disable
namespace CyneTra.AssetModule
{
    partial class frmAssetTraceInBetween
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
            this.txtStart = new System.Windows.Forms.TextBox();
            this.btnPickStart = new System.Windows.Forms.Button();
            this.label2 = new System.Windows.Forms.Label();
            this.txtEnd = new System.Windows.Forms.TextBox();
            this.btnPickEnd = new System.Windows.Forms.Button();
            this.lblResult = new System.Windows.Forms.Label();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnTrace = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 17);
            this.label1.Name = "label1";
            this.label1.Text = "Start node:";
            // 
            // txtStart
            // 
            this.txtStart.Location = new System.Drawing.Point(110, 14);
            this.txtStart.Name = "txtStart";
            this.txtStart.Size = new System.Drawing.Size(220, 27);
            this.txtStart.TabIndex = 0;
            // 
            // btnPickStart
            // 
            this.btnPickStart.Location = new System.Drawing.Point(336, 12);
            this.btnPickStart.Name = "btnPickStart";
            this.btnPickStart.Size = new System.Drawing.Size(70, 31);
            this.btnPickStart.TabIndex = 1;
            this.btnPickStart.Text = "Pick";
            this.btnPickStart.Click += new System.EventHandler(this.btnPickStart_Click);
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(15, 55);
            this.label2.Name = "label2";
            this.label2.Text = "End node:";
            // 
            // txtEnd
            // 
            this.txtEnd.Location = new System.Drawing.Point(110, 52);
            this.txtEnd.Name = "txtEnd";
            this.txtEnd.Size = new System.Drawing.Size(220, 27);
            this.txtEnd.TabIndex = 2;
            // 
            // btnPickEnd
            // 
            this.btnPickEnd.Location = new System.Drawing.Point(336, 50);
            this.btnPickEnd.Name = "btnPickEnd";
            this.btnPickEnd.Size = new System.Drawing.Size(70, 31);
            this.btnPickEnd.TabIndex = 3;
            this.btnPickEnd.Text = "Pick";
            this.btnPickEnd.Click += new System.EventHandler(this.btnPickEnd_Click);
            // 
            // lblResult
            // 
            this.lblResult.Location = new System.Drawing.Point(15, 92);
            this.lblResult.Name = "lblResult";
            this.lblResult.Size = new System.Drawing.Size(391, 44);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(15, 142);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(100, 34);
            this.btnClose.TabIndex = 5;
            this.btnClose.Text = "Close";
            // 
            // btnTrace
            // 
            this.btnTrace.Location = new System.Drawing.Point(306, 142);
            this.btnTrace.Name = "btnTrace";
            this.btnTrace.Size = new System.Drawing.Size(100, 34);
            this.btnTrace.TabIndex = 4;
            this.btnTrace.Text = "Trace";
            this.btnTrace.Click += new System.EventHandler(this.btnTrace_Click);
            // 
            // frmAssetTraceInBetween
            // 
            this.AcceptButton = this.btnTrace;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(422, 190);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.txtStart);
            this.Controls.Add(this.btnPickStart);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.txtEnd);
            this.Controls.Add(this.btnPickEnd);
            this.Controls.Add(this.lblResult);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnTrace);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmAssetTraceInBetween";
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Trace In Between";
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtStart;
        private System.Windows.Forms.Button btnPickStart;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtEnd;
        private System.Windows.Forms.Button btnPickEnd;
        private System.Windows.Forms.Label lblResult;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnTrace;
    }
}
