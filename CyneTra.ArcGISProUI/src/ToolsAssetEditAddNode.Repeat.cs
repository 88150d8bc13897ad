/*
 * Lets the user click a snapped point on the map and creates a node asset there through
 * ModelModule.CreateAsset. On sketch completion the point is stored, a red circle overlay is
 * queued on the ArcGIS worker thread, the asset is created, and any overlay handle held at that
 * moment is disposed before the base handler runs.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Info;
using CyneTra.Core.Workspace;
using CyneTra.ModelModule;
using System;
using System.Threading.Tasks;
using CyneTra.Core;
using CyneTra.Core.Entity;
using CyneTra.Application;
using CyneTra.AssetModule;

namespace CyneTra.ArcGISProUI
{
    internal class ToolsAssetEditAddNode : MapTool
    {
        private MapPoint m_pCurrentPoint = null;
        public ToolsAssetEditAddNode()
        {
            IsSketchTool = true;
            UseSnapping = true;
            // The point sketch with map output means OnSketchCompleteAsync receives a MapPoint in
            // map coordinates, which the cast below depends on.
            SketchType = SketchGeometryType.Point;
            SketchOutputMode = SketchOutputMode.Map;
            Cursor = System.Windows.Input.Cursors.Cross;
        }
        protected override Task OnToolActivateAsync(bool active)
        {
            return base.OnToolActivateAsync(active);
        }
        protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            m_pCurrentPoint = (MapPoint)geometry;
            IDisposable pObj = null;
            QueuedTask.Run(async () =>
            {
                CIMSymbolReference pSymRef = SymbolFactory.Instance.ConstructPointSymbol(
                    ColorFactory.Instance.RedRGB, 4,
                    SimpleMarkerStyle.Circle
                )?.MakeSymbolReference();
                pObj = await AddOverlayAsync(geometry, pSymRef);
            });

            await ModelModule.ModelModule.CreateAsset(AssetIDType.AT_Node, m_pCurrentPoint, "", "");

            // Disposing the overlay handle removes the temporary marker from the map view.
            if (pObj != null)
                pObj.Dispose();
            return await base.OnSketchCompleteAsync(geometry);
        }

    }
}
