/*
 * Redraws an existing link between two nodes with a line sketch. The first click selects a pipe.
 * The next click must land on a node, which becomes the start of the new shape. Further clicks
 * save the sketch, and a double-click on a different node sets the end. When the sketch completes
 * with all three set, its ends are snapped to the two nodes and UpdateAssetGeometry replaces the
 * link's geometry and node IDs. Four fields carry this state between the asynchronous handlers and
 * are cleared after the update, on cancel and on deactivation.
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
    /// This tool provides the ability to reshape links.
    /// </summary>
    internal class ToolsAssetEditReshapeLink : MapTool
    {
        /// <summary>
        /// Pipe chosen by the first click; while it is null, a click selects a pipe instead of a
        /// node.
        /// </summary>
        private AssetInfo? m_pSelectLinkInfo = null;
        /// <summary>
        /// Start node of the new shape. Double-clicks are ignored until it is set.
        /// </summary>
        private AssetInfo? m_pFromNodeInfo = null;
        /// <summary>
        /// End node from the double-click. All three asset fields must be set before completion
        /// updates the link.
        /// </summary>
        private AssetInfo? m_pToNodeInfo = null;
        /// <summary>
        /// Sketch saved at each click after the start node, so a failed double-click can roll back
        /// to it.
        /// </summary>
        private Geometry? m_pLastGeo = null;

        public ToolsAssetEditReshapeLink()
        {
            IsSketchTool = true;
            UseSnapping = true;
            SketchType = SketchGeometryType.Line;
            SketchOutputMode = SketchOutputMode.Map;
            Cursor = System.Windows.Input.Cursors.Cross;

            m_pSelectLinkInfo = null;
            m_pFromNodeInfo = null;
            m_pToNodeInfo = null;
            m_pLastGeo = null;
        }

        protected override Task OnToolActivateAsync(bool active)
        {
            CyneTra.Application.ServiceModule.ShowMsg("Please select a link to reshape.", Core.Common.MessageCategory.MessageBar);

            return base.OnToolActivateAsync(active);
        }
        protected override Task OnToolDeactivateAsync(bool active)
        {
            m_pSelectLinkInfo = null;
            m_pFromNodeInfo = null;
            m_pToNodeInfo = null;
            m_pLastGeo = null;

            return base.OnToolActivateAsync(active);
        }


        protected override void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null) return;

            QueuedTask.Run(async () =>
            {
                if (m_pSelectLinkInfo == null)
                {
                    // Convert the screen coordinates where the user clicked to map coordinates.
                    MapPoint pt = null;
                    // The snap location is used only when there is exactly one snap result with a
                    // location and a non-negative ObjectID; otherwise the raw click is converted.
                    if (SnappingResults != null && SnappingResults.Count == 1)
                    {
                        SnapResult? snapResultPoint = SnappingResults[0];
                        if (snapResultPoint != null && snapResultPoint.SnapLocation != null && snapResultPoint.ObjectID >= 0)
                        {
                            pt = snapResultPoint.SnapLocation;
                        }
                    }

                    if (pt == null)
                    {
                        pt = MapView.Active.ClientToMap(e.ClientPoint);
                    }

                    // Select a movable link
                    var pAssetInfo = await AssetModule.AssetModule.SelectAsset(AssetIDType.Pipe, pt, true, true);
                    // The sketch is finished whether or not a pipe is found. Completion changes
                    // nothing here, because the node fields are still null.
                    this.FinishSketchAsync();
                    m_pSelectLinkInfo = pAssetInfo;
                    if (pAssetInfo != null)
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Link " + pAssetInfo.AssetID + " has been selected to reshape.", Core.Common.MessageCategory.MessageBar);
                    }
                }
                else
                {
                    if (m_pFromNodeInfo == null)
                    {
                        // Convert the screen coordinates where the user clicked to map coordinates.
                        MapPoint pt = null;
                        if (SnappingResults != null && SnappingResults.Count == 1)
                        {
                            SnapResult? snapResultPoint = SnappingResults[0];
                            if (snapResultPoint != null && snapResultPoint.SnapLocation != null && snapResultPoint.ObjectID >= 0)
                            {
                                pt = snapResultPoint.SnapLocation;
                            }
                        }

                        if (pt == null)
                        {
                            pt = MapView.Active.ClientToMap(e.ClientPoint);
                        }

                        var pAssetInfo = await AssetModule.AssetModule.SelectAsset(AssetIDType.Node, pt, false, true);
                        // Unlike the digitize tool, no node is created. A click off every node
                        // finishes the sketch and keeps the selected link, so the next click tries
                        // for a start node again.
                        if (pAssetInfo == null || string.IsNullOrEmpty(pAssetInfo.AssetID))
                        {
                            FinishSketchAsync();
                            return;
                        }
                        m_pFromNodeInfo = pAssetInfo;
                        Geometry m_pLastGeo = await GetCurrentSketchAsync();
                        CyneTra.Application.ServiceModule.ShowMsg("Start node " + pAssetInfo.AssetID + " has been selected.", Core.Common.MessageCategory.MessageBar);
                    }
                    else
                    {
                        // Each later click saves the sketch so far for the double-click rollback.
                        Geometry pGeo = await GetCurrentSketchAsync();
                        this.m_pLastGeo = pGeo;
                    }
                }
            });
        }

        protected override void OnToolDoubleClick(MapViewMouseButtonEventArgs e)
        {
            // Without a start node there is nothing to end, so the double-click is ignored.
            if (m_pFromNodeInfo == null) return;
            if (MapView.Active == null) return;

            QueuedTask.Run(async () =>
            {
                MapPoint pt = null;
                if (SnappingResults != null && SnappingResults.Count > 0)
                {
                    // A double-click uses the last of any number of snap results, not just a
                    // single one.
                    SnapResult? snapResultPoint = SnappingResults[SnappingResults.Count - 1];
                    if (snapResultPoint != null && snapResultPoint.SnapLocation != null && snapResultPoint.ObjectID >= 0)
                    {
                        pt = snapResultPoint.SnapLocation;
                    }
                }

                if (pt == null)
                {
                    pt = MapView.Active.ClientToMap(e.ClientPoint);
                }

                var pAssetInfo = await AssetModule.AssetModule.SelectAsset(AssetIDType.Node, pt, false, true);
                // When no end node is found, or the start node is clicked again, the final vertex
                // is dropped from the saved sketch and sketching continues. The end node stays
                // unset.
                if (pAssetInfo == null || string.IsNullOrEmpty(pAssetInfo.AssetID) || m_pFromNodeInfo.AssetID == pAssetInfo.AssetID)
                {
                    // Drop the last point and keep sketching
                    var pLastGeo = AssetModule.GISTools.RemoveLastPoint(m_pLastGeo);
                    StartSketchAsync();
                    await SetCurrentSketchAsync(pLastGeo);
                    return;
                }

                m_pToNodeInfo = pAssetInfo;

                CyneTra.Application.ServiceModule.ShowMsg("End node " + pAssetInfo.AssetID + " has been selected.", Core.Common.MessageCategory.MessageBar);
            });
        }

        protected override Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            // A completion missing any of the link, start node or end node falls through to the
            // base handler unchanged.
            if (m_pSelectLinkInfo != null && m_pFromNodeInfo != null && m_pToNodeInfo != null)
            {
                // The ends are snapped onto the chosen nodes. Their IDs go to UpdateAssetGeometry
                // with the new shape, so the link can be reconnected to nodes other than its old
                // ones.
                Geometry pPipe = AssetModule.GISTools.SnapEndPoints(geometry, (MapPoint)m_pFromNodeInfo.GetGeometry(), (MapPoint)m_pToNodeInfo.GetGeometry());
                AssetModule.GISTools.UpdateAssetGeometry(m_pSelectLinkInfo, pPipe, m_pFromNodeInfo.AssetID, m_pToNodeInfo.AssetID);

                // Clearing all fields returns the tool to pipe selection for the next reshape.
                m_pSelectLinkInfo = null;
                m_pFromNodeInfo = null;
                m_pToNodeInfo = null;
                m_pLastGeo = null;
            }

            return base.OnSketchCompleteAsync(geometry);
        }

        protected override Task<bool> OnSketchCanceledAsync()
        {
            // Cancelling abandons the reshape and the tool waits for a new pipe.
            m_pSelectLinkInfo = null;
            m_pFromNodeInfo = null;
            m_pToNodeInfo = null;
            m_pLastGeo = null;

            return base.OnSketchCanceledAsync();
        }
    }
}
