/*
 * Checks the JSON arguments of the LOF and COF asset capabilities and builds a JSON schema for
 * each one. The static schema fields are built once, in declaration order, when the class is first
 * used. The run, save and range schemas all start from the name-only delete schema that
 * AssetAnalysisNameArguments supplies, so the field arrays and delete schemas must stay declared
 * above the fields that read them. Validators return an ArgumentValidationError, or null on
 * success. ThrowIfInvalid turns a non-null error into an InvalidOperationException that carries
 * the error in Exception.Data, and GetDiagnostic reads it back from there.
 */
using System.Globalization;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;

namespace AquaTwinAPI.Domain.SecondaryData;

public static class AssetLofActionArguments
{
    /// <summary>
    /// Keys accepted in every LOF envelope. The run envelope adds usePeakValue, and the save and
    /// range envelopes append their own keys to this list.
    /// </summary>
    private static readonly string[] NameFields = { "datasetId", "lofName", "name" };
    private static readonly string[] CofNameFields = { "datasetId", "cofName", "name" };
    /// <summary>
    /// Keys accepted by both scoring and definition saves. BuildSaveSchema uses this list to decide
    /// which per-field schema each key gets.
    /// </summary>
    private static readonly string[] ScoringFields =
        { "uniqueValue", "defaultScore", "applyNullValue", "nullValueScore", "classes" };
    /// <summary>
    /// Keys accepted only by a definition save. A scoring save rejects them as unknown.
    /// </summary>
    private static readonly string[] DefinitionFields =
    {
        "comment", "enable", "weight", "cofType", "fieldName", "layerName", "layerFieldName",
        "idField", "whereClause", "maxDistance", "timeStep", "scope", "savedSelection",
        "savedQuery", "sourceNames", "peakSourceNames"
    };
    /// <summary>
    /// These values must pass bool.TryParse on JsonElement.ToString(). JSON true becomes "True" and
    /// passes, while the number 1 becomes "1" and fails.
    /// </summary>
    private static readonly string[] BooleanFields = { "enable", "uniqueValue", "applyNullValue" };
    private static readonly string[] NumericFields =
        { "weight", "maxDistance", "timeStep", "defaultScore", "nullValueScore" };
    /// <summary>
    /// Known members of one class row. Row objects are validated with extra members allowed, so any
    /// other key in a row is skipped rather than rejected.
    /// </summary>
    private static readonly string[] ClassFields = { "score", "class", "breaker", "label", "amount" };
    private static readonly string[] ClassNumericFields = { "score", "breaker", "amount" };
    /// <summary>
    /// Read as three primary/alias pairs: min/minimum, max/maximum and classCount/classes. Here
    /// classes is a count alias, not the row array of the save schemas.
    /// </summary>
    private static readonly string[] RangeFields =
        { "min", "minimum", "max", "maximum", "classCount", "classes" };
    /// <summary>
    /// Each build reads the field arrays above, and the save and range builds also read
    /// DeleteSchema or CofDeleteSchema. Moving one of these fields below its consumer would hand
    /// the builder a default JsonElement.
    /// </summary>
    private static readonly JsonElement RunSchema = BuildSchema(true);
    private static readonly JsonElement DeleteSchema = BuildSchema(false);
    private static readonly JsonElement DefinitionSchema = BuildSaveSchema(true);
    private static readonly JsonElement ScoringSchema = BuildSaveSchema(false);
    private static readonly JsonElement RangeSchema = BuildRangeSchema();
    private static readonly JsonElement CofRunSchema = BuildSchema(true, true);
    private static readonly JsonElement CofDeleteSchema = BuildSchema(false, true);
    private static readonly JsonElement CofDefinitionSchema = BuildSaveSchema(true, true);
    private static readonly JsonElement CofScoringSchema = BuildSaveSchema(false, true);
    private static readonly JsonElement CofRangeSchema = BuildRangeSchema(true);
    /// <summary>
    /// One open-object schema shared by both reclassify IDs, so any object passes it.
    /// </summary>
    private static readonly JsonElement ReclassifySchema = JsonSerializer.SerializeToElement(new
    {
        type = "object",
        additionalProperties = true,
        description = "Direct reclassify is blocked. Object contents are unparsed, including the example name; no runner registration enables this ID. Omitted arguments also reach the existing blocked outcome."
    });

