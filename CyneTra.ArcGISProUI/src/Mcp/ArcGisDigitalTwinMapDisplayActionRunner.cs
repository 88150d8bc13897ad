/*
 * Checks that an asset project, an active map view, the model service, a license and model data
 * are present, then previews or creates a Digital Twin Map Display from request values merged over
 * the project's saved map display defaults. Preview and Run both marshal their work onto the WPF
 * dispatcher. Run resolves the target again from current state and asks the execution
 * authorization to start against it. It then builds the display from the settings approved in the
 * earlier preview. Readiness problems are raised as InvalidOperationException and returned as
 * NotReady results, optionally carrying an ArgumentValidationError stored in the exception's Data.
 */
using System;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.Domain.MapDisplay;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Info;
using CyneTra.Core.License;
using System.Windows.Threading;

namespace CyneTra.ArcGISProUI.Mcp;

internal sealed class ArcGisDigitalTwinMapDisplayActionRunner : IDigitalTwinMapDisplayActionRunner
{
    /// <summary>
    /// Runs the same readiness checks used before execution, on the UI thread and without
    /// cancellation. A readiness failure's message becomes the unavailability reason as-is, while
    /// any other exception gets a generic prefix.
    /// </summary>
    public static CapabilityAvailability GetAvailability()
    {
        try
        {
            RunOnUiThread(EnsureProjectReady, CancellationToken.None);
            return CapabilityAvailability.Available();
        }
        catch (InvalidOperationException exception)
        {
            return CapabilityAvailability.Unavailable(exception.Message);
        }
        catch (Exception exception)
        {
            return CapabilityAvailability.Unavailable("Digital Twin Map Display readiness could not be evaluated. " + exception.Message);
        }
    }

    /// <summary>
    /// Only resolves and validates the target and returns it as the success payload; nothing is
    /// created on the map.
    /// </summary>
    public ActionResult Preview(DigitalTwinMapDisplayActionRequest request)
    {
        try
        {
            return RunOnUiThread(() =>
            {
                var preview = ResolveTarget(request);
                return ActionResult.Success(
                    "digitalTwin.mapDisplay.run",
                    nameof(ArcGisDigitalTwinMapDisplayActionRunner),
                    preview,
                    "Digital Twin Map Display target resolved.");
            }, request.CancellationToken);
        }
        catch (OperationCanceledException) when (request.CancellationToken.IsCancellationRequested)
        {
            // Cancellation triggered by the request's own token reaches the caller instead of
            // being turned into a NotReady result.
            throw;
        }
        catch (InvalidOperationException exception)
        {
            // The validation detail exists only when ValidateMapDisplayInfo attached it, which
            // happens when the caller supplied the saved selection; otherwise the cast yields
            // null.
            return ActionResult.NotReady(
                "digitalTwin.mapDisplay.run",
                exception.Message,
                null,
                exception.Data[typeof(ArgumentValidationError)] as ArgumentValidationError);
        }
    }

    /// <summary>
    /// Blocks the caller until the asynchronous work completes on the UI dispatcher, so the outcome
    /// is returned synchronously like Preview's.
    /// </summary>
    public ActionResult Run(
        DigitalTwinMapDisplayActionRequest request,
        DigitalTwinMapDisplayActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart)
    {
        try
        {
            // RunCoreAsync catches all of its own exceptions, so the handlers below mainly see
            // failures raised while dispatching.
            return RunAsyncOnUiThread(() => RunCoreAsync(request, preparedPreview, executionStart), request.CancellationToken);
        }
        catch (OperationCanceledException) when (request.CancellationToken.IsCancellationRequested)
        {
            throw;
        }
        catch (InvalidOperationException exception)
        {
            return ActionResult.NotReady(
                "digitalTwin.mapDisplay.run",
                exception.Message,
                null,
                exception.Data[typeof(ArgumentValidationError)] as ArgumentValidationError);
        }
    }

