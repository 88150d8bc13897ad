/*
 * Shows a run's Error, Output and Result as stacked sections that fold open and shut inside a
 * scrolling panel, sized to fill the visible height. It listens to the shared content object's
 * change event and shows only the sections that have something to show. It opens Error the first
 * time an error appears in a run. Layout gives every visible section a header of the same height
 * and splits the remaining height equally among the open bodies. A minimum body height makes the
 * panel scroll when space is short. Each header button opens or closes its body and reports that
 * state to accessibility clients.
 */
using System.Drawing;
using System.Windows.Forms;

namespace CyneTra.AssetModule.Scripts;

internal sealed class ScriptRunAccordion : Panel {

    private readonly ScriptRunContent content;
    private readonly Section error;
    private readonly Section output;
    private readonly Section result;
    /// <summary>
    /// Set once per run, so Error is opened automatically only when an error first appears; if the
    /// user closes it, later content changes leave it closed until ResetForRun.
    /// </summary>
    private bool errorArrived;
    /// <summary>
    /// Guards against re-entry, because SetBounds and base.OnLayout inside OnLayout can raise
    /// layout again.
    /// </summary>
    private bool layingOut;

    internal ScriptRunAccordion(ScriptRunContent content) {
        this.content = content;
        Dock = DockStyle.Fill; AutoScroll = true; AccessibleName = "Run content"; BackColor = ScriptUiStyle.Content;
        error = new Section("Error", content.Error, this) { TabIndex = 0 };
        output = new Section("Output", content.Output, this) { TabIndex = 1 };
        result = new Section("Result", content.Result, this) { TabIndex = 2 };
        Controls.AddRange(new Control[] { error, output, result });
        content.ContentChanged += ContentChanged;
        ResetForRun();
    }

    internal void ResetForRun() {
        errorArrived = false;
        // Error and Output open, Result closed at the start of each run; the Expanded setter
        // ignores unchanged values, so only real changes cause a relayout.
        error.Expanded = output.Expanded = true;
        result.Expanded = false;
        UpdateSections();
    }

    private void ContentChanged(object? sender, EventArgs e) => UpdateSections();

    private void UpdateSections() {
        if (IsDisposed) return;
        if (content.HasError && !errorArrived) { errorArrived = true; error.Expanded = true; }
        // Output is always shown; Error and Result follow the content's flags.
        error.Available = content.HasError; output.Available = true; result.Available = content.HasResult;
        PerformLayout();
    }

    protected override void OnLayout(LayoutEventArgs levent) {
        // Skips layout until the sections exist, since properties set in the constructor can raise
        // layout earlier.
        base.OnLayout(levent); if (layingOut || output is null) return;
        layingOut = true;
        try {
            Section[] available = new[] { error, output, result }.Where(section => section.Available).ToArray();
            // The header is at least 28 logical pixels; with Font.Height 15 at 96 DPI it is
            // max(15+16, 28) = 31.
            int header = Math.Max(Font.Height + Pixels(16), Pixels(28));
            int expanded = available.Count(section => section.Expanded);
            int bodyMinimum = Pixels(120);
            // When Result is the only open body, room for a horizontal scrollbar is added to its
            // minimum.
            if (expanded == 1 && result.Available && result.Expanded) bodyMinimum += SystemInformation.HorizontalScrollBarHeight;
            // Setting AutoScrollMinSize can show or hide the vertical scrollbar and so change
            // ClientSize; up to three passes run until the client size stops changing.
            for (int pass = 0; pass < 3; pass++) {
                Size client = ClientSize;
                // Example: client height 500, three sections, header 31, two open: (500-93)/2 =
                // 203 each. At height 300 it is (300-93)/2 = 103, raised to 120, giving a total of
                // 333 and a scrollbar.
                int body = expanded == 0 ? 0 : Math.Max(bodyMinimum, (client.Height - available.Length * header) / expanded);
                AutoScrollMinSize = new Size(0, available.Length * header + expanded * body);
                // AutoScrollPosition.Y is zero or negative, so starting there shifts the sections
                // by the scrolled amount.
                int y = AutoScrollPosition.Y;
                foreach (Section section in available) {
                    int height = header + (section.Expanded ? body : 0);
                    section.SetBounds(0, y, Math.Max(1, client.Width), height);
                    section.HeaderHeight = header;
                    y += height;
                }
                base.OnLayout(levent);
                if (ClientSize == client) break;
            }
        } finally { layingOut = false; }
    }

