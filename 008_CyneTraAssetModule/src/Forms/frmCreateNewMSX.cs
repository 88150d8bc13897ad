#nullable disable
using CyneTra.Core.Info;
using System;
using System.IO;
using System.Windows.Forms;

namespace CyneTra.AssetModule.MSX
{
    /// <summary>
    /// Asks for the name and description of a new or cloned multi-species (MSX) water quality model. Name and Comment are written to the AssetNameInfo on OK.
    /// </summary>
    public partial class frmCreateNewMSX : Form
    {
        AssetNameInfo m_pNameInfo = null;
        public bool m_bOK = false;

        public frmCreateNewMSX()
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
            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            string sName = (txtName.Text ?? "").Trim();
            // The name names the saved file, so it must be a valid file name.
            if (string.IsNullOrEmpty(sName) || sName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
            {
                MessageBox.Show("Please enter a valid name.", Text);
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
