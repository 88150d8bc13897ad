/*
 * Shows a modal dialog for browsing a catalog of script examples, narrowing it with category
 * toggles and a search box, inspecting one example in a detail pane, and returning the chosen one.
 * Pick loads the catalog, shows the dialog and returns SelectedExample only when the dialog ends
 * with OK. An eligibility callback is read on Shown, on Activated and every 500 ms; when its value
 * changes, the category toggles and cards are rebuilt. RefreshResults recreates the cards from the
 * eligible, filtered examples and restores the previous selection by Id. SelectExample then fills
 * the detail pane and calls ApplyColors to highlight the selected card.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Windows.Forms;
using CyneTra.Application.Scripts;

namespace CyneTra.AssetModule.Scripts;

/// <summary>
/// The root layout has five rows: heading, search row, category bar, a body split between cards and
/// details, and a footer with the action buttons.
/// </summary>
internal sealed class ScriptExampleGallery : Form
{
    /// <summary>
    /// Holds the full catalog as given. Each refresh derives the eligible subset from it again, so
    /// the list itself is never narrowed.
    /// </summary>
    private readonly IReadOnlyList<ScriptExample> examples;
    /// <summary>
    /// Called on every refresh and every timer tick, so reading it should be cheap and repeatable.
    /// </summary>
    private readonly Func<ScriptExampleEligibility> eligibility;
    /// <summary>
    /// The value seen at the last filter rebuild. RefreshEligibility compares against it, so the
    /// lists are rebuilt only when the value actually changes.
    /// </summary>
    private ScriptExampleEligibility lastEligibility = ScriptExampleEligibility.None;
    /// <summary>
    /// Set while the category toggles are rebuilt. It blocks nested rebuilds and stops their
    /// CheckedChanged handlers from acting.
    /// </summary>
    private bool rebuildingFilters;
    /// <summary>
    /// Polls eligibility twice a second. It is started on Shown and disposed together with the
    /// form.
    /// </summary>
    private readonly System.Windows.Forms.Timer eligibilityTimer = new() { Interval = 500 };
    /// <summary>
    /// Results follow this box's QueryChanged event rather than TextChanged, so text that is still
    /// being composed in an IME does not trigger a search.
    /// </summary>
    private readonly SearchBox search = new()
    {
        Dock = DockStyle.Fill,
        AccessibleName = "Search examples",
        PlaceholderText = "Search examples"
    };
    /// <summary>
    /// Enabled by RefreshResults only while the search box holds text.
    /// </summary>
    private readonly Button clear = new()
    {
        Text = "Clear",
        AccessibleName = "Clear search",
        AutoSize = true,
        Enabled = false
    };
    /// <summary>
    /// Holds one radio-style toggle per category. RebuildFilters disposes and recreates them
    /// whenever eligibility changes.
    /// </summary>
    private readonly FlowLayoutPanel categories = new()
    {
        Dock = DockStyle.Fill,
        AutoSize = true,
        WrapContents = true,
        AccessibleName = "Example categories"
    };
    /// <summary>
    /// Holds one ExampleCard per matching example, or a single explanatory label when nothing
    /// matches.
    /// </summary>
    private readonly FlowLayoutPanel cards = new()
    {
        Dock = DockStyle.Fill,
        AutoScroll = true,
        WrapContents = true,
        AccessibleName = "Script examples",
        Margin = Padding.Empty
    };
    private readonly TableLayoutPanel body = new()
    {
        Dock = DockStyle.Fill,
        ColumnCount = 2,
        RowCount = 1,
        Margin = Padding.Empty
    };
    /// <summary>
    /// Rows 0 to 5 size to their content (title, description, requirements, output, effect and the
    /// disclosure button). Row 6 takes the remaining height for the code preview.
    /// </summary>
    private readonly TableLayoutPanel detail = new()
    {
        Dock = DockStyle.Fill,
        ColumnCount = 1,
        RowCount = 7,
        Padding = new Padding(12),
        Margin = new Padding(8, 0, 0, 0),
        AutoScroll = true,
        AccessibleName = "Example details",
        BorderStyle = BorderStyle.FixedSingle
    };
    private readonly Label title = DetailLabel("Example title");
    private readonly Label description = DetailLabel("Example description");
    private readonly Label requirements = DetailLabel("Example requirements");
    private readonly Label output = DetailLabel("Example output");
    private readonly Label effect = DetailLabel("Example effect");
    /// <summary>
    /// Toggles previewOpen. It stays disabled while no example is selected.
    /// </summary>
    private readonly Button disclosure = new()
    {
        Text = "Show code preview",
        AccessibleName = "Show code preview",
        AutoSize = true,
        Dock = DockStyle.Top,
        Enabled = false
    };
    /// <summary>
    /// Hidden until the preview is opened. Its text is replaced only when the selection or its
    /// source changes.
    /// </summary>
    private readonly TextBox code = ScriptUiStyle.CreateReadOnlyText("Code preview", false);
    /// <summary>
    /// Text and accessible name are set in the constructor from the dialog's purpose.
    /// </summary>
    private readonly Button use = new() { AutoSize = true, Enabled = false };
    /// <summary>
    /// Its DialogResult ends the modal dialog with Cancel, and because it is also the form's
    /// CancelButton, Escape does the same.
    /// </summary>
    private readonly Button cancel = new()
    {
        Text = "Cancel",
        AccessibleName = "Cancel",
        DialogResult = DialogResult.Cancel
    };
    private readonly Label count = DetailLabel("Example count");
    /// <summary>
    /// The active category filter. "All" is always offered, and the filter falls back to it when a
    /// rebuild no longer lists the current name.
    /// </summary>
    private string category = "All";
    /// <summary>
    /// Guards ArrangeCards against re-entry, because resizing the cards can raise SizeChanged on
    /// the panel again.
    /// </summary>
    private bool arranging;
    /// <summary>
    /// Persists across selection changes, so an open preview stays open for the next example.
    /// </summary>
    private bool previewOpen;

    /// <summary>
    /// Null when nothing matches. Pick reads it only after the dialog returns OK.
    /// </summary>
    internal ScriptExample? SelectedExample { get; private set; }

    /// <summary>
    /// Passes an empty program name because the notebook texts never show it.
    /// </summary>
    internal static ScriptExampleGallery ForNotebookCreation(IReadOnlyList<ScriptExample> examples,
        Func<ScriptExampleEligibility>? eligibility = null) =>
        new(examples, Purpose.CreateNotebook, "", eligibility);

    /// <summary>
    /// Returns null when the catalog fails to load (after showing its error message without opening
    /// the gallery) and when the user cancels. The gallery is disposed in both cases.
    /// </summary>
    internal static ScriptExample? Pick(IWin32Window owner, bool createNew, string programName,
        Func<ScriptExampleEligibility>? eligibility)
    {
        var examples = ScriptExampleCatalog.Load();
        if (!examples.Succeeded)
        {
            new ScriptDialogs().ShowError(owner, examples.Message);
            return null;
        }

        using var gallery = new ScriptExampleGallery(examples.Value, createNew, programName, eligibility);
        return gallery.ShowDialog(owner) == DialogResult.OK ? gallery.SelectedExample : null;
    }

    /// <summary>
    /// Maps createNew to CreateProgram, or to ReplaceProgram when it is false.
    /// </summary>
    internal ScriptExampleGallery(IReadOnlyList<ScriptExample> examples, bool createNew, string programName,
        Func<ScriptExampleEligibility>? eligibility = null)
        : this(examples, createNew ? Purpose.CreateProgram : Purpose.ReplaceProgram, programName, eligibility)
    {
    }

    /// <summary>
    /// Builds and wires every control. RebuildFilters runs before RefreshResults so the category
    /// filter is valid first, and ApplyColors runs last so it can reach the cards that were just
    /// created.
    /// </summary>
    private ScriptExampleGallery(IReadOnlyList<ScriptExample> examples, Purpose purpose, string programName,
        Func<ScriptExampleEligibility>? eligibility)
    {
        this.examples = examples;
        // With no callback, each call constructs an eligibility for the Script family only.
        this.eligibility = eligibility ?? (() => new(ScriptExampleFamily.Script));
        var forNotebook = purpose == Purpose.CreateNotebook;
        // Only ReplaceProgram counts as not creating something new. Text choices test forNotebook
        // first, so notebook wording wins over program wording.
        var createNew = purpose != Purpose.ReplaceProgram;
        AccessibleName = Text = forNotebook ? "Notebook Examples" : "Script Examples";
        cards.AccessibleName = forNotebook ? "Notebook examples" : "Script examples";
        StartPosition = FormStartPosition.CenterParent;
        ShowInTaskbar = MinimizeBox = MaximizeBox = false;
        AutoScaleMode = AutoScaleMode.Font;
        ClientSize = new(960, 620);
        MinimumSize = new(640, 480);
        ScriptUiStyle.Apply(this);
        ScriptWindowIcon.Apply(this);
        // Enlarges the inherited font to at least 10 points. The form owns this font and disposes
        // it together with itself.
        var galleryFont = new Font(Font.FontFamily, Math.Max(10F, Font.SizeInPoints));
        Font = galleryFont;
        Disposed += (_, _) => galleryFont.Dispose();

        var root = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            Padding = new(12),
            ColumnCount = 1,
            RowCount = 5
        };
        root.ColumnStyles.Add(new(SizeType.Percent, 100));
        root.RowStyles.Add(new(SizeType.AutoSize));
        // The search row has a fixed height because the search box does not auto-size.
        // UpdateHeight sets that height.
        var searchRowStyle = new RowStyle(SizeType.Absolute);
        root.RowStyles.Add(searchRowStyle);
        root.RowStyles.Add(new(SizeType.AutoSize));
        root.RowStyles.Add(new(SizeType.Percent, 100));
        root.RowStyles.Add(new(SizeType.AutoSize));

        var heading = new TableLayoutPanel
        {
            Dock = DockStyle.Top,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = 1,
            RowCount = 2,
            Margin = new(0, 0, 0, 8)
        };
        heading.ColumnStyles.Add(new(SizeType.Percent, 100));
        var galleryHeading = DetailLabel("Gallery heading");
        galleryHeading.Text = "Choose a starting point";
        // Three points larger than the gallery font and bold. It is disposed together with the
        // label that uses it.
        var headingFont = new Font(Font.FontFamily, Font.SizeInPoints + 3F, FontStyle.Bold);
        galleryHeading.Font = headingFont;
        galleryHeading.Disposed += (_, _) => headingFont.Dispose();
        var galleryIntro = DetailLabel("Gallery introduction");
        galleryIntro.Text = forNotebook
            ? "Review an example, then open it as a new notebook."
            : createNew
            ? "Review an example, then open it as a new program."
            : "Review an example, then replace script.py after confirmation.";
        heading.Controls.Add(galleryHeading, 0, 0);
        heading.Controls.Add(galleryIntro, 0, 1);
        // Re-wraps the intro text whenever the heading's width changes.
        heading.SizeChanged += (_, _) => WrapLabels(heading);
        root.Controls.Add(heading, 0, 0);

        var searchRow = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            AutoSize = false,
            ColumnCount = 3,
            RowCount = 1,
            Margin = new(0, 0, 0, 8)
        };
        searchRow.ColumnStyles.Add(new(SizeType.Percent, 100));
        searchRow.ColumnStyles.Add(new(SizeType.AutoSize));
        searchRow.ColumnStyles.Add(new(SizeType.AutoSize));
        // Its height is set by UpdateHeight so the box and the Clear button line up.
        var searchControlRowStyle = new RowStyle(SizeType.Absolute);
        searchRow.RowStyles.Add(searchControlRowStyle);
        search.AutoSize = false;
        search.Margin = Padding.Empty;

        clear.Dock = DockStyle.Fill;
        clear.Margin = new(8, 0, 0, 0);
        count.Dock = DockStyle.Fill;
        count.TextAlign = ContentAlignment.MiddleRight;
        count.Margin = new(8, 0, 0, 0);
        searchRow.Controls.Add(search, 0, 0);
        searchRow.Controls.Add(clear, 1, 0);
        searchRow.Controls.Add(count, 2, 0);

        // Takes the larger preferred height of the box and the Clear button for the inner row,
        // then adds the row's vertical margin for the outer row. Example: box 27 and button 30
        // give an inner height of 30 and an outer height of 38 with the 8-pixel bottom margin.
        // Each height is assigned only when it differs, because the assignment triggers
        // root.Layout, which calls this method again.
        void UpdateHeight()
        {
            var control = Math.Max(search.PreferredHeight, clear.GetPreferredSize(Size.Empty).Height);
            if (searchControlRowStyle.Height != control) searchControlRowStyle.Height = control;
            var row = control + searchRow.Margin.Vertical;
            if (searchRowStyle.Height != row) searchRowStyle.Height = row;
        }
        // Recomputed on layout, on font changes, after a DPI change, on first show and once now.
        root.Layout += (_, _) => UpdateHeight();
        search.FontChanged += (_, _) => UpdateHeight();
        clear.FontChanged += (_, _) => UpdateHeight();
        ScriptDpi.Subscribe(search, "DpiChangedAfterParent", (_, _) => UpdateHeight());
        Shown += (_, _) => UpdateHeight();
        UpdateHeight();
        root.Controls.Add(searchRow, 0, 1);

        var filterBar = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            AutoSize = true,
            ColumnCount = 1,
            RowCount = 1
        };
        filterBar.Controls.Add(categories, 0, 0);
        root.Controls.Add(filterBar, 0, 2);

        // Cards take 65% of the body width and details take 35%.
        body.ColumnStyles.Add(new(SizeType.Percent, 65));
        body.ColumnStyles.Add(new(SizeType.Percent, 35));
        body.RowStyles.Add(new(SizeType.Percent, 100));
        body.Controls.Add(cards, 0, 0);
        body.Controls.Add(detail, 1, 0);
        root.Controls.Add(body, 0, 3);

        detail.ColumnStyles.Add(new(SizeType.Percent, 100));
        // Six rows sized to their content, then a percent row that fills the rest.
        for (var i = 0; i < 6; i++) detail.RowStyles.Add(new(SizeType.AutoSize));
        detail.RowStyles.Add(new(SizeType.Percent, 100));
        detail.Controls.Add(title, 0, 0);
        detail.Controls.Add(description, 0, 1);
        detail.Controls.Add(requirements, 0, 2);
        detail.Controls.Add(output, 0, 3);
        detail.Controls.Add(effect, 0, 4);
        detail.Controls.Add(disclosure, 0, 5);
        detail.Controls.Add(code, 0, 6);
        code.Visible = false;
        // This minimum height is also counted in the detail Layout handler when it decides how
        // tall the scrollable area must be.
        code.MinimumSize = new(0, 100);
        // Title font is two points larger than the gallery font and bold, and is disposed together
        // with the title label.
        var detailFont = new Font(Font.FontFamily, Font.SizeInPoints + 2F, FontStyle.Bold);
        title.Font = detailFont;
        title.Disposed += (_, _) => detailFont.Dispose();
        use.Text = use.AccessibleName = forNotebook ? "Create notebook" : createNew ? "Create program" : "Use example";

        var footer = new TableLayoutPanel
        {
            Dock = DockStyle.Fill,
            AutoSize = true,
            AutoSizeMode = AutoSizeMode.GrowAndShrink,
            ColumnCount = 2,
            RowCount = 1,
            Margin = new(0, 8, 0, 0),
            AccessibleName = "Example footer"
        };
        footer.ColumnStyles.Add(new(SizeType.Percent, 100));
        footer.ColumnStyles.Add(new(SizeType.AutoSize));
        footer.RowStyles.Add(new(SizeType.AutoSize));
        // In replace mode, names the current program and states that only script.py is replaced.
        var destination = DetailLabel("Example destination");
        destination.Text = forNotebook
            ? "Creates a new notebook. Nothing runs automatically."
            : createNew
            ? "Creates a new program. Nothing runs automatically."
            : $"Current program: {programName}. Only script.py will be replaced after confirmation. Nothing runs automatically.";
        destination.Anchor = AnchorStyles.Left;
        destination.Dock = DockStyle.None;
        destination.Margin = new(0, 0, 8, 0);
        var actions = ScriptUiStyle.CreateActions([use, cancel]);
        actions.Dock = DockStyle.Fill;
        actions.WrapContents = false;
        actions.Padding = Padding.Empty;
        actions.Margin = Padding.Empty;
        foreach (var button in new[] { use, cancel })
        {
            button.FlatStyle = FlatStyle.Flat;
            button.UseVisualStyleBackColor = false;
            button.FlatAppearance.BorderSize = 1;
            button.Padding = Padding.Empty;
            button.Margin = new(8, 4, 0, 4);
        }
        footer.Controls.Add(destination, 0, 0);
        footer.Controls.Add(actions, 1, 0);
        // Keeps the destination text from running under the buttons. Its width is the footer width
        // minus the buttons' preferred width minus the 8-pixel right margin, and at least 1.
        // Example: footer 900 and buttons 260 give 632; a height of 0 leaves the height unbounded
        // so the text wraps.
        void LimitDestination()
        {
            var width = Math.Max(1, footer.ClientSize.Width - actions.PreferredSize.Width - 8);
            if (destination.MaximumSize.Width != width) destination.MaximumSize = new(width, 0);
        }
        footer.SizeChanged += (_, _) => LimitDestination();
        root.Controls.Add(footer, 0, 4);

        Controls.Add(root);
        CancelButton = cancel;
        // Captures the selection before refreshing, because the refresh can rebuild the cards and
        // change the selection. The dialog closes with OK only if the same Id is still selected
        // and that example is still eligible; otherwise it stays open with the updated list.
        use.Click += (_, _) =>
        {
            var selected = SelectedExample;
            RefreshEligibility();
            if (selected is not null && SelectedExample?.Id == selected.Id &&
                ScriptExampleCatalog.Eligible([selected], this.eligibility(), ScriptExampleFamily.Script).Count == 1)
            {
                DialogResult = DialogResult.OK;
                Close();
            }
        };
        // Clearing the text raises QueryChanged, which refreshes the results. Focus then returns
        // to the search box for new input.
        clear.Click += (_, _) =>
        {
            search.Clear();
            search.Focus();
        };
        search.QueryChanged += (_, _) => RefreshResults();
        // Opening the preview focuses the code box and scrolls it back to the start.
        disclosure.Click += (_, _) =>
        {
            previewOpen = !previewOpen;
            code.Visible = previewOpen;
            disclosure.Text = disclosure.AccessibleName = previewOpen ? "Hide code preview" : "Show code preview";
            if (previewOpen)
            {
                code.Focus();
                ResetCodePreview();
            }
        };
        eligibilityTimer.Tick += (_, _) => RefreshEligibility();
        // Checks eligibility once as soon as the dialog appears, then starts polling.
        Shown += (_, _) =>
        {
            RefreshEligibility();
            eligibilityTimer.Start();
        };
        // Activated catches changes made while another window had focus, without waiting for the
        // next tick.
        Activated += (_, _) => RefreshEligibility();
        Disposed += (_, _) => eligibilityTimer.Dispose();
        RebuildFilters();
        cards.SizeChanged += (_, _) => ArrangeCards();
        detail.SizeChanged += (_, _) => WrapLabels(detail);
        // Adds up the heights of the visible children at the pane's usable width, including their
        // margins and the pane padding. The code box counts at its 100-pixel minimum. The total
        // becomes AutoScrollMinSize, so a narrow pane scrolls instead of squeezing the preview,
        // and it is assigned only when it changes.
        detail.Layout += (_, _) =>
        {
            var required = detail.Padding.Vertical + detail.Controls.Cast<Control>()
                .Where(control => control.Visible)
                .Sum(control => (control == code ? code.MinimumSize.Height
                    : control.GetPreferredSize(new(Math.Max(1, detail.ClientSize.Width - detail.Padding.Horizontal - control.Margin.Horizontal), 0)).Height) + control.Margin.Vertical);
            if (detail.AutoScrollMinSize.Height != required) detail.AutoScrollMinSize = new(0, required);
        };
        // Re-applies the palette, for example when high contrast is switched on or off.
        SystemColorsChanged += (_, _) => ApplyColors();
        Shown += (_, _) => search.Focus();
        RefreshResults();
        ApplyColors();
    }

    /// <summary>
    /// RebuildFilters and RefreshResults each read the callback again, so one change can call it
    /// several times.
    /// </summary>
    private void RefreshEligibility()
    {
        var current = eligibility();
        if (current == lastEligibility) return;
        lastEligibility = current;
        RebuildFilters();
        RefreshResults();
    }

    /// <summary>
    /// Builds "All" followed by the distinct categories of the eligible examples, compared without
    /// regard to case. Distinct keeps the first spelling it meets. The old toggles are disposed
    /// before the new ones are added.
    /// </summary>
    private void RebuildFilters()
    {
        if (rebuildingFilters) return;
        rebuildingFilters = true;
        try
        {
            lastEligibility = eligibility();
            var eligible = ScriptExampleCatalog.Eligible(examples, lastEligibility, ScriptExampleFamily.Script);
            var names = new[] { "All" }
                .Concat(eligible.Select(e => e.Category).Distinct(
                    System.StringComparer.OrdinalIgnoreCase)).ToArray();
            if (!names.Contains(category)) category = "All";
            // Copied to an array first, because disposing a control removes it from the collection
            // being enumerated.
            foreach (var control in categories.Controls.Cast<Control>().ToArray()) control.Dispose();
            categories.Controls.Clear();
            foreach (var name in names)
            {
                // Only the toggle that matches the current category starts out checked.
                var button = FilterButton(name, name == category);
                // Bulk list rebuilds suppress repeated callbacks; the committed selection raises one.
                button.CheckedChanged += (_, _) =>
                {
                    if (!rebuildingFilters && button.Checked)
                    {
                        category = name;
                        RefreshResults();
                    }
                };
                categories.Controls.Add(button);
            }
        }
        finally
        {
            rebuildingFilters = false;
        }
    }

    /// <summary>
    /// Radio buttons in the same panel are mutually exclusive, and Appearance.Button draws them as
    /// toggle buttons, so exactly one category reads as active.
    /// </summary>
    private static RadioButton FilterButton(string name, bool selected)
    {
        var button = new RadioButton
        {
            Text = name,
            AccessibleName = $"{name} examples",
            Appearance = Appearance.Button,
            AutoSize = true,
            TextAlign = ContentAlignment.MiddleCenter,
            Margin = new(0, 0, 8, 8),
            Padding = new(8, 4, 8, 4),
            Checked = selected
        };
        return button;
    }

    /// <summary>
    /// UseMnemonic is off so an ampersand in example text is shown literally. The labels wrap only
    /// after WrapLabels sets a maximum width.
    /// </summary>
    private static Label DetailLabel(string name) => new()
    {
        AccessibleName = name,
        AutoSize = true,
        Dock = DockStyle.Top,
        Margin = new(0, 0, 0, 8),
        UseMnemonic = false
    };

    /// <summary>
    /// Caps every Label child at the panel width minus its padding and 8 pixels, with no height
    /// limit. Example: a client width of 320 with 12-pixel padding gives 288. Buttons and the code
    /// box are not touched.
    /// </summary>
    private static void WrapLabels(TableLayoutPanel panel)
    {
        var width = Math.Max(1, panel.ClientSize.Width - panel.Padding.Horizontal - 8);
        foreach (var label in panel.Controls.OfType<Label>()) label.MaximumSize = new(width, 0);
    }

    /// <summary>
    /// Remembers the selected Id, narrows the examples to eligible ones and then to the search text
    /// and category, and recreates the cards while layout is suspended. It then restores the
    /// selection and sizes the cards.
    /// </summary>
    private void RefreshResults()
    {
        var previousId = SelectedExample?.Id;
        var eligible = ScriptExampleCatalog.Eligible(examples, eligibility(), ScriptExampleFamily.Script);
        var matches = ScriptExampleCatalog.Filter(eligible, search.Text, category);
        cards.SuspendLayout();
        foreach (var control in cards.Controls.Cast<Control>().ToArray()) control.Dispose();
        cards.Controls.Clear();
        foreach (var example in matches)
        {
            var card = new ExampleCard(example);
            // Each handler captures its own example, so a click selects exactly that card's
            // example.
            card.Click += (_, _) => SelectExample(example);
            cards.Controls.Add(card);
        }
        // The message depends on the cause: eligibility removed every example, or only the search
        // or category filter did.
        if (matches.Count == 0)
            cards.Controls.Add(new Label
            {
                AutoSize = true,
                Text = eligible.Count == 0
                    ? "No examples are available for the current project and licenses. Reopen this gallery if the project changed."
                    : "No examples match. Clear search or choose All.",
                AccessibleName = "No matching examples",
                Margin = new(8)
            });
        count.Text = matches.Count == 1 ? "1 example" : $"{matches.Count} examples";
        clear.Enabled = search.Text.Length > 0;
        // Reselects the previously selected example if it still matches, otherwise the first
        // match, or nothing when the list is empty.
        SelectExample(matches.FirstOrDefault(example => example.Id == previousId) ?? matches.FirstOrDefault());
        cards.ResumeLayout();
        ArrangeCards();
    }

    /// <summary>
    /// Treats the selection as changed when the Id or the source text differs. Only then is the
    /// preview text replaced and scrolled to the top, so a refresh that keeps the same example
    /// keeps the preview's scroll position. With no example, the detail labels are blank and the
    /// use and disclosure buttons are disabled.
    /// </summary>
    private void SelectExample(ScriptExample? example)
    {
        var source = example?.Source ?? "";
        var changed = SelectedExample?.Id != example?.Id || code.Text != source;
        SelectedExample = example;
        use.Enabled = disclosure.Enabled = example is not null;
        title.Text = example?.Title ?? "Choose an example";
        description.Text = example?.Description ?? "Select an example to see its requirements and source code.";
        requirements.Text = example is null ? "" : $"Needs: {example.Requirements}";
        output.Text = example is null ? "" : $"Result: {example.Output}";
        effect.Text = example is null ? "" : $"When run: {example.EffectLabel}";
        if (changed) code.Text = source;
        code.Visible = previewOpen && example is not null;
        if (changed) ResetCodePreview();
        ApplyColors();
    }

    /// <summary>
    /// Moves the caret to the start and scrolls it into view.
    /// </summary>
    private void ResetCodePreview()
    {
        code.Select(0, 0);
        code.ScrollToCaret();
    }

    /// <summary>
    /// Reserves room for the vertical scrollbar plus 8 pixels even when no scrollbar is shown. Two
    /// columns are used when the remaining width reaches 30 font heights. Example: a font height of
    /// 17 sets the threshold at 510; a client width of 620 minus a 17-pixel scrollbar and 8 pixels
    /// leaves 595, so there are two columns, each 595/2 − 8 = 289 wide. Only Button children are
    /// resized, so the empty-list label is left alone.
    /// </summary>
    private void ArrangeCards()
    {
        if (arranging || cards.IsDisposed) return;
        arranging = true;
        try
        {
            // Reserve a measured scrollbar lane even when the current cards fit.
            var contentWidth = Math.Max(1, cards.ClientSize.Width - SystemInformation.VerticalScrollBarWidth - 8);
            var columns = contentWidth >= Font.Height * 30 ? 2 : 1;
            var cardWidth = Math.Max(1, contentWidth / columns - 8);
            foreach (var card in cards.Controls.OfType<Button>())
            {
                card.Width = cardWidth;
                card.Height = card.GetPreferredSize(new(cardWidth, 0)).Height;
            }
        }
        finally
        {
            arranging = false;
        }
    }

    /// <summary>
    /// Reads the ScriptUiStyle colors on every call, so a system color change is picked up. In high
    /// contrast, hover and press colors match the base colors instead of being darkened.
    /// </summary>
    private void ApplyColors()
    {
        BackColor = ScriptUiStyle.Canvas;
        ForeColor = ScriptUiStyle.Foreground;
        use.BackColor = ScriptUiStyle.Accent;
        use.ForeColor = SystemColors.HighlightText;
        use.FlatAppearance.BorderColor = ScriptUiStyle.Accent;
        use.FlatAppearance.MouseOverBackColor = SystemInformation.HighContrast
            ? ScriptUiStyle.Accent
            : ControlPaint.Dark(ScriptUiStyle.Accent, .1F);
        use.FlatAppearance.MouseDownBackColor = SystemInformation.HighContrast
            ? ScriptUiStyle.Accent
            : ControlPaint.Dark(ScriptUiStyle.Accent, .2F);
        cancel.BackColor = ScriptUiStyle.Canvas;
        cancel.ForeColor = ScriptUiStyle.Foreground;
        cancel.FlatAppearance.BorderColor = SystemColors.ControlDark;
        cancel.FlatAppearance.MouseOverBackColor = SystemInformation.HighContrast
            ? ScriptUiStyle.Canvas
            : SystemColors.ControlLight;
        cancel.FlatAppearance.MouseDownBackColor = cancel.FlatAppearance.MouseOverBackColor;
        cards.BackColor = detail.BackColor = ScriptUiStyle.Canvas;
        detail.ForeColor = ScriptUiStyle.Foreground;
        code.BackColor = ScriptUiStyle.Content;
        code.ForeColor = ScriptUiStyle.ContentForeground;
        foreach (var card in cards.Controls.OfType<Button>())
        {
            // Tag holds the example that ExampleCard set when the card was created.
            var selected = card.Tag is ScriptExample example && example.Id == SelectedExample?.Id;
            // A selected tonal wash keeps dark black/white cards distinguishable.
            card.BackColor = selected ? ScriptUiStyle.ExampleSelection : ScriptUiStyle.Content;
            card.ForeColor = selected ? SystemInformation.HighContrast ? SystemColors.HighlightText : ScriptUiStyle.Foreground : ScriptUiStyle.ContentForeground;
            card.FlatAppearance.BorderColor = selected ? ScriptUiStyle.Accent : SystemColors.ControlDark;
            card.FlatAppearance.BorderSize = selected ? 2 : 1;
            card.FlatAppearance.MouseOverBackColor = selected ? ScriptUiStyle.ExampleSelection
                : SystemInformation.HighContrast ? ScriptUiStyle.Content : SystemColors.ControlLight;
            card.FlatAppearance.MouseDownBackColor = card.FlatAppearance.MouseOverBackColor;
            card.Invalidate();
            // Appends "Selected." so screen readers hear the selection, which is otherwise only
            // visual.
            card.AccessibleDescription = $"{((ScriptExample)card.Tag!).Description}. {((ScriptExample)card.Tag!).EffectLabel}{(selected ? ". Selected." : "")}";
        }
    }

    /// <summary>
    /// Owner-drawn card. The base Button paints the background and border, and OnPaint draws the
    /// icon, title, description and effect badge on top.
    /// </summary>
    private sealed class ExampleCard : Button
    {
        private readonly ScriptExample example;
        /// <summary>
        /// Pixel sizes defined at 96 DPI and scaled to the card's DPI. Example: at 144 DPI the
        /// inset is 18, the gap 12 and the icon 42.
        /// </summary>
        private int Inset => Math.Max(1, (int)Math.Round(12 * ScriptDpi.Of(this) / 96F));
        private int Gap => Math.Max(1, (int)Math.Round(8 * ScriptDpi.Of(this) / 96F));
        private int IconSize => Math.Max(1, (int)Math.Round(28 * ScriptDpi.Of(this) / 96F));
        /// <summary>
        /// NoPrefix shows ampersands literally, and WordBreak wraps text within the measured width.
        /// </summary>
        private const TextFormatFlags TextFlags = TextFormatFlags.Left | TextFormatFlags.WordBreak |
            TextFormatFlags.NoPrefix;

        internal ExampleCard(ScriptExample example)
        {
            this.example = example;
            Tag = example;
            AccessibleName = example.Title;
            AccessibleDescription = $"{example.Description}. {example.EffectLabel}";
            FlatStyle = FlatStyle.Flat;
            UseVisualStyleBackColor = false;
            Margin = new(0, 0, 8, 8);
            Cursor = Cursors.Hand;
        }

        /// <summary>
        /// Keeps the proposed width. The height is two insets plus the wrapped title and
        /// description, the effect badge with its gap, and two more gaps, but never less than eight
        /// font heights. Example: inset 12, title 20, description 40 and badge 25 with gaps of 8
        /// give 125; a font height of 17 raises that to 136.
        /// </summary>
        public override System.Drawing.Size GetPreferredSize(System.Drawing.Size proposedSize)
        {
            var textWidth = Math.Max(1, proposedSize.Width - 2 * Inset - IconSize - Gap);
            using var titleFont = new Font(Font, FontStyle.Bold);
            var titleSize = TextRenderer.MeasureText(example.Title, titleFont, new(textWidth, int.MaxValue),
                TextFlags);
            var descriptionSize = TextRenderer.MeasureText(example.Description, Font, new(textWidth, int.MaxValue), TextFlags);
            var effectHeight = TextRenderer.MeasureText(example.EffectLabel, Font).Height + Gap;
            return new(proposedSize.Width, Math.Max(Font.Height * 8,
                2 * Inset + titleSize.Height + descriptionSize.Height + effectHeight + 2 * Gap));
        }

        /// <summary>
        /// Measures the text the same way as GetPreferredSize, so the drawn content fits the height
        /// that was reserved for it.
        /// </summary>
        protected override void OnPaint(PaintEventArgs e)
        {
            base.OnPaint(e);
            var textLeft = Inset + IconSize + Gap;
            var width = Math.Max(1, ClientSize.Width - textLeft - Inset);
            using var titleFont = new Font(Font, FontStyle.Bold);
            var titleHeight = TextRenderer.MeasureText(example.Title, titleFont, new(width, int.MaxValue), TextFlags).Height;
            var descriptionHeight = TextRenderer.MeasureText(example.Description, Font, new(width, int.MaxValue), TextFlags).Height;
            // Examples whose effect is ExportProgram get the export image; all others get the
            // program image.
            var command = example.Effect == ScriptExampleEffect.ExportProgram ? "ExportProgram" : "Program";
            using var icon = ScriptCommandImages.Create(command, IconSize, ForeColor);
            e.Graphics.DrawImageUnscaled(icon, Inset, Inset);
            TextRenderer.DrawText(e.Graphics, example.Title, titleFont, new Rectangle(textLeft, Inset, width, titleHeight), ForeColor, TextFlags);
            TextRenderer.DrawText(e.Graphics, example.Description, Font, new Rectangle(textLeft, Inset + titleHeight + Gap, width,
                descriptionHeight), ForeColor, TextFlags);
            var effectSize = TextRenderer.MeasureText(example.EffectLabel, Font);
            var effect = new Rectangle(textLeft, Inset + titleHeight + Gap + descriptionHeight + Gap,
                Math.Min(width, effectSize.Width + Gap), effectSize.Height + Gap);
            // In high contrast the badge uses the card background instead of a light fill.
            using var badge = new SolidBrush(SystemInformation.HighContrast ? BackColor : SystemColors.ControlLight);
            e.Graphics.FillRectangle(badge, effect);
            TextRenderer.DrawText(e.Graphics, example.EffectLabel, Font, effect,
                ForeColor, TextFormatFlags.HorizontalCenter | TextFormatFlags.VerticalCenter | TextFormatFlags.NoPrefix);
        }
    }

    /// <summary>
    /// Text box that reports a query once an IME composition is committed and draws a hint while
    /// empty.
    /// </summary>
    private sealed class SearchBox : TextBox
    {
        /// <summary>
        /// True between the start and end of an IME composition. While it is set, text changes are
        /// not reported.
        /// </summary>
        private bool composing;
        internal event EventHandler? QueryChanged;
        /// <summary>Grey hint drawn while the box is empty and unfocused.</summary>
        internal string PlaceholderText { get; set; } = "";
        protected override void OnTextChanged(EventArgs e)
        {
            base.OnTextChanged(e);
            // The committed character silently updates Text. Do not report that prior candidate.
            if (!composing) QueryChanged?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Reads whether this is the end message before the base handler runs. Once the base
        /// handler has committed the text, composing is cleared and a single QueryChanged reports
        /// the final text. The hint is painted after the base paint and only when the box is empty
        /// and unfocused.
        /// </summary>
        protected override void WndProc(ref Message message)
        {
            // WM_IME_STARTCOMPOSITION and WM_IME_ENDCOMPOSITION.
            if (message.Msg == 0x010D) composing = true;
            var end = message.Msg == 0x010E;
            base.WndProc(ref message);
            // WM_PAINT: the hint is drawn over the empty box.
            if (message.Msg == 0x000F && TextLength == 0 && !Focused && PlaceholderText.Length > 0)
            {
                using var g = CreateGraphics();
                TextRenderer.DrawText(g, PlaceholderText, Font, ClientRectangle, SystemColors.GrayText, BackColor, TextFormatFlags.Left | TextFormatFlags.Top);
            }
            if (end)
            {
                composing = false;
                QueryChanged?.Invoke(this, EventArgs.Empty);
            }
        }
    }
    /// <summary>
    /// The Purpose value selects the dialog's texts and button labels. ReplaceProgram is the only
    /// purpose that does not create something new.
    /// </summary>
    private enum Purpose { CreateProgram, ReplaceProgram, CreateNotebook }
}
