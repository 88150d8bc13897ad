/*
 * Advertises three read capabilities for singleton reference tables (registry discovery, one
 * table's metadata, and bounded rows) as catalog entries. GetCapabilities probes the reference
 * data service once, then stamps that one availability onto every entry built by Create, so all
 * three are reported available or unavailable together. The probe turns service failures into an
 * unavailable state, so listing capabilities does not throw when the service is not ready.
 */
using AquaTwinAPI.ApiSurface.Capabilities;
using CyneTra.AssetModule.Service;
using System;
using System.Collections.Generic;
using System.Linq;

namespace AquaTwinAPI.Domain.ReferenceData;

public sealed class AssetReferenceDataCapabilityProvider : ICapabilityProvider
{
    private readonly IAssetReferenceDataService _service;

    /// <summary>
    /// Parameterless construction builds its own AssetReferenceDataService, while the other
    /// constructor lets callers supply the service.
    /// </summary>
    public AssetReferenceDataCapabilityProvider()
        : this(new AssetReferenceDataService())
    {
    }

    public AssetReferenceDataCapabilityProvider(IAssetReferenceDataService service)
    {
        _service = service ?? throw new ArgumentNullException(nameof(service));
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        // Availability is computed once per call rather than once per entry, so the three entries
        // cannot disagree.
        CapabilityAvailability availability = GetAvailability();

        // These capability ids must stay identical to the constants in
        // AssetReferenceDataReadHandler, which matches them exactly; the example JSON shows
        // argument names that the handler reads.
        return new[]
        {
            Create(
                "asset.referenceRegistry.read",
                "Read reference table registry",
                "Discover singleton reference/config tables available to AI, including required arguments, source names, default projections, projectable fields, and per-table readiness.",
                "assetReferenceRegistry",
                "{\"assetDomain\":\"water\",\"scenarioName\":\"Base\"}",
                availability),
            Create(
                "asset.referenceMetadata.read",
                "Read reference table metadata",
                "Read all projectable fields for one singleton reference table. Model option reference tables accept scenarioName for isolated scenario reads.",
                "assetReferenceMetadata",
                "{\"table\":\"waterQuality\",\"assetDomain\":\"water\",\"scenarioName\":\"Base\"}",
                availability),
            Create(
                "asset.referenceRows.read",
                "Read reference table rows",
                "Read bounded rows from one singleton reference table. Defaults to visible/default fields; use fields for exact projection, additionalFields for visible plus extras, or viewMode=raw for all source fields. Model option tables accept scenarioName and read non-active scenarios through an isolated model load.",
                "assetReferenceRows",
                "{\"table\":\"waterQuality\",\"assetDomain\":\"water\",\"scenarioName\":\"Base\",\"limit\":100,\"offset\":0}",
                availability)
        };
    }

    private CapabilityAvailability GetAvailability()
    {
        try
        {
            // An all-null request asks for the unfiltered registry and is used here only as a
            // readiness probe.
            AssetReferenceRegistryResult result = _service.GetReferenceRegistry(new AssetReferenceRegistryRequest(null, null, null, null));
            // Both checks must pass, so a ready registry with an empty table list, or with no
            // query-ready table, still counts as unavailable; the service's Reason is used over
            // the generic text when present.
            if (!result.Ready || !result.Tables.Any(item => item.QueryReady))
                return CapabilityAvailability.Unavailable(result.Reason ?? "Asset reference data registry is not ready.");

            return CapabilityAvailability.Available();
        }
        catch (Exception ex)
        {
            // Any exception becomes an Unavailable entry carrying its message, so capability
            // listing keeps working.
            return CapabilityAvailability.Unavailable("Asset reference data readiness check failed: " + ex.Message);
        }
    }

    private static CapabilityInfo Create(
        string capabilityId,
        string displayName,
        string description,
        string objectType,
        string exampleArgumentsJson,
        CapabilityAvailability availability)
    {
        // Every entry shares the same lane, risk, domains, license and host modes; only the id,
        // names, description, object type and example differ.
        return new CapabilityInfo
        {
            SchemaVersion = "2026-05-15",
            CapabilityId = capabilityId,
            DisplayName = displayName,
            Description = description,
            Lane = CapabilityLane.Read,
            Domain = { "asset", "water", "sewer", "reference" },
            ObjectType = objectType,
            Licenses = { "asset" },
            HostMode = { "arcgis", "standalone" },
            Risk = CapabilityRisk.VerifiedRead,
            Availability = availability,
            Examples =
            {
                new CapabilityExample
                {
                    Label = displayName,
                    ArgumentsJson = exampleArgumentsJson
                }
            }
        };
    }
}
