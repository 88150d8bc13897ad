/*
 * Provides the geometry and map helpers for the GISTools partial class: reactivating all model
 * elements, clearing the map selection, reading the pipe layer's WKID, projecting points to WGS84,
 * splitting polylines and polygons, sampling raster elevations, measuring distances, snapping link
 * vertex lists to node coordinates and finding midpoints. Projection, spatial reference reads and
 * selection changes run inside QueuedTask.Run. The split helpers form a chain: SplitWithPoint
 * wraps SplitWithPoints, which repeatedly calls SplitAtPoint, a wrapper over
 * GeometryEngine.SplitAtPoint. The InsertNodePoints overloads take node coordinates either from a
 * prebuilt dictionary or from GetNodePoint lookups, and all of them use IsPointsOverlapped to
 * choose between snapping an end vertex and adding a new one.
 */
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.GraphTree;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using RBush;

namespace CyneTra.AssetModule
{
    public partial class GISTools
    {
        #region 打开所有图层管线拓扑

        /// <summary>
        /// Activate All 
        /// </summary>
        public static void ActivateAll()
        {
            // Nothing is activated without a registered asset set, and the dirty flag is left
            // untouched in that case.
            CyneTra.Core.Info.AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return;
            WaterModelInfo pWaterModel = null;
            SWMMModelInfo pSWMMModel = null;
            // The asset set's type selects exactly one model to activate: the water distribution
            // model or the SWMM model, never both.
            if (pAssetRegInfo.IsWater() == true)
            {
                pWaterModel = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                // A missing model returns before RefreshActiveStatus and the dirty flag, so
                // neither runs unless a model's ActivateAll was called.
                if (pWaterModel == null) return;
                pWaterModel.ActivateAll();            
            }
            else
            {
                pSWMMModel = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModel == null) return;
                pSWMMModel.ActivateAll();
            }
            // Runs only after the chosen model's ActivateAll, so it sees the activated state; the
            // data is then flagged as modified.
            RefreshActiveStatus();
            //设置资产服务集数据已修改
            AssetService.GetInstance().IsDigitalTwinDirty = true;
        }


        #endregion


        #region 取消要素选择

        /// <summary>
        /// 取消所有要素选择
        /// </summary>
        public static void ClearSelection()
        {
            // The queued task is not awaited, so the method returns before the selection is
            // cleared, and exceptions raised inside the lambda stay in the task rather than
            // reaching this catch.
            try
            {
                QueuedTask.Run(() =>
                {
                    if (MapView.Active.Map != null)
                    {
                        // Passing no selection set with the New combination method replaces the
                        // current selection with an empty one, which deselects features across the
                        // map.
                        MapView.Active.Map.SetSelection(null, SelectionCombinationMethod.New);
                    }
                }, TaskCreationOptions.None);
            }
            catch
            {
                //忽略错误处理
            }
        }

        #endregion


        #region 坐标系和几何分割计算

        /// <summary>
        /// Returns the WKID of the pipe layer's spatial reference; 0 stands for no pipe layer, no
        /// spatial reference, or an exception while reading it.
        /// </summary>
        public async static Task<int> GetSpatialReferenceWkidAsync()
        {
            int nWkid = 0;
            FeatureLayer pAssetLayer = AssetModule.GetPipeLayer();
            if (pAssetLayer == null) return nWkid;

            // GetSpatialReference is called on the queued task; nWkid is captured by the lambda,
            // written there and read only after the await finishes.
            await QueuedTask.Run(() =>
            {
                try
                {
                    var nSpatialReference = pAssetLayer.GetSpatialReference();
                    if (nSpatialReference != null)
                    {
                        nWkid = nSpatialReference.Wkid;
                    }
                }
                catch
                {
                    // Failures collapse to the same 0 sentinel as a missing layer, so callers
                    // check a single value.
                    nWkid = 0;
                }
            }, TaskCreationOptions.None);

            return nWkid;
        }

        /// <summary>
        /// 获取经纬度坐标
        /// </summary>
        /// <param name="rX"></param>
        /// <param name="rY"></param>
        /// <returns></returns>
        public async static Task<MapPoint> GetLonLatPoint(double rX, double rY)
        {
            MapPoint pPt;
            // The raw coordinates are taken to be in the active map's spatial reference. Without
            // an active view the point has no spatial reference, and the overload below also
            // returns null when no view is active.
            if (MapView.Active != null) pPt = MapPointBuilderEx.CreateMapPoint(rX, rY, MapView.Active.Map.SpatialReference);
            else pPt = MapPointBuilderEx.CreateMapPoint(rX, rY, null);
            if (pPt == null) return null;
            return await GetLonLatPoint(pPt);
        }

