/*
 * Declares a twin builder INP import runner that previews a request. It runs that request with a
 * prepared preview, an execution-start authorization and a job context, and has separate status
 * and cancel calls. The file also holds the import's option strings.
 */
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;

namespace AquaTwinAPI.Domain.Model;

public interface ITwinBuilderInpImportActionRunner
{
    ActionResult Preview(TwinBuilderInpImportActionRequest request);

    ActionResult Run(
        TwinBuilderInpImportActionRequest request,
        TwinBuilderInpImportPreview preparedPreview,
        ExecutionStartAuthorization executionStart,
        ActionJobContext jobContext);

    ActionResult GetStatus(ActionStatusRequest request);

    ActionResult Cancel(ActionCancelRequest request);
}

public static class TwinBuilderInpSpatialReferenceModes
{
    /// <summary>
    /// These modes state where the spatial reference comes from: the active map, a WKID, ArcGIS
    /// JSON, or none.
    /// </summary>
    public const string ActiveMap = "activeMap";
    public const string Wkid = "wkid";
    public const string ArcGisJson = "arcgisJson";
    public const string Undefined = "undefined";
}

public static class TwinBuilderInpExistingTwinPolicies
{
    /// <summary>
    /// Unset is a string value of its own, separate from overwrite and append.
    /// </summary>
    public const string Unset = "unset";
    public const string Overwrite = "overwrite";
    public const string Append = "append";
}
