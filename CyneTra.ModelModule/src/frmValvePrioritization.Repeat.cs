/*
 * Runs a WinForms dialog that ranks system valves by how many more customers are cut off when a
 * valve closed during a pipe isolation is passed back into a second isolation run. Init fills the
 * layer combos from the active map and then loads saved settings from the AssetRegInfo it is
 * given, while SaveData writes them back before btnRun_Click starts a progress form whose
 * BackgroundWorker runs DoWorkRun. DoWorkRun maps pipes and valves near closed valves to those
 * valves, builds a split pipe model, optionally limits it to selected pipes, and calls
 * GetValvePrioritizationInfo, which isolates each active pipe once as a base case and once more
 * for each valve that base case closed. For each valve the largest rise in distinct customers is
 * kept in m_pDataInfo, shown through the report form and exportable to GIS. On close, results from
 * a run in this session are offered for saving to the database.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;

using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Events;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data.Exceptions;

using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.AssetModule;
using CyneTra.Application;
using CyneTra.Core.Water;
using CyneTra.AssetModule.Utl;
using System.Windows.Controls.Primitives;
using System.Windows.Threading;
using CyneTra.Core.GraphTree;
using System.Net.Http.Headers;

namespace CyneTra.ModelModule
{    
    internal partial class frmValvePrioritization : Form
    {
        /// <summary>
        /// Settings object handed to Init. ReadDataAsync loads the controls from it, SaveData
        /// writes them back, and the valve lookups, export, report and menu handlers read layer and
        /// field names from it, so Init must run before any of those.
        /// </summary>
        AssetRegInfo m_pRegInfo = null;
        /// <summary>
        /// Latest prioritization result. Init sets it to the caller's value and DoWorkRun replaces
        /// it after a run. btnReport_Click refuses to run while it is null; btnExport_Click also
        /// refuses while it has no valve consequences.
        /// </summary>
        ValvePrioritizationInfo m_pDataInfo = null;
        /// <summary>
        /// True while Init loads the controls, so the combo SelectedIndexChanged handlers skip
        /// their field reloads. ReadDataAsync clears it at its end, and it stays true if
        /// ReadDataAsync returns early because the model is empty.
        /// </summary>
        bool m_bInit = false;

        /// <summary>
        /// Set only when a run produces a result. FormClosing asks about saving only when it is
        /// set, and Init clears it, so a result passed in through Init is not offered for saving.
        /// </summary>
        bool m_bDirty = false;

        /// <summary>
        /// Only builds the designer controls; callers must then await Init to fill them and bind
        /// the settings.
        /// </summary>
        public frmValvePrioritization()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Resets both flags and stores the inputs, fills all list controls, then lets
        /// ReadDataAsync apply the saved values on top. Its result is ReadDataAsync's, which is
        /// false when the model is empty.
        /// </summary>
        public async Task<bool> Init(AssetRegInfo pRegInfo, ValvePrioritizationInfo pDataInfo)
        {
            m_bInit = true;
            m_bDirty = false;
            m_pRegInfo = pRegInfo;
            m_pDataInfo = pDataInfo;

            // The closable-pipes list starts with an empty item so that nothing need be chosen,
            // followed by one item per selection file, named by the file name without extension;
            // files whose name comes out empty are skipped.
            cmbClosablePipes.Items.Clear();
            cmbClosablePipes.Items.Add("");
            string[] filePaths = AssetService.GetInstance().GetSelectionFiles();
            if (filePaths != null)
            {
                foreach (string filename in filePaths)
                {
                    string sName = Path.GetFileNameWithoutExtension(filename);
                    if (string.IsNullOrEmpty(sName)) continue;
                    cmbClosablePipes.Items.Add(sName);
                }
            }

            // The layer combos are filled and auto-selected first, so the saved layer names that
            // ReadDataAsync writes afterwards override these defaults.
            PopulateSystemValveLayerCombo();
            PopulateCustomerLayerCombo();
            PopulateLateralLayerCombo();
            return await ReadDataAsync();
        }

        /// <summary>
        /// Lists every feature layer of the active map, including layers nested in group layers,
        /// and preselects a likely valve layer. When several layers match, the last one wins,
        /// because each match overwrites SelectedIndex. Nothing is done without an active map view.
        /// </summary>
        private void PopulateSystemValveLayerCombo()
        {
            if (MapView.Active == null) return;
            IEnumerable<FeatureLayer> flayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();
            cmbSystemValve.Items.Clear();

            foreach (FeatureLayer flayer in flayers)
            {
                cmbSystemValve.Items.Add(flayer.Name);
                // Matches an upper-cased name equal to SYSTEM VALVES or SYSTEMVALVES, or
                // containing either phrase after the first character. For example, 'Main System
                // Valves' matches because IndexOf returns 5. 'System Valve Points' does not match,
                // because IndexOf returns 0 and the test is > 0.
                if (flayer.Name.ToUpper() == "SYSTEM VALVES" || flayer.Name.ToUpper() == "SYSTEMVALVES" || flayer.Name.ToUpper().IndexOf("SYSTEM VALVE") > 0 || flayer.Name.ToUpper().IndexOf("SYSTEMVALVE") > 0)
                {
                    // Changing SelectedIndex here raises cmbSystemValve_SelectedIndexChanged,
                    // which does nothing because m_bInit is already true.
                    cmbSystemValve.SelectedIndex = cmbSystemValve.Items.Count - 1;
                }
            }
        }

        /// <summary>
        /// Same scan for the customer layer. It matches names equal to METER or METERS,
        /// SERVICECONNECTION anywhere in the name (the test is &gt; -1, so a match at the start
        /// also counts), or CUSTOMER after the first character. The last match wins.
        /// </summary>
        private void PopulateCustomerLayerCombo()
        {
            if (MapView.Active == null) return;
            IEnumerable<FeatureLayer> flayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();
            cmbCustomer.Items.Clear();

            foreach (FeatureLayer flayer in flayers)
            {
                cmbCustomer.Items.Add(flayer.Name);
                if (flayer.Name.ToUpper() == "METER" || flayer.Name.ToUpper() == "METERS" || flayer.Name.ToUpper().IndexOf("SERVICECONNECTION") > -1 || flayer.Name.ToUpper().IndexOf("CUSTOMER") > 0)
                {
                    cmbCustomer.SelectedIndex = cmbCustomer.Items.Count - 1;
                }
            }
        }

        /// <summary>
        /// Offers only polyline feature layers, after a leading empty item so that no lateral layer
        /// has to be chosen. A layer named exactly LATERAL, in any case, is preselected.
        /// </summary>
        private void PopulateLateralLayerCombo()
        {
            if (MapView.Active == null) return;
            IEnumerable<FeatureLayer> flayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();
            cmbLateral.Items.Clear();
            cmbLateral.Items.Add("");
            foreach (FeatureLayer flayer in flayers)
            {
                if (flayer.ShapeType != esriGeometryType.esriGeometryPolyline) continue;
                cmbLateral.Items.Add(flayer.Name);
                if (flayer.Name.ToUpper() == "LATERAL")
                {
                    cmbLateral.SelectedIndex = cmbLateral.Items.Count - 1;
                }
            }
        }


        /// <summary>
        /// Copies the saved settings into the controls in dependency order. The valve layer name
        /// goes in before ResetValveLayerControls fills the ID-field list from that layer, and only
        /// then is the saved ID field selected. The customer layer is set likewise before
        /// ResetCustomerLayerControls fills the pipe ID field list.
        /// </summary>
        private async Task<bool> ReadDataAsync()
        {
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("The digital twin is empty.", CyneTra.Core.Common.MessageCategory.Warning);
                return false;
            }

            // Makes sure IsolationInfo exists, because btnJunctionReport_Click reads its
            // OutageTime and Duration without checking it.
            if (m_pRegInfo.IsolationInfo == null) m_pRegInfo.IsolationInfo = new IsolationInfo();
            cmbSystemValve.Text = m_pRegInfo.IsolationValveLayer;
            cmbClosablePipes.Text = m_pRegInfo.IsolationClosablePipes;
            txtWhereClause.Text = m_pRegInfo.IsolationValveWhereClause;
            txtCloseValveClause.Text = m_pRegInfo.IsolationClosedValveClause;
            await ResetValveLayerControls();
            WinControl.SelectComboItem(cmbValveIDFld, m_pRegInfo.IsolationValveIDFld);

            // Any method other than ByLateral or ByPipeIDField falls back to the search-distance
            // option, which matches the ByDistance value SaveData writes when neither of those
            // options is checked. Checking a radio button raises its CheckedChanged handler, and
            // SetControlStatus then enables the matching input.
            if (m_pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.ByLateral)
                optLateral.Checked = true;
            else if (m_pRegInfo.IsolationCustomerSelectMethod == CustomerSelectMethod.ByPipeIDField)
                optPipeIDField.Checked = true;
            else
                optSearchDistance.Checked = true;

            cmbCustomer.Text = m_pRegInfo.IsolationCustomerLayer;
            await ResetCustomerLayerControls();
            cmbLateral.Text = m_pRegInfo.IsolationLateralLayer;
            // The stored distance is shown through ToString. SaveData parses it back with Str2Dbl,
            // passing 0.0 as the fallback argument.
            txtDistance.Text = m_pRegInfo.IsolationCustomerSearchDistance.ToString();
            cmbPipeIDField.Text = m_pRegInfo.IsolationPipeIDField;

            // The selection check box is enabled and pre-checked only when pipes are selected, and
            // its caption then shows the count. For example, 12 selected pipes give 'Apply to
            // selected pipes only (12 selected).'.
            int nCount = (int)await AssetModule.AssetModule.GetSelectionCount(AssetIDType.Pipe);
            chkSelection.Checked = (nCount > 0);
            chkSelection.Enabled = (nCount > 0);
            if (nCount > 0)
            {
                chkSelection.Text = "Apply to selected pipes only (" + nCount.ToString() + " selected).";
            }

            // Cleared only after every control is loaded, so combo events raised during loading do
            // not trigger a second field reload.
            m_bInit = false;
            return true;

        }


        /// <summary>
        /// Refills the pipe ID field list with the string-typed fields of the layer named in
        /// cmbCustomer, looking the layer up by name including group layers. The list is cleared
        /// first. It stays empty when the name is empty, the layer is not found or its fields
        /// cannot be read; otherwise it begins with an empty item.
        /// </summary>
        private async Task ResetCustomerLayerControls()
        {
            if (MapView.Active == null) return;
            cmbPipeIDField.Items.Clear();
            string sLayer = cmbCustomer.Text;
            if (string.IsNullOrEmpty(sLayer)) return;
            FeatureLayer featurelayer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (featurelayer == null) return;
            List<string> oAssetField = new List<string>();

            IReadOnlyList<ArcGIS.Core.Data.Field> oList = await LayerWrapper.GetFields(featurelayer);
            if (oList == null) return;
            cmbPipeIDField.Items.Add("");
            foreach (ArcGIS.Core.Data.Field fld in oList)
            {
                if (fld.FieldType == FieldType.String)
                    cmbPipeIDField.Items.Add(fld.Name);
            }

        }

        /// <summary>
        /// Mirrors ReadDataAsync, copying every control value back into m_pRegInfo. It always
        /// returns true, so the check in btnRun_Click never stops a run.
        /// </summary>
        private bool SaveData()
        {
            m_pRegInfo.IsolationValveLayer = cmbSystemValve.Text;
            m_pRegInfo.IsolationValveWhereClause = txtWhereClause.Text;
            m_pRegInfo.IsolationClosablePipes = cmbClosablePipes.Text;
            m_pRegInfo.IsolationValveIDFld = cmbValveIDFld.Text;
            m_pRegInfo.IsolationClosedValveClause = txtCloseValveClause.Text;

            if (optLateral.Checked)
                m_pRegInfo.IsolationCustomerSelectMethod = CustomerSelectMethod.ByLateral;
            else if (optPipeIDField.Checked)
                m_pRegInfo.IsolationCustomerSelectMethod = CustomerSelectMethod.ByPipeIDField;
            else
                m_pRegInfo.IsolationCustomerSelectMethod = CustomerSelectMethod.ByDistance;

            m_pRegInfo.IsolationCustomerLayer = cmbCustomer.Text;
            m_pRegInfo.IsolationLateralLayer = cmbLateral.Text;
            // For example, '25' is stored as 25.0. Text that does not parse is handed to Str2Dbl
            // with 0.0 as its fallback.
            m_pRegInfo.IsolationCustomerSearchDistance = StringHandling.Str2Dbl(txtDistance.Text, 0.0);
            m_pRegInfo.IsolationPipeIDField = cmbPipeIDField.Text;

            return true;
        }


        /// <summary>
        /// Saves the settings, then hands the computation to a progress form: DoWorkRun is attached
        /// to its BackgroundWorker, the status object is published on ModelService, and the form is
        /// shown modelessly. If frm.Init returns false, no run starts.
        /// </summary>
        private async void btnRun_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;

            ProgressStatusInfo pProgressInfo = new ProgressStatusInfo("Valve Prioritization Run Status");

            frmCreateProgressStatus frm = new frmCreateProgressStatus();
            frm.AutoClose = true;
            frm.BackgroundWorker.DoWork += DoWorkRun;

            if (!frm.Init(pProgressInfo, true)) return;
            ModelService.GetInstance().ProgressStatusInfo = pProgressInfo;
            frm.Show();
        }

        /// <summary>
        /// Widens selected pipe IDs so that pieces carrying _PART2 and _PART3 suffixes also pass
        /// the selection filter. For example, ['P1'] becomes {P1, P1_PART2, P1_PART3}. Null or
        /// empty input returns null, which GetValvePrioritizationInfo treats as no filter.
        /// </summary>
        private HashSet<string> AddSplitedPipes(List<string> pList)
        {
            if (pList == null || pList.Count < 1) return null;
            HashSet<string> pSet = new HashSet<string>();
            foreach (string sPipe in pList)
            {
                if (!pSet.Contains(sPipe)) pSet.Add(sPipe);
                if (!pSet.Contains(sPipe + "_PART2")) pSet.Add(sPipe + "_PART2");
                if (!pSet.Contains(sPipe + "_PART3")) pSet.Add(sPipe + "_PART3");
            }
            return pSet;
        }
        
        /// <summary>
        /// Runs as the progress form's DoWork. It blocks on each async helper by polling Wait(100)
        /// while calling Application.DoEvents, so the steps run strictly in order: closed-valve
        /// mapping, pipe splitting, the optional selection filter, the consequence pass, and
        /// finally the report on the WPF dispatcher.
        /// </summary>
        private void DoWorkRun(object sender, DoWorkEventArgs e)
        {
            WaterModelInfo pWaterModelInfo = ModelService.GetInstance().ModelInfo;
            if (pWaterModelInfo == null || pWaterModelInfo.Pipes == null || pWaterModelInfo.Pipes.Count < 1)
            {
                ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.Warning);
                return;
            }

            // This method reads the closed-valve clause and EditValveLatDist from AssetService's
            // AssetRegInfo, whereas the GetValvePipeInfos helpers read the valve layer and ID
            // field from m_pRegInfo.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            // The selection is applied only when the box was enabled at load, meaning some pipes
            // were selected then, and it is still checked.
            bool bApplySelection = chkSelection.Enabled && chkSelection.Checked;
            BackgroundWorker worker = sender as BackgroundWorker;

            // Maps a pipe or valve asset ID to the ID of the closed valve whose buffer touched it.
            // The map stays empty when no closed-valve clause is set, and IsolateBrokenPipe
            // receives it in either case.
            Dictionary<string, string> pZoneValvePipe = new Dictionary<string, string>();

            if (!string.IsNullOrEmpty(pRegInfo.IsolationClosedValveClause))
            {
                Dictionary<string, Pipe> pPipeDict = pWaterModelInfo.GetPipeDictionary();

                // Passing a null worker keeps this lookup from reporting progress or checking for
                // cancellation. Only valves that satisfy the closed-valve clause are buffered, by
                // EditValveLatDist, and the IDs found are matched against the model's pipe
                // dictionary.
                var pResult = GetValvePipeInfos((BackgroundWorker)null, e, pPipeDict,
                   pRegInfo.EditValveLatDist, pRegInfo.IsolationClosedValveClause);
                while (!pResult.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                List<ValvePipeInfo>  pClosedValvePipeList = pResult.Result;

                if (pClosedValvePipeList != null &&  pClosedValvePipeList.Count>0)
                {
                    foreach (ValvePipeInfo pVavleInfo in pClosedValvePipeList)
                    {
                        if (pVavleInfo.ClosedPipes == null ||  pVavleInfo.ClosedPipes.Count < 1) continue;
                        foreach(string sPipe in pVavleInfo.ClosedPipes)
                        {
                            if (string.IsNullOrEmpty(sPipe)) continue;
                            // A pipe touched by several closed valves keeps the valve that was
                            // written last.
                            pZoneValvePipe[sPipe] = pVavleInfo.AssetID;
                        }
                    }
                }

                Dictionary<string, Valve> pValveDict = pWaterModelInfo.GetValveDictionary();

                // The second overload collects features of the layer that LayerMappingInfo(4)
                // names around the same closed valves and matches them against the model's valve
                // dictionary. Results are merged into the same map, and later writes win.
                var pResultValve = GetValvePipeInfos((BackgroundWorker)null, e, pValveDict,
                   pRegInfo.EditValveLatDist, pRegInfo.IsolationClosedValveClause);
                while (!pResultValve.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                pClosedValvePipeList = pResultValve.Result;

                if (pClosedValvePipeList != null && pClosedValvePipeList.Count > 0)
                {
                    foreach (ValvePipeInfo pVavleInfo in pClosedValvePipeList)
                    {
                        if (pVavleInfo.ClosedPipes == null || pVavleInfo.ClosedPipes.Count < 1) continue;
                        foreach (string sPipe in pVavleInfo.ClosedPipes)
                        {
                            if (string.IsNullOrEmpty(sPipe)) continue;
                            pZoneValvePipe[sPipe] = pVavleInfo.AssetID;
                        }
                    }
                }
                
                // Clears the shared progress high-water mark, so later percentage checks compare
                // against zero again.
                frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = 0;
            }

            // pPipeCustomList is passed in empty. GetPondedAffectedCustomers later reads it as a
            // map from pipe ID to customer IDs. From here on, the model returned by
            // GetPipeSplitModel is the one evaluated, not the original.
            Dictionary<string, List<long>> pPipeCustomList = new Dictionary<string, List<long>>();
            var pSplitModelResult = IsolationUtl.GetPipeSplitModel(worker, e, pWaterModelInfo, bApplySelection, null, null, pPipeCustomList);
            while (!pSplitModelResult.Wait(100))
            {
                System.Windows.Forms.Application.DoEvents();
            }
            WaterModelInfo pModelInfo = pSplitModelResult.Result;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Could not split the pipes.", MessageCategory.Warning);
                return;
            }

            HashSet<string> pSelectedPipeSet = null;
            if (bApplySelection)
            {
                // Argument 5 is passed through to GetSelectionIDListAsync unchanged. The returned
                // IDs are widened with AddSplitedPipes. When nothing is returned, the set stays
                // null and every pipe is evaluated.
                var pSelectionResult = ModelWrapper.GetSelectionIDListAsync(5);
                while (!pSelectionResult.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                List<string> pList = pSelectionResult.Result;
                if (pList != null && pList.Count > 0)
                {
                    pSelectedPipeSet = AddSplitedPipes(pList);
                }
            }
            base.UseWaitCursor = true;
            // The worker is null here as well, so the consequence loop neither reports progress
            // nor checks for cancellation.
            var pValveConqResult = GetValvePrioritizationInfo(null, e, pSelectedPipeSet,
                pModelInfo, pZoneValvePipe, pPipeCustomList, pRegInfo.EditValveLatDist, pRegInfo.IsolationClosedValveClause);
            while (!pValveConqResult.Wait(100))
            {
                System.Windows.Forms.Application.DoEvents();
            }
            ValvePrioritizationInfo pVavleConqInfo = pValveConqResult.Result;
            if (pVavleConqInfo == null)
            {
                ServiceModule.ShowMsg("No valve consequence has been calculated.", MessageCategory.Warning);
                return;
            }
            base.UseWaitCursor = false;

            // Replacing the result and setting m_bDirty makes FormClosing offer to save this run.
            m_pDataInfo = pVavleConqInfo;
            m_bDirty = true;

            // Pushes the bar to 100 if no step reached it. ReportProgress throws when the worker
            // is not set to report progress, and that exception is swallowed here.
            if (worker != null && m_pDataInfo !=null )
            {
                if (frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached < 100)
                {
                    frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = 100;
                    try
                    {
                        worker.ReportProgress(100);
                    }
                    catch { }
                }
            }


            // The report dialog and the log entry run on the WPF application dispatcher through
            // Invoke, which waits until they return. The report is modal, so DoWorkRun finishes
            // only after the user closes it.
            System.Windows.Application.Current.Dispatcher.Invoke(() =>
            {
                btnReport_Click(null, null);

                Logger.AddLog(LogArea.ModelingEditor, LogAction.Cal, "Valve Replacement Prioritization", "", "Run Valve Replacement Prioritization.");
            });
           
        }

        /// <summary>
        /// For each valve in the isolation valve layer that matches sFilter, buffers its shape by
        /// rValveLatDistance and records the IDs of intersecting pipe-layer features that are keys
        /// of pPipeDict. Each failed precondition shows a message and returns null. A valve with a
        /// blank ID or an empty shape is skipped, and a valve with no matching pipes adds no entry.
        /// The method returns null when cancelled.
        /// </summary>
        private async Task<List<ValvePipeInfo>> GetValvePipeInfos(BackgroundWorker? worker, DoWorkEventArgs? e, Dictionary<string, Pipe>pPipeDict, 
            double rValveLatDistance = 0.1, string sFilter = "")
        {
            FeatureLayer pAssetLayer = AssetModule.AssetModule.GetPipeLayer();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate pipe layer.");
                return null;
            }

            string sPipeIDField = m_pRegInfo.GetPipeAssetIDField();
            if( string.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.");
                return null;
            }       
           
            int nPipeIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sPipeIDField);
            if (nPipeIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not locate pipe ID field.");
                return null;
            }

            string sValveLayer = m_pRegInfo.IsolationValveLayer;
            if (string.IsNullOrEmpty(sValveLayer))
            {
                ServiceModule.ShowMsg("Valve layer is empty.");
                return null;
            }
            
            FeatureLayer pValveLayer = LayerWrapper.GetFeatureLayer(sValveLayer);
            if (pValveLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate valve layer.");
                return null;
            }

            string sValveIDField = m_pRegInfo.IsolationValveIDFld;
            if (string.IsNullOrEmpty(sValveIDField))
            {
                ServiceModule.ShowMsg("Valve ID field is empty.");
                return null;
            }

            int nValveIDFld = await LayerWrapper.FindFieldAsync(pValveLayer, sValveIDField);
            if (nValveIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not locate valve ID field.");
                return null;
            }

            // Counting first rejects a layer or filter with no valves, showing a message and
            // returning null, and it also gives the denominator for the progress percentage.
            long nValveCount = await LayerWrapper.GetCount(pValveLayer,sFilter);
            if (nValveCount < 1)
            {
                ServiceModule.ShowMsg("There are no system valves in the valve layer.");
                return null;
            }

            RowCursor? pValveCursor = await LayerWrapper.Search(pValveLayer, sFilter);
            if (pValveCursor == null) return null;

            if (worker != null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.NumberToCompute = (int)(nValveCount);
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Obtaining valve information...";
            }

            int nCounter = 0;

            List<ValvePipeInfo> pValvePipeList = new List<ValvePipeInfo>();

            bool bCancel = false;
            // The cursor iteration, geometry and spatial search run inside QueuedTask.Run, the
            // ArcGIS Pro worker thread that these Core data and geometry calls are made on.
            await QueuedTask.Run(async () =>
            {
                while (pValveCursor.MoveNext())
                {
                    if (worker != null)
                    {
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            bCancel = true;
                            break;
                        }
                    }

                    // The percentage is computed before the counter is incremented, so the first
                    // valve reports 0. For example, valve 50 of 200 gives 100*49/200 = 24.
                    // Progress is reported only when it exceeds the shared high-water mark.
                    int percentComplete = (100 * nCounter) / (int)nValveCount;

                    if (worker != null)
                    {
                        if (percentComplete > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
                        {
                            frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = percentComplete;
                            worker.ReportProgress(percentComplete);
                        }
                    }

                    nCounter++;

                    Feature pValveFeature = (Feature)pValveCursor.Current;
                    string sValveID = StringHandling.DBObj2Str(pValveFeature[nValveIDFld]);

                    if (string.IsNullOrWhiteSpace(sValveID))
                    {
                        continue;
                    }

                    Geometry pGeo = pValveFeature.GetShape() as Geometry;
                    if (pGeo == null || pGeo.IsEmpty)
                    {
                        continue;
                    }

                    // The buffer turns the valve geometry into an area reaching rValveLatDistance
                    // outward, so pipes passing within that distance of the valve count as
                    // touching it.
                    Geometry pValveBuffer = ArcGIS.Core.Geometry.GeometryEngine.Instance.Buffer(pGeo, rValveLatDistance);
                    using RowCursor? pPipeCursor = await LayerWrapper.Search(pAssetLayer, pValveBuffer, SpatialRelationship.Intersects);
                    // The first MoveNext is tested before the entry is created, and the do-while
                    // then handles that row before advancing. A continue inside the do-while goes
                    // on to the MoveNext condition, so skipped rows do not stop the scan.
                    if (pPipeCursor != null && (pPipeCursor.MoveNext()))
                    {
                        ValvePipeInfo pVlvPipe = new ValvePipeInfo();
                        pVlvPipe.AssetID = sValveID;
                        pVlvPipe.ClosedPipes = new List<string>();
                        do
                        {
                            var pRow = pPipeCursor.Current;
                            if (pRow == null) continue;
                            string sPipeID = StringHandling.DBObj2Str(pRow[nPipeIDFld]);
                            if (string.IsNullOrWhiteSpace(sPipeID))
                            {
                                continue;
                            }

                            // Only IDs that are keys of the model dictionary are kept, so GIS
                            // features that are not in the model are ignored.
                            if (!pPipeDict.ContainsKey(sPipeID)) continue;

                            pVlvPipe.ClosedPipes.Add(sPipeID);

                        } while (pPipeCursor.MoveNext());

                        if (pVlvPipe.ClosedPipes.Count > 0)
                        {
                            pValvePipeList.Add(pVlvPipe);
                        }
                    }
                }
            });

            if (bCancel) return null;
            return pValvePipeList;
        }

        /// <summary>
        /// Same valve scan as the pipe overload, but the features gathered around each valve come
        /// from the layer and ID field given by LayerMappingInfo(4), and they are kept only when
        /// their ID is a key of the valve dictionary passed in.
        /// </summary>
        private async Task<List<ValvePipeInfo>> GetValvePipeInfos(BackgroundWorker? worker, DoWorkEventArgs? e, Dictionary<string, Valve> pPipeDict,
    double rValveLatDistance = 0.1, string sFilter = "")
        {
            // The mapped layer is read from AssetService's AssetRegInfo, while the isolation valve
            // layer and ID field come from m_pRegInfo, as in the pipe overload.
            AssetRegInfo? pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;

            string? sLayer = pRegInfo.LayerMappingInfo(4).LayerName;
            if (string.IsNullOrEmpty(sLayer))
            {
                ServiceModule.ShowMsg("Valve layer is empty.");
                return null;
            }

            FeatureLayer pAssetLayer = LayerWrapper.GetFeatureLayer(sLayer);
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate valve layer.");
                return null;
            }

            string sPipeIDField = pRegInfo.LayerMappingInfo(4).IDField;
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Valve ID field is empty.");
                return null;
            }

            int nPipeIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sPipeIDField);
            if (nPipeIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not locate valve ID field.");
                return null;
            }

            string sValveLayer = m_pRegInfo.IsolationValveLayer;
            if (string.IsNullOrEmpty(sValveLayer))
            {
                ServiceModule.ShowMsg("Valve layer is empty.");
                return null;
            }

            FeatureLayer pValveLayer = LayerWrapper.GetFeatureLayer(sValveLayer);
            if (pValveLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate valve layer.");
                return null;
            }

            string sValveIDField = m_pRegInfo.IsolationValveIDFld;
            if (string.IsNullOrEmpty(sValveIDField))
            {
                ServiceModule.ShowMsg("Valve ID field is empty.");
                return null;
            }

            int nValveIDFld = await LayerWrapper.FindFieldAsync(pValveLayer, sValveIDField);
            if (nValveIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not locate valve ID field.");
                return null;
            }

            long nValveCount = await LayerWrapper.GetCount(pValveLayer, sFilter);
            if (nValveCount < 1)
            {
                ServiceModule.ShowMsg("There are no system valves in the valve layer.");
                return null;
            }

            RowCursor? pValveCursor = await LayerWrapper.Search(pValveLayer, sFilter);
            if (pValveCursor == null) return null;

            if (worker != null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.NumberToCompute = (int)(nValveCount);
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Obtaining valve information...";
            }

            int nCounter = 0;

            List<ValvePipeInfo> pValvePipeList = new List<ValvePipeInfo>();

            bool bCancel = false;
            await QueuedTask.Run(async () =>
            {
                while (pValveCursor.MoveNext())
                {
                    if (worker != null)
                    {
                        if (worker.CancellationPending)
                        {
                            e.Cancel = true;
                            bCancel = true;
                            break;
                        }
                    }

                    // Same pre-increment percentage rule as the pipe overload, guarded by the same
                    // high-water mark.
                    int percentComplete = (100 * nCounter) / (int)nValveCount;

                    if (worker != null)
                    {
                        if (percentComplete > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
                        {
                            frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = percentComplete;
                            worker.ReportProgress(percentComplete);
                        }
                    }

                    nCounter++;

                    Feature pValveFeature = (Feature)pValveCursor.Current;
                    string sValveID = StringHandling.DBObj2Str(pValveFeature[nValveIDFld]);

                    if (string.IsNullOrWhiteSpace(sValveID))
                    {
                        continue;
                    }

                    Geometry pGeo = pValveFeature.GetShape() as Geometry;
                    if (pGeo == null || pGeo.IsEmpty)
                    {
                        continue;
                    }

                    Geometry pValveBuffer = ArcGIS.Core.Geometry.GeometryEngine.Instance.Buffer(pGeo, rValveLatDistance);
                    using RowCursor? pPipeCursor = await LayerWrapper.Search(pAssetLayer, pValveBuffer, SpatialRelationship.Intersects);
                    if (pPipeCursor != null && (pPipeCursor.MoveNext()))
                    {
                        ValvePipeInfo pVlvPipe = new ValvePipeInfo();
                        pVlvPipe.AssetID = sValveID;
                        pVlvPipe.ClosedPipes = new List<string>();
                        do
                        {
                            var pRow = pPipeCursor.Current;
                            if (pRow == null) continue;
                            string sPipeID = StringHandling.DBObj2Str(pRow[nPipeIDFld]);
                            if (string.IsNullOrWhiteSpace(sPipeID))
                            {
                                continue;
                            }

                            // Keys are checked against the valve dictionary, so ClosedPipes here
                            // holds only IDs of valves that exist in the model.
                            if (!pPipeDict.ContainsKey(sPipeID)) continue;

                            pVlvPipe.ClosedPipes.Add(sPipeID);

                        } while (pPipeCursor.MoveNext());

                        if (pVlvPipe.ClosedPipes.Count > 0)
                        {
                            pValvePipeList.Add(pVlvPipe);
                        }
                    }
                }
            });

            if (bCancel) return null;
            return pValvePipeList;
        }

        /// <summary>
        /// Counts distinct customer IDs over all pipes in pPipeSet, using the pipe-to-customers
        /// map. Pipes with no entry or an empty list add nothing, and a customer linked to two
        /// pipes counts once. For example, P1→{10,11} and P2→{11,12} give 3. A null set gives 0.
        /// </summary>
        private int GetPondedAffectedCustomers(HashSet<string>? pPipeSet, Dictionary<string, List<long>> pPipeCostomList)
        {
            if (pPipeSet == null) return 0;
            HashSet<long> customerIDSet = new HashSet<long>();
            int nCount = 0;
            foreach (string sPipeID in pPipeSet)
            {
                if (!pPipeCostomList.ContainsKey(sPipeID)) continue;
                List<long> pCustomerList = pPipeCostomList[sPipeID];
                if (pCustomerList == null || pCustomerList.Count < 1) continue;
                foreach (long id in pCustomerList)
                {
                    if (customerIDSet.Contains(id)) continue;
                    customerIDSet.Add(id);
                }
            }
            return customerIDSet.Count;
        }

        /// <summary>
        /// Reads the connected-customer count stored as text in the pipe's Description. An empty
        /// Description gives 0; any other text goes through Str2Int.
        /// </summary>
        private int GetPipeAffectedCustomers(Pipe pPipe)
        {
            if (pPipe == null) return 0;
            if (string.IsNullOrEmpty(pPipe.Description)) return 0;
            return StringHandling.Str2Int(pPipe.Description);
        }

        /// <summary>
        /// For every active pipe, optionally limited to pSelectedPipeSet, isolates the pipe once to
        /// find the valves that close and the distinct customers on the isolated pipes. It then
        /// repeats the isolation once per closed valve, passing that valve's ID as the last
        /// argument. The rise in customers over the base count is that valve's consequence for the
        /// pipe, and each valve keeps the pipe that gave its largest consequence. Returns null when
        /// there are no pipes, water sources or closable valves, when the graph cannot be built, or
        /// when the run is cancelled.
        /// </summary>
        private async Task<ValvePrioritizationInfo> GetValvePrioritizationInfo(BackgroundWorker? worker, DoWorkEventArgs? e, HashSet<string>? pSelectedPipeSet,
             WaterModelInfo pModelInfo, Dictionary<string, string> pZoneValvePipe, Dictionary<string, List<long>> pPipeCostomList, double rValveLatDistance = 0.1, string sClosedValveFilter = "")
        {

            if (pModelInfo.Pipes == null) return null;
            int nPipeCount = pModelInfo.Pipes.Count;

            if (nPipeCount < 1) return null;

            HashSet<string> pWaterSourceSet = pModelInfo.GetWaterSourceNodeSet();
            if (pWaterSourceSet == null || pWaterSourceSet.Count < 1) return null;

            Dictionary<string, string> pClosableValveDict = IsolationUtl.GetClosableValveNodeDict(pModelInfo);
            if (pClosableValveDict == null || pClosableValveDict.Count < 1) return null;

            // The graph map and its node dictionary are built once and reused by every
            // IsolateBrokenPipe call below.
            CyneTra.Core.GraphTree.Map? pGraphMap = CyneTra.Core.GraphTree.Map.BuildModelMap(pModelInfo);
            if (pGraphMap == null) return null;
            Dictionary<string, Node> pGraphNodeDict = pGraphMap.GetNodeDictionary();

            if (worker != null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = 0;
                frmCreateProgressStatus.GetInstance().StatusInfo.NumberToCompute = nPipeCount;
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Obtaining valve consequence information...";
            }

            Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary();

            ValvePrioritizationInfo pValvePrioInfo = new ValvePrioritizationInfo();
            pValvePrioInfo.ValveConsequences = new Dictionary<string, ValveConsequence>();
            pValvePrioInfo.PipeConsequences = new Dictionary<string, PipeConsequence>();

            int nCounter = 0;

            List<ValvePipeInfo> pValvePipeList = new List<ValvePipeInfo>();

            bool bCancel = false;
            foreach (Pipe pPipe in pModelInfo.Pipes)
            {
                if (worker != null)
                {
                    if (worker.CancellationPending)
                    {
                        e.Cancel = true;
                        bCancel = true;
                        break;
                    }
                }

                // Here the counter is incremented first, so the last pipe reports 100. For
                // example, pipe 3 of 8 gives 300/8 = 37.
                nCounter++;
                int percentComplete = (100 * nCounter) / nPipeCount;

                if (worker != null)
                {
                    if (percentComplete > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
                    {
                        frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = percentComplete;
                        worker.ReportProgress(percentComplete);
                    }
                }

                // Inactive pipes still advance the progress counter but are not evaluated.
                if (!pPipe.Active) continue;

                string sPipeID = StringHandling.DBObj2Str(pPipe.AssetId);
                if (string.IsNullOrWhiteSpace(sPipeID))
                {
                    continue;
                }
                // Split pieces pass the filter only because AddSplitedPipes added their suffixed
                // IDs.
                if (pSelectedPipeSet != null && !pSelectedPipeSet.Contains(sPipeID)) continue;

                // A repeated asset ID is evaluated only for the first pipe that carries it.
                if (pValvePrioInfo.PipeConsequences.ContainsKey(sPipeID)) continue;
                pValvePrioInfo.PipeConsequences[sPipeID] = new PipeConsequence();
                pValvePrioInfo.PipeConsequences[sPipeID].AssetID = sPipeID;
                // The pipe's own customer count comes from its Description and is separate from
                // the distinct-customer counts used for the valve consequences.
                pValvePrioInfo.PipeConsequences[sPipeID].ConnectedCustomers = GetPipeAffectedCustomers(pPipe);

                HashSet<string> pClosedValveset = new HashSet<string>();
                // The base isolation passes an empty valve ID and fills pClosedValveset with the
                // valves it closes. If it isolates no pipes, the PipeConsequence added above stays
                // but no valve is scored for this pipe.
                HashSet<string> pIsolatePipeSet = IsolationUtl.IsolateBrokenPipe(pPipe, pGraphMap, pGraphNodeDict, pClosedValveset, pWaterSourceSet, pClosableValveDict, pZoneValvePipe, "");
                if (pIsolatePipeSet == null || pIsolatePipeSet.Count < 1) continue;

                if (pClosedValveset.Count > 0)
                {
                    // The base count of distinct customers is computed once per pipe and compared
                    // with each valve's re-run.
                    int nPondAffected = GetPondedAffectedCustomers(pIsolatePipeSet, pPipeCostomList);
                    foreach (string sValveID in pClosedValveset)
                    {
                        List<string> pExtraValveList = new List<string>();
                        
                        PipeConsequence pPipeConseqInfo = new PipeConsequence();
                        pPipeConseqInfo.AssetID = sPipeID;                       

                        HashSet<string> pNewClosedValveset = new HashSet<string>();
                        // Re-isolates the same pipe with sValveID as the last argument. The
                        // isolated set is counted the same way as the base case, so the two counts
                        // can be compared directly.
                        HashSet<string> pNewIsolatedPipeSet = IsolationUtl.IsolateBrokenPipe(pPipe, pGraphMap, pGraphNodeDict, pNewClosedValveset, pWaterSourceSet, pClosableValveDict, pZoneValvePipe, sValveID);
                        int nMaxAffected = GetPondedAffectedCustomers(pNewIsolatedPipeSet, pPipeCostomList);
                        // The consequence is the increase over the base count, floored at 0. For
                        // example, 40 customers in the base isolation and 65 in the re-run give
                        // 25; 65 in the base and 40 in the re-run give 0.
                        int nConseq = nMaxAffected - nPondAffected;
                        if (nConseq < 0) nConseq = 0;

                        // Only a strictly larger consequence replaces an existing entry, so on a
                        // tie the pipe that came earlier in model order stays. AffectedCustomers
                        // and ClosedPipe are replaced together with it.
                        if (pValvePrioInfo.ValveConsequences.ContainsKey(sValveID))
                        {
                            if (pValvePrioInfo.ValveConsequences[sValveID].Consequence < nConseq)
                            {
                                pValvePrioInfo.ValveConsequences[sValveID].AffectedCustomers = nPondAffected;
                                pValvePrioInfo.ValveConsequences[sValveID].Consequence = nConseq;
                                pValvePrioInfo.ValveConsequences[sValveID].ClosedPipe = sPipeID;
                            }
                        }
                        else
                        {
                            // A valve gets an entry the first time any pipe closes it, even when
                            // its consequence is 0.
                            pValvePrioInfo.ValveConsequences[sValveID] = new ValveConsequence();
                            // The dictionary key keeps the full ID, while the stored AssetID has
                            // every 'ATVALVE_' removed; for example, 'ATVALVE_V12' becomes 'V12'.
                            // Export matches on this stored value.
                            pValvePrioInfo.ValveConsequences[sValveID].AssetID = sValveID.Replace("ATVALVE_", ""); 
                            pValvePrioInfo.ValveConsequences[sValveID].AffectedCustomers = nPondAffected;
                            pValvePrioInfo.ValveConsequences[sValveID].Consequence = nConseq;
                            pValvePrioInfo.ValveConsequences[sValveID].ClosedPipe = sPipeID;
                        }
                    }
                }
            }

            // Cancellation discards all partial results.
            if (bCancel) return null;

            return pValvePrioInfo;
        }

        private void btnClear_Click(object sender, EventArgs e)
        {

        }        

        
        private void btnTankReport_Click(object sender, EventArgs e)
        {
            ModelModule.RangeReport(1);
        }

        /// <summary>
        /// Converts the stored outage time to hours, adds the duration and turns the total into a
        /// model time-step index. For example, an outage at 6 h with Duration 4 looks up the step
        /// for hour 10. A negative index stops here with a message. Otherwise the step is made
        /// active, only water category index 5 is left visible, and the twin editor opens.
        /// </summary>
        private void btnJunctionReport_Click(object sender, EventArgs e)
        {
            double rTime = ModelUtl.GetHours(m_pRegInfo.IsolationInfo.OutageTime);
            int nTimeStep = ModelWrapper.GetTimeIndex(rTime + m_pRegInfo.IsolationInfo.Duration);
            if (nTimeStep < 0)
            {
                ServiceModule.ShowMsg("Outage time index is out of range.");
                return;
            }
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            if (DocWinData.Instance != null)
            {
                DocWinData.Instance.SetActiveTimeStep(nTimeStep);
                for (int i = 0; i < pRegInfo.WaterCategaryVisible.Length; i++)
                {
                    pRegInfo.WaterCategaryVisible[i] = false;
                }
                pRegInfo.WaterCategaryVisible[5] = true;
                ModelModule.TwinEditor(0);
            }
        }

        private void btnSummary_Click(object sender, EventArgs e)
        {
        }

        /// <summary>
        /// Exports the valve consequences keyed by their AssetID property. The first export creates
        /// GISExportSettings that default to the isolation valve layer and ID field; the settings
        /// object is kept on m_pDataInfo, so later exports reuse it.
        /// </summary>
        private async void btnExport_Click(object sender, EventArgs e)
        {
            if (m_pDataInfo == null || m_pDataInfo.ValveConsequences == null || m_pDataInfo.ValveConsequences.Count < 1)
            {
                ServiceModule.ShowMsg("Results of valve replacement prioritization are empty.");
                return;
            }

            List<ValveConsequence> pDataList = m_pDataInfo.GetValveConsequenceList();
            if (m_pDataInfo.GISExportSettings == null)
            {
                m_pDataInfo.GISExportSettings = new GISExportSettings();
                m_pDataInfo.GISExportSettings.Table = m_pRegInfo.IsolationValveLayer;
                m_pDataInfo.GISExportSettings.IDField = m_pRegInfo.IsolationValveIDFld;
            }

            frmExportToGIS frm = new frmExportToGIS();
            if (!await frm.Init(pDataList, "AssetID", m_pDataInfo.GISExportSettings)) return;

            frm.ShowDialog(this);
        }

        /// <summary>
        /// Calls SelectAffectedCustomersAsync for the pipe IDs, makes the configured customer layer
        /// the selected layer in the map contents, and runs the Pro 'open table' command. The pipe
        /// layer is used when no customer layer is configured.
        /// </summary>
        private async Task OpenCustomerTable(List<string>? pPipeIDList)
        {

            List<long>? pList = await AssetModule.AssetModule.SelectAffectedCustomersAsync(pPipeIDList);

            FeatureLayer pCustomerLayer;
            if (!string.IsNullOrEmpty((m_pRegInfo.IsolationCustomerLayer)))
            {
                pCustomerLayer = LayerWrapper.GetFeatureLayer(m_pRegInfo.IsolationCustomerLayer);
            }
            else
            {
                pCustomerLayer = AssetModule.AssetModule.GetPipeLayer();
            }
            if (pCustomerLayer == null) {
                ServiceModule.ShowMsg("Could not find customer layer.");
                return;
            }

            List<FeatureLayer> pLyrList = new List<FeatureLayer>();
            pLyrList.Add(pCustomerLayer);
            // SelectLayers makes this layer the target of the open-table command that follows.
            MapView.Active.SelectLayers(pLyrList.ToList());

            // The command is looked up by its Pro plug-in ID and run only when it reports that it
            // can execute. If it is missing or cannot run, nothing happens and no message is
            // shown.
            System.Windows.Input.ICommand openTableBtnCmd = FrameworkApplication.GetPlugInWrapper("esri_editing_table_openTablePaneButton", true) as System.Windows.Input.ICommand;
            if (openTableBtnCmd != null)
            {
                if (openTableBtnCmd.CanExecute(null))
                {
                    openTableBtnCmd.Execute(null);
                }
            }
        }

        /// <summary>
        /// Replaces the map selection with the isolated pipes stored in IsolationInfo and opens the
        /// customer table for them. The wait cursor spans both awaits.
        /// </summary>
        private async void mnuIsolated_Click(object sender, EventArgs e)
        {
            if (m_pRegInfo == null || m_pRegInfo.IsolationInfo == null) return;
            if (m_pRegInfo.IsolationInfo.IsolatedPipes == null || m_pRegInfo.IsolationInfo.IsolatedPipes.Count < 1)
            {
                ServiceModule.ShowMsg("Isolated pipes are empty.");
                return;
            }

            base.UseWaitCursor = true;
            GISTools.ClearSelection();
            await AssetModule.AssetModule.AddAssetListSelection(false, m_pRegInfo.IsolationInfo.IsolatedPipes, true);
            await OpenCustomerTable(m_pRegInfo.IsolationInfo.IsolatedPipes);
            base.UseWaitCursor = false;
        }

        /// <summary>
        /// Same flow as mnuIsolated_Click, using the pipes that GetDisruptedPipes returns.
        /// </summary>
        private async void mnuServiceInterrupted_Click(object sender, EventArgs e)
        {
            if (m_pRegInfo == null || m_pRegInfo.IsolationInfo == null) return;

            List<string> pPipeList = m_pRegInfo.IsolationInfo.GetDisruptedPipes();
            if (pPipeList == null || pPipeList.Count < 1)
            {
                ServiceModule.ShowMsg("Service disrupted pipes are empty.");
                return;
            }

            base.UseWaitCursor = true;
            GISTools.ClearSelection();
            await AssetModule.AssetModule.AddAssetListSelection(false, pPipeList, true);
            await OpenCustomerTable(pPipeList);
            base.UseWaitCursor = false;
        }
        
        /// <summary>
        /// Same flow, with true passed to GetDisruptedPipes.
        /// </summary>
        private async void mnuLowPressure_Click(object sender, EventArgs e)
        {
            if (m_pRegInfo == null || m_pRegInfo.IsolationInfo == null) return;

            List<string> pPipeList = m_pRegInfo.IsolationInfo.GetDisruptedPipes(true);
            if (pPipeList == null || pPipeList.Count < 1)
            {
                ServiceModule.ShowMsg("Low pressure pipes are empty.");
                return;
            }

            base.UseWaitCursor = true;
            GISTools.ClearSelection();
            await AssetModule.AssetModule.AddAssetListSelection(false, pPipeList, true);
            await OpenCustomerTable(pPipeList);
            base.UseWaitCursor = false;
        }

        /// <summary>
        /// Adds the disrupted pipes to the selection, clearing it first when asked, then stores the
        /// number of customer IDs returned for them in IsolationInfo.IsolatedCustomers. A null
        /// customer list leaves that count unchanged.
        /// </summary>
        private async void HighlightIsolationResults(bool bClearSelection)
        {
            if (m_pRegInfo == null || m_pRegInfo.IsolationInfo == null) return;

            List<string> pPipeList = m_pRegInfo.IsolationInfo.GetDisruptedPipes();
            if (pPipeList == null || pPipeList.Count < 1) return;

            if (bClearSelection) GISTools.ClearSelection();
            await AssetModule.AssetModule.AddAssetListSelection(false, pPipeList, true);

            List<long>? pCustomerList = await AssetModule.AssetModule.SelectAffectedCustomersAsync(pPipeList);
            if (pCustomerList != null) m_pRegInfo.IsolationInfo.IsolatedCustomers = pCustomerList.Count;
        }

        /// <summary>
        /// Clears the map selection on QueuedTask and does nothing when there is no active map.
        /// </summary>
        private async void btnClearSelection_Click(object sender, EventArgs e)
        {
            await QueuedTask.Run(() =>
            {
                if (MapView.Active?.Map != null)
                {
                    MapView.Active.Map.SetSelection(null);
                }
            });
        }



        /// <summary>
        /// DoWorkRun also calls this with null arguments after a run, which works because sender
        /// and e are never read. The report form opens modally, owned by this form.
        /// </summary>
        private void btnReport_Click(object sender, EventArgs e)
        {
            if (m_pDataInfo == null)
            {
                ServiceModule.ShowMsg("Results of valve replacement prioritization are empty.");
                return;
            }

            frmValvePrioritizationReport frm = new frmValvePrioritizationReport();
            if (!frm.Init(m_pDataInfo)) return;
            frm.ShowDialog(this);
        }

        /// <summary>
        /// Reloads the pipe ID field list for the newly chosen customer layer. During Init this is
        /// skipped, because ReadDataAsync calls the reload itself after setting the saved layer.
        /// </summary>
        private async void cmbCustomer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            await ResetCustomerLayerControls();
        }

        /// <summary>
        /// Enables each input only while its radio option is checked, so only the input for the
        /// chosen customer-matching method is editable; the closable-pipes combo follows its own
        /// option.
        /// </summary>
        private void SetControlStatus()
        {
            cmbClosablePipes.Enabled = optClosablePipes.Checked;
            txtDistance.Enabled = optSearchDistance.Checked;
            cmbLateral.Enabled = optLateral.Checked;
            cmbPipeIDField.Enabled = optPipeIDField.Checked;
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
        /// Mirrors ResetCustomerLayerControls for the system valve layer. The ID-field list holds
        /// an empty item plus the layer's string fields, so only a string field can be picked from
        /// the list.
        /// </summary>
        private async Task ResetValveLayerControls()
        {
            if (MapView.Active == null) return;
            cmbValveIDFld.Items.Clear();
            string sLayer = cmbSystemValve.Text;
            if (string.IsNullOrEmpty(sLayer)) return;
            FeatureLayer featurelayer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (featurelayer == null) return;
            List<string> oAssetField = new List<string>();

            IReadOnlyList<ArcGIS.Core.Data.Field> oList = await LayerWrapper.GetFields(featurelayer);
            if (oList == null) return;
            cmbValveIDFld.Items.Add("");
            foreach (ArcGIS.Core.Data.Field fld in oList)
            {
                if (fld.FieldType == FieldType.String)
                    cmbValveIDFld.Items.Add(fld.Name);
            }
        }

        /// <summary>
        /// Errors from the field reload are shown as a warning rather than left to escape the async
        /// void handler, where they would be rethrown on the UI thread's context.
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
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }
        }

        /// <summary>
        /// Offers to save only results from a run in this session. Yes saves them to the database
        /// and closes the form, No closes without saving, and Cancel keeps the form open.
        /// </summary>
        private void frmValvePrioritization_FormClosing(object sender, FormClosingEventArgs e)
        {
            if (m_bDirty && m_pDataInfo != null)
            {
                DialogResult pDlg = System.Windows.Forms.MessageBox.Show("Do you want to save Valve Replacement Prioritization results to DB?",
                                                                "Valve Replacement Prioritization",
                                                                System.Windows.Forms.MessageBoxButtons.YesNoCancel);
                if (pDlg == DialogResult.Yes)
                {
                    AssetService.GetInstance().SaveValvePrioritizationInfoToDB(m_pDataInfo);
                }
                else if (pDlg == DialogResult.Cancel)
                {
                    e.Cancel = true;
                }
            }
        }
    }
}
