/*
 * Keeps a read-only capability catalog over a fixed set of providers. At construction it builds a
 * list of entries sorted by ordinal ID, plus case-insensitive ID, lane, domain and toolset indexes
 * that all refer to positions in that list. Discovery requests intersect those indexes, then read
 * availability from per-provider snapshots. The snapshots are cached under the runtime gate's
 * context version and each provider's availability version, and are rebuilt when either changes.
 * Every capability handed out first passes through ApplyCapabilityPolicy, which applies the
 * automation mode, host mode and runtime gate. Providers must keep their membership and indexed
 * metadata fixed; any drift throws InvalidOperationException.
 */
using System.Text;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;

namespace AquaTwinAPI.ApiSurface.Capabilities;

/// <summary>
/// Read-only capability catalog. Resolves capabilities from registered providers
/// without executing operations or exposing provider internals.
/// </summary>
public sealed class CapabilityCatalog : ICapabilityResolver
{
    /// <summary>
    /// Retry bound shared by GetCapabilities(request) and GetDiscoverySnapshot. The outer loop
    /// calls the inner one on each attempt, so one request can try to build up to 3 × 3 = 9
    /// snapshots before throwing.
    /// </summary>
    private const int MaximumContextSnapshotAttempts = 3;
    /// <summary>
    /// Used only to size payloads in MeasurePayloads. CamelCase names and omitted nulls change the
    /// reported byte counts, not the objects returned.
    /// </summary>
    private static readonly JsonSerializerOptions MeasurementJsonOptions = new()
    {
        PropertyNamingPolicy = JsonNamingPolicy.CamelCase,
        DefaultIgnoreCondition = System.Text.Json.Serialization.JsonIgnoreCondition.WhenWritingNull
    };

    /// <summary>
    /// Provider order fixes the segment indexes and the order in which GetCapabilities(bool?)
    /// queries providers.
    /// </summary>
    private readonly IReadOnlyList<ICapabilityProvider> _providers;
    private readonly AccessOptions _options;
    private readonly ICapabilityRuntimeGate _runtimeGate;
    /// <summary>
    /// Entries sorted by ordinal capability ID. The integers stored in every index below are
    /// positions in this array.
    /// </summary>
    private readonly CatalogEntry[] _entries;
    /// <summary>
    /// One segment per provider, in the same order as _providers. Each holds that provider's
    /// entries and its cached availability snapshot.
    /// </summary>
    private readonly ProviderSegment[] _providerSegments;
    /// <summary>
    /// Exact-case lookup by trimmed ID, used by ResolveExact and by the membership checks in
    /// GetRegisteredEntry.
    /// </summary>
    private readonly IReadOnlyDictionary<string, CatalogEntry> _entryByCapabilityId;
    /// <summary>
    /// Holds the positions 0..n-1. It is the candidate set when a discovery request has no filters.
    /// </summary>
    private readonly int[] _allEntryIndexes;
    /// <summary>
    /// Case-insensitive map from ID to entry position, used by the CapabilityIds filter.
    /// </summary>
    private readonly IReadOnlyDictionary<string, int> _discoveryIndexByCapabilityId;
    /// <summary>
    /// Maps a normalized (trimmed, upper-invariant) value to ascending entry positions. The
    /// ascending order is what CandidateIndexSelection's binary search relies on.
    /// </summary>
    private readonly IReadOnlyDictionary<string, int[]> _laneIndexes;
    private readonly IReadOnlyDictionary<string, int[]> _domainIndexes;
    private readonly IReadOnlyDictionary<string, int[]> _toolsetIndexes;

    public CapabilityCatalog(IEnumerable<ICapabilityProvider> providers, AccessOptions? options = null)
    {
        // The sequence is enumerated once here. Null elements are rejected later, in BuildIndex.
        _providers = providers?.ToArray() ?? throw new ArgumentNullException(nameof(providers));
        _options = options ?? new AccessOptions();
        // Construction fails without a runtime gate, because every policy evaluation and every
        // version check calls it.
        _runtimeGate = _options.RuntimeGate
            ?? throw new ArgumentException("Capability runtime gate is required.", nameof(options));
        (_entries, _entryByCapabilityId) = BuildIndex(_providers);
        // Must run after BuildIndex. It stamps each entry with its provider segment and slot,
        // which DiscoverySnapshot.GetItem uses to find evaluated entries.
        _providerSegments = BuildProviderSegments(_providers, _entries);
        _allEntryIndexes = Enumerable.Range(0, _entries.Length).ToArray();
        _discoveryIndexByCapabilityId = BuildDiscoveryIdIndex(_entries);
        // The single lane is wrapped in an array so the same builder serves both single-valued and
        // multi-valued fields.
        _laneIndexes = BuildInvertedIndex(_entries, entry => new[] { entry.Lane });
        _domainIndexes = BuildInvertedIndex(_entries, entry => entry.Domains);
        _toolsetIndexes = BuildInvertedIndex(_entries, entry => entry.Toolsets);
    }

    /// <summary>
    /// Retrieve all capabilities.
    /// </summary>
    public IReadOnlyList<CapabilityInfo> GetCapabilities(bool? includeUnavailable = null)
    {
        // A null argument falls back to the configured default.
        bool includeUnavailableValue = includeUnavailable ?? _options.IncludeUnavailableCapabilitiesByDefault;
        var capabilities = new List<CapabilityInfo>(_entries.Length);
        foreach (ICapabilityProvider provider in _providers)
        {
            // Unlike discovery, this path queries every provider live on each call and uses no
            // cached snapshot. Each returned capability must map to an entry registered to that
            // same provider, with unchanged indexed fields, or the call throws.
            IReadOnlyList<CapabilityInfo> providerCapabilities = GetProviderCapabilities(provider);
            foreach (CapabilityInfo capability in providerCapabilities)
            {
                CatalogEntry entry = GetRegisteredEntry(provider, capability);
                ValidateHydratedIndexFields(entry, capability);
                // Policy runs on the live provider data, so availability and approval reflect the
                // current options and gate.
                capabilities.Add(ApplyCapabilityPolicy(capability));
            }
        }

        // Providers are visited in registration order, so the merged list is sorted afterwards.
        // The ordinal sort matches the entry order used by discovery.
        capabilities.Sort((left, right) => StringComparer.Ordinal.Compare(left.CapabilityId, right.CapabilityId));
        // Filtering happens after policy, so capabilities disabled by automation mode, host mode
        // or the runtime gate are dropped too.
        return includeUnavailableValue
            ? capabilities
            : capabilities.Where(capability => capability.Availability.IsAvailable).ToList();
    }

