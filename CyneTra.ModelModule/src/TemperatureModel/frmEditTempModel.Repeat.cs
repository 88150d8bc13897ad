/*
 * Edits one temperature model record. Init binds the model's options, four row lists and
 * description to the property grid, the four grids and the title box. Toolbar handlers then load,
 * clear, delete, resize and zoom rows by changing those same lists in place. Each edit sets a
 * dirty flag, and on closing the user is asked whether to save the model to the database. Run
 * saves the model and then runs it on a progress form's background worker. Heat Map copies
 * junction temperature outputs into a point layer drawn with a heat map renderer. Init must be
 * called before the form is used, because the handlers read m_pModelInfo.
 */
using D = DevExpress.XtraEditors;
using DE = CyneTra.Editor;
using GA=CyneTra.AssetModule;
using GApp = CyneTra.Application;
using GC = CyneTra.Core;
using GCI = CyneTra.Core.Info;
using GCU = CyneTra.Core.Utl;
using GCM = CyneTra.Core.Common;
using GV = CyneTra.Core.Common.Vars;
using System;
using System.Collections.Generic;
using System.Windows.Forms;

namespace CyneTra.ModelModule.TemperatureModel
{
    public partial class frmEditTempModel :Form
    {
        /// <summary>
        /// Set to true when the user answers Yes to the save prompt while closing, even if that
        /// save fails and the close is cancelled. Callers can read it after the form has closed.
        /// </summary>
        public bool m_bOK = false;
        /// <summary>
        /// The model being edited, or null until Init runs. ReadData binds the grids and the
        /// property grid to this object's own lists and options, so edits there change this object
        /// in memory before anything is saved.
        /// </summary>
        private GCI.TemperatureModelInfo m_pModelInfo = null;  

        /// <summary>
        /// Tells FormClosing whether to ask about saving. Every edit handler, every load, clear and
        /// delete, and a started run all set it. Init sets its value last.
        /// </summary>
        private bool m_bDirty = false;

        /// <summary>
        /// Only builds the controls. Nothing is bound to data until Init is called.
        /// </summary>
        public frmEditTempModel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the model, then runs InitControls and ReadData in that order. Returns false if
        /// either step fails, which in practice means a null model.
        /// </summary>
        public bool Init(GCI.TemperatureModelInfo pDatalInfo, bool bAddNew = false)
        {
            m_pModelInfo = pDatalInfo;

            // InitControls returns true without doing any work, so the result here comes from
            // ReadData alone.
            bool bInit = InitControls();
            if (bInit)
                bInit = ReadData();
            // Must come after ReadData. Setting txtTitle.Text there fires TextChanged, which marks
            // the form dirty. Resetting the flag here leaves an unchanged existing model clean,
            // while a new model (bAddNew) starts dirty so closing still offers to save it.
            m_bDirty = bAddNew;
            return bInit;
        }

        /// <summary>
        /// Does no work and reports success.
        /// </summary>
        private bool InitControls()
        {
            return true;
        }

        /// <summary>
        /// Binds each part of the model to its control and configures each grid. A null options
        /// object or null list is first replaced with an empty one and stored back on the model.
        /// This makes the grid hold the model's own list instance, which the Load handlers append
        /// to directly. Returns false only when no model was given.
        /// </summary>
        private bool ReadData()
        {
            if (m_pModelInfo == null)
                return false;

            // Puts the model name in the window caption, for example "Temperature Modeling -
            // Summer".
            this.Text = "Temperature Modeling - " + m_pModelInfo.Name;

            if (m_pModelInfo.Options == null)
                m_pModelInfo.Options = new GCI.TempOptions();
            // The PropertyGrid edits this options object directly. Later rows are built with the
            // same object passed to their constructors.
            propertyGrid1.SelectedObject = m_pModelInfo.Options;

            if (m_pModelInfo.Conduits == null)
                m_pModelInfo.Conduits = new List<GCI.TempConduitData>();
            gridConduits.DataSource = m_pModelInfo.Conduits;
            // Cell-level multi-selection, copying without headers, no group panel and no sorting
            // are set on all four views. With sorting off, rows stay in list order, which the
            // paste handler relies on when it walks row handles one at a time.
            gridViewConduits.OptionsSelection.MultiSelect = true;
            gridViewConduits.OptionsSelection.MultiSelectMode =
                DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            gridViewConduits.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewConduits.OptionsView.ShowGroupPanel = false;
            gridViewConduits.OptionsCustomization.AllowSort = false;
            // All four grids share one Ctrl+V handler. That handler pastes into the view of the
            // selected tab, not into the grid that raised the event.
            gridConduits.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);

            if (m_pModelInfo.Storages == null)
                m_pModelInfo.Storages = new List<GCI.TempStorageData>();
            gridStorages.DataSource = m_pModelInfo.Storages;
            gridViewStorages.OptionsSelection.MultiSelect = true;
            gridViewStorages.OptionsSelection.MultiSelectMode =
                DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            gridViewStorages.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewStorages.OptionsView.ShowGroupPanel = false;
            gridViewStorages.OptionsCustomization.AllowSort = false;
            gridStorages.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);

