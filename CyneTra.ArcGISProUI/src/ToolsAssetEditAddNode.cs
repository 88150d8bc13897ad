/*
 * Point sketch tool that creates a junction asset at each completed point, with a red circle
 * overlay drawn at that spot while creation runs.
 */
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor;
using CyneTra.ModelModule;

using ArcGIS.Desktop.Core;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Geometry;

namespace CyneTra.ArcGISProUI;

/// <summary>
/// The node add tool.
/// </summary>
internal class ToolsAssetEditAddNode : MapTool
{
    #region Variable

    /// <summary>
    /// The current map point of the mouse click.
    /// </summary>
    MapPoint m_pCurrentPoint = null;

    #endregion
    #region Initialization

    /// <summary>
    /// Initializes a new instance of the <see cref="ToolsAssetEditAddNode" /> class.
    /// </summary>
    public ToolsAssetEditAddNode()
    {
        IsSketchTool = true;
        UseSnapping = true;
        SketchType = SketchGeometryType.Point;
        SketchOutputMode = SketchOutputMode.Map;
        Cursor = System.Windows.Input.Cursors.Cross;
    }

    #endregion
    #region Method

    protected override Task OnToolActivateAsync(bool active)
    {
        return base.OnToolActivateAsync(active);
    }
    /// <summary>
    /// Each completed point sketch becomes one junction asset at the sketched location.
    /// </summary>
    protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
    {
        // The cast holds because the sketch type is Point.
        this.m_pCurrentPoint = (MapPoint)geometry;
        IDisposable pObj = null;
        QueuedTask.Run(async () =>
        {
            var pSymRef = SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.RedRGB, 4.0, SimpleMarkerStyle.Circle).MakeSymbolReference();
            pObj = await this.AddOverlayAsync(geometry, pSymRef);
        });
        // Creation is awaited before the overlay handle is disposed and the base completion runs.
        await ModelModule.ModelModule.CreateAsset(AssetIDType.Junction, this.m_pCurrentPoint);
        if (pObj != null) pObj.Dispose();
        return await base.OnSketchCompleteAsync(geometry);
    }
    #endregion
}
