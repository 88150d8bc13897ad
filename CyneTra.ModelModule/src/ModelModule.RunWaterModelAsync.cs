/*
 * Runs the active scenario's water model and returns true only when the chosen run reports
 * success. It checks the services and engine, resolves the scenario's input file, validates the
 * model and, for water projects, pattern consistency, then builds one RunOptions from the flags.
 * Exactly one branch runs: forced fire flow, simulated fire flow, group fire flow, or else the
 * base simulation, which exports or re-exports the INP file and calls the engine. Each branch that
 * completes its run call marks the registry's run state as the current run, and exceptions are
 * caught and shown.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Media;
using System.Threading.Tasks;
using System.Windows.Forms;

using Prism.Ioc;
using Prism.Modularity;
using Prism.Navigation;
using Prism.Regions;

using ArcGIS.Core.CIM;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Catalog;
using ArcGIS.Desktop.Core;
using ArcGIS.Desktop.Editing;
using ArcGIS.Desktop.Editing.Templates;
using ArcGIS.Desktop.Extensions;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Framework.Contracts;
using ArcGIS.Desktop.Framework.Dialogs;
using ArcGIS.Desktop.Framework.Events;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Layouts;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;

using DevExpress.Utils;
using DevExpress.XtraCharts;

using MaxRev.Gdal.Core;

using Newtonsoft.Json;

using CyneTra.Application;

using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.ML;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;

using CyneTra.ModelModule.DemandManagement;
using CyneTra.AquaView.Contracts;
using CyneTra.AssetModule;
using CyneTra.ModelModule.SWMM;
using CyneTra.Core;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
        /// <summary>
        /// The run flags are tested in order, so bForceFireflowRun wins over bRunSimuFF, which wins
        /// over bRunGroupFF; with none of them set the base simulation runs. rMinPressure reaches
        /// the options only when bRunResilence is set.
        /// </summary>
        public static async Task<bool> RunWaterModelAsync(ModelRunTerminalPresentation terminalPresentation, /// water/swmm
                                                           bool bForceFireflowRun, bool bForceRunSystemCurve, bool bForceRunFFCapacityCurve, int nWKid,
                                                           bool bSilenceRun,
                                                           bool bSkipMainSim, bool bRunSimuFF, bool bRunGroupFF,
                                                           bool bRunResilence, bool bRunOutage, bool bRunEarthquake, bool bRunIsolation, double rMinPressure,
                                                           List<ValvePipeInfo> pValvePipeList,
                                                           bool bSkipPopupMsg, FireflowZoneInfo pFFZoneInfo, bool bRunBreakAnalysis, ProgressStatusInfo pProgressStatusInfo)
        {
            // bRet stays false until a run call assigns it, so every early return and every
            // failure before a run reports false.
            bool bRet = false;
            try
            {
                if (AssetService.GetInstance() == null) return false;
                if (!AppService.GetInstance().HasEngineDllLoaded())
                {
                    ServiceModule.ShowMsg("Error: engine dll hasn't been loaded.", MessageCategory.Error);
                    return false;
                }

                AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
                string sActiveScenario = pRegInfo.ActiveScenario;

                string sInpFile = AssetService.GetInstance().GetModelPath(sActiveScenario, true);
                // An empty path means no model file: for the base scenario (empty name or "BASE"
                // in any letter case) the project has no model at all, for any other scenario its
                // input file is missing.
                if (string.IsNullOrEmpty(sInpFile))
                {
                    if (string.IsNullOrEmpty(sActiveScenario) || sActiveScenario.ToUpper() == "BASE")
                        /// for rehab project not associates with any model
                        ServiceModule.ShowMsg("The project is not associated with any model.");
                    else
                        ServiceModule.ShowMsg("Could not find the associated input file for scenario '" + sActiveScenario + "'.");
                    return bRet;
                }
                // Only this display and folder name falls back to "Base"; sActiveScenario stays
                // empty for the output path lookups below.
                string sScenarioName = sActiveScenario;
                if (string.IsNullOrEmpty(sScenarioName)) sScenarioName = "Base";

                // The load step count is passed to the engine as RunOptions.NSteps.
                int nLoadStep = AssetService.GetInstance().GetLoadStep();
                AssetService.GetInstance().UpdateRedundancyNPressureValueOfDemandNode();

                Core.Water.WaterModelInfo pModelInfo = AssetService.GetInstance().GetModelInfo(false);

                if (bSilenceRun)
                    ServiceModule.ShowMsg("Running simulation for Scenario '" + sScenarioName + "'...");

                // With the real-time graph on, bSkipPopupMsg is forced true, which suppresses the
                // success message below and is passed on as the popup switch of the fire flow
                // runs.
                if (pRegInfo.ToolConfig.ShowRealTimeGraph)
                    bSkipPopupMsg = true; /// don't popu to block graph is being drawing

                // The caller's progress info is used when given, else the model service's shared
                // one; its FunctionState becomes the run state in the options.
                ProgressStatusInfo pProgressInfo = pProgressStatusInfo ?? ModelService.GetInstance().ProgressStatusInfo;
                {
                    string sMsg = "";
                    if (pModelInfo != null)
                    {
                        if (!pModelInfo.ValidateModel(ref sMsg))
                        {
                            ServiceModule.ShowMsg(sMsg, MessageCategory.Error);
                            return false;
                        }
                    }

                    if (pRegInfo.IsWater()) {
                        // A missing network container counts as inconsistent, so the run stops
                        // with false and no message from this method.
                        bool isconsistMultiplier = pRegInfo.GetWaterNetworkContainer()?.TestPatterConsistencyBetwToolAndMultiplier() ?? false;
                        if (!isconsistMultiplier) return false;
                    }

                    // The registry's run type is set to BASE_RUN before any branch, including the
                    // fire flow branches.
                    pRegInfo.WaterRunType = WaterRunType.BASE_RUN;
                    // MinPressure example: bRunResilence true with rMinPressure 20 gives 20;
                    // bRunResilence false gives 0 whatever rMinPressure is.
                    RunOptions options = new RunOptions()
                    {
                        RunSystemCurve = bForceRunSystemCurve,
                        RunFFCapacityCurve = bForceRunFFCapacityCurve,
                        PermitDemandReduction = bRunResilence,
                        MinPressure = bRunResilence ? rMinPressure : 0,
                        IsolatingPipes = bRunIsolation,
                        PartiallyClosedPipes = pValvePipeList,
                        SWMMRunSilence = false,
                        UpdateInfoflow = true,
                        RunState = pProgressInfo.FunctionState,
                        RunInTerminal = terminalPresentation.UseTerminal,
                        WaitForModelRun = terminalPresentation.WaitForRun,
                        ModelLogFilePath = terminalPresentation.LogFilePath,
                        RunCasChanged = true,
                        BreakCalibration = bRunBreakAnalysis,
                        NSteps = nLoadStep
                    };

                    string sOutputpath;
                    Cursor.Current = Cursors.WaitCursor;

                    if (bForceFireflowRun)
                    {
                        sOutputpath = AssetService.GetInstance().GetModelOutputPath(sActiveScenario, "");
                        bRet = await ModelService.GetInstance().RunFireflow(pModelInfo, sInpFile, pFFZoneInfo, sOutputpath, bSkipPopupMsg, pProgressStatusInfo);
                        pRegInfo.ModelRunState = ModelRunState.CurrentRun;  ///  provide fire flow adn run run result differenece info.
                    }
                    else if (bRunSimuFF)
                    {
                        sOutputpath = AssetService.GetInstance().GetModelOutputPath(sActiveScenario, "");
                        bRet = await ModelService.GetInstance().RunSimuFireflow(pModelInfo, sInpFile, ref sMsg, sOutputpath, bSlienceRun: bSkipPopupMsg, pProgressInfo);
                        pRegInfo.ModelRunState = ModelRunState.CurrentRun;  ///  provide fire flow adn run run result differenece info.
                    }
                    else if (bRunGroupFF)
                    {
                        sOutputpath = AssetService.GetInstance().GetModelOutputPath(sActiveScenario, "");
                        bRet = await ModelService.GetInstance().RunGroupFireflow(pModelInfo, sInpFile, ref sMsg, sOutputpath, bSkipPopupMsg, pProgressInfo);
                        pRegInfo.ModelRunState = ModelRunState.CurrentRun;  ///  provide fire flow adn run run result differenece info.
                    }
                    else
                    {
                        // The capacity curve flag is cleared for the base simulation, so
                        // bForceRunFFCapacityCurve has no effect on this branch.
                        options.RunFFCapacityCurve = false; /// this control is accessable from tool
                        if (bSkipMainSim)
                        {
                            /// must reflect the input of previous run, inpfiles might be manually changed
                            sOutputpath = AssetService.GetInstance().GetModelOutputPath(sActiveScenario, "input");
                            pModelInfo.ReExportEPANETInpFile(sInpFile, sOutputpath, options, nWKid);
                        }
                        else
                        {
                            if (!pModelInfo.ExportEPANETInpFile(sInpFile, options, pFFZoneInfo))
                            {
                                ServiceModule.ShowMsg("Could not create INP file '" + sInpFile + "'.");
                                return false;
                            }
                        }

                        // The base run writes into the scenario's output path plus the scenario
                        // name, for example a folder ending in \Base for an unnamed scenario,
                        // created before the engine starts.
                        sOutputpath = AssetService.GetInstance().GetModelOutputPath(sActiveScenario);
                        sOutputpath += (@"\" + sScenarioName);
                        IOUtl.CreateDirectory(sOutputpath);
                        ModelService.GetInstance().ModelRunState = WaterRunType.BASE_RUN;

                        /// ResultInfo will be the main result or rehab result
                        ResultInInfo pResultInfo = null;
                        WaterResultOutInfo pResultOutInfo = null;
                        // The engine fills pResultInfo and pResultOutInfo; they are read only when
                        // bRet is true.
                        bRet = await ModelService.GetInstance().RunEngineModel(pModelInfo, sOutputpath, options,
                                                               ref sMsg, pProgressInfo,
                                                               out pResultInfo, out pResultOutInfo, bSkipMainSim: bSkipMainSim);
                        pRegInfo.ModelRunState = ModelRunState.CurrentRun;

                        if (bRet)
                        {
                            // A failure while updating demand node inflows is swallowed so it
                            // cannot turn a successful run into a failed one.
                            try
                            {
                                if (options.UpdateInfoflow)
                                    AssetService.GetInstance().UpdateDemandNodeInfoFlow(pResultInfo);
                            }
                            catch { }

                            if (pRegInfo.ToolConfig.ShowRealTimeGraph)
                                VisualizeUtl.ShowWaterSimulationResults(pResultInfo, pResultOutInfo,
                                                pRegInfo.ToolConfig.RealTimeGraphPlotInterval);
                        }

                        // The summary output is refreshed only when the run happens in a terminal
                        // and is waited for, so results exist by then.
                        if (terminalPresentation.UseTerminal && terminalPresentation.WaitForRun)
                            AssetModule.AssetModule.RefreshSummaryOutput();
                    }

                    if (bRet && !bSkipPopupMsg)
                        ServiceModule.ShowMsg("Run was successful on Scenario '" + sScenarioName + "'.");

                    // The demand placement note is shown as a warning only after a successful run
                    // whose coordinate mode is MapDefinition and whose registry coordinate system
                    // differs from the map service's custom one.
                    if (bRet && (pRegInfo.CoordinateSystemMode == CoordSystemModel.MapDefinition)
                                && (pRegInfo.CoordinateSystem != AppService.GetInstance().MapService.CustomCoordSystemUpon))
                    {
                        if (!string.IsNullOrEmpty(AssetService.GetInstance().m_sDemandPlacementNote))
                            ServiceModule.ShowMsg(AssetService.GetInstance().m_sDemandPlacementNote, MessageCategory.Warning);
                    }
                }

            }
            catch (Exception ex)
            {
                // The error is shown but bRet keeps its value, so an exception thrown after a run
                // succeeded still returns true.
                Debug.WriteLine(ex.StackTrace);
                ServiceModule.ShowMsg("Error on model run. " + ex.Message);
            }
            finally
            {
                // Runs on every exit, including the early returns, so the wait cursor never
                // outlives the call.
                Cursor.Current = Cursors.Default;
            }

            return bRet;
        }
    }
}
