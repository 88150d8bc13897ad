/*
 * Exposes the ArcGIS saved-query editor dialog and the Data Explorer Selection tab through the
 * host-interaction contract. Open checks the capability, arguments and asset-registry readiness,
 * then launches the modal editor through the modal dispatcher from a background caller; when the
 * launcher hands back its form, a binding of form and semantic interface is stored under a
 * generated interaction ID and a success result is published early. Later GetState, SetElement and
 * InvokeElement calls look up that binding, run on the WPF UI thread, and answer with a freshly
 * built session snapshot of value elements and commands. Bindings sit in a lock-guarded dictionary
 * and are removed when a command reports the dialog closed, when the modal dispatcher's owner
 * callback fires, or when the launch task ends. The Selection tab uses one fixed interaction ID
 * and keeps no binding.
 */
using System.Text.Json;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Threading;
using AquaTwinAPI.ApiSurface.Arguments;
using AquaTwinAPI.ApiSurface.Capabilities;
using AquaTwinAPI.ApiSurface.HostInteraction;
using AquaTwinAPI.Domain.HostInteraction;
using AquaTwinAPI.Domain.SavedItems;
using AquaTwinAPI.Domain.SecondaryData;
using CyneTra.AssetModule;

namespace CyneTra.ArcGISProUI.Mcp;

/// <summary>
/// Holds no per-dialog state beyond the binding dictionary, so several editor dialogs can be
/// tracked at once, each under its own generated ID.
/// </summary>
internal sealed class ArcGisSavedQueryInteractionAdapter : IHostInteractionAdapter
{
    /// <summary>
    /// Element IDs that SetElement accepts, matched ordinally so "Name" is rejected. Read-only
    /// snapshot elements such as "lifecycleState" or "conditions" are absent, and "condition" is
    /// the write-side counterpart of the read-only "conditions" list.
    /// </summary>
    private static readonly HashSet<string> SettableElements = new(StringComparer.Ordinal)
    {
        "name",
        "comment",
        "parent",
        "assetType",
        "dataSource",
        "detailTable",
        "activeOnly",
        "editorMode",
        "expression",
        "condition"
    };

    /// <summary>
    /// Command IDs that InvokeElement accepts; they match the four command elements built in
    /// CreateEditorSession.
    /// </summary>
    private static readonly HashSet<string> Commands = new(StringComparer.Ordinal)
    {
        "validate",
        "save",
        "cancel",
        "close"
    };

    private const string HostKind = "arcgis";
    private const string SurfaceKind = "savedQueryEditor";
    /// <summary>
    /// Generated editor IDs are this prefix plus a GUID in "N" format, i.e. 32 hex digits with no
    /// dashes or whitespace.
    /// </summary>
    private const string InteractionPrefix = "savedQueryEditor:";
    /// <summary>
    /// Fixed ID for the Selection tab; it never enters _bindings and is checked before any
    /// dictionary lookup.
    /// </summary>
    private const string SelectionInteractionId = "dataExplorer:selection";
    private readonly ArcGisMcpVisibleSurfaceResolver _surfaceResolver;
    private readonly ArcGisModalUiDispatcher _modalUiDispatcher;
    /// <summary>
    /// Guards only _bindings; calls to the surface resolver happen outside this lock.
    /// </summary>
    private readonly object _gate = new();
    /// <summary>
    /// Keyed by the trimmed interaction ID, compared ordinally, so lookups must normalize the same
    /// way.
    /// </summary>
    private readonly Dictionary<string, SavedQueryBinding> _bindings = new(StringComparer.Ordinal);

    internal ArcGisSavedQueryInteractionAdapter(
        ArcGisMcpVisibleSurfaceResolver surfaceResolver,
        ArcGisModalUiDispatcher modalUiDispatcher)
    {
        _surfaceResolver = surfaceResolver ?? throw new ArgumentNullException(nameof(surfaceResolver));
        _modalUiDispatcher = modalUiDispatcher ?? throw new ArgumentNullException(nameof(modalUiDispatcher));
    }

