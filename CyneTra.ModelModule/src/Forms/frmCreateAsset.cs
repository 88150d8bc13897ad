using System;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Asks for the ID and description of a new (or cloned) pattern, curve, time series, street,
    /// transect, pollutant, land use, aquifer, snow pack, inlet, LID control or unit hydrograph. The ID is written to the caller's AssetInfo only after OK, and only
    /// when it is not empty, holds no blank and is not used yet by the same kind of data.
    /// </summary>
    internal partial class frmCreateAsset : Form
    {
        private AssetInfo m_pAssetInfo;
        public bool m_bOK = false;

        public frmCreateAsset()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The IDs are checked against the model of the project's network type. The callers pass
        /// the flag as true or false without a use that can be told from them; it is kept for them.
        /// </summary>
        public bool Init(AssetInfo pAssetInfo, bool bFlag)
        {
            if (pAssetInfo == null) return false;
            m_pAssetInfo = pAssetInfo;
            m_bOK = false;
            Text = "Create " + pAssetInfo.IDType;
            txtID.Text = pAssetInfo.AssetID ?? "";
            txtComment.Text = pAssetInfo.Comment ?? "";
            return true;
        }

        internal bool IDExists(string sID)
        {
            if (AssetService.GetInstance()?.AssetRegInfo?.IsWater() ?? true)
            {
                var pWater = ModelService.GetInstance().ModelInfo;
                var nType = m_pAssetInfo.IDType == AssetIDType.PumpCurve ? AssetIDType.Curve : m_pAssetInfo.IDType;
                return pWater != null && pWater.IDExists(nType, sID);
            }

            var pSWMM = ModelService.GetInstance().SWMMModelInfo;
            if (pSWMM == null) return false;
            switch (m_pAssetInfo.IDType)
            {
                case AssetIDType.Pattern: return pSWMM.Patterns != null && pSWMM.Patterns.Any(p => p.AssetId == sID);
                case AssetIDType.Curve: return pSWMM.Curves != null && pSWMM.Curves.Any(p => p.AssetId == sID);
                case AssetIDType.TimeSeries: return pSWMM.TimeSeries != null && pSWMM.TimeSeries.Any(p => p.AssetId == sID);
                case AssetIDType.Street: return pSWMM.Streets != null && pSWMM.Streets.Any(p => p.AssetId == sID);
                case AssetIDType.Transect:
                case AssetIDType.TransectSect: return pSWMM.Transects != null && pSWMM.Transects.Any(p => p.AssetId == sID);
                case AssetIDType.Pollutant: return pSWMM.Pollutants != null && pSWMM.Pollutants.Any(p => p.AssetId == sID);
                case AssetIDType.UnitHydrograph:
                case AssetIDType.UnitHydrographGroup: return pSWMM.UHGroups != null && pSWMM.UHGroups.Any(p => p.AssetId == sID);
                case AssetIDType.Landuse: return pSWMM.Landuses != null && pSWMM.Landuses.Any(p => p.AssetId == sID);
                case AssetIDType.Aquifer: return pSWMM.Aquifers != null && pSWMM.Aquifers.Any(p => p.AssetId == sID);
                case AssetIDType.SnowPack: return pSWMM.SnowPacks != null && pSWMM.SnowPacks.Any(p => p.AssetId == sID);
                case AssetIDType.Inlet: return pSWMM.Inlets != null && pSWMM.Inlets.Any(p => p.AssetId == sID);
                case AssetIDType.LIDControl: return pSWMM.LIDControls != null && pSWMM.LIDControls.Any(p => p.AssetId == sID);
            }
            return false;
        }

        private void btnOK_Click(object sender, EventArgs e)
        {
            string sID = txtID.Text.Trim();
            if (sID.Length == 0)
            {
                ServiceModule.ShowMsg("Please enter an ID.", MessageCategory.Warning);
                return;
            }
            // Model input files separate their fields by blanks, so an ID cannot hold one.
            if (sID.Any(char.IsWhiteSpace))
            {
                ServiceModule.ShowMsg("The ID cannot contain spaces.", MessageCategory.Warning);
                return;
            }
            if (IDExists(sID))
            {
                ServiceModule.ShowMsg($"The ID '{sID}' already exists.", MessageCategory.Warning);
                return;
            }

            m_pAssetInfo.AssetID = sID;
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
