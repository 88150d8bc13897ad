/*
 * Rectangle-sketch map tool that sends the dragged rectangle to GISTools.ActivateAssets with true
 * as the second argument. A plain click sends the clicked point instead. When that call returns
 * true, the tool redraws the active map. OnToolMouseUp stores the click in map coordinates and
 * then finishes the sketch, which leads into OnSketchCompleteAsync.
 */
using System;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Core.Interface;
using CyneTra.Core.Info;
using CyneTra.Core.Exceptions;
using CyneTra.Core.Common;
using ArcGIS.Core.CIM;
using CyneTra.Application;
using CyneTra.AssetModule;
using static CyneTra.Application.ServiceModule;
using System.Windows.Input;
using System.Windows.Media;

namespace CyneTra.ArcGISProUI
{
    internal class ToolsAssetActivateAssets : MapTool
    {
        public ToolsAssetActivateAssets()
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

        /// <summary>
        /// Mouse-up location in map coordinates, used by OnSketchCompleteAsync when a plain click
        /// leaves the sketch null or empty.
        /// </summary>
        Geometry m_pCurrentPoint = null;

        protected override void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null) return;

            // ClientToMap runs on the main CIM thread through QueuedTask. The point is stored
            // before FinishSketchAsync so the completion handler can fall back to it.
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
        protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            bool bOK = false;
            if (geometry == null || geometry.IsEmpty)
                bOK = await GISTools.ActivateAssets(m_pCurrentPoint, true, false);
            else
                bOK = await GISTools.ActivateAssets(geometry, true, false);

            // Redraw only when the call succeeded and a map view is still active.
            if (bOK && MapView.Active != null)
            {
                await QueuedTask.Run(async () =>
                {
                    MapView.Active.Redraw(false);
                });
            }

            return await base.OnSketchCompleteAsync(geometry);

        }
    }
}
