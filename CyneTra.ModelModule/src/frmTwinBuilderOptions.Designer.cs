#region 

namespace CyneTra.ModelModule
{
    partial class frmTwinBuilderOptions
    {
        /// <summary>
        /// 필수 디자이너 변수입니다.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// 사용 중인 모든 리소스를 정리합니다.
        /// </summary>
        /// <param name="disposing">관리되는 리소스를 삭제해야 하면 true이고, 그렇지 않으면 false입니다.</param>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        #region Windows Form 디자이너에서 생성한 코드

        /// <summary>
        /// 디자이너 지원에 필요한 메서드입니다. 
        /// 이 메서드의 내용을 코드 편집기로 수정하지 마십시오.
        /// </summary>
        private void InitializeComponent()
        {
            this.button1 = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.tab = new System.Windows.Forms.TabControl();
            this.tabPageYAxis = new System.Windows.Forms.TabPage();
            this.chkSurge = new System.Windows.Forms.CheckBox();
            this.chkMSX = new System.Windows.Forms.CheckBox();
            this.chkQuality = new System.Windows.Forms.CheckBox();
            this.chkSummary = new System.Windows.Forms.CheckBox();
            this.chkOutput = new System.Windows.Forms.CheckBox();
            this.chkResilence = new System.Windows.Forms.CheckBox();
            this.chkSystemSafety = new System.Windows.Forms.CheckBox();
            this.chkHydraulic = new System.Windows.Forms.CheckBox();
            this.chkGeometry = new System.Windows.Forms.CheckBox();
            this.tabPageFormat = new System.Windows.Forms.TabPage();
            this.cmbDemandCats = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.chkDisplayUnit = new System.Windows.Forms.CheckBox();
            this.tabPageSummary = new System.Windows.Forms.TabPage();
            this.txtDescription = new System.Windows.Forms.TextBox();
            this.cmbEndTime = new System.Windows.Forms.ComboBox();
            this.lblEndTime = new System.Windows.Forms.Label();
            this.cmbStartTime = new System.Windows.Forms.ComboBox();
            this.lblStartTime = new System.Windows.Forms.Label();
            this.chkSummaryRange = new System.Windows.Forms.CheckBox();
            this.btnRefrshSummary = new System.Windows.Forms.Button();
            this.tab.SuspendLayout();
            this.tabPageYAxis.SuspendLayout();
            this.tabPageFormat.SuspendLayout();
            this.tabPageSummary.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(18, 318);
            this.button1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 34);
            this.button1.TabIndex = 33;
            this.button1.Text = "&Cancel";
            // 
            // okButton
            // 
            this.okButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.okButton.Location = new System.Drawing.Point(271, 318);
            this.okButton.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.okButton.Name = "okButton";
            this.okButton.Size = new System.Drawing.Size(100, 34);
            this.okButton.TabIndex = 32;
            this.okButton.Text = "&OK";
            this.okButton.Click += new System.EventHandler(this.okButton_Click);
            // 
            // tab
            // 
            this.tab.Controls.Add(this.tabPageYAxis);
            this.tab.Controls.Add(this.tabPageFormat);
            this.tab.Controls.Add(this.tabPageSummary);
            this.tab.Location = new System.Drawing.Point(6, 2);
            this.tab.Name = "tab";
            this.tab.SelectedIndex = 0;
            this.tab.Size = new System.Drawing.Size(372, 308);
            this.tab.TabIndex = 42;
            // 
            // tabPageYAxis
            // 
            this.tabPageYAxis.Controls.Add(this.chkSurge);
            this.tabPageYAxis.Controls.Add(this.chkMSX);
            this.tabPageYAxis.Controls.Add(this.chkQuality);
            this.tabPageYAxis.Controls.Add(this.chkSummary);
            this.tabPageYAxis.Controls.Add(this.chkOutput);
            this.tabPageYAxis.Controls.Add(this.chkResilence);
            this.tabPageYAxis.Controls.Add(this.chkSystemSafety);
            this.tabPageYAxis.Controls.Add(this.chkHydraulic);
            this.tabPageYAxis.Controls.Add(this.chkGeometry);
            this.tabPageYAxis.Location = new System.Drawing.Point(4, 29);
            this.tabPageYAxis.Name = "tabPageYAxis";
            this.tabPageYAxis.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageYAxis.Size = new System.Drawing.Size(364, 275);
            this.tabPageYAxis.TabIndex = 0;
            this.tabPageYAxis.Text = "Data Visibility";
            this.tabPageYAxis.UseVisualStyleBackColor = true;
            // 
            // chkSurge
            // 
            this.chkSurge.AutoSize = true;
            this.chkSurge.Location = new System.Drawing.Point(18, 245);
            this.chkSurge.Name = "chkSurge";
            this.chkSurge.Size = new System.Drawing.Size(69, 24);
            this.chkSurge.TabIndex = 8;
            this.chkSurge.Text = "Surge";
            this.chkSurge.UseVisualStyleBackColor = true;
            // 
            // chkMSX
            // 
            this.chkMSX.AutoSize = true;
            this.chkMSX.Location = new System.Drawing.Point(18, 217);
            this.chkMSX.Name = "chkMSX";
            this.chkMSX.Size = new System.Drawing.Size(61, 24);
            this.chkMSX.TabIndex = 7;
            this.chkMSX.Text = "MSX";
            this.chkMSX.UseVisualStyleBackColor = true;
            // 
            // chkQuality
            // 
            this.chkQuality.AutoSize = true;
            this.chkQuality.Location = new System.Drawing.Point(18, 69);
            this.chkQuality.Name = "chkQuality";
            this.chkQuality.Size = new System.Drawing.Size(119, 24);
            this.chkQuality.TabIndex = 6;
            this.chkQuality.Text = "Water quality";
            this.chkQuality.UseVisualStyleBackColor = true;
            // 
            // chkSummary
            // 
            this.chkSummary.AutoSize = true;
            this.chkSummary.Location = new System.Drawing.Point(18, 187);
            this.chkSummary.Name = "chkSummary";
            this.chkSummary.Size = new System.Drawing.Size(139, 24);
            this.chkSummary.TabIndex = 5;
            this.chkSummary.Text = "Summary results";
            this.chkSummary.UseVisualStyleBackColor = true;
            // 
            // chkOutput
            // 
            this.chkOutput.AutoSize = true;
            this.chkOutput.Location = new System.Drawing.Point(18, 157);
            this.chkOutput.Name = "chkOutput";
            this.chkOutput.Size = new System.Drawing.Size(123, 24);
            this.chkOutput.TabIndex = 4;
            this.chkOutput.Text = "Output results";
            this.chkOutput.UseVisualStyleBackColor = true;
            // 
            // chkResilence
            // 
            this.chkResilence.AutoSize = true;
            this.chkResilence.Location = new System.Drawing.Point(18, 127);
            this.chkResilence.Name = "chkResilence";
            this.chkResilence.Size = new System.Drawing.Size(149, 24);
            this.chkResilence.TabIndex = 3;
            this.chkResilence.Text = "Resilience metrics";
            this.chkResilence.UseVisualStyleBackColor = true;
            // 
            // chkSystemSafety
            // 
            this.chkSystemSafety.AutoSize = true;
            this.chkSystemSafety.Location = new System.Drawing.Point(18, 97);
            this.chkSystemSafety.Name = "chkSystemSafety";
            this.chkSystemSafety.Size = new System.Drawing.Size(121, 24);
            this.chkSystemSafety.TabIndex = 2;
            this.chkSystemSafety.Text = "System safety";
            this.chkSystemSafety.UseVisualStyleBackColor = true;
            // 
            // chkHydraulic
            // 
            this.chkHydraulic.AutoSize = true;
            this.chkHydraulic.Location = new System.Drawing.Point(18, 39);
            this.chkHydraulic.Name = "chkHydraulic";
            this.chkHydraulic.Size = new System.Drawing.Size(94, 24);
            this.chkHydraulic.TabIndex = 1;
            this.chkHydraulic.Text = "Hydraulic";
            this.chkHydraulic.UseVisualStyleBackColor = true;
            // 
            // chkGeometry
            // 
            this.chkGeometry.AutoSize = true;
            this.chkGeometry.Location = new System.Drawing.Point(18, 9);
            this.chkGeometry.Name = "chkGeometry";
            this.chkGeometry.Size = new System.Drawing.Size(96, 24);
            this.chkGeometry.TabIndex = 0;
            this.chkGeometry.Text = "Geometry";
            this.chkGeometry.UseVisualStyleBackColor = true;
            // 
            // tabPageFormat
            // 
            this.tabPageFormat.Controls.Add(this.cmbDemandCats);
            this.tabPageFormat.Controls.Add(this.label1);
            this.tabPageFormat.Controls.Add(this.chkDisplayUnit);
            this.tabPageFormat.Location = new System.Drawing.Point(4, 29);
            this.tabPageFormat.Name = "tabPageFormat";
            this.tabPageFormat.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageFormat.Size = new System.Drawing.Size(364, 275);
            this.tabPageFormat.TabIndex = 1;
            this.tabPageFormat.Text = "Format";
            this.tabPageFormat.UseVisualStyleBackColor = true;
            // 
            // cmbDemandCats
            // 
            this.cmbDemandCats.FormattingEnabled = true;
            this.cmbDemandCats.Location = new System.Drawing.Point(243, 51);
            this.cmbDemandCats.Name = "cmbDemandCats";
            this.cmbDemandCats.Size = new System.Drawing.Size(77, 28);
            this.cmbDemandCats.TabIndex = 2;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(21, 54);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(142, 20);
            this.label1.TabIndex = 1;
            this.label1.Text = "Demand categories:";
            // 
            // chkDisplayUnit
            // 
            this.chkDisplayUnit.AutoSize = true;
            this.chkDisplayUnit.Location = new System.Drawing.Point(21, 17);
            this.chkDisplayUnit.Name = "chkDisplayUnit";
            this.chkDisplayUnit.Size = new System.Drawing.Size(230, 24);
            this.chkDisplayUnit.TabIndex = 0;
            this.chkDisplayUnit.Text = "Display units on output results";
            this.chkDisplayUnit.UseVisualStyleBackColor = true;
            // 
            // tabPageSummary
            // 
            this.tabPageSummary.Controls.Add(this.btnRefrshSummary);
            this.tabPageSummary.Controls.Add(this.txtDescription);
            this.tabPageSummary.Controls.Add(this.cmbEndTime);
            this.tabPageSummary.Controls.Add(this.lblEndTime);
            this.tabPageSummary.Controls.Add(this.cmbStartTime);
            this.tabPageSummary.Controls.Add(this.lblStartTime);
            this.tabPageSummary.Controls.Add(this.chkSummaryRange);
            this.tabPageSummary.Location = new System.Drawing.Point(4, 29);
            this.tabPageSummary.Name = "tabPageSummary";
            this.tabPageSummary.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageSummary.Size = new System.Drawing.Size(364, 275);
            this.tabPageSummary.TabIndex = 2;
            this.tabPageSummary.Text = "Summary Range";
            this.tabPageSummary.UseVisualStyleBackColor = true;
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new System.Drawing.Point(19, 121);
            this.txtDescription.Multiline = true;
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.ReadOnly = true;
            this.txtDescription.Size = new System.Drawing.Size(325, 94);
            this.txtDescription.TabIndex = 77;
            this.txtDescription.Text = "Note: This option applies only to Standard and MSX simulations. When no start or " +
    "end time is specified, the simulation start and end times will be used by defau" +
    "lt.";
            // 
            // cmbEndTime
            // 
            this.cmbEndTime.FormattingEnabled = true;
            this.cmbEndTime.Location = new System.Drawing.Point(132, 80);
            this.cmbEndTime.Name = "cmbEndTime";
            this.cmbEndTime.Size = new System.Drawing.Size(200, 28);
            this.cmbEndTime.TabIndex = 76;
            // 
            // lblEndTime
            // 
            this.lblEndTime.AutoSize = true;
            this.lblEndTime.Location = new System.Drawing.Point(19, 83);
            this.lblEndTime.Name = "lblEndTime";
            this.lblEndTime.Size = new System.Drawing.Size(71, 20);
            this.lblEndTime.TabIndex = 75;
            this.lblEndTime.Text = "End time:";
            // 
            // cmbStartTime
            // 
            this.cmbStartTime.FormattingEnabled = true;
            this.cmbStartTime.Location = new System.Drawing.Point(132, 43);
            this.cmbStartTime.Name = "cmbStartTime";
            this.cmbStartTime.Size = new System.Drawing.Size(200, 28);
            this.cmbStartTime.TabIndex = 74;
            // 
            // lblStartTime
            // 
            this.lblStartTime.AutoSize = true;
            this.lblStartTime.Location = new System.Drawing.Point(19, 46);
            this.lblStartTime.Name = "lblStartTime";
            this.lblStartTime.Size = new System.Drawing.Size(77, 20);
            this.lblStartTime.TabIndex = 73;
            this.lblStartTime.Text = "Start time:";
            // 
            // chkSummaryRange
            // 
            this.chkSummaryRange.AutoSize = true;
            this.chkSummaryRange.Location = new System.Drawing.Point(19, 6);
            this.chkSummaryRange.Name = "chkSummaryRange";
            this.chkSummaryRange.Size = new System.Drawing.Size(210, 24);
            this.chkSummaryRange.TabIndex = 72;
            this.chkSummaryRange.Text = "Apply summary time range";
            this.chkSummaryRange.UseVisualStyleBackColor = true;
            this.chkSummaryRange.CheckedChanged += new System.EventHandler(this.chkSummaryRange_CheckedChanged);
            // 
            // btnRefrshSummary
            // 
            this.btnRefrshSummary.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRefrshSummary.Location = new System.Drawing.Point(199, 231);
            this.btnRefrshSummary.Name = "btnRefrshSummary";
            this.btnRefrshSummary.Size = new System.Drawing.Size(145, 27);
            this.btnRefrshSummary.TabIndex = 78;
            this.btnRefrshSummary.Text = "Refresh Summary";
            this.btnRefrshSummary.UseVisualStyleBackColor = true;
            this.btnRefrshSummary.Click += new System.EventHandler(this.btnRefrshSummary_Click);
            // 
            // frmTwinBuilderOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(393, 370);
            this.Controls.Add(this.tab);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmTwinBuilderOptions";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Options";
            this.tab.ResumeLayout(false);
            this.tabPageYAxis.ResumeLayout(false);
            this.tabPageYAxis.PerformLayout();
            this.tabPageFormat.ResumeLayout(false);
            this.tabPageFormat.PerformLayout();
            this.tabPageSummary.ResumeLayout(false);
            this.tabPageSummary.PerformLayout();
            this.ResumeLayout(false);

        }

