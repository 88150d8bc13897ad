/*
 * Supports a valve-criticality action with several parts. A preview record defines, through its
 * authorization target, what an execution may do. A result builder projects native pound data into
 * sorted, serializable objects. A JSON argument schema comes with exception helpers that carry
 * structured validation errors, and a query builder turns requested valve IDs into a SQL filter
 * and checks them against per-ID match counts. IDs are canonicalized by field kind (string,
 * integer or number) both when building the filter and when validating matches, so duplicate
 * detection and lookups use one comparison.
 */
using CyneTra.Core.Info;
using System.Globalization;
using AquaTwinAPI.ApiSurface.Authorization;
using System.Text.Json;
using CyneTra.ModelModule;
using AquaTwinAPI.ApiSurface.Arguments;
using System.Text.RegularExpressions;

namespace AquaTwinAPI.Domain.Model;

/// <summary>
/// Holds the resolved state of a preview. The init-only members form the authorization target,
/// while the token, expiry and ExecutionPreview are set afterwards.
/// </summary>
public sealed class ValveCriticalityActionPreview : IExecutionAuthorizationTarget
{
    public string CapabilityId { get; init; } = string.Empty;
    public string ProjectName { get; init; } = string.Empty;
    public string ActiveScenario { get; init; } = string.Empty;
    public string ExecutionValveWhereClause { get; init; } = string.Empty;
    public IReadOnlyList<string> RequestedValveIds { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> MatchedValveIds { get; init; } = Array.Empty<string>();
    public IReadOnlyDictionary<string, object?> EffectiveOptions { get; init; } = new Dictionary<string, object?>();
    public IReadOnlyDictionary<string, string> OptionSources { get; init; } = new Dictionary<string, string>();
    public IReadOnlyList<string> SideEffects { get; init; } = Array.Empty<string>();
    public string ConfirmationToken { get; set; } = string.Empty;
    public DateTimeOffset ExpiresAt { get; set; }
    /// <summary>
    /// Only the explicit interface implementation below can assign this, because the setter is
    /// private.
    /// </summary>
    public ExecutionPreviewEnvelope ExecutionPreview { get; private set; } = null!;
    /// <summary>
    /// The target leaves out ConfirmationToken, ExpiresAt and ExecutionPreview, so only the
    /// request-describing values define what is authorized. Adding or removing a member here
    /// changes what an authorization covers.
    /// </summary>
    public object GetAuthorizationTarget() => new { CapabilityId, ProjectName, ActiveScenario, ExecutionValveWhereClause,
        RequestedValveIds, MatchedValveIds, EffectiveOptions, OptionSources, SideEffects };
    /// <summary>
    /// Because this is an explicit implementation, the method is callable only through an
    /// IExecutionAuthorizationTarget reference.
    /// </summary>
    void IExecutionAuthorizationTarget.SetExecutionAuthorization(ExecutionPreviewEnvelope executionPreview, string confirmationToken, DateTimeOffset expiresAt)
    {
        ExecutionPreview = executionPreview;
        ConfirmationToken = confirmationToken;
        ExpiresAt = expiresAt;
    }
}

/// <summary>
/// Output shape of a run: IDs, where clause and options are copied from the request and preview,
/// and native pounds are flattened into anonymous objects.
/// </summary>
public sealed class ValveCriticalityActionResult
{
    public string SchemaVersion { get; init; } = "2026-09-14";
    public string ExecutionValveWhereClause { get; init; } = string.Empty;
    public IReadOnlyList<string> RequestedValveIds { get; init; } = Array.Empty<string>();
    public IReadOnlyList<string> MatchedValveIds { get; init; } = Array.Empty<string>();
    public IReadOnlyDictionary<string, object?> EffectiveOptions { get; init; } = new Dictionary<string, object?>();
    public IReadOnlyDictionary<string, string> OptionSources { get; init; } = new Dictionary<string, string>();
    public bool IsolationSuccessful { get; init; }
    public bool NormalResultUpdated { get; init; }
    /// <summary>
    /// Always false for every result built by this class.
    /// </summary>
    public bool SavedSettingsChanged => false;
    public IReadOnlyList<object> Pounds { get; init; } = Array.Empty<object>();
    public IReadOnlyList<string> Diagnostics { get; init; } = Array.Empty<string>();