    /// <summary>
    /// C# string switches compare ordinally, so a capability ID that differs only in case returns
    /// null, just like an unknown ID.
    /// </summary>
    internal static JsonElement? GetSchema(string capabilityId) => capabilityId switch
    {
        "asset.lof.run" => RunSchema,
        "asset.lof.delete" => DeleteSchema,
        "asset.lof.definition.save" => DefinitionSchema,
        "asset.lof.scoring.save" => ScoringSchema,
        "asset.lof.scoring.valueRange.apply" => RangeSchema,
        "asset.lof.scoring.reclassify.run" => ReclassifySchema,
        "asset.cof.run" => CofRunSchema,
        "asset.cof.delete" => CofDeleteSchema,
        "asset.cof.definition.save" => CofDefinitionSchema,
        "asset.cof.scoring.save" => CofScoringSchema,
        "asset.cof.scoring.valueRange.apply" => CofRangeSchema,
        "asset.cof.scoring.reclassify.run" => ReclassifySchema,
        _ => null
    };

    public static ArgumentValidationError? ValidateEnvelope(JsonElement arguments, bool forRun) =>
        ValidateEnvelopeCore(arguments, forRun, false);

    public static ArgumentValidationError? ValidateCofEnvelope(JsonElement arguments, bool forRun) =>
        ValidateEnvelopeCore(arguments, forRun, true);

    /// <summary>
    /// forRun adds usePeakValue to the allowed keys. isCof picks the COF name keys and the domain
    /// word used in error messages.
    /// </summary>
    private static ArgumentValidationError? ValidateEnvelopeCore(
        JsonElement arguments, bool forRun, bool isCof)
    {
        var names = isCof ? CofNameFields : NameFields;
        return ValidateObject(
            arguments,
            forRun ? names.Append("usePeakValue").ToArray() : names,
            "arguments",
            domain: isCof ? "COF" : "LOF");
    }

    /// <summary>
    /// The first failing property in document order decides the error, and later properties are not
    /// inspected. With allowExtra, unlisted keys are skipped before the duplicate check, so
    /// repeated unlisted keys are never reported.
    /// </summary>
    private static ArgumentValidationError? ValidateObject(
        JsonElement arguments, string[] fields, string parent, bool allowExtra = false,
        string domain = "LOF")
    {
        // An omitted argument object counts as valid, and callers can test for Undefined
        // themselves.
        if (arguments.ValueKind == JsonValueKind.Undefined)
            return null;
        if (arguments.ValueKind != JsonValueKind.Object)
            return ArgumentReader.WrongType(parent, "JSON object", arguments);
        // Duplicates are matched case-insensitively, so {"name":"a","Name":"b"} fails on the
        // second key with code duplicate.
        var seen = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        foreach (var property in arguments.EnumerateObject())
        {
            var path = ArgumentReader.PropertyPath(parent, property.Name);
            if (!fields.Contains(property.Name, StringComparer.OrdinalIgnoreCase))
            {
                if (allowExtra)
                    continue;
                // Expected lists every accepted name, and Actual is the offending key serialized
                // as a JSON string.
                return new ArgumentValidationError
                {
                    Code = "unknown", Path = path, Expected = string.Join(", ", fields),
                    Actual = JsonSerializer.Serialize(property.Name),
                    Message = path + " is not a supported " + domain + " argument.",
                    Hint = "Use the selected capability's argumentSchema for accepted property names."
                };
            }
            if (!seen.Add(property.Name))
                return new ArgumentValidationError
                {
                    Code = "duplicate", Path = path,
                    Expected = "one case-insensitive property with this name",
                    Actual = "duplicate property",
                    Message = path + " is supplied more than once. Remove the duplicate property."
                };
        }
        return null;
    }

    internal static ArgumentValidationError? ValidateSaveFields(
        JsonElement arguments, bool definition) =>
        ValidateSaveFieldsCore(arguments, definition, false);

    internal static ArgumentValidationError? ValidateCofSaveFields(
        JsonElement arguments, bool definition) =>
        ValidateSaveFieldsCore(arguments, definition, true);