    /// <summary>
    /// Resolve a capability by its exact ID. Returns full resolved data including argument schemas and examples.
    /// </summary>
    public CapabilityInfo? ResolveExact(string capabilityId)
    {
        // The ID is only trimmed, so lookup stays case-sensitive, unlike the discovery ID filter.
        // " pump.start " finds "pump.start", but "PUMP.START" returns null.
        string normalizedId = NormalizeCapabilityId(capabilityId);
        // Null or blank IDs return null instead of throwing.
        if (normalizedId.Length == 0)
        {
            return null;
        }

        if (!_entryByCapabilityId.TryGetValue(normalizedId, out CatalogEntry? entry))
        {
            return null;
        }

        // Gets the provider's full data, including schema and examples, rather than the trimmed
        // index copy. Throws if the provider no longer resolves a registered ID.
        CapabilityInfo capability = GetExactProviderCapability(entry);
        ValidateHydratedIndexFields(entry, capability);
        return ApplyCapabilityPolicy(capability);
    }

    /// <summary>
    /// Builds one page of filtered capabilities against a single consistent snapshot. Throws
    /// ArgumentNullException for a null request.
    /// </summary>
    public CapabilityDiscoveryResult GetCapabilities(CapabilityDiscoveryRequest request)
    {
        if (request == null)
        {
            throw new ArgumentNullException(nameof(request));
        }

        // A result is returned only when the combined runtime and provider version, read after the
        // build, still equals the snapshot's version. Otherwise the whole page is rebuilt, so one
        // page never mixes availability from two contexts.
        for (int attempt = 0; attempt < MaximumContextSnapshotAttempts; attempt++)
        {
            DiscoverySnapshot snapshot = GetDiscoverySnapshot();
            var result = BuildDiscoveryResult(request, snapshot);
            if (snapshot.Version == GetDiscoveryVersion())
            {
                return result;
            }
        }

        throw new InvalidOperationException(
            "Capability runtime context changed repeatedly during discovery; retry the bounded request.");
    }

    /// <summary>
    /// Picks candidates from the indexes, filters them by availability and query against one
    /// snapshot, pages them, and optionally hydrates full detail.
    /// </summary>
    private CapabilityDiscoveryResult BuildDiscoveryResult(
        CapabilityDiscoveryRequest request,
        DiscoverySnapshot snapshot)
    {
        bool includeUnavailable = request.IncludeUnavailable ?? _options.IncludeUnavailableCapabilitiesByDefault;
        // Tokens are normalized exactly like the index keys, so matching ignores case and
        // surrounding whitespace. An empty token means that filter is not applied.
        string lane = NormalizeSearchToken(request.Lane);
        string domain = NormalizeSearchToken(request.Domain);
        string toolset = NormalizeSearchToken(request.Toolset);
        string query = NormalizeSearchToken(request.Query);
        // A negative offset is treated as 0.
        int offset = Math.Max(0, request.Offset);
        int limit = NormalizeLimit(request.Limit);

        CandidateIndexSelection candidateIndexes = SelectCandidateIndexes(
            request.CapabilityIds,
            lane,
            domain,
            toolset);
        var page = new List<EvaluatedEntry>(limit);
        int matchedSeen = 0;
        // Walks the smallest candidate list and checks each position against the other lists.
        // Positions ascend in ordinal ID order, so pages stay stable under an unchanged context.
        foreach (int entryIndex in candidateIndexes.Primary)
        {
            if (!candidateIndexes.Contains(entryIndex))
            {
                continue;
            }

            // Availability comes from the snapshot, not from the provider, so every item on the
            // page reflects the same version.
            EvaluatedEntry item = snapshot.GetItem(_entries[entryIndex]);
            if (!includeUnavailable && !item.IndexCapability.Availability.IsAvailable)
            {
                continue;
            }

            // Substring match over the entry's normalized search text, which joins its ID, name,
            // trimmed description and other fields.
            if (query.Length > 0 && !item.Entry.NormalizedSearch.Contains(query, StringComparison.Ordinal))
            {
                continue;
            }

            // Every match is counted, even after the page is full, so matchedSeen ends as the
            // total match count. With offset 10, limit 5 and 23 matches, the page holds matches
            // 10–14, nextOffset is 15 and hasMore is true.
            if (matchedSeen >= offset && page.Count < limit)
            {
                page.Add(item);
            }
            matchedSeen++;
        }

        string detailLevel = NormalizeDetailLevel(request);
        // Index items are copied so the cached snapshot's objects are not handed to callers. This
        // page is built even for full detail, because its size is measured.
        CapabilityInfo[] indexPage = page.Select(item => CloneCapability(item.IndexCapability)).ToArray();
        IReadOnlyList<CapabilityInfo> returnedPage = indexPage;
        CapabilityInfo[]? fullPage = null;
        // Full detail queries the provider again for each page item and checks the result against
        // the snapshot.
        if (string.Equals(detailLevel, "full", StringComparison.Ordinal))
        {
            fullPage = page.Select(item => HydrateDiscoveryCapability(item, snapshot.Version)).ToArray();
            returnedPage = fullPage;
        }

        // Based on the items actually returned. An offset past the last match gives an empty page,
        // nextOffset equal to offset, and hasMore false.
        int nextOffset = offset + page.Count;
        bool hasMore = nextOffset < matchedSeen;
        // TotalCount ignores all filters: it is every entry when unavailable ones are included,
        // otherwise the snapshot-wide available count. MatchedCount is the count after filters.
        return new CapabilityDiscoveryResult
        {
            Capabilities = returnedPage,
            TotalCount = includeUnavailable ? _entries.Length : snapshot.AvailableCount,
            MatchedCount = matchedSeen,
            ReturnedCount = returnedPage.Count,
            Offset = offset,
            Limit = limit,
            HasMore = hasMore,
            NextOffset = hasMore ? nextOffset : null,
            DetailLevel = detailLevel,
            Measurements = MeasurePayloads(returnedPage, indexPage, fullPage)
        };
    }

