/*
 * Builds the modal dialogs the script editor uses to ask about unsaved buffers, report errors and
 * confirm overwriting script.py with an example. The close, run and mutation prompts all go
 * through Ask. Ask shows a fixed-size form with a read-only details box and Cancel, No and Yes
 * buttons, and the caller supplies the Yes and No labels. Each prompt returns the DialogResult of
 * the button that was pressed. The example-replacement dialog is built separately so that it can
 * fit its height to its text, fonts and DPI, and it defaults to No for both Enter and Escape.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Scripts
{
    /// <summary>
    /// The run and mutation prompts ask like the close prompt; the example prompt answering No
    /// leaves script.py untouched.
    /// </summary>
    internal interface IScriptEditorPrompts
    {
        DialogResult SaveChangesBeforeClose(IWin32Window owner, string scriptName);
        void ShowError(IWin32Window owner, string message);
        DialogResult SaveBeforeRun(IWin32Window owner, string scriptName);
        /// <summary>
        /// paths is put into the message text exactly as given, so the caller controls how several
        /// files are listed.
        /// </summary>
        DialogResult SaveBeforeMutation(IWin32Window owner, string paths);
        DialogResult ConfirmExampleReplacement(IWin32Window owner, string programName);
    }

    internal sealed class ScriptEditorPrompts : IScriptEditorPrompts
    {
        /// <summary>
        /// Yes means Save, No means Discard, and Cancel comes from the Cancel button or the Escape
        /// key.
        /// </summary>
        public DialogResult SaveChangesBeforeClose(IWin32Window owner, string name) =>
            Ask(owner,
                "Unsaved script file",
                $"Save changes to '{name}'?",
                "Save",
                "Discard");

        /// <summary>
        /// Yes is labelled "Save All and Run" and No is labelled "Run Saved Files". The caller's
        /// file list follows the first line of the message.
        /// </summary>
        public DialogResult SaveBeforeRun(IWin32Window owner, string name) =>
            Ask(owner,
                "Run Main: unsaved script files",
                "These files have unsaved changes:\n" + name +
                "\n\nRun Saved Files leaves these buffers unchanged and runs the saved root script.py with saved helpers.",
                "Save All and Run",
                "Run Saved Files");

        public DialogResult SaveBeforeMutation(IWin32Window owner, string paths) =>
            Ask(owner,
                "Unsaved files in selected item",
                "Resolve changes before importing, moving, renaming or deleting:\n" +
                paths + "\n\nDiscard takes effect only if the operation succeeds. Earlier successful saves cannot be rolled back.",
                "Save All",
                "Discard");

        /// <summary>
        /// Uses a standard message box with only an OK button, so the method returns nothing.
        /// </summary>
        public void ShowError(IWin32Window owner, string message) =>
            MessageBox.Show(owner, message, "Python script", MessageBoxButtons.OK,
                MessageBoxIcon.Error);

        /// <summary>
        /// The dialog is disposed once it closes. Yes comes back only from the "Yes, replace"
        /// button, while the No button, Enter and Escape all produce No.
        /// </summary>
        public DialogResult ConfirmExampleReplacement(IWin32Window owner, string programName)
        {
            using (Form dialog = CreateExampleReplacementDialog(programName))
                return dialog.ShowDialog(owner);
        }

        /// <summary>
        /// The form is built without being shown and is returned undisposed, so the caller owns it
        /// and must dispose it.
        /// </summary>
        internal static Form CreateExampleReplacementDialog(string programName)
        {
            // Sets a floor of 1 on the width available to the message, so width calculations never
            // go to zero or below.
            int maximumMessageWidth = 1;
            Form dialog = new Form
            {
                Text = "Replace script.py?",
                AccessibleName = "Replace script.py?",
                StartPosition = FormStartPosition.CenterParent,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MinimizeBox = false,
                MaximizeBox = false,
                ShowInTaskbar = false,
                AutoScaleMode = AutoScaleMode.Font,
                ClientSize = new Size(500, 200)
            };
            ScriptUiStyle.Apply(dialog);
            // The message sits in an auto-scrolling panel, so a very long program name scrolls
            // inside the dialog instead of pushing the dialog past the screen.
            Panel messagePane = new Panel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                BackColor = ScriptUiStyle.Canvas,
                AccessibleName = "Replacement warning panel",
                TabStop = true
            };
            // UseMnemonic is false so that an '&' in programName shows literally and is not turned
            // into an access-key underline.
            Label message = new Label
            {
                AutoSize = true,
                UseMnemonic = false,
                Margin = Padding.Empty,
                AccessibleName = "Replacement warning",
                BackColor = ScriptUiStyle.Canvas,
                Text = "Program: " + programName +
                       "\r\n\r\nThis replaces script.py, including unsaved edits. " +
                       "Other files are unchanged. Nothing runs automatically."
            };
            messagePane.Controls.Add(message);
            // Setting DialogResult on the buttons makes a click close the modal dialog with that
            // result, with no click handlers needed.
            Button yes = new Button { Text = "Yes, replace", DialogResult = DialogResult.Yes };
            Button no = new Button { Text = "No", DialogResult = DialogResult.No };
            FlowLayoutPanel actions =
                ScriptUiStyle.CreateActions(new Button[]{ yes, no });
            actions.AccessibleName = "Replacement choices";
            // Wrapping is off to keep both buttons on one row. AutoSize is off because
            // ResizeDialog gives them one shared size.
            actions.WrapContents = false;
            actions.Padding = new Padding(0, 8, 0, 0);
            yes.Margin = new Padding(8, 0, 0, 0);
            no.Margin = Padding.Empty;
            yes.AutoSize = no.AutoSize = false;
            dialog.Controls.Add(messagePane);
            dialog.Controls.Add(actions);
            dialog.Padding = new Padding(12);
            // Enter and Escape both choose No, so replacing the file takes a deliberate selection
            // of the Yes button.
            dialog.AcceptButton = no;
            dialog.CancelButton = no;

            // Setting ClientSize raises SizeChanged, which calls ResizeDialog again. This flag
            // stops that re-entry so the method does not recurse.
            bool sizing = false;
            void ResizeDialog()
            {
                if (sizing || dialog.IsDisposed) return;
                sizing = true;
                try
                {
                    // The usable width is the client width minus the padding. The label is also
                    // kept clear of a vertical scroll bar. Example: a 500-wide client with 12
                    // padding on each side gives 476, and a 17-pixel scroll bar leaves 459 for the
                    // text.
                    int maximumWidth = Math.Max(maximumMessageWidth,
                        dialog.ClientSize.Width - dialog.Padding.Horizontal);
                    // A maximum height of 0 leaves the height unbounded, so the label wraps at the
                    // width and grows downward. The next line reads that wrapped height.
                    message.MaximumSize = new Size(
                        Math.Max(1, maximumWidth - SystemInformation.VerticalScrollBarWidth), 0);
                    int contentHeight = message.GetPreferredSize(message.MaximumSize).Height;
                    Size yesSize = yes.GetPreferredSize(Size.Empty);
                    Size noSize = no.GetPreferredSize(Size.Empty);
                    // The buttons are at least 23 high and 75 wide at 96 DPI, scaled by the
                    // dialog's DPI and rounded up. Example: at 144 DPI this gives ceil(34.5)=35
                    // high and ceil(112.5)=113 wide.
                    int rowHeight = Math.Max(Math.Max(yesSize.Height, noSize.Height),
                        (int)Math.Ceiling(23d * ScriptDpi.Of(dialog) / 96));
                    int buttonWidth = Math.Max(Math.Max(yesSize.Width, noSize.Width),
                        (int)Math.Ceiling(75d * ScriptDpi.Of(dialog) / 96));
                    no.Size = yes.Size = new Size(buttonWidth, rowHeight);
                    int actionsHeight = actions.GetPreferredSize(new Size(maximumWidth, 0)).Height;
                    int screenHeight = Screen.FromControl(dialog).WorkingArea.Height;
                    // occupied is the non-client height, meaning the caption and borders.
                    // Subtracting it from the working area gives the tallest client area that
                    // still fits on the screen.
                    int occupied = dialog.Height - dialog.ClientSize.Height;
                    int maximumDialogHeight = screenHeight - occupied;
                    int wantedHeight = contentHeight + actionsHeight + dialog.Padding.Vertical;
                    // The wanted height is capped at what the screen allows, but never drops below
                    // the button row plus padding, so the buttons stay visible and the message
                    // pane scrolls instead. Example: content 600, actions 40 and padding 24 want
                    // 664. A 500 limit then yields 500.
                    int targetHeight = Math.Min(wantedHeight,
                        Math.Max(actionsHeight + dialog.Padding.Vertical,
                            maximumDialogHeight));
                    // The size is assigned only when it changes, which avoids an extra SizeChanged
                    // round.
                    if (dialog.ClientSize.Height != targetHeight)
                        dialog.ClientSize = new Size(dialog.ClientSize.Width,
                            targetHeight);
                }
                finally { sizing = false; }
            }
            // Layout is recomputed whenever the size or any relevant font changes.
            dialog.SizeChanged += (_, __) => ResizeDialog();
            dialog.FontChanged += (_, __) => ResizeDialog();
            message.FontChanged += (_, __) => ResizeDialog();
            yes.FontChanged += (_, __) => ResizeDialog();
            no.FontChanged += (_, __) => ResizeDialog();
            // Also recomputes on the pane's DpiChangedAfterParent event, which is attached through
            // ScriptDpi.
            ScriptDpi.Subscribe(messagePane, "DpiChangedAfterParent", (_, __) => ResizeDialog());
            // Sizing is done again once the form is on screen with its final fonts, and focus
            // starts on No.
            dialog.Shown += (_, __) => { ResizeDialog(); no.Focus(); };
            // Sizes the form once before it is shown, so its first height already fits the text.
            ResizeDialog();
            return dialog;
        }

        /// <summary>
        /// The buttons flow right to left, so Cancel sits rightmost, the No label is in the middle
        /// and the Yes label is leftmost. Enter picks Yes and Escape picks Cancel.
        /// </summary>
        static DialogResult Ask(IWin32Window owner, string title,
            string text, string yes, string no)
        {
            using (Form f = new Form()
            {
                Text = title,
                AccessibleName = title,
                StartPosition = FormStartPosition.CenterParent,
                FormBorderStyle = FormBorderStyle.FixedDialog,
                MinimizeBox = false,
                MaximizeBox = false,
                ShowInTaskbar = false,
                AutoScaleMode = AutoScaleMode.Font,
                ClientSize = new Size(540, 280)
            })
            {
                // A multiline TextBox breaks lines only on the platform newline, so the bare "\n"
                // from the callers is converted first. Because it is read-only but can take focus,
                // users can scroll through and copy a long file list.
                TextBox details = new TextBox
                {
                    Text = text.Replace("\n", Environment.NewLine),
                    ReadOnly = true,
                    Multiline = true,
                    ScrollBars = ScrollBars.Vertical,
                    Dock = DockStyle.Fill,
                    BorderStyle = BorderStyle.None,
                    BackColor = SystemColors.Control,
                    AccessibleName = "Affected files and choices",
                    TabStop = true
                };
                // With AutoSize and WrapContents, the buttons move onto another row when their
                // labels are too wide, and the panel grows to fit.
                FlowLayoutPanel action = new FlowLayoutPanel
                {
                    Dock = DockStyle.Bottom,
                    AutoSize = true,
                    FlowDirection = FlowDirection.RightToLeft,
                    Padding = new Padding(8),
                    WrapContents = true
                };
                Button cancel = new Button
                {
                    Text = "Cancel",
                    AccessibleName = "Cancel",
                    AutoSize = true,
                    DialogResult = DialogResult.Cancel
                };
                Button discard = new Button
                {
                    Text = no,
                    AccessibleName = no,
                    AutoSize = true,
                    DialogResult = DialogResult.No
                };
                Button keep = new Button
                {
                    Text = yes,
                    AccessibleName = yes,
                    AutoSize = true,
                    DialogResult = DialogResult.Yes
                };
                action.Controls.AddRange(new Control[] { cancel, discard, keep });
                f.Padding = new Padding(12);
                // WinForms docks controls in reverse z-order. Adding the Fill text box first means
                // the bottom button row is placed first and the text box takes only the remaining
                // space.
                f.Controls.Add(details);
                f.Controls.Add(action);
                f.AcceptButton = keep;
                f.CancelButton = cancel;
                return f.ShowDialog(owner);
            }
        }
    }
}
