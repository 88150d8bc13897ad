using System.Windows.Forms;

namespace CyneTra.ModelModule
{
    partial class frmCreateConnections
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
            okButton = new Button();
            cmbMeterPipeIDFld = new ComboBox();
            lblAssetIDFld = new Label();
            cmbMeterJunctionIDFld = new ComboBox();
            cmbMeterLayer = new ComboBox();
            lblDataLayer = new Label();
            label1 = new Label();
            optPipe = new RadioButton();
            optJunction = new RadioButton();
            SuspendLayout();
            // 
            // okButton
            // 
            okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            okButton.Location = new System.Drawing.Point(271, 135);
            okButton.Margin = new Padding(4, 5, 4, 5);
            okButton.Name = "okButton";
            okButton.Size = new System.Drawing.Size(100, 34);
            okButton.TabIndex = 32;
            okButton.Text = "Create";
            okButton.Click += okButton_Click;
            // 
            // cmbMeterPipeIDFld
            // 
            cmbMeterPipeIDFld.FormattingEnabled = true;
            cmbMeterPipeIDFld.Location = new System.Drawing.Point(160, 87);
            cmbMeterPipeIDFld.Name = "cmbMeterPipeIDFld";
            cmbMeterPipeIDFld.Size = new System.Drawing.Size(211, 28);
            cmbMeterPipeIDFld.TabIndex = 36;
            // 
            // lblAssetIDFld
            // 
            lblAssetIDFld.AutoSize = true;
            lblAssetIDFld.Location = new System.Drawing.Point(15, 90);
            lblAssetIDFld.Name = "lblAssetIDFld";
            lblAssetIDFld.Size = new System.Drawing.Size(94, 20);
            lblAssetIDFld.TabIndex = 35;
            lblAssetIDFld.Text = "Pipe ID field:";
            // 
            // cmbMeterJunctionIDFld
            // 
            cmbMeterJunctionIDFld.FormattingEnabled = true;
            cmbMeterJunctionIDFld.Location = new System.Drawing.Point(159, 87);
            cmbMeterJunctionIDFld.Name = "cmbMeterJunctionIDFld";
            cmbMeterJunctionIDFld.Size = new System.Drawing.Size(212, 28);
            cmbMeterJunctionIDFld.TabIndex = 34;
            // 
            // cmbMeterLayer
            // 
            cmbMeterLayer.FormattingEnabled = true;
            cmbMeterLayer.Location = new System.Drawing.Point(159, 17);
            cmbMeterLayer.Name = "cmbMeterLayer";
            cmbMeterLayer.Size = new System.Drawing.Size(212, 28);
            cmbMeterLayer.TabIndex = 32;
            cmbMeterLayer.SelectedIndexChanged += cmbMeterLayer_SelectedIndexChanged;
            // 
            // lblDataLayer
            // 
            lblDataLayer.AutoSize = true;
            lblDataLayer.Location = new System.Drawing.Point(15, 20);
            lblDataLayer.Name = "lblDataLayer";
            lblDataLayer.Size = new System.Drawing.Size(87, 20);
            lblDataLayer.TabIndex = 31;
            lblDataLayer.Text = "Meter layer:";
            // 
            // label1
            // 
            label1.AutoSize = true;
            label1.Location = new System.Drawing.Point(15, 52);
            label1.Name = "label1";
            label1.Size = new System.Drawing.Size(81, 20);
            label1.TabIndex = 37;
            label1.Text = "Connect to";
            // 
            // optPipe
            // 
            optPipe.AutoSize = true;
            optPipe.Location = new System.Drawing.Point(159, 50);
            optPipe.Name = "optPipe";
            optPipe.Size = new System.Drawing.Size(59, 24);
            optPipe.TabIndex = 38;
            optPipe.TabStop = true;
            optPipe.Text = "Pipe";
            optPipe.UseVisualStyleBackColor = true;
            optPipe.CheckedChanged += optPipe_CheckedChanged;
            // 
            // optJunction
            // 
            optJunction.AutoSize = true;
            optJunction.Location = new System.Drawing.Point(264, 50);
            optJunction.Name = "optJunction";
            optJunction.Size = new System.Drawing.Size(84, 24);
            optJunction.TabIndex = 39;
            optJunction.TabStop = true;
            optJunction.Text = "Junction";
            optJunction.UseVisualStyleBackColor = true;
            optJunction.CheckedChanged += optJunction_CheckedChanged;
            // 
            // frmCreateConnections
            // 
            AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            AutoScaleMode = AutoScaleMode.Font;
            ClientSize = new System.Drawing.Size(398, 188);
            Controls.Add(optJunction);
            Controls.Add(optPipe);
            Controls.Add(label1);
            Controls.Add(cmbMeterPipeIDFld);
            Controls.Add(lblAssetIDFld);
            Controls.Add(cmbMeterJunctionIDFld);
            Controls.Add(okButton);
            Controls.Add(cmbMeterLayer);
            Controls.Add(lblDataLayer);
            FormBorderStyle = FormBorderStyle.FixedDialog;
            Margin = new Padding(4, 5, 4, 5);
            MaximizeBox = false;
            MinimizeBox = false;
            Name = "frmCreateConnections";
            Padding = new Padding(12, 14, 12, 14);
            ShowIcon = false;
            ShowInTaskbar = false;
            StartPosition = FormStartPosition.CenterParent;
            Text = "Create Meter Connections";
            ResumeLayout(false);
            PerformLayout();
        }
        
        #endregion

        private Button okButton;
        private ComboBox cmbMeterPipeIDFld;
        private Label lblAssetIDFld;
        private ComboBox cmbMeterJunctionIDFld;
        private ComboBox cmbMeterLayer;
        private Label lblDataLayer;
        private Label label1;
        private RadioButton optPipe;
        private RadioButton optJunction;
    }
}
