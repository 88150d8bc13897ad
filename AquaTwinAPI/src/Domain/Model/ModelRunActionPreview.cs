/*
 * Holds the data carried through a model run. This covers the preview returned before execution,
 * the approval target that preview is authorized against, and the status and launch-fault payloads
 * reported while a run is observed. The preview derives its display fields from its hidden
 * AuthorizationTarget. It receives its confirmation token, expiry and execution preview through
 * the IExecutionAuthorizationTarget interface. Cancellation is declared unsupported in both the
 * preview and the status payload.
 */
using AquaTwinAPI.ApiSurface.Authorization;

namespace AquaTwinAPI.Domain.Model;

public sealed class ModelRunActionPreview : IExecutionAuthorizationTarget
{
    public string CapabilityId => ModelRunActionHandler.CapabilityId;

    public string ProjectDisplayName => AuthorizationTarget.ProjectDisplayName;

    public string Scenario => AuthorizationTarget.Scenario;

    public string Domain => AuthorizationTarget.Domain;

    /// <summary>
    /// Only the exact, case-sensitive value water maps to Water Run. Every other value, including
    /// empty, becomes SWMM Run.
    /// </summary>
    public string Workflow => string.Equals(AuthorizationTarget.Workflow, "water", StringComparison.Ordinal)
        ? "Water Run"
        : "SWMM Run";

    public string HostRequirement => "ArcGIS Pro";

    public bool UsesCurrentSettings => true;

    public string CurrentSettingsStatement => "The active model and scenario will run with the current native settings.";

    public IReadOnlyList<string> ExpectedEffects { get; init; } =
    [
        "The existing workflow may regenerate model input.",
        "The existing engine executes and may persist model output and scenario state.",
        "Existing progress UI, messages, and successful-run refresh behavior remain active.",
        "The ArcGIS project is marked dirty after the native Run invocation returns normally."
    ];

    public bool RollbackAvailable => false;

    public string RollbackStatement => "No rollback support is claimed.";

    public string Risk => "mutatingAction";

    public bool RequiresApproval => true;

    /// <summary>
    /// Empty until SetExecutionAuthorization supplies the token. The public setter also allows
    /// direct assignment.
    /// </summary>
    public string ConfirmationToken { get; set; } = string.Empty;

    public DateTimeOffset ExpiresAt { get; set; }

    /// <summary>
    /// The JSON text of the whole approval target, so any change to the project hash, names,
    /// revisions or ribbon flag gives a different fingerprint.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public string ConfirmationFingerprint => System.Text.Json.JsonSerializer.Serialize(AuthorizationTarget);

    public ExecutionPreviewEnvelope? ExecutionPreview { get; private set; }
    public bool CancelSupported => false;
    public string CancellationReasonCode => "mcpCancellationUnsupportedAfterLaunch";
    public string CancellationReason => "MCP cancellation is unsupported after native launch; use the existing AquaTwin Stop control.";

    /// <summary>
    /// Explicit implementation, so the target and the authorization setter are reached only through
    /// an IExecutionAuthorizationTarget reference.
    /// </summary>
    object IExecutionAuthorizationTarget.GetAuthorizationTarget() => AuthorizationTarget;

    void IExecutionAuthorizationTarget.SetExecutionAuthorization(
        ExecutionPreviewEnvelope executionPreview,
        string confirmationToken,
        DateTimeOffset expiresAt)
    {
        ExecutionPreview = executionPreview;
        ConfirmationToken = confirmationToken;
        ExpiresAt = expiresAt;
    }

    /// <summary>
    /// Hidden from JSON, so the identity hash and revision counters are left out of the serialized
    /// preview. The public properties above expose only display values taken from it.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public ModelRunApprovalTarget AuthorizationTarget { get; init; } = new();
}

/// <summary>
/// A snapshot of project identity, names, per-service revision counters and ribbon eligibility. It
/// is serialized whole to form the preview's confirmation fingerprint.
/// </summary>
public sealed class ModelRunApprovalTarget
{
    public string ProjectIdentityHash { get; init; } = string.Empty;

    public string ProjectDisplayName { get; init; } = string.Empty;

    public string Scenario { get; init; } = string.Empty;

    public string Domain { get; init; } = string.Empty;

    public string Workflow { get; init; } = string.Empty;

    public long ProjectServiceRevision { get; init; }

    public long AssetServiceRevision { get; init; }

    public long AssetRegInfoRevision { get; init; }

    public long ModelServiceRevision { get; init; }

    public bool RibbonEligible { get; init; }
}

public sealed class ModelRunActionStatusPayload
{
    public string ProjectDisplayName { get; init; } = string.Empty;

    public string Domain { get; init; } = string.Empty;

    public string Scenario { get; init; } = string.Empty;

    public string Workflow { get; init; } = string.Empty;

    public DateTimeOffset? StartedAtUtc { get; init; }

    public DateTimeOffset? TerminalAtUtc { get; init; }

    public string ProgressMessage { get; init; } = string.Empty;

    public string ProgressStatus { get; init; } = string.Empty;

    public int ProgressPercentage { get; init; }

    /// <summary>
    /// Nullable, so an absent native result is kept distinct from false.
    /// </summary>
    public bool? NativeResult { get; init; }

    public bool NativeCancelled { get; init; }

    public bool CompletedWithWarning { get; init; }

    public bool LaunchFinalizationCompleted { get; init; }

    public ModelRunLaunchFault? LaunchFault { get; init; }

    public string? TerminalSummary { get; init; }

    /// <summary>
    /// Defaults to true when not set.
    /// </summary>
    public bool ObservationAvailable { get; init; } = true;

    public bool CancelSupported => false;

    public string CancellationReasonCode => "mcpCancellationUnsupportedAfterLaunch";

    public string CancellationReason => "MCP cancellation is unsupported after native launch; use the existing AquaTwin Stop control.";
}

public sealed class ModelRunLaunchFault
{
    public string ReasonCode { get; init; } = string.Empty;

    public string Summary { get; init; } = string.Empty;
}
