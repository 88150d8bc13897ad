/*
 * Decides, for each capability ID of the secondary-reader routes, which argument properties are
 * accepted, checks a JSON arguments object against those rules, and publishes a matching JSON
 * Schema. Fields turns an ID into an allowed-name list built from the static arrays at the bottom.
 * ValidateEnvelope checks the object's shape, unknown or duplicate names and the routing fields.
 * ValidatePayload reads properties directly, so it relies on an object that ValidateEnvelope has
 * already accepted. Both ValidateName and DatasetIdPath follow one analysis-name precedence, and
 * BuildSchema restates it as schema clauses; BuildSchema's results are cached once in Schemas.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Linq;
using AquaTwinAPI.ApiSurface.Arguments;

namespace AquaTwinAPI.Domain.SecondaryData;

/// <summary>Authoritative method-specific argument schemas for the secondary-reader route family.</summary>
internal static class SecondaryReadArguments
{
    /// <summary>
    /// Root prefix for every error path reported by the validators below.
    /// </summary>
    private const string Root = "arguments";
    /// <summary>
    /// Hint passed only with assetId string errors, so the message steers callers away from sending
    /// IDs as JSON numbers, which would drop leading zeros.
    /// </summary>
    private const string ExactIdHint = "Preserve the exact asset ID, including leading zeros, as a quoted string.";

    /// <summary>
    /// The updateContext capability gets a small inline schema built on each call, because Fields
    /// returns null for it and it has no entry in Schemas. Any other ID is looked up in the cached
    /// Schemas. An unknown ID yields null.
    /// </summary>
    internal static JsonElement? GetSchema(string capabilityId) =>
        capabilityId == "asset.risk.updateContext.read"
            ? JsonSerializer.SerializeToElement(new { type = "object", properties = new { datasetId = new { type = "string", minLength = 1 } }, required = new[] { "datasetId" }, additionalProperties = false })
            : Schemas.TryGetValue(capabilityId, out var schema) ? schema : null;

    /// <summary>
    /// Returns the allowed property names for a capability, or null when the capability is not
    /// handled here; both validators then skip all checks. The two score reads extend Rows with
    /// their own score property. Other semantic-family IDs fall back to Registry for catalogs and
    /// to Rows for everything else.
    /// </summary>
    private static string[]? Fields(string capabilityId) => capabilityId switch
    {
        "asset.secondaryRegistry.read" => Registry,
        "asset.secondaryMetadata.read" => Metadata,
        "asset.secondaryRows.read" => Rows,
        "asset.secondaryAggregate.read" => Aggregate,
        "asset.inspection.defectScore.read" => Rows.Concat(["defectScore"]).ToArray(),
        "asset.inspection.pipeInspectionScore.read" => Rows.Concat(["pipeInspectionScore"]).ToArray(),
        _ when SemanticFamily(capabilityId) is not null => IsCatalog(capabilityId) ? Registry : Rows,
        _ => null
    };

    /// <summary>
    /// Catalog reads accept only the registry field set; they match property names exactly and
    /// treat datasetType and datasetId as optional filters.
    /// </summary>
    private static bool IsCatalog(string id) => id is "asset.secondaryRegistry.read" or "asset.inspection.catalog.read" or "asset.lof.catalog.read" or "asset.cof.catalog.read" or "asset.risk.catalog.read" or "asset.rehab.catalog.read";

    /// <summary>
    /// Maps a semantic read to its fixed dataset family. A non-null result makes ValidatePayload
    /// skip datasetType and makes the schema describe datasetType as ignored.
    /// </summary>
    private static string? SemanticFamily(string id) => id switch
    {
        "asset.inspection.catalog.read" or "asset.inspection.summary.read" or "asset.inspection.current.read" or "asset.inspection.rows.read" or "asset.inspection.draftRehab.read" or "asset.inspection.defectScore.read" or "asset.inspection.pipeInspectionScore.read" => "inspection",
        "asset.lof.catalog.read" or "asset.lof.definition.read" or "asset.lof.classes.read" or "asset.lof.result.read" => "lof",
        "asset.cof.catalog.read" or "asset.cof.definition.read" or "asset.cof.classes.read" or "asset.cof.result.read" => "cof",
        "asset.risk.catalog.read" or "asset.risk.definition.read" or "asset.risk.matrix.read" or "asset.risk.components.read" or "asset.risk.result.read" or "asset.risk.assetBuildUp.read" or "asset.risk.current.read" => "risk",
        "asset.rehab.catalog.read" or "asset.rehab.diagram.read" or "asset.rehab.result.read" or "asset.rehab.trace.read" or "asset.rehab.path.explain" => "rehab",
        _ => null
    };

    /// <summary>
    /// Table name that a semantic read is pinned to. In the schema, a supplied nonblank table must
    /// then equal this name, case-insensitively and after trimming.
    /// </summary>
    private static string? FixedTable(string id) => id switch
    {
        "asset.inspection.rows.read" or "asset.inspection.pipeInspectionScore.read" => "inspection",
        "asset.inspection.draftRehab.read" => "draftRehab",
        "asset.inspection.defectScore.read" => "defect",
        "asset.lof.definition.read" or "asset.cof.definition.read" or "asset.risk.definition.read" => "definition",
        "asset.lof.classes.read" or "asset.cof.classes.read" => "classes",
        "asset.lof.result.read" or "asset.cof.result.read" or "asset.risk.result.read" or "asset.rehab.result.read" => "result",
        "asset.risk.matrix.read" => "matrix",
        "asset.risk.components.read" => "components",
        "asset.risk.assetBuildUp.read" or "asset.risk.current.read" => "assetBuildUp",
        "asset.rehab.diagram.read" => "diagram",
        "asset.rehab.trace.read" => "trace",
        "asset.rehab.path.explain" => "path",
        _ => null
    };

    /// <summary>
    /// Single active-row reads; several row-paging and selection properties are documented as
    /// ignored for them.
    /// </summary>
    private static bool IsSpecialized(string id) => id is "asset.risk.current.read" or "asset.inspection.current.read" or "asset.inspection.summary.read";
    /// <summary>
    /// These reads, plus the path explanation, must name one asset, so assetId becomes required in
    /// both validation and schema.
    /// </summary>
    private static bool RequiresAsset(string id) => IsSpecialized(id) || id == "asset.rehab.path.explain";

    /// <summary>
    /// The is-pattern covers the whole list of names, so the result is true only for a specialized
    /// ID combined with one of these names. Validation skips them and the schema replaces their
    /// descriptions.
    /// </summary>
    private static bool IgnoredBySpecializedReader(string id, string name) =>
        IsSpecialized(id) && name is "fields" or "activeOnly" or "includeInactive" or "includeMetadata" or "offset" or "limit" or "inspectionId" or "conditionId" or "mediaType";

    /// <summary>
    /// First validation pass. It checks that arguments is an object, then checks property names,
    /// then the routing strings. It returns the first error found, or null.
    /// </summary>
    internal static ArgumentValidationError? ValidateEnvelope(string capabilityId, JsonElement arguments)
    {
        var fields = Fields(capabilityId);
        // Capabilities without a field list are not validated here at all.
        if (fields is null) return null;
        if (arguments.ValueKind != JsonValueKind.Object) return ArgumentReader.WrongType(Root, "JSON object", arguments);
        // Keyed by normalized name, so two spellings that normalize to the same name count as one
        // property.
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var property in arguments.EnumerateObject())
        {
            // Outside catalogs, any case variant of datasetId or a name alias is folded to its
            // canonical spelling. For example, RISKNAME becomes riskName and passes the ordinal
            // membership test. Every other property must match its listed spelling exactly.
            // Catalog reads fold nothing.
            var normalized = IsCatalog(capabilityId) ? property.Name : NameFields.FirstOrDefault(n => string.Equals(n, property.Name, StringComparison.OrdinalIgnoreCase)) ?? property.Name;
            var path = ArgumentReader.PropertyPath(Root, property.Name);
            // After folding, "name" and "NAME" together are rejected as a duplicate, even though
            // JSON sees two different keys.
            if (!seen.Add(normalized)) return new() { Code = "duplicate", Path = path, Expected = "one property with this name", Actual = "duplicate property", Message = $"{path} is supplied more than once. Remove the duplicate property." };
            if (!fields.Contains(normalized, StringComparer.Ordinal)) return new() { Code = "unknown", Path = path, Expected = "a supported property", Actual = property.Value.ValueKind.ToString().ToLowerInvariant(), Message = $"{path} is not a supported field. Use the selected capability's argumentSchema for accepted property names." };
        }
        // The routing strings are checked in this order, and the first error stops the rest.
        var routeError = ArgumentReader.String(arguments, "projectPath", Root)
            ?? ArgumentReader.String(arguments, "assetCategory", Root)
            ?? ArgumentReader.String(arguments, "activeInspectionName", Root);
        // projectType is validated only when no earlier routing error exists and assetCategory is
        // missing, non-string or blank. A nonblank assetCategory such as "Sewer" makes projectType
        // ignored, matching the schema's if/else clause.
        return routeError is not null || (arguments.TryGetProperty("assetCategory", out var rawCategory) && rawCategory.ValueKind == JsonValueKind.String && !string.IsNullOrWhiteSpace(rawCategory.GetString()))
            ? routeError
            : ArgumentReader.String(arguments, "projectType", Root);
    }

    /// <summary>
    /// Second validation pass over property values. It checks strings, booleans, Int32s, record
    /// keys, the analysis name, string arrays, filters and metrics, in that order. It returns the
    /// first error.
    /// </summary>
    internal static ArgumentValidationError? ValidatePayload(string capabilityId, JsonElement arguments)
    {
        var fields = Fields(capabilityId);
        if (fields is null) return null;
        // Used both to skip datasetType and as the family override in ValidateName.
        var semanticFamily = SemanticFamily(capabilityId);
        foreach (var name in new[] { "assetDomain", "assetType", "datasetType", "table", "assetId", "viewMode", "mediaType", "scanMode" })
        {
            // A name is checked only if the capability allows it. datasetType is skipped for
            // semantic reads because their family is fixed, and specialized readers skip their
            // ignored names.
            if (!fields.Contains(name, StringComparer.Ordinal) || (semanticFamily is not null && name == "datasetType") || IgnoredBySpecializedReader(capabilityId, name)) continue;
            // datasetType is required for non-catalog reads; this applies only to generic ones,
            // since semantic reads skipped it above. assetId is required only where RequiresAsset
            // holds.
            if (ArgumentReader.String(arguments, name, Root, required: (name == "datasetType" && !IsCatalog(capabilityId)) || (name == "assetId" && RequiresAsset(capabilityId)), name == "assetId" ? ExactIdHint : null) is { } e) return e;
        }
        foreach (var name in new[] { "includeInactive", "activeOnly", "includeMetadata" })
            if (fields.Contains(name, StringComparer.Ordinal) && !IgnoredBySpecializedReader(capabilityId, name) && ArgumentReader.OptionalBoolean(arguments, name, Root) is { } e) return e;
        foreach (var name in new[] { "offset", "limit", "maxRows", "maxGroups" })
            if (fields.Contains(name, StringComparer.Ordinal) && !IgnoredBySpecializedReader(capabilityId, name) && ArgumentReader.OptionalInt32(arguments, name, Root) is { } e) return e;
        // Record keys accept either a JSON integer or a string, both within signed 64-bit range.
        // Absent or null means no constraint.
        foreach (var name in new[] { "inspectionId", "conditionId" })
        {
            if (!fields.Contains(name, StringComparer.Ordinal) || IgnoredBySpecializedReader(capabilityId, name) || !arguments.TryGetProperty(name, out var value) || value.ValueKind == JsonValueKind.Null) continue;
            // long.TryParse uses the current culture's integer rules, so a string such as " -42 "
            // is accepted, while a number like 1.5 fails TryGetInt64 and is rejected.
            if ((value.ValueKind == JsonValueKind.Number && value.TryGetInt64(out _)) || (value.ValueKind == JsonValueKind.String && long.TryParse(value.GetString(), out _))) continue;
            return ArgumentReader.WrongType(ArgumentReader.PropertyPath(Root, name), "64-bit integer or parseable integer string", value, "Numeric record keys retain the existing signed Int64 conversion; asset IDs remain strings.");
        }
        // Catalogs treat datasetId as a plain optional string. Other reads check whichever name
        // property wins the precedence, with the semantic family taking the place of datasetType.
        if ((IsCatalog(capabilityId) ? ArgumentReader.String(arguments, "datasetId", Root) : ValidateName(arguments, semanticFamily)) is { } nameError) return nameError;
        foreach (var name in new[] { "fields", "additionalFields", "groupBy" })
            if (fields.Contains(name, StringComparer.Ordinal) && !IgnoredBySpecializedReader(capabilityId, name) && ArgumentReader.StringArray(arguments, name, Root) is { } e) return e;
        // Filters are checked only when the capability allows them, and metrics only after filters
        // pass. Registry and metadata reads allow neither. Aggregate reads allow both.
        return !fields.Contains("filters", StringComparer.Ordinal) ? null : ValidateItems(arguments, "filters", FilterFields, "field", "operator") ?? (fields.Contains("metrics", StringComparer.Ordinal) ? ValidateItems(arguments, "metrics", MetricFields, "op") : null);
    }

    /// <summary>
    /// Validates an optional array of small objects whose member names come from fields. Members
    /// listed in required must be present.
    /// </summary>
    private static ArgumentValidationError? ValidateItems(JsonElement arguments, string name, string[] fields, params string[] required)
    {
        // An absent array is valid; a present non-array is a type error.
        if (!arguments.TryGetProperty(name, out var array)) return null;
        var path = ArgumentReader.PropertyPath(Root, name);
        if (array.ValueKind != JsonValueKind.Array) return ArgumentReader.WrongType(path, "array", array);
        var index = 0;
        foreach (var item in array.EnumerateArray())
        {
            // The index is increased as the path is built, so the first item is reported as [0].
            var itemPath = $"{path}[{index++}]";
            // Shape and member-name checks for each item are delegated to ArgumentReader.Object
            // with the allowed member list.
            if (ArgumentReader.Object(item, itemPath, fields) is { } e) return e;
            // Every member except value is checked as a string. value is left unchecked because
            // filter comparison values may be any JSON.
            foreach (var field in fields.Where(f => f != "value")) if (ArgumentReader.String(item, field, itemPath, required: required.Contains(field, StringComparer.Ordinal)) is { } itemError) return itemError;
        }
        return null;
    }

    /// <summary>
    /// Walks the name precedence and type-checks each present candidate until one is selected.
    /// Candidates after the selected one are never inspected, so a bad type there passes.
    /// </summary>
    private static ArgumentValidationError? ValidateName(JsonElement arguments, string? datasetType = null)
    {
        foreach (var key in NamePrecedence(arguments, datasetType))
        {
            // FindName matches case-insensitively, so a key such as "DatasetId" is found too.
            if (FindName(arguments, key) is not { } property) continue;
            var value = property.Value;
            // Objects and arrays are rejected; all scalars and null are allowed as analysis names.
            if (value.ValueKind is not (JsonValueKind.String or JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False or JsonValueKind.Null)) return ArgumentReader.WrongType(ArgumentReader.PropertyPath(Root, property.Name), "string, number, boolean or null analysis name", value);
            // A datasetId stops the walk only when usable, so a blank or null one falls through.
            // An alias or name stops it on any non-null value, which is why a blank riskName
            // shadows name.
            if ((key == "datasetId" ? UsableName(value) : value.ValueKind != JsonValueKind.Null)) break;
        }
        return null;
    }

    /// <summary>
    /// Reports the error path of the property that name resolution will use, keeping the caller's
    /// spelling of the key. When none qualifies, it returns the default datasetId path.
    /// </summary>
    internal static string DatasetIdPath(JsonElement arguments, string? datasetType = null)
    {
        // Unlike ValidateName, an alias here counts only when it is a scalar, so nulls, objects
        // and arrays fall through to the next key.
        foreach (var key in NamePrecedence(arguments, datasetType))
            if (FindName(arguments, key) is { } property && (key == "datasetId" ? UsableName(property.Value) : property.Value.ValueKind is JsonValueKind.String or JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False))
                return ArgumentReader.PropertyPath(Root, property.Name);
        return "arguments.datasetId";
    }

    /// <summary>
    /// Lazy sequence of name keys in precedence order: datasetId, then the alias of the family,
    /// then name.
    /// </summary>
    private static IEnumerable<string> NamePrecedence(JsonElement arguments, string? datasetType = null)
    {
        yield return "datasetId";
        // The explicit family wins. Otherwise the arguments' datasetType string is used, so
        // generic reads choose their alias from the request.
        datasetType ??= arguments.TryGetProperty("datasetType", out var t) && t.ValueKind == JsonValueKind.String ? t.GetString() : null;
        // Trimmed and lowercased, so " Risk " selects riskName. An unknown family adds no alias,
        // leaving datasetId then name.
        var alias = datasetType?.Trim().ToLowerInvariant() switch { "risk" => "riskName", "rehab" => "rehabName", "lof" => "lofName", "cof" => "cofName", "inspection" => "inspectionName", _ => null };
        if (alias is not null) yield return alias;
        yield return "name";
    }
    /// <summary>
    /// Returns the first property, in document order, whose key equals key ignoring case. Later
    /// case variants are not seen.
    /// </summary>
    private static JsonProperty? FindName(JsonElement arguments, string key)
    {
        foreach (var property in arguments.EnumerateObject()) if (string.Equals(property.Name, key, StringComparison.OrdinalIgnoreCase)) return property;
        return null;
    }
    /// <summary>
    /// Numbers and booleans always count as usable. A string counts only when it has a
    /// non-whitespace character.
    /// </summary>
    private static bool UsableName(JsonElement value) => value.ValueKind is JsonValueKind.Number or JsonValueKind.True or JsonValueKind.False || (value.ValueKind == JsonValueKind.String && !string.IsNullOrWhiteSpace(value.GetString()));
    /// <summary>
    /// Builds the full JSON Schema for one capability. It first describes every known property,
    /// then keeps only the names from Fields. It adds shared definitions and conditional clauses
    /// that restate the routing and name-precedence rules of the validators. Callers pass only IDs
    /// listed in Schemas, each of which has a field list.
    /// </summary>
    private static JsonElement BuildSchema(string capabilityId)
    {
        var catalog = IsCatalog(capabilityId);
        var semanticFamily = SemanticFamily(capabilityId);
        var fixedTable = FixedTable(capabilityId);
        var specializedReader = IsSpecialized(capabilityId);
        // Only the rehab diagram read forces metadata on; it also gets a default limit of 1 below.
        var includeMetadataMustBeTrue = capabilityId == "asset.rehab.diagram.read";
        // Describes every property any capability can use; the per-capability subset is picked
        // afterwards, so entries not in Fields never appear.
        var properties = new Dictionary<string, object>(StringComparer.Ordinal)
        {
            ["assetDomain"] = OptionalString("Requested domain; omitted/null/blank retains the existing active-domain resolution."),
            ["assetType"] = OptionalString("Registered asset type name or its existing numeric-string form. Omitted/null/blank retains native resolution."),
            ["datasetType"] = semanticFamily is not null ? new { description = $"This semantic read fixes datasetType to {semanticFamily}; supplied datasetType is ignored." } : catalog ? OptionalString("Optional dataset-family filter; existing service normalization/aliases are retained.") : RequiredString("Dataset family. Existing service normalization/aliases are retained; no native family list is duplicated here."),
            ["datasetId"] = catalog ? OptionalString("Optional exact catalog dataset ID, trimmed. Registry does not use analysis name aliases.") : Ref("selectedName"),
            ["table"] = fixedTable is not null ? new { type = new[] { "string", "null" }, @if = new { type = "string", pattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]" }, then = new { pattern = $"^[\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]*{CaseText(fixedTable)}[\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]*$(?![\\s\\S])" }, description = $"Fixed to {fixedTable}. Omitted/null/blank uses the fixed table; a supplied nonblank string must match case-insensitively after trimming." } : OptionalString(catalog ? "Optional table filter; omitted/null/blank keeps all applicable registry tables. Existing aliases are resolved by the service." : "Table name. Omitted/null/blank uses the existing dataset-specific default (inspection: inspection; LOF/COF: definition; Risk: result; Rehab: definition). Feature defaults and aliases are discovered through registry and resolved by the service."),
            ["projectPath"] = OptionalString("Existing standalone project route. Omitted/null/blank retains current routing behavior."),
            ["assetCategory"] = OptionalString("Standalone project category; a nonblank value takes precedence over projectType."),
            ["projectType"] = new { description = "Supported assetCategory alias. Ignored when assetCategory is nonblank; otherwise a nullable string, trimmed before routing." },
            ["activeInspectionName"] = OptionalString("Existing standalone active-inspection route; omitted/null/blank retains the current default."),
            ["includeInactive"] = OptionalBoolean("Include inactive rows/datasets under the existing native meaning."),
            ["assetId"] = RequiresAsset(capabilityId) ? RequiredString("Preserve the exact asset ID, including leading zeros, as a quoted string. Existing whitespace trimming is retained.") : OptionalString("Preserve the exact asset ID, including leading zeros, as a quoted string. Existing whitespace trimming is retained. Omitted/null/blank means no single-ID constraint."),
            ["activeOnly"] = OptionalBoolean("Restrict to the existing active inspection selection."),
            ["includeMetadata"] = includeMetadataMustBeTrue ? new { type = new[] { "boolean", "null" }, @default = true, description = "Diagram metadata is always included; false/null/omission retains true. Supplied values must retain the existing boolean input form." } : OptionalBoolean("Include metadata with rows."),
            ["fields"] = StringArray("Explicit field projection; empty arrays retain native behavior. Names are trimmed; spelling/order are retained."),
            ["additionalFields"] = StringArray("Additional UI-visible projection fields; empty arrays retain native behavior."),
            ["groupBy"] = StringArray("Grouping fields, trimmed; empty arrays retain the existing ungrouped aggregate."),
            ["filters"] = new { type = "array", items = Ref("filter"), description = "Owned filter envelope; comparison values remain arbitrary JSON. Native operator/field meaning and source-wide-filter restrictions are unchanged." },
            ["metrics"] = new { type = "array", items = Ref("metric"), description = "Omitted/empty metrics retain the service's default count. Metric operation support and field requirements remain service-owned." },
            ["offset"] = OptionalInteger(0, "The service normalizes negative offsets to zero."),
            ["limit"] = OptionalInteger(includeMetadataMustBeTrue ? 1 : 0, "Nonpositive values mean unlimited; positive values are capped at 1000 by the existing service."),
            ["maxRows"] = OptionalInteger(0, "Omitted/null or nonpositive values retain the existing Int32.MaxValue scan bound; positive values pass through."),
            ["maxGroups"] = OptionalInteger(1000, "Nonpositive values use 1000; the existing service caps groups at 10000."),
            ["scanMode"] = OptionalString("Omitted/null/blank uses bounded. The service accepts bounded case-insensitively; other strings retain its existing not-ready outcome."),
            ["viewMode"] = OptionalString("Omitted/null/blank uses uiVisible. The service resolves uiVisible/raw case-insensitively, with existing explicit-fields precedence."),
            ["mediaType"] = OptionalString("Existing media filter; meanings/aliases remain service-owned."),
            ["inspectionId"] = Ref("recordKey"),
            ["conditionId"] = Ref("recordKey")
        };
        // Score properties are added for every capability, but only the two score reads list them
        // in Fields.
        foreach (var metric in new[] { "defectScore", "pipeInspectionScore" })
            properties[metric] = new { type = "integer", minimum = 1, maximum = 5, description = "Optional JSON Int32 score bucket 1–5; omission adds no score filter, explicit null is rejected. Native read appends the corresponding Score/PeakScore equality filter and retains existing source-wide filter handling." };
        // All alias names share one description. Their values are constrained only through the
        // precedence clauses added later.
        foreach (var name in Names) properties[name] = new { description = "Case-insensitive analysis name alias. Used only in the documented datasetId/family/name precedence; bypassed values are ignored." };
        // For specialized readers, the listed ignored Rows properties get a description-only
        // schema. This drops any type constraint, matching the validator, which skips them.
        foreach (var name in Rows.Where(name => IgnoredBySpecializedReader(capabilityId, name)))
            properties[name] = new { description = $"Ignored by this single active-row read; supplied values are not parsed. {(name == "activeOnly" ? "ActiveOnly is forced true." : name == "includeInactive" ? "IncludeInactive is forced false." : name == "offset" ? "Offset is forced zero." : name == "limit" ? "Limit is forced one." : name == "includeMetadata" ? "Metadata is always included." : name == "fields" ? "Explicit fields are absent; additionalFields and viewMode retain their existing meaning." : "No inspection/condition/media record constraint is sent.")}" };
        // The property list comes from Fields, so schema and validators accept the same names.
        var selectedProperties = Fields(capabilityId).ToDictionary(name => name, name => properties[name], StringComparer.Ordinal);
        // Shared definitions referenced through $ref; unused ones are removed below.
        var defs = new Dictionary<string, object>
        {
            ["selectedName"] = new { type = new[] { "string", "number", "boolean", "null" }, @if = new { type = "string", pattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]" }, then = new { not = new { pattern = "[<>:\"/\\\\|?*\\u0000-\\u001f]|\\.\\." } }, description = "Analysis names retain string spelling/whitespace, JSON numeric text and True/False boolean conversion. Null means absent. The effective nonblank name retains the existing catalog-ID file-segment rule. Blank names retain absence behavior except the LOF/COF requirement below. Case-insensitive keys use the first match; duplicate owned names are rejected by the reader." },
            ["recordKey"] = new { oneOf = new object[] { new { type = "integer", minimum = long.MinValue, maximum = long.MaxValue }, new { type = "string", description = "Must parse as a signed Int64 using the existing runtime-culture integer parser, including leading/trailing whitespace and a sign (range -9223372036854775808..9223372036854775807)." }, new { type = "null" } }, description = "Numeric native inspection/condition record key; omitted/null means absent. This conversion does not apply to asset IDs. JSON numbers must use whole integer notation." },
            ["filter"] = new { type = "object", additionalProperties = false, required = new[] { "field", "operator" }, properties = new { field = RequiredString("Field name, trimmed then resolved by the service."), @operator = RequiredString("Operator, trimmed then interpreted by the service."), value = new { description = "Any JSON value; primitives are retained and object/array contents become JSON text without inspecting their members." } } },
            ["metric"] = new { type = "object", additionalProperties = false, required = new[] { "op" }, properties = new { op = RequiredString("Metric operation, trimmed and interpreted by the service; no new operation policy."), field = OptionalString("Optional metric field; omission/null/blank means absent."), alias = OptionalString("Optional output alias; omission/null/blank retains the generated alias.") } }
        };
        // Specialized readers keep the scalar-or-null type but drop the conditional character and
        // ".." restriction on names.
        if (specializedReader) defs["selectedName"] = new { type = new[] { "string", "number", "boolean", "null" }, description = "Analysis names retain string spelling/whitespace, JSON numeric text and True/False boolean conversion. Null means absent. This specialized read passes the effective name to its existing service owner without adding the domain-row filename rule." };
        // Mirrors ValidateEnvelope. When assetCategory is present and nonblank, projectType is
        // unconstrained; otherwise projectType must be a string or null.
        var clauses = new List<object> { new { @if = new { properties = new { assetCategory = RequiredString("Nonblank primary route category.") }, required = new[] { "assetCategory" } }, then = true, @else = new { properties = new { projectType = OptionalString("Fallback route category.") } } } };
        // Required keys match ValidatePayload: none for catalogs, assetId for semantic reads that
        // need an asset, datasetType for generic reads.
        var schema = new Dictionary<string, object> { ["type"] = "object", ["properties"] = selectedProperties, ["required"] = catalog ? Array.Empty<string>() : semanticFamily is not null ? RequiresAsset(capabilityId) ? new[] { "assetId" } : Array.Empty<string>() : new[] { "datasetType" }, ["additionalProperties"] = false, ["$defs"] = defs, ["allOf"] = clauses };
        // Catalog properties use no $ref, so the whole $defs block is dropped.
        if (catalog) schema.Remove("$defs");
        else
        {
            // recordKey stays only for the generic rows read and non-specialized semantic reads,
            // whose inspectionId and conditionId still reference it.
            if (capabilityId != "asset.secondaryRows.read" && (semanticFamily is null || specializedReader)) defs.Remove("recordKey");
            if (capabilityId == "asset.secondaryMetadata.read") defs.Remove("filter");
            if (capabilityId != "asset.secondaryAggregate.read") defs.Remove("metric");
        }
        // Name precedence applies only outside catalogs.
        if (!catalog)
        {
            schema["description"] = $"{(semanticFamily is not null ? $"Semantic family is fixed to {semanticFamily}. " : string.Empty)}Name precedence: nonblank datasetId; otherwise matching riskName/rehabName/lofName/cofName/inspectionName; otherwise name. Null family aliases fall through, but a blank family string shadows name. Nonblank datasetId bypasses all aliases; other-family aliases are ignored. LOF/COF domain rows require a resolved nonblank identity; other families retain native active/singleton defaults.";
            // Each case variant of datasetId or an alias is admitted through a case-insensitive
            // pattern, so additionalProperties does not reject spellings that the validator folds.
            // Only datasetId is type-checked here.
            schema["patternProperties"] = NameFields.ToDictionary(CasePattern, name => (object)(name == "datasetId" ? Ref("selectedName") : new { description = "Case-insensitive known alias; its value is checked only when selected by name precedence." }), StringComparer.Ordinal);
            // Generic reads get a clause per family, selected by datasetType; a semantic read gets
            // one clause for its own family.
            var families = semanticFamily is null ? (string[])["risk", "rehab", "lof", "cof", "inspection"] : [semanticFamily];
            foreach (var family in families)
            {
                var name = family + "Name";
                // true makes the family condition always hold for semantic reads.
                var dataset = semanticFamily is null ? DatasetTypeSchema(family) : true;
                // When datasetId is not usable and the family applies, the family alias must be a
                // valid name. If that alias is null or absent, name must be valid too. This
                // mirrors the walk in ValidateName.
                clauses.Add(new { @if = All(new { not = UsableNameSchema("datasetId") }, dataset), then = new { allOf = new object[] { NamePropertySchema(name, Ref("selectedName")), new { @if = NullOrAbsentNameSchema(name), then = NamePropertySchema("name", Ref("selectedName")) } } } });
                // LOF and COF additionally require a resolved identity: a usable datasetId, a
                // usable alias, or a null or absent alias with a usable name. A blank alias string
                // satisfies none of these.
                if (family is "lof" or "cof") clauses.Add(new { @if = dataset, then = new { anyOf = new object[] { UsableNameSchema("datasetId"), UsableNameSchema(name), All(NullOrAbsentNameSchema(name), UsableNameSchema("name")) } } });
            }
            // A generic read whose datasetType matches no family validates name directly when
            // datasetId is not usable.
            if (semanticFamily is null) clauses.Add(new { @if = All(new { not = UsableNameSchema("datasetId") }, new { not = new { anyOf = families.Select(DatasetTypeSchema).ToArray() } }), then = NamePropertySchema("name", Ref("selectedName")) });
        }
        return JsonSerializer.SerializeToElement(schema);
    }
    /// <summary>
    /// Built as a dictionary because "$ref" cannot be a C# member name.
    /// </summary>
    private static object Ref(string name) => new Dictionary<string, object> { ["$ref"] = "#/$defs/" + name };
    /// <summary>
    /// The pattern is unanchored, so it only requires at least one non-whitespace character
    /// somewhere; "  a " passes and "   " fails.
    /// </summary>
    private static object RequiredString(string description) => new { type = "string", pattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]", description };
    private static object OptionalString(string description) => new { type = new[] { "string", "null" }, description };
    /// <summary>
    /// Nullable boolean whose documented default is false.
    /// </summary>
    private static object OptionalBoolean(string description) => new { type = new[] { "boolean", "null" }, @default = false, description = description + " Omitted/null uses false." };
    /// <summary>
    /// Nullable integer limited to the Int32 range, with the given default.
    /// </summary>
    private static object OptionalInteger(int @default, string description) => new { type = new[] { "integer", "null" }, minimum = int.MinValue, maximum = int.MaxValue, @default, description = description + " Supply a JSON Int32 without decimal/exponent notation; omitted/null uses the default." };
    /// <summary>
    /// Each array item must be a string with at least one non-whitespace character.
    /// </summary>
    private static object StringArray(string description) => new { type = "array", items = RequiredString("Nonempty field name; existing trimming is retained."), description };
    /// <summary>
    /// Builds a case-insensitive regex by hand, one bracket per character: "lof" becomes
    /// "[lL][oO][fF]".
    /// </summary>
    private static string CaseText(string name) => string.Concat(name.Select(c => "[" + char.ToLowerInvariant(c) + char.ToUpperInvariant(c) + "]"));
    /// <summary>
    /// The final lookahead rejects a trailing newline that $ alone would allow, so "name\n" does
    /// not match the "name" pattern.
    /// </summary>
    private static string CasePattern(string name) => "^" + CaseText(name) + "$(?![\\s\\S])";
    /// <summary>
    /// Applies value to every key matching key case-insensitively, and holds trivially when no such
    /// key exists.
    /// </summary>
    private static object NamePropertySchema(string key, object value) => new { patternProperties = new Dictionary<string, object> { [CasePattern(key)] = value } };
    /// <summary>
    /// Negates "every matching key is unusable". It holds only when some case variant is present
    /// with a usable value: a nonblank string, a number or a boolean.
    /// </summary>
    private static object UsableNameSchema(string key) => new { not = NamePropertySchema(key, new { not = new { anyOf = new object[] { new { type = "string", pattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]" }, new { type = "number" }, new { type = "boolean" } } } }) };
    /// <summary>
    /// Holds when the key is absent or every case variant is null.
    /// </summary>
    private static object NullOrAbsentNameSchema(string key) => NamePropertySchema(key, new { type = "null" });
    /// <summary>
    /// Matches a present datasetType equal to family, ignoring case and surrounding whitespace,
    /// like the trim-and-lowercase in NamePrecedence.
    /// </summary>
    private static object DatasetTypeSchema(string family) => new { properties = new { datasetType = new { type = "string", pattern = $"^[\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]*{CaseText(family)}[\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]*$(?![\\s\\S])" } }, required = new[] { "datasetType" } };
    private static object All(params object[] clauses) => new { allOf = clauses };
    /// <summary>
    /// Static field initializers run in textual order, so each array here must be declared after
    /// the arrays it spreads.
    /// </summary>
    private static readonly string[] Routing = ["projectPath", "assetCategory", "projectType", "activeInspectionName"];
    private static readonly string[] Common = [.. Routing, "assetDomain", "assetType", "datasetType", "datasetId", "table"];
    private static readonly string[] Names = ["name", "riskName", "rehabName", "lofName", "cofName", "inspectionName"];
    private static readonly string[] NameFields = ["datasetId", .. Names];
    /// <summary>
    /// Registry and catalog reads: the routing and common fields plus includeInactive, with no name
    /// aliases.
    /// </summary>
    private static readonly string[] Registry = [.. Common, "includeInactive"];
    private static readonly string[] Metadata = [.. Registry, .. Names];
    /// <summary>
    /// Rows extends Metadata, so every row read also accepts all name aliases and includeInactive.
    /// </summary>
    private static readonly string[] Rows = [.. Metadata, "assetId", "activeOnly", "filters", "fields", "offset", "limit", "includeMetadata", "additionalFields", "viewMode", "inspectionId", "conditionId", "mediaType"];
    /// <summary>
    /// Aggregate builds on Common rather than Registry, so it has no includeInactive.
    /// </summary>
    private static readonly string[] Aggregate = [.. Common, .. Names, "filters", "groupBy", "metrics", "scanMode", "maxRows", "maxGroups"];
    private static readonly string[] FilterFields = ["field", "operator", "value"];
    private static readonly string[] MetricFields = ["op", "field", "alias"];
    /// <summary>
    /// Must stay the last static field: building it calls BuildSchema, which reads the arrays
    /// above, and any array declared after it would still be null at that point.
    /// </summary>
    private static readonly IReadOnlyDictionary<string, JsonElement> Schemas = new[]
    {
        "asset.secondaryRegistry.read","asset.secondaryMetadata.read","asset.secondaryRows.read","asset.secondaryAggregate.read",
        "asset.inspection.catalog.read","asset.inspection.summary.read","asset.inspection.current.read","asset.inspection.rows.read","asset.inspection.draftRehab.read","asset.inspection.defectScore.read","asset.inspection.pipeInspectionScore.read",
        "asset.lof.catalog.read","asset.lof.definition.read","asset.lof.classes.read","asset.lof.result.read",
        "asset.cof.catalog.read","asset.cof.definition.read","asset.cof.classes.read","asset.cof.result.read",
        "asset.risk.catalog.read","asset.risk.definition.read","asset.risk.matrix.read","asset.risk.components.read","asset.risk.result.read","asset.risk.assetBuildUp.read","asset.risk.current.read",
        "asset.rehab.catalog.read","asset.rehab.diagram.read","asset.rehab.result.read","asset.rehab.trace.read","asset.rehab.path.explain"
    }.ToDictionary(id => id, BuildSchema, StringComparer.Ordinal);
}
