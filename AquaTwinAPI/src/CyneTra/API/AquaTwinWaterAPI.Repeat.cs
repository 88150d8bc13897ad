using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.License;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using System;
using System.IO;

namespace CyneTra.API
{
    /// <summary>
    /// This class provides the interface to access functions of AquaTwin Water engine via C# API.
    /// </summary>
    public class AquaTwinWaterAPI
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

            // Only a "\.backups" segment found after the first character is removed, so a project
            // opened from its backups folder maps to the live project file next to it.
            if (projectPath.IndexOf("\\.backups") > 0)
            {
                projectPath = projectPath.Replace("\\.backups", "");
            }

            string projectFolderPath = System.IO.Path.GetDirectoryName(projectPath);
            string projectFileName = System.IO.Path.GetFileNameWithoutExtension(projectPath);

            // The asset file shares the project file name with the ".ATD" extension; the project
            // name without extension is the key for all derived paths.
            string assetInfoPath = projectFolderPath + "\\" + projectFileName + ".ATD";
            AssetRegInfo assetInfo = File.Exists(assetInfoPath) ? AssetRegInfo.ReadData(assetInfoPath) : new AssetRegInfo();
            // A project without an .ATD file starts a new registration; if the file cannot be read,
            // the project is not initialized.
            if (assetInfo == null)
                return false;
            CyneTra.Application.AssetService.GetInstance().AssetRegInfo = assetInfo;

            // The category is forced to Water whatever the .ATD file says, so the water API always
            // treats the project as a water network.
            CyneTra.Application.AssetService.GetInstance().AssetRegInfo.AssetCategory = CyneTra.Core.Common.AssetCategory.Water;

            // For "C:\P\Net.Water" the key becomes "C:\P\Net" and the project path
            // "C:\P\Net.Water".
            CyneTra.Application.ProjectService.GetInstance().SetProjectKey(projectFolderPath + "\\" + projectFileName);
            CyneTra.Application.ProjectService.GetInstance().SetProjectPath(projectFolderPath + "\\" + projectFileName + ".Water");

            // The flag must be set before OpenScenario, which throws when the project is not
            // marked initialised.
            m_bProjectInit = true;

            if (openActiveScenario)
            {
                // load active scenario
                string scenarioName = CyneTra.Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario;
                // A scenario with no run file and no model file makes OpenScenario throw, and the
                // project flag stays set.
                OpenScenario(scenarioName);
            }

