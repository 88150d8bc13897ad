/*
 * Map tool that finds one asset under a clicked point or dragged rectangle and deletes it. On
 * mouse up it stores the clicked map point and finishes the sketch. Sketch completion asks
 * AssetModule.SelectAsset for the asset, using the rectangle or, if that is null or empty, the
 * point. It then passes any result to GISTools.DeleteAsset.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Templates;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;

using CyneTra.Core.Info;
using CyneTra.AssetModule;

namespace CyneTra.ArcGISProUI
{
    class ToolsAssetEditRemoveAsset : MapTool
    {
        Geometry m_pCurrentPoint = null;

        public ToolsAssetEditRemoveAsset()
        {
            this.IsSketchTool = true;
            this.SketchType = SketchGeometryType.Rectangle;
            this.SketchOutputMode = ArcGIS.Desktop.Mapping.SketchOutputMode.Map;
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        protected override Task OnToolActivateAsync(bool active)
        {
            return base.OnToolActivateAsync(active);
        }

        protected override async void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null) return;

            // The task is not awaited. Storing the point before FinishSketchAsync lets
            // OnSketchCompleteAsync fall back to it.
            _ = QueuedTask.Run(() =>
            {
                m_pCurrentPoint = MapView.Active.ClientToMap(e.ClientPoint);
                FinishSketchAsync();
            });

        }

        protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            AssetInfo assetInfo;
            // SelectAsset is awaited, so the deletion below only starts once the lookup has
            // finished.
            if ((geometry == null) || geometry.IsEmpty)
                assetInfo = await AssetModule.AssetModule.SelectAsset(m_pCurrentPoint, false, true);
            else
                assetInfo = await AssetModule.AssetModule.SelectAsset(geometry, false, true);

            // If the lookup returns null, nothing is deleted and the sketch still completes
            // normally.
            if (assetInfo != null)
            {
                AssetModule.GISTools.DeleteAsset(assetInfo, true);
            }

            return await base.OnSketchCompleteAsync(geometry);
        }
    }
}
