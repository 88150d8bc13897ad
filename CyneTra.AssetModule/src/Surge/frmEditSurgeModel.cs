/*
 * Edits one SurgeModelInfo and runs a surge analysis on it. Init stores the model, then ReadData
 * binds its operation changes, pipe wave speeds, surge tanks, surge valves and pipe break lists
 * directly to the grids, and its options and event time to property grids, so every toolbar and
 * grid edit changes those lists in place. Toolbar handlers add, resize, delete and clear rows,
 * pick assets on the map for them, and zoom to them, and Ctrl+V pastes tab-separated text into
 * existing rows. Run validates, saves to the database, exports an input file, runs the engine on a
 * background worker and reads the output summary. Closing asks whether to save and records the
 * active tab in the shared registry info, so the next open returns to that tab.
 */
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraGrid;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Grid;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Calibration;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Core.Water.Surge;
using CyneTra.Editor;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using Point = System.Drawing.Point;

namespace CyneTra.AssetModule.Surge
{
    public partial class frmEditSurgeModel : Form
    {
        /// <summary>
        /// The model being edited. It is set only by Init and read by nearly every handler, so Init
        /// must run before the form is shown.
        /// </summary>
        private SurgeModelInfo m_pModelInfo;
        /// <summary>
        /// Model name captured at Init. It titles the form, decides whether the status report
        /// button shows, is written back into the model on save, and becomes the water model's
        /// SurgeModel when a run starts.
        /// </summary>
        private string m_sName = "";
        
        /// <summary>
        /// Becomes true only when the close prompt was answered Yes and the save succeeded. After
        /// the form closes, the caller can read it to learn whether the database copy changed.
        /// </summary>
        public bool m_bOK = false;
        public frmEditSurgeModel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before the form is shown. The model is stored first because both steps
        /// below read it. ReadData runs only if InitControls succeeded, and the combined result
        /// tells the caller whether the form is ready.
        /// </summary>
        public bool Init(SurgeModelInfo pModelInfo)
        {
            m_pModelInfo = pModelInfo;
            m_sName = m_pModelInfo.Name;

            bool bRet = InitControls();

            if (bRet) bRet = ReadData();

            return bRet;
        }

        private bool InitControls()
        {
            Text = "Surge Analysis - " + m_sName;
            // The status report button shows only when this model's name matches the surge model
            // recorded on the water model, which RunModel sets before each run. When no water
            // model is loaded, the button stays hidden.
            btnStatusReport.Visible = false;
            WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
            if (pWaterModelInfo != null)
            {
                btnStatusReport.Visible = (m_sName == pWaterModelInfo.SurgeModel);
            }
            
         
            return true;
        }

        private bool ReadData()
        {
            txtTitle.Text = m_pModelInfo.Description;
            // Missing options get a default object so the property grid has something to edit. The
            // grid edits that same object, so SaveData does not need to copy options back.
            if (m_pModelInfo.Options == null) m_pModelInfo.Options = new SurgeOption();
            propertyGrid1.SelectedObject = m_pModelInfo.Options;
            // The event time object is shown as-is, and SaveData reads it back from SelectedObject
            // when saving.
            propertyGridEventTime.SelectedObject = m_pModelInfo.EventTime;
            
            WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;

            // Each list is replaced with an empty one when null and then bound as-is, so the grid
            // and the model share one list. That is why the toolbar handlers' Add, Remove and
            // Clear change the model directly, with no copy-back step.
            if (m_pModelInfo.OperationChanges == null) m_pModelInfo.OperationChanges = new List<SurgeOperationChange>();
            gridOperation.DataSource = m_pModelInfo.OperationChanges;
            // Whole-row multiselect, header-free copying, and no group panel or sorting keep each
            // row handle in list order, which the paste handler relies on as it steps forward from
            // the focused handle.
            gridViewOperation.OptionsSelection.MultiSelect = true;
            gridViewOperation.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.RowSelect;
            gridViewOperation.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewOperation.OptionsView.ShowGroupPanel = false;
            gridViewOperation.OptionsCustomization.AllowSort = false;
            // Ctrl+V on this grid goes to grid_ProcessGridKey; the same handler is attached to all
            // five grids below.
            gridOperation.ProcessGridKey += grid_ProcessGridKey;

            // The CurveID column gets a drop-down of the water model's curve IDs only when the
            // grid has columns and the water model has at least one curve. Otherwise the column
            // keeps its default editor. The list is a snapshot taken now, and ResetCurveCombo
            // rebuilds it after a curve is added.
            if (gridViewOperation.Columns.Count > 0)
            {
                if (pWaterModelInfo != null && pWaterModelInfo.Curves != null && pWaterModelInfo.Curves.Count > 0)
                {
                    List<string> pCurveIDList = pWaterModelInfo.Curves.Select(obj => obj.ID).ToList();
                    RepositoryItemComboBox Cb = new RepositoryItemComboBox();
                    Cb.Items.AddRange(pCurveIDList.ToArray());

                    gridOperation.RepositoryItems.Add(Cb);
                    gridViewOperation.Columns["CurveID"].ColumnEdit = Cb;
                }

            }

            if (m_pModelInfo.PipeWaveSpeeds == null) m_pModelInfo.PipeWaveSpeeds = new List<PipeWaveSpeed>();
            gridWave.DataSource = m_pModelInfo.PipeWaveSpeeds;
            gridViewWave.OptionsSelection.MultiSelect = true;
            gridViewWave.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.RowSelect;
            gridViewWave.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewWave.OptionsView.ShowGroupPanel = false;
            gridViewWave.OptionsCustomization.AllowSort = false;
            gridWave.ProcessGridKey += grid_ProcessGridKey;

            if (m_pModelInfo.SurgeTanks == null) m_pModelInfo.SurgeTanks = new List<SurgeTank>();
            gridSurgeTank.DataSource = m_pModelInfo.SurgeTanks;
            gridViewSurgeTank.OptionsSelection.MultiSelect = true;
            gridViewSurgeTank.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.RowSelect;
            gridViewSurgeTank.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewSurgeTank.OptionsView.ShowGroupPanel = false;
            gridViewSurgeTank.OptionsCustomization.AllowSort = false;
            // Auto width is turned off before BestFitColumns so that each column keeps its fitted
            // width instead of being stretched to fill the grid.
            gridViewSurgeTank.OptionsView.ColumnAutoWidth = false;
            gridViewSurgeTank.BestFitColumns();
            gridSurgeTank.ProcessGridKey += grid_ProcessGridKey; ;

            if (m_pModelInfo.SurgeValves == null) m_pModelInfo.SurgeValves = new List<SurgeValve>();
            gridSurgeValve.DataSource = m_pModelInfo.SurgeValves;
            gridViewSurgeValve.OptionsSelection.MultiSelect = true;
            gridViewSurgeValve.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.RowSelect;
            gridViewSurgeValve.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewSurgeValve.OptionsView.ShowGroupPanel = false;
            gridViewSurgeValve.OptionsCustomization.AllowSort = false;
            gridSurgeValve.ProcessGridKey += grid_ProcessGridKey; ;

            if (m_pModelInfo.SurgeLeaks == null) m_pModelInfo.SurgeLeaks = new List<SurgeLeak>();
            gridLeak.DataSource = m_pModelInfo.SurgeLeaks;
            gridViewLeak.OptionsSelection.MultiSelect = true;
            gridViewLeak.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.RowSelect;
            gridViewLeak.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewLeak.OptionsView.ShowGroupPanel = false;
            gridViewLeak.OptionsCustomization.AllowSort = false;
            gridLeak.ProcessGridKey += grid_ProcessGridKey;

            // Restores the tab that was active when the form last closed. A stored index at or
            // beyond the page count is ignored, leaving the Operational Changes page the designer
            // selects.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo != null) 
            {
                if (pRegInfo.ActiveSurgeTab < tabControl1.TabPages.Count)
                {
                    tabControl1.SelectedTabPageIndex = pRegInfo.ActiveSurgeTab;
                }
            }

            return true;
        }
        /// <summary>
        /// Reads the clipboard as plain text. A missing data object or a non-text format yields an
        /// empty string, which the paste handler splits into zero lines and ignores.
        /// </summary>
        private string ClipboardData
        {
            get
            {
                IDataObject pData = Clipboard.GetDataObject();
                if (pData == null) return "";
                if (pData.GetDataPresent(DataFormats.Text))
                    return (string)pData.GetData(DataFormats.Text);
                else return "";
            }
            set { Clipboard.SetDataObject(value); }
        }

