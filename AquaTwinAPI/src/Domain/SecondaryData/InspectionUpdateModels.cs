/*
 * Models for previewing and executing a batch update of inspection field values onto assets, and
 * for reporting past batches. A preview exposes summary counts and a sample of rows to clients,
 * while its full rows, context key, base digest and prepared state are excluded from
 * System.Text.Json output. Once SetExecutionAuthorization is called, the preview also carries an
 * envelope, a confirmation token and an expiry. The execution exception keeps a state object next
 * to the inner error.
 */
using AquaTwinAPI.ApiSurface.Authorization;

using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
namespace AquaTwinAPI.Domain.SecondaryData;

public sealed record InspectionUpdateSummary(int InspectionsInScope, int SourceInspections, int ExcludedInspections, int FieldValues, int AssetsToUpdate, int ReadyFieldValues, int UnchangedFieldValues, int InvalidFieldValues, int IgnoredFieldValues, int LinkOrSelectionRows);
public sealed class InspectionUpdatePreview : IExecutionAuthorizationTarget
{
    public string PreviewId { get; internal set; } = "";
    public string ConfirmationToken { get; internal set; } = "";
    public DateTimeOffset ExpiresAt { get; internal set; }
    public ExecutionPreviewEnvelope? ExecutionPreview { get; private set; }
    public InspectionUpdateSummary Summary { get; init; } = default!;
    public IReadOnlyList<InspectionUpdateRow> Sample { get; init; } = Array.Empty<InspectionUpdateRow>();
    [JsonIgnore] public string ContextKey { get; init; } = "";
    [JsonIgnore] public string BaseDigest { get; init; } = "";
    [JsonIgnore] public IReadOnlyList<InspectionUpdateRow> Rows { get; init; } = Array.Empty<InspectionUpdateRow>();
    /// <summary>
    /// Returns the Target JsonElement as object, which boxes the struct, so the authorization check
    /// sees the same payload that is serialized to clients.
    /// </summary>
    public object GetAuthorizationTarget() => Target;
    /// <summary>
    /// Sets the envelope, token and expiry in one call; PreviewId is left as it was, and these
    /// setters are not public, so outside code cannot change them.
    /// </summary>
    public void SetExecutionAuthorization(ExecutionPreviewEnvelope preview, string confirmationToken, DateTimeOffset expiresAt)
    {
        ExecutionPreview = preview;
        ConfirmationToken = confirmationToken;
        ExpiresAt = expiresAt;
    }
    public JsonElement Target { get; init; }
    [JsonIgnore] public object PreparedState { get; init; } = default!;
}
public sealed record InspectionUpdateHistoryEntry(Guid BatchId, DateTimeOffset Date, string User, string InspectionDataset, string InspectionKind, string AssetLayer, string Origin, string Outcome, int Assets, int FieldValues, bool CanRevert);
public sealed class InspectionUpdateExecutionException : Exception
{
    public object State { get; }
    public InspectionUpdateExecutionException(string message, object state, Exception inner) : base(message, inner) => State = state;
}
