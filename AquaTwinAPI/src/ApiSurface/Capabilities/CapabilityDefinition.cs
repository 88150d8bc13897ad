using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AquaTwinAPI.ApiSurface.Capabilities.Configuration;
using AquaTwinAPI.Domain.DataAccess;

namespace AquaTwinAPI.ApiSurface.Capabilities;

/// <summary>
/// ExecuteAsync may be null. ExecuteAttestedAsync defaults to null, so attested execution is
/// unsupported unless it is supplied. Unlike the other delegates, it requires arguments.
/// </summary>
public sealed record CapabilityDefinition(
    CapabilityInfo Info,
    Func<JsonElement?, ApiRequestContext, CapabilityAccessEvaluation> EvaluateAccess,
    Func<JsonElement?, ApiRequestContext, CancellationToken, Task<string?>>? ExecuteAsync,
    Func<JsonElement, DataAccessAttestation, CancellationToken, Task<ApiResponse>>? ExecuteAttestedAsync = null)
{
    /// <summary>
    /// True when this capability has the atomic attested execution path. A caller
    /// MUST refuse a stronger operation when this is false (never silently fall
    /// back to the unattested path) - that is the whole point of attestation.
    /// </summary>
    public bool SupportsAttestedExecution => ExecuteAttestedAsync is not null;
}
