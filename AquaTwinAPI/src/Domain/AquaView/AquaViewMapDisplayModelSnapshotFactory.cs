/*
 * Builds immutable Map Display snapshots of the active water or sewer hydraulic model by reading
 * each asset collection through reflection into display assets that carry coordinates, dimensions,
 * output rows, field units and, optionally, registered layer attributes. TryCreate is the entry
 * point: it checks the service singletons, settles the domain and scenario, optionally reads one
 * result frame, and then either asks AquaViewMapDisplayDiskCache for a stored snapshot or builds
 * one through CreateFromWaterModel or CreateFromSewerModel and CreateSnapshot. CreateSnapshot
 * resolves the coordinate reference first, because the hashes that follow cover the resolved
 * coordinates. It then derives a source fingerprint, a geometry version and a run revision from
 * length-prefixed token strings hashed with SHA-256. TryCreateStatisticsSnapshot and
 * TryReadPropertyOutput reuse an existing snapshot or a frame reader to overlay or fetch one
 * timestep's outputs without rebuilding geometry.
 */
#pragma warning disable SA1202, SA1205
using System.Globalization;
using System.Reflection;
using CyneTra.Application;
using CyneTra.AquaView.Contracts.HostViewer;
using CyneTra.AssetModule.Service;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;

namespace AquaTwinAPI.Domain.AquaView;

/// <summary>
/// Every member is static and the class has no fields, so each call works only from its arguments
/// and the service singletons it reads.
/// </summary>
internal static class AquaViewMapDisplayModelSnapshotFactory
{
    /// <summary>
    /// Hashes the normalized folder path and keeps the first 24 lowercase hex characters of the
    /// SHA-256 digest. NormalizeProjectToken makes the full path absolute, trims a trailing
    /// separator and uppercases it, so "C:\Proj\" and "c:\proj" both yield the same "project-…" id.
    /// </summary>
    internal static string ProjectIdForFolder(string projectFolder)
        => $"project-{HashText(NormalizeProjectToken(projectFolder))[..24]}";

    /// <summary>
    /// Overlays the outputs of one timestep onto a snapshot that is already built, optionally
    /// keeping only the object types in objectTypeIds. Geometry, units and every identity field
    /// come from baseSnapshot unchanged. It returns false when the frame reader yields no model,
    /// passing the reader's reason on, or when the domain is neither "water" nor "sewer".
    /// </summary>
    internal static bool TryCreateStatisticsSnapshot(
        AquaViewMapDisplayModelSnapshot baseSnapshot,
        MapDisplayRunResultService.FrameReader frameReader,
        int timestepIndex,
        IReadOnlySet<int>? objectTypeIds,
        out AquaViewMapDisplayModelSnapshot? snapshot,
        out string reason,
        bool includeSewerOutputSummary = false)
    {
        snapshot = null;
        reason = string.Empty;
        // The domain test is ordinal and case-sensitive, so "Water" falls through to the
        // unsupported-domain branch.
        if (string.Equals(baseSnapshot.Domain, "water", StringComparison.Ordinal))
        {
            // On a null model the reader has already filled reason, which is returned as it
            // stands.
            WaterModelInfo? waterModel = frameReader.TryReadWaterFrame(timestepIndex, out reason);
            if (waterModel is null) return false;
            // The same objectTypeIds set filters both the frame outputs and the base assets, so
            // assets of excluded types are removed from the result rather than left without
            // output.
            snapshot = CreateStatisticsSnapshot(baseSnapshot, BuildWaterFrameOutputs(waterModel, objectTypeIds), timestepIndex, objectTypeIds);
            return true;
        }

        if (string.Equals(baseSnapshot.Domain, "sewer", StringComparison.Ordinal))
        {
            // includeSewerOutputSummary reaches the reader only on this path. TryCreate and
            // TryReadPropertyOutput always pass false.
            SWMMModelInfo? sewerModel = frameReader.TryReadSewerFrame(timestepIndex, out reason, includeSewerOutputSummary);
            if (sewerModel is null) return false;
            snapshot = CreateStatisticsSnapshot(baseSnapshot, BuildSewerFrameOutputs(sewerModel, objectTypeIds), timestepIndex, objectTypeIds);
            return true;
        }

        reason = $"Unsupported Map Display domain '{baseSnapshot.Domain}'.";
        return false;
    }

    /// <summary>
    /// Reads one timestep and returns the output rows of a single asset. It returns false only when
    /// the frame cannot be read or the domain is unsupported. An unknown objectTypeId, or an asset
    /// that cannot be matched, still returns true with an empty output list, so callers have to
    /// treat "true and empty" as "no data for that asset".
    /// </summary>
    internal static bool TryReadPropertyOutput(
        string domain,
        MapDisplayRunResultService.FrameReader frameReader,
        int timestepIndex,
        int objectTypeId,
        string assetId,
        int networkIndex,
        out IReadOnlyList<IReadOnlyDictionary<string, float>> output,
        out string reason)
    {
        output = [];
        reason = string.Empty;
        IEnumerable<object>? assets;
        if (string.Equals(domain, "water", StringComparison.Ordinal))
        {
            WaterModelInfo? model = frameReader.TryReadWaterFrame(timestepIndex, out reason);
            if (model is null) return false;
            // Casting the int to the enum never throws. Any value not listed in the switch selects
            // null, which leaves the search loop below with nothing to scan.
            assets = (WaterAssetType)objectTypeId switch
            {
                WaterAssetType.JUNCTION => model.Junctions,
                WaterAssetType.TANK => model.Tanks,
                WaterAssetType.RESERVOIR => model.Reservoirs,
                WaterAssetType.PUMP => model.Pumps,
                WaterAssetType.VALVE => model.Valves,
                WaterAssetType.PIPE => model.Pipes,
                _ => null
            };
        }
        else if (string.Equals(domain, "sewer", StringComparison.Ordinal))
        {
            SWMMModelInfo? model = frameReader.TryReadSewerFrame(timestepIndex, out reason, false);
            if (model is null) return false;
            assets = (SewerAssetType)objectTypeId switch
            {
                SewerAssetType.JUNCTION => model.Junctions,
                SewerAssetType.OUTFALL => model.Outfalls,
                SewerAssetType.DIVIDER => model.Dividers,
                SewerAssetType.STORAGE => model.Storages,
                SewerAssetType.PUMP => model.Pumps,
                SewerAssetType.ORIFICE => model.Orifices,
                SewerAssetType.WEIR => model.Weirs,
                SewerAssetType.OUTLET => model.Outlets,
                SewerAssetType.CONDUIT => model.Conduits,
                SewerAssetType.SUBCATCHMENT => model.Subcatchments,
                SewerAssetType.RAINGAGE => model.Raingages,
                _ => null
            };
        }
        else
        {
            reason = $"Unsupported Map Display domain '{domain}'.";
            return false;
        }

        // Matching rule: an AssetId match wins at once and ends the loop. Otherwise, when
        // networkIndex is positive, an asset whose NetworkIndex equals it is used, but only if
        // exactly one asset matches. For example, with networkIndex 7, two assets that both have
        // NetworkIndex 7, and no id match, duplicate becomes true and the output stays empty.
        object? exact = null, loadedNetwork = null;
        var duplicate = false;
        if (assets is not null)
        {
            foreach (var asset in assets)
            {
                // An id match found after earlier index matches still takes priority, because
                // exact is checked ahead of loadedNetwork below.
                if (string.Equals(ReadString(asset, "AssetId"), assetId, StringComparison.Ordinal)) { exact = asset; break; }
                // ReadInt returns 0 for a missing or unreadable NetworkIndex, so zero or negative
                // indices are never used as a fallback key.
                if (networkIndex > 0 && ReadInt(asset, "NetworkIndex") == networkIndex)
                {
                    if (loadedNetwork is not null) duplicate = true;
                    loadedNetwork = asset;
                }
            }
        }

        // The index fallback is used only when no id matched and the index was not shared.
        var found = exact ?? (duplicate ? null : loadedNetwork);
        if (found is not null) output = ReadOutput(found);
        return true;
    }

