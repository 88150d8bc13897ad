/*
 * Fills a WinForms TreeView with project scripts and turns its mouse, keyboard, drag-and-drop and
 * context-menu events into script commands. It works in two modes. Without singleProgramId, one
 * root lists every program. With it, the tree is a single-program tab whose root is that program,
 * and whose files and folders load lazily in pages of 256 entries. Every node carries a
 * ScriptNodeBinding holding the project context it was built against. Refresh rebuilds the nodes
 * and bumps treeRevision, so gestures, commands and pending moves recheck the binding object, the
 * revision and the current context before they act. Folder listings, editor registrations and the
 * tab's images and font are owned here and released in Dispose.
 */
using CyneTra.ArcGISNative;
using CyneTra.Application.Scripts;

namespace CyneTra.AssetModule.Scripts;

/// <summary>Shows project scripts in a tree and handles its explorer commands.</summary>
internal sealed partial class ScriptTreeController : IDisposable
{
    private readonly TreeView tree;
    /// <summary>
    /// When non-null, the controller runs as a single-program tab. Every mode-dependent branch
    /// below tests this field.
    /// </summary>
    private readonly string? singleProgramId;
    /// <summary>
    /// When this returns true in tab mode, EditorMutationBlocked disables the New File, New Folder
    /// and Rename menu items.
    /// </summary>
    private readonly Func<bool>? editorMutationsBlocked;
    /// <summary>
    /// The project context the tab was pinned to at construction. Refresh invalidates the
    /// controller for good once a fresh capture no longer matches it.
    /// </summary>
    private readonly ScriptProjectContext? singleProgramContext;
    /// <summary>
    /// Set only by Invalidate and never cleared. While set, Refresh shows the no-project
    /// placeholder and Execute ignores every command.
    /// </summary>
    private bool permanentlyInvalidated;
    private readonly ScriptLibrary library;
    /// <summary>
    /// The handle returned by ScriptProgramRefresh.Register. Dispose releases it first, so change
    /// notifications stop before the rest is torn down.
    /// </summary>
    private readonly IDisposable programRefresh;
    private readonly IScriptDialogs dialogs;
    /// <summary>
    /// When supplied, replaces the example gallery. CreateFromExample then skips its eligibility
    /// recheck.
    /// </summary>
    private readonly Func<IWin32Window, bool, string, ScriptExample?>? examplePicker;
    /// <summary>
    /// True while the example picker is open. It blocks a second request and disables the menu
    /// entry.
    /// </summary>
    private bool choosingExample;
    private readonly Func<ScriptProjectContext, ScriptDocument, Form> editorFactory;
    private readonly Action<ScriptProjectContext, string, IWin32Window> runScript;
    private readonly Func<IWin32Window?>? editorOwner;
    private readonly Action<ScriptExplorerTarget>? openInFileExplorer;
    /// <summary>
    /// Editors opened from this tree. Entries are removed on FormClosed, or in Refresh when a form
    /// turns up already disposed.
    /// </summary>
    private readonly List<Form> openEditors = new();
    /// <summary>
    /// Holds registrations only for editors that are not ScriptEditorForm. ReleaseEditor disposes
    /// an entry and removes it.
    /// </summary>
    private readonly Dictionary<Form, IDisposable> editorRegistrations = new();
    /// <summary>
    /// Open paged enumerations keyed by folder node. An entry exists only while more pages may
    /// remain.
    /// </summary>
    private readonly Dictionary<TreeNode, ScriptFolderEnumeration> folderListings = new();
    /// <summary>
    /// Pages read so far per folder node. The count survives after the listing finishes, so
    /// CaptureFolderView can ask RestoreFolderView to read the same number again.
    /// </summary>
    private readonly Dictionary<TreeNode, int> folderPageCounts = new();
    private readonly ContextMenuStrip menu = new();
    private ImageList? editorImages;
    /// <summary>
    /// The tree's ImageList from before tab mode took over. Dispose restores it, but only if the
    /// tab's own list is still installed.
    /// </summary>
    private ImageList? previousImages;
    /// <summary>
    /// The bitmaps behind editorImages, kept by key so the New File and New Folder menu items can
    /// show the same art.
    /// </summary>
    private readonly Dictionary<string, Bitmap> editorArtwork = new(StringComparer.Ordinal);
    private Font? rootBoldFont;
    /// <summary>
    /// The root font from before the bold tab font was applied. Dispose puts it back.
    /// </summary>
    private Font? previousRootFont;
    private bool disposed;
    private TreeNode? root;
    /// <summary>
    /// The node and binding under the last single left press. A double-click acts only on that same
    /// node while it still carries that same binding object.
    /// </summary>
    private TreeNode? runGestureNode;
    private ScriptNodeBinding? runGestureBinding;
    private bool projectAvailable = true;
    private string lastWarning = "";
    /// <summary>
    /// Incremented by Refresh and Invalidate. Operations capture it, and IsCurrentNode rejects them
    /// once any rebuild has happened.
    /// </summary>
    private long treeRevision;

    /// <summary>
    /// Every collaborator except the tree and the library is optional, and a default is filled in
    /// below for each one that is left null.
    /// </summary>
    internal ScriptTreeController(
        TreeView tree,
        ScriptLibrary library,
        IScriptDialogs? dialogs = null,
        Func<ScriptProjectContext, ScriptDocument, Form>? editorFactory = null,
        Action<ScriptProjectContext, string, IWin32Window>? runScript = null,
        string? singleProgramId = null,
        ScriptProjectContext? singleProgramContext = null,
        Func<IWin32Window?>? editorOwner = null,
        Action<ScriptExplorerTarget>? openInFileExplorer = null,
        Func<IWin32Window, bool, string, ScriptExample?>? examplePicker = null,
        Func<bool>? editorMutationsBlocked = null)
    {
        this.tree = tree;
        this.examplePicker = examplePicker;
        this.singleProgramId = singleProgramId;
        this.editorMutationsBlocked = editorMutationsBlocked;
        // Tab mode pins a context, either the one passed in or a fresh capture. List mode pins
        // none and recaptures on each Refresh.
        this.singleProgramContext = singleProgramId is null
            ? null
            : singleProgramContext ?? library.CaptureContext();
        this.library = library;
        this.openInFileExplorer = openInFileExplorer;
        this.dialogs = dialogs ?? new ScriptDialogs();
        this.editorFactory = editorFactory ?? CreateEditor;
        // The default owner is the application main window, falling back to the form that hosts
        // the tree.
        this.editorOwner = editorOwner ?? (() => WinControl.GetMainWindow() ?? tree.FindForm());
        // Without a supplied runner, runs go through the shared run coordinator with the owner
        // chosen by ResolveRunOwner.
        this.runScript = runScript ?? ((context, id, owner) =>
        {
            ScriptRunCoordinator.Instance.RunPreparedAsync(library, context, id, owner);
        });
        tree.MouseDown += Tree_MouseDown;
        tree.NodeMouseDoubleClick += Tree_NodeMouseDoubleClick;
        tree.BeforeExpand += Tree_BeforeExpand;
        tree.KeyDown += Tree_KeyDown;
        tree.Disposed += Tree_Disposed;
        // The image list, DPI, colour and font hooks, and drag-and-drop exist only in tab mode.
        // Dispose removes these handlers in both modes, and removing a handler that was never
        // added does nothing.
        if (singleProgramId is not null)
        {
            previousImages = tree.ImageList;
            tree.HandleCreated += RefreshEditorPresentation;
            ScriptDpi.Subscribe(tree, "DpiChangedAfterParent", RefreshEditorPresentation);
            tree.SystemColorsChanged += RefreshEditorPresentation;
            tree.FontChanged += RefreshEditorPresentation;
            RefreshEditorPresentation();
            tree.AllowDrop = true;
            tree.ItemDrag += Tree_ItemDrag;
            tree.DragEnter += Tree_DragOver;
            tree.DragOver += Tree_DragOver;
            tree.DragDrop += Tree_DragDrop;
            tree.QueryContinueDrag += Tree_QueryContinueDrag;
        }
        menu.Opening += Menu_Opening;
        // When a program changes elsewhere, the tree refreshes quietly with showWarnings false and
        // tries to reselect that id.
        programRefresh = ScriptProgramRefresh.Register(
            tree,
            library.CaptureContext,
            id => Refresh(id, false));
    }

    /// <summary>
    /// Finds or creates the node keyed "ScriptRoot", so calling this again reuses the same node. It
    /// records whether a project is available, then rebuilds through Refresh.
    /// </summary>
    internal void AttachRoot(bool projectAvailable = true)
    {
        this.projectAvailable = projectAvailable;
        root = tree.Nodes["ScriptRoot"] ?? tree.Nodes.Add("ScriptRoot", "Python Scripting");
        if (singleProgramId is null) root.Text = "Python Scripting";
        if (singleProgramId is not null)
        {
            // A reused attachment can have its previous program's bold font.
            if (!ReferenceEquals(root.NodeFont, rootBoldFont))
                previousRootFont = root.NodeFont;
            // rootBoldFont is created by RefreshEditorPresentation, which the constructor calls in
            // this mode.
            root.NodeFont = rootBoldFont!;
            SetEditorNodeImage(root, "Program");
        }
        root.ContextMenuStrip = menu;
        Refresh();
    }

