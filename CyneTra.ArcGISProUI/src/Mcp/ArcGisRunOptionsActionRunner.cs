/*
 * Exposes a single "model.runOptions" capability that previews, reads and updates the active Water
 * model's Run Options through a two-step preview-then-run flow. Every action captures a fresh host
 * snapshot, checks availability, validates the request and builds a preview in Prepare, all inside
 * the injected dispatch delegate. Run rebuilds that preview and requires its confirmation
 * fingerprint to match the one the caller previewed before the execution authorization is started.
 * Updates are applied only in memory and mark the project dirty. Dispatch turns failures into
 * NotReady results that say whether execution had started.
 */
using System.Text;
using System.Text.Json;
using AquaTwinAPI.ApiSurface.Actions;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Authorization;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.Domain.Model;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Info;
using CyneTra.ModelModule;

namespace CyneTra.ArcGISProUI.Mcp;

internal sealed class ArcGisRunOptionsActionRunner : IRunOptionsActionRunner
{
    private const string CapabilityId = "model.runOptions";

    /// <summary>
    /// Produces a new host snapshot on each call, so availability and previews always reflect the
    /// state at the moment of the call.
    /// </summary>
    private readonly Func<RunOptionsHostContext> _capture;
    /// <summary>
    /// Every Preview and Run body is handed to this delegate with the request token; whatever it
    /// returns, or throws, becomes the action's outcome.
    /// </summary>
    private readonly Func<CancellationToken, Func<ActionResult>, ActionResult> _dispatch;

    /// <summary>
    /// Uses CaptureCurrent, which reads the live project, asset and model services.
    /// </summary>
    internal ArcGisRunOptionsActionRunner(
        Func<CancellationToken, Func<ActionResult>, ActionResult> dispatch)
        : this(CaptureCurrent, dispatch)
    {
    }

    internal ArcGisRunOptionsActionRunner(
        Func<RunOptionsHostContext> capture,
        Func<CancellationToken, Func<ActionResult>, ActionResult> dispatch)
    {
        _capture = capture ?? throw new ArgumentNullException(nameof(capture));
        _dispatch = dispatch ?? throw new ArgumentNullException(nameof(dispatch));
    }

    /// <summary>
    /// Any capability ID other than the exact, case-sensitive "model.runOptions" is reported
    /// unavailable, and any exception while capturing the host context also becomes an unavailable
    /// result rather than propagating.
    /// </summary>
    public CapabilityAvailability GetAvailability(string capabilityId)
    {
        if (!string.Equals(capabilityId, CapabilityId, StringComparison.Ordinal))
        {
            return CapabilityAvailability.Unavailable(
                "Unknown Run Options capability.");
        }

        try
        {
            return Availability(_capture());
        }
        catch
        {
            return CapabilityAvailability.Unavailable(
                "Run Options host context could not be evaluated.");
        }
    }

    /// <summary>
    /// Builds a change token of the form host version, then True or False, then the unavailable
    /// reason, joined by "|". Callers can compare tokens to detect any revision, scenario or
    /// availability change; any exception yields the fixed token "unavailable".
    /// </summary>
    public string GetAvailabilityVersion()
    {
        try
        {
            RunOptionsHostContext host = _capture();
            CapabilityAvailability availability = Availability(host);
            return host.Version + "|" +
                   availability.IsAvailable.ToString() + "|" +
                   availability.UnavailableReason;
        }
        catch
        {
            return "unavailable";
        }
    }

    /// <summary>
    /// Preview runs the same preparation as Run but discards the mutation and never touches the
    /// model, so it only validates and reports the preview.
    /// </summary>
    public ActionResult Preview(RunOptionsActionRequest request) => Dispatch(
        request,
        () =>
        {
            ActionResult? error = Prepare(
                request,
                out RunOptionsHostContext host,
                out RunOptionsMutation? _,
                out RunOptionsActionPreview? preview);
            return error ?? ActionResult.Success(
                CapabilityId,
                nameof(ArcGisRunOptionsActionRunner),
                preview,
                "Run Options request validated; no model values or dirty flags were changed.");
        });