    /// <summary>
    /// Validates the session and builds the full snapshot for the active domain. When
    /// requestedTimestepIndex lies inside the run timeline, that frame's outputs are loaded into
    /// the assets. When no timestep is requested and a timeline exists, the snapshot goes through
    /// the disk cache. Each false return leaves snapshot null and puts a readable message in
    /// reason. assetProgress receives per-type counts while assets are built, or a single "Cache"
    /// report on a cache hit.
    /// </summary>
    internal static bool TryCreate(
        string projectFolder,
        string? requestedDomain,
        AquaViewHostKind hostKind,
        int? requestedTimestepIndex,
        out AquaViewMapDisplayModelSnapshot? snapshot,
        out string reason,
        MapDisplayRunResultService.FrameReader? frameReader = null,
        bool includeRegisteredAttributes = true,
        Action<string, int, int>? assetProgress = null,
        bool forceRefreshCache = false)
    {
        snapshot = null;
        reason = string.Empty;
        // A blank folder is rejected before any service is touched, because the folder feeds both
        // the project id and the disk cache location.
        if (string.IsNullOrWhiteSpace(projectFolder))
        {
            reason = "An initialized AquaView project session is required for Map Display reads.";
            return false;
        }

        // Both services are process singletons. The registration comes from the asset service, and
        // the ?. lets a missing asset service reach the same "not ready" exit as a missing
        // registration.
        var assetService = AssetService.GetInstance();
        var registration = assetService?.AssetRegInfo;
        var modelService = ModelService.GetInstance();
        if (registration is null || modelService is null)
        {
            reason = "The active AquaTwin model session is not ready for Map Display reads.";
            return false;
        }

        string domain;
        try
        {
            // With no requested domain, the registration category decides: Water gives "water" and
            // every other category gives "sewer". An ArgumentException thrown by NormalizeDomain
            // becomes the reason, so an unknown domain string is reported rather than thrown.
            domain = AquaViewMapDisplayAssetKey.NormalizeDomain(
                string.IsNullOrWhiteSpace(requestedDomain)
                    ? registration.AssetCategory == AssetCategory.Water ? "water" : "sewer"
                    : requestedDomain);
        }
        catch (ArgumentException ex)
        {
            reason = ex.Message;
            return false;
        }
        // Only the domain of the loaded project can be served. Asking for "water" while a sewer
        // project is active fails here, not later when the model is read.
        var activeDomain = registration.AssetCategory == AssetCategory.Water ? "water" : "sewer";
        if (!string.Equals(domain, activeDomain, StringComparison.Ordinal))
        {
            reason = $"The active AquaTwin project is '{activeDomain}', not '{domain}'.";
            return false;
        }

        // A blank ActiveScenario is read as "Base". Otherwise the name is trimmed, so " Run2 " and
        // "Run2" share one cache entry and one fingerprint.
        var scenarioName = string.IsNullOrWhiteSpace(registration.ActiveScenario) ? "Base" : registration.ActiveScenario.Trim();
        var projectId = ProjectIdForFolder(projectFolder);
        // The cache is scoped by folder, domain, host kind and scenario. forceRefreshCache calls
        // Refresh before any lookup, so the GetOrCreateSnapshot call below starts from the
        // refreshed state.
        var diskCache = new AquaViewMapDisplayDiskCache(projectFolder, domain, hostKind, scenarioName);
        if (forceRefreshCache) diskCache.Refresh();
        // The time is captured once. It is handed to the builders and then stamped again onto the
        // final snapshot below, so a snapshot read from cache also reports this call's time.
        var checkedAtUtc = DateTimeOffset.UtcNow;
        // Only the model of the chosen domain is taken. The other one stays null, and the domain
        // branches below check only their own model.
        var waterModel = domain == "water" ? modelService.ModelInfo : null;
        var sewerModel = domain == "sewer" ? modelService.SWMMModelInfo : null;
        // The timeline may be null. In that case timestamps are derived from the assets' output
        // rows, and model output values are read into the assets, because the last builder
        // argument is timeline is null.
        var timeline = MapDisplayRunResultService.TryReadTimeline(
            assetService, modelService, scenarioName, domain == "water");

        if (domain == "water")
        {
            if (waterModel is null)
            {
                reason = "The active Water model is not ready for Map Display reads.";
                return false;
            }
            WaterModelInfo? resultModel = null;
            // A frame is read only for an index in the range 0 to timeline length minus one. With
            // a 24-step timeline, index 24, a negative index or a missing timeline skips the read,
            // and the snapshot is built with no loaded timestep instead of failing.
            if (IsRequestedTimestepInRange(requestedTimestepIndex, timeline))
            {
                // A frame reader supplied by the caller takes precedence over a fresh read through
                // MapDisplayRunResultService.
                resultModel = frameReader is null
                    ? MapDisplayRunResultService.TryReadWaterFrame(assetService, modelService, registration, scenarioName, requestedTimestepIndex!.Value, out reason)
                    : frameReader.TryReadWaterFrame(requestedTimestepIndex!.Value, out reason);
                // A frame that was requested but cannot be read ends the call with the reason from
                // the reader. It does not fall back to a snapshot without output.
                if (resultModel is null)
                {
                    return false;
                }
            }
            // The cache is used only when no timestep was requested and a timeline exists. On that
            // path resultModel is always null and includeModelOutput is always false, so cached
            // snapshots hold output field names without output values. The first lambda builds on
            // a miss, the second reports a cached snapshot's asset count as complete progress, and
            // the third checks a stored entry with IsUsableCachedSnapshot. All other cases build
            // directly and bypass the cache.
            snapshot = !requestedTimestepIndex.HasValue && timeline is not null
                ? diskCache.GetOrCreateSnapshot(
                    timeline.ArtifactToken,
                    () => CreateFromWaterModel(
                        projectId,
                        scenarioName,
                        waterModel,
                        registration,
                        checkedAtUtc,
                        ResolveArtifactToken(assetService, scenarioName),
                        hostKind == AquaViewHostKind.ArcGis
                            ? new AquaViewMapDisplayCoordinateNormalizer(NormalizeArcGisCoordinates)
                            : null,
                        timeline,
                        resultModel,
                        resultModel is null ? null : requestedTimestepIndex,
                        assetProgress,
                        timeline is null),
                    cached => assetProgress?.Invoke("Cache", cached.Assets.Count, cached.Assets.Count),
                    cached => IsUsableCachedSnapshot(cached, projectId, domain, scenarioName))
                : CreateFromWaterModel(
                    projectId,
                    scenarioName,
                    waterModel,
                    registration,
                    checkedAtUtc,
                    ResolveArtifactToken(assetService, scenarioName),
                    hostKind == AquaViewHostKind.ArcGis
                        ? new AquaViewMapDisplayCoordinateNormalizer(NormalizeArcGisCoordinates)
                        : null,
                    timeline,
                    resultModel,
                    resultModel is null ? null : requestedTimestepIndex,
                    assetProgress,
                    timeline is null);
        }
        else
        {
            // Same sequence as the water branch, using the SWMM model, the sewer frame readers and
            // CreateFromSewerModel.
            if (sewerModel is null)
            {
                reason = "The active Sewer model is not ready for Map Display reads.";
                return false;
            }
            SWMMModelInfo? resultModel = null;
            if (IsRequestedTimestepInRange(requestedTimestepIndex, timeline))
            {
                // The service-level sewer read takes no model service. The reader path passes
                // false, so no output summary is requested here.
                resultModel = frameReader is null
                    ? MapDisplayRunResultService.TryReadSewerFrame(assetService, registration, scenarioName, requestedTimestepIndex!.Value, out reason)
                    : frameReader.TryReadSewerFrame(requestedTimestepIndex!.Value, out reason, false);
                if (resultModel is null)
                {
                    return false;
                }
            }
            snapshot = !requestedTimestepIndex.HasValue && timeline is not null
                ? diskCache.GetOrCreateSnapshot(
                    timeline.ArtifactToken,
                    () => CreateFromSewerModel(
                        projectId,
                        scenarioName,
                        sewerModel,
                        registration,
                        checkedAtUtc,
                        ResolveArtifactToken(assetService, scenarioName),
                        hostKind == AquaViewHostKind.ArcGis
                            ? new AquaViewMapDisplayCoordinateNormalizer(NormalizeArcGisCoordinates)
                            : null,
                        timeline,
                        resultModel,
                        resultModel is null ? null : requestedTimestepIndex,
                        assetProgress,
                        timeline is null),
                    cached => assetProgress?.Invoke("Cache", cached.Assets.Count, cached.Assets.Count),
                    cached => IsUsableCachedSnapshot(cached, projectId, domain, scenarioName))
                : CreateFromSewerModel(
                    projectId,
                    scenarioName,
                    sewerModel,
                    registration,
                    checkedAtUtc,
                    ResolveArtifactToken(assetService, scenarioName),
                    hostKind == AquaViewHostKind.ArcGis
                        ? new AquaViewMapDisplayCoordinateNormalizer(NormalizeArcGisCoordinates)
                        : null,
                    timeline,
                    resultModel,
                    resultModel is null ? null : requestedTimestepIndex,
                    assetProgress,
                    timeline is null);
        }
        // Applied after both the cached and the freshly built paths, overwriting whatever time the
        // cache entry held.
        snapshot = snapshot with { CheckedAtUtc = checkedAtUtc };

        // An empty asset list is reported as a failure, and snapshot is reset to null so callers
        // never see a partial result alongside a false return.
        if (snapshot.Assets.Count == 0)
        {
            snapshot = null;
            reason = $"The active {domain} model has no supported Map Display objects.";
            return false;
        }
        // Without a timeline, the timestamp count equals the longest output list among the assets,
        // so a model with no output rows ends here.
        if (snapshot.Timestamps.Count == 0)
        {
            snapshot = null;
            reason = $"The active {domain} model has no Map Display result timesteps.";
            return false;
        }

        // Registered attributes are attached only to full snapshots. Frame requests skip the extra
        // layer queries, and callers can turn them off with includeRegisteredAttributes.
        if (!requestedTimestepIndex.HasValue && includeRegisteredAttributes)
        {
            snapshot = AttachRegisteredAttributes(snapshot, new AssetDataService());
        }
        return true;
    }

    /// <summary>
    /// A stored snapshot counts as usable only if it belongs to the same project id, domain and
    /// scenario. It must also have assets and timestamps, one label per timestamp, a coordinate
    /// reference, and non-empty geometry version and run revision. A false result rejects the
    /// cached entry.
    /// </summary>
    private static bool IsUsableCachedSnapshot(
        AquaViewMapDisplayModelSnapshot snapshot,
        string projectId,
        string domain,
        string scenario)
        => snapshot.ProjectId == projectId
            && snapshot.Domain == domain
            && snapshot.ScenarioId == scenario
            && snapshot.Assets is { Count: > 0 }
            && snapshot.Timestamps is { Count: > 0 }
            && snapshot.TimestampLabels?.Count == snapshot.Timestamps.Count
            && snapshot.CoordinateReference is not null
            && !string.IsNullOrEmpty(snapshot.GeometryVersion)
            && !string.IsNullOrEmpty(snapshot.RunRevision);

    /// <summary>
    /// Adds per-asset registered attribute values, grouped by object type. Each group asks the data
    /// service for the field schema and then for rows, and joins the rows to assets by assetId. A
    /// failure in one group becomes a warning and leaves that group's assets as they were, while
    /// the other groups continue. fieldIds keeps only fields whose "attribute:{Name}" id matches,
    /// ignoring case. schemaOnly limits the row query and fills in only the first asset of each
    /// group.
    /// </summary>
    internal static AquaViewMapDisplayModelSnapshot AttachRegisteredAttributes(
        AquaViewMapDisplayModelSnapshot snapshot,
        IAssetDataService dataService,
        IReadOnlyCollection<string>? fieldIds = null,
        bool schemaOnly = false)
    {
        // The array copy lets assets be replaced by index with record copies while the snapshot's
        // own list stays untouched until the final with expression.
        var assets = snapshot.Assets.ToArray();
        var warnings = snapshot.Warnings.ToList();
        // Grouping on the id and name pair yields one metadata and row query per object type.
        foreach (var objectGroup in assets.GroupBy(item => (item.ObjectTypeId, item.ObjectTypeName)))
        {
            try
            {
                var objectId = objectGroup.Key.ObjectTypeId.ToString(CultureInfo.InvariantCulture);
                var metadata = dataService.GetPropertyMetadata(new(snapshot.Domain, objectId, false));
                // Not-ready metadata and an empty field list are both treated as unavailable. The
                // group is skipped with a warning and keeps no attributes.
                if (!metadata.Ready || metadata.Fields.Count == 0)
                {
                    warnings.Add($"Map Display registered attributes are unavailable for {objectGroup.Key.ObjectTypeName}: {metadata.Reason ?? "layer schema unavailable"}");
                    continue;
                }
                var fields = fieldIds is null ? metadata.Fields
                    : metadata.Fields.Where(item => fieldIds.Contains($"attribute:{item.Name}", StringComparer.OrdinalIgnoreCase)).ToList();
                // An empty list after the fieldIds filter skips the group without a warning,
                // because nothing was asked for.
                if (fields.Count == 0) continue;
                // assetId is always added so rows can be joined back to assets. The
                // case-insensitive Distinct stops a field already named "AssetId" from being
                // requested twice.
                var queryFields = fields.Select(item => item.Name)
                    .Append("assetId")
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .ToArray();
                // The size argument is 25 in schema-only mode. Otherwise it is the group's asset
                // count plus one, for example 41 for a group of 40 junctions.
                var rows = dataService.GetQueryAttributes(new(
                    snapshot.Domain,
                    objectId,
                    null,
                    null,
                    queryFields,
                    0,
                    schemaOnly ? 25 : objectGroup.Count() + 1,
                    false));
                if (!rows.Ready)
                {
                    warnings.Add($"Map Display registered attributes are unavailable for {objectGroup.Key.ObjectTypeName}: {rows.Reason ?? "layer rows unavailable"}");
                    continue;
                }
                // A truncated result still gets used. Assets whose rows were not returned get null
                // values, and the warning tells the user the attributes are incomplete.
                if (rows.Truncated && !schemaOnly)
                {
                    warnings.Add($"Map Display registered attributes are incomplete for {objectGroup.Key.ObjectTypeName}; the layer query was truncated.");
                }
                // Rows without an assetId are dropped. Ids are compared as invariant strings with
                // ordinal matching, and when several rows share an id only the first one is kept.
                var rowsByAsset = rows.Rows
                    .Select(row => new { Row = row, AssetId = ReadAttribute(row, "assetId") })
                    .Where(item => item.AssetId is not null)
                    .GroupBy(item => Convert.ToString(item.AssetId, CultureInfo.InvariantCulture) ?? string.Empty, StringComparer.Ordinal)
                    .ToDictionary(item => item.Key, item => item.First().Row, StringComparer.Ordinal);
                // The value kind of each field is inferred from every returned row, not only from
                // rows that match assets. A column holding only decimals is "continuous", and
                // every other kind is "categorical".
                var fieldSchema = fields.Select(field =>
                {
                    var values = rows.Rows.Select(row => NormalizeStaticValue(ReadAttribute(row, field.Name))).ToArray();
                    var valueKind = InferStaticValueKind(values);
                    return (
                        Field: field,
                        FieldId: $"attribute:{field.Name}",
                        ValueKind: valueKind,
                        Domain: valueKind == "decimal" ? "continuous" : "categorical");
                }).ToArray();
                // The loop covers the whole asset array and skips other object types, so assets
                // keep their original order. An asset with no matching row still gets every field
                // key, with null values.
                for (var index = 0; index < assets.Length; index++)
                {
                    var asset = assets[index];
                    if (asset.ObjectTypeId != objectGroup.Key.ObjectTypeId) continue;
                    rowsByAsset.TryGetValue(asset.AssetId, out var row);
                    var attributes = fieldSchema.ToDictionary(
                        item => item.FieldId,
                        item => new AquaViewMapDisplayStaticAttribute(
                            item.Field.DisplayName,
                            row is null ? null : NormalizeStaticValue(ReadAttribute(row, item.Field.Name)),
                            item.ValueKind,
                            item.Domain,
                            item.Field.Unit ?? string.Empty),
                        StringComparer.Ordinal);
                    assets[index] = asset with { RegisteredAttributes = attributes };
                    // In schema-only mode only the first asset of the group receives the attribute
                    // dictionary, which is enough to expose the field schema.
                    if (schemaOnly) break;
                }
            }
            catch (Exception ex)
            {
                // Any exception thrown while processing a group is turned into a warning for that
                // group, so one failing layer does not abort the others.
                warnings.Add($"Map Display registered attributes are unavailable for {objectGroup.Key.ObjectTypeName}: {ex.Message}");
            }
        }

        // Groups can repeat the same message, so warnings are deduplicated with ordinal comparison
        // before they are stored.
        var attached = snapshot with
        {
            Assets = assets,
            Warnings = warnings.Distinct(StringComparer.Ordinal).ToArray()
        };
        return attached;
    }