    /// <summary>
    /// Rebuilds the root's children from the library. Expansion state is captured before the folder
    /// listings and page counts are discarded, because CaptureFolderView reads folderPageCounts.
    /// Gestures and pending moves are dropped, and the revision is bumped, before any node is
    /// replaced.
    /// </summary>
    internal void Refresh(string? selectId = null, bool showWarnings = true)
    {
        // Only tab mode restores a selection. An empty string means the root was selected, and
        // null means there is nothing to restore.
        string? selectedPath = singleProgramId is not null && IsScriptNode(tree.SelectedNode) &&
            tree.SelectedNode is { Tag: ScriptNodeBinding selected }
            ? selected.RelativePath ?? ""
            : null;
        // The context the old nodes were built on. The old view is restored only if the fresh
        // context still matches it.
        ScriptProjectContext? originalContext = (root?.Tag as ScriptNodeBinding)?.Context;
        // Expansion is captured only once the root is bound to a program, so the first load has no
        // view to restore.
        FolderView? singleProgramView = singleProgramId is not null && root?.Tag is ScriptNodeBinding { ScriptId: { } }
            ? CaptureFolderView(root, selectedPath)
            : null;
        // Any saved gesture or move would point at nodes that are about to be discarded.
        ClearRunGesture();
        ClearPendingMove();
        treeRevision++;
        DisposeFolderListings();
        // If the root was never attached, or now belongs to another tree, stale state is still
        // dropped but no nodes are built.
        if (root is null || !ReferenceEquals(root.TreeView, tree)) return;
        menu.Close();
        selectId ??= (tree.SelectedNode?.Tag as ScriptNodeBinding)?.ScriptId;
        // With projectAvailable false nothing is captured, and everything below treats the project
        // as closed.
        ScriptProjectContext? freshContext = projectAvailable ? library.CaptureContext() : null;
        // Revalidate every synchronous open editor before any async result can resume.
        ScriptEditorForm.RevalidateOpen(freshContext);
        // A tab never rebinds. If its pinned context no longer matches the project, the tab is
        // disabled permanently.
        if (singleProgramId is not null &&
            (singleProgramContext is null || !singleProgramContext.Matches(freshContext)))
            Invalidate();
        // Null after invalidation. List mode uses the fresh capture, and tab mode keeps its pinned
        // context even while the project is unchanged.
        ScriptProjectContext? freshContextForTab = permanentlyInvalidated ? null : singleProgramId is null ? freshContext : singleProgramContext;
        // The list is copied because disposed forms are removed from it during the loop.
        foreach (Form window in openEditors.ToArray())
        {
            // A form that was disposed without its FormClosed reaching this controller is dropped
            // here, and its registration is released.
            if (window.IsDisposed)
            {
                openEditors.Remove(window);
                ReleaseEditor(window);
            }
            else if (window is IProjectBoundScriptEditor projectEditor)
            {
                projectEditor.Revalidate(freshContextForTab);
                // An editor no longer bound to the current context loses its registration, but it
                // stays in openEditors until it closes.
                if (freshContextForTab is null || !projectEditor.IsBoundTo(freshContextForTab))
                    ReleaseEditor(window);
            }
        }

        // Preserve unsaved editors during transient context drift; do not
        // certify missing files against an already-invalid freshness snapshot.
        root.Tag = new ScriptNodeBinding(null, freshContextForTab, null, false);

        // The placeholder binding has no ScriptId, so the menu offers New and Import. Its context
        // may be null, which disables them.
        root.Nodes.Clear();
        // Closed or invalidated project: the root stays empty and the tooltip explains why.
        if (freshContextForTab is null)
        {
            root.ToolTipText = "Open an AquaTwin project to create scripts.";
            return;
        }

        // On success, warnings become the tooltip text; on failure the result message does.
        ScriptResult<IReadOnlyList<ScriptDefinition>> result = library.List(freshContextForTab);
        if (result.Succeeded)
        {
            // A program tab owns exactly its immutable program.
            foreach (ScriptDefinition script in result.Value.Where(s =>
                singleProgramId is null || s.ScriptId == singleProgramId))
            {
                // In tab mode, at most the one matching program is handled, and the root itself
                // becomes its node. If the program is not listed, the root keeps the placeholder
                // binding and stays empty.
                if (singleProgramId is not null)
                {
                    root.Text = script.Name;
                    root.Tag = new ScriptNodeBinding(script.ScriptId, freshContextForTab);
                    LoadFolder(root, (ScriptNodeBinding)root.Tag, showWarnings);
                    // The old expansion is reapplied only when it came from the same project
                    // context.
                    if (singleProgramView is not null &&
                        freshContextForTab.Matches(originalContext))
                    {
                        RestoreFolderView(root, singleProgramView, selectedPath, showWarnings);
                        if (selectedPath is not null)
                        {
                            // If the previously selected path no longer exists, selection falls
                            // back to the root. The FirstOrDefault keeps only a node whose Name
                            // equals the path exactly.
                            tree.SelectedNode = selectedPath.Length == 0
                                ? root
                                : root.Nodes.Find(selectedPath, true)
                                    .FirstOrDefault(n => n.Name == selectedPath) ?? root;
                        }
                    }
                    else root.Expand();
                    continue;
                }
                // Program rows are keyed by script id, so lookups such as root.Nodes[id] in
                // CreateFromExample can find them.
                TreeNode child = root.Nodes.Add(script.ScriptId, script.Name, "ScriptDocument", "ScriptDocument");
                child.Tag = new ScriptNodeBinding(script.ScriptId, freshContextForTab);
                child.ContextMenuStrip = menu;
                if (script.ScriptId == selectId) tree.SelectedNode = child;
            }
            root.ToolTipText = string.Join(Environment.NewLine, result.Warnings);
        }
        else root.ToolTipText = result.Message;
        // An error dialog appears only when the tooltip text differs from the last text shown.
        // Quiet refreshes do not update lastWarning, so a warning first met quietly still shows on
        // the next loud refresh.
        if (showWarnings && root.ToolTipText.Length > 0 && root.ToolTipText != lastWarning)
            dialogs.ShowError(tree, root.ToolTipText);
        if (showWarnings) lastWarning = root.ToolTipText;
    }

    /// <summary>
    /// True only for nodes in this tree that carry a ScriptNodeBinding and have the root as an
    /// ancestor, the root itself included. Load-more nodes, loading placeholders and the move
    /// notice fail this test.
    /// </summary>
    private bool IsScriptNode(TreeNode? node)
    {
        if (!ReferenceEquals(node?.TreeView, tree) || node.Tag is not ScriptNodeBinding) return false;
        for (TreeNode? c = node; c is not null; c = c.Parent) if (ReferenceEquals(c, root)) return true;
        return false;
    }

    /// <summary>
    /// Releases every open enumeration and forgets page counts. It runs before a rebuild or
    /// invalidation, because the nodes these are keyed by are about to be discarded.
    /// </summary>
    private void DisposeFolderListings()
    {
        foreach (ScriptFolderEnumeration listing in folderListings.Values) listing.Dispose();
        folderListings.Clear();
        folderPageCounts.Clear();
    }

    /// <summary>
    /// A snapshot of one folder node: pages read, whether it was expanded, and the child folders
    /// worth restoring, keyed by relative path.
    /// </summary>
    private sealed record FolderView(
        int Pages,
        bool Expanded,
        Dictionary<string, FolderView> Children);

    /// <summary>
    /// Walks the tree depth-first. A child folder is kept only if it is expanded, has kept
    /// descendants, or lies on the selected path. For example, with "a/b/c.py" selected, folders
    /// "a" and "a/b" are kept even when collapsed.
    /// </summary>
    private FolderView CaptureFolderView(TreeNode node, string? selectedPath)
    {
        var children = new Dictionary<string, FolderView>(StringComparer.Ordinal);
        foreach (TreeNode child in node.Nodes)
        {
            if (child.Tag is not ScriptNodeBinding { IsFolder: true, RelativePath: { } path }) continue;
            FolderView view = CaptureFolderView(child, selectedPath);
            if (view.Expanded || view.Children.Count > 0 || selectedPath == path
                || selectedPath?.StartsWith(path + "/", StringComparison.Ordinal) == true)
                children.Add(path, view);
        }
        // A node that was never loaded records zero pages.
        return new FolderView(folderPageCounts.GetValueOrDefault(node), node.IsExpanded, children);
    }

