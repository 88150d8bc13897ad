/*
 * Reads the current ArcGIS Pro host state into a SimpleControlReadHostInfo snapshot and derives
 * availability, a version string and asset scope from it. CaptureCurrent tolerates missing service
 * instances by using empty or zero values. Availability and Version only read a snapshot.
 * ResolveScope and MatchesScope narrow the controls to one link, and Hash produces the identity
 * and fingerprint strings used by the action runner.
 */
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.Domain.Model;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.ModelModule;

namespace CyneTra.ArcGISProUI.Mcp;

internal static class ArcGisSimpleControlHostContext
{
    internal static SimpleControlReadHostInfo CaptureCurrent()
    {
        var project = ProjectService.GetInstance();
        var assets = AssetService.GetInstance();
        var models = ModelService.GetInstance();
        // A missing project service gives an empty key, which marks the project as closed. The
        // identity is the key's hash, and the display name is its last path segment.
        var key = project?.GetProjectKey() ?? string.Empty;
        var registry = assets?.AssetRegInfo;
        return new SimpleControlReadHostInfo
        {
            ProjectOpen = !string.IsNullOrWhiteSpace(key),
            ProjectIdentity = Hash(key),
            ProjectDisplayName = Path.GetFileName(key),
            Registry = registry,
            Model = models?.ModelInfo,
            WaterLicenseEligible = registry?.IsWater() == true && (
                AssetModule.AssetModule.IsAssetLicenseEligible() ||
                AssetModule.AssetModule.IsWaterLicenseEligible() ||
                AssetModule.AssetModule.IsSewerLicenseEligible() ||
                AssetModule.AssetModule.IsSurgeLicenseEligible()),
            Version = string.Join("|", project?.ContextRevision ?? 0L, assets?.ContextRevision ?? 0L,
                registry?.ContextRevision ?? 0L, models?.ContextRevision ?? 0L, registry?.ActiveScenario ?? string.Empty)
        };
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure gives the reason: open project and
    /// registry, then Water category, then license, then loaded model.
    /// </summary>
    internal static CapabilityAvailability Availability(SimpleControlReadHostInfo host)
    {
        if (!host.ProjectOpen || host.Registry is null) return CapabilityAvailability.Unavailable("An active AquaTwin project is required.");
        if (host.Registry.AssetCategory != CyneTra.Core.Common.AssetCategory.Water) return CapabilityAvailability.Unavailable("Simple Controls require a Water model.");
        if (!host.WaterLicenseEligible) return CapabilityAvailability.Unavailable("Simple Controls require an eligible AquaTwin license.");
        return host.Model is null ? CapabilityAvailability.Unavailable("The current Water model is not loaded.") : CapabilityAvailability.Available();
    }

    /// <summary>
    /// The revision string, for example "3|1|1|7|Base", gets the availability flag and reason
    /// appended, so a licence or model change shows up even when no revision moved.
    /// </summary>
    internal static string Version(SimpleControlReadHostInfo host)
    {
        var availability = Availability(host);
        return host.Version + "|" + availability.IsAvailable + "|" + availability.UnavailableReason;
    }

    internal static (int AssetType, string AssetId) ResolveScope(SimpleControlReadHostInfo host, SimpleControlOpenOptions options)
    {
        // A null asset type means no scope; (-1, "") stands for the full collection.
        if (options.AssetType is null) return (-1, string.Empty);
        var type = host.Registry!.GetAssetType(options.AssetType);
        var foundType = -1;
        var foundId = string.Empty;
        var linkField1 = string.Empty;
        var linkField2 = string.Empty;
        // The type must resolve, the link must exist, and the link's own type must equal the
        // requested type; any failure throws with an ArgumentValidationError attached under that
        // type key in Data.
        if (type < 0 || !host.Model!.FindLink(options.AssetId!, ref foundType, ref foundId, ref linkField1, ref linkField2) || foundType != type)
        {
            var error = new InvalidOperationException("The requested native controlled link does not exist for assetType/assetId.");
            error.Data[typeof(ArgumentValidationError)] = new ArgumentValidationError
            {
                Code = "invalidValue", Path = "arguments",
                Expected = "an existing native controlled link matching the supplied assetType and assetId",
                Actual = JsonSerializer.Serialize(new { options.AssetType, options.AssetId }), Message = error.Message,
                Hint = "Use the current native asset type and link ID. Type lookup is native and exact; IDs are not trimmed. Omit both fields for the full collection."
            };
            throw error;
        }
        return (foundType, foundId);
    }

    /// <summary>
    /// The model must be the same instance by reference. The surface id is compared only when one
    /// was requested.
    /// </summary>
    internal static bool MatchesScope(ISimpleControlSemanticParent semantic, SimpleControlReadHostInfo host,
        (int AssetType, string AssetId) scope, string candidateSurfaceId, string? requestedSurfaceId) =>
        ReferenceEquals(semantic.Model, host.Model) && semantic.AssetType == scope.AssetType &&
        semantic.AssetId == scope.AssetId && (requestedSurfaceId is null || candidateSurfaceId == requestedSurfaceId);

    /// <summary>
    /// Gives the 64-character uppercase hex SHA-256 of the UTF-8 bytes; equal strings always give
    /// equal hashes.
    /// </summary>
    internal static string Hash(string value) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value)));
}
