/*
 * Keeps one shared graph workspace window per project registration and routes every graph into it:
 * it creates or reuses the window, adds new, empty or saved graphs, and restores whole saved
 * workspaces. The static fields m_workspace, m_projectContext and m_pendingRestore are the shared
 * state. A change of project is detected by reference comparison of the registration object, and
 * the old window is then closed first. Graphs opened through a model command use a handoff:
 * OpenModelModuleGraphAsync stores a pending restore, runs the command and waits up to 30 seconds;
 * the next OpenGraph for the same workspace consumes it and completes the task. Map selection
 * either hides the graph UI around a live selection and restores it afterwards, or keeps it
 * visible for continuous picking, and each request resets a diagnostics log in the temporary
 * folder.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Linq.Expressions;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.Utils;
using DevExpress.XtraBars;
using DevExpress.XtraCharts.UI;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Views.Grid;
using DevExpress.XtraGrid.Views.Layout;
using DevExpress.XtraLayout;
using DevExpress.XtraPrinting.Preview;
using DevExpress.XtraReports.UI;
using DevExpress.XtraTreeList;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using MaxRev.Gdal.Core;
using Newtonsoft.Json;
using Control = System.Windows.Forms.Control;
using Valve = CyneTra.Core.Water.Valve;

namespace CyneTra.AssetModule;

/// <summary>Public entry points for the shared asset graph workspace.</summary>
public static partial class GraphWorkspaceService
{
    internal const string SelectAssetPrompt =
        "Please select an asset on the map. Press Esc to cancel.";
    internal const string SelectAssetsPrompt =
        "Please select assets on the map. Press Esc to finish.";
    /// <summary>
    /// Counts assets passed on by continuous selection, one per non-blank id. It is written with
    /// Interlocked.Increment and read with Interlocked.Read, so the 64-bit value is never read
    /// half-updated.
    /// </summary>
    private static long m_continuousSelectionProcessedCount;
    internal static long ContinuousSelectionProcessedCount =>
        Interlocked.Read(ref m_continuousSelectionProcessedCount);

    /// <summary>
    /// Falls back to "Asset" when there is no asset service, no registration, or only a blank type
    /// name. For example, a registered name "Pump" with id "P7" gives "Pump P7 selected", and with
    /// no registration it gives "Asset P7 selected".
    /// </summary>
    internal static string GetAssetSelectedMessage(int assetType, string assetId)
    {
        var regInfo = AssetService.GetInstance()?.AssetRegInfo;
        var typeName = regInfo?.GetAssetTypeName(assetType);
        if (string.IsNullOrWhiteSpace(typeName))
        {
            typeName = "Asset";
        }

        return $"{typeName} {assetId} selected";
    }

    /// <summary>
    /// Serialises log writes across threads, so a reset cannot interleave with an append and lines
    /// from different threads stay whole.
    /// </summary>
    private static readonly object m_selectionTraceLock = new();

    /// <summary>Coordinates graph clicks with the live map selection.</summary>
    public static GraphSelectionCoordinator SelectionCoordinator { get; } =
        new(CancelLiveSelection);

    /// <summary>Selection diagnostics log, kept in the temporary folder.</summary>
    public static string SelectionTracePath { get; } = Path.Combine(
        Path.GetTempPath(),
        "AquaTwinGraphSelection.log");

    /// <summary>
    /// Starts a fresh log for a new selection request by truncating the file to this one line.
    /// </summary>
    public static void ResetSelectionTrace(string message) =>
        WriteSelectionTrace(message, true);

    /// <summary>
    /// Appends one line to the log started by ResetSelectionTrace.
    /// </summary>
    public static void TraceSelection(string message) =>
        WriteSelectionTrace(message, false);

    private static void WriteSelectionTrace(string message, bool reset)
    {
        try
        {
            // Each line carries a round-trip ("O") local timestamp and the managed thread id, so
            // the order of events across threads can be followed.
            string line = $"{DateTime.Now:O} [thread " +
                $"{Environment.CurrentManagedThreadId}] {message}" +
                Environment.NewLine;
            lock (m_selectionTraceLock)
            {
                // Reset overwrites the whole file and a normal trace appends to it. Both write
                // UTF-8, and both happen inside the lock.
                if (reset) File.WriteAllText(
                    SelectionTracePath,
                    line,
                    System.Text.Encoding.UTF8);
                else File.AppendAllText(
                    SelectionTracePath,
                    line,
                    System.Text.Encoding.UTF8);
            }
        }
        catch
        {
            // Diagnostics must never affect map selection.
        }
    }

    /// <summary>Returns the existing graph workspace, or null when none is open.</summary>
    public static frmAssetGraphWorkspace? CurrentWorkspace =>
        m_workspace is { IsDisposed: false } ? m_workspace : null;

    /// <summary>
    /// Returns the current project's graph workspace, creating it when needed.
    /// Switching to a different project closes the workspace of the previous one.
    /// </summary>
    public static frmAssetGraphWorkspace GetOrCreateWorkspace()
    {
        // The registration object stands in for the current project. If a workspace is open but
        // was created under a different registration instance, it is closed before a new one is
        // made. Two null registrations compare equal, so the workspace is reused in that case.
        var registration = AssetService.GetInstance()?.AssetRegInfo;
        if (CurrentWorkspace is not null
            && !ReferenceEquals(m_projectContext, registration))
        {
            CloseWorkspace();
        }

        // Runs on first use, after a project switch, or after the user closed the window. The
        // FormClosed hook clears the static state when the user closes the window, so the next
        // call builds a fresh workspace.
        if (CurrentWorkspace is null)
        {
            m_projectContext = registration;
            m_workspace = new frmAssetGraphWorkspace();
            m_workspace.FormClosed += Workspace_FormClosed;
            ShowWorkspace(m_workspace, WinControl.GetMainWindow());
        }

        return m_workspace;
    }

    /// <summary>Adds a non-modal graph to the shared workspace and makes it visible.</summary>
    public static frmAssetGraphWorkspace OpenGraph(
        IGraphWorkspaceDocument graph,
        GraphInfo? graphInfo = null)
    {
        // The graph must bring its own form, and that form must be neither disposed nor already
        // shown or modal. Otherwise adding it to the workspace would fail.
        ArgumentNullException.ThrowIfNull(graph);
        var form = graph.WorkspaceForm
            ?? throw new ArgumentException(
                "A graph workspace document must provide its form.",
                nameof(graph));
        if (form.IsDisposed) throw new ObjectDisposedException(nameof(graph));
        if (form.Visible || form.Modal)
        {
            throw new InvalidOperationException(
                "A graph must be added to the workspace before it is shown.");
        }

        // Ensures a workspace for the current project exists, replacing it if the project changed,
        // before anything is added.
        GetOrCreateWorkspace();

        // A pending restore is used only when it targets the workspace that now exists. It is
        // cleared before AddGraph, so any later OpenGraph takes the normal path and the pending
        // task can be completed only once.
        var pending = m_pendingRestore;
        if (pending is not null && ReferenceEquals(pending.Workspace, m_workspace))
        {
            m_pendingRestore = null;
            try
            {
                // Restores a graph that arrived through a model command. It keeps the saved
                // document id and re-applies the saved chart layout and axis ranges, including the
                // X range, then hands the graph to the waiting restore task.
                m_workspace.AddGraph(graph, pending.DocumentId);
                ChartDesignerLayoutManager.RestoreLayout(
                    form,
                    pending.ChartLayout);
                GraphOptionPersistence.ApplyRanges(
                    form,
                    pending.Options,
                    includeXRange: true);
                pending.Completion.TrySetResult(graph);
            }
            catch (Exception ex)
            {
                // A failure is not rethrown to this caller. The half-added form is disposed, the
                // error goes to the awaiting OpenModelModuleGraphAsync, and the workspace is
                // returned without being brought forward.
                if (!form.IsDisposed) form.Dispose();
                pending.Completion.TrySetException(ex);
                return m_workspace;
            }
        }
        else
        {
            // Normal path: the workspace assigns the placement, and layout and ranges come from
            // graphInfo. Both are passed as null when no graphInfo is given.
            m_workspace.AddGraph(graph);
            ChartDesignerLayoutManager.RestoreLayout(
                form,
                graphInfo?.ChartLayout);
            GraphOptionPersistence.ApplyRanges(
                form,
                graphInfo?.Options,
                includeXRange: true);
        }

        m_workspace.BringToFront();
        m_workspace.Activate();
        return m_workspace;
    }

    internal static void NotifyChartLayoutChanged(Control chart)
        => CurrentWorkspace?.NotifyChartLayoutChanged(chart);

    /// <summary>Applies the map's current time step to the existing graph workspace.</summary>
    public static void SetWorkspaceTimeStep(int timeStep)
    {
        // Negative time steps are ignored, and nothing happens when no workspace is open.
        if (timeStep < 0) return;
        CurrentWorkspace?.SetTimeStep(timeStep);
    }

    /// <summary>
    /// The graph types the workspace offers as new graphs, in menu order: the common types, then
    /// the project's own groups (pump operations and 2D for sewer, surge for water).
    /// </summary>
    public static IReadOnlyList<GraphType> GetNewGraphTypes(bool isWater) => isWater
        ? new[] { GraphType.TimeSeries, GraphType.Profile, GraphType.Scatter, GraphType.MultipleGraph,
            GraphType.SurgeGraph, GraphType.SurgeMultipleGraph, GraphType.SurgeProfile }
        : new[] { GraphType.TimeSeries, GraphType.Profile, GraphType.Scatter, GraphType.MultipleGraph,
            GraphType.PumpOperation, GraphType.SewerMultipleGraph, GraphType.SewerProfile };

    /// <summary>Shows the workspace modeless, owned by the host's main window when there is one.</summary>
    private static void ShowWorkspace(Form workspace, IWin32Window? owner)
    {
        if (owner is null) workspace.Show();
        else workspace.Show(owner);
    }

    /// <summary>
    /// Marks where a project-specific group begins in the new-graph menu. In the water list this is
    /// the surge group at SurgeGraph. In the sewer list it is the pump group at PumpOperation and
    /// the 2D group at SewerMultipleGraph.
    /// </summary>
    internal static bool StartsNewGraphProjectSpecificGroup(GraphType graphType)
        => graphType is GraphType.SurgeGraph or GraphType.SewerMultipleGraph
            or GraphType.PumpOperation;

    /// <summary>
    /// Unknown graph types fall back to the enum name, so a menu entry always has a label.
    /// </summary>
    public static string GetNewGraphLabel(GraphType graphType) => graphType switch
    {
        GraphType.TimeSeries => "Time Series",
        GraphType.Profile => "Profile",
        GraphType.Scatter => "Scatter",
        GraphType.MultipleGraph => "Multiple Graph",
        GraphType.PumpOperation => "Pump Operations",
        GraphType.SurgeGraph => "Surge Graph",
        GraphType.SurgeMultipleGraph => "Surge Multiple Graph",
        GraphType.SurgeProfile => "Surge Profile",
        GraphType.SewerMultipleGraph => "2D Multiple Graph",
        GraphType.SewerProfile => "2D Profile",
        _ => graphType.ToString()
    };

    /// <summary>
    /// A type is offered only when a project is loaded and the type is in that project's list.
    /// Surge types also need the surge licence check and the 2D sewer types the 2D licence check.
    /// For example, SurgeProfile in a sewer project returns false at the list check, and Profile in
    /// either project returns true.
    /// </summary>
    public static bool IsNewGraphAvailable(GraphType graphType)
    {
        var registration = AssetService.GetInstance()?.AssetRegInfo;
        if (registration is null
            || !GetNewGraphTypes(registration.IsWater()).Contains(graphType))
        {
            return false;
        }

        return graphType switch
        {
            GraphType.SurgeGraph or GraphType.SurgeMultipleGraph or
            GraphType.SurgeProfile => AssetModule.IsSurgeLicenseEligible(),
            GraphType.SewerMultipleGraph or GraphType.SewerProfile =>
                AssetModule.IsSewer2DLicenseEligible(),
            _ => true
        };
    }

    /// <summary>Creates an empty graph from the graph workspace menu.</summary>
    public static async Task<IGraphWorkspaceDocument> CreateEmptyGraphAsync(
        GraphType graphType)
    {
        // Makes sure the workspace exists first, then creates the graph without a saved document
        // id.
        var workspace = GetOrCreateWorkspace();
        return await CreateEmptyGraphAsync(
            workspace,
            new GraphInfo { GraphType = graphType },
            documentId: null);
    }

    /// <summary>
    /// Creates a new graph after using the same selection rules as the asset context menu.
    /// Existing graphs are never replaced: opening the menu always creates a new graph.
    /// </summary>
    public static async Task<IGraphWorkspaceDocument> CreateNewGraphAsync(
        GraphType graphType)
    {
        // Rejects a type that is missing from the project's list or fails its licence check,
        // before any workspace is created.
        var registration = AssetService.GetInstance()?.AssetRegInfo;
        if (registration is null ||
            !GetNewGraphTypes(registration.IsWater()).Contains(graphType) ||
            !IsNewGraphAvailable(graphType))
        {
            throw new NotSupportedException(
                $"Graph type '{graphType}' is not available in this project.");
        }

        // The 2D multiple graph is opened through a model command with no graph info, and the
        // result arrives by way of OpenGraph's pending-restore handoff.
        if (graphType == GraphType.SewerMultipleGraph)
        {
            return await OpenModelModuleGraphAsync(
                GetOrCreateWorkspace(),
                new GraphInfo { GraphType = GraphType.SewerMultipleGraph },
                documentId: null,
                commandType: ModelCmdType.Sewer2DMultipleGraph,
                initializeFromGraphInfo: false);
        }

        // Every type except the two multi-asset graphs starts empty, and its assets are picked
        // later inside the graph.
        if (graphType is not (GraphType.MultipleGraph or GraphType.SurgeMultipleGraph))
        {
            return await CreateEmptyGraphAsync(graphType);
        }

        // The multi-asset graphs show all selected assets; single-asset graphs use map selection.
        if (!await AssetModule.HasSelectionAsync(AssetIDType.All))
        {
            throw new InvalidOperationException(
                "Please select some assets to show multiple graphs.");
        }

        var workspace = GetOrCreateWorkspace();
        bool isWater = registration.IsWater();
        // SurgeMultipleGraph is matched first, whatever the project. Otherwise a water project
        // gets the water multiple graph and a sewer project gets the sewer one.
        IGraphWorkspaceDocument graph = (graphType, isWater) switch
        {
            (GraphType.SurgeMultipleGraph, _) => new Surge.frmSurgeGraphMultiple(),
            (_, true) => new frmAssetGraphMultiple(),
            _ => new SWMM.frmAssetSWMMGraphMultiple()
        };
        // Each form is initialised without graph info, from the current selection. Any other
        // document type counts as not initialised.
        bool initialized = graph switch
        {
            frmAssetGraphMultiple waterGraph => await waterGraph.InitAsync(),
            SWMM.frmAssetSWMMGraphMultiple sewerGraph => await sewerGraph.InitAsync(),
            Surge.frmSurgeGraphMultiple surgeGraph => await surgeGraph.InitAsync(),
            _ => false
        };
        if (!initialized)
        {
            // The form was never added to the workspace, so it is disposed here before the error
            // is thrown.
            graph.WorkspaceForm.Dispose();
            throw new InvalidOperationException(
                $"{GetNewGraphLabel(graphType)} could not be initialized from the selected assets.");
        }

        // The graph is added without restoring any layout or activating the workspace, unlike
        // OpenGraph.
        workspace.AddGraph(graph);
        return graph;
    }

    /// <summary>
    /// Brings a graph to the foreground without replacing other open documents.
    /// Graphs outside a workspace are activated on their own.
    /// </summary>
    public static void ActivateGraph(IGraphWorkspaceDocument? graph)
    {
        if (graph is null) return;
        var form = graph.WorkspaceForm;
        if (form is null || form.IsDisposed) return;

        // A graph parented to a workspace is activated through that workspace, which is then
        // raised. A floating or standalone graph form is raised on its own.
        if (form.MdiParent is frmAssetGraphWorkspace workspace)
        {
            workspace.ActivateGraph(graph);
            workspace.BringToFront();
            workspace.Activate();
        }
        else
        {
            form.BringToFront();
            form.Activate();
        }
    }

    /// <summary>
    /// Temporarily conceals every visible graph while a graph-command action finishes.
    /// The asset selected on the map becomes the graph input; the graph is then restored.
    /// </summary>
    public static T RunWithWorkspaceHidden<T>(
        IGraphWorkspaceDocument graph,
        Func<T> action)
    {
        ArgumentNullException.ThrowIfNull(graph);
        ArgumentNullException.ThrowIfNull(action);

        Form? form = graph.WorkspaceForm;
        var workspace = form?.MdiParent as frmAssetGraphWorkspace;
        // Only UI that was visible on entry is hidden, and only that UI is shown again afterwards.
        // A workspace that was already hidden stays hidden. The standalone branch applies only
        // when the graph has no workspace parent.
        bool restoreWorkspace = workspace is { IsDisposed: false, Visible: true };
        bool restoreStandaloneForm = workspace is null &&
            form is { IsDisposed: false, Visible: true };
        var manuallyHiddenGraphForms = new List<Form>();

        if (restoreWorkspace)
        {
            TraceSelection(
                $"Hiding workspace. workspaceHandle=0x{workspace!.Handle.ToInt64():X}, " +
                $"hostHandle=0x{workspace.HostWindowHandle.ToInt64():X}.");
            workspace!.Hide();
            TraceSelection($"Workspace hidden. visible={workspace.Visible}.");
            // Graph forms may still be visible outside the workspace; hide
            // them as well while the map selection runs.
            foreach (Form graphForm in workspace.Graphs
                .Select(candidate => candidate.WorkspaceForm)
                .Where(candidate => candidate is { IsDisposed: false, Visible: true })
                .Distinct())
            {
                graphForm.Hide();
                manuallyHiddenGraphForms.Add(graphForm);
                TraceSelection(
                    $"Floating graph hidden. title='{graphForm.Text}', " +
                    $"handle=0x{graphForm.Handle.ToInt64():X}.");
            }
            // Activates the host window so the map can take the selection while the graph UI is
            // hidden.
            workspace.ActivateHostForMapSelection();
            // Let the map process receive the deactivation/activation messages
            // before the selection wait starts.
            System.Windows.Forms.Application.DoEvents();
            TraceSelection("Host activation and WinForms message pump completed; entering selection wait.");
        }
        else if (restoreStandaloneForm)
        {
            TraceSelection(
                $"Hiding standalone graph. title='{form!.Text}', " +
                $"handle=0x{form.Handle.ToInt64():X}.");
            form!.Hide();
        }

        try
        {
            // The action runs on the calling thread and blocks until the selection returns. The
            // finally block restores the UI even when the action throws.
            return action();
        }
        finally
        {
            TraceSelection("Selection action completed; restoring graph UI.");
            // The workspace is checked for disposal again, because the action may have closed it
            // meanwhile. In that case nothing is shown again.
            if (restoreWorkspace && !workspace!.IsDisposed && !workspace.Disposing)
            {
                // The workspace is shown again with the main window as owner, then the floating
                // forms hidden earlier are shown.
                ShowWorkspace(workspace, WinControl.GetMainWindow());
                foreach (Form graphForm in manuallyHiddenGraphForms)
                {
                    if (!graphForm.IsDisposed && !graphForm.Disposing)
                        graphForm.Show();
                }

                // Re-activates the originating graph only if its form survived the action, so
                // focus returns to the graph that started the selection.
                if (form is not null && !form.IsDisposed)
                    workspace.ActivateGraph(graph);

                workspace.BringToFront();
                workspace.Activate();
                TraceSelection("Workspace restored.");
            }
            else if (restoreStandaloneForm && !form!.IsDisposed && !form.Disposing)
            {
                form.Show();
                form.BringToFront();
                form.Activate();
                TraceSelection("Standalone graph restored.");
            }
        }
    }

    /// <summary>
    /// Conceals every graph before awaiting map selection and restores the
    /// graph UI once the action completes.
    /// </summary>
    public static async Task<T> RunWithWorkspaceHiddenAsync<T>(
        IGraphWorkspaceDocument graph,
        Func<Task<T>> action)
    {
        ArgumentNullException.ThrowIfNull(graph);
        ArgumentNullException.ThrowIfNull(action);
        Form? form = graph.WorkspaceForm;
        var workspace = form?.MdiParent as frmAssetGraphWorkspace;
        bool restoreWorkspace = workspace is { IsDisposed: false, Visible: true };
        bool restoreStandaloneForm = workspace is null &&
            form is { IsDisposed: false, Visible: true };
        var manuallyHiddenGraphForms = new List<Form>();

        // Hides the UI the same way as RunWithWorkspaceHidden, but without pumping messages here.
        // The yield below lets queued messages run instead.
        if (restoreWorkspace)
        {
            TraceSelection(
                $"Hiding workspace. workspaceHandle=0x{workspace!.Handle.ToInt64():X}, " +
                $"hostHandle=0x{workspace.HostWindowHandle.ToInt64():X}.");
            workspace!.Hide();
            TraceSelection($"Workspace hidden. visible={workspace.Visible}.");
            foreach (Form graphForm in workspace.Graphs
                .Select(candidate => candidate.WorkspaceForm)
                .Where(candidate => candidate is { IsDisposed: false, Visible: true })
                .Distinct())
            {
                graphForm.Hide();
                manuallyHiddenGraphForms.Add(graphForm);
                TraceSelection(
                    $"Floating graph hidden. title='{graphForm.Text}', " +
                    $"handle=0x{graphForm.Handle.ToInt64():X}.");
            }
            workspace.ActivateHostForMapSelection();
        }
        else if (restoreStandaloneForm)
        {
            TraceSelection(
                $"Hiding standalone graph. title='{form!.Text}', " +
                $"handle=0x{form.Handle.ToInt64():X}.");
            form!.Hide();
        }

        // Yielding on the UI context lets the clicked graph's handler return and pending window
        // messages run before the awaited selection begins.
        await Task.Yield();
        TraceSelection("Graph click handler yielded; entering asynchronous selection.");
        try
        {
            // The finally block runs after the awaited action finishes, or after it fails or is
            // cancelled, so the hidden UI is always restored.
            return await action();
        }
        finally
        {
            TraceSelection("Selection action completed; restoring graph UI.");
            if (restoreWorkspace && !workspace!.IsDisposed && !workspace.Disposing)
            {
                ShowWorkspace(workspace, WinControl.GetMainWindow());
                foreach (Form graphForm in manuallyHiddenGraphForms)
                {
                    if (!graphForm.IsDisposed && !graphForm.Disposing)
                        graphForm.Show();
                }

                if (form is not null && !form.IsDisposed)
                    workspace.ActivateGraph(graph);

                workspace.BringToFront();
                workspace.Activate();
                TraceSelection("Workspace restored.");
            }
            else if (restoreStandaloneForm && !form!.IsDisposed && !form.Disposing)
            {
                form.Show();
                form.BringToFront();
                form.Activate();
                TraceSelection("Standalone graph restored.");
            }
        }
    }

    /// <summary>
    /// Starts a continuous asset selection while the graph UI remains visible.
    /// Each selected asset is passed to the graph's callback until the live
    /// selection is canceled.
    /// </summary>
    public static async Task SelectAssetsContinuouslyWithWorkspaceVisibleAsync(
        IGraphWorkspaceDocument graph,
        AssetIDType assetIdType,
        AssetModule.AfterAssetSelected? afterSelected)
    {
        ArgumentNullException.ThrowIfNull(graph);

        // Each continuous selection starts a fresh diagnostics log.
        ResetSelectionTrace(
            $"Continuous selection requested. kind=asset, assetIdType={assetIdType}.");

        // Yield first so the graph button command has returned before the
        // live selection tool starts.
        await Task.Yield();

        // A floating graph has no workspace parent, so the current workspace is used instead if it
        // lists this graph among its documents.
        var workspace = graph.WorkspaceForm?.MdiParent as frmAssetGraphWorkspace;
        if (workspace is null && CurrentWorkspace is { IsDisposed: false } current &&
            current.Graphs.Contains(graph))
        {
            workspace = current;
        }

        // The graph UI stays shown, and only the map host is activated when the workspace is
        // visible.
        if (workspace is { Visible: true })
        {
            workspace.ActivateHostForMapSelection();
        }

        // If the live selection tool cannot be started, the method returns quietly and invokes no
        // callback.
        if (!AssetModule.TryBeginWorkspaceLiveSelectAsset(
                assetIdType,
                out string previousToolId))
        {
            return;
        }

        try
        {
            // Each pass waits for one pick. A null result ends the loop, as does cancellation
            // checked after each pick.
            while (true)
            {
                var selected =
                    await AssetModule.WaitForWorkspaceLiveSelectionAsync();
                if (selected is null)
                {
                    break;
                }

                // The asset type is read from the module's current selection state right after the
                // pick, and the id is the picked object's ToString.
                int selectedType = AssetModule.GetSelectedAssetType();
                string selectedId = selected.ToString();
                // Clears the recorded pick before the callback runs, so the next wait starts from
                // an empty selection.
                AssetModule.ResetWorkspaceLiveAssetSelection();

                // A blank id skips the callback, the status message and the counter, but the loop
                // goes on.
                if (!string.IsNullOrWhiteSpace(selectedId))
                {
                    afterSelected?.Invoke(selectedType, selectedId);
                    ServiceModule.ShowMsg(
                        GetAssetSelectedMessage(selectedType, selectedId),
                        MessageCategory.Info,
                        null);
                    Interlocked.Increment(
                        ref m_continuousSelectionProcessedCount);
                }

                var selectionService = AssetService.GetInstance();
                // The `!= false` test stops the loop when the service or its LiveSelectInfo is
                // missing, or when Canceled is true. The loop continues only when Canceled is
                // exactly false.
                if (selectionService?.LiveSelectInfo?.Canceled != false)
                {
                    break;
                }
            }
        }
        finally
        {
            // Ends the live selection and restores the previous tool id, also when a callback or
            // wait throws.
            AssetModule.EndWorkspaceLiveSelection(previousToolId);
        }
    }

    /// <summary>
    /// Hides every graph, starts asset selection, and restores the graph once
    /// the selection has finished.
    /// </summary>
    public static string SelectAssetWithWorkspaceHidden(
        IGraphWorkspaceDocument graph,
        AssetIDType assetIdType)
    {
        ResetSelectionTrace($"Selection requested. kind=asset, assetIdType={assetIdType}.");
        // The cast to object? fixes the lambda's result type, so the null return and the selection
        // result share one type.
        var selected = RunWithWorkspaceHidden(graph, () =>
        {
            if (!AssetModule.TryBeginWorkspaceLiveSelectAsset(
                    assetIdType, out string previousToolId))
            {
                return (object?)null;
            }

            try
            {
                // The inner finally ends the selection and restores the previous map tool before
                // RunWithWorkspaceHidden's finally shows the graph UI again.
                return AssetModule.WaitForWorkspaceLiveSelection();
            }
            finally
            {
                AssetModule.EndWorkspaceLiveSelection(previousToolId);
            }
        });
        // Returns an empty string when the selection could not start or nothing was picked.
        return selected?.ToString() ?? string.Empty;
    }

    /// <summary>
    /// Hides every graph, starts asset selection, and completes once the user
    /// selects an asset.
    /// </summary>
    public static async Task<string> SelectAssetWithWorkspaceHiddenAsync(
        IGraphWorkspaceDocument graph,
        AssetIDType assetIdType)
    {
        ResetSelectionTrace($"Selection requested. kind=asset, assetIdType={assetIdType}.");
        // Same steps as the synchronous version, but the wait is awaited, so the UI thread stays
        // free while the user picks.
        var selected = await RunWithWorkspaceHiddenAsync(graph, async () =>
        {
            if (!AssetModule.TryBeginWorkspaceLiveSelectAsset(
                    assetIdType, out string previousToolId))
            {
                return null;
            }

            try
            {
                return await AssetModule.WaitForWorkspaceLiveSelectionAsync();
            }
            finally
            {
                AssetModule.EndWorkspaceLiveSelection(previousToolId);
            }
        });
        return selected?.ToString() ?? string.Empty;
    }

    /// <summary>Equivalent to <see cref="SelectAssetWithWorkspaceHidden"/> for a pipe/link.</summary>
    public static object? SelectLineWithWorkspaceHidden(
        IGraphWorkspaceDocument graph)
    {
        // Returns the raw picked object rather than its id, and returns null when the line tool
        // cannot start or nothing is picked.
        ResetSelectionTrace("Selection requested. kind=line.");
        return RunWithWorkspaceHidden(graph, () =>
        {
            if (!AssetModule.TryBeginWorkspaceLiveSelectLine(
                    out string previousToolId))
            {
                return null;
            }

            try
            {
                return AssetModule.WaitForWorkspaceLiveSelection();
            }
            finally
            {
                AssetModule.EndWorkspaceLiveSelection(previousToolId);
            }
        });
    }

    /// <summary>Awaitable counterpart of <see cref="SelectLineWithWorkspaceHidden"/>.</summary>
    public static async Task<object?> SelectLineWithWorkspaceHiddenAsync(
        IGraphWorkspaceDocument graph)
    {
        ResetSelectionTrace("Selection requested. kind=line.");
        return await RunWithWorkspaceHiddenAsync(graph, async () =>
        {
            if (!AssetModule.TryBeginWorkspaceLiveSelectLine(
                    out string previousToolId))
            {
                return null;
            }

            try
            {
                return await AssetModule.WaitForWorkspaceLiveSelectionAsync();
            }
            finally
            {
                AssetModule.EndWorkspaceLiveSelection(previousToolId);
            }
        });
    }

    /// <summary>Selects one feature and then forwards it through the graph's existing asset callback.</summary>
    public static bool SelectOneAssetWithWorkspaceHidden(
        IGraphWorkspaceDocument graph,
        AssetIDType assetIdType,
        AssetModule.AfterAssetSelected? afterSelected)
    {
        // A blank or empty id means nothing was picked, so the callback and status message are
        // skipped and false is returned.
        var selectedId = SelectAssetWithWorkspaceHidden(graph, assetIdType);
        if (string.IsNullOrWhiteSpace(selectedId)) return false;

        // The type is read after the graph UI has been restored and is passed to the callback
        // together with the id. The user-facing message follows the callback.
        int selectedType = AssetModule.GetSelectedAssetType();
        afterSelected?.Invoke(selectedType, selectedId);
        ServiceModule.ShowMsg(
            GetAssetSelectedMessage(selectedType, selectedId),
            MessageCategory.Info,
            null);
        return true;
    }

    /// <summary>Awaitable asset variant preserving the one-feature callback contract.</summary>
    public static async Task<bool> SelectOneAssetWithWorkspaceHiddenAsync(
        IGraphWorkspaceDocument graph,
        AssetIDType assetIdType,
        AssetModule.AfterAssetSelected? afterSelected)
    {
        // Awaitable version of SelectOneAssetWithWorkspaceHidden, with the same blank-id rule,
        // callback order and message.
        var selectedId = await SelectAssetWithWorkspaceHiddenAsync(
            graph,
            assetIdType);
        if (string.IsNullOrWhiteSpace(selectedId)) return false;

        int selectedType = AssetModule.GetSelectedAssetType();
        afterSelected?.Invoke(selectedType, selectedId);
        ServiceModule.ShowMsg(
            GetAssetSelectedMessage(selectedType, selectedId),
            MessageCategory.Info,
            null);
        return true;
    }

    /// <summary>
    /// Closes the current graph workspace, if one is open, and cancels any
    /// pending graph restore.
    /// </summary>
    public static void CloseWorkspace()
    {
        // Any pending model-command restore is detached and cancelled first, so a waiting
        // OpenModelModuleGraphAsync ends with cancellation instead of running into its timeout.
        var pending = m_pendingRestore;
        m_pendingRestore = null;
        pending?.Completion.TrySetCanceled();

        var workspace = CurrentWorkspace;
        if (workspace is not null)
        {
            // The flag is set before Close so the closing workspace can skip its usual activation
            // on close.
            workspace.SuppressCloseActivation = true;
            workspace.Close();
        }
        // The state is dropped unconditionally after Close returns, so the next request builds a
        // new window for the current registration.
        m_workspace = null;
        m_projectContext = null;
    }

    public static async Task<bool> OpenSavedWorkspaceAsync(
        GraphWorkspaceInfo workspaceInfo)
    {
        // Same project-switch check as GetOrCreateWorkspace. A null workspace description returns
        // false without touching anything.
        if (workspaceInfo is null) return false;

        var registration = AssetService.GetInstance()?.AssetRegInfo;
        if (CurrentWorkspace is not null && !ReferenceEquals(
                m_projectContext, registration))
        {
            CloseWorkspace();
        }

        if (CurrentWorkspace is null)
        {
            m_projectContext = registration;
            m_workspace = new frmAssetGraphWorkspace();
            m_workspace.FormClosed += Workspace_FormClosed;
            ShowWorkspace(m_workspace, WinControl.GetMainWindow());
        }
        else if (!m_workspace!.PrepareToLoadWorkspace())
        {
            return false;
        }

        // The saved workspace is restored at the model's active time step.
        await m_workspace!.RestoreWorkspaceAsync(
            workspaceInfo,
            ModelWrapper.GetActiveTimeStep());
        m_workspace.BringToFront();
        m_workspace.Activate();
        return true;
    }

    public static async Task<bool> OpenNewWorkspaceAsync()
    {
        var registration = AssetService.GetInstance()?.AssetRegInfo;
        if (CurrentWorkspace is not null && !ReferenceEquals(
                m_projectContext, registration))
        {
            CloseWorkspace();
        }

        if (CurrentWorkspace is null)
        {
            m_projectContext = registration;
            m_workspace = new frmAssetGraphWorkspace();
            m_workspace.FormClosed += Workspace_FormClosed;
            ShowWorkspace(m_workspace, WinControl.GetMainWindow());
        }
        else if (!m_workspace!.PrepareToLoadWorkspace())
        {
            return false;
        }

        // An empty workspace description with time step -1 yields a blank workspace. Otherwise
        // this follows the same create-or-prepare rules as opening a saved one.
        await m_workspace!.RestoreWorkspaceAsync(
            new GraphWorkspaceInfo(),
            -1);
        m_workspace.BringToFront();
        m_workspace.Activate();
        return true;
    }

    /// <summary>Restores one saved graph into an existing workspace.</summary>
    public static async Task RestoreGraphAsync(frmAssetGraphWorkspace workspace, GraphInfo graphInfo, string? documentId)
    {
        if (workspace is null) throw new ArgumentNullException(nameof(workspace));
        if (graphInfo is null) throw new ArgumentNullException(nameof(graphInfo));

        // Saved placeholders without their assets, points or meshes are recreated as empty graphs
        // with the same document id. That path can throw for types the project does not offer.
        if (!IsGraphConfigured(graphInfo))
        {
            await CreateEmptyGraphAsync(workspace, graphInfo, documentId);
            return;
        }

        // Without a registration the project is treated as sewer.
        bool isWater = AssetService.GetInstance()?.AssetRegInfo?.IsWater() ?? false;
        IGraphWorkspaceDocument? graph = null;
        bool initialized = false;
        // Types with no case in the project's switch leave graph null and end in
        // NotSupportedException below. One example is SewerMultipleGraph in a water project.
        if (isWater) switch (graphInfo.GraphType)
        {
            case GraphType.PumpOperation:
                var pumpOperations = new frmPumpGraphEfficiency();
                graph = pumpOperations;
                initialized = pumpOperations.Init(graphInfo);
                break;
            case GraphType.TimeSeries:
                var single = new frmAssetGraph();
                graph = single;
                initialized = single.Init(graphInfo);
                break;
            case GraphType.Scatter:
                var scatter = new frmAssetScatterGraph();
                graph = scatter;
                initialized = scatter.Init(graphInfo);
                break;
            case GraphType.MultipleGraph:
                var multiple = new frmAssetGraphMultiple();
                graph = multiple;
                initialized = await multiple.InitAsync(graphInfo);
                break;
            case GraphType.Profile:
                var profile = new frmAssetGraphProfile();
                graph = profile;
                initialized = await profile.InitAsync(graphInfo);
                break;
            case GraphType.SurgeGraph:
                var surge = new Surge.frmSurgeGraph();
                graph = surge;
                initialized = surge.Init(graphInfo);
                break;
            case GraphType.SurgeMultipleGraph:
                var surgeMultiple = new Surge.frmSurgeGraphMultiple();
                graph = surgeMultiple;
                initialized = await surgeMultiple.InitAsync(graphInfo);
                break;
            case GraphType.SurgeProfile:
                var surgeProfile = new Surge.frmSurgeGraphProfile();
                graph = surgeProfile;
                initialized = await surgeProfile.InitAsync(graphInfo);
                break;
        }
        else switch (graphInfo.GraphType)
        {
            case GraphType.PumpOperation:
                var pumpOperations = new SWMM.frmSWMMPumpOperations();
                graph = pumpOperations;
                initialized = pumpOperations.Init(graphInfo);
                break;
            case GraphType.TimeSeries:
                var single = new SWMM.frmAssetSWMMGraph();
                graph = single;
                initialized = single.Init(graphInfo);
                break;
            case GraphType.Scatter:
                var scatter = new SWMM.frmAssetSWMMScatterGraph();
                graph = scatter;
                initialized = scatter.Init(graphInfo);
                break;
            case GraphType.MultipleGraph:
                var multiple = new SWMM.frmAssetSWMMGraphMultiple();
                graph = multiple;
                initialized = await multiple.InitAsync(graphInfo);
                break;
            case GraphType.Profile:
                var profile = new frmAssetSWMMGraphProfile();
                graph = profile;
                initialized = await profile.InitAsync(graphInfo);
                break;
            // The 2D sewer graphs are opened by model command and return here. Their layout,
            // options and document id are applied by OpenGraph from the pending restore.
            case GraphType.SewerMultipleGraph:
                await OpenModelModuleGraphAsync(
                    workspace,
                    graphInfo,
                    documentId,
                    ModelCmdType.Sewer2DMultipleGraph,
                    initializeFromGraphInfo: true);
                return;
            case GraphType.SewerProfile:
                await OpenModelModuleGraphAsync(
                    workspace,
                    graphInfo,
                    documentId,
                    ModelCmdType.Sewer2DProfile,
                    initializeFromGraphInfo: true);
                return;
        }

        if (graph is null)
            throw new NotSupportedException($"Graph type '{graphInfo.GraphType}' is not supported by this workspace.");
        if (!initialized)
        {
            // Only the sewer time-series form supplies a reason, which is appended to the error
            // text. The form is disposed because it was never added to the workspace.
            string? reason = (graph as SWMM.frmAssetSWMMGraph)?.InitializationError;
            graph.WorkspaceForm.Dispose();
            throw new InvalidOperationException(
                $"Graph '{graphInfo.GraphType}' could not be initialized."
                + (string.IsNullOrWhiteSpace(reason) ? "" : " " + reason));
        }
        // Add first, then layout, then ranges: the same order OpenGraph uses for a restored graph.
        workspace.AddGraph(graph, documentId);
        ChartDesignerLayoutManager.RestoreLayout(
            graph.WorkspaceForm,
            graphInfo.ChartLayout);
        GraphOptionPersistence.ApplyRanges(
            graph.WorkspaceForm,
            graphInfo.Options,
            includeXRange: true);
    }

    /// <summary>Distinguishes old saved wizard placeholders from restorable charts.</summary>
    internal static bool IsGraphConfigured(GraphInfo? graphInfo) => graphInfo switch
    {
        null => false,
        { GraphType: GraphType.TimeSeries or GraphType.SurgeGraph
            or GraphType.PumpOperation or GraphType.Scatter } =>
            !string.IsNullOrWhiteSpace(graphInfo.AssetId),
        { GraphType: GraphType.Profile or GraphType.SurgeProfile } =>
            graphInfo.AssetList?.Count > 0,
        { GraphType: GraphType.MultipleGraph or GraphType.SurgeMultipleGraph } =>
            graphInfo.AssetList?.Count > 0,
        { GraphType: GraphType.SewerMultipleGraph } =>
            graphInfo.MeshList?.Count > 0,
        { GraphType: GraphType.SewerProfile } =>
            graphInfo.Points?.Count >= 2,
        _ => false
    };

    private static async Task<IGraphWorkspaceDocument> CreateEmptyGraphAsync(
        frmAssetGraphWorkspace workspace,
        GraphInfo graphInfo,
        string? documentId)
    {
        if (workspace is null) throw new ArgumentNullException(nameof(workspace));
        if (graphInfo is null) throw new ArgumentNullException(nameof(graphInfo));

        bool isWater = AssetService.GetInstance()?.AssetRegInfo?.IsWater() ?? false;
        // Applies the same project-list and licence checks as the menu, so saved placeholders
        // cannot bring back a type the project does not offer.
        if (!GetNewGraphTypes(isWater).Contains(graphInfo.GraphType) ||
            !IsNewGraphAvailable(graphInfo.GraphType))
        {
            throw new NotSupportedException(
                $"Graph type '{graphInfo.GraphType}' is not available in this project.");
        }

        // Initialisation counts as successful unless a form has an empty-state step. Only the
        // profile forms have one.
        bool initialized = true;
        IGraphWorkspaceDocument graph;
        if (isWater) switch (graphInfo.GraphType)
        {
            case GraphType.TimeSeries:
                graph = new frmAssetGraph();
                break;
            case GraphType.Profile:
                var profile = new frmAssetGraphProfile();
                graph = profile;
                initialized = await profile.InitEmptyAsync(graphInfo);
                break;
            case GraphType.Scatter:
                graph = new frmAssetScatterGraph();
                break;
            case GraphType.PumpOperation:
                graph = new frmPumpGraphEfficiency();
                break;
            case GraphType.SurgeGraph:
                graph = new Surge.frmSurgeGraph();
                break;
            case GraphType.SurgeProfile:
                var surgeProfile = new Surge.frmSurgeGraphProfile();
                graph = surgeProfile;
                initialized = await surgeProfile.InitEmptyAsync(graphInfo);
                break;
            // MultipleGraph and SurgeMultipleGraph reach this branch, because multi-asset graphs
            // cannot start empty in a water project.
            default:
                throw new NotSupportedException(
                    $"Graph type '{graphInfo.GraphType}' cannot be created empty in a water project.");
        }
        else switch (graphInfo.GraphType)
        {
            case GraphType.TimeSeries:
                graph = new SWMM.frmAssetSWMMGraph();
                break;
            case GraphType.Profile:
                var profile = new frmAssetSWMMGraphProfile();
                graph = profile;
                initialized = await profile.InitEmptyAsync(graphInfo);
                break;
            case GraphType.Scatter:
                graph = new SWMM.frmAssetSWMMScatterGraph();
                break;
            case GraphType.PumpOperation:
                graph = new SWMM.frmSWMMPumpOperations();
                break;
            // The 2D multiple graph starts without data, while the 2D profile receives the graph
            // info. Both arrive through the pending-restore handoff.
            case GraphType.SewerMultipleGraph:
                return await OpenModelModuleGraphAsync(
                    workspace,
                    graphInfo,
                    documentId,
                    ModelCmdType.Sewer2DMultipleGraph,
                    initializeFromGraphInfo: false);
            case GraphType.SewerProfile:
                return await OpenModelModuleGraphAsync(
                    workspace,
                    graphInfo,
                    documentId,
                    ModelCmdType.Sewer2DProfile,
                    initializeFromGraphInfo: true);
            default:
                throw new NotSupportedException(
                    $"Graph type '{graphInfo.GraphType}' cannot be created empty in a sewer project.");
        }

        // A form that failed its empty initialisation is disposed here, because it never joined
        // the workspace.
        if (!initialized)
        {
            graph.WorkspaceForm.Dispose();
            throw new InvalidOperationException(
                $"Graph '{graphInfo.GraphType}' could not initialize its empty workspace state.");
        }
        workspace.AddGraph(graph, documentId);
        return graph;
    }

    private static async Task<IGraphWorkspaceDocument> OpenModelModuleGraphAsync(
        frmAssetGraphWorkspace workspace,
        GraphInfo graphInfo,
        string? documentId,
        ModelCmdType commandType,
        bool initializeFromGraphInfo)
    {
        // Only one model-command restore can be in flight, because OpenGraph can consume only the
        // single pending entry.
        if (m_pendingRestore is not null)
            throw new InvalidOperationException("Another graph is already being restored.");

        // Asynchronous continuations stop TrySetResult inside OpenGraph from resuming the awaiting
        // restore inline before OpenGraph has finished.
        var completion = new TaskCompletionSource<IGraphWorkspaceDocument>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        // The pending entry must exist before the command runs, so that an OpenGraph triggered
        // during the command finds it.
        m_pendingRestore = new PendingRestore
        {
            Workspace = workspace,
            DocumentId = documentId,
            ChartLayout = graphInfo.ChartLayout,
            Options = graphInfo.Options,
            Completion = completion
        };
        ModelService.GetInstance().RunModelCmd(new ModelCmdInfo
        {
            ModelCmdType = commandType,
            DataObject = initializeFromGraphInfo ? graphInfo : null
        });

        // Waits at most 30 seconds for OpenGraph, NotifyPendingGraphRestoreFailed, or a close to
        // settle the task.
        var completed = await Task.WhenAny(
            completion.Task,
            Task.Delay(TimeSpan.FromSeconds(30)));
        if (completed != completion.Task)
        {
            // Clears the pending entry only if it is still this call's own entry, so a newer
            // restore is left untouched.
            if (ReferenceEquals(m_pendingRestore?.Completion, completion))
                m_pendingRestore = null;
            throw new TimeoutException(
                $"Graph '{graphInfo.GraphType}' timed out while opening.");
        }
        // Rethrows any failure or cancellation that was set on the completion task.
        return await completion.Task;
    }

    private static frmAssetGraphWorkspace? m_workspace;
    /// <summary>
    /// The registration object that was current when the workspace was created. It is compared by
    /// reference to detect a project switch.
    /// </summary>
    private static object? m_projectContext;
    /// <summary>
    /// Non-null only between the start of a model-command restore and its completion, failure,
    /// cancellation or timeout.
    /// </summary>
    private static PendingRestore? m_pendingRestore;

    /// <summary>
    /// Carries what OpenGraph needs to finish a model-command restore: the target workspace, the
    /// document id, the saved layout and options, and the task to complete.
    /// </summary>
    private sealed class PendingRestore
    {
        public frmAssetGraphWorkspace? Workspace { get; set; }
        public string? DocumentId { get; set; }
        public string? ChartLayout { get; set; }
        public GraphOptionInfo? Options { get; set; }
        public TaskCompletionSource<IGraphWorkspaceDocument>? Completion { get; set; }
    }

    /// <summary>
    /// Does nothing when no restore is pending. A blank message is replaced with a generic one
    /// before the pending task is failed.
    /// </summary>
    public static void NotifyPendingGraphRestoreFailed(string? message)
    {
        var pending = m_pendingRestore;
        if (pending is null) return;
        m_pendingRestore = null;
        pending.Completion!.TrySetException(
            new InvalidOperationException(string.IsNullOrWhiteSpace(message)
                ? "The graph could not be restored."
                : message));
    }

    /// <summary>
    /// Reacts only to the current workspace, so a late close event from a replaced window cannot
    /// clear the new one. Any pending restore is cancelled.
    /// </summary>
    private static void Workspace_FormClosed(object? sender, FormClosedEventArgs e)
    {
        if (ReferenceEquals(sender, m_workspace))
        {
            var pending = m_pendingRestore;
            m_pendingRestore = null;
            pending?.Completion!.TrySetCanceled();
            m_workspace = null;
            m_projectContext = null;
        }
    }

    /// <summary>
    /// Passed to the selection coordinator. It cancels the live map selection only while the asset
    /// service exists.
    /// </summary>
    private static void CancelLiveSelection()
    {
        if (AssetService.GetInstance() is not null)
        {
            AssetModule.CancelLiveSelect();
        }
    }
}
