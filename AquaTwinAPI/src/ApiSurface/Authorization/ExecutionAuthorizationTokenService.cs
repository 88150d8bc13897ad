/*
 * Keeps one-time confirmation tokens in memory, each tied to a caller binding and to a canonical
 * JSON preview of the operation it authorizes. Create builds that preview by canonicalizing the
 * binding fields, context, arguments and target, then hashing the result. Issue stores the preview
 * under a fresh random token. Consume or ConsumePrepared later looks the token up, removes it, and
 * checks the binding plus either the preview digest or the canonical arguments. All token state
 * lives in three collections guarded by one lock, swept for expiry against an injectable clock at
 * the start of every issue and consume.
 */
using System;
using System.Buffers;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;

namespace AquaTwinAPI.ApiSurface.Authorization;

/// <summary>
/// Issues and consumes one-time confirmation tokens bound to the exact
/// execution preview, with an overall and a per-owner capacity.
/// </summary>
internal sealed class ExecutionAuthorizationTokenService
{
    /// <summary>
    /// Default limits of 256 live tokens in total and 16 per caller-and-scope pair; the constructor
    /// requires the owner limit to be no larger than the total.
    /// </summary>
    internal const int DefaultCapacity = 256;
    internal const int DefaultOwnerCapacity = 16;

    /// <summary>
    /// Single lock guarding _entries, _ownerCounts and _expiry, which are changed together so the
    /// three stay consistent.
    /// </summary>
    private readonly object _gate = new();
    private readonly Dictionary<string, TokenEntry> _entries =
        new(StringComparer.Ordinal);

    /// <summary>
    /// Live-token counts per owner key (caller ID and scope); RemoveEntry drops a key instead of
    /// storing zero, so only owners with live tokens appear here.
    /// </summary>
    private readonly Dictionary<string, int> _ownerCounts =
        new(StringComparer.Ordinal);

    /// <summary>
    /// Tokens ordered by expiry, so RemoveExpired can pop the earliest ones from Min without
    /// scanning every entry.
    /// </summary>
    private readonly SortedSet<ExpiryTicket> _expiry =
        new(ExpiryTicketComparer.Instance);

    private readonly Func<DateTimeOffset> _utcNow;
    private readonly int _capacity;
    private readonly int _ownerCapacity;

    /// <summary>
    /// Size of the expiry index, read under the lock; it matches the number of live entries as long
    /// as every insert and removal touches both collections.
    /// </summary>
    internal int AuxiliaryIndexCount
    {
        get
        {
            lock (_gate)
            {
                return _expiry.Count;
            }
        }
    }

    public ExecutionAuthorizationTokenService()
        : this(() => DateTimeOffset.UtcNow, DefaultCapacity, DefaultOwnerCapacity)
    {
    }

    /// <summary>
    /// Takes the clock as a delegate so expiry follows whatever time source is supplied; capacity
    /// must be positive and ownerCapacity must lie in 1..capacity, so (256, 300) throws.
    /// </summary>
    internal ExecutionAuthorizationTokenService(
        Func<DateTimeOffset> utcNow,
        int capacity = DefaultCapacity,
        int ownerCapacity = DefaultOwnerCapacity)
    {
        _utcNow = utcNow ?? throw new ArgumentNullException(nameof(utcNow));
        if (capacity <= 0)
        {
            throw new ArgumentOutOfRangeException(nameof(capacity));
        }
        if (ownerCapacity <= 0 || ownerCapacity > capacity)
        {
            throw new ArgumentOutOfRangeException(nameof(ownerCapacity));
        }
        _capacity = capacity;
        _ownerCapacity = ownerCapacity;
    }