    /// <summary>
    /// Linear, case-insensitive key lookup that returns the first match. A missing key and a stored
    /// null both come back as null.
    /// </summary>
    private static object? ReadAttribute(IReadOnlyDictionary<string, object> row, string fieldName)
    {
        foreach (var item in row)
        {
            if (string.Equals(item.Key, fieldName, StringComparison.OrdinalIgnoreCase)) return item.Value;
        }
        return null;
    }

    /// <summary>
    /// Reduces provider values to null, bool, string, long or double. Every integer type widens to
    /// long and decimal narrows to double. Dates use the round-trip "O" format, Guids use "D" and
    /// enums use their name. A ulong above long.MaxValue, or a NaN or infinite float or double,
    /// falls to the default branch and becomes an invariant string, so double.NaN is stored as
    /// "NaN".
    /// </summary>
    private static object? NormalizeStaticValue(object? value) => value switch
    {
        null or DBNull => null,
        bool item => item,
        string item => item,
        char item => item.ToString(),
        byte item => (long)item,
        sbyte item => (long)item,
        short item => (long)item,
        ushort item => (long)item,
        int item => (long)item,
        uint item => (long)item,
        long item => item,
        ulong item when item <= long.MaxValue => (long)item,
        float item when float.IsFinite(item) => (double)item,
        double item when double.IsFinite(item) => item,
        decimal item => (double)item,
        DateTime item => item.ToString("O", CultureInfo.InvariantCulture),
        DateTimeOffset item => item.ToString("O", CultureInfo.InvariantCulture),
        Guid item => item.ToString("D"),
        Enum item => item.ToString(),
        _ => Convert.ToString(value, CultureInfo.InvariantCulture)
    };

    /// <summary>
    /// Nulls are ignored. No values, or any string, gives "string". Otherwise any float, double or
    /// decimal gives "decimal", then any integer gives "integer", and only all-bool values give
    /// "boolean". Because NormalizeStaticValue has already run, [true, 3L] yields "integer" and
    /// [3L, 2.5] yields "decimal".
    /// </summary>
    private static string InferStaticValueKind(IEnumerable<object?> values)
    {
        var materialized = values.Where(item => item is not null).ToArray();
        if (materialized.Length == 0 || materialized.Any(item => item is string)) return "string";
        if (materialized.Any(item => item is float or double or decimal)) return "decimal";
        if (materialized.Any(item => item is sbyte or byte or short or ushort or int or uint or long or ulong)) return "integer";
        return materialized.All(item => item is bool) ? "boolean" : "string";
    }

    /// <summary>
    /// Builds a water snapshot from the model's collections. The unit system comes from the
    /// hydraulic flow unit: values ordered before FlowUnit.LPS count as US customary, with feet for
    /// lengths and inches for diameters, and all others use metres and millimetres. Outputs of
    /// resultModel, when given, replace the per-asset output. Timestamps come from the timeline
    /// when there is one, and from the assets' output counts otherwise.
    /// </summary>
    internal static AquaViewMapDisplayModelSnapshot CreateFromWaterModel(
        string projectId,
        string scenarioName,
        WaterModelInfo model,
        AssetRegInfo registration,
        DateTimeOffset checkedAtUtc,
        string artifactToken = "in-memory",
        AquaViewMapDisplayCoordinateNormalizer? coordinateNormalizer = null,
        MapDisplayRunTimeline? timeline = null,
        WaterModelInfo? resultModel = null,
        int? loadedOutputTimestepIndex = null,
        Action<string, int, int>? assetProgress = null,
        bool includeModelOutput = true)
    {
        // A model with no hydraulic options is treated as GPM and therefore US customary.
        var flowUnit = (int?)model.OptionHydraulic?.FlowUnit ?? (int)FlowUnit.GPM;
        var usCustomary = flowUnit < (int)FlowUnit.LPS;
        var lengthUnit = usCustomary ? "ft" : "m";
        var diameterUnit = usCustomary ? "in" : "mm";
        var assets = BuildWaterAssets(model, registration, lengthUnit, diameterUnit, assetProgress, includeModelOutput);
        // Frame outputs overwrite Output and TypedOutput of matched assets, and every unmatched
        // asset is left with empty output.
        if (resultModel is not null)
            assets = ApplyRequestedFrame(assets, BuildWaterFrameOutputs(resultModel));
        (IReadOnlyList<DateTimeOffset> timestamps, IReadOnlyList<string> labels) = timeline is null
            ? BuildWaterTimesteps(model, assets)
            : (timeline.Timestamps, timeline.Labels);
        // The length unit is passed as both the horizontal and the elevation unit, so water
        // elevations share its ft or m label.
        return CreateSnapshot(
            projectId,
            "water",
            scenarioName,
            model.WKid,
            lengthUnit,
            lengthUnit,
            assets,
            timestamps,
            labels,
            checkedAtUtc,
            timeline?.ArtifactToken ?? artifactToken,
            ["Water report time has no calendar date; timestampUtc uses a stable Unix-epoch simulation clock while displayLabel preserves elapsed model time."],
            coordinateNormalizer,
            loadedOutputTimestepIndex);
    }

    /// <summary>
    /// Sewer counterpart of CreateFromWaterModel. The US or SI choice is made from the SWMM flow
    /// unit, the link offsets mode and a source unit system are also passed down, and both of those
    /// feed the geometry version.
    /// </summary>
    internal static AquaViewMapDisplayModelSnapshot CreateFromSewerModel(
        string projectId,
        string scenarioName,
        SWMMModelInfo model,
        AssetRegInfo registration,
        DateTimeOffset checkedAtUtc,
        string artifactToken = "in-memory",
        AquaViewMapDisplayCoordinateNormalizer? coordinateNormalizer = null,
        MapDisplayRunTimeline? timeline = null,
        SWMMModelInfo? resultModel = null,
        int? loadedOutputTimestepIndex = null,
        Action<string, int, int>? assetProgress = null,
        bool includeModelOutput = true)
    {
        // A missing flow unit is read as the enum's zero value and compared against CMS like any
        // other value.
        var usCustomary = (int)(model.OptionSimulation?.OptionGeneral?.FlowUnit).GetValueOrDefault() < (int)SWMMFlowUnit.CMS;
        var lengthUnit = usCustomary ? "ft" : "m";
        // Only the six listed flow units map to "US" or "SI". Anything else, including missing
        // options, gives null, which is hashed into the geometry seed as an empty token.
        var sourceUnitSystem = model.OptionSimulation?.OptionGeneral?.FlowUnit switch
        {
            SWMMFlowUnit.CFS or SWMMFlowUnit.GPM or SWMMFlowUnit.MGD => "US",
            SWMMFlowUnit.CMS or SWMMFlowUnit.LPS or SWMMFlowUnit.MLD => "SI",
            _ => null
        };
        var assets = BuildSewerAssets(model, registration, lengthUnit, assetProgress, includeModelOutput);
        if (resultModel is not null)
            assets = ApplyRequestedFrame(assets, BuildSewerFrameOutputs(resultModel));
        (IReadOnlyList<DateTimeOffset> timestamps, IReadOnlyList<string> labels) = timeline is null
            ? BuildSewerTimesteps(model, assets)
            : (timeline.Timestamps, timeline.Labels);
        // No fixed warning is added for sewer, because its timestamps are built from real report
        // dates.
        return CreateSnapshot(
            projectId,
            "sewer",
            scenarioName,
            model.WKid,
            lengthUnit,
            lengthUnit,
            assets,
            timestamps,
            labels,
            checkedAtUtc,
            timeline?.ArtifactToken ?? artifactToken,
            [],
            coordinateNormalizer,
            loadedOutputTimestepIndex,
            model.OptionSimulation?.OptionGeneral?.LinkOffsets.ToString(),
            sourceUnitSystem);
    }

    /// <summary>
    /// Resolves coordinates, then computes the fingerprint and geometry version from the resolved
    /// assets, then derives the run revision from domain, scenario, fingerprint and geometry
    /// version. Computing the hashes before projection would let a projected and an unprojected
    /// snapshot of the same model share a geometry version.
    /// </summary>
    private static AquaViewMapDisplayModelSnapshot CreateSnapshot(
        string projectId,
        string domain,
        string scenarioName,
        int wkid,
        string lengthUnit,
        string elevationUnit,
        IReadOnlyList<AquaViewMapDisplayModelAsset> assets,
        IReadOnlyList<DateTimeOffset> timestamps,
        IReadOnlyList<string> timestampLabels,
        DateTimeOffset checkedAtUtc,
        string artifactToken,
        IReadOnlyList<string> warnings,
        AquaViewMapDisplayCoordinateNormalizer? coordinateNormalizer,
        int? loadedOutputTimestepIndex,
        string? sewerLinkOffsetsMode = null,
        string? sewerSourceUnitSystem = null)
    {
        var coordinateResolution = ResolveCoordinateReference(wkid, lengthUnit, elevationUnit, assets, coordinateNormalizer);
        assets = coordinateResolution.Assets;
        var coordinateReference = coordinateResolution.CoordinateReference;
        // The fingerprint covers assets after projection. With a trusted artifact token it
        // excludes output values (see BuildSourceSeed).
        var sourceFingerprint = ComputeSourceFingerprint(scenarioName, artifactToken, assets, timestamps);
        // Link offsets and the source unit system enter the geometry hash only for sewer
        // snapshots. Water always passes null for both.
        var geometryVersion = ComputeGeometryVersion(
            assets,
            coordinateReference,
            lengthUnit,
            elevationUnit,
            sewerLinkOffsetsMode,
            includeSewerLinkOffsetsMode: string.Equals(domain, "sewer", StringComparison.Ordinal),
            sewerSourceUnitSystem: sewerSourceUnitSystem);
        var runSeed = new System.Text.StringBuilder();
        AppendToken(runSeed, domain);
        AppendToken(runSeed, scenarioName);
        AppendToken(runSeed, sourceFingerprint);
        AppendToken(runSeed, geometryVersion);
        // Every part of the seed is length-prefixed, so changing any input changes the revision.
        // For example, switching scenario from "Base" to "Run2" changes both the first token and
        // the fingerprint.
        var runRevision = $"run-v1:{HashText(runSeed.ToString())}";
        // The scenario name is used as both scenario id and scenario name. The run id keeps 24 hex
        // characters of the revision hash: "run-v1:" is 7 characters long, so the slice covers 7
        // to 31 and "run-v1:ab12…" becomes "run:ab12…".
        return new AquaViewMapDisplayModelSnapshot(
            projectId,
            domain,
            scenarioName,
            scenarioName,
            $"run:{runRevision["run-v1:".Length..("run-v1:".Length + 24)]}",
            runRevision,
            geometryVersion,
            sourceFingerprint,
            checkedAtUtc,
            coordinateReference,
            lengthUnit,
            elevationUnit,
            timestamps,
            timestampLabels,
            assets,
            warnings,
            loadedOutputTimestepIndex,
            sewerLinkOffsetsMode,
            sewerSourceUnitSystem);
    }

