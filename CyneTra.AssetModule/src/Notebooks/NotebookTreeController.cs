/*
 * Binds a WinForms TreeView to a notebook library. A single root node lists the current project's
 * notebooks, and each child carries a NotebookNodeBinding that pairs the notebook id with the
 * project context captured at load time. One shared context menu is rebuilt from the selected node
 * every time it opens. AttachRoot must run before Refresh does anything. Mouse handlers record the
 * node under a first click so that a following double-click opens only that node. Dispose detaches
 * the handlers and restores the tree's tooltip and accessibility settings, and it also runs when
 * the tree itself is disposed.
 */
using CyneTra.Application;
using CyneTra.Application.Notebooks;
using CyneTra.Application.Scripts;
using CyneTra.AssetModule.Scripts;
using CyneTra.Core.Common;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Notebooks;

internal sealed partial class NotebookTreeController : IDisposable {
    /// <summary>
    /// captureContext is called again on every refresh and on every currency check, so it must
    /// return the live project context each time.
    /// </summary>
    private readonly TreeView tree; private readonly NotebookLibrary library; private readonly Func<ScriptProjectContext> captureContext;
    private readonly INotebookDialogs dialogs; private readonly Func<INotebookNativeHost> nativeHost; private readonly Action<string> openFolder; private readonly Func<IWin32Window, NotebookExample> examplePicker; private readonly Action<string> showMessage;
    /// <summary>
    /// The tree's original ShowNodeToolTips value is kept so Dispose can put it back.
    /// </summary>
    private readonly ContextMenuStrip menu = new ContextMenuStrip(); private readonly bool previousShowNodeToolTips;
    /// <summary>
    /// gestureNode and gestureBinding hold a pending double-click target between MouseDown and
    /// DoubleClick. missingAccessibleDescription records the text this class wrote, so clearing
    /// undoes only its own change.
    /// </summary>
    private bool projectAvailable = true; private string previousAccessibleDescription; private string missingAccessibleDescription; private TreeNode root; private TreeNode gestureNode; private NotebookNodeBinding gestureBinding; private bool busy, disposed;
    internal NotebookTreeController(TreeView tree, NotebookLibrary library, Func<ScriptProjectContext> captureContext, INotebookDialogs dialogs = null, Func<INotebookNativeHost> nativeHost = null, Action<string> openFolder = null, Func<IWin32Window, NotebookExample> examplePicker = null, Action<string> showMessage = null) {
        this.tree = tree; this.library = library; this.captureContext = captureContext;
        // Tooltips are forced on because node tooltips carry descriptions, warnings and open
        // notices.
        previousShowNodeToolTips = tree.ShowNodeToolTips; tree.ShowNodeToolTips = true;
        // Each null dependency falls back to a default. The example picker captures the context
        // once and also passes the capture function on.
        this.dialogs = dialogs ?? new NotebookDialogs(); this.nativeHost = nativeHost ?? (() => NotebookNativeHost.Current); this.examplePicker = examplePicker ?? (owner => NotebookExampleGallery.Pick(owner, ScriptExampleContext.Capture(captureContext(), captureContext)));
        this.showMessage = showMessage ?? (message => ServiceModule.ShowMsg(message, MessageCategory.Exception, null));
        // UseShellExecute lets the shell open a folder path. The returned process may be null and
        // is released at once.
        this.openFolder = openFolder ?? (path => { var info = new ProcessStartInfo { FileName = path, UseShellExecute = true }; Process.Start(info)?.Dispose(); });
        menu.Opening += MenuOpening; tree.MouseDown += MouseDown; tree.NodeMouseDoubleClick += DoubleClick; tree.AfterSelect += AfterSelect; tree.Disposed += TreeDisposed;
    }
    /// <summary>
    /// Reusing the node keyed "NotebookRoot" keeps repeated attach calls from adding a second root.
    /// </summary>
    internal void AttachRoot(bool projectAvailable = true) { this.projectAvailable = projectAvailable; root = tree.Nodes["NotebookRoot"] ?? tree.Nodes.Add("NotebookRoot", "Notebooks"); root.ContextMenuStrip = menu; Refresh(); }
    internal void Refresh(string selectId = null) {
        // Does nothing before AttachRoot, after Dispose, or once the root has been removed from
        // this tree.
        if (disposed || root?.TreeView != tree) return;
        // Nodes are about to be replaced, so any pending gesture is dropped. When no id is given,
        // the selected notebook's id is kept so the selection survives the reload.
        gestureNode = null; gestureBinding = null; menu.Close(); ClearMissingAccessibility(); selectId ??= (tree.SelectedNode?.Tag as NotebookNodeBinding)?.NotebookId;
        // The root always gets a binding with a null id, even without a context. BuildMenu then
        // still shows root commands, but disabled.
        var context = projectAvailable ? captureContext() : null; root.Tag = new NotebookNodeBinding(null, context); root.Nodes.Clear();
        if (context is null) { root.ToolTipText = "Open an AquaTwin project to use notebooks."; return; }
        var result = library.List(context);
        // On failure the list stays empty and the message appears both as the root tooltip and as
        // an error dialog.
        if (!result.Succeeded) { root.ToolTipText = result.Message; dialogs.ShowError(tree, result.Message); return; }
        NotebookImages.EnsureImages(tree.ImageList);
        foreach (var item in result.Value) {
            // The image key is also how UpdateMissingAccessibility recognises a notebook whose
            // main file is missing.
            string image = item.MainFileExists ? "NotebookDocument" : "NotebookMissingMain";
            var node = root.Nodes.Add(item.NotebookId, item.Name, image, image); node.Tag = new NotebookNodeBinding(item.NotebookId, context); node.ContextMenuStrip = menu;
            node.ToolTipText = item.MainFileExists ? item.Description : "The main notebook is missing. Open offers repair using a file inside this notebook folder.";
            if (item.NotebookId == selectId) tree.SelectedNode = node;
        }
        // With no warnings the root tooltip becomes an empty string. The accessibility update runs
        // once every node exists.
        root.ToolTipText = string.Join(Environment.NewLine, result.Warnings); UpdateMissingAccessibility(); if (result.Warnings.Count > 0) dialogs.ShowError(tree, root.ToolTipText);
    }
    private void AfterSelect(object sender, TreeViewEventArgs args) => UpdateMissingAccessibility();
    /// <summary>
    /// For a selected notebook missing its main file, screen readers get its name plus tooltip, for
    /// example "Demo. The main notebook is missing…".
    /// </summary>
    private void UpdateMissingAccessibility() {
        ClearMissingAccessibility();
        var selected = tree.SelectedNode;
        if (!Owns(selected) || selected.ImageKey != "NotebookMissingMain") return;
        previousAccessibleDescription = tree.AccessibleDescription;
        missingAccessibleDescription = selected.Text + ". " + selected.ToolTipText;
        tree.AccessibleDescription = missingAccessibleDescription;
    }
    /// <summary>
    /// The earlier description is restored only if nothing else has replaced ours in the meantime.
    /// </summary>
    private void ClearMissingAccessibility() { if (missingAccessibleDescription is null) return; if (tree.AccessibleDescription == missingAccessibleDescription) tree.AccessibleDescription = previousAccessibleDescription; missingAccessibleDescription = null; }
    /// <summary>
    /// Accepts only this tree's root or its direct children, and only when they carry a binding.
    /// </summary>
    private bool Owns(TreeNode node) => node?.TreeView == tree && node.Tag is NotebookNodeBinding && (node == root || node.Parent == root);
    private void MenuOpening(object sender, CancelEventArgs args) => BuildMenu(args);
    internal void BuildMenu(CancelEventArgs args) {
        menu.Items.Clear(); var node = tree.SelectedNode;
        // Empty canvas and foreign TreeView menus are intentionally hidden.
        if (!Owns(node)) { args.Cancel = true; return; }
        // A null NotebookId marks the root, which gets project-level commands instead of notebook
        // commands.
        args.Cancel = false; var binding = (NotebookNodeBinding)node.Tag; bool isRoot = binding.NotebookId is null;
        // "|" entries become separators, not commands.
        string[] commands = isRoot ? new[]{"New Notebook…","Notebook Examples…","|","Import…","Refresh","Permissions"} : new[]{"Open","|","Rename","Duplicate","Delete","|","Export","Open in File Explorer"};
        foreach (string command in commands) {
            if (command == "|") { menu.Items.Add(new ToolStripSeparator()); continue; }
            // Items are disabled while busy or when there is no project context. The click lambda
            // captures node and binding, so it acts on the notebook the menu was opened for even
            // if the selection changes.
            var item = new ToolStripMenuItem(command){AccessibleName=command+" notebook",Enabled=!busy && binding.Context is not null}; menu.Items.Add(item);
            // Permissions gets a submenu of modes instead of a click action.
            if (command == "Permissions") RefreshPermissions(item); else item.Click += async (_, __) => await ExecuteAsync(command, node, binding);
        }
    }
    private void RefreshPermissions(ToolStripMenuItem permissions) {
        // Without a permissions host the item stays disabled and has no submenu.
        permissions.DropDownItems.Clear(); var host = ScriptPermissionsHost.Current; if (host is null) { permissions.Enabled = false; return; }
        var state = host.GetState(); permissions.Enabled = state.CanSelect;
        foreach (var option in state.Options) {
            var item = new ToolStripMenuItem(option.Caption){AccessibleName=option.Caption,AccessibleDescription=option.Description,ToolTipText=option.Description,Checked=option.Mode==state.SelectedMode};
            // The item is disabled while the mode change is pending. Afterwards the submenu is
            // rebuilt only if the item still belongs to the current menu, because each opening
            // clears the items.
            item.Click += async (_, __) => { permissions.Enabled = false; try { await host.SelectAsync(option.Mode); } catch (Exception error) { if(!disposed) dialogs.ShowError(tree, "Could not change permissions: " + error.Message); } finally { if (!disposed && !permissions.IsDisposed && menu.Items.Contains(permissions)) RefreshPermissions(permissions); } };
            permissions.DropDownItems.Add(item);
        }
    }
    private void MouseDown(object sender, MouseEventArgs e) {
        // Any non-left button, or a first click, clears the pending gesture. The second click of a
        // double-click (Clicks == 2) keeps it.
        if (e.Button != MouseButtons.Left || e.Clicks == 1) { gestureNode = null; gestureBinding = null; }
        // Right-click selects the node because BuildMenu works from SelectedNode.
        var hit = tree.HitTest(e.Location); if (e.Button==MouseButtons.Right && Owns(hit.Node)) tree.SelectedNode=hit.Node;
        // Capture the visible click target before busy work or global refresh can change TreeView.SelectedNode.
        if (e.Button==MouseButtons.Left && e.Clicks==1 && Owns(hit.Node) && hit.Node.Parent==root && (hit.Location & (TreeViewHitTestLocations.Label|TreeViewHitTestLocations.Image)) != 0) { gestureNode=hit.Node; gestureBinding=(NotebookNodeBinding)hit.Node.Tag; }
    }
    private async void DoubleClick(object sender, TreeNodeMouseClickEventArgs e) {
        var node=gestureNode;
        var binding=gestureBinding;
        gestureNode=null; gestureBinding=null;
        // Opens only if the double-clicked node is the one recorded at the first click and still
        // holds the same binding object. A Refresh in between replaces the tags, so a stale
        // gesture is ignored.
        if(e.Button==MouseButtons.Left && node==e.Node && binding is not null && node.Tag==binding) await ExecuteAsync("Open",node,binding);
    }
    /// <summary>
    /// Acts on the current selection and completes immediately when it has no binding.
    /// </summary>
    internal Task ExecuteAsync(string command) => tree.SelectedNode?.Tag is NotebookNodeBinding binding ? ExecuteAsync(command,tree.SelectedNode,binding) : Task.CompletedTask;
    /// <summary>
    /// Compares the binding's stored context with a freshly captured one. Any mismatch, a closed
    /// project or a disposed controller is reported as an exception.
    /// </summary>
    private void RequireCurrent(NotebookNodeBinding binding) { if(disposed || !projectAvailable || binding.Context is null || !binding.Context.Matches(captureContext())) throw new InvalidOperationException("The project changed or closed. Refresh Notebooks before using this command."); }
    /// <summary>
    /// Converts a failed ScriptResult into an exception carrying its message.
    /// </summary>
    private static T Require<T>(ScriptResult<T> result) { if(!result.Succeeded) throw new InvalidOperationException(result.Message); return result.Value; }
    /// <summary>
    /// Registers the new notebook's main file, checks again after the await that the project is
    /// unchanged, then optionally opens it and shows the returned notice on its node. Any failure
    /// is rewrapped to say the folder was kept.
    /// </summary>
    private async Task RegisterCreated(ScriptProjectContext context,NotebookDefinition definition,bool open) {
        try {
            var host=nativeHost()??throw new InvalidOperationException("The native notebook host is unavailable.");
            string path=Require(library.GetMainPath(context,definition.NotebookId));
            await host.EnsureRegisteredAsync(context,path);
            RequireCurrent(new NotebookNodeBinding(definition.NotebookId,context));
            if(open) { string notice=await host.OpenAsync(context,path); ShowOpenStatus(definition.NotebookId,notice); }
        } catch(Exception error) { throw new InvalidOperationException("The notebook folder was created and retained. Catalog registration or native opening did not complete. Select this entry and use Open to retry. "+error.Message,error); }
    }
    /// <summary>
    /// Re-registers the old path only when it had been removed. If re-registration succeeds this
    /// returns normally; if it fails, both messages are combined with the first error as inner
    /// exception.
    /// </summary>
    private static async Task RestoreReference(INotebookNativeHost host,ScriptProjectContext context,string oldPath,bool removed,Exception error) {
        if (!removed) return;
        try { await host.EnsureRegisteredAsync(context,oldPath); }
        catch(Exception restore) { throw new InvalidOperationException(error.Message+" The Catalog reference could not be restored: "+restore.Message,error); }
    }
    /// <summary>
    /// The notice is shown only if a node with that id still exists after any refresh.
    /// </summary>
    private void ShowOpenStatus(string id,string message) { if(!disposed && !string.IsNullOrEmpty(message) && root?.Nodes[id] is {} node) node.ToolTipText=message; }
    private void TreeDisposed(object sender,EventArgs e)=>Dispose();
    public void Dispose() {
        // Safe to call repeatedly because of the disposed flag. Tooltip settings are restored only
        // while the tree is still alive.
        if(disposed) return; disposed=true; tree.MouseDown-=MouseDown; tree.NodeMouseDoubleClick-=DoubleClick; tree.Disposed-=TreeDisposed; tree.AfterSelect-=AfterSelect; ClearMissingAccessibility(); if(!tree.IsDisposed) tree.ShowNodeToolTips=previousShowNodeToolTips; menu.Dispose();
    }
}