    public static ValveCriticalityActionResult Create(
        ValveCriticalityActionRequest request,
        ValveCriticalityActionPreview preview,
        ValveCriticalityInfo result,
        bool normalResultUpdated,
        IEnumerable<string>? evaluatedIds = null)
    {
        // The execution service decides success from the native result and the optional evaluated
        // IDs; the diagnostics below only explain that decision.
        bool successful = ValveCriticalityExecutionService.IsIsolationSuccessful(result, evaluatedIds);
        // A null pound list is treated as empty, so neither the count check nor the projection
        // below ever sees null.
        var pounds = result.PoundInfos ?? new List<PoundInfo>();
        var diagnostics = new List<string>
        {
            "isolationSuccessful describes pound formation, not hydraulic or outage certification.",
            "computeIdleFacilities and assessDisconnected retain the current native implementation behavior."
        };
        // On failure, the extra message tells apart a run with no pounds at all from one whose
        // pounds were not judged successful.
        if (!successful)
        {
            diagnostics.Add(pounds.Count == 0
                ? "The effective valve set produced no isolated pounds."
                : "No proper isolated pound was produced within the evaluated network.");
        }

        return new ValveCriticalityActionResult
        {
            RequestedValveIds = request.ValveIds.ToArray(),
            MatchedValveIds = preview.MatchedValveIds.ToArray(),
            ExecutionValveWhereClause = preview.ExecutionValveWhereClause,
            EffectiveOptions = preview.EffectiveOptions,
            OptionSources = preview.OptionSources,
            IsolationSuccessful = successful,
            NormalResultUpdated = normalResultUpdated,
            Diagnostics = diagnostics,
            Pounds = pounds.Select(pound => (object)new
            {
                // Every ID list and customer category is sorted ordinally, so the serialized
                // result is stable whatever order the native collections use.
                poundId = pound.PoundID,
                valveIds = Values(pound.ValveIDs),
                pipeIds = Values(pound.PipeIDs),
                upstreamPipeCount = pound.PipeCount,
                valveCount = pound.ValveCount,
                customerCount = pound.CustomerCount,
                totalLength = pound.PipeLength,
                smallValveCount = pound.SmallValves,
                largeValveCount = pound.LargeValves,
                demandPipeIds = Values(pound.DemandPipes),
                disconnectedLinkIds = Values(pound.DisconnectedLinks),
                lowPressurePipeIds = Values(pound.LowPressurePipeIDs),
                customers = Categories(pound.CatCustomers),
                lowPressureCustomers = Categories(pound.LowPressureCustomers),
                serviceDisrupted = pound.ServiceDisrupted,
                criticalityScore = pound.Resilience,
                lowPressureNode = pound.LowPressureNode,
                lowPressureFraction = pound.PerLowPresNode,
                lowPressureDemand = pound.LowPresDmd,
                highVelocityPipe = pound.HighVelocityPipe,
                highVelocityFraction = pound.PerHighVelPipe,
                highHeadlossPipe = pound.HighHeadlossPipe,
                highHeadlossFraction = pound.PerHighLossPipe,
                serviceAvailability = pound.ServAvail,
                impactedDemand = pound.ImpactedDmd,
                impactedJunctions = pound.ImpactedJunctions,
                impactedPopulation = pound.ImpactedPopulation
            }).ToArray()
        };
    }

