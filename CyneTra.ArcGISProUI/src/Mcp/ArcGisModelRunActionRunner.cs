/*
 * Exposes the "model.runExisting" action by reading ArcGIS Pro and AquaTwin host state on the WPF
 * UI dispatcher and turning it into availability, preview and run results. Availability and
 * Preview both build a host context that either gives a reason it is unavailable or holds an
 * approval target. Run takes the target from a prepared preview, reserves a job slot for it,
 * captures the context again on the UI thread, asks the execution authorization to start against
 * that fresh target, and only then calls the native observed run. Job bookkeeping for reservation,
 * finalization, status and cancel lives in one shared ModelRunHostJobCore that every call on this
 * instance uses.
 */
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.Domain.Model;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.ModelModule;

namespace CyneTra.ArcGISProUI.Mcp;

internal sealed class ArcGisModelRunActionRunner : IModelRunActionRunner
{
    /// <summary>
    /// Framework state id that CaptureContext reads right after asking MainModule to set the
    /// eligibility state; the context is available only while this state is present.
    /// </summary>
    private const string RibbonEligibilityState = "CyneTra_IsDigitalTwinEligible";
    /// <summary>
    /// The delegates give the job core each observation's completion, a mapped snapshot for status
    /// reporting, and a way to mark the current ArcGIS project dirty.
    /// </summary>
    private readonly ModelRunHostJobCore<ModelRunObservationHandle> _jobs = new(
        static observation => observation.Completion,
        static observation => ToHostSnapshot(observation.Snapshot()),
        static () => Project.Current.SetDirty(true),
        256,
        "model.runExisting",
        nameof(ArcGisModelRunActionRunner));

    /// <summary>
    /// Runs CaptureContext on the application dispatcher with no cancellation. Any exception,
    /// including a missing dispatcher or host failure, becomes an Unavailable result with a fixed
    /// reason instead of propagating.
    /// </summary>
    public CapabilityAvailability GetAvailability()
    {
        try
        {
            return ArcGisUiDispatcher.Invoke(
                System.Windows.Application.Current?.Dispatcher,
                CancellationToken.None,
                () => CaptureContext().Availability,
                DispatcherPriority.Normal);
        }
        catch
        {
            return CapabilityAvailability.Unavailable(
                "Model Run readiness could not be evaluated from the current ArcGIS host state.");
        }
    }

    /// <summary>
    /// Resolves the current approval target without starting anything; a successful result carries
    /// it in a ModelRunActionPreview, which Run later takes as its prepared preview.
    /// </summary>
    public ActionResult Preview(ModelRunActionRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);

