/*
 * Map tool that answers a pending live-selection request kept in AssetService's LiveSelectInfo.
 * Activation reads the requested LiveSelectType and sets the sketch shape to match. For point and
 * rectangle shapes, each mouse-up is marked handled so HandleMouseUpAsync maps the click and
 * finishes the sketch; line shapes complete through normal sketching. OnSketchCompleteAsync either
 * returns the drawn line itself or asks AssetModule.LiveSelectAsset to look up assets.
 * Deactivation, Escape or a canceled sketch flag an unfinished request as canceled.
 */
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Internal.Framework;
using ArcGIS.Desktop.Mapping;
using CyneTra.AssetModule;
using CyneTra.Application;
using CyneTra.Core.Info;
using System;
using System.Threading.Tasks;

namespace CyneTra.ArcGISProUI
{
    internal class ToolsAssetLiveSelect : MapTool
    {
        public ToolsAssetLiveSelect()
        {
            IsSketchTool = true;
            SketchType = SketchGeometryType.Rectangle;
            SketchOutputMode = SketchOutputMode.Map;
            Cursor = System.Windows.Input.Cursors.Arrow;
            UseSnapping = true;
            // Kept statically so SetSketchType changes the sketch type of the most recently
            // constructed instance.
            m_pInstance = this;
        }

        private static ToolsAssetLiveSelect m_pInstance;
        private ArcGIS.Core.Geometry.Geometry m_pCurrentPoint = null;
        /// <summary>
        /// LST_POINT maps to Point, LST_LINE to Line, LST_SEGMENT to LineSegment, and every other
        /// value to Rectangle; nothing happens until an instance exists.
        /// </summary>
        private void SetSketchType(CyneTra.Core.Info.LiveSelectType nSelectType)
        {
            if (m_pInstance == null) return;
            if (nSelectType == CyneTra.Core.Info.LiveSelectType.LST_POINT)
                m_pInstance.SketchType = SketchGeometryType.Point;
            else if (nSelectType == CyneTra.Core.Info.LiveSelectType.LST_LINE)
                m_pInstance.SketchType = SketchGeometryType.Line;
            else if (nSelectType == CyneTra.Core.Info.LiveSelectType.LST_SEGMENT)
                m_pInstance.SketchType = SketchGeometryType.LineSegment;
            else
                m_pInstance.SketchType = SketchGeometryType.Rectangle;
        }
        protected override System.Threading.Tasks.Task OnToolActivateAsync(bool active)
        {
            var liveSelectInfo = CyneTra.Application.AssetService.GetInstance().LiveSelectInfo;
            GraphWorkspaceService.TraceSelection(
                $"ToolsAssetLiveSelect.OnToolActivateAsync. active={active}, " +
                $"liveSelectType={liveSelectInfo?.LiveSelectType.ToString() ?? "<null>"}.");
            // Without a pending request, the previously set sketch type, or Rectangle from the
            // constructor, stays in effect.
            if (liveSelectInfo != null)
            {
                SetSketchType(liveSelectInfo.LiveSelectType);
            }
            return base.OnToolActivateAsync(active);
        }

        protected override System.Threading.Tasks.Task OnToolDeactivateAsync(bool hasMapViewChanged)
        {
            CancelPendingSelection("tool deactivated");
            return base.OnToolDeactivateAsync(hasMapViewChanged);
        }

        protected override void OnToolKeyDown(MapViewKeyEventArgs e)
        {
            GraphWorkspaceService.TraceSelection(
                $"ToolsAssetLiveSelect.OnToolKeyDown. key={e.Key}.");
            if (e.Key != System.Windows.Input.Key.Escape)
                return;

            // Only Escape is marked handled; every other key passes through untouched.
            e.Handled = true;
            CancelPendingSelection("Escape key down");
        }

        protected override void OnToolKeyUp(MapViewKeyEventArgs e)
        {
            GraphWorkspaceService.TraceSelection(
                $"ToolsAssetLiveSelect.OnToolKeyUp. key={e.Key}.");
            // Escape also cancels on key-up. A repeated call only sets Canceled to true again and
            // writes another trace.
            if (e.Key == System.Windows.Input.Key.Escape)
            {
                CancelPendingSelection("Escape key up");
            }
        }

        protected override System.Threading.Tasks.Task<bool> OnSketchCanceledAsync()
        {
            CancelPendingSelection("sketch canceled");
            return base.OnSketchCanceledAsync();
        }

        /// <summary>
        /// Does nothing when there is no service or request, or when the request already succeeded.
        /// This way a finished selection is never turned into a canceled one by a later
        /// deactivation or Escape.
        /// </summary>
        private static void CancelPendingSelection(string source)
        {
            var liveSelectInfo = CyneTra.Application.AssetService.GetInstance()?.LiveSelectInfo;
            if (liveSelectInfo == null || liveSelectInfo.Succeeded)
                return;

            liveSelectInfo.Canceled = true;
            GraphWorkspaceService.TraceSelection(
                "ToolsAssetLiveSelect selection canceled. source=" + source + ".");
        }

