using CyneTra.Application;
using CyneTra.Core.Info;
using CyneTra.Core.License;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using System;
using System.IO;

namespace CyneTra.API
{
    /// <summary>
    /// This class provides the interface to access functions of AquaTwin Sewer engine via C# API.
    /// </summary>
    public class AquaTwinSewerAPI
    {
        /// <summary>
        /// Initializes the application. It must be called at the beginning if working with C# API. This function returns true/false based on the sucess of the application initialization.
        /// </summary>
        public bool InitApplication()
        {
            CyneTra.API.Bootstrapper bootstrapper = new Bootstrapper();
            bootstrapper.Run();

            // read application info
            CyneTra.Core.Info.AppInfo appInfo = CyneTra.Core.Info.AppInfo.ReadData();
            CyneTra.Application.AppService.GetInstance().AppInfo = appInfo;

            CyneTra.Application.AppService.GetInstance().LoadDlls();

            ConnectToLicenseManager();

            m_bAppInit = true;

            return true;
        }

        /// <summary>
        /// This function reads the stored license information and validates its token.
        /// </summary>
        private static void ConnectToLicenseManager()
        {
            try
            {
                ServiceModule service = AppService.GetInstance();
                if (service == null)
                    return;

                CyneTra.Core.Info.AppInfo appInfo = AppService.GetInstance().AppInfo;
                if (appInfo == null)
                    return;

                LicenseService licenseService = LicenseService.GetInstance();
                if (licenseService == null)
                    return;

                // read license.json file stored in the application folder, which contains previously authenticated info
                licenseService.LicenseInfo = FloatingLicenseInfo.ReadData();

                if (licenseService.LicenseInfo != null && !string.IsNullOrEmpty(licenseService.LicenseInfo.Token))
                {
                    // if existing license.json file has an existing token, check if the token is valid.
                    appInfo.LoginUser = licenseService.ValidateToken(licenseService.LicenseInfo.Token);
                }
            }
            catch
            {
            }
        }

        /// <summary>
        /// Initializes the project in the specified path and, by default, opens its active scenario.
        /// </summary>
        /// <param name="projectPath">Path of the project file.</param>
        /// <param name="openActiveScenario">Specify true if the active scenario is to be opened; and false if not.</param>
        public bool InitProject(string projectPath, bool openActiveScenario = true)
        {
            if (!m_bAppInit)
            {
                throw new Exception("Application not initialized.");
            }

            CyneTra.Core.Info.AppInfo appInfo = CyneTra.Application.AppService.GetInstance().AppInfo;
            if (appInfo == null)
                return false;

            if (string.IsNullOrEmpty(projectPath))
                return false;

            // Only a "\.backups" segment after the first character is stripped, so a project
            // opened from its backups folder resolves to the live project beside it; a path that
            // starts with the segment is left as is.
            if (projectPath.IndexOf("\\.backups") > 0)
            {
                projectPath = projectPath.Replace("\\.backups", "");
            }

            string projectFolderPath = System.IO.Path.GetDirectoryName(projectPath);
            string projectFileName = System.IO.Path.GetFileNameWithoutExtension(projectPath);

            // The asset file is found by swapping the extension for ".ATD" next to the project
            // file, so the project file name without extension is the shared key for every derived
            // path.
            string assetInfoPath = projectFolderPath + "\\" + projectFileName + ".ATD";
            AssetRegInfo assetInfo = File.Exists(assetInfoPath) ? AssetRegInfo.ReadData(assetInfoPath) : new AssetRegInfo();
            // A project without an .ATD file starts a new registration; if the file cannot be read,
            // the project is not initialized.
            if (assetInfo == null)
                return false;
            CyneTra.Application.AssetService.GetInstance().AssetRegInfo = assetInfo;

            // The category is forced to Sewer even when the .ATD file records another category, so
            // the sewer API always treats the project as a sewer model.
            CyneTra.Application.AssetService.GetInstance().AssetRegInfo.AssetCategory = CyneTra.Core.Common.AssetCategory.Sewer;

            // The key is the folder plus file name without extension; for a project file
            // "C:\P\Net.Sewer" the key is "C:\P\Net" and the path is "C:\P\Net.Sewer".
            CyneTra.Application.ProjectService.GetInstance().SetProjectKey(projectFolderPath + "\\" + projectFileName);
            CyneTra.Application.ProjectService.GetInstance().SetProjectPath(projectFolderPath + "\\" + projectFileName + ".Sewer");

            // This flag is set before the scenario opens, because OpenScenario throws unless the
            // project is marked initialised.
            m_bProjectInit = true;

            if (openActiveScenario)
            {
                // load active scenario
                string scenarioName = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario;
                // If the active scenario has neither a run file nor a model file, OpenScenario
                // throws "Scenario not found." and InitProject does not return; the project flag
                // stays set.
                OpenScenario(scenarioName);
            }

            return true;
        }

