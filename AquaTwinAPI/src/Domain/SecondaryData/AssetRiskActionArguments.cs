/*
 * Validates JSON arguments for the Risk capabilities and builds the argument schemas those
 * capabilities publish. The static name arrays set which properties are accepted. GetSchema
 * returns either the save schema or the shared name schema, depending on the capability id.
 * ValidateSaveFields first rejects unknown or duplicate top-level names through ValidateObject. It
 * then type-checks each non-null property by its group, going into nested numeric groups and
 * matrix rows. Static initializers run in textual order, so SaveFields, NameSchema and SaveSchema
 * can use the arrays declared above them.
 */
using System.Globalization;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;

namespace AquaTwinAPI.Domain.SecondaryData;

/// <summary>Strict existing property surface (aliases included) for Risk mutations and activation.</summary>
public static class AssetRiskActionArguments {
    /// <summary>
    /// Only these names are accepted for run, delete and activate envelopes, and they also begin
    /// SaveFields.
    /// </summary>
    private static readonly string[] NameFields = { "datasetId", "riskName", "name" };
    private static readonly string[] BooleanFields = { "lofUsePeakValue", "cofUsePeakValue", "dividedByValue",
        "applyRiskWeighting", "riskRatingUseAbsoluteValues" };
    private static readonly string[] NumericFields = { "lofTotalWeighting", "cofTotalWeighting" };
    private static readonly string[] ListFields = { "lofItems", "cofItems" };
    private static readonly string[] OtherFields = { "comment", "riskScope", "savedSelection", "savedQuery",
        "lofDataSource", "riskCalculationMethod", "riskMatrixType", "riskMatrixRows" };
    private static readonly string[] LevelFields = { "veryLow", "low", "high", "veryHigh" };
    private static readonly string[] RatingFields = { "extreme", "high", "medium", "low" };
    private static readonly string[] MatrixFields = { "cofLevel", "veryLowLof", "lowLof", "mediumLof", "highLof", "veryHighLof" };
    /// <summary>
    /// Maps each nested numeric group to its allowed member names. The ignore-case comparer lets
    /// TryGetValue match "LofDividers" as well. The divider and breaker groups have no "medium"
    /// member.
    /// </summary>
    private static readonly Dictionary<string, string[]> NumberGroups = new(StringComparer.OrdinalIgnoreCase) {
        ["lofDividers"] = LevelFields, ["cofDividers"] = LevelFields, ["lofBreakers"] = LevelFields, ["cofBreakers"] = LevelFields,
        ["riskCategories"] = RatingFields, ["riskBreakers"] = RatingFields
    };
    /// <summary>
    /// Holds every accepted top-level save name, including the six group keys. "riskMatrixRows"
    /// comes in through OtherFields.
    /// </summary>
    private static readonly string[] SaveFields = NameFields.Concat(BooleanFields).Concat(NumericFields).Concat(ListFields)
        .Concat(OtherFields).Concat(NumberGroups.Keys).ToArray();
    private static readonly JsonElement NameSchema = AssetAnalysisNameArguments.GetNameSchema("risk");
    private static readonly JsonElement SaveSchema = BuildSaveSchema();

    /// <summary>
    /// Any other capability id gets null, meaning this class publishes no schema for it.
    /// </summary>
    internal static JsonElement? GetSchema(string capabilityId) => capabilityId switch {
        "asset.risk.definition.save" => SaveSchema,
        "asset.risk.run" or "asset.risk.delete" or "asset.risk.active.set" => NameSchema,
        _ => null
    };

    /// <summary>
    /// Checks only property names and duplicates, not value types.
    /// </summary>
    public static ArgumentValidationError? ValidateEnvelope(JsonElement arguments, bool forSave)
        => ValidateObject(arguments, forSave ? SaveFields : NameFields, "arguments");

    public static ArgumentValidationError? ValidateName(JsonElement arguments, out string? name)
        => AssetAnalysisNameArguments.ValidateName(arguments, "risk", out name);

