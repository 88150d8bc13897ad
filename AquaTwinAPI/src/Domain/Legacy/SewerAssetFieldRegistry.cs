/*
 * Builds, once per instance, a fixed catalogue of queryable sewer fields for each asset type and
 * answers lookups against it. The constructor puts four shared fields ahead of each type's own
 * fields. Every entry comes from small factories that fix its data type, its allowed operator set
 * and an optional unit family. ListFields resolves an asset type ignoring case and fails on
 * anything unknown. NormalizeFieldName builds on it to map a canonical name or an alias to the
 * canonical name. Nothing is changed after construction, so every caller gets the same list
 * instances.
 */
namespace AquaTwinAPI.Domain.Legacy;

/// <summary>
/// Stable field vocabulary for sewer assets, with aliases, types, units,
/// operators and presets per asset type.
/// </summary>
public sealed class SewerAssetFieldRegistry
{
    /// <summary>
    /// Every field of a given data type shares one of these operator arrays as the same instance
    /// rather than a copy.
    /// </summary>
    private static readonly string[] TextOperators =
    {
        "eq", "ne", "contains", "startsWith", "missing", "notMissing"
    };

    private static readonly string[] NumberOperators =
    {
        "eq", "ne", "gt", "gte", "lt", "lte", "missing", "notMissing"
    };

    /// <summary>
    /// Booleans get only equality tests, without the missing and notMissing checks the other types
    /// allow.
    /// </summary>
    private static readonly string[] BoolOperators =
    {
        "eq", "ne"
    };

    private static readonly string[] EnumOperators =
    {
        "eq", "ne", "missing", "notMissing"
    };

    /// <summary>
    /// Keyed ignoring case, so "Conduit" and "conduit" find the same list; each value is an array
    /// built in the constructor, with the common fields first.
    /// </summary>
    private readonly Dictionary<string, IReadOnlyList<SewerAssetFieldDefinition>> _fieldsByAssetType;

    public SewerAssetFieldRegistry()
    {
        // Aliases are scoped to one asset type, so "depthMax" can mean diameter for conduits and
        // maxDepth for manholes and storage without conflict.
        _fieldsByAssetType = new Dictionary<string, IReadOnlyList<SewerAssetFieldDefinition>>(StringComparer.OrdinalIgnoreCase)
        {
            ["conduit"] = CommonFields("conduit").Concat(new[]
            {
                Number("diameter", new[] { "pipeDiameter", "size", "depthMax" }, "length", "summary", "hydraulic"),
                Text("fromNodeId", new[] { "from", "upstreamNode" }, "summary", "geometry"),
                Text("toNodeId", new[] { "to", "downstreamNode" }, "summary", "geometry"),
                Number("length", Array.Empty<string>(), "length", "summary", "geometry", "hydraulic"),
                Text("shape", new[] { "shapeType", "conduitShape" }, "hydraulic")
            }).ToArray(),
            ["manhole"] = CommonFields("manhole").Concat(new[]
            {
                Number("invertElevation", new[] { "elevation", "invertEl", "invert el." }, "elevation", "summary", "hydraulic"),
                Number("rimElevation", new[] { "groundElevation", "rimElv", "rim el.", "ground el." }, "elevation", "summary", "hydraulic"),
                Number("maxDepth", new[] { "depthMax" }, "length", "summary", "hydraulic"),
                Number("x", Array.Empty<string>(), null, "geometry"),
                Number("y", Array.Empty<string>(), null, "geometry")
            }).ToArray(),
            ["pump"] = CommonFields("pump").Concat(new[]
            {
                Text("fromNodeId", new[] { "from", "upstreamNode" }, "summary", "geometry"),
                Text("toNodeId", new[] { "to", "downstreamNode" }, "summary", "geometry"),
                Text("curve", new[] { "curveId", "pumpCurve" }, "summary", "hydraulic"),
                Enum("status", new[] { "initialStatus" }, "summary", "hydraulic")
            }).ToArray(),
            ["outfall"] = CommonFields("outfall").Concat(new[]
            {
                Number("invertElevation", new[] { "elevation", "invertEl" }, "elevation", "summary", "hydraulic"),
                Number("rimElevation", new[] { "groundElevation", "rimElv" }, "elevation", "summary", "hydraulic"),
                Enum("type", new[] { "outfallType" }, "summary", "hydraulic"),
                Number("x", Array.Empty<string>(), null, "geometry"),
                Number("y", Array.Empty<string>(), null, "geometry")
            }).ToArray(),
            ["storage"] = CommonFields("storage").Concat(new[]
            {
                Number("invertElevation", new[] { "elevation", "invertEl" }, "elevation", "summary", "hydraulic"),
                Number("rimElevation", new[] { "groundElevation", "rimElv" }, "elevation", "summary", "hydraulic"),
                Number("maxDepth", new[] { "depthMax" }, "length", "summary", "hydraulic"),
                Enum("shape", new[] { "storageShape" }, "hydraulic"),
                Number("x", Array.Empty<string>(), null, "geometry"),
                Number("y", Array.Empty<string>(), null, "geometry")
            }).ToArray(),
            ["subcatchment"] = CommonFields("subcatchment").Concat(new[]
            {
                Text("outlet", new[] { "outletId" }, "summary", "geometry"),
                Number("area", Array.Empty<string>(), null, "summary", "hydraulic"),
                Number("imperv", new[] { "percentImpervious", "percentImperv" }, null, "summary", "hydraulic"),
                Number("slope", Array.Empty<string>(), null, "summary", "hydraulic")
            }).ToArray()
        };
    }