    public ExecutionAuthorizationToken Issue(
        ExecutionAuthorizationBinding binding,
        ExecutionPreviewEnvelope executionPreview,
        TimeSpan ttl)
    {
        ArgumentNullException.ThrowIfNull(binding);
        ValidateBinding(binding);
        if (ttl <= TimeSpan.Zero)
        {
            throw new ArgumentOutOfRangeException(nameof(ttl));
        }

        DateTimeOffset now = _utcNow();
        string token = CreateToken();
        // With now at 12:00:00 and a five-minute ttl the token expires at 12:05:00, and any sweep
        // whose clock reads 12:05:00 or later drops it.
        DateTimeOffset expiresAt = now.Add(ttl);
        ArgumentNullException.ThrowIfNull(executionPreview);
        string ownerKey = CreateOwnerKey(binding);
        var ticket = new ExpiryTicket(token, expiresAt);
        var entry = new TokenEntry(
            binding, executionPreview, ownerKey, expiresAt, ticket);

        lock (_gate)
        {
            // Sweeping first lets expired tokens release their global and per-owner slots before
            // the limits are checked.
            RemoveExpired(now);
            // The global limit is checked first, so a full service reports the general message
            // even for an owner under its own limit.
            if (_entries.Count >= _capacity)
            {
                throw new ExecutionAuthorizationCapacityException(
                    "Execution confirmation-token capacity is occupied.");
            }

            // An owner with no live tokens has no key, and TryGetValue then leaves ownerCount at
            // zero.
            _ownerCounts.TryGetValue(ownerKey, out int ownerCount);
            // The owner key is caller and scope only, so tokens for different operation IDs from
            // the same caller in the same scope share this limit, although the message names the
            // current operation.
            if (ownerCount >= _ownerCapacity)
            {
                throw new ExecutionAuthorizationCapacityException(
                    "Execution confirmation-token capacity is occupied for '" +
                    $"{binding.OperationId}'.");
            }

            // The entry, the owner count and the expiry ticket are added together under the lock,
            // and RemoveEntry undoes all three.
            _entries[token] = entry;
            _ownerCounts[ownerKey] = ownerCount + 1;
            _expiry.Add(ticket);
        }

        return new ExecutionAuthorizationToken
        {
            ConfirmationToken = token,
            ExpiresAt = expiresAt
        };
    }

    public ExecutionAuthorizationTokenConsumption Consume(
        ExecutionAuthorizationBinding binding,
        string confirmationToken,
        ExecutionPreviewEnvelope executionPreview)
    {
        ArgumentNullException.ThrowIfNull(binding);
        ValidateBinding(binding);

        // A blank token yields an invalid result rather than an exception, whereas a blank binding
        // field throws in ValidateBinding.
        if (string.IsNullOrWhiteSpace(confirmationToken))
        {
            return ExecutionAuthorizationTokenConsumption.Invalid(
                "Execution confirmation token is required.");
        }

        DateTimeOffset now = _utcNow();
        ArgumentNullException.ThrowIfNull(executionPreview);

        DateTimeOffset expiresAt;
        lock (_gate)
        {
            // Expired tokens are swept before lookup, so a token past its expiry gets the same
            // "invalid or expired" result as an unknown one.
            RemoveExpired(now);
            if (!_entries.TryGetValue(confirmationToken, out TokenEntry entry))
            {
                return ExecutionAuthorizationTokenConsumption.Invalid(
                    "Execution confirmation token is invalid or expired.");
            }

            // A token is one-time evidence, independent of digest match.
            RemoveEntry(confirmationToken, entry);
            // Because the entry is already gone, a mismatched attempt uses up the token, and a
            // retry with the correct inputs then gets "invalid or expired".
            expiresAt = entry.ExpiresAt;

            // The binding is compared with its type's inequality operator and the preview by an
            // ordinal digest comparison; either difference yields an invalid result.
            if (entry.Binding != binding ||
                !string.Equals(
                    entry.ExecutionPreview.Digest,
                    executionPreview.Digest,
                    StringComparison.Ordinal))
            {
                return ExecutionAuthorizationTokenConsumption.Invalid(
                    "Execution confirmation token does not match the exact current target, inputs, operation, policy, or context.");
            }
        }

        // On success the preview supplied by the caller is returned, not the stored one; at this
        // point both have the same digest.
        return ExecutionAuthorizationTokenConsumption.Valid(
            expiresAt, executionPreview);
    }

