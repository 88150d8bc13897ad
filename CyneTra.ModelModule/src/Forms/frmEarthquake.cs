using System;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Sets up and runs an earthquake study: the epicentre, the magnitude, the rock and soil
    /// ratios and the fragility curves of pipes and tanks, edited in the registry's own
    /// EarthquakeInfo. Run writes the damage section and the fragility curves into the model
    /// input and solves the scenario.
    /// </summary>
    public partial class frmEarthquake : Form
    {
        private EarthquakeInfo m_pInfo;

        public frmEarthquake()
        {
            InitializeComponent();
        }

        public bool Init(EarthquakeInfo pInfo)
        {
            if (pInfo == null) return false;
            if (ModelService.GetInstance().ModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Warning);
                return false;
            }
            m_pInfo = pInfo;
            propertyGrid.SelectedObject = m_pInfo;
            return true;
        }

        private async void btnRun_Click(object sender, EventArgs e)
        {
            if (m_pInfo.Magnitude <= 0)
            {
                ServiceModule.ShowMsg("The magnitude must be above zero.", MessageCategory.Warning);
                return;
            }

            AssetService.GetInstance().IsDigitalTwinDirty = true;
            btnRun.Enabled = false;
            try
            {
                if (await ModelModule.RunWaterModel(bRunEarthquake: true))
                    Logger.AddLog(LogArea.Hydraulic, LogAction.Run, "Earthquake", "", "Run earthquake analysis.");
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