    private static async Task<ActionResult> RunCoreAsync(
        DigitalTwinMapDisplayActionRequest request,
        DigitalTwinMapDisplayActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart)
    {
        try
        {
            // The target given to TryStart comes from current project state, not from
            // preparedPreview; when TryStart refuses, the result carries relatedPath
            // staleExecutionContext.
            var currentPreview = ResolveTarget(request);
            if (!executionStart.TryStart(((IExecutionAuthorizationTarget)currentPreview).GetAuthorizationTarget(), out var failureReason))
            {
                return ActionResult.NotReady(
                    "digitalTwin.mapDisplay.run",
                    failureReason,
                    new { relatedPath = "staleExecutionContext" });
            }

            // A default JsonElement has ValueKind Undefined, and GetRawText would throw on it, so
            // this check must come before deserialization.
            if (preparedPreview.EffectiveSettings.ValueKind is JsonValueKind.Undefined or JsonValueKind.Null)
            {
                return ActionResult.NotReady(
                    "digitalTwin.mapDisplay.run",
                    "The approved Digital Twin Map Display plan is unavailable.");
            }

            // The display is built from the approved preview's settings, not from currentPreview,
            // so what gets created matches what was previewed.
            var mapDisplayInfo = JsonSerializer.Deserialize<MapDisplayInfo>(
                preparedPreview.EffectiveSettings.GetRawText());
            if (mapDisplayInfo is null)
            {
                return ActionResult.NotReady(
                    "digitalTwin.mapDisplay.run",
                    "The approved Digital Twin Map Display plan is invalid.");
            }

            // Readiness is read again here to fill Domain and ActiveScenario in the result.
            var readyState = EnsureProjectReady();
            var created = await MapDisplayUtl.CreateDigitalTwinMapDisplay(
                mapDisplayInfo,
                request.CreateRender,
                request.ForceAddField);
            // A false return from the utility is reported as not ready rather than as an
            // exception.
            if (!created)
            {
                return ActionResult.NotReady(
                    "digitalTwin.mapDisplay.run",
                    "Digital Twin Map Display did not create output features.");
            }

            return ActionResult.Success(
                "digitalTwin.mapDisplay.run",
                nameof(ArcGisDigitalTwinMapDisplayActionRunner),
                new DigitalTwinMapDisplayActionResult
                {
                    Created = true,
                    DirectRun = true,
                    OpensDialog = false,
                    Domain = readyState.Domain,
                    ActiveScenario = readyState.ActiveScenario
                },
                "Digital Twin Map Display created.");
        }
        catch (InvalidOperationException exception)
        {
            return ActionResult.NotReady(
                "digitalTwin.mapDisplay.run",
                exception.Message,
                null,
                exception.Data[typeof(ArgumentValidationError)] as ArgumentValidationError);
        }
        catch (Exception exception)
        {
            // Every other exception, including a cancellation raised inside the creation call,
            // becomes a NotReady result with its message appended; nothing is rethrown from here.
            return ActionResult.NotReady(
                "digitalTwin.mapDisplay.run",
                "Digital Twin Map Display action failed. " + exception.Message);
        }
    }

    /// <summary>
    /// The order is merge, then validate the saved selection, then snapshot. EffectiveSettings is
    /// the serialized merged MapDisplayInfo, which Run later deserializes as the approved plan.
    /// </summary>
    private static DigitalTwinMapDisplayActionPreview ResolveTarget(
        DigitalTwinMapDisplayActionRequest request)
    {
        var readyState = EnsureProjectReady();
        var mapDisplayInfo = BuildMapDisplayInfo(readyState.RegInfo, request);
        // Only a non-null request.SavedSelection counts as supplied, so an unknown selection that
        // comes from the saved defaults fails without argument-level detail.
        ValidateMapDisplayInfo(mapDisplayInfo, request.SavedSelection is not null);
        return new DigitalTwinMapDisplayActionPreview
        {
            DirectRunAvailable = true,
            OpensDialog = false,
            Domain = readyState.Domain,
            ActiveScenario = readyState.ActiveScenario,
            NodeField = mapDisplayInfo.NodeField,
            LinkField = mapDisplayInfo.LinkField,
            SubcatchField = mapDisplayInfo.SubcatchField,
            ShowCurrentTimeStepOnly = mapDisplayInfo.ShowCurrentTimeStepOnly,
            CreateRender = request.CreateRender,
            ForceAddField = request.ForceAddField,
            EffectiveSettings = JsonSerializer.SerializeToElement(mapDisplayInfo)
        };
    }

