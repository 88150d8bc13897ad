/*
 * Lets a host-interaction layer open, read, edit and close the water Time Series graph form inside
 * ArcGIS. Open either attaches to a form the surface resolver already knows or builds and
 * initializes a new one, then records it under an interaction id. Later calls find the form by
 * that id, checking the shared resolver first and then this adapter's own lock-guarded dictionary.
 * Each read or change of a form runs on the WPF dispatcher through RunOnUiThread. FormClosed
 * handlers and the close command remove dictionary entries, and every response reports the form's
 * state as a fixed list of semantic elements.
 */
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.Water;
using CyneTra.AssetModule;
using CyneTra.Application;
using CyneTra.Core.Info;
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

namespace CyneTra.ArcGISProUI.Mcp
{
    internal sealed class ArcGisWaterTimeSeriesGraphInteractionAdapter : IHostInteractionAdapter
    {
        /// <summary>
        /// Starts every id that Open creates for a new form, and is also passed to the resolver
        /// when attaching to an existing form.
        /// </summary>
        private const string InteractionPrefix = "waterTimeSeriesGraph:";
        private const string OpenCapabilityId = "asset.water.timeSeriesGraph.dialog.session";
        /// <summary>
        /// Guards _forms, which is touched both by callers on other threads and by FormClosed
        /// handlers that run on the UI thread.
        /// </summary>
        private readonly object _gate = new();
        /// <summary>
        /// Keys are normalized interaction ids compared ordinally, so ids are case-sensitive;
        /// entries are removed on FormClosed and by the close command.
        /// </summary>
        private readonly Dictionary<string, frmAssetGraph> _forms = new(StringComparer.Ordinal);
        private readonly ArcGisMcpVisibleSurfaceResolver _surfaceResolver;

        /// <summary>
        /// Uses the shared resolver, so forms registered by other code that uses Shared can be
        /// found here too.
        /// </summary>
        public ArcGisWaterTimeSeriesGraphInteractionAdapter()
            : this(ArcGisMcpVisibleSurfaceResolver.Shared)
        {
        }

        internal ArcGisWaterTimeSeriesGraphInteractionAdapter(ArcGisMcpVisibleSurfaceResolver surfaceResolver)
        {
            _surfaceResolver = surfaceResolver ?? throw new ArgumentNullException(nameof(surfaceResolver));
        }

        /// <summary>
        /// The checks run in order and the first failure wins: no asset data, then a non-water
        /// project, then no model info. Any exception becomes Unavailable with its message
        /// appended, so readiness problems are reported rather than thrown.
        /// </summary>
        public static CapabilityAvailability GetAvailability()
        {
            try
            {
                var assetService = AssetService.GetInstance();
                var assetRegInfo = assetService?.AssetRegInfo;
                if (assetService is null || assetRegInfo is null)
                    return CapabilityAvailability.Unavailable("Asset project data is not available.");
                if (assetRegInfo.IsWater() is false)
                    return CapabilityAvailability.Unavailable("Water Time Series graph requires an active water project.");
                if (ModelService.GetInstance().ModelInfo is null)
                    return CapabilityAvailability.Unavailable("Water model data is not available.");

                return CapabilityAvailability.Available();
            }
            catch (Exception ex)
            {
                return CapabilityAvailability.Unavailable($"Water Time Series graph readiness could not be evaluated. {ex.Message}");
            }
        }

