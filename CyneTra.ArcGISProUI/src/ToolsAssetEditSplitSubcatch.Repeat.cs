/*
 * Splits a subcatchment along a drawn line. A click while nothing is held selects the subcatchment
 * at the point and finishes any sketch. The next completed sketch is drawn as a red line overlay
 * while SplitSubcathment divides the held subcatchment with it. Afterwards the overlay is disposed
 * and the selection cleared, so the next click selects again.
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
using ArcGIS.Core.CIM;
using CyneTra.Core.Info;

namespace CyneTra.ArcGISProUI
{
    /// <summary>
    /// This tool provides the ability to split subcatchment feature.
    /// </summary>
    internal class ToolsAssetEditSplitSubcatch : MapTool
    {
        private MapPoint? m_pCurrentPoint = null;
        /// <summary>
        /// Subcatchment waiting to be split. While it is null, a click selects one instead of
        /// drawing.
        /// </summary>
        private AssetInfo? m_pSelectNodeInfo = null;

        public ToolsAssetEditSplitSubcatch()
        {
            IsSketchTool = true;
            UseSnapping = true;
            SketchType = SketchGeometryType.Line;
            SketchOutputMode = SketchOutputMode.Map;
            Cursor = System.Windows.Input.Cursors.Cross;
        }

        protected override Task OnToolActivateAsync(bool active)
        {
            CyneTra.Application.ServiceModule.ShowMsg("Please select a subcatchment to split.", Core.Common.MessageCategory.MessageBar);
            return base.OnToolActivateAsync(active);
        }

        protected override void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null) return;

            QueuedTask.Run(async () =>
            {
                // Convert the screen coordinates where the user clicked to map coordinates.
                var pt = MapView.Active.ClientToMap(e.ClientPoint);

                // Clicks while a subcatchment is held only add to the cutting line.
                if (m_pSelectNodeInfo == null)
                {
                    var pAssetInfo = await CyneTra.AssetModule.AssetModule.SelectAsset(AssetIDType.SubCatch, pt, true, true);
                    // The sketch is finished on selection. Completion ignores it if nothing was
                    // found, and otherwise splits with whatever the sketch held.
                    this.FinishSketchAsync();
                    m_pSelectNodeInfo = pAssetInfo;
                    if (m_pCurrentPoint == null) CyneTra.Application.ServiceModule.ShowMsg("Please select a subcatchment to split.", Core.Common.MessageCategory.MessageBar);
                }
            });
        }

        protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            // With no subcatchment held, the completed sketch goes straight to the base handler.
            if (m_pSelectNodeInfo != null)
            {
                IDisposable pObj = null;
                await QueuedTask.Run(async () =>
                {
                    var pSymRef = SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.RedRGB, 1, SimpleLineStyle.Solid).MakeSymbolReference();
                    // The overlay is created on the queued thread. pObj is captured so it can be
                    // disposed after the split.
                    pObj = await AddOverlayAsync(geometry, pSymRef, -1);
                });

                // The overlay task is awaited first, so the cutting line is on the map while the
                // split runs.
                await CyneTra.ModelModule.ModelModule.SplitSubcathment(m_pSelectNodeInfo, geometry);

                m_pSelectNodeInfo = null;
                // The selection is cleared and the overlay removed only after the split returns.
                if (pObj != null) pObj.Dispose();
            }

            return await base.OnSketchCompleteAsync(geometry);
        }

        protected override Task<bool> OnSketchCanceledAsync()
        {
            // Cancelling drops the selection, so the next click chooses a subcatchment again.
            m_pSelectNodeInfo = null;
            return base.OnSketchCanceledAsync();
        }
    }
}
