/*
 * Builds the WinForms dialogs that collect script inputs before a run and single text responses
 * during a run, and exposes each dialog's outcome as an awaited task. Both request methods that
 * show a dialog follow the same order: create the form, force its handle, tie the caller's
 * cancellation token to the form's Stop, show it modelessly, then await a TaskCompletionSource
 * that the form settles from Submit, Stop or FormClosed, whichever comes first. ScriptInputDialog
 * builds one labelled row per missing declaration, parses the edited text by declared type, and
 * passes the result to a caller-supplied validator or to the contract. ScriptRuntimeInputDialog
 * accepts one free-text response within a 4096-byte UTF-8 limit, optionally passed through a
 * resolver first. Both dialogs share the input-replacement help popup built by
 * CreateResolverHelpControl.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Repository;
using CyneTra.Application.Scripts;

namespace CyneTra.AssetModule.Scripts;

/// <summary>Status dialog factory. Window policy is selected by the caller.</summary>
internal static class ScriptRunForms
{
    /// <summary>
    /// Both status factories forward to ScriptRunStatusForm and pass the stop callback through
    /// unchanged.
    /// </summary>
    internal static ScriptRunStatusForm CreateStatus(string scriptName, Action stop)
        => ScriptRunStatusForm.Create(scriptName, stop);

    internal static ScriptRunStatusForm CreateProgress(string scriptName, Action stop)
        => ScriptRunStatusForm.CreateProgress(scriptName, stop);

    /// <summary>
    /// Resolves to the input dialog's answer: accepted with the validated values after Continue, or
    /// not accepted with an empty dictionary after Cancel, closing or cancellation of the token.
    /// </summary>
    internal static async Task<ScriptInputAnswer> RequestInputsAsync(IWin32Window owner,
        ScriptInputContract contract, IReadOnlyList<ScriptInputDeclaration> missing,
        IReadOnlyDictionary<string, object> existing, CancellationToken token,
        Func<IReadOnlyDictionary<string, object>, IReadOnlyDictionary<string, object>>? validate = null,
        string? programName = null, bool ownWindow = true, Action? requestStop = null)
    {
        // The using declaration disposes the form only after the awaited completion, so the form
        // stays alive for as long as it is shown.
        using var dialog = new ScriptInputDialog(contract, missing, existing, validate, requestStop);
        // An explicit program name wins; otherwise the name is taken from the owner when the owner
        // is a status form, and null leaves the default title.
        dialog.SetProgramName(programName ?? (owner as ScriptRunStatusForm)?.ProgramName);
        _ = dialog.Handle; // Force the native handle so cancellation can never lose a handle-creation race.
        // When the token is already cancelled, Register runs Stop synchronously, which settles the
        // task before anything is shown.
        using var registration = token.Register(dialog.Stop);
        var completion = dialog.Completion;
        // Skips showing a form whose task already settled, for example one stopped during
        // registration.
        if (!completion.IsCompleted) ScriptWindowPlacement.ShowModeless(dialog, owner, ownWindow);
        // Covers a cancellation that arrives while the form is being shown; a second Stop is
        // harmless because the complete flag and the IsDisposed check guard it.
        if (token.IsCancellationRequested) dialog.Stop();
        // Continuations run asynchronously, so the awaiting caller never resumes inside the form's
        // own Submit or FormClosed handler.
        return await completion;
    }

    /// <summary>
    /// Runtime prompt attached to a status form; the answer is Stop when the form is already gone.
    /// </summary>
    internal static async Task<ScriptRuntimePromptAnswer> RequestRuntimeInputAsync(
        ScriptRunStatusForm owner, string prompt, CancellationToken token,
        Func<string, string>? resolve = null)
    {
        if (owner.IsDisposed) return new ScriptRuntimePromptAnswer(ScriptRuntimePromptKind.Stop, null);
        // Off the UI thread, the method re-enters itself through Invoke, which returns the task
        // created on the UI thread, and that task is awaited here.
        if (owner.InvokeRequired)
        {
            // Invoke throws InvalidOperationException when the owner is disposed mid-call; that
            // case is reported as Stop rather than surfaced.
            try { return await (Task<ScriptRuntimePromptAnswer>)owner.Invoke(new Func<Task<ScriptRuntimePromptAnswer>>(() => RequestRuntimeInputAsync(owner, prompt, token, resolve))); }
            catch (InvalidOperationException) when (owner.IsDisposed || owner.Disposing)
            {
                return new ScriptRuntimePromptAnswer(ScriptRuntimePromptKind.Stop, null);
            }
        }

        // A host is created for each prompt and disposed as soon as its answer arrives.
        using var host = new ScriptRunPromptHost(owner, owner.ProgramName, false, null, null);
        return await host.RequestRuntimeInputAsync(prompt, token, resolve);
    }

    /// <summary>
    /// No byte-order mark, and invalid text throws: GetByteCount raises EncoderFallbackException
    /// for an unpaired surrogate, which the runtime dialog's Submit catches.
    /// </summary>
    private static readonly UTF8Encoding StrictUtf8 = new(false, true);

    /// <summary>
    /// Same show, cancel and await sequence as RequestInputsAsync, but for one free-text prompt;
    /// unlike RequestRuntimeInputAsync it does no thread marshalling of its own.
    /// </summary>
    internal static async Task<ScriptRuntimePromptAnswer> RequestRuntimeInputOnUiAsync(
        IWin32Window owner, string prompt, CancellationToken token, Func<string, string>? resolve = null,
        string? programName = null, bool ownWindow = true, Action? requestStop = null)
    {
        using var dialog = new ScriptRuntimeInputDialog(prompt, resolve, requestStop);
        // A null or empty program name keeps the dialog's default "Script input" title.
        if (!string.IsNullOrEmpty(programName)) dialog.Text = "Script input — " + programName;
        _ = dialog.Handle; // Force the native handle so cancellation can never lose a handle-creation race.
        using var registration = token.Register(dialog.Stop);
        var completion = dialog.Completion;
        if (!completion.IsCompleted) ScriptWindowPlacement.ShowModeless(dialog, owner, ownWindow);
        if (token.IsCancellationRequested) dialog.Stop();
        return await completion;
    }

    // The help control is one keyboard/accessibility target: Button on unrelated
    // surfaces and LinkLabel where accent text reads naturally.
    private static Control CreateResolverHelpControl(Form owner, bool inlineLink = false)
    {
        // The button variant has AutoSize off, so its caller must size it; the runtime dialog
        // makes it a square matching the response box height.
        Control trigger = inlineLink ? new LinkLabel { Text = "Input replacements", AutoSize = true, UseMnemonic = false,
            LinkBehavior = LinkBehavior.HoverUnderline, LinkColor = ScriptUiStyle.CommandColor,
            ActiveLinkColor = ScriptUiStyle.CommandColor, VisitedLinkColor = ScriptUiStyle.CommandColor } : new Button { Text = "?", AutoSize = false,
            UseVisualStyleBackColor = true };
        trigger.Margin = new Padding(4, 0, 0, 0);
        trigger.AccessibleName = "Dynamic input values help";
        trigger.AccessibleDescription = "Explain input replacements and show examples";
        trigger.TabStop = true;

        // Re-reads ScriptUiStyle.CommandColor after a system colour change so all three link
        // states keep the accent colour.
        var link = trigger as LinkLabel;
        if (link != null)
            link.SystemColorsChanged += (_, _) =>
            {
                link.LinkColor = link.ActiveLinkColor = link.VisitedLinkColor = ScriptUiStyle.CommandColor;
            };
        // Captured by the local Show function and the close handlers, so each trigger has at most
        // one help window open at a time.
        Form? popup = null;

        // Builds the help window on first use, or brings an already open one to the front.
        void Show()
        {
            if (popup != null && !popup.IsDisposed)
            {
                popup.Activate();
                return;
            }

            var help = new Form
            {
                Text = "Input replacements",
                AccessibleName = "Dynamic input values help",
                KeyPreview = true,
                FormBorderStyle = FormBorderStyle.SizableToolWindow,
                ShowInTaskbar = false,
                StartPosition = FormStartPosition.Manual,
                ClientSize = new Size(460, 420),
                MinimumSize = new Size(280, 220)
            };
            // The panel's own colours are set after Apply so the scrolling text area uses the
            // content palette.
            ScriptUiStyle.Apply(help);
            var content = new Panel
            {
                Dock = DockStyle.Fill,
                AutoScroll = true,
                BorderStyle = BorderStyle.None,
                BackColor = ScriptUiStyle.Content,
                ForeColor = ScriptUiStyle.ContentForeground,
                Padding = new Padding(12),
                AccessibleName = "Input replacement guide"
            };
            var sections = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink, ColumnCount = 1,
                Margin = Padding.Empty, Padding = Padding.Empty };
            sections.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            // Each call appends a label in a new row by incrementing RowCount; heading sections
            // get the input-name style.
            void AddSection(string name, string value, bool heading = false)
            {
                var section = new Label { Text = value, AccessibleName = name, AutoSize = true,
                    Dock = DockStyle.Top, UseMnemonic = false, Margin = new Padding(0, 0, 0, 8) };
                if (heading) ScriptUiStyle.StyleInputName(section);
                sections.Controls.Add(section, 0, sections.RowCount++);
            }
            // Caps every label's width so AutoSize labels wrap instead of widening the panel. For
            // example, a 460-pixel client with 12-pixel padding gives 436; Max(1, …) keeps the
            // width positive when the panel is collapsed.
            void FitSections()
            {
                int width = Math.Max(1, content.ClientSize.Width - content.Padding.Horizontal);
                foreach (Control child in sections.Controls)
                    if (child.MaximumSize.Width != width) child.MaximumSize = new Size(width, 0);
            }
            AddSection("Input replacement introduction", "Use placeholders in text inputs to insert a time or project value. They are replaced before the value reaches your script; your saved script and defaults stay unchanged.");
            AddSection("Time replacements heading", "Time values", heading: true);
            AddSection("Time replacement examples", "{{now}}  Current time\r\n{{startTime}}  Fixed run-start time\r\nDefault: local yyyyMMdd_HHmmss\r\n\r\nOptional arguments: format, then time zone.\r\n{{now(\"yyyy-MM-dd\", \"UTC\")}}");
            AddSection("Project replacements heading", "Project values", heading: true);
            AddSection("Project replacement examples", "{{project}}  ArcGIS Pro project name\r\n{{project(\"path\")}}  Project folder\r\n{{project(\"fullPath\")}}  Full .aprx file path");
            AddSection("Combining replacements heading", "Use them in your text", heading: true);
            AddSection("Combined replacement example",
                "Example: Output_{{now(\"yyyyMMdd\")}}\r\nUse \\{{ for a literal opening delimiter. Values resolve once, when submitted. Empty values are not allowed.");
            content.Controls.Add(sections);
            // Wrapping is refitted whenever the scrolling panel changes size.
            content.ClientSizeChanged += (_, _) => FitSections();
            // KeyPreview routes keys here before the focused control, so the arrow, page, Home and
            // End keys scroll the guide even while Close has focus.
            help.KeyDown += (_, e) =>
            {
                // AutoScrollPosition reads back as a negative offset, so negating it gives the
                // current scroll distance.
                int current = -content.AutoScrollPosition.Y;
                // A page is the visible height minus one line, and never less than one line: a
                // 300-pixel area with a 15-pixel font scrolls 285 pixels.
                int page = Math.Max(help.Font.Height, content.ClientSize.Height - help.Font.Height);
                int? target = e.KeyCode switch
                {
                    Keys.Down => current + help.Font.Height,
                    Keys.Up => current - help.Font.Height,
                    Keys.PageDown => current + page,
                    Keys.PageUp => current - page,
                    Keys.Home => 0,
                    Keys.End => content.VerticalScroll.Maximum,
                    _ => null
                };
                if (target == null) return;
                // Negative targets from Up or PageUp near the top are clamped to zero.
                content.AutoScrollPosition = new Point(0, Math.Max(0, target.Value));
                // Only the navigation keys are consumed; every other key still reaches the focused
                // control.
                e.Handled = e.SuppressKeyPress = true;
            };
            var close = new Button { Text = "Close", AutoSize = true, AccessibleName = "Close input help" };
            // Without IsInputKey the button would treat arrow keys as focus navigation and they
            // would never reach the form's scroll handler.
            close.PreviewKeyDown += (_, e) =>
            {
                if (e.KeyCode is Keys.Down or Keys.Up or Keys.PageDown or Keys.PageUp or Keys.Home or Keys.End)
                    e.IsInputKey = true;
            };
            close.Click += (_, _) => help.Close();
            help.Controls.Add(content);
            help.Controls.Add(ScriptUiStyle.CreateRuntimeInputFooter(close));
            help.CancelButton = close;
            // Clearing popup lets the next click build a fresh window; focus goes back to the
            // trigger only while it and its owner still exist.
            help.FormClosed += (_, _) =>
            {
                popup = null;
                help.Dispose();
                if (!trigger.IsDisposed && !owner.IsDisposed) trigger.Focus();
            };

            popup = help;
            // Opens at the trigger's bottom-right corner, clamped into the screen's working area.
            // With a right edge of 1920, a 480-pixel-wide window and a requested X of 1700, X
            // becomes 1440.
            Point requested = trigger.PointToScreen(new Point(trigger.Width, trigger.Height));
            Rectangle area = Screen.FromControl(trigger).WorkingArea;
            help.Location = new Point(
                Math.Max(area.Left, Math.Min(requested.X, area.Right - help.Width)),
                Math.Max(area.Top, Math.Min(requested.Y, area.Bottom - help.Height)));
            // Shown as an owned modeless window; the sections are fitted afterwards, once the
            // docked panel has its final size.
            help.Show(owner);
            FitSections();
            close.Focus();
        }

        if (link != null)
        {
            // Space is handled explicitly and suppressed so it opens the popup once and does
            // nothing further.
            link.LinkClicked += (_, _) => Show();
            link.KeyDown += (_, e) =>
            {
                if (e.KeyCode != Keys.Space) return;
                e.Handled = e.SuppressKeyPress = true;
                Show();
            };
        }
        else trigger.Click += (_, _) => Show();
        // Closing the owning dialog also closes any help window it opened.
        owner.FormClosed += (_, _) =>
        {
            if (popup != null && !popup.IsDisposed) popup.Close();
        };
        return trigger;
    }

    /// <summary>A cancellable input form for contract-declared inputs.</summary>
    private sealed class ScriptInputDialog : Form
    {
        /// <summary>
        /// Read when building the rows and in Submit, where contract.Validate is the fallback when
        /// no validator is supplied.
        /// </summary>
        private readonly ScriptInputContract contract;
        private readonly Func<IReadOnlyDictionary<string, object>, IReadOnlyDictionary<string, object>>? validate;
        private readonly IReadOnlyList<ScriptInputDeclaration> missing;
        private readonly IReadOnlyDictionary<string, object> existing;
        /// <summary>
        /// Editors keyed by declaration name with ordinal comparison; Add throws when two missing
        /// declarations share a name.
        /// </summary>
        private readonly Dictionary<string, Control> controls = new(StringComparer.Ordinal);
        /// <summary>
        /// Holds Set-a-value check boxes only for declarations that are not required; an unchecked
        /// box makes Submit send null.
        /// </summary>
        private readonly Dictionary<string, CheckBox> optionalValues = new(StringComparer.Ordinal);
        /// <summary>
        /// For each multi-choice input, the committed order in which its choices were checked.
        /// </summary>
        private readonly Dictionary<string, List<string>> choiceOrder = new(StringComparer.Ordinal);
        /// <summary>
        /// Continuations run asynchronously so completing from a UI event never runs the awaiting
        /// caller inline.
        /// </summary>
        private readonly TaskCompletionSource<ScriptInputAnswer> completion =
            new(TaskCreationOptions.RunContinuationsAsynchronously);
        /// <summary>
        /// Set by the first outcome, success or cancel; Submit and CompleteCanceled both check it
        /// so later outcomes are ignored.
        /// </summary>
        private bool complete;
        private readonly Dictionary<string, Label> errors = new(StringComparer.Ordinal);
        private readonly Dictionary<string, string> helpText = new(StringComparer.Ordinal);
        private readonly Label formError = new() { AutoSize = true, Visible = false,
            AccessibleName = "Input validation error" };
        private readonly Panel body;
        private readonly TableLayoutPanel fields = new() { Dock = DockStyle.Top, AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = 2, Padding = new Padding(12, 8, 12, 8),
            AccessibleName = "Script input parameters" };
        /// <summary>
        /// One entry per declaration, in display order, so LayoutFields can move each header and
        /// entry between the one-column and two-column arrangements.
        /// </summary>
        private readonly List<(TableLayoutPanel Header, TableLayoutPanel Entry, Label Name)> fieldRows = new();
        /// <summary>
        /// Guards against re-entry, because repositioning cells can resize the body and raise
        /// SizeChanged again.
        /// </summary>
        private bool layingOutFields;
        private Panel? heading;
        internal Task<ScriptInputAnswer> Completion => completion.Task;

        /// <summary>
        /// Shorter constructors pass null for the validator and the stop callback.
        /// </summary>
        internal ScriptInputDialog(ScriptInputContract contract,
            IReadOnlyList<ScriptInputDeclaration> missing,
            IReadOnlyDictionary<string, object> existing)
            : this(contract, missing, existing, null) { }

        internal ScriptInputDialog(ScriptInputContract contract,
            IReadOnlyList<ScriptInputDeclaration> missing,
            IReadOnlyDictionary<string, object> existing,
            Func<IReadOnlyDictionary<string, object>, IReadOnlyDictionary<string, object>>?
                validate)
            : this(contract, missing, existing, validate, null) { }

        /// <summary>
        /// Builds every row up front; the footer shows Stop only when a stop callback is supplied.
        /// </summary>
        internal ScriptInputDialog(ScriptInputContract contract,
            IReadOnlyList<ScriptInputDeclaration> missing,
            IReadOnlyDictionary<string, object> existing,
            Func<IReadOnlyDictionary<string, object>, IReadOnlyDictionary<string, object>>?
                validate, Action? requestStop)
        {
            body = new Panel { Dock = DockStyle.Fill, AutoScroll = true };
            this.validate = validate;
            this.contract = contract;
            this.missing = missing;
            this.existing = existing;
            Text = "Script inputs";
            AccessibleName = Text;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.Sizable;
            MinimumSize = new Size(500, 300);
            ClientSize = new Size(620, 400);
            ShowInTaskbar = true;
            ScriptUiStyle.Apply(this);
            BackColor = ScriptUiStyle.Content;
            ForeColor = ScriptUiStyle.ContentForeground;

            // Placeholder styles for the name and entry columns; LayoutFields sets their kinds and
            // widths.
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Absolute));
            fields.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            foreach (var declaration in missing)
            {
                var name = new Label
                {
                    Text = declaration.Name, AutoSize = true, Dock = DockStyle.Top,
                    Margin = new Padding(0, 0, 0, 4), AccessibleName = declaration.Name + " label"
                };
                ScriptUiStyle.StyleInputName(name);
                // Secondary label precedence: "multiple choices", then "choice", then the declared
                // format, then the declared type.
                var type = new Label
                {
                    Text = declaration.Multiple ? "multiple choices"
                        : declaration.Choices != null ? "choice" : declaration.Format ?? declaration.Type,
                    AutoSize = true, Dock = DockStyle.Top, Margin = Padding.Empty,
                    AccessibleName = declaration.Name + " type"
                };
                ScriptUiStyle.StyleInputSecondary(type);
                var value = CreateInputControl(declaration);
                value.Margin = new Padding(0, 0, 0, 4);
                // A value present in existing always wins, even null; the declared default applies
                // only when the key is absent entirely.
                existing.TryGetValue(declaration.Name, out var initial);
                if (!existing.ContainsKey(declaration.Name) && declaration.HasDefault) initial = declaration.DefaultValue;
                if (value is CheckedComboBoxEdit checkedChoices)
                    ConfigureChoiceOrder(declaration, checkedChoices, initial as string);
                else if (value is ComboBox choice)
                {
                    // Choices are matched to the initial value by ordinal comparison of their
                    // stable values, and no match leaves nothing selected; a boolean initial maps
                    // true to index 0 and false to index 1.
                    if (declaration.Choices != null) choice.SelectedItem = declaration.Choices.FirstOrDefault(item => string.Equals(item.Value, initial as string, StringComparison.Ordinal));
                    else if (initial is bool selected) choice.SelectedIndex = selected ? 0 : 1;
                }
                else if (value is DateTimePicker date)
                {
                    // A yyyy-MM-dd string sets the date, and the picker is checked whenever any
                    // initial value exists.
                    if (initial is string day) date.Value = DateTime.ParseExact(day, "yyyy-MM-dd", CultureInfo.InvariantCulture);
                    date.Checked = initial != null;
                }
                else if (value is TextBox text) text.Text = Convert.ToString(initial, CultureInfo.InvariantCulture) ?? "";

                // A declared description replaces the generated help, and the optional-value note
                // is added only to generated help; minimum and maximum hints are always appended.
                var help = declaration.Description ?? InputHelp(declaration);
                if (declaration.Description == null && !declaration.Required) help += " Optional: uncheck Set a value to send null.";
                if (declaration.Minimum != null) help += " Minimum: " + declaration.Minimum.JsonNumber + ".";
                if (declaration.Maximum != null) help += " Maximum: " + declaration.Maximum.JsonNumber + ".";
                var description = new Label
                {
                    Text = help, UseMnemonic = false, AutoSize = true, Dock = DockStyle.Top,
                    Margin = new Padding(0, 0, 0, 4), AccessibleName = declaration.Name + " help"
                };
                ScriptUiStyle.StyleInputSecondary(description);
                var error = new Label
                {
                    AutoSize = true, Dock = DockStyle.Top, MinimumSize = new Size(0, Font.Height),
                    AccessibleName = declaration.Name + " error", Margin = Padding.Empty
                };
                ScriptUiStyle.StyleInputError(error);
                // Clicking the name or type label moves focus to the editor.
                name.Click += (_, _) => value.Focus();
                type.Click += (_, _) => value.Focus();
                value.AccessibleDescription = help;
                controls.Add(declaration.Name, value);
                errors.Add(declaration.Name, error);
                helpText.Add(declaration.Name, help);

                var header = new TableLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Dock = DockStyle.Top, ColumnCount = 1, Margin = Padding.Empty,
                    Padding = new Padding(0, 4, 8, 0) };
                header.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                header.Controls.Add(name, 0, 0);
                header.Controls.Add(type, 0, 1);
                var entry = new TableLayoutPanel { AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink,
                    Dock = DockStyle.Top, ColumnCount = 1,
                    Margin = new Padding(0, 0, 0, 4) };
                entry.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
                // File and folder inputs are wrapped with a Browse button; every other editor is
                // used as is.
                var editor = CreateValueEditor(declaration, value);
                int row = 0;
                // Optional inputs get a Set a value box placed before the editor; unchecking only
                // disables the editor, so its content is kept for later.
                if (!declaration.Required)
                {
                    var setValue = new CheckBox
                    {
                        Text = "Set a value", AutoSize = true, Checked = initial != null,
                        AccessibleName = declaration.Name + " set value",
                        Dock = DockStyle.Top, Margin = new Padding(0, 0, 0, 4)
                    };
                    setValue.AccessibleDescription = (declaration.Description == null ? "" : declaration.Description + " ")
                        + "Unchecked sends null instead of the default. Your edits are retained when toggled.";
                    editor.Enabled = setValue.Checked;
                    setValue.CheckedChanged += (_, _) => editor.Enabled = setValue.Checked;
                    optionalValues.Add(declaration.Name, setValue);
                    entry.Controls.Add(setValue, 0, row++);
                }
                entry.Controls.Add(editor, 0, row++);
                entry.Controls.Add(description, 0, row++);
                entry.Controls.Add(error, 0, row);
                // Rows are first placed in the two-column arrangement; LayoutFields repositions
                // them after the form is shown and on every resize.
                fields.Controls.Add(header, 0, fieldRows.Count);
                fields.Controls.Add(entry, 1, fieldRows.Count);
                fieldRows.Add((header, entry, name));
            }
            ScriptUiStyle.StyleInputError(formError);
            formError.Dock = DockStyle.Top;
            formError.Margin = Padding.Empty;
            // The form-level error row sits below every field.
            fields.Controls.Add(formError, 1, fieldRows.Count);
            body.Controls.Add(fields);
            body.SizeChanged += (_, _) => LayoutFields();
            var submit = new Button { Text = "Continue", AutoSize = true, AccessibleName = "Continue script run" };
            var cancel = new Button { Text = "Cancel", AutoSize = true, AccessibleName = "Cancel script run" };
            submit.Click += (_, _) => Submit();
            cancel.Click += (_, _) => Close();
            Controls.Add(body);
            // Stop only invokes the callback; closing the dialog is left to the cancellation path.
            if (requestStop == null) Controls.Add(ScriptUiStyle.CreateInputFooter(cancel, submit));
            else
            {
                var stop = new Button { Text = "Stop", AutoSize = true, AccessibleName = "Stop script run" };
                stop.Click += (_, _) => requestStop();
                Controls.Add(ScriptUiStyle.CreateInputFooter(cancel, submit, stop));
            }
            // Builds a default heading; RequestInputsAsync calls SetProgramName again, which
            // replaces it.
            SetProgramName(null);
            AcceptButton = submit;
            CancelButton = cancel;
            // Layout runs first so focus lands on a control that already has its final position.
            Shown += (_, _) =>
            {
                LayoutFields();
                if (missing.Count == 0) return;
                string first = missing[0].Name;
                // A first optional field focuses its Set-value toggle so it precedes its
                // input in keyboard order; required fields focus their input control.
                if (optionalValues.TryGetValue(first, out var firstSetValue)) firstSetValue.Focus(); else controls[first].Focus();
            };
            // Any close not preceded by a successful submit settles the task as cancelled.
            FormClosed += (_, _) => CompleteCanceled();
        }

        /// <summary>
        /// Keeps the order in which choices were checked so Submit can send them in that order
        /// rather than list order.
        /// </summary>
        private void ConfigureChoiceOrder(ScriptInputDeclaration declaration, CheckedComboBoxEdit editor, string? initial)
        {
            var order = new List<string>();
            choiceOrder.Add(declaration.Name, order);
            if (initial != null)
            {
                // The initial CSV is applied only when every value is a declared choice; any
                // unknown value leaves the editor empty and the order list blank.
                string[] selected = ScriptInputContract.ReadChoiceCsv(initial, declaration.Name);
                if (!selected.Except(declaration.Choices.Select(choice => choice.Value), StringComparer.Ordinal).Any())
                {
                    order.AddRange(selected);
                    editor.SetEditValue(selected.Cast<object>().ToList());
                }
            }
            // Tracks edits during one open popup: accepted on CloseUp, discarded otherwise. With
            // order [a], checking c then b gives [a, c, b] on accept and leaves [a] on cancel;
            // ItemCheck events outside a popup are ignored.
            List<string>? pendingOrder = null;
            editor.BeforePopup += (_, _) => pendingOrder = new List<string>(order);
            editor.ItemCheck += (_, e) =>
            {
                if (pendingOrder == null || e.Index < 0 || e.Index >= editor.Properties.Items.Count) return;
                string value = (string)editor.Properties.Items[e.Index].Value!;
                if (e.NewValue == CheckState.Checked)
                {
                    if (!pendingOrder.Contains(value)) pendingOrder.Add(value);
                }
                else pendingOrder.Remove(value);
            };
            editor.CloseUp += (_, e) =>
            {
                if (e.AcceptValue && pendingOrder != null)
                {
                    order.Clear();
                    order.AddRange(pendingOrder);
                }
                pendingOrder = null;
            };
        }

        /// <summary>
        /// Editor precedence: boolean type first, then declared choices (multi-select when
        /// Multiple), then a date format, otherwise a text box.
        /// </summary>
        private static Control CreateInputControl(ScriptInputDeclaration declaration)
        {
            if (declaration.Type == "boolean") return ScriptUiStyle.CreateInputBoolean(declaration.Name);
            if (declaration.Choices != null)
            {
                if (declaration.Multiple)
                {
                    var values = new CheckedComboBoxEdit { Dock = DockStyle.Top,
                        AccessibleName = declaration.Name };
                    values.Properties.EditValueType = EditValueTypeCollection.List;
                    values.Properties.SelectAllItemVisible = false;
                    foreach (var choice in declaration.Choices)
                        values.Properties.Items.Add(choice.Value, choice.Label);
                    return values;
                }
                var value = new ComboBox { DropDownStyle = ComboBoxStyle.DropDownList,
                    Dock = DockStyle.Top, AccessibleName = declaration.Name,
                    DisplayMember = nameof(ScriptInputChoice.Label),
                    ValueMember = nameof(ScriptInputChoice.Value) };
                value.Items.AddRange(declaration.Choices.Cast<object>().ToArray());
                // Starts with no selection, so Submit demands an explicit choice unless the
                // initial value matched one.
                value.SelectedIndex = -1;
                return value;
            }
            // Required dates show the picker's own check box, unchecked until an initial value
            // exists, and Submit rejects the picker while it stays unchecked; optional dates rely
            // on the Set a value box instead.
            if (declaration.Format == "date")
                return new DateTimePicker { Dock = DockStyle.Top, AccessibleName = declaration.Name,
                    Format = DateTimePickerFormat.Custom, CustomFormat = "yyyy-MM-dd",
                    MinDate = ScriptInputContract.MinimumDate, MaxDate = ScriptInputContract.MaximumDate,
                    ShowCheckBox = declaration.Required, Checked = false };
            return new TextBox { Dock = DockStyle.Top, AccessibleName = declaration.Name };
        }

        /// <summary>
        /// Generated help follows the same precedence as the editor choice, with output file and
        /// folder modes worded separately.
        /// </summary>
        private static string InputHelp(ScriptInputDeclaration declaration)
        {
            if (declaration.Multiple) return "Check one or more choices in order. The script receives their values as one CSV string.";
            if (declaration.Choices != null) return "Choose one value. The script receives its stable value, not its display label.";
            if (declaration.Format == "date") return "Select a date from 1753-01-01 to 9998-12-31. The script receives YYYY-MM-DD.";
            if (declaration.Format is "file" or "folder")
            {
                string destination = declaration.Format == "folder" && declaration.Mode == "output"
                    ? "Use an existing folder as the destination, or type a new folder path whose parent already exists. Browse selects the exact existing destination and never creates folders."
                    : declaration.Mode == "output" ? "Enter a new file path whose parent folder already exists. Browsing never creates it." : "Enter or browse to an existing " + declaration.Format + ".";
                destination += " Use a fully qualified path; input replacements are supported.";
                if (declaration.Extensions != null) destination += " Extensions: " + string.Join(", ", declaration.Extensions) + ".";
                return destination;
            }
            return declaration.Type switch
            {
                "integer" => "Enter a whole number (optional leading + or -).",
                "number" => "Enter a finite number using a decimal point.",
                "boolean" => "Choose True or False.",
                _ => "Enter nonempty text, up to 4 KiB."
            };
        }

        /// <summary>
        /// File and folder inputs are text boxes, which the Browse handler casts back to TextBox.
        /// </summary>
        private Control CreateValueEditor(ScriptInputDeclaration declaration, Control value)
        {
            if (declaration.Format is not ("file" or "folder")) return value;
            var row = new TableLayoutPanel { Dock = DockStyle.Top, AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink, ColumnCount = 2,
                Margin = Padding.Empty };
            row.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            row.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            value.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            var browse = new Button { Text = "Browse…", AutoSize = true,
                AccessibleName = declaration.Name + " browse", Margin = new Padding(4, 0, 0, 0) };
            browse.Click += (_, _) => BrowsePath(declaration, (TextBox)value);
            row.Controls.Add(value, 0, 0);
            row.Controls.Add(browse, 1, 0);
            return row;
        }

        /// <summary>
        /// An open-file dialog is used for output too; CheckFileExists is off in output mode so a
        /// new file name can be typed. Extensions [".csv", ".txt"] give the filter "Allowed files
        /// (.csv, .txt)|*.csv;*.txt".
        /// </summary>
        private static FileDialog CreateFileBrowser(ScriptInputDeclaration declaration) => new OpenFileDialog
        {
            Multiselect = false,
            Title = declaration.Name + (declaration.Mode == "output" ? " — new output file" : " — existing input file"),
            CheckFileExists = declaration.Mode != "output",
            CheckPathExists = true,
            RestoreDirectory = true,
            AddExtension = false,
            ValidateNames = true,
            Filter = declaration.Extensions == null
                ? "All files (*.*)|*.*"
                : "Allowed files (" + string.Join(", ", declaration.Extensions) + ")|"
                    + string.Join(";", declaration.Extensions.Select(extension => "*" + extension))
        };

        /// <summary>
        /// The New Folder button is hidden, so browsing never creates a folder.
        /// </summary>
        private static FolderBrowserDialog CreateFolderBrowser(ScriptInputDeclaration declaration) => new()
        {
            Description = declaration.Name + (declaration.Mode == "output"
                ? " - choose the existing destination folder"
                : " - existing input folder"),
            ShowNewFolderButton = false,
            UseDescriptionForTitle = true
        };

        private static void ApplyFolderBrowseSelection(ScriptInputDeclaration declaration,
            TextBox text, string selectedPath)
        {
            text.Text = selectedPath;
            // In output mode the caret moves to the end so a new subfolder name can be appended to
            // the chosen parent.
            if (declaration.Mode == "output") text.SelectionStart = text.Text.Length;
        }

        private void BrowsePath(ScriptInputDeclaration declaration, TextBox text)
        {
            try
            {
                // Only a trimmed, fully qualified path seeds the browser; anything else opens it
                // at its default location.
                string current = text.Text.Trim();
                if (declaration.Format == "file")
                {
                    using var dialog = CreateFileBrowser(declaration);
                    if (Path.IsPathFullyQualified(current))
                    {
                        string? directory = Path.GetDirectoryName(current);
                        if (Directory.Exists(directory)) dialog.InitialDirectory = directory;
                        dialog.FileName = Path.GetFileName(current);
                    }
                    if (dialog.ShowDialog(this) == DialogResult.OK) text.Text = dialog.FileName;
                }
                else
                {
                    using var dialog = CreateFolderBrowser(declaration);
                    // For a path that does not exist yet, its parent is tried: C:\out\new\ is
                    // trimmed to C:\out\new and gives C:\out.
                    string? existingParent = Path.IsPathFullyQualified(current)
                        ? Path.GetDirectoryName(Path.TrimEndingDirectorySeparator(current)) : null;
                    if (Directory.Exists(current)) dialog.SelectedPath = current;
                    else if (Directory.Exists(existingParent)) dialog.SelectedPath = existingParent;
                    if (dialog.ShowDialog(this) != DialogResult.OK) return;
                    ApplyFolderBrowseSelection(declaration, text, dialog.SelectedPath);
                }
                text.Focus();
            }
            catch (Exception ex) when (ex is ArgumentException or NotSupportedException or IOException or UnauthorizedAccessException)
            {
                errors[declaration.Name].Text = "Error: The selected path is unavailable. Enter the path directly.";
                text.Focus();
            }
        }

        /// <summary>
        /// Sets the title and swaps in a new heading, disposing the old one; when the heading is a
        /// table with a control in row 2, that text is replaced by an instruction row that carries
        /// the help link.
        /// </summary>
        internal void SetProgramName(string? name)
        {
            Text = string.IsNullOrEmpty(name) ? "Script inputs" : "Script inputs — " + name;
            if (heading != null)
            {
                Controls.Remove(heading);
                heading.Dispose();
            }
            heading = ScriptUiStyle.CreateInputHeading(name ?? "Script inputs");
            if (heading is TableLayoutPanel card && card.GetControlFromPosition(0, 2) is Control description)
            {
                card.Controls.Remove(description);
                description.Text = "Review the inputs to continue."; description.AccessibleName = description.Text;
                description.Margin = new Padding(0, 0, 4, 0);
                var instructionRow = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = true,
                    Margin = new Padding(0, 0, 0, 8) };
                instructionRow.Controls.Add(description);
                instructionRow.Controls.Add(CreateResolverHelpControl(this, inlineLink: true));
                card.Controls.Add(instructionRow, 0, 2);
            }
            Controls.Add(heading);
        }

        // Narrow bodies stack each field's header above its entry; wider bodies use two columns.
        private void LayoutFields()
        {
            // Only one layout pass runs at a time, and none after disposal.
            if (layingOutFields || IsDisposed) return;
            layingOutFields = true;
            fields.SuspendLayout();
            try
            {
                // Usable width is the body's client width minus the table padding, kept at least
                // 1.
                int width = Math.Max(1, body.ClientSize.Width - fields.Padding.Horizontal);
                int nameNeed = fieldRows.Select(row => TextRenderer.MeasureText(row.Name.Text, row.Name.Font,
                    Size.Empty, TextFormatFlags.NoPadding | TextFormatFlags.SingleLine).Width).DefaultIfEmpty().Max();
                // Name column width is at least nine line heights or the widest name plus 12,
                // capped at a third of the width. With width 600, a 15-pixel font and a 150-pixel
                // name, that is min(200, max(135, 162)) = 162.
                int nameMax = Math.Min(width / 3, Math.Max(Font.Height * 9, nameNeed + 2 * 6));
                // Stacks when the body is narrower than 30 line heights, which is 450 pixels for a
                // 15-pixel font.
                bool stacked = width < Font.Height * 30;
                fields.ColumnStyles[0].SizeType = stacked ? SizeType.Percent : SizeType.Absolute;
                fields.ColumnStyles[0].Width = stacked ? 100 : nameMax;
                fields.ColumnStyles[1].SizeType = stacked ? SizeType.Absolute : SizeType.Percent;
                fields.ColumnStyles[1].Width = stacked ? 0 : 100;
                // Stacked layout needs two rows per field plus the error row: three fields use 7
                // rows stacked and 4 side by side.
                fields.RowCount = fieldRows.Count * (stacked ? 2 : 1) + 1;
                fields.RowStyles.Clear();
                for (int i = 0; i < fields.RowCount; i++) fields.RowStyles.Add(new RowStyle(SizeType.AutoSize));
                for (int i = 0; i < fieldRows.Count; i++)
                {
                    var row = fieldRows[i];
                    fields.SetCellPosition(row.Header, new TableLayoutPanelCellPosition(0, stacked ? i * 2 : i));
                    fields.SetCellPosition(row.Entry, new TableLayoutPanelCellPosition(stacked ? 0 : 1, stacked ? i * 2 + 1 : i));
                    row.Header.Margin = stacked ? new Padding(0, 0, 0, 4) : Padding.Empty;
                    int contentWidth = Math.Max(1, (stacked ? width : nameMax) - row.Header.Padding.Horizontal);
                    // Header labels wrap within their column, less the header's own padding.
                    foreach (Control child in row.Header.Controls) child.MaximumSize = new Size(contentWidth, 0);
                    foreach (Control child in row.Entry.Controls)
                        if (child is Label) child.MaximumSize = new Size(Math.Max(1, stacked ? width : width - nameMax), 0);
                }
                fields.SetCellPosition(formError, new TableLayoutPanelCellPosition(stacked ? 0 : 1, fields.RowCount - 1));
                formError.MaximumSize = new Size(Math.Max(1, stacked ? width : width - nameMax), 0);
            }
            finally { fields.ResumeLayout(performLayout: true); layingOutFields = false; }
        }

        /// <summary>
        /// Callable from any thread: off the UI thread it posts itself with BeginInvoke, which
        /// works from the start because the handle was forced at creation, and the exception raised
        /// once the form is disposed is ignored.
        /// </summary>
        internal void Stop()
        {
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                try { BeginInvoke(new Action(Stop)); }
                catch (InvalidOperationException) when (IsDisposed || Disposing) { }
                return;
            }
            // Completing first settles the task without depending on Close raising FormClosed.
            CompleteCanceled();
            Close();
        }

        private void Submit()
        {
            if (complete) return;
            // Clears every earlier error and restores each editor's plain accessible description
            // before parsing again.
            formError.Text = "";
            formError.Visible = false;
            foreach (var error in errors)
            {
                error.Value.Text = "";
                controls[error.Key].AccessibleDescription = helpText[error.Key];
            }
            string? invalidName = null;
            try
            {
                // Retain edits of unchecked optional values in the editor, but send null for
                // every unchecked value.
                var parsed = existing.ToDictionary(pair => pair.Key, pair => pair.Value,
                    StringComparer.Ordinal);
                foreach (var declaration in missing)
                {
                    // Names the declaration being parsed so a parse failure is shown on its
                    // editor; it is reset to null before whole-form validation.
                    invalidName = declaration.Name;
                    if (optionalValues.TryGetValue(declaration.Name, out var choice) && !choice.Checked)
                    {
                        parsed[declaration.Name] = null!;
                        continue;
                    }
                    string raw;
                    if (controls[declaration.Name] is CheckedComboBoxEdit multiple)
                    {
                        var selected = (multiple.EditValue as List<object>) ?? new List<object>();
                        if (selected.Count == 0)
                            throw new ScriptInputContractException("Choose at least one value for '" + declaration.Name + "'.");
                        // Committed order filtered to the current selection, with any remaining
                        // selections appended by Union, which also drops duplicates: order [b, a]
                        // with selection [a, b, c] sends b, a, c.
                        var ordered = choiceOrder[declaration.Name]
                            .Where(value => selected.Contains(value))
                            .Union(selected.Cast<string>(), StringComparer.Ordinal);
                        raw = ScriptInputContract.WriteChoiceCsv(ordered);
                    }
                    else if (controls[declaration.Name] is ComboBox choice2)
                    {
                        if (choice2.SelectedIndex < 0)
                            throw new ScriptInputContractException("Choose a value for '" + declaration.Name + "'.");
                        // Declared choices send their stable value; boolean combo boxes hold plain
                        // strings.
                        raw = choice2.SelectedItem is ScriptInputChoice selected ? selected.Value : (string)choice2.SelectedItem!;
                    }
                    else if (controls[declaration.Name] is DateTimePicker dateTimePicker)
                    {
                        if (dateTimePicker.ShowCheckBox && !dateTimePicker.Checked)
                            throw new ScriptInputContractException("Select a date for '" + declaration.Name + "'.");
                        raw = dateTimePicker.Value.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture);
                    }
                    else
                    {
                        raw = ((TextBox)controls[declaration.Name]).Text;
                        // String values keep surrounding whitespace; every other type is trimmed
                        // before parsing.
                        if (declaration.Type != "string") raw = raw.Trim();
                    }
                    // Integers allow only a leading sign and must fit in a long; numbers accept
                    // decimal and exponent forms but the IsFinite check rejects NaN and
                    // infinities; booleans accept "true" or "false" in any letter case; any other
                    // declared type throws.
                    parsed[declaration.Name] = declaration.Type switch
                    {
                        "string" => raw,
                        "integer" when long.TryParse(raw, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture,
                            out long integer) => integer,
                        "number" when double.TryParse(raw, NumberStyles.Float,
                            CultureInfo.InvariantCulture, out double number)
                            && double.IsFinite(number) => number,
                        "boolean" when bool.TryParse(raw, out bool truth) => truth,
                        _ => throw new ScriptInputContractException(
                            $"Enter a valid {declaration.Type} value for '{declaration.Name}'.")
                    };
                }
                invalidName = null;
                // A supplied validator replaces contract validation, and its result becomes the
                // answer's values.
                var value = validate == null
                    ? (IReadOnlyDictionary<string, object>)contract.Validate(parsed, null, true)
                    : validate(parsed);
                // Setting complete before Close makes the FormClosed handler's cancel a no-op.
                complete = true;
                completion.TrySetResult(new ScriptInputAnswer(true, value));
                Close();
            }
            catch (ScriptInputContractException ex)
            {
                // Named violations move directly to their editor; a general validation
                // failure is shown in the form-level error row.
                invalidName ??= missing.Select(d => d.Name).FirstOrDefault(name =>
                    ex.Message.Contains("'" + name + "'", StringComparison.Ordinal));
                if (invalidName != null && errors.TryGetValue(invalidName, out var error))
                {
                    error.Text = "Error: " + ex.Message;
                    var control = controls[invalidName];
                    control.AccessibleDescription = helpText[invalidName] + " " + error.Text;
                    // With little client space, present the exact failing input rather than its label.
                    body.ScrollControlIntoView(error);
                    body.ScrollControlIntoView(control);
                    control.Focus();
                }
                else
                {
                    formError.Text = "Error: " + ex.Message;
                    formError.Visible = true;
                    body.ScrollControlIntoView(formError);
                }
            }
        }

        /// <summary>
        /// Cancellation reports not accepted with an empty dictionary; it does nothing once an
        /// outcome exists.
        /// </summary>
        private void CompleteCanceled()
        {
            if (complete) return;
            complete = true;
            completion.TrySetResult(new ScriptInputAnswer(false, new Dictionary<string, object>()));
        }
    }

    /// <summary>Owned prompt for an undeclared stdin line. Cancellation disposes it without writing.</summary>
    private sealed class ScriptRuntimeInputDialog : Form
    {
        /// <summary>
        /// Settled once with Value, Dismiss or Stop; continuations run asynchronously.
        /// </summary>
        private readonly TaskCompletionSource<ScriptRuntimePromptAnswer> completion =
            new(TaskCreationOptions.RunContinuationsAsynchronously);
        private readonly TextBox response;
        /// <summary>
        /// completed guards the single outcome; stopped makes a close report Stop rather than
        /// Dismiss.
        /// </summary>
        private bool completed;
        private bool stopped;
        private readonly Func<string, string>? resolve;
        private readonly Label error;
        internal Task<ScriptRuntimePromptAnswer> Completion => completion.Task;
        internal ScriptRuntimeInputDialog(string prompt) : this(prompt, null) { }
        internal ScriptRuntimeInputDialog(string prompt, Func<string, string>? resolve)
            : this(prompt, resolve, null) { }
        internal ScriptRuntimeInputDialog(string prompt, Func<string, string>? resolve, Action? requestStop)
        {
            response = new TextBox { Dock = DockStyle.Fill, AccessibleName = "Script input response" };
            error = new Label { AutoSize = true, AccessibleName = "Runtime input error" };
            this.resolve = resolve;
            Text = "Script input";
            AccessibleName = Text;
            StartPosition = FormStartPosition.CenterParent;
            FormBorderStyle = FormBorderStyle.Sizable;
            ClientSize = new Size(520, 240);
            MinimumSize = new Size(360, 180);
            ShowInTaskbar = true;
            ScriptUiStyle.Apply(this);
            BackColor = ScriptUiStyle.Content;
            ForeColor = ScriptUiStyle.ContentForeground;

            var promptBox = ScriptUiStyle.CreateReadOnlyText("Script input prompt", true);
            // CRLF is collapsed to LF first, then every LF becomes CRLF, so "a\nb\r\nc" becomes
            // "a\r\nb\r\nc" without doubling existing pairs.
            promptBox.Text = prompt.Replace("\r\n", "\n").Replace("\n", "\r\n");
            promptBox.Font = Font;
            var promptPanel = new Panel { Dock = DockStyle.Fill, Padding = new Padding(12, 4, 12, 4) };
            promptPanel.Controls.Add(promptBox);

            // Undocked and anchored left and right so the box stretches across its table cell
            // beside the help button.
            response.Dock = DockStyle.None;
            response.Anchor = AnchorStyles.Left | AnchorStyles.Right;
            response.Margin = Padding.Empty;
            var entry = new TableLayoutPanel { Dock = DockStyle.Bottom, ColumnCount = 2,
                AutoSize = true, AutoSizeMode = AutoSizeMode.GrowAndShrink, Padding = new Padding(12, 0, 12, 4) };
            entry.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            entry.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            error.Dock = DockStyle.Top;
            error.Margin = Padding.Empty;
            ScriptUiStyle.StyleInputError(error);
            entry.Controls.Add(response, 0, 0);
            Control helpButton = CreateResolverHelpControl(this);
            helpButton.Anchor = AnchorStyles.Left;
            // Keeps the help button square at the response box's height, and never shorter than
            // one line plus 4 pixels.
            void SizeHelp()
            {
                int side = Math.Max(response.PreferredHeight, Font.Height + 4);
                helpButton.Size = new Size(side, side);
            }
            SizeHelp();
            response.FontChanged += (_, _) => SizeHelp();
            entry.Controls.Add(helpButton, 1, 0);
            entry.Controls.Add(error, 0, 1);
            entry.SetColumnSpan(error, 2);
            // Caps the error width at the entry's inner width so long messages wrap across both
            // columns.
            entry.SizeChanged += (_, _) =>
            {
                int width = Math.Max(1, entry.ClientSize.Width - entry.Padding.Horizontal);
                if (error.MaximumSize.Width != width)
                    error.MaximumSize = new Size(width, 0);
            };
            var submit = new Button { Text = "Submit", AutoSize = true, AccessibleName = "Submit script input" };
            var cancel = new Button { Text = "Dismiss", AutoSize = true, AccessibleName = "Dismiss script input" };
            submit.Click += (_, _) => Submit();
            cancel.Click += (_, _) => Close();
            Controls.Add(promptPanel);
            Controls.Add(entry);
            if (requestStop == null) Controls.Add(ScriptUiStyle.CreateRuntimeInputFooter(cancel, submit));
            else
            {
                var stop = new Button { Text = "Stop", AutoSize = true, AccessibleName = "Stop script run" };
                stop.Click += (_, _) => requestStop();
                Controls.Add(ScriptUiStyle.CreateRuntimeInputFooter(cancel, submit, stop));
            }
            AcceptButton = submit;
            CancelButton = cancel;
            Shown += (_, _) => response.Focus();
            // Closing without a submitted value reports Dismiss, or Stop after Stop was called.
            FormClosed += (_, _) => CompleteClosed();
        }

        internal void Stop()
        {
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                try { BeginInvoke(new Action(Stop)); }
                catch (InvalidOperationException) when (IsDisposed || Disposing) { }
                return;
            }
            // Set before CompleteClosed so the outcome is reported as Stop.
            stopped = true;
            CompleteClosed();
            Close();
        }

        private void Submit()
        {
            if (completed) return;
            error.Text = "";
            string value;

            // Validation errors keep the dialog open with the prompt.
            try
            {
                // The raw text is limited to 4096 UTF-8 bytes before resolving: 2048 two-byte
                // characters pass, one more fails.
                if (StrictUtf8.GetByteCount(response.Text) > 4096)
                {
                    ShowError("Input response must be at most 4 KiB.");
                    return;
                }
                // Replacements resolve first and the result is trimmed, so whitespace-only input
                // fails as empty; resolver errors of the contract exception type are shown inline.
                value = (resolve == null ? response.Text : resolve(response.Text)).Trim();
                if (value.Length == 0)
                    throw new ScriptInputContractException("Input response must not be empty.");
                // Checked again because replacement can make the text longer than what was typed.
                if (StrictUtf8.GetByteCount(value) > 4096)
                    throw new ScriptInputContractException("Resolved input response must be at most 4 KiB.");
            }
            catch (ScriptInputContractException ex) { ShowError(ex.Message); return; }
            catch (EncoderFallbackException) { ShowError("Input response must contain valid Unicode text."); return; }

            completed = true;
            completion.TrySetResult(new ScriptRuntimePromptAnswer(ScriptRuntimePromptKind.Value, value));
            Close();
        }

        /// <summary>
        /// Prefixes the message, exposes it as the response box's accessible description and
        /// returns focus for correction.
        /// </summary>
        private void ShowError(string message)
        {
            error.Text = "Error: " + message;
            response.AccessibleDescription = error.Text;
            response.Focus();
        }

        /// <summary>
        /// Settles the task once with Stop or Dismiss and no value; it does nothing after a
        /// submitted value.
        /// </summary>
        private void CompleteClosed()
        {
            if (completed) return;
            completed = true;
            completion.TrySetResult(new ScriptRuntimePromptAnswer(
                stopped ? ScriptRuntimePromptKind.Stop : ScriptRuntimePromptKind.Dismiss, null));
        }
    }
}
