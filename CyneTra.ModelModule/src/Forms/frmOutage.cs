using System;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Sets up and runs a pump outage study: which pumps stop (a saved selection, else all), which
    /// nodes are checked (a saved selection, else all) against the minimum pressure, when the
    /// outage starts and how long it lasts. The settings are the registry's own OutageInfo, which
    /// the run writes into the model input; Run solves the scenario and opens the outage summary.
    /// </summary>
    public partial class frmOutage : Form
    {
        private OutageInfo m_pOutageInfo;

        public frmOutage()
        {
            InitializeComponent();
        }

        public bool Init(OutageInfo pOutageInfo)
        {
            if (pOutageInfo == null) return false;
            if (ModelService.GetInstance().ModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Warning);
                return false;
            }
            m_pOutageInfo = pOutageInfo;
            propertyGrid.SelectedObject = m_pOutageInfo;
            return true;
        }

        private async void btnRun_Click(object sender, EventArgs e)
        {
            AssetService.GetInstance().IsDigitalTwinDirty = true;
            btnRun.Enabled = false;
            try
            {
                if (!await ModelModule.RunWaterModel(bRunOutage: true, rMinPressure: m_pOutageInfo.MinPressure)) return;
            }
            finally
            {
                btnRun.Enabled = true;
            }
            Logger.AddLog(LogArea.Hydraulic, LogAction.Run, "Outage", "", "Run Outage analysis.");

            var frm = new frmOutageSummary();
            if (frm.Init()) frm.ShowDialog(this);
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
