#nullable disable
using CyneTra.Application;
using CyneTra.Core.Info;
using System;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Network data analysis options: whether found assets are added to the map selection and how many errors one check reports at most. They are project settings, saved with the asset registration on OK.
    /// </summary>
    public partial class frmNetworkDataAnalysisOptions : Form
    {
        OptionsPropertyView m_pView = null;
        public bool m_bOK = false;

        public frmNetworkDataAnalysisOptions()
        {
            InitializeComponent();
        }

        public bool Init(AssetRegInfo pRegInfo)
        {
            if (pRegInfo == null)
                return false;
            m_pView = new OptionsPropertyView(pRegInfo, "NDAAddToSelection", "NDAMaxErrors");
            propertyGrid1.SelectedObject = m_pView;
            m_bOK = false;
            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            propertyGrid1.Refresh();
            m_pView.Apply();
            if (!AssetService.GetInstance().SaveAssetRegInfo())
                return;
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