    /// <summary>
    /// False when no index was requested or no timeline exists. Otherwise it checks 0 ≤ index &lt;
    /// timestamp count, so index 0 with a 1-step timeline passes and index 1 does not.
    /// </summary>
    private static bool IsRequestedTimestepInRange(int? requestedTimestepIndex, MapDisplayRunTimeline? timeline)
        => requestedTimestepIndex is { } index && timeline is not null && index >= 0 && index < timeline.Timestamps.Count;

    /// <summary>
    /// The base snapshot's identity fields, including RunRevision, GeometryVersion and the
    /// fingerprint, are copied unchanged even though the output values differ.
    /// LoadedOutputTimestepIndex and CheckedAtUtc show which frame this is and when it was read.
    /// </summary>
    private static AquaViewMapDisplayModelSnapshot CreateStatisticsSnapshot(
        AquaViewMapDisplayModelSnapshot baseSnapshot,
        IReadOnlyList<FrameOutput> frameOutputs,
        int timestepIndex,
        IReadOnlySet<int>? objectTypeIds)
    {
        return baseSnapshot with
        {
            CheckedAtUtc = DateTimeOffset.UtcNow,
            Assets = ApplyRequestedFrame(objectTypeIds is null
                ? baseSnapshot.Assets
                : baseSnapshot.Assets.Where(asset => objectTypeIds.Contains(asset.ObjectTypeId)).ToArray(), frameOutputs),
            LoadedOutputTimestepIndex = timestepIndex
        };
    }

    /// <summary>
    /// Each asset gets the output of its frame result, matched on object type and AssetId first,
    /// then on object type and a positive NetworkIndex. Assets with no match get empty output, so
    /// values from a previously loaded frame never carry over. Two frame results with the same
    /// object type and AssetId make ToDictionary throw.
    /// </summary>
    private static IReadOnlyList<AquaViewMapDisplayModelAsset> ApplyRequestedFrame(
        IReadOnlyList<AquaViewMapDisplayModelAsset> assets,
        IReadOnlyList<FrameOutput> resultAssets)
    {
        var resultsByAssetId = resultAssets.ToDictionary(item => (item.ObjectTypeId, item.AssetId));
        // Network indices that appear more than once for one object type are dropped. If two
        // junction results both have NetworkIndex 5, neither can be matched by index.
        var resultsByNetworkIndex = resultAssets.Where(item => item.NetworkIndex > 0)
            .GroupBy(item => (item.ObjectTypeId, item.NetworkIndex))
            .Where(group => group.Count() == 1)
            .ToDictionary(group => group.Key, group => group.Single());
        return assets
            .Select(asset =>
            {
                if (!resultsByAssetId.TryGetValue((asset.ObjectTypeId, asset.AssetId), out var result) &&
                    (asset.NetworkIndex <= 0 || !resultsByNetworkIndex.TryGetValue((asset.ObjectTypeId, asset.NetworkIndex), out result)))
                {
                    // Assets without a result in this frame carry no output values.
                    return asset with { Output = [], TypedOutput = null };
                }
                return asset with { Output = result.Output, TypedOutput = result.TypedOutput };
            })
            .ToArray();
    }

    /// <summary>
    /// A null filter includes all six water types. Otherwise only the listed type ids are read,
    /// which avoids reflecting over collections the caller will discard.
    /// </summary>
    private static IReadOnlyList<FrameOutput> BuildWaterFrameOutputs(WaterModelInfo model, IReadOnlySet<int>? objectTypeIds = null)
    {
        var values = new List<FrameOutput>();
        if (objectTypeIds is null || objectTypeIds.Contains((int)WaterAssetType.JUNCTION)) AddFrameOutputs(values, model.Junctions, (int)WaterAssetType.JUNCTION);
        if (objectTypeIds is null || objectTypeIds.Contains((int)WaterAssetType.TANK)) AddFrameOutputs(values, model.Tanks, (int)WaterAssetType.TANK);
        if (objectTypeIds is null || objectTypeIds.Contains((int)WaterAssetType.RESERVOIR)) AddFrameOutputs(values, model.Reservoirs, (int)WaterAssetType.RESERVOIR);
        if (objectTypeIds is null || objectTypeIds.Contains((int)WaterAssetType.PUMP)) AddFrameOutputs(values, model.Pumps, (int)WaterAssetType.PUMP);
        if (objectTypeIds is null || objectTypeIds.Contains((int)WaterAssetType.VALVE)) AddFrameOutputs(values, model.Valves, (int)WaterAssetType.VALVE);
        if (objectTypeIds is null || objectTypeIds.Contains((int)WaterAssetType.PIPE)) AddFrameOutputs(values, model.Pipes, (int)WaterAssetType.PIPE);
        return values;
    }

    /// <summary>
    /// Sewer counterpart covering the eleven SWMM collections, with the same null-means-all filter.
    /// </summary>
    private static IReadOnlyList<FrameOutput> BuildSewerFrameOutputs(SWMMModelInfo model, IReadOnlySet<int>? objectTypeIds = null)
    {
        var values = new List<FrameOutput>();
        if (objectTypeIds is null || objectTypeIds.Contains((int)SewerAssetType.JUNCTION)) AddFrameOutputs(values, model.Junctions, (int)SewerAssetType.JUNCTION);
        if (objectTypeIds is null || objectTypeIds.Contains((int)SewerAssetType.OUTFALL)) AddFrameOutputs(values, model.Outfalls, (int)SewerAssetType.OUTFALL);
        if (objectTypeIds is null || objectTypeIds.Contains((int)SewerAssetType.DIVIDER)) AddFrameOutputs(values, model.Dividers, (int)SewerAssetType.DIVIDER);
        if (objectTypeIds is null || objectTypeIds.Contains((int)SewerAssetType.STORAGE)) AddFrameOutputs(values, model.Storages, (int)SewerAssetType.STORAGE);
        if (objectTypeIds is null || objectTypeIds.Contains((int)SewerAssetType.PUMP)) AddFrameOutputs(values, model.Pumps, (int)SewerAssetType.PUMP);
        if (objectTypeIds is null || objectTypeIds.Contains((int)SewerAssetType.ORIFICE)) AddFrameOutputs(values, model.Orifices, (int)SewerAssetType.ORIFICE);
        if (objectTypeIds is null || objectTypeIds.Contains((int)SewerAssetType.WEIR)) AddFrameOutputs(values, model.Weirs, (int)SewerAssetType.WEIR);
        if (objectTypeIds is null || objectTypeIds.Contains((int)SewerAssetType.OUTLET)) AddFrameOutputs(values, model.Outlets, (int)SewerAssetType.OUTLET);
        if (objectTypeIds is null || objectTypeIds.Contains((int)SewerAssetType.CONDUIT)) AddFrameOutputs(values, model.Conduits, (int)SewerAssetType.CONDUIT);
        if (objectTypeIds is null || objectTypeIds.Contains((int)SewerAssetType.SUBCATCHMENT)) AddFrameOutputs(values, model.Subcatchments, (int)SewerAssetType.SUBCATCHMENT);
        if (objectTypeIds is null || objectTypeIds.Contains((int)SewerAssetType.RAINGAGE)) AddFrameOutputs(values, model.Raingages, (int)SewerAssetType.RAINGAGE);
        return values;
    }

    /// <summary>
    /// Null collections are skipped. Each item's Output rows, AssetId and NetworkIndex are read by
    /// reflection, with 0 meaning no index, and its typed output comes from
    /// AquaViewMapDisplayOutputFields.Read over those same rows.
    /// </summary>
    private static void AddFrameOutputs<T>(ICollection<FrameOutput> destination, IEnumerable<T> source, int objectTypeId)
    {
        if (source is null) return;
        foreach (var item in source.Cast<object>())
        {
            var output = ReadOutput(item);
            destination.Add(new(objectTypeId, ReadString(item, "AssetId"), ReadInt(item, "NetworkIndex"), output, AquaViewMapDisplayOutputFields.Read(item, output)));
        }
    }

    /// <summary>
    /// The default reference keeps the model's WKID and units, with datum status "model-wkid" when
    /// the WKID is positive and "unresolved" otherwise. Host normalization runs only when a
    /// normalizer is supplied and the WKID is not in the directly renderable set. Any unusable
    /// normalization result falls back to the default reference and the untouched coordinates, so
    /// the caller always gets a complete resolution.
    /// </summary>
    private static AquaViewMapDisplayCoordinateResolution ResolveCoordinateReference(
        int wkid,
        string lengthUnit,
        string elevationUnit,
        IReadOnlyList<AquaViewMapDisplayModelAsset> assets,
        AquaViewMapDisplayCoordinateNormalizer? coordinateNormalizer)
    {
        var modelReference = new AquaViewMapDisplayCoordinateReference(
            wkid,
            "hydraulic-model",
            lengthUnit,
            elevationUnit,
            wkid > 0 ? "model-wkid" : "unresolved",
            "model coordinates; no GIS layer or asset field mapping");
        if (coordinateNormalizer is null || CanRenderCoordinatesWithoutHostNormalization(wkid))
            return new(assets, modelReference);

        // All assets' points are flattened in asset order so the normalizer can project them in
        // one call. The slicing below relies on this order.
        var coordinates = assets.SelectMany(asset => asset.Coordinates).ToArray();
        if (coordinates.Length == 0)
            return new(assets, modelReference);
        var normalized = coordinateNormalizer(wkid, coordinates);
        // The result is rejected if it is null, has a non-positive render WKID, returns a
        // different number of points, or contains any non-finite coordinate. Partial projections
        // are never mixed with model coordinates.
        if (normalized is null || normalized.RenderWkid <= 0 ||
            normalized.Coordinates.Count != coordinates.Length ||
            normalized.Coordinates.Any(point => !double.IsFinite(point.X) || !double.IsFinite(point.Y)))
            return new(assets, modelReference);

        // Projected points are sliced back by each asset's original point count. For assets A with
        // 2 points and B with 3, A gets points 0–1 and B gets points 2–4.
        var coordinateIndex = 0;
        var normalizedAssets = assets.Select(asset =>
        {
            var count = asset.Coordinates.Count;
            var translated = normalized.Coordinates.Skip(coordinateIndex).Take(count).ToArray();
            coordinateIndex += count;
            return asset with { Coordinates = translated };
        }).ToArray();
        // Horizontal fields come from the normalization, while the vertical unit stays the model's
        // elevation unit, because only X and Y are projected.
        var reference = new AquaViewMapDisplayCoordinateReference(
            normalized.RenderWkid,
            normalized.Source,
            normalized.HorizontalUnit,
            elevationUnit,
            normalized.DatumStatus,
            normalized.TransformProvenance);
        return new(normalizedAssets, reference);
    }

