/*
 * Provides the editor for one temperature model: an options property grid, four grids for
 * conduits, storages, direct inflows and dry-weather inflows, and a title box. Init stores the
 * model, and ReadData binds each grid straight to the model's own lists, so grid edits, loads,
 * deletes and clears change the model object in place. Every edit handler sets m_bDirty, and
 * FormClosing uses it to decide whether to offer a save through SaveData. Run saves first and then
 * starts the SWMM run on a progress form's background worker. Heat Map rebuilds a "Temperature"
 * point layer from junction outputs and draws it as a heat map.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraGrid.Views.Grid;
using CyneTra.AssetModule;
using CyneTra.AssetModule.Utl;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.ModelModule.TemperatureModel
{
    public partial class frmEditTempModel : Form
    {
        /// <summary>
        /// Clipboard text used by the Ctrl+V paste handler; the getter returns "" when the
        /// clipboard is empty or holds no text, so callers get an empty string and never null from
        /// these paths.
        /// </summary>
        private string ClipboardData
        {
            get
            {
                IDataObject dataObject = Clipboard.GetDataObject();
                if (dataObject == null) return "";

                if (dataObject.GetDataPresent(DataFormats.Text))
                    return (string)dataObject.GetData(DataFormats.Text);

                return "";
            }
            set
            {
                // The setter places the string on the clipboard as a data object.
                Clipboard.SetDataObject(value);
            }
        }

        /// <summary>
        /// Maps the selected tab to its grid view by comparing the tab page's Name string, so these
        /// literals must match the Name values given to the tab pages in InitializeComponent.
        /// </summary>
        private GridView? GetActiveGridView()
        {
            if (tabControl1.SelectedTabPage.Name == "tabPageConduits") return gridViewConduits;
            else if (tabControl1.SelectedTabPage.Name == "tabPageStorages") return gridViewStorages;
            else if (tabControl1.SelectedTabPage.Name == "tabPageInflowDirect") return gridViewInflowDirect;
            else if (tabControl1.SelectedTabPage.Name == "tabPageInflowDWF") return gridViewInflowDWF;

            // The Options tab has no grid, so it returns null and the paste handler does nothing
            // there.
            return null;
        }

        /// <summary>
        /// Attached in ReadData to ProcessGridKey of all four grids, so one handler serves every
        /// table; it pastes the clipboard at the focused row and column of the grid on the selected
        /// tab.
        /// </summary>
        private void grid_ProcessGridKey(object sender, KeyEventArgs e)
        {
            try
            {
                //Ctrl + V
                if (e.Control == true && e.KeyCode == Keys.V)
                {
                    // Splitting on both '\r' and '\n' with RemoveEmptyEntries treats CRLF as a
                    // single break and drops blank lines; for example "a\tb\r\nc\td\r\n" yields
                    // the two rows "a\tb" and "c\td".
                    string[] clipboardRows = ClipboardData.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);

                    if (clipboardRows.Length < 1) return;

                    GridView gridView = GetActiveGridView();
                    if (gridView == null) return;

                    // Rows are written to consecutive row handles starting at the focused one, and
                    // the loop stops as soon as the next handle is not valid, so pasting
                    // overwrites existing rows and never adds new ones. For example, with three
                    // rows and focus on handle 1, a four-row clipboard writes handles 1 and 2,
                    // then handle 3 is invalid and the rest is dropped.
                    int rowHandle = gridView.FocusedRowHandle;
                    foreach (var rowValue in clipboardRows)
                    {
                        AddRow(gridView, rowValue, rowHandle++);
                        if (!gridView.IsValidRowHandle(rowHandle))
                        {
                            break;
                        }
                    }

                    // Marking the key as handled keeps the grid from running its own Ctrl+V
                    // processing on top of this paste; other keys fall through untouched.
                    e.SuppressKeyPress = true;
                    e.Handled = true;

                    return;

                }
            }
            catch (Exception ex)
            {
            }
        }

        /// <summary>
        /// Writes one tab-separated clipboard row into the given row, starting at the focused
        /// column and moving right through the visible columns.
        /// </summary>
        private void AddRow(GridView gridView, string data, int rowHandle)
        {
            // A blank row is skipped and leaves the target row unchanged.
            if (data == string.Empty) return;

            string[] cellValues = data.Split('\t');   //the row values are tab-separated

            // VisibleIndex counts only visible columns, so columns hidden in ReadData are skipped
            // and the pasted values land in what the user sees.
            int colIndex = gridView.FocusedColumn.VisibleIndex;

            for (int i = 0; i < cellValues.Length; i++)
            {
                // Values past the last visible column are dropped; with five visible columns,
                // focus at index 3 and "1\t2\t3", index 3 gets 1, index 4 gets 2, and the third
                // value stops the loop because 3 + 2 = 5.
                if (colIndex + i >= gridView.VisibleColumns.Count) return;

                // The value is passed as a string, and converting it to the column's type is left
                // to the grid.
                gridView.SetRowCellValue(rowHandle, gridView.VisibleColumns[colIndex + i], cellValues[i]);
            }
        }

        #region Members
        /// <summary>
        /// Public result flag the caller can read once the form has closed; it is set in
        /// FormClosing after the user answers Yes to the save prompt.
        /// </summary>
        public bool m_bOK = false;
        /// <summary>
        /// The model being edited; null until Init, and its lists serve as the grids' data sources,
        /// so it always holds the current edits.
        /// </summary>
        private TemperatureModelInfo? m_pModelInfo = null;
        /// <summary>
        /// Unsaved-changes flag, set by every edit handler and by Run and read in FormClosing to
        /// decide whether to ask about saving.
        /// </summary>
        private bool m_bDirty = false;
        #endregion
        /// <summary>
        /// Only builds the controls; Init must be called before the form is shown, or the grids
        /// stay unbound and most handlers find no model.
        /// </summary>
        public frmEditTempModel()
        {
            InitializeComponent();
        }
        //---------------------------------------------------------------------
        // Init methods
        //---------------------------------------------------------------------

        public bool Init(TemperatureModelInfo? pDatalInfo, bool bAddNew = false)
        {
            // The model is stored first because ReadData reads it through the field.
            m_pModelInfo = pDatalInfo;
            bool bRet = InitControls();
            // ReadData runs only if InitControls succeeds, and InitControls returns true
            // unconditionally.
            if (bRet) bRet = ReadData();
            // Assigned after ReadData on purpose: setting txtTitle.Text in ReadData fires
            // TextChanged, which sets the flag, and this line resets it so a freshly loaded model
            // is not treated as edited unless it is new (bAddNew).
            m_bDirty = bAddNew;
            return bRet;
        }

        private bool InitControls()
        {
            return true;
        }
        /// <summary>
        /// Fills the options grid, the four tables and the title from the model, and returns false
        /// only when no model was given.
        /// </summary>
        private bool ReadData()
        {
            if (m_pModelInfo == null) return false;

            // The window caption shows the model name after a fixed prefix.
            this.Text = "Temperature Modeling - " + m_pModelInfo.Name;

            // A missing options object is replaced by a default one on the model itself; the
            // property grid edits that object directly, and it also seeds every row added by the
            // Load buttons.
            if (m_pModelInfo.Options == null) m_pModelInfo.Options = new TempOptions();
            this.propertyGrid1.SelectedObject = m_pModelInfo.Options;

            //Conduits
            if (m_pModelInfo.Conduits == null) m_pModelInfo.Conduits = new List<TempConduitData>();
            // The grid is bound to the model's own list, not a copy, so rows added, removed or
            // edited here change m_pModelInfo.Conduits directly.
            gridConduits.DataSource = m_pModelInfo.Conduits;

            // Cell-level multi-selection, copying without headers, no group panel and sorting
            // turned off keep the rows in list order and make copy and paste work cell by cell, as
            // grid_ProcessGridKey expects.
            this.gridViewConduits.OptionsSelection.MultiSelect = true;
            this.gridViewConduits.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
            gridViewConduits.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewConduits.OptionsView.ShowGroupPanel = false;
            gridViewConduits.OptionsCustomization.AllowSort = false;
            gridConduits.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);

            //Storages
            if (m_pModelInfo.Storages == null) m_pModelInfo.Storages = new List<TempStorageData>();
            gridStorages.DataSource = m_pModelInfo.Storages;

            this.gridViewStorages.OptionsSelection.MultiSelect = true;
            this.gridViewStorages.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
            gridViewStorages.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewStorages.OptionsView.ShowGroupPanel = false;
            gridViewStorages.OptionsCustomization.AllowSort = false;
            gridStorages.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);

            //InflowsDirect
            if (m_pModelInfo.DirectInflows == null) m_pModelInfo.DirectInflows = new List<TempInflowDirectData>();
            gridInflowDirect.DataSource = m_pModelInfo.DirectInflows;

            this.gridViewInflowDirect.OptionsSelection.MultiSelect = true;
            this.gridViewInflowDirect.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
            gridViewInflowDirect.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewInflowDirect.OptionsView.ShowGroupPanel = false;
            gridViewInflowDirect.OptionsCustomization.AllowSort = false;
            gridInflowDirect.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);

            // Columns exist only once the grid has built them from the bound data, hence the Count
            // check; the column names must match property names of the row type.
            if (gridViewInflowDirect.Columns.Count > 0)
            {
                // Pollutant, time series, type and factor columns are hidden, and Base and Pat are
                // relabelled so that direct inflows read as a temperature value with a pattern.
                gridViewInflowDirect.Columns["Pollut"].Visible = false;
                gridViewInflowDirect.Columns["Tseries"].Visible = false;
                gridViewInflowDirect.Columns["Type"].Visible = false;
                gridViewInflowDirect.Columns["Mfactor"].Visible = false;
                gridViewInflowDirect.Columns["Sfactor"].Visible = false;
                gridViewInflowDirect.Columns["Base"].Caption = "Temperature";
                gridViewInflowDirect.Columns["Pat"].Caption = "Temperature Pattern";
            }

            //InflowsDWF
            if (m_pModelInfo.DWFInflows == null) m_pModelInfo.DWFInflows = new List<TempInflowDWFData>();
            gridInflowDWF.DataSource = m_pModelInfo.DWFInflows;

            this.gridViewInflowDWF.OptionsSelection.MultiSelect = true;
            this.gridViewInflowDWF.OptionsSelection.MultiSelectMode = GridMultiSelectMode.CellSelect;
            gridViewInflowDWF.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewInflowDWF.OptionsView.ShowGroupPanel = false;
            gridViewInflowDWF.OptionsCustomization.AllowSort = false;
            gridInflowDWF.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);

            if (gridViewInflowDWF.Columns.Count > 0)
            {
                // For dry-weather inflows only the pollutant column is hidden; Base becomes the
                // temperature and the four pattern columns get readable captions.
                gridViewInflowDWF.Columns["Pollut"].Visible = false;
                gridViewInflowDWF.Columns["Base"].Caption = "Temperature";
                gridViewInflowDWF.Columns["Pat1"].Caption = "Pattern 1";
                gridViewInflowDWF.Columns["Pat2"].Caption = "Pattern 2";
                gridViewInflowDWF.Columns["Pat3"].Caption = "Pattern 3";
                gridViewInflowDWF.Columns["Pat4"].Caption = "Pattern 4";
            }

            // Setting the title fires txtTitle_TextChanged, which marks the form dirty; Init then
            // resets the flag.
            this.txtTitle.Text = m_pModelInfo.Description;

            return true;
        }
        /// <summary>
        /// Runs before a model run; the only check is that a model is loaded, and it reports an
        /// error when none is.
        /// </summary>
        private bool ValidateInputData()
        {
            if (m_pModelInfo == null)
            {
                ServiceModule.ShowMsg("Temperature model is empty.", MessageCategory.Error);
                return false;
            }


            return true;
        }

        /// <summary>
        /// The title box is not data-bound, so its text is copied into Description here; options
        /// and grid rows need no copying because they are the model's own objects. Returns the
        /// database save result, or false when there is no model.
        /// </summary>
        private bool SaveData()
        {
            if (m_pModelInfo == null) return false;

            m_pModelInfo.Description = this.txtTitle.Text;

            return AssetService.GetInstance().SaveTemperatureModelInfoToDB(m_pModelInfo);
        }

        /// <summary>
        /// Wired to FormClosing in InitializeComponent. A clean form closes without asking; Yes
        /// saves and keeps the form open if the save fails, No closes and discards changes, and
        /// Cancel keeps the form open.
        /// </summary>
        private void frmEditMSXModel_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_bDirty == false) return;

            DialogResult retVal = MessageBox.Show("Do you want to save Temperature model to DB?", "Temperature Modeling", MessageBoxButtons.YesNoCancel);
            if (retVal == DialogResult.Yes)
            {
                if (SaveData() == false) e.Cancel = true;

                m_bOK = true;
            }
            else if (retVal == DialogResult.Cancel)
            {
                e.Cancel = true;
            }
        }
        /// <summary>
        /// Validates the model and saves it before running, so the database holds the same options
        /// and rows the run uses.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            if (!ValidateInputData()) return;

            if (!SaveData()) return;

            if (m_pModelInfo == null) return;

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            // The run also needs the loaded SWMM digital twin with at least one asset; without it
            // the user gets an error and nothing starts.
            if (pModelInfo == null || pModelInfo.TotalAssets() < 1)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Error);
                return;
            }

            // The progress is not cancelable, and DoWork is subscribed before pForm.Init and Show,
            // so the handler is in place by the time the progress form's worker can start.
            ProgressStatusInfo pStatusInfo = new ProgressStatusInfo("Temperature Modeling Status");
            pStatusInfo.Cancelable = false;
            frmCreateProgressStatus pForm = new frmCreateProgressStatus();
            pForm.BackgroundWorker.DoWork += new System.ComponentModel.DoWorkEventHandler(DoWorkTemperatureRun);
            if (pForm.Init(pStatusInfo, true) == false) return;

            // DoWorkTemperatureRun reads the status object from ModelService, not from a local
            // variable, so it has to be published there before the worker runs.
            ModelService.GetInstance().ProgressStatusInfo = pStatusInfo;
            pForm.Show();

            // Marks the form dirty after starting a run so that closing the form asks again about
            // saving.
            m_bDirty = true;  //run model, and need to save these options & data
        }

        /// <summary>
        /// Runs on the progress form's BackgroundWorker thread. It puts the worker and its event
        /// args on the shared status object so the model run can report progress through them.
        /// </summary>
        private void DoWorkTemperatureRun(object? sender, System.ComponentModel.DoWorkEventArgs e)
        {
            BackgroundWorker? worker = sender as BackgroundWorker;
            ModelService.GetInstance().ProgressStatusInfo.Worker = worker;
            ModelService.GetInstance().ProgressStatusInfo.WorkEventArgs = e;

            // The worker body is synchronous, so the async run is blocked on with
            // GetAwaiter().GetResult(); a false result skips the refresh.
            if (ModelModule.RunSWMMModel(0, false, this.m_pModelInfo, null, null, "", ModelService.GetInstance().ProgressStatusInfo).GetAwaiter().GetResult())
            {
                // The document windows belong to the WPF UI thread, so the model tree, time
                // controls and property window are refreshed through the application dispatcher,
                // not from this worker thread.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() => {
                    DocWinData.Instance.UpdateModelTree();
                    DocWinData.Instance.UpdateTimeControls();

                    if (DocWinProperty.Instance != null)
                    {
                        DocWinProperty.Instance.RefreshTwinData();
                    }
                }));
            }

            // The shared status object is cleared when the run returns, whether it succeeded or
            // failed.
            ModelService.GetInstance().ProgressStatusInfo = null;
        }

        /// <summary>
        /// Opens the model status report for the active scenario. It returns without a message when
        /// there is no asset registration or no report path, and shows an error only when the path
        /// is set but the file does not exist.
        /// </summary>
        private void btnStatusReport_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            string sPath = AssetService.GetInstance().GetModelReportPath(pRegInfo.ActiveScenario, true);
            if (string.IsNullOrEmpty(sPath)) return;

            if (!System.IO.File.Exists(sPath))
            {
                ServiceModule.ShowMsg("Could not find status report file.", MessageCategory.Error);
                return;
            }

            ModelService.GetInstance().OpenReport(sPath);
        }

        /// <summary>
        /// Adds conduits to the temperature table from the map. It finds the conduit layer and the
        /// index of its asset ID field (negative means the field was not found), gets the asset IDs
        /// through GetAssetListAsync, and appends a row seeded with the current options for each ID
        /// that is not blank and not already in the model. For example, with C1 and C2 present and
        /// IDs [C2, C3, ""], only C3 is added. As an async void handler, the UI stays responsive at
        /// each await.
        /// </summary>
        private async void btnPipeLoad_Click(object sender, EventArgs e)
        {
            //find asset layer & asset ID field
            FeatureLayer pAssetLayer = AssetModule.AssetModule.GetAssetLayer((int)AssetIDType.Conduit);
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate conduit layer.", MessageCategory.Error);
                return;
            }

            int nAssetIDField = await LayerWrapper.FindFieldAsync(pAssetLayer, AssetService.GetInstance().AssetRegInfo.GetPipeAssetIDField());
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not locate conduit asset ID field.", MessageCategory.Error);
                return;
            }

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 0)
            {
                ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Error);
                return;
            }

            //get selected conduits
            List<string> pList = await AssetModule.AssetModule.GetAssetListAsync(pAssetLayer, nAssetIDField, "");
            // An empty or null ID list ends the load without changes or messages.
            if (pList == null || pList.Count < 1) return;

            //retrieve existing conduits
            if (gridConduits.DataSource == null) gridConduits.DataSource = new List<TempConduitData>();
            // Built once before the loop from the model's conduit IDs; it is the only filter
            // against re-adding conduits already in the table.
            HashSet<string> pExistingList = this.m_pModelInfo.GetConduitSet();

            //add new conduits
            foreach (string sAssetId in pList)
            {
                if (string.IsNullOrEmpty(sAssetId)) continue;
                if (pExistingList.Contains(sAssetId)) continue;
                // Adds to the model's list, which ReadData bound as the grid's data source, so
                // RefreshData below is enough to show the new rows.
                this.m_pModelInfo.Conduits.Add(new TempConduitData(sAssetId, this.m_pModelInfo.Options));
            }

            //refresh
            gridViewConduits.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Removes every conduit row after confirmation; only Yes proceeds, while No and Cancel
        /// both leave the data alone. Clearing the bound list empties the model's conduit list
        /// itself.
        /// </summary>
        private void btnPipeClear_Click(object sender, EventArgs e)
        {
            if (gridConduits.DataSource == null) return;

            List<TempConduitData>? pList = gridConduits.DataSource as List<TempConduitData>;
            if (pList == null || pList.Count < 1) return;

            DialogResult retVal = MessageBox.Show("Do you want to clear Conduit Temperature data?", "Temperature Modeling", MessageBoxButtons.YesNoCancel);
            if (retVal != DialogResult.Yes) return;

            pList.Clear();
            gridViewConduits.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Resizes the conduit list to a typed row count; the button is hidden in
        /// InitializeComponent. Non-numeric input becomes 0 through Str2Int and is rejected with
        /// the other non-positive counts.
        /// </summary>
        private void btnPipeRows_Click(object sender, EventArgs e)
        {
            string? sValue = Microsoft.VisualBasic.Interaction.InputBox("Please enter the number of rows.", "Number of Rows", "5");
            if (string.IsNullOrEmpty(sValue)) return;

            int nValue = StringHandling.Str2Int(sValue, 0);
            if (nValue <= 0)
            {
                ServiceModule.ShowMsg("Invalid number of rows.", MessageCategory.Error);
                return;
            }

            if (gridConduits.DataSource == null) gridConduits.DataSource = new List<TempConduitData>();
            List<TempConduitData>? pList = gridConduits.DataSource as List<TempConduitData>;
            int nNum = pList.Count;
            if (nNum == nValue) return;

            // Shrinking removes rows from the end: with 5 rows and a target of 3, index 4 and then
            // index 3 are removed, so the first rows survive.
            if (nNum > nValue)
            {
                for (int i = 0; i < nNum - nValue; i++)
                {
                    pList.RemoveAt(nNum - (1 + i));
                }
            }
            else
            {
                for (int i = 0; i < nValue - nNum; i++)
                {
                    // Growing pads the list with rows that have a blank asset ID and the current
                    // options, which the user then fills in.
                    pList.Add(new TempConduitData("", this.m_pModelInfo.Options));
                }
            }

            gridViewConduits.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Appends one blank conduit row; the button is hidden in InitializeComponent.
        /// </summary>
        private void btnPipeAdd_Click(object sender, EventArgs e)
        {
            if (gridConduits.DataSource == null) gridConduits.DataSource = new List<TempConduitData>();

            List<TempConduitData>? pList = gridConduits.DataSource as List<TempConduitData>;
            pList.Add(new TempConduitData("", this.m_pModelInfo.Options));
            gridViewConduits.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Deletes only the focused row, even when several cells are selected, by removing that
        /// object from the bound list; the flag is set once a row object has been found.
        /// </summary>
        private void btnPipeDelete_Click(object sender, EventArgs e)
        {
            if (gridViewConduits.GetFocusedRow() == null) return;

            TempConduitData? item = gridViewConduits.GetFocusedRow() as TempConduitData;
            if (item == null) return;

            var datasetList = gridConduits.DataSource as List<TempConduitData>;
            if (datasetList != null)
            {
                datasetList.Remove(item);
                gridViewConduits.RefreshData();
            }

            m_bDirty = true;
        }

        /// <summary>
        /// Zooms the map to the focused conduit; rows without an asset ID are skipped, and conduits
        /// are looked up as link assets.
        /// </summary>
        private void btnPipeZoom_Click(object sender, EventArgs e)
        {
            if (this.gridViewConduits.GetFocusedRow() == null) return;

            TempConduitData item = this.gridViewConduits.GetFocusedRow() as TempConduitData;
            if (item == null) return;
            if (string.IsNullOrEmpty(item.AssetId)) return;

            //find asset layer & asset ID field
            GISTools.ZoomToAsset(AssetIDType.Link, item.AssetId, true, true);
        }

        /// <summary>
        /// Same flow as the conduit load, using the storage layer, the storage asset ID field and
        /// the model's storage ID set, and adding storage rows.
        /// </summary>
        private async void btnStorageLoad_Click(object sender, EventArgs e)
        {
            //find asset layer & asset ID field
            FeatureLayer pAssetLayer = AssetModule.AssetModule.GetAssetLayer((int)AssetIDType.Storage);
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate Storage layer.", MessageCategory.Error);
                return;
            }

            int nAssetIDField = await LayerWrapper.FindFieldAsync(pAssetLayer, AssetService.GetInstance().AssetRegInfo.GetAssetIDField((int)AssetIDType.Storage));
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not locate Storage asset ID field.", MessageCategory.Error);
                return;
            }

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Storages == null || pModelInfo.Storages.Count < 0)
            {
                ServiceModule.ShowMsg("Storage data is empty.", MessageCategory.Error);
                return;
            }

            //get selected Storages
            List<string> pList = await AssetModule.AssetModule.GetAssetListAsync(pAssetLayer, nAssetIDField, "");
            if (pList == null || pList.Count < 1) return;

            //retrieve existing Storages
            if (gridStorages.DataSource == null) gridStorages.DataSource = new List<TempConduitData>();
            HashSet<string> pExistingList = this.m_pModelInfo.GetStorageSet();

            //add new Storage
            foreach (string sAssetId in pList)
            {
                if (string.IsNullOrEmpty(sAssetId)) continue;
                if (pExistingList.Contains(sAssetId)) continue;
                this.m_pModelInfo.Storages.Add(new TempStorageData(sAssetId, this.m_pModelInfo.Options));
            }

            //refresh
            gridViewStorages.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Clears all storage rows after a Yes confirmation, which empties the model's storage
        /// list.
        /// </summary>
        private void btnStorageClear_Click(object sender, EventArgs e)
        {
            if (gridStorages.DataSource == null) return;

            List<TempStorageData>? pList = gridStorages.DataSource as List<TempStorageData>;
            if (pList == null || pList.Count < 1) return;

            DialogResult retVal = MessageBox.Show("Do you want to clear Storage Temperature data?", "Temperature Modeling", MessageBoxButtons.YesNoCancel);
            if (retVal != DialogResult.Yes) return;

            pList.Clear();
            gridViewStorages.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Removes the focused storage row from the bound list.
        /// </summary>
        private void btnStorageDelete_Click(object sender, EventArgs e)
        {
            if (gridViewStorages.GetFocusedRow() == null) return;

            TempStorageData? item = gridViewStorages.GetFocusedRow() as TempStorageData;
            if (item == null) return;

            var datasetList = gridStorages.DataSource as List<TempStorageData>;
            if (datasetList != null)
            {
                datasetList.Remove(item);
                gridViewStorages.RefreshData();
            }

            m_bDirty = true;
        }

        /// <summary>
        /// Storages are zoomed to as node assets.
        /// </summary>
        private void btnStorageZoom_Click(object sender, EventArgs e)
        {
            if (this.gridViewStorages.GetFocusedRow() == null) return;

            TempStorageData item = this.gridViewStorages.GetFocusedRow() as TempStorageData;
            if (item == null) return;
            if (string.IsNullOrEmpty(item.AssetId)) return;

            //find asset layer & asset ID field
            GISTools.ZoomToAsset(AssetIDType.Node, item.AssetId, true, true);
        }

        /// <summary>
        /// Adds direct-inflow rows for assets from the junction layer, skipping blank IDs and
        /// junctions already in the model's direct-inflow set.
        /// </summary>
        private async void btnDirectLoad_Click(object sender, EventArgs e)
        {
            //find asset layer & asset ID field
            FeatureLayer pAssetLayer = AssetModule.AssetModule.GetAssetLayer((int)AssetIDType.Junction);
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate Junction layer.", MessageCategory.Error);
                return;
            }

            int nAssetIDField = await LayerWrapper.FindFieldAsync(pAssetLayer, AssetService.GetInstance().AssetRegInfo.GetAssetIDField((int)AssetIDType.Junction));
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not locate Junction asset ID field.", MessageCategory.Error);
                return;
            }

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 0)
            {
                ServiceModule.ShowMsg("Junction data is empty.", MessageCategory.Error);
                return;
            }

            //get selected data
            List<string> pList = await AssetModule.AssetModule.GetAssetListAsync(pAssetLayer, nAssetIDField, "");
            if (pList == null || pList.Count < 1) return;

            //retrieve existing data
            if (gridInflowDirect.DataSource == null) gridInflowDirect.DataSource = new List<TempInflowDirectData>();
            HashSet<string> pExistingList = this.m_pModelInfo.GetDirectSet();

            //add new data
            foreach (string sAssetId in pList)
            {
                if (string.IsNullOrEmpty(sAssetId)) continue;
                if (pExistingList.Contains(sAssetId)) continue;
                this.m_pModelInfo.DirectInflows.Add(new TempInflowDirectData(sAssetId, this.m_pModelInfo.Options));
            }

            //refresh
            gridViewInflowDirect.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Clears all direct-inflow rows after a Yes confirmation.
        /// </summary>
        private void btnDirectClear_Click(object sender, EventArgs e)
        {
            if (gridViewInflowDirect.DataSource == null) return;

            List<TempInflowDirectData>? pList = gridViewInflowDirect.DataSource as List<TempInflowDirectData>;
            if (pList == null || pList.Count < 1) return;

            DialogResult retVal = MessageBox.Show("Do you want to clear Direct Inflow Temperature data?", "Temperature Modeling", MessageBoxButtons.YesNoCancel);
            if (retVal != DialogResult.Yes) return;

            pList.Clear();
            gridViewInflowDirect.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Removes the focused direct-inflow row from the bound list.
        /// </summary>
        private void btnDirectDelete_Click(object sender, EventArgs e)
        {
            if (gridViewInflowDirect.GetFocusedRow() == null) return;

            TempInflowDirectData? item = gridViewInflowDirect.GetFocusedRow() as TempInflowDirectData;
            if (item == null) return;

            var datasetList = gridInflowDirect.DataSource as List<TempInflowDirectData>;
            if (datasetList != null)
            {
                datasetList.Remove(item);
                gridViewInflowDirect.RefreshData();
            }

            m_bDirty = true;
        }

        /// <summary>
        /// Direct-inflow rows are junctions, so they are zoomed to as node assets.
        /// </summary>
        private void btnDirectZoom_Click(object sender, EventArgs e)
        {
            if (this.gridViewInflowDirect.GetFocusedRow() == null) return;

            TempInflowDirectData item = this.gridViewInflowDirect.GetFocusedRow() as TempInflowDirectData;
            if (item == null) return;
            if (string.IsNullOrEmpty(item.AssetId)) return;

            //find asset layer & asset ID field
            GISTools.ZoomToAsset(AssetIDType.Node, item.AssetId, true, true);
        }


        /// <summary>
        /// Same junction-based load as the direct inflows, but it checks against the model's DWF ID
        /// set and adds dry-weather inflow rows.
        /// </summary>
        private async void btnDWFLoad_Click(object sender, EventArgs e)
        {
            //find asset layer & asset ID field
            FeatureLayer pAssetLayer = AssetModule.AssetModule.GetAssetLayer((int)AssetIDType.Junction);
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate Junction layer.", MessageCategory.Error);
                return;
            }

            int nAssetIDField = await LayerWrapper.FindFieldAsync(pAssetLayer, AssetService.GetInstance().AssetRegInfo.GetAssetIDField((int)AssetIDType.Junction));
            if (nAssetIDField < 0)
            {
                ServiceModule.ShowMsg("Could not locate Junction asset ID field.", MessageCategory.Error);
                return;
            }

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 0)
            {
                ServiceModule.ShowMsg("Junction data is empty.", MessageCategory.Error);
                return;
            }

            //get selected data
            List<string> pList = await AssetModule.AssetModule.GetAssetListAsync(pAssetLayer, nAssetIDField, "");
            if (pList == null || pList.Count < 1) return;

            //retrieve existing data
            if (gridInflowDWF.DataSource == null) gridInflowDWF.DataSource = new List<TempInflowDWFData>();
            HashSet<string> pExistingList = this.m_pModelInfo.GetDWFSet();

            //add new data
            foreach (string sAssetId in pList)
            {
                if (string.IsNullOrEmpty(sAssetId)) continue;
                if (pExistingList.Contains(sAssetId)) continue;
                this.m_pModelInfo.DWFInflows.Add(new TempInflowDWFData(sAssetId, this.m_pModelInfo.Options));
            }

            //refresh
            gridViewInflowDWF.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Clears all dry-weather inflow rows after a Yes confirmation.
        /// </summary>
        private void btnDWFClear_Click(object sender, EventArgs e)
        {
            if (gridViewInflowDWF.DataSource == null) return;

            List<TempInflowDWFData>? pList = gridViewInflowDWF.DataSource as List<TempInflowDWFData>;
            if (pList == null || pList.Count < 1) return;

            DialogResult retVal = MessageBox.Show("Do you want to clear DWF Inflow Temperature data?", "Temperature Modeling", MessageBoxButtons.YesNoCancel);
            if (retVal != DialogResult.Yes) return;

            pList.Clear();
            gridViewInflowDWF.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Removes the focused dry-weather inflow row from the bound list.
        /// </summary>
        private void btnDWFDelete_Click(object sender, EventArgs e)
        {
            if (gridViewInflowDWF.GetFocusedRow() == null) return;

            TempInflowDWFData? item = gridViewInflowDWF.GetFocusedRow() as TempInflowDWFData;
            if (item == null) return;

            var datasetList = gridInflowDWF.DataSource as List<TempInflowDWFData>;
            if (datasetList != null)
            {
                datasetList.Remove(item);
                gridViewInflowDWF.RefreshData();
            }

            m_bDirty = true;
        }

        /// <summary>
        /// Dry-weather inflow rows are junctions, zoomed to as node assets.
        /// </summary>
        private void btnDWFZoom_Click(object sender, EventArgs e)
        {
            if (this.gridViewInflowDWF.GetFocusedRow() == null) return;

            TempInflowDWFData item = this.gridViewInflowDWF.GetFocusedRow() as TempInflowDWFData;
            if (item == null) return;
            if (string.IsNullOrEmpty(item.AssetId)) return;

            //find asset layer & asset ID field
            GISTools.ZoomToAsset(AssetIDType.Node, item.AssetId, true, true);
        }

        /// <summary>
        /// Shows the wait cursor while the heat map layer is rebuilt and rendered.
        /// </summary>
        private async void btnHeatMap_Click(object sender, EventArgs e)
        {
            this.UseWaitCursor = true;

            await CreateMapAsync();

            this.UseWaitCursor = false;
        }

        /// <summary>
        /// Rebuilds the "Temperature" point layer from the junction results of the current digital
        /// twin and renders it as a heat map. If the layer is not in the map, it first creates it
        /// in a geodatabase named after the project key.
        /// </summary>
        private async Task CreateMapAsync()
        {
            //validate input
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.Error);
                return;
            }

            // Only the first junction's first output record is checked for a "Temperature" value,
            // as a sign that a temperature run has produced results.
            if (pModelInfo.Junctions[0].Output == null || pModelInfo.Junctions[0].Output.Count < 1 || pModelInfo.Junctions[0].Output[0] == null || !pModelInfo.Junctions[0].Output[0].ContainsKey("Temperature"))
            {
                ServiceModule.ShowMsg("The temperature output data is empty.", MessageCategory.Error);
                return;
            }

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            // A missing registration, junction ID field mapping or junction layer ends the method
            // without a message.
            if (pAssetReginfo == null) return;
            string sAssetIDFld = pAssetReginfo.GetJunctionLayerMappingInfo().IDField;
            if (string.IsNullOrEmpty(sAssetIDFld)) return;

            FeatureLayer pAssetLayer = AssetModule.AssetModule.GetJunctionLayer();
            if (pAssetLayer == null) return;

            try
            {
                //find Temperature layer, if Temperature layer not found, create one
                FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("Temperature");
                if (pLayer == null)
                {
                    //get project key
                    string sPath = ProjectService.GetInstance().GetProjectKey();
                    if (string.IsNullOrEmpty(sPath)) return;

                    //set gdb name
                    sPath += ".gdb";
                    // The geodatabase path is the project key plus ".gdb", created with the active
                    // map's spatial reference, and the feature class inside it is named
                    // Temperature; if either step fails, the method returns without drawing.
                    if (await GISTools.CreateTemperatureGeodatabase(sPath, MapView.Active.Map.SpatialReference) && (pLayer = await LayerWrapper.CreateFeatureLayerAsync(sPath + "\\Temperature", "Temperature")) != null)
                    {
                    }
                    else
                    {
                        return;
                    }
                }
                if (pLayer == null) return;

                //heat map colors
                string colorBrewerSchemesName = "ArcGIS Colors";
                // First throws if the project has no "ArcGIS Colors" style, and indexing the ramp
                // list throws if the named ramp is missing; both are caught below and shown to the
                // user.
                StyleProjectItem style = Project.Current.GetItems<StyleProjectItem>()
                   .First(s => s.Name == colorBrewerSchemesName);

                //find style
                const String colorRampName = "Heat Map 4 - Semitransparent";
                // Searching a style must run on the ArcGIS Pro worker thread, hence
                // QueuedTask.Run.
                var colorRampList = await QueuedTask.Run(() => StyleHelper.SearchColorRamps(style, colorRampName));
                ColorRampStyleItem colorRamp = colorRampList[0];

                //run edit task
                await QueuedTask.Run(async () =>
                {
                    // Feature class edits and renderer changes must run on the worker thread. All
                    // existing rows are deleted first, since an empty QueryFilter matches every
                    // row, so the layer shows only the latest results.
                    ArcGIS.Core.Data.FeatureClass pFeatureClass = pLayer.GetFeatureClass();

                    //delete existing data
                    pFeatureClass.DeleteRows(new ArcGIS.Core.Data.QueryFilter());

                    //add records
                    using (InsertCursor insertCursor = pFeatureClass.CreateInsertCursor())
                    using (RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer())
                    {
                        // One point per junction at its X and Y, carrying its asset ID and the
                        // Temperature value from its first output record; junctions with no output
                        // or no Temperature value are left out.
                        foreach (CyneTra.Core.SWMM.Junction pAsset in pModelInfo.Junctions)
                        {
                            if (pAsset.Output == null || pAsset.Output.Count < 1)
                            {
                                continue;
                            }
                            if (!pAsset.Output[0].ContainsKey("Temperature")) continue;

                            string sAssetId = pAsset.AssetId;

                            rowBuffer["Shape"] = ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y, (ArcGIS.Core.Geometry.SpatialReference)null);
                            rowBuffer["AssetID"] = sAssetId;
                            rowBuffer["Temperature"] = pAsset.Output[0]["Temperature"];
                            insertCursor.Insert(rowBuffer);
                        }

                        // Flush writes the buffered inserts before the renderer is built on the
                        // layer.
                        insertCursor.Flush();
                    }

                    //create heat map
                    HeatMapRendererDefinition heatMapDef = new HeatMapRendererDefinition()
                    {
                        Radius = 20,
                        WeightField = "Temperature",
                        ColorRamp = colorRamp.ColorRamp,
                        RendereringQuality = 8,
                        UpperLabel = "High Temperature",
                        LowerLabel = "Low Temperature",
                    };
                    // The heat map weights each point by its Temperature field with a 20-unit
                    // radius, using the ramp found above, and the layer is made visible if it was
                    // hidden.
                    var heatMapRndr = pLayer.CreateRenderer(heatMapDef) as CIMHeatMapRenderer;
                    pLayer.SetRenderer(heatMapRndr);

                    if (!pLayer.IsVisible) pLayer.SetVisibility(true);
                });
            }
            catch (Exception ex)
            {
                // Any ArcGIS error in layer creation, styling or editing is shown as a message
                // instead of escaping the async call.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }

        /// <summary>
        /// Hides the Temperature layer but keeps its data, so Heat Map can show it again. The
        /// QueuedTask is not awaited, so the handler returns before the visibility change is
        /// applied.
        /// </summary>
        private void btnResetMap_Click(object sender, EventArgs e)
        {
            //find Temperature layer
            FeatureLayer pLayer = LayerWrapper.GetFeatureLayer("Temperature");
            if (pLayer == null) return;

            QueuedTask.Run(() => {
                pLayer.SetVisibility(false);
            });
        }

        /// <summary>
        /// This handler and the five below mark the form dirty on any change to the options, a grid
        /// cell or the title, so that FormClosing offers to save.
        /// </summary>
        private void propertyGrid1_PropertyValueChanged(object s, PropertyValueChangedEventArgs e)
        {
            m_bDirty = true;
        }

        private void gridViewConduits_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            m_bDirty = true;
        }

        private void gridViewStorages_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            m_bDirty = true;
        }

        private void gridViewInflowDirect_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            m_bDirty = true;
        }

        private void gridViewInflowDWF_CellValueChanged(object sender, CellValueChangedEventArgs e)
        {
            m_bDirty = true;
        }

        private void txtTitle_TextChanged(object sender, EventArgs e)
        {
            m_bDirty = true;
        }

        /// <summary>
        /// Opens the bulk-editing dialog on the conduit view, modal and owned by this form; if the
        /// dialog's Init fails, nothing is shown.
        /// </summary>
        private void btnPipeBulkEditing_ButtonClick(object sender, EventArgs e)
        {
            frmBulkEditing pForm = new frmBulkEditing();
            if (pForm.Init(gridViewConduits) == false) return;

            pForm.ShowDialog(this);
        }

        /// <summary>
        /// Opens the field calculator on the conduit view as a modal dialog; if its Init fails,
        /// nothing is shown.
        /// </summary>
        private void mnuPipeFieldCalculator_Click(object sender, EventArgs e)
        {
            frmFieldCalculator pForm = new frmFieldCalculator();
            if (pForm.Init(gridViewConduits) == false) return;

            pForm.ShowDialog(this);
        }

        /// <summary>
        /// Bulk editing on the storage view; the same pattern as the conduit version.
        /// </summary>
        private void btnStorageBulkEditing_ButtonClick(object sender, EventArgs e)
        {
            frmBulkEditing pForm = new frmBulkEditing();
            if (pForm.Init(gridViewStorages) == false) return;

            pForm.ShowDialog(this);
        }

        /// <summary>
        /// Field calculator on the storage view.
        /// </summary>
        private void mnuStorageFieldCalculator_Click(object sender, EventArgs e)
        {
            frmFieldCalculator pForm = new frmFieldCalculator();
            if (pForm.Init(gridViewStorages) == false) return;

            pForm.ShowDialog(this);
        }

        /// <summary>
        /// Bulk editing on the direct-inflow view.
        /// </summary>
        private void btnDirectBulkEditing_ButtonClick(object sender, EventArgs e)
        {
            frmBulkEditing pForm = new frmBulkEditing();
            if (pForm.Init(gridViewInflowDirect) == false) return;

            pForm.ShowDialog(this);
        }

        /// <summary>
        /// Field calculator on the direct-inflow view.
        /// </summary>
        private void mnuDirectFieldCalculator_Click(object sender, EventArgs e)
        {
            frmFieldCalculator pForm = new frmFieldCalculator();
            if (pForm.Init(gridViewInflowDirect) == false) return;

            pForm.ShowDialog(this);
        }

        /// <summary>
        /// Bulk editing on the dry-weather inflow view.
        /// </summary>
        private void btnDWFBulkEditing_ButtonClick(object sender, EventArgs e)
        {
            frmBulkEditing pForm = new frmBulkEditing();
            if (pForm.Init(gridViewInflowDWF) == false) return;

            pForm.ShowDialog(this);
        }

        /// <summary>
        /// Field calculator on the dry-weather inflow view.
        /// </summary>
        private void mnuDWFFieldCalculator_Click(object sender, EventArgs e)
        {
            frmFieldCalculator pForm = new frmFieldCalculator();
            if (pForm.Init(gridViewInflowDWF) == false) return;

            pForm.ShowDialog(this);
        }
    }
}
