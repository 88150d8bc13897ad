/*
 * Holds four validated identity strings for a Python run together with three caller-supplied
 * predicates, which are stored unevaluated so the holder can re-check peer authorization,
 * admission and context at each point of use.
 */
#nullable enable
using System;

namespace CyneTra.ArcGISProUI.Python
{
    internal sealed class AquaTwinPythonRunBinding
    {
        internal AquaTwinPythonRunBinding(
            string runId,
            string generation,
            string nonce,
            string callerId,
            Func<bool> isPeerAuthorized,
            Func<bool> isAdmissionOpen,
            Func<bool> isContextCurrent)
        {
            RunId = RequireIdentity(runId);
            Generation = RequireIdentity(generation);
            Nonce = RequireIdentity(nonce);
            CallerId = RequireIdentity(callerId);
            // Null delegates fail here at construction, so later callers can invoke the checks
            // without null tests.
            IsPeerAuthorized = isPeerAuthorized ?? throw new ArgumentNullException(nameof(isPeerAuthorized));
            IsAdmissionOpen = isAdmissionOpen ?? throw new ArgumentNullException(nameof(isAdmissionOpen));
            IsContextCurrent = isContextCurrent ?? throw new ArgumentNullException(nameof(isContextCurrent));
        }

        private static string RequireIdentity(string value)
        {
            // The Trim comparison rejects padded values such as " run1" even though their trimmed
            // form would pass, and a value of exactly 256 characters is still accepted.
            if (string.IsNullOrWhiteSpace(value) || value.Length > 256 || value != value.Trim())
                throw new ArgumentException("A bounded host identity is required.", nameof(value));
            return value;
        }

        internal string RunId { get; }
        internal string Generation { get; }
        internal string Nonce { get; }
        internal string CallerId { get; }
        internal Func<bool> IsPeerAuthorized { get; }
        internal Func<bool> IsAdmissionOpen { get; }
        internal Func<bool> IsContextCurrent { get; }
    }
}
