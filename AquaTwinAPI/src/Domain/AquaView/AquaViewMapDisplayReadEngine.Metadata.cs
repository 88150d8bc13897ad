/*
 * Builds the version 1 run metadata for a map display run from a model snapshot and its resolved
 * assets. It derives the timestep table and a uniform interval, then one capability row per object
 * type, with the geometry flag from HasModelGeometry and the geometry kind from
 * NormalizeCapabilityGeometryKind. Field capabilities come from one of two sources: the assets'
 * output field descriptors when any asset carries them, or else field units plus static
 * attributes, merged by MergeStaticValueKinds. Snapshot identifiers, fingerprint and warnings pass
 * straight into the result.
 */
using CyneTra.AquaView.Contracts.HostViewer;

namespace AquaTwinAPI.Domain.AquaView;

internal sealed partial class AquaViewMapDisplayReadEngine
{
    private static AquaViewMapDisplayRunMetadataV1 CreateMetadata(
        AquaViewMapDisplayModelSnapshot snapshot,
        IReadOnlyList<ResolvedMapDisplayAsset> assets)
    {
        // At least one timestamp is required, because offsets are measured from the first one and
        // the last index reported is Length - 1.
        if (snapshot.Timestamps.Count == 0)
            throw new InvalidOperationException("Map Display run has no result timesteps.");

        // A missing label at this position falls back to the round-trip ISO 8601 text of the
        // timestamp, and the offset is seconds since the first timestamp, so the first offset is
        // always 0.
        var timesteps = snapshot.Timestamps.Select((timestamp, index) => new AquaViewMapDisplayTimestep(
            index,
            timestamp,
            snapshot.TimestampLabels.Count > index ? snapshot.TimestampLabels[index] : timestamp.ToString("O"),
            (timestamp - snapshot.Timestamps[0]).TotalSeconds)).ToArray();
        // When every consecutive gap is equal, that gap is the interval: 00:00, 01:00 and 02:00
        // give 3600. Any unequal gap gives null, and a single timestep gives 0.
        var intervalSeconds = timesteps.Length > 1
            ? timesteps.Skip(1).Select((item, index) => (item.TimestampUtc - timesteps[index].TimestampUtc).TotalSeconds).Distinct().Take(2).Count() == 1
                ? (double?)(timesteps[1].TimestampUtc - timesteps[0].TimestampUtc).TotalSeconds
                : null
            : 0.0;
        // Ids of topology nodes that have their own coordinates. HasModelGeometry checks link
        // endpoint ids against this set.
        var nodesWithGeometry = assets.Where(item => item.Source.IsTopologyNode && item.Source.Coordinates.Count > 0)
            .Select(item => item.Source.AssetId)
            .ToHashSet(StringComparer.Ordinal);
        // Rows are grouped by the (type id, type name) pair and ordered by type id, so one id with
        // two names gives two rows. The count is the number of assets in the group.
        var objectCapabilities = assets
            .GroupBy(item => (item.Source.ObjectTypeId, item.Source.ObjectTypeName))
            .OrderBy(group => group.Key.ObjectTypeId)
            .Select(group => {
                // One drawable asset marks the whole type as having geometry. The reason text is
                // set only when none is drawable.
                var hasGeometry = group.Any(item => HasModelGeometry(item, nodesWithGeometry));
                return new AquaViewMapDisplayObjectCapability(
                    group.Key.ObjectTypeId,
                    group.Key.ObjectTypeName,
                    group.Count(),
                    hasGeometry,
                    hasGeometry ? null : "model geometry unavailable",
                    NormalizeCapabilityGeometryKind(group.Select(item => item.Source.GeometryKind)));
            })
            .ToArray();

        // In the water domain, a Valve row with zero assets is added when no asset has type id 4,
        // then the rows are re-sorted.
        if (string.Equals(snapshot.Domain, "water", StringComparison.OrdinalIgnoreCase)
            && !objectCapabilities.Any(item => item.ObjectTypeId == 4))
        {
            objectCapabilities = objectCapabilities
                .Append(new AquaViewMapDisplayObjectCapability(4, "Valve", 0, false, "No valves in this model.", "line"))
                .OrderBy(item => item.ObjectTypeId)
                .ToArray();
        }

        // If any single asset has output field descriptors, every field capability comes from
        // them, and both of the next two paths yield empty arrays.
        var hasDynamicFieldPayload = assets.Any(item => item.Source.OutputFields is not null);
        // Grouping by name and unit turns a field reported in two units into two rows. Status, in
        // any case, is typed enum and coloured categorically; all other fields are decimal and
        // continuous. Only Flow sets the flag that follows the three true values.
        var dynamicFieldMetadata = hasDynamicFieldPayload ? Array.Empty<AquaViewMapDisplayFieldCapability>() : assets
            .SelectMany(item => item.Source.FieldUnits.Select(field => (
                ObjectTypeId: item.Source.ObjectTypeId,
                FieldName: field.Key,
                Unit: field.Value)))
            .GroupBy(item => (item.FieldName, item.Unit))
            .OrderBy(group => group.Key.FieldName, StringComparer.Ordinal)
            .ThenBy(group => group.Min(item => item.ObjectTypeId))
            .Select(group => new AquaViewMapDisplayFieldCapability(
                group.Key.FieldName,
                group.Key.FieldName,
                snapshot.Domain,
                group.Select(item => item.ObjectTypeId).Distinct().OrderBy(value => value).ToArray(),
                string.Equals(group.Key.FieldName, "Status", StringComparison.OrdinalIgnoreCase) ? "enum" : "decimal",
                "dynamic",
                group.Key.Unit,
                2,
                [0, 1, 2, 3, 4, 5, 6],
                true,
                true,
                true,
                string.Equals(group.Key.FieldName, "Flow", StringComparison.OrdinalIgnoreCase),
                ColorMode: string.Equals(group.Key.FieldName, "Status", StringComparison.OrdinalIgnoreCase) ? "categorical" : "continuous"))
            .ToArray();
        // The display name comes from the first attribute in the group, and the value kind is
        // merged across the group. Colouring is continuous only when every attribute in the group
        // has SemanticKind continuous.
        var dynamicPayloadFieldMetadata = hasDynamicFieldPayload ? Array.Empty<AquaViewMapDisplayFieldCapability>() : assets
            .SelectMany(item => item.Source.StaticAttributes.Select(field => (
                ObjectTypeId: item.Source.ObjectTypeId,
                FieldName: field.Key,
                Attribute: field.Value)))
            .GroupBy(item => (item.FieldName, item.Attribute.UnitSymbol))
            .OrderBy(group => group.Key.FieldName, StringComparer.Ordinal)
            .ThenBy(group => group.Min(item => item.ObjectTypeId))
            .Select(group => new AquaViewMapDisplayFieldCapability(
                group.Key.FieldName,
                group.First().Attribute.DisplayName,
                snapshot.Domain,
                group.Select(item => item.ObjectTypeId).Distinct().OrderBy(value => value).ToArray(),
                MergeStaticValueKinds(group.Select(item => item.Attribute.ValueKind)),
                "static",
                new AquaViewMapDisplayUnit(group.Key.FieldName, group.Key.UnitSymbol, "unknown", 1, 0),
                2,
                [0, 1, 2, 3, 4, 5, 6],
                true,
                true,
                true,
                false,
                ColorMode: group.All(item => item.Attribute.SemanticKind == "continuous") ? "continuous" : "categorical"))
            .ToArray();
        // Only the first asset of each type id supplies output fields, so a type whose first asset
        // has none contributes nothing. Boolean, enum and text kinds get 0, the option list [0]
        // and categorical colouring; other kinds get 2, the list 0 to 6 and continuous colouring.
        var outputFieldMetadata = hasDynamicFieldPayload
            ? assets
                .GroupBy(item => item.Source.ObjectTypeId)
                .SelectMany(group => (group.First().Source.OutputFields ?? Array.Empty<AquaViewMapDisplayOutputField>())
                    .Select(field => (ObjectTypeId: group.Key, Field: field)))
                .GroupBy(item => (item.Field.Name, item.Field.DisplayName, item.Field.ValueKind, item.Field.Unit))
                .OrderBy(group => group.Key.DisplayName, StringComparer.Ordinal)
                .Select(group => new AquaViewMapDisplayFieldCapability(
                    group.Key.Name,
                    group.Key.DisplayName,
                    snapshot.Domain,
                    group.Select(item => item.ObjectTypeId).Distinct().OrderBy(id => id).ToArray(),
                    group.Key.ValueKind,
                    "dynamic",
                    group.Key.Unit,
                    string.Equals(group.Key.ValueKind, "boolean", StringComparison.Ordinal) ||
                    string.Equals(group.Key.ValueKind, "enum", StringComparison.Ordinal) ||
                    string.Equals(group.Key.ValueKind, "text", StringComparison.Ordinal)
                        ? 0 : 2,
                    string.Equals(group.Key.ValueKind, "boolean", StringComparison.Ordinal) ||
                    string.Equals(group.Key.ValueKind, "enum", StringComparison.Ordinal) ||
                    string.Equals(group.Key.ValueKind, "text", StringComparison.Ordinal)
                        ? [0] : [0, 1, 2, 3, 4, 5, 6],
                    true,
                    true,
                    true,
                    string.Equals(group.Key.Name, "Flow", StringComparison.Ordinal),
                    ColorMode: string.Equals(group.Key.ValueKind, "boolean", StringComparison.Ordinal) ||
                               string.Equals(group.Key.ValueKind, "enum", StringComparison.Ordinal) ||
                               string.Equals(group.Key.ValueKind, "text", StringComparison.Ordinal)
                        ? "categorical"
                        : "continuous"))
                .ToArray()
            : Array.Empty<AquaViewMapDisplayFieldCapability>();
        // Without output descriptors, the unit-based rows come first and the static-attribute rows
        // follow, each list keeping its own order.
        var fieldCapabilities = hasDynamicFieldPayload
            ? outputFieldMetadata
            : dynamicFieldMetadata.Concat(dynamicPayloadFieldMetadata).ToArray();

        return new AquaViewMapDisplayRunMetadataV1(
            "aquaview-map-display",
            1,
            snapshot.ProjectId,
            snapshot.Domain,
            snapshot.ScenarioId,
            snapshot.ScenarioName,
            snapshot.RunId,
            snapshot.RunRevision,
            snapshot.GeometryVersion,
            snapshot.CheckedAtUtc,
            "ready",
            timesteps,
            intervalSeconds,
            0,
            timesteps.Length - 1,
            objectCapabilities,
            fieldCapabilities,
            new AquaViewMapDisplayStaleDetection(snapshot.SourceFingerprint, snapshot.CheckedAtUtc),
            snapshot.Warnings);
    }
}
