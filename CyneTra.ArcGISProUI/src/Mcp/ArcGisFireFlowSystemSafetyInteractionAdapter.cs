/*
 * Exposes one Fire Flow System Safety dialog per interaction id to a host-neutral interaction
 * protocol: it opens or attaches the dialog, reports its state as a list of semantic elements, and
 * runs its commands. Open either attaches to a dialog that is already visible or opens a new modal
 * one, then records the form both with the surface resolver and in a local dictionary guarded by a
 * lock. GetState and InvokeElement look the form up by trimmed interaction id and do all form work
 * on the WPF UI dispatcher, while the calling thread waits for the result. Closing a dialog
 * through the close command removes it from both the resolver and the dictionary.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;
using CyneTra.ModelModule;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.SecondaryData;
using AquaTwinAPI.Domain.Water;

namespace CyneTra.ArcGISProUI.Mcp
{
    /// <summary>
    /// Adapts the Fire Flow System Safety dialog to the host-neutral interaction lifecycle.
    /// </summary>
    internal sealed class ArcGisFireFlowSystemSafetyInteractionAdapter : IHostInteractionAdapter
    {
        /// <summary>
        /// Compared case-insensitively against the request's host kind in CanOpen, and written into
        /// every session as its host kind.
        /// </summary>
        private const string HostKind = "arcgis";
        /// <summary>
        /// Every interaction id this adapter creates starts with this prefix; it is also passed to
        /// the resolver when attaching to an existing dialog.
        /// </summary>
        private const string InteractionPrefix = "fireFlowSystemSafety:";

        private readonly ArcGisMcpVisibleSurfaceResolver _surfaceResolver;
        private readonly ArcGisModalUiDispatcher _modalUiDispatcher;
        /// <summary>
        /// Guards _forms, which is written from UI-thread callbacks and read from the calling
        /// thread.
        /// </summary>
        private readonly object _gate = new object();
        /// <summary>
        /// Local registry of forms by interaction id, used when the surface resolver no longer
        /// knows an id; ids compare ordinally, so case matters.
        /// </summary>
        private readonly Dictionary<string, frmSystemSafety> _forms =
            new Dictionary<string, frmSystemSafety>(StringComparer.Ordinal);

        /// <summary>
        /// Initializes a new instance of the <see cref="ArcGisFireFlowSystemSafetyInteractionAdapter"/> class.
        /// </summary>
        internal ArcGisFireFlowSystemSafetyInteractionAdapter(
            ArcGisMcpVisibleSurfaceResolver surfaceResolver,
            ArcGisModalUiDispatcher modalUiDispatcher)
        {
            _surfaceResolver = surfaceResolver ?? throw new ArgumentNullException(nameof(surfaceResolver));
            _modalUiDispatcher = modalUiDispatcher ?? throw new ArgumentNullException(nameof(modalUiDispatcher));
        }

        /// <summary>
        /// Returns true when the capability is Fire Flow System Safety on ArcGIS.
        /// </summary>
        public bool CanOpen(string capabilityId, string? hostKind)
        {
            // The capability id must match exactly, but the host kind is case-insensitive:
            // "ArcGIS" passes, while a null host kind fails.
            return string.Equals(capabilityId, "fireFlow.systemSafety.open", StringComparison.Ordinal)
                && string.Equals(hostKind, HostKind, StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Returns true when the interaction id belongs to a Fire Flow System Safety popup.
        /// </summary>
        public bool CanHandleInteraction(string interactionId)
        {
            // The resolver's registration wins; the local dictionary is only a fallback, and here
            // it is checked for the key alone, without looking at whether the form is disposed.
            if (_surfaceResolver.TryGetRegisteredForm(NormalizeInteractionId(interactionId), out var registered) &&
                registered is frmSystemSafety)
            {
                return true;
            }

            lock (_gate)
            {
                return _forms.ContainsKey(NormalizeInteractionId(interactionId));
            }
        }

        /// <summary>
        /// Opens the Fire Flow System Safety popup and tracks it by stable interaction id.
        /// </summary>
        public HostInteractionResult Open(HostInteractionOpenRequest request)
        {
            // The capability check comes before the cancellation check, so an unsupported request
            // returns NotSupported even if it was already cancelled.
            if (!CanOpen(request.CapabilityId, request.HostKind))
            {
                return HostInteractionResult.NotSupported(request.CapabilityId);
            }

            request.CancellationToken.ThrowIfCancellationRequested();
            return OpenFromMcpThread(request);
        }

        /// <summary>
        /// Reads the current state of an existing Fire Flow System Safety popup.
        /// </summary>
        public HostInteractionResult GetState(HostInteractionStateRequest request)
        {
            // An unknown or disposed form yields NotSupported rather than an error, the same as in
            // InvokeElement.
            if (!TryGetForm(request.InteractionId, out var form))
            {
                return HostInteractionResult.NotSupported("fireFlow.systemSafety.open");
            }

            // Descriptions are included here, so state reads carry the full command help, while
            // the snapshots taken by InvokeElement omit it.
            return RunOnUiThread(
                request.CancellationToken,
                () => HostInteractionResult.Success(
                    "fireFlow.systemSafety.open",
                    nameof(ArcGisFireFlowSystemSafetyInteractionAdapter),
                    CreateSession(request.InteractionId, form, includeDescriptions: true)));
        }

        /// <summary>
        /// Returns an invalid-request result because Fire Flow System Safety does not expose
        /// generic settable controls through its semantic element model yet.
        /// </summary>
        public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
        {
            // Every set request is rejected, whatever element it names; only the id is echoed back
            // in the read-only description.
            return HostInteractionResult.InvalidRequest(
                "fireFlow.systemSafety.open",
                "Fire Flow System Safety dialog does not expose settable semantic elements yet.",
                FireFlowSystemSafetyInteractionArguments.DescribeReadOnly(request.ElementId));
        }

        /// <summary>
        /// Invokes a named execute action, such as run calculation, clear results,
        /// or close. The dialog stays attached after non-close commands so agents can
        /// poll progress through the returned session state.
        /// </summary>
        public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
        {
            // The form is resolved on the calling thread; everything after this runs on the UI
            // dispatcher and the caller blocks until it ends.
            if (!TryGetForm(request.InteractionId, out var form))
            {
                return HostInteractionResult.NotSupported("fireFlow.systemSafety.open");
            }

            return RunOnUiThreadAsync(
                request.CancellationToken,
                async () =>
                {
                    try
                    {
                        // Authorization is checked against a fresh session snapshot before any
                        // command runs, including close; a non-null result stops the command here.
                        var authorizationFailure = HostInteractionExecutionGuard.RequireAuthorizedStart(
                            request,
                            CreateSession(request.InteractionId, form));
                        if (authorizationFailure is not null)
                        {
                            return authorizationFailure;
                        }

                        // Close is handled here and never passed to the form's semantic invoke,
                        // because it must also remove the form from both registries.
                        if (string.Equals(
                                request.ElementId,
                                "close",
                                StringComparison.Ordinal))
                        {
                            // The session is captured before closing, so the returned state shows
                            // the dialog as it was while still open.
                            var closeSession = CreateSession(request.InteractionId, form);
                            var saveChanges = FireFlowSystemSafetyInteractionArguments.ReadSaveChanges(request.Arguments);
                            // If the direct close returns false, the dialog is polled for up to
                            // two seconds in case it closes on its own, for example after a save
                            // prompt.
                            var closed = form.CloseSemanticDialog(saveChanges) ||
                                WaitForFormClosed(request.InteractionId, form, TimeSpan.FromSeconds(2));
                            if (!closed)
                            {
                                // If the dialog is still open after the wait, both registrations
                                // are kept so later calls can still reach it.
                                return HostInteractionResult.NotReady(
                                    "fireFlow.systemSafety.open",
                                    "Fire Flow System Safety dialog did not close. The save operation was not completed.");
                            }

                            // Unregistering from the resolver and removing the local entry
                            // together stops TryGetForm from finding the form by either route.
                            _surfaceResolver.UnregisterInteraction(request.InteractionId);
                            RemoveForm(request.InteractionId);
                            return HostInteractionResult.Success(
                                "fireFlow.systemSafety.open",
                                nameof(ArcGisFireFlowSystemSafetyInteractionAdapter),
                                new { session = closeSession, saveChanges },
                                "Fire Flow System Safety dialog was closed.");
                        }

                        // Every other element id is passed to the form as is; ids the form does
                        // not know are expected to surface as exceptions mapped below.
                        var completion = await form.InvokeSemanticElementAsync(request.ElementId);
                        var session = CreateSession(request.InteractionId, form);
                        // Revision is always 0 here; the session snapshot is what callers poll for
                        // progress.
                        var payload = new
                        {
                            session,
                            outcome = completion.Outcome,
                            revision = 0
                        };
                        // Outcome "failed" maps to NotReady and "cancelled" to Cancelled; any
                        // other outcome string, including an empty one, counts as success.
                        return string.Equals(completion.Outcome, "failed", StringComparison.Ordinal)
                            ? HostInteractionResult.NotReady(
                                "fireFlow.systemSafety.open",
                                completion.Message,
                                payload)
                            : string.Equals(completion.Outcome, "cancelled", StringComparison.Ordinal)
                                ? HostInteractionResult.Cancelled(
                                    "fireFlow.systemSafety.open",
                                    nameof(ArcGisFireFlowSystemSafetyInteractionAdapter),
                                    payload,
                                    completion.Message)
                                : HostInteractionResult.Success(
                                    "fireFlow.systemSafety.open",
                                    nameof(ArcGisFireFlowSystemSafetyInteractionAdapter),
                                    payload,
                                    completion.Message);
                    }
                    catch (OperationCanceledException)
                    {
                        // Cancellation is rethrown so it reaches the dispatcher and the caller
                        // rather than being turned into a NotReady result.
                        throw;
                    }
                    catch (InvalidOperationException ex)
                    {
                        // InvalidOperationException must be caught before the general handler, or
                        // it would be reported as NotReady instead of InvalidRequest.
                        return HostInteractionResult.InvalidRequest(
                            "fireFlow.systemSafety.open",
                            ex.Message,
                            AssetLofInteractionArguments.GetDiagnostic(ex, null));
                    }
                    catch (Exception ex)
                    {
                        return HostInteractionResult.NotReady(
                            "fireFlow.systemSafety.open",
                            $"Fire Flow System Safety command failed. {ex.Message}",
                            payload: null, validation: AssetLofInteractionArguments.GetDiagnostic(ex, null));
                    }
                });
        }

        /// <summary>
        /// Attaches to an already visible dialog, or opens a new modal dialog
        /// for the requested fire flow when none is attached.
        /// </summary>
        private HostInteractionResult OpenFromMcpThread(HostInteractionOpenRequest request)
        {
            // The fire flow id is read up front but is only required further down, when no
            // existing dialog can be attached.
            var fireFlowId = FireFlowSystemSafetyInteractionArguments.ReadFireFlowId(request.Arguments);
            try
            {
                // Attaching runs on the UI thread; the resolver is given the optional surfaceId,
                // the semantic key and the prefix to find a matching visible dialog.
                var attached = RunOnUiThread(
                    request.CancellationToken,
                    () => _surfaceResolver.TryAttachExisting<frmSystemSafety>(
                        "fireFlow.systemSafety.open",
                        "fireFlowSystemSafety",
                        FireFlowOptionsInteractionArguments.OptionalString(request.Arguments, "surfaceId"),
                        FireFlowSystemSafetyInteractionArguments.ReadSemanticKey(request.Arguments),
                        InteractionPrefix));

                if (attached is not null)
                {
                    // The removal callback passed to the modal dispatcher drops the local entry,
                    // so the dictionary does not keep an attached form it has been told is gone.
                    _modalUiDispatcher.RegisterAttachedForm(attached.InteractionId, attached.Form, () => RemoveForm(attached.InteractionId));
                    lock (_gate)
                    {
                        _forms[attached.InteractionId] = attached.Form;
                    }

                    // An attached dialog returns the resolver's validation messages, which a newly
                    // opened dialog never has.
                    return HostInteractionResult.Success(
                        request.CapabilityId,
                        nameof(ArcGisFireFlowSystemSafetyInteractionAdapter),
                        CreateSession(
                            attached.InteractionId,
                            attached.Form,
                            attached.ValidationMessages,
                            includeDescriptions: true),
                        "Attached to existing Fire Flow System Safety dialog.");
                }

                if (string.IsNullOrWhiteSpace(fireFlowId))
                {
                    // A missing, empty or whitespace-only fireFlowId gives InvalidRequest here,
                    // but only after attaching has failed.
                    return HostInteractionResult.InvalidRequest(
                        request.CapabilityId,
                        "fireFlowId is required to open a new Fire Flow System Safety dialog.",
                        FireFlowSystemSafetyInteractionArguments.DescribeMissingId(request.Arguments));
                }

                // The "N" format gives 32 hex digits without hyphens, so ids look like the prefix
                // followed by 32 characters, for example "fireFlowSystemSafety:" + "3f2a…" (32
                // digits).
                var interactionId = InteractionPrefix + Guid.NewGuid().ToString("N");
                return OpenModalSystemSafety(request, interactionId, fireFlowId);
            }
            catch (OperationCanceledException)
            {
                throw;
            }
            catch (Exception ex)
            {
                // Any other failure while attaching or opening becomes NotReady with the exception
                // message appended.
                return HostInteractionResult.NotReady(
                    request.CapabilityId,
                    $"Fire Flow System Safety dialog failed to open. {ex.Message}");
            }
        }

        /// <summary>
        /// Opens the dialog through the modal path on the UI dispatcher and reports success from
        /// inside the form-ready callback.
        /// </summary>
        private HostInteractionResult OpenModalSystemSafety(
            HostInteractionOpenRequest request,
            string interactionId,
            string fireFlowId)
        {
            // With no WPF application or dispatcher present, nothing can be shown, so a NotReady
            // result with code uiDispatcherNotReady is returned.
            var dispatcher = System.Windows.Application.Current?.Dispatcher;
            if (dispatcher is null)
            {
                return HostInteractionResult.NotReady(
                    request.CapabilityId,
                    "Fire Flow System Safety dialog could not be opened because the UI dispatcher is not available.",
                    new { code = "uiDispatcherNotReady", fireFlowId });
            }

            // The modal open has to be called from a background thread; on the UI thread it is
            // refused with code modalOpenRequiresBackgroundCaller.
            if (dispatcher.CheckAccess())
            {
                return HostInteractionResult.NotReady(
                    request.CapabilityId,
                    "Fire Flow System Safety modal dialog cannot be opened synchronously from the UI thread.",
                    new { code = "modalOpenRequiresBackgroundCaller", fireFlowId });
            }

            // The lambda runs on the UI dispatcher, and publish lets it hand out a result from
            // inside the callback, before the lambda itself returns.
            return _modalUiDispatcher.Invoke<HostInteractionResult>(dispatcher, request.CancellationToken, publish =>
            {
                // Set only in the form-ready callback; it tells the code after the modal call
                // whether a form was ever shown.
                var registered = false;
                HostInteractionResult? result = null;
                try
                {
                    // The flag for creating a missing fire flow comes from the request arguments;
                    // the callback receives the created form.
                    ModelModule.ModelModule.OpenFireflowSystemSafetyModal(
                        fireFlowId,
                        FireFlowSystemSafetyInteractionArguments.ReadCreateIfMissing(request.Arguments),
                        form =>
                        {
                            // Registration order matters: the modal dispatcher, the resolver and
                            // the local dictionary all know the id before the success result is
                            // published, so follow-up calls can resolve the form at once.
                            _modalUiDispatcher.RegisterMcpOwnedForm(interactionId, form, () => RemoveForm(interactionId));
                            _surfaceResolver.RegisterInteraction(interactionId, form);
                            lock (_gate)
                            {
                                _forms[interactionId] = form;
                            }

                            registered = true;
                            result = HostInteractionResult.Success(
                                request.CapabilityId,
                                nameof(ArcGisFireFlowSystemSafetyInteractionAdapter),
                                CreateSession(interactionId, form, includeDescriptions: true),
                                "Fire Flow System Safety dialog was opened through the native modal ArcGIS host path.");
                            // The success result is published here rather than returned, because
                            // the surrounding modal call has not finished yet.
                            publish(result);
                        });

                    // If the callback never ran, the fire flow was not found or not ready, and the
                    // caller gets code fireFlowNotFoundOrNotReady.
                    if (!registered)
                    {
                        result = HostInteractionResult.NotReady(
                            request.CapabilityId,
                            "Fire Flow System Safety dialog could not be opened.",
                            new
                            {
                                code = "fireFlowNotFoundOrNotReady",
                                fireFlowId
                            });
                    }
                    else
                    {
                        // Once the modal call has returned after a successful registration, the
                        // form's entries are dropped from both registries so later lookups miss
                        // it.
                        _surfaceResolver.UnregisterInteraction(interactionId);
                        RemoveForm(interactionId);
                    }
                }
                catch (Exception ex)
                {
                    // An exception from the modal open overwrites any result set earlier,
                    // including a success that was already published.
                    result = HostInteractionResult.NotReady(
                        request.CapabilityId,
                        $"Fire Flow System Safety dialog failed to open. {ex.Message}");
                }

                // This fallback applies only if result is still null, which the branches above
                // leave unlikely; it repeats the not-found payload.
                return result ?? HostInteractionResult.NotReady(
                    request.CapabilityId,
                    "Fire Flow System Safety dialog could not be opened.",
                    new
                    {
                        code = "fireFlowNotFoundOrNotReady",
                        fireFlowId
                    });
            });
        }

        /// <summary>
        /// Builds a snapshot from one call to ReadSemanticState: seven read-only value elements
        /// followed by eight invokable commands, in a fixed order.
        /// </summary>
        private static HostInteractionSession CreateSession(
            string interactionId,
            frmSystemSafety form,
            IReadOnlyList<HostInteractionValidationMessage>? validationMessages = null,
            bool includeDescriptions = false)
        {
            // State is read once, so all values in one snapshot come from the same moment.
            var state = form.ReadSemanticState();
            // The id is trimmed here, so callers always see the normalized form of the id they
            // sent.
            return new HostInteractionSession
            {
                InteractionId = NormalizeInteractionId(interactionId),
                CapabilityId = "fireFlow.systemSafety.open",
                HostKind = HostKind,
                ValidationMessages = validationMessages ?? Array.Empty<HostInteractionValidationMessage>(),
                Elements = new[]
                {
                    ValueElement("fireFlowId", "Fire Flow ID", state.FireFlowId),
                    ValueElement("title", "Dialog Title", state.Title),
                    ValueElement("demandCount", "Demand Count", state.DemandCount),
                    ValueElement("isRunning", "Is Running", state.IsRunning),
                    ValueElement("progressMessage", "Progress Message", state.ProgressMessage),
                    ValueElement("progressStatus", "Progress Status", state.ProgressStatus),
                    ValueElement("progressPercent", "Progress Percent", state.ProgressPercent),
                    CreateCommandElement("run", "Run", true, includeDescriptions),
                    CreateCommandElement("clear", "Clear", true, includeDescriptions),
                    CreateCommandElement("load", "Load", true, includeDescriptions),
                    CreateCommandElement("allocateDemand", "Allocate Demand", true, includeDescriptions),
                    CreateCommandElement("rating", "Rating", true, includeDescriptions),
                    CreateCommandElement("map", "Map", state.CanMap, includeDescriptions),
                    CreateCommandElement("options", "Options", true, includeDescriptions),
                    CreateCommandElement("close", "Close", true, includeDescriptions)
                }
            };
        }

        /// <summary>
        /// Looks in the resolver first and then in the local dictionary; the dictionary route
        /// rejects disposed forms, and a miss sets form to null.
        /// </summary>
        private bool TryGetForm(string interactionId, out frmSystemSafety form)
        {
            if (_surfaceResolver.TryGetRegisteredForm(NormalizeInteractionId(interactionId), out var registered) &&
                registered is frmSystemSafety typed)
            {
                form = typed;
                return true;
            }

            lock (_gate)
            {
                // A disposed form found in the dictionary counts as absent, but it is left in the
                // dictionary.
                if (_forms.TryGetValue(NormalizeInteractionId(interactionId), out form!) && !form.IsDisposed)
                {
                    return true;
                }
            }

            form = null!;
            return false;
        }

        /// <summary>
        /// A form counts as closed if it is disposed or hidden, if the resolver no longer has its
        /// id, or if the id now maps to a different form.
        /// </summary>
        private bool IsFormClosed(string interactionId, frmSystemSafety form)
        {
            if (form.IsDisposed || !form.Visible)
            {
                return true;
            }

            if (!_surfaceResolver.TryGetRegisteredForm(NormalizeInteractionId(interactionId), out var registered))
            {
                return true;
            }

            return !ReferenceEquals(registered, form);
        }

        /// <summary>
        /// Polls every 25 ms until the deadline, pumping Windows Forms messages between checks so
        /// the dialog can finish closing on this same UI thread.
        /// </summary>
        private bool WaitForFormClosed(string interactionId, frmSystemSafety form, TimeSpan timeout)
        {
            // A two-second timeout gives about 80 polls; a zero timeout still checks once in the
            // loop and once after it.
            var deadline = DateTime.UtcNow + timeout;
            do
            {
                if (IsFormClosed(interactionId, form))
                {
                    return true;
                }

                // Without message pumping, a close queued on this UI thread could never run while
                // the loop sleeps.
                System.Windows.Forms.Application.DoEvents();
                Thread.Sleep(25);
            }
            while (DateTime.UtcNow < deadline);

            // One last check after the deadline catches a close that finished during the final
            // sleep.
            return IsFormClosed(interactionId, form);
        }

        /// <summary>
        /// Takes the lock and removes by trimmed id; removing an id that is not present does
        /// nothing.
        /// </summary>
        private void RemoveForm(string interactionId)
        {
            lock (_gate)
            {
                _forms.Remove(NormalizeInteractionId(interactionId));
            }
        }

        /// <summary>
        /// Value elements are view-only unless enabled is true, which switches them to "assist"
        /// mode; every caller here leaves the default, so all are view-only.
        /// </summary>
        private static HostInteractionElement ValueElement(
            string elementId,
            string displayName,
            object? value,
            bool enabled = false)
        {
            return new HostInteractionElement
            {
                ElementId = elementId,
                DisplayName = displayName,
                ElementType = "semanticUi",
                Mode = enabled ? "assist" : "view",
                IsEnabled = enabled,
                IsVisible = true,
                Value = value
            };
        }

        /// <summary>
        /// Commands accept only "invoke"; descriptions are looked up by element id only when
        /// requested, otherwise they stay null to keep responses short.
        /// </summary>
        private static HostInteractionElement CreateCommandElement(
            string elementId,
            string displayName,
            bool enabled,
            bool includeDescriptions)
        {
            return new HostInteractionElement
            {
                ElementId = elementId,
                DisplayName = displayName,
                ElementType = "semanticUi",
                Mode = "execute",
                IsEnabled = enabled,
                IsVisible = true,
                SupportedCommands = new[] { "invoke" },
                CommandDescriptions = includeDescriptions
                    ? FireFlowSystemSafetyInteractionArguments.DescribeCommand(elementId)
                    : null
            };
        }

        /// <summary>
        /// Runs the action synchronously on the current WPF application's dispatcher at Normal
        /// priority; the dispatcher may be null if no application exists.
        /// </summary>
        private static T RunOnUiThread<T>(CancellationToken cancellationToken, Func<T> action)
        {
            return ArcGisUiDispatcher.Invoke(
                System.Windows.Application.Current?.Dispatcher,
                cancellationToken,
                action,
                DispatcherPriority.Normal);
        }

        /// <summary>
        /// Starts the async action on the UI dispatcher and blocks the calling thread until its
        /// result or exception is ready.
        /// </summary>
        private static T RunOnUiThreadAsync<T>(CancellationToken cancellationToken, Func<Task<T>> action)
        {
            return ArcGisUiDispatcher.InvokeAsync(
                System.Windows.Application.Current?.Dispatcher,
                cancellationToken,
                action,
                DispatcherPriority.Normal).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Trims surrounding whitespace and maps null to an empty string, so "
        /// fireFlowSystemSafety:abc " and "fireFlowSystemSafety:abc" find the same form.
        /// </summary>
        private static string NormalizeInteractionId(string? interactionId)
        {
            return interactionId?.Trim() ?? string.Empty;
        }
    }
}
