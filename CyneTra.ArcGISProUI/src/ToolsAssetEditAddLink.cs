/*
 * Map sketch tool that draws a pipe link between two network nodes. While no start node is set, a
 * click selects the upstream node; later clicks add bends and record the sketch so far; a
 * double-click selects the downstream node. The double-click lookup runs as a stored task that
 * OnSketchCompleteAsync awaits, so the end node is known before completion decides whether to
 * create anything. On completion with both nodes set, the line's end points are snapped to the two
 * node geometries and a pipe asset is created between their ids. The node and geometry state is
 * reset on deactivation, cancellation and after creation.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Info;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.ModelModule;
using ArcGIS.Desktop.Framework;
using CyneTra.Core.Common;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using ArcGIS.Core.CIM;
using Polyline = ArcGIS.Core.Geometry.Polyline;
using ArcGIS.Desktop.Editing;
using CyneTra.Core;

namespace CyneTra.ArcGISProUI
{
    internal class ToolsAssetEditAddLink : MapTool
    {
        private AssetInfo m_pFromNodeInfo = null;
        private AssetInfo m_pToNodeInfo = null;
        /// <summary>
        /// Sketch captured at the last bend click, used to restore the line when a double-click
        /// misses a valid end node.
        /// </summary>
        private Geometry m_pLastGeo = null;
        /// <summary>
        /// Starts as a completed task, so completing a sketch without a double-click does not wait.
        /// </summary>
        private Task m_pDoubleClickTask = Task.CompletedTask;

        public ToolsAssetEditAddLink()
        {
            IsSketchTool = true;
            SketchType = SketchGeometryType.Line;
            UseSnapping = true;
            SketchOutputMode = SketchOutputMode.Map;
            Cursor = System.Windows.Input.Cursors.Cross;
            m_pFromNodeInfo = null;
            m_pToNodeInfo = null;
            m_pLastGeo = null;
        }

        protected override Task OnToolActivateAsync(bool active)
        {
            ServiceModule.ShowMsg("Please select an upstream node with a single click, add intermediate bends with one click each, and finish by selecting the downstream node with a double-click.");
            return base.OnToolActivateAsync(active);
        }

        protected override Task OnToolDeactivateAsync(bool active)
        {
            m_pFromNodeInfo = null;
            m_pToNodeInfo = null;
            m_pLastGeo = null;
            return base.OnToolDeactivateAsync(active);
        }

        protected override void OnToolDoubleClick(MapViewMouseButtonEventArgs e)
        {
            // A double-click is ignored until a start node has been chosen.
            if (m_pFromNodeInfo == null)
                return;
            if (MapView.Active == null)
                return;
            m_pDoubleClickTask = QueuedTask.Run(async () =>
            {
                MapPoint pt = null;
                // Takes the most recent snapping result, and only when it hit a feature (ObjectID
                // >= 0); otherwise the mouse position is converted to map coordinates.
                if (this.SnappingResults != null && this.SnappingResults.Count > 0)
                {
                    var snapResultPoint = this.SnappingResults[this.SnappingResults.Count - 1];
                    if (snapResultPoint != null && snapResultPoint.SnapLocation != null && snapResultPoint.ObjectID >= 0)
                    {
                        pt = snapResultPoint.SnapLocation;
                    }
                }
                if (pt == null)
                {
                    pt = MapView.Active.ClientToMap(e.ClientPoint);
                }

                AssetInfo pAssetInfo = await AssetModule.AssetModule.SelectAsset(AssetIDType.Node, pt, false, true, true);
                // With no node, an empty id or the start node again, the last point is removed
                // from the sketch recorded at the last bend click and sketching restarts from that
                // shorter line, so the user can keep drawing.
                if (pAssetInfo == null || string.IsNullOrEmpty(pAssetInfo.AssetID) || m_pFromNodeInfo.AssetID == pAssetInfo.AssetID)
                {
                    Geometry pLastGeo = GISTools.RemoveLastPoint(m_pLastGeo);
                    base.StartSketchAsync();
                    await base.SetCurrentSketchAsync(pLastGeo);
                    return;
                }
                m_pToNodeInfo = pAssetInfo;
                ServiceModule.ShowMsg("End node " + pAssetInfo.AssetID + " has been selected.");
            });
        }

        protected override void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null)
                return;

            QueuedTask.Run(async () =>
            {
                if (m_pFromNodeInfo == null)
                {
                    MapPoint pt = null;
                    // For the start node, snapping is used only when there is exactly one snapping
                    // result.
                    if (this.SnappingResults != null && this.SnappingResults.Count == 1)
                    {
                        var snapResultPoint = this.SnappingResults[0];
                        if (snapResultPoint != null && snapResultPoint.SnapLocation != null && snapResultPoint.ObjectID >= 0)
                        {
                            pt = snapResultPoint.SnapLocation;
                        }
                    }
                    if (pt == null)
                    {
                        pt = MapView.Active.ClientToMap(e.ClientPoint);
                    }

					AssetInfo pAssetInfo = await AssetModule.AssetModule.SelectAsset(AssetIDType.Node, pt, false, true, true);
					// When no node is under the first click the sketch is finished; with no start
					// node, OnSketchCompleteAsync creates nothing.
					if (pAssetInfo == null || string.IsNullOrEmpty(pAssetInfo.AssetID))
					{
						base.FinishSketchAsync();
						return;
					}
                    var pLastGeo = await base.GetCurrentSketchAsync();
                    m_pFromNodeInfo = pAssetInfo;
                    ServiceModule.ShowMsg("Start node " + pAssetInfo.AssetID + " has been selected.");
                }
                else
                {
                    // Records the sketch after each bend click for the restore path in
                    // OnToolDoubleClick.
                    var pGeo = await base.GetCurrentSketchAsync();
                    m_pLastGeo = pGeo;
                }
            });
        }

        protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            // Waits for the double-click lookup so m_pToNodeInfo is assigned before it is tested.
            await m_pDoubleClickTask;
            if (m_pFromNodeInfo != null && m_pToNodeInfo != null)
            {
                IDisposable pObj = null;
                // Draws a red solid line overlay over the sketched geometry while the asset is
                // created.
                QueuedTask.Run(async () =>
                {
                    CIMSymbolReference pSymRef = SymbolFactory.Instance.ConstructLineSymbol(
                        ColorFactory.Instance.RedRGB, 1, SimpleLineStyle.Solid)?.MakeSymbolReference();
                    pObj = await AddOverlayAsync(geometry, pSymRef);
                });

                // Moves the sketch's ends onto the node locations; the casts require both node
                // geometries to be MapPoint.
                Geometry pPipe = GISTools.SnapEndPoints(geometry, (MapPoint)m_pFromNodeInfo.GetGeometry(), (MapPoint)m_pToNodeInfo.GetGeometry());
                await ModelModule.ModelModule.CreateAsset(AssetIDType.Pipe, pPipe, m_pFromNodeInfo.AssetID, m_pToNodeInfo.AssetID);
                // Cleared so the next link starts by choosing a new start node.
                m_pFromNodeInfo = null;
                m_pToNodeInfo = null;
                m_pLastGeo = null;
                if (pObj != null)
                    pObj.Dispose();

                base.ClearSketchAsync();

            }

            // The base completion runs whether or not a pipe was created.
            return await base.OnSketchCompleteAsync(geometry);
        }

        protected override Task<bool> OnSketchCanceledAsync()
        {
            m_pFromNodeInfo = null;
            m_pToNodeInfo = null;
            m_pLastGeo = null;

            return base.OnSketchCanceledAsync();
        }
    }
}