    internal static ArgumentValidationError? ValidateSaveFields(JsonElement arguments) {
        // An Undefined element is treated as absent and passes. The early return is needed because
        // EnumerateObject throws on anything that is not an object.
        var envelope = ValidateEnvelope(arguments, true); if (envelope is not null || arguments.ValueKind == JsonValueKind.Undefined) return envelope;
        foreach (var property in arguments.EnumerateObject()) {
            // Null values skip every check below, so a null group or a null riskMatrixRows is
            // accepted.
            if (property.Value.ValueKind == JsonValueKind.Null) continue;
            var path = ArgumentReader.PropertyPath("arguments", property.Name);
            // For JSON true, JsonElement.ToString yields "True", and a string such as " TRUE "
            // also parses. The number 1 gives "1" and is rejected.
            if (BooleanFields.Contains(property.Name, StringComparer.OrdinalIgnoreCase)
                && !bool.TryParse(property.Value.ToString(), out _))
                return ArgumentReader.WrongType(path, "boolean or parseable boolean text; null leaves the saved value unchanged", property.Value);
            if (NumericFields.Contains(property.Name, StringComparer.OrdinalIgnoreCase) && !Numeric(property.Value))
                return ArgumentReader.WrongType(path, "number or invariant floating-point text; null leaves the saved value unchanged", property.Value);
            // Only the array kind is checked here; the list elements themselves are not validated.
            if (ListFields.Contains(property.Name, StringComparer.OrdinalIgnoreCase)
                && property.Value.ValueKind != JsonValueKind.Array) return ArgumentReader.WrongType(path, "array of values converted by the existing owner", property.Value);
            // A group must be an object whose members come from its own list. For example,
            // {"lofDividers":{"low":"2.5","veryHigh":true}} fails at veryHigh, because "True" is
            // not numeric.
            if (NumberGroups.TryGetValue(property.Name, out var numbers)) {
                envelope = ValidateObject(property.Value, numbers, path); if (envelope is not null) return envelope;
                foreach (var number in property.Value.EnumerateObject()) if (number.Value.ValueKind != JsonValueKind.Null && !Numeric(number.Value))
                    return ArgumentReader.WrongType(ArgumentReader.PropertyPath(path, number.Name), "number or invariant floating-point text; null leaves the saved value unchanged", number.Value);
            }
            // Every field except riskMatrixRows is finished at this point.
            if (!string.Equals(property.Name, "riskMatrixRows", StringComparison.OrdinalIgnoreCase)) continue;
            if (property.Value.ValueKind != JsonValueKind.Array) return ArgumentReader.WrongType(path, "array of Risk matrix row objects", property.Value);
            var rowIndex = 0;
            // Rows allow extra names but still reject duplicates among the known ones. The running
            // index puts the failing row's position in the error path.
            foreach (var row in property.Value.EnumerateArray()) { envelope = ValidateObject(row, MatrixFields, $"{path}[{rowIndex++}]", true); if (envelope is not null) return envelope; }
        }
        return null;
    }