            return true;
        }

        /// <summary>
        /// This function opens Aqua Water project along a scenario specified by the scenarioName.
        /// </summary>
        public WaterModelInfo OpenScenario(string scenarioName = "")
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

            // A stored run file is preferred over the EPANET input file so that edits and results
            // saved with the last run are kept.
            string runPath = CyneTra.Application.AssetService.GetInstance().GetModelRunPath(scenarioName);
            if (File.Exists(runPath))
            {
                CyneTra.Application.ModelService.GetInstance().ModelInfo = WaterModelInfo.ReadData(runPath);
                bFoundScenario = true;
            }
            else
            {
                string filePath = CyneTra.Application.AssetService.GetInstance().GetModelPath(scenarioName);
                if (File.Exists(filePath))
                {
                    // The five false flags open the input file without running any simulation;
                    // OpenEPANET stores the parsed model in the service itself.
                    CyneTra.Application.ModelService.GetInstance().OpenEPANET(filePath, false, false, false, false, false);
                    bFoundScenario = true;
                }
            }

            if (!bFoundScenario)
            {
                throw new Exception("Scenario not found.");
            }

            // An empty name selects the base scenario and is stored as "Base" so the registry
            // never holds an empty scenario name.
            if (string.IsNullOrEmpty(scenarioName))
                CyneTra.Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario = "Base";
            else
                CyneTra.Application.AssetService.GetInstance().AssetRegInfo.ActiveScenario = scenarioName;

            CyneTra.Application.AssetService.GetInstance().ReadAlternativeModelData(CyneTra.Application.ModelService.GetInstance().ModelInfo, null);

            // refresh output data
            RefreshSummaryOutput();
            RefreshTimeStepOutput(0);

            return CyneTra.Application.ModelService.GetInstance().ModelInfo;
        }

        /// <summary>
        /// This function saves scenario data, including model .inp file. It doesn't create an input file. To create an input file, specifiy 'true' to the bReCreateInpFile parameter.
        /// </summary>
        public bool SaveScenarioData(bool bReCreateInpFile = false)
        {
            // No initialisation flags are checked, so this can run before InitProject.
            return CyneTra.Application.AssetService.GetInstance().SaveActiveScenarioData(bReCreateInpFile);
        }

        /// <summary>
        /// This function runs the scenario simulation for EPANET model and loads the summary and first time step results. Results of other time steps can be loaded after the run through the function RefreshOutput.
        /// </summary>
        public bool RunScenario(ref string statusMessage)
        {
            // Only the return message is passed, so every optional run mode keeps its default:
            // main simulation on, no fire-flow, curve, group or resilience runs.
            bool bRunWater = RunWaterModel(ref statusMessage);
            // Results are reloaded only when the run succeeds; after a failure the previous
            // results stay in memory.
            if (bRunWater)
            {
                RefreshSummaryOutput();
                RefreshTimeStepOutput(0);
            }

            return bRunWater;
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
            // Results come from the output file of the active scenario, so they follow whatever
            // ActiveScenario currently names.
            string resultsPath = CyneTra.Application.AssetService.GetInstance().GetModelOutputPath(assetInfo.ActiveScenario);
            if (!File.Exists(resultsPath))
            {
                return false;
            }

            WaterModelInfo modelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (modelInfo == null)
                return false;

            string sReturnMessage = "";
            if (!modelInfo.ReadOutputSummary(resultsPath, ref sReturnMessage, assetInfo.FlowPrecision, assetInfo.OutputPrecision, assetInfo.WaterUnitInfos))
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

            // Throws rather than returning false, so callers can tell a missing model from a
            // missing output file.
            if (CyneTra.Application.ModelService.GetInstance().ModelInfo == null)
            {
                throw new Exception("Model data is empty.");
            }

            return RefreshTimeStepOutput(timeStep);
        }

        /// <summary>
        /// This function refreshes model output results for a specified time step and export to the path specified in sPath.
        /// </summary>
        public bool ExportOutputToCSV(int timeStep, string sPath, bool bIncludeOutputSummary)
        {

            // No flags are checked before the refresh, so an uninitialised API surfaces here as
            // false from the refresh and the exception "Failed to refresh output."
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

            WaterModelInfo modelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (modelInfo == null)
            {
                throw new Exception("Model data is empty.");
            }

            string sExportPath = sPath;
            // A null or empty path writes the CSV to the project's asset data folder.
            if (string.IsNullOrEmpty(sExportPath))
            {
                sExportPath = CyneTra.Application.AssetService.GetInstance().GetAssetDataPath();
            }

            // The export uses whichever time step was loaded last.
            return modelInfo.ExportOutputToCSV(sExportPath, bIncludeOutputSummary);

        }

        /// <summary>
        /// This function returns WaterModelInfo, which includes the network, assets, and simulation results for a model that is currently loaded.
        /// </summary>
        public WaterModelInfo GetModelInfo()
        {
            if (CyneTra.Application.ModelService.GetInstance() == null)
                return null;

            return CyneTra.Application.ModelService.GetInstance().ModelInfo;
        }

        /// <summary>
        /// This function removes any previously loaded model and output results from memory.
        /// </summary>
        public void ResetProject()
        {
            AssetService assetService = CyneTra.Application.AssetService.GetInstance();
            if (assetService != null)
            {
                assetService.Reset();
            }
            ModelService modelService = CyneTra.Application.ModelService.GetInstance();
            if (modelService != null)
            {
                modelService.ResetTelemetryData();
                // Both model holders are cleared because sewer and water code use different
                // properties of the same service.
                CyneTra.Application.ModelService.GetInstance().ModelInfo = null;
                CyneTra.Application.ModelService.GetInstance().SWMMModelInfo = null;
            }

            // Until InitProject runs again, public calls that need a project throw.
            m_bProjectInit = false;
        }

        /// <summary>
        /// This function performs application clean up. Model assets will be cleared from memory after the project is reset using the ResetProject method.
        /// </summary>
        public void ResetApplication()
        {
            // unload dll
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

            WaterModelInfo modelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
            if (modelInfo == null)
                return false;

            string sReturnMessage = "";
            // The time-step index is not range-checked here; a bad index fails in
            // ReadOutputBinary, whose message is shown before false is returned.
            if (!modelInfo.ReadOutputBinary(resultsPath, nTimeStepIndex, ref sReturnMessage, assetInfo.FlowPrecision, assetInfo.OutputPrecision, assetInfo.WaterUnitInfos))
            {
                CyneTra.Application.ServiceModule.ShowMsg(sReturnMessage, MessageCategory.Error);

                return false;
            }

            // Multi-trace results are optional: a failure is shown only if it left a message, and
            // the time step still counts as loaded.
            string multiTraceResultsPath = CyneTra.Application.AssetService.GetInstance().GetModelMultiTraceOutputPath(assetInfo.ActiveScenario);
            if (!modelInfo.ReadOutputMultiTraceResults(multiTraceResultsPath, nTimeStepIndex, ref sReturnMessage))
            {
                if (!string.IsNullOrEmpty(sReturnMessage))
                    CyneTra.Application.ServiceModule.ShowMsg(sReturnMessage, MessageCategory.Error);
            }

            string resultsPath2 = "";
            // The additional report path swaps every ".out" in the output path for ".rpt2"; for
            // "C:\P\Base.out" it reads "C:\P\Base.rpt2".
            resultsPath2 = resultsPath.Replace(".out", ".rpt2");
            if (File.Exists(resultsPath2))
            {
                // read in 2nd additional outputs
                if (!modelInfo.ReadAdditionReportTimeStep(resultsPath2, nTimeStepIndex, ref sReturnMessage, false, assetInfo.WaterUnitInfos))
                {
                    // Failure here is shown but still returns true, because the main time-step
                    // results have loaded.
                    CyneTra.Application.ServiceModule.ShowMsg(sReturnMessage, MessageCategory.Error);
                }
            }

            return true;
        }

        /// <summary>
        /// This function runs the EPANET model, and a return value true/false based on the model run success/failure.
        /// </summary>
        private bool RunWaterModel(ref string returnMessage, bool bForceFireflowRun = false, bool bForceRunSystemCurve = false, bool bForceRunFFCapacityCurve = false, int nWKid = 0, bool bSilenceRun = false, bool bSkipMainSim = false, bool bRunSimuFF = false, bool bRunGroupFF = false, bool bRunResilence = false)
        {
            bool bret = false;
            try
            {
                if (CyneTra.Application.AssetService.GetInstance() == null)
                    return false;

                // Checked before any save, so a missing engine leaves the scenario files
                // untouched.
                if (!CyneTra.Application.AppService.GetInstance().HasEngineDllLoaded())
                {
                    returnMessage = "Error: engine dll hasn't been loaded.";
                    return false;
                }

                AssetRegInfo assetInfo = CyneTra.Application.AssetService.GetInstance().AssetRegInfo;

                string activeScenario = assetInfo.ActiveScenario;

                string filePath = CyneTra.Application.AssetService.GetInstance().GetModelPath(activeScenario);
                if (string.IsNullOrEmpty(filePath))
                {
                    // An empty model path means no input file is registered; the message tells the
                    // base scenario, compared case-insensitively, apart from named ones.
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
                        // Unlike the other early returns this shows a dialog and leaves
                        // returnMessage unchanged.
                        CyneTra.Application.ServiceModule.ShowMsg("File '" + filePath + "' doesn't exist. To create an input file, please turn on option 'Re-generate input file before model run' on Digital Twin Options dialog box.", MessageCategory.Error);

                        return bret;
                    }
                }

                string scenario = activeScenario;
                if (string.IsNullOrEmpty(scenario))
                    scenario = "Base";

                WaterModelInfo modelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;

                string sReturnMessage = "";

                bool bReOpenModel = true;

                // need to run initial analysis with elevation inputs
                // to confirm that the model is valid
                if (modelInfo != null)
                {
                    // An invalid loaded model stops the run before anything is saved, and the
                    // validation message becomes the return message.
                    if (!modelInfo.ValidateModel(ref sReturnMessage))
                    {
                        returnMessage = sReturnMessage;
                        return false;
                    }

                    // make sure we do not overwrite assets loaded when running scenario
                    string existingModelPath = CyneTra.Application.AssetService.GetInstance().GetModelRunPath(activeScenario);
                    if (!File.Exists(existingModelPath))
                    {
                        bReOpenModel = true;
                    }
                    else
                    {
                        // The loaded model is reused only when a run file exists and the model
                        // holds at least one pipe, so a model without pipes is always re-read from
                        // the input file.
                        if (modelInfo.Pipes != null && modelInfo.Pipes.Count > 0)
                        {
                            bReOpenModel = false;
                        }
                    }
                }

                // need to save and regenerate .inp file before simulation
                if (assetInfo.RegenerateInput)
                {
                    // Saving before the run makes the engine see current edits; true rebuilds the
                    // input file first.
                    CyneTra.Application.AssetService.GetInstance().SaveActiveScenarioData(true);
                }
                else
                {
                    CyneTra.Application.AssetService.GetInstance().SaveActiveScenarioData();
                }

                string rptPath = "";
                if (bRunGroupFF)
                {
                    // Group fire-flow runs write to a separate output with the "_GroupFF" suffix,
                    // so they do not overwrite the normal results.
                    rptPath = CyneTra.Application.AssetService.GetInstance().GetModelOutputPath(activeScenario, "_GroupFF");
                }
                else
                {
                    rptPath = CyneTra.Application.AssetService.GetInstance().GetModelOutputPath(activeScenario);
                }

                string sBreakSelectionID = "";
                // A break selection is passed only for valve or pipe break targets; otherwise the
                // engine gets an empty ID.
                if (assetInfo.RunBreakTarget == ResilienceTarget.ValvePipe)
                {
                    sBreakSelectionID = assetInfo.RunBreakSelectionID;
                }

                // run water simulation
                if (CyneTra.Application.ModelService.GetInstance().OpenEPANET(filePath, !bSkipMainSim, bRunResilence, bForceFireflowRun, bForceRunSystemCurve, bForceRunFFCapacityCurve, rptPath, sBreakSelectionID, bReOpenModel, bRunSimuFF, bRunGroupFF))
                {
                    // ModelInfo is read again after the run because OpenEPANET may replace the
                    // model held by the service.
                    modelInfo = CyneTra.Application.ModelService.GetInstance().ModelInfo;
                    if (modelInfo != null)
                    {
                        modelInfo.ReadOutputSummary(rptPath, ref sReturnMessage, assetInfo.FlowPrecision, assetInfo.OutputPrecision, assetInfo.WaterUnitInfos);
                    }

                    // need to override unit information and .run so that user tweaks are maintained
                    string runPath = "";

                    string projPath = CyneTra.Application.AssetService.GetInstance().GetAssetDataPath();
                    if (string.IsNullOrEmpty(activeScenario) || activeScenario.ToUpper() == "BASE")
                    {
                        runPath = projPath + "\\Base.run";
                    }
                    else
                    {
                        runPath = projPath + "\\" + activeScenario + "\\model.run";
                    }

                    // Saving after the run stores the scenario with the new results and unit
                    // settings.
                    CyneTra.Application.AssetService.GetInstance().SaveActiveScenarioData();

                    if (!bSilenceRun)
                    {
                        ProgressStatusInfo progressInfo = CyneTra.Application.ModelService.GetInstance().ProgressStatusInfo;
                        // A cancelled run still returns true, with only the message showing the
                        // cancel.
                        if (progressInfo != null && progressInfo.Canceled)
                        {
                            returnMessage = "Run has been canceled.";
                        }
                        else
                        {
                            returnMessage = "Run was successful.";
                        }
                    }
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
                // Every exception becomes a message with false returned, so the caller must check
                // the result.
                returnMessage = "Error on model run. " + ex.Message;
            }

            return bret;
        }

        #region Private Variables

        /// <summary>
        /// InitApplication sets the first flag and InitProject the second; public operations check
        /// both.
        /// </summary>
        private bool m_bAppInit = false;
        private bool m_bProjectInit = false;

        #endregion
    }
}
