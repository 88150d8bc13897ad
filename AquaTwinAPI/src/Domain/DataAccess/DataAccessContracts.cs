namespace AquaTwinAPI.Domain.DataAccess;

/// <summary>
/// The caller's context that CapabilityDefinition hands to a capability's access check and
/// execution.
/// </summary>
public sealed record ApiRequestContext(string CallerId, string HostKind);

/// <summary>
/// Proof, handed to an attested execution, that the data access was checked for this caller and
/// these arguments.
/// </summary>
public sealed record DataAccessAttestation(ApiRequestContext Context, string CapabilityId);

/// <summary>
/// The JSON answer of an attested execution.
/// </summary>
public sealed record ApiResponse(string Json);