    /// <summary>
    /// Consumes a token by comparing the canonical form of the given
    /// arguments with the arguments of the retained preview, and
    /// returns that retained preview on success.
    /// </summary>
    public ExecutionAuthorizationTokenConsumption ConsumePrepared(
        ExecutionAuthorizationBinding binding,
        string confirmationToken,
        JsonElement arguments)
    {
        ArgumentNullException.ThrowIfNull(binding);
        ValidateBinding(binding);

        if (string.IsNullOrWhiteSpace(confirmationToken))
        {
            return ExecutionAuthorizationTokenConsumption.Invalid(
                "Execution confirmation token is required.");
        }

        DateTimeOffset now = _utcNow();
        // An absent arguments element becomes an empty object, as in
        // ExecutionPreviewEnvelope.Create, so arguments omitted at issue and at consume both
        // compare as "{}".
        JsonElement effectiveArguments = arguments.ValueKind == JsonValueKind.Undefined
            ? JsonSerializer.SerializeToElement(new { })
            : arguments;
        // The caller's arguments are canonicalized before the lock; only the stored preview's
        // arguments are canonicalized while holding it.
        string canonicalArguments = ExecutionAuthorizationCanonicalizer.Canonicalize(
            effectiveArguments);

        DateTimeOffset expiresAt;
        ExecutionPreviewEnvelope retainedPreview;
        lock (_gate)
        {
            RemoveExpired(now);
            if (!_entries.TryGetValue(confirmationToken, out TokenEntry entry))
            {
                return ExecutionAuthorizationTokenConsumption.Invalid(
                    "Execution confirmation token is invalid or expired.");
            }

            // A token is one-time evidence, independent of match.
            RemoveEntry(confirmationToken, entry);
            expiresAt = entry.ExpiresAt;
            retainedPreview = entry.ExecutionPreview;

            // Comparison is on canonical form, so property order, string escaping and number
            // spelling such as 1.50 versus 1.5 do not matter, but array order and values do.
            if (entry.Binding != binding ||
                !string.Equals(
                    ExecutionAuthorizationCanonicalizer.Canonicalize(
                        retainedPreview.Arguments),
                    canonicalArguments,
                    StringComparison.Ordinal))
            {
                return ExecutionAuthorizationTokenConsumption.Invalid(
                    "Execution confirmation token does not match the exact current inputs, operation, policy, or context.");
            }
        }

        // Unlike Consume, this returns the preview retained at issue, so the caller receives the
        // stored target and context without rebuilding them.
        return ExecutionAuthorizationTokenConsumption.Valid(
            expiresAt, retainedPreview);
    }

    /// <summary>
    /// Scope, caller and operation ID must be non-blank; whitespace-only values count as missing.
    /// </summary>
    private static void ValidateBinding(ExecutionAuthorizationBinding binding)
    {
        if (string.IsNullOrWhiteSpace(binding.AuthorizationScope))
        {
            throw new ArgumentException(
                "Authorization scope is required.", nameof(binding));
        }
        if (string.IsNullOrWhiteSpace(binding.CallerId))
        {
            throw new ArgumentException(
                "Caller ID is required.", nameof(binding));
        }
        if (string.IsNullOrWhiteSpace(binding.OperationId))
        {
            throw new ArgumentException(
                "Operation ID is required.", nameof(binding));
        }
    }

    private void RemoveExpired(DateTimeOffset now)
    {
        // Stops at the first ticket expiring after now; a ticket whose expiry equals now counts as
        // expired.
        while (_expiry.Count > 0 && _expiry.Min!.ExpiresAt <= now)
        {
            ExpiryTicket ticket = _expiry.Min;
            _expiry.Remove(ticket);
            // The entry is dropped only if the one under this token still carries the ticket's
            // expiry, so an entry stored later under the same token string is not removed by an
            // older ticket.
            if (_entries.TryGetValue(ticket.Token, out TokenEntry entry) &&
                entry.ExpiresAt == ticket.ExpiresAt)
            {
                RemoveEntry(ticket.Token, entry);
            }
        }
    }

