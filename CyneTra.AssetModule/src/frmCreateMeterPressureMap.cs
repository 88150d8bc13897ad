/*
 * Lets the user pick a meter point layer, its linking fields, an elevation source and display
 * options, and then builds a "MeterDisplay" point layer that shows the estimated water pressure at
 * each meter. The settings live in one shared DemandManagementInfo object: InitAsync fills the
 * combos from the active map and ReadDataAsync loads the saved values into them. The Create button
 * runs SaveData, validates the input and opens a progress form. That form's BackgroundWorker runs
 * DoWorkCreatePressureMap, which reads the controls on the UI dispatcher and waits on
 * CreateConnectionAsync. CreateConnectionAsync rewrites the feature class, using GetMeterPressure
 * to adjust the model node pressures for the elevation of each meter, and then sets the renderer
 * and the labels.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using System;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using CyneTra.AssetModule.Utl;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using ArcGIS.Core.CIM;
using CyneTra.Core.Water;
using CyneTra.Core.Utl;

namespace CyneTra.AssetModule
{
    internal partial class frmCreateMeterPressureMap : Form
    {
        #region Private members

        /// <summary>
        /// Settings object passed to InitAsync. ReadDataAsync copies it into the controls, SaveData
        /// copies the controls back into it and persists it, and the worker reads PressureDecimal
        /// from it rather than from cmbDecimal.
        /// </summary>
        private DemandManagementInfo m_pDemandMgrInfo = null;
        /// <summary>
        /// True from the start of InitAsync until ReadDataAsync ends. While it is set,
        /// cmbMeterLayer_SelectedIndexChanged ignores selection changes, so the field combos are
        /// reloaded only once, inside ReadDataAsync.
        /// </summary>
        private bool m_bInit = false;

        #endregion

        #region Constructor

        /// <summary>
        /// Only builds the controls. InitAsync must be called before the form is shown, or the
        /// combos stay empty and m_pDemandMgrInfo stays null.
        /// </summary>
        public frmCreateMeterPressureMap()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The init flag is set before the meter combo is filled, because PopulateMeterLayerCombo
        /// can set SelectedIndex and so fire the change handler. The result is whatever
        /// ReadDataAsync returns.
        /// </summary>
        public async Task<bool> InitAsync(DemandManagementInfo pDemandMgrInfo)
        {
            m_bInit = true;

            m_pDemandMgrInfo = pDemandMgrInfo;

            this.PopulateMeterLayerCombo();

            // Checking a radio button fires optPipe_CheckedChanged, so ControlStatus sets the
            // initial label text and combo visibility before the saved values are applied.
            optPipe.Checked = true;

            this.PopulateElevationDataCombo();

            // Offers 0, 1 or 2 decimal places. SaveData turns the combo text back into an integer
            // with Str2Int.
            cmbDecimal.Items.Clear();
            cmbDecimal.Items.Add("0");
            cmbDecimal.Items.Add("1");
            cmbDecimal.Items.Add("2");

            // The item order has to match the PresssureDisplayField values, because ReadDataAsync,
            // SaveData and the worker all convert between the two by casting the SelectedIndex.
            cmbPressureField.Items.Clear();
            cmbPressureField.Items.Add("Pressure @ Current Time");
            cmbPressureField.Items.Add("Min Pressure");
            cmbPressureField.Items.Add("Max Pressure");
            cmbPressureField.Items.Add("Avg Pressure");

            // Selects the saved values and clears m_bInit.
            return await this.ReadDataAsync();
        }

        #endregion

        #region Private functions

        /// <summary>
        /// Lists every point feature layer in the active map after a blank first entry. A point
        /// layer whose upper-cased name contains "METER" after its first character becomes the
        /// selection, and when several match, the last one wins. For example, "WaterMeters" gives
        /// index 5 and is selected, while "Meters" gives index 0 and is not.
        /// </summary>
        private void PopulateMeterLayerCombo()
        {
            // With no active map view, the combo keeps its designer state and has no items.
            if (MapView.Active == null)
                return;

            var layers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();

            cmbMeterLayer.Items.Clear();
            // The blank entry lets the user choose no layer. okButton_Click rejects that choice.
            cmbMeterLayer.Items.Add("");
            foreach (var layer in layers)
            {
                if (layer.ShapeType != ArcGIS.Core.CIM.esriGeometryType.esriGeometryPoint)
                {
                    continue;
                }

                cmbMeterLayer.Items.Add(layer.Name);
                if (layer.Name.ToUpper().IndexOf("METER") > 0)
                {
                    cmbMeterLayer.SelectedIndex = cmbMeterLayer.Items.Count - 1;
                }
            }
        }

        /// <summary>
        /// Lists every raster layer as a possible DEM source and selects the first one if any
        /// exist. There is no blank entry, so a DEM layer is selected whenever the map has one.
        /// </summary>
        private void PopulateElevationDataCombo()
        {
            if (MapView.Active == null)
                return;

            var layers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<RasterLayer>();

            cmbElevationLayer.Items.Clear();
            foreach (var layer in layers)
            {
                cmbElevationLayer.Items.Add(layer.Name);
            }

            if (cmbElevationLayer.Items.Count > 0)
                cmbElevationLayer.SelectedIndex = 0;
        }

        /// <summary>
        /// Read data from meter layer and settings
        /// </summary>
        /// <returns>True on success</returns>
        private async Task<bool> ReadDataAsync()
        {
            // The layer is selected first and the field combos are rebuilt before the saved field
            // names are selected, because ResetMeterLayerControls clears those combos. m_bInit is
            // still true, so this selection does not trigger a second reload through the change
            // handler.
            WinControl.SelectComboItem(cmbMeterLayer, m_pDemandMgrInfo.MeterLayer);

            await this.ResetMeterLayerControls();

            WinControl.SelectComboItem(cmbMeterJunctionIDFld, m_pDemandMgrInfo.MeterJunctionIDField);
            WinControl.SelectComboItem(cmbMeterPipeIDFld, m_pDemandMgrInfo.MeterPipeIDField);
            WinControl.SelectComboItem(cmbElevationField, m_pDemandMgrInfo.MeterElevationField);
            WinControl.SelectComboItem(cmbMeterIDFld, m_pDemandMgrInfo.MeterIDField);

            // Each assignment fires a CheckedChanged handler, so ControlStatus runs again and the
            // visible ID-field combo follows the saved connect option.
            optJunction.Checked = (m_pDemandMgrInfo.MeterConnectOption == MeterConnectOption.JUNCTION);
            optPipe.Checked = (m_pDemandMgrInfo.MeterConnectOption == MeterConnectOption.PIPE);

            //meter elevation data source
            optElevationField.Checked = (m_pDemandMgrInfo.ElevationDataOption == ElevationDataOption.DATAFIELD);
            // Likewise re-enables only the combo that belongs to the saved elevation option.
            optElevationLayer.Checked = (m_pDemandMgrInfo.ElevationDataOption == ElevationDataOption.DEM);
            WinControl.SelectComboItem(cmbElevationLayer, m_pDemandMgrInfo.ElevationLayer);

            //display settings
            cmbPressureField.SelectedIndex = (int)m_pDemandMgrInfo.PresssureDisplayField;
            chkLabel.Checked = m_pDemandMgrInfo.PressureLabel;
            chkUnit.Checked = m_pDemandMgrInfo.PressureUnit;
            // The text is set rather than an index, so a saved value outside 0–2 still appears in
            // the editable combo.
            cmbDecimal.Text = m_pDemandMgrInfo.PressureDecimal.ToString();

            // From here on, when the user changes the meter layer, the field lists are reloaded.
            m_bInit = false;

            return true;
        }

        /// <summary>
        /// Save data to core wrokspace database & other settings
        /// </summary>
        /// <returns>True on success</returns>
        private bool SaveData()
        {
            // Every control is copied into the settings object and persisted. Nothing is checked
            // here, so empty layer or field names are saved before okButton_Click validates them.
            // The method returns true on every path in this code.
            m_pDemandMgrInfo.MeterLayer = cmbMeterLayer.Text;
            m_pDemandMgrInfo.MeterJunctionIDField = cmbMeterJunctionIDFld.Text;
            m_pDemandMgrInfo.MeterIDField = cmbMeterIDFld.Text;
            m_pDemandMgrInfo.MeterPipeIDField = cmbMeterPipeIDFld.Text;
            m_pDemandMgrInfo.MeterElevationField = cmbElevationField.Text;

            // Any state other than a checked Junction option is stored as PIPE.
            m_pDemandMgrInfo.MeterConnectOption = optJunction.Checked ? MeterConnectOption.JUNCTION : MeterConnectOption.PIPE;

            //meter elevation data source
            m_pDemandMgrInfo.ElevationDataOption = optElevationField.Checked ? ElevationDataOption.DATAFIELD : ElevationDataOption.DEM;
            m_pDemandMgrInfo.ElevationLayer = cmbElevationLayer.Text;

            //display settings
            m_pDemandMgrInfo.PresssureDisplayField = (PresssureDisplayField)cmbPressureField.SelectedIndex;
            m_pDemandMgrInfo.PressureLabel = chkLabel.Checked;
            m_pDemandMgrInfo.PressureUnit = chkUnit.Checked;

            // Only the decimal count is parsed from text. Every other value is taken as the
            // control text or checked state.
            m_pDemandMgrInfo.PressureDecimal = CyneTra.Core.Utl.StringHandling.Str2Int(cmbDecimal.Text);

            AssetService.GetInstance().SaveDemandManagementInfo(m_pDemandMgrInfo);

            return true;
        }



        /// <summary>
        /// The settings are saved before validation, so even a rejected attempt leaves its choices
        /// persisted. The check covers only the ID field of the chosen connection type: the pipe
        /// combo in Pipe mode, the junction combo otherwise.
        /// </summary>
        private async void okButton_Click(object sender, EventArgs e)
        {
            //save first
            if (!this.SaveData())
                return;

            string sLayer = cmbMeterLayer.Text;
            string sField = "";
            string sType = "pipe";

            if (optPipe.Checked)
            {
                sField = cmbMeterPipeIDFld.Text;
                sType = "pipe";
            }
            else
            {
                sField = cmbMeterJunctionIDFld.Text;
                sType = "junction";
            }

            if (string.IsNullOrEmpty(sLayer))
            {
                MessageBox.Show("Please select a meter layer.", "Meter Pressure Map");
                return;
            }
            if (string.IsNullOrEmpty(sField))
            {
                MessageBox.Show("Please select a " + sType + " ID field of the meter layer.", "Meter Pressure Map");
                return;
            }

            // Cancelable is set so that the progress form can offer cancellation. The insert loop
            // in CreateConnectionAsync checks CancellationPending on each asset row.
            ProgressStatusInfo pProgressInfo = new ProgressStatusInfo("Meter Pressure Map Status");
            pProgressInfo.Cancelable = true;

            var frm = new frmCreateProgressStatus();
            // The handler is attached before Init is called. If Init returns false, the progress
            // form is never shown.
            frm.BackgroundWorker.DoWork += DoWorkCreatePressureMap;
            if (!frm.Init(pProgressInfo, true))
                return;

            frm.Show();
        }

        /// <summary>
        /// Runs on the worker thread. The WinForms controls are read inside a Dispatcher.Invoke on
        /// the UI thread and copied into locals, and the long-running work then happens outside the
        /// delegate. Any exception from the creation task is caught at the end and its message is
        /// shown.
        /// </summary>
        private void DoWorkCreatePressureMap(object sender, DoWorkEventArgs e)
        {
            try
            {
                string sLayer = "";
                string sField = "";
                bool bIsPipe = true;
                bool bUsDEM = false;
                string sElevationFld = "";
                string sDEMLayer = "";
                bool bLabel = false;
                bool bUnit = false;
                string sMeterIDFld = "";
                // Default field for the renderer and labels, used when the display index matches
                // no case.
                string sPressureDisplayField = "Pressure";

                FeatureLayer pDemandLayer = null;

                // Invoke blocks until the delegate has finished, so every local below is filled
                // before CreateConnectionAsync is called. A return inside the delegate leaves only
                // the delegate.
                System.Windows.Application.Current.Dispatcher.Invoke(delegate
                {                    
                    sLayer = cmbMeterLayer.Text;
                    sField = cmbMeterPipeIDFld.Text;
                    bIsPipe = optPipe.Checked;
                    bUsDEM = optElevationLayer.Checked;
                    sElevationFld = cmbElevationField.Text;
                    sDEMLayer = cmbElevationLayer.Text;
                    bLabel = chkLabel.Checked;
                    bUnit = chkUnit.Checked;

                    // Repeats the checks from okButton_Click, with a different message title, on
                    // the values read now.
                    string sType = "pipe";

                    if (optPipe.Checked)
                    {
                        sField = cmbMeterPipeIDFld.Text;
                        sType = "pipe";
                    }
                    else
                    {
                        sField = cmbMeterJunctionIDFld.Text;
                        sType = "junction";
                    }

                    if (string.IsNullOrEmpty(sLayer))
                    {
                        MessageBox.Show("Please select a meter layer.", "Meter Connection");
                        return;
                    }
                    if (string.IsNullOrEmpty(sField))
                    {
                        MessageBox.Show("Please select a " + sType + " ID field of the meter layer.", "Meter Connection");
                        return;
                    }

                    // Takes the first feature layer with this name, searching inside group layers
                    // as well. Its fields are later searched for meters that match each asset ID.
                    pDemandLayer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
                    if (pDemandLayer == null)
                    {
                        ServiceModule.ShowMsg("Could not find the meter layer.", MessageCategory.Error);
                        return;
                    }
                    sMeterIDFld = cmbMeterIDFld.Text;

                    // Maps the chosen statistic to the output field that CreateConnectionAsync
                    // writes it into: current pressure to Pressure, min to Custom1, max to Custom2
                    // and avg to Custom3. This way the renderer and the labels show the chosen
                    // statistic.
                    PresssureDisplayField nField = (PresssureDisplayField)cmbPressureField.SelectedIndex;
                    switch (nField)
                    {
                        case PresssureDisplayField.Pressure:
                            sPressureDisplayField = "Pressure";
                            break;
                        case PresssureDisplayField.MinPressure:
                            sPressureDisplayField = "Custom1";
                            break;
                        case PresssureDisplayField.MaxPressure:
                            sPressureDisplayField = "Custom2";
                            break;
                        case PresssureDisplayField.AvgPressure:
                            sPressureDisplayField = "Custom3";
                            break;
                        default:
                            sPressureDisplayField = "Pressure";
                            break;
                    }

                });

                // The status info comes from the progress form's shared instance. Its Worker and
                // WorkEventArgs are used by the insert loop to report progress and to mark
                // cancellation.
                BackgroundWorker bkWorker = (sender as BackgroundWorker);
                ProgressStatusInfo pStatusInfo = frmCreateProgressStatus.GetInstance().StatusInfo;
                pStatusInfo.Worker = bkWorker;
                pStatusInfo.WorkEventArgs = e;
                pStatusInfo.Message = "Creating meter pressure map...";

                // The decimal count comes from the settings object that SaveData filled, not from
                // the combo read above.
                var task = this.CreateConnectionAsync(bIsPipe, pDemandLayer, sField, sMeterIDFld, bUsDEM, sElevationFld, sDEMLayer, sPressureDisplayField, bLabel, bUnit, m_pDemandMgrInfo.PressureDecimal,pStatusInfo);

                // Blocks this worker thread, polling every 100 ms and calling DoEvents, until the
                // async work ends. A fault in the task comes out of Wait as an AggregateException,
                // which is caught below.
                while (!task.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }               
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }

        }


        /// <summary>
        /// Checks the model, the asset layer mapping and the required fields, then picks the asset
        /// rows: the layer selection, or the whole layer when nothing is selected. Inside one
        /// QueuedTask it empties and refills the MeterDisplay feature class with one point per
        /// meter, then sets a class-breaks renderer on sPressureDisplayFld and configures the
        /// labels. Every validation failure shows a message and returns without changing the layer.
        /// </summary>
        private async Task CreateConnectionAsync(bool bIsPipe, FeatureLayer pMeterLayer, string sAssetIDFld, string sMeterIDFld, bool bUseDEM,string sElevationFld,string sDEMLayer,string sPressureDisplayFld,bool bLabel,bool bUnit,int nDecimal, ProgressStatusInfo pStatusInfo = null)
        {
            var pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            var mapView = MapView.Active;
            if (mapView == null)
                return;

            string sMessageTitle = "Meter Pressure Map";
            var pModelInfo = ModelService.GetInstance().ModelInfo;
            // The model must hold at least one junction. Even in pipe mode, meter values come from
            // junctions.
            if (pModelInfo == null || pModelInfo.Junctions == null || pModelInfo.Junctions.Count < 1)
            {
                MessageBox.Show("Digital Twin data is empty.", sMessageTitle);
                return;
            }

            //asset layer
            string sAssetLayer = "";
            string sField = "";
            // The asset layer and its ID field come from the registration info for pipes or
            // junctions, not from the meter layer.
            if (bIsPipe)
            {
                sAssetLayer = pRegInfo.GetPipeLayerMappingInfo().LayerName;
                sField = pRegInfo.GetPipeLayerMappingInfo().IDField;
            }
            else
            {
                sAssetLayer = pRegInfo.GetJunctionLayerMappingInfo().LayerName;
                sField = pRegInfo.GetJunctionLayerMappingInfo().IDField;
            }

            if (string.IsNullOrEmpty(sAssetLayer))
            {
                MessageBox.Show("Asset layer is empty.", sMessageTitle);
                return;
            }
            if (string.IsNullOrEmpty(sField))
            {
                MessageBox.Show("Asset ID field is empty.", sMessageTitle);
                return;
            }
            FeatureLayer pAssetLayer = MapView.Active.Map.FindLayers(sAssetLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (pAssetLayer == null)
            {
                ServiceModule.ShowMsg("Could not find the asset layer.", MessageCategory.Error);
                return;
            }
            
            // FindFieldAsync returns a field index, and a negative value means the field is
            // missing. The index is used later to read each asset's ID.
            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find asset ID field '" + sField + "'.", MessageCategory.Error);
                return;
            }

            //meter layer
            int nMeterIDFld = -1;
            if (!string.IsNullOrEmpty(sMeterIDFld))
            {
                nMeterIDFld = await LayerWrapper.FindFieldAsync(pMeterLayer, sMeterIDFld);
                if (nMeterIDFld < 0)
                {
                    ServiceModule.ShowMsg("Could not find meter ID field '" + sMeterIDFld + "'.", MessageCategory.Error);
                    return;
                }
            }


            // Only one elevation source is set up: pRaster when bUseDEM is true, nElevationFld
            // otherwise. The insert loop reads only the matching one.
            int nElevationFld = -1;
            Raster pRaster = null;
            //meter elevation
            if (bUseDEM)
            {
                if (string.IsNullOrEmpty(sDEMLayer))
                {
                    MessageBox.Show("DEM layer is empty.", sMessageTitle);
                    return;
                }
                var pRasterLayer = MapView.Active.Map.FindLayers(sDEMLayer, true).OfType<RasterLayer>().FirstOrDefault();
                if (pRasterLayer != null)
                {
                    // GetRaster is called inside QueuedTask.Run because ArcGIS Pro layer access
                    // has to run on its main CIM thread.
                    await QueuedTask.Run(() => pRaster = pRasterLayer.GetRaster());
                }
                if (pRaster == null)
                {
                    MessageBox.Show("DEM data is empty.", sMessageTitle);
                    return;
                }

            }
            else
            {
                if (string.IsNullOrEmpty(sElevationFld))
                {
                    MessageBox.Show("Meter elevation field is empty.", sMessageTitle);
                    return;
                }
                nElevationFld = await LayerWrapper.FindFieldAsync(pMeterLayer, sElevationFld);
                if (nElevationFld < 0)
                {
                    ServiceModule.ShowMsg("Could not find meter elevation field '" + sElevationFld + "'.", MessageCategory.Error);
                    return;
                }
            }

            //find asset features which intersect water network model
            int nTotal = 0;
            RowCursor pAssetCursor = null;

            // A non-empty selection on the asset layer limits the run to the selected features,
            // and nTotal becomes the selection count used for progress.
            await QueuedTask.Run(async () =>
            {
                Selection pSelection = pAssetLayer.GetSelection();
                if (pSelection != null && pSelection.GetCount() > 0)
                {
                    nTotal = (int)pSelection.GetCount();
                    pAssetCursor = await LayerWrapper.Search(pSelection, true);
                }                
            });

            //no selection: use all asset features
            if (pAssetCursor == null)
            {
                // With no selection, every asset feature is processed.
                nTotal = (int)await LayerWrapper.GetCount(pAssetLayer);
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);
            }
           
            // No rows, or no cursor, ends the method silently.
            if (nTotal<1 || pAssetCursor == null)
                return;

            // Both dictionaries are keyed by model ID strings. Each asset's ID value from the
            // asset layer is looked up in them directly.
            var pJunctionDict = pModelInfo.GetJunctionDictionary();
            var pPipeDict = pModelInfo.GetPipeDictionary(false);

            // The unit system and the pressure unit are read once and passed to GetMeterPressure
            // for every meter.
            bool bIsUSUnit = pModelInfo.IsUSUnit();
            var nPressUnit = pModelInfo.GetPressureUnit();
                     
            
            //create meter pressure map
            try
            {
                Row pRow = null;
                string sAssetID = "";

                // All geodatabase edits, the renderer change and the label change run inside this
                // single QueuedTask.
                await QueuedTask.Run(async () =>
                {
                    //create "MeterDisplay" layer
                    FeatureLayer featLayer = LayerWrapper.GetFeatureLayer("MeterDisplay");
                    // An existing "MeterDisplay" layer is reused. Otherwise a geodatabase named
                    // after the project key plus ".gdb" is created with the map's spatial
                    // reference, and a layer is made from its MeterDisplay class. Any failure here
                    // ends the task silently.
                    if (featLayer == null)
                    {
                        //create layer here
                        string sGeoDbPath = CyneTra.Application.ProjectService.GetInstance().GetProjectKey();
                        if (string.IsNullOrEmpty(sGeoDbPath))
                            return;

                        sGeoDbPath += ".gdb";

                        if (!GISTools.CreateMeterGeodatabase(sGeoDbPath, MapView.Active.Map.SpatialReference))
                            return;

                        featLayer = await LayerWrapper.CreateFeatureLayerAsync(sGeoDbPath + "\\MeterDisplay", "MeterDisplay");
                    }
                    if (featLayer == null)
                        return;


                    // The raster width and height are read once and passed to GetPointElevation
                    // for each meter. Both stay 0 when elevations come from a field.
                    double width = 0;
                    double height = 0;
                    if (bUseDEM)
                    {
                        width = pRaster.GetWidth();
                        height = pRaster.GetHeight();
                    }

                    var featClass = featLayer.GetFeatureClass();

                    // A QueryFilter with no clause matches every row, so each run replaces the
                    // whole contents of the previous map.
                    featClass.DeleteRows(new QueryFilter());

                    // One row buffer is reused for every insert. Each field that exists is
                    // overwritten before every Insert, so no value carries over from the previous
                    // meter.
                    using (InsertCursor pInsertCursor = featClass.CreateInsertCursor())
                    using (RowBuffer pRowBuffer = featClass.CreateRowBuffer())
                    {
                        int nCounter = 0;
                        int nProgress = 0;
                        while (pAssetCursor.MoveNext())
                        {
                            // Percent = 100 * nCounter / nTotal in integer arithmetic. For
                            // example, 37 of 120 gives 3700 / 120 = 30. Progress is reported only
                            // when the percent rises above the highest so far, so each value is
                            // reported at most once. Skipped assets still advance the counter. On
                            // cancellation, the rows already inserted are still flushed after the
                            // loop.
                            if (pStatusInfo != null && nTotal > 0)
                            {
                                if (pStatusInfo.Worker.CancellationPending)
                                {
                                    pStatusInfo.WorkEventArgs.Cancel = true;
                                    break;
                                }
                                nProgress = 100 * nCounter / nTotal;
                                if (nProgress > pStatusInfo.HighestPercentageReached)
                                {
                                    pStatusInfo.HighestPercentageReached = nProgress;
                                    pStatusInfo.Worker.ReportProgress(nProgress);
                                }
                                nCounter++;
                            }

                            pRow = pAssetCursor.Current;

                            // Rows with an empty asset ID are skipped.
                            sAssetID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
                            if (string.IsNullOrEmpty(sAssetID))
                                continue;

                            // An asset counts only if the model holds it under the same ID and it
                            // has at least one output entry.
                            if (bIsPipe)
                            {
                                //check pipe
                                if (!pPipeDict.ContainsKey(sAssetID))
                                    continue;
                                if (pPipeDict[sAssetID].Output == null || pPipeDict[sAssetID].Output.Count < 1)
                                    continue;
                            }
                            else
                            {
                                //check junction
                                if (!pJunctionDict.ContainsKey(sAssetID))
                                    continue;
                                if (pJunctionDict[sAssetID].Output == null || pJunctionDict[sAssetID].Output.Count < 1)
                                    continue;

                            }



                            //find meter features
                            RowCursor pCursor = await LayerWrapper.Search(pMeterLayer, sAssetIDFld + "='" + sAssetID.Replace("'", "''") + "'");
                            // The search just above returns meters whose asset ID field equals
                            // sAssetID. Single quotes are doubled to keep the clause valid, so A'1
                            // becomes A''1. A null cursor skips the asset.
                            if (pCursor == null)
                                continue;

                            // The "From" values are the model node results that get projected onto
                            // each meter: the junction itself in junction mode, or an end node of
                            // the pipe in pipe mode.
                            double rFromElevation = 0;
                            double rFromPressure = 0;
                            double rFromMinPressure = 0;
                            double rFromMaxPress = 0;
                            double rFromAvgPressure = 0;
                            string sFromNode = "";
                            string sToNode = "";

                            MapPoint pFromPoint = null;
                            MapPoint pToPoint = null;
                            bool bUpdated = false;

                            // A pipe needs both end node IDs. The cursor is disposed on each early
                            // continue.
                            if (bIsPipe)
                            {
                                sFromNode = pPipeDict[sAssetID].FromNodeId;
                                sToNode = pPipeDict[sAssetID].ToNodeId;
                                if (string.IsNullOrEmpty(sFromNode) || string.IsNullOrEmpty(sToNode))
                                {
                                    pCursor.Dispose();
                                    continue;
                                }

                                // A point is built only for end nodes found in the junction
                                // dictionary. A missing node leaves its point null.
                                if (pJunctionDict.ContainsKey(sFromNode))
                                {
                                    pFromPoint = MapPointBuilderEx.CreateMapPoint(pJunctionDict[sFromNode].X, pJunctionDict[sFromNode].Y);
                                }
                                if (pJunctionDict.ContainsKey(sToNode))
                                {
                                    pToPoint = MapPointBuilderEx.CreateMapPoint(pJunctionDict[sToNode].X, pJunctionDict[sToNode].Y);
                                }
                                if (pFromPoint == null && pToPoint == null)
                                {
                                    pCursor.Dispose();
                                    continue;
                                }

                                // If only one end node is known, its elevation and pressures are
                                // used for every meter on the pipe, and bUpdated stops the choice
                                // of nearest node per meter. GetSummaryValue(4), (5) and (10) feed
                                // the Custom1, Custom2 and Custom3 outputs.
                                if (pFromPoint == null)
                                {
                                    rFromElevation = pJunctionDict[sToNode].Elevation;
                                    rFromPressure = pJunctionDict[sToNode].GetOutputValue("Pressure");
                                    rFromMinPressure = pJunctionDict[sToNode].GetSummaryValue(4);
                                    rFromMaxPress = pJunctionDict[sToNode].GetSummaryValue(5);
                                    rFromAvgPressure = pJunctionDict[sToNode].GetSummaryValue(10);
                                    bUpdated = true;
                                }
                                else if (pToPoint == null)
                                {
                                    rFromElevation = pJunctionDict[sFromNode].Elevation;
                                    rFromPressure = pJunctionDict[sFromNode].GetOutputValue("Pressure");
                                    rFromMinPressure = pJunctionDict[sFromNode].GetSummaryValue(4);
                                    rFromMaxPress = pJunctionDict[sFromNode].GetSummaryValue(5);
                                    rFromAvgPressure = pJunctionDict[sFromNode].GetSummaryValue(10);
                                    bUpdated = true;
                                }

                            }
                            else
                            {
                                // In junction mode, the node values come from the asset junction
                                // and are the same for all of its meters.
                                rFromElevation = pJunctionDict[sAssetID].Elevation;
                                rFromPressure = pJunctionDict[sAssetID].GetOutputValue("Pressure");
                                rFromMinPressure = pJunctionDict[sAssetID].GetSummaryValue(4);
                                rFromMaxPress = pJunctionDict[sAssetID].GetSummaryValue(5);
                                rFromAvgPressure = pJunctionDict[sAssetID].GetSummaryValue(10);
                            }


                            Feature pFeature = null;
                            MapPoint pMapPoint = null;
                            double rToElevation = 0;
                            double rToPressure = 0;
                            double rToMinPressure = 0;
                            double rToMaxPress = 0;
                            double rToAvgPressure = 0;

                            // Each matching meter feature becomes one output point. Features whose
                            // shape is null are skipped.
                            while (pCursor.MoveNext())
                            {
                                pFeature = (Feature)pCursor.Current;
                                pMapPoint = (MapPoint)pFeature.GetShape();
                                if (pMapPoint == null)
                                    continue;


                                // An elevation of 0 makes GetMeterPressure return the node
                                // pressure unchanged.
                                rToElevation = 0; //node elevation
                                if (bUseDEM)
                                {
                                    //get elevation from the DEM layer
                                    rToElevation = GISTools.GetPointElevation(pRaster, pMapPoint, width, height);
                                }
                                else
                                {
                                    //get elevation from the meter elevation field
                                    rToElevation = StringHandling.DBObj2Dbl(pFeature[nElevationFld]);

                                }

                                // When both end points are known, each meter takes its values from
                                // the nearer end node. For example, a meter 10 away from the from
                                // node and 40 away from the to node uses the from node. The test
                                // is strict, so a tie goes to the to node.
                                if (bIsPipe && !bUpdated)
                                {
                                    //calculate the distance between the meter and two segment nodes
                                    if (GeometryWrapper.GetDistance(pMapPoint, pFromPoint) < GeometryWrapper.GetDistance(pMapPoint, pToPoint))
                                    {
                                        rFromElevation = pJunctionDict[sFromNode].Elevation;
                                        rFromPressure = pJunctionDict[sFromNode].GetOutputValue("Pressure");
                                        rFromMinPressure = pJunctionDict[sFromNode].GetSummaryValue(4);
                                        rFromMaxPress = pJunctionDict[sFromNode].GetSummaryValue(5);
                                        rFromAvgPressure = pJunctionDict[sFromNode].GetSummaryValue(10);
                                    }
                                    else
                                    {
                                        rFromElevation = pJunctionDict[sToNode].Elevation;
                                        rFromPressure = pJunctionDict[sToNode].GetOutputValue("Pressure");
                                        rFromMinPressure = pJunctionDict[sToNode].GetSummaryValue(4);
                                        rFromMaxPress = pJunctionDict[sToNode].GetSummaryValue(5);
                                        rFromAvgPressure = pJunctionDict[sToNode].GetSummaryValue(10);
                                    }
                                }

                                // All four statistics are shifted by the same elevation difference
                                // between the node and the meter.
                                rToPressure = GetMeterPressure(bIsUSUnit, nPressUnit, rFromPressure, rFromElevation, rToElevation);
                                rToMinPressure = GetMeterPressure(bIsUSUnit, nPressUnit, rFromMinPressure, rFromElevation, rToElevation);
                                rToMaxPress = GetMeterPressure(bIsUSUnit, nPressUnit, rFromMaxPress, rFromElevation, rToElevation);
                                rToAvgPressure = GetMeterPressure(bIsUSUnit, nPressUnit, rFromAvgPressure, rFromElevation, rToElevation);

                                // The shape is always written. Other fields are written only if
                                // the class has them. Pressures are rounded to nDecimal places
                                // with Math.Round's default round-half-to-even rule, so 42.367
                                // with 1 decimal gives 42.4. Elevation is not rounded.
                                pRowBuffer["Shape"] = pMapPoint; //Point geometry
                                if (pRowBuffer.FindField("AssetID") >= 0) pRowBuffer["AssetID"] = sAssetID;
                                if (pRowBuffer.FindField("Pressure") >= 0) pRowBuffer["Pressure"] = Math.Round(rToPressure, nDecimal);
                                if (pRowBuffer.FindField("Custom1") >= 0) pRowBuffer["Custom1"] = Math.Round(rToMinPressure, nDecimal);
                                if (pRowBuffer.FindField("Custom2") >= 0) pRowBuffer["Custom2"] = Math.Round(rToMaxPress, nDecimal);
                                if (pRowBuffer.FindField("Custom3") >= 0) pRowBuffer["Custom3"] = Math.Round(rToAvgPressure, nDecimal);
                                if (pRowBuffer.FindField("Elevation") >= 0) pRowBuffer["Elevation"] = rToElevation;
                                // MeterID comes from the chosen meter ID field if one was found,
                                // otherwise from the meter's object ID as text.
                                if (pRowBuffer.FindField("MeterID") >= 0)
                                {
                                    if (nMeterIDFld >= 0)
                                        pRowBuffer["MeterID"] = StringHandling.DBObj2Str(pFeature[nMeterIDFld]);
                                    else
                                        pRowBuffer["MeterID"] = pFeature.GetObjectID().ToString();
                                }

                                // Inserts the current buffer values as a new row. The buffer is
                                // then refilled for the next meter.
                                pInsertCursor.Insert(pRowBuffer);

                                pFeature = null;
                                pMapPoint = null;
                            }

                            // Per-asset references are cleared and the meter cursor is disposed
                            // before the next asset row.
                            pRow = null;
                            sAssetID = null;
                            pCursor.Dispose();
                            pCursor = null;
                            sFromNode = null;
                            sToNode = null;
                            pFromPoint = null;
                            pToPoint = null;

                        }

                        // Flush runs after both normal completion and a cancellation break.
                        pInsertCursor.Flush();
                    }

                    //update meter pressure field with classbreaks
                    var sym = MappingTool.GetDefaultSymbolRef(true, (int)WaterAssetType.Junction);
                    CIMClassBreaksRenderer renderer = new CIMClassBreaksRenderer
                    {
                        ClassBreakType = ArcGIS.Core.CIM.ClassBreakType.GraduatedColor,
                        ClassificationMethod = ClassificationMethod.EqualInterval,
                        Field = sPressureDisplayFld,
                        Breaks = MappingTool.GetPressureClassBreaks(sym).ToArray(),
                        MinimumBreak = -9999999999
                    };

                    featLayer?.SetRenderer(renderer);

                    //set ranking label
                    if (!bLabel)
                    {
                        // With labels off, the label expression is left as it was.
                        featLayer.SetLabelVisibility(false);
                    }
                    else
                    {
                        // The unit text is the PressureUnit enum name, appended only when Show
                        // units is checked.
                        string sUnit = "";
                        if (bUnit)
                        {
                            sUnit = nPressUnit.ToString();
                        }
                        featLayer.SetLabelVisibility(true);
                        try
                        {
                            // Rewrites only the first label class as an Arcade expression. With
                            // field Custom1 and unit name U, it becomes: return $feature.Custom1 +
                            // ' U';. Any exception here is ignored, so the renderer set above
                            // stays in place.
                            if (featLayer.GetDefinition() is CIMFeatureLayer flDef)
                            {
                                var labelClasses = flDef.LabelClasses.ToList();
                                var labelClass = labelClasses.FirstOrDefault();
                                if (labelClass != null)
                                {
                                    if (string.IsNullOrEmpty(sUnit))
                                    {
                                        labelClass.Expression = "return $feature." + sPressureDisplayFld + ";";
                                    }
                                    else
                                    {
                                        labelClass.Expression = "return $feature." + sPressureDisplayFld + " + ' " + sUnit + "';";
                                    }
                                    featLayer.SetDefinition(flDef);
                                }
                            }
                        }
                        catch (Exception)
                        {

                        }
                    }


                    // The redraw is started but not awaited.
                    mapView.RedrawAsync(true);

                });

            }
            catch (Exception ex)
            {
                // Exceptions from the feature-class work are reported here and do not reach
                // DoWorkCreatePressureMap.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }


        /// <summary>
        /// Estimates the pressure at a meter from a node pressure. The elevation difference (node
        /// minus meter) is converted as a head from feet (US) or metres (SI) into the model
        /// pressure unit and added. For example, in SI with metre units, node pressure 30, node
        /// elevation 100 and meter elevation 95 give 30 + 5 = 35. A meter elevation of 0, or one
        /// equal to the node's, returns the node pressure unchanged.
        /// </summary>
        private double GetMeterPressure(bool bIsUSUnit, PressureUnit nPressureUnit, double rJunctionPressure, double rJunctionElv, double rMeterElv)
        {
            if (rMeterElv == 0 || (rJunctionElv == rMeterElv))
                return rJunctionPressure;
            else if (bIsUSUnit)
            {
                //US  ft -> psi or m -> m
                //meter pressure = junction pressure + (junction elevation - meter elevation)
                return rJunctionPressure + ModelUtl.PressureUnitConversion(rJunctionElv - rMeterElv, PressureUnit.FEET, nPressureUnit);
            }
            else
            {
                //SI   m  -> m or MPa or kPA  or bar
                //meter pressure = junction pressure + (junction elevation - meter elevation)
                return rJunctionPressure + ModelUtl.PressureUnitConversion(rJunctionElv - rMeterElv, PressureUnit.METERS, nPressureUnit);
            }
        }

        

        /// <summary>
        /// Reloads the field lists when the user picks another meter layer. This is skipped while
        /// m_bInit is set.
        /// </summary>
        private async void cmbMeterLayer_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit)
                return;

            await this.ResetMeterLayerControls();
        }

        /// <summary>
        /// Clears the four field combos, then refills them from the chosen layer after a blank
        /// first entry. ID combos list only String fields, the elevation combo lists Double, Single
        /// and Integer fields, and the meter ID combo lists all fields. If the layer is blank or
        /// not found, the combos stay empty with no blank entry.
        /// </summary>
        private async Task ResetMeterLayerControls()
        {
            cmbMeterJunctionIDFld.Items.Clear();
            cmbMeterPipeIDFld.Items.Clear();
            cmbElevationField.Items.Clear();
            cmbMeterIDFld.Items.Clear();

            string sLayer = cmbMeterLayer.Text;
            if (string.IsNullOrEmpty(sLayer))
                return;

            var layer = MapView.Active.Map.FindLayers(sLayer, true).OfType<FeatureLayer>().FirstOrDefault();
            if (layer == null)
                return;

            var oList = await LayerWrapper.GetFields(layer);


            cmbMeterJunctionIDFld.Items.Add("");
            cmbMeterPipeIDFld.Items.Add("");
            cmbElevationField.Items.Add("");
            cmbMeterIDFld.Items.Add("");
            foreach (var fld in oList)
            {
                cmbMeterIDFld.Items.Add(fld.Name);
                if (fld.FieldType == FieldType.String)
                    cmbMeterJunctionIDFld.Items.Add(fld.Name);
                if (fld.FieldType == FieldType.String)
                    cmbMeterPipeIDFld.Items.Add(fld.Name);
                if (fld.FieldType == FieldType.Double || fld.FieldType == FieldType.Single
                    || fld.FieldType == FieldType.Integer)
                    cmbElevationField.Items.Add(fld.Name);

            }
        }

        /// <summary>
        /// Keeps the controls consistent with the options. The pipe and junction ID combos share
        /// one position, so only the one matching the connection option is visible. Each elevation
        /// combo is enabled only with its option, and Show units is enabled only when labels are
        /// on.
        /// </summary>
        private void ControlStatus()
        {
            lblAssetIDFld.Text = optPipe.Checked ? "Pipe ID field:" : "Junction ID field:";

            cmbMeterPipeIDFld.Visible = optPipe.Checked;
            cmbMeterJunctionIDFld.Visible = optJunction.Checked;

            if (optElevationField.Checked) cmbElevationField.Enabled = true; else cmbElevationField.Enabled = false;
            if (optElevationLayer.Checked) cmbElevationLayer.Enabled = true; else cmbElevationLayer.Enabled = false;

            chkUnit.Enabled = chkLabel.Checked;
        }

        /// <summary>
        /// All five option and checkbox handlers call ControlStatus, so the state of every control
        /// is recomputed whichever one changed.
        /// </summary>
        private void optPipe_CheckedChanged(object sender, EventArgs e)
        {
            this.ControlStatus();
        }

        private void optJunction_CheckedChanged(object sender, EventArgs e)
        {
            this.ControlStatus();
        }

        private void optElevationField_CheckedChanged(object sender, EventArgs e)
        {
            this.ControlStatus();
        }

        private void optElevationLayer_CheckedChanged(object sender, EventArgs e)
        {
            this.ControlStatus();
        }

        private void chkLabel_CheckedChanged(object sender, EventArgs e)
        {
            this.ControlStatus();
        }
    }

    #endregion
}
