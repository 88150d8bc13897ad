using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor;
using CyneTra.ModelModule;

using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Geometry;

namespace CyneTra.ArcGISProUI;

/// <summary>
/// The link add tool.
/// </summary>
internal class ToolsAssetEditAddLink : MapTool
{
    #region Variable

    /// <summary>
    /// The from node info.
    /// </summary>
    AssetInfo m_pFromNodeInfo = null;

    /// <summary>
    /// The to node info.
    /// </summary>
    AssetInfo m_pToNodeInfo = null;

    /// <summary>
    /// The geometry.
    /// </summary>
    Geometry m_pLastGeo = null;

    /// <summary>
    /// The task that picks the end node.
    /// </summary>
    Task m_pToNodeTask = null;

    #endregion
    #region Initialization

    /// <summary>
    /// Initializes a new instance of the <see cref="ToolsAssetEditAddLink" /> class.
    /// </summary>
    public ToolsAssetEditAddLink()
    {
        // A line sketch with snapping. The first click picks the start node, single clicks add
        // bends, and a double-click picks the end node.
        IsSketchTool = true;
        UseSnapping = true;
        SketchType = SketchGeometryType.Line;
        SketchOutputMode = SketchOutputMode.Map;
        Cursor = System.Windows.Input.Cursors.Cross;

        m_pFromNodeInfo = null;
        m_pToNodeInfo = null;
        m_pLastGeo = null;
    }

    #endregion
    #region Method

    protected override Task OnToolActivateAsync(bool active)
    {
        ServiceModule.ShowMsg("Please select an upstream node with a single click, add intermediate bends with one click each, and finish by selecting the downstream node with a double-click.", MessageCategory.Prompt);
        return base.OnToolActivateAsync(active);
    }

    protected override Task OnToolDeactivateAsync(bool active)
    {
        // Reset so the next activation starts a new pipe.
        m_pFromNodeInfo = null;
        m_pToNodeInfo = null;
        m_pLastGeo = null;
        return base.OnToolActivateAsync(active);
    }

    protected override void OnToolDoubleClick(MapViewMouseButtonEventArgs e)
    {
        // A double-click is ignored until a start node has been chosen.
        if (m_pFromNodeInfo == null)
            return;

        if (ArcGIS.Desktop.Mapping.MapView.Active == null)
            return;

        m_pToNodeTask = QueuedTask.Run(async () =>
        {
            MapPoint pt = null;
            // The last snap result is taken as the final vertex, but only when it lies on a
            // feature. Otherwise the raw click point is used.
            if (SnappingResults!=null && SnappingResults.Count > 0)
            {
                var snapResultPoint = SnappingResults[SnappingResults.Count - 1];
                if (snapResultPoint != null && snapResultPoint.SnapLocation != null && snapResultPoint.ObjectID >= 0)
                {
                    pt = (MapPoint)snapResultPoint.SnapLocation;
                }
            }
            if (pt == null)
            {
                pt = ArcGIS.Desktop.Mapping.MapView.Active.ClientToMap(e.ClientPoint);
            }
            AssetInfo pAssetInfo = await AssetModule.AssetModule.SelectAsset(AssetIDType.FeatureNode, pt, false);
            // With no node, or the start node again, the last vertex is removed and the sketch
            // restored so drawing can go on. The end node stays unset.
            if (pAssetInfo == null || string.IsNullOrEmpty(pAssetInfo.AssetID) || m_pFromNodeInfo.AssetID == pAssetInfo.AssetID)
            {
                Geometry pLastGeo = GISTools.RemoveLastPoint(m_pLastGeo);
                StartSketchAsync();
                await SetCurrentSketchAsync(pLastGeo);
                return;
            }
            m_pToNodeInfo = pAssetInfo;
            ServiceModule.ShowMsg("End node " + pAssetInfo.AssetID + " has been selected.", MessageCategory.Prompt);
        });

    }

    protected override void OnToolMouseUp(MapViewMouseButtonEventArgs e)
    {
        if (ArcGIS.Desktop.Mapping.MapView.Active == null)
            return;

        QueuedTask.Run(async () =>
        {
            if (m_pFromNodeInfo == null)
            {
                MapPoint pt = null;
                // For the start node, only a single snap result is used. With zero or several
                // results, the raw click point is used.
                if (SnappingResults != null && SnappingResults.Count == 1)
                {
                    var snapResultPoint = SnappingResults[0];
                    if (snapResultPoint != null && snapResultPoint.SnapLocation != null && snapResultPoint.ObjectID >= 0)
                    {
                        pt = (MapPoint)snapResultPoint.SnapLocation;
                    }
                }
                if(pt == null)
                {
                    pt = ArcGIS.Desktop.Mapping.MapView.Active.ClientToMap(e.ClientPoint);
                }
                AssetInfo pAssetInfo = await AssetModule.AssetModule.SelectAsset(AssetIDType.FeatureNode, pt, false);
                // A first click that misses every node finishes the sketch. No pipe is created,
                // because the start node is still unset.
                if (pAssetInfo == null || string.IsNullOrEmpty(pAssetInfo.AssetID))
                {
                    FinishSketchAsync();
                    return;
                }
                Geometry m_pLastGeo = await GetCurrentSketchAsync();
                m_pFromNodeInfo = pAssetInfo;
                ServiceModule.ShowMsg("Start node " + pAssetInfo.AssetID + " has been selected.", MessageCategory.Prompt);
            }
            else
            {
                // Each later click stores the sketch, so a failed double-click can drop its last
                // vertex.
                Geometry m_pLastGeo = await GetCurrentSketchAsync();
                this.m_pLastGeo = m_pLastGeo;
            }
        });
    }
    protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
    {
        if (m_pToNodeTask != null)
        {
            await m_pToNodeTask;
            m_pToNodeTask = null;
        }

        // A pipe is created only when both end nodes are set. Otherwise the completion passes
        // straight to the base class.
        if (m_pFromNodeInfo != null && m_pToNodeInfo != null)
        {
            IDisposable pObj = null;
            QueuedTask.Run(async () =>
            {
                var pSymRef = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.RedRGB, 1.0, SimpleLineStyle.Solid).MakeSymbolReference();
                pObj = await this.AddOverlayAsync(geometry, pSymRef);
            });

            // The end points are moved onto the node geometries so the pipe meets both nodes
            // exactly. The node ids go along as from and to.
            Geometry pPipe = GISTools.SnapEndPoints(geometry, (MapPoint)m_pFromNodeInfo.GetGeometry(), (MapPoint)m_pToNodeInfo.GetGeometry());
            await ModelModule.ModelModule.CreateAsset(AssetIDType.FeatureEdge, pPipe, m_pFromNodeInfo.AssetID, m_pToNodeInfo.AssetID);

            // Cleared before the next pipe, so every pipe starts with a fresh start-node click.
            m_pFromNodeInfo = null;
            m_pToNodeInfo = null;
            m_pLastGeo = null;

            if (pObj != null) pObj.Dispose();
            ClearSketchAsync();
        }

        return await base.OnSketchCompleteAsync(geometry);
    }
    protected override Task<bool> OnSketchCanceledAsync()
    {
        // Cancelling discards the chosen nodes and stored geometry.
        m_pFromNodeInfo = null;
        m_pToNodeInfo = null;
        m_pLastGeo = null;
        return base.OnSketchCanceledAsync();
    }
    #endregion
}
