/*
 * Holds the fire-flow capacity curve dialog's state and turns native dialog text into typed
 * values. When parsing or a write request fails, it attaches a structured diagnostic to the
 * exception. The interval helpers hand their parsing to NativeSemanticValueReader, and the Options
 * percentage parser uses StringHandling.Pct2Dbl. The Options helpers store a
 * ScoringInputDiagnostic in the exception's Data, keyed by that type, so callers can read the
 * code, path, expected value, actual value and hint back out.
 */
using System.Text.Json;
using CyneTra.AssetModule.Risk;
using CyneTra.Core.Utl;

namespace CyneTra.ModelModule;

public sealed class FireFlowCapacityCurveDialogState
{
    public string JunctionId { get; init; } = string.Empty;
    /// <summary>
    /// Defaults to interval-count mode; the value "flowIncrement" is the other mode that
    /// IsFlowIncrement recognises.
    /// </summary>
    public string IntervalMode { get; init; } = "numberOfIntervals";
    public int IntervalCount { get; init; }
    public float FlowIncrement { get; init; }
    public string FlowUnit { get; init; } = string.Empty;
    public string PressureUnit { get; init; } = string.Empty;
    public IReadOnlyList<object> Curve { get; init; } = Array.Empty<object>();
    public int PointCount { get; init; }
}

internal static class FireFlowCapacityCurveSemanticInput
{
    /// <summary>
    /// A null value becomes empty text, so it compares as false; the match ignores case, so
    /// "FlowIncrement" is also true.
    /// </summary>
    internal static bool IsFlowIncrement(object? value) => string.Equals(Convert.ToString(value) ?? string.Empty, "flowIncrement", StringComparison.OrdinalIgnoreCase);
    internal static string IntervalCountText(object? value) => NativeSemanticValueReader.Int32Text(Convert.ToString(value) ?? string.Empty);
    /// <summary>
    /// The path defaults to the intervalCount element, so callers for that field need not pass it.
    /// </summary>
    internal static int IntervalCount(string text, string path = "elements.intervalCount.value") => NativeSemanticValueReader.Int32(text, path, "Correct Number of Intervals in the native dialog. This existing text overflows state readback, so the MCP live-state guard cannot admit a corrective setter.");
}

internal static class FireFlowOptionsSemanticInput
{
    internal static bool Boolean(object? value) => NativeSemanticValueReader.Boolean(value);

    internal static double Percentage(string text, string elementId)
    {
        try { return StringHandling.Pct2Dbl(text, 0d); }
        catch (FormatException ex)
        {
            // Actual is JSON-serialized, so empty or blank text still shows up quoted in the
            // diagnostic; highRiskCategory gets a read-only hint instead of a format example.
            Attach(ex, "invalidValue", "elements." + elementId + ".value", "native percentage text", JsonSerializer.Serialize(text),
                elementId == "highRiskCategory" ? "Correct the derived category text in the native Options dialog; highRiskCategory is read-only in MCP." : "Set " + elementId + " to percentage text such as 100% for a ratio of 1. Empty text becomes zero; native culture and parsing remain authoritative.");
            // The bare throw keeps the original stack trace and carries the attached Data entry to
            // the caller.
            throw;
        }
    }

    internal static InvalidOperationException ReadOnly(string elementId, string message) => Attach<InvalidOperationException>(new InvalidOperationException(message), "readOnly", "elementId", "a writable element from the current Options session", JsonSerializer.Serialize(elementId), "Read the session and choose an enabled element with a setValueSchema. This element is derived or view-only.");

    internal static InvalidOperationException Unknown(string elementId, string message, bool command = false) => Attach<InvalidOperationException>(new InvalidOperationException(message), "unknown", "elementId", command ? "a current Options command" : "a current writable Options element", JsonSerializer.Serialize(elementId), "Read the current Options session and use the exact supported elementId.");

    internal static InvalidOperationException Unavailable(string text, string message, string expected) => Attach<InvalidOperationException>(new InvalidOperationException(message), "invalidValue", "value", expected, JsonSerializer.Serialize(text), "Use an option from the current element's value.options. Matching ignores case but does not trim; an empty string clears dynamic combos only.");

    private static T Attach<T>(T exception, string code, string path, string expected, string actual, string hint) where T : Exception
    {
        // Keyed by the diagnostic type, so a second Attach on the same exception replaces the
        // earlier diagnostic.
        exception.Data[typeof(ScoringInputDiagnostic)] = new ScoringInputDiagnostic { Code = code, Path = path, Expected = expected, Actual = actual, Hint = hint };
        return exception;
    }
}
