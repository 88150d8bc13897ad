/*
 * Holds what a contour map preview resolved, and serves as the target that an execution
 * authorization is bound to. The resolved values are field, scope and counts, scenario, project,
 * output raster, interpolation tool, prepared plan version and digest, and declared side effects.
 * The fingerprint is a JSON serialization of those descriptive values, and the authorization
 * target is that fingerprint parsed back into a JsonElement. The authorization layer then writes
 * the envelope, token and expiry back through the explicit interface. Those members stay out of
 * the fingerprint, so writing them does not change it.
 */
using System.Text.Json;
using System.Text.Json.Serialization;

using AquaTwinAPI.ApiSurface.Authorization;

namespace AquaTwinAPI.Domain.Water;

/// <summary>
/// Preview payload for Contour Map actions.
/// </summary>
public sealed class ContourMapActionPreview : IExecutionAuthorizationTarget
{
    public string Action { get; init; } = "contourMap";

    public string Domain { get; init; } = "water";

    public string UiRoot { get; init; } = "map";

    public string Source { get; init; } = "CyneTra.ModelModule.ContourMap.ContourMapService";

    public bool DirectRunAvailable { get; init; } = true;

    public string Field { get; init; } = string.Empty;

    public string Scope { get; init; } = "all";

    public int ScopeCount { get; init; }

    public int? SelectedCount { get; init; }

    public string ActiveScenario { get; init; } = string.Empty;

    public string ProjectName { get; init; } = string.Empty;

    public string OutputRasterName { get; init; } = "Contour.tif";

    public string IdwTool { get; init; } = string.Empty;

    public bool Is3DAnalystAvailable { get; init; }

    public bool PersistField { get; init; } = true;

    public string PreparedPlanVersion { get; init; } =
        ContourMapPreparedPlan.Version;

    public string PreparedPlanDigest { get; init; } = string.Empty;

    public int PreparedPointCount { get; init; }

    public int SkippedCount { get; init; }

    public string OutputStateDigest { get; init; } = string.Empty;

    /// <summary>
    /// Excluded from JSON output and from the fingerprint; the prepared plan digest and point count
    /// represent these points there instead.
    /// </summary>
    [System.Text.Json.Serialization.JsonIgnore]
    public IReadOnlyList<ContourMapPreparedPoint> PreparedPoints { get; init; } =
        Array.Empty<ContourMapPreparedPoint>();

    /// <summary>
    /// Set by SetExecutionAuthorization and, like the token, left out of the fingerprint.
    /// </summary>
    public DateTimeOffset ExpiresAt { get; set; }

    public string ConfirmationToken { get; set; } = string.Empty;

    public ExecutionPreviewEnvelope? ExecutionPreview { get; private set; }

    public string Risk { get; init; } = "mutatingAction";

    public bool RequiresHostApproval { get; init; } = true;

    public string[] SideEffects { get; init; } =
    [
        "writes DataPoints feature class rows",
        "creates or replaces Contour.tif in asset data",
        "adds Contour.tif raster layer to the active map",
        "optionally updates AssetRegInfo.ContourMapField"
    ];

    [System.Text.Json.Serialization.JsonIgnore]
    public string ConfirmationFingerprint => GetConfirmationFingerprint();

    /// <summary>
    /// Anonymous-type members serialize in declaration order, so equal values always produce the
    /// same string. Changing any listed value, such as Scope or PreparedPlanDigest, changes the
    /// fingerprint.
    /// </summary>
    public string GetConfirmationFingerprint()
    {
        return JsonSerializer.Serialize(new
        {
            Action,
            this.Domain,
            UiRoot,
            Source,
            DirectRunAvailable,
            Field,
            Scope,
            ScopeCount,
            SelectedCount,
            ActiveScenario,
            ProjectName,
            OutputRasterName,
            IdwTool,
            Is3DAnalystAvailable,
            PersistField,
            PreparedPlanVersion,
            PreparedPlanDigest,
            PreparedPointCount,
            SkippedCount,
            OutputStateDigest,
            Risk,
            RequiresHostApproval,
            SideEffects
        });
    }

    /// <summary>
    /// Parses the fingerprint string back into a JsonElement, so the authorization layer receives
    /// structured JSON with the same content.
    /// </summary>
    object IExecutionAuthorizationTarget.GetAuthorizationTarget() =>
        JsonSerializer.Deserialize<JsonElement>(GetConfirmationFingerprint());

    void IExecutionAuthorizationTarget.SetExecutionAuthorization(
        ExecutionPreviewEnvelope executionPreview,
        string confirmationToken,
        DateTimeOffset expiresAt)
    {
        ExecutionPreview = executionPreview;
        ConfirmationToken = confirmationToken;
        ExpiresAt = expiresAt;
    }
}
