/*
 * Holds per-call identity for the port methods. The correlation and caller ids are trimmed and
 * checked by RequireIdentifier, the optional deadline is converted to UTC, and the internal host
 * scope is settable only from two friend assemblies.
 */
using System;
using System.Runtime.CompilerServices;

[assembly: InternalsVisibleTo("AquaTwinAPI")]
[assembly: InternalsVisibleTo("CyneTra.ArcGISProUI")]

namespace CyveVel.Agent.Contracts;

public sealed class ApplicationCallContext
{
    public ApplicationCallContext(
        string correlationId,
        string callerId,
        DateTimeOffset? deadlineUtc = null)
    {
        CorrelationId = ContractValidation.RequireIdentifier(correlationId, nameof(correlationId));
        CallerId = ContractValidation.RequireIdentifier(callerId, nameof(callerId));
        // The instant is kept and only the offset changes, so 10:00+02:00 is stored as
        // 08:00+00:00.
        DeadlineUtc = deadlineUtc?.ToUniversalTime();
    }

    internal object? HostExecutionScope { get; init; }

    public string CorrelationId { get; }

    public string CallerId { get; }

    public DateTimeOffset? DeadlineUtc { get; }
}
