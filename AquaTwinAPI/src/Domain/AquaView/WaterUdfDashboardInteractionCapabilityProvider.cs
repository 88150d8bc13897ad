/*
 * Advertises the Water UDF Dashboard session capability and supplies helpers that turn session
 * element operations into bridge command JSON. The provider mirrors the other capability adapters:
 * an optional availability resolver feeds GetCapabilities, while definitions are always reported
 * as available. WaterUdfDashboardInteractionArguments holds two fixed lists of element IDs,
 * setters and commands. BuildSetCommand and BuildInvokeCommand produce a JSON object with a
 * caller-chosen type, flattening object payloads through CopyPayload, which rejects a member named
 * type. GetValueSchema and DescribeCommand describe the accepted shapes per ID, and the Describe
 * methods build ArgumentValidationError values for unknown IDs and bad file arguments.
 */
using AquaTwinAPI.ApiSurface.Capabilities;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Linq;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.ApiSurface.Arguments;

namespace AquaTwinAPI.Domain.AquaView;

/// <summary>Capability-only adapter for the Water UDF Dashboard's explicit semantic UI bridge.</summary>
public sealed class WaterUdfDashboardInteractionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider
{
    public const string CapabilityId = "aquaview.waterUdf.dashboard.session";
    /// <summary>
    /// Null when constructed without a resolver; GetCapabilities then falls back to Available, as
    /// it also does for a null result.
    /// </summary>
    private readonly Func<CapabilityAvailability>? _availabilityResolver;

    public WaterUdfDashboardInteractionCapabilityProvider() { }

    public WaterUdfDashboardInteractionCapabilityProvider(
        Func<CapabilityAvailability> availabilityResolver)
    {
        _availabilityResolver = availabilityResolver
            ?? throw new ArgumentNullException(nameof(availabilityResolver));
    }

    /// <summary>
    /// Invokes the resolver on each call so availability reflects current host state, unlike
    /// GetCapabilityDefinitions.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities()
        => CreateCapabilities(
            _availabilityResolver?.Invoke()
            ?? CapabilityAvailability.Available());

    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions()
        => CreateCapabilities(CapabilityAvailability.Available());

    /// <summary>
    /// Unlike the sewer adapter, this entry sets RequiresApproval and takes its argument schema
    /// from OpenSchema, whose description says arguments are ignored.
    /// </summary>
    private static IReadOnlyList<CapabilityInfo> CreateCapabilities(
        CapabilityAvailability availability) => new[]
    {
        new CapabilityInfo
        {
            SchemaVersion = "2026-10-13",
            CapabilityId = CapabilityId,
            DisplayName = "Open live Water UDF Dashboard session",
            Description = "Open or attach to the visible Water UDF Dashboard in ArcGIS Pro and expose semantic zone, sequence, status, asset, measurement, comment, style, real-package export, field-data import, and native screenshot operations through the dashboard's explicit automation bridge. The adapter does not scrape DOM controls or use coordinate clicks.",
            Lane = CapabilityLane.HostInteraction,
            Domain = { "water", "udf", "dashboard", "ui" },
            ObjectType = "waterUdfDashboard",
            Licenses = { "Water" },
            HostMode = { "arcgis" },
            InteractionKind = "semanticUi", Risk = CapabilityRisk.HostView,
            RequiresApproval = true, Availability = availability,
            ArgumentSchema = WaterUdfDashboardInteractionArguments.OpenSchema,
            Examples = { new CapabilityExample { Label = "Open the live UDF Dashboard", ArgumentsJson = "{}" } }
        }
    };
}

public static class WaterUdfDashboardInteractionArguments
{
    /// <summary>
    /// Element IDs accepted as setters; DescribeUnknownElement lists them as the expected values,
    /// and GetValueSchema covers the same six IDs through its own switch.
    /// </summary>
    private static readonly string[] Setters =
    {
        "zoneId", "sequenceId", "statusFilter", "sequenceDetailView", "selectedAsset", "layerColor"
    };

    /// <summary>
    /// Element IDs accepted as commands; DescribeCommand returns null for anything not in this list
    /// under ordinal, case-sensitive comparison.
    /// </summary>
    private static readonly string[] Commands =
    {
        "refresh", "mapTools", "captureScreenshot", "exportPackage", "importFieldData",
        "saveFieldMeasurements", "saveSequenceComment", "saveStyle", "close"
    };

    /// <summary>
    /// Computed once by the static initializer; a JSON object with only a description, so it
    /// imposes no structural constraint.
    /// </summary>
    public static JsonElement OpenSchema { get; } =
        JsonSerializer.SerializeToElement(new
        {
            description = "Arguments are ignored, including dashboardId. Opens or attaches the live water-udf dashboard. Viewer/bridge readiness, native load and operation polling remain authoritative. Read the returned session for current zones, sequences, assets and style."
        });