        /// <summary>
        /// 获取经纬度坐标
        /// </summary>
        /// <param name="pPt"></param>
        /// <returns></returns>
        public async static Task<MapPoint> GetLonLatPoint(MapPoint pPt)
        {
            try
            {
                MapView activeMapView = MapView.Active;
                // An active map view is required here even though projection itself does not use
                // it; without one the result is null.
                if (activeMapView == null) return null;
                MapPoint projectedXY = null;
                await QueuedTask.Run(() =>
                {
                    // A point with no spatial reference cannot be projected, so projectedXY stays
                    // null. Otherwise the WGS84 result holds longitude in X and latitude in Y; the
                    // "as" cast yields null if the engine returns something other than a point.
                    if (pPt.SpatialReference != null) projectedXY = GeometryEngine.Instance.Project(pPt, SpatialReferences.WGS84) as MapPoint;
                }, TaskCreationOptions.None);
                return projectedXY;
            }
            catch (Exception)
            {
                // Any exception, including one from Project, is reported to the caller only as a
                // null point.
                return null;
            }
        }

        /// <summary>
        /// 通过一个点切分Polyline
        /// </summary>
        /// <param name="pPolyline"></param>
        /// <param name="pSplitPt"></param>
        /// <returns></returns>
        public static List<Polyline> SplitWithPoint(Polyline pPolyline, MapPoint pSplitPt)
        {
            // Wraps the single point in a list so both entry points share one splitting path and
            // the same null-on-failure rules.
            return SplitWithPoints(pPolyline, new List<MapPoint> { pSplitPt });
        }

        /// <summary>
        /// 通过多个多个点切分Polyline
        /// </summary>
        /// <param name="pPolyline"></param>
        /// <param name="pSplitPts"></param>
        /// <returns></returns>
        public static List<Polyline> SplitWithPoints(Polyline pPolyline, List<MapPoint> pSplitPts)
        {
            // A null or empty point list returns null rather than the unsplit line, so callers
            // must treat null as "no pieces".
            if (pSplitPts == null || pSplitPts.Count == 0) return null;
            List<Polyline> retPolylines = new List<Polyline>();
            try
            {
                //先进行第一次切分
                Polyline pLine1 = null;
                Polyline pLine2 = null;
                // The first point must split the original line; if that split fails, the whole
                // call returns null and later points are never tried.
                if (SplitAtPoint(pPolyline, pSplitPts[0], out pLine1, out pLine2, false) == false) return null;
                retPolylines.Add(pLine1);
                retPolylines.Add(pLine2);

                //循环进行其它点切分
                for (int i = 1; i < pSplitPts.Count; i++)
                {
                    for (int j = 0; j < retPolylines.Count; j++)
                    {
                        if (retPolylines[j] == null) continue;
                        // Each later point goes to the first piece within 0.01 map units of it.
                        // The break means a point splits at most one piece, and a point near no
                        // piece is skipped without any signal.
                        if (GeometryEngine.Instance.Distance(pSplitPts[i], retPolylines[j]) < 0.01)
                        {
                            Polyline pNewLine1 = null;
                            Polyline pNewLine2 = null;
                            // If the engine does not split this piece, it stays as it was and the
                            // point is dropped; the break still applies.
                            if (SplitAtPoint(retPolylines[j], pSplitPts[i], out pNewLine1, out pNewLine2, false))
                            {
                                // The split piece keeps its slot and its second half goes to the
                                // end, so list order is not order along the line. If the first
                                // split gives [L1, L2] and the next point falls on L1, the list
                                // becomes [L1a, L2, L1b].
                                retPolylines[j] = pNewLine1;
                                retPolylines.Add(pNewLine2);
                            }
                            break;
                        }
                    }
                }
            }
            catch (Exception)
            {
                // An exception from the engine discards every piece built so far.
                return null;
            }
            return retPolylines;
        }


        /// <summary>
        /// 获取Z Mark坐标
        /// </summary>
        /// <param name="raster"></param>
        /// <param name="pPt"></param>
        /// <param name="rRasterWidth"></param>
        /// <param name="rRasterHeight"></param>
        /// <param name="rDefault"></param>
        /// <returns></returns>
        public static double GetPointElevation(Raster raster, MapPoint pPt, double rRasterWidth, double rRasterHeight, double rDefault = 0)
        {
            // Stays at rDefault when the pixel is out of range; otherwise it is replaced by the
            // rounded pixel value.
            double rPtZ = rDefault;

            // The point must be in the raster's map coordinates. Pixel indices outside 0..width-1 or
            // 0..height-1 leave rDefault.
            Tuple<int, int> ptXY = raster.MapToPixel(pPt.X, pPt.Y);
            // The width and height come from the caller, not from the raster, so they must match
            // this raster's pixel dimensions for the bounds check to hold.
            if (ptXY.Item1 >= 0 && ptXY.Item2 >= 0 && ptXY.Item1 < rRasterWidth && ptXY.Item2 < rRasterHeight)
            {
                rPtZ = Convert.ToDouble(raster.GetPixelValue(0, ptXY.Item1, ptXY.Item2));
                rPtZ = Math.Round(rPtZ, 2);
            }
            return rPtZ;
        }