    /// <summary>
    /// Model WKIDs in this fixed list or in one of the three ranges skip host normalization even on
    /// an ArcGIS host. For example, 32650 is inside a range and 32661 is not.
    /// </summary>
    private static bool CanRenderCoordinatesWithoutHostNormalization(int wkid)
        => wkid is 3857 or 4326 or 102100
            || (26901 <= wkid && wkid <= 26923)
            || (32601 <= wkid && wkid <= 32660)
            || (32701 <= wkid && wkid <= 32760);

    /// <summary>
    /// Adapts the projection service to the normalizer delegate. A null projection returns null,
    /// which makes ResolveCoordinateReference keep the model coordinates.
    /// </summary>
    private static AquaViewMapDisplayCoordinateNormalization? NormalizeArcGisCoordinates(
        int modelWkid, IReadOnlyList<AquaViewMapDisplayPoint2D> coordinates)
    {
        var projection = MapDisplayCoordinateProjectionService.TryProjectToWgs84(
            modelWkid,
            coordinates.Select(point => new MapDisplayCoordinatePoint(point.X, point.Y)).ToArray());
        return projection is null
            ? null
            : new(
                projection.RenderWkid,
                projection.Source,
                projection.HorizontalUnit,
                projection.DatumStatus,
                projection.TransformProvenance,
                projection.Coordinates.Select(point => new AquaViewMapDisplayPoint2D(
                    point.X,
                    point.Y)).ToArray());
    }

    /// <summary>
    /// The fingerprint changes when the scenario, artifact token, timestamps, asset ids or field
    /// units change, and also when output values change if the token is not accepted by
    /// IsTrustedArtifactToken.
    /// </summary>
    internal static string ComputeSourceFingerprint(
        string? scenarioName,
        string artifactToken,
        IReadOnlyList<AquaViewMapDisplayModelAsset> assets,
        IReadOnlyList<DateTimeOffset> timestamps)
        => $"sha256:{HashText(BuildSourceSeed(scenarioName, artifactToken, assets, timestamps))}";

    /// <summary>
    /// Hashes only what affects drawing: coordinate reference, units, per-asset topology, shapes,
    /// structures, coordinates, section profiles and dimensions. Output values never enter it, so a
    /// new run with the same network keeps its geometry version.
    /// </summary>
    internal static string ComputeGeometryVersion(
        IReadOnlyList<AquaViewMapDisplayModelAsset> assets,
        AquaViewMapDisplayCoordinateReference coordinateReference,
        string contractLengthUnit,
        string contractElevationUnit,
        string? sewerLinkOffsetsMode = null,
        bool includeSewerLinkOffsetsMode = false,
        string? sewerSourceUnitSystem = null)
        => $"geometry-v1:{HashText(BuildGeometrySeed(assets, coordinateReference, contractLengthUnit, contractElevationUnit, sewerLinkOffsetsMode, includeSewerLinkOffsetsMode, sewerSourceUnitSystem))}";

    /// <summary>
    /// Null collections count as zero. The total is used only to scale progress reports.
    /// </summary>
    private static int CountWaterAssets(WaterModelInfo model)
        => (model.Junctions?.Count ?? 0) + (model.Tanks?.Count ?? 0) + (model.Reservoirs?.Count ?? 0)
            + (model.Pumps?.Count ?? 0) + (model.Valves?.Count ?? 0) + (model.Pipes?.Count ?? 0);

    private static int CountSewerAssets(SWMMModelInfo model)
        => (model.Junctions?.Count ?? 0) + (model.Outfalls?.Count ?? 0) + (model.Dividers?.Count ?? 0)
            + (model.Storages?.Count ?? 0) + (model.Pumps?.Count ?? 0) + (model.Orifices?.Count ?? 0)
            + (model.Weirs?.Count ?? 0) + (model.Outlets?.Count ?? 0) + (model.Conduits?.Count ?? 0)
            + (model.Subcatchments?.Count ?? 0) + (model.Raingages?.Count ?? 0);

    /// <summary>
    /// Turns the per-type callbacks from AddAssets into one overall progress stream. It reports
    /// "Network" at 0 straight away. The returned callback ignores the counts it is given and reads
    /// the shared asset list's current Count instead, reporting at most about 100 times. With a
    /// total of 250 the interval is 3, so counts 0, 3, 6 … and 250 are reported, and a repeated
    /// count is never reported twice.
    /// </summary>
    private static Action<string, int, int>? AggregateAssetProgress(
        List<AquaViewMapDisplayModelAsset> assets, int total, Action<string, int, int>? progress)
    {
        if (progress is null) return null;
        var lastReported = -1;
        var interval = Math.Max(1, (total + 99) / 100);
        progress("Network", 0, total);
        return (assetType, _, _) =>
        {
            var count = assets.Count;
            if (count == lastReported) return;
            // The first asset and the last asset are always reported, whatever the interval.
            if (count != 0 && count != total && count - lastReported < interval) return;
            lastReported = count;
            progress(assetType, count, total);
        };
    }

    /// <summary>
    /// Nodes are added first (Junction, Tank and Reservoir, marked as topology nodes with point
    /// geometry), then links (Pump, Valve and Pipe). Every call shares one list and one progress
    /// wrapper, so the reported counts rise across all types. Each unit resolver captures its own
    /// object type id.
    /// </summary>
    private static IReadOnlyList<AquaViewMapDisplayModelAsset> BuildWaterAssets(
        WaterModelInfo model,
        AssetRegInfo registration,
        string lengthUnit,
        string diameterUnit,
        Action<string, int, int>? assetProgress = null,
        bool includeModelOutput = true)
    {
        var assets = new List<AquaViewMapDisplayModelAsset>();
        var progress = AggregateAssetProgress(assets, CountWaterAssets(model), assetProgress);
        AddAssets(assets, model.Junctions, (int)WaterAssetType.JUNCTION, "Junction", true,
            item => ResolveWaterUnit(model, registration, (int)WaterAssetType.JUNCTION, item),
            lengthUnit, diameterUnit, progress: progress, includeOutputValues: includeModelOutput);
        AddAssets(assets, model.Tanks, (int)WaterAssetType.TANK, "Tank", true,
            item => ResolveWaterUnit(model, registration, (int)WaterAssetType.TANK, item),
            lengthUnit, diameterUnit, progress: progress, includeOutputValues: includeModelOutput);
        AddAssets(assets, model.Reservoirs, (int)WaterAssetType.RESERVOIR, "Reservoir", true,
            item => ResolveWaterUnit(model, registration, (int)WaterAssetType.RESERVOIR, item),
            lengthUnit, diameterUnit, progress: progress, includeOutputValues: includeModelOutput);
        AddAssets(assets, model.Pumps, (int)WaterAssetType.PUMP, "Pump", false,
            item => ResolveWaterUnit(model, registration, (int)WaterAssetType.PUMP, item),
            lengthUnit, diameterUnit, progress: progress, rejectZeroOriginCoordinate: false, includeOutputValues: includeModelOutput);
        AddAssets(assets, model.Valves, (int)WaterAssetType.VALVE, "Valve", false,
            item => ResolveWaterUnit(model, registration, (int)WaterAssetType.VALVE, item),
            lengthUnit, diameterUnit, progress: progress, rejectZeroOriginCoordinate: false, includeOutputValues: includeModelOutput);
        AddAssets(assets, model.Pipes, (int)WaterAssetType.PIPE, "Pipe", false,
            item => ResolveWaterUnit(model, registration, (int)WaterAssetType.PIPE, item),
            lengthUnit, diameterUnit, progress: progress, rejectZeroOriginCoordinate: false, includeOutputValues: includeModelOutput);
        return assets;
    }

    /// <summary>
    /// Sewer nodes and links are added as for water. Conduit cross-section profiles are then
    /// attached, and subcatchments and rain gauges are added last. Rain gauges are forced to point
    /// geometry and reject coordinates at the origin, while subcatchments become polygons when
    /// IsArea is true and polylines otherwise. Sewer passes lengthUnit for diameters too.
    /// </summary>
    private static IReadOnlyList<AquaViewMapDisplayModelAsset> BuildSewerAssets(
        SWMMModelInfo model,
        AssetRegInfo registration,
        string lengthUnit,
        Action<string, int, int>? assetProgress = null,
        bool includeModelOutput = true)
    {
        var assets = new List<AquaViewMapDisplayModelAsset>();
        var progress = AggregateAssetProgress(assets, CountSewerAssets(model), assetProgress);
        AddAssets(assets, model.Junctions, (int)SewerAssetType.JUNCTION, "Junction", true,
            item => ResolveSewerUnit(model, registration, (int)SewerAssetType.JUNCTION, item),
            lengthUnit, lengthUnit, progress: progress, includeOutputValues: includeModelOutput);
        AddAssets(assets, model.Outfalls, (int)SewerAssetType.OUTFALL, "Outfall", true,
            item => ResolveSewerUnit(model, registration, (int)SewerAssetType.OUTFALL, item),
            lengthUnit, lengthUnit, progress: progress, includeOutputValues: includeModelOutput);
        AddAssets(assets, model.Dividers, (int)SewerAssetType.DIVIDER, "Divider", true,
            item => ResolveSewerUnit(model, registration, (int)SewerAssetType.DIVIDER, item),
            lengthUnit, lengthUnit, progress: progress, includeOutputValues: includeModelOutput);
        AddAssets(assets, model.Storages, (int)SewerAssetType.STORAGE, "Storage", true,
            item => ResolveSewerUnit(model, registration, (int)SewerAssetType.STORAGE, item),
            lengthUnit, lengthUnit, progress: progress, includeOutputValues: includeModelOutput);
        AddAssets(assets, model.Pumps, (int)SewerAssetType.PUMP, "Pump", false,
            item => ResolveSewerUnit(model, registration, (int)SewerAssetType.PUMP, item),
            lengthUnit, lengthUnit, progress: progress, rejectZeroOriginCoordinate: false, includeOutputValues: includeModelOutput);
        AddAssets(assets, model.Orifices, (int)SewerAssetType.ORIFICE, "Orifice", false,
            item => ResolveSewerUnit(model, registration, (int)SewerAssetType.ORIFICE, item),
            lengthUnit, lengthUnit, progress: progress, rejectZeroOriginCoordinate: false, includeOutputValues: includeModelOutput);
        AddAssets(assets, model.Weirs, (int)SewerAssetType.WEIR, "Weir", false,
            item => ResolveSewerUnit(model, registration, (int)SewerAssetType.WEIR, item),
            lengthUnit, lengthUnit, progress: progress, rejectZeroOriginCoordinate: false, includeOutputValues: includeModelOutput);
        AddAssets(assets, model.Outlets, (int)SewerAssetType.OUTLET, "Outlet", false,
            item => ResolveSewerUnit(model, registration, (int)SewerAssetType.OUTLET, item),
            lengthUnit, lengthUnit, progress: progress, rejectZeroOriginCoordinate: false, includeOutputValues: includeModelOutput);
        AddAssets(assets, model.Conduits, (int)SewerAssetType.CONDUIT, "Conduit", false,
            item => ResolveSewerUnit(model, registration, (int)SewerAssetType.CONDUIT, item),
            lengthUnit, lengthUnit, progress: progress, rejectZeroOriginCoordinate: false, includeOutputValues: includeModelOutput);

        // Profiles are built for every conduit with a cross-section, keyed by AssetId with ordinal
        // comparison. Two conduits with the same id make ToDictionary throw, which aborts the
        // build.
        var sections = (model.Conduits ?? [])
            .Where(conduit => conduit.XSection is not null)
            .ToDictionary(conduit => conduit.AssetId, conduit => ReadSewerSectionProfile(model, conduit, lengthUnit), StringComparer.Ordinal);
        // The scan runs before subcatchments and rain gauges are added, so it only has to look at
        // the nodes and links added so far. Conduits whose profile is null keep no profile.
        for (var index = 0; index < assets.Count; index++)
        {
            if (assets[index].ObjectTypeId == (int)SewerAssetType.CONDUIT
                && sections.TryGetValue(assets[index].AssetId, out var profile)
                && profile is not null)
            {
                assets[index] = assets[index] with { CrossSectionProfile = profile };
            }
        }
        AddAssets(assets, model.Subcatchments, (int)SewerAssetType.SUBCATCHMENT, "Subcatchment", false,
            item => ResolveSewerUnit(model, registration, (int)SewerAssetType.SUBCATCHMENT, item),
            lengthUnit, lengthUnit, progress: progress, includeOutputValues: includeModelOutput);
        // Rain gauges are neither topology nodes nor links, so the explicit "point" overrides the
        // polyline default that AddAssets would otherwise choose.
        AddAssets(assets, model.Raingages, (int)SewerAssetType.RAINGAGE, "Raingage", false,
            item => ResolveSewerUnit(model, registration, (int)SewerAssetType.RAINGAGE, item),
            lengthUnit, lengthUnit, geometryKind: "point", rejectZeroOriginCoordinate: true, progress: progress, includeOutputValues: includeModelOutput);
        return assets;
    }

