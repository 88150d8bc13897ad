/*
 * Map tool that passes a dragged rectangle or a clicked point to GISTools.ActivateAssets with
 * false as the second argument. Mouse-up maps the click on the QueuedTask, stores it, and finishes
 * the sketch. OnSketchCompleteAsync uses the stored point when the sketch is null or empty, and
 * redraws the active map view only when the call returns true.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Internal.Framework;
using ArcGIS.Desktop.Mapping;
using CyneTra.AssetModule;
using CyneTra.Application;
using System;
using System.Threading.Tasks;

namespace CyneTra.ArcGISProUI
{
    internal class ToolsAssetDeactivateAssets: MapTool
    {
        public ToolsAssetDeactivateAssets() {
            IsSketchTool = true;
            SketchType = SketchGeometryType.Rectangle;
            SketchOutputMode = SketchOutputMode.Map;
            Cursor = System.Windows.Input.Cursors.Arrow;
        }

        /// <summary>
        /// Map-space click location from the last mouse-up, used only when the completed sketch is
        /// null or empty.
        /// </summary>
        private ArcGIS.Core.Geometry.Geometry m_pCurrentPoint = null;
        
        protected override System.Threading.Tasks.Task OnToolActivateAsync(bool active) {

            return base.OnToolActivateAsync(active);
        }

        protected override void OnToolMouseUp(MapViewMouseButtonEventArgs e) {
            if (MapView.Active == null) return;

            ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() => {
                m_pCurrentPoint = MapView.Active.ClientToMap(e.ClientPoint);
                
                FinishSketchAsync(); // Finish Sketching
            });
        }

        protected override async System.Threading.Tasks.Task<bool> OnSketchCompleteAsync(ArcGIS.Core.Geometry.Geometry geometry) {
            bool bOK = false;

            if (geometry == null || geometry.IsEmpty)
                bOK = await GISTools.ActivateAssets(m_pCurrentPoint, false, false);
            else
                bOK = await GISTools.ActivateAssets(geometry , false, false);

            // Both conditions are checked before anything is queued: there is no redraw on failure
            // and none without an active map view.
            if(bOK && ArcGIS.Desktop.Mapping.MapView.Active != null)
                await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () => {
                    ArcGIS.Desktop.Mapping.MapView.Active.Redraw(false);
                });
            
            return await base.OnSketchCompleteAsync(geometry);
        }
    }
}
