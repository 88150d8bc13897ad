/*
 * Describes and checks arguments for the inspection options save and open capabilities and for the
 * interactive inspection options surface. Field names are grouped by value kind into media,
 * Boolean and number arrays, plus three short aliases. SaveFields merges these groups as the
 * allowed root names for ValidateEnvelope, and BuildSaveSchema gives each name the descriptor of
 * its kind. GetValueSchema and DescribeCommand answer per-element and per-command lookups for a
 * surface whose kind is inspectionOptions and return null for anything else.
 * DescribeSurfaceFailure builds the error returned when Open receives a surfaceId.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.HostInteraction;

namespace AquaTwinAPI.Domain.SecondaryData;

public static class AssetInspectionOptionsArguments
{
    private static readonly string[] MediaFields =
    [
        "videoLocation", "aiVideoLocation", "imageLocation",
    ];

    private static readonly string[] BooleanFields =
    [
        "useInspectionVideoPath", "fullMediaPath", "showVideoMapLocation",
        "overwriteExistingScore", "deactivateOldInspectionRecords",
        "deactivateUsePipeSegmentReference",
    ];

    private static readonly string[] NumberFields =
    [
        "deactivateBufferDays", "defectBufferDistance", "defaultConnectionLength",
    ];

    private static readonly string[] Aliases =
    [
        "deactivateOldInspRec", "deactivateBuffer", "deactivateUsePipeSegRef",
    ];

    /// <summary>
    /// Static initializers run in textual order, so this spread must stay below the four arrays it
    /// reads. If it were moved above them, it would spread null arrays and fail during type
    /// initialization.
    /// </summary>
    private static readonly string[] SaveFields = [.. MediaFields, .. BooleanFields, .. NumberFields, .. Aliases];

    internal static JsonElement? GetSchema(string capabilityId) =>
        capabilityId switch
        {
            "asset.inspection.options.save" => SaveSchema,
            "asset.inspection.options.open" => OpenSchema,
            _ => null,
        };

    /// <summary>
    /// Omitted (Undefined) arguments pass. Any other kind goes straight to CaseInsensitiveObject
    /// against SaveFields, with no separate root-type check in this method.
    /// </summary>
    internal static ArgumentValidationError? ValidateEnvelope(JsonElement arguments) =>
        arguments.ValueKind is JsonValueKind.Undefined
            ? null
            : ArgumentReader.CaseInsensitiveObject(arguments, "arguments", SaveFields, "inspection options");

    private static JsonElement BuildSaveSchema()
    {
        var media = new
        {
            description = "Optional first case-insensitive match; any JSON ToString is assigned without trimming/path checks. Null clears to empty; omission leaves current settings unchanged.",
        };
        var boolean = new
        {
            description = "Optional actual Boolean or bool.TryParse text is assigned. Null/unparseable JSON leaves current settings unchanged; no new type/range policy.",
        };
        var number = new
        {
            description = "Optional JSON double or invariant NumberStyles.Float text is assigned. Null/unparseable JSON leaves current settings unchanged; NaN/Infinity text and existing native ranges remain owner-controlled.",
        };
        // Ordinal keys keep each exact field name distinct. Every name appears in only one group
        // array, so the later loops add new entries rather than overwrite existing ones.
        var properties = MediaFields.ToDictionary(name => name, _ => (object)media, StringComparer.Ordinal);
        foreach (var name in BooleanFields) properties[name] = boolean;
        foreach (var name in NumberFields) properties[name] = number;
        // Aliases are typed by index: entries 0 and 2 are Boolean and entry 1 is numeric, matching
        // deactivateOldInspRec, deactivateBuffer and deactivateUsePipeSegRef. Reordering the
        // Aliases array would attach the wrong descriptor to these names.
        properties[Aliases[0]] = boolean;
        properties[Aliases[1]] = number;
        properties[Aliases[2]] = boolean;
        return JsonSerializer.SerializeToElement(new
        {
            type = "object",
            additionalProperties = false,
            properties,
            patternProperties = properties.ToDictionary(
                pair => AssetAnalysisNameArguments.CasePattern(pair.Key), pair => pair.Value),
            description = "Direct options save: object/omitted arguments, all fields optional. Registry and project-key readiness precede owned-envelope validation. Root unknown and case-insensitive duplicate fields are rejected. Preview changes no settings. During authorized execution three short aliases deactivateOldInspRec/deactivateBuffer/deactivateUsePipeSegRef follow their long forms and override them only when parseable. Native .ATD persistence/failure, preview fingerprints and authorization remain unchanged. Direct conversion differs from the dialog setters; malformed Boolean/numeric text intentionally leaves the prior setting unchanged.",
        });
    }

    public static ArgumentValidationError DescribeSurfaceFailure(JsonElement arguments, string message)
    {
        // GetProperty throws when arguments is not an object or has no surfaceId. Callers must
        // only use this method once arguments is an object known to contain that property.
        var value = arguments.GetProperty("surfaceId");
        var unparseable = value.ValueKind != JsonValueKind.String;
        // The error code is chosen in order. A non-string surfaceId such as 5 or true gives
        // wrongType. An empty or whitespace string such as "  " gives empty. Any other string,
        // such as "abc", gives invalidValue. Actual always keeps the raw JSON text.
        return new ArgumentValidationError
        {
            Code = unparseable ? "wrongType" : string.IsNullOrWhiteSpace(value.GetString()) ? "empty" : "invalidValue",
            Path = "arguments.surfaceId",
            Expected = "omitted/null surfaceId on Inspection Options Open",
            Actual = value.GetRawText(),
            Message = message,
            Hint = "Omit surfaceId. Options Open creates a new dialog using current registry settings; it cannot attach to an existing surface.",
        };
    }

    public static JsonElement? GetValueSchema(string surfaceKind, string elementId)
    {
        // Surface kind and element ids are compared ordinally, so case variants and the three
        // short aliases match no array and return null.
        if (surfaceKind != "inspectionOptions") return null;
        if (BooleanFields.Contains(elementId, StringComparer.Ordinal))
            return AssetLofInteractionArguments.DescribeWrappedValue(new
            {
                type = new[] { "boolean", "number", "string", "null" },
                description = "Native Convert.ToBoolean: Boolean or parseable Boolean text, numbers (zero false, nonzero true), null false. Invalid text keeps the original FormatException. Numeric text such as 1 is not Boolean text.",
            }, "Exact value wrappers are recursively unwrapped by the existing numeric-aware transport. The native control is assigned only after conversion; changing deactivateOldInspectionRecords then retains the existing enable-controls callback.");
        // Only media and number elements reach this point. Both share one value descriptor and
        // differ only in the hint, which is chosen by NumberFields membership.
        if (!MediaFields.Contains(elementId, StringComparer.Ordinal) && !NumberFields.Contains(elementId, StringComparer.Ordinal))
            return null;
        return AssetLofInteractionArguments.DescribeWrappedValue(new
        {
            description = "Any existing transport value uses native Convert.ToString; null clears to empty. Numeric primitives and Booleans use the current culture; other objects/arrays are stringified by transport. No path existence or new range checks.",
        }, NumberFields.Contains(elementId, StringComparer.Ordinal)
            ? "This element is a text box, not a direct-save numeric field. Text is accepted at set-time. Native SaveData later uses invariant NumberStyles.Any and malformed/blank-to-zero fallback."
            : "Native media path text is assigned without path validation. Save/close behavior remains native-owned.");
    }

    public static IReadOnlyList<HostInteractionCommand>? DescribeCommand(
        string surfaceKind, string commandId, bool requiresConfirmation)
    {
        // Any other surface kind or command returns null. Save, close and cancel each map to a
        // single invoke command whose DisplayName carries the requested id and whose confirmation
        // flag is passed through unchanged.
        if (surfaceKind != "inspectionOptions" || commandId is not ("save" or "close" or "cancel"))
            return null;
        return
        [
            new HostInteractionCommand
            {
                CommandId = "invoke",
                DisplayName = commandId,
                RequiresConfirmation = requiresConfirmation,
                ArgumentSchema = IgnoredCommandArguments,
            },
        ];
    }

    /// <summary>
    /// This is built once during type initialization. It sits below every field array that
    /// BuildSaveSchema reads, as textual initializer order requires.
    /// </summary>
    private static readonly JsonElement SaveSchema = BuildSaveSchema();

    private static readonly JsonElement OpenSchema = JsonSerializer.SerializeToElement(new
    {
        properties = new { surfaceId = new { type = "null", description = "Omit/null only: Inspection Options has no visible-surface attachment route. Other nonnull values fail the existing selector/type/attachment checks." } },
        description = "Existing Open accepts any root shape and ignores payload fields except exact-case surfaceId. Opens a new dialog initialized from current registry settings, with no argument preloads, dataset/name requirement or map/active-layer gate. Native registry readiness and UI dispatcher/cancellation remain authoritative. Use the returned session's elements to change options.",
    });

    /// <summary>
    /// Every command that DescribeCommand returns shares this one schema, so the same instance
    /// serves save, close and cancel.
    /// </summary>
    private static readonly JsonElement IgnoredCommandArguments = JsonSerializer.SerializeToElement(new
    {
        description = "Arguments are ignored. Save uses current controls, native numeric text conversion (invariant NumberStyles.Any with malformed/blank fallback zero), persists registry settings and closes; its existing persistence return is ignored. Close/cancel close without saving. Confirmation and command guards remain unchanged.",
    });
}