    public IReadOnlyList<SewerAssetFieldDefinition> ListFields(string assetType)
    {
        // The blank check runs first because TryGetValue throws on a null key, so a null, empty or
        // whitespace type gets the same error as an unknown one.
        if (string.IsNullOrWhiteSpace(assetType) ||
            !_fieldsByAssetType.TryGetValue(assetType, out var fields))
        {
            // The message lists the supported keys in sorted order: conduit, manhole, outfall,
            // pump, storage, subcatchment.
            throw new InvalidOperationException(
                $"Unsupported sewer asset type '{assetType}'. Valid values: {string.Join(", ", _fieldsByAssetType.Keys.OrderBy(value => value))}");
        }

        return fields;
    }

    public string NormalizeFieldName(string assetType, string fieldName)
    {
        // The field name is checked before the asset type, so a call with both blank reports the
        // missing field name.
        if (string.IsNullOrWhiteSpace(fieldName))
        {
            throw new ArgumentException("Sewer asset field name must be provided.", nameof(fieldName));
        }

        var fields = ListFields(assetType);
        // The first match in list order wins, comparing the canonical name and each alias ignoring
        // case; for example, ("conduit", "PipeDiameter") gives "diameter" and ("manhole",
        // "depthMax") gives "maxDepth".
        var field = fields.FirstOrDefault(field =>
            string.Equals(field.Name, fieldName, StringComparison.OrdinalIgnoreCase) ||
            field.Aliases.Any(alias => string.Equals(alias, fieldName, StringComparison.OrdinalIgnoreCase)));

        if (field == null)
        {
            // Unrecognised names come back exactly as given, so ("pump", "foo") returns "foo", and
            // the result alone does not tell the caller whether the name was known.
            return fieldName;
        }

        return field.Name;
    }

    /// <summary>
    /// Lazily yields the four fields every asset type starts with; the id alias embeds the type, so
    /// conduits accept "conduitId" and pumps accept "pumpId".
    /// </summary>
    private static IEnumerable<SewerAssetFieldDefinition> CommonFields(string assetType)
    {
        yield return Text("assetId", new[] { "id", $"{assetType}Id" }, "summary", "allSafe");
        yield return Bool("active", Array.Empty<string>(), "summary", "allSafe");
        yield return Text("description", Array.Empty<string>(), "summary", "allSafe");
        yield return Text("tag", Array.Empty<string>(), "summary", "allSafe");
    }

    private static SewerAssetFieldDefinition Text(string name, IReadOnlyList<string> aliases, params string[] presets)
    {
        return Field(name, aliases, "string", null, TextOperators, presets);
    }

    /// <summary>
    /// unitFamily is null for unitless numbers such as coordinates, area, imperv or slope.
    /// </summary>
    private static SewerAssetFieldDefinition Number(string name, IReadOnlyList<string> aliases, string? unitFamily, params string[] presets)
    {
        return Field(name, aliases, "number", unitFamily, NumberOperators, presets);
    }

    private static SewerAssetFieldDefinition Bool(string name, IReadOnlyList<string> aliases, params string[] presets)
    {
        return Field(name, aliases, "boolean", null, BoolOperators, presets);
    }

    private static SewerAssetFieldDefinition Enum(string name, IReadOnlyList<string> aliases, params string[] presets)
    {
        return Field(name, aliases, "enum", null, EnumOperators, presets);
    }

    private static SewerAssetFieldDefinition Field(
        string name,
        IReadOnlyList<string> aliases,
        string type,
        string? unitFamily,
        IReadOnlyList<string> operators,
        IReadOnlyList<string> presets)
    {
        // Presets are deduplicated ignoring case, keeping the order they were first seen in;
        // aliases and operators are stored as passed.
        return new SewerAssetFieldDefinition
        {
            Name = name,
            Aliases = aliases,
            Type = type,
            UnitFamily = unitFamily,
            Operators = operators,
            Presets = presets.Distinct(StringComparer.OrdinalIgnoreCase).ToArray()
        };
    }
}