    /// <summary>
    /// Runs after LoadFolder has read the node's first page. It reads further pages until the
    /// recorded count is reached or every wanted child is present, then recurses into the kept
    /// folders.
    /// </summary>
    private void RestoreFolderView(
        TreeNode node, FolderView view, string? selectedPath, bool showWarnings)
    {
        // Besides the recorded folders, the next segment of the selected path under this node is
        // wanted. For node "a" with prefix "a/" and selection "a/b/c.py", the slash after "a/b"
        // gives "a/b"; for selection "a/x.py" there is no further slash, so the whole path is
        // wanted.
        var desired = view.Children.Keys.ToHashSet(StringComparer.Ordinal);
        string prefix = node.Tag is ScriptNodeBinding { RelativePath: { } path } ? path + "/" : "";
        if (selectedPath?.StartsWith(prefix, StringComparison.Ordinal) == true &&
            selectedPath.Length > prefix.Length)
        {
            int slash = selectedPath.IndexOf('/', prefix.Length);
            desired.Add(slash < 0 ? selectedPath : selectedPath[..slash]);
        }
        // The loop ends once the recorded page count is reached, or when the listing is gone,
        // which happens on the last page or on a read failure. It also ends once every wanted
        // child exists.
        while (folderPageCounts.GetValueOrDefault(node) < view.Pages &&
               folderListings.ContainsKey(node) && desired.Any(path =>
                   !node.Nodes.Cast<TreeNode>().Any(child => child.Name == path)))
            LoadNextPage(node, showWarnings);
        foreach (KeyValuePair<string, FolderView> entry in view.Children)
        {
            TreeNode? child = node.Nodes.Cast<TreeNode>().FirstOrDefault(n => n.Name == entry.Key);
            if (child?.Tag is not ScriptNodeBinding { IsFolder: true } binding) continue;
            // A folder with zero recorded pages was never opened. Loaded folders are reopened only
            // when they were expanded, or when they lead to kept or selected items.
            if (entry.Value.Pages > 0 && (entry.Value.Expanded || entry.Value.Children.Count > 0 ||
                selectedPath?.StartsWith(entry.Key + "/", StringComparison.Ordinal) == true))
            {
                LoadFolder(child, binding, showWarnings);
                RestoreFolderView(child, entry.Value, selectedPath, showWarnings);
            }
        }
        // Collapse is applied explicitly because LoadFolder can leave the node in either state.
        if (view.Expanded) node.Expand(); else node.Collapse();
    }

    /// <summary>
    /// Rebuilds the tab's image list and bold root font for the current DPI and font. It is hooked
    /// to handle creation, DPI, system colour and font changes. In list mode, or once disposed, it
    /// does nothing.
    /// </summary>
    private void RefreshEditorPresentation(object? sender = null, EventArgs? e = null)
    {
        if (singleProgramId is null || disposed || tree.IsDisposed || tree.Disposing) return;
        // Icons are 16 pixels at 96 DPI, scaled linearly, and DPI below 96 counts as 96. At 144
        // DPI, 16 × 144 / 96 = 24 pixels; at 120 DPI the size is 20.
        int size = Math.Max(1, (int)Math.Round(16.0 * Math.Max(96, ScriptDpi.Of(tree)) / 96));
        var images = new ImageList { ColorDepth = ColorDepth.Depth32Bit, ImageSize = new Size(size, size) };

        var artwork = new Dictionary<string, Bitmap>(StringComparer.Ordinal);
        try
        {
            // "None" is a blank transparent bitmap for the loading placeholder and load-more
            // nodes.
            artwork.Add("None", new Bitmap(size, size, System.Drawing.Imaging.PixelFormat.Format32bppArgb));
            foreach (string kind in new[] { "Program", "File", "Folder" }) artwork.Add(kind, ScriptCommandImages.Create(kind, size, ScriptUiStyle.CommandColor));
            foreach (KeyValuePair<string, Bitmap> image in artwork) images.Images.Add(image.Key, image.Value);
        }
        catch
        {
            // Nothing has been swapped in yet, so the new list and any bitmaps already created are
            // disposed, and the previous presentation stays in use.
            images.Dispose();
            foreach (Bitmap image in artwork.Values) image.Dispose();
            throw; // Add means disposed art is not owned by the ImageList.
        }

        // The new list and art are installed, and the menu items are pointed at them, before the
        // old ones are disposed. This way the tree and the menu never reference a disposed image.
        ImageList? oldImages = editorImages;
        Bitmap[] oldArtwork = editorArtwork.Values.ToArray();
        editorImages = images;
        editorArtwork.Clear();
        foreach (KeyValuePair<string, Bitmap> image in artwork) editorArtwork.Add(image.Key, image.Value);
        tree.ImageList = images;
        foreach (ToolStripItem item in menu.Items) SetCreationImage(item);
        oldImages?.Dispose();
        foreach (Bitmap image in oldArtwork) image.Dispose();

        Font? oldRootFont = rootBoldFont;
        // A new bold font is built from the tree's current font. The old one is disposed only
        // after the root has been switched away from it.
        rootBoldFont = new Font(tree.Font, FontStyle.Bold);
        if (root is not null) root.NodeFont = rootBoldFont;
        oldRootFont?.Dispose();
    }

    /// <summary>
    /// Does nothing in list mode, where nodes keep the image keys given when they were added.
    /// </summary>
    private void SetEditorNodeImage(TreeNode node, string kind)
    {
        if (singleProgramId is not null) node.ImageKey = node.SelectedImageKey = kind;
    }

    /// <summary>
    /// Matches items by their text. Only New File and New Folder get art, and ImageScaling None
    /// keeps the already DPI-sized bitmap at its size.
    /// </summary>
    private void SetCreationImage(ToolStripItem item)
    {
        if (singleProgramId is null) return;
        string? kind = item.Text switch
        {
            "New File" => "File",
            "New Folder" => "Folder",
            _ => null
        };
        if (kind is not null && editorArtwork.TryGetValue(kind, out Bitmap? artwork))
        {
            item.ImageScaling = ToolStripItemImageScaling.None;
            item.Image = artwork;
        }
    }

    /// <summary>
    /// Replaces the node's children, including the "Loading…" placeholder, with the first page. If
    /// the folder cannot be opened, the node is left empty and the message goes to its tooltip. It
    /// expects the binding to carry a context and a script id.
    /// </summary>
    private void LoadFolder(TreeNode node, ScriptNodeBinding binding, bool showWarnings = true)
    {
        node.Nodes.Clear();
        ScriptResult<ScriptFolderEnumeration> opened = library.OpenFolder(binding.Context!, binding.ScriptId!, binding.RelativePath ?? "");
        if (!opened.Succeeded)
        {
            node.ToolTipText = opened.Message;
            return;
        }
        // The count starts at zero and LoadNextPage raises it to one.
        folderListings[node] = opened.Value;
        folderPageCounts[node] = 0;
        LoadNextPage(node, showWarnings);
    }

    /// <summary>
    /// Appends up to 256 entries in sorted position. A node with no open listing is left unchanged.
    /// </summary>
    private void LoadNextPage(TreeNode node, bool showWarnings = true)
    {
        if (!folderListings.TryGetValue(node, out ScriptFolderEnumeration? listing)) return;
        // The old load-more node is removed first, so after this page there is at most one, and it
        // sits at the end.
        foreach (TreeNode moreNode in node.Nodes.Cast<TreeNode>()
            .Where(n => n.Tag is MoreFiles).ToArray()) moreNode.Remove();
        ScriptResult<ScriptFilePage> page = listing.ReadNext(256);
        // On a read failure the listing is dropped, so no further pages load. Entries already
        // shown stay, and the message goes to the tooltip.
        if (!page.Succeeded)
        {
            listing.Dispose();
            folderListings.Remove(node);
            node.ToolTipText = page.Message;
            if (showWarnings) dialogs.ShowError(tree, page.Message);
            return;
        }
        folderPageCounts[node]++;
        var binding = (ScriptNodeBinding)node.Tag!;
        foreach (ScriptFileEntry entry in page.Value.Entries)
        {
            int slash = entry.RelativePath.LastIndexOf('/');
            // The label is the leaf name, so "lib/util.py" shows "util.py". Only the top-level
            // "script.py" gets the Main label, because IsMain compares the whole relative path.
            string text = IsMain(entry.RelativePath) ? "script.py (Main)" : entry.RelativePath[(slash + 1)..];
            // Keep stable compatibility names while giving the explorer human labels.
            var child = new TreeNode(text) { Name = entry.RelativePath, ToolTipText = entry.RelativePath };
            // Each child inherits the program id and context of its parent folder's binding.
            child.Tag = new ScriptNodeBinding(binding.ScriptId, binding.Context, entry.RelativePath, entry.Kind == ScriptFileKind.Directory);
            SetEditorNodeImage(child, entry.Kind == ScriptFileKind.Directory ? "Folder" : "File");
            child.ContextMenuStrip = menu;
            // A folder gets one untagged placeholder child so it shows an expand glyph.
            // Tree_BeforeExpand recognises the placeholder by its null Tag.
            if (entry.Kind == ScriptFileKind.Directory)
                SetEditorNodeImage(child.Nodes.Add("Loading…"), "None");
            // Leading nodes without a binding are skipped. A binary search then finds the slot
            // after the last node that sorts at or before the child, so entries from later pages
            // merge into sorted order and equal names keep their arrival order.
            int insertAt = 0;
            while (insertAt < node.Nodes.Count && node.Nodes[insertAt].Tag is not ScriptNodeBinding)
                insertAt++;
            int high = node.Nodes.Count;
            while (insertAt < high)
            {
                int mid = insertAt + (high - insertAt) / 2;
                if (CompareProgramNodes(node.Nodes[mid], child) <= 0) insertAt = mid + 1;
                else high = mid;
            }
            node.Nodes.Insert(insertAt, child);
        }
        // A partial page ends with a "Load more files…" node that points back at its folder. A
        // complete page disposes the listing but keeps the page count for CaptureFolderView.
        if (page.Value.Incomplete)
        {
            TreeNode more = node.Nodes.Add("Load more files…");
            SetEditorNodeImage(more, "None");
            more.Tag = new MoreFiles(node);
            more.ContextMenuStrip = menu;
        }
        else
        {
            listing.Dispose();
            folderListings.Remove(node);
        }
    }

