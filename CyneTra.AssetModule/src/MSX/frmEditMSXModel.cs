/*
 * Edits one MSX model held in an MSXModelInfo. Init stores the model, InitControls sets the
 * caption and the Status Report button, and ReadData binds the options object to a property grid
 * and each of the model's lists directly to one grid, so every grid edit changes the model in
 * place. Each tab's buttons resize, append, delete or clear its list, and the Load buttons build
 * rows from the Species or Coefficients lists. Run validates the model, saves it to the database,
 * then runs the engine on a progress form's background worker through RunMSX. Closing offers to
 * save and records the active tab for the next opening.
 */
using System;
using System.IO;

using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Forms;
using System.Data;

using CyneTra.Core.Common;
using CyneTra.Core.GraphTree;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Core.Water.MSX;
using CyneTra.Application;

using Microsoft.VisualBasic;

using DevExpress.XtraTab;
using DevExpress.XtraGrid.Columns;
using DevExpress.XtraGrid.Views.Base;
using DevExpress.XtraEditors;
using DevExpress.XtraEditors.Repository;
using DevExpress.XtraEditors.Controls;
using DevExpress.XtraEditors.Mask;

namespace CyneTra.AssetModule.MSX
{
    public partial class frmEditMSXModel : Form
    {
        /// <summary>
        /// Model being edited. Every grid's data source is one of its lists. Import and Reset
        /// replace this object with a new one and call ReadData again to rebind all grids to it.
        /// </summary>
        private MSXModelInfo m_pModelInfo = null;

        /// <summary>
        /// Name captured once in Init. SaveData writes it back onto the model before saving, so a
        /// model replaced by Import or Reset is still stored under this name. InitControls compares
        /// it with the water model's MSX name to decide whether Status Report is shown.
        /// </summary>
        private string m_sName = "";
        /// <summary>
        /// Becomes true only when the user answers Yes on closing and SaveData succeeds. The caller
        /// can read it after the form closes to learn whether the model was stored.
        /// </summary>
        public bool m_bOK = false;

        // data clipboard handling
        private string ClipboardData
        {
            // Reads the clipboard as text for the paste handler. It returns an empty string, never
            // null, when there is no data object or no text format, so the caller can split the
            // result at once.
            get
            {
                IDataObject clpbrdData = Clipboard.GetDataObject();
                if (clpbrdData == null) return "";
                if (clpbrdData.GetDataPresent(DataFormats.Text))
                    return (string)clpbrdData.GetData(DataFormats.Text);
                return "";
            }
            set
            {
                Clipboard.SetDataObject(value);
            }
        }

        /// <summary>
        /// Maps the selected tab page, by its Name, to the grid view on that page. The Options page
        /// holds a property grid rather than a grid view, so it gives null, as does any unknown
        /// page. Callers then skip their work.
        /// </summary>
        private DevExpress.XtraGrid.Views.Grid.GridView GetActiveGridView()
        {
            if (tabControl1.SelectedTabPage.Name == "tabPageSpecies")
                return gridViewSpecies;
            else if (tabControl1.SelectedTabPage.Name == "tabPageCoefficients")
                return gridViewCoefficients as DevExpress.XtraGrid.Views.Grid.GridView;
            else if (tabControl1.SelectedTabPage.Name == "tabPageTerms")
                return gridViewTerms as DevExpress.XtraGrid.Views.Grid.GridView;
            else if (tabControl1.SelectedTabPage.Name == "tabPageParameter")
                return gridViewParameter as DevExpress.XtraGrid.Views.Grid.GridView;
            else if (tabControl1.SelectedTabPage.Name == "tabPagePipes")
                return gridViewPipes as DevExpress.XtraGrid.Views.Grid.GridView;
            else if (tabControl1.SelectedTabPage.Name == "tabPageTanks")
                return gridViewTanks as DevExpress.XtraGrid.Views.Grid.GridView;
            else if (tabControl1.SelectedTabPage.Name == "tabPageSource")
                return gridViewSource as DevExpress.XtraGrid.Views.Grid.GridView;
            else if (tabControl1.SelectedTabPage.Name == "tabPageQuality")
                return gridViewQuality as DevExpress.XtraGrid.Views.Grid.GridView;
            
            return null;
        }

        /// <summary>
        /// Creates the controls and wires the designer handlers only. Init must be called before
        /// the form is shown so the grids and property grid have data to display.
        /// </summary>
        public frmEditMSXModel()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Stores the model and its name, then runs InitControls and, only when that succeeds,
        /// ReadData. The result is false if either step fails. pModelInfo must not be null, because
        /// its Name is read straight away.
        /// </summary>
        public bool Init(MSXModelInfo pModelInfo)
        {
            m_pModelInfo = pModelInfo;
            m_sName = m_pModelInfo.Name;

            bool bRet = InitControls();
            if(bRet) bRet = ReadData();

            return bRet;
        }

        private bool InitControls()
        {
            // The caption joins a fixed prefix with the model name, so a model named Chlorine
            // gives the caption 'MSX Model - Chlorine'.
            this.Text = "MSX Model - " + m_sName;

            // Set Status Report button visibility
            btnStatusReport.Visible = false;

            // Check if this model name is used by current water model
            WaterModelInfo pWaterModel = ModelService.GetInstance().ModelInfo;
            if (pWaterModel != null)
            {
                // Status Report stays hidden unless this model's name equals the MSX name stored
                // on the current water model. RunMSX sets that name on the water model, and
                // DoWorkMSXRun shows the button after a successful run.
                btnStatusReport.Visible = (m_sName == pWaterModel.MsxModel);
            }

            return true;
        }

        private bool ReadData()
        {
            // Pushes the model into the controls. It runs from Init and again after Import and
            // Reset, each time against whatever object m_pModelInfo now holds.
            txtTitle.Text = m_pModelInfo.Description;

            // Options
            if (m_pModelInfo.Options == null)
                m_pModelInfo.Options = new MSXOption();
            // The property grid edits the MSXOption object itself, so option changes need no copy
            // back before SaveData. A missing options object is created on the model first so the
            // grid always has something to show.
            propertyGrid1.SelectedObject = m_pModelInfo.Options;

            // Species
            if (m_pModelInfo.Species == null)
                m_pModelInfo.Species = new List<MsxSpecie>();

            // A null list is replaced on the model itself before binding, so the grid and the
            // model share one List instance. Row buttons and cell edits therefore change the model
            // directly, with no separate write-back step.
            gridSpecies.DataSource = m_pModelInfo.Species;

            // Setup grid view for multiple line selection and copy/paste
            gridViewSpecies.OptionsSelection.MultiSelect = true;
            // Cell selection lets a rectangular block be selected and copied. Copying without
            // column headers keeps the clipboard in plain tab-separated rows, the same shape the
            // paste handler reads back.
            gridViewSpecies.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            gridViewSpecies.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;

            gridViewSpecies.OptionsView.ShowGroupPanel = false;
            // Group panel and sorting are turned off, so the displayed rows keep the list's order.
            // The paste handler walks row handles downward and expects them to follow that order.
            gridViewSpecies.OptionsCustomization.AllowSort = false;

            // Ctrl+V in this grid goes to grid_ProcessGridKey. That handler pastes into the grid
            // on the selected tab, which is this grid while it has focus.
            gridSpecies.ProcessGridKey += grid_ProcessGridKey;

            // Coefficients
            if (m_pModelInfo.Coefficients == null)
                m_pModelInfo.Coefficients = new List<MsxCoefficient>();

            // Coefficients use the same binding and grid setup as Species. Their names later feed
            // btnParameterLoad, which derives parameter rows from them.
            gridCoefficients.DataSource = m_pModelInfo.Coefficients;

            // Setup grid view for multiple line selection and copy/paste
            gridViewCoefficients.OptionsSelection.MultiSelect = true;
            gridViewCoefficients.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            gridViewCoefficients.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;

            gridViewCoefficients.OptionsView.ShowGroupPanel = false;
            gridViewCoefficients.OptionsCustomization.AllowSort = false;

            gridCoefficients.ProcessGridKey += grid_ProcessGridKey;

            // Terms
            if (m_pModelInfo.Terms == null)
                m_pModelInfo.Terms = new List<MsxTerm>();

            // Terms follow the same binding pattern. Validation only requires each present row to
            // have a non-blank name.
            gridTerms.DataSource = m_pModelInfo.Terms;

            // Setup grid view for multiple line selection and copy/paste
            gridViewTerms.OptionsSelection.MultiSelect = true;
            gridViewTerms.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            gridViewTerms.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;

            gridViewTerms.OptionsView.ShowGroupPanel = false;
            gridViewTerms.OptionsCustomization.AllowSort = false;

            gridTerms.ProcessGridKey += grid_ProcessGridKey;

            // Parameter
            if (m_pModelInfo.Parameters == null)
                m_pModelInfo.Parameters = new List<MsxParameter>();

            // Parameter rows are bound the same way. They are usually produced by btnParameterLoad
            // from non-constant coefficients and then given a tank or pipe through Select.
            gridParameter.DataSource = m_pModelInfo.Parameters;

            // Setup grid view for multiple line selection and copy/paste
            gridViewParameter.OptionsSelection.MultiSelect = true;
            gridViewParameter.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            gridViewParameter.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;

            gridViewParameter.OptionsView.ShowGroupPanel = false;
            gridViewParameter.OptionsCustomization.AllowSort = false;

            gridParameter.ProcessGridKey += grid_ProcessGridKey;

            // Pipes
            if (m_pModelInfo.Pipes == null)
                m_pModelInfo.Pipes = new List<MsxPipe>();

            // Pipe reaction rows reference species by ID. The link is checked only in
            // ValidateInputData, not while editing.
            gridPipes.DataSource = m_pModelInfo.Pipes;

            // Setup grid view for multiple line selection and copy/paste
            gridViewPipes.OptionsSelection.MultiSelect = true;
            gridViewPipes.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            gridViewPipes.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;

            gridViewPipes.OptionsView.ShowGroupPanel = false;
            gridViewPipes.OptionsCustomization.AllowSort = false;

            gridPipes.ProcessGridKey += grid_ProcessGridKey;

            // Tanks
            if (m_pModelInfo.Tanks == null)
                m_pModelInfo.Tanks = new List<MsxTank>();

            // Tank reaction rows reference species by ID in the same way as pipe rows.
            gridTanks.DataSource = m_pModelInfo.Tanks;

            // Setup grid view for multiple line selection and copy/paste
            gridViewTanks.OptionsSelection.MultiSelect = true;
            gridViewTanks.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            gridViewTanks.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;

            gridViewTanks.OptionsView.ShowGroupPanel = false;
            gridViewTanks.OptionsCustomization.AllowSort = false;

            gridTanks.ProcessGridKey += grid_ProcessGridKey;

            // Source
            if (m_pModelInfo.Sources == null)
                m_pModelInfo.Sources = new List<MsxSource>();

            // Source rows pair a node ID with a species ID. Both are checked against the water
            // model and the Species list only when the model is run.
            gridSource.DataSource = m_pModelInfo.Sources;

            // Setup grid view for multiple line selection and copy/paste
            gridViewSource.OptionsSelection.MultiSelect = true;
            gridViewSource.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            gridViewSource.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;

            gridViewSource.OptionsView.ShowGroupPanel = false;
            gridViewSource.OptionsCustomization.AllowSort = false;

            gridSource.ProcessGridKey += grid_ProcessGridKey;

            // Quality
            if (m_pModelInfo.Quality == null)
                m_pModelInfo.Quality = new List<MsxQuality>();

            // Initial quality rows carry a type, an optional asset ID and a species ID. The type
            // decides which asset lookup applies during validation.
            gridQuality.DataSource = m_pModelInfo.Quality;

            // Setup grid view for multiple line selection and copy/paste
            gridViewQuality.OptionsSelection.MultiSelect = true;
            gridViewQuality.OptionsSelection.MultiSelectMode = DevExpress.XtraGrid.Views.Grid.GridMultiSelectMode.CellSelect;
            gridViewQuality.OptionsBehavior.CopyToClipboardWithColumnHeaders = false;

            gridViewQuality.OptionsView.ShowGroupPanel = false;
            gridViewQuality.OptionsCustomization.AllowSort = false;

            gridQuality.ProcessGridKey += grid_ProcessGridKey;

            // Select active tab
            AssetRegInfo pAssetReg = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReg != null)
            {
                // Restores the tab that was active when an earlier instance of this form closed.
                // FormClosing writes the index back to the same AssetRegInfo property.
                tabControl1.SelectedTabPageIndex = pAssetReg.ActiveMSXTab;
            }

