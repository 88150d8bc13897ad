/*
 * Map tool that turns a dragged rectangle or a single click into a call to
 * AssetModule.AddLayerSelection, along with a combine mode read from the keyboard. OnToolMouseUp
 * records the Ctrl/Shift state, converts the mouse position to a map point and then calls
 * FinishSketchAsync, which ends the sketch and leads to OnSketchCompleteAsync.
 * OnSketchCompleteAsync passes the sketched rectangle, or the stored click point when the sketch
 * is null or empty.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;

using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.AssetModule;

namespace CyneTra.ArcGISProUI
{
    public class ToolsAssetAddLayerSelection : MapTool
    {
        /// <summary>
        /// Static, so one value is shared by every instance of this tool and can be read without an
        /// instance.
        /// </summary>
        public static string Layer { get; set; } = "";

        Geometry m_pCurrentPoint = null;

        /// <summary>
        /// Combine mode for the next selection: -1 with no modifier, 1 for Shift, 2 for Ctrl and 3
        /// for Ctrl+Shift. It is reset and set again on each mouse up, before the sketch is
        /// finished.
        /// </summary>
        int nCombineMethod = -1;

        public ToolsAssetAddLayerSelection()
        {
            // The rectangle sketch is produced in map coordinates, so the geometry reaching
            // OnSketchCompleteAsync is in the same space as the point from ClientToMap.
            this.IsSketchTool = true;
            this.SketchType = SketchGeometryType.Rectangle;
            this.SketchOutputMode = ArcGIS.Desktop.Mapping.SketchOutputMode.Map;
            this.Cursor = System.Windows.Input.Cursors.Arrow;
        }

        protected override Task OnToolActivateAsync(bool active)
        {
            return base.OnToolActivateAsync(active);
        }

        protected override async void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null) return;

            nCombineMethod = -1;
            bool tctrl = (Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control;   // CTRL key
            bool tshift = (Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift;    // SHIFT key
            // Ctrl+Shift is tested first, because with both keys held the Shift-only branch would
            // otherwise match and give 1.
            if (tctrl && tshift) nCombineMethod = 3;
            else if (tshift) nCombineMethod = 1;
            else if (tctrl) nCombineMethod = 2;

            // The task is discarded, so the handler returns without waiting. The point is stored
            // before FinishSketchAsync so the completion handler can fall back to it.
            _ = QueuedTask.Run(() =>
            {
                m_pCurrentPoint = MapView.Active.ClientToMap(e.ClientPoint);
                FinishSketchAsync();
            });
        }

        protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            // For example, if Shift is held and the sketch comes back empty, the clicked point is
            // passed with combine mode 1. A real rectangle is passed as it is.
            if ((geometry == null) || geometry.IsEmpty)
                AssetModule.AssetModule.AddLayerSelection(m_pCurrentPoint, true, nCombineMethod);
            else
                AssetModule.AssetModule.AddLayerSelection(geometry, true, nCombineMethod);

            return await base.OnSketchCompleteAsync(geometry);
        }
    }
}
