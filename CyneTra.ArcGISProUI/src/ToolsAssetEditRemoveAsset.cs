/*
 * Deletes the asset found at a click with a point sketch. Mouse up stores the clicked map point
 * and finishes the sketch. On completion the sketch geometry is used to search for an asset, or
 * the stored point when that geometry is null or empty. Any asset found is passed to DeleteAsset.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.ArcGISNative;
using CyneTra.AssetModule;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CyneTra.Core.Info;

namespace CyneTra.ArcGISProUI
{
    /*
     * This tool provides the ability to remove asset.
     */
    internal class ToolsAssetEditRemoveAsset : MapTool
    {
        /// <summary>
        /// Last clicked map position; the search uses it when the completed sketch holds no
        /// geometry.
        /// </summary>
        private Geometry? m_pCurrentPoint = null;

        public ToolsAssetEditRemoveAsset()
        {
            IsSketchTool = true;
            SketchType = SketchGeometryType.Point;
            SketchOutputMode = SketchOutputMode.Map;
            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        protected override Task OnToolActivateAsync(bool active)
        {
            return base.OnToolActivateAsync(active);
        }

        protected override void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null) return;

            // Capture mouse clicks and display results in the edit box. 
            QueuedTask.Run(() =>
            {
                // Convert the screen coordinates where the user clicked to map coordinates. 
                m_pCurrentPoint = MapView.Active.ClientToMap(e.ClientPoint);

                this.FinishSketchAsync();
            });
        }

        protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            AssetInfo? pAssetInfo = null;
            // A null or empty sketch gives no location to search, so the click point saved by
            // OnToolMouseUp is used instead.
            if (geometry == null || geometry.IsEmpty)
                pAssetInfo = await CyneTra.AssetModule.AssetModule.SelectAsset(m_pCurrentPoint, false, true);
            else
                pAssetInfo = await CyneTra.AssetModule.AssetModule.SelectAsset(geometry, false, true);

            // When no asset is found at the location, nothing is deleted.
            if (pAssetInfo != null)
            {
                CyneTra.AssetModule.GISTools.DeleteAsset(pAssetInfo, true);
            }

            return await base.OnSketchCompleteAsync(geometry);
        }
    }
}
