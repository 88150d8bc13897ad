/*
 * Map tool that adds to the mesh selection from a dragged rectangle or a single click. On
 * mouse-up, Ctrl and Shift are folded into nCombineMethod, the click is converted to map
 * coordinates on the QueuedTask, and the sketch is finished. OnSketchCompleteAsync hands the
 * rectangle to TwoDModelUtl.AddMeshSelection with true and that combine value, or the stored click
 * point when the rectangle is null or empty.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Internal.Framework;
using ArcGIS.Desktop.Mapping;
using CyneTra.ModelModule;
using System.Threading.Tasks;

namespace CyneTra.ArcGISProUI
{
    internal class ToolsAssetSelectMesh: MapTool
    {
        public ToolsAssetSelectMesh()
        {
            IsSketchTool = true;
            SketchType = SketchGeometryType.Rectangle;
            SketchOutputMode = SketchOutputMode.Map;
            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private ArcGIS.Core.Geometry.Geometry m_pCurrentPoint = null;
        /// <summary>
        /// Reset to -1 on each mouse-up, then set from the modifier keys held at that moment; it is
        /// read when the sketch completes.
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
            // Sampled at release on the UI thread, before the queued work, so the keys held when
            // the button comes up decide the mode.
            bool bCtrlDown = (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control;
            bool bShiftDown = (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) == System.Windows.Input.ModifierKeys.Shift;

            // 추가 / 삭제 / 만나는 도형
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
            // A click without a drag yields an empty rectangle, so the mouse-up point is passed
            // instead.
            if (geometry == null || geometry.IsEmpty)
                CyneTra.ModelModule.TwoDModelUtl.AddMeshSelection(m_pCurrentPoint, true, nCombineMethod); 
            else
                CyneTra.ModelModule.TwoDModelUtl.AddMeshSelection(geometry, true, nCombineMethod);


            return base.OnSketchCompleteAsync(geometry);
        }
    }
}
