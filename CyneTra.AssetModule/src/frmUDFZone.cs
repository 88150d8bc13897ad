/*
 * Edits the ordered sequence list of one UDF zone in a DevExpress grid bound to a private copy of
 * the zone, and runs those sequences singly or as a batch and colors the map with their results.
 * Until Init succeeds, m_pUDFZoneInfo is null and most toolbar handlers return at once. Edits,
 * options changes, deletes and runs set m_bDirty. FormClosing reads that flag to offer writing the
 * zone and every sequence that holds results to the database. The semantic methods at the end read
 * and drive the same zone copy, grid focus and close prompt from outside the form, and run the
 * batch without the progress window.
 */
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;
using DevExpress.Utils;
using DevExpress.XtraCharts;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraLayout;
using DevExpress.XtraLayout.Utils;
using DevExpress.XtraTab;
using DevExpress.XtraWizard;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.UDF;
using CyneTra.Core.Water;
using TelraTec.Model;
using MaxRev.Gdal.Core;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO.Compression;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using UIArmorCore;
using UIArmorDDM;

namespace CyneTra.AssetModule
{
    public class frmUDFZone : Form
    {
        /// <summary>
        /// Deep copy of the zone given to Init. The grid binds straight to its Sequences list, so
        /// grid edits, appends and deletes change this copy and not the caller's object; the
        /// database sees it only through the closing save.
        /// </summary>
        public UDFZoneInfo m_pUDFZoneInfo;
        /// <summary>
        /// Name of the focused sequence as last captured by SaveData; Init leaves it unset even
        /// when sActiveSeq is given.
        /// </summary>
        public string m_sActiveSeq;

        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnRun;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnZoom;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.ToolStripButton btnClear;
        private System.Windows.Forms.ToolStripButton btnDelete;
        private DevExpress.XtraGrid.GridControl grid;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewReport;
        private System.Windows.Forms.ToolStripButton btnMap;
        private System.Windows.Forms.ToolStripButton btnSelectAll;
        private System.Windows.Forms.ToolStripButton btnDeselectAll;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btnResetMap;
        private System.Windows.Forms.ToolStripButton btnAdd;
        private System.Windows.Forms.ToolStripButton btnEdit;
        private System.Windows.Forms.ToolStripButton btnRunAll;
        private System.Windows.Forms.ToolStripButton btnInsert;

        /// <summary>
        /// Unsaved-change flag read by FormClosing; a successful sequence edit in Append, Insert or
        /// Edit sets it back to false.
        /// </summary>
        private bool m_bDirty = false;
        /// <summary>
        /// Becomes true only after the closing save has written the zone and all sequence results
        /// without a failure.
        /// </summary>
        public bool m_bOK = false;

        /// <summary>
        /// Answer to the save prompt preset by the closeYes, closeNo and closeCancel commands;
        /// FormClosing uses it once instead of the message box.
        /// </summary>
        private DialogResult? m_semanticCloseDecision;
        /// <summary>
        /// Result of the most recent RunAllSemanticAsync; stays null until one completes, and the
        /// progress-window path never sets it.
        /// </summary>
        private UDFBatchRunResult m_semanticLastRunResult;
        /// <summary>
        /// Blocks a second semantic Run All while one is awaiting; RunAllSemanticAsync clears it in
        /// its finally block.
        /// </summary>
        private bool m_semanticRunInProgress;
        /// <summary>
        /// Sequence chosen through SelectSemanticSequence; ResolveSemanticSelectedSequence prefers
        /// it over the grid's focused row.
        /// </summary>
        private string m_semanticSelectedSequenceName;

        private System.ComponentModel.IContainer components = null;

        public frmUDFZone()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Returns false, leaving the form unbound, when no asset registry is loaded or the zone
        /// copy comes back null. Otherwise it binds the grid and focuses sActiveSeq if that
        /// sequence exists.
        /// </summary>
        public bool Init(UDFZoneInfo pZoneInfo, string sActiveSeq)
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if(pAssetRegInfo == null)
                return false;

            // The JSON round trip makes an independent copy, so cancelling the form leaves the
            // caller's zone untouched.
            this.m_pUDFZoneInfo = JsonConvert.DeserializeObject<UDFZoneInfo>(JsonConvert.SerializeObject(pZoneInfo));
            if(this.m_pUDFZoneInfo == null)
                return false;

            int iCount = 0;
            if(this.m_pUDFZoneInfo.Sequences != null)
                iCount = this.m_pUDFZoneInfo.Sequences.Count;

            // When Sequences is null the grid is bound to null and shows no rows.
            grid.DataSource = m_pUDFZoneInfo.Sequences;
            grid.ForceInitialize();

            gridViewReport.OptionsCustomization.AllowSort = false;
            gridViewReport.OptionsSelection.MultiSelect = true;
            gridViewReport.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            // Hooks each editor as it opens so that value changes are committed while editing
            // rather than only when the cell is left.
            gridViewReport.ShownEditor += GridView_ShownEditor;

