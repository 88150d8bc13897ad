/*
 * Moves nodes with mouse down and mouse up handlers that share one held node. Mouse down with no
 * node held selects the node at the cursor. With a node held, pressing a different node switches
 * to it, pressing the same node starts a sketch, and pressing where no node is found finishes the
 * sketch but keeps the held node. Mouse up moves any held node to the release point through
 * MoveNode, clears it and finishes the sketch. Cancelling also clears the held node.
 */
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using System.Windows.Input;

using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Geometry;

using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.AssetModule;

namespace CyneTra.ArcGISProUI
{
    class ToolsAssetEditMoveNode : MapTool
    {
        /// <summary>
        /// Node waiting to be moved; while it is non-null, the next release moves it.
        /// </summary>
        private AssetInfo m_pSelectNodeInfo = null;
        public ToolsAssetEditMoveNode()
        {
            this.IsSketchTool = true;
            this.UseSnapping = true;
            this.SketchType = SketchGeometryType.Line;
            this.SketchOutputMode = ArcGIS.Desktop.Mapping.SketchOutputMode.Map;
            this.Cursor = System.Windows.Input.Cursors.Arrow;

            m_pSelectNodeInfo = null;
        }

        protected override async Task OnToolActivateAsync(bool active)
        {
            ServiceModule.ShowMsg("Please select a node to move.", MessageCategory.Information);

            await base.OnToolActivateAsync(active);
        }

        protected override async void OnToolMouseDown(MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null) return;

            _ = QueuedTask.Run(async () =>
            {
                MapPoint pt = MapView.Active.ClientToMap(e.ClientPoint);

                if (m_pSelectNodeInfo == null)
                {
                    var pAssetInfo = await AssetModule.AssetModule.SelectAsset(AssetIDType.Node, pt, true, true, true);
                    FinishSketchAsync();
                    m_pSelectNodeInfo = pAssetInfo;
                }
                else
                {
                    var pAssetInfo = await AssetModule.AssetModule.SelectAsset(AssetIDType.Node, pt, false, true, true);
                    if (pAssetInfo != null)
                    {
                        // Nodes are compared by AssetID. Only a press on the held node itself
                        // starts the sketch.
                        if (pAssetInfo.AssetID != m_pSelectNodeInfo.AssetID)
                        {
                            FinishSketchAsync();
                            m_pSelectNodeInfo = pAssetInfo;
                        }
                        else
                        {
                            StartSketchAsync();
                        }
                    }
                    else
                    {
                        // When no node is found, the sketch is finished but the held node is kept.
                        FinishSketchAsync();
                    }
                }
            });
        }

        protected override async void OnToolMouseUp(ArcGIS.Desktop.Mapping.MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null) return;

            await QueuedTask.Run(async () =>
            {
                if (m_pSelectNodeInfo != null)
                {
                    MapPoint p = MapView.Active.ClientToMap(e.ClientPoint);
                    // The move is awaited before the field is cleared, so the held node stays set
                    // until MoveNode has returned.
                    await GISTools.MoveNode(m_pSelectNodeInfo, p);
                    m_pSelectNodeInfo = null;
                }
                // The sketch is finished on every release, whether or not a node moved.
                FinishSketchAsync();
            });
        }

        protected override Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            return base.OnSketchCompleteAsync(geometry);
        }

        protected override Task<bool> OnSketchCanceledAsync()
        {
            // Cancelling forgets the held node, so the next press selects again.
            m_pSelectNodeInfo = null;

            return base.OnSketchCanceledAsync();
        }

    }
}
