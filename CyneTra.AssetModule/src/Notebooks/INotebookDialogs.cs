/*
 * Abstracts the user prompts notebook commands use, each parented to a caller window: naming a new
 * notebook, renaming, confirming delete or repair, picking import and export folders, choosing the
 * main file, and showing errors.
 */
using System.Collections.Generic;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Notebooks
{
    internal interface INotebookDialogs
    {
        NewNotebookChoice NewNotebook(IWin32Window owner, string suggested);
        string Rename(IWin32Window owner, string name);
        bool ConfirmDelete(IWin32Window owner, string name);
        string ImportFolder(IWin32Window owner);
        string ChooseImportMain(IWin32Window owner, string folder, IReadOnlyList<string> candidates);
        string SelectMain(IWin32Window owner, string folder);
        bool ConfirmRepair(IWin32Window owner, string path);
        string ExportFolder(IWin32Window owner, string notebookName);
        void ShowError(IWin32Window owner, string message);
    }
}
