/*
 * Builds a JSON Schema for the four host asset capabilities and checks incoming argument objects
 * against the same rules by hand, returning the first error found. CreateSchema assembles nested
 * dictionaries, serializes them, then copies the result into a dictionary so the asset query
 * "$defs" can be added at the root. Validate runs its checks in a fixed order: a misplaced
 * top-level assetIds, the allowed field set, optional root strings, a nested target, a root saved
 * source, grouped assets, a single assetId, and finally the explicit assetType/assetId pair. That
 * pair is demanded only when no other selection form and no overlay-only drawing is present.
 * ValidateSource, ValidateId, Empty and Error are the shared helpers that build each
 * ArgumentValidationError.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.Domain.AssetQuery;
using CyneTra.AssetModule.Service;

namespace AquaTwinAPI.Domain.HostInteraction;

public static class HostAssetArguments
{
    /// <summary>
    /// Caps the total ID count summed over all groups in Validate, including duplicates. The schema
    /// also uses it as maxItems for the assets array, for each group's assetIds and for overlay
    /// graphics.
    /// </summary>
    public const int MaxAssetTargets = 500;
    /// <summary>
    /// ValidateId compares this with string.Length, so the limit counts UTF-16 code units, not
    /// visible characters.
    /// </summary>
    public const int MaxAssetIdLength = 128;
    /// <summary>
    /// Shared by the schema descriptions and by error hints wherever an ID is missing, malformed or
    /// must be a string.
    /// </summary>
    private const string IdHint = "Preserve the exact ID, including leading zeros, as a quoted string.";
    /// <summary>
    /// Allowed members of arguments.target, passed to ArgumentReader.Object when a nested target is
    /// validated.
    /// </summary>
    private static readonly string[] TargetFields =
    {
        "sourceKind",
        "sourceName",
        "assetType",
        "query",
    };

    /// <summary>
    /// Allowed members of each arguments.assets entry.
    /// </summary>
    private static readonly string[] GroupFields =
    {
        "assetType",
        "assetIds",
    };

    /// <summary>
    /// Allowed root members for select, highlight and zoom; overlay uses the wider OverlayFields
    /// list.
    /// </summary>
    private static readonly string[] AssetFields =
    {
        "assetType",
        "assetId",
        "assets",
        "target",
        "sourceKind",
        "sourceName",
    };

    /// <summary>
    /// Static initializers run in textual order, so AssetFields must stay declared above this field
    /// or Concat would receive null during type initialization.
    /// </summary>
    private static readonly string[] OverlayFields = AssetFields
        .Concat(new[] { "mode", "graphics", "symbols", "extentBorder" })
        .ToArray();

    /// <summary>
    /// With overlay true, it adds the drawing properties and two extra root alternatives that
    /// accept drawing without any asset selection.
    /// </summary>
    public static JsonElement CreateSchema(bool overlay)
    {
        // The pattern is unanchored, so it matches when at least one character falls outside the
        // listed whitespace set: " " fails, while " a" passes.
        var selectorDef = new Dictionary<string, object?>
        {
            ["type"] = "string",
            ["minLength"] = 1,
            ["pattern"] = @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]",
        };
        // The lookahead requires at least one non-whitespace character anywhere, and the body
        // [^']+ rejects any single quote. This mirrors the checks in ValidateId.
        var idDef = new Dictionary<string, object?>
        {
            ["type"] = "string",
            ["minLength"] = 1,
            ["maxLength"] = MaxAssetIdLength,
            ["pattern"] = @"^(?=[\s\S]*[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000])[^']+$",
            ["description"] = IdHint + " Single quotes are unsupported.",
        };
        // Reused as the saved-source branch of target.anyOf, as a root alternative and as the
        // "then" of the root if/then. Its sourceKind enum excludes assetQuery, so a query target
        // must match the other target branch.
        var sourceFields = new Dictionary<string, object?>
        {
            ["required"] = new[] { "sourceKind", "sourceName" },
            ["properties"] = new Dictionary<string, object?>
            {
                ["sourceKind"] = new Dictionary<string, object?>
                {
                    ["enum"] = new[] { "savedSelection", "savedQuery" },
                },
                ["sourceName"] = new Dictionary<string, object?>
                {
                    ["type"] = "string",
                    ["minLength"] = 1,
                    ["pattern"] = @"^(?=[\s\S]*[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000])[^<>:""/\\|?*\x00-\x1F]+$",
                    ["description"] = "Exact saved item name, including spaces; Windows path/invalid filename characters are unsupported.",
                },
            },
        };
        // Properties here are loose, with sourceName and assetType nullable. The anyOf branches
        // carry the real requirements: either a saved source with a name, or sourceKind
        // "assetQuery" plus a query object.
        var target = new Dictionary<string, object?>
        {
            ["type"] = "object",
            ["additionalProperties"] = false,
            ["properties"] = new Dictionary<string, object?>
            {
                ["sourceKind"] = new Dictionary<string, object?>
                {
                    ["type"] = "string",
                    ["enum"] = new[] { "savedSelection", "savedQuery", "assetQuery" },
                },
                ["sourceName"] = new Dictionary<string, object?>
                {
                    ["type"] = new[] { "string", "null" },
                    ["description"] = "Exact saved item name; paths are unsupported.",
                },
                ["assetType"] = new Dictionary<string, object?>
                {
                    ["type"] = new[] { "string", "null" },
                },
                ["query"] = new Dictionary<string, object?>
                {
                    ["description"] = "Interpreted as asset.query.read arguments only when sourceKind is assetQuery; ignored for saved sources.",
                },
            },
            ["anyOf"] = new object[]
            {
                sourceFields,
                new Dictionary<string, object?>
                {
                    ["required"] = new[] { "sourceKind", "query" },
                    ["properties"] = new Dictionary<string, object?>
                    {
                        ["sourceKind"] = new Dictionary<string, object?> { ["const"] = "assetQuery" },
                        ["query"] = AssetQueryArgumentSchema.CreateDocument(false),
                    },
                },
            },
        };

        // The root must match at least one of these: the explicit assetType/assetId pair, grouped
        // assets, a nested target, or a root saved source.
        var alternatives = new List<object?>
        {
            new Dictionary<string, object?>
            {
                // This branch also applies the non-whitespace selector and ID patterns. The root
                // property entries allow null, but this branch demands strings.
                ["required"] = new[] { "assetType", "assetId" },
                ["properties"] = new Dictionary<string, object?>
                {
                    ["assetType"] = selectorDef,
                    ["assetId"] = idDef,
                },
            },
            new Dictionary<string, object?>
            {
                ["required"] = new[] { "assets" },
            },
            new Dictionary<string, object?>
            {
                ["required"] = new[] { "target" },
            },
            sourceFields,
        };

        // Optional string properties accept null, in line with the description that unused nulls
        // keep null-as-absent behavior.
        var properties = new Dictionary<string, object?>
        {
            ["assetType"] = new Dictionary<string, object?>
            {
                ["type"] = new[] { "string", "null" },
                ["description"] = "Registered asset type. Required for a single explicit target; optional for saved sources.",
            },
            ["assetId"] = new Dictionary<string, object?>
            {
                ["type"] = new[] { "string", "null" },
                ["minLength"] = 1,
                ["maxLength"] = MaxAssetIdLength,
                ["pattern"] = @"^(?=[\s\S]*[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000])[^']+$",
                ["description"] = idDef["description"],
            },
            ["assets"] = new Dictionary<string, object?>
            {
                ["type"] = "array",
                ["minItems"] = 1,
                ["maxItems"] = MaxAssetTargets,
                ["description"] = $"At most {MaxAssetTargets} total IDs across all groups, before ordinal duplicate removal. IDs retain spelling and order.",
                ["items"] = new Dictionary<string, object?>
                {
                    ["type"] = "object",
                    ["required"] = new[] { "assetType", "assetIds" },
                    ["additionalProperties"] = false,
                    ["properties"] = new Dictionary<string, object?>
                    {
                        ["assetType"] = selectorDef,
                        ["assetIds"] = new Dictionary<string, object?>
                        {
                            ["type"] = "array",
                            ["minItems"] = 1,
                            ["maxItems"] = MaxAssetTargets,
                            ["items"] = idDef,
                        },
                    },
                },
            },
            ["sourceKind"] = new Dictionary<string, object?>
            {
                ["type"] = new[] { "string", "null" },
                ["description"] = "savedSelection or savedQuery when no nested target selects dispatch; unused root nulls retain absence behavior.",
            },
            ["sourceName"] = new Dictionary<string, object?>
            {
                ["type"] = new[] { "string", "null" },
                ["description"] = "Exact saved item name, including spaces; paths are unsupported. Required with savedSelection/savedQuery.",
            },
            ["target"] = target,
        };

        if (overlay)
        {
            // One open object schema reused for every graphic and for each symbol geometry kind.
            // Neither the schema nor Validate inspects its members.
            var landmarkGraphic = new Dictionary<string, object?>
            {
                ["type"] = "object",
                ["additionalProperties"] = true,
                ["description"] = "Native CIM object; members and meaning belong to the host SDK.",
            };
            // When mode is absent, the default "replace" is only a schema annotation. Validate
            // does not read mode.
            properties["mode"] = new Dictionary<string, object?>
            {
                ["type"] = "string",
                ["enum"] = new[] { "replace", "append" },
                ["default"] = "replace",
            };
            properties["graphics"] = new Dictionary<string, object?>
            {
                ["type"] = "array",
                ["maxItems"] = MaxAssetTargets,
                ["items"] = landmarkGraphic,
            };
            properties["symbols"] = new Dictionary<string, object?>
            {
                ["type"] = "object",
                ["additionalProperties"] = false,
                ["properties"] = new Dictionary<string, object?>
                {
                    ["point"] = landmarkGraphic,
                    ["polyline"] = landmarkGraphic,
                    ["polygon"] = landmarkGraphic,
                },
            };
            // Validate does not look inside extentBorder. Its presence only matters when deciding
            // whether a call is overlay-only.
            properties["extentBorder"] = new Dictionary<string, object?>
            {
                ["type"] = "object",
                ["additionalProperties"] = true,
                ["required"] = new[] { "xmin", "ymin", "xmax", "ymax" },
                ["description"] = "Finite coordinates with xmin < xmax and ymin < ymax. Omitted wkid uses the active map CRS. Existing native parser owns extent checks.",
                ["properties"] = new Dictionary<string, object?>
                {
                    ["xmin"] = new Dictionary<string, object?> { ["type"] = "number" },
                    ["ymin"] = new Dictionary<string, object?> { ["type"] = "number" },
                    ["xmax"] = new Dictionary<string, object?> { ["type"] = "number" },
                    ["ymax"] = new Dictionary<string, object?> { ["type"] = "number" },
                    ["wkid"] = new Dictionary<string, object?> { ["type"] = "integer", ["minimum"] = 1, ["maximum"] = int.MaxValue },
                },
            };
            // Matches whenever any asset selection field is present. The two overlay alternatives
            // negate it, so drawing-only input must carry none of them.
            var requires = new Dictionary<string, object?>
            {
                ["anyOf"] = new object?[]
                {
                    new Dictionary<string, object?> { ["required"] = new[] { "assetType" } },
                    new Dictionary<string, object?> { ["required"] = new[] { "assets" } },
                    new Dictionary<string, object?> { ["required"] = new[] { "target" } },
                    new Dictionary<string, object?> { ["required"] = new[] { "sourceKind" } },
                },
            };
            alternatives.Add(new Dictionary<string, object?>
            {
                ["required"] = new[] { "extentBorder" },
                ["not"] = requires,
            });
            // Unlike the extentBorder branch, this one also needs graphics to be non-empty, so
            // {"graphics":[]} alone satisfies no alternative.
            alternatives.Add(new Dictionary<string, object?>
            {
                ["required"] = new[] { "graphics" },
                ["not"] = requires,
                ["properties"] = new Dictionary<string, object?>
                {
                    ["graphics"] = new Dictionary<string, object?> { ["minItems"] = 1 },
                },
            });
        }
        var schema = JsonSerializer.SerializeToElement(new Dictionary<string, object?>
        {
            ["type"] = "object",
            ["additionalProperties"] = false,
            ["properties"] = properties,
            ["anyOf"] = alternatives,
            ["allOf"] = new object?[]
            {
                new Dictionary<string, object?>
                {
                    // When a root sourceKind appears without a target, the root itself must
                    // satisfy the saved-source rules. With a target present, the target decides
                    // dispatch and the root sourceKind is only type-checked. Validate does the
                    // same at the root-source check.
                    ["if"] = new Dictionary<string, object?>
                    {
                        ["required"] = new[] { "sourceKind" },
                        ["not"] = new Dictionary<string, object?> { ["required"] = new[] { "target" } },
                    },
                    ["then"] = sourceFields,
                },
            },
            ["description"] = "Existing alternatives: target selects query/saved-source dispatch; root sourceKind selects a saved source; otherwise grouped assets precede a single target. Overlay drawing alone is also accepted. Optional unused string fields retain null-as-absent behavior.",
        });
        // Each property value is already a JsonElement, so re-serializing the dictionary writes
        // those values unchanged alongside the added "$defs".
        var document = schema.EnumerateObject().ToDictionary(p => p.Name, p => (object?)p.Value);
        document["$defs"] = AssetQueryArgumentSchema.CreateDefinitions();
        return JsonSerializer.SerializeToElement(document);
    }

    /// <summary>
    /// Exact, case-sensitive match against four capability IDs. Validate returns null for any other
    /// ID.
    /// </summary>
    public static bool Owns(string capabilityId)
    {
        return capabilityId is "host.asset.select" or "host.asset.highlight" or "host.asset.zoom" or "host.asset.overlay";
    }

    /// <summary>
    /// A null result means either valid arguments or a capability this class does not own. Callers
    /// cannot tell those two cases apart from the return value.
    /// </summary>
    public static ArgumentValidationError? Validate(string capabilityId, JsonElement arguments)
    {
        if (!Owns(capabilityId)) return null;
        bool overlay = capabilityId == "host.asset.overlay";
        // Checked before the allowed-field check so this common mistake gets a specific
        // "misplaced" error and a usage example instead of a generic unknown-field error.
        if (arguments.ValueKind == JsonValueKind.Object && arguments.TryGetProperty("assetIds", out var misplacedIds))
            return Error("misplaced", "arguments.assetIds", "asset IDs inside arguments.assets[index].assetIds", misplacedIds.ValueKind.ToString().ToLowerInvariant(), "arguments.assetIds is not a supported top-level field.", "Use arguments.assets:[{assetType:\"<registered asset type>\",assetIds:[\"<exact ID>\"]}].");
        var object_ = ArgumentReader.Object(arguments, "arguments", overlay ? OverlayFields : AssetFields);
        if (object_ != null) return object_;
        // These optional root strings are type-checked up front, before any dispatch decision, and
        // the assetId check carries IdHint.
        foreach (var name in new[] { "assetType", "assetId", "sourceKind", "sourceName" })
        {
            var error = ArgumentReader.String(arguments, name, "arguments", false, name == "assetId" ? IdHint : null);
            if (error != null) return error;
        }
        if (arguments.TryGetProperty("target", out var target))
        {
            var targetObject = ArgumentReader.Object(target, "arguments.target", TargetFields);
            if (targetObject != null) return targetObject;
            // Only a nested target may use assetQuery. Its query is handed to
            // AssetQueryRequestParser, which reports errors under arguments.target.query.
            var source = ValidateSource(target, "arguments.target", queryAllowed: true);
            if (source != null) return source;
        }
        // A root saved source is validated only when no target exists, matching the schema's
        // if/then. Otherwise the root sourceKind stays a checked-but-unused string.
        if (!arguments.TryGetProperty("target", out _) && arguments.TryGetProperty("sourceKind", out _))
        {
            var source = ValidateSource(arguments, "arguments", queryAllowed: false);
            if (source != null) return source;
        }
        if (arguments.TryGetProperty("assets", out var assets))
        {
            if (assets.ValueKind != JsonValueKind.Array) return ArgumentReader.WrongType("arguments.assets", "array of asset groups", assets);
            // An empty array is rejected here, so later code can assume at least one group.
            if (assets.GetArrayLength() == 0) return Empty("arguments.assets", "at least one asset group");
            int total = 0;
            int index = 0;
            foreach (var group in assets.EnumerateArray())
            {
                var path = $"arguments.assets[{index++}]";
                // The ?? chain reports a group shape error first. Only when the shape is fine does
                // it require the group's assetType string.
                var error = ArgumentReader.Object(group, path, GroupFields) ?? ArgumentReader.String(group, "assetType", path, true);
                if (error != null) return error;
                // Missing assetIds is checked separately so the error includes IdHint.
                // ArgumentReader.StringArray then runs before each element is read as a string.
                if (!group.TryGetProperty("assetIds", out var ids)) return Error("missing", path + ".assetIds", "array of exact ID strings", "missing", path + ".assetIds is required.", IdHint);
                error = ArgumentReader.StringArray(group, "assetIds", path);
                if (error != null) return error;
                if (ids.GetArrayLength() == 0) return Empty(path + ".assetIds", "at least one exact ID");
                int idIndex = 0;
                foreach (var idElement in ids.EnumerateArray())
                {
                    var id = idElement.GetString()!;
                    error = ValidateId(id, $"{path}.assetIds[{idIndex++}]");
                    if (error != null) return error;
                }
                // The running total is checked after each group's IDs pass ValidateId. Groups of
                // 300 and 250 IDs fail at the second group with actual "550", and duplicate IDs
                // still count.
                total += ids.GetArrayLength();
                if (total > MaxAssetTargets) return Error("limit", "arguments.assets", $"at most {MaxAssetTargets} total asset IDs", total.ToString(), $"arguments.assets cannot contain more than {MaxAssetTargets} total asset IDs.");
            }
        }
        // Only a string assetId gets the ID checks. A null assetId passed the earlier optional
        // string check and is left to the final step.
        if (arguments.TryGetProperty("assetId", out var singleId) && singleId.ValueKind == JsonValueKind.String)
        {
            var error = ValidateId(singleId.GetString(), "arguments.assetId");
            if (error != null) return error;
        }
        // && binds tighter than ||, so the graphics test is one unit: it needs a non-empty
        // graphics array. Any extentBorder value counts, but a root assetType disables
        // overlay-only mode.
        bool overlayOnly = overlay
                           && !arguments.TryGetProperty("assetType", out _)
                           && (arguments.TryGetProperty("extentBorder", out _) || arguments.TryGetProperty("graphics", out var overlayGraphics) && overlayGraphics.ValueKind == JsonValueKind.Array && overlayGraphics.GetArrayLength() > 0);
        // Any of these selection forms or overlay-only drawing ends validation with success.
        // Otherwise assetType and then assetId are required as strings, in that order.
        return arguments.TryGetProperty("assets", out _)
               || arguments.TryGetProperty("target", out _)
               || arguments.TryGetProperty("sourceKind", out _)
               || overlayOnly
            ? null
            : ArgumentReader.String(arguments, "assetType", "arguments", true)
              ?? ArgumentReader.String(arguments, "assetId", "arguments", true, IdHint);
    }

    /// <summary>
    /// path is the prefix used in error paths. It is "arguments.target" for a nested target and
    /// "arguments" for a root source.
    /// </summary>
    private static ArgumentValidationError? ValidateSource(JsonElement target, string path, bool queryAllowed)
    {
        // sourceKind is required. sourceName and assetType are only type-checked here because an
        // assetQuery target does not need a name.
        var error = ArgumentReader.String(target, "sourceKind", path, true)
                    ?? ArgumentReader.String(target, "sourceName", path)
                    ?? ArgumentReader.String(target, "assetType", path);
        if (error != null) return error;
        // Reached only after the required sourceKind check returned no error, so the property is
        // read as present.
        var kind = target.GetProperty("sourceKind").GetString();
        // At the root, queryAllowed is false, so "assetQuery" falls through to the
        // unsupported-kind error below with the two-option expected text.
        if (kind == "assetQuery" && queryAllowed)
            return target.TryGetProperty("query", out var query)
                ? AssetQueryRequestParser.TryParse(query, out _, out _, out var queryError, path + ".query") ? null : queryError
                : Error("missing", path + ".query", "asset query object", "missing", path + ".query is required.");
        if (kind is not ("savedSelection" or "savedQuery"))
            return Error("invalidValue", path + ".sourceKind", queryAllowed ? "'savedSelection', 'savedQuery' or 'assetQuery'" : "'savedSelection' or 'savedQuery'", "string", path + ".sourceKind is not a supported source kind.");
        // sourceName becomes required only once the kind is known to be a saved one.
        error = ArgumentReader.String(target, "sourceName", path, true);
        if (error != null) return error;
        var name = target.GetProperty("sourceName").GetString();
        // Path.GetInvalidFileNameChars and the separator characters come from the running OS. The
        // rejected set therefore differs between Windows and other platforms, while the schema
        // pattern lists the Windows characters.
        return name!.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 || name.Contains(Path.DirectorySeparatorChar) || name.Contains(Path.AltDirectorySeparatorChar)
            ? Error("invalidValue", path + ".sourceName", "saved item name without path characters", "string", path + ".sourceName must be a saved item name, not a path.")
            : null;
    }

    /// <summary>
    /// Null, empty or all-whitespace IDs give an "empty" error. Otherwise the ID must be at most
    /// MaxAssetIdLength long and contain no single quote. "007" passes unchanged, while a
    /// 129-character ID fails.
    /// </summary>
    private static ArgumentValidationError? ValidateId(string? id, string path)
    {
        return string.IsNullOrWhiteSpace(id)
            ? Empty(path, "nonempty exact ID string")
            : (id.Length <= MaxAssetIdLength && !id.Contains('\'')
                ? null
                : Error("invalidValue", path, $"exact ID string of at most {MaxAssetIdLength} characters without a single quote", "string", path + " exceeds the existing ID limit or contains an unsupported single quote.", IdHint));
    }

    /// <summary>
    /// Builds the "empty" error, repeating the expected text inside the message.
    /// </summary>
    private static ArgumentValidationError Empty(string path, string expected) => Error("empty", path, expected, "empty value", path + " must contain " + expected + ".");

    /// <summary>
    /// Common constructor for every validation error. Hint stays null unless a caller supplies one.
    /// </summary>
    private static ArgumentValidationError Error(string code, string path, string expected, string actual, string message, string? hint = null) =>
        new() { Code = code, Path = path, Expected = expected, Actual = actual, Message = message, Hint = hint };
}
