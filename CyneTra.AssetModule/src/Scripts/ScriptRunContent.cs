/*
 * Owns the controls the accordion shows: output and error text boxes, each with a notice above it,
 * and a result view. It fills them from a ScriptRunOutcome. BindDetails attaches a run whose
 * outcome Refresh reads again, and SetOutcome marks the run settled. Present compares against the
 * last outcome shown, updates the text and flags, and raises ContentChanged. Clear empties
 * everything with a message and drops the binding; after Dispose, every entry point returns early.
 */
using System.Text.Json;
using System.Windows.Forms;
using CyneTra.AssetModule.Scripts;

namespace CyneTra.AssetModule.Scripts;

internal sealed class ScriptRunContent : IDisposable {
    internal const string ReleasedPayloadMessage = "Run payload was released from retained memory. Execution status is unchanged.";
    private const string TruncatedStreamsMessage = "Output and Error capture was truncated at 256 KiB total.";

    private readonly ScriptResultView result;
    private readonly TextBox output = ScriptUiStyle.CreateReadOnlyText("Script output", true), errors = ScriptUiStyle.CreateReadOnlyText("Script errors", true);
    private readonly Label outputNotice = Notice("Output availability"), errorNotice = Notice("Error availability");
    private SavedProgramRunDetails? details;
    /// <summary>
    /// The outcome last presented, compared by reference, so a new outcome object always renders
    /// again.
    /// </summary>
    private ScriptRunOutcome? projectedOutcome;
    /// <summary>
    /// Becomes true when SetOutcome accepts an outcome for the current binding; only then can a
    /// result be shown.
    /// </summary>
    private bool settled, disposed;

    internal event EventHandler? ContentChanged;

    internal Control Output { get; }
    internal Control Error { get; }
    internal Control Result => result;
    internal bool HasError { get; private set; }
    internal bool HasResult { get; private set; }

    internal ScriptRunContent() {
        // The result view gets a check that holds only while not disposed and settled, and while
        // any bound details still return the very outcome object last presented.
        result = new(() => !disposed && settled && (details is null || ReferenceEquals(details.GetOutcome(), projectedOutcome)));
        Output = StreamContent(output, outputNotice, "Messages written by the script.");
        Error = StreamContent(errors, errorNotice, "Execution errors and captured stderr. Diagnostic messages alone do not determine the execution state.");
        Clear("No run is available.");
    }

    /// <summary>
    /// Binding the same details object again does nothing; a different one clears the earlier
    /// content first.
    /// </summary>
    internal void BindDetails(SavedProgramRunDetails value) { if (disposed || ReferenceEquals(details, value)) return; Clear("No result available while the run is active."); details = value; Refresh(); }
    internal void SetOutcome(ScriptRunOutcome outcome) {
        if (disposed) return;
        ScriptRunOutcome? current = details?.GetOutcome();
        // Ignores an outcome whose RunId differs from the bound run's; with nothing bound, any
        // outcome is accepted.
        if (current is not null && !string.Equals(current.RunId, outcome.RunId, StringComparison.Ordinal)) return;
        // On first settling, the remembered outcome is dropped, so Present treats even the same
        // object as changed.
        if (!settled) projectedOutcome = null;
        settled = true;
        Present(current ?? outcome);
    }

    internal void Refresh() {
        if (disposed || details is null) return;
        Present(details.GetOutcome());
    }

    private void Present(ScriptRunOutcome outcome) {
        // Also counts as a change when settling flips whether a result is shown for the same
        // outcome object.
        bool changed = !ReferenceEquals(projectedOutcome, outcome) ||
            HasResult != (settled && outcome.ResultAvailable && outcome.Result.HasValue);
        if (!changed) return;
        projectedOutcome = outcome;
        HasError = outcome.ResultAvailable && (!string.IsNullOrEmpty(outcome.Error) || !string.IsNullOrEmpty(outcome.StandardError));
        HasResult = settled && outcome.ResultAvailable && outcome.Result is not null;
        // A released payload empties both streams; the notices then carry ReleasedPayloadMessage.
        ScriptTextViewport.UpdateStream(output, outcome.ResultAvailable ? outcome.StandardOutput : "");
        ScriptTextViewport.UpdateStream(errors, outcome.ResultAvailable ? ErrorText(outcome) : "");
        outputNotice.Text = StreamNotice(outcome, outcome.StandardOutput, settled ? "No output was captured." : "Waiting for script output.");
        // "present" stands in for the stream, so the notice is blank when errors exist.
        errorNotice.Text = StreamNotice(outcome, HasError ? "present" : "", "No error messages.");
        if (changed) result.SetResult(HasResult ? outcome.Result : null, outcome.ResultAvailable, settled ? "No result available. No result was returned by this run." : "No result available while the run is active.");
        ContentChanged?.Invoke(this, EventArgs.Empty);
    }

