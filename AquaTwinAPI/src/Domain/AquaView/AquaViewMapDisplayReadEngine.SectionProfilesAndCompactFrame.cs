/*
 * Samples cross-section outlines point by point from a shared SectionShape, trims asset output to
 * one timestep, splits a sequence into contiguous segments at minimum squared error, and compacts
 * Map Display frames. Each outline class reads the shape's dimensions and returns points through
 * shape.Point, so callers choose the indices that trace a curve. AquaViewMapDisplayCompactFrame
 * replaces each layer's asset order with a hash the client must already hold, and it sends only
 * the non-valid states.
 */
using CyneTra.AquaView.Contracts.HostViewer;

namespace AquaTwinAPI.Domain.AquaView;

internal sealed partial class AquaViewMapDisplayReadEngine
{
    private sealed partial class SectionShape
    {
        /// <summary>
        /// Indices 0 to 12 walk x from +parameter/2 to -parameter/2. y follows an elliptical arc
        /// from the springing level at both ends up to height at index 6. The springing level is
        /// width, or 0 when width is null, clamped into 0 to height.
        /// </summary>
        internal AquaViewMapDisplayPoint2D ArchPoint(int index)
        {
            var x = parameter / 2d - parameter * index / 12d;
            var springing = Math.Clamp(width.GetValueOrDefault(), 0d, height);
            return Point(x, springing + (height - springing) * Math.Sqrt(Math.Max(0d, 1d - Math.Pow(2d * x / parameter, 2d))));
        }
    }

    private sealed class VerticalCentering
    {
        public double bottom;
        public SectionShape shape;

        /// <summary>
        /// Shifts y down by bottom plus half the height; with bottom 0 and height 2, the points y=0
        /// and y=2 map to -1 and 1.
        /// </summary>
        internal AquaViewMapDisplayPoint2D Center(AquaViewMapDisplayPoint2D point)
            => new AquaViewMapDisplayPoint2D(point.X, point.Y - bottom - shape.height / 2d);
    }

    private sealed class PowerCurve
    {
        public double exponent;
        public SectionShape shape;

        /// <summary>
        /// x steps from -halfWidth by actualWidth/12. y is height times |x/halfWidth| raised to
        /// exponent: 0 at the centre and height where |x| equals halfWidth. An exponent of 2 gives
        /// a parabola.
        /// </summary>
        internal AquaViewMapDisplayPoint2D CurvePoint(int index)
        {
            var x = -shape.halfWidth + shape.actualWidth * index / 12d;
            return shape.Point(x, shape.height * Math.Pow(Math.Abs(x / shape.halfWidth), exponent));
        }
    }

    private sealed class ArcCrown
    {
        public double shoulder;
        public double radius;
        public SectionShape shape;

        /// <summary>
        /// x steps down from halfWidth. Subtracting the circle's height at halfWidth puts the crown
        /// at shoulder where |x| equals halfWidth, and it rises by radius minus that value at x=0.
        /// Math.Max keeps negative values out of the square roots.
        /// </summary>
        internal AquaViewMapDisplayPoint2D CrownPoint(int index)
        {
            var x = shape.halfWidth - shape.actualWidth * index / 12d;
            return shape.Point(x, shoulder + Math.Sqrt(Math.Max(0d, radius * radius - x * x)) - Math.Sqrt(Math.Max(0d, radius * radius - shape.halfWidth * shape.halfWidth)));
        }
    }

    private sealed class CircularInvert
    {
        public double radius;
        public SectionShape shape;

        /// <summary>
        /// Uses 11 points, indices 0 to 10. y is 0 at the centre and climbs the circle of this
        /// radius toward the sides.
        /// </summary>
        internal AquaViewMapDisplayPoint2D InvertPoint(int index)
        {
            var x = -shape.halfWidth + shape.actualWidth * index / 10d;
            return shape.Point(x, radius - Math.Sqrt(Math.Max(0d, radius * radius - x * x)));
        }
    }

    private sealed class EggProfile
    {
        public double widestAt;
        public double widthRatio;
        public SectionShape shape;

