/*
 * Keeps one process-wide execution lease for a running script tree, and parses numeric input
 * bounds from JSON exactly. A root run takes the lease with TryAcquire. Nested runs register
 * frames under it with TryAcquireChild and leave with ReleaseChild. The root can only Release once
 * its own frame is the last one left. IsActive reports whether a script id appears in any live
 * frame of the matching project context. ScriptNumericBound keeps each bound's raw JSON text as
 * sign, significant digits and decimal position, so bounds compare without double rounding, and it
 * precomputes an integer floor and ceiling clamped just outside the long range.
 */
using System.Collections.Concurrent;
using System.Globalization;
using System.Numerics;

namespace CyneTra.Application.Scripts;

internal static class ScriptExecutionLease
{
    private static readonly object Gate = new();
    /// <summary>
    /// Maps each live run id to its script id; the root's own frame stays here until Release, so
    /// Count is 1 when only the root remains.
    /// </summary>
    private static readonly Dictionary<string, string> Frames = new(StringComparer.Ordinal);
    /// <summary>
    /// Null means no lease is held; it is set and cleared together with s_context, always under
    /// Gate.
    /// </summary>
    private static string s_runId;
    private static ScriptProjectContext s_context;

    internal static bool IsAnyActive { get { lock (Gate) return s_runId is not null; } }

    internal static bool TryAcquire(string runId, ScriptProjectContext context, string scriptId)
    {
        // Both acquire methods take the project's mutation gate before Gate, always in the same
        // order.
        lock (ScriptLibrary.MutationGate(context))
        lock (Gate)
        {
            // Only one root lease exists at a time, whatever its context.
            if (s_runId is not null) return false;
            s_runId = runId;
            s_context = context;
            Frames.Add(runId, scriptId);
            return true;
        }
    }

    internal static bool TryAcquireChild(
        string rootRunId,
        string parentRunId,
        string runId,
        ScriptProjectContext context,
        string scriptId)
    {
        lock (ScriptLibrary.MutationGate(context))
        lock (Gate)
        {
            // A child is refused unless it belongs to the current root, matches the same project
            // context and names an already registered parent, and unless its own run id is new.
            if (s_runId != rootRunId || s_context?.Matches(context) != true || !Frames.ContainsKey(parentRunId) ||
                Frames.ContainsKey(runId)) return false;
            Frames.Add(runId, scriptId);
            return true;
        }
    }

    internal static void ReleaseChild(string runId)
    {
        // The root's frame is skipped here; only Release removes it.
        lock (Gate) if (runId != s_runId) Frames.Remove(runId);
    }

    internal static bool IsActive(ScriptProjectContext context, string scriptId)
    { lock (Gate) return s_context?.Matches(context) == true && Frames.Values.Contains(scriptId, StringComparer.Ordinal); }

    internal static void Release(string runId)
    {
        lock (Gate)
        {
            // A run id that is not the current root is ignored rather than treated as an error.
            if (!StringComparer.Ordinal.Equals(s_runId, runId)) return;
            // Throws while any child frame is still registered, and the lease stays held.
            if (Frames.Count != 1) throw new InvalidOperationException("Child frames must settle before releasing their root lease.");
            Frames.Clear();
            s_runId = null;
            s_context = null;
        }
    }
}

internal sealed class ScriptInputContractException(string message) : Exception(message);

internal sealed record ScriptInputChoice(string Value, string Label);

internal sealed record ScriptInputDeclaration(
    string Name,
    string Type,
    bool HasDefault,
    object DefaultValue,
    ScriptNumericBound Minimum,
    ScriptNumericBound Maximum,
    bool Required = true,
    string Format = null,
    IReadOnlyList<ScriptInputChoice> Choices = null,
    string Mode = null,
    IReadOnlyList<string> Extensions = null,
    string ChoicesSource = null,
    string Description = null,
    bool Multiple = false);

internal sealed class ScriptNumericBound : IComparable<ScriptNumericBound>
{
    /// <summary>
    /// The sentinels sit one past each end of the long range, so a clamped value shows that the
    /// bound falls outside long.
    /// </summary>
    private static readonly BigInteger LongMinimumSentinel = new BigInteger(long.MinValue) - BigInteger.One;
    private static readonly BigInteger LongMaximumSentinel = new BigInteger(long.MaxValue) + BigInteger.One;
    private readonly bool negative;
    /// <summary>
    /// Holds the digits with leading zeros removed and trailing zeros kept; the magnitude is
    /// 0.digits × 10^decimalPosition, and zero is stored as "0" with position 1.
    /// </summary>
    private readonly string significantDigits;
    private readonly BigInteger decimalPosition;

    internal string JsonNumber { get; }
    internal double ApproximateValue { get; }
    internal BigInteger FloorInteger { get; }
    internal BigInteger CeilingInteger { get; }

    private ScriptNumericBound(
        string jsonNumber,
        double approximateValue,
        bool negative,
        string significantDigits,
        BigInteger decimalPosition,
        BigInteger floorInteger,
        BigInteger ceilingInteger)
    {
        JsonNumber = jsonNumber;
        ApproximateValue = approximateValue;
        this.negative = negative;
        this.significantDigits = significantDigits;
        this.decimalPosition = decimalPosition;
        FloorInteger = floorInteger;
        CeilingInteger = ceilingInteger;
    }