        // 지점 선택도 Mouse-Up으로 처리 할 수 있도록 오버라이드
        protected override void OnToolMouseUp(MapViewMouseButtonEventArgs e)
        {
            GraphWorkspaceService.TraceSelection(
                $"ToolsAssetLiveSelect.OnToolMouseUp. mapViewActive={MapView.Active != null}, " +
                $"sketchType={m_pInstance?.SketchType.ToString() ?? "<null>"}, " +
                $"handledBefore={e.Handled}, " +
                $"clientPoint={e.ClientPoint}.");

            if (MapView.Active == null)
                return;

            // 도형 선택인 경우 OnSketchComplete 에서 처리
            if (m_pInstance != null && (m_pInstance.SketchType == SketchGeometryType.LineSegment || m_pInstance.SketchType == SketchGeometryType.Line))
                return;

            // 선택을 원하는 자산 정보만 Mouse-Up 이벤트에 대해 Handled = true 처리
            e.Handled = true;
        }

        // 지점 선택도 Mouse-Up으로 처리 할 수 있도록 오버라이드
        protected override async System.Threading.Tasks.Task HandleMouseUpAsync(MapViewMouseButtonEventArgs e)
        {
            GraphWorkspaceService.TraceSelection(
                "ToolsAssetLiveSelect.HandleMouseUpAsync started. " +
                $"mapViewActive={MapView.Active != null}, " +
                $"clientPoint={e.ClientPoint}.");
            if (MapView.Active == null)
                return;

            // Awaited so the point is stored before FinishSketchAsync runs and
            // OnSketchCompleteAsync reads it.
            m_pCurrentPoint = await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                return MapView.Active.ClientToMap(e.ClientPoint);
            });
            GraphWorkspaceService.TraceSelection(
                $"ToolsAssetLiveSelect.HandleMouseUpAsync mapped point. " +
                $"isNull={m_pCurrentPoint == null}.");

            // Finishing a point or rectangle sketch here brings control to OnSketchCompleteAsync;
            // a click without a drag can arrive there empty, hence the stored point.
            await FinishSketchAsync();
            GraphWorkspaceService.TraceSelection(
                "ToolsAssetLiveSelect.HandleMouseUpAsync FinishSketchAsync completed.");
        }

        protected override async System.Threading.Tasks.Task<bool> OnSketchCompleteAsync(ArcGIS.Core.Geometry.Geometry geometry)
        {
            GraphWorkspaceService.TraceSelection(
                $"ToolsAssetLiveSelect.OnSketchCompleteAsync started. geometryNull={geometry == null}, " +
                $"geometryEmpty={geometry?.IsEmpty.ToString() ?? "<null>"}.");
            // Live 선택으로 자산 조회
            if (CyneTra.Application.AssetService.GetInstance() != null)
            {
                // LiveSelectInfo
                var liveSelectInfo = CyneTra.Application.AssetService.GetInstance().LiveSelectInfo;
                // Without a request object nothing is recorded, and the finishing trace reports
                // nulls.
                if (liveSelectInfo != null)
                {
                    // 지하 배관 정보 선택이면 Geometry 개체 전달
                    if (liveSelectInfo.LiveSelectType == LiveSelectType.LST_LINE ||
                        liveSelectInfo.LiveSelectType == LiveSelectType.LST_SEGMENT)
                    {
                        // For line requests the drawn geometry itself is the answer, so no asset
                        // lookup runs and the request is marked succeeded directly.
                        liveSelectInfo.ReturnObject = geometry;
                        liveSelectInfo.Succeeded = true;
                    }
                    else
                    {
                        // 선택 모드 별로 망과 자산 정보를 조회하여 반환됨
                        if (geometry == null || geometry.IsEmpty)
                            AssetModule.AssetModule.LiveSelectAsset(liveSelectInfo, m_pCurrentPoint);
                        else
                            AssetModule.AssetModule.LiveSelectAsset(liveSelectInfo, geometry);
                    }
                }
            }
            // Read again after the work so the trace shows whatever the lookup or the line branch
            // wrote to the request.
            var liveSelectInfoResult = CyneTra.Application.AssetService.GetInstance()?.LiveSelectInfo;
            GraphWorkspaceService.TraceSelection(
                "ToolsAssetLiveSelect.OnSketchCompleteAsync finished. " +
                $"succeeded={liveSelectInfoResult?.Succeeded.ToString() ?? "<null>"}, " +
                $"canceled={liveSelectInfoResult?.Canceled.ToString() ?? "<null>"}, " +
                $"returnType={liveSelectInfoResult?.ReturnObject?.GetType().FullName ?? "<null>"}.");

            return await base.OnSketchCompleteAsync(geometry);
        }
    }
}
