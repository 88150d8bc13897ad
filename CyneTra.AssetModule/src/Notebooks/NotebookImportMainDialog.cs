/*
 * Modal dialog that asks which notebook in a folder should be the main one when it is imported.
 * The header shows the folder and the list holds the candidate names. Import stays disabled until
 * an item is selected. After an OK result, the caller reads SelectedMain.
 */
using DevExpress.XtraEditors;
using CyneTra.AssetModule.Scripts;

namespace CyneTra.AssetModule.Notebooks;

internal sealed class NotebookImportMainDialog : XtraForm
{
    private readonly ListBox _choices = new() { Dock = DockStyle.Fill, AccessibleName = "Main notebook", SelectionMode = SelectionMode.One, HorizontalScrollbar = true };
    /// <summary>
    /// Null when nothing is selected; otherwise it is the chosen candidate string.
    /// </summary>
    internal string? SelectedMain => _choices.SelectedItem as string;

    internal NotebookImportMainDialog(string folder, IReadOnlyList<string> candidates)
    {
        Text = AccessibleName = "Import Notebook";
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = false;
        MinimizeBox = MaximizeBox = false;
        AutoScaleMode = AutoScaleMode.Dpi;
        ClientSize = new System.Drawing.Size(560, 350);
        MinimumSize = new System.Drawing.Size(420, 260);
        ScriptUiStyle.Apply(this);

        var layout = new TableLayoutPanel { Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, Padding = new Padding(12) };
        layout.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100)); layout.RowStyles.Add(new RowStyle(SizeType.AutoSize)); layout.RowStyles.Add(new RowStyle(SizeType.Percent, 100)); layout.RowStyles.Add(new RowStyle(SizeType.AutoSize));
        layout.Controls.Add(ScriptUiStyle.CreateHeading("Choose the main notebook", "All saved files in this folder will be copied. No code will run.\n" + folder), 0, 0);
        _choices.Items.AddRange(candidates.Cast<object>().ToArray());
        layout.Controls.Add(_choices, 0, 1);
        // Starts disabled so OK cannot close the dialog without a choice; the handler below
        // enables it once a selection exists.
        var import = new Button { Text = "Import", Enabled = false, DialogResult = DialogResult.OK };
        var cancel = new Button { Text = "Cancel", DialogResult = DialogResult.Cancel };
        _choices.SelectedIndexChanged += (_, _) => import.Enabled = SelectedMain != null;
        layout.Controls.Add(ScriptUiStyle.CreateActions(import, cancel), 0, 2);
        Controls.Add(layout);
        // Enter triggers Import, which does nothing while it is disabled, and Escape cancels.
        AcceptButton = import; CancelButton = cancel;
        // Focus goes to the list when the dialog appears, so arrow keys select straight away.
        Shown += (_, _) => _choices.Focus();
    }
}