    /// <summary>
    /// Fetches the live capability, validates its indexed fields, applies policy, and checks that
    /// availability agrees with the snapshot.
    /// </summary>
    private CapabilityInfo HydrateDiscoveryCapability(
        EvaluatedEntry evaluatedEntry,
        DiscoveryVersion version)
    {
        CapabilityInfo providerCapability = GetExactProviderCapability(evaluatedEntry.Entry);
        ValidateHydratedIndexFields(evaluatedEntry.Entry, providerCapability);
        CapabilityInfo hydratedCapability = ApplyCapabilityPolicy(providerCapability);
        // If the version moved since the snapshot, a disagreement is expected and is not checked.
        // The outer loop in GetCapabilities will then see the change and rebuild the page.
        if (version != GetDiscoveryVersion())
        {
            return hydratedCapability;
        }

        // Under an unchanged version, a different availability means a provider changed readiness
        // without changing its version. That is reported as an error.
        if (hydratedCapability.Availability.IsAvailable
            != evaluatedEntry.IndexCapability.Availability.IsAvailable)
        {
            throw new InvalidOperationException(
                $"Capability '{evaluatedEntry.Entry.CapabilityId}' changed discovery availability " +
                $"without changing runtime/provider readiness version " +
                $"'{version.RuntimeContextVersion}'.");
        }

        return hydratedCapability;
    }

    /// <summary>
    /// Builds a catalog-wide snapshot from per-provider snapshots, all tied to the context read at
    /// the start of each attempt.
    /// </summary>
    private DiscoverySnapshot GetDiscoverySnapshot()
    {
        for (int attempt = 0; attempt < MaximumContextSnapshotAttempts; attempt++)
        {
            DiscoveryContext context = GetDiscoveryContext();
            var providerSnapshots = new ProviderDiscoverySnapshot[_providerSegments.Length];
            int availableCount = 0;
            bool changedDuringBuild = false;
            for (int index = 0; index < _providerSegments.Length; index++)
            {
                ProviderDiscoverySnapshot? providerSnapshot = GetProviderDiscoverySnapshot(
                    _providerSegments[index],
                    context,
                    index);
                // A null means the runtime or provider version moved during the build, so the rest
                // of this attempt is abandoned.
                if (providerSnapshot == null)
                {
                    changedDuringBuild = true;
                    break;
                }

                providerSnapshots[index] = providerSnapshot;
                availableCount += providerSnapshot.AvailableCount;
            }

            // Versions are read again after all providers are done. This catches a change that hit
            // a provider which was already processed.
            if (changedDuringBuild || context.Version != GetDiscoveryVersion())
            {
                continue;
            }

            return new DiscoverySnapshot(context.Version, providerSnapshots, availableCount);
        }

        throw new InvalidOperationException(
            "Capability runtime context changed repeatedly while building the discovery snapshot.");
    }

    /// <summary>
    /// Returns a cached or freshly built snapshot for one provider. Returns null when the context
    /// no longer matches the expected version.
    /// </summary>
    private ProviderDiscoverySnapshot? GetProviderDiscoverySnapshot(
        ProviderSegment segment,
        DiscoveryContext context,
        int providerIndex)
    {
        string? providerVersion = context.ProviderVersions[providerIndex];
        var version = new ProviderDiscoveryVersion(
            context.Version.RuntimeContextVersion,
            providerVersion ?? string.Empty);
        // The version is null only for providers that do not implement
        // ICapabilityAvailabilityProvider. Their snapshots are rebuilt every time and checked only
        // against the runtime context.
        if (providerVersion == null)
        {
            ProviderDiscoverySnapshot builtSnapshot = BuildProviderDiscoverySnapshot(
                segment,
                version);
            return RuntimeContextMatches(version.RuntimeContextVersion) ? builtSnapshot : null;
        }

        // Lock-free fast path. Volatile.Read pairs with the Volatile.Write below, so a reader that
        // sees the new reference also sees a fully built snapshot. Record equality compares both
        // version strings.
        ProviderDiscoverySnapshot? cached = Volatile.Read(ref segment.CachedSnapshot);
        if (cached != null &&
            cached.Version == version)
        {
            return cached;
        }

        // A per-provider lock, so only one thread builds a given provider's snapshot while the
        // others wait and then reuse it.
        lock (segment.SnapshotBuildGate)
        {
            // Checked again inside the lock, because another thread may have published a matching
            // snapshot while this one waited.
            cached = Volatile.Read(ref segment.CachedSnapshot);
            if (cached != null && cached.Version == version)
            {
                return cached;
            }

            // Versions are checked both before and after the build, so a snapshot built while
            // either version moved is never cached.
            if (!ProviderContextMatches(segment, version))
            {
                return null;
            }

            ProviderDiscoverySnapshot built = BuildProviderDiscoverySnapshot(segment, version);
            if (!ProviderContextMatches(segment, version))
            {
                return null;
            }

            // Publishes the snapshot for the lock-free readers above. It replaces any snapshot
            // from an older version.
            Volatile.Write(ref segment.CachedSnapshot, built);
            return built;
        }
    }

    /// <summary>
    /// Evaluates each of the segment's entries: it takes the provider's availability, applies
    /// policy, and counts how many end up available.
    /// </summary>
    private ProviderDiscoverySnapshot BuildProviderDiscoverySnapshot(
        ProviderSegment segment,
        ProviderDiscoveryVersion version)
    {
        var items = new EvaluatedEntry[segment.Entries.Length];
        ICapabilityAvailabilityProvider? availabilityProvider =
            segment.Provider as ICapabilityAvailabilityProvider;
        // A provider without per-ID availability is asked for its full capability list once, not
        // once per entry.
        IReadOnlyDictionary<string, CapabilityAvailability>? providerAvailability =
            availabilityProvider == null
                ? BuildProviderAvailabilitySnapshot(segment)
                : null;
        int availableCount = 0;
        for (int index = 0; index < segment.Entries.Length; index++)
        {
            CatalogEntry entry = segment.Entries[index];
            CapabilityAvailability availability;
            if (availabilityProvider != null)
            {
                availability = availabilityProvider.GetCapabilityAvailability(entry.CapabilityId)
                    ?? throw new InvalidOperationException(
                        $"Capability provider {entry.Provider.GetType().FullName} returned null " +
                        $"availability for '{entry.CapabilityId}'.");
            }
            else
            {
                // Cannot miss. BuildProviderAvailabilitySnapshot ensures its keys are exactly this
                // segment's registered IDs.
                availability = providerAvailability![entry.CapabilityId];
            }

            // The index copy gets fresh availability but keeps the declared RequiresApproval, so
            // policy recomputes approval from the original flag.
            CapabilityInfo indexCapability = CopyCapability(
                entry.IndexCapability,
                availability,
                entry.IndexCapability.RequiresApproval);
            // Policy can still mark an entry unavailable when the provider reports it available.
            // availableCount counts entries after policy.
            var evaluated = new EvaluatedEntry(entry, ApplyCapabilityPolicy(indexCapability));
            items[index] = evaluated;
            if (evaluated.IndexCapability.Availability.IsAvailable)
            {
                availableCount++;
            }
        }

        return new ProviderDiscoverySnapshot(version, items, availableCount);
    }