        try
        {
            var context = ArcGisUiDispatcher.Invoke(
                System.Windows.Application.Current?.Dispatcher,
                request.CancellationToken,
                CaptureContext,
                DispatcherPriority.Normal);
            // An unavailable context keeps its own reason; the generic text is used only when that
            // reason is null.
            if (!context.Availability.IsAvailable || context.Target is null)
            {
                return ActionResult.NotReady(
                    "model.runExisting",
                    context.Availability.UnavailableReason
                        ?? "Model Run is unavailable in the current ArcGIS project.",
                    null);
            }

            return ActionResult.Success(
                "model.runExisting",
                nameof(ArcGisModelRunActionRunner),
                new ModelRunActionPreview { AuthorizationTarget = context.Target },
                "The active model Run target was resolved from current ArcGIS state.");
        }
        catch (OperationCanceledException) when (request.CancellationToken.IsCancellationRequested)
        {
            throw;
        }
        // ArcGIS Pro uygulama/thread/framework çağrı sınırıdır.
        catch
        {
            return ActionResult.NotReady(
                "model.runExisting",
                "Model Run preview could not safely resolve the current ArcGIS target.",
                null);
        }
    }

    /// <summary>
    /// Validates its inputs, reserves a job slot, launches on the UI thread, and then either
    /// releases the slot and returns a rejection or returns a launched result built from the slot.
    /// </summary>
    public ActionResult Run(
        ModelRunActionRequest request,
        ModelRunActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart,
        ActionJobContext jobContext)
    {
        ArgumentNullException.ThrowIfNull(request);
        ArgumentNullException.ThrowIfNull(preparedPreview);
        ArgumentNullException.ThrowIfNull(executionStart);
        ArgumentNullException.ThrowIfNull(jobContext);

        // Reservation is keyed by the action id and the previewed target; when it fails, the job
        // core's busy result is returned and nothing is dispatched.
        if (!_jobs.TryReserve(
                jobContext.ActionId,
                preparedPreview.AuthorizationTarget,
                out var jobSlot,
                out var busyResult))
        {
            return busyResult!;
        }

        ModelRunUiLaunchOutcome uiOutcome;
        try
        {
            uiOutcome = ArcGisUiDispatcher.Invoke(
                System.Windows.Application.Current?.Dispatcher,
                jobContext.LaunchCancellationToken,
                () => LaunchOnUiThread(jobSlot, executionStart),
                DispatcherPriority.Normal);
        }
        catch (OperationCanceledException)
            when (jobContext.LaunchCancellationToken.IsCancellationRequested)
        {
            // Before native acceptance, no run exists, so the slot is dropped and the cancellation
            // is rethrown. After acceptance, a native run is already going, so the fault is
            // recorded on the slot and the launch is treated as accepted to keep the run
            // trackable.
            if (!jobSlot.NativeLaunchAccepted)
            {
                _jobs.RemoveIfEmpty(jobSlot);
                throw;
            }

            _jobs.ContainPostAcceptFault(
                jobSlot,
                "modelRunLaunchFinalizationFailed",
                "Model Run launch finalization failed after native acceptance.");
            uiOutcome = ModelRunUiLaunchOutcome.Accepted();
        }
        // ArcGIS Pro uygulama/thread çağrı sınırıdır.
        catch
        {
            // Same split as the cancellation path: a dispatch failure before native acceptance
            // frees the slot and reports NotReady, while one after acceptance is contained in the
            // slot.
            if (!jobSlot.NativeLaunchAccepted)
            {
                _jobs.RemoveIfEmpty(jobSlot);
                return ActionResult.NotReady(
                    "model.runExisting",
                    "Model Run could not be invoked on the ArcGIS UI thread.",
                    new { arcGisUiDispatchFailed = false });
            }

            _jobs.ContainPostAcceptFault(
                jobSlot,
                "modelRunLaunchFinalizationFailed",
                "Model Run launch finalization failed after native acceptance.");
            uiOutcome = ModelRunUiLaunchOutcome.Accepted();
        }

        // Rejections from the UI step cover an unavailable context, a refused execution start, a
        // failed native call or a native rejection; each frees the slot before its result is
        // returned.
        if (!uiOutcome.NativeLaunchAccepted)
        {
            _jobs.RemoveIfEmpty(jobSlot);
            return uiOutcome.Result!;
        }

        return _jobs.CreateLaunchedResult(jobSlot, jobContext);
    }

    /// <summary>
    /// Status lookup is delegated to the job core by action id alone.
    /// </summary>
    public ActionResult GetStatus(ActionStatusRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        return _jobs.GetStatus(request.ActionId);
    }

    /// <summary>
    /// Cancellation is delegated to the job core by action id alone.
    /// </summary>
    public ActionResult Cancel(ActionCancelRequest request)
    {
        ArgumentNullException.ThrowIfNull(request);
        return _jobs.Cancel(request.ActionId);
    }

    /// <summary>
    /// Runs on the UI dispatcher. It captures the context again because host state can change
    /// between Preview and Run, so the authorization is checked against the target as it is at
    /// launch time.
    /// </summary>
    private ModelRunUiLaunchOutcome LaunchOnUiThread(
        ModelRunHostJobSlot<ModelRunObservationHandle> state,
        ExecutionStartAuthorization executionStart)
    {
        var context = CaptureContext();
        if (!context.Availability.IsAvailable || context.Target is null)
        {
            return ModelRunUiLaunchOutcome.Rejected(ActionResult.NotReady(
                "model.runExisting",
                context.Availability.UnavailableReason
                    ?? "Model Run is unavailable in the current ArcGIS project.",
                new { modelRunUnavailableAtExecution = false }));
        }

        // The authorization's failure text is bounded to 512 characters; when it is blank, the
        // fixed message about a changed target is used.
        if (!executionStart.TryStart(context.Target, out var executionFailure))
        {
            return ModelRunUiLaunchOutcome.Rejected(ActionResult.NotReady(
                "model.runExisting",
                ModelRunHostText.Bound(
                    executionFailure,
                    "The approved Model Run target changed before execution."),
                new { staleExecutionContext = false }));
        }

        var presentation = ModelRunTerminalPresentation.ProductionPanel;
        ModelRunLaunchResult launchResult;
        try
        {
            // An exception here means no launch result exists, so the slot is never finalized and
            // the rejection lets Run free it.
            launchResult = ModelModule.ModelModule.RunModelObserved(presentation);
        }
        // CyneTra native orkestratör; Run başlatma çağrı sınırı.
        catch
        {
            return ModelRunUiLaunchOutcome.Rejected(ActionResult.NotReady(
                "model.runExisting",
                "The native model Run invocation failed before returning a launch result.",
                new { nativeRunInvocationFailed = false }));
        }

        // The job core records acceptance, the observation handle or the rejection code and
        // summary on the slot; the flag it returns decides the outcome.
        var finalization = _jobs.FinalizeNativeReturn(
            state,
            launchResult.Accepted,
            launchResult.Observation,
            launchResult.Rejection?.ReasonCode,
            launchResult.Rejection?.Summary);
        return finalization.NativeLaunchAccepted
            ? ModelRunUiLaunchOutcome.Accepted()
            : ModelRunUiLaunchOutcome.Rejected(_jobs.CreateRejectedResult(finalization));
    }

    /// <summary>
    /// Checks host prerequisites in a fixed order and returns the first missing one as the reason.
    /// Every caller runs it through the UI dispatcher.
    /// </summary>
    private static ModelRunHostContext CaptureContext()
    {
        var project = Project.Current;
        if (project is null)
        {
            return ModelRunHostContext.Unavailable("Model Run requires an active ArcGIS Pro project.");
        }

        var appInfo = AppService.GetInstance()?.AppInfo;
        if (appInfo is null)
        {
            return ModelRunHostContext.Unavailable("Model Run requires active AquaTwin application license state.");
        }

        var assetService = AssetService.GetInstance();
        var assetRegistration = assetService?.AssetRegInfo;
        if (assetService is null || assetRegistration is null)
        {
            return ModelRunHostContext.Unavailable("Model Run requires active AquaTwin asset registration state.");
        }

        var projectService = ProjectService.GetInstance();
        if (projectService is null)
        {
            return ModelRunHostContext.Unavailable("Model Run requires the active AquaTwin project service.");
        }

        var modelService = ModelService.GetInstance();
        if (modelService is null)
        {
            return ModelRunHostContext.Unavailable("Model Run requires the active AquaTwin model service.");
        }

        // Only Water, Sewer and Storm categories map to a domain; any other category makes Model
        // Run unavailable.
        var applicationDomain = ResolveDomainAndWorkflow(assetRegistration.AssetCategory);
        if (applicationDomain is null)
        {
            return ModelRunHostContext.Unavailable("Model Run supports only Water, Sewer, and Storm projects.");
        }

        var projectKey = projectService.GetProjectKey();
        // A null project URI becomes empty, which then fails the identity check below.
        var projectUri = project.URI?.ToString() ?? string.Empty;
        var projectDisplayName = ModelRunHostText.ProjectDisplayName(projectUri, projectKey);
        if (string.IsNullOrWhiteSpace(projectKey)
            || string.IsNullOrWhiteSpace(projectUri)
            || string.IsNullOrWhiteSpace(projectDisplayName))
        {
            return ModelRunHostContext.Unavailable("Model Run requires a stable, reportable active project identity.");
        }

        // A blank active scenario becomes "Base"; a path-like scenario is replaced by "Current
        // scenario"; the result is trimmed and cut to 256 characters.
        var scenario = ModelRunHostText.Display(
            string.IsNullOrWhiteSpace(assetRegistration.ActiveScenario)
                ? "Base"
                : assetRegistration.ActiveScenario,
            "Current scenario");
        // The eligibility state must be refreshed before it is read, or the check could see a
        // value from an earlier project.
        MainModule.SetDigitalTWinEligibleState();
        var ribbonEligible = FrameworkApplication.State.Contains(RibbonEligibilityState);
        if (!ribbonEligible)
        {
            return ModelRunHostContext.Unavailable(
                "The native AquaTwin Run ribbon command is not eligible in the current project.");
        }

        // The target records the context revisions of the project, asset, asset registration and
        // model services as they are at capture time, together with the hashed project identity.
        return ModelRunHostContext.Available(new ModelRunApprovalTarget
        {
            ProjectIdentityHash = ModelRunHostText.HashIdentity(projectUri, projectKey),
            ProjectDisplayName = projectDisplayName,
            ProjectServiceRevision = projectService.ContextRevision,
            AssetServiceRevision = assetService.ContextRevision,
            AssetRegInfoRevision = assetRegistration.ContextRevision,
            ModelServiceRevision = modelService.ContextRevision,
            Scenario = scenario,
            Domain = applicationDomain.Value.Domain,
            Workflow = applicationDomain.Value.Workflow,
            RibbonEligible = true,
        });
    }

    /// <summary>
    /// Sewer and Storm share the "swmm" workflow but keep distinct domains.
    /// </summary>
    private static (string Domain, string Workflow)? ResolveDomainAndWorkflow(
        AssetCategory category) => category switch
    {
        AssetCategory.Water => ("water", "water"),
        AssetCategory.Sewer => ("sewer", "swmm"),
        AssetCategory.Storm => ("storm", "swmm"),
        _ => null,
    };

    /// <summary>
    /// Copies each native snapshot field into the host snapshot type that the job core reports.
    /// </summary>
    private static ModelRunHostObservationSnapshot ToHostSnapshot(
        ModelRunObservationSnapshot snapshot) => new()
    {
        GenerationId = snapshot.GenerationId,
        NativeLifecycle = snapshot.NativeLifecycle,
        Domain = snapshot.Domain,
        Scenario = snapshot.Scenario,
        StartedAtUtc = snapshot.StartedAtUtc,
        TerminalAtUtc = snapshot.TerminalAtUtc,
        ProgressPercentage = snapshot.ProgressPercentage,
        ProgressMessage = snapshot.ProgressMessage,
        ProgressStatus = snapshot.ProgressStatus,
        NativeResult = snapshot.NativeResult,
        NativeCancelled = snapshot.NativeCancelled,
        CompletedWithWarning = snapshot.CompletedWithWarning,
        TerminalFailureSummary = snapshot.TerminalFailureSummary,
        TerminalSummary = snapshot.TerminalSummary,
    };

    /// <summary>
    /// Result of the UI launch step: Accepted carries no result, and Rejected carries the NotReady
    /// result that Run returns.
    /// </summary>
    private sealed record ModelRunUiLaunchOutcome(
        bool NativeLaunchAccepted,
        ActionResult? Result)
    {
        internal static ModelRunUiLaunchOutcome Accepted() =>
            new(true, null);

        internal static ModelRunUiLaunchOutcome Rejected(ActionResult result) =>
            new(false, result);
    }

    /// <summary>
    /// Available always pairs a target with an available status; Unavailable pairs the reason with
    /// a null target.
    /// </summary>
    private sealed record ModelRunHostContext(
        CapabilityAvailability Availability,
        ModelRunApprovalTarget? Target)
    {
        internal static ModelRunHostContext Available(
            ModelRunApprovalTarget target) => new(
            CapabilityAvailability.Available(),
            target);

        internal static ModelRunHostContext Unavailable(string reason) => new(
            CapabilityAvailability.Unavailable(reason),
            null);
    }

    /// <summary>
    /// Text helpers that keep approval and display fields short and free of path-like content.
    /// </summary>
    private static class ModelRunHostText
    {
        // Model Run display/approval alanlarına çift ucu bounded metin kontratı.
        private const int MaximumTextLength = 512;

        /// <summary>
        /// Tries the URI first and then the key, returning the first non-blank file name without
        /// its extension. For example, "C:\Projects\City.aprx" gives "City". An exception on one
        /// source moves on to the next, and empty is returned when neither gives a name.
        /// </summary>
        internal static string ProjectDisplayName(string projectUri, string projectKey)
        {
            foreach (var source in new[] { projectUri, projectKey })
            {
                try
                {
                    var candidate = Path.GetFileNameWithoutExtension(source);
                    if (!string.IsNullOrWhiteSpace(candidate))
                    {
                        return Display(candidate, string.Empty);
                    }
                }
                // Malformed ArcGIS project URI/key değerleri display parse sınırıdır.
                catch
                {
                }
            }

            return string.Empty;
        }

        /// <summary>
        /// Trims and upper-cases both parts and joins them with a newline, so identities that
        /// differ only in case or surrounding whitespace hash the same. The result is the
        /// 64-character hex form of the SHA-256 digest.
        /// </summary>
        internal static string HashIdentity(string projectUri, string projectKey)
        {
            var identity = string.Join(
                "\n",
                projectUri.Trim().ToUpperInvariant(),
                projectKey.Trim().ToUpperInvariant());
            return Convert.ToHexString(System.Security.Cryptography.SHA256.HashData(
                System.Text.Encoding.UTF8.GetBytes(identity)));
        }

        /// <summary>
        /// A path-like value is replaced by the fallback before bounding, and the limit here is 256
        /// instead of 512.
        /// </summary>
        internal static string Display(string value, string fallback) => Bound(
            IsPathLike(value) ? fallback : value,
            fallback,
            256);

        /// <summary>
        /// Blank input yields the fallback untrimmed, and the fallback is bounded as well. A
        /// 600-character value is trimmed and then cut to its first 512 characters.
        /// </summary>
        internal static string Bound(
            string value,
            string fallback,
            int maximumLength = MaximumTextLength)
        {
            var candidate = string.IsNullOrWhiteSpace(value) ? fallback : value.Trim();
            return candidate.Length <= maximumLength
                ? candidate
                : candidate[..maximumLength];
        }

        /// <summary>
        /// Any backslash, forward slash or case-insensitive "file:" marks a value as path-like;
        /// blank values never do.
        /// </summary>
        private static bool IsPathLike(string value)
        {
            if (string.IsNullOrWhiteSpace(value))
            {
                return false;
            }

            return value.Contains('\\')
                || value.Contains('/')
                || value.Contains("file:", StringComparison.OrdinalIgnoreCase);
        }
    }
}