    /// <summary>
    /// Sorts folders before files, then leaf names ignoring case, then ordinal order to break ties.
    /// "a.py" sorts before "B.py"; "A.py" and "a.py" tie ignoring case, and ordinal order puts
    /// "A.py" first because 'A' is 65 and 'a' is 97.
    /// </summary>
    private static int CompareProgramNodes(TreeNode left, TreeNode right)
    {
        bool leftFolder = ((ScriptNodeBinding)left.Tag!).IsFolder;
        bool rightFolder = ((ScriptNodeBinding)right.Tag!).IsFolder;
        if (leftFolder != rightFolder) return leftFolder ? -1 : 1;
        string leftName = left.Name[(left.Name.LastIndexOf('/') + 1)..];
        string rightName = right.Name[(right.Name.LastIndexOf('/') + 1)..];
        int byVisibleName = StringComparer.OrdinalIgnoreCase.Compare(leftName, rightName);
        return byVisibleName != 0 ? byVisibleName : StringComparer.Ordinal.Compare(leftName, rightName);
    }

    /// <summary>
    /// A folder loads only when its sole child is the untagged placeholder. A folder already
    /// loaded, even an empty one with no children, is not reread on later expands.
    /// </summary>
    private void Tree_BeforeExpand(object? sender, TreeViewCancelEventArgs e)
    {
        if (e.Node?.Tag is ScriptNodeBinding { IsFolder: true } binding && e.Node.Nodes.Count == 1 && e.Node.Nodes[0].Tag is null)
            LoadFolder(e.Node, binding);
    }

