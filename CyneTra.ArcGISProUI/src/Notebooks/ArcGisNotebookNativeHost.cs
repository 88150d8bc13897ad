/*
 * Connects project-owned notebooks under the data root's Automation/Notebooks folder to ArcGIS
 * Pro's Catalog and its native notebook editor. RequireCurrent compares a freshly captured project
 * context with the caller's context, and RequireOwned also confirms that a path belongs to its
 * notebook. Both checks are repeated after thread switches and awaits, because the project can
 * change in between. Catalog reads and writes run on QueuedTask, while pane checks, Catalog
 * selection and the open command run on the WPF dispatcher. Copy reconciliation plans Catalog
 * changes, requires native notebook panes to be closed, applies the changes and tries to undo them
 * if any step fails.
 */
namespace CyneTra.ArcGISProUI.Notebooks;

using CyneTra.Application.Notebooks;
using CyneTra.Application.Scripts;
using CyneTra.AssetModule.Notebooks;

internal sealed class ArcGisNotebookNativeHost : INotebookNativeHost
{
    /// <summary>
    /// Pane ID that RequireClosed searches for, and command ID that OpenAsync runs against the
    /// current Catalog selection.
    /// </summary>
    private const string NotebookPane = "esri_geoprocessing_proNotebookPane";
    private const string OpenCommand = "esri_notebookOpenButton";

    /// <summary>
    /// Captures a new context and throws if none exists, or if its revision, data root or project
    /// key differs from the caller's snapshot, so any operation stops partway rather than acting on
    /// another project.
    /// </summary>
    private static void RequireCurrent(ScriptProjectContext context)
    {
        ScriptProjectContext? active = new NotebookLibrary().CaptureContext();
        if (active == null ||
            active.ContextRevision != context.ContextRevision ||
            !NotebookNativeSelection.SamePath(active.DataRoot, context.DataRoot) ||
            !NotebookNativeSelection.SamePath(active.ProjectKey, context.ProjectKey))
            throw new InvalidOperationException(
                "The AquaTwin project changed or closed. Refresh Notebooks and try again.");
    }

    /// <summary>
    /// Derives the notebook id from the first segment of mainPath relative to the notebooks folder,
    /// then requires the library to report that same main path for that id. For example, with
    /// DataRoot C:\d and mainPath C:\d\Automation\Notebooks\nb1\main.ipynb, the relative path is
    /// nb1\main.ipynb and the id is nb1.
    /// </summary>
    private static void RequireOwned(ScriptProjectContext context, string mainPath)
    {
        RequireCurrent(context);
        string relative = Path.GetRelativePath(Path.Combine(
            context.DataRoot, "Automation", "Notebooks"), mainPath);
        // Splitting on both separator kinds keeps the id correct whichever separator the relative
        // path contains.
        string notebookId = relative.Split(
            new[] { Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar })[0];
        ScriptResult<string> owner = new NotebookLibrary().GetMainPath(context, notebookId);
        // The library message is appended in both failure cases, a failed lookup and a mismatched
        // path.
        if (!owner.Succeeded || !NotebookNativeSelection.SamePath(owner.Value, mainPath))
            throw new InvalidOperationException(
                "The notebook path no longer matches its project owner. " + owner.Message);
    }

    /// <summary>
    /// RequireClosed throws off the UI thread, so this wrapper marshals it onto the dispatcher for
    /// callers on other threads.
    /// </summary>
    public Task RequireClosedAsync(ScriptProjectContext context)
        => System.Windows.Application.Current.Dispatcher
            .InvokeAsync(() => RequireClosed(context)).Task;

    public void RequireClosed(ScriptProjectContext context)
    {
        if (!System.Windows.Application.Current.Dispatcher.CheckAccess())
            throw new InvalidOperationException(
                "Notebook file changes must run on the Pro UI thread.");
        RequireCurrent(context);
        // Any open native notebook pane blocks the operation, not only a pane showing this
        // notebook.
        if (ArcGIS.Desktop.Framework.FrameworkApplication.Panes.Find(NotebookPane).Count() != 0)
            throw new InvalidOperationException(
                "Close all native notebook views first. Save or discard their edits in Pro,"
                + " then retry this operation.");
    }

