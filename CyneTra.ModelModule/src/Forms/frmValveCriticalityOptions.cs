using System;
using System.ComponentModel;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using Newtonsoft.Json;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Options of the valve criticality study: the break consequence thresholds (minimum
    /// pressure, maximum velocity, minimum unit headloss, demand per capita, time, idle and
    /// disconnected checks) and, when a customer layer is chosen, how far from a pipe customers
    /// are searched, and when a lateral layer is chosen, how far a lateral may be from its valve.
    /// OK writes them back; Cancel leaves them as they were.
    /// </summary>
    public partial class frmValveCriticalityOptions : Form
    {
        private class Settings
        {
            [Category("Break Consequence"), DisplayName("Options"), TypeConverter(typeof(ExpandableObjectConverter))]
            public OptionBreakConsequence Option { get; set; }

            [Category("Customers"), DisplayName("Customer Search Distance"), Browsable(true)]
            public double CustomerSearchDistance { get; set; }

            [Category("Customers"), DisplayName("Lateral Distance to Valve")]
            public double LateralDistance { get; set; }
        }

        private OptionBreakConsequence m_pOption;
        private AssetRegInfo m_pRegInfo;
        private Settings m_pSettings;
        private bool m_bCustomer;
        private bool m_bLateral;
        public bool m_bOK = false;

        public frmValveCriticalityOptions()
        {
            InitializeComponent();
        }

        public Task<bool> Init(OptionBreakConsequence pOption, AssetRegInfo pRegInfo, string sCustomerLayer, string sLateralLayer)
        {
            if (pOption == null || pRegInfo == null) return Task.FromResult(false);
            m_pOption = pOption;
            m_pRegInfo = pRegInfo;
            m_bCustomer = !string.IsNullOrWhiteSpace(sCustomerLayer);
            m_bLateral = !string.IsNullOrWhiteSpace(sLateralLayer);
            m_pSettings = new Settings
            {
                Option = JsonConvert.DeserializeObject<OptionBreakConsequence>(JsonConvert.SerializeObject(pOption)),
                CustomerSearchDistance = pRegInfo.IsolationCustomerSearchDistance,
                LateralDistance = pRegInfo.EditValveLatDist,
            };
            // Distances that belong to a layer not chosen are not offered.
            propertyGrid.SelectedObject = m_bCustomer || m_bLateral ? m_pSettings : (object)m_pSettings.Option;
            propertyGrid.ExpandAllGridItems();
            return Task.FromResult(true);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (m_pSettings.CustomerSearchDistance < 0 || m_pSettings.LateralDistance < 0)
            {
                ServiceModule.ShowMsg("Distances cannot be negative.", MessageCategory.Warning);
                return;
            }
            JsonConvert.PopulateObject(JsonConvert.SerializeObject(m_pSettings.Option), m_pOption);
            if (m_bCustomer) m_pRegInfo.IsolationCustomerSearchDistance = m_pSettings.CustomerSearchDistance;
            if (m_bLateral) m_pRegInfo.EditValveLatDist = m_pSettings.LateralDistance;
            m_bOK = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
