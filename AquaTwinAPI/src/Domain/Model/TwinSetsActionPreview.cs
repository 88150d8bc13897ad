/*
 * Describes a pending Twin Sets mutation for display and later confirmation, and derives a
 * confirmation fingerprint from it. The descriptive fields and digests of the attached prepared
 * plan are projected into one anonymous object, which ConfirmationFingerprint serializes to JSON.
 * The token, expiry and envelope stored by SetExecutionAuthorization sit outside that object, so
 * assigning them leaves the fingerprint unchanged. Lists are reduced to a null/empty/present
 * state, a count and a SHA-256 over their JSON, so any change in content or order changes the
 * fingerprint.
 */
using AquaTwinAPI.ApiSurface.Authorization;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Text.Json.Serialization;

namespace AquaTwinAPI.Domain.Model;

public sealed class TwinSetsActionPreview : IExecutionAuthorizationTarget
{
    public string Action { get; init; } = string.Empty;
    public string HostKind { get; init; } = "arcgis";
    public string ProjectIdentity { get; init; } = string.Empty;
    public string ProjectDisplayName { get; init; } = string.Empty;
    public string ActiveScenario { get; init; } = string.Empty;
    public string Domain { get; init; } = string.Empty;
    public string? CreateMode { get; init; }
    public string? TypeId { get; init; }
    public string? Name { get; init; }
    public string? SourceName { get; init; }
    public string? DestinationName { get; init; }
    public string ExistingTargetPolicy { get; init; } = "fail";
    public bool UseCurrentSelection { get; init; }
    public IReadOnlyList<TwinSetsTypePreview> Types { get; init; } = [];
    public string Risk { get; init; } = "mutatingAction";
    public bool RequiresHostApproval { get; init; } = true;
    public bool RollbackAvailable { get; init; }
    public bool PartialCompletionPossible { get; init; }
    public string[] SideEffects { get; init; } = [];
    /// <summary>
    /// Writable after construction and absent from the authorization target, so changing it does
    /// not alter ConfirmationFingerprint.
    /// </summary>
    public string ConfirmationToken { get; set; } = string.Empty;
    public DateTimeOffset ExpiresAt { get; set; }
    /// <summary>
    /// Assigned only by SetExecutionAuthorization and stays null until that call.
    /// </summary>
    public ExecutionPreviewEnvelope? ExecutionPreview { get; private set; }
    /// <summary>
    /// Kept out of serialized output; only the values projected from it in the authorization target
    /// enter the fingerprint.
    /// </summary>
    [JsonIgnore]
    public TwinSetsPreparedPlan? PreparedPlan { get; init; }
    /// <summary>
    /// Recomputed on every read, so it follows the current PreparedPlan; two previews give equal
    /// strings only when every projected value matches.
    /// </summary>
    [JsonIgnore]
    public string ConfirmationFingerprint => JsonSerializer.Serialize(((IExecutionAuthorizationTarget)this).GetAuthorizationTarget());
    /// <summary>
    /// With no plan, ContextVersion and ReferencesDigest become empty strings and the artifact and
    /// selection projections become empty arrays. Merge targets, selection ids and bindings are
    /// recorded by state, count and hash rather than by content.
    /// </summary>
    object IExecutionAuthorizationTarget.GetAuthorizationTarget() => new { Action, HostKind, ProjectIdentity, ProjectDisplayName, ActiveScenario, Domain, CreateMode, TypeId, Name, SourceName, DestinationName, ExistingTargetPolicy, UseCurrentSelection, Types, Risk, RequiresHostApproval, RollbackAvailable, PartialCompletionPossible, SideEffects, ContextVersion = PreparedPlan?.ContextVersion ?? string.Empty, ReferencesDigest = PreparedPlan?.ReferencesDigest ?? string.Empty, PreparedArtifacts = PreparedPlan?.Artifacts.Select(artifact => new { artifact.TypeId, artifact.Role, artifact.FileName, artifact.DirectoryIdentity, artifact.Exists, artifact.Length, artifact.LastWriteTimeUtcTicks, artifact.Sha256, artifact.Contained }).ToArray() ?? [], InputTargetSet = new { State = CollectionState(PreparedPlan?.MergeTargets), Count = PreparedPlan?.MergeTargets?.Count, OrderedIdentity = OrderedIdentity(PreparedPlan?.MergeTargets) }, PreparedSelections = PreparedPlan?.Selections.Select(selection => new { selection.TypeId, selection.AssetType, selection.LayerName, selection.LayerIdentity, selection.IdField, selection.SelectionWasResolvable, SelectionIdsState = CollectionState(selection.Ids), SelectionIdsCount = selection.Ids?.Count, SelectionIdsOrderedIdentity = OrderedIdentity(selection.Ids), ObjectBindingsState = CollectionState(selection.Bindings), ObjectBindingsCount = selection.Bindings?.Count, ObjectBindingsOrderedIdentity = OrderedIdentity(selection.Bindings) }).ToArray() ?? [] };
    /// <summary>
    /// Null gives "null", zero items give "empty" and any items give "present", so the three cases
    /// stay distinct in the target.
    /// </summary>
    private static string CollectionState<T>(IReadOnlyList<T>? values) => values is null ? "null" : values.Count == 0 ? "empty" : "present";
    /// <summary>
    /// Hashes the list's JSON, so order matters: [a,b] and [b,a] give different hex digests. Null
    /// yields an empty string, while an empty list hashes the text [].
    /// </summary>
    private static string OrderedIdentity<T>(IReadOnlyList<T>? values) { if (values is null) return string.Empty; string json = JsonSerializer.Serialize(values); return Convert.ToHexString(SHA256.HashData(Encoding.UTF8.GetBytes(json))); }
    /// <summary>
    /// Explicit interface member, so it is reachable only through IExecutionAuthorizationTarget.
    /// </summary>
    void IExecutionAuthorizationTarget.SetExecutionAuthorization(ExecutionPreviewEnvelope executionPreview, string confirmationToken, DateTimeOffset expiresAt) { ExecutionPreview = executionPreview; ConfirmationToken = confirmationToken; ExpiresAt = expiresAt; }
}
public sealed record TwinSetsTypePreview(string TypeId, bool TargetExists, bool? SourceExists, int? SelectionCount, string SelectionState, string Effect);
