/*
 * Publishes one host-interaction capability that opens or attaches to the native Twin Sets dialog,
 * and supplies the argument parsing and element description that this flow uses. The provider
 * builds the same capability record for the live list and for the definitions. The only difference
 * is whether availability comes from the injected delegate or is fixed to available.
 * TwinSetsInteractionArguments holds the open schema that the record points to and a parser that
 * enforces that schema in code. It also holds a validator for command arguments, a converter from
 * JSON to CLR values, and a describer that attaches invoke commands or value schemas to known
 * dialog elements.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.HostInteraction;

namespace AquaTwinAPI.Domain.Model;

/// <summary>Exposes native Twin Sets through generic host-interaction tools.</summary>
public sealed class TwinSetsInteractionCapabilityProvider : ICapabilityProvider, ICapabilityDefinitionProvider,
    ICapabilityAvailabilityProvider
{
    /// <summary>
    /// GetCapabilityAvailability matches this ID with ordinal comparison, so callers must send this
    /// exact casing.
    /// </summary>
    public const string CapabilityId = "model.twinSets.open";

    /// <summary>
    /// Called on every GetCapabilities and GetCapabilityAvailability call, so live state is not
    /// cached here.
    /// </summary>
    private readonly Func<CapabilityAvailability> _availability;
    private readonly Func<string> _availabilityVersion;

    /// <summary>
    /// Default wiring is always available, with the fixed version "static", so the availability
    /// version never changes.
    /// </summary>
    public TwinSetsInteractionCapabilityProvider()
        : this(() => CapabilityAvailability.Available(), () => "static")
    {
    }

    public TwinSetsInteractionCapabilityProvider(
        Func<CapabilityAvailability> availability,
        Func<string>? availabilityVersion = null)
    {
        // A null availability delegate fails construction; only the version delegate is optional.
        _availability = availability ?? throw new ArgumentNullException(nameof(availability));
        // If no version delegate is given, the version is reported as "unversioned" rather than
        // null.
        _availabilityVersion = availabilityVersion ?? (() => "unversioned");
    }

    public IReadOnlyList<CapabilityInfo> GetCapabilities()
        => new[] { Create(_availability()) };

    /// <summary>
    /// Definitions always report available, so they describe the capability apart from host state;
    /// GetCapabilities carries the live value.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilityDefinitions()
        => new[] { Create(CapabilityAvailability.Available()) };

    /// <summary>
    /// A delegate that returns null is reported as an empty string, so callers always get a
    /// non-null version.
    /// </summary>
    public string GetAvailabilityVersion() => _availabilityVersion() ?? string.Empty;

    /// <summary>
    /// Any other ID, including one with different casing, gets a fixed unavailable result and the
    /// delegate is not called.
    /// </summary>
    public CapabilityAvailability GetCapabilityAvailability(string capabilityId)
        => string.Equals(capabilityId, CapabilityId, System.StringComparison.Ordinal)
            ? _availability()
            : CapabilityAvailability.Unavailable("Unknown Twin Sets interaction capability.");

    /// <summary>
    /// Shared builder, so live and definition records differ only in Availability; RequiresApproval
    /// is set even though the risk is only HostView.
    /// </summary>
    private static CapabilityInfo Create(CapabilityAvailability availability) => new()
    {
        SchemaVersion = "2026-10-13",
        CapabilityId = CapabilityId,
        DisplayName = "Open Twin Sets",
        Description = "Opens or attaches to the real native Twin Sets dialog through the generic semantic host-interaction flow. Native Twin Sets forms retain state, validation, prompts, and mutation ownership.",
        Lane = CapabilityLane.HostInteraction,
        Domain = { "model", "digitalTwin", "water", "sewer", "storm" },
        ObjectType = "twinSetsDialog",
        Licenses = { "Water", "Water Pro", "Sewer", "Sewer 2D" },
        HostMode = { "arcgis" },
        InteractionKind = "semanticUi",
        Risk = CapabilityRisk.HostView,
        RequiresApproval = true,
        Availability = availability,
        ArgumentSchema = TwinSetsInteractionArguments.OpenSchema,
        Examples =
        {
            new CapabilityExample
            { Label = "Open Twin Sets", ArgumentsJson = "{\"surfaceKind\":\"twinSets\"}" },
            new CapabilityExample
            {
                Label = "Attach to one visible Twin Sets dialog",
                ArgumentsJson = "{\"surfaceKind\":\"twinSets\",\"surfaceId\":\"twinSets:...\"}"
            }
        }
    };
}

/// <summary>Parses the bounded, host-neutral inputs exposed to the native Twin Sets surface.</summary>
public static class TwinSetsInteractionArguments
{
    /// <summary>
    /// Advertised schema for open requests; TryParseOpenArguments enforces the same rules in code:
    /// object or null, only two properties, an exact kind and a non-blank ID. The surfaceId pattern
    /// is unanchored, so it matches any string holding at least one character outside the listed
    /// whitespace set, which rejects blank strings.
    /// </summary>
    internal static readonly JsonElement OpenSchema = JsonSerializer.SerializeToElement(new
    {
        type = new[] { "object", "null" },
        additionalProperties = false,
        properties = new Dictionary<string, object?>
        {
            ["surfaceKind"] = new
            {
                type = "string",
                @enum = new[] { "twinSets" },
                description = "Optional exact surface kind, without case or whitespace normalization."
            },
            ["surfaceId"] = new
            {
                type = new[] { "string", "null" },
                pattern = "[^\\t\\n\\v\\f\\r \\u0085\\u00a0\\u1680\\u2000-\\u200a\\u2028\\u2029\\u202f\\u205f\\u3000]",
                description = "Optional visible native surface ID; null means no requested surface. A supplied nonblank string is trimmed before native resolution."
            }
        }
    })!;

    /// <summary>
    /// An empty property map with additionalProperties false accepts only {} or null; every invoke
    /// command built in DescribeElement uses this as its argument schema.
    /// </summary>
    private static readonly JsonElement CommandSchema = JsonSerializer.SerializeToElement(new
    {
        type = new[] { "object", "null" },
        additionalProperties = false,
        properties = new Dictionary<string, object?>(),
        description = "No command options. Omitted/null arguments are also accepted. Execution confirmation tokens are owned by the gateway."
    })!;

    /// <summary>
    /// Convenience overload that discards the structured validation error.
    /// </summary>
    public static bool TryParseOpenArguments(
        JsonElement arguments,
        out string? surfaceId,
        out string error)
        => TryParseOpenArguments(arguments, out surfaceId, out error, out _);

    public static bool TryParseOpenArguments(
        JsonElement arguments,
        out string? surfaceId,
        out string error,
        out ArgumentValidationError? validation)
    {
        // Every out value is set first, so each return path leaves defined results; a success
        // without surfaceId leaves it null.
        surfaceId = null;
        error = string.Empty;
        validation = null;
        // Missing or null arguments mean: open with no requested surface.
        if (arguments.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null) return true;
        if (arguments.ValueKind != JsonValueKind.Object)
        {
            error = "Twin Sets arguments must be a JSON object.";
            validation = ArgumentReader.WrongType("arguments", "JSON object or null", arguments);
            return false;
        }

        // Each property is checked against the allowed names before the duplicate test, so an
        // unknown name is reported on its first occurrence.
        var names = new HashSet<string>(System.StringComparer.Ordinal);
        foreach (var property in arguments.EnumerateObject())
        {
            if (property.Name is not ("surfaceKind" or "surfaceId"))
            {
                error = $"Unknown Twin Sets argument '{property.Name}'.";
                validation = new ArgumentValidationError
                {
                    Code = "unknown", Path = ArgumentReader.PropertyPath("arguments", property.Name),
                    Expected = "surfaceKind or surfaceId",
                    Actual = JsonSerializer.Serialize(property.Name),
                    Message = error, Hint = "Use the selected capability's argumentSchema for accepted property names."
                };
                return false;
            }

            // Repeats must be rejected here because the TryGetProperty lookups below would see
            // only one of the duplicate values.
            if (!names.Add(property.Name))
            {
                error = $"Duplicate Twin Sets argument '{property.Name}'.";
                validation = new ArgumentValidationError
                {
                    Code = "duplicate", Path = ArgumentReader.PropertyPath("arguments", property.Name),
                    Expected = "one property with this name", Actual = "duplicate property", Message = error,
                    Hint = "Remove the duplicate property."
                };
                return false;
            }
        }

        // Kind is intentionally exact: this API does not localize, case-fold,
        // or trim capability instructions.
        if (arguments.TryGetProperty("surfaceKind", out var kind)
            && (kind.ValueKind != JsonValueKind.String || kind.GetString() != "twinSets"))
        {
            // For example, "TwinSets" or " twinSets" fails as invalidValue, while a number or null
            // fails as a wrong type.
            error = "surfaceKind must be exactly twinSets.";
            validation = kind.ValueKind == JsonValueKind.String
                ? new ArgumentValidationError
                {
                    Code = "invalidValue", Path = "arguments.surfaceKind",
                    Expected = "exactly twinSets",
                    Actual = JsonSerializer.Serialize(kind.GetString()), Message = error
                }
                : ArgumentReader.WrongType("arguments.surfaceKind", "string", kind);
            return false;
        }

        // An explicit null surfaceId is treated the same as an omitted one.
        if (arguments.TryGetProperty("surfaceId", out var id)
            && id.ValueKind != JsonValueKind.Null)
        {
            // Example: "   " gives code empty, and 5 gives a wrong-type error.
            if (id.ValueKind != JsonValueKind.String || string.IsNullOrWhiteSpace(id.GetString()))
            {
                error = "surfaceId must be a nonempty string or null.";
                validation = id.ValueKind == JsonValueKind.String
                    ? new ArgumentValidationError
                    {
                        Code = "empty", Path = "arguments.surfaceId",
                        Expected = "nonblank string or null", Actual = "blank string", Message = error
                    }
                    : ArgumentReader.WrongType("arguments.surfaceId", "nonempty string or null", id);
                return false;
            }

            // Trimming happens only after the blank check, so "  twinSets:1 " becomes "twinSets:1"
            // and the result is never empty.
            surfaceId = id.GetString()!.Trim();
        }
        return true;
    }

    /// <summary>
    /// Null or missing command arguments are valid and give a null result; anything else is judged
    /// by ArgumentReader.Object at path arguments.
    /// </summary>
    public static ArgumentValidationError? ValidateCommand(JsonElement arguments)
        => arguments.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null
            ? null
            : ArgumentReader.Object(arguments, "arguments");

    /// <summary>Converts a JSON semantic value to the host UI's standard CLR representation.</summary>
    public static object? ToSemanticValue(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.String => value.GetString(),
        JsonValueKind.True => true,
        JsonValueKind.False => false,
        JsonValueKind.Undefined or JsonValueKind.Null => null,
        _ => value.ToString()
    };

    /// <summary>
    /// Known action IDs get an invoke command and known value IDs get a set-value schema; any other
    /// element comes back as the same instance.
    /// </summary>
    public static HostInteractionElement DescribeElement(HostInteractionElement element)
    {
        var actionElement = element.ElementId is "create" or "createGlobal" or "createFromSelection"
            or "clone" or "merge" or "delete" or "refresh" or "close" or "confirm" or "cancel";
        var valueElement = element.ElementId is "selectedTypeId" or "selectedTwinSetName" or "mergeTarget"
            or "name" or "applySelection";
        if (!actionElement && !valueElement) return element;

        // The new element copies every shown field and adds either the command list or the value
        // schema; applySelection accepts only a Boolean, while other value fields accept any JSON
        // type.
        return new HostInteractionElement
        {
            ElementId = element.ElementId,
            DisplayName = element.DisplayName,
            Description = element.Description,
            ElementType = element.ElementType,
            Mode = element.Mode,
            IsEnabled = element.IsEnabled,
            IsVisible = element.IsVisible,
            Value = element.Value,
            SupportedCommands = element.SupportedCommands,
            CommandDescriptions = actionElement
                ? new[]
                {
                    new HostInteractionCommand
                    {
                        // Confirmation is required only when the element's Mode is "execute";
                        // other action elements are invoked without it.
                        CommandId = "invoke",
                        DisplayName = element.DisplayName,
                        RequiresConfirmation = element.Mode == "execute",
                        ArgumentSchema = CommandSchema
                    }
                }
                : null,
            SetValueSchema = valueElement
                ? element.ElementId == "applySelection"
                    ? JsonSerializer.SerializeToElement(new
                    {
                        type = "boolean",
                        description = "Actual Boolean for the native name-input child. The native child checks availability before type; no string or null conversion is accepted for this field."
                    })
                    : JsonSerializer.SerializeToElement(new
                    {
                        type = new[] { "string", "number", "boolean", "null", "object", "array" },
                        description = "Strings are passed unchanged; numeric/object/array values use JSON text, booleans remain boolean and null becomes null before the native form uses ToString or empty text. Exact type/set/merge options and native child name validation remain authoritative."
                    })
                : null
        };
    }
}
