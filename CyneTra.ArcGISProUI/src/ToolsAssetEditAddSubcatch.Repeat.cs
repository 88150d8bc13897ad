/*
 * Lets the user sketch a polygon on the map, with snapping, and creates a subcatchment asset from
 * it. The overlay is added on the ArcGIS worker thread and awaited, so its handle is set before
 * CreateAsset runs with the raw sketch geometry and empty strings for the last two arguments. The
 * handle is then disposed to clear the overlay.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using System;
using System.Threading.Tasks;
using CyneTra.Core.Info;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.ModelModule;
using CyneTra.Core.Entity;

namespace CyneTra.ArcGISProUI
{
    internal class ToolsAssetEditAddSubcatch : MapTool
    {
        private MapPoint m_pCurrentPoint = null;
        public ToolsAssetEditAddSubcatch()
        {
            IsSketchTool = true;
            UseSnapping = true;
            // This is a polygon sketch in map coordinates, and the finished polygon is passed
            // unchanged to CreateAsset.
            SketchType = SketchGeometryType.Polygon;
            SketchOutputMode = SketchOutputMode.Map;
            Cursor = System.Windows.Input.Cursors.Cross;
        }
        protected override Task OnToolActivateAsync(bool active)
        {
            return base.OnToolActivateAsync(active);
        }
        protected override void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
            // Sketch completion is handled in OnSketchCompleteAsync, not here.
            if (MapView.Active == null)
            {
                return;
            }
        }
        protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            IDisposable pObj = null;
            await QueuedTask.Run(async () =>
            {
                CIMSymbolReference pSymRef = SymbolFactory.Instance.ConstructPointSymbol(
                    ColorFactory.Instance.RedRGB, 4,
                    SimpleMarkerStyle.Circle
                )?.MakeSymbolReference();
                pObj = await AddOverlayAsync(geometry, pSymRef);
            });

            await ModelModule.ModelModule.CreateAsset(AssetIDType.AT_Subcath, geometry, "", "");

            if (pObj != null)
                pObj.Dispose();
            return await base.OnSketchCompleteAsync(geometry);
        }
    }
}
