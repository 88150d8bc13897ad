/*
 * Validates and interprets the JSON arguments of three sewer inspection capabilities
 * (score-and-rehab, validate and draw defects), and publishes one JSON Schema per capability.
 * GetSchema hands out schemas that BuildSchema builds once at type initialization.
 * ValidateEnvelope checks the argument object against a list of allowed keys. IsManhole,
 * GetInspectionName and ResolveUseSelection then each read only the fields they need. Every
 * structured failure is an InvalidOperationException that carries an ArgumentValidationError in
 * its Data, keyed by that type.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;

namespace AquaTwinAPI.Domain.SecondaryData;

public static class SewerInspectionActionArguments
{
    /// <summary>
    /// Allowed keys for score and validate; DrawFields adds the two keys that only the draw
    /// capability reads.
    /// </summary>
    private static readonly string[] Fields = { "assetDomain", "assetType", "assetTypeId", "inspectionName", "datasetId", "name" };
    private static readonly string[] DrawFields = Fields.Concat(new[] { "scope", "useSelection" }).ToArray();
    /// <summary>
    /// Returns the same cached element on every call; an unknown capability id throws instead of
    /// falling back to a default schema.
    /// </summary>
    internal static JsonElement GetSchema(string capabilityId) => capabilityId switch
    {
        "asset.inspection.scoreAndRehab.run" => ScoreSchema,
        "asset.inspection.validate.run" => ValidateSchema,
        "asset.inspection.drawDefects.run" => DrawSchema,
        _ => throw new ArgumentOutOfRangeException(nameof(capabilityId))
    };

    /// <summary>
    /// An Undefined element, such as a default JsonElement for omitted arguments, skips all checks.
    /// Any error that ArgumentReader.Object reports is rethrown through Failure.
    /// </summary>
    public static void ValidateEnvelope(JsonElement arguments, bool draw)
    {
        if (arguments.ValueKind == JsonValueKind.Undefined) return;
        var error = ArgumentReader.Object(arguments, "arguments", draw ? DrawFields : Fields);
        if (error is not null)
            throw Failure(error);
    }

    /// <summary>
    /// A non-string assetType throws in OptionalString before assetTypeId is looked at. A matching
    /// substring, such as "SewerManholeCover" or "JUNCTION", wins without reading assetTypeId.
    /// </summary>
    public static bool IsManhole(JsonElement arguments)
    {
        var assetType = OptionalString(arguments, "assetType");
        if (!string.IsNullOrWhiteSpace(assetType) &&
            (assetType.Contains("manhole", StringComparison.OrdinalIgnoreCase) ||
             assetType.Contains("junction", StringComparison.OrdinalIgnoreCase)))
            return true;

        // A missing id, or a number that TryGetInt32 rejects such as 1.5, gives false (pipe). Only
        // the integer value of SewerAssetType.Junction gives true.
        return TryGetInt(arguments, "assetTypeId", out var assetTypeId) && assetTypeId == (int)CyneTra.Core.Common.SewerAssetType.Junction;
    }

    /// <summary>
    /// The ?? operator skips only null, so an empty string in inspectionName is returned and
    /// shadows datasetId and name.
    /// </summary>
    public static string? GetInspectionName(JsonElement arguments)
        => OptionalString(arguments, "inspectionName")
           ?? OptionalString(arguments, "datasetId")
           ?? OptionalString(arguments, "name");

    /// <summary>
    /// Returns false for all pipes and true for the current selection. A nonblank scope decides the
    /// result on its own, even if useSelection holds a malformed value.
    /// </summary>
    public static bool ResolveUseSelection(JsonElement arguments)
    {
        var scope = OptionalString(arguments, "scope");
        // A whitespace-only scope counts as absent and falls through to useSelection. A nonblank
        // scope is compared untrimmed, so " all" reaches the throw below.
        if (!string.IsNullOrWhiteSpace(scope))
        {
            if (scope.Equals("allPipes", StringComparison.OrdinalIgnoreCase) ||
                scope.Equals("all", StringComparison.OrdinalIgnoreCase))
                return false;
            if (scope.Equals("selectedPipes", StringComparison.OrdinalIgnoreCase) ||
                scope.Equals("currentSelection", StringComparison.OrdinalIgnoreCase) ||
                scope.Equals("selection", StringComparison.OrdinalIgnoreCase))
                return true;

            // Actual is JSON-serialized, so quotes and escaped whitespace show up in the error.
            throw Failure(new ArgumentValidationError
            {
                Code = "invalidValue",
                Path = "arguments.scope",
                Expected = "allPipes/all or selectedPipes/currentSelection/selection, without surrounding whitespace",
                Actual = JsonSerializer.Serialize(scope),
                Message = "Draw defects scope must be allPipes or selectedPipes.",
                Hint = "Use a documented scope alias. A nonblank scope takes precedence over useSelection; scope aliases are case-insensitive and are not trimmed."
            });
        }

        // Missing or null useSelection defaults to true. Non-object arguments also default to
        // true, because Property returns false for them.
        if (!Property(arguments, "useSelection", out var useSelection) || useSelection.ValueKind == JsonValueKind.Null)
            return true;
        // A quoted "true" is a String kind and is rejected here rather than parsed.
        if (useSelection.ValueKind is not (JsonValueKind.True or JsonValueKind.False))
            throw Failure(ArgumentReader.WrongType("arguments.useSelection", "JSON Boolean or null", useSelection, "Use true/false without quotes, omit/null for the existing selection default, or supply a documented scope alias."));
        return useSelection.GetBoolean();
    }

    /// <summary>
    /// Returns null for a missing key, a JSON null or non-object arguments. Strings come back
    /// untrimmed, and numbers or Booleans throw a wrongType error with the path
    /// arguments.&lt;name&gt;.
    /// </summary>
    private static string? OptionalString(JsonElement arguments, string name)
    {
        if (!Property(arguments, name, out var value) || value.ValueKind == JsonValueKind.Null)
            return null;
        if (value.ValueKind != JsonValueKind.String)
            throw Failure(ArgumentReader.WrongType(ArgumentReader.PropertyPath("arguments", name), "string or null", value, "Use an actual JSON string; omission/null retains the native fallback. Strings are not trimmed or converted from primitives."));
        return value.GetString();
    }

    /// <summary>
    /// TryGetInt32 throws InvalidOperationException when the element is not a Number, including
    /// null. The catch attaches a structured error to that same exception and rethrows it with
    /// throw;, which keeps the stack trace.
    /// </summary>
    private static bool TryGetInt(JsonElement arguments, string name, out int number)
    {
        number = 0;
        if (!Property(arguments, name, out var value))
            return false;
        try
        {
            return value.TryGetInt32(out number);
        }
        catch (InvalidOperationException ex)
        {
            ex.Data[typeof(ArgumentValidationError)] = new ArgumentValidationError
            {
                Code = "wrongType",
                Path = ArgumentReader.PropertyPath("arguments", name),
                Expected = "JSON number using the existing TryGetInt32 conversion",
                Actual = ArgumentReader.TypeName(value),
                Message = ex.Message,
                Hint = "Use a JSON number, not numeric text. Omission or unsuccessful numeric Int32 conversion defaults to pipe; a manhole/junction assetType bypasses this selector."
            };
            throw;
        }
    }

    /// <summary>
    /// The Object check is needed because TryGetProperty throws on other value kinds. It makes
    /// string or array arguments behave like an empty object here.
    /// </summary>
    private static bool Property(JsonElement arguments, string name, out JsonElement value)
    {
        value = default;
        return arguments.ValueKind == JsonValueKind.Object && arguments.TryGetProperty(name, out value);
    }

    /// <summary>
    /// Returns rather than throws, so callers write throw Failure(...) and the compiler sees that
    /// control ends there.
    /// </summary>
    private static InvalidOperationException Failure(ArgumentValidationError error)
    {
        var exception = new InvalidOperationException(error.Message);
        exception.Data[typeof(ArgumentValidationError)] = error;
        return exception;
    }

    /// <summary>
    /// The flag pairs are (false,false) for score, (false,true) for validate and (true,true) for
    /// draw. pipeOnly turns the manhole branch into the false schema.
    /// </summary>
    private static JsonElement BuildSchema(bool draw, bool pipeOnly)
    {
        var nullableString = new { type = new[] { "string", "null" } };
        var inspectionAlias = new
        {
            description = "Exact-case nullable string when consumed. inspectionName, datasetId, name are read lazily in that order; a blank string shadows later aliases and uses the active dataset. Raw spelling remains; no primitive conversion or file-name safety policy. Nonselected aliases are opaque."
        };
        var properties = new Dictionary<string, object?>(StringComparer.Ordinal)
        {
            ["assetDomain"] = new { description = "Legacy example member; ignored. Native sewer project readiness remains authoritative." },
            ["assetType"] = new { type = new[] { "string", "null" }, description = $"Exact-case optional raw string. A case-insensitive manhole/junction substring selects manhole before assetTypeId; otherwise numeric selection applies. No trimming or fixed asset-name enum." },
            ["assetTypeId"] = new { description = $"Read only without a manhole/junction assetType substring. Existing TryGetInt32 JSON numeric conversion selects manhole only for native Junction {(int)CyneTra.Core.Common.SewerAssetType.Junction}; omission, unsuccessful numeric conversion or other Int32 values select pipe. Explicit nonnumbers, including null, retain their native failure. Decimal/exponent and overflow fallback is not an added integer/range policy." },
            ["inspectionName"] = inspectionAlias,
            ["datasetId"] = inspectionAlias,
            ["name"] = inspectionAlias,
        };
        // These allOf entries mirror the lazy reads. The datasetId type is constrained only when
        // inspectionName is null or absent, and name only when both are. The assetType/assetTypeId
        // condition follows IsManhole: a string with a manhole or junction substring takes the
        // manhole branch, otherwise assetTypeId must be a number if present.
        var required = new List<object?>
        {
            new
            {
                properties = One("inspectionName", nullableString),
                @if = NullOrAbsent("inspectionName"),
                then = new
                {
                    properties = One("datasetId", nullableString),
                    @if = NullOrAbsent("datasetId"),
                    then = new { properties = One("name", nullableString) }
                }
            },
            new
            {
                @if = new { required = new[] { "assetType" }, properties = One("assetType", new { type = "string", pattern = "[mM][aA][nN][hH][oO][lL][eE]|[jJ][uU][nN][cC][tT][iI][oO][nN]" }) },
                then = pipeOnly ? (object)false : new { },
                @else = new { properties = One("assetTypeId", new { type = "number" }) }
            }
        };
        // A scope with any character outside the listed whitespace set counts as nonblank and must
        // fully match an alias, case-insensitively. The lookahead after $ rejects a trailing line
        // break that $ alone can accept in some regex engines. Only a null, absent or blank scope
        // constrains useSelection, as in ResolveUseSelection.
        if (draw)
        {
            properties["scope"] = new { description = "Exact-case nullable raw string: untrimmed case-insensitive allPipes/all or selectedPipes/currentSelection/selection. Nonblank scope shadows useSelection. Null/missing/blank falls through to the Boolean/default branch." };
            properties["useSelection"] = new { description = "Exact-case actual Boolean or null only when consumed. Omitted/null defaults true. A nonblank valid scope bypasses this field, including malformed values. Native empty selection still falls back to layer.Search/all rows." };
            required.Add(new
            {
                properties = One("scope", new
                {
                    type = new[] { "string", "null" },
                    @if = new { type = "string", pattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]" },
                    then = new { pattern = "^([aA][lL][lL]([pP][iI][pP][eE][sS])?|[sS][eE][lL][eE][cC][tT][eE][dD][pP][iI][pP][eE][sS]|[cC][uU][rR][rR][eE][nN][tT][sS][eE][lL][eE][cC][tT][iI][oO][nN]|[sS][eE][lL][eE][cC][tT][iI][oO][nN])$(?![\\s\\S])" }
                }),
                @if = new { properties = One("scope", new { anyOf = new object[] { new { type = "null" }, new { type = "string", not = new { pattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]" } } } }) },
                then = new { properties = One("useSelection", new { type = new[] { "boolean", "null" } }) }
            });
        }

        // additionalProperties false mirrors the key list that ValidateEnvelope enforces. The
        // description is assembled from the same two flags.
        return JsonSerializer.SerializeToElement(new
        {
            type = "object", additionalProperties = false, properties, allOf = required, description = "Object or omitted arguments; exact-case owned keys and exact duplicates are checked after native project readiness. String/Boolean type checks occur only where consumed; valid native null/blank/lazy defaults remain. " + (pipeOnly ? "This action supports pipe inspections only; a native Junction Int32 selector is rejected before name access. JSON Schema cannot distinguish equal numeric literals with different lexical TryGetInt32 outcomes, so this native check remains described rather than imposing a new numeric constraint. " : "Pipe and manhole are supported. ") + (draw ? "Draw active-map, scope and native target-row resolution precede inspection aliases. ArcGIS retains joins, definition queries, selected-row/all-row fallback and target rechecks. " : "Kind resolution precedes inspection aliases. ") + "Native data/loading/state faults, prepared dataset authority, authorization/start/settlement, calculation/save/drawing remain unchanged."
        });
    }

    /// <summary>
    /// A dictionary lets the property name come from a runtime string, which an anonymous type
    /// cannot do.
    /// </summary>
    private static object One(string name, object schema) => new Dictionary<string, object?> { [name] = schema };
    /// <summary>
    /// This passes when the property is null or missing, because properties constraints apply only
    /// to keys that are present.
    /// </summary>
    private static object NullOrAbsent(string name) => new { properties = One(name, new { type = "null" }) };
    /// <summary>
    /// Static initializers run in textual order; these three call BuildSchema, which reads none of
    /// the fields declared above them.
    /// </summary>
    private static readonly JsonElement ScoreSchema = BuildSchema(false, false);
    private static readonly JsonElement ValidateSchema = BuildSchema(false, true);
    private static readonly JsonElement DrawSchema = BuildSchema(true, true);
}
