/*
 * Map tool that passes a dragged rectangle or a clicked point to AssetModule.AddSelection, with
 * false as the second argument and -1 as the combine value. Mouse-up is marked handled, and the
 * click is stored in map coordinates on the QueuedTask. The sketch is then finished, and the
 * stored point is used when the rectangle is null or empty.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Internal.Framework;
using ArcGIS.Desktop.Mapping;
using System.Threading.Tasks;

namespace CyneTra.ArcGISProUI
{
    internal class ToolsAssetRemoveSelection : MapTool
    {
        public ToolsAssetRemoveSelection()
        {
            IsSketchTool = true;
            SketchType = SketchGeometryType.Rectangle;
            SketchOutputMode = SketchOutputMode.Map;
            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private ArcGIS.Core.Geometry.Geometry m_pCurrentPoint = null;

        protected override System.Threading.Tasks.Task OnToolActivateAsync(bool active)
        {
            return base.OnToolActivateAsync(active);
        }

        protected override void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null)
                return;

            e.Handled = true;
            ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                m_pCurrentPoint = MapView.Active.ClientToMap(e.ClientPoint);

                // Finish Sketching
                FinishSketchAsync();
            });
        }

        protected override System.Threading.Tasks.Task<bool> OnSketchCompleteAsync(ArcGIS.Core.Geometry.Geometry geometry)
        {
            // Modifier keys are never read in this tool, so the combine value is always -1
            // whatever keys are held.
            if (geometry == null || geometry.IsEmpty)
                CyneTra.AssetModule.AssetModule.AddSelection(m_pCurrentPoint, false, -1);
            else
                CyneTra.AssetModule.AssetModule.AddSelection(geometry, false, -1);

            return base.OnSketchCompleteAsync(geometry);
        }
    }
}
