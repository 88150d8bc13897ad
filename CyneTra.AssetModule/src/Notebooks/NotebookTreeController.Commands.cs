/*
 * Runs the notebook tree's menu commands against a notebook library and a native notebook host,
 * one command at a time. ExecuteAsync blocks reentry with a busy flag, checks the binding, then
 * dispatches on the menu text; every library result passes through Require, and any exception ends
 * as a message unless the controller is disposed. Rename and Delete take the host's reference to
 * the main file away before changing the library, and put it back when that change fails.
 * OpenAsync can repair a missing main file before registering and opening it.
 */
using CyneTra.Application.Notebooks;
using CyneTra.Application.Scripts;
using System;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Notebooks;

/// <summary>The notebook menu commands, run one at a time against the project the menu was opened in.</summary>
internal sealed partial class NotebookTreeController {
    /// <summary>
    /// Commands are matched by their exact menu text, ellipsis included; text that matches no case
    /// does nothing.
    /// </summary>
    private async Task ExecuteAsync(string command, TreeNode node, NotebookNodeBinding binding) {
        // A second command while one runs is dropped, not queued. The finally below clears the
        // flag on every path, including an early return after a cancelled dialog.
        if (busy || disposed) return;
        busy = true;
        try {
            // This check comes before any dialog; whatever it throws goes to the catch below as a
            // message.
            RequireCurrent(binding);
            var context = binding.Context; string id = binding.NotebookId;
            switch (command) {
                case "New Notebook…": {
                    var choice = dialogs.NewNotebook(tree, "New notebook"); if (choice is null) return;
                    var definition = Require(library.Create(context, choice.Name, choice.Description, NotebookTemplates.Create(NotebookTemplate.Starter)));
                    // The tree is refreshed on the new ID before the host step, so the node is
                    // already shown while registration runs.
                    Refresh(definition.NotebookId); await RegisterCreated(context, definition, true); break;
                }
                case "Notebook Examples…": {
                    var example = examplePicker?.Invoke(tree); if (example is null) return;
                    byte[] bytes = example.ScriptId is null ? NotebookTemplates.Create(example.Template) : NotebookTemplates.CreateRecipe(example.ScriptId);
                    var definition = Require(library.Create(context, example.Name, example.Description, bytes));
                    Refresh(definition.NotebookId); await RegisterCreated(context, definition, true); break;
                }
                case "Import…": {
                    string folder = dialogs.ImportFolder(tree); if (folder is null) return;
                    var candidates = Require(library.FindImportCandidates(context, folder));
                    if (candidates.Count == 0) throw new InvalidOperationException("The folder holds no notebook to import.");
                    // A single candidate is taken without asking; several ask the user to pick
                    // one.
                    string main = candidates.Count == 1 ? candidates[0] : dialogs.ChooseImportMain(tree, folder, candidates); if (main is null) return;
                    var definition = Require(library.ImportFolder(context, folder, main));
                    Refresh(definition.NotebookId); await RegisterCreated(context, definition, false); break;
                }
                case "Refresh": Refresh(); break;
                case "Open": await OpenAsync(context, id); break;
                case "Rename": {
                    // A cancelled dialog or an unchanged name returns without touching the host or
                    // the library.
                    string name = dialogs.Rename(tree, node.Text); if (name is null || name == node.Text) return;
                    var host = nativeHost() ?? throw new InvalidOperationException("The native notebook host is unavailable.");
                    string oldPath = Require(library.GetMainPath(context, id));
                    // The host must have the notebook closed before its reference is removed. The
                    // removal result is kept so a restore knows whether to add it back.
                    await host.RequireClosedAsync(context);
                    bool removed = await host.RemoveReferenceAsync(context, oldPath);
                    // The library rename and the registration of the new main path share one try;
                    // if either fails, the old reference is restored and the error is rethrown to
                    // the outer catch.
                    try { Require(library.Rename(context, id, name)); await host.EnsureRegisteredAsync(context, Require(library.GetMainPath(context, id))); }
                    catch (Exception error) { await RestoreReference(host, context, oldPath, removed, error); throw; }
                    Refresh(id); break;
                }
                case "Duplicate": {
                    var definition = Require(library.Duplicate(context, id));
                    Refresh(definition.NotebookId); await RegisterCreated(context, definition, false); break;
                }
                case "Delete": {
                    if (!dialogs.ConfirmDelete(tree, node.Text)) return;
                    var host = nativeHost() ?? throw new InvalidOperationException("The native notebook host is unavailable.");
                    string oldPath = Require(library.GetMainPath(context, id));
                    await host.RequireClosedAsync(context);
                    bool removed = await host.RemoveReferenceAsync(context, oldPath);
                    // Delete follows the same remove-then-restore pattern, without any
                    // registration afterwards.
                    try { Require(library.Delete(context, id)); }
                    catch (Exception error) { await RestoreReference(host, context, oldPath, removed, error); throw; }
                    Refresh(); break;
                }
                case "Export": {
                    string destination = dialogs.ExportFolder(tree, Require(library.GetExportFolderName(context, id))); if (destination is null) return;
                    Require(library.ExportFolder(context, id, destination)); break;
                }
                case "Open in File Explorer": openFolder(Require(library.GetFolderPath(context, id))); break;
            }
        } catch (Exception error) {
            // After disposal errors are dropped without a message.
            if (!disposed) showMessage(error.Message);
        } finally { busy = false; }
    }

    /// <summary>
    /// Opens the main notebook; when it is missing, offers a notebook inside the folder as the new
    /// main file first.
    /// </summary>
    private async Task OpenAsync(ScriptProjectContext context, string id) {
        // The main path comes from the library; whether it exists is then checked on disk.
        string path = Require(library.GetMainPath(context, id));
        if (!File.Exists(path)) {
            string replacement = dialogs.SelectMain(tree, Require(library.GetFolderPath(context, id))); if (replacement is null) return;
            // The choice is validated before the user is asked to confirm, so only a file the
            // library accepts reaches the confirmation.
            Require(library.ValidateRepairMain(context, id, replacement));
            if (!dialogs.ConfirmRepair(tree, replacement)) return;
            Require(library.RepairMain(context, id, replacement)); Refresh(id);
            // The path is read again after the repair, since the main file has changed.
            path = Require(library.GetMainPath(context, id));
        }
        var host = nativeHost() ?? throw new InvalidOperationException("The native notebook host is unavailable.");
        await host.EnsureRegisteredAsync(context, path);
        // The binding is checked again after the awaited registration and before the open.
        RequireCurrent(new NotebookNodeBinding(id, context));
        ShowOpenStatus(id, await host.OpenAsync(context, path));
    }
}
