/*
 * Defines immutable command objects that callers pass to the capability, read, action and
 * interaction ports. Each constructor validates its inputs at once through ContractValidation.
 * Identifier arguments come out trimmed and at most 256 characters, and every JSON payload
 * argument is checked for null. Failures surface from the constructor as ArgumentException or
 * ArgumentOutOfRangeException. The discovery command does the most work: it checks paging bounds,
 * copies the id list, maps lane and detail level onto canonical constants, and trims the free-text
 * filters.
 */
using System;
using System.Collections.Generic;

namespace CyveVel.Agent.Contracts;

/// <summary>
/// Paged capability search request; lane, domain, toolset and query given as null or whitespace are
/// stored as null.
/// </summary>
public sealed class CapabilityDiscoveryCommand
{
    /// <summary>
    /// The limit range is inclusive, so 1 and 100 pass while 0 and 101 throw.
    /// </summary>
    public const int MaximumLimit = 100;
    /// <summary>
    /// Counted after every id has been trimmed and validated, so 101 individually valid ids still
    /// throw.
    /// </summary>
    public const int MaximumCapabilityIdCount = 100;
    /// <summary>
    /// Also serves as the length cap for lane, domain, toolset and detail-level text, not only for
    /// the query.
    /// </summary>
    public const int MaximumQueryLength = 256;
    public const string LaneRead = "read";
    public const string LaneHostInteraction = "hostInteraction";
    public const string LaneAction = "action";
    public const string LaneAssist = "assist";
    public const string LaneExecute = "execute";
    public const string DetailLevelIndex = "index";
    public const string DetailLevelFull = "full";
    /// <summary>
    /// Lane input is matched case-insensitively against these five entries and replaced by the
    /// matching entry, so "READ" is stored as "read".
    /// </summary>
    static readonly string[] ValidLanes =
    [
        LaneRead, LaneHostInteraction, LaneAction, LaneAssist, LaneExecute
    ];

    /// <summary>
    /// Shorter overload that forwards null for domain and toolset.
    /// </summary>
    public CapabilityDiscoveryCommand(
        bool includeUnavailable, IEnumerable<string> capabilityIds,
        string? lane, string? query, string? detailLevel, int offset, int limit) :
        this(includeUnavailable, capabilityIds, lane, null, null, query,
            detailLevel, offset, limit)
    {
    }

    public CapabilityDiscoveryCommand(
        bool includeUnavailable, IEnumerable<string> capabilityIds,
        string? lane, string? domain, string? toolset, string? query,
        string? detailLevel,
        int offset, int limit)
    {
        // Zero is the first valid offset, and no upper bound is applied here.
        if (offset < 0)
        {
            throw new ArgumentOutOfRangeException(
                nameof(offset), offset, "Offset must not be negative.");
        }

        if (limit is < 1 or > MaximumLimit)
        {
            throw new ArgumentOutOfRangeException(
                nameof(limit), limit, $"Limit must be between 1 and {MaximumLimit}.");
        }

        IncludeUnavailable = includeUnavailable;
        // ToArray snapshots the caller's sequence, so later changes to that sequence do not reach
        // the command. A null or blank element throws with a name such as "capabilityIds[2]".
        CapabilityIds = ContractValidation.CopyIdentifiers(
            capabilityIds, nameof(capabilityIds), MaximumCapabilityIdCount);
        Lane = NormalizeLane(lane);
        Domain = NormalizeFilter(domain, nameof(domain));
        Toolset = NormalizeFilter(toolset, nameof(toolset));
        Query = ContractValidation.NormalizeOptionalText(
            query, nameof(query), MaximumQueryLength);
        // Must run after CapabilityIds is assigned, because the default detail level depends on
        // whether any exact ids were supplied.
        DetailLevel = NormalizeDetailLevel(
            detailLevel, CapabilityIds.Count > 0);
        Offset = offset;
        Limit = limit;
    }

    public bool IncludeUnavailable { get; }

    public IReadOnlyList<string> CapabilityIds { get; }

    public string? Lane { get; }

    public string? Domain { get; }

    public string? Toolset { get; }

    public string? Query { get; }

    public string DetailLevel { get; }

    public int Offset { get; }

    public int Limit { get; }

    /// <summary>
    /// Returns null for missing or blank input. A value such as "write" throws, and the message
    /// lists all five valid lanes.
    /// </summary>
    static string? NormalizeLane(string? lane)
    {
        var normalized = ContractValidation.NormalizeOptionalText(
            lane, nameof(lane), MaximumQueryLength);
        if (normalized is null)
        {
            return null;
        }

        // The array holds strings, so FirstOrDefault yields null when nothing matches, and the
        // throw below fires.
        var canonical = System.Linq.Enumerable.FirstOrDefault(ValidLanes,
            value => string.Equals(value, normalized,
                StringComparison.OrdinalIgnoreCase));
        return canonical ?? throw new ArgumentException(
            "Lane must be one of: " + string.Join(", ", ValidLanes) + ".",
            nameof(lane));
    }

    /// <summary>
    /// With no detail level, a request that names exact ids defaults to full and an open search
    /// defaults to index. For example, one id with a null detail level gives "full". An explicit
    /// "FULL" or "Index" is stored in lowercase.
    /// </summary>
    static string NormalizeDetailLevel(string? detailLevel, bool hasExactIds)
    {
        var normalized = ContractValidation.NormalizeOptionalText(
            detailLevel, nameof(detailLevel), MaximumQueryLength);
        if (normalized is null)
        {
            return hasExactIds ? DetailLevelFull : DetailLevelIndex;
        }

        if (string.Equals(normalized, DetailLevelIndex, StringComparison.OrdinalIgnoreCase))
        {
            return DetailLevelIndex;
        }

        if (string.Equals(normalized, DetailLevelFull, StringComparison.OrdinalIgnoreCase))
        {
            return DetailLevelFull;
        }

        throw new ArgumentException("Detail level must be index or full.", nameof(detailLevel));
    }