    public ActionResult Run(
        RunOptionsActionRequest request,
        RunOptionsActionPreview preparedPreview,
        ExecutionStartAuthorization executionStart)
    {
        ArgumentNullException.ThrowIfNull(preparedPreview);
        ArgumentNullException.ThrowIfNull(executionStart);

        return Dispatch(request, () =>
        {
            ActionResult? error = Prepare(
                request,
                out RunOptionsHostContext host,
                out RunOptionsMutation? mutation,
                out RunOptionsActionPreview? currentPreview);
            if (error is not null)
            {
                return error;
            }

            // The caller's confirmed preview must carry the same fingerprint as one rebuilt from
            // the current context and values; otherwise the model moved on since the preview and
            // nothing is started.
            if (!string.Equals(
                preparedPreview.ConfirmationFingerprint,
                currentPreview!.ConfirmationFingerprint,
                StringComparison.Ordinal))
            {
                return ActionResult.NotReady(
                    CapabilityId,
                    "The active Run Options context or values changed; preview again.");
            }

            // This is the last cancellation point; after TryStart succeeds the work continues, and
            // Dispatch no longer rethrows cancellation.
            request.CancellationToken.ThrowIfCancellationRequested();
            if (!executionStart.TryStart(
                    ((AquaTwinAPI.ApiSurface.Authorization.IExecutionAuthorizationTarget)currentPreview).GetAuthorizationTarget(),
                    out string reason))
            {
                return ActionResult.NotReady(
                    CapabilityId,
                    reason);
            }

            // A read still goes through authorization but returns the current section values and
            // dirty state without calling Apply.
            if (string.Equals(request.Operation, "read", StringComparison.Ordinal))
            {
                return ActionResult.Success(
                    CapabilityId,
                    nameof(ArcGisRunOptionsActionRunner),
                    new
                    {
                        operation = "read",
                        scenarioName = host.Registry!.ActiveScenario,
                        values = RunOptionsService.Read(
                            host.Model!,
                            request.Section!),
                        dirty = host.IsDirty()
                    },
                    "Current in-memory Run Options; no values or dirty flags changed.");
            }

            // Apply receives MarkDirty so the dirty flags are set only through the host context
            // captured for this run.
            RunOptionsUpdateResult updateResult;
            try
            {
                updateResult = RunOptionsService.Apply(
                    mutation!,
                    host.MarkDirty);
            }
            catch (Exception)
            {
                // Apply failures are not rolled back, so the result reports the section as it
                // reads now and the current dirty state so the caller can decide how to retry.
                return ActionResult.NotReady(
                    CapabilityId,
                    "Native Run Options application failed. Inspect the observed current section before retrying; rollback is not guaranteed.",
                    new
                    {
                        finalState = true,
                        rolledBack = false,
                        scenarioName = host.Registry!.ActiveScenario,
                        section = request.Section,
                        currentValues = RunOptionsService.Read(
                            host.Model!,
                            request.Section!),
                        dirty = host.IsDirty()
                    });
            }
            // When Apply reports no change the result says no new mutation was made, but saveState
            // is still reported as unsaved.
            return ActionResult.Success(
                CapabilityId,
                nameof(ArcGisRunOptionsActionRunner),
                new
                {
                    operation = "update",
                    scenarioName = host.Registry!.ActiveScenario,
                    section = updateResult.Section,
                    changed = updateResult.Changed,
                    before = updateResult.Before,
                    after = updateResult.After,
                    saveState = "unsaved",
                    outcome = updateResult.Changed
                        ? "updated in memory, unsaved"
                        : "unchanged; no new mutation"
                },
                updateResult.Changed
                    ? "updated in memory, unsaved"
                    : "unchanged; no new mutation");
        },
        executionStart);
    }

