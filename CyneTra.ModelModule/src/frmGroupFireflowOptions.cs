/*
 * Dialog that edits a FireflowOption object in place. Init keeps a reference to the caller's
 * object, fills the pattern list from the current model's patterns, then copies the option values
 * into the controls. OK writes the control values back into that same object and sets m_bOK before
 * closing. Cancel closes without writing, so the caller reads m_bOK to learn whether the object
 * changed.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

using CyneTra.Core.Common;
using CyneTra.Core.Water;
using CyneTra.Core.Utl;
using CyneTra.Application;
using CyneTra.AssetModule;

namespace CyneTra.ModelModule
{
    internal class frmGroupFireflowOptions : Form
    {
        private FireflowOption m_pFireflowOption = null;
        private Button okButton;
        private Button button1;
        private TextBox txtDemand;
        private Label label2;
        private ComboBox cmbPattern;
        private Label label1;
        private TextBox txtDistance;
        private Label label3;
        private Label label4;
        private TextBox txtMinPressure;
        private Label label5;
        private CheckBox chkCalculateAvailableFireflow;
        /// <summary>
        /// Set only on the OK path, after SaveData has written the values; callers check it once
        /// the dialog closes.
        /// </summary>
        public bool m_bOK = false;
        private IContainer components = null;

        public frmGroupFireflowOptions()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before the form is shown, since no other path fills the controls.
        /// </summary>
        public bool Init(FireflowOption pFireflowOption)
        {
            m_pFireflowOption = pFireflowOption;

            // Patterns are loaded first so that ReadData has items to select the stored pattern
            // from.
            bool bRet = InitControl();
            if (bRet) bRet = ReadData();

            return bRet;
        }

        private bool InitControl()
        {
            // Clearing first keeps a repeated Init from listing patterns twice; with no model info
            // or no patterns, the list stays empty.
            cmbPattern.Items.Clear();
            WaterModelInfo modelInfo = ModelService.GetInstance().ModelInfo;
            if (modelInfo != null && modelInfo.Patterns != null)
            {
                foreach (Pattern pPattern in modelInfo.Patterns)
                {
                    cmbPattern.Items.Add(pPattern.ID);
                }
            }

            return true;
        }

        private bool ReadData()
        {
            txtMinPressure.Text = m_pFireflowOption.MinPressure.ToString();

            txtDemand.Text = m_pFireflowOption.DefaultGroupDmd.ToString();
            WinControl.SelectComboItem(cmbPattern, m_pFireflowOption.DefaultGroupPtn);

            txtDistance.Text = m_pFireflowOption.DefaultGroupDist.ToString();

            chkCalculateAvailableFireflow.Checked = m_pFireflowOption.CalGroupAvaiFlow;

            return true;
        }

        private bool SaveData()
        {
            // Each number is parsed as a double and narrowed to float for storage.
            m_pFireflowOption.MinPressure = (float)CyneTra.Core.Utl.StringHandling.Str2Dbl(txtMinPressure.Text, 0);

            m_pFireflowOption.DefaultGroupDmd = (float)CyneTra.Core.Utl.StringHandling.Str2Dbl(txtDemand.Text, 0);
            // Text is stored rather than the selected item, so with the default editable combo
            // style a typed name that is not in the list is saved as is.
            m_pFireflowOption.DefaultGroupPtn = cmbPattern.Text; 
            m_pFireflowOption.DefaultGroupDist = (float)CyneTra.Core.Utl.StringHandling.Str2Dbl(txtDistance.Text, 0); 

            m_pFireflowOption.CalGroupAvaiFlow = chkCalculateAvailableFireflow.Checked;

            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (SaveData())
            {
                m_bOK = true;
                Close();
            }
        }

        private void button1_Click(object sender, EventArgs e)
        {
            Close();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.okButton = new Button();
            this.button1 = new Button();
            this.txtDemand = new TextBox();
            this.label2 = new Label();
            this.cmbPattern = new ComboBox();
            this.label1 = new Label();
            this.txtDistance = new TextBox();
            this.label3 = new Label();
            this.label4 = new Label();
            this.txtMinPressure = new TextBox();
            this.label5 = new Label();
            this.chkCalculateAvailableFireflow = new CheckBox();
            this.SuspendLayout();
            // 
            // okButton
            // 
            this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.DialogResult = DialogResult.Cancel;
            this.okButton.Location = new Point(275, 187);
            this.okButton.Margin = new Padding(4, 5, 4, 5);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(100, 34);
            this.okButton.TabIndex = 25;
            this.okButton.Text = "&OK";
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // button1
            // 
            this.button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button1.DialogResult = DialogResult.Cancel;
            this.button1.Location = new Point(14, 187);
            this.button1.Margin = new Padding(4, 5, 4, 5);
            this.button1.Name = "button1";
            this.button1.Size = new Size(100, 34);
            this.button1.TabIndex = 26;
            this.button1.Text = "&Cancel";
            this.button1.Click += new EventHandler(this.button1_Click);
            // 
            // txtDemand
            // 
            this.txtDemand.Location = new Point(230, 44);
            this.txtDemand.Margin = new Padding(3, 4, 3, 4);
            this.txtDemand.Name = "txtDemand";
            this.txtDemand.Size = new Size(145, 27);
            this.txtDemand.TabIndex = 30;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(14, 44);
            this.label2.Name = "label2";
            this.label2.Size = new Size(179, 20);
            this.label2.TabIndex = 29;
            this.label2.Text = "Default fire flow demand:";
            // 
            // cmbPattern
            // 
            this.cmbPattern.FormattingEnabled = true;
            this.cmbPattern.Location = new Point(230, 79);
            this.cmbPattern.Name = "cmbPattern";
            this.cmbPattern.Size = new Size(145, 28);
            this.cmbPattern.TabIndex = 42;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(14, 82);
            this.label1.Name = "label1";
            this.label1.Size = new Size(172, 20);
            this.label1.TabIndex = 43;
            this.label1.Text = "Default fire flow pattern:";
            // 
            // txtDistance
            // 
            this.txtDistance.Location = new Point(230, 114);
            this.txtDistance.Margin = new Padding(3, 4, 3, 4);
            this.txtDistance.Name = "txtDistance";
            this.txtDistance.Size = new Size(68, 27);
            this.txtDistance.TabIndex = 45;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(14, 114);
            this.label3.Name = "label3";
            this.label3.Size = new Size(191, 20);
            this.label3.TabIndex = 44;
            this.label3.Text = "Maximum hydrant distance:";
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new Point(298, 117);
            this.label4.Name = "label4";
            this.label4.Size = new Size(80, 20);
            this.label4.TabIndex = 46;
            this.label4.Text = "(Map Unit)";
            // 
            // txtMinPressure
            // 
            this.txtMinPressure.Location = new Point(230, 11);
            this.txtMinPressure.Margin = new Padding(3, 4, 3, 4);
            this.txtMinPressure.Name = "txtMinPressure";
            this.txtMinPressure.Size = new Size(145, 27);
            this.txtMinPressure.TabIndex = 48;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new Point(15, 14);
            this.label5.Name = "label5";
            this.label5.Size = new Size(134, 20);
            this.label5.TabIndex = 47;
            this.label5.Text = "Minimum pressure:";
            // 
            // chkCalculateAvailableFireflow
            // 
            this.chkCalculateAvailableFireflow.AutoSize = true;
            this.chkCalculateAvailableFireflow.Location = new Point(15, 148);
            this.chkCalculateAvailableFireflow.Name = "chkCalculateAvailableFireflow";
            this.chkCalculateAvailableFireflow.Size = new Size(215, 24);
            this.chkCalculateAvailableFireflow.TabIndex = 49;
            this.chkCalculateAvailableFireflow.Text = "Compute available fire flow";
            this.chkCalculateAvailableFireflow.UseVisualStyleBackColor = true;
            // 
            // frmGroupFireflowOptions
            // 
            this.AutoScaleDimensions = new SizeF(8F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(393, 240);
            this.Controls.Add(this.chkCalculateAvailableFireflow);
            this.Controls.Add(this.txtMinPressure);
            this.Controls.Add(this.label5);
            this.Controls.Add(this.label4);
            this.Controls.Add(this.txtDistance);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmbPattern);
            this.Controls.Add(this.txtDemand);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmGroupFireflowOptions";
            this.Padding = new Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Run Options - Wildfire Risk / Resilience Analysis";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
