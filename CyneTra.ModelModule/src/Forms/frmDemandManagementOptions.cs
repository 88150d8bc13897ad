using System;
using System.ComponentModel;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.ModelModule.DemandManagement
{
    /// <summary>
    /// Options of the demand allocation that its wizard pages do not show: the factor that turns
    /// the meter or parcel demand field into the model's demand unit, the distance within which a
    /// meter is matched to a junction or pipe, and what a meter connects to. OK writes them into
    /// the demand management settings.
    /// </summary>
    public partial class frmDemandManagementOptions : Form
    {
        private class Settings
        {
            [DisplayName("Unit Conversion Factor"), Description("Multiplies the demand read from the layer to give the model's demand unit.")]
            public double UnitConversionFactor { get; set; }

            [DisplayName("Search Distance"), Description("Largest distance from a meter to the junction or pipe it is allocated to.")]
            public double SearchDistance { get; set; }

            [DisplayName("Meter Connects To")]
            public MeterConnectOption MeterConnectOption { get; set; }
        }

        private DemandManagementInfo m_pInfo;
        private Settings m_pSettings;
        public bool m_bOK = false;

        public frmDemandManagementOptions()
        {
            InitializeComponent();
        }

        public bool Init(DemandManagementInfo pInfo)
        {
            if (pInfo == null) return false;
            m_pInfo = pInfo;
            m_pSettings = new Settings
            {
                UnitConversionFactor = pInfo.UnitConversionFactor,
                SearchDistance = pInfo.SearchDistance,
                MeterConnectOption = pInfo.MeterConnectOption,
            };
            propertyGrid.SelectedObject = m_pSettings;
            return true;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (m_pSettings.UnitConversionFactor <= 0 || m_pSettings.SearchDistance < 0)
            {
                ServiceModule.ShowMsg("The conversion factor must be above zero and the search distance not negative.", MessageCategory.Warning);
                return;
            }
            m_pInfo.UnitConversionFactor = m_pSettings.UnitConversionFactor;
            m_pInfo.SearchDistance = m_pSettings.SearchDistance;
            m_pInfo.MeterConnectOption = m_pSettings.MeterConnectOption;
            m_bOK = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
