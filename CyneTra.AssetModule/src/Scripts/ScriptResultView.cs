/*
 * Shows one script run's JSON result in two tabs: a tree that fills itself in as nodes are
 * expanded, and formatted raw text. SetResult clears any earlier projection and then adds a root
 * node. Expanding a node or activating its "More fields" row starts a page load. The load reads up
 * to 64 children through ScheduleProjection, then marshals back to the UI thread to append them. A
 * generation counter and a cancellation source, both reset by ClearProjection, let stale loads
 * discard their work. Node Tags hold a NodeState, a MorePage marker, or null for placeholders, and
 * the buttons and key handlers act on the focused node's Tag.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Text.Json;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using DevExpress.XtraTreeList.Nodes;

#nullable enable
namespace CyneTra.AssetModule.Scripts;
/// <summary>Bounded, memory-efficient field projection for one run result.</summary>
internal sealed class ScriptResultView : UserControl
{
    private readonly DevExpress.XtraTreeList.TreeList tree;
    private readonly DevExpress.XtraTreeList.Columns.TreeListColumn fieldColumn;
    private readonly DevExpress.XtraTreeList.Columns.TreeListColumn valueColumn;
    private readonly TextBox raw;
    private readonly TextBox selected;
    private readonly Label notice;
    private readonly Button more;
    private readonly Button viewValue;
    /// <summary>
    /// Every NodeState created for the current result, kept so ClearProjection can release each
    /// one's JSON and enumerators.
    /// </summary>
    private readonly List<NodeState> states;
    private readonly Func<bool> payloadIsCurrent;
    /// <summary>
    /// Thread that ran the constructor; OnUiThreadAsync runs actions inline when called from it and
    /// marshals otherwise.
    /// </summary>
    private readonly int uiThreadId;
    /// <summary>
    /// Cancelled and replaced by ClearProjection, so tokens already handed to page loads observe
    /// cancellation.
    /// </summary>
    private CancellationTokenSource lifetime;
    /// <summary>
    /// Incremented on every clear; ApplyPage drops a page whose captured version no longer matches.
    /// </summary>
    private int generation;
    /// <summary>
    /// True while the selected-value text box replaces the tree; LoadMore and the Load more button
    /// are inactive then.
    /// </summary>
    private bool showValue;
    private readonly CheckBox selectedWrap;

    /// <summary>
    /// Runs the page read for LoadPageAsync; the default puts it on the thread pool, and replacing
    /// it changes where PreparePage executes.
    /// </summary>
    internal Func<Action, Task> ScheduleProjection { get; set; } = action => Task.Run(action);
    /// <summary>
    /// Task of the most recently started page load, so callers can await its completion.
    /// </summary>
    internal Task? PendingProjection { get; private set; }
    /// <summary>
    /// Type name and stack trace of the last projection failure; ClearProjection resets it to an
    /// empty string.
    /// </summary>
    internal string? ProjectionFailureDiagnostic { get; private set; }

    /// <summary>
    /// payloadIsCurrent tells whether the result shown still belongs to the presented run; pages
    /// and values are only loaded while it does.
    /// </summary>
    internal ScriptResultView(Func<bool> payloadIsCurrent)
    {
        this.payloadIsCurrent = payloadIsCurrent;
        uiThreadId = Environment.CurrentManagedThreadId;
        lifetime = new CancellationTokenSource();
        states = new List<NodeState>();
        Dock = DockStyle.Fill; AccessibleName = "Script result";
        tree = new DevExpress.XtraTreeList.TreeList { Dock = DockStyle.Fill, AccessibleName = "Result fields" };
        tree.OptionsBehavior.Editable = false;
        fieldColumn = tree.Columns.AddVisible("Field");
        valueColumn = tree.Columns.AddVisible("Value");
        tree.BeforeExpand += BeforeExpand_;
        tree.FocusedNodeChanged += FocusedNodeChanged_;
        tree.MouseDown += TreeMouseDown_;
        tree.KeyDown += TreeKeyDown_;
        selected = ScriptUiStyle.CreateReadOnlyText("Selected value", false);
        selected.Visible = false;
        selectedWrap = new CheckBox { Text = "Wrap", AutoSize = true, Visible = false, AccessibleName = "Wrap selected value" };
        // Wrapping only affects the selected-value box, not the raw text.
        selectedWrap.CheckedChanged += (_, _) => selected.WordWrap = selectedWrap.Checked;
        raw = ScriptUiStyle.CreateReadOnlyText("Raw result", false);
        notice = new Label { Dock = DockStyle.Top, AutoSize = true, UseMnemonic = false, AccessibleName = "Result notice", Padding = new Padding(4) };
        more = new Button { Text = "Load more", AutoSize = true, Enabled = false, AccessibleName = "Load more fields" };
        more.Click += More_;
        viewValue = new Button { Text = "View value", AutoSize = true, Enabled = false, AccessibleName = "View value" };
        viewValue.Click += ViewValue_;
        viewValue.FontChanged += FitViewValue_;
        // Sized once up front so the button keeps one width whether it reads "View value" or "Back
        // to fields".
        FitViewValue();
        var actions = new FlowLayoutPanel { Dock = DockStyle.Top, AutoSize = true, WrapContents = false };
        actions.Controls.AddRange(new Control[] { viewValue, more, selectedWrap });
        var structured = new TabPage("Structured") { AccessibleName = "Structured result" };
        structured.Controls.Add(selected);
        structured.Controls.Add(tree);
        structured.Controls.Add(actions);
        var rawPage = new TabPage("Raw") { AccessibleName = "Raw result JSON" };
        rawPage.Controls.Add(raw);
        var pages = new TabControl { Dock = DockStyle.Fill };
        pages.TabPages.Add(structured);
        pages.TabPages.Add(rawPage);
        Controls.Add(pages);
        // WinForms docks from the end of the collection first, so the notice claims the top strip
        // before the tab control fills the rest; the same applies to the action bar inside the
        // Structured page.
        Controls.Add(notice);
    }

    /// <summary>
    /// retained false means the payload was released, and value null means no result; both only set
    /// text. A retained value gets formatted raw text plus a single root node.
    /// </summary>
    internal void SetResult(JsonElement? value, bool retained, string? absentMessage = null)
    {
        // Clearing first cancels and invalidates any page load from the previous result before new
        // nodes are added.
        ClearProjection();
        if (!retained)
            raw.Text = notice.Text = "Run payload was released from retained memory. Execution status is unchanged.";
        else if (value == null)
            raw.Text = notice.Text = absentMessage ?? "No result was returned by this run.";
        else
        {
            raw.Text = ScriptJsonPresentation.Format(value.Value.GetRawText());
            notice.Text = "Expand fields to inspect.";
            CreateNode("Result", value.Value, Describe(value.Value), null);
            RefreshActions();
        }
    }

    /// <summary>
    /// When the value has children, an untagged placeholder child is added so the tree shows an
    /// expand button and raises BeforeExpand; ApplyPage and ShowProjectionFailure recognise that
    /// placeholder by its null Tag.
    /// </summary>
    private TreeListNode CreateNode(string name, JsonElement value, string description, TreeListNode? parent)
    {
        var state = new NodeState(name, value);
        states.Add(state);
        var node = tree.AppendNode((object[])[Preview(name), description], parent);
        node.Tag = state;
        if (HasChildren(value)) tree.AppendNode((object[])["Expand to inspect fields", ""], node);
        return node;
    }

    private void StartPage(TreeListNode node, NodeState state)
    {
        // Ignores the request while a page for this node is loading, after disposal, or when the
        // shown result no longer belongs to the presented run.
        if (state.Loading || IsDisposed || !payloadIsCurrent()) return;
        // Started keeps later expansions from restarting paging; the Load more button stays off
        // until the page is applied.
        state.Started = true; state.Loading = true; more.Enabled = false;
        // The current generation and token are captured now, so a ClearProjection during the load
        // makes ApplyPage discard its page.
        PendingProjection = LoadPageAsync(node, state, generation, lifetime.Token);
    }

    /// <summary>
    /// Prepares the page through ScheduleProjection, then applies it on the UI thread. Cancellation
    /// at either stage discards the staged page. Other exceptions from preparing become a
    /// diagnostic for ApplyPage, and exceptions from the apply stage are rethrown after the
    /// discard.
    /// </summary>
    private async Task LoadPageAsync(TreeListNode node, NodeState state,
        int version, CancellationToken token)
    {
        try
        {
            string? failure = null;
            try
            {
                await ScheduleProjection(() =>
                {
                    token.ThrowIfCancellationRequested();
                    state.PreparePage(ChildrenPerPage, token);
                }).ConfigureAwait(false);
            }
            catch (OperationCanceledException)
            {
                state.DiscardPage();
                return;
            }
            catch (Exception error)
            {
                // Kept instead of thrown so the failure message is shown on the UI thread by
                // ApplyPage.
                failure = FailureDiagnostic(error);
            }

            // After ConfigureAwait(false) this may run on a pool thread, which is why ApplyPage is
            // marshaled.
            await OnUiThreadAsync(
                () => ApplyPage(node, state, version, token, failure), token).ConfigureAwait(false);
        }
        catch (OperationCanceledException)
        {
            state.DiscardPage();
        }
        catch
        {
            state.DiscardPage();
            throw;
        }
    }

    /// <summary>
    /// Off the UI thread, the action is queued with BeginInvoke and its outcome is awaited through
    /// a completion source; the token registration ends the wait early if cancellation comes before
    /// the queued delegate runs.
    /// </summary>
    private async Task OnUiThreadAsync(Action action, CancellationToken token)
    {
        token.ThrowIfCancellationRequested();
        if (Environment.CurrentManagedThreadId == uiThreadId)
        {
            action(); return;
        }

        var completion = new TaskCompletionSource<bool>(
            TaskCreationOptions.RunContinuationsAsynchronously);
        using var registration = token.Register(() => completion.TrySetCanceled(token));
        try { BeginInvoke(() =>
        {
            // Cancellation may arrive between queuing and running, so it is checked again before
            // touching the tree.
            if (token.IsCancellationRequested) completion.TrySetCanceled(token);
            else
                try
                {
                    action();
                    completion.TrySetResult(true);
                }
                catch (Exception error)
                {
                    completion.TrySetException(error);
                }
        }); }
        catch (InvalidOperationException) when (token.IsCancellationRequested)
        {
            token.ThrowIfCancellationRequested();
        }

        await completion.Task.ConfigureAwait(false);
    }

    private void ApplyPage(TreeListNode node, NodeState state, int version,
        CancellationToken token, string? failure)
    {
        // A version mismatch means ClearProjection ran after this load started, so the page
        // belongs to an earlier result.
        if (token.IsCancellationRequested || IsDisposed || version != generation ||
            !payloadIsCurrent())
        {
            state.DiscardPage(); state.Loading = false; return;
        }
        List<ProjectedField>? fields = null;
        try
        {
            if (failure != null) { ShowProjectionFailure(node, failure); return; }
            var (page, hasMore) = state.TakePage();
            fields = page;
            tree.BeginUpdate();
            try
            {
                TreeListNode? loadingNode = null;
                // The row being replaced is either the single untagged placeholder of a first page
                // or the trailing More fields row of a later page; it is removed after the new
                // rows are appended.
                if (node.Nodes.Count == 1 && node.Nodes[0].Tag == null)
                    loadingNode = node.Nodes[0];
                else if (node.Nodes.Count > 0 && node.Nodes[node.Nodes.Count - 1].Tag is MorePage)
                    loadingNode = node.Nodes[node.Nodes.Count - 1];
                TreeListNode? firstChild = null;
                foreach (var field in page)
                {
                    var child = CreateNode(field.Name, field.Value, field.Description, node);
                    firstChild ??= child;
                }
                TreeListNode? more = null;
                if (hasMore)
                {
                    more = tree.AppendNode((object[])["More fields", "Load more or press Enter"], node);
                    more.Tag = new MorePage(node, state);
                }
                if (loadingNode != null)
                {
                    // Focus moves off the row about to be deleted: to the new More row if there is
                    // one, else to the first new child, else to the parent, so Enter can keep
                    // paging.
                    if (tree.FocusedNode == loadingNode)
                        tree.FocusedNode = more ?? firstChild ?? node;
                    ClearNodeDisplay(loadingNode);
                    tree.DeleteNode(loadingNode);
                }
            }
            finally { tree.EndUpdate(); }
            notice.Text = hasMore
                ? "More fields remain. Use the last row."
                : "View value reads the full text.";
            RefreshActions();
        }
        catch (Exception error)
        {
            ShowProjectionFailure(node, FailureDiagnostic(error));
        }
        finally
        {
            // Runs on every path, including the early failure return, so the staged page is
            // dropped and Loading is reset; buttons are refreshed only if the view still belongs
            // to this load.
            fields?.Clear();
            state.DiscardPage();
            state.Loading = false;
            if (!IsDisposed && version == generation && !token.IsCancellationRequested)
                RefreshActions();
        }
    }

    /// <summary>
    /// The exception message is not included, only its type name and stack trace.
    /// </summary>
    private static string FailureDiagnostic(Exception error) =>
        error.GetType().FullName + Environment.NewLine + error.StackTrace;

    /// <summary>
    /// Only the first-page placeholder is removed; a trailing More fields row stays in place, and
    /// it can be activated again once Loading is reset.
    /// </summary>
    private void ShowProjectionFailure(TreeListNode node, string diagnostic)
    {
        ProjectionFailureDiagnostic = diagnostic;
        notice.Text = "Structured view could not display these fields. "
            + "The retained result is still available as formatted JSON in Raw.";
        if (node.Nodes.Count == 1 && node.Nodes[0].Tag == null)
        {
            var loadingNode = node.Nodes[0];
            ClearNodeDisplay(loadingNode);
            tree.DeleteNode(loadingNode);
        }
    }

    private void LoadMore() {
        // Acts only when the focused row is a More fields row and the tree is visible.
        if (!showValue && tree.FocusedNode?.Tag is MorePage mp) StartPage(mp.Parent, mp.State);
    }

    private void RefreshActions() {
        var current = payloadIsCurrent();
        more.Enabled = !showValue && current &&
            tree.FocusedNode?.Tag is MorePage mp && !mp.State.Loading;
        // Stays enabled while a value is shown so "Back to fields" works even after the payload
        // stops being current.
        viewValue.Enabled = showValue || (current && tree.FocusedNode?.Tag is NodeState);
    }

    private void ShowValue()
    {
        // Needs a focused real field (not a placeholder or More row) and a current payload.
        if (showValue || tree.FocusedNode?.Tag is not NodeState state ||
            !payloadIsCurrent()) return;
        try
        {
            selected.Text = state.SelectionText(out bool decodingFailed);
            // decodingFailed is set when GetString throws; the raw token text is still shown.
            if (decodingFailed)
                notice.Text = "This string could not be decoded for display. Its JSON token "
                    + "spelling is preserved here and in Raw.";
            showValue = true;
            selectedWrap.Visible = true;
            tree.Visible = false; selected.Visible = true;
            viewValue.Text = viewValue.AccessibleName = "Back to fields"; RefreshActions();
            selected.Focus();
        }
        catch (Exception)
        {
            // showValue is set only after SelectionText succeeds, so on failure the tree stays
            // visible.
            selected.Clear();
            notice.Text = "This value could not be displayed in Structured view. The retained JSON "
                + "is available with readable indentation in Raw.";
        }
    }

    /// <summary>
    /// ClearProjection passes false so clearing does not move keyboard focus into the tree.
    /// </summary>
    private void ReturnToFields(bool restoreFocus)
    {
        selected.Clear(); selected.Visible = false; tree.Visible = true;
        showValue = false;
        selectedWrap.Visible = false;
        viewValue.Text = viewValue.AccessibleName = "View value"; RefreshActions();
        if (restoreFocus) tree.Focus();
    }

    private void ClearNodeDisplay(TreeListNode node)
    {
        node.SetValue(fieldColumn, "");
        node.SetValue(valueColumn, "");
        // Dropping the Tag keeps deleted nodes from holding NodeState or MorePage references.
        node.Tag = null;
    }

    private void ClearProjection()
    {
        // Generation and cancellation go first so in-flight loads see themselves as stale before
        // their states are released.
        generation++; lifetime.Cancel(); lifetime.Dispose();
        lifetime = new CancellationTokenSource();
        foreach (var state in states) state.Release();
        // Nodes are walked depth first with an explicit stack, and each node's cells and Tag are
        // cleared before ClearNodes removes them.
        states.Clear(); var nodes = new Stack<TreeListNode>();
        foreach (TreeListNode child in tree.Nodes) nodes.Push(child);
        tree.BeginUpdate();
        try
        {
            while (nodes.Count > 0)
            {
                var node = nodes.Pop();
                foreach (TreeListNode child in node.Nodes) nodes.Push(child);
                ClearNodeDisplay(node);
            }
            tree.ClearNodes();
        }
        finally { tree.EndUpdate(); }
        ReturnToFields(false); raw.Clear(); more.Enabled = false;
        notice.Text = ""; ProjectionFailureDiagnostic = "";
    }

    protected override void Dispose(bool disposing)
    {
        if (disposing && !IsDisposed)
        {
            // ClearProjection leaves a fresh cancellation source, which is disposed right after;
            // the IsDisposed check keeps a repeat call from doing this twice.
            ClearProjection();
            lifetime.Dispose();
        }
        base.Dispose(disposing);
    }

    /// <summary>
    /// Empty objects and arrays count as leaves and get no placeholder; for objects one MoveNext is
    /// enough to find a first property without counting them.
    /// </summary>
    private static bool HasChildren(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.Object => value.EnumerateObject().MoveNext(),
        JsonValueKind.Array => value.GetArrayLength() > 0,
        _ => false,
    };

    /// <summary>
    /// Strings and numbers show their raw JSON spelling, so a string appears with its quotes and
    /// escape sequences, cut by Preview.
    /// </summary>
    private static string Describe(JsonElement value) => value.ValueKind switch
    {
        JsonValueKind.Object => HasChildren(value) ? "Object" : "Object {} (empty)",
        JsonValueKind.Array => $"Array [{value.GetArrayLength().ToString(System.Globalization.CultureInfo.InvariantCulture)} items]",
        JsonValueKind.String => Preview(value.GetRawText()),
        JsonValueKind.Number => Preview(value.GetRawText()),
        JsonValueKind.True => "true",
        JsonValueKind.False => "false",
        JsonValueKind.Null => "null",
        _ => "Unavailable value",
    };

    /// <summary>
    /// A 200-character value becomes its first 160 characters plus the suffix; 160 or fewer pass
    /// unchanged.
    /// </summary>
    private static string Preview(string value) => value.Length <= 160 ? value
        : value[..160] + "… (View value for full text)";


    /// <summary>
    /// Measures both captions, sets MinimumSize to the larger width and height, then restores the
    /// current caption; reruns on font changes.
    /// </summary>
    private void FitViewValue()
    {
        string? current = viewValue.Text;
        viewValue.MinimumSize = Size.Empty; viewValue.Text = "Back to fields";
        var back = viewValue.GetPreferredSize(Size.Empty);
        viewValue.Text = "View value";
        var view = viewValue.GetPreferredSize(Size.Empty);
        viewValue.MinimumSize = new Size(
            Math.Max(back.Width, view.Width), Math.Max(back.Height, view.Height));
        viewValue.Text = current;
    }

    private void FitViewValue_(object? sender, EventArgs e) => FitViewValue();

    private void BeforeExpand_(object? sender, DevExpress.XtraTreeList.BeforeExpandEventArgs e)
    {
        // Only the first expansion starts paging; later pages come from the More fields row.
        if (e.Node.Tag is NodeState state && !state.Started) StartPage(e.Node, state);
    }

    private void FocusedNodeChanged_(object? sender, DevExpress.XtraTreeList.FocusedNodeChangedEventArgs e) => RefreshActions();

    private void TreeMouseDown_(object? sender, MouseEventArgs e)
    {
        var hit = tree.CalcHitInfo(e.Location);
        // Only a click whose hit type equals 12 on a More fields row loads the next page; other
        // clicks are ignored here.
        var isLoadLink = hit.HitInfoType == (DevExpress.XtraTreeList.HitInfoType)12;
        if (!isLoadLink || hit.Node?.Tag is not MorePage) return;
        tree.FocusedNode = hit.Node; LoadMore();
    }

    private void TreeKeyDown_(object? sender, KeyEventArgs e)
    {
        if (e.KeyCode != Keys.Enter) return;
        if (tree.FocusedNode?.Tag is MorePage) LoadMore(); else ShowValue();
        // Handled and suppressed so the tree does not also process Enter.
        e.Handled = e.SuppressKeyPress = true;
    }

    private void More_(object? sender, EventArgs e) => LoadMore();
    private void ViewValue_(object? sender, EventArgs e) { if (showValue) ReturnToFields(true); else ShowValue(); }

    /// <summary>
    /// Page size passed to PreparePage and ReadPage.
    /// </summary>
    private const int ChildrenPerPage = 64;
    private sealed record ProjectedField(string Name, JsonElement Value, string Description);
    /// <summary>
    /// Tag of the trailing row that loads the next page of Parent's children from State.
    /// </summary>
    private sealed record MorePage(TreeListNode Parent, NodeState State);

    /// <summary>
    /// Holds a node's JSON element and enumerator position, so each page continues where the
    /// previous one stopped. The gate lock serialises page reads on the scheduler thread against
    /// Release and SelectionText on the UI thread.
    /// </summary>
    private sealed class NodeState(string name, JsonElement value)
    {
        private readonly object gate = new();
        private string? name = name; private JsonElement? value = value;
        private JsonElement.ObjectEnumerator objects; private JsonElement.ArrayEnumerator arrays;
        private bool initialized; private int ordinal;
        /// <summary>
        /// One-item lookahead read after a full page to tell whether more children remain.
        /// </summary>
        private ProjectedField? buffered;
        private List<ProjectedField>? pendingPage;
        private bool pendingHasMore;
        internal bool Started { get; set; }
        internal bool Loading { get; set; }
        internal void PreparePage(int count, CancellationToken token)
        {
            // The page is staged here and taken by ApplyPage on the UI thread via TakePage.
            lock (gate) (pendingPage, pendingHasMore) = ReadPage(count, token);
        }

        internal (List<ProjectedField> Fields, bool HasMore) TakePage()
        {
            lock (gate)
            {
                // Returns an empty page when nothing is staged, for example after DiscardPage.
                var page = pendingPage ?? [];
                pendingPage = null;
                return (page, pendingHasMore);
            }
        }

        internal void DiscardPage()
        {
            lock (gate) { pendingPage?.Clear(); pendingPage = null; pendingHasMore = false; }
        }
        /// <summary>
        /// Enumerators are created lazily on the first page. For a 130-item array with count 64:
        /// page one reads [0]–[63] and buffers [64] (more true), page two yields [64]–[127] and
        /// buffers [128], and page three yields [128] and [129], then finds no next item (more
        /// false).
        /// </summary>
        private (List<ProjectedField> Fields, bool HasMore) ReadPage(int count, CancellationToken token)
        {
            lock (gate)
            {
        var result = new List<ProjectedField>(count);
                if (value == null) return (result, false);
                if (!initialized)
                {
                    if (value.Value.ValueKind == JsonValueKind.Object) objects = value.Value.EnumerateObject();
                    if (value.Value.ValueKind == JsonValueKind.Array) arrays = value.Value.EnumerateArray();
                    initialized = true;
                }
                while (result.Count < count)
                {
                    // Checked per item so a clear interrupts a page part-way through.
                    token.ThrowIfCancellationRequested();
                    var next = buffered ?? Next();
                    buffered = null;
                    if (next == null) return (result, false);
                    result.Add(next);
                }
                token.ThrowIfCancellationRequested();
                buffered = Next();
                return (result, buffered != null);
            }
        }

        private ProjectedField? Next()
        {
            if (value == null) return null;
            if (value.Value.ValueKind == JsonValueKind.Object && objects.MoveNext()) { var item = objects.Current; return new(item.Name, item.Value, Describe(item.Value)); }
            // ordinal advances only for array items, producing names [0], [1] and so on.
            if (value.Value.ValueKind == JsonValueKind.Array && arrays.MoveNext()) { var item = arrays.Current; return new("[" + (ordinal++).ToString(System.Globalization.CultureInfo.InvariantCulture) + "]", item, Describe(item)); }
            return null;
        }
        internal string SelectionText(out bool decodingFailed)
        {
            lock (gate)
            {
                decodingFailed = false;
                if (value == null) return "";
                var v = value.Value;
                string prefix = "Field: " + name + "\r\nType: " + v.ValueKind;
                // Objects and arrays are not dumped here, keeping the text short; their content is
                // reached by expanding.
                if (v.ValueKind is JsonValueKind.Object or JsonValueKind.Array)
                    return prefix + "\r\nExpand to inspect fields in retained order. Full JSON is available in Raw.";
                var result = prefix + "\r\nJSON value:\r\n" + v.GetRawText();
                if (v.ValueKind != JsonValueKind.String) return result;
                try { return result + "\r\nString value:\r\n" + v.GetString(); }
                catch (InvalidOperationException) { decodingFailed = true; return result + "\r\nDecoded string is unavailable. The exact JSON is preserved above."; }
            }
        }
        /// <summary>
        /// Takes the same lock as page reads, so a release waits for a read in progress;
        /// DiscardPage re-enters the lock, and the enumerators are disposed and reset so nothing
        /// continues from the released element.
        /// </summary>
        internal void Release()
        {
            lock (gate)
            {
                value = null; name = ""; buffered = null; DiscardPage(); objects.Dispose(); arrays.Dispose();
                objects = default;
                arrays = default;
            }
        }
    }
}