    /// <summary>
    /// Returns a display profile (X across the section, Y above its lowest point) for IRREGULAR and
    /// STREET shapes only. Every other shape, and any input that fails a check, returns null, and
    /// the conduit is then drawn without a profile.
    /// </summary>
    private static IReadOnlyList<AquaViewMapDisplayPoint2D>? ReadSewerSectionProfile(
        SWMMModelInfo model, Conduit conduit, string lengthUnit)
    {
        var section = conduit.XSection!;
        if (section.Shape.ToString() == "IRREGULAR")
        {
            // The transect is looked up by Tsect. A missing transect, or fewer than three station
            // pairs, gives no profile.
            var transect = model.Transects?.FirstOrDefault(item => item.AssetId == section.Tsect);
            var values = transect?.Values;
            if (values is null || values.Length < 3) return null;
            // Pairs that are too short or not finite are dropped and the rest are sorted by X, so
            // the Interpolate calls below see stations in ascending order.
            var station = values.Where(pair => pair is { Length: >= 2 } && float.IsFinite(pair[0]) && float.IsFinite(pair[1]))
                .Select(pair => (X: (double)pair[0], Z: (double)pair[1]))
                .OrderBy(pair => pair.X)
                .ToArray();
            // After filtering, at least three stations must remain and they must span a positive
            // width.
            if (station.Length < 3 || station[^1].X <= station[0].X) return null;
            double left = transect!.Xleft;
            double right = transect.Xright;
            // Xleft and Xright must be finite, ordered, and inside the station range, so
            // interpolating at them never extrapolates.
            if (!double.IsFinite(left) || !double.IsFinite(right) || left >= right || left < station[0].X || right > station[^1].X)
                return null;
            // The channel is the interpolated left point, the stations strictly between the two
            // ends, and the interpolated right point. With stations (0,5), (10,1), (20,5) and ends
            // 5 and 15, it becomes (5,3), (10,1), (15,3).
            var channel = new (double X, double Z)[] { (left, Interpolate(station, left)) }
                .Concat(station.Where(pair => pair.X > left && pair.X < right))
                .Append((X: right, Z: Interpolate(station, right)))
                .ToArray();
            // Each point is compared with its predecessor, and any decrease in X rejects the
            // profile.
            if (channel.Length < 3 || channel.Skip(1).Where((point, index) => point.X < channel[index].X).Any()) return null;
            // A Wfactor that is not positive and finite is replaced by 1, so the width is left
            // unscaled.
            var widthFactor = transect.Wfactor is > 0 and var configuredWidth && double.IsFinite(configuredWidth)
                ? configuredWidth
                : 1d;
            // X is centred on the middle of the two ends and Z is measured from the lowest point.
            // The channel above becomes (-5,2), (0,0), (5,2).
            var middle = (left + right) / 2d;
            var bottom = channel.Min(pair => pair.Z);
            return CompactSectionProfile(channel.Select(pair => new AquaViewMapDisplayPoint2D(
                (pair.X - middle) * widthFactor,
                pair.Z - bottom)));
        }
        if (section.Shape.ToString() != "STREET") return null;
        var street = model.Streets?.FirstOrDefault(item => item.AssetId == section.Street);
        // Requires a positive finite Tcrown, a non-negative finite Hcurb and a finite Sx. Sx,
        // Sback and the gutter slope are divided by 100 below.
        if (street is null || street.Tcrown <= 0 || street.Hcurb < 0 ||
            !double.IsFinite(street.Tcrown) || !double.IsFinite(street.Hcurb) || !double.IsFinite(street.Sx))
            return null;
        var crown = street.Tcrown;
        var depth = crown * street.Sx / 100d;
        // Negative values of street.a are clamped to zero, and the result is divided by 12 for
        // "ft" models and by 1000 otherwise.
        var roadBase = Math.Max(0, street.a) / (lengthUnit == "ft" ? 12d : 1000d);
        var gutter = Math.Clamp(street.W, 0d, crown);
        var curb = street.Hcurb;
        // The half-section runs from the crown (X = 0) to the curb face. With Tcrown 20, Sx 2, W
        // 2, Hcurb 0.5 and a 0, the points are (0,0.4), (18,0.04), (20,0), (20,0.5). W is clamped
        // to the range 0 to Tcrown first.
        var profile = new List<AquaViewMapDisplayPoint2D>
        {
            new(0, depth + roadBase),
            new(crown - gutter, roadBase + gutter * street.Sx / 100d),
            new(crown, 0),
            new(crown, curb)
        };
        // The backing point is added only when Tback is positive and both Tback and Sback are
        // finite.
        if (street.Tback > 0 && double.IsFinite(street.Tback) && double.IsFinite(street.Sback))
            profile.Add(new(crown + street.Tback, curb + street.Tback * street.Sback / 100d));
        // A one-sided street is shifted by half its full width so it is centred. In the example
        // above X moves by −10, giving (-10,0.4), (8,0.04), (10,0), (10,0.5).
        if (street.Sides.ToString() == "OneSided")
            return CompactSectionProfile(profile.Select(point => new AquaViewMapDisplayPoint2D(point.X - ((crown + Math.Max(0, street.Tback)) / 2d), point.Y)));
        // A two-sided street mirrors every point except the crown onto negative X ahead of the
        // original half. The example becomes (-20,0.5), (-20,0), (-18,0.04), (0,0.4), (18,0.04),
        // (20,0), (20,0.5).
        return CompactSectionProfile(profile.Skip(1).Reverse()
            .Select(point => new AquaViewMapDisplayPoint2D(-point.X, point.Y))
            .Concat(profile));
    }

    /// <summary>
    /// Removes only points equal to the one just before them; equal points that are not adjacent
    /// stay. A street with W 0 and a 0 yields (crown,0) twice in a row, and one of them is dropped.
    /// </summary>
    private static IReadOnlyList<AquaViewMapDisplayPoint2D> CompactSectionProfile(
        IEnumerable<AquaViewMapDisplayPoint2D> points)
    {
        var profile = new List<AquaViewMapDisplayPoint2D>();
        foreach (var point in points)
        {
            if (profile.Count == 0 || profile[^1] != point) profile.Add(point);
        }
        return profile;
    }

    /// <summary>
    /// Converts each model object into a display asset by reflection and appends it to destination.
    /// An item with a blank AssetId throws, which ends the whole snapshot build. Output values are
    /// read only when includeOutputValues is true. Otherwise output is empty and field units come
    /// from the declared output keys alone. Progress reports go out at each multiple of total/100
    /// (at least 1) and at the end.
    /// </summary>
    private static void AddAssets<T>(
        ICollection<AquaViewMapDisplayModelAsset> destination,
        IEnumerable<T> source,
        int objectTypeId,
        string objectTypeName,
        bool isTopologyNode,
        Func<string, AquaViewMapDisplayUnit> unitResolver,
        string lengthUnit,
        string diameterUnit,
        string? geometryKind = null,
        bool rejectZeroOriginCoordinate = false,
        Action<string, int, int>? progress = null,
        bool includeOutputValues = true)
    {
        if (source is null) return;
        // The total is counted only when someone is listening. A source that is not an ICollection
        // is enumerated an extra time to count it.
        var total = progress is null ? 0
            : source is ICollection<T> materialized ? materialized.Count : source.Count();
        var processed = 0;
        var reportInterval = Math.Max(1, total / 100);
        progress?.Invoke(objectTypeName, 0, total);
        var outputFieldsByType = new Dictionary<Type, IReadOnlyList<AquaViewMapDisplayOutputField>>();
        foreach (var item in source.Cast<object>())
        {
            var assetId = ReadString(item, "AssetId");
            if (string.IsNullOrWhiteSpace(assetId))
            {
                throw new InvalidOperationException($"Map Display {objectTypeName} contains an empty model asset ID.");
            }
            var output = includeOutputValues ? ReadOutput(item) : [];
            // Field names are deduplicated and sorted, and each is resolved once per asset through
            // unitResolver, so the per-asset unit map always has ordinal-sorted keys.
            var fieldUnits = (includeOutputValues ? output.SelectMany(values => values.Keys) : ReadOutputFieldNames(item))
                .Distinct(StringComparer.Ordinal)
                .OrderBy(value => value, StringComparer.Ordinal)
                .ToDictionary(value => value, unitResolver, StringComparer.Ordinal);
            var coordinates = ReadCoordinates(item, rejectZeroOriginCoordinate, out var hasInvalidCoordinates);
            var diagnostics = new List<AquaViewMapDisplayDiagnostic>();
            var fromAssetId = ReadNullableString(item, "FromNodeId");
            var toAssetId = ReadNullableString(item, "ToNodeId");
            // Nodes without coordinates are flagged. Links are flagged only when they also lack
            // both endpoint ids, because a link with an endpoint id can still be placed from its
            // nodes.
            if (coordinates.Count == 0 && (isTopologyNode || fromAssetId is null && toAssetId is null))
            {
                diagnostics.Add(new("unresolved-coordinate", "The hydraulic model object does not expose usable coordinates."));
            }
            var isArea = ReadBool(item, "IsArea", false);
            // Output field descriptions are cached per runtime type for the duration of this call,
            // so Describe runs once for each distinct type rather than once per item.
            if (!outputFieldsByType.TryGetValue(item.GetType(), out var outputFields))
                outputFieldsByType[item.GetType()] = outputFields = AquaViewMapDisplayOutputFields.Describe(item, unitResolver);
            var crossSectionShape = ReadCrossSectionShape(item);
            // Active defaults to true when the property is missing. Geometry is the explicit kind
            // when one is given, otherwise point for nodes, polygon for area items and polyline
            // for the rest. Shape and coordinates are marked "model-derived" only when a value was
            // actually read.
            destination.Add(new AquaViewMapDisplayModelAsset(
                assetId,
                objectTypeId,
                objectTypeName,
                isTopologyNode,
                ReadBool(item, "Active", true),
                fromAssetId,
                toAssetId,
                geometryKind ?? (isTopologyNode ? "point" : isArea ? "polygon" : "polyline"),
                coordinates,
                ReadDimensions(item, lengthUnit, diameterUnit),
                crossSectionShape,
                crossSectionShape is null ? "unresolved" : "model-derived",
                coordinates.Count > 0 ? "model-derived" : "unresolved",
                diagnostics,
                output,
                fieldUnits,
                ReadInt(item, "NetworkIndex"),
                null,
                hasInvalidCoordinates,
                null,
                outputFields,
                includeOutputValues ? AquaViewMapDisplayOutputFields.Read(item, output) : null,
                ReadStructure(item)));
            processed++;
            if (progress is not null && (processed == total || processed % reportInterval == 0))
                progress(objectTypeName, processed, total);
        }
    }