    /// <summary>
    /// Maps each capability ID to its availability. Each capability must be registered to this
    /// provider with unchanged indexed fields, and duplicate IDs throw.
    /// </summary>
    private IReadOnlyDictionary<string, CapabilityAvailability> BuildProviderAvailabilitySnapshot(
        ProviderSegment segment)
    {
        var byCapabilityId = new Dictionary<string, CapabilityAvailability>(StringComparer.Ordinal);
        foreach (CapabilityInfo capability in GetProviderCapabilities(segment.Provider))
        {
            CatalogEntry entry = GetRegisteredEntry(segment.Provider, capability);
            ValidateHydratedIndexFields(entry, capability);
            if (!byCapabilityId.TryAdd(
                    entry.CapabilityId,
                    CloneAvailability(capability.Availability)))
            {
                throw new InvalidOperationException(
                    $"Capability provider {segment.Provider.GetType().FullName} declares duplicate capability ID " +
                    $"'{entry.CapabilityId}'.");
            }
        }

        // Every key is already known to be registered to this provider, so an equal count means
        // the same set. If a segment of 4 gets back only 3 capabilities, this throws.
        int expectedCount = segment.Entries.Length;
        if (byCapabilityId.Count != expectedCount)
        {
            throw new InvalidOperationException(
                "Capability provider " + segment.Provider.GetType().FullName +
                " changed capability membership within one catalog generation.");
        }

        return byCapabilityId;
    }

    /// <summary>
    /// Only reached for providers that reported a version, so the cast holds. The runtime context
    /// is checked first.
    /// </summary>
    private bool ProviderContextMatches(
        ProviderSegment segment,
        ProviderDiscoveryVersion expected)
    {
        if (!RuntimeContextMatches(expected.RuntimeContextVersion))
        {
            return false;
        }

        var availabilityProvider = (ICapabilityAvailabilityProvider)segment.Provider;
        string providerVersion = availabilityProvider.GetAvailabilityVersion()
            ?? throw new InvalidOperationException(
                "Capability provider " + segment.Provider.GetType().FullName +
                " returned a null availability version.");
        return string.Equals(providerVersion, expected.ProviderVersion, StringComparison.Ordinal);
    }

    private bool RuntimeContextMatches(string expectedVersion)
    {
        string? runtimeVersion = GetRuntimeContextVersion();
        return string.Equals(runtimeVersion, expectedVersion, StringComparison.Ordinal);
    }

    /// <summary>
    /// Reads the runtime version, then each versioned provider's availability version. Null slots
    /// mark providers without versioning.
    /// </summary>
    private DiscoveryContext GetDiscoveryContext()
    {
        string runtimeContextVersion = GetRuntimeContextVersion();
        string?[] providerVersions = new string?[_providerSegments.Length];
        for (int index = 0; index < _providerSegments.Length; index++)
        {
            if (_providerSegments[index].Provider is not ICapabilityAvailabilityProvider provider)
            {
                continue;
            }

            providerVersions[index] = provider.GetAvailabilityVersion()
                ?? throw new InvalidOperationException(
                    "Capability provider " + _providerSegments[index].Provider.GetType().FullName +
                    " returned a null availability version.");
        }

        // The combined version is the runtime string plus a fingerprint of all provider versions.
        // A change in any of them makes the whole version unequal.
        var version = new DiscoveryVersion(
            runtimeContextVersion,
            BuildProviderVersionFingerprint(providerVersions));
        return new DiscoveryContext(version, providerVersions);
    }

    private string GetRuntimeContextVersion()
    {
        string runtimeContextVersion = _runtimeGate.GetContextVersion()
            ?? throw new InvalidOperationException("Capability runtime gate returned a null context version.");
        return runtimeContextVersion;
    }

    /// <summary>
    /// Reads every version again on each call, with no caching. The retry loops depend on this for
    /// their before/after comparison.
    /// </summary>
    private DiscoveryVersion GetDiscoveryVersion()
    {
        return GetDiscoveryContext().Version;
    }

    /// <summary>
    /// Encodes each version with a length prefix so the string cannot be ambiguous. [null, "7",
    /// "ab"] becomes "U;V1:7;V2:ab;", and a version containing ';' cannot pass for two entries.
    /// </summary>
    private static string BuildProviderVersionFingerprint(IReadOnlyList<string?> providerVersions)
    {
        var builder = new StringBuilder();
        foreach (string? version in providerVersions)
        {
            if (version == null)
            {
                builder.Append("U;");
                continue;
            }

            builder.Append('V')
                .Append(version.Length)
                .Append(':')
                .Append(version)
                .Append(';');
        }

        return builder.ToString();
    }

    /// <summary>
    /// Zero or negative selects the request's default limit; larger values are capped at its
    /// maximum.
    /// </summary>
    private static int NormalizeLimit(int limit)
    {
        return limit <= 0 ? CapabilityDiscoveryRequest.DefaultLimit : Math.Min(limit, CapabilityDiscoveryRequest.MaxLimit);
    }

    /// <summary>
    /// Collects one ascending array per active filter. A candidate must be present in all of them.
    /// </summary>
    private CandidateIndexSelection SelectCandidateIndexes(
        IReadOnlyList<string> capabilityIds,
        string lane,
        string domain,
        string toolset)
    {
        var filters = new List<int[]>(4);
        // The ID filter is active only if at least one ID is non-blank. Unknown IDs add nothing,
        // so a list of only unknown IDs gives an empty filter and no matches, not an unfiltered
        // result.
        if (capabilityIds.Any(id => !string.IsNullOrWhiteSpace(id)))
        {
            var exactIndexes = new List<int>(capabilityIds.Count);
            foreach (string capabilityId in capabilityIds)
            {
                if (!string.IsNullOrWhiteSpace(capabilityId) &&
                    _discoveryIndexByCapabilityId.TryGetValue(capabilityId.Trim(), out int index))
                {
                    exactIndexes.Add(index);
                }
            }

            // Sorting and deduplicating keep binary search valid and stop repeated request IDs
            // from repeating results.
            exactIndexes.Sort();
            filters.Add(DistinctSorted(exactIndexes));
        }

        AddIndexFilter(filters, _laneIndexes, lane);
        AddIndexFilter(filters, _domainIndexes, domain);
        AddIndexFilter(filters, _toolsetIndexes, toolset);
        if (filters.Count == 0)
        {
            return new CandidateIndexSelection(_allEntryIndexes, Array.Empty<int[]>());
        }

        // The shortest array drives the loop, and the rest are binary-searched. The first shortest
        // wins ties. Excluding by reference is harmless when several filters share the empty
        // array, because an empty primary yields no candidates.
        int[] primary = filters.OrderBy(indexes => indexes.Length).First();
        return new CandidateIndexSelection(
            primary,
            filters.Where(indexes => !ReferenceEquals(indexes, primary)).ToArray());
    }