        /// <summary>
        /// This function opens the project along a scenario specified by the scenarioName.
        /// </summary>
        public SWMMModelInfo OpenScenario(string scenarioName = "")
        {
            if (!m_bAppInit)
            {
                throw new Exception("Application not initialized.");
            }
            if (!m_bProjectInit)
            {
                throw new Exception("Project not initialized.");
            }

            bool bFoundScenario = false;

            // A saved run file takes priority over the model input file, so results and edits
            // stored with the last run are kept rather than rebuilt from the input file.
            string runPath = CyneTra.Application.AssetService.GetInstance().GetModelRunPath(scenarioName);
            if (File.Exists(runPath))
            {
                CyneTra.Application.ModelService.GetInstance().SWMMModelInfo = SWMMModelInfo.ReadData(runPath);
                bFoundScenario = true;
            }
            else
            {
                string filePath = CyneTra.Application.AssetService.GetInstance().GetModelPath(scenarioName);
                if (File.Exists(filePath))
                {
                    string returnMessage = "";
                    SWMMModelInfo swmmModelInfo = SWMMModelInfo.GetSWMMModelInfo(filePath, ref returnMessage);
                    if (swmmModelInfo == null)
                    {
                        throw new Exception("Failed to read model data. " + returnMessage);
                    }
                    CyneTra.Application.ModelService.GetInstance().SWMMModelInfo = swmmModelInfo;
                    bFoundScenario = true;
                }
            }

            if (!bFoundScenario)
            {
                throw new Exception("Scenario not found.");
            }

            // An empty scenario name opens the base scenario and records it as "Base", which keeps
            // the registry from holding an empty name.
            if (string.IsNullOrEmpty(scenarioName))
                CyneTra.Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario = "Base";
            else
                CyneTra.Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario = scenarioName;

            // This reads ModelInfo, not the SWMMModelInfo set above, so alternative data is
            // applied to whatever ModelInfo the model service currently holds.
            CyneTra.Application.AssetService.GetInstance().ReadAlternativeModelData(CyneTra.Application.ModelService.GetInstance().ModelInfo, null);

            // refresh output data
            RefreshSummaryOutput();
            // Only the first time step is loaded here; later steps need RefreshOutput.
            RefreshTimeStepOutput(0);

            return CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
        }

        /// <summary>
        /// This function saves scenario data, including model .inp file. It doesn't create an input file. To create an input file, specifiy 'true' to the bReCreateInpFile parameter.
        /// </summary>
        public bool SaveScenarioData(bool bReCreateInpFile = false)
        {
            // This runs without checking the application or project flags, so it can be called
            // before InitProject.
            return CyneTra.Application.AssetService.GetInstance().SaveActiveScenarioData(bReCreateInpFile);
        }

        /// <summary>
        /// This function runs the scenario simulation for SWMM model and loads the summary and first time step results. Results of other time steps can be loaded after the run through the function RefreshOutput.
        /// </summary>
        public bool RunScenario(ref string statusMessage)
        {
            // The second argument is unused by RunSWMMModel; it is passed as 0 by convention.
            bool bRunSWMM = RunSWMMModel(ref statusMessage, 0);
            // Results are reloaded only after a successful run, so after a failure the results in
            // memory are those of the previous run.
            if (bRunSWMM)
            {
                RefreshSummaryOutput();
                RefreshTimeStepOutput(0);
            }

            return bRunSWMM;
        }