    private static string ErrorText(ScriptRunOutcome outcome) {
        // With Error "X" and stderr "Y" the text is "Execution error:\r\nX\r\n\r\nCaptured
        // stderr:\r\nY"; with only stderr, it is returned as is.
        if (string.IsNullOrEmpty(outcome.Error)) return outcome.StandardError;
        string error = "Execution error:\r\n" + outcome.Error;
        return string.IsNullOrEmpty(outcome.StandardError) ? error : error + "\r\n\r\nCaptured stderr:\r\n" + outcome.StandardError;
    }

    private static string StreamNotice(ScriptRunOutcome outcome, string stream, string emptyMessage) {
        string notice = !outcome.ResultAvailable ? ReleasedPayloadMessage : string.IsNullOrEmpty(stream) ? emptyMessage : "";
        // The truncation message goes after any other notice on a new line, or stands alone.
        return outcome.LogsTruncated ? (notice.Length == 0 ? "" : notice + "\r\n") + TruncatedStreamsMessage : notice;
    }

    internal void Clear(string message) {
        if (disposed) return;
        details = null; projectedOutcome = null; settled = false; HasError = HasResult = false;
        output.Clear(); errors.Clear(); outputNotice.Text = message; errorNotice.Text = "No error messages. " + message;
        result.SetResult(null, true, "No result available. " + message);
        ContentChanged?.Invoke(this, EventArgs.Empty);
    }

    private static Label Notice(string name) => new() {
        AccessibleName = name, AutoSize = true, UseMnemonic = false, Dock = DockStyle.Top,
        Margin = Padding.Empty, ForeColor = ScriptUiStyle.ContentForeground
    };

    private static Control StreamContent(TextBox text, Label notice, string explanation) {
        TableLayoutPanel content = new() {
            Dock = DockStyle.Fill, ColumnCount = 1, RowCount = 3, Margin = Padding.Empty,
            Padding = new(4), BackColor = ScriptUiStyle.Content, ForeColor = ScriptUiStyle.ContentForeground
        };
        content.ColumnStyles.Add(new(SizeType.Percent, 100));
        content.RowStyles.Add(new(SizeType.AutoSize));
        content.RowStyles.Add(new(SizeType.AutoSize));
        content.RowStyles.Add(new(SizeType.Percent, 100));
        FlowLayoutPanel options = new() { Dock = DockStyle.Top, AutoSize = true, FlowDirection = FlowDirection.RightToLeft, WrapContents = false, Margin = Padding.Empty };
        options.Controls.Add(ScriptTextViewport.CreateWrapToggle(text));
        text.AccessibleDescription = explanation;
        notice.Margin = new(0, 0, 0, 4); text.Margin = Padding.Empty;
        content.Controls.Add(options, 0, 0); content.Controls.Add(notice, 0, 1); content.Controls.Add(text, 0, 2);
        // Caps the notice width to the padded client width so the auto-sized label wraps; 0 height
        // means no height limit.
        content.SizeChanged += (_, _) => notice.MaximumSize = new(Math.Max(1, content.ClientSize.Width - content.Padding.Horizontal), 0);
        // Hides an empty notice so its auto-sized row takes no space.
        notice.TextChanged += (_, _) => notice.Visible = !string.IsNullOrEmpty(notice.Text);
        return content;
    }

    public void Dispose() {
        if (disposed) return;
        // Clear runs before disposed is set because it returns early afterwards; listeners
        // therefore still get a final ContentChanged.
        Clear("Run presentation closed.");
        disposed = true; ContentChanged = null;
        Output.Dispose(); Error.Dispose(); result.Dispose();
    }
}