    /// <summary>
    /// Builds the set command for a setter element. For example, type T, elementId zoneId and value
    /// "Z1" give {"type":"T","zoneId":"Z1"}; sequenceDetailView writes under view instead, and
    /// selectedAsset and layerColor have their object members copied beside type.
    /// </summary>
    public static JsonElement BuildSetCommand(string type, string elementId, JsonElement value)
    {
        var command = new JsonObject { ["type"] = type };
        string? stringKey = elementId switch
        {
            "zoneId" or "sequenceId" or "statusFilter" => elementId,
            "sequenceDetailView" => "view",
            _ => null
        };
        // For the three string-keyed setters, a non-string value such as 5 or an object is written
        // as JSON null rather than rejected; every other elementId goes through CopyPayload, so a
        // non-object value yields a type-only command.
        if (stringKey is not null)
            command[stringKey] = value.ValueKind == JsonValueKind.String
                ? value.GetString()
                : null;
        else CopyPayload(command, value, "value");
        return JsonSerializer.SerializeToElement(command);
    }

    /// <summary>
    /// Arguments that are not a JSON object are dropped, leaving {"type": type}; the path
    /// "arguments" only shapes the error reported for a reserved type member.
    /// </summary>
    public static JsonElement BuildInvokeCommand(string type, JsonElement arguments)
    {
        var command = new JsonObject { ["type"] = type };
        CopyPayload(command, arguments, "arguments");
        return JsonSerializer.SerializeToElement(command);
    }

    /// <summary>
    /// Flattens an object payload's members into command next to type; path names the payload in
    /// the error, as value or arguments.
    /// </summary>
    private static void CopyPayload(
        JsonObject command, JsonElement payload, string path)
    {
        if (payload.ValueKind != JsonValueKind.Object) return;
        // Members are copied in order, so a repeated name is overwritten by its later occurrence,
        // which gives the last-wins behavior the schemas describe.
        foreach (var property in payload.EnumerateObject())
        {
            // The comparison is ordinal, so Type or TYPE passes through as an ordinary member;
            // only exact type would otherwise overwrite the bridge-owned command type.
            if (property.Name == "type")
            {
                var declaration = new ArgumentValidationError
                {
                    Code = "unknown", Path = path + ".type",
                    Expected = "payload without the reserved type member",
                    Actual = property.Value.GetRawText(),
                    Message = path + ".type is reserved for the selected operation.",
                    Hint = "Remove type. Select the operation using the exact session elementId; the bridge supplies its command type."
                };
                var exception = new InvalidOperationException(declaration.Message);
                // The structured error travels in exception.Data keyed by the
                // ArgumentValidationError type, so a catcher can recover the full description and
                // not just the message; members copied before the throw are lost with the
                // discarded command.
                exception.Data[typeof(ArgumentValidationError)] = declaration;
                throw exception;
            }
            // Reparsing the raw text gives a standalone JsonNode that holds the member's JSON as
            // written, including numbers and nested objects.
            command[property.Name] = JsonNode.Parse(property.Value.GetRawText());
        }
    }

    /// <summary>
    /// Expected lists the IDs of the chosen list, separated by commas; Actual is the id
    /// JSON-serialized, so it appears quoted and escaped.
    /// </summary>
    public static ArgumentValidationError DescribeUnknownElement(string id, bool command, string message) => new()
    {
        Code = "unknown", Path = "elementId",
        Expected = string.Join(", ", command ? Commands : Setters),
        Actual = JsonSerializer.Serialize(id), Message = message,
        Hint = "Read the current session and use an exact supported elementId."
    };

    /// <summary>
    /// Classifies a bad file-path argument for exportPackage or importFieldData. The name picks the
    /// wording: fieldDataPath gets import text and any other name gets destinationFolder text.
    /// </summary>
    public static ArgumentValidationError DescribeFileFailure(
        JsonElement arguments, string name, string message)
    {
        // present stays false for non-object arguments, so value is only read when the member
        // exists.
        var present = arguments.ValueKind == JsonValueKind.Object
            && arguments.TryGetProperty(name, out _);
        var value = present ? arguments.GetProperty(name) : default;
        // Traces: an array gives wrongType with Path arguments; {} gives missing with Actual
        // missing; {"fieldDataPath":null} gives missing with Actual null; {"fieldDataPath":7}
        // gives wrongType; "  " gives empty; any other nonblank string gives invalidValue.
        return new ArgumentValidationError
        {
            Code = arguments.ValueKind != JsonValueKind.Object ? "wrongType"
                : !present || value.ValueKind == JsonValueKind.Null ? "missing"
                : value.ValueKind != JsonValueKind.String ? "wrongType"
                : string.IsNullOrWhiteSpace(value.GetString()) ? "empty" : "invalidValue",
            Path = arguments.ValueKind == JsonValueKind.Object ? "arguments." + name : "arguments",
            Expected = name == "fieldDataPath"
                ? "raw string path to an existing exported Dashboard field-data file"
                : "nonblank raw destinationFolder string",
            Actual = present ? value.GetRawText() : arguments.ValueKind == JsonValueKind.Object
                ? "missing" : ArgumentReader.TypeName(arguments),
            Message = message,
            Hint = name == "fieldDataPath"
                ? "Supply fieldDataPath with the exact existing exported file path. Native import validates its content and project association after authorized execution start."
                : "Supply destinationFolder as a nonblank string. Native export retains path resolution and file checks after authorized execution start."
        };
    }