    /// <summary>
    /// A blank value adds no filter. An unknown value adds an empty array, so the request matches
    /// nothing.
    /// </summary>
    private static void AddIndexFilter(
        ICollection<int[]> filters,
        IReadOnlyDictionary<string, int[]> index,
        string value)
    {
        if (value.Length == 0)
        {
            return;
        }

        filters.Add(index.TryGetValue(value, out int[]? indexes) ? indexes : Array.Empty<int>());
    }

    /// <summary>
    /// Expects ascending input and removes adjacent duplicates: [2, 2, 5, 7, 7] becomes [2, 5, 7].
    /// </summary>
    private static int[] DistinctSorted(IReadOnlyList<int> sorted)
    {
        if (sorted.Count == 0)
        {
            return Array.Empty<int>();
        }

        var result = new int[sorted.Count];
        int resultCount = 0;
        int previous = -1;
        for (int index = 0; index < sorted.Count; index++)
        {
            int current = sorted[index];
            if (resultCount == 0 || current != previous)
            {
                result[resultCount++] = current;
                previous = current;
            }
        }

        if (resultCount != result.Length)
        {
            Array.Resize(ref result, resultCount);
        }

        return result;
    }

    /// <summary>
    /// Accepts "index" or "full" in any case, after trimming. Any other non-blank value throws
    /// ArgumentException.
    /// </summary>
    private static string NormalizeDetailLevel(CapabilityDiscoveryRequest request)
    {
        if (!string.IsNullOrWhiteSpace(request.DetailLevel))
        {
            string detailLevel = request.DetailLevel.Trim();
            if (string.Equals(detailLevel, "index", StringComparison.OrdinalIgnoreCase))
            {
                return "index";
            }

            if (string.Equals(detailLevel, "full", StringComparison.OrdinalIgnoreCase))
            {
                return "full";
            }

            throw new ArgumentException("DetailLevel must be index or full.", nameof(request));
        }

        // Without an explicit level, a request naming specific IDs gets full detail and a browsing
        // request gets index detail.
        return request.CapabilityIds.Any(id => !string.IsNullOrWhiteSpace(id)) ? "full" : "index";
    }

