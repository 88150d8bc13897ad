/*
 * Builds the capability list that discovery callers see. Each provider's capabilities are copied
 * through ApplyCapabilityPolicy, which folds the configured automation mode and host kind into
 * availability and the approval flag; the first overload can then drop unavailable entries. The
 * request overload adds id, lane and query filters, pages with offset and limit, picks index or
 * full detail, and reports counts and serialized payload sizes. Providers are asked for their
 * capabilities again on every call, so results reflect provider state at call time.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;

namespace AquaTwinAPI.ApiSurface.Capabilities;

public sealed class CapabilityCatalog
{
    /// <summary>
    /// Used only by MeasurePayloads, so camel casing and null skipping shape the reported byte
    /// counts; the JsonIgnore and JsonPropertyName attributes on CapabilityInfo still apply.
    /// </summary>
    private static readonly JsonSerializerOptions MeasurementJsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    private readonly IReadOnlyList<ICapabilityProvider> _providers;
    private readonly AccessOptions _options;

    public CapabilityCatalog(IEnumerable<ICapabilityProvider> providers, AccessOptions? options = null)
    {
        // ToList snapshots the sequence, so later changes to the caller's collection do not reach
        // the catalog; a null sequence throws.
        _providers = providers?.ToList() ?? throw new ArgumentNullException(nameof(providers));
        // A default AccessOptions has AutomationMode ReadOnly, so higher-risk capabilities come
        // out denied unless options are passed.
        _options = options ?? new AccessOptions();
    }

    /// <summary>
    /// A null argument defers to IncludeUnavailableCapabilitiesByDefault; with default options that
    /// is false and denied or host-mismatched capabilities are removed.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities(bool? includeUnavailable = null)
    {
        // Policy runs before any filtering, so availability here already reflects automation mode
        // and host kind rather than only what the provider reported.
        var resolvedCapabilities = _providers
            .SelectMany(provider => provider.GetCapabilities())
            .Select(ApplyCapabilityPolicy)
            .ToList();

        var includeUnavailableResolved = includeUnavailable
            ?? _options.IncludeUnavailableCapabilitiesByDefault;

        return includeUnavailableResolved
            ? resolvedCapabilities
            : resolvedCapabilities.Where(capability => capability.Availability.IsAvailable).ToList();
    }

    public CapabilityDiscoveryResult GetCapabilities(CapabilityDiscoveryRequest request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // TotalCount is taken from this list, after availability filtering but before id, lane and
        // query filters.
        var matchedCapabilities = GetCapabilities(request.IncludeUnavailable);
        var filteredCapabilities = ApplyDiscoveryFilters(matchedCapabilities, request).ToList();
        // A negative offset is treated as 0; an offset past the end just yields an empty page.
        var offset = Math.Max(0, request.Offset);
        var limit = NormalizeLimit(request.Limit);
        var returnedCapabilities = filteredCapabilities
            .Skip(offset)
            .Take(limit)
            .ToList();
        // An invalid DetailLevel throws here, after providers have already been queried.
        var detailLevel = NormalizeDetailLevel(request);
        // The index projection is built for both detail levels because MeasurePayloads compares
        // its size with the full page.
        var indexPage = returnedCapabilities.Select(ToIndexCapability).ToList();
        // Ordinal comparison is enough because NormalizeDetailLevel returns the exact constants.
        var responsePage = string.Equals(detailLevel, CapabilityDiscoveryRequest.DetailLevelFull, StringComparison.Ordinal)
            ? returnedCapabilities
            : indexPage;
        // Example: 30 matches, offset 0, limit 25 gives 25 items, nextOffset 25 and HasMore true;
        // offset 25 then gives 5 items, nextOffset 30, HasMore false and NextOffset null.
        var nextOffset = offset + returnedCapabilities.Count;
        var hasMore = nextOffset < filteredCapabilities.Count;
        return new CapabilityDiscoveryResult
        {
            Capabilities = responsePage,
            TotalCount = matchedCapabilities.Count,
            MatchedCount = filteredCapabilities.Count,
            ReturnedCount = responsePage.Count,
            Offset = offset,
            Limit = limit,
            HasMore = hasMore,
            NextOffset = hasMore ? nextOffset : null,
            DetailLevel = detailLevel,
            Measurements = MeasurePayloads(responsePage, indexPage, returnedCapabilities)
        };
    }

    /// <summary>
    /// Filters combine with AND and each is skipped when its input is empty or blank; the result is
    /// lazy and is enumerated by the caller's ToList.
    /// </summary>
    private static IEnumerable<CapabilityInfo> ApplyDiscoveryFilters(IEnumerable<CapabilityInfo> capabilities, CapabilityDiscoveryRequest request)
    {
        IEnumerable<CapabilityInfo> filtered = capabilities;

        // Ids are trimmed and blanks dropped; the set's case-insensitive comparer also governs
        // Contains, while stored CapabilityId values are compared untrimmed.
        var capabilityIds = request.CapabilityIds
            .Where(id => !string.IsNullOrWhiteSpace(id))
            .Select(id => id.Trim())
            .ToHashSet(StringComparer.OrdinalIgnoreCase);

        if (capabilityIds.Count > 0)
        {
            filtered = filtered.Where(capability => capabilityIds.Contains(capability.CapabilityId));
        }

        // Lane text is compared, ignoring case, with the enum name and its camel-cased form, so
        // "read", "Read" and "READ" all match CapabilityLane.Read.
        var lane = request.Lane?.Trim();
        if (!string.IsNullOrWhiteSpace(lane))
        {
            filtered = filtered.Where(capability =>
                string.Equals(capability.LaneName, lane, StringComparison.OrdinalIgnoreCase) ||
                string.Equals(capability.Lane.ToString(), lane, StringComparison.OrdinalIgnoreCase));
        }

        var query = request.Query?.Trim();
        if (!string.IsNullOrWhiteSpace(query))
        {
            filtered = filtered.Where(capability => MatchesQuery(capability, query));
        }

        return filtered;
    }

    /// <summary>
    /// A capability matches when the query is a case-insensitive substring of any listed text
    /// field, any domain or host-mode entry, or any example label or argument JSON.
    /// </summary>
    private static bool MatchesQuery(CapabilityInfo capability, string query)
    {
        return Contains(capability.CapabilityId, query)
            || Contains(capability.DisplayName, query)
            || Contains(capability.Description, query)
            || Contains(capability.ObjectType, query)
            || Contains(capability.InteractionKind, query)
            || capability.Domain.Any(value => Contains(value, query))
            || capability.HostMode.Any(value => Contains(value, query))
            || capability.Examples.Any(example => Contains(example.Label, query) || Contains(example.ArgumentsJson, query));
    }

    /// <summary>
    /// Null or whitespace fields never match, even against a whitespace query.
    /// </summary>
    private static bool Contains(string? value, string query)
    {
        return !string.IsNullOrWhiteSpace(value) &&
            value.Contains(query, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Example: 0 or -5 becomes 25, 40 stays 40, and 500 is capped at 100.
    /// </summary>
    private static int NormalizeLimit(int limit)
    {
        if (limit <= 0)
        {
            return CapabilityDiscoveryRequest.DefaultLimit;
        }

        return Math.Min(limit, CapabilityDiscoveryRequest.MaxLimit);
    }

    /// <summary>
    /// An explicit value is trimmed, matched ignoring case and returned as the canonical constant;
    /// anything else throws. Without one, any non-blank requested id selects full detail, otherwise
    /// index.
    /// </summary>
    private static string NormalizeDetailLevel(CapabilityDiscoveryRequest request)
    {
        if (!string.IsNullOrWhiteSpace(request.DetailLevel))
        {
            var value = request.DetailLevel.Trim();
            if (string.Equals(value, CapabilityDiscoveryRequest.DetailLevelIndex, StringComparison.OrdinalIgnoreCase))
            {
                return CapabilityDiscoveryRequest.DetailLevelIndex;
            }

            if (string.Equals(value, CapabilityDiscoveryRequest.DetailLevelFull, StringComparison.OrdinalIgnoreCase))
            {
                return CapabilityDiscoveryRequest.DetailLevelFull;
            }

            throw new ArgumentException(
                $"DetailLevel must be {CapabilityDiscoveryRequest.DetailLevelIndex} or {CapabilityDiscoveryRequest.DetailLevelFull}.",
                nameof(request));
        }

        return request.CapabilityIds.Any(id => !string.IsNullOrWhiteSpace(id))
            ? CapabilityDiscoveryRequest.DetailLevelFull
            : CapabilityDiscoveryRequest.DetailLevelIndex;
    }

    /// <summary>
    /// The index form shortens the description and drops examples; lists are copied, but the
    /// Availability object is shared with the source.
    /// </summary>
    private static CapabilityInfo ToIndexCapability(CapabilityInfo capability)
    {
        return new CapabilityInfo
        {
            SchemaVersion = capability.SchemaVersion,
            CapabilityId = capability.CapabilityId,
            DisplayName = capability.DisplayName,
            Description = TrimDescription(capability.Description),
            Lane = capability.Lane,
            Domain = capability.Domain.ToList(),
            ObjectType = capability.ObjectType,
            Licenses = capability.Licenses.ToList(),
            HostMode = capability.HostMode.ToList(),
            InteractionKind = capability.InteractionKind,
            Risk = capability.Risk,
            RequiresApproval = capability.RequiresApproval,
            Availability = capability.Availability,
            Examples = []
        };
    }

    /// <summary>
    /// Example: a 200-character description becomes its first 180 characters with trailing
    /// whitespace trimmed plus "...", at most 183 characters; a blank one becomes empty.
    /// </summary>
    private static string TrimDescription(string? description)
    {
        if (string.IsNullOrWhiteSpace(description))
        {
            return string.Empty;
        }

        var value = description.Trim();
        return value.Length <= 180
            ? value
            : value[..180].TrimEnd() + "...";
    }

    /// <summary>
    /// fullPage receives the paged full-detail list, so every figure describes the current page
    /// only. The largest entry is the first among equal sizes because OrderByDescending is stable;
    /// an empty page gives a null id and 0 bytes.
    /// </summary>
    private static CapabilityDiscoveryMeasurements MeasurePayloads(
        IReadOnlyList<CapabilityInfo> returnedPage,
        IReadOnlyList<CapabilityInfo> indexPage,
        IReadOnlyList<CapabilityInfo> fullPage)
    {
        var largest = fullPage
            .Select(capability => new
            {
                capability.CapabilityId,
                Bytes = JsonSerializer.SerializeToUtf8Bytes(capability, MeasurementJsonOptions).Length
            })
            .OrderByDescending(item => item.Bytes)
            .FirstOrDefault();

        return new CapabilityDiscoveryMeasurements
        {
            ReturnedPayloadBytes = JsonSerializer.SerializeToUtf8Bytes(returnedPage, MeasurementJsonOptions).Length,
            IndexPayloadBytes = JsonSerializer.SerializeToUtf8Bytes(indexPage, MeasurementJsonOptions).Length,
            FullDetailPayloadBytes = JsonSerializer.SerializeToUtf8Bytes(fullPage, MeasurementJsonOptions).Length,
            LargestCapabilityId = largest?.CapabilityId,
            LargestCapabilityPayloadBytes = largest?.Bytes ?? 0
        };
    }

    /// <summary>
    /// Deny is checked before host support, so a denied capability reports the automation reason
    /// even if its host also mismatches. Otherwise the provider's availability is kept. Approval is
    /// required if the provider set it or the decision is RequireApproval.
    /// </summary>
    private CapabilityInfo ApplyCapabilityPolicy(CapabilityInfo capability)
    {
        var decision = _options.GetDecision(capability.Risk);
        var requiresApproval = capability.RequiresApproval ||
            decision == AutomationDecision.RequireApproval;

        if (decision == AutomationDecision.Deny)
        {
            return CopyCapability(
                capability,
                CapabilityAvailability.Unavailable(
                    $"{capability.Risk} capabilities are disabled by AI automation mode {_options.AutomationMode}."),
                requiresApproval);
        }

        if (!SupportsCurrentHost(capability))
        {
            // Reaching this branch means HostKind is non-blank, since SupportsCurrentHost returns
            // true for a blank host kind.
            var hostKind = _options.HostKind?.Trim();
            return CopyCapability(
                capability,
                CapabilityAvailability.Unavailable(
                    $"Capability requires host mode {string.Join(", ", capability.HostMode)}; current host is {hostKind}."),
                requiresApproval);
        }

        return CopyCapability(capability, capability.Availability, requiresApproval);
    }

    /// <summary>
    /// Returns a new object so provider-owned instances are never changed; lists are new, but their
    /// elements, such as CapabilityExample objects, are shared.
    /// </summary>
    private static CapabilityInfo CopyCapability(
        CapabilityInfo capability,
        CapabilityAvailability availability,
        bool requiresApproval)
    {
        return new CapabilityInfo
        {
            SchemaVersion = capability.SchemaVersion,
            CapabilityId = capability.CapabilityId,
            DisplayName = capability.DisplayName,
            Description = capability.Description,
            Lane = capability.Lane,
            Domain = capability.Domain.ToList(),
            ObjectType = capability.ObjectType,
            Licenses = capability.Licenses.ToList(),
            HostMode = capability.HostMode.ToList(),
            InteractionKind = capability.InteractionKind,
            Risk = capability.Risk,
            RequiresApproval = requiresApproval,
            Availability = availability,
            Examples = capability.Examples.ToList()
        };
    }

    /// <summary>
    /// A blank host kind or an empty HostMode list counts as supported; otherwise the trimmed host
    /// kind must equal one entry, ignoring case.
    /// </summary>
    private bool SupportsCurrentHost(CapabilityInfo capability)
    {
        var hostKind = _options.HostKind?.Trim();
        if (string.IsNullOrWhiteSpace(hostKind) || capability.HostMode.Count == 0)
        {
            return true;
        }

        return capability.HostMode.Any(hostMode => string.Equals(hostMode, hostKind, StringComparison.OrdinalIgnoreCase));
    }
}
