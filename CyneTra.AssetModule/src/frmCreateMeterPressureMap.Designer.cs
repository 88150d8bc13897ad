namespace CyneTra.AssetModule
{
    partial class frmCreateMeterPressureMap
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
            this.okButton = new System.Windows.Forms.Button();
            this.cmbMeterPipeIDFld = new System.Windows.Forms.ComboBox();
            this.lblAssetIDFld = new System.Windows.Forms.Label();
            this.cmbMeterJunctionIDFld = new System.Windows.Forms.ComboBox();
            this.cmbMeterLayer = new System.Windows.Forms.ComboBox();
            this.lblDataLayer = new System.Windows.Forms.Label();
            this.label1 = new System.Windows.Forms.Label();
            this.optPipe = new System.Windows.Forms.RadioButton();
            this.optJunction = new System.Windows.Forms.RadioButton();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cmbElevationLayer = new System.Windows.Forms.ComboBox();
            this.optElevationLayer = new System.Windows.Forms.RadioButton();
            this.cmbElevationField = new System.Windows.Forms.ComboBox();
            this.optElevationField = new System.Windows.Forms.RadioButton();
            this.chkUnit = new System.Windows.Forms.CheckBox();
            this.chkLabel = new System.Windows.Forms.CheckBox();
            this.label5 = new System.Windows.Forms.Label();
            this.cmbDecimal = new System.Windows.Forms.ComboBox();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.cmbPressureField = new System.Windows.Forms.ComboBox();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbMeterIDFld = new System.Windows.Forms.ComboBox();
            this.label3 = new System.Windows.Forms.Label();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(271, 455);
            this.okButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(100, 34);
            this.okButton.TabIndex = 32;
            this.okButton.Text = "Create";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // cmbMeterPipeIDFld
            // 
            this.cmbMeterPipeIDFld.FormattingEnabled = true;
            this.cmbMeterPipeIDFld.Location = new System.Drawing.Point(160, 87);
            this.cmbMeterPipeIDFld.Name = "cmbMeterPipeIDFld";
            this.cmbMeterPipeIDFld.Size = new System.Drawing.Size(211, 28);
            this.cmbMeterPipeIDFld.TabIndex = 36;
            // 
            // lblAssetIDFld
            // 
            this.lblAssetIDFld.AutoSize = true;
            this.lblAssetIDFld.Location = new System.Drawing.Point(15, 90);
            this.lblAssetIDFld.Name = "lblAssetIDFld";
            this.lblAssetIDFld.Size = new System.Drawing.Size(119, 20);
            this.lblAssetIDFld.TabIndex = 35;
            this.lblAssetIDFld.Text = "Junction ID field:";
            // 
            // cmbMeterJunctionIDFld
            // 
            this.cmbMeterJunctionIDFld.FormattingEnabled = true;
            this.cmbMeterJunctionIDFld.Location = new System.Drawing.Point(159, 87);
            this.cmbMeterJunctionIDFld.Name = "cmbMeterJunctionIDFld";
            this.cmbMeterJunctionIDFld.Size = new System.Drawing.Size(212, 28);
            this.cmbMeterJunctionIDFld.TabIndex = 34;
            // 
            // cmbMeterLayer
            // 
            this.cmbMeterLayer.FormattingEnabled = true;
            this.cmbMeterLayer.Location = new System.Drawing.Point(159, 17);
            this.cmbMeterLayer.Name = "cmbMeterLayer";
            this.cmbMeterLayer.Size = new System.Drawing.Size(212, 28);
            this.cmbMeterLayer.TabIndex = 32;
            this.cmbMeterLayer.SelectedIndexChanged += new System.EventHandler(this.cmbMeterLayer_SelectedIndexChanged);
            // 
            // lblDataLayer
            // 
            this.lblDataLayer.AutoSize = true;
            this.lblDataLayer.Location = new System.Drawing.Point(15, 20);
            this.lblDataLayer.Name = "lblDataLayer";
            this.lblDataLayer.Size = new System.Drawing.Size(87, 20);
            this.lblDataLayer.TabIndex = 31;
            this.lblDataLayer.Text = "Meter layer:";
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(15, 52);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(81, 20);
            this.label1.TabIndex = 37;
            this.label1.Text = "Connect to";
            // 
            // optPipe
            // 
            this.optPipe.AutoSize = true;
            this.optPipe.Location = new System.Drawing.Point(285, 50);
            this.optPipe.Name = "optPipe";
            this.optPipe.Size = new System.Drawing.Size(59, 24);
            this.optPipe.TabIndex = 38;
            this.optPipe.TabStop = true;
            this.optPipe.Text = "Pipe";
            this.optPipe.UseVisualStyleBackColor = true;
            this.optPipe.CheckedChanged += new System.EventHandler(this.optPipe_CheckedChanged);
            // 
            // optJunction
            // 
            this.optJunction.AutoSize = true;
            this.optJunction.Location = new System.Drawing.Point(159, 50);
            this.optJunction.Name = "optJunction";
            this.optJunction.Size = new System.Drawing.Size(84, 24);
            this.optJunction.TabIndex = 39;
            this.optJunction.TabStop = true;
            this.optJunction.Text = "Junction";
            this.optJunction.UseVisualStyleBackColor = true;
            this.optJunction.CheckedChanged += new System.EventHandler(this.optJunction_CheckedChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cmbElevationLayer);
            this.groupBox1.Controls.Add(this.optElevationLayer);
            this.groupBox1.Controls.Add(this.cmbElevationField);
            this.groupBox1.Controls.Add(this.optElevationField);
            this.groupBox1.Location = new System.Drawing.Point(14, 163);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(357, 106);
            this.groupBox1.TabIndex = 40;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Meter Elevation Datasource";
            // 
            // cmbElevationLayer
            // 
            this.cmbElevationLayer.FormattingEnabled = true;
            this.cmbElevationLayer.Location = new System.Drawing.Point(145, 65);
            this.cmbElevationLayer.Name = "cmbElevationLayer";
            this.cmbElevationLayer.Size = new System.Drawing.Size(201, 28);
            this.cmbElevationLayer.TabIndex = 37;
            // 
            // optElevationLayer
            // 
            this.optElevationLayer.AutoSize = true;
            this.optElevationLayer.Location = new System.Drawing.Point(19, 66);
            this.optElevationLayer.Name = "optElevationLayer";
            this.optElevationLayer.Size = new System.Drawing.Size(104, 24);
            this.optElevationLayer.TabIndex = 36;
            this.optElevationLayer.TabStop = true;
            this.optElevationLayer.Text = "DEM Layer:";
            this.optElevationLayer.UseVisualStyleBackColor = true;
            this.optElevationLayer.CheckedChanged += new System.EventHandler(this.optElevationLayer_CheckedChanged);
            // 
            // cmbElevationField
            // 
            this.cmbElevationField.FormattingEnabled = true;
            this.cmbElevationField.Location = new System.Drawing.Point(146, 26);
            this.cmbElevationField.Name = "cmbElevationField";
            this.cmbElevationField.Size = new System.Drawing.Size(201, 28);
            this.cmbElevationField.TabIndex = 35;
            // 
            // optElevationField
            // 
            this.optElevationField.AutoSize = true;
            this.optElevationField.Location = new System.Drawing.Point(19, 27);
            this.optElevationField.Name = "optElevationField";
            this.optElevationField.Size = new System.Drawing.Size(101, 24);
            this.optElevationField.TabIndex = 0;
            this.optElevationField.TabStop = true;
            this.optElevationField.Text = "Data Field:";
            this.optElevationField.UseVisualStyleBackColor = true;
            this.optElevationField.CheckedChanged += new System.EventHandler(this.optElevationField_CheckedChanged);
            // 
            // chkUnit
            // 
            this.chkUnit.AutoSize = true;
            this.chkUnit.Location = new System.Drawing.Point(227, 76);
            this.chkUnit.Name = "chkUnit";
            this.chkUnit.Size = new System.Drawing.Size(102, 24);
            this.chkUnit.TabIndex = 42;
            this.chkUnit.Text = "Show units";
            this.chkUnit.UseVisualStyleBackColor = true;
            // 
            // chkLabel
            // 
            this.chkLabel.AutoSize = true;
            this.chkLabel.Location = new System.Drawing.Point(18, 76);
            this.chkLabel.Name = "chkLabel";
            this.chkLabel.Size = new System.Drawing.Size(123, 24);
            this.chkLabel.TabIndex = 41;
            this.chkLabel.Text = "Display labels";
            this.chkLabel.UseVisualStyleBackColor = true;
            this.chkLabel.CheckedChanged += new System.EventHandler(this.chkLabel_CheckedChanged);
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(18, 114);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(67, 20);
            this.label5.TabIndex = 70;
            this.label5.Text = "Decimal:";
            // 
            // cmbDecimal
            // 
            this.cmbDecimal.FormattingEnabled = true;
            this.cmbDecimal.Location = new System.Drawing.Point(144, 111);
            this.cmbDecimal.Name = "cmbDecimal";
            this.cmbDecimal.Size = new System.Drawing.Size(67, 28);
            this.cmbDecimal.TabIndex = 69;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.cmbPressureField);
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.chkLabel);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.chkUnit);
            this.groupBox2.Controls.Add(this.cmbDecimal);
            this.groupBox2.Location = new System.Drawing.Point(15, 284);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(356, 150);
            this.groupBox2.TabIndex = 71;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Display Settings";
            // 
            // cmbPressureField
            // 
            this.cmbPressureField.DropDownStyle = System.Windows.Forms.ComboBoxStyle.DropDownList;
            this.cmbPressureField.FormattingEnabled = true;
            this.cmbPressureField.Location = new System.Drawing.Point(145, 35);
            this.cmbPressureField.Name = "cmbPressureField";
            this.cmbPressureField.Size = new System.Drawing.Size(200, 28);
            this.cmbPressureField.TabIndex = 71;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(18, 38);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(95, 20);
            this.label2.TabIndex = 72;
            this.label2.Text = "Display field:";
            // 
            // cmbMeterIDFld
            // 
            this.cmbMeterIDFld.FormattingEnabled = true;
            this.cmbMeterIDFld.Location = new System.Drawing.Point(204, 121);
            this.cmbMeterIDFld.Name = "cmbMeterIDFld";
            this.cmbMeterIDFld.Size = new System.Drawing.Size(167, 28);
            this.cmbMeterIDFld.TabIndex = 72;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(15, 124);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(174, 20);
            this.label3.TabIndex = 73;
            this.label3.Text = "Meter ID field (optional):";
            // 
            // frmCreateMeterPressureMap
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(388, 508);
            this.Controls.Add(this.cmbMeterIDFld);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.optJunction);
            this.Controls.Add(this.optPipe);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmbMeterJunctionIDFld);
            this.Controls.Add(this.okButton);
            this.Controls.Add(this.cmbMeterLayer);
            this.Controls.Add(this.lblDataLayer);
            this.Controls.Add(this.lblAssetIDFld);
            this.Controls.Add(this.cmbMeterPipeIDFld);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCreateMeterPressureMap";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Create Meter Pressure Map";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();

        }

        #endregion

        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.ComboBox cmbMeterPipeIDFld;
        private System.Windows.Forms.Label lblAssetIDFld;
        private System.Windows.Forms.ComboBox cmbMeterJunctionIDFld;
        private System.Windows.Forms.ComboBox cmbMeterLayer;
        private System.Windows.Forms.Label lblDataLayer;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.RadioButton optPipe;
        private System.Windows.Forms.RadioButton optJunction;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cmbElevationLayer;
        private System.Windows.Forms.RadioButton optElevationLayer;
        private System.Windows.Forms.ComboBox cmbElevationField;
        private System.Windows.Forms.RadioButton optElevationField;
        private System.Windows.Forms.CheckBox chkUnit;
        private System.Windows.Forms.CheckBox chkLabel;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.ComboBox cmbDecimal;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.ComboBox cmbPressureField;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbMeterIDFld;
        private System.Windows.Forms.Label label3;
    }
}
