/*
 * Exposes a sewer digital twin (SWMM) as a stateful facade over shared singleton services:
 * AppService, AssetService, ModelService, ProjectService and LicenseService. Calls must follow a
 * fixed order: InitApplication, then InitProject, then the scenario operations. The class itself
 * holds only two flags that gate those steps, and all model and project data lives in the
 * singletons. A project path yields the .ATD registration info and the project key and path.
 * Opening a scenario loads its model into ModelService.SWMMModelInfo, then output is read from the
 * scenario's output file either as a summary or one time step at a time, and can be exported to
 * CSV.
 */
using System;
using System.IO;
using CyneTra.Application;

namespace CyneTra.API
{
    public class AquaTwinSewerAPI
    {
        /// <summary>
        /// Set only by InitApplication and cleared by ResetApplication; InitProject, OpenScenario,
        /// RefreshOutput and the path-based CSV export throw while it is false.
        /// </summary>
        private bool m_bAppInit = false;
        /// <summary>
        /// Set by InitProject and cleared by ResetProject; OpenScenario, RefreshOutput and the
        /// path-based CSV export throw while it is false.
        /// </summary>
        private bool m_bProjectInit = false;

        /// <summary>
        /// Bootstraps, reads application info, loads DLLs and then tries the license; the shown
        /// code returns only true, and any exception from the first three steps propagates with the
        /// flag still unset.
        /// </summary>
        public bool InitApplication()
        {
            Bootstrapper bp = new Bootstrapper();
            bp.Run();

            // AppInfo must be in place before ConnectToLicenseManager, which returns early without
            // it.
            AppService.GetInstance().AppInfo = CyneTra.Core.Info.AppInfo.ReadData();
            AppService.GetInstance().LoadDlls();

            ConnectToLicenseManager();
            m_bAppInit = true;
            return true;
        }

