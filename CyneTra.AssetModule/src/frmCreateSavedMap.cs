/*
 * Lets the user set the name, comment and tag of a MapDisplayInfo in a small dialog. Init must run
 * before the form is shown: it fills the name list from the saved map files and copies the info's
 * current values into the controls. OK validates the name and writes all three values back to the
 * same object before closing with m_bOK set. Cancel closes through its DialogResult, so the object
 * is left untouched.
 */
using CyneTra.Application;
using CyneTra.Core.Info;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    public class frmCreateSavedMap : Form
    {
        /// <summary>
        /// The object being edited. SaveData writes into it directly, so the caller sees the new
        /// values without any copy.
        /// </summary>
        MapDisplayInfo  m_pDataInfo;
        private Label label2;
        private Button button1;
        private Button okButton;
        private TextBox txtComment;
        private Label label3;
        private ComboBox cmbName;
        private TextBox txtTag;
        private Label label1;
        /// <summary>
        /// Init resets this to false, and only a successful OK sets it to true, so callers can tell
        /// a confirmed save from a cancel or close.
        /// </summary>
        public bool     m_bOK = false;
        private IContainer components = null;

        public frmCreateSavedMap()
        {
            InitializeComponent();
        }

        public bool Init(MapDisplayInfo pDataInfo)
        {
            m_pDataInfo = pDataInfo;
            m_bOK = false;
            cmbName.Items.Clear();
            var sFiles = AssetService.GetInstance().GetSavedMapFiles();
            if (sFiles != null && sFiles.Length > 0)
            {
                // The blank first entry is added only when at least one saved file exists.
                cmbName.Items.Add("");
                foreach (var sFile in sFiles)
                {
                    // For example "C:\maps\Harbour.json" gives "Harbour". Entries whose name comes
                    // out empty are skipped.
                    var sName = Path.GetFileNameWithoutExtension(sFile);
                    if (string.IsNullOrEmpty(sName))
                        continue;

                    cmbName.Items.Add(sName);
                }
            }
            return ReadData();
        }

        private bool ReadData()
        {
            cmbName.Text = m_pDataInfo.Name;
            txtComment.Text = m_pDataInfo.Comment;
            txtTag.Text = m_pDataInfo.Tag;
            return true;
        }

        private bool SaveData()
        {
            // Reads Text rather than the selected item, so a newly typed name is accepted as well
            // as an existing one. A name made only of spaces passes the empty check.
            var sName = cmbName.Text;
            if (string.IsNullOrEmpty(sName))
            {
                MessageBox.Show(this, "Report name cannot be empty.", "Saved Report", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            // Only backslash, slash and comma are rejected, so "north/east" fails while other
            // characters pass.
            if ((sName.IndexOf("\\") >= 0) || (sName.IndexOf("/") >= 0) || (sName.IndexOf(",") >= 0))
            {
                MessageBox.Show(this, "Report name contains an invalid symbol.", "Saved Report", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                return false;
            }

            m_pDataInfo.Name = cmbName.Text;
            m_pDataInfo.Comment = txtComment.Text;
            m_pDataInfo.Tag = txtTag.Text;

            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            // The OK button has no DialogResult, so a failed validation leaves the dialog open for
            // correction.
            if (!SaveData())
                return;

            m_bOK = true;
            this.Close();
        }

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
            this.label2 = new Label();
            this.button1 = new Button();
            this.okButton = new Button();
            this.txtComment = new TextBox();
            this.label3 = new Label();
            this.cmbName = new ComboBox();
            this.txtTag = new TextBox();
            this.label1 = new Label();
            this.SuspendLayout();
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new Point(15, 14);
            this.label2.Name = "label2";
            this.label2.Size = new Size(83, 20);
            this.label2.TabIndex = 36;
            this.label2.Text = "Map name:";
            // 
            // button1
            // 
            this.button1.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.button1.DialogResult = DialogResult.Cancel;
            this.button1.Location = new Point(18, 181);
            this.button1.Margin = new Padding(4, 5, 4, 5);
            this.button1.Name = "button1";
            this.button1.Size = new Size(100, 34);
            this.button1.TabIndex = 33;
            this.button1.Text = "&Cancel";
            // 
            // okButton
            // 
            this.okButton.Anchor = AnchorStyles.Bottom | AnchorStyles.Right;
            this.okButton.Location = new Point(271, 181);
            this.okButton.Margin = new Padding(4, 5, 4, 5);
            this.okButton.Name = "okButton";
            this.okButton.Size = new Size(100, 34);
            this.okButton.TabIndex = 32;
            this.okButton.Text = "&OK";
            this.okButton.Click += new EventHandler(this.okButton_Click);
            // 
            // txtComment
            // 
            this.txtComment.Location = new Point(205, 49);
            this.txtComment.Margin = new Padding(3, 4, 3, 4);
            this.txtComment.Multiline = true;
            this.txtComment.Name = "txtComment";
            this.txtComment.Size = new Size(166, 85);
            this.txtComment.TabIndex = 44;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new Point(15, 52);
            this.label3.Name = "label3";
            this.label3.Size = new Size(83, 20);
            this.label3.TabIndex = 43;
            this.label3.Text = "Comments:";
            // 
            // cmbName
            // 
            this.cmbName.FormattingEnabled = true;
            this.cmbName.Location = new Point(205, 11);
            this.cmbName.Margin = new Padding(3, 4, 3, 4);
            this.cmbName.Name = "cmbName";
            this.cmbName.Size = new Size(166, 28);
            this.cmbName.TabIndex = 45;
            // 
            // txtTag
            // 
            this.txtTag.Location = new Point(205, 141);
            this.txtTag.Name = "txtTag";
            this.txtTag.Size = new Size(166, 27);
            this.txtTag.TabIndex = 49;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new Point(15, 141);
            this.label1.Name = "label1";
            this.label1.Size = new Size(35, 20);
            this.label1.TabIndex = 48;
            this.label1.Text = "Tag:";
            // 
            // frmCreateSavedMap
            // 
            this.AutoScaleDimensions = new SizeF(8F, 20F);
            this.AutoScaleMode = AutoScaleMode.Font;
            this.ClientSize = new Size(393, 233);
            this.Controls.Add(this.txtTag);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmbName);
            this.Controls.Add(this.txtComment);
            this.Controls.Add(this.label3);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.button1);
            this.Controls.Add(this.okButton);
            this.FormBorderStyle = FormBorderStyle.FixedDialog;
            this.Margin = new Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmCreateSavedMap";
            this.Padding = new Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = FormStartPosition.CenterParent;
            this.Text = "Save Map Display";
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
