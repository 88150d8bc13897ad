/*
 * Carries a capability ID, host kind and loosely typed named arguments, with getters that convert
 * an argument or return null when it is missing or of the wrong type.
 */
using CyneTra.AquaView.Contracts.HostViewer;

namespace AquaTwinAPI.Clients.AquaView;

public sealed class AquaViewReadRequest
{
    public string CapabilityId { get; init; } = string.Empty;

    public AquaViewHostKind HostKind { get; init; } = AquaViewHostKind.Unknown;

    /// <summary>
    /// The default dictionary ignores key case; a dictionary supplied at init uses its own
    /// comparer.
    /// </summary>
    public IReadOnlyDictionary<string, object?> Arguments { get; init; } =
        new Dictionary<string, object?>(StringComparer.OrdinalIgnoreCase);

    public string? GetString(string name)
    {
        return Arguments.TryGetValue(name, out var value) ? value?.ToString() : null;
    }

    /// <summary>
    /// Accepts int, long within int range, or text int.TryParse reads; a long of 3000000000, a
    /// double or a short gives null.
    /// </summary>
    public int? GetInt32(string name)
    {
        if (!Arguments.TryGetValue(name, out var value) || value is null)
        {
            return null;
        }

        return value switch
        {
            int intValue => intValue,
            long longValue when longValue is >= int.MinValue and <= int.MaxValue => (int)longValue,
            string text when int.TryParse(text, out var parsed) => parsed,
            _ => null
        };
    }

    public T? GetValue<T>(string name)
        where T : class
    {
        return Arguments.TryGetValue(name, out var value) ? value as T : null;
    }

    public IReadOnlyList<string>? GetStringList(string name)
    {
        if (!Arguments.TryGetValue(name, out var value) || value is null)
        {
            return null;
        }

        // A lone string is an IEnumerable of char, not of string, so it returns null rather than a
        // one-item list.
        return value switch
        {
            IReadOnlyList<string> strings => strings,
            IEnumerable<string> strings => strings.ToArray(),
            _ => null
        };
    }
}