        /// <summary>
        /// Stores the login user validated from a floating license token on AppInfo; a missing
        /// singleton, AppInfo, license info or token ends it quietly, and every exception is
        /// swallowed, so license problems never make InitApplication fail.
        /// </summary>
        static void ConnectToLicenseManager()
        {
            try
            {
                if (AppService.GetInstance() == null)
                    return;

                CyneTra.Core.Info.AppInfo appInfo = AppService.GetInstance().AppInfo;
                if (appInfo == null)
                    return;

                if (CyneTra.Core.License.LicenseService.GetInstance() == null)
                    return;

                // LicenseInfo is overwritten on every call, even when ReadData yields null.
                CyneTra.Core.License.LicenseService.GetInstance().LicenseInfo = CyneTra.Core.License.FloatingLicenseInfo.ReadData();
                if (CyneTra.Core.License.LicenseService.GetInstance().LicenseInfo != null &&
                    !string.IsNullOrEmpty(CyneTra.Core.License.LicenseService.GetInstance().LicenseInfo.Token))
                {
                    appInfo.LoginUser = CyneTra.Core.License.LicenseService.GetInstance().ValidateToken(CyneTra.Core.License.LicenseService.GetInstance().LicenseInfo.Token);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Returns false for missing AppInfo, an empty path or an unreadable .ATD file, and throws
        /// only when the application is not initialized.
        /// </summary>
        public bool InitProject(string projectPath, bool openActiveScenario = true)
        {
            if (!m_bAppInit)
            {
                throw new Exception("Application not initialized.");
            }

            CyneTra.Core.Info.AppInfo appInfo = AppService.GetInstance().AppInfo;
            if (appInfo == null)
                return false;

            if (string.IsNullOrEmpty(projectPath))
                return false;

            string sProjectPath = projectPath;
            // Strips every "\.backups" segment so a backup copy maps to the live project; e.g.
            // "D:\Proj\.backups\Town.x" becomes "D:\Proj\Town.x", giving folder "D:\Proj", name
            // "Town", registration file "D:\Proj\Town.ATD", key "D:\Proj\Town" and path
            // "D:\Proj\Town.Sewer". The match is case-sensitive, and a path that starts with the
            // segment (index 0) is left unchanged.
            if(projectPath.IndexOf("\\.backups") > 0)
            {
                sProjectPath = projectPath.Replace("\\.backups", "");
            }

            // The extension of the given file is dropped; only folder and base name are used to
            // build the other paths.
            string sProjPath = Path.GetDirectoryName(sProjectPath);
            string sProjName = Path.GetFileNameWithoutExtension(sProjectPath); 

            string sAssetRegInfoPath = sProjPath + "\\" + sProjName + ".ATD";
            CyneTra.Core.Info.AssetRegInfo assetRegInfo = File.Exists(sAssetRegInfoPath) ? CyneTra.Core.Info.AssetRegInfo.ReadData(sAssetRegInfoPath) : new CyneTra.Core.Info.AssetRegInfo();
            // A project without an .ATD file starts a new registration; if the file cannot be read,
            // the project is not initialized.
            if (assetRegInfo == null)
                return false;
            AssetService.GetInstance().AssetRegInfo = assetRegInfo;
            // The category is forced to Sewer whatever the registration file held.
            AssetService.GetInstance().AssetRegInfo.AssetCategory = CyneTra.Core.Common.AssetCategory.Sewer;

            ProjectService.GetInstance().SetProjectKey(sProjPath + "\\" + sProjName);
            ProjectService.GetInstance().SetProjectPath(sProjPath + "\\" + sProjName + ".Sewer");


            // Set before OpenScenario because OpenScenario checks it; if OpenScenario throws, the
            // flag stays set and the exception leaves InitProject.
            m_bProjectInit = true;


            if (openActiveScenario)
            {
                string scenarioName = AssetService.GetInstance().AssetRegInfo.ActiveScenario;
                OpenScenario(scenarioName);            
            }

            return true;
        }

        /// <summary>
        /// Prefers the run file saved by an earlier model run and falls back to parsing the model
        /// input file; it throws when neither file exists or parsing fails, otherwise records the
        /// scenario as active and loads its output.
        /// </summary>
        public CyneTra.Core.SWMM.SWMMModelInfo OpenScenario(string scenarioName="")
        {
            if (!m_bAppInit)
            {
                throw new Exception("Application not initialized.");
            }

            if (!m_bProjectInit)
            {
                throw new Exception("Project not initialized.");
            }

            bool bFoundData = false;

            string modelrunData = AssetService.GetInstance().GetModelRunPath(scenarioName);
            if (File.Exists(modelrunData))
            {
                ModelService.GetInstance().SWMMModelInfo = CyneTra.Core.SWMM.SWMMModelInfo.ReadData(modelrunData);
                bFoundData = true;
            }else
            {
                string modelData = AssetService.GetInstance().GetModelPath(scenarioName);
                if (File.Exists(modelData))
                {
                    string returnMessage = "";
                    CyneTra.Core.SWMM.SWMMModelInfo swmmModelInfo = CyneTra.Core.SWMM.SWMMModelInfo.GetSWMMModelInfo(modelData, ref returnMessage);
                    if (swmmModelInfo == null)
                    {
                        throw new Exception("Failed to read model data. " + returnMessage);
                    }
                    ModelService.GetInstance().SWMMModelInfo = swmmModelInfo;
                    bFoundData = true;
                }
            }
            
            if (!bFoundData)
            {
                throw new Exception("Scenario not found.");
            }

            // An empty name is stored as "Base", so later output and run lookups by ActiveScenario
            // use "Base".
            if (string.IsNullOrEmpty(scenarioName))
                AssetService.GetInstance().AssetRegInfo.ActiveScenario = "Base";
            else
                AssetService.GetInstance().AssetRegInfo.ActiveScenario = scenarioName;

            AssetService.GetInstance().ReadAlternativeModelData(ModelService.GetInstance().ModelInfo, null);

            // Both refreshes return false quietly when no output file exists, e.g. a scenario
            // never run, and their results are ignored, so opening still succeeds.
            RefreshSummaryOutput();

            RefreshTimeStepOutput(0);

            return ModelService.GetInstance().SWMMModelInfo;
        }

        public bool SaveScenarioData(bool bReCreateInpFile = false)
        {
            return AssetService.GetInstance().SaveActiveScenarioData(bReCreateInpFile);
        }

        /// <summary>
        /// Does not check the flags itself; after a successful run, the summary and time step 0 are
        /// reloaded, and those refreshes throw if either flag is unset.
        /// </summary>
        public bool RunScenario(ref string statusMessage)
        {            
            bool bResult = RunSWMMModel(ref statusMessage);
            if (bResult)
            {
                RefreshSummaryOutput();

                RefreshTimeStepOutput(0);
            }
            return bResult;
        }

        /// <summary>
        /// Returns true only when the summary of the active scenario's output file is read, using
        /// the flow and output precision and unit settings from the registration info; a missing
        /// file or model gives false.
        /// </summary>
        private bool RefreshSummaryOutput()
        {
            if (!m_bAppInit)
            {
                throw new Exception("Application not initialized.");
            }

            if (!m_bProjectInit)
            {
                throw new Exception("Project not initialized.");
            }

            if (ModelService.GetInstance() == null)
                return false;

            CyneTra.Core.Info.AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            string outputData = AssetService.GetInstance().GetModelOutputPath(assetRegInfo.ActiveScenario);

            if (!System.IO.File.Exists(outputData))
            {
                return false;
            }

            CyneTra.Core.SWMM.SWMMModelInfo swmmModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (swmmModelInfo == null)
                return false;

            string returnMessage = "";
            if (!swmmModelInfo.ReadOutputSummary(outputData, ref returnMessage, assetRegInfo.FlowPrecision, assetRegInfo.OutputPrecision, assetRegInfo.SWMMUnitInfos))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// A null ModelInfo throws here, while a null SWMMModelInfo only makes
        /// RefreshTimeStepOutput return false.
        /// </summary>
        public bool RefreshOutput(int timeStep)
        {
            if (!m_bAppInit)
            {
                throw new Exception("Application not initialized.");
            }

            if (!m_bProjectInit)
            {
                throw new Exception("Project not initialized.");
            }

            if (ModelService.GetInstance() == null)
                return false;

            if (ModelService.GetInstance().ModelInfo == null)
            {
                throw new Exception("Model data is empty.");
            }
            
            return RefreshTimeStepOutput(timeStep);
        }

        /// <summary>
        /// Has no flag checks; returns null after ResetProject clears the model.
        /// </summary>
        public CyneTra.Core.SWMM.SWMMModelInfo GetModelInfo()
        {
            if (ModelService.GetInstance() == null)
                return null;

            return ModelService.GetInstance().SWMMModelInfo;
        }

        /// <summary>
        /// Clears asset state, telemetry and both model objects, but keeps the application loaded
        /// so InitProject can be called again.
        /// </summary>
        public void ResetProject()
        {
            AssetService assetService = AssetService.GetInstance();
            if (assetService != null)
            {
                assetService.Reset();
            }

            ModelService modelService = ModelService.GetInstance();
            if (modelService != null)
            {
                modelService.ResetTelemetryData();

                ModelService.GetInstance().ModelInfo = null;
                ModelService.GetInstance().SWMMModelInfo = null;
            }

            m_bProjectInit = false;
        }

        /// <summary>
        /// InitProject throws afterwards until InitApplication runs again.
        /// </summary>
        public void ResetApplication()
        {
            AppService.GetInstance().UnloadDlls();     
            m_bAppInit = false;
        }

        /// <summary>
        /// Does not check the flags, and the step index is passed to ReadOutputBinary unchecked. A
        /// missing output file or model gives false silently, while a read failure also shows the
        /// returned message as an error.
        /// </summary>
        private bool RefreshTimeStepOutput(int nTimeStepIndex)
        {
            if (ModelService.GetInstance() == null)
                return false;

            CyneTra.Core.Info.AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;
            string outputData = AssetService.GetInstance().GetModelOutputPath(assetRegInfo.ActiveScenario);
            if (!System.IO.File.Exists(outputData))
            {
                return false;
            }

            CyneTra.Core.SWMM.SWMMModelInfo swmmModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (swmmModelInfo == null)
                return false;

            string returnMessage = "";
            if (!swmmModelInfo.ReadOutputBinary(outputData, nTimeStepIndex, ref returnMessage, false, assetRegInfo.FlowPrecision, assetRegInfo.OutputPrecision, assetRegInfo.SWMMUnitInfos))
            {
                ServiceModule.ShowMsg(returnMessage, CyneTra.Core.Common.MessageCategory.Error);

                return false;
            }

            return true;
        }

        /// <summary>
        /// Loads the requested time step first, then throws if that fails, including when the
        /// scenario has no output file yet.
        /// </summary>
        public bool ExportOutputToCSV(int timeStep, string sPath, bool bIncludeOutputSummary)
        {
            if (!RefreshTimeStepOutput(timeStep))
            {
                throw new Exception("Failed to refresh output.");
            }

            return ExportOutputToCSV(sPath, bIncludeOutputSummary);
        }

        /// <summary>
        /// An empty path exports to the project's asset data folder.
        /// </summary>
        public bool ExportOutputToCSV(string sPath, bool bIncludeOutputSummary)
        {
            if (!m_bAppInit)
            {
                throw new Exception("Application not initialized.");
            }

            if (!m_bProjectInit)
            {
                throw new Exception("Project not initialized.");
            }

            if (ModelService.GetInstance() == null)
                return false;

            CyneTra.Core.SWMM.SWMMModelInfo swmmModelInfo = ModelService.GetInstance().SWMMModelInfo;
            if (swmmModelInfo == null)
            {
                throw new Exception("Model data is empty.");
            }
            string exportPath = sPath;
            if (string.IsNullOrEmpty(exportPath))
            {
                exportPath = AssetService.GetInstance().GetAssetDataPath(true);
            }
            return swmmModelInfo.ExportOutputToCSV(exportPath, bIncludeOutputSummary);
        }

        /// <summary>
        /// Never throws: exceptions become the returned message with false. It checks the engine
        /// and the input path, saves the scenario, reuses or re-parses the model, and runs the
        /// engine into the scenario's output path. On success it indexes the network, reads the
        /// summary, stores the model and saves again.
        /// </summary>
        public bool RunSWMMModel(ref string returnMessage, int nWKid = 0, bool bSilenceRun = false)
        {
            bool bSuccess = false;

            try
            {
                if (AssetService.GetInstance() == null)
                    return false;

                if (!AppService.GetInstance().HasSWMMEngineDllLoaded())
                {
                    returnMessage = "Error: sewer engine dll hasn't been loaded.";
                    return false;
                }

                CyneTra.Core.Info.AssetRegInfo assetRegInfo = AssetService.GetInstance().AssetRegInfo;

                string scenarioName = assetRegInfo.ActiveScenario;

                string modelData = AssetService.GetInstance().GetModelPath(scenarioName);
                if (string.IsNullOrEmpty(modelData))
                {
                    // Empty or any casing of "base" counts as the base scenario, e.g. "base" gives
                    // the not-associated message.
                    if (string.IsNullOrEmpty(scenarioName) || scenarioName.ToUpper() == "BASE")
                        returnMessage = "The project is not associated with any model.";
                    else
                        returnMessage = "Could not find the associated input file for scenario '" + scenarioName + "'.";

                    return bSuccess;
                }

                // With RegenerateInput on, a missing input file is allowed here because the save
                // below is called with input re-creation on.
                if (!assetRegInfo.RegenerateInput)
                {
                    if (!File.Exists(modelData))
                    {
                        returnMessage = "File '" + modelData + "' doesn't exist. To create an input file, please turn on option 'Re-generate input file before model run' on Digital Twin Options dialog box.";
                        return bSuccess;
                    }
                }

                string displayedScenarioName = scenarioName;
                if (string.IsNullOrEmpty(displayedScenarioName))
                    displayedScenarioName = "Base";

                // In silent mode this progress text is what the caller gets if parsing the model
                // below fails, since that path returns without replacing it.
                if (bSilenceRun)
                {
                    returnMessage = "Running simulation of scenario '" + displayedScenarioName + "'...";
                }

                if (assetRegInfo.RegenerateInput)
                {
                    AssetService.GetInstance().SaveActiveScenarioData(true);
                }
                else
                {
                    //save project
                    AssetService.GetInstance().SaveActiveScenarioData(false);
                }

                string modelOut = "";
                
                CyneTra.Core.SWMM.SWMMModelInfo swmmModelInfo = ModelService.GetInstance().SWMMModelInfo;
                // The in-memory model is reused only when it exists, the scenario has a run file
                // and the model is not empty; e.g. a model opened from its input file before any
                // run has no run file and is parsed again.
                bool bReloadData = true;
                if (swmmModelInfo != null)
                {                   
                    string modelrunData = AssetService.GetInstance().GetModelRunPath(scenarioName);
                    if (!File.Exists(modelrunData))
                    {
                        bReloadData = true;
                    }else
                    {
                        if (!swmmModelInfo.IsModelEmpty())
                        {
                            bReloadData = false;
                        }
                    }
                }

                if (swmmModelInfo == null || bReloadData)
                {
                    swmmModelInfo = CyneTra.Core.SWMM.SWMMModelInfo.GetSWMMModelInfo(modelData, ref modelOut);
                    if (swmmModelInfo == null)
                    {
                        ServiceModule.ShowMsg(modelOut, CyneTra.Core.Common.MessageCategory.Error);
                        return false;
                    }                   
                }

                string fullPath = AssetService.GetInstance().GetModelOutputPath(scenarioName);
                if(ModelService.GetInstance().RunSWMMModel(modelData, fullPath,"",1,0))
                {
                    // The network index is built from the new output before the summary is read
                    // from it.
                    swmmModelInfo.PopulateNetworkIndex(fullPath, ref modelOut);

                    swmmModelInfo.ReadOutputSummary(fullPath, ref modelOut, assetRegInfo.FlowPrecision, assetRegInfo.OutputPrecision, assetRegInfo.SWMMUnitInfos);

                    // Stored only on a successful run, so a freshly parsed model is discarded when
                    // the engine run fails.
                    ModelService.GetInstance().SWMMModelInfo = swmmModelInfo;

                    string modelrunData = "";

                    string projData = AssetService.GetInstance().GetAssetDataPath(true);
                    if (string.IsNullOrEmpty(scenarioName) || scenarioName.ToUpper() == "BASE")
                    {
                        modelrunData = projData + "\\Base.run";
                    }else
                    {
                        modelrunData = projData + "\\" + scenarioName + "\\model.run";
                    }

                    // Saved again after the run without re-creating the input file.
                    AssetService.GetInstance().SaveActiveScenarioData(false);

                    if (!bSilenceRun)
                        returnMessage = "Run was successful.";
                    else
                        returnMessage = "Run was successful on scenario '" + displayedScenarioName + "'.";

                    bSuccess = true;
                }
                else
                {
                    if (!bSilenceRun)
                        returnMessage = "Run failed.";
                    else
                        returnMessage = "Run failed on scenario '" + displayedScenarioName + "'.";

                }
            }
            catch (Exception ex)
            {
                returnMessage = "Error on model run. " + ex.Message;
            }
            return bSuccess;
        }
    }
}