    /// <summary>
    /// Returns null on success with host, mutation and preview filled in, or the NotReady or
    /// InvalidRequest result to return instead. The mutation is produced only for the "update"
    /// operation and stays null for others.
    /// </summary>
    private ActionResult? Prepare(
        RunOptionsActionRequest request,
        out RunOptionsHostContext host,
        out RunOptionsMutation? mutation,
        out RunOptionsActionPreview? preview)
    {
        // Every out parameter gets a default before anything can throw or return early.
        host = null!;
        mutation = null;
        preview = null;
        request.CancellationToken.ThrowIfCancellationRequested();
        host = _capture();
        CapabilityAvailability availability = Availability(host);
        if (!availability.IsAvailable)
        {
            return ActionResult.NotReady(
                CapabilityId,
                availability.UnavailableReason);
        }

        // TryPrepare validates the requested changes against the model; a failure is reported as
        // an argument error at the field's path, for example a Field of "Duration" gives
        // "arguments.changes.Duration", and an empty Field points at "arguments.changes" as a
        // whole.
        if (string.Equals(request.Operation, "update", StringComparison.Ordinal) &&
            !RunOptionsService.TryPrepare(
                host.Model!,
                request.Section,
                request.Changes!,
                out mutation,
                out RunOptionsValidationError validation))
        {
            return ActionResult.InvalidRequest(
                CapabilityId,
                validation.Message,
                new ArgumentValidationError
                {
                    Code = "invalidValue",
                    Path = string.IsNullOrEmpty(validation.Field)
                        ? "arguments.changes"
                        : "arguments.changes." + validation.Field,
                    Expected = validation.Expected,
                    Actual = "supplied native value",
                    Message = validation.Message,
                    Hint = "Use the exact-ID Run Options field metadata and preview the corrected request."
                });
        }

        // The values fingerprint hashes the serialized section values together with the pressure
        // unit and time in seconds, so a later preview differs if any of these changed.
        IReadOnlyDictionary<string, IReadOnlyDictionary<string, object?>> values =
            RunOptionsService.Read(host.Model!, request.Section!);
        preview = new RunOptionsActionPreview
        {
            Request = request,
            ProjectIdentity = host.ProjectIdentity,
            ScenarioName = host.Registry!.ActiveScenario,
            ContextVersion = host.Version,
            ValuesFingerprint = Hash(JsonSerializer.Serialize(new
            {
                values,
                pressureUnit = host.Model!.OptionHydraulic.PUnit,
                timeSeconds = RunOptionsService.ReadTimeSeconds(host.Model!)
            }))
        };
        return null;
    }

    /// <summary>
    /// Cancellation before execution starts is rethrown, so Preview, which passes no authorization,
    /// always propagates it. Any other exception, or any exception after start, becomes NotReady
    /// with executed and rolledBack flags, and the message warns when a started run may be
    /// half-applied.
    /// </summary>
    private ActionResult Dispatch(
        RunOptionsActionRequest request,
        Func<ActionResult> action,
        ExecutionStartAuthorization? executionStart = null)
    {
        request.CancellationToken.ThrowIfCancellationRequested();
        try
        {
            return _dispatch(request.CancellationToken, action);
        }
        catch (OperationCanceledException) when (executionStart?.HasStarted != true)
        {
            throw;
        }
        catch (Exception)
        {
            return ActionResult.NotReady(
                CapabilityId,
                executionStart?.HasStarted == true
                    ? "Run Options execution started but completion could not be established. Read current values before retrying; rollback is not guaranteed."
                    : "Run Options context could not be prepared; no application was started.",
                new
                {
                    executed = executionStart?.HasStarted == true,
                    rolledBack = false
                });
        }
    }