        /// <summary>
        ///  Split a input polyline into ends at the input point.
        /// </summary>
        /// <param name="pPolyline"></param>
        /// <param name="pSplitPt"></param>
        /// <param name="pLine1"></param>
        /// <param name="pLine2"></param>
        /// <param name="bProjectOnto"></param>
        /// <returns></returns>
        public static bool SplitAtPoint(Polyline pPolyline, MapPoint pSplitPt, out Polyline pLine1, out Polyline pLine2, bool bProjectOnto = false)
        {
            // Both outputs are null on every false return, so callers can test either one.
            pLine1 = null;
            pLine2 = null;

            // out参数
            int partIndex = 0;
            int segmentIndex = 0;
            bool isRightSideNew = false;

            // createPart is true, so a successful split starts a new part at the split vertex;
            // this is why the checks below expect at least two parts and use partIndex to tell the
            // two sides apart.
            var splitLines = GeometryEngine.Instance.SplitAtPoint(pPolyline, pSplitPt, bProjectOnto, true, out isRightSideNew, out partIndex, out segmentIndex);

            // The engine's first out flag is false when no split took place, for example when the
            // point does not lie on the line under the chosen projectOnto setting.
            if (isRightSideNew == false)
            {
                return false;
            }

            if (splitLines == null) return false;
            // With fewer than two parts there is no separate piece on each side of the point, so
            // there is nothing to return.
            if (splitLines.PartCount < 2) return false;

            List<MapPoint> vMapPoint1 = new List<MapPoint>();
            List<MapPoint> vMapPoint2 = new List<MapPoint>();

            // Parts before partIndex feed the first line and the rest feed the second. Each part
            // adds its first segment's start point and then every segment's end point, turning
            // segments back into vertices: segments a→b and b→c give [a, b, c].
            for (int i = 0; i < splitLines.PartCount; i++)
            {
                ReadOnlySegmentCollection collection = splitLines.Parts[i];
                for (int j = 0; j < collection.Count; j++)
                {
                    if (i < partIndex)
                    {
                        if (j == 0)
                        {
                            vMapPoint1.Add(collection[j].StartPoint);
                        }
                        vMapPoint1.Add(collection[j].EndPoint);
                    }
                    else
                    {
                        if (j == 0)
                        {
                            vMapPoint2.Add(collection[j].StartPoint);
                        }
                        vMapPoint2.Add(collection[j].EndPoint);
                    }
                }
            }

            // Each side is rebuilt from one flat vertex list, so if a side held several parts,
            // they are joined end to start into a single path.
            pLine1 = PolylineBuilderEx.CreatePolyline(vMapPoint1);
            pLine2 = PolylineBuilderEx.CreatePolyline(vMapPoint2);
            return true;
        }

        /// <summary>
        ///  Cut a Polygon shape into two by a line
        /// </summary>
        /// <param name="pPolygon"></param>
        /// <param name="pSplitLine"></param>
        /// <param name="pPolygon1"></param>
        /// <param name="pPolygon2"></param>
        /// <returns></returns>
        public static bool SplitAtLine(Polygon pPolygon, Polyline pSplitLine, out Polygon pPolygon1, out Polygon pPolygon2)
        {
            //初始化
            pPolygon1 = null;
            pPolygon2 = null;

            try
            {
                // Cut returns the pieces on each side of the cutter; exactly two are required, so
                // a cutter that misses the polygon or yields three or more pieces returns false.
                var geometryCollection = GeometryEngine.Instance.Cut(pPolygon, pSplitLine);
                if (geometryCollection == null) return false;
                if (geometryCollection.Count != 2) return false;

                // The casts expect the engine's pieces to be polygons, which is what cutting a
                // polygon produces.
                pPolygon1 = (Polygon)geometryCollection[0];
                pPolygon2 = (Polygon)geometryCollection[1];
                return true;
            }
            catch(Exception ex)
            {
                // Failures are shown to the user through ShowMsg and then reported as false with
                // both outputs null.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error, null);
                return false;
            }
        }

