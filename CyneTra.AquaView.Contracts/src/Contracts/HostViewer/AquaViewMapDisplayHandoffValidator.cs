/*
 * Decides whether a request to open a time-series graph for one map asset still matches the
 * current run metadata, and builds the versioned key that identifies an asset. Validate runs its
 * checks in order and returns the first failure message, or null when all pass: the shared run
 * check, then ready results with at least one timestep, then the asset key, then the object type.
 * GetPreferredParameter keeps the requested field only if it is usable for that object type.
 */
namespace CyneTra.AquaView.Contracts.HostViewer;

public sealed record AquaViewMapDisplayAssetGraphRequest(
    AquaViewMapDisplayRunRequestV1 Run,
    string AssetKey,
    string AssetId,
    int ObjectTypeId,
    string FieldId)
{
    /// <summary>
    /// Both names are compared case-insensitively; any domain other than water or sewer returns
    /// false.
    /// </summary>
    public static bool SupportsAsset(string domain, string objectTypeName) =>
        domain.ToLowerInvariant() switch
        {
            "water" => objectTypeName.ToLowerInvariant() is "junction" or "tank" or "reservoir"
                or "pipe" or "pump" or "valve",
            "sewer" => objectTypeName.ToLowerInvariant() is "junction" or "outfall" or "divider" or "storage"
                or "conduit" or "pump" or "orifice" or "weir" or "outlet" or "subcatchment" or "raingage",
            _ => false
        };

    public string? Validate(AquaViewMapDisplayRunMetadataV1 current)
    {
        var runError = AquaViewMapDisplayContractValidator.ValidateRunRequest(Run, current);
        if (runError is not null) return runError + " Refresh the dashboard before opening a graph.";
        if (!string.Equals(current.ResultState, "ready", StringComparison.OrdinalIgnoreCase)
            || current.Timesteps.Count == 0)
            return "Simulation results are not available for this graph.";
        // The blank AssetId test runs first, so Create cannot throw for assetId here; a blank
        // ProjectId or an unrecognised Domain in current would still throw from Create.
        if (string.IsNullOrWhiteSpace(AssetId)
            || !string.Equals(AssetKey, AquaViewMapDisplayAssetKey.Create(
                current.ProjectId, current.Domain, ObjectTypeId, AssetId), StringComparison.Ordinal))
            return "The graph asset identity is incompatible with the dashboard selection.";
        // Only the first capability with a matching ObjectTypeId is checked.
        var capability = current.ObjectCapabilities.FirstOrDefault(item => item.ObjectTypeId == ObjectTypeId);
        if (capability is null || capability.ObjectCount == 0 || !string.IsNullOrEmpty(capability.UnavailableReason)
            || !SupportsAsset(current.Domain, capability.ObjectTypeName))
            return "Time Series graphs are not supported for this asset type.";
        return null;
    }

    public string? GetPreferredParameter(AquaViewMapDisplayRunMetadataV1 current)
    {
        // Unlike the ResultState check, TemporalKind is compared case-sensitively; null comes back
        // when no field qualifies.
        var field = current.FieldCapabilities.FirstOrDefault(item =>
            item.FieldId == FieldId
            && item.ObjectTypeIds.Contains(ObjectTypeId)
            && item.TemporalKind == "dynamic"
            && item.MissingReason is null);
        return field?.FieldId;
    }
}
public static class AquaViewMapDisplayAssetKey
{
    public static string Create(string projectId, string domain, int objectTypeId, string assetId)
    {
        if (string.IsNullOrWhiteSpace(projectId))
        {
            throw new ArgumentException("Map Display projectId is required.", nameof(projectId));
        }
        if (string.IsNullOrWhiteSpace(assetId))
        {
            throw new ArgumentException("Map Display assetId is required.", nameof(assetId));
        }
        var normalizedDomain = NormalizeDomain(domain);
        // Escaping keeps a '|' inside an id from being read as a separator; projectId "a b",
        // domain " Water ", type 3, asset "J1" give "v1|p:a%20b|d:water|t:3|a:J1".
        return "v1|p:" + Uri.EscapeDataString(projectId)
            + "|d:" + normalizedDomain
            + "|t:" + objectTypeId.ToString(System.Globalization.CultureInfo.InvariantCulture)
            + "|a:" + Uri.EscapeDataString(assetId);
    }

    /// <summary>
    /// The domain is trimmed and case-folded to lowercase; null or any other value throws.
    /// </summary>
    public static string NormalizeDomain(string? domain)
    {
        if (string.Equals(domain?.Trim(), "water", StringComparison.OrdinalIgnoreCase))
        {
            return "water";
        }
        if (string.Equals(domain?.Trim(), "sewer", StringComparison.OrdinalIgnoreCase))
        {
            return "sewer";
        }
        throw new ArgumentException("Map Display domain must be 'water' or 'sewer'.", nameof(domain));
    }
}

public sealed record AquaViewMapDisplayRunRequestV1(
    string Contract,
    int Version,
    string ProjectId,
    string Domain,
    string ScenarioId,
    string RunId,
    string RunRevision,
    string GeometryVersion,
    IReadOnlyList<string>? StaticFieldIds = null,
    string? GeometryEncoding = null);