            return true;
        }

        /// <summary>
        /// Checks the model before a run and stops at the first problem: it selects a tab, shows
        /// one error message and returns false. Checks run in this order: model present, water
        /// model present, species present with IDs, coefficient and term names, pipe and tank
        /// species references, node and link data, sources, then initial quality. It returns true
        /// only when all of them pass.
        /// </summary>
        private bool ValidateInputData()
        {
            if (m_pModelInfo == null)
            {
                ServiceModule.ShowMsg("MSX model is empty.", MessageCategory.Error);
                return false;
            }

            // Check current water model and MSX tables
            WaterModelInfo pWaterModel = ModelService.GetInstance().ModelInfo;
            if (pWaterModel == null)
            {
                ServiceModule.ShowMsg("The water model is empty.", MessageCategory.Error);
                return false;
            }

            // At least one species is required, because the pipe, tank, source and quality tables
            // all refer to species by ID.
            if ((m_pModelInfo.Species == null) || (m_pModelInfo.Species.Count < 1))
            {
                tabControl1.SelectedTabPageIndex = 1;
                ServiceModule.ShowMsg("Specie data is empty.", MessageCategory.Error);
                return false;
            }
            // A species ID that is null, empty or only whitespace is rejected. Later reference
            // checks can then compare IDs without guarding against blanks.
            if (m_pModelInfo.Species.Any(p => string.IsNullOrWhiteSpace(p.AssetId)))
            {
                tabControl1.SelectedTabPageIndex = 1;
                ServiceModule.ShowMsg("Specie ID cannot be blank.", MessageCategory.Error);
                return false;
            }

            // The coefficient and term tables may be empty. Any row that is present must have a
            // non-blank name.
            if ((m_pModelInfo.Coefficients != null) && (m_pModelInfo.Coefficients.Count > 0))
            {
                if (m_pModelInfo.Coefficients.Any(p => string.IsNullOrWhiteSpace(p.AssetId)))
                {
                    tabControl1.SelectedTabPageIndex = 2;
                    ServiceModule.ShowMsg("Coefficient name cannot be blank.", MessageCategory.Error);
                    return false;
                }
            }

            if ((m_pModelInfo.Terms != null) && (m_pModelInfo.Terms.Count > 0))
            {
                if (m_pModelInfo.Terms.Any(p => string.IsNullOrWhiteSpace(p.AssetId)))
                {
                    tabControl1.SelectedTabPageIndex = 3;
                    ServiceModule.ShowMsg("Term name cannot be blank.", MessageCategory.Error);
                    return false;
                }
            }

            // Every pipe row needs a species ID, and that ID must match an existing species.
            if ((m_pModelInfo.Pipes != null) && (m_pModelInfo.Pipes.Count > 0))
            {
                if (m_pModelInfo.Pipes.Any(p => string.IsNullOrWhiteSpace(p.SpecieId)))
                {
                    tabControl1.SelectedTabPageIndex = 4;
                    ServiceModule.ShowMsg("Specie ID cannot be blank.", MessageCategory.Error);
                    return false;
                }

                foreach (var item in m_pModelInfo.Pipes)
                {
                    // Species references are matched by exact string equality, so 'CL2' and 'CL2 '
                    // are different IDs. The first pipe row whose species is missing ends
                    // validation, and its ID is quoted in the message.
                    if (!(m_pModelInfo.Species.Any(p => p.AssetId == item.SpecieId)))
                    {
                        tabControl1.SelectedTabPageIndex = 4;
                        ServiceModule.ShowMsg("Could not locate Specie '" + item.SpecieId + "' in Species table.", MessageCategory.Error);
                        return false;
                    }
                }
            }

            if ((m_pModelInfo.Tanks != null) && (m_pModelInfo.Tanks.Count > 0))
            {
                if (m_pModelInfo.Tanks.Any(p => string.IsNullOrWhiteSpace(p.SpecieId)))
                {
                    tabControl1.SelectedTabPageIndex = 5;
                    ServiceModule.ShowMsg("Specie ID cannot be blank.", MessageCategory.Error);
                    return false;
                }

                foreach (var item in m_pModelInfo.Tanks)
                {
                    // Tank rows get the same two checks as pipe rows: a non-blank species ID, then
                    // an exact match in the Species list.
                    if (!(m_pModelInfo.Species.Any(p => p.AssetId == item.SpecieId)))
                    {
                        tabControl1.SelectedTabPageIndex = 5;
                        ServiceModule.ShowMsg("Could not locate Specie '" + item.SpecieId + "' in Species table.", MessageCategory.Error);
                        return false;
                    }
                }
            }
            
            // The node dictionary and link set are required even when there are no source or
            // quality rows. A water model without nodes or without links therefore fails
            // validation here.
            Dictionary<string, Node> pNodeDict = pWaterModel.GetNodeDictionary();
            if ((pNodeDict == null) || (pNodeDict.Count < 1))
            {
                ServiceModule.ShowMsg("Node data is empty in the water model.", MessageCategory.Error);
                return false;
            }

            HashSet <string> pLinkSet = pWaterModel.GetLinkHashSet(); 
            if ((pLinkSet == null) || (pLinkSet.Count < 1))
            {
                ServiceModule.ShowMsg("Link data is empty in the water model.", MessageCategory.Error);
                return false;
            }

            // Source rows need both a species ID and a node ID before either one is looked up.
            if ((m_pModelInfo.Sources != null) && (m_pModelInfo.Sources.Count > 0))
            {
                if (m_pModelInfo.Sources.Any(p => string.IsNullOrWhiteSpace(p.SpecieId)))
                {
                    tabControl1.SelectedTabPageIndex = 6;
                    ServiceModule.ShowMsg("Specie ID cannot be blank.", MessageCategory.Error);
                    return false;
                }
                if (m_pModelInfo.Sources.Any(p => string.IsNullOrWhiteSpace(p.NodeId)))
                {
                    tabControl1.SelectedTabPageIndex = 6;
                    ServiceModule.ShowMsg("Node ID cannot be blank.", MessageCategory.Error);
                    return false;
                }

                foreach (var item in m_pModelInfo.Sources)
                {
                    if (!(m_pModelInfo.Species.Any(p => p.AssetId == item.SpecieId)))
                    {
                        tabControl1.SelectedTabPageIndex = 6;
                        ServiceModule.ShowMsg("Could not locate Specie '" + item.SpecieId + "' in Species table.", MessageCategory.Error);
                        return false;
                    }
                    // A source node must be a key of the water model's node dictionary.
                    if (!(pNodeDict.ContainsKey(item.NodeId)))
                    {
                        tabControl1.SelectedTabPageIndex = 6;
                        ServiceModule.ShowMsg("Could not locate Node '" + item.NodeId + "' in the water model.", MessageCategory.Error);
                        return false;
                    }
                }
            }

            if ((m_pModelInfo.Quality != null) && (m_pModelInfo.Quality.Count > 0))
            {
                if (m_pModelInfo.Quality.Any(p => string.IsNullOrWhiteSpace(p.SpecieId)))
                {
                    tabControl1.SelectedTabPageIndex = 7;
                    ServiceModule.ShowMsg("Specie ID cannot be blank.", MessageCategory.Error);
                    return false;
                }

                // Rows of type Nothing need no asset ID. Every other type must name an asset.
                if (m_pModelInfo.Quality.Any(p => (p.Type != MsxQualityType.Nothing) && string.IsNullOrWhiteSpace(p.AssetId)))
                {
                    tabControl1.SelectedTabPageIndex = 7;
                    ServiceModule.ShowMsg("Asset ID cannot be blank.", MessageCategory.Error);
                    return false;
                }

                foreach (var item in m_pModelInfo.Quality)
                {
                    if (!(m_pModelInfo.Species.Any(p => p.AssetId == item.SpecieId)))
                    {
                        tabControl1.SelectedTabPageIndex = 7;
                        ServiceModule.ShowMsg("Could not locate Specie '" + item.SpecieId + "' in Species table.", MessageCategory.Error);
                        return false;
                    }

                    // Nothing rows skip the asset lookup. Node rows are looked up in the node
                    // dictionary, and any other type is looked up in the link set.
                    if (item.Type == MsxQualityType.Nothing)
                    {
                        // no id for this type, nothing to check
                    }
                    else if (item.Type == MsxQualityType.Node)
                    {
                        if (!(pNodeDict.ContainsKey(item.AssetId)))
                        {
                            tabControl1.SelectedTabPageIndex = 7;
                            ServiceModule.ShowMsg("Could not locate Node '" + item.AssetId + "' in the water model.", MessageCategory.Error);
                            return false;
                        }
                    }
                    else  // MsxQualityType.Link
                    {
                        if (!(pLinkSet.Contains(item.AssetId)))
                        {
                            tabControl1.SelectedTabPageIndex = 7;
                            ServiceModule.ShowMsg("Could not locate Link '" + item.AssetId + "' in the water model.", MessageCategory.Error);
                            return false;
                        }
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Writes the name captured at Init back onto the model, so a model replaced by Import or
        /// Reset keeps the original name. It then saves through AssetService. The result is the
        /// service's success flag, or false when there is no model.
        /// </summary>
        private bool SaveData()
        {
            if (m_pModelInfo == null) return false;

            m_pModelInfo.Name = m_sName;
            return AssetService.GetInstance().SaveMSXModelInfoToDB(m_pModelInfo);
        }

        /// <summary>
        /// On Yes the model is saved, and if saving fails the form stays open. No closes the form
        /// without saving, and Cancel keeps it open. The active tab index is stored after No,
        /// Cancel and a successful Yes, but not after a failed save, because that path returns
        /// first.
        /// </summary>
        private void frmEditMSXModel_FormClosing(object sender, FormClosingEventArgs e)
        {
            DialogResult ret = MessageBox.Show("Do you want to save MSX model to DB?", "MSX", MessageBoxButtons.YesNoCancel);
            if (ret == DialogResult.Yes)
            {
                if (!SaveData())
                {
                    e.Cancel = true;
                    return;
                }
                // The flag is set before logging, and only on the path where the save succeeded.
                m_bOK = true;

                // write log file  
                Logger.AddLog(LogArea.Project, LogAction.Modify, "MSX", m_pModelInfo.Name, "Save MSX model changes.");
            }
            else if (ret == DialogResult.Cancel)
            {
                e.Cancel = true;
            }

            // reset active MSX tab index in AssetReg
            AssetRegInfo pAssetReg = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReg != null)
            {
                pAssetReg.ActiveMSXTab = tabControl1.SelectedTabPageIndex;
            }
        }

        /// <summary>
        /// Checks that the engine library is loaded, validates the model and saves it before
        /// running, so the run uses what the database now holds. A failure in validation or saving
        /// stops the run. The simulation itself is queued on a progress form's BackgroundWorker,
        /// and this handler returns at once.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            if (!AppService.GetInstance().HasMSXEngineDllLoaded())
            {
                ServiceModule.ShowMsg("Error: MSX engine dll hasn't been loaded.", MessageCategory.Error);
                return;
            }

            if (!ValidateInputData()) return;
            if (!SaveData()) return;

            if (m_pModelInfo == null) return;

            // check water twin data
            WaterModelInfo pWaterModel = ModelService.GetInstance().ModelInfo;
            // A water model with fewer than one asset has no network to simulate, so the run is
            // refused.
            if ((pWaterModel == null) || (pWaterModel.TotalAssets() < 1))
            {
                ServiceModule.ShowMsg("Digital twin data is empty.", MessageCategory.Error);
                return;
            }

            // create new task to run MSXRun 
            ProgressStatusInfo pProgressStatusInfo = new ProgressStatusInfo("MSX Analysis Status");
            // The progress display is marked as cancelable, which gives the user a way to stop the
            // background run.
            pProgressStatusInfo.Cancelable = true;

            frmCreateProgressStatus pFormPS = new frmCreateProgressStatus();
            pFormPS.BackgroundWorker.DoWork += new DoWorkEventHandler(DoWorkMSXRun);
            // DoWork is attached before Init and Show so the worker has its job when it starts.
            // When Init fails, it has already reported the error, so the handler simply returns.
            if (!pFormPS.Init(pProgressStatusInfo, true))
            {
                // error message has been displayed
                return;
            }

            // set the global flag that a new task is running when entry from Digital Twin, Monitor or menu item
            ModelService.GetInstance().ProgressStatusInfo = pProgressStatusInfo;

            // The progress info is published on ModelService before Show, because DoWorkMSXRun
            // reads it from there to store the worker and its arguments. DoWorkMSXRun sets it back
            // to null when it ends.
            pFormPS.Show();

            return;
        }

        /// <summary>
        /// Runs on the worker thread. It saves the worker and its event arguments on the shared
        /// progress info, then calls RunMSX. After a successful run, UI work is marshalled to the
        /// WPF dispatcher thread, because controls must not be touched from the worker. The shared
        /// progress info is cleared whether the run succeeded or not.
        /// </summary>
        private void DoWorkMSXRun(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;

            // save BackgroundWorker and e
            ModelService.GetInstance().ProgressStatusInfo.Worker = worker;
            ModelService.GetInstance().ProgressStatusInfo.WorkEventArgs = e;

            // Run WQ simulation
            if (RunMSX())
            {
                // Invoke blocks until the UI work finishes. The UI work refreshes the time
                // controls and the property window, shows Status Report now that output exists,
                // and logs the run.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    DocWinData.Instance.UpdateTimeControls();

                    if (DocWinProperty.Instance != null)
                    {
                        DocWinProperty.Instance.RefreshTwinData();
                    }
                    btnStatusReport.Visible = true;

                    // write log file  
                    Logger.AddLog(LogArea.Project, LogAction.Run, "MSX", m_pModelInfo.Name, "Run MSX model.");

                }));
            }

