/*
 * Publishes four read-only saved-item capabilities, pairing each with the matching argument schema
 * from SavedAssetItemsArguments and a JSON example. Each GetCapabilities call checks host
 * readiness once and builds examples once, then shares both results across all four entries.
 * Examples use real selection and query names when the service returns them, and fall back to
 * placeholder text otherwise, including when the service throws.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Capabilities;
using CyneTra.AssetModule.SavedItems;
using CyneTra.Application;

namespace AquaTwinAPI.Domain.SavedItems;

public sealed class SavedAssetItemsCapabilityProvider : ICapabilityProvider
{
    private readonly ISavedAssetItemService _service;

    /// <summary>
    /// Supplies a concrete SavedAssetItemService; the other constructor rejects a null service.
    /// </summary>
    public SavedAssetItemsCapabilityProvider() : this(new SavedAssetItemService())
    {
    }

    public SavedAssetItemsCapabilityProvider(ISavedAssetItemService service)
    {
        _service = service ?? throw new ArgumentNullException(nameof(service));
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilities()
    {
        var availability = GetAvailability();
        // Both are recomputed on every call, so they reflect the project state at that moment.
        var examples = BuildExamples();
        return
        [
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
        ];
    }

    private SavedAssetExamples BuildExamples()
    {
        try
        {
            var selections = _service.ListSavedSelections(null);
            var queries = _service.ListSavedQueries(null);
            // Both lists are requested with a null domain; the domain reported by the selection
            // list wins, then the query list, then "water".
            var assetDomain = selections.Value?.AssetDomain ?? queries.Value?.AssetDomain ?? "water";
            var selectionName = selections.Value?.Selections.FirstOrDefault()?.Name ?? "saved selection name";

            // A query with CanEvaluate set is preferred so the rows example names one that can
            // run; otherwise the first query, then the placeholder.
            var queryName = queries.Value?.Queries.FirstOrDefault(item => item.CanEvaluate)?.Name
                ?? queries.Value?.Queries.FirstOrDefault()?.Name
                ?? "saved query name";

            return SavedAssetExamples.Create(assetDomain, selectionName, queryName);
        }
        catch
        {
            // Any failure, including in the service calls, yields placeholder examples instead of
            // failing capability discovery.
            return SavedAssetExamples.Default;
        }
    }

    private static CapabilityAvailability GetAvailability()
    {
        try
        {
            var context = AssetService.GetInstance();
            // Ready only when the AssetService instance exists and exposes AssetRegInfo; a null
            // instance counts as unavailable, and an exception's message goes into the reason.
            return context?.AssetRegInfo == null
                ? CapabilityAvailability.Unavailable("AssetService.AssetRegInfo is not available.")
                : CapabilityAvailability.Available();
        }
        catch (Exception ex)
        {
            return CapabilityAvailability.Unavailable("Saved asset item readiness check failed: " + ex.Message);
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
        // Every capability shares the same fixed metadata; only id, names, object type, schema and
        // example vary. ArgumentSchema is looked up by id, so the ids must match those in
        // SavedAssetItemsArguments.GetSchema or the schema is null.
        return new CapabilityInfo
        {
            SchemaVersion = "2026-10-13",
            CapabilityId = capabilityId,
            DisplayName = displayName,
            Description = description,
            Lane = CapabilityLane.Read,
            Domain = { "asset", "water", "sewer", "selection", "query" },
            ObjectType = objectType,
            ArgumentSchema = SavedAssetItemsArguments.GetSchema(capabilityId),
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

    /// <summary>
    /// Holds one serialized example-arguments string per capability.
    /// </summary>
    private sealed record SavedAssetExamples(
        string SelectionRegistry,
        string SelectionRows,
        string QueryRegistry,
        string QueryRows)
    {
        public static SavedAssetExamples Default { get; } = Create(
            "water",
            "saved selection name",
            "saved query name");

        public static SavedAssetExamples Create(string assetDomain, string selectionName, string queryName)
        {
            // The two registry examples are identical; row examples add the name and limit 1000,
            // e.g. {"assetDomain":"water","selectionName":"saved selection name","limit":1000}.
            return new SavedAssetExamples(
                Example(new { assetDomain }),
                Example(new { assetDomain, selectionName, limit = 1000 }),
                Example(new { assetDomain }),
                Example(new { assetDomain, queryName, limit = 1000 }));
        }

        private static string Example(object value) => JsonSerializer.Serialize(value);
    }
}
