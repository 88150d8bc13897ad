#nullable disable
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using System.Threading.Tasks;

namespace CyneTra.AssetModule.Utl
{
    /// <summary>
    /// Exports analysis results (one row per asset) into the attribute fields of a GIS layer.
    /// It is the asset layer export with the layer and its ID field taken from the saved
    /// export settings (Table, IDField), so the field mapping is kept with the analysis.
    /// </summary>
    public partial class frmExportToGIS : frmExportToAssetLayer
    {
        public frmExportToGIS()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false when the settings name no layer of the active map.
        /// </summary>
        public async Task<bool> Init(object pDataList, string sIDField, GISExportSettings pSettings)
        {
            if (pSettings == null || string.IsNullOrEmpty(pSettings.Table))
                return false;
            FeatureLayer pLayer = LayerWrapper.FindLayer(pSettings.Table);
            if (pLayer == null)
            {
                ServiceModule.ShowMsg("Layer " + pSettings.Table + " is not in the active map.", MessageCategory.Warning);
                return false;
            }
            return await Init(pDataList, sIDField, pLayer, pSettings.IDField, pSettings);
        }
    }
}
