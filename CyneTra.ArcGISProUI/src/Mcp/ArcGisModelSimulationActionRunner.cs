/*
 * Exposes running the active project's model simulation as an action with an availability probe, a
 * preview and a run, each of which does its work on the UI dispatcher. All three rely on
 * EnsureProjectReady, which requires open asset data, a registration, and model info that matches
 * the water or sewer domain. Preview returns the target from ResolveTarget. Run takes that earlier
 * preview, resolves the target again, asks the execution-start authorization to begin, and refuses
 * if anything changed, before it calls the model engine and refreshes the document windows.
 * Readiness failures are raised as InvalidOperationException and become NotReady results.
 */
using AquaTwinAPI.ApiSurface.Actions;
using System;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

using AquaTwinAPI.Domain.Model;
using CyneTra.AssetModule;
using CyneTra.Application;

namespace CyneTra.ArcGISProUI.Mcp;

internal sealed class ArcGisModelSimulationActionRunner : IModelSimulationActionRunner
{
    /// <summary>
    /// Checks readiness without cancellation and without resolving a target, so a missing 2D model
    /// or license does not show up here. An InvalidOperationException message becomes the reason as
    /// it stands; any other failure gets a generic prefix.
    /// </summary>
    public static AquaTwinAPI.ApiSurface.Capabilities.CapabilityAvailability GetAvailability()
    {
        try
        {
            RunOnUiThread(EnsureProjectReady, CancellationToken.None);
            return AquaTwinAPI.ApiSurface.Capabilities.CapabilityAvailability.Available();
        }
        catch (InvalidOperationException exception)
        {
            return AquaTwinAPI.ApiSurface.Capabilities.CapabilityAvailability.Unavailable(exception.Message);
        }
        catch (Exception exception)
        {
            return AquaTwinAPI.ApiSurface.Capabilities.CapabilityAvailability.Unavailable(
                "Model simulation readiness could not be evaluated. " + exception.Message);
        }
    }

    /// <summary>
    /// Resolves the target on the UI dispatcher and reports it as a successful preview; nothing
    /// runs. Checks thrown by ResolveTarget become NotReady, while cancellation of the request's
    /// token is rethrown to the caller.
    /// </summary>
    public ActionResult Preview(ModelSimulationActionRequest request)
    {
        try
        {
            return RunOnUiThread(
                () => ActionResult.Success(
                    "model.simulation.run",
                    nameof(ArcGisModelSimulationActionRunner),
                    ResolveTarget(request),
                    "Active model simulation target resolved."),
                request.CancellationToken);
        }
        catch (OperationCanceledException) when (request.CancellationToken.IsCancellationRequested)
        {
            throw;
        }
        catch (InvalidOperationException exception)
        {
            return ActionResult.NotReady("model.simulation.run", exception.Message);
        }
    }