    /// <summary>
    /// Returns the schema for one setter element, or null for any other ID, including command IDs.
    /// Every schema starts with a description; only zoneId, statusFilter and selectedAsset add a
    /// type, so sequenceId and sequenceDetailView accept any JSON value at the schema level.
    /// </summary>
    public static JsonElement? GetValueSchema(string id)
    {
        string? detail = id switch
        {
            "zoneId" => "Raw string equal to a current zone ID. Native strict lookup rejects unknown/null; no trimming or primitive conversion.",
            "sequenceId" => "Prefer a current sequence ID string. Empty string or any nonstring becomes null and clears selection. Selecting the current sequence toggles it off; native dirty-comment confirmation remains authoritative.",
            "statusFilter" => "Raw string all, OK, Warning or Error. Native exact lookup rejects other values, including null; no trimming.",
            "sequenceDetailView" => "Prefer a raw string detail view: pipes, open, close, remaining-closed or comment; nonstrings become null. Native bridge stores the string/null without a closed view enum.",
            "selectedAsset" => "Object with nonblank string assetId from the current sequence; native trims assetId. assetType exactly hydrant uses current hydrant IDs; every other value uses current sequence assets. zoomToAsset uses native truthiness. Exact type is reserved. Other members are forwarded; nonobjects produce a type-only command and native missing-ID rejection.",
            "layerColor" => "Prefer an object with layerId and color strings from current style. Native normalization retains supported layer IDs/colors, drops invalid entries and lowercases valid colors without rejecting the command. Exact type is reserved. Other members are forwarded; nonobjects produce a type-only command.",
            _ => null
        };
        if (detail is null) return null;
        var schema = new Dictionary<string, object?>
        {
            ["description"] = "Raw value; no value-wrapper unwrapping. " + detail
        };
        if (id == "zoneId") schema["type"] = "string";
        if (id == "statusFilter")
        {
            schema["type"] = "string";
            schema["enum"] = new[] { "all", "OK", "Warning", "Error" };
        }
        if (id == "selectedAsset")
        {
            schema["type"] = "object";
            schema["required"] = new[] { "assetId" };
            // Only assetId is constrained; assetType and zoomToAsset carry descriptions without a
            // type, so any JSON value passes for them.
            schema["properties"] = new
            {
                assetId = new
                {
                    type = "string",
                    minLength = 1,
                    description = "Native JavaScript trim must leave a nonempty current asset ID; membership and JavaScript whitespace rules are native-owned."
                },
                assetType = new
                {
                    description = "Prefer hydrant or the current asset's type; only literal hydrant chooses the hydrant branch."
                },
                zoomToAsset = new
                {
                    description = "Prefer a JSON Boolean; current callback uses truthiness."
                }
            };
        }
        if (id == "layerColor")
        {
            // layerColor gets properties but no type, so a non-object value still validates here,
            // in line with the type-only command CopyPayload produces for it.
            schema["properties"] = new
            {
                layerId = new { description = "Prefer a current style layer ID string." },
                color = new { description = "Prefer a supported color string, e.g. #ff0000; native normalization owns acceptance." }
            };
        }
        // Rejects an object that has a type member, mirroring the InvalidOperationException that
        // CopyPayload throws for the same payload.
        if (id is "selectedAsset" or "layerColor")
            schema["not"] = new { type = "object", required = new[] { "type" } };
        return JsonSerializer.SerializeToElement(schema);
    }

