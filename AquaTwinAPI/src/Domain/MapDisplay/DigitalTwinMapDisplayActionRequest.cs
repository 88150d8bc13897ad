/*
 * Turns loosely typed JSON action arguments into a typed map display request, then range-checks
 * the numeric settings. Most settings accept two key spellings, and the first listed name whose
 * value has the right JSON kind wins. Wrong kinds are treated as absent rather than as errors.
 * Validation returns only the first failing rule. A nullable property left null means the caller
 * did not supply it, while CreateRender and ForceAddField always end up with concrete values.
 */
using System.Text.Json;

namespace AquaTwinAPI.Domain.MapDisplay;

public sealed class DigitalTwinMapDisplayActionRequest
{
    /// <summary>
    /// Nullable settings stay null when the key is missing or has an unusable type, so the runner
    /// can tell "not given" apart from a real false or 0.
    /// </summary>
    public string? NodeField { get; init; }
    public string? LinkField { get; init; }
    public string? SubcatchField { get; init; }
    public bool? ShowFlowDirection { get; init; }
    public bool? ShowCurrentTimeStepOnly { get; init; }
    public bool? ShowNodeLabel { get; init; }
    public bool? ShowNodeUnit { get; init; }
    public int? NodeDecimalPlaces { get; init; }
    public bool? ShowLinkLabel { get; init; }
    public bool? ShowLinkUnit { get; init; }
    public int? LinkDecimalPlaces { get; init; }
    public bool? ShowSubcatchLabel { get; init; }
    public bool? ShowSubcatchUnit { get; init; }
    public int? SubcatchDecimalPlaces { get; init; }
    public int? FlowArrowSize { get; init; }
    public bool? DisplayHeatMap { get; init; }
    public string? NodeSymbology { get; init; }
    public string? LinkSymbology { get; init; }
    public string? SubcatchSymbology { get; init; }
    public string? SavedSelection { get; init; }
    /// <summary>
    /// The initializer default matches the ?? true that Parse applies, so both ways of building the
    /// object agree.
    /// </summary>
    public bool CreateRender { get; init; } = true;
    public bool ForceAddField { get; init; }

    internal static DigitalTwinMapDisplayActionRequestParseResult Parse(JsonElement arguments)
    {
        // Lookup order matters. With {"nodes":5,"nodeField":"Pressure"}, the number under "nodes"
        // is skipped and NodeField becomes "Pressure". When both keys hold strings, "nodes" wins.
        var request = new DigitalTwinMapDisplayActionRequest
        {
            NodeField = ReadString(arguments, "nodes", "nodeField"),
            LinkField = ReadString(arguments, "links", "linkField"),
            SubcatchField = ReadString(arguments, "subcatchments", "subcatchField"),
            ShowFlowDirection = ReadBool(arguments, "flowDirections", "showFlowDirection"),
            ShowCurrentTimeStepOnly = ReadBool(arguments, "showCurrentTimeStepOnly", "currentTimeStepOnly"),
            ShowNodeLabel = ReadBool(arguments, "nodeLabels", "showNodeLabel"),
            ShowNodeUnit = ReadBool(arguments, "nodeUnits", "showNodeUnit"),
            NodeDecimalPlaces = ReadInt(arguments, "nodeDecimals", "nodeDecimalPlaces"),
            ShowLinkLabel = ReadBool(arguments, "linkLabels", "showLinkLabel"),
            ShowLinkUnit = ReadBool(arguments, "linkUnits", "showLinkUnit"),
            LinkDecimalPlaces = ReadInt(arguments, "linkDecimals", "linkDecimalPlaces"),
            ShowSubcatchLabel = ReadBool(arguments, "subcatchLabels", "showSubcatchLabel"),
            ShowSubcatchUnit = ReadBool(arguments, "subcatchUnits", "showSubcatchUnit"),
            SubcatchDecimalPlaces = ReadInt(arguments, "subcatchDecimals", "subcatchDecimalPlaces"),
            FlowArrowSize = ReadInt(arguments, "flowArrowSize"),
            DisplayHeatMap = ReadBool(arguments, "heatMap", "displayHeatMap"),
            NodeSymbology = ReadString(arguments, "nodeSymbology"),
            LinkSymbology = ReadString(arguments, "linkSymbology"),
            SubcatchSymbology = ReadString(arguments, "subcatchSymbology"),
            SavedSelection = ReadString(arguments, "savedSelection"),
            CreateRender = ReadBool(arguments, "createRender") ?? true,
            ForceAddField = ReadBool(arguments, "forceAddField") ?? false
        };

        // The checks run in this order and return on the first failure. With nodeDecimals 7 and
        // flowArrowSize 0, only the nodeDecimals message is reported.
        if (request.NodeDecimalPlaces.HasValue && !IsDecimalValid(request.NodeDecimalPlaces.Value))
        {
            return DigitalTwinMapDisplayActionRequestParseResult.Invalid("nodeDecimals must be between 0 and 6.");
        }

        if (request.LinkDecimalPlaces.HasValue && !IsDecimalValid(request.LinkDecimalPlaces.Value))
        {
            return DigitalTwinMapDisplayActionRequestParseResult.Invalid("linkDecimals must be between 0 and 6.");
        }

        if (request.SubcatchDecimalPlaces.HasValue && !IsDecimalValid(request.SubcatchDecimalPlaces.Value))
        {
            return DigitalTwinMapDisplayActionRequestParseResult.Invalid("subcatchDecimals must be between 0 and 6.");
        }

        // The range is inclusive, 1 to 15, so 1 and 15 pass and 0 or 16 is rejected.
        if (request.FlowArrowSize.HasValue && (request.FlowArrowSize.Value < 1 || request.FlowArrowSize.Value > 15))
        {
            return DigitalTwinMapDisplayActionRequestParseResult.Invalid("flowArrowSize must be between 1 and 15.");
        }

        return DigitalTwinMapDisplayActionRequestParseResult.Valid(request);
    }