    /// <summary>
    /// Escape cancels a pending move only while one exists and is otherwise left to the tree. Enter
    /// on a load-more node reads the next page of its folder.
    /// </summary>
    private void Tree_KeyDown(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode == Keys.Escape && moveSession is not null)
        {
            ClearPendingMove();
            ClearRunGesture();
            e.SuppressKeyPress = e.Handled = true;
            return;
        }
        if (e.KeyCode == Keys.Enter && tree.SelectedNode?.Tag is MoreFiles more)
        {
            LoadNextPage(more.Folder);
            e.SuppressKeyPress = e.Handled = true;
        }
    }

    /// <summary>
    /// The saved gesture is read, then cleared at once in each branch, so one press pair can
    /// trigger at most one edit.
    /// </summary>
    private void Tree_NodeMouseDoubleClick(object? sender, TreeNodeMouseClickEventArgs e)
    {
        if (singleProgramId is not null)
        {
            TreeNode? gestureNode = runGestureNode;
            ScriptNodeBinding? gestureBinding = runGestureBinding;
            // Tab mode edits only files of this program. The gesture must be on the same node with
            // the same binding object, and the context must still match the project.
            ClearRunGesture();
            if (e.Button == MouseButtons.Left && e.Node.Tag is MoreFiles paged)
            {
                LoadNextPage(paged.Folder);
                return;
            }
            // Only a same-node double left press that started on a label or
            // image may edit an existing, still-current script file.
            if (e.Button == MouseButtons.Left &&
                ReferenceEquals(e.Node, gestureNode) &&
                IsScriptNode(gestureNode) && gestureNode.Tag == gestureBinding &&
                gestureBinding is { ScriptId: { } gestureId, Context: { } gestureContext } &&
                !gestureBinding.IsFolder &&
                gestureId == singleProgramId &&
                gestureContext.Matches(library.CaptureContext())) Execute("Edit", gestureNode!, gestureBinding);
            return;
        }
        // A non-main file bound to the pressed node opens in the editor without a context check
        // here; Execute still checks the context.
        if (e.Button == MouseButtons.Left && e.Node.Tag is ScriptNodeBinding binding && binding.RelativePath is not null &&
            !binding.IsFolder && !IsMain(binding.RelativePath) && ReferenceEquals(e.Node, runGestureNode) &&
            e.Node.Tag == runGestureBinding)
        {
            ClearRunGesture();
            Execute("Edit", e.Node, binding);
        }
        else
        {
            // Double-clicking a load-more node reads the next page instead of editing.
            if (e.Button == MouseButtons.Left && e.Node.Tag is MoreFiles paged)
            {
                ClearRunGesture();
                LoadNextPage(paged.Folder);
                return;
            }
            TreeNode? node = runGestureNode;
            ScriptNodeBinding? gestureBinding = runGestureBinding;
            ClearRunGesture();
            // Otherwise only a program row directly under the root, or the main script, opens. It
            // must be the pressed node, still in this tree, with the same binding object and a
            // context that matches the current project.
            if (!(e.Button == MouseButtons.Left && ReferenceEquals(e.Node, node) && IsScriptNode(node) &&
                (node!.Parent == root || IsMain(gestureBinding?.RelativePath)) && node.Tag == gestureBinding &&
                gestureBinding is { ScriptId: { }, Context: { } gestureContext } &&
                gestureContext.Matches(library.CaptureContext())))
                return;
            Execute("Edit", node, gestureBinding);
        }
    }

    /// <summary>
    /// A single left press records a gesture only on a node's image or label, and only for a
    /// program row or a file, not a folder. The second press of a double-click (Clicks 2) leaves
    /// the recorded gesture for the double-click handler.
    /// </summary>
    private void Tree_MouseDown(object? sender, MouseEventArgs e)
    {
        if (e.Button != MouseButtons.Left) ClearRunGesture();
        else if (e.Clicks == 1)
        {
            ClearRunGesture();
            TreeViewHitTestInfo h = tree.HitTest(e.Location);
            if ((h.Location & (TreeViewHitTestLocations.Image | TreeViewHitTestLocations.Label)) != 0 &&
                IsScriptNode(h.Node) &&
                h.Node!.Tag is ScriptNodeBinding { ScriptId: { } _, Context: { } _ } binding &&
                (binding.RelativePath is null || !binding.IsFolder))
            { runGestureNode = h.Node; runGestureBinding = binding; }
        }
        // Right-click selects the node under the pointer, or nothing over empty space, so the menu
        // and Execute act on that node.
        if (e.Button == MouseButtons.Right) tree.SelectedNode = tree.GetNodeAt(e.Location);
    }

    private void ClearRunGesture() { runGestureNode = null; runGestureBinding = null; }

    /// <summary>
    /// The menu is rebuilt on every opening from the selected node. The cases are: the move notice,
    /// a load-more node, a non-script node (which cancels the menu), a binding without a program, a
    /// program row or tab root, and a file or folder.
    /// </summary>
    private void Menu_Opening(object? sender, System.ComponentModel.CancelEventArgs e)
    {
        menu.Items.Clear();
        TreeNode? selected = tree.SelectedNode;
        if (pendingMoveNotice is not null && ReferenceEquals(selected, pendingMoveNotice))
        {
            e.Cancel = false;
            ToolStripItem cancel = menu.Items.Add("Cancel move");
            cancel.AccessibleName = "Cancel pending move";
            cancel.Click += (_, _) => ClearPendingMove();
            return;
        }
        if (selected?.Tag is MoreFiles paged)
        {
            e.Cancel = false;
            menu.Items.Add("Load more files").Click += (_, _) => LoadNextPage(paged.Folder);
            return;
        }
        if (!IsScriptNode(selected))
        {
            e.Cancel = true;
            return;
        }
        e.Cancel = false;
        var binding = (ScriptNodeBinding)selected!.Tag!;
        // No ScriptId means the list root, or the root of a tab with nothing loaded.
        if (binding.ScriptId is null)
        {
            ToolStripItem create = menu.Items.Add("New script");
            create.AccessibleName = "New script";
            create.Enabled = binding.Context is not null;
            create.Click += (_, _) => Execute("New", selected, binding);
            if (singleProgramId is null)
            {
                ToolStripItem example = menu.Items.Add("Script Examples…");
                example.AccessibleName = "Script Examples";
                // Uses the same guard as CreateFromExample: no picker already open and no script
                // run holding a lease.
                example.Enabled = binding.Context is not null && !choosingExample &&
                    !ScriptExecutionLease.IsAnyActive;
                example.Click += (_, _) => Execute("Script Examples", selected, binding);
                menu.Items.Add(new ToolStripSeparator());
            }
            ToolStripItem import = menu.Items.Add("Import…");
            import.AccessibleName = "Import script folder";
            import.Enabled = binding.Context is not null;
            import.Click += (_, _) => Execute("Import", selected, binding);
            if (singleProgramId is null)
            {
                ToolStripItem refresh = menu.Items.Add("Refresh");
                refresh.AccessibleName = "Refresh Python Scripting";
                refresh.Enabled = binding.Context is not null;
                refresh.Click += (_, _) => Execute("Refresh", selected, binding);
                // The Permissions submenu appears only on the list root.
                if (ReferenceEquals(selected, root))
                {
                    menu.Items.Add(new ToolStripSeparator());
                    var permissions = new ToolStripMenuItem("Permissions");
                    permissions.AccessibleName = "Python Scripting permissions";
                    menu.Items.Add(permissions);
                    RefreshPermissions(permissions);
                }
            }
        }
        else if (binding.RelativePath is null)
        {
            // List mode offers program-level commands. A tab's root adds file creation and
            // Refresh, and exports all files rather than the program package.
            string[] commands = singleProgramId is null
                ? ["Run", "View last run", "Edit", "Rename", "Delete", "Duplicate", "Export", "Open in File Explorer"]
                : ["Run", "Edit", "Rename", "Delete", "Duplicate", "Export all files",
                    "Open in File Explorer", "New File", "New Folder", "Refresh"];
            foreach (string command in commands)
            {
                ToolStripItem item = menu.Items.Add(command);
                SetCreationImage(item);
                item.AccessibleName = command + " script";
                // Blocked items stay visible but disabled.
                if (EditorMutationBlocked(command)) item.Enabled = false;
                // Enabled only when the run coordinator has a run of this program to inspect.
                if (command == "View last run")
                    item.Enabled = ScriptRunCoordinator.Instance.CanInspect(
                        binding.Context!, binding.ScriptId);
                item.Click += (_, _) => Execute(command, selected, binding);
            }
        }
        else
        {
            // The main script cannot be renamed, deleted or moved. Folders offer creation inside
            // them but no Edit or Run.
            string[] commands = binding.IsFolder
                ? ["New File", "New Folder", "Rename", "Delete", "Export all files", "Open in File Explorer", "Refresh"]
                : IsMain(binding.RelativePath) ? ["Run", "Edit", "Export file", "Open in File Explorer", "Refresh"]
                : ["Edit", "Rename", "Delete", "Export file", "Open in File Explorer", "Refresh"];
            foreach (string command in commands)
            {
                ToolStripItem item = menu.Items.Add(command);
                SetCreationImage(item);
                item.AccessibleName = command + " " + binding.RelativePath;
                if (EditorMutationBlocked(command)) item.Enabled = false;
                item.Click += (_, _) => Execute(command, selected, binding);
            }
        }
        if (singleProgramId is not null)
        {
            // Any tab item except the root and the main script can start a keyboard move.
            if (binding.RelativePath is not null && !IsMain(binding.RelativePath))
            {
                ToolStripItem move = menu.Items.Add("Move item");
                move.AccessibleName = "Move " + binding.RelativePath;
                move.Click += (_, _) => Execute("Move item", selected!, binding);
            }
            // While a keyboard move is pending, the root and folders offer Move here, and every
            // script node offers Cancel move.
            if (keyboardMoveData is not null)
            {
                if (binding.RelativePath is null || binding.IsFolder)
                {
                    ToolStripItem dropHere = menu.Items.Add("Move here");
                    dropHere.AccessibleName = "Move pending item to " +
                        (binding.RelativePath ?? "script root");
                    // CanDropMove also binds and caches the destination, so opening the menu
                    // prepares the drop.
                    dropHere.Enabled = CanDropMove(keyboardMoveData, selected!);
                    dropHere.Click += (_, _) => Execute("Move here", selected!, binding);
                }
                ToolStripItem cancel = menu.Items.Add("Cancel move");
                cancel.AccessibleName = "Cancel pending move";
                cancel.Click += (_, _) => ClearPendingMove();
            }
        }
        // Reorders the items into separated groups. Menus without a program keep their own order.
        if (binding.ScriptId is not null) GroupMenuItems(singleProgramId is null);
    }

    /// <summary>
    /// Fills the submenu from the permissions host's current state. With no host, the submenu is
    /// disabled.
    /// </summary>
    private void RefreshPermissions(ToolStripMenuItem permissions)
    {
        permissions.DropDownItems.Clear();
        IScriptPermissionsHost? host = ScriptPermissionsHost.Current;
        if (host is null)
        {
            permissions.Enabled = false;
            return;
        }

        ScriptPermissionsState state = host.GetState();
        permissions.Enabled = state.CanSelect;
        foreach (ScriptPermissionOption mode in state.Options)
        {
            var item = new ToolStripMenuItem(mode.Caption) { Checked = mode.Mode == state.SelectedMode };
            item.AccessibleName = mode.Caption;
            item.AccessibleDescription = mode.Description;
            item.ToolTipText = mode.Description;
            // The submenu is disabled while the change is awaited. A failure is reported only if
            // the tree is still alive, and the submenu is rebuilt from fresh state afterwards.
            item.Click += async (_, _) =>
            {
                try
                {
                    permissions.Enabled = false;
                    await host.SelectAsync(mode.Mode);
                }
                catch (Exception ex)
                {
                    if (!disposed && !tree.IsDisposed)
                        dialogs.ShowError(tree, "Could not change permissions: " + ex.Message);
                }
                finally
                {
                    // Items are replaced on every opening, so a submenu from an earlier opening is
                    // no longer in the menu and is not rebuilt.
                    if (!disposed && !permissions.IsDisposed && menu.Items.Contains(permissions))
                        RefreshPermissions(permissions);
                }
            };
            permissions.DropDownItems.Add(item);
        }
    }

    /// <summary>
    /// Rebuilds the menu from its own items, in group order, with separators between non-empty
    /// groups. Items whose text is in no group are not re-added. A tab program menu becomes Run |
    /// Edit | New File, New Folder | Rename, Duplicate, Delete | Export all files, Open in File
    /// Explorer | Refresh.
    /// </summary>
    private void GroupMenuItems(bool compactProgramMenu)
    {
        ToolStripItem[] items = menu.Items.Cast<ToolStripItem>().ToArray();
        string[][] groups = compactProgramMenu
            ? [["Run", "View last run", "Edit"],
                ["Rename", "Duplicate", "Delete"],
                ["Export", "Open in File Explorer"]]
            : [["Run", "View last run"], ["Edit"], ["New File", "New Folder"], ["Rename", "Duplicate", "Delete", "Move item", "Move here", "Cancel move"], ["Export all files", "Export file", "Open in File Explorer"], ["Refresh"]];
        menu.Items.Clear();
        foreach (string[] names in groups)
        {
            var group = names
                .Select(name => items.FirstOrDefault(item => item.Text == name))
                .Where(item => item is not null)
                .Cast<ToolStripItem>()
                .ToArray();
            if (group.Length == 0) continue;
            if (menu.Items.Count > 0) menu.Items.Add(new ToolStripSeparator());
            menu.Items.AddRange(group);
        }
    }

    /// <summary>
    /// Acts on the selected node. A node without a binding is ignored.
    /// </summary>
    internal void Execute(string command)
    {
        TreeNode? selected = tree.SelectedNode;
        if (selected?.Tag is ScriptNodeBinding binding) Execute(command, selected, binding);
    }

    private bool EditorMutationBlocked(string command)
        => singleProgramId is not null &&
           command is "New File" or "New Folder" or "Rename" &&
           editorMutationsBlocked?.Invoke() == true;

    /// <summary>
    /// A node is current when the controller is not invalidated, no rebuild has happened since the
    /// revision, the node is still under the root, it carries the same binding object, and its
    /// context matches the project now.
    /// </summary>
    private bool IsCurrentNode(TreeNode node, ScriptNodeBinding binding, long revision) =>
        !permanentlyInvalidated && revision == treeRevision &&
        IsScriptNode(node) && ReferenceEquals(node.Tag, binding) && binding.Context is { } context &&
        context.Matches(library.CaptureContext());

    private void CreateFromExample(ScriptProjectContext captured)
    {
        // A second existing-tab menu could otherwise open a modal whose fresh
        // starter selection replaces the first request's intent.
        if (choosingExample || ScriptExecutionLease.IsAnyActive) return;
        choosingExample = true;
        try
        {
            // The eligibility delegate re-evaluates against the project as it is at the moment of
            // each call.
            Func<ScriptExampleEligibility> eligibility =
                ScriptExampleContext.Capture(captured, library.CaptureContext);
            ScriptExample? selected = examplePicker is not null
                ? examplePicker(tree, true, "")
                : ScriptExampleGallery.Pick(tree, true, "", eligibility);
            // An owner-driven modal can outlive both synchronous tree disposal
            // and a disposed empty-project placeholder in the same turn.
            if (selected is null || disposed || tree.IsDisposed) return;
            // Only gallery picks are rechecked, since the project or license may change while the
            // modal is open.
            if (examplePicker is null &&
                ScriptExampleCatalog.Eligible([selected], eligibility(),
                    ScriptExampleFamily.ArcMap).Count == 0)
            { dialogs.ShowError(tree, "The project or license changed. Reopen Script Examples."); return; }
            ScriptResult<ScriptDefinition> created = library.CreateExample(
                captured, selected.Title, selected.Description, selected.Source);
            if (!created.Succeeded) { dialogs.ShowError(tree, created.Message); return; }
            string id = created.Value.ScriptId;
            // The refresh selects the new script. Its editor opens only if the rebuilt node still
            // belongs to the captured context.
            Refresh(id);
            root?.Expand();
            if (root?.Nodes[id]?.Tag is ScriptNodeBinding loaded &&
                captured.Matches(loaded.Context)) Execute("Edit", root.Nodes[id]!, loaded);
        }
        finally { choosingExample = false; }
    }
    /// <summary>
    /// Starts a move from a current, non-main file or folder of this tab. The library prepares the
    /// mutation, and a session records it with the current revision. Returns null if any check
    /// fails.
    /// </summary>
    internal IDataObject? CreateMoveData(TreeNode source)
    {
        ClearRunGesture(); ClearPendingMove();
        if (singleProgramId is null || !IsScriptNode(source) || source.Tag is not ScriptNodeBinding { Context: { } context } binding ||
            binding.ScriptId is null || binding.RelativePath is null || binding.ScriptId != singleProgramId || IsMain(binding.RelativePath) ||
            !IsCurrentNode(source, binding, treeRevision)) return null;
        ScriptResult<ScriptEditorMutation> prepared = library.PrepareEditorMutation(context, binding.ScriptId, binding.RelativePath);
        if (!prepared.Succeeded) { dialogs.ShowError(tree, prepared.Message); return null; }
        // The "N" format gives 32 hex digits with no dashes. Only this nonce travels in the data
        // object.
        string nonce = Guid.NewGuid().ToString("N");
        moveSession = new MoveSession(nonce, source, binding, treeRevision, prepared.Value);
        // Native drags may cross processes; keep private state behind an opaque nonce.
        var data = new DataObject();
        data.SetData(MoveFormat, false, nonce);
        return data;
    }

    private bool TryMoveTarget(IDataObject? data, TreeNode target, out MoveSession? session, out ScriptNodeBinding? destination)
    {
        session = moveSession; destination = null;
        // The source must still be current. The target must be the root or a folder of the same
        // program and context, and still current at the session's revision.
        if (session is null || singleProgramId is null || data is null || !IsCurrentNode(session.Source, session.Binding, session.Revision) ||
            !IsScriptNode(target) || target.Tag is not ScriptNodeBinding { ScriptId: { } targetId, Context: { } targetContext } candidate ||
            targetId != session.Binding.ScriptId || !targetContext.Matches(session.Binding.Context) ||
            candidate.RelativePath is not null && !candidate.IsFolder || !IsCurrentNode(target, candidate, session.Revision)) return false;
        // Unreadable or foreign drag data counts as no match.
        try { if (!data.GetDataPresent(MoveFormat, false) || data.GetData(MoveFormat, false) as string != session.Nonce) return false; }
        catch (Exception ex) when (ex is ArgumentException or System.Runtime.InteropServices.ExternalException or InvalidOperationException) { return false; }
        string source = session.Binding.RelativePath!, parent = candidate.RelativePath ?? "";
        // Rejects dropping onto itself, into its own subtree, or into the folder it already sits
        // in, all compared ignoring case. For source "lib/a", targets "lib/a/b" and "lib" are both
        // refused.
        if (parent.Equals(source, StringComparison.OrdinalIgnoreCase) ||
            parent.StartsWith(source + "/", StringComparison.OrdinalIgnoreCase) ||
            parent.Equals(ParentPath(source), StringComparison.OrdinalIgnoreCase)) return false;
        destination = candidate; return true;
    }

    internal bool CanDropMove(IDataObject? data, TreeNode target)
    {
        if (!TryMoveTarget(data, target, out MoveSession? session, out ScriptNodeBinding? destination)) return false;
        // Native drag-over may run repeatedly over one target.
        if (ReferenceEquals(session!.Target, target) && ReferenceEquals(session.TargetBinding, destination))
            return library.ValidateEditorMutation(session.Preparation).Succeeded;
        string parent = destination!.RelativePath ?? "";
        // The destination keeps the leaf name under the target folder. "lib/util.py" dropped on
        // "pkg" becomes "pkg/util.py"; dropped on the root it becomes "util.py".
        string leaf = session.Binding.RelativePath![(session.Binding.RelativePath.LastIndexOf('/') + 1)..];
        var target32 = library.BindEditorMutationDestination(session.Preparation, parent.Length == 0 ? leaf : parent + "/" + leaf);
        if (!target32.Succeeded) return false;
        // The bound target is cached so repeated drag-over events on it take the shorter path.
        session.Target = target; session.TargetBinding = destination; session.Destination = target32.Value.Destination; return true;
    }

    internal bool DropMove(IDataObject? data, TreeNode target)
    {
        ClearRunGesture();
        // CanDropMove binds the final destination. The session is taken and cleared before the
        // confirmation dialog, so nothing can reuse it during the modal.
        if (!CanDropMove(data, target)) { ClearPendingMove(); return false; }
        MoveSession session = moveSession!; ClearPendingMove();
        return ConfirmPathChange(session.Binding, session.Preparation, session.Destination, true,
            () => IsCurrentNode(session.Source, session.Binding, session.Revision) &&
                  IsCurrentNode(target, session.TargetBinding!, session.Revision));
    }

    /// <summary>
    /// Shared by rename and move. It rechecks that the selection is current, binds the destination,
    /// asks for confirmation, mutates through ScriptEditorForm with the same recheck, then
    /// refreshes to the program.
    /// </summary>
    private bool ConfirmPathChange(ScriptNodeBinding binding, ScriptEditorMutation preparation,
        string destination, bool moving, Func<bool> selectionIsCurrent)
    {
        // The recheck covers dialogs and drags that may have outlasted a refresh or a project
        // change.
        if (!selectionIsCurrent())
        {
            ScriptEditorForm.RevalidateOpen(library.CaptureContext());
            dialogs.ShowError(tree, "The selected source or destination changed. Refresh and try again.");
            return false;
        }
        var target = library.BindEditorMutationDestination(preparation, destination);
        if (!target.Succeeded) { dialogs.ShowError(tree, target.Message); return false; }
        if (!dialogs.ConfirmPathChange(tree, target.Value.Definition.Name, binding.RelativePath!, destination,
                target.Value.Kind == "folder", moving)) return false;
        var result = ScriptEditorForm.Mutate(library, binding.Context!, binding.ScriptId!,
            binding.RelativePath, destination, false, tree, preparation, selectionIsCurrent);
        // After a failed mutation, open editors are revalidated before the error is shown.
        if (!result.Succeeded) { ScriptEditorForm.RevalidateOpen(library.CaptureContext()); dialogs.ShowError(tree, result.Message); return false; }
        Refresh(binding.ScriptId);
        return true;
    }

    private void Tree_ItemDrag(object? sender, ItemDragEventArgs e)
    {
        if (e.Button != MouseButtons.Left || e.Item is not TreeNode source) return;
        IDataObject? data = CreateMoveData(source);
        if (data is null) return;
        // DoDragDrop blocks until the drag ends, so the finally clears the session whatever the
        // outcome.
        try { tree.DoDragDrop(data, DragDropEffects.Move); }
        finally { ClearPendingMove(); ClearRunGesture(); }
    }
    private void Tree_DragOver(object? sender, DragEventArgs e)
    {
        TreeNode? n = tree.GetNodeAt(tree.PointToClient(new Point(e.X, e.Y)));
        // Move is offered only if the source allows it and CanDropMove accepts the node under the
        // pointer.
        e.Effect = (e.AllowedEffect & DragDropEffects.Move) != 0 && e.Data is not null && n is not null && CanDropMove(e.Data, n)
            ? DragDropEffects.Move : DragDropEffects.None;
        // Selecting the hovered target gives visible feedback during the drag.
        if (e.Effect == DragDropEffects.Move) tree.SelectedNode = n;
    }
    private void Tree_DragDrop(object? sender, DragEventArgs e)
    {
        TreeNode? n = tree.GetNodeAt(tree.PointToClient(new Point(e.X, e.Y)));
        e.Effect = (e.AllowedEffect & DragDropEffects.Move) != 0 && e.Data is not null && n is not null && DropMove(e.Data, n)
            ? DragDropEffects.Move : DragDropEffects.None;
        ClearPendingMove(); ClearRunGesture();
    }
    /// <summary>
    /// Escape or a cancelled drag discards the session.
    /// </summary>
    private void Tree_QueryContinueDrag(object? sender, QueryContinueDragEventArgs e)
    {
        if (e.EscapePressed || e.Action == DragAction.Cancel) { ClearPendingMove(); ClearRunGesture(); }
    }
    /// <summary>
    /// Also removes the move notice node, if there is one, and restores the tree's accessible
    /// description saved when a keyboard move began.
    /// </summary>
    private void ClearPendingMove()
    {
        moveSession = null;
        keyboardMoveData = null;
        if (pendingMoveNotice is not null)
        {
            pendingMoveNotice.Remove();
            pendingMoveNotice = null;
            tree.AccessibleDescription = previousAccessibleDescription;
            previousAccessibleDescription = null;
        }
    }

    /// <summary>
    /// One-way: the tree is disabled, the revision is bumped so pending callbacks fail
    /// IsCurrentNode, and listings are released. Nothing here clears permanentlyInvalidated.
    /// </summary>
    internal void Invalidate()
    {
        permanentlyInvalidated = true;
        tree.Enabled = false;
        ClearRunGesture();
        ClearPendingMove();
        treeRevision++;
        menu.Close();
        DisposeFolderListings();
    }

    /// <summary>
    /// Tag of a load-more node, pointing at the folder whose listing it continues.
    /// </summary>
    private sealed record MoreFiles(TreeNode Folder);
    private const string MoveFormat = "AquaTwin.ProgramTree.InternalMove";
    /// <summary>
    /// Target, TargetBinding and Destination are cached by CanDropMove for the last accepted drop
    /// target.
    /// </summary>
    private sealed record MoveSession(string Nonce, TreeNode Source, ScriptNodeBinding Binding, long Revision, ScriptEditorMutation Preparation)
    { internal TreeNode? Target; internal ScriptNodeBinding? TargetBinding; internal string Destination = ""; }
    private MoveSession? moveSession;
    /// <summary>
    /// Non-null while a keyboard move started from the menu is waiting for Move here.
    /// </summary>
    private IDataObject? keyboardMoveData;
    private TreeNode? pendingMoveNotice;
    private string? previousAccessibleDescription;

    /// <summary>
    /// Inside an editor, the editor owns runs. Otherwise the configured owner is used, then the
    /// hosting form, then the tree itself.
    /// </summary>
    internal IWin32Window? ResolveRunOwner()
    {
        Form? explorer = tree.FindForm();
        IWin32Window? current = explorer is ScriptEditorForm
            ? explorer
            : editorOwner?.Invoke() ?? explorer;
        return current ?? tree;
    }

    private void RunProgram(ScriptProjectContext context, string id)
    {
        var owner = ResolveRunOwner();
        // The runner is called only if PrepareRun succeeds. Its errors go through ShowRunError.
        if (ScriptEditorForm.PrepareRun(
                library, context, id, owner, message => dialogs.ShowRunError(tree, message)))
            runScript(context, id, owner);
    }

    /// <summary>
    /// Passes singleProgramId, which is null in list mode and so selects the create-new path.
    /// </summary>
    internal void ImportProgram()
    {
        if (!permanentlyInvalidated && root?.Tag is ScriptNodeBinding { Context: { } context })
            ImportProgram(context, singleProgramId!);
    }

    private void ImportProgram(ScriptProjectContext context, string id)
    {
        string? source = dialogs.ChooseImportDirectory(tree);
        if (source is null) return;
        // A new program is named after the chosen folder by default: "C:\x\tools\" is trimmed to
        // "C:\x\tools", giving "tools".
        string? newName = id is null
            ? dialogs.PromptName(tree, "Import script name", Path.GetFileName(Path.TrimEndingDirectorySeparator(source))) : null;
        if (id is null && newName is null) return;
        ScriptResult<ScriptFolderImport> analysis =
            library.PrepareFolderImport(context, source, id is null ? "createNew" : "mergeExisting", newName, id);
        if (!analysis.Succeeded) { dialogs.ShowError(tree, analysis.Message); return; }
        // Merging into an existing program needs the user to confirm the prepared analysis.
        if (id is not null && !dialogs.ConfirmImport(tree, analysis.Value)) return;
        ScriptResult<ScriptImportReport> imported = ScriptEditorForm.ImportFolder(library, analysis.Value, tree);
        if (!imported.Succeeded) { dialogs.ShowError(tree, imported.Message); return; }
        // The import committed even when cleanup did not finish, so the message is shown but the
        // tree is still refreshed.
        if (!imported.Value.CleanupComplete) dialogs.ShowError(tree, imported.Message);
        // A failure after commit only affects the view, so it is reported as a refresh problem.
        try
        {
            Refresh(imported.Value.Program.ScriptId);
            root?.Expand();
            ScriptProgramRefresh.NotifyChanged(context, imported.Value.Program.ScriptId);
        }
        catch (Exception)
        {
            dialogs.ShowError(tree, "The folder import committed. Refresh Scripts to update its native view.");
        }
    }

    internal void ExportProgram()
    {
        if (!permanentlyInvalidated && singleProgramId is not null &&
            root?.Tag is ScriptNodeBinding { Context: { } context })
            ExportProgram(context, singleProgramId);
    }

    /// <summary>
    /// Without a folder the whole program is exported; with one, only that folder's subtree.
    /// </summary>
    private void ExportProgram(ScriptProjectContext context, string id, string? folder = null)
    {
        string? selected = dialogs.ChooseProgramExportDirectory(tree);
        if (selected is null) return;
        ScriptResult<bool> exported = folder is null
            ? library.ExportProgram(context, id, selected)
            : library.ExportFolder(context, id, folder, selected);
        if (!exported.Succeeded) dialogs.ShowError(tree, exported.Message);
    }

    private void ExportFile(ScriptNodeBinding binding)
    {
        if (binding.IsFolder) return;
        // Folders are skipped above. A binding without a path exports the main "script.py".
        string relative = binding.RelativePath ?? "script.py";
        string? target = dialogs.ChooseExportPath(tree, Path.GetFileName(relative));
        if (target is null) return;
        ScriptResult<bool> exported = library.ExportFile(binding.Context!, binding.ScriptId!, relative, target);
        if (!exported.Succeeded) dialogs.ShowError(tree, exported.Message);
    }

    /// <summary>
    /// Case-insensitive and compared with the whole relative path, so only the top-level
    /// "script.py" counts as main.
    /// </summary>
    private static bool IsMain(string? relative) => string.Equals(relative, "script.py", StringComparison.OrdinalIgnoreCase);
    /// <summary>
    /// "a/b/c.py" gives "a/b", and "c.py" gives the empty root path.
    /// </summary>
    private static string ParentPath(string relative) => relative.Contains('/') ? relative[..relative.LastIndexOf('/')] : "";

    private void ReleaseEditor(Form form)
    {
        if (editorRegistrations.Remove(form, out IDisposable? registration)) registration.Dispose();
    }

    private Form CreateEditor(ScriptProjectContext context, ScriptDocument document) =>
        new ScriptEditorForm(library, context, document);
    /// <summary>
    /// Disposing the tree disposes the controller with it.
    /// </summary>
    private void Tree_Disposed(object? sender, EventArgs e) => Dispose();

    private void Editor_FormClosed(object? sender, FormClosedEventArgs e)
    {
        if (sender is Form form)
        {
            openEditors.Remove(form);
            ReleaseEditor(form);
        }
    }

    /// <summary>
    /// Idempotent. Change notifications stop first. Open editors are revalidated with null, so they
    /// see the project as gone. Event handlers are unhooked before images and fonts are disposed.
    /// </summary>
    public void Dispose()
    {
        if (disposed) return;
        disposed = true;
        programRefresh.Dispose();
        ClearRunGesture();
        DisposeFolderListings();
        // FormClosed is unhooked first so closing editors later does not call back into this
        // disposed controller.
        foreach (Form form in openEditors.ToArray())
        {
            form.FormClosed -= Editor_FormClosed;
            ReleaseEditor(form);
            if (!form.IsDisposed && form is IProjectBoundScriptEditor editor)
                editor.Revalidate(null);
        }
        openEditors.Clear();
        tree.MouseDown -= Tree_MouseDown; tree.NodeMouseDoubleClick -= Tree_NodeMouseDoubleClick;
        tree.BeforeExpand -= Tree_BeforeExpand; tree.KeyDown -= Tree_KeyDown; tree.Disposed -= Tree_Disposed;
        tree.ItemDrag -= Tree_ItemDrag; tree.DragEnter -= Tree_DragOver; tree.DragOver -= Tree_DragOver;
        tree.DragDrop -= Tree_DragDrop; tree.QueryContinueDrag -= Tree_QueryContinueDrag;
        ClearPendingMove();
        tree.HandleCreated -= RefreshEditorPresentation;
        ScriptDpi.Unsubscribe(tree, "DpiChangedAfterParent", RefreshEditorPresentation);
        tree.SystemColorsChanged -= RefreshEditorPresentation;
        tree.FontChanged -= RefreshEditorPresentation;
        menu.Opening -= Menu_Opening; menu.Dispose();
        if (singleProgramId is not null)
        {
            // The tab's image list and font are swapped back only if they are still installed,
            // then disposed.
            if (!tree.IsDisposed && ReferenceEquals(tree.ImageList, editorImages)) tree.ImageList = previousImages;
            if (root is not null && ReferenceEquals(root.NodeFont, rootBoldFont)) root.NodeFont = previousRootFont;
            editorImages?.Dispose(); editorImages = null;
            foreach (Bitmap image in editorArtwork.Values) image.Dispose();
            editorArtwork.Clear();
            rootBoldFont?.Dispose(); rootBoldFont = null;
        }
    }
}

