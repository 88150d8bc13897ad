/*
 * InitAsync fills the raster list and the node-type checklist and reports whether the dialog
 * should be shown at all. btnOK_Click looks the chosen layer up again by name and runs
 * AssignElevations on the ArcGIS worker thread through QueuedTask.Run. AssignElevations writes
 * straight into the model object held by ModelService. A count of -1 from the worker means the
 * raster could not be read; any other count is logged and reported, the layer name is stored, and
 * the form closes with m_bOK set. InitAsync must succeed first, because it sets the registry
 * object the OK handler writes into.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Assigns node elevations from an elevation raster of the map. For a water model it sets the
    /// elevation of the chosen junctions, tanks and reservoirs; for a sewer model it sets the rim
    /// of junctions and storage units (the maximum depth above their invert). Nodes that already
    /// have a value keep it unless Overwrite is checked. The raster chosen is kept in the
    /// registry's ElevationLayer.
    /// </summary>
    public partial class frmElevationManager : Form
    {
        /// <summary>
        /// Set by InitAsync; btnOK_Click stores the chosen layer name back into it.
        /// </summary>
        private AssetRegInfo m_pRegInfo;
        /// <summary>
        /// Chooses the water or sewer branch in both InitAsync and AssignElevations.
        /// </summary>
        private bool m_bWater = true;
        /// <summary>
        /// Read by the caller after the form closes; it is set only after an assignment has run.
        /// </summary>
        public bool m_bOK = false;

        public frmElevationManager()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Completes synchronously. False means a warning has already been shown and the form
        /// should not be opened.
        /// </summary>
        public Task<bool> InitAsync(AssetRegInfo pRegInfo)
        {
            if (pRegInfo == null) return Task.FromResult(false);
            m_pRegInfo = pRegInfo;
            m_bWater = pRegInfo.IsWater();
            // The cast to object lets one conditional pick between the two model types, since only
            // null is tested.
            if ((m_bWater ? (object)ModelService.GetInstance().ModelInfo : ModelService.GetInstance().SWMMModelInfo) == null)
            {
                ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Warning);
                return Task.FromResult(false);
            }

            cmbElevationData.Items.Clear();
            var pMap = MapView.Active?.Map;
            if (pMap != null)
                foreach (var pLayer in pMap.GetLayersAsFlattenedList().OfType<RasterLayer>()) cmbElevationData.Items.Add(pLayer.Name);
            if (cmbElevationData.Items.Count < 1)
            {
                ServiceModule.ShowMsg("The map has no elevation raster layer.", MessageCategory.Warning);
                return Task.FromResult(false);
            }
            // Preselects the layer used last time. When that name is missing or null, the first
            // raster is chosen.
            int nIndex = cmbElevationData.Items.IndexOf(pRegInfo.ElevationLayer ?? "");
            cmbElevationData.SelectedIndex = nIndex >= 0 ? nIndex : 0;

            lstNodeTypes.Items.Clear();
            // These strings must match those that IsChecked compares in AssignElevations.
            if (m_bWater) lstNodeTypes.Items.AddRange(new object[] { "Junctions", "Tanks", "Reservoirs" });
            else lstNodeTypes.Items.AddRange(new object[] { "Junctions", "Storage Units" });
            for (int i = 0; i < lstNodeTypes.Items.Count; i++) lstNodeTypes.SetItemChecked(i, true);
            return Task.FromResult(true);
        }

        /// <summary>
        /// Matches by display text, so renaming an item in InitAsync silently disables that node
        /// type.
        /// </summary>
        private bool IsChecked(string sType) => lstNodeTypes.CheckedItems.Cast<object>().Any(o => (string)o == sType);

        /// <summary>Sets the elevations from the raster; returns how many nodes changed.</summary>
        private int AssignElevations(Raster pRaster)
        {
            // Read once and passed to every sample rather than per node.
            double rWidth = pRaster.GetWidth(), rHeight = pRaster.GetHeight();
            bool bOverwrite = chkOverwrite.Checked;
            int nCount = 0;
            // A NaN result becomes null, so the node is left unchanged and uncounted. Otherwise
            // the value is rounded to two decimals, e.g. 12.3456 becomes 12.35.
            double? Sample(double rX, double rY)
            {
                double rZ = AssetModule.GISTools.GetPointElevation(pRaster, MapPointBuilderEx.CreateMapPoint(rX, rY), rWidth, rHeight, double.NaN);
                return double.IsNaN(rZ) ? (double?)null : Math.Round(rZ, 2);
            }

            if (m_bWater)
            {
                var pModel = ModelService.GetInstance().ModelInfo;
                // Exactly 0 counts as unset, so without Overwrite a node truly at zero is also
                // resampled. A null list is treated as empty.
                if (IsChecked("Junctions"))
                    foreach (var p in pModel.Junctions ?? new())
                        if ((bOverwrite || p.Elevation == 0) && Sample(p.X, p.Y) is double z) { p.Elevation = (float)z; nCount++; }
                if (IsChecked("Tanks"))
                    foreach (var p in pModel.Tanks ?? new())
                        if ((bOverwrite || p.Elevation == 0) && Sample(p.X, p.Y) is double z) { p.Elevation = (float)z; nCount++; }
                if (IsChecked("Reservoirs"))
                    foreach (var p in pModel.Reservoirs ?? new())
                        if ((bOverwrite || p.Elevation == 0) && Sample(p.X, p.Y) is double z) { p.Elevation = (float)z; nCount++; }
            }
            else
            {
                // The rim is the invert plus the maximum depth, so the depth is what changes.
                var pModel = ModelService.GetInstance().SWMMModelInfo;
                // The depth is the sample minus the invert. For example, invert 10.2 and sample
                // 13.456 give 13.46 - 10.2 = 3.26. A sample at or below the invert leaves the node
                // unchanged, so the depth never becomes zero or negative.
                if (IsChecked("Junctions"))
                    foreach (var p in pModel.Junctions ?? new())
                        if ((bOverwrite || p.DepthMax == 0) && Sample(p.X, p.Y) is double z && z > p.Elevation) { p.DepthMax = Math.Round(z - p.Elevation, 2); nCount++; }
                if (IsChecked("Storage Units"))
                    foreach (var p in pModel.Storages ?? new())
                        if ((bOverwrite || p.DepthMax == 0) && Sample(p.X, p.Y) is double z && z > p.Elevation) { p.DepthMax = Math.Round(z - p.Elevation, 2); nCount++; }
            }
            // Counts only the nodes actually written.
            return nCount;
        }

        private async void btnOK_Click(object sender, EventArgs e)
        {
            string sLayer = cmbElevationData.Text;
            // Resolved at click time, because the map may have changed since InitAsync.
            var pRasterLayer = MapView.Active?.Map?.FindLayers(sLayer, true).OfType<RasterLayer>().FirstOrDefault();
            if (pRasterLayer == null)
            {
                ServiceModule.ShowMsg($"Could not find raster layer '{sLayer}'.", MessageCategory.Warning);
                return;
            }

            // Disabled while the worker runs so a second click cannot start a second pass; finally
            // re-enables it even if the worker throws.
            btnOK.Enabled = false;
            int nCount = 0;
            try
            {
                nCount = await QueuedTask.Run(() =>
                {
                    var pRaster = pRasterLayer.GetRaster();
                    // -1 keeps "raster unavailable" apart from "no node changed".
                    return pRaster == null ? -1 : AssignElevations(pRaster);
                });
            }
            finally
            {
                btnOK.Enabled = true;
            }
            if (nCount < 0)
            {
                ServiceModule.ShowMsg($"Could not read raster layer '{sLayer}'.", MessageCategory.Warning);
                return;
            }

            // Stored even when nothing changed, so the next InitAsync preselects this layer.
            m_pRegInfo.ElevationLayer = sLayer;
            // Marked dirty only if at least one node changed.
            if (nCount > 0) AssetService.GetInstance().IsDigitalTwinDirty = true;
            Logger.AddLog(LogArea.Model, LogAction.Edit, "Elevation", "", $"Assign elevations of {nCount} nodes.");
            ServiceModule.ShowMsg($"Elevations of {nCount} nodes were assigned.", MessageCategory.Info);
            m_bOK = true;
            Close();
        }

        private void btnCancel_Click(object sender, EventArgs e)
        {
            Close();
        }
    }
}
