/*
 * Turns loosely typed JSON action arguments into a typed contour map request. It checks field,
 * then scope, then explicit IDs, and returns the first failure with a structured validation error.
 * Field text is resolved through the contour service's own lookup. Scope tokens are matched
 * case-insensitively without trimming and then canonicalized, and IDs come from the first present
 * of three aliases. Each reader treats a non-object root as having no properties. The result
 * wrapper always carries a non-null request, so callers must check IsValid before using it.
 */
using System.Text.Json;
using System.Collections.Generic;
using System.Threading;
using AquaTwinAPI.ApiSurface.Arguments;
using CyneTra.ModelModule.ContourMap;

namespace AquaTwinAPI.Domain.Water;

/// <summary>
/// Parsed Contour Map action arguments.
/// </summary>
public sealed class ContourMapActionRequest
{
    /// <summary>
    /// Kept out of serialization; it carries the caller's token along with the parsed values.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public System.Threading.CancellationToken CancellationToken { get; init; }
    public string Field { get; init; } = string.Empty;

    public string Scope { get; init; } = "all";

    public IReadOnlyList<string> JunctionIds { get; init; } = Array.Empty<string>();

    public bool PersistField { get; init; } = true;

    internal static ContourMapActionRequestParseResult Parse(JsonElement arguments, CancellationToken cancellationToken = default)
    {
        var fieldText = ReadString(arguments, "field");
        string? resolvedField = null;
        // A missing or blank field skips resolution entirely; only nonblank text has to resolve,
        // and TryResolveField fills resolvedField.
        if (!string.IsNullOrWhiteSpace(fieldText)
            && !ContourMapService.TryResolveField(fieldText, out resolvedField))
        {
            var message = $"field must be one of: {string.Join(", ", ContourMapService.SupportedFields)}.";
            return ContourMapActionRequestParseResult.Invalid(
                message,
                ContourMapActionArguments.FieldFailure(arguments, message));
        }

        // An empty field means none was given. Otherwise the resolved name is used, never the raw
        // text.
        var field = resolvedField ?? string.Empty;

        // Only an absent property, or a non-object root, defaults to all. A present null or blank
        // scope reaches NormalizeScope and is rejected.
        var scopeText = ReadString(arguments, "scope") ?? "all";
        var scope = NormalizeScope(scopeText);
        if (scope is null)
        {
            return ContourMapActionRequestParseResult.Invalid(
                "scope must be all, selection, or junctionIds.",
                ContourMapActionArguments.ScopeFailure(arguments));
        }

        var ids = ReadStringArray(
            arguments,
            out var idsSelectedName,
            "junctionIds",
            "junctionIDList",
            "ids");
        // An ordinal comparison is enough because NormalizeScope returns only canonical tokens.
        // IDs given under other scopes are kept and passed through.
        if (string.Equals(scope, "junctionIds", StringComparison.Ordinal) && ids.Count < 1)
        {
            return ContourMapActionRequestParseResult.Invalid(
                "junctionIds is required when scope is junctionIds.",
                ContourMapActionArguments.IdsFailure(arguments, idsSelectedName));
        }

        // A null from the shared Boolean reader defaults to true.
        var persistField = ReadBool(arguments, "persistField") ?? true;

        return ContourMapActionRequestParseResult.Valid(new ContourMapActionRequest
        {
            Field = field,
            Scope = scope,
            JunctionIds = ids,
            PersistField = persistField,
            CancellationToken = cancellationToken
        });
    }

    /// <summary>
    /// Exact case-insensitive match with no trimming: "Selection" gives selection, "junctions"
    /// gives junctionIds, and " all" gives null.
    /// </summary>
    private static string? NormalizeScope(string value)
    {
        if (string.Equals(value, "all", StringComparison.OrdinalIgnoreCase))
        {
            return "all";
        }

        if (string.Equals(value, "selection", StringComparison.OrdinalIgnoreCase))
        {
            return "selection";
        }

        if (string.Equals(value, "junctionIds", StringComparison.OrdinalIgnoreCase)
            || string.Equals(value, "junctions", StringComparison.OrdinalIgnoreCase))
        {
            return "junctionIds";
        }

        return null;
    }

    /// <summary>
    /// Takes the first listed name that is present. Strings yield their contents and other kinds
    /// yield JsonElement.ToString, so 42 becomes "42".
    /// </summary>
    private static string? ReadString(JsonElement element, params string[] propertyNames)
    {
        if (element.ValueKind != JsonValueKind.Object)
        {
            return null;
        }

        foreach (var name in propertyNames)
        {
            if (!element.TryGetProperty(name, out var value))
            {
                continue;
            }

            return value.ValueKind == JsonValueKind.String ? value.GetString() : value.ToString();
        }

        return null;
    }

    /// <summary>
    /// selectedName records the first present alias even when it yields no IDs. This lets the error
    /// name that alias and stops later aliases from being read.
    /// </summary>
    private static IReadOnlyList<string> ReadStringArray(JsonElement element, out string? selectedName, params string[] propertyNames)
    {
        selectedName = null;
        if (element.ValueKind != JsonValueKind.Object)
        {
            return Array.Empty<string>();
        }

        foreach (var name in propertyNames)
        {
            if (!element.TryGetProperty(name, out var value))
            {
                continue;
            }

            selectedName = name;

            if (value.ValueKind == JsonValueKind.Array)
            {
                // Array members convert like scalars; blank results are dropped and the rest are
                // trimmed, keeping order and duplicates. For example, ["  J-1 ", "", 7, "J-1"]
                // gives J-1, 7, J-1.
                return value.EnumerateArray()
                    .Select(item => item.ValueKind == JsonValueKind.String ? item.GetString() : item.ToString())
                    .Where(item => !string.IsNullOrWhiteSpace(item))
                    .Select(item => item!.Trim())
                    .ToList();
            }

            // A non-array value becomes at most one ID: "J-9" gives J-9, and a blank string gives
            // none.
            var single = value.ValueKind == JsonValueKind.String ? value.GetString() : value.ToString();
            return string.IsNullOrWhiteSpace(single) ? Array.Empty<string>() : new[] { single.Trim() };
        }

        return Array.Empty<string>();
    }

    private static bool? ReadBool(JsonElement element, params string[] propertyNames) =>
        ActionArgumentReader.Boolean(element, propertyNames);
}

internal sealed class ContourMapActionRequestParseResult
{
    private ContourMapActionRequestParseResult(
        bool isValid,
        ContourMapActionRequest? request,
        string? errorMessage,
        ArgumentValidationError? validation = null)
    {
        IsValid = isValid;
        Request = request;
        ErrorMessage = errorMessage;
        Validation = validation;
    }

    public bool IsValid { get; }

    public ContourMapActionRequest? Request { get; }

    public string? ErrorMessage { get; }

    public ArgumentValidationError? Validation { get; }

    public static ContourMapActionRequestParseResult Valid(ContourMapActionRequest request) =>
        new(true, request, string.Empty);

    /// <summary>
    /// Invalid results carry a message and an empty request rather than null; Valid results carry
    /// an empty message.
    /// </summary>
    public static ContourMapActionRequestParseResult Invalid(string errorMessage, ArgumentValidationError? validation = null) =>
        new(false, new ContourMapActionRequest(), errorMessage, validation);
}
