/*
 * Lets the user configure and run a pipe or valve criticality analysis on the loaded water model,
 * then clear or view its results. Init fills the selection, time and valve-layer combos and calls
 * ReadData, which copies the model's OptionBreakConsequence settings and the AssetRegInfo target
 * choices into the controls. Run calls SaveData to write the controls back, then starts DoWorkRun
 * on a progress form's BackgroundWorker. For the valve target, DoWorkRun first calls
 * GetValvePipeInfos to build, for each valve, the list of model pipes its buffer touches. m_bInit
 * is shared state that stops the valve-layer combo handler from rebuilding the ID-field list while
 * ReadData is still filling the controls.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using System.Threading.Tasks;
using CyneTra.Core.Info;
using CyneTra.AssetModule;
using CyneTra.Application;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using Path = System.IO.Path;
using ArcGIS.Desktop.Mapping.Events;
using ArcGIS.Desktop.Mapping;
using System.Collections;

namespace CyneTra.ModelModule
{
    internal partial class frmResilence : Form
    {
        /// <summary>
        /// Target settings read in ReadData and written in SaveData; GetValvePipeInfos also reads
        /// the valve layer and ID field from it.
        /// </summary>
        AssetRegInfo m_pAssetRegInfo = null;
        /// <summary>
        /// True from the start of Init until ReadData finishes. While it is set,
        /// cmbSystemValve_SelectedIndexChanged returns at once, so selecting a layer during loading
        /// does not rebuild cmbValveIDFld before ReadData does it in order.
        /// </summary>
        bool m_bInit = false;

        public frmResilence()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Must be called before the form is shown. It returns false when ReadData finds no model
        /// loaded.
        /// </summary>
        public async Task<bool> Init(AssetRegInfo pAssetRegInfo)
        {
            // Set first so the combo selections made below do not trigger the valve-layer handler.
            m_bInit = true;

            m_pAssetRegInfo = pAssetRegInfo;

            cmbSelection.Items.Clear();
            // Selection files are listed by file name without extension, so "Mains.sel" shows as
            // "Mains"; entries whose name comes out empty are skipped.
            string[] filePaths = AssetService.GetInstance().GetSelectionFiles();
            if (filePaths != null)
            {
                foreach (string filePath in filePaths)
                {
                    string sName = Path.GetFileNameWithoutExtension(filePath);
                    if (String.IsNullOrEmpty(sName)) continue;
                    cmbSelection.Items.Add(sName);
                }
            }

            ModelWrapper.PopulateTimeCombo(cmbTime, true);

            // Fill the valve-layer combo before ReadData so its stored layer name can be matched
            // to an item.
            PopulateSystemValveLayerCombo();
            return await ReadData();
        }

        /// <summary>
        /// Lists every feature layer in the active map, nested layers included, and preselects one
        /// whose name looks like a system valve layer. Nothing happens when no map view is active.
        /// </summary>
        private void PopulateSystemValveLayerCombo()
        {
            if (MapView.Active == null) return;

            IEnumerable<FeatureLayer> pFeatureLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();

            cmbSystemValve.Items.Clear();
            foreach (FeatureLayer pFeatLayer in pFeatureLayers)
            {
                // The index is set after each Add, so when several layers match, the last matching
                // one in map order ends up selected.
                cmbSystemValve.Items.Add(pFeatLayer.Name);
                if (pFeatLayer.Name.ToUpper() == "SYSTEM VALVES" || pFeatLayer.Name.ToUpper() == "SYSTEMVALVES" ||
                    pFeatLayer.Name.ToUpper().IndexOf("SYSTEM VALVE") > 0 || pFeatLayer.Name.ToUpper().IndexOf("SYSTEMVALVE") > 0)
                    cmbSystemValve.SelectedIndex = cmbSystemValve.Items.Count - 1;
            }
        }

        /// <summary>
        /// Copies saved settings into the controls. It creates OptionBreakConsequence when missing,
        /// which SaveData depends on because it writes to that object without checking for null.
        /// </summary>
        private async Task<bool> ReadData()
        {
            CyneTra.Core.Water.WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("The digital twin is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return false;
            }

            if (pModelInfo.OptionBreakConsequence == null)
                pModelInfo.OptionBreakConsequence = new CyneTra.Core.Water.OptionBreakConsequence();

            // With no saved time, the first time entry is chosen; otherwise the saved text is
            // placed in the combo as it stands.
            if (String.IsNullOrEmpty(pModelInfo.OptionBreakConsequence.Time))
            {
                if (cmbTime.Items.Count > 0)
                    cmbTime.SelectedIndex = 0;
            }
            else
            {
                cmbTime.Text = pModelInfo.OptionBreakConsequence.Time;
            }

            txtMinPressure.Text = pModelInfo.OptionBreakConsequence.MinPressure.ToString();
            txtMaxVelcity.Text = pModelInfo.OptionBreakConsequence.MaxVelocoty.ToString();
            txtMaxHeadloss.Text = pModelInfo.OptionBreakConsequence.MinUnitHeadloss.ToString();
            txtConsumed.Text = pModelInfo.OptionBreakConsequence.DemandPerCapital.ToString();

            chkComputeIdle.Checked = pModelInfo.OptionBreakConsequence.ComputeIdle;

            // Flow units ordered before LPS get US customary labels and the rest get metric
            // labels. Only the label text changes; the stored numbers are shown unconverted.
            if (pModelInfo.OptionHydraulic.FlowUnit < CyneTra.Core.Water.FlowUnit.LPS)
            {
                lblVelocityUnit.Text = "ft/s";
                lblHeadlossUnit.Text = "ft/1000ft";
                lblVolUnit.Text = "gal/capita/day";
            }
            else
            {
                lblVelocityUnit.Text = "m/s";
                lblHeadlossUnit.Text = "m/1000m";
                lblVolUnit.Text = "l/capita/day";
            }
            lblPressureUnit.Text = pModelInfo.OptionHydraulic.PressureUnit.ToString();

            // Any target other than the two checked here, ALL_PIPES included, selects the
            // all-pipes option.
            if (m_pAssetRegInfo.RunBreakTarget == CyneTra.Core.Water.ResilienceTarget.PIPES_IN_SELECTION)
            {
                optSavedSelection.Checked = true;
            }
            else if (m_pAssetRegInfo.RunBreakTarget == CyneTra.Core.Water.ResilienceTarget.MANY_PIPES_IN_ISOLATION_VALVE)
            {
                optValve.Checked = true;
            }
            else
            {
                optFullNetwork.Checked = true;
            }
            // Items are matched by their text, with an empty string as the third argument.
            WinControl.SelectComboItem(cmbSelection, m_pAssetRegInfo.RunBreakSelectionID, "");
            WinControl.SelectComboItem(cmbSystemValve, m_pAssetRegInfo.RunBreakValveLayer, "");
            // The ID-field list depends on the selected valve layer, so it is rebuilt here before
            // the saved ID field is selected; reversing these two steps would leave nothing to
            // select.
            await ResetValveLayerControls();
            WinControl.SelectComboItem(cmbValveIDFld, m_pAssetRegInfo.RunBreakValveIDFld, "");

            m_bInit = false;
            return true;
        }

        /// <summary>
        /// Rebuilds cmbValveIDFld from the layer named in cmbSystemValve. The list is cleared
        /// first, so an empty layer name or a layer that cannot be found leaves it empty.
        /// </summary>
        private async Task ResetValveLayerControls()
        {
            if (MapView.Active == null) return;

            cmbValveIDFld.Items.Clear();

            string sLayer = cmbSystemValve.Text;
            if (String.IsNullOrEmpty(sLayer)) return;

            // Only the first feature layer found with that name is used.
            FeatureLayer pValveLayer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pValveLayer == null) return;

            List<string> oAssetField = new List<string>();
            IReadOnlyList<ArcGIS.Core.Data.Field> oList = await LayerWrapper.GetFields(pValveLayer);
            if (oList == null) return;

            // A blank first entry lets the user leave the ID field unset; after it, only
            // string-typed fields are offered.
            cmbValveIDFld.Items.Add("");
            foreach (ArcGIS.Core.Data.Field fld in oList)
            {
                if (fld.FieldType == ArcGIS.Core.Data.FieldType.String)
                    cmbValveIDFld.Items.Add(fld.Name);
            }
        }

        /// <summary>
        /// Writes the controls back into the model's OptionBreakConsequence and into
        /// m_pAssetRegInfo. Returns false only when no model is loaded.
        /// </summary>
        private bool SaveData()
        {
            CyneTra.Core.Water.WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("The digital twin is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return false;
            }

            pModelInfo.OptionBreakConsequence.Time = cmbTime.Text;

            // Text boxes are converted with 0 passed as the second argument to Str2Dbl, then
            // narrowed to float.
            pModelInfo.OptionBreakConsequence.MinPressure = (float)CyneTra.Core.Utl.StringHandling.Str2Dbl(txtMinPressure.Text, 0);
            pModelInfo.OptionBreakConsequence.MaxVelocoty = (float)CyneTra.Core.Utl.StringHandling.Str2Dbl(txtMaxVelcity.Text, 0);
            pModelInfo.OptionBreakConsequence.MinUnitHeadloss = (float)CyneTra.Core.Utl.StringHandling.Str2Dbl(txtMaxHeadloss.Text, 0);

            pModelInfo.OptionBreakConsequence.DemandPerCapital = (float)CyneTra.Core.Utl.StringHandling.Str2Dbl(txtConsumed.Text, 0);

            pModelInfo.OptionBreakConsequence.ComputeIdle = chkComputeIdle.Checked;

            // The target checked here is the one DoWorkRun and btnReport_Click later branch on.
            if (optSavedSelection.Checked)
            {
                m_pAssetRegInfo.RunBreakTarget = CyneTra.Core.Water.ResilienceTarget.PIPES_IN_SELECTION;
            }
            else if (optValve.Checked)
            {
                m_pAssetRegInfo.RunBreakTarget = CyneTra.Core.Water.ResilienceTarget.MANY_PIPES_IN_ISOLATION_VALVE;
            }
            else
            {
                m_pAssetRegInfo.RunBreakTarget = CyneTra.Core.Water.ResilienceTarget.ALL_PIPES;
            }

            // All three combo texts are saved whichever target is chosen, so the unused ones keep
            // their last values.
            m_pAssetRegInfo.RunBreakSelectionID = cmbSelection.Text;
            m_pAssetRegInfo.RunBreakValveLayer = cmbSystemValve.Text;
            m_pAssetRegInfo.RunBreakValveIDFld = cmbValveIDFld.Text;

            return true;
        }

        /// <summary>
        /// Saves the settings first so the background run sees the current values. The status
        /// object is published on ModelService before the form is shown because DoWorkRun reads it
        /// from there, and DoWorkRun sets it back to null when it ends.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;

            ProgressStatusInfo pStatusInfo = new ProgressStatusInfo("Risk and Resilence Run Status");
            frmCreateProgressStatus pProgressForm = new frmCreateProgressStatus();
            // The handler is attached before Init, which receives true as its second argument.
            pProgressForm.BackgroundWorker.DoWork += DoWorkRun;
            if (!pProgressForm.Init(pStatusInfo, true)) return;

            ModelService.GetInstance().ProgressStatusInfo = pStatusInfo;
            pProgressForm.Show();
        }

        /// <summary>
        /// Runs on the BackgroundWorker thread. It needs a model with at least one pipe. For the
        /// valve target, it first gathers which pipes each valve closes, then runs the water model
        /// with that list and the saved minimum pressure.
        /// </summary>
        private void DoWorkRun(object sender, DoWorkEventArgs e)
        {
            CyneTra.Core.Water.WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
            {
                ServiceModule.ShowMsg("The digital twin is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            BackgroundWorker worker = sender as BackgroundWorker;

            List<ValvePipeInfo> pValvePipeList = null;
            // The valve list is built only for the valve target and stays null for the pipe
            // targets.
            if (pRegInfo.RunBreakTarget == CyneTra.Core.Water.ResilienceTarget.MANY_PIPES_IN_ISOLATION_VALVE)
            {
                // The dictionary keys are pipe IDs. GetValvePipeInfos keeps only the pipes whose
                // IDs are present here.
                Dictionary<string, CyneTra.Core.Water.Pipe> pPipeDict = pModelInfo.GetPipeDictionary(false);

                // The async lookup is awaited by polling every 100 ms while pumping Windows Forms
                // messages, because this handler is synchronous.
                Task<List<ValvePipeInfo>> pResult = GetValvePipeInfos(worker, e, pPipeDict, pRegInfo.EditValveLatDist);
                while (!pResult.Wait(100))
                    System.Windows.Forms.Application.DoEvents();
                pValvePipeList = pResult.Result;

                if (pValvePipeList == null || pValvePipeList.Count < 1)
                {
                    ServiceModule.ShowMsg("Could not locate valve isolation information.", CyneTra.Core.Common.MessageCategory.Error);
                    return;
                }

                frmCreateProgressStatus pProcFrm = frmCreateProgressStatus.GetInstance();
                // Resets the progress high-water mark that GetValvePipeInfos raised, so the model
                // run's own progress can be reported again from 0.
                pProcFrm.StatusInfo.HighestPercentageReached = 0;
            }

            frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Progressing...";
            // The worker and its event args are handed to the model run through the shared status
            // object, so the run can report progress and see cancellation.
            ModelService.GetInstance().ProgressStatusInfo.Worker = worker;
            ModelService.GetInstance().ProgressStatusInfo.WorkEventArgs = e;

            if(ModelModule.RunWaterModel(false, false, false, 0, false, true, false, false, true, false, false, false, 
                pModelInfo.OptionBreakConsequence.MinPressure, pValvePipeList, false, null, false, ModelService.GetInstance().ProgressStatusInfo).GetAwaiter().GetResult())
            {
                // The results panel refresh and log entry are marshalled onto the WPF UI thread
                // because this method runs on a worker thread. They happen only when the run
                // returns true.
                System.Windows.Application.Current.Dispatcher.Invoke((Action)(() =>
                {
                    if (DocWinProperty.Instance != null)
                        DocWinProperty.Instance.RefreshTwinData();
                    Logger.AddLog(CyneTra.Core.Info.LogArea.Model, CyneTra.Core.Info.LogAction.Run,
                                    "Pipe Criticality Analysis", "", "Run Pipe Criticality Analysis.");
                }));
            }
            ModelService.GetInstance().ProgressStatusInfo = null;
        }

        /// <summary>
        /// After a Yes confirmation, clears the stored resilience results on each pipe in the model
        /// and refreshes the results panel. The Run settings are left unchanged.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            DialogResult dlgResult = MessageBox.Show("Are you sure you want to clear the previous resilence results?",
                                "Infrastructure Resilience Planning", MessageBoxButtons.YesNo);
            if (dlgResult != DialogResult.Yes) return;

            CyneTra.Core.Water.WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            if (pModelInfo == null || pModelInfo.Pipes == null)
            {
                ServiceModule.ShowMsg("The digital twin is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return;
            }
            foreach (CyneTra.Core.Water.Pipe pPipe in pModelInfo.Pipes)
                pPipe.ClearResilienceResults();

            if (DocWinProperty.Instance != null)
                DocWinProperty.Instance.RefreshTwinData();
        }

        /// <summary>
        /// Builds one ValvePipeInfo for each valve that has a non-blank ID and whose buffered shape
        /// intersects at least one pipe known to the model. Each setup check below reports an error
        /// and returns null, and a cancel also returns null. The caller treats null and an empty
        /// list alike.
        /// </summary>
        private async Task<List<ValvePipeInfo>> GetValvePipeInfos(BackgroundWorker worker, DoWorkEventArgs e, 
                                                Dictionary<string, CyneTra.Core.Water.Pipe> pPipeDict, double rValveLatDistance=0.1)
        {
            FeatureLayer pAssetLayer = CyneTra.AssetModule.AssetModule.GetPipeLayer();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate pipe layer.", CyneTra.Core.Common.MessageCategory.Error);
                return null;
            }

            string sPipeIDField = m_pAssetRegInfo.GetPipeAssetIDField();
            if (String.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return null;
            }
            int nPipeIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sPipeIDField);
            if (nPipeIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not locate pipe ID field.", CyneTra.Core.Common.MessageCategory.Error);
                return null;
            }

            string sValveLayer = m_pAssetRegInfo.RunBreakValveLayer;
            if (String.IsNullOrEmpty(sValveLayer))
            {
                ServiceModule.ShowMsg("Valve layer is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return null;
            }

            FeatureLayer pValveLayer = LayerWrapper.GetFeatureLayer(sValveLayer);
            if (pValveLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate valve layer.", CyneTra.Core.Common.MessageCategory.Error);
                return null;
            }

            string sValveIDField = m_pAssetRegInfo.RunBreakValveIDFld;
            if (String.IsNullOrEmpty(sValveIDField))
            {
                ServiceModule.ShowMsg("Valve ID field is empty.", CyneTra.Core.Common.MessageCategory.Error);
                return null;
            }
            int nValveIDFld = await LayerWrapper.FindFieldAsync(pValveLayer, sValveIDField);
            if (nValveIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not locate valve ID field.", CyneTra.Core.Common.MessageCategory.Error);
                return null;
            }

            // The count is read first because it is the divisor for the progress percentage below;
            // a layer with no valves stops here, so that division never uses zero.
            long nValveCount = await LayerWrapper.GetCount(pValveLayer);
            if (nValveCount < 1)
            {
                ServiceModule.ShowMsg("There are no system valves in the valve layer.", CyneTra.Core.Common.MessageCategory.Error);
                return null;
            }

            // This cursor returns every valve row, with no filter.
            ArcGIS.Core.Data.RowCursor pValveCursor = await LayerWrapper.Search(pValveLayer);
            if (pValveCursor == null) return null;

            if (worker != null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.NumberToCompute = (int)nValveCount;
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Obtaining valve information...";
            }

            int nCounter = 0;
            List<ValvePipeInfo> pValvePipeList = new List<ValvePipeInfo>();
            bool bCancel = false;

            // The cursor walk and geometry work run on the ArcGIS main CIM thread through
            // QueuedTask.Run.
            await QueuedTask.Run(async () =>
            {
                while (pValveCursor.MoveNext())
                {
                    if (worker != null)
                    {
                        if (worker.CancellationPending)
                        {
                            // Setting e.Cancel marks the BackgroundWorker run as cancelled;
                            // bCancel makes this method return null instead of a partial list.
                            e.Cancel = true;
                            bCancel = true;
                            break;
                        }
                    }

                    // Uses the count of valves already processed, so with 200 valves the 50th row
                    // reports (100*50)/200 = 25. Progress is reported only when it passes the
                    // highest value so far, which cuts out repeated reports of the same
                    // percentage.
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
                    ArcGIS.Core.Data.Feature pValveFeature = (ArcGIS.Core.Data.Feature)pValveCursor.Current;

                    string sValveID = CyneTra.Core.Utl.StringHandling.DBObj2Str(pValveFeature[nValveIDFld]);
                    if (String.IsNullOrWhiteSpace(sValveID)) continue;

                    var pGeo = pValveFeature.GetShape();
                    if (pGeo == null || pGeo.IsEmpty) continue;

                    // rValveLatDistance is measured in the units of the valve geometry's spatial
                    // reference; pipes that intersect this buffer are taken to be closed by the
                    // valve.
                    var pValveBuffer = ArcGIS.Core.Geometry.GeometryEngine.Instance.Buffer(pGeo, rValveLatDistance);

                    ArcGIS.Core.Data.RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, pValveBuffer, 
                                                        ArcGIS.Core.Data.SpatialRelationship.Intersects, "");

                    if (pPipeCursor != null && pPipeCursor.MoveNext())
                    {
                        ValvePipeInfo pVlvPipe = new ValvePipeInfo();
                        pVlvPipe.AssetID = sValveID;
                        pVlvPipe.ClosedPipes = new List<string>();

                        // In a do-while, continue jumps to the MoveNext test, so a skipped row
                        // moves on to the next pipe rather than ending the loop.
                        do
                        {
                            
                            ArcGIS.Core.Data.Row pRow = pPipeCursor.Current;
                            if (pRow == null) continue;

                            string sPipeID = CyneTra.Core.Utl.StringHandling.DBObj2Str(pRow[nPipeIDFld]);
                            if(String.IsNullOrWhiteSpace(sPipeID)) continue;
                             
                            // Pipes that exist in the pipe layer but not in the model dictionary
                            // are left out, so only pipe IDs the model knows are passed to the
                            // run.
                            if (!pPipeDict.ContainsKey(sPipeID)) continue;
                            pVlvPipe.ClosedPipes.Add(sPipeID);

                        } while (pPipeCursor.MoveNext());

                        // A valve whose buffer touches no matching model pipe is dropped, so the
                        // list can be shorter than the valve count.
                        if (pVlvPipe.ClosedPipes.Count > 0) pValvePipeList.Add(pVlvPipe);
                    }
                    // The pipe cursor is disposed after each valve, including when it returned no
                    // rows.
                    pPipeCursor?.Dispose();
                }
            });

            if (bCancel) return null;

            return pValvePipeList;
        }

        /// <summary>
        /// Keeps the controls in step with the chosen target. The valve-layer controls are enabled
        /// only for the valve target and the selection combo only for the saved-selection target.
        /// Clear Results is disabled for the valve target because it clears only per-pipe results.
        /// </summary>
        private void ValveControlStatus()
        {
            cmbSystemValve.Enabled = optValve.Checked;
            lblValveIDFld.Enabled = optValve.Checked;
            cmbValveIDFld.Enabled = optValve.Checked;

            cmbSelection.Enabled = optSavedSelection.Checked;

            btnClear.Enabled = !optValve.Checked;
        }
        /// <summary>
        /// All three option handlers call the same method, so any change among the options
        /// re-applies the enable rules.
        /// </summary>
        private void optFullNetwork_CheckedChanged(object sender, EventArgs e)
        {
            ValveControlStatus();
        }

        private void optSavedSelection_CheckedChanged(object sender, EventArgs e)
        {
            ValveControlStatus();
        }

        private void optValve_CheckedChanged(object sender, EventArgs e)
        {
            ValveControlStatus();
        }

        /// <summary>
        /// Rebuilds the ID-field list when the user picks another valve layer. As an async void
        /// handler it catches its own exceptions and shows them, since they would not reach a
        /// caller.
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
                ServiceModule.ShowMsg(ex.Message, CyneTra.Core.Common.MessageCategory.Error);
            }
        }

        /// <summary>
        /// Uses the option currently checked, not the saved target. The pipe targets open the twin
        /// editor on pipes with only the Resilience category visible; the valve target loads the
        /// valve resilience file for the active scenario and shows it in a report dialog.
        /// </summary>
        private void btnReport_Click(object sender, EventArgs e)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            if (optFullNetwork.Checked || optSavedSelection.Checked)
            {
                //switch to pipe criticality analysis
                for (int i = 0; i < pRegInfo.WaterCategaryVisible.Length; i++)
                    pRegInfo.WaterCategaryVisible[i] = false;
                // Every category flag is cleared before this one is set, so Resilience is the only
                // visible category when the editor opens.
                pRegInfo.WaterCategaryVisible[(int)Core.Common.WaterAssetCategory.Resilience] = true;

                ModelModule.TwinEditor((int)Core.Common.WaterAssetType.Pipe);
            }
            else
            {
                // The file path depends on the active scenario, so results from another scenario
                // are not shown here.
                string sPath = AssetService.GetInstance().GetModelValveResiliencePath(pRegInfo.ActiveScenario);
                List<CyneTra.Core.Water.ResilienceData> pValveResilienceData = CyneTra.Core.Water.ResilienceData.ReadData(sPath);
                if (pValveResilienceData == null || pValveResilienceData.Count < 1)
                {
                    ServiceModule.ShowMsg("Valve resilience data is empty", CyneTra.Core.Common.MessageCategory.Error);
                    return;
                }

                frmValveResilienceReport pFrom = new frmValveResilienceReport();
                // The dialog is shown only when its Init accepts the data; it is modal and owned
                // by this form.
                if(!pFrom.Init(pValveResilienceData)) return;
                pFrom.ShowDialog(this);
            }
        }
    }
}