    /// <summary>
    /// Describes the single invoke command for a command element, or returns null for IDs outside
    /// Commands, including setter IDs.
    /// </summary>
    public static IReadOnlyList<HostInteractionCommand>? DescribeCommand(
        string id, bool requiresConfirmation)
    {
        if (!Commands.Contains(id, StringComparer.Ordinal)) return null;
        var schema = new Dictionary<string, object?>();
        // Only these two commands get a required string member; captureScreenshot and close get a
        // description alone and so accept any arguments.
        if (id is "exportPackage" or "importFieldData")
        {
            var required = id == "exportPackage"
                ? "destinationFolder" : "fieldDataPath";
            schema["type"] = "object";
            schema["required"] = new[] { required };
            // The pattern is unanchored, so it matches when at least one character lies outside
            // the listed whitespace set: empty or all-whitespace strings fail, while " a " passes.
            schema["properties"] = new Dictionary<string, object?>
            {
                [required] = new
                {
                    type = "string",
                    pattern = @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]"
                }
            };
            schema["description"] = "Exact-case raw nonblank string " + required + ". Other members, including type, are ignored; last exact duplicate wins. Viewer/state and authorized execution start precede validation. " + (id == "exportPackage"
                ? "Native export owns path resolution, output directory/files and package content."
                : "Existing File.Exists check precedes native Prepare/Apply import, project association/content validation, combo refresh and project dirtying.");
        }
        else if (id is "captureScreenshot" or "close") schema["description"] = "Arguments are ignored. Native viewer screenshot/close, readiness and cancellation behavior remain unchanged.";
        else
        {
            // The remaining commands are refresh, mapTools, saveFieldMeasurements,
            // saveSequenceComment and saveStyle; each forbids a type member in an object payload,
            // since CopyPayload would reject it.
            schema["not"] = new { type = "object", required = new[] { "type" } };
            // The default branch of the switch is reached only by saveSequenceComment, the one
            // remaining ID without its own case.
            schema["description"] = "Object members are flattened beside a bridge-owned command type; exact type is reserved. Other members retain raw JSON and last exact duplicate wins. Nonobjects produce a type-only command. Viewer/state, applicable authorized execution start, native operations and completion polling remain authoritative. " + id switch
            {
                "mapTools" => "Reversible UDF map command. action: fitModelExtent, inspectAsset (layerId, assetId), setLayerVisible (layerId, visible), setLayerSymbol (layerId, color), setLegendLayout (layout), setPropertyCategories (model layerId, hidden), restoreSettings (settings). Completion timing is in state.mapTools.interaction.",
                "refresh" => "Payload members are otherwise ignored by refresh; native dashboard data is reloaded.",
                "saveStyle" => "Payload members are otherwise ignored; saves the current normalized dashboard style after authorized execution start.",
                "saveFieldMeasurements" => "Prefer zoneId and sequenceId from current state, plus values array of parameterKey, primaryField and secondaryField. Values are forwarded to the existing aquaview.waterUdf.fieldMeasurements.write owner; no new conversion or write policy.",
                _ => "Prefer zoneId and sequenceId from current state and a comment string (empty clears). Forwarded to the existing aquaview.waterUdf.sequenceComment.write owner after authorized execution start."
            };
            // Only the two save operations get an object type and required zoneId and sequenceId;
            // refresh, mapTools and saveStyle accept non-objects, which build a type-only command.
            if (id is "saveFieldMeasurements" or "saveSequenceComment")
            {
                schema["type"] = "object";
                schema["required"] = new[] { "zoneId", "sequenceId" };
                var identifier = new { type = "string", pattern = @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]", description = "Current native zone/sequence ID; the write owner resolves it." };
                var properties = new Dictionary<string, object?>
                {
                    ["zoneId"] = identifier,
                    ["sequenceId"] = identifier
                };
                // The third property is comment for saveSequenceComment and values for
                // saveFieldMeasurements; both also allow null, and neither is required.
                properties[id == "saveSequenceComment" ? "comment" : "values"] =
                    id == "saveSequenceComment"
                        ? new { type = new[] { "string", "null" }, description = "Comment string, at most 4000 UTF-16 code units under the native .NET length check; omission, null or empty clears through the existing native write owner." }
                        : new { type = new[] { "array", "null" }, description = "Field measurement edits. Omission/null/empty retains the native no-edit/timestamp-save behavior. The native write owner resolves parameter-<index>, editability and hydrant applicability.", items = new { type = "object", required = new[] { "parameterKey" }, properties = new { parameterKey = new { type = "string", pattern = @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]", description = "Current parameter-<index> key from session state. Native parsing and editability remain authoritative." }, primaryField = new { type = new[] { "number", "null" }, description = "Primary field measurement; omission/null clears where applicable." }, secondaryField = new { type = new[] { "number", "null" }, description = "Secondary field measurement; omission/null clears where applicable." } } } };
                schema["properties"] = properties;
            }
        }
        // Every recognized ID yields a one-item list whose CommandId is the fixed invoke; the
        // element ID is carried as DisplayName, and the caller controls confirmation.
        return new[] { new HostInteractionCommand
        {
            CommandId = "invoke", DisplayName = id,
            RequiresConfirmation = requiresConfirmation,
            ArgumentSchema = JsonSerializer.SerializeToElement(schema)
        } };
    }
}
