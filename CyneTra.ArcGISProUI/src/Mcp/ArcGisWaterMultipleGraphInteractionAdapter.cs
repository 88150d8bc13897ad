/*
 * Drives water Multiple Graph dialogs for remote callers through interaction IDs. Open either
 * attaches to a dialog the surface resolver already sees, or builds and initializes a new one,
 * then records it in the adapter's own map. Later calls find the dialog through the resolver's
 * registrations first and the map second. Every dialog access is marshalled onto the WPF
 * dispatcher. The two dictionaries, which those calls and the FormClosed handlers share, are
 * guarded by one lock. Each response carries a fresh session snapshot of the dialog's semantic
 * state plus the last image path exported for that ID.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.Water;
using CyneTra.AssetModule;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Exposes one water Multiple Graph dialog (frmAssetGraphMultiple) per interaction ID: it attaches
/// to a visible graph or creates one for explicit or currently selected assets, sets the asset
/// type, checked assets, parameter and absolute-value setting, exports the chart and closes it.
/// </summary>
internal sealed class ArcGisWaterMultipleGraphInteractionAdapter : IHostInteractionAdapter
{
    /// <summary>
    /// New interactions get this prefix followed by a GUID with no dashes, i.e. 32 hex digits. The
    /// prefix is also passed when attaching to an existing dialog.
    /// </summary>
    private const string InteractionPrefix = "waterMultipleGraph:";
    private const string CapabilityId = WaterMultipleGraphInteractionCapabilityProvider.CapabilityId;
    private const string AdapterName = nameof(ArcGisWaterMultipleGraphInteractionAdapter);
    private readonly ArcGisMcpVisibleSurfaceResolver _surfaceResolver;
    /// <summary>
    /// Guards _forms and _lastExportPaths, which are read and written from dispatcher callbacks and
    /// from FormClosed handlers.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Maps interaction ID to dialog, keyed by trimmed ID with ordinal comparison, so IDs that
    /// differ only in case are distinct.
    /// </summary>
    private readonly Dictionary<string, frmAssetGraphMultiple> _forms = new(StringComparer.Ordinal);
    /// <summary>
    /// Holds the path returned by the latest exportImage for each interaction; it is removed
    /// together with the dialog entry.
    /// </summary>
    private readonly Dictionary<string, string> _lastExportPaths = new(StringComparer.Ordinal);

    internal ArcGisWaterMultipleGraphInteractionAdapter(ArcGisMcpVisibleSurfaceResolver surfaceResolver)
    {
        _surfaceResolver = surfaceResolver ?? throw new ArgumentNullException(nameof(surfaceResolver));
    }

    /// <summary>
    /// The host kind match ignores case, so ArcGIS or ARCGIS qualify, while the capability ID must
    /// match exactly.
    /// </summary>
    public bool CanOpen(string capabilityId, string hostKind)
        => string.Equals(capabilityId, CapabilityId, StringComparison.Ordinal)
           && string.Equals(hostKind, "arcgis", StringComparison.OrdinalIgnoreCase);

    /// <summary>
    /// An interaction counts as handled only while its dialog can be found; entries in the local
    /// map must also not be disposed.
    /// </summary>
    public bool CanHandleInteraction(string interactionId) => TryGetForm(interactionId, out _);

    public HostInteractionResult Open(HostInteractionOpenRequest request)
    {
        if (!CanOpen(request.CapabilityId, request.HostKind))
        {
            return HostInteractionResult.NotSupported(request.CapabilityId);
        }

        // The open work runs asynchronously on the UI thread, while the calling thread blocks
        // until its result is ready.
        return RunAsyncOnUiThread(request.CancellationToken, () => OpenOnUiThreadAsync(request));
    }

    public HostInteractionResult GetState(HostInteractionStateRequest request)
    {
        if (!TryGetForm(request.InteractionId, out var form))
        {
            return HostInteractionResult.NotSupported(CapabilityId);
        }

        // GetState includes value schemas and command descriptions, unlike the session returned
        // after a change.
        return RunOnUiThread(request.CancellationToken, () => HostInteractionResult.Success(
            CapabilityId, AdapterName, CreateSession(request.InteractionId, form, null, includeDescriptions: true)));
    }

    public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
    {
        if (!TryGetForm(request.InteractionId, out var form))
        {
            return HostInteractionResult.NotSupported(CapabilityId);
        }

        // Each element update goes through the dialog's semantic setters on the UI thread. Only
        // assetType is asynchronous; it is awaited with ConfigureAwait(true) so the continuation
        // resumes on the dispatcher before the session is read.
        return RunAsyncOnUiThread(request.CancellationToken, async () =>
        {
            try
            {
                switch (request.ElementId)
                {
                    case "assetType":
                        await form.SetSemanticAssetTypeAsync(WaterMultipleGraphInteractionArguments.ReadAssetTypeValue(request.Value)).ConfigureAwait(true);
                        break;
                    case "checkedAssetIds":
                        form.SetSemanticCheckedAssetIds(WaterMultipleGraphInteractionArguments.ReadCheckedAssetIds(request.Value));
                        break;
                    case "parameter":
                        form.SetSemanticParameter(WaterMultipleGraphInteractionArguments.ReadParameterValue(request.Value));
                        break;
                    case "absoluteValue":
                        form.SetSemanticAbsoluteValue(WaterMultipleGraphInteractionArguments.ReadAbsoluteValue(request.Value));
                        break;
                    default:
                        // An unknown element ID is answered as an invalid request carrying the
                        // description DescribeUnknownElement builds, rather than as an exception.
                        var message = $"Unsupported Water Multiple Graph dialog element '{request.ElementId}'.";
                        return HostInteractionResult.InvalidRequest(CapabilityId, message,
                            WaterMultipleGraphInteractionArguments.DescribeUnknownElement(request.ElementId, false, message));
                }

                return HostInteractionResult.Success(CapabilityId, AdapterName, CreateSession(request.InteractionId, form),
                    "Water Multiple Graph dialog element was updated.");
            }
            catch (InvalidOperationException exception)
            {
                // Invalid values raised by the argument readers or the setters come back as
                // invalid requests, with any ArgumentValidationError taken from the exception's
                // Data under its type key. Other exception types are not caught here.
                return HostInteractionResult.InvalidRequest(CapabilityId, exception.Message,
                    exception.Data[typeof(ArgumentValidationError)] as ArgumentValidationError);
            }
        });
    }

    public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
    {
        if (!TryGetForm(request.InteractionId, out var form))
        {
            return HostInteractionResult.NotSupported(CapabilityId);
        }

        // Close takes no arguments and is handled before the authorization step that export uses.
        if (string.Equals(request.ElementId, "close", StringComparison.Ordinal))
        {
            return RunOnUiThread(request.CancellationToken, () =>
            {
                // The trimmed ID is used for unregistering and removal, so an ID sent with stray
                // spaces still clears the right entries. The FormClosed handler also removes the
                // entry, so removal can run twice, which Dictionary.Remove tolerates.
                var interactionId = NormalizeInteractionId(request.InteractionId);
                form.Close();
                _surfaceResolver.UnregisterInteraction(interactionId);
                RemoveForm(interactionId);
                return HostInteractionResult.Success(CapabilityId, AdapterName, new { interactionId, closed = true },
                    "Water Multiple Graph dialog was closed.");
            });
        }

        // Besides close, exportImage is the only command; anything else is rejected before the UI
        // thread is used.
        if (!string.Equals(request.ElementId, "exportImage", StringComparison.Ordinal))
        {
            var message = $"Unsupported Water Multiple Graph command '{request.ElementId}'.";
            return HostInteractionResult.InvalidRequest(CapabilityId, message,
                WaterMultipleGraphInteractionArguments.DescribeUnknownElement(request.ElementId, true, message));
        }

        return RunOnUiThread(request.CancellationToken, () =>
        {
            try
            {
                // Authorization is checked against the current dialog state before the file is
                // written.
                var authorizationFailure = HostInteractionExecutionGuard.RequireAuthorizedStart(request, CreateSession(request.InteractionId, form));
                if (authorizationFailure is not null)
                {
                    return authorizationFailure;
                }

                // The path the dialog returns, not the requested argument, is what gets stored and
                // reported.
                var filePath = form.ExportSemanticImage(WaterMultipleGraphInteractionArguments.ReadExportPath(request.Arguments));
                lock (_gate)
                {
                    _lastExportPaths[NormalizeInteractionId(request.InteractionId)] = filePath;
                }

                return HostInteractionResult.Success(CapabilityId, AdapterName,
                    new { session = CreateSession(request.InteractionId, form), filePath, contentType = "image/png" },
                    "Water Multiple Graph image was exported.");
            }
            catch (InvalidOperationException exception)
            {
                return HostInteractionResult.InvalidRequest(CapabilityId, exception.Message,
                    exception.Data[typeof(ArgumentValidationError)] as ArgumentValidationError);
            }
            catch (Exception exception)
            {
                // Any other failure, such as a file system error, is reported as not ready with
                // the exception message.
                return HostInteractionResult.NotReady(CapabilityId, "Water Multiple Graph image export failed. " + exception.Message);
            }
        });
    }

    /// <summary>
    /// Attaching is tried first, so a visible dialog matching the requested surface ID or semantic
    /// key is reused instead of a second one being opened.
    /// </summary>
    private async Task<HostInteractionResult> OpenOnUiThreadAsync(HostInteractionOpenRequest request)
    {
        try
        {
            var attached = _surfaceResolver.TryAttachExisting<frmAssetGraphMultiple>(
                CapabilityId,
                "assetGraphMultiple",
                WaterMultipleGraphInteractionArguments.ReadSurfaceId(request.Arguments),
                WaterMultipleGraphInteractionArguments.ReadSemanticKey(request.Arguments),
                InteractionPrefix);
            if (attached is not null)
            {
                // Attached dialogs keep the interaction ID the resolver returns. Unlike new
                // dialogs, they are not passed to RegisterInteraction here and are only recorded
                // in the local map.
                attached.Form.FormClosed += (_, _) => RemoveForm(attached.InteractionId);
                lock (_gate)
                {
                    _forms[attached.InteractionId] = attached.Form;
                }

                // Brings the existing graph forward instead of opening it again.
                GraphWorkspaceService.ActivateGraph(attached.Form);
                return HostInteractionResult.Success(request.CapabilityId, AdapterName,
                    CreateSession(attached.InteractionId, attached.Form, attached.ValidationMessages, includeDescriptions: true),
                    "Attached to existing Water Multiple Graph dialog.");
            }

            // The asset type is parsed before the IDs and the current selection are read; empty
            // IDs leave the graph to load the current selection of that type.
            var assetType = WaterMultipleGraphInteractionArguments.ReadOpenAssetType(request.Arguments);
            var form = new frmAssetGraphMultiple();
            var initialized = await form.InitSemanticAsync(
                assetType,
                WaterMultipleGraphInteractionArguments.ReadOpenAssetIds(request.Arguments),
                WaterMultipleGraphInteractionArguments.ReadOpenParameter(request.Arguments),
                WaterMultipleGraphInteractionArguments.ReadOpenAbsoluteValue(request.Arguments)).ConfigureAwait(true);
            // A failed initialization disposes the dialog before it is shown or registered, so
            // there is nothing left to track.
            if (!initialized)
            {
                form.Dispose();
                return HostInteractionResult.NotReady(request.CapabilityId,
                    "Water Multiple Graph dialog could not be initialized. Check model output and selected or explicit asset IDs.");
            }

            // The ID is created only after initialization succeeds. The closed handler is hooked
            // before OpenGraph shows the dialog, so a close at any later point clears the map
            // entry.
            var interactionId = InteractionPrefix + Guid.NewGuid().ToString("N");
            form.FormClosed += (_, _) => RemoveForm(interactionId);
            GraphWorkspaceService.OpenGraph(form, null);
            _surfaceResolver.RegisterInteraction(interactionId, form);
            lock (_gate)
            {
                _forms[interactionId] = form;
            }

            return HostInteractionResult.Success(request.CapabilityId, AdapterName,
                CreateSession(interactionId, form, null, includeDescriptions: true),
                "Water Multiple Graph dialog was opened through the ArcGIS host.");
        }
        catch (InvalidOperationException exception)
        {
            return HostInteractionResult.InvalidRequest(request.CapabilityId, exception.Message,
                exception.Data[typeof(ArgumentValidationError)] as ArgumentValidationError);
        }
        catch (Exception exception)
        {
            return HostInteractionResult.NotReady(request.CapabilityId, "Water Multiple Graph dialog failed to open. " + exception.Message);
        }
    }

    /// <summary>
    /// Builds the session from a single ReadSemanticState call, so all values reflect the same
    /// moment. Settable values are enabled in assist mode. assetIds, availableParameters and
    /// lastExportPath are view only and never carry a schema. lastExportPath is an empty string
    /// until the first export for this ID.
    /// </summary>
    private HostInteractionSession CreateSession(
        string interactionId,
        frmAssetGraphMultiple form,
        IReadOnlyList<HostInteractionValidationMessage>? validationMessages = null,
        bool includeDescriptions = false)
    {
        var state = form.ReadSemanticState();
        var normalizedInteractionId = NormalizeInteractionId(interactionId);
        string? lastExportPath;
        lock (_gate)
        {
            _lastExportPaths.TryGetValue(normalizedInteractionId, out lastExportPath);
        }

        return new HostInteractionSession
        {
            InteractionId = normalizedInteractionId,
            CapabilityId = CapabilityId,
            HostKind = "arcgis",
            ValidationMessages = validationMessages ?? Array.Empty<HostInteractionValidationMessage>(),
            Elements = new[]
            {
                ValueElement("assetType", "Asset Type", state.AssetType, true, includeDescriptions),
                ValueElement("assetIds", "Asset IDs", state.AssetIds, false, false),
                ValueElement("checkedAssetIds", "Checked Asset IDs", state.CheckedAssetIds, true, includeDescriptions),
                ValueElement("availableParameters", "Available Parameters", state.AvailableParameters, false, false),
                ValueElement("parameter", "Parameter", state.Parameter, true, includeDescriptions),
                ValueElement("absoluteValue", "Absolute Value", state.AbsoluteValue, true, includeDescriptions),
                ValueElement("lastExportPath", "Last Export Path", lastExportPath ?? string.Empty, false, false),
                CommandElement("exportImage", "Export Image", "execute", includeDescriptions),
                CommandElement("close", "Close", "view", includeDescriptions)
            }
        };
    }

    /// <summary>
    /// Mode follows isEnabled: enabled values are assist and disabled ones are view. The schema is
    /// attached only when descriptions are requested.
    /// </summary>
    private static HostInteractionElement ValueElement(string elementId, string displayName, object? value, bool isEnabled, bool includeDescriptions)
        => new()
        {
            ElementId = elementId,
            DisplayName = displayName,
            ElementType = "semanticUi",
            Mode = isEnabled ? "assist" : "view",
            IsEnabled = isEnabled,
            IsVisible = true,
            Value = value,
            SetValueSchema = includeDescriptions ? WaterMultipleGraphInteractionArguments.GetValueSchema(elementId) : null
        };

    /// <summary>
    /// Commands are always enabled and support only invoke. The mode is passed in: execute for
    /// export and view for close.
    /// </summary>
    private static HostInteractionElement CommandElement(string elementId, string displayName, string mode, bool includeDescriptions)
        => new()
        {
            ElementId = elementId,
            DisplayName = displayName,
            ElementType = "semanticUi",
            Mode = mode,
            IsEnabled = true,
            IsVisible = true,
            SupportedCommands = new[] { "invoke" },
            CommandDescriptions = includeDescriptions ? WaterMultipleGraphInteractionArguments.DescribeCommand(elementId) : null
        };

    /// <summary>
    /// The resolver's registrations are checked first; a registered form that is not a Multiple
    /// Graph dialog falls through to the local map. Map entries whose dialog has been disposed
    /// count as missing, but they are not removed here.
    /// </summary>
    private bool TryGetForm(string interactionId, out frmAssetGraphMultiple form)
    {
        if (_surfaceResolver.TryGetRegisteredForm(NormalizeInteractionId(interactionId), out var registeredForm)
            && registeredForm is frmAssetGraphMultiple registeredMultipleForm)
        {
            form = registeredMultipleForm;
            return true;
        }

        lock (_gate)
        {
            if (_forms.TryGetValue(NormalizeInteractionId(interactionId), out form) && !form.IsDisposed)
            {
                return true;
            }
        }

        // null! only satisfies the out parameter; callers must not use form when false is
        // returned.
        form = null!;
        return false;
    }

    private void RemoveForm(string interactionId)
    {
        lock (_gate)
        {
            var normalizedInteractionId = NormalizeInteractionId(interactionId);
            _forms.Remove(normalizedInteractionId);
            _lastExportPaths.Remove(normalizedInteractionId);
        }
    }

    /// <summary>
    /// Runs the action synchronously on the current WPF application's dispatcher at normal
    /// priority. When no application is current, a null dispatcher is handed to ArcGisUiDispatcher
    /// as it is.
    /// </summary>
    private static T RunOnUiThread<T>(CancellationToken cancellationToken, Func<T> action)
        => ArcGisUiDispatcher.Invoke(System.Windows.Application.Current?.Dispatcher, cancellationToken, action, System.Windows.Threading.DispatcherPriority.Normal);

    /// <summary>
    /// Blocks the calling thread until the asynchronous UI work completes, while the work itself
    /// continues on the dispatcher.
    /// </summary>
    private static T RunAsyncOnUiThread<T>(CancellationToken cancellationToken, Func<Task<T>> action)
        => ArcGisUiDispatcher.InvokeAsync(System.Windows.Application.Current?.Dispatcher, cancellationToken, action, System.Windows.Threading.DispatcherPriority.Normal)
            .GetAwaiter().GetResult();

    /// <summary>
    /// A null ID becomes an empty string and surrounding whitespace is trimmed, so "
    /// waterMultipleGraph:abc " matches the key stored as waterMultipleGraph:abc.
    /// </summary>
    private static string NormalizeInteractionId(string interactionId) => interactionId?.Trim() ?? string.Empty;
}