    /// <summary>
    /// &amp;&amp; binds tighter than ||, so a Number element that fails TryGetDouble still falls
    /// back to parsing its text. The invariant Float style accepts "1e3", "NaN" and "-Infinity" but
    /// rejects "1,5", since thousands separators are not allowed.
    /// </summary>
    private static bool Numeric(JsonElement value) => value.ValueKind == JsonValueKind.Number
        && value.TryGetDouble(out _) || double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture, out _);

    /// <summary>
    /// When allowExtra is set, unknown names are skipped before the duplicate check, so repeated
    /// unknown names go unreported.
    /// </summary>
    private static ArgumentValidationError? ValidateObject(JsonElement value, string[] fields, string path, bool allowExtra = false) {
        if (value.ValueKind == JsonValueKind.Undefined) return null;
        // Arrays, strings, numbers, booleans and null are all rejected here with a wrong-type
        // error.
        if (value.ValueKind != JsonValueKind.Object) return ArgumentReader.WrongType(path, "JSON object", value);
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var property in value.EnumerateObject()) {
            var propertyPath = ArgumentReader.PropertyPath(path, property.Name);
            if (!fields.Contains(property.Name, StringComparer.OrdinalIgnoreCase)) {
                if (allowExtra) continue;
                return new ArgumentValidationError { Code = "unknown", Path = propertyPath, Expected = string.Join(", ", fields), Actual = JsonSerializer.Serialize(property.Name), Message = $"{propertyPath} is not a supported Risk argument.", Hint = "Use the selected capability's argumentSchema for accepted property names." };
            }
            // The set ignores case, so "riskName" followed by "RiskName" counts as a duplicate.
            if (!seen.Add(property.Name)) return new ArgumentValidationError { Code = "duplicate", Path = propertyPath, Expected = "one case-insensitive property with this name", Actual = "duplicate property", Message = $"{propertyPath} is supplied more than once. Remove the duplicate property." };
        }
        return null;
    }

    private static JsonElement BuildSaveSchema() {
        // Copies one level of an object into a dictionary. The JsonElement values are serialized
        // back unchanged, which keeps the name schema's own parts intact.
        static Dictionary<string, object?> Prop(JsonElement element) => element.EnumerateObject().ToDictionary(p => p.Name, p => (object?)p.Value);
        var schema = Prop(NameSchema);
        var properties = Prop(NameSchema.GetProperty("properties"));
        // Anonymous objects serialize to schema fragments whose keys are their member names. Each
        // instance is shared by several properties.
        var text = new { description = "Optional arbitrary JSON ToString, including objects/arrays and null (empty string). Existing spelling is retained." };
        var numeric = new { type = new[] { "number", "string", "null" }, description = "JSON number or invariant NumberStyles.Float text, including NaN/Infinity. Omitted/null leaves the saved value unchanged. Existing casts remain authoritative; no added finite-value or range policy." };
        var boolean = new { type = new[] { "boolean", "string", "null" }, description = "Boolean or case-insensitive Boolean.TryParse text with surrounding whitespace; omitted/null leaves the saved value unchanged." };
        foreach (var name in BooleanFields) properties[name] = boolean;
        foreach (var name in NumericFields) properties[name] = numeric;
        foreach (var name in ListFields) properties[name] = new {
            type = new[] { "array", "null" },
            items = new { description = "Arbitrary JSON converted to string; blank entries dropped. Spellings, spaces, order and duplicates remain intact." },
            description = "Omitted/null preserves the list; a supplied array replaces it, including an empty array." };
        foreach (var name in new[] { "comment", "savedSelection", "savedQuery" }) properties[name] = text;
        properties["riskScope"] = new { description = "Arbitrary JSON ToString: blank/null preserves the saved value; defined ordinals/normalized RiskScope names convert, otherwise fallback All. No enum rejection is added." };
        properties["lofDataSource"] = new { description = "Numbers use the owner's truncating integer conversion. Every actual JSON string overrides it: normalized ml maps to 0, all other strings map to 1 (GIS). Other JSON kinds/null do not assign; no new source enum policy." };
        properties["riskCalculationMethod"] = new { description = "First applies the existing truncating numeric conversion, then arbitrary JSON ToString normalized names normalization/classification/riskRating map to 0/1/2. Other text leaves that result unchanged; null does not assign." };
        properties["riskMatrixType"] = new { description = "First applies the existing truncating numeric conversion, then arbitrary JSON ToString normalized names 3x3/4x4/5x5 map to 0/1/2. Other text leaves that result unchanged; null does not assign. Native matrix meaning stays authoritative." };
        // Each group gets its own member dictionary. additionalProperties false matches
        // ValidateObject rejecting unknown members.
        foreach (var group in NumberGroups) {
            var numbers = group.Value.ToDictionary(name => name, _ => (object?)numeric);
            properties[group.Key] = new { type = new[] { "object", "null" }, additionalProperties = false, properties = numbers, patternProperties = numbers.ToDictionary(pair => AssetAnalysisNameArguments.CasePattern(pair.Key), pair => pair.Value),
                description = "Optional fixed numeric group. Omitted/null and empty objects preserve existing values; no members are required. Owned duplicate names reject case-insensitively." };
        }
        // Every row column except cofLevel gets the same level-conversion description.
        var row = MatrixFields.ToDictionary(name => name, name => (object?)(name == "cofLevel"
            ? text
            : new { description = "Arbitrary JSON ToString: defined RiskLevel ordinals/normalized names convert; other nonblank text uses this column's existing fallback. Missing/blank/null retains the fresh row's native default. No enum rejection is added." }));
        // additionalProperties true matches the allowExtra validation of rows.
        properties["riskMatrixRows"] = new { type = new[] { "array", "null" }, items = new { type = "object", additionalProperties = true, properties = row, patternProperties = row.ToDictionary(pair => AssetAnalysisNameArguments.CasePattern(pair.Key), pair => pair.Value) },
            description = "Omitted/null retains existing matrices or the owner's seed when unset. Arrays replace the list, including an empty array. Row fields are optional; extra native members remain ignored. Owned duplicate names reject case-insensitively; native ID is assigned as index+1." };
        schema["properties"] = properties;
        // Built after all properties are set, so each save property, including the name fields
        // taken from the name schema, gets an entry keyed by its CasePattern form.
        schema["patternProperties"] = properties.ToDictionary(pair => AssetAnalysisNameArguments.CasePattern(pair.Key), pair => pair.Value);
        schema["description"] = "Risk save patch with existing primitive name alias precedence. Readiness/name safety and native definition lookup/creation precede payload checks. Native settings, calculations, persistence and approval remain authoritative.";
        // Runs once from the SaveSchema static initializer, and the resulting element is reused
        // for every request.
        return JsonSerializer.SerializeToElement(schema);
    }
}