    private static MapDisplayInfo BuildMapDisplayInfo(
        AssetRegInfo regInfo,
        DigitalTwinMapDisplayActionRequest request)
    {
        // Each value is taken from the request, else from the project's defaults, else from a
        // fallback. For example, NodeField null in both gives "Pressure". Because ?? skips only
        // null, an empty SavedSelection in the request overrides a saved default, and validation
        // then treats it as no selection. Name is always empty.
        var defaults = regInfo.MapDisplayInfo ?? new MapDisplayInfo();
        return new MapDisplayInfo
        {
            Name = string.Empty,
            Comment = defaults.Comment,
            Tag = defaults.Tag,
            NodeField = request.NodeField ?? defaults.NodeField ?? "Pressure",
            LinkField = request.LinkField ?? defaults.LinkField ?? "Flow",
            SubcatchField = request.SubcatchField ?? defaults.SubcatchField ?? string.Empty,
            ShowFlowDirection = request.ShowFlowDirection ?? defaults.ShowFlowDirection,
            ShowCurrentTimeStepOnly = request.ShowCurrentTimeStepOnly ?? defaults.ShowCurrentTimeStepOnly,
            ShowNodeLabel = request.ShowNodeLabel ?? defaults.ShowNodeLabel,
            ShowNodeUnit = request.ShowNodeUnit ?? defaults.ShowNodeUnit,
            NodeDecimalPlaces = request.NodeDecimalPlaces ?? defaults.NodeDecimalPlaces,
            ShowLinkLabel = request.ShowLinkLabel ?? defaults.ShowLinkLabel,
            ShowLinkUnit = request.ShowLinkUnit ?? defaults.ShowLinkUnit,
            LinkDecimalPlaces = request.LinkDecimalPlaces ?? defaults.LinkDecimalPlaces,
            ShowSubcatchLabel = request.ShowSubcatchLabel ?? defaults.ShowSubcatchLabel,
            ShowSubcatchUnit = request.ShowSubcatchUnit ?? defaults.ShowSubcatchUnit,
            SubcatchDecimalPlaces = request.SubcatchDecimalPlaces ?? defaults.SubcatchDecimalPlaces,
            FlowArrowSize = request.FlowArrowSize ?? defaults.FlowArrowSize,
            DisplayHeatMap = request.DisplayHeatMap ?? defaults.DisplayHeatMap,
            NodeSymbology = request.NodeSymbology ?? defaults.NodeSymbology ?? string.Empty,
            LinkSymbology = request.LinkSymbology ?? defaults.LinkSymbology ?? string.Empty,
            SubcatchSymbology = request.SubcatchSymbology ?? defaults.SubcatchSymbology ?? string.Empty,
            SavedSelection = request.SavedSelection ?? defaults.SavedSelection ?? string.Empty
        };
    }

    /// <summary>
    /// Throws InvalidOperationException when a non-blank selection name is not found by the asset
    /// service.
    /// </summary>
    private static void ValidateMapDisplayInfo(MapDisplayInfo mapDisplayInfo, bool selectionWasSupplied)
    {
        // A blank or whitespace name means no selection, so there is nothing to look up.
        if (string.IsNullOrWhiteSpace(mapDisplayInfo.SavedSelection))
        {
            return;
        }

        var selection = AssetService.GetInstance().GetSelectionInfo(mapDisplayInfo.SavedSelection);
        if (selection is null)
        {
            var exception = new InvalidOperationException(
                "Saved selection '" + mapDisplayInfo.SavedSelection + "' is not available.");
            if (selectionWasSupplied)
            {
                // The detail is stored under the ArgumentValidationError type key, which the catch
                // blocks in Preview, Run and RunCoreAsync read back. Actual is JSON-serialized so
                // that quotes and surrounding spaces stay visible.
                exception.Data[typeof(ArgumentValidationError)] = new ArgumentValidationError
                {
                    Code = "unknown",
                    Path = "arguments.savedSelection",
                    Expected = "a current native saved selection name",
                    Actual = JsonSerializer.Serialize(mapDisplayInfo.SavedSelection),
                    Message = exception.Message,
                    Hint = "This is the supplied selection name after existing trimming. "
                        + "Read current saved selection names, or supply empty text to clear this override. "
                        + "Saved defaults remain native-owned."
                };
            }

            throw exception;
        }
    }

