/*
 * Connects host interaction requests to the Water Profile Graph WinForms dialog inside ArcGIS Pro.
 * Open either attaches to a dialog the surface resolver already knows or builds, initializes and
 * registers a new one under a prefixed GUID id. Later calls look the form up by that id, first in
 * the resolver and then in the local dictionary. They then run the work on the WPF dispatcher and
 * block until it finishes. The two dictionaries are shared state guarded by one lock, and their
 * entries are dropped when the form closes. Every reply carries a session snapshot rebuilt from
 * the form's current semantic state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using ArcGIS.Desktop.Mapping;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.Water;
using CyneTra.AssetModule;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Serves a single capability on the ArcGIS host; every result it builds is tagged with the same
/// capability id literal, and the adapter name is passed as a literal string.
/// </summary>
internal sealed class ArcGisWaterProfileGraphInteractionAdapter : IHostInteractionAdapter
{
    /// <summary>
    /// Starts every newly created interaction id and is also handed to the resolver when attaching,
    /// so attached and created sessions share one id namespace.
    /// </summary>
    private const string InteractionPrefix = "waterProfileGraph:";
    /// <summary>
    /// Consulted before the local dictionary in every lookup, so a form registered there wins over
    /// a locally tracked one.
    /// </summary>
    private readonly ArcGisMcpVisibleSurfaceResolver _surfaceResolver;

    /// <summary>
    /// Uses the static Shared resolver, so adapters built this way see the same registered forms.
    /// </summary>
    public ArcGisWaterProfileGraphInteractionAdapter()
        : this(ArcGisMcpVisibleSurfaceResolver.Shared)
    {
    }

    /// <summary>
    /// Guards both dictionaries. They are read on the caller's thread (CanHandleInteraction,
    /// TryGetForm) and written on the UI thread (Open, RemoveForm, export), so every access takes
    /// this lock.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Keys are trimmed interaction ids compared ordinally, so " abc " finds "abc" but "ABC" does
    /// not.
    /// </summary>
    private readonly Dictionary<string, frmAssetGraphProfile> _forms = new(StringComparer.Ordinal);
    /// <summary>
    /// Holds the path of the most recent image export per interaction, so later snapshots can
    /// report it as lastExportPath; the entry lives until RemoveForm runs for that id.
    /// </summary>
    private readonly Dictionary<string, string> _lastExportPaths = new(StringComparer.Ordinal);

    internal ArcGisWaterProfileGraphInteractionAdapter(
        ArcGisMcpVisibleSurfaceResolver surfaceResolver)
    {
        _surfaceResolver = surfaceResolver ?? throw new ArgumentNullException(nameof(surfaceResolver));
    }

    /// <summary>
    /// The capability id must match exactly, while the host kind ignores case, so "ArcGIS" and
    /// "arcgis" are both accepted.
    /// </summary>
    public bool CanOpen(string capabilityId, string hostKind)
    {
        return string.Equals(capabilityId, "asset.water.profileGraph.dialog.session", StringComparison.Ordinal)
            && string.Equals(hostKind, "arcgis", StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// Checks the resolver first and then the local dictionary. Unlike TryGetForm, the local check
    /// here only tests for the key and does not look at IsDisposed.
    /// </summary>
    public bool CanHandleInteraction(string interactionId)
    {
        if (_surfaceResolver.TryGetRegisteredForm(NormalizeInteractionId(interactionId), out var form)
            && form is frmAssetGraphProfile)
        {
            return true;
        }

        lock (_gate)
        {
            return _forms.ContainsKey(NormalizeInteractionId(interactionId));
        }
    }

    /// <summary>
    /// Runs the whole open sequence on the UI thread and blocks the calling thread until it
    /// completes.
    /// </summary>
    public HostInteractionResult Open(HostInteractionOpenRequest request)
    {
        if (!CanOpen(request.CapabilityId, request.HostKind))
        {
            return HostInteractionResult.NotSupported(request.CapabilityId);
        }

        return RunAsyncOnUiThread(request.CancellationToken, () => OpenOnUiThreadAsync(request));
    }

    /// <summary>
    /// Requests descriptions, so this snapshot includes value schemas and command descriptions that
    /// SetElement and command replies leave out.
    /// </summary>
    public HostInteractionResult GetState(HostInteractionStateRequest request)
    {
        if (!TryGetForm(request.InteractionId, out var form))
        {
            return HostInteractionResult.NotSupported("asset.water.profileGraph.dialog.session");
        }

        return RunOnUiThread(request.CancellationToken, () => HostInteractionResult.Success(
            "asset.water.profileGraph.dialog.session",
            "ArcGisWaterProfileGraphInteractionAdapter",
            CreateSession(request.InteractionId, form, null, includeDescriptions: true)));
    }

    /// <summary>
    /// Only "parameter" and "checkedAssetIds" can be written, which matches the two value elements
    /// CreateSession marks as enabled.
    /// </summary>
    public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
    {
        if (!TryGetForm(request.InteractionId, out var form))
        {
            return HostInteractionResult.NotSupported("asset.water.profileGraph.dialog.session");
        }

        return RunOnUiThread(request.CancellationToken, () =>
        {
            try
            {
                switch (request.ElementId)
                {
                    case "parameter":
                        form.SetSemanticParameter(
                            WaterProfileGraphInteractionArguments.ReadParameterValue(request.Value));
                        break;
                    case "checkedAssetIds":
                        form.SetSemanticCheckedAssetIds(
                            WaterProfileGraphInteractionArguments.ReadCheckedAssetIds(request.Value));
                        break;
                    default:
                        var unsupportedElementMessage =
                            $"Unsupported Water Profile Graph dialog element '{request.ElementId}'.";
                        var validationException = new InvalidOperationException(unsupportedElementMessage);
                        // Attaches the structured validation error under its type key so the catch
                        // below can read it back into the InvalidRequest result.
                        validationException.Data[typeof(ArgumentValidationError)] =
                            WaterProfileGraphInteractionArguments.DescribeUnknownElement(
                                request.ElementId,
                                command: false,
                                unsupportedElementMessage);
                        throw validationException;
                }

                return HostInteractionResult.Success(
                    "asset.water.profileGraph.dialog.session",
                    "ArcGisWaterProfileGraphInteractionAdapter",
                    CreateSession(request.InteractionId, form),
                    "Water Profile Graph dialog element was updated.");
            }
            catch (InvalidOperationException exception)
            {
                // Any InvalidOperationException from the argument readers, the form setters or the
                // unknown-element branch ends here. The `as` cast yields null when the exception
                // carries no validation error.
                return HostInteractionResult.InvalidRequest(
                    "asset.water.profileGraph.dialog.session",
                    exception.Message,
                    exception.Data[typeof(ArgumentValidationError)] as ArgumentValidationError);
            }
        });
    }

    public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
    {
        if (!TryGetForm(request.InteractionId, out var form))
        {
            return HostInteractionResult.NotSupported("asset.water.profileGraph.dialog.session");
        }

        // Close is handled synchronously and does not go through the authorization guard that the
        // other commands use.
        if (string.Equals(request.ElementId, "close", StringComparison.Ordinal))
        {
            return RunOnUiThread(request.CancellationToken, () =>
            {
                var interactionId = NormalizeInteractionId(request.InteractionId);
                // The form is closed before it is unregistered and removed. Its FormClosed handler
                // also calls RemoveForm, and removing an id a second time has no effect.
                form.Close();
                _surfaceResolver.UnregisterInteraction(interactionId);
                RemoveForm(interactionId);
                return HostInteractionResult.Success(
                    "asset.water.profileGraph.dialog.session",
                    "ArcGisWaterProfileGraphInteractionAdapter",
                    new { interactionId, closed = true },
                    "Water Profile Graph dialog was closed.");
            });
        }

        return RunAsyncOnUiThread(request.CancellationToken, async () =>
        {
            try
            {
                // The guard receives a fresh snapshot of the session; a non-null result means the
                // start was refused and is returned unchanged.
                var authorizationFailure = HostInteractionExecutionGuard.RequireAuthorizedStart(
                    request,
                    CreateSession(request.InteractionId, form));
                if (authorizationFailure is not null)
                {
                    return authorizationFailure;
                }

                if (string.Equals(request.ElementId, "findPath", StringComparison.Ordinal))
                {
                    // ConfigureAwait(true) keeps the continuation on the UI thread, which the
                    // following CreateSession call needs because it reads the form.
                    var foundPath = await form.RunSemanticFindPathAsync(
                            WaterProfileGraphInteractionArguments.ReadFindPathStart(request.Arguments),
                            WaterProfileGraphInteractionArguments.ReadFindPathEnd(request.Arguments))
                        .ConfigureAwait(true);
                    if (!foundPath)
                    {
                        // Returns NotReady with the current session rather than failing, so the
                        // caller can still see the dialog's state after a path search that found
                        // nothing.
                        return HostInteractionResult.NotReady(
                            "asset.water.profileGraph.dialog.session",
                            "Water Profile Graph Find Path did not find a connected path or the model output was not ready.",
                            CreateSession(request.InteractionId, form));
                    }

                    return HostInteractionResult.Success(
                        "asset.water.profileGraph.dialog.session",
                        "ArcGisWaterProfileGraphInteractionAdapter",
                        CreateSession(request.InteractionId, form),
                        "Water Profile Graph Find Path command completed.");
                }

                if (string.Equals(request.ElementId, "exportImage", StringComparison.Ordinal))
                {
                    // The form returns the path it actually wrote. That path is stored so later
                    // snapshots report it, and it is also echoed in this reply with a PNG content
                    // type.
                    var filePath = form.ExportSemanticImage(
                        WaterProfileGraphInteractionArguments.ReadExportPath(request.Arguments));
                    lock (_gate)
                    {
                        _lastExportPaths[NormalizeInteractionId(request.InteractionId)] = filePath;
                    }

                    return HostInteractionResult.Success(
                        "asset.water.profileGraph.dialog.session",
                        "ArcGisWaterProfileGraphInteractionAdapter",
                        new
                        {
                            session = CreateSession(request.InteractionId, form),
                            filePath,
                            contentType = "image/png"
                        },
                        "Water Profile Graph image was exported.");
                }

                // An unknown command is turned into InvalidRequest directly instead of thrown,
                // unlike the unknown-element case in SetElement.
                var unsupportedMessage = $"Unsupported Water Profile Graph command '{request.ElementId}'.";
                return HostInteractionResult.InvalidRequest(
                    "asset.water.profileGraph.dialog.session",
                    unsupportedMessage,
                    WaterProfileGraphInteractionArguments.DescribeUnknownElement(
                        request.ElementId,
                        command: true,
                        unsupportedMessage));
            }
            catch (InvalidOperationException exception)
            {
                return HostInteractionResult.InvalidRequest(
                    "asset.water.profileGraph.dialog.session",
                    exception.Message,
                    exception.Data[typeof(ArgumentValidationError)] as ArgumentValidationError);
            }
            catch (Exception exception)
            {
                // Any other failure, such as an export or path error that is not an
                // InvalidOperationException, is reported as NotReady with the exception message
                // appended.
                return HostInteractionResult.NotReady(
                    "asset.water.profileGraph.dialog.session",
                    "Water Profile Graph command failed. " + exception.Message);
            }
        });
    }

    private async Task<HostInteractionResult> OpenOnUiThreadAsync(
        HostInteractionOpenRequest request)
    {
        try
        {
            // Tries to reattach to a dialog the resolver already tracks, matched by surface id or
            // semantic key, before creating anything new.
            var semanticKey = WaterProfileGraphInteractionArguments.ReadSemanticKey(request.Arguments);
            var attached = _surfaceResolver.TryAttachExisting<frmAssetGraphProfile>(
                "asset.water.profileGraph.dialog.session",
                "assetGraphProfile",
                WaterProfileGraphInteractionArguments.ReadSurfaceId(request.Arguments),
                semanticKey,
                InteractionPrefix);
            if (attached is not null)
            {
                // Ties the local entry's lifetime to the attached form, so closing it by hand also
                // removes its id from both dictionaries.
                attached.Form.FormClosed += (_, _) => RemoveForm(attached.InteractionId);
                lock (_gate)
                {
                    _forms[attached.InteractionId] = attached.Form;
                }

                // Brings the existing graph forward instead of opening a second window.
                GraphWorkspaceService.ActivateGraph(attached.Form);

                return HostInteractionResult.Success(
                    request.CapabilityId,
                    "ArcGisWaterProfileGraphInteractionAdapter",
                    CreateSession(
                        attached.InteractionId,
                        attached.Form,
                        attached.ValidationMessages,
                        includeDescriptions: true),
                    "Attached to existing Water Profile Graph dialog.");
            }

            // All arguments are read before the map selection changes or a form is created. An
            // invalid argument therefore becomes InvalidRequest without side effects.
            var openAssetIds = WaterProfileGraphInteractionArguments.ReadOpenAssetIds(request.Arguments);
            var startJunctionId = WaterProfileGraphInteractionArguments.ReadStartJunctionId(request.Arguments);
            var endJunctionId = WaterProfileGraphInteractionArguments.ReadEndJunctionId(request.Arguments);
            var parameter = WaterProfileGraphInteractionArguments.ReadOpenParameter(request.Arguments);
            if (openAssetIds.Count > 0)
            {
                // Replaces the current map selection (SelectionCombinationMethod.New) with the
                // explicit asset ids, and only does so when some were given.
                await AssetModule.AssetModule.AddAssetListSelection(
                        0,
                        openAssetIds,
                        SelectionCombinationMethod.New)
                    .ConfigureAwait(true);
            }
            var form = new frmAssetGraphProfile();
            var initialized = await form.InitSemanticAsync(openAssetIds, parameter).ConfigureAwait(true);
            if (!initialized)
            {
                // A form that failed to initialize has not been shown or registered, so disposing
                // it here leaves no tracked state behind.
                form.Dispose();
                return HostInteractionResult.NotReady(
                    request.CapabilityId,
                    "Water Profile Graph dialog could not be initialized. Check model output and selected or explicit junction IDs.");
            }

            // The path search runs only when both junction ids are present; a start or end id on
            // its own is ignored.
            if (!string.IsNullOrWhiteSpace(startJunctionId) && !string.IsNullOrWhiteSpace(endJunctionId))
            {
                var findPathSucceeded = await form.RunSemanticFindPathAsync(startJunctionId, endJunctionId)
                    .ConfigureAwait(true);
                if (!findPathSucceeded)
                {
                    // A failed path search also disposes the unregistered form and reports
                    // NotReady, so a half-configured dialog is never opened.
                    form.Dispose();
                    return HostInteractionResult.NotReady(
                        request.CapabilityId,
                        "Water Profile Graph Find Path did not find a connected path or the model output was not ready.");
                }

                // When a parameter was given, it is applied again after the path run.
                if (!string.IsNullOrWhiteSpace(parameter))
                {
                    form.SetSemanticParameter(parameter);
                }
            }

            // The "N" format gives 32 hex digits without hyphens, so ids look like
            // "waterProfileGraph:" followed by 32 characters.
            var interactionId = InteractionPrefix + Guid.NewGuid().ToString("N");
            // The close handler is attached before the form is shown, so a close at any later
            // point still clears its entries.
            form.FormClosed += (_, _) => RemoveForm(interactionId);
            GraphWorkspaceService.OpenGraph(form, null);
            _surfaceResolver.RegisterInteraction(interactionId, form);
            lock (_gate)
            {
                _forms[interactionId] = form;
            }
            return HostInteractionResult.Success(
                request.CapabilityId,
                "ArcGisWaterProfileGraphInteractionAdapter",
                CreateSession(interactionId, form, null, includeDescriptions: true),
                "Water Profile Graph dialog was opened through the ArcGIS host.");
        }
        catch (InvalidOperationException exception)
        {
            return HostInteractionResult.InvalidRequest(
                request.CapabilityId,
                exception.Message,
                exception.Data[typeof(ArgumentValidationError)] as ArgumentValidationError);
        }
        catch (Exception exception)
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                "Water Profile Graph dialog failed to open. " + exception.Message);
        }
    }

    /// <summary>
    /// Reads the form's semantic state, so it must run on the UI thread; every caller invokes it
    /// inside a dispatcher lambda. Without descriptions, schemas and command descriptions are left
    /// null to keep replies small.
    /// </summary>
    private HostInteractionSession CreateSession(
        string interactionId,
        frmAssetGraphProfile form,
        IReadOnlyList<HostInteractionValidationMessage> validationMessages = null,
        bool includeDescriptions = false)
    {
        var state = form.ReadSemanticState();
        // Normalizes the id so the session always reports the trimmed form, whatever the request
        // sent.
        var normalizedInteractionId = NormalizeInteractionId(interactionId);
        string lastExportPath;
        lock (_gate)
        {
            _lastExportPaths.TryGetValue(normalizedInteractionId, out lastExportPath);
        }

        // Builds eight value elements and three commands. Only checkedAssetIds and parameter are
        // enabled, matching what SetElement accepts. lastExportPath falls back to an empty string
        // when nothing has been exported.
        return new HostInteractionSession
        {
            InteractionId = normalizedInteractionId,
            CapabilityId = "asset.water.profileGraph.dialog.session",
            HostKind = "arcgis",
            ValidationMessages = validationMessages ?? Array.Empty<HostInteractionValidationMessage>(),
            Elements = new HostInteractionElement[]
            {
                CreateValueElement("assetIds", "Asset IDs", state.AssetIds, false, false),
                CreateValueElement("checkedAssetIds", "Checked Asset IDs", state.CheckedAssetIds, true, includeDescriptions),
                CreateValueElement("availableParameters", "Available Parameters", state.AvailableParameters, false, false),
                CreateValueElement("parameter", "Parameter", state.Parameter, true, includeDescriptions),
                CreateValueElement("startJunctionId", "Start Junction ID", state.StartJunctionId, false, false),
                CreateValueElement("endJunctionId", "End Junction ID", state.EndJunctionId, false, false),
                CreateValueElement("timeStep", "Time Step", state.TimeStep, false, false),
                CreateValueElement("lastExportPath", "Last Export Path", lastExportPath ?? string.Empty, false, false),
                CreateCommandElement("findPath", "Find Path", "assist", includeDescriptions),
                CreateCommandElement("exportImage", "Export Image", "execute", includeDescriptions),
                CreateCommandElement("close", "Close", "view", includeDescriptions)
            }
        };
    }

    /// <summary>
    /// Mode follows isEnabled: enabled elements become "assist" and disabled ones "view". A schema
    /// is attached only when descriptions are requested.
    /// </summary>
    private static HostInteractionElement CreateValueElement(
        string elementId,
        string displayName,
        object value,
        bool isEnabled = true,
        bool includeDescriptions = false)
    {
        return new HostInteractionElement
        {
            ElementId = elementId,
            DisplayName = displayName,
            ElementType = "semanticUi",
            Mode = isEnabled ? "assist" : "view",
            IsEnabled = isEnabled,
            IsVisible = true,
            Value = value,
            SetValueSchema = includeDescriptions
                ? WaterProfileGraphInteractionArguments.GetValueSchema(elementId)
                : null
        };
    }

    /// <summary>
    /// Command elements are always enabled and visible, and each supports only "invoke"; the caller
    /// picks the mode.
    /// </summary>
    private static HostInteractionElement CreateCommandElement(
        string elementId,
        string displayName,
        string mode,
        bool includeDescriptions)
    {
        return new HostInteractionElement
        {
            ElementId = elementId,
            DisplayName = displayName,
            ElementType = "semanticUi",
            Mode = mode,
            IsEnabled = true,
            IsVisible = true,
            SupportedCommands = new[] { "invoke" },
            CommandDescriptions = includeDescriptions
                ? WaterProfileGraphInteractionArguments.DescribeCommand(elementId)
                : null
        };
    }

    /// <summary>
    /// A resolver registration wins without a disposed check. The local fallback rejects disposed
    /// forms, and on failure the form is set to null.
    /// </summary>
    private bool TryGetForm(string interactionId, out frmAssetGraphProfile form)
    {
        if (_surfaceResolver.TryGetRegisteredForm(
                NormalizeInteractionId(interactionId),
                out var registeredForm)
            && registeredForm is frmAssetGraphProfile registeredWaterProfileForm)
        {
            form = registeredWaterProfileForm;
            return true;
        }

        lock (_gate)
        {
            if (_forms.TryGetValue(NormalizeInteractionId(interactionId), out form) && !form.IsDisposed)
            {
                return true;
            }
        }

        form = null;
        return false;
    }

    /// <summary>
    /// Clears both the form and its last export path under one lock, so a snapshot never sees one
    /// without the other. The id is normalized, so callers may pass it untrimmed.
    /// </summary>
    private void RemoveForm(string interactionId)
    {
        lock (_gate)
        {
            var normalizedInteractionId = NormalizeInteractionId(interactionId);
            _forms.Remove(normalizedInteractionId);
            _lastExportPaths.Remove(normalizedInteractionId);
        }
    }

    private static T RunOnUiThread<T>(CancellationToken cancellationToken, Func<T> action)
    {
        // The dispatcher is null when no WPF Application is running, and it is passed on as is.
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        return ArcGisUiDispatcher.Invoke(
            dispatcher,
            cancellationToken,
            action,
            System.Windows.Threading.DispatcherPriority.Normal);
    }

    private static T RunAsyncOnUiThread<T>(CancellationToken cancellationToken, Func<Task<T>> action)
    {
        var dispatcher = System.Windows.Application.Current?.Dispatcher;
        // Blocks on the task with GetAwaiter().GetResult(), so an exception from the action is
        // rethrown as itself rather than wrapped in an AggregateException.
        return ArcGisUiDispatcher.InvokeAsync(
                dispatcher,
                cancellationToken,
                action,
                System.Windows.Threading.DispatcherPriority.Normal)
            .GetAwaiter()
            .GetResult();
    }

    private static string NormalizeInteractionId(string interactionId)
    {
        // Null becomes an empty string and surrounding whitespace is trimmed, while case is kept.
        return interactionId?.Trim() ?? string.Empty;
    }
}
