/*
 * Map tool that adds to the asset selection from a dragged rectangle or a single click. Mouse-up
 * reads Ctrl and Shift into nCombineMethod and stores the click in map coordinates on the
 * QueuedTask. It then finishes the sketch. OnSketchCompleteAsync hands the rectangle to
 * AssetModule.AddSelection with true and the combine value, falling back to the stored point when
 * the rectangle is null or empty.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Internal.Framework;
using ArcGIS.Desktop.Mapping;
using Unity;

namespace CyneTra.ArcGISProUI
{
    internal class ToolsAssetAddSelection: MapTool
    {
        public ToolsAssetAddSelection() 
        {
            IsSketchTool = true;
            SketchType = SketchGeometryType.Rectangle;
            SketchOutputMode = SketchOutputMode.Map;
            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private ArcGIS.Core.Geometry.Geometry m_pCurrentPoint = null;
        /// <summary>
        /// Holds the value chosen at the last mouse-up; -1 means neither modifier key was held.
        /// </summary>
        private int nCombineMethod = -1;

        protected override System.Threading.Tasks.Task OnToolActivateAsync(bool active)
        {
            return base.OnToolActivateAsync(active);
        }

        protected override void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null)
                return;

            nCombineMethod = -1;
            // Modifiers are sampled at mouse-up on the UI thread, before the queued work starts,
            // so the keys held at release decide the mode.
            bool bCtrlDown = (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control;
            bool bShiftDown = (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) == System.Windows.Input.ModifierKeys.Shift;

            // Ctrl+Shift yields 3, Ctrl alone 2, Shift alone 1, otherwise -1 remains.
            if (bCtrlDown && bShiftDown)
                nCombineMethod = 3;
            else if (bCtrlDown)
                nCombineMethod = 2;
            else if (bShiftDown)
                nCombineMethod = 1;

            ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                m_pCurrentPoint = MapView.Active.ClientToMap(e.ClientPoint);

                // Finish Sketching
                FinishSketchAsync();
            });
        }

        protected override System.Threading.Tasks.Task<bool> OnSketchCompleteAsync(ArcGIS.Core.Geometry.Geometry geometry)
        {
            // A plain click produces an empty rectangle, so the point captured on mouse-up is used
            // instead.
            if (geometry == null || geometry.IsEmpty)
                CyneTra.AssetModule.AssetModule.AddSelection(m_pCurrentPoint,true, nCombineMethod);
            else
                CyneTra.AssetModule.AssetModule.AddSelection(geometry, true, nCombineMethod);

            return base.OnSketchCompleteAsync(geometry);
        }
    }
}
