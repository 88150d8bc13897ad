namespace CyneTra.Application.Scripts;

/// <summary>Outcome of a script or program operation; only Success counts as succeeded.</summary>
public enum ScriptStatus
{
    Success,
    Valid,
    Partial,
    PartialFailure,
    Invalid,
    InvalidArgument,
    NameCollision,
    AlreadyExists,
    Conflict,
    NotFound,
    MissingScript,
    MissingSource,
    IoFailure,
    ProjectRequired,
    ProjectUnavailable,
    ExecutionUnavailable
}
