/*
 * Implements the Script menu's modal prompts with WinForms message boxes, folder and save pickers,
 * and three custom forms: one collects a new script's name and description, one a single name, and
 * one confirms a move or rename. Each method shows one modal window owned by the given window and
 * turns the outcome into a value, giving null or false when the user cancels or closes it.
 * ChooseProgramExportDirectory chains a folder picker, PromptName and a name check, and reports a
 * rejected name through ShowError.
 */
using System.IO;
using System.Windows.Forms;
using CyneTra.Application.Scripts;

namespace CyneTra.AssetModule.Scripts;
/// <summary>User feedback and modal workflows for the Script menu.</summary>
internal interface IScriptDialogs
{
    (string name, string description)? PromptNewScript(IWin32Window owner, string suggested);
    /// <summary>Returns null when cancelled.</summary>
    string? PromptName(IWin32Window? owner, string title, string suggested);
    void ShowError(IWin32Window? owner, string message);
    void ShowWarning(IWin32Window? owner, string message);
    void ShowRunError(IWin32Window? owner, string message);
    bool ConfirmDelete(IWin32Window? owner, string name);
    /// <summary>
    /// The folder flag switches the wording between folder and file, and the moving flag switches
    /// it between Move and Rename; the method returns true only when the user presses the
    /// confirming button.
    /// </summary>
    bool ConfirmPathChange(IWin32Window? owner, string program, string source, string destination,
        bool folder, bool moving);
    /// <summary>
    /// Returns a path that does not exist yet: the chosen parent folder joined with a checked new
    /// name, or null after any cancel or a rejected name.
    /// </summary>
    string? ChooseProgramExportDirectory(IWin32Window? owner);
    string? ChooseImportDirectory(IWin32Window? owner);
    bool ConfirmImport(IWin32Window? owner, ScriptFolderImport import);
    /// <summary>
    /// Returns the chosen file path or null; the picker itself does not ask before an existing file
    /// is chosen.
    /// </summary>
    string? ChooseExportPath(IWin32Window? owner, string suggestedFileName);
}

internal sealed class ScriptDialogs : IScriptDialogs
{
    public (string name, string description)? PromptNewScript(IWin32Window owner, string suggested)
    {
        using var dialog = new ScriptNewDialog(suggested);
        // The text boxes are read while the using block still holds the form; any result other
        // than OK, including closing the window, yields null.
        return dialog.ShowDialog(owner) != DialogResult.OK ? null :
            (dialog.ScriptName, dialog.Description);
    }

    public string? ChooseImportDirectory(IWin32Window owner)
    {
        using var dialog = new FolderBrowserDialog
        {
            Description = "Import the contents of a script folder",
            UseDescriptionForTitle = true
        };
        // UseDescriptionForTitle shows the description in the picker's title bar; a cancel returns
        // null.
        return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.SelectedPath : null;
    }

    public bool ConfirmImport(IWin32Window owner, ScriptFolderImport import)
    {
        var summary = import.Summary;
        // The sample block is empty when no overwrite sample exists; otherwise it ends with a
        // newline, plus a note when the sample list is incomplete, e.g. two names give "Overwrite
        // sample:\na\nb\n".
        string sample = summary.OverwriteSample.Count == 0 ? "" :
            "Overwrite sample:\n" + string.Join("\n", summary.OverwriteSample) +
                (summary.OverwriteSampleComplete ? "\n" : "\nAdditional matching files are not listed.\n");
        string message =
            $"Import folder contents into '{import.Name}'?\n\nSource: {import.SourceFolder}\n" +
            $"{summary.Files} files, {summary.Folders} folders. {summary.OverwrittenFiles} matching files will be overwritten.\n" +
            "Existing files absent from the source will be kept. Script identity and protected metadata will be kept. No code will run.\n\n" +
            sample +
            "\nSource bytes may change before staging within the approved path/type and overwrite scope. Changes to that scope require fresh confirmation.";
        // Button2 (No) is the default, so pressing Enter does not start the import; only Yes
        // returns true.
        return MessageBox.Show(owner, message, "Import script folder", MessageBoxButtons.YesNo,
            MessageBoxIcon.Warning, MessageBoxDefaultButton.Button2) == DialogResult.Yes;
    }

    public string? PromptName(IWin32Window owner, string title, string suggested)
    {
        using var dialog = new ScriptNameDialog(title, suggested);
        // The name comes back exactly as typed, including empty or whitespace text, so callers
        // such as ChooseProgramExportDirectory check it themselves.
        return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.ScriptName : null;
    }

