/*
 * Map tool that passes a dragged rectangle or clicked point to AssetModule.AddSelection with false
 * and combine mode -1. This is the value the add-selection tools use when no modifier key is held.
 * Mouse up stores the map point and finishes the sketch, and completion picks the rectangle or, if
 * it is null or empty, the point.
 */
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
    class ToolsAssetRemoveSelection : MapTool
    {

        Geometry m_pCurrentPoint = null;


        public ToolsAssetRemoveSelection()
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

            // The event is marked handled before the map work starts.
            e.Handled = true;
            // Unlike the other tools, this handler awaits the queued task, so it resumes only
            // after the point is stored and FinishSketchAsync has been called.
            await QueuedTask.Run(() =>
            {
                m_pCurrentPoint = MapView.Active.ClientToMap(e.ClientPoint);
                FinishSketchAsync();
            });
        }

        protected override Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            // The keyboard is never read here, so the combine mode is always -1 whatever keys are
            // held.
            if ((geometry == null) || geometry.IsEmpty)
                AssetModule.AssetModule.AddSelection(m_pCurrentPoint, false, -1);
            else
                AssetModule.AssetModule.AddSelection(geometry, false, -1);

            return base.OnSketchCompleteAsync(geometry);
        }
    }
}
