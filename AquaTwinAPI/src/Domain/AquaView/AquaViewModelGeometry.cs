/*
 * Extracts 2D points from arbitrary objects by reflection and assembles them into a path.
 * ReadCoordinates reads finite X and Y properties on the item itself, then the first of Points,
 * Vertices or Polygon that yields any point, and flags malformed or null entries through its out
 * parameter. ComposeCoordinates then returns those points unchanged for topology nodes, or places
 * them between optional from and to endpoints while dropping consecutive duplicates.
 */
using CyneTra.AquaView.Contracts.HostViewer;

namespace AquaTwinAPI.Domain.AquaView;

internal static class AquaViewModelGeometry
{
    internal static IReadOnlyList<AquaViewMapDisplayPoint2D> ReadCoordinates(
        object item,
        bool rejectZeroOriginCoordinate,
        out bool hasInvalidSuppliedCoordinates)
    {
        hasInvalidSuppliedCoordinates = false;
        var coordinates = new List<AquaViewMapDisplayPoint2D>();
        var hasX = item.GetType().GetProperty("X") is not null;
        var hasY = item.GetType().GetProperty("Y") is not null;
        var hasDirectX = TryReadFiniteDouble(item, "X", out var x);
        var hasDirectY = TryReadFiniteDouble(item, "Y", out var y);
        // A declared X or Y that can't be read as a finite number (null, non-numeric, NaN or
        // infinity) marks the input invalid, even when the other axis reads fine.
        if ((hasX || hasY) && (!hasDirectX || !hasDirectY)) hasInvalidSuppliedCoordinates = true;
        // With rejection on, a direct point at exactly (0,0) is dropped without being flagged
        // invalid.
        if (hasDirectX && hasDirectY && !(rejectZeroOriginCoordinate && x == 0 && y == 0))
            coordinates.Add(new AquaViewMapDisplayPoint2D(x, y));

        foreach (var name in new[] { "Points", "Vertices", "Polygon" })
        {
            // Missing, null or non-enumerable properties are skipped without raising the invalid
            // flag.
            if (item.GetType().GetProperty(name)?.GetValue(item) is not System.Collections.IEnumerable values) continue;
            foreach (var coordinate in values.Cast<object?>())
            {
                if (coordinate is null)
                {
                    hasInvalidSuppliedCoordinates = true;
                    continue;
                }
                var pointHasX = TryReadFiniteDouble(coordinate, "X", out x);
                var pointHasY = TryReadFiniteDouble(coordinate, "Y", out y);
                if (pointHasX && pointHasY) coordinates.Add(new AquaViewMapDisplayPoint2D(x, y));
                else hasInvalidSuppliedCoordinates = true;
            }
            // The first collection that leaves the list non-empty ends the search. A direct X/Y
            // point already counts, so in that case only the first collection found is read.
            if (coordinates.Count > 0) break;
        }
        return coordinates;
    }

    internal static IReadOnlyList<AquaViewMapDisplayPoint2D> ComposeCoordinates(
        bool isTopologyNode,
        IReadOnlyList<AquaViewMapDisplayPoint2D> supplied,
        AquaViewMapDisplayPoint2D? from,
        AquaViewMapDisplayPoint2D? to)
    {
        // Topology nodes keep the supplied list as is, with no endpoints added and no
        // deduplication.
        if (isTopologyNode) return supplied;
        var coordinates = new List<AquaViewMapDisplayPoint2D>();
        if (from is not null) AppendDistinct(coordinates, from);
        foreach (var point in supplied) AppendDistinct(coordinates, point);
        if (to is not null) AppendDistinct(coordinates, to);
        return coordinates;
    }

    private static void AppendDistinct(List<AquaViewMapDisplayPoint2D> coordinates, AquaViewMapDisplayPoint2D point)
    {
        // Only the last appended point is compared, so A,A,B becomes A,B but A,B,A stays
        // unchanged.
        if (coordinates.Count == 0 || coordinates[^1].X != point.X || coordinates[^1].Y != point.Y)
            coordinates.Add(point);
    }

    private static bool TryReadFiniteDouble(object source, string propertyName, out double value)
    {
        value = 0;
        var raw = source.GetType().GetProperty(propertyName)?.GetValue(source);
        if (raw is null) return false;
        try
        {
            // Numeric values and invariant-format numeric strings convert; any conversion
            // exception is caught and reported as unreadable.
            value = Convert.ToDouble(raw, System.Globalization.CultureInfo.InvariantCulture);
            // NaN and infinities return false even though value holds the converted number.
            return double.IsFinite(value);
        }
        catch
        {
            return false;
        }
    }
}
