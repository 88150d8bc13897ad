#nullable disable
using CyneTra.Core.Info;
using System;
using System.Windows.Forms;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Pressure zone analysis options: which facilities bound a zone (reservoirs, tanks, closed pipes, pumps, check valves), the zone name prefix, labels and the search buffer. They are written to the analysis on OK.
    /// </summary>
    public partial class frmPressureZoneAnalysisOptions : Form
    {
        OptionsPropertyView m_pView = null;
        public bool m_bOK = false;

        public frmPressureZoneAnalysisOptions()
        {
            InitializeComponent();
        }

        public bool Init(PZAInfo pPZAInfo)
        {
            if (pPZAInfo == null)
                return false;
            m_pView = new OptionsPropertyView(pPZAInfo, "ZonePrefix", "Reservoirs", "Tanks", "ClosedPipes", "ClosedTCVOnly", "Pumps",
                "ClosedInitStatus", "CheckValve", "ShowHeadRange", "ShowConnected", "LabelZone", "LabelReservoir", "LabelTank",
                "BufferDistance", "TimeStep", "SaveDescription");
            propertyGrid1.SelectedObject = m_pView;
            m_bOK = false;
            return true;
        }

        private void okButton_Click(object sender, EventArgs e)
        {
            propertyGrid1.Refresh();
            m_pView.Apply();
            m_bOK = true;
            DialogResult = DialogResult.OK;
            Close();
        }
    }
}