    /// <summary>
    /// The ordinal sort puts "B" before "a"; a null input becomes an empty array.
    /// </summary>
    private static string[] Values(IEnumerable<string>? values) => values?.OrderBy(value => value, StringComparer.Ordinal).ToArray() ?? Array.Empty<string>();
    /// <summary>
    /// Each category becomes an object with category, count and customerIds, in ordinal key order.
    /// The count is copied from the native value, not recomputed from the ID list.
    /// </summary>
    private static object[] Categories(Dictionary<string, CustomerCount>? categories) =>
        categories?.OrderBy(pair => pair.Key, StringComparer.Ordinal).Select(pair => (object)new
        {
            category = pair.Key,
            count = pair.Value.Count,
            customerIds = Values(pair.Value.Customers)
        }).ToArray() ?? Array.Empty<object>();
}

/// <summary>
/// Groups the request options by value type, builds the JSON schema from those groups, and wraps
/// validation errors in ArgumentException.
/// </summary>
public static class ValveCriticalityArguments
{
    private static readonly string[] TextOptions =
    {
        "transmissionSelection", "targetSelection", "valveLayer", "valveIdField", "valveWhereClause", "valveSizeField",
        "closablePipeSelection", "customerLayer", "lateralLayer", "customerPipeIdField", "customerCategoryField", "time",
        "networkSource", "isolationMethod", "customerMethod"
    };
    private static readonly string[] BooleanOptions =
    {
        "applyPipeSelection", "categorizeCustomers", "computeIdleFacilities", "assessDisconnected", "excludeExistingLowPressurePipes"
    };
    private static readonly string[] DoubleOptions = { "valveSizeCutoff", "customerSearchDistance" };
    private static readonly string[] FloatOptions = { "minPressure", "maxVelocity", "maxHeadlossPer1000", "demandPerCapitaPerDay" };
    /// <summary>
    /// Flat list of all 27 accepted option names: the four type groups in order, then
    /// customerCategoryMethod, which belongs to no group.
    /// </summary>
    internal static readonly string[] OptionNames = TextOptions.Concat(BooleanOptions).Concat(DoubleOptions).Concat(FloatOptions)
        .Append("customerCategoryMethod").ToArray();

