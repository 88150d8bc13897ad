using System;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using Newtonsoft.Json;

namespace CyneTra.ModelModule.SWMM
{
    /// <summary>
    /// Tractive force design of sewer conduits: the design shear stress a conduit must reach to
    /// keep sediment moving (lb/ft2 in US units, Pa otherwise). OK saves the setting, gives every
    /// conduit that design stress and the maximum stress of the last run, tau = gamma * R * S from
    /// its maximum depth and slope, which the conduit's tractive stress summary then compares.
    /// </summary>
    public partial class frmTractiveForceDesign : Form
    {
        private TractiveForceDesignInfo m_pValue;
        private TractiveForceDesignInfo m_pEdit;
        public bool m_bOK = false;

        public frmTractiveForceDesign()
        {
            InitializeComponent();
        }

        public bool Init(TractiveForceDesignInfo pValue)
        {
            if (pValue == null) return false;
            if (ModelService.GetInstance().SWMMModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Warning);
                return false;
            }
            m_pValue = pValue;
            m_pEdit = JsonConvert.DeserializeObject<TractiveForceDesignInfo>(JsonConvert.SerializeObject(pValue));
            propertyGrid.SelectedObject = m_pEdit;
            return true;
        }

        /// <summary>
        /// Maximum tractive stress of a circular conduit from its maximum depth and slope; 0 for
        /// other shapes or without results.
        /// </summary>
        internal static double GetMaxStress(Conduit pConduit)
        {
            double rDiameter = pConduit.DepthMax;
            double rDepth = pConduit.GetSummaryValue(4);
            double rSlope = pConduit.GetSummaryValue(7);
            if (pConduit.ShapeType != CyneTra.Editor.SWMM.XsectType.CIRCULAR || rDiameter <= 1e-05 || rDepth <= 0 || rSlope <= 0) return 0;

            double rDD = Math.Min(rDepth / rDiameter, 1.0);
            double rTheta = 2 * Math.Acos(1 - 2 * rDD);
            double rArea = rDiameter * rDiameter / 8 * (rTheta - Math.Sin(rTheta));
            double rWetPerimeter = rTheta * (rDiameter / 2);
            // Unit weight of water: 62.4 lb/ft3 in US units, 9810 N/m3 in metric units.
            double rGamma = pConduit.FlowUnit < 3 ? 62.4 : 9810;
            return Math.Round(rGamma * (rArea / rWetPerimeter) * rSlope, 4);
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            if (m_pEdit.DefaultStress <= 0)
            {
                ServiceModule.ShowMsg("The design tractive stress must be above zero.", MessageCategory.Warning);
                return;
            }
            m_pValue.DefaultStress = m_pEdit.DefaultStress;
            if (!AssetService.GetInstance().SaveTractiveForceDesignInfoToDB(m_pValue))
            {
                ServiceModule.ShowMsg("Could not save the tractive force design settings.", MessageCategory.Error);
                return;
            }

            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo?.Conduits != null)
            {
                foreach (Conduit pConduit in pModelInfo.Conduits)
                {
                    pConduit.DStress = m_pValue.DefaultStress;
                    pConduit.MStress = GetMaxStress(pConduit);
                }
            }
            AssetService.GetInstance().IsDigitalTwinDirty = true;
            Logger.AddLog(LogArea.Model, LogAction.Edit, "Tractive Force Design", "", "Apply tractive force design.");
            m_bOK = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
