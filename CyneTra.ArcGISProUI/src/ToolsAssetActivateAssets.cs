/*
 * Map tool that hands a dragged rectangle or a single clicked point to GISTools.ActivateAssets,
 * passing true as the second argument. On mouse-up, the click is converted to map coordinates on
 * the QueuedTask and stored in m_pCurrentPoint. The sketch is then finished, which brings control
 * to OnSketchCompleteAsync. There the rectangle is used, or the stored point when the rectangle
 * came back null or empty. The active map view is redrawn only when the call reports success.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Internal.Framework;
using ArcGIS.Desktop.Mapping;
using CyneTra.AssetModule;
using System;
using System.Threading.Tasks;

namespace CyneTra.ArcGISProUI
{
    internal class ToolsAssetActivateAssets: MapTool
    {
        public ToolsAssetActivateAssets()
        {
            IsSketchTool = true;
            SketchType = SketchGeometryType.Rectangle;
            SketchOutputMode = SketchOutputMode.Map;
            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Map-space click location written on every mouse-up. It is read only as a fallback when
        /// the completed sketch is null or empty.
        /// </summary>
        private ArcGIS.Core.Geometry.Geometry m_pCurrentPoint = null;

        protected override System.Threading.Tasks.Task OnToolActivateAsync(bool active)
        {
            return base.OnToolActivateAsync(active);
        }

        protected override void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null)
                return;

            ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                // Assigned before FinishSketchAsync in the same queued call, so the point is in
                // place when OnSketchCompleteAsync reads it.
                m_pCurrentPoint = MapView.Active.ClientToMap(e.ClientPoint);

                // Finish Sketching
                FinishSketchAsync();
            });
        }

        protected override async System.Threading.Tasks.Task<bool> OnSketchCompleteAsync(ArcGIS.Core.Geometry.Geometry geometry)
        {
            bool bOK = false;

            if (geometry == null || geometry.IsEmpty)
                bOK = await GISTools.ActivateAssets(m_pCurrentPoint, true, false);
            else
                bOK = await GISTools.ActivateAssets(geometry, true, false);

            // On failure, or with no active map view, nothing is redrawn and the base result is
            // still returned.
            if (bOK)
            {
                if (ArcGIS.Desktop.Mapping.MapView.Active != null)
                {
                    await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
                    {
                        ArcGIS.Desktop.Mapping.MapView.Active.Redraw(false);
                    });
                }
            }

            return await base.OnSketchCompleteAsync(geometry);
        }
    }
}