    /// <summary>
    /// Runs the envelope check first, then type-checks each supplied value. A value that is JSON
    /// null always passes, which leaves the saved setting unchanged.
    /// </summary>
    private static ArgumentValidationError? ValidateSaveFieldsCore(
        JsonElement arguments, bool definition, bool isCof)
    {
        var fields = (isCof ? CofNameFields : NameFields).Concat(ScoringFields)
            .Concat(definition ? DefinitionFields : Array.Empty<string>()).ToArray();
        var error = ValidateObject(arguments, fields, "arguments", domain: isCof ? "COF" : "LOF");
        // An omitted object has no properties left to type-check.
        if (error != null || arguments.ValueKind == JsonValueKind.Undefined)
            return error;
        var source = Find(arguments, "peakSourceNames");
        // True only when peakSourceNames is present and holds an array. Then sourceNames is
        // skipped entirely: {"peakSourceNames":[],"sourceNames":"x"} passes, but with
        // "peakSourceNames":null the string sourceNames is rejected.
        var effectiveSource = source?.Value.ValueKind == JsonValueKind.Array;
        foreach (var property in arguments.EnumerateObject())
        {
            // Null is skipped before every other check, including the array checks for sources and
            // classes.
            if (property.Value.ValueKind == JsonValueKind.Null)
                continue;
            var path = ArgumentReader.PropertyPath("arguments", property.Name);
            if (BooleanFields.Contains(property.Name, StringComparer.OrdinalIgnoreCase)
                && !bool.TryParse(property.Value.ToString(), out _))
                return ArgumentReader.WrongType(path,
                    "boolean or parseable boolean text; null leaves the saved value unchanged",
                    property.Value);
            if (NumericFields.Contains(property.Name, StringComparer.OrdinalIgnoreCase)
                && !Numeric(property.Value))
                return ArgumentReader.WrongType(path,
                    "number or invariant floating-point text; null leaves the saved value unchanged",
                    property.Value);
            // This skip has to come before the array check below, so that an overridden
            // sourceNames is never type-checked.
            if (string.Equals(property.Name, "sourceNames", StringComparison.OrdinalIgnoreCase)
                && effectiveSource)
                continue;
            if ((string.Equals(property.Name, "sourceNames", StringComparison.OrdinalIgnoreCase)
                || string.Equals(property.Name, "peakSourceNames", StringComparison.OrdinalIgnoreCase))
                && property.Value.ValueKind != JsonValueKind.Array)
                return ArgumentReader.WrongType(path,
                    "array of source values converted by the existing owner", property.Value);
            // Text fields such as comment or fieldName get no content check here; any JSON value
            // passes.
            if (!string.Equals(property.Name, "classes", StringComparison.OrdinalIgnoreCase))
                continue;
            if (property.Value.ValueKind != JsonValueKind.Array)
                return ArgumentReader.WrongType(path, "array of scoring row objects", property.Value);
            // An empty array passes with no rows. A non-object row fails as wrong type, and the
            // index is appended in brackets to the reported path.
            var index = 0;
            foreach (var row in property.Value.EnumerateArray())
            {
                var rowPath = path + "[" + index++ + "]";
                error = ValidateObject(row, ClassFields, rowPath, true);
                if (error != null)
                    return error;
                // Only score, breaker and amount are checked. A null row value passes, and class
                // and label accept any JSON value.
                foreach (var field in row.EnumerateObject())
                    if (ClassNumericFields.Contains(field.Name, StringComparer.OrdinalIgnoreCase)
                        && field.Value.ValueKind != JsonValueKind.Null
                        && !Numeric(field.Value))
                        return ArgumentReader.WrongType(
                            ArgumentReader.PropertyPath(rowPath, field.Name),
                            "number or invariant floating-point text", field.Value);
            }
        }
        return null;
    }

    /// <summary>
    /// A JSON number passes if it fits a double; any other kind passes if its ToString text parses
    /// as an invariant float. "1e3" and "NaN" pass, "1,5" fails because thousands separators are
    /// not allowed, and true fails because its text is "True".
    /// </summary>
    private static bool Numeric(JsonElement value) =>
        (value.ValueKind == JsonValueKind.Number && value.TryGetDouble(out _))
        || double.TryParse(value.ToString(), NumberStyles.Float, CultureInfo.InvariantCulture,
            out _);

    /// <summary>
    /// Only rejects unknown or duplicate keys. The range values themselves are checked by the
    /// caller, which reports problems through RangeFailure.
    /// </summary>
    internal static ArgumentValidationError? ValidateRangeEnvelope(JsonElement arguments) =>
        ValidateObject(arguments,
            NameFields.Concat(RangeFields).ToArray(), "arguments");