            // Any failure while locating the row is swallowed and the grid keeps its default
            // focus.
            if(iCount > 0 && !string.IsNullOrEmpty(sActiveSeq))
            {
                try
                {
                    int rowHandle = gridViewReport.LocateByValue("Name", sActiveSeq);
                    if(rowHandle >= 0)
                    {
                        gridViewReport.FocusedRowHandle = rowHandle;
                        gridViewReport.MakeRowVisible(gridViewReport.FocusedRowHandle);
                    }
                }
                catch (Exception)
                {
                }
            }

            this.Text = "Flush Zone - " + m_pUDFZoneInfo.Name;
            // Starts clean so closing without changes skips the save prompt.
            this.m_bDirty = false;
            return true;
        }

        private void GridView_ShownEditor(object sender, System.EventArgs e)
        {
            // Adds a handler to whichever editor the grid has just opened.
            gridViewReport.ActiveEditor.EditValueChanged += ActiveEditor_EditValueChanged;
        }

        private void ActiveEditor_EditValueChanged(object sender, System.EventArgs e)
        {
            // Posts the editor value into the bound row as soon as it changes. This raises
            // CellValueChanged, which marks the form dirty.
            if(this.gridViewReport.PostEditor())
                this.gridViewReport.UpdateCurrentRow();
        }

        /// <summary>
        /// Despite its name, this only records the focused sequence's name in m_sActiveSeq. Every
        /// path returns true, so the callers' checks on its result never stop them.
        /// </summary>
        private bool SaveData()
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if(this.m_pUDFZoneInfo == null || this.m_pUDFZoneInfo.Sequences == null)
                return true;

            if(this.gridViewReport.GetFocusedRow() != null)
            {
                UDFSequenceInfo pSeqInfo = (UDFSequenceInfo)this.gridViewReport.GetFocusedRow();
                this.m_sActiveSeq = pSeqInfo.Name;
            }

