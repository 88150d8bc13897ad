namespace AquaTwinAPI.ApiSurface.Actions;

/// <summary>
/// Stable action-specific outcomes for ActionResult contracts.
/// </summary>
public static class ActionOutcome
{
    /// <summary>
    /// Compared ordinally by the job registry. Only this outcome lets a launch become a job.
    /// </summary>
    public const string Success = "success";
    public const string NotReady = "notReady";
    public const string NotSupported = "notSupported";
    public const string InvalidRequest = "invalidRequest";
}