        /// <summary>
        /// Indices 0 to 8 map to fractions 0 to 1 of height. spread is 1 at fraction widestAt and
        /// is forced to 0 at both ends; it scales a half-width of height*widthRatio/2. Example:
        /// with widestAt 0.5, fraction 0.5 gives 1, and 0.25 gives 0.5^0.5*1.5^0.5 ≈ 0.87.
        /// </summary>
        internal AquaViewMapDisplayPoint2D EggPoint(int index, double sign)
        {
            var fraction = index / 8d;
            var spread = fraction == 0d || fraction == 1d
                ? 0d
                : Math.Pow(fraction / widestAt, widestAt) * Math.Pow((1d - fraction) / (1d - widestAt), 1d - widestAt);
            return shape.Point(sign * shape.height * widthRatio / 2d * spread, fraction * shape.height);
        }

        internal AquaViewMapDisplayPoint2D LeftPoint(int index) => EggPoint(index, -1d);

        internal AquaViewMapDisplayPoint2D RightPoint(int index) => EggPoint(index, 1d);
    }

    private sealed class Dome
    {
        public double radius;
        public double shoulder;
        public SectionShape shape;

        /// <summary>
        /// x runs from radius to -radius over 13 points, and y rises on an elliptical curve from
        /// shoulder at the edges to height at x=0.
        /// </summary>
        internal AquaViewMapDisplayPoint2D DomePoint(int index)
        {
            var x = radius - 2d * radius * index / 12d;
            return shape.Point(x, shoulder + (shape.height - shoulder) * Math.Sqrt(Math.Max(0d, 1d - Math.Pow(x / radius, 2d))));
        }
    }

    private static string AssetKey(AquaViewMapDisplayModelSnapshot frame, AquaViewMapDisplayModelAsset asset)
        => CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayAssetKey.Create(frame.ProjectId, frame.Domain, asset.ObjectTypeId, asset.AssetId);

    /// <summary>
    /// With no loaded step, the output is cut to just [Output[timestepIndex]], or to empty when the
    /// index is out of range. A different loaded step gives empty output, and a matching loaded
    /// step leaves the asset unchanged. Example: loaded null, 24 frames, step 3 gives one frame;
    /// loaded 5, step 4 gives none.
    /// </summary>
    private static AquaViewMapDisplayModelAsset AtTimestep(AquaViewMapDisplayModelSnapshot frame, int timestepIndex, AquaViewMapDisplayModelAsset asset)
        => frame.LoadedOutputTimestepIndex != timestepIndex
            ? asset with
            {
                Output = frame.LoadedOutputTimestepIndex == null && timestepIndex < asset.Output.Count
                    ? [asset.Output[timestepIndex]]
                    : []
            }
            : asset;

    private sealed class OptimalBreaks
    {
        public double[] sums;
        public double[] squares;
        public int length;
        public double[][] costs;
        public int[][] backtrack;

        /// <summary>
        /// Returns the sum of squared deviations from the mean over the inclusive range, using
        /// prefix arrays where sums[i] and squares[i] cover the first i values. Example: the values
        /// 1,2,3 give 14 - 36/3 = 2. Math.Max absorbs small negative rounding results.
        /// </summary>
        internal double SegmentCost(int start, int end)
        {
            var count = end - start + 1;
            var sum = sums[end + 1] - sums[start];
            return Math.Max(0d, squares[end + 1] - squares[start] - sum * sum / count);
        }

        /// <summary>
        /// The int argument is ignored, and each call returns a fresh row of length entries.
        /// </summary>
        internal double[] InfiniteRow(int _) => Enumerable.Repeat(double.PositiveInfinity, length).ToArray();

        internal int[] UnsetRow(int _) => Enumerable.Repeat(-1, length).ToArray();

