/*
 * Moves a node by pressing on it and releasing at the target. Mouse down looks for a node at the
 * cursor and starts a line sketch if it finds one. Mouse up takes the target from the sketch's
 * last vertex, or from the release point when the sketch has fewer than two vertices, and passes
 * it to MoveNode. Either way, mouse up finishes the sketch. The chosen node is held in a field
 * between the two handlers and cleared after the move or on cancel.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.ArcGISNative;
using CyneTra.AssetModule;
using CyneTra.ModelModule;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using CyneTra.Core.Info;

namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// This tool provides the ability to move nodes.
    /// </summary>
    internal class ToolsAssetEditMoveNode : MapTool
    {
        /// <summary>
        /// Node chosen on mouse down. A non-null value means the next mouse up moves it.
        /// </summary>
        private AssetInfo? m_pSelectNodeInfo = null;
        public ToolsAssetEditMoveNode()
        {
            IsSketchTool = true;
            SketchType = SketchGeometryType.Line;
            SketchOutputMode = SketchOutputMode.Map;
            Cursor = System.Windows.Input.Cursors.Arrow;

            m_pSelectNodeInfo = null;
        }

        protected override Task OnToolActivateAsync(bool active)
        {
            CyneTra.Application.ServiceModule.ShowMsg("Please select a node to move.", Core.Common.MessageCategory.MessageBar);
            return base.OnToolActivateAsync(active);
        }

        protected override void OnToolMouseDown(MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null) return;

            QueuedTask.Run(async () =>
            {
                // Convert the screen coordinates where the user clicked to map coordinates.
                var pt = MapView.Active.ClientToMap(e.ClientPoint);

                // A node is looked up only when none is held, so a press while one is held does
                // nothing.
                if (m_pSelectNodeInfo == null)
                {
                    // Select a movable node
                    var pAssetInfo = await AssetModule.AssetModule.SelectAsset(AssetIDType.Node, pt, true, true);
                    // The sketch starts only when a node is found, so the drag can be traced;
                    // otherwise any sketch in progress is finished.
                    if (pAssetInfo != null)
                        this.StartSketchAsync();
                    else
                        this.FinishSketchAsync();
                    m_pSelectNodeInfo = pAssetInfo;
                }
            });
        }

        protected override void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null) return;

            QueuedTask.Run(async () =>
            {
                if (m_pSelectNodeInfo != null)
                {
                    MapPoint? pPt = null;

                    // Read the last point of the geometry if the user doesn't input and double click.
                    var pGeo = await GetCurrentSketchAsync();
                    if (pGeo != null && pGeo is Polyline)
                    {
                        Polyline pLine = (Polyline)pGeo;
                        // A line with one vertex holds only its start, so two or more vertices are
                        // needed to read a target. For example, with three vertices the one at
                        // index 2 is used.
                        if (pLine.PointCount > 1)
                        {
                            pPt = pLine.Points[pLine.PointCount - 1];
                        }
                    }

                    // With no usable sketch vertex, the release position becomes the target.
                    if (pPt == null) pPt = MapView.Active.ClientToMap(e.ClientPoint);

                    AssetModule.GISTools.MoveNode(m_pSelectNodeInfo, pPt);
                    // Clearing the field makes the next press select a node afresh.
                    m_pSelectNodeInfo = null;
                }

                // The sketch is finished on every release, moved or not; OnSketchCompleteAsync
                // only defers to the base class.
                this.FinishSketchAsync();
            });
        }

        protected override Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            return base.OnSketchCompleteAsync(geometry);
        }

        protected override Task<bool> OnSketchCanceledAsync()
        {
            // A cancelled sketch drops the held node, so nothing moves on the next release.
            m_pSelectNodeInfo = null;
            return base.OnSketchCanceledAsync();
        }
    }
}
