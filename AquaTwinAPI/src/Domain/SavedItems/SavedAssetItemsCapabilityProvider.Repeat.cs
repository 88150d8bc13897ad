/*
 * Publishes four read-only capability descriptors for saved asset selections and queries, two for
 * registries and two for rows. GetCapabilities first checks host readiness through AssetService,
 * then asks the injected saved-item service for the current lists so the example arguments can
 * name real items. Both results are passed to Create for each descriptor. Both helpers catch
 * exceptions, so listing capabilities still returns descriptors when the host is not ready. They
 * then carry placeholder examples or an Unavailable status.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Capabilities;
using CyneTra.Application;

namespace AquaTwinAPI.Domain.SavedItems;

public sealed class SavedAssetItemsCapabilityProvider : ICapabilityProvider
{
    /// <summary>
    /// The parameterless constructor wires in the concrete saved-item service and delegates to the
    /// injecting constructor.
    /// </summary>
    public SavedAssetItemsCapabilityProvider()
        : this(new CyneTra.AssetModule.SavedItems.SavedAssetItemService())
    {
    }

    public SavedAssetItemsCapabilityProvider(CyneTra.AssetModule.SavedItems.ISavedAssetItemService service)
    {
        // A null service is rejected here, so later calls to _service need no null checks.
        _service = service ?? throw new ArgumentNullException(nameof(service));
    }

    readonly CyneTra.AssetModule.SavedItems.ISavedAssetItemService _service;

    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        // Availability is computed once per call and shared by all four descriptors. It is not
        // cached, so every call checks the host again.
        var availability = GetAvailability();
        var examples = BuildExamples();
        return new CapabilityInfo[]
        {
            Create(
                "asset.savedSelectionRegistry.read",
                "Read saved selection registry",
                "Discover saved asset selections in the active project. Read-only: does not apply selection, mutate map selection, or edit saved selection files.",
                "assetSavedSelectionRegistry",
                examples.SelectionRegistry,
                availability),
            Create(
                "asset.savedSelectionRows.read",
                "Read saved selection rows",
                "Read bounded asset rows from one saved selection. Read-only: returns stored asset IDs/object IDs and does not select assets in the host.",
                "assetSavedSelectionRows",
                examples.SelectionRows,
                availability),
            Create(
                "asset.savedQueryRegistry.read",
                "Read saved query registry",
                "Discover saved asset queries in the active project. Read-only: does not edit query definitions or execute host UI commands.",
                "assetSavedQueryRegistry",
                examples.QueryRegistry,
                availability),
            Create(
                "asset.savedQueryRows.read",
                "Read saved query rows",
                "Evaluate one saved query through the native saved query execution path using the persisted query definition without changing parameters, active selection, map state, or saved query files.",
                "assetSavedQueryRows",
                examples.QueryRows,
                availability)
        };
    }

    /// <summary>
    /// Each value falls back in order. For example, with no selection list value and a query list
    /// whose AssetDomain is "sewer", assetDomain becomes "sewer". For the query name, the first
    /// query with CanEvaluate is preferred, then the first query of any kind, then a placeholder.
    /// </summary>
    SavedAssetExamples BuildExamples()
    {
        try
        {
            var selectionResult = _service.ListSavedSelections(null);
            var queryResult = _service.ListSavedQueries(null);
            var assetDomain = selectionResult.Value?.AssetDomain ??
                              queryResult.Value?.AssetDomain ??
                              "water";
            var selectionName = selectionResult.Value?.Selections.FirstOrDefault()?.Name ??
                                "saved selection name";
            var queryName = queryResult.Value?.Queries.FirstOrDefault(item => item.CanEvaluate)?.Name ??
                            queryResult.Value?.Queries.FirstOrDefault()?.Name ??
                            "saved query name";

            return SavedAssetExamples.Create(assetDomain, selectionName, queryName);
        }
        catch
        {
            // An exception from either list call discards any partial result and yields the
            // all-placeholder example set.
            return SavedAssetExamples.Default;
        }
    }

    /// <summary>
    /// Depends only on the AssetService singleton. A null instance or a null AssetRegInfo both give
    /// the fixed Unavailable message, and an exception's message is embedded in the reason instead.
    /// </summary>
    static CapabilityAvailability GetAvailability()
    {
        try
        {
            var service = AssetService.GetInstance();
            return service?.AssetRegInfo is not null
                ? CapabilityAvailability.Available()
                : CapabilityAvailability.Unavailable("AssetService.AssetRegInfo is not available.");
        }
        catch (Exception ex)
        {
            return CapabilityAvailability.Unavailable($"Saved asset item readiness check failed: {ex.Message}");
        }
    }

    /// <summary>
    /// All fields except the id, names, object type, examples and availability are fixed. Each
    /// descriptor carries exactly one example, labelled with its display name.
    /// </summary>
    static CapabilityInfo Create(
        string capabilityId,
        string displayName,
        string description,
        string objectType,
        string exampleArgumentsJson,
        CapabilityAvailability availability)
    {
        return new CapabilityInfo
        {
            SchemaVersion = "2026-05-22",
            CapabilityId = capabilityId,
            DisplayName = displayName,
            Description = description,
            Lane = CapabilityLane.Read,
            Domain = { "asset", "water", "sewer", "selection", "query" },
            ObjectType = objectType,
            Licenses = { "asset" },
            HostMode = { "arcgis", "standalone" },
            Risk = CapabilityRisk.VerifiedRead,
            Availability = availability,
            Examples = { new CapabilityExample { Label = displayName, ArgumentsJson = exampleArgumentsJson } }
        };
    }

    /// <summary>
    /// Holds one JSON argument string per capability, in the same order GetCapabilities uses them.
    /// </summary>
    sealed record SavedAssetExamples(
        string SelectionRegistry,
        string SelectionRows,
        string QueryRegistry,
        string QueryRows)
    {
        public static SavedAssetExamples Create(string assetDomain, string selectionName, string queryName)
        {
            // For example, Create("water", "Main A", "Q1") gives a selection-rows string of
            // {"assetDomain":"water","selectionName":"Main A","limit":1000}. The row limit is
            // always 1000.
            return new SavedAssetExamples(
                Example(new { assetDomain }),
                Example(new { assetDomain, selectionName, limit = 1000 }),
                Example(new { assetDomain }),
                Example(new { assetDomain, queryName, limit = 1000 }));
        }

        static string Example(object value)
        {
            return JsonSerializer.Serialize(value);
        }

        /// <summary>
        /// Built once from the same placeholder strings BuildExamples falls back to, so the error
        /// path and the empty-list path produce matching text.
        /// </summary>
        public static SavedAssetExamples Default { get; } = Create(
            assetDomain: "water",
            selectionName: "saved selection name",
            queryName: "saved query name");
    }
}
