/*
 * Serves read-only pages of the Twin Sets catalog (alternative types, named sets per type, or
 * merge targets for one set) for the active water or sewer project. Each read takes one host
 * snapshot, refuses when it is unavailable, optionally gathers scenario references, and builds the
 * full list for the chosen view. It then pages that list with Offset and Limit. The project key
 * and the reference list are returned only as SHA-256 hex digests. Project and scenario state come
 * from the host context. Set names and merge targets come from TwinSetService.
 */
using System.Security.Cryptography;
using System.Text;
using CyneTra.AssetModule.Service;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.Domain.Model;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>Bridges published TwinSetService catalogs into a provider-free contract.</summary>
internal sealed class ArcGisTwinSetsCatalogReadAdapter : ITwinSetsCatalogReadAdapter
{
    /// <summary>
    /// Caps how many scenario references are listed in a summary; the count and digest still cover
    /// every matching reference.
    /// </summary>
    private const int MaximumScenarioReferenceDetails = 25;
    private readonly IArcGisTwinSetsCatalogHostContext _context;
    private readonly TwinSetService _service;

    /// <summary>
    /// Production wiring: a live host context plus a TwinSetService over catalog-only operations,
    /// whose directory lookup yields an empty string when no AssetService instance exists.
    /// </summary>
    internal ArcGisTwinSetsCatalogReadAdapter()
        : this(new LiveArcGisTwinSetsCatalogHostContext(), new TwinSetService(new CatalogOnlyTwinSetOperations(type =>
        CyneTra.Application.AssetService.GetInstance()?.GetAlternativeTypeDirectory(type) ?? string.Empty)))
    { }
    internal ArcGisTwinSetsCatalogReadAdapter(IArcGisTwinSetsCatalogHostContext context, TwinSetService service) {
        _context = context ?? throw new ArgumentNullException(nameof(context));
        _service = service ?? throw new ArgumentNullException(nameof(service));
    }

    /// <summary>
    /// Both accessors take a fresh snapshot on each call, so two consecutive calls may describe
    /// different host states.
    /// </summary>
    internal CapabilityAvailability GetAvailability() => _context.Capture().Availability;
    internal string GetAvailabilityVersion() => _context.Capture().Version;

    /// <summary>
    /// Cancellation is checked once before any work. Host I/O, access, security and JSON failures
    /// surface as not-ready exceptions, while ArgumentException from bad options passes through
    /// unchanged.
    /// </summary>
    public TwinSetsCatalogReadResult Read(TwinSetsCatalogReadOptions options, CancellationToken cancellationToken)
    {
        ArgumentNullException.ThrowIfNull(options);
        cancellationToken.ThrowIfCancellationRequested();
        try { return ReadCore(options, cancellationToken); }
        catch (IOException ex) { throw NotReady(ex); }
        catch (UnauthorizedAccessException ex) { throw NotReady(ex); }
        catch (System.Security.SecurityException ex) { throw NotReady(ex); }
        catch (Newtonsoft.Json.JsonException ex) { throw NotReady(ex); }
    }

    private TwinSetsCatalogReadResult ReadCore(TwinSetsCatalogReadOptions options, CancellationToken token) {
        // One snapshot is captured per read, so the category, project identity and active scenario
        // in the result all describe the same moment.
        var snapshot = _context.Capture();
        if (!snapshot.Availability.IsAvailable)
            throw new TwinSetsCatalogReadNotReadyException(snapshot.Availability.UnavailableReason ?? "Twin Sets catalog is not ready.", null);
        // Only Water is treated as water; Sewer and Storm projects both take the sewer branches
        // throughout.
        bool isWater = snapshot.Category == AssetCategory.Water;
        // References are gathered once and shared, feeding both the per-set counts in the "sets"
        // view and the summary attached to the result.
        IReadOnlyList<TwinSetsScenarioReference> references = options.IncludeScenarioReferences ? CaptureReferences(_context.ReadScenarios(), isWater) : Array.Empty<TwinSetsScenarioReference>();
        IReadOnlyList<object> values;
        switch (options.View) {
            case "types": values = ReadTypes(isWater, token); break;
            case "sets": values = ReadSets(isWater, options, references, token); break;
            case "mergeTargets": values = ReadMergeTargets(isWater, options, token); break;
            default: throw new ArgumentException("Unknown Twin Sets catalog view.");
        }
        // Paging happens after the whole view is built, so TotalCount is the unpaged size.
        // Example: Offset 10, Limit 5, 20 values gives items 10–14 and HasMore true because 15 <
        // 20. The long cast keeps Offset + length from overflowing near int.MaxValue.
        var selected = values.Skip(options.Offset).Take(options.Limit).ToArray();
        return new TwinSetsCatalogReadResult {
            ProjectIdentity = Hash(snapshot.ProjectKey), ProjectDisplayName = snapshot.ProjectDisplayName,
            ActiveScenario = snapshot.ActiveScenario, AuthoritativeDomain = snapshot.Category.ToString().ToLowerInvariant(),
            View = options.View, TotalCount = values.Count, Offset = options.Offset, Limit = options.Limit,
            HasMore = (long)options.Offset + selected.Length < values.Count, Items = selected,
            ScenarioReferences = options.IncludeScenarioReferences ? BuildReferenceSummary(references, options) : null
        };
    }