    /// <summary>
    /// Blocks the calling thread until RunCoreAsync finishes on the dispatcher. RunCoreAsync turns
    /// its own failures into results, so these catches handle what comes out of the dispatch
    /// itself.
    /// </summary>
    public ActionResult Run(
        ModelSimulationActionRequest request,
        ModelSimulationActionPreview preparedPreview,
        AquaTwinAPI.ApiSurface.Authorization.ExecutionStartAuthorization executionStart)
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
            return ActionResult.NotReady("model.simulation.run", exception.Message);
        }
    }

    private static async Task<ActionResult> RunCoreAsync(
        ModelSimulationActionRequest request,
        ModelSimulationActionPreview preparedPreview,
        AquaTwinAPI.ApiSurface.Authorization.ExecutionStartAuthorization executionStart)
    {
        try
        {
            // Resolving again repeats every readiness, license and mesh check against the current
            // state instead of trusting the prepared preview.
            var currentPreview = ResolveTarget(request);
            // Authorization is asked for the freshly resolved target; a refusal returns NotReady
            // with code staleExecutionContext and nothing runs.
            if (!executionStart.TryStart(
                    ((AquaTwinAPI.ApiSurface.Authorization.IExecutionAuthorizationTarget)currentPreview).GetAuthorizationTarget(),
                    out var authorizationFailure))
            {
                return ActionResult.NotReady(
                    "model.simulation.run",
                    authorizationFailure!,
                    new { code = "staleExecutionContext" });
            }

            // Ordinal comparison of the four identifying fields. A preview taken on scenario
            // "Base" followed by a switch to "Flood" makes ActiveScenario differ, which gives the
            // same staleExecutionContext refusal. SideEffects is not compared.
            if (!string.Equals(preparedPreview.Domain, currentPreview.Domain, StringComparison.Ordinal)
                || !string.Equals(preparedPreview.ActiveScenario, currentPreview.ActiveScenario, StringComparison.Ordinal)
                || !string.Equals(preparedPreview.Mode, currentPreview.Mode, StringComparison.Ordinal)
                || !string.Equals(preparedPreview.TwoDModelName, currentPreview.TwoDModelName, StringComparison.Ordinal))
            {
                return ActionResult.NotReady(
                    "model.simulation.run",
                    "The active project or scenario changed after preview.",
                    new { code = "staleExecutionContext" });
            }

            var service = AssetService.GetInstance()
                ?? throw new InvalidOperationException("Digital twin data is not open.");

            bool completed;
            // Mode is checked before domain. ResolveTarget already rejects 2D for water, so this
            // branch runs only for sewer projects. Only the first 2D area is used, and it must
            // have at least one mesh.
            if (request.Mode == "2d")
            {
                var twoDModel = service.Get2DModelInfo(currentPreview.TwoDModelName);
                var twoDArea = twoDModel?.TwoDAreas?.FirstOrDefault()
                    ?? throw new InvalidOperationException("The active 2D model has no 2D area.");
                if (twoDArea.Meshes == null || twoDArea.Meshes.Count == 0)
                {
                    throw new InvalidOperationException("The active 2D model has no mesh.");
                }

                // ConfigureAwait(true) resumes on the captured synchronization context, so the
                // window refreshes after the run execute in the context the run started in.
                completed = await CyneTra.ModelModule.ModelModule.RunSWMMModel(
                    0,
                    true,
                    null,
                    twoDArea,
                    null,
                    currentPreview.TwoDModelName!,
                    null).ConfigureAwait(true);
            }
            else if (currentPreview.Domain == "water")
            {
                completed = await CyneTra.ModelModule.ModelModule.RunWaterModel(
                    false,
                    false,
                    false,
                    0,
                    true,
                    false,
                    false,
                    false,
                    false,
                    false,
                    false,
                    false,
                    -1,
                    null,
                    true,
                    null,
                    false,
                    null).ConfigureAwait(true);
            }
            else
            {
                // A sewer project outside 2D mode runs the same engine as the 2D case, but with no
                // area and an empty model name.
                completed = await CyneTra.ModelModule.ModelModule.RunSWMMModel(
                    0,
                    true,
                    null,
                    null,
                    null,
                    string.Empty,
                    null).ConfigureAwait(true);
            }

            // A false engine result is reported as NotReady rather than thrown, and no output
            // files are collected.
            if (!completed)
            {
                return ActionResult.NotReady("model.simulation.run", "The model engine did not complete the simulation successfully.");
            }

            CyneTra.AssetModule.DocWinData.Instance?.UpdateModelTree();
            CyneTra.AssetModule.DocWinData.Instance?.UpdateTimeControls();
            CyneTra.AssetModule.DocWinProperty.Instance?.RefreshTwinData();

            // The 2D output is looked for at the same path with "2D" appended. Only non-blank
            // paths that exist on disk are kept: for a base path P where only P exists,
            // OutputFiles is [P].
            var outputPath = service.GetModelOutputPath(currentPreview.ActiveScenario, string.Empty, false);
            var outputFiles = new[] { outputPath, outputPath + "2D" }
                .Where(static path => !string.IsNullOrWhiteSpace(path) && File.Exists(path))
                .ToArray();
            var result = new ModelSimulationActionResult
            {
                Domain = currentPreview.Domain,
                ActiveScenario = currentPreview.ActiveScenario,
                Mode = request.Mode,
                Completed = true,
                TwoDModelName = currentPreview.TwoDModelName,
                OutputFiles = outputFiles
            };

            return ActionResult.Success(
                "model.simulation.run",
                nameof(ArcGisModelSimulationActionRunner),
                result,
                "Active model simulation completed.");
        }
        catch (InvalidOperationException exception)
        {
            return ActionResult.NotReady("model.simulation.run", exception.Message);
        }
        catch (Exception exception)
        {
            // Any other engine or refresh exception is also folded into NotReady, with a generic
            // prefix before its message.
            return ActionResult.NotReady("model.simulation.run", "Model simulation failed. " + exception.Message);
        }
    }

    /// <summary>
    /// Builds the preview that Run later compares against. Outside 2D mode the model name stays
    /// empty, and a later resolve gives the same empty name, so the comparison still matches.
    /// </summary>
    private static ModelSimulationActionPreview ResolveTarget(ModelSimulationActionRequest request)
    {
        var state = EnsureProjectReady();
        string? twoDModelName = string.Empty;

        if (request.Mode == "2d")
        {
            if (state.Domain == "water")
            {
                throw new InvalidOperationException("2D simulation requires an active sewer project.");
            }

            if (!(
                AssetModule.AssetModule.IsAssetLicenseEligible()
                || AssetModule.AssetModule.IsWaterLicenseEligible()
                || AssetModule.AssetModule.IsSewerLicenseEligible()
                || AssetModule.AssetModule.IsSurgeLicenseEligible()))
            {
                throw new InvalidOperationException("2D simulation requires a valid AquaTwin license.");
            }

            // The scenario's active 2D model is used if set. Otherwise a project with exactly one
            // 2D model uses it; more than one throws as ambiguous, and none or a null list throws
            // as missing.
            twoDModelName = state.Service.GetActive2DModelName();
            if (string.IsNullOrWhiteSpace(twoDModelName))
            {
                var candidates = state.Service.Get2DModelNames();
                if (candidates?.Count == 1)
                {
                    twoDModelName = candidates[0];
                }
                else
                {
                    throw new InvalidOperationException(candidates?.Count > 1
                        ? "The active scenario does not identify which 2D model to run."
                        : "The project does not contain a 2D model.");
                }
            }

            // Fail during preview, before the model is mutated by the actual run.
            var twoDModel = state.Service.Get2DModelInfo(twoDModelName);
            var twoDArea = twoDModel?.TwoDAreas?.FirstOrDefault();
            if (twoDArea?.Meshes == null || twoDArea.Meshes.Count == 0)
            {
                throw new InvalidOperationException("The active 2D model has no mesh.");
            }
        }

        // A descriptive list for the caller: three entries for 2D, two otherwise.
        var sideEffects = request.Mode == "2d"
            ? new[] { "regenerates active scenario 1D output", "regenerates active scenario 2D output", "updates model run data" }
            : new[] { "regenerates active scenario model output", "updates model run data" };

        return new ModelSimulationActionPreview
        {
            Domain = state.Domain,
            ActiveScenario = state.ActiveScenario,
            Mode = request.Mode,
            TwoDModelName = twoDModelName,
            SideEffects = sideEffects
        };
    }

    /// <summary>
    /// The shared readiness gate. Domain comes from the registration: water needs ModelInfo and
    /// sewer needs SWMMModelInfo. A blank ActiveScenario is reported as "Base".
    /// </summary>
    private static ReadyState EnsureProjectReady()
    {
        var service = AssetService.GetInstance() ?? throw new InvalidOperationException("Digital twin data is not open.");
        var registration = service.AssetRegInfo ?? throw new InvalidOperationException("Digital twin registration is not available.");
        var modelService = ModelService.GetInstance() ?? throw new InvalidOperationException("Model service is not available.");
        var water = registration.IsWater();
        if (water && modelService.ModelInfo == null)
        {
            throw new InvalidOperationException("Water model data is not available.");
        }

        if (!water && modelService.SWMMModelInfo == null)
        {
            throw new InvalidOperationException("Sewer model data is not available.");
        }

        return new ReadyState(
            service,
            water ? "water" : "sewer",
            string.IsNullOrWhiteSpace(registration.ActiveScenario) ? "Base" : registration.ActiveScenario);
    }

    /// <summary>
    /// Both helpers pass the WPF application dispatcher, which is null when no Application exists,
    /// with Send, the highest dispatcher priority.
    /// </summary>
    private static T RunOnUiThread<T>(Func<T> action, CancellationToken cancellationToken)
        => ArcGisUiDispatcher.Invoke(System.Windows.Application.Current?.Dispatcher, cancellationToken, action, DispatcherPriority.Send);

    /// <summary>
    /// Waits synchronously through GetAwaiter().GetResult(), which rethrows the original exception
    /// rather than an AggregateException.
    /// </summary>
    private static T RunAsyncOnUiThread<T>(Func<Task<T>> action, CancellationToken cancellationToken)
        => ArcGisUiDispatcher.InvokeAsync(System.Windows.Application.Current?.Dispatcher, cancellationToken, action, DispatcherPriority.Send).GetAwaiter().GetResult();

    /// <summary>
    /// Carries the service, domain and scenario from one readiness check into ResolveTarget.
    /// </summary>
    private sealed record ReadyState(AssetService Service, string Domain, string ActiveScenario);
}