    /// <summary>
    /// Readiness depends only on the asset service exposing non-null registry info; any exception
    /// thrown while asking is turned into an Unavailable result carrying its message.
    /// </summary>
    internal static CapabilityAvailability GetAvailability()
    {
        try
        {
            return CyneTra.Application.AssetService.GetInstance()?.AssetRegInfo is not null
                ? CapabilityAvailability.Available()
                : CapabilityAvailability.Unavailable("assetRegistryNotReady: the active asset registry is not ready.");
        }
        catch (Exception ex)
        {
            return CapabilityAvailability.Unavailable($"Saved Query readiness could not be evaluated. {ex.Message}");
        }
    }
    /// <summary>
    /// Joins five parts with "|": service revision, registry revision, active scenario, asset
    /// category and whether a Data Explorer instance exists. With no service at all the result is
    /// "0|0|||noDataExplorer"; with revisions 3 and 7 and scenario "Base" it starts "3|7|Base|". A
    /// change to any one part changes the string.
    /// </summary>
    internal static string GetAvailabilityVersion()
    {
        CyneTra.Application.AssetService? service = CyneTra.Application.AssetService.GetInstance();
        return string.Join(
            "|",
            service?.ContextRevision ?? 0L,
            service?.AssetRegInfo?.ContextRevision ?? 0L,
            service?.AssetRegInfo?.ActiveScenario ?? string.Empty,
            service?.AssetRegInfo?.AssetCategory.ToString() ?? string.Empty,
            global::CyneTra.AssetModule.DocWinData.ExistingInstance is null ? "noDataExplorer" : "dataExplorer");
    }

    public bool CanOpen(string capabilityId, string hostKind)
    {
        // Host kind is compared case-insensitively, while the capability ID must match one of the
        // two literals exactly.
        return string.Equals(hostKind, HostKind, StringComparison.OrdinalIgnoreCase)
               && capabilityId is
                   "asset.savedQuery.editor.open"
                   or "dataExplorer.selection.open";
    }

    /// <summary>
    /// The Selection ID is always accepted; an editor ID only while its binding exists and its form
    /// is not disposed.
    /// </summary>
    public bool CanHandleInteraction(string interactionId)
    {
        string normalized = NormalizeInteractionId(interactionId);
        if (string.Equals(normalized, SelectionInteractionId, StringComparison.Ordinal))
        {
            return true;
        }

        lock (_gate)
        {
            return _bindings.TryGetValue(normalized, out SavedQueryBinding? binding)
                   && !binding.Form.IsDisposed;
        }
    }

