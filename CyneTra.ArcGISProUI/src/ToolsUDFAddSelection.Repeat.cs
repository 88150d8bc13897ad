/*
 * Rectangle-sketch map tool that adds UDF items to a selection through UDFUtl.AddUDFSelection. It
 * uses the dragged rectangle, or the clicked point when nothing was dragged. At mouse-up, the
 * Shift and Ctrl state becomes a combine code and the click is stored in map coordinates before
 * the sketch is forced to finish. Both values are then read by OnSketchCompleteAsync.
 */
using CyneTra.Core.Info;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.AssetModule;
using static CyneTra.Application.ServiceModule;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;

namespace CyneTra.ArcGISProUI
{
    internal class ToolsUDFAddSelection : MapTool
    {
        public ToolsUDFAddSelection()
        {
            IsSketchTool = true;
            SketchType = ArcGIS.Desktop.Mapping.SketchGeometryType.Rectangle;
            SketchOutputMode = SketchOutputMode.Map; 
            Cursor = Cursors.Arrow;
        }

        protected override Task OnToolActivateAsync(bool active)
        {
            return base.OnToolActivateAsync(active);
        }

        Geometry m_pCurrentPoint = null;

        /// <summary>
        /// Combine code from modifiers at mouse-up: -1 with no key, 1 for Shift, 2 for Ctrl, 3 for
        /// both. For example, holding Ctrl alone passes 2.
        /// </summary>
        private int nCombineMethod = -1;

        protected override void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null) return;

            //key down?
            nCombineMethod = -1;
            // Keyboard state is sampled at release, on the UI thread, before the queued task
            // starts.
            bool bShift = ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Shift) == ModifierKeys.Shift);
            bool bCtrl = ((System.Windows.Input.Keyboard.Modifiers & ModifierKeys.Control) == ModifierKeys.Control);
            if (bShift && bCtrl)
                nCombineMethod = 3;
            else if (bShift)
                nCombineMethod = 1;
            else if (bCtrl)
                nCombineMethod = 2;

            QueuedTask.Run(() =>
            {
                m_pCurrentPoint = MapView.Active.ClientToMap(e.ClientPoint);
                FinishSketchAsync();

            });
        }

        /// <summary>
        /// Called when the sketch finishes.
        /// </summary>
        /// <param name="geometry">The geometry created by the sketch.</param>
        /// <returns>A Task returning a Boolean indicating if the sketch complete event was successfully handled.</returns>
        protected override Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            // A null or empty sketch means a plain click, so the stored point replaces it.
            if (geometry == null || geometry.IsEmpty)
                UDFUtl.AddUDFSelection(m_pCurrentPoint,true , nCombineMethod);
            else
                UDFUtl.AddUDFSelection(geometry, true, nCombineMethod);

            return base.OnSketchCompleteAsync(geometry);

        }
    }
}
