/*
 * Map tool that hands a dragged rectangle or a clicked point to AssetModule.AddSelection, together
 * with a combine mode taken from the Ctrl/Shift keys. The mouse-up handler sets the mode and
 * stores the clicked map point, then finishes the sketch, and sketch completion chooses between
 * the two geometries.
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
    class ToolsAssetAddSelection : MapTool
    {

        Geometry m_pCurrentPoint = null;

        /// <summary>
        /// -1 means no modifier, 1 means Shift, 2 means Ctrl and 3 means Ctrl+Shift. It is
        /// overwritten on every mouse up.
        /// </summary>
        int nCombineMethod = -1;

        public ToolsAssetAddSelection()
        {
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
            // Both keys held gives 3, not 1, because this combined test comes before the
            // Shift-only one.
            if (tctrl && tshift) nCombineMethod = 3;
            else if (tshift) nCombineMethod = 1;
            else if (tctrl) nCombineMethod = 2;

            // ClientToMap runs before FinishSketchAsync inside the same queued task, so
            // m_pCurrentPoint is set when OnSketchCompleteAsync needs it.
            _ = QueuedTask.Run(() =>
            {
                m_pCurrentPoint = MapView.Active.ClientToMap(e.ClientPoint);
                FinishSketchAsync();
            });
        }

        protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            // A null or empty sketch falls back to the clicked point. The true argument and the
            // current combine mode are passed either way.
            if ((geometry == null) || geometry.IsEmpty)
                AssetModule.AssetModule.AddSelection(m_pCurrentPoint, true, nCombineMethod);
            else
                AssetModule.AssetModule.AddSelection(geometry, true, nCombineMethod);

            return await base.OnSketchCompleteAsync(geometry);
        }
    }
}