    /// <summary>
    /// Only weirs, orifices, outlets and storage units get a structure record, with a kind equal to
    /// the lowercased runtime type name, such as "weir". The local Read returns null for a missing
    /// or non-finite property. Type falls back to RatingCurveType when Type is blank.
    /// </summary>
    private static AquaViewMapDisplayStructure3D? ReadStructure(object item)
    {
        if (item is not Weir and not Orifice and not Outlet and not Storage) return null;
        var kind = item.GetType().Name.ToLowerInvariant();
        double? Read(string name) => TryReadFiniteDouble(item, name, out var value) ? value : null;
        // Storage units name their shared dimensions differently from the other structures.
        var width = item is Storage ? Read("W") : Read("Width");
        var length = item is Storage ? Read("L") : Read("Length");
        var sideSlope = item is Storage ? Read("Z") : Read("SideSlope");
        var structureType = ReadNullableString(item, "Type") ?? ReadNullableString(item, "RatingCurveType");
        return new(kind, structureType, ReadCrossSectionShape(item),
            item is Storage ? Read("DepthMax") : Read("Height"), width, length, sideSlope, null, Read("Offset"));
    }

    /// <summary>
    /// Keeps only the elements of Output that are IDictionary&lt;string, float&gt;; any other
    /// element is silently dropped. Each row is copied into a new ordinal dictionary, so the
    /// snapshot does not hold the model's own row objects.
    /// </summary>
    private static IReadOnlyList<IReadOnlyDictionary<string, float>> ReadOutput(object item)
    {
        var value = item.GetType().GetProperty("Output")?.GetValue(item);
        return value is not System.Collections.IEnumerable enumerable
            ? []
            : [.. enumerable.Cast<object>()
                .OfType<IDictionary<string, float>>()
                .Select(values => new Dictionary<string, float>(values, StringComparer.Ordinal))];
    }

    /// <summary>
    /// Same source as ReadOutput, but returns only the keys. It is used when values are excluded
    /// and only field names are needed for units.
    /// </summary>
    private static IEnumerable<string> ReadOutputFieldNames(object item)
    {
        var value = item.GetType().GetProperty("Output")?.GetValue(item);
        return value is not System.Collections.IEnumerable enumerable
            ? []
            : enumerable.Cast<object>()
                .OfType<IDictionary<string, float>>()
                .SelectMany(values => values.Keys);
    }

    private static IReadOnlyList<AquaViewMapDisplayPoint2D> ReadCoordinates(
        object item, bool rejectZeroOriginCoordinate, out bool hasInvalidSuppliedCoordinates)
        => AquaViewModelGeometry.ReadCoordinates(item, rejectZeroOriginCoordinate, out hasInvalidSuppliedCoordinates);

    /// <summary>
    /// Adds a dimension entry for each listed property that the item actually has. Unreadable or
    /// non-finite values are kept with a null value and "unresolved" provenance. Diameter uses
    /// diameterUnit, and G1 to G4 and Barrels are read from XSection when it exists, with Barrels
    /// in "count".
    /// </summary>
    private static IReadOnlyList<AquaViewMapDisplayDimension> ReadDimensions(
        object item, string lengthUnit, string diameterUnit)
    {
        var dimensions = new List<AquaViewMapDisplayDimension>();
        AddDimension(dimensions, item, "Elevation", lengthUnit);
        AddDimension(dimensions, item, "RimElv", lengthUnit);
        AddDimension(dimensions, item, "DepthMax", lengthUnit);
        AddDimension(dimensions, item, "Diameter", diameterUnit);
        AddDimension(dimensions, item, "Length", lengthUnit);
        AddDimension(dimensions, item, "InletOffset", lengthUnit);
        AddDimension(dimensions, item, "OutletOffset", lengthUnit);
        var crossSection = item.GetType().GetProperty("XSection")?.GetValue(item);
        if (crossSection is not null)
        {
            foreach (var propertyName in new[] { "G1", "G2", "G3", "G4", "Barrels" })
            {
                AddDimension(dimensions, crossSection, propertyName, propertyName == "Barrels" ? "count" : lengthUnit);
            }
        }
        return dimensions;
    }

    private static string? ReadCrossSectionShape(object item)
    {
        // Looks for the shape in this order: ShapeType on the item, Shape on its XSection, then
        // Shape on the item. A blank result is returned as null so it reads as "unresolved".
        var shape = item.GetType().GetProperty("ShapeType")?.GetValue(item)
            ?? item.GetType().GetProperty("XSection")?.GetValue(item)?.GetType().GetProperty("Shape")?.GetValue(item.GetType().GetProperty("XSection")?.GetValue(item))
            ?? item.GetType().GetProperty("Shape")?.GetValue(item);
        var text = Convert.ToString(shape, CultureInfo.InvariantCulture);
        return string.IsNullOrWhiteSpace(text) ? null : text;
    }

    private static void AddDimension(
        ICollection<AquaViewMapDisplayDimension> dimensions, object source, string propertyName, string unit)
    {
        var property = source.GetType().GetProperty(propertyName, BindingFlags.Public | BindingFlags.Instance);
        if (property is null) return;
        // The property is read a second time through TryReadFiniteDouble, so a property that
        // exists but holds null still yields an "unresolved" entry.
        var value = TryReadFiniteDouble(source, propertyName, out var number) ? number : (double?)null;
        dimensions.Add(new(propertyName, value, unit, value.HasValue ? "model-derived" : "unresolved"));
    }

    /// <summary>
    /// Timestamps are seconds after the Unix epoch, because water report times carry no date.
    /// Labels show elapsed time without wrapping at 24 hours. With start 0 and step 900, index 5 is
    /// 4500 s, labelled "01:15:00", and 90000 s is labelled "25:00:00". A negative start is clamped
    /// to 0, and a non-positive step becomes 3600.
    /// </summary>
    private static (IReadOnlyList<DateTimeOffset> Timestamps, IReadOnlyList<string> Labels) BuildWaterTimesteps(
        WaterModelInfo model, IReadOnlyList<AquaViewMapDisplayModelAsset> assets)
    {
        var count = MaxOutputCount(assets);
        var start = Math.Max(0, model.OptionTime?.GetReportStartTime() ?? 0);
        var step = model.OptionTime?.GetReportTimeStep() ?? 0;
        if (step <= 0) step = 3600;
        var timestamps = Enumerable.Range(0, count)
            .Select(index => DateTimeOffset.UnixEpoch.AddSeconds(start + (long)index * step))
            .ToArray();
        var labels = Enumerable.Range(0, count).Select(index =>
        {
            var elapsed = start + (long)index * step;
            return string.Format(CultureInfo.InvariantCulture, "{0:00}:{1:00}:{2:00}",
                elapsed / 3600, (elapsed / 60) % 60, elapsed % 60);
        }).ToArray();
        return (timestamps, labels);
    }

    /// <summary>
    /// Timestamps start at ReportStartDay's date (or the Unix epoch date when missing) plus
    /// ReportStartTime, and advance by ReportStep, which defaults to "00:15:00" and is replaced by
    /// 900 s when not positive. The clock time is kept as is and given a zero offset. For example,
    /// a 2-hour report start with a 900 s step gives index 3 at 02:45:00 on the start date.
    /// </summary>
    private static (IReadOnlyList<DateTimeOffset> Timestamps, IReadOnlyList<string> Labels) BuildSewerTimesteps(
        SWMMModelInfo model, IReadOnlyList<AquaViewMapDisplayModelAsset> assets)
    {
        var count = MaxOutputCount(assets);
        var dates = model.OptionSimulation?.OptionDates;
        var timeSteps = model.OptionSimulation?.OptionTimeSteps;
        var startSeconds = ModelUtl.GetSeconds(dates?.ReportStartTime ?? "00:00:00");
        var stepSeconds = ModelUtl.GetSeconds(timeSteps?.ReportStep ?? "00:15:00");
        if (stepSeconds <= 0) stepSeconds = 900;
        var start = new DateTimeOffset(
            DateTime.SpecifyKind((dates?.ReportStartDay ?? DateTime.UnixEpoch).Date.AddSeconds(Math.Max(0, startSeconds)), DateTimeKind.Unspecified),
            TimeSpan.Zero);
        var timestamps = Enumerable.Range(0, count)
            .Select(index => start.AddSeconds((long)index * stepSeconds))
            .ToArray();
        var labels = timestamps
            .Select(value => value.ToString("yyyy-MM-dd HH:mm:ss 'UTC'", CultureInfo.InvariantCulture))
            .ToArray();
        return (timestamps, labels);
    }

    /// <summary>
    /// The count comes from the longest output list, so assets built without output values give
    /// zero timesteps. This is why TryCreate relies on a timeline in that case.
    /// </summary>
    private static int MaxOutputCount(IReadOnlyList<AquaViewMapDisplayModelAsset> assets)
        => assets.Count == 0 ? 0 : assets.Max(asset => asset.Output.Count);

    /// <summary>
    /// The unit label comes from WaterModelInfo.GetUnitLabel, and the system follows the same LPS
    /// threshold as CreateFromWaterModel. Any exception gives an "unknown" unit instead of failing
    /// the asset.
    /// </summary>
    private static AquaViewMapDisplayUnit ResolveWaterUnit(WaterModelInfo model, AssetRegInfo registration, int objectTypeId, string fieldId)
    {
        try
        {
            var flowUnit = model.OptionHydraulic?.FlowUnit ?? FlowUnit.GPM;
            var pressureUnit = model.OptionHydraulic?.PressureUnit ?? PressureUnit.PSI;
            var symbol = WaterModelInfo.GetUnitLabel(
                flowUnit, pressureUnit, fieldId, model.OptionQuality, registration.WaterUnitInfos, objectTypeId) ?? string.Empty;
            return Unit(fieldId, symbol, (int)flowUnit < (int)FlowUnit.LPS ? "US" : "SI");
        }
        catch { return UnknownUnit(fieldId); }
    }

    /// <summary>
    /// Missing options default to CFS here. The last argument passed to GetUnitLabel is true only
    /// for object type ids 0 to 3. Any exception gives an "unknown" unit.
    /// </summary>
    private static AquaViewMapDisplayUnit ResolveSewerUnit(SWMMModelInfo model, AssetRegInfo registration, int objectTypeId, string fieldId)
    {
        try
        {
            var flowUnit = model.OptionSimulation?.OptionGeneral?.FlowUnit ?? SWMMFlowUnit.CFS;
            var symbol = SWMMModelInfo.GetUnitLabel(
                flowUnit, fieldId, model.Pollutants, string.Empty, registration.SWMMUnitInfos, objectTypeId is >= 0 and <= 3) ?? string.Empty;
            return Unit(fieldId, symbol, (int)flowUnit < (int)SWMMFlowUnit.CMS ? "US" : "SI");
        }
        catch { return UnknownUnit(fieldId); }
    }

    /// <summary>
    /// The scale is 1 and the offset 0, so values are labelled but never converted. The symbol is
    /// trimmed so stray spaces do not change the fingerprint.
    /// </summary>
    private static AquaViewMapDisplayUnit Unit(string fieldId, string symbol, string system)
        => new(fieldId, symbol.Trim(), system, 1d, 0d);

    private static AquaViewMapDisplayUnit UnknownUnit(string fieldId)
        => new(fieldId, string.Empty, "unknown", 1d, 0d);

