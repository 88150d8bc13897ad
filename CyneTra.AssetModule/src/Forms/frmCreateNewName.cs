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
    /// The other name dialogs (new calibration, live model, MSX, surge, RDII, UDF zone and
    /// sequence, saved selection, rename) are this form under their own class and caption.
    /// </summary>
    public partial class frmCreateNewName : Form
    {
        protected AssetNameInfo m_pNameInfo = null;
        /// <summary>True for an asset analysis name: the caption follows its kind and a used name is refused.</summary>
        protected bool m_bAnalysisName = true;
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
            if (m_bAnalysisName)
                Text = "New " + pNameInfo.AssetNameType;
            return true;
        }

        /// <summary>Checks the entered name and writes the result; false keeps the dialog open.</summary>
        protected virtual bool Accept(string sName)
        {
            // The name names the saved file, so it must be a valid file name.
            if (string.IsNullOrEmpty(sName) || sName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                MessageBox.Show("Please enter a valid name.", Text);
                return false;
            }

            if (m_bAnalysisName)
            {
                string[] pFiles = AssetService.GetInstance().GetAssetAnalysisFiles(m_pNameInfo.AssetType, m_pNameInfo.AssetNameType);
                if (pFiles != null && pFiles.Any(f => string.Equals(Path.GetFileNameWithoutExtension(f), sName, StringComparison.OrdinalIgnoreCase)))
                {
                    MessageBox.Show("The name " + sName + " is already used.", Text);
                    return false;
                }
            }

            m_pNameInfo.Name = sName;
            m_pNameInfo.Comment = txtComment.Text;
            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            if (!Accept((txtName.Text ?? "").Trim()))
            {
                txtName.Focus();
                return;
            }
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
