using System;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.ModelModule.TemperatureModel
{
    /// <summary>
    /// Asks for the name and description of a new (or cloned) temperature model. The name is
    /// written to the caller's AssetNameInfo only after OK, and only when no saved temperature
    /// model has it (names are compared without case, as the model files are).
    /// </summary>
    public partial class frmCreateNewTemperatureModel : Form
    {
        private AssetNameInfo m_pAssetInfo;
        public bool m_bOK = false;

        public frmCreateNewTemperatureModel()
        {
            InitializeComponent();
        }

        public bool Init(AssetNameInfo pAssetInfo)
        {
            if (pAssetInfo == null) return false;
            m_pAssetInfo = pAssetInfo;
            m_bOK = false;
            txtName.Text = pAssetInfo.Name ?? "";
            txtComment.Text = pAssetInfo.Comment ?? "";
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string sName = txtName.Text.Trim();
            if (sName.Length == 0)
            {
                ServiceModule.ShowMsg("Please enter a name.", MessageCategory.Warning);
                return;
            }
            // The name becomes the model's file name.
            if (sName.IndexOfAny(System.IO.Path.GetInvalidFileNameChars()) >= 0)
            {
                ServiceModule.ShowMsg("The name contains characters that are not allowed.", MessageCategory.Warning);
                return;
            }
            if (AssetService.GetInstance().GetTemperatureModelFiles()?.Any(n => string.Equals(n, sName, StringComparison.OrdinalIgnoreCase)) == true)
            {
                ServiceModule.ShowMsg($"The temperature model '{sName}' already exists.", MessageCategory.Warning);
                return;
            }

            m_pAssetInfo.Name = sName;
            m_pAssetInfo.Comment = txtComment.Text;
            m_bOK = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
