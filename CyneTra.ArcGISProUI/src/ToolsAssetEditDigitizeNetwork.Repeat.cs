/*
 * A sketch map tool that draws pipes between network nodes. The first single click takes the node
 * at the snapped or clicked point, or creates one, and makes it the upstream node. Later clicks
 * only record the growing sketch. A double click picks or creates the downstream node. Completing
 * the sketch snaps the line's ends to both nodes and creates a pipe carrying both node IDs, then
 * starts a new sketch at the downstream node. Each step depends on the state the earlier ones
 * leave in the three fields, and deactivating or cancelling the tool clears that state.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.ArcGISNative;
using CyneTra.AssetModule;
using CyneTra.ModelModule;
using System;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using ArcGIS.Desktop.Framework;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Common;

namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// This tool provides the ability to add new pipes to the map.
    /// </summary>
    internal class ToolsAssetEditDigitizeNetwork : MapTool
    {
        /// <summary>
        /// Upstream node of the pipe being drawn. While it is null, a mouse up looks for a start
        /// node; once it is set, a mouse up only records the sketch.
        /// </summary>
        private AssetInfo? m_pFromNodeInfo = null;
        /// <summary>
        /// Set by the double click, then read and cleared in OnSketchCompleteAsync.
        /// </summary>
        private AssetInfo? m_pToNodeInfo = null;
        /// <summary>
        /// Sketch recorded at a mouse up after the start node is known; the double click rebuilds
        /// the sketch from it when the end node cannot be created.
        /// </summary>
        private Geometry? m_pLastGeo = null;
        public ToolsAssetEditDigitizeNetwork()
        {
            // A line sketch in map coordinates with snapping, so clicks can land on existing
            // features.
            IsSketchTool = true;
            UseSnapping = true;
            SketchType = SketchGeometryType.Line;
            SketchOutputMode = SketchOutputMode.Map;
            Cursor = System.Windows.Input.Cursors.Cross;

            m_pFromNodeInfo = null;
            m_pToNodeInfo = null;
            m_pLastGeo = null;
        }

        protected override Task OnToolActivateAsync(bool active)
        {
            CyneTra.Application.ServiceModule.ShowMsg("Please select or create an upstream node with a single click, add intermediate bends with single clicks, and finish " +
                  "by selecting or creating the downstream node with a double-click. \nPress the ESC key to exit the Digitize Network tool.", Core.Common.MessageCategory.MessageBar);

            return base.OnToolActivateAsync(active);
        }

        protected override Task OnToolDeactivateAsync(bool active)
        {
            m_pFromNodeInfo = null;
            m_pToNodeInfo = null;
            m_pLastGeo = null;

            return base.OnToolActivateAsync(active);
        }

        protected override async void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null) return;
            if (e.ChangedButton != System.Windows.Input.MouseButton.Left) return;

            await QueuedTask.Run(async () =>
            {
                // Convert the screen coordinates where the user clicked to map coordinates.
                MapPoint pt = null;
                // A snapped location is used only when there is exactly one snap result with an
                // object ID of 0 or more; otherwise the raw click is converted. The double click
                // instead takes the last of any number of results.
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

                

                if (m_pFromNodeInfo == null)
                {
                    // An existing node is looked for first; a null result or an empty ID means
                    // none was found, so a node is created. If creation also fails, the sketch is
                    // finished and the upstream node stays null, so the next click starts over.
                    AssetInfo pAssetInfo = await AssetModule.AssetModule.SelectAsset(AssetIDType.Node, pt, false, true);
                    if (pAssetInfo == null || string.IsNullOrEmpty(pAssetInfo.AssetID))
                    {
                        pAssetInfo = await CyneTra.ModelModule.ModelModule.CreateAsset(AssetIDType.Node, pt, "", "", true);
                        if (pAssetInfo == null || string.IsNullOrEmpty(pAssetInfo.AssetID))
                        {
                            await FinishSketchAsync();
                            return;
                        }
                        Geometry m_pLastGeo = await GetCurrentSketchAsync();
                        m_pFromNodeInfo = pAssetInfo;
                    }
                    else
                    {
                        Geometry m_pLastGeo = await GetCurrentSketchAsync();
                        if(m_pLastGeo != null)
                        {
                            // The sketch's first vertex is moved onto the selected node's point,
                            // and the sketch is restarted with that geometry.
                            m_pLastGeo = AssetModule.GISTools.SnapFirstPoint(m_pLastGeo, (MapPoint)pAssetInfo.GetGeometry());
                            await StartSketchAsync();
                            await SetCurrentSketchAsync(m_pLastGeo);
                        }
                        m_pFromNodeInfo = pAssetInfo;
                    }
                }
                else
                {
                    // After the start node is set, each single click only stores the current
                    // sketch.
                    Geometry pGeo = await GetCurrentSketchAsync();
                    this.m_pLastGeo = pGeo;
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
                if (SnappingResults != null && SnappingResults.Count > 0)
                {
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
                // An end node with the start node's ID counts as no node, so a new node is created
                // instead and the pipe cannot begin and end at one node.
                if (pAssetInfo == null || string.IsNullOrEmpty(pAssetInfo.AssetID) || m_pFromNodeInfo.AssetID == pAssetInfo.AssetID)
                {
                    pAssetInfo = await CyneTra.ModelModule.ModelModule.CreateAsset(AssetIDType.Node, pt, "", "", true);
                    // The new created node is invalid.
                    if (pAssetInfo == null || string.IsNullOrEmpty(pAssetInfo.AssetID))
                    {
                        // If the new end node is invalid, the sketch restarts from the geometry
                        // GISTools.RemoveLastPoint makes of the last recorded sketch. The upstream
                        // node is kept, so the user can try the end point again.
                        var pLastGeo = AssetModule.GISTools.RemoveLastPoint(m_pLastGeo);
                        await StartSketchAsync();
                        await SetCurrentSketchAsync(pLastGeo);
                        return;
                    }
                }

                m_pToNodeInfo = pAssetInfo;

                CyneTra.Application.ServiceModule.ShowMsg("Start node " + m_pFromNodeInfo.AssetID + " has been selected.", Core.Common.MessageCategory.MessageBar);
                if (pAssetInfo != null)
                    CyneTra.Application.ServiceModule.ShowMsg("End node " + pAssetInfo.AssetID + " has been selected.", Core.Common.MessageCategory.MessageBar);
            });
        }

        protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            // Without both nodes, the geometry goes straight to the base handler and no pipe is
            // created.
            if (m_pFromNodeInfo != null && m_pToNodeInfo != null)
            {
                var pPipe = AssetModule.GISTools.SnapEndPoints(geometry, (MapPoint)m_pFromNodeInfo.GetGeometry(), (MapPoint)m_pToNodeInfo.GetGeometry());
                var pLinkAssetInfo = await CyneTra.ModelModule.ModelModule.CreateAsset(AssetIDType.Pipe, pPipe, m_pFromNodeInfo.AssetID, m_pToNodeInfo.AssetID, true);

                // The upstream node is cleared even when pipe creation returned null.
                // m_pToNodeInfo is cleared after it is read below.
                m_pFromNodeInfo = null;
                this.m_pLastGeo = null;

                if (pLinkAssetInfo != null) CyneTra.Application.ServiceModule.ShowMsg("Pipe " + pLinkAssetInfo.AssetID + " has been selected.", Core.Common.MessageCategory.MessageBar);

                // Continue digitizing from the last to node
                if (pLinkAssetInfo != null && m_pToNodeInfo != null)
                {
                    var pAssetInfo = m_pToNodeInfo;
                    // Digitizing continues from the end node: a new sketch begins at its point and
                    // it becomes the next upstream node. If the pipe was not created, the upstream
                    // node stays null and the next click picks a new start.
                    Geometry m_pLastGeo = AssetModule.GISTools.GetFirstPointLine((MapPoint)pAssetInfo.GetGeometry());
                    if (m_pLastGeo != null)
                    {
                        await StartSketchAsync();
                        await SetCurrentSketchAsync(m_pLastGeo);
                    }
                    m_pFromNodeInfo = pAssetInfo;
                }
                m_pToNodeInfo = null;
            }

            return await base.OnSketchCompleteAsync(geometry);
        }

        protected override Task<bool> OnSketchCanceledAsync()
        {
            // A cancelled sketch drops both nodes and the recorded geometry, so the next click
            // begins a new pipe.
            m_pFromNodeInfo = null;
            m_pToNodeInfo = null;
            m_pLastGeo = null;

            return base.OnSketchCanceledAsync();
        }
    }
}