    /// <summary>
    /// Domain and toolset are only trimmed and length-checked; unlike lane, they are not restricted
    /// to a fixed set.
    /// </summary>
    static string? NormalizeFilter(string? value, string parameterName) =>
        ContractValidation.NormalizeOptionalText(
            value, parameterName, MaximumQueryLength);
}

/// <summary>
/// Names the capability to read and carries its JSON arguments.
/// </summary>
public sealed class ReadCapabilityCommand
{
    public ReadCapabilityCommand(string capabilityId, ApplicationJsonPayload arguments)
    {
        CapabilityId = ContractValidation.RequireIdentifier(capabilityId, nameof(capabilityId));
        Arguments = arguments ?? throw new ArgumentNullException(nameof(arguments));
    }

    public string CapabilityId { get; }

    public ApplicationJsonPayload Arguments { get; }
}

public sealed class ActionPreviewCommand
{
    public ActionPreviewCommand(string capabilityId, ApplicationJsonPayload arguments)
    {
        CapabilityId = ContractValidation.RequireIdentifier(capabilityId, nameof(capabilityId));
        Arguments = arguments ?? throw new ArgumentNullException(nameof(arguments));
    }

    public string CapabilityId { get; }

    public ApplicationJsonPayload Arguments { get; }
}

public sealed class ActionRunCommand
{
    /// <summary>
    /// The capability id is trimmed and validated, and the arguments must be non-null.
    /// </summary>
    public ActionRunCommand(
        string capabilityId,
        string confirmationToken,
        ApplicationJsonPayload arguments)
    {
        CapabilityId = ContractValidation.RequireIdentifier(capabilityId, nameof(capabilityId));
        ConfirmationToken = confirmationToken;
        Arguments = arguments ?? throw new ArgumentNullException(nameof(arguments));
    }

    public string CapabilityId { get; }

    public string ConfirmationToken { get; }

    public ApplicationJsonPayload Arguments { get; }
}

public sealed class ActionStatusCommand
{
    /// <summary>
    /// Both ids pass RequireIdentifier, so an empty id, a whitespace-only id, or one longer than
    /// 256 characters after trimming throws.
    /// </summary>
    public ActionStatusCommand(string capabilityId, string actionId)
    {
        CapabilityId = ContractValidation.RequireIdentifier(capabilityId, nameof(capabilityId));
        ActionId = ContractValidation.RequireIdentifier(actionId, nameof(actionId));
    }

    public string CapabilityId { get; }

    public string ActionId { get; }
}

public sealed class ActionCancelCommand
{
    /// <summary>
    /// Validated the same way as ActionStatusCommand: both ids are trimmed and required.
    /// </summary>
    public ActionCancelCommand(string capabilityId, string actionId)
    {
        CapabilityId = ContractValidation.RequireIdentifier(capabilityId, nameof(capabilityId));
        ActionId = ContractValidation.RequireIdentifier(actionId, nameof(actionId));
    }

    public string CapabilityId { get; }

    public string ActionId { get; }
}

public sealed class OpenInteractionCommand
{
    /// <summary>
    /// HostKind is validated only as an identifier, so any non-blank value of up to 256 characters
    /// is accepted.
    /// </summary>
    public OpenInteractionCommand(
        string capabilityId, string hostKind, ApplicationJsonPayload arguments)
    {
        CapabilityId = ContractValidation.RequireIdentifier(capabilityId, nameof(capabilityId));
        HostKind = ContractValidation.RequireIdentifier(hostKind, nameof(hostKind));
        Arguments = arguments ?? throw new ArgumentNullException(nameof(arguments));
    }

    public string CapabilityId { get; }

    public string HostKind { get; }

    public ApplicationJsonPayload Arguments { get; }
}

public sealed class InteractionStateCommand
{
    /// <summary>
    /// The expression-bodied constructor still trims and validates the id.
    /// </summary>
    public InteractionStateCommand(string interactionId) => InteractionId =
        ContractValidation.RequireIdentifier(interactionId, nameof(interactionId));

    public string InteractionId { get; }
}

public sealed class SetInteractionElementCommand
{
    /// <summary>
    /// Carries the new element value as JSON, where InvokeInteractionElementCommand carries
    /// invocation arguments.
    /// </summary>
    public SetInteractionElementCommand(
        string interactionId, string elementId, ApplicationJsonPayload value)
    {
        InteractionId = ContractValidation.RequireIdentifier(interactionId, nameof(interactionId));
        ElementId = ContractValidation.RequireIdentifier(elementId, nameof(elementId));
        Value = value ?? throw new ArgumentNullException(nameof(value));
    }

    public string InteractionId { get; }

    public string ElementId { get; }

    public ApplicationJsonPayload Value { get; }
}

public sealed class InvokeInteractionElementCommand
{
    public InvokeInteractionElementCommand(
        string interactionId, string elementId, ApplicationJsonPayload arguments)
    {
        InteractionId = ContractValidation.RequireIdentifier(interactionId, nameof(interactionId));
        ElementId = ContractValidation.RequireIdentifier(elementId, nameof(elementId));
        Arguments = arguments ?? throw new ArgumentNullException(nameof(arguments));
    }

    public string InteractionId { get; }

    public string ElementId { get; }

    public ApplicationJsonPayload Arguments { get; }
}
