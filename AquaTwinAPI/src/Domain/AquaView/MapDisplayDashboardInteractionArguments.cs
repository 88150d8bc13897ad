/*
 * Parses and strictly validates arguments for the Map Display dashboard, throwing
 * ArgumentException on an unknown member, a wrong JSON type or a blank string. ReadOpen produces
 * MapDisplayDashboardOpenOptions, whose ProjectPath can be compared with MatchesProjectPath.
 * ReadCommand accepts a command object whose type comes from a fixed list, and ReadDestination
 * returns the export folder. CommandSchema and DescribeCommand publish matching JSON schemas, each
 * wrapped as one "invoke" entry.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.HostInteraction;

namespace AquaTwinAPI.Domain.AquaView;

/// <summary>
/// ReadOpen yields (null, null, false, 180) when no arguments are given; a null ProjectPath makes
/// MatchesProjectPath accept any actual path.
/// </summary>
public sealed record MapDisplayDashboardOpenOptions(
    string? ProjectPath, string? Domain, bool RequireNewViewer, int TimeoutSeconds);

public static class MapDisplayDashboardInteractionArguments
{
    /// <summary>
    /// Must stay above DispatchSchema, whose enum copies this array during static initialization;
    /// ReadCommand checks command types against the same list ordinally.
    /// </summary>
    public static readonly string[] CommandTypes =
    {
        "refresh", "setViewMode", "seek", "play", "pause", "setSpeed", "selectAsset", "clearSelection",
        "zoomToAsset", "fitNetwork", "pickAsset", "setCamera", "setGround", "setLegendLayout",
        "setLayerVisibility", "setLayerStyle", "captureSession", "restoreSession",
        "openGraph", "saveStyle", "loadStyle", "resetStyle", "listReferenceLayers",
        "addReferenceLayer", "removeReferenceLayer", "setReferenceStyle", "refreshReferenceLayer",
    };

    /// <summary>
    /// The member names, Boolean type and 10 to 900 range repeat the checks that ReadOpen performs
    /// itself by throwing, so a change must be made in both places.
    /// </summary>
    public static JsonElement OpenSchema { get; } = JsonSerializer.SerializeToElement(new
    {
        type = "object",
        additionalProperties = false,
        properties = new
        {
            projectPath = new
            {
                type = "string",
                minLength = 1,
                description = "Expected current project folder or .aprx path. This operation never switches projects.",
            },
            domain = new { type = "string", @enum = new[] { "water", "sewer" } },
            requireNewViewer = new
            {
                type = "boolean",
                @default = false,
                description = "Reject any pre-existing Dashboard; required for regression ownership and cleanup.",
            },
            timeoutSeconds = new
            {
                type = "integer",
                minimum = 10,
                maximum = 900,
                @default = 180,
            },
        },
    });

    /// <summary>
    /// Only command.type is constrained; the per-type payload members named in the description are
    /// not checked, and the command object allows extra members.
    /// </summary>
    public static JsonElement DispatchSchema { get; } = JsonSerializer.SerializeToElement(new
    {
        type = "object",
        required = new[] { "command" },
        additionalProperties = false,
        properties = new
        {
            command = new
            {
                type = "object",
                required = new[] { "type" },
                properties = new { type = new { type = "string", @enum = CommandTypes } },
                description = "Fixed semantic command, never JavaScript. See mapDisplayState for available assets/fields and operation status. Payloads: setViewMode{mode:'2d'|'3d'}, seek{index}, play{direction?:1|-1}, setSpeed{speed:1|2|4|6}, selectAsset/zoomToAsset/pickAsset{assetKey}, setCamera{longitude,latitude,zoom,bearing?,pitch?}, setGround{opacity?,mode?,elevationMode?:'auto'|'model'}, setLegendLayout{layout}, setLayerVisibility{objectTypeId,visible}, setLayerStyle{objectTypeId,renderer?,labelsEnabled?,flowDirection?}, restoreSession{snapshotId}; saveStyle/loadStyle{name:'__aquatwin_test_...'}, addReferenceLayer/removeReferenceLayer/refreshReferenceLayer{layerId}, setReferenceStyle{layerId,style}. Capture stores a bounded in-session checkpoint. pickAsset exercises renderer picking at the projected feature. OpenGraph starts the same Graph-button flow and returns promptly; close it with closeGraph. Current-state validation remains in the same UI handlers.",
            },
        },
    });

    public static MapDisplayDashboardOpenOptions ReadOpen(JsonElement arguments)
    {
        // A missing or JSON null arguments value counts as no options and returns the defaults.
        if (arguments.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
            return new(null, null, false, 180);
        RequireObject(arguments, nameof(arguments));
        RequireKnownMembers(arguments, "projectPath", "domain", "requireNewViewer", "timeoutSeconds");
        var project = OptionalString(arguments, "projectPath");
        var domain = OptionalString(arguments, "domain");
        // Case-sensitive, so "Water" throws; a blank domain has already thrown inside
        // OptionalString.
        if (domain is not null and not ("water" or "sewer")) throw new ArgumentException(
            "domain must be water or sewer.");
        var requireNew = false;
        if (arguments.TryGetProperty("requireNewViewer", out var requireNewElement))
        {
            // Only JSON true or false is accepted; the string "true" or the number 1 throws.
            if (requireNewElement.ValueKind is not (JsonValueKind.True or JsonValueKind.False))
                throw new ArgumentException("requireNewViewer must be a Boolean.");
            requireNew = requireNewElement.GetBoolean();
        }
        var timeout = 180;
        // The chain short-circuits, so when timeoutSeconds is absent the timeout stays 180. When
        // it is present, the method throws for a non-number, a fraction such as 30.5, a value
        // beyond Int32, or a value outside 10 to 900 such as 5 or 901.
        if (arguments.TryGetProperty("timeoutSeconds", out var timeoutElement)
            && (timeoutElement.ValueKind != JsonValueKind.Number
                || !timeoutElement.TryGetInt32(out timeout)
                || timeout is < 10 or > 900))
            throw new ArgumentException("timeoutSeconds must be an integer from 10 to 900.");
        return new(project, domain, requireNew, timeout);
    }

    /// <summary>
    /// A null expected path always matches, and a blank actual path never does. For both paths, a
    /// file URI becomes its local path, Path.GetFullPath makes it absolute, and trailing slashes
    /// are stripped. The paths match when equal ignoring case, or when expected is a folder (not
    /// ending in .aprx) that equals the directory of actual. Expected C:\P\Case matches
    /// C:\P\Case\Case.aprx, but C:\P does not, because only the immediate parent is compared. Any
    /// exception returns false.
    /// </summary>
    public static bool MatchesProjectPath(string? expected, string? actual)
    {
        static string Canonical(string value)
        {
            if (Uri.TryCreate(value, UriKind.Absolute, out var uri) && uri.IsFile) value = uri.LocalPath;
            return Path.GetFullPath(value).TrimEnd('\\', '/');
        }
        if (expected is null) return true;
        if (string.IsNullOrWhiteSpace(actual)) return false;
        try
        {
            var first = Canonical(expected);
            var second = Canonical(actual);
            return string.Equals(first, second, StringComparison.OrdinalIgnoreCase)
                || (!first.EndsWith(".aprx", StringComparison.OrdinalIgnoreCase)
                    && string.Equals(first, Path.GetDirectoryName(second), StringComparison.OrdinalIgnoreCase));
        }
        catch { return false; }
    }

    /// <summary>
    /// Checks run in order: arguments is an object holding only command, and command is present and
    /// an object. Next, type must be a nonblank string from CommandTypes. Last, the raw JSON text
    /// of command may be at most 65,536 characters. Clone returns an element that stays valid after
    /// its source document is disposed.
    /// </summary>
    public static JsonElement ReadCommand(JsonElement arguments)
    {
        RequireObject(arguments, nameof(arguments));
        RequireKnownMembers(arguments, "command");
        if (!arguments.TryGetProperty("command", out var command))
            throw new ArgumentException("A command object is required.");
        RequireObject(command, "command");
        var type = OptionalString(command, "type");
        if (type is null || !CommandTypes.Contains(type, StringComparer.Ordinal))
            throw new ArgumentException("Unsupported Map Display semantic command type.");
        if (command.GetRawText().Length > 65_536)
            throw new ArgumentException("Map Display commands are limited to 64 KiB.");
        return command.Clone();
    }

    /// <summary>
    /// Only destinationFolder may appear, and it must be a nonblank string; it is returned
    /// untrimmed, with no path check here.
    /// </summary>
    public static string ReadDestination(JsonElement arguments)
    {
        RequireObject(arguments, nameof(arguments));
        RequireKnownMembers(arguments, "destinationFolder");
        return OptionalString(arguments, "destinationFolder")
            ?? throw new ArgumentException("destinationFolder is required.");
    }

    /// <summary>
    /// dispatch reuses the cached DispatchSchema; exportPackage and readAssetProperties are
    /// serialized anew on each call, and any other ID gets an object schema that allows no members.
    /// </summary>
    public static JsonElement CommandSchema(string id) => id switch
    {
        "dispatch" => DispatchSchema,
        "exportPackage" => JsonSerializer.SerializeToElement(new
        {
            type = "object",
            required = new[] { "destinationFolder" },
            additionalProperties = false,
            properties = new { destinationFolder = new
            {
                type = "string",
                minLength = 1,
            } },
            description = "Absolute new or empty output folder. Export uses the current Map Display definition and actual run; it never overwrites a populated folder.",
        }),
        "readAssetProperties" => JsonSerializer.SerializeToElement(new
        {
            type = "object",
            required = new[] { "assetKey", "timestepIndex" },
            additionalProperties = false,
            properties = new
            {
                assetKey = new
                {
                    type = "string",
                    minLength = 1,
                },
                timestepIndex = new { type = "integer", minimum = 0 },
            },
            description = "Read one explicitly identified model asset at one source timestep. No series or model inputs are loaded. The current native run is revalidated.",
        }),
        _ => JsonSerializer.SerializeToElement(new { type = "object", additionalProperties = false }),
    };

    /// <summary>
    /// Never returns null: any ID, known or not, becomes one "invoke" entry whose schema comes from
    /// CommandSchema.
    /// </summary>
    public static IReadOnlyList<HostInteractionCommand> DescribeCommand(
        string id, bool confirmation = false) =>
        new[] { new HostInteractionCommand
        {
            CommandId = "invoke",
            DisplayName = id,
            RequiresConfirmation = confirmation,
            ArgumentSchema = CommandSchema(id),
        } };

    private static void RequireObject(JsonElement value, string name)
    {
        if (value.ValueKind != JsonValueKind.Object) throw new ArgumentException(
            name + " must be a JSON object.");
    }

    /// <summary>
    /// Names are compared ordinally, so "ProjectPath" fails; every member, duplicates included,
    /// must be on the allowed list.
    /// </summary>
    private static void RequireKnownMembers(JsonElement value, params string[] allowed)
    {
        if (value.EnumerateObject().Any(item => !allowed.Contains(item.Name, StringComparer.Ordinal)))
            throw new ArgumentException("An unsupported argument member was supplied.");
    }

    /// <summary>
    /// An absent member returns null. A present one must be a nonblank JSON string, so JSON null,
    /// numbers and whitespace-only text throw. The value is returned untrimmed.
    /// </summary>
    private static string? OptionalString(JsonElement value, string name)
    {
        if (!value.TryGetProperty(name, out var item)) return null;
        if (item.ValueKind != JsonValueKind.String || string.IsNullOrWhiteSpace(item.GetString()))
            throw new ArgumentException(name + " must be a nonblank string.");
        return item.GetString();
    }
}