    internal static ArgumentValidationError? ValidateCofRangeEnvelope(JsonElement arguments) =>
        ValidateObject(arguments,
            CofNameFields.Concat(RangeFields).ToArray(), "arguments", domain: "COF");

    /// <summary>
    /// Reports on the member that was actually used. The primary is kept if it is numeric;
    /// otherwise the alias is used if present; otherwise the primary, which may be null. For
    /// {"min":"abc","minimum":"x"} the path ends in minimum. For {"min":"abc"} it ends in min. For
    /// {} the code is missing.
    /// </summary>
    internal static ArgumentValidationError RangeFailure(
        JsonElement arguments, string primary, string alias, string message, string expected,
        bool invalidValue = false)
    {
        var value = Find(arguments, primary);
        // A null primary fails Numeric, because its ToString is empty, so it also falls through to
        // the alias.
        value = value is not null && Numeric(value.Value.Value) ? value : Find(arguments, alias) ?? value;
        // The path keeps the key's spelling as supplied. String values are reported as JSON-quoted
        // text and other kinds as raw JSON.
        return new ArgumentValidationError
        {
            Code = value == null ? "missing" : invalidValue ? "invalidValue" : "wrongType",
            Path = ArgumentReader.PropertyPath("arguments", value?.Name ?? primary),
            Expected = expected,
            Actual = value == null ? "missing"
                : value.Value.Value.ValueKind == JsonValueKind.String
                    ? JsonSerializer.Serialize(value.Value.Value.GetString())
                    : value.Value.Value.GetRawText(),
            Message = message,
            Hint = primary + " takes precedence only when it converts successfully; otherwise "
                + alias + " is tried."
        };
    }

    /// <summary>
    /// Name rules and the name alias order come from AssetAnalysisNameArguments; only the "lof" or
    /// "cof" kind is chosen here.
    /// </summary>
    public static ArgumentValidationError? ValidateName(JsonElement arguments, out string name) =>
        AssetAnalysisNameArguments.ValidateName(arguments, "lof", out name);

    public static ArgumentValidationError? ValidateCofName(
        JsonElement arguments, out string name) =>
        AssetAnalysisNameArguments.ValidateName(arguments, "cof", out name);

    /// <summary>
    /// Returns null for any exception whose Data has no ArgumentValidationError under this key, for
    /// example one not thrown by ThrowIfInvalid.
    /// </summary>
    public static ArgumentValidationError? GetDiagnostic(Exception exception) =>
        exception.Data[typeof(ArgumentValidationError)] as ArgumentValidationError;

    /// <summary>
    /// messageOverride changes only the exception text. The full error, with its own Message, is
    /// still attached under the Type key for GetDiagnostic.
    /// </summary>
    public static void ThrowIfInvalid(
        ArgumentValidationError? validation, string? messageOverride = null)
    {
        if (validation == null)
            return;
        var exception = new InvalidOperationException(messageOverride ?? validation.Message);
        exception.Data[typeof(ArgumentValidationError)] = validation;
        throw exception;
    }

    /// <summary>
    /// Returns the first case-insensitive match in document order, or null for a non-object. Once
    /// ValidateObject has rejected duplicates, at most one key can match.
    /// </summary>
    private static JsonProperty? Find(JsonElement arguments, string name)
    {
        if (arguments.ValueKind != JsonValueKind.Object)
            return null;
        foreach (var property in arguments.EnumerateObject())
            if (string.Equals(property.Name, name, StringComparison.OrdinalIgnoreCase))
                return property;
        return null;
    }