        /// <summary>
        /// Fills row state.currentCluster for positions left..right by divide and conquer. The
        /// middle position tries each start of its last segment from max(currentCluster,
        /// optionLeft) to min(middle, optionRight), costing the previous row at option-1 plus that
        /// segment. The winning start then caps the left half's search and floors the right half's.
        /// If no finite cost is found, best stays -1 and both halves keep the parent's bounds.
        /// </summary>
        internal void Solve(int left, int right, int optionLeft, int optionRight, ref ClusterState state)
        {
            if (left > right) return;
            var middle = (left + right) / 2;
            var best = -1;
            var bestCost = double.PositiveInfinity;
            var last = Math.Min(middle, optionRight);
            for (var option = Math.Max(state.currentCluster, optionLeft); option <= last; option++)
            {
                var cost = costs[state.currentCluster - 1][option - 1] + SegmentCost(option, middle);
                if (cost < bestCost)
                {
                    bestCost = cost;
                    best = option;
                }
            }
            costs[state.currentCluster][middle] = bestCost;
            backtrack[state.currentCluster][middle] = best;
            Solve(left, middle - 1, optionLeft, best < 0 ? optionRight : best, ref state);
            Solve(middle + 1, right, best < 0 ? optionLeft : best, optionRight, ref state);
        }
    }

    /// <summary>
    /// currentCluster is the row being filled, and passing it by ref lets every recursive call
    /// share it.
    /// </summary>
    private struct ClusterState
    {
        public int currentCluster;
    }
}

internal static class AquaViewMapDisplayCompactFrame
{
    internal const string EncodingName = "indexed-values-v1";
    /// <summary>
    /// Hashes the asset order as length-prefixed keys, so ["ab","c"] and ["a","bc"] become
    /// "2:ab1:c" and "1:a2:bc" and cannot collide. The result is "sha256:" plus the lowercase hex
    /// digest of the UTF-8 bytes. It is cached per list instance by reference, not content, and the
    /// cache entry lasts only as long as the list.
    /// </summary>
    internal static string Reference(IReadOnlyList<string> order) => References.GetValue(order, keys =>
    {
        var payload = new System.Text.StringBuilder();
        foreach (var key in keys)
            payload.Append(key.Length.ToString(System.Globalization.CultureInfo.InvariantCulture)).Append(':').Append(key);
        return new OrderReference("sha256:" + Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(payload.ToString()))).ToLowerInvariant());
    }).Value;
    private static readonly System.Runtime.CompilerServices.ConditionalWeakTable<IReadOnlyList<string>, OrderReference> References = new();
    private sealed record OrderReference(string Value);
    internal static CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayFrameV1 Encode(
        CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayFrameV1 frame,
        CyneTra.AquaView.Contracts.HostViewer.AquaViewMapDisplayFrameRequestV1 request)
    {
        // A request with no encoding gets the frame unchanged, and any name other than
        // EncodingName is rejected.
        if (request.FrameEncoding == null) return frame;
        if (request.FrameEncoding != EncodingName)
            throw new MapDisplayRequestException("Unsupported Map Display frame encoding.");
        var encoded = frame.LayerValues.Select(layer =>
        {
            var currentReference = Reference(layer.AssetOrder);
            // The client must have acknowledged exactly this hash for the layer's object type. A
            // missing map, a missing type or a different hash all fail the request.
            if (request.AssetOrderReferences?.TryGetValue(layer.ObjectTypeId, out var acknowledgedReference) != true || acknowledgedReference != currentReference)
                throw new MapDisplayRequestException("Map Display compact asset order does not match the current run.");
            // Only non-"valid" states are sent, keyed by asset position, so an omitted position
            // means "valid".
            var overrides = new Dictionary<int, string>();
            for (var index = 0; index < layer.ValueStates.Count; index++)
                if (layer.ValueStates[index] != "valid") overrides.Add(index, layer.ValueStates[index]);
            // Typed values are dropped only when each one is null where the number is null, or is
            // a double equal to the number, so the client can rebuild them from Values. Any
            // string, bool, NaN or count mismatch keeps the full list.
            var losslessTyped = layer.TypedValues != null && layer.TypedValues.Count == layer.Values.Count && layer.TypedValues.Select((value, i) => value switch
            {
                double number => number == layer.Values[i],
                null => layer.Values[i] == null,
                _ => false
            }).All(equal => equal);
            return layer with { AssetOrder = [], AssetOrderReference = currentReference, ValueStates = [], StateOverrides = overrides, TypedValues = losslessTyped ? null : layer.TypedValues };
        }).ToArray();
        return frame with { LayerValues = encoded, FrameEncoding = EncodingName };
    }
}