    /// <summary>
    /// Derives each type's flags from its enum ordinal relative to fixed members. Selection means
    /// ordinal up to the consumption-parameter (water) or length-correction-factor (sewer) member.
    /// Attributes means that range plus the pattern type. Global means ordinal up to the quality or
    /// population-growth member. Merge is denied only for line stops or controller groups. The set
    /// count is 0 when the service returns null.
    /// </summary>
    private IReadOnlyList<object> ReadTypes(bool isWater, CancellationToken token) {
        var items = new List<object>();
        if (isWater) {
            foreach (var item in _service.GetWaterCatalog()) {
                token.ThrowIfCancellationRequested();
                items.Add(TypeItem(item.Type.ToString(), item.Caption,
                    (int)item.Type,
                    (_service.GetWaterSetNames(item.Type) ?? new List<string>()).Count,
                    (int)item.Type <= (int)WaterAlternativeType.Water_ConsumptionParameter,
                    item.Type != WaterAlternativeType.Water_LineStop,
                    (int)item.Type <= (int)WaterAlternativeType.Water_ConsumptionParameter ||
                    item.Type == WaterAlternativeType.Water_ConsumptionPattern,
                    (int)item.Type <= (int)WaterAlternativeType.Water_Quality));
            }
        } else {
            foreach (var item in _service.GetSewerCatalog()) {
                token.ThrowIfCancellationRequested();
                items.Add(TypeItem(item.Type.ToString(), item.Caption,
                    (int)item.Type,
                    (_service.GetSewerSetNames(item.Type) ?? new List<string>()).Count,
                    (int)item.Type <= (int)SewerAlternativeType.Sewer_LengthCorrectionFactor,
                    item.Type != SewerAlternativeType.Sewer_ControllerGroup,
                    (int)item.Type <= (int)SewerAlternativeType.Sewer_Infiltration ||
                    item.Type == SewerAlternativeType.Sewer_DemandPattern,
                    (int)item.Type <= (int)SewerAlternativeType.Sewer_PopulationGrowth));
            }
        }
        return items;
    }

    private static TwinSetTypeCatalogItem TypeItem(string id, string caption, int ordinal,
        int count, bool selection, bool merge, bool attributes, bool global) {
        // Every type offers "singleType"; "global" and then "selectionAcrossTypes" are appended
        // when their flags hold.
        var availability = new List<string> { "singleType" };
        if (global) availability.Add("global");
        if (selection) availability.Add("selectionAcrossTypes");
        return new TwinSetTypeCatalogItem(id, caption, ordinal, availability, selection, merge, attributes, count);
    }

    private IReadOnlyList<object> ReadSets(bool isWater, TwinSetsCatalogReadOptions options,
        IReadOnlyList<TwinSetsScenarioReference> references, CancellationToken token) {
        // Validation runs first so an unknown typeId raises an error instead of silently yielding
        // an empty list; the type filter then matches enum names exactly.
        ValidateType(isWater, options.TypeId); var result = new List<object>();
        if (isWater) foreach (var item in _service.GetWaterCatalog()) { if (options.TypeId is not null && options.TypeId != item.Type.ToString()) continue; AddSets(result, item.Type.ToString(), _service.GetWaterSetNames(item.Type), options, references, item.Type != WaterAlternativeType.Water_LineStop, token); }
        else foreach (var item in _service.GetSewerCatalog()) { if (options.TypeId is not null && options.TypeId != item.Type.ToString()) continue; AddSets(result, item.Type.ToString(), _service.GetSewerSetNames(item.Type), options, references, item.Type != SewerAlternativeType.Sewer_ControllerGroup, token); }
        return result;
    }

    private static void AddSets(List<object> result, string typeId, List<string> names,
        TwinSetsCatalogReadOptions options, IReadOnlyList<TwinSetsScenarioReference> references, bool merge, CancellationToken token) {
        // The prefix filter ignores case, and a null name list contributes nothing.
        foreach (var name in names ?? new List<string>()) { token.ThrowIfCancellationRequested(); if (options.NamePrefix is not null && !name.StartsWith(options.NamePrefix, StringComparison.OrdinalIgnoreCase)) continue;
        // Availability is always ordered clone, optional merge, then delete.
        var availability = new List<string> { "clone" }; if (merge) availability.Add("merge"); availability.Add("delete");
        // Each set's reference count matches type and set name exactly. It is null when references
        // were not requested.
        result.Add(new TwinSetCatalogItem(typeId, name, availability, options.IncludeScenarioReferences ? references.Count(reference => reference.TypeId == typeId && reference.SetName == name) : null)); }
    }