        /// <summary>
        /// Insert a node/vertex point into the input polyline to produce a new polyline
        /// </summary>
        /// <param name="pPolyline"></param>
        /// <param name="pSplitPt"></param>
        /// <param name="pNewLine"></param>
        /// <param name="bProjectOnto"></param>
        /// <returns></returns>
        public static bool InsertAPoint(Polyline pPolyline, MapPoint pSplitPt, out Polyline pNewLine, bool bProjectOnto = false)
        {
            // The output starts as the input line, so on every false return the caller gets the
            // original line back unchanged.
            pNewLine = pPolyline;
            int pointCount = pNewLine.PointCount;

            //out参数用于处理拆分的输出引用
            int partIndex = 0;
            int segmentIndex = 0;
            bool isRightSideNew = false;
            // Uses the same engine call and the same failure checks as SplitAtPoint, but only to
            // place a vertex at the point.
            var splitLines = GeometryEngine.Instance.SplitAtPoint(pPolyline, pSplitPt, bProjectOnto, true, out isRightSideNew, out partIndex, out segmentIndex);

            if (isRightSideNew == false)
            {
                return false;
            }

            if (splitLines == null) return false;
            if (splitLines.PartCount < 2) return false;

            List<MapPoint> vMapPoint1 = new List<MapPoint>();
            // Same walk as in SplitAtPoint, except both branches append to one list, so the parts
            // are joined back into one path. The split vertex ends one part and starts the next,
            // so it appears at both positions in the list.
            for (int i = 0; i < splitLines.PartCount; i++)
            {
                ReadOnlySegmentCollection collection = splitLines.Parts[i];
                for (int j = 0; j < collection.Count; j++)
                {
                    if (i < partIndex)
                    {
                        if (j == 0)
                        {
                            vMapPoint1.Add(collection[j].StartPoint);
                        }
                        vMapPoint1.Add(collection[j].EndPoint);
                    }
                    else
                    {
                        if (j == 0)
                        {
                            vMapPoint1.Add(collection[j].StartPoint);
                        }
                        vMapPoint1.Add(collection[j].EndPoint);
                    }
                }
            }
            pNewLine = PolylineBuilderEx.CreatePolyline(vMapPoint1);
            return true;
        }

        /// <summary>
        /// 获取两点间的距离
        /// </summary>
        /// <param name="pPt1"></param>
        /// <param name="pPt2"></param>
        /// <returns></returns>
        public static double GetDistance(Vertix pPt1, MapPoint pPt2)
        {
            // Plain 2D Euclidean distance in the coordinates' own units, with Z ignored and no
            // spatial reference check. A null input returns 0, the same value as two coincident
            // points; (0,0) and (3,4) give 5.
            if (pPt1 == null || pPt2 == null) return 0;
            return Math.Sqrt((pPt2.X - pPt1.X) * (pPt2.X - pPt1.X) + (pPt2.Y - pPt1.Y) * (pPt2.Y - pPt1.Y));
        }

        /// <summary>
        ///  get distance bettwen two Point
        /// </summary>
        /// <param name="pPt1"></param>
        /// <param name="pPt2"></param>
        /// <returns></returns>
        public static double GetDistance(MapPoint pPt1, MapPoint pPt2)
        {
            // Same 2D formula as the Vertix overload, with the same 0-on-null result.
            if (pPt1 == null || pPt2 == null) return 0;
            return Math.Sqrt((pPt2.X - pPt1.X) * (pPt2.X - pPt1.X) + (pPt2.Y - pPt1.Y) * (pPt2.Y - pPt1.Y));
        }

        /// <summary>
        /// get shortest distance bettwen pont0 and pont1 or pont2
        /// </summary>
        /// <param name="pPt0"></param>
        /// <param name="pPt1"></param>
        /// <param name="pPt2"></param>
        /// <returns></returns>
        public static double GetDistance(MapPoint pPt0, MapPoint pPt1, MapPoint pPt2)
        {
            // Returns the smaller distance from pPt0 to pPt1 or to pPt2. With pPt0 (0,0), pPt1
            // (3,4) and pPt2 (1,0) the result is 1. A null pPt2 leaves only the distance to pPt1.
            double retdist = 0;
            if (pPt0 == null || pPt1 == null) return retdist;
            retdist = GetDistance(pPt0, pPt1);

            if (pPt2 == null) return retdist;
            double dist2 = GetDistance(pPt0, pPt2);
            if (dist2 < retdist) retdist = dist2;
            return retdist;
        }

        /// <summary>
        /// 获取两个几何对象之间的最近距离
        /// </summary>
        /// <param name="pGeo1"></param>
        /// <param name="pGeo2"></param>
        /// <returns></returns>
        public static double GetDistance(Geometry pGeo1, Geometry pGeo2)
        {

            if (pGeo1 == null || pGeo2 == null) return 0;
            // The engine reports 0 for touching or overlapping geometries too, so 0 does not by
            // itself mean that an argument was null.
            return GeometryEngine.Instance.Distance(pGeo1, pGeo2);
        }

