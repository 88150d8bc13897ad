/*
 * Holds the data that moves between preview, authorization and run for Scenario actions.
 * ScenarioActionPreview acts as the authorization target. One private projection feeds both its
 * ConfirmationFingerprint and GetAuthorizationTarget, and SetExecutionAuthorization stores the
 * token, the expiry and the envelope back on it. The prepared plan is kept out of JSON, yet its
 * context version and two digests enter the fingerprint. The remaining types are result shapes,
 * and Hash produces an uppercase hex SHA-256 of text.
 */
using System.Security.Cryptography;
using System.Text;
using AquaTwinAPI.ApiSurface.Authorization;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace AquaTwinAPI.Domain.Model;

public sealed class ScenarioActionPreview : IExecutionAuthorizationTarget {
    public string Operation { get; init; } = string.Empty;
    public string HostKind { get; init; } = "arcgis";
    public string ProjectIdentity { get; init; } = string.Empty;
    public string ProjectDisplayName { get; init; } = string.Empty;
    public string Domain { get; init; } = string.Empty;
    public string ActiveScenario { get; init; } = string.Empty;
    public string? ParentScenario { get; init; }
    public string? ScenarioName { get; init; }
    public string? TypeId { get; init; }
    public string? CurrentTwinSetName { get; init; }
    public string? NewTwinSetName { get; init; }
    public IReadOnlyList<string> AffectedDescendantNames { get; init; } = [];
    public string[] SideEffects { get; init; } = [];
    public bool OpensDialog { get; init; }
    public bool DirectRunAvailable { get; init; } = true;
    public bool RollbackAvailable { get; init; }
    public string Risk { get; init; } = "mutatingAction";
    /// <summary>
    /// Settable so the authorization step can fill it in after the preview has been built.
    /// </summary>
    public string ConfirmationToken { get; set; } = string.Empty;
    public DateTimeOffset ExpiresAt { get; set; }
    public ExecutionPreviewEnvelope? ExecutionPreview { get; private set; }
    /// <summary>
    /// Kept out of serialized output; only ContextVersion, CatalogDigest and TargetDigest reach the
    /// authorization target.
    /// </summary>
    [JsonIgnore] public ScenarioPreparedPlan? PreparedPlan { get; init; }
    [JsonIgnore]
    public string ConfirmationFingerprint => JsonSerializer.Serialize(GetAuthorizationTargetCore());
    object IExecutionAuthorizationTarget.GetAuthorizationTarget() => GetAuthorizationTargetCore();
    /// <summary>
    /// Explicit interface implementation, so callers need the interface to attach an authorization.
    /// </summary>
    void IExecutionAuthorizationTarget.SetExecutionAuthorization(ExecutionPreviewEnvelope executionPreview, string confirmationToken, DateTimeOffset expiresAt) {
        ExecutionPreview = executionPreview;
        ConfirmationToken = confirmationToken;
        ExpiresAt = expiresAt;
    }
    /// <summary>
    /// Changing any listed field, including a plan digest, changes the target. A missing plan
    /// contributes three empty strings.
    /// </summary>
    private object GetAuthorizationTargetCore() => new {
        Operation,
        HostKind,
        ProjectIdentity,
        ProjectDisplayName,
        Domain,
        ActiveScenario,
        ParentScenario,
        ScenarioName,
        TypeId,
        CurrentTwinSetName,
        NewTwinSetName,
        AffectedDescendantNames,
        SideEffects,
        OpensDialog,
        DirectRunAvailable,
        RollbackAvailable,
        Risk,
        PreparedPlanContextVersion = PreparedPlan?.ContextVersion ?? string.Empty,
        PreparedPlanCatalogDigest = PreparedPlan?.CatalogDigest ?? string.Empty,
        PreparedPlanTargetDigest = PreparedPlan?.TargetDigest ?? string.Empty,
    };
}
public sealed class ScenarioPreparedPlan {
    /// <summary>
    /// Excluded from JSON and absent from the preview's authorization projection.
    /// </summary>
    [JsonIgnore] public string ProjectKey { get; init; } = string.Empty;
    public string ContextVersion { get; init; } = string.Empty;
    public bool IsWater { get; init; }
    public string Domain { get; init; } = string.Empty;
    public string Operation { get; init; } = string.Empty;
    public string CatalogDigest { get; init; } = string.Empty;
    public string TargetDigest { get; init; } = string.Empty;
    public string? ParentScenario { get; init; }
    public string? Name { get; init; }
    public string? Comment { get; init; }
    public string? ScenarioName { get; init; }
    public string? TypeId { get; init; }
    public string? TwinSetName { get; init; }
    /// <summary>
    /// Array.Empty gives a shared empty default instead of null.
    /// </summary>
    public IReadOnlyList<string> AffectedDescendantNames { get; init; } = Array.Empty<string>();
}
public sealed class ScenarioActionResult {
    public string Status { get; init; } = "complete";
    public string Operation { get; init; } = string.Empty;
    public string Domain { get; init; } = string.Empty;
    public bool DirectRunAvailable { get; init; } = true;
    public bool OpensDialog { get; init; }
    public IReadOnlyList<string> AffectedScenarioNames { get; init; } = Array.Empty<string>();
    public bool RollbackAvailable { get; init; }
    public bool PartialArtifactsMayRemain { get; init; }
    public string? PreviousTwinSetName { get; init; }
    public string? NewTwinSetName { get; init; }
    public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();
    public string? RefreshStatus { get; init; }
    public IReadOnlyList<string> ArtifactDetails { get; init; } = Array.Empty<string>();
    /// <summary>
    /// Null input is hashed as the empty string. Convert.ToHexString turns the 32-byte digest into
    /// 64 uppercase hex characters.
    /// </summary>
    public static string Hash(string value) => Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(value ?? string.Empty)));
}
public sealed class ScenarioActivationResult {
    /// <summary>
    /// Starts as failed, so a result built without setting Status does not read as success.
    /// </summary>
    public string Status { get; init; } = "failed";
    public bool Changed { get; init; }
    public string RequestedScenario { get; init; } = string.Empty;
    public string PreviousScenario { get; init; } = string.Empty;
    public string ActiveScenario { get; init; } = string.Empty;
    public IReadOnlyList<string> Warnings { get; init; } = Array.Empty<string>();
    public bool LoadedModelConfirmed { get; init; }
    public bool CompletionPending { get; init; }
    public bool RollbackAvailable { get; init; }
    public bool OpensDialog { get; init; }
}
