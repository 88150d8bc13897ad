/*
 * Shows the live status of one script run in a window that either holds a full results accordion
 * or only a compact progress bar, chosen once at construction. A caller binds run details, and a
 * 250 ms timer then pulls fresh data from them while the run owner pushes state, outcome or
 * not-started reports through the presentation interface, possibly from other threads. Calls made
 * off the UI thread are re-posted with BeginInvoke, and a binding version counter lets posts
 * queued for an earlier binding be dropped. A settled flag records that the run is over; until it
 * is set, every close attempt, including Escape and the Close button, is cancelled and the
 * guidance text says why.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;

namespace CyneTra.AssetModule.Scripts
{
    /// <summary>
    /// Exposed through the presentation interface for run owners, while the window layout is built
    /// here in code.
    /// </summary>
    internal sealed class ScriptRunStatusForm : Form, IScriptRunPresentation
    {
        /// <summary>
        /// Not used by any code in this class.
        /// </summary>
        internal const string ReleasedPayloadMessage = "Run payload was released from retained memory. Execution status is unchanged.";

        /// <summary>
        /// Footer guidance texts; the footer measures all six of these up front so its height stays
        /// the same when the text switches between them.
        /// </summary>
        private const string ActiveGuidance = "Use Stop, then wait for the run to finish before closing.";
        private const string ObservingGuidance = "Wait for the run to finish before closing this window.";
        private const string StoppingGuidance = "Cancellation requested. Wait for the run to finish before closing.";
        private const string FinishedGuidance = "Run finished. You can close this window.";
        private const string ActiveCloseGuidance = "The run is still active. Use Stop, then wait before closing.";
        private const string NotStartedGuidance = "The run did not start. You can close this window.";

        private readonly Label state;
        private readonly Label stateMessage;
        private readonly PictureBox stateIcon;
        private readonly Label guidance;
        private readonly ScriptRunContent content;
        private readonly ScriptRunAccordion accordion;
        private readonly ProgressBar activity;
        private readonly Button stopButton;
        private readonly Button closeButton;
        private readonly Action requestStop;
        /// <summary>
        /// Drives RefreshBoundDetails every 250 ms while details are bound; it is stopped on host
        /// transition, on a progress-mode outcome and on dispose.
        /// </summary>
        private readonly Timer observationTimer = new Timer { Interval = 250 };
        /// <summary>
        /// Fixed at construction: true gives the small window with a marquee bar and no accordion,
        /// false gives the full results view.
        /// </summary>
        private readonly bool progressOnly;
        private SavedProgramRunDetails boundDetails;
        /// <summary>
        /// The outcome last shown; while it is null the timer refreshes data but does not check for
        /// a changed outcome.
        /// </summary>
        private ScriptRunOutcome displayedOutcome;
        /// <summary>
        /// Once true, the window may close, SetState is ignored, and Stop stays off; it is reset
        /// only when a different details object is bound.
        /// </summary>
        private bool settled;
        /// <summary>
        /// Bumped on each new binding and each content clear, so work posted from another thread
        /// for an older binding can tell it is stale.
        /// </summary>
        private int bindingVersion;

        internal string ProgramName { get; }

        internal bool IsProgressPresentation => progressOnly;

        internal event Action<SavedProgramRunSnapshot> SnapshotRefreshed;

        /// <summary>
        /// Built only through Create or CreateProgress; the stop callback may be null, in which
        /// case Stop is never enabled and guidance tells the user to wait instead.
        /// </summary>
        private ScriptRunStatusForm(string scriptName, Action requestStop, bool progressOnly)
        {
            state = WrappingLabel("Execution state");
            stateMessage = WrappingLabel("Execution message");
            stateIcon = new PictureBox
            {
                AccessibleName = "Execution state icon",
                AccessibleRole = AccessibleRole.Graphic,
                SizeMode = PictureBoxSizeMode.CenterImage,
                TabStop = false
            };
            guidance = WrappingLabel("Run guidance");
            content = new ScriptRunContent();
            activity = new ProgressBar
            {
                AccessibleName = "Script run activity",
                Style = ProgressBarStyle.Marquee,
                MarqueeAnimationSpeed = 30
            };
            stopButton = new Button
            {
                Text = "Stop",
                AutoSize = true,
                AccessibleName = "Stop script run"
            };
            closeButton = new Button
            {
                Text = "Close",
                AutoSize = true,
                Enabled = false,
                AccessibleName = "Close run window"
            };
            ProgramName = scriptName;
            this.requestStop = requestStop;
            this.progressOnly = progressOnly;
            Text = "Run — " + scriptName;
            AccessibleName = "Script run status";
            StartPosition = FormStartPosition.CenterParent;
            // The progress window is much smaller because it holds only the heading, activity bar
            // and footer.
            ClientSize = progressOnly ? new Size(520, 180) : new Size(700, 440);
            MinimumSize = progressOnly ? new Size(440, 150) : new Size(520, 300);
            ScriptUiStyle.Apply(this);
            ScriptWindowIcon.Apply(this);
            accordion = new ScriptRunAccordion(content);
            // Reads the field on each click, so a null callback makes the button do nothing.
            stopButton.Click += (_, _) => this.requestStop?.Invoke();
            closeButton.Click += (_, _) => RequestClose();
            Control heading = CreateStateHeading();
            Control footer = CreateFooter(out TableLayoutPanel footerBody);
            // The accordion is added before the heading and footer so those docked bars are laid
            // out first and the accordion takes the space that is left.
            if (!progressOnly) Controls.Add(accordion);
            Controls.Add(heading);
            Controls.Add(footer);
            SizeChanged += (_, _) => SyncFramePadding();
            ScriptDpi.Subscribe(this, "DpiChanged", (_, _) => { RefreshStateIcon(); SyncFramePadding(); });
            SyncFramePadding();
            SystemColorsChanged += (_, _) => RefreshStateIcon();
            // The icon bitmaps are made by this form, so the last one is released when the picture
            // box goes away.
            stateIcon.Disposed += (_, _) =>
            {
                stateIcon.Image?.Dispose();
                stateIcon.Image = null;
            };
            observationTimer.Tick += (_, _) => RefreshBoundDetails();
            // Sets the initial Starting heading before any details are bound.
            SetState(ScriptRunState.Starting, "Preparing the explicit Run request.");
            // Blocks every close, from the title bar, Escape or Close, until the run is settled.
            FormClosing += (_, e) =>
            {
                if (!settled)
                {
                    e.Cancel = true;
                    guidance.Text = ActiveCloseGuidance;
                }
            };

            // Scales a 96-DPI length to the window's current DPI, e.g. 12 at 144 DPI gives 18.
            int Logical(int value) => (int)Math.Round(value * ScriptDpi.Of(this) / 96.0);

            // Trims the heading and footer padding when the window is near its minimum height. At
            // 96 DPI the full paddings total 16 plus 8 vertical and the shortened ones 4 plus 0,
            // so the deficit is 20; a progress window (minimum height 150) switches to shortened
            // padding below 170.
            void SyncFramePadding()
            {
                int headingHorizontal = Logical(12);
                int headingVertical = Logical(8);
                int actionVertical = Logical(4);
                Padding full = new Padding(headingHorizontal, headingVertical, headingHorizontal, headingVertical);
                Padding headingShortened = new Padding(headingHorizontal, actionVertical, headingHorizontal, 0);
                Padding actionFull = new Padding(headingHorizontal, actionVertical, headingHorizontal, actionVertical);
                Padding actionShortened = new Padding(headingHorizontal, 0, headingHorizontal, 0);
                int deficit = full.Vertical - headingShortened.Vertical + actionFull.Vertical - actionShortened.Vertical;
                bool shortened = Height < MinimumSize.Height + deficit;
                var headingPadding = shortened ? headingShortened : full;
                var actionPadding = shortened ? actionShortened : actionFull;
                // Paddings are only assigned when they change, so this handler does not set off
                // extra layout work on each resize.
                if (heading.Padding != headingPadding) heading.Padding = headingPadding;
                if (footerBody.Padding != actionPadding) footerBody.Padding = actionPadding;
            }
        }

        /// <summary>
        /// Goes through Close so the FormClosing guard still applies.
        /// </summary>
        private void RequestClose() => Close();

        protected override bool ProcessCmdKey(ref Message msg, Keys keyData)
        {
            // Escape asks to close but is always reported handled, even when the guard cancels the
            // close.
            if (keyData == Keys.Escape)
            {
                RequestClose();
                return true;
            }
            return base.ProcessCmdKey(ref msg, keyData);
        }

        /// <summary>
        /// Shared factory for the auto-sized text labels; mnemonics are off so an ampersand in a
        /// script name or message shows as written.
        /// </summary>
        private static Label WrappingLabel(string name, string text = "") => new Label
        {
            AccessibleName = name,
            Text = text,
            AutoSize = true,
            UseMnemonic = false,
            Dock = DockStyle.Top,
            Margin = Padding.Empty,
            ForeColor = ScriptUiStyle.ContentForeground
        };

        /// <summary>Builds the state/message surface for this presentation mode.</summary>
        private Control CreateStateHeading()
        {
            // Two columns: the icon sits in the auto-sized first column and the state title fills
            // the rest; the second row holds either the scrollable message or the activity bar.
            TableLayoutPanel heading = new TableLayoutPanel
            {
                Dock = DockStyle.Top,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 2,
                RowCount = 2,
                Padding = new Padding(12, 8, 12, 8),
                BackColor = ScriptUiStyle.Content
            };
            heading.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            heading.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            ScriptUiStyle.StyleRunHeading(state, dockFill: true);
            ScriptUiStyle.StyleRunSecondary(stateMessage);
            // Undone after the heading style so the title stays at its natural height and stays
            // centred beside the icon.
            state.Dock = DockStyle.None;
            state.Anchor = AnchorStyles.Left;
            stateIcon.Margin = new Padding(0, 0, 8, 0);
            Panel messageRegion = new Panel
            {
                Dock = DockStyle.Top,
                AutoScroll = true,
                Margin = new Padding(0, 4, 0, 0),
                AccessibleName = "Execution message region"
            };
            messageRegion.Controls.Add(stateMessage);
            heading.Controls.Add(stateIcon, 0, 0);
            heading.Controls.Add(state, 1, 0);
            // Only the full view shows the message text; in progress mode the region is never
            // parented, so its disposal is tied to the form instead.
            if (!progressOnly)
            {
                heading.Controls.Add(messageRegion, 0, 1);
                heading.SetColumnSpan(messageRegion, 2);
            }
            else Disposed += (_, _) => messageRegion.Dispose();
            if (progressOnly)
            {
                activity.Dock = DockStyle.Top;
                activity.Margin = new Padding(0, 8, 0, 0);
                heading.Controls.Add(activity, 0, 1);
                heading.SetColumnSpan(activity, 2);
            }
            // Keeps the title within the heading width beside the icon, and gives the message a
            // scrollable region capped at a third of the client height. For example, with a 440 px
            // client height the slot is 146 px, and a longer message gets a vertical scroll bar.
            void ApplyDimensions()
            {
                int headingWidth = Math.Max(1, heading.ClientSize.Width - heading.Padding.Horizontal);
                state.MaximumSize = new Size(
                    Math.Max(1, headingWidth - stateIcon.Width - stateIcon.Margin.Horizontal),
                    0);
                int slotHeight = Math.Max(stateMessage.Font.Height, ClientSize.Height / 3);
                int preferredMessageHeight = stateMessage.GetPreferredSize(new Size(headingWidth, 0)).Height;
                // If the message will overflow and show a scroll bar, the wrap width is narrowed
                // by the bar's width so the bar does not cover text.
                if (preferredMessageHeight > slotHeight)
                    headingWidth = Math.Max(1, headingWidth - SystemInformation.VerticalScrollBarWidth);
                Size messageSize = new Size(headingWidth, 0);
                if (stateMessage.MaximumSize != messageSize) stateMessage.MaximumSize = messageSize;

                // Measured again at the final width, then capped at the slot, so short messages
                // get a region just as tall as their text.
                preferredMessageHeight = Math.Min(
                    slotHeight,
                    stateMessage.GetPreferredSize(new Size(headingWidth, 0)).Height);
                if (messageRegion.Height != preferredMessageHeight) messageRegion.Height = preferredMessageHeight;
            }
            heading.SizeChanged += (_, _) => ApplyDimensions();
            stateMessage.TextChanged += (_, _) => ApplyDimensions();
            stateMessage.FontChanged += (_, _) => ApplyDimensions();
            ClientSizeChanged += (_, _) => ApplyDimensions();
            return heading;
        }

        private void SetHeading(string title, string message)
        {
            state.Text = title;
            stateMessage.Text = message;
            RefreshStateIcon();
        }

        /// <summary>
        /// Rebuilds the icon at 20 px scaled to DPI (30 px at 144 DPI) from the current title text,
        /// so callers must set state.Text first.
        /// </summary>
        private void RefreshStateIcon()
        {
            if (IsDisposed || stateIcon.IsDisposed) return;
            int iconSize = Math.Max(1, (int)Math.Round(20.0 * ScriptDpi.Of(this) / 96.0));
            var oldImage = stateIcon.Image;
            stateIcon.Size = new Size(iconSize, iconSize);
            stateIcon.Image = ScriptUiStyle.CreateRunStateImage(state.Text, iconSize);
            stateIcon.AccessibleDescription = state.Text;
            // The old bitmap is freed only after the new one is in place, so the picture box never
            // holds a freed image.
            oldImage?.Dispose();
        }

        /// <summary>
        /// Builds a separator row over a body with the guidance on the left and the Close and Stop
        /// buttons on the right; the body is handed out for padding changes.
        /// </summary>
        private Control CreateFooter(out TableLayoutPanel actionBody)
        {
            TableLayoutPanel footer = new TableLayoutPanel
            {
                Dock = DockStyle.Bottom,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 1,
                Margin = Padding.Empty,
                BackColor = ScriptUiStyle.Canvas
            };
            footer.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            footer.Controls.Add(ScriptUiStyle.CreateRunSeparator("Run footer separator"), 0, 0);

            TableLayoutPanel body = new TableLayoutPanel
            {
                Dock = DockStyle.Fill,
                AutoSize = true,
                AutoSizeMode = AutoSizeMode.GrowAndShrink,
                ColumnCount = 2,
                RowCount = 1,
                Padding = new Padding(12, 4, 12, 4),
                Margin = Padding.Empty
            };
            body.ColumnStyles.Add(new ColumnStyle(SizeType.Percent, 100));
            body.ColumnStyles.Add(new ColumnStyle(SizeType.AutoSize));
            FlowLayoutPanel actions = ScriptUiStyle.CreateActions(closeButton, stopButton);
            actions.Padding = Padding.Empty;
            actions.Margin = Padding.Empty;
            actions.WrapContents = false;
            actions.Dock = DockStyle.Fill;
            // The width left for guidance is the body width less its padding, the buttons'
            // preferred width and the guidance margin.
            void ApplyWidth()
            {
                // Reserve the button pairing, then measure every guidance state at that width.
                int available = Math.Max(
                    1,
                    body.ClientSize.Width
                    - body.Padding.Horizontal
                    - actions.GetPreferredSize(Size.Empty).Width
                    - guidance.Margin.Horizontal);
                int height = 0;
                // A throwaway label with the same font measures each text without changing the
                // visible one.
                using (Label measure = new Label
                {
                    Font = guidance.Font,
                    AutoSize = true,
                    UseMnemonic = false
                })
                {
                    foreach (string message in new[] { ActiveGuidance, ObservingGuidance, StoppingGuidance, FinishedGuidance, NotStartedGuidance, ActiveCloseGuidance })
                    {
                        measure.Text = message;
                        height = Math.Max(height, measure.GetPreferredSize(new Size(available, 0)).Height);
                    }
                    Size maximum = new Size(available, 0);
                    Size minimum = new Size(0, height);
                    if (guidance.MaximumSize != maximum) guidance.MaximumSize = maximum;
                    if (guidance.MinimumSize != minimum) guidance.MinimumSize = minimum;
                }
            }
            guidance.Dock = DockStyle.Fill;
            guidance.TextAlign = ContentAlignment.MiddleLeft;
            guidance.Margin = new Padding(0, 0, 8, 0);
            guidance.ForeColor = ScriptUiStyle.SecondaryForeground;
            body.Controls.Add(guidance, 0, 0);
            body.Controls.Add(actions, 1, 0);
            footer.Controls.Add(body, 0, 1);
            body.SizeChanged += (_, _) => ApplyWidth();
            actions.SizeChanged += (_, _) => ApplyWidth();
            guidance.FontChanged += (_, _) => ApplyWidth();
            actionBody = body;
            return footer;
        }

        internal static ScriptRunStatusForm Create(string scriptName, Action requestStop) =>
            new ScriptRunStatusForm(scriptName, requestStop, false);

        internal static ScriptRunStatusForm CreateProgress(string scriptName, Action requestStop) =>
            new ScriptRunStatusForm(scriptName, requestStop, progressOnly: true);

        /// <summary>Centers this window over the editor's bounds without crossing the monitor edges.</summary>
        internal static Point CenteredLocation(Rectangle editor, Size popup, Rectangle workingArea) =>
            ScriptWindowPlacement.CenteredLocation(editor, popup, workingArea);

        /// <summary>
        /// When the owner lives in a script editor window, the run window is placed over that
        /// editor and kept on its monitor's working area; otherwise the shared modeless placement
        /// is used.
        /// </summary>
        internal void ShowNearEditor(IWin32Window owner)
        {
            Form editor = (owner as Control)?.FindForm();
            if (editor is ScriptEditorForm && !editor.IsDisposed)
            {
                StartPosition = FormStartPosition.Manual;
                Location = CenteredLocation(editor.Bounds, Size, Screen.FromControl(editor).WorkingArea);
                Show();
                // Placement is computed again after Show using the Size the window has once shown,
                // unless either window closed meanwhile.
                if (!IsDisposed && !editor.IsDisposed)
                    Location = CenteredLocation(editor.Bounds, Size, Screen.FromControl(editor).WorkingArea);
                return;
            }
            ScriptWindowPlacement.ShowModeless(this, owner, parentActive: true);
        }

        /// <summary>
        /// Binding the same object again only rebinds content and restarts the timer; a different
        /// object starts a fresh run view with a new version, no outcome, not settled, Close off
        /// and Stop on if a callback exists.
        /// </summary>
        internal void BindDetails(SavedProgramRunDetails value)
        {
            bool changed = !ReferenceEquals(boundDetails, value);
            if (changed)
            {
                bindingVersion++;
                displayedOutcome = null;
                settled = false;
                stopButton.Enabled = requestStop != null;
                closeButton.Enabled = false;
            }
            boundDetails = value;
            if (!progressOnly) content.BindDetails(value);
            if (changed)
            {
                if (!progressOnly) accordion.ResetForRun();
                SetState(ScriptRunState.Starting, "Preparing the explicit Run request.");
            }
            observationTimer.Start();
        }

        /// <summary>
        /// Timer handler; safe to call from any thread. Progress mode raises SnapshotRefreshed with
        /// a new snapshot, the full view refreshes its content.
        /// </summary>
        internal void RefreshBoundDetails()
        {
            if (IsDisposed || boundDetails == null) return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action(RefreshBoundDetails));
                return;
            }
            if (progressOnly) SnapshotRefreshed?.Invoke(boundDetails.Snapshot());
            else content.Refresh();
            if (displayedOutcome == null) return;
            ScriptRunOutcome outcome = boundDetails.GetOutcome();
            // Once an outcome has been shown, a different outcome object from the details replaces
            // it.
            if (!ReferenceEquals(outcome, displayedOutcome)) SetOutcome(outcome);
        }

        /// <summary>
        /// Runs on the UI thread for an outcome posted from another thread; it rereads the bound
        /// outcome and applies it only if the binding is unchanged and the run id still matches.
        /// </summary>
        private void SetBoundOutcome(string runId, int version)
        {
            if (IsDisposed || boundDetails == null || version != bindingVersion) return;
            ScriptRunOutcome outcome = boundDetails.GetOutcome();
            if (string.Equals(outcome.RunId, runId, StringComparison.Ordinal)) SetOutcome(outcome);
        }

        /// <summary>Replaces the heading and icon together with guidance for this run phase.</summary>
        internal void SetState(ScriptRunState value, string message)
        {
            // Ignored once settled, so a late state report cannot overwrite a shown outcome or
            // not-started result.
            if (IsDisposed || settled) return;
            if (InvokeRequired)
            {
                // The current version is captured so the post is dropped if a new binding or
                // content clear happens before it runs.
                int version = bindingVersion;
                BeginInvoke(new Action(() => { if (version == bindingVersion) SetState(value, message); }));
                return;
            }
            SetHeading(value.ToString(), message);
            if (!settled)
            {
                if (!progressOnly && boundDetails != null) content.Refresh();
                else if (!progressOnly) content.Clear("Waiting for script output.");
                // Stopping gets its own text; otherwise the text depends on whether this window
                // can request a stop.
                guidance.Text = value == ScriptRunState.Stopping
                    ? StoppingGuidance
                    : requestStop != null ? ActiveGuidance : ObservingGuidance;
            }
            // Stop stays available only while Starting or Running and only if a stop callback was
            // given.
            stopButton.Enabled = requestStop != null && !settled && (value == ScriptRunState.Starting ||
                value == ScriptRunState.Running);
            closeButton.Enabled = settled;
        }

        /// <summary>
        /// In progress mode this does not settle the window: both buttons stay off and the text
        /// says the run owner must settle it. The full view settles at once and clears its content.
        /// </summary>
        internal void SetNotStarted(string message)
        {
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action(() => SetNotStarted(message)));
                return;
            }
            if (progressOnly)
            {
                stopButton.Enabled = false;
                closeButton.Enabled = false;
                SetHeading("Not started", message);
                guidance.Text = message + Environment.NewLine + "Waiting for the run owner to settle.";
                return;
            }
            settled = true;
            stopButton.Enabled = false;
            closeButton.Enabled = true;
            SetHeading("Not started", message);
            guidance.Text = NotStartedGuidance;
            ClearContent(message);
        }

        /// <summary>
        /// Drops the binding, settles and closes the window; settling first lets the closing guard
        /// allow it.
        /// </summary>
        internal void CloseForHostTransition()
        {
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action(CloseForHostTransition));
                return;
            }
            observationTimer.Stop();
            boundDetails = null;
            settled = true;
            stopButton.Enabled = false;
            closeButton.Enabled = true;
            SetHeading("Host changing", "The host is changing; run details are being cleared.");
            ClearContent("The host is changing; run details are being cleared.");
            Close();
        }

        /// <summary>
        /// Lets a full-view window close after a not-started report; progress windows ignore it.
        /// </summary>
        internal void AllowCloseAfterNotStarted()
        {
            if (IsDisposed) return;
            if (InvokeRequired)
            {
                BeginInvoke(new Action(AllowCloseAfterNotStarted));
                return;
            }
            if (progressOnly) return;
            // Only replaces the guidance if the window was not already settled, so earlier
            // finished or not-started text stays.
            if (!settled) guidance.Text = "You can close this window.";
            settled = true;
            stopButton.Enabled = false;
            closeButton.Enabled = true;
        }

        /// <summary>
        /// Outcomes whose run id differs from the bound details' own outcome are ignored. For
        /// example, a late outcome for run A arriving after run B was bound is dropped.
        /// </summary>
        internal void SetOutcome(ScriptRunOutcome outcome)
        {
            if (IsDisposed) return;
            ScriptRunOutcome bound = boundDetails?.GetOutcome();
            if (bound != null && !string.Equals(bound.RunId, outcome.RunId, StringComparison.Ordinal))
                return;
            if (InvokeRequired)
            {
                // With details bound, only the run id and version are posted and the outcome is
                // read again on the UI thread; otherwise the given object itself is posted.
                if (boundDetails != null)
                    BeginInvoke(new Action<string, int>(SetBoundOutcome), outcome.RunId, bindingVersion);
                else
                    BeginInvoke(new Action(() => SetOutcome(outcome)));
                return;
            }
            // The bound details' outcome object wins over the one passed in, so it matches what
            // RefreshBoundDetails compares against.
            outcome = bound ?? outcome;
            displayedOutcome = outcome;
            settled = true;
            stopButton.Enabled = false;
            closeButton.Enabled = true;
            SetHeading(outcome.State.ToString(),
                outcome.CancellationRequested
                    ? "Cancellation requested. The execution state above is the reported outcome."
                    : "Review the results and messages below.");
            guidance.Text = FinishedGuidance;
            // A progress window has no results to show, so it stops polling and closes as soon as
            // the outcome is in; settled was set above so the close is allowed.
            if (progressOnly)
            {
                observationTimer.Stop();
                Close();
            }
            else content.SetOutcome(outcome);
        }

        /// <summary>
        /// Also bumps the version and forgets the shown outcome, so state posts already queued for
        /// the cleared run are dropped.
        /// </summary>
        private void ClearContent(string message)
        {
            bindingVersion++;
            displayedOutcome = null;
            content.Clear(message);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The timer is stopped before being freed and the event cleared, so no further
                // refresh reaches listeners from this window.
                observationTimer.Stop();
                observationTimer.Dispose();
                boundDetails = null;
                content.Dispose();
                SnapshotRefreshed = null;
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Interface members forward to the internal methods, which already handle calls made from
        /// other threads.
        /// </summary>
        void IScriptRunPresentation.SetState(ScriptRunState value, string message) => SetState(value, message);
        void IScriptRunPresentation.SetOutcome(ScriptRunOutcome outcome) => SetOutcome(outcome);
        void IScriptRunPresentation.SetNotStarted(string message) => SetNotStarted(message);
        void IScriptRunPresentation.AllowCloseAfterNotStarted() => AllowCloseAfterNotStarted();
        bool IScriptRunPresentation.IsDisposed => IsDisposed;
    }
}
