/*
 * Drives a pipe criticality and resilience dialog. Init fills the selection, EPS time and valve
 * layer lists, and ReadData then restores the saved criteria from the model's break consequence
 * options and the target from the asset registry info. Run writes the controls back through
 * SaveData and starts a progress form. That form's background worker calls DoWorkRun, which reads
 * the saved values, optionally gathers valve-to-pipe closures through GetValvePipeInfos, and calls
 * the water model run. The m_bInit flag keeps the valve layer handler quiet until ReadData
 * finishes, and the model service's shared ProgressStatusInfo carries the worker and its event
 * args to the model run.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Core.Water.Networks;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using WinControl = CyneTra.AssetModule.WinControl;

namespace CyneTra.ModelModule
{
    /// <summary>
    /// Dialog that sets the pipe criticality and resilience criteria, picks the analysis target,
    /// runs the model in a background worker, clears pipe results and opens the reports.
    /// </summary>
    internal class frmResilence : Form
    {
        #region Private variables and routines
        /// <summary>
        /// Registry info passed to Init. ReadData and SaveData read and write the target, saved
        /// selection, valve layer and valve ID field through it, and GetValvePipeInfos reads the
        /// valve layer and ID field from it. It stays null until Init runs, so every one of those
        /// methods needs Init to have been awaited first.
        /// </summary>
        private CyneTra.Core.Info.AssetRegInfo m_pAssetRegInfo = null;

        //Boolean on whether it is initializing the controls.
        private bool m_bInit = false;
        #endregion

        #region Construtors and Initializations.
        /// <summary>
        /// Only builds the controls; no list or value is filled until Init is awaited.
        /// </summary>
        public frmResilence()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Loads saved selections, EPS times and valve layers, then restores the saved settings.
        /// Returns false when there is no model.
        /// </summary>
        public async Task<bool> Init(CyneTra.Core.Info.AssetRegInfo pAssetRegInfo)
        {
            // Keeps the valve layer combo's change handler from reloading fields while the saved
            // settings are put back.
            m_bInit = true;

            // Stored before anything else, because ReadData, awaited at the end of this method,
            // reads the saved target from it.
            m_pAssetRegInfo = pAssetRegInfo;

            //Read selection file names.
            cmbSelection.Items.Clear();
            // A null result leaves the selection combo with no items, so no saved selection can be
            // restored into it later.
            string[] filePaths = AssetService.GetInstance().GetSelectionFiles();
            if (filePaths != null)
            {
                foreach (string fileName in filePaths)
                {
                    string sName = Path.GetFileNameWithoutExtension(fileName);
                    // Selections are listed by file name without extension. Paths that yield no
                    // name are skipped.
                    if (string.IsNullOrEmpty(sName))
                    {
                        continue;
                    }
                    cmbSelection.Items.Add(sName);
                }
            }

            // The EPS time list must be filled before ReadData, which selects the saved time from
            // it or falls back to its first item.
            ModelWrapper.PopulateTimeCombo(cmbTime, true);

            // Valve layers are listed before ReadData so the saved layer name can be matched
            // against them.
            PopulateSystemValveLayerCombo();

            // The result of ReadData is passed on unchanged, so false here always means there is
            // no model.
            return (await ReadData());
        }
        /// <summary>
        /// Replaces the valve layer list with the name of every feature layer in the active map,
        /// nested layers included, and preselects one whose name reads as a system valve layer.
        /// With no active map view the old items are kept.
        /// </summary>
        private void PopulateSystemValveLayerCombo()
        {
            if (MapView.Active == null) return;

            IEnumerable<FeatureLayer> pFeatureLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();
            cmbSystemValve.Items.Clear();
            foreach (FeatureLayer pLayer in pFeatureLayers)
            {
                cmbSystemValve.Items.Add(pLayer.Name);
                // Every feature layer is listed. If several names match, the last match stays
                // selected.
                if ((pLayer.Name.ToUpper() == "SYSTEM VALVES") || (pLayer.Name.ToUpper() == "SYSTEMVALVES") ||
                    pLayer.Name.ToUpper().IndexOf("SYSTEM VALVE") > 0 || pLayer.Name.ToUpper().IndexOf("SYSTEMVALVE") > 0)
                {
                    // Setting SelectedIndex fires SelectedIndexChanged; during Init m_bInit is
                    // true, so that handler returns without reloading fields.
                    cmbSystemValve.SelectedIndex = cmbSystemValve.Items.Count - 1;
                }
            }
        }

        /// <summary>
        /// Fills the controls from the model's break consequence options and the registry's target
        /// settings. Returns false when there is no model.
        /// </summary>
        private async Task<bool> ReadData()
        {
            //Get model information
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            // On this early return m_bInit is left true and the controls keep whatever Init
            // already put in them.
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.Warning);
                return false;
            }
            // A missing options object is created with its parameterless constructor, so every
            // field read below has an object to read from.
            if (pModelInfo.OptionBreakConsequence == null)
                pModelInfo.OptionBreakConsequence = new OptionBreakConsequence();

            //Step 1: Update the model information.
            if (string.IsNullOrEmpty(pModelInfo.OptionBreakConsequence.Time))
            {
                // With no saved time, the first EPS time is picked; with an empty list the combo
                // is left blank.
                if (cmbTime.Items.Count > 0)
                {
                    cmbTime.SelectedIndex = 0;
                }
            }
            else
            {
                // Setting Text selects an item that matches the stored time when there is one, and
                // otherwise just shows the stored text.
                cmbTime.Text = pModelInfo.OptionBreakConsequence.Time;
            }
            // Values are shown with the default ToString format, and SaveData parses them back
            // with Str2Dbl.
            txtMinPressure.Text = pModelInfo.OptionBreakConsequence.MinPressure.ToString();
            txtMaxVelcity.Text = pModelInfo.OptionBreakConsequence.MaxVelocoty.ToString();
            txtMaxHeadloss.Text = pModelInfo.OptionBreakConsequence.MinUnitHeadloss.ToString();
            txtConsumed.Text = pModelInfo.OptionBreakConsequence.DemandPerCapital.ToString();
            chkComputeIdle.Checked = pModelInfo.OptionBreakConsequence.ComputeIdle;
            // Flow units ordered before LPS get US customary labels, and LPS and later get metric
            // ones, so this depends on the enum's order.
            if ((int)(pModelInfo.OptionHydraulic.FlowUnit) < (int)FlowUnit.LPS)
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
            // The pressure label shows the pressure unit enum's name as text.
            lblPressureUnit.Text = pModelInfo.OptionHydraulic.PressureUnit.ToString();


            //Step 2: Update the analysis target.
            if (m_pAssetRegInfo.RunBreakTarget == ResilienceTarget.SAVED_SELECTION)
            {
                // Checking an option raises its CheckedChanged handler, so ValveControlStatus
                // enables the matching controls from the restored target.
                optSavedSelection.Checked = true;
            }
            else if (m_pAssetRegInfo.RunBreakTarget == ResilienceTarget.VALVES)
            {
                optValve.Checked = true;
            }
            else
            {
                // Any target value other than the two checked above selects All pipes.
                optFullNetwork.Checked = true;
            }

            // The saved selection and valve layer are matched by name. The valve layer must be set
            // before the field reload that follows.
            WinControl.SelectComboItem(cmbSelection, m_pAssetRegInfo.RunBreakSelectionID, "");
            WinControl.SelectComboItem(cmbSystemValve, m_pAssetRegInfo.RunBreakValveLayer, "");
            // This runs after the valve layer is restored and before the ID field is selected,
            // because it clears and refills the field list.
            await ResetValveLayerControls();
            WinControl.SelectComboItem(cmbValveIDFld, m_pAssetRegInfo.RunBreakValveIDFld, "");

            // From here on, a change of valve layer reloads the ID fields. During setup, the
            // reload above is the only one.
            m_bInit = false;

            return true;
        }
        /// <summary>
        /// Rebuilds the valve ID field list for the layer named in the valve layer combo. The list
        /// stays empty when there is no map, no layer name or no matching layer.
        /// </summary>
        private async Task ResetValveLayerControls()
        {
            // With no active map view, the current field list is left as it is rather than
            // cleared.
            if (MapView.Active == null) return;

            cmbValveIDFld.Items.Clear();

            // The layer name comes from the combo's text, so a name typed into the box is looked
            // up just like a picked one.
            string sLayer = cmbSystemValve.Text;
            if (string.IsNullOrEmpty(sLayer)) return;

            //Find the layer.
            FeatureLayer pValveLayer = (from lyr in MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>()
                                        select lyr).FirstOrDefault();
            // FindLayers searches nested layers as well, and the first feature layer with that
            // name is the one used.
            if (pValveLayer == null) return;

            //Find the fields.
            IReadOnlyList<ArcGIS.Core.Data.Field> pValveFields = await LayerWrapper.GetFields(pValveLayer);
            // A null field list leaves the combo completely empty, without even the blank first
            // entry.
            if (pValveFields == null) return;

            // A blank first entry allows no ID field to be chosen. Only string fields are offered
            // for the ID.
            cmbValveIDFld.Items.Add("");
            foreach (ArcGIS.Core.Data.Field fld in pValveFields)
            {
                if (fld.FieldType == FieldType.String)
                    cmbValveIDFld.Items.Add(fld.Name);
            }
        }

        //Save page value
        private bool SaveData()
        {
            //Get model information
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            // Without a model nothing is written, and btnRun_Click then stops before any progress
            // form is created.
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.Warning);
                return false;
            }

            // OptionBreakConsequence is not created here, so this relies on ReadData having
            // already made sure it exists.
            pModelInfo.OptionBreakConsequence.Time = cmbTime.Text;
            // Text is parsed with Str2Dbl and narrowed to float to match the stored options.
            pModelInfo.OptionBreakConsequence.MinPressure = (float)StringHandling.Str2Dbl(txtMinPressure.Text);
            pModelInfo.OptionBreakConsequence.MaxVelocoty = (float)StringHandling.Str2Dbl(txtMaxVelcity.Text);
            pModelInfo.OptionBreakConsequence.MinUnitHeadloss = (float)StringHandling.Str2Dbl(txtMaxHeadloss.Text);
            pModelInfo.OptionBreakConsequence.DemandPerCapital = (float)StringHandling.Str2Dbl(txtConsumed.Text);
            pModelInfo.OptionBreakConsequence.ComputeIdle = chkComputeIdle.Checked;

            // The three options sit in one group box and so exclude each other; if none is
            // checked, the target is stored as FULLNETWORK.
            if (optSavedSelection.Checked)
            {
                m_pAssetRegInfo.RunBreakTarget = ResilienceTarget.SAVED_SELECTION;
            }
            else if (optValve.Checked)
            {
                m_pAssetRegInfo.RunBreakTarget = ResilienceTarget.VALVES;
            }
            else
            {
                m_pAssetRegInfo.RunBreakTarget = ResilienceTarget.FULLNETWORK;
            }

            // All three names are stored even when their option is not checked, so switching
            // targets later still restores them.
            m_pAssetRegInfo.RunBreakSelectionID = cmbSelection.Text;
            m_pAssetRegInfo.RunBreakValveLayer = cmbSystemValve.Text;
            m_pAssetRegInfo.RunBreakValveIDFld = cmbValveIDFld.Text;
            return true;
        }
        #endregion

        #region Control event call-back function
        /// <summary>
        /// Returns once the progress form is shown; the run itself happens in DoWorkRun on that
        /// form's background worker.
        /// </summary>
        private void btnRun_Click(object sender, EventArgs e)
        {
            // Store the form's criteria and target before the worker starts, since DoWorkRun reads
            // them from the model and registry info rather than from the controls.
            if (SaveData() == false) return;
            ProgressStatusInfo statusInfo = new ProgressStatusInfo("Risk and Resilence Run Status");
            frmCreateProgressStatus frmCreate = new frmCreateProgressStatus();
            // DoWorkRun is attached before Init and Show, so it is in place whenever the worker is
            // started.
            frmCreate.BackgroundWorker.DoWork += DoWorkRun;
            if (frmCreate.Init(statusInfo, true) == false) return;
            // Publish the status info only after the progress form has initialised, and before it
            // is shown.
            ModelService.GetInstance().ProgressStatusInfo = statusInfo;
            frmCreate.Show();
        }

        /// <summary>
        /// Runs on the worker thread. It reads the settings that btnRun_Click saved, builds valve
        /// closures for the valve target, then waits for the water model run to finish. The early
        /// returns before the model run leave the shared ProgressStatusInfo set.
        /// </summary>
        private void DoWorkRun(object sender, DoWorkEventArgs e)
        {
            //Step 1: Make sure model has been built.
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            // A model with no pipes stops here too, since every target works on pipes.
            if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
            {
                ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.Warning);
                return;
            }

            //Step 2: Check where to run the analysis.
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // The registry info here comes from the asset service, not from the field that Init
            // received.
            if (pRegInfo == null) return;
            var worker = sender as BackgroundWorker;
            List<ValvePipeInfo> pValvePipeList = null;
            // Only the valve target needs the valve pass; the other targets run the model with a
            // null valve list.
            if (pRegInfo.RunBreakTarget == ResilienceTarget.VALVES)
            {
                //Step 2.1: Compile the valve isolation information.
                Dictionary<string, Pipe> pPipeDict = pModelInfo.GetPipeDictionary(false);
                // EditValveLatDist is always passed here, so the method's default buffer distance
                // of 0.1 is not used on this path.
                Task<List<ValvePipeInfo>> pResult = GetValvePipeInfos(worker, e, pPipeDict, pRegInfo.EditValveLatDist);
                // Poll the task every 100 ms and pump messages between polls instead of blocking
                // in a single Wait.
                while (!pResult.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }
                // Result is read only after Wait has returned true, so this read does not block.
                pValvePipeList = pResult.Result;
                // Null (failure or cancellation) and an empty list both stop the run before the
                // model is touched.
                if (pValvePipeList == null || pValvePipeList.Count < 1)
                {
                    ServiceModule.ShowMsg("Could not locate valve isolation information.", MessageCategory.Warning);
                    return;
                }
                // Reset the high-water mark so the model run's progress starts again from zero
                // after the valve pass.
                frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = 0;
            }

            //Step 3: Run analysis.
            frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Progressing...";
            // Hand the worker and its event args to the shared status info so the model run can
            // reach them while it runs.
            ModelService.GetInstance().ProgressStatusInfo.Worker = worker;
            ModelService.GetInstance().ProgressStatusInfo.WorkEventArgs = e;
            // Of the run's arguments, only the minimum pressure and the valve list come from this
            // dialog's settings. GetAwaiter().GetResult() blocks the worker thread until the run
            // ends and rethrows any exception unwrapped rather than inside an AggregateException.
            if ((ModelModule.RunWaterModel(false, false, false, 0, false, true, false, false, true, false, false, false, pModelInfo.OptionBreakConsequence.MinPressure, pValvePipeList, false).GetAwaiter().GetResult()) == true)
            {
                // DoWork runs off the UI thread, so the property window refresh and the log entry
                // are marshalled to the WPF dispatcher.
                System.Windows.Application.Current.Dispatcher.Invoke(() =>
                {
                    // The property window may not be open, so its refresh is skipped when there is
                    // no instance.
                    if (CyneTra.AssetModule.DocWinProperty.Instance != null)
                    {
                        CyneTra.AssetModule.DocWinProperty.Instance.RefreshTwinData();
                    }

                    //Add logger
                    Logger.AddLog(LogArea.SystemMap, LogAction.Simulation, "Pipe Criticality Analysis", "", "Run Pipe Criticality Analysis.");
                });
            }

            // Detach the shared status info once the run has finished.
            ModelService.GetInstance().ProgressStatusInfo = null;
        }
        /// <summary>
        /// Asks for confirmation, then clears the resilience results on every model pipe, whatever
        /// pipe target is chosen, and refreshes the property window so it shows the cleared values.
        /// </summary>
        private void btnClear_Click(object sender, EventArgs e)
        {
            DialogResult reti = MessageBox.Show("Are you sure you want to clear the previous resilence results?", "Infrastructure Resilience Planning", MessageBoxButtons.YesNo);
            // Clearing cannot be undone, so any answer but Yes leaves the results in place.
            if (reti != DialogResult.Yes) return;

            //Get model information
            WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
            // An empty pipe list passes this check; the loop then does nothing and only the
            // refresh runs.
            if (pModelInfo == null || pModelInfo.Pipes == null)
            {
                ServiceModule.ShowMsg("The digital twin is empty.", MessageCategory.Warning);
                return;
            }

            foreach (Pipe pPipe in pModelInfo.Pipes)
            {
                pPipe.ClearResilienceResults();
            }

            if (CyneTra.AssetModule.DocWinProperty.Instance != null)
            {
                CyneTra.AssetModule.DocWinProperty.Instance.RefreshTwinData();
            }
        }

        /// <summary>
        /// Builds, for each valve with an ID and a shape, the model pipes its buffer touches.
        /// Returns null when a layer, a field or the valves cannot be found, or when the run is
        /// cancelled.
        /// </summary>
        private async Task<List<ValvePipeInfo>> GetValvePipeInfos(BackgroundWorker worker, DoWorkEventArgs e, Dictionary<string, Pipe> pPipeDict, double rValveLatDistance = 0.1)
        {
            // Each check below shows its own warning and returns null, after which DoWorkRun also
            // shows its general valve isolation warning.
            FeatureLayer pAssetLayer = CyneTra.AssetModule.AssetModule.GetPipeLayer();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate pipe layer.", MessageCategory.Warning);
                return null;
            }

            // The pipe ID field comes from the registry's pipe asset settings, while the valve ID
            // field comes from the value SaveData stored.
            string sPipeIDField = m_pAssetRegInfo.GetPipeAssetIDField();
            if (string.IsNullOrEmpty(sPipeIDField))
            {
                ServiceModule.ShowMsg("Pipe ID field is empty.", MessageCategory.Warning);
                return null;
            }
            // A negative index means the field was not found; otherwise the index is used later to
            // read IDs from the pipe rows.
            int nPipeIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sPipeIDField);
            if (nPipeIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not locate pipe ID field.", MessageCategory.Warning);
                return null;
            }

            string sValveLayer = m_pAssetRegInfo.RunBreakValveLayer;
            if (string.IsNullOrEmpty(sValveLayer))
            {
                ServiceModule.ShowMsg("Valve layer is empty.", MessageCategory.Warning);
                return null;
            }
            // The valve layer is looked up again by its stored name here, not taken from the
            // combo.
            FeatureLayer pValveLayer = LayerWrapper.GetFeatureLayer(sValveLayer);
            if (pValveLayer == null)
            {
                ServiceModule.ShowMsg("Could not locate valve layer.", MessageCategory.Warning);
                return null;
            }
            string sValveIDField = m_pAssetRegInfo.RunBreakValveIDFld;
            if (string.IsNullOrEmpty(sValveIDField))
            {
                ServiceModule.ShowMsg("Valve ID field is empty.", MessageCategory.Warning);
                return null;
            }
            int nValveIDFld = await LayerWrapper.FindFieldAsync(pValveLayer, sValveIDField);
            if (nValveIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not locate valve ID field.", MessageCategory.Warning);
                return null;
            }
            // The count sets the progress scale and is divided into the percentage below, so it
            // must be at least one to avoid dividing by zero.
            long nValveCount = await LayerWrapper.GetCount(pValveLayer);
            if (nValveCount < 1)
            {
                ServiceModule.ShowMsg("There are no system valves in the valve layer.", MessageCategory.Warning);
                return null;
            }
            RowCursor pValveCursor = await LayerWrapper.Search(pValveLayer);
            if (pValveCursor == null) return null;
            // Progress goes to the shared status form only when a worker is present.
            if (worker != null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.NumberToCompute = (int)nValveCount;
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = "Obtaining valve information...";
            }

            // nCounter counts every valve read, skipped or not, while pValvePipeList collects only
            // the valves that close at least one model pipe.
            int nCounter = 0;
            List<ValvePipeInfo> pValvePipeList = new List<ValvePipeInfo>();

            // bCancel carries the cancellation out of the queued lambda, because the break inside
            // it only leaves the loop.
            bool bCancel = false;
            // Geodatabase cursors and searches run on the ArcGIS Pro main CIM thread, so the whole
            // valve pass is queued there.
            await QueuedTask.Run(async () =>
            {
                while (pValveCursor.MoveNext())
                {
                    if (worker != null)
                    {
                        if (worker.CancellationPending)
                        {
                            // Setting e.Cancel marks the worker's run as cancelled when DoWork
                            // returns.
                            e.Cancel = true;
                            bCancel = true;
                            break;
                        }
                    }

                    // Multiply before dividing so integer division does not round to zero. For
                    // example, 37 of 250 valves gives 3700 / 250 = 14 percent.
                    int percentComplete = 100 * nCounter / (int)nValveCount;
                    if (worker != null)
                    {
                        // Report only when the whole percentage rises, so the worker gets at most
                        // about one hundred progress calls however many valves there are.
                        if (percentComplete > frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached)
                        {
                            frmCreateProgressStatus.GetInstance().StatusInfo.HighestPercentageReached = percentComplete;
                            worker.ReportProgress(percentComplete);
                        }
                    }
                    // The counter advances before the ID and geometry checks, so valves skipped
                    // below still count toward progress.
                    nCounter++;

                    Feature pValveFeature = (Feature)pValveCursor.Current;
                    // The valve's ID is read as text and becomes the AssetID of its entry in the
                    // result.
                    string sValveID = StringHandling.DBObj2Str(pValveFeature[nValveIDFld]);
                    if (string.IsNullOrWhiteSpace(sValveID))
                    {
                        continue;
                    }

                    // Buffer the valve
                    Geometry pGeo = pValveFeature.GetShape();
                    // A valve with no shape, or an empty one, cannot be buffered, so it is
                    // skipped.
                    if (pGeo == null || pGeo.IsEmpty)
                    {
                        continue;
                    }
                    // Pipes within rValveLatDistance of the valve, in the valve layer's units,
                    // count as closed by it. A larger value can pull in pipes that only pass near
                    // the valve.
                    Geometry pValveBuffer = GeometryEngine.Instance.Buffer(pGeo, rValveLatDistance);

                    // Find pipes that are coincident with the valve GIS feature
                    using (RowCursor pPipeCursor = await LayerWrapper.Search(pAssetLayer, pValveBuffer, ArcGIS.Core.Data.SpatialRelationship.Intersects))
                    {
                        // The using block disposes each pipe cursor before the next valve, so only
                        // one pipe search is open at a time.
                        if (pPipeCursor != null)
                        {
                            // The ValvePipeInfo is created only once a first intersecting row
                            // exists. That is why a do-while follows: MoveNext has already been
                            // called for that first row.
                            if (pPipeCursor.MoveNext())
                            {
                                ValvePipeInfo pVlvPipe = new ValvePipeInfo();
                                pVlvPipe.AssetID = sValveID;
                                pVlvPipe.ClosedPipes = new List<string>();

                                // Step 3.1: process the pipes intersected with the valve.
                                do
                                {
                                    ArcGIS.Core.Data.Row pRow = pPipeCursor.Current;
                                    if (pRow == null)
                                    {
                                        // In a do-while, continue jumps to the MoveNext condition,
                                        // so skipping a row still advances the pipe cursor and
                                        // ends the loop when the pipes run out.
                                        continue;
                                    }
                                    // A pipe that touches several valve buffers is listed under
                                    // each of those valves, and two pipe features sharing an ID
                                    // are both added to the same valve.
                                    string sPipeID = StringHandling.DBObj2Str(pRow[nPipeIDFld]);
                                    if (string.IsNullOrWhiteSpace(sPipeID))
                                    {
                                        continue;
                                    }
                                    // Only pipes known to the model are kept, so every ID in
                                    // ClosedPipes can be looked up in the pipe dictionary.
                                    if (!pPipeDict.ContainsKey(sPipeID))
                                    {
                                        continue;
                                    }

                                    pVlvPipe.ClosedPipes.Add(sPipeID);
                                }
                                while (pPipeCursor.MoveNext());

                                // Valves whose buffer touches no model pipe are left out of the
                                // list.
                                if (pVlvPipe.ClosedPipes.Count > 0)
                                {
                                    pValvePipeList.Add(pVlvPipe);
                                }
                            }
                        }
                    }
                }
            });

            // Cancellation returns null rather than the partial list, so a stopped pass never
            // feeds half the valves to the model run.
            if (bCancel == true) return null;
            // An empty list means no valve touched a model pipe, and DoWorkRun treats that the
            // same as a failure.
            return pValvePipeList;
        }
        /// <summary>
        /// Enables each target's own controls only while its option is checked. It runs on every
        /// option change, both for the option turning on and for the one turning off.
        /// </summary>
        private void ValveControlStatus()
        {
            cmbSystemValve.Enabled = optValve.Checked;
            lblValveIDFld.Enabled = optValve.Checked;
            cmbValveIDFld.Enabled = optValve.Checked;

            cmbSelection.Enabled = optSavedSelection.Checked;

            // Clearing is offered only for pipe targets, since it resets results on pipes only.
            btnClear.Enabled = !optValve.Checked;
        }
        /// <summary>
        /// All three option handlers call the same method, since a switch raises CheckedChanged on
        /// both the old option and the new one.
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
        /// As an async void handler, any exception not caught here would go unobserved by a caller,
        /// so a failed field reload is caught and shown as a warning instead.
        /// </summary>
        private async void cmbSystemValve_SelectedIndexChanged(object sender, EventArgs e)
        {
            // Ignore selection changes made while Init restores settings. ReadData reloads the
            // fields itself.
            if (m_bInit == true) return;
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
        /// The report is chosen by the option checked now, not by the target of the last run.
        /// </summary>
        private void btnReport_Click(object sender, EventArgs e)
        {
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return;
            // Pipe targets open the twin editor with only the pipe category visible. The valve
            // target reads the active scenario's valve resilience file instead.
            if (optFullNetwork.Checked || optSavedSelection.Checked)
            {
                // These visibility flags live on the shared registry info, so they stay as set
                // here after this handler returns.
                for (int k = 0; k < pAssetRegInfo.WaterCategaryVisible.Length; k++)
                {
                    pAssetRegInfo.WaterCategaryVisible[k] = false;
                }
                pAssetRegInfo.WaterCategaryVisible[(int)Core.Common.WaterAssetCategory.Resilience] = true;
                ModelModule.TwinEditor(5, null);
            }
            else
            {
                //Read resilence data
                string sPath = AssetService.GetInstance().GetModelValveResiliencePath(pAssetRegInfo.ActiveScenario);
                // A null or empty list ends here with a warning, and no report form is opened.
                List<ResilienceData> pResilenceList = ResilienceData.ReadData(sPath);
                if (pResilenceList == null || pResilenceList.Count < 1)
                {
                    ServiceModule.ShowMsg("Valve resilience data is empty", MessageCategory.Warning);
                    return;
                }

                frmValveResilienceReport frm = new frmValveResilienceReport();
                // If the report form's Init rejects the data, the form is dropped without being
                // shown.
                if (frm.Init(pResilenceList) == false) return;
                // Passing this as owner makes the report modal over this dialog until it closes.
                frm.ShowDialog(this);
            }
        }
        #endregion

        #region Windows Form Designer generated code
        /// <summary>
        /// Holds the components that Dispose releases; it stays null when none are registered.
        /// </summary>
        private System.ComponentModel.IContainer components = null;

        private System.Windows.Forms.PictureBox pictureBox1;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.ComboBox cmbSelection;
        private System.Windows.Forms.RadioButton optSavedSelection;
        private System.Windows.Forms.RadioButton optFullNetwork;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.Label lblVolUnit;
        private System.Windows.Forms.TextBox txtConsumed;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.TextBox txtMaxHeadloss;
        private System.Windows.Forms.Label label4;
        private System.Windows.Forms.TextBox txtMaxVelcity;
        private System.Windows.Forms.Label label3;
        private System.Windows.Forms.TextBox txtMinPressure;
        private System.Windows.Forms.Label label5;
        private System.Windows.Forms.Label lblHeadlossUnit;
        private System.Windows.Forms.Label lblVelocityUnit;
        private System.Windows.Forms.Label lblPressureUnit;
        private System.Windows.Forms.RadioButton optValve;
        private System.Windows.Forms.ComboBox cmbSystemValve;
        private System.Windows.Forms.ComboBox cmbValveIDFld;
        private System.Windows.Forms.Label lblValveIDFld;
        private System.Windows.Forms.ToolStrip toolStrip1;
        private System.Windows.Forms.ToolStripButton btnClear;
        private System.Windows.Forms.ToolStripButton btnRun;
        private System.Windows.Forms.ToolStripSeparator toolStripSeparator1;
        private System.Windows.Forms.ToolStripButton btnReport;
        private System.Windows.Forms.ToolStripButton btnSummary;
        private System.Windows.Forms.ToolStripButton btnMap;
        private System.Windows.Forms.CheckBox chkComputeIdle;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.ComboBox cmbTime;

        /// <summary>
        /// Disposes the component container only on an explicit Dispose, not during finalization,
        /// then lets the base form release its controls.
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
        /// Builds and lays out the controls. Only the three options, the valve layer combo and the
        /// Clear, Run and Report buttons are wired to handlers, so the other combos and text boxes
        /// are read only when SaveData runs.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmResilence));
            this.pictureBox1 = new System.Windows.Forms.PictureBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.cmbValveIDFld = new System.Windows.Forms.ComboBox();
            this.lblValveIDFld = new System.Windows.Forms.Label();
            this.cmbSystemValve = new System.Windows.Forms.ComboBox();
            this.optValve = new System.Windows.Forms.RadioButton();
            this.cmbSelection = new System.Windows.Forms.ComboBox();
            this.optSavedSelection = new System.Windows.Forms.RadioButton();
            this.optFullNetwork = new System.Windows.Forms.RadioButton();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.chkComputeIdle = new System.Windows.Forms.CheckBox();
            this.lblHeadlossUnit = new System.Windows.Forms.Label();
            this.lblVelocityUnit = new System.Windows.Forms.Label();
            this.lblPressureUnit = new System.Windows.Forms.Label();
            this.txtMaxHeadloss = new System.Windows.Forms.TextBox();
            this.label4 = new System.Windows.Forms.Label();
            this.txtMaxVelcity = new System.Windows.Forms.TextBox();
            this.label3 = new System.Windows.Forms.Label();
            this.txtMinPressure = new System.Windows.Forms.TextBox();
            this.label5 = new System.Windows.Forms.Label();
            this.lblVolUnit = new System.Windows.Forms.Label();
            this.txtConsumed = new System.Windows.Forms.TextBox();
            this.label1 = new System.Windows.Forms.Label();
            this.toolStrip1 = new System.Windows.Forms.ToolStrip();
            this.btnClear = new System.Windows.Forms.ToolStripButton();
            this.btnRun = new System.Windows.Forms.ToolStripButton();
            this.toolStripSeparator1 = new System.Windows.Forms.ToolStripSeparator();
            this.btnReport = new System.Windows.Forms.ToolStripButton();
            this.btnSummary = new System.Windows.Forms.ToolStripButton();
            this.btnMap = new System.Windows.Forms.ToolStripButton();
            this.label2 = new System.Windows.Forms.Label();
            this.cmbTime = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.toolStrip1.SuspendLayout();
            this.SuspendLayout();
            // 
            // pictureBox1
            // 
            this.pictureBox1.Image = ((System.Drawing.Image)(resources.GetObject("pictureBox1.Image")));
            this.pictureBox1.InitialImage = null;
            this.pictureBox1.Location = new System.Drawing.Point(6, 7);
            this.pictureBox1.Name = "pictureBox1";
            this.pictureBox1.Size = new System.Drawing.Size(218, 444);
            this.pictureBox1.TabIndex = 0;
            this.pictureBox1.TabStop = false;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.cmbValveIDFld);
            this.groupBox1.Controls.Add(this.lblValveIDFld);
            this.groupBox1.Controls.Add(this.cmbSystemValve);
            this.groupBox1.Controls.Add(this.optValve);
            this.groupBox1.Controls.Add(this.cmbSelection);
            this.groupBox1.Controls.Add(this.optSavedSelection);
            this.groupBox1.Controls.Add(this.optFullNetwork);
            this.groupBox1.Location = new System.Drawing.Point(230, 37);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(434, 169);
            this.groupBox1.TabIndex = 15;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Analysis Target";
            // 
            // cmbValveIDFld
            // 
            this.cmbValveIDFld.FormattingEnabled = true;
            this.cmbValveIDFld.Location = new System.Drawing.Point(235, 126);
            this.cmbValveIDFld.Name = "cmbValveIDFld";
            this.cmbValveIDFld.Size = new System.Drawing.Size(178, 28);
            this.cmbValveIDFld.TabIndex = 53;
            // 
            // lblValveIDFld
            // 
            this.lblValveIDFld.AutoSize = true;
            this.lblValveIDFld.Location = new System.Drawing.Point(40, 129);
            this.lblValveIDFld.Name = "lblValveIDFld";
            this.lblValveIDFld.Size = new System.Drawing.Size(150, 20);
            this.lblValveIDFld.TabIndex = 52;
            this.lblValveIDFld.Text = "System valve ID field:";
            // 
            // cmbSystemValve
            // 
            this.cmbSystemValve.FormattingEnabled = true;
            this.cmbSystemValve.Location = new System.Drawing.Point(235, 90);
            this.cmbSystemValve.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbSystemValve.Name = "cmbSystemValve";
            this.cmbSystemValve.Size = new System.Drawing.Size(178, 28);
            this.cmbSystemValve.TabIndex = 51;
            this.cmbSystemValve.SelectedIndexChanged += new System.EventHandler(this.cmbSystemValve_SelectedIndexChanged);
            // 
            // optValve
            // 
            this.optValve.AutoSize = true;
            this.optValve.Location = new System.Drawing.Point(23, 91);
            this.optValve.Name = "optValve";
            this.optValve.Size = new System.Drawing.Size(176, 24);
            this.optValve.TabIndex = 43;
            this.optValve.TabStop = true;
            this.optValve.Text = "System valves in layer:";
            this.optValve.UseVisualStyleBackColor = true;
            this.optValve.CheckedChanged += new System.EventHandler(this.optValve_CheckedChanged);
            // 
            // cmbSelection
            // 
            this.cmbSelection.FormattingEnabled = true;
            this.cmbSelection.Location = new System.Drawing.Point(235, 55);
            this.cmbSelection.Name = "cmbSelection";
            this.cmbSelection.Size = new System.Drawing.Size(178, 28);
            this.cmbSelection.TabIndex = 42;
            // 
            // optSavedSelection
            // 
            this.optSavedSelection.AutoSize = true;
            this.optSavedSelection.Location = new System.Drawing.Point(23, 56);
            this.optSavedSelection.Name = "optSavedSelection";
            this.optSavedSelection.Size = new System.Drawing.Size(193, 24);
            this.optSavedSelection.TabIndex = 1;
            this.optSavedSelection.TabStop = true;
            this.optSavedSelection.Text = "Pipes in saved selection: ";
            this.optSavedSelection.UseVisualStyleBackColor = true;
            this.optSavedSelection.CheckedChanged += new System.EventHandler(this.optSavedSelection_CheckedChanged);
            // 
            // optFullNetwork
            // 
            this.optFullNetwork.AutoSize = true;
            this.optFullNetwork.Location = new System.Drawing.Point(23, 26);
            this.optFullNetwork.Name = "optFullNetwork";
            this.optFullNetwork.Size = new System.Drawing.Size(88, 24);
            this.optFullNetwork.TabIndex = 0;
            this.optFullNetwork.TabStop = true;
            this.optFullNetwork.Text = "All pipes";
            this.optFullNetwork.UseVisualStyleBackColor = true;
            this.optFullNetwork.CheckedChanged += new System.EventHandler(this.optFullNetwork_CheckedChanged);
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.label2);
            this.groupBox2.Controls.Add(this.cmbTime);
            this.groupBox2.Controls.Add(this.chkComputeIdle);
            this.groupBox2.Controls.Add(this.lblHeadlossUnit);
            this.groupBox2.Controls.Add(this.lblVelocityUnit);
            this.groupBox2.Controls.Add(this.lblPressureUnit);
            this.groupBox2.Controls.Add(this.txtMaxHeadloss);
            this.groupBox2.Controls.Add(this.label4);
            this.groupBox2.Controls.Add(this.txtMaxVelcity);
            this.groupBox2.Controls.Add(this.label3);
            this.groupBox2.Controls.Add(this.txtMinPressure);
            this.groupBox2.Controls.Add(this.label5);
            this.groupBox2.Controls.Add(this.lblVolUnit);
            this.groupBox2.Controls.Add(this.txtConsumed);
            this.groupBox2.Controls.Add(this.label1);
            this.groupBox2.Location = new System.Drawing.Point(230, 212);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(434, 239);
            this.groupBox2.TabIndex = 16;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Resilience Criteria";
            // 
            // chkComputeIdle
            // 
            this.chkComputeIdle.AutoSize = true;
            this.chkComputeIdle.Location = new System.Drawing.Point(23, 205);
            this.chkComputeIdle.Name = "chkComputeIdle";
            this.chkComputeIdle.Size = new System.Drawing.Size(147, 24);
            this.chkComputeIdle.TabIndex = 58;
            this.chkComputeIdle.Text = "Flag idle facilities";
            this.chkComputeIdle.UseVisualStyleBackColor = true;
            // 
            // lblHeadlossUnit
            // 
            this.lblHeadlossUnit.AutoSize = true;
            this.lblHeadlossUnit.Location = new System.Drawing.Point(357, 133);
            this.lblHeadlossUnit.Name = "lblHeadlossUnit";
            this.lblHeadlossUnit.Size = new System.Drawing.Size(71, 20);
            this.lblHeadlossUnit.TabIndex = 57;
            this.lblHeadlossUnit.Text = "ft/1000 ft";
            // 
            // lblVelocityUnit
            // 
            this.lblVelocityUnit.AutoSize = true;
            this.lblVelocityUnit.Location = new System.Drawing.Point(357, 98);
            this.lblVelocityUnit.Name = "lblVelocityUnit";
            this.lblVelocityUnit.Size = new System.Drawing.Size(31, 20);
            this.lblVelocityUnit.TabIndex = 56;
            this.lblVelocityUnit.Text = "ft/s";
            // 
            // lblPressureUnit
            // 
            this.lblPressureUnit.AutoSize = true;
            this.lblPressureUnit.Location = new System.Drawing.Point(357, 63);
            this.lblPressureUnit.Name = "lblPressureUnit";
            this.lblPressureUnit.Size = new System.Drawing.Size(28, 20);
            this.lblPressureUnit.TabIndex = 55;
            this.lblPressureUnit.Text = "psi";
            // 
            // txtMaxHeadloss
            // 
            this.txtMaxHeadloss.Location = new System.Drawing.Point(235, 130);
            this.txtMaxHeadloss.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtMaxHeadloss.Name = "txtMaxHeadloss";
            this.txtMaxHeadloss.Size = new System.Drawing.Size(116, 27);
            this.txtMaxHeadloss.TabIndex = 54;
            // 
            // label4
            // 
            this.label4.AutoSize = true;
            this.label4.Location = new System.Drawing.Point(23, 133);
            this.label4.Name = "label4";
            this.label4.Size = new System.Drawing.Size(178, 20);
            this.label4.TabIndex = 53;
            this.label4.Text = "Maximum headloss/1000:";
            // 
            // txtMaxVelcity
            // 
            this.txtMaxVelcity.Location = new System.Drawing.Point(235, 95);
            this.txtMaxVelcity.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtMaxVelcity.Name = "txtMaxVelcity";
            this.txtMaxVelcity.Size = new System.Drawing.Size(116, 27);
            this.txtMaxVelcity.TabIndex = 52;
            // 
            // label3
            // 
            this.label3.AutoSize = true;
            this.label3.Location = new System.Drawing.Point(23, 98);
            this.label3.Name = "label3";
            this.label3.Size = new System.Drawing.Size(133, 20);
            this.label3.TabIndex = 51;
            this.label3.Text = "Maximum velocity:";
            // 
            // txtMinPressure
            // 
            this.txtMinPressure.Location = new System.Drawing.Point(235, 60);
            this.txtMinPressure.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.txtMinPressure.Name = "txtMinPressure";
            this.txtMinPressure.Size = new System.Drawing.Size(116, 27);
            this.txtMinPressure.TabIndex = 50;
            // 
            // label5
            // 
            this.label5.AutoSize = true;
            this.label5.Location = new System.Drawing.Point(23, 63);
            this.label5.Name = "label5";
            this.label5.Size = new System.Drawing.Size(134, 20);
            this.label5.TabIndex = 49;
            this.label5.Text = "Minimum pressure:";
            // 
            // lblVolUnit
            // 
            this.lblVolUnit.AutoSize = true;
            this.lblVolUnit.Location = new System.Drawing.Point(321, 170);
            this.lblVolUnit.Name = "lblVolUnit";
            this.lblVolUnit.Size = new System.Drawing.Size(107, 20);
            this.lblVolUnit.TabIndex = 2;
            this.lblVolUnit.Text = "gal/capita/day";
            // 
            // txtConsumed
            // 
            this.txtConsumed.Location = new System.Drawing.Point(235, 167);
            this.txtConsumed.Name = "txtConsumed";
            this.txtConsumed.Size = new System.Drawing.Size(80, 27);
            this.txtConsumed.TabIndex = 1;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(23, 170);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(181, 20);
            this.label1.TabIndex = 0;
            this.label1.Text = "Avg. water vol. consumed:";
            // 
            // toolStrip1
            // 
            this.toolStrip1.Dock = System.Windows.Forms.DockStyle.None;
            this.toolStrip1.ImageScalingSize = new System.Drawing.Size(20, 20);
            this.toolStrip1.Items.AddRange(new System.Windows.Forms.ToolStripItem[] {
            this.btnClear,
            this.btnRun,
            this.toolStripSeparator1,
            this.btnReport,
            this.btnSummary,
            this.btnMap});
            this.toolStrip1.Location = new System.Drawing.Point(233, 7);
            this.toolStrip1.Name = "toolStrip1";
            this.toolStrip1.Size = new System.Drawing.Size(342, 27);
            this.toolStrip1.TabIndex = 23;
            this.toolStrip1.Text = "toolStrip1";
            // 
            // btnClear
            // 
            this.btnClear.Image = ((System.Drawing.Image)(resources.GetObject("btnClear.Image")));
            this.btnClear.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnClear.Name = "btnClear";
            this.btnClear.Size = new System.Drawing.Size(117, 24);
            this.btnClear.Text = "Clear Results";
            this.btnClear.Click += new System.EventHandler(this.btnClear_Click);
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
            // toolStripSeparator1
            // 
            this.toolStripSeparator1.Name = "toolStripSeparator1";
            this.toolStripSeparator1.Size = new System.Drawing.Size(6, 27);
            // 
            // btnReport
            // 
            this.btnReport.Image = ((System.Drawing.Image)(resources.GetObject("btnReport.Image")));
            this.btnReport.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnReport.Name = "btnReport";
            this.btnReport.RightToLeftAutoMirrorImage = true;
            this.btnReport.Size = new System.Drawing.Size(148, 24);
            this.btnReport.Text = "Resilience Report";
            this.btnReport.Click += new System.EventHandler(this.btnReport_Click);
            // 
            // btnSummary
            // 
            this.btnSummary.Image = ((System.Drawing.Image)(resources.GetObject("btnSummary.Image")));
            this.btnSummary.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnSummary.Name = "btnSummary";
            this.btnSummary.Size = new System.Drawing.Size(95, 24);
            this.btnSummary.Text = "Summary";
            this.btnSummary.ToolTipText = "Outage Summary";
            this.btnSummary.Visible = false;
            // 
            // btnMap
            // 
            this.btnMap.Image = ((System.Drawing.Image)(resources.GetObject("btnMap.Image")));
            this.btnMap.ImageTransparentColor = System.Drawing.Color.Magenta;
            this.btnMap.Name = "btnMap";
            this.btnMap.Size = new System.Drawing.Size(106, 24);
            this.btnMap.Text = "Worst Case";
            this.btnMap.ToolTipText = "Create a worst case map";
            this.btnMap.Visible = false;
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(23, 27);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(70, 20);
            this.label2.TabIndex = 68;
            this.label2.Text = "EPS time:";
            // 
            // cmbTime
            // 
            this.cmbTime.FormattingEnabled = true;
            this.cmbTime.Location = new System.Drawing.Point(235, 24);
            this.cmbTime.Margin = new System.Windows.Forms.Padding(3, 4, 3, 4);
            this.cmbTime.Name = "cmbTime";
            this.cmbTime.Size = new System.Drawing.Size(116, 28);
            this.cmbTime.TabIndex = 67;
            // 
            // frmResilence
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(685, 468);
            this.Controls.Add(this.toolStrip1);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.pictureBox1);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmResilence";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Pipe Criticality Analysis";
            ((System.ComponentModel.ISupportInitialize)(this.pictureBox1)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.toolStrip1.ResumeLayout(false);
            this.toolStrip1.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
        #endregion
    }
}