    /// <summary>
    /// The delete schema is the name schema unchanged. For a run, top-level members are copied,
    /// usePeakValue is added, and patternProperties is rebuilt from every key. GetProperty throws
    /// if the name schema has no properties member.
    /// </summary>
    private static JsonElement BuildSchema(bool forRun, bool isCof = false)
    {
        var nameSchema = AssetAnalysisNameArguments.GetNameSchema(isCof ? "cof" : "lof");
        if (!forRun)
            return nameSchema;
        var root = nameSchema.EnumerateObject()
            .ToDictionary(property => property.Name, property => (object)property.Value);
        var properties = nameSchema.GetProperty("properties").EnumerateObject()
            .ToDictionary(property => property.Name, property => (object)property.Value);
        properties["usePeakValue"] = new
        {
            description = "Known provider-example member ignored by the existing runner. Its entire value remains opaque; it does not override the native definition's settings."
        };
        root["properties"] = properties;
        // Replaces any patternProperties from the name schema, with one CasePattern entry per
        // property, usePeakValue included.
        root["patternProperties"] =
            properties.ToDictionary(pair => CasePattern(pair.Key), pair => pair.Value);
        return JsonSerializer.SerializeToElement(root);
    }

    private static string CasePattern(string name) =>
        AssetAnalysisNameArguments.CasePattern(name);

    /// <summary>
    /// Wraps a schema under the key's pattern, so the conditions in allOf apply to the key in any
    /// spelling that pattern matches.
    /// </summary>
    private static object NameProperty(string name, object schema) =>
        new { patternProperties = new Dictionary<string, object> { [CasePattern(name)] = schema } };

    /// <summary>
    /// Starts from a copy of the delete schema, then adds typed entries for the scoring fields and,
    /// for definitions, the definition fields. The result is a patch schema in which every added
    /// member is optional.
    /// </summary>
    private static JsonElement BuildSaveSchema(bool definition, bool isCof = false)
    {
        var textSchema = new
        {
            description = "Optional value converted through JSON ToString, including objects/arrays and null (empty string). Existing spelling is retained."
        };
        var numericSchema = new
        {
            type = new[] { "number", "string", "null" },
            description = "Optional JSON number or invariant NumberStyles.Float text (including NaN/Infinity). Null leaves the saved value unchanged. Integer fields truncate toward zero; float fields use the existing cast. No new finite-value or range policy."
        };
        var booleanSchema = new
        {
            type = new[] { "boolean", "string", "null" },
            description = "Optional boolean or case-insensitive Boolean.TryParse text with surrounding whitespace. Null leaves the saved value unchanged."
        };
        var root = JsonSerializer.SerializeToElement(isCof ? CofDeleteSchema : DeleteSchema)
            .EnumerateObject().ToDictionary(property => property.Name, property => (object)property.Value);
        var required = JsonSerializer.SerializeToElement(isCof ? CofDeleteSchema : DeleteSchema)
            .GetProperty("properties").EnumerateObject()
            .ToDictionary(property => property.Name, property => (object)property.Value);
        // This is the same dictionary as required, not a copy, so the additions below land in the
        // properties copied from the delete schema.
        var properties = required;
        // Exact-case Contains is enough here because the keys come from this class's own arrays.
        // classes first receives the text schema and is replaced just below.
        foreach (var field in ScoringFields.Concat(definition ? DefinitionFields : Array.Empty<string>()))
            properties[field] = BooleanFields.Contains(field) ? booleanSchema
                : NumericFields.Contains(field) ? numericSchema : textSchema;
        var rowNumericSchema = new
        {
            type = new[] { "number", "string", "null" },
            description = "JSON number or invariant NumberStyles.Float text (including NaN/Infinity); score uses the existing float cast. Omitted/null leaves the freshly created row's native default, not a value from the old class list."
        };
        var rowProperties = ClassFields.ToDictionary(field => field,
            field => ClassNumericFields.Contains(field) ? (object)rowNumericSchema : textSchema);
        properties["classes"] = new
        {
            type = new[] { "array", "null" },
            items = new
            {
                type = "object",
                additionalProperties = true,
                properties = rowProperties,
                patternProperties = rowProperties.ToDictionary(pair => CasePattern(pair.Key), pair => pair.Value)
            },
            description = "Omitted/null preserves classes; a supplied array replaces the entire class list, and an empty array clears it. Row members are optional; extra native members are ignored. Owned duplicate names are rejected case-insensitively. Native ID and sequence are assigned by the owner."
        };
        if (definition)
        {
            // Shared by peakSourceNames and the conditional sourceNames rule, so both accept an
            // array or null.
            var sourceSchema = new
            {
                type = new[] { "array", "null" },
                items = new
                {
                    description = "Arbitrary JSON value converted through the owner's ToString; blank entries dropped, then trimmed and deduplicated case-insensitively."
                }
            };
            properties["sourceNames"] = new
            {
                description = "Source values, used only when peakSourceNames is not an array; an effective peakSourceNames array overrides this entire value."
            };
            properties["peakSourceNames"] = sourceSchema;
            properties["cofType"] = new
            {
                description = "Optional arbitrary JSON ToString. Blank/null preserves saved value; defined ordinals/normalized names convert to COFType, otherwise fallback Attribute."
            };
            properties["scope"] = new
            {
                description = "Optional arbitrary JSON ToString. Blank/null preserves saved value; defined ordinals/normalized names convert to RiskScope, otherwise fallback All."
            };
            // Assumes the delete schema has an allOf array; GetProperty throws otherwise.
            var allOf = JsonSerializer.SerializeToElement(isCof ? CofDeleteSchema : DeleteSchema).GetProperty("allOf")
                .EnumerateArray().Select(value => (object)value).ToList();
            // Mirrors the effectiveSource rule in ValidateSaveFieldsCore. sourceNames must be an
            // array or null only when no peakSourceNames key holds an array.
            allOf.Add(new
            {
                @if = new { not = new { anyOf = new object[] { HasArray("peakSourceNames") } } },
                then = NameProperty("sourceNames", sourceSchema)
            });
            root["allOf"] = allOf;
        }
        root["properties"] = properties;
        root["patternProperties"] = properties.ToDictionary(pair => CasePattern(pair.Key), pair => pair.Value);
        root["description"] = (isCof ? "COF" : "LOF")
            + " save patch; case-insensitive keys and existing name alias precedence. Name safety and native readiness/existing definition checks precede payload checks. Existing conversion owners apply supplied fields; approval and prepared execution remain authoritative.";
        return JsonSerializer.SerializeToElement(root);
    }