    private static RunOptionsHostContext CaptureCurrent()
    {
        // Missing services are tolerated: a null project gives an empty key, which marks the
        // project as not open, and null revisions count as 0.
        ProjectService project = ProjectService.GetInstance();
        AssetService asset = AssetService.GetInstance();
        ModelService model = ModelService.GetInstance();
        AssetRegInfo? registry = asset?.AssetRegInfo;
        string identityValue = project?.GetProjectKey() ?? "";
        // Version joins the four revisions and the active scenario, e.g. revisions 3, 5, 2 and 7
        // with scenario "Base" give "3|5|2|7|Base", so a change to any of them alters the version.
        return new RunOptionsHostContext
        {
            ProjectOpen = !string.IsNullOrWhiteSpace(identityValue),
            ProjectIdentity = Hash(identityValue),
            Registry = registry,
            Model = model?.ModelInfo,
            WaterLicenseEligible =
                registry?.IsWater() == true &&
                (CyneTra.AssetModule.AssetModule.IsAssetLicenseEligible() ||
                 CyneTra.AssetModule.AssetModule.IsWaterLicenseEligible() ||
                 CyneTra.AssetModule.AssetModule.IsSewerLicenseEligible() ||
                 CyneTra.AssetModule.AssetModule.IsSurgeLicenseEligible()),
            Version = string.Join("|",
                project?.ContextRevision ?? 0L,
                asset?.ContextRevision ?? 0L,
                registry?.ContextRevision ?? 0L,
                model?.ContextRevision ?? 0L,
                registry?.ActiveScenario ?? ""),
            IsDirty = () => asset?.IsDigitalTwinDirty ?? false,
            MarkDirty = () =>
            {
                // Both the digital-twin dirty flag and the ArcGIS Pro project dirty flag are set,
                // so the in-memory change is seen as unsaved by both.
                asset!.IsDigitalTwinDirty = true;
                ArcGIS.Desktop.Core.Project.Current.SetDirty(true);
            }
        };
    }

    /// <summary>
    /// Checks run in a fixed order and the first failure wins: open project with a registry, Water
    /// asset category, license eligibility, then a loaded model.
    /// </summary>
    private static CapabilityAvailability Availability(RunOptionsHostContext host)
    {
        if (!host.ProjectOpen || host.Registry is null)
        {
            return CapabilityAvailability.Unavailable(
                "An active AquaTwin project is required.");
        }

        if (host.Registry.AssetCategory != CyneTra.Core.Common.AssetCategory.Water)
        {
            return CapabilityAvailability.Unavailable(
                "Run Options require an active Water model.");
        }

        if (!host.WaterLicenseEligible)
        {
            return CapabilityAvailability.Unavailable(
                "Run Options require an eligible AquaTwin license.");
        }

        return host.Model is null
            ? CapabilityAvailability.Unavailable(
                "The current Water model is not loaded.")
            : CapabilityAvailability.Available();
    }

    /// <summary>
    /// SHA-256 of the UTF-8 bytes as uppercase hex, used both to avoid exposing the raw project key
    /// and to fingerprint preview values.
    /// </summary>
    private static string Hash(string value) => Convert.ToHexString(
        System.Security.Cryptography.SHA256.HashData(
            Encoding.UTF8.GetBytes(value)));
}

/// <summary>
/// Immutable snapshot of the host state used by one availability check or action; the dirty
/// delegates default to reporting not dirty and doing nothing.
/// </summary>
internal sealed class RunOptionsHostContext
{
    internal bool ProjectOpen
    {
        get; init;
    }

    internal string ProjectIdentity
    {
        get; init;
    } = "";

    internal AssetRegInfo? Registry
    {
        get; init;
    }

    internal CyneTra.Core.Water.WaterModelInfo? Model
    {
        get; init;
    }

    internal bool WaterLicenseEligible
    {
        get; init;
    }

    internal string Version
    {
        get; init;
    } = "";

    internal Func<bool> IsDirty
    {
        get; init;
    } = () => false;

    internal Action MarkDirty
    {
        get; init;
    } = () => { };
}
