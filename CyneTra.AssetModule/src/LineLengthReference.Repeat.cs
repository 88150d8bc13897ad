/*
 * These methods locate positions on one polyline by distance from its first vertex and build
 * geometry from them. They produce single points, short defect lines, perpendicular connection and
 * transect lines, sub-lines between two distances, and offset parallel lines. The constructor
 * caches the straight distance between each pair of consecutive vertices in Segments and their sum
 * in Length. The other methods only read these caches. On straight polylines a method walks
 * Segments to find the segment holding a distance and interpolates inside it. When the polyline
 * has curves, some methods sample it through GeometryEngine QueryPoint instead. GetSurveyLine and
 * GetTransectLines are built on GetContinousDefect and GetTransectLine.
 */
using ArcGIS.Core.Geometry;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Linq;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// 线的参考系统
    /// </summary>
    public class LineLengthReference
    {
        /// <summary>
        /// Maps the index of a segment's start vertex to the straight distance to the next vertex.
        /// For a line with 4 vertices, the keys are 0, 1 and 2.
        /// </summary>
        private Dictionary<int, double> Segments
        {
            get;
            set;
        }

        /// <summary>
        /// The source polyline given to the constructor. All distances are measured from its first
        /// point.
        /// </summary>
        private Polyline Polyline
        {
            get;
            set;
        }

        /// <summary>
        /// Sum of all Segments values. For polylines with curves this is the sum of
        /// vertex-to-vertex chords, not the curved length.
        /// </summary>
        private double Length
        {
            get;
            set;
        } = 0.0;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="pLine"></param>
        public LineLengthReference(Polyline pLine)
        {
            // The polyline is stored as given. The caches are filled once here and never updated,
            // so they describe the vertices the line had at construction.
            Polyline = pLine;
            Segments = new Dictionary<int, double>();
            var pPts = pLine.Points;

            if (pPts != null)
            {
                int nCount = pPts.Count;

                // The loop starts at 1 so each pass pairs a vertex with the one before it. With
                // fewer than two points, Segments stays empty and Length stays 0.
                for (int i = 1; i < nCount; i++)
                {
                    MapPoint pPt1 = pPts[i - 1];
                    MapPoint pPt2 = pPts[i];
                    Segments[i - 1] = GetLength(pPt1, pPt2);
                    // Length grows as each segment is stored. For segments 3, 4 and 5 it ends at
                    // 12.
                    Length += Segments[i - 1];
                }
            }
        }

             /// <summary>
    /// 获取平行线
    /// </summary>
    /// <param name="rDistance"></param>
    /// <param name="trimEnds"></param>
    /// <param name="bLeft"></param>
    /// <returns></returns>
    public Polyline GetParallelLine(double rDistance, bool trimEnds = false, bool bLeft = true)
    {
            // Each segment is shifted separately, so every leg stays parallel to its segment; at a
            // bend the two shifted legs are joined where their lines meet.
            if (Polyline == null || Polyline.Points == null || Polyline.Points.Count < 2)
            return null;

        var polylinePts = Polyline.Points;
        int nCount = polylinePts.Count;
        var pOutPts = new List<MapPoint>();

        // 修剪比例 5%
        double trimRatio = trimEnds ? 0.05 : 0.0;
        // With trimming on and Length 100, trimStart is 5 and trimEnd is 95, so 5% is dropped from
        // each end. With trimming off the range is 0 to Length, so nothing is cut.
        double trimStart = Length * trimRatio;
        double trimEnd = Length * (1.0 - trimRatio);

        double accumulatedLength = 0.0;

        // accumulatedLength tracks the original distance at the start of the current segment. It
        // must be advanced on every path, or later trim tests would compare against the wrong
        // position.
        for (int i = 0; i < nCount - 1; i++)
        {
            var currentPt = polylinePts[i];
            var nextPt = polylinePts[i + 1];
            double segmentLength = Segments[i];

            // 检查是否在修剪范围内
            if (accumulatedLength + segmentLength < trimStart)
            {
                accumulatedLength += segmentLength;
                continue;
            }

            // 如果超过结束点，停止处理
            if (accumulatedLength > trimEnd)
                break;

            // 如果线段的一部分在修剪范围内，需要调整线段
            if (accumulatedLength < trimStart && accumulatedLength + segmentLength >= trimStart)
            {
                // 计算需要切除的长度
                double trimLength = trimStart - accumulatedLength;
                // This is the fraction of the segment lying before trimStart. For a segment of
                // length 10 starting at distance 2 with trimStart 5, the fraction is 0.3, so the
                // start moves 30% toward nextPt.
                double trimRatioInSegment = trimLength / segmentLength;

                // 计算修剪后的起始点
                double trimmedX = currentPt.X + trimRatioInSegment * (nextPt.X - currentPt.X);
                double trimmedY = currentPt.Y + trimRatioInSegment * (nextPt.Y - currentPt.Y);
                currentPt = MapPointBuilderEx.CreateMapPoint(trimmedX, trimmedY);

                // 调整线段长度
                segmentLength -= trimLength;
                // segmentLength now covers only the kept part, and the start is treated as sitting
                // exactly at trimStart. The end-trim test below then works on the shortened
                // segment.
                accumulatedLength = trimStart;
            }

            // 如果线段的一部分超出结束点，需要调整线段
            if (accumulatedLength + segmentLength > trimEnd)
            {
                double trimLength = (accumulatedLength + segmentLength) - trimEnd;
                // This fraction is measured from the possibly trimmed currentPt, so a segment cut
                // at both ends still lands on trimEnd. Example: start 90, length 10, trimEnd 95
                // gives trimLength 5 and fraction 0.5.
                double trimRatioInSegment = (segmentLength - trimLength) / segmentLength;

                // 计算修剪后的结束点
                double trimmedX = currentPt.X + trimRatioInSegment * (nextPt.X - currentPt.X);
                double trimmedY = currentPt.Y + trimRatioInSegment * (nextPt.Y - currentPt.Y);
                nextPt = MapPointBuilderEx.CreateMapPoint(trimmedX, trimmedY);

                // 调整线段长度
                segmentLength = segmentLength - trimLength;
            }

            // 计算平移向量
            double dx = nextPt.X - currentPt.X;
            double dy = nextPt.Y - currentPt.Y;
            // The length is recomputed from the possibly trimmed points rather than taken from
            // Segments. A zero result means both points coincide and no direction exists.
            double length = Math.Sqrt(dx * dx + dy * dy);

            // 如果线段长度为0，跳过
            if (length == 0)
            {
                accumulatedLength += segmentLength;
                continue;
            }

            double offsetX, offsetY;
            // The offset is the unit normal of the segment direction. The left normal (-dy, dx)
            // turns the direction 90 degrees counterclockwise, and the right normal is its
            // negation. Multiplying by rDistance gives the shift.
            if (bLeft)
            {
                offsetX = -dy / length;
                offsetY = dx / length;
            }
            else
            {
                offsetX = dy / length;
                offsetY = -dx / length;
            }

            var p1x = currentPt.X + offsetX * rDistance;
            var p1y = currentPt.Y + offsetY * rDistance;

            var p2x = nextPt.X + offsetX * rDistance;
            var p2y = nextPt.Y + offsetY * rDistance;

            // 添加起始点; at a bend the previous leg's end moves to where the two legs' lines meet
            int n = pOutPts.Count;
            // rDen is the cross product of the previous output leg's direction and this leg's
            // direction. It is 0 when there is no previous leg (fewer than two points) or the legs
            // are parallel. In that case the new start is appended as is.
            double rDen = n < 2 ? 0 : (pOutPts[n - 1].X - pOutPts[n - 2].X) * (p2y - p1y) - (pOutPts[n - 1].Y - pOutPts[n - 2].Y) * (p2x - p1x);
            if (rDen == 0)
                pOutPts.Add(MapPointBuilderEx.CreateMapPoint(p1x, p1y));
            else
            {
                // t is the position, along the previous leg, where the two leg lines cross, and
                // the previous end point moves there. Example: left offset 2 of
                // (0,0)-(10,0)-(10,10) gives legs (0,2)-(10,2) and (8,0)-(8,10). Here rDen is 100
                // and t is 0.8, so the corner becomes (8,2).
                double t = ((p1x - pOutPts[n - 2].X) * (p2y - p1y) - (p1y - pOutPts[n - 2].Y) * (p2x - p1x)) / rDen;
                pOutPts[n - 1] = MapPointBuilderEx.CreateMapPoint(pOutPts[n - 2].X + t * (pOutPts[n - 1].X - pOutPts[n - 2].X), pOutPts[n - 2].Y + t * (pOutPts[n - 1].Y - pOutPts[n - 2].Y));
            }

            // 添加结束点
            pOutPts.Add(MapPointBuilderEx.CreateMapPoint(p2x, p2y));

            accumulatedLength += segmentLength;
        }

        // Fewer than two points remain when every segment was skipped, for example when all are
        // zero-length.
        if (pOutPts.Count < 2)
            return null;

        return PolylineBuilderEx.CreatePolyline(pOutPts);
    }
        private MapPoint GetPerpendicularUnitVector(MapPoint pt1, MapPoint pt2, double distance)
        {
            double dx = pt2.X - pt1.X;
            double dy = pt2.Y - pt1.Y;
            double length = Math.Sqrt(dx * dx + dy * dy);

            if (length == 0)
                return MapPointBuilderEx.CreateMapPoint(0.0, 0.0);

            // 计算垂直方向的单位向量，然后乘以距离
            double offsetX = -dy / length * distance;
            double offsetY = dx / length * distance;

            return MapPointBuilderEx.CreateMapPoint(offsetX, offsetY);
        }

        /// <summary>
        /// Plain 2D Euclidean distance. Z and M values of the points are ignored.
        /// </summary>
        private double GetLength(MapPoint pPt1, MapPoint pPt2)
        {
            return Math.Sqrt(
                (pPt2.X - pPt1.X) * (pPt2.X - pPt1.X) + (pPt2.Y - pPt1.Y) * (pPt2.Y - pPt1.Y)
                );
        }


        /// <summary>
        /// 获取距离点
        /// </summary>
        /// <param name="rDistance"></param>
        /// <returns></returns>
        public MapPoint GetPointDefect(double rDistance)
        {
            double accum = 0.0;
            // Distances are valid only from 0 to Length inclusive. Anything outside returns null
            // instead of being clamped.
            if (rDistance < 0 || rDistance > Length)
                return null;

            // For curved geometry the point comes from GeometryEngine, measured as a length along
            // the actual curve. The Segments walk below only handles straight segments.
            if (Polyline != null && Polyline.HasCurves)
            {
                // GeometryEngine.QueryPoint 对于 Curve 类型是可用的（Location_Linear）
                var qpt = GeometryEngine.Instance.QueryPoint(Polyline, SegmentExtensionType.NoExtension, rDistance, AsRatioOrLength.AsLength);
                return qpt;
            }

            if (Segments == null || Polyline.Points == null) return null;
            var pPts = Polyline.Points;

            int nCount = Segments.Count;

            /// 找到距离点所在的线段
            int nSelectIndex = 0;
            // Zero-length segments are skipped without adding to accum. The first segment whose
            // end distance reaches rDistance is chosen, and the last segment is the fallback. With
            // segments 3, 4 and 5 and rDistance 5, index 1 is picked and accum is 3.
            for (int i = 0; i < nCount; i++)
            {
                var rLength = Segments[i];

                if (rLength == 0)
                    continue;

                if (rDistance <= accum + rLength || i == nCount - 1)
                {
                    nSelectIndex = i;
                    break;
                }

                accum += rLength;
            }

            // Guards the division below, since the interpolation divides by the chosen segment's
            // length.
            if (Segments[nSelectIndex] == 0) return null;

            /// 获取线段的起点和终点
            var pPt1 = pPts[nSelectIndex];
            var pPt2 = pPts[nSelectIndex + 1];

            /// 插值计算
            double rInterpolationDistance = rDistance - accum;
            // Clamping keeps the point between the segment's two vertices even when accum and
            // rDistance differ by rounding.
            if (rInterpolationDistance < 0)
                rInterpolationDistance = 0;
            if (rInterpolationDistance > Segments[nSelectIndex])
                rInterpolationDistance = Segments[nSelectIndex];

            // Linear interpolation: the point lies rInterpolationDistance along the segment from
            // pPt1. In the example above, it is 2 units into the segment of length 4.
            var x = pPt1.X + rInterpolationDistance * (pPt2.X - pPt1.X) / Segments[nSelectIndex];
            var y = pPt1.Y + rInterpolationDistance * (pPt2.Y - pPt1.Y) / Segments[nSelectIndex];

            return MapPointBuilderEx.CreateMapPoint(x, y);
        }
                  
        /// <summary>
        /// 创建管线缺陷线
        /// </summary>
        /// <param name="rDistance"></param>
        /// <param name="rBuffer"></param>
        /// <returns></returns>
        public Polyline GetDefect(double rDistance, double rBuffer = 1.0)
        {
            // Only distances beyond Length are rejected here. The buffer is applied around
            // rDistance afterwards.
            if (rDistance > Length)
                return null;

            if (Polyline != null && Polyline.HasCurves)
            {
                var pts = new List<MapPoint>();
                // On curved lines the two ends sit rBuffer before and after rDistance, clamped to
                // 0 and Length. Any end that GetPointDefect cannot place is left out of the point
                // list.
                double rDst = rDistance - rBuffer;
                if (rDst < 0) rDst = 0;
                var p1 = GetPointDefect(rDst);
                if (p1 != null)
                    pts.Add(p1);
                rDst = rDistance + rBuffer;
                if (rDst > Length) rDst = Length;
                var p2 = GetPointDefect(rDst);
                if (p2 != null)
                    pts.Add(p2);
                return PolylineBuilderEx.CreatePolyline(pts);
            }

            if (Segments == null || Polyline.Points == null) return null;
            var pPts = Polyline.Points;

            int nCount = Segments.Count;
            double accum = 0.0;

            /// 找到距离点所在的线段
            int nSelectIndex = 0;
            for (int i = 0; i < nCount; i++)
            {
                var rLength = Segments[i];

                if (rLength == 0)
                    continue;

                if (rDistance <= accum + rLength || i == nCount - 1)
                {
                    nSelectIndex = i;
                    break;
                }

                accum += rLength;
            }

            if (Segments[nSelectIndex] == 0) return null;

            /// 获取线段的起点和终点
            var pPt1 = pPts[nSelectIndex];
            var pPt2 = pPts[nSelectIndex + 1];

            /// 插值计算
            double rInterpolationDistance = rDistance - accum - rBuffer;
            if (rInterpolationDistance < 0)
                rInterpolationDistance = 0;
            if (rInterpolationDistance > Segments[nSelectIndex])
                rInterpolationDistance = Segments[nSelectIndex];

            // On straight lines both ends are clamped to the one segment holding rDistance, so the
            // defect line never bends at a vertex. With a segment starting at 20 of length 10,
            // rDistance 20.5 and rBuffer 1, the ends fall at 0 and 1.5 into the segment.
            var x = pPt1.X + rInterpolationDistance * (pPt2.X - pPt1.X) / Segments[nSelectIndex];
            var y = pPt1.Y + rInterpolationDistance * (pPt2.Y - pPt1.Y) / Segments[nSelectIndex];

            rInterpolationDistance = rDistance - accum + rBuffer;
            if (rInterpolationDistance < 0)
                rInterpolationDistance = 0;
            if (rInterpolationDistance > Segments[nSelectIndex])
                rInterpolationDistance = Segments[nSelectIndex];

            var x1 = pPt1.X + rInterpolationDistance * (pPt2.X - pPt1.X) / Segments[nSelectIndex];
            var y1 = pPt1.Y + rInterpolationDistance * (pPt2.Y - pPt1.Y) / Segments[nSelectIndex];

            var pts = new List<MapPoint>();
            pts.Add(MapPointBuilderEx.CreateMapPoint(x, y));
            pts.Add(MapPointBuilderEx.CreateMapPoint(x1, y1));

            return PolylineBuilderEx.CreatePolyline(pts);
        }          

        /// <summary>
        /// 点连插接线
        /// </summary>
        /// <param name="rDistance"></param>
        /// <param name="rHour"></param>
        /// <param name="rR"></param>
        /// <returns></returns>
        public Polyline GetConnection(double rDistance,double rHour ,double rR = 50.0)
        {
            // The connection starts at the point at rDistance and runs perpendicular to the
            // segment holding it, for a length of rR.
            if (rDistance > Length)
                return null;

            if (Segments == null || Polyline.Points == null) return null;
            var pPts = Polyline.Points;

            int nCount = Segments.Count;
            double accum = 0.0;

            /// 找到距离点所在的线段
            int nSelectIndex = 0;
            for (int i = 0; i < nCount; i++)
            {
                var rLength = Segments[i];

                if (rLength == 0)
                    continue;

                if (rDistance <= accum + rLength || i == nCount - 1)
                {
                    nSelectIndex = i;
                    break;
                }

                accum += rLength;
            }

            if (Segments[nSelectIndex] == 0)
                return null;

            /// 获取线段的起点和终点
            var pPt1 = pPts[nSelectIndex];
            var pPt2 = pPts[nSelectIndex + 1];

            /// 插值计算
            double rInterpolationDistance = rDistance - accum;
            if (rInterpolationDistance < 0)
                rInterpolationDistance = 0;
            if (rInterpolationDistance > Segments[nSelectIndex])
                rInterpolationDistance = Segments[nSelectIndex];

            var x = pPt1.X + rInterpolationDistance * (pPt2.X - pPt1.X) / Segments[nSelectIndex];
            var y = pPt1.Y + rInterpolationDistance * (pPt2.Y - pPt1.Y) / Segments[nSelectIndex];

            // 计算垂直方向
            var k = pPt2.X - pPt1.X != 0 ? (pPt2.Y - pPt1.Y) / (pPt2.X - pPt1.X) : double.PositiveInfinity;
            // k first holds the segment slope and then the perpendicular slope -1/k. A vertical
            // segment (slope infinity) gives k = -0, which makes a horizontal offset. A horizontal
            // segment gives an infinite k, which makes a vertical offset.
            k = -1.0 / k;
            // dx is never negative for a positive rR, so the side comes from the slope, not from
            // the segment's direction. Slope 1 with rR 50 gives k = -1, dx about 35.36 and dy
            // about -35.36.
            var dx = rR / Math.Sqrt(1 + Math.Pow(k, 2));
            // For infinite k, k times dx would be 0 times infinity. The sign of k picks the
            // vertical direction instead, and the length is the full rR.
            var dy = double.IsInfinity(k) ? Math.Sign(k) * rR : k * dx;
            // For rHour values of 6 or less the offset is negated, so the line is drawn to the
            // opposite side. The slope-1 example then becomes (-35.36, 35.36).
            if (rHour <= 6)
            {
                dx = dx * -1;
                dy = dy * -1;
            }
            else
                dy = dy * 1;

            var dist = 1.0;
           
            dx = dx * dist;
            dy = dy * dist;          

            var x1 = x + dx;
            var y1 = y + dy;

            MapPoint p0 = null;
            // On curved lines the start point is taken from the curve itself. The end point is
            // still offset from the chord-interpolated (x, y), and that chord point is also the
            // start whenever the curve query returns null.
            if (Polyline != null && Polyline.HasCurves)
            {
                p0 = GetPointDefect(rDistance);
            }

            if (p0 == null)
                p0 = MapPointBuilderEx.CreateMapPoint(x, y);

            var pts = new List<MapPoint>();
            pts.Add(p0);
            pts.Add(MapPointBuilderEx.CreateMapPoint(x1, y1));

            return PolylineBuilderEx.CreatePolyline(pts);
        }        

        /// <summary>
        /// 获取两距离之间的连续缺陷线
        /// </summary>
        /// <param name="rDistance1"></param>
        /// <param name="rDistance2"></param>
        /// <returns></returns>
        public Polyline GetContinousDefect(double rDistance1, double rDistance2) 
        {
            if (rDistance1 > Length)
                rDistance1 = Length;

            if (rDistance1 == rDistance2)
                return GetDefect(rDistance1);

            // After the swap rDistance1 is the smaller value, so the line always runs in the
            // polyline's own direction.
            if (rDistance1 > rDistance2)
            {
                var rDcst = rDistance1;
                rDistance1 = rDistance2;
                rDistance2 = rDcst;
            }

            if (rDistance2 > Length)
                rDistance2 = Length;

            if (Polyline != null && Polyline.HasCurves)
            {
                var pts = new List<MapPoint>();
                double step = rDistance2 - rDistance1;
                // Curved lines are sampled at 21 evenly spaced points from rDistance1 up to and
                // including rDistance2.
                for (int i = 0; i <= 20; i++)
                {
                    double rDst = rDistance1 + i * step / 20.0;
                    var p = GetPointDefect(rDst);
                    if (p != null)
                        pts.Add(p);
                }
                return PolylineBuilderEx.CreatePolyline(pts);
            }

            // The start and end points are each located with the same segment walk and
            // interpolation used by GetPointDefect. The vertices between them are then copied in
            // order.
            if (Segments == null || Polyline.Points == null) return null;
            var pPts = Polyline.Points;

            int nCount = Segments.Count;
            double accum = 0.0;                     

            /// 找到距离点所在的线段
            int nSelectIndex = 0;
            for(int i = 0; i < nCount; i++)
            {
                var rLength = Segments[i];

                if (rLength == 0)
                    continue;

                if(rDistance1 <= accum + rLength || i == nCount -1)
                {
                    nSelectIndex = i;
                    break;
                }

                accum += rLength;                
            }

            if (Segments[nSelectIndex] == 0)
                return null;

            /// 获取线段的起点和终点
            var pPt1 = pPts[nSelectIndex];
            var pPt2 = pPts[nSelectIndex + 1];

            /// 插值计算
            double rInterpolationDistance = rDistance1 - accum;
            if (rInterpolationDistance < 0)
                rInterpolationDistance = 0;
            if(rInterpolationDistance > Segments[nSelectIndex])
                rInterpolationDistance = Segments[nSelectIndex];

            var x = pPt1.X + rInterpolationDistance * (pPt2.X -pPt1.X) / Segments[nSelectIndex];
            var y = pPt1.Y + rInterpolationDistance * (pPt2.Y - pPt1.Y) / Segments[nSelectIndex];

            // 找到距离点2 所在的线段
            accum = 0.0;
            // The walk is restarted from zero because accum still holds the start of the first
            // distance's segment.
            int nSelectIndex1 = 0;
            for (int i = 0; i < nCount; i++)
            {
                var rLength = Segments[i];

                if (rLength == 0)
                    continue;

                if (rDistance2 <= accum + rLength || i == nCount - 1)
                {
                    nSelectIndex1 = i;
                    break;
                }

                accum += rLength;
            }
            if (Segments[nSelectIndex1] == 0)
                return null;

            /// 获取线段的起点和终点
            var pPt3 = pPts[nSelectIndex1];
            var pPt4 = pPts[nSelectIndex1 + 1];

            /// 插值计算
            rInterpolationDistance = rDistance2 - accum;
            if (rInterpolationDistance < 0)
                rInterpolationDistance = 0;
            if (rInterpolationDistance > Segments[nSelectIndex1])
                rInterpolationDistance = Segments[nSelectIndex1];

            var x1 = pPt3.X + rInterpolationDistance * (pPt4.X - pPt3.X) / Segments[nSelectIndex1];
            var y1 = pPt3.Y + rInterpolationDistance * (pPt4.Y - pPt3.Y) / Segments[nSelectIndex1];


            var pts = new List<MapPoint>();
            pts.Add(MapPointBuilderEx.CreateMapPoint(x, y));

            // The vertex after every segment from the start segment up to, but not including, the
            // end segment is copied. With segments 3, 4 and 5, a distance of 2 to 9 yields: a
            // point 2 into segment 0, vertex 1, vertex 2, and a point 2 into segment 2. When both
            // distances share a segment, only the two end points are used.
            if (nSelectIndex1 > nSelectIndex)
            {
                for (int i = nSelectIndex; i < nSelectIndex1; i++) 
                {
                    pts.Add(pPts[i + 1]);
                }
            }
            
            pts.Add(MapPointBuilderEx.CreateMapPoint(x1, y1));

            return PolylineBuilderEx.CreatePolyline(pts);
        }

        /// <summary>
        /// 获取调查线
        /// </summary>
        /// <param name="rSurveyLenth"></param>
        /// <param name="bDownstream"></param>
        /// <returns></returns>
        public Polyline GetSurveyLine(double rSurveyLenth, bool bDownstream)
        {
            // A non-positive survey length returns null. A length beyond Length is clamped later
            // by GetContinousDefect.
            if (rSurveyLenth <= 0)
                return null;

            double rStart = 0;
            double rEnd = rSurveyLenth;
            // When not downstream, the line covers the final rSurveyLenth of the polyline. With
            // Length 100 and 30, it runs from 70 to 100. A survey length of 150 starts at 0 and
            // covers the whole line.
            if (!bDownstream)
            {
                rStart = Length - rSurveyLenth;
                if (rStart < 0)
                    rStart = 0;
                rEnd = Length;
            }

            return GetContinousDefect(rStart, rEnd);
        }

        /// <summary>
        /// 样带
        /// </summary>
        /// <param name="nCount"></param>
        /// <param name="rR"></param>
        /// <returns></returns>
        public List<Polyline> GetTransectLines(int nCount, double rR = 50.0)
        {
            if (nCount <= 0)
                return null;

            // nCount stations are spaced evenly, leaving both ends out. Length 100 with nCount 3
            // puts transects at 25, 50 and 75. A zero Length gives rStep 0 and returns null.
            double rStep = Length / (nCount + 1);
            if (rStep <= 0)
                return null;

            var pLines = new List<Polyline>();

            for (int i = 1; i <= nCount; i++)
            {
                var pLine = GetTransectLine(i * rStep, rR);
                // Transects that could not be built, or that are 0.001 units or shorter, are left
                // out, so the list can hold fewer than nCount lines.
                if (pLine != null && !pLine.IsEmpty && pLine.Length > 0.001)
                    pLines.Add(pLine);
            }

            return pLines;
        }


        /// <summary>
        /// 获取样带线
        /// </summary>
        /// <param name="rDistance"></param>
        /// <returns></returns>
        public Polyline GetTransectLine(double rDistance, double rR = 50.0)
        {
            // Only the chord interpolation is used here, even for curved polylines, so the centre
            // point follows the straight segment between vertices.
            if (rDistance > Length)
                return null;

            if (Segments == null || Polyline.Points == null) return null;
            var pPts = Polyline.Points;

            int nCount = Segments.Count;
            double accum = 0.0;

            /// 找到距离点所在的线段
            int nSelectIndex = 0;
            for (int i = 0; i < nCount; i++)
            {
                var rLength = Segments[i];

                if (rLength == 0)
                    continue;

                if (rDistance <= accum + rLength || i == nCount - 1)
                {
                    nSelectIndex = i;
                    break;
                }

                accum += rLength;
            }

            if (Segments[nSelectIndex] == 0)
                return null;

            /// 获取线段的起点和终点
            var pPt1 = pPts[nSelectIndex];
            var pPt2 = pPts[nSelectIndex + 1];

            /// 插值计算
            double rInterpolationDistance = rDistance - accum;
            if (rInterpolationDistance < 0)
                rInterpolationDistance = 0;
            if (rInterpolationDistance > Segments[nSelectIndex])
                rInterpolationDistance = Segments[nSelectIndex];

            var x = pPt1.X + rInterpolationDistance * (pPt2.X - pPt1.X) / Segments[nSelectIndex];
            var y = pPt1.Y + rInterpolationDistance * (pPt2.Y - pPt1.Y) / Segments[nSelectIndex];

            // 计算垂直方向
            var k = pPt2.X - pPt1.X != 0 ? (pPt2.Y - pPt1.Y) / (pPt2.X - pPt1.X) : double.PositiveInfinity;
            // The perpendicular is found from the slope as in GetConnection: k becomes -1/k, and
            // infinite slopes are handled through Math.Sign. This gives an offset of length rR.
            k = -1.0 / k;
            var dx = rR / Math.Sqrt(1 + Math.Pow(k, 2));
            var dy = double.IsInfinity(k) ? Math.Sign(k) * rR : k * dx;

            var dist = 1.0;
          
            dx = dx * dist;
            dy = dy * dist;          

            var x1 = x + dx;
            var y1 = y + dy;
            // The transect is centred on the interpolated point and extends rR to each side, so
            // its full length is 2 times rR, for example 100 for the default rR of 50.
            var x2 = x - dx;
            var y2 = y - dy;

            var pts = new List<MapPoint>();            
            pts.Add(MapPointBuilderEx.CreateMapPoint(x1, y1));
            pts.Add(MapPointBuilderEx.CreateMapPoint(x2, y2));

            return PolylineBuilderEx.CreatePolyline(pts);            
        }
    }
}
