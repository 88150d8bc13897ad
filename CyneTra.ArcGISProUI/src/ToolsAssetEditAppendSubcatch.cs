/*
 * Adds a subcatchment from a drawn polygon. When the sketch completes, the polygon goes to
 * GetAppendedPolygon. If that returns a geometry, the geometry is drawn as a temporary overlay and
 * CreateAsset stores it as a subcatchment asset. All of this runs inside one awaited queued task,
 * and the overlay is disposed once that task ends.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.ArcGISNative;
using CyneTra.AssetModule;
using CyneTra.ModelModule;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Framework;
using CyneTra.Core.Info;
using CyneTra.Core.Common;

namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// This tool provides the ability to append a subcatchment feature.
    /// </summary>
    internal class ToolsAssetEditAppendSubcatch : MapTool
    {
        private MapPoint? m_pCurrentPoint = null;

        public ToolsAssetEditAppendSubcatch()
        {
            // A polygon sketch in map coordinates is what lets OnSketchCompleteAsync cast the
            // finished geometry to Polygon.
            IsSketchTool = true;
            UseSnapping = true;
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
            // Mouse up only checks for an active view; all the work happens when the sketch
            // completes.
            if (MapView.Active == null) return;
        }

        protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            IDisposable pOverlay = null;
            await QueuedTask.Run(async () =>
            {
                var pNewGeo = (Geometry)await CyneTra.AssetModule.GISTools.GetAppendedPolygon((Polygon)geometry);
                // When GetAppendedPolygon returns null, both the overlay and the asset creation
                // are skipped.
                if (pNewGeo != null)
                {
                    var pSymRef = SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.RedRGB, 4, SimpleMarkerStyle.Circle).MakeSymbolReference();
                    // pOverlay is assigned inside the lambda so that code after the awaited task
                    // can reach it.
                    pOverlay = await AddOverlayAsync(pNewGeo, pSymRef, -1);
                    // The pipe tool fills the two string arguments with the end-node IDs; a
                    // subcatchment leaves them empty.
                    await CyneTra.ModelModule.ModelModule.CreateAsset(AssetIDType.Subcatchment, pNewGeo, "", "", false, -1);
                }
            });
            // The overlay is removed only after the queued work, including CreateAsset, has
            // finished. pOverlay stays null when no polygon was produced.
            if (pOverlay != null) pOverlay.Dispose();
            return await base.OnSketchCompleteAsync(geometry);
        }
    }
}
