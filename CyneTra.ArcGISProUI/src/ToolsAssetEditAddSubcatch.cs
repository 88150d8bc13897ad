/*
 * Polygon sketch tool that creates a subcatchment asset from each completed polygon, with a red
 * overlay drawn on the geometry while creation runs.
 */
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
/// The subcatchment add tool.
/// </summary>
internal class ToolsAssetEditAddSubcatch : MapTool
{
    #region Variable

    MapPoint m_pCurrentPoint = null;

    #endregion
    #region Initialization

    /// <summary>
    /// Initializes a new instance of the <see cref="ToolsAssetEditAddSubcatch" /> class.
    /// </summary>
    public ToolsAssetEditAddSubcatch()
    {
        IsSketchTool = true;
        UseSnapping = true;
        SketchType = SketchGeometryType.Polygon;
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
    /// Mouse-up adds nothing to the sketch; the polygon is built by the base sketch handling.
    /// </summary>
    protected override void OnToolMouseUp(MapViewMouseButtonEventArgs e)
    {
        if (ArcGIS.Desktop.Mapping.MapView.Active == null)
            return;

    }
    protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
    {
        IDisposable pObj = null;
        // The overlay task is awaited here, so pObj is set before creation starts and can be
        // disposed afterwards.
        await QueuedTask.Run(async () =>
        {
            var pSymRef = SymbolFactory.Instance.ConstructPointSymbol(ColorFactory.Instance.RedRGB, 4.0, SimpleMarkerStyle.Circle).MakeSymbolReference();
            pObj = await this.AddOverlayAsync(geometry, pSymRef);
        });
        // The polygon goes to asset creation unchanged.
        await ModelModule.ModelModule.CreateAsset(AssetIDType.Subcatchment, geometry);
        if (pObj != null) pObj.Dispose();
        return await base.OnSketchCompleteAsync(geometry);
    }
    #endregion
}
