/*
 * Opens an INP water network in the engine and, depending on the flags, runs several analyses one
 * after another on that same open project. The analyses are a full hydraulic and quality run (with
 * optional simulated fire-flow demands and multi-source traces), group fire flow, break
 * consequence per valve group or per pipe, single-junction fire flow, a pump system head curve and
 * a fire flow capacity curve. ModelInfo supplies the NetworkIndex of every asset used in the
 * engine calls, and it receives many of the results. Other results go to the FireflowZoneInfo
 * records or to JSON files next to the output file. Most analyses change node or link values,
 * solve, read results and then put the saved values back, so later analyses start from the base
 * network. The project is opened once at the start and closed in the finally block unless an error
 * path has already closed it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using TelraTec.Model;
using Unity;
using CyneTra.Core;
using CyneTra.Core.Water;
using CyneTra.Core.Common;
using CyneTra.Core.Utl;
using CyneTra.Application.Engine;
using System.IO;
using CyneTra.Core.Info;
using CyneTra.Editor.Water;
using static CyneTra.Application.ServiceModule;

namespace CyneTra.Application
{
    public partial class ModelService : BaseService, IModelService
    {
        #region for water engine
        /// <summary>
        /// Returns false on a failed open or solve, a failed model-info read, an empty group or
        /// valve list, a pump still running in the system-curve check, or any exception. Cancelled
        /// loops, and curve steps abandoned with a warning, still end in true. The flags are
        /// independent and always run in this order: model run, group fire flow, break consequence,
        /// fire flow, system curve, capacity curve. Fire flow also needs pFFZoneInfo with records
        /// and ExtendRun off. A non-null pValveList switches break consequence from per-pipe mode
        /// to per-valve-group mode.
        /// </summary>
        public bool OpenEPANET(string inpFile,
                                bool bRunModel = false,
                                bool bRunBreakConsequence = false,
                                bool bRunFireFlow = false,
                                bool bRunSystemCurve = false,
                                bool bRunFileflowCapacityCurve = false,
                                string sOutfile = "",
                                string sBreakSelectionID = "",
                                bool bReadModelInfo = true,
                                bool bRunSimuFF = false,
                                bool bRunGroupFF = false,
                                List<ValvePipeInfo> pValveList = null,
                                FireflowZoneInfo pFFZoneInfo = null)
        {
            // True only while the project opened by ENopen is still open. Paths that call ENclose
            // themselves reset it first, so the finally block closes the project exactly once
            // whichever way the method exits.
            bool boEpOpened = false;
            try
            {
                // The report and output paths are derived by changing the extension, whatever its
                // case. An explicit output file also moves the report next to it.
                string sRptFile = Path.ChangeExtension(inpFile, ".rpt");
                string sOutFile = sOutfile;
                if (String.IsNullOrEmpty(sOutFile))
                {
                    sOutFile = Path.ChangeExtension(inpFile, ".out");
                }
                else
                {
                    // This branch does a case-sensitive text replace of every ".out" in the path
                    // rather than ChangeExtension, so "runs\\net.out" gives "runs\\net.rpt".
                    sRptFile = sOutFile.Replace(".out", ".rpt");
                }
                ErrorCode ecode = ErrorCode.Ok;
                // The progress callback goes to the engine only when a model run is requested and
                // a progress object exists. Every other open is silent.
                if (bRunModel && this.ProgressStatusInfo != null)
                {
                    ecode = WaterEngineAPI.ENopen(inpFile, sRptFile, sOutFile, this.ProgressRun);
                }
                else
                {
                    ecode = WaterEngineAPI.ENopen(inpFile, sRptFile, sOutFile);
                }

                // On a failed open, ENreport writes what the engine has into the report before the
                // project is closed. OpenReport then shows that file, so the engine's own error
                // lines appear next to the message.
                if (ecode != ErrorCode.Ok)
                {
                    WaterEngineAPI.ENreport();
                    WaterEngineAPI.ENclose();
                    boEpOpened = false;
                    OpenReport(sRptFile);

                    // GetRunErrorMessage turns the engine code into text for the message, and the
                    // code itself is passed along too.
                    ShowMsg("Unable to read inp file. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                    return false;
                }
                boEpOpened = true;
                // Shared buffer for ID lookups. ENgetnodeid and ENgetlinkid fill it in place, and
                // each use reads ToString right after the call.
                System.Text.StringBuilder textBuilder = new System.Text.StringBuilder();
                float value = 0f;
                string traceNodeId = "";
                List<string> zoneOutIDs = null;
                QualType qualType = QualType.None;
                StringBuilder sbTracedNodeId = new System.Text.StringBuilder(64);
                StringBuilder sbTracedLinkId = new System.Text.StringBuilder(64);
                int tracedNodeIndex = 0;
                // The trace node list is read from the current ModelInfo before the re-read below
                // may replace it. A comma-separated list already on ModelInfo therefore still
                // drives the multi-trace run even when ModelInfo is rebuilt from the INP file.
                if (ModelInfo == null) ModelInfo = new WaterModelInfo();
                if (ModelInfo.OptionQuality != null && ModelInfo.OptionQuality.QualityType == QualType.Trace)
                {
                    traceNodeId = ModelInfo.OptionQuality.TraceNodeId;
                }
                // With bReadModelInfo set, the asset model is rebuilt from the INP and output
                // files. A null result returns false and leaves the open project for the finally
                // block. Otherwise the existing ModelInfo is kept and only its NetworkIndex values
                // are remapped to the freshly opened engine, which every later index-based call
                // needs.
                if (bReadModelInfo)
                {
                    WaterModelInfo pModelInfo = GetEPANETModelInfo(inpFile, sOutFile, true);
                    if(pModelInfo == null)
                    {
                        ShowMsg("Failed to read digital twin information from the INP file.", MessageCategory.Warning);
                        return false;
                    }
                    ModelInfo = pModelInfo;
                }
                else
                {
                    PopulateEPANETNectworkIndex(bRunModel); // if model info is not empty, According water engine to populate the network index.
                }
                
                // Asks the engine which quality mode the INP set up and, for a trace, the index of
                // the traced node.
                WaterEngineAPI.ENgetqualinfo(out qualType, sbTracedNodeId, sbTracedLinkId, out tracedNodeIndex);
                if (qualType == QualType.Trace)
                {
                    if (!String.IsNullOrEmpty(traceNodeId))
                    {
                        zoneOutIDs = StringHandling.Str2List(traceNodeId, ",");
                        // When fewer than two IDs are listed, TraceNodeId is overwritten with the
                        // ID of the node the engine actually traces, keeping ModelInfo in step
                        // with the INP. A list such as "R1,R2,R3" is left alone, and its entries
                        // drive the multi-trace runs below.
                        if (zoneOutIDs == null || zoneOutIDs.Count < 2)
                        {
                            if (tracedNodeIndex > 0)
                            {
                                WaterEngineAPI.ENgetnodeid(tracedNodeIndex, textBuilder);
                                ModelInfo.OptionQuality.TraceNodeId = textBuilder.ToString();
                            }
                        }
                    }
                }
                
                FlowUnit flowUnit = FlowUnit.GPM;
                PressureUnit pressureUnit = PressureUnit.PSI;
                // Flow units come from the engine and choose the unit system below. Pressure units
                // come from GetPressureUnit.
                WaterEngineAPI.ENgetflowunits(out flowUnit);
                pressureUnit = GetPressureUnit();

                float pressScale = 1f;
                // Flow units ordered before LPS are the US ones, so pressScale turns one unit of
                // the configured pressure into feet of head there and into metres otherwise. For
                // example, with PSI pressure and GPM flow it is about 2.31, so a 20 psi target
                // adds about 46.2 ft of head.
                if (flowUnit < FlowUnit.LPS)
                {
                    pressScale = (float)ModelUtl.PressureUnitConversion(1, pressureUnit, PressureUnit.FT);
                }
                else
                {
                    pressScale = (float)ModelUtl.PressureUnitConversion(1, pressureUnit, PressureUnit.M);
                }
                if (bRunModel)
                {
                    string dir = Path.GetDirectoryName(sOutFile);
                    string jsonFile = Path.Combine(dir, "FPPResults.json");
                    // FPPResults.json in the output folder is deleted before every model run, so a
                    // file from an earlier run cannot be read as this run's result.
                    IOUtl.DeleteFile(jsonFile);

                    if (bRunSimuFF)
                    {
                        // Simulated fire-flow demands overwrite the first demand category of each
                        // junction matched by AssetId, and entries with no matching junction are
                        // skipped. An unknown pattern gives a warning and leaves the junction with
                        // pattern index 0. These engine edits are not undone here, so they shape
                        // the hydraulic run that follows.
                        if (ModelInfo.SimuFFDmds != null)
                        {   
                            if(ModelInfo.Junctions != null)
                            {
                                foreach (SimuFFDemand pSimFF in ModelInfo.SimuFFDmds)
                                {
                                    Junction pJunc = ModelInfo.Junctions.FirstOrDefault(p => p.AssetId == pSimFF.AssetId);
                                    if (pJunc == null) continue;

                                    string pPatID = pSimFF.Pattern;
                                    int iPatID = -1;
                                    WaterEngineAPI.ENgetpatternindex(pPatID, out iPatID);
                                    if (iPatID < 1) ShowMsg("Warning: could not find pattern " + pPatID+".", MessageCategory.Warning);

                                    ecode = WaterEngineAPI.ENsetbasedemand(pJunc.NetworkIndex, 1, pSimFF.Demand);
                                    if (iPatID > 0)
                                        ecode = WaterEngineAPI.ENsetdemandpattern(pJunc.NetworkIndex, 1, iPatID);
                                    else
                                        ecode = WaterEngineAPI.ENsetdemandpattern(pJunc.NetworkIndex, 1, 0);
                                }
                            }
                        }
                    }

                    bool boRunH = true;
                    // With the Use hydraulics-file option, ENsolveH is skipped when a file named
                    // like the INP, with ".inp" replaced by ".hyd", already exists.
                    if (ModelInfo.OptionHydraulic.UseOrSaveHydFile == HydFileType.Use)
                    {
                        string sHydFile = inpFile.Replace(".inp", ".hyd");
                        if(System.IO.File.Exists(sHydFile)) 
                            boRunH = false;
                    }
                    if (boRunH)
                    {
                        ecode = WaterEngineAPI.ENsolveH();
                        // Status is set to Successful first and downgraded below if needed. Engine
                        // codes under 100 are warnings: the run continues, and an unbalanced
                        // system is flagged Unbalanced. Codes of 100 or more mark the run Failed,
                        // then write the report, close the solver and the project, show the report
                        // and return false.
                        if (ModelInfo != null) ModelInfo.SimulationStatus = SimulationStatus.Successful;
                        if (ecode != ErrorCode.Ok)
                        {
                            if ((int)ecode < 100)
                            {
                                ShowMsg("Hydraulic model ran with warnings. " + GetRunErrorMessage(ecode), MessageCategory.Warning, ecode);
                                if (ModelInfo != null && ecode == ErrorCode.SystemUnbalanced) ModelInfo.SimulationStatus = SimulationStatus.Unbalanced;
                            }
                            else
                            {
                                if (ModelInfo != null) ModelInfo.SimulationStatus = SimulationStatus.Failed;
                                WaterEngineAPI.ENreport();
                                // The hydraulic solver is closed before the project, and
                                // boEpOpened is cleared so the finally block does not close the
                                // project a second time.
                                WaterEngineAPI.ENcloseH();
                                WaterEngineAPI.ENclose();
                                boEpOpened = false;
                                OpenReport(sRptFile);

                                ShowMsg("Unable to run hydraulic model. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                                return false;
                            }
                        }
                    }

                    // Each listed ID after the first gets its own trace solve, report and quality
                    // read, saved as MultiTraceResult{i}.json beside the output. For "R1,R2,R3"
                    // this writes MultiTraceResult1.json for R2 and MultiTraceResult2.json for R3.
                    // The trace is then set back to R1, so the main quality solve below leaves the
                    // first source's trace in the output file.
                    if (zoneOutIDs != null && zoneOutIDs.Count > 1)
                    {
                        for (int i = 1; i < zoneOutIDs.Count; i++)
                        {
                            ecode = WaterEngineAPI.ENsetqualtype(QualType.Trace, "", "", zoneOutIDs[i]);
                            // Each quality solve reuses the hydraulics solved or loaded above. A
                            // failure returns false and leaves closing to the finally block.
                            ecode = WaterEngineAPI.ENsolveQ();
                            if (ecode != ErrorCode.Ok)
                            {
                                ShowMsg("Unable to solve water quality.", MessageCategory.Error, ecode);
                                return false;
                            }

                            ecode = WaterEngineAPI.ENreport();
                            if (ecode != ErrorCode.Ok)
                            {
                                ShowMsg("Unable to produce report.", MessageCategory.Error, ecode);
                                return false;
                            }

                            string sErrorMsg = "";
                            // These are 1×1 placeholders; ReadOutputQualityData replaces them
                            // through ref with arrays read from the output just written. A failed
                            // read skips the JSON file for that ID without stopping the loop.
                            float[,] fNodeQuality = new float[1, 1];
                            float[,] fLinkQuality = new float[1, 1];
                            bool boResult = ReadOutputQualityData(sOutFile, ref fNodeQuality, ref fLinkQuality, ref sErrorMsg);
                            if (boResult)
                            {
                                string traceResultFile = Path.Combine(dir, "MultiTraceResult" + i + ".json");
                                MultiTraceResult pTraceResult = new MultiTraceResult();
                                pTraceResult.NodeQuality = fNodeQuality;
                                pTraceResult.LinkQuality = fLinkQuality;
                                pTraceResult.SaveData(traceResultFile);
                            }
                        }

                        ecode = WaterEngineAPI.ENsetqualtype(QualType.Trace, "", "", zoneOutIDs[0]);
                    }

                    // Main quality solve and report for the model run. On failure the project is
                    // left open, so the finally block closes it.
                    ecode = WaterEngineAPI.ENsolveQ();
                    if (ecode != ErrorCode.Ok)
                    {
                        ShowMsg("Unable to solve water quality.", MessageCategory.Error, ecode);
                        return false;
                    }

                    ecode = WaterEngineAPI.ENreport();
                    if (ecode != ErrorCode.Ok)
                    {
                        ShowMsg("Unable to produce report.", MessageCategory.Error, ecode);
                        return false;
                    }
                }

                if (bRunGroupFF)
                {
                    // Group definitions are read from GroupFireflowResult.json in the output
                    // folder. The same file is rewritten with results at the end, so it is both
                    // the input and the output of this step.
                    string dir = Path.GetDirectoryName(sOutFile);
                    string jsonFile = Path.Combine(dir, "GroupFireflowResult.json");
                    List<GroupFFDemand> pFFDemandList = GroupFFDemand.ReadData(jsonFile);
                    // A null or empty group list returns false before any engine value is changed.
                    if (pFFDemandList == null || pFFDemandList.Count < 1)
                    {
                        ShowMsg("Group Fire Flow: group information is empty.", MessageCategory.Warning);
                        return false;
                    }

                    int iTotalCount = pFFDemandList.Count;
                    // Percentages are computed before iCount is incremented, so four groups give
                    // 0, 25, 50 and 75. A value is reported only when it beats the highest so far.
                    // Cancelling breaks the loop, and the partial results are still saved.
                    if (this.ProgressStatusInfo != null)
                    {
                        this.ProgressStatusInfo.NumberToCompute = iTotalCount;
                    }
                    int iCount = 0;
                    foreach (GroupFFDemand pFFDemand in pFFDemandList)
                    {
                        if (this.ProgressStatusInfo != null)
                        {
                            if (this.ProgressStatusInfo.Worker.CancellationPending)
                            {
                                this.ProgressStatusInfo.Canceled = true;
                                this.ProgressStatusInfo.WorkEventArgs.Cancel = true;
                                break;
                            }
                        }
                        if (this.ProgressStatusInfo != null)
                        {
                            int iCurrentPercentage = 100 * iCount / iTotalCount;
                            if (iCurrentPercentage > this.ProgressStatusInfo.HighestPercentageReached)
                            {
                                this.ProgressStatusInfo.HighestPercentageReached = iCurrentPercentage;
                                this.ProgressStatusInfo.Worker.ReportProgress(iCurrentPercentage);
                            }
                        }

                        iCount++;
                        // Results are cleared first, so a group skipped later (a junction not
                        // found or a failed read) is saved with null MinPressure and AvailFF
                        // rather than values from an earlier run.
                        pFFDemand.MinPressure = null;
                        pFFDemand.AvailFF = null;
                        // Both junctions are looked up by asset ID in ModelInfo, and the group is
                        // skipped unless both are found.
                        Junction pJunction = ModelInfo.Junctions.FirstOrDefault(p => p.AssetId == pFFDemand.AssetId);
                        if (pJunction == null)
                            continue;

                        Junction pJunction2 = ModelInfo.Junctions.FirstOrDefault(p => p.AssetId == pFFDemand.AssetId2);
                        if (pJunction2 == null)
                            continue;

                        // Both junctions of the pair get the same demand and pattern. An unknown
                        // pattern gives a warning and pattern index 0.
                        string pPatID = pFFDemand.Pattern;
                        int iPatID = -1;
                        int iDemID = 0;
                        int iDemID2 = 0;
                        WaterEngineAPI.ENgetpatternindex(pPatID, out iPatID);
                        if (iPatID < 1) ShowMsg("Warning: could not find pattern " + pPatID + ".", MessageCategory.Warning);

                        // The current first-category pattern of each junction is saved for
                        // restoring after the scenario. Base demands are restored later from
                        // Junction.BaseDemand in ModelInfo rather than read back from the engine.
                        ecode = WaterEngineAPI.ENgetdemandpattern(pJunction.NetworkIndex, 1, out iDemID);
                        ecode = WaterEngineAPI.ENgetdemandpattern(pJunction2.NetworkIndex, 1, out iDemID2);
                        ecode = WaterEngineAPI.ENsetbasedemand(pJunction.NetworkIndex, 1, pFFDemand.Demand);
                        if (iPatID > 0)
                            ecode = WaterEngineAPI.ENsetdemandpattern(pJunction.NetworkIndex, 1, iPatID);
                        else
                            ecode = WaterEngineAPI.ENsetdemandpattern(pJunction.NetworkIndex, 1, 0);
                        ecode = WaterEngineAPI.ENsetbasedemand(pJunction2.NetworkIndex, 1, pFFDemand.Demand);
                        if (iPatID > 0)
                            ecode = WaterEngineAPI.ENsetdemandpattern(pJunction2.NetworkIndex, 1, iPatID);
                        else
                            ecode = WaterEngineAPI.ENsetdemandpattern(pJunction2.NetworkIndex, 1, 0);

                        // A full hydraulic solve, quality solve and report run for the pair, so
                        // the output file holds this scenario's time series before it is read.
                        // Hydraulic warnings (codes under 100) only show a message. Errors close
                        // the project and return false, so no group results are saved.
                        ecode = WaterEngineAPI.ENsolveH();
                        if (ecode != ErrorCode.Ok)
                        {
                            if ((int)ecode < 100)
                            {
                                ShowMsg("Hydraulic model ran with warnings. " + GetRunErrorMessage(ecode), MessageCategory.Warning, ecode);
                            }
                            else
                            {
                                WaterEngineAPI.ENreport();
                                WaterEngineAPI.ENcloseH();
                                WaterEngineAPI.ENclose();
                                boEpOpened = false;
                                OpenReport(sRptFile);

                                ShowMsg("Unable to run hydraulic model. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                                return false;
                            }
                        }

                        ecode = WaterEngineAPI.ENsolveQ();
                        if (ecode != ErrorCode.Ok)
                        {
                            ShowMsg("Unable to solve water quality.", MessageCategory.Error, ecode);
                            return false;
                        }

                        ecode = WaterEngineAPI.ENreport();
                        if (ecode != ErrorCode.Ok)
                        {
                            ShowMsg("Unable to produce report.", MessageCategory.Error, ecode);
                            return false;
                        }

                        List<Dictionary<string, float>> sResults1 = new List<Dictionary<string, float>>();
                        string sErrorMsg = "";
                        // Reads the junction's time series from the output file into a list of
                        // name-to-value dictionaries, and the "Pressure" entry of each is used
                        // below. On a read failure the group is skipped with the returned message.
                        if (!GetInstance().ReadOutputTSData(sOutFile, 0, pJunction.NetworkIndex, 0f, 0f, 
                            ref sResults1, ref sErrorMsg, "Quality", 2, 
                            2, null))
                        {
                            ShowMsg(sErrorMsg, MessageCategory.Warning);
                            continue;
                        }

                        List<Dictionary<string, float>> sResults2 = new List<Dictionary<string, float>>();
                        if (!GetInstance().ReadOutputTSData(sOutFile, 0, pJunction2.NetworkIndex, 0f, 0f, 
                            ref sResults2, ref sErrorMsg, "Quality", 2, 
                            2, null))
                        {
                            ShowMsg(sErrorMsg, MessageCategory.Warning);
                            continue;
                        }

                        pFFDemand.Result1 = sResults1;
                        pFFDemand.Result2 = sResults2;

                        // The pair's minimum pressure is the lowest value over both series,
                        // rounded to one decimal: lows of 42.37 and 38.94 give 38.9.
                        float minPressure1 = sResults1.Min(p => p["Pressure"]);
                        float minPressure2 = sResults2.Min(p => p["Pressure"]);
                        float minPressure = Math.Min(minPressure1, minPressure2);
                        pFFDemand.MinPressure = (float)Math.Round(minPressure, 1);

                        // Restores the pair's base demands and patterns, so the next group and
                        // later steps start from the base demands.
                        ecode = WaterEngineAPI.ENsetbasedemand(pJunction.NetworkIndex, 1, pJunction.BaseDemand);
                        ecode = WaterEngineAPI.ENsetdemandpattern(pJunction.NetworkIndex, 1, iDemID);
                        ecode = WaterEngineAPI.ENsetbasedemand(pJunction2.NetworkIndex, 1, pJunction2.BaseDemand);
                        ecode = WaterEngineAPI.ENsetdemandpattern(pJunction2.NetworkIndex, 1, iDemID2);

                        FireflowOption pFireOption = ModelInfo.FireflowOption;
                        // Available group flow is an extra step controlled by CalGroupAvaiFlow.
                        // Without it, only MinPressure is kept for the group.
                        if (!pFireOption.CalGroupAvaiFlow) continue;

                        // Each group gets its own single-period hydraulic session, which is closed
                        // after the saved values are put back.
                        ecode = WaterEngineAPI.ENopenH();
                        if (ecode != ErrorCode.Ok)
                        {
                            ShowMsg("Unable to open hydraulic model. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                            return false;
                        }

                        // The multiplier that turns base demand into actual demand starts from the
                        // global DemandMultiplier and goes through GetFirstPatternMultiplier with
                        // the default pattern ID. A result of 0 is treated as 1.
                        float demandMutp1 = ModelInfo.OptionHydraulic.DemandMultiplier;
                        demandMutp1 = GetFirstPatternMultiplier(ModelInfo.OptionHydraulic.DefaultDemandPatternId, demandMutp1);
                        if (demandMutp1 == 0) demandMutp1 = 1;

                        #region  computing max flow
                        // For each junction, the elevation (kept in fDemandPrev1), the
                        // negative-pressure allowance and the normal demand are saved. The
                        // elevation is then raised by MinPressure in head units and the allowance
                        // set to 99999. For example, an elevation of 100 ft with MinPressure 20
                        // psi and pressScale 2.31 gives 146.2 ft.
                        float fDemandPrev1 = 0f; // junction1
                        float fNavPressPrev1 = 0f;
                        float fDemandLatPrev1 = 0f;

                        ecode = WaterEngineAPI.ENgetnodevalue(pJunction.NetworkIndex, NodeProperty.EN_ELEVATION, out fDemandPrev1);
                        ecode = WaterEngineAPI.ENgetnodevalue(pJunction.NetworkIndex, NodeProperty.EN_NEGPRESSALLOW, out fNavPressPrev1);
                        ecode = WaterEngineAPI.ENgetnodevalue(pJunction.NetworkIndex, NodeProperty.EN_BASEDEMAND, out value);
                        // The normal demand is the engine's base demand times the multiplier. It
                        // is subtracted from the demand drawn after the run, so only the extra
                        // flow counts as available.
                        fDemandLatPrev1 = value * demandMutp1;

                        float fPressureJunc1 = (float)(fDemandPrev1 + pressScale * pFireOption.MinPressure);

                        ecode = WaterEngineAPI.ENsetnodevalue(pJunction.NetworkIndex, NodeProperty.EN_ELEVATION, fPressureJunc1);
                        ecode = WaterEngineAPI.ENsetnodevalue(pJunction.NetworkIndex, NodeProperty.EN_NEGPRESSALLOW, 99999f);

                        float fDemandPrev2 = 0f; // junction2
                        float fNavPressPrev2 = 0f; 
                        float fDemandLatPrev2 = 0f; 

                        ecode = WaterEngineAPI.ENgetnodevalue(pJunction2.NetworkIndex, NodeProperty.EN_ELEVATION, out fDemandPrev2);
                        ecode = WaterEngineAPI.ENgetnodevalue(pJunction2.NetworkIndex, NodeProperty.EN_NEGPRESSALLOW, out fNavPressPrev2);
                        ecode = WaterEngineAPI.ENgetnodevalue(pJunction2.NetworkIndex, NodeProperty.EN_BASEDEMAND, out value);
                        fDemandLatPrev2 = value * demandMutp1;

                        // fPressureJunc1 is reused to hold the second junction's raised elevation,
                        // computed the same way.
                        fPressureJunc1 = (float)(fDemandPrev2 + pressScale * pFireOption.MinPressure);

                        ecode = WaterEngineAPI.ENsetnodevalue(pJunction2.NetworkIndex, NodeProperty.EN_ELEVATION, fPressureJunc1);
                        ecode = WaterEngineAPI.ENsetnodevalue(pJunction2.NetworkIndex, NodeProperty.EN_NEGPRESSALLOW, 99999f);

                        // Only the first period is solved: one ENinitH and one ENrunH. No time
                        // stepping follows.
                        ecode = WaterEngineAPI.ENinitH(SaveOptions.UnSaved);
                        if (ecode != ErrorCode.Ok)
                        {
                            ShowMsg("Unable to initialize hydraulic model. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                            return false;
                        }
                        int time = 0;
                        ecode = WaterEngineAPI.ENrunH(out time);
                        
                        // AvailFF is the demand drawn at both raised junctions minus their normal
                        // demands. For example, (850 − 50) + (620 − 20) gives 1400, and a negative
                        // total is stored as 0.
                        float flowAvailable = 0;
                        ecode = WaterEngineAPI.ENgetnodevalue(pJunction.NetworkIndex, NodeProperty.EN_DEMAND, out value);
                        flowAvailable = value - fDemandLatPrev1;

                        ecode = WaterEngineAPI.ENgetnodevalue(pJunction2.NetworkIndex, NodeProperty.EN_DEMAND, out value);
                        flowAvailable += value - fDemandLatPrev2;

                        pFFDemand.AvailFF = (float)Math.Round(flowAvailable, 2);
                        if (flowAvailable < 0) pFFDemand.AvailFF = 0;

                        // Elevation and allowance are put back before the session closes, so the
                        // next group and later steps see the unmodified junctions.
                        ecode = WaterEngineAPI.ENsetnodevalue(pJunction.NetworkIndex, NodeProperty.EN_ELEVATION, fDemandPrev1);
                        ecode = WaterEngineAPI.ENsetnodevalue(pJunction.NetworkIndex, NodeProperty.EN_NEGPRESSALLOW, fNavPressPrev1);

                        ecode = WaterEngineAPI.ENsetnodevalue(pJunction2.NetworkIndex, NodeProperty.EN_ELEVATION, fDemandPrev2);
                        ecode = WaterEngineAPI.ENsetnodevalue(pJunction2.NetworkIndex, NodeProperty.EN_NEGPRESSALLOW, fNavPressPrev2);
                        WaterEngineAPI.ENcloseH();
                        #endregion
                    }

                    // Saves every group back to the same JSON file, including skipped ones with
                    // null results.
                    GroupFFDemand.SaveData(pFFDemandList, jsonFile);
                }

                if (bRunBreakConsequence)
                {
                    // These defaults apply only when OptionBreakConsequence is null. A
                    // non-positive per-capita demand falls back to 200, so the population division
                    // never uses zero or a negative divisor.
                    float fMinPressure = 20f;
                    float fMaxVelocity = 5f;
                    float fMinUnitHeadloss = 10f;
                    double demandPerCapita = 200;
                    bool boComputeIdle = false;
                    int breakTime = 0;
                    if (ModelInfo.OptionBreakConsequence != null)
                    {
                        fMinPressure = ModelInfo.OptionBreakConsequence.MinPressure;
                        fMaxVelocity = ModelInfo.OptionBreakConsequence.MaxVelocoty;
                        fMinUnitHeadloss = ModelInfo.OptionBreakConsequence.MinUnitHeadloss;
                        demandPerCapita = ModelInfo.OptionBreakConsequence.DemandPerCapital;
                        if (demandPerCapita <= 0) demandPerCapita = 200;
                        boComputeIdle = ModelInfo.OptionBreakConsequence.ComputeIdle;
                        // breakTime is the configured scenario time converted to seconds and
                        // compared with the hydraulic clock below.
                        breakTime = ModelUtl.GetSeconds(ModelInfo.OptionBreakConsequence.Time);
                    }

                    // A non-null valve list selects valve mode, where each valve group closes its
                    // set of pipes together, and an empty list returns false. A null list selects
                    // pipe mode, where each pipe is broken alone.
                    if (pValveList != null)
                    {
                        int iValveCount = pValveList.Count;
                        if (iValveCount < 1)
                        {
                            ShowMsg("Valve data is empty.", MessageCategory.Warning);
                            return false;
                        }
                        // These counts include inactive assets and are the denominators of the
                        // percentage results.
                        int iJunctionCount = ModelInfo.Junctions.Count;
                        int iPipeCount = ModelInfo.Pipes.Count;
                        if (this.ProgressStatusInfo != null && iValveCount > 0)
                        {
                            this.ProgressStatusInfo.NumberToCompute = iValveCount;
                        }
                        int time = 0;
                        int tstep = 0;
                        // One hydraulic session serves all scenarios. Each scenario changes link
                        // statuses, re-solves the current period and reverts the statuses.
                        ecode = WaterEngineAPI.ENopenH();
                        if (ecode != ErrorCode.Ok)
                        {
                            ShowMsg("Unable to open hydraulic model. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                            return false;
                        }
                        ecode = WaterEngineAPI.ENinitH(SaveOptions.UnSaved);
                        if (ecode != ErrorCode.Ok)
                        {
                            ShowMsg("Unable to initialize hydraulic model. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                            return false;
                        }

                        // Maps pipe asset IDs to Pipe objects so each closed pipe's NetworkIndex
                        // and Active flag can be found.
                        Dictionary<string, Pipe> pPipeDictionary = ModelInfo.GetPipeDictionary(false);
                        List<ResilienceData> pResilienceList = new List<ResilienceData>();
                        // Steps through the simulation until the period that starts at breakTime,
                        // runs every scenario there and then breaks out. With breakTime 7200 and
                        // 3600 s steps, the first pass solves time 0 and the second solves 3600.
                        // On the third pass 3600 + 3600 reaches 7200, so the scenarios re-solve
                        // the period at 7200. If breakTime lies past the end, the loop ends when
                        // tstep is 0 and no scenario runs.
                        do
                        {
                            if (time + tstep >= breakTime)
                            {
                                int iCount = 0;
                                foreach (ValvePipeInfo pValvePipe in pValveList)
                                {
                                    iCount++;
                                    // Cancelling breaks this foreach, and the break after it ends
                                    // the time loop, so the results gathered so far are still
                                    // saved.
                                    if (this.ProgressStatusInfo != null && iValveCount > 0)
                                    {
                                        if (this.ProgressStatusInfo.Worker.CancellationPending)
                                        {
                                            this.ProgressStatusInfo.Canceled = true;
                                            this.ProgressStatusInfo.WorkEventArgs.Cancel = true;
                                            break;
                                        }
                                        int iCurrentPercentage = 100 * iCount / iValveCount;
                                        if (iCurrentPercentage > this.ProgressStatusInfo.HighestPercentageReached)
                                        {
                                            this.ProgressStatusInfo.HighestPercentageReached = iCurrentPercentage;
                                            this.ProgressStatusInfo.Worker.ReportProgress(iCurrentPercentage);
                                        }
                                    }

                                    // A group is skipped when it closes no pipes, or when any of
                                    // its pipes is not in the dictionary, is inactive, or does not
                                    // start open (initial status other than 1). Only groups whose
                                    // pipes all start open are tested.
                                    if (pValvePipe.ClosedPipes == null || pValvePipe.ClosedPipes.Count < 1) continue;

                                    bool boSkip = false;
                                    for (int k = 0; k < pValvePipe.ClosedPipes.Count; k++)
                                    {
                                        string sPipeId = pValvePipe.ClosedPipes[k];
                                        if (!pPipeDictionary.ContainsKey(sPipeId))
                                        {
                                            boSkip = true;
                                            break;
                                        }
                                        if (!pPipeDictionary[sPipeId].Active)
                                        {
                                            boSkip = true;
                                            break;
                                        }
                                        WaterEngineAPI.ENgetlinkvalue(pPipeDictionary[sPipeId].NetworkIndex, LinkProperty.EN_INITSTATUS, out value);
                                        if (value != 1f)
                                        {
                                            boSkip = true;
                                            break;
                                        }
                                    }
                                    if (boSkip) continue;

                                    // Closes every pipe of the group and builds AssociatedID as a
                                    // comma-space list, so pipes P1 and P2 give "P1, P2".
                                    ResilienceData pResData = new ResilienceData();
                                    pResData.AssetId = pValvePipe.AssetID;
                                    for (int k = 0; k < pValvePipe.ClosedPipes.Count; k++)
                                    {
                                        string sPipeId = pValvePipe.ClosedPipes[k];
                                        ecode = WaterEngineAPI.ENsetlinkvalue(pPipeDictionary[sPipeId].NetworkIndex, LinkProperty.EN_STATUS, 0f);
                                        if (String.IsNullOrEmpty(pResData.AssociatedID))
                                            pResData.AssociatedID = sPipeId;
                                        else
                                            pResData.AssociatedID += ", " + sPipeId;
                                    }

                                    // Re-solves only the current period with the group's pipes
                                    // closed. No ENnextH is called, so time stays at the break
                                    // period.
                                    ecode = WaterEngineAPI.ENrunH(out time);

                                    // Counts active junctions below fMinPressure that still draw
                                    // positive demand, and sums that demand. Junctions with zero
                                    // or negative demand are not counted, even at low pressure.
                                    int iLowPressureNode = 0;
                                    double lowPressureDemand = 0;
                                    int iHighVelocityPipe = 0;
                                    int iHighHeadlossPipe = 0;
                                    foreach (Junction pJunc in ModelInfo.Junctions)
                                    {
                                        if (!pJunc.Active) continue;
                                        WaterEngineAPI.ENgetnodevalue(pJunc.NetworkIndex, NodeProperty.EN_PRESSURE, out value);
                                        if (value < fMinPressure)
                                        {
                                            WaterEngineAPI.ENgetnodevalue(pJunc.NetworkIndex, NodeProperty.EN_DEMAND, out value);
                                            if (value > 0)
                                            {
                                                iLowPressureNode++;
                                                lowPressureDemand += value;
                                            }
                                        }
                                    }
                                    // Counts active pipes above fMaxVelocity, and pipes whose head
                                    // loss per 1000 length units exceeds fMinUnitHeadloss. For
                                    // example, a loss of 3 over a length of 200 gives 15, which is
                                    // above the default 10. Pipes with zero length skip the
                                    // head-loss test.
                                    foreach (Pipe pPipe in ModelInfo.Pipes)
                                    {
                                        if (!pPipe.Active) continue;
                                        WaterEngineAPI.ENgetlinkvalue(pPipe.NetworkIndex, LinkProperty.EN_VELOCITY, out value);
                                        if (value > fMaxVelocity) iHighVelocityPipe++;
                                        if (pPipe.Length > 0)
                                        {
                                            WaterEngineAPI.ENgetlinkvalue(pPipe.NetworkIndex, LinkProperty.EN_HEADLOSS, out value);
                                            if (1000f * value / pPipe.Length > fMinUnitHeadloss) iHighHeadlossPipe++;
                                        }
                                    }

                                    // Defaults kept when the disconnection summary fails: no
                                    // impact and 100 percent service availability.
                                    pResData.ImpactedDmd = 0;
                                    pResData.ImpactedJunctions = 0;
                                    pResData.ImpactedPopulation = 0;
                                    pResData.ServAvail = 100;
                                    pResData.Resilience = 0;

                                    int nNodes = 0;
                                    int nConnectedJunctions = 0;
                                    int nJunctions = 0;
                                    double totalDemand = 0;
                                    double suppliedDemand = 0;
                                    double lostDemand = 0;
                                    double resilience = 0;
                                    // A return of 0 means the engine supplied the summary. Any
                                    // other value leaves the defaults in place.
                                    int iSummaryResult = WaterEngineAPI.EXaw_GetDisconnectionSummary(out nNodes, out nConnectedJunctions, out nJunctions, out totalDemand, out suppliedDemand, out lostDemand, out resilience);
                                    if (iSummaryResult == 0)
                                    {
                                        if (flowUnit < FlowUnit.LPS)
                                        {
                                            // In US units lostDemand is taken as CFS and converted
                                            // to the model's flow unit. It is also turned into
                                            // gallons per day through GPM × 60 × 24, divided by
                                            // per-capita demand and rounded up. For example, 1 CFS
                                            // ≈ 448.83 GPM gives about 646,315 gallons per day,
                                            // which is 3232 people at 200 each.
                                            pResData.ImpactedDmd = ModelUtl.FlowUnitConversion(lostDemand, FlowUnit.CFS, flowUnit);
                                            double dailyDemand = ModelUtl.FlowUnitConversion(lostDemand, FlowUnit.CFS, FlowUnit.GPM) * 60 * 24;
                                            pResData.ImpactedPopulation = (int)Math.Ceiling(dailyDemand / demandPerCapita);
                                        }
                                        else
                                        {
                                            // In metric units lostDemand is taken as LPS for the
                                            // conversion and scaled by a fixed factor into
                                            // dailyDemand before the same per-capita division.
                                            pResData.ImpactedDmd = ModelUtl.FlowUnitConversion(lostDemand, FlowUnit.LPS, flowUnit);
                                            double dailyDemand = lostDemand * 2.4465755457e+06;
                                            pResData.ImpactedPopulation = (int)Math.Ceiling(dailyDemand / demandPerCapita);
                                        }
                                        pResData.ImpactedDmd = Math.Round(pResData.ImpactedDmd, 2);
                                        // Impacted junctions are those the summary no longer
                                        // counts as connected. Service availability is recomputed
                                        // only when some are impacted: 5 lost of 200 total gives
                                        // 97.5 percent.
                                        pResData.ImpactedJunctions = nJunctions - nConnectedJunctions;
                                        if (pResData.ImpactedJunctions > 0)
                                        {
                                            pResData.ServAvail = Math.Round((1 - lostDemand / totalDemand) * 100, 2);
                                        }
                                        pResData.Resilience = Math.Round(resilience, 2);
                                    }

                                    pResData.LowPressureNode = iLowPressureNode;
                                    pResData.LowPresDmd = Math.Round(lowPressureDemand, 2);
                                    pResData.HighVelocityPipe = iHighVelocityPipe;
                                    pResData.HighHeadlossPipe = iHighHeadlossPipe;
                                    pResData.ServiceDisrupted = pResData.ImpactedJunctions > 0;
                                    // Integer arithmetic truncates the percentages, so 7
                                    // low-pressure nodes out of 300 junctions gives 2, not 2.33.
                                    if (iJunctionCount > 0) pResData.PerLowPresNode = 100 * iLowPressureNode / iJunctionCount;
                                    if (iPipeCount > 0)
                                    {
                                        pResData.PerHighLossPipe = 100 * iHighHeadlossPipe / iPipeCount;
                                        pResData.PerHighVelPipe = 100 * iHighVelocityPipe / iPipeCount;
                                    }

                                    // Idle stays null unless ComputeIdle is set and at least one
                                    // active pump or valve carries less than 0.001 flow in either
                                    // direction. Its P and V lists are created on first use.
                                    pResData.Idle = null;
                                    if (boComputeIdle)
                                    {
                                        if (ModelInfo.Pumps != null)
                                        {
                                            foreach (Pump pPump in ModelInfo.Pumps)
                                            {
                                                if (!pPump.Active) continue;
                                                WaterEngineAPI.ENgetlinkvalue(pPump.NetworkIndex, LinkProperty.EN_FLOW, out value);
                                                if (Math.Abs(value) < 0.001)
                                                {
                                                    if (pResData.Idle == null) pResData.Idle = new IdleFacility();
                                                    if (pResData.Idle.P == null) pResData.Idle.P = new List<string>();
                                                    pResData.Idle.P.Add(pPump.AssetId);
                                                }
                                            }
                                        }
                                        if (ModelInfo.Valves != null)
                                        {
                                            foreach (Valve pValve in ModelInfo.Valves)
                                            {
                                                if (!pValve.Active) continue;
                                                WaterEngineAPI.ENgetlinkvalue(pValve.NetworkIndex, LinkProperty.EN_FLOW, out value);
                                                if (Math.Abs(value) < 0.001)
                                                {
                                                    if (pResData.Idle == null) pResData.Idle = new IdleFacility();
                                                    if (pResData.Idle.V == null) pResData.Idle.V = new List<string>();
                                                    pResData.Idle.V.Add(pValve.AssetId);
                                                }
                                            }
                                        }
                                    }

                                    // Reopens the group's pipes (status 1) before the next group,
                                    // so each scenario starts from the same network, then stores
                                    // the result.
                                    for (int k = 0; k < pValvePipe.ClosedPipes.Count; k++)
                                    {
                                        string sPipeId = pValvePipe.ClosedPipes[k];
                                        ecode = WaterEngineAPI.ENsetlinkvalue(pPipeDictionary[sPipeId].NetworkIndex, LinkProperty.EN_STATUS, 1f);
                                    }
                                    pResilienceList.Add(pResData);
                                }
                                // All scenarios run at the break period only, so the time loop
                                // ends here.
                                break;
                            }
                            WaterEngineAPI.ENrunH(out time);
                            WaterEngineAPI.ENnextH(out tstep);
                        } while (tstep > 0);
                        // Closes the shared session and writes the valve results to
                        // ValveResilienceResults.json beside the output. The list may be empty, or
                        // partial after cancellation.
                        WaterEngineAPI.ENcloseH();

                        string dir = Path.GetDirectoryName(sOutFile);
                        string jsonFile = Path.Combine(dir, "ValveResilienceResults.json");
                        ResilienceData.SaveData(pResilienceList, jsonFile);
                    }
                    else
                    {
                        // In pipe mode an optional saved selection limits which pipes are broken.
                        // Results are written onto the Pipe objects in ModelInfo rather than to a
                        // file.
                        SelectionInfo pBreakSelection = null;
                        if (!String.IsNullOrEmpty(sBreakSelectionID))
                        {
                            pBreakSelection = AssetService.GetInstance().GetSelectionInfo(sBreakSelectionID);
                        }
                        int iJunctionCount = ModelInfo.Junctions.Count;
                        int iPipeCount = ModelInfo.Pipes.Count;
                        // The same time loop as valve mode picks the break period; here every pipe
                        // counts toward progress, including those skipped later.
                        if (this.ProgressStatusInfo != null && iPipeCount > 0)
                        {
                            this.ProgressStatusInfo.NumberToCompute = iPipeCount;
                        }
                        int time = 0;
                        int tstep = 0;
                        ecode = WaterEngineAPI.ENopenH();
                        if (ecode != ErrorCode.Ok)
                        {
                            ShowMsg("Unable to open hydraulic model. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                            return false;
                        }
                        ecode = WaterEngineAPI.ENinitH(SaveOptions.UnSaved);
                        if (ecode != ErrorCode.Ok)
                        {
                            ShowMsg("Unable to initialize hydraulic model. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                            return false;
                        }

                        do
                        {
                            if (time + tstep >= breakTime)
                            {
                                int iCount = 0;
                                foreach (Pipe pBreakPipe in ModelInfo.Pipes)
                                {
                                    iCount++;
                                    if (this.ProgressStatusInfo != null && iPipeCount > 0)
                                    {
                                        if (this.ProgressStatusInfo.Worker.CancellationPending)
                                        {
                                            this.ProgressStatusInfo.Canceled = true;
                                            this.ProgressStatusInfo.WorkEventArgs.Cancel = true;
                                            break;
                                        }
                                        int iCurrentPercentage = 100 * iCount / iPipeCount;
                                        if (iCurrentPercentage > this.ProgressStatusInfo.HighestPercentageReached)
                                        {
                                            this.ProgressStatusInfo.HighestPercentageReached = iCurrentPercentage;
                                            this.ProgressStatusInfo.Worker.ReportProgress(iCurrentPercentage);
                                        }
                                    }

                                    // Results are cleared before any skip test, so inactive,
                                    // unselected or closed pipes end with cleared results rather
                                    // than old ones.
                                    pBreakPipe.ClearResilienceResults();
                                    if (!pBreakPipe.Active) continue;
                                    if (pBreakSelection != null)
                                    {
                                        // ContainsAsset gets the same type code 5 that supplies
                                        // pipeIDs in the fire-flow section.
                                        if (!pBreakSelection.ContainsAsset(5, pBreakPipe.AssetId)) continue;
                                    }

                                    // Only pipes whose current status is open (1) are broken. This
                                    // reads the running status, whereas valve mode checks the
                                    // initial status.
                                    WaterEngineAPI.ENgetlinkvalue(pBreakPipe.NetworkIndex, LinkProperty.EN_STATUS, out value);
                                    if (value != 1f) continue;

                                    // Closing one pipe and re-solving the current period is the
                                    // whole break scenario. The counts that follow match valve
                                    // mode.
                                    ecode = WaterEngineAPI.ENsetlinkvalue(pBreakPipe.NetworkIndex, LinkProperty.EN_STATUS, 0f);
                                    ecode = WaterEngineAPI.ENrunH(out time);

                                    int iLowPressureNode = 0;
                                    double lowPressureDemand = 0;
                                    int iHighVelocityPipe = 0;
                                    int iHighHeadlossPipe = 0;
                                    foreach (Junction pJunc in ModelInfo.Junctions)
                                    {
                                        if (!pJunc.Active) continue;
                                        WaterEngineAPI.ENgetnodevalue(pJunc.NetworkIndex, NodeProperty.EN_PRESSURE, out value);
                                        if (value < fMinPressure)
                                        {
                                            WaterEngineAPI.ENgetnodevalue(pJunc.NetworkIndex, NodeProperty.EN_DEMAND, out value);
                                            if (value > 0)
                                            {
                                                iLowPressureNode++;
                                                lowPressureDemand += value;
                                            }
                                        }
                                    }
                                    foreach (Pipe pPipe in ModelInfo.Pipes)
                                    {
                                        if (!pPipe.Active) continue;
                                        WaterEngineAPI.ENgetlinkvalue(pPipe.NetworkIndex, LinkProperty.EN_VELOCITY, out value);
                                        if (value > fMaxVelocity) iHighVelocityPipe++;
                                        if (pPipe.Length > 0)
                                        {
                                            WaterEngineAPI.ENgetlinkvalue(pPipe.NetworkIndex, LinkProperty.EN_HEADLOSS, out value);
                                            if (1000f * value / pPipe.Length > fMinUnitHeadloss) iHighHeadlossPipe++;
                                        }
                                    }

                                    pBreakPipe.ImpactedDmd = 0;
                                    pBreakPipe.ImpactedJunctions = 0;
                                    pBreakPipe.ImpactedPopulation = 0;
                                    pBreakPipe.ServAvail = 100;
                                    pBreakPipe.Resilience = 0;

                                    int nNodes = 0;
                                    int nConnectedJunctions = 0;
                                    int nJunctions = 0;
                                    double totalDemand = 0;
                                    double suppliedDemand = 0;
                                    double lostDemand = 0;
                                    double resilience = 0;
                                    int iSummaryResult = WaterEngineAPI.EXaw_GetDisconnectionSummary(out nNodes, out nConnectedJunctions, out nJunctions, out totalDemand, out suppliedDemand, out lostDemand, out resilience);
                                    if (iSummaryResult == 0)
                                    {
                                        if (flowUnit < FlowUnit.LPS)
                                        {
                                            // Impacts follow the valve-mode rules. Here
                                            // ImpactedDmd is kept as converted, and the
                                            // percentages go through the pipe's setter methods.
                                            pBreakPipe.ImpactedDmd = ModelUtl.FlowUnitConversion(lostDemand, FlowUnit.CFS, flowUnit);
                                            double dailyDemand = ModelUtl.FlowUnitConversion(lostDemand, FlowUnit.CFS, FlowUnit.GPM) * 60 * 24;
                                            pBreakPipe.ImpactedPopulation = (int)Math.Ceiling(dailyDemand / demandPerCapita);
                                        }
                                        else
                                        {
                                            pBreakPipe.ImpactedDmd = ModelUtl.FlowUnitConversion(lostDemand, FlowUnit.LPS, flowUnit);
                                            double dailyDemand = lostDemand * 2.4465755457e+06;
                                            pBreakPipe.ImpactedPopulation = (int)Math.Ceiling(dailyDemand / demandPerCapita);
                                        }
                                        pBreakPipe.ImpactedJunctions = nJunctions - nConnectedJunctions;
                                        if (pBreakPipe.ImpactedJunctions > 0)
                                        {
                                            pBreakPipe.ServAvail = Math.Round((1 - lostDemand / totalDemand) * 100, 2);
                                        }
                                        pBreakPipe.Resilience = Math.Round(resilience, 2);
                                    }

                                    pBreakPipe.LowPressureNode = iLowPressureNode;
                                    pBreakPipe.LowPresDmd = Math.Round(lowPressureDemand, 2);
                                    pBreakPipe.HighVelocityPipe = iHighVelocityPipe;
                                    pBreakPipe.HighHeadlossPipe = iHighHeadlossPipe;
                                    pBreakPipe.ServiceDisrupted = pBreakPipe.ImpactedJunctions > 0;
                                    if (iJunctionCount > 0) pBreakPipe.SetPercentageLowPressureNode(100 * iLowPressureNode / iJunctionCount);
                                    if (iPipeCount > 0)
                                    {
                                        pBreakPipe.SetPercentageHighHeadlossPipe(100 * iHighHeadlossPipe / iPipeCount);
                                        pBreakPipe.SetPercentageHighVelocityPipe(100 * iHighVelocityPipe / iPipeCount);
                                    }

                                    // Idle pumps and valves are gathered exactly as in valve mode.
                                    pBreakPipe.Idle = null;
                                    if (boComputeIdle)
                                    {
                                        if (ModelInfo.Pumps != null)
                                        {
                                            foreach (Pump pPump in ModelInfo.Pumps)
                                            {
                                                if (!pPump.Active) continue;
                                                WaterEngineAPI.ENgetlinkvalue(pPump.NetworkIndex, LinkProperty.EN_FLOW, out value);
                                                if (Math.Abs(value) < 0.001)
                                                {
                                                    if (pBreakPipe.Idle == null) pBreakPipe.Idle = new IdleFacility();
                                                    if (pBreakPipe.Idle.P == null) pBreakPipe.Idle.P = new List<string>();
                                                    pBreakPipe.Idle.P.Add(pPump.AssetId);
                                                }
                                            }
                                        }
                                        if (ModelInfo.Valves != null)
                                        {
                                            foreach (Valve pValve in ModelInfo.Valves)
                                            {
                                                if (!pValve.Active) continue;
                                                WaterEngineAPI.ENgetlinkvalue(pValve.NetworkIndex, LinkProperty.EN_FLOW, out value);
                                                if (Math.Abs(value) < 0.001)
                                                {
                                                    if (pBreakPipe.Idle == null) pBreakPipe.Idle = new IdleFacility();
                                                    if (pBreakPipe.Idle.V == null) pBreakPipe.Idle.V = new List<string>();
                                                    pBreakPipe.Idle.V.Add(pValve.AssetId);
                                                }
                                            }
                                        }
                                    }

                                    // Reopens the pipe, so the next break starts from the unbroken
                                    // network.
                                    WaterEngineAPI.ENsetlinkvalue(pBreakPipe.NetworkIndex, LinkProperty.EN_STATUS, 1f);
                                }
                                break;
                            }
                            WaterEngineAPI.ENrunH(out time);
                            WaterEngineAPI.ENnextH(out tstep);
                        } while (tstep > 0);
                        WaterEngineAPI.ENcloseH();
                    }
                }

                bool boExtendRun = false;
                // With ExtendRun on, the fire-flow block below is skipped entirely.
                if (pFFZoneInfo != null && pFFZoneInfo.FireflowOption != null) boExtendRun = pFFZoneInfo.FireflowOption.ExtendRun;

                if (bRunFireFlow && pFFZoneInfo != null && !boExtendRun && pFFZoneInfo.FireflowRecords != null && pFFZoneInfo.FireflowRecords.Count > 0)
                {
                    // Records are keyed by junction asset ID. Junctions are visited in ModelInfo
                    // order, and only those with a record are analysed.
                    Dictionary<string, FireflowRecord> pFFDemandList = pFFZoneInfo.GetFireflowDictionary();
                    if (pFFZoneInfo.FireflowOption == null) pFFZoneInfo.FireflowOption = new FireflowOption();
                    FireflowOption pFireOption = pFFZoneInfo.FireflowOption;
                    bool boFFErrorHappened = false;

                    int iTotalCount = pFFZoneInfo.FireflowRecords.Count;

                    if (this.ProgressStatusInfo != null)
                    {
                        // Progress restarts for this phase, with one unit per fire-flow record.
                        this.ProgressStatusInfo.HighestPercentageReached = 0;
                        this.ProgressStatusInfo.Message = "Computing available flow...";
                        this.ProgressStatusInfo.NumberToCompute = iTotalCount;
                    }

                    // One hydraulic session covers both the available-flow and residual-pressure
                    // phases and is closed at the end of the block. Early returns leave the
                    // project for the finally block to close.
                    ecode = WaterEngineAPI.ENopenH();
                    if (ecode != ErrorCode.Ok)
                    {
                        ShowMsg("Unable to open hydraulic model. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                        return false;
                    }



                    // demandMutp turns base demand into actual demand. It goes through the default
                    // pattern's first multiplier only when residual pressure is requested.
                    // Otherwise the global multiplier is used as is, including in the
                    // available-flow subtraction.
                    float demandMutp = ModelInfo.OptionHydraulic.DemandMultiplier;
                    if (pFireOption.CalResPress)
                    {
                        demandMutp = GetFirstPatternMultiplier(ModelInfo.OptionHydraulic.DefaultDemandPatternId, demandMutp);
                        if (demandMutp == 0) demandMutp = 1;
                    }
                    // Clears earlier results on all records, so junctions skipped below keep no
                    // old values.
                    pFFZoneInfo.ClearFireflowResults();

                    // compute positive pressure
                    int time = 0;
                    bool boUpJunctionNeg = false;
                    SelectionInfo pSelectionInfo = null;
                    HashSet<string> juncIDs = null;
                    HashSet<string> pipeIDs = null;
                    // Pre-check on the unmodified network at the first period. If a checked pipe
                    // already exceeds MaxVelocity, or a checked junction is already below
                    // MinPressure, boUpJunctionNeg is set. Every record's MFFlow then becomes 0
                    // and no refinement runs. A saved selection narrows the pipes and junctions
                    // checked; without one, all pipes are checked, or only junctions that have a
                    // record.
                    if (pFireOption.CalMaxFlow)
                    {
                        if (pFireOption.ApplySelection && !String.IsNullOrEmpty(pFireOption.SavedSelectionID))
                        {
                            // The saved selection gives junction IDs under code 0 and pipe IDs
                            // under code 5. When the selection is not found, both sets stay null
                            // and no filter applies.
                            pSelectionInfo = AssetService.GetInstance().GetSelectionInfo(pFireOption.SavedSelectionID);
                            if (pSelectionInfo != null)
                            {
                                juncIDs = pSelectionInfo.GetAssetIDs(0);
                                pipeIDs = pSelectionInfo.GetAssetIDs(5);
                            }
                        }

                        ecode = WaterEngineAPI.ENinitH(SaveOptions.UnSaved);
                        ecode = WaterEngineAPI.ENrunH(out time);

                        if (pFireOption.ApplyMaxVelocity)
                        {
                            foreach (Pipe pPipe in ModelInfo.Pipes)
                            {
                                if (pipeIDs != null)
                                {
                                    if (!pipeIDs.Contains(pPipe.AssetId)) continue;
                                }
                                ecode = WaterEngineAPI.ENgetlinkvalue(pPipe.NetworkIndex, LinkProperty.EN_VELOCITY, out value);
                                if (value > pFireOption.MaxVelocity)
                                {
                                    boUpJunctionNeg = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            foreach (Junction pJunc in ModelInfo.Junctions)
                            {
                                if (juncIDs != null)
                                {
                                    if (!juncIDs.Contains(pJunc.AssetId)) continue;
                                }
                                else
                                {
                                    if (!pFFDemandList.ContainsKey(pJunc.AssetId)) continue;
                                }

                                ecode = WaterEngineAPI.ENgetnodevalue(pJunc.NetworkIndex, NodeProperty.EN_PRESSURE, out value);
                                if (value < pFireOption.MinPressure)
                                {
                                    boUpJunctionNeg = true;
                                    break;
                                }
                            }
                        }
                    }

                    #region compute max flow
                    // iCount drives progress and counts only junctions with a positive demand. It
                    // is reset for the residual-pressure phase.
                    int iCount = 0;
                    if (pFireOption.CalAvaiFlow)
                    {
                        foreach (Junction pJunction in ModelInfo.Junctions)
                        {
                            if (this.ProgressStatusInfo != null)
                            {
                                // Cancelling sets boFFErrorHappened, so the residual-pressure
                                // phase is skipped.
                                if (this.ProgressStatusInfo.Worker.CancellationPending)
                                {
                                    this.ProgressStatusInfo.Canceled = true;
                                    this.ProgressStatusInfo.WorkEventArgs.Cancel = true;
                                    boFFErrorHappened = true;
                                    break;
                                }
                            }

                            if (!pFFDemandList.ContainsKey(pJunction.AssetId)) continue;
                            FireflowRecord pFFDemand = pFFDemandList[pJunction.AssetId];
                            if (pFFDemand == null) continue;
                            // FireflowDemand is refreshed from Demand, and records with zero or
                            // negative demand are not analysed.
                            pFFDemand.FireflowDemand = pFFDemand.Demand;
                            if (pFFDemand.FireflowDemand > 0f)
                            {
                                if (this.ProgressStatusInfo != null)
                                {
                                    int iCurrentPercentage = 100 * iCount / iTotalCount;
                                    if (iCurrentPercentage > this.ProgressStatusInfo.HighestPercentageReached)
                                    {
                                        this.ProgressStatusInfo.HighestPercentageReached = iCurrentPercentage;
                                        this.ProgressStatusInfo.Worker.ReportProgress(iCurrentPercentage);
                                    }
                                }

                                iCount++;
                                float fDemandPrev = 0f; // junction
                                float fNavPressPrev = 0f;
                                float fDemandLatPrev = 0f;
                                int networkindex = pJunction.NetworkIndex;
                                // With ApplyLateral, the analysis uses the node named as the asset
                                // ID plus "_AQUAHYD" (for example "J12_AQUAHYD") instead of the
                                // junction itself. An index below 1 means no such node, and the
                                // junction is skipped.
                                if (pFireOption.ApplyLateral)
                                {
                                    ecode = WaterEngineAPI.ENgetnodeindex(pJunction.AssetId + "_AQUAHYD", out networkindex);
                                }
                                if (networkindex < 1)
                                    continue;

                                // The same raise-the-elevation step as group fire flow. The
                                // elevation rises by MinPressure in head units and the allowance
                                // is set to 99999, with both values saved for restoring at the end
                                // of this junction.
                                ecode = WaterEngineAPI.ENgetnodevalue(networkindex, NodeProperty.EN_ELEVATION, out fDemandPrev);
                                ecode = WaterEngineAPI.ENgetnodevalue(networkindex, NodeProperty.EN_NEGPRESSALLOW, out fNavPressPrev);
                                ecode = WaterEngineAPI.ENgetnodevalue(networkindex, NodeProperty.EN_BASEDEMAND, out value);
                                fDemandLatPrev = value * demandMutp;

                                float fPressureJunc = (float)(fDemandPrev + pressScale * pFireOption.MinPressure);

                                ecode = WaterEngineAPI.ENsetnodevalue(networkindex, NodeProperty.EN_ELEVATION, fPressureJunc);
                                ecode = WaterEngineAPI.ENsetnodevalue(networkindex, NodeProperty.EN_NEGPRESSALLOW, 99999f);

                                // An initialisation failure returns false at once, with no further
                                // junctions analysed.
                                ecode = WaterEngineAPI.ENinitH(SaveOptions.UnSaved);
                                if (ecode != ErrorCode.Ok)
                                {
                                    ShowMsg("Unable to initialize hydraulic model. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                                    return false;
                                }

                                ecode = WaterEngineAPI.ENrunH(out time);
                                // One-period run. The demand drawn minus the normal demand is the
                                // available flow, rounded to two places and clamped at 0: 1250.456
                                // − 40 gives 1210.46.
                                ecode = WaterEngineAPI.ENgetnodevalue(networkindex, NodeProperty.EN_DEMAND, out value);
                                pFFDemand.FireAvailableFlow = (float)System.Math.Round((double)(value - fDemandLatPrev), 2);
                                if (pFFDemand.FireAvailableFlow < 0) pFFDemand.FireAvailableFlow = 0;

                                // fire safety rating
                                if (value >= pFFDemand.FireflowDemand * pFireOption.Category1)
                                {
                                    // Ratings compare the total demand drawn, not the available
                                    // flow, with FireflowDemand times each category factor in
                                    // turn, and the first one met wins. With factors 1.5, 1.0,
                                    // 0.75 and 0.5 and a demand of 1000, a draw of 1100 misses
                                    // Excellent and rates Good.
                                    pFFDemand.FireSaftyRating = "Excellent";
                                }
                                else if (value >= pFFDemand.FireflowDemand * pFireOption.Category2)
                                {
                                    pFFDemand.FireSaftyRating = "Good";
                                }
                                else if (value >= pFFDemand.FireflowDemand * pFireOption.Category3)
                                {
                                    pFFDemand.FireSaftyRating = "Fair";
                                }
                                else if (value >= pFFDemand.FireflowDemand * pFireOption.Category4)
                                {
                                    pFFDemand.FireSaftyRating = "Poor";
                                }
                                else
                                {
                                    pFFDemand.FireSaftyRating = "High Risk";
                                }

                                // Critical-element search on the state with this junction raised.
                                // When ApplyMaxVelocity is set, it finds the fastest checked pipe;
                                // otherwise the lowest-pressure checked junction other than this
                                // one. Index -1 means none found.
                                int iMMJuncIndex = -1;
                                float pressureMin = 0f;
                                int iMMPipeIndex = -1;
                                float velocityMax = 0f;
                                if (pFireOption.CalMaxFlow)
                                {
                                    if (pFireOption.ApplyMaxVelocity) // pipe
                                    {
                                        foreach (Pipe pPipe in ModelInfo.Pipes)
                                        {
                                            if (pipeIDs != null)
                                            {
                                                if (!pipeIDs.Contains(pPipe.AssetId)) continue;
                                            }

                                            ecode = WaterEngineAPI.ENgetlinkvalue(pPipe.NetworkIndex, LinkProperty.EN_VELOCITY, out value);
                                            // The first candidate always seeds the extreme, and a
                                            // later one replaces it only when strictly higher;
                                            // ties keep the earlier pipe.
                                            if (value <= velocityMax && iMMPipeIndex > 0) continue;
                                            if (iMMPipeIndex < 0)
                                            {
                                                iMMPipeIndex = pPipe.NetworkIndex;
                                                velocityMax = value;
                                            }
                                            else if (value > velocityMax)
                                            {
                                                velocityMax = value;
                                                iMMPipeIndex = pPipe.NetworkIndex;
                                            }
                                        }
                                        // Records the critical pipe's ID and velocity on the
                                        // fire-flow record, and MFFlow starts as the available
                                        // flow.
                                        if (iMMPipeIndex > 0)
                                        {
                                            WaterEngineAPI.ENgetlinkid(iMMPipeIndex, textBuilder);
                                            pFFDemand.CPipe = textBuilder.ToString();
                                            // compute FF
                                            pFFDemand.MFFlow = pFFDemand.FireAvailableFlow;
                                            pFFDemand.MFFlow = (float)Math.Round(pFFDemand.MFFlow ?? 0, 2);
                                            pFFDemand.CVel = (float)Math.Round(velocityMax, 2);
                                        }
                                    }
                                    else // junction
                                    {
                                        foreach (Junction pJunc in ModelInfo.Junctions)
                                        {
                                            if (pJunc.NetworkIndex == pJunction.NetworkIndex) continue;
                                            if (juncIDs != null)
                                            {
                                                if (!juncIDs.Contains(pJunc.AssetId)) continue;
                                            }
                                            else
                                            {
                                                if (!pFFDemandList.ContainsKey(pJunc.AssetId)) continue;
                                            }

                                            ecode = WaterEngineAPI.ENgetnodevalue(pJunc.NetworkIndex, NodeProperty.EN_PRESSURE, out value);
                                            // Same seeding rule for junctions: only a strictly
                                            // lower pressure replaces the current critical
                                            // junction.
                                            if (value >= pressureMin && iMMJuncIndex > 0) continue;
                                            if (iMMJuncIndex < 0)
                                            {
                                                iMMJuncIndex = pJunc.NetworkIndex;
                                                pressureMin = value;
                                            }
                                            else if (value < pressureMin)
                                            {
                                                pressureMin = value;
                                                iMMJuncIndex = pJunc.NetworkIndex;
                                            }
                                        }
                                        // Records the critical junction's ID and pressure on the
                                        // record, and MFFlow again starts as the available flow.
                                        if (iMMJuncIndex > 0)
                                        {
                                            WaterEngineAPI.ENgetnodeid(iMMJuncIndex, textBuilder);
                                            pFFDemand.CJnt = textBuilder.ToString();
                                            // compute FF
                                            pFFDemand.MFFlow = pFFDemand.FireAvailableFlow;
                                            pFFDemand.CPress = (float)Math.Round(pressureMin, 2);
                                        }
                                    }
                                }

                                if (boUpJunctionNeg)
                                {
                                    // A failed pre-check zeroes the record's MFFlow for every
                                    // junction and blocks both refinements below.
                                    pFFDemand.MFFlow = 0;
                                }

                                // Refinement when the critical junction drops below MinPressure.
                                // The raised node's elevation is set from the critical junction's
                                // head, less its pressure surplus in head units. Each pass then
                                // subtracts the new surplus, until the critical pressure is within
                                // 0.5 percent of MinPressure or six passes have run. For example,
                                // with MinPressure 20 and a critical pressure of 18, the node is
                                // lifted by 2 × pressScale.
                                if (iMMJuncIndex > 0 && pressureMin < pFireOption.MinPressure && !boUpJunctionNeg)
                                {
                                    // compute junction's max flow

                                    // dial to meet with min pressure of this junction
                                    float fPressureAtCurNode = 0f;
                                    float value2 = 0f;
                                    WaterEngineAPI.ENgetnodevalue(iMMJuncIndex, NodeProperty.EN_HEAD, out value);
                                    fPressureAtCurNode = value;

                                    WaterEngineAPI.ENgetnodevalue(iMMJuncIndex, NodeProperty.EN_PRESSURE, out value);
                                    value2 = value;

                                    fPressureJunc = (float)(fPressureAtCurNode - ((value2 - pFireOption.MinPressure) * pressScale));
                                    ecode = WaterEngineAPI.ENsetnodevalue(networkindex, NodeProperty.EN_ELEVATION, fPressureJunc);
                                    ecode = WaterEngineAPI.ENsetnodevalue(networkindex, NodeProperty.EN_NEGPRESSALLOW, 99999f);
                                    ecode = WaterEngineAPI.ENinitH(SaveOptions.UnSaved);
                                    ecode = WaterEngineAPI.ENrunH(out time);

                                    float fPressureOffset = 0;
                                    WaterEngineAPI.ENgetnodevalue(iMMJuncIndex, NodeProperty.EN_PRESSURE, out value);
                                    value2 = value;
                                    // fPressureOffset is the relative pressure error at the
                                    // critical junction: 19.8 against 20 gives −0.01, which is
                                    // still outside the 0.005 band.
                                    fPressureOffset = (value2 - pFireOption.MinPressure) / pFireOption.MinPressure;

                                    int iCount2 = 0;
                                    while (System.Math.Abs(fPressureOffset) > 0.005)
                                    {
                                        WaterEngineAPI.ENgetnodevalue(iMMJuncIndex, NodeProperty.EN_PRESSURE, out value);
                                        value2 = value;

                                        fPressureJunc -= (value2 - pFireOption.MinPressure) * pressScale;
                                        WaterEngineAPI.ENsetnodevalue(networkindex, NodeProperty.EN_ELEVATION, fPressureJunc);
                                        ecode = WaterEngineAPI.ENinitH(SaveOptions.UnSaved);
                                        ecode = WaterEngineAPI.ENrunH(out time);
                                        WaterEngineAPI.ENgetnodevalue(iMMJuncIndex, NodeProperty.EN_PRESSURE, out value);
                                        value2 = value;
                                        fPressureOffset = (value2 - pFireOption.MinPressure) / pFireOption.MinPressure;
                                        iCount2 += 1;
                                        if (iCount2 > 5) break;
                                    }
                                    // This result goes to the Junction's MFFlow, not the record's,
                                    // as the demand drawn minus the normal demand, clamped at 0.
                                    ecode = WaterEngineAPI.ENgetnodevalue(networkindex, NodeProperty.EN_DEMAND, out value);
                                    pJunction.MFFlow = (float)Math.Round((value - fDemandLatPrev), 2);
                                    value2 = pJunction.MFFlow ?? 0;
                                    if (value2 < 0) pJunction.MFFlow = 0;
                                }
                                else if (iMMPipeIndex > 0 && velocityMax > pFireOption.MaxVelocity && !boUpJunctionNeg)
                                {
                                    // computing hydraulic grade difference
                                    float fDiameter = 0f;
                                    // Refinement when the critical pipe exceeds MaxVelocity. A
                                    // zero diameter or roughness moves on to the next junction.
                                    ecode = WaterEngineAPI.ENgetlinkvalue(iMMPipeIndex, LinkProperty.EN_DIAMETER, out fDiameter);
                                    if (fDiameter == 0f) continue;

                                    float fRoughness = 0f;
                                    ecode = WaterEngineAPI.ENgetlinkvalue(iMMPipeIndex, LinkProperty.EN_ROUGHNESS, out fRoughness);
                                    if (fRoughness == 0f) continue;

                                    double fFlowAtPipe = 0;
                                    double fFFAtMaxVel = 0;
                                    // Flow at MaxVelocity is V × π × D² / 4. US diameters are in
                                    // inches (÷12 gives feet, so the flow is in CFS); metric ones
                                    // are in mm. For example, 5 ft/s in an 8-inch pipe gives about
                                    // 1.745 CFS, roughly 783 GPM.
                                    if (ModelInfo.OptionHydraulic.FlowUnit < FlowUnit.LPS)
                                    {
                                        fFlowAtPipe = pFireOption.MaxVelocity * 3.14159 * (fDiameter / 12f) * (fDiameter / 12f) / 4d;
                                        fFFAtMaxVel = ModelUtl.FlowUnitConversion(fFlowAtPipe, FlowUnit.CFS, ModelInfo.OptionHydraulic.FlowUnit);
                                    }
                                    else
                                    {
                                        // In metric units the diameter is in mm and is converted
                                        // to metres, giving m³/s. Multiplying by 3600 gives m³/h
                                        // for the CMH conversion.
                                        fFlowAtPipe = pFireOption.MaxVelocity * 3.14159 * (fDiameter / 1000f) * (fDiameter / 1000f) / 4d;
                                        fFFAtMaxVel = ModelUtl.FlowUnitConversion(fFlowAtPipe * 3600d, FlowUnit.CMH, ModelInfo.OptionHydraulic.FlowUnit);
                                    }

                                    float fLength = 0f;
                                    ecode = WaterEngineAPI.ENgetlinkvalue(iMMPipeIndex, LinkProperty.EN_LENGTH, out fLength);
                                    double headLiss = 0;

                                    // The expected head loss at that flow follows the
                                    // Hazen-Williams form: length × (flow ÷ roughness)^1.852 ÷
                                    // diameter^4.871, with diameter in feet or metres. It is the
                                    // target the adjustment loops below compare against.
                                    if (ModelInfo.OptionHydraulic.FlowUnit < FlowUnit.LPS)
                                    {
                                        headLiss = 4.727 * fLength * Math.Pow(fFlowAtPipe / fRoughness, 1.852) / Math.Pow(fDiameter / 12f, 4.871);
                                    }
                                    else
                                    {
                                        headLiss = 4.727 * fLength * Math.Pow(fFlowAtPipe / fRoughness, 1.852) / Math.Pow(fDiameter / 1000f, 4.871);
                                    }

                                    // for opened pipe, we can add a node in front or after the pipe
                                    int iNode1 = -1;
                                    int iNode2 = -1;

                                    // If the critical pipe ends at the analysed node and fewer
                                    // than two pipes meet the junction, the max-velocity flow is
                                    // taken directly as MFFlow. Otherwise the node is set to the
                                    // far end's head minus the expected loss, and the critical
                                    // pipe is closed through its initial status. The elevation is
                                    // then adjusted until the measured head difference is within
                                    // 50 percent of the expected loss, or six passes have run.
                                    ecode = WaterEngineAPI.ENgetlinknodes(iMMPipeIndex, out iNode1, out iNode2);
                                    if (iNode1 == networkindex || iNode2 == networkindex)
                                    {
                                        // Pipes meeting the junction are counted from the
                                        // FromNodeId and ToNodeId in ModelInfo, matched against
                                        // the junction's asset ID.
                                        List<Pipe> pPipeList = ModelInfo.Pipes.Where(p => p.FromNodeId == pJunction.AssetId || p.ToNodeId == pJunction.AssetId).ToList();
                                        if (pPipeList.Count < 2)
                                        {
                                            pJunction.MFFlow = (float)Math.Round(fFFAtMaxVel, 2);
                                        }
                                        else
                                        {
                                            int iJuncIndex = -1;
                                            if (iNode1 == networkindex) iJuncIndex = iNode2; else iJuncIndex = iNode1;
                                            float elevationUpNode = 0;
                                            WaterEngineAPI.ENgetnodevalue(iJuncIndex, NodeProperty.EN_HEAD, out elevationUpNode);
                                            float fPressUpNode = elevationUpNode - (float)headLiss;
                                            WaterEngineAPI.ENsetnodevalue(networkindex, NodeProperty.EN_ELEVATION, fPressUpNode);

                                            float fStatus = 1;
                                            // The pipe's initial status is saved before it is set
                                            // to 0, and it is restored once MFFlow is known.
                                            ecode = WaterEngineAPI.ENgetlinkvalue(iMMPipeIndex, LinkProperty.EN_INITSTATUS, out fStatus);
                                            ecode = WaterEngineAPI.ENsetlinkvalue(iMMPipeIndex, LinkProperty.EN_INITSTATUS, 0);
                                            ecode = WaterEngineAPI.ENinitH(SaveOptions.UnSaved);
                                            ecode = WaterEngineAPI.ENrunH(out time);

                                            float fHyGradDiff = 0;
                                            float value2 = 0f;
                                            WaterEngineAPI.ENgetnodevalue(iJuncIndex, NodeProperty.EN_HEAD, out value2);
                                            fHyGradDiff = value2 - fPressUpNode;
                                            int iCount2 = 0;
                                            while (System.Math.Abs((fHyGradDiff - headLiss) / headLiss) > 0.5)
                                            {
                                                WaterEngineAPI.ENgetnodevalue(iJuncIndex, NodeProperty.EN_HEAD, out value);
                                                value2 = value;

                                                fPressUpNode = value - fHyGradDiff;
                                                WaterEngineAPI.ENsetnodevalue(networkindex, NodeProperty.EN_ELEVATION, fPressUpNode);
                                                ecode = WaterEngineAPI.ENinitH(SaveOptions.UnSaved);
                                                ecode = WaterEngineAPI.ENrunH(out time);

                                                WaterEngineAPI.ENgetnodevalue(iJuncIndex, NodeProperty.EN_HEAD, out value);
                                                value2 = value;

                                                fHyGradDiff = value2 - fPressUpNode;
                                                iCount2 += 1;
                                                if (iCount2 > 5) break;
                                            }

                                            ecode = WaterEngineAPI.ENgetnodevalue(networkindex, NodeProperty.EN_DEMAND, out value);
                                            // MFFlow here adds the demand drawn, the normal demand
                                            // and the max-velocity flow, and a negative total is
                                            // flipped to positive.
                                            pJunction.MFFlow = (float)Math.Round(value + fDemandLatPrev + fFFAtMaxVel, 2);
                                            value2 = pJunction.MFFlow ?? 0;
                                            if (value2 < 0) pJunction.MFFlow = -pJunction.MFFlow;

                                            WaterEngineAPI.ENsetlinkvalue(iMMPipeIndex, LinkProperty.EN_INITSTATUS, fStatus);
                                        }
                                    }
                                    else
                                    {
                                        // Critical pipe elsewhere: its upstream end follows the
                                        // sign of its flow, where non-negative means node1 to
                                        // node2.
                                        int iUpNode = -1;
                                        int iDnNode = -1;
                                        ecode = WaterEngineAPI.ENgetlinkvalue(iMMPipeIndex, LinkProperty.EN_FLOW, out value);
                                        if (value >= 0)
                                        {
                                            iUpNode = iNode1;
                                            iDnNode = iNode2;
                                        }
                                        else
                                        {
                                            iUpNode = iNode2;
                                            iDnNode = iNode1;
                                        }

                                        // fetch up and down node's head
                                        float downElevation = 0;
                                        float upElevation = 0;
                                        float downPress = 0;
                                        float upPress = 0;
                                        WaterEngineAPI.ENgetnodevalue(iUpNode, NodeProperty.EN_HEAD, out upElevation);
                                        WaterEngineAPI.ENgetnodevalue(iDnNode, NodeProperty.EN_HEAD, out downElevation);
                                        // The analysed node starts at the junction's model
                                        // elevation plus the head drop across the pipe. The pipe
                                        // is then closed, and each pass raises the elevation by
                                        // the measured head drop until it is within 50 percent of
                                        // the expected loss or six passes have run.
                                        float pressUp = pJunction.Elevation + (upElevation - downElevation);
                                        WaterEngineAPI.ENsetnodevalue(networkindex, NodeProperty.EN_ELEVATION, pressUp);

                                        // computing up and down pipe required pressure
                                        float fStatus = 1;
                                        ecode = WaterEngineAPI.ENgetlinkvalue(iMMPipeIndex, LinkProperty.EN_INITSTATUS, out fStatus);
                                        ecode = WaterEngineAPI.ENsetlinkvalue(iMMPipeIndex, LinkProperty.EN_INITSTATUS, 0);
                                        ecode = WaterEngineAPI.ENinitH(SaveOptions.UnSaved);
                                        ecode = WaterEngineAPI.ENrunH(out time);

                                        float headLoss = 0;
                                        WaterEngineAPI.ENgetnodevalue(iUpNode, NodeProperty.EN_HEAD, out value);
                                        upPress = value;
                                        WaterEngineAPI.ENgetnodevalue(iDnNode, NodeProperty.EN_HEAD, out value);
                                        downPress = value;
                                        headLoss = upPress - downPress;

                                        int iCount2 = 0;
                                        while (System.Math.Abs((headLoss - headLiss) / headLiss) > 0.5)
                                        {
                                            pressUp += headLoss;
                                            WaterEngineAPI.ENsetnodevalue(networkindex, NodeProperty.EN_ELEVATION, pressUp);
                                            ecode = WaterEngineAPI.ENinitH(SaveOptions.UnSaved);
                                            ecode = WaterEngineAPI.ENrunH(out time);
                                            WaterEngineAPI.ENgetnodevalue(iUpNode, NodeProperty.EN_HEAD, out value);
                                            upPress = value;
                                            WaterEngineAPI.ENgetnodevalue(iDnNode, NodeProperty.EN_HEAD, out value);
                                            downPress = value;
                                            headLoss = upPress - downPress;

                                            iCount2 += 1;
                                            if (iCount2 > 5) break;
                                        }

                                        ecode = WaterEngineAPI.ENgetnodevalue(networkindex, NodeProperty.EN_DEMAND, out value);
                                        // Same MFFlow rule as the adjacent-pipe case, followed by
                                        // restoring the pipe's initial status.
                                        pJunction.MFFlow = (float)Math.Round(value + fDemandLatPrev + fFFAtMaxVel, 2);
                                        float value2 = pJunction.MFFlow ?? 0;
                                        if (value2 < 0) pJunction.MFFlow = -pJunction.MFFlow;

                                        WaterEngineAPI.ENsetlinkvalue(iMMPipeIndex, LinkProperty.EN_INITSTATUS, fStatus);
                                    }

                                    string sCritialNode = "";
                                    float fRes = 0f;
                                    // GetCritialJunction supplies a critical junction and its
                                    // pressure for this junction; they are stored on the Junction
                                    // only when it returns true.
                                    if (GetCritialJunction(pJunction.AssetId, pFFDemandList, ref sCritialNode, ref fRes))
                                    {
                                        pJunction.CJnt = sCritialNode;
                                        pJunction.CPress = (float)Math.Round(fRes, 2);
                                    }
                                }

                                // Restores elevation and allowance, so the next junction and the
                                // residual-pressure phase start from the unmodified node.
                                WaterEngineAPI.ENsetnodevalue(networkindex, NodeProperty.EN_ELEVATION, fDemandPrev);
                                WaterEngineAPI.ENsetnodevalue(networkindex, NodeProperty.EN_NEGPRESSALLOW, fNavPressPrev);
                            }
                        }
                    }
                    #endregion
                    #region compute inverse
                    if (pFireOption.CalResPress && !boFFErrorHappened)
                    {
                        ///////////////////////////////////////////////////////////////////////////////
                        /// compute residual pressure
                        ///////////////////////////////////////////////////////////////////////////////
                        if (this.ProgressStatusInfo != null)
                        {
                            // Runs only when residual pressure is requested and the previous phase
                            // was not cancelled; progress restarts from 0 with the same total.
                            this.ProgressStatusInfo.HighestPercentageReached = 0;
                            this.ProgressStatusInfo.Message = "Computing residual pressure...";
                        }

                        // For each record with a positive demand, the node's base demand is raised
                        // so its first-period demand equals the normal demand plus the fire-flow
                        // demand. The period is solved, the node's pressure is recorded, and the
                        // base demand is put back.
                        iCount = 0;
                        foreach (Junction pJunction in ModelInfo.Junctions)
                        {
                            if (this.ProgressStatusInfo != null)
                            {
                                if (this.ProgressStatusInfo.Worker.CancellationPending)
                                {
                                    this.ProgressStatusInfo.Canceled = true;
                                    this.ProgressStatusInfo.WorkEventArgs.Cancel = true;
                                    boFFErrorHappened = true;
                                    break;
                                }
                            }

                            if (!pFFDemandList.ContainsKey(pJunction.AssetId)) continue;
                            FireflowRecord pFFDemand = pFFDemandList[pJunction.AssetId];
                            if (pFFDemand == null) continue;
                            pFFDemand.FireflowDemand = pFFDemand.Demand;
                            if (pFFDemand.FireflowDemand <= 0f)
                            {
                                continue;
                            }
                            if (this.ProgressStatusInfo != null)
                            {
                                int iCurrentPercentage = 100 * iCount / iTotalCount;
                                if (iCurrentPercentage > this.ProgressStatusInfo.HighestPercentageReached)
                                {
                                    this.ProgressStatusInfo.HighestPercentageReached = iCurrentPercentage;
                                    this.ProgressStatusInfo.Worker.ReportProgress(iCurrentPercentage);
                                }
                            }

                            iCount++;
                            float fPressureJunc = 0f;
                            float basedemand = 0f;
                            int networkindex = pJunction.NetworkIndex;
                            if (pFireOption.ApplyLateral)
                            {
                                ecode = WaterEngineAPI.ENgetnodeindex(pJunction.AssetId + "_AQUAHYD", out networkindex);
                            }
                            if (networkindex < 1)
                                continue;
                            WaterEngineAPI.ENgetnodevalue(networkindex, NodeProperty.EN_BASEDEMAND, out value);
                            basedemand = value;

                            // The multiplier is the first factor of the node's own pattern when it
                            // has one, else demandMutp, with 0 read as 1.
                            WaterEngineAPI.ENgetnodevalue(networkindex, NodeProperty.EN_DEMANDPATTERN, out value);
                            float patmutp = demandMutp;
                            int iPatIndex = (int)value;
                            if (iPatIndex > 0)
                            {
                                patmutp = GetFirstPatternMultiplier(iPatIndex);
                            }
                            if (patmutp == 0) patmutp = 1;
                            // fPressureJunc holds the new base demand. With base 10, fire demand
                            // 1000 and factor 0.8, the base becomes 10 + 1250 = 1260, and 1260 ×
                            // 0.8 = 1008, which is 8 normal plus 1000 fire flow.
                            fPressureJunc = basedemand + pFFDemand.FireflowDemand / patmutp;

                            // to real demand
                            ecode = WaterEngineAPI.ENsetnodevalue(networkindex, NodeProperty.EN_BASEDEMAND, fPressureJunc);
                            ecode = WaterEngineAPI.ENinitH(SaveOptions.UnSaved);
                            if (ecode != ErrorCode.Ok)
                            {
                                ShowMsg("Unable to initialize hydraulic model. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                                return false;
                            }

                            ecode = WaterEngineAPI.ENrunH(out time);

                            ecode = WaterEngineAPI.ENgetnodevalue(networkindex, NodeProperty.EN_PRESSURE, out value);
                            pFFDemand.ResPress = (float)Math.Round(value, 2);

                            // The base demand is restored right after each reading, so every
                            // junction is tested alone.
                            ecode = WaterEngineAPI.ENsetnodevalue(networkindex, NodeProperty.EN_BASEDEMAND, basedemand);
                        }
                    }
                    #endregion
                    // Ends the session shared by both fire-flow phases.
                    WaterEngineAPI.ENcloseH();
                }

                if (bRunSystemCurve)
                {
                    // The system head curve needs OptionSystemCurve, a non-empty pump ID and a
                    // pump with that asset ID. Each failure shows a warning and skips the rest,
                    // and the method still returns true.
                    bool boRunOK = ModelInfo.OptionSystemCurve != null;
                    string sTargetPumpID = "";
                    if (boRunOK)
                    {
                        sTargetPumpID = ModelInfo.OptionSystemCurve.PumpID;
                        if (String.IsNullOrEmpty(sTargetPumpID))
                        {
                            ShowMsg("System Head Curve: the target pump ID is empty. ", MessageCategory.Warning);
                            boRunOK = false;
                        }
                    }
                    int node1 = -1;
                    int node2 = -1;
                    string sPumpCurveID = "";
                    Pump pTargetPump = null;
                    Curve pTargetCurve = null;
                    float fShutoffHeight = 0, fDesignHeight = 0, fMaxHeight = 0, fMaxFlow = 0, fStartSpeed = 0;
                    bool hasSingleCurve = false;
                    if (boRunOK)
                    {
                        pTargetPump = ModelInfo.Pumps.FirstOrDefault(p => p.AssetId == sTargetPumpID);
                        if (pTargetPump == null)
                        {
                            ShowMsg("System Head Curve: could not find pump record.", MessageCategory.Warning);
                            boRunOK = false;
                        }
                        else
                        {
                            // node1 and node2 are the pump's start and end nodes. The curves below
                            // record node2 head minus node1 head at each forced flow.
                            WaterEngineAPI.ENgetlinknodes(pTargetPump.NetworkIndex, out node1, out node2);
                            sPumpCurveID = pTargetPump.PumpCurveId;
                            pTargetCurve = ModelInfo.Curves.FirstOrDefault(p => p.ID == sPumpCurveID);
                            // Without a usable curve, the pump's current flow and absolute head
                            // loss from the engine become the single design point. fStartSpeed
                            // holds that flow.
                            if ((pTargetCurve == null || pTargetCurve.Values.Length < 1))
                            {
                                WaterEngineAPI.ENgetlinkvalue(pTargetPump.NetworkIndex, LinkProperty.EN_FLOW, out value);
                                fStartSpeed = value;
                                WaterEngineAPI.ENgetlinkvalue(pTargetPump.NetworkIndex, LinkProperty.EN_HEADLOSS, out value);
                                fDesignHeight = value;
                                if (fDesignHeight < 0) fDesignHeight = -fDesignHeight;
                                hasSingleCurve = true;
                            }
                        }
                    }

                    if (boRunOK)
                    {
                        // The number of curve points decides the fit. One point uses the
                        // single-point fit, two points are rejected, three go to powercurve, and
                        // more than three are used as given further down.
                        if (hasSingleCurve)
                        {
                            boRunOK = CalculateSinglePointPumpCurve(fStartSpeed, fDesignHeight, out fShutoffHeight, out fMaxHeight, out fMaxFlow);
                        }
                        else if (pTargetCurve.Values.Length == 1)
                        {
                            fStartSpeed = pTargetCurve.Values[0][0];
                            fDesignHeight = pTargetCurve.Values[0][1];

                            boRunOK = CalculateSinglePointPumpCurve(fStartSpeed, fDesignHeight, out fShutoffHeight, out fMaxHeight, out fMaxFlow);
                        }
                        else if (pTargetCurve.Values.Length == 2)
                        {
                            ShowMsg("System Head Curve: the pump curve is invalid.", MessageCategory.Warning);
                            boRunOK = false;
                        }
                        else if (pTargetCurve.Values.Length == 3)
                        {
                            // With three (Q, H) points, the arguments are the three heads followed
                            // by the second and third flows. For (0,200), (500,160), (900,80) this
                            // passes 200, 160, 80, 500, 900, with fStartSpeed 500 and
                            // fDesignHeight 200.
                            fStartSpeed = pTargetCurve.Values[1][0];
                            fDesignHeight = pTargetCurve.Values[0][1];

                            float f1 = pTargetCurve.Values[0][1];
                            float f2 = pTargetCurve.Values[1][1];
                            float f3 = pTargetCurve.Values[1][0];
                            float f4 = pTargetCurve.Values[2][1];
                            float f5 = pTargetCurve.Values[2][0];

                            boRunOK = powercurve(f1, f2, f4, f3, f5, out fShutoffHeight, out fMaxHeight, out fMaxFlow);
                        }
                    }

                    NodeType pTank1Type = NodeType.Reservoir;
                    float fPumpIniSetting = 1;
                    float fNode1ReqHead = 0, fNode1ReqHead2 = 0;
                    if (boRunOK)
                    {
                        // An initially open pump (status 1) is closed so the network is measured
                        // without it, and it is reopened at the end. The end nodes' base demands
                        // are saved for restoring; node1's is read only when it is not a
                        // reservoir, matching the demand edits below.
                        WaterEngineAPI.ENgetlinkvalue(pTargetPump.NetworkIndex, LinkProperty.EN_INITSTATUS, out fPumpIniSetting);
                        if (fPumpIniSetting == 1) WaterEngineAPI.ENsetlinkvalue(pTargetPump.NetworkIndex, LinkProperty.EN_INITSTATUS, 0);

                        WaterEngineAPI.ENgetnodetype(node1, out pTank1Type);
                        if (pTank1Type != NodeType.Reservoir) WaterEngineAPI.ENgetnodevalue(node1, NodeProperty.EN_BASEDEMAND, out fNode1ReqHead);

                        WaterEngineAPI.ENgetnodevalue(node2, NodeProperty.EN_BASEDEMAND, out fNode1ReqHead2);
                        int time = 0;
                        ecode = WaterEngineAPI.ENopenH();
                        if (ecode != ErrorCode.Ok)
                        {
                            ShowMsg("Unable to open hydraulic model. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                            return false;
                        }

                        ecode = WaterEngineAPI.ENinitH(SaveOptions.UnSaved);
                        if (ecode != ErrorCode.Ok)
                        {
                            ShowMsg("Unable to initialize hydraulic model. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                            return false;
                        }

                        // using EPANET Library
                        if (pTargetCurve != null && pTargetCurve.Values != null && pTargetCurve.Values.Length > 3)
                        {
                            // With more than three points, the pump curve is the raw points. The
                            // system curve is sampled at MaxInterval + 1 equal flow steps from 0
                            // to MaxFlow, so MaxFlow 1000 and MaxInterval 4 give 0, 250, 500, 750
                            // and 1000.
                            List<CyneTra.Core.Common.CurvePoint> pCurvePoints = new List<CurvePoint>();
                            List<CyneTra.Core.Common.CurvePoint> pCurvePoints1 = new List<CurvePoint>();
                            for (int j = 0; j < pTargetCurve.Values.Length; j++)
                            {
                                float x = pTargetCurve.Values[j][0];
                                float y = pTargetCurve.Values[j][1];
                                pCurvePoints.Add(new CurvePoint() { X = x, Y = y });
                            }

                            for (int i = 0; i <= ModelInfo.OptionSystemCurve.MaxInterval; i++)
                            {
                                float fDemandJunc = i * ModelInfo.OptionSystemCurve.MaxFlow / ModelInfo.OptionSystemCurve.MaxInterval;
                                float fHeight = 0;

                                // Each step withdraws the flow at node1 (unless it is a reservoir)
                                // and injects it at node2 as a negative demand. It then solves the
                                // period and keeps node2 head minus node1 head only when positive.
                                if (pTank1Type != NodeType.Reservoir) WaterEngineAPI.ENsetbasedemand(node1, 1, fDemandJunc);

                                WaterEngineAPI.ENsetbasedemand(node2, 1, fDemandJunc * -1);

                                ecode = WaterEngineAPI.ENrunH(out time);

                                WaterEngineAPI.ENgetnodevalue(node2, NodeProperty.EN_HEAD, out value);

                                fHeight = value;
                                WaterEngineAPI.ENgetnodevalue(node1, NodeProperty.EN_HEAD, out value);

                                fHeight -= value;
                                
                                if (fHeight > 0)
                                {
                                    pCurvePoints1.Add(new CurvePoint() { X = fDemandJunc, Y = fHeight });
                                }
                            }
                            ModelInfo.OptionSystemCurve.PumpCurve = pCurvePoints;
                            ModelInfo.OptionSystemCurve.SystemCurve = pCurvePoints1;
                        }
                        else
                        {
                            // Otherwise a zero-flow run comes first. If the pump still carries
                            // 0.0001 or more, the message points to pump controls, and the edits
                            // are undone, the session is closed and false is returned.
                            if (pTank1Type != NodeType.Reservoir) WaterEngineAPI.ENsetbasedemand(node1, 1, 0);

                            WaterEngineAPI.ENsetbasedemand(node2, 1, 0);
                            ecode = WaterEngineAPI.ENrunH(out time);

                            float f = 0f;
                            WaterEngineAPI.ENgetlinkvalue(pTargetPump.NetworkIndex, LinkProperty.EN_FLOW, out f);
                            if (Math.Abs(f) >= 0.0001)
                            {
                                ModelInfo.OptionSystemCurve.PumpCurve = null;
                                ModelInfo.OptionSystemCurve.SystemCurve = null;
                                ShowMsg("Could not compute system head curve. Disable all CONTROLS for the pump (simple/logic) and run again.", MessageCategory.Warning);

                                if (pTank1Type != NodeType.Reservoir) WaterEngineAPI.ENsetbasedemand(node1, 1, fNode1ReqHead);
                                
                                WaterEngineAPI.ENsetbasedemand(node2, 1, fNode1ReqHead2);
                                
                                if (fPumpIniSetting == 1) WaterEngineAPI.ENsetlinkvalue(pTargetPump.NetworkIndex, LinkProperty.EN_INITSTATUS, (float)fPumpIniSetting);
                                WaterEngineAPI.ENcloseH();
                                return false;
                            }

                            WaterEngineAPI.ENgetnodevalue(node2, NodeProperty.EN_HEAD, out value);

                            // The zero-flow head difference, when positive, becomes the curve's
                            // first point at X = 0. The loop then starts at the first non-zero
                            // step, and the pump curve comes from the fitted values through
                            // GetPumpCurve.
                            float fHeadLossTank = value;
                            WaterEngineAPI.ENgetnodevalue(node1, NodeProperty.EN_HEAD, out value);

                            fHeadLossTank -= value;
                            List<CyneTra.Core.Common.CurvePoint> pCurvePoints = new List<CurvePoint>();
                            if (fHeadLossTank > 0)
                            {
                                pCurvePoints.Add(new CurvePoint() { X = 0, Y = fHeadLossTank });
                            }

                            for (int i = 1; i <= ModelInfo.OptionSystemCurve.MaxInterval; i++)
                            {
                                float fDemandJunc = i * ModelInfo.OptionSystemCurve.MaxFlow / ModelInfo.OptionSystemCurve.MaxInterval;
                                float fHeight = 0;

                                if (pTank1Type != NodeType.Reservoir )  WaterEngineAPI.ENsetbasedemand(node1, 1, fDemandJunc);

                                WaterEngineAPI.ENsetbasedemand(node2, 1, fDemandJunc * -1f);

                                ecode = WaterEngineAPI.ENrunH(out time);

                                WaterEngineAPI.ENgetnodevalue(node2, NodeProperty.EN_HEAD, out value);

                                fHeight = value;
                                WaterEngineAPI.ENgetnodevalue(node1, NodeProperty.EN_HEAD, out value);

                                fHeight -= value;

                                if (fHeight > 0)
                                {
                                    pCurvePoints.Add(new CurvePoint() { X = fDemandJunc, Y = fHeight });
                                }
                            }
                            ModelInfo.OptionSystemCurve.PumpCurve = GetPumpCurve(fStartSpeed, fShutoffHeight, fMaxHeight, fMaxFlow);
                            ModelInfo.OptionSystemCurve.SystemCurve = pCurvePoints;
                        }
                        
                        // Restores both nodes' base demands and the pump's initial status before
                        // closing the session.
                        if (pTank1Type != NodeType.Reservoir)
                            WaterEngineAPI.ENsetbasedemand(node1, 1, fNode1ReqHead);
                        
                        WaterEngineAPI.ENsetbasedemand(node2, 1, fNode1ReqHead2);
                        if (fPumpIniSetting == 1) WaterEngineAPI.ENsetlinkvalue(pTargetPump.NetworkIndex, LinkProperty.EN_INITSTATUS, (float)fPumpIniSetting);
                        WaterEngineAPI.ENcloseH();
                    }
                }

                if (bRunFileflowCapacityCurve)
                {
                    OptionFireflowCapacityCurve pOptionFireflowCapacityCurve = ModelInfo.OptionFireflowCapacityCurve;
                    // The capacity curve needs the option, a non-empty junction ID and a matching
                    // junction. Failures warn, and the method still returns true.
                    bool boRunOK = pOptionFireflowCapacityCurve != null;
                    string sTargetJunctionID = "";
                    if (boRunOK)
                    {
                        sTargetJunctionID = ModelInfo.OptionFireflowCapacityCurve.JunctionID;
                        if (String.IsNullOrEmpty(sTargetJunctionID))
                        {
                            ShowMsg("Fire Flow Capacity Curve: the target junction ID is empty. ", MessageCategory.Warning);
                            boRunOK = false;
                        }
                    }
                    Junction pTargetJunction = null;
                    if (boRunOK)
                    {
                        pTargetJunction = ModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sTargetJunctionID);
                        if (pTargetJunction == null)
                        {
                            ShowMsg("Fire Flow Capacity Curve: could not find the target junction record.", MessageCategory.Warning);
                            boRunOK = false;
                        }
                    }
                    float reservoirBaseDemand = 0, reservoirMininalHead = 0, reservoirElevation = 0, reservoirInitialHead = 0, flowBeforeBreak = 0, pressureBeforeBreak = 0;
                    if (boRunOK)
                    {
                        // Saves the junction's elevation, negative-pressure allowance, base demand
                        // and demand pattern index into reservoirBaseDemand, reservoirMininalHead,
                        // reservoirInitialHead and reservoirElevation respectively. Later steps
                        // restore from these.
                        WaterEngineAPI.ENgetnodevalue(pTargetJunction.NetworkIndex, NodeProperty.EN_ELEVATION, out reservoirBaseDemand);
                        WaterEngineAPI.ENgetnodevalue(pTargetJunction.NetworkIndex, NodeProperty.EN_NEGPRESSALLOW, out reservoirMininalHead);
                        WaterEngineAPI.ENgetnodevalue(pTargetJunction.NetworkIndex, NodeProperty.EN_BASEDEMAND, out reservoirInitialHead);
                        WaterEngineAPI.ENgetnodevalue(pTargetJunction.NetworkIndex, NodeProperty.EN_DEMANDPATTERN, out reservoirElevation);

                        ecode = WaterEngineAPI.ENopenH();
                        if (ecode != ErrorCode.Ok)
                        {
                            ShowMsg("Unable to open hydraulic model. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                            return false;
                        }

                        ecode = WaterEngineAPI.ENinitH(SaveOptions.UnSaved);
                        if (ecode != ErrorCode.Ok)
                        {
                            ShowMsg("Unable to initialize hydraulic model. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                            return false;
                        }


                        int time = 0;
                        // Baseline run at the first period, where codes above 6 stop the curve.
                        // The junction's demand and pressure are kept. A non-positive baseline
                        // pressure also stops the curve, because every interval target is a
                        // fraction of it.
                        ecode = WaterEngineAPI.ENrunH(out time);
                        if ((int)ecode > 6)
                        {
                            ShowMsg("Unable to run fire flow capacity curve.", MessageCategory.Error, ecode);
                            boRunOK = false;
                        }
                        if (boRunOK)
                        {
                            ecode = WaterEngineAPI.ENgetnodevalue(pTargetJunction.NetworkIndex, NodeProperty.EN_DEMAND, out flowBeforeBreak);
                            ecode = WaterEngineAPI.ENgetnodevalue(pTargetJunction.NetworkIndex, NodeProperty.EN_PRESSURE, out pressureBeforeBreak);
                            if (pressureBeforeBreak <= 0)
                            {
                                ShowMsg("Unable to run fire flow capacity curve due to target junction's nagative pressure.", MessageCategory.Error, ecode);
                                boRunOK = false;
                            }
                        }

                        if (boRunOK)
                        {
                            // Interval method: target pressures step from 0 to the baseline
                            // pressure in intervalNum equal parts, with at least one part. Each
                            // target raises the elevation by that pressure in head units, solves,
                            // and records the demand drawn against the target. For example, a
                            // baseline of 60 with 4 parts gives 0, 15, 30, 45 and 60.
                            if (pOptionFireflowCapacityCurve.IntervalMethod)
                            {
                                List<CyneTra.Core.Common.CurvePoint> fireFlowPressVsPipeBust = new List<CurvePoint>();

                                int intervalNum = pOptionFireflowCapacityCurve.Internals;
                                if (intervalNum <= 1) intervalNum = 1;
                                for (int i = 0; i < intervalNum+1; i++)
                                {
                                    // midFFFlow holds the target pressure for this point, not a
                                    // flow.
                                    float midFFFlow = pressureBeforeBreak * i / intervalNum; 

                                    float midPress = (float)(reservoirBaseDemand + pressScale * midFFFlow);

                                    // set node fire flow base demand
                                    ecode = WaterEngineAPI.ENsetnodevalue(pTargetJunction.NetworkIndex, NodeProperty.EN_ELEVATION, midPress);
                                    ecode = WaterEngineAPI.ENsetnodevalue(pTargetJunction.NetworkIndex, NodeProperty.EN_NEGPRESSALLOW, 99999f);
                                    ecode = WaterEngineAPI.ENopenH();
                                    if (ecode != ErrorCode.Ok)
                                    {
                                        ShowMsg("Unable to open hydraulic model. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                                        return false;
                                    }
                                    ecode = WaterEngineAPI.ENinitH(SaveOptions.UnSaved);
                                    if (ecode != ErrorCode.Ok)
                                    {
                                        ShowMsg("Unable to initialize hydraulic model. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                                        return false;
                                    }

                                    ecode = WaterEngineAPI.ENrunH(out time);

                                    float fireFlow = 0;
                                    ecode = WaterEngineAPI.ENgetnodevalue(pTargetJunction.NetworkIndex, NodeProperty.EN_DEMAND, out fireFlow);
                                    // The last point, at the full baseline pressure, is forced to
                                    // zero flow, which closes the curve on the pressure axis.
                                    if (i == intervalNum) fireFlow = 0;
                                    fireFlowPressVsPipeBust.Add(new CurvePoint() { X = fireFlow, Y = midFFFlow });
                                    // set node base demand back
                                    ecode = WaterEngineAPI.ENsetnodevalue(pTargetJunction.NetworkIndex, NodeProperty.EN_ELEVATION, reservoirBaseDemand);
                                    ecode = WaterEngineAPI.ENsetnodevalue(pTargetJunction.NetworkIndex, NodeProperty.EN_NEGPRESSALLOW, reservoirMininalHead);
                                }
                                pOptionFireflowCapacityCurve.FireflowCapacityCurve = fireFlowPressVsPipeBust;
                            }
                            else
                            {
                                // Increment method: with the allowance at 99999, the demand drawn
                                // gives the upper flow limit, and a non-positive value stops the
                                // curve. The allowance is then restored and the pattern index set
                                // to 0 while the base demand is stepped.
                                List<CyneTra.Core.Common.CurvePoint> fireflowPressureVsReservoirFlow = new List<CurvePoint>();
                                ecode = WaterEngineAPI.ENsetnodevalue(pTargetJunction.NetworkIndex, NodeProperty.EN_NEGPRESSALLOW, 99999f);
                                ecode = WaterEngineAPI.ENopenH();
                                if (ecode != ErrorCode.Ok)
                                {
                                    ShowMsg("Unable to open hydraulic model. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                                    return false;
                                }
                                ecode = WaterEngineAPI.ENinitH(SaveOptions.UnSaved);
                                if (ecode != ErrorCode.Ok)
                                {
                                    ShowMsg("Unable to initialize hydraulic model. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                                    return false;
                                }

                                ecode = WaterEngineAPI.ENrunH(out time);

                                float reservoirFlow = 0;
                                ecode = WaterEngineAPI.ENgetnodevalue(pTargetJunction.NetworkIndex, NodeProperty.EN_DEMAND, out reservoirFlow);
                                if (reservoirFlow <= 0)
                                {
                                    ShowMsg("Unable to run fire flow capacity curve due to target junction's nagative flow.", MessageCategory.Error, ecode);
                                    boRunOK = false;
                                }
                                ecode = WaterEngineAPI.ENsetnodevalue(pTargetJunction.NetworkIndex, NodeProperty.EN_NEGPRESSALLOW, reservoirMininalHead);
                                ecode = WaterEngineAPI.ENsetnodevalue(pTargetJunction.NetworkIndex, NodeProperty.EN_DEMANDPATTERN, 0);
                                if (boRunOK)
                                {
                                    float demandMutp1 = ModelInfo.OptionHydraulic.DemandMultiplier;
                                    demandMutp1 = GetFirstPatternMultiplier(ModelInfo.OptionHydraulic.DefaultDemandPatternId, demandMutp1);
                                    if (demandMutp1 <= 0) demandMutp1 = 1;

                                    float increment = pOptionFireflowCapacityCurve.Increment;
                                    float midFFFlow = 0;

                                    // At most 50 points are taken, with the demand stepping from 0
                                    // by Increment until it reaches the upper flow. For example,
                                    // an upper flow of 1200 and Increment 250 give points at 0,
                                    // 250, 500, 750 and 1000, and 1250 stops the loop.
                                    for (int j = 0; j < 50; j++)
                                    {
                                        if (midFFFlow >= reservoirFlow) break;

                                        ecode = WaterEngineAPI.ENsetnodevalue(pTargetJunction.NetworkIndex, NodeProperty.EN_BASEDEMAND, midFFFlow);

                                        ecode = WaterEngineAPI.ENopenH();
                                        if (ecode != ErrorCode.Ok)
                                        {
                                            ShowMsg("Unable to open hydraulic model. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                                            return false;
                                        }
                                        ecode = WaterEngineAPI.ENinitH(SaveOptions.UnSaved);
                                        if (ecode != ErrorCode.Ok)
                                        {
                                            ShowMsg("Unable to initialize hydraulic model. " + GetRunErrorMessage(ecode), MessageCategory.Error, ecode);
                                            return false;
                                        }
                                        ecode = WaterEngineAPI.ENrunH(out time);

                                        float pressure = 0;
                                        ecode = WaterEngineAPI.ENgetnodevalue(pTargetJunction.NetworkIndex, NodeProperty.EN_PRESSURE, out pressure);

                                        // Each point pairs the base demand set (X) with the
                                        // junction's pressure (Y).
                                        fireflowPressureVsReservoirFlow.Add(new CurvePoint() { X = midFFFlow, Y = pressure });

                                        midFFFlow += increment;
                                    }

                                    // Puts back the allowance, pattern index and base demand saved
                                    // at the start.
                                    ecode = WaterEngineAPI.ENsetnodevalue(pTargetJunction.NetworkIndex, NodeProperty.EN_NEGPRESSALLOW, reservoirMininalHead);
                                    ecode = WaterEngineAPI.ENsetnodevalue(pTargetJunction.NetworkIndex, NodeProperty.EN_DEMANDPATTERN, reservoirElevation);
                                    ecode = WaterEngineAPI.ENsetnodevalue(pTargetJunction.NetworkIndex, NodeProperty.EN_BASEDEMAND, reservoirInitialHead);
                                }
                                // The curve is stored even when empty, replacing any earlier one.
                                pOptionFireflowCapacityCurve.FireflowCapacityCurve = fireflowPressureVsReservoirFlow;
                            }
                        }
                        WaterEngineAPI.ENcloseH();
                    }
                }

                // Reached after all requested steps, including ones that were cancelled or skipped
                // with a warning.
                return true;
            }
            catch(Exception ex)
            {
                // Any exception becomes a warning with its message and a false result.
                ShowMsg(ex.Message, MessageCategory.Warning);
                return false;
            }
            finally
            {
                // Closes the project unless a failure path has already done so.
                if (boEpOpened) WaterEngineAPI.ENclose();
            }
        }


        #endregion
    }
}
