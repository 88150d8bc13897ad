#nullable disable
using System;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Edits a free-text note. m_bSave tells whether the user saved; the text is m_sNote.
    /// </summary>
    public partial class frmNote : Form
    {
        public string m_sNote = "";
        public bool m_bSave = false;

        public frmNote()
        {
            InitializeComponent();
            label1.Visible = false;
            txtName.Visible = false;
            label2.Text = "Note:";
            okButton.Text = "&Save";
        }

        public bool Init(string sNote)
        {
            m_sNote = sNote ?? "";
            m_bSave = false;
            txtComment.Text = m_sNote;
            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            m_sNote = txtComment.Text;
            m_bSave = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
