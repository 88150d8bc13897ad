/*
 * Dialog for configuring and running a valve criticality analysis. It loads saved isolation
 * settings from the AssetRegInfo passed to Init into layer and field combos built from the active
 * map, and writes them back in SaveData before each run. A run goes through a progress form whose
 * BackgroundWorker calls DoWorkRun, which blocks on ValveCriticalityExecutionService.RunAsync,
 * replaces m_pDataInfo with the result and opens the report. Export, color coding, report and
 * options all work on that shared m_pDataInfo. On closing, the user is offered the choice to store
 * new results in the database.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;

using CyneTra.AssetModule;
using CyneTra.Application;
using CyneTra.Core.Utl;

using CyneTra.Core.Info;
using CyneTra.Core.Common;

using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;

using ArcGIS.Core.Geometry;
using ArcGIS.Core.CIM;
using ArcGIS.Desktop.Editing;
using System.Threading.Tasks;
using ArcGIS.Desktop.Catalog;

namespace CyneTra.ModelModule
{
    internal partial class frmValveCriticality : Form
    {
       
        /// <summary>
        /// True while Init and ReadDataAsync fill the controls, so the SelectedIndexChanged
        /// handlers do not reload field combos and overwrite the saved field choices being
        /// restored.
        /// </summary>
        private bool m_bInit = false;
        /// <summary>
        /// Set after a successful run or when the report dialog reports changes; FormClosing uses
        /// it to decide whether to offer saving results to the database.
        /// </summary>
        private bool m_bDirty = false;

        /// <summary>
        /// Settings object owned by the caller; SaveData writes the control values straight into
        /// it, so changes persist on that instance even if results are not saved.
        /// </summary>
        private AssetRegInfo m_pRegInfo;
        /// <summary>
        /// Current analysis results and break-consequence options; may be null until a run
        /// completes or the options dialog creates one.
        /// </summary>
        private ValveCriticalityInfo m_pDataInfo;

        public frmValveCriticality()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before showing the form. It fills the combos first and only then calls
        /// ReadDataAsync, because restoring saved values needs the combo items to exist; the result
        /// is the value ReadDataAsync returns.
        /// </summary>
        public async Task<bool> Init(AssetRegInfo pRegInfo, ValveCriticalityInfo pDataInfo)
        {
            m_bInit = true;
            m_bDirty = false;

            m_pRegInfo = pRegInfo;
            m_pDataInfo = pDataInfo;

            // The closable-pipes list starts with a blank item so that no saved selection can be
            // chosen.
            cmbClosablePipes.Items.Clear();
            cmbClosablePipes.Items.Add("");
            // Add selection saved files
            string[] filePaths = AssetService.GetInstance().GetSelectionFiles();
            if (filePaths != null)
            {
                foreach (var filePath in filePaths)
                {
                    // Each entry is the file name without folder or extension, e.g. a saved file
                    // named "Mains.sel" appears as "Mains"; files whose name part is empty are
                    // skipped.
                    string sName = System.IO.Path.GetFileNameWithoutExtension(filePath);
                    if (string.IsNullOrEmpty(sName)) continue;
                    cmbClosablePipes.Items.Add(sName);
                }
            }

            // All three populate methods return without touching their combos when no map view is
            // active.
            PopulateSystemValveLayerCombo();
            PopulateCustomerLayerCombo();
            PopulateLateralLayerCombo();
      
            return await ReadDataAsync();
        }

        /// <summary>
        /// Lists every feature layer of the active map, including those inside group layers, and
        /// preselects one whose name looks like a system valve layer.
        /// </summary>
        private void PopulateSystemValveLayerCombo()
        {
            if (MapView.Active == null) return;

            IEnumerable<FeatureLayer> oLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();

            this.cmbSystemValve.Items.Clear();
            foreach (FeatureLayer oLayer in oLayers)
            {
                cmbSystemValve.Items.Add(oLayer.Name);

                if (oLayer.Name.ToUpper() == "SYSTEM VALVES" || oLayer.Name.ToUpper() == "SYSTEMVALVES" ||
                        oLayer.Name.ToUpper().IndexOf("SYSTEM VALVE") > 0 || oLayer.Name.ToUpper().IndexOf("SYSTEMVALVE") > 0)
                {
                    // Each matching layer moves the selection, so with several matches the last
                    // one in the flattened list is the one left selected.
                    cmbSystemValve.SelectedIndex = cmbSystemValve.Items.Count - 1;
                }
            }
        }
  
        /// <summary>
        /// Same pattern as the valve combo, preselecting a layer whose name suggests meters,
        /// service connections or customers; again the last match wins.
        /// </summary>
        private void PopulateCustomerLayerCombo()
        {
            if (MapView.Active == null) return;

            IEnumerable<FeatureLayer> oLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();

            this.cmbCustomer.Items.Clear();
            foreach (FeatureLayer oLayer in oLayers)
            {
                cmbCustomer.Items.Add(oLayer.Name);

                if (oLayer.Name.ToUpper() == "METER" || oLayer.Name.ToUpper() == "METERS" || oLayer.Name.ToUpper().IndexOf("SERVICECONNECTION") > -1 ||
                        oLayer.Name.ToUpper().IndexOf("CUSTOMER") > 0)
                {
                    cmbCustomer.SelectedIndex = cmbCustomer.Items.Count - 1;
                }
            }
        }

        /// <summary>
        /// Only polyline layers are offered as laterals, behind a leading blank item that means no
        /// lateral layer; a layer named exactly "LATERAL" in any case is preselected.
        /// </summary>
        private void PopulateLateralLayerCombo()
        {
            if (MapView.Active == null) return;

            IEnumerable<FeatureLayer> oLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();

            this.cmbLateral.Items.Clear();
            this.cmbLateral.Items.Add("");
            foreach (FeatureLayer oLayer in oLayers)
            {
                if (oLayer.ShapeType != esriGeometryType.esriGeometryPolyline)
                    continue;

                cmbLateral.Items.Add(oLayer.Name);

                if (oLayer.Name.ToUpper() == "LATERAL")
                {
                    cmbLateral.SelectedIndex = cmbLateral.Items.Count - 1;
                }
            }

        }

        /// <summary>
        /// Restores every control from m_pRegInfo, then clears m_bInit; it returns true once it has
        /// finished.
        /// </summary>
        async private Task<bool> ReadDataAsync()
        {
            // Ensures IsolationInfo exists so the menu and highlight handlers can read it without
            // a null check on a fresh settings object.
            if (m_pRegInfo.IsolationInfo == null) m_pRegInfo.IsolationInfo = new IsolationInfo();
            if (m_pRegInfo.IsolationMethod == ValveIsolationMethod.ClosableFittings) optClosablePipes.Checked = true;
            else optSystemValve.Checked = true;

            // The valve layer name must be set before ResetValveLayerControls, which reads
            // cmbSystemValve.Text to load that layer's fields; the ID and size fields can only be
            // selected after those items are added.
            cmbSystemValve.Text = m_pRegInfo.IsolationValveLayer;
            this.txtWhereClause.Text = m_pRegInfo.IsolationValveWhereClause;
            
            await ResetValveLayerControls();

            WinControl.SelectComboItem(this.cmbValveIDFld, m_pRegInfo.IsolationValveIDFld, "");
            WinControl.SelectComboItem(this.cmbValveSizeField, m_pRegInfo.IsolationValveSizeFld, "");
            WinControl.SelectComboItem(this.cmbClosablePipes, m_pRegInfo.IsolationClosablePipes, "");

            // The numeric cutoff is shown as plain text and read back through Str2Dbl in SaveData.
            txtValveSizeCutoff.Text = m_pRegInfo.IsolationValveSizeCutoff.ToString();

            // Any method other than the two named ones, including a default value, falls back to
            // the search-distance option.
            if (m_pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.ConnectedToValve) optLateral.Checked = true;
            else if (m_pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.ConnectedByPipeIDField) optPipeIDField.Checked = true;
            else optSearchDistance.Checked = true;

            // As with valves, the customer layer text is set before its string fields are loaded
            // into cmbPipeIDField.
            cmbCustomer.Text = m_pRegInfo.IsolationCustomerLayer;
            await ResetCustomerLayerControls();

            cmbLateral.Text = m_pRegInfo.IsolationLateralLayer;
            txtDistance.Text = m_pRegInfo.IsolationCustomerSearchDistance.ToString();
            cmbPipeIDField.Text = m_pRegInfo.IsolationPipeIDField;
            
            // Counts currently selected pipes; the selection-only checkbox is enabled only when at
            // least one pipe is selected, and its caption then shows the count, e.g. "(12
            // selected)".
            int nCount = (int)await AssetModule.AssetModule.GetSelectionCount(AssetIDType.PipeID);
            // The saved flag is restored even when the box ends up disabled; SaveData later stores
            // false in that case.
            chkSelection.Checked = m_pRegInfo.IsolationApplyPipeSelection; 
            chkSelection.Enabled = (nCount > 0);
            if (nCount > 0)
            {
                chkSelection.Text = "Apply to selected pipes only (" + nCount.ToString() + " selected).";
            }

      
            m_bInit = false;
            return true;
        }

        /// <summary>
        /// Reloads cmbPipeIDField with the string fields of the layer named in cmbCustomer, behind
        /// a blank first item; the list stays empty if there is no map view, no name, no such
        /// feature layer or no field list.
        /// </summary>
        private async Task ResetCustomerLayerControls()
        {
            if (MapView.Active == null) return;

            cmbPipeIDField.Items.Clear();
            
            string sLayer = cmbCustomer.Text;
            if (string.IsNullOrEmpty(sLayer)) return;

            FeatureLayer pLayer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pLayer == null) return;

            IReadOnlyList<Field> oList = await LayerWrapper.GetFields(pLayer); 
            if (oList == null) return;

            this.cmbPipeIDField.Items.Add("");
            foreach (Field fld in oList)
            {
                if (fld.FieldType == FieldType.String)
                    cmbPipeIDField.Items.Add(fld.Name);
            }
        }

        /// <summary>
        /// Copies every control value into m_pRegInfo; it currently always returns true, and
        /// btnRun_Click relies on the result to decide whether to start.
        /// </summary>
        private bool SaveData()
        {
            if (optClosablePipes.Checked) m_pRegInfo.IsolationMethod = ValveIsolationMethod.ClosableFittings;
            else m_pRegInfo.IsolationMethod = ValveIsolationMethod.ValveLayer;

            m_pRegInfo.IsolationValveLayer = cmbSystemValve.Text;
            m_pRegInfo.IsolationValveWhereClause = txtWhereClause.Text;
            m_pRegInfo.IsolationClosablePipes = cmbClosablePipes.Text;
            m_pRegInfo.IsolationValveIDFld = this.cmbValveIDFld.Text;
            m_pRegInfo.IsolationValveSizeFld = this.cmbValveSizeField.Text;
            m_pRegInfo.IsolationValveSizeCutoff = StringHandling.Str2Dbl(txtValveSizeCutoff.Text);

            if (optLateral.Checked) m_pRegInfo.IsolationCustomerSelectMethod = CustomerSelectMethod.ConnectedToValve;
            else if (optPipeIDField.Checked) m_pRegInfo.IsolationCustomerSelectMethod = CustomerSelectMethod.ConnectedByPipeIDField;
            else m_pRegInfo.IsolationCustomerSelectMethod = CustomerSelectMethod.WithinDistance;

            m_pRegInfo.IsolationCustomerLayer = cmbCustomer.Text;
            m_pRegInfo.IsolationLateralLayer = cmbLateral.Text;
            m_pRegInfo.IsolationCustomerSearchDistance = StringHandling.Str2Dbl(txtDistance.Text);
            m_pRegInfo.IsolationPipeIDField = cmbPipeIDField.Text;
            // A checked box counts only while it is enabled, i.e. while pipes are selected.
            m_pRegInfo.IsolationApplyPipeSelection = chkSelection.Checked && (chkSelection.Enabled);
           
            return true;
        }

        /// <summary>
        /// Saves settings, then starts the run through the progress form; the analysis itself runs
        /// in DoWorkRun on the form's BackgroundWorker.
        /// </summary>
        private async void btnRun_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;

            ProgressStatusInfo pProgressInfo = new ProgressStatusInfo("Valve Criticality Run Status");
            // For the enhanced scope view isolation mode the first status message announces the
            // connectivity build.
            if (m_pRegInfo.IsolationBasedOn == IsolationBased.EnhancedScopeView) pProgressInfo.Message = "Building connectivity…";

            frmCreateProgressStatus frm = new frmCreateProgressStatus();
            frm.AutoClose = true;
            // The handler is attached before Init so the worker has its work routine when the
            // progress form starts it; if Init fails the method returns before the status is
            // published.
            frm.BackgroundWorker.DoWork += DoWorkRun;
            if (!frm.Init(pProgressInfo, true)) return;

            // Publishes the status object to ModelService; DoWorkRun's finally block clears it
            // when the run ends.
            ModelService.GetInstance().ProgressStatusInfo = pProgressInfo;
            frm.Show();
        }

        /// <summary>
        /// Runs on the worker thread and blocks on RunAsync via GetResult, so cancellation and
        /// progress callbacks are raised from that thread.
        /// </summary>
        private void DoWorkRun(object sender, System.ComponentModel.DoWorkEventArgs e)
        {
            var worker = sender as System.ComponentModel.BackgroundWorker;
            try
            {
                this.UseWaitCursor = true;

                var progress = frmCreateProgressStatus.GetInstance()?.StatusInfo;
                // Break-consequence options come from the current m_pDataInfo, or a new default
                // set when none exists yet.
                var result = ValveCriticalityExecutionService.RunAsync(
                        m_pRegInfo,
                        m_pDataInfo?.BreakConsequenceOption ?? new CyneTra.Core.Water.OptionBreakConsequence(),
                        default,
                        checkCancellation: () => CheckRunCancellation(worker, e),
                        reportProgress: (completed, total, message) =>
                            ReportRunProgress(worker, progress, completed, total, message))
                    .GetAwaiter().GetResult();
                // The previous results object is replaced, and marking the form dirty triggers the
                // save prompt on close.
                m_pDataInfo = result.Result;
                m_bDirty = true;

                var formStatus = frmCreateProgressStatus.GetInstance()?.StatusInfo;
                if (worker != null && formStatus != null)
                {
                    // ReportRunProgress caps at 99, so 100 percent is reported only here, after
                    // the run has returned.
                    formStatus.HighestPercentageReached = 100;
                    worker.ReportProgress(100);
                }

                // The report dialog and log entry are dispatched to the application's UI thread
                // because this code runs on the background worker.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    this.btnReport_Click(null, null);
                    Logger.AddLog(LogArea.AnalysisOrLogic, LogAction.Run, "Valve Criticality Analysis", "", "Run Valve Criticality Analysis.");
                });
            }
            catch (OperationCanceledException)
            {
                // Raised by CheckRunCancellation; marking the event cancelled lets the worker
                // finish without treating it as an error.
                e.Cancel = true;
            }
            catch (Exception exc)
            {
                ServiceModule.ShowMsg(exc.Message, MessageCategory.Error);
            }
            finally
            {
                this.UseWaitCursor = false;
                ModelService.GetInstance().ProgressStatusInfo = null;
            }
        }

        /// <summary>
        /// Passed to RunAsync as its cancellation check: it does nothing until the worker has a
        /// pending cancellation, then marks the run cancelled and throws to unwind the analysis.
        /// </summary>
        internal static void CheckRunCancellation(System.ComponentModel.BackgroundWorker worker, System.ComponentModel.DoWorkEventArgs e)
        {
            if (worker?.CancellationPending != true) return;
            e.Cancel = true;
            throw new OperationCanceledException("Valve Criticality was cancelled.");
        }

        /// <summary>
        /// Converts completed/total into a percentage and reports it only when it rises above the
        /// highest value reached for the current step.
        /// </summary>
        internal static void ReportRunProgress(
            System.ComponentModel.BackgroundWorker worker,
            ProgressStatusInfo status,
            int completed,
            int total,
            string message)
        {
            if (worker == null || status == null) return;
            // A new step, signalled by completed being zero or a changed message, resets the
            // high-water mark so the bar can restart from zero.
            if (completed == 0 || status.Message != message) status.HighestPercentageReached = 0;
            status.Message = message;
            status.NumberToCompute = total;
            // The 100L makes the product long so large counts do not overflow; e.g. 3 of 8 gives
            // 300/8 = 37, and 8 of 8 gives 100, capped to 99. A total of zero yields 0.
            int percent = total > 0 ? (int)Math.Min(99, 100L * completed / total) : 0;
            // Repeated or lower percentages are dropped, e.g. after 37 a later 37 or 20 in the
            // same step is not reported.
            if (percent <= status.HighestPercentageReached) return;
            status.HighestPercentageReached = percent;
            worker.ReportProgress(percent);
        }

        private void btnClear_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Calls the shared range report routine with the argument 1.
        /// </summary>
        private void btnTankReport_Click(object sender, EventArgs e)
        {
            ModelModule.RangeReport(1);
        }

        private void btnSummary_Click(object sender, EventArgs e)
        {

        }

        /// <summary>
        /// Opens the GIS export dialog for the per-valve results; it needs at least one
        /// ValvePoundInfo entry.
        /// </summary>
        private async void btnExport_Click(object sender, EventArgs e)
        {
            if (m_pDataInfo == null || m_pDataInfo.ValvePoundInfos == null || m_pDataInfo.ValvePoundInfos.Count < 1)
            {
                ServiceModule.ShowMsg("Results of valve criticality are empty.", MessageCategory.Error);
                return;
            }

            
            List<ValvePoundInfo> pList = m_pDataInfo.GetValvePondInfoList();
            // Default export target is the configured valve layer keyed by its ID field; it is
            // created only when absent, so existing settings on the results are passed on as they
            // are.
            if (m_pDataInfo.GISExportSettings == null)
            {
                m_pDataInfo.GISExportSettings = new GISExportSettings();
                m_pDataInfo.GISExportSettings.Table = m_pRegInfo.IsolationValveLayer;
                m_pDataInfo.GISExportSettings.IDField = m_pRegInfo.IsolationValveIDFld;
            }

            CyneTra.AssetModule.Utl.frmExportToGIS frm = new CyneTra.AssetModule.Utl.frmExportToGIS();
            // Rows are matched by their "AssetID" property; if the export form's Init fails, no
            // dialog is shown.
            if (!await frm.Init(pList, "AssetID", m_pDataInfo.GISExportSettings)) return;
            frm.ShowDialog(this);

        }

        /// <summary>
        /// Selects the customers affected by the given pipes, then opens an attribute table. When
        /// no customer layer is configured, the pipe layer is used instead.
        /// </summary>
        private async Task OpenCustomerTable(List<string> pPipeIDList)
        {
            List<long> pList = await AssetModule.AssetModule.SelectAffectedCustomersAsync(pPipeIDList);

            FeatureLayer pCustomerLayer;
            if (!string.IsNullOrEmpty(m_pRegInfo.IsolationCustomerLayer))
            {
                pCustomerLayer = LayerWrapper.GetFeatureLayer(m_pRegInfo.IsolationCustomerLayer);
            }
            else
            {
                pCustomerLayer = AssetModule.AssetModule.GetPipeLayer();
            }
            if (pCustomerLayer == null)
            {
                ServiceModule.ShowMsg("Could not find customer layer.", MessageCategory.Error);
                return;
            }

            List<FeatureLayer> pLyrList = new List<FeatureLayer>();
            pLyrList.Add(pCustomerLayer);
            // The layer is made the selected layer in the map so that the Pro open-table command,
            // executed next, opens its table.
            MapView.Active.SelectLayers(pLyrList.ToList());

            var openTableBtnCmd = FrameworkApplication.GetPlugInWrapper("esri_editing_table_openTablePaneButton", true /*isCommand*/) as System.Windows.Input.ICommand;
            if (openTableBtnCmd != null)
            {
                if (openTableBtnCmd.CanExecute(null))
                {
                    openTableBtnCmd.Execute(null);
                }
            }
        }

        /// <summary>
        /// Selects the isolated pipes on the map and opens the customer table for them, with an
        /// error message when there are none.
        /// </summary>
        async private void mnuIsolated_Click(object sender, EventArgs e)
        {
            if (m_pRegInfo == null || m_pRegInfo.IsolationInfo == null) return;
            if (m_pRegInfo.IsolationInfo.IsolatedPipes == null || m_pRegInfo.IsolationInfo.IsolatedPipes.Count < 1)
            {
                ServiceModule.ShowMsg("Isolated pipes are empty.", MessageCategory.Error);
                return;
            }

            this.UseWaitCursor = true;

            GISTools.ClearSelection();
            await AssetModule.AssetModule.AddAssetListSelection(false, m_pRegInfo.IsolationInfo.IsolatedPipes, true);

            await OpenCustomerTable(m_pRegInfo.IsolationInfo.IsolatedPipes);

            this.UseWaitCursor = false;
        }

        async private void mnuServiceInterrupted_Click(object sender, EventArgs e)
        {
            if (m_pRegInfo == null || m_pRegInfo.IsolationInfo == null) return;
            // Passing false requests service-interrupted pipes; the low-pressure handler passes
            // true.
            List<string> pPipeList = m_pRegInfo.IsolationInfo.GetDisruptedPipes(false);

            if (pPipeList == null || pPipeList.Count < 1)
            {
                ServiceModule.ShowMsg("Service disrupted pipes are empty.", MessageCategory.Error);
                return;
            }

            this.UseWaitCursor = true;

            GISTools.ClearSelection();
            await AssetModule.AssetModule.AddAssetListSelection(false, pPipeList, true);

            await OpenCustomerTable(pPipeList);
            this.UseWaitCursor = false;
        }

        async private void mnuLowPressure_Click(object sender, EventArgs e)
        {
            if (m_pRegInfo == null || m_pRegInfo.IsolationInfo == null) return;
            List<string> pPipeList = m_pRegInfo.IsolationInfo.GetDisruptedPipes(true);

            if (pPipeList == null || pPipeList.Count < 1)
            {
                ServiceModule.ShowMsg("Low pressure pipes are empty.", MessageCategory.Error);
                return;
            }

            this.UseWaitCursor = true;

            GISTools.ClearSelection();
            await AssetModule.AssetModule.AddAssetListSelection(false, pPipeList, true);
            await OpenCustomerTable(pPipeList);
            this.UseWaitCursor = false;
        }

        /// <summary>
        /// Selects the disrupted pipes, optionally replacing the current selection, and stores the
        /// number of affected customers on IsolationInfo.
        /// </summary>
        private async void HighlightIsolationResults(bool bClearSelection)
        {
            if (m_pRegInfo == null || m_pRegInfo.IsolationInfo == null) return;
            List<string> pPipeList = m_pRegInfo.IsolationInfo.GetDisruptedPipes(false);
            if (pPipeList == null || pPipeList.Count < 1) return;

            if (bClearSelection) GISTools.ClearSelection();
            await AssetModule.AssetModule.AddAssetListSelection(false, pPipeList, true);

            List<long> pCustomerList = await AssetModule.AssetModule.SelectAffectedCustomersAsync(pPipeList);
            if (pCustomerList != null) m_pRegInfo.IsolationInfo.IsolatedCustomers = pCustomerList.Count;
        }

        /// <summary>
        /// Map selection changes run inside QueuedTask.Run, as ArcGIS Pro requires for map
        /// operations; a null selection with the New method clears all selected features.
        /// </summary>
        private async void btnClearSelection_Click(object sender, EventArgs e)
        {
            await QueuedTask.Run(() =>
            {
                if (MapView.Active?.Map != null)
                {
                    MapView.Active.Map.SetSelection(null, ArcGIS.Desktop.Mapping.SelectionCombinationMethod.New);
                }
            });

        }

        /// <summary>
        /// Shows the report for the current results modally; also called from DoWorkRun after a run
        /// completes.
        /// </summary>
        private void btnReport_Click(object sender, EventArgs e)
        {
            if (m_pDataInfo == null)
            {
                ServiceModule.ShowMsg("Results of Valve Criticality are empty.", MessageCategory.Error);
                return;
            }

            frmValveCriticalityReport frm = new frmValveCriticalityReport();
            if (!frm.Init(m_pDataInfo, false)) return;

            frm.ShowDialog(this);
            // Edits made in the report dialog make this form dirty, so the save prompt appears on
            // close.
            if (frm.m_bDirty) m_bDirty = true;
        }

        /// <summary>
        /// Ignored while the form is initialising; otherwise reloads the pipe ID field list for the
        /// newly chosen customer layer.
        /// </summary>
        private async void cmbCustomer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            await ResetCustomerLayerControls();
        }

        /// <summary>
        /// Each input is enabled only when its radio button is checked; the valve layer controls
        /// stay enabled whichever isolation option is chosen.
        /// </summary>
        private void SetControlStatus()
        {
            this.cmbClosablePipes.Enabled = optClosablePipes.Checked;
            this.txtDistance.Enabled = optSearchDistance.Checked;
            this.cmbLateral.Enabled = optLateral.Checked;
            this.cmbPipeIDField.Enabled = optPipeIDField.Checked;
        }

        private void optSystemValve_CheckedChanged(object sender, EventArgs e)
        {
            SetControlStatus();
        }

        private void optClosablePipes_CheckedChanged(object sender, EventArgs e)
        {
            SetControlStatus();
        }

        private void optSearchDistance_CheckedChanged(object sender, EventArgs e)
        {
            SetControlStatus();
        }

        private void optLateral_CheckedChanged(object sender, EventArgs e)
        {
            SetControlStatus();
        }

        private void optPipeIDField_CheckedChanged(object sender, EventArgs e)
        {
            SetControlStatus();
        }

        /// <summary>
        /// String fields go to the valve ID combo, which has a blank first item; Double, Integer
        /// and Single fields go to the size combo, which has none. Other field types are left out.
        /// </summary>
        private async Task ResetValveLayerControls()
        {
            if (MapView.Active == null) return;

            this.cmbValveIDFld.Items.Clear();
            this.cmbValveSizeField.Items.Clear();

            string sLayer = this.cmbSystemValve.Text;
            if (string.IsNullOrEmpty(sLayer)) return;

            FeatureLayer pLayer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pLayer == null) return;

            IReadOnlyList<Field> oList = await LayerWrapper.GetFields(pLayer);
            if (oList == null) return;

            this.cmbValveIDFld.Items.Add("");
            foreach (Field fld in oList)
            {
                if (fld.FieldType == FieldType.String) cmbValveIDFld.Items.Add(fld.Name);
                else if (fld.FieldType == FieldType.Double || fld.FieldType == FieldType.Integer || fld.FieldType == FieldType.Single)
                    cmbValveSizeField.Items.Add(fld.Name);
            }
        }

        /// <summary>
        /// Errors while reading fields are shown as a message instead of escaping the async void
        /// handler.
        /// </summary>
        private async void cmbSystemValve_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;

            try
            {
                await ResetValveLayerControls();
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }

        /// <summary>
        /// Only when there are unsaved results: Yes saves them before closing, No closes without
        /// saving, Cancel keeps the form open.
        /// </summary>
        private void frmValvePrioritization_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_bDirty && m_pDataInfo != null)
            {
                DialogResult result = MessageBox.Show("Do you want to save Valve Criticality results to DB?", "Valve Criticality", MessageBoxButtons.YesNoCancel);
                if (result == DialogResult.Yes)
                {
                    AssetService.GetInstance().SaveValveCriticalityInfoToDB(m_pDataInfo);
                }
                else if (result == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }

        /// <summary>
        /// Builds the color-coded area map from PoundInfos; it needs at least one entry there,
        /// separate from the ValvePoundInfos list used by export.
        /// </summary>
        private async void btnMap_Click(object sender, EventArgs e)
        {
            if (m_pDataInfo == null || m_pDataInfo.PoundInfos == null || m_pDataInfo.PoundInfos.Count < 1)
            {
                ServiceModule.ShowMsg("Valve Criticality results are empty.", MessageCategory.Error);
                return;
            }

            this.UseWaitCursor = true;

            await IsolationUtl.CreatePundAreaMapAsync(m_pDataInfo);

            this.UseWaitCursor = false;
        }

        private async void btnOptions_Click(object sender, EventArgs e)
        {
            // Creates the results object and default options when missing, so the options dialog
            // edits the same object whose options DoWorkRun passes to the next run.
            if (m_pDataInfo == null) m_pDataInfo = new ValveCriticalityInfo();
            if (m_pDataInfo.BreakConsequenceOption == null) m_pDataInfo.BreakConsequenceOption = new CyneTra.Core.Water.OptionBreakConsequence();

            frmValveCriticalityOptions frm = new frmValveCriticalityOptions();
            if (!await frm.Init(m_pDataInfo.BreakConsequenceOption, m_pRegInfo, cmbCustomer.Text, cmbLateral.Text)) return;
            frm.ShowDialog(this);
        }

      
    }
}
