/*
 * Builds watershed rasters with ArcGIS Spatial Analyst geoprocessing and turns them into
 * subcatchment assets. Init must run after construction: it fills both combos with the active
 * map's raster layers, then restores the choices saved in the shared SubcatchmentToolInfo. Each
 * button first calls SaveData, which checks the form and copies it into that shared object, so the
 * handlers read their settings from it and not from the controls. Run writes a .tif into the
 * geoprocessing folder and adds it to the map. Create Subcatch. then looks up that map layer by
 * the saved output name, converts it to a polygon shapefile and inserts each polygon that gets an
 * ID into both the SWMM model and the subcatchment layer. Short status goes to lblOK or lblError,
 * and geoprocessing details go to ServiceModule messages.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Core.Geoprocessing;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;

namespace CyneTra.AssetModule.SubcatchmentTool
{
    /// <summary>
    /// Two-step dialog. Run builds the watershed raster, and Create Subcatch. turns that raster
    /// into polygons and imports them as subcatchments.
    /// </summary>
    internal class frmWatershed : Form
    { 
        private System.Windows.Forms.PictureBox logoPictureBox;
        private System.Windows.Forms.Button btnClose;
        private System.Windows.Forms.Button btnRun;
        /// <summary>
        /// Holds the name of the flow direction raster layer. Because the combo is editable, typed
        /// text is also accepted and is stored as typed.
        /// </summary>
        private System.Windows.Forms.ComboBox cmbInput;
        private System.Windows.Forms.Label label1;
        private System.Windows.Forms.Label label2;
        private System.Windows.Forms.TextBox txtOutput;
        private System.Windows.Forms.GroupBox groupBox1;
        private System.Windows.Forms.TextBox txtDescription;
        private System.Windows.Forms.Label lblOK;
        private System.Windows.Forms.Label lblError;
        private System.Windows.Forms.GroupBox groupBox2;
        private System.Windows.Forms.RadioButton optPourPint;
        private System.Windows.Forms.RadioButton optBasin;
        private System.Windows.Forms.Button btnCreateSubcatch;
        private System.Windows.Forms.Label lblPourPointLyr;
        /// <summary>
        /// Lists the same raster layers as cmbPourPoint's sibling combo and is enabled only while
        /// the pour point method is selected.
        /// </summary>
        private System.Windows.Forms.ComboBox cmbPourPoint;
        /// <summary>
        /// Points to the settings object owned by the shared registration info, not to a copy. It
        /// stays null until Init succeeds, and every handler dereferences it without a check, so
        /// the handlers rely on Init having run first.
        /// </summary>
        private SubcatchmentToolInfo m_pSubcatchToolInfo = null;
        /// <summary>
        /// Designer container, released in Dispose.
        /// </summary>
        private System.ComponentModel.IContainer components = null;
        public frmWatershed()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Returns false when there is no registration info. In that case no controls are filled
        /// and the settings field stays null.
        /// </summary>
        public bool Init()
        {
            AssetRegInfo pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo is null) return false;
            // The settings are created on first use and kept on the shared registration info.
            // SaveData writes choices back there, and the next opening of the dialog reads them
            // from there.
            if (pRegInfo.SubcatchToolInfo == null) pRegInfo.SubcatchToolInfo = new SubcatchmentToolInfo();
            m_pSubcatchToolInfo = pRegInfo.SubcatchToolInfo;

            // InitControls always returns true in the code shown, so this branch exits only if
            // that method changes.
            if (!InitControls())
                return false;

            // ReadData must run after InitControls, because the saved layer names can only be
            // selected once the combos hold the map's raster layers.
            return ReadData();
        }
        /// <summary>
        /// Sets the fixed description text and fills the layer combos.
        /// </summary>
        private bool InitControls()
        {
            txtDescription.Text = "Determines the contributing area above a set of cells in a raster.";
            PopulateElevationDataCombo();
            return true;
        }
        private void PopulateElevationDataCombo()
        {
            // With no active map view both combos stay empty, and SaveData will then reject the
            // flow direction layer unless a name is typed.
            if (MapView.Active is null) return;
            // The flattened list also reaches raster layers inside group layers, and both combos
            // list the same rasters.
            var rasterLayers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<RasterLayer>();
            // Both lists are cleared first, so calling this again does not add duplicate names.
            cmbInput.Items.Clear();
            cmbPourPoint.Items.Clear();
            foreach (RasterLayer rasterLayer in rasterLayers)
            {
                cmbInput.Items.Add(rasterLayer.Name);
                cmbPourPoint.Items.Add(rasterLayer.Name);
            }
            // The first raster is preselected as a default. A saved name applied later in ReadData
            // can replace it.
            if (cmbInput.Items.Count > 0)
                cmbInput.SelectedIndex = 0;
            if (cmbPourPoint.Items.Count > 0)
                cmbPourPoint.SelectedIndex = 0;

        }
        /// <summary>
        /// Copies the stored settings into the controls. It always returns true.
        /// </summary>
        private bool ReadData()
        {
            // Setting Checked raises CheckedChanged, which enables or disables the pour point
            // controls to match the stored method.
            if (m_pSubcatchToolInfo.UseBasinMethod)
                optBasin.Checked = true;
            else
                optPourPint.Checked = true;

            // An empty saved name leaves the first-layer default from PopulateElevationDataCombo
            // in place.
            if (!string.IsNullOrEmpty(m_pSubcatchToolInfo.WatershedFlowDirectionLyr))
                WinControl.SelectComboItem(cmbInput, m_pSubcatchToolInfo.WatershedFlowDirectionLyr);
            if (!string.IsNullOrEmpty(m_pSubcatchToolInfo.PourPointLyr))
                WinControl.SelectComboItem(cmbPourPoint, m_pSubcatchToolInfo.PourPointLyr);
            txtOutput.Text = m_pSubcatchToolInfo.OutputWatershed;

            return true;
        }
        /// <summary>
        /// Checks the two required inputs before writing anything. If either check fails, none of
        /// the four settings are stored, lblError shows the reason and false is returned. The pour
        /// point layer is not checked here because the basin method does not need it. The Run
        /// handler checks it only on the pour point path.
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

            m_pSubcatchToolInfo.UseBasinMethod = optBasin.Checked;
            m_pSubcatchToolInfo.WatershedFlowDirectionLyr = cmbInput.Text;
            // Stored even in basin mode, so the pour point choice survives a switch between
            // methods.
            m_pSubcatchToolInfo.PourPointLyr = cmbPourPoint.Text;
            m_pSubcatchToolInfo.OutputWatershed = txtOutput.Text;

            return true;
        }
        /// <summary>
        /// Async void event handler. Exceptions thrown inside the try, including those from awaited
        /// calls, reach the catch below and show on lblError instead of ending the handler
        /// silently.
        /// </summary>
        private async void btnRun_Click(object sender, EventArgs e)
        {
            if (!SaveData())
                return;

            string sRasterLayer = m_pSubcatchToolInfo.WatershedFlowDirectionLyr;
            
            // Both labels sit at the same spot on the form, so both are hidden before one of them
            // is shown again.
            lblOK.Visible = false;
            lblError.Visible = false;
            try
            {
                // The recursive flag searches group layers too. When names repeat, the first
                // raster layer found wins.
                RasterLayer pRasterLayer = MapView.Active.Map.FindLayers(sRasterLayer, true).OfType<RasterLayer>().FirstOrDefault();
                if (pRasterLayer is null)
                {
                    lblError.Text = "Could not locate flow direction layer.";
                    lblError.Visible = true;
                }

                // The geoprocessing tools take the layer's data source path, not the layer name
                // shown in the map.
                string sIputRaster = await LayerWrapper.GetDatasource(pRasterLayer);
                if (string.IsNullOrEmpty(sIputRaster))
                {
                    lblError.Text = "Could not locate the datasource of the flow direction layer.";
                    lblError.Visible = true;
                    return;
                }
                // The output raster always goes into the application's geoprocessing folder. Only
                // its file name comes from the output text box.
                string sPath = CyneTra.Application.AssetService.GetInstance().GetGPFilePath();
                string sOutputPath = Path.Combine(sPath, m_pSubcatchToolInfo.OutputWatershed);
                // The test ignores case and matches ".tif" anywhere in the path. For example,
                // "Shed1" becomes "Shed1.tif" under the geoprocessing folder, while "Shed1.TIF" or
                // "a.tiff" are left unchanged.
                if (sOutputPath.ToUpper().IndexOf(".TIF") < 0) sOutputPath += ".tif";

                CancellationTokenSource cts = new();
                IReadOnlyList<string> parameters;
                IGPResult results;
                // The stored method picks the tool. Basin needs no outlets, while Watershed grows
                // one zone upstream of each pour point cell.
                if (m_pSubcatchToolInfo.UseBasinMethod)
                {
                    parameters = Geoprocessing.MakeValueArray(sIputRaster, sOutputPath);
                    // Basin takes only the flow direction raster and output, so no pour point
                    // layer is read on this path.
                    results = await Geoprocessing.ExecuteToolAsync("Basin_sa", parameters, null, cts.Token, (eventName, o) => { });
                }
                else
                {
                    string sNodeDatasource = "";
                    if (string.IsNullOrEmpty(m_pSubcatchToolInfo.PourPointLyr))
                    {
                        lblError.Text = "Pour point layer is empty.";
                        lblError.Visible = true;
                        return;
                    }
                    RasterLayer pPourPointLayer = MapView.Active.Map.FindLayers(m_pSubcatchToolInfo.PourPointLyr, true).OfType<RasterLayer>().FirstOrDefault();
                    if (pPourPointLayer is null)
                    {
                        lblError.Text = "Could not locate pour point layer.";
                        lblError.Visible = true;
                        return;
                    }
                    sNodeDatasource = await LayerWrapper.GetDatasource(pPourPointLayer);
                    if (string.IsNullOrEmpty(sNodeDatasource))
                        return;

                    // Watershed takes the pour point data between the flow direction raster and
                    // the output, in that order.
                    parameters = Geoprocessing.MakeValueArray(sIputRaster, sNodeDatasource, sOutputPath);
                    results = await Geoprocessing.ExecuteToolAsync("Watershed_sa", parameters, null, cts.Token, (eventName, o) => { });
                }
                // IsFailed reports a tool that ran but failed. Exceptions are handled separately
                // by the catch below.
                if (results.IsFailed)
                {
                    lblError.Text = "Creating watershed failed.";
                    lblError.Visible = true;
                    ServiceModule.ShowMsg("Failed to create watershed layer. Error " + results.ErrorCode.ToString(), CyneTra.Core.Common.MessageCategory.Error);
                    // Each geoprocessing message is shown as its own entry after the error code.
                    if (results.Messages != null && results.Messages.Count() > 0)
                    {
                        foreach (var item in results.Messages)
                        {
                            ServiceModule.ShowMsg(item.Text, CyneTra.Core.Common.MessageCategory.Error);
                        }
                    }
                    return;
                }

                // Create Subcatch. later searches the map for a raster layer named after
                // OutputWatershed, and it starts from the layer added here.
                if (! await LayerWrapper.AddRasterLayerAsync(sOutputPath))
                {
                    lblError.Text = "Failed to add output layer.";
                    lblError.Visible = true;
                    return;
                }
                lblOK.Text = "Watershed layer created successfully.";
                lblOK.Visible = true;
            }
            catch (Exception ex)
            {
                lblError.Text = "Creating watershed failed.";
                lblError.Visible = true;
                ServiceModule.ShowMsg(ex.Message, CyneTra.Core.Common.MessageCategory.Error);
            }
        }

        /// <summary>
        /// Rasterizes the junction features into Pourpoints.tif in the geoprocessing folder. It
        /// returns that path on success. It returns an empty string when the junction layer is
        /// missing or the conversion fails, and in the failure case it also reports the error on
        /// the form.
        /// </summary>
        private async Task<string> CreatePourPointsAsync()
        {
            FeatureLayer featureLayer = AssetModule.GetJunctionLayer();
            if (featureLayer is null) return "";
            string sNodeDatasource = await LayerWrapper.GetDatasource(featureLayer);
            // The data source is treated as a workspace, and the feature class named Junction
            // inside it is used as the tool input.
            sNodeDatasource = Path.Combine(sNodeDatasource, "Junction");

            string sPath = CyneTra.Application.AssetService.GetInstance().GetGPFilePath();
            string sOutputPath = Path.Combine(sPath, "Pourpoints.tif");
            // The literal already ends in ".tif", so this check never appends anything here.
            if (sOutputPath.ToUpper().IndexOf(".TIF") < 0) sOutputPath += ".tif";

            // OBJECTID is the value field, so each cell of Pourpoints.tif holds the OBJECTID of
            // the junction it came from.
            IReadOnlyList<string> parameters = Geoprocessing.MakeValueArray(sNodeDatasource, "OBJECTID", sOutputPath);
            CancellationTokenSource cts = new();
            var results = await Geoprocessing.ExecuteToolAsync("Conversion.FeatureToRaster", parameters, null, cts.Token, (eventName, o) => { });
            if (results.IsFailed)
            {
                lblError.Text = "Creating pour points failed.";
                lblError.Visible = true;
                ServiceModule.ShowMsg("Failed to create pour points. Error " + results.ErrorCode.ToString(), CyneTra.Core.Common.MessageCategory.Error);
                if (results.Messages != null && results.Messages.Count() > 0)
                {
                    foreach (var item in results.Messages)
                    {
                        ServiceModule.ShowMsg(item.Text, CyneTra.Core.Common.MessageCategory.Error);
                    }
                }
                return "";
            }
            return sOutputPath;
        }
        /// <summary>
        /// If SaveData rejects the inputs, this handler returns before Close, and lblError shows
        /// the reason.
        /// </summary>
        private void btnClose_Click(object sender, EventArgs e)
        {
            // Closing stores the current choices in the shared settings, so they are restored the
            // next time the dialog opens.
            if (!SaveData())
                return;
            Close();
        }
        /// <summary>
        /// Async void handler for the second step. It needs a raster layer in the map whose name
        /// equals the saved output name, which the Run step normally provides.
        /// </summary>
        private async void btnCreateSubcatch_Click(object sender, EventArgs e)
        {
            // Only Yes continues; No and Cancel both abort.
            var result = MessageBox.Show("This action will create subcatchments in your GIS layer.  Do you want to continue?", "Confirmation", MessageBoxButtons.YesNoCancel);
            if (result != DialogResult.Yes) return;

            if (!SaveData())
                return;

            // This step starts from the map layer whose name equals the saved output name, not
            // from the file path built in Run.
            string sRasterLayer = m_pSubcatchToolInfo.OutputWatershed;

            lblOK.Visible = false;
            lblError.Visible = false;
            try
            {
                RasterLayer pRasterLayer = MapView.Active.Map.FindLayers(sRasterLayer, true).OfType<RasterLayer>().FirstOrDefault();
                if (pRasterLayer is null)
                {
                    lblError.Text = "Could not locate output watershed layer.";
                    lblError.Visible = true;
                }

                // The datasource of the watershed layer becomes the input of the raster-to-polygon
                // conversion.
                string sIputRaster = await LayerWrapper.GetDatasource(pRasterLayer);
                if (string.IsNullOrEmpty(sIputRaster))
                {
                    lblError.Text = "Could not locate the datasource of the output watershed layer.";
                    lblError.Visible = true;
                    return;
                }
                // The shapefile lands in the same geoprocessing folder as the watershed raster.
                string sPath = CyneTra.Application.AssetService.GetInstance().GetGPFilePath();
                // The same file name is read back after the tool runs, so both literals must
                // change together.
                string sOutputPath = Path.Combine(sPath, "Subcatch.shp");

                CancellationTokenSource cts = new();
                // Only the input raster and the output shapefile are passed, so the tool's other
                // parameters keep their defaults.
                IReadOnlyList<string> parameters = Geoprocessing.MakeValueArray(sIputRaster, sOutputPath);
                var results = await Geoprocessing.ExecuteToolAsync("Conversion.RasterToPolygon", parameters, null, cts.Token, (eventName, o) => { });
                if (results.IsFailed)
                {
                    lblError.Text = "Creating subcatchments failed.";
                    lblError.Visible = true;
                    ServiceModule.ShowMsg("Failed to create subcatchments. Error " + results.ErrorCode.ToString(), CyneTra.Core.Common.MessageCategory.Error);
                    if (results.Messages != null && results.Messages.Count() > 0)
                    {
                        foreach (var item in results.Messages)
                        {
                            ServiceModule.ShowMsg(item.Text, CyneTra.Core.Common.MessageCategory.Error);
                        }
                    }
                    return;
                }
                // The shapefile is reopened from disk as a feature class, so its rows can be read
                // outside this tool call.
                FeatureClass? pGISFeatureClass = await LayerWrapper.GetShapefileFeatureClass(sPath, "Subcatch.shp");
                if (pGISFeatureClass is null)
                {
                    lblError.Text = "Could not open watershed shapefile.";
                    lblError.Visible = true;
                    return;
                }
                // On success ImportSubcatchmentsAsync sets lblOK with the count itself, so this
                // handler shows no success message of its own.
                if (!await ImportSubcatchmentsAsync(pGISFeatureClass))
                {
                    lblError.Text = "Failed to import watershed data.";
                    lblError.Visible = true;
                    return;
                }
            }
            catch (Exception ex)
            {
                lblError.Text = "Creating subcatchments failed.";
                lblError.Visible = true;
                ServiceModule.ShowMsg(ex.Message, CyneTra.Core.Common.MessageCategory.Error);
            }
        }
        /// <summary>
        /// Runs on the QueuedTask thread, which ArcGIS data access requires. It maps OID to ID and
        /// returns an empty map if either field is missing. Rows with an empty ID are left out, and
        /// a repeated OID keeps the last ID read.
        /// </summary>
        private Task<Dictionary<int,string>> GetOutletIDs(FeatureClass featureClass, string sOIDField, string sIDField)
        {
            return QueuedTask.Run(async () =>
            {
                Dictionary<int, string> pIDList = new();
                // A negative index means the field was not found, and that case returns the
                // still-empty map.
                int nOIDFldIndex = await LayerWrapper.FindFieldAsync(featureClass, sOIDField);
                if(nOIDFldIndex < 0 )return pIDList;
                int nFldIndex = await LayerWrapper.FindFieldAsync(featureClass, sIDField);
                if (nFldIndex < 0) return pIDList;
                // A null cursor skips the loop and also yields an empty map.
                RowCursor? pCursor = featureClass.Search();
                while (pCursor is null == false && pCursor.MoveNext())
                {
                    Row pRow = pCursor.Current;
                    // Each OID is turned into an int key so it can be compared with the integer
                    // gridcode of the polygons.
                    int nOID = StringHandling.DBObj2Int(pRow[nOIDFldIndex]);
                    string sId = StringHandling.DBObj2Str(pRow[nFldIndex]);
                    if (string.IsNullOrEmpty(sId)) continue;
                    pIDList[nOID] = sId;
                }
                return pIDList;
            });
        }
        /// <summary>
        /// Reads every polygon of the converted shapefile and creates one subcatchment for each. It
        /// first resolves the target subcatchment layer and its asset ID field, then builds the
        /// optional outlet map, and finally inserts on the QueuedTask thread. Any missing
        /// prerequisite returns false before anything is written.
        /// </summary>
        private async Task<bool> ImportSubcatchmentsAsync(FeatureClass pGISFeatureClass)
        {
            if (pGISFeatureClass is null) return false;
            // An empty where clause selects all polygons.
            RowCursor? pGISCursor = await LayerWrapper.Search(pGISFeatureClass, "");
            if (pGISCursor is null) return false;
            // RasterToPolygon stores each cell value in a "gridcode" field. If that field is not
            // found, this index is -1 and outlet matching below is skipped.
            int nGridCodeFldIndex = await LayerWrapper.FindFieldAsync(pGISCursor, "gridcode");

            AssetRegInfo? pRegInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo is null) return false;
            // New rows go into the registered subcatchment asset layer, not into the shapefile.
            FeatureLayer? pFeatureLayer = AssetModule.GetAssetLayer((int)SewerAssetType.SUBCATCHMENT);
            if (pFeatureLayer is null) return false;
            FeatureClass? pFeatureClass = await LayerWrapper.GetFeatureClass(pFeatureLayer);
            if (pFeatureClass is null) return false;
            // The ID field name comes from the registration info. Its presence in the layer is
            // checked again at the row buffer.
            string? sAssetIDField = pRegInfo.GetAssetIDField((int)SewerAssetType.SUBCATCHMENT);
            if (string.IsNullOrEmpty(sAssetIDField)) return false;


            // The model info is created on demand so InsertAsset below always has a model to write
            // into.
            if (ModelService.GetInstance().SWMMModelInfo == null) ModelService.GetInstance().SWMMModelInfo = new SWMMModelInfo();
            SWMMModelInfo pSWMMModelInfo = ModelService.GetInstance().SWMMModelInfo;

            // The unit flag is read once, before the loop, and is used for every polygon area.
            bool bIsUSUnit = ModelWrapper.IsUSUnit();
            Dictionary<int, string>? pIDList = null;
            // Only the pour point method builds an outlet map. Basin zones are not tied to any
            // outlet feature.
            if(!m_pSubcatchToolInfo.UseBasinMethod)
            {
                // The outlet source is a PourPoints feature class in a file geodatabase named
                // after the project key plus ".gdb". For example, key "Proj" gives "Proj.gdb". If
                // that folder or class is absent, pIDList stays null and no outlets are assigned.
                string? sPrjPath = CyneTra.Application.ProjectService.GetInstance().GetProjectKey();
                sPrjPath += ".gdb";
                if(!string.IsNullOrEmpty(sPrjPath) && Directory.Exists(sPrjPath))
                {
                    FeatureClass? pOutletFeatureClass = await LayerWrapper.GetGeoDatabaseFeatureClass(sPrjPath,"PourPoints");
                    if(pOutletFeatureClass is not null)
                    {
                        // OBJECTID is the key, matching the cell values, and AssetID is the outlet
                        // name written to the model.
                        pIDList = await GetOutletIDs(pOutletFeatureClass, "OBJECTID", "AssetID");
                    }
                }
            }

            // Declared outside the lambda so the count set on the QueuedTask thread is still
            // readable after the await.
            int nTotal = 0;
            // Edits run on the QueuedTask thread, as ArcGIS data editing requires.
            await QueuedTask.Run(async () =>
            {
                int nAssetIDFldIndex = -1;
                bool bTwinUpdated = false;
                // One row buffer is reused for every polygon. Shape and the asset ID are
                // overwritten before each Insert.
                InsertCursor insertCursor = pFeatureClass.CreateInsertCursor();
                RowBuffer rowBuffer = pFeatureClass.CreateRowBuffer();
                // The field index is looked up once on the buffer and reused for every row.
                nAssetIDFldIndex = rowBuffer.FindField(sAssetIDField);
                if (nAssetIDFldIndex == -1)
                {
                    ServiceModule.ShowMsg($"Could not locate asset ID field {sAssetIDField}.", MessageCategory.Error);
                    // Returning here leaves nTotal at 0, so the import reports failure.
                    return;
                }

                while (pGISCursor.MoveNext())
                {
                    Row pRow = pGISCursor.Current;
                    // An empty ID skips the polygon entirely: nothing goes to the model or the
                    // layer, and it is not counted.
                    string sAssetID = ModelWrapper.GetNextID((int)SewerAssetType.SUBCATCHMENT, true);
                    if (string.IsNullOrEmpty(sAssetID)) continue;

                    // The model object carries the computed area and, when matched, the outlet.
                    Subcatchment? pObj = new Subcatchment();
                    if (pObj is null) continue;


                    // Rows from the polygon shapefile are features, so the cast gives access to
                    // their shape.
                    ArcGIS.Core.Data.Feature pFeature = (Feature)pRow;
                    // The same geometry feeds the GIS row, the area calculation and the model's
                    // vertex list.
                    var pGeometry = pFeature.GetShape();
                    rowBuffer["Shape"] = pGeometry;
                    rowBuffer[nAssetIDFldIndex] = sAssetID;

                    // Area is computed in US or SI units according to ModelWrapper.IsUSUnit.
                    pObj.Area = ModelWrapper.GetSubcatchArea(bIsUSUnit, pGeometry);
                    // Outlets are matched by value. A polygon's gridcode is looked up in the
                    // OBJECTID-to-AssetID map read from PourPoints. For example, gridcode 12 takes
                    // the AssetID of the PourPoints row with OBJECTID 12. With no map, no gridcode
                    // field or no matching key, the subcatchment gets no outlet.
                    if (pIDList != null && nGridCodeFldIndex > -1)
                    {
                        int nID = StringHandling.DBObj2Int(pFeature[nGridCodeFldIndex]);
                        if (pIDList.ContainsKey(nID))
                            pObj.Outlet = pIDList[nID];
                    }

                    // The polygon's vertices go to the model together with the asset, so the model
                    // keeps its own copy of the shape.
                    List<CyneTra.Core.Common.Vertix> pVertexList = GISTools.GetVertixPoints(pGeometry);
                    // The model asset and the GIS row share sAssetID, which links the two.
                    pSWMMModelInfo.InsertAsset(SewerAssetType.SUBCATCHMENT, pObj, sAssetID, pVertexList);

                    // The model entry is added before the GIS row is written. An exception here
                    // ends the loop and reaches the caller's catch, and entries already added to
                    // the model stay there.
                    insertCursor.Insert(rowBuffer);

                    // bTwinUpdated stays false in the code shown, so each polygon that reaches
                    // Insert is counted.
                    if (!bTwinUpdated) nTotal++;
                }
                // The cursor buffers inserts, and Flush writes them before the edit task ends.
                insertCursor.Flush();
            });

            // Scenario data are saved only when at least one subcatchment was inserted. Otherwise
            // the method returns false.
            if (nTotal > 0)
            {
                // The inserted model assets are persisted with the active scenario only after at
                // least one polygon was added.
                CyneTra.Application.AssetService.GetInstance().SaveActiveScenarioData();
                lblOK.Text = nTotal.ToString() + " subcatchment(s) created.";
                lblOK.Visible = true;
                return true;
            }
            return false;
        }

        /// <summary>
        /// Registered for the basin radio button. It runs when ReadData sets Checked and when the
        /// user switches methods.
        /// </summary>
        private void optBasin_CheckedChanged(object sender, EventArgs e)
        {
            // Both radio handlers read optPourPint, so either event leaves the controls in the
            // same state.
            lblPourPointLyr.Enabled = optPourPint.Checked;
            cmbPourPoint.Enabled = optPourPint.Checked;
        }

        private void optPourPint_CheckedChanged(object sender, EventArgs e)
        {
            lblPourPointLyr.Enabled = optPourPint.Checked;
            cmbPourPoint.Enabled = optPourPint.Checked;
        }
        private void frmWatershed_KeyDown(object sender, KeyEventArgs e)
        {
            // KeyPreview is on, so F1 reaches the form even when a child control has focus.
            if (e.KeyCode == Keys.F1) AssetModule.ShowHelp(this,84);
        }

        /// <summary>
        /// Releases the designer components before the base form disposes its controls.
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
        /// Designer layout. lblOK and lblError share the location (199, 315), so the handlers hide
        /// both before showing one of them. btnClose carries DialogResult.Cancel. KeyPreview is
        /// enabled so that frmWatershed_KeyDown sees keys first.
        /// </summary>
        private void InitializeComponent()
        {
            System.ComponentModel.ComponentResourceManager resources = new System.ComponentModel.ComponentResourceManager(typeof(frmWatershed));
            this.logoPictureBox = new System.Windows.Forms.PictureBox();
            this.btnClose = new System.Windows.Forms.Button();
            this.btnRun = new System.Windows.Forms.Button();
            this.cmbInput = new System.Windows.Forms.ComboBox();
            this.label1 = new System.Windows.Forms.Label();
            this.label2 = new System.Windows.Forms.Label();
            this.txtOutput = new System.Windows.Forms.TextBox();
            this.groupBox1 = new System.Windows.Forms.GroupBox();
            this.txtDescription = new System.Windows.Forms.TextBox();
            this.lblOK = new System.Windows.Forms.Label();
            this.lblError = new System.Windows.Forms.Label();
            this.groupBox2 = new System.Windows.Forms.GroupBox();
            this.optPourPint = new System.Windows.Forms.RadioButton();
            this.optBasin = new System.Windows.Forms.RadioButton();
            this.btnCreateSubcatch = new System.Windows.Forms.Button();
            this.lblPourPointLyr = new System.Windows.Forms.Label();
            this.cmbPourPoint = new System.Windows.Forms.ComboBox();
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).BeginInit();
            this.groupBox1.SuspendLayout();
            this.groupBox2.SuspendLayout();
            this.SuspendLayout();
            // 
            // logoPictureBox
            // 
            this.logoPictureBox.Image = ((System.Drawing.Image)(resources.GetObject("logoPictureBox.Image")));
            this.logoPictureBox.Location = new System.Drawing.Point(3, 8);
            this.logoPictureBox.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.logoPictureBox.Name = "logoPictureBox";
            this.logoPictureBox.Size = new System.Drawing.Size(173, 375);
            this.logoPictureBox.TabIndex = 13;
            this.logoPictureBox.TabStop = false;
            // 
            // btnClose
            // 
            this.btnClose.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnClose.DialogResult = System.Windows.Forms.DialogResult.Cancel;
            this.btnClose.Location = new System.Drawing.Point(183, 354);
            this.btnClose.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnClose.Name = "btnClose";
            this.btnClose.Size = new System.Drawing.Size(100, 34);
            this.btnClose.TabIndex = 35;
            this.btnClose.Text = "Close";
            this.btnClose.Click += new System.EventHandler(this.btnClose_Click);
            // 
            // btnRun
            // 
            this.btnRun.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
            this.btnRun.Location = new System.Drawing.Point(401, 354);
            this.btnRun.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnRun.Name = "btnRun";
            this.btnRun.Size = new System.Drawing.Size(100, 34);
            this.btnRun.TabIndex = 34;
            this.btnRun.Text = "Run";
            this.btnRun.Click += new System.EventHandler(this.btnRun_Click);
            // 
            // cmbInput
            // 
            this.cmbInput.FormattingEnabled = true;
            this.cmbInput.Location = new System.Drawing.Point(340, 8);
            this.cmbInput.Name = "cmbInput";
            this.cmbInput.Size = new System.Drawing.Size(161, 28);
            this.cmbInput.TabIndex = 36;
            // 
            // label1
            // 
            this.label1.AutoSize = true;
            this.label1.Location = new System.Drawing.Point(183, 11);
            this.label1.Name = "label1";
            this.label1.Size = new System.Drawing.Size(142, 20);
            this.label1.TabIndex = 37;
            this.label1.Text = "Flow direction layer:";
            // 
            // label2
            // 
            this.label2.AutoSize = true;
            this.label2.Location = new System.Drawing.Point(183, 158);
            this.label2.Name = "label2";
            this.label2.Size = new System.Drawing.Size(94, 20);
            this.label2.TabIndex = 38;
            this.label2.Text = "Output layer:";
            // 
            // txtOutput
            // 
            this.txtOutput.Location = new System.Drawing.Point(340, 158);
            this.txtOutput.Name = "txtOutput";
            this.txtOutput.Size = new System.Drawing.Size(164, 27);
            this.txtOutput.TabIndex = 39;
            // 
            // groupBox1
            // 
            this.groupBox1.Controls.Add(this.txtDescription);
            this.groupBox1.Location = new System.Drawing.Point(183, 226);
            this.groupBox1.Name = "groupBox1";
            this.groupBox1.Size = new System.Drawing.Size(318, 86);
            this.groupBox1.TabIndex = 40;
            this.groupBox1.TabStop = false;
            this.groupBox1.Text = "Description";
            // 
            // txtDescription
            // 
            this.txtDescription.Location = new System.Drawing.Point(16, 26);
            this.txtDescription.Multiline = true;
            this.txtDescription.Name = "txtDescription";
            this.txtDescription.Size = new System.Drawing.Size(285, 49);
            this.txtDescription.TabIndex = 40;
            // 
            // lblOK
            // 
            this.lblOK.AutoSize = true;
            this.lblOK.ForeColor = System.Drawing.Color.DarkGreen;
            this.lblOK.Location = new System.Drawing.Point(199, 315);
            this.lblOK.Name = "lblOK";
            this.lblOK.Size = new System.Drawing.Size(29, 20);
            this.lblOK.TabIndex = 41;
            this.lblOK.Text = "OK";
            this.lblOK.Visible = false;
            // 
            // lblError
            // 
            this.lblError.AutoSize = true;
            this.lblError.ForeColor = System.Drawing.Color.OrangeRed;
            this.lblError.Location = new System.Drawing.Point(199, 315);
            this.lblError.Name = "lblError";
            this.lblError.Size = new System.Drawing.Size(44, 20);
            this.lblError.TabIndex = 42;
            this.lblError.Text = "Error:";
            this.lblError.Visible = false;
            // 
            // groupBox2
            // 
            this.groupBox2.Controls.Add(this.optPourPint);
            this.groupBox2.Controls.Add(this.optBasin);
            this.groupBox2.Location = new System.Drawing.Point(183, 42);
            this.groupBox2.Name = "groupBox2";
            this.groupBox2.Size = new System.Drawing.Size(318, 66);
            this.groupBox2.TabIndex = 43;
            this.groupBox2.TabStop = false;
            this.groupBox2.Text = "Delineation Method";
            // 
            // optPourPint
            // 
            this.optPourPint.AutoSize = true;
            this.optPourPint.Location = new System.Drawing.Point(157, 29);
            this.optPourPint.Name = "optPourPint";
            this.optPourPint.Size = new System.Drawing.Size(104, 24);
            this.optPourPint.TabIndex = 1;
            this.optPourPint.TabStop = true;
            this.optPourPint.Text = "Pour points";
            this.optPourPint.UseVisualStyleBackColor = true;
            this.optPourPint.CheckedChanged += new System.EventHandler(this.optPourPint_CheckedChanged);
            // 
            // optBasin
            // 
            this.optBasin.AutoSize = true;
            this.optBasin.Location = new System.Drawing.Point(14, 29);
            this.optBasin.Name = "optBasin";
            this.optBasin.Size = new System.Drawing.Size(136, 24);
            this.optBasin.TabIndex = 0;
            this.optBasin.TabStop = true;
            this.optBasin.Text = "Drainage basins";
            this.optBasin.UseVisualStyleBackColor = true;
            this.optBasin.CheckedChanged += new System.EventHandler(this.optBasin_CheckedChanged);
            // 
            // btnCreateSubcatch
            // 
            this.btnCreateSubcatch.Anchor = System.Windows.Forms.AnchorStyles.None;
            this.btnCreateSubcatch.Location = new System.Drawing.Point(340, 193);
            this.btnCreateSubcatch.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.btnCreateSubcatch.Name = "btnCreateSubcatch";
            this.btnCreateSubcatch.Size = new System.Drawing.Size(164, 34);
            this.btnCreateSubcatch.TabIndex = 49;
            this.btnCreateSubcatch.Text = "Create Subcatch.";
            this.btnCreateSubcatch.Click += new System.EventHandler(this.btnCreateSubcatch_Click);
            // 
            // lblPourPointLyr
            // 
            this.lblPourPointLyr.AutoSize = true;
            this.lblPourPointLyr.Location = new System.Drawing.Point(183, 127);
            this.lblPourPointLyr.Name = "lblPourPointLyr";
            this.lblPourPointLyr.Size = new System.Drawing.Size(116, 20);
            this.lblPourPointLyr.TabIndex = 51;
            this.lblPourPointLyr.Text = "Pour point layer:";
            // 
            // cmbPourPoint
            // 
            this.cmbPourPoint.FormattingEnabled = true;
            this.cmbPourPoint.Location = new System.Drawing.Point(340, 124);
            this.cmbPourPoint.Name = "cmbPourPoint";
            this.cmbPourPoint.Size = new System.Drawing.Size(164, 28);
            this.cmbPourPoint.TabIndex = 50;
            // 
            // frmWatershed
            // 
            this.AutoScaleDimensions = new System.Drawing.SizeF(8F, 20F);
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
            this.ClientSize = new System.Drawing.Size(519, 413);
            this.Controls.Add(this.lblPourPointLyr);
            this.Controls.Add(this.cmbPourPoint);
            this.Controls.Add(this.btnCreateSubcatch);
            this.Controls.Add(this.groupBox2);
            this.Controls.Add(this.lblOK);
            this.Controls.Add(this.groupBox1);
            this.Controls.Add(this.txtOutput);
            this.Controls.Add(this.label2);
            this.Controls.Add(this.label1);
            this.Controls.Add(this.cmbInput);
            this.Controls.Add(this.btnClose);
            this.Controls.Add(this.btnRun);
            this.Controls.Add(this.logoPictureBox);
            this.Controls.Add(this.lblError);
            this.FormBorderStyle = System.Windows.Forms.FormBorderStyle.FixedDialog;
            this.KeyPreview = true;
            this.Margin = new System.Windows.Forms.Padding(4, 5, 4, 5);
            this.MaximizeBox = false;
            this.MinimizeBox = false;
            this.Name = "frmWatershed";
            this.Padding = new System.Windows.Forms.Padding(12, 14, 12, 14);
            this.ShowIcon = false;
            this.ShowInTaskbar = false;
            this.StartPosition = System.Windows.Forms.FormStartPosition.CenterParent;
            this.Text = "Watershed";
            this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.frmWatershed_KeyDown);
            ((System.ComponentModel.ISupportInitialize)(this.logoPictureBox)).EndInit();
            this.groupBox1.ResumeLayout(false);
            this.groupBox1.PerformLayout();
            this.groupBox2.ResumeLayout(false);
            this.groupBox2.PerformLayout();
            this.ResumeLayout(false);
            this.PerformLayout();
        }
    }
}
