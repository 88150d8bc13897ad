#nullable disable
using CyneTra.Core.Info;
using System;
using System.IO;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Asks for the name and comment under which the current map selection is saved. The name
    /// becomes the saved selection's file name; the caller replaces a selection of that name.
    /// </summary>
    public partial class frmCreateSelection : Form
    {
        SelectionInfo m_pSelection = null;
        public bool m_bOK = false;

        public frmCreateSelection()
        {
            InitializeComponent();
        }

        public bool Init(SelectionInfo pSelection)
        {
            if (pSelection == null)
                return false;
            m_pSelection = pSelection;
            m_bOK = false;
            txtName.Text = pSelection.Name ?? "";
            txtComment.Text = pSelection.Comment ?? "";
            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            string sName = (txtName.Text ?? "").Trim();
            if (string.IsNullOrEmpty(sName) || sName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                MessageBox.Show("Please enter a valid name.", Text);
                txtName.Focus();
                return;
            }

            m_pSelection.Name = sName;
            m_pSelection.Comment = txtComment.Text;
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
