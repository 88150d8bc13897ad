namespace CyneTra.ModelModule
{
    partial class frmSimpleControlEdit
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
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmSimpleControlEdit));
            this.btnOK = new System.Windows.Forms.Button();
            this.btnCancel = new System.Windows.Forms.Button();
            this.cmbLinkType = new System.Windows.Forms.ComboBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtSetting = new System.Windows.Forms.TextBox();
            this.optStatusSetting = new System.Windows.Forms.RadioButton();
            this.optStatusClose = new System.Windows.Forms.RadioButton();
            this.optStatusOpen = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.lblNode = new System.Windows.Forms.Label();
            this.optTypeHi = new System.Windows.Forms.RadioButton();
            this.btnSelectNode = new System.Windows.Forms.Button();
            this.txtLevel = new System.Windows.Forms.TextBox();
            this.txtNodeID = new System.Windows.Forms.TextBox();
            this.optTypeLow = new System.Windows.Forms.RadioButton();
            this.txtClocktime = new System.Windows.Forms.TextBox();
            this.optTypeClocktime = new System.Windows.Forms.RadioButton();
            this.txtTime = new System.Windows.Forms.TextBox();
            this.optTypeTime = new System.Windows.Forms.RadioButton();
            this.groupBox3 = new System.Windows.Forms.GroupBox();
            this.btnSelectLink = new System.Windows.Forms.Button();
            this.txtLinkID = new System.Windows.Forms.TextBox();
            this.lblLink = new System.Windows.Forms.Label();
            this.lblStatement = new System.Windows.Forms.TextBox();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.groupBox3.SuspendLayout();
            this.SuspendLayout();
            // 
            // btnOK
            // 
            this.btnOK.Location = new System.Drawing.Point(30, 458);
            this.btnOK.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.btnOK.Name = "btnOK";
            this.btnOK.Size = new System.Drawing.Size(75, 36);
            this.btnOK.TabIndex = 11;
            this.btnOK.Text = "OK";
            this.btnOK.UseVisualStyleBackColor = true;
            this.btnOK.Click += new System.EventHandler(this.btnOK_Click);
            // 
            // btnCancel
            // 
            this.btnCancel.Location = new System.Drawing.Point(246, 458);
            this.btnCancel.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.btnCancel.Name = "btnCancel";
            this.btnCancel.Size = new System.Drawing.Size(75, 36);
            this.btnCancel.TabIndex = 12;
            this.btnCancel.Text = "Cancel";
            this.btnCancel.UseVisualStyleBackColor = true;
            this.btnCancel.Click += new System.EventHandler(this.btnCancel_Click);
            // 
            // cmbLinkType
            // 
            this.cmbLinkType.FormattingEnabled = true;
            this.cmbLinkType.Location = new System.Drawing.Point(75, 9);
            this.cmbLinkType.Name = "cmbLinkType";
            this.cmbLinkType.Size = new System.Drawing.Size(115, 28);
            this.cmbLinkType.TabIndex = 26;
            this.cmbLinkType.SelectedIndexChanged += new System.EventHandler(this.cmbLinkType_SelectedIndexChanged);
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtSetting);
            this.groupBox1.Controls.Add(this.optStatusSetting);
            this.groupBox1.Controls.Add(this.optStatusClose);
            this.groupBox1.Controls.Add(this.optStatusOpen);
            this.groupBox1.Location = new System.Drawing.Point(11, 43);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(339, 92);
            this.groupBox1.TabIndex = 27;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Status";
            // 
            // txtSetting
            // 
            this.txtSetting.Location = new System.Drawing.Point(185, 56);
            this.txtSetting.Name = "txtSetting";
            this.txtSetting.Size = new System.Drawing.Size(57, 27);
            this.txtSetting.TabIndex = 3;
            this.txtSetting.TextChanged += new System.EventHandler(this.txtSetting_TextChanged);
            // 
            // optStatusSetting
            // 
            this.optStatusSetting.AutoSize = true;
            this.optStatusSetting.Location = new System.Drawing.Point(19, 56);
            this.optStatusSetting.Name = "optStatusSetting";
            this.optStatusSetting.Size = new System.Drawing.Size(77, 24);
            this.optStatusSetting.TabIndex = 2;
            this.optStatusSetting.TabStop = true;
            this.optStatusSetting.Text = "Setting";
            this.optStatusSetting.UseVisualStyleBackColor = true;
            this.optStatusSetting.CheckedChanged += new System.EventHandler(this.optStatusSetting_CheckedChanged);
            // 
            // optStatusClose
            // 
            this.optStatusClose.AutoSize = true;
            this.optStatusClose.Location = new System.Drawing.Point(185, 26);
            this.optStatusClose.Name = "optStatusClose";
            this.optStatusClose.Size = new System.Drawing.Size(75, 24);
            this.optStatusClose.TabIndex = 1;
            this.optStatusClose.TabStop = true;
            this.optStatusClose.Text = "Closed";
            this.optStatusClose.UseVisualStyleBackColor = true;
            this.optStatusClose.CheckedChanged += new System.EventHandler(this.optStatusClose_CheckedChanged);
            // 
            // optStatusOpen
            // 
            this.optStatusOpen.AutoSize = true;
            this.optStatusOpen.Location = new System.Drawing.Point(19, 26);
            this.optStatusOpen.Name = "optStatusOpen";
            this.optStatusOpen.Size = new System.Drawing.Size(66, 24);
            this.optStatusOpen.TabIndex = 0;
            this.optStatusOpen.TabStop = true;
            this.optStatusOpen.Text = "Open";
            this.optStatusOpen.UseVisualStyleBackColor = true;
            this.optStatusOpen.CheckedChanged += new System.EventHandler(this.optStatusOpen_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.lblNode);
            this.groupBox2.Controls.Add(this.optTypeHi);
            this.groupBox2.Controls.Add(this.btnSelectNode);
            this.groupBox2.Controls.Add(this.txtLevel);
            this.groupBox2.Controls.Add(this.txtNodeID);
            this.groupBox2.Controls.Add(this.optTypeLow);
            this.groupBox2.Controls.Add(this.txtClocktime);
            this.groupBox2.Controls.Add(this.optTypeClocktime);
            this.groupBox2.Controls.Add(this.txtTime);
            this.groupBox2.Controls.Add(this.optTypeTime);
            this.groupBox2.Location = new System.Drawing.Point(11, 141);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(339, 213);
            this.groupBox2.TabIndex = 28;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "If";
            // 
            // lblNode
            // 
            this.lblNode.AutoSize = true;
            this.lblNode.Location = new System.Drawing.Point(85, 100);
            this.lblNode.Name = "lblNode";
            this.lblNode.Size = new System.Drawing.Size(49, 20);
            this.lblNode.TabIndex = 35;
            this.lblNode.Text = "Node:";
            // 
            // optTypeHi
            // 
            this.optTypeHi.AutoSize = true;
            this.optTypeHi.Location = new System.Drawing.Point(20, 169);
            this.optTypeHi.Name = "optTypeHi";
            this.optTypeHi.Size = new System.Drawing.Size(166, 24);
            this.optTypeHi.TabIndex = 34;
            this.optTypeHi.TabStop = true;
            this.optTypeHi.Text = "Pressure/level above";
            this.optTypeHi.UseVisualStyleBackColor = true;
            this.optTypeHi.CheckedChanged += new System.EventHandler(this.optTypeHi_CheckedChanged);
            // 
            // btnSelectNode
            // 
            this.btnSelectNode.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectNode.Image")));
            this.btnSelectNode.Location = new System.Drawing.Point(300, 96);
            this.btnSelectNode.Name = "btnSelectNode";
            this.btnSelectNode.Size = new System.Drawing.Size(33, 29);
            this.btnSelectNode.TabIndex = 33;
            this.btnSelectNode.UseVisualStyleBackColor = true;
            this.btnSelectNode.Click += new System.EventHandler(this.btnSelectNode_Click);
            // 
            // txtLevel
            // 
            this.txtLevel.Location = new System.Drawing.Point(252, 169);
            this.txtLevel.Name = "txtLevel";
            this.txtLevel.Size = new System.Drawing.Size(73, 27);
            this.txtLevel.TabIndex = 32;
            this.txtLevel.TextChanged += new System.EventHandler(this.txtLevel_TextChanged);
            // 
            // txtNodeID
            // 
            this.txtNodeID.Location = new System.Drawing.Point(185, 97);
            this.txtNodeID.Name = "txtNodeID";
            this.txtNodeID.Size = new System.Drawing.Size(110, 27);
            this.txtNodeID.TabIndex = 28;
            this.txtNodeID.TextChanged += new System.EventHandler(this.txtNodeID_TextChanged);
            // 
            // optTypeLow
            // 
            this.optTypeLow.AutoSize = true;
            this.optTypeLow.Location = new System.Drawing.Point(19, 130);
            this.optTypeLow.Name = "optTypeLow";
            this.optTypeLow.Size = new System.Drawing.Size(166, 24);
            this.optTypeLow.TabIndex = 4;
            this.optTypeLow.TabStop = true;
            this.optTypeLow.Text = "Pressure/level below";
            this.optTypeLow.UseVisualStyleBackColor = true;
            this.optTypeLow.CheckedChanged += new System.EventHandler(this.optTypeLow_CheckedChanged);
            // 
            // txtClocktime
            // 
            this.txtClocktime.Location = new System.Drawing.Point(185, 59);
            this.txtClocktime.Name = "txtClocktime";
            this.txtClocktime.Size = new System.Drawing.Size(148, 27);
            this.txtClocktime.TabIndex = 3;
            this.txtClocktime.TextChanged += new System.EventHandler(this.txtClocktime_TextChanged);
            // 
            // optTypeClocktime
            // 
            this.optTypeClocktime.AutoSize = true;
            this.optTypeClocktime.Location = new System.Drawing.Point(20, 60);
            this.optTypeClocktime.Name = "optTypeClocktime";
            this.optTypeClocktime.Size = new System.Drawing.Size(115, 24);
            this.optTypeClocktime.TabIndex = 2;
            this.optTypeClocktime.TabStop = true;
            this.optTypeClocktime.Text = "At Clocktime";
            this.optTypeClocktime.UseVisualStyleBackColor = true;
            this.optTypeClocktime.CheckedChanged += new System.EventHandler(this.optTypeClocktime_CheckedChanged);
            // 
            // txtTime
            // 
            this.txtTime.Location = new System.Drawing.Point(185, 26);
            this.txtTime.Name = "txtTime";
            this.txtTime.Size = new System.Drawing.Size(148, 27);
            this.txtTime.TabIndex = 1;
            this.txtTime.TextChanged += new System.EventHandler(this.txtTime_TextChanged);
            // 
            // optTypeTime
            // 
            this.optTypeTime.AutoSize = true;
            this.optTypeTime.Location = new System.Drawing.Point(19, 26);
            this.optTypeTime.Name = "optTypeTime";
            this.optTypeTime.Size = new System.Drawing.Size(85, 24);
            this.optTypeTime.TabIndex = 0;
            this.optTypeTime.TabStop = true;
            this.optTypeTime.Text = "At Time:";
            this.optTypeTime.UseVisualStyleBackColor = true;
            this.optTypeTime.CheckedChanged += new System.EventHandler(this.optTypeTime_CheckedChanged);
            // 
            // groupBox3
            // 
            this.groupBox3.Controls.Add(this.lblStatement);
            this.groupBox3.Location = new System.Drawing.Point(11, 360);
            this.groupBox3.Name = "groupBox3";
            this.groupBox3.Size = new System.Drawing.Size(339, 91);
            this.groupBox3.TabIndex = 29;
            this.groupBox3.TabStop = false;
            this.groupBox3.Text = "Statement";
            // 
            // btnSelectLink
            // 
            this.btnSelectLink.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectLink.Image")));
            this.btnSelectLink.Location = new System.Drawing.Point(312, 10);
            this.btnSelectLink.Name = "btnSelectLink";
            this.btnSelectLink.Size = new System.Drawing.Size(33, 29);
            this.btnSelectLink.TabIndex = 31;
            this.btnSelectLink.UseVisualStyleBackColor = true;
            this.btnSelectLink.Click += new System.EventHandler(this.btnSelectLink_Click);
            // 
            // txtLinkID
            // 
            this.txtLinkID.Location = new System.Drawing.Point(196, 10);
            this.txtLinkID.Name = "txtLinkID";
            this.txtLinkID.Size = new System.Drawing.Size(110, 27);
            this.txtLinkID.TabIndex = 30;
            this.txtLinkID.TextChanged += new System.EventHandler(this.txtLinkID_TextChanged);
            // 
            // lblLink
            // 
            this.lblLink.AutoSize = true;
            this.lblLink.Location = new System.Drawing.Point(20, 13);
            this.lblLink.Name = "lblLink";
            this.lblLink.Size = new System.Drawing.Size(38, 20);
            this.lblLink.TabIndex = 36;
            this.lblLink.Text = "Link:";
            // 
            // lblStatement
            // 
            this.lblStatement.Location = new System.Drawing.Point(9, 23);
            this.lblStatement.Multiline = true;
            this.lblStatement.Name = "lblStatement";
            this.lblStatement.ReadOnly = true;
            this.lblStatement.Size = new System.Drawing.Size(316, 62);
            this.lblStatement.TabIndex = 1;
            // 
            // frmSimpleControlEdit
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(362, 505);
            this.Controls.Add(this.lblLink);
            this.Controls.Add(this.btnSelectLink);
            this.Controls.Add(this.txtLinkID);
            this.Controls.Add(this.groupBox3);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.cmbLinkType);
            this.Controls.Add(this.btnCancel);
            this.Controls.Add(this.btnOK);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSimpleControlEdit";
            this.ShowIcon = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Edit Simple Control";
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.groupBox3.ResumeLayout(false);
            this.groupBox3.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        private System.Windows.Forms.Button btnOK;
        private System.Windows.Forms.Button btnCancel;
        private System.Windows.Forms.ComboBox cmbLinkType;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox txtSetting;
        private System.Windows.Forms.RadioButton optStatusSetting;
        private System.Windows.Forms.RadioButton optStatusClose;
        private System.Windows.Forms.RadioButton optStatusOpen;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.TextBox txtLevel;
        private System.Windows.Forms.TextBox txtNodeID;
        private System.Windows.Forms.RadioButton optTypeLow;
        private System.Windows.Forms.TextBox txtClocktime;
        private System.Windows.Forms.RadioButton optTypeClocktime;
        private System.Windows.Forms.TextBox txtTime;
        private System.Windows.Forms.RadioButton optTypeTime;
        private System.Windows.Forms.GroupBox groupBox3;
        private System.Windows.Forms.Button btnSelectNode;
        private System.Windows.Forms.Button btnSelectLink;
        private System.Windows.Forms.TextBox txtLinkID;
        private System.Windows.Forms.RadioButton optTypeHi;
        private System.Windows.Forms.Label lblNode;
        private System.Windows.Forms.Label lblLink;
        private System.Windows.Forms.TextBox lblStatement;
    }
}