    /// <summary>
    /// True when at least one key matching the name holds an array. The inner pattern schema
    /// succeeds when every matching key is a non-array, which includes having no matching key, and
    /// the outer not inverts that.
    /// </summary>
    private static object HasArray(string name) =>
        new { not = NameProperty(name, new { not = new { type = "array" } }) };

    /// <summary>
    /// Each range key gets a description-only schema with no type. Type checking of the chosen
    /// value is left to the caller's conversion.
    /// </summary>
    private static JsonElement BuildRangeSchema(bool isCof = false)
    {
        var root = JsonSerializer.SerializeToElement(isCof ? CofDeleteSchema : DeleteSchema)
            .EnumerateObject().ToDictionary(property => property.Name, property => (object)property.Value);
        var properties = JsonSerializer.SerializeToElement(isCof ? CofDeleteSchema : DeleteSchema)
            .GetProperty("properties").EnumerateObject()
            .ToDictionary(property => property.Name, property => (object)property.Value);
        foreach (var field in RangeFields)
            properties[field] = new
            {
                description = "JSON number or invariant NumberStyles.Float text when selected. Null/blank/unparseable canonical values fall back to the alias; shadowed values are ignored. No new finite-value policy."
            };
        var allOf = JsonSerializer.SerializeToElement(isCof ? CofDeleteSchema : DeleteSchema).GetProperty("allOf")
            .EnumerateArray().Select(value => (object)value).ToList();
        // NameProperty(name, false) fails when a matching key exists, so its negation requires the
        // key. The anyOf then requires min or minimum, max or maximum, and classCount or classes.
        foreach (var pair in new[] { new[] { "min", "minimum" }, new[] { "max", "maximum" },
            new[] { "classCount", "classes" } })
            allOf.Add(new
            {
                anyOf = pair.Select(name => new { not = NameProperty(name, false) }).ToArray()
            });
        root["properties"] = properties;
        root["patternProperties"] = properties.ToDictionary(pair => CasePattern(pair.Key), pair => pair.Value);
        root["allOf"] = allOf;
        // Besides the key rules, this description documents the precedence that RangeFailure
        // reports in its hint.
        root["description"] = (isCof ? "COF" : "LOF")
            + " scoring range. Conversion precedence: min then minimum, max then maximum, classCount then classes. Existing definition must use non-unique scoring. Owner rejects min >= max. Count casts to Int32, permits a difference of at most 1e-7 from the cast value, then requires at least two; there is no added upper cap. Native class generation, readiness, definition lookup and approval remain authoritative.";
        return JsonSerializer.SerializeToElement(root);
    }
}