            // set as null
            ModelService.GetInstance().ProgressStatusInfo = null;
        }

        /// <summary>
        /// Writes the .msx input, makes sure the .inp file exists, runs the engine and reads its
        /// summary output. It returns true only when the engine run succeeds. A failure to read the
        /// summary is reported but still returns true. Any exception is shown as a message and
        /// yields false, and the cursor is reset in every case.
        /// </summary>
        private bool RunMSX()
        {
            try
            {
                AssetRegInfo pAssetReg = AssetService.GetInstance().AssetRegInfo;
                // Missing asset-registry or water-model state ends the run with false and no
                // message.
                if (pAssetReg == null) return false;

                WaterModelInfo pWaterModel = ModelService.GetInstance().ModelInfo;
                if (pWaterModel == null) return false;

                string sMsxInput = AssetService.GetInstance().GetActiveScenarioModelPath(true);
                // The scenario model path is the base from which both the .msx file name and the
                // output names are derived, so without it nothing can be written.
                if (string.IsNullOrEmpty(sMsxInput)) return false;


                // copy batch file to MSX folder
                string sDataPath = "";
                // The batch file is copied into the MSX data folder only when a compiler option
                // other than NONE is chosen. sDataPath stays empty otherwise, and also when the
                // batch file is missing from the application home. The empty value is then passed
                // to ExportInpFile and RunMSXModel.
                if ((m_pModelInfo.Options != null) && (m_pModelInfo.Options.Compiler != MsxCompiler.NONE))
                {
                    string sPath = AssetService.GetInstance().GetMSXDataPath(true);

                    AppInfo pAppInfo = AppService.GetInstance().AppInfo;
                    if (pAppInfo != null)
                    {
                        string sBatchFile = Path.Combine(pAppInfo.AppHome, "Bin\\runvc.bat");
                        if (File.Exists(sBatchFile))
                        {
                            // Passing true to File.Copy overwrites any batch file already in the
                            // data folder, so each run uses the current copy from the application
                            // home.
                            System.IO.File.Copy(sBatchFile, Path.Combine(sPath, "runvc.bat"), true);

                            sDataPath = sPath;
                        }
                    }
                }

                // Output MSX input file
                string sMsxFile = sMsxInput.Replace(".inp", ".msx");
                // The .msx path is the scenario .inp path with every '.inp' replaced, so
                // 'Net1.inp' becomes 'Net1.msx'. If the export fails, nothing else is written and
                // the run stops.
                if (!m_pModelInfo.ExportInpFile(pWaterModel, sMsxFile, pWaterModel.Patterns, sDataPath))
                {
                    ServiceModule.ShowMsg("Could not create MSX input file.", MessageCategory.Error);
                    return false;
                }

                // update active water model's MSX name
                pWaterModel.MsxModel = m_sName;

                // if Summary Report is checked, regenerate INP file first to save WQ species in output
                if (pAssetReg.RegenerateInput)
                {
                    // The water model is tagged with this MSX name first. When RegenerateInput is
                    // set, the INP file is always rewritten and a failure aborts the run. The else
                    // branch passes false and ignores the result.
                    if (!AssetService.GetInstance().SaveActiveScenarioData(true))
                    {
                        ServiceModule.ShowMsg("Could not create INP file '" + sMsxInput + "'.", MessageCategory.Error);
                        return false;
                    }
                }
                else  // write INP file only if file doesn't exist,
                {
                    // write INP file if file doesn't exist
                    AssetService.GetInstance().SaveActiveScenarioData(false);
                }

                // run MSX model
                string sRet = "";

                // The wait cursor covers the blocking engine run. The finally block restores it on
                // every exit path, including exceptions.
                Cursor.Current = Cursors.WaitCursor;

                string sOutFile = AssetService.GetInstance().GetModelOutputPath(pAssetReg.ActiveScenario, "", true) + " ";
                // On failure, the engine's message returned in sRet is appended to the error text.
                // A separate message box then reports the failure.
                if (!ModelService.GetInstance().RunMSXModel(sMsxFile, sOutFile, sDataPath, ref sRet))
                {
                    ServiceModule.ShowMsg("Could not run MSX model. " + sRet, MessageCategory.Error);

                    MessageBox.Show("MSX run failed.", "Run Status",
                        MessageBoxButtons.OK, MessageBoxIcon.Information,
                        MessageBoxDefaultButton.Button1,
                        MessageBoxOptions.ServiceNotification);

                    return false;
                }

                ServiceModule.ShowMsg("MSX run was successful.", MessageCategory.Default);

                // analyze Status report
                string sStatusRptFile = sOutFile.Replace(".out", ".msxout");
                // The status output file is the output path with '.out' replaced by '.msxout'.
                // When that file does not exist, no summary is read and the run still counts as
                // successful.
                if (File.Exists(sStatusRptFile))
                {
                    // Start and end are passed as -1 unless SummaryRange is set. In that case the
                    // configured summary start and end times are passed to ReadMSXOutputSummary
                    // instead, together with the MSX precision setting.
                    int nStart = -1;
                    int nEnd = -1;

                    if (pAssetReg.SummaryRange)
                    {
                        nStart = pAssetReg.SummaryStartTime;
                        nEnd = pAssetReg.SummaryEndTime;
                    }
                    if (!pWaterModel.ReadMSXOutputSummary(sStatusRptFile, ref sRet,
                        pAssetReg.MSXPrecision, nStart, nEnd))
                    {
                        ServiceModule.ShowMsg("Error reading output file. " + sRet, MessageCategory.Error);
                    }
                }

                return true;
            }
            catch (System.Exception e)
            {
                // The exception message is shown, and control falls through to the final return
                // false.
                ServiceModule.ShowMsg(e.Message, MessageCategory.Error);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }

            return false;
        }

        /// <summary>
        /// Opens the MSX report for the active scenario. Its path is the model report path with
        /// '.rpt' replaced by '.msxrpt', so 'Base.rpt' becomes 'Base.msxrpt'. A missing file is
        /// reported and nothing is opened.
        /// </summary>
        private void btnStatusReport_Click(object sender, EventArgs e)
        {
            AssetRegInfo pAssetReg = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReg == null) return;

            // Get the path of report file
            string sModelRptFile = AssetService.GetInstance().GetModelReportPath(
                pAssetReg.ActiveScenario, true);

            if (string.IsNullOrEmpty(sModelRptFile)) return;

            // Change extension and check if file exist
            sModelRptFile = sModelRptFile.Replace(".rpt", ".msxrpt");

            if (!System.IO.File.Exists(sModelRptFile))
            {
                ServiceModule.ShowMsg("Could not find status report file.", MessageCategory.Error);
                return;
            }

            ModelService.GetInstance().OpenReport(sModelRptFile);
        }

        /// <summary>
        /// Replaces the edited model with one read from a chosen .msx file, after the user confirms
        /// the overwrite. Only Yes proceeds; No and Cancel both leave the model unchanged. Nothing
        /// reaches the database until Run saves or the form is closed with Yes.
        /// </summary>
        private void btnImport_Click(object sender, EventArgs e)
        {
            OpenFileDialog pOpenFileDialog = new OpenFileDialog();
            pOpenFileDialog.DefaultExt = ".msx";
            pOpenFileDialog.Filter = "MSX Input Files (*.msx)|*.msx";

            if (pOpenFileDialog.ShowDialog() != DialogResult.OK) return;
            string sFile = pOpenFileDialog.FileName;

            if (!File.Exists(sFile)) return;

            DialogResult ret = MessageBox.Show("Are you sure you want to overwrite this model by importing the MSX file?",
                "MSX", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
            if (ret != DialogResult.Yes) return;

            // import MSX model
            MSXReader pReader = new MSXReader();

            string sRet = "";
            // The reader returns null on failure and puts the reason in sRet, which is then shown
            // as the error.
            MSXModelInfo pImportModel = pReader.Read(sFile, ref sRet);
            if (pImportModel == null)
            {
                ServiceModule.ShowMsg(sRet, MessageCategory.Error);
            }
            else
            {
                // save base model seed to new model
                MsxModelSeed eSeed = MsxModelSeed.None;
                // Only the base model seed is carried over from the current options. Everything
                // else comes from the file, and a file without options gets a new MSXOption so the
                // seed has somewhere to live.
                if ((m_pModelInfo != null) && (m_pModelInfo.Options != null))
                    eSeed = m_pModelInfo.Options.BaseModel;
                if (pImportModel.Options == null)
                    pImportModel.Options = new MSXOption();
                pImportModel.Options.BaseModel = eSeed;

                // display new model
                m_pModelInfo = pImportModel;
                // ReadData rebinds every grid to the lists of the imported model.
                ReadData();
            }
        }

        /// <summary>
        /// Requires a base model seed other than None. GetModelSeed builds a fresh model for that
        /// seed, which replaces the current one after confirmation, and unsaved edits are lost.
        /// When GetModelSeed returns null, the current model is kept.
        /// </summary>
        private void btnResetDefault_Click(object sender, EventArgs e)
        {
            if (m_pModelInfo == null) return;
            if ((m_pModelInfo.Options == null) || (m_pModelInfo.Options.BaseModel == MsxModelSeed.None))
            {
                MessageBox.Show("Could not reset to default since the base model is none.");
                return;
            }

            DialogResult ret = MessageBox.Show("Do you want to clear all modified settings and reset to default?", "MSX", MessageBoxButtons.YesNoCancel);
            if (ret != DialogResult.Yes) return;

            // re-load model seed
            MSXModelInfo pNew = MSXModelInfo.GetModelSeed(m_pModelInfo.Options.BaseModel);
            if (pNew == null) return;

            m_pModelInfo = pNew;
            ReadData();
        }

        /// <summary>
        /// Resizes the Species list to the entered count by trimming rows from the end or appending
        /// blank rows. An empty answer, which the input box returns when cancelled, does nothing.
        /// Str2Int with a default of 0 turns non-numeric text into 0, which is rejected like any
        /// count below one.
        /// </summary>
        private void btnSpeciesRows_Click(object sender, EventArgs e)
        {
            string sRows = Interaction.InputBox("Please enter the number of rows.",
                "Number of Rows", "5");
            if (string.IsNullOrEmpty(sRows)) return;

            int nRows = StringHandling.Str2Int(sRows, 0);
            if (nRows <= 0)
            {
                ServiceModule.ShowMsg("Invalid number of rows.", MessageCategory.Error);
                return;
            }

            if (gridSpecies.DataSource == null)
                gridSpecies.DataSource = new List<MsxSpecie>();
            List<MsxSpecie> pInfoList = gridSpecies.DataSource as List<MsxSpecie>;

            // check current rows
            int count = pInfoList.Count;
            if (count == nRows) return;

            // With 8 rows and 5 requested, j runs from 0 to 2 and removes indices 7, 6 and 5, so
            // the first five rows remain. Removing from the end keeps the lower indices valid as
            // the loop proceeds.
            if (count > nRows)
            {
                for (int j = 0; j < count - nRows; j++)
                {
                    pInfoList.RemoveAt(count - 1 - j);
                }
            }
            else
            {
                // With 2 rows and 5 requested, three blank species are appended after the existing
                // two.
                for (int j = 0; j < nRows - count; j++)
                {
                    pInfoList.Add(new MsxSpecie());
                }
            }

            // RefreshData is needed because List<T> raises no change notifications, so the grid
            // would otherwise keep showing the old rows.
            gridViewSpecies.RefreshData();
        }

        /// <summary>
        /// Appends one blank row at the end, whichever row is focused.
        /// </summary>
        private void btnSpeciesAdd_Click(object sender, EventArgs e)
        {
            if (gridSpecies.DataSource == null)
                gridSpecies.DataSource = new List<MsxSpecie>();
            List<MsxSpecie> pInfoList = gridSpecies.DataSource as List<MsxSpecie>;

            // Add a row
            pInfoList.Add(new MsxSpecie());

            gridViewSpecies.RefreshData();
        }

        /// <summary>
        /// Removes only the focused row, not every row that has selected cells. Remove matches by
        /// reference, so exactly the bound object shown in that row is deleted.
        /// </summary>
        private void btnSpeciesDelete_Click(object sender, EventArgs e)
        {
            // Get focused object
            if (gridViewSpecies.GetFocusedRow() == null) return;
            MsxSpecie pInfo = gridViewSpecies.GetFocusedRow() as MsxSpecie;
            if (pInfo == null) return;

            // Remove the object
            List<MsxSpecie> pInfoList = gridSpecies.DataSource as List<MsxSpecie>;
            if (pInfoList != null)
            {
                pInfoList.Remove(pInfo);
                gridViewSpecies.RefreshData();
            }
        }

        /// <summary>
        /// Asks before emptying the list. Only Yes clears it; No and Cancel act the same. An
        /// unbound or already empty list returns without asking.
        /// </summary>
        private void btnSpeciesClear_Click(object sender, EventArgs e)
        {
            if (gridSpecies.DataSource == null) return;
            List<MsxSpecie> pInfoList = gridSpecies.DataSource as List<MsxSpecie>;
            if ((pInfoList == null) || (pInfoList.Count < 1)) return;

            DialogResult ret = MessageBox.Show("Do you want to clear specie data?", "MSX", MessageBoxButtons.YesNoCancel);
            if (ret != DialogResult.Yes) return;

            // clear list
            pInfoList.Clear();

            gridViewSpecies.RefreshData();
        }

        /// <summary>
        /// Same resize rule as the Species rows handler, applied to the coefficient list with blank
        /// MsxCoefficient rows.
        /// </summary>
        private void btnCoefRows_Click(object sender, EventArgs e)
        {
            string sRows = Interaction.InputBox("Please enter the number of rows.",
                "Number of Rows", "5");
            if (string.IsNullOrEmpty(sRows)) return;

            int nRows = StringHandling.Str2Int(sRows, 0);
            if (nRows <= 0)
            {
                ServiceModule.ShowMsg("Invalid number of rows.", MessageCategory.Error);
                return;
            }

            if (gridCoefficients.DataSource == null)
                gridCoefficients.DataSource = new List<MsxCoefficient>();
            List<MsxCoefficient> pInfoList = gridCoefficients.DataSource as List<MsxCoefficient>;

            // check current rows
            int count = pInfoList.Count;
            if (count == nRows) return;

            if (count > nRows)
            {
                for (int j = 0; j < count - nRows; j++)
                {
                    pInfoList.RemoveAt(count - 1 - j);
                }
            }
            else
            {
                for (int j = 0; j < nRows - count; j++)
                {
                    pInfoList.Add(new MsxCoefficient());
                }
            }

            gridViewCoefficients.RefreshData();
        }

        private void btnCoefAdd_Click(object sender, EventArgs e)
        {
            if (gridCoefficients.DataSource == null)
                gridCoefficients.DataSource = new List<MsxCoefficient>();
            List<MsxCoefficient> pInfoList = gridCoefficients.DataSource as List<MsxCoefficient>;

            // Add a row
            pInfoList.Add(new MsxCoefficient());

            gridViewCoefficients.RefreshData();
        }

        private void btnCoefDelete_Click(object sender, EventArgs e)
        {
            // Get focused object
            if (gridViewCoefficients.GetFocusedRow() == null) return;
            MsxCoefficient pInfo = gridViewCoefficients.GetFocusedRow() as MsxCoefficient;
            if (pInfo == null) return;

            // Remove the object
            List<MsxCoefficient> pInfoList = gridCoefficients.DataSource as List<MsxCoefficient>;
            if (pInfoList != null)
            {
                pInfoList.Remove(pInfo);
                gridViewCoefficients.RefreshData();
            }
        }

        /// <summary>
        /// Clearing coefficients leaves the Parameters list untouched, even though btnParameterLoad
        /// built its rows from these names.
        /// </summary>
        private void btnCoefClear_Click(object sender, EventArgs e)
        {
            if (gridCoefficients.DataSource == null) return;
            List<MsxCoefficient> pInfoList = gridCoefficients.DataSource as List<MsxCoefficient>;
            if ((pInfoList == null) || (pInfoList.Count < 1)) return;

            DialogResult ret = MessageBox.Show("Do you want to clear Coefficient data?", "MSX", MessageBoxButtons.YesNoCancel);
            if (ret != DialogResult.Yes) return;

            // clear list
            pInfoList.Clear();

            gridViewCoefficients.RefreshData();
        }

        /// <summary>
        /// Resizes the Terms list to the entered count, trimming from the end or appending blank
        /// terms, with the same rejection of counts below one.
        /// </summary>
        private void btnTermsRows_Click(object sender, EventArgs e)
        {
            string sRows = Interaction.InputBox("Please enter the number of rows.",
                "Number of Rows", "5");
            if (string.IsNullOrEmpty(sRows)) return;

            int nRows = StringHandling.Str2Int(sRows, 0);
            if (nRows <= 0)
            {
                ServiceModule.ShowMsg("Invalid number of rows.", MessageCategory.Error);
                return;
            }

            if (gridTerms.DataSource == null)
                gridTerms.DataSource = new List<MsxTerm>();
            List<MsxTerm> pInfoList = gridTerms.DataSource as List<MsxTerm>;

            // check current rows
            int count = pInfoList.Count;
            if (count == nRows) return;

            if (count > nRows)
            {
                for (int j = 0; j < count - nRows; j++)
                {
                    pInfoList.RemoveAt(count - 1 - j);
                }
            }
            else
            {
                for (int j = 0; j < nRows - count; j++)
                {
                    pInfoList.Add(new MsxTerm());
                }
            }

            gridViewTerms.RefreshData();
        }

        private void btnTermsAdd_Click(object sender, EventArgs e)
        {
            if (gridTerms.DataSource == null)
                gridTerms.DataSource = new List<MsxTerm>();
            List<MsxTerm> pInfoList = gridTerms.DataSource as List<MsxTerm>;

            // Add a row
            pInfoList.Add(new MsxTerm());

            gridViewTerms.RefreshData();
        }

        private void btnTermsDelete_Click(object sender, EventArgs e)
        {
            // Get focused object
            if (gridViewTerms.GetFocusedRow() == null) return;
            MsxTerm pInfo = gridViewTerms.GetFocusedRow() as MsxTerm;
            if (pInfo == null) return;

            // Remove the object
            List<MsxTerm> pInfoList = gridTerms.DataSource as List<MsxTerm>;
            if (pInfoList != null)
            {
                pInfoList.Remove(pInfo);
                gridViewTerms.RefreshData();
            }
        }

        private void btnTermsClear_Click(object sender, EventArgs e)
        {
            if (gridTerms.DataSource == null) return;
            List<MsxTerm> pInfoList = gridTerms.DataSource as List<MsxTerm>;
            if ((pInfoList == null) || (pInfoList.Count < 1)) return;

            DialogResult ret = MessageBox.Show("Do you want to clear Term data?", "MSX", MessageBoxButtons.YesNoCancel);
            if (ret != DialogResult.Yes) return;

            // clear list
            pInfoList.Clear();

            gridViewTerms.RefreshData();
        }

        /// <summary>
        /// Adds one pipe reaction row for each species whose ID is non-blank after trimming and not
        /// yet used by any pipe row. Existing rows are left as they are. For example, species A, B
        /// and C with a pipe row already for B adds rows for A and C. The species are read from the
        /// Species grid's data source, which is the model's own list.
        /// </summary>
        private void btnPipeLoad_Click(object sender, EventArgs e)
        {
            if (gridSpecies.DataSource == null) return;
            List<MsxSpecie> pSpeciesList = gridSpecies.DataSource as List<MsxSpecie>;
            if ((pSpeciesList == null) || (pSpeciesList.Count < 1))
            {
                ServiceModule.ShowMsg("Specie data is empty.", MessageCategory.Error);
                return;
            }

            if (gridPipes.DataSource == null)
                gridPipes.DataSource = new List<MsxPipe>();
            List<MsxPipe> pInfoList = gridPipes.DataSource as List<MsxPipe>;

            foreach (MsxSpecie pSpecie in pSpeciesList)
            {
                // The first check covers a null or empty ID, and the second skips IDs made only of
                // whitespace.
                if (string.IsNullOrEmpty(pSpecie.AssetId)) continue;
                if (string.IsNullOrEmpty(pSpecie.AssetId.Trim())) continue;

                // Matching is exact, so running Load again after adding species appends only the
                // new ones.
                if (pInfoList.Any(p=>p.SpecieId == pSpecie.AssetId)) continue;

                pInfoList.Add(new MsxPipe() { SpecieId = pSpecie.AssetId });
            }

            gridViewPipes.RefreshData();
        }

        /// <summary>
        /// Asks before clearing pipe reactions. Only Yes empties the list.
        /// </summary>
        private void btnPipeClear_Click(object sender, EventArgs e)
        {
            if (gridPipes.DataSource == null) return;
            List<MsxPipe> pInfoList = gridPipes.DataSource as List<MsxPipe>;
            if ((pInfoList == null) || (pInfoList.Count < 1)) return;

            DialogResult ret = MessageBox.Show("Do you want to clear Pipe Reaction data?", "MSX", MessageBoxButtons.YesNoCancel);
            if (ret != DialogResult.Yes) return;

            // clear list
            pInfoList.Clear();

            gridViewPipes.RefreshData();
        }

        /// <summary>
        /// Resizes the pipe reaction list; new rows are blank and need a species ID before a run
        /// will validate.
        /// </summary>
        private void btnPipeRows_Click(object sender, EventArgs e)
        {
            string sRows = Interaction.InputBox("Please enter the number of rows.",
                "Number of Rows", "5");
            if (string.IsNullOrEmpty(sRows)) return;

            int nRows = StringHandling.Str2Int(sRows, 0);
            if (nRows <= 0)
            {
                ServiceModule.ShowMsg("Invalid number of rows.", MessageCategory.Error);
                return;
            }
            if (gridPipes.DataSource == null)
                gridPipes.DataSource = new List<MsxPipe>();
            List<MsxPipe> pInfoList = gridPipes.DataSource as List<MsxPipe>;

            // check current rows
            int count = pInfoList.Count;
            if (count == nRows) return;

            if (count > nRows)
            {
                for (int j = 0; j < count - nRows; j++)
                {
                    pInfoList.RemoveAt(count - 1 - j);
                }
            }
            else
            {
                for (int j = 0; j < nRows - count; j++)
                {
                    pInfoList.Add(new MsxPipe());
                }
            }

            gridViewPipes.RefreshData();
        }

        private void btnPipeAdd_Click(object sender, EventArgs e)
        {
            if (gridPipes.DataSource == null)
                gridPipes.DataSource = new List<MsxPipe>();
            List<MsxPipe> pInfoList = gridPipes.DataSource as List<MsxPipe>;

            // Add a row
            pInfoList.Add(new MsxPipe());

            gridViewPipes.RefreshData();
        }

        private void btnPipeDelete_Click(object sender, EventArgs e)
        {
            // Get focused object
            if (gridViewPipes.GetFocusedRow() == null) return;
            MsxPipe pInfo = gridViewPipes.GetFocusedRow() as MsxPipe;
            if (pInfo == null) return;

            // Remove the object
            List<MsxPipe> pInfoList = gridPipes.DataSource as List<MsxPipe>;
            if (pInfoList != null)
            {
                pInfoList.Remove(pInfo);
                gridViewPipes.RefreshData();
            }
        }

        /// <summary>
        /// Derives tank reaction rows the same way as the pipe loader: one row per non-blank
        /// species ID not yet present in any tank row.
        /// </summary>
        private void btnTankLoad_Click(object sender, EventArgs e)
        {
            if (gridSpecies.DataSource == null) return;
            List<MsxSpecie> pSpeciesList = gridSpecies.DataSource as List<MsxSpecie>;
            if ((pSpeciesList == null) || (pSpeciesList.Count < 1))
            {
                ServiceModule.ShowMsg("Specie data is empty.", MessageCategory.Error);
                return;
            }

            if (gridTanks.DataSource == null)
                gridTanks.DataSource = new List<MsxTank>();
            List<MsxTank> pInfoList = gridTanks.DataSource as List<MsxTank>;

            foreach (MsxSpecie pSpecie in pSpeciesList)
            {
                if (string.IsNullOrEmpty(pSpecie.AssetId)) continue;
                if (string.IsNullOrEmpty(pSpecie.AssetId.Trim())) continue;

                if (pInfoList.Any(p => p.SpecieId == pSpecie.AssetId)) continue;

                pInfoList.Add(new MsxTank() { SpecieId = pSpecie.AssetId });
            }

            gridViewTanks.RefreshData();
        }

        private void btnTankClear_Click(object sender, EventArgs e)
        {
            if (gridTanks.DataSource == null) return;
            List<MsxTank> pInfoList = gridTanks.DataSource as List<MsxTank>;
            if ((pInfoList == null) || (pInfoList.Count < 1)) return;

            DialogResult ret = MessageBox.Show("Do you want to clear Tank Reaction data?", "MSX", MessageBoxButtons.YesNoCancel);
            if (ret != DialogResult.Yes) return;

            // clear list
            pInfoList.Clear();

            gridViewTanks.RefreshData();
        }

        /// <summary>
        /// Resizes the tank reaction list with the same trim-from-end or append-blank rule.
        /// </summary>
        private void btnTankRows_Click(object sender, EventArgs e)
        {
            string sRows = Interaction.InputBox("Please enter the number of rows.",
                "Number of Rows", "5");
            if (string.IsNullOrEmpty(sRows)) return;

            int nRows = StringHandling.Str2Int(sRows, 0);
            if (nRows <= 0)
            {
                ServiceModule.ShowMsg("Invalid number of rows.", MessageCategory.Error);
                return;
            }
            if (gridTanks.DataSource == null)
                gridTanks.DataSource = new List<MsxTank>();
            List<MsxTank> pInfoList = gridTanks.DataSource as List<MsxTank>;

            // check current rows
            int count = pInfoList.Count;
            if (count == nRows) return;

            if (count > nRows)
            {
                for (int j = 0; j < count - nRows; j++)
                {
                    pInfoList.RemoveAt(count - 1 - j);
                }
            }
            else
            {
                for (int j = 0; j < nRows - count; j++)
                {
                    pInfoList.Add(new MsxTank());
                }
            }

            gridViewTanks.RefreshData();
        }

        private void btnTankAdd_Click(object sender, EventArgs e)
        {
            if (gridTanks.DataSource == null)
                gridTanks.DataSource = new List<MsxTank>();
            List<MsxTank> pInfoList = gridTanks.DataSource as List<MsxTank>;

            // Add a row
            pInfoList.Add(new MsxTank());

            gridViewTanks.RefreshData();
        }

        private void btnTankDelete_Click(object sender, EventArgs e)
        {
            // Get focused object
            if (gridViewTanks.GetFocusedRow() == null) return;
            MsxTank pInfo = gridViewTanks.GetFocusedRow() as MsxTank;
            if (pInfo == null) return;

            // Remove the object
            List<MsxTank> pInfoList = gridTanks.DataSource as List<MsxTank>;
            if (pInfoList != null)
            {
                pInfoList.Remove(pInfo);
                gridViewTanks.RefreshData();
            }
        }

        /// <summary>
        /// Lets the user pick a node on the map for the focused source row. Any live selection
        /// already in progress is cancelled first. An empty returned ID leaves the row unchanged.
        /// </summary>
        private void btnSourceSelect_Click(object sender, EventArgs e)
        {
            if (gridViewSource.GetFocusedRow() == null) return;
            MsxSource pRec = gridViewSource.GetFocusedRow() as MsxSource;
            if (pRec == null) return;

            AssetModule.CancelLiveSelect();

            ServiceModule.ShowMsg("Please select a node.", MessageCategory.Error);

            string sId = AssetModule.GetLiveSelectAsset(this, AssetIDType.Node);
            if (string.IsNullOrEmpty(sId)) return;

            pRec.NodeId = sId;

            gridViewSource.RefreshData();
        }

        /// <summary>
        /// Fills source rows for the focused row's node with every species. The first species not
        /// yet paired with that node goes into the focused row if its species is empty; each
        /// further species becomes a new row with the same node. Pairs already present are skipped.
        /// Example: node N1 focused with no species, and species A, B and C, gives N1/A in that row
        /// plus new rows N1/B and N1/C.
        /// </summary>
        private void btnSourceLoad_Click(object sender, EventArgs e)
        {
            if (gridSpecies.DataSource == null) return;
            List<MsxSpecie> pSpeciesList = gridSpecies.DataSource as List<MsxSpecie>;
            if ((pSpeciesList == null) || (pSpeciesList.Count < 1))
            {
                ServiceModule.ShowMsg("Specie data is empty.", MessageCategory.Error);
                return;
            }

            // get selected information
            if (gridViewSource.GetFocusedRow() == null) return;
            MsxSource pRec = gridViewSource.GetFocusedRow() as MsxSource;
            if (pRec == null)
            {
                ServiceModule.ShowMsg("Please select a row.", MessageCategory.Error);
                return;
            }

            // The focused row must already name a node, for example through Select Node, because
            // every generated row copies that node ID.
            if (string.IsNullOrEmpty(pRec.NodeId))
            {
                ServiceModule.ShowMsg("Empty node ID on the select row.", MessageCategory.Error);
                return;
            }

            if (gridSource.DataSource == null)
                gridSource.DataSource = new List<MsxSource>();
            List<MsxSource> pInfoList = gridSource.DataSource as List<MsxSource>;

            foreach (MsxSpecie pSpecie in pSpeciesList)
            {
                if (string.IsNullOrEmpty(pSpecie.AssetId)) continue;
                if (string.IsNullOrEmpty(pSpecie.AssetId.Trim())) continue;

                // The duplicate test looks at the whole list, including the focused row, so a
                // second Load for the same node adds nothing.
                if (pInfoList.Any(p => (p.NodeId == pRec.NodeId) && (p.SpecieId == pSpecie.AssetId))) continue;

                if (string.IsNullOrEmpty(pRec.SpecieId))
                    pRec.SpecieId = pSpecie.AssetId;
                else
                    pInfoList.Add(new MsxSource() { NodeId = pRec.NodeId, SpecieId = pSpecie.AssetId });
            }

            gridViewSource.RefreshData();
        }

        private void btnSourceClear_Click(object sender, EventArgs e)
        {
            if (gridSource.DataSource == null) return;
            List<MsxSource> pInfoList = gridSource.DataSource as List<MsxSource>;
            if ((pInfoList == null) || (pInfoList.Count < 1)) return;

            DialogResult ret = MessageBox.Show("Do you want to clear Source data?", "MSX", MessageBoxButtons.YesNoCancel);
            if (ret != DialogResult.Yes) return;

            // clear list
            pInfoList.Clear();

            gridViewSource.RefreshData();
        }

        /// <summary>
        /// Resizes the source list; appended rows have neither node nor species until edited or
        /// filled by Select Node and Load Species.
        /// </summary>
        private void btnSourceRows_Click(object sender, EventArgs e)
        {
            string sRows = Interaction.InputBox("Please enter the number of rows.",
                "Number of Rows", "5");
            if (string.IsNullOrEmpty(sRows)) return;

            int nRows = StringHandling.Str2Int(sRows, 0);
            if (nRows <= 0)
            {
                ServiceModule.ShowMsg("Invalid number of rows.", MessageCategory.Error);
                return;
            }

            if (gridSource.DataSource == null)
                gridSource.DataSource = new List<MsxSource>();
            List<MsxSource> pInfoList = gridSource.DataSource as List<MsxSource>;

            // check current rows
            int count = pInfoList.Count;
            if (count == nRows) return;

            if (count > nRows)
            {
                for (int j = 0; j < count - nRows; j++)
                {
                    pInfoList.RemoveAt(count - 1 - j);
                }
            }
            else
            {
                for (int j = 0; j < nRows - count; j++)
                {
                    pInfoList.Add(new MsxSource());
                }
            }

            gridViewSource.RefreshData();
        }

        private void btnSourceAdd_Click(object sender, EventArgs e)
        {
            if (gridSource.DataSource == null)
                gridSource.DataSource = new List<MsxSource>();
            List<MsxSource> pInfoList = gridSource.DataSource as List<MsxSource>;

            // Add a row
            pInfoList.Add(new MsxSource());

            gridViewSource.RefreshData();
        }

        private void btnSourceDelete_Click(object sender, EventArgs e)
        {
            // Get focused object
            if (gridViewSource.GetFocusedRow() == null) return;
            MsxSource pInfo = gridViewSource.GetFocusedRow() as MsxSource;
            if (pInfo == null) return;

            // Remove the object
            List<MsxSource> pInfoList = gridSource.DataSource as List<MsxSource>;
            if (pInfoList != null)
            {
                pInfoList.Remove(pInfo);
                gridViewSource.RefreshData();
            }
        }

        /// <summary>
        /// Zooms the map to the focused row's node. A row without a node ID does nothing.
        /// </summary>
        private void btnSourceZoom_Click(object sender, EventArgs e)
        {
            // Get focused object
            if (gridViewSource.GetFocusedRow() == null) return;
            MsxSource pRec = gridViewSource.GetFocusedRow() as MsxSource;
            if (pRec == null) return;

            if (string.IsNullOrEmpty(pRec.NodeId)) return;
            GISTools.ZoomToAsset(AssetIDType.Node, pRec.NodeId, true, true);
        }

        /// <summary>
        /// Resizes the initial quality list with the same trim-from-end or append-blank rule as the
        /// other tabs.
        /// </summary>
        private void btnQualityRows_Click(object sender, EventArgs e)
        {
            string sRows = Interaction.InputBox("Please enter the number of rows.",
                "Number of Rows", "5");
            if (string.IsNullOrEmpty(sRows)) return;

            int nRows = StringHandling.Str2Int(sRows, 0);
            if (nRows <= 0)
            {
                ServiceModule.ShowMsg("Invalid number of rows.", MessageCategory.Error);
                return;
            }

            if (gridQuality.DataSource == null)
                gridQuality.DataSource = new List<MsxQuality>();
            List<MsxQuality> pInfoList = gridQuality.DataSource as List<MsxQuality>;

            // check current rows
            int count = pInfoList.Count;
            if (count == nRows) return;

            if (count > nRows)
            {
                for (int j = 0; j < count - nRows; j++)
                {
                    pInfoList.RemoveAt(count - 1 - j);
                }
            }
            else
            {
                for (int j = 0; j < nRows - count; j++)
                {
                    pInfoList.Add(new MsxQuality());
                }
            }

            gridViewQuality.RefreshData();
        }

        private void btnQualityAdd_Click(object sender, EventArgs e)
        {
            if (gridQuality.DataSource == null)
                gridQuality.DataSource = new List<MsxQuality>();
            List<MsxQuality> pInfoList = gridQuality.DataSource as List<MsxQuality>;

            // Add a row
            pInfoList.Add(new MsxQuality());

            gridViewQuality.RefreshData();
        }

        private void btnQualityDelete_Click(object sender, EventArgs e)
        {
            // Get focused object
            if (gridViewQuality.GetFocusedRow() == null) return;
            MsxQuality pInfo = gridViewQuality.GetFocusedRow() as MsxQuality;
            if (pInfo == null) return;

            // Remove the object
            List<MsxQuality> pInfoList = gridQuality.DataSource as List<MsxQuality>;
            if (pInfoList != null)
            {
                pInfoList.Remove(pInfo);
                gridViewQuality.RefreshData();
            }
        }

        private void btnQualityClear_Click(object sender, EventArgs e)
        {
            if (gridQuality.DataSource == null) return;
            List<MsxQuality> pInfoList = gridQuality.DataSource as List<MsxQuality>;
            if ((pInfoList == null) || (pInfoList.Count < 1)) return;

            DialogResult ret = MessageBox.Show("Do you want to clear Quality data?", "MSX", MessageBoxButtons.YesNoCancel);
            if (ret != DialogResult.Yes) return;

            // clear list
            pInfoList.Clear();

            gridViewQuality.RefreshData();
        }

        /// <summary>
        /// The row's type decides what can be picked. Nothing returns at once, Node asks for a
        /// node, and any other type asks for a link. The chosen ID replaces AssetId only when it is
        /// non-empty.
        /// </summary>
        private void btnQualitySelect_Click(object sender, EventArgs e)
        {
            if (gridViewQuality.GetFocusedRow() == null) return;
            MsxQuality pRec = gridViewQuality.GetFocusedRow() as MsxQuality;
            if (pRec == null) return;

            if (pRec.Type == MsxQualityType.Nothing) return;

            if (pRec.Type == MsxQualityType.Node)
            {
                AssetModule.CancelLiveSelect();
                ServiceModule.ShowMsg("Please select a node.", MessageCategory.Error);
                string sId1 = AssetModule.GetLiveSelectAsset(this, AssetIDType.Node);
                if (string.IsNullOrEmpty(sId1)) return;

                pRec.AssetId = sId1;
            }
            else  // if link
            {
                AssetModule.CancelLiveSelect();
                ServiceModule.ShowMsg("Please select a link.", MessageCategory.Error);
                string sId1 = AssetModule.GetLiveSelectAsset(this, AssetIDType.Link);
                if (string.IsNullOrEmpty(sId1)) return;

                pRec.AssetId = sId1;
            }

            gridViewQuality.RefreshData();
        }

        /// <summary>
        /// Works like the source loader, but keyed by type and asset. For a Nothing row, a
        /// duplicate is any Nothing row with the same species. For other types, a duplicate must
        /// match type, asset ID and species. The focused row takes the first new species if its
        /// species is empty. The remaining species become new rows that copy its type and asset ID.
        /// </summary>
        private void btnQualityLoad_Click(object sender, EventArgs e)
        {
            if (gridSpecies.DataSource == null) return;
            List<MsxSpecie> pSpeciesList = gridSpecies.DataSource as List<MsxSpecie>;
            if ((pSpeciesList == null) || (pSpeciesList.Count < 1))
            {
                ServiceModule.ShowMsg("Specie data is empty.", MessageCategory.Error);
                return;
            }

            // get selected information
            if (gridViewQuality.GetFocusedRow() == null) return;
            MsxQuality pRec = gridViewQuality.GetFocusedRow() as MsxQuality;
            if (pRec == null)
            {
                ServiceModule.ShowMsg("Please select a row.", MessageCategory.Error);
                return;
            }

            // Rows of a type other than Nothing must already have an asset, because every
            // generated row copies it.
            if ((pRec.Type != MsxQualityType.Nothing) && (string.IsNullOrEmpty(pRec.AssetId)))
            {
                ServiceModule.ShowMsg("Empty asset ID on the select row.", MessageCategory.Error);
                return;
            }

            if (gridQuality.DataSource == null)
                gridQuality.DataSource = new List<MsxQuality>();
            List<MsxQuality> pInfoList = gridQuality.DataSource as List<MsxQuality>;
            foreach (MsxSpecie pSpecie in pSpeciesList)
            {
                if (string.IsNullOrEmpty(pSpecie.AssetId)) continue;
                if (string.IsNullOrEmpty(pSpecie.AssetId.Trim())) continue;

                if (pRec.Type == MsxQualityType.Nothing)
                {
                    if (pInfoList.Any(p => (p.Type == MsxQualityType.Nothing) && 
                        (p.SpecieId == pSpecie.AssetId))) continue;
                    if (string.IsNullOrEmpty(pRec.SpecieId))
                        pRec.SpecieId = pSpecie.AssetId;
                    else
                        pInfoList.Add(new MsxQuality() {
                            Type = MsxQualityType.Nothing,
                            SpecieId = pSpecie.AssetId
                    });
                }
                else
                {
                    if (pInfoList.Any(p => (p.Type == pRec.Type) && (p.AssetId == pRec.AssetId) && 
                        (p.SpecieId == pSpecie.AssetId))) continue;
                    if (string.IsNullOrEmpty(pRec.SpecieId))
                        pRec.SpecieId = pSpecie.AssetId;
                    else
                        pInfoList.Add(new MsxQuality()
                        {
                            Type = pRec.Type,
                            AssetId = pRec.AssetId,
                            SpecieId = pSpecie.AssetId
                    });
                }
            }

            gridViewQuality.RefreshData();
        }

        /// <summary>
        /// Returns when the asset is empty or the type is Nothing. A Node row zooms to a node, and
        /// any other type zooms to a link.
        /// </summary>
        private void btnQualityZoom_Click(object sender, EventArgs e)
        {
            // Get focused object
            if (gridViewQuality.GetFocusedRow() == null) return;
            MsxQuality pRec = gridViewQuality.GetFocusedRow() as MsxQuality;
            if (pRec == null) return;

            if (string.IsNullOrEmpty(pRec.AssetId)) return;
            if (pRec.Type == MsxQualityType.Nothing) return;

            if (pRec.Type == MsxQualityType.Node)
                GISTools.ZoomToAsset(AssetIDType.Node, pRec.AssetId, true, true);
            else
                GISTools.ZoomToAsset(AssetIDType.Link, pRec.AssetId, true, true);
        }

        #region Keyboard handling

        /// <summary>
        /// Handles Ctrl+V on every bound grid by writing clipboard lines into consecutive existing
        /// rows of the selected tab's grid, starting at the focused row. Lines are split on CR and
        /// LF with empty entries dropped, so Windows line endings add no blank lines. Pasting stops
        /// at the last row instead of adding rows: with five rows and the row at handle 3 focused,
        /// a four-line clipboard fills handles 3 and 4 only. Other keys pass through unchanged.
        /// </summary>
        private void grid_ProcessGridKey(object sender, KeyEventArgs e)
        {
            try
            {
                // For copying data from Excel to this grid
                if (e.Control && e.KeyCode == Keys.V)
                {
                    // Check clipboard
                    string[] data = ClipboardData.Split(new char[] { '\r', '\n' },
                        StringSplitOptions.RemoveEmptyEntries);
                    if (data.Length < 1) return;

                    DevExpress.XtraGrid.Views.Grid.GridView gridView = GetActiveGridView();
                    if (gridView == null) return;

                    int rowHandle = gridView.FocusedRowHandle;
                    foreach (string data_row in data)
                    {
                        // rowHandle++ passes the current handle and then advances it. The check
                        // after the call ends the loop once the next handle lies past the last
                        // row.
                        AddRow(gridView, data_row, rowHandle++);
                        if (!gridView.IsValidRowHandle(rowHandle))
                        {
                            break;
                        }
                    }

                    // Marking the key as handled keeps the grid's own paste from also running on
                    // the same key press.
                    e.SuppressKeyPress = true;
                    e.Handled = true;
                }
            }
            catch { }
        }

        // Add clipboard data to a row
        private void AddRow(
            DevExpress.XtraGrid.Views.Grid.GridView gridView,
            string data, int rowHandle)
        {
            // Splits one clipboard line on tabs and writes the fields left to right into visible
            // columns, starting at the focused column. Fields beyond the last visible column are
            // dropped. Example: focus in column 1 of four visible columns and five fields writes
            // fields 0 to 2 into columns 1 to 3 and then returns.
            if (data == string.Empty) return;

            string[] fields = data.Split('\t');

            // Every pasted line starts at the same focused column, so a copied block lands as a
            // rectangle.
            int cell = gridView.FocusedColumn.VisibleIndex;            

            for (int i = 0; i < fields.Length; i++)
            {
                if (!(cell + i < gridView.VisibleColumns.Count)) return;

                gridView.SetRowCellValue(rowHandle, gridView.VisibleColumns[cell + i], fields[i]);
            }
        }

        private void GridView_ShownEditor(object sender, EventArgs e)
        {
            DevExpress.XtraGrid.Views.Grid.GridView gridView = GetActiveGridView();
            if (gridView == null) return;

            // Add EditValueChanged event handler to the active editor.
            gridView.ActiveEditor.EditValueChanged += ActiveEditor_EditValueChanged;
        }

        private void ActiveEditor_EditValueChanged(object sender, EventArgs e)
        {
            DevExpress.XtraGrid.Views.Grid.GridView gridView = GetActiveGridView();
            if (gridView == null) return;

            // Post and save the current editor's value to a data source each time the editor's value is changed.
            if (gridView.PostEditor())
                gridView.UpdateCurrentRow();
        }

        #endregion

        /// <summary>
        /// KeyPreview is enabled on the form, so F1 reaches this handler from any control and opens
        /// help for this form through AssetModule.ShowHelp.
        /// </summary>
        private void frmEditMSXModel_KeyDown(object sender, KeyEventArgs e)
        {
            // Show help
            if (e.KeyCode == Keys.F1)
                AssetModule.ShowHelp(this, 76);
        }

        /// <summary>
        /// Every tool strip on the form routes ItemClicked here. Validate commits a pending edit in
        /// the focused control, so the value being typed reaches the bound list that the button's
        /// handler works on.
        /// </summary>
        private void toolStrip_ItemClicked(object sender, ToolStripItemClickedEventArgs e)
        {
            Validate();
        }

        /// <summary>
        /// Creates one parameter row per coefficient whose name is non-blank and whose type is not
        /// Constant, skipping names already used by a parameter row. For example, a constant K1 and
        /// a K2 of any other type give a single row, for K2. Existing rows are kept.
        /// </summary>
        private void btnParameterLoad_Click(object sender, EventArgs e)
        {
            if (gridCoefficients.DataSource == null) return;
            List<MsxCoefficient> pCoefList = gridCoefficients.DataSource as List<MsxCoefficient>;
            if ((pCoefList == null) || (pCoefList.Count < 1))
            {
                ServiceModule.ShowMsg("Coefficient data is empty.", MessageCategory.Error);
                return;
            }

            if (gridParameter.DataSource == null)
                gridParameter.DataSource = new List<MsxParameter>();
            List<MsxParameter> pInfoList = gridParameter.DataSource as List<MsxParameter>;

            foreach (MsxCoefficient pCoef in pCoefList)
            {
                if (string.IsNullOrEmpty(pCoef.AssetId)) continue;
                if (string.IsNullOrEmpty(pCoef.AssetId.Trim())) continue;
                if (pCoef.Type == MsxCoeffType.Constant) continue;

                if (pInfoList.Any(p => p.CoeffId == pCoef.AssetId)) continue;

                pInfoList.Add(new MsxParameter() { CoeffId = pCoef.AssetId });
            }

            gridViewParameter.RefreshData();
        }

        /// <summary>
        /// Asks before clearing parameters. Only Yes empties the list, and the coefficients are not
        /// affected.
        /// </summary>
        private void btnParameterClear_Click(object sender, EventArgs e)
        {
            if (gridParameter.DataSource == null) return;
            List<MsxParameter> pInfoList = gridParameter.DataSource as List<MsxParameter>;
            if ((pInfoList == null) || (pInfoList.Count < 1)) return;

            DialogResult ret = MessageBox.Show("Do you want to clear Parameter data?", "MSX", MessageBoxButtons.YesNoCancel);
            if (ret != DialogResult.Yes) return;

            // clear list
            pInfoList.Clear();

            gridViewParameter.RefreshData();
        }

        /// <summary>
        /// Resizes the parameter list; new rows have no coefficient or asset until filled by Load
        /// Parameters, editing or Select.
        /// </summary>
        private void btnParameterRows_Click(object sender, EventArgs e)
        {
            string sRows = Interaction.InputBox("Please enter the number of rows.",
                "Number of Rows", "5");
            if (string.IsNullOrEmpty(sRows)) return;

            int nRows = StringHandling.Str2Int(sRows, 0);
            if (nRows <= 0)
            {
                ServiceModule.ShowMsg("Invalid number of rows.", MessageCategory.Error);
                return;
            }

            if (gridParameter.DataSource == null)
                gridParameter.DataSource = new List<MsxParameter>();
            List<MsxParameter> pInfoList = gridParameter.DataSource as List<MsxParameter>;

            // check current rows
            int count = pInfoList.Count;
            if (count == nRows) return;

            if (count > nRows)
            {
                for (int j = 0; j < count - nRows; j++)
                {
                    pInfoList.RemoveAt(count - 1 - j);
                }
            }
            else
            {
                for (int j = 0; j < nRows - count; j++)
                {
                    pInfoList.Add(new MsxParameter());
                }
            }

            gridViewParameter.RefreshData();
        }

        private void btnParameterAdd_Click(object sender, EventArgs e)
        {
            if (gridParameter.DataSource == null)
                gridParameter.DataSource = new List<MsxParameter>();
            List<MsxParameter> pInfoList = gridParameter.DataSource as List<MsxParameter>;

            // Add a row
            pInfoList.Add(new MsxParameter());

            gridViewParameter.RefreshData();
        }

        private void btnParameterDelete_Click(object sender, EventArgs e)
        {
            // Get focused object
            if (gridViewParameter.GetFocusedRow() == null) return;
            MsxParameter pInfo = gridViewParameter.GetFocusedRow() as MsxParameter;
            if (pInfo == null) return;

            // Remove the object
            List<MsxParameter> pInfoList = gridParameter.DataSource as List<MsxParameter>;
            if (pInfoList != null)
            {
                pInfoList.Remove(pInfo);
                gridViewParameter.RefreshData();
            }
        }

        /// <summary>
        /// A Tank-type row picks a tank on the map, and any other type picks a pipe. Any live
        /// selection in progress is cancelled first. An empty returned ID leaves AssetId unchanged.
        /// </summary>
        private void btnParameterSelect_Click(object sender, EventArgs e)
        {
            if (gridViewParameter.GetFocusedRow() == null) return;
            MsxParameter pRec = gridViewParameter.GetFocusedRow() as MsxParameter;
            if (pRec == null) return;

            if (pRec.Type == MsxParameterType.Tank)
            {
                AssetModule.CancelLiveSelect();
                ServiceModule.ShowMsg("Please select a tank.", MessageCategory.Error);
                string sId1 = AssetModule.GetLiveSelectAsset(this, AssetIDType.Tank);
                if (string.IsNullOrEmpty(sId1)) return;

                pRec.AssetId = sId1;
            }
            else  // if pipe
            {
                AssetModule.CancelLiveSelect();
                ServiceModule.ShowMsg("Please select a pipe.", MessageCategory.Error);
                string sId1 = AssetModule.GetLiveSelectAsset(this, AssetIDType.Pipe);
                if (string.IsNullOrEmpty(sId1)) return;

                pRec.AssetId = sId1;
            }

            gridViewParameter.RefreshData();
        }

        /// <summary>
        /// Zooms to the focused parameter's asset, as a tank for Tank rows and as a pipe for any
        /// other type. A row without an asset ID does nothing.
        /// </summary>
        private void btnParameterZoom_Click(object sender, EventArgs e)
        {
            // Get focused object
            if (gridViewParameter.GetFocusedRow() == null) return;
            MsxParameter pRec = gridViewParameter.GetFocusedRow() as MsxParameter;
            if (pRec == null) return;

            if (string.IsNullOrEmpty(pRec.AssetId)) return;

            if (pRec.Type == MsxParameterType.Tank)
                GISTools.ZoomToAsset(AssetIDType.Tank, pRec.AssetId, true, true);
            else
                GISTools.ZoomToAsset(AssetIDType.Pipe, pRec.AssetId, true, true);
        }
    }
}