    /// <summary>
    /// May be called after RemoveExpired has already taken the ticket out; SortedSet.Remove then
    /// returns false and nothing else changes.
    /// </summary>
    private void RemoveEntry(string token, TokenEntry entry)
    {
        _entries.Remove(token);
        _expiry.Remove(entry.ExpiryTicket);
        // Counts go down by one, and a count of 1 or a missing key removes the key, e.g. 2 becomes
        // 1 but 1 removes the owner.
        if (_ownerCounts.TryGetValue(entry.OwnerKey, out int count) && count > 1)
        {
            _ownerCounts[entry.OwnerKey] = count - 1;
        }
        else
        {
            _ownerCounts.Remove(entry.OwnerKey);
        }
    }

    private static string CreateOwnerKey(ExecutionAuthorizationBinding binding)
    {
        // Joins caller ID and scope with a colon, so caller "a" in scope "b" gives "a:b".
        return binding.CallerId + ":" + binding.AuthorizationScope;
    }

    private static string CreateToken()
    {
        // 32 random bytes encode to 44 Base64 characters with one "=" pad; trimming it and
        // swapping "+" and "/" gives a 43-character base64url token.
        byte[] raw = RandomNumberGenerator.GetBytes(32);
        return Convert.ToBase64String(raw)
            .TrimEnd('=')
            .Replace('+', '-')
            .Replace('/', '_');
    }

    private sealed record TokenEntry(
        ExecutionAuthorizationBinding Binding,
        ExecutionPreviewEnvelope ExecutionPreview,
        string OwnerKey,
        DateTimeOffset ExpiresAt,
        ExpiryTicket ExpiryTicket);

    private sealed record ExpiryTicket(string Token, DateTimeOffset ExpiresAt);

    private sealed class ExpiryTicketComparer : IComparer<ExpiryTicket>
    {
        internal static ExpiryTicketComparer Instance { get; } = new();

        public int Compare(ExpiryTicket? left, ExpiryTicket? right)
        {
            if (ReferenceEquals(left, right)) return 0;
            if (left is null) return -1;
            if (right is null) return 1;

            // Breaking expiry ties by ordinal token makes distinct tickets with the same expiry
            // compare non-zero, which SortedSet needs to keep both.
            int time = left.ExpiresAt.CompareTo(right.ExpiresAt);
            return time != 0
                ? time
                : string.CompareOrdinal(left.Token, right.Token);
        }
    }
}

/// <summary>
/// Derives from InvalidOperationException, so handlers for that base type also catch a capacity
/// refusal from Issue.
/// </summary>
internal sealed class ExecutionAuthorizationCapacityException
    : InvalidOperationException
{
    public ExecutionAuthorizationCapacityException(string message)
        : base(message)
    {
    }
}

/// <summary>
/// Produces canonical JSON with ordinally ordered property names and
/// SHA-256 digests.
/// </summary>
internal static class ExecutionAuthorizationCanonicalizer
{
    /// <summary>
    /// Builds a tree of dictionaries, lists and primitives with sorted keys, serializes it to UTF-8
    /// and returns its SHA-256 as 64 uppercase hex characters.
    /// </summary>
    public static string HashArguments(JsonElement arguments)
    {
        object? canonical = BuildCanonicalValue(arguments);
        byte[] utf8 = JsonSerializer.SerializeToUtf8Bytes(canonical);
        byte[] hash = SHA256.HashData(utf8);
        return Convert.ToHexString(hash);
    }

    /// <summary>
    /// Null is hashed as the empty string, so HashText(null) and HashText("") give the same digest.
    /// </summary>
    public static string HashText(string value)
    {
        byte[] bytes = Encoding.UTF8.GetBytes(value ?? string.Empty);
        byte[] hash = SHA256.HashData(bytes);
        return Convert.ToHexString(hash);
    }

