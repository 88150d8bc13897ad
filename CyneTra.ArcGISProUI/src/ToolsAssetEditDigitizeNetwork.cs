/*
 * Draws pipes between nodes with a line sketch. While no start node is held, a left click picks
 * the node under the cursor, or creates one there, and moves the sketch's first vertex onto it.
 * Later clicks only save the sketch so far. A double-click picks or creates the end node. On
 * completion the line is snapped to both nodes and stored as a pipe that carries their IDs. The
 * end node then becomes the next start node and a new sketch begins there, so pipes chain. The
 * three fields carry state between the asynchronous handlers and are cleared on cancel and
 * deactivation.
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
using CyneTra.ModelModule;
using CyneTra.AssetModule;


namespace CyneTra.ArcGISProUI
{
    class ToolsAssetEditDigitizeNetwork : MapTool
    {
        /// <summary>
        /// Start node of the pipe being drawn. While it is null, the next left click selects or
        /// creates a start node and double-clicks are ignored.
        /// </summary>
        private AssetInfo m_pFromNodeInfo = null;
        /// <summary>
        /// Set by the double-click. It is cleared once the sketch completes, so each pipe needs its
        /// own double-click.
        /// </summary>
        private AssetInfo m_pToNodeInfo = null;
        /// <summary>
        /// Sketch saved at the latest left click after the start node was set. The double-click
        /// handler restores it, minus its last vertex, when no end node can be found or made.
        /// </summary>
        private Geometry m_pLastGeo = null;

        public ToolsAssetEditDigitizeNetwork()
        {
            this.IsSketchTool = true;
            this.UseSnapping = true;
            this.SketchType = SketchGeometryType.Line;
            this.SketchOutputMode = ArcGIS.Desktop.Mapping.SketchOutputMode.Map;
            this.Cursor = System.Windows.Input.Cursors.Cross;

            m_pFromNodeInfo = null;
            m_pToNodeInfo = null;
            m_pLastGeo = null;
        }

        protected override async Task OnToolActivateAsync(bool active)
        {
            ServiceModule.ShowMsg("Please select or create an upstream node with a single click, add intermediate bends with single clicks, and finish by selecting or creating the downstream node with a double-click. \nPress the ESC key to exit the Digitize Network tool.", MessageCategory.Information);

            await base.OnToolActivateAsync(active);
        }

        protected override async Task OnToolDeactivateAsync(bool active)
        {
            // Clearing all three fields makes the next activation begin by choosing a start node.
            m_pFromNodeInfo = null;
            m_pToNodeInfo = null;
            m_pLastGeo = null;

            await base.OnToolActivateAsync(active);
        }

        protected override async void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null) return;
            if (e.ChangedButton != MouseButton.Left) return;

            await QueuedTask.Run(async () =>
            {
                MapPoint pt = null;
                // The snap location is used only when there is exactly one snap result and it has
                // a location and a non-negative ObjectID. Otherwise the raw click is converted to
                // map coordinates.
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

                if (m_pFromNodeInfo == null)
                {
                    // A null result or an empty AssetID counts as no node at the point, and a new
                    // node is created there.
                    var pAssetInfo = await AssetModule.AssetModule.SelectAsset(AssetIDType.Node, pt, false, true, true);
                    if ((pAssetInfo == null) || string.IsNullOrEmpty(pAssetInfo.AssetID))
                    {
                        pAssetInfo = await ModelModule.ModelModule.CreateAsset(AssetIDType.Node, pt, "", "", true);
                        if ((pAssetInfo == null) || string.IsNullOrEmpty(pAssetInfo.AssetID))
                        {
                            // If creation also fails, the sketch is finished. Both node fields are
                            // still null, so OnSketchCompleteAsync creates nothing from it.
                            await FinishSketchAsync();
                            return;
                        }
                        var pSketchGeo = await GetCurrentSketchAsync();
                        m_pFromNodeInfo = pAssetInfo;
                    }
                    else
                    {
                        var pSketchGeo = await GetCurrentSketchAsync();
                        if (pSketchGeo != null)
                        {
                            // An existing node may lie off the clicked spot. The first vertex is
                            // moved onto the node's point, and the sketch is restarted with that
                            // corrected geometry.
                            pSketchGeo = GISTools.SnapFirstPoint(pSketchGeo, (MapPoint)pAssetInfo.GetGeometry());
                            await StartSketchAsync();
                            await SetCurrentSketchAsync(pSketchGeo);
                        }
                        m_pFromNodeInfo = pAssetInfo;
                    }
                }
                else
                {
                    // After the start node is set, a click only stores the sketch, which gives the
                    // double-click a state to roll back to.
                    m_pLastGeo = await GetCurrentSketchAsync();
                }
            });
        }

        protected override async void OnToolDoubleClick(MapViewMouseButtonEventArgs e)
        {
            if (m_pFromNodeInfo == null) return;
            if (MapView.Active == null) return;

            await QueuedTask.Run(async () =>
            {
                MapPoint pt = null;
                if ((SnappingResults != null) && (SnappingResults.Count > 0))
                {
                    // A single click needs exactly one snap result; a double-click takes the last
                    // of any number of them.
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
                // Double-clicking the start node itself counts as finding no end node. A new node
                // is created at the point instead, so a pipe never links a node to itself.
                if ((pAssetInfo == null || string.IsNullOrEmpty(pAssetInfo.AssetID))
                    || (m_pFromNodeInfo.AssetID == pAssetInfo.AssetID))
                {
                    pAssetInfo = await ModelModule.ModelModule.CreateAsset(AssetIDType.Node, pt, "", "", true);
                    if ((pAssetInfo == null) || string.IsNullOrEmpty(pAssetInfo.AssetID))
                    {
                        // When no end node can be made, the sketch returns to its state at the
                        // last click with the final vertex dropped. Drawing continues and
                        // m_pToNodeInfo stays null.
                        var pLastGeo = GISTools.RemoveLastPoint(m_pLastGeo);

                        await StartSketchAsync();
                        await SetCurrentSketchAsync(pLastGeo);
                        return;
                    }
                }
                m_pToNodeInfo = pAssetInfo;

                ServiceModule.ShowMsg("Start node " + m_pFromNodeInfo.AssetID + " has been selected.", MessageCategory.Information);
                if (pAssetInfo != null)
                    ServiceModule.ShowMsg("End node " + pAssetInfo.AssetID + " has been selected.", MessageCategory.Information);
            });
        }

        protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            // A sketch becomes a pipe only when both ends are resolved; any other completion goes
            // straight to the base handler.
            if ((m_pFromNodeInfo != null) && (m_pToNodeInfo != null))
            {
                // Both ends of the drawn line are snapped onto the node points. The node IDs go to
                // CreateAsset so the new pipe records which nodes it connects.
                var pPipe = GISTools.SnapEndPoints(geometry, (MapPoint)m_pFromNodeInfo.GetGeometry(), (MapPoint)m_pToNodeInfo.GetGeometry());
                var pLinkAssetInfo = await ModelModule.ModelModule.CreateAsset(AssetIDType.Pipe, pPipe, m_pFromNodeInfo.AssetID, m_pToNodeInfo.AssetID, true);

                // The end node is kept in a local before the fields are cleared, because it seeds
                // the next pipe.
                var pToNodeInfo = m_pToNodeInfo;
                m_pFromNodeInfo = null;
                m_pToNodeInfo = null;
                m_pLastGeo = null;

                // If pipe creation returns null, the chain stops. The fields are already cleared,
                // so the next click starts over with a new start node.
                if (pLinkAssetInfo != null) ServiceModule.ShowMsg("Pipe " + pLinkAssetInfo.AssetID + " has been selected.", MessageCategory.Information);

                if ((pLinkAssetInfo != null) && (pToNodeInfo != null))
                {
                    var pAssetInfo = pToNodeInfo;

                    // A new sketch is built from the end node's point and started, and that node
                    // becomes the start of the next pipe.
                    var pGeo = GISTools.GetFirstPointLine((MapPoint)pAssetInfo.GetGeometry());
                    if (pGeo != null)
                    {
                        await StartSketchAsync();
                        await SetCurrentSketchAsync(pGeo);
                    }
                    m_pFromNodeInfo = pAssetInfo;
                }
            }
            return await base.OnSketchCompleteAsync(geometry);
        }

        protected override Task<bool> OnSketchCanceledAsync()
        {
            // Cancelling drops any half-built pipe, so the next click picks a fresh start node.
            m_pFromNodeInfo = null;
            m_pToNodeInfo = null;
            m_pLastGeo = null;

            return base.OnSketchCanceledAsync();
        }
    }
}
