/*
 * Runs a water network simulation for the active scenario and reports the outcome. It first
 * reserves a native work slot, checks that the engine is loaded and that an input path exists, and
 * opens the existing input file when no populated model is loaded. It may then rewrite the INP
 * file with an extra section or controls for outage, earthquake, isolation, pipe break or fire
 * flow zone runs. Next it calls the model service to run fire flow or an EPANET open-and-run, and
 * on success reads vertices, output summary and extra report, sets the spatial reference id and
 * saves scenario data. Status goes to the message log or a modal box, and any exception becomes a
 * warning with a false result.
 */
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.AquaView.Contracts;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using System.Windows.Forms;
using File = System.IO.File;

namespace CyneTra.ModelModule
{
    public partial class ModelModule : IModule
    {
#nullable enable
#pragma warning disable MA0051
        /// <summary>
        /// Returns true only when the native run reported success and the post-run steps finished
        /// without throwing; every validation failure before the run returns false. The run-type
        /// flags are tested in a fixed order (outage, earthquake, isolation, break analysis, fire
        /// flow zone, regenerate), so only the first one that is set shapes the INP file. A
        /// positive nWKid overrides the spatial reference lookup, and rMinPressure is passed to
        /// most save calls as given.
        /// </summary>
        static async Task<bool> RunWaterModelCore(
            ModelRunTerminalPresentation terminalPresentation = ModelRunTerminalPresentation.NativeInteractive,
            bool bForceFireflowRun = false,
            bool bForceRunSystemCurve = false,
            bool bForceRunFFCapacityCurve = false,
            int nWKid = 0,
            bool bSilenceRun = false,
            bool bSkipMainSim = false,
            bool bRunSimuFF = false,
            bool bRunGroupFF = false,
            bool bRunResilence = false,
            bool bRunOutage = false,
            bool bRunEarthquake = false,
            bool bRunIsolation = false,
            double rMinPressure = -1,
            List<ValvePipeInfo>? pValvePipeList = null,
            bool bSkipPopupMsg = false,
            FireflowZoneInfo? pFFZoneInfo = null,
            bool bRunBreakAnalysis = false,
            ProgressStatusInfo? pProgressStatusInfo = null)
#pragma warning restore MA0051
        {
            // TryReserve yields null when no slot can be had, and the null-conditional also gives
            // null when the model service is missing; the method then returns false with no
            // message. The using declaration disposes the slot on every exit, including the early
            // returns inside the try.
            using var slot = ModelService.GetInstance()?.NativeWork.TryReserve(pProgressStatusInfo);
            if (slot == null) return false;
            // bRet is set to true only as the last step of the success branch, so every early
            // return of bRet, and the catch path, report failure.
            bool bRet = false;

            try
            {
                if (AssetService.GetInstance() == null) return false;
                // The engine check comes before any path work, so a missing engine DLL stops the
                // run with a warning before files are touched.
                if (!AppService.GetInstance().HasEngineDllLoaded())
                {
                    ServiceModule.ShowMsg("Error: engine dll hasn't been loaded.", MessageCategory.Warning);
                    return false;
                }

                var info = AssetService.GetInstance().AssetRegInfo;
                var scenario = info.ActiveScenario;
                var sInpPath = AssetService.GetInstance().GetModelPath(scenario);
                // An empty model path means the scenario has no input file; the message treats an
                // empty scenario or any casing of BASE as the base case and names the scenario
                // otherwise.
                if (string.IsNullOrEmpty(sInpPath))
                {
                    if (string.IsNullOrEmpty(scenario) || scenario.ToUpper() == "BASE")
                        ServiceModule.ShowMsg("The project is not associated with any model.", MessageCategory.Warning);
                    else
                        ServiceModule.ShowMsg($"Could not find the associated input file for scenario '{scenario}'.", MessageCategory.Warning);
                    return bRet;
                }

                // The input file must already exist only when this method will not recreate it;
                // regeneration and the outage, earthquake and isolation modes skip this existence
                // check.
                if (!info.RegenerateInput && !bRunOutage && !bRunEarthquake && !bRunIsolation)
                {
                    if (!File.Exists(sInpPath))
                    {
                        ServiceModule.ShowMsg($"File '{sInpPath}' doesn't exist. To create an input file, please turn on option 'Re-generate input file before model run' on Digital Twin Options dialog box.", MessageCategory.Warning);
                        return bRet;
                    }
                }

                var strScenario = scenario;
                // strScenario is used only in messages, where an empty scenario shows as Base.
                if (string.IsNullOrEmpty(strScenario)) strScenario = "Base";
                // Silent runs announce the start in the message log, naming the fire flow zone
                // when a forced fire flow run has zone info.
                if (bSilenceRun)
                {
                    if (bForceFireflowRun && pFFZoneInfo != null)
                        ServiceModule.ShowMsg($"Running simulation of Fire Flow Zone '{pFFZoneInfo.Name}'...", MessageCategory.Warning);
                    else
                        ServiceModule.ShowMsg($"Running simulation of scenario '{strScenario}'...", MessageCategory.Warning);
                }

                // build a new model and open
                var modelinfo = ModelService.GetInstance().ModelInfo;

                var strErrorInfo = "";
                // bReadFirstNetwork starts true and is cleared only when a previous run file
                // exists and the loaded model is not empty, so a populated model that has already
                // run is reused rather than read again.
                var bReadFirstNetwork = true;

                // model exists
                if (modelinfo != null)
                {
                    // validation
                    if (!modelinfo.ValidateModel(ref strErrorInfo))
                    {
                        // A model that fails validation stops the run and shows the text that
                        // ValidateModel wrote into strErrorInfo.
                        ServiceModule.ShowMsg(strErrorInfo, MessageCategory.Warning);
                        return false;
                    }

                    // has model output
                    var sRunPath = AssetService.GetInstance().GetModelRunPath(scenario);
                    if (File.Exists(sRunPath))
                    {
                        bReadFirstNetwork = true;
                        if (!modelinfo.IsModelEmpty())
                            bReadFirstNetwork = false;
                    }
                }

                // model not exists
                if ((modelinfo == null || modelinfo.IsModelEmpty()) && File.Exists(sInpPath))
                {
                    // With no model, or an empty one, the existing input file is opened to load
                    // the network before any of the save calls below.
                    ModelService.GetInstance().OpenEPANET(sInpPath);
                }

                // reset
                info.WaterRunType = WaterRunType.Normal;
                // The run type is reset to Normal on each call and changed only by the outage,
                // earthquake, isolation and break analysis branches; fire flow and plain runs keep
                // Normal. A null outage section or a failed save aborts the run.
                if (bRunOutage)
                {
                    var Outage = GetOutageInpSection();
                    if (Outage == null)
                    {
                        ServiceModule.ShowMsg("Could not create Outage input section.", MessageCategory.Warning);
                        return false;
                    }

                    var bSaved = AssetService.GetInstance().SaveActiveScenarioData(bRecreateInpFile: true,
                        pAdditionSection: Outage, rMinPressure: rMinPressure);
                    if (!bSaved)
                    {
                        ServiceModule.ShowMsg($"Could not create INP file '{sInpPath}'.", MessageCategory.Warning);
                        return false;
                    }

                    info.WaterRunType = WaterRunType.Outage;
                    Outage = null;
                }
                else if (bRunEarthquake)
                {
                    var sectionSB = GetEarthquakeInpSection();
                    if (sectionSB == null)
                    {
                        ServiceModule.ShowMsg("Could not create Outage input section.", MessageCategory.Warning);
                        return false;
                    }

                    // Earthquake runs pass both an extra section and a curve to the save; only the
                    // section is tested for null before saving.
                    var sbFRG = GetEarthquakeFRGCurve();
                    var bSaved = AssetService.GetInstance().SaveActiveScenarioData(bRecreateInpFile: true,
                        pAdditionSection: sectionSB, pAdditionCurve: sbFRG, rMinPressure: rMinPressure);
                    if (!bSaved)
                    {
                        ServiceModule.ShowMsg($"Could not create INP file '{sInpPath}'.", MessageCategory.Warning);
                        return false;
                    }

                    info.WaterRunType = WaterRunType.Earthquake;
                    sectionSB = null;
                    sbFRG = null;
                }
                else if (bRunIsolation)
                {
                    Dictionary<string, Pipe>? dictPipes = null;
                    if (modelinfo != null)
                        dictPipes = modelinfo.GetPipeDictionary();
                    // Isolation controls are built from the loaded model's pipe dictionary, or
                    // from null when no model is loaded, and are saved as extra controls together
                    // with the scenario's isolation settings.
                    var sectionSB = ModelModule.GetIsolationControls(dictPipes);
                    var bSaved = AssetService.GetInstance().SaveActiveScenarioData(bRecreateInpFile: true,
                        pAdditionControl: sectionSB, rMinPressure: rMinPressure, pIsolationInfo: info.IsolationInfo);
                    if (!bSaved)
                    {
                        ServiceModule.ShowMsg($"Could not create INP file '{sInpPath}'.", MessageCategory.Warning);
                        return false;
                    }

                    info.WaterRunType = WaterRunType.Isolation;
                    dictPipes = null;
                    sectionSB = null;
                }
                else if (bRunBreakAnalysis)
                {
                    /// write pipe break information to INP file
                    var pipeBreakSB = GetPipeBreakAalysisSection();
                    if (pipeBreakSB == null)
                    {
                        ServiceModule.ShowMsg("Could not create pipe break analysis input section.  Pipe break information may be empty.", MessageCategory.Warning);
                        return false;
                    }

                    // Pipe break runs save with a minimum pressure of -1 whatever rMinPressure
                    // holds.
                    var bSaved = AssetService.GetInstance().SaveActiveScenarioData(bRecreateInpFile: true,
                        pAdditionSection: pipeBreakSB, rMinPressure: -1);
                    if (!bSaved)
                    {
                        ServiceModule.ShowMsg($"Could not create INP file '{sInpPath}'.", MessageCategory.Warning);
                        return false;
                    }

                    info.WaterRunType = WaterRunType.BreakAnalysis;
                    pipeBreakSB = null;
                }
                else if (bForceFireflowRun && pFFZoneInfo != null && pFFZoneInfo.FireflowOption != null)
                {
                    /// write fire flow zone information to INP file
                    if (!AssetService.GetInstance().SaveActiveScenarioData(bRecreateInpFile: true,
                            rMinPressure: rMinPressure, pFFZoneInfo: pFFZoneInfo))
                    {
                        ServiceModule.ShowMsg($"Could not create INP file '{sInpPath}'.", MessageCategory.Warning);
                        return false;
                    }
                }
                else if (info.RegenerateInput)
                {
                    var bSaved = AssetService.GetInstance().SaveActiveScenarioData(bRecreateInpFile: true,
                        rMinPressure: rMinPressure);
                    if (!bSaved)
                    {
                        ServiceModule.ShowMsg($"Could not create INP file '{sInpPath}'.", MessageCategory.Warning);
                        return false;
                    }
                }
                else
                {
                    // Without regeneration the scenario data is saved without recreating the INP
                    // file and the result is ignored, so the file whose existence was checked
                    // above is run as is.
                    AssetService.GetInstance()
                        .SaveActiveScenarioData(bRecreateInpFile: false, rMinPressure: -1);
                }

                var outputPath = "";
                // Group fire flow runs request the output path with the _GroupFF suffix argument;
                // all other runs use the default output path for the scenario.
                if (bRunGroupFF)
                {
                    outputPath = AssetService.GetInstance().GetModelOutputPath(scenario, "_GroupFF");
                }
                else
                {
                    outputPath = AssetService.GetInstance().GetModelOutputPath(scenario);
                }

                var breakID = "";
                // A break id is passed to the run only when the break target is a junction;
                // otherwise it stays empty.
                if (info.RunBreakTarget == ResilienceTarget.Junction)
                {
                    breakID = info.RunBreakSelectionID;
                }

                // No return statement lies between this line and the reset after the catch, so
                // once the wait cursor is set it is always put back to the default.
                Cursor.Current = Cursors.WaitCursor;

                var bRunOK = false;
                // pProgress falls back to the model service's own progress object, so the cancel
                // and warning checks below can still read flags when the caller passed none.
                var pProgress = pProgressStatusInfo ?? ModelService.GetInstance().ProgressStatusInfo;
                // A forced fire flow run goes through RunFireflow with the zone info. All other
                // runs go through OpenEPANET, where !bSkipMainSim selects whether the main
                // simulation runs and the other flags pick extra analyses.
                if (bForceFireflowRun)
                {
                    bRunOK = ModelService.GetInstance()
                        .RunFireflow(sInpPath, pFFZoneInfo, ref strErrorInfo, outputPath, pProgress);
                }
                else
                {
                    // The OpenEPANET overload that takes a progress object is used only when the
                    // caller supplied one; otherwise the overload without it is called.
                    if (pProgressStatusInfo == null)
                    {
                        bRunOK = ModelService.GetInstance().OpenEPANET(sInpPath, !bSkipMainSim, bRunResilence,
                            bForceFireflowRun, bForceRunSystemCurve, bForceRunFFCapacityCurve,
                            outputPath, breakID, bReadFirstNetwork, bRunSimuFF, bRunGroupFF,
                            pValveList: pValvePipeList, pFFZoneInfo: pFFZoneInfo);
                    }
                    else
                    {
                        bRunOK = ModelService.GetInstance().OpenEPANET(pProgressStatusInfo, sInpPath, !bSkipMainSim,
                            bRunResilence,
                            bForceFireflowRun, bForceRunSystemCurve, bForceRunFFCapacityCurve,
                            outputPath, breakID, bReadFirstNetwork, bRunSimuFF, bRunGroupFF,
                            pValveList: pValvePipeList, pFFZoneInfo: pFFZoneInfo);
                    }
                }


                if (bRunOK)
                {
                    /// parse vertices in [VERTICES] section to link
                    if (bReadFirstNetwork)
                        ModelModule.ReadVertixSection(sInpPath);

                    // ModelInfo is fetched again because the run may have created or filled it;
                    // the earlier modelinfo could have been null.
                    modelinfo = ModelService.GetInstance().ModelInfo;
                    if (modelinfo != null)
                    {
                        /// read model output summary
                        var resultRangeStartTime = -1;
                        // Both bounds stay -1 unless SummaryRange is set, in which case the
                        // configured start and end times are passed to ReadOutputSummary.
                        var resultRangeEndTime = -1;
                        if (info.SummaryRange)
                        {
                            resultRangeStartTime = info.SummaryStartTime;
                            resultRangeEndTime = info.SummaryEndTime;
                        }

                        modelinfo.ReadOutputSummary(outputPath, ref strErrorInfo,
                            info.FlowPrecision, info.OutputPrecision, info.WaterUnitInfos,
                            resultRangeStartTime, resultRangeEndTime);

                        // The report path comes from swapping extensions: Base.out becomes
                        // Base.rpt2, or, with no output path, Base.inp becomes Base.rpt2. Replace
                        // changes every occurrence of the text, not only the ending.
                        var sReportPath = "";
                        if (string.IsNullOrEmpty(outputPath))
                            sReportPath = sInpPath.Replace(".inp", ".rpt2");
                        else
                            sReportPath = outputPath.Replace(".out", ".rpt2");
                        modelinfo.ReadAdditionReport(sReportPath, ref strErrorInfo);
                        sReportPath = null;
                    }

                    {
                        var modelFile = "";
                        var assetDataPath = AssetService.GetInstance().GetAssetDataPath(bAutoCreate: true);
                        if (string.IsNullOrEmpty(scenario) || scenario.ToUpper() == "BASE")
                        {
                            modelFile = assetDataPath + "\\Base.run";
                        }
                        else
                        {
                            modelFile = assetDataPath + "\\" + scenario + "\\model.run";
                        }
                    }
                    // A positive nWKid is stored directly; otherwise the spatial reference id is
                    // fetched asynchronously from the GIS tools, which is the only await in the
                    // method.
                    if (nWKid > 0)
                        ModelService.GetInstance().ModelInfo!.WKid = nWKid;
                    else
                    {
                        var sr = await AssetModule.GISTools.GetSpatialReferenceWkidAsync();
                        modelinfo!.WKid = sr;
                    }
                    // Scenario data is saved once more without recreating the INP file, after the
                    // results and the WKid have been set.
                    AssetService.GetInstance()
                        .SaveActiveScenarioData(bRecreateInpFile: false, rMinPressure: -1);
                    if (!bSilenceRun)
                    {
                        // For non-silent runs, the cancel flag on the progress object takes
                        // precedence over success or warning messages.
                        if (pProgress != null && pProgress.Canceled)
                        {
                            ServiceModule.ShowMsg("Run has been canceled.", MessageCategory.Warning);
                        }
                        else
                        {
                            string msg = "Run was successful.";
                            if (modelinfo != null)
                            {
                                // A warning status changes the message and is copied onto the
                                // progress object as CompletedWithWarning and WarningSummary.
                                if (modelinfo.SimulationStatus == SimulationStatus.Warning)
                                {
                                    msg = "Simulation completed with warnings.";
                                    if (pProgress != null)
                                    {
                                        pProgress.CompletedWithWarning = true;
                                        pProgress.WarningSummary = msg;
                                    }
                                }
                            }
                            // The modal is skipped for the status-only presentation. Otherwise
                            // bSkipPopupMsg chooses the message log over a desktop-only message
                            // box.
                            if (terminalPresentation.ShouldShowRunStatusModal())
                            {
                                if (bSkipPopupMsg)
                                    ServiceModule.ShowMsg(msg, MessageCategory.Warning);
                                else
                                    MessageBox.Show(msg, "Run Status", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                            }
                        }
                    }
                    else
                    {
                        if (bForceFireflowRun && pFFZoneInfo != null) ServiceModule.ShowMsg($"Run was successful on Fire Flow Scenario '{pFFZoneInfo.Name}'.", MessageCategory.Warning);
                        else ServiceModule.ShowMsg($"Run was successful on scenario '{strScenario}'.", MessageCategory.Warning);
                    }
                    bRet = true;
                }
                else
                {
                    // Failure reporting mirrors success. Silent runs log the scenario or fire flow
                    // zone name; interactive runs log when a progress object exists and show a
                    // message box when none does.
                    if (!bSilenceRun)
                    {
                        if (pProgress != null)
                            ServiceModule.ShowMsg("Run failed.", MessageCategory.Warning);
                        else
                            MessageBox.Show("Run failed.", "Run Status");
                    }
                    else
                    {
                        if (bForceFireflowRun && pFFZoneInfo != null) ServiceModule.ShowMsg($"Run failed on Fire Flow Scenario '{pFFZoneInfo.Name}'.", MessageCategory.Warning);
                        else ServiceModule.ShowMsg($"Run failed on scenario '{strScenario}'.", MessageCategory.Warning);
                    }
                }
            }
            catch (Exception ex)
            {
                // Any exception in validation, saving, running or reading output becomes a warning
                // message, and bRet is still false because it is set only at the end of the
                // success branch.
                ServiceModule.ShowMsg($"Error on model run. {ex.Message}", MessageCategory.Warning);
            }

            Cursor.Current = Cursors.Default;
            return bRet;
        }
#nullable restore
    }
}
