/*
 * Shows a dialog that lists UDF zones as checkable items and runs the flush sequences of the
 * checked zones as one background batch, with live progress and a closing summary. Init fills the
 * list from AssetService, and check changes keep the selection label and Run button current
 * through UpdateSelectionSummary. A run calls SetRunningState(true), hands the zones to
 * UDFBatchRunner.RunAsync on a worker task with a cancel delegate that reads m_cancelRequested,
 * and marshals progress back through Progress<T> before restoring the controls. A second, semantic
 * surface exposes the same selection, state and commands to callers without the mouse.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.UDF;

namespace CyneTra.AssetModule
{
    public class frmRunMultipleUDFZones : Form
    {
        public frmRunMultipleUDFZones()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called after construction and before the dialog is used. Returns false, leaving
        /// the list empty, when GetUDFFolders yields null. Zones are sorted case-insensitively in
        /// the current culture, blank names and names whose zone info is null are skipped, and
        /// every added zone starts checked.
        /// </summary>
        public bool Init()
        {
            listZones.Items.Clear();
            var zoneNames = AssetService.GetInstance().GetUDFFolders();
            if (zoneNames == null)
            {
                return false;
            }

            foreach (var zoneName in zoneNames.OrderBy(name => name, StringComparer.CurrentCultureIgnoreCase))
            {
                if (string.IsNullOrWhiteSpace(zoneName))
                {
                    continue;
                }

                var zoneInfo = AssetService.GetInstance().GetUDFZoneInfo(zoneName);
                if (zoneInfo == null)
                {
                    continue;
                }

                listZones.Items.Add(new ZoneListItem { Zone = zoneInfo }, true);
            }

            // Called directly because listZones_ItemCheck does nothing until the window handle
            // exists, which is usually the case while Init runs.
            UpdateSelectionSummary();
            return true;
        }

        private void btnSelectAll_Click(object sender, EventArgs e)
        {
            SetAllItemsChecked(true);
        }

        private void btnDeselectAll_Click(object sender, EventArgs e)
        {
            SetAllItemsChecked(false);
        }

        /// <summary>
        /// Each SetItemChecked raises ItemCheck and queues a deferred summary update, and the
        /// direct call afterwards refreshes the label at once.
        /// </summary>
        private void SetAllItemsChecked(bool isChecked)
        {
            for (int index = 0; index < listZones.Items.Count; index++)
            {
                listZones.SetItemChecked(index, isChecked);
            }

            UpdateSelectionSummary();
        }

        private void listZones_ItemCheck(object sender, ItemCheckEventArgs e)
        {
            // BeginInvoke needs a window handle, and ItemCheck fires before the new check state is
            // stored. Deferring the update lets CheckedItems reflect the change when
            // UpdateSelectionSummary reads it.
            if (!IsHandleCreated)
            {
                return;
            }

            BeginInvoke(new Action(UpdateSelectionSummary));
        }

        /// <summary>
        /// Counts checked zones and sums their sequences: with 5 zones listed and two checked
        /// holding 3 and 0 sequences, the label reads "2 of 5 zones selected; 3 sequences" and Run
        /// is enabled. Checking only the zero-sequence zone disables Run. While a run is active the
        /// button is left alone so it stays disabled.
        /// </summary>
        private void UpdateSelectionSummary()
        {
            var selectedItems = listZones.CheckedItems.Cast<ZoneListItem>().ToList();
            var sequenceCount = selectedItems.Sum(item => item.SequenceCount);
            lblSelectionSummary.Text = $"{selectedItems.Count} of {listZones.Items.Count} zones selected; {sequenceCount} sequences";
            if (!m_isRunning)
            {
                btnRun.Enabled = selectedItems.Count > 0 && sequenceCount > 0;
            }
        }

        /// <summary>
        /// Being async void, this handler catches the run's exceptions itself, so they never reach
        /// the message loop.
        /// </summary>
        private async void btnRun_Click(object sender, EventArgs e)
        {
            var selectedItems = listZones.CheckedItems.Cast<ZoneListItem>().ToList();
            var sequenceCount = selectedItems.Sum(item => item.SequenceCount);
            if (selectedItems.Count < 1)
            {
                ServiceModule.ShowMsg("No UDF zones have been selected.", MessageCategory.Info);
                return;
            }

            if (sequenceCount < 1)
            {
                ServiceModule.ShowMsg("The selected UDF zones do not contain any flush sequences.", MessageCategory.Info);
                return;
            }

            var confirmation = MessageBox.Show(
                $"Run {sequenceCount} flush sequences in {selectedItems.Count} selected zones?",
                "UDF Batch Run",
                MessageBoxButtons.YesNo,
                MessageBoxIcon.Question);
            if (confirmation != DialogResult.Yes)
            {
                return;
            }

            // Locks the list, selection buttons and Close before work starts, and enables Stop.
            SetRunningState(true);
            // Cleared so that a Stop from an earlier run does not end this one at once.
            m_cancelRequested = false;
            progressRun.Value = 0;

            try
            {
                var model = AssetService.GetInstance().GetUDFAssetModelInfo() ?? new UDFAssetModelInfo();
                var options = new UDFBatchRunOptions
                {
                    ApplyColorMap = false,
                    PersistResults = true,
                    PersistAssetModel = true,
                    ContinueOnError = true
                };

                // Created on the UI thread, so UpdateRunProgress runs there even though reports
                // come from the worker. The cast is needed because Report is an explicit
                // IProgress<T> implementation.
                var uiProgress = new Progress<UDFBatchRunProgress>(UpdateRunProgress);
                var zones = selectedItems.Select(item => item.Zone).ToList();
                // Task.Run keeps the runner off the UI thread, and the cancel lambda is polled by
                // the runner to read the latest flag value.
                var result = await Task.Run(() => UDFBatchRunner.RunAsync(
                    zones,
                    model,
                    options,
                    () => m_cancelRequested,
                    progress => ((IProgress<UDFBatchRunProgress>)uiProgress).Report(progress)));

                // On cancellation the bar keeps its last reported value rather than jumping to
                // 100.
                if (!result.Cancelled)
                {
                    progressRun.Value = 100;
                    lblRunStatus.Text = "Batch run completed.";
                }
                else
                {
                    lblRunStatus.Text = "Batch run stopped after the current sequence.";
                }

                // Set even after a stop, because the options ask the runner to persist results and
                // the asset model for the sequences it did run.
                AssetService.GetInstance().IsDigitalTwinDirty = true;
                Logger.AddLog(LogArea.Asset, LogAction.Run, "UDF", string.Empty, $"Batch run UDF zones. {result.SucceededSequences} succeeded, {result.FailedSequences} failed.");
                ShowRunSummary(result);
            }
            catch (Exception ex)
            {
                // The finally block still restores the controls, so the dialog can be used again
                // after a failure.
                lblRunStatus.Text = "Batch run failed.";
                ServiceModule.ShowMsg("UDF batch run failed: " + ex.Message, MessageCategory.Error);
            }
            finally
            {
                SetRunningState(false);
            }
        }

        private void UpdateRunProgress(UDFBatchRunProgress progress)
        {
            // ProgressBar.Value throws outside its 0–100 range, so the percentage is clamped: 105
            // becomes 100 and -3 becomes 0.
            progressRun.Value = Math.Max(0, Math.Min(100, progress.PercentComplete));
            lblRunStatus.Text = $"Zone: {progress.ZoneName}    Sequence: {progress.SequenceName}    {progress.CompletedSequences}/{progress.TotalSequences}";
        }

        private void ShowRunSummary(UDFBatchRunResult result)
        {
            ServiceModule.ShowMsg(BuildRunSummary(result), GetRunSummaryCategory(result));
        }

        /// <summary>
        /// Successful counts exclude warnings and never go below zero: 8 succeeded with 3 warnings
        /// shows Successful 5 and Warnings 3. At most 10 issues are listed, so 13 failures show ten
        /// lines plus "...and 3 more". TrimEnd drops the trailing line break left by AppendLine.
        /// </summary>
        internal static string BuildRunSummary(UDFBatchRunResult result)
        {
            var summary = new System.Text.StringBuilder();
            summary.AppendLine(result.Cancelled
                ? "The UDF batch run was stopped."
                : "The UDF batch run completed.");
            summary.AppendLine();
            summary.AppendLine($"Zones completed: {result.CompletedZones} of {result.TotalZones}");
            summary.AppendLine($"Sequences completed: {result.CompletedSequences} of {result.TotalSequences}");
            summary.AppendLine($"Successful: {Math.Max(0, result.SucceededSequences - result.WarningSequences)}");
            summary.AppendLine($"Warnings: {result.WarningSequences}");
            summary.AppendLine($"Failed: {result.FailedSequences}");
            if (result.SkippedZones > 0)
            {
                summary.AppendLine($"Zones without sequences: {result.SkippedZones}");
            }

            if (result.Failures.Count > 0)
            {
                summary.AppendLine();
                summary.AppendLine("Issues:");
                foreach (var failure in result.Failures.Take(10))
                {
                    summary.AppendLine($"- {failure.ZoneName} / {failure.SequenceName}: {failure.Message}");
                }

                if (result.Failures.Count > 10)
                {
                    summary.AppendLine($"- ...and {result.Failures.Count - 10} more.");
                }
            }

            return summary.ToString().TrimEnd();
        }

        /// <summary>
        /// A stopped run or any recorded failure raises the message to Caution, otherwise it is
        /// Info.
        /// </summary>
        internal static MessageCategory GetRunSummaryCategory(UDFBatchRunResult result)
        {
            return result.Cancelled || result.Failures.Count > 0
                ? MessageCategory.Caution
                : MessageCategory.Info;
        }

        /// <summary>
        /// Only raises the flag, and the runner notices it through the cancel delegate. The button
        /// is disabled so the request is not repeated.
        /// </summary>
        private void btnCancelRun_Click(object sender, EventArgs e)
        {
            m_cancelRequested = true;
            btnCancelRun.Enabled = false;
            lblRunStatus.Text = "Stopping after the current sequence...";
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            Close();
        }

        /// <summary>
        /// m_isRunning is set first because UpdateSelectionSummary skips the Run button while it is
        /// true. When the run ends, the coarse check-count rule here is then refined by the
        /// summary's sequence-count rule.
        /// </summary>
        private void SetRunningState(bool isRunning)
        {
            m_isRunning = isRunning;
            listZones.Enabled = !isRunning;
            btnSelectAll.Enabled = !isRunning;
            btnDeselectAll.Enabled = !isRunning;
            btnRun.Enabled = !isRunning && listZones.CheckedItems.Count > 0;
            btnClose.Enabled = !isRunning;
            btnCancelRun.Enabled = isRunning;
            if (!isRunning)
            {
                UpdateSelectionSummary();
            }
        }

        /// <summary>
        /// While a run is active the close is refused and turned into a stop request, so the dialog
        /// must be closed again once the run finishes. This also applies to the semantic "close"
        /// command.
        /// </summary>
        private void frmRunMultipleUDFZones_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!m_isRunning)
            {
                return;
            }

            e.Cancel = true;
            m_cancelRequested = true;
            btnCancelRun.Enabled = false;
            lblRunStatus.Text = "Stopping after the current sequence...";
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }

            base.Dispose(disposing);
        }

        #region Windows Form Designer generated code

        /// <summary>
        /// Required method for Designer support - do not modify
        /// the contents of this method with the code editor.
        /// </summary>
        private void InitializeComponent()
        {
            this.lblInstructions = new System.Windows.Forms.Label();
            this.listZones = new System.Windows.Forms.CheckedListBox();
            this.btnSelectAll = new System.Windows.Forms.Button();
            this.btnDeselectAll = new System.Windows.Forms.Button();
            this.lblSelectionSummary = new System.Windows.Forms.Label();
            this.lblRunStatus = new System.Windows.Forms.Label();
            this.progressRun = new System.Windows.Forms.ProgressBar();
            this.btnRun = new System.Windows.Forms.Button();
            this.btnCancelRun = new System.Windows.Forms.Button();
            this.btnClose = new System.Windows.Forms.Button();
            this.SuspendLayout();
            // 
            // lblInstructions
            // 
            this.lblInstructions.AutoSize = true;
            this.lblInstructions.Location = new System.Drawing.Point(12, 12);
            this.lblInstructions.Name = "lblInstructions";
            this.lblInstructions.Size = new System.Drawing.Size(320, 20);
            this.lblInstructions.TabIndex = 0;
            this.lblInstructions.Text = "Select the UDF zones to include in the batch run.";
            // 
            // listZones
            // 
            this.listZones.CheckOnClick = true;
            this.listZones.FormattingEnabled = true;
            this.listZones.IntegralHeight = false;
            this.listZones.Location = new System.Drawing.Point(12, 40);
            this.listZones.Name = "listZones";
            this.listZones.Size = new System.Drawing.Size(536, 276);
            this.listZones.TabIndex = 1;
            this.listZones.ItemCheck += new System.Windows.Forms.ItemCheckEventHandler(this.listZones_ItemCheck);
            //
            // btnSelectAll
            // 
            this.btnSelectAll.Location = new System.Drawing.Point(12, 326);
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Size = new System.Drawing.Size(94, 29);
            this.btnSelectAll.TabIndex = 2;
            this.btnSelectAll.Text = "Select All";
            this.btnSelectAll.UseVisualStyleBackColor = true;
            this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // btnDeselectAll
            // 
            this.btnDeselectAll.Location = new System.Drawing.Point(112, 326);
            this.btnDeselectAll.Name = "btnDeselectAll";
            this.btnDeselectAll.Size = new System.Drawing.Size(104, 29);
            this.btnDeselectAll.TabIndex = 3;
            this.btnDeselectAll.Text = "Deselect All";
            this.btnDeselectAll.UseVisualStyleBackColor = true;
            this.btnDeselectAll.Click += new System.EventHandler(this.btnDeselectAll_Click);
            //
            // lblSelectionSummary
            //
            this.lblSelectionSummary.Location = new System.Drawing.Point(224, 331);
            this.lblSelectionSummary.Name = "lblSelectionSummary";
            this.lblSelectionSummary.Size = new System.Drawing.Size(324, 20);
            this.lblSelectionSummary.TabIndex = 4;
            this.lblSelectionSummary.Text = "0 zones selected; 0 sequences";
            this.lblSelectionSummary.TextAlign = System.Drawing.ContentAlignment.MiddleRight;
            // 
            // lblRunStatus
            // 
            this.lblRunStatus.AutoEllipsis = true;
            this.lblRunStatus.Location = new System.Drawing.Point(12, 370);
            this.lblRunStatus.Name = "lblRunStatus";
            this.lblRunStatus.Size = new System.Drawing.Size(536, 20);
            this.lblRunStatus.TabIndex = 5;
            this.lblRunStatus.Text = "Ready.";
            // 
            // progressRun
            // 
            this.progressRun.Location = new System.Drawing.Point(12, 395);
            this.progressRun.Name = "progressRun";
            this.progressRun.Size = new System.Drawing.Size(536, 24);
            this.progressRun.TabIndex = 6;
            // 
            // btnRun
            // 
            this.btnRun.Location = new System.Drawing.Point(12, 435);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(154, 32);
            this.btnRun.TabIndex = 7;
            this.btnRun.Text = "Run Selected Zones";
            this.btnRun.UseVisualStyleBackColor = true;
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // btnCancelRun
            // 
            this.btnCancelRun.Enabled = false;
            this.btnCancelRun.Location = new System.Drawing.Point(172, 435);
            this.btnCancelRun.Name = "btnCancelRun";
            this.btnCancelRun.Size = new System.Drawing.Size(94, 32);
            this.btnCancelRun.TabIndex = 8;
            this.btnCancelRun.Text = "Stop";
            this.btnCancelRun.UseVisualStyleBackColor = true;
            this.btnCancelRun.Click += new System.EventHandler(this.btnCancelRun_Click);
            // 
            // btnClose
            // 
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(454, 435);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(94, 32);
            this.btnClose.TabIndex = 9;
            this.btnClose.Text = "Close";
            this.btnClose.UseVisualStyleBackColor = true;
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // frmRunMultipleUDFZones
            // 
            this.AcceptButton = this.btnRun;
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.CancelButton = this.btnClose;
            this.ClientSize = new System.Drawing.Size(560, 479);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnCancelRun);
            this.Controls.Add(this.btnRun);
            this.Controls.Add(this.progressRun);
            this.Controls.Add(this.lblRunStatus);
            this.Controls.Add(this.lblSelectionSummary);
            this.Controls.Add(this.btnDeselectAll);
            this.Controls.Add(this.btnSelectAll);
            this.Controls.Add(this.listZones);
            this.Controls.Add(this.lblInstructions);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmRunMultipleUDFZones";
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "UDF Batch Run";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmRunMultipleUDFZones_FormClosing);
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        #endregion

        /// <summary>
        /// Wraps a zone so the CheckedListBox shows ToString, e.g. "North (1 sequence)" or "South
        /// (4 sequences)". A zone with null Sequences counts as 0.
        /// </summary>
        private sealed class ZoneListItem
        {
            public UDFZoneInfo Zone { get; init; } = new();

            public int SequenceCount => Zone.Sequences?.Count ?? 0;

            public override string ToString()
            {
                var sequenceLabel = SequenceCount == 1 ? "sequence" : "sequences";
                return $"{Zone.Name} ({SequenceCount} {sequenceLabel})";
            }
        }

        /// <summary>
        /// Builds a fresh snapshot on each call. Per-zone selection is read by list index, and
        /// sequence names are sorted by Order. lastRun stays null until RunSemanticAsync has
        /// finished, because the button path does not store its result.
        /// </summary>
        public IReadOnlyDictionary<string, object> ReadSemanticState()
        {
            var selectedItems = listZones.CheckedItems.Cast<ZoneListItem>().ToList();
            return new Dictionary<string, object>(StringComparer.Ordinal)
            {
                ["title"] = Text,
                ["surfaceKind"] = "udfBatchRun",
                ["dataPath"] = AssetService.GetInstance().GetUDFDataPath(false),
                ["isRunning"] = m_isRunning,
                ["selectedZones"] = selectedItems.Select(item => item.Zone.Name ?? string.Empty).ToArray(),
                ["selectedZoneCount"] = selectedItems.Count,
                ["selectedSequenceCount"] = selectedItems.Sum(item => item.SequenceCount),
                ["selectionSummary"] = lblSelectionSummary.Text,
                ["runStatus"] = lblRunStatus.Text,
                ["progressPercent"] = progressRun.Value,
                ["zones"] = listZones.Items.Cast<ZoneListItem>().Select((item, index) => new
                {
                    name = item.Zone.Name,
                    sequenceCount = item.SequenceCount,
                    sequences = item.Zone.Sequences?.OrderBy(sequence => sequence.Order).Select(sequence => sequence.Name ?? string.Empty).ToArray() ?? Array.Empty<string>(),
                    selected = listZones.GetItemChecked(index)
                }).Cast<object>().ToArray(),
                ["lastRun"] = m_semanticLastRunResult is null ? null : new
                {
                    totalZones = m_semanticLastRunResult.TotalZones,
                    totalSequences = m_semanticLastRunResult.TotalSequences,
                    completedZones = m_semanticLastRunResult.CompletedZones,
                    completedSequences = m_semanticLastRunResult.CompletedSequences,
                    succeededSequences = m_semanticLastRunResult.SucceededSequences,
                    warningSequences = m_semanticLastRunResult.WarningSequences,
                    failedSequences = m_semanticLastRunResult.FailedSequences,
                    skippedZones = m_semanticLastRunResult.SkippedZones,
                    cancelled = m_semanticLastRunResult.Cancelled,
                    failures = m_semanticLastRunResult.Failures.Select(item => new { zone = item.ZoneName, sequence = item.SequenceName, message = item.Message }).ToArray()
                }
            };
        }

        /// <summary>
        /// Only "selectedZones" is settable. Each listed zone is checked exactly when its name,
        /// with null treated as empty, is in the converted set, and names that match no zone are
        /// ignored.
        /// </summary>
        public Task SetSemanticValueAsync(string elementId, object value)
        {
            if (!string.Equals(elementId, "selectedZones", StringComparison.Ordinal)) throw new InvalidOperationException($"Unknown UDF batch-run element '{elementId}'.");
            var selected = WaterUdfSemanticInput.ToStringSet(value);
            for (var index = 0; index < listZones.Items.Count; index += 1)
            {
                var item = (ZoneListItem)listZones.Items[index];
                listZones.SetItemChecked(index, selected.Contains(item.Zone.Name ?? string.Empty));
            }
            UpdateSelectionSummary();
            return Task.CompletedTask;
        }

        /// <summary>
        /// "cancelRun" only raises the flag and leaves the Stop button and status text unchanged.
        /// "run" is awaited, so the call completes when the batch does.
        /// </summary>
        public async Task InvokeSemanticCommandAsync(string elementId)
        {
            switch (elementId)
            {
                case "run": await RunSemanticAsync(); break;
                case "cancelRun": m_cancelRequested = true; break;
                case "selectAll": SetAllItemsChecked(true); break;
                case "deselectAll": SetAllItemsChecked(false); break;
                case "close": Close(); break;
                default: throw new InvalidOperationException($"Unknown UDF batch-run command '{elementId}'.");
            }
        }

        /// <summary>
        /// Mirrors btnRun_Click but asks for no confirmation, throws instead of showing messages,
        /// and neither logs nor shows a summary. Errors from the runner reach the caller after the
        /// finally block restores the controls.
        /// </summary>
        private async Task RunSemanticAsync()
        {
            if (m_isRunning) throw new InvalidOperationException("The UDF batch run is already active.");
            var selectedItems = listZones.CheckedItems.Cast<ZoneListItem>().ToList();
            var sequenceCount = selectedItems.Sum(item => item.SequenceCount);
            if (selectedItems.Count == 0) throw new InvalidOperationException("No UDF zones have been selected.");
            if (sequenceCount == 0) throw new InvalidOperationException("The selected UDF zones do not contain any flush sequences.");
            SetRunningState(true);
            m_cancelRequested = false;
            progressRun.Value = 0;
            try
            {
                var model = AssetService.GetInstance().GetUDFAssetModelInfo() ?? new UDFAssetModelInfo();
                var options = new UDFBatchRunOptions { ApplyColorMap = false, PersistResults = true, PersistAssetModel = true, ContinueOnError = true };
                var uiProgress = new Progress<UDFBatchRunProgress>(UpdateRunProgress);
                m_semanticLastRunResult = await Task.Run(() => UDFBatchRunner.RunAsync(selectedItems.Select(item => item.Zone).ToList(), model, options, () => m_cancelRequested, progress => ((IProgress<UDFBatchRunProgress>)uiProgress).Report(progress)));
                // A stopped run keeps its last progress value, and a completed run fills the bar.
                progressRun.Value = m_semanticLastRunResult.Cancelled ? progressRun.Value : 100;
                lblRunStatus.Text = m_semanticLastRunResult.Cancelled ? "Batch run stopped after the current sequence." : "Batch run completed.";
                AssetService.GetInstance().IsDigitalTwinDirty = true;
            }
            finally { SetRunningState(false); }
        }

        /// <summary>
        /// Volatile because the UI thread writes it while the worker reads it through the cancel
        /// delegate.
        /// </summary>
        private volatile bool m_cancelRequested;
        /// <summary>
        /// Read and written only on the UI thread, and it gates Run enabling and form closing.
        /// </summary>
        private bool m_isRunning;
        /// <summary>
        /// Assigned only by RunSemanticAsync and read by ReadSemanticState.
        /// </summary>
        private UDFBatchRunResult m_semanticLastRunResult;
        private System.ComponentModel.IContainer components = null;
        private Label lblInstructions;
        private CheckedListBox listZones;
        private Button btnSelectAll;
        private Button btnDeselectAll;
        private Label lblSelectionSummary;
        private Label lblRunStatus;
        private ProgressBar progressRun;
        private Button btnRun;
        private Button btnCancelRun;
        private Button btnClose;
    }
}