    /// <summary>
    /// Order matters: capability check, then the Selection branch, which skips editor argument
    /// validation and the registry check, then argument validation, option reading and readiness,
    /// so malformed arguments are reported even when the registry is not ready.
    /// </summary>
    public HostInteractionResult Open(HostInteractionOpenRequest request)
    {
        if (!CanOpen(request.CapabilityId, request.HostKind))
        {
            return HostInteractionResult.NotSupported(request.CapabilityId);
        }
        if (string.Equals(request.CapabilityId, "dataExplorer.selection.open", StringComparison.Ordinal))
        {
            return OpenSelectionTab(request);
        }
        ArgumentValidationError? validation = SavedQueryEditorInteractionArguments.ValidateOpen(request.Arguments);
        if (validation is not null)
        {
            return HostInteractionResult.InvalidRequest(request.CapabilityId, validation.Message, validation);
        }
        SavedQueryDialogOpenOptions options = ReadEditorOptions(request.Arguments);
        CapabilityAvailability availability = GetAvailability();
        if (!availability.IsAvailable)
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                availability.UnavailableReason ?? "Saved Query editor is not ready.");
        }

        return OpenEditor(request, options);
    }

    public HostInteractionResult GetState(HostInteractionStateRequest request)
    {
        // This call belongs to the already-owned cross-thread interaction. Unlike Open,
        // it does not wait behind another modal owner or any MCP ingress dispatcher work.
        if (string.Equals(NormalizeInteractionId(request.InteractionId), SelectionInteractionId, StringComparison.Ordinal))
        {
            return ReadSelectionTabState(request.CancellationToken);
        }
        // A missing binding and one whose form is already disposed both yield NotSupported under
        // the editor capability ID.
        if (!TryGetBinding(request.InteractionId, out SavedQueryBinding? binding) || binding is null)
        {
            return HostInteractionResult.NotSupported("asset.savedQuery.editor.open");
        }

        // The snapshot is built on the UI thread with descriptions switched on, so enabled
        // elements carry their value schemas and commands their descriptions.
        return RunOnUiThread(
            request.CancellationToken,
            () => HostInteractionResult.Success(
                "asset.savedQuery.editor.open",
                nameof(ArcGisSavedQueryInteractionAdapter),
                CreateEditorSession(request.InteractionId, binding, true)));
    }

    public HostInteractionResult SetElement(HostInteractionSetElementRequest request)
    {
        if (!TryGetBinding(request.InteractionId, out SavedQueryBinding? binding) || binding is null)
        {
            return HostInteractionResult.NotSupported("asset.savedQuery.editor.open");
        }
        // Unknown element IDs are rejected before any UI work; the describer gets false here where
        // InvokeElement passes true.
        if (!SettableElements.Contains(request.ElementId))
        {
            ArgumentValidationError error = SavedQueryEditorInteractionArguments.DescribeUnknownElement(request.ElementId, false);
            return HostInteractionResult.InvalidRequest("asset.savedQuery.editor.open", error.Message, error);
        }

        // The native setter is awaited on the UI thread while this caller blocks until it
        // completes.
        return RunOnUiThreadAsync(request.CancellationToken, async () =>
        {
            try
            {
                await binding.Semantic.SetSavedQuerySemanticValueAsync(
                    request.ElementId,
                    SavedQueryEditorInteractionArguments.ToSemanticValue(request.Value));
                // The session is rebuilt after the update so the reply shows the new value and any
                // derived enablement, without descriptions.
                return HostInteractionResult.Success(
                    "asset.savedQuery.editor.open",
                    nameof(ArcGisSavedQueryInteractionAdapter),
                    CreateEditorSession(request.InteractionId, binding),
                    "Saved Query element was updated through the native editor.");
            }
            catch (InvalidOperationException ex)
            {
                return HostInteractionResult.InvalidRequest(
                    "asset.savedQuery.editor.open",
                    ex.Message,
                    AssetLofInteractionArguments.GetDiagnostic(ex));
            }
            catch (Exception ex)
            {
                return HostInteractionResult.NotReady(
                    "asset.savedQuery.editor.open",
                    $"Saved Query element update failed. {ex.Message}",
                    payload: null, validation: AssetLofInteractionArguments.GetDiagnostic(ex));
            }
        });
    }

    public HostInteractionResult InvokeElement(HostInteractionInvokeElementRequest request)
    {
        if (!TryGetBinding(request.InteractionId, out SavedQueryBinding? binding) || binding is null)
        {
            return HostInteractionResult.NotSupported("asset.savedQuery.editor.open");
        }
        if (!Commands.Contains(request.ElementId))
        {
            ArgumentValidationError error = SavedQueryEditorInteractionArguments.DescribeUnknownElement(request.ElementId, true);
            return HostInteractionResult.InvalidRequest("asset.savedQuery.editor.open", error.Message, error);
        }

        return RunOnUiThreadAsync(request.CancellationToken, async () =>
        {
            try
            {
                // Only "save" passes through the authorization guard; "validate", "cancel" and
                // "close" run without it.
                if (string.Equals(request.ElementId, "save", StringComparison.Ordinal))
                {
                    HostInteractionResult? authorizationFailure = HostInteractionExecutionGuard.RequireAuthorizedStart(
                        request,
                        CreateEditorSession(request.InteractionId, binding));
                    if (authorizationFailure is not null)
                    {
                        return authorizationFailure;
                    }
                }

                // The snapshot is taken before the command runs because a closing command removes
                // the binding and the form may be disposed afterwards; for "validate" it stays
                // null.
                HostInteractionSession? sessionBeforeClose = request.ElementId is "save" or "cancel" or "close"
                    ? CreateEditorSession(request.InteractionId, binding)
                    : null;
                SavedQuerySemanticCommandResult commandResult = await binding.Semantic
                    .InvokeSavedQuerySemanticCommandAsync(request.ElementId);
                // When the dialog reports it closed, the binding is dropped and the pre-close
                // snapshot is returned alongside the command result.
                if (commandResult.Closed)
                {
                    RemoveBinding(request.InteractionId);
                    return HostInteractionResult.Success(
                        "asset.savedQuery.editor.open",
                        nameof(ArcGisSavedQueryInteractionAdapter),
                        new
                        {
                            session = sessionBeforeClose,
                            action = commandResult
                        },
                        commandResult.Message);
                }

                // The dialog is still open, so a fresh snapshot is taken; a command that did not
                // succeed becomes an invalid request carrying only its message.
                HostInteractionSession session = CreateEditorSession(request.InteractionId, binding);
                return commandResult.Succeeded
                    ? HostInteractionResult.Success(
                        "asset.savedQuery.editor.open",
                        nameof(ArcGisSavedQueryInteractionAdapter),
                        new
                        {
                            session,
                            action = commandResult
                        },
                        commandResult.Message)
                    : HostInteractionResult.InvalidRequest("asset.savedQuery.editor.open", commandResult.Message);
            }
            catch (InvalidOperationException ex)
            {
                return HostInteractionResult.InvalidRequest(
                    "asset.savedQuery.editor.open",
                    ex.Message,
                    AssetLofInteractionArguments.GetDiagnostic(ex));
            }
            catch (Exception ex)
            {
                return HostInteractionResult.NotReady(
                    "asset.savedQuery.editor.open",
                    $"Saved Query command failed. {ex.Message}",
                    payload: null, validation: AssetLofInteractionArguments.GetDiagnostic(ex));
            }
        });
    }

    private HostInteractionResult OpenSelectionTab(HostInteractionOpenRequest request)
    {
        // The Selection tab takes no options; the validator's detail is passed through with a
        // fixed message.
        ArgumentValidationError? validation = HostSelectionPresetArguments.ValidateSelectionOpen(request.Arguments);
        if (validation is not null)
        {
            return HostInteractionResult.InvalidRequest(
                request.CapabilityId,
                "Selection tab arguments must be an empty JSON object.",
                validation);
        }

        try
        {
            return RunOnUiThread(request.CancellationToken, () =>
            {
                // The dock pane is shown first so the Data Explorer window can exist; a null
                // instance afterwards means it is still not available.
                DockPaneDataViewModel.Show();
                DocWinData? docWin = DocWinData.Instance;
                if (docWin is null)
                {
                    return HostInteractionResult.NotReady(
                        request.CapabilityId,
                        "Data Explorer is not ready.",
                        new { reason = "dataExplorerNotReady" });
                }

                docWin.ActivateSelectionTab();
                // Saved queries are refreshed before their names are read so the returned list
                // reflects the current store.
                docWin.RefreshSavedQueries();
                IReadOnlyList<string> savedQueries = docWin.GetSavedQueryNames();
                return HostInteractionResult.Success(
                    request.CapabilityId,
                    nameof(ArcGisSavedQueryInteractionAdapter),
                    CreateSelectionSession(savedQueries),
                    "Data Explorer Selection tab was activated through its native tab control.");
            });
        }
        catch (Exception ex)
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                $"Selection tab could not be activated. {ex.Message}");
        }
    }

    /// <summary>
    /// Repeats the open steps, so reading state also shows the pane, activates the tab and
    /// refreshes the list; unlike OpenSelectionTab it has no catch, so dispatch exceptions reach
    /// the caller.
    /// </summary>
    private HostInteractionResult ReadSelectionTabState(CancellationToken cancellationToken)
    {
        return RunOnUiThread(cancellationToken, () =>
        {
            DockPaneDataViewModel.Show();
            DocWinData? docWin = DocWinData.Instance;
            if (docWin is null)
            {
                return HostInteractionResult.NotReady("dataExplorer.selection.open", "Data Explorer is not ready.");
            }

            docWin.ActivateSelectionTab();
            docWin.RefreshSavedQueries();
            IReadOnlyList<string> savedQueries = docWin.GetSavedQueryNames();
            return HostInteractionResult.Success(
                "dataExplorer.selection.open",
                nameof(ArcGisSavedQueryInteractionAdapter),
                CreateSelectionSession(savedQueries));
        });
    }

    private HostInteractionResult OpenEditor(
        HostInteractionOpenRequest request,
        SavedQueryDialogOpenOptions options)
    {
        // Without a live WPF dispatcher, or once it is shutting down, there is no UI thread to
        // host the modal dialog.
        Dispatcher? dispatcher = System.Windows.Application.Current?.Dispatcher;
        if (dispatcher is null || dispatcher.HasShutdownStarted || dispatcher.HasShutdownFinished)
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                "Saved Query editor could not open because the ArcGIS UI dispatcher is unavailable.",
                new { reason = "uiDispatcherNotReady" });
        }

        // A WinForms modal must not be shown synchronously from the UI thread; every
        // supported launch entry point owns its frame from a background caller.
        if (dispatcher.CheckAccess())
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                "Saved Query modal editor cannot be opened synchronously from the UI thread.",
                new { reason = "modalOpenRequiresBackgroundCaller" });
        }

        // The interaction ID is known before native initialization, but the returned session is
        // still unpublished until the modal dispatcher exposes the initialized launch semantic to
        // callback-owned registration. Published follow-up therefore inspects its real surface.
        string interactionId = InteractionPrefix + Guid.NewGuid().ToString("N");
        try
        {
            // The modal dispatcher receives a publish callback; OpenOwnedEditorAsync calls it with
            // a success result as soon as the form is registered, ahead of the launcher task
            // finishing.
            return _modalUiDispatcher.InvokeAsync<HostInteractionResult>(
                dispatcher,
                request.CancellationToken,
                publish => OpenOwnedEditorAsync(request, options, interactionId, publish));
        }
        catch (OperationCanceledException) when (request.CancellationToken.IsCancellationRequested)
        {
            throw;
        }
        catch (InvalidOperationException ex)
        {
            return HostInteractionResult.InvalidRequest(
                request.CapabilityId,
                ex.Message,
                AssetLofInteractionArguments.GetDiagnostic(ex));
        }
        catch (Exception ex)
        {
            return HostInteractionResult.NotReady(
                request.CapabilityId,
                $"Saved Query editor failed to open. {ex.Message}",
                payload: null, validation: AssetLofInteractionArguments.GetDiagnostic(ex));
        }
    }

    /// <summary>
    /// Runs under the modal dispatcher. The launcher's callback registers the binding and publishes
    /// the result; the finally block removes it again once the launcher task completes, so the
    /// binding lives only while OpenFromMcpAsync is pending.
    /// </summary>
    private async Task<HostInteractionResult> OpenOwnedEditorAsync(
        HostInteractionOpenRequest request,
        SavedQueryDialogOpenOptions options,
        string interactionId,
        Action<HostInteractionResult> publish)
    {
        // Both locals are written inside the launcher callback and read after the await.
        SavedQueryBinding? registered = null;
        HostInteractionResult? published = null;

        try
        {
            await SavedQueryDialogLauncher.OpenFromMcpAsync(options, interactionId, launchSemantic =>
            {
                // The semantic must also be the WinForms form and must carry this request's launch
                // token; otherwise the launch throws and nothing is registered.
                if (launchSemantic is not Form form
                    || !string.Equals(launchSemantic.SavedQueryLaunchToken, interactionId, StringComparison.Ordinal))
                {
                    throw new InvalidOperationException("The Saved Query launcher did not publish the expected native form.");
                }

                registered = RegisterBinding(interactionId, form, launchSemantic);
                // The modal dispatcher is given a removal callback so the binding can also be
                // dropped from its side.
                _modalUiDispatcher.RegisterMcpOwnedForm(interactionId, form, () => RemoveBinding(interactionId));
                published = HostInteractionResult.Success(
                    request.CapabilityId,
                    nameof(ArcGisSavedQueryInteractionAdapter),
                    CreateEditorSession(interactionId, registered, true),
                    "Saved Query editor opened through the native modal host path.");
                publish(published);
            });

            // A null here means the callback never ran, so no dialog was initialized.
            return published ?? HostInteractionResult.NotReady(
                request.CapabilityId,
                "The native Saved Query launcher did not produce an initialized dialog.",
                new { reason = "savedQueryEditorNotReady" });
        }
        finally
        {
            // Removal runs only if registration happened; removing a key that a closing command
            // already removed is a no-op for the dictionary.
            if (registered is not null)
            {
                RemoveBinding(interactionId);
            }
        }
    }

    /// <summary>
    /// The dictionary indexer replaces any existing binding under the same normalized ID; the
    /// surface resolver receives the raw ID, which for generated IDs equals the normalized one.
    /// </summary>
    private SavedQueryBinding RegisterBinding(
        string interactionId,
        Form form,
        ISavedQuerySemantic semantic)
    {
        var binding = new SavedQueryBinding(form, semantic);
        lock (_gate)
        {
            _bindings[NormalizeInteractionId(interactionId)] = binding;
        }

        _surfaceResolver.RegisterInteraction(interactionId, form);
        return binding;
    }

    /// <summary>
    /// A disposed form counts as absent, but its entry is left in the dictionary.
    /// </summary>
    private bool TryGetBinding(string interactionId, out SavedQueryBinding? binding)
    {
        string normalized = NormalizeInteractionId(interactionId);
        lock (_gate)
        {
            if (_bindings.TryGetValue(normalized, out binding)
                && !binding.Form.IsDisposed)
            {
                return true;
            }
        }

        // Reset because TryGetValue may have assigned a binding whose form is disposed.
        binding = null;
        return false;
    }

    private void RemoveBinding(string interactionId)
    {
        string normalized = NormalizeInteractionId(interactionId);
        // Resolver registration is undone before the dictionary entry is dropped.
        _surfaceResolver.UnregisterInteraction(normalized);
        lock (_gate)
        {
            _bindings.Remove(normalized);
        }
    }

    /// <summary>
    /// Reads the semantic state once and derives everything from it; elements are editable only
    /// while the form is alive and the lifecycle state is "open".
    /// </summary>
    private static HostInteractionSession CreateEditorSession(
        string interactionId,
        SavedQueryBinding binding,
        bool includeDescriptions = false)
    {
        SavedQuerySemanticState state = binding.Semantic.ReadSavedQuerySemanticState();
        bool editable = !binding.Form.IsDisposed && state.LifecycleState == "open";
        // At most one validation message: none when the text is blank, otherwise
        // "info"/"queryValid" if validation passed, else "error"/"queryInvalid".
        HostInteractionValidationMessage[] messages = string.IsNullOrWhiteSpace(state.ValidationMessage)
            ? []
            : [
                new HostInteractionValidationMessage
                {
                    Severity = state.ValidationPassed ? "info" : "error",
                    Code = state.ValidationPassed ? "queryValid" : "queryInvalid",
                    Message = state.ValidationMessage
                }
            ];

        // Enablement rules: name only for a "create" operation; detailTable only when the data
        // source is "Inspection", with "none" prepended to its options, so tables A and B give
        // ["none","A","B"]; editorMode and expression only when expressions are supported;
        // condition has no value and is enabled only in "query" mode; all four commands follow
        // plain editability.
        return new HostInteractionSession
        {
            InteractionId = NormalizeInteractionId(interactionId),
            CapabilityId = "asset.savedQuery.editor.open",
            HostKind = HostKind,
            ValidationMessages = messages,
            Elements =
            [
                Element("lifecycleState", "Lifecycle State", state.LifecycleState),
                Element("operation", "Operation", state.Operation),
                Element("assetDomain", "Asset Domain", state.AssetDomain),
                Element("name", "Name", state.Name, editable && state.Operation == "create"),
                Element("comment", "Comment", state.Comment, editable),
                Element("parent", "Parent", state.Parent, editable, state.AvailableParents),
                Element("assetType", "Asset Type", state.AssetType, editable, state.AvailableAssetTypes),
                Element("dataSource", "Datasource", state.DataSource, editable, state.AvailableDataSources),
                Element(
                    "detailTable",
                    "Inspection Detail Table",
                    state.DetailTable,
                    editable && state.DataSource == "Inspection",
                    state.AvailableDetailTables.Prepend("none").ToArray()),
                Element("activeOnly", "Active Only", state.ActiveOnly, editable),
                Element("supportsExpression", "Supports Expression", state.SupportsExpression),
                Element("editorMode", "Editor Mode", state.EditorMode, editable && state.SupportsExpression, ["query", "expression"]),
                Element("expression", "Equivalent Expression", state.Expression, editable && state.SupportsExpression),
                Element("availableFields", "Available Query Fields", state.AvailableFields),
                Element("conditions", "Query Conditions", state.Conditions),
                Element("condition", "Update Query Condition", null, editable && state.EditorMode == "query"),
                Command("validate", "Validate", "assist", editable),
                Command("save", "Save", "execute", editable),
                Command("cancel", "Cancel", "view", editable),
                Command("close", "Close", "view", editable)
            ]
        };

        // Local helpers capture includeDescriptions so each element call need not repeat it.
        HostInteractionElement Element(
            string id,
            string name,
            object? value,
            bool enabled = false,
            IReadOnlyList<string>? options = null)
        {
            return CreateValueElement(id, name, value, enabled, options, includeDescriptions);
        }

        HostInteractionElement Command(string id, string name, string mode, bool enabled)
        {
            return CreateCommandElement(id, name, mode, enabled, includeDescriptions);
        }
    }

    /// <summary>
    /// Both elements are read-only; the session always reports the tab as "Selection" under the
    /// fixed ID.
    /// </summary>
    private static HostInteractionSession CreateSelectionSession(IReadOnlyList<string> savedQueries)
    {
        return new HostInteractionSession
        {
            InteractionId = SelectionInteractionId,
            CapabilityId = "dataExplorer.selection.open",
            HostKind = HostKind,
            Elements =
            [
                CreateValueElement("activeTab", "Active Data Explorer Tab", "Selection", false),
                CreateValueElement("savedQueries", "Saved Queries", savedQueries, false)
            ]
        };
    }

    private static HostInteractionElement CreateValueElement(
        string id,
        string name,
        object? value,
        bool enabled,
        IReadOnlyList<string>? options = null,
        bool includeDescriptions = false)
    {
        // When options are given, the value is wrapped as { value, options }; a value schema is
        // attached only for enabled elements with descriptions requested, and mode is "assist"
        // when enabled, else "view".
        return new HostInteractionElement
        {
            ElementId = id,
            DisplayName = name,
            ElementType = "semanticUi",
            Mode = enabled ? "assist" : "view",
            IsEnabled = enabled,
            IsVisible = true,
            Value = options is null ? value : new { value, options },
            SetValueSchema = includeDescriptions && enabled
                ? SavedQueryEditorInteractionArguments.DescribeValue(id)
                : null
        };
    }

    private static HostInteractionElement CreateCommandElement(
        string id,
        string name,
        string mode,
        bool enabled,
        bool includeDescriptions)
    {
        // Every command supports only "invoke"; the describer's flag is true only for mode
        // "execute", which in this class is "save".
        return new HostInteractionElement
        {
            ElementId = id,
            DisplayName = name,
            ElementType = "semanticUi",
            Mode = mode,
            IsEnabled = enabled,
            IsVisible = true,
            SupportedCommands = ["invoke"],
            CommandDescriptions = includeDescriptions
                ? SavedQueryEditorInteractionArguments.DescribeCommand(id, mode == "execute")
                : null
        };
    }

    /// <summary>
    /// Missing or non-string properties fall back to "create" for the operation and empty strings
    /// elsewhere; a non-object argument value yields all defaults.
    /// </summary>
    private static SavedQueryDialogOpenOptions ReadEditorOptions(JsonElement arguments)
    {
        return new SavedQueryDialogOpenOptions
        {
            Operation = OptionalString(arguments, "operation") ?? "create",
            QueryName = OptionalString(arguments, "queryName") ?? string.Empty,
            AssetType = OptionalString(arguments, "assetType") ?? string.Empty,
            DataSource = OptionalString(arguments, "dataSource") ?? string.Empty,
            DetailTable = OptionalString(arguments, "detailTable") ?? string.Empty,
            EditorMode = OptionalString(arguments, "editorMode") ?? string.Empty,
            Expression = OptionalString(arguments, "expression") ?? string.Empty
        };
    }

    /// <summary>
    /// Returns null unless arguments is an object whose property is a JSON string, so {"queryName":
    /// 5} gives null.
    /// </summary>
    private static string? OptionalString(JsonElement arguments, string name)
    {
        return arguments.ValueKind == JsonValueKind.Object
               && arguments.TryGetProperty(name, out JsonElement value)
               && value.ValueKind == JsonValueKind.String
            ? value.GetString()
            : null;
    }

    /// <summary>
    /// Runs the action synchronously on the current WPF application dispatcher at Normal priority
    /// and returns its result.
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
    /// Blocks the calling thread with GetAwaiter().GetResult() until the async action finishes, so
    /// its exceptions surface unwrapped rather than as AggregateException.
    /// </summary>
    private static T RunOnUiThreadAsync<T>(
        CancellationToken cancellationToken,
        Func<Task<T>> action)
    {
        return ArcGisUiDispatcher.InvokeAsync(
            System.Windows.Application.Current?.Dispatcher,
            cancellationToken,
            action,
            DispatcherPriority.Normal).GetAwaiter().GetResult();
    }

    private static string NormalizeInteractionId(string? value)
    {
        // Null becomes an empty string and surrounding whitespace is trimmed, so " id " and "id"
        // address the same binding.
        return value?.Trim() ?? string.Empty;
    }

    /// <summary>
    /// Pairs the native form, whose IsDisposed flag decides liveness, with the semantic interface
    /// used for reads, sets and commands.
    /// </summary>
    private sealed record SavedQueryBinding(Form Form, ISavedQuerySemantic Semantic);
}
