#nullable disable
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Renames an item and edits its description. A name already in m_pExistingNames (other
    /// than the item's own) is refused. The result is m_sNewName and m_sDescription.
    /// </summary>
    public partial class frmChangeName : Form
    {
        string m_sOldName = "";
        string m_sItemLabel = "";
        public HashSet<string> m_pExistingNames = null;
        public string m_sNewName = "";
        public string m_sDescription = "";
        public bool m_bOK = false;

        public frmChangeName()
        {
            InitializeComponent();
        }

        public bool Init(string sOldName, string sDescription, string sItemLabel)
        {
            m_sOldName = sOldName ?? "";
            m_sItemLabel = string.IsNullOrEmpty(sItemLabel) ? "Name" : sItemLabel;
            m_bOK = false;
            txtName.Text = m_sOldName;
            txtComment.Text = sDescription ?? "";
            label1.Text = m_sItemLabel + ":";
            label2.Text = "Description:";
            Text = "Rename " + m_sItemLabel;
            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            string sName = (txtName.Text ?? "").Trim();
            if (string.IsNullOrEmpty(sName))
            {
                MessageBox.Show("Please enter a name.", Text);
                txtName.Focus();
                return;
            }
            if (sName != m_sOldName && m_pExistingNames != null && m_pExistingNames.Contains(sName))
            {
                MessageBox.Show(m_sItemLabel + " " + sName + " already exists.", Text);
                txtName.Focus();
                return;
            }

            m_sNewName = sName;
            m_sDescription = txtComment.Text;
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