    /// <summary>
    /// Registers the notebook in Catalog, or finds its existing entry, and discards the returned
    /// item.
    /// </summary>
    public Task EnsureRegisteredAsync(ScriptProjectContext context, string mainPath)
        => ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
        {
            RequireOwned(context, mainPath);
            _ = Register(mainPath);
        });

    /// <summary>
    /// Returns the single existing Catalog item for the path, throws on duplicates, or else creates
    /// and adds a path item. The added callback fires only for a newly added item, so callers can
    /// later undo only their own additions. The final lookup re-reads Catalog, and SingleOrDefault
    /// throws if more than one entry now matches.
    /// </summary>
    private static ArcGIS.Desktop.Core.Item Register(
        string path, Action<ArcGIS.Desktop.Core.Item>? added = null)
    {
        ArcGIS.Desktop.Core.Item[] matches = ArcGIS.Desktop.Core.Project.Current
            .GetItems<ArcGIS.Desktop.Core.Item>()
            .Where(item => NotebookNativeSelection.SamePath(item.Path, path)).ToArray();
        if (matches.Length > 1)
            throw new InvalidOperationException(
                "Catalog contains multiple references to this notebook. Resolve them in"
                + " Catalog, then retry.");
        if (matches.Length == 1) return matches[0];
        var item = ArcGIS.Desktop.Core.ItemFactory.Instance.Create(
            path, ArcGIS.Desktop.Core.ItemFactory.ItemType.PathItem);
        if (item is not ArcGIS.Desktop.Core.IProjectItem projectItem
            || !ArcGIS.Desktop.Core.Project.Current.AddItem(projectItem))
            throw new InvalidOperationException(
                "Pro could not add the existing notebook to Catalog.");
        added?.Invoke(item);
        return ArcGIS.Desktop.Core.Project.Current.GetItems<ArcGIS.Desktop.Core.Item>()
            .SingleOrDefault(candidate => NotebookNativeSelection.SamePath(candidate.Path, path))
            ?? throw new InvalidOperationException(
                "Pro did not expose the notebook after Catalog registration.");
    }

    /// <summary>
    /// Registration happens on QueuedTask first; the selection and open command then run on the
    /// dispatcher with the item that registration returned.
    /// </summary>
    public async Task<string> OpenAsync(ScriptProjectContext context, string mainPath)
    {
        ArcGIS.Desktop.Core.Item item = await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
        {
            RequireOwned(context, mainPath);
            return Register(mainPath);
        });
        // InvokeAsync with an async lambda yields a task of a task; Unwrap flattens it so the
        // caller awaits the whole open sequence.
        return await System.Windows.Application.Current.Dispatcher.InvokeAsync(async () =>
        {
            RequireOwned(context, mainPath);
            ArcGIS.Desktop.Core.IProjectWindow catalog = ArcGIS.Desktop.Core.Project.GetCatalogPane(true)
                ?? throw new InvalidOperationException("The Pro Catalog pane is unavailable.");
            (catalog as ArcGIS.Desktop.Framework.Contracts.DockPane)?.Activate();
            // The selection is cleared first so it holds only this item, because the open command
            // acts on whatever Catalog has selected.
            catalog.ClearSelection();
            await catalog.SelectItemAsync(item);
            // Other dispatcher work can run during the selection await, so ownership and the exact
            // single selection are checked again before the command runs.
            RequireOwned(context, mainPath);
            NotebookNativeSelection.RequireExactSelection(
                catalog.SelectedItems.Select(selected => selected.Path), mainPath);
            ArcGIS.Desktop.Framework.IPlugInWrapper command =
                ArcGIS.Desktop.Framework.FrameworkApplication.GetPlugInWrapper(OpenCommand, true);
            if (command is not System.Windows.Input.ICommand runnableCommand
                || !runnableCommand.CanExecute(null))
                throw new InvalidOperationException(
                    "Pro's Open notebook command is unavailable for the selected file.");
            runnableCommand.Execute(null);
            // The method returns once the open command has been executed, without waiting for a
            // pane to appear.
            return "Open requested: " + mainPath;
        }).Task.Unwrap();
    }

    /// <summary>
    /// Requires closed native panes, then removes every Catalog item whose path matches mainPath.
    /// It returns true if at least one item matched and false if none did.
    /// </summary>
    public async Task<bool> RemoveReferenceAsync(ScriptProjectContext context, string mainPath)
    {
        await RequireClosedAsync(context);
        return await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
        {
            RequireOwned(context, mainPath);
            ArcGIS.Desktop.Core.Item[] matches = ArcGIS.Desktop.Core.Project.Current
                .GetItems<ArcGIS.Desktop.Core.Item>()
                .Where(item => NotebookNativeSelection.SamePath(item.Path, mainPath)).ToArray();
            foreach (ArcGIS.Desktop.Core.Item item in matches)
            {
                if (item is not ArcGIS.Desktop.Core.IProjectItem projectItem
                    || !ArcGIS.Desktop.Core.Project.Current.RemoveItem(projectItem))
                    throw new InvalidOperationException(
                        "Pro could not remove all notebook references. Its files were not"
                        + " changed. Check Catalog before retrying.");
            }
            return matches.Length != 0;
        });
    }

    internal async Task ReconcileCopiedLibraryAsync(
        ScriptProjectContext sourceContext, string destinationDataRoot,
        IReadOnlyList<string> ownedMainRelativePaths)
    {
        // This first pass only reads Catalog to decide whether any changes are needed; the pane
        // check and the changes come after it.
        NotebookCatalogCopyPlan pending = await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
        {
            RequireCurrent(sourceContext);
            NotebookCatalogCopyPlan.ValidateDestination(
                sourceContext, destinationDataRoot, ownedMainRelativePaths);
            return NotebookCatalogCopyPlan.Create(
                sourceContext.DataRoot, destinationDataRoot,
                ArcGIS.Desktop.Core.Project.Current.GetItems<ArcGIS.Desktop.Core.Item>()
                    .Select(x => x.Path),
                ownedMainRelativePaths);
        });
        // An empty plan returns here without requiring closed panes.
        if (pending.Add.Count == 0 && pending.Remove.Count == 0) return;
        await RequireClosedAsync(sourceContext);
        // The destination is validated again and the plan rebuilt from a new Catalog snapshot,
        // because Catalog may have changed since the first pass.
        await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
        {
            RequireCurrent(sourceContext);
            NotebookCatalogCopyPlan.ValidateDestination(
                sourceContext, destinationDataRoot, ownedMainRelativePaths);
            ArcGIS.Desktop.Core.Item[] items = ArcGIS.Desktop.Core.Project.Current
                .GetItems<ArcGIS.Desktop.Core.Item>().ToArray();
            NotebookCatalogCopyPlan plan = NotebookCatalogCopyPlan.Create(
                sourceContext.DataRoot, destinationDataRoot,
                items.Select(x => x.Path), ownedMainRelativePaths);
            List<ArcGIS.Desktop.Core.Item> removed = new();
            List<ArcGIS.Desktop.Core.Item> registered = new();
            try
            {
                // Register reports only items it newly adds, so existing entries it reuses are
                // never removed during rollback.
                foreach (string path in plan.Add)
                    Register(path, registered.Add);
                // Removals are taken from the same snapshot the plan was built from, matching each
                // item's path against plan.Remove.
                foreach (ArcGIS.Desktop.Core.Item item in items.Where(
                             x => plan.Remove.Any(path => NotebookNativeSelection.SamePath(path, x.Path))))
                {
                    if (item is not ArcGIS.Desktop.Core.IProjectItem projectItem
                        || !ArcGIS.Desktop.Core.Project.Current.RemoveItem(projectItem))
                        throw new InvalidOperationException(
                            "Pro could not remove an old owned notebook reference: " + item.Path);
                    removed.Add(item);
                }
                // Kept inside the try so that a project change during the edits also triggers
                // rollback.
                RequireCurrent(sourceContext);
            }
            catch (Exception error)
            {
                // Rollback re-adds removed items and then removes newly registered ones. Each
                // failure is recorded and the loop continues, and the thrown error reports whether
                // restoration was complete.
                List<string> failures = new();
                foreach (ArcGIS.Desktop.Core.Item item in removed)
                {
                    try
                    {
                        if (!ArcGIS.Desktop.Core.Project.Current.AddItem(
                                (ArcGIS.Desktop.Core.IProjectItem)item))
                            failures.Add("Could not restore " + item.Path);
                    }
                    catch (Exception restoreError)
                    {
                        failures.Add(restoreError.Message);
                    }
                }
                foreach (ArcGIS.Desktop.Core.Item item in registered)
                {
                    try
                    {
                        if (!ArcGIS.Desktop.Core.Project.Current.RemoveItem(
                                (ArcGIS.Desktop.Core.IProjectItem)item))
                            failures.Add("Could not remove copied reference " + item.Path);
                    }
                    catch (Exception removeError)
                    {
                        failures.Add(removeError.Message);
                    }
                }
                throw new InvalidOperationException(
                    "The copied notebook Catalog references were not reconciled. " + error.Message
                    + (failures.Count == 0
                        ? " Previous references were restored."
                        : " Catalog restoration is incomplete: " + string.Join("; ", failures)),
                    error);
            }
        });
        // At this point the Catalog edits are already applied, so a failure of the final pane
        // check is wrapped in a message that says so.
        try
        {
            await RequireClosedAsync(sourceContext);
        }
        catch (Exception error)
        {
            throw new InvalidOperationException(
                "The copied notebook Catalog references changed, but the native editor check"
                + " did not complete. " + error.Message, error);
        }
    }

    /// <summary>
    /// Builds a plan with no owned paths and reports whether that plan has anything to remove.
    /// </summary>
    internal Task<bool> HasOwnedReferencesAsync(
        ScriptProjectContext sourceContext, string destinationDataRoot)
        => ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
        {
            RequireCurrent(sourceContext);
            return NotebookCatalogCopyPlan.Create(
                sourceContext.DataRoot, destinationDataRoot,
                ArcGIS.Desktop.Core.Project.Current.GetItems<ArcGIS.Desktop.Core.Item>()
                    .Select(x => x.Path),
                Array.Empty<string>()).Remove.Count != 0;
        });
}
