/*
 * Defines a model run action runner that previews, runs, reports status and cancels. The file also
 * holds fixed contract strings and the names of the model domains and workflows.
 */
using System.Collections.Concurrent;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;

namespace AquaTwinAPI.Domain.Model;

public interface IModelRunActionRunner
{
    ActionResult Preview(ModelRunActionRequest request);

    /// <summary>
    /// Unlike a plain preview-then-run runner, Run also takes an ActionJobContext. Status and
    /// cancellation each have their own request method.
    /// </summary>
    ActionResult Run(
        ModelRunActionRequest request,
        ModelRunActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart,
        ActionJobContext jobContext);

    ActionResult GetStatus(ActionStatusRequest request);

    ActionResult Cancel(ActionCancelRequest request);
}

public static class ModelRunActionContract
{
    /// <summary>
    /// The schema version is kept as a fixed string, and the host mode and host requirement name
    /// ArcGIS and ArcGIS Pro.
    /// </summary>
    public const string SchemaVersion = "2026-10-13";
    public const string HostMode = "arcgis";
    public const string HostRequirement = "ArcGIS Pro";
    public const string Risk = "mutatingAction";
    /// <summary>
    /// This reason code and message state that cancellation is not supported once the native run
    /// has launched, and point to the existing Stop control.
    /// </summary>
    public const string UnsupportedCancellationReasonCode = "mcpCancellationUnsupportedAfterLaunch";
    public const string UnsupportedCancellationReason =
        "MCP cancellation is unsupported after native launch; use the existing AquaTwin Stop control.";
}

public static class ModelRunDomains
{
    public const string Water = "water";
    public const string Sewer = "sewer";
    public const string Storm = "storm";
}

/// <summary>
/// There are two workflow names against three domain names; the string "water" appears in both
/// lists.
/// </summary>
public static class ModelRunWorkflows
{
    public const string Water = "water";
    public const string Swmm = "swmm";
}