        /// <summary>
        ///  if input point is close (less than the buffer) to the line's end node, close means the shortest distance. if close, return the nodeposition .
        /// </summary>
        /// <param name="pPt"></param>
        /// <param name="pLine"></param>
        /// <param name="rDistBuffer"></param>
        /// <returns></returns>
        public static NodePosition CloseToLineEnds(Geometry pPt, object pLine, double rDistBuffer)
        {
            if (pLine == null || pPt == null) return NodePosition.Null;
            if (pPt is MapPoint == false) return NodePosition.Null;
            if (pLine is Polyline == false) return NodePosition.Null;


            // Points spans every part, so index 0 is the start of the first part and the last
            // index is the end of the last part.
            ReadOnlyPointCollection pPointArray = ((Polyline)pLine).Points;
            if (pPointArray == null || pPointArray.Count < 2) return NodePosition.Null;

            double dist1 = GetDistance((MapPoint)pPt, pPointArray[0]);
            double dist2 = GetDistance((MapPoint)pPt, pPointArray[pPointArray.Count - 1]);
            // Only the nearer end is tested, since the farther end cannot be inside the buffer
            // when the nearer one is not. Ties go to Start, and the buffer is inclusive: distances
            // 2 and 5 with a buffer of 3 give Start.
            if (dist1 <= dist2)
            {
                if (dist1 <= rDistBuffer) return NodePosition.Start;
            }
            else
            {
                if (dist2 <= rDistBuffer) return NodePosition.End;
            }
            return NodePosition.Null;
        }

        /// <summary>
        /// remove the z attribute of the input geometry
        /// </summary>
        /// <param name="pGeo"></param>
        /// <returns></returns>
        public static Geometry DisableZAware(Geometry pGeo)
        {
            if (pGeo == null) return null;
            // A geometry without Z is returned as the same instance, not as a copy.
            if (pGeo.HasZ == false) return pGeo;
            if (pGeo.GeometryType == GeometryType.Point)
            {
                MapPoint pPt = (MapPoint)pGeo;
                // The point is rebuilt from X, Y and spatial reference alone, so Z and any M value
                // are dropped.
                MapPointBuilderEx pPtBuilder = new MapPointBuilderEx(pPt.X, pPt.Y, pPt.SpatialReference);
                return pPtBuilder.ToGeometry();
            }
            else if (pGeo.GeometryType == GeometryType.Polyline)
            {
                // The builder copies the polyline, and turning HasZ off removes Z from every
                // vertex.
                PolylineBuilderEx pPtBuilder = new PolylineBuilderEx((Polyline)pGeo);
                pPtBuilder.HasZ = false;
                return pPtBuilder.ToGeometry();
            }
            else if (pGeo.GeometryType == GeometryType.Polygon)
            {
                PolygonBuilderEx pPtBuilder = new PolygonBuilderEx((Polygon)pGeo);
                pPtBuilder.HasZ = false;
                return pPtBuilder.ToGeometry();
            }
            else
            {
                // Other geometry types, such as multipoints or envelopes, are returned with their
                // Z values kept.
                return pGeo;
            }
        }
        /// <summary>
        /// 通过关联编号找到结点位置
        /// </summary>
        /// <param name="sAssetID"></param>
        /// <param name="pWaterModel"></param>
        /// <returns></returns>
        public static MapPoint GetNodePoint(string sAssetID, WaterModelInfo pWaterModel)
        {
            // Searches junctions, then tanks, then reservoirs, and returns the first AssetId
            // match. An id present in more than one collection resolves to the junction. The
            // returned point carries no spatial reference, and pWaterModel must not be null.
            CyneTra.Core.Water.Junction pJunction = null;
            if (pWaterModel.Junctions != null)
            {
                pJunction = pWaterModel.Junctions.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pJunction != null)
                {
                    return MapPointBuilderEx.CreateMapPoint(pJunction.X, pJunction.Y);
                }
            }

