/*
 * Splits a subcatchment using a line sketch. A click while none is held selects the subcatchment
 * at the point, finishes the sketch and repeats the prompt when nothing was found. Completing a
 * sketch while one is held requests a red line overlay of the sketch and awaits SplitSubcathment
 * with the held subcatchment and the line. It then clears the selection and disposes the overlay
 * if one was created.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Controls;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.AssetModule;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.ModelModule;
using System;
using System.Runtime.CompilerServices;
using System.Threading.Tasks;
using HelperTools = CyneTra.AssetModule.GISTools;
using AssetModuleHelper = CyneTra.AssetModule.AssetModule;
using CyneTra.Core.Common;

namespace CyneTra.ArcGISProUI
{
    internal class ToolsAssetEditSplitSubcatch : MapTool
    {
        private MapPoint m_pCurrentPoint = null;
        /// <summary>
        /// Subcatchment chosen for splitting. A non-null value switches clicks from selecting to
        /// drawing the cutting line.
        /// </summary>
        private AssetInfo m_pSelectNodeInfo = null;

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
            ServiceModule.ShowMsg("Please select a subcatchment to split.");
            return base.OnToolActivateAsync(active);
        }

        protected override void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null)
                return;

            QueuedTask.Run(async () =>
            {
                MapPoint pt = MapView.Active.ClientToMap(e.ClientPoint);

                // Selection happens only while nothing is held; later clicks build the split line.
                if (m_pSelectNodeInfo == null)
                {
                    AssetInfo pAssetInfo = await AssetModuleHelper.SelectAsset(AssetIDType.Subcatchment, pt, true, true, true);
                    // Finishing here clears any sketch; completion has no effect when the lookup
                    // found nothing.
                    base.FinishSketchAsync();
                    m_pSelectNodeInfo = pAssetInfo;
                    // The prompt is repeated so the user knows the click selected nothing.
                    if (m_pSelectNodeInfo == null)
                        ServiceModule.ShowMsg("Please select a subcatchment to split.");
                }
            });
        }

        protected override async Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {
            // A completed sketch with no subcatchment held falls through to the base handler.
            if (m_pSelectNodeInfo != null)
            {
                IDisposable pObj = null;
                await QueuedTask.Run(async () =>
                {
                    QueuedTask.Run(async () =>
                    {
                        CIMSymbolReference pSymRef = SymbolFactory.Instance.ConstructLineSymbol(
                            ColorFactory.Instance.RedRGB, 1, SimpleLineStyle.Solid)?.MakeSymbolReference();
                        // pObj is assigned inside the lambda so the code after the split can
                        // dispose the overlay.
                        pObj = await AddOverlayAsync(geometry, pSymRef);
                    });
                });

                // The split receives the sketch geometry as drawn, with no snapping to nodes.
                await ModelModule.ModelModule.SplitSubcathment(m_pSelectNodeInfo, geometry);
                m_pSelectNodeInfo = null;
                // Disposing is skipped when no overlay was assigned.
                if (pObj != null)
                    pObj.Dispose();
            }

            return await base.OnSketchCompleteAsync(geometry);
        }

        protected override Task<bool> OnSketchCanceledAsync()
        {
            // Cancelling clears the selection, so the tool returns to choosing a subcatchment.
            m_pSelectNodeInfo = null;

            return base.OnSketchCanceledAsync();
        }
    }
}
