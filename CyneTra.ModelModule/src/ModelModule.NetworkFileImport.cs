/*
 * Loads hydraulic model data into the project's digital twin through three static async void entry
 * points, one per tool. The first reloads the active scenario's input file into the model service
 * and redraws the map. The second reads a .run network file, checks it against the registered
 * water or sewer asset type, ensures a map and spatial reference exist, rebuilds the GeoDatabase
 * and features, and saves the model for the active scenario. The third persists the active
 * scenario, runs a scenario import dialog over the project's scenario list, writes the list back
 * and may queue a redraw. Because they are async void, callers cannot await them or observe their
 * completion.
 */
using System;
using System.Windows.Forms;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Mapping;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : Prism.Modularity.IModule
    {
        public static async void RefectINPFile()
        {
            // A missing asset service or registration ends the tool silently, with no message
            // shown.
            if (Application.AssetService.GetInstance() == null) return;
            AssetRegInfo pAssetRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return;
            // The registered asset type decides which license is needed, so a sewer project is
            // checked against the sewer license and never the water one.
            if (pAssetRegInfo.IsWater())
            {
                if (!AssetModule.AssetModule.IsWaterLicenseEligible())
                {
                    Application.ServiceModule.ShowMsg("This tool requires an AquaTwin Water license.", MessageCategory.Exception);
                    return;
                }
            }
            else
            {
                if (!AssetModule.AssetModule.IsSewerLicenseEligible())
                {
                    Application.ServiceModule.ShowMsg("This tool requires an AquaTwin Sewer license.", MessageCategory.Exception);
                    return;
                }
            }
            // Only a native digital twin GeoDatabase can be reloaded; any other workspace stops
            // here with a message.
            if (!await AssetModule.GISTools.IsNativeDigitalTwinAsync())
            {
                Application.ServiceModule.ShowMsg("This tool can only work in a native digital twin GeoDatabase.", MessageCategory.Exception);
                return;
            }

            string sScenario = pAssetRegInfo.ActiveScenario;
            // The scenario's model path must be non-empty and must exist on disk, or nothing is
            // opened.
            string sInpFile = Application.AssetService.GetInstance().GetModelPath(sScenario, true);
            if (string.IsNullOrEmpty(sInpFile) || !System.IO.File.Exists(sInpFile))
            {
                // If the active scenario is empty, it means it's base scenario
                if (string.IsNullOrEmpty(sScenario)) sScenario = "Base";
                // The "Base" substitution only affects this message, since the method returns
                // right after.
                Application.ServiceModule.ShowMsg("Could not find the associated input file for scenario " + sScenario + ".", MessageCategory.Exception);
                return;
            }
            // Only an explicit Yes proceeds; both No and Cancel leave the model untouched.
            DialogResult pResult = MessageBox.Show("Are you sure you want to overwrite your model with '" + sInpFile + "'?", "Digital Twin", MessageBoxButtons.YesNoCancel, MessageBoxIcon.Warning);
            if (pResult != DialogResult.Yes)
                return;
            try
            {
                // The wait cursor is reset in the finally block, which also runs on the early
                // return after a failed open.
                Cursor.Current = Cursors.WaitCursor;
                string sOutputfile = Application.AssetService.GetInstance().GetModelOutputPath(sScenario, "", true);
                string sErrMessage = "";
                // The WKID is read before the file is opened and written back afterwards, so the
                // reloaded model keeps the value that was in effect before the reload even if
                // opening the file changes it.
                int nWKid = Application.ModelService.GetInstance().GetWKid(pAssetRegInfo.IsWater());
                // On failure, any text the model service places in sErrMessage is appended to the
                // user message.
                if (!Application.ModelService.GetInstance().OpenInpFile(pAssetRegInfo.IsWater(), false, sInpFile, sOutputfile, ref sErrMessage))
                {
                    Application.ServiceModule.ShowMsg("Could not open the inp file '" + sInpFile + "'. " + sErrMessage, MessageCategory.Exception);
                    return;
                }
                string sPrjLoc = Application.ProjectService.GetInstance().GetProjectLocation();
                // Relative paths are resolved against the project location only after the file has
                // been opened, since they apply to the newly loaded model.
                Application.ModelService.GetInstance().ApplyRelativePath(pAssetRegInfo.IsWater(), sPrjLoc);
                Application.ModelService.GetInstance().SetWKid(pAssetRegInfo.IsWater(), nWKid);
                // The twin is flagged dirty before the redraw so the changed model is recorded as
                // unsaved.
                Application.AssetService.GetInstance().IsDigitalTwinDirty = true;
                RedrawMapFromTwin(false, -1, true);
            }
            catch (Exception ex)
            {
                // Any exception from opening, path handling or redraw is reported as a message
                // instead of escaping this async void method.
                Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Exception);
            }
            finally
            {
                Cursor.Current = Cursors.Default;
            }
        }

        public static async void ImportDigitalTwinNetworkFile()
        {
            if (Application.AssetService.GetInstance() == null) return;
            AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            // Cancelling the dialog leaves sFile empty, which ends the import at the next check.
            OpenFileDialog dlg = new OpenFileDialog();
            dlg.DefaultExt = ".run";
            dlg.Filter = "Digital Twin Network File (*.run)|*.run";
            string sFile = "";
            if (dlg.ShowDialog() == DialogResult.OK)
                sFile = dlg.FileName;
            if (string.IsNullOrEmpty(sFile)) return;

            SpatialReference pSpatialRef = null;
            Map pMap = null;
            string sProjectFolder = Application.ProjectService.GetInstance().GetProjectFolder(true);
            // The GeoDatabase is looked for as a Model.gdb folder under the project folder; the
            // overwrite prompt appears only when it exists, and No or Cancel abort.
            bool bGeoDBExists = System.IO.Directory.Exists(sProjectFolder + @"\Model.gdb");
            if (bGeoDBExists)
            {
                DialogResult msgResult = MessageBox.Show("An existing digital twin GeoDatabase has been found in this project.  Do you want to overwrite it?", "Twin Builder", MessageBoxButtons.YesNoCancel);
                if (msgResult == DialogResult.No || msgResult == DialogResult.Cancel)
                    return;
            }

            // The water and sewer branches mirror each other; they differ in the model info type,
            // the direction of the IsWater check, the model service property that receives the
            // data, and the layer passed to the zoom.
            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = WaterModelInfo.ReadData(sFile);
                if (pModelInfo == null)
                {
                    Application.ServiceModule.ShowMsg("Could not open the network file '" + sFile + "'.", MessageCategory.Exception);
                    return;
                }
                // A file whose IsWater flag is false is rejected here, so a sewer network cannot
                // be imported into a water project.
                if (!pModelInfo.IsWater)
                {
                    Application.ServiceModule.ShowMsg("Invalid network file '" + sFile + "'.  The file may be an AquaTwin Sewer network file.", MessageCategory.Exception);
                    return;
                }
                // A WKID of zero or below leaves pSpatialRef null; the import still continues
                // after the warning below.
                if (pModelInfo.WKid > 0)
                {
                    pSpatialRef = ArcGIS.Core.Geometry.SpatialReferenceBuilder.CreateSpatialReference(pModelInfo.WKid);
                }
                if (pSpatialRef == null)
                {
                    Application.ServiceModule.ShowMsg("No spatial reference information has been defined.  ArcGIS Pro default spatil reference has been assumed. ", MessageCategory.Exception);
                }
                // The active view's map is reused when there is one; otherwise a new map is
                // created on the QueuedTask thread, as map creation in ArcGIS Pro must be, and
                // then opened in a pane.
                if (MapView.Active != null) pMap = MapView.Active.Map;
                if (pMap == null)
                {
                    await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
                    {
                        // Without a known spatial reference the map gets no basemap, so the map's
                        // own default reference is not taken from a street basemap.
                        if (pSpatialRef == null)
                        {
                            pMap = MapFactory.Instance.CreateMap("Map", ArcGIS.Core.CIM.MapType.Map, ArcGIS.Core.CIM.MapViewingMode.Map, Basemap.None);
                        }
                        else
                        {
                            pMap = MapFactory.Instance.CreateMap("Map", ArcGIS.Core.CIM.MapType.Map, ArcGIS.Core.CIM.MapViewingMode.Map, Basemap.Streets);
                        }
                    });
                    await ArcGIS.Desktop.Framework.FrameworkApplication.Panes.CreateMapPaneAsync(pMap);
                }
                // When the file had no usable WKID, the map's spatial reference is used and its
                // WKID is written into the model info so it is saved with the model; if there is
                // still no map, pSpatialRef stays null.
                if (pSpatialRef == null)
                {
                    if (pMap != null)
                    {
                        pSpatialRef = pMap.SpatialReference;
                        pModelInfo.WKid = pSpatialRef.Wkid;
                    }
                }
                // The model info is put on the model service only after the database has been
                // created, and before the features are built from the map.
                if (await CreateNewDatabaseAsync(pSpatialRef, pMap, true, true))
                {
                    Application.ModelService.GetInstance().ModelInfo = pModelInfo;
                    if (await CreateModelFeatures(pMap))
                    {
                        // A WKID still below 1 at this point is replaced by the one GIS tools
                        // report for the project.
                        if (Application.ModelService.GetInstance().ModelInfo.WKid < 1)
                        {
                            Application.ModelService.GetInstance().ModelInfo.WKid = await AssetModule.GISTools.GetSpatialReferenceWkidAsync();
                        }

                        // Saving is skipped when the active scenario has no run path; otherwise
                        // the run file and the alternative model data are written from the same
                        // model info.
                        string sModelRunFile = Application.AssetService.GetInstance().GetModelRunPath(pRegInfo.ActiveScenario, true);
                        if (!string.IsNullOrEmpty(sModelRunFile))
                        {
                            pModelInfo.SaveData(sModelRunFile);
                            Application.AssetService.GetInstance().SaveAlternativeModelData(pModelInfo);
                        }

                        // The model tree is refreshed and the map zoomed only after features were
                        // created successfully.
                        AssetModule.DocWinData.Instance.UpdateModelTree();
                        AssetModule.MappingTool.ZoomToLayer(5);
                    }
                }
            }
            else
            {
                // Sewer files are read as SWMM model info; a null result means the file could not
                // be read.
                SWMMModelInfo pModelInfo = SWMMModelInfo.ReadData(sFile);
                if (pModelInfo == null)
                {
                    Application.ServiceModule.ShowMsg("Could not open the network file '" + sFile + "'.", MessageCategory.Exception);
                    return;
                }
                // Here the check is reversed: a file flagged as water is rejected in a sewer
                // project.
                if (pModelInfo.IsWater)
                {
                    Application.ServiceModule.ShowMsg("Invalid network file '" + sFile + "'. The file may be an AquaTwin Water network file.", MessageCategory.Exception);
                    return;
                }
                if (pModelInfo.WKid > 0)
                {
                    pSpatialRef = ArcGIS.Core.Geometry.SpatialReferenceBuilder.CreateSpatialReference(pModelInfo.WKid);
                }
                if (pSpatialRef == null)
                {
                    Application.ServiceModule.ShowMsg("No spatial reference information has been defined.  ArcGIS Pro default spatil reference has been assumed. ", MessageCategory.Exception);
                }
                if (MapView.Active != null) pMap = MapView.Active.Map;
                if (pMap == null)
                {
                    await ArcGIS.Desktop.Framework.Threading.Tasks.QueuedTask.Run(() =>
                    {
                        if (pSpatialRef == null)
                        {
                            pMap = MapFactory.Instance.CreateMap("Map", ArcGIS.Core.CIM.MapType.Map, ArcGIS.Core.CIM.MapViewingMode.Map, Basemap.None);
                        }
                        else
                        {
                            pMap = MapFactory.Instance.CreateMap("Map", ArcGIS.Core.CIM.MapType.Map, ArcGIS.Core.CIM.MapViewingMode.Map, Basemap.Streets);
                        }
                    });
                    await ArcGIS.Desktop.Framework.FrameworkApplication.Panes.CreateMapPaneAsync(pMap);
                }
                if (pSpatialRef == null)
                {
                    if (pMap != null)
                    {
                        pSpatialRef = pMap.SpatialReference;
                        pModelInfo.WKid = pSpatialRef.Wkid;
                    }
                }
                if (await CreateNewDatabaseAsync(pSpatialRef, pMap, true, true))
                {
                    // The SWMM model info is set on the model service before the features are
                    // built, as in the water branch.
                    Application.ModelService.GetInstance().SWMMModelInfo = pModelInfo;
                    if (await CreateModelFeatures(pMap))
                    {
                        if (Application.ModelService.GetInstance().SWMMModelInfo.WKid < 1)
                        {
                            Application.ModelService.GetInstance().SWMMModelInfo.WKid = await AssetModule.GISTools.GetSpatialReferenceWkidAsync();
                        }

                        string sModelRunFile = Application.AssetService.GetInstance().GetModelRunPath(pRegInfo.ActiveScenario, true);
                        if (!string.IsNullOrEmpty(sModelRunFile))
                        {
                            pModelInfo.SaveData(sModelRunFile);
                            Application.AssetService.GetInstance().SaveAlternativeModelData(pModelInfo);
                        }

                        AssetModule.DocWinData.Instance.UpdateModelTree();
                        AssetModule.MappingTool.ZoomToLayer(8);
                    }
                }
            }
        }

        public static async void ImportMultipleScenarios()
        {
            if (Application.AssetService.GetInstance() == null) return;
            AssetRegInfo pRegInfo = Application.AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;
            if (pRegInfo.IsWater())
            {
                // Scenario import uses the same license rule as the reload tool, chosen by the
                // registered asset type.
                if (!AssetModule.AssetModule.IsWaterLicenseEligible())
                {
                    Application.ServiceModule.ShowMsg("It requires an AquaTwin Water license to import scenarios.", MessageCategory.Exception);
                    return;
                }
            }
            else
            {
                if (!AssetModule.AssetModule.IsSewerLicenseEligible())
                {
                    Application.ServiceModule.ShowMsg("It requires an AquaTwin Sewer license to import scenarios.", MessageCategory.Exception);
                    return;
                }
            }
            string sProjectFolder = Application.ProjectService.GetInstance().GetProjectFolder(true);
            bool bGeoDBExists = System.IO.Directory.Exists(sProjectFolder + @"\Model.gdb");
            // Without a GeoDatabase no scenarios are imported; on Yes the create-new command is
            // run through its plug-in wrapper, only if it can execute, and the method still
            // returns, so the import has to be started again afterwards.
            if (!bGeoDBExists)
            {
                string sMessage = "No digital twin GeoDatabase has been found in this project.  Do you want to create it?";
                System.Windows.Forms.DialogResult msgResult = System.Windows.Forms.MessageBox.Show(sMessage, "Scenario", MessageBoxButtons.YesNo, MessageBoxIcon.Question);
                if (msgResult != DialogResult.Yes) return;
                var wrapper = ArcGIS.Desktop.Framework.FrameworkApplication.GetPlugInWrapper("CyneTra_ArcGISProUI_ButtonsAssetCreateNew", true) as System.Windows.Input.ICommand;
                if (wrapper != null && wrapper.CanExecute(null)) wrapper.Execute(null);
                return;
            }
            // The WKID is fetched before the dialog opens and handed to its Init call.
            int nWkid = await AssetModule.GISTools.GetSpatialReferenceWkidAsync();
            System.Collections.Generic.List<ScenarioInfo> pScenarioList = Application.AssetService.GetInstance().GetScenarioInfos();
            // The active scenario's data is saved before the dialog opens, ahead of any scenario
            // changes made in the dialog.
            Application.AssetService.GetInstance().SaveActiveScenarioData(true, null, null, null, -1, null, null, false,null,null,null);

            frmImportScenarios frm = new frmImportScenarios();
            // A failed Init returns before the dialog is shown and before anything is written
            // back.
            if (!frm.Init(pScenarioList, nWkid)) return;
            frm.ShowDialog();
            // The same list passed to Init is saved whatever the dialog result, and the scenario
            // combo is refreshed only when the document window exists.
            Application.AssetService.GetInstance().SaveScenarioInfoToDB(pScenarioList);
            if (AssetModule.DocWinData.Instance != null) AssetModule.DocWinData.Instance.UpdateScenarioCombo();

            // Do a full map redraw if the active scenario has been modified
            if (frm.m_bActiveScenarioUpdated)
            {
                // A full redraw needs both an updated active scenario and auto redraw enabled; it
                // is queued as a model command with AssetType -1.
                if (Application.AssetService.GetInstance().AssetRegInfo.ScenarioAutoMapRedraw)
                {
                    Application.ModelService.GetInstance().RunModelCmd(new ModelCmdInfo { ModelCmdType = ModelCmdType.R_ImportActiveScenario, AssetType = -1 });
                }
            }
        }
    }
}
