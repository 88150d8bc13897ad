/*
 * Turns a feature's raw attribute codes into domain names, choosing for each field between its
 * subtype's lookups and the defaults. The constructor rewrites every code with CodeKey into an
 * ordinal string key, so lookups in Describe match values by kind and numeric value rather than by
 * object equality. Describe reads the subtype field's value to pick a subtype entry, maps each
 * attribute whose code is found, and then writes the subtype's display name under the subtype
 * field.
 */
namespace CyneTra.AssetModule.Service;

/// <summary>
/// Describes GIS attribute codes by their coded-value domain names. Subtype-member fields use
/// the matching subtype's domain set; defaults apply to shared or non-subtype fields.
/// </summary>
internal sealed class GisSourceAttributeDomains
{
    /// <summary>
    /// Runs the reader and turns a null result or a NotSupportedException into an empty string; any
    /// other exception propagates to the caller.
    /// </summary>
    internal static string ReadSubtypeField(Func<string> read)
    {
        try { return read() ?? string.Empty; }
        catch (NotSupportedException) { return string.Empty; }
    }


    private readonly string _subtypeField;
    /// <summary>
    /// Outer keys are field names and inner keys are CodeKey strings, both compared ordinally and
    /// so case-sensitively.
    /// </summary>
    private readonly Dictionary<string, Dictionary<string, string>> _defaults;
    /// <summary>
    /// Keyed by the CodeKey of each subtype code.
    /// </summary>
    private readonly Dictionary<string, (string Name, Dictionary<string, Dictionary<string, string>> Fields)>
        _subtypes;

    /// <param name="defaults">Per-field code→domain-name lookups for non-subtype fields.</param>
    /// <param name="subtypes">Subtype code, display name, and per-field domain lookups.</param>
    internal GisSourceAttributeDomains(
        string subtypeField,
        IReadOnlyDictionary<string, IReadOnlyDictionary<object, string>> defaults,
        IEnumerable<SubtypeDomains> subtypes)
    {
        _subtypeField = subtypeField;
        _defaults = Index(defaults);
        // Two subtype codes with the same key, such as int 1 and long 1 (both "n:1e0"), make
        // ToDictionary throw, and so does a null code, because its key is null.
        _subtypes = subtypes.ToDictionary(
            item => CodeKey(item.Code)!,
            item => (item.Name, Index(item.Fields)),
            StringComparer.Ordinal);
    }

    internal Dictionary<string, string> Describe(IReadOnlyDictionary<string, object> attributes)
    {
        var result = new Dictionary<string, string>(StringComparer.Ordinal);
        // A missing subtype field leaves subtypeCode null, so no subtype is matched.
        attributes.TryGetValue(_subtypeField, out var subtypeCode);
        var key = CodeKey(subtypeCode);
        // The default tuple has null Fields, which the later checks treat as "no subtype matched".
        var subtype = key is not null && _subtypes.ContainsKey(key)
            ? _subtypes[key]
            : default;

        foreach (var pair in attributes)
        {
            // Null, DBNull and non-finite codes have no key, so those attributes are left out of
            // the result.
            var code = CodeKey(pair.Value);
            if (code is null)
            {
                continue;
            }

            // The subtype's lookups win only for fields the subtype defines; even with a matched
            // subtype, other fields fall back to the defaults.
            var fields = subtype.Fields is not null && subtype.Fields.ContainsKey(pair.Key)
                ? subtype.Fields
                : _defaults;
            // An attribute with no matching domain entry is omitted rather than copied raw.
            if (fields.TryGetValue(pair.Key, out var domain) && domain.TryGetValue(code, out var value))
            {
                result[pair.Key] = value;
            }
        }

        if (subtype.Fields is not null)
        {
            // Overwrites any domain name that the loop wrote for the subtype field.
            result[_subtypeField] = subtype.Name;
        }

        return result;
    }

    private static Dictionary<string, Dictionary<string, string>> Index(
        IReadOnlyDictionary<string, IReadOnlyDictionary<object, string>> fields) =>
        fields.ToDictionary(
            field => field.Key,
            field => field.Value.ToDictionary(
                pair => CodeKey(pair.Key)!,
                pair => pair.Value,
                StringComparer.Ordinal),
            StringComparer.Ordinal);

    /// <summary>
    /// The prefixes keep kinds apart, so the string "1" ("s:1") never matches the number 1
    /// ("n:1e0").
    /// </summary>
    private static string? CodeKey(object? value)
    {
        if (value is null || value == DBNull.Value)
        {
            return null;
        }

        if (value is string text)
        {
            return "s:" + text;
        }

        // Every numeric type becomes a sign, significant digits with no leading or trailing zeros,
        // and a base-ten exponent. For example, decimal 12.50 becomes "n:125e-1", int 1250 becomes
        // "n:125e1", and double 1.5E-05 becomes "n:15e-6".
        if (value is byte or sbyte or short or ushort or int or uint or long or ulong or float or double or decimal)
        {
            // The "R" format keeps every digit needed to round-trip a double or float.
            var number = value is double doubleValue ? doubleValue.ToString("R", System.Globalization.CultureInfo.InvariantCulture) :
                value is float floatValue ? floatValue.ToString("R", System.Globalization.CultureInfo.InvariantCulture) :
                Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture)!;
            // NaN and infinities get no key, as if the value were missing.
            if ((value is double v && !double.IsFinite(v)) || (value is float f && !float.IsFinite(f)))
            {
                return null;
            }

            var parts = number.Split('E', 'e');
            var mantissa = parts[0];
            // The sign is removed so that the zero trimming below sees only digits.
            var negative = mantissa.StartsWith("-", StringComparison.Ordinal);
            if (negative)
            {
                mantissa = mantissa[1..];
            }

            var exponent = parts.Length == 2 ? int.Parse(parts[1], System.Globalization.CultureInfo.InvariantCulture) : 0;
            var decimalPoint = mantissa.IndexOf('.');
            if (decimalPoint >= 0)
            {
                exponent -= mantissa.Length - decimalPoint - 1;
            }

            var digits = mantissa.Replace(".", "").TrimStart('0');
            // Any zero, including -0.0 and 0.00, maps to the single key "n:0".
            if (digits.Length == 0)
            {
                return "n:0";
            }

            var trimmedZeros = digits.Length;
            digits = digits.TrimEnd('0');
            exponent += trimmedZeros - digits.Length;
            return "n:" + (negative ? "-" : "") + digits + "e" + exponent.ToString(System.Globalization.CultureInfo.InvariantCulture);
        }

        // Other types are keyed by full type name plus invariant text, for example
        // "System.Boolean:True", so they match only values of the same type.
        return value.GetType().FullName + ":" +
               Convert.ToString(value, System.Globalization.CultureInfo.InvariantCulture);
    }

    /// <summary>
    /// Code is passed through CodeKey in the constructor, and Fields has the same shape as the
    /// constructor's defaults.
    /// </summary>
    internal sealed record SubtypeDomains(
        object? Code,
        string Name,
        IReadOnlyDictionary<string, IReadOnlyDictionary<object, string>> Fields);
}
