/*
 * Map tool that selects assets either with a click or with a dragged rectangle. Each mouse-up
 * stores the clicked map point and finishes the sketch. On completion an empty geometry is treated
 * as a click at that point, and any other geometry as a rectangle selection. In multi-select mode
 * SelectionTools handles the selection; otherwise a single asset is looked up, falling back to a
 * 2D mesh when the model is not a water model. The property pane opens on activation and again
 * when a single asset is found.
 */
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.ModelModule;

using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.Geometry;

namespace CyneTra.ArcGISProUI;

/// <summary>
/// The asset select tool.
/// </summary>
internal class ToolsAssetSelect : MapTool
{
    #region Variable

    #region Map

    /// <summary>
    /// The map point of the mouse click.
    /// </summary>
    private Geometry m_pCurrentPoint = null;

    #endregion
    #endregion

    #region Initialization

    /// <summary>
    /// Initializes a new instance of the <see cref="ToolsAssetSelect" /> class.
    /// </summary>
    public ToolsAssetSelect()
    {
        IsSketchTool = true;
        SketchType = SketchGeometryType.Rectangle;
        SketchOutputMode = SketchOutputMode.Map;
        Cursor = System.Windows.Input.Cursors.Arrow;
    }

    #endregion
    #region Method
    protected override Task OnToolActivateAsync(bool active)
    {
        DockPanePropertyViewModel.Show();
        return base.OnToolActivateAsync(active);
    }

    protected override void OnToolMouseUp(MapViewMouseButtonEventArgs e)
    {
        if (ArcGIS.Desktop.Mapping.MapView.Active == null)
            return;

        QueuedTask.Run(() =>
        {
            // Stored for the click path of OnSketchCompleteAsync, which runs when
            // FinishSketchAsync completes the sketch.
            this.m_pCurrentPoint = ArcGIS.Desktop.Mapping.MapView.Active.ClientToMap(e.ClientPoint);
            FinishSketchAsync();
        });
    }

    protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
    {
        // Without an asset service or registration info, nothing is selected and the base
        // completion is skipped.
        if (AssetService.GetInstance() == null)
            return false;

        AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
        if (pRegInfo == null)
            return false;

        AssetInfo pAssetInfo = null;
        // A plain click gives a null or empty sketch, so the stored click point is used instead.
        if (geometry == null || geometry.IsEmpty)
        {
            if (pRegInfo.EditMultiSel)
                await SelectionTools.SelectAssets(m_pCurrentPoint);
            else
            {
                pAssetInfo = await AssetModule.AssetModule.SelectAsset(this.m_pCurrentPoint, false);
                if (pAssetInfo == null && !pRegInfo.IsWater())
                    pAssetInfo = await TwoDModelUtl.SelectAMesh(this.m_pCurrentPoint, true, true);
            }
        }
        else
        {
            if (pRegInfo.EditMultiSel)
                await SelectionTools.SelectAssets(geometry);
            else
            {
                pAssetInfo = await AssetModule.AssetModule.SelectAsset(geometry, false);
                if (pAssetInfo == null && !pRegInfo.IsWater())
                    pAssetInfo = await TwoDModelUtl.SelectAMesh(geometry, true, true);
            }
        }

        if (pAssetInfo != null)
        {
            // The pane is shown through the WPF dispatcher, because this code can run off the UI
            // thread.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                DockPanePropertyViewModel.Show();
            });
        }

        // The project is marked dirty after every completion that gets this far, whether or not
        // anything was found.
        Project.Current.SetDirty(true);
        return await base.OnSketchCompleteAsync(geometry);
    }
    #endregion
}
