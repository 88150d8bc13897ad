/*
 * Three static entry points on the partial ModelModule check the registration held by the
 * AssetService singleton, then hand the work to ModelService, map and database helpers, showing a
 * message on each failure. RefectINPFile reloads the active scenario's model input file over the
 * current model, after license, native-geodatabase and confirmation checks, then marks the twin
 * dirty and redraws it. ImportDigitalTwinNetworkFile reads a .run file as water or sewer model
 * info, settles a spatial reference from the file or a map, builds a new database and model
 * features, and saves the run file. ImportMultipleScenarios needs an existing Model.gdb, saves the
 * active scenario, lets a form edit the scenario list, and writes that list back. All three are
 * async void, so callers cannot await them.
 */
using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows.Input;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        /// <summary>
        /// Overwrite original model with reading *.inp file from SectorResults.gdb
        /// </summary>
        /// <returns></returns>
        public static async void RefectINPFile()
        {
            // Each method returns without any message when the service or its registration is
            // missing.
            if (AssetService.GetInstance() == null)
                return;

            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return;

            // The registration type picks which license is checked, and any registration that is
            // not water is treated as sewer.
            if (pAssetRegInfo.IsWater())
            {
                if (AssetModule.AssetModule.IsWaterLicenseEligible() == false)
                {
                    ServiceModule.ShowMsg("This tool requires an AquaTwin Water license.", MessageCategory.User);
                    return;
                }
            }
            else
            {
                if (AssetModule.AssetModule.IsSewerLicenseEligible() == false)
                {
                    ServiceModule.ShowMsg("This tool requires an AquaTwin Sewer license.", MessageCategory.User);
                    return;
                }
            }

            // This check runs before the model path is looked up, so a non-native database stops
            // the tool before any file is touched.
            bool bNative = await GISTools.IsNativeDigitalTwinAsync();
            if (bNative == false)
            {
                ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.User);
                return;
            }

            string sScenario = pAssetRegInfo.ActiveScenario;

            // The path must be non-empty and name an existing file. Otherwise the user is told
            // which scenario had no input file.
            string sInpFile = AssetService.GetInstance().GetModelPath(sScenario, true);
            if (string.IsNullOrEmpty(sInpFile) || File.Exists(sInpFile) == false)
            {
                // This substitution only affects the message text, because the method returns
                // right after.
                if (string.IsNullOrEmpty(sScenario))
                    sScenario = "Base";
                ServiceModule.ShowMsg(string.Format("Could not find the associated input file for scenario {0}.", sScenario), MessageCategory.User);
                return;
            }

            // The prompt shows the full path, and any answer other than Yes leaves the model
            // unchanged.
            System.Windows.Forms.DialogResult pResult = System.Windows.Forms.MessageBox.Show(String.Format("Are you sure you want to overwrite your model with '{0}'?", sInpFile), "Digital Twin", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Warning);
            if (pResult != System.Windows.Forms.DialogResult.Yes)
                return;

            try
            {
                // The finally block puts the cursor back to default, even on the early return
                // after a failed open and on an exception.
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.WaitCursor;

                //
                // Open the inp file
                //
                string sOutputfile = AssetService.GetInstance().GetModelOutputPath(sScenario, "", true);

                string sErrMessage = "";
                // The current WKid is captured before the file is opened and written back by
                // SetWKid afterwards. This way the reloaded model ends up with the WKid the model
                // had before the reload.
                int nWKid = ModelService.GetInstance().GetWKid(pAssetRegInfo.IsWater());

                // On failure, OpenInpFile fills sErrMessage through the ref argument, and that
                // text is appended to the message shown.
                if (ModelService.GetInstance().OpenInpFile(pAssetRegInfo.IsWater(), false, sInpFile, sOutputfile, ref sErrMessage) == false)
                {
                    ServiceModule.ShowMsg(string.Format("Could not open the inp file '{0}'. {1}", sInpFile, sErrMessage), MessageCategory.User);
                    return;
                }
                string sPrjLoc = ProjectService.GetInstance().GetProjectLocation();
                // Relative paths in the loaded model are resolved against the project location
                // before the WKid is restored.
                ModelService.GetInstance().ApplyRelativePath(pAssetRegInfo.IsWater(), sPrjLoc);


                ModelService.GetInstance().SetWKid(pAssetRegInfo.IsWater(), nWKid);
                // The twin is flagged dirty before the redraw, so the reload counts as an unsaved
                // change.
                AssetService.GetInstance().IsDigitalTwinDirty= true;

                RedrawMapFromTwin(false, -1, true);
            }
            catch (Exception ex)
            {
                // Any exception thrown after the confirmation ends up here as a user message, and
                // the finally block still resets the cursor.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.User);
                return;
            }
            finally
            {
                System.Windows.Forms.Cursor.Current = System.Windows.Forms.Cursors.Default;
            }
        }

        /// <summary>
        /// Create datasets for digital twin network
        /// </summary>
        /// <returns></returns>
        public static async void ImportDigitalTwinNetworkFile()
        {
            if (AssetService.GetInstance() == null)
                return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            // The dialog is limited to .run files. A cancelled dialog leaves sFile empty, and the
            // method returns.
            System.Windows.Forms.OpenFileDialog dlg = new System.Windows.Forms.OpenFileDialog();
            dlg.DefaultExt = ".run";
            dlg.Filter = "Digital Twin Network File (*.run)|*.run";

            string sFile = "";
            if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                sFile = dlg.FileName;
            }
            if (string.IsNullOrEmpty(sFile))
                return;

            SpatialReference pSpatialRef = null;
            Map pMap = null;
            string sProjectFolder = ProjectService.GetInstance().GetProjectFolder(true);
            // Only the presence of a Model.gdb folder under the project folder is tested. When it
            // exists, only an explicit Yes continues, and when it is absent there is no prompt at
            // all.
            bool bGeoDBExists = Directory.Exists(sProjectFolder + "\\Model.gdb");
            if (bGeoDBExists)
            {
                System.Windows.Forms.DialogResult msgResult = System.Windows.Forms.MessageBox.Show("An existing digital twin GeoDatabase has been found in this project.  Do you want to overwrite it?", "Twin Builder", System.Windows.Forms.MessageBoxButtons.YesNoCancel);
                if (msgResult == System.Windows.Forms.DialogResult.No || msgResult == System.Windows.Forms.DialogResult.Cancel)
                    return;
            }

            // The branch follows the project's registration, not the file. The file's own IsWater
            // flag must agree, or the file is rejected.
            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = WaterModelInfo.ReadData(sFile);
                if (pModelInfo == null)
                {
                    ServiceModule.ShowMsg(string.Format("Could not open the network file '{0}'.", sFile), MessageCategory.User);
                    return;
                }
                if (pModelInfo.IsWater == false)
                {
                    ServiceModule.ShowMsg(string.Format("Invalid network file '{0}'.  The file may be an AquaTwin Sewer network file.", sFile), MessageCategory.User);
                    return;
                }
                // A file WKid of zero or less leaves pSpatialRef null. The warning is then shown,
                // and the map's spatial reference is used further down.
                if (pModelInfo.WKid > 0)
                {
                    pSpatialRef = SpatialReferenceBuilder.CreateSpatialReference(pModelInfo.WKid);
                }
                if (pSpatialRef == null)
                {
                    ServiceModule.ShowMsg("No spatial reference information has been defined.  ArcGIS Pro default spatil reference has been assumed. ", MessageCategory.User);
                }
                // The active map is reused when there is one. Otherwise a new map is created
                // inside QueuedTask.Run, because MapFactory calls in ArcGIS Pro must run on its
                // worker thread. The basemap is None without a spatial reference and Streets with
                // one.
                if (MapView.Active != null)
                    pMap = MapView.Active.Map;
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
                            pMap = MapFactory.Instance.CreateMap("Map", MapType.Map, MapViewingMode.Map, Basemap.Streets);
                        }
                        FrameworkApplication.Panes.CreateMapPaneAsync(pMap);
                    });
                }
                // When the file gave no usable spatial reference, the map's reference is taken and
                // its Wkid is copied into the model info, so the saved run file carries it.
                if (pSpatialRef == null)
                {
                    if (pMap != null)
                    {
                        pSpatialRef = pMap.SpatialReference;
                        pModelInfo.WKid = pSpatialRef.Wkid;
                    }
                }

                // Model info is stored in ModelService only when database creation succeeds. If
                // creation fails, the service keeps whatever model info it held before.
                bool bResult = await CreateNewDatabaseAsync(pSpatialRef, pMap, true, true);
                if (bResult)
                {
                    ModelService.GetInstance().ModelInfo = pModelInfo;
                    if (await CreateModelFeatures(pMap, false, false, null, -1))
                    {
                        // If the WKid is still below 1, it is asked from the GIS. pModelInfo and
                        // ModelService.ModelInfo are the same object, so SaveData below writes the
                        // updated value.
                        if (ModelService.GetInstance().ModelInfo.WKid < 1)
                        {
                            ModelService.GetInstance().ModelInfo.WKid = await GISTools.GetSpatialReferenceWkidAsync();
                        }
                        // An empty run path skips only the saving. The model tree is still
                        // refreshed and the map zoomed.
                        string sModelRunFile = AssetService.GetInstance().GetModelRunPath(pRegInfo.ActiveScenario, true);
                        if (string.IsNullOrEmpty(sModelRunFile) == false)
                        {
                            pModelInfo.SaveData(sModelRunFile);
                            AssetService.GetInstance().SaveAlternativeModelData(pModelInfo);
                        }
                        DocWinData.Instance.UpdateModelTree();
                        MappingTool.ZoomToLayer(5);
                    }
                }
            }
            else
            {
                // The sewer branch mirrors the water one, using SWMMModelInfo. It rejects files
                // flagged as water and stores the info in ModelService.SWMMModelInfo.
                SWMMModelInfo pModelInfo = SWMMModelInfo.ReadData(sFile);
                if (pModelInfo == null)
                {
                    ServiceModule.ShowMsg(string.Format("Could not open the network file '{0}'.", sFile), MessageCategory.User);
                    return;
                }
                if (pModelInfo.IsWater == true)
                {
                    ServiceModule.ShowMsg(string.Format("Invalid network file '{0}'. The file may be an AquaTwin Water network file.", sFile), MessageCategory.User);
                    return;
                }
                if (pModelInfo.WKid > 0)
                {
                    pSpatialRef = SpatialReferenceBuilder.CreateSpatialReference(pModelInfo.WKid);
                }
                if (pSpatialRef == null)
                {
                    ServiceModule.ShowMsg("No spatial reference information has been defined.  ArcGIS Pro default spatil reference has been assumed. ", MessageCategory.User);
                }
                if (MapView.Active != null)
                    pMap = MapView.Active.Map;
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
                            pMap = MapFactory.Instance.CreateMap("Map", MapType.Map, MapViewingMode.Map, Basemap.Streets);
                        }
                        FrameworkApplication.Panes.CreateMapPaneAsync(pMap);
                    });
                }
                if (pSpatialRef == null)
                {
                    if (pMap != null)
                    {
                        pSpatialRef = pMap.SpatialReference;
                        pModelInfo.WKid = pSpatialRef.Wkid;
                    }
                }

                bool bResult = await CreateNewDatabaseAsync(pSpatialRef, pMap, true, true);
                if (bResult)
                {
                    ModelService.GetInstance().SWMMModelInfo = pModelInfo;
                    // As in the water branch, the features are built only after the database
                    // exists, and the run file is saved only after that succeeds.
                    if (await CreateModelFeatures(pMap, false, false, null, -1))
                    {
                        if (ModelService.GetInstance().SWMMModelInfo.WKid < 1)
                        {
                            ModelService.GetInstance().SWMMModelInfo.WKid = await GISTools.GetSpatialReferenceWkidAsync();
                        }
                        string sModelRunFile = AssetService.GetInstance().GetModelRunPath(pRegInfo.ActiveScenario, true);
                        if (string.IsNullOrEmpty(sModelRunFile) == false)
                        {
                            pModelInfo.SaveData(sModelRunFile);
                            AssetService.GetInstance().SaveAlternativeModelData(pModelInfo);
                        }
                        DocWinData.Instance.UpdateModelTree();

                        MappingTool.ZoomToLayer(8);
                    }
                }
            }
        }

        /// <summary>
        /// Import multiple scenarios
        /// </summary>
        /// <returns></returns>
        public static async void ImportMultipleScenarios()
        {
            if (AssetService.GetInstance() == null)
                return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            string sActiveScenario = AssetService.GetInstance().AssetRegInfo.ActiveScenario;

            // The license check here mirrors RefectINPFile, with messages worded for scenario
            // import.
            if (pRegInfo.IsWater())
            {
                if (AssetModule.AssetModule.IsWaterLicenseEligible() == false)
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Water license to import scenarios.", MessageCategory.User);
                    return;
                }
            }
            else
            {
                if (AssetModule.AssetModule.IsSewerLicenseEligible() == false)
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to import scenarios.", MessageCategory.User);
                    return;
                }
            }

            string sProjectFolder = ProjectService.GetInstance().GetProjectFolder(true);
            bool bGeoDBExists = Directory.Exists(sProjectFolder + "\\Model.gdb");
            // Without Model.gdb the user is offered the create-new command. Whether or not it
            // runs, this call ends there, so the import has to be started again afterwards.
            if (bGeoDBExists == false)
            {
                string sMessage = "No digital twin GeoDatabase has been found in this project.  Do you want to create it?";
                System.Windows.Forms.DialogResult msgResult = System.Windows.Forms.MessageBox.Show(sMessage, "Scenario", System.Windows.Forms.MessageBoxButtons.YesNo, System.Windows.Forms.MessageBoxIcon.Question);
                if (msgResult != System.Windows.Forms.DialogResult.Yes)
                    return;

                string sPluginName = "CyneTra_ArcGISProUI_ButtonsAssetCreateNew";
                // The command is looked up by its plugin id and cast to ICommand. If the cast
                // fails or CanExecute is false, nothing happens.
                IPlugInWrapper wrapper = FrameworkApplication.GetPlugInWrapper(sPluginName, true);
                ICommand command = wrapper as ICommand;
                if (command != null)
                {
                    if (command.CanExecute(null))
                        command.Execute(null);
                }
                return;
            }


            // The WKid is fetched before the form opens and passed to Init together with the
            // scenario list.
            int nWkid = await GISTools.GetSpatialReferenceWkidAsync();


            List<ScenarioInfo> pScenarioList = AssetService.GetInstance().GetScenarioInfos();
            // The active scenario's data is saved before the form is shown. This save happens even
            // when Init later fails and the method returns.
            AssetService.GetInstance().SaveActiveScenarioData(true, null, null, null, -1, null, null, false, null, null, null);
            frmImportScenarios frm = new frmImportScenarios();
            if (frm.Init(pScenarioList, nWkid) == false)
                return;
            frm.ShowDialog();

            // The same list object handed to Init is saved once the dialog closes, whichever way
            // it was closed.
            AssetService.GetInstance().SaveScenarioInfoToDB(pScenarioList);

            // The null-conditional skips the combo refresh when no DocWinData instance exists.
            DocWinData.Instance?.UpdateScenarioCombo();

            // A redraw of all alternatives runs only when the form reports that the active
            // scenario changed and the registration has auto map redraw enabled.
            if (frm.m_bActiveScenarioUpdated)
            {
                if (AssetService.GetInstance().AssetRegInfo.ScenarioAutoMapRedraw == true)
                {
                    ModelService.GetInstance().RunModelCmd(new ModelCmdInfo() { ModelCmdType = ModelCmdType.RedrawAllAlterbatives, AssetType = -1 });
                }
            }
        }
    }
}