    /// <summary>
    /// The range is inclusive, 0 to 6 decimal places. Values given as strings such as "7" are
    /// parsed first, so they are range-checked too.
    /// </summary>
    private static bool IsDecimalValid(int value)
    {
        return value is >= 0 and <= 6;
    }

    private static string? ReadString(JsonElement arguments, params string[] names)
    {
        // Arrays, null or a default JsonElement make every Read helper return null. Parse then
        // yields a valid request holding only CreateRender true and ForceAddField false.
        if (arguments.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        foreach (var name in names)
        {
            if (arguments.TryGetProperty(name, out var property) &&
                property.ValueKind == JsonValueKind.String)
            {
                // The result is trimmed but never turned into null, so "  " yields an empty
                // string, not "not supplied".
                return property.GetString()?.Trim();
            }
        }

        return null;
    }

    private static int? ReadInt(JsonElement arguments, params string[] names)
    {
        if (arguments.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        foreach (var name in names)
        {
            if (!arguments.TryGetProperty(name, out var property))
            {
                continue;
            }

            // A JSON number that is fractional or outside Int32 fails here and does not match the
            // string check either. The loop then tries the next name, and if none fits the value
            // counts as absent and is never range-checked. For example, 3.5 gives null.
            if (property.ValueKind == JsonValueKind.Number && property.TryGetInt32(out var numberValue))
            {
                return numberValue;
            }

            // Numeric strings are accepted, so "3" becomes 3. int.TryParse also allows surrounding
            // whitespace, so " 3 " works too.
            if (property.ValueKind == JsonValueKind.String && int.TryParse(property.GetString(), out var stringValue))
            {
                return stringValue;
            }
        }

        return null;
    }

    private static bool? ReadBool(JsonElement arguments, params string[] names)
    {
        if (arguments.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        foreach (var name in names)
        {
            if (!arguments.TryGetProperty(name, out var property))
            {
                continue;
            }

            // Only real JSON booleans or bool.TryParse text ("true"/"False", any case) count. "1"
            // or "yes" is skipped like a missing key.
            if (property.ValueKind == JsonValueKind.True)
            {
                return true;
            }

            if (property.ValueKind == JsonValueKind.False)
            {
                return false;
            }

            if (property.ValueKind == JsonValueKind.String && bool.TryParse(property.GetString(), out var stringValue))
            {
                return stringValue;
            }
        }

        return null;
    }
}
