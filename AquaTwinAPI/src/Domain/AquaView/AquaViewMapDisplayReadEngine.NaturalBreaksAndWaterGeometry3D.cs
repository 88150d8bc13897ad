/*
 * Helpers for the map display read engine. They compute natural-breaks classes over sorted values,
 * turn values into typed keys and numbers for statistics, merge value kinds and geometry kinds
 * during metadata building, and turn 2D water network geometry into a 3D node-and-link model.
 * CreateNaturalBreaks fills cost and backtrack tables through the OptimalBreaks solver, then walks
 * the backtrack table to find cluster starts and turns them into rounded class ranges.
 * BuildWaterGeometry3D resolves node elevations before links, because a link is placed only
 * between resolved nodes, and it records each skipped object as a diagnostic.
 */
using System.Collections.Concurrent;
using System.Globalization;
using CyneTra.AquaView.Contracts.HostViewer;

namespace AquaTwinAPI.Domain.AquaView;

internal sealed partial class AquaViewMapDisplayReadEngine
{
    /// <summary>
    /// Static, so a single cache is shared by every engine instance and thread. Keys compare
    /// ordinally.
    /// </summary>
    private static readonly ConcurrentDictionary<string, StatisticsCore> StatisticsCache =
        new(StringComparer.Ordinal);

    /// <summary>
    /// The input must be sorted ascending. The class count is capped by the number of distinct
    /// values and by the sample size, so asking for 5 classes over [2, 2, 7] yields at most 2.
    /// </summary>
    private static IReadOnlyList<AquaViewMapDisplayClassBreak> CreateNaturalBreaks(
        IReadOnlyList<double> sorted,
        int requestedCount)
    {
        if (sorted.Count == 0)
            return [];
        // Counting distinct values by comparing neighbours only works because the input is sorted.
        var distinct = 1;
        for (var index = 1; index < sorted.Count; index++)
            if (sorted[index] != sorted[index - 1])
                distinct++;
        var count = Math.Min(Math.Min(requestedCount, distinct), sorted.Count);
        // A single class spans the whole range. Both ends are rounded to two decimals, with
        // midpoints rounded away from zero.
        if (count == 1)
            return
            [
                new AquaViewMapDisplayClassBreak(
                    Math.Round(sorted[0], 2, MidpointRounding.AwayFromZero),
                    Math.Round(sorted[^1], 2, MidpointRounding.AwayFromZero))
            ];
        // sums[i] and squares[i] hold the total of the first i values and of their squares, with
        // index 0 set to 0. The total over any index range is therefore the difference of two
        // entries.
        var solver = new OptimalBreaks();
            solver.length = sorted.Count;
            solver.sums = new double[solver.length + 1];
            solver.squares = new double[solver.length + 1];
        for (var index = 0; index < solver.length; index++)
        {
            solver.sums[index + 1] = solver.sums[index] + sorted[index];
            solver.squares[index + 1] = solver.squares[index] + sorted[index] * sorted[index];
        }
            // There is one row per cluster. Row 0 holds the cost of putting everything from index
            // 0 up to each right end into a single cluster.
            solver.costs = Enumerable.Range(0, count).Select(solver.InfiniteRow).ToArray();
            solver.backtrack = Enumerable.Range(0, count).Select(solver.UnsetRow).ToArray();
        for (var right = 0;
             right < solver.length;
             right++)
            solver.costs[0][right] = solver.SegmentCost(0, right);
        // Solve fills rows 1 onward for right ends from current to the last index. A smaller end
        // could not give each of the current + 1 clusters at least one value.
        for (var current = 1;
             current < count;
             current++)
        {
            var xzInstance = new ClusterState { currentCluster = current };

            solver.Solve(
                current,
                solver.length - 1,
                current,
                solver.length - 1,
                ref xzInstance);
        }
        // Walks back from the last value. Each backtrack entry is used as its cluster's first
        // index, and the previous cluster ends just before it; starts[0] stays 0.
        var starts = new int[count];
        var position = solver.length - 1;
        for (var cluster = count - 1; cluster >= 1; cluster--)
        {
            var start = solver.backtrack[cluster][position];
            starts[cluster] = start;
            position = Math.Max(0, start - 1);
        }
        // Each class runs from the previous class's maximum to the rounded last value of its
        // cluster, so neighbouring classes share a bound.
        var classes = new List<AquaViewMapDisplayClassBreak>(count);
        var minimum = Math.Round(sorted[0], 2, MidpointRounding.AwayFromZero);
        for (var cluster = 0; cluster < count; cluster++)
        {
            var end = cluster + 1 < count ? starts[cluster + 1] : solver.length;
            var maximum = Math.Round(
                sorted[Math.Max(0, end - 1)],
                2,
                MidpointRounding.AwayFromZero);
            // Rounding can collapse clusters. Three values [1.001, 1.004, 5] in three clusters
            // must sit one per cluster: the first class is 1.00 to 1.00, the second also ends at
            // 1.00 and is dropped, and the third becomes 1.00 to 5.00. The first class is kept
            // even when its ends are equal.
            if (classes.Count > 0 && maximum <= minimum)
                continue;
            classes.Add(new AquaViewMapDisplayClassBreak(minimum, maximum));
            minimum = maximum;
        }
        return classes;
    }

