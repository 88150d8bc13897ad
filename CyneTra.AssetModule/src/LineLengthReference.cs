/*
 * Measures a polyline once, at construction, as straight vertex-to-vertex pieces, then answers
 * distance-along-line questions from that table. It can give the point at a distance, a short line
 * around a point, the stretch between two distances, a span of given length from either end, a
 * perpendicular connection or transect line at a distance, or an offset copy of the whole line.
 * Most queries repeat one walk: skip zero-length pieces, stop at the first piece whose cumulative
 * end reaches the distance (or at the last piece), then interpolate linearly inside it. When the
 * polyline has curves, GetPointDefect, GetDefect and GetContinousDefect go through
 * GeometryEngine.QueryPoint instead. Length stays the sum of straight chords even for curves.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using ArcGIS.Core.Geometry;

namespace CyneTra.AssetModule
{
    public class LineLengthReference
    {
        /// <summary>
        /// Đoạn 
        /// Độ dài
        /// </summary>
        Dictionary<int, double> Segments { get; set; }
        /// <summary>
        /// Sum of all Segments values; it stays 0 when Points is null or has fewer than two
        /// vertices, which makes every distance query above 0 fall outside the line.
        /// </summary>
        double Length { get; set; } = 0;
        /// <summary>
        /// Đường 
        /// </summary>
        Polyline Polyline { get; set; }

        /// <summary>
        /// Fills Segments with keys 0..Count-2, where key i is the planar distance from vertex i to
        /// vertex i+1. For example, vertices (0,0),(3,4),(3,10) give Segments {0:5, 1:6} and Length
        /// 11.
        /// </summary>
        public LineLengthReference(Polyline pLine)
        {
            Polyline = pLine;
            // map segment of polyline
            Segments = new Dictionary<int, double>();
            var pointCollection = pLine.Points;
            if (pointCollection != null)
            {
                var iCount = pointCollection.Count;

                for (var i = 1; i < iCount; i++)
                {
                    var pt1 = pointCollection[i - 1];
                    var pt2 = pointCollection[i];
                    Segments[i - 1] = GetLength(pt1, pt2);
                    Length += Segments[i - 1];
                }
            }
        }

        /// <summary>
        /// Builds a copy of the line offset by rDistance, to the left of the travel direction when
        /// bLeft is true and to the right otherwise; a negative rDistance flips the side. Returns
        /// null for fewer than two source vertices or when fewer than two offset points result.
        /// </summary>
        public Polyline GetParallelLine(double rDistance, bool trimEnds = false, bool bLeft = true)
        {
            if (Polyline == null || Polyline.Points == null || Polyline.Points.Count < 2)
                return null;

            var pointCollection = Polyline.Points;
            int pointCount = pointCollection.Count;
            List<MapPoint> points = new List<MapPoint>();

            // With trimming, 5% of Length is cut from each end, e.g. Length 200 keeps only the
            // stretch from 10 to 190.
            double trimPercentage = trimEnds ? 0.05 : 0;
            double startTrimLength = Length * trimPercentage;
            double endTrimLength = Length * (1 - trimPercentage);

            double currentLength = 0;
            for (int i = 0; i < pointCount - 1; i++)
            {
                var pt1 = pointCollection[i];
                var pt2 = pointCollection[i + 1];

                double segmentLength = Segments[i];

                // A segment that ends before the trimmed start still adds its length, so
                // currentLength keeps matching distance along the source line.
                if (currentLength + segmentLength < startTrimLength)
                {
                    currentLength += segmentLength;
                    continue;
                }

                if (currentLength > endTrimLength)
                {
                    break;
                }

                // Adjust start point
                if (currentLength < startTrimLength && currentLength + segmentLength >= startTrimLength)
                {
                    // Moves pt1 forward to the trimmed start and shortens the segment to match.
                    // For example, currentLength 0, segment 40 and start trim 10 give ratio 0.25,
                    // a remaining length of 30, and currentLength 10.
                    double startTrimRatio = (startTrimLength - currentLength) / segmentLength;
                    double newStartX = pt1.X + startTrimRatio * (pt2.X - pt1.X);
                    double newStartY = pt1.Y + startTrimRatio * (pt2.Y - pt1.Y);
                    pt1 = MapPointBuilderEx.CreateMapPoint(newStartX, newStartY);
                    segmentLength = segmentLength - (startTrimLength - currentLength);
                    currentLength = startTrimLength;
                }

                // Adjust end point
                if (currentLength + segmentLength > endTrimLength)
                {
                    // The ratio is measured from the possibly moved pt1 over the remaining
                    // segmentLength, so a segment trimmed at both ends is cut correctly in one
                    // pass.
                    double endTrimRatio = (endTrimLength - currentLength) / segmentLength;
                    double newEndX = pt1.X + endTrimRatio * (pt2.X - pt1.X);
                    double newEndY = pt1.Y + endTrimRatio * (pt2.Y - pt1.Y);
                    pt2 = MapPointBuilderEx.CreateMapPoint(newEndX, newEndY);
                    segmentLength = endTrimLength - currentLength;
                }

                double dx = pt2.X - pt1.X;
                double dy = pt2.Y - pt1.Y;

                double length = Math.Sqrt(dx * dx + dy * dy);
                // Skips segments that are zero-length or became zero after trimming, since no
                // direction can be derived from them.
                if (length == 0)
                {
                    // Avoid division by zero for zero-length segments
                    currentLength += segmentLength;
                    continue;
                }

                // Compute unit vectors for the left and right perpendiculars
                double leftUnitX, leftUnitY, rightUnitX, rightUnitY;

                // Left is the direction rotated 90 degrees counter-clockwise, (-dy, dx); right is
                // the clockwise rotation. A segment heading east with dx 10 and dy 0 gets (0,1) on
                // the left and (0,-1) on the right.
                if (bLeft)
                {
                    leftUnitX = -dy / length;
                    leftUnitY = dx / length;
                }
                else
                {
                    leftUnitX = dy / length;
                    leftUnitY = -dx / length;
                }

                // Create points for the parallel line at rDistance on the left
                double newX1 = pt1.X + leftUnitX * rDistance;
                double newY1 = pt1.Y + leftUnitY * rDistance;

                double newX2 = pt2.X + leftUnitX * rDistance;
                double newY2 = pt2.Y + leftUnitY * rDistance;

                // Every leg stays parallel to its source segment. At a bend the previous leg's end
                // is moved to where the two offset legs' lines meet, so the legs neither skew nor
                // fold back over the source line.
                double rDen = points.Count < 2 ? 0 : (points[points.Count - 1].X - points[points.Count - 2].X) * (newY2 - newY1)
                    - (points[points.Count - 1].Y - points[points.Count - 2].Y) * (newX2 - newX1);
                // rDen is the 2D cross product of the previous offset leg and the new one. It is 0
                // when fewer than two points exist or the legs are parallel, and then the new
                // leg's start is added as its own vertex. Otherwise t locates where the new leg's
                // line cuts the previous leg's line. Tracing (0,0),(10,0),(10,10) with offset 1 on
                // the left gives a first leg of (0,1),(10,1). The second leg runs from (9,0) to
                // (9,10), so rDen is 100 and t is 0.9. (10,1) becomes (9,1), and the result is
                // (0,1),(9,1),(9,10).
                if (rDen == 0)
                    points.Add(MapPointBuilderEx.CreateMapPoint(newX1, newY1));
                else
                {
                    MapPoint pA = points[points.Count - 2], pB = points[points.Count - 1];
                    double t = ((newX1 - pA.X) * (newY2 - newY1) - (newY1 - pA.Y) * (newX2 - newX1)) / rDen;
                    points[points.Count - 1] = MapPointBuilderEx.CreateMapPoint(pA.X + t * (pB.X - pA.X), pA.Y + t * (pB.Y - pA.Y));
                }

                points.Add(MapPointBuilderEx.CreateMapPoint(newX2, newY2));

                currentLength += segmentLength;
            }

            // Can happen when every segment was skipped as zero-length or lay outside the trimmed
            // range.
            if (points.Count < 2)
                return null;

            return PolylineBuilderEx.CreatePolyline(points);
        }

        /// <summary>
        /// Returns the left perpendicular of pt1→pt2 scaled by distance, packed into a MapPoint as
        /// vector components rather than as a location. The result has length |distance|, and it is
        /// (0,0) for coincident points.
        /// </summary>
        MapPoint GetPerpendicularUnitVector(MapPoint pt1, MapPoint pt2, double distance)
        {
            double dx = pt2.X - pt1.X;
            double dy = pt2.Y - pt1.Y;
            double length = Math.Sqrt(dx * dx + dy * dy);

            if (length == 0)
                return MapPointBuilderEx.CreateMapPoint(0, 0);

            double unitX = -dy / length * distance;
            double unitY = dx / length * distance;

            return MapPointBuilderEx.CreateMapPoint(unitX, unitY);
        }

        /// <summary>
        /// Planar Euclidean distance in the coordinate units of X and Y, ignoring Z.
        /// </summary>
        double GetLength(MapPoint pPt1, MapPoint pPt2)
        {
            return (Math.Sqrt((pPt2.X - pPt1.X) * (pPt2.X - pPt1.X) + (pPt2.Y - pPt1.Y) * (pPt2.Y - pPt1.Y)));
        }

        /// <summary>
        /// Lấy toạ độ điểm bằng khoảng cách
        /// </summary>
        /// <param name="rDistance"></param>
        /// <returns></returns>
        public MapPoint GetPointDefect(double rDistance)
        {
            // Only distances within [0, Length] are answered; anything else gives null.
            if (rDistance < 0 || rDistance > Length)
                return null;

            // For curved lines the true geometry is queried by length along the line, so the
            // straight Segments table is bypassed.
            if (Polyline != null && Polyline.HasCurves)
            {
                var ret = ArcGIS.Core.Geometry.GeometryEngine.Instance.QueryPoint(Polyline, SegmentExtensionType.NoExtension, rDistance, AsRatioOrLength.AsLength);
                return ret as MapPoint;
            }

            if (Segments == null || Polyline.Points == null)
                return null;

            // Lấy polyline trên viewer
            var pts = Polyline.Points;
            // Số đường gấp khúc
            var iCount = Segments.Count;
            // Khoảng cách từng đoạn
            double rLength = 0;
            // Vị trí đoạn chứa khoảng cách
            var iIndex = 0;
            // Using the table {0:5, 1:6} and rDistance 7: at i=0, 7 <= 5 fails and rLength becomes
            // 5. At i=1, 7 <= 11 holds, so iIndex is 1 and rLength stays 5. The i == iCount-1
            // clause stops on the last piece when rounding leaves rDistance just past the
            // cumulative sum.
            for (var i = 0; i < iCount; i++)
            {
                double rSegmentLength = Segments[i];
                if (rSegmentLength == 0)
                    continue;
                if (rDistance <= (rLength + rSegmentLength) || i == iCount - 1)
                {
                    iIndex = i;
                    break;
                }

                rLength += rSegmentLength;
            }

            // Số đoạn rỗng
            if (Segments[iIndex] == 0)
                return null;

            var pt1 = pts[iIndex];
            var pt2 = pts[iIndex + 1];

            // Clamping keeps the point on the chosen segment. Continuing the example, rDelta 2 on
            // (3,4)→(3,10) gives (3,6).
            double rDelta = rDistance - rLength;
            if (rDelta < 0)
                rDelta = 0;
            if (rDelta > Segments[iIndex])
                rDelta = Segments[iIndex];

            var rX = pt1.X + rDelta * (pt2.X - pt1.X) / Segments[iIndex];
            var rY = pt1.Y + rDelta * (pt2.Y - pt1.Y) / Segments[iIndex];

            return MapPointBuilderEx.CreateMapPoint(rX, rY, Polyline.SpatialReference);

        }
        /// <summary>
        /// Lấy vùng khuyết tật, buffer điểm
        /// </summary>
        /// <param name="rDistance"></param>
        public Polyline GetDefect(double rDistance, double rBuffer = 1)
        {
            // Returns a two-point line centred on rDistance that extends rBuffer each way along
            // the line.
            if (rDistance > Length)
                return null;

            if (Polyline != null && Polyline.HasCurves)
            {
                var curvePoints = new List<MapPoint>();
                // On curved lines both ends are clamped to [0, Length] and found by
                // GetPointDefect, and the result is the straight line between those two points.
                var d = rDistance - rBuffer;
                if (d < 0)
                    d = 0;
                var curveStart = GetPointDefect(d);
                if (curveStart != null)
                    curvePoints.Add(curveStart);

                d = rDistance + rBuffer;
                if (d > Length)
                    d = Length;

                var curveEnd = GetPointDefect(d);
                if (curveEnd != null)
                    curvePoints.Add(curveEnd);
                return PolylineBuilderEx.CreatePolyline(curvePoints, Polyline.SpatialReference);
            }
            if (Segments == null || Polyline.Points == null)
                return null;

            // Lấy polyline trên viewer
            var pts = Polyline.Points;
            // Số đường gấp khúc
            var iCount = Segments.Count;
            // Khoảng cách từng đoạn
            double rLength = 0;
            // Vị trí đoạn chứa khoảng cách
            var iIndex = 0;
            for (var i = 0; i < iCount; i++)
            {
                double rSegmentLength = Segments[i];
                if (rSegmentLength == 0)
                    continue;
                if (rDistance <= (rLength + rSegmentLength) || i == iCount - 1)
                {
                    iIndex = i;
                    break;
                }

                rLength += rSegmentLength;
            }

            // Số đoạn rỗng
            if (Segments[iIndex] == 0)
                return null;

            var pt1 = pts[iIndex];
            var pt2 = pts[iIndex + 1];

            // In the straight case both ends are clamped to the single segment containing
            // rDistance, so the line never crosses a vertex. With a segment spanning cumulative 5
            // to 11, rDistance 6 and buffer 2, rDelta becomes 0 (clamped from -1) and then 3,
            // giving a line from 5 to 8.
            double rDelta = rDistance - rLength - rBuffer;
            if (rDelta < 0)
                rDelta = 0;
            if (rDelta > Segments[iIndex])
                rDelta = Segments[iIndex];
            // Tọa độ Từ
            var rX1 = pt1.X + rDelta * (pt2.X - pt1.X) / Segments[iIndex];
            var rY1 = pt1.Y + rDelta * (pt2.Y - pt1.Y) / Segments[iIndex];

            rDelta = rDistance - rLength + rBuffer;
            if (rDelta < 0)
                rDelta = 0;
            if (rDelta > Segments[iIndex])
                rDelta = Segments[iIndex];
            // Tọa độ Đến
            var rX2 = pt1.X + rDelta * (pt2.X - pt1.X) / Segments[iIndex];
            var rY2 = pt1.Y + rDelta * (pt2.Y - pt1.Y) / Segments[iIndex];

            var ret = new List<MapPoint>();
            ret.Add(MapPointBuilderEx.CreateMapPoint(rX1, rY1, Polyline.SpatialReference));
            ret.Add(MapPointBuilderEx.CreateMapPoint(rX2, rY2, Polyline.SpatialReference));
            return PolylineBuilderEx.CreatePolyline(ret, Polyline.SpatialReference);
        }
        /// <summary>
        /// Đường kết nối 2 đồng hồ (giờ đồng hồ), (mã quản lý)
        /// </summary>
        /// <param name="rDistance"></param>
        /// <param name="rHour"></param>
        /// <returns></returns>
        public Polyline GetConnection(double rDistance, double rHour, double rR = 50)
        {
            // Draws a line of length rR from the point at rDistance, perpendicular to the segment
            // that holds it; rHour picks the side.
            if (rDistance > Length)
                return null;
            if (Segments == null || Polyline.Points == null)
                return null;

            // Lấy polyline trên viewer
            var pts = Polyline.Points;
            // Số đường gấp khúc
            var iCount = Segments.Count;
            // Khoảng cách từng đoạn
            double rLength = 0;
            // Vị trí đoạn chứa khoảng cách
            var iIndex = 0;
            for (var i = 0; i < iCount; i++)
            {
                double rSegmentLength = Segments[i];
                if (rSegmentLength == 0)
                    continue;
                if (rDistance <= (rLength + rSegmentLength) || i == iCount - 1)
                {
                    iIndex = i;
                    break;
                }

                rLength += rSegmentLength;
            }

            // Số đoạn rỗng
            if (Segments[iIndex] == 0)
                return null;

            var pt1 = pts[iIndex];
            var pt2 = pts[iIndex + 1];

            double rDelta = rDistance - rLength;
            if (rDelta < 0)
                rDelta = 0;
            if (rDelta > Segments[iIndex])
                rDelta = Segments[iIndex];
            // Tọa độ Từ
            var rX = pt1.X + rDelta * (pt2.X - pt1.X) / Segments[iIndex];
            var rY = pt1.Y + rDelta * (pt2.Y - pt1.Y) / Segments[iIndex];

            // Tính vector pháp tuyến
            double dx = pt2.X - pt1.X;
            double dy = pt2.Y - pt1.Y;
            double length = Math.Sqrt(dx * dx + dy * dy);

            if (length <= 0)
                return null; // Tránh lỗi chia 0

            // Tọa độ Đến
            bool isLeft = rHour > 0 && rHour <= 6;
            double nx = isLeft ? (dy / length) : (-dy / length);
            double ny = isLeft ? (-dx / length) : (dx / length);

            double dnx = nx * rR;
            double dny = ny * rR;

            double rX2 = rX + dnx;
            double rY2 = rY + dny;

            // On curved lines the start comes from the true curve, but the direction is still
            // taken from the straight chord of the vertex segment.
            var pointDefect = Polyline.HasCurves ? GetPointDefect(rDistance) : null;
            if (pointDefect == null)
                pointDefect = MapPointBuilderEx.CreateMapPoint(rX, rY, Polyline.SpatialReference);

            var ret = new List<MapPoint>();
            ret.Add(pointDefect);
            ret.Add(MapPointBuilderEx.CreateMapPoint(rX2, rY2, Polyline.SpatialReference));
            return PolylineBuilderEx.CreatePolyline(ret, Polyline.SpatialReference);
        }
        /// <summary>
        /// Đoạn liên tục 2 điểm
        /// </summary>
        /// <param name="rDistance1"></param>
        /// <param name="rDistance2"></param>
        /// <returns></returns>
        public Polyline GetContinousDefect(double rDistance1, double rDistance2)
        {
            // The order of steps matters. rDistance1 is clamped before the equality test, so equal
            // inputs, or a start beyond the end, fall back to GetDefect with its default buffer of
            // 1. The two distances are then swapped into ascending order, and only after that is
            // the upper one clamped to Length.
            if (rDistance1 > Length) rDistance1 = Length;
            if (rDistance1 == rDistance2)
                return GetDefect(rDistance1);
            if (rDistance1 > rDistance2)
            {
                double temp = rDistance1;
                rDistance1 = rDistance2;
                rDistance2 = temp;
            }
            if (rDistance2 > Length)
                rDistance2 = Length;
            if (Polyline != null && Polyline.HasCurves)
            {
                // Sample polyline to build a polyline for defect region
                var curvePoints = new List<MapPoint>();
                // Curves are sampled in 20 even steps starting at rDistance1. For example, 100 to
                // 200 gives points at 100, 105, and so on up to 200.
                double d = rDistance2 - rDistance1;
                int steps = 20;
                for (int i = 0; i <= steps; i++)
                {
                    double d1 = rDistance1 + i * d / steps;
                    // GetPointDefect returns null for out-of-range samples, which are dropped, so
                    // the curve result can have fewer than 21 points.
                    var pt = GetPointDefect(d1);
                    if (pt != null)
                        curvePoints.Add(pt);
                }
                return PolylineBuilderEx.CreatePolyline(curvePoints, Polyline.SpatialReference);
            }
            if (Segments == null || Polyline.Points == null)
                return null;

            // Lấy polyline trên viewer
            var pts = Polyline.Points;
            // Số đường gấp khúc
            var iCount = Segments.Count;
            // Khoảng cách từng đoạn
            double rLength = 0;
            // Vị trí đoạn chứa khoảng cách
            var iIndex = 0;
            // Finds the segment and cumulative start for rDistance1 with the same walk as
            // GetPointDefect.
            for (var i = 0; i < iCount; i++)
            {
                double rSegmentLength = Segments[i];
                if (rSegmentLength == 0)
                    continue;
                if (rDistance1 <= (rLength + rSegmentLength) || i == iCount - 1)
                {
                    iIndex = i;
                    break;
                }

                rLength += rSegmentLength;
            }

            // Số đoạn rỗng
            if (Segments[iIndex] == 0)
                return null;

            var pt1 = pts[iIndex];
            var pt2 = pts[iIndex + 1];

            double rDelta = rDistance1 - rLength;
            if (rDelta < 0)
                rDelta = 0;
            if (rDelta > Segments[iIndex])
                rDelta = Segments[iIndex];
            // Tọa độ Từ
            var rX1 = pt1.X + rDelta * (pt2.X - pt1.X) / Segments[iIndex];
            var rY1 = pt1.Y + rDelta * (pt2.Y - pt1.Y) / Segments[iIndex];

            // Lấy vị trí đến 
            rLength = 0;
            var jIndex = 0;
            // A second walk from zero finds the segment holding rDistance2; rLength is reset
            // because it now measures up to jIndex.
            for (var i = 0; i < iCount; i++)
            {
                double rSegmentLength = Segments[i];
                if (rSegmentLength == 0)
                    continue;
                if (rDistance2 <= (rLength + rSegmentLength) || i == iCount - 1)
                {
                    jIndex = i;
                    break;
                }

                rLength += rSegmentLength;
            }

            // Số đoạn rỗng
            if (Segments[jIndex] == 0)
                return null;

            var pt4 = pts[jIndex];
            var pt5 = pts[jIndex + 1];


            rDelta = rDistance2 - rLength;
            if (rDelta < 0)
                rDelta = 0;
            if (rDelta > Segments[jIndex])
                rDelta = Segments[jIndex];
            var rX3 = pt4.X + rDelta * (pt5.X - pt4.X) / Segments[jIndex];
            var rY3 = pt4.Y + rDelta * (pt5.Y - pt4.Y) / Segments[jIndex];

            var ret = new List<MapPoint>();
            ret.Add(MapPointBuilderEx.CreateMapPoint(rX1, rY1, Polyline.SpatialReference));

            // The vertices between the two segments, iIndex+1 through jIndex, are copied from
            // Points in between the interpolated ends. For vertices (0,0),(3,4),(3,10) and
            // distances 2 to 8, this gives (1.2,1.6),(3,4),(3,7).
            if (jIndex > iIndex)
            {
                for (int i = iIndex; i < jIndex; i++)
                {
                    ret.Add(pts[i + 1]);
                }
            }

            ret.Add(MapPointBuilderEx.CreateMapPoint(rX3, rY3, Polyline.SpatialReference));
            return PolylineBuilderEx.CreatePolyline(ret, Polyline.SpatialReference);
        }
        /// <summary>
        /// Lấy đoạn khảo sát ( chiều dài khảo sát, (ngược/xuôi dòng))
        /// </summary>
        /// <param name="rSurveyLenth"></param>
        /// <param name="bDownstream"></param>
        /// <returns></returns>
        public Polyline GetSurveyLine(double rSurveyLenth, bool bDownstream)
        {
            // Downstream takes the first rSurveyLenth of the line. Otherwise it takes the last
            // rSurveyLenth, so with Length 11 and a length of 4 that is the stretch from 7 to 11.
            // Over-long requests are clamped here or inside GetContinousDefect.
            if (rSurveyLenth <= 0)
                return null;

            double rDistance1 = 0;
            double rDistance2 = rSurveyLenth;
            if (!bDownstream)
            {
                rDistance1 = (Length - rSurveyLenth);
                if (rDistance1 < 0)
                    rDistance1 = 0;
                rDistance2 = Length;
            }
            return GetContinousDefect(rDistance1, rDistance2);
        }

        /// <summary>
        /// Lấy các đoạn tiết diện
        /// </summary>
        /// <param name="nCount"></param>
        public List<Polyline> GetTransectLines(int nCount, double rR = 50)
        {
            // Places nCount transects at equal spacing Length/(nCount+1), leaving the ends out.
            // For example, Length 100 with 3 transects gives 25, 50 and 75. A null Length gives no
            // result.
            if (nCount <= 0)
                return null;

            double rDistance = Length / (nCount + 1);
            if (rDistance <= 0)
                return null;

            var ret = new List<Polyline>();
            for (int i = 1; i <= nCount; i++)
            {
                var line = GetTransectLine(i * rDistance, rR);
                // Null, empty or near-zero lines are dropped, so the list can hold fewer than
                // nCount lines.
                if (line != null && !line.IsEmpty && line.Length > 0.001)
                    ret.Add(line);
            }

            return ret;
        }

        /// <summary>
        /// Lấy đoạn tiết diện
        /// </summary>
        /// <param name="rDistance"></param>
        public Polyline GetTransectLine(double rDistance, double rR = 50)
        {
            // Returns a line of total length 2*rR centred on the point at rDistance and
            // perpendicular to the segment holding it.
            if (rDistance > Length)
                return null;

            if (Segments == null || Polyline.Points == null)
                return null;

            // Lấy polyline trên viewer
            var pts = Polyline.Points;
            // Số đường gấp khúc
            var iCount = Segments.Count;
            // Khoảng cách từng đoạn
            double rLength = 0;
            // Vị trí đoạn chứa khoảng cách
            var iIndex = 0;
            for (var i = 0; i < iCount; i++)
            {
                double rSegmentLength = Segments[i];
                if (rSegmentLength == 0)
                    continue;
                if (rDistance <= (rLength + rSegmentLength) || i == iCount - 1)
                {
                    iIndex = i;
                    break;
                }

                rLength += rSegmentLength;
            }

            // Số đoạn rỗng
            if (Segments[iIndex] == 0)
                return null;

            var pt1 = pts[iIndex];
            var pt2 = pts[iIndex + 1];

            var rDelta = rDistance - rLength;
            if (rDelta < 0)
                rDelta = 0;
            if (rDelta > Segments[iIndex])
                rDelta = Segments[iIndex];
            // Tọa độ Từ
            var rX = pt1.X + rDelta * (pt2.X - pt1.X) / Segments[iIndex];
            var rY = pt1.Y + rDelta * (pt2.Y - pt1.Y) / Segments[iIndex];

            // Tìm đường vuông góc tại rDistance với đoạn rR
            double a = pt2.X - pt1.X != 0 ? (pt2.Y - pt1.Y) / (pt2.X - pt1.X) : double.PositiveInfinity;
            a = -1 / a; // Get vuong goc
            double dx = rR / Math.Sqrt(1 + Math.Pow(a, 2));
            double dy = double.IsInfinity(a) ? rR : a * dx;

            // rR1 scales the half-length; at 1 it leaves dx and dy unchanged.
            double rR1 = 1;
            dx = dx * rR1;
            dy = dy * rR1;

            double x1 = rX + dx;
            double y1 = rY + dy;

            double x2 = rX - dx;
            double y2 = rY - dy;

            var ret = new List<MapPoint>();
            ret.Add(MapPointBuilderEx.CreateMapPoint(x1, y1));
            ret.Add(MapPointBuilderEx.CreateMapPoint(x2, y2));
            return PolylineBuilderEx.CreatePolyline(ret);
        }
    }
}
