/*
 * Publishes a fixed catalog of seven read capabilities for asset data, each carrying one example
 * argument JSON and an availability state. Each GetCapabilities call first builds the examples: it
 * asks the asset data service for registry status and, when ready, picks an example asset type and
 * reads one row to find a real asset id. A not-ready registry or any exception falls back to fixed
 * defaults. Registry readiness is then queried again for each of the two capabilities that carry
 * availability. Nothing is cached, so every call repeats these service calls.
 */
using AquaTwinAPI.ApiSurface.Capabilities;
using CyneTra.AssetModule.Service;
using System.Text.Json;

namespace AquaTwinAPI.Domain.PrimaryData;

/// <summary>
/// Reports GC asset read capabilities through the public AquaTwinAPI catalog.
/// </summary>
public sealed class AssetPrimaryDataCapabilityProvider : ICapabilityProvider
{
    /// <summary>
    /// Only dependency; it is used for example discovery and readiness checks, never for serving
    /// reads itself.
    /// </summary>
    private readonly IAssetDataService _assetDataService;

    /// <summary>
    /// Creates a capability provider with the default asset data service.
    /// </summary>
    public AssetPrimaryDataCapabilityProvider()
        : this(new AssetDataService())
    {
    }

    /// <summary>
    /// Creates a capability provider.
    /// </summary>
    /// <param name="assetDataService">Asset data service used only for capability readiness.</param>
    public AssetPrimaryDataCapabilityProvider(IAssetDataService assetDataService)
    {
        // Rejecting null here keeps every later service call from failing with a null reference.
        _assetDataService = assetDataService ?? throw new ArgumentNullException(nameof(assetDataService));
    }

    /// <summary>
    /// Gets GC asset read capabilities published by AquaTwinAPI.
    /// </summary>
    /// <returns>Capability descriptors.</returns>
    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        // Built once before the list so all seven examples share the same discovered domain, asset
        // type and asset id.
        var examples = BuildExamples();

