/*
 * Lets the user sketch a polygon that GISTools.GetAppendedPolygon turns into a new subcatchment
 * geometry, then creates a subcatchment asset from that result. The geometry lookup and
 * CreateAsset both run inside one awaited QueuedTask, so the overlay handle is known before it is
 * disposed afterwards. When GetAppendedPolygon returns null, no overlay is drawn and no asset is
 * created, but the base sketch handler still runs.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.AssetModule;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.ModelModule;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ArcGIS.Desktop.Core;
using Polygon = ArcGIS.Core.Geometry.Polygon;
using CyneTra.Core.Entity;

namespace CyneTra.ArcGISProUI
{
    internal class ToolsAssetEditAppendSubcatch : MapTool
    {
        private MapPoint m_pCurrentPoint = null;
        public ToolsAssetEditAppendSubcatch()
        {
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
                // The cast relies on SketchType being Polygon. The derived geometry, not the raw
                // sketch, becomes the asset shape.
                Geometry pNewGeo = await GISTools.GetAppendedPolygon((Polygon)geometry);
                if (pNewGeo != null)
                {
                    CIMSymbolReference pSymRef = SymbolFactory.Instance.ConstructPointSymbol(
                        ColorFactory.Instance.RedRGB, 4,
                        SimpleMarkerStyle.Circle
                    )?.MakeSymbolReference();
                    pObj = await AddOverlayAsync(pNewGeo, pSymRef);

                    // CreateAsset is awaited inside the queued task, so the overlay stays visible
                    // until the asset exists.
                    await ModelModule.ModelModule.CreateAsset(AssetIDType.AT_Subcath, pNewGeo, "", "");
                }
            });
            if (pObj != null)
                pObj.Dispose();
            return await base.OnSketchCompleteAsync(geometry);
        }
    }

}
