/*
 * Validates contour input points and freezes a set of them into a deterministic order, so the set
 * can be summarized by a SHA-256 digest that does not depend on input order. Freeze copies every
 * point through the validating constructor and sorts the copies. ComputeDigest freezes the points,
 * serializes the version tag with the sorted points as UTF-8 JSON, and hashes those bytes.
 */
using System.Security.Cryptography;
using System.Text.Json;

namespace AquaTwinAPI.Domain.Water;

/// <summary>
/// One Contour Map input point with finite coordinates and value.
/// </summary>
public sealed class ContourMapPreparedPoint
{
    public ContourMapPreparedPoint(string assetId, double x, double y, double value)
    {
        if (string.IsNullOrWhiteSpace(assetId))
            throw new ArgumentException(
                "A prepared contour point must have an asset ID.",
                nameof(assetId));

        // NaN and infinities are rejected here, so digest serialization never meets them.
        if (!double.IsFinite(x) || !double.IsFinite(y) || !double.IsFinite(value))
            throw new ArgumentException(
                "Prepared contour point coordinates and values must be finite.");

        AssetId = assetId;
        X = x;
        Y = y;
        Value = value;
    }

    public string AssetId { get; }
    public double X { get; }
    public double Y { get; }
    public double Value { get; }
}

/// <summary>
/// Freezes prepared contour points into a stable order and computes their digest.
/// </summary>
public static class ContourMapPreparedPlan
{
    public const string Version = "contour-point-plan/v1";

    public static IReadOnlyList<ContourMapPreparedPoint> Freeze(
        IEnumerable<ContourMapPreparedPoint> points)
    {
        if (points is null)
            throw new ArgumentNullException(nameof(points));

        // Sorts by ordinal asset ID, then by the raw IEEE bit patterns of X, Y and value, so ties
        // order the same way on every run. Bit order is not numeric order: for example, -0.0 sorts
        // before 0.0.
        var copy = points
            .Select(point => point ?? throw new ArgumentException(
                "A prepared contour plan cannot contain null points.",
                nameof(points)))
            .Select(point => new ContourMapPreparedPoint(
                point.AssetId,
                point.X,
                point.Y,
                point.Value))
            .OrderBy(point => point.AssetId, StringComparer.Ordinal)
            .ThenBy(point => BitConverter.DoubleToInt64Bits(point.X))
            .ThenBy(point => BitConverter.DoubleToInt64Bits(point.Y))
            .ThenBy(point => BitConverter.DoubleToInt64Bits(point.Value))
            .ToArray();

        return Array.AsReadOnly(copy);
    }

    public static string ComputeDigest(
        IEnumerable<ContourMapPreparedPoint> points)
    {
        var stable = Freeze(points);
        var bytes = JsonSerializer.SerializeToUtf8Bytes(new
        {
            version = Version,
            points = stable.Select(point => new
            {
                assetId = point.AssetId,
                x = point.X,
                y = point.Y,
                value = point.Value
            })
        });

        // Produces 64 upper-case hex characters. Duplicates are kept, so repeating a point changes
        // the digest.
        return Convert.ToHexString(SHA256.HashData(bytes));
    }
}