    public static JsonElement CreateSchema(bool evaluate)
    {
        var options = new Dictionary<string, object>(StringComparer.Ordinal);
        // The generic per-group entries are written first so the specific entries below can
        // overwrite networkSource, isolationMethod, customerMethod and time. Reversing the order
        // would lose their value lists and constraints.
        foreach (var name in TextOptions) options[name] = new { type = "string", description = "Existing native option text; spelling and empty-string behavior are preserved." };
        foreach (var name in BooleanOptions) options[name] = new { type = "boolean" };
        // The bounds are the full double range, so any finite JSON number satisfies them.
        foreach (var name in DoubleOptions) options[name] = new { type = "number", minimum = double.MinValue, maximum = double.MaxValue, description = "Finite native double; signed and nonpositive values retain native behavior." };
        // Float limits are widened to double so they serialize as JSON numbers; a value such as
        // 3.5e38 would exceed the maximum.
        foreach (var name in FloatOptions) options[name] = new { type = "number", minimum = (double)float.MinValue, maximum = (double)float.MaxValue, description = "Finite native float range; signed and nonpositive values retain native behavior." };
        options["networkSource"] = new { type = "string", values = new[] { "DigitalTwin", "GISConnectivity" } };
        options["isolationMethod"] = new { type = "string", values = new[] { "SystemValve", "ClosablePipe" }, description = "Evaluation requires effective SystemValve after saved/default resolution; use that override when necessary." };
        options["customerMethod"] = new { type = "string", values = new[] { "WithinDistance", "LateralLayer", "PipeIDField" } };
        // Only the integers 0 and 1 are described as valid; a value such as 1.0 or "1" is not.
        options["customerCategoryMethod"] = new { type = "integer", values = new[] { 0, 1 }, description = "Whole JSON Int32 token: 0 customer or 1 lateral; no decimal, exponent or string conversion." };
        // The pattern is unanchored, so it only requires at least one character outside the listed
        // whitespace set somewhere in the string: " 9 " passes, "   " does not.
        options["time"] = new { type = "string", minLength = 1, pattern = @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]", description = "Nonempty native time string. Omission inherits saved time, including saved empty zero-time behavior." };
        var arguments = new Dictionary<string, object?>
        {
            ["options"] = new { type = "object", additionalProperties = false, properties = options, description = "Omitted properties inherit saved settings. Supplied null is invalid. Overrides apply to detached request options only; units and conditional source validation remain native-owned." }
        };
        // Uses the same nonblank pattern as time; the 1,000 figure matches MaximumIdsPerPredicate
        // in ValveCriticalityValveQuery.
        if (evaluate) arguments["valveIds"] = new { type = "array", minItems = 1, isOrderSensitive = true, items = new { type = "string", minLength = 1, pattern = @"[^\t\n\v\f\r \u0085\u00a0\u1680\u2000-\u200a\u2028\u2029\u202f\u205f\u3000]" }, description = "Exact quoted IDs; preserve leading zeros, spaces, case and order. Numeric JSON values are invalid. Effective numeric field conversion and alias rejection occur after native source resolution. SQL predicates are chunked at 1,000 IDs; this is not a request limit." };
        // Null options mean System.Text.Json defaults, so anonymous member names are emitted as
        // written and object-typed dictionary values serialize by their runtime type.
        return JsonSerializer.SerializeToElement(new
        {
            type = "object",
            additionalProperties = false,
            properties = arguments,
            required = evaluate ? new[] { "valveIds" } : Array.Empty<string>(),
            description = evaluate ? "Evaluate every requested valve against the effective source; effective isolationMethod must be SystemValve." : "Run with saved settings or request-only overrides."
        }, (JsonSerializerOptions?)null);
    }

    /// <summary>
    /// Returns null for any ArgumentException not built by Exception below, such as those thrown
    /// directly by CanonicalizeId or Build.
    /// </summary>
    public static ArgumentValidationError? GetDiagnostic(ArgumentException exception) => exception.Data[typeof(ArgumentValidationError)] as ArgumentValidationError;
    internal static ArgumentException Invalid(string code, string path, string expected, string actual, string message, string? hint = null) =>
        Exception(new ArgumentValidationError { Code = code, Path = path, Expected = expected, Actual = actual, Message = message, Hint = hint });
    /// <summary>
    /// Does nothing on null, so callers can pass an optional error straight through.
    /// </summary>
    internal static void ThrowIfInvalid(ArgumentValidationError? error) { if (error != null) throw Exception(error); }
    private static ArgumentException Exception(ArgumentValidationError error)
    {
        var exception = new ArgumentException(error.Message);
        // The key is the Type object itself, which is the same key GetDiagnostic reads.
        exception.Data[typeof(ArgumentValidationError)] = error;
        return exception;
    }
}

public static partial class ValveCriticalityValveQuery
{
    /// <summary>
    /// Each IN list holds at most this many literals; larger requests become several IN lists
    /// joined by OR.
    /// </summary>
    private const int MaximumIdsPerPredicate = 1000;

