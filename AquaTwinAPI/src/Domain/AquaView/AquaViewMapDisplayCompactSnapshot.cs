/*
 * Shrinks a map display snapshot by moving each asset's field units and output fields into a
 * shared table of distinct schemas, so assets with identical schemas store only an index. Pack
 * walks the assets in order, assigns schema ids by first appearance and blanks those two
 * properties on each stored asset. Unpack runs IsValid first, then reattaches each asset's schema
 * by its id. SchemaComparer supplies the content equality that lets equal schemas collapse into
 * one entry.
 */
using System.Collections.ObjectModel;
using CyneTra.AquaView.Contracts.HostViewer;

namespace AquaTwinAPI.Domain.AquaView;

internal sealed record AquaViewMapDisplayCompactSnapshot(
    int Version,
    AquaViewMapDisplayModelSnapshot Header,
    IReadOnlyList<AquaViewMapDisplayCompactSnapshot.Schema> Schemas,
    IReadOnlyList<AquaViewMapDisplayCompactSnapshot.Entry> Assets)
{
    internal static AquaViewMapDisplayCompactSnapshot Pack(AquaViewMapDisplayModelSnapshot snapshot)
    {
        // Keyed by content through SchemaComparer, so assets whose dictionaries are built
        // separately but hold equal data share one id.
        var indexes = new Dictionary<Schema, int>(new SchemaComparer());
        var schemas = new List<Schema>();
        var entries = new Entry[snapshot.Assets.Count];
        for (var i = 0; i < entries.Length; i++)
        {
            var asset = snapshot.Assets[i];
            var schema = new Schema(asset.FieldUnits, asset.OutputFields);
            if (!indexes.TryGetValue(schema, out var schemaId))
            {
                // Ids follow first appearance: assets with schemas A, B, A yield the schema list
                // [A, B] and the ids 0, 1, 0.
                schemaId = schemas.Count;
                indexes.Add(schema, schemaId);
                schemas.Add(schema);
            }

            // The stored asset loses its schema data, and Unpack must fill both properties back in
            // from the table.
            entries[i] = new Entry(schemaId, asset with
            {
                FieldUnits = EmptyUnits,
                OutputFields = null
            });
        }

        // The header keeps every other snapshot field but has an empty asset list, which IsValid
        // requires.
        return new AquaViewMapDisplayCompactSnapshot(
            1,
            snapshot with { Assets = Array.Empty<AquaViewMapDisplayModelAsset>() },
            schemas,
            entries);
    }

    /// <summary>
    /// Version must be 1, and every SchemaId must index into Schemas, so Unpack throws
    /// InvalidDataException rather than an index error.
    /// </summary>
    internal bool IsValid()
        => Version == 1 &&
           Header is not null &&
           Schemas is not null &&
           Assets is not null &&
           Header.Assets is { Count: 0 } &&
           Schemas.All(static schema => schema?.Units is not null) &&
           Assets.All(entry => entry?.Asset is not null &&
                               entry.SchemaId >= 0 &&
                               entry.SchemaId < Schemas.Count);

    internal AquaViewMapDisplayModelSnapshot Unpack()
    {
        if (!IsValid())
            throw new InvalidDataException("Invalid compact Map Display snapshot.");

        // Copies each schema once into new read-only collections with ordinal keys, so assets that
        // share an id also share these copies.
        var schemas = Schemas
            .Select(static schema => new Schema(
                new ReadOnlyDictionary<string, AquaViewMapDisplayUnit>(
                    schema.Units.ToDictionary(
                        static pair => pair.Key,
                        static pair => pair.Value,
                        StringComparer.Ordinal)),
                schema.OutputFields is null ? null : Array.AsReadOnly(schema.OutputFields.ToArray())))
            .ToArray();

        return Header with
        {
            Assets = Assets.Select(entry => entry.Asset with
            {
                FieldUnits = schemas[entry.SchemaId].Units,
                OutputFields = schemas[entry.SchemaId].OutputFields
            }).ToArray()
        };
    }

    private static readonly IReadOnlyDictionary<string, AquaViewMapDisplayUnit> EmptyUnits =
        new ReadOnlyDictionary<string, AquaViewMapDisplayUnit>(
            new Dictionary<string, AquaViewMapDisplayUnit>());

    internal sealed record Schema(
        IReadOnlyDictionary<string, AquaViewMapDisplayUnit> Units,
        IReadOnlyList<AquaViewMapDisplayOutputField>? OutputFields);

    internal sealed record Entry(int SchemaId, AquaViewMapDisplayModelAsset Asset);

    private sealed class SchemaComparer : IEqualityComparer<Schema>
    {
        public bool Equals(Schema? x, Schema? y)
        {
            // Two nulls count as equal here, and null output fields match only null, never an
            // empty list.
            if (ReferenceEquals(x, y)) return true;
            if (x is null || y is null) return false;
            return x.Units.Count == y.Units.Count &&
                   x.Units.All(pair => y.Units.TryGetValue(pair.Key, out var value) &&
                                       pair.Value == value) &&
                   (ReferenceEquals(x.OutputFields, y.OutputFields) ||
                    (x.OutputFields is not null && y.OutputFields is not null &&
                     x.OutputFields.SequenceEqual(y.OutputFields)));
        }

        public int GetHashCode(Schema schema)
        {
            var unitHash = 0;
            // XOR keeps the unit hash independent of dictionary enumeration order, because Equals
            // compares units by key lookup.
            foreach (var pair in schema.Units)
                unitHash ^= HashCode.Combine(StringComparer.Ordinal.GetHashCode(pair.Key), pair.Value);

            var hash = new HashCode();
            hash.Add(unitHash);
            // Keeps null output fields apart from an empty list, matching Equals.
            hash.Add(schema.OutputFields is null);
            if (schema.OutputFields is not null)
            {
                foreach (var field in schema.OutputFields)
                    hash.Add(field);
            }

            return hash.ToHashCode();
        }
    }
}