    /// <summary>
    /// Builds the lightweight copy stored per entry. ArgumentSchema is left unset, the description
    /// is shortened, examples are emptied, and the lists are copied.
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
            Toolsets = capability.Toolsets.ToList(),
            ObjectType = capability.ObjectType,
            Licenses = capability.Licenses.ToList(),
            HostMode = capability.HostMode.ToList(),
            InteractionKind = capability.InteractionKind,
            Risk = capability.Risk,
            RequiresApproval = capability.RequiresApproval,
            Availability = CloneAvailability(capability.Availability),
            Examples = new List<CapabilityExample>()
        };
    }

    /// <summary>
    /// A 200-character description becomes its first 180 characters, with trailing spaces trimmed,
    /// plus "...", so the result is at most 183 characters.
    /// </summary>
    private static string TrimDescription(string? description)
    {
        if (string.IsNullOrWhiteSpace(description))
        {
            return string.Empty;
        }

        string trimmed = description.Trim();
        return trimmed.Length <= 180 ? trimmed : trimmed.Substring(0, 180).TrimEnd() + "...";
    }

    /// <summary>
    /// Reports UTF-8 JSON byte sizes. When there is no full page, the full-detail size and
    /// largest-capability size are 0 and LargestCapabilityId is null. Ties for the largest keep the
    /// earlier page item.
    /// </summary>
    private static CapabilityDiscoveryMeasurements MeasurePayloads(
        IReadOnlyList<CapabilityInfo> returnedPage,
        IReadOnlyList<CapabilityInfo> indexPage,
        IReadOnlyList<CapabilityInfo>? fullPage)
    {
        var largest = (fullPage ?? Array.Empty<CapabilityInfo>())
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
            FullDetailPayloadBytes = fullPage == null
                ? 0
                : JsonSerializer.SerializeToUtf8Bytes(fullPage, MeasurementJsonOptions).Length,
            LargestCapabilityId = largest?.CapabilityId,
            LargestCapabilityPayloadBytes = largest?.Bytes ?? 0
        };
    }

    /// <summary>
    /// Returns a new copy with availability and approval recomputed. The checks run in order:
    /// automation Deny, host mode, then the runtime gate. The first failing check supplies the
    /// reason.
    /// </summary>
    private CapabilityInfo ApplyCapabilityPolicy(CapabilityInfo capability)
    {
        AutomationDecision decision = _options.GetDecision(capability.Risk);
        // FullAccess clears approval even for capabilities that declare it. Under any other mode,
        // approval is required if it is declared or if the risk decision demands it. The flag is
        // carried on every return path, including Deny.
        bool requiresApproval = _options.AutomationMode != AiAutomationMode.FullAccess &&
            (capability.RequiresApproval || decision == AutomationDecision.RequireApproval);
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
            // HostKind is non-blank here, because SupportsCurrentHost returns true when it is
            // unset.
            string? currentHost = _options.HostKind?.Trim();
            return CopyCapability(
                capability,
                CapabilityAvailability.Unavailable(
                    $"Capability requires host mode {string.Join(", ", capability.HostMode)}; " +
                    $"current host is {currentHost}."),
                requiresApproval);
        }

        string hostKind = _options.HostKind?.Trim() ?? string.Empty;
        // The gate receives the trimmed host kind, or an empty string when none is configured.
        CapabilityAvailability runtimeAvailability = _runtimeGate.Evaluate(new CapabilityRuntimeGateRequest(
            capability.CapabilityId,
            capability.Lane,
            capability.Licenses,
            capability.Domain,
            hostKind));
        if (runtimeAvailability == null)
        {
            throw new InvalidOperationException(
                $"Runtime gate returned no decision for capability '{capability.CapabilityId}'.");
        }

        if (!runtimeAvailability.IsAvailable)
        {
            return CopyCapability(
                capability,
                CapabilityAvailability.Unavailable(
                    runtimeAvailability.UnavailableReason ??
                    "Capability is blocked by the current runtime context."),
                requiresApproval);
        }

        // A capability that passes every check keeps its own availability, so unavailability
        // reported by the provider survives unchanged.
        return CopyCapability(capability, capability.Availability, requiresApproval);
    }

    /// <summary>
    /// Makes a copy with new lists and examples and cloned availability. ArgumentSchema is assigned
    /// as is.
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
            ArgumentSchema = capability.ArgumentSchema,
            Lane = capability.Lane,
            Domain = capability.Domain.ToList(),
            Toolsets = capability.Toolsets.ToList(),
            ObjectType = capability.ObjectType,
            Licenses = capability.Licenses.ToList(),
            HostMode = capability.HostMode.ToList(),
            InteractionKind = capability.InteractionKind,
            Risk = capability.Risk,
            RequiresApproval = requiresApproval,
            Availability = CloneAvailability(availability),
            Examples = capability.Examples.Select(example => new CapabilityExample
            {
                Label = example.Label,
                ArgumentsJson = example.ArgumentsJson
            }).ToList()
        };
    }

    /// <summary>
    /// Supported when no host is configured or the capability lists no host modes. Otherwise one
    /// listed mode must equal the trimmed host kind, ignoring case.
    /// </summary>
    private bool SupportsCurrentHost(CapabilityInfo capability)
    {
        string? hostKind = _options.HostKind?.Trim();
        if (string.IsNullOrWhiteSpace(hostKind) || capability.HostMode.Count == 0)
        {
            return true;
        }

        return capability.HostMode.Any(hostMode =>
            string.Equals(hostMode, hostKind, StringComparison.OrdinalIgnoreCase));
    }

    /// <summary>
    /// A null result means the provider dropped a registered ID, which this catalog treats as a
    /// membership change and throws.
    /// </summary>
    private CapabilityInfo GetExactProviderCapability(CatalogEntry entry)
    {
        CapabilityInfo? capability = entry.Provider.GetCapability(entry.CapabilityId);
        if (capability == null)
        {
            throw new InvalidOperationException(
                $"Capability provider {entry.Provider.GetType().FullName} no longer resolves " +
                $"registered capability ID '{entry.CapabilityId}'. Capability membership must remain " +
                "stable for one catalog generation; report dynamic readiness as availability.");
        }

        return capability;
    }

    /// <summary>
    /// Requires the ID to be registered to this exact provider instance, compared by reference. A
    /// null capability or ID normalizes to "", which is never registered, so it throws.
    /// </summary>
    private CatalogEntry GetRegisteredEntry(ICapabilityProvider provider, CapabilityInfo capability)
    {
        string capabilityId = NormalizeCapabilityId(capability?.CapabilityId);
        if (!_entryByCapabilityId.TryGetValue(capabilityId, out CatalogEntry? entry) ||
            !ReferenceEquals(entry.Provider, provider))
        {
            throw new InvalidOperationException(
                $"Capability provider {provider.GetType().FullName} changed registered membership " +
                $"for capability ID '{capabilityId}' within one catalog generation.");
        }

        return entry;
    }

    /// <summary>
    /// Rejects a null list from the provider instead of treating it as empty.
    /// </summary>
    private static IReadOnlyList<CapabilityInfo> GetProviderCapabilities(ICapabilityProvider provider)
    {
        return provider.GetCapabilities() ??
            throw new InvalidOperationException("Capability provider " + provider.GetType().FullName + " returned null.");
    }

    /// <summary>
    /// Definition providers declare membership through GetCapabilityDefinitions; other providers
    /// use GetCapabilities. Used only at construction.
    /// </summary>
    private static IReadOnlyList<CapabilityInfo> GetProviderDefinitions(ICapabilityProvider provider)
    {
        if (provider is not ICapabilityDefinitionProvider definitionProvider)
        {
            return GetProviderCapabilities(provider);
        }

        return definitionProvider.GetCapabilityDefinitions() ??
            throw new InvalidOperationException(
                "Capability definition provider " + provider.GetType().FullName + " returned null.");
    }

    /// <summary>
    /// Registers trimmed IDs. A missing ID, a duplicate within one provider, and an ID claimed by
    /// two providers each throw, with a different message.
    /// </summary>
    private static (CatalogEntry[] Entries, IReadOnlyDictionary<string, CatalogEntry> LookupById)
        BuildIndex(IReadOnlyList<ICapabilityProvider> providers)
    {
        var entries = new List<CatalogEntry>();
        var lookupById = new Dictionary<string, CatalogEntry>(StringComparer.Ordinal);
        foreach (ICapabilityProvider provider in providers)
        {
            if (provider == null)
            {
                throw new ArgumentException("Capability providers must not contain null entries.", nameof(providers));
            }

            var providerIds = new HashSet<string>(StringComparer.Ordinal);
            foreach (CapabilityInfo capability in GetProviderDefinitions(provider))
            {
                string capabilityId = NormalizeCapabilityId(capability?.CapabilityId);
                if (capabilityId.Length == 0)
                {
                    throw new InvalidOperationException(
                        "Capability provider " + provider.GetType().FullName + " returned a capability without an ID.");
                }

                if (!providerIds.Add(capabilityId))
                {
                    throw new InvalidOperationException(
                        $"Capability provider {provider.GetType().FullName} declares duplicate capability ID '{capabilityId}'.");
                }

                if (capability == null)
                {
                    throw new InvalidOperationException(
                        "Capability provider " + provider.GetType().FullName + " returned a null capability.");
                }

                var entry = new CatalogEntry(provider, capabilityId, capability);
                if (!lookupById.TryAdd(capabilityId, entry))
                {
                    throw DuplicateCapabilityId(capabilityId);
                }

                entries.Add(entry);
            }
        }

        // Ordinal ID order defines the entry positions used by every index. The lookup dictionary
        // holds the same entry objects.
        CatalogEntry[] allEntries = entries
            .OrderBy(entry => entry.CapabilityId, StringComparer.Ordinal)
            .ToArray();
        return (allEntries, lookupById);
    }

    /// <summary>
    /// Groups entries by provider identity. Each group keeps ordinal ID order, because it is filled
    /// from the sorted list.
    /// </summary>
    private static ProviderSegment[] BuildProviderSegments(
        IReadOnlyList<ICapabilityProvider> providers,
        IReadOnlyList<CatalogEntry> entries)
    {
        var byProvider = new Dictionary<ICapabilityProvider, List<CatalogEntry>>(
            ReferenceEqualityComparer.Instance);
        foreach (CatalogEntry entry in entries)
        {
            if (!byProvider.TryGetValue(entry.Provider, out List<CatalogEntry>? providerEntries))
            {
                providerEntries = new List<CatalogEntry>();
                byProvider.Add(entry.Provider, providerEntries);
            }

            providerEntries.Add(entry);
        }

        var segments = new ProviderSegment[providers.Count];
        for (int providerIndex = 0; providerIndex < providers.Count; providerIndex++)
        {
            ICapabilityProvider provider = providers[providerIndex];
            CatalogEntry[] providerEntries = byProvider.TryGetValue(provider, out List<CatalogEntry>? values)
                ? values.ToArray()
                : Array.Empty<CatalogEntry>();
            for (int entryIndex = 0; entryIndex < providerEntries.Length; entryIndex++)
            {
                // Records the segment and slot so GetItem can find an evaluated entry directly. A
                // second assignment throws.
                providerEntries[entryIndex].AssignProviderPosition(providerIndex, entryIndex);
            }

            segments[providerIndex] = new ProviderSegment(provider, providerEntries);
        }

        return segments;
    }

    /// <summary>
    /// Rejects IDs that differ only by case, even though the ordinal lookup could hold both;
    /// "Pump.Start" alongside "pump.start" throws here.
    /// </summary>
    private static IReadOnlyDictionary<string, int> BuildDiscoveryIdIndex(
        IReadOnlyList<CatalogEntry> entries)
    {
        var index = new Dictionary<string, int>(StringComparer.OrdinalIgnoreCase);
        for (int entryIndex = 0; entryIndex < entries.Count; entryIndex++)
        {
            if (!index.TryAdd(entries[entryIndex].CapabilityId, entryIndex))
            {
                throw new InvalidOperationException(
                    "Capability IDs '" + entries[entryIndex].CapabilityId +
                    "' and another registered ID differ only by case. Discovery IDs must be case-insensitively unique.");
            }
        }

        return index;
    }

    /// <summary>
    /// Maps each normalized value to the entry positions that carry it. Values are deduplicated per
    /// entry, so a position appears at most once per bucket.
    /// </summary>
    private static IReadOnlyDictionary<string, int[]> BuildInvertedIndex(
        IReadOnlyList<CatalogEntry> entries,
        Func<CatalogEntry, IEnumerable<string>> selectValues)
    {
        var temporaryIndex = new Dictionary<string, List<int>>(StringComparer.Ordinal);
        for (int entryIndex = 0; entryIndex < entries.Count; entryIndex++)
        {
            foreach (string value in selectValues(entries[entryIndex]).Distinct(StringComparer.Ordinal))
            {
                if (!temporaryIndex.TryGetValue(value, out List<int>? entryIndexes))
                {
                    entryIndexes = new List<int>();
                    temporaryIndex.Add(value, entryIndexes);
                }

                // Entries are visited in stable ID order, so every bucket is already sorted.
                entryIndexes.Add(entryIndex);
            }
        }

        return temporaryIndex.ToDictionary(
            pair => pair.Key,
            pair => pair.Value.ToArray(),
            StringComparer.Ordinal);
    }

    /// <summary>
    /// An intersection test over ascending position arrays. With no additional arrays, Contains is
    /// always true.
    /// </summary>
    private readonly struct CandidateIndexSelection
    {
        private readonly int[][] _additional;

        internal CandidateIndexSelection(int[] primary, int[][] additional)
        {
            Primary = primary;
            _additional = additional;
        }

        internal int[] Primary { get; }

        internal bool Contains(int entryIndex)
        {
            foreach (int[] indexes in _additional)
            {
                if (Array.BinarySearch(indexes, entryIndex) < 0)
                {
                    return false;
                }
            }

            return true;
        }
    }

    /// <summary>
    /// Compares a live capability's ID, lane, domains and toolsets with the values indexed at
    /// construction, and throws on any difference so the indexes keep describing the capabilities
    /// returned. Domains and toolsets are compared as normalized sets, ignoring order, case,
    /// whitespace, blanks and duplicates.
    /// </summary>
    private static void ValidateHydratedIndexFields(CatalogEntry entry, CapabilityInfo capability)
    {
        if (!string.Equals(
                NormalizeCapabilityId(capability.CapabilityId),
                entry.CapabilityId,
                StringComparison.Ordinal) ||
            capability.Lane != entry.IndexCapability.Lane ||
            !NormalizedSetEquals(capability.Domain, entry.Domains) ||
            !NormalizedSetEquals(capability.Toolsets, entry.Toolsets))
        {
            throw new InvalidOperationException(
                $"Capability provider {entry.Provider.GetType().FullName} changed indexed ID, lane, " +
                $"domain, or toolset metadata for '{entry.CapabilityId}' within one catalog generation.");
        }
    }

    /// <summary>
    /// Uses the same pipeline as NormalizeIndexValues: [" water", "WATER", ""] normalizes to
    /// ["WATER"].
    /// </summary>
    private static bool NormalizedSetEquals(
        IEnumerable<string> values,
        IReadOnlyList<string> normalized)
    {
        var hydrated = values
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Select(NormalizeSearchToken)
            .Distinct(StringComparer.Ordinal)
            .OrderBy(value => value, StringComparer.Ordinal)
            .ToArray();
        return hydrated.SequenceEqual(normalized, StringComparer.Ordinal);
    }

    /// <summary>
    /// Deep-clones a <see cref="CapabilityInfo"/>.
    /// </summary>
    private static CapabilityInfo CloneCapability(CapabilityInfo capability)
    {
        // Keeps the existing availability and approval and does not shorten the description again.
        return CopyCapability(capability, capability.Availability, capability.RequiresApproval);
    }

    /// <summary>
    /// Rebuilds availability from IsAvailable and the reason. An unavailable value with no reason
    /// gets a generic one, and null throws.
    /// </summary>
    private static CapabilityAvailability CloneAvailability(CapabilityAvailability availability)
    {
        if (availability == null)
        {
            throw new InvalidOperationException("Capability availability must not be null.");
        }

        return availability.IsAvailable
            ? CapabilityAvailability.Available()
            : CapabilityAvailability.Unavailable(availability.UnavailableReason ?? "Capability is unavailable.");
    }

    /// <summary>
    /// Produces the keys the inverted indexes use: blanks removed, values trimmed, upper-cased,
    /// deduplicated and sorted ordinally.
    /// </summary>
    private static string[] NormalizeIndexValues(IEnumerable<string> values)
    {
        return values
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Select(NormalizeSearchToken)
            .Distinct(StringComparer.Ordinal)
            .OrderBy(value => value, StringComparer.Ordinal)
            .ToArray();
    }

    /// <summary>
    /// ToUpperInvariant keeps matching independent of the current culture. Null becomes an empty
    /// token.
    /// </summary>
    private static string NormalizeSearchToken(string? value)
    {
        return value?.Trim().ToUpperInvariant() ?? string.Empty;
    }

    /// <summary>
    /// Blank parts are dropped, and the rest are normalized and joined with U+001F. Only the
    /// 180-character description is included, so words past that point are not searchable.
    /// </summary>
    private static string BuildNormalizedSearch(CapabilityInfo capability)
    {
        var parts = new List<string>
        {
            capability.CapabilityId,
            capability.DisplayName,
            TrimDescription(capability.Description),
            capability.ObjectType,
            capability.InteractionKind ?? string.Empty
        };
        parts.AddRange(capability.Domain);
        parts.AddRange(capability.Toolsets);
        parts.AddRange(capability.HostMode);
        return string.Join("\u001f", parts
            .Where(value => !string.IsNullOrWhiteSpace(value))
            .Select(NormalizeSearchToken));
    }

    /// <summary>
    /// Builds the exception without throwing it; the caller throws.
    /// </summary>
    private static InvalidOperationException DuplicateCapabilityId(string capabilityId)
    {
        return new InvalidOperationException("Capability ID '" + capabilityId + "' is declared by more than one provider.");
    }

    /// <summary>
    /// An entry is fixed once the catalog is built, apart from its provider position, which is set
    /// once by BuildProviderSegments.
    /// </summary>
    private sealed class CatalogEntry
    {
        internal CatalogEntry(ICapabilityProvider provider, string capabilityId, CapabilityInfo capability)
        {
            Provider = provider;
            CapabilityId = capabilityId;
            IndexCapability = ToIndexCapability(capability);
            // The lane index key comes from the normalized LaneName. ValidateHydratedIndexFields
            // compares Lane against IndexCapability.Lane.
            Lane = NormalizeSearchToken(capability.LaneName);
            Domains = NormalizeIndexValues(capability.Domain);
            Toolsets = NormalizeIndexValues(capability.Toolsets);
            NormalizedSearch = BuildNormalizedSearch(capability);
        }

        internal ICapabilityProvider Provider { get; }

        internal string CapabilityId { get; }

        internal CapabilityInfo IndexCapability { get; }

        internal string Lane { get; }

        internal string[] Domains { get; }

        internal string[] Toolsets { get; }

        internal string NormalizedSearch { get; }

        /// <summary>
        /// Both positions are −1 until BuildProviderSegments assigns them.
        /// </summary>
        internal int ProviderSegmentIndex { get; private set; } = -1;

        internal int ProviderEntryIndex { get; private set; } = -1;

        internal void AssignProviderPosition(int providerSegmentIndex, int providerEntryIndex)
        {
            // Stops an entry from ever being placed in two segments.
            if (ProviderSegmentIndex >= 0 || ProviderEntryIndex >= 0)
            {
                throw new InvalidOperationException(
                    "Capability '" + CapabilityId + "' was assigned to more than one provider segment.");
            }

            ProviderSegmentIndex = providerSegmentIndex;
            ProviderEntryIndex = providerEntryIndex;
        }
    }

    /// <summary>
    /// Pairs an entry with its policy-applied index copy, as evaluated for one provider snapshot.
    /// </summary>
    private sealed record EvaluatedEntry(
        CatalogEntry Entry,
        CapabilityInfo IndexCapability);

    /// <summary>
    /// A provider with its ordered entries, the lock for building snapshots, and the last published
    /// snapshot.
    /// </summary>
    private sealed class ProviderSegment
    {
        internal ProviderSegment(ICapabilityProvider provider, CatalogEntry[] entries)
        {
            Provider = provider;
            Entries = entries;
        }

        internal ICapabilityProvider Provider { get; }

        internal CatalogEntry[] Entries { get; }

        internal object SnapshotBuildGate { get; } = new();

        /// <summary>
        /// A field rather than a property, so it can be passed by reference to Volatile.Read and
        /// Volatile.Write. It stays null until the first versioned build.
        /// </summary>
        internal ProviderDiscoverySnapshot? CachedSnapshot;
    }

    /// <summary>
    /// Items are in the same order as the segment's entries, so ProviderEntryIndex indexes directly
    /// into them.
    /// </summary>
    private sealed record ProviderDiscoverySnapshot(
        ProviderDiscoveryVersion Version,
        EvaluatedEntry[] Items,
        int AvailableCount);

    /// <summary>
    /// Value equality over both strings decides whether a cached snapshot can be reused.
    /// </summary>
    private sealed record ProviderDiscoveryVersion(
        string RuntimeContextVersion,
        string ProviderVersion);

    /// <summary>
    /// Combines one snapshot per provider, all tied to one version, along with the catalog-wide
    /// available count.
    /// </summary>
    private sealed class DiscoverySnapshot
    {
        internal DiscoverySnapshot(
            DiscoveryVersion version,
            ProviderDiscoverySnapshot[] providerSnapshots,
            int availableCount)
        {
            Version = version;
            ProviderSnapshots = providerSnapshots;
            AvailableCount = availableCount;
        }

        internal DiscoveryVersion Version { get; }

        internal ProviderDiscoverySnapshot[] ProviderSnapshots { get; }

        internal int AvailableCount { get; }

        /// <summary>
        /// Relies on the positions assigned in BuildProviderSegments. An entry with unassigned
        /// positions would index at −1.
        /// </summary>
        internal EvaluatedEntry GetItem(CatalogEntry entry)
        {
            return ProviderSnapshots[entry.ProviderSegmentIndex].Items[entry.ProviderEntryIndex];
        }
    }

    /// <summary>
    /// Compared by value in both retry loops. The second string is the provider version
    /// fingerprint.
    /// </summary>
    private sealed record DiscoveryVersion(
        string RuntimeContextVersion,
        string ProviderVersions);

    /// <summary>
    /// The version together with the raw per-provider versions. A null slot marks an unversioned
    /// provider.
    /// </summary>
    private sealed record DiscoveryContext(
        DiscoveryVersion Version,
        string?[] ProviderVersions);

    /// <summary>
    /// Only trims, so case is kept and null becomes an empty string.
    /// </summary>
    private static string NormalizeCapabilityId(string? capabilityId)
    {
        return capabilityId?.Trim() ?? string.Empty;
    }
}
