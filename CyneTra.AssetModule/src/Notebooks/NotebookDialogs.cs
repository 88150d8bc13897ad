/*
 * Shows the notebook prompts with plain Windows Forms dialogs: name entry, yes/no confirmations,
 * folder and file pickers, and error boxes. Each prompt takes the owner window so it stays modal
 * to it, and returns null or false on cancel, which callers treat as doing nothing. The name
 * prompt and the list choice share one private form builder, Prompt.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Notebooks
{
    /// <summary>The name and description chosen for a new notebook.</summary>
    internal sealed record NewNotebookChoice(string Name, string Description);

    /// <summary>The notebook prompts shown with the plain Windows Forms dialogs.</summary>
    internal sealed class NotebookDialogs : INotebookDialogs
    {
        /// <summary>
        /// Only the name is asked; the description of the new notebook is always empty.
        /// </summary>
        public NewNotebookChoice NewNotebook(IWin32Window owner, string suggested)
        {
            string name = Prompt(owner, "New Notebook", suggested, null);
            return name == null ? null : new NewNotebookChoice(name, "");
        }

        public string Rename(IWin32Window owner, string name)
        {
            // The current name is shown as the suggestion; the caller compares the result with it.
            return Prompt(owner, "Rename Notebook", name, null);
        }

        /// <summary>
        /// Button2 makes No the default, so pressing Enter does not delete.
        /// </summary>
        public bool ConfirmDelete(IWin32Window owner, string name) =>
            MessageBox.Show(owner, "Delete notebook '" + name + "' and its folder?", "Delete Notebook",
                MessageBoxButtons.YesNo, MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes;

        public string ImportFolder(IWin32Window owner)
        {
            using var dialog = new FolderBrowserDialog { Description = "Import a notebook folder" };
            return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.SelectedPath : null;
        }

        /// <summary>
        /// With choices given, Prompt shows a list instead of a text box; nothing selected returns
        /// null.
        /// </summary>
        public string ChooseImportMain(IWin32Window owner, string folder, IReadOnlyList<string> candidates)
        {
            return Prompt(owner, "Choose the main notebook in " + folder, null, candidates);
        }

        /// <summary>A notebook file inside the folder, as a path relative to it with '/' separators.</summary>
        public string SelectMain(IWin32Window owner, string folder)
        {
            using var dialog = new OpenFileDialog { Title = "Select the main notebook", InitialDirectory = folder, Filter = "Notebooks (*.ipynb)|*.ipynb" };
            if (dialog.ShowDialog(owner) != DialogResult.OK) return null;
            // The folder is made a full path with exactly one trailing separator, so a sibling
            // folder whose name only starts the same does not pass. For folder C:\nb,
            // C:\nb2\a.ipynb fails, and C:\nb\sub\a.ipynb gives "sub/a.ipynb".
            string root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            string path = Path.GetFullPath(dialog.FileName);
            // The prefix test ignores case. A file outside the folder returns null, the same as a
            // cancel.
            return path.StartsWith(root, System.StringComparison.OrdinalIgnoreCase) ? path.Substring(root.Length).Replace('\\', '/') : null;
        }

        public bool ConfirmRepair(IWin32Window owner, string path) =>
            MessageBox.Show(owner, "Use '" + path + "' as the main notebook? The notebook is renamed after it.", "Repair Notebook",
                MessageBoxButtons.YesNo, MessageBoxIcon.Question) == DialogResult.Yes;

        /// <summary>The new folder to export to: a chosen parent folder and the notebook's name.</summary>
        public string ExportFolder(IWin32Window owner, string notebookName)
        {
            using var dialog = new FolderBrowserDialog { Description = "Export notebook '" + notebookName + "' into a folder" };
            // The folder is only named here, not created: the chosen parent joined with the
            // notebook's name.
            return dialog.ShowDialog(owner) == DialogResult.OK ? Path.Combine(dialog.SelectedPath, notebookName) : null;
        }

        public void ShowError(IWin32Window owner, string message) =>
            MessageBox.Show(owner, message, "Notebooks", MessageBoxButtons.OK, MessageBoxIcon.Error);

        /// <summary>
        /// Asks for a name (a text box holding the suggestion) or for one of the choices (a list);
        /// null when cancelled or when nothing is entered or chosen.
        /// </summary>
        private static string Prompt(IWin32Window owner, string title, string suggested, IReadOnlyList<string> choices)
        {
            // The height is 80 for the text box and 260 for the list. A fixed border and no
            // taskbar entry keep it a plain modal prompt.
            using var form = new Form { Text = title, AccessibleName = title, FormBorderStyle = FormBorderStyle.FixedDialog, StartPosition = FormStartPosition.CenterParent, MinimizeBox = false, MaximizeBox = false, ShowInTaskbar = false, ClientSize = new System.Drawing.Size(420, choices == null ? 80 : 260) };
            var text = new TextBox { Dock = DockStyle.Top, Text = suggested ?? "", AccessibleName = "Name" };
            var list = new ListBox { Dock = DockStyle.Fill, AccessibleName = "Main notebook", HorizontalScrollbar = true };
            var ok = new Button { Text = "OK", DialogResult = DialogResult.OK, Dock = DockStyle.Right };
            var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel, Dock = DockStyle.Right };
            var buttons = new Panel { Dock = DockStyle.Bottom, Height = 30 };
            // Each button's DialogResult closes the form when it is clicked, so no click handlers
            // are needed.
            buttons.Controls.Add(ok); buttons.Controls.Add(cancel);
            if (choices == null) form.Controls.Add(text);
            else { list.Items.AddRange(choices.Cast<object>().ToArray()); form.Controls.Add(list); }
            form.Controls.Add(buttons);
            // AcceptButton and CancelButton map Enter to OK and Esc to Cancel.
            form.AcceptButton = ok; form.CancelButton = cancel;
            if (form.ShowDialog(owner) != DialogResult.OK) return null;
            // The text is trimmed, so a name of spaces only comes back null; in list mode, no
            // selection also gives null.
            string value = choices == null ? text.Text.Trim() : list.SelectedItem as string;
            return string.IsNullOrEmpty(value) ? null : value;
        }
    }
}
