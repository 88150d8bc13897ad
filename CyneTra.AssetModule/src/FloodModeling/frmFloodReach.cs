/*
 * Builds a flood-depth raster for one model time step from a user-chosen elevation raster layer.
 * Init must run after construction: it loads saved settings from the shared FloodModelingInfo and
 * fills the layer and time combos. Run and Worst Case first save the settings, then CreateFloodMap
 * does the work in three stages. CreateHGLAsync writes node points with a hydraulic-grade value
 * into a project file geodatabase, IDW interpolates them into an HGL raster, and the Raster
 * Calculator subtracts ground elevation to produce Flood.tif, which is added to or re-shown on the
 * map. The step and auto-step buttons move the time combo and rerun; the auto loops stop at the
 * end of the list or when m_bStop is set by Stop or by closing the form.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Analyst3D;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using DevExpress.Utils;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using System;
using System.Collections.Generic;
using System.Data.Common;
using System.Data.SqlTypes;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule.FloodModeling
{
    internal partial class frmFloodReach : Form
    {
        /// <summary>
        /// Settings object held on the AssetRegInfo singleton, so values written by SaveData stay
        /// there after this form closes; CreateFloodMap reads the layer name and node filter from
        /// here, not from the controls.
        /// </summary>
        private FloodModelingInfo m_pFloodModelingInfo = null;
        /// <summary>
        /// Time step passed to AssetModule.RefreshTimeStepOutput; set from the active model step in
        /// Init and afterwards from the time combo's selected index.
        /// </summary>
        public int m_nTimeStep = 0;
        /// <summary>
        /// True only while Init runs, so the time combo's SelectedIndexChanged handler ignores the
        /// index that InitControls sets.
        /// </summary>
        private bool m_bInit = false;
        /// <summary>
        /// Polled at the top of each auto-step loop pass; set by Stop and by FormClosed.
        /// </summary>
        private bool m_bStop = false;

        public frmFloodReach()
        {
            InitializeComponent();
        }

        public bool Init()
        {
            m_bInit = true;

            // Returns false without touching the controls when there is no registry; in that case
            // m_bInit is not reset.
            AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (assetRegInfo == null) return false;

            // Creates the settings on the registry when missing, so later openings of the form
            // reuse them.
            if (assetRegInfo.FloodModelingInfo == null)
                assetRegInfo.FloodModelingInfo = new FloodModelingInfo();

            int nActiveTime = ModelWrapper.GetActiveTimeStep();
            m_nTimeStep = nActiveTime;

            m_pFloodModelingInfo = assetRegInfo.FloodModelingInfo;

            // ReadData runs after InitControls, so a saved layer name can override the default
            // first item in the layer combo.
            bool bResult = InitControls();
            if (bResult) bResult = ReadData();

            m_bInit = false;

            return bResult;
        }

        private bool InitControls()
        {
            ModelWrapper.PopulateTimeCombo(cmbTime, true);
            // The combo index is taken as the time step; the active step is selected only when it
            // is in range. For example, step 7 with 5 items leaves the combo selection unchanged.
            if (cmbTime.Items.Count > 0 && m_nTimeStep < cmbTime.Items.Count)
            {
                cmbTime.SelectedIndex = m_nTimeStep;
            }

            txtDescription.Text = "Create flood reach in raster format.";
            PopulateElevationDataCombo();

            return true;
        }

        private void PopulateElevationDataCombo()
        {
            var mapView = MapView.Active;
            if (mapView == null) return;

            // Flattened, so raster layers inside group layers are listed too; only names are
            // stored, and CreateFloodMap later takes the first layer that matches the name.
            IEnumerable<RasterLayer> layers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<RasterLayer>();

            cmbInput.Items.Clear();
            foreach (var layer in layers)
            {
                cmbInput.Items.Add(layer.Name);
            }

            // Defaults to the first raster layer; an empty map leaves the combo empty, and
            // SaveData then rejects Run.
            if (cmbInput.Items.Count > 0) cmbInput.SelectedIndex = 0;
        }

        private bool ReadData()
        {
            // An empty saved name keeps the default selection from PopulateElevationDataCombo.
            if (!string.IsNullOrEmpty(m_pFloodModelingInfo.ElevationLyr) )
                WinControl.SelectComboItem(cmbInput, m_pFloodModelingInfo.ElevationLyr, "");

            chkFloodedNode.Checked = m_pFloodModelingInfo.FloodedNode;

            return true;
        }

        /// <summary>
        /// Must run before CreateFloodMap, which reads ElevationLyr and FloodedNode from the
        /// settings object; returns false and shows the error label when no layer name is entered.
        /// </summary>
        private bool SaveData()
        {
            if (string.IsNullOrWhiteSpace(cmbInput.Text))
            {
                lblError.Text = "Elevation layer can not be empty.";
                lblError.Visible = true;
                return false;
            }

            m_pFloodModelingInfo.ElevationLyr = cmbInput.Text;
            m_pFloodModelingInfo.FloodedNode = chkFloodedNode.Checked;

            return true;
        }

        private async Task<string> CreateHGLAsync(bool bWorstCase)
        {
            // An empty string is the failure signal; CreateFloodMap then hides any existing
            // Flood.tif and stops.
            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (pModelInfo == null) return "";

            if (!pModelInfo.HasAssets(true))
            {
                lblError.Text = "Node data is empty.";
                lblError.Visible = true;
                return "";
            }

            bool bApplySelection = false;
            HashSet<string> pList = null;
            // If there is selection apply to selected nodes only it the option has been selected
            if (bApplySelection)
            {
                List<string> pNodeIDList = await ModelWrapper.GetSelectionIDListAsync(true);
                if (pNodeIDList == null || pNodeIDList.Count < 1)
                {
                    lblError.Text = "Node selection is empty.";
                    lblError.Visible = true;
                    return "";
                }

                pList = new HashSet<string>(pNodeIDList);
            }

            // Get spatial reference
            FeatureLayer pJunctionLayer = AssetModule.GetJunctionLayer();
            if (pJunctionLayer == null)
            {
                lblError.Text = "Could not locate Junction layer.";
                lblError.Visible = true;
                return "";
            }

            // The junction layer's spatial reference is used for the point feature class, falling
            // back to the active map's.
            SpatialReference pSpatialRef = await LayerWrapper.GetSpatialReference(pJunctionLayer);
            if (pSpatialRef == null) pSpatialRef = MapView.Active.Map.SpatialReference;

            // The file geodatabase path is the project key with ".gdb" appended, e.g.
            // "C:\Work\Site1" becomes "C:\Work\Site1.gdb"; an empty key ends the run silently.
            string sPrjPath = ProjectService.GetInstance().GetProjectKey();
            if (string.IsNullOrEmpty(sPrjPath)) return "";
            sPrjPath += ".gdb";

            if ( !await GISTools.CreateHGLGeodatabase(sPrjPath, pSpatialRef) )
            {
                lblError.Text = "Could not create pour point feature class.";
                lblError.Visible = true;
                return "";
            }

            // Check if time step is active           
            AssetModule.RefreshTimeStepOutput(m_nTimeStep, false);

            // Add nodes
            Dictionary<string, HGLPoint> pNodeList = new Dictionary<string, HGLPoint>();
            // Nodes are keyed by AssetId, so when the same id appears in several node collections
            // the later one wins, in the order junctions, outfalls, dividers, storages.
            if (pModelInfo.Junctions != null && pModelInfo.Junctions.Count > 0)
            {
                foreach (Junction item in pModelInfo.Junctions)
                {
                    if (bApplySelection && !pList.Contains(item.AssetId)) continue;

                    // Each node keeps its coordinates plus current and summary values from the
                    // model output; the HGL, MaxHGL, Flooding and MaxFlooding properties used
                    // below come from this object.
                    HGLPoint pNode = new HGLPoint(item.AssetId, item.X, item.Y, item.GetOutputValue("Head"), item.GetSummaryValue(2), 
                                                    item.GetOutputValue("Flooding"), item.GetSummaryValue(11));
                    pNodeList[item.AssetId] = pNode;
                }
            }

            if (pModelInfo.Outfalls != null)
            {
                foreach (Outfall item in pModelInfo.Outfalls)
                {
                    if (bApplySelection && !pList.Contains(item.AssetId)) continue;
                    HGLPoint pNode = new HGLPoint(item.AssetId, item.X, item.Y, item.GetOutputValue("Head"), item.GetSummaryValue(2), 
                                                    item.GetOutputValue("Flooding"), item.GetSummaryValue(11));
                    pNodeList[item.AssetId] = pNode;
                }
            }

            if (pModelInfo.Dividers != null)
            {
                foreach (Divider item in pModelInfo.Dividers)
                {
                    if (bApplySelection && !pList.Contains(item.AssetId)) continue;
                    HGLPoint pNode = new HGLPoint(item.AssetId, item.X, item.Y, item.GetOutputValue("Head"), item.GetSummaryValue(2), 
                                                    item.GetOutputValue("Flooding"), item.GetSummaryValue(11));
                    pNodeList[item.AssetId] = pNode;
                }
            }

            if (pModelInfo.Storages != null)
            {
                foreach (Storage item in pModelInfo.Storages)
                {
                    if (bApplySelection && !pList.Contains(item.AssetId)) continue;
                    HGLPoint pNode = new HGLPoint(item.AssetId, item.X, item.Y, item.GetOutputValue("Head"), item.GetSummaryValue(2), 
                                                    item.GetOutputValue("Flooding"), item.GetSummaryValue(11));
                    pNodeList[item.AssetId] = pNode;
                }
            }
            

            // Counts rows actually inserted inside the queued task; it is read after the await to
            // decide whether any points exist.
            long nTotal = 0;
            await QueuedTask.Run(() =>
            {
                // Geodatabase and feature-class access has to run on the QueuedTask thread.
                Geodatabase pGeodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sPrjPath)));
                if (pGeodatabase == null)
                {
                    ServiceModule.ShowMsg("Could not open file geodatabase.", MessageCategory.Error);
                    return;
                }

                FeatureClass pFeatureClass = pGeodatabase.OpenDataset<FeatureClass>("HGLPoints");
                if (pFeatureClass == null) return;

                // First, delete existing data
                pFeatureClass.DeleteRows(new QueryFilter());

                // One row buffer is reused for every insert; Flush at the end commits the rows
                // before the cursor is disposed.
                using (InsertCursor pInsertCursor = pFeatureClass.CreateInsertCursor())
                using (RowBuffer pRowBuffer = pFeatureClass.CreateRowBuffer())
                {
                    foreach (KeyValuePair<string, HGLPoint> item in pNodeList)
                    {
                        // With "flooded nodes only" checked, worst case filters on MaxFlooding and
                        // a normal run on Flooding. A node with value 0 is skipped, one with 0.3
                        // is kept; with the box unchecked every node with an id is written.
                        if ( bWorstCase)
                        {
                            if (m_pFloodModelingInfo.FloodedNode && item.Value.MaxFlooding <= 0) 
                                continue;
                        }
                        else
                        {
                            if (m_pFloodModelingInfo.FloodedNode && item.Value.Flooding <= 0) 
                                continue;
                        }

                        string sID = item.Key;
                        if (string.IsNullOrEmpty(sID)) 
                            continue;

                        pRowBuffer["Shape"] = MapPointBuilderEx.CreateMapPoint(item.Value.X, item.Value.Y);
                        pRowBuffer["AssetId"] = sID;
                        // DataValue is the field that IDW interpolates: MaxHGL for worst case, HGL
                        // for the selected step.
                        if (bWorstCase) pRowBuffer["DataValue"] = item.Value.MaxHGL;
                        else pRowBuffer["DataValue"] = item.Value.HGL;

                        pInsertCursor.Insert(pRowBuffer);
                        nTotal++;
                    }
                    pInsertCursor.Flush();
                }
            });

            // Also reached when the model produced no nodes at all, not only when the flood filter
            // removed them all.
            if (nTotal < 1)
            {
                lblError.Text = "There are no flooded nodes found.";
                lblError.Visible = true;
                return "";
            }

            // The returned path points at the HGLPoints feature class inside the geodatabase and
            // is the IDW input.
            string sNodeDatasource = Path.Combine(sPrjPath, "HGLPoints");
            string sOutputPath = sNodeDatasource;

            return sOutputPath;
        }

        private async Task CreateFloodMap(bool bWorstCase = false)
        {
            // Uses the name saved by SaveData; both status labels are hidden first so only this
            // run's result shows.
            string sRasterLayer = m_pFloodModelingInfo.ElevationLyr;
            lblOK.Visible = false;
            lblError.Visible = false;

            try
            {
                /*
                 * Step 1: Create HGL layer
                 */   
                // Search for elevation layer
                RasterLayer pRasterLayer = MapView.Active.Map.FindLayers(sRasterLayer, true)
                                                .OfType<RasterLayer>().FirstOrDefault();
                // Searched by name, including inside group layers; the first raster layer match is
                // used.
                if ( pRasterLayer == null)
                {
                    lblError.Text = "Could not locate elevation layer.";
                    lblError.Visible = true;
                    return;
                }

                // Get input raster data source
                string sIputRaster = await LayerWrapper.GetDatasource(pRasterLayer);
                if (string.IsNullOrEmpty(sIputRaster))
                {
                    lblError.Text = "Could not locate the datasource of the elevation layer.";
                    lblError.Visible = true;
                    return;
                }

                System.Windows.Forms.Cursor.Current = Cursors.WaitCursor;

                // Builds the point features for the selected time step, or for the worst case when
                // requested.
                string sNodeDatasource = await CreateHGLAsync(bWorstCase);
                if (string.IsNullOrEmpty(sNodeDatasource))
                {
                    await TurnOffFloodLayerAsync();
                    return;
                }

                // Generate output path
                string sPath = AssetService.GetInstance().GetGPFilePath();       
                string sHGLPath = Path.Combine(sPath, "HGL");
                // Adds the extension when ".TIF" appears nowhere in the path, case-insensitive;
                // e.g. "D:\gp\HGL" becomes "D:\gp\HGL.tif".
                if (sHGLPath.ToUpper().IndexOf(".TIF") < 0) sHGLPath += ".tif";

                IReadOnlyList<string> parameters =
                  Geoprocessing.MakeValueArray(sNodeDatasource, "DataValue", sHGLPath);
                var cts = new CancellationTokenSource();
                // Runs the Spatial Analyst IDW tool with default settings for everything except
                // point input, value field and output raster; the token is never cancelled and the
                // progress callback ignores events.
                IGPResult results = await Geoprocessing.ExecuteToolAsync("Idw_sa", parameters,
                                                              null, cts.Token,
                                                              (eventName, o) => { });

                if (results.IsFailed)
                {
                    lblError.Text = "Failed to create HGL layer.";
                    lblError.Visible = true;
                    ServiceModule.ShowMsg("Failed to create HGL layer. Error " + results.ErrorCode.ToString(), MessageCategory.Error);
                    if (results.Messages != null && results.Messages.Count() > 0)
                    {
                        foreach (IGPMessage msg in results.Messages)
                        {
                            ServiceModule.ShowMsg(msg.Text, MessageCategory.Error);
                        }
                    }
                    // The HGL raster failed, so any earlier flood layer is hidden rather than
                    // shown with stale data.
                    await TurnOffFloodLayerAsync();
                    return;
                }

                /*
                 * Step 2: Create flood mapping
                 */
                string sOutputPath = Path.Combine(sPath, "Flood");
                if (sOutputPath.ToUpper().IndexOf(".TIF") < 0) sOutputPath += ".tif";

                // Per cell, a water surface below ground gives 0 depth, otherwise the difference.
                // For example HGL 12.5 over ground 10.0 gives 2.5, and HGL 9.0 over ground 10.0
                // gives 0.
                string sExpression = $"Con((\"{sHGLPath}\" < \"{sIputRaster}\"), 0, (\"{sHGLPath}\" - \"{sIputRaster}\"))";
                parameters = Geoprocessing.MakeValueArray(sExpression, sOutputPath);
                cts = new CancellationTokenSource();
                results = await Geoprocessing.ExecuteToolAsync("RasterCalculator_sa", parameters, null, cts.Token, (eventName, o) => { });

                if (results.IsFailed)
                {
                    lblError.Text = "Failed to create HGL layer.";
                    lblError.Visible = true;
                    ServiceModule.ShowMsg("Failed to create HGL layer. Error " + results.ErrorCode.ToString(), MessageCategory.Error);
                    if (results.Messages != null && results.Messages.Count() > 0)
                    {
                        foreach (IGPMessage msg in results.Messages)
                        {
                            ServiceModule.ShowMsg(msg.Text, MessageCategory.Error);
                        }
                    }
                    return;
                }

                // Show flood layer
                RasterLayer pFloodLayer = MapView.Active.Map.FindLayers("Flood.tif", true)
                                                .OfType<RasterLayer>().FirstOrDefault();
                if ( pFloodLayer == null)
                {
                    if ( ! await LayerWrapper.AddRasterLayerAsync(sOutputPath) )
                    {
                        lblError.Text = "Failed to add output layer.";
                        lblError.Visible = true;
                        return;
                    }

                    pFloodLayer = MapView.Active.Map.FindLayers("Flood.tif", true)
                                                .OfType<RasterLayer>().FirstOrDefault();
                    if ( pFloodLayer != null)
                    {
                        await LayerWrapper.SetFloodStretchColorizer(pFloodLayer);
                    }
                }
                else
                {
                    // Turn the layer on if it is hidden
                    if ( ! pFloodLayer.IsVisible)
                    {
                        await QueuedTask.Run(() =>
                        {
                            // Layer visibility changes are made on the QueuedTask thread.
                            pFloodLayer.SetVisibility(true);

                        });
                    }
                }

                lblOK.Text = "Flood raster created successfully.";
                lblOK.Visible = true;
            }
            catch (Exception ex)
            {
                // Any exception from the steps above is reported through the error label and the
                // message service instead of escaping.
                lblError.Text = "Failed to create HGL layer.";
                lblError.Visible = true;
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }

            // Reached after a full run or after the catch block.
            System.Windows.Forms.Cursor.Current = Cursors.Default;
        }

        /// <summary>
        /// Hides Flood.tif when a run produced no result, so an earlier depth raster is not left
        /// visible; a missing or already hidden layer is left alone.
        /// </summary>
        private async Task TurnOffFloodLayerAsync()
        {
            // Hide flood layer if it exists
            RasterLayer pFloodLayer = MapView.Active.Map.FindLayers("Flood.tif", true)
                                            .OfType<RasterLayer>().FirstOrDefault();
            if (pFloodLayer != null)
            {
                if (pFloodLayer.IsVisible)
                {
                    await QueuedTask.Run(() =>
                    {
                        // Turn off the layer visibility
                        pFloodLayer.SetVisibility(false);

                    });
                }
            }
        }
        private void btnRun_Click(object sender, EventArgs e)
        {
            if ( !SaveData()) return;

            // Not awaited; the click handler returns at CreateFloodMap's first await and the run
            // finishes in the background.
            CreateFloodMap();
        }

        private void btnClose_Click(object sender, EventArgs e)
        {
            // An empty elevation layer keeps the form open with the error shown.
            if (!SaveData()) return;
            this.Close();
        }

        private void btnWorstCase_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;
            CreateFloodMap(true);
        }

        /// <summary>
        /// Each pass steps the combo back one index, which updates m_nTimeStep through
        /// SelectedIndexChanged, then awaits a full map run before the next step. DoEvents lets a
        /// Stop click be handled between steps. With the combo at index 3 the loop runs for 2, 1
        /// and 0 unless stopped.
        /// </summary>
        private async void btnAutoBackward_Click(object sender, EventArgs e)
        {
            try
            {
                m_bStop = false;
                // Any exception ends the loop silently through the empty catch.
                if (cmbTime.Items.Count < 1) return;
                while (cmbTime.SelectedIndex > 0)
                {
                    if (m_bStop) break;
                    cmbTime.SelectedIndex--;
                    System.Windows.Forms.Application.DoEvents();
                    await CreateFloodMap();
                }
            }
            catch
            {
            }
            
        }

        /// <summary>
        /// Moves one step back and reruns; at index 0 or with an empty list nothing happens.
        /// </summary>
        private void btnBackward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1) return;
            if (!(cmbTime.SelectedIndex > 0)) return;

            cmbTime.SelectedIndex--;
            CreateFloodMap();
        }

        /// <summary>
        /// Moves one step forward and reruns; on the last item or with an empty list nothing
        /// happens.
        /// </summary>
        private void btnForward_Click(object sender, EventArgs e)
        {
            if (cmbTime.Items.Count < 1) return;
            if (!(cmbTime.SelectedIndex < (cmbTime.Items.Count - 1))) return;

            cmbTime.SelectedIndex++;
            CreateFloodMap();
        }

        /// <summary>
        /// Mirror of the backward loop: from index 2 of 5 items it runs for 3 and then 4, and stops
        /// at the last item.
        /// </summary>
        private async void btnAutoForward_Click(object sender, EventArgs e)
        {
            try
            {
                m_bStop = false;
                if (cmbTime.Items.Count < 1) return;
                while (cmbTime.SelectedIndex < (cmbTime.Items.Count - 1))
                {
                    if (m_bStop) break;
                    cmbTime.SelectedIndex++;
                    System.Windows.Forms.Application.DoEvents();
                    await CreateFloodMap();
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Checked only at the top of each loop pass, so the map run already in progress completes.
        /// </summary>
        private void btnStop_Click(object sender, EventArgs e)
        {
            m_bStop = true;
        }

        /// <summary>
        /// With fewer than two items, or no selection, m_nTimeStep keeps the value from Init.
        /// </summary>
        private void cmbTime_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;

            if (cmbTime.Items.Count < 2) return;

            if (cmbTime.SelectedIndex < 0) return;
            m_nTimeStep = cmbTime.SelectedIndex;
        }

        /// <summary>
        /// Ends any running auto-step loop after its current step once the form is closed.
        /// </summary>
        private void frmFloodReach_FormClosed(object sender, FormClosedEventArgs e)
        {
            m_bStop = true;
        } 
    }
}
