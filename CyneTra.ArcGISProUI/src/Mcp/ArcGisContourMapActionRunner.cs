/*
 * Exposes contour-map creation to the action surface. Availability only checks that a water
 * project with junctions is loaded. Preview captures a frozen plan of junction points, with
 * digests of the points and of the output state. Run captures again from the live model and lets
 * the execution authorization compare that with the approved preview. Only then does it call
 * ContourMapService.CreateAsync. All work is marshalled onto the WPF dispatcher while the caller
 * blocks for the result. Readiness problems surface as InvalidOperationException and become
 * Unavailable or NotReady results, while cancellation propagates.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Threading;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.Domain.Water;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Water;
using CyneTra.ModelModule.ContourMap;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Runs model.contourMap.create through the model module's ContourMapService, the same service the
/// Create Contour Map dialog uses. Preview freezes the junction points of the scope; Run rebuilds
/// them from the live model and is refused when they or the output state changed.
/// </summary>
internal sealed class ArcGisContourMapActionRunner : IContourMapActionRunner
{
    private const string CapabilityId = "model.contourMap.create";

    public static CapabilityAvailability GetAvailability()
    {
        try
        {
            // Availability is decided only by the readiness checks. An InvalidOperationException
            // carries its own reason, and any other exception is reported with a generic prefix.
            EnsureWaterProjectReady();
            return CapabilityAvailability.Available();
        }
        catch (InvalidOperationException exception)
        {
            return CapabilityAvailability.Unavailable(exception.Message);
        }
        catch (Exception exception)
        {
            return CapabilityAvailability.Unavailable("Contour Map readiness could not be evaluated. " + exception.Message);
        }
    }

    public ActionResult Preview(ContourMapActionRequest request)
    {
        try
        {
            // Blocks until the UI-thread capture finishes. The preview becomes the success
            // payload, while an unready project or a scope with no usable points throws
            // InvalidOperationException and is reported as NotReady.
            var preview = RunAsyncOnUiThread(() => CapturePreviewAsync(request), request.CancellationToken);
            return ActionResult.Success(CapabilityId, nameof(ArcGisContourMapActionRunner), preview, "Contour Map target resolved.");
        }
        catch (OperationCanceledException) when (request.CancellationToken.IsCancellationRequested)
        {
            // Cancellation is rethrown when the request's own token asked for it.
            throw;
        }
        catch (InvalidOperationException exception)
        {
            return ActionResult.NotReady(CapabilityId, exception.Message, null);
        }
    }

    public ActionResult Run(
        ContourMapActionRequest request,
        ContourMapActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart)
    {
        try
        {
            return RunAsyncOnUiThread(() => RunCoreAsync(request, preparedPreview, executionStart), request.CancellationToken);
        }
        catch (OperationCanceledException) when (request.CancellationToken.IsCancellationRequested)
        {
            throw;
        }
        catch (InvalidOperationException exception)
        {
            return ActionResult.NotReady(CapabilityId, exception.Message, null);
        }
    }

    private static async Task<ActionResult> RunCoreAsync(
        ContourMapActionRequest request,
        ContourMapActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart)
    {
        try
        {
            // The target is captured again from the live model, so TryStart judges the current
            // points and output state against the approved preview.
            var (current, selectedIds) = await CaptureAsync(request).ConfigureAwait(true);
            // A mismatch returns NotReady with reason staleExecutionContext, and CreateAsync is
            // never reached.
            if (!executionStart.TryStart(((IExecutionAuthorizationTarget)current).GetAuthorizationTarget(), out var failureReason))
            {
                return ActionResult.NotReady(CapabilityId, failureReason, new { reason = "staleExecutionContext" });
            }

            // The service rebuilds its points from the same field, scope and junction IDs, and
            // receives the selection IDs read during this capture. ConfigureAwait(true) keeps the
            // continuation on the dispatcher thread.
            var result = await new ContourMapService().CreateAsync(new ContourMapCreateRequest
            {
                Field = current.Field,
                Scope = ToScope(current.Scope),
                JunctionIds = request.JunctionIds.ToList(),
                PersistField = current.PersistField
            }, selectedIds).ConfigureAwait(true);
            // The payload echoes the request's scope string rather than the parsed enum. It
            // carries the service's failure reason, so a failed run still reports its counts.
            var payload = new ContourMapActionResult
            {
                Field = result.Field,
                Scope = current.Scope,
                ScopeCount = result.ScopeCount,
                PointCount = result.PointCount,
                SkippedCount = result.SkippedCount,
                OutputRasterName = result.OutputRasterName,
                OutputRasterPath = result.OutputRasterPath,
                Is3DAnalystAvailable = result.Is3DAnalystAvailable,
                LayerName = result.LayerName,
                IdwTool = result.IdwTool,
                FailureReason = result.FailureReason
            };
            return result.Success
                ? ActionResult.Success(CapabilityId, nameof(ArcGisContourMapActionRunner), payload, "Contour Map was created.")
                : ActionResult.NotReady(CapabilityId, result.FailureReason, payload);
        }
        catch (OperationCanceledException)
        {
            // Any cancellation propagates. Other exceptions become NotReady, with a generic prefix
            // when they are not an InvalidOperationException.
            throw;
        }
        catch (InvalidOperationException exception)
        {
            return ActionResult.NotReady(CapabilityId, exception.Message, null);
        }
        catch (Exception exception)
        {
            return ActionResult.NotReady(CapabilityId, "Contour Map action failed. " + exception.Message, null);
        }
    }

    private static async Task<ContourMapActionPreview> CapturePreviewAsync(ContourMapActionRequest request)
        => (await CaptureAsync(request).ConfigureAwait(true)).Preview;

    /// <summary>
    /// Builds the preview the way ContourMapService.CreateAsync will build its points: the field
    /// falls back to the project's contour field, then Pressure; the selection scope reads the
    /// selected junction IDs of the junction layer.
    /// </summary>
    private static async Task<(ContourMapActionPreview Preview, IReadOnlyCollection<string> SelectedIds)> CaptureAsync(ContourMapActionRequest request)
    {
        // Readiness is checked before anything else is read, so an unready project throws here.
        var model = EnsureWaterProjectReady();
        var regInfo = AssetService.GetInstance().AssetRegInfo;
        var scope = ToScope(request.Scope);
        IReadOnlyCollection<string> selectedIds = Array.Empty<string>();
        int? selectedCount = null;
        if (scope == ContourMapScope.Selection)
        {
            // A null selection list counts as empty. selectedCount stays null for other scopes, so
            // the preview tells "no selection scope" apart from an empty selection.
            selectedIds = await ModelWrapper.GetSelectionIDListAsync(0).ConfigureAwait(true) ?? new List<string>();
            selectedCount = selectedIds.Count;
        }

        // Cancellation is checked after the awaited selection read and before the point build.
        request.CancellationToken.ThrowIfCancellationRequested();
        var field = ContourMapService.ResolveFieldOrDefault(request.Field, regInfo.ContourMapField);
        var built = ContourMapService.BuildPointValues(model.Junctions, field, scope, selectedIds, request.JunctionIds);
        // Zero usable points aborts the preview or run with InvalidOperationException, which
        // becomes NotReady.
        if (built.Points.Count < 1)
        {
            throw new InvalidOperationException("Could not find any valid contour values in junction layer.");
        }

        // Freezing fixes the one list from which PreparedPlanDigest and PreparedPointCount are
        // computed, so the digest covers exactly the points shipped in PreparedPoints.
        var points = ContourMapPreparedPlan.Freeze(built.Points.Select(point => new ContourMapPreparedPoint(point.AssetId, point.X, point.Y, point.Value)));
        // IdwTool follows this check: Idw_3d when the 3D licence is available, Idw_sa otherwise.
        bool is3D = await GISTools.Is3DLicenseAvailable().ConfigureAwait(true);
        // The path is the asset data folder joined by a backslash to the service's fixed raster
        // name. It feeds only the output-state digest.
        var outputRasterPath = AssetService.GetInstance().GetAssetDataPath(true) + "\\" + ContourMapService.OutputRasterName;
        // ScopeCount comes from a separate count over the scope, not from the built points.
        // ActiveScenario falls back to Base when blank. The output digest hashes the stored
        // contour field from the registration, not the resolved field.
        var preview = new ContourMapActionPreview
        {
            Field = field,
            Scope = request.Scope,
            ScopeCount = ContourMapService.CountScope(model.Junctions, scope, selectedIds, request.JunctionIds),
            SelectedCount = selectedCount,
            ActiveScenario = string.IsNullOrWhiteSpace(regInfo.ActiveScenario) ? "Base" : regInfo.ActiveScenario,
            ProjectName = GetProjectName(),
            OutputRasterName = ContourMapService.OutputRasterName,
            IdwTool = is3D ? "Idw_3d" : "Idw_sa",
            Is3DAnalystAvailable = is3D,
            PersistField = request.PersistField,
            PreparedPlanDigest = ContourMapPreparedPlan.ComputeDigest(points),
            PreparedPointCount = points.Count,
            SkippedCount = built.SkippedCount,
            OutputStateDigest = ComputeOutputStateDigest(outputRasterPath, regInfo.ContourMapField),
            PreparedPoints = points
        };
        // selectedIds is returned beside the preview so Run can hand the same list to CreateAsync.
        return (preview, selectedIds);
    }

    /// <summary>
    /// The output state is the raster file that a run replaces and the stored contour field that a
    /// run may overwrite; an absent raster hashes as "missing".
    /// </summary>
    private static string ComputeOutputStateDigest(string outputRasterPath, string contourMapField)
    {
        // For an absent raster, raster serializes as null and missing as true. For a present one,
        // a change in its length or last-write ticks changes the digest, as does any change to the
        // stored contour field.
        var file = new FileInfo(outputRasterPath);
        var state = JsonSerializer.Serialize(new
        {
            schemaVersion = "contourMap.outputState.v1",
            raster = file.Exists ? new { length = file.Length, lastWriteUtc = file.LastWriteTimeUtc.Ticks } : null,
            missing = !file.Exists,
            contourMapField
        });
        // The JSON text, property order included, is hashed with SHA-256 and returned as 64
        // lowercase hex characters.
        using var sha256 = SHA256.Create();
        return Convert.ToHexString(sha256.ComputeHash(Encoding.UTF8.GetBytes(state))).ToLowerInvariant();
    }

    /// <summary>
    /// Any other string, including null, maps to All.
    /// </summary>
    private static ContourMapScope ToScope(string scope) => scope switch
    {
        ContourMapScopes.Selection => ContourMapScope.Selection,
        ContourMapScopes.JunctionIds => ContourMapScope.JunctionIds,
        _ => ContourMapScope.All
    };

    /// <summary>
    /// The checks run in order: asset data present, water project, model loaded, at least one
    /// junction. The first failure's message is the reason the caller sees.
    /// </summary>
    private static WaterModelInfo EnsureWaterProjectReady()
    {
        var assetInfo = AssetService.GetInstance()?.AssetRegInfo;
        if (assetInfo == null)
        {
            throw new InvalidOperationException("Asset project data is not available.");
        }

        if (!assetInfo.IsWater())
        {
            throw new InvalidOperationException("Contour Map requires an active water project.");
        }

        var waterModel = ModelService.GetInstance().ModelInfo;
        if (waterModel == null)
        {
            throw new InvalidOperationException("The digital twin is empty.");
        }

        if (waterModel.Junctions == null || waterModel.Junctions.Count < 1)
        {
            throw new InvalidOperationException("Junction data is empty.");
        }

        return waterModel;
    }

    private static string GetProjectName()
    {
        string? projectKey = ProjectService.GetInstance()?.GetProjectKey();
        // A key such as Projects\Plant.aprx yields Plant. A null or blank key yields an empty
        // string.
        return string.IsNullOrWhiteSpace(projectKey) ? string.Empty : Path.GetFileNameWithoutExtension(projectKey);
    }

    private static T RunAsyncOnUiThread<T>(Func<Task<T>> action, CancellationToken cancellationToken)
    {
        // Send priority places the work ahead of pending dispatcher work. GetAwaiter().GetResult()
        // blocks the caller and rethrows a faulted task's exception itself rather than an
        // AggregateException, so the callers' catch clauses match InvalidOperationException and
        // OperationCanceledException directly.
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        return ArcGisUiDispatcher.InvokeAsync(dispatcher, cancellationToken, action, DispatcherPriority.Send).GetAwaiter().GetResult();
    }
}