    /// <summary>
    /// Example: field VALVE_ID with no delimiters, string kind, IDs A1 and O'Brien, and base clause
    /// STATUS = 1 gives "(STATUS = 1) AND (VALVE_ID IN ('A1','O''Brien'))". With 2,500 IDs the IN
    /// part splits into lists of 1000, 1000 and 500.
    /// </summary>
    public static string Build(string fieldName, string idKind, IReadOnlyList<string> requestedIds, string baseClause, string identifierPrefix, string identifierSuffix)
    {
        if (string.IsNullOrWhiteSpace(fieldName)) throw new ArgumentException("The effective valve ID field is required.");
        ArgumentNullException.ThrowIfNull(identifierPrefix); ArgumentNullException.ThrowIfNull(identifierSuffix);
        // Delimiters must be both present or both absent; a lone prefix would leave the identifier
        // unbalanced.
        if ((identifierPrefix.Length == 0) != (identifierSuffix.Length == 0)) throw new ArgumentException("The effective source must provide matching identifier delimiters.");
        // Without delimiters only plain identifiers are allowed, so a field such as "Valve ID" or
        // "A-1" is rejected rather than emitted bare.
        if (identifierPrefix.Length == 0 && !Regex.IsMatch(fieldName, @"\A[A-Za-z_][A-Za-z0-9_]*\z")) throw new ArgumentException("The effective valve ID field requires source-provided identifier delimiters.");
        // Canonicalization also rejects blank and duplicate IDs before any SQL text is produced.
        var ids = CanonicalizeUniqueIds(requestedIds, idKind);
        // Inside delimiters the closing delimiter is doubled: with [ and ], the field Valve]Id
        // becomes [Valve]]Id].
        var field = identifierPrefix.Length == 0 ? fieldName : identifierPrefix + fieldName.Replace(identifierSuffix, identifierSuffix + identifierSuffix, StringComparison.Ordinal) + identifierSuffix;
        // Numeric kinds emit the canonical number unquoted; only string IDs are quoted, with any
        // embedded quotes doubled.
        var literals = ids.Select(id => idKind == "string" ? "'" + id.Replace("'", "''", StringComparison.Ordinal) + "'" : id);
        var predicates = literals.Chunk(MaximumIdsPerPredicate).Select(group => $"{field} IN ({string.Join(",", group)})").ToArray();
        var idPredicate = string.Join(" OR ", predicates);
        // A blank base clause yields the ID predicate alone, without outer parentheses.
        return string.IsNullOrWhiteSpace(baseClause) ? idPredicate : $"({baseClause}) AND ({idPredicate})";
    }

    /// <summary>
    /// Both count maps are keyed by canonical ID. A request-wide check runs first, then each index
    /// is checked in order, so the first failing ID decides which error is raised.
    /// </summary>
    public static IReadOnlyList<string> ValidateMatches(IReadOnlyList<string> requestedIds, IReadOnlyDictionary<string, int> sourceCounts,
        IReadOnlyDictionary<string, int> eligibleCounts, string layerName, string fieldName, string idKind = "string")
    {
        ArgumentNullException.ThrowIfNull(sourceCounts); ArgumentNullException.ThrowIfNull(eligibleCounts);
        var ids = CanonicalizeUniqueIds(requestedIds, idKind);
        var exactIds = new HashSet<string>(ids, StringComparer.Ordinal);
        // Any key with a positive count that is not one of the requested canonical IDs fails the
        // whole request as ambiguous before the per-ID checks; extra keys with a zero count are
        // ignored.
        if (sourceCounts.Any(pair => pair.Value > 0 && !exactIds.Contains(pair.Key)) || eligibleCounts.Any(pair => pair.Value > 0 && !exactIds.Contains(pair.Key)))
            throw ValveCriticalityArguments.Invalid("ambiguous", "arguments.valveIds", "only the requested exact valves", "additional source matches",
                $"Valve IDs on layer '{layerName}', field '{fieldName}' are ambiguous under the effective source comparison rules.");
        for (var index = 0; index < ids.Count; index++)
        {
            // ids and requestedIds share indexes because canonicalization keeps both order and
            // count. Messages quote the caller's original text, for example "007" rather than "7".
            var id = ids[index]; var source = $"Valve ID '{requestedIds[index]}' on layer '{layerName}', field '{fieldName}'";
            // The checks run in a fixed order. A missing or zero source count is notFound, and
            // more than one match is ambiguous. The same pair of checks on the eligible counts
            // then yields excluded or ambiguous.
            if (!sourceCounts.TryGetValue(id, out var sourceCount) || sourceCount == 0) throw ValveCriticalityArguments.Invalid("notFound", $"arguments.valveIds[{index}]", "one match in the effective source", "no match", $"{source} is unknown in the effective source.");
            if (sourceCount != 1) throw ValveCriticalityArguments.Invalid("ambiguous", $"arguments.valveIds[{index}]", "one match in the effective source", sourceCount.ToString(CultureInfo.InvariantCulture), $"{source} is ambiguous in the effective source.");
            if (!eligibleCounts.TryGetValue(id, out var eligibleCount) || eligibleCount == 0) throw ValveCriticalityArguments.Invalid("excluded", $"arguments.valveIds[{index}]", "one eligible source match", "no eligible match", $"{source} is excluded by the effective valveWhereClause.");
            if (eligibleCount != 1) throw ValveCriticalityArguments.Invalid("ambiguous", $"arguments.valveIds[{index}]", "one eligible source match", eligibleCount.ToString(CultureInfo.InvariantCulture), $"{source} is ambiguous in the effective eligible source.");
        }
        // The returned list holds the original request strings in request order, not their
        // canonical forms.
        return Array.AsReadOnly(requestedIds.ToArray());
    }