    /// <summary>
    /// True when a static capability in the engine's metadata lists this object type with this
    /// exact field id. Dynamic capabilities never match.
    /// </summary>
    private bool IsStaticField(int objectTypeId, string fieldId)
    {
        return _metadata.FieldCapabilities.Any(capability =>
            capability.TemporalKind == "static"
            && capability.ObjectTypeIds.Contains(objectTypeId)
            && string.Equals(
                capability.FieldId,
                fieldId,
                StringComparison.Ordinal));
    }

    /// <summary>
    /// Counts may be zero and Minimum or Maximum may be absent, but every value that is present,
    /// including each class bound, must be finite.
    /// </summary>
    private static bool ValidStatisticsCore(StatisticsCore core)
    {
        return core.Unit is not null
            && core.ValidCount >= 0
            && core.MissingCount >= 0
            && core.Classes is not null
            && core.UniqueValues is not null
            && (!core.Minimum.HasValue || double.IsFinite(core.Minimum.Value))
            && (!core.Maximum.HasValue || double.IsFinite(core.Maximum.Value))
            && core.Classes.All(item => double.IsFinite(item.Minimum)
                && double.IsFinite(item.Maximum));
    }
    /// <summary>
    /// Integer types and decimal widen to double, so very large long or ulong values lose
    /// precision. NaN, infinite floats and every non-numeric value, null included, give null.
    /// </summary>
    private static double? ToNumericValue(object? value)
    {
        return value switch
        {
            byte number => number,
            sbyte number => number,
            short number => number,
            ushort number => number,
            int number => number,
            uint number => number,
            long number => number,
            ulong number => number,
            float number when float.IsFinite(number) => number,
            double number when double.IsFinite(number) => number,
            decimal number => (double)number,
            _ => null
        };
    }

    /// <summary>
    /// The type prefix keeps boolean true distinct from the text "true". Numbers use invariant text
    /// with the default format, so int 1 and double 1.0 both become number:1.
    /// </summary>
    private static string TypedValueKey(object? value)
    {
        return value switch
        {
            bool boolean => boolean ? "boolean:true" : "boolean:false",
            string text => "string:" + text,
            IFormattable number => "number:" + number.ToString(
                null,
                CultureInfo.InvariantCulture),
            _ => "string:" + Convert.ToString(
                value,
                CultureInfo.InvariantCulture)
        };
    }

    /// <summary>
    /// The leading digit orders the groups as numbers, then false, then true, then text, then
    /// anything else. Within a group, entries order by their invariant text.
    /// </summary>
    private static string TypedValueSortKey(object? value)
    {
        return value switch
        {
            bool boolean => boolean ? "2:true" : "1:false",
            string text => "3:" + text,
            IFormattable number => "0:" + number.ToString(
                null,
                CultureInfo.InvariantCulture),
            _ => "4:" + Convert.ToString(value, CultureInfo.InvariantCulture)
        };
    }