    internal static ScriptNumericBound Parse(System.Text.Json.JsonElement value, string name)
    {
        if (value.ValueKind != System.Text.Json.JsonValueKind.Number || !value.TryGetDouble(out var approximate) || !double.IsFinite(approximate))
            throw new ScriptInputContractException($"Input '{name}' bounds must be finite JSON numbers.");

        // Works on the raw text so every decimal digit is kept; the double is only the approximate
        // value.
        var text = value.GetRawText();
        var negative = text.StartsWith("-", StringComparison.Ordinal);
        var unsigned = negative ? text[1..] : text;
        var exponentIndex = unsigned.IndexOfAny(['e', 'E']);
        var mantissa = exponentIndex < 0 ? unsigned : unsigned[..exponentIndex];
        // The exponent is a BigInteger, so very large or very small exponents add to the position
        // without overflow.
        var exponent = exponentIndex < 0
            ? BigInteger.Zero
            : BigInteger.Parse(unsigned.Substring(exponentIndex + 1), NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture);
        var dot = mantissa.IndexOf('.');
        var fractionLength = dot < 0 ? 0 : mantissa.Length - dot - 1;
        var digits = dot < 0 ? mantissa : mantissa.Remove(dot, 1);
        digits = digits.TrimStart('0');
        // An all-zero mantissa, including "-0", becomes unsigned zero with floor and ceiling 0.
        if (digits.Length == 0) return new(text, 0, false, "0", BigInteger.One, BigInteger.Zero, BigInteger.Zero);
        // For example, "12.5" gives digits "125", one fraction digit and position 2, while "1.5e1"
        // gives digits "15" and position 2, meaning 15.
        var position = new BigInteger(digits.Length - fractionLength) + exponent;
        const int exactIntegerDigits = 19;
        // More than 19 integer digits cannot fit in a long, so floor and ceiling saturate to the
        // sentinel for the number's sign.
        if (position > exactIntegerDigits)
        {
            var saturated = negative ? LongMinimumSentinel : LongMaximumSentinel;
            return new(text, approximate, negative, digits, position, saturated, saturated);
        }

        BigInteger integerPart;
        bool hasFraction;
        // This is a magnitude below 1; for example, "0.05" has position -1, so the integer part is
        // 0 and a fraction remains.
        if (position <= 0) { integerPart = BigInteger.Zero; hasFraction = true; }
        else
        {
            var integerLength = (int)position;
            // Missing integer digits are padded with zeros, so digits "1" with position 3 give
            // 100.
            var wholeDigits = digits.Length >= integerLength ? digits[..integerLength] : digits.PadRight(integerLength, '0');
            integerPart = BigInteger.Parse(wholeDigits, NumberStyles.None, CultureInfo.InvariantCulture);
            hasFraction = digits.Length > integerLength && HasNonZeroDigit(digits.AsSpan(integerLength));
        }
        var positiveFloor = integerPart;
        var positiveCeiling = hasFraction ? integerPart + BigInteger.One : integerPart;
        // For negatives the floor and ceiling swap and negate: "-2.5" has integer part 2 plus a
        // fraction, so its floor is -3 and its ceiling is -2.
        var floor = negative ? -positiveCeiling : positiveFloor;
        var ceiling = negative ? -positiveFloor : positiveCeiling;
        // A 19-digit value can still exceed long, so Clamp caps it at the sentinels.
        return new(text, approximate, negative, digits, position, Clamp(floor), Clamp(ceiling));
    }

    public int CompareTo(ScriptNumericBound other)
    {
        if (other is null) return 1;
        // Zero has no meaningful position, so it is ordered by the other side's sign alone.
        var zeroComparison = significantDigits == "0" || other.significantDigits == "0";
        if (zeroComparison) return significantDigits == "0"
            ? other.significantDigits == "0" ? 0 : other.negative ? 1 : -1
            : negative ? -1 : 1;
        if (negative != other.negative) return negative ? -1 : 1;
        // Within one sign, a larger position means a larger magnitude, because the digits have no
        // leading zeros.
        var comparison = decimalPosition.CompareTo(other.decimalPosition);
        if (comparison == 0)
        {
            var count = Math.Max(significantDigits.Length, other.significantDigits.Length);
            for (var i = 0; i < count; i++)
            {
                // Shorter digit strings are padded with '0', so "1.50" and "1.5" compare equal.
                var left = i < significantDigits.Length ? significantDigits[i] : '0';
                var right = i < other.significantDigits.Length ? other.significantDigits[i] : '0';
                if (left != right) { comparison = left.CompareTo(right); break; }
            }
        }
        // Magnitude order is reversed for negative numbers.
        return negative ? -comparison : comparison;
    }

    private static BigInteger Clamp(BigInteger value)
    {
        if (value < LongMinimumSentinel) return LongMinimumSentinel;
        if (value > LongMaximumSentinel) return LongMaximumSentinel;
        return value;
    }

    private static bool HasNonZeroDigit(ReadOnlySpan<char> digits)
    {
        foreach (var digit in digits) if (digit != '0') return true;
        return false;
    }
}