/// <summary>The script tree's menu and gesture commands, each run against the node it was chosen on.</summary>
internal sealed partial class ScriptTreeController
{
    /// <summary>
    /// Every command runs against the node and binding it was chosen on. The binding's context must
    /// still match the project, or open editors are revalidated and an error is shown.
    /// </summary>
    private void Execute(string command, TreeNode node, ScriptNodeBinding binding)
    {
        if (disposed || permanentlyInvalidated) return;
        if (binding.Context is not { } context || !context.Matches(library.CaptureContext()))
        {
            ScriptEditorForm.RevalidateOpen(library.CaptureContext());
            dialogs.ShowError(tree, "The project changed or closed. Refresh Scripts and try again.");
            return;
        }
        // Null for a binding without a program. Only New, Script Examples and Import are offered
        // on such a binding.
        string id = binding.ScriptId;
        switch (command)
        {
            case "New":
            {
                var created = dialogs.PromptNewScript(tree, "New script");
                if (created is null) return;
                var definition = library.Create(context, created.Value.name, created.Value.description);
                if (!definition.Succeeded) { dialogs.ShowError(tree, definition.Message); return; }
                Refresh(definition.Value.ScriptId);
                root?.Expand();
                break;
            }
            case "Script Examples": CreateFromExample(context); break;
            // A null id makes ImportProgram create a new program rather than merge.
            case "Import": ImportProgram(context, null!); break;
            case "Refresh": Refresh(id); break;
            case "Run": RunProgram(context, id); break;
            case "View last run": ScriptRunCoordinator.Instance.ShowLatest(context, id, ResolveRunOwner()!); break;
            case "Edit": Edit(context, id, binding.RelativePath); break;
            case "Rename":
            {
                if (binding.RelativePath is null)
                {
                    string? name = dialogs.PromptName(tree, "Rename script", node.Text);
                    if (name is null || name == node.Text) return;
                    var renamed = library.Rename(context, id, name);
                    if (!renamed.Succeeded) { dialogs.ShowError(tree, renamed.Message); return; }
                    // Open editors of the renamed program take the new name as their title.
                    foreach (var editor in OpenEditorsOf(context, id)) editor.Text = renamed.Value.Name;
                    Refresh(id);
                }
                else
                {
                    string leaf = binding.RelativePath[(binding.RelativePath.LastIndexOf('/') + 1)..];
                    string? name = dialogs.PromptName(tree, "Rename " + (binding.IsFolder ? "folder" : "file"), leaf);
                    if (name is null || name == leaf) return;
                    string parent = ParentPath(binding.RelativePath);
                    var prepared = library.PrepareEditorMutation(context, id, binding.RelativePath);
                    if (!prepared.Succeeded) { dialogs.ShowError(tree, prepared.Message); return; }
                    // The revision is captured before the dialogs, so the recheck fails if the
                    // tree is rebuilt while they are open.
                    long revision = treeRevision;
                    ConfirmPathChange(binding, prepared.Value, parent.Length == 0 ? name : parent + "/" + name, false,
                        () => IsCurrentNode(node, binding, revision));
                }
                break;
            }
            case "Delete":
            {
                if (!dialogs.ConfirmDelete(tree, node.Text)) return;
                long revision = treeRevision;
                // A program row has no relative path, so the whole program is deleted with an
                // empty path.
                var deleted = ScriptEditorForm.Mutate(library, context, id, binding.RelativePath ?? "", null,
                    binding.RelativePath is null, tree, null, () => IsCurrentNode(node, binding, revision));
                if (!deleted.Succeeded) { ScriptEditorForm.RevalidateOpen(library.CaptureContext()); dialogs.ShowError(tree, deleted.Message); return; }
                // After deleting a program nothing is reselected; after deleting a file, the
                // program is.
                Refresh(binding.RelativePath is null ? null : id);
                break;
            }
            case "Duplicate":
            {
                var copy = library.Duplicate(context, id);
                if (!copy.Succeeded) { dialogs.ShowError(tree, copy.Message); return; }
                // List mode selects the copy, while a tab stays on its own program. The
                // notification lets other views show the copy.
                Refresh(singleProgramId is null ? copy.Value.ScriptId : id);
                ScriptProgramRefresh.NotifyChanged(context, copy.Value.ScriptId);
                break;
            }
            case "Export": ExportProgram(context, id); break;
            case "Export all files": ExportProgram(context, id, binding.RelativePath); break;
            case "Export file": ExportFile(binding); break;
            case "Open in File Explorer":
                ScriptFileExplorer.Open(library, context, id, binding.RelativePath!, message => dialogs.ShowError(tree, message), openInFileExplorer);
                break;
            case "New File":
            case "New Folder":
            {
                bool folder = command == "New Folder";
                string? name = dialogs.PromptName(tree, command, folder ? "folder" : "module.py");
                if (name is null) return;
                // New items go inside a selected folder, beside a selected file, or at the root.
                // With "lib/a.py" selected and name "b.py", the result is "lib/b.py".
                string parent = binding.IsFolder ? binding.RelativePath! : ParentPath(binding.RelativePath ?? "");
                string relative = parent.Length == 0 ? name : parent + "/" + name;
                ScriptResult<bool> made = folder ? library.CreateFolder(context, id, relative) : library.CreateFile(context, id, relative, "");
                if (!made.Succeeded) { dialogs.ShowError(tree, made.Message); return; }
                Refresh(id);
                // A new file opens in the editor at once; a new folder does not.
                if (!folder) Edit(context, id, relative);
                break;
            }
            case "Move item":
            {
                IDataObject? data = CreateMoveData(node);
                if (data is null) return;
                // The data is kept for Move here, and the tree's accessible description announces
                // the pending move until ClearPendingMove restores it.
                keyboardMoveData = data;
                previousAccessibleDescription = tree.AccessibleDescription;
                tree.AccessibleDescription = "Moving " + binding.RelativePath + ". Choose Move here on the destination folder, or Cancel move.";
                break;
            }
            case "Move here": DropMove(keyboardMoveData, node); break;
        }
    }

