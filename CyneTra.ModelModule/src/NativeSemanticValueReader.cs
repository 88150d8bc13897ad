/*
 * Converts loosely typed input to bool or int. On a format error for booleans or an overflow for
 * integers, it stores a structured diagnostic in the exception's Data, keyed by the diagnostic
 * type, and then rethrows. Other exceptions pass through without a diagnostic.
 */
using CyneTra.AssetModule.Risk;
using CyneTra.Core.Utl;
using System;
using System.Text.Json;

namespace CyneTra.ModelModule
{
    internal static class NativeSemanticValueReader
    {
        internal static bool Boolean(object value)
        {
            try { return Convert.ToBoolean(value); }
            catch (FormatException ex)
            {
                ex.Data[typeof(ScoringInputDiagnostic)] = new ScoringInputDiagnostic
                {
                    Code = "invalidValue", Path = "value", Expected = "Boolean, numeric value, or Boolean text",
                    Actual = JsonSerializer.Serialize(value),
                    Hint = "Use true or false without quotes. Numeric values convert natively; text must parse as Boolean. Null reaches this dialog as empty text."
                };
                // throw; rethrows the same exception with its original stack trace, now carrying
                // the diagnostic entry.
                throw;
            }
        }

        internal static int Int32(string text, string path, string stateHint)
        {
            try { return StringHandling.Str2Int(text); }
            catch (OverflowException ex)
            {
                ex.Data[typeof(ScoringInputDiagnostic)] = new ScoringInputDiagnostic
                {
                    Code = "outOfRange", Path = path, Expected = "text whose native rounded conversion fits Int32",
                    Actual = JsonSerializer.Serialize(text),
                    Hint = path == "value"
                        ? "Use Int32-representable text. Native culture and rounding apply; malformed text still defaults to zero. The rejected text was not assigned."
                        : stateHint
                };
                throw;
            }
        }

        /// <summary>
        /// Validates text as an Int32 by converting it and discarding the number, then returns the
        /// original text unchanged.
        /// </summary>
        internal static string Int32Text(string text) { _ = Int32(text, "value", string.Empty); return text; }
    }
}
