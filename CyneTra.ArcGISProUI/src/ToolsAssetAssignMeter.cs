/*
 * Map tool that passes a dragged rectangle or a clicked point to AssetModule.SelectMeter. Mouse-up
 * stores the click in map coordinates on the QueuedTask and finishes the sketch.
 * OnSketchCompleteAsync then uses the rectangle, or the stored point when the rectangle is null or
 * empty.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Internal.Framework;
using ArcGIS.Desktop.Mapping;
using System.Threading.Tasks;

namespace CyneTra.ArcGISProUI
{
    internal class ToolsAssetAssignMeter : MapTool
    {
        public ToolsAssetAssignMeter()
        {
            IsSketchTool = true;
            SketchType = SketchGeometryType.Rectangle;
            SketchOutputMode = SketchOutputMode.Map;
            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Fallback location for clicks that complete as an empty sketch.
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
                // Written before FinishSketchAsync in the same queued call, so it is ready when
                // OnSketchCompleteAsync reads it.
                m_pCurrentPoint = MapView.Active.ClientToMap(e.ClientPoint);

                // Finish Sketching
                FinishSketchAsync();
            });
        }

        protected override System.Threading.Tasks.Task<bool> OnSketchCompleteAsync(ArcGIS.Core.Geometry.Geometry geometry)
        {
            if (geometry == null || geometry.IsEmpty)
                CyneTra.AssetModule.AssetModule.SelectMeter(m_pCurrentPoint);
            else
                CyneTra.AssetModule.AssetModule.SelectMeter(geometry);

            return base.OnSketchCompleteAsync(geometry);
        }
    }
}