    /// <summary>
    /// ShowError and ShowWarning show the same box with a warning icon; ShowRunError differs only
    /// in using the error icon.
    /// </summary>
    public void ShowError(IWin32Window owner, string message) =>
        MessageBox.Show(owner, message, "Scripts", MessageBoxButtons.OK, MessageBoxIcon.Warning);
    public void ShowWarning(IWin32Window owner, string message) =>
        MessageBox.Show(owner, message, "Scripts", MessageBoxButtons.OK, MessageBoxIcon.Warning);

    public void ShowRunError(IWin32Window owner, string message) =>
        MessageBox.Show(owner, message, "Scripts", MessageBoxButtons.OK, MessageBoxIcon.Error);

    /// <summary>
    /// No is the default button, so Enter does not delete; the message warns that scripts and
    /// folders are removed with their contents.
    /// </summary>
    public bool ConfirmDelete(IWin32Window owner, string name) =>
        MessageBox.Show(owner, $"Delete '{name}'? Scripts and folders include all their files and subfolders.",
            "Delete script item", MessageBoxButtons.YesNo, MessageBoxIcon.Question,
            MessageBoxDefaultButton.Button2) == DialogResult.Yes;

    public bool ConfirmPathChange(IWin32Window owner, string program, string source, string destination,
        bool folder, bool moving)
    {
        using var dialog = new ScriptPathChangeDialog(program, source, destination, folder, moving);
        // The dialog's confirming button is labelled Move or Rename and carries DialogResult.OK.
        return dialog.ShowDialog(owner) == DialogResult.OK;
    }

    public string? ChooseProgramExportDirectory(IWin32Window owner)
    {
        using var folder = new FolderBrowserDialog
        {
            Description = "Choose the parent folder for a new exported script directory. Saved files only; unsaved buffers are not included.",
            UseDescriptionForTitle = true
        };
        // Cancelling the folder picker ends the flow before any name is asked for.
        if (folder.ShowDialog(owner) != DialogResult.OK) return null;
        string? name = PromptName(owner, "New export directory name", "Exported script");
        if (name == null) return null;
        // Rejects blank names, names with characters invalid in file names (which include path
        // separators), "." and "..", and names ending in a dot or space; e.g. "Build." is refused,
        // while "Scripts v2" is accepted and joined to the parent.
        if (string.IsNullOrWhiteSpace(name) || name.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0 ||
            name == "." || name == ".." || name.EndsWith('.') || name.EndsWith(' '))
        { ShowError(owner, "Choose one new directory name, without separators or trailing dots/spaces."); return null; }
        // Only the path is built here; no directory is created.
        return Path.Combine(folder.SelectedPath, name);
    }

    public string? ChooseExportPath(IWin32Window owner, string suggestedFileName)
    {
        // DefaultExt takes the suggested file's extension without its dot, e.g. "main.lua" gives
        // "lua", which AddExtension appends when the user types a name without one;
        // OverwritePrompt is off, so choosing an existing file raises no warning.
        using var dialog = new SaveFileDialog
        {
            Title = "Export file",
            Filter = "All files (*.*)|*.*",
            DefaultExt = Path.GetExtension(suggestedFileName).TrimStart('.'),
            AddExtension = true,
            OverwritePrompt = false,
            FileName = suggestedFileName
        };
        return dialog.ShowDialog(owner) == DialogResult.OK ? dialog.FileName : null;
    }
}

/// <summary>
/// Form for a new script: a one-line name box above a multiline description box that is capped at
/// ScriptLibrary.MaxDescriptionCharacters.
/// </summary>
internal sealed class ScriptNewDialog : DevExpress.XtraEditors.XtraForm
{
    private readonly TextBox name, description;
    internal string ScriptName => name.Text;
    internal string Description => description.Text;
    internal ScriptNewDialog(string suggested)
    {
        Text = AccessibleName = "New script";
        name = new TextBox { AccessibleName = "Name", Dock = DockStyle.Top };
        // AcceptsReturn lets Enter insert a line break in the description instead of pressing the
        // OK button.
        description = new TextBox
        {
            AccessibleName = "Description",
            Dock = DockStyle.Fill,
            Multiline = true,
            ScrollBars = ScrollBars.Vertical,
            MaxLength = ScriptLibrary.MaxDescriptionCharacters,
            AcceptsReturn = true
        };
        name.Text = suggested;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = MaximizeBox = false;
        ShowInTaskbar = false;
        AutoScaleMode = AutoScaleMode.Dpi;
        ClientSize = new System.Drawing.Size(400, 220);
        Padding = new Padding(12);
        // Three rows: the name row sizes to its content, the description row takes all remaining
        // height, and the bottom row holds the buttons across both columns.
        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 2, RowCount = 3 };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
        layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100));
        layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layout.Controls.Add(new Label { Text = "Name:", AutoSize = true, Anchor = AnchorStyles.Left }, 0, 0);
        layout.Controls.Add(name, 1, 0);
        layout.Controls.Add(new Label { Text = "Description:", AutoSize = true,
            Anchor = AnchorStyles.Left, Margin = new Padding(3, 8, 3, 3) }, 0, 1);
        layout.Controls.Add(description, 1, 1);
        var ok = new Button { Text = "OK", AutoSize = true, DialogResult = DialogResult.OK };
        var cancel = new Button { Text = "Cancel", AutoSize = true, DialogResult = DialogResult.Cancel };
        var actions = ScriptUiStyle.CreateActions(cancel, ok);
        layout.Controls.Add(actions, 0, 2);
        layout.SetColumnSpan(actions, 2);
        Controls.Add(layout); AcceptButton = ok; CancelButton = cancel;
        // Selecting the whole suggested name when the form appears means typing replaces it.
        Shown += (_, _) => { name.Focus(); name.SelectAll(); };
    }
}

