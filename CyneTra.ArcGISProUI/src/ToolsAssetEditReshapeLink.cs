/*
 * Reshapes an existing pipe in stages driven by clicks. With no link held, a click selects a pipe.
 * The next click must land on an existing node, which becomes the start. Later clicks save the
 * sketch, and a double-click on another node sets the end. Completing the sketch with link, start
 * and end all set snaps its ends to the nodes and writes the geometry and node IDs through
 * UpdateAssetGeometry. The four fields are shared across the asynchronous handlers and reset after
 * an update, on cancel and on deactivation.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Documents;
using System.Windows.Input;

using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Core.Geometry;

using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.AssetModule;

namespace CyneTra.ArcGISProUI
{
    class ToolsAssetEditReshapeLink : MapTool
    {
        /// <summary>
        /// Link being reshaped. A null value means the next click looks for a pipe.
        /// </summary>
        private AssetInfo m_pSelectLinkInfo = null;
        /// <summary>
        /// Start node of the new shape; it gates the double-click handler.
        /// </summary>
        private AssetInfo m_pFromNodeInfo = null;
        /// <summary>
        /// End node set by a successful double-click.
        /// </summary>
        private AssetInfo m_pToNodeInfo = null;
        /// <summary>
        /// Sketch as of the last click after the start node, kept for rolling back a double-click
        /// that finds no valid end.
        /// </summary>
        private Geometry m_pLastGeo = null;

        public ToolsAssetEditReshapeLink()
        {
            this.IsSketchTool = true;
            this.UseSnapping = true;
            this.SketchType = SketchGeometryType.Line;
            this.SketchOutputMode = ArcGIS.Desktop.Mapping.SketchOutputMode.Map;
            this.Cursor = System.Windows.Input.Cursors.Cross;

            m_pSelectLinkInfo = null;
            m_pFromNodeInfo = null;
            m_pToNodeInfo = null;
            m_pLastGeo = null;
        }

        protected override async Task OnToolActivateAsync(bool active)
        {
            ServiceModule.ShowMsg("Please select a link to reshape.", MessageCategory.Information);

            await base.OnToolActivateAsync(active);
        }

        protected override async Task OnToolDeactivateAsync(bool active)
        {
            m_pSelectLinkInfo = null;
            m_pFromNodeInfo = null;
            m_pToNodeInfo = null;
            m_pLastGeo = null;

            await base.OnToolActivateAsync(active);
        }

        protected override async void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null) return;

            _ = QueuedTask.Run(async () =>
            {
                if (m_pSelectLinkInfo == null)
                {
                    MapPoint pt = null;
                    // A snapped point is taken only from a single snap result with a location and
                    // a non-negative ObjectID.
                    if ((SnappingResults != null) && (SnappingResults.Count == 1))
                    {
                        var snapResultPoint = SnappingResults[0];
                        if ((snapResultPoint != null) && (snapResultPoint.SnapLocation != null) && (snapResultPoint.ObjectID >= 0))
                        {
                            pt = snapResultPoint.SnapLocation;
                        }
                    }
                    if (pt == null)
                    {
                        pt = MapView.Active.ClientToMap(e.ClientPoint);
                    }

                    var pAssetInfo = await AssetModule.AssetModule.SelectAsset(AssetIDType.Pipe, pt, true, true, true);
                    // The sketch is finished after the lookup. Completion does nothing yet,
                    // because no nodes are held.
                    FinishSketchAsync();
                    m_pSelectLinkInfo = pAssetInfo;
                    if (pAssetInfo != null)
                    {
                        ServiceModule.ShowMsg("Link " + pAssetInfo.AssetID + " has been selected to reshape.", MessageCategory.Information);
                    }
                }
                else
                {
                    if (m_pFromNodeInfo == null)
                    {
                        MapPoint pt = null;
                        if ((SnappingResults != null) && (SnappingResults.Count == 1))
                        {
                            var snapResultPoint = SnappingResults[0];
                            if ((snapResultPoint != null) && (snapResultPoint.SnapLocation != null) && (snapResultPoint.ObjectID >= 0))
                            {
                                pt = snapResultPoint.SnapLocation;
                            }
                        }
                        if (pt == null)
                        {
                            pt = MapView.Active.ClientToMap(e.ClientPoint);
                        }

                        var pAssetInfo = await AssetModule.AssetModule.SelectAsset(AssetIDType.Node, pt, false, true, true);
                        // No node is created when the click misses. The sketch is finished and the
                        // link stays selected, so the next click retries the start node.
                        if ((pAssetInfo == null || string.IsNullOrEmpty(pAssetInfo.AssetID)))
                        {
                            FinishSketchAsync();
                            return;
                        }
                        m_pFromNodeInfo = pAssetInfo;
                        var pSketchGeo = await GetCurrentSketchAsync();

                        ServiceModule.ShowMsg("Start node " + pAssetInfo.AssetID + " has been selected.", MessageCategory.Information);
                    }
                    else
                    {
                        // Each click after the start node saves the sketch for rollback.
                        m_pLastGeo = await GetCurrentSketchAsync();
                    }
                }
            });
        }

        protected override async void OnToolDoubleClick(MapViewMouseButtonEventArgs e)
        {
            // Double-clicks before a start node exists are ignored.
            if (m_pFromNodeInfo == null) return;
            if (MapView.Active == null) return;

            _ = QueuedTask.Run(async () =>
            {
                MapPoint pt = null;
                if ((SnappingResults != null) && (SnappingResults.Count > 0))
                {
                    // The last snap result is preferred, however many there are.
                    var snapResultPoint = SnappingResults[SnappingResults.Count - 1];
                    if ((snapResultPoint != null) && (snapResultPoint.SnapLocation != null) && (snapResultPoint.ObjectID >= 0))
                    {
                        pt = snapResultPoint.SnapLocation;
                    }
                }
                if (pt == null)
                {
                    pt = MapView.Active.ClientToMap(e.ClientPoint);
                }

                var pAssetInfo = await AssetModule.AssetModule.SelectAsset(AssetIDType.Node, pt, false, true, true);
                // A missing end node, or the start node clicked again, leaves m_pToNodeInfo unset.
                // The saved sketch is restored without its final vertex so drawing can continue.
                if ((pAssetInfo == null || string.IsNullOrEmpty(pAssetInfo.AssetID))
                    || (m_pFromNodeInfo.AssetID == pAssetInfo.AssetID))
                {
                    var pLastGeo = GISTools.RemoveLastPoint(m_pLastGeo);

                    StartSketchAsync();
                    await SetCurrentSketchAsync(pLastGeo);
                    return;
                }
                m_pToNodeInfo = pAssetInfo;

                ServiceModule.ShowMsg("End node " + pAssetInfo.AssetID + " has been selected.", MessageCategory.Information);
            });
        }

        protected override Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            // All three of link, start node and end node are required; any other completion only
            // calls the base handler.
            if ((m_pSelectLinkInfo != null) && (m_pFromNodeInfo != null) && (m_pToNodeInfo != null))
            {
                // The new line's ends are snapped to the node points before UpdateAssetGeometry
                // stores it with both node IDs.
                var pPipe = GISTools.SnapEndPoints(geometry, (MapPoint)m_pFromNodeInfo.GetGeometry(), (MapPoint)m_pToNodeInfo.GetGeometry());
                GISTools.UpdateAssetGeometry(m_pSelectLinkInfo, pPipe, m_pFromNodeInfo.AssetID, m_pToNodeInfo.AssetID);

                // Clearing the fields sends the tool back to choosing a link.
                m_pSelectLinkInfo = null;
                m_pFromNodeInfo = null;
                m_pToNodeInfo = null;
                m_pLastGeo = null;
            }

            return base.OnSketchCompleteAsync(geometry);
        }

        protected override Task<bool> OnSketchCanceledAsync()
        {
            // Cancelling discards the whole reshape in progress.
            m_pSelectLinkInfo = null;
            m_pFromNodeInfo = null;
            m_pToNodeInfo = null;
            m_pLastGeo = null;

            return base.OnSketchCanceledAsync();
        }
    }
}
