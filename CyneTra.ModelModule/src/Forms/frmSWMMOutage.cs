using System;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Sets up and runs a sewer conduit outage: the conduit closed, when it closes and for how
    /// many hours. The settings are the registry's own SWMMOutageInfo; Run solves the scenario
    /// with the outage rules added to the model's controls.
    /// </summary>
    public partial class frmSWMMOutage : Form
    {
        private SWMMOutageInfo m_pOutageInfo;

        public frmSWMMOutage()
        {
            InitializeComponent();
        }

        public bool Init(SWMMOutageInfo pOutageInfo)
        {
            if (pOutageInfo == null) return false;
            if (ModelService.GetInstance().SWMMModelInfo == null)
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
            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            string sPipe = m_pOutageInfo.TargetPipe?.Trim() ?? "";
            if (sPipe.Length == 0 || pModelInfo?.Conduits == null || !pModelInfo.Conduits.Any(c => c.AssetId == sPipe))
            {
                ServiceModule.ShowMsg($"Could not find conduit '{sPipe}' in the model.", MessageCategory.Warning);
                return;
            }
            m_pOutageInfo.TargetPipe = sPipe;

            AssetService.GetInstance().IsDigitalTwinDirty = true;
            btnRun.Enabled = false;
            try
            {
                if (await ModelModule.RunSWMMModel(pOutageInfo: m_pOutageInfo))
                    Logger.AddLog(LogArea.Hydraulic, LogAction.Run, "Outage", sPipe, "Run sewer pipe outage.");
            }
            finally
            {
                btnRun.Enabled = true;
            }
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