/// <summary>
/// Single-field name prompt laid out at fixed positions in a 400 by 125 client area, with tab order
/// name, OK, Cancel.
/// </summary>
internal sealed class ScriptNameDialog : DevExpress.XtraEditors.XtraForm
{
    private readonly DevExpress.XtraEditors.TextEdit name;
    internal string ScriptName => name.Text;
    internal ScriptNameDialog(string title, string suggested)
    {
        Text = title; AccessibleName = title;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = MaximizeBox = false;
        ShowInTaskbar = false;
        ClientSize = new System.Drawing.Size(400, 125);
        AutoScaleMode = AutoScaleMode.Dpi;
        var label = new DevExpress.XtraEditors.LabelControl { Text = "Name",
            Location = new System.Drawing.Point(12, 12), AutoSizeMode = DevExpress.XtraEditors.LabelAutoSizeMode.None };
        name = new DevExpress.XtraEditors.TextEdit { Text = suggested };
        name.AccessibleName = "Name";
        name.Location = new System.Drawing.Point(12, 35); name.Size = new System.Drawing.Size(376, 24); name.TabIndex = 0;
        var ok = new DevExpress.XtraEditors.SimpleButton { Text = "OK", DialogResult = DialogResult.OK };
        ok.Location = new System.Drawing.Point(220, 82); ok.Size = new System.Drawing.Size(80, 28); ok.TabIndex = 1;
        var cancel = new DevExpress.XtraEditors.SimpleButton { Text = "Cancel", DialogResult = DialogResult.Cancel };
        cancel.Location = new System.Drawing.Point(308, 82); cancel.Size = new System.Drawing.Size(80, 28); cancel.TabIndex = 2;
        Controls.AddRange(new System.Windows.Forms.Control[] { label, name, ok, cancel });
        AcceptButton = ok; CancelButton = cancel;
        Shown += (_, _) => { name.Focus(); name.SelectAll(); };
    }
}

/// <summary>Asks before a file or folder of a program is moved or renamed; OK confirms.</summary>
internal sealed class ScriptPathChangeDialog : Form
{
    /// <summary>
    /// The form sizes itself to the message label, whose 480 maximum width with zero height makes
    /// long paths wrap.
    /// </summary>
    internal ScriptPathChangeDialog(string program, string source, string destination, bool folder, bool moving)
    {
        string kind = folder ? "folder" : "file", verb = moving ? "Move" : "Rename";
        Text = verb + " " + kind; AccessibleName = Text;
        FormBorderStyle = FormBorderStyle.FixedDialog;
        StartPosition = FormStartPosition.CenterParent;
        MinimizeBox = MaximizeBox = false; ShowInTaskbar = false;
        AutoSize = true; AutoSizeMode = AutoSizeMode.GrowAndShrink;
        ScriptUiStyle.Apply(this);
        var message = new Label
        {
            AutoSize = true, MaximumSize = new System.Drawing.Size(480, 0), UseMnemonic = false, Dock = DockStyle.Top,
            Padding = new Padding(12),
            Text = $"{verb} the {kind} in '{program}'?\n\nFrom: {source}\nTo: {destination}\n\nOpen editors of the affected files follow the change."
        };
        // Using the full message as the accessible name lets screen readers read the whole
        // question.
        message.AccessibleName = message.Text;
        var ok = new Button { Text = verb, DialogResult = DialogResult.OK };
        var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
        Controls.Add(message);
        Controls.Add(ScriptUiStyle.CreateActions(cancel, ok));
        AcceptButton = ok; CancelButton = cancel;
    }
}
