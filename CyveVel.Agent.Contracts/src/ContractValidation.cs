/*
 * Shared argument checks used by the contract constructors. Required identifiers are trimmed and
 * capped at 256 characters. Identifier lists are validated element by element and frozen into a
 * read-only array. Optional text collapses blank input to null. Each helper throws with the
 * caller's parameter name, so the exception points at the public argument.
 */
using System;
using System.Collections.Generic;

namespace CyveVel.Agent.Contracts;

static class ContractValidation
{
    internal static string RequireIdentifier(string value, string parameterName)
    {
        ArgumentNullException.ThrowIfNull(value, parameterName);

        // The limit is measured after trimming, so 300 characters that reduce to "abc" with
        // padding still pass and return "abc".
        var trimmed = value.Trim();
        if (trimmed.Length == 0)
        {
            throw new ArgumentException("Identifier must not be empty or whitespace.", parameterName);
        }

        if (trimmed.Length > ApplicationContractLimits.MaximumIdentifierLength)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                trimmed.Length,
                $"Identifier must not exceed {ApplicationContractLimits.MaximumIdentifierLength} characters.");
        }

        return trimmed;
    }

    internal static IReadOnlyList<string> CopyIdentifiers(
        IEnumerable<string> values,
        string parameterName,
        int maximumCount)
    {
        ArgumentNullException.ThrowIfNull(values, parameterName);

        // Elements are validated while the sequence is enumerated, so a bad element throws before
        // the count check. The count is known only after the whole sequence has been read.
        var normalized = System.Linq.Enumerable.ToArray(
            System.Linq.Enumerable.Select(values,
                (value, index) => RequireIdentifier(value, $"{parameterName}[{index}]")));
        if (normalized.Length > maximumCount)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                normalized.Length,
                $"Identifier count must not exceed {maximumCount}.");
        }

        // Wraps the new array read-only, so the command's id list cannot be modified through the
        // returned list.
        return Array.AsReadOnly(normalized);
    }

    internal static string? NormalizeOptionalText(
        string? value,
        string parameterName,
        int maximumLength)
    {
        if (value is null)
        {
            return null;
        }

        // Unlike RequireIdentifier, whitespace-only input is treated as absent and returns null
        // instead of throwing.
        var trimmed = value.Trim();
        if (trimmed.Length == 0)
        {
            return null;
        }

        if (trimmed.Length > maximumLength)
        {
            throw new ArgumentOutOfRangeException(
                parameterName,
                trimmed.Length,
                $"Value must not exceed {maximumLength} characters.");
        }

        return trimmed;
    }
}
