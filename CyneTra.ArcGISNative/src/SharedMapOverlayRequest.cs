/*
 * Validates the JSON arguments of an overlay request and builds a request object from them. Parse
 * checks each optional property in turn, calls CheckDuplicates before reading any object, and uses
 * Invalid for every failure, with PropertyPath formatting the reported location. Accepted parts
 * are cloned, so the request stays usable after the source document is disposed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json;

namespace CyneTra.ArcGISNative;

public sealed class SharedMapOverlayRequest
{
    /// <summary>
    /// Returns the ValidationError that Invalid attached, or null for an ArgumentException raised
    /// elsewhere.
    /// </summary>
    public static ValidationError? GetDiagnostic(ArgumentException exception) =>
        exception.Data[typeof(ValidationError)] as ValidationError;

    public sealed record ValidationError(string Code, string Path, string Expected, string Actual, string Message);
    public bool Append { get; private set; }
    public JsonElement[] Graphics { get; private set; } = Array.Empty<JsonElement>();
    public JsonElement? Symbols { get; private set; }
    public JsonElement? ExtentBorder { get; private set; }
    /// <summary>
    /// Symbols alone do not count as drawing.
    /// </summary>
    public bool HasDrawing => Graphics.Length != 0 || ExtentBorder != null;

    /// <summary>
    /// An empty object yields replace mode with nothing to draw; top-level names other than the
    /// four read here are not rejected.
    /// </summary>
    public static SharedMapOverlayRequest Parse(JsonElement arguments)
    {
        if (arguments.ValueKind is not JsonValueKind.Object)
            throw Invalid("wrongType", "arguments", "object", arguments, "arguments must be an object.");
        // Rejecting duplicates first means each TryGetProperty below reads the only copy of its
        // name.
        CheckDuplicates(arguments, "arguments", "mode", "graphics", "symbols", "extentBorder");
        var result = new SharedMapOverlayRequest();
        if (arguments.TryGetProperty("mode", out var mode))
        {
            if (mode.ValueKind is not JsonValueKind.String || mode.GetString() is not ("replace" or "append"))
                throw Invalid(mode.ValueKind == JsonValueKind.String ? "invalidValue" : "wrongType", "arguments.mode", "'replace' or 'append'", mode, "mode must be 'replace' or 'append'.");
            // Append stays false when mode is absent, so replace is the default.
            result.Append = mode.GetString() == "append";
        }
        if (arguments.TryGetProperty("graphics", out var graphics))
        {
            if (graphics.ValueKind is not JsonValueKind.Array)
                throw Invalid("wrongType", "arguments.graphics", "array of native CIM objects", graphics, "graphics must be an array of at most 500 native CIM graphics.");
            if (graphics.GetArrayLength() is > 500)
                throw Invalid("limit", "arguments.graphics", "at most 500 native CIM objects", graphics, "graphics must be an array of at most 500 native CIM graphics.");
            // ToArray forces the Select, so the first non-object item throws with its index, e.g.
            // a string at position 2 reports arguments.graphics[2].
            result.Graphics = graphics.EnumerateArray().Select((value, index) => value.ValueKind is not JsonValueKind.Object ? throw Invalid("wrongType", $"arguments.graphics[{index}]", "native CIM object", value, "Each graphics item must be a native CIM graphic object.") : value.Clone()).ToArray();
        }
        if (arguments.TryGetProperty("symbols", out var symbols))
        {
            if (symbols.ValueKind is not JsonValueKind.Object)
                throw Invalid("wrongType", "arguments.symbols", "object of point, line and polygon native CIM symbols", symbols, "symbols must be an object of point, line and polygon native CIM symbols.");
            CheckDuplicates(symbols, "arguments.symbols", "point", "line", "polygon");
            foreach (var item in symbols.EnumerateObject())
            {
                // Unlike the top level, unknown keys are rejected here; "fill color" is reported
                // as arguments.symbols["fill color"].
                if (item.Name is not ("point" or "line" or "polygon")) throw Invalid("unknown", PropertyPath("arguments.symbols", item.Name), "point, line or polygon", item.Value, "symbols accepts point, line and polygon native CIM symbol objects only.");
                if (item.Value.ValueKind is not JsonValueKind.Object) throw Invalid("wrongType", $"arguments.symbols.{item.Name}", "native CIM object", item.Value, "symbols accepts point, line and polygon native CIM symbol objects only.");
            }
            result.Symbols = symbols.Clone();
        }
        if (arguments.TryGetProperty("extentBorder", out var border))
        {
            if (border.ValueKind is not JsonValueKind.Object) throw Invalid("wrongType", "arguments.extentBorder", "extent object", border, "extentBorder must be an extent object.");
            CheckDuplicates(border, "arguments.extentBorder", "xmin", "ymin", "xmax", "ymax", "wkid");
            // A missing key leaves value at its default, whose kind is Undefined, giving
            // "missing"; a number that fails TryGetDouble or is not finite gives "invalidValue";
            // other kinds give "wrongType".
            static double Coordinate(string key, ref JsonElement border)
            {
                if (!border.TryGetProperty(key, out var value) || value.ValueKind is not JsonValueKind.Number || !value.TryGetDouble(out var result) || !double.IsFinite(result))
                    throw Invalid(value.ValueKind == JsonValueKind.Undefined ? "missing" : value.ValueKind == JsonValueKind.Number ? "invalidValue" : "wrongType", $"arguments.extentBorder.{key}", "finite number", value, $"extentBorder.{key} must be a finite number.");
                return result;
            }
            // The || short-circuits, so y values are read only when xmin < xmax; with xmin 10 and
            // xmax 5 the border fails as invalidValue even if ymin is missing. Equal bounds also
            // fail.
            if (Coordinate("xmin", ref border) >= Coordinate("xmax", ref border) || Coordinate("ymin", ref border) >= Coordinate("ymax", ref border))
                throw Invalid("invalidValue", "arguments.extentBorder", "xmin < xmax and ymin < ymax", border, "extentBorder requires xmin < xmax and ymin < ymax.");
            // wkid is optional; 3.5 fails TryGetInt32 and gives invalidValue, while the string
            // "4326" gives wrongType.
            if (border.TryGetProperty("wkid", out var wkid) && (wkid.ValueKind != JsonValueKind.Number || !wkid.TryGetInt32(out var value) || value <= 0))
                throw Invalid(wkid.ValueKind == JsonValueKind.Number ? "invalidValue" : "wrongType", "arguments.extentBorder.wkid", "positive 32-bit integer", wkid, "extentBorder.wkid must be a positive integer.");
            result.ExtentBorder = border.Clone();
        }
        return result;
    }
    /// <summary>
    /// Only names in ownedFields are counted, so repeated unknown properties pass; comparison is
    /// ordinal, so "Mode" and "mode" are distinct.
    /// </summary>
    private static void CheckDuplicates(JsonElement value, string path, params string[] ownedFields)
    {
        var seen = new HashSet<string>(StringComparer.Ordinal);
        foreach (var property in value.EnumerateObject())
            if (ownedFields.Contains(property.Name, StringComparer.Ordinal) && !seen.Add(property.Name))
                throw Invalid("duplicate", PropertyPath(path, property.Name), "one property with this name", property.Value, $"{PropertyPath(path, property.Name)} is supplied more than once. Remove the duplicate property.");
    }
    /// <summary>
    /// Returns rather than throws, so callers can use it in throw expressions as well as
    /// statements.
    /// </summary>
    private static ArgumentException Invalid(string code, string path, string expected, JsonElement value, string message)
    {
        // Other kinds become their lowercase enum name, such as "string" or "null".
        var actual = value.ValueKind switch
        {
            JsonValueKind.Undefined => "missing",
            JsonValueKind.True or JsonValueKind.False => "boolean",
            _ => value.ValueKind.ToString().ToLowerInvariant(),
        };
        var diagnostic = new ArgumentException(message);
        // The path is prefixed only when the message lacks it: "mode must be..." becomes
        // "arguments.mode: mode must be...", while duplicate messages already contain it.
        diagnostic.Data[typeof(ValidationError)] = new ValidationError(code, path, expected, actual,
            message.Contains(path, StringComparison.Ordinal) ? message : $"{path}: {message}");
        return diagnostic;
    }
    /// <summary>
    /// Identifier-like names use dot notation; an empty name or one starting with a digit is
    /// JSON-quoted in brackets, e.g. arguments.symbols["1x"].
    /// </summary>
    private static string PropertyPath(string parent, string name) =>
        name.Length > 0 && (char.IsLetter(name[0]) || name[0] == '_') && name.All(c => char.IsLetterOrDigit(c) || c == '_')
            ? $"{parent}.{name}" : $"{parent}[{JsonSerializer.Serialize(name)}]";
}