    /// <summary>
    /// The widest kind present wins: string beats decimal and decimal beats integer, so [integer,
    /// decimal] gives decimal. Otherwise the first distinct kind is used, and empty input gives
    /// string.
    /// </summary>
    private static string MergeStaticValueKinds(IEnumerable<string> kinds)
    {
        var distinct = kinds.Distinct(StringComparer.Ordinal).ToArray();
        if (distinct.Contains("string", StringComparer.Ordinal)) return "string";
        if (distinct.Contains("decimal", StringComparer.Ordinal)) return "decimal";
        if (distinct.Contains("integer", StringComparer.Ordinal)) return "integer";
        return distinct.FirstOrDefault() ?? "string";
    }

    /// <summary>
    /// Matching ignores case: point stays point, line and polyline become line, polygon stays
    /// polygon. Any other kind is dropped.
    /// </summary>
    private static string? NormalizeCapabilityGeometryKind(
        IEnumerable<string> kinds)
    {
        var normalized = kinds
            .Select(kind => string.Equals(
                kind,
                "point",
                StringComparison.OrdinalIgnoreCase)
                ? "point"
                : string.Equals(
                    kind,
                    "line",
                    StringComparison.OrdinalIgnoreCase)
                  || string.Equals(
                      kind,
                      "polyline",
                      StringComparison.OrdinalIgnoreCase)
                    ? "line"
                    : string.Equals(
                        kind,
                        "polygon",
                        StringComparison.OrdinalIgnoreCase)
                      ? "polygon"
                      : null)
            .Where(kind => kind is not null)
            .Distinct(StringComparer.Ordinal)
            .ToArray();
        // A kind is returned only when all recognised kinds agree: [Polyline, line] gives line,
        // while [point, line] or no recognised kind gives null.
        return normalized.Length == 1 ? normalized[0] : null;
    }
    /// <summary>
    /// An asset with its own coordinates always counts, and a node without them never does. Any
    /// other asset counts when its from or to id names a node in nodesWithGeometry.
    /// </summary>
    private static bool HasModelGeometry(
        ResolvedMapDisplayAsset item,
        IReadOnlySet<string> nodesWithGeometry)
    {
        if (item.Source.Coordinates.Count > 0)
            return true;
        if (item.Source.IsTopologyNode)
            return false;
        var endpoints = new[] { item.Source.FromAssetId, item.Source.ToAssetId };
        return endpoints.Where(static assetId => !string.IsNullOrWhiteSpace(assetId))
            .Any(assetId => nodesWithGeometry.Contains(assetId!));
    }

