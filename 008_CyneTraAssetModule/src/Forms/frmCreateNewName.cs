#nullable disable
using CyneTra.Application;
using CyneTra.Core.Info;
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Asks for the name (and comment) of a new asset analysis. The name becomes the analysis
    /// file name, so it must be a valid file name and not already used by an analysis of the
    /// same kind and asset type. Name and Comment are written to the AssetNameInfo on OK.
    /// </summary>
    public partial class frmCreateNewName : Form
    {
        AssetNameInfo m_pNameInfo = null;
        public bool m_bOK = false;

        public frmCreateNewName()
        {
            InitializeComponent();
        }

        public bool Init(AssetNameInfo pNameInfo)
        {
            if (pNameInfo == null)
                return false;
            m_pNameInfo = pNameInfo;
            m_bOK = false;
            txtName.Text = pNameInfo.Name ?? "";
            txtComment.Text = pNameInfo.Comment ?? "";
            Text = "New " + pNameInfo.AssetNameType;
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

            string[] pFiles = AssetService.GetInstance().GetAssetAnalysisFiles(m_pNameInfo.AssetType, m_pNameInfo.AssetNameType);
            if (pFiles != null && pFiles.Any(f => string.Equals(Path.GetFileNameWithoutExtension(f), sName, StringComparison.OrdinalIgnoreCase)))
            {
                MessageBox.Show("The name " + sName + " is already used.", Text);
                txtName.Focus();
                return;
            }

            m_pNameInfo.Name = sName;
            m_pNameInfo.Comment = txtComment.Text;
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