    private static object? BuildCanonicalValue(JsonElement element)
    {
        switch (element.ValueKind)
        {
            case JsonValueKind.Object:
                // Ordering before ToDictionary fixes the serialized key order; duplicate property
                // names make ToDictionary throw.
                return element.EnumerateObject()
                    .OrderBy(static property => property.Name, StringComparer.Ordinal)
                    .ToDictionary(
                        static property => property.Name,
                        static property => BuildCanonicalValue(property.Value),
                        StringComparer.Ordinal);

            case JsonValueKind.Array:
                return element.EnumerateArray()
                    .Select(BuildCanonicalValue)
                    .ToList();

            case JsonValueKind.String:
                return element.GetString();

            case JsonValueKind.Number:
                // Numbers that fit decimal are normalized with G29, which drops trailing zeros, so
                // 1.50 and 1.5 both give "1.5"; values such as 1e300 fall back to round-trip
                // double text.
                if (element.TryGetDecimal(out decimal decimalValue))
                {
                    return new CanonicalNumber(
                        decimalValue.ToString("G29",
                            System.Globalization.CultureInfo.InvariantCulture));
                }
                return new CanonicalNumber(
                    element.GetDouble().ToString("R",
                        System.Globalization.CultureInfo.InvariantCulture));

            case JsonValueKind.True:
                return true;

            case JsonValueKind.False:
                return false;

            case JsonValueKind.Undefined:
            case JsonValueKind.Null:
            default:
                return null;
        }
    }

    /// <summary>
    /// Writes compact JSON with ordinally sorted property names and normalized numbers, so equal
    /// values written with different layouts give identical strings.
    /// </summary>
    public static string Canonicalize(JsonElement value)
    {
        var buffer = new ArrayBufferWriter<byte>();
        using (var writer = new Utf8JsonWriter(
            buffer,
            new JsonWriterOptions { Indented = false, SkipValidation = false }))
        {
            WriteCanonical(writer, value);
        }

        return Encoding.UTF8.GetString(buffer.WrittenSpan);
    }

    private static void WriteCanonical(Utf8JsonWriter writer, JsonElement value)
    {
        switch (value.ValueKind)
        {
            case JsonValueKind.Object:
                writer.WriteStartObject();
                // Ordinal order compares UTF-16 code units, so "Z" precedes "a"; duplicate
                // property names are each written, in their original relative order.
                foreach (JsonProperty property in value.EnumerateObject()
                    .OrderBy(static candidate => candidate.Name, StringComparer.Ordinal))
                {
                    writer.WritePropertyName(property.Name);
                    WriteCanonical(writer, property.Value);
                }
                writer.WriteEndObject();
                break;

            case JsonValueKind.Array:
                writer.WriteStartArray();
                foreach (JsonElement item in value.EnumerateArray())
                {
                    WriteCanonical(writer, item);
                }
                writer.WriteEndArray();
                break;

            case JsonValueKind.String:
                writer.WriteStringValue(value.GetString());
                break;

            case JsonValueKind.Number:
                if (value.TryGetDecimal(out decimal decimalValue))
                {
                    // The writer still validates the raw number text, which follows the same
                    // decimal-then-double rule as BuildCanonicalValue.
                    writer.WriteRawValue(
                        decimalValue.ToString("G29", System.Globalization.CultureInfo.InvariantCulture),
                        skipInputValidation: false);
                }
                else
                {
                    writer.WriteRawValue(
                        value.GetDouble().ToString("R", System.Globalization.CultureInfo.InvariantCulture),
                        skipInputValidation: false);
                }
                break;

            case JsonValueKind.True:
                writer.WriteBooleanValue(true);
                break;

            case JsonValueKind.False:
                writer.WriteBooleanValue(false);
                break;

            case JsonValueKind.Undefined:
            case JsonValueKind.Null:
            default:
                // Null, undefined (for example a default JsonElement) and any other kind all
                // become JSON null.
                writer.WriteNullValue();
                break;
        }
    }