    private AquaViewMapDisplayStaticGeometry3DV1 BuildWaterGeometry3D(
        AquaViewMapDisplayStaticGeometryV1 geometry)
    {
        var requested = geometry.ContractElevationUnit;
        // The elevation, length and vertical units must all be the same value, either ft or m, and
        // the WKID must be positive. Otherwise the whole request fails.
        if (!(requested is "ft" or "m")
            || geometry.ContractLengthUnit != requested
            || geometry.CoordinateReference.VerticalUnit != requested
            || geometry.CoordinateReference.Wkid <= 0)
        {
            throw new MapDisplayRequestException(
                "Water 3D requires a supported coordinate reference and consistent physical elevation units.");
        }
        var diagnostics = new List<AquaViewMapDisplayDiagnostic>();
        var nodes3D = new List<AquaViewMapDisplayWaterNode3D>();
        var links3D = new List<AquaViewMapDisplayWaterLink3D>();
        var points = new Dictionary<string, AquaViewMapDisplayPoint3D>(StringComparer.Ordinal);
        // Type ids 0, 1 and 2 are the node kinds handled in this pass.
        var nodeTypes = new Dictionary<int, string> { [0] = "junction", [1] = "tank", [2] = "reservoir" };
        foreach (var item in geometry.Objects.Where(item => nodeTypes.ContainsKey(item.ObjectTypeId)))
        {
            var point = item.Coordinates2D.FirstOrDefault();
            var elevation = Dimension(item, "Elevation");
            // A node is kept only when PhysicalDimensionsMatch accepts it, IsFinite accepts its
            // first point and its Elevation is finite. A skipped node also causes every link
            // attached to it to be skipped later.
            if (!PhysicalDimensionsMatch(item, requested, "Elevation")
                || point is null || !IsFinite(point) || elevation is null
                || !double.IsFinite(elevation.Value))
            {
                diagnostics.Add(new AquaViewMapDisplayDiagnostic(
                    "unresolved-water-node-elevation",
                    $"{item.ObjectTypeName} '{item.AssetId}' has no finite model XY and Elevation in {requested}."));
                continue;
            }
            var point3D = new AquaViewMapDisplayPoint3D(point.X, point.Y, elevation.Value);
            nodes3D.Add(new AquaViewMapDisplayWaterNode3D(item.AssetKey, item.AssetId,
                nodeTypes[item.ObjectTypeId], point3D, item.Active));
            // Dictionary.Add throws if two kept nodes share an AssetKey.
            points.Add(item.AssetKey, point3D);
        }
        var linkTypes = new Dictionary<int, string> { [5] = "pipe", [3] = "pump", [4] = "valve" };
        foreach (var item in geometry.Objects.Where(item => linkTypes.ContainsKey(item.ObjectTypeId)))
        {
            // Endpoints are looked up by key among the kept nodes only.
            if (item.FromAssetKey is null || item.ToAssetKey is null
                || !points.TryGetValue(item.FromAssetKey, out var from)
                || !points.TryGetValue(item.ToAssetKey, out var to))
            {
                diagnostics.Add(new AquaViewMapDisplayDiagnostic(
                    "unresolved-water-link-endpoint",
                    item.ObjectTypeName + " '" + item.AssetId + "' does not connect two nodes with model Elevation."));
                continue;
            }
            // A single non-finite vertex rejects the whole link.
            if (item.Coordinates2D.Any(point => !IsFinite(point)))
            {
                diagnostics.Add(new AquaViewMapDisplayDiagnostic(
                    "invalid-water-link-coordinate",
                    item.ObjectTypeName + " '" + item.AssetId + "' has an invalid model XY vertex."));
                continue;
            }
            // The path starts and ends exactly at the nodes' XY positions. Points that repeat the
            // previous one are dropped, so there are no zero-length steps.
            var plan = new List<AquaViewMapDisplayPoint2D> { new(from.X, from.Y) };
            foreach (var point in item.Coordinates2D)
                if (point.X != plan[^1].X || point.Y != plan[^1].Y) plan.Add(point);
            if (to.X != plan[^1].X || to.Y != plan[^1].Y)
                plan.Add(new AquaViewMapDisplayPoint2D(to.X, to.Y));
            // Cumulative plan distance at each vertex, measured by PlanDistance using the
            // reference's WKID.
            var distances = new double[plan.Count];
            for (var index = 1; index < plan.Count; index++)
                distances[index] = distances[index - 1]
                    + PlanDistance(plan[index - 1], plan[index], geometry.CoordinateReference.Wkid);
            var length = distances[^1];
            // A zero total length is skipped here, which also keeps the interpolation below from
            // dividing by zero.
            if (length <= 0 || !double.IsFinite(length))
            {
                diagnostics.Add(new AquaViewMapDisplayDiagnostic(
                    "zero-length-water-link",
                    item.ObjectTypeName + " '" + item.AssetId + "' has no finite positive path length."));
                continue;
            }
            // Z changes linearly with the distance travelled. End heights of 10 and 20 with
            // cumulative distances 0, 30 and 100 give Z values of 10, 13 and 20.
            var path = plan.Select((point, index) => new AquaViewMapDisplayPoint3D(point.X,
                point.Y, from.Z + distances[index] / length * (to.Z - from.Z))).ToArray();
            double? diameter = null;
            // Only pipes (type 5) carry a diameter, converted to the requested unit: 12 in becomes
            // 1 ft and 300 mm becomes 0.3 m. Any other unit pairing leaves it null.
            if (item.ObjectTypeId == 5)
            {
                var diameterDimension = item.Dimensions.FirstOrDefault(
                    dimension => dimension.Name == "Diameter");
                var modelDiameter = diameterDimension?.Value;
                if (modelDiameter is > 0d && double.IsFinite(modelDiameter.Value))
                    diameter = diameterDimension!.Unit switch
                    {
                        "in" when requested == "ft" => modelDiameter.Value / 12d,
                        "mm" when requested == "m" => modelDiameter.Value / 1000d,
                        "ft" or "m" when diameterDimension.Unit == requested => modelDiameter.Value,
                        _ => null
                    };
                // A pipe without a usable diameter is still emitted, and the diagnostic records
                // that its tube size is symbolic.
                if (diameter is null)
                    diagnostics.Add(new AquaViewMapDisplayDiagnostic(
                        "symbolic-water-pipe-diameter",
                        "Pipe '" + item.AssetId + "' has no valid model Diameter; its 3D tube uses a symbolic display diameter."));
            }
            links3D.Add(new AquaViewMapDisplayWaterLink3D(item.AssetKey, item.AssetId,
                linkTypes[item.ObjectTypeId], item.FromAssetKey, item.ToAssetKey, path, diameter, item.Active));
        }
        var modelUnit = geometry.ContractLengthUnit;
        // WKID 4326 is labelled degrees and every other reference metres. The vertical datum is
        // always marked unverified.
        var horizontalUnit = geometry.CoordinateReference.Wkid == 4326
            ? "degrees" : "m";
        var reference = geometry.CoordinateReference with
        {
            HorizontalUnit = horizontalUnit,
            DatumStatus = "unverified-vertical-datum"
        };
        // The ordered key list keeps the source order but holds only the nodes and links that made
        // it into the 3D output.
        var present = new HashSet<string>(nodes3D.Select(item => item.AssetKey), StringComparer.Ordinal);
        present.UnionWith(links3D.Select(item => item.AssetKey));
        // Diagnostics are also counted per code, so two unresolved node elevations give a count of
        // 2 under that code.
        return new AquaViewMapDisplayStaticGeometry3DV1("aquaview-map-display", 1,
            geometry.ProjectId, geometry.Domain, geometry.ScenarioId, geometry.RunId,
            geometry.RunRevision, geometry.GeometryVersion, reference, modelUnit,
            requested, string.Empty, "model-water-node-elevations-not-dem", [],
            [], [], geometry.OrderedAssetKeys.Where(present.Contains).ToArray(), diagnostics,
            diagnostics.GroupBy(item => item.Code, StringComparer.Ordinal)
                .ToDictionary(group => group.Key, group => group.Count(), StringComparer.Ordinal),
            null, null, nodes3D, links3D, BuildAssetCatalog(geometry), null, null);
    }
    /// <summary>
    /// Returns 16 points at 22.5-degree steps, counterclockwise from (horizontalRadius, 0). The
    /// outline is not closed, so the last point sits at 337.5 degrees. With radii 2 and 1, index 4
    /// is about (0, 1).
    /// </summary>
    internal static IReadOnlyList<AquaViewMapDisplayPoint2D> EllipseOutline(
        double horizontalRadius,
        double verticalRadius)
        => Enumerable.Range(0, 16)
            .Select(index =>
            {
                var angle = 2 * Math.PI * index / 16d;
                return new AquaViewMapDisplayPoint2D(
                    horizontalRadius * Math.Cos(angle),
                    verticalRadius * Math.Sin(angle));
            })
            .ToArray();
}