    /// <summary>
    /// Checks run in a fixed order, and the first failure decides the message: asset data, active
    /// map, model service, license, then domain-specific model data. Returns the registration info,
    /// the domain as "water" or "sewer", and the active scenario.
    /// </summary>
    private static ReadyState EnsureProjectReady()
    {
        var assetService = AssetService.GetInstance();
        var regInfo = assetService?.AssetRegInfo;
        if (assetService is null || regInfo is null)
        {
            throw new InvalidOperationException("Asset project data is not available.");
        }

        if (ArcGIS.Desktop.Mapping.MapView.Active?.Map is null)
        {
            throw new InvalidOperationException("An active ArcGIS map view is required to create a Digital Twin Map Display.");
        }

        var modelService = ModelService.GetInstance();
        if (modelService is null)
        {
            throw new InvalidOperationException("Model service is not available.");
        }

        var isWater = regInfo.IsWater();
        if (isWater)
        {
            // Any one of the four eligibilities is enough; the water and sewer branches use the
            // same license test and differ only in which model info must exist.
            if (!AssetModule.AssetModule.IsAssetLicenseEligible()
                && !AssetModule.AssetModule.IsWaterLicenseEligible()
                && !AssetModule.AssetModule.IsSewerLicenseEligible()
                && !AssetModule.AssetModule.IsSurgeLicenseEligible())
            {
                throw new InvalidOperationException("Digital Twin Map Display requires a valid AquaTwin license.");
            }

            if (modelService.ModelInfo is null)
            {
                throw new InvalidOperationException("Water model data is not available.");
            }
        }
        else
        {
            if (!AssetModule.AssetModule.IsAssetLicenseEligible()
                && !AssetModule.AssetModule.IsWaterLicenseEligible()
                && !AssetModule.AssetModule.IsSewerLicenseEligible()
                && !AssetModule.AssetModule.IsSurgeLicenseEligible())
            {
                throw new InvalidOperationException("Digital Twin Map Display requires a valid AquaTwin license.");
            }

            if (modelService.SWMMModelInfo is null)
            {
                throw new InvalidOperationException("Sewer model data is not available.");
            }
        }

        // A blank or whitespace active scenario is reported as "Base".
        return new ReadyState(
            regInfo,
            isWater ? "water" : "sewer",
            string.IsNullOrWhiteSpace(regInfo.ActiveScenario) ? "Base" : regInfo.ActiveScenario);
    }

    /// <summary>
    /// The dispatcher is null when there is no current WPF Application and is passed on unchanged.
    /// Send is WPF's highest dispatcher priority, so the work is queued ahead of normal UI
    /// messages.
    /// </summary>
    private static T RunOnUiThread<T>(Func<T> action, CancellationToken cancellationToken)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        return ArcGisUiDispatcher.Invoke(dispatcher, cancellationToken, action, DispatcherPriority.Send);
    }

    private static T RunAsyncOnUiThread<T>(Func<Task<T>> action, CancellationToken cancellationToken)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        // GetAwaiter().GetResult() waits synchronously and rethrows the task's exception directly
        // rather than wrapped in an AggregateException.
        return ArcGisUiDispatcher.InvokeAsync(dispatcher, cancellationToken, action, DispatcherPriority.Send).GetAwaiter().GetResult();
    }

    /// <summary>
    /// Immutable result of a successful readiness check, shared by ResolveTarget and RunCoreAsync.
    /// </summary>
    private sealed class ReadyState(AssetRegInfo regInfo, string domain, string activeScenario)
    {
        public AssetRegInfo RegInfo { get; } = regInfo;

        public string Domain { get; } = domain;

        public string ActiveScenario { get; } = activeScenario;
    }
}
