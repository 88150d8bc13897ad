using System;
using System.Windows.Forms;
using CyneTra.Core.Info;
using Newtonsoft.Json;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Display settings of 2D results (flow direction, minimum velocity shown, mesh boundary and
    /// its colour, ...), kept on the registry's TwoDSetting. The grid works on a copy; OK stores
    /// it on the registry.
    /// </summary>
    public partial class frm2DOptions : Form
    {
        private AssetRegInfo m_pRegInfo;
        private TwoDSetting m_pEdit;
        public bool m_bOK = false;

        public frm2DOptions()
        {
            InitializeComponent();
        }

        public bool Init(AssetRegInfo pRegInfo)
        {
            if (pRegInfo == null) return false;
            m_pRegInfo = pRegInfo;
            m_bOK = false;
            m_pEdit = pRegInfo.TwoDSetting == null ? new TwoDSetting() : JsonConvert.DeserializeObject<TwoDSetting>(JsonConvert.SerializeObject(pRegInfo.TwoDSetting));
            propertyGrid.SelectedObject = m_pEdit;
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            m_pRegInfo.TwoDSetting = m_pEdit;
            m_bOK = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