        #endregion

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.TabControl tab;
        private System.Windows.Forms.TabPage tabPageYAxis;
        private System.Windows.Forms.CheckBox chkSummary;
        private System.Windows.Forms.CheckBox chkOutput;
        private System.Windows.Forms.CheckBox chkResilence;
        private System.Windows.Forms.CheckBox chkSystemSafety;
        private System.Windows.Forms.CheckBox chkHydraulic;
        private System.Windows.Forms.CheckBox chkGeometry;
        private System.Windows.Forms.CheckBox chkQuality;
        private System.Windows.Forms.TabPage tabPageFormat;
        private System.Windows.Forms.CheckBox chkDisplayUnit;
        private System.Windows.Forms.ComboBox cmbDemandCats;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.CheckBox chkMSX;
        private System.Windows.Forms.CheckBox chkSurge;
        private System.Windows.Forms.TabPage tabPageSummary;
        private System.Windows.Forms.TextBox txtDescription;
        private System.Windows.Forms.ComboBox cmbEndTime;
        private System.Windows.Forms.Label lblEndTime;
        private System.Windows.Forms.ComboBox cmbStartTime;
        private System.Windows.Forms.Label lblStartTime;
        private System.Windows.Forms.CheckBox chkSummaryRange;
        private System.Windows.Forms.Button btnRefrshSummary;
    }
}
#endregion
