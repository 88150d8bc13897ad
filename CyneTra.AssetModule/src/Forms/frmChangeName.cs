#nullable disable
using System.Collections.Generic;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Renames an item and edits its description (the name dialog of frmCreateNewName). A name
    /// already in m_pExistingNames (other than the item's own) is refused. The result is
    /// m_sNewName and m_sDescription.
    /// </summary>
    public class frmChangeName : frmCreateNewName
    {
        string m_sOldName = "";
        string m_sItemLabel = "";
        public HashSet<string> m_pExistingNames = null;
        public string m_sNewName = "";
        public string m_sDescription = "";

        public frmChangeName()
        {
            m_bAnalysisName = false;
            Text = "Rename";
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

        protected override bool Accept(string sName)
        {
            if (string.IsNullOrEmpty(sName))
            {
                MessageBox.Show("Please enter a name.", Text);
                return false;
            }
            if (sName != m_sOldName && m_pExistingNames != null && m_pExistingNames.Contains(sName))
            {
                MessageBox.Show(m_sItemLabel + " " + sName + " already exists.", Text);
                return false;
            }
            m_sNewName = sName;
            m_sDescription = txtComment.Text;
            return true;
        }
    }
}