            return true;
        }

        /// <summary>
        /// Runs the focused sequence and then loads its GIS data. The form is marked dirty before
        /// the run so that its results are offered for saving on close.
        /// </summary>
        private async void btnRun_Click(object sender, EventArgs e)
        {
            if(m_pUDFZoneInfo == null || m_pUDFZoneInfo.Sequences == null)
                return;

            if(this.gridViewReport.GetFocusedRow() == null)
                return;

            UDFSequenceInfo pRec = (UDFSequenceInfo)this.gridViewReport.GetFocusedRow();
            if(pRec == null)
                return;

            if(!this.SaveData())
                return;

            this.m_bDirty = true;

            UDFAssetModelInfo pUDFModel = CyneTra.Application.AssetService.GetInstance().GetUDFAssetModelInfo();
            if(pUDFModel == null)
                pUDFModel = new UDFAssetModelInfo();

            Cursor.Current = Cursors.WaitCursor;
            // A failed run only resets the cursor early. The asset model save and the grid refresh
            // below still happen.
            if(!await this.RunSequenceAsync(m_pUDFZoneInfo, pRec, pUDFModel))
            {
                Cursor.Current = Cursors.Default;
            }

            // The run may have changed the shared asset model; it is written back only when it
            // reports itself dirty.
            if(pUDFModel.Dirty)
            {
                AssetService.GetInstance().SaveUDFAssetModelInfo(pUDFModel);
            }

            this.gridViewReport.RefreshData();

            Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Starts Run All through the progress window, whose BackgroundWorker executes DoWorkRun.
        /// The status info is published to ModelService before the window is shown. If the progress
        /// window's Init fails, the method returns before the toolbar is disabled.
        /// </summary>
        private void btnRunAll_Click(object sender, EventArgs e)
        {
            if(m_pUDFZoneInfo == null || m_pUDFZoneInfo.Sequences == null || m_pUDFZoneInfo.Sequences.Count < 1)
                return;

            if(!this.SaveData())
                return;

            this.m_bDirty = true;

            ProgressStatusInfo pStatusInfo = new ProgressStatusInfo("Run Status");
            frmCreateProgressStatus pProgressStatus = new frmCreateProgressStatus();
            pProgressStatus.BackgroundWorker.DoWork += this.DoWorkRun;

            if(!pProgressStatus.Init(pStatusInfo, true))
                return;

            ModelService.GetInstance().ProgressStatusInfo = pStatusInfo;
            // The toolbar stays disabled until DoWorkRun finishes, so the sequence list cannot
            // change and no second run can start while the worker iterates it.
            this.toolStrip1.Enabled = false;
            pProgressStatus.Show();
        }

        /// <summary>
        /// Loads GIS data for the sequence only when the run itself succeeded; otherwise it returns
        /// false without touching the GIS data.
        /// </summary>
        private async Task<bool> RunSequenceAsync(CyneTra.Core.UDF.UDFZoneInfo pZoneInfo, CyneTra.Core.UDF.UDFSequenceInfo pSeqInfo, CyneTra.Core.UDF.UDFAssetModelInfo pUDFModelInfo)
        {
            if(!await UDFUtl.RunSequenceAsync(pZoneInfo, pSeqInfo, pUDFModelInfo))
            {
                return false;
            }

            await UDFUtl.PopulateSequenceGISData(pZoneInfo, pSeqInfo, false);
            return true;
        }

        /// <summary>
        /// Wraps the single zone in a one-element array for UDFBatchRunner. The runner applies the
        /// color map and continues past errors, but persists neither results nor the asset model;
        /// callers save the model themselves. When pStatusInfo or its Worker is null, as on the
        /// semantic path, cancellation never fires and progress is not reported.
        /// </summary>
        private Task<UDFBatchRunResult> BatchRunSequenceAsync(CyneTra.Core.UDF.UDFZoneInfo pZoneInfo, CyneTra.Core.UDF.UDFAssetModelInfo pUDFModelInfo, CyneTra.Core.Info.ProgressStatusInfo pStatusInfo = null)
        {
            var pOptions = new UDFBatchRunOptions
            {
                ApplyColorMap = true,
                PersistResults = false,
                PersistAssetModel = false,
                ContinueOnError = true
            };

            return UDFBatchRunner.RunAsync(
                new CyneTra.Core.UDF.UDFZoneInfo[] { pZoneInfo },
                pUDFModelInfo,
                pOptions,
                () => pStatusInfo?.Worker?.CancellationPending == true,
                pProgress =>
                {
                    if(pStatusInfo?.Worker == null)
                        return;

                    pStatusInfo.Status = pProgress.ZoneName + " / " + pProgress.SequenceName;
                    // Only a higher percentage is forwarded, so the reported progress never moves
                    // backwards. For example, after 40 is reported, a later 35 updates only the
                    // status text.
                    if(pProgress.PercentComplete > pStatusInfo.HighestPercentageReached)
                    {
                        pStatusInfo.HighestPercentageReached = pProgress.PercentComplete;
                        pStatusInfo.Worker.ReportProgress(pProgress.PercentComplete);
                    }
                });
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread. It stores the worker and its event args on the
        /// singleton progress window's status info, so the callbacks in BatchRunSequenceAsync can
        /// report progress and check for cancellation through them.
        /// </summary>
        private void DoWorkRun(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker pWorker = sender as BackgroundWorker;
            if(pWorker != null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.Worker = pWorker;
                frmCreateProgressStatus.GetInstance().StatusInfo.WorkEventArgs = e;

                string sMsg = "Simulating flush sequences ...";
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = sMsg;
            }

            try
            {
                UDFAssetModelInfo pUDFModel = AssetService.GetInstance().GetUDFAssetModelInfo();
                if(pUDFModel == null)
                    pUDFModel = new UDFAssetModelInfo();

                // Blocks the worker thread until the batch finishes. GetResult rethrows the
                // batch's exception unwrapped into the catch below.
                var result = this.BatchRunSequenceAsync(m_pUDFZoneInfo, pUDFModel, frmCreateProgressStatus.GetInstance().StatusInfo).GetAwaiter().GetResult();
                if(result.Cancelled)
                {
                    // Setting e.Cancel makes the BackgroundWorker report the run as cancelled when
                    // it completes.
                    e.Cancel = true;
                }

                // The model is saved only when no sequence failed. For example, one failed
                // sequence out of five leaves the model changes unsaved.
                if(result.FailedSequences == 0 && pUDFModel.Dirty)
                {
                    AssetService.GetInstance().SaveUDFAssetModelInfo(pUDFModel);
                }

                // The grid must be refreshed on the UI thread, reached here through the WPF
                // application dispatcher.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    this.gridViewReport.RefreshData();
                });
            }
            catch (Exception exp)
            {
                ServiceModule.ShowMsg(exp.Message, MessageCategory.ERROR);
            }

            // Clears the published status info whether the run succeeded, failed or threw.
            ModelService.GetInstance().ProgressStatusInfo = null;

            // Re-enables the toolbar on the form's own thread. If the form has already been closed
            // or disposed, this step is skipped.
            if(this.IsHandleCreated && !this.IsDisposed)
                this.BeginInvoke(new Action(() => this.toolStrip1.Enabled = true));
        }

        /// <summary>
        /// Replaces the zone with the object returned by the options dialog. The form is marked
        /// dirty only when the JSON before and after differ, so opening and confirming the dialog
        /// without changes leaves the flag alone.
        /// </summary>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            string sOrg = JsonConvert.SerializeObject(m_pUDFZoneInfo);

            frmUDFZoneOptions dlg = new frmUDFZoneOptions();
            if(!dlg.Init(this.m_pUDFZoneInfo))
                return;

            dlg.ShowDialog(this);
            if(!dlg.m_bOK)
                return;

            this.m_pUDFZoneInfo = dlg.m_pUDFZoneInfo;

            string sNew = JsonConvert.SerializeObject(m_pUDFZoneInfo);

            if(!string.Equals(sOrg, sNew))
            {
                this.m_bDirty = true;
            }
        }

        private async void btnZoom_Click(object sender, EventArgs e)
        {
            if(this.gridViewReport.GetFocusedRow() == null)
                return;

            // Zooms only when the focused row is a UDFSequenceInfo.
            if(!(this.gridViewReport.GetFocusedRow() is UDFSequenceInfo pRec))
                return;

            UDFMapping.ZoomSequence(pRec, false);
        }

        private void btnClear_Click(object sender, EventArgs e)
        {
            if(this.m_pUDFZoneInfo == null || m_pUDFZoneInfo.Sequences == null)
                return;

            // Only Yes clears; No and Cancel both leave the list as it is.
            DialogResult rv = MessageBox.Show("Do you want to clear all sequence data?", "UDF", MessageBoxButtons.YesNoCancel);
            if(rv != DialogResult.Yes) return;

            this.m_pUDFZoneInfo.Sequences.Clear();
            // RefreshDataSource is needed because the bound list was changed directly, not through
            // the grid.
            this.grid.RefreshDataSource();
            this.m_bDirty = true;
        }

        private void btnDelete_Click(object sender, EventArgs e)
        {
            if(this.m_pUDFZoneInfo == null || m_pUDFZoneInfo.Sequences == null)
                return;

            if(this.gridViewReport.GetFocusedRow() == null)
                return;

            // Only Yes deletes; No and Cancel both abort.
            DialogResult rv = MessageBox.Show("Do you want to remove the selected sequence?", "UDF", MessageBoxButtons.YesNoCancel);
            if(rv != DialogResult.Yes) return;

            UDFSequenceInfo pRec = (UDFSequenceInfo)this.gridViewReport.GetFocusedRow();
            m_pUDFZoneInfo.Sequences.Remove(pRec);
            // Reapplies sequence ordering after the removal, before the grid refresh shows the
            // remaining rows.
            m_pUDFZoneInfo.SetSequenceOrder();
            this.gridViewReport.RefreshData();

            this.m_bDirty = true;
        }

        private void btnGraph_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Prompts only when dirty. Yes writes the zone and then each sequence that holds results;
        /// any failed write cancels the close and leaves m_bDirty set. No closes without saving,
        /// and Cancel keeps the form open.
        /// </summary>
        private void frmPressureZoneAnalysis_FormClosing(object sender, FormClosingEventArgs e)
        {
            if(!this.m_bDirty)
                return;

            DialogResult rv = m_semanticCloseDecision
                ?? MessageBox.Show("Do you want to save changes of the UDF Zone data?", "UDF", MessageBoxButtons.YesNoCancel);
            // Clears the preset answer so that a later close falls back to the message box.
            m_semanticCloseDecision = null;
            if(rv == DialogResult.Yes)
            {
                if(this.SaveData() == false)
                {
                    e.Cancel = true;
                }
                else if(CyneTra.Application.AssetService.GetInstance().SaveUDFZoneInfoToDB(this.m_pUDFZoneInfo) == false)
                {
                    e.Cancel = true;
                }
                else
                {
                    foreach(CyneTra.Core.UDF.UDFSequenceInfo pSeqInfo in m_pUDFZoneInfo.Sequences)
                    {
                        // Sequences that were never run have no results to write and are skipped.
                        if(pSeqInfo.SeqResults == null)
                            continue;

                        if(CyneTra.Application.AssetService.GetInstance().SaveUDFSeqResultToDB(m_pUDFZoneInfo.Name, pSeqInfo) == false)
                        {
                            e.Cancel = true;
                            // Stops at the first failed result write. Any writes made before it,
                            // including the zone row, are kept, while m_bDirty stays true and
                            // m_bOK stays false.
                            return;
                        }
                    }

                    this.m_bDirty = false;
                    this.m_bOK = true;
                    CyneTra.Application.Logger.AddLog(LogArea.UDF, LogAction.Update, "UDF Zone", m_pUDFZoneInfo.Name, "Save UDF Zone changes.");
                }
            }
            else if(rv == DialogResult.Cancel)
            {
                e.Cancel = true;
            }
        }


        /// <summary>
        /// Clears the GIS selection, then selects the focused row's nodes and then its links, but
        /// only when that row is a ZoneInfo.
        /// </summary>
        private async void btnSelect_Click(object sender, EventArgs e)
        {
            if(this.gridViewReport.GetFocusedRow() == null)
                return;

            if(!((this.gridViewReport.GetFocusedRow()) is ZoneInfo pRec))
                return;

            List<string> pAssetNodeList = pRec.Nodes.ToList();
            List<string> pAssetLinkList = pRec.Links.ToList();

            GISTools.ClearSelection();

            await AssetModule.AddAssetListSelection(true, pAssetNodeList, true);
            await AssetModule.AddAssetListSelection(false, pAssetLinkList, true);
        }

        private void btnMap_Click(object sender, EventArgs e)
        {
            if(this.m_pUDFZoneInfo == null || m_pUDFZoneInfo.Sequences == null)
                return;

            if(this.gridViewReport.GetFocusedRow() == null)
                return;

            UDFSequenceInfo pRec = (UDFSequenceInfo)this.gridViewReport.GetFocusedRow();
            if(pRec == null)
                return;

            // Colors the map for the focused sequence, identified by zone name, sequence name and
            // order.
            UDFMapping.ApplyUDFSequenceMap(m_pUDFZoneInfo.Name, pRec.Name, pRec.Order);
        }

        private async void btnClearSelection_Click(object sender, EventArgs e)
        {
            // Map selection changes go through QueuedTask, which runs them on ArcGIS Pro's worker
            // thread as its map API requires.
            await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
            {
                // Nothing happens when the active map view has no map.
                if(MapView.Active.Map != null)
                {
                    MapView.Active.Map.SetSelection(null);
                }
            });
        }

        private void gridViewReport_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            // Any committed cell edit marks the zone as changed.
            this.m_bDirty = true;
        }

        private void btnSelectAll_Click(object sender, EventArgs e)
        {

        }

        private void btnDeselectAll_Click(object sender, EventArgs e)
        {

        }

        private void btnResetMap_Click(object sender, EventArgs e)
        {
            // Resets the UDF map coloring.
            UDFMapping.ResetUDFMap();
        }

        /// <summary>
        /// Needs a named zone. It asks for a name, appends the sequence, and opens the sequence
        /// editor. If the editor is cancelled, the new sequence is removed again and ordering is
        /// reapplied.
        /// </summary>
        private void btnAdd_Click(object sender, EventArgs e)
        {
            if(this.m_pUDFZoneInfo == null || string.IsNullOrEmpty(m_pUDFZoneInfo.Name))
                return;

            frmCreateNewUDFSequence dlg = new frmCreateNewUDFSequence();

            AssetNameInfo pInfo = new AssetNameInfo();
            if(!dlg.Init(pInfo, this.m_pUDFZoneInfo))
                return;

            dlg.ShowDialog(this);
            if(!dlg.m_bOK)
                return;

            UDFSequenceInfo pSeqInfo = new UDFSequenceInfo()
            {
                Name = pInfo.Name,
                Description = pInfo.Comment
            };

            this.m_pUDFZoneInfo.AddSequence(pSeqInfo);

            if(!UDFUtl.EditUDFSequence(this.m_pUDFZoneInfo, pSeqInfo, this, true))
            {
                this.m_pUDFZoneInfo.Sequences?.Remove(pSeqInfo);
                this.m_pUDFZoneInfo.SetSequenceOrder();
                grid.RefreshDataSource();
            }
            else
            {
                // A successful edit clears the dirty flag and sends UDFSequences_Updated carrying the
                // whole zone, with the new sequence's name as the ID.
                this.m_bDirty = false;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = CyneTra.Core.Water.ModelCmdType.UDFSequences_Updated, DataObject = this.m_pUDFZoneInfo, ID = pSeqInfo.Name });
                grid.RefreshDataSource();
            }
        }

        private void btnEdit_Click(object sender, EventArgs e)
        {
            if(this.m_pUDFZoneInfo == null || this.m_pUDFZoneInfo.Sequences == null)
                return;

            if(this.gridViewReport.GetFocusedRow() == null)
                return;

            UDFSequenceInfo pSeqInfo = (UDFSequenceInfo)this.gridViewReport.GetFocusedRow();

            // On a cancelled edit, nothing changes; only a successful edit clears the dirty flag
            // and refreshes the grid.
            if(!UDFUtl.EditUDFSequence(this.m_pUDFZoneInfo, pSeqInfo, this, false))
                return;

            this.m_bDirty = false;
            this.gridViewReport.RefreshData();
        }

        private void frmUDFZone_KeyUp(object sender, KeyEventArgs e)
        {
            // KeyPreview is set on the form, so F1 reaches this handler even while the grid has
            // focus.
            if(e.KeyCode == Keys.F1)
            {
                AssetModule.ShowHelp(this, 81);
            }

        }

        /// <summary>
        /// Like Append, but it needs a focused sequence and passes that row's list index to
        /// InsertSequence. For example, the third row gives index 2. A cancelled edit removes the
        /// new sequence and reapplies ordering.
        /// </summary>
        private void btnInsert_Click(object sender, EventArgs e)
        {
            if(this.m_pUDFZoneInfo == null || string.IsNullOrEmpty(m_pUDFZoneInfo.Name))
                return;

            UDFSequenceInfo pCurSeqInfo = this.gridViewReport.GetFocusedRow() as UDFSequenceInfo;
            if(pCurSeqInfo == null)
                return;

            int iPos = this.m_pUDFZoneInfo.Sequences.IndexOf(pCurSeqInfo);

            frmCreateNewUDFSequence dlg = new frmCreateNewUDFSequence();

            AssetNameInfo pInfo = new AssetNameInfo();
            if(!dlg.Init(pInfo, this.m_pUDFZoneInfo))
                return;

            dlg.ShowDialog(this);
            if(!dlg.m_bOK)
                return;

            UDFSequenceInfo pSeqInfo = new UDFSequenceInfo()
            {
                Name = pInfo.Name,
                Description = pInfo.Comment
            };

            this.m_pUDFZoneInfo.InsertSequence(iPos, pSeqInfo);

            if(!UDFUtl.EditUDFSequence(this.m_pUDFZoneInfo, pSeqInfo, this, true))
            {
                this.m_pUDFZoneInfo.Sequences?.Remove(pSeqInfo);
                this.m_pUDFZoneInfo.SetSequenceOrder();
                grid.RefreshDataSource();
            }
            else
            {
                // Same success handling as Append: clears dirty and sends UDFSequences_Updated
                // with the new sequence's name as the ID.
                this.m_bDirty = false;
                CyneTra.Application.ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = CyneTra.Core.Water.ModelCmdType.UDFSequences_Updated, DataObject = this.m_pUDFZoneInfo, ID = pSeqInfo.Name });
                this.grid.RefreshDataSource();
            }
        }

        /// <summary>
        /// Disposes the designer-created components along with the form.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if(disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Builds the toolbar and grid. The toolbar places Insert after Append even though it is
        /// created last. Select All, Deselect All, their separator and Clear are hidden. It also
        /// wires CellValueChanged, FormClosing and KeyUp, which drive dirty tracking, the save
        /// prompt and F1 help.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmUDFZone));
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnSelectAll = new System.Windows.Forms.ToolStripButton();
            this.btnDeselectAll = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnAdd = new System.Windows.Forms.ToolStripButton();
            this.btnDelete = new System.Windows.Forms.ToolStripButton();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            this.btnEdit = new System.Windows.Forms.ToolStripButton();
            this.btnRun = new System.Windows.Forms.ToolStripButton();
            this.btnRunAll = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnZoom = new System.Windows.Forms.ToolStripButton();
            this.btnMap = new System.Windows.Forms.ToolStripButton();
            this.btnResetMap = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.grid = new DevExpress.XtraGrid.GridControl();
            this.gridViewReport = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.btnInsert = new System.Windows.Forms.ToolStripButton();
            this.toolStrip1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).BeginInit();
            this.SuspendLayout();
            // 
            // toolStrip1
            // 
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnSelectAll,
            this.btnDeselectAll,
            this.toolStripSeparator3,
            this.btnAdd,
            this.btnInsert,
            this.btnDelete,
            this.btnClear,
            this.btnEdit,
            this.btnRun,
            this.btnRunAll,
            this.toolStripSeparator1,
            this.btnZoom,
            this.btnMap,
            this.btnResetMap,
            this.toolStripSeparator2,
            this.btnOptions});
            this.toolStrip1.Location = new System.Drawing.Point(10, 0);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(911, 27);
            this.toolStrip1.TabIndex = 20;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnSelectAll
            // 
            this.btnSelectAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnSelectAll.Image = ((System.Drawing.Image)(resources.GetObject("btnSelectAll.Image")));
            this.btnSelectAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSelectAll.Name = "btnSelectAll";
            this.btnSelectAll.Size = new System.Drawing.Size(29, 24);
            this.btnSelectAll.Text = "Select All";
            this.btnSelectAll.Visible = false;
            this.btnSelectAll.Click += new System.EventHandler(this.btnSelectAll_Click);
            // 
            // btnDeselectAll
            // 
            this.btnDeselectAll.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnDeselectAll.Image = ((System.Drawing.Image)(resources.GetObject("btnDeselectAll.Image")));
            this.btnDeselectAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDeselectAll.Name = "btnDeselectAll";
            this.btnDeselectAll.Size = new System.Drawing.Size(29, 24);
            this.btnDeselectAll.Text = "Deselect All";
            this.btnDeselectAll.Visible = false;
            this.btnDeselectAll.Click += new System.EventHandler(this.btnDeselectAll_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
            this.toolStripSeparator3.Visible = false;
            // 
            // btnAdd
            // 
            this.btnAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnAdd.Image")));
            this.btnAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnAdd.Name = "btnAdd";
            this.btnAdd.Size = new System.Drawing.Size(86, 24);
            this.btnAdd.Text = "Append";
            this.btnAdd.ToolTipText = "Apend a sequence";
            this.btnAdd.Click += new System.EventHandler(this.btnAdd_Click);
            // 
            // btnDelete
            // 
            this.btnDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnDelete.Image")));
            this.btnDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnDelete.Name = "btnDelete";
            this.btnDelete.Size = new System.Drawing.Size(77, 24);
            this.btnDelete.Text = "Delete";
            this.btnDelete.ToolTipText = "Delete a record";
            this.btnDelete.Click += new System.EventHandler(this.btnDelete_Click);
            // 
            // btnClear
            // 
            this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
            this.btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(67, 24);
            this.btnClear.Text = "Clear";
            this.btnClear.ToolTipText = "Clear pressue zone data";
            this.btnClear.Visible = false;
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
            // 
            // btnEdit
            // 
            this.btnEdit.Image = ((System.Drawing.Image)(resources.GetObject("btnEdit.Image")));
            this.btnEdit.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnEdit.Name = "btnEdit";
            this.btnEdit.Size = new System.Drawing.Size(59, 24);
            this.btnEdit.Text = "Edit";
            this.btnEdit.Click += new System.EventHandler(this.btnEdit_Click);
            // 
            // btnRun
            // 
            this.btnRun.Image = ((System.Drawing.Image)(resources.GetObject("btnRun.Image")));
            this.btnRun.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(58, 24);
            this.btnRun.Text = "Run";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // btnRunAll
            // 
            this.btnRunAll.Image = ((System.Drawing.Image)(resources.GetObject("btnRunAll.Image")));
            this.btnRunAll.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRunAll.Name = "btnRunAll";
            this.btnRunAll.Size = new System.Drawing.Size(80, 24);
            this.btnRunAll.Text = "Run All";
            this.btnRunAll.Click += new System.EventHandler(this.btnRunAll_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnZoom
            // 
            this.btnZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnZoom.Image")));
            this.btnZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnZoom.Name = "btnZoom";
            this.btnZoom.Size = new System.Drawing.Size(73, 24);
            this.btnZoom.Text = "Zoom";
            this.btnZoom.Click += new System.EventHandler(this.btnZoom_Click);
            // 
            // btnMap
            // 
            this.btnMap.Image = ((System.Drawing.Image)(resources.GetObject("btnMap.Image")));
            this.btnMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMap.Name = "btnMap";
            this.btnMap.Size = new System.Drawing.Size(108, 24);
            this.btnMap.Text = "Color Code";
            this.btnMap.Click += new System.EventHandler(this.btnMap_Click);
            // 
            // btnResetMap
            // 
            this.btnResetMap.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnResetMap.Image = ((System.Drawing.Image)(resources.GetObject("btnResetMap.Image")));
            this.btnResetMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnResetMap.Name = "btnResetMap";
            this.btnResetMap.Size = new System.Drawing.Size(29, 24);
            this.btnResetMap.Text = "Reset Map";
            this.btnResetMap.Click += new System.EventHandler(this.btnResetMap_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // btnOptions
            // 
            this.btnOptions.Image = ((System.Drawing.Image)(resources.GetObject("btnOptions.Image")));
            this.btnOptions.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnOptions.Name = "btnOptions";
            this.btnOptions.Size = new System.Drawing.Size(85, 24);
            this.btnOptions.Text = "Options";
            this.btnOptions.Click += new System.EventHandler(this.btnOptions_Click);
            // 
            // grid
            // 
            this.grid.Dock = System.Windows.Forms.DockStyle.Fill;
            this.grid.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.grid.Location = new System.Drawing.Point(10, 27);
            this.grid.MainView = this.gridViewReport;
            this.grid.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.grid.Name = "grid";
            this.grid.Size = new System.Drawing.Size(911, 396);
            this.grid.TabIndex = 22;
            this.grid.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewReport});
            // 
            // gridViewReport
            // 
            this.gridViewReport.DetailHeight = 437;
            this.gridViewReport.GridControl = this.grid;
            this.gridViewReport.Name = "gridViewReport";
            this.gridViewReport.CellValueChanged += new DevExpress.XtraGrid.Views.Base.CellValueChangedEventHandler(this.gridViewReport_CellValueChanged);
            // 
            // btnInsert
            // 
            this.btnInsert.Image = ((System.Drawing.Image)(resources.GetObject("btnInsert.Image")));
            this.btnInsert.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnInsert.Name = "btnInsert";
            this.btnInsert.Size = new System.Drawing.Size(69, 24);
            this.btnInsert.Text = "Insert";
            this.btnInsert.ToolTipText = "Insert a sequence";
            this.btnInsert.Click += new System.EventHandler(this.btnInsert_Click);
            // 
            // frmUDFZone
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(931, 435);
            this.Controls.Add(this.grid);
            this.Controls.Add(this.toolStrip1);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.Name = "frmUDFZone";
            this.Padding = new System.Windows.Forms.Padding(10, 0, 10, 12);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "UDF Zone";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frmPressureZoneAnalysis_FormClosing);
            this.KeyUp += new System.Windows.Forms.KeyEventHandler(this.frmUDFZone_KeyUp);
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.grid)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewReport)).EndInit();
            this.ResumeLayout(false);
            this.PerformLayout();
        }

        /// <summary>
        /// Builds a fresh snapshot on every call. It lists sequences sorted by Order with their
        /// status and a flag for whether results exist, and uses empty strings or 0 where the zone
        /// or selection is absent. lastRun stays null until a semantic Run All has completed.
        /// </summary>
        public System.Collections.Generic.IReadOnlyDictionary<string, object> ReadSemanticState()
        {
            var selectedSequence = this.ResolveSemanticSelectedSequence();
            return new Dictionary<string, object>
            {
                ["title"] = this.Text,
                ["surfaceKind"] = "udfZone",
                ["dataPath"] = CyneTra.Application.AssetService.GetInstance().GetUDFDataPath(false),
                ["zoneName"] = m_pUDFZoneInfo?.Name ?? string.Empty,
                ["isDirty"] = m_bDirty,
                ["selectedSequence"] = selectedSequence?.Name ?? string.Empty,
                ["selectedSequenceDescription"] = selectedSequence?.Description ?? string.Empty,
                ["sequenceCount"] = m_pUDFZoneInfo?.Sequences?.Count ?? 0,
                ["sequences"] = (m_pUDFZoneInfo?.Sequences?
                    .OrderBy(item => item.Order)
                    .Select(item => new
                    {
                        order = item.Order,
                        name = item.Name,
                        description = item.Description,
                        status = item.Status.ToString(),
                        message = item.Message,
                        hasResults = item.SeqResults != null
                    })
                    .Cast<object>()
                    .ToArray()) ?? Array.Empty<object>(),
                ["runInProgress"] = m_semanticRunInProgress,
                ["lastRun"] = m_semanticLastRunResult == null ? null : new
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
                    failures = m_semanticLastRunResult.Failures
                        .Select(item => new
                        {
                            zoneName = item.ZoneName,
                            sequenceName = item.SequenceName,
                            message = item.Message
                        })
                        .ToArray()
                }
            };
        }

        /// <summary>
        /// Supports two elements and throws on any other id. Setting the description requires a
        /// resolved selected sequence and marks the form dirty.
        /// </summary>
        public Task SetSemanticValueAsync(string elementId, object value)
        {
            switch (elementId)
            {
                case "selectedSequence":
                    this.SelectSemanticSequence(WaterUdfSemanticInput.ToText(value));
                    break;
                case "selectedSequenceDescription":
                    var selectedSequence = this.ResolveSemanticSelectedSequence()
                        ?? throw WaterUdfSemanticInput.Error("No UDF sequence is selected.", "unavailable", "value", "a current selected UDF sequence", value);
                    selectedSequence.Description = WaterUdfSemanticInput.ToText(value);
                    this.gridViewReport.RefreshData();
                    this.m_bDirty = true;
                    break;
                default:
                    throw new InvalidOperationException("Unknown UDF zone element '" + elementId + "'.");
            }

            return Task.CompletedTask;
        }

        /// <summary>
        /// The closeYes, closeNo and closeCancel commands preset the save answer before closing. A
        /// plain close shows the message box if the form is dirty.
        /// </summary>
        public async Task InvokeSemanticCommandAsync(string elementId)
        {
            switch (elementId)
            {
                case "runAll":
                    await this.RunAllSemanticAsync();
                    break;
                case "close":
                    this.Close();
                    break;
                case "closeYes":
                    this.m_semanticCloseDecision = DialogResult.Yes;
                    this.Close();
                    break;
                case "closeNo":
                    this.m_semanticCloseDecision = DialogResult.No;
                    this.Close();
                    break;
                case "closeCancel":
                    this.m_semanticCloseDecision = DialogResult.Cancel;
                    this.Close();
                    break;
                default:
                    throw new InvalidOperationException("Unknown UDF zone command '" + elementId + "'.");
            }
        }

        /// <summary>
        /// Runs the batch on the caller's context, without the progress window and with no way to
        /// cancel. The running flag is cleared in finally even if the batch throws; in that case
        /// the previous run result is kept.
        /// </summary>
        private async Task RunAllSemanticAsync()
        {
            if (this.m_semanticRunInProgress)
                throw new InvalidOperationException("The UDF zone is already running.");
            if (this.m_pUDFZoneInfo?.Sequences == null || this.m_pUDFZoneInfo.Sequences.Count == 0)
                throw new InvalidOperationException("The UDF zone has no sequences to run.");
            if (!this.SaveData())
                throw new InvalidOperationException("The UDF zone could not prepare its sequence data.");

            this.m_bDirty = true;
            this.m_semanticRunInProgress = true;
            try
            {
                var pUDFModel = CyneTra.Application.AssetService.GetInstance().GetUDFAssetModelInfo() ?? new UDFAssetModelInfo();
                // With no status info passed, the batch reports no progress and never sees a
                // cancel request.
                this.m_semanticLastRunResult = await this.BatchRunSequenceAsync(this.m_pUDFZoneInfo, pUDFModel);
                if (this.m_semanticLastRunResult.FailedSequences == 0 && pUDFModel.Dirty)
                    CyneTra.Application.AssetService.GetInstance().SaveUDFAssetModelInfo(pUDFModel);
                this.gridViewReport.RefreshData();
            }
            finally
            {
                this.m_semanticRunInProgress = false;
            }
        }

        /// <summary>
        /// Validates the name with a case-insensitive match and stores the sequence's own spelling.
        /// For example, "seq1" selects "Seq1" and stores "Seq1". The grid lookup uses the text as
        /// given, and grid focus changes only when that lookup finds a row.
        /// </summary>
        private void SelectSemanticSequence(string sequenceName)
        {
            var pSeqInfo = this.m_pUDFZoneInfo?.Sequences?.FirstOrDefault(
                item => string.Equals(item.Name, sequenceName, StringComparison.OrdinalIgnoreCase));
            if (pSeqInfo == null)
                throw WaterUdfSemanticInput.Error("Unknown UDF sequence '" + sequenceName + "'.", "unknown", "value", "a current UDF sequence name", sequenceName);
            this.m_semanticSelectedSequenceName = pSeqInfo.Name;
            var rowHandle = this.gridViewReport.LocateByValue("Name", sequenceName);
            if (rowHandle >= 0)
            {
                this.gridViewReport.FocusedRowHandle = rowHandle;
                this.gridViewReport.MakeRowVisible(rowHandle);
            }
        }

        /// <summary>
        /// Returns the stored semantic selection when a sequence still has exactly that name. If
        /// the name was never set, or the sequence was deleted or renamed, it falls back to the
        /// grid's focused row, which may be null.
        /// </summary>
        private UDFSequenceInfo ResolveSemanticSelectedSequence()
        {
            if (!string.IsNullOrWhiteSpace(this.m_semanticSelectedSequenceName))
            {
                var selectedSequence = this.m_pUDFZoneInfo?.Sequences?.FirstOrDefault(
                    item => string.Equals(item.Name, this.m_semanticSelectedSequenceName, StringComparison.Ordinal));
                if (selectedSequence != null)
                    return selectedSequence;
            }

            return this.gridViewReport.GetFocusedRow() as UDFSequenceInfo;
        }
    }
}