    /// <summary>
    /// Converts 96-DPI logical units to device pixels; 120 at 144 DPI becomes 180.
    /// </summary>
    private int Pixels(int logical) => (int)Math.Round(logical * ScriptDpi.Of(this) / 96d);

    protected override void Dispose(bool disposing) {
        // Unsubscribes so the content object stops calling into a disposed accordion.
        if (disposing) content.ContentChanged -= ContentChanged;
        base.Dispose(disposing);
    }

    /// <summary>
    /// A header button docked at the top over a body that fills the rest; the body's size comes
    /// from the accordion's layout.
    /// </summary>
    private sealed class Section : Panel {

        private readonly DisclosureButton header;
        private readonly Control body;
        private readonly ScriptRunAccordion accordion;
        private bool expanded, available;

        internal bool Available {
            get => available;
            // Layout filters on this flag rather than Visible, because Visible reads false
            // whenever a parent is hidden.
            set { available = value; Visible = value; }
        }
        internal bool Expanded {
            get => expanded;
            set {
                if (expanded == value) return;
                // Moves focus to the header before the body is hidden, so keyboard focus is not
                // left inside an invisible control.
                if (!value && body.ContainsFocus) header.Focus();
                expanded = value; body.Visible = value; header.Text = (value ? "▾ " : "▸ ") + header.AccessibleName;
                header.AccessibleDescription = value ? "Expanded. Activate to collapse." : "Collapsed. Activate to expand.";
                // The whole accordion is laid out again, because every body height depends on how
                // many sections are open.
                header.NotifyExpansionChanged(); accordion.PerformLayout();
            }
        }
        internal int HeaderHeight { set => header.Height = value; }

        internal Section(string name, Control body, ScriptRunAccordion accordion) {
            this.body = body; this.accordion = accordion;
            AccessibleName = name + " section"; TabStop = false;
            header = new DisclosureButton(this) {
                Dock = DockStyle.Top, Text = "▸ " + name, AccessibleName = name,
                AccessibleDescription = "Collapsed. Activate to expand.", TextAlign = ContentAlignment.MiddleLeft,
                TabIndex = 0, UseVisualStyleBackColor = true, Margin = Padding.Empty
            };
            // The body is added before the header, so the header is docked first and takes the
            // top, and the filled body gets the remaining space.
            body.Dock = DockStyle.Fill; body.TabIndex = 1; body.Visible = false; Controls.Add(body); Controls.Add(header);
            // Focusing the header keeps keyboard focus on the control that was clicked; after the
            // toggle, the section is scrolled into view at its new size.
            header.Click += (_, _) => {
                header.Focus();
                Expanded = !Expanded;
                accordion.ScrollControlIntoView(this);
            };
        }

        private sealed class DisclosureButton : Button {
            private readonly Section section;
            internal DisclosureButton(Section section) => this.section = section;
            internal void NotifyExpansionChanged() => AccessibilityNotifyClients(AccessibleEvents.StateChange, -1);
            protected override System.Windows.Forms.AccessibleObject CreateAccessibilityInstance() => new DisclosureAccessibility(this);
            /// <summary>
            /// Reports the button as a push button, adds Expanded or Collapsed to its state and
            /// names the matching default action.
            /// </summary>
            private sealed class DisclosureAccessibility : ButtonBaseAccessibleObject {
                private readonly DisclosureButton button;
                internal DisclosureAccessibility(DisclosureButton owner) : base(owner) => button = owner;
                public override AccessibleRole Role => AccessibleRole.PushButton;
                public override AccessibleStates State => base.State | (button.section.Expanded ? AccessibleStates.Expanded : AccessibleStates.Collapsed);
                public override string DefaultAction => button.section.Expanded ? "Collapse" : "Expand";
            }
        }

    }
}
