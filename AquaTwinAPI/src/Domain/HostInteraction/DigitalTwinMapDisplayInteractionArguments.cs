/*
 * Provides the descriptive JSON that a map-display host interaction publishes: value descriptions
 * for known element ids, a command description for known command names, and the schema for opening
 * the surface. Unknown element ids and command names yield null, so callers can tell "not
 * described" apart from a description. Each description is built by serializing an anonymous
 * object, so the property names appear in lower case exactly as written. The two Read helpers take
 * the optional surfaceId and semanticKey selectors from the open arguments, and the semantic key
 * falls back to a caller-supplied delegate.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.Water;

namespace AquaTwinAPI.Domain.HostInteraction;

public static class DigitalTwinMapDisplayInteractionArguments
{
    /// <summary>
    /// Element ids that get the boolean scalar schema. All three arrays are searched with ordinal,
    /// case-sensitive comparison, so "NodeLabels" matches nothing and returns null.
    /// </summary>
    private static readonly string[] Booleans =
    [
        "nodeLabels","linkLabels","nodeUnits","linkUnits","flowDirections","heatMap",
    ];
    /// <summary>
    /// Combo ids share one base description, followed by a per-id sentence chosen in DescribeValue.
    /// </summary>
    private static readonly string[] Combos =
    [
        "nodes","links","nodeSymbology","linkSymbology","flowArrowSize",
        "savedSelection","time",
    ];
    /// <summary>
    /// Exactly thirteen command names. Any other name makes DescribeCommand return null.
    /// </summary>
    private static readonly string[] Commands =
    [
        "save","clearSelection","clearMap","createMap","editNodeSymbology",
        "editLinkSymbology","exportAllTimeSteps","autoBackward","backward",
        "forward","autoForward","stop","close",
    ];

    public static string? ReadSurfaceId(JsonElement arguments) =>
        FireFlowOptionsInteractionArguments.OptionalString(arguments, "surfaceId");

    /// <summary>
    /// The delegate is called only when OptionalString yields null. Any string it returns,
    /// including an empty one, is used as is and the fallback is skipped.
    /// </summary>
    public static string ReadSemanticKey(
        JsonElement arguments,
        Func<string> fallback) =>
        FireFlowOptionsInteractionArguments.OptionalString(
            arguments,
            "semanticKey") ?? fallback();

    /// <summary>
    /// The order of checks matters: Booleans first, then the two decimals ids, then Combos. For
    /// example, "heatMap" gets a schema array plus a description, "nodeDecimals" gets only a
    /// description, "time" gets the combo text with its time sentence, and "foo" returns null.
    /// </summary>
    public static JsonElement? DescribeValue(string elementId)
    {
        if (Booleans.Contains(elementId, StringComparer.Ordinal))
            return JsonSerializer.SerializeToElement(new
            {
                schema = new[] { FireFlowOptionsInteractionArguments.BooleanScalarSchema },
                description = "Water native Convert.ToBoolean accepts Boolean, numeric zero/nonzero and true/false text with native case/whitespace/NUL handling. Invalid text retains FormatException with an input diagnostic. The existing capacity-style converter does not unwrap object.value; objects/arrays become JSON text and converted null becomes empty text, which Boolean conversion rejects. Native checkbox callbacks and control state remain authoritative."
            });
        // These two ids are in none of the arrays, so they are matched here by an explicit
        // pattern.
        if (elementId is "nodeDecimals" or "linkDecimals") return JsonSerializer.SerializeToElement(new
        {
            description = "Water text assignment uses existing numeric-aware conversion without value-wrapper unwrapping; null becomes empty and other objects/arrays become JSON text. Native current-culture Double.TryParse then Convert.ToInt32 rounding checks representability before assignment. Malformed/empty text defaults zero and remains accepted; negative, fractional and non-dropdown text remains accepted when rounded value fits Int32. State/save uses the same conversion. No direct-action 0..6 bound is imposed. Already-overflowing native state must be repaired in the native dialog because MCP state guards precede setters."
        });
        if (!Combos.Contains(elementId, StringComparer.Ordinal)) return null;
        // Past the guard, elementId is one of the seven combos. The default arm therefore covers
        // only "nodes" and "links".
        var mapping = elementId switch
        {
            "nodeSymbology" or "linkSymbology" => "Selection preserves the native symbology-control status callback; it does not accept arbitrary nonblank names. Native symbology library/options remain authoritative.",
            "flowArrowSize" => "Native current combo items own accepted size text; the direct-action 1..15 validator is not copied into this setter.",
            "time" => "Native ToolStrip combo selection retains its existing active-time callback and loading behavior.",
            "savedSelection" => "Native saved-selection choices stay authoritative; SaveData later trims the selected name at its original phase.",
            _ => "Native model fields, trace/MSX choices, units and map behavior remain authoritative.",
        };
        // The base text ends with a space, so the chosen sentence is appended as a new sentence
        // without further joining.
        return JsonSerializer.SerializeToElement(new
        {
            description = "Water current native combo value. Prefer a string from this element's current value.options; other JSON uses native text conversion without value-wrapper unwrapping, and null becomes empty. Matching ignores case without trimming. Empty text clears only after no current item matches; whitespace does not clear. " + mapping
        });
    }

    /// <summary>
    /// requiresConfirmation is passed through unchanged; this method does not decide which commands
    /// need confirmation.
    /// </summary>
    public static IReadOnlyList<HostInteractionCommand>? DescribeCommand(
        string command,
        bool requiresConfirmation)
    {
        if (!Commands.Contains(command, StringComparer.Ordinal)) return null;
        // The named arms cover twelve of the thirteen guarded names, so the default arm is reached
        // only by "close".
        var behavior = command switch
        {
            "createMap" => "After existing authorization/start, awaits native SaveData and map rendering, with native current-step mode, busy-state cleanup and completed/failed outcome. No bridge render policy or new async behavior.",
            "clearMap" => "After existing authorization/start, awaits native SaveData and map hiding; native map state and failures remain authoritative.",
            "exportAllTimeSteps" => "After existing authorization/start, awaits native SaveData/all-step rendering. Native finally restores current-step mode and busy state; terminal result has suggestedPollAfterSeconds zero.",
            "save" => "After existing authorization/start, owns the saved-map child before ShowDialog and awaits its native completion. Current settings copy/name/path/persistence and cancellation remain native-owned; no argument-provided name/path.",
            "editNodeSymbology" or "editLinkSymbology" => "After existing authorization/start, owns the symbology editor child before ShowDialog and awaits completion. Native initialization/cancel/options refresh and modal lifetime remain authoritative.",
            "clearSelection" => "View-mode native clear-selection handler; its selection behavior remains unchanged.",
            "autoBackward" or "autoForward" => "View-mode native autoplay handler, with suggested poll interval one second. Existing native time loop/rendering, m_bStop and swallowed native loop failures are unchanged; no new execution or cancellation policy.",
            "backward" or "forward" => "View-mode native time-step handler retains current-index bounds and existing asynchronous map refresh behavior.",
            "stop" => "View-mode native stop handler sets the existing autoplay stop flag; it does not invent cancellation of rendering/model operations.",
            _ => "View-mode close works for Water and Sewer, preserving form closure, registration removal and modal lifetime. It precedes Water-only operation dispatch and adds no execution confirmation.",
        };
        // For example, "stop" gives "Arguments are ignored for stop. View-mode native stop handler
        // sets…", followed by the shared Water/Sewer sentence.
        var schema = JsonSerializer.SerializeToElement(new
        {
            description = $"Arguments are ignored for {command}. {behavior} Water exposes the listed commands; Sewer exposes only close. Existing lookup/UI dispatch/cancellation, applicable authorization and native outcome mappings remain unchanged."
        });
        return
        [
            new()
            {
                // Every command has the id "invoke". The command name appears only in DisplayName,
                // so callers must use DisplayName to tell the commands apart.
                CommandId = "invoke",
                DisplayName = command,
                RequiresConfirmation = requiresConfirmation,
                ArgumentSchema = schema,
            },
        ];
    }

    /// <summary>
    /// Serialized once, when the type is initialized, and every read returns that same element. It
    /// lists the members surfaceId, semanticKey and payload but declares no types and no required
    /// members, so it only describes the arguments and does not constrain them.
    /// </summary>
    public static JsonElement OpenSchema { get; } = JsonSerializer.SerializeToElement(new
    {
        properties = new
        {
            surfaceId = new
            {
                description = "Optional raw string from current visible surfaces. Missing/null/nonstring becomes absent; native resolver owns attachment and selector precedence."
            },
            semanticKey = new
            {
                description = "Optional raw string. Missing/null/nonstring lazily reads native registry state to generate water or sewer before attachment dispatch; a string including blank shadows that fallback. This fallback is still read when surfaceId is supplied."
            },
            payload = new
            {
                description = "Ignored; this capability uses native digitalTwinMapDisplay surfaces."
            },
        },
        description = "Every root shape is accepted; selectors are optional, extra members are ignored and last exact-case duplicates win. Open has no field/time/domain preloads: payload fields such as nodes or time are ignored. Support/cancellation precedes raw selector lookup and existing-surface attachment. After attachment misses, native registry domain and active time step select/initialize the modal Water or Sewer form; form ownership/registration precedes publication/display. Native readiness, modal dispatcher and lifetime remain unchanged. Water exposes the existing setters/commands; Sewer exposes read-only domain and View close only, with other semantic controls remaining NotReady."
    });
}