    /// <summary>
    /// Canonical forms in request order; two IDs with one canonical form (such as "7" and "007"
    /// for an integer field) are rejected as duplicates.
    /// </summary>
    private static IReadOnlyList<string> CanonicalizeUniqueIds(IReadOnlyList<string> requestedIds, string idKind)
    {
        ArgumentNullException.ThrowIfNull(requestedIds);
        var ids = new List<string>(requestedIds.Count);
        var seen = new HashSet<string>(StringComparer.Ordinal);
        for (var index = 0; index < requestedIds.Count; index++)
        {
            var id = CanonicalizeId(requestedIds[index], idKind);
            // Duplicates are detected on canonical forms with ordinal comparison: for string
            // fields "A" and "a" are distinct, while for integer fields "7" and "+7" collide at
            // index 1.
            if (!seen.Add(id)) throw ValveCriticalityArguments.Invalid("duplicate", $"arguments.valveIds[{index}]", "an ID unique under the effective field kind", "duplicate " + idKind, $"arguments.valveIds[{index}] duplicates valve ID '{id}' under the effective field kind.");
            ids.Add(id);
        }
        return ids;
    }

    /// <summary>
    /// Returns the form used for lookups and SQL literals. Every failure here is a plain
    /// ArgumentException with no ArgumentValidationError attached.
    /// </summary>
    public static string CanonicalizeId(string? value, string idKind)
    {
        // Null, empty and all-whitespace IDs are rejected for every kind.
        if (string.IsNullOrWhiteSpace(value)) throw new ArgumentException("Every valve ID must be a nonempty exact string.");
        switch (idKind)
        {
            case "string": return value;
            case "integer":
                // Only a leading sign is allowed: "-007" becomes "-7", while " 7", "7.0" and
                // values outside the long range fail.
                if (long.TryParse(value, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out var integer)) return integer.ToString(CultureInfo.InvariantCulture);
                throw new ArgumentException($"Valve ID '{value}' is not an integer in the effective field's numeric range.");
            case "number":
                if (double.TryParse(value, NumberStyles.AllowLeadingSign | NumberStyles.AllowDecimalPoint | NumberStyles.AllowExponent, CultureInfo.InvariantCulture, out var number) && double.IsFinite(number))
                    return number == 0 ? "0" : number.ToString("R", CultureInfo.InvariantCulture);
                throw new ArgumentException($"Valve ID '{value}' is not a finite number in the effective field's numeric range.");
            // Any other kind text is rejected, including different casing such as "String".
            default: throw new ArgumentException($"Unsupported effective valve ID field kind '{idKind}'.");
        }
    }
}
