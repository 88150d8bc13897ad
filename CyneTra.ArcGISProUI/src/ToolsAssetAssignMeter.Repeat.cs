/*
 * Map tool that passes a dragged rectangle or a clicked point to AssetModule.SelectMeter. On mouse
 * up it stores the map point of the click and finishes the sketch. Sketch completion then uses the
 * rectangle, or that point if the sketch is null or empty. No modifier keys are read.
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
    class ToolsAssetAssignMeter : MapTool
    {
        Geometry m_pCurrentPoint = null;

        public ToolsAssetAssignMeter()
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

            // The point is converted and stored before FinishSketchAsync in the same queued task,
            // so the completion handler sees the current click.
            _ = QueuedTask.Run(() =>
            {
                m_pCurrentPoint = MapView.Active.ClientToMap(e.ClientPoint);
                FinishSketchAsync();
            });
        }

        protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            // The stored point is used only when the sketch is null or empty.
            if ((geometry == null) || geometry.IsEmpty)
                AssetModule.AssetModule.SelectMeter(m_pCurrentPoint);
            else
                AssetModule.AssetModule.SelectMeter( geometry);

            return await base.OnSketchCompleteAsync(geometry);
        }
    }
}