        /// <summary>
        /// This function reloads the summary output results.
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

            if (CyneTra.Application.ModelService.GetInstance() == null)
                return false;

            AssetRegInfo assetInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            // Results are read from the output path of the active scenario, so changing
            // ActiveScenario without re-opening reads another scenario's results.
            string resultsPath = CyneTra.Application.AssetService.GetInstance().GetModelOutputPath(assetInfo.ActiveScenario);
            if (!File.Exists(resultsPath))
            {
                return false;
            }

            SWMMModelInfo modelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (modelInfo == null)
                return false;

            string sReturnMessage = "";
            // Precision and unit settings come from the asset registry, so values read here follow
            // the project's display settings.
            if (!modelInfo.ReadOutputSummary(resultsPath, ref sReturnMessage, assetInfo.FlowPrecision, assetInfo.OutputPrecision, assetInfo.SWMMUnitInfos))
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// This function updates model output results for a specified time step.
        /// </summary>
        /// <param name="timeStep">Simulation time step index to load results for. Starts with 0.</param>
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

            if (CyneTra.Application.ModelService.GetInstance() == null)
                return false;

            // This checks ModelInfo, while the time-step reader uses SWMMModelInfo; with ModelInfo
            // set but SWMMModelInfo null it returns false instead of throwing.
            if (CyneTra.Application.ModelService.GetInstance().ModelInfo == null)
            {
                throw new Exception("Model data is empty.");
            }

            return RefreshTimeStepOutput(timeStep);
        }

        /// <summary>
        /// This function returns SWMMModelInfo, which includes the network, assets, and simulation results for a model that is currently loaded.
        /// </summary>
        public SWMMModelInfo GetModelInfo()
        {
            // Returns null both when no service exists and when no scenario has been opened.
            if (CyneTra.Application.ModelService.GetInstance() == null)
                return null;
            
            return CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
        }

        /// <summary>
        /// This function removes any previously loaded model and output results from memory.
        /// </summary>
        public void ResetProject()
        {
            AssetService assetService = CyneTra.Application.AssetService.GetInstance();
            if (assetService != null)
            {
                // The asset service is reset first, so the next InitProject starts without the
                // AssetRegInfo of this project.
                assetService.Reset();
            }
            ModelService modelService = CyneTra.Application.ModelService.GetInstance();
            if (modelService != null)
            {
                modelService.ResetTelemetryData();
                // Both model holders are cleared, because sewer code stores SWMMModelInfo while
                // shared services read ModelInfo.
                CyneTra.Application.ModelService.GetInstance().ModelInfo = null;
                CyneTra.Application.ModelService.GetInstance().SWMMModelInfo = null;
            }
            // After this, every public call except GetModelInfo, SaveScenarioData and
            // ResetApplication throws until InitProject runs again.
            m_bProjectInit = false;
        }

        /// <summary>
        /// This function performs application clean up. Model assets will be cleared from memory after the project is reset using the ResetProject method.
        /// </summary>
        public void ResetApplication()
        {
            // UnloadDlls runs even with a project still open; callers are expected to call
            // ResetProject first.
            CyneTra.Application.AppService.GetInstance().UnloadDlls();
            m_bAppInit = false;
        }

