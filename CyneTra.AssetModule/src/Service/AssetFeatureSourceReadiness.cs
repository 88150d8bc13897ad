/*
 * Readiness result for a geodatabase source: Ready carries the path with no reason, NotReady
 * carries a reason with no path.
 */
namespace CyneTra.AssetModule.Service;

public sealed record AssetFeatureSourceReadiness(
    bool IsReady,
    string? ModelGdbPath,
    string? Reason)
{
    public static AssetFeatureSourceReadiness Ready(string modelGdbPath)
        => new(true, modelGdbPath, null);

    public static AssetFeatureSourceReadiness NotReady(string reason)
        => new(false, null, reason);
}
