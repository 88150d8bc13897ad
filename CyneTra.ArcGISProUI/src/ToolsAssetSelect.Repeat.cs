/*
 * Selects assets by click or drag rectangle and shows the property dock pane. Mouse up records the
 * clicked point in map coordinates and finishes the sketch, so OnSketchCompleteAsync also runs for
 * a plain click. That handler reads the asset registration settings: with EditMultiSel it calls
 * SelectionTools.SelectAssets, otherwise AssetModule.SelectAsset for a single asset. It marks the
 * project dirty whenever those settings are available.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Info;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Entity;
using CyneTra.ModelModule;
using System.Threading.Tasks;

namespace CyneTra.ArcGISProUI
{
    internal class ToolsAssetSelect : MapTool
    {
        Geometry m_pCurrentPoint = null;
        public ToolsAssetSelect()
        {
            IsSketchTool = true;
            SketchType = SketchGeometryType.Rectangle;
            // Screen output mode means the rectangle reaches OnSketchCompleteAsync in client
            // coordinates, not map coordinates.
            SketchOutputMode = SketchOutputMode.Screen;
            Cursor = System.Windows.Input.Cursors.Arrow;
        }
        protected override Task OnToolActivateAsync(bool active)
        {
            DockPanePropertyViewModel.Show();
            return base.OnToolActivateAsync(active);
        }
        protected override void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null)
                return;
            QueuedTask.Run(() =>
            {
                // This point is stored for the click case, when the completed sketch is null or
                // empty.
                m_pCurrentPoint = MapView.Active.ClientToMap(e.ClientPoint);

                base.FinishSketchAsync();
            });
        }
        protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            if (AssetService.GetInstance() == null)
                return false;
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return false;
            AssetInfo pAssetInfo = null;
            // A click produces no rectangle, so the stored point is used instead of the sketch
            // geometry.
            if (geometry == null || geometry.IsEmpty)
            {
                if (pRegInfo.EditMultiSel)
                    await SelectionTools.SelectAssets(m_pCurrentPoint);
                else
                    pAssetInfo = await AssetModule.AssetModule.SelectAsset(m_pCurrentPoint, false, true);
            }
            else
            {
                if (pRegInfo.EditMultiSel)
                    await SelectionTools.SelectAssets(geometry);
                else
                    pAssetInfo = await AssetModule.AssetModule.SelectAsset(geometry, false, true);
            }
            if (pAssetInfo != null)
            {
                // The dock pane is shown on the WPF UI thread through the application dispatcher.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    DockPanePropertyViewModel.Show();
                });
            }

            ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
            return await base.OnSketchCompleteAsync(geometry);
        }
    }
}