            if (m_pModelInfo.DirectInflows == null)
                m_pModelInfo.DirectInflows = new List<GCI.TempInflowDirectData>();
            gridInflowDirect.DataSource = m_pModelInfo.DirectInflows;
            gridViewInflowDirect.OptionsSelection.MultiSelect = true;
            gridViewInflowDirect.OptionsSelection.MultiSelectMode =
                DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            gridViewInflowDirect.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewInflowDirect.OptionsView.ShowGroupPanel = false;
            gridViewInflowDirect.OptionsCustomization.AllowSort = false;
            gridInflowDirect.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);
            // Columns are only touched when the view already has some. The names used must exist
            // on the row type, otherwise the indexer gives no column and the next line throws.
            if (gridViewInflowDirect.Columns.Count > 0)
            {
                // Hides five fields and relabels the base and pattern fields as temperature
                // values. Hidden fields stay on the row objects. They are only left out of the
                // view and out of pasting, which uses visible columns.
                gridViewInflowDirect.Columns["Pollut"].Visible = false;
                gridViewInflowDirect.Columns["Tseries"].Visible = false;
                gridViewInflowDirect.Columns["Type"].Visible = false;
                gridViewInflowDirect.Columns["Mfactor"].Visible = false;
                gridViewInflowDirect.Columns["Sfactor"].Visible = false;
                gridViewInflowDirect.Columns["Base"].Caption = "Temperature";
                gridViewInflowDirect.Columns["Pat"].Caption = "Temperature Pattern";
            }

            if (m_pModelInfo.DWFInflows == null)
                m_pModelInfo.DWFInflows = new List<GCI.TempInflowDWFData>();
            gridInflowDWF.DataSource = m_pModelInfo.DWFInflows;
            gridViewInflowDWF.OptionsSelection.MultiSelect = true;
            gridViewInflowDWF.OptionsSelection.MultiSelectMode =
                DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            gridViewInflowDWF.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;
            gridViewInflowDWF.OptionsView.ShowGroupPanel = false;
            gridViewInflowDWF.OptionsCustomization.AllowSort = false;
            gridInflowDWF.ProcessGridKey += new KeyEventHandler(grid_ProcessGridKey);
            if (gridViewInflowDWF.Columns.Count > 0)
            {
                // The DWF view hides only the pollutant field and renames the base value and the
                // four pattern columns.
                gridViewInflowDWF.Columns["Pollut"].Visible = false;
                gridViewInflowDWF.Columns["Base"].Caption = "Temperature";
                gridViewInflowDWF.Columns["Pat1"].Caption = "Pattern 1";
                gridViewInflowDWF.Columns["Pat2"].Caption = "Pattern 2";
                gridViewInflowDWF.Columns["Pat3"].Caption = "Pattern 3";
                gridViewInflowDWF.Columns["Pat4"].Caption = "Pattern 4";
            }
            // The description is the only value not bound live. It is copied back into the model
            // by SaveData.
            txtTitle.Text = m_pModelInfo.Description;
            return true;
        }

        /// <summary>
        /// Checks only that a model is loaded. If not, it shows an error and returns false, which
        /// stops Run.
        /// </summary>
        private bool ValidateInputData()
        {
            if (m_pModelInfo == null)
            {
                GApp.ServiceModule.ShowMsg("Temperature model is empty.", GCM.MessageCategory.Error);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Copies the title text into the model's description and passes the whole model to the
        /// asset service to write to the database. Options and grid rows need no copying here
        /// because the controls already edited the model objects. Returns the service's result, or
        /// false with no model.
        /// </summary>
        private bool SaveData()
        {
            if (m_pModelInfo == null)
                return false;

            m_pModelInfo.Description = txtTitle.Text;
            
            return GApp.AssetService.GetInstance().SaveTemperatureModelInfoToDB(m_pModelInfo);
        }

        /// <summary>
        /// Asks only when the form is dirty. Yes saves the model and keeps the form open if the
        /// save fails. Cancel keeps the form open. No closes without saving, but edits already made
        /// in the grids and property grid remain in the model object in memory.
        /// </summary>
        private void frmEditMSXModel_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (!m_bDirty)
                return;
            DialogResult res = MessageBox.Show("Do you want to save Temperature model to DB?", "Temperature Modeling",
                MessageBoxButtons.YesNoCancel);
            if (res == DialogResult.Yes)
            {
                if (!SaveData())
                    e.Cancel = true;
                m_bOK = true;
            }
            else if (res == DialogResult.Cancel)
            {
                e.Cancel = true;
            }
        }

        /// <summary>
        /// Validates and saves first, so the run works from what is stored. It refuses to start
        /// when the current SWMM model is missing or has no assets. It then builds a non-cancelable
        /// progress form whose worker runs DoWorkTemperatureRun, and shows that form without
        /// blocking. The form is marked dirty, so closing asks about saving again.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            if (!ValidateInputData())
                return;
            if (!SaveData())
                return;
            if (m_pModelInfo == null)
                return;
            GC.SWMM.SWMMModelInfo pSWMMModelInfo = GApp.ModelService.GetInstance().SWMMModelInfo;
            if (pSWMMModelInfo == null || pSWMMModelInfo.TotalAssets() < 1)
            {
                GApp.ServiceModule.ShowMsg("Digital twin data is empty.", GCM.MessageCategory.Error);
                return;
            }

            // The status object is placed on the model service below. The worker reads it from
            // there rather than receiving it from this method.
            GCI.ProgressStatusInfo pProgressStatusInfo = new GCI.ProgressStatusInfo("Temperature Modeling Status");
            pProgressStatusInfo.Cancelable = false;
            GA.frmCreateProgressStatus frmProgressStatus = new GA.frmCreateProgressStatus();
            frmProgressStatus.BackgroundWorker.DoWork += DoWorkTemperatureRun;
            if (!frmProgressStatus.Init(pProgressStatusInfo))
                return;

            // DoWorkTemperatureRun reads this shared instance and clears it when done. It has to
            // be in place before the worker reaches that code.
            GApp.ModelService.GetInstance().ProgressStatusInfo = pProgressStatusInfo;

            frmProgressStatus.Show();
            m_bDirty = true;
        }

        /// <summary>
        /// Runs on the background worker's thread. It attaches the worker and its event args to the
        /// shared progress status so the run can report through them. It then waits synchronously
        /// for RunSWMMModel, because a DoWork handler cannot be awaited. When the run returns, it
        /// clears the shared status whether the run succeeded or not. An exception skips the
        /// clearing.
        /// </summary>
        private void DoWorkTemperatureRun(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            System.ComponentModel.BackgroundWorker worker = sender as System.ComponentModel.BackgroundWorker;

            GApp.ModelService.GetInstance().ProgressStatusInfo.Worker = worker;
            GApp.ModelService.GetInstance().ProgressStatusInfo.WorkEventArgs = e;
            // GetAwaiter().GetResult() blocks this worker thread until the asynchronous run
            // finishes and returns its success flag.
            if (ModelModule.RunSWMMModel(0, false, m_pModelInfo).GetAwaiter().GetResult())
            {
                 // The model tree, time controls and property window are updated through the WPF
                 // application dispatcher. They belong to the UI thread and must not be touched
                 // from the worker thread.
                 System.Windows.Application.Current.Dispatcher.Invoke(()=>
                 {
                     GA.DocWinData.Instance.UpdateModelTree();
                     GA.DocWinData.Instance.UpdateTimeControls();

                     // The property window may not exist, so it is only refreshed when its
                     // instance is present.
                     if (GA.DocWinProperty.Instance != null)
                     {
                         GA.DocWinProperty.Instance.RefreshTwinData();
                     }
                 });
            }


            GApp.ModelService.GetInstance().ProgressStatusInfo = null;
        }

        /// <summary>
        /// Opens the model report of the active scenario. It returns quietly when no asset registry
        /// or report path exists, and shows an error when the path names a file that is not on
        /// disk.
        /// </summary>
        private void btnStatusReport_Click(object sender, EventArgs e)
        {
            GCI.AssetRegInfo assetRegInfo = GApp.AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null)
                return;
            string sFile = GApp.AssetService.GetInstance().GetModelReportPath(assetRegInfo.ActiveScenario);
            if (string.IsNullOrEmpty(sFile))
                return;

            if (!System.IO.File.Exists(sFile))
            {
                GApp.ServiceModule.ShowMsg("Could not find status report file.", GCM.MessageCategory.Error);
                return;
            }
            GApp.ModelService.GetInstance().OpenReport(sFile);
        }

        #region Conduits
        /// <summary>
        /// Adds one conduit row for each asset ID on the conduit layer that the model does not
        /// already have. Existing rows and their values are kept. For example, with existing IDs
        /// {C1, C2} and a layer list [C2, "", C3], only C3 is added. It runs as async void on the
        /// UI thread, so it resumes there after each await.
        /// </summary>
        private async void btnPipeLoad_Click(object sender, EventArgs e)
        {
            ArcGIS.Desktop.Mapping.FeatureLayer pLayer = GA.AssetModule.GetAssetLayer(GCI.AssetType.Conduit);
            if (pLayer == null)
            {
                GApp.ServiceModule.ShowMsg("Could locate conduit layer.", GCM.MessageCategory.Error);
                return;
            }
            // The ID field is found by name through the pipe-specific field getter. A negative
            // index means the layer has no such field.
            int nAssetIDField = await GA.LayerWrapper.FindFieldAsync(pLayer, GApp.AssetService.GetInstance().AssetRegInfo.GetPipeAssetIDField());
            if (nAssetIDField < 0)
            {
                GApp.ServiceModule.ShowMsg("Could locate conduit asset ID field.", GCM.MessageCategory.Error);
                return;
            }

            GC.SWMM.SWMMModelInfo pModelInfo = GApp.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 0)
            {
                GApp.ServiceModule.ShowMsg("Digital twin data is empty.", GCM.MessageCategory.Error);
                return;
            }
            // Reads the ID value from every feature on the layer. An empty or missing list adds
            // nothing and leaves the dirty flag alone.
            List<string> pList = await GA.AssetModule.GetAssetListAsync(pLayer, nAssetIDField);
            if (pList == null || pList.Count < 1)
                return;

            if (gridConduits.DataSource == null)
                gridConduits.DataSource = new List<GCI.TempConduitData>();
            // The set of IDs that are already rows. It is built once before the loop and is not
            // updated inside it.
            HashSet<string> pExistingList = m_pModelInfo.GetConduitSet();

            foreach (string sId in pList)
            {
                if (string.IsNullOrEmpty(sId))
                    continue;
                if (pExistingList.Contains(sId))
                    continue;
                // The new row goes into m_pModelInfo.Conduits, which is the list ReadData bound to
                // the grid. RefreshData then shows it without rebinding.
                m_pModelInfo.Conduits.Add(new GCI.TempConduitData(sId, m_pModelInfo.Options));
            }
            gridViewConduits.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Clears every conduit row after the user answers Yes. It does nothing when the list is
        /// empty. Because the list is the model's own, the rows are gone from the model as well,
        /// not just from the view.
        /// </summary>
        private void btnPipeClear_Click(object sender, EventArgs e)
        {
            if (gridConduits.DataSource == null)
                return;
            List<GCI.TempConduitData> pList = gridConduits.DataSource as List<GCI.TempConduitData>;
            if (pList == null || pList.Count < 1)
                return;
            DialogResult res = MessageBox.Show("Do you want to clear Conduit Temperature data?",
                "Temperature Modeling", MessageBoxButtons.YesNoCancel);
            if (res != DialogResult.Yes)
                return;
            pList.Clear();
            gridViewConduits.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Resizes the conduit list to a typed row count. Rows are trimmed from the end or padded
        /// with rows that have an empty asset ID. For example, with 7 rows and an entry of 5, it
        /// removes index 6, then index 5. With 3 rows and an entry of 5, it adds two blank rows.
        /// Matching counts change nothing. The button is hidden in the designer.
        /// </summary>
        private void btnPipeRows_Click(object sender, EventArgs e)
        {
            // The input box gives an empty string when cancelled, which ends the method.
            string sRows = Microsoft.VisualBasic.Interaction.InputBox("Please enter the number of rows.", "Number of Rows", "5");
            if (string.IsNullOrEmpty(sRows))
                return;
            // Text that is not a number becomes 0 and is rejected as an invalid count, like any
            // value below 1.
            int nRows = GCU.StringHandling.Str2Int(sRows, 0);
            if (nRows <= 0)
            {
                GApp.ServiceModule.ShowMsg("Invalid number of rows.", GCM.MessageCategory.Error);
                return;
            }
            if (gridConduits.DataSource == null)
                gridConduits.DataSource = new List<GCI.TempConduitData>();
            List<GCI.TempConduitData> pList = gridConduits.DataSource as List<GCI.TempConduitData>;
            int nRowCount = pList.Count;
            if (nRowCount == nRows)
                return;

            if (nRowCount > nRows)
            {
                for (int i = 0; i < nRowCount - nRows; i++)
                    pList.RemoveAt(nRowCount - i - 1);
            }
            else
            {
                for (int i = 0; i < nRows - nRowCount; i++)
                    pList.Add(new GCI.TempConduitData("", m_pModelInfo.Options));
            }
            gridViewConduits.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Appends one conduit row with an empty asset ID. The button is hidden in the designer.
        /// </summary>
        private void btnPipeAdd_Click(object sender, EventArgs e)
        {
            if (gridConduits.DataSource == null)
                gridConduits.DataSource = new List<GCI.TempConduitData>();
            List<GCI.TempConduitData> pList = gridConduits.DataSource as List<GCI.TempConduitData>;
            pList.Add(new GCI.TempConduitData("", m_pModelInfo.Options));
            gridViewConduits.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Removes only the focused row, matched by reference, even when several cells are
        /// selected.
        /// </summary>
        private void btnPipeDelete_Click(object sender, EventArgs e)
        {
            if (gridViewConduits.GetFocusedRow() == null)
                return;
            GCI.TempConduitData pData = gridViewConduits.GetFocusedRow() as GCI.TempConduitData;
            if (pData == null)
                return;
            List<GCI.TempConduitData> pList = gridConduits.DataSource as List<GCI.TempConduitData>;
            if (pList != null)
            {
                pList.Remove(pData);
                gridViewConduits.RefreshData();
            }
            m_bDirty = true;
        }

        /// <summary>
        /// Zooms the map to the focused row's asset, looked up as a link ID. Rows without an asset
        /// ID are ignored.
        /// </summary>
        private void btnPipeZoom_Click(object sender, EventArgs e)
        {
            if (gridViewConduits.GetFocusedRow() == null)
                return;
            GCI.TempConduitData pData = gridViewConduits.GetFocusedRow() as GCI.TempConduitData;
            if (pData == null)
                return;
            if (string.IsNullOrEmpty(pData.AssetId))
                return;
            GA.GISTools.ZoomToAsset(GCI.AssetIDType.Links, pData.AssetId);
        }
#endregion //Conduits

#region Storages
        /// <summary>
        /// Same flow as the conduit load, but it uses the storage layer, the generic ID field
        /// lookup for storages, and the model's storage list and existing-ID set.
        /// </summary>
        private async void btnStorageLoad_Click(object sender, EventArgs e)
        {
            ArcGIS.Desktop.Mapping.FeatureLayer pLayer = GA.AssetModule.GetAssetLayer(GCI.AssetType.Storage);
            if (pLayer == null)
            {
                GApp.ServiceModule.ShowMsg("Could locate Storage layer.", GCM.MessageCategory.Error);
                return;
            }
            int nAssetIDField = await GA.LayerWrapper.FindFieldAsync(pLayer, GApp.AssetService.GetInstance().AssetRegInfo.GetAssetIDField(GCI.AssetType.Storage));
            if (nAssetIDField < 0)
            {
                GApp.ServiceModule.ShowMsg("Could locate Storage asset ID field.", GCM.MessageCategory.Error);
                return;
            }

            GC.SWMM.SWMMModelInfo pModelInfo = GApp.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Storages == null || pModelInfo.Storages.Count < 0)
            {
                GApp.ServiceModule.ShowMsg("Storage data is empty.", GCM.MessageCategory.Error);
                return;
            }
            List<string> pList = await GA.AssetModule.GetAssetListAsync(pLayer, nAssetIDField);
            if (pList == null || pList.Count < 1)
                return;

            if (gridStorages.DataSource == null)
                gridStorages.DataSource = new List<GCI.TempConduitData>();
            HashSet<string> pExistingList = m_pModelInfo.GetStorageSet();

            foreach (string sId in pList)
            {
                if (string.IsNullOrEmpty(sId))
                    continue;
                if (pExistingList.Contains(sId))
                    continue;
                m_pModelInfo.Storages.Add(new GCI.TempStorageData(sId, m_pModelInfo.Options));
            }
            gridViewStorages.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Clears every storage row after a Yes answer. The empty list stays bound and remains the
        /// model's list.
        /// </summary>
        private void btnStorageClear_Click(object sender, EventArgs e)
        {
            if (gridStorages.DataSource == null)
                return;
            List<GCI.TempStorageData> pList = gridStorages.DataSource as List<GCI.TempStorageData>;
            if (pList == null || pList.Count < 1)
                return;
            DialogResult res = MessageBox.Show("Do you want to clear Storage Temperature data?",
                "Temperature Modeling", MessageBoxButtons.YesNoCancel);
            if (res != DialogResult.Yes)
                return;
            pList.Clear();
            gridViewStorages.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Removes the focused storage row by reference and marks the form dirty.
        /// </summary>
        private void btnStorageDelete_Click(object sender, EventArgs e)
        {
            if (gridViewStorages.GetFocusedRow() == null)
                return;
            GCI.TempStorageData pData = gridViewStorages.GetFocusedRow() as GCI.TempStorageData;
            if (pData == null)
                return;
            List<GCI.TempStorageData> pList = gridStorages.DataSource as List<GCI.TempStorageData>;
            if (pList != null)
            {
                pList.Remove(pData);
                gridViewStorages.RefreshData();
            }
            m_bDirty = true;
        }

        /// <summary>
        /// Zooms to the focused storage row's asset, passing the InflowLiteral ID type to the
        /// lookup.
        /// </summary>
        private void btnStorageZoom_Click(object sender, EventArgs e)
        {
            if (gridViewStorages.GetFocusedRow() == null)
                return;
            GCI.TempStorageData pData = gridViewStorages.GetFocusedRow() as GCI.TempStorageData;
            if (pData == null)
                return;
            if (string.IsNullOrEmpty(pData.AssetId))
                return;
            GA.GISTools.ZoomToAsset(GCI.AssetIDType.InflowLiteral, pData.AssetId);
        }
#endregion //Storages

#region Inflows - Direct
        /// <summary>
        /// Adds one direct-inflow row for each junction ID on the junction layer that is not
        /// already in the direct-inflow list.
        /// </summary>
        private async void btnDirectLoad_Click(object sender, EventArgs e)
        {
            ArcGIS.Desktop.Mapping.FeatureLayer pLayer = GA.AssetModule.GetAssetLayer(GCI.AssetType.Junction);
            if (pLayer == null)
            {
                GApp.ServiceModule.ShowMsg("Could locate Junction layer.", GCM.MessageCategory.Error);
                return;
            }
            int nAssetIDField = await GA.LayerWrapper.FindFieldAsync(pLayer, GApp.AssetService.GetInstance().AssetRegInfo.GetAssetIDField(GCI.AssetType.Junction));
            if (nAssetIDField < 0)
            {
                GApp.ServiceModule.ShowMsg("Could locate Junction asset ID field.", GCM.MessageCategory.Error);
                return;
            }

            GC.SWMM.SWMMModelInfo pModelInfo = GApp.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 0)
            {
                GApp.ServiceModule.ShowMsg("Junction data is empty.", GCM.MessageCategory.Error);
                return;
            }
            List<string> pList = await GA.AssetModule.GetAssetListAsync(pLayer, nAssetIDField);
            if (pList == null || pList.Count < 1)
                return;

            if (gridInflowDirect.DataSource == null)
                gridInflowDirect.DataSource = new List<GCI.TempInflowDirectData>();
            HashSet<string> pExistingList = m_pModelInfo.GetDirectSet();

            foreach (string sId in pList)
            {
                if (string.IsNullOrEmpty(sId))
                    continue;
                if (pExistingList.Contains(sId))
                    continue;
                m_pModelInfo.DirectInflows.Add(new GCI.TempInflowDirectData(sId, m_pModelInfo.Options));
            }
            gridViewInflowDirect.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Clears all direct-inflow rows after a Yes answer. The list is read through the view's
        /// DataSource.
        /// </summary>
        private void btnDirectClear_Click(object sender, EventArgs e)
        {
            if (gridViewInflowDirect.DataSource == null)
                return;
            List<GCI.TempInflowDirectData> pList = gridViewInflowDirect.DataSource as List<GCI.TempInflowDirectData>;
            if (pList == null || pList.Count < 1)
                return;
            DialogResult res = MessageBox.Show("Do you want to clear Direct Inflow Temperature data?",
                "Temperature Modeling", MessageBoxButtons.YesNoCancel);
            if (res != DialogResult.Yes)
                return;
            pList.Clear();
            gridViewInflowDirect.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Removes the focused direct-inflow row by reference.
        /// </summary>
        private void btnDirectDelete_Click(object sender, EventArgs e)
        {
            if (gridViewInflowDirect.GetFocusedRow() == null)
                return;
            GCI.TempInflowDirectData pData = gridViewInflowDirect.GetFocusedRow() as GCI.TempInflowDirectData;
            if (pData == null)
                return;
            List<GCI.TempInflowDirectData> pList = gridInflowDirect.DataSource as List<GCI.TempInflowDirectData>;
            if (pList != null)
            {
                pList.Remove(pData);
                gridViewInflowDirect.RefreshData();
            }
            m_bDirty = true;
        }

        /// <summary>
        /// Zooms to the focused direct-inflow row's junction, using the InflowLiteral ID type.
        /// </summary>
        private void btnDirectZoom_Click(object sender, EventArgs e)
        {
            if (gridViewInflowDirect.GetFocusedRow() == null)
                return;
            GCI.TempInflowDirectData pData = gridViewInflowDirect.GetFocusedRow() as GCI.TempInflowDirectData;
            if (pData == null)
                return;
            if (string.IsNullOrEmpty(pData.AssetId))
                return;
            GA.GISTools.ZoomToAsset(GCI.AssetIDType.InflowLiteral, pData.AssetId);
        }

#endregion //Inflows - Direct

#region Inflows - DWF
        /// <summary>
        /// Uses the same junction layer as the direct-inflow load. It fills the separate DWF list
        /// and checks against its own ID set, so a junction can have both kinds of row.
        /// </summary>
        private async void btnDWFLoad_Click(object sender, EventArgs e)
        {
            ArcGIS.Desktop.Mapping.FeatureLayer pLayer = GA.AssetModule.GetAssetLayer(GCI.AssetType.Junction);
            if (pLayer == null)
            {
                GApp.ServiceModule.ShowMsg("Could locate Junction layer.", GCM.MessageCategory.Error);
                return;
            }
            int nAssetIDField = await GA.LayerWrapper.FindFieldAsync(pLayer, GApp.AssetService.GetInstance().AssetRegInfo.GetAssetIDField(GCI.AssetType.Junction));
            if (nAssetIDField < 0)
            {
                GApp.ServiceModule.ShowMsg("Could locate Junction asset ID field.", GCM.MessageCategory.Error);
                return;
            }

            GC.SWMM.SWMMModelInfo pModelInfo = GApp.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 0)
            {
                GApp.ServiceModule.ShowMsg("Junction data is empty.", GCM.MessageCategory.Error);
                return;
            }
            List<string> pList = await GA.AssetModule.GetAssetListAsync(pLayer, nAssetIDField);
            if (pList == null || pList.Count < 1)
                return;

            if (gridInflowDWF.DataSource == null)
                gridInflowDWF.DataSource = new List<GCI.TempInflowDWFData>();
            HashSet<string> pExistingList = m_pModelInfo.GetDWFSet();

            foreach (string sId in pList)
            {
                if (string.IsNullOrEmpty(sId))
                    continue;
                if (pExistingList.Contains(sId))
                    continue;
                m_pModelInfo.DWFInflows.Add(new GCI.TempInflowDWFData(sId, m_pModelInfo.Options));
            }
            gridViewInflowDWF.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Clears all DWF rows after a Yes answer.
        /// </summary>
        private void btnDWFClear_Click(object sender, EventArgs e)
        {
            if (gridViewInflowDWF.DataSource == null)
                return;
            List<GCI.TempInflowDWFData> pList = gridViewInflowDWF.DataSource as List<GCI.TempInflowDWFData>;
            if (pList == null || pList.Count < 1)
                return;
            DialogResult res = MessageBox.Show("Do you want to clear DWF Inflow Temperature data?",
                "Temperature Modeling", MessageBoxButtons.YesNoCancel);
            if (res != DialogResult.Yes)
                return;
            pList.Clear();
            gridViewInflowDWF.RefreshData();
            m_bDirty = true;
        }

        /// <summary>
        /// Removes the focused DWF row by reference.
        /// </summary>
        private void btnDWFDelete_Click(object sender, EventArgs e)
        {
            if (gridViewInflowDWF.GetFocusedRow() == null)
                return;
            GCI.TempInflowDWFData pData = gridViewInflowDWF.GetFocusedRow() as GCI.TempInflowDWFData;
            if (pData == null)
                return;
            List<GCI.TempInflowDWFData> pList = gridInflowDWF.DataSource as List<GCI.TempInflowDWFData>;
            if (pList != null)
            {
                pList.Remove(pData);
                gridViewInflowDWF.RefreshData();
            }
            m_bDirty = true;
        }

        /// <summary>
        /// Zooms to the focused DWF row's junction, using the InflowLiteral ID type.
        /// </summary>
        private void btnDWFZoom_Click(object sender, EventArgs e)
        {
            if (gridViewInflowDWF.GetFocusedRow() == null)
                return;
            GCI.TempInflowDWFData pData = gridViewInflowDWF.GetFocusedRow() as GCI.TempInflowDWFData;
            if (pData == null)
                return;
            if (string.IsNullOrEmpty(pData.AssetId))
                return;
            GA.GISTools.ZoomToAsset(GCI.AssetIDType.InflowLiteral, pData.AssetId);
        }
#endregion //Inflows - DWF

#region Heat Map
        /// <summary>
        /// Shows a wait cursor while the map is built and restores it once the task finishes.
        /// </summary>
        private async void btnHeatMap_Click(object sender, EventArgs e)
        {
            UseWaitCursor = true;
            await CreateMapAsync();
            UseWaitCursor = false;
        }

        /// <summary>
        /// Run creation task on the worker thread
        /// </summary>
        /// <returns> A task to run it asynchronously </returns>
        private async System.Threading.Tasks.Task CreateMapAsync()
        {
            // The first junction's first output entry must hold a "Temperature" key before
            // anything is drawn. Later junctions are checked one by one during the insert loop.
            GC.SWMM.SWMMModelInfo pModelInfo = GApp.ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null || pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                GApp.ServiceModule.ShowMsg("The digital twin is empty.", GCM.MessageCategory.Error);
                return;
            }
            if (pModelInfo.Junctions[0].Output == null || pModelInfo.Junctions[0].Output.Count<1 ||
                pModelInfo.Junctions[0].Output[0]==null || !pModelInfo.Junctions[0].Output[0].ContainsKey("Temperature"))
            {
                GApp.ServiceModule.ShowMsg("The temperature output data is empty.", GCM.MessageCategory.Error);
                return;
            }
            // Returns without a message if the asset registry, the junction ID field name or the
            // junction layer is missing.
            GCI.AssetRegInfo pAssetReginfo = GApp.AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return;
            string sAssetIDFld = pAssetReginfo.GetJunctionLayerMappingInfo().IDField;
            if (string.IsNullOrEmpty(sAssetIDFld))
                return;
            ArcGIS.Desktop.Mapping.FeatureLayer pAssetLayer = GA.AssetModule.GetJunctionLayer();
            if (pAssetLayer == null)
                return;
            try
            {
                // Reuses a map layer named "Temperature" if one exists. Otherwise it creates a
                // geodatabase named after the project key plus ".gdb", in the active map's spatial
                // reference, and adds its "Temperature" feature class as a new layer.
                ArcGIS.Desktop.Mapping.FeatureLayer pLayer = GA.LayerWrapper.GetFeatureLayer("Temperature");
                if (pLayer == null)
                {
                    string sPath = GApp.ProjectService.GetInstance().GetProjectKey();
                    if (string.IsNullOrEmpty(sPath))
                        return;
                    sPath += ".gdb";
                    bool bCreateGeodatabase = await GA.GISTools.CreateTemperatureGeodatabase(sPath,
                    ArcGIS.Desktop.Mapping.MapView.Active.Map.SpatialReference);
                    if (!bCreateGeodatabase)
                        return;
                    ArcGIS.Desktop.Mapping.FeatureLayer pLyr = await GA.LayerWrapper.CreateFeatureLayerAsync(sPath + "\\Temperature", "Temperature");
                    pLayer = pLyr;
                }
                if (pLayer == null)
                    return;

                string colorBrewerSchemesName = @"ArcGIS Colors";
                // First throws when no project style has this name, and indexing an empty ramp
                // list below throws as well. Both are caught at the end and shown as an error
                // message.
                ArcGIS.Desktop.Mapping.StyleProjectItem style = System.Linq.Enumerable.First(ArcGIS.Desktop.Core.Project.Current.GetItems<ArcGIS.Desktop.Mapping.StyleProjectItem>(), (ArcGIS.Desktop.Mapping.StyleProjectItem s) => s.Name == colorBrewerSchemesName);
                string colorRampName = "Heat Map 4 - Semitransparent";
                // Style searches, feature class edits and renderer changes are ArcGIS Pro calls
                // made inside QueuedTask.Run, which runs them on the application's worker thread
                // for such work.
                System.Collections.Generic.IList<ArcGIS.Desktop.Mapping.ColorRampStyleItem> colorRampList = await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
                {
                    return ArcGIS.Desktop.Mapping.StyleHelper.SearchColorRamps(style, colorRampName);
                });
                ArcGIS.Desktop.Mapping.ColorRampStyleItem colorRamp = colorRampList[0];

                await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(async () =>
                {
                    ArcGIS.Core.Data.FeatureClass pFeatureClass = pLayer.GetFeatureClass();
                    // Deletes every existing row first, so the layer holds only the current
                    // model's junction values.
                    pFeatureClass.DeleteRows(new ArcGIS.Core.Data.QueryFilter());

                    using (ArcGIS.Core.Data.InsertCursor pInsertCursor = pFeatureClass.CreateInsertCursor())
                    {
                        // One row buffer is reused for every insert, with its three fields
                        // overwritten for each junction.
                        using (ArcGIS.Core.Data.RowBuffer pRowBuffer = pFeatureClass.CreateRowBuffer())
                        {
                            foreach (GC.SWMM.Junction pAsset in pModelInfo.Junctions)
                            {
                                // Junctions without output, or without a temperature value in
                                // their first output entry, get no point.
                                if (pAsset.Output == null || pAsset.Output.Count < 1)
                                    continue;
                                if (!pAsset.Output[0].ContainsKey("Temperature"))
                                    continue;
                                string sAssetId = pAsset.AssetId;

                                pRowBuffer["Shape"] = ArcGIS.Core.Geometry.MapPointBuilderEx.CreateMapPoint(pAsset.X, pAsset.Y);
                                pRowBuffer["AssetID"] = sAssetId;
                                // Only the first output entry's temperature is stored for each
                                // junction.
                                pRowBuffer["Temperature"] = pAsset.Output[0]["Temperature"];
                                pInsertCursor.Insert(pRowBuffer);
                            }
                            // Flush writes the buffered inserts to the feature class before the
                            // cursor is disposed.
                            pInsertCursor.Flush();
                        }
                    }

                    // Each point is weighted by its temperature value within a 20-unit radius. The
                    // ramp's ends are labelled high and low temperature.
                    ArcGIS.Desktop.Mapping.HeatMapRendererDefinition heatMapDef = new ArcGIS.Desktop.Mapping.HeatMapRendererDefinition()
                    {
                        Radius = 20,
                        WeightField = "Temperature",
                        ColorRamp = colorRamp.ColorRamp,
                        RendereringQuality = 8,
                        UpperLabel = "High Temperature",
                        LowerLabel = "Low Temperature"
                    };

                    ArcGIS.Core.CIM.CIMHeatMapRenderer heatMapRndr = pLayer.CreateRenderer(heatMapDef) as ArcGIS.Core.CIM.CIMHeatMapRenderer;
                    pLayer.SetRenderer(heatMapRndr);

                    // The layer is shown only when hidden, so an already visible layer is left as
                    // it is.
                    if (!pLayer.IsVisible)
                        pLayer.SetVisibility(true);
                });
            }
            catch (System.Exception ex)
            {
                // Any exception from layer creation, the style lookup or the edits is shown as an
                // error message instead of escaping the async call.
                GApp.ServiceModule.ShowMsg(ex.Message, GCM.MessageCategory.Error);
            }
        }

        /// <summary>
        /// Hides the temperature layer but keeps its rows. The queued call is not awaited, so the
        /// handler returns before the layer is hidden.
        /// </summary>
        private void btnResetMap_Click(object sender, EventArgs e)
        {
            ArcGIS.Desktop.Mapping.FeatureLayer pLayer = GA.LayerWrapper.GetFeatureLayer("Temperature");
            if (pLayer != null)
            {
                ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
                {
                    pLayer.SetVisibility(false);
                });
            }
        }

#endregion //Heat Map
        /// <summary>
        /// This and the grid cell handlers below only set the dirty flag. The changed values
        /// already sit in the bound options and row objects.
        /// </summary>
        private void propertyGrid1_PropertyValueChanged(object s, System.Windows.Forms.PropertyValueChangedEventArgs e)
        {
            m_bDirty = true;
        }

        private void gridViewConduits_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            m_bDirty = true;
        }

        private void gridViewStorages_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            m_bDirty = true;
        }

        private void gridViewInflowDirect_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            m_bDirty = true;
        }

        private void gridViewInflowDWF_CellValueChanged(object sender, DevExpress.XtraGrid.Views.Base.CellValueChangedEventArgs e)
        {
            m_bDirty = true;
        }

        /// <summary>
        /// Title edits only mark the form dirty. The text itself reaches the model when SaveData
        /// copies it.
        /// </summary>
        private void txtTitle_TextChanged(object sender, EventArgs e)
        {
            m_bDirty = true;
        }

        /// <summary>
        /// Clipboard text for pasting. It returns an empty string when the clipboard is empty or
        /// holds no text.
        /// </summary>
        string ClipboardData
        {
            get
            {
                System.Windows.Forms.IDataObject hClipboard = System.Windows.Forms.Clipboard.GetDataObject();
                if (hClipboard == null)
                    return "";

                if (hClipboard.GetDataPresent(System.Windows.Forms.DataFormats.Text))
                    return (string)hClipboard.GetData(System.Windows.Forms.DataFormats.Text);
                return "";
            }
            set
            {
                System.Windows.Forms.Clipboard.SetDataObject(value);
            }
        }

        /// <summary>
        /// Maps the selected tab page's name to its grid view. It returns null on the Options tab
        /// or any other page, which makes Ctrl+V do nothing.
        /// </summary>
        private DevExpress.XtraGrid.Views.Grid.GridView GetActiveGridView()
        {
            if (tabControl1.SelectedTabPage.Name == "tabPageConduits")
                return gridViewConduits as DevExpress.XtraGrid.Views.Grid.GridView;
            else if (tabControl1.SelectedTabPage.Name == "tabPageStorages")
                return gridViewStorages as DevExpress.XtraGrid.Views.Grid.GridView;
            else if (tabControl1.SelectedTabPage.Name == "tabPageInflowDirect")
                return gridViewInflowDirect as DevExpress.XtraGrid.Views.Grid.GridView;
            else if (tabControl1.SelectedTabPage.Name == "tabPageInflowDWF")
                return gridViewInflowDWF as DevExpress.XtraGrid.Views.Grid.GridView;
            return null;
        }

        /// <summary>
        /// On Ctrl+V, splits the clipboard into lines and writes them into consecutive rows,
        /// starting at the focused row. Blank lines are dropped. It never adds rows: with rows 0 to
        /// 6 and the focus on row 6, a three-line paste fills row 6, then stops at the invalid
        /// handle 7 and drops the other two lines. The key is marked handled only when the paste
        /// ran, so the grid's own paste does not run as well. Any exception ends the paste
        /// silently, and rows already written stay changed.
        /// </summary>
        private void grid_ProcessGridKey(object sender, KeyEventArgs e)
        {
            try
            {
                if (e.Control && e.KeyCode == Keys.V)
                {
                    string[] rows = ClipboardData.Split(new char[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
                    if (rows.Length < 1)
                        return;
                    DevExpress.XtraGrid.Views.Grid.GridView view = GetActiveGridView();
                    if (view == null)
                        return;
                    int rowHandle = view.FocusedRowHandle;
                    foreach (string row in rows)
                    {
                        AddRow(view, row, rowHandle++);
                        if (!view.IsValidRowHandle(rowHandle))
                        {
                            break;
                        }
                    }
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Splits one line on tabs and writes the pieces into visible columns, starting at the
        /// focused column. With the focus on visible column 2 of 4, the line "a\tb\tc" puts a in
        /// column 2 and b in column 3, and c is dropped. Hidden columns are never written because
        /// only visible columns are counted.
        /// </summary>
        private void AddRow(DevExpress.XtraGrid.Views.Grid.GridView gridView, string data, int rowHandle)
        {
            // Blank lines are already removed by the split in the paste handler, so this only
            // matters for other callers.
            if (data == System.String.Empty)
                return;
            string[] buf = data.Split('\t');
            int startCol = gridView.FocusedColumn.VisibleIndex;
            for (int i = 0; i < buf.Length; i++)
            {
                if (!(startCol + i < ((DevExpress.XtraGrid.Views.Grid.GridView)gridView).VisibleColumns.Count))
                    return;
                ((DevExpress.XtraGrid.Views.Grid.GridView)gridView).SetRowCellValue(rowHandle, ((DevExpress.XtraGrid.Views.Grid.GridView)gridView).VisibleColumns[startCol + i], buf[i]);
            }
        }

        /// <summary>
        /// Opens the shared bulk-editing dialog over the conduit view, modal and owned by this
        /// form. Nothing opens if the dialog's Init rejects the view.
        /// </summary>
        private void btnPipeBulkEditing_ButtonClick(object sender, EventArgs e)
        {
            GA.Utl.frmBulkEditing pFrm = new GA.Utl.frmBulkEditing();
            if (!pFrm.Init(gridViewConduits))
                return;
            pFrm.ShowDialog(this);
        }

        /// <summary>
        /// Opens the field calculator on the conduit view, modal and owned by this form, if its
        /// Init accepts the view.
        /// </summary>
        private void mnuPipeFieldCalculator_Click(object sender, EventArgs e)
        {
            GA.Utl.frmFieldCalculator pFrm = new GA.Utl.frmFieldCalculator();
            if (!pFrm.Init(gridViewConduits))
                return;
            pFrm.ShowDialog(this);
        }

        /// <summary>
        /// Same bulk-editing dialog, opened over the storage view.
        /// </summary>
        private void btnStorageBulkEditing_ButtonClick(object sender, EventArgs e)
        {
            GA.Utl.frmBulkEditing pFrm = new GA.Utl.frmBulkEditing();
            if (!pFrm.Init(gridViewStorages))
                return;
            pFrm.ShowDialog(this);
        }

        /// <summary>
        /// Field calculator opened over the storage view.
        /// </summary>
        private void mnuStorageFieldCalculator_Click(object sender, EventArgs e)
        {
            GA.Utl.frmFieldCalculator pFrm = new GA.Utl.frmFieldCalculator();
            if (!pFrm.Init(gridViewStorages))
                return;
            pFrm.ShowDialog(this);
        }

        /// <summary>
        /// Bulk-editing dialog opened over the direct-inflow view.
        /// </summary>
        private void btnDirectBulkEditing_ButtonClick(object sender, EventArgs e)
        {
            GA.Utl.frmBulkEditing pFrm = new GA.Utl.frmBulkEditing();
            if (!pFrm.Init(gridViewInflowDirect))
                return;
            pFrm.ShowDialog(this);
        }

        /// <summary>
        /// Field calculator opened over the direct-inflow view.
        /// </summary>
        private void mnuDirectFieldCalculator_Click(object sender, EventArgs e)
        {
            GA.Utl.frmFieldCalculator pFrm = new GA.Utl.frmFieldCalculator();
            if (!pFrm.Init(gridViewInflowDirect))
                return;
            pFrm.ShowDialog(this);
        }

        /// <summary>
        /// Bulk-editing dialog opened over the DWF view.
        /// </summary>
        private void btnDWFBulkEditing_ButtonClick(object sender, EventArgs e)
        {
            GA.Utl.frmBulkEditing pFrm = new GA.Utl.frmBulkEditing();
            if (!pFrm.Init(gridViewInflowDWF))
                return;
            pFrm.ShowDialog(this);
        }

        /// <summary>
        /// Field calculator opened over the DWF view.
        /// </summary>
        private void mnuDWFFieldCalculator_Click(object sender, EventArgs e)
        {
            GA.Utl.frmFieldCalculator pFrm = new GA.Utl.frmFieldCalculator();
            if (!pFrm.Init(gridViewInflowDWF))
                return;
            pFrm.ShowDialog(this);
        }
    }
}