    /// <summary>
    /// Assets are sorted by type and then id with ordinal comparison, so reordering the model's
    /// collections does not change the fingerprint. Timestamps are hashed as UTC ticks. Output
    /// values are added only when IsTrustedArtifactToken rejects the token. With an accepted token
    /// only names, ids, units and timestamps are hashed, so the token has to change whenever the
    /// results change.
    /// </summary>
    private static string BuildSourceSeed(
        string? scenarioName,
        string artifactToken,
        IReadOnlyList<AquaViewMapDisplayModelAsset> assets,
        IReadOnlyList<DateTimeOffset> timestamps)
    {
        var seed = new System.Text.StringBuilder();
        AppendToken(seed, "source-v1");
        AppendToken(seed, scenarioName);
        AppendToken(seed, artifactToken);
        var trustedArtifact = MapDisplayRunResultService.IsTrustedArtifactToken(artifactToken);
        foreach (var timestamp in timestamps)
        {
            AppendToken(seed, timestamp.UtcDateTime.Ticks.ToString(CultureInfo.InvariantCulture));
        }
        foreach (var asset in assets.OrderBy(item => item.ObjectTypeId).ThenBy(item => item.AssetId, StringComparer.Ordinal))
        {
            AppendToken(seed, "asset");
            AppendToken(seed, asset.ObjectTypeId.ToString(CultureInfo.InvariantCulture));
            AppendToken(seed, asset.AssetId);
            foreach (var unit in asset.FieldUnits.OrderBy(item => item.Key, StringComparer.Ordinal))
            {
                AppendToken(seed, unit.Key);
                AppendToken(seed, unit.Value.Quantity);
                AppendToken(seed, unit.Value.Symbol);
                AppendToken(seed, unit.Value.System);
                AppendToken(seed, unit.Value.ScaleToContract.ToString("R", CultureInfo.InvariantCulture));
                AppendToken(seed, unit.Value.OffsetToContract.ToString("R", CultureInfo.InvariantCulture));
            }
            if (!trustedArtifact)
            {
                AppendToken(seed, asset.Output.Count.ToString(CultureInfo.InvariantCulture));
                foreach (var values in asset.Output)
                {
                    AppendToken(seed, "timestep");
                    AppendValueDigest(seed, values);
                }
            }
        }
        return seed.ToString();
    }

    /// <summary>
    /// Keys are sorted ordinally and values written with "R", so identical rows always produce
    /// identical text whatever the dictionary's order.
    /// </summary>
    private static void AppendValueDigest(
        System.Text.StringBuilder builder,
        IReadOnlyDictionary<string, float> values)
    {
        foreach (var value in values.OrderBy(item => item.Key, StringComparer.Ordinal))
        {
            AppendToken(builder, value.Key);
            AppendToken(builder, value.Value.ToString("R", CultureInfo.InvariantCulture));
        }
    }

    /// <summary>
    /// Starts with the coordinate reference and the contract units, adds the two sewer-only tokens
    /// when requested, then writes each asset in type and id order. Coordinates and profile points
    /// are hashed in their stored order, so reversing a polyline changes the version. Dimensions
    /// are sorted by name first.
    /// </summary>
    private static string BuildGeometrySeed(
        IReadOnlyList<AquaViewMapDisplayModelAsset> assets,
        AquaViewMapDisplayCoordinateReference coordinateReference,
        string contractLengthUnit,
        string contractElevationUnit,
        string? sewerLinkOffsetsMode,
        bool includeSewerLinkOffsetsMode,
        string? sewerSourceUnitSystem)
    {
        var seed = new System.Text.StringBuilder();
        AppendToken(seed, "geometry-v1");
        AppendToken(seed, coordinateReference.Wkid.ToString(CultureInfo.InvariantCulture));
        AppendToken(seed, coordinateReference.Source);
        AppendToken(seed, coordinateReference.HorizontalUnit);
        AppendToken(seed, coordinateReference.VerticalUnit);
        AppendToken(seed, coordinateReference.DatumStatus);
        AppendToken(seed, coordinateReference.TransformProvenance);
        AppendToken(seed, contractLengthUnit);
        AppendToken(seed, contractElevationUnit);
        if (includeSewerLinkOffsetsMode)
        {
            AppendToken(seed, sewerLinkOffsetsMode ?? string.Empty);
            AppendToken(seed, sewerSourceUnitSystem ?? string.Empty);
        }
        foreach (var asset in assets.OrderBy(item => item.ObjectTypeId).ThenBy(item => item.AssetId, StringComparer.Ordinal))
        {
            AppendToken(seed, "asset");
            AppendToken(seed, asset.ObjectTypeId.ToString(CultureInfo.InvariantCulture));
            AppendToken(seed, asset.AssetId);
            AppendToken(seed, asset.Active ? "1" : "0");
            AppendToken(seed, asset.IsTopologyNode ? "topology-node" : "non-topology-node");
            AppendToken(seed, asset.GeometryKind);
            AppendToken(seed, asset.FromAssetId ?? string.Empty);
            AppendToken(seed, asset.ToAssetId ?? string.Empty);
            AppendToken(seed, asset.CrossSectionShape ?? string.Empty);
            AppendToken(seed, asset.CrossSectionProvenance);
            if (asset.Structure is { } inspectionStructure)
            {
                AppendToken(seed, "structure-v1");
                AppendToken(seed, inspectionStructure.Kind);
                AppendToken(seed, inspectionStructure.Type ?? string.Empty);
                AppendToken(seed, inspectionStructure.Shape ?? string.Empty);
                foreach (var value in new[] { inspectionStructure.Height, inspectionStructure.Width, inspectionStructure.Length, inspectionStructure.SideSlope, inspectionStructure.InletOffset })
                {
                    AppendToken(seed, value?.ToString("R", CultureInfo.InvariantCulture) ?? "null");
                }
            }
            // The invalid-coordinate flag enters the hash only for sewer snapshots.
            if (includeSewerLinkOffsetsMode)
            {
                AppendToken(seed, asset.HasInvalidSuppliedCoordinates ? "invalid-supplied-coordinate" : string.Empty);
            }
            foreach (var coordinate in asset.Coordinates)
            {
                AppendToken(seed, coordinate.X.ToString("R", CultureInfo.InvariantCulture));
                AppendToken(seed, coordinate.Y.ToString("R", CultureInfo.InvariantCulture));
            }
            foreach (var profile in asset.CrossSectionProfile ?? [])
            {
                AppendToken(seed, profile.X.ToString("R", CultureInfo.InvariantCulture));
                AppendToken(seed, profile.Y.ToString("R", CultureInfo.InvariantCulture));
            }
            foreach (var dimension in asset.Dimensions.OrderBy(item => item.Name, StringComparer.Ordinal))
            {
                AppendToken(seed, dimension.Name);
                AppendToken(seed, dimension.Value?.ToString("R", CultureInfo.InvariantCulture) ?? "null");
                AppendToken(seed, dimension.Unit);
                AppendToken(seed, dimension.Provenance);
            }
        }
        return seed.ToString();
    }

    /// <summary>
    /// Writes each token as "&lt;length&gt;:&lt;value&gt;", so neighbouring tokens cannot blur
    /// together. "ab" followed by "c" gives "2:ab1:c", while "a" followed by "bc" gives "1:a2:bc".
    /// </summary>
    private static void AppendToken(System.Text.StringBuilder builder, string value)
        => builder.Append(value.Length.ToString(CultureInfo.InvariantCulture)).Append(':').Append(value);

    /// <summary>
    /// The token is the run file's byte length and last-write UTC ticks joined by a colon, so
    /// rewriting the file changes it. A missing path, a missing file or any exception gives
    /// "in-memory".
    /// </summary>
    private static string ResolveArtifactToken(AssetService assetService, string scenarioName)
    {
        try
        {
            var path = assetService.GetModelRunPath(scenarioName, false);
            if (!string.IsNullOrWhiteSpace(path) && File.Exists(path))
            {
                var info = new FileInfo(path);
                return $"{info.Length.ToString(CultureInfo.InvariantCulture)}:{info.LastWriteTimeUtc.Ticks.ToString(CultureInfo.InvariantCulture)}";
            }
        }
        catch { }
        return "in-memory";
    }

    /// <summary>
    /// Returns 64 lowercase hex characters, which callers slice to 24 for project and run ids.
    /// </summary>
    private static string HashText(string value)
#pragma warning disable CA5350, CA1850 // Stable cache identity, not a security credential.
        => Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(System.Text.Encoding.UTF8.GetBytes(value))).ToLowerInvariant();
#pragma warning restore CA5350, CA1850

    /// <summary>
    /// GetFullPath can throw for a malformed path, so the fallback keeps only the trim and
    /// uppercase steps and still yields a usable token.
    /// </summary>
    private static string NormalizeProjectToken(string projectFolder)
    {
        try { return Path.TrimEndingDirectorySeparator(Path.GetFullPath(projectFolder.Trim())).ToUpperInvariant(); }
        catch { return projectFolder.Trim().ToUpperInvariant(); }
    }

    /// <summary>
    /// False for a missing property, a null value, a failed conversion or a non-finite result.
    /// After a non-finite conversion, value holds that NaN or infinity, so callers must look only
    /// at the return value.
    /// </summary>
    private static bool TryReadFiniteDouble(object source, string propertyName, out double value)
    {
        value = 0;
        var raw = source.GetType().GetProperty(propertyName)?.GetValue(source);
        if (raw is null) return false;
        try
        {
            value = Convert.ToDouble(raw, CultureInfo.InvariantCulture);
            return double.IsFinite(value);
        }
        catch { return false; }
    }

    /// <summary>
    /// A missing property and a null value both give an empty string, never null.
    /// </summary>
    private static string ReadString(object source, string propertyName)
        => Convert.ToString(source.GetType().GetProperty(propertyName)?.GetValue(source), CultureInfo.InvariantCulture) ?? string.Empty;

    private static string? ReadNullableString(object source, string propertyName)
    {
        var value = ReadString(source, propertyName);
        return string.IsNullOrWhiteSpace(value) ? null : value;
    }

    /// <summary>
    /// Only a real bool counts. Strings such as "true" fall back to defaultValue.
    /// </summary>
    private static bool ReadBool(object source, string propertyName, bool defaultValue)
        => source.GetType().GetProperty(propertyName)?.GetValue(source) is bool value ? value : defaultValue;

    /// <summary>
    /// Missing, null or unconvertible values all give 0, which is why every network-index lookup in
    /// this class requires a positive index.
    /// </summary>
    private static int ReadInt(object source, string propertyName)
    {
        var raw = source.GetType().GetProperty(propertyName)?.GetValue(source);
        if (raw is null) return 0;
        try { return Convert.ToInt32(raw, CultureInfo.InvariantCulture); }
        catch { return 0; }
    }

    /// <summary>
    /// Expects points sorted by X. It finds the first point at or beyond x and interpolates
    /// linearly from the point before it. For (0,5), (10,1) and x = 5 the result is 5 + 0.5 × (1 −
    /// 5) = 3. A zero-width segment returns that point's Z, and x beyond the last point returns the
    /// last Z.
    /// </summary>
    internal static double Interpolate((double X, double Z)[] points, double x)
    {
        for (var index = 1; index < points.Length; index++)
        {
            if (points[index].X < x) continue;
            var span = points[index].X - points[index - 1].X;
            return span <= 0 ? points[index].Z : points[index - 1].Z + (x - points[index - 1].X) / span * (points[index].Z - points[index - 1].Z);
        }
        return points[^1].Z;
    }

    /// <summary>
    /// One asset's result for a single frame, carrying the keys ApplyRequestedFrame matches on
    /// (object type with AssetId, or with NetworkIndex) alongside the raw and typed outputs.
    /// </summary>
    private sealed record FrameOutput(int ObjectTypeId, string AssetId, int NetworkIndex, IReadOnlyList<IReadOnlyDictionary<string, float>> Output, IReadOnlyList<IReadOnlyDictionary<string, object>> TypedOutput);
}
