/*
 * Edits the list of hydrant fire flow tests held by one calibration info object. It runs a GA
 * roughness calibration on that data and can apply the calibrated roughness to the pipes of the
 * loaded water model. Init must run before the form is used; it stores the object that every
 * handler reads and changes in place. A run validates the input, writes AutoCalibration.inp, then
 * calls the solver on a background worker and parses AutoCalibration.rpt2 into the roughness
 * groups and each pressure record's Model value. Sub-dialogs get JSON copies of the data and
 * commit only on OK, and on closing the user chooses whether AssetService stores the object.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using DevExpress.Utils.Menu;
using DevExpress.XtraGrid.Menu;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using CyneTra.Application;
using CyneTra.AssetModule.Report;
using CyneTra.Core.Calibration;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Newtonsoft.Json;

namespace CyneTra.AssetModule
{
    /// <summary>
    /// Dialog over one FireflowTestCalInfo. The grid is bound straight to its FireflowTests list,
    /// so every edit, paste and row change alters the object passed to Init in place.
    /// </summary>
    public class frmEditFireflowTestCal : Form
    {
        /// <summary>
        /// Set only by Init. The grid binds to its FireflowTests list, and handlers such as Add,
        /// Rows and Show on Map read it without a null check, so Init must run before the form is
        /// shown or any button is clicked.
        /// </summary>
        FireflowTestCalInfo m_pCalibrationInfo;

        /// <summary>
        /// Controls created and wired in InitializeComponent. toolStrip7 holds the run, grouping,
        /// roughness, apply and options buttons; toolStripOperation holds the buttons that act on
        /// the test rows.
        /// </summary>
        private System.Windows.Forms.ToolStrip toolStrip7;
        private System.Windows.Forms.ToolStripButton btnRun;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator3;
        private System.Windows.Forms.ToolStripButton btnOptions;
        private System.Windows.Forms.ToolStripButton btnApplyModel;
        private System.Windows.Forms.ToolStripButton btnGrouping;
        private System.Windows.Forms.TabControl tabControl1;
        private System.Windows.Forms.TabPage tabPage1;
        /// <summary>
        /// gridPressure shows the FireflowTests list through its main view gridViewPressure. No
        /// columns are declared in InitializeComponent, and CheckBoundaryConditionStatus looks one
        /// up by the name Time.
        /// </summary>
        private DevExpress.XtraGrid.GridControl gridPressure;
        private DevExpress.XtraGrid.Views.Grid.GridView gridViewPressure;
        private System.Windows.Forms.ToolStrip toolStripOperation;
        private System.Windows.Forms.ToolStripButton btnPressureRows;
        private System.Windows.Forms.ToolStripButton btnPressureAdd;
        private System.Windows.Forms.ToolStripButton btnPressureDelete;
        private System.Windows.Forms.ToolStripButton btnPressureClear;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnPressureSelect;
        private System.Windows.Forms.ToolStripButton btnPressureZoom;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator9;
        private System.Windows.Forms.ToolStripButton btnPressureProperties;
        private System.Windows.Forms.ToolStripButton btnRoughness;
        private System.Windows.Forms.ToolStripButton btnHistogram;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator2;
        /// <summary>
        /// Its Enabled state is set by CheckBoundaryConditionStatus, which runs at the end of
        /// ReadData and again after the Options dialog closes.
        /// </summary>
        private System.Windows.Forms.ToolStripButton btnBoundaryCondition;
        private System.Windows.Forms.ToolStripButton btnPressureClone;
        private System.Windows.Forms.ToolStripButton btnShowOnMap;

        /// <summary>
        /// Returns an empty string when the clipboard is empty or holds no text, so a paste of
        /// non-text data adds nothing.
        /// </summary>
        string ClipboardData
        {
            get
            {
                // The null check comes before GetDataPresent, so an empty clipboard returns an
                // empty string instead of throwing here.
                IDataObject oData = Clipboard.GetDataObject();
                if (oData == null) return "";
                if (oData.GetDataPresent(DataFormats.Text))
                    return (string)oData.GetData(DataFormats.Text);
                else
                    return "";
            }
            set
            {
                Clipboard.SetDataObject(value);
            }
        }

        /// <summary>
        /// Public result flag the caller reads after the form closes. It becomes true only on the
        /// Yes path of frm_FormClosing, after SaveFireflowTestCalInfo is called.
        /// </summary>
        public bool m_bOK = false;

        /// <summary>
        /// Cleared in btnRun_Click before the input file is written, and again on the UI thread
        /// after a successful run.
        /// </summary>
        bool m_bINPCreated = false;

        /// <summary>
        /// True only while Init runs, from before InitControls until after ReadData returns.
        /// </summary>
        bool m_bInit = false;

        private System.ComponentModel.IContainer components = null;

        /// <summary>
        /// Builds the controls only. The form has no data until Init is called.
        /// </summary>
        public frmEditFireflowTestCal()
        {
            InitializeComponent();
        }

        /// <summary>
        /// ReadData runs only when InitControls succeeds; false from either step is returned to the
        /// caller.
        /// </summary>
        public bool Init(FireflowTestCalInfo pCalibrationInfo)
        {
            m_bInit = true;
            // The object is kept by reference, not copied. The caller's object therefore holds
            // every edit, even when the user answers No on closing and nothing is stored.
            m_pCalibrationInfo = pCalibrationInfo;
            bool bInitControls = InitControls();
            if (bInitControls)
                bInitControls = ReadData();

            m_bInit = false;

            return bInitControls;
        }

        /// <summary>
        /// Returns true and does nothing else, so Init always goes on to ReadData.
        /// </summary>
        bool InitControls()
        {
            return true;

        }

        /// <summary>
        /// Sets the caption, binds the grid, sets its selection and copy options, hooks Ctrl+V and
        /// sets the boundary button state. It returns true in every case.
        /// </summary>
        bool ReadData()
        {
            // The " - " separator is added only when a description exists: "Hydrant Flow
            // Calibration - Main" or "Hydrant Flow Calibration - Main - Zone 3".
            this.Text = "Hydrant Flow Calibration - " + m_pCalibrationInfo.Name + (string.IsNullOrEmpty(m_pCalibrationInfo.Description) ? "" : " - ") + m_pCalibrationInfo.Description;


            // The grid needs a real list to bind to, because later Add and Remove calls must hit
            // the same instance the grid shows.
            if (m_pCalibrationInfo.FireflowTests == null) m_pCalibrationInfo.FireflowTests = new List<FireflowTest>();

            // List<T> raises no change notifications, so each handler that changes the list calls
            // RefreshData afterwards.
            gridPressure.DataSource = m_pCalibrationInfo.FireflowTests;
            // MultiSelect must be on so that the CellSelect mode below allows more than one cell.
            gridViewPressure.OptionsSelection.MultiSelect = true;
            // Cell selection lets a block be copied as tab- and newline-separated text, the same
            // layout the paste handler reads.
            gridViewPressure.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
            // With no headers, a copied block holds only cell text. Pasting it back writes values,
            // not column titles, into the first row.
            gridViewPressure.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewPressure.OptionsView.ShowGroupPanel = false;
            // Sorting changes only the displayed order; FireflowTests keeps its order. Paste walks
            // row handles in displayed order, while ReadCalibrationResults indexes the list
            // itself.
            gridViewPressure.OptionsCustomization.AllowSort = true;

            // Hooked on the grid control. grid_ProcessGridKey works on gridViewPressure directly
            // and does not use the sender.
            gridPressure.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);

            // Runs after binding because it changes the Time column. It touches that column only
            // when the view already has columns.
            CheckBoundaryConditionStatus();
            return true;
        }

        /// <summary>
        /// Ctrl+V writes clipboard text into existing rows, starting at the focused cell. Lines go
        /// down the rows and tabs go across the columns. Any exception is swallowed, so a bad paste
        /// leaves the dialog open with whatever cells were already set.
        /// </summary>
        void grid_ProcessGridKey(object sender, KeyEventArgs e)
        {
            try
            {

                // Any other key passes through untouched and keeps the grid's own behaviour.
                if (e.Control && e.KeyCode == Keys.V)
                {
                    // Splitting on both CR and LF with RemoveEmptyEntries stops CRLF line ends
                    // from producing empty rows between pasted lines.
                    string[] pastedRows = ClipboardData.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    // A clipboard that is empty or holds only line breaks returns before Handled
                    // is set, so the grid still processes the key itself.
                    if (pastedRows.Length < 1) return;

                    GridView view = gridViewPressure;
                    if (view == null) return;

                    // Pasting starts at the focused row. Example: with focus on row handle 2,
                    // three clipboard lines fill handles 2, 3 and 4 if all three exist.
                    int currentRow = view.FocusedRowHandle;
                    foreach (string pasteRow in pastedRows)
                    {
                        // The current handle is passed first, then advanced for the next line.
                        AddRow(view, pasteRow, currentRow++);
                        // Pasting never appends rows. Clipboard lines beyond the last grid row are
                        // dropped, so create rows with Rows or Add first.
                        if (!view.IsValidRowHandle(currentRow))
                        {
                            break;
                        }
                    }

                    // Marking the key handled keeps the grid from running its own paste as well.
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }
            }
            catch { }
        }

        /// <summary>
        /// Writes one tab-separated line into the row at rowHandle, column by column. Values are
        /// passed as strings, so converting them to each column's type is left to the grid.
        /// </summary>
        void AddRow(GridView gridView, string data, int rowHandle)
        {
            // Paste already drops empty lines; this check guards any other call with an empty
            // line.
            if (data == string.Empty) return;
            //parse cells
            string[] cells = data.Split('\t');
            // Cells map onto visible columns from the focused one, so a hidden Time column is
            // skipped. Example: with focus on the first visible column, "H1\t5" fills that column
            // and the next visible one.
            int focusedCellIndex = gridView.FocusedColumn.VisibleIndex;
            for (int i = 0; i < cells.Length; i++)
            {
                // Cells past the last visible column are dropped. Example: with 4 visible columns
                // and focus on index 2, a line of three cells writes indexes 2 and 3, then returns
                // at the third.
                if (!(focusedCellIndex + i < gridView.VisibleColumns.Count)) return;
                gridView.SetRowCellValue(rowHandle, gridView.VisibleColumns[focusedCellIndex + i], cells[i]);
            }
        }

        /// <summary>
        /// Only checks that calibration info is set. Returning true lets btnRun_Click go on and
        /// lets the closing handler mark the save as done.
        /// </summary>
        bool SaveData()
        {
            if (m_pCalibrationInfo == null) return false;

            return true;
        }

        /// <summary>
        /// Yes stores the data through AssetService and sets m_bOK. No closes without storing.
        /// Cancel keeps the dialog open.
        /// </summary>
        void frm_FormClosing(object sender, FormClosingEventArgs e)
        {
            // YesNoCancel gives three outcomes. No matches neither branch below, so the form
            // closes with nothing stored, although the edits remain in the caller's object.
            DialogResult res = MessageBox.Show("Do you want to save Fire Flow Test Calibration data to DB?", "Calibration", MessageBoxButtons.YesNoCancel);
            if (res == DialogResult.Yes)
            {
                if (!SaveData()) e.Cancel = true;

                AssetService.GetInstance().SaveFireflowTestCalInfo(m_pCalibrationInfo);
                // Tells the caller through m_bOK that the store call was made.
                m_bOK = true;
            }
            else if (res == DialogResult.Cancel)
                e.Cancel = true;
        }

        /// <summary>
        /// Checks run in order and stop at the first failure, showing one message. Every test needs
        /// a node ID, a time and at least one pressure reading.
        /// </summary>
        bool ValidateAutoCalInput()
        {
            if (m_pCalibrationInfo == null || m_pCalibrationInfo.AssetGroupInfo == null)
            {
                MessageBox.Show("GA calibration data is empty.", "Calibration");
                return false;
            }

            // ReadCalibrationResults writes its results into these groups, so a run without any
            // groups is refused.
            if (m_pCalibrationInfo.AssetGroupInfo.RoughnessGroups == null || m_pCalibrationInfo.AssetGroupInfo.RoughnessGroups.Count < 1)
            {
                MessageBox.Show("Pipe roughness group data is empty.", "Calibration");
                return false;
            }

            if (m_pCalibrationInfo.FireflowTests == null || m_pCalibrationInfo.FireflowTests.Count < 1)
            {
                MessageBox.Show("Fire flow test data is empty.", "Calibration");
                return false;
            }

            // Any() stops at the first test without an ID. The message does not say which row
            // failed.
            if (m_pCalibrationInfo.FireflowTests.Any(p => string.IsNullOrEmpty(p.AssetID)))
            {
                MessageBox.Show("Fire node ID cannot be empty.", "Calibration");
                return false;
            }

            if (m_pCalibrationInfo.FireflowTests.Any(p => string.IsNullOrEmpty(p.Time)))
            {
                MessageBox.Show("Fire flow time cannot be empty.", "Calibration");
                return false;
            }

            // A null or empty PressureData list in any test blocks the run. The values inside the
            // records are not checked here.
            if (m_pCalibrationInfo.FireflowTests.Any(p => p.PressureData == null || p.PressureData.Count < 1))
            {
                MessageBox.Show("Pressure data cannot be empty.", "Calibration");
                return false;
            }

            return true;
        }

        /// <summary>
        /// Writes AutoCalibration.inp into the calibration folder. RunAutoCalibration looks for the
        /// same file name in the same folder, so both names must stay in step.
        /// </summary>
        bool CreateAutoCalInputData()
        {
            // Repeats the test-list check from ValidateAutoCalInput, so this method is also
            // guarded when called by itself.
            if (m_pCalibrationInfo == null || m_pCalibrationInfo.FireflowTests == null || m_pCalibrationInfo.FireflowTests.Count < 1)
            {
                ServiceModule.ShowMsg("Fire flow test data is empty.", MessageCategory.Warning);
                return false;
            }

            //1st step : create INP file
            WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
            // The network comes from ModelService's loaded model, not from the calibration object.
            if (pWaterModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Warning);
                return false;
            }

            if (pWaterModelInfo.Pipes == null || pWaterModelInfo.Pipes.Count < 1)
            {
                ServiceModule.ShowMsg("Pipe data is empty.", MessageCategory.Warning);
                return false;
            }

            // Same folder lookup as RunAutoCalibration uses. An empty path ends here without a
            // message.
            string sCalibrationPath = AssetService.GetInstance().GetFireflowTestDataPath(true);
            if (string.IsNullOrWhiteSpace(sCalibrationPath)) return false;

            // Condition files are reset before every export, so files from an earlier
            // boundary-condition run are not carried into a run without one.
            m_pCalibrationInfo.ResetConditionFiles();

            // Both flags are read from the info object itself, not from Options, which
            // CheckBoundaryConditionStatus reads.
            if (m_pCalibrationInfo.SteadyState && m_pCalibrationInfo.ApplyBoundaryCondition)
            {
                // Counts of each pump, valve, tank and reservoir type in the loaded model are
                // combined into the arguments of PopulateConditionFiles.
                int nPumps = pWaterModelInfo.AssetCount(WaterAssetType.Pump);
                int nVSPumps = pWaterModelInfo.AssetCount(WaterAssetType.VSPump);
                int nEPumps = pWaterModelInfo.AssetCount(WaterAssetType.EPump);

                int nValves = pWaterModelInfo.AssetCount(WaterAssetType.Valve);
                int nTanks = pWaterModelInfo.AssetCount(WaterAssetType.Tank);
                int nReservoirs = pWaterModelInfo.AssetCount(WaterAssetType.Reservoir);

                // Example: 3 Pump, 1 VSPump and 2 EPump give 6 for the first count and 3 for the
                // second.
                m_pCalibrationInfo.PopulateConditionFiles(sCalibrationPath, nPumps + nVSPumps + nEPumps, nVSPumps + nEPumps, nValves + nTanks + nReservoirs, nValves, nTanks);
            }

            string sCalibrationPath1 = Path.Combine(sCalibrationPath, "AutoCalibration.inp");
            string sEPANETPath = ProjectService.GetInstance().GetProjectLocation();

            // This flag is set before the export and is not cleared here afterwards.
            m_pCalibrationInfo.AutoCalibration = true;

            // Apart from the output path, the calibration info is the only argument that is not
            // null, -1 or false. A false return shows a warning and stops the run before any
            // worker starts.
            if (!pWaterModelInfo.ExportEPANETInpFile(sCalibrationPath1, null, null, null, -1, false,
                null, null, null, m_pCalibrationInfo, null, null, false))
            {
                ServiceModule.ShowMsg("Could not create GA calibration inp file.", MessageCategory.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Runs on the worker thread. UI work goes through the WPF dispatcher, whose Invoke blocks
        /// the worker until the UI call finishes. This requires a WPF Application to exist.
        /// </summary>
        void DoWorkAutoCalRun(object sender, DoWorkEventArgs e)
        {
            // sender is the progress form's BackgroundWorker. It and e are stored on the shared
            // ProgressStatusInfo that btnRun_Click set before the form was shown.
            BackgroundWorker worker = sender as BackgroundWorker;
            ModelService.GetInstance().ProgressStatusInfo.Worker = worker;
            ModelService.GetInstance().ProgressStatusInfo.WorkEventArgs = e;

            // RunAutoCalibration runs on this worker thread and writes results into the roughness
            // groups and pressure records there. The grid is refreshed only afterwards, through
            // the dispatcher.
            if (RunAutoCalibration())
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    m_bINPCreated = false;

                    // The refresh shows the Model values that ReadCalibrationResults wrote into
                    // the bound objects.
                    gridViewPressure.RefreshData();

                    ServiceModule.ShowMsg("Calibration was successful.", MessageCategory.Warning);
                });
            }
            else
            {
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    ServiceModule.ShowMsg("Calibration run failed.", MessageCategory.Warning);

                });
            }

            // Cleared whether the run succeeded or failed. RunAutoCalibration catches its own
            // exceptions, so this line is reached in both cases.
            ModelService.GetInstance().ProgressStatusInfo = null;
        }

        /// <summary>
        /// Reads the tab-separated result file. A ROUGHNESS_CALIBRATION line is token, group index,
        /// roughness; it sets CalRoughness on the RoughnessGroup whose Index matches. A
        /// FIREFLOWTESTEPS_OUTPUT line is token, record, time, junction, pressure, model value.
        /// Blank lines and other tokens are ignored.
        /// </summary>
        bool ReadCalibrationResults(string sRpt2File)
        {
            if (string.IsNullOrEmpty(sRpt2File) || !File.Exists(sRpt2File))
            {
                ServiceModule.ShowMsg("Calibration result file doesn't exist.", MessageCategory.Warning);
                return false;
            }

            // Without roughness groups there is nothing to write results into, so this returns
            // false without a message.
            if (m_pCalibrationInfo.AssetGroupInfo == null || m_pCalibrationInfo.AssetGroupInfo.RoughnessGroups == null || m_pCalibrationInfo.AssetGroupInfo.RoughnessGroups.Count < 1)
                return false;

            // An alias of the bound list. Results are written into its objects, so the grid shows
            // them after a refresh.
            List<FireflowTest> pPressureData = m_pCalibrationInfo.FireflowTests;
            if (pPressureData == null) return false;

            try
            {
                // The using block closes the file even when a line throws. The catch below turns
                // that exception into a message and a false result.
                using (StreamReader sw = new StreamReader(sRpt2File))
                {
                    string sLine;

                    while ((sLine = sw.ReadLine()) != null)
                    {
                        // Trimming first makes whitespace-only lines count as blank.
                        sLine = sLine.Trim();
                        if (sLine.Length < 1) continue;

                        // Each branch peels fields off the front with TrimFirstToken, so the
                        // fields must appear in the fixed order given in the summary.
                        string sToken = StringHandling.GetFirstToken(sLine, "\t");
                        if (sToken == "ROUGHNESS_CALIBRATION")
                        {
                            sLine = StringHandling.TrimFirstToken(sLine, "\t");
                            string sGroupIndex = StringHandling.GetFirstToken(sLine, "\t");
                            // A missing group index skips the line and no group changes.
                            if (string.IsNullOrEmpty(sGroupIndex)) continue;
                            int nGroupIndex = StringHandling.Str2Int(sGroupIndex);

                            sLine = StringHandling.TrimFirstToken(sLine, "\t");
                            double dRoughness = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"));
                            // Zero, negative or unparsable roughness leaves the group's earlier
                            // CalRoughness untouched.
                            if (dRoughness <= 0) continue;

                            // FirstOrDefault means only the first group whose Index matches is
                            // updated.
                            RoughnessGroup pRoughnessGroup = m_pCalibrationInfo.AssetGroupInfo.RoughnessGroups.FirstOrDefault(p => p.Index == nGroupIndex);
                            if (pRoughnessGroup == null) continue;

                            pRoughnessGroup.CalRoughness = dRoughness;
                        }
                        else if (sToken == "FIREFLOWTESTEPS_OUTPUT")
                        {
                            sLine = StringHandling.TrimFirstToken(sLine, "\t");
                            int nRecord = StringHandling.Str2Int(StringHandling.GetFirstToken(sLine, "\t"));
                            // The record number in the file is 1-based. "2" updates
                            // FireflowTests[1], so the list must keep the order it had when the
                            // input file was written.
                            nRecord--;
                            // Example: with 3 tests, record 4 becomes index 3 and is skipped, and
                            // record 0 becomes -1 and is skipped too.
                            if (nRecord < 0 || nRecord >= pPressureData.Count) continue;

                            FireflowTest pPressure = pPressureData[nRecord];
                            if (pPressure == null) continue;

                            sLine = StringHandling.TrimFirstToken(sLine, "\t");
                            string sTime = StringHandling.GetFirstToken(sLine, "\t");
                            // The time is only required to be present. Its value does not help
                            // choose the record.
                            if (string.IsNullOrEmpty(sTime)) continue;

                            sLine = StringHandling.TrimFirstToken(sLine, "\t");
                            string sJunction = StringHandling.GetFirstToken(sLine, "\t");
                            if (string.IsNullOrEmpty(sJunction)) continue;

                            sLine = StringHandling.TrimFirstToken(sLine, "\t");
                            // The measured pressure is read to step past it. Only Model is written
                            // on the matching record.
                            double dPressure = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"));

                            List<PressureRecord> pPressureData1 = pPressure.PressureData;
                            if (pPressureData1 == null) continue;

                            // Matching uses exact NodeID equality. The first record in this test
                            // with that ID receives the value.
                            PressureRecord pRecord = pPressureData1.FirstOrDefault(p => p.NodeID == sJunction);
                            if (pRecord == null) continue;

                            // Only the field after the pressure is stored, rounded to two
                            // decimals, so 45.678 becomes 45.68.
                            sLine = StringHandling.TrimFirstToken(sLine, "\t");
                            pRecord.Model = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"));
                            pRecord.Model = Math.Round(pRecord.Model, 2);
                        }
                    }

                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Matches the hydrant ID and a time within 0.01 hour (36 seconds). If no time matches, it
        /// falls back to the first test with that ID, so null means no ID matched or the list is
        /// null.
        /// </summary>
        FireflowTest GetFireflowTest(List<FireflowTest> pPressureData, string sHydrant, double rHour)
        {
            // A null list returns null at once, before any matching.
            if (pPressureData == null) return null;

            foreach (FireflowTest pPressure in pPressureData)
            {
                // A test with no ID never matches, even when sHydrant is empty.
                if (string.IsNullOrEmpty(pPressure.AssetID) || pPressure.AssetID != sHydrant) continue;

                // ModelUtl.GetHours turns the test's Time text into hours for comparison with
                // rHour.
                double rPressureHour = ModelUtl.GetHours(pPressure.Time);
                if (Math.Abs(rPressureHour - rHour) <= 0.01) return pPressure;
            }
            return pPressureData.FirstOrDefault(p => p.AssetID == sHydrant);
        }

        /// <summary>
        /// Returns false if the solver fails or the .rpt2 file next to the input file cannot be
        /// read; exceptions are reported as a message.
        /// </summary>
        bool RunAutoCalibration()
        {
            // Same folder lookup as CreateAutoCalInputData, so both methods work on one
            // AutoCalibration.inp.
            string sCalibrationPath = AssetService.GetInstance().GetFireflowTestDataPath(true);
            if (string.IsNullOrWhiteSpace(sCalibrationPath)) return false;

            string sINPPath = Path.Combine(sCalibrationPath, "AutoCalibration.inp");
            try
            {
                string sMessageSummary = "";
                ModelService pModelService = ModelService.GetInstance();
                // The summary string is passed by ref and not read afterwards. SteadyState comes
                // from the info object, as in CreateAutoCalInputData.
                if (!pModelService.RunWaterFireflowtTestCalibration(sINPPath, ref sMessageSummary, m_pCalibrationInfo.SteadyState, ""))
                    return false;

                // The results file shares the input file's folder and base name, with the .rpt2
                // extension.
                string sRpt2File = Path.Combine(sCalibrationPath, "AutoCalibration.rpt2");

                if (!ReadCalibrationResults(sRpt2File))
                    return false;

            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Order matters: validate, store, write the input file, then start the worker. The
        /// progress form is modeless, so this dialog stays usable during the run.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            // Validation shows its own message, so a false result just ends the click.
            if (!ValidateAutoCalInput())
                return;

            if (!SaveData()) return;

            m_bINPCreated = false;
            if (!CreateAutoCalInputData())
                return;

            //start progress
            ProgressStatusInfo pStatus = new ProgressStatusInfo("GA Calibration Run Status");
            pStatus.Cancelable = true;
            pStatus.Message = "Initializing GA population...";

            // DoWork is attached to this form's own worker, so DoWorkAutoCalRun receives that
            // worker as its sender.
            frmCreateProgressStatus frmProgress = new frmCreateProgressStatus();
            // DoWork is attached before Init, in case Init starts the worker.
            frmProgress.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkAutoCalRun);
            // If Init fails, the progress form is never shown and ModelService's
            // ProgressStatusInfo is left unchanged.
            if (!frmProgress.Init(pStatus, true)) return;

            // DoWorkAutoCalRun writes its worker and event args into this object, so it has to be
            // in place before the worker runs.
            ModelService.GetInstance().ProgressStatusInfo = pStatus;

            // Show returns at once, and the results arrive through DoWorkAutoCalRun on the worker.
            frmProgress.Show();
        }

        /// <summary>
        /// The boundary button is enabled only when both SteadyState and BoundaryCondition are on.
        /// The Time column is hidden in exactly that case and shown otherwise. With no calibration
        /// info the button stays enabled.
        /// </summary>
        void CheckBoundaryConditionStatus()
        {
            btnBoundaryCondition.Enabled = true;

            if (m_pCalibrationInfo == null) return;

            // Options is created on demand, so the reads below never see null, and neither does
            // btnOptions_Click afterwards.
            if (m_pCalibrationInfo.Options == null) m_pCalibrationInfo.Options = new WaterCalibrationOption();

            btnBoundaryCondition.Enabled = m_pCalibrationInfo.Options.SteadyState && m_pCalibrationInfo.Options.BoundaryCondition;

            //setTimeSeries
            if (gridViewPressure.Columns.Count > 0)
            {
                // The column is looked up by the name Time, so the bound test type must expose a
                // property with that name.
                gridViewPressure.Columns["Time"].Visible = !m_pCalibrationInfo.Options.SteadyState || !m_pCalibrationInfo.Options.BoundaryCondition;
            }
        }

        /// <summary>
        /// The options object is edited in place, and the status is re-evaluated after the dialog
        /// closes, whatever its result.
        /// </summary>
        private void btnOptions_Click(object sender, EventArgs e)
        {
            if (m_pCalibrationInfo == null) return;

            if (m_pCalibrationInfo.Options == null) m_pCalibrationInfo.Options = new WaterCalibrationOption();
            frmWaterCalOptions frm = new frmWaterCalOptions();
            // If Init fails, the options dialog is not shown and the status is not rechecked.
            if (!frm.Init(m_pCalibrationInfo.Options, true)) return;

            // The dialog result is ignored. Changes made in the dialog already sit in Options.
            frm.ShowDialog();

            CheckBoundaryConditionStatus();
        }

        /// <summary>
        /// Each PipeGroup maps one pipe ID to a group name. The pipe's roughness is overwritten
        /// only when the pipe exists, is active, its group exists and that group has a positive
        /// CalRoughness. This changes the in-memory model only.
        /// </summary>
        private void btnApplyModel_Click(object sender, EventArgs e)
        {
            WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
            if (pWaterModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Warning);
                return;
            }

            if (pWaterModelInfo.Pipes == null || pWaterModelInfo.Pipes.Count < 1)
            {
                ServiceModule.ShowMsg("Pipe data is empty.", MessageCategory.Warning);
                return;
            }

            if (m_pCalibrationInfo.AssetGroupInfo == null || m_pCalibrationInfo.AssetGroupInfo.PipeGroups == null || m_pCalibrationInfo.AssetGroupInfo.PipeGroups.Count < 1)
            {
                ServiceModule.ShowMsg("Pipe Groups are empty.", MessageCategory.Warning);
                return;
            }

            if (m_pCalibrationInfo.AssetGroupInfo.RoughnessGroups == null || m_pCalibrationInfo.AssetGroupInfo.RoughnessGroups.Count < 1)
            {
                ServiceModule.ShowMsg("Roughness Groups are empty.", MessageCategory.Warning);
                return;
            }

            // At least one group must hold a positive CalRoughness. ReadCalibrationResults sets
            // these values after a run.
            if (!m_pCalibrationInfo.AssetGroupInfo.RoughnessGroups.Any(p => p.CalRoughness > 0))
            {
                ServiceModule.ShowMsg("Calibration results are empty.", MessageCategory.Warning);
                return;
            }

            DialogResult res = MessageBox.Show("Are you sure you want to apply calibrated parameters to the model?", "Calibration", MessageBoxButtons.YesNoCancel);
            // Only Yes goes on; No and Cancel both leave the model untouched.
            if (res != DialogResult.Yes) return;

            // Pipes and roughness groups are looked up through dictionaries keyed by pipe ID and
            // group name, so each PipeGroup needs one lookup instead of a list scan.
            Dictionary<string, Pipe> pPipeDictionary = pWaterModelInfo.GetPipeDictionary(false);
            Dictionary<string, RoughnessGroup> pRoughnessGroups = m_pCalibrationInfo.GetRoughnessGroupDictionary();

            foreach (PipeGroup pPipeGroup in m_pCalibrationInfo.AssetGroupInfo.PipeGroups)
            {
                string sAssetId = pPipeGroup.AssetId;
                if (string.IsNullOrEmpty(sAssetId)) continue;
                if (!pPipeDictionary.ContainsKey(sAssetId))
                    continue;

                Pipe pPipe = pPipeDictionary[sAssetId];
                if (pPipe == null) continue;
                if (!pPipe.Active)
                    continue;

                string sGroup = pPipeGroup.Group;
                // A pipe with no group name falls into the "*" group.
                if (string.IsNullOrEmpty(sGroup)) sGroup = "*";

                if (!pRoughnessGroups.ContainsKey(sGroup))
                    continue;

                // Groups whose CalRoughness is zero or negative leave their pipes' current
                // roughness unchanged.
                double rCurrentRoughness = pRoughnessGroups[sGroup].CalRoughness;
                if (rCurrentRoughness <= 0)
                    continue;

                rCurrentRoughness = pRoughnessGroups[sGroup].CalRoughness;
                // Rounded to two decimals before the cast to float, so 112.346 becomes 112.35.
                pPipe.Roughness = (float)Math.Round(rCurrentRoughness, 2);
            }
        }

        /// <summary>
        /// InitAsync is awaited on the UI thread before the modal dialog opens. AssetGroupInfo is
        /// replaced with the dialog's data however the dialog was closed.
        /// </summary>
        async private void btnGrouping_Click(object sender, EventArgs e)
        {
            if (m_pCalibrationInfo == null) return;

            // Created on demand, so the group dialog always receives an object.
            if (m_pCalibrationInfo.AssetGroupInfo == null) m_pCalibrationInfo.AssetGroupInfo = new AssetGroupInfo();
            frmWaterCalGroup frm = new frmWaterCalGroup();
            // If InitAsync returns false, the dialog is not shown and AssetGroupInfo stays as it
            // was.
            if (!await frm.InitAsync(m_pCalibrationInfo.AssetGroupInfo, true)) return;

            frm.ShowDialog(this);

            // The dialog's m_pDataInfo replaces the current object by reference, so later runs and
            // Apply to Model use its groups.
            m_pCalibrationInfo.AssetGroupInfo = frm.m_pDataInfo;
        }

        /// <summary>
        /// Resizes the list to exactly the entered count. 3 rows with input 5 appends two empty
        /// tests; 5 rows with input 3 drops the last two. A count of zero or less is rejected.
        /// </summary>
        private void btnPressureRows_Click(object sender, EventArgs e)
        {
            // InputBox returns an empty string when cancelled, which ends the click here. The
            // default it offers is 5.
            string sRows = Microsoft.VisualBasic.Interaction.InputBox("Please enter the number of rows.", "Number of Rows", "5");
            if (string.IsNullOrEmpty(sRows)) return;

            // Any result that is not a positive number is rejected below with a warning.
            int nRows = StringHandling.Str2Int(sRows);
            if (nRows <= 0)
            {
                ServiceModule.ShowMsg("Invalid number of rows.", MessageCategory.Warning);
                return;
            }

            if (m_pCalibrationInfo.FireflowTests == null) m_pCalibrationInfo.FireflowTests = new List<FireflowTest>();
            List<FireflowTest> pPressureList = m_pCalibrationInfo.FireflowTests;
            int nCount = pPressureList.Count;
            // An unchanged count returns without refreshing the grid.
            if (nCount == nRows) return;

            if (nCount > nRows)
            {
                for (int i = 0; i < nCount - nRows; i++)
                {
                    // Removing from the end keeps the remaining indexes valid; i = 0 removes the
                    // last row.
                    pPressureList.RemoveAt(nCount - i - 1);
                }
            }
            else
            {
                for (int i = 0; i < nRows - nCount; i++)
                {
                    // New tests are empty. The user must fill in ID, time and pressure data before
                    // ValidateAutoCalInput will accept a run.
                    pPressureList.Add(new FireflowTest());
                }
            }

            gridViewPressure.RefreshData();
        }

        /// <summary>
        /// Appends one empty test at the end of the list, creating the list first when it is null.
        /// </summary>
        private void btnPressureAdd_Click(object sender, EventArgs e)
        {
            if (m_pCalibrationInfo.FireflowTests == null) m_pCalibrationInfo.FireflowTests = new List<FireflowTest>();
            m_pCalibrationInfo.FireflowTests.Add(new FireflowTest());

            gridViewPressure.RefreshData();
        }

        /// <summary>
        /// Only the focused row is removed, even when several cells are selected.
        /// </summary>
        private void btnPressureDelete_Click(object sender, EventArgs e)
        {
            if (gridViewPressure.GetFocusedRow() == null) return;
            FireflowTest pPressure = gridViewPressure.GetFocusedRow() as FireflowTest;
            if (pPressure == null) return;
            if (m_pCalibrationInfo.FireflowTests != null)
            {
                // Removal goes by the row object, not by its index, so a sorted view does not
                // change which test is removed.
                m_pCalibrationInfo.FireflowTests.Remove(pPressure);

                gridViewPressure.RefreshData();
            }
        }

        /// <summary>
        /// With no focused row, a first row is created only when the list is empty. If rows exist
        /// but none is focused, nothing happens.
        /// </summary>
        private void btnPressureSelect_Click(object sender, EventArgs e)
        {
            FireflowTest pPressure = null;
            if (gridViewPressure.GetFocusedRow() == null)
            {
                if (m_pCalibrationInfo.FireflowTests == null) m_pCalibrationInfo.FireflowTests = new List<FireflowTest>();
                if (m_pCalibrationInfo.FireflowTests.Count > 0) return;

                pPressure = new FireflowTest();
                m_pCalibrationInfo.FireflowTests.Add(pPressure);
            }
            else
                pPressure = gridViewPressure.GetFocusedRow() as FireflowTest;
            if (pPressure == null) return;

            string sHydrantNodeId = "";
            // Any live selection still pending is cancelled before a new one starts.
            AssetModule.CancelLiveSelect();

            ServiceModule.ShowMsg("Please select a junction on the map.", MessageCategory.Warning);
            sHydrantNodeId = AssetModule.GetLiveSelectAsset(this, AssetIDType.Node);
            if (string.IsNullOrEmpty(sHydrantNodeId)) return;

            // The picked node becomes the hydrant ID of the focused test, or of the new first test
            // when the list was empty.
            pPressure.AssetID = sHydrantNodeId;
            gridViewPressure.RefreshData();
        }

        private void btnPressureZoom_Click(object sender, EventArgs e)
        {
            if (gridViewPressure.GetFocusedRow() == null) return;
            FireflowTest pPressure = gridViewPressure.GetFocusedRow() as FireflowTest;
            if (pPressure == null) return;

            // A test without a hydrant ID has nothing to zoom to.
            if (string.IsNullOrEmpty(pPressure.AssetID)) return;

            // Zooming needs at least one junction from the test.
            HashSet<string> sNodeSet = pPressure.GetJunctionSet();
            if (sNodeSet == null || sNodeSet.Count < 1) return;

            List<FireflowTest> pPressureList1 = new List<FireflowTest>();
            pPressureList1.Add(pPressure);

            // Unlike Show on Map, which passes the whole list with false, this passes only the
            // focused test with true.
            AssetModule.DrawHydrantFlowTests(pPressureList1, true);
        }

        private void btnPressureProperties_Click(object sender, EventArgs e)
        {
            if (gridViewPressure.GetFocusedRow() == null) return;
            FireflowTest pPressure = gridViewPressure.GetFocusedRow() as FireflowTest;
            if (pPressure == null) return;

            // A missing list is created and kept on the test, so the editor always receives a
            // list, even if the dialog is then cancelled.
            if (pPressure.PressureData == null) pPressure.PressureData = new List<PressureRecord>();
            // The JSON round trip gives the dialog a separate copy, so the test changes only when
            // the dialog returns OK.
            List<PressureRecord> pPressureData = JsonConvert.DeserializeObject<List<PressureRecord>>(JsonConvert.SerializeObject(pPressure.PressureData));

            frmFireflowTestPressure frm = new frmFireflowTestPressure();
            if (!frm.Init(pPressureData)) return;

            frm.ShowDialog((IWin32Window)this);

            if (!frm.m_bOK) return;
            // The dialog's edited list replaces the old one by reference.
            pPressure.PressureData = frm.m_pData;

            gridViewPressure.RefreshData();
        }

        private void btnPressureClear_Click(object sender, EventArgs e)
        {
            // A null list has nothing to clear and skips the prompt.
            if (m_pCalibrationInfo.FireflowTests == null) return;

            DialogResult res = MessageBox.Show("Do you want to clear all hydrant flow data?", "Calibration", MessageBoxButtons.YesNoCancel);
            if (res != DialogResult.Yes) return;

            // Clear empties the bound list in place, so the grid and the caller's object both lose
            // every test.
            m_pCalibrationInfo.FireflowTests.Clear();

            gridViewPressure.RefreshData();
        }

        private void btnRoughness_Click(object sender, EventArgs e)
        {
            if (m_pCalibrationInfo == null) return;

            frmWaterCalRoughness frm = new frmWaterCalRoughness();
            // The roughness dialog receives AssetGroupInfo itself, and nothing is copied back
            // afterwards. Any change happens only inside that object.
            if (!frm.Init(m_pCalibrationInfo.AssetGroupInfo, false)) return;

            frm.ShowDialog((IWin32Window)this);

        }

        private void btnHistogram_Click(object sender, EventArgs e)
        {
            if (m_pCalibrationInfo == null) return;

            if (m_pCalibrationInfo.FireflowTests == null)
            {
                ServiceModule.ShowMsg("Hydrant flow data is empty", MessageCategory.Warning);
                return;
            }

            // The records from GetPressureList are plotted. The axis label is built from
            // ModelService's current flow and pressure units.
            List<PressureRecord> pPressureData = m_pCalibrationInfo.GetPressureList();

            FlowUnit pFlowUnit = ModelService.GetInstance().GetFlowUnit();
            PressureUnit pPressureUnit = ModelService.GetInstance().GetPressureUnit();
            string sLabel = WaterModelInfo.GetUnitLabel(pFlowUnit, pPressureUnit, "Pressure");

            frmGenericGraph frm = new frmGenericGraph();
            if (!frm.Init(GenericGraphType.PressureComparison, "Calibration Results - Pressure", "Pressure", sLabel, pPressureData))
                return;

            frm.ShowDialog(this);
        }

        private void btnBoundaryCondition_Click(object sender, EventArgs e)
        {
            if (gridViewPressure.GetFocusedRow() == null) return;
            FireflowTest pPressure = gridViewPressure.GetFocusedRow() as FireflowTest;
            if (pPressure == null) return;

            // A missing boundary condition is created and kept on the test, even if the dialog is
            // then cancelled.
            if (pPressure.BoundaryCondition == null) pPressure.BoundaryCondition = new WaterBoundaryCondition();
            // Same copy-then-commit pattern: the boundary condition is replaced only on OK.
            WaterBoundaryCondition pDataInfo = JsonConvert.DeserializeObject<WaterBoundaryCondition>(JsonConvert.SerializeObject(pPressure.BoundaryCondition));

            frmWaterBoundaryCondition frm = new frmWaterBoundaryCondition();
            if (!frm.Init(pDataInfo)) return;

            frm.ShowDialog(this);

            if (!frm.m_bOK) return;
            pPressure.BoundaryCondition = frm.m_pDataInfo;

            gridViewPressure.RefreshData();
        }

        private void btnPressureClone_Click(object sender, EventArgs e)
        {
            if (m_pCalibrationInfo == null || m_pCalibrationInfo.FireflowTests == null) return;

            if (gridViewPressure.GetFocusedRow() == null) return;
            FireflowTest pPressure = gridViewPressure.GetFocusedRow() as FireflowTest;
            if (pPressure == null) return;

            // The JSON round trip makes the clone independent of the source row; it is appended at
            // the end of the list.
            FireflowTest pPressure1 = JsonConvert.DeserializeObject<FireflowTest>(JsonConvert.SerializeObject(pPressure));
            m_pCalibrationInfo.FireflowTests.Add(pPressure1);

            gridViewPressure.RefreshData();
        }

        private void btnShowOnMap_Click(object sender, EventArgs e)
        {
            // Passes the whole bound list with false, while Zoom passes one test with true.
            AssetModule.DrawHydrantFlowTests(m_pCalibrationInfo.FireflowTests, false);
        }

        /// <summary>
        /// Disposes the designer's component container, then lets the base form dispose its
        /// controls.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        /// <summary>
        /// Designer layout: creates the two toolbars and the tab page holding the grid, and wires
        /// each button's Click and the form's FormClosing to the handlers above.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmEditFireflowTestCal));
            this.toolStrip7 = new System.Windows.Forms.ToolStrip();
            this.btnRun = new System.Windows.Forms.ToolStripButton();
            this.btnGrouping = new System.Windows.Forms.ToolStripButton();
            this.btnRoughness = new System.Windows.Forms.ToolStripButton();
            this.btnApplyModel = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator3 = new System.Windows.Forms.ToolStripSeparator();
            this.btnOptions = new System.Windows.Forms.ToolStripButton();
            this.tabControl1 = new System.Windows.Forms.TabControl();
            this.tabPage1 = new System.Windows.Forms.TabPage();
            this.gridPressure = new DevExpress.XtraGrid.GridControl();
            this.gridViewPressure = new DevExpress.XtraGrid.Views.Grid.GridView();
            this.toolStripOperation = new System.Windows.Forms.ToolStrip();
            this.btnPressureRows = new System.Windows.Forms.ToolStripButton();
            this.btnPressureAdd = new System.Windows.Forms.ToolStripButton();
            this.btnPressureDelete = new System.Windows.Forms.ToolStripButton();
            this.btnPressureClear = new System.Windows.Forms.ToolStripButton();
            this.btnPressureClone = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPressureSelect = new System.Windows.Forms.ToolStripButton();
            this.btnPressureZoom = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator9 = new System.Windows.Forms.ToolStripSeparator();
            this.btnPressureProperties = new System.Windows.Forms.ToolStripButton();
            this.btnHistogram = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator2 = new System.Windows.Forms.ToolStripSeparator();
            this.btnBoundaryCondition = new System.Windows.Forms.ToolStripButton();
            this.btnShowOnMap = new System.Windows.Forms.ToolStripButton();
            this.toolStrip7.SuspendLayout();
            this.tabControl1.SuspendLayout();
            this.tabPage1.SuspendLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridPressure)).BeginInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewPressure)).BeginInit();
            this.toolStripOperation.SuspendLayout();
            this.SuspendLayout();
            // 
            // toolStrip7
            // 
            this.toolStrip7.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip7.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnRun,
            this.btnGrouping,
            this.btnRoughness,
            this.btnApplyModel,
            this.toolStripSeparator3,
            this.btnOptions});
            this.toolStrip7.Location = new System.Drawing.Point(10, 5);
            this.toolStrip7.Name = "toolStrip7";
            this.toolStrip7.Size = new System.Drawing.Size(1226, 27);
            this.toolStrip7.TabIndex = 34;
            this.toolStrip7.Text = "toolStrip7";
            // 
            // btnRun
            // 
            this.btnRun.Image = ((System.Drawing.Image)(resources.GetObject("btnRun.Image")));
            this.btnRun.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(135, 24);
            this.btnRun.Text = "Calibration Run";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // btnGrouping
            // 
            this.btnGrouping.Image = ((System.Drawing.Image)(resources.GetObject("btnGrouping.Image")));
            this.btnGrouping.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnGrouping.Name = "btnGrouping";
            this.btnGrouping.Size = new System.Drawing.Size(95, 24);
            this.btnGrouping.Text = "Grouping";
            this.btnGrouping.Click += new System.EventHandler(this.btnGrouping_Click);
            // 
            // btnRoughness
            // 
            this.btnRoughness.Image = ((System.Drawing.Image)(resources.GetObject("btnRoughness.Image")));
            this.btnRoughness.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnRoughness.Name = "btnRoughness";
            this.btnRoughness.Size = new System.Drawing.Size(137, 24);
            this.btnRoughness.Text = "Pipe Roughness";
            this.btnRoughness.Click += new System.EventHandler(this.btnRoughness_Click);
            // 
            // btnApplyModel
            // 
            this.btnApplyModel.Image = ((System.Drawing.Image)(resources.GetObject("btnApplyModel.Image")));
            this.btnApplyModel.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnApplyModel.Name = "btnApplyModel";
            this.btnApplyModel.Size = new System.Drawing.Size(137, 24);
            this.btnApplyModel.Text = "Apply to Model";
            this.btnApplyModel.Click += new System.EventHandler(this.btnApplyModel_Click);
            // 
            // toolStripSeparator3
            // 
            this.toolStripSeparator3.Name = "toolStripSeparator3";
            this.toolStripSeparator3.Size = new System.Drawing.Size(6, 27);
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
            // tabControl1
            // 
            this.tabControl1.Controls.Add(this.tabPage1);
            this.tabControl1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.tabControl1.Location = new System.Drawing.Point(10, 32);
            this.tabControl1.Name = "tabControl1";
            this.tabControl1.SelectedIndex = 0;
            this.tabControl1.Size = new System.Drawing.Size(1226, 600);
            this.tabControl1.TabIndex = 35;
            // 
            // tabPage1
            // 
            this.tabPage1.Controls.Add(this.gridPressure);
            this.tabPage1.Controls.Add(this.toolStripOperation);
            this.tabPage1.Location = new System.Drawing.Point(4, 29);
            this.tabPage1.Name = "tabPage1";
            this.tabPage1.Padding = new System.Windows.Forms.Padding(3);
            this.tabPage1.Size = new System.Drawing.Size(1218, 567);
            this.tabPage1.TabIndex = 0;
            this.tabPage1.Text = "Hydrant Flow Data";
            this.tabPage1.UseVisualStyleBackColor = true;
            // 
            // gridPressure
            // 
            this.gridPressure.Dock = System.Windows.Forms.DockStyle.Fill;
            this.gridPressure.EmbeddedNavigator.Margin = new System.Windows.Forms.Padding(4);
            this.gridPressure.Location = new System.Drawing.Point(3, 30);
            this.gridPressure.MainView = this.gridViewPressure;
            this.gridPressure.Margin = new System.Windows.Forms.Padding(4);
            this.gridPressure.Name = "gridPressure";
            this.gridPressure.Size = new System.Drawing.Size(1212, 534);
            this.gridPressure.TabIndex = 38;
            this.gridPressure.ViewCollection.AddRange(new DevExpress.XtraGrid.Views.Base.BaseView[] {
            this.gridViewPressure});
            // 
            // gridViewPressure
            // 
            this.gridViewPressure.DetailHeight = 431;
            this.gridViewPressure.GridControl = this.gridPressure;
            this.gridViewPressure.Name = "gridViewPressure";
            // 
            // toolStripOperation
            // 
            this.toolStripOperation.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStripOperation.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnPressureRows,
            this.btnPressureAdd,
            this.btnPressureDelete,
            this.btnPressureClear,
            this.btnPressureClone,
            this.toolStripSeparator1,
            this.btnPressureSelect,
            this.btnShowOnMap,
            this.btnPressureZoom,
            this.toolStripSeparator9,
            this.btnPressureProperties,
            this.btnHistogram,
            this.toolStripSeparator2,
            this.btnBoundaryCondition});
            this.toolStripOperation.Location = new System.Drawing.Point(3, 3);
            this.toolStripOperation.Name = "toolStripOperation";
            this.toolStripOperation.Size = new System.Drawing.Size(1212, 27);
            this.toolStripOperation.TabIndex = 37;
            this.toolStripOperation.Text = "toolStrip8";
            // 
            // btnPressureRows
            // 
            this.btnPressureRows.Image = ((System.Drawing.Image)(resources.GetObject("btnPressureRows.Image")));
            this.btnPressureRows.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPressureRows.Name = "btnPressureRows";
            this.btnPressureRows.Size = new System.Drawing.Size(68, 24);
            this.btnPressureRows.Text = "Rows";
            this.btnPressureRows.Click += new System.EventHandler(this.btnPressureRows_Click);
            // 
            // btnPressureAdd
            // 
            this.btnPressureAdd.Image = ((System.Drawing.Image)(resources.GetObject("btnPressureAdd.Image")));
            this.btnPressureAdd.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPressureAdd.Name = "btnPressureAdd";
            this.btnPressureAdd.Size = new System.Drawing.Size(61, 24);
            this.btnPressureAdd.Text = "Add";
            this.btnPressureAdd.Click += new System.EventHandler(this.btnPressureAdd_Click);
            // 
            // btnPressureDelete
            // 
            this.btnPressureDelete.Image = ((System.Drawing.Image)(resources.GetObject("btnPressureDelete.Image")));
            this.btnPressureDelete.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPressureDelete.Name = "btnPressureDelete";
            this.btnPressureDelete.Size = new System.Drawing.Size(77, 24);
            this.btnPressureDelete.Text = "Delete";
            this.btnPressureDelete.Click += new System.EventHandler(this.btnPressureDelete_Click);
            // 
            // btnPressureClear
            // 
            this.btnPressureClear.Image = ((System.Drawing.Image)(resources.GetObject("btnPressureClear.Image")));
            this.btnPressureClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPressureClear.Name = "btnPressureClear";
            this.btnPressureClear.Size = new System.Drawing.Size(67, 24);
            this.btnPressureClear.Text = "Clear";
            this.btnPressureClear.Click += new System.EventHandler(this.btnPressureClear_Click);
            // 
            // btnPressureClone
            // 
            this.btnPressureClone.Image = ((System.Drawing.Image)(resources.GetObject("btnPressureClone.Image")));
            this.btnPressureClone.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPressureClone.Name = "btnPressureClone";
            this.btnPressureClone.Size = new System.Drawing.Size(71, 24);
            this.btnPressureClone.Text = "Clone";
            this.btnPressureClone.ToolTipText = "Clone Hydrant Flow Record";
            this.btnPressureClone.Click += new System.EventHandler(this.btnPressureClone_Click);
            // 
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnPressureSelect
            // 
            this.btnPressureSelect.Image = ((System.Drawing.Image)(resources.GetObject("btnPressureSelect.Image")));
            this.btnPressureSelect.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPressureSelect.Name = "btnPressureSelect";
            this.btnPressureSelect.Size = new System.Drawing.Size(130, 24);
            this.btnPressureSelect.Text = "Select Hydrant";
            this.btnPressureSelect.ToolTipText = "Select a junction on the map";
            this.btnPressureSelect.Click += new System.EventHandler(this.btnPressureSelect_Click);
            // 
            // btnPressureZoom
            // 
            this.btnPressureZoom.DisplayStyle = System.Windows.Forms.ToolStripItemDisplayStyle.Image;
            this.btnPressureZoom.Image = ((System.Drawing.Image)(resources.GetObject("btnPressureZoom.Image")));
            this.btnPressureZoom.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPressureZoom.Name = "btnPressureZoom";
            this.btnPressureZoom.Size = new System.Drawing.Size(29, 24);
            this.btnPressureZoom.Text = "Zoom";
            this.btnPressureZoom.Click += new System.EventHandler(this.btnPressureZoom_Click);
            // 
            // toolStripSeparator9
            // 
            this.toolStripSeparator9.Name = "toolStripSeparator9";
            this.toolStripSeparator9.Size = new System.Drawing.Size(6, 27);
            // 
            // btnPressureProperties
            // 
            this.btnPressureProperties.Image = ((System.Drawing.Image)(resources.GetObject("btnPressureProperties.Image")));
            this.btnPressureProperties.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnPressureProperties.Name = "btnPressureProperties";
            this.btnPressureProperties.Size = new System.Drawing.Size(123, 24);
            this.btnPressureProperties.Text = "Pressure Data";
            this.btnPressureProperties.ToolTipText = "Edit measurement data of the current fire flow test";
            this.btnPressureProperties.Click += new System.EventHandler(this.btnPressureProperties_Click);
            // 
            // btnHistogram
            // 
            this.btnHistogram.Image = ((System.Drawing.Image)(resources.GetObject("btnHistogram.Image")));
            this.btnHistogram.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnHistogram.Name = "btnHistogram";
            this.btnHistogram.Size = new System.Drawing.Size(161, 24);
            this.btnHistogram.Text = "Pressure Histogram";
            this.btnHistogram.Click += new System.EventHandler(this.btnHistogram_Click);
            // 
            // toolStripSeparator2
            // 
            this.toolStripSeparator2.Name = "toolStripSeparator2";
            this.toolStripSeparator2.Size = new System.Drawing.Size(6, 27);
            // 
            // btnBoundaryCondition
            // 
            this.btnBoundaryCondition.Image = ((System.Drawing.Image)(resources.GetObject("btnBoundaryCondition.Image")));
            this.btnBoundaryCondition.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnBoundaryCondition.Name = "btnBoundaryCondition";
            this.btnBoundaryCondition.Size = new System.Drawing.Size(171, 24);
            this.btnBoundaryCondition.Text = "Boundary Conditions";
            this.btnBoundaryCondition.Click += new System.EventHandler(this.btnBoundaryCondition_Click);
            // 
            // btnShowOnMap
            // 
            this.btnShowOnMap.Image = ((System.Drawing.Image)(resources.GetObject("btnShowOnMap.Image")));
            this.btnShowOnMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnShowOnMap.Name = "btnShowOnMap";
            this.btnShowOnMap.Size = new System.Drawing.Size(124, 24);
            this.btnShowOnMap.Text = "Show on Map";
            this.btnShowOnMap.Click += new System.EventHandler(this.btnShowOnMap_Click);
            // 
            // frmEditFireflowTestCal
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(1246, 642);
            this.Controls.Add(this.tabControl1);
            this.Controls.Add(this.toolStrip7);
            this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
            this.Name = "frmEditFireflowTestCal";
            this.Padding = new System.Windows.Forms.Padding(10, 5, 10, 10);
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
            this.Text = "Hydrant Flow Calibration ";
            this.FormClosing += new System.Windows.Forms.FormClosingEventHandler(this.frm_FormClosing);
            this.toolStrip7.ResumeLayout(false);
            this.toolStrip7.PerformLayout();
            this.tabControl1.ResumeLayout(false);
            this.tabPage1.ResumeLayout(false);
            this.tabPage1.PerformLayout();
            ((System.ComponentModel.ISupportInitialize)(this.gridPressure)).EndInit();
            ((System.ComponentModel.ISupportInitialize)(this.gridViewPressure)).EndInit();
            this.toolStripOperation.ResumeLayout(false);
            this.toolStripOperation.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