    private IReadOnlyList<object> ReadMergeTargets(bool isWater, TwinSetsCatalogReadOptions options, CancellationToken token) {
        // Fails if the source set is not among the type's set names, compared ordinally. A null
        // merge-target list yields an empty result.
        token.ThrowIfCancellationRequested(); ValidateType(isWater, options.TypeId, merge: true); string source = options.SourceName!;
        if (isWater) { var type = Enum.Parse<WaterAlternativeType>(options.TypeId!); var names = _service.GetWaterSetNames(type) ?? new(); if (!names.Contains(source, StringComparer.Ordinal)) throw new ArgumentException("sourceName does not exist for typeId."); return (_service.GetWaterMergeTargets(type, source) ?? new()).Select(name => (object)new TwinSetMergeTargetCatalogItem(name)).ToArray(); }
        var sewerType = Enum.Parse<SewerAlternativeType>(options.TypeId!); var sewerNames = _service.GetSewerSetNames(sewerType) ?? new(); if (!sewerNames.Contains(source, StringComparer.Ordinal)) throw new ArgumentException("sourceName does not exist for typeId."); return (_service.GetSewerMergeTargets(sewerType, source) ?? new()).Select(name => (object)new TwinSetMergeTargetCatalogItem(name)).ToArray();
    }

    private static void ValidateType(bool isWater, string? typeId, bool merge = false) {
        if (typeId is null) return;
        // The round-trip check rejects strings Enum.TryParse accepts but that are not the exact
        // member name. For example, a numeric string like "0" parses, but its ToString is the
        // member name, so it fails. Values outside the offered range fail too. In merge mode, line
        // stops and controller groups are excluded.
        bool valid = isWater ? Enum.TryParse<WaterAlternativeType>(typeId, out var w) && w >= WaterAlternativeType.Water_Demand && w <= WaterAlternativeType.Water_ConsumptionPattern && string.Equals(w.ToString(), typeId, StringComparison.Ordinal) && (!merge || w != WaterAlternativeType.Water_LineStop)
            : Enum.TryParse<SewerAlternativeType>(typeId, out var s) && s >= SewerAlternativeType.Sewer_Basic && s <= SewerAlternativeType.Sewer_DemandPattern && string.Equals(s.ToString(), typeId, StringComparison.Ordinal) && (!merge || s != SewerAlternativeType.Sewer_ControllerGroup);
        if (!valid) throw new ArgumentException(merge ? "typeId is not offered by the current Merge UI." : "typeId is not valid for the current authoritative domain.");
    }

    private static IReadOnlyList<TwinSetsScenarioReference> CaptureReferences(IReadOnlyList<ScenarioInfo> scenarios, bool isWater) {
        var result = new List<TwinSetsScenarioReference>(); int maximum = isWater ? (int)WaterAlternativeType.Water_Quality : (int)SewerAlternativeType.Sewer_PopulationGrowth;
        // Walks alternative slots 0 through the quality or population-growth ordinal, casting each
        // index to the type name. A scenario that applies demand with a non-blank demand set adds
        // one more reference under the pattern type. Null scenario names become empty strings.
        foreach (var scenario in scenarios) { for (int i = 0; i <= maximum; i++) { var name = scenario.GetAlternativeName(i); if (!string.IsNullOrWhiteSpace(name)) result.Add(new(scenario.Name ?? string.Empty, isWater ? ((WaterAlternativeType)i).ToString() : ((SewerAlternativeType)i).ToString(), name)); } if (scenario.ApplyDemand && !string.IsNullOrWhiteSpace(scenario.DemandSetID)) result.Add(new(scenario.Name ?? string.Empty, isWater ? WaterAlternativeType.Water_ConsumptionPattern.ToString() : SewerAlternativeType.Sewer_DemandPattern.ToString(), scenario.DemandSetID)); }
        return result;
    }
    private static TwinSetsScenarioReferenceSummary BuildReferenceSummary(IReadOnlyList<TwinSetsScenarioReference> all, TwinSetsCatalogReadOptions options) {
        // Filters by type, source name and case-insensitive prefix; each filter is skipped when
        // its option is null.
        var filtered = all.Where(reference => options.TypeId is null || reference.TypeId == options.TypeId).Where(reference => options.SourceName is null || reference.SetName == options.SourceName).Where(reference => options.NamePrefix is null || reference.SetName.StartsWith(options.NamePrefix, StringComparison.OrdinalIgnoreCase)).ToArray();
        // The digest hashes every filtered reference as "scenario|type|set" lines joined by
        // newlines, not just the listed ones. Example: 30 matches give Count 30, 25 Items and
        // Truncated true.
        return new() { Count = filtered.Length, Digest = Hash(string.Join('\n', filtered.Select(item => item.ScenarioName + "|" + item.TypeId + "|" + item.SetName))), Truncated = filtered.Length > MaximumScenarioReferenceDetails, Items = filtered.Take(MaximumScenarioReferenceDetails).ToArray() };
    }
    private static TwinSetsCatalogReadNotReadyException NotReady(Exception exception) => new("The authoritative Twin Sets catalog could not be read safely.", exception);
    /// <summary>
    /// Null becomes an empty string before UTF-8 encoding; the result is uppercase hex of the
    /// SHA-256 hash.
    /// </summary>
    private static string Hash(string value) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value ?? string.Empty)));
}
