/*
 * Publishes three read-only capability entries for singleton reference tables (registry, metadata
 * and rows), all carrying one availability result obtained by probing the reference data service's
 * registry. GetCapabilities calls GetAvailability once per call, then passes that result to Create
 * for each entry. Create fills in the shared tags, risk level and host modes, and takes each
 * entry's argument schema from ReferenceReadArguments, keyed by capability id.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AquaTwinAPI.ApiSurface.Capabilities;
using CyneTra.AssetModule.Service;

namespace AquaTwinAPI.Domain.ReferenceData;

public sealed class AssetReferenceDataCapabilityProvider : ICapabilityProvider
{
    /// <summary>
    /// Queried again on every GetCapabilities call, so readiness reflects the service's state at
    /// that moment rather than at construction.
    /// </summary>
    private readonly IAssetReferenceDataService _service;

    /// <summary>
    /// Builds a concrete AssetReferenceDataService; the other constructor accepts any
    /// implementation, for example a substitute in tests.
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
        // Computed once and shared by all three entries, so the entries can never disagree about
        // readiness within one listing.
        var availability = GetAvailability();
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

    /// <summary>
    /// Reports Available only when the registry is Ready and at least one table is QueryReady. For
    /// example, a Ready registry with no tables, or with no QueryReady table, gives Unavailable
    /// with the registry's Reason or the default text.
    /// </summary>
    private CapabilityAvailability GetAvailability()
    {
        try
        {
            // Sends a request with default property values; no domain or scenario is set for the
            // readiness probe.
            var result = _service.GetReferenceRegistry(new AssetReferenceRegistryRequest());
            return result.Ready && result.Tables.Any(item => item.QueryReady)
                ? CapabilityAvailability.Available()
                : CapabilityAvailability.Unavailable(result.Reason ?? "Asset reference data registry is not ready.");
        }
        catch (Exception exception)
        {
            // Any exception becomes an Unavailable result carrying the exception message, so
            // listing capabilities does not throw when the service fails.
            return CapabilityAvailability.Unavailable(
                "Asset reference data readiness check failed: " + exception.Message);
        }
    }

    /// <summary>
    /// Every entry gets the same domain, license and host-mode tags, the Read lane and the
    /// VerifiedRead risk level; only the id, text, object type, example and schema differ.
    /// </summary>
    private static CapabilityInfo Create(
        string capabilityId,
        string displayName,
        string description,
        string objectType,
        string exampleArgumentsJson,
        CapabilityAvailability availability)
    {
        return new CapabilityInfo
        {
            SchemaVersion = "2026-10-13",
            CapabilityId = capabilityId,
            DisplayName = displayName,
            Description = description,
            Lane = CapabilityLane.Read,
            Domain = { "asset", "water", "sewer", "reference" },
            ObjectType = objectType,
            ArgumentSchema = ReferenceReadArguments.GetSchema(capabilityId),
            Licenses = { "asset" },
            HostMode = { "arcgis", "standalone" },
            Risk = CapabilityRisk.VerifiedRead,
            Availability = availability,
            Examples =
            {
                new CapabilityExample
                {
                    // The single example reuses the display name as its label.
                    Label = displayName,
                    ArgumentsJson = exampleArgumentsJson
                }
            }
        };
    }
}
