/*
 * Builds fixed water and sewer target-name lists once, from ranges of each asset enum. It turns a
 * name back into its enum value only when that name is in the matching list exactly. The getters
 * return these shared lists, and parsing is case-sensitive.
 */
using System.Linq;
using CyneTra.Core.Common;

namespace CyneTra.ModelModule;

/// <summary>Exact semantic target catalog and strict target parsing for Model Attributes.</summary>
public static class ModelAttributesSemanticTargets
{
    /// <summary>
    /// Keeps members whose numeric value lies from Junction to ControlDevice inclusive, as their
    /// ToString names in enum order, so members outside that span are never offered or parsed.
    /// </summary>
    private static readonly IReadOnlyList<string> WaterTargets = Enum.GetValues<WaterAssetType>()
        .Where(target => (int)target >= (int)WaterAssetType.Junction && (int)target <= (int)WaterAssetType.ControlDevice)
        .Select(target => target.ToString())
        .ToArray();
    /// <summary>
    /// Uses the same inclusive range filter for sewer, from Manhole through EGAmbiguousDevice.
    /// </summary>
    private static readonly IReadOnlyList<string> SewerTargets = Enum.GetValues<SewerAssetType>()
        .Where(target => (int)target >= (int)SewerAssetType.Manhole && (int)target <= (int)SewerAssetType.EGAmbiguousDevice)
        .Select(target => target.ToString())
        .ToArray();

    public static IReadOnlyList<string> GetWaterTargets() => WaterTargets;

    public static IReadOnlyList<string> GetSewerTargets() => SewerTargets;

    public static bool TryParseWaterTarget(string targetType, out WaterAssetType target)
    {
        return TryParseExact(targetType, WaterTargets, out target);
    }

    public static bool TryParseSewerTarget(string targetType, out SewerAssetType target)
    {
        return TryParseExact(targetType, SewerTargets, out target);
    }

    private static bool TryParseExact<TTarget>(
        string targetType,
        IReadOnlyList<string> allowedTargets,
        out TTarget target) where TTarget : struct, Enum
    {
        // Set first so that every false result, null input included, leaves target at the enum
        // default.
        target = default;
        // All checks must pass: non-null input, an ordinal match in the allowed list (so
        // "junction" or a numeric string fails), a case-sensitive parse, and a parsed name equal
        // to the input.
        return targetType is not null &&
               allowedTargets.Contains(targetType, StringComparer.Ordinal) &&
               Enum.TryParse<TTarget>(targetType, ignoreCase: false, out target) &&
               string.Equals(target.ToString(), targetType, StringComparison.Ordinal);
    }
}
