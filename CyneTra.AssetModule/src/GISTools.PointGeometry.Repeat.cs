/*
 * Static map-editing helpers for ArcGIS Pro, kept in a partial GISTools class: they activate every
 * element of the current water or SWMM model, clear the map selection, read the pipe layer's WKID,
 * project points to WGS84, split polylines and polygons, sample raster elevations, measure planar
 * distances, strip Z values and attach model node coordinates to link vertex lists. Model-wide
 * state comes from the AssetService and ModelService singletons, and ActivateAll writes back to
 * AssetService. Work that touches layers or projection runs inside QueuedTask.Run. SplitWithPoints
 * is built on SplitAtPoint. Each InsertNodePoints overload finds node coordinates either through
 * GetNodePoint or through a node dictionary, then snaps or extends the vertex list with
 * IsPointsOverlapped.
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

namespace CyneTra.AssetModule
{
    /// <summary>
    /// 地图编辑工具类，包含空间数据操作、坐标转换等功能
    /// </summary>
    public partial class GISTools
    {


        /// <summary>
        /// 激活所有资产关联管道和图件
        /// </summary>
        public static void ActivateAll()
        {
            // 1. 获取管道/图件激活状态
            // 先判断是给水模型还是排水模型
            CyneTra.Core.Info.AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            // Without registration info the model type cannot be decided, so nothing is activated,
            // refreshed or flagged.
            if (pRegInfo == null)
            {
                return;
            }
            // IsWater picks the water model; every other registration goes to the SWMM branch.
            if (pRegInfo.IsWater())
            {
                CyneTra.Core.Water.WaterModelInfo pWaterAnalysisModel = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                // A missing water model returns early, so neither the refresh nor the dirty flag
                // below happens.
                if (pWaterAnalysisModel == null)
                {
                    return;
                }
                pWaterAnalysisModel.ActivateAll();
            }
            else
            {
                // As in the water branch, a missing SWMM model skips the refresh and the dirty
                // flag.
                CyneTra.Core.SWMM.SWMMModelInfo pSWMMModelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                if (pSWMMModelInfo == null)
                {
                    return;
                }
                pSWMMModelInfo.ActivateAll();
            }
            // These two steps run only after one of the two models has activated its elements. The
            // active-status refresh comes first, then the digital twin is flagged as dirty.
            GISTools.RefreshActiveStatus();
            CyneTra.Application.AssetService.GetInstance().IsDigitalTwinDirty = true;
        }


        /// <summary>
        /// 清除选择集
        /// </summary>
        public static void ClearSelection()
        {
            try
            {
                // The task is started but not awaited, so this method returns at once and the
                // selection is cleared later on the queued thread. The surrounding try block
                // covers only the scheduling of the task, not the work inside it.
                QueuedTask.Run(
                    () =>
                    {
                        if (MapView.Active.Map != null)
                        {
                            // Passing null to SetSelection clears the selection in every layer of
                            // the active map.
                            MapView.Active.Map.SetSelection(null);
                        }
                    });
            }
            catch (Exception pE)
            {

            }
        }


        /// <summary>
        /// Returns the WKID of the pipe layer's spatial reference. It returns 0 when there is no
        /// pipe layer, when the layer has no spatial reference, or when reading it throws.
        /// </summary>
        public static async Task<int> GetSpatialReferenceWkidAsync()
        {
            // 0 serves as the "unknown" result in every failure path.
            int nWkid = 0;
            FeatureLayer pAssetLayer = AssetModule.GetPipeLayer();
            if (pAssetLayer == null)
            {
                return nWkid;
            }

            // The lookup is awaited, so nWkid holds its final value before the return below.
            // GetSpatialReference runs on the queued task because ArcGIS Pro layer methods must be
            // called on that thread.
            await QueuedTask.Run(() =>
            {
                try
                {
                    // 使用公共方法获取空间参考信息，确保线程安全
                    var spatialRef = pAssetLayer.GetSpatialReference();
                    if (spatialRef != null)
                    {
                        nWkid = spatialRef.Wkid;
                    }
                }
                catch
                {
                    // Any exception while reading the layer is turned into the 0 sentinel and is
                    // not rethrown.
                    nWkid = 0;
                }
            });
            return nWkid;
        }


        /// <summary>
        /// 将投影坐标系坐标点转换成WGS84坐标系坐标点（）
        /// </summary>
        /// <param name="rX">X坐标</param>
        /// <param name="rY">Y坐标</param>
        /// <returns></returns>
        public static async Task<MapPoint> GetLonLatPoint(double rX, double rY)
        {
            MapPoint pPt = null;
            // The coordinates are taken to be in the active map's spatial reference. Without an
            // active view the point has no spatial reference, and the overload below then returns
            // null anyway, because it also needs an active view.
            if (ArcGIS.Desktop.Mapping.MapView.Active != null)
                pPt = ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(rX, rY, ArcGIS.Desktop.Mapping.MapView.Active.Map.SpatialReference);
            else
                pPt = ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(rX, rY, null);

            if (pPt == null)
            {
                return null;
            }
            // All projection work, and all error handling, is left to the MapPoint overload.
            return await GetLonLatPoint(pPt);
        }


        /// <summary>
        /// 将投影坐标系坐标点转换成WGS84坐标系坐标点
        /// </summary>
        /// <param name="pPt"></param>
        /// <returns></returns>
        public static async Task<MapPoint> GetLonLatPoint(MapPoint pPt)
        {
            try
            {
                MapView activeMapView = MapView.Active;
                // The active view is not used for the projection itself, but without one the
                // result is always null.
                if (activeMapView == null)
                    return null;
                MapPoint projectedXY = null;

                await QueuedTask.Run(() =>
                {
                    // A point with no spatial reference cannot be projected, so projectedXY stays
                    // null. The as-cast also leaves null if Project does not return a MapPoint.
                    if (pPt.SpatialReference != null)
                        projectedXY = GeometryEngine.Instance.Project(pPt, SpatialReferences.WGS84) as MapPoint;
                });


                return projectedXY;
            }
            catch (Exception pE)
            {
                // Every failure returns null, so callers must check the result before using it.
                return null;
            }
        }


        /// <summary>
        /// 将一段管道用一个点分割成两段
        /// </summary>
        /// <param name="pPolyline"></param>
        /// <param name="pSplitPt"></param>
        /// <returns></returns>
        public static List<Polyline> SplitWithPoint(Polyline pPolyline, MapPoint pSplitPt)
        {
            // A single point is wrapped in a one-item list so it shares the multi-point logic and
            // its null-on-failure rules.
            return SplitWithPoints(pPolyline, new List<MapPoint>() { pSplitPt });
        }


        /// <summary>
        /// 将一段管道用一系列点分割成多段
        /// </summary>
        /// <param name="pPolyline"></param>
        /// <param name="pSplitPt"></param>
        /// <returns></returns>
        public static List<Polyline> SplitWithPoints(Polyline pPolyline, List<MapPoint> pSplitPts)
        {
            // An empty or null point list returns null rather than an empty list, the same as a
            // failed split.
            if (pSplitPts == null || pSplitPts.Count == 0)
                return null;

            List<Polyline> lstResult = new List<Polyline>();
            //先用第一个点分成两段
            try
            {
                Polyline pPolyline1, pPolyline2;
                // If the first point does not split the line, the whole call returns null. Later
                // points are never tried.
                if (!GISTools.SplitAtPoint(pPolyline, pSplitPts[0], out pPolyline1, out pPolyline2))
                    return null;
                lstResult.Add(pPolyline1);
                lstResult.Add(pPolyline2);
                //再依此用后续的点进行分割
                for (int i = 1; i < pSplitPts.Count; i++)
                {
                    // The search starts at index 0, so every piece, including the one before the
                    // first split point, can be split by a later point.
                    for (int j = 0; j < lstResult.Count; j++)
                    {
                        // Pieces are null only if SplitAtPoint produced a null half; such pieces
                        // are skipped.
                        if (lstResult[j] != null)
                        {
                            //距离0.01毫米认为是重叠
                            if (GeometryEngine.Instance.Distance(pSplitPts[i], lstResult[j]) < 0.01)
                            {
                                Polyline pPolyline3, pPolyline4;
                                if (GISTools.SplitAtPoint(lstResult[j], pSplitPts[i], out pPolyline3, out pPolyline4))
                                {
                                    // The matched piece is replaced in place by its first half,
                                    // and its second half is appended at the end. The list is
                                    // therefore not in order along the line. For example, pieces
                                    // [A, B] with a point on A become [A1, B, A2].
                                    lstResult[j] = pPolyline3;
                                    lstResult.Add(pPolyline4);
                                }
                                // The loop stops at the first piece within tolerance, even if that
                                // split fails. A point lying on the shared end of two pieces
                                // therefore splits at most one of them.
                                break;
                            }
                        }
                    }
                }
            }
            catch (Exception pE)
            {
                // Any exception discards the pieces built so far and returns null.
                return null;
            }

            return lstResult;
        }


        /// <summary>
        /// 根据坐标获取点高程
        /// </summary>
        /// <param name="raster"></param>
        /// <param name="pPt"></param>
        /// <param name="rRasterWidth"></param>
        /// <param name="rRasterHeight"></param>
        /// <returns></returns>
        public static double GetPointElevation(Raster raster, MapPoint pPt, double rRasterWidth, double rRasterHeight, double rDefault = 0.0)
        {
            double rZ = rDefault;
            // MapToPixel gives Item1 as the column and Item2 as the row. That is why Item1 is
            // checked against the width and Item2 against the height.
            Tuple<int, int> vRaster = raster.MapToPixel(pPt.X, pPt.Y);
            // The bounds check uses < against the width and height, so only columns and rows
            // inside the raster are passed to GetPixelValue. Points outside these bounds keep
            // rDefault.
            if (vRaster.Item1 >= 0 && vRaster.Item2 >= 0 && vRaster.Item1 < rRasterWidth && vRaster.Item2 < rRasterHeight)
            {
                // Only band 0 is read. The pixel value comes back as an object and is converted to
                // double, so a cell type that cannot convert throws to the caller.
                rZ = Convert.ToDouble(raster.GetPixelValue(0, vRaster.Item1, vRaster.Item2));
                // The elevation is rounded to two decimals, for example 12.3467 becomes 12.35. The
                // default value is returned unrounded.
                rZ = Math.Round(rZ, 2);
            }
            return rZ;
        }


        /// <summary>
        /// 将一段管道用一个点分割成两段
        /// </summary>
        /// <param name="pPolyline"></param>
        /// <param name="pSplitPt"></param>
        /// <param name="pLine1"></param>
        /// <param name="pLine2"></param>
        /// <param name="bProjectOnto"></param>
        /// <returns></returns>
        public static bool SplitAtPoint(Polyline pPolyline, MapPoint pSplitPt, out Polyline pLine1, out Polyline pLine2, bool bProjectOnto = false)
        {
            // Both outputs start as null, so every false return leaves the caller with null lines.
            pLine1 = null;
            pLine2 = null;
            int splitSegmenthIndex, splitPartIndex;
            bool bCheckDistance = false;

            // With createPart set to true the engine turns the split into separate parts.
            // bCheckDistance receives the engine's report of whether a split happened, and
            // splitPartIndex the part index used below.
            Multipart multipart = GeometryEngine.Instance.SplitAtPoint(pPolyline, pSplitPt, bProjectOnto, true, out bCheckDistance, out splitPartIndex, out splitSegmenthIndex);
            if (!bCheckDistance)
            {
                return false;
            }
            if (multipart == null)
                return false;
            // Fewer than two parts means the line was not actually divided, so the split counts as
            // failed.
            if (multipart.PartCount < 2)
                return false;

            List<MapPoint> points1 = new List<MapPoint>();
            List<MapPoint> points2 = new List<MapPoint>();

            // Parts with an index below splitPartIndex go to the first line and all others to the
            // second, so the code relies on splitPartIndex naming the first part after the split
            // point. Each part adds its first segment's start point and then every segment's end
            // point. For segments (P0-P1) and (P1-P2) this gives P0, P1, P2.
            for (int i = 0; i < multipart.PartCount; i++)
            {
                ReadOnlySegmentCollection parts = multipart.Parts[i];

                for (int j = 0; j < parts.Count; j++)
                {
                    if (i < splitPartIndex)
                    {
                        if (j == 0)
                        {
                            points1.Add(parts[j].StartPoint);
                        }

                        points1.Add(parts[j].EndPoint);
                    }
                    else
                    {
                        if (j == 0)
                        {
                            points2.Add(parts[j].StartPoint);
                        }

                        points2.Add(parts[j].EndPoint);
                    }
                }
            }

            // The halves are rebuilt from vertices only, so any curved segment becomes a straight
            // chord between its end points.
            pLine1 = PolylineBuilderEx.CreatePolyline(points1);
            pLine2 = PolylineBuilderEx.CreatePolyline(points2);
            return true;
        }


        /// <summary>
        /// 通过线切割得到两个多边形
        /// </summary>
        /// <param name="pPolygon"></param>
        /// <param name="pSplitLine"></param>
        /// <param name="pPolygon1"></param>
        /// <param name="pPolygon2"></param>
        /// <returns></returns>
        public static bool SplitAtLine(Polygon pPolygon, Polyline pSplitLine, out Polygon pPolygon1, out Polygon pPolygon2)
        {
            pPolygon1 = null;
            pPolygon2 = null;
            try
            {
                // Cut returns the pieces of the polygon on each side of the cutting line.
                IReadOnlyList<Geometry> geoList = GeometryEngine.Instance.Cut(pPolygon, pSplitLine);
                if (geoList == null)
                    return false;
                // Only a result of exactly two pieces is accepted. A line that misses the polygon,
                // or cuts it into three or more pieces, returns false.
                if (geoList.Count != 2)
                    return false;
                // The casts assume that Cut returns polygons when given a polygon input.
                pPolygon1 = (Polygon)geoList[0];
                pPolygon2 = (Polygon)geoList[1];

                return true;
            }
            catch (Exception pE)
            {
                // The error is shown to the user as a message and reported as false, not rethrown.
                ServiceModule.ShowMsg(pE.Message, Core.Common.MessageCategory.Error);
                return false;
            }
        }


        /// <summary>
        ///折线中间插入一个点
        /// </summary>
        /// <param name="pPolyline"></param>
        /// <param name="pSplitPt"></param>
        /// <param name="pNewLine"></param>
        /// <param name="bProjectOnto"></param>
        /// <returns></returns>
        public static bool InsertAPoint(Polyline pPolyline, MapPoint pSplitPt, out Polyline pNewLine, bool bProjectOnto = false)
        {
            // The output starts as the input line, so a false result leaves the caller with the
            // unchanged original geometry rather than null.
            pNewLine = pPolyline;
            int nPtCount = pNewLine.PointCount;
            int splitSegmenthIndex, splitPartIndex;
            bool bCheckDistance = false;

            // Uses the same engine split as SplitAtPoint. Here, though, the pieces are joined back
            // together instead of being kept apart.
            Multipart multipart = GeometryEngine.Instance.SplitAtPoint(pPolyline, pSplitPt, bProjectOnto, true, out bCheckDistance, out splitPartIndex, out splitSegmenthIndex);

            if (!bCheckDistance)
            {
                return false;
            }
            if (multipart == null)
                return false;
            if (multipart.PartCount < 2)
                return false;

            List<MapPoint> points = new List<MapPoint>();

            // Both branches add to one list, so the parts are joined into a single vertex chain
            // that includes the split location. Multiple input parts are merged into one part.
            for (int i = 0; i < multipart.PartCount; i++)
            {
                ReadOnlySegmentCollection parts = multipart.Parts[i];


                for (int j = 0; j < parts.Count; j++)
                {
                    if (i < splitPartIndex)
                    {
                        if (j == 0)
                        {
                            points.Add(parts[j].StartPoint);
                        }

                        points.Add(parts[j].EndPoint);
                    }
                    else
                    {
                        if (j == 0)
                        {
                            points.Add(parts[j].StartPoint);
                        }

                        points.Add(parts[j].EndPoint);
                    }
                }
            }

            // Like SplitAtPoint, this rebuilds from vertices only, so curved segments become
            // straight ones.
            pNewLine = PolylineBuilderEx.CreatePolyline(points);
            return true;
        }


        /// <summary>
        /// 计算两点间距离
        /// </summary>
        /// <param name="pPt1"></param>
        /// <param name="pPt2"></param>
        /// <returns></returns>
        public static double GetDistance(Vertix pPt1, MapPoint pPt2)
        {
            // A null point gives 0, which looks the same as two coincident points.
            if (pPt1 == null || pPt2 == null)
                return 0.0;

            // Planar distance on X and Y only; Z is ignored. For example, (0,0) to (3,4) gives 5.
            return Math.Sqrt((pPt2.X - pPt1.X) * (pPt2.X - pPt1.X) + (pPt2.Y - pPt1.Y) * (pPt2.Y - pPt1.Y));
        }


        /// <summary>
        /// 计算两点间距离
        /// </summary>
        /// <param name="pPt1"></param>
        /// <param name="pPt2"></param>
        /// <returns></returns>
        public static double GetDistance(MapPoint pPt1, MapPoint pPt2)
        {
            // Same planar formula as the Vertix overload, with null inputs also giving 0.
            if (pPt1 == null || pPt2 == null)
                return 0.0;

            return Math.Sqrt((pPt2.X - pPt1.X) * (pPt2.X - pPt1.X) + (pPt2.Y - pPt1.Y) * (pPt2.Y - pPt1.Y));
        }


        /// <summary>
        /// 计算两个要素间距离
        /// </summary>
        /// <param name="pPt1"></param>
        /// <param name="pPt2"></param>
        /// <returns></returns>
        public static double GetDistance(Geometry pGeo1, Geometry pGeo2)
        {
            if (pGeo1 == null || pGeo2 == null)
                return 0.0;

            // Uses the geometry engine's distance between the closest parts of the two geometries.
            // Null inputs give 0.
            return GeometryEngine.Instance.Distance(pGeo1, pGeo2);
        }


        /// <summary>
        /// 判断一个空间点是否在管道起点或终点附近
        /// 返回0表示从端点附近，1表示至端点附近，-1表示均不附近
        /// </summary>
        /// <param name="pPt"></param>
        /// <param name="pLine"></param>
        /// <returns></returns>
        public static NodePosition CloseToLineEnds(Geometry pPt, object pLine, double rDistBuffer)
        {
            // Null inputs, a non-point pPt, a non-polyline pLine, or a line with fewer than two
            // vertices all return NoK.
            if (pLine == null || pPt == null)
                return NodePosition.NoK;
            if (!(pPt is MapPoint))
                return NodePosition.NoK;
            if (!(pLine is Polyline))
                return NodePosition.NoK;

            // Points covers all parts, so for a multipart line these are the first vertex of the
            // first part and the last vertex of the last part.
            ReadOnlyPointCollection points = ((Polyline)pLine).Points;
            if (points == null || points.Count < 2)
                return NodePosition.NoK;

            double rDist1 = GetDistance((MapPoint)pPt, points[0]);
            double rDist2 = GetDistance((MapPoint)pPt, points[points.Count - 1]);

            // Only the nearer end is tested, and a tie counts as Start. With distances 0.3 and 5
            // and a buffer of 0.5, the result is Start. With distances 0.8 and 5 it is NoK.
            if (rDist1 <= rDist2)
            {
                if (rDist1 <= rDistBuffer)
                    return NodePosition.Start;
            }
            else
            {
                if (rDist2 <= rDistBuffer)
                    return NodePosition.End;
            }
            return NodePosition.NoK;
        }


        /// <summary>
        /// 去掉要素的ZAware属性
        /// </summary>
        /// <param name="pGeo"></param>
        /// <returns></returns>
        public static Geometry DisableZAware(Geometry pGeo)
        {
            if (pGeo == null)
                return null;
            // A geometry without Z is returned as the same instance, not a copy.
            if (!pGeo.HasZ)
                return pGeo;
            if (pGeo.GeometryType == GeometryType.Point)
            {
                MapPoint pPt = (MapPoint)pGeo;
                // The point is rebuilt from X and Y with a null spatial reference, so its spatial
                // reference is dropped along with Z.
                return MapPointBuilderEx.CreateMapPoint(pPt.X, pPt.Y, null);
            }
            else if (pGeo.GeometryType == GeometryType.Polyline)
            {
                // The builder copies the polyline and clearing HasZ removes the Z values from the
                // result.
                PolylineBuilderEx builderEx = new PolylineBuilderEx((Polyline)pGeo);
                builderEx.HasZ = false;
                return builderEx.ToGeometry();
            }
            else if (pGeo.GeometryType == GeometryType.Polygon)
            {
                PolygonBuilderEx builderEx = new PolygonBuilderEx((Polygon)pGeo);
                builderEx.HasZ = false;
                return builderEx.ToGeometry();
            }
            else
            {
                // Other geometry types, such as multipoints, are returned unchanged and keep their
                // Z values.
                return pGeo;
            }
        }


        /// <summary>
        /// 获取节点点
        /// </summary>
        /// <param name="sAssetID"></param>
        /// <param name="pWaterModel"></param>
        /// <returns></returns>
        public static MapPoint GetNodePoint(string sAssetID, CyneTra.Core.Water.WaterModelInfo pWaterModel)
        {
            // Lookup order is junctions, then tanks, then reservoirs. The first match on AssetId
            // wins, and null collections are skipped.
            if (pWaterModel.Junctions != null)
            {
                CyneTra.Core.Water.Junction pJunction = pWaterModel.Junctions.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pJunction != null)
                {
                    // The point is created from X and Y only, without a spatial reference.
                    return MapPointBuilderEx.CreateMapPoint(pJunction.X, pJunction.Y);
                }
            }
            if (pWaterModel.Tanks != null)
            {
                Tank pTank = pWaterModel.Tanks.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pTank != null)
                {
                    return MapPointBuilderEx.CreateMapPoint(pTank.X, pTank.Y);
                }
            }
            if (pWaterModel.Reservoirs != null)
            {
                Reservoir pReservoir = pWaterModel.Reservoirs.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pReservoir != null)
                {
                    return MapPointBuilderEx.CreateMapPoint(pReservoir.X, pReservoir.Y);
                }
            }
            // null means the ID matched no junction, tank or reservoir. InsertNodePoints then
            // leaves that end untouched.
            return null;
        }


        /// <summary>
        /// 获取节点点
        /// </summary>
        /// <param name="sAssetID"></param>
        /// <param name="pModelInfo"></param>
        /// <returns></returns>
        public static MapPoint GetNodePoint(string sAssetID, SWMMModelInfo pModelInfo)
        {
            // Lookup order is junctions, outfalls, dividers, then storages. The first match on
            // AssetId wins.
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
                Outfall pNode = null;
                pNode = pModelInfo.Outfalls.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pNode != null)
                {
                    return MapPointBuilderEx.CreateMapPoint(pNode.X, pNode.Y);
                }
            }

            if (pModelInfo.Dividers != null)
            {
                Divider pNode = null;
                pNode = pModelInfo.Dividers.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pNode != null)
                {
                    return MapPointBuilderEx.CreateMapPoint(pNode.X, pNode.Y);
                }
            }

            if (pModelInfo.Storages != null)
            {
                Storage pNode = null;
                pNode = pModelInfo.Storages.FirstOrDefault(p => p.AssetId == sAssetID);
                if (pNode != null)
                {
                    return MapPointBuilderEx.CreateMapPoint(pNode.X, pNode.Y);
                }
            }

            // null means the ID matched none of the four SWMM node lists.
            return null;
        }


        /// <summary>
        /// 在管线图形中插入起、终点坐标
        /// </summary>
        /// <param name="pLink"></param>
        /// <param name="pWaterModel"></param>
        /// <param name="pNodeDict"></param>
        public static void InsertNodePoints(ILink pLink, CyneTra.Core.Water.WaterModelInfo pWaterModel, Dictionary<string, Node> pNodeDict)
        {
            // The from-node is handled first. An empty or null ID, or one missing from the
            // dictionary, leaves the start of the line untouched.
            if (!string.IsNullOrEmpty(pLink.FromNodeId) && pNodeDict.ContainsKey(pLink.FromNodeId))
            {
                Node pNode = pNodeDict[pLink.FromNodeId];
                // Only X and Y are taken from the node. Z is set to 0.
                Vertix pPt = new Vertix(pNode.Point.X, pNode.Point.Y, 0);

                int nCount = 0;
                if (pLink.Points != null)
                    nCount = pLink.Points.Count;
                if (nCount < 1)
                {
                    // A null or empty vertex list is replaced by a new list, so pLink.Points
                    // always ends up non-null once a node is found.
                    pLink.Points = new List<Vertix>();
                    pLink.Points.Insert(0, pPt);
                }
                else
                {
                    // If the first vertex is within 0.001 of the node, it is snapped onto the
                    // node. Otherwise the node is prepended as a new vertex.
                    if (IsPointsOverlapped(pLink.Points[0], pPt))
                        pLink.Points[0] = pPt;
                    else
                        pLink.Points.Insert(0, pPt);
                }
            }

            // The vertex count is read again here because the from-node step may have added a
            // point.
            if (!string.IsNullOrEmpty(pLink.ToNodeId) && pNodeDict.ContainsKey(pLink.ToNodeId))
            {
                Node pNode = pNodeDict[pLink.ToNodeId];
                Vertix pPt = new Vertix(pNode.Point.X, pNode.Point.Y, 0);

                int nCount = 0;
                if (pLink.Points != null)
                    nCount = pLink.Points.Count;
                if (nCount < 1)
                {
                    pLink.Points = new List<Vertix>();
                    pLink.Points.Add(pPt);
                }
                else if (nCount < 2)
                    pLink.Points.Add(pPt);
                else
                {
                    // With two or more vertices the last one is snapped if it lies within 0.001.
                    // Otherwise the node is appended. For example, [(0,0),(10,0)] with a to-node
                    // at (12,0) becomes [(0,0),(10,0),(12,0)].
                    if (IsPointsOverlapped(pLink.Points[nCount - 1], pPt))
                        pLink.Points[nCount - 1] = pPt;
                    else
                        pLink.Points.Add(pPt);
                }
            }
        }


        /// <summary>
        /// 在管线图形中插入起、终点坐标
        /// </summary>
        /// <param name="pLink"></param>
        /// <param name="pWaterModel"></param>
        /// <param name="pNodeDict"></param>
        public static void InsertNodePoints(ILink pLink, CyneTra.Core.Water.WaterModelInfo pWaterModel)
        {
            // Node coordinates come from GetNodePoint instead of a dictionary. The snap, prepend
            // and append rules below match the dictionary overload.
            MapPoint pFromPt = GetNodePoint(pLink.FromNodeId, pWaterModel);
            if (pFromPt != null)
            {
                Vertix pPt = new Vertix(pFromPt.X, pFromPt.Y, 0);

                int nCount = 0;
                if (pLink.Points != null)
                    nCount = pLink.Points.Count;
                if (nCount < 1)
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

            // The to-node is looked up only after the from-node step, so the count below includes
            // any point that step added.
            MapPoint pToPt = GetNodePoint(pLink.ToNodeId, pWaterModel);
            if (pToPt != null)
            {
                Vertix pPt = new Vertix(pToPt.X, pToPt.Y, 0);

                int nCount = 0;
                if (pLink.Points != null)
                    nCount = pLink.Points.Count;
                if (nCount < 1)
                {
                    pLink.Points = new List<Vertix>();
                    pLink.Points.Add(pPt);
                }
                else if (nCount < 2)
                    pLink.Points.Add(pPt);
                else
                {
                    if (IsPointsOverlapped(pLink.Points[nCount - 1], pPt))
                        pLink.Points[nCount - 1] = pPt;
                    else
                        pLink.Points.Add(pPt);
                }
            }
        }


        /// <summary>
        /// 在管线图形中插入起、终点坐标
        /// </summary>
        /// <param name="pLink"></param>
        /// <param name="pWaterModel"></param>
        /// <param name="pNodeDict"></param>
        public static void InsertNodePoints(string sFromID, string sToID, ref List<Vertix> pPoints, CyneTra.Core.SWMM.SWMMModelInfo pModelInfo)
        {
            // pPoints is passed by ref so that a list created here for a null input reaches the
            // caller.
            MapPoint pFromPt = GetNodePoint(sFromID, pModelInfo);
            if (pFromPt != null)
            {
                Vertix pPt = new Vertix(pFromPt.X, pFromPt.Y, 0);

                int nCount = 0;
                if (pPoints != null)
                    nCount = pPoints.Count;
                if (nCount < 1)
                {
                    // This new list replaces the caller's null or empty list through the ref
                    // parameter.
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

            // Same to-node rules as the link overloads: append to a list of one vertex, snap or
            // append for two or more.
            MapPoint pToPt = GetNodePoint(sToID, pModelInfo);
            if (pToPt != null)
            {
                Vertix pPt = new Vertix(pToPt.X, pToPt.Y, 0);

                int nCount = 0;
                if (pPoints != null)
                    nCount = pPoints.Count;
                if (nCount < 1)
                {
                    pPoints = new List<Vertix>();
                    pPoints.Add(pPt);
                }
                else if (nCount < 2)
                    pPoints.Add(pPt);
                else
                {
                    if (IsPointsOverlapped(pPoints[nCount - 1], pPt))
                        pPoints[nCount - 1] = pPt;
                    else
                        pPoints.Add(pPt);
                }
            }
        }


        /// <summary>
        /// 在管线图形中插入起、终点坐标
        /// </summary>
        /// <param name="pLink"></param>
        /// <param name="pWaterModel"></param>
        /// <param name="pNodeDict"></param>
        public static void InsertNodePoints(string sFromID, string sToID, ref List<Vertix> pPoints, CyneTra.Core.SWMM.SWMMModelInfo pModelInfo, Dictionary<string, Node> pNodeDict)
        {
            // Dictionary-based version of the ref overload. IDs that are empty or not in pNodeDict
            // leave that end as it is.
            if (!string.IsNullOrEmpty(sFromID) && pNodeDict.ContainsKey(sFromID))
            {
                Node pNode = pNodeDict[sFromID];
                Vertix pPt = new Vertix(pNode.Point.X, pNode.Point.Y, 0);

                int nCount = 0;
                if (pPoints != null)
                    nCount = pPoints.Count;
                if (nCount < 1)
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

            // Counted after the from-node step, so a from-node added to an empty list is followed
            // by this to-node.
            if (!string.IsNullOrEmpty(sToID) && pNodeDict.ContainsKey(sToID))
            {
                Node pNode = pNodeDict[sToID];
                Vertix pPt = new Vertix(pNode.Point.X, pNode.Point.Y, 0);

                int nCount = 0;
                if (pPoints != null)
                    nCount = pPoints.Count;
                if (nCount < 1)
                {
                    pPoints = new List<Vertix>();
                    pPoints.Add(pPt);
                }
                else if (nCount < 2)
                    pPoints.Add(pPt);
                else
                {
                    if (IsPointsOverlapped(pPoints[nCount - 1], pPt))
                        pPoints[nCount - 1] = pPt;
                    else
                        pPoints.Add(pPt);
                }
            }
        }


        /// <summary>
        /// 判断两点是否重叠
        /// </summary>
        /// <param name="pPt1"></param>
        /// <param name="pPt2"></param>
        /// <returns></returns>
        private static bool IsPointsOverlapped(Vertix pPt1, Vertix pPt2)
        {
            // Planar X/Y distance with a fixed 0.001 threshold in map units. Z is ignored.
            double rDistance = Math.Sqrt((pPt1.X - pPt2.X) * (pPt1.X - pPt2.X) + (pPt1.Y - pPt2.Y) * (pPt1.Y - pPt2.Y));
            return rDistance < 0.001;
        }


        /// <summary>
        /// 获取中点
        /// </summary>
        /// <param name="pPolyline"></param>
        /// <returns></returns>
        public static MapPoint GetMidPoint(Polyline pPolyline)
        {
            if (pPolyline == null)
                return null;
            ReadOnlyPointCollection pPoints = pPolyline.Points;
            // A polyline with no vertices has no midpoint, so null is returned.
            if (pPoints.Count < 1)
                return null;
            if (pPoints.Count == 1)
                return pPoints[0];
            // The result is not the midpoint by length. It is the average of two neighbouring
            // vertices near the middle of the list. With 5 vertices, m=2, n=1 and i=2, so vertices
            // 1 and 2 are averaged. With 2 vertices, 0 and 1 are averaged.
            int m = pPoints.Count / 2;
            int n = m - 1;
            if (n < 0)
                n = 0;
            int i = n + 1;
            if (i > pPoints.Count - 1)
                i = pPoints.Count - 1;
            double rX = (pPoints[n].X + pPoints[i].X) / 2.0;
            double rY = (pPoints[n].Y + pPoints[i].Y) / 2.0;
            // The midpoint is created without a spatial reference.
            MapPoint pPt = MapPointBuilderEx.CreateMapPoint(rX, rY, null);
            return pPt;
        }


        /// <summary>
        /// 获取中点
        /// </summary>
        /// <param name="pPolyline"></param>
        /// <returns></returns>
        public static Vertix GetMidPoint(List<Vertix> pPoints)
        {
            if (pPoints == null)
                return null;
            List<Vertix> vPts = pPoints;
            if (vPts.Count < 1)
                return null;
            if (vPts.Count == 1)
                return vPts[0];
            // Same index choice as the polyline overload. With 4 vertices, vertices 1 and 2 are
            // averaged, which is the middle segment.
            int m = vPts.Count / 2;
            int n = m - 1;
            if (n < 0)
                n = 0;
            int i = n + 1;
            if (i > vPts.Count - 1)
                i = vPts.Count - 1;
            double rX = (vPts[n].X + vPts[i].X) / 2.0;
            double rY = (vPts[n].Y + vPts[i].Y) / 2.0;
            // Z is set to 0 and not averaged.
            Vertix pPt = new Vertix(rX, rY, 0);
            return pPt;
        }


        /// <summary>
        /// 去掉线图形中最后一个点后形成新图形
        /// </summary>
        /// <param name="pGeo"></param>
        /// <returns></returns>
        public static Geometry RemoveLastPoint(Geometry pGeo)
        {
            if (pGeo == null)
                return null;
            // Any geometry that is not a polyline is returned unchanged.
            if (pGeo.GeometryType != GeometryType.Polyline)
                return pGeo;
            Polyline pLine = (Polyline)pGeo;
            List<MapPoint> points = new List<MapPoint>();
            ReadOnlyPointCollection pPoints = pLine.Points;
            if (pPoints.Count < 1)
                return pGeo;

            // Copies every vertex except the last. A one-vertex line therefore becomes a polyline
            // with no vertices.
            for (int i = 0; i < pPoints.Count - 1; i++)
            {
                points.Add(pPoints[i]);
            }
            // Parts are not kept. All remaining vertices form a single polyline built from
            // straight segments.
            return PolylineBuilderEx.CreatePolyline(points);
        }


        /// <summary>
        /// 以一点生成线图形
        /// </summary>
        /// <param name="pPt"></param>
        /// <returns></returns>
        public static Geometry GetFirstPointLine(MapPoint pPt)
        {
            if (pPt == null)
                return null;
            List<MapPoint> pPoints = new List<MapPoint>();
            // The result is a polyline with one vertex and zero length.
            pPoints.Add(pPt);
            return PolylineBuilderEx.CreatePolyline(pPoints);
        }
    }
}