    /// <summary>
    /// Holds a number's invariant text, so the hashed tree does not depend on whether the value
    /// parsed as decimal or double.
    /// </summary>
    private sealed record CanonicalNumber(string Value);
}

/// <summary>
/// Deterministic evidence of the exact execution inputs, target and
/// context, kept as canonical JSON together with its digest.
/// </summary>
public sealed class ExecutionPreviewEnvelope
{
    public const string CurrentSchemaVersion = "2026-07-16";
    /// <summary>
    /// Upper bound of 256 KiB for the canonical preview's UTF-8 size; Create throws once the
    /// encoded text exceeds it.
    /// </summary>
    public const int MaximumCanonicalBytes = 262144;

    public string SchemaVersion { get; init; } = CurrentSchemaVersion;

    public string AuthorizationScope { get; init; } = string.Empty;
    public string OperationId { get; init; } = string.Empty;
    public string ContractVersion { get; init; } = string.Empty;
    public string Risk { get; init; } = string.Empty;
    public ExecutionContextSnapshot Context { get; init; } = new();
    public JsonElement Arguments { get; init; }
    public JsonElement Target { get; init; }
    public string CanonicalJson { get; init; } = string.Empty;
    public string Digest { get; init; } = string.Empty;

    /// <summary>
    /// Arguments and a JsonElement target are cloned so the envelope stays usable after the
    /// caller's JsonDocument is disposed; other targets are serialized to JSON first.
    /// </summary>
    internal static ExecutionPreviewEnvelope Create(
        ExecutionAuthorizationBinding binding,
        ExecutionContextSnapshot context,
        JsonElement arguments,
        object authorizationTarget)
    {
        ArgumentNullException.ThrowIfNull(binding);
        ArgumentNullException.ThrowIfNull(context);
        ArgumentNullException.ThrowIfNull(authorizationTarget);

        JsonElement effectiveArguments =
            arguments.ValueKind == JsonValueKind.Undefined
                ? JsonSerializer.SerializeToElement(new { })
                : arguments.Clone();
        JsonElement target = authorizationTarget is JsonElement element
            ? element.Clone()
            : JsonSerializer.SerializeToElement(authorizationTarget);

        // Policy and requiresApproval appear only in the canonical text and digest, not as
        // properties of the returned envelope, yet a change to either still changes the digest.
        JsonElement canonicalEnvelope = JsonSerializer.SerializeToElement(new
        {
            schemaVersion = CurrentSchemaVersion,
            authorizationScope = binding.AuthorizationScope,
            operationId = binding.OperationId,
            contractVersion = binding.ContractVersion,
            risk = binding.Risk,
            policy = binding.Policy,
            requiresApproval = binding.RequiresApproval,
            context,
            arguments = effectiveArguments,
            target
        });
        string canonical =
            ExecutionAuthorizationCanonicalizer.Canonicalize(canonicalEnvelope);
        // The limit counts UTF-8 bytes rather than characters, so non-ASCII text reaches it
        // sooner.
        int byteCount = Encoding.UTF8.GetByteCount(canonical);
        if (byteCount > MaximumCanonicalBytes)
        {
            throw new ExecutionPreviewTooLargeException(byteCount, MaximumCanonicalBytes);
        }

        // Digest is the uppercase hex SHA-256 of the canonical text, the value Consume compares;
        // SchemaVersion keeps its default, which equals the version written into the canonical
        // JSON.
        return new ExecutionPreviewEnvelope
        {
            AuthorizationScope = binding.AuthorizationScope,
            OperationId = binding.OperationId,
            ContractVersion = binding.ContractVersion,
            Risk = binding.Risk,
            Context = context,
            Arguments = effectiveArguments,
            Target = target,
            CanonicalJson = canonical,
            Digest = ExecutionAuthorizationCanonicalizer.HashText(canonical)
        };
    }
}
