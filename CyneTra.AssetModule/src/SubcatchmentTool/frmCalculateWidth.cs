/*
 * Computes a width for each subcatchment from a flow direction raster and stores it on the
 * matching subcatchment in the current model. Run checks the dialog input, saves it into the
 * shared SubcatchmentToolInfo settings and starts a progress form whose background worker calls
 * AssignWidth. AssignWidth takes the selected subcatchment features, or all of them, one at a
 * time. For each one, CalculateFlowLengthAsync writes the polygon into a scratch feature class,
 * clips the raster to it and runs flow length and zonal maximum tools. GetMaxFlowLengthAsync then
 * reads that maximum at the polygon centroid, and the width is the polygon area divided by it.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.Raster;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Application = System.Windows.Forms.Application;
using DockStyle = System.Windows.Forms.DockStyle;
using Form = System.Windows.Forms.Form;
using MessageBox = System.Windows.MessageBox;

namespace CyneTra.AssetModule.SubcatchmentTool
{
    internal partial class frmCalculateWidth : Form
    {


        /// <summary>
        /// Settings object shared with AssetRegInfo, so values saved here are the ones the next
        /// Init reads back. It is null until Init runs, and every other method depends on it.
        /// </summary>
        private SubcatchmentToolInfo m_pSubcatchToolInfo = null;
        /// <summary>
        /// Holds a failure text from AssignWidth. It is cleared at the start of each run and set
        /// when the scratch feature class cannot be created.
        /// </summary>
        private string m_sMessage = "";

        public frmCalculateWidth()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Must be called before the form is shown. Returns false when there is no asset
        /// registration, so the caller can stop without showing the form. The controls are filled
        /// before ReadData, so the saved layer name has a populated combo to select from.
        /// </summary>
        public bool Init()
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;

            // On first use an empty settings object is created and attached to AssetRegInfo, so
            // later saves stay on the registration.
            if (pAssetReginfo.SubcatchToolInfo == null) pAssetReginfo.SubcatchToolInfo = new SubcatchmentToolInfo();
            m_pSubcatchToolInfo = pAssetReginfo.SubcatchToolInfo;

            if (!InitControls()) return false;
            return ReadData();
        }
        private bool InitControls()
        {
            txtDescription.Text = "Calculate subcatchment width values based on flow direction raster.";
            PopulateElevationDataCombo();
            return true;
        }
        /// <summary>
        /// Lists the name of each raster layer in the active map, including layers inside group
        /// layers because the list is flattened. Only names are kept, so the layer is looked up
        /// again by name when the tool runs.
        /// </summary>
        private void PopulateElevationDataCombo()
        {
            // With no active map view the combo is left as designed and the user cannot pick an
            // input.
            if (MapView.Active == null) return;

            IEnumerable<RasterLayer> pRasterLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<RasterLayer>();

            cmbInput.Items.Clear();

            foreach (var pLayer in pRasterLayers)
            {
                cmbInput.Items.Add(pLayer.Name);
            }

            // Preselects the first raster so Run works without a manual choice. ReadData may
            // replace this with the saved layer.
            if (cmbInput.Items.Count > 0) cmbInput.SelectedIndex = 0;
        }
        /// <summary>
        /// Copies the saved settings into the controls. A flow direction name that was never saved
        /// leaves the default selection from PopulateElevationDataCombo in place.
        /// </summary>
        private bool ReadData()
        {
            if (!string.IsNullOrEmpty(m_pSubcatchToolInfo.FlowDirectionLyr))
                WinControl.SelectComboItem(cmbInput, m_pSubcatchToolInfo.FlowDirectionLyr);
      
            txtOutput.Text = m_pSubcatchToolInfo.OutputFlowLength;
            return true;
        }
        /// <summary>
        /// Validates the two inputs and, only when both are filled, writes them to the shared
        /// settings. Both Run and Close call it, so an empty field also stops the dialog from
        /// closing.
        /// </summary>
        private bool SaveData()
        {
            if (string.IsNullOrWhiteSpace(cmbInput.Text))
            {
                lblError.Text = "Flow direction layer can not be empty.";
                lblError.Visible = true;
                return false;
            }

            if (string.IsNullOrWhiteSpace(txtOutput.Text))
            {
                lblError.Text = "Please specify an output layer.";
                lblError.Visible = true;
                return false;
            }

            // The combo text, not a layer object, is saved; AssignWidth looks the layer up by this
            // name.
            m_pSubcatchToolInfo.FlowDirectionLyr = cmbInput.Text;
            m_pSubcatchToolInfo.OutputFlowLength = txtOutput.Text;

            return true;
        }
        
        /// <summary>
        /// Replaces the contents of the CutRasterPolygon feature class in the project file
        /// geodatabase with one row holding the given polygon and asset ID. Returns the feature
        /// class path for use as a geoprocessing input, or an empty string on failure.
        /// </summary>
        private async Task<string> CreateCutRasterAsync(string sAssetID, Polygon pPlygon)
        {
            string sPrjPath = ProjectService.GetInstance().GetProjectKey();
            if (string.IsNullOrEmpty(sPrjPath)) return "";

            // The file geodatabase path is the project key with a ".gdb" suffix. AssignWidth
            // builds the same path when it creates the feature class.
            sPrjPath += ".gdb";

            bool bResult =await QueuedTask.Run(() =>
            {
                Geodatabase geodatabase = new Geodatabase(new FileGeodatabaseConnectionPath(new Uri(sPrjPath)));

                if (geodatabase == null)
                {
                    ServiceModule.ShowMsg("Could not open file geodatabase.");
                    return false;
                }

                // The feature class must already exist; AssignWidth creates it through
                // GISTools.CreateCutRasterPolygonGeodatabase before the loop that calls this
                // method.
                FeatureClass pFeatureclass = geodatabase.OpenDataset<FeatureClass>("CutRasterPolygon");
                if (pFeatureclass == null) return false;


                // clear all rows from the feature class
                pFeatureclass.DeleteRows(new QueryFilter());

                using (InsertCursor insertCursor = pFeatureclass.CreateInsertCursor())
                {
                    using (RowBuffer rowBuffer = pFeatureclass.CreateRowBuffer())
                    {
                        // "Shape" and "AssetId" must match the fields of the feature class.
                        // "AssetId" is also the zone field in the zonal statistics step.
                        rowBuffer["Shape"] = pPlygon;
                        rowBuffer["AssetId"] = sAssetID;
                        insertCursor.Insert(rowBuffer);
                        insertCursor.Flush();
                    }
                }

                return true;
            });

            if (!bResult) return "";

            // For example, a project key of C:\Work\Model gives
            // C:\Work\Model.gdb\CutRasterPolygon.
            string sNodeDatasource = Path.Combine(sPrjPath, "CutRasterPolygon");

            string sOutputPath = sNodeDatasource;

            return sOutputPath;
        }
        /// <summary>
        /// Returns the maximum upstream flow length inside one subcatchment, or 0 on any failure.
        /// It chains Clip, FlowLength and ZonalStatistics, each tool reading the previous tool's
        /// output. The intermediate rasters use fixed names in the geoprocessing folder, so each
        /// call overwrites the files of the previous subcatchment. Calls must therefore run one at
        /// a time.
        /// </summary>
        private async Task<double> CalculateFlowLengthAsync(string sIputRaster, string sAssetID, Polygon pPolygon)
        {
            try
            {
                string sCutPolygonDataSource = await CreateCutRasterAsync(sAssetID, pPolygon);

                // An empty path means the scratch polygon could not be written, which is reported
                // as a zero length.
                if (string.IsNullOrEmpty(sCutPolygonDataSource)) return 0;

                string sPath= AssetService.GetInstance().GetGPFilePath();

                //Clip raster with polygon
                string sOutputPath = System.IO.Path.Combine(sPath, $"CutRasterSuncatch.tif");

                // Clip_management arguments: input raster, an empty extent rectangle, output
                // raster, the polygon template, "#" for the default NoData value, and
                // "ClippingGeometry" so cells are cut to the polygon shape rather than its
                // bounding box.
                IReadOnlyList<string> parameters = Geoprocessing.MakeValueArray(sIputRaster, "", sOutputPath,
                                                                                    sCutPolygonDataSource, "#", "ClippingGeometry");

                System.Threading.CancellationTokenSource cts = new System.Threading.CancellationTokenSource();

                var results = await Geoprocessing.ExecuteToolAsync("Clip_management", parameters, null,
                                                                      cts.Token, (eventName, o) =>
                                                                      { //Optional progress  messages   
                                                                      }, GPExecuteToolFlags.None);
                // On failure the error code and each tool message are shown, and 0 is returned so
                // the caller leaves this subcatchment's width unchanged.
                if (results.IsFailed)
                {
                    ServiceModule.ShowMsg("Failed to cut subcatchement. Error " + results.ErrorCode.ToString());

                    if (results.Messages != null && results.Messages.Count() > 0)
                    {
                        foreach (var msg in results.Messages)
                        {
                            ServiceModule.ShowMsg(msg.Text);
                        }
                    }

                    return 0;
                }

                // Create flow layer
                string sSubcatchFlowDirection = sOutputPath;
                string sOutputFlowLengthPath = System.IO.Path.Combine(sPath, $"SubcatchFlowLength.tif");

                // FlowLength_sa on the clipped flow direction raster with "UPSTREAM" gives, for
                // each cell, the longest flow path distance upstream of it.
                parameters = Geoprocessing.MakeValueArray(sSubcatchFlowDirection, sOutputFlowLengthPath, "UPSTREAM");

                cts = new System.Threading.CancellationTokenSource();

                results = await Geoprocessing.ExecuteToolAsync("FlowLength_sa", parameters, null,
                                                                      cts.Token, (eventName, o) =>
                                                                      { //Optional progress  messages   
                                                                      }, GPExecuteToolFlags.None);
                if (results.IsFailed)
                {
                    ServiceModule.ShowMsg("Failed to create subcatchement flow length layer. Error " + results.ErrorCode.ToString());
                    return 0;
                }

                //Get maximum flow length

                string sOutputZonePath = System.IO.Path.Combine(sPath, m_pSubcatchToolInfo.OutputFlowLength);

                // ZonalStatistics_sa uses the single scratch polygon as the zone, keyed by
                // AssetId. Each cell in the zone gets the maximum flow length, so any cell inside
                // the polygon holds the same value.
                parameters = Geoprocessing.MakeValueArray(sCutPolygonDataSource, "AssetId", sOutputFlowLengthPath, sOutputZonePath, "MAXIMUM");

                // The layer added for the previous subcatchment holds the raster overwritten here,
                // so it leaves the map and the lookup below reads only this subcatchment's layer.
                await QueuedTask.Run(() => MapView.Active.Map.RemoveLayers(MapView.Active.Map.FindLayers(m_pSubcatchToolInfo.OutputFlowLength, true)));

                cts = new System.Threading.CancellationTokenSource();

                results = await Geoprocessing.ExecuteToolAsync("ZonalStatistics_sa", parameters, null,
                                                                      cts.Token, (eventName, o) =>
                                                                      { //Optional progress  messages   
                                                                      }, GPExecuteToolFlags.None);
                if (results.IsFailed)
                {
                    ServiceModule.ShowMsg("Failed to create zonal layer. Error " + results.ErrorCode.ToString());

                    if (results.Messages != null && results.Messages.Count() > 0)
                    {
                        foreach (var msg in results.Messages)
                        {
                            ServiceModule.ShowMsg(msg.Text);
                        }
                    }

                    return 0;
                }

                // Add zonal stats to the map.
                if (!await LayerWrapper.AddRasterLayerAsync(sOutputZonePath))
                {
                    // If the layer cannot be added, GetMaxFlowLengthAsync would find no layer to
                    // read, so 0 is returned here.
                    return 0;
                }

                // Get maximum flow length on centroid point of the subcatchment polygon.
                MapPoint pPt= GeometryEngine.Instance.Centroid(pPolygon);

                // The centroid is used as a sampling point inside the zone, where each cell
                // carries the zone maximum.
                double rMaxFlowLength = await GetMaxFlowLengthAsync(pPt);

                return rMaxFlowLength;
            }
            catch (Exception ex)
            {
                // Any exception is shown and turned into a 0 length, which the caller treats the
                // same as a failed tool run.
                ServiceModule.ShowMsg(ex.Message);
                return 0;
            }
        }
        /// <summary>
        /// Reads the raster cell value at the point from the map layer named by the output setting.
        /// The first match is taken, including layers inside group layers, and 0 is returned when
        /// no such layer or raster exists.
        /// </summary>
        private async Task<double> GetMaxFlowLengthAsync(MapPoint pPt)
        {
            double rLenth = 0;

            Raster? pRaster = null;

            RasterLayer? pRasterLayer = MapView.Active.Map.FindLayers(m_pSubcatchToolInfo.OutputFlowLength, true).OfType<RasterLayer>().FirstOrDefault();

            if (pRasterLayer != null)
            {
                await QueuedTask.Run(() =>
                {
                    pRaster = pRasterLayer.GetRaster();
                });
            }
            
            // A layer without an obtainable raster is treated as a zero length.
            if (pRaster == null)
            {
                return rLenth;
            }

            // GISTools.GetPointElevation is given the raster width and height in cells to locate
            // the cell under the point.
            await QueuedTask.Run(async () =>
            {
                double rRasterWidth = pRaster.GetWidth();
                double rRasterHeight = pRaster.GetHeight();

                rLenth = GISTools.GetPointElevation(pRaster, pPt, rRasterWidth, rRasterHeight);
            });

            return rLenth;
        }
        /// <summary>
        /// Computes and stores widths and returns how many subcatchments were updated. Features
        /// come from the layer selection when bUseSelection is set and the selection has rows,
        /// otherwise from the whole layer. A feature is skipped when its ID is empty or has no
        /// model subcatchment, or when it already has a width and bOverWrite is false. It is also
        /// skipped for an empty shape or a zero flow length.
        /// </summary>
        private async Task<int> AssignWidth(bool bOverWrite, ProgressStatusInfo pStatusInfo = null, bool bUseSelection= true)
        {
            // Cleared first so a message from an earlier run cannot remain after a successful one.
            m_sMessage = "";

            int nComputed = 0;

            // Get asset ID
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            string sAssetIDFld = pAssetReginfo.GetSubcatchmentLayerMappingInfo().IDField;

            // Get the subcatchment layer
            FeatureLayer pAssetLayer = AssetModule.GetSubcatchmentLayer();
            // Each setup check returns 0 without a message; the caller only reports the count.
            if (pAssetLayer == null) return nComputed;

            int nIDFldIndex = await LayerWrapper.FindFieldAsync(pAssetLayer, sAssetIDFld);

            if (nIDFldIndex < 0) return nComputed;

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;

            string sRasterLayer = m_pSubcatchToolInfo.FlowDirectionLyr;
            // The flow direction layer is found again by its saved name. The first raster layer
            // with that name is used.
            RasterLayer? pRasterLayer = MapView.Active.Map.FindLayers(sRasterLayer, true).OfType<RasterLayer>().FirstOrDefault();
            if (pRasterLayer == null)
            {
                return nComputed;
            }

            string sIputRaster = await LayerWrapper.GetDatasource(pRasterLayer);
            if (string.IsNullOrEmpty(sIputRaster))
            {
                return nComputed;
            }

            int nTotal = 0;

            // Cursor reads and geometry access run on the queued task thread that ArcGIS Pro uses
            // for these calls.
            await QueuedTask.Run(async () =>
            {
                RowCursor pSubcatchCursor = null;

                // A selection with zero rows leaves the cursor null. The code below then reads all
                // features and takes nTotal from the layer count.
                if (bUseSelection)
                {
                    // Check if subcatchment layer has selected features. If there are selected features. Use the selected feature.
                    ArcGIS.Core.Data.Selection pSelection = pAssetLayer.GetSelection();
                    if (pSelection != null)
                    {
                        nTotal = (int)pSelection.GetCount();
                        if (nTotal > 0) pSubcatchCursor = await LayerWrapper.Search(pSelection, true);
                    }
                }
                // If there is no selection of the navigate throug all of the featues.
                if (pSubcatchCursor == null)
                {
                    pSubcatchCursor = await LayerWrapper.Search(pAssetLayer);
                    nTotal = (int)await LayerWrapper.GetCount(pAssetLayer);
                }

                // Exits with nothing computed when the layer has no features; this also keeps the
                // percentage division below from dividing by zero.
                if (nTotal < 1) return;

                SpatialReference pSpatialRef = await LayerWrapper.GetSpatialReference(pAssetLayer);
                // The scratch feature class takes the layer's spatial reference, or the map's when
                // the layer has none.
                if (pSpatialRef == null) pSpatialRef = MapView.Active.Map.SpatialReference;

                string sPrjPath = ProjectService.GetInstance().GetProjectKey();
                if (string.IsNullOrEmpty(sPrjPath)) return;
                sPrjPath += ".gdb";

                // Creates the CutRasterPolygon feature class that CreateCutRasterAsync fills for
                // each feature. Without it every flow length call would fail.
                if (! await GISTools.CreateCutRasterPolygonGeodatabase(sPrjPath, pSpatialRef))
                {
                    m_sMessage = "Could not create subcatchment clip feature class.";
                    return;
                }

                // The total here is used by the progress form.
                if (pStatusInfo != null) pStatusInfo.NumberToCompute = nTotal;

                int nCounter = 0;
                while (pSubcatchCursor.MoveNext())
                {
                    if (pStatusInfo != null)
                    {
                        // Check for cancellation
                        if (pStatusInfo.Worker.CancellationPending)
                        {
                            pStatusInfo.WorkEventArgs.Cancel = true;
                            return;
                        }
                        // The counter is read before it is incremented, so with 4 features the
                        // reports are 0, 25, 50 and 75 percent. A value is reported only when it
                        // goes above the highest one already sent.
                        int percentComplete = 100 * (nCounter) / nTotal;
                        if (percentComplete > pStatusInfo.HighestPercentageReached)
                        {
                            pStatusInfo.HighestPercentageReached = percentComplete;
                            pStatusInfo.Worker.ReportProgress(percentComplete);
                        }
                        nCounter++;
                    }

                    Feature pFeature = (Feature)pSubcatchCursor.Current;

                    // The ID field is cast to string, so the mapped ID field is expected to hold
                    // text values.
                    string sId = (string)pFeature[nIDFldIndex];

                    if (string.IsNullOrEmpty(sId))
                    {
                        continue;
                    }
                    // Model subcatchments are matched to features by AssetId, and the first match
                    // is taken.
                    Subcatchment? pItem = pModelInfo.Subcatchments.FirstOrDefault(p => p.AssetId == sId);

                    if (pItem == null)
                    {
                        continue;
                    }

                    // With overwrite off, only subcatchments whose width is still 0 are
                    // calculated.
                    if (!bOverWrite && pItem.Width != 0) continue;

                    Polygon pPolyon = (Polygon)pFeature.GetShape();

                    if (pPolyon == null || pPolyon.IsEmpty) continue;

                    // Width is area divided by the maximum flow length, in map units. For example,
                    // an area of 5000 and a flow length of 120 give 41.666…, stored as 41.67. A
                    // zero length leaves the width unchanged and is not counted.
                    double rFlowLen = await CalculateFlowLengthAsync(sIputRaster, sId, pPolyon);
                    if (rFlowLen > 0)
                    {
                        double rWidth = pPolyon.Area / rFlowLen;
                        rWidth = Math.Round(rWidth, 2);
                        pItem.Width = rWidth;
                        nComputed += 1;
                    }
                }

            });

            return nComputed;
        }
        /// <summary>
        /// DoWork handler of the progress form's background worker. The worker and its event
        /// arguments go into the shared status info, so AssignWidth can report progress and react
        /// to cancellation. When AssignWidth finishes, the number of widths assigned is shown.
        /// </summary>
        private async void DoWorkRun(object sender, DoWorkEventArgs e)
        {
            // The checkbox is read at the moment the work starts, not when Run was clicked.
            bool bOverWrite= chkOverwrite.Checked;

            BackgroundWorker worker = sender as BackgroundWorker;
            if (worker != null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.Worker = worker;
                frmCreateProgressStatus.GetInstance().StatusInfo.WorkEventArgs = e;
                String sMessage = $"Calculating subcatchment width ...";
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = sMessage;
            }

            try
            {
                Task<int> pResult = AssignWidth(bOverWrite, frmCreateProgressStatus.GetInstance().StatusInfo);
                // Waits in 100 ms steps and calls DoEvents between them, so pending window
                // messages are handled while AssignWidth runs. The await below then only takes the
                // finished result.
                while (!pResult.Wait(100))
                {
                    System.Windows.Forms.Application.DoEvents();
                }

                int nComputed = await pResult;

                // The label is updated through the dispatcher of the current WPF application.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
                {
                    lblOK.Text = nComputed.ToString() + " width value(s) assigned successfully.";
                    lblOK.Visible = true;
                }));
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message);
            }

            // Clears the status info that btnRun_Click registered, whether the run succeeded or
            // threw.
            ModelService.GetInstance().ProgressStatusInfo = null;
        }
        /// <summary>
        /// Validates and saves the input, then checks for model subcatchments, an ID field, the
        /// subcatchment datasource and the flow direction layer with its datasource. Only when all
        /// are present does it open the progress form whose worker runs DoWorkRun. Each failed
        /// check shows its text in the error box, except for a water registration, which returns
        /// with no message.
        /// </summary>
        private async void btnRun_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;

            lblOK.Visible = false;
            lblError.Visible = false;

            SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            // Without model subcatchments there is nothing to match features to, so the run stops
            // here.
            if (pModelInfo == null || pModelInfo.Subcatchments == null || pModelInfo.Subcatchments.Count < 1)
            {
                lblError.Text = "Subcatchment data is empty.";
                lblError.Visible = true;
                return;
            }

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo.IsWater()) return;

            string sAssetIDFld = pAssetReginfo.GetSubcatchmentLayerMappingInfo().IDField;
            if (string.IsNullOrEmpty(sAssetIDFld))
            {
                lblError.Text = "Subcatchment ID field is empty.";
                lblError.Visible = true;
                return;
            }

            string sRasterLayer = m_pSubcatchToolInfo.FlowDirectionLyr;

            bool bOverwrite = chkOverwrite.Checked;
           
            // The datasource path is only checked for presence; the per-feature work reads the
            // layer through its cursor.
            string sSubcatchmentDatasource = await GetSubcatchmentDatasourceAsync();
            if (string.IsNullOrEmpty(sSubcatchmentDatasource))
            {
                lblError.Text = "Could not locate subcatchment datasource.";
                lblError.Visible = true;
                return;
            }

            RasterLayer? pRasterLayer = MapView.Active.Map.FindLayers(sRasterLayer, true).OfType<RasterLayer>().FirstOrDefault();
            if (pRasterLayer == null)
            {
                lblError.Text = "Could not locate flow direction layer.";
                lblError.Visible = true;
                return;
            }

            string sIputRaster = await LayerWrapper.GetDatasource(pRasterLayer);
            if (string.IsNullOrEmpty(sIputRaster))
            {
                lblError.Text = "Could not locate the datasource of the flow direction layer.";
                lblError.Visible = true;
                return;
            }

            ProgressStatusInfo pProgressInfo = new ProgressStatusInfo("Run Status");

            frmCreateProgressStatus frm= new frmCreateProgressStatus();
            frm.BackgroundWorker.DoWork += DoWorkRun;
            // The handler is attached before Init, so the worker has its DoWork method before the
            // progress form uses it. If Init fails, the form is never shown and the run does not
            // start.
            if (!frm.Init(pProgressInfo, true)) return;

            ModelService.GetInstance().ProgressStatusInfo = pProgressInfo;
            frm.Show();
        }
       
        /// <summary>
        /// Builds the path of the subcatchment feature class by combining the layer's datasource
        /// with the mapped layer name. For example, a datasource C:\Data\Model.gdb and layer name
        /// Subcatchments give C:\Data\Model.gdb\Subcatchments. An empty string is returned when
        /// there is no layer, the registration is water, or no layer name is mapped.
        /// </summary>
        private async Task<string> GetSubcatchmentDatasourceAsync()
        {
            FeatureLayer? pLayer = AssetModule.GetSubcatchmentLayer();

            if (pLayer == null) return "";

            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo.IsWater()) return "";
            string sAssetLayer = pAssetReginfo.GetSubcatchmentLayerMappingInfo().LayerName;
            if (string.IsNullOrEmpty(sAssetLayer)) return "";

            string sDatasource = await LayerWrapper.GetDatasource(pLayer);
            sDatasource = Path.Combine(sDatasource, sAssetLayer);

            return sDatasource;
        }

        /// <summary>
        /// Saves the current input before closing, so the next Init shows it. If validation fails,
        /// the form stays open and the error is shown.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            if (!SaveData()) return;

            this.Close();
        }

        private void frmFlowDirection_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {

        }
    }
}