        // Only the registry status and aggregate entries get a live readiness check, each through
        // its own service call; the other five default to Available inside CreateCapability.
        return
        [
            CreateCapability(
                capabilityId: "asset.registryStatus.read",
                displayName: "Read asset registry status",
                description: "Read active-project asset type registry, mapped layers, source schema readiness, and registered semantic field mapping status.",
                objectType: "assetRegistryStatus",
                exampleLabel: "Read asset registry status",
                exampleArgumentsJson: examples.RegistryStatus,
                availability: GetRegistryStatusAvailability()),
            CreateCapability(
                capabilityId: "asset.propertyMetadata.read",
                displayName: "Read Asset Properties metadata",
                description: "Read V1 primary data metadata for Asset Properties fields.",
                objectType: "assetPropertyMetadata",
                exampleLabel: "Read field metadata",
                exampleArgumentsJson: examples.PropertyMetadata),
            CreateCapability(
                capabilityId: "asset.attributes.read",
                displayName: "Read Asset Properties asset tab",
                description: "Read V1 primary asset field values from the Asset Properties asset tab. Per-request project and layer readiness is evaluated by read_data.",
                objectType: "assetAttributes",
                exampleLabel: "Read asset attributes",
                exampleArgumentsJson: examples.Attributes),
            CreateCapability(
                capabilityId: "asset.aggregate.read",
                displayName: "Aggregate primary asset rows",
                description: "Aggregate V1 primary asset rows with bounded filters, groupBy, and count/distinct/sum/avg/min/max metrics. Per-request asset type readiness is evaluated by read_data.",
                objectType: "assetAggregate",
                exampleLabel: "Count active project assets",
                exampleArgumentsJson: examples.Aggregate,
                availability: GetRegistryStatusAvailability()),
            CreateCapability(
                capabilityId: "asset.digitalTwin.properties.read",
                displayName: "Read Asset Properties Digital Twin tab",
                description: "Read V1 primary digital twin properties from Asset Properties. Reads the active scenario by default; callers may specify scenarioName. Water output fields are time-step sensitive; sewer digital twin fields are scenario sensitive only.",
                objectType: "digitalTwinAssetProperties",
                exampleLabel: "Read digital twin properties",
                exampleArgumentsJson: examples.DigitalTwinProperties),
            CreateCapability(
                capabilityId: "asset.digitalTwin.rows.read",
                displayName: "Read Digital Twin rows",
                description: "Read raw/projectable Digital Twin field values in row form for one or many assets. Supports fields, filters, assetId, offset, and limit; row payloads can be exported through data.export.",
                objectType: "digitalTwinRows",
                exampleLabel: "Read digital twin rows",
                exampleArgumentsJson: examples.DigitalTwinRows),
            CreateCapability(
                capabilityId: "asset.profile.read",
                displayName: "Read Asset Properties profile",
                description: "Read V1 primary Asset Properties profile data for one asset. Per-request project, layer, and model readiness is evaluated by read_data.",
                objectType: "assetProperties",
                exampleLabel: "Read asset profile",
                exampleArgumentsJson: examples.Profile)
        ];
    }

    private PrimaryReadExamples BuildExamples()
    {
        try
        {
            // Same request as the readiness check, issued separately, so registry status is
            // fetched up to three times per catalog call.
            var registry = _assetDataService.GetRegistryStatus(new AssetRegistryStatusRequest(null, false, 1));
            if (!registry.Ready)
            {
                // A not-ready registry yields the whole default set rather than examples mixing
                // discovered and default values.
                return PrimaryReadExamples.Default;
            }

            var assetType = ChooseExampleAssetType(registry);
            // When no id can be read, the discovered domain and type are still used, with only the
            // id replaced by the placeholder.
            var assetId = ReadExampleAssetId(registry.AssetDomain, assetType) ?? "asset-id";
            return PrimaryReadExamples.Create(registry.AssetDomain, assetType, assetId);
        }
        catch
        {
            // This catch also covers exceptions thrown by ReadExampleAssetId, so listing
            // capabilities never fails because of example discovery.
            return PrimaryReadExamples.Default;
        }
    }

    private static string ChooseExampleAssetType(AssetRegistryStatusResult registry)
    {
        // Preference order, with a case-insensitive name match: types [Valve ready, pipe ready]
        // give pipe; [Valve ready, Pipe not ready] give Valve. A null AttributeReadReady counts as
        // not ready.
        var match = registry.AssetTypes.FirstOrDefault(item =>
            item.AttributeReadReady == true
            && string.Equals(item.AssetTypeName, "Pipe", StringComparison.OrdinalIgnoreCase))
            ?? registry.AssetTypes.FirstOrDefault(item => item.AttributeReadReady == true);

        if (match is not null)
        {
            // A blank display name falls back to the raw AssetType value.
            return string.IsNullOrWhiteSpace(match.AssetTypeName)
                ? match.AssetType
                : match.AssetTypeName;
        }

        // With no ready type, only a "water" domain gives "Pipe"; any other domain, including
        // null, gives "Conduit".
        return string.Equals(registry.AssetDomain, "water", StringComparison.OrdinalIgnoreCase)
            ? "Pipe"
            : "Conduit";
    }

    private string? ReadExampleAssetId(string? assetDomain, string? assetType)
    {
        // Requests just the assetId field for a single unfiltered row; exceptions propagate to
        // BuildExamples, which catches them.
        var result = _assetDataService.GetAttributes(new AssetAttributesRequest(
            AssetDomain: assetDomain,
            AssetType: assetType,
            AssetId: null,
            Filters: null,
            Fields: ["assetId"],
            Offset: 0,
            Limit: 1));

        // Both a not-ready read and an empty result end in the "asset-id" placeholder upstream.
        if (!result.Ready || result.Rows.Count == 0)
        {
            return null;
        }

        var row = result.Rows[0];
        // Candidate id columns are tried in this order; null values and values that are blank
        // after trimming are skipped.
        foreach (var key in new[] { "assetId", "AssetID", "FACILITYID", "FacilityID", "id" })
        {
            if (row.TryGetValue(key, out var value) && value is not null)
            {
                var text = Convert.ToString(value)?.Trim();
                if (!string.IsNullOrWhiteSpace(text))
                {
                    return text;
                }
            }
        }

        // If no candidate column holds a value, the first non-blank value of any column is used,
        // in the row's enumeration order.
        foreach (var value in row.Values)
        {
            var text = Convert.ToString(value)?.Trim();
            if (!string.IsNullOrWhiteSpace(text))
            {
                return text;
            }
        }

        return null;
    }

    /// <summary>
    /// Although nullable, this returns a value on every path shown, and failures become Unavailable
    /// instead of exceptions.
    /// </summary>
    private CapabilityAvailability? GetRegistryStatusAvailability()
    {
        try
        {
            var result = _assetDataService.GetRegistryStatus(new AssetRegistryStatusRequest(null, false, 1));
            // A null Reason from the service is replaced with a generic not-ready message.
            return result.Ready
                ? CapabilityAvailability.Available()
                : CapabilityAvailability.Unavailable(result.Reason ?? "Asset registry status is not ready for the active project.");
        }
        catch (Exception ex)
        {
            // The exception message is embedded, so the catalog shows why the check failed.
            return CapabilityAvailability.Unavailable($"Asset registry status readiness check failed: {ex.Message}");
        }
    }

    private static CapabilityInfo CreateCapability(
        string capabilityId,
        string displayName,
        string description,
        string objectType,
        string exampleLabel,
        string exampleArgumentsJson,
        CapabilityAvailability? availability = null)
    {
        // Every capability shares the same lane, domains, license, host modes and risk; only the
        // id, texts, example and availability differ.
        return new CapabilityInfo
        {
            SchemaVersion = "2026-05-13",
            CapabilityId = capabilityId,
            DisplayName = displayName,
            Description = description,
            Lane = CapabilityLane.Read,
            Domain = { "asset", "water", "sewer" },
            ObjectType = objectType,
            Licenses = { "asset" },
            HostMode = { "arcgis", "standalone" },
            Risk = CapabilityRisk.VerifiedRead,
            Availability = availability ?? CapabilityAvailability.Available(),
            Examples =
            {
                new CapabilityExample
                {
                    // Exactly one example is attached per capability.
                    Label = exampleLabel,
                    ArgumentsJson = exampleArgumentsJson
                }
            }
        };
    }

    /// <summary>
    /// Example requests that use real domains and asset types discovered from the active project.
    /// </summary>
    private sealed record PrimaryReadExamples(
        string RegistryStatus,
        string PropertyMetadata,
        string Attributes,
        string Aggregate,
        string DigitalTwinProperties,
        string DigitalTwinRows,
        string Profile)
    {
        /// <summary>
        /// Each example is an anonymous object serialized with default options, so property names
        /// keep their written camelCase and a null assetDomain is written as JSON null.
        /// </summary>
        public static PrimaryReadExamples Create(string? assetDomain, string assetType, string assetId)
        {
            return new PrimaryReadExamples(
                RegistryStatus: Example(new { assetDomain, includeExpectedMappings = true }),
                PropertyMetadata: Example(new { assetDomain, assetType }),
                Attributes: Example(new { assetDomain, assetType, limit = 25 }),
                Aggregate: Example(new { assetDomain, assetType, metrics = new[] { new { op = "count", field = "*" } } }),
                DigitalTwinProperties: Example(new { assetDomain, assetType, assetId, offset = 0, includeTransientTimeSeries = true }),
                DigitalTwinRows: Example(new { assetDomain, assetType, fields = new[] { "assetId" }, limit = 100 }),
                Profile: Example(new { assetDomain, assetType, assetId }));
        }

        private static string Example(object value)
        {
            return JsonSerializer.Serialize(value);
        }

        /// <summary>
        /// The default set goes through Create too, so it has the same shape as discovered
        /// examples.
        /// </summary>
        public static PrimaryReadExamples Default { get; } = Create("water", "Pipe", "asset-id");
    }
}