        /// <summary>
        /// Maps the selected tab to its grid view by page name. The Event Time and Options pages
        /// have no grid and return null, which every caller treats as nothing to do; a renamed page
        /// would also fall through to null.
        /// </summary>
        private GridView GetActiveGridView()
        {
            if (this.tabControl1.SelectedTabPage.Name == "tabPageOperation")
                return this.gridViewOperation;
            else if (this.tabControl1.SelectedTabPage.Name == "tabPageWave")
                return this.gridViewWave;
            else if (this.tabControl1.SelectedTabPage.Name == "tabPageSurgeTank")
                return this.gridViewSurgeTank;
            else if (this.tabControl1.SelectedTabPage.Name == "tabPageSurgeValve")
                return this.gridViewSurgeValve;
            else if (this.tabControl1.SelectedTabPage.Name == "tabPageSurgeLeak")
                return this.gridViewLeak;
            else
                return null;
        }

        /// <summary>
        /// Handles Ctrl+V on any grid. The clipboard text is split on CR and LF with empty entries
        /// dropped, so CRLF line ends give no blank lines, and each line fills one row from the
        /// focused row and column. Pasting never adds rows: after each line the next handle is
        /// checked, and the loop stops once it passes the last row. For example, with four rows,
        /// row 2 focused and five lines copied, lines one and two fill rows 2 and 3 and the rest
        /// are dropped.
        /// </summary>
        private void grid_ProcessGridKey(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Control && e.KeyCode == Keys.V)
                {
                    string[] pRows = ClipboardData.Split(new[] {'\r','\n'}, StringSplitOptions.RemoveEmptyEntries);
                    if (pRows.Length < 1) return;
                    GridView pGridView = GetActiveGridView();
                    if (pGridView == null) return;
                    int rowHandle = pGridView.FocusedRowHandle;
                    foreach (var pRow in pRows)
                    {
                        AddRow(pGridView, pRow, rowHandle++);
                        if (!pGridView.IsValidRowHandle(rowHandle))
                        {
                            break;
                        }
                    }

                    // Marking the key handled and suppressed keeps the grid from running its own
                    // paste for the same key press.
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }
            }
            catch (Exception ex)
            { }
        }

        /// <summary>
        /// Writes one tab-separated line across the visible columns of a row, starting at the
        /// focused column's visible index. Cells that would land past the last visible column are
        /// dropped. For example, with four visible columns and column 1 focused, "a\tb\tc\td" puts
        /// a, b and c into columns 1 to 3 and drops d.
        /// </summary>
        private void AddRow(GridView gridView, string data, int rowHandle)
        {

            if (data == string.Empty) return;
            string[] dataList = data.Split('\t');
            int FirstColumIndex = gridView.FocusedColumn.VisibleIndex;
            for (int b = 0; b < dataList.Length; b++)
            {
                if (!(FirstColumIndex + b < gridView.VisibleColumns.Count))
                    break;
                gridView.SetRowCellValue(rowHandle, gridView.VisibleColumns[FirstColumIndex + b], dataList[b]);
            }
        }

        private void GridView_ShownEditor(object sender, EventArgs e)
        {
            GridView pGridView = GetActiveGridView();
            if (pGridView == null) return;
            pGridView.ActiveEditor.EditValueChanged += ActiveEditor_EditValueChanged;
        }

        private void ActiveEditor_EditValueChanged(object sender, EventArgs e)
        {
            GridView pGridView = GetActiveGridView();
            if (pGridView == null) return;
            if (pGridView.PostEditor())
                pGridView.UpdateCurrentRow();
        }

       

        /// <summary>
        /// Checks the model before a run and stops at the first problem with a message. For
        /// operation change errors it also switches to the Operational Changes tab, index 0. The
        /// checks run in this order: every row has an asset ID; junction rows have a curve ID; each
        /// non-empty curve ID exists in the water model; each pump, junction or valve row names an
        /// existing asset of that type.
        /// </summary>
        private bool ValidateInputData()
        {
            if (m_pModelInfo == null)
            {
                MessageBox.Show("Surge model is empty.", "Surge");
                return false;
            }

            WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
            if (pWaterModelInfo == null)
            {
                MessageBox.Show("The water model is empty.", "Surge");
                return false;
            }

            if (m_pModelInfo.OperationChanges != null || m_pModelInfo.OperationChanges.Count > 0) 
            {
                if (m_pModelInfo.OperationChanges.Any(p => string.IsNullOrWhiteSpace(p.AssetID)))
                {
                    tabControl1.SelectedTabPageIndex = 0;
                    ServiceModule.ShowMsg("Asset ID cannot be blank.", MessageCategory.Error);
                    return false; 
                }
                // Only junction rows require a curve. Pump and valve rows may leave it blank, and
                // blank IDs are skipped by the existence check below.
                if (m_pModelInfo.OperationChanges.Any(p => (string.IsNullOrWhiteSpace(p.CurveID) && p.Type == SurgeOperationChangeType.Junction)))
                {
                    tabControl1.SelectedTabPageIndex = 0;
                    MessageBox.Show("Curve ID cannot be blank.", "Surge");
                    return false;
                }
                // The lookup dictionaries are built once per validation, so each row is checked by
                // key instead of by scanning the model's lists.
                Dictionary<string, object> pCurveDictionary = pWaterModelInfo.GetCurveDictionary();
                foreach (var p in m_pModelInfo.OperationChanges)
                {
                    if (string.IsNullOrEmpty(p.CurveID)) continue;
                    if (!pCurveDictionary.ContainsKey(p.CurveID))
                    {
                        tabControl1.SelectedTabPageIndex = 0;
                        MessageBox.Show("Curve " + p.CurveID + " does not exist.", "Surge");
                        return false;
                    }
                }
                Dictionary<string, Pump> pPumpDictionary = pWaterModelInfo.GetPumpDictionary();
                Dictionary<string, Junction> pJunctionDictionary = pWaterModelInfo.GetJunctionDictionary();
                Dictionary<string, Valve> pValveDictionary = pWaterModelInfo.GetValveDictionary();
                // A row whose type is none of pump, junction or valve is not checked against the
                // model in this loop.
                foreach (var p in m_pModelInfo.OperationChanges)
                {
                    if (p.Type == SurgeOperationChangeType.Pump)
                    {
                        if (!pPumpDictionary.ContainsKey(p.AssetID))
                        {
                            tabControl1.SelectedTabPageIndex = 0;
                            MessageBox.Show("Pump "+p.AssetID+" does not exist.", "Surge");
                            return false;
                        }
                    }
                    else if (p.Type == SurgeOperationChangeType.Junction)
                    {
                        if (!pJunctionDictionary.ContainsKey(p.AssetID))
                        {
                            tabControl1.SelectedTabPageIndex = 0;
                            MessageBox.Show("Junction " + p.AssetID + " does not exist.", "Surge");
                            return false;
                        }
                    }
                    else if (p.Type == SurgeOperationChangeType.Valve)
                    {
                        if (!pValveDictionary.ContainsKey(p.AssetID))
                        {
                            tabControl1.SelectedTabPageIndex = 0;
                            MessageBox.Show("Valve " + p.AssetID + " does not exist.", "Surge");
                            return false;
                        }
                    }
                }
            }

            return true;
        }

      

        /// <summary>
        /// Copies the cached name and the event time object into the model, writes the whole model
        /// to the database, and returns the save result. The grid lists and options need no copy
        /// because they are the model's own objects. Returns false without saving when Init was
        /// never given a model.
        /// </summary>
        private bool SaveData()
        {
            if (m_pModelInfo == null) return false;
            m_pModelInfo.Name = m_sName;

            // The cast expects the event time grid to hold the SurgeEventTime that ReadData put
            // there.
            if (propertyGridEventTime.SelectedObject != null) {
                m_pModelInfo.EventTime = (SurgeEventTime)propertyGridEventTime.SelectedObject;
            }
            

            return AssetService.GetInstance().SaveSurgeModelInfoToDB(m_pModelInfo);
        }

        /// <summary>
        /// Validate first pushes a cell still being edited into its bound row, so a half-typed
        /// value is part of what gets saved. Yes saves, and a failed save keeps the form open;
        /// Cancel keeps it open; No closes without saving. The active tab is recorded in every
        /// case, even when closing is canceled.
        /// </summary>
        private void frmEditSurgeModel_FormClosing(object sender, FormClosingEventArgs e)
        {
            Validate();
            DialogResult iResult = MessageBox.Show("Do you want to save Surge model to DB?", "Surge", MessageBoxButtons.YesNoCancel);
            if (iResult == DialogResult.Yes)
            {
                if (!SaveData())
                {
                    e.Cancel = true;
                    return;
                }

                // m_bOK and the log entry are set only after the save succeeds.
                m_bOK = true;
                Logger.AddLog(LogArea.Twin, LogAction.Change, "Surge", m_pModelInfo.Name, "Save Surge model changes.");
            }
            else if (iResult == DialogResult.Cancel)
            {
                e.Cancel = true;
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo != null) pRegInfo.ActiveSurgeTab = tabControl1.SelectedTabPageIndex;
        }
        /// <summary>
        /// Starts a run from the UI thread. The model must pass validation and be saved first, so a
        /// run always follows a database save, and the water model must hold at least one asset.
        /// The work runs in DoWorkModelRun on the progress form's background worker, which is
        /// attached before Init. The shared ProgressStatusInfo is published on ModelService before
        /// the form is shown, so the worker and RunModel can read its cancel state.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            if (!ValidateInputData()) return;
            if (!SaveData()) return;
            if (m_pModelInfo == null) return;
            WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
            if (pWaterModelInfo == null || pWaterModelInfo.TotalAssets() < 1)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Error);
                return;
            }
            
            ProgressStatusInfo pStatusInfo = new ProgressStatusInfo("Surge Analysis Status");
            pStatusInfo.Cancelable = true;
            frmCreateProgressStatus frmProgress = new frmCreateProgressStatus();
            frmProgress.BackgroundWorker.DoWork += DoWorkModelRun;
            // If the progress form cannot be set up, nothing is published and no work starts.
            if (!frmProgress.Init(pStatusInfo, true)) return;

            ModelService.GetInstance().ProgressStatusInfo = pStatusInfo;
            frmProgress.Show();
        }

        /// <summary>
        /// Runs on the background worker thread. The worker and its event args are stored on the
        /// shared status info, so code reading ModelService's status can report progress and check
        /// cancellation. Controls and views are touched only inside the dispatcher call, which runs
        /// that block on the application's UI thread and waits for it to finish. The shared status
        /// info is cleared at the end whether or not the run succeeded.
        /// </summary>
        private void DoWorkModelRun(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker pWorker = sender as BackgroundWorker;
            ModelService.GetInstance().ProgressStatusInfo.Worker = pWorker;
            ModelService.GetInstance().ProgressStatusInfo.WorkEventArgs = e;

            if (RunModel())
            {
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DocWinData.Instance.RefreshActiveTimeStep();
                    if (DocWinProperty.Instance != null)
                    {
                        DocWinProperty.Instance.RefreshTwinData();
                    }
                    // After a run the button is shown, since RunModel made this model the water
                    // model's surge model.
                    btnStatusReport.Visible = true;
                    Logger.AddLog(LogArea.Twin, LogAction.Run, "Surge", m_pModelInfo.Name, "Run Surge model.");
                }));
            }

            ModelService.GetInstance().ProgressStatusInfo = null;
        }

        /// <summary>
        /// Performs the run and returns true when it gets past the engine call. In order, it:
        /// writes pump files and records their location when SurgeUtl reports creating them; marks
        /// this model as the water model's surge model; exports an input file to the active
        /// scenario path; saves scenario data; calls the engine; and reads the output summary into
        /// the water model. Any exception is shown as a message and returns false, and the cursor
        /// is reset in every case.
        /// </summary>
        private bool RunModel()
        {
            try
            {
                AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
                if (pAssetRegInfo == null) return false;

                WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
                if (pWaterModelInfo == null) return false;

                string sPath = AssetService.GetInstance().GetActiveScenarioModelPath(true);
                if (string.IsNullOrEmpty(sPath)) return false;

                //create Pump File
                m_pModelInfo.PumpFileLocation = "";
                // The pump file location is cleared just before this call, so when no pump files
                // are made, a path left from an earlier run is not exported.
                if (SurgeUtl.CreatePumpFiles())
                {
                    m_pModelInfo.PumpFileLocation = AssetService.GetInstance().GetSurgePumpFileDataPath(false);
                }


                // Set before the export. InitControls compares this name to decide whether the
                // status report button applies to this model.
                pWaterModelInfo.SurgeModel = m_sName;
                
                // If the export fails, a message is shown and the engine is never started, so no
                // output file is produced for this run.
                if (!pWaterModelInfo.ExportEPANETInpFile(sPath, null, null, null,-1, false,
                        null, m_pModelInfo, null, null, null, null, false))
                {
                    ServiceModule.ShowMsg("Could not create Surge input file.", MessageCategory.Error);
                    return false;
                }

                AssetService.GetInstance().SaveActiveScenarioData();

                string sError = "";

                Cursor.Current = Cursors.WaitCursor;

                // The output path gets a trailing space so the replace below matches only an
                // extension at the very end. For example, "a.out" becomes "a.out " and then
                // "a.surgeout", while ".out" followed by a folder separator inside the path does
                // not match.
                string sOutPath = AssetService.GetInstance().GetModelOutputPath(pAssetRegInfo.ActiveScenario,
                    "", true) + " ";
                sOutPath = sOutPath.Replace(".out ", ".surgeout");

                // sError receives the engine's message and is reused below by the output summary
                // reader.
                bool bRunOK = ModelService.GetInstance().RunSurge(sPath, ref sError,sOutPath);
                if (bRunOK)
                {
                    ProgressStatusInfo pStatusInfo = ModelService.GetInstance().ProgressStatusInfo;
                    // A canceled run shows a message and skips reading output, but still reaches
                    // the final return true, so DoWorkModelRun refreshes the views for it as well.
                    if (pStatusInfo != null && pStatusInfo.Canceled)
                    {
                        ServiceModule.ShowMsg("Surge run has been canceled.", MessageCategory.Error);
                    }
                    else
                    {
                        // The summary is read using the registry's flow precision, output
                        // precision and unit settings. A read error is reported but does not make
                        // the run count as failed.
                        ServiceModule.ShowMsg("Surge run was successful.", MessageCategory.Error);
                        //read output file
                        if (!pWaterModelInfo.ReadSurgeOutputSummary(sOutPath, ref sError, pAssetRegInfo.FlowPrecision,
                                pAssetRegInfo.OutputPrecision, pAssetRegInfo.WaterUnitInfos))
                        {
                            ServiceModule.ShowMsg("Error reading output file. " + sError, MessageCategory.Error);
                        }
                    }
                }
                else
                {
                    ProgressStatusInfo pStatusInfo = ModelService.GetInstance().ProgressStatusInfo;
                    // While a progress status exists, the failure goes to the shared message area;
                    // otherwise it falls back to a message box.
                    if (pStatusInfo != null)
                    {
                        ServiceModule.ShowMsg("Surge run failed.", MessageCategory.Error);
                    }
                    else MessageBox.Show("Surge run failed.", "Run Status");
                    
                    return false;
                }

                ServiceModule.ShowMsg("Surge run was successful.", MessageCategory.Error);
                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                return false;
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        /// <summary>
        /// The surge report sits beside the scenario's normal report, and its path is that report
        /// path with ".rpt" replaced by ".surgerpt". For example, "a.rpt" becomes "a.surgerpt". A
        /// missing file is reported instead of opened.
        /// </summary>
        private void btnStatusReport_Click(object sender, EventArgs e)
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return;
            string sPath = AssetService.GetInstance().GetModelReportPath(pAssetRegInfo.ActiveScenario, true);
            if (string.IsNullOrEmpty(sPath)) return;
            sPath = sPath.Replace(".rpt", ".surgerpt");
            if (!File.Exists(sPath))
            {
                ServiceModule.ShowMsg("Could not find status report file.", MessageCategory.Error);
                return;
            }

            ModelService.GetInstance().OpenReport(sPath);
        }

        private void btnImport_Click(object sender, EventArgs e)
        {

        }

        private void btnResetDefault_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Lets the user pick the focused row's asset on the map. Any live selection already in
        /// progress is canceled first. The asset type requested follows the row type: a pump for
        /// pump rows, a valve for valve rows, and a junction for every other type. An empty result,
        /// as when nothing is picked, leaves the row unchanged.
        /// </summary>
        private void btnOperationSelect_Click(object sender, EventArgs e)
        {
            if (gridViewOperation.GetFocusedRow() == null) return;
            SurgeOperationChange pRow = gridViewOperation.GetFocusedRow() as SurgeOperationChange;
            if (pRow == null) return;
            string sID = "";
            AssetModule.CancelLiveSelect();
            if (pRow.Type == SurgeOperationChangeType.Pump)
            {
                ServiceModule.ShowMsg("Please select a pump on the map.", MessageCategory.Error);
                sID = AssetModule.GetLiveSelectAsset(this, AssetIDType.WaterPump);
            }
            else if (pRow.Type == SurgeOperationChangeType.Valve)
            {
                ServiceModule.ShowMsg("Please select a valve on the map.", MessageCategory.Error);
                sID = AssetModule.GetLiveSelectAsset(this, AssetIDType.WaterValve);
            }
            else
            {
                ServiceModule.ShowMsg("Please select a junction on the map.", MessageCategory.Error);
                sID = AssetModule.GetLiveSelectAsset(this, AssetIDType.WaterJunction);
            }
            if (string.IsNullOrEmpty(sID)) return;

            pRow.AssetID = sID;

            // RefreshData makes the grid show the asset ID that was set directly on the bound
            // object.
            gridViewOperation.RefreshData();
        }

        /// <summary>
        /// Clears the bound list after a Yes answer. An empty or missing list returns without
        /// asking. Because the list is the model's own, the model's operation changes become empty
        /// too.
        /// </summary>
        private void btnOperationClear_Click(object sender, EventArgs e)
        {
            if ( gridOperation.DataSource == null) return;
            var pList = gridOperation.DataSource as List<SurgeOperationChange>;
            if (pList == null || pList.Count < 1) return;
            DialogResult iResult = MessageBox.Show("Do you want to clear Operation Change data?", "Surge",
                MessageBoxButtons.YesNo);
            if (!(iResult == DialogResult.Yes)) return;
            pList.Clear();
            gridViewOperation.RefreshData();
        }

        /// <summary>
        /// Resizes the list to an exact row count the user enters. Canceling the input box gives an
        /// empty string and returns. Text that does not parse becomes 0 through Str2Int and is
        /// rejected, as is any count below 1. Shrinking removes rows from the end, and growing
        /// appends blank rows. For example, 7 rows with a target of 5 removes index 6 and then
        /// index 5; 3 rows with a target of 5 appends two rows.
        /// </summary>
        private void btnOperationRows_Click(object sender, EventArgs e)
        {
            string rowCount = Microsoft.VisualBasic.Interaction.InputBox("Please enter the number of rows.", "Number of Rows", "5");
            if (string.IsNullOrEmpty(rowCount)) return;
            int iCount = StringHandling.Str2Int(rowCount, 0);
            if (iCount <= 0)
            {
                ServiceModule.ShowMsg("Invalid number of rows.", MessageCategory.Error);
                return;
            }

            if (gridOperation.DataSource == null) gridOperation.DataSource = new List<SurgeOperationChange>();
            var pList = gridOperation.DataSource as List<SurgeOperationChange>;
            int iOriginCount = pList.Count;
            if (iOriginCount == iCount) return;

            if (iOriginCount > iCount)
            {
                for (int i = 0; i < iOriginCount - iCount; i++)
                {
                    pList.RemoveAt(iOriginCount - i - 1);
                }
            }
            else
            {
                for (int i = 0; i < iCount - iOriginCount; i++)
                {
                    pList.Add(new SurgeOperationChange());
                }
            }

            gridViewOperation.RefreshData();
        }

        /// <summary>
        /// Appends a blank row at the end. The grid shows it only after RefreshData, because a
        /// plain List raises no change notifications.
        /// </summary>
        private void btnOperationAdd_Click(object sender, EventArgs e)
        {
            if (gridOperation.DataSource == null) gridOperation.DataSource = new List<SurgeOperationChange>();
            var pList = gridOperation.DataSource as List<SurgeOperationChange>;
            pList.Add(new SurgeOperationChange());
            gridViewOperation.RefreshData();
        }

        /// <summary>
        /// Removes only the focused row, by object reference, from the bound list; other rows in a
        /// multiselection are kept.
        /// </summary>
        private void btnOperationDelete_Click(object sender, EventArgs e)
        {
            if (gridViewOperation.GetFocusedRow() == null) return;
            SurgeOperationChange pRow = gridViewOperation.GetFocusedRow() as SurgeOperationChange;
            if (pRow == null) return;
            var pList = gridOperation.DataSource as List<SurgeOperationChange>;
            if (pList != null)
            {
                pList.Remove(pRow);
                gridViewOperation.RefreshData();
            }
        }

        private void btnOperationZoom_Click(object sender, EventArgs e)
        {
            if (gridViewOperation.GetFocusedRow() == null) return;
            SurgeOperationChange pRow = gridViewOperation.GetFocusedRow() as SurgeOperationChange;
            if (pRow == null) return;
            if (string.IsNullOrEmpty(pRow.AssetID)) return;
            
            // Pumps and valves are zoomed to as links and every other type as a node, matching the
            // select handler's junction default.
            if (pRow.Type == SurgeOperationChangeType.Pump || pRow.Type == SurgeOperationChangeType.Valve)
                GISTools.ZoomToAsset(AssetIDType.WaterLink, pRow.AssetID);
            else
                GISTools.ZoomToAsset(AssetIDType.WaterNode, pRow.AssetID);
        }

        /// <summary>
        /// KeyPreview is on, so F1 reaches this handler even while a grid or text box has focus,
        /// and opens this form's help topic.
        /// </summary>
        private void frmEditSurgeModel_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
                AssetModule.ShowHelp(this, 76);
        }

        /// <summary>
        /// Replaces the CurveID editor with a new drop-down built from the current curve list, so a
        /// curve created since ReadData appears in it. Returns early when the grid has no columns.
        /// </summary>
        private void ResetCurveCombo()
        {
            if (gridViewOperation.Columns == null || gridViewOperation.Columns.Count < 1) return;
            string[] pCurveIDList = EditorComboData.GetComboValueArray(ComboDataType.Curve, true);
            RepositoryItemComboBox Cb = new RepositoryItemComboBox();
            Cb.Items.AddRange(pCurveIDList);
            gridOperation.RepositoryItems.Add(Cb);
            gridViewOperation.Columns["CurveID"].ColumnEdit = Cb;
            gridViewOperation.RefreshData();
        }

        /// <summary>
        /// Creates a curve through the model command service and, if one is made, puts its ID on
        /// the focused row. The command type is Pump for a pump row and Curve otherwise, including
        /// when no row is focused. The new curve starts from the values of SurgeModelInfo's
        /// template curve.
        /// </summary>
        private void btnOperationAddCurve_Click(object sender, EventArgs e)
        {
            SurgeOperationChange pRow = null;
            if (gridViewOperation.GetFocusedRow() != null)
            {
                pRow = gridViewOperation.GetFocusedRow() as SurgeOperationChange;
            }
            Curve pCurve = SurgeModelInfo.GetNewOperationChangeCurve();
            if (pCurve == null) return;
            ModelCmdType iType = ModelCmdType.Curve;
            if (pRow != null && pRow.Type == SurgeOperationChangeType.Pump) iType = ModelCmdType.Pump;
            ModelCmdInfo pCmdInfo = new ModelCmdInfo()
            {
                ModelCmdType = iType,
                ID = "",
                DataObject = pCurve.Values,
                SubType = 4
            };
            ModelService.GetInstance().RunModelCmd(pCmdInfo);
            // The command fills ID on the same info object. An empty ID after the call means no
            // curve was created, so the method changes nothing.
            string sID = pCmdInfo.ID;
            if (string.IsNullOrEmpty(sID)) return;
            // The drop-down is rebuilt before the row gets the new ID, so the editor already lists
            // that ID.
            ResetCurveCombo();
            if (pRow != null)
            {
                pRow.CurveID = sID;
                gridOperation.RefreshDataSource();
            }
            
        }

        /// <summary>
        /// Opens the focused row's existing curve through the same command path, using the Pump
        /// command for pump rows and Curve otherwise. A row with no curve ID does nothing, and the
        /// row itself is not changed here.
        /// </summary>
        private void btnOperationEditCurve_Click(object sender, EventArgs e)
        {
            if (gridViewOperation.GetFocusedRow() == null) return;
            SurgeOperationChange pRow = gridViewOperation.GetFocusedRow() as SurgeOperationChange;
            if (pRow == null) return;
            string sID = pRow.CurveID;
            if (string.IsNullOrEmpty(sID)) return;
            ModelCmdType iType = ModelCmdType.Curve;
            if (pRow.Type == SurgeOperationChangeType.Pump) iType = ModelCmdType.Pump;
            ModelService.GetInstance().RunModelCmd(new ModelCmdInfo()
            {
                ModelCmdType = iType,
                ID = sID
            });
        }

        private async void btnWaveLoad_Click(object sender, EventArgs e)
        {
            // Loads every pipe with the default speed of 4000, replacing the current list.
            ApplyWaveSpeed(4000,false);
        }

        /// <summary>
        /// Fills the pipe wave speed list from the pipe layer. Asset IDs are read from the layer's
        /// asset ID field, for all features or only the selected ones. Each ID is kept only if the
        /// water model has an active pipe with that ID. Any lookup failure shows a message and
        /// leaves the list as it was. With rSpeed 350 in selection mode, selected pipe P1 (already
        /// listed) gets speed 350, P2 (not listed) is appended with 350, and all other rows stay.
        /// </summary>
        private async void ApplyWaveSpeed(double rSpeed = 4000.0,bool bSelectionOnly = false)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital Twin data is empty.", MessageCategory.Error);
                return;
            }

            FeatureLayer pLayer = AssetModule.GetPipeLayer();
            if (pLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate pipe layer.", MessageCategory.Error);
                return;
            }

            // The field name comes from the registry settings; a negative index means the layer
            // does not have that field.
            int nAssetIDField = await LayerWrapper.FindFieldAsync(pLayer, pRegInfo.GetPipeAssetIDField());
            if (nAssetIDField < 0) {
                ServiceModule.ShowMsg("Could not locate asset ID field.", MessageCategory.Error);
                return;
            }

            List<string> pList = await AssetModule.GetAssetListAsync(pLayer, nAssetIDField, "", true, bSelectionOnly);
            if (pList == null || pList.Count < 1)
            {
                ServiceModule.ShowMsg("Digital Twin records are empty.", MessageCategory.Error);
                return;
            }
            
            if (m_pModelInfo.PipeWaveSpeeds == null) m_pModelInfo.PipeWaveSpeeds = new List<PipeWaveSpeed>();
            // The list is cleared before it is refilled, unless only selected pipes are applied.
            // In that case the selected pipes' rows are updated or added and other rows are kept.
            // An empty pipe list returns above this point, so existing rows survive that case.
            if (!bSelectionOnly) m_pModelInfo.PipeWaveSpeeds.Clear();
            Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary(false);
            foreach (string sID in pList)
            {
                if (string.IsNullOrEmpty(sID)) continue;
                if (!pPipeDict.ContainsKey(sID)) {
                    continue;
                }
                if (!pPipeDict[sID].Active) {
                    continue;
                }
                // Looking for an existing row is needed only in selection mode, because a full
                // load has just emptied the list.
                PipeWaveSpeed pExisting = bSelectionOnly ? m_pModelInfo.PipeWaveSpeeds.FirstOrDefault(p => p != null && p.AssetID == sID) : null;
                if (pExisting != null) pExisting.Speed = rSpeed;
                else m_pModelInfo.PipeWaveSpeeds.Add(new PipeWaveSpeed {AssetID = sID, Speed = rSpeed});
            }
            gridViewWave.RefreshData();
        }

        /// <summary>
        /// Uses the same resize rules as btnOperationRows_Click, applied to the pipe wave speed
        /// list.
        /// </summary>
        private void btnWaveRows_Click(object sender, EventArgs e)
        {
            string rowCount = Microsoft.VisualBasic.Interaction.InputBox("Please enter the number of rows.", "Number of Rows", "5");
            if (string.IsNullOrEmpty(rowCount)) return;
            int iCount = StringHandling.Str2Int(rowCount, 0);
            if (iCount <= 0)
            {
                ServiceModule.ShowMsg("Invalid number of rows.", MessageCategory.Error);
                return;
            }

            if (gridWave.DataSource == null) gridWave.DataSource = new List<PipeWaveSpeed>();
            var pList = gridWave.DataSource as List<PipeWaveSpeed>;
            int iOriginCount = pList.Count;
            if (iOriginCount == iCount) return;

            if (iOriginCount > iCount)
            {
                for (int i = 0; i < iOriginCount - iCount; i++)
                {
                    pList.RemoveAt(iOriginCount - i - 1);
                }
            }
            else
            {
                for (int i = 0; i < iCount - iOriginCount; i++)
                {
                    pList.Add(new PipeWaveSpeed());
                }
            }

            gridViewWave.RefreshData();
        }

        private void btnWaveAdd_Click(object sender, EventArgs e)
        {
            if (gridWave.DataSource == null) gridWave.DataSource = new List<PipeWaveSpeed>();
            var pList = gridWave.DataSource as List<PipeWaveSpeed>;
            pList.Add(new PipeWaveSpeed());
            gridViewWave.RefreshData();
        }

        private void btnWaveDelete_Click(object sender, EventArgs e)
        {
            if (gridViewWave.GetFocusedRow() == null) return;
            PipeWaveSpeed pRow = gridViewWave.GetFocusedRow() as PipeWaveSpeed;
            if (pRow == null) return;
            var pList = gridWave.DataSource as List<PipeWaveSpeed>;
            if (pList != null)
            {
                pList.Remove(pRow);
                gridViewWave.RefreshData();
            }
        }

        /// <summary>
        /// Asks before clearing. Because the list is bound to the model, this also empties the
        /// model's wave speeds.
        /// </summary>
        private void btnWaveClear_Click(object sender, EventArgs e)
        {
            if ( gridWave.DataSource == null) return;
            var pList = gridWave.DataSource as List<PipeWaveSpeed>;
            if (pList == null || pList.Count < 1) return;
            DialogResult iResult = MessageBox.Show("Do you want to clear Pipe Wave Speed data?", "Surge",
                MessageBoxButtons.YesNo);
            if (!(iResult == DialogResult.Yes)) return;
            pList.Clear();
            gridViewWave.RefreshData();
        }

        private void btnWaveZoom_Click(object sender, EventArgs e)
        {
            if (gridViewWave.GetFocusedRow() == null) return;
            PipeWaveSpeed pRow = gridViewWave.GetFocusedRow() as PipeWaveSpeed;
            if (pRow == null) return;
            if (string.IsNullOrEmpty(pRow.AssetID)) return;

            // Wave speed rows always refer to pipes, so the zoom uses the pipe asset type.
            GISTools.ZoomToAsset(AssetIDType.WaterPipe, pRow.AssetID);
        }

        /// <summary>
        /// Uses the same resize rules as btnOperationRows_Click, applied to the surge tank list.
        /// </summary>
        private void btnSurgeTankRows_Click(object sender, EventArgs e)
        {
            string rowCount = Microsoft.VisualBasic.Interaction.InputBox("Please enter the number of rows.", "Number of Rows", "5");
            if (string.IsNullOrEmpty(rowCount)) return;
            int iCount = StringHandling.Str2Int(rowCount, 0);
            if (iCount <= 0)
            {
                ServiceModule.ShowMsg("Invalid number of rows.", MessageCategory.Error);
                return;
            }

            if (gridSurgeTank.DataSource == null) gridSurgeTank.DataSource = new List<SurgeTank>();
            var pList = gridSurgeTank.DataSource as List<SurgeTank>;
            int iOriginCount = pList.Count;
            if (iOriginCount == iCount) return;

            if (iOriginCount > iCount)
            {
                for (int i = 0; i < iOriginCount - iCount; i++)
                {
                    pList.RemoveAt(iOriginCount - i - 1);
                }
            }
            else
            {
                for (int i = 0; i < iCount - iOriginCount; i++)
                {
                    pList.Add(new SurgeTank());
                }
            }

            gridViewSurgeTank.RefreshData();
        }

        private void btnSurgeTankAdd_Click(object sender, EventArgs e)
        {
            if (gridSurgeTank.DataSource == null) gridSurgeTank.DataSource = new List<SurgeTank>();
            var pList = gridSurgeTank.DataSource as List<SurgeTank>;
            pList.Add(new SurgeTank());
            gridViewSurgeTank.RefreshData();
        }

        private void btnSurgeTankDelete_Click(object sender, EventArgs e)
        {
            if (gridViewSurgeTank.GetFocusedRow() == null) return;
            SurgeTank pRow = gridViewSurgeTank.GetFocusedRow() as SurgeTank;
            if (pRow == null) return;
            var pList = gridSurgeTank.DataSource as List<SurgeTank>;
            if (pList != null)
            {
                pList.Remove(pRow);
                gridViewSurgeTank.RefreshData();
            }
        }

        private void btnSurgeTankClear_Click(object sender, EventArgs e)
        {
            if ( gridSurgeTank.DataSource == null) return;
            var pList = gridSurgeTank.DataSource as List<SurgeTank>;
            if (pList == null || pList.Count < 1) return;
            DialogResult iResult = MessageBox.Show("Do you want to clear Surge Tank data?", "Surge",
                MessageBoxButtons.YesNo);
            if (!(iResult == DialogResult.Yes)) return;
            pList.Clear();
            gridViewSurgeTank.RefreshData();
        }

        /// <summary>
        /// Surge tanks sit on junctions, so the live pick asks only for a junction. A canceled pick
        /// leaves the row's asset ID unchanged.
        /// </summary>
        private void btnSurgeTankSelect_Click(object sender, EventArgs e)
        {
            SurgeTank pRow = gridViewSurgeTank.GetFocusedRow() as SurgeTank;
            if (pRow == null) return;
            string sID = "";
            AssetModule.CancelLiveSelect();
            
            ServiceModule.ShowMsg("Please select a junction on the map.", MessageCategory.Error);
            sID = AssetModule.GetLiveSelectAsset(this, AssetIDType.WaterJunction);
            
            if (string.IsNullOrEmpty(sID)) return;

            pRow.AssetID = sID;

            gridViewSurgeTank.RefreshData();
        }

        private void btnSurgeTankZoom_Click(object sender, EventArgs e)
        {
            if (gridViewSurgeTank.GetFocusedRow() == null) return;
            SurgeTank pRow = gridViewSurgeTank.GetFocusedRow() as SurgeTank;
            if (pRow == null) return;
            if (string.IsNullOrEmpty(pRow.AssetID)) return;
            
            // The tank's asset ID is a junction ID, so the zoom uses the node type.
            GISTools.ZoomToAsset(AssetIDType.WaterNode, pRow.AssetID);
            
        }

        /// <summary>
        /// Graphs the surge results for the junction under the focused tank. The junction's model
        /// element info is fetched for the active time step; a missing water model or element shows
        /// nothing. The graph form opens only if its Init accepts the data.
        /// </summary>
        private void btnSurgeTankGraph_Click(object sender, EventArgs e)
        {
            if (gridViewSurgeTank.GetFocusedRow() == null) return;
            SurgeTank pRow = gridViewSurgeTank.GetFocusedRow() as SurgeTank;
            if (pRow == null) return;
            if (string.IsNullOrEmpty(pRow.AssetID))
            {
                ServiceModule.ShowMsg("Junction ID is empty.", MessageCategory.Error);
                return;
            }
            
            WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
            if (pWaterModelInfo == null) return;

            object pOutput = pWaterModelInfo.GetModelElmInfo(WaterAssetType.Junction, pRow.AssetID,ModelWrapper.GetActiveTimeStep());
            
            if (pOutput == null) return;
            frmSurgeGraph frmGraph = new frmSurgeGraph();
            if (!frmGraph.Init(pOutput,true,null, true)) return;

            
            frmGraph.ShowDialog(this);
        }

        /// <summary>
        /// Edits the focused tank in a detail dialog. The grid is refreshed only when the dialog
        /// reports m_bOK.
        /// </summary>
        private void btnSurgeTankProperty_Click(object sender, EventArgs e)
        {
            if (gridViewSurgeTank.GetFocusedRow() == null) return;
            SurgeTank pRow = gridViewSurgeTank.GetFocusedRow() as SurgeTank;
            if (pRow == null) return;
            var frm = new frmSurgeTank();
            if (!frm.Init(pRow)) return;
            frm.ShowDialog(this);

            if (!frm.m_bOK) return;
            gridViewSurgeTank.RefreshData();
        }

        /// <summary>
        /// Uses the same resize rules as btnOperationRows_Click, applied to the surge valve list.
        /// </summary>
        private void btnSurgeValveRows_Click(object sender, EventArgs e)
        {
            string rowCount = Microsoft.VisualBasic.Interaction.InputBox("Please enter the number of rows.", "Number of Rows", "5");
            if (string.IsNullOrEmpty(rowCount)) return;
            int iCount = StringHandling.Str2Int(rowCount, 0);
            if (iCount <= 0)
            {
                ServiceModule.ShowMsg("Invalid number of rows.", MessageCategory.Error);
                return;
            }

            if (gridSurgeValve.DataSource == null) gridSurgeValve.DataSource = new List<SurgeValve>();
            var pList = gridSurgeValve.DataSource as List<SurgeValve>;
            int iOriginCount = pList.Count;
            if (iOriginCount == iCount) return;

            if (iOriginCount > iCount)
            {
                for (int i = 0; i < iOriginCount - iCount; i++)
                {
                    pList.RemoveAt(iOriginCount - i - 1);
                }
            }
            else
            {
                for (int i = 0; i < iCount - iOriginCount; i++)
                {
                    pList.Add(new SurgeValve());
                }
            }

            gridViewSurgeValve.RefreshData();
        }

        private void btnSurgeValveAdd_Click(object sender, EventArgs e)
        {
            if (gridSurgeValve.DataSource == null) gridSurgeValve.DataSource = new List<SurgeValve>();
            var pList = gridSurgeValve.DataSource as List<SurgeValve>;
            pList.Add(new SurgeValve());
            gridViewSurgeValve.RefreshData();
        }

        private void btnSurgeValveDelete_Click(object sender, EventArgs e)
        {
            if (gridViewSurgeValve.GetFocusedRow() == null) return;
            SurgeValve pRow = gridViewSurgeValve.GetFocusedRow() as SurgeValve;
            if (pRow == null) return;
            var pList = gridSurgeValve.DataSource as List<SurgeValve>;
            if (pList != null)
            {
                pList.Remove(pRow);
                gridViewSurgeValve.RefreshData();
            }
        }

        private void btnSurgeValveClear_Click(object sender, EventArgs e)
        {
            if ( gridSurgeValve.DataSource == null) return;
            var pList = gridSurgeValve.DataSource as List<SurgeValve>;
            if (pList == null || pList.Count < 1) return;
            DialogResult iResult = MessageBox.Show("Do you want to clear Surge Valve data?", "Surge",
                MessageBoxButtons.YesNo);
            if (!(iResult == DialogResult.Yes)) return;
            pList.Clear();
            gridViewSurgeValve.RefreshData();
        }

        /// <summary>
        /// The valve's own asset is picked as a valve on the map; a canceled pick leaves AssetID
        /// unchanged.
        /// </summary>
        private void btnSurgeValveSelect_Click(object sender, EventArgs e)
        {
            SurgeValve pRow = gridViewSurgeValve.GetFocusedRow() as SurgeValve;
            if (pRow == null) return;
            string sID = "";
            AssetModule.CancelLiveSelect();
            ServiceModule.ShowMsg("Please select a valve on the map.", MessageCategory.Error);
            sID = AssetModule.GetLiveSelectAsset(this, AssetIDType.WaterValve);
            
            if (string.IsNullOrEmpty(sID)) return;

            pRow.AssetID = sID;

            gridViewSurgeValve.RefreshData();
        }

        private void btnSurgeValveZoom_Click(object sender, EventArgs e)
        {
            if (gridViewSurgeValve.GetFocusedRow() == null) return;
            SurgeValve pRow = gridViewSurgeValve.GetFocusedRow() as SurgeValve;
            if (pRow == null) return;
            if (string.IsNullOrEmpty(pRow.AssetID)) return;
            
            // Surge valve rows refer to valves, so the zoom uses the valve asset type.
            GISTools.ZoomToAsset(AssetIDType.WaterValve, pRow.AssetID);
        }

        /// <summary>
        /// Edits the focused valve in a detail dialog. The grid is refreshed only when the dialog
        /// reports m_bOK.
        /// </summary>
        private void btnSurgeValveProperties_Click(object sender, EventArgs e)
        {
            if (gridViewSurgeValve.GetFocusedRow() == null) return;
            SurgeValve pRow = gridViewSurgeValve.GetFocusedRow() as SurgeValve;
            if (pRow == null) return;
            var frm = new frmSurgeValve();
            if (!frm.Init(pRow)) return;
            frm.ShowDialog(this);

            if (!frm.m_bOK) return;
            gridViewSurgeValve.RefreshData();
        }

        /// <summary>
        /// Sets the valve's monitoring node, a separate junction stored in NodeID rather than in
        /// the valve's own AssetID.
        /// </summary>
        private void btnSurgeValveMonitoringNode_Click(object sender, EventArgs e)
        {
            SurgeValve pRow = gridViewSurgeValve.GetFocusedRow() as SurgeValve;
            if (pRow == null) return;
            string sID = "";
            AssetModule.CancelLiveSelect();
            
            ServiceModule.ShowMsg("Please select a junction on the map.", MessageCategory.Error);
            sID = AssetModule.GetLiveSelectAsset(this, AssetIDType.WaterJunction);
            if (string.IsNullOrEmpty(sID)) return;

            pRow.NodeID = sID;

            gridViewSurgeValve.RefreshData();
        }

        private void toolStripOperation_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            // Validate pushes the value of a cell still being edited into its bound row, so
            // toolbar actions see posted data. All six tool strips use this same handler body.
            this.Validate();
        }

        private void toolStripMain_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            this.Validate();
        }

        private void toolStripWave_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            this.Validate();
        }

        private void toolStripSurgeTank_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            this.Validate();
        }

        private void toolStripSurgeValve_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            this.Validate();
        }

        private void toolStripLeak_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            this.Validate();
        }

        /// <summary>
        /// Edits the focused operation change in a detail dialog. The grid is refreshed only when
        /// the dialog reports m_bOK.
        /// </summary>
        private void btnOperationProperties_Click(object sender, EventArgs e)
        {
            if (gridViewOperation.GetFocusedRow() == null) return;
            SurgeOperationChange pRow = gridViewOperation.GetFocusedRow() as SurgeOperationChange;
            if (pRow == null) return;
            var frm = new frmOperationChange();
            if (!frm.Init(pRow)) return;
            frm.ShowDialog(this);

            if (!frm.m_bOK) return;
            gridViewOperation.RefreshData();
        }

        private void btnSurgeLeakDelete_Click(object sender, EventArgs e)
        {
            if (gridViewLeak.GetFocusedRow() == null) return;
            SurgeLeak pRow = gridViewLeak.GetFocusedRow() as SurgeLeak;
            if (pRow == null) return;
            var pList = gridLeak.DataSource as List<SurgeLeak>;
            if (pList != null)
            {
                pList.Remove(pRow);
                gridViewLeak.RefreshData();
            }
        }

        /// <summary>
        /// Asks before clearing. Because the list is bound to the model, this also empties the
        /// model's pipe breaks.
        /// </summary>
        private void btnSurgeLeakClear_Click(object sender, EventArgs e)
        {
            if ( gridLeak.DataSource == null) return;
            var pList = gridLeak.DataSource as List<SurgeLeak>;
            if (pList == null || pList.Count < 1) return;
            DialogResult iResult = MessageBox.Show("Do you want to clear pipe break data?", "Surge",
                MessageBoxButtons.YesNo);
            if (!(iResult == DialogResult.Yes)) return;
            pList.Clear();
            gridViewLeak.RefreshData();
        }

        /// <summary>
        /// Picks a pipe on the map and puts it on the focused break row, or on a new row when none
        /// is focused. This is how break rows are created, since this tab's Rows and Add buttons
        /// are hidden. Unlike the other select handlers, the pick happens before any row is looked
        /// at.
        /// </summary>
        private void btnSurgeLeakSelectPipe_Click(object sender, EventArgs e)
        {
            string sID = "";
            AssetModule.CancelLiveSelect();
            
            ServiceModule.ShowMsg("Please select a pipe on the map.", MessageCategory.Error);
            sID = AssetModule.GetLiveSelectAsset(this, AssetIDType.WaterPipe);
            
            if (string.IsNullOrEmpty(sID)) return;
            if (gridLeak.DataSource == null) gridLeak.DataSource = new List<SurgeLeak>();
            var pList = gridLeak.DataSource as List<SurgeLeak>;
            SurgeLeak pRow = gridViewLeak.GetFocusedRow() as SurgeLeak;
            if (pRow == null)
            {
                pRow = new SurgeLeak();
                pList.Add(pRow);
                // Reassigning keeps the model pointing at the bound list, including when that list
                // was created just above.
                m_pModelInfo.SurgeLeaks = pList;
            }
            pRow.AssetID = sID;

            gridViewLeak.RefreshData();
        }

        private void btnSurgeLeakZoom_Click(object sender, EventArgs e)
        {
            if (gridViewLeak.GetFocusedRow() == null) return;
            SurgeLeak pRow = gridViewLeak.GetFocusedRow() as SurgeLeak;
            if (pRow == null) return;
            if (string.IsNullOrEmpty(pRow.AssetID)) return;
            // Break rows refer to pipes, so the zoom uses the pipe asset type.
            GISTools.ZoomToAsset(AssetIDType.WaterPipe, pRow.AssetID);
        }

        /// <summary>
        /// Opens the wave speed calculator on the model's stored calculator settings, which are
        /// created on first use so they are saved with the model. The current pipe selection count
        /// is handed to the form before Init. The handler attached below acts only when the result
        /// is to be applied to the selection; in that case ApplyWaveSpeed runs in selection mode
        /// with the calculated speed.
        /// </summary>
        private async void btnCalculator_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo == null) return;
            if (m_pModelInfo.WaveSpeedCalculator == null) m_pModelInfo.WaveSpeedCalculator = new WaveSpeed();
            var frm = new frmWaveSpeed();
            long selectionCount = await AssetModule.GetSelectionCount(AssetIDType.WaterPipe);
            frm.m_nSelection = (int)selectionCount;
            if (!frm.Init(m_pModelInfo.WaveSpeedCalculator)) return;
            frm.WaveSpeedCalculated += (a, args) =>
            {
                double rSpeed = args.CalculatedSpeed;
                bool bApplyToSelection = args.ApplyToSelection;
                // Applying to the selection updates or adds the rows for the selected pipes only,
                // and keeps the rows for all other pipes.
                if (bApplyToSelection) ApplyWaveSpeed(rSpeed, true);
            };
            frm.ShowDialog(this);
        }
    }

}
