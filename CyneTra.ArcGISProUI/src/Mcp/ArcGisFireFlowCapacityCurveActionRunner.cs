/*
 * Runs the fire flow capacity curve action against the active native water model inside ArcGIS
 * Pro, in two phases: preview and run. Preview reads the target junction and the current curve
 * option on the UI thread into a snapshot, then hashes the model input and the prior output state
 * on a pool thread into a preview that carries SHA-256 digests. Run stays on the UI thread
 * throughout. It rebuilds that preview from current state and lets the execution-start
 * authorization accept or refuse it. Then it writes the prepared options into the model, runs the
 * water model and reads the curve back. Every path shares the readiness checks in
 * EnsureWaterProjectReady, whose InvalidOperationException messages become NotReady or Unavailable
 * text.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Text;
using System.Text.Json;
using System.Security.Cryptography;
using System.Windows.Threading;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.Domain.Water;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.ModelModule;

namespace CyneTra.ArcGISProUI.Mcp;

internal sealed class ArcGisFireFlowCapacityCurveActionRunner : IFireFlowCapacityCurveActionRunner
{
    /// <summary>
    /// Readiness is judged by running the same checks the actions use. A readiness message is
    /// passed through unchanged, while any other exception gets a prefix explaining that readiness
    /// could not be evaluated.
    /// </summary>
    public static CapabilityAvailability GetAvailability()
    {
        try
        {
            EnsureWaterProjectReady();
            return CapabilityAvailability.Available();
        }
        catch (InvalidOperationException exception)
        {
            return CapabilityAvailability.Unavailable(exception.Message);
        }
        catch (Exception exception)
        {
            return CapabilityAvailability.Unavailable(
                "Fire Flow Capacity Curve readiness could not be evaluated. " + exception.Message);
        }
    }

    public ActionResult Preview(FireFlowCapacityCurveActionRequest request)
    {
        try
        {
            // The snapshot reads live model objects, so it is taken through the WPF dispatcher.
            // The hashing runs as a pool task, and this synchronous method blocks on it with
            // GetResult.
            var snapshot = RunOnUiThread(() => CaptureTargetSnapshot(request), request.CancellationToken);
            var target = MaterializeTargetAsync(snapshot, request.CancellationToken).GetAwaiter().GetResult();
            return ActionResult.Success(
                "model.fireFlow.capacityCurve.run",
                nameof(ArcGisFireFlowCapacityCurveActionRunner),
                target,
                "Fire Flow Capacity Curve target resolved.");
        }
        catch (OperationCanceledException) when (request.CancellationToken.IsCancellationRequested)
        {
            throw;
        }
        catch (InvalidOperationException exception)
        {
            // Only an unknown junction stores an ArgumentValidationError in the exception's Data,
            // so other readiness failures pass null here.
            return ActionResult.NotReady(
                "model.fireFlow.capacityCurve.run",
                exception.Message,
                null,
                exception.Data[typeof(ArgumentValidationError)] as ArgumentValidationError);
        }
    }

    public ActionResult Run(
        FireFlowCapacityCurveActionRequest request,
        FireFlowCapacityCurveActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart)
    {
        try
        {
            // The whole run is marshalled onto the UI thread, because RunCoreAsync both reads and
            // mutates the model and resumes there after its await. The calling thread blocks until
            // the run finishes.
            return RunAsyncOnUiThread(
                () => RunCoreAsync(request, preparedPreview, executionStart),
                request.CancellationToken);
        }
        catch (OperationCanceledException) when (request.CancellationToken.IsCancellationRequested)
        {
            throw;
        }
        catch (InvalidOperationException exception)
        {
            return ActionResult.NotReady(
                "model.fireFlow.capacityCurve.run",
                exception.Message,
                null,
                exception.Data[typeof(ArgumentValidationError)] as ArgumentValidationError);
        }
    }

    private static async Task<ActionResult> RunCoreAsync(
        FireFlowCapacityCurveActionRequest request,
        FireFlowCapacityCurveActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart)
    {
        try
        {
            // The preview is rebuilt here from the current model, synchronously and on the UI
            // thread, rather than reusing preparedPreview. The authorization therefore judges the
            // state as it is at start time.
            var currentTarget = MaterializeTarget(CaptureTargetSnapshot(request), request.CancellationToken);
            if (!executionStart.TryStart(((IExecutionAuthorizationTarget)currentTarget).GetAuthorizationTarget(), out var failureReason))
            {
                return ActionResult.NotReady(
                    "model.fireFlow.capacityCurve.run",
                    failureReason,
                    new { reason = "staleExecutionContext" });
            }

            // The options are written only after TryStart succeeds, so a refused start leaves the
            // model's curve option as it was.
            ApplyOption(preparedPreview);
            // ConfigureAwait(true) keeps the continuation on the dispatcher context, so
            // CreateResult reads the model on the UI thread.
            var completed = await CyneTra.ModelModule.ModelModule.RunWaterModel(
                false,
                false,
                true,
                0,
                true,
                true,
                false,
                false,
                false,
                false,
                false,
                false,
                -1,
                null,
                false,
                null,
                false,
                null).ConfigureAwait(true);
            if (!completed)
            {
                return ActionResult.NotReady(
                    "model.fireFlow.capacityCurve.run",
                    "Fire Flow Capacity Curve run did not complete.",
                    null);
            }

            // The reported curve and settings are read back from the model after the run, not
            // copied from the request.
            return ActionResult.Success(
                "model.fireFlow.capacityCurve.run",
                nameof(ArcGisFireFlowCapacityCurveActionRunner),
                CreateResult(preparedPreview),
                "Fire Flow Capacity Curve completed.");
        }
        catch (OperationCanceledException)
        {
            // This catch is placed before the general Exception catch, so that cancellation
            // propagates instead of becoming a failure result.
            throw;
        }
        catch (InvalidOperationException exception)
        {
            return ActionResult.NotReady(
                "model.fireFlow.capacityCurve.run",
                exception.Message,
                null,
                exception.Data[typeof(ArgumentValidationError)] as ArgumentValidationError);
        }
        catch (Exception exception)
        {
            // Any other failure, including one from RunWaterModel, becomes NotReady with the
            // message prefixed.
            return ActionResult.NotReady(
                "model.fireFlow.capacityCurve.run",
                "Fire Flow Capacity Curve action failed. " + exception.Message,
                null);
        }
    }

    private static FireFlowCapacityCurveTargetSnapshot CaptureTargetSnapshot(
        FireFlowCapacityCurveActionRequest request)
    {
        var waterModel = EnsureWaterProjectReady();
        // The first active junction whose asset ID matches ignoring case is used, so a request for
        // "j-10" selects a junction stored as "J-10". Inactive junctions never match.
        var target = waterModel.Junctions.FirstOrDefault(junction =>
            junction.Active &&
            string.Equals(junction.AssetId, request.JunctionId, StringComparison.OrdinalIgnoreCase));
        if (target is null)
        {
            var invalidTarget = new InvalidOperationException($"Target junction '{request.JunctionId}' is not available in the active water model.");
            // The structured error travels in the exception's Data keyed by its type, and Preview
            // and Run forward it. Actual is JSON-serialized, so a null ID reads as null and a
            // string appears quoted.
            invalidTarget.Data[typeof(ArgumentValidationError)] = new ArgumentValidationError
            {
                Code = "unknown",
                Path = "arguments.junctionId",
                Expected = "an active junction in the current native Water model",
                Actual = JsonSerializer.Serialize(request.JunctionId),
                Message = invalidTarget.Message,
                Hint = "This is the effective canonical junction ID after alias selection and trimming. Read current native Water junction IDs and supply an active junction."
            };
            throw invalidTarget;
        }

        // The curve option is read before anything changes it. Its current values feed the
        // prior-output digest.
        var curve = waterModel.OptionFireflowCapacityCurve;
        var assetService = AssetService.GetInstance();
        var scenario = GetActiveScenario();
        var inputPath = assetService.GetModelPath(scenario, true);
        if (string.IsNullOrWhiteSpace(inputPath))
        {
            throw new InvalidOperationException("The active scenario model input path is not available.");
        }

        // When input regeneration is on, the input content is captured from the in-memory model on
        // the UI thread. Otherwise the input file at inputPath is hashed later, off the UI thread.
        var regenerateInput = assetService.AssetRegInfo.RegenerateInput;
        var regeneratedInput = regenerateInput
            ? WaterModelExecutionContentDigest.CaptureRegeneratedInput(waterModel, inputPath)
            : null;
        // A request increment of zero or less falls back to the model's current increment: a
        // request of 0 with a stored increment of 250 gives 250. PriorCurve stays null when the
        // model has no curve.
        return new FireFlowCapacityCurveTargetSnapshot
        {
            JunctionId = request.JunctionId,
            ActiveScenario = scenario,
            IntervalMode = request.IntervalMode,
            IntervalCount = request.IntervalCount,
            FlowIncrement = request.FlowIncrement > 0 ? request.FlowIncrement : curve.Increment,
            FlowUnit = ModelService.GetInstance().GetFlowUnit().ToString().ToLowerInvariant(),
            TargetNetworkIndex = target.NetworkIndex,
            RegenerateInput = regenerateInput,
            InputPath = inputPath,
            RegeneratedInput = regeneratedInput,
            OutputPath = assetService.GetModelOutputPath(scenario, string.Empty, true),
            PriorJunctionId = curve.JunctionID,
            PriorIntervalMethod = curve.IntervalMethod,
            PriorIntervals = curve.Internals,
            PriorIncrement = curve.Increment,
            PriorCurve = curve.FireflowCapacityCurve?
                .Select(point => new FireFlowCapacityCurveOutputPointSnapshot(point.X, point.Y))
                .ToArray()
        };
    }

    /// <summary>
    /// Task.Run moves the file hashing off the UI thread. The token is also passed to Task.Run, so
    /// a request cancelled before the task starts yields a cancelled task.
    /// </summary>
    private static Task<FireFlowCapacityCurveActionPreview> MaterializeTargetAsync(
        FireFlowCapacityCurveTargetSnapshot snapshot,
        CancellationToken cancellationToken)
        => Task.Run(() => MaterializeTarget(snapshot, cancellationToken), cancellationToken);

    private static FireFlowCapacityCurveActionPreview MaterializeTarget(
        FireFlowCapacityCurveTargetSnapshot snapshot,
        CancellationToken cancellationToken)
    {
        // Cancellation is checked before each of the two digest stages and once more before the
        // preview is built.
        cancellationToken.ThrowIfCancellationRequested();
        // A regenerating project must have a captured input snapshot. If it is null, the
        // InvalidOperationException surfaces to callers as NotReady.
        var modelDigest = snapshot.RegenerateInput
            ? WaterModelExecutionContentDigest.ComputeRegeneratedInput(
                snapshot.RegeneratedInput ?? throw new InvalidOperationException(
                    "The regenerated model input snapshot is unavailable."))
            : WaterModelExecutionContentDigest.ComputeFile(snapshot.InputPath);
        // The schema tag, scenario, regeneration flag and content digest are hashed together. A
        // change in any one of them changes ModelInputDigest.
        var modelInput = JsonSerializer.Serialize(new
        {
            schemaVersion = "fireFlowCapacityCurve.modelInput.v1",
            scenario = snapshot.ActiveScenario,
            regenerateInput = snapshot.RegenerateInput,
            digest = modelDigest
        });
        var modelInputDigest = ComputeTextDigest(modelInput);
        cancellationToken.ThrowIfCancellationRequested();
        // A blank path or an absent file hashes as the literal "missing", so an output file
        // appearing or disappearing changes the prior-output digest.
        var priorOutputDigest = !string.IsNullOrWhiteSpace(snapshot.OutputPath) && File.Exists(snapshot.OutputPath)
            ? WaterModelExecutionContentDigest.ComputeFile(snapshot.OutputPath)
            : "missing";
        // The prior-output state joins the output file digest with the curve option values as they
        // were before the run.
        var priorOutput = FireFlowCapacityCurveJson.Serialize(new
        {
            schemaVersion = "fireFlowCapacityCurve.outputPrecondition.v1",
            outputDigest = priorOutputDigest,
            junctionId = snapshot.PriorJunctionId,
            intervalMethod = snapshot.PriorIntervalMethod,
            intervals = snapshot.PriorIntervals,
            increment = snapshot.PriorIncrement,
            curve = snapshot.PriorCurve?.Select(
                point => new { x = point.X, y = point.Y })
        });
        var priorOutputStateDigest = ComputeTextDigest(priorOutput);
        cancellationToken.ThrowIfCancellationRequested();

        // Only request values, the two digests and the network index reach the preview. Paths and
        // the prior option values stay in the snapshot.
        return new FireFlowCapacityCurveActionPreview
        {
            JunctionId = snapshot.JunctionId,
            ActiveScenario = snapshot.ActiveScenario,
            IntervalMode = snapshot.IntervalMode,
            IntervalCount = snapshot.IntervalCount,
            FlowIncrement = snapshot.FlowIncrement,
            FlowUnit = snapshot.FlowUnit,
            ModelInputDigest = modelInputDigest,
            PriorOutputStateDigest = priorOutputStateDigest,
            TargetNetworkIndex = snapshot.TargetNetworkIndex
        };
    }

    /// <summary>
    /// The digest is SHA-256 over the UTF-8 bytes, returned as 64 lowercase hex characters.
    /// </summary>
    private static string ComputeTextDigest(string value)
    {
        using var sha256 = SHA256.Create();
        return Convert.ToHexString(
            sha256.ComputeHash(Encoding.UTF8.GetBytes(value))).ToLowerInvariant();
    }

    /// <summary>
    /// IntervalMethod is true only for "numberOfIntervals" (case ignored). Any other mode,
    /// including "flowIncrement", sets it to false. The increment is narrowed from double to float.
    /// </summary>
    private static void ApplyOption(FireFlowCapacityCurveActionPreview preparedPreview)
    {
        var water = EnsureWaterProjectReady();
        var curve = water.OptionFireflowCapacityCurve;
        curve.JunctionID = preparedPreview.JunctionId;
        curve.IntervalMethod = string.Equals(
            preparedPreview.IntervalMode,
            "numberOfIntervals",
            StringComparison.OrdinalIgnoreCase);
        curve.Internals = preparedPreview.IntervalCount;
        curve.Increment = (float)preparedPreview.FlowIncrement;
    }

    /// <summary>
    /// The boolean IntervalMethod is mapped back to the mode names that ApplyOption accepts.
    /// FlowUnit is lowercased, while PressureUnit keeps the enum's own ToString casing.
    /// </summary>
    private static FireFlowCapacityCurveActionResult CreateResult(
        FireFlowCapacityCurveActionPreview target)
    {
        var water = EnsureWaterProjectReady();
        var curve = water.OptionFireflowCapacityCurve;
        return new FireFlowCapacityCurveActionResult
        {
            JunctionId = curve.JunctionID,
            ActiveScenario = target.ActiveScenario,
            IntervalMode = curve.IntervalMethod
                ? "numberOfIntervals"
                : "flowIncrement",
            IntervalCount = curve.Internals,
            FlowIncrement = curve.Increment,
            FlowUnit = ModelService.GetInstance().GetFlowUnit().ToString().ToLowerInvariant(),
            PressureUnit = ModelService.GetInstance().GetPressureUnit().ToString(),
            Curve = curve.FireflowCapacityCurve.Select(point => new FireFlowCapacityCurvePoint
            {
                Flow = point.X,
                Pressure = point.Y
            }).ToList()
        };
    }

    /// <summary>
    /// The checks run in order and the first failure's message wins. A water project needs asset
    /// data, a water asset type, a model and at least one junction.
    /// </summary>
    private static WaterModelInfo EnsureWaterProjectReady()
    {
        var assetService = AssetService.GetInstance();
        var assetInfo = assetService?.AssetRegInfo;
        if (assetService == null || assetInfo == null)
        {
            throw new InvalidOperationException("Asset project data is not available.");
        }

        if (!assetInfo.IsWater())
        {
            throw new InvalidOperationException("Fire Flow Capacity Curve requires an active water project.");
        }

        var waterModel = ModelService.GetInstance().ModelInfo;
        if (waterModel == null)
        {
            throw new InvalidOperationException("Water model data is not available.");
        }

        if (waterModel.Junctions == null || waterModel.Junctions.Count < 1)
        {
            throw new InvalidOperationException("Junction data is empty.");
        }

        return waterModel;
    }

    private static string GetActiveScenario()
    {
        // A null, empty or whitespace scenario falls back to "Base", both for the model paths and
        // in the preview.
        var scenario = AssetService.GetInstance()?.AssetRegInfo?.ActiveScenario;
        return string.IsNullOrWhiteSpace(scenario) ? "Base" : scenario;
    }

    /// <summary>
    /// DispatcherPriority.Send is the highest WPF dispatcher priority, so the work goes ahead of
    /// queued UI operations.
    /// </summary>
    private static T RunOnUiThread<T>(Func<T> action, CancellationToken cancellationToken)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        return ArcGisUiDispatcher.Invoke(dispatcher, cancellationToken, action, DispatcherPriority.Send);
    }

    /// <summary>
    /// The caller blocks until the async work completes on the dispatcher, and its result or
    /// exception is rethrown here.
    /// </summary>
    private static T RunAsyncOnUiThread<T>(Func<Task<T>> action, CancellationToken cancellationToken)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        return ArcGisUiDispatcher
            .InvokeAsync(dispatcher, cancellationToken, action, DispatcherPriority.Send)
            .GetAwaiter()
            .GetResult();
    }

    /// <summary>
    /// Holds values read on the UI thread, so that MaterializeTarget can hash on another thread
    /// without touching model objects. The Prior fields record the curve option as it stood at
    /// capture time.
    /// </summary>
    private sealed class FireFlowCapacityCurveTargetSnapshot
    {
        internal string JunctionId { get; init; } = string.Empty;

        internal string ActiveScenario { get; init; } = string.Empty;

        internal string IntervalMode { get; init; } = string.Empty;

        internal int IntervalCount { get; init; }

        internal double FlowIncrement { get; init; }

        internal string FlowUnit { get; init; } = string.Empty;

        internal int TargetNetworkIndex { get; init; }

        internal bool RegenerateInput { get; init; }

        internal string InputPath { get; init; } = string.Empty;

        internal WaterModelExecutionInputSnapshot? RegeneratedInput { get; init; }

        internal string OutputPath { get; init; } = string.Empty;

        internal string PriorJunctionId { get; init; } = string.Empty;

        internal bool PriorIntervalMethod { get; init; }

        internal int PriorIntervals { get; init; }

        internal float PriorIncrement { get; init; }

        internal FireFlowCapacityCurveOutputPointSnapshot[]? PriorCurve { get; init; }
    }

    /// <summary>
    /// A detached copy of one curve point's X and Y, so the snapshot does not hold the model's
    /// point objects.
    /// </summary>
    private sealed class FireFlowCapacityCurveOutputPointSnapshot
    {
        internal FireFlowCapacityCurveOutputPointSnapshot(double x, double y)
        {
            X = x;
            Y = y;
        }

        internal double X { get; }

        internal double Y { get; }
    }
}
