/*
 * Manages the dockable Output, Error and Result panes for a script run and relays run progress to
 * the editor's controls. BeginRun hides earlier Error and Result panes, binds the run details to
 * the shared ScriptRunContent and returns a Presentation. The run reports its state and outcome
 * through that Presentation, which moves the calls onto the owner's UI thread and forwards them to
 * updateControls. A 250 ms timer refreshes the content, and a content change reveals the Error or
 * Result pane without taking focus, at most once per run. Panels are created lazily on first
 * reveal or layout restore, and their layout can be saved and restored as XML text.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Text;
using System.Windows.Forms;
using DevExpress.XtraBars.Docking;

namespace CyneTra.AssetModule.Scripts
{
    internal sealed class ScriptEditorRunPanes : IDisposable
    {
        private readonly Form owner;
        private readonly DockManager manager;
        /// <summary>
        /// The arguments are the state to show (null when the run never started), the status
        /// message, and whether Stop should be enabled.
        /// </summary>
        private readonly Action<ScriptRunState?, string, bool> updateControls;
        /// <summary>
        /// Called with the pane's name when one of its views gets focus, and defaults to doing
        /// nothing.
        /// </summary>
        private readonly Action<string> rememberFocus;
        /// <summary>
        /// The presentation of the latest run. A new run disposes the previous one, so late
        /// callbacks from older runs are dropped.
        /// </summary>
        private Presentation current;
        /// <summary>
        /// These flags keep the automatic reveal to once per run, so a pane the user has closed is
        /// not reopened on every timer refresh.
        /// </summary>
        private bool errorRevealed;
        private bool resultRevealed;
        /// <summary>
        /// Set while BeginRun resets the panes, so that ContentChanged events raised during the
        /// reset do not reveal panes.
        /// </summary>
        private bool resetting;
        private bool disposed;

        /// <summary>
        /// Returns the handle of the window with keyboard focus on the calling thread. Reveal uses
        /// it to put focus back after showing a pane.
        /// </summary>
        [DllImport("user32.dll", EntryPoint = "GetFocus")]
        private static extern IntPtr GetFocus();

        private readonly ScriptRunContent content = new ScriptRunContent();
        private readonly Dictionary<ScriptEditorRunPane, DockPanel> panels =
            new Dictionary<ScriptEditorRunPane, DockPanel>();
        /// <summary>
        /// A Windows Forms timer ticks on the UI thread, so Refresh always runs there.
        /// </summary>
        private readonly System.Windows.Forms.Timer observationTimer =
            new System.Windows.Forms.Timer { Interval = 250 };

        internal ScriptEditorRunPanes(Form owner, ContainerControl workspace,
            Action<ScriptRunState?, string, bool> updateControls,
            Action<string> rememberFocus = null)
        {
            this.owner = owner;
            this.updateControls = updateControls;
            this.rememberFocus = rememberFocus ?? (_ => { });
            manager = new DockManager { Form = workspace };
            content.ContentChanged += OnContentChanged;
            observationTimer.Tick += OnObservationTick;
        }

        internal IScriptRunPresentation BeginRun(SavedProgramRunDetails details, Action stop)
        {
            // Unlike Open and Refresh, which quietly return after disposal, starting a run on a
            // disposed instance throws.
            if (disposed) throw new ObjectDisposedException(nameof(ScriptEditorRunPanes));
            // Disposing the previous presentation first makes its IsCurrent false before the new
            // one is stored.
            current?.Dispose();
            resetting = true;
            try
            {
                // Hide affects only panels that already exist, so before the first reveal these
                // calls do nothing.
                Hide(ScriptEditorRunPane.Error);
                Hide(ScriptEditorRunPane.Result);
                errorRevealed = resultRevealed = false;
                content.BindDetails(details);
                current = new Presentation(this, details, stop);
            }
            finally { resetting = false; }
            // Output is shown without stealing focus. This happens after resetting is cleared, so
            // content events can react again.
            Reveal(ScriptEditorRunPane.Output, false);
            current.SetState(ScriptRunState.Starting, "Preparing the explicit Run request.");
            observationTimer.Start();
            // Checks straight away for an error or result that already exists, because change
            // events were suppressed during the reset.
            OnContentChanged(this, EventArgs.Empty);
            return current;
        }

        internal void Open(ScriptEditorRunPane pane)
        {
            if (disposed) return;
            // Opening a pane by hand counts as its reveal, so the automatic reveal will not show
            // it again later in this run.
            if (pane == ScriptEditorRunPane.Error) errorRevealed = true;
            if (pane == ScriptEditorRunPane.Result) resultRevealed = true;
            content.Refresh();
            Reveal(pane, true);
        }

        internal void StopCurrentRun() => current?.RequestStop();

        internal void Refresh()
        {
            if (disposed) return;
            content.Refresh();
        }

        private void OnObservationTick(object sender, EventArgs e) => Refresh();

        private void OnContentChanged(object sender, EventArgs e)
        {
            // Events that arrive before any run, or after the current presentation has been
            // disposed, are ignored.
            if (disposed || resetting || current == null || current.IsDisposed) return;
            if (content.HasError && !errorRevealed)
            {
                errorRevealed = true;
                Reveal(ScriptEditorRunPane.Error, false);
            }
            if (content.HasResult && !resultRevealed)
            {
                resultRevealed = true;
                Reveal(ScriptEditorRunPane.Result, false);
            }
        }

        private void EnsurePanels()
        {
            // All three panels are created together, so a non-empty dictionary means every pane
            // exists.
            if (panels.Count != 0) return;
            manager.BeginUpdate();
            try
            {
                // Error and Result are docked as tabs in the Output panel, and all three start
                // hidden. BeginUpdate and EndUpdate batch the layout work.
                foreach (ScriptEditorRunPane pane in new[]
                         { ScriptEditorRunPane.Output, ScriptEditorRunPane.Error, ScriptEditorRunPane.Result })
                    CreatePanel(pane);
                panels[ScriptEditorRunPane.Error].DockAsTab(panels[ScriptEditorRunPane.Output]);
                panels[ScriptEditorRunPane.Result].DockAsTab(panels[ScriptEditorRunPane.Output]);
                foreach (DockPanel panel in panels.Values)
                    panel.Visibility = DockVisibility.Hidden;
            }
            finally { manager.EndUpdate(); }
        }

        private void CreatePanel(ScriptEditorRunPane pane)
        {
            DockPanel panel = manager.AddPanel(DockingStyle.Bottom);
            panel.Name = "scriptRun" + pane;
            // Each pane gets a fixed ID so that a saved layout refers to the same panels in a
            // later session.
            panel.ID = pane switch
            {
                ScriptEditorRunPane.Output => new Guid("45e6f70a-5b26-4cb9-b06e-c8a8603b9c10"),
                ScriptEditorRunPane.Error => new Guid("45e6f70a-5b26-4cb9-b06e-c8a8603b9c11"),
                _ => new Guid("45e6f70a-5b26-4cb9-b06e-c8a8603b9c12")
            };
            panel.Text = pane.ToString();
            panel.AccessibleName = pane + " script run pane";
            panel.Options.AllowFloating = true;
            panel.Options.ShowCloseButton = true;
            panel.OriginalSize = new Size(300, 180);
            Control view = pane switch
            {
                ScriptEditorRunPane.Output => content.Output,
                ScriptEditorRunPane.Error => content.Error,
                _ => content.Result
            };
            view.Dock = DockStyle.Fill;
            // The pane name passed here is the same name FocusPane can parse back later.
            view.Enter += (_, __) => rememberFocus(pane.ToString());
            panel.ControlContainer.Controls.Add(view);
            panels.Add(pane, panel);
        }

        /// <summary>
        /// When focus is false, the active form and focused control are captured before Show and
        /// restored afterwards, because showing a docked panel can move activation. When focus is
        /// true, the panel's form (a floating panel has its own) is activated and its first tab
        /// stop is selected.
        /// </summary>
        private void Reveal(ScriptEditorRunPane pane, bool focus)
        {
            // Does nothing while the owner is being torn down.
            if (disposed || owner.IsDisposed || owner.Disposing) return;
            Form activeForm = Form.ActiveForm;
            Control focused = focus ? null : Control.FromChildHandle(GetFocus());
            EnsurePanels();
            DockPanel panel = panels[pane];
            panel.Show();
            if (!focus)
            {
                if (activeForm != null && !activeForm.IsDisposed && activeForm.Visible &&
                    Form.ActiveForm != activeForm)
                    activeForm.Activate();
                if (focused != null && !focused.IsDisposed && focused.CanFocus)
                    focused.Focus();
            }
            else
            {
                Form form = panel.FindForm();
                if (form != null && form.Visible) form.Activate();
                panel.ControlContainer.SelectNextControl(null, true, true, true, false);
            }
        }

        private void Hide(ScriptEditorRunPane pane)
        {
            if (panels.TryGetValue(pane, out DockPanel panel))
                panel.Visibility = DockVisibility.Hidden;
        }

        internal string SaveLayout()
        {
            // There is nothing to save before any panel exists. The empty string returned here is
            // exactly what RestoreLayout ignores.
            if (panels.Count == 0) return "";
            using (MemoryStream stream = new MemoryStream())
            {
                manager.SaveLayoutToStream(stream);
                // The saved bytes may begin with a UTF-8 byte order mark, which GetString keeps as
                // U+FEFF, so it is trimmed from the text.
                return Encoding.UTF8.GetString(stream.ToArray()).TrimStart('\uFEFF');
            }
        }

        internal void RestoreLayout(string xml)
        {
            if (string.IsNullOrEmpty(xml)) return;
            EnsurePanels();
            using (MemoryStream stream = new MemoryStream(Encoding.UTF8.GetBytes(xml)))
            {
                manager.RestoreLayoutFromStream(stream);
                foreach (DockPanel panel in panels.Values)
                {
                    // A floating panel whose saved rectangle lies on no current screen is moved to
                    // the top-left of the owner's working area. This is what happens if the
                    // monitor it was on is gone.
                    if (panel.Dock == DockingStyle.Float &&
                        !Screen.AllScreens.Any(s => s.WorkingArea.IntersectsWith(
                            new Rectangle(panel.FloatLocation, panel.FloatSize))))
                        panel.FloatLocation = Screen.FromControl(owner).WorkingArea.Location;
                }
            }
        }

        internal bool FocusPane(string name)
        {
            // Returns false for an unknown name, a pane not yet created, or a hidden pane.
            // Otherwise it returns whether a control could be selected.
            if (!Enum.TryParse(name, out ScriptEditorRunPane pane) ||
                !panels.TryGetValue(pane, out DockPanel panel) ||
                panel.Visibility != DockVisibility.Visible)
                return false;
            return panel.ControlContainer.SelectNextControl(null, true, true, true, false);
        }

        public void Dispose()
        {
            if (disposed) return;
            disposed = true;
            // The timer is stopped and unhooked first, so no Tick reaches content after content is
            // disposed.
            observationTimer.Stop();
            observationTimer.Tick -= OnObservationTick;
            observationTimer.Dispose();
            current?.Dispose();
            current = null;
            content.ContentChanged -= OnContentChanged;
            content.Dispose();
            manager.Dispose();
            // Any panel the manager has not already disposed is disposed here.
            foreach (DockPanel panel in panels.Values)
                if (!panel.IsDisposed) panel.Dispose();
            panels.Clear();
        }

        /// <summary>
        /// The handle a run uses to report progress. Its public updates go through Dispatch, so
        /// they run on the owner's UI thread and only while this is still the current run.
        /// </summary>
        private sealed class Presentation : IScriptRunPresentation, IDisposable
        {
            private readonly ScriptEditorRunPanes host;
            private SavedProgramRunDetails details;
            private Action stop;
            private readonly string runId;
            /// <summary>
            /// Once the run has an outcome or did not start, later SetState calls are ignored.
            /// </summary>
            private bool settled;
            private bool notStarted;
            private bool stopRequested;
            private ScriptRunState state = ScriptRunState.Starting;
            private string message = "";

            public bool IsDisposed { get; private set; }
            public event EventHandler Disposed;

            internal Presentation(ScriptEditorRunPanes host, SavedProgramRunDetails details, Action stop)
            {
                this.host = host;
                this.details = details;
                this.stop = stop;
                // The run id is captured so that SetOutcome can ignore outcomes that belong to
                // another run.
                runId = details.GetOutcome().RunId;
            }

            private bool IsCurrent =>
                !IsDisposed && !host.disposed && host.current == this &&
                !host.owner.IsDisposed && !host.owner.Disposing;

            private bool IsStoppable =>
                state == ScriptRunState.Starting || state == ScriptRunState.Running;

            private void Dispatch(Action action)
            {
                if (!IsCurrent) return;
                // BeginInvoke only queues the work, so IsCurrent is checked again when it runs,
                // because a newer run may have replaced this one. If the call fails with
                // InvalidOperationException, the update is dropped.
                if (host.owner.InvokeRequired)
                {
                    try
                    {
                        host.owner.BeginInvoke(new Action(() =>
                        {
                            if (IsCurrent) action();
                        }));
                    }
                    catch (InvalidOperationException) { }
                }
                else action();
            }

            public void SetState(ScriptRunState value, string text) => Dispatch(() =>
            {
                if (settled) return;
                state = value;
                message = text;
                // Reporting Stopping counts as a stop request, which disables Stop.
                if (value == ScriptRunState.Stopping) stopRequested = true;
                UpdateControls();
                host.content.Refresh();
            });

            public void SetOutcome(ScriptRunOutcome outcome)
            {
                if (outcome.RunId != runId) return;
                Dispatch(SetBoundOutcome);
            }

            /// <summary>
            /// Reads the outcome from the bound details rather than from the argument. details is
            /// null after Dispose, so nothing happens then.
            /// </summary>
            private void SetBoundOutcome()
            {
                if (details == null) return;
                ScriptRunOutcome outcome = details.GetOutcome();
                settled = true;
                notStarted = false;
                state = outcome.State;
                stop = null;
                message = outcome.CancellationRequested
                    ? "Cancellation was requested. " + state + " is the reported outcome."
                    : "Run finished.";
                UpdateControls();
                host.content.BindDetails(details);
                host.content.SetOutcome(outcome);
                // The timer is restarted so the panes keep refreshing after the run settles.
                host.observationTimer.Start();
            }

            /// <summary>
            /// A run that never started shows a null state with Stop disabled, and its content is
            /// replaced by the text.
            /// </summary>
            public void SetNotStarted(string text) => Dispatch(() =>
            {
                settled = notStarted = true;
                message = text;
                stop = null;
                host.observationTimer.Stop();
                host.content.Clear(text);
                host.updateControls(null, text, false);
            });

            /// <summary>
            /// Marks the run as settled and reports again. notStarted stays true, so the shown
            /// state remains null.
            /// </summary>
            public void AllowCloseAfterNotStarted() => Dispatch(() =>
            {
                settled = true;
                stop = null;
                UpdateControls();
            });

            internal void RequestStop()
            {
                // Called directly rather than through Dispatch. It acts at most once, only for the
                // current unsettled run in the Starting or Running state, and only if a stop
                // action exists.
                if (!IsCurrent || settled || stopRequested || stop == null || !IsStoppable) return;
                stopRequested = true;
                message = "Cancellation requested. Waiting for execution to settle.";
                UpdateControls();
                stop();
            }

            private void UpdateControls()
            {
                // The shown state is null if the run never started, Stopping while a stop request
                // is pending, and the stored state otherwise. Example: Running with a pending stop
                // request shows Stopping, and after a settled outcome the outcome's state is
                // shown.
                ScriptRunState? shown = notStarted
                    ? (ScriptRunState?)null
                    : (!settled && stopRequested ? ScriptRunState.Stopping : state);
                bool canStop = !settled && !stopRequested && stop != null && IsStoppable;
                host.updateControls(shown, message, canStop);
            }

            /// <summary>
            /// Clearing details and stop keeps queued callbacks from acting. The Disposed handlers
            /// run once and are then released.
            /// </summary>
            public void Dispose()
            {
                if (IsDisposed) return;
                IsDisposed = true;
                details = null;
                stop = null;
                Disposed?.Invoke(this, EventArgs.Empty);
                Disposed = null;
            }
        }
    }
}
