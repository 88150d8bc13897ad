/*
 * Drives a wizard that builds a water (EPANET) or sewer (EPA SWMM) digital twin either from an INP
 * file or from the pipe network in the active ArcGIS Pro map. Init sets defaults for the network
 * type and fills the layer combos, and the radio buttons decide which middle page, spatial
 * reference or attribute assignment, is shown. SelectedPageChanging checks inputs before a page
 * switch, and NextClick does the work. For an INP file it opens the model, creates the database
 * and hands m_pMap and m_sInpFile to a background worker that builds the features. For network
 * data it calls the create or update routine and fills the summary on the completion page.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Catalog;
using CyneTra.AssetModule;
using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using DevExpress.XtraEditors;
using DevExpress.XtraWizard;
using CyneTra.Editor;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data.Raster;
using CyneTra.Core.Common;
using Raster = ArcGIS.Core.Data.Raster.Raster;

namespace CyneTra.ModelModule
{
    public partial class frmTwinBuilder : XtraForm
    {
        /// <summary>
        /// Spatial reference picked through the coordinate system dialog; read only when the
        /// "Select from ArcGIS Pro" option is checked, and null until the dialog has been used.
        /// </summary>
        private SpatialReference m_pSpatialRef = null;
        /// <summary>
        /// True for a water network (EPANET), false for a sewer network (EPA SWMM); set from the
        /// asset registration in Init and used to choose model info, dialog filters, messages and
        /// zoom layers.
        /// </summary>
        private bool m_bIsWater = true;
        /// <summary>
        /// While true, cmbSystemValve_SelectedIndexChanged returns at once, so filling the combo in
        /// Init does not load the ID fields of every layer that gets selected along the way.
        /// </summary>
        private bool m_bInit = true;
        /// <summary>
        /// Map and INP path that NextClick stores just before ImportInpFile; the background DoWork
        /// handler reads them, so they must be set before the worker starts.
        /// </summary>
        private Map m_pMap = null;
        private String m_sInpFile = "";

        public frmTwinBuilder()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Prepares the form for the current project and returns false, leaving the controls as
        /// designed, when there is no asset registration. It must run before the form is shown,
        /// because the field combo, the page visibility and the water/sewer labels are only set
        /// here.
        /// </summary>
        public bool Init()
        {
            m_bInit = true;

            var pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return false;

            m_bIsWater = pAssetRegInfo.IsWater();
            if (m_bIsWater) optEPA.Text = "EPANET";
            else optEPA.Text = "EPA SWMM";

            // Checking these in code fires their CheckedChanged handlers, so the spatial reference
            // text and the enabled state of the valve and elevation controls are set up by those
            // handlers.
            optActiveMap.Checked = true;
            chkSystemValve.Checked = true;
            chkAssignElevation.Checked = true;
            chkProportionalDemand.Checked = true;
            chkInsertJunction.Checked = true;
            // The default demand is 20 for water networks and 1 for sewer networks, where the same
            // box is labelled as dry weather flow.
            txtDefaultDemand.Text = pAssetRegInfo.IsWater() ? "20" : "1";
            
            PopulateSystemValveLayerCombo();
            PopulateElevationDataCombo();

            // Clearing the flag before the explicit handler call lets that one call fill the ID
            // field combo for whichever valve layer ended up selected.
            m_bInit = false;

            cmbSystemValve_SelectedIndexChanged(null, null);
            // Called directly because optEPA starts checked in the designer, so its CheckedChanged
            // may never fire; this sets which middle page is visible and enables the file box.
            optEPA_CheckedChanged(null, null);

            // The system valve and proportional demand options apply only to water networks; the
            // junction search distance applies only to sewer networks.
            chkSystemValve.Visible = pAssetRegInfo.IsWater();
            cmbSystemValve.Visible = pAssetRegInfo.IsWater();
            lblIDFld.Visible = pAssetRegInfo.IsWater();
            cmbSysteValveIDFld.Visible = pAssetRegInfo.IsWater();
            chkProportionalDemand.Visible = pAssetRegInfo.IsWater();
            lblDefaultDemand.Text = pAssetRegInfo.IsWater() ? "Default demand:" : "Default DWF:";

            txtSearchDistance.Text = "5";
            lblSearchDistance.Visible = !pAssetRegInfo.IsWater();
            txtSearchDistance.Visible = !pAssetRegInfo.IsWater();
            lblMapUnit.Visible = !pAssetRegInfo.IsWater();

            return true;
        }

        /// <summary>
        /// Enables the INP path box and Browse button only for the EPANET/SWMM file source, and
        /// shows "update existing" only for the network source, since an update works from asset
        /// data.
        /// </summary>
        void SetControlStatus()
        {
            txtEPA.Enabled = optEPA.Checked;
            btnEPANET.Enabled = optEPA.Checked;
            
            chkUpdateExisiting.Visible = optAssetData.Checked;
        }

        /// <summary>
        /// Lists every feature layer of the active map and preselects a likely system valve layer;
        /// nothing is filled when there is no active map view.
        /// </summary>
        void PopulateSystemValveLayerCombo()
        {
            if (MapView.Active == null) return;

            var layers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<FeatureLayer>();
            cmbSystemValve.Items.Clear();
            foreach (FeatureLayer featureLayer in layers)
            {
                cmbSystemValve.Items.Add(featureLayer.Name);
                // Each match overwrites SelectedIndex, so the last matching layer in list order
                // wins. Exact names match in either spelling, and the IndexOf tests need the
                // phrase to start after the first character, e.g. "WATER SYSTEM VALVES" matches at
                // index 6.
                if ((featureLayer.Name.ToUpper() == "SYSTEM VALVES") || 
                    (featureLayer.Name.ToUpper() == "SYSTEMVALVES") ||
                    (featureLayer.Name.ToUpper().IndexOf("SYSTEM VALVE") > 0) ||
                    (featureLayer.Name.ToUpper().IndexOf("SYSTEMVALVE") > 0))
                {
                    cmbSystemValve.SelectedIndex = cmbSystemValve.Items.Count - 1;
                }
            }
        }
        /// <summary>
        /// Lists the raster layers of the active map as elevation sources and selects the first
        /// one; the combo stays empty without an active map view or rasters.
        /// </summary>
        void PopulateElevationDataCombo()
        {
            if (MapView.Active == null) return;

            var layers = MapView.Active.Map.GetLayersAsFlattenedList().OfType<RasterLayer>();
            cmbElevationData.Items.Clear();
            foreach (RasterLayer rasterLayer in layers)
            {
                cmbElevationData.Items.Add(rasterLayer.Name);
            }
            if (cmbElevationData.Items.Count > 0) cmbElevationData.SelectedIndex = 0;
        }
        

        /// <summary>
        /// Wires DoWorkImportInpfile to the progress form's worker and shows that form without
        /// blocking the wizard. A false Init on the progress form stops here, and NextClick then
        /// marks the twin as incomplete.
        /// </summary>
        bool ImportInpFile()
        {
            ProgressStatusInfo pProgressStatus = new ProgressStatusInfo("INP File Importing Status");
            frmCreateProgressStatus pfrmProgressStatus = new frmCreateProgressStatus();
            pfrmProgressStatus.BackgroundWorker.DoWork += DoWorkImportInpfile;
            if (!pfrmProgressStatus.Init(pProgressStatus, true)) return false;

            pfrmProgressStatus.Show();
            return true;
        }

        /// <summary>
        /// Runs on the progress form's background worker, so UI changes after the build are sent to
        /// the WPF application dispatcher. It depends on m_pMap and m_sInpFile set by NextClick.
        /// </summary>
        async void DoWorkImportInpfile(object sender, DoWorkEventArgs e)
        {
            BackgroundWorker worker = sender as BackgroundWorker;
            // Hands the worker and event args to the shared progress status so the feature build
            // can report progress and check for cancellation through it.
            if (worker != null)
            {
                frmCreateProgressStatus.GetInstance().StatusInfo.Worker = worker;
                frmCreateProgressStatus.GetInstance().StatusInfo.WorkEventArgs = e;
                var sMessage = m_bIsWater ? "Importing EPANET model..." : "Importing EPA SWMM model...";
                frmCreateProgressStatus.GetInstance().StatusInfo.Message = sMessage;
            }

            // Builds the model features into the map stored by NextClick; the literal arguments
            // are passed through as they stand.
            var pResult = ModelModule.CreateModelFeatures(m_pMap, true, false, frmCreateProgressStatus.GetInstance().StatusInfo, -1);

            // Polls the task in 100 ms steps while pumping the WinForms message queue, so pending
            // messages are still processed while the build runs.
            while (!pResult.Wait(100))
            {
                System.Windows.Forms.Application.DoEvents();
            }
            
            if (await pResult)
            {
                // Invoked synchronously and then waited on, so the worker does not finish until
                // the file copies, scenario save and tree refresh have been dispatched.
                System.Windows.Application.Current.Dispatcher.Invoke(new Func<Task>(async () =>
                {
                    try
                    {
                    completionWizardPage1.FinishText = "You have successfully created the digital twin.";
                    FillSummary();

                    if (optEPA.Checked)
                    {
                        string sScenarioName = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
                        // Copies the INP to Base.inp unless Base.inp already exists and the active
                        // scenario is not "Base". For example, an existing Base.inp with scenario
                        // "Base" is overwritten, one with scenario "S1" is kept, and a missing
                        // Base.inp or an empty scenario name always gets a copy.
                        if (!(System.IO.File.Exists(AssetService.GetInstance().GetAssetDataPath(true) + "\\Base.inp") && !(sScenarioName == "Base")) || (string.IsNullOrEmpty(sScenarioName)))
                        {
                            System.IO.File.Copy(m_sInpFile, AssetService.GetInstance().GetAssetDataPath(true) + "\\Base.inp", true);
                        }

                        // The current map's WKID goes to the water or sewer model info, matching
                        // the network type, so that it is saved with the scenario on the next
                        // line.
                        if (AssetService.GetInstance().AssetRegInfo.IsWater()) 
                            ModelService.GetInstance().ModelInfo.WKid = await GISTools.GetSpatialReferenceWkidAsync();
                        else
                            ModelService.GetInstance().SWMMModelInfo.WKid = await GISTools.GetSpatialReferenceWkidAsync();
                        
                        AssetService.GetInstance().SaveActiveScenarioData( false, null, null , null, -1, null, null);
                        // The imported file is also copied to the active scenario's model path, so
                        // the scenario and Base.inp start from the same input.
                        string sTargetInpPath = AssetService.GetInstance().GetModelPath(sScenarioName,true);
                        System.IO.File.Copy(m_sInpFile, sTargetInpPath, true);
                    }
                    // ModelPath is reset to Base.inp even when the network source was used; the
                    // model tree and value lists are then refreshed to show the new model.
                    AssetService.GetInstance().AssetRegInfo.ModelPath = "Base.inp";
                    DocWinData.Instance.UpdateModelTree();
                    DocWinData.Instance.UpdateComboValueList();
                    // Zooms to a layer chosen by network type, 5 for water and 8 for sewer.
                    if (m_bIsWater) MappingTool.ZoomToLayer(5);
                    else MappingTool.ZoomToLayer(8);
                    }
                    catch (Exception ex)
                    {
                        completionWizardPage1.FinishText = "The digital twin creation was imcomplete.";
                        ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
                    }
                })).Wait();
            }
            else
            {
                // A failed build only changes the completion text; the summary is not filled.
                System.Windows.Application.Current.Dispatcher.Invoke(new Action(async () =>
                {
                    completionWizardPage1.FinishText = "The digital twin creation was imcomplete.";
                }));
            }
        }

        /// <summary>
        /// Does the work of the page being left. On the spatial reference page with a file source
        /// it opens the INP and starts the feature import. On the attribute page with a network
        /// source it builds or updates from asset data. On the completion page it blocks going
        /// back.
        /// </summary>
        private async void wizardControl1_NextClickAsync(object sender, WizardCommandButtonClickEventArgs e)
        {
            string sInpFile = "";

            if (e.Page.Name == "wizardPageSpatialReference")
            {
                SpatialReference pSpatialRef = null;
                Map pMap = null;

                if (optEPA.Checked)
                {
                    sInpFile = txtEPA.Text;
                    // Checked again here because the file path can be edited after the
                    // page-changing check has run.
                    if (!System.IO.File.Exists(sInpFile))
                    {
                        ServiceModule.ShowMsg("Could not find the inp file.", MessageCategory.Error);
                        return;
                    }

                    var sProjectFolder = ProjectService.GetInstance().GetProjectFolder(true);
                    // An existing Model.gdb in the project folder means a twin already exists: Yes
                    // overwrites, No merges into it, and Cancel stops before anything is opened.
                    bool bGeoDBExists = System.IO.Directory.Exists(sProjectFolder + "\\Model.gdb");
                    bool bMergeModel = false;

                    if (bGeoDBExists)
                    {
                        string sMessage = "An existing digital twin GeoDatabase has been found in this project.  Do you want to overwrite it?";
                        sMessage += "\n\nChoose Yes to overwrite;";
                        sMessage += "\nChoose No to append to the existing digital twin;";
                        sMessage += "\nChoose Cancel to cancel the importing.";
                        DialogResult msgResult = MessageBox.Show(sMessage, "Twin Builder", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Question);
                        if (msgResult == DialogResult.Cancel) return;
                        if (msgResult == DialogResult.No) bMergeModel = true;
                    }

                    // A null result is only possible for the "Select from ArcGIS Pro" option when
                    // no coordinate system was picked; the other options fall back to WKID 3857.
                    pSpatialRef = GetSpatialRef();
                    if (pSpatialRef == null)
                    {
                        MessageBox.Show("No spatial reference has been specified.", "Twin Builder");
                        return;
                    }

                    UseWaitCursor = true;

                    HashSet<string> pLinkList = null;

                    // When merging a water model, the links already in the loaded model are
                    // collected so that ReadVertixSection receives them along with the new file.
                    if (bMergeModel)
                    {
                        if (m_bIsWater)
                        {
                            var pModelInfo = ModelService.GetInstance().ModelInfo;
                            if (pModelInfo!=null) 
                                pLinkList = pModelInfo.GetLinkList();
                        }
                    }

                    string sOutputfile = AssetService.GetInstance().GetModelOutputPath(AssetService.GetInstance().AssetRegInfo.ActiveScenario, "", true);
                    string sErrMessage = "";
                    // A false result aborts with the reason; a true result with a non-empty
                    // message is shown as an error but the import still continues.
                    if (!ModelService.GetInstance().OpenInpFile(m_bIsWater, bMergeModel, sInpFile, sOutputfile, ref sErrMessage))
                    {
                        ServiceModule.ShowMsg("Could not open the inp file '" + sInpFile + "'. " + sErrMessage, MessageCategory.Error);
                        UseWaitCursor = false;
                        return;
                    }

                    if (!string.IsNullOrEmpty(sErrMessage))
                    {
                        ServiceModule.ShowMsg(sErrMessage, MessageCategory.Error);
                    }

                    ModelModule.ReadVertixSection(sInpFile, pLinkList);

                    // Without an active map view a new map and pane are created on the ArcGIS
                    // queued thread. A basemap is added only when a spatial reference is set,
                    // which the check above always ensures here.
                    if (MapView.Active != null) pMap = MapView.Active.Map;
                    if (pMap == null)
                    {
                        await QueuedTask.Run(() =>
                        {
                            if (pSpatialRef == null)
                            {
                                pMap = MapFactory.Instance.CreateMap("Map", MapType.Map, MapViewingMode.Map, Basemap.None);
                            }
                            else
                            {
                                pMap = MapFactory.Instance.CreateMap("Map", MapType.Map, MapViewingMode.Map, Basemap.ProjectDefault);
                            }
                        }
                        );
                        await FrameworkApplication.Panes.CreateMapPaneAsync(pMap);
                    }

                    // The map and file are stored only after the database exists, because the
                    // background worker started by ImportInpFile reads both of them.
                    if (await ModelModule.CreateNewDatabaseAsync(pSpatialRef, pMap, true, true))
                    {
                        m_pMap = pMap;
                        m_sInpFile = sInpFile;

                        if (ImportInpFile()) 
                        {
                            completionWizardPage1.FinishText = "You have successfully created the digital twin.";
                            Logger.AddLog(LogArea.Model, LogAction.Import, "INP File", "", "Import inp file " + m_sInpFile);

                        }
                        else
                        {
                            completionWizardPage1.FinishText = "The digital twin creation was imcomplete.";
                        }
                        
                    }
                    
                    UseWaitCursor = false;
                    
                }
            }
            else if (e.Page.Name == "wizardPageAssignAttribute")
            {
                // Nothing is done here for the file source, since its import already ran from the
                // spatial reference page.
                if (optAssetData.Checked)
                {
                    if (m_bIsWater)
                    {
                        ImportWaterNetwork();
                    }
                    else
                    {
                        ImportSWMMNetwork();
                    }
                    Logger.AddLog(LogArea.Model, LogAction.Import, "GIS Network", "", "Import GIS network.");
                }
            }
            else if (e.Page.Name == "completionWizardPage1")
            {
                // Stops the user from going back from the completion page and re-running a step
                // against the twin just built.
                e.Page.AllowBack = false;
            }
        }

        /// <summary>
        /// Builds a new water model from the pipe layer, or updates the loaded one when "update
        /// existing" is checked. Finish stays disabled while it runs.
        /// </summary>
        async void ImportWaterNetwork()
        {
            completionWizardPage1.AllowFinish = false;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            string sRasterLayer = cmbElevationData.Text;
            Raster? pRaster = null;
            // The raster is used only when elevation assignment is on and a layer is named. It is
            // read on the ArcGIS queued thread because layer data can only be fetched there, and
            // it stays null if no raster layer of that name exists.
            if (chkAssignElevation.Checked && !string.IsNullOrEmpty(sRasterLayer))
            {
                var pRasterLayer = MapView.Active.Map.FindLayers(sRasterLayer, true).OfType<RasterLayer>().FirstOrDefault();
                if (pRasterLayer != null)
                {
                    await QueuedTask.Run(() =>
                    {
                        pRaster = pRasterLayer.GetRaster();
                    });
                }
            }

            string sSystemValveLayer = "";
            string sSystemValveIDFld = "";
            // With the valve option off, empty layer and field names are passed to the create and
            // update calls.
            if (chkSystemValve.Checked)
            {
                sSystemValveLayer = cmbSystemValve.Text;
                sSystemValveIDFld = cmbSysteValveIDFld.Text;
            }

            // Text that does not parse gives a default demand of 0, e.g. "abc" becomes 0 while
            // "12.5" stays 12.5.
            double rDefaultDemand = StringHandling.Str2Dbl(txtDefaultDemand.Text, 0);
            if (!chkUpdateExisiting.Checked)
            {
                var sProjectFolder = AssetService.GetInstance().GetAssetDataPath(true);
                // Only Yes goes on to overwrite an existing Base.inp; both No and Cancel leave
                // without building.
                bool bGeoDBExists = System.IO.File.Exists(sProjectFolder + "\\Base.inp");
                if (bGeoDBExists)
                {
                    DialogResult msgResult = MessageBox.Show("An existing digital twin network has been found in this project.  Do you want to overwrite it?", "Twin Builder", MessageBoxButtons.YesNoCancel);
                    if (msgResult == DialogResult.Cancel || msgResult == DialogResult.No) return;
                }

                // The new model is written to Base.inp in the asset data folder; on failure the
                // method returns after showing the error.
                if (!await ModelModule.CreateModelFromPipeLayerAsync(sProjectFolder + "\\Base.inp", pRaster, rDefaultDemand, chkProportionalDemand.Checked, sSystemValveLayer, sSystemValveIDFld))
                {
                    ServiceModule.ShowMsg("Could not create digital twin from asset data.", MessageCategory.Error);
                    return;
                }

                FillSummary();

                var outfile = AssetService.GetInstance().GetAssetDataPath(true) + "\\Base.run";

                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                // The map's WKID is saved with the scenario so the stored model keeps its
                // coordinate system.
                pModelInfo.WKid = await GISTools.GetSpatialReferenceWkidAsync();
                
                AssetService.GetInstance().SaveActiveScenarioData( false, null, null, null, -1, null, null);
                ServiceModule.ShowMsg("The digital twin has been created at '" + AssetService.GetInstance().GetAssetDataPath(true) + "\\Base.inp" + "'.", MessageCategory.Error);
            }
            else
            {
                // The update works on the model already loaded; SelectedPageChanging has checked
                // that it has pipes and that the pipe layer has a selection.
                if (!await ModelModule.UpdateModelFromPipeLayerAsync( pRaster, rDefaultDemand, chkProportionalDemand.Checked, sSystemValveLayer, sSystemValveIDFld))
                {
                    ServiceModule.ShowMsg("Could not update digital twin from asset data.", MessageCategory.Error);
                    return;
                }

                FillSummary();

                ServiceModule.ShowMsg("The digital twin has been updated.", MessageCategory.Error);
            }

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            completionWizardPage1.AllowFinish = true;
        }


        /// <summary>
        /// Sewer version of ImportWaterNetwork: the same raster, valve, default value and overwrite
        /// handling, but it adds a junction search distance and builds or updates the SWMM model.
        /// </summary>
        async void ImportSWMMNetwork()
        {
            completionWizardPage1.AllowFinish = false;
            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

            string sRasterLayer = cmbElevationData.Text;
            Raster? pRaster = null;
            if (chkAssignElevation.Checked && !string.IsNullOrEmpty(sRasterLayer))
            {
                var pRasterLayer = MapView.Active.Map.FindLayers(sRasterLayer, true).OfType<RasterLayer>().FirstOrDefault();
                if (pRasterLayer != null)
                {
                    await QueuedTask.Run(() =>
                    {
                        pRaster = pRasterLayer.GetRaster();
                    });
                }
            }

            string sSystemValveLayer = "";
            string sSystemValveIDFld = "";
            if (chkSystemValve.Checked)
            {
                sSystemValveLayer = cmbSystemValve.Text;
                sSystemValveIDFld = cmbSysteValveIDFld.Text;
            }

            double rDefaultDemand = StringHandling.Str2Dbl(txtDefaultDemand.Text, 0);

            if (!chkUpdateExisiting.Checked)
            {
                var sProjectFolder = AssetService.GetInstance().GetAssetDataPath(true);
                bool bGeoDBExists = System.IO.File.Exists(sProjectFolder + "\\Base.inp");
                if (bGeoDBExists)
                {
                    DialogResult msgResult = MessageBox.Show("An existing digital twin network has been found in this project.  Do you want to overwrite it?", "Twin Builder", MessageBoxButtons.YesNoCancel);
                    if (msgResult == DialogResult.Cancel || msgResult == DialogResult.No) return;
                }

                // A search distance of zero, a negative value or unparseable text becomes 0.01 map
                // units, e.g. "-3" or "" gives 0.01 while "5" stays 5.
                double rSearchDistance = StringHandling.Str2Dbl(txtSearchDistance.Text, 0);
                if (rSearchDistance <= 0) rSearchDistance = 0.01;

                // The trailing numeric arguments here and in the update call below are passed as
                // they stand.
                if (!await ModelModule.CreateSWMMModelFromPipeLayerAsync(sProjectFolder + "\\Base.inp", pRaster, rDefaultDemand, rSearchDistance, 0, 0, 5)) 
                {
                    ServiceModule.ShowMsg("Could not create digital twin from asset data.", MessageCategory.Error);
                    return;
                }

                FillSummary();

                var outfile = AssetService.GetInstance().GetAssetDataPath(true) + "\\Base.run";
       
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                pModelInfo.WKid = await GISTools.GetSpatialReferenceWkidAsync();
                
                AssetService.GetInstance().SaveActiveScenarioData( false, null, null, null, -1, null, null);
                ServiceModule.ShowMsg("The digital twin has been created at '" + AssetService.GetInstance().GetAssetDataPath(true) + "\\Base.inp" + "'.", MessageCategory.Error);
            }
            else
            {
                if (!await ModelModule.UpdateSWMMModelFromPipeLayerAsync(pRaster, rDefaultDemand, 5, 6, 5, 10))
                {
                    ServiceModule.ShowMsg("Could not update digital twin from asset data.", MessageCategory.Error);
                    return;
                }

                FillSummary();
                
                ServiceModule.ShowMsg("The digital twin has been updated.", MessageCategory.Error);
            }

            System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            completionWizardPage1.AllowFinish = true;
        }


        /// <summary>
        /// Picks the spatial reference for the file import from the selected option. With an active
        /// map but no map view, and with "Undefined", it returns WKID 3857 (Web Mercator) rather
        /// than null.
        /// </summary>
        SpatialReference GetSpatialRef()
        {
            if (optActiveMap.Checked)
            {
                if (MapView.Active == null) return SpatialReferenceBuilder.CreateSpatialReference(3857);
                return MapView.Active.Map.SpatialReference;
            }
            else if (optImport.Checked)
            {
                // May be null if the coordinate system dialog was never used or gave no selection;
                // NextClick treats null as an error.
                return m_pSpatialRef;
            }
            return SpatialReferenceBuilder.CreateSpatialReference(3857);
        }

        /// <summary>
        /// Writes element counts of the current water or sewer model into the summary box as a bold
        /// label followed by a regular count. It does nothing when the model info for that network
        /// type is missing.
        /// </summary>
        void FillSummary()
        {
            if (!m_bIsWater)
            {
                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return;

                txtSummary.DeselectAll();
                // Each font change applies to the text appended next, which gives each label its
                // bold style and each count its regular style.
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Bold);
                txtSummary.AppendText("Junctions: ");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Regular);
                txtSummary.AppendText(pModelInfo.Junctions.Count().ToString() ?? "");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Outfalls: ");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Regular);
                // A missing collection is shown as 0 instead of being counted.
                if (pModelInfo.Outfalls != null) txtSummary.AppendText(pModelInfo.Outfalls.Count().ToString());
                else txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Dividers: ");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Regular);
                if (pModelInfo.Dividers != null) txtSummary.AppendText(pModelInfo.Dividers.Count().ToString());
                else txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Storages: ");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Regular);
                if (pModelInfo.Storages != null) txtSummary.AppendText(pModelInfo.Storages.Count().ToString());
                else txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Pumps: ");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Regular);
                if (pModelInfo.Pumps != null) txtSummary.AppendText(pModelInfo.Pumps.Count().ToString());
                else txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Orifices: ");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Regular);
                if (pModelInfo.Orifices != null) txtSummary.AppendText(pModelInfo.Orifices.Count().ToString());
                else txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Weirs: ");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Regular);
                if (pModelInfo.Weirs != null) txtSummary.AppendText(pModelInfo.Weirs.Count().ToString());
                else txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Outlets: ");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Regular);
                if (pModelInfo.Outlets != null) txtSummary.AppendText(pModelInfo.Outlets.Count().ToString());
                else txtSummary.AppendText("0");


                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Conduits: ");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Regular);
                if (pModelInfo.Conduits != null) txtSummary.AppendText(pModelInfo.Conduits.Count().ToString());
                else txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Subcatchments: ");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Regular);
                if (pModelInfo.Subcatchments != null) txtSummary.AppendText(pModelInfo.Subcatchments.Count().ToString());
                else txtSummary.AppendText("0");
            }
            else
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return;

                // Water summary: same bold label and regular count pattern, covering nodes, links,
                // patterns and curves of the EPANET model.
                txtSummary.DeselectAll();
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Bold);
                txtSummary.AppendText("Junctions: ");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Regular);
                txtSummary.AppendText(pModelInfo.Junctions.Count().ToString() ?? "");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Tanks: ");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Regular);
                if (pModelInfo.Tanks != null) txtSummary.AppendText(pModelInfo.Tanks.Count().ToString());
                else txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Reservoirs: ");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Regular);
                if (pModelInfo.Reservoirs != null) txtSummary.AppendText(pModelInfo.Reservoirs.Count().ToString());
                else txtSummary.AppendText("0");
                
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Pumps: ");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Regular);
                if (pModelInfo.Pumps != null) txtSummary.AppendText(pModelInfo.Pumps.Count().ToString());
                else txtSummary.AppendText("0");
            
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Valves: ");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Regular);
                if (pModelInfo.Valves != null) txtSummary.AppendText(pModelInfo.Valves.Count().ToString());
                else txtSummary.AppendText("0");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Pipes: ");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Regular);
                txtSummary.AppendText(pModelInfo.Pipes.Count().ToString() ?? "");


                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Patterns: ");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Regular);
                txtSummary.AppendText(pModelInfo.Patterns.Count().ToString() ?? "");

                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Bold);
                txtSummary.AppendText(Environment.NewLine + "Curves: ");
                txtSummary.SelectionFont = new System.Drawing.Font(txtSummary.SelectionFont, System.Drawing.FontStyle.Regular);
                txtSummary.AppendText(pModelInfo.Curves.Count().ToString() ?? "");
            }
        }

        /// <summary>
        /// Lets the user pick the INP file; the filter text follows the network type, but both
        /// filters accept *.inp. Cancelling leaves the path box unchanged.
        /// </summary>
        private void btnEPANET_Click(object sender, EventArgs e)
        {
            OpenFileDialog pDlg = new OpenFileDialog();
            pDlg.DefaultExt = ".inp";
            if (m_bIsWater) pDlg.Filter = "EPANET Input Files (*.inp)|*.inp";
            else pDlg.Filter = "EPA SWMM Input Files (*.inp)|*.inp";
            if (pDlg.ShowDialog() == DialogResult.OK)
            {
                txtEPA.Text = pDlg.FileName;
            }
        }

        /// <summary>
        /// Shows the spatial reference that GetSpatialRef would use for the current option and
        /// enables the picker only for the import option. Without a map view, and for "Undefined",
        /// the box shows "Undefined Coordinate System" even though GetSpatialRef returns 3857 in
        /// those cases.
        /// </summary>
        void SetSpatialRefControls()
        {
            btnSelect.Enabled = optImport.Checked;

            if (optActiveMap.Checked)
            {
                if (MapView.Active == null)
                {
                    SetSpatilRefDetails(null);
                }
                else
                {
                    SetSpatilRefDetails(MapView.Active.Map.SpatialReference);
                }
            }
            else if (optImport.Checked)
            {
                SetSpatilRefDetails(m_pSpatialRef);
            }
            else
            {
                SetSpatilRefDetails(null);
            }
        }

        /// <summary>
        /// Rewrites the details box with name, WKID and unit of the given reference, or the
        /// undefined text for null. Each label starts with a newline, so the first line of the box
        /// is blank.
        /// </summary>
        void SetSpatilRefDetails(SpatialReference pSpatRef)
        {
            txtSpatialRef.Text = "";

            if (pSpatRef == null)
            {
                txtSpatialRef.Text="Undefined Coordinate System";
            }
            else
            {
                txtSpatialRef.SelectionFont = new System.Drawing.Font(txtSpatialRef.SelectionFont, System.Drawing.FontStyle.Bold);
                txtSpatialRef.AppendText(Environment.NewLine + "Coordinate System Name: ");
                txtSpatialRef.SelectionFont = new System.Drawing.Font(txtSpatialRef.SelectionFont, System.Drawing.FontStyle.Regular);
                txtSpatialRef.AppendText(pSpatRef.Name ?? "");

                txtSpatialRef.SelectionFont = new System.Drawing.Font(txtSpatialRef.SelectionFont, System.Drawing.FontStyle.Bold);
                txtSpatialRef.AppendText(Environment.NewLine + "Wkid: ");
                txtSpatialRef.SelectionFont = new System.Drawing.Font(txtSpatialRef.SelectionFont, System.Drawing.FontStyle.Regular);
                txtSpatialRef.AppendText(pSpatRef.Wkid.ToString() ?? "");

                txtSpatialRef.SelectionFont = new System.Drawing.Font(txtSpatialRef.SelectionFont, System.Drawing.FontStyle.Bold);
                txtSpatialRef.AppendText(Environment.NewLine + "Unit: ");
                txtSpatialRef.SelectionFont = new System.Drawing.Font(txtSpatialRef.SelectionFont, System.Drawing.FontStyle.Regular);
                txtSpatialRef.AppendText(pSpatRef.Unit?.ToString() ?? "");
            }
        }

        /// <summary>
        /// The dialog's SpatialReference is stored whatever way the dialog was closed, and the
        /// details box is refreshed at once.
        /// </summary>
        private void btnSelect_Click(object sender, EventArgs e)
        {
            CoordSysDialog pDlg = new CoordSysDialog();
            pDlg.ShowDialog();
            m_pSpatialRef = pDlg.SpatialReference;
            SetSpatialRefControls();
        }

        /// <summary>
        /// Radio buttons raise CheckedChanged both when checked and when unchecked, so the refresh
        /// can run twice per change; it reads the current state each time, so the result is the
        /// same.
        /// </summary>
        private void optActiveMap_CheckedChanged(object sender, EventArgs e)
        {
            SetSpatialRefControls();
        }

        private void optUndefined_CheckedChanged(object sender, EventArgs e)
        {
            SetSpatialRefControls();
        }

        /// <summary>
        /// Only the middle page that matches the source stays visible: spatial reference for a
        /// file, attribute assignment for network data. Both radio handlers do the same, so a
        /// change of either radio is enough.
        /// </summary>
        private void optEPA_CheckedChanged(object sender, EventArgs e)
        {
            wizardPageSpatialReference.Visible = optEPA.Checked;
            wizardPageAssignAttribute.Visible = optAssetData.Checked;
            SetControlStatus();
        }

        private void optAssetData_CheckedChanged(object sender, EventArgs e)
        {
            wizardPageSpatialReference.Visible = optEPA.Checked;
            wizardPageAssignAttribute.Visible = optAssetData.Checked;
            SetControlStatus();
        }
        
        /// <summary>
        /// Refills the ID field combo from the selected valve layer's fields; "FacilityID" is
        /// passed to the populate call as a field name. Nothing is done when no layer is selected
        /// or its name is empty.
        /// </summary>
        async Task ResetSystemValveLayerControls()
        {
            if (cmbSystemValve.SelectedIndex < 0) return;

            cmbSysteValveIDFld.Items.Clear();
            string sLayer = cmbSystemValve.Text;
            if (string.IsNullOrEmpty(sLayer)) return;
            await LayerWrapper.PopulateFieldCombo(sLayer, cmbSysteValveIDFld, "FacilityID");
        }

        /// <summary>
        /// Skipped while Init fills the combos; Init calls this once itself after clearing m_bInit.
        /// </summary>
        async private void cmbSystemValve_SelectedIndexChanged(object sender, EventArgs e)
        {
            if (m_bInit) return;
            await ResetSystemValveLayerControls();
        }

        /// <summary>
        /// The valve layer and ID field controls are usable only while the valve import option is
        /// checked.
        /// </summary>
        private void chkSystemValve_CheckedChanged(object sender, EventArgs e)
        {
            cmbSystemValve.Enabled = chkSystemValve.Checked;
            lblIDFld.Enabled = chkSystemValve.Checked;
            cmbSysteValveIDFld.Enabled = chkSystemValve.Checked;
        }

        private void chkAssignElevation_CheckedChanged(object sender, EventArgs e)
        {
            cmbElevationData.Enabled = chkAssignElevation.Checked;
        }

        private void optImport_CheckedChanged(object sender, EventArgs e)
        {
            SetSpatialRefControls();
        }

        /// <summary>
        /// Checks inputs when the wizard changes page, where e.Page is the page being changed to. A
        /// missing INP file stops the move to the spatial reference page. For network data it
        /// checks the update prerequisites and the pipe selection before the attribute page; on
        /// failure it cancels and returns to the welcome page.
        /// </summary>
        private async void wizardControl1_SelectedPageChanging(object sender, WizardPageChangingEventArgs e)
        {
            string sInpFile = "";

            if (e.Page.Name == "wizardPageSpatialReference")
            {
                if (optEPA.Checked)
                {
                    sInpFile = txtEPA.Text;
                    if (!System.IO.File.Exists(sInpFile))
                    {
                        ServiceModule.ShowMsg("Could not find the inp file.", MessageCategory.Error);
                        e.Cancel = true;
                        return;
                    }
                }
            }
            else if (e.Page.Name == "wizardPageAssignAttribute")
            {
                if (optAssetData.Checked)
                {
                    // Updating needs an existing model with at least one pipe for water or one
                    // conduit for sewer; otherwise it sends the user back to the welcome page.
                    if (chkUpdateExisiting.Checked)
                    {
                        if (m_bIsWater)
                        {
                            var pModelInfo = ModelService.GetInstance().ModelInfo;
                            if (pModelInfo == null || pModelInfo.Pipes == null || pModelInfo.Pipes.Count < 1)
                            {
                                ServiceModule.ShowMsg("Could not update to existing digital twin.  The digital twin of this project is empty.", MessageCategory.Error);
                                e.Cancel = true;
                                wizardControl1.SelectedPage = welcomeWizardPage1;
                                return;
                            }
                        }
                        else
                        {
                            var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                            if (pModelInfo == null || pModelInfo.Conduits == null || pModelInfo.Conduits.Count < 1)
                            {
                                ServiceModule.ShowMsg("Could not update to existing digital twin.  The digital twin of this project is empty.", MessageCategory.Error);
                                e.Cancel = true;
                                wizardControl1.SelectedPage = welcomeWizardPage1;
                                return;
                            }
                        }
                    }

                    FeatureLayer? pActiveAssetLayer = AssetModule.AssetModule.GetPipeLayer();
                    if (pActiveAssetLayer == null)
                    {
                        ServiceModule.ShowMsg("Could not find the pipe layer.", MessageCategory.Error);
                        e.Cancel = true;
                        wizardControl1.SelectedPage = welcomeWizardPage1;
                        return;
                    }

                    // Without a selection on the pipe layer, an update is refused; a new build
                    // goes ahead only if the user answers Yes to importing the whole network.
                    if (!await LayerWrapper.HasSelection(pActiveAssetLayer))
                    {
                        if (chkUpdateExisiting.Checked)
                        {
                            ServiceModule.ShowMsg("Could not update to existing digital twin.  This option requires a selection on the pipe layer.", MessageCategory.Error);
                            e.Cancel = true;
                            wizardControl1.SelectedPage = welcomeWizardPage1;
                            return;
                        }
                        DialogResult pResult = MessageBox.Show("No pipe selection has been detected.  This action will import everything on the network including laterals, fittings, etc.  Are you you want to do so?", "Twin Builder", MessageBoxButtons.YesNoCancel);
                        if (pResult != DialogResult.Yes)
                        {
                            e.Cancel = true;
                            wizardControl1.SelectedPage = welcomeWizardPage1;
                            return;
                        }
                    }
                }
            }
        }

        /// <summary>
        /// KeyPreview is set on the form, so F1 reaches this handler even when a child control has
        /// focus; the help topic number is chosen by network type, and nothing happens without an
        /// asset registration.
        /// </summary>
        private void frmTwinBuilder_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.KeyCode == Keys.F1)
            {
                AssetRegInfo pInfo = AssetService.GetInstance().AssetRegInfo;
                if (pInfo == null) return;
                if (pInfo.IsWater()) AssetModule.AssetModule.ShowHelp(this, 19);
                else AssetModule.AssetModule.ShowHelp(this, 7);
            }
        }
    }
}
