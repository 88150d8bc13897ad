/*
 * Reads live host state from the AssetService and ProjectService singletons into an immutable
 * snapshot, and loads the project's scenario list. Availability requires a registered asset, a
 * non-blank project key, and a water, sewer or storm category. The latter three also need one of
 * four license checks to pass. The version string joins context revisions with category, active
 * scenario and availability, so a change to any of them yields a different string.
 */
using CyneTra.AssetModule;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using AquaTwinAPI.ApiSurface.Capabilities;
using Newtonsoft.Json;

namespace CyneTra.ArcGISProUI.Mcp;

internal sealed record ArcGisTwinSetsCatalogHostSnapshot(AssetCategory Category,
    string ProjectKey, string ProjectDisplayName, string ActiveScenario,
    CapabilityAvailability Availability, string Version);

internal sealed class LiveArcGisTwinSetsCatalogHostContext : IArcGisTwinSetsCatalogHostContext
{
    private readonly string _featureDisplayName;
    internal LiveArcGisTwinSetsCatalogHostContext(string featureDisplayName = "Twin Sets")
    {
        // A blank display name falls back to "Twin Sets"; others are trimmed before being used in
        // unavailability messages.
        _featureDisplayName = string.IsNullOrWhiteSpace(featureDisplayName) ? "Twin Sets" : featureDisplayName.Trim();
    }

    public ArcGisTwinSetsCatalogHostSnapshot Capture() {
        var asset = AssetService.GetInstance(); var project = ProjectService.GetInstance();
        var category = asset?.AssetRegInfo?.AssetCategory ?? AssetCategory.Unknown;
        var key = project?.GetProjectKey() ?? string.Empty;
        CapabilityAvailability availability;
        if (asset?.AssetRegInfo is null || string.IsNullOrWhiteSpace(key)) availability = CapabilityAvailability.Unavailable("An active AquaTwin project is required.");
        else if (category == AssetCategory.Water || category == AssetCategory.Sewer || category == AssetCategory.Storm)
            availability = CyneTra.AssetModule.AssetModule.IsAssetLicenseEligible() || CyneTra.AssetModule.AssetModule.IsWaterLicenseEligible() || CyneTra.AssetModule.AssetModule.IsSewerLicenseEligible() || CyneTra.AssetModule.AssetModule.IsSurgeLicenseEligible()
                ? CapabilityAvailability.Available() : CapabilityAvailability.Unavailable($"{_featureDisplayName} requires an eligible AquaTwin license.");
        else availability = CapabilityAvailability.Unavailable($"{_featureDisplayName} requires a water, sewer, or storm project.");
        // Example: revisions 3, 7 and 2, Water, scenario "S1", available gives
        // "3|7|2|Water|S1|True". Missing revisions become 0, and a missing scenario becomes empty
        // here rather than "Base".
        var version = string.Join("|", project?.ContextRevision ?? 0L, asset?.ContextRevision ?? 0L, asset?.AssetRegInfo?.ContextRevision ?? 0L,
            category, asset?.AssetRegInfo?.ActiveScenario ?? string.Empty, availability.IsAvailable);
        // The display name is the last segment of the project key. A blank active scenario is
        // reported as "Base".
        return new ArcGisTwinSetsCatalogHostSnapshot(category, key, Path.GetFileName(key),
            string.IsNullOrWhiteSpace(asset?.AssetRegInfo?.ActiveScenario) ? "Base" : asset!.AssetRegInfo!.ActiveScenario,
            availability, version);
    }

    public IReadOnlyList<ScenarioInfo> ReadScenarios() {
        var dataPath = AssetService.GetInstance()?.GetAssetDataPath(false) ?? string.Empty;
        // Falls back to seed scenarios when no data folder or Scenarios.json exists, or when the
        // JSON deserializes to null. Read and parse errors propagate to the caller.
        if (string.IsNullOrWhiteSpace(dataPath) || !Directory.Exists(dataPath)) return ScenarioInfo.GetScenarioSeeds();
        var path = Path.Combine(dataPath, "Scenarios.json");
        if (!File.Exists(path)) return ScenarioInfo.GetScenarioSeeds();
        return JsonConvert.DeserializeObject<List<ScenarioInfo>>(File.ReadAllText(path)) ?? ScenarioInfo.GetScenarioSeeds();
    }
}
