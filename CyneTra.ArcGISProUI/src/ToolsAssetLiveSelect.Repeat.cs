/*
 * Map tool that runs a live selection whose shape and result are carried by the LiveSelectInfo
 * held on the AssetService singleton. On activation, the sketch type is switched to match that
 * info's LiveSelectType, and pressing Escape marks the info canceled. For circle and line
 * selections, the finished sketch geometry is stored back on the info with Succeeded set. Point
 * and rectangle selections go to AssetModule.LiveSelectAsset instead, which receives the clicked
 * point when the sketch is null or empty.
 */
using System;
using System.Threading.Tasks;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using CyneTra.Core.Interface;
using CyneTra.Core.Info;
using CyneTra.Core.Exceptions;
using CyneTra.Core.Common;
using ArcGIS.Core.CIM;
using CyneTra.Application;
using CyneTra.AssetModule;
using static CyneTra.Application.ServiceModule;
using System.Windows.Input;
using System.Windows.Media;

namespace CyneTra.ArcGISProUI
{
    internal class ToolsAssetLiveSelect : MapTool
    {
        /// <summary>
        /// Most recently constructed instance of the tool. SetSketchType and OnToolMouseUp read and
        /// set the sketch type through it rather than through this.
        /// </summary>
        private static ToolsAssetLiveSelect m_pInstance;
        
        public ToolsAssetLiveSelect()
        {
            IsSketchTool = true;
            SketchType = ArcGIS.Desktop.Mapping.SketchGeometryType.Rectangle;
            SketchOutputMode = SketchOutputMode.Map;
            Cursor = Cursors.Arrow;
            m_pInstance = this;

        }

        /// <summary>
        /// Maps Point, Circle and Line to the matching sketch geometry. Any other value, Rectangle
        /// included, falls back to a rectangle sketch. Does nothing if no instance has been
        /// constructed yet.
        /// </summary>
        private void SetSketchType(LiveSelectType nSelectType)
        {
            if (m_pInstance == null) return;

            if (nSelectType == LiveSelectType.Point)
                m_pInstance.SketchType = ArcGIS.Desktop.Mapping.SketchGeometryType.Point;
            else if (nSelectType == LiveSelectType.Circle)
                m_pInstance.SketchType = ArcGIS.Desktop.Mapping.SketchGeometryType.Circle;
            else if (nSelectType == LiveSelectType.Line)
                m_pInstance.SketchType = ArcGIS.Desktop.Mapping.SketchGeometryType.Line;
            else
                m_pInstance.SketchType = ArcGIS.Desktop.Mapping.SketchGeometryType.Rectangle;
        }

        protected override Task OnToolActivateAsync(bool active)
        {
            
            LiveSelectInfo pLiveSelectInfo = AssetService.GetInstance().LiveSelectInfo;
            if (pLiveSelectInfo != null)
            {
                SetSketchType(pLiveSelectInfo.LiveSelectType);
            }

            return base.OnToolActivateAsync(active);
        }


        protected override void OnToolKeyUp(MapViewKeyEventArgs e)
        {
            // Escape only sets Canceled on the shared info. Other keys are ignored.
            if (e.Key == Key.Escape)
            {
                LiveSelectInfo pLiveSelectInfo = AssetService.GetInstance().LiveSelectInfo;
                if (pLiveSelectInfo != null)
                {
                    pLiveSelectInfo.Canceled = true;
                }
            }
        }


        Geometry m_pCurrentPoint = null;

        protected override void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
            if (MapView.Active == null) return;
            // Circle and line sketches skip the click capture and the forced finish, so releasing
            // the mouse does not end them. They complete through the normal sketch flow instead.
            if (m_pInstance != null && (m_pInstance.SketchType == ArcGIS.Desktop.Mapping.SketchGeometryType.Circle ||
                m_pInstance.SketchType == ArcGIS.Desktop.Mapping.SketchGeometryType.Line)) return;

            QueuedTask.Run(() =>
            {
                m_pCurrentPoint = MapView.Active.ClientToMap(e.ClientPoint);
                FinishSketchAsync();

            });
        }

        /// <summary>
        /// Called when the sketch finishes.
        /// </summary>
        /// <param name="geometry">The geometry created by the sketch.</param>
        /// <returns>A Task returning a Boolean indicating if the sketch complete event was successfully handled.</returns>
        protected override Task<bool> OnSketchCompleteAsync(Geometry geometry)
        {

            if (AssetService.GetInstance() != null)
            {
                LiveSelectInfo pLiveSelectInfo = AssetService.GetInstance().LiveSelectInfo;
                if (pLiveSelectInfo != null)
                {
                    // Example: with LiveSelectType.Circle, the drawn circle becomes ReturnObject
                    // and Succeeded is set to true, with no asset lookup at this point.
                    if (pLiveSelectInfo.LiveSelectType == LiveSelectType.Circle || pLiveSelectInfo.LiveSelectType == LiveSelectType.Line)
                    {
                        pLiveSelectInfo.ReturnObject = geometry;
                        pLiveSelectInfo.Succeeded = true;
                    }
                    else
                    {
                        // A plain click leaves the sketch null or empty, so the point stored at
                        // mouse-up is passed instead.
                        if (geometry == null || geometry.IsEmpty)
                            AssetModule.AssetModule.LiveSelectAsset(pLiveSelectInfo, m_pCurrentPoint);
                        else
                            AssetModule.AssetModule.LiveSelectAsset(pLiveSelectInfo, geometry);
                    }
                }
            }

            return base.OnSketchCompleteAsync(geometry);

        }
    }
}
