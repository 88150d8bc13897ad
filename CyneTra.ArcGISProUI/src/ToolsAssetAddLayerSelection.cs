/*
 * Map tool that adds to a layer selection from a dragged rectangle or a single click. On mouse-up,
 * the held Ctrl and Shift keys are folded into nCombineMethod. The click is then converted to map
 * coordinates on the QueuedTask, and the sketch is finished. OnSketchCompleteAsync passes the
 * rectangle to AssetModule.AddLayerSelection with true and that combine value, or the stored click
 * point when the rectangle is null or empty.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Internal.Framework;
using ArcGIS.Desktop.Mapping;
using System.Threading.Tasks;
using Unity;

namespace CyneTra.ArcGISProUI
{
    public class ToolsAssetAddLayerSelection: MapTool
    {
        public ToolsAssetAddLayerSelection()
        {
            IsSketchTool = true;
            SketchType = SketchGeometryType.Rectangle;
            SketchOutputMode = SketchOutputMode.Map;
            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        private ArcGIS.Core.Geometry.Geometry m_pCurrentPoint = null;
        /// <summary>
        /// Reset to -1 at the start of each mouse-up, so a value from an earlier click never
        /// carries over to the next selection.
        /// </summary>
        private int nCombineMethod = -1;

        protected override System.Threading.Tasks.Task OnToolActivateAsync(bool active)
        {
            return base.OnToolActivateAsync(active);
        }
        /// <summary>
        /// Static, so one value is shared by every instance of this tool; it is an empty string
        /// until something sets it.
        /// </summary>
        public static string Layer{ get; set; } = "";
        protected override void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null)
                return;

            nCombineMethod = -1;
            bool bCtrlDown = (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Control) == System.Windows.Input.ModifierKeys.Control;
            bool bShiftDown = (System.Windows.Input.Keyboard.Modifiers & System.Windows.Input.ModifierKeys.Shift) == System.Windows.Input.ModifierKeys.Shift;

            // Ctrl+Shift gives 3, Ctrl alone 2, Shift alone 1; with neither key held the value
            // stays -1.
            if (bCtrlDown && bShiftDown)
                nCombineMethod = 3;
            else if (bCtrlDown)
                nCombineMethod = 2;
            else if (bShiftDown)
                nCombineMethod = 1;

            ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                // Set before FinishSketchAsync runs, so it is ready when a click without a drag
                // completes as an empty sketch.
                m_pCurrentPoint = MapView.Active.ClientToMap(e.ClientPoint);

                // Finish Sketching
                FinishSketchAsync();
            });
        }

        protected override System.Threading.Tasks.Task<bool> OnSketchCompleteAsync(ArcGIS.Core.Geometry.Geometry geometry)
        {
            if (geometry == null || geometry.IsEmpty)
                CyneTra.AssetModule.AssetModule.AddLayerSelection(m_pCurrentPoint, true, nCombineMethod);
            else
                CyneTra.AssetModule.AssetModule.AddLayerSelection(geometry, true, nCombineMethod);

            return base.OnSketchCompleteAsync(geometry);
        }
    }
}