        /// <summary>
        /// The capability id must match exactly, while the host kind ignores case, so "ArcGIS"
        /// passes; a null host kind fails.
        /// </summary>
        public bool CanOpen(string capabilityId, string? hostKind)
        {
            return string.Equals(capabilityId, OpenCapabilityId, StringComparison.Ordinal)
                   && string.Equals(hostKind, "arcgis", StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// A resolver surface of another form type does not count, and the lookup then falls back
        /// to this adapter's dictionary.
        /// </summary>
        public bool CanHandleInteraction(string interactionId)
        {
            if (_surfaceResolver.TryGetRegisteredForm(NormalizeInteractionId(interactionId), out var surface)
                && surface is frmAssetGraph)
            {
                return true;
            }

            lock (_gate)
            {
                return _forms.ContainsKey(NormalizeInteractionId(interactionId));
            }
        }

        /// <summary>
        /// Unsupported requests are rejected here, before any work is sent to the UI thread.
        /// </summary>
        public HostInteractionResult Open(HostInteractionOpenRequest request)
        {
            if (CanOpen(request.CapabilityId, request.HostKind) is false)
                return HostInteractionResult.NotSupported(request.CapabilityId);

            return RunOnUiThread(
                request.CancellationToken,
                () => OpenOnUiThread(request));
        }

        /// <summary>
        /// State requests include value schemas and command descriptions, unlike the session
        /// returned after a SetElement.
        /// </summary>
        public HostInteractionResult GetState(HostInteractionStateRequest request)
        {
            if (TryGetForm(request.InteractionId, out var form) is false || form is null)
                return HostInteractionResult.NotSupported(OpenCapabilityId);

            return RunOnUiThread(
                request.CancellationToken,
                () => HostInteractionResult.Success(
                    OpenCapabilityId,
                    "ArcGisWaterTimeSeriesGraphInteractionAdapter",
                    CreateSession(request.InteractionId, form, includeDescriptions: true)));
        }

        /// <summary>
        /// Only InvalidOperationException, raised by ApplyElement or the argument readers, is
        /// turned into an invalid-request result; other exception types are not caught here.
        /// </summary>
        public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
        {
            if (TryGetForm(request.InteractionId, out var form) is false || form is null)
                return HostInteractionResult.NotSupported(OpenCapabilityId);

            return RunOnUiThread(
                request.CancellationToken,
                () =>
                {
                    try
                    {
                        ApplyElement(form, request.ElementId, request.Value);
                        return HostInteractionResult.Success(
                            OpenCapabilityId,
                            "ArcGisWaterTimeSeriesGraphInteractionAdapter",
                            CreateSession(request.InteractionId, form),
                            "Water Time Series graph dialog element was updated.");
                    }
                    catch (InvalidOperationException ex)
                    {
                        // The validation detail travels in the exception's Data under the error
                        // type as key; when it is absent, the "as" cast yields null.
                        return HostInteractionResult.InvalidRequest(
                            OpenCapabilityId,
                            ex.Message,
                            ex.Data[typeof(AquaTwinAPI.ApiSurface.Arguments.ArgumentValidationError)] as AquaTwinAPI.ApiSurface.Arguments.ArgumentValidationError);
                    }
                });
        }

        public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
        {
            if (TryGetForm(request.InteractionId, out var form) is false || form is null)
                return HostInteractionResult.NotSupported(OpenCapabilityId);

            // Only the exact id "close" is accepted, and it is checked before dispatching so that
            // an unknown command never touches the UI thread.
            if (string.Equals(request.ElementId, "close", StringComparison.Ordinal) is false)
            {
                var message = $"Unsupported Water Time Series graph command '{request.ElementId}'.";
                return HostInteractionResult.InvalidRequest(
                    OpenCapabilityId,
                    message,
                    WaterTimeSeriesGraphInteractionArguments.DescribeUnknownElement(request.ElementId, true, message));
            }

            return RunOnUiThread(
                request.CancellationToken,
                () =>
                {
                    // The form is closed first, then the id is unregistered and removed from the
                    // dictionary. The FormClosed handler also calls RemoveForm, and removing a
                    // missing key does nothing, so the second removal is harmless.
                    var interactionId = NormalizeInteractionId(request.InteractionId);
                    form.Close();
                    _surfaceResolver.UnregisterInteraction(interactionId);
                    RemoveForm(interactionId);

                    return HostInteractionResult.Success(
                        OpenCapabilityId,
                        "ArcGisWaterTimeSeriesGraphInteractionAdapter",
                        new { InteractionId = interactionId, Closed = true },
                        "Water Time Series graph dialog was closed.");
                });
        }

        private HostInteractionResult OpenOnUiThread(HostInteractionOpenRequest request)
        {
            try
            {
                // The semantic key and the surface id from the arguments let the resolver match a
                // graph that is already open.
                var key = WaterTimeSeriesGraphInteractionArguments.ReadSemanticKey(request.Arguments);
                var attached = _surfaceResolver.TryAttachExisting<frmAssetGraph>(
                    OpenCapabilityId,
                    "assetGraph",
                    WaterTimeSeriesGraphInteractionArguments.ReadSurfaceId(request.Arguments),
                    key,
                    InteractionPrefix);

                // An attached form is tracked under the resolver's interaction id and brought
                // forward with ActivateGraph instead of being opened again.
                if (attached is not null)
                {
                    attached.Form.FormClosed += (_, _) => RemoveForm(attached.InteractionId);
                    lock (_gate)
                    {
                        _forms[attached.InteractionId] = attached.Form;
                    }

                    GraphWorkspaceService.ActivateGraph(attached.Form);
                    return HostInteractionResult.Success(
                        request.CapabilityId,
                        "ArcGisWaterTimeSeriesGraphInteractionAdapter",
                        CreateSession(attached.InteractionId, attached.Form, attached.ValidationMessages, includeDescriptions: true),
                        "Attached to existing Water Time Series graph dialog.");
                }

                // CreateGraphInfo can throw InvalidOperationException for bad arguments, which the
                // catch below reports as an invalid request.
                var graphInfo = WaterTimeSeriesGraphInteractionArguments.CreateGraphInfo(request.Arguments);

                var form = new frmAssetGraph();
                var initialized = form.Init(graphInfo);
                // When Init fails, the form is disposed so no half-built window remains, and the
                // caller gets NotReady instead of an id.
                if (initialized is false)
                {
                    form.Dispose();
                    return HostInteractionResult.NotReady(
                        request.CapabilityId,
                        "Water Time Series graph dialog could not be initialized.");
                }

                // The "N" format gives 32 hex digits with no hyphens, so the id is the prefix
                // followed by those digits.
                var interactionId = InteractionPrefix + Guid.NewGuid().ToString("N");
                // The handler is attached before the graph is shown, so a close at any later point
                // drops the dictionary entry.
                form.FormClosed += (_, _) => RemoveForm(interactionId);
                GraphWorkspaceService.OpenGraph(form);
                // The form is registered both with the resolver and in the dictionary; TryGetForm
                // checks the resolver first.
                _surfaceResolver.RegisterInteraction(interactionId, form);
                lock (_gate)
                {
                    _forms[interactionId] = form;
                }

                return HostInteractionResult.Success(
                    request.CapabilityId,
                    "ArcGisWaterTimeSeriesGraphInteractionAdapter",
                    CreateSession(interactionId, form, includeDescriptions: true),
                    "Water Time Series graph dialog was opened through the ArcGIS host.");
            }
            catch (InvalidOperationException ex)
            {
                return HostInteractionResult.InvalidRequest(
                    request.CapabilityId,
                    ex.Message,
                    ex.Data[typeof(AquaTwinAPI.ApiSurface.Arguments.ArgumentValidationError)] as AquaTwinAPI.ApiSurface.Arguments.ArgumentValidationError);
            }
            catch (Exception ex)
            {
                return HostInteractionResult.NotReady(
                    request.CapabilityId,
                    $"Water Time Series graph dialog failed to open. {ex.Message}");
            }
        }

        /// <summary>
        /// Reads the dialog state once and builds ten elements in a fixed order. Six are read-only,
        /// with mode "view" and disabled. The three settable values and the close command carry
        /// schemas or descriptions only when includeDescriptions is true. The interaction id is
        /// normalized here as well, so callers may pass it untrimmed.
        /// </summary>
        private static HostInteractionSession CreateSession(
            string interactionId,
            frmAssetGraph form,
            IReadOnlyList<HostInteractionValidationMessage>? validationMessages = null,
            bool includeDescriptions = false)
        {
            var state = form.ReadWaterTimeSeriesGraphDialogState();
            return new HostInteractionSession
            {
                InteractionId = NormalizeInteractionId(interactionId),
                CapabilityId = OpenCapabilityId,
                HostKind = "arcgis",
                ValidationMessages = validationMessages ?? Array.Empty<HostInteractionValidationMessage>(),
                Elements = new[]
                {
                    CreateValueElement("assetType", "Asset Type", state.AssetType, isEnabled: false, includeDescriptions: false),
                    CreateValueElement("assetId", "Asset ID", state.AssetId, isEnabled: false, includeDescriptions: false),
                    CreateValueElement("title", "Dialog Title", state.Title, isEnabled: false, includeDescriptions: false),
                    CreateValueElement("currentScenario", "Current Scenario", state.CurrentScenario, isEnabled: false, includeDescriptions: false),
                    CreateValueElement("availableParameters", "Available Parameters", state.AvailableParameters, isEnabled: false, includeDescriptions: false),
                    CreateValueElement("parameter", "Parameter", state.Parameter, includeDescriptions: includeDescriptions),
                    CreateValueElement("availableScenarios", "Available Scenarios", state.AvailableScenarios, isEnabled: false, includeDescriptions: false),
                    CreateValueElement("checkedScenarios", "Checked Scenarios", state.CheckedScenarios, includeDescriptions: includeDescriptions),
                    CreateValueElement("otherNetworkElements", "Other Network Elements", state.OtherNetworkElements, includeDescriptions: includeDescriptions),
                    CreateCommandElement("close", "Close", includeDescriptions: includeDescriptions)
                }
            };
        }

        /// <summary>
        /// The mode follows isEnabled: "assist" for settable elements and "view" for read-only
        /// ones. Schemas come from the arguments helper by element id.
        /// </summary>
        private static HostInteractionElement CreateValueElement(
            string elementId,
            string displayName,
            object? value,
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
                SetValueSchema = includeDescriptions ? WaterTimeSeriesGraphInteractionArguments.GetValueSchema(elementId) : null
            };
        }

        /// <summary>
        /// Commands are enabled but use mode "view", and "invoke" is their only verb, which matches
        /// how InvokeElement handles close.
        /// </summary>
        private static HostInteractionElement CreateCommandElement(
            string elementId,
            string displayName,
            bool includeDescriptions)
        {
            return new HostInteractionElement
            {
                ElementId = elementId,
                DisplayName = displayName,
                ElementType = "semanticUi",
                Mode = "view",
                IsEnabled = true,
                IsVisible = true,
                SupportedCommands = new[] { "invoke" },
                CommandDescriptions = includeDescriptions
                    ? WaterTimeSeriesGraphInteractionArguments.DescribeCommand(elementId)
                    : null
            };
        }

        /// <summary>
        /// Each settable element id maps to one form setter, with the JSON value parsed by the
        /// matching reader first. Any other id throws InvalidOperationException carrying a
        /// validation error in its Data. Callers unpack that error into the result. This call
        /// passes false where InvokeElement passes true.
        /// </summary>
        private static void ApplyElement(frmAssetGraph form, string elementId, JsonElement value)
        {
            switch (elementId)
            {
                case "parameter":
                    form.SetWaterTimeSeriesGraphParameter(
                        WaterTimeSeriesGraphInteractionArguments.ReadParameterValue(value));
                    break;
                case "checkedScenarios":
                    form.SetWaterTimeSeriesGraphCheckedScenarios(
                        WaterTimeSeriesGraphInteractionArguments.ReadCheckedScenarios(value));
                    break;
                case "otherNetworkElements":
                    form.SetWaterTimeSeriesGraphOtherNetworkElements(
                        WaterTimeSeriesGraphInteractionArguments.ReadOtherNetworkElements(value));
                    break;
                default:
                    {
                        var message = $"Unsupported Water Time Series graph dialog element '{elementId}'.";
                        var exception = new InvalidOperationException(message);
                        exception.Data[typeof(AquaTwinAPI.ApiSurface.Arguments.ArgumentValidationError)] =
                            WaterTimeSeriesGraphInteractionArguments.DescribeUnknownElement(
                                elementId,
                                false,
                                message);
                        throw exception;
                    }
            }
        }

        /// <summary>
        /// A resolver hit wins. A dictionary entry is used only if its form is not disposed, and a
        /// disposed entry is left in place rather than removed here.
        /// </summary>
        private bool TryGetForm(string interactionId, out frmAssetGraph? form)
        {
            if (_surfaceResolver.TryGetRegisteredForm(NormalizeInteractionId(interactionId), out var surface)
                && surface is frmAssetGraph registeredForm)
            {
                form = registeredForm;
                return true;
            }

            lock (_gate)
            {
                if (_forms.TryGetValue(NormalizeInteractionId(interactionId), out form)
                    && form.IsDisposed is false)
                {
                    return true;
                }
            }

            form = null;
            return false;
        }

        /// <summary>
        /// The id is normalized so that trimmed and untrimmed forms reach the same key.
        /// </summary>
        private void RemoveForm(string interactionId)
        {
            lock (_gate)
            {
                _forms.Remove(NormalizeInteractionId(interactionId));
            }
        }

        /// <summary>
        /// Runs the action through ArcGisUiDispatcher at Normal priority with the current WPF
        /// application's dispatcher, or null when there is no application, and returns the action's
        /// result.
        /// </summary>
        private static T RunOnUiThread<T>(
            CancellationToken cancellationToken,
            Func<T> action)
        {
            return ArcGisUiDispatcher.Invoke(System.Windows.Application.Current?.Dispatcher, cancellationToken, action, DispatcherPriority.Normal);
        }

        /// <summary>
        /// " waterTimeSeriesGraph:ab12 " becomes "waterTimeSeriesGraph:ab12", and null becomes an
        /// empty string, which matches no id that Open creates for a new form.
        /// </summary>
        private static string NormalizeInteractionId(string? interactionId)
        {
            return interactionId?.Trim() ?? string.Empty;
        }
    }
}