        /// <summary>
        /// This function reloads the results for the specified simulation time step. Time step index begins with 0.
        /// </summary>
        /// <param name="nTimeStepIndex">Specifies the index of simulation time step.</param>
        private bool RefreshTimeStepOutput(int nTimeStepIndex)
        {
            if (CyneTra.Application.ModelService.GetInstance() == null)
                return false;

            AssetRegInfo assetInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;
            string resultsPath = CyneTra.Application.AssetService.GetInstance().GetModelOutputPath(assetInfo.ActiveScenario);
            if (!File.Exists(resultsPath))
            {
                return false;
            }

            SWMMModelInfo modelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (modelInfo == null)
                return false;

            string sReturnMessage = "";
            // False keeps the cached output index for reuse between time steps.
            bool bNeedRefreshCache = false;
            // The time-step index is not range-checked here; an index past the last step is left
            // to ReadOutputBinary, whose failure message is shown and false returned.
            if (!modelInfo.ReadOutputBinary(resultsPath, nTimeStepIndex, ref sReturnMessage, bNeedRefreshCache, assetInfo.FlowPrecision, assetInfo.OutputPrecision, assetInfo.SWMMUnitInfos))
            {
                CyneTra.Application.ServiceModule.ShowMsg(sReturnMessage, CyneTra.Core.Common.MessageCategory.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// This function refreshes model output results for a specified time step and export to the path specified in sPath.
        /// </summary>
        public bool ExportOutputToCSV(int timeStep, string sPath, bool bIncludeOutputSummary)
        {

            // This overload checks no flags before reading, so it returns false through the
            // refresh or throws "Failed to refresh output." before ExportOutputToCSV can report an
            // uninitialised application.
            if (!RefreshTimeStepOutput(timeStep))
            {
                throw new Exception("Failed to refresh output.");
            }

            return ExportOutputToCSV(sPath, bIncludeOutputSummary);
        }

        /// <summary>
        /// This function exports model output results for the loaded timestep to the path specified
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

            if (CyneTra.Application.ModelService.GetInstance() == null)
                return false;

            SWMMModelInfo modelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
            if (modelInfo == null)
            {
                throw new Exception("Model data is empty.");
            }

            string sExportPath = sPath;
            // A null or empty path sends the export to the project's asset data folder.
            if (string.IsNullOrEmpty(sExportPath))
            {
                sExportPath = CyneTra.Application.AssetService.GetInstance().GetAssetDataPath();
            }

            // The export writes whichever time step was last loaded; call RefreshOutput first to
            // choose another one.
            return modelInfo.ExportOutputToCSV(sExportPath, bIncludeOutputSummary);

        }


        /// <summary>
        /// This function runs the SWMM model, and return true/false on model run success/failure.
        /// </summary>
        /// <param name="returnMessage">A string that contains the run success message or error messages if the model analysis fails.</param>
        /// <param name="nWKid">Not used by this function; set 0.</param>
        /// <param name="bSilenceRun">Specifies if the model is to be run as silent mode, in which the status messages name the scenario.</param>
        public bool RunSWMMModel(ref string returnMessage, int nWKid = 0, bool bSilenceRun = false)
        {
            bool bret = false;
            try
            {
                if (CyneTra.Application.AssetService.GetInstance() == null)
                    return false;

                // Checked before anything is saved, so a missing engine leaves the scenario files
                // untouched.
                if (!CyneTra.Application.AppService.GetInstance().HasSWMMEngineDllLoaded())
                {
                    returnMessage = "Error: sewer engine dll hasn't been loaded.";
                    return false;
                }

                AssetRegInfo assetInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;

                string activeScenario = assetInfo.ActiveScenario;

                string filePath = CyneTra.Application.AssetService.GetInstance().GetModelPath(activeScenario);
                // An empty model path means no input file is registered for the scenario; the
                // message tells the base scenario apart from named ones, compared
                // case-insensitively.
                if (string.IsNullOrEmpty(filePath))
                {
                    if (string.IsNullOrEmpty(activeScenario) || activeScenario.ToUpper() == "BASE")
                        returnMessage = "The project is not associated with any model.";
                    else
                        returnMessage = "Could not find the associated input file for scenario '" + activeScenario + "'.";

                    return bret;
                }

                // not to regenerate .inp, then need to check the file exist
                if (!assetInfo.RegenerateInput)
                {
                    if (!File.Exists(filePath))
                    {
                        returnMessage = "File '" + filePath + "' doesn't exist. To create an input file, please turn on option 'Re-generate input file before model run' on Digital Twin Options dialog box.";

                        return bret;
                    }
                }

                string scenario = activeScenario;
                if (string.IsNullOrEmpty(scenario))
                    scenario = "Base";

                // In silent mode the message names the scenario; it is replaced by the final run
                // result unless an early return happens first.
                if (bSilenceRun)
                {
                    returnMessage = "Running simulation of scenario '" + scenario + "'...";
                }

                // need to save and regenerate .inp file before simulation
                if (assetInfo.RegenerateInput)
                {
                    // Saving before the run makes the engine read the current edits; with true the
                    // input file is rebuilt from them.
                    CyneTra.Application.AssetService.GetInstance().SaveActiveScenarioData(true);
                }
                else
                {
                    CyneTra.Application.AssetService.GetInstance().SaveActiveScenarioData();
                }

                string sReturnMessage = "";

                // run sewer simulation
                SWMMModelInfo modelInfo = CyneTra.Application.ModelService.GetInstance().SWMMModelInfo;
                // By default the model is re-read from the input file; the in-memory model is kept
                // only if a run file exists and the loaded model is not empty.
                bool bReOpenModel = true;
                if (modelInfo != null)
                {
                    // make sure we do not overwrite assets loaded when running scenario
                    string existingModelPath = CyneTra.Application.AssetService.GetInstance().GetModelRunPath(activeScenario);
                    if (!File.Exists(existingModelPath))
                    {
                        bReOpenModel = true;
                    }
                    else
                    {
                        // An empty loaded model with an existing run file falls back to
                        // re-reading, so the run never reports results against a model without
                        // assets.
                        if (!modelInfo.IsModelEmpty())
                        {
                            bReOpenModel = false;
                        }
                    }
                }

                if (modelInfo == null || bReOpenModel)
                {
                    // A null model stops the run before the engine starts, with the parse message
                    // shown to the user.
                    modelInfo = SWMMModelInfo.GetSWMMModelInfo(filePath, ref sReturnMessage);
                    if (modelInfo == null)
                    {
                        CyneTra.Application.ServiceModule.ShowMsg(sReturnMessage, CyneTra.Core.Common.MessageCategory.Error);

                        return false;
                    }
                }

                // The output path is passed to the engine as the report path and is also the file
                // the summary reader opens after the run.
                string rptPath = CyneTra.Application.AssetService.GetInstance().GetModelOutputPath(activeScenario);

                bool bRunSuccess = CyneTra.Application.ModelService.GetInstance().RunSWMMModel
                (
                    filePath,
                    rptPath,
                    "",
                    1
                );

                if (bRunSuccess)
                {
                    // The network index is built from the new output before the summary is read,
                    // so the summary can resolve elements to output positions.
                    modelInfo.PopulateNetworkIndex(rptPath, ref sReturnMessage);
                    modelInfo.ReadOutputSummary(rptPath, ref sReturnMessage, assetInfo.FlowPrecision, assetInfo.OutputPrecision, assetInfo.SWMMUnitInfos);

                    // The model is stored only after a successful run; on failure the service
                    // keeps the model it held before.
                    CyneTra.Application.ModelService.GetInstance().SWMMModelInfo = modelInfo;

                    // need to override unit information and .run so that user tweaks are maintained
                    string runPath = "";

                    string projPath = CyneTra.Application.AssetService.GetInstance().GetAssetDataPath();
                    // The run path follows the same layout as elsewhere: "Base.run" in the data
                    // folder for the base scenario, or "<scenario>\model.run" for a named one.
                    if (string.IsNullOrEmpty(activeScenario) || activeScenario.ToUpper() == "BASE")
                    {
                        runPath = projPath + "\\Base.run";
                    }
                    else
                    {
                        runPath = projPath + "\\" + activeScenario + "\\model.run";
                    }

                    // Saving again after the run stores the scenario data with the new results and
                    // unit settings.
                    CyneTra.Application.AssetService.GetInstance().SaveActiveScenarioData();

                    if (!bSilenceRun)
                        returnMessage = "Run was successful.";
                    else
                        returnMessage = "Run was successful on scenario '" + scenario + "'.";

                    bret = true;
                }
                else
                {
                    if (!bSilenceRun)
                        returnMessage = "Run failed.";
                    else
                        returnMessage = "Run failed on scenario '" + scenario + "'.";
                }
            }
            catch (Exception ex)
            {
                // Any exception is turned into a message and false, so callers must check the
                // return value.
                returnMessage = "Error on model run. " + ex.Message;
            }

            return bret;
        }

        #region Private Variables

        /// <summary>
        /// These flags gate every public operation; InitApplication sets the first and InitProject
        /// the second.
        /// </summary>
        private bool m_bAppInit = false;
        private bool m_bProjectInit = false;

        #endregion
    }
}
