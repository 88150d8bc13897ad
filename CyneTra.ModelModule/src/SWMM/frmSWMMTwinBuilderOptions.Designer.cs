namespace CyneTra.ModelModule.SWMM
{
    partial class frmSWMMTwinBuilderOptions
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
            this.button1 = new System.Windows.Forms.Button();
            this.okButton = new System.Windows.Forms.Button();
            this.tab = new System.Windows.Forms.TabControl();
            this.tabPageYAxis = new System.Windows.Forms.TabPage();
            this.chkRunoff = new System.Windows.Forms.CheckBox();
            this.chkQuality = new System.Windows.Forms.CheckBox();
            this.chkSummary = new System.Windows.Forms.CheckBox();
            this.chkOutput = new System.Windows.Forms.CheckBox();
            this.chkHydraulic = new System.Windows.Forms.CheckBox();
            this.chkGeometry = new System.Windows.Forms.CheckBox();
            this.tabPageFormat = new System.Windows.Forms.TabPage();
            this.chkDisplayUnit = new System.Windows.Forms.CheckBox();
            this.chk2DConnect = new System.Windows.Forms.CheckBox();
            this.tab.SuspendLayout();
            this.tabPageYAxis.SuspendLayout();
            this.tabPageFormat.SuspendLayout();
            this.SuspendLayout();
            // 
            // button1
            // 
            this.button1.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.button1.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.button1.Location = new System.Drawing.Point(18, 283);
            this.button1.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.button1.Name = "button1";
            this.button1.Size = new System.Drawing.Size(100, 34);
            this.button1.TabIndex = 33;
            this.button1.Text = "&Cancel";
            // 
            // okButton
            // 
            this.okButton.Anchor = System.Windows.Forms.AnchorStyles.Bottom;
            this.okButton.Location = new System.Drawing.Point(271, 283);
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
            this.tab.Location = new System.Drawing.Point(6, 2);
            this.tab.Name = "tab";
            this.tab.SelectedIndex = 0;
            this.tab.Size = new System.Drawing.Size(372, 273);
            this.tab.TabIndex = 42;
            // 
            // tabPageYAxis
            // 
            this.tabPageYAxis.Controls.Add(this.chk2DConnect);
            this.tabPageYAxis.Controls.Add(this.chkRunoff);
            this.tabPageYAxis.Controls.Add(this.chkQuality);
            this.tabPageYAxis.Controls.Add(this.chkSummary);
            this.tabPageYAxis.Controls.Add(this.chkOutput);
            this.tabPageYAxis.Controls.Add(this.chkHydraulic);
            this.tabPageYAxis.Controls.Add(this.chkGeometry);
            this.tabPageYAxis.Location = new System.Drawing.Point(4, 29);
            this.tabPageYAxis.Name = "tabPageYAxis";
            this.tabPageYAxis.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageYAxis.Size = new System.Drawing.Size(364, 240);
            this.tabPageYAxis.TabIndex = 0;
            this.tabPageYAxis.Text = "Data Visibility";
            this.tabPageYAxis.UseVisualStyleBackColor = true;
            // 
            // chkRunoff
            // 
            this.chkRunoff.AutoSize = true;
            this.chkRunoff.Location = new System.Drawing.Point(18, 77);
            this.chkRunoff.Name = "chkRunoff";
            this.chkRunoff.Size = new System.Drawing.Size(122, 24);
            this.chkRunoff.TabIndex = 7;
            this.chkRunoff.Text = "Runoff Model";
            this.chkRunoff.UseVisualStyleBackColor = true;
            // 
            // chkQuality
            // 
            this.chkQuality.AutoSize = true;
            this.chkQuality.Location = new System.Drawing.Point(18, 107);
            this.chkQuality.Name = "chkQuality";
            this.chkQuality.Size = new System.Drawing.Size(119, 24);
            this.chkQuality.TabIndex = 6;
            this.chkQuality.Text = "Water quality";
            this.chkQuality.UseVisualStyleBackColor = true;
            // 
            // chkSummary
            // 
            this.chkSummary.AutoSize = true;
            this.chkSummary.Location = new System.Drawing.Point(18, 193);
            this.chkSummary.Name = "chkSummary";
            this.chkSummary.Size = new System.Drawing.Size(139, 24);
            this.chkSummary.TabIndex = 5;
            this.chkSummary.Text = "Summary results";
            this.chkSummary.UseVisualStyleBackColor = true;
            // 
            // chkOutput
            // 
            this.chkOutput.AutoSize = true;
            this.chkOutput.Location = new System.Drawing.Point(18, 163);
            this.chkOutput.Name = "chkOutput";
            this.chkOutput.Size = new System.Drawing.Size(123, 24);
            this.chkOutput.TabIndex = 4;
            this.chkOutput.Text = "Output results";
            this.chkOutput.UseVisualStyleBackColor = true;
            // 
            // chkHydraulic
            // 
            this.chkHydraulic.AutoSize = true;
            this.chkHydraulic.Location = new System.Drawing.Point(18, 47);
            this.chkHydraulic.Name = "chkHydraulic";
            this.chkHydraulic.Size = new System.Drawing.Size(184, 24);
            this.chkHydraulic.TabIndex = 1;
            this.chkHydraulic.Text = "Hydrology && Hydraulic";
            this.chkHydraulic.UseVisualStyleBackColor = true;
            // 
            // chkGeometry
            // 
            this.chkGeometry.AutoSize = true;
            this.chkGeometry.Location = new System.Drawing.Point(18, 17);
            this.chkGeometry.Name = "chkGeometry";
            this.chkGeometry.Size = new System.Drawing.Size(96, 24);
            this.chkGeometry.TabIndex = 0;
            this.chkGeometry.Text = "Geometry";
            this.chkGeometry.UseVisualStyleBackColor = true;
            // 
            // tabPageFormat
            // 
            this.tabPageFormat.Controls.Add(this.chkDisplayUnit);
            this.tabPageFormat.Location = new System.Drawing.Point(4, 29);
            this.tabPageFormat.Name = "tabPageFormat";
            this.tabPageFormat.Padding = new System.Windows.Forms.Padding(3);
            this.tabPageFormat.Size = new System.Drawing.Size(364, 240);
            this.tabPageFormat.TabIndex = 1;
            this.tabPageFormat.Text = "Format";
            this.tabPageFormat.UseVisualStyleBackColor = true;
            // 
            // chkDisplayUnit
            // 
            this.chkDisplayUnit.AutoSize = true;
            this.chkDisplayUnit.Location = new System.Drawing.Point(19, 17);
            this.chkDisplayUnit.Name = "chkDisplayUnit";
            this.chkDisplayUnit.Size = new System.Drawing.Size(230, 24);
            this.chkDisplayUnit.TabIndex = 1;
            this.chkDisplayUnit.Text = "Display units on output results";
            this.chkDisplayUnit.UseVisualStyleBackColor = true;
            // 
            // chk2DConnect
            // 
            this.chk2DConnect.AutoSize = true;
            this.chk2DConnect.Location = new System.Drawing.Point(18, 133);
            this.chk2DConnect.Name = "chk2DConnect";
            this.chk2DConnect.Size = new System.Drawing.Size(162, 24);
            this.chk2DConnect.TabIndex = 15;
            this.chk2DConnect.Text = "1D - 2D Connection";
            this.chk2DConnect.UseVisualStyleBackColor = true;
            // 
            // frmSWMMTwinBuilderOptions
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(393, 335);
            this.Controls.Add(this.tab);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedSingle;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmSWMMTwinBuilderOptions";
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
            this.ResumeLayout(false);

        }

        private System.Windows.Forms.Button button1;
        private System.Windows.Forms.Button okButton;
        private System.Windows.Forms.TabControl tab;
        private System.Windows.Forms.TabPage tabPageYAxis;
        private System.Windows.Forms.CheckBox chkSummary;
        private System.Windows.Forms.CheckBox chkOutput;
        private System.Windows.Forms.CheckBox chkHydraulic;
        private System.Windows.Forms.CheckBox chkGeometry;
        private System.Windows.Forms.CheckBox chkQuality;
        private System.Windows.Forms.TabPage tabPageFormat;
        private System.Windows.Forms.CheckBox chkDisplayUnit;
	    private System.Windows.Forms.CheckBox chkRunoff;
	    private System.Windows.Forms.CheckBox chk2DConnect;

        #endregion
    }
}
