/*
 * Exposes the Twin Builder dialog (frmTwinBuilder) to interaction callers through
 * IHostInteractionAdapter: it reports readiness, opens or attaches a dialog, returns state
 * snapshots, sets whitelisted inputs and runs whitelisted commands. Open first tries to attach to
 * a dialog that is already visible and, if there is none, launches a new one from a background
 * thread and hands out its session once it is shown. Each form is bound to an interaction id and
 * recorded both in the surface resolver and in the local _forms map. Lookups prefer the resolver
 * and fall back to the map. Every form access is marshalled onto the WPF UI dispatcher, and
 * RemoveForm undoes a binding only after the form releases its owner.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.Model;
using CyneTra.AssetModule;
using CyneTra.ModelModule;

namespace CyneTra.ArcGISProUI.Mcp;

internal sealed partial class ArcGisTwinBuilderInteractionAdapter : IHostInteractionAdapter
{
    /// <summary>
    /// Compared case-insensitively in CanOpen, so a request host kind of "ArcGIS" also matches; it
    /// is also stamped onto every session.
    /// </summary>
    private const string HostKind = "arcgis";
    private const string SurfaceKind = "twinBuilder";
    /// <summary>
    /// New interaction ids are this prefix plus a hyphenless GUID, giving "twinBuilder:" followed
    /// by 32 hex digits.
    /// </summary>
    private const string InteractionPrefix = SurfaceKind + ":";
    /// <summary>
    /// Upper bound on how long a finish, close or non-import cancel waits for the dialog to go away
    /// before InvokeElement reports NotReady.
    /// </summary>
    private static readonly TimeSpan TerminalCloseTimeout = TimeSpan.FromSeconds(2);
    /// <summary>
    /// Ordinal, so element ids must match exactly in case. These are the same four ids that
    /// CreateSession can mark editable.
    /// </summary>
    private static readonly HashSet<string> SettableElements = new(StringComparer.Ordinal)
    {
        "inpPath",
        "spatialReferenceMode",
        "spatialReferenceWkid",
        "existingTwinPolicy"
    };
    /// <summary>
    /// Ordinal whitelist of command ids accepted by InvokeElement; it matches the seven
    /// CommandElement entries in CreateSession.
    /// </summary>
    private static readonly HashSet<string> Commands = new(StringComparer.Ordinal)
    {
        "back",
        "next",
        "import",
        "cancel",
        "finish",
        "close",
        "refresh"
    };
    /// <summary>
    /// Primary registry of interaction id to visible form; TryGetForm, CanHandleInteraction and
    /// IsFormClosed consult it before the local map.
    /// </summary>
    private readonly ArcGisMcpVisibleSurfaceResolver _surfaceResolver;
    private readonly ArcGisModalUiDispatcher _modalUiDispatcher;
    /// <summary>
    /// Guards _forms only; it is never held while calling into a form, the resolver or the
    /// dispatcher.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Local record of forms this adapter bound, keyed by normalized interaction id. Disposed
    /// entries are ignored on lookup and dropped by RemoveForm.
    /// </summary>
    private readonly Dictionary<string, frmTwinBuilder> _forms = new(StringComparer.Ordinal);

    internal ArcGisTwinBuilderInteractionAdapter(
        ArcGisMcpVisibleSurfaceResolver surfaceResolver,
        ArcGisModalUiDispatcher modalUiDispatcher)
    {
        // Both collaborators are required; a null argument fails construction immediately instead
        // of failing on the first request.
        _surfaceResolver = surfaceResolver ?? throw new ArgumentNullException(nameof(surfaceResolver));
        _modalUiDispatcher = modalUiDispatcher ?? throw new ArgumentNullException(nameof(modalUiDispatcher));
    }

    /// <summary>
    /// Runs the checks in a fixed order and returns the first failing reason: project folder, asset
    /// registration, supported project profile, then license. Any exception thrown by these
    /// services becomes an Unavailable result carrying its message instead of escaping.
    /// </summary>
    public static CapabilityAvailability GetAvailability()
    {
        try
        {
            Application.ProjectService projectService = Application.ProjectService.GetInstance();
            // A missing service or a blank project folder both count as no active project.
            if (projectService is null || string.IsNullOrWhiteSpace(projectService.GetProjectFolder(true)))
            {
                return CapabilityAvailability.Unavailable(
                    "Twin Builder requires an active AquaTwin project.");
            }

            Core.Info.AssetRegInfo assetRegInfo = Application.AssetService.GetInstance()?.AssetRegInfo;
            if (assetRegInfo is null)
            {
                return CapabilityAvailability.Unavailable(
                    "Twin Builder requires active asset registration data.");
            }

            TwinBuilderProjectProfile profile = TwinBuilderProjectProfile.Resolve(
                assetRegInfo.AssetCategory);
            if (!profile.IsSupported)
            {
                return CapabilityAvailability.Unavailable(
                    "Twin Builder INP interaction requires a water, sewer, or storm project.");
            }

            // Any one of the four license checks is enough; evaluation stops at the first that
            // returns true.
            bool licensed = AssetModule.AssetModule.IsAssetLicenseEligible() ||
                AssetModule.AssetModule.IsWaterLicenseEligible() ||
                AssetModule.AssetModule.IsSewerLicenseEligible() ||
                AssetModule.AssetModule.IsSurgeLicenseEligible();
            if (!licensed)
            {
                return CapabilityAvailability.Unavailable(
                    "Twin Builder requires an eligible AquaTwin license.");
            }

            return CapabilityAvailability.Available();
        }
        catch (Exception exception)
        {
            return CapabilityAvailability.Unavailable(
                "Twin Builder readiness could not be evaluated. " + exception.Message);
        }
    }

    /// <summary>
    /// The capability id must match exactly, while the host kind only needs to match "arcgis"
    /// ignoring case.
    /// </summary>
    public bool CanOpen(string capabilityId, string hostKind)
    {
        return string.Equals(
                   capabilityId,
                   "model.twinBuilder.open",
                   StringComparison.Ordinal)
            && string.Equals(hostKind, HostKind, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>
    /// The id is trimmed before lookup, so " twinBuilder:x " and "twinBuilder:x" resolve the same.
    /// A resolver hit only needs the right form type, while a local map hit also requires the form
    /// not to be disposed.
    /// </summary>
    public bool CanHandleInteraction(string interactionId)
    {
        string normalized = NormalizeInteractionId(interactionId);
        if (_surfaceResolver.TryGetRegisteredForm(normalized, out Form form) &&
            form is frmTwinBuilder)
        {
            return true;
        }

        lock (_gate)
        {
            return _forms.TryGetValue(normalized, out frmTwinBuilder registered) &&
                !registered.IsDisposed;
        }
    }

    /// <summary>
    /// Rejects requests for other capabilities before checking cancellation, so an unsupported
    /// request returns NotSupported even when its token is already cancelled.
    /// </summary>
    public HostInteractionResult Open(HostInteractionOpenRequest request)
    {
        if (!CanOpen(request.CapabilityId, request.HostKind))
        {
            return HostInteractionResult.NotSupported(request.CapabilityId);
        }

        request.CancellationToken.ThrowIfCancellationRequested();
        // Parses surface id, semantic key and the caller label. On failure the returned result
        // carries the parser's error together with whatever caller label it produced.
        if (!TwinBuilderInteractionArguments.TryParseOpenArguments(
                request.Arguments,
                out string surfaceId,
                out string semanticKey,
                out string openedBy,
                out AquaTwinAPI.ApiSurface.Arguments.ArgumentValidationError error))
        {
            return HostInteractionResult.InvalidRequest(
                request.CapabilityId,
                openedBy,
                error);
        }

        return OpenFromMcpThread(request, surfaceId, semanticKey);
    }

    /// <summary>
    /// The session snapshot reads form state, so it is built inside the UI-thread call and never on
    /// the caller's thread.
    /// </summary>
    public HostInteractionResult GetState(HostInteractionStateRequest request)
    {
        if (!TryGetForm(request.InteractionId, out frmTwinBuilder form))
        {
            return HostInteractionResult.NotSupported("model.twinBuilder.open");
        }

        return RunOnUiThread(request.CancellationToken, () => HostInteractionResult.Success(
            "model.twinBuilder.open",
            nameof(ArcGisTwinBuilderInteractionAdapter),
            CreateSession(request.InteractionId, form),
            null));
    }

    /// <summary>
    /// Unknown elements are rejected before any UI-thread hop, so a bad id costs no dispatcher
    /// round trip.
    /// </summary>
    public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
    {
        if (!TryGetForm(request.InteractionId, out frmTwinBuilder form))
        {
            return HostInteractionResult.NotSupported("model.twinBuilder.open");
        }

        if (!SettableElements.Contains(request.ElementId))
        {
            return HostInteractionResult.InvalidRequest(
                "model.twinBuilder.open",
                $"Unsupported Twin Builder element '{request.ElementId}'.");
        }

        // The form signals a rejected value with InvalidOperationException, which becomes
        // InvalidRequest. Any other failure is reported as NotReady and prefixed with a generic
        // message.
        return RunOnUiThread(request.CancellationToken, () =>
        {
            try
            {
                form.SetSemanticValue(
                    request.ElementId,
                    TwinBuilderInteractionArguments.ToSemanticValue(request.Value));
                return HostInteractionResult.Success(
                    "model.twinBuilder.open",
                    nameof(ArcGisTwinBuilderInteractionAdapter),
                    CreateSession(request.InteractionId, form),
                    "Twin Builder element was updated.");
            }
            catch (InvalidOperationException exception)
            {
                return HostInteractionResult.InvalidRequest(
                    "model.twinBuilder.open",
                    exception.Message);
            }
            catch (Exception exception)
            {
                return HostInteractionResult.NotReady(
                    "model.twinBuilder.open",
                    "Twin Builder element update failed. " + exception.Message);
            }
        });
    }

    /// <summary>
    /// Runs one whitelisted command on the UI thread and blocks the caller until its async work
    /// ends. Close-type commands also wait for the dialog to disappear and then unbind the
    /// interaction id, returning the session as it was before closing.
    /// </summary>
    public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
    {
        if (!TryGetForm(request.InteractionId, out frmTwinBuilder form))
        {
            return HostInteractionResult.NotSupported("model.twinBuilder.open");
        }

        if (!Commands.Contains(request.ElementId))
        {
            return HostInteractionResult.InvalidRequest(
                "model.twinBuilder.open",
                $"Unsupported Twin Builder command '{request.ElementId}'.");
        }

        // The async lambda resumes on the UI thread after each await, which the form calls and
        // CreateSession need.
        return RunOnUiThreadAsync(request.CancellationToken, async () =>
        {
            try
            {
                // Only "import" needs execution authorization, and the guard checks it against a
                // fresh session snapshot; a non-null result is returned as is and the command is
                // not run.
                if (string.Equals(
                        request.ElementId,
                        "import",
                        StringComparison.Ordinal))
                {
                    HostInteractionResult authorizationFailure = HostInteractionExecutionGuard
                        .RequireAuthorizedStart(
                            request,
                            CreateSession(request.InteractionId, form));
                    if (authorizationFailure is not null)
                    {
                        return authorizationFailure;
                    }
                }

                TwinBuilderSemanticState stateBefore = form.ReadSemanticState();
                // Finish and close always count as closing. Cancel closes the dialog only when no
                // import is running; during an import it instead requests cancellation and the
                // dialog stays open.
                bool closeCommand =
                    string.Equals(request.ElementId, "finish", StringComparison.Ordinal) ||
                    string.Equals(request.ElementId, "close", StringComparison.Ordinal) ||
                    (string.Equals(request.ElementId, "cancel", StringComparison.Ordinal) &&
                     !stateBefore.ImportInProgress);
                // Captured before the command runs because the form may be closed or disposed
                // afterwards, and the success result reports this earlier snapshot.
                HostInteractionSession closeSession = closeCommand
                    ? CreateSession(request.InteractionId, form)
                    : null;

                // Command arguments are validated after the authorization check and state read but
                // before the command runs, so invalid arguments leave the form untouched.
                AquaTwinAPI.ApiSurface.Arguments.ArgumentValidationError validation =
                    TwinBuilderInteractionArguments.ValidateCommand(request.Arguments);
                if (validation is not null)
                {
                    return HostInteractionResult.InvalidRequest(
                        "model.twinBuilder.open",
                        validation.Message,
                        validation);
                }

                await form.InvokeSemanticCommandAsync(request.ElementId);
                if (closeCommand)
                {
                    // Polls for up to TerminalCloseTimeout. If the form is still registered
                    // afterwards, the result is NotReady with the current session so the caller
                    // can retry.
                    if (!await WaitForFormClosedAsync(
                            request.InteractionId,
                            form,
                            TerminalCloseTimeout))
                    {
                        return HostInteractionResult.NotReady(
                            "model.twinBuilder.open",
                            "Twin Builder did not close because form cleanup or active execution prevented it.",
                            CreateSession(request.InteractionId, form));
                    }

                    // RemoveForm throws InvalidOperationException when the form will not yet
                    // release its owner. That is reported as NotReady here rather than falling
                    // through to the later InvalidOperationException handler, which would call it
                    // an invalid request.
                    try
                    {
                        RemoveForm(request.InteractionId);
                    }
                    catch (InvalidOperationException exception)
                    {
                        return HostInteractionResult.NotReady(
                            "model.twinBuilder.open",
                            exception.Message);
                    }

                    return HostInteractionResult.Success(
                        "model.twinBuilder.open",
                        nameof(ArcGisTwinBuilderInteractionAdapter),
                        new
                        {
                            sessionBefore = closeSession
                        },
                        "Twin Builder dialog was closed.");
                }

                // Non-closing commands return the post-command session, and the message is chosen
                // from the command id: import, cancel during an import, or anything else.
                HostInteractionResult result = HostInteractionResult.Success(
                    "model.twinBuilder.open",
                    nameof(ArcGisTwinBuilderInteractionAdapter),
                    CreateSession(request.InteractionId, form),
                    string.Equals(request.ElementId, "import", StringComparison.Ordinal)
                        ? "Twin Builder INP import completed."
                        : string.Equals(request.ElementId, "cancel", StringComparison.Ordinal)
                            ? "Twin Builder import cancellation was requested."
                            : "Twin Builder command completed.");
                return result;
            }
            catch (ProgressOperationCancelledException exception)
            {
                return HostInteractionResult.Cancelled(
                    "model.twinBuilder.open",
                    nameof(ArcGisTwinBuilderInteractionAdapter),
                    CreateSession(request.InteractionId, form),
                    exception.Message);
            }
            catch (ProgressOperationFailedException exception)
            {
                return HostInteractionResult.NotReady(
                    "model.twinBuilder.open",
                    exception.Message,
                    CreateSession(request.InteractionId, form));
            }
            catch (OperationCanceledException)
                when (request.CancellationToken.IsCancellationRequested)
            {
                throw;
            }
            catch (InvalidOperationException exception)
            {
                return HostInteractionResult.InvalidRequest(
                    "model.twinBuilder.open",
                    exception.Message);
            }
            catch (Exception exception)
            {
                return HostInteractionResult.NotReady(
                    "model.twinBuilder.open",
                    "Twin Builder command failed. " + exception.Message);
            }
        });
    }

    /// <summary>
    /// Polls the closed check, sleeping at most 25 ms per round and never past the deadline. With a
    /// 2000 ms timeout and 1990 ms elapsed, the last sleep is 10 ms. A negative timeout clamps to
    /// 0, so an open form returns false on the first pass.
    /// </summary>
    private async Task<bool> WaitForFormClosedAsync(
        string interactionId,
        frmTwinBuilder form,
        TimeSpan timeout)
    {
        // TickCount64 is monotonic and 64-bit, so the elapsed arithmetic does not wrap the way the
        // 32-bit tick count does.
        long startedAt = Environment.TickCount64;
        long timeoutMilliseconds = Math.Max(0L, (long)timeout.TotalMilliseconds);
        while (!IsFormClosed(interactionId, form))
        {
            long elapsed = Environment.TickCount64 - startedAt;
            if (elapsed >= timeoutMilliseconds)
            {
                return false;
            }

            long remaining = timeoutMilliseconds - elapsed;
            // ConfigureAwait(true) resumes on the captured context, keeping IsFormClosed on the
            // thread it was called from.
            await Task.Delay((int)Math.Min(25, remaining)).ConfigureAwait(true);
        }

        return true;
    }

    /// <summary>A Twin Builder dialog can be bound once it is shown and not yet closed.</summary>
    private static bool IsReadyVisibleTwinBuilder(frmTwinBuilder form) =>
        form is not null && !form.IsDisposed && form.IsHandleCreated && form.Visible;

    /// <summary>
    /// A form counts as closed when it is disposed, when the resolver has no form for the id, or
    /// when the id now points at a different form. The local _forms map is not consulted.
    /// </summary>
    private bool IsFormClosed(string interactionId, frmTwinBuilder form)
    {
        if (form.IsDisposed)
        {
            return true;
        }

        string normalized = NormalizeInteractionId(interactionId);
        if (!_surfaceResolver.TryGetRegisteredForm(normalized, out Form registered))
        {
            return true;
        }

        return !ReferenceEquals(registered, form);
    }

    /// <summary>
    /// Tries to attach to a visible dialog first and opens a new modal one only if none is found.
    /// Cancellation propagates as an exception, while every other failure, including a cleanup
    /// AggregateException, becomes NotReady.
    /// </summary>
    private HostInteractionResult OpenFromMcpThread(
        HostInteractionOpenRequest request,
        string surfaceId,
        string semanticKey)
    {
        try
        {
            // The attach lookup touches WinForms state, so it runs on the UI thread. A null result
            // means there is no matching dialog to attach to.
            ArcGisVisibleSurfaceAttachResult<frmTwinBuilder> attached = RunOnUiThread(
                request.CancellationToken,
                () => _surfaceResolver.TryAttachExisting<frmTwinBuilder>(
                    request.CapabilityId,
                    SurfaceKind,
                    surfaceId,
                    semanticKey,
                    InteractionPrefix));
            if (attached is not null)
            {
                try
                {
                    // A second UI-thread hop re-checks cancellation and visibility, because the
                    // form may have changed state between the two dispatcher calls.
                    HostInteractionSession session = RunOnUiThread(
                        request.CancellationToken,
                        () =>
                        {
                            request.CancellationToken.ThrowIfCancellationRequested();
                            if (!IsReadyVisibleTwinBuilder(attached.Form))
                            {
                                return null;
                            }

                            // The order matters: bind the owner, record the form locally, then
                            // give the modal dispatcher a cleanup callback that unbinds the same
                            // id when it decides the form is gone.
                            attached.Form.BindSemanticInteractionOwner(
                                attached.InteractionId);
                            lock (_gate)
                            {
                                _forms[attached.InteractionId] = attached.Form;
                            }

                            _modalUiDispatcher.RegisterAttachedForm(
                                attached.InteractionId,
                                attached.Form,
                                () => RemoveForm(attached.InteractionId));
                            return CreateSession(
                                attached.InteractionId,
                                attached.Form,
                                attached.ValidationMessages);
                        });
                    // A null session means the dialog was not visible. The partial registration is
                    // undone before returning NotReady with a machine-readable reason.
                    if (session is null)
                    {
                        RemoveForm(attached.InteractionId);
                        return HostInteractionResult.NotReady(
                            request.CapabilityId,
                            "Twin Builder dialog is not visible yet.",
                            new
                            {
                                programmaticReason = "twinBuilderNotVisible"
                            });
                    }

                    return HostInteractionResult.Success(
                        request.CapabilityId,
                        nameof(ArcGisTwinBuilderInteractionAdapter),
                        session,
                        "Attached to existing Twin Builder dialog.");
                }
                catch (Exception attachException)
                {
                    // On failure the binding is undone first. If cleanup also fails, both
                    // exceptions are combined so the caller learns that cleanup is still pending,
                    // and the outer handler reports the combined message as NotReady.
                    try
                    {
                        RemoveForm(attached.InteractionId);
                    }
                    catch (Exception cleanupException)
                    {
                        throw new AggregateException(
                            "Twin Builder attach initialization failed and cleanup remains pending.",
                            attachException,
                            cleanupException);
                    }

                    throw;
                }
            }

            // No attachable dialog, so a new dialog is opened under a freshly generated id.
            return OpenModalTwinBuilder(
                request,
                InteractionPrefix + Guid.NewGuid().ToString("N"));
        }
        catch (OperationCanceledException)
        {
            throw;
        }
        catch (Exception exception)
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                "Twin Builder dialog failed to open. " + exception.Message);
        }
    }

    /// <summary>
    /// Launches a new dialog through the modal dispatcher and produces its open result from the
    /// form's first Shown event. Registration happens only once the form is visible, and the
    /// binding is always removed after the launch call returns.
    /// </summary>
    private HostInteractionResult OpenModalTwinBuilder(
        HostInteractionOpenRequest request,
        string interactionId)
    {
        System.Windows.Threading.Dispatcher dispatcher =
            System.Windows.Application.Current?.Dispatcher;
        if (dispatcher is null)
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                "Twin Builder could not be opened because the UI dispatcher is not available.",
                new
                {
                    programmaticReason = "uiDispatcherNotReady"
                });
        }

        // Called on the UI thread, the modal launch would block that thread, so it is refused with
        // a reason code naming the need for a background caller.
        if (dispatcher.CheckAccess())
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                "Twin Builder modal dialog cannot be opened synchronously from the UI thread.",
                new
                {
                    programmaticReason = "modalOpenRequiresBackgroundCaller"
                });
        }

        return _modalUiDispatcher.Invoke<HostInteractionResult>(
            dispatcher,
            request.CancellationToken,
            publish =>
            {
                // These locals are written by the Shown handler and read after the launch call
                // returns, to tell apart cancellation, a form that never became visible, and a
                // normal registration.
                bool registered = false;
                bool cancelledBeforePublish = false;
                HostInteractionResult result = null;
                try
                {
                    ArcGisTwinBuilderDialogLauncher.Open(form =>
                    {
                        EventHandler onShown = null;
                        onShown = (sender, args) =>
                        {
                            // The handler removes itself first so it runs only once, even if the
                            // form is shown again.
                            form.Shown -= onShown;
                            // If cancellation arrived before the form appeared, the form is closed
                            // without being registered or published, and the flag makes the code
                            // after the launch throw.
                            if (request.CancellationToken.IsCancellationRequested)
                            {
                                cancelledBeforePublish = true;
                                form.Close();
                                return;
                            }

                            if (!IsReadyVisibleTwinBuilder(form))
                            {
                                result = HostInteractionResult.NotReady(
                                    request.CapabilityId,
                                    "Twin Builder dialog was created but never became visible.",
                                    new
                                    {
                                        programmaticReason = "twinBuilderNotVisible"
                                    });
                                publish(result);
                                return;
                            }

                            // Same registration order as the attach path, except that this path
                            // also registers the id with the surface resolver and hands the form
                            // to the dispatcher as MCP-owned.
                            form.BindSemanticInteractionOwner(interactionId);
                            lock (_gate)
                            {
                                _forms[interactionId] = form;
                            }

                            _surfaceResolver.RegisterInteraction(interactionId, form);
                            _modalUiDispatcher.RegisterMcpOwnedForm(
                                interactionId,
                                form,
                                () => RemoveForm(interactionId));
                            registered = true;
                            // Cancellation is checked again after registration. The form is closed
                            // unpublished, and the catch handler below removes the registration.
                            if (request.CancellationToken.IsCancellationRequested)
                            {
                                cancelledBeforePublish = true;
                                form.Close();
                                return;
                            }

                            result = HostInteractionResult.Success(
                                request.CapabilityId,
                                nameof(ArcGisTwinBuilderInteractionAdapter),
                                CreateSession(interactionId, form),
                                "Twin Builder dialog was opened through the native modal ArcGIS host path.");
                            // The success result is published from inside the Shown handler while
                            // the dialog is up; the lambda's own return value is only computed
                            // after the launch call returns.
                            publish(result);
                        };
                        form.Shown += onShown;
                    });
                    // The flag is set only after the token was seen as cancelled, and a cancelled
                    // token stays cancelled, so this throws into the OperationCanceledException
                    // handler, which unbinds the id.
                    if (cancelledBeforePublish)
                    {
                        request.CancellationToken.ThrowIfCancellationRequested();
                    }

                    // No registration and no published result means the Shown handler never ran.
                    // Otherwise the launch has ended and the id is unbound, whether it was
                    // registered or only reported as not visible.
                    if (!registered && result is null)
                    {
                        result = HostInteractionResult.NotReady(
                            request.CapabilityId,
                            "Twin Builder could not be initialized.",
                            new
                            {
                                programmaticReason = "twinBuilderNotReady"
                            });
                    }
                    else
                    {
                        RemoveForm(interactionId);
                    }

                    return result ?? HostInteractionResult.NotReady(
                        request.CapabilityId,
                        "Twin Builder could not be initialized.",
                        new
                        {
                            programmaticReason = "twinBuilderNotReady"
                        });
                }
                catch (OperationCanceledException)
                    when (request.CancellationToken.IsCancellationRequested)
                {
                    RemoveForm(interactionId);
                    throw;
                }
                catch (Exception exception)
                {
                    // Cleanup is still attempted on failure. A cleanup error is combined with the
                    // original exception, and the combined message goes into the NotReady result.
                    try
                    {
                        RemoveForm(interactionId);
                    }
                    catch (Exception cleanupException)
                    {
                        exception = new AggregateException(
                            exception,
                            cleanupException);
                    }
                    return HostInteractionResult.NotReady(
                        request.CapabilityId,
                        "Twin Builder dialog failed to open. " + exception.Message);
                }
            });
    }

    /// <summary>
    /// Builds a full snapshot from one ReadSemanticState call. Attach-time validation messages come
    /// first, followed by copies of the form's own messages. Input elements become read-only while
    /// an import is running.
    /// </summary>
    private static HostInteractionSession CreateSession(
        string interactionId,
        frmTwinBuilder form,
        IReadOnlyList<HostInteractionValidationMessage> attachValidationMessages = null)
    {
        TwinBuilderSemanticState state = form.ReadSemanticState();
        bool editable = !state.ImportInProgress;
        HostInteractionValidationMessage[] validationMessages = (attachValidationMessages ??
                Array.Empty<HostInteractionValidationMessage>())
            .Concat(state.ValidationMessages.Select(message => new HostInteractionValidationMessage
            {
                Severity = message.Severity,
                Code = message.Code,
                Message = message.Message
            }))
            .ToArray();
        // The id is normalized here, so sessions report the trimmed id whatever spacing the caller
        // used.
        return new HostInteractionSession
        {
            InteractionId = NormalizeInteractionId(interactionId),
            CapabilityId = "model.twinBuilder.open",
            HostKind = HostKind,
            ValidationMessages = validationMessages,
            Elements = new[]
            {
                ValueElement("lifecycleState", "Lifecycle State", state.LifecycleState, editable: false),
                ValueElement("currentPage", "Current Page", state.CurrentPage, editable: false),
                ValueElement("availablePageCommands", "Available Page Commands", state.AvailablePageCommands, editable: false),
                ValueElement("projectDomain", "Project Domain", state.ProjectDomain, editable: false),
                ValueElement("inpImplementationType", "INP Implementation Type", state.InpImplementationType, editable: false),
                ValueElement("inpImplementationDisplayText", "INP Implementation", state.InpImplementationDisplayText, editable: false),
                ValueElement("sourceMode", "Source Mode", state.SourceMode, editable: false),
                ValueElement("inpPath", "INP Path", state.InpPath, editable: editable),
                ValueElement("inpFileExists", "INP File Exists", state.InpFileExists, editable: false),
                ValueElement("inpFileLengthBytes", "INP File Length (Bytes)", state.InpFileLengthBytes, editable: false),
                ValueElement("inpFileSha256", "INP File SHA-256", state.InpFileSha256, editable: false),
                ValueElement("spatialReferenceMode", "Spatial Reference Mode", state.SpatialReferenceMode, editable: editable, options: new[] { "activeMap", "wkid", "undefined" }),
                ValueElement("spatialReferenceWkid", "Spatial Reference WKID", state.SpatialReferenceWkid, editable: editable && string.Equals(state.SpatialReferenceMode, "wkid", StringComparison.Ordinal)),
                ValueElement("selectedSpatialReferenceName", "Selected Spatial Reference Name", state.SelectedSpatialReferenceName, editable: false),
                ValueElement("selectedSpatialReferenceWkid", "Selected Spatial Reference WKID", state.SelectedSpatialReferenceWkid, editable: false),
                ValueElement("selectedSpatialReferenceUnit", "Selected Spatial Reference Unit", state.SelectedSpatialReferenceUnit, editable: false),
                ValueElement("resolvedSpatialReferenceName", "Resolved Spatial Reference Name", state.ResolvedSpatialReferenceName, editable: false),
                ValueElement("resolvedSpatialReferenceWkid", "Resolved Spatial Reference WKID", state.ResolvedSpatialReferenceWkid, editable: false),
                ValueElement("resolvedSpatialReferenceUnit", "Resolved Spatial Reference Unit", state.ResolvedSpatialReferenceUnit, editable: false),
                ValueElement("resolvedSpatialReferenceSource", "Resolved Spatial Reference Source", state.ResolvedSpatialReferenceSource, editable: false),
                ValueElement("resolvedSpatialReferenceDefinitionSha256", "Resolved Spatial Reference Definition SHA-256", state.ResolvedSpatialReferenceDefinitionSha256, editable: false),
                ValueElement("usesLegacyFallbackWkid", "Uses Legacy Fallback WKID", state.UsesLegacyFallbackWkid, editable: false),
                ValueElement("modelGdbExists", "Model.gdb Exists", state.ModelGdbExists, editable: false),
                ValueElement("existingTwinDecisionRequired", "Existing Twin Decision Required", state.ExistingTwinDecisionRequired, editable: false),
                ValueElement("existingTwinPolicy", "Existing Twin Policy", state.ExistingTwinPolicy, editable: editable, options: state.ExistingTwinPolicyOptions),
                ValueElement("executionPlanId", "Execution Plan ID", state.ExecutionPlanId, editable: false),
                ValueElement("targetProjectKey", "Target Project Key", state.TargetProjectKey, editable: false),
                ValueElement("targetProjectName", "Target Project", state.TargetProjectName, editable: false),
                ValueElement("targetScenario", "Target Scenario", state.TargetScenario, editable: false),
                ValueElement("targetDomain", "Target Domain", state.TargetDomain, editable: false),
                ValueElement("targetMapName", "Target Map", state.TargetMapName, editable: false),
                ValueElement("targetMapMode", "Target Map Mode", state.TargetMapMode, editable: false),
                ValueElement("modelGdbRelativePath", "Model Geodatabase", state.ModelGdbRelativePath, editable: false),
                ValueElement("sourceDisplayPath", "Approved INP Source", state.SourceDisplayPath, editable: false),
                ValueElement("approvedLengthBytes", "Approved Length (Bytes)", state.ApprovedLengthBytes, editable: false),
                ValueElement("approvedSha256", "Approved SHA-256", state.ApprovedSha256, editable: false),
                ValueElement("approvedOutputPaths", "Approved Outputs", state.ApprovedOutputPaths, editable: false),
                ValueElement("approvedDestinationPaths", "Approved Destinations", state.ApprovedDestinationPaths, editable: false),
                ValueElement("approvedArtifactPreconditions", "Approved Artifact Preconditions", state.ApprovedArtifactPreconditions, editable: false),
                ValueElement("maximumInpSizeBytes", "Maximum INP Size (Bytes)", state.MaximumInpSizeBytes, editable: false),
                ValueElement("appendTargetIdentity", "Append Target Identity", state.AppendTargetIdentity, editable: false),
                ValueElement("appendTargetFingerprint", "Append Target Fingerprint", state.AppendTargetFingerprint, editable: false),
                ValueElement("expectedMutations", "Expected Mutations", state.ExpectedMutations, editable: false),
                ValueElement("expectedArtifacts", "Expected Artifacts", state.ExpectedArtifacts, editable: false),
                ValueElement("rollbackAvailable", "Rollback Available", state.RollbackAvailable, editable: false),
                ValueElement("rollbackMessage", "Rollback", state.RollbackMessage, editable: false),
                ValueElement("snapshotCleanupPending", "Snapshot Cleanup Pending", state.SnapshotCleanupPending, editable: false),
                ValueElement("snapshotCleanupMessage", "Snapshot Cleanup", state.SnapshotCleanupMessage, editable: false),
                ValueElement("executionPlanReleased", "Execution Plan Released", state.ExecutionPlanReleased, editable: false),
                ValueElement("importInProgress", "Import In Progress", state.ImportInProgress, editable: false),
                ValueElement("importOutcome", "Import Outcome", state.ImportOutcome, editable: false),
                ValueElement("cancellationRequested", "Cancellation Requested", state.CancellationRequested, editable: false),
                ValueElement("progressMessage", "Progress Message", state.ProgressMessage, editable: false),
                ValueElement("progressStatus", "Progress Status", state.ProgressStatus, editable: false),
                ValueElement("progressPercentage", "Progress Percentage", state.ProgressPercentage, editable: false),
                ValueElement("progressCancelable", "Progress Cancelable", state.ProgressCancelable, editable: false),
                ValueElement("completionSucceeded", "Completion Succeeded", state.CompletionSucceeded, editable: false),
                ValueElement("completionFailed", "Completion Failed", state.CompletionFailed, editable: false),
                ValueElement("completionCancelled", "Completion Cancelled", state.CompletionCancelled, editable: false),
                ValueElement("completionMessage", "Completion Message", state.CompletionMessage, editable: false),
                ValueElement("completionText", "Completion Text", state.CompletionText, editable: false),
                ValueElement("modelSummaryText", "Model Summary", state.ModelSummaryText, editable: false),
                CommandElement("back", "Back", "assist", state.CanBack),
                CommandElement("next", "Next", "assist", state.CanNext),
                CommandElement("import", "Import", "execute", state.CanImport),
                CommandElement("cancel", "Cancel", "assist", state.CanCancel),
                CommandElement("finish", "Finish", "view", state.CanFinish),
                CommandElement("close", "Close", "view", state.CanClose),
                CommandElement("refresh", "Refresh", "assist", state.CanRefresh)
            }
        };
    }

    /// <summary>
    /// Same lookup order as CanHandleInteraction, but it returns the form. The out value is null
    /// whenever the result is false.
    /// </summary>
    private bool TryGetForm(string interactionId, out frmTwinBuilder form)
    {
        string normalized = NormalizeInteractionId(interactionId);
        if (_surfaceResolver.TryGetRegisteredForm(normalized, out Form registered) &&
            registered is frmTwinBuilder typed)
        {
            form = typed;
            return true;
        }

        lock (_gate)
        {
            if (_forms.TryGetValue(normalized, out form) && !form.IsDisposed)
            {
                return true;
            }
        }

        form = null;
        return false;
    }

    /// <summary>
    /// Unbinds an interaction id: finds the form in the local map, or else in the resolver, then
    /// asks it to release ownership. If it refuses, both registrations are kept and
    /// InvalidOperationException is thrown so callers can retry. An id with no form counts as
    /// released.
    /// </summary>
    private void RemoveForm(string interactionId)
    {
        string normalized = NormalizeInteractionId(interactionId);
        frmTwinBuilder form = null;
        lock (_gate)
        {
            if (_forms.TryGetValue(normalized, out frmTwinBuilder existing))
            {
                form = existing;
            }
        }

        if (form is null &&
            _surfaceResolver.TryGetRegisteredForm(normalized, out Form registered) &&
            registered is frmTwinBuilder typed)
        {
            form = typed;
        }

        // The release call runs outside the lock, so another thread may change _forms between the
        // lookup and the final Remove.
        bool released = form?.ReleaseSemanticInteractionOwner(normalized) ?? true;
        if (!released)
        {
            throw new InvalidOperationException(
                "Twin Builder interaction cleanup is pending and must be retried.");
        }

        _surfaceResolver.UnregisterInteraction(normalized);
        lock (_gate)
        {
            _forms.Remove(normalized);
        }
    }

    /// <summary>
    /// Editable elements get mode "assist" and are enabled, others get "view". When options are
    /// given, the value is wrapped as { value, options } so callers see the allowed choices beside
    /// the current value.
    /// </summary>
    private static HostInteractionElement ValueElement(
        string elementId,
        string displayName,
        object value,
        bool editable,
        IReadOnlyList<string> options = null)
    {
        return TwinBuilderInteractionArguments.DescribeElement(new HostInteractionElement
        {
            ElementId = elementId,
            DisplayName = displayName,
            ElementType = "semanticUi",
            Mode = editable ? "assist" : "view",
            IsEnabled = editable,
            IsVisible = true,
            Value = options is null ? value : new
            {
                value,
                options
            }
        });
    }

    /// <summary>
    /// Commands take their mode from the caller, are enabled from the form's state flag, and
    /// support only "invoke".
    /// </summary>
    private static HostInteractionElement CommandElement(
        string elementId,
        string displayName,
        string mode,
        bool enabled)
    {
        return TwinBuilderInteractionArguments.DescribeElement(new HostInteractionElement
        {
            ElementId = elementId,
            DisplayName = displayName,
            ElementType = "semanticUi",
            Mode = mode,
            IsEnabled = enabled,
            IsVisible = true,
            SupportedCommands = new[] { "invoke" }
        });
    }

    /// <summary>
    /// A null dispatcher is passed through unchanged; how that is handled is up to
    /// ArcGisUiDispatcher.Invoke.
    /// </summary>
    private static T RunOnUiThread<T>(CancellationToken cancellationToken, Func<T> action)
    {
        return ArcGisUiDispatcher.Invoke(
            System.Windows.Application.Current?.Dispatcher,
            cancellationToken,
            action,
            System.Windows.Threading.DispatcherPriority.Normal);
    }

    /// <summary>
    /// Blocks the calling thread until the UI-side async action finishes, which is why
    /// InvokeElement can return a plain result.
    /// </summary>
    private static T RunOnUiThreadAsync<T>(
        CancellationToken cancellationToken,
        Func<Task<T>> action)
    {
        return ArcGisUiDispatcher.InvokeAsync(
                System.Windows.Application.Current?.Dispatcher,
                cancellationToken,
                action,
                System.Windows.Threading.DispatcherPriority.Normal)
            .GetAwaiter()
            .GetResult();
    }

    /// <summary>
    /// Null becomes an empty string and surrounding whitespace is removed, so " twinBuilder:ab "
    /// and "twinBuilder:ab" map to the same key.
    /// </summary>
    private static string NormalizeInteractionId(string interactionId)
    {
        return interactionId?.Trim() ?? string.Empty;
    }
}
