/*
 * Validates an explicit list of pipe targets (object id plus asset id) into a plan sorted by
 * object id, and checks whether a later resolved list agrees with it. Create rejects empty input,
 * null entries, negative ids, blank asset ids and duplicates, and trims asset ids. Matches runs
 * the resolved list through Create and compares it by object id, ignoring asset-id case. A
 * separate helper turns non-finite doubles and floats into invariant-culture strings.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace CyneTra.AssetModule;

internal static class NativeScalarDelivery
{
    /// <summary>
    /// Finite numbers and every other type pass through unchanged; only NaN and infinities become
    /// strings.
    /// </summary>
    internal static object? Value(object? value) => value switch
    {
        double number when !double.IsFinite(number) => number.ToString(CultureInfo.InvariantCulture),
        float number when !float.IsFinite(number) => number.ToString(CultureInfo.InvariantCulture),
        _ => value
    };
}

public sealed record PipeDefectDrawTarget(long ObjectId, string AssetId);

public sealed class PipeDefectDrawTargetPlan
{
    private readonly IReadOnlyDictionary<long, string> _assetIdsByObjectId;

    private PipeDefectDrawTargetPlan(IReadOnlyList<PipeDefectDrawTarget> targets)
    {
        Targets = targets;
        ObjectIds = targets.Select(target => target.ObjectId).ToArray();
        // ToDictionary would throw on a repeated ObjectId, so this relies on Create having already
        // rejected duplicates; the constructor is private, so Create is the only way in.
        _assetIdsByObjectId = targets.ToDictionary(target => target.ObjectId, target => target.AssetId);
    }

    public IReadOnlyList<PipeDefectDrawTarget> Targets { get; }
    public IReadOnlyList<long> ObjectIds { get; }

    public static PipeDefectDrawTargetPlan Create(IReadOnlyCollection<PipeDefectDrawTarget> targets)
    {
        ArgumentNullException.ThrowIfNull(targets);
        if (targets.Count < 1) throw new InvalidOperationException("The explicit pipe target is empty.");

        var normalized = new List<PipeDefectDrawTarget>(targets.Count);
        var objectIds = new HashSet<long>();
        // Asset ids are unique regardless of case, so "P1" and "p1" count as a duplicate.
        var assetIds = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var target in targets)
        {
            if (target is null || target.ObjectId < 0 || string.IsNullOrWhiteSpace(target.AssetId))
                throw new InvalidOperationException("The explicit pipe target contains an invalid ObjectID or empty pipe ID.");
            // Trimming comes before the duplicate check, so " P1" and "P1" also clash.
            var assetId = target.AssetId.Trim();
            if (!objectIds.Add(target.ObjectId) || !assetIds.Add(assetId))
                throw new InvalidOperationException("The explicit pipe target contains duplicate ObjectIDs or pipe IDs.");
            normalized.Add(new PipeDefectDrawTarget(target.ObjectId, assetId));
        }

        // Sorting makes Targets and ObjectIds independent of input order.
        return new PipeDefectDrawTargetPlan(normalized.OrderBy(target => target.ObjectId).ToArray());
    }

    public bool Matches(IReadOnlyCollection<PipeDefectDrawTarget> resolvedTargets)
    {
        try
        {
            var expected = Create(resolvedTargets);
            // Both sides are duplicate-free, so equal counts plus every resolved id mapping to the
            // same asset id means the two sets are equal.
            return expected.Targets.Count == Targets.Count &&
                expected.Targets.All(target => _assetIdsByObjectId.TryGetValue(target.ObjectId, out var assetId) &&
                    string.Equals(assetId, target.AssetId, StringComparison.OrdinalIgnoreCase));
        }
        catch (ArgumentException)
        {
            // A null resolvedTargets throws ArgumentNullException, which lands here because it
            // derives from ArgumentException.
            return false;
        }
        catch (InvalidOperationException)
        {
            return false;
        }
    }
}
