/*
 * Defines the single result shape that every action returns, along with its provenance. The
 * factories produce four outcomes: success, notSupported, invalidRequest and notReady. The success
 * and job factories record the handler in the provenance, while the error factories record only
 * the capability ID. The job factories validate the status and add ActionId and Status, and
 * JobLaunched also flags the result as registering a job. A mutation-completion task and a
 * workflow launch are attached after construction by methods that change the same instance and
 * return it.
 */
namespace AquaTwinAPI.ApiSurface.Actions;

using System.Text.Json.Serialization;
using AquaTwinAPI.ApiSurface.Arguments;

public sealed class ActionResult
{
    /// <summary>
    /// An object initializer that does not set Outcome produces a success result.
    /// </summary>
    public string Outcome { get; init; } = "success";

    public ActionProvenance Provenance { get; init; } = new();

    public string? Message { get; init; }

    public object? Payload { get; init; }

    /// <summary>
    /// Validation, ActionId and Status are left out of the JSON when they are null, so plain
    /// results carry none of these keys.
    /// </summary>
    [JsonPropertyName("validation")]
    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public ArgumentValidationError? Validation { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? ActionId { get; init; }

    [JsonIgnore(Condition = JsonIgnoreCondition.WhenWritingNull)]
    public string? Status { get; init; }

    /// <summary>
    /// These members are internal plumbing and are never serialized.
    /// </summary>
    [JsonIgnore]
    internal bool RegistersActionJob { get; init; }

    [JsonIgnore]
    internal Task? MutationCompletion { get; private set; }

    [JsonIgnore]
    internal IAcceptedWorkflowLaunch? WorkflowLaunch { get; private set; }

    /// <summary>
    /// Changes this instance in place and returns it for chaining. A null launch throws, and a
    /// second call replaces the first launch.
    /// </summary>
    internal ActionResult WithWorkflowLaunch(IAcceptedWorkflowLaunch launch)
    {
        WorkflowLaunch = launch ?? throw new ArgumentNullException(nameof(launch));
        return this;
    }

    /// <summary>
    /// Changes this instance in place and returns it. A null task throws, and a second call
    /// replaces the earlier task.
    /// </summary>
    public ActionResult WithMutationCompletion(Task completion)
    {
        MutationCompletion = completion ?? throw new ArgumentNullException(nameof(completion));
        return this;
    }

    public static ActionResult Success(string capabilityId, string handler, object? payload, string? message = null)
    {
        return new ActionResult
        {
            Outcome = "success",
            Message = message,
            Payload = payload,
            Provenance = new ActionProvenance
            {
                CapabilityId = capabilityId,
                Handler = handler
            }
        };
    }

    /// <summary>
    /// For capability "x", the message reads "Action capability 'x' is not supported."
    /// </summary>
    public static ActionResult NotSupported(string capabilityId)
    {
        return new ActionResult
        {
            Outcome = "notSupported",
            Message = $"Action capability '{capabilityId}' is not supported.",
            Provenance = ActionProvenance.ForCapability(capabilityId)
        };
    }

    /// <summary>
    /// Both overloads leave Handler empty because ForCapability sets only the capability ID.
    /// </summary>
    public static ActionResult InvalidRequest(string capabilityId, string message)
        => InvalidRequest(capabilityId, message, null);

    public static ActionResult InvalidRequest(string capabilityId, string message, ArgumentValidationError? validation)
    {
        return new ActionResult
        {
            Outcome = "invalidRequest",
            Message = message,
            Validation = validation,
            Provenance = ActionProvenance.ForCapability(capabilityId)
        };
    }

    public static ActionResult NotReady(string capabilityId, string message, object? payload = null)
        => NotReady(capabilityId, message, payload, null);

    public static ActionResult NotReady(string capabilityId, string message, object? payload, ArgumentValidationError? validation)
    {
        return new ActionResult
        {
            Outcome = "notReady",
            Message = message,
            Payload = payload,
            Validation = validation,
            Provenance = ActionProvenance.ForCapability(capabilityId)
        };
    }

    /// <summary>
    /// The status is validated before the result is built, so an unknown status throws. Terminal
    /// statuses are allowed, which lets a job that finishes at once be reported as completed.
    /// ActionId is taken from jobContext.
    /// </summary>
    public static ActionResult JobLaunched(
        string capabilityId,
        string handler,
        ActionJobContext jobContext,
        string status,
        object? payload = null,
        string? message = null)
    {
        ArgumentNullException.ThrowIfNull(jobContext);
        ActionJobStatus.Validate(status, allowTerminal: true);
        return new ActionResult
        {
            Outcome = "success",
            Message = message,
            Payload = payload,
            Provenance = new ActionProvenance
            {
                CapabilityId = capabilityId,
                Handler = handler
            },
            ActionId = jobContext.ActionId,
            Status = status,
            RegistersActionJob = true
        };
    }

    /// <summary>
    /// Forwards to the full overload with no validation error.
    /// </summary>
    public static ActionResult JobStatus(
        string capabilityId,
        string handler,
        string actionId,
        string status,
        object? payload = null,
        string? message = null) =>
        JobStatus(capabilityId, handler, actionId, status, payload, message, validation: null);

    /// <summary>
    /// Unlike JobLaunched, this takes the action ID as a plain string and never sets
    /// RegistersActionJob.
    /// </summary>
    public static ActionResult JobStatus(
        string capabilityId,
        string handler,
        string actionId,
        string status,
        object? payload,
        string? message,
        ArgumentValidationError? validation)
    {
        ActionJobStatus.Validate(status, allowTerminal: true);
        return new ActionResult
        {
            Outcome = "success",
            Message = message,
            Payload = payload,
            Validation = validation,
            Provenance = new ActionProvenance
            {
                CapabilityId = capabilityId,
                Handler = handler
            },
            ActionId = actionId,
            Status = status
        };
    }
}

/// <summary>
/// ForCapability leaves Handler as an empty string.
/// </summary>
public sealed class ActionProvenance
{
    public static ActionProvenance ForCapability(string capabilityId) => new()
    {
        CapabilityId = capabilityId
    };

    public string CapabilityId { get; init; } = string.Empty;

    public string Handler { get; init; } = string.Empty;
}
