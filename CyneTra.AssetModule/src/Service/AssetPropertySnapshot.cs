/*
 * Builds snapshot rows of asset values together with a shared list of value-free schemas. Add
 * looks only at schemas already recorded for the same asset type and reuses the first one whose
 * sections and field metadata match. If none match, it stores a copy with every Value cleared.
 * Each asset then keeps only a schema index and a flat array of its field values, in the order of
 * sections and then fields.
 */
using System.Text.Json;

namespace CyneTra.AssetModule.Service;

public sealed record AssetPropertySnapshotValues(
    string AssetType,
    string AssetId,
    int TimeStep,
    int Schema,
    object[] Values);

/// <summary>
/// Collects asset values per time step; assets with the same section layout share one value-free schema.
/// </summary>
public sealed class AssetPropertySnapshotBuilder
{
    public int Version => 1;
    public List<IReadOnlyList<AssetDataSection>> Schemas { get; } = [];
    public List<AssetPropertySnapshotValues> Assets { get; } = [];

    /// <summary>
    /// Maps each asset type to the indexes of its schemas in Schemas, newest first, so schemas are
    /// never shared across asset types.
    /// </summary>
    private readonly Dictionary<string, List<int>> _schemasByType = new(StringComparer.Ordinal);

    public void Add(string assetType, string assetId, int timeStep, IReadOnlyList<AssetDataSection> sections)
    {
        if (!_schemasByType.TryGetValue(assetType, out var choices))
            _schemasByType[assetType] = choices = [];
        var schema = -1;
        foreach (var candidateIndex in choices)
            if (Matches(Schemas[candidateIndex], sections)) { schema = candidateIndex; break; }
        if (schema < 0)
        {
            schema = Schemas.Count;
            // The copy uses "with" to clear Value, so later changes to the caller's values never
            // reach the stored schema.
            Schemas.Add(sections.Select(section => new AssetDataSection(section.Name,
                section.Fields.Select(field => field with { Value = null }).ToList())).ToList());
            // Inserting at the front means the most recently created schema for this type is
            // tested first on later calls.
            choices.Insert(0, schema);
        }
        // Values line up with the schema's flattened fields. For example, sections with 2 and 3
        // fields give a five-item array, and item 2 is the first field of the second section.
        Assets.Add(new(assetType, assetId, timeStep, schema, sections.SelectMany(section => section.Fields).Select(field => field.Value).ToArray()));
    }

    /// <summary>
    /// Two layouts match when section names and field counts agree in order and each field has the
    /// same Name, DisplayName, Unit, MissingState and Source. Value is not compared.
    /// </summary>
    private static bool Matches(IReadOnlyList<AssetDataSection> schema, IReadOnlyList<AssetDataSection> sections)
    {
        if (schema.Count != sections.Count) return false;
        for (var sectionIndex = 0; sectionIndex < schema.Count; sectionIndex++)
        {
            if (schema[sectionIndex].Name != sections[sectionIndex].Name || schema[sectionIndex].Fields.Count != sections[sectionIndex].Fields.Count) return false;
            for (var fieldIndex = 0; fieldIndex < schema[sectionIndex].Fields.Count; fieldIndex++)
            {
                var left = schema[sectionIndex].Fields[fieldIndex];
                var right = sections[sectionIndex].Fields[fieldIndex];
                if (left.Name != right.Name || left.DisplayName != right.DisplayName || left.Unit != right.Unit || left.MissingState != right.MissingState || left.Source != right.Source) return false;
            }
        }
        return true;
    }
}