            Tank pTank = null;
            if (pWaterModel.Tanks != null)
            {
                pTank = pWaterModel.Tanks.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pTank != null)
                {
                    return MapPointBuilderEx.CreateMapPoint(pTank.X, pTank.Y);
                }
            }
            Reservoir pReservoir = null;
            if (pWaterModel.Reservoirs != null)
            {
                pReservoir = pWaterModel.Reservoirs.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pReservoir != null)
                {
                    return MapPointBuilderEx.CreateMapPoint(pReservoir.X, pReservoir.Y);
                }
            }
            // Null means no junction, tank or reservoir has this AssetId; callers then skip that
            // end of the link.
            return null;
        }
        /// <summary>
        /// 通过关联编号找到结点位置
        /// </summary>
        /// <param name="sAssetID"></param>
        /// <param name="pModelInfo"></param>
        /// <returns></returns>
        public static MapPoint GetNodePoint(string sAssetID, SWMMModelInfo pModelInfo)
        {

            // Searches junctions, then outfalls, then dividers, then storages; the first AssetId
            // match wins and the point carries no spatial reference.
            if (pModelInfo.Junctions != null)
            {
                CyneTra.Core.SWMM.Junction pJunction = null;
                pJunction = pModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pJunction != null)
                {
                    return MapPointBuilderEx.CreateMapPoint(pJunction.X, pJunction.Y);
                }
            }

            if (pModelInfo.Outfalls != null)
            {
                Outfall pOutfall = null;
                pOutfall = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pOutfall != null)
                {
                    return MapPointBuilderEx.CreateMapPoint(pOutfall.X, pOutfall.Y);
                }
            }

            if (pModelInfo.Dividers != null)
            {
                Divider pDivider = null;
                pDivider = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pDivider != null)
                {
                    return MapPointBuilderEx.CreateMapPoint(pDivider.X, pDivider.Y);
                }
            }

            if (pModelInfo.Storages != null)
            {
                Storage pStorage = null;
                pStorage = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pStorage != null)
                {
                    return MapPointBuilderEx.CreateMapPoint(pStorage.X, pStorage.Y);
                }
            }
            return null;
        }
        /// <summary>
        /// 插入结点的位置
        /// </summary>
        /// <param name="pLink"></param>
        /// <param name="pWaterModel"></param>
        /// <param name="pNodeDict"></param>
        public static void InsertNodePoints(ILink pLink, WaterModelInfo pWaterModel, Dictionary<string, Node> pNodeDict)
        {
            // Node coordinates come from pNodeDict keyed by node id. A missing or empty id, or one
            // not in the dictionary, leaves that end of the link untouched.
            if (!String.IsNullOrEmpty(pLink.FromNodeId) && pNodeDict.ContainsKey(pLink.FromNodeId))
            {
                Node pNode = pNodeDict[pLink.FromNodeId];
                // Node vertices always get Z = 0, whatever Z the node or the existing vertices
                // have.
                Vertix pPt = new Vertix(pNode.Point.X, pNode.Point.Y, 0);
                int nPointCount = 0;
                if (pLink.Points != null) nPointCount = pLink.Points.Count;
                // A null or empty vertex list is replaced with a new list holding only the from
                // node.
                if (nPointCount < 1)
                {
                    pLink.Points = new List<Vertix>();
                    pLink.Points.Insert(0, pPt);
                }
                else
                {
                    // A first vertex within 0.001 of the node is snapped to the node's exact
                    // coordinates; otherwise the node is prepended, so the link ends up starting
                    // at the node either way.
                    if (IsPointsOverlapped(pLink.Points[0], pPt))
                        pLink.Points[0] = pPt;
                    else
                        pLink.Points.Insert(0, pPt);
                }

            }
            if (!String.IsNullOrEmpty(pLink.ToNodeId) && pNodeDict.ContainsKey(pLink.ToNodeId))
            {
                Node pNode = pNodeDict[pLink.ToNodeId];
                Vertix pPt = new Vertix(pNode.Point.X, pNode.Point.Y, 0);
                int nPointCount = 0;
                if (pLink.Points != null) nPointCount = pLink.Points.Count;
                // An empty list here means the from node was not found, so the list gets the to
                // node alone.
                if (nPointCount < 1)
                {
                    pLink.Points = new List<Vertix>();
                    pLink.Points.Add(pPt);
                }
                else if (nPointCount < 2)
                {
                    pLink.Points.Add(pPt);
                }
                else
                {
                    // With two or more vertices, the last one is snapped to the node when within
                    // 0.001; otherwise the node is appended.
                    if (IsPointsOverlapped(pLink.Points[nPointCount - 1], pPt))
                        pLink.Points[nPointCount - 1] = pPt;
                    else
                        pLink.Points.Add(pPt);
                }

            }
        }

        /// <summary>
        /// 插入结点的位置
        /// </summary>
        /// <param name="pLink"></param>
        /// <param name="pWaterModel"></param>
        public static void InsertNodePoints(ILink pLink, WaterModelInfo pWaterModel)
        {
            // Coordinates come from GetNodePoint searches of the water model's node collections;
            // an end whose id matches no node is left as it is.
            MapPoint fromPt = GetNodePoint(pLink.FromNodeId, pWaterModel);
            if (fromPt != null)
            {
                Vertix pPt = new Vertix(fromPt.X, fromPt.Y, 0);
                int nPointCount = 0;
                if (pLink.Points != null) nPointCount = pLink.Points.Count;
                if (nPointCount < 1)
                {
                    pLink.Points = new List<Vertix>();
                    pLink.Points.Insert(0, pPt);
                }
                else
                {
                    if (IsPointsOverlapped(pLink.Points[0], pPt))
                        pLink.Points[0] = pPt;
                    else
                        pLink.Points.Insert(0, pPt);
                }

            }
            MapPoint toPt = GetNodePoint(pLink.ToNodeId, pWaterModel);
            if (toPt != null)
            {
                Vertix pPt = new Vertix(toPt.X, toPt.Y, 0);
                int nPointCount = 0;
                if (pLink.Points != null) nPointCount = pLink.Points.Count;
                if (nPointCount < 1)
                {
                    pLink.Points = new List<Vertix>();
                    pLink.Points.Add(pPt);
                }
                else if (nPointCount < 2)
                {
                    pLink.Points.Add(pPt);
                }
                else
                {
                    if (IsPointsOverlapped(pLink.Points[nPointCount - 1], pPt))
                        pLink.Points[nPointCount - 1] = pPt;
                    else
                        pLink.Points.Add(pPt);
                }

            }
        }
        /// <summary>
        /// 插入结点的位置
        /// </summary>
        /// <param name="sFromID"></param>
        /// <param name="sToID"></param>
        /// <param name="pPoints"></param>
        /// <param name="pModelInfo"></param>
        public static void InsertNodePoints(string sFromID, string sToID, ref List<Vertix> pPoints, SWMMModelInfo pModelInfo)
        {
            // pPoints is passed by ref because a null or empty list is replaced with a new one,
            // and the caller must see that replacement.
            MapPoint fromPt = GetNodePoint(sFromID, pModelInfo);
            if (fromPt != null)
            {
                Vertix pPt = new Vertix(fromPt.X, fromPt.Y, 0);
                int nPointCount = 0;
                if (pPoints != null) nPointCount = pPoints.Count;
                if (nPointCount < 1)
                {
                    pPoints = new List<Vertix>();
                    pPoints.Insert(0, pPt);
                }
                else
                {
                    if (IsPointsOverlapped(pPoints[0], pPt))
                        pPoints[0] = pPt;
                    else
                        pPoints.Insert(0, pPt);
                }

            }
            // The to end follows the same rules as the other overloads: a new list, a plain append
            // for a single vertex, or a snap or append against the last vertex.
            MapPoint toPt = GetNodePoint(sToID, pModelInfo);
            if (toPt != null)
            {
                Vertix pPt = new Vertix(toPt.X, toPt.Y, 0);
                int nPointCount = 0;
                if (pPoints != null) nPointCount = pPoints.Count;
                if (nPointCount < 1)
                {
                    pPoints = new List<Vertix>();
                    pPoints.Add(pPt);
                }
                else if (nPointCount < 2)
                {
                    pPoints.Add(pPt);
                }
                else
                {
                    if (IsPointsOverlapped(pPoints[nPointCount - 1], pPt))
                        pPoints[nPointCount - 1] = pPt;
                    else
                        pPoints.Add(pPt);
                }

            }
        }

        /// <summary>
        /// Same snapping rules as the ref overload above, but node coordinates come from pNodeDict;
        /// an id that is empty or not in the dictionary leaves that end unchanged.
        /// </summary>
        public static void InsertNodePoints(string sFromID, string sToID, ref List<Vertix> pPoints, SWMMModelInfo pModelInfo, Dictionary<string, Node> pNodeDict)
        {
            if (!String.IsNullOrEmpty(sFromID) && pNodeDict.ContainsKey(sFromID))
            {
                Node pNode = pNodeDict[sFromID];
                Vertix pPt = new Vertix(pNode.Point.X, pNode.Point.Y, 0);
                int nPointCount = 0;
                if (pPoints != null) nPointCount = pPoints.Count;
                if (nPointCount < 1)
                {
                    pPoints = new List<Vertix>();
                    pPoints.Insert(0, pPt);
                }
                else
                {
                    if (IsPointsOverlapped(pPoints[0], pPt))
                        pPoints[0] = pPt;
                    else
                        pPoints.Insert(0, pPt);
                }

            }
            if (!String.IsNullOrEmpty(sToID) && pNodeDict.ContainsKey(sToID))
            {
                Node pNode = pNodeDict[sToID];
                Vertix pPt = new Vertix(pNode.Point.X, pNode.Point.Y, 0);
                int nPointCount = 0;
                if (pPoints != null) nPointCount = pPoints.Count;
                if (nPointCount < 1)
                {
                    pPoints = new List<Vertix>();
                    pPoints.Add(pPt);
                }
                else if (nPointCount < 2)
                {
                    pPoints.Add(pPt);
                }
                else
                {
                    if (IsPointsOverlapped(pPoints[nPointCount - 1], pPt))
                        pPoints[nPointCount - 1] = pPt;
                    else
                        pPoints.Add(pPt);
                }

            }
        }

        private static bool IsPointsOverlapped(Vertix pPt1, Vertix pPt2)
        {
            // Compares in 2D against a strict 0.001 map-unit tolerance: (0,0) and (0.0005,0)
            // overlap, while (0,0) and (0.001,0) do not.
            double dist = Math.Sqrt((pPt1.X - pPt2.X) * (pPt1.X - pPt2.X) + (pPt1.Y - pPt2.Y) * (pPt1.Y - pPt2.Y));
            return (dist < 0.001);
        }

        /// <summary>
        /// 获得最近点
        /// </summary>
        /// <param name="pGeometry"></param>
        /// <param name="pPt"></param>
        /// <returns></returns>
        public static MapPoint GetNearestPoint(Geometry pGeometry, MapPoint pPt)
        {
            // Returns the point on pGeometry nearest to pPt, or null when the engine gives no
            // result.
            ProximityResult pResult = GeometryEngine.Instance.NearestPoint(pGeometry, pPt);
            if (pResult == null) return null;
            return pResult.Point;
        }

        /// <summary>
        /// 获取Line中间点
        /// </summary>
        /// <param name="pPolyline"></param>
        /// <returns></returns>
        public static MapPoint GetMidPoint(Polyline pPolyline)
        {
            if (pPolyline == null) return null;
            ReadOnlyPointCollection pPointArray = pPolyline.Points;
            if (pPointArray.Count < 1) return null;
            if (pPointArray.Count == 1) return pPointArray[0];
            // This is not the midpoint by length. It averages vertex count/2 - 1 and the vertex
            // after it. With 2 vertices it is the true midpoint; with 5 vertices it averages
            // vertices 1 and 2.
            int nIndex = pPointArray.Count / 2;
            int m = nIndex - 1;
            if (m < 0) m = 0;
            int n = m + 1;
            if (n > pPointArray.Count - 1) n = pPointArray.Count - 1;
            double retX = (pPointArray[m].X + pPointArray[n].X) / 2;
            double retY = (pPointArray[m].Y + pPointArray[n].Y) / 2;
            // The result is built without a spatial reference, whatever the polyline's spatial
            // reference is.
            return MapPointBuilderEx.CreateMapPoint(retX, retY);
        }
        /// <summary>
        ///  Get Line middle point
        /// </summary>
        /// <param name="pPoints"></param>
        /// <returns></returns>
        public static Vertix GetMidPoint(List<Vertix> pPoints)
        {
            // Uses the same index rule as the polyline overload. A single-element list returns
            // that same Vertix instance, while the computed midpoint always has Z = 0.
            if (pPoints == null) return null;
            List<Vertix> retPoints = pPoints;
            if (retPoints.Count < 1) return null;
            if (retPoints.Count == 1) return retPoints[0];
            int nIndex = retPoints.Count / 2;
            int m = nIndex - 1;
            if (m < 0) m = 0;
            int n = m + 1;
            if (n > retPoints.Count - 1) n = retPoints.Count - 1;
            double retX = (retPoints[m].X + retPoints[n].X) / 2;
            double retY = (retPoints[m].Y + retPoints[n].Y) / 2;
            return new Vertix(retX, retY, 0);
        }
        /// <summary>
        /// 删除最后一个点
        /// </summary>
        /// <param name="pGeo"></param>
        /// <returns></returns>
        public static Geometry RemoveLastPoint(Geometry pGeo)
        {
            if (pGeo == null) return null;
            // Geometries other than polylines, and polylines without vertices, come back as the
            // same instance.
            if (pGeo.GeometryType != GeometryType.Polyline) return pGeo;

            Polyline pLine = (Polyline)pGeo;
            List<MapPoint> retArray = new List<MapPoint>();
            ReadOnlyPointCollection pPointArray = pLine.Points;
            if (pPointArray.Count < 1) return pGeo;

            // Copies every vertex except the last. A one-vertex line yields an empty polyline, and
            // the copy is rebuilt from the flattened vertex list as a single path, so a multipart
            // polyline comes back as one part.
            for (int i = 0; i < pPointArray.Count - 1; i++)
            {
                retArray.Add(pPointArray[i]);
            }
            return PolylineBuilderEx.CreatePolyline(retArray);
        }
        #endregion
    }
}