    private System.Collections.Generic.IEnumerable<Form> OpenEditorsOf(ScriptProjectContext context, string id)
    {
        // Forms that are not ScriptEditorForm are returned without a program check; editor forms
        // must be bound to the context and show this script.
        foreach (var form in openEditors.ToArray())
            if (!form.IsDisposed && (form is not ScriptEditorForm editor || editor.IsBoundTo(context) && editor.ScriptId == id))
                yield return form;
    }

    /// <summary>
    /// Opens the program's editor, or brings the open one forward, and shows the given file in it.
    /// Inside an editor the file opens in that editor.
    /// </summary>
    private void Edit(ScriptProjectContext context, string id, string? relativePath)
    {
        // When the tree sits inside this program's own editor, the file opens there and no new
        // window is created.
        if (tree.FindForm() is ScriptEditorForm host && host.ScriptId == id)
        {
            if (relativePath is not null && !host.OpenFile(relativePath)) dialogs.ShowError(tree, "The file could not be opened.");
            return;
        }
        // An editor already open for this program is reused and activated.
        Form? form = ScriptEditorForm.FindOpen(context, id);
        if (form is null)
        {
            var document = library.Read(context, id);
            if (!document.Succeeded) { dialogs.ShowError(tree, document.Message); return; }
            form = editorFactory(context, document.Value);
            if (form is not ScriptEditorForm)
            {
                // Other editors hold the program closed to structural changes while they are open.
                var registration = library.RegisterOpenEditor(context, id);
                if (!registration.Succeeded) { form.Dispose(); dialogs.ShowError(tree, registration.Message); return; }
                editorRegistrations[form] = registration.Value;
            }
            openEditors.Add(form);
            form.FormClosed += Editor_FormClosed;
            // With no owner the editor shows as a top-level window.
            IWin32Window? owner = editorOwner?.Invoke();
            if (owner is null) form.Show(); else form.Show(owner);
        }
        else form.Activate();
        // The main script is not passed to OpenFile; any other requested file is opened in the
        // editor.
        if (form is ScriptEditorForm editor && relativePath is not null && !IsMain(relativePath) && !editor.OpenFile(relativePath))
            dialogs.ShowError(tree, "The file could not be opened.");
    }
}
