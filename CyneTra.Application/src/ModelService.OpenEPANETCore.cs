/*
 * Opens the water engine on an INP file and, per the flags passed, runs a chain of analyses on
 * that one session: a simulation with optional multi-trace runs, group fire flow, valve or pipe
 * break consequence, available fire flow and residual pressure, a pump system head curve and a
 * fire flow capacity curve. ModelInfo is filled or kept first. The later stages reach engine
 * values through its assets' NetworkIndex, open and close the hydraulic solver themselves, and
 * mostly restore what they change. Results land on model objects, fire flow records or JSON files
 * beside the output. Failures show a message and return false.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using CyneTra.Application.Engine;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;

namespace CyneTra.Application
{
    public partial class ModelService : BaseService, IModelService
    {
        /// <summary>
        /// Each bRun flag enables one stage. Stages run in the order they appear and share the
        /// engine state earlier ones leave behind, so demands set by the Simu FF step stay in
        /// effect for every stage after it. A non-null pValvePipeList switches break consequence
        /// from per-pipe to per-valve closures. progressStatusInfo only feeds the exact-progress
        /// callback; loop progress and cancellation use the ProgressStatusInfo property instead.
        /// Cancellation only leaves the current loop, so the method can still reach later stages
        /// and return true.
        /// </summary>
        private bool OpenEPANETCore(string inpFile, bool bRunModel, bool bRunBreakConsequence,
            bool bRunFireFlow, bool bRunSystemCurve, bool bRunFileflowCapacityCurve, string sOutfile,
            string sBreakSelectionID, bool bReadModelInfo, bool bRunSimuFF, bool bRunGroupFF, List<ValvePipeInfo> pValvePipeList,
            FireflowZoneInfo pFFZoneInfo, ProgressStatusInfo progressStatusInfo, bool useExactProgress)
        {
            // Tracks whether the engine is open so the finally block closes it once. Every path
            // that calls ENclose itself clears the flag first. Other early returns leave it set
            // and rely on the finally block.
            bool bOpen = false;

            try
            {
                //The report file will be the inpfile name with extension changed from .inp to .rpt
                string sRptfile = Path.ChangeExtension(inpFile, ".rpt");                
                // sOutfileNew is the binary output path read back by the model run, group fire
                // flow and break consequence stages, and its folder receives their JSON files.
                // When the caller passes none, it becomes the INP path with an .out extension and
                // the report keeps the default .rpt name.
                string sOutfileNew = sOutfile;
                
                if (string.IsNullOrEmpty(sOutfileNew))
                {
                    sOutfileNew = Path.ChangeExtension(inpFile, ".out");
                }
                else
                {
                    // With an explicit output path, the report follows that path instead of the
                    // INP file. The text ".out" in the path is replaced, so runs\model.out gives
                    // runs\model.rpt.
                    sRptfile = sOutfileNew.Replace(".out", ".rpt");
                }
                
                ErrorCode iRet = ErrorCode.Ok;

                CyneTra.Application.Engine.EngineCallback.ProgressCallbackCancel progressCallback = null;
                // useExactProgress builds a callback around the caller's progressStatusInfo
                // through CreateProgressCallback. Otherwise ProgressRun on this service is used,
                // but only when the ProgressStatusInfo property is set; when it is not, the
                // callback stays null.
                if (useExactProgress)
                {
                    progressCallback = CreateProgressCallback(progressStatusInfo);
                }
                else
                {
                    progressCallback = this.ProgressStatusInfo == null ? null : new CyneTra.Application.Engine.EngineCallback.ProgressCallbackCancel(this.ProgressRun);
                }
                
                // The callback goes to ENopen only when the model is to be run. Every other call
                // opens the engine without one, so reading or post-processing runs report no
                // engine progress.
                if (bRunModel && progressCallback != null)
                {
                    iRet = WaterEngineAPI.ENopen(inpFile, sRptfile, sOutfileNew, progressCallback, 1);
                }
                else
                {
                    iRet = WaterEngineAPI.ENopen(inpFile, sRptfile, sOutfileNew, null, 1);
                }

                // A failed open still writes what the engine logged to the report file. It then
                // closes the engine and opens that report for the user before the message is
                // shown. bOpen stays false, so the finally block does not close the engine again.
                if (iRet != ErrorCode.Ok)
                {
                    WaterEngineAPI.ENreport();
                    WaterEngineAPI.ENclose();
                    bOpen = false;
                    OpenReport(sRptfile);                    
                    ServiceModule.ShowMsg("Unable to read inp file. " + GetRunErrorMessage(iRet), MessageCategory.Critical, iRet);
                    return false;
                }

                bOpen = true;

                // These are scratch values reused by all stages. sbID receives IDs from
                // ENgetnodeid and ENgetlinkid, and fVal receives most single values read through
                // ENgetnodevalue and ENgetlinkvalue. A value read into fVal must be used before
                // the next read overwrites it.
                StringBuilder sbID = new StringBuilder();                                
                float fVal = 0f;
                // node holds the trace node list of the current ModelInfo. It is a comma-separated
                // string when several trace nodes are wanted, and it drives the multi-trace runs
                // in the model stage.
                string node = "";                
                List<string> arTraceNode = null;

                QualType ltype = 0;
                StringBuilder chemName = new StringBuilder(64);
                StringBuilder chemUnits = new StringBuilder(64);
                int tracenode = 0;

                #region
                // Guarantees a ModelInfo to read from. The trace node list is taken from it before
                // the bReadModelInfo branch may replace it, so the list survives a reload.
                if (ModelInfo == null)
                {
                    ModelInfo = new WaterModelInfo();
                }

                if (ModelInfo.OptionQuality != null && ModelInfo.OptionQuality.QualityType == QualType.MultiTrace)
                {
                    node = ModelInfo.OptionQuality.TraceNodeId;
                }

                if (bReadModelInfo)
                {                    
                    // Reloads the model description from the INP and output files and replaces
                    // ModelInfo with it. A null result ends the method with false, and the finally
                    // block then closes the engine.
                    WaterModelInfo pModelInfo = GetEPANETModelInfo(inpFile, sOutfileNew, true, false, false);

                    if (pModelInfo == null)
                    {
                        ServiceModule.ShowMsg("Failed to read digital twin information from the INP file.", MessageCategory.Warning, null);
                        return false;
                    }
                    
                    ModelInfo = pModelInfo;
                }
                else // when model is opened
                {
                    // Without a reload, the existing ModelInfo is kept and
                    // PopulateEPANETNectworkIndex is called with bRunModel. Every later stage
                    // addresses engine objects through each asset's NetworkIndex, so those indexes
                    // have to match the network just opened.
                    PopulateEPANETNectworkIndex(bRunModel);
                }
                
                // Asks the engine which quality analysis the INP file sets up and for the index of
                // its trace node. That index is used below when only one trace node is configured.
                WaterEngineAPI.ENgetqualinfo(out ltype, chemName, chemUnits, out tracenode);

                //For multiple model runs.
                if (ltype == QualType.Trace && !string.IsNullOrEmpty(node))
                {
                    // Splits the stored list at commas. For example, "J1,J2,J3" yields three
                    // entries and turns on the multi-trace runs, while a single "J5" leaves one
                    // entry.
                    arTraceNode = StringHandling.Str2List(node, ",");

                    // With fewer than two trace nodes there is nothing to loop over. The stored
                    // trace node ID is refreshed from the engine's own trace node, but only when
                    // the engine reports one (index above zero).
                    if (arTraceNode == null || arTraceNode.Count < 2)
                    {
                        if (tracenode > 0)
                        {
                            WaterEngineAPI.ENgetnodeid(tracenode, sbID);
                            ModelInfo.OptionQuality.TraceNodeId = sbID.ToString();
                        }
                    }                               
                }
                #endregion


                // Stays true unless a saved hydraulics file is reused; in that case ENsolveH is
                // skipped in the model run.
                bool bRunSolveH = true;
                FlowUnit unit = FlowUnit.GPM;
                PressureUnit prUnit = 0;
                WaterEngineAPI.ENgetflowunits(out unit);
                prUnit = GetPressureUnit();
                float miniPress = 1;
                // miniPress is one unit of the model's pressure unit expressed as water head. It
                // is in feet when the flow unit is ordered before LPS, which the code treats as US
                // units, and in metres otherwise. Multiplying a pressure by it gives the head to
                // add to an elevation. For psi it is about 2.31, so 20 psi becomes about 46.2 ft.
                if (unit < FlowUnit.LPS)
                {
                    miniPress = (float)ModelUtl.PressureUnitConversion(Convert.ToDouble(1), prUnit, PressureUnit.FtH20);
                }
                else
                {                    
                    miniPress = (float)ModelUtl.PressureUnitConversion(Convert.ToDouble(1), prUnit, PressureUnit.M);
                }

                if (bRunModel)
                {
                    #region Run the model
                    // JSON result files of every stage are written into the folder of sOutfileNew.
                    string sFolder = Path.GetDirectoryName(sOutfileNew); // MODEL.OUT in network folder
                    // The FPP result file is deleted before the run, so no copy from an earlier
                    // run remains beside the new output.
                    string sJsonFilename1 = Path.Combine(sFolder, "FPPResults.json");
                    IOUtl.DeleteFile(sJsonFilename1);
                    // Simu FF demands replace the first demand category of matching junctions.
                    // These changes are not undone here, so they stay in the engine for the
                    // hydraulic solve and for every later stage of this session.
                    if (bRunSimuFF)
                    {
                        /*
                            * Apply the Simu FF demand
                            */

                        if (ModelInfo.SimuFFDmds != null && ModelInfo.Junctions != null)
                        {
                            foreach (SimuFFDemand pSimFF in ModelInfo.SimuFFDmds)
                            {
                                // A demand whose AssetId matches no junction is skipped silently.
                                // If asset IDs repeat, the first match wins.
                                Junction pJnt = ModelInfo.Junctions.FirstOrDefault<Junction>(p => p.AssetId == pSimFF.AssetId);
                                if (pJnt == null) 
                                    continue;

                                string sPatternID = pSimFF.Pattern;
                                int iPattern = -1;
                                WaterEngineAPI.ENgetpatternindex(sPatternID, out iPattern);
                                // An unknown pattern only produces a warning. The demand is still
                                // applied, with pattern index 0 instead of a found pattern.
                                if (iPattern <= 0)
                                {
                                    ServiceModule.ShowMsg("Warning: could not find pattern " + sPatternID + ".", MessageCategory.Warning, null);
                                }

                                // Category 1 is the first demand category of the junction, so any
                                // further categories it has keep their values.
                                iRet = WaterEngineAPI.ENsetbasedemand(pJnt.NetworkIndex, 1, pSimFF.Demand);

                                if (iPattern > 0)
                                    iRet = WaterEngineAPI.ENsetdemandpattern(pJnt.NetworkIndex, 1, iPattern);
                                else
                                    iRet = WaterEngineAPI.ENsetdemandpattern(pJnt.NetworkIndex, 1, 0);
                            }
                        }
                    }

                    // When the options ask to use a saved hydraulics file and one exists beside
                    // the INP file with a .hyd extension, the hydraulic solve is skipped. The
                    // quality run below then proceeds without a fresh hydraulic solve.
                    if (ModelInfo.OptionHydraulic.UseOrSaveHydFile == HydFileType.Use)
                    {
                        string sHyd = inpFile.Replace(".inp", ".hyd");
                        if (File.Exists(sHyd)) bRunSolveH = false;
                    }

                    if (bRunSolveH)
                    {
                        // SimulationStatus is set to Successful before the return code is checked
                        // and only downgraded afterwards. A warning other than UnbalancedH
                        // therefore still leaves it Successful.
                        iRet = WaterEngineAPI.ENsolveH();
                        if (ModelInfo != null)
                            ModelInfo.SimulationStatus = SimulationStatus.Successful;

                        if (iRet != ErrorCode.Ok)
                        {
                            // The code treats return codes below 100 as warnings and keeps going.
                            // Codes of 100 and above mark the run Failed, write the report, close
                            // the hydraulic solver and the engine, open the report for the user
                            // and end the method.
                            if ((int)iRet < 100)
                            {
                                ServiceModule.ShowMsg("Hydraulic model ran with warnings. " + GetRunErrorMessage(iRet), MessageCategory.Error, iRet);

                                if (ModelInfo != null && iRet == ErrorCode.UnbalancedH)
                                    ModelInfo.SimulationStatus = SimulationStatus.Warning;
                            }
                            else
                            {
                                if (ModelInfo != null)
                                    ModelInfo.SimulationStatus = SimulationStatus.Failed;

                                WaterEngineAPI.ENreport();
                                WaterEngineAPI.ENcloseH();
                                WaterEngineAPI.ENclose();
                                bOpen = false;
                                OpenReport(sRptfile);
                                ServiceModule.ShowMsg("Unable to run hydraulic model. "+ GetRunErrorMessage(iRet), MessageCategory.Critical, iRet);
                                return false;
                            }
                        }
                    }


                    /*
                     * Multiple model run: solveQ
                     */
                    if (arTraceNode != null && arTraceNode.Count > 1)
                    {
                        // Extra trace nodes are solved first, starting from the second entry, and
                        // each saves its own quality arrays. The first entry is set last, so the
                        // final solve below leaves its results in the main output. With "A,B,C", B
                        // goes to MultiTraceResult1.json, C to MultiTraceResult2.json, and A to
                        // the output file.
                        for (int i = 1; i < arTraceNode.Count; i = i + 1)
                        {
                            // Each pass switches the engine to a trace analysis on that node and
                            // then re-solves quality over the hydraulics already computed.
                            iRet = WaterEngineAPI.ENsetqualtype(QualType.Trace, "", "", arTraceNode[i]);
                            iRet = WaterEngineAPI.ENsolveQ();
                            // A failure here returns false without closing the engine directly.
                            // bOpen is still true, so the finally block closes it.
                            if (iRet != ErrorCode.Ok)
                            {                                
                                ServiceModule.ShowMsg("Unable to solve water quality.", MessageCategory.Critical, iRet);
                                return false;
                            }

                            iRet = WaterEngineAPI.ENreport();
                            if (iRet != ErrorCode.Ok)
                            {                                
                                ServiceModule.ShowMsg("Unable to produce report.", MessageCategory.Critical, iRet);
                                return false;
                            }

                            // save
                            string sTitle = "";
                            float[,] fNodeResults = new float[1, 1];
                            float[,] fLinkResults = new float[1, 1];
                            // Reads the quality results of this pass back from sOutfileNew into
                            // the two arrays, which are passed by reference. If the read fails,
                            // saving is skipped for this pass and the loop continues.
                            bool bGetMlResults = ReadOutputQualityData(sOutfileNew, ref fNodeResults, ref fLinkResults, ref sTitle);

                            if (bGetMlResults)
                            {
                                string sOutfolder = Path.GetDirectoryName(sOutfileNew);
                              
                                // The file is written into the folder of sOutfileNew and numbered
                                // by the entry's position in the trace list.
                                string sMLResults = Path.Combine(sFolder, "MultiTraceResult" + i.ToString() + ".json");

                                MultiTraceResult mltRes = new MultiTraceResult();
                                mltRes.NodeQuality = fNodeResults;
                                mltRes.LinkQuality = fLinkResults;
                                mltRes.SaveData(sMLResults);
                            }
                        }
                        // last model run
                        iRet = WaterEngineAPI.ENsetqualtype(QualType.Trace, "", "", arTraceNode[0]);
                    }

                    // Final quality solve and report for the main run. In the multi-trace case,
                    // this is the pass for the first trace node.
                    iRet = WaterEngineAPI.ENsolveQ();
                    if (iRet != ErrorCode.Ok)
                    {
                        ServiceModule.ShowMsg("Unable to solve water quality.", MessageCategory.Critical, iRet);
                        return false;
                    }

                    iRet = WaterEngineAPI.ENreport();
                    if (iRet != ErrorCode.Ok)
                    {
                        ServiceModule.ShowMsg("Unable to produce report.", MessageCategory.Critical, iRet);
                        return false;
                    }
                    #endregion
                }

                // Group fire flow reads groups of two junctions from GroupFireflowResult.json
                // beside the output. Each group is solved with both junctions drawing the group's
                // demand. The same list is then written back to that file with pressures and
                // available flows filled in.
                if (bRunGroupFF)
                {
                    /*
                         * Read data for group fire flow model. 
                         * Group
                         * Compute
                         * Save
                         */
                    string sFolder = Path.GetDirectoryName(sOutfileNew); // MODEL.OUT in network folder
                    string sGroupJsonFile = Path.Combine(sFolder, "GroupFireflowResult.json");
                    List<GroupFFDemand> pGroupFFDemandList = GroupFFDemand.ReadData(sGroupJsonFile);
                    // A missing or empty group file ends the whole method with false, so the
                    // stages after this one do not run.
                    if (pGroupFFDemandList == null || pGroupFFDemandList.Count < 1)
                    {
                        ServiceModule.ShowMsg("Group Fire Flow: group information is empty.", MessageCategory.Warning, null);
                        return false;
                    }

                    int iNumOfGroup = pGroupFFDemandList.Count;

                    /*
                    * Init progress status
                    */
                    if (ProgressStatusInfo != null)
                    {
                        // NumberToCompute takes the group count. The percentages below are
                        // computed from the loop counter before it is incremented.
                        ProgressStatusInfo.NumberToCompute = iNumOfGroup;
                    }
                    int iLoop = 0;
                    foreach (GroupFFDemand pFFDemand in pGroupFFDemandList)
                    {
                        // Cancellation marks both the status object and the worker's event args,
                        // then leaves the loop. The groups computed so far are still saved below.
                        if (ProgressStatusInfo != null)
                        {
                            /*
                             * Check if it is canceled
                             */
                            if (ProgressStatusInfo.Worker.CancellationPending)
                            {
                                ProgressStatusInfo.Canceled = true;
                                ProgressStatusInfo.WorkEventArgs.Cancel = true;
                                break;
                            }
                        }

                        /*
                        * Progress
                        */
                        if (ProgressStatusInfo != null)
                        {
                            // Progress is computed before the counter moves, so with 4 groups the
                            // values run 0, 25, 50 and 75. A value is reported only when it
                            // exceeds HighestPercentageReached, which keeps progress from going
                            // backwards.
                            int nPercentage = (100 * iLoop) / iNumOfGroup;
                            if (nPercentage > ProgressStatusInfo.HighestPercentageReached)
                            {
                                ProgressStatusInfo.HighestPercentageReached = nPercentage;
                                ProgressStatusInfo.Worker.ReportProgress(nPercentage);
                            }
                        }
                        iLoop = iLoop + 1;

                        // Results are cleared first. A group that is skipped, fails to read back
                        // or never reaches the fire flow step is then saved with nulls rather than
                        // with values loaded from the file.
                        pFFDemand.MinPressure = null;
                        pFFDemand.AvailFF = null;
                        // Both junctions must exist in ModelInfo. A group naming an unknown
                        // junction keeps its null results and is skipped.
                        Junction pJnt1 = ModelInfo.Junctions.FirstOrDefault<Junction>(p => p.AssetId == pFFDemand.AssetId);
                        if (pJnt1 == null)
                            continue;

                        Junction pJnt2 = ModelInfo.Junctions.FirstOrDefault<Junction>(p => p.AssetId == pFFDemand.AssetId2);
                        if (pJnt2 == null)
                            continue;

                        string sPatternID = pFFDemand.Pattern;
                        int iPattern = -1;
                        int iPatternIndex1 = 0, iPatternIndex2 = 0;
                        // The same pattern applies to both junctions. An unknown pattern only
                        // produces a warning, and the demands are applied with pattern index 0.
                        WaterEngineAPI.ENgetpatternindex(sPatternID, out iPattern);
                        if (iPattern <= 0)
                        {
                            ServiceModule.ShowMsg("Warning: could not find pattern " + sPatternID + ".", MessageCategory.Warning, null);
                        }

                        #region Run Hydraulic and Fire Flow
                        /*
                             * Backup
                             */
                        iRet = WaterEngineAPI.ENgetdemandpattern(pJnt1.NetworkIndex, 1, out iPatternIndex1);
                        // The pattern indexes saved here are put back after the run. Base demands
                        // are not saved from the engine; they are restored from the junctions'
                        // BaseDemand in ModelInfo instead.
                        iRet = WaterEngineAPI.ENgetdemandpattern(pJnt2.NetworkIndex, 1, out iPatternIndex2);

                        /*
                        * Apply the Simu FF demand
                        */
                        iRet = WaterEngineAPI.ENsetbasedemand(pJnt1.NetworkIndex, 1, pFFDemand.Demand);
                        // Both junctions get the full group demand on their first category, so the
                        // network supplies twice Demand during this run.
                        if (iPattern > 0)
                            iRet = WaterEngineAPI.ENsetdemandpattern(pJnt1.NetworkIndex, 1, iPattern);
                        else
                            iRet = WaterEngineAPI.ENsetdemandpattern(pJnt1.NetworkIndex, 1, 0); // means none

                        iRet = WaterEngineAPI.ENsetbasedemand(pJnt2.NetworkIndex, 1, pFFDemand.Demand);
                        if (iPattern > 0)
                            iRet = WaterEngineAPI.ENsetdemandpattern(pJnt2.NetworkIndex, 1, iPattern);
                        else
                            iRet = WaterEngineAPI.ENsetdemandpattern(pJnt2.NetworkIndex, 1, 0); // means none

                        // A full simulation with the group demands. Warnings continue, while codes
                        // of 100 and above close the solver and the engine, open the report and
                        // end the method.
                        iRet = WaterEngineAPI.ENsolveH();
                        if (iRet != ErrorCode.Ok)
                        {
                            if ((int)iRet < 100)
                            {
                                ServiceModule.ShowMsg("Hydraulic model ran with warnings. " + GetRunErrorMessage(iRet), MessageCategory.Error, iRet);
                            }
                            else
                            {
                                WaterEngineAPI.ENreport();
                                WaterEngineAPI.ENcloseH();
                                WaterEngineAPI.ENclose();
                                bOpen = false;
                                OpenReport(sRptfile);
                                ServiceModule.ShowMsg("Unable to run hydraulic model. " + GetRunErrorMessage(iRet), MessageCategory.Critical, iRet);
                                return false;
                            }
                        }

                        // The quality solve and report complete the simulation, so this group's
                        // time series can be read back from sOutfileNew below.
                        iRet = WaterEngineAPI.ENsolveQ();
                        if (iRet != ErrorCode.Ok)
                        {
                            ServiceModule.ShowMsg("Unable to solve water quality.", MessageCategory.Critical, iRet);
                            return false;
                        }

                        iRet = WaterEngineAPI.ENreport();
                        if (iRet != ErrorCode.Ok)
                        {
                            ServiceModule.ShowMsg("Unable to produce report.", MessageCategory.Critical, iRet);
                            return false;
                        }
                        #endregion

                        /*
                             * Restore
                             */
                        iRet = WaterEngineAPI.ENsetbasedemand(pJnt1.NetworkIndex, 1, pJnt1.BaseDemand);
                        // Both junctions are restored before the results are read, so the next
                        // group and the later stages start from the model's own demands.
                        iRet = WaterEngineAPI.ENsetdemandpattern(pJnt1.NetworkIndex, 1, iPatternIndex1);

                        iRet = WaterEngineAPI.ENsetbasedemand(pJnt2.NetworkIndex, 1, pJnt2.BaseDemand);
                        iRet = WaterEngineAPI.ENsetdemandpattern(pJnt2.NetworkIndex, 1, iPatternIndex2);

                        #region Read min pressure
                        List<Dictionary<string, float>> dicTimeSeriesDataList1 = new List<Dictionary<string, float>>();
                        string sError1 = "";
                        // Reads each junction's time series from the output just written. A failed
                        // read warns and leaves this group's MinPressure and AvailFF null.
                        if (!GetInstance().ReadOutputTSData(sOutfileNew, 0, pJnt1.NetworkIndex, 0, 0, ref dicTimeSeriesDataList1, ref sError1, "Quality",
                            2, 2, null))
                        {
                            ServiceModule.ShowMsg(sError1, MessageCategory.Warning, null);
                        }
                        else
                        {
                            List<Dictionary<string, float>> dicTimeSeriesDataList2 = new List<Dictionary<string, float>>();
                            if (!GetInstance().ReadOutputTSData(sOutfileNew, 0, pJnt2.NetworkIndex, 0, 0, ref dicTimeSeriesDataList2, ref sError1, "Quality",
                                2, 2, null))
                            {
                                ServiceModule.ShowMsg(sError1, MessageCategory.Warning, null);
                            }
                            else
                            {
                                pFFDemand.Result1 = dicTimeSeriesDataList1;
                                pFFDemand.Result2 = dicTimeSeriesDataList2;

                                // Takes the lowest Pressure over all time steps of each junction.
                                // An entry without a Pressure key, or an empty series, throws, and
                                // the outer catch turns that into a false return.
                                float referPressure1 = dicTimeSeriesDataList1.Min(p => p["Pressure"]);
                                float referPressure2 = dicTimeSeriesDataList2.Min(p => p["Pressure"]);

                                // The lower of the two minima, rounded to one decimal. For
                                // example, minima of 48.7 and 45.26 give 45.3.
                                float minPresssure = Math.Min(referPressure1, referPressure2);
                                pFFDemand.MinPressure = (float)Math.Round(minPresssure, 1);

                                #endregion

                                /*
                                 * Fire Flow
                                 */
                                FireflowOption pOption = ModelInfo.FireflowOption;
                                // Available flow for the group is computed only when the model's
                                // fire flow option asks for it; otherwise only MinPressure is
                                // stored.
                                if (!pOption.CalGroupAvaiFlow)
                                {
                                    continue;
                                }


                                #region Group Fire Flow
                                // Opens a fresh hydraulic session for each group, closed again at
                                // the end of this block. An error here returns false, and the
                                // finally block closes the engine.
                                iRet = WaterEngineAPI.ENopenH();
                                if (iRet != ErrorCode.Ok)
                                {
                                    ServiceModule.ShowMsg("Unable to open hydraulic model. " + GetRunErrorMessage(iRet), MessageCategory.Critical, iRet);
                                    return false;
                                }

                                #region Save data
                                // The multiplier turns base demand into the demand the junction
                                // normally carries. It starts from the global demand multiplier,
                                // is replaced through the default demand pattern, and falls back
                                // to 1 when zero. With base 20 and multiplier 1.5, the normal
                                // demand is 30, which is subtracted from the emitter run below.
                                float fResPattern = ModelInfo.OptionHydraulic.DemandMultiplier;
                                fResPattern = GetFirstPatternMultiplier(ModelInfo.OptionHydraulic.DefaultDemandPatternId, fResPattern);
                                if (fResPattern == 0) fResPattern = 1;

                                float fOldElevation1, fOldEmitter1, fOldElevation2, fOldEmitter2, fOldDemand1, fOldDemand2;
                                fOldElevation1 = 0; fOldEmitter1 = 0; fOldElevation2 = 0; fOldEmitter2 = 0; fOldDemand1 = 0; fOldDemand2 = 0;

                                WaterEngineAPI.ENgetnodevalue(pJnt1.NetworkIndex, NodeProperty.Elevation, out fOldElevation1);
                                WaterEngineAPI.ENgetnodevalue(pJnt1.NetworkIndex, NodeProperty.Emitter, out fOldEmitter1);
                                WaterEngineAPI.ENgetnodevalue(pJnt1.NetworkIndex, NodeProperty.BaseDemand, out fVal);
                                fOldDemand1 = fVal * fResPattern;

                                // Each junction is raised to its elevation plus MinPressure as
                                // head and given a very large emitter coefficient. The emitter
                                // then discharges whatever the network can deliver while the
                                // junction keeps about MinPressure above its real ground. For
                                // example, elevation 100 ft with MinPressure 20 psi gives 100 +
                                // 2.31 × 20 ≈ 146.2 ft.
                                float fReferPressure = (float)(fOldElevation1 + miniPress * pOption.MinPressure);
                                iRet = WaterEngineAPI.ENsetnodevalue(pJnt1.NetworkIndex, NodeProperty.Elevation, fReferPressure);
                                iRet = WaterEngineAPI.ENsetnodevalue(pJnt1.NetworkIndex, NodeProperty.Emitter, 99999);

                                WaterEngineAPI.ENgetnodevalue(pJnt2.NetworkIndex, NodeProperty.Elevation, out fOldElevation2);
                                WaterEngineAPI.ENgetnodevalue(pJnt2.NetworkIndex, NodeProperty.Emitter, out fOldEmitter2);
                                WaterEngineAPI.ENgetnodevalue(pJnt2.NetworkIndex, NodeProperty.BaseDemand, out fVal);
                                fOldDemand2 = fVal * fResPattern;
                                fReferPressure = (float)(fOldElevation2 + miniPress * pOption.MinPressure);
                                iRet = WaterEngineAPI.ENsetnodevalue(pJnt2.NetworkIndex, NodeProperty.Elevation, fReferPressure);
                                iRet = WaterEngineAPI.ENsetnodevalue(pJnt2.NetworkIndex, NodeProperty.Emitter, 99999);

                                #endregion Save data


                                // SaveNone is passed, so nothing from this probing run is saved.
                                // ENrunH is called once without ENnextH, so the demands read below
                                // are for the first time step only.
                                iRet = WaterEngineAPI.ENinitH(SaveOptions.SaveNone);
                                if (iRet != ErrorCode.Ok)
                                {                            
                                    ServiceModule.ShowMsg("Unable to initialize hydraulic model. " + GetRunErrorMessage(iRet), MessageCategory.Critical, iRet);
                                    return false;
                                }

                                int iTstep = 0;

                                bool bFlag = false;
                                iRet = WaterEngineAPI.ENrunH(out iTstep);
                                if (iRet != ErrorCode.Ok)
                                {
                                    bFlag = true;
                                }

                                // Available group flow is what both junctions take beyond their
                                // normal demand, since the demand read back includes the emitter
                                // outflow. Demands of 1450 and 1320 with normal demands 50 and 20
                                // give 1400 + 1300 = 2700. A negative total becomes 0, and the
                                // result is rounded to two decimals.
                                float fAvailFF = 0;
                                iRet = WaterEngineAPI.ENgetnodevalue(pJnt1.NetworkIndex, NodeProperty.Demand, out fVal);
                                fAvailFF = fVal - fOldDemand1;
                                iRet = WaterEngineAPI.ENgetnodevalue(pJnt2.NetworkIndex, NodeProperty.Demand, out fVal);
                                fAvailFF = fAvailFF + fVal - fOldDemand2;

                                if (fAvailFF < 0)
                                    fAvailFF = 0;

                                pFFDemand.AvailFF = (float)(Math.Round((double)fAvailFF, 2));

                                #region restore
                                // Elevations and emitters are put back before the solver is
                                // closed, so the next group and the later stages see the real
                                // network.
                                WaterEngineAPI.ENsetnodevalue(pJnt1.NetworkIndex, NodeProperty.Elevation, fOldElevation1);
                                WaterEngineAPI.ENsetnodevalue(pJnt1.NetworkIndex, NodeProperty.Emitter, fOldEmitter1);
                                WaterEngineAPI.ENsetnodevalue(pJnt2.NetworkIndex, NodeProperty.Elevation, fOldElevation2);
                                WaterEngineAPI.ENsetnodevalue(pJnt2.NetworkIndex, NodeProperty.Emitter, fOldEmitter2);
                                #endregion restore
                                WaterEngineAPI.ENcloseH();

                                #endregion
                            }
                        }
                    }

                    // Saves every group back to the same file, including skipped ones with null
                    // results. This also runs after a cancellation.
                    GroupFFDemand.SaveData(pGroupFFDemandList, sGroupJsonFile);
                }
                #region Break consequence: to compute the breaks

                // group fireflow -> break consequence
                if (bRunBreakConsequence)
                {
                    // Defaults for the break thresholds and per-capita demand, replaced by
                    // OptionBreakConsequence when it is present. A per-capita demand of zero or
                    // less falls back to 200, so the population division below never divides by
                    // zero.
                    float fMinPressure = 20;
                    float fMaxVel = 5;
                    float fMinHeadloss = 10;
                    double fDemand = 200;
                    bool bComputeIdle = false;
                    int iSecondTime = 0;
                    if (ModelInfo.OptionBreakConsequence != null)
                    {
                        fMinPressure = ModelInfo.OptionBreakConsequence.MinPressure;
                        fMaxVel = ModelInfo.OptionBreakConsequence.MaxVelocoty;
                        fMinHeadloss = ModelInfo.OptionBreakConsequence.MinUnitHeadloss;
                        fDemand = ModelInfo.OptionBreakConsequence.DemandPerCapital;
                        if (fDemand <= 0) fDemand = 200;

                        bComputeIdle = ModelInfo.OptionBreakConsequence.ComputeIdle;
                        // iSecondTime is the simulation time, in seconds, at which closures are
                        // evaluated.
                        iSecondTime = ModelUtl.GetSeconds(ModelInfo.OptionBreakConsequence.Time);
                    }

                    /*
                     * Algorithm
                     */
                    if (pValvePipeList != null)
                    {
                        int iNumberOfValve = pValvePipeList.Count;

                        if (iNumberOfValve < 1)
                        {
                            ServiceModule.ShowMsg("Valve data is empty.", MessageCategory.Warning, null);
                            return false;
                        }
                        int iNumberOfNode = ModelInfo.Junctions.Count;
                        int iNumberOfPipe = ModelInfo.Pipes.Count;

                        /*
                        * Init progress status
                        */
                        if (ProgressStatusInfo != null)
                        {
                            if (iNumberOfValve > 0)
                                ProgressStatusInfo.NumberToCompute = iNumberOfValve;
                        }

                        int iTstep = 0;
                        int iNext = 0;

                        // The hydraulic session opened here spans the stepping loop and every
                        // closure, and it is closed after the loop.
                        iRet = WaterEngineAPI.ENopenH();
                        if (iRet != ErrorCode.Ok)
                        {
                            ServiceModule.ShowMsg("Unable to open hydraulic model. " + GetRunErrorMessage(iRet), MessageCategory.Critical, iRet);
                            return false;
                        }

                        iRet = WaterEngineAPI.ENinitH(SaveOptions.SaveNone);
                        if (iRet != ErrorCode.Ok)
                        {
                            ServiceModule.ShowMsg("Unable to initialize hydraulic model. " + GetRunErrorMessage(iRet), MessageCategory.Critical, iRet);
                            return false;
                        }

                        /* 
                        * Backup: Close valve
                       */
                        Dictionary<string, Pipe> dicPipes = ModelInfo.GetPipeDictionary(false);

                        List<ResilienceData> arResilience = new List<ResilienceData>();
                        do
                        {
                            // The loop steps the simulation until the current time plus the next
                            // step reaches iSecondTime. All closures are then evaluated at that
                            // moment and the loop is left. With 3600 s steps and a target of 7200
                            // s, the steps at 0 and 3600 run before evaluation at 7200. If the
                            // simulation ends first, nothing is evaluated and the saved list is
                            // empty.
                            if ((iTstep + iNext >= iSecondTime))
                            {
                                int iPipeIndex = 0;
                                foreach (ValvePipeInfo pValvePipe in pValvePipeList)
                                {
                                    iPipeIndex = iPipeIndex + 1;
                                    if (ProgressStatusInfo != null)
                                    {                                        
                                        if (iNumberOfPipe > 0)
                                        {
                                            /*
                                             * Check if it is canceled
                                             */
                                            if (ProgressStatusInfo.Worker.CancellationPending)
                                            {
                                                ProgressStatusInfo.Canceled = true;
                                                ProgressStatusInfo.WorkEventArgs.Cancel = true;
                                                break;
                                            }
                                            int nPercentage = (100 * iPipeIndex) / iNumberOfPipe;
                                            if (nPercentage > ProgressStatusInfo.HighestPercentageReached)
                                            {
                                                ProgressStatusInfo.HighestPercentageReached = nPercentage;
                                                ProgressStatusInfo.Worker.ReportProgress(nPercentage);
                                            }                                            
                                        }
                                    }

                                    // A valve without closed pipes produces no record.
                                    if (pValvePipe.ClosedPipes == null || pValvePipe.ClosedPipes.Count < 1)
                                    {
                                        continue;
                                    }
                                    float[] fPrevStatus = new float[pValvePipe.ClosedPipes.Count];
                                    bool bSkip = false;
                                    // A valve is skipped, with no record, if any of its pipes is
                                    // unknown, inactive or not initially open. Only closures that
                                    // change the network are evaluated, and reopening the pipes
                                    // afterwards returns them to their starting state.
                                    for (int i = 0; i < pValvePipe.ClosedPipes.Count; i = i + 1)
                                    {
                                        string sPipeID = pValvePipe.ClosedPipes[i];
                                        if (!dicPipes.ContainsKey(sPipeID))
                                        {
                                            bSkip = true;
                                            break;
                                        }
                                        else
                                        {
                                            if (!dicPipes[sPipeID].Active)
                                            {
                                                bSkip = true;
                                                break;
                                            }

                                            WaterEngineAPI.ENgetlinkvalue(dicPipes[sPipeID].NetworkIndex, LinkProperty.InitStatus, out fVal);
                                            if (fVal != 1) // has been closed from steady flow
                                            {
                                                bSkip = true;
                                                break;
                                            }
                                        }                                        
                                    }

                                    if (bSkip) // next pipe                                    
                                        continue;


                                    ResilienceData pRD = new ResilienceData();
                                    pRD.AssetId = pValvePipe.AssetID;

                                    for (int i = 0; i < pValvePipe.ClosedPipes.Count; i = i + 1)
                                    {
                                        string sPipeID = pValvePipe.ClosedPipes[i];
                                        // Closes every listed pipe at once and builds AssociatedID
                                        // as a comma list naming this closure's pipes, for example
                                        // "P1, P2, P3".
                                        iRet = WaterEngineAPI.ENsetlinkvalue(dicPipes[sPipeID].NetworkIndex, LinkProperty.Status, 0);                                        

                                        if (string.IsNullOrEmpty(pRD.AssociatedID))
                                            pRD.AssociatedID = sPipeID;
                                        else
                                            pRD.AssociatedID = pRD.AssociatedID + ", " + sPipeID;
                                    }                            

                                    bool bOverHydraulic = false;
                                    // Re-solves the current time with the pipes closed. The return
                                    // code is stored but does not decide anything below.
                                    iRet = WaterEngineAPI.ENrunH(out iTstep);
                                    if (iRet != ErrorCode.Ok)
                                    {
                                        bOverHydraulic = true;                                        
                                    }

                                    int iLowPressureNode = 0;
                                    double fLowPresDmd = 0;
                                    int iHighVelocityPipe = 0;
                                    int iHighHeadlossPipe = 0;

                                    #region Low Pressure
                                    // A low-pressure node is an active junction below fMinPressure
                                    // that still has positive demand. Its demand is added to
                                    // LowPresDmd.
                                    foreach (Junction pJunction in ModelInfo.Junctions)
                                    {
                                        if (!pJunction.Active)
                                        {
                                            continue;
                                        }

                                        WaterEngineAPI.ENgetnodevalue(pJunction.NetworkIndex, NodeProperty.Pressure, out fVal);

                                        if (fVal < fMinPressure)
                                        {
                                            WaterEngineAPI.ENgetnodevalue(pJunction.NetworkIndex, NodeProperty.Demand, out fVal);

                                            if (fVal > 0)
                                            {
                                                iLowPressureNode += 1;
                                                fLowPresDmd = fLowPresDmd + fVal;
                                            }
                                        }
                                    }
                                    #endregion

                                    #region
                                    // Counts active pipes over the velocity limit. It also counts
                                    // pipes whose headloss per 1000 units of length exceeds
                                    // fMinHeadloss: a headloss of 2.5 over length 200 gives 12.5,
                                    // which counts against the default of 10. Pipes of zero length
                                    // are left out of the headloss count.
                                    foreach (Pipe pPipe in ModelInfo.Pipes)
                                    {
                                        if (!pPipe.Active)
                                        {
                                            continue;
                                        }
                                        WaterEngineAPI.ENgetlinkvalue(pPipe.NetworkIndex, LinkProperty.Velocity, out fVal);
                                        if (fVal > fMaxVel)
                                        {
                                            iHighVelocityPipe += 1;
                                        }
                                        if (pPipe.Length > 0)
                                        {
                                            WaterEngineAPI.ENgetlinkvalue(pPipe.NetworkIndex, LinkProperty.HeadLoss, out fVal);
                                            if (1000 * fVal / pPipe.Length > fMinHeadloss)
                                            {
                                                iHighHeadlossPipe += 1;
                                            }
                                        }
                                    }
                                    #endregion

                                    // Defaults for a closure that disconnects nothing: full
                                    // service and no impacted demand or population. They stay in
                                    // place when the summary call fails.
                                    pRD.ImpactedDmd = 0;
                                    pRD.ImpactedJunctions = 0;
                                    pRD.ImpactedPopulation = 0;
                                    pRD.ServAvail = 100;
                                    pRD.Resilience = 0;

                                    // Forced true, so the engine's disconnection summary is read
                                    // for every closure whatever ENrunH returned.
                                    bOverHydraulic = true;
                                    /*
                                      * Resilience from the engine's disconnection summary
                                      */
                                    if (bOverHydraulic)
                                    {
                                        int nFirstNode = 0;
                                        int nSecondN1 = 0, nSecondN2 = 0;
                                        double fTotalConsumption = 0, fConsConsumption = 0, fAvailConsumption = 0;
                                        double fResilience = 0;

                                        // A return of 0 means the summary is used. The code takes
                                        // the available consumption as impacted demand, the total
                                        // consumption for the service ratio, the difference of the
                                        // two second-node counts as impacted junctions, and the
                                        // resilience value. The other outputs are ignored.
                                        int iSummary = WaterEngineAPI.EXaw_GetDisconnectionSummary(out nFirstNode, out nSecondN1, out nSecondN2,
                                            out fTotalConsumption, out fConsConsumption, out fAvailConsumption, out fResilience);

                                        if (iSummary == 0)
                                        {
                                            if (unit < FlowUnit.LPS)
                                            {
                                                // For US units, the available consumption is taken
                                                // as cubic feet per second and converted to the
                                                // model's unit, then to gallons per day for the
                                                // population. For example, 0.1 cfs is about 44.88
                                                // gpm; times 1440 gives about 64,630 gallons per
                                                // day; divided by 200 per person gives 323.2,
                                                // rounded up to 324.
                                                pRD.ImpactedDmd = ModelUtl.FlowUnitConversion(fAvailConsumption, FlowUnit.CFS, unit);
                                                double fD = ModelUtl.FlowUnitConversion(fAvailConsumption, FlowUnit.CFS, FlowUnit.GPM) * 60 * 24; // gallons per day
                                                pRD.ImpactedPopulation = (int)Math.Ceiling(fD / fDemand);
                                            }
                                            else
                                            {
                                                // For SI units, the value is converted from LPS to
                                                // the model's unit, and the constant produces the
                                                // population numerator. For example, 0.01 ×
                                                // 2446575.5457 ≈ 24,466 per day; divided by 200 per
                                                // person gives 122.3, rounded up to 123.
                                                pRD.ImpactedDmd = ModelUtl.FlowUnitConversion(fAvailConsumption, FlowUnit.LPS, unit);
                                                double fD = fAvailConsumption * 2446575.5457; // cubic feet per second to litres per day
                                                pRD.ImpactedPopulation = (int)Math.Ceiling(fD / fDemand);
                                            }

                                            #region round
                                            pRD.ImpactedDmd = Math.Round(pRD.ImpactedDmd, 2);
                                            #endregion
                                            // Service availability is the share of total
                                            // consumption still supplied, set only when some
                                            // junctions are cut off. For example, available 2 of
                                            // total 40 gives (1 − 2/40) × 100 = 95.
                                            pRD.ImpactedJunctions = nSecondN2 - nSecondN1;
                                            if (pRD.ImpactedJunctions > 0)
                                            {
                                                pRD.ServAvail = Math.Round((1 - (fAvailConsumption / fTotalConsumption)) * 100, 2);
                                            }
                                            pRD.Resilience = Math.Round(fResilience, 2);
                                        }
                                    }

                                    // The percentages below use integer division and truncate: 7
                                    // low-pressure nodes out of 150 junctions give 700 / 150 = 4.
                                    pRD.LowPressureNode = iLowPressureNode;
                                    pRD.LowPresDmd = Math.Round(fLowPresDmd, 2);
                                    pRD.HighVelocityPipe = iHighVelocityPipe;
                                    pRD.HighHeadlossPipe = iHighHeadlossPipe;
                                    pRD.ServiceDisrupted = pRD.ImpactedJunctions > 0;


                                    if (iNumberOfNode > 0)
                                        pRD.PerLowPresNode = 100 * iLowPressureNode / iNumberOfNode;

                                    if (iNumberOfPipe > 0)
                                    {
                                        pRD.PerHighLossPipe = 100 * iHighHeadlossPipe / iNumberOfPipe;
                                        pRD.PerHighVelPipe = 100 * iHighVelocityPipe / iNumberOfPipe;
                                    }
                                    /*
                                      * Find idle facilties for the break
                                      */
                                    pRD.Idle = null;
                                    // Idle facilities are active pumps and valves whose absolute
                                    // flow is under 0.001 after the closure, listed by asset ID.
                                    // Idle stays null when none are found or when idle computation
                                    // is off.
                                    if (bComputeIdle)
                                    {
                                        if (ModelInfo.Pumps != null)
                                        {
                                            foreach (Pump pPump in ModelInfo.Pumps)
                                            {
                                                if (!pPump.Active)
                                                {
                                                    continue;
                                                }

                                                WaterEngineAPI.ENgetlinkvalue(pPump.NetworkIndex, LinkProperty.Flow, out fVal);
                                                if (Math.Abs(fVal) < 0.001)
                                                {
                                                    if (pRD.Idle == null)
                                                        pRD.Idle = new CyneTra.Editor.Water.IdleFacility();

                                                    if (pRD.Idle.P == null)
                                                        pRD.Idle.P = new List<string>();

                                                    pRD.Idle.P.Add(pPump.AssetId);
                                                }
                                            }
                                        }
                                        if (ModelInfo.Valves != null)
                                        {
                                            foreach (Valve pValve in ModelInfo.Valves)
                                            {
                                                if (!pValve.Active)
                                                {
                                                    continue;
                                                }

                                                WaterEngineAPI.ENgetlinkvalue(pValve.NetworkIndex, LinkProperty.Flow, out fVal);
                                                if (Math.Abs(fVal) < 0.001)
                                                {
                                                    if (pRD.Idle == null)
                                                        pRD.Idle = new CyneTra.Editor.Water.IdleFacility();

                                                    if (pRD.Idle.V == null)
                                                        pRD.Idle.V = new List<string>();

                                                    pRD.Idle.V.Add(pValve.AssetId);
                                                }
                                            }
                                        }
                                    }

                                    // Restore the pipe status
                                    for (int i = 0; i < pValvePipe.ClosedPipes.Count; i = i + 1)
                                    {
                                        // Reopens the closed pipes. Status 1 is the right value to
                                        // restore, because the check above admitted only pipes
                                        // whose initial status was open.
                                        string sPipeID = pValvePipe.ClosedPipes[i];
                                        iRet = WaterEngineAPI.ENsetlinkvalue(dicPipes[sPipeID].NetworkIndex, LinkProperty.Status, 1);
                                    }

                                    arResilience.Add(pRD);
                                }
                                // Leaves the stepping loop once the target time has been
                                // evaluated, so closures are analysed at one moment only.
                                break;
                            }
                            // Advances one hydraulic step. When ENnextH returns 0 for the next
                            // step, the simulation has ended and the loop stops.
                            iRet = WaterEngineAPI.ENrunH(out iTstep);
                            iRet = WaterEngineAPI.ENnextH(out iNext);
                        } while (iNext > 0);

                        WaterEngineAPI.ENcloseH();

                        /*
                        * Save
                        */

                        string sFolder = Path.GetDirectoryName(sOutfileNew); // MODEL.OUT in network folder
                        // Writes the valve results beside the output file. A canceled run saves
                        // the records gathered so far.
                        string sJsonFilename = Path.Combine(sFolder, "ValveResilienceResults.json");                        
                        ResilienceData.SaveData(arResilience, sJsonFilename);
                    }
                    else
                    {
                        // Pipe mode. When a saved selection is named and found, only the pipes it
                        // contains are closed; with no selection, every active pipe is processed.
                        SelectionInfo pSelectionInfo = null;
                        if (!string.IsNullOrEmpty(sBreakSelectionID))
                        {
                            pSelectionInfo = AssetService.GetInstance().GetSelectionInfo(sBreakSelectionID);
                        }


                        int iNumberOfNode = ModelInfo.Junctions.Count;
                        int iNumberOfPipe = ModelInfo.Pipes.Count;

                        /*
                        * Init progress status
                        */
                        if (ProgressStatusInfo != null)
                        {
                            // NumberToCompute takes the pipe count, matching the percentages
                            // below.
                            if (iNumberOfPipe > 0)
                                ProgressStatusInfo.NumberToCompute = iNumberOfPipe;
                        }

                        int iTstep = 0;
                        int iNext = 0;

                        iRet = WaterEngineAPI.ENopenH();
                        if (iRet != ErrorCode.Ok)
                        {
                            ServiceModule.ShowMsg("Unable to open hydraulic model. " + GetRunErrorMessage(iRet), MessageCategory.Critical, iRet);
                            return false;
                        }

                        iRet = WaterEngineAPI.ENinitH(SaveOptions.SaveNone);
                        if (iRet != ErrorCode.Ok)
                        {
                            ServiceModule.ShowMsg("Unable to initialize hydraulic model. " + GetRunErrorMessage(iRet), MessageCategory.Critical, iRet);
                            return false;
                        }

                        do
                        {
                            // Uses the same time stepping as the valve branch, so pipes are
                            // evaluated once, at the first moment the run reaches iSecondTime.
                            if ((iTstep + iNext >= iSecondTime))
                            {
                                int iPipeIndex = 0;
                                foreach (Pipe pPipe in ModelInfo.Pipes)
                                {
                                    iPipeIndex = iPipeIndex + 1;
                                    if (ProgressStatusInfo != null)
                                    {
                                        if (iNumberOfPipe > 0)
                                        {
                                            /*
                                             * Check if it is canceled
                                             */
                                            if (ProgressStatusInfo.Worker.CancellationPending)
                                            {
                                                ProgressStatusInfo.Canceled = true;
                                                ProgressStatusInfo.WorkEventArgs.Cancel = true;
                                                break;
                                            }
                                            int nPercentage = (100 * iPipeIndex) / iNumberOfPipe;
                                            if (nPercentage > ProgressStatusInfo.HighestPercentageReached)
                                            {
                                                ProgressStatusInfo.HighestPercentageReached = nPercentage;
                                                ProgressStatusInfo.Worker.ReportProgress(nPercentage);
                                            }
                                        }
                                    }

                                    // Earlier results are cleared for every pipe reached, before
                                    // the Active and selection checks. Pipes not evaluated this
                                    // time therefore keep no old values.
                                    pPipe.ClearResilienceResults();

                                    if (!pPipe.Active)
                                    {
                                        continue;
                                    }

                                    if (pSelectionInfo != null)
                                    {
                                        /*
                                         * Apply selection
                                         */
                                        if (!pSelectionInfo.ContainsAsset((int)WaterAssetType.Pipe, pPipe.AssetId))
                                        {
                                            continue;
                                        }
                                    }

                                    // Only pipes that are open at this moment are evaluated.
                                    // Closing one, solving and reopening it keeps each break
                                    // independent of the others.
                                    WaterEngineAPI.ENgetlinkvalue(pPipe.NetworkIndex, LinkProperty.Status, out fVal);
                                    if (fVal == 1) // open
                                    {
                                        iRet = WaterEngineAPI.ENsetlinkvalue(pPipe.NetworkIndex, LinkProperty.Status, 0);

                                        bool bOverHydraulic = false;
                                        iRet = WaterEngineAPI.ENrunH(out iTstep);
                                        if (iRet != ErrorCode.Ok)
                                        {
                                            bOverHydraulic = true;                                            
                                        }

                                        int iLowPressureNode = 0;
                                        double fLowPresDmd = 0;
                                        int iHighVelocityPipe = 0;
                                        int iHighHeadlossPipe = 0;

                                        #region Low Pressure
                                        foreach (Junction pJunction in ModelInfo.Junctions)
                                        {
                                            if (!pJunction.Active)
                                            {
                                                continue;
                                            }
                                            WaterEngineAPI.ENgetnodevalue(pJunction.NetworkIndex, NodeProperty.Pressure, out fVal);
                                            if (fVal < fMinPressure)
                                            {
                                                WaterEngineAPI.ENgetnodevalue(pJunction.NetworkIndex, NodeProperty.Demand, out fVal);
                                                if (fVal > 0)
                                                {
                                                    iLowPressureNode += 1;
                                                    fLowPresDmd = fLowPresDmd + fVal;
                                                }
                                            }
                                        }
                                        #endregion

                                        #region
                                        foreach (Pipe tempPipe in ModelInfo.Pipes)
                                        {
                                            if (!tempPipe.Active)
                                            {
                                                continue;
                                            }
                                            WaterEngineAPI.ENgetlinkvalue(tempPipe.NetworkIndex, LinkProperty.Velocity, out fVal);
                                            if (fVal > fMaxVel)
                                            {
                                                iHighVelocityPipe += 1;
                                            }
                                            if (tempPipe.Length > 0)
                                            {
                                                WaterEngineAPI.ENgetlinkvalue(tempPipe.NetworkIndex, LinkProperty.HeadLoss, out fVal);
                                                if (1000 * fVal / tempPipe.Length > fMinHeadloss)
                                                {
                                                    iHighHeadlossPipe += 1;
                                                }
                                            }
                                        }
                                        #endregion

                                        // Results are written onto the Pipe itself. The defaults
                                        // mean no disconnection and are kept when the summary call
                                        // fails.
                                        pPipe.ImpactedDmd = 0;
                                        pPipe.ImpactedJunctions = 0;
                                        pPipe.ImpactedPopulation = 0;
                                        pPipe.ServAvail = 100;
                                        pPipe.Resilience = 0;

                                        /*
                                         * Call hydraulic engine
                                         */

                                        bOverHydraulic = true;

                                        // bOverHydraulic was set true just above, so the summary
                                        // is read for every closed pipe.
                                        if (bOverHydraulic)
                                        {
                                            #region Resilience from the engine's disconnection summary
                                            int nFirstNode = 0;
                                            int nSecondN1 = 0, nSecondN2 = 0;
                                            double fTotalConsumption = 0, fConsConsumption = 0, fAvailConsumption = 0;
                                            double fResilience = 0;

                                            int iSummary = WaterEngineAPI.EXaw_GetDisconnectionSummary(out nFirstNode, out nSecondN1, out nSecondN2,
                                                out fTotalConsumption, out fConsConsumption, out fAvailConsumption, out fResilience);

                                            // Same unit handling as the valve branch: US results
                                            // are treated as cubic feet per second, while SI
                                            // results go through LPS for the demand and through
                                            // the constant for the population.
                                            if (iSummary == 0)
                                            {
                                                if (unit < FlowUnit.LPS)
                                                {
                                                    pPipe.ImpactedDmd = ModelUtl.FlowUnitConversion(fAvailConsumption, FlowUnit.CFS, unit);

                                                    double fD = ModelUtl.FlowUnitConversion(fAvailConsumption, FlowUnit.CFS, FlowUnit.GPM) * 60 * 24; // gallons per day

                                                    pPipe.ImpactedPopulation = (int)Math.Ceiling(fD / fDemand);
                                                }
                                                else
                                                {
                                                    pPipe.ImpactedDmd = ModelUtl.FlowUnitConversion(fAvailConsumption, FlowUnit.LPS, unit);

                                                    double fD = fAvailConsumption * 2446575.5457; // cubic feet per second to litres per day
                                                    pPipe.ImpactedPopulation = (int)Math.Ceiling(fD / fDemand);
                                                }

                                                pPipe.ImpactedJunctions = nSecondN2 - nSecondN1;
                                                if (pPipe.ImpactedJunctions > 0)
                                                {
                                                    pPipe.ServAvail = Math.Round((1 - (fAvailConsumption / fTotalConsumption)) * 100, 2);
                                                }
                                                pPipe.Resilience = Math.Round(fResilience, 2);
                                            }
                                            #endregion
                                        }

                                        pPipe.LowPressureNode = iLowPressureNode;
                                        pPipe.LowPresDmd = Math.Round(fLowPresDmd, 2);
                                        pPipe.HighVelocityPipe = iHighVelocityPipe;
                                        pPipe.HighHeadlossPipe = iHighHeadlossPipe;
                                        pPipe.ServiceDisrupted = pPipe.ImpactedJunctions > 0;


                                        // Percentages go through the pipe's setter methods and
                                        // truncate by integer division, as in the valve branch.
                                        if (iNumberOfNode > 0)
                                            pPipe.SetPercentageLowPressureNode( 100 * iLowPressureNode / iNumberOfNode);

                                        if (iNumberOfPipe > 0)
                                        {
                                            pPipe.SetPercentageHighHeadlossPipe(100 * iHighHeadlossPipe / iNumberOfPipe);
                                            pPipe.SetPercentageHighVelocityPipe (100 * iHighVelocityPipe / iNumberOfPipe);
                                        }

                                        /*
                                         * Find idle facilties for the break
                                         */
                                        pPipe.Idle = null;
                                        if (bComputeIdle)
                                        {
                                            if (ModelInfo.Pumps != null)
                                            {
                                                foreach (Pump pPump in ModelInfo.Pumps)
                                                {
                                                    if (!pPump.Active)
                                                    {
                                                        continue;
                                                    }

                                                    WaterEngineAPI.ENgetlinkvalue(pPump.NetworkIndex, LinkProperty.Flow, out fVal);
                                                    if (Math.Abs(fVal) < 0.001)
                                                    {
                                                        if (pPipe.Idle == null)
                                                            pPipe.Idle = new CyneTra.Editor.Water.IdleFacility();

                                                        if (pPipe.Idle.P == null)
                                                            pPipe.Idle.P = new List<string>();

                                                        pPipe.Idle.P.Add(pPump.AssetId);
                                                    }
                                                }
                                            }
                                            if (ModelInfo.Valves != null)
                                            {
                                                foreach (Valve pValve in ModelInfo.Valves)
                                                {
                                                    if (!pValve.Active)
                                                    {
                                                        continue;
                                                    }
                                                    WaterEngineAPI.ENgetlinkvalue(pValve.NetworkIndex, LinkProperty.Flow, out fVal);
                                                    if (Math.Abs(fVal) < 0.001)
                                                    {
                                                        if (pPipe.Idle == null)
                                                            pPipe.Idle = new CyneTra.Editor.Water.IdleFacility();

                                                        if (pPipe.Idle.V == null)
                                                            pPipe.Idle.V = new List<string>();

                                                        pPipe.Idle.V.Add(pValve.AssetId);
                                                    }
                                                }
                                            }
                                        }

                                        // Restore the pipe status
                                        WaterEngineAPI.ENsetlinkvalue(pPipe.NetworkIndex, LinkProperty.Status, 1);
                                    }
                                }
                                // Ends the stepping loop after the single evaluated moment.
                                break;
                            }
                            iRet = WaterEngineAPI.ENrunH(out iTstep);
                            iRet = WaterEngineAPI.ENnextH(out iNext);
                        } while (iNext > 0);

                        // Closes the session. Per-pipe results stay on ModelInfo.Pipes and are not
                        // written to a file here.
                        WaterEngineAPI.ENcloseH();
                    }
                }

                #endregion

                // An extended fire flow run excludes this stage. The stage also needs bRunFireFlow
                // and at least one fire flow record.
                bool bExtendRun = false;
                if (pFFZoneInfo != null && pFFZoneInfo.FireflowOption != null)
                    bExtendRun = pFFZoneInfo.FireflowOption.ExtendRun;

                if (bRunFireFlow && pFFZoneInfo != null && !bExtendRun && pFFZoneInfo.FireflowRecords != null && pFFZoneInfo.FireflowRecords.Count > 0)
                {
                    // Fire flow records keyed by junction asset ID; only junctions with a record
                    // are probed.
                    Dictionary<string, FireflowRecord> dicFFData = pFFZoneInfo.GetFireflowDictionary();
                    if (pFFZoneInfo.FireflowOption == null) 
                        pFFZoneInfo.FireflowOption = new FireflowOption();

                    FireflowOption pOption = pFFZoneInfo.FireflowOption;
                    bool bCanceled = false;
                    int iTotal = pFFZoneInfo.FireflowRecords.Count;
                    if (ProgressStatusInfo != null)
                    {
                        ProgressStatusInfo.HighestPercentageReached = 0;
                        ProgressStatusInfo.Message = "Computing available flow...";
                        ProgressStatusInfo.NumberToCompute = iTotal;
                    }

                    // These codes are to get the hydraulic time step, demand multiplier, etc, to return initial conditions after solveH
                    iRet = WaterEngineAPI.ENopenH();
                    if (iRet != ErrorCode.Ok)
                    {
                        ServiceModule.ShowMsg("Unable to open hydraulic model. " + GetRunErrorMessage(iRet), MessageCategory.Critical, iRet);
                        return false;
                    }

                    // The normal-demand multiplier is the global demand multiplier, replaced
                    // through the default pattern only when residual pressure is requested. It
                    // scales base demand into the normal demand subtracted from available flow,
                    // and it is the default divisor of fire demand in the residual pressure pass.
                    // A zero result falls back to 1.
                    float fMultiplierOfFirstPattern = ModelInfo.OptionHydraulic.DemandMultiplier;
                    if (pOption.CalResPress)
                    {
                        fMultiplierOfFirstPattern = GetFirstPatternMultiplier(ModelInfo.OptionHydraulic.DefaultDemandPatternId, fMultiplierOfFirstPattern);
                        if (fMultiplierOfFirstPattern == 0) fMultiplierOfFirstPattern = 1;
                    }

                    /*
                     * max flow
                     */                    
                    pFFZoneInfo.ClearFireflowResults();

                    int iTstep = 0;
                    bool bExceedLimit = false;
                    SelectionInfo pSelectionInfo = null;
                    HashSet<string> hsJunction = null;
                    HashSet<string> hsPipe = null;
                    // Max-flow mode first solves the network without fire demand and checks the
                    // limits. With ApplyMaxVelocity, any checked pipe over MaxVelocity counts;
                    // otherwise, any checked junction under MinPressure. If the base case already
                    // breaks a limit, bExceedLimit sets MFFlow to 0 for each probed record and
                    // skips the refinements.
                    if (pOption.CalMaxFlow)
                    {
                        // A saved selection narrows the checked junctions and pipes to its assets.
                        // Without one, pipes are not filtered and junctions are limited to those
                        // with fire flow records.
                        if (pOption.ApplySelection && !string.IsNullOrEmpty(pOption.SavedSelectionID))
                        {
                            pSelectionInfo = AssetService.GetInstance().GetSelectionInfo(pOption.SavedSelectionID);
                            if (pSelectionInfo != null)
                            {
                                hsJunction = pSelectionInfo.GetAssetIDs((int)WaterAssetType.Junction);
                                hsPipe = pSelectionInfo.GetAssetIDs((int)WaterAssetType.Pipe);                                        
                            }
                        }

                        // The baseline is the first time step of the unmodified network.
                        iRet = WaterEngineAPI.ENinitH(SaveOptions.SaveNone);
                        iRet = WaterEngineAPI.ENrunH(out iTstep);

                        /*
                         * check the status
                         */                      

                        if (pOption.ApplyMaxVelocity)
                        {
                            foreach (Pipe pPipe in ModelInfo.Pipes)
                            {
                                if (hsPipe != null)
                                {
                                    if (!hsPipe.Contains(pPipe.AssetId))
                                    {
                                        continue;
                                    }
                                }

                                WaterEngineAPI.ENgetlinkvalue(pPipe.NetworkIndex, LinkProperty.Velocity, out fVal);

                                if (fVal > pOption.MaxVelocity)
                                {                                    
                                    bExceedLimit = true;
                                    break;
                                }
                            }
                        }
                        else
                        {
                            #region
                            foreach (Junction pJunction in ModelInfo.Junctions)
                            {
                                if (hsJunction != null)
                                {
                                    if (!hsJunction.Contains(pJunction.AssetId))
                                    {
                                        continue;
                                    }
                                }

                                else
                                {
                                    if (!dicFFData.ContainsKey(pJunction.AssetId))
                                    {
                                        continue;
                                    }
                                }

                                WaterEngineAPI.ENgetnodevalue(pJunction.NetworkIndex, NodeProperty.Pressure, out fVal);

                                if (fVal < pOption.MinPressure)
                                {                                    
                                    bExceedLimit = true;
                                    break;
                                }
                            }
                            #endregion
                        }
                    }

                    /*
                     * available
                     */
                    int iIndex = 0;                    
                    // For each junction with a record and positive demand, the junction alone
                    // becomes the fire node, using the same emitter method as group fire flow. Its
                    // available flow, safety rating and critical junction or pipe are then
                    // computed.
                    if (pOption.CalAvaiFlow)
                    {
                        foreach (Junction junction in ModelInfo.Junctions)
                        {
                            if (ProgressStatusInfo != null)
                            {
                                /*
                                 * Check if it is canceled
                                 */
                                if (ProgressStatusInfo.Worker.CancellationPending)
                                {
                                    ProgressStatusInfo.Canceled = true;
                                    ProgressStatusInfo.WorkEventArgs.Cancel = true;
                                    bCanceled = true;
                                    break;
                                }
                            }
                            if (!dicFFData.ContainsKey(junction.AssetId))
                            {
                                continue;
                            }

                            FireflowRecord pFF = dicFFData[junction.AssetId];
                            if (pFF == null)
                            {
                                continue;
                            }

                            // FireflowDemand is reset from Demand each time. A demand of zero or
                            // less skips the junction without a result.
                            pFF.FireflowDemand = pFF.Demand;
                            if (pFF.FireflowDemand <= 0)
                            {
                                continue;
                            }

                            if (ProgressStatusInfo != null)
                            {
                                // Progress is measured against the record count, counting only
                                // junctions that get this far.
                                int nPercentage = (100 * iIndex) / iTotal;
                                if (nPercentage > ProgressStatusInfo.HighestPercentageReached)
                                {
                                    ProgressStatusInfo.HighestPercentageReached = nPercentage;
                                    ProgressStatusInfo.Worker.ReportProgress(nPercentage);
                                }
                            }
                            iIndex = iIndex + 1;

                            int iNode = 0;//index in the network

                            float fElevation = 0;
                            float fEmitter = 0;
                            float fBaseDemand = 0;
                            float fFireflowDemand = 0;

                            iNode = junction.NetworkIndex;
                            // With laterals applied, the fire is modelled at the node named by the
                            // asset ID plus "_AQUAHYD" rather than at the junction itself. If the
                            // lookup leaves an index below 1, the junction is skipped.
                            if (pOption.ApplyLateral)
                            {
                                WaterEngineAPI.ENgetnodeindex(junction.AssetId + "_AQUAHYD", out iNode);
                            }

                            if (iNode < 1)
                            {
                                continue;
                            }

                            //backup
                            WaterEngineAPI.ENgetnodevalue(iNode, NodeProperty.Elevation, out fElevation);
                            WaterEngineAPI.ENgetnodevalue(iNode, NodeProperty.Emitter, out fEmitter);

                            WaterEngineAPI.ENgetnodevalue(iNode, NodeProperty.BaseDemand, out fBaseDemand);
                            fFireflowDemand = fBaseDemand * fMultiplierOfFirstPattern;

                            // Same emitter setup as group fire flow: the elevation is raised by
                            // MinPressure as head and given a very large coefficient, so the node
                            // draws what the network can supply at that pressure.
                            float fReferPressure = (float)(fElevation + miniPress * pOption.MinPressure);
                            iRet = WaterEngineAPI.ENsetnodevalue(iNode, NodeProperty.Elevation, fReferPressure);
                            iRet = WaterEngineAPI.ENsetnodevalue(iNode, NodeProperty.Emitter, 99999);

                            // Each junction re-initialises the solver and solves only the first
                            // time step, without saving hydraulics.
                            iRet = WaterEngineAPI.ENinitH(SaveOptions.SaveNone);
                            if (iRet != ErrorCode.Ok)
                            {                                
                                ServiceModule.ShowMsg("Unable to initialize hydraulic model. " + GetRunErrorMessage(iRet), MessageCategory.Critical, iRet);
                                return false;
                            }
                            
                            bool bFlag = false;
                            iRet = WaterEngineAPI.ENrunH(out iTstep);
                            if (iRet != ErrorCode.Ok)
                            {
                                bFlag = true;
                            }
                            
                            // Available flow is the probed demand minus the normal demand, rounded
                            // and floored at 0. For example, a demand of 1850 with base 25 and
                            // multiplier 1.2 gives 1850 − 30 = 1820.
                            iRet = WaterEngineAPI.ENgetnodevalue(iNode, NodeProperty.Demand, out fVal);
                            pFF.FireAvailableFlow = (float)(Math.Round((double)(fVal - fFireflowDemand), 2));
                            if (pFF.FireAvailableFlow < 0) pFF.FireAvailableFlow = 0;

                            #region Safety Level
                            // The rating compares the full probed demand, not the available flow,
                            // with FireflowDemand times each category factor in turn; the first
                            // factor met wins. With FireflowDemand 1000 and factors 1.5, 1.0, 0.75
                            // and 0.5, a demand of 1850 rates Excellent and 600 rates Poor.
                            if (fVal >= pFF.FireflowDemand * pOption.Category1)
                            {
                                pFF.FireSaftyRating = "Excellent";
                            }
                            else if (fVal >= pFF.FireflowDemand * pOption.Category2)
                            {
                                pFF.FireSaftyRating = "Good";
                            }
                            else if (fVal >= pFF.FireflowDemand * pOption.Category3)
                            {
                                pFF.FireSaftyRating = "Fair";
                            }
                            else if (fVal >= pFF.FireflowDemand * pOption.Category4)
                            {
                                pFF.FireSaftyRating = "Poor";
                            }
                            else
                            {
                                pFF.FireSaftyRating = "High Risk";
                            }

                            #endregion

                            // The critical junction and pipe searches use -1 for not found. At
                            // most one of them runs, depending on ApplyMaxVelocity.
                            string cPipe = "";
                            int nNICJunction = -1;
                            float minCritPress = 0;

                            string cjunction = "";
                            int nNICPipe = -1;
                            float nMaxCritVel = 0;

                            if (pOption.CalMaxFlow)
                            {
                                if (pOption.ApplyMaxVelocity)
                                {
                                    // Finds the checked pipe with the highest velocity under fire
                                    // conditions. Once a pipe is found, any pipe at or below the
                                    // current maximum is skipped, so ties keep the earlier pipe.
                                    foreach (Pipe pPipe in ModelInfo.Pipes)
                                    {
                                        if (hsPipe != null)
                                        {
                                            if (!hsPipe.Contains(pPipe.AssetId))
                                            {
                                                continue;
                                            }
                                        }

                                        WaterEngineAPI.ENgetlinkvalue(pPipe.NetworkIndex, LinkProperty.Velocity, out fVal);
                                        if (fVal <= nMaxCritVel && nNICPipe > 0)
                                        {
                                            continue;
                                        }

                                        if (nNICJunction < 0)
                                        {
                                            nNICPipe = pPipe.NetworkIndex;
                                            nMaxCritVel = fVal;
                                        }
                                        else if (fVal > nMaxCritVel)
                                        {
                                            nMaxCritVel = fVal;
                                            nNICPipe = pPipe.NetworkIndex;
                                        }
                                    }

                                    // Critical pipe results go onto the fire flow record, with
                                    // MFFlow starting as the available flow.
                                    if (nNICPipe > 0)
                                    {
                                        WaterEngineAPI.ENgetlinkid(nNICPipe, sbID);
                                        pFF.CPipe = sbID.ToString();                                        

                                        pFF.MFFlow = pFF.FireAvailableFlow;
                                        pFF.MFFlow = (float)(Math.Round((double)(pFF.MFFlow ?? 0), 2));

                                        pFF.CVel = (float)Math.Round((double)nMaxCritVel, 2);
                                    }
                                }
                                else
                                {
                                    #region
                                    // Finds the lowest-pressure junction other than the fire
                                    // junction, among the selection or else among the junctions
                                    // with records. Ties keep the earlier junction.
                                    foreach (Junction pJunction in ModelInfo.Junctions)
                                    {
                                        if (pJunction.NetworkIndex == junction.NetworkIndex)
                                        {
                                            continue;
                                        }
                                        if (hsJunction != null)
                                        {
                                            if (!hsJunction.Contains(pJunction.AssetId))
                                            {
                                                continue;
                                            }
                                        }
                                        else
                                        {
                                            if (!dicFFData.ContainsKey(pJunction.AssetId))
                                            {
                                                continue;
                                            }
                                        }
                                        WaterEngineAPI.ENgetnodevalue(pJunction.NetworkIndex, NodeProperty.Pressure, out fVal);
                                        if (fVal >= minCritPress && nNICJunction > 0)
                                        {
                                            continue;
                                        }

                                        if (nNICJunction < 0)
                                        {
                                            nNICJunction = pJunction.NetworkIndex;
                                            minCritPress = fVal;
                                        }
                                        else if (fVal < minCritPress)
                                        {
                                            minCritPress = fVal;
                                            nNICJunction = pJunction.NetworkIndex;
                                        }
                                    }
                                    #endregion

                                    // Critical junction results go onto the record, with MFFlow
                                    // again starting as the available flow.
                                    if (nNICJunction > 0)
                                    {
                                        WaterEngineAPI.ENgetnodeid(nNICJunction, sbID);
                                        pFF.CJnt = sbID.ToString();
                                        pFF.MFFlow = pFF.FireAvailableFlow;
                                        pFF.CPress = (float)Math.Round((double)minCritPress, 2);
                                    }
                                }
                            }
                            /*
                            * MAX_FLOW for Critical junction (for max flow)
                            */
                            if (bExceedLimit)
                            {
                                pFF.MFFlow = 0;
                            }                            


                            /*
                             * If we cannot run extended period, solveH returns errors. 
                             */
                            if ((nNICJunction > 0) && (minCritPress < pOption.MinPressure) && !bExceedLimit)
                            {
                                #region critical pressure
                                WaterEngineAPI.ENgetnodevalue(nNICJunction, NodeProperty.Head, out fVal);
                                float fA = fVal;
                                WaterEngineAPI.ENgetnodevalue(nNICJunction, NodeProperty.Pressure, out fVal);
                                float fB = fVal;
                                float fP = (float)(fA - (fB - pOption.MinPressure) * miniPress); // Pressure->Elevation since the parameter below is set as elevation                                                                                        

                                iRet = WaterEngineAPI.ENsetnodevalue(iNode, NodeProperty.Elevation, fP);
                                iRet = WaterEngineAPI.ENsetnodevalue(iNode, NodeProperty.Emitter, 99999);

                                iRet = WaterEngineAPI.ENinitH(SaveOptions.SaveNone);
                                
                                iRet = WaterEngineAPI.ENrunH(out iTstep);

                                float fNew = 0;
                                WaterEngineAPI.ENgetnodevalue(nNICJunction, NodeProperty.Pressure, out fVal);
                                fNew = (fVal - pOption.MinPressure) / pOption.MinPressure;

                                int iIter = 0;
                                // Each pass shifts the elevation by the remaining pressure error
                                // as head and re-solves. It stops when the critical pressure is
                                // within 0.5% of MinPressure or after six passes. At 19.5 psi
                                // against 20 the error is 2.5%, so the elevation rises by about
                                // 0.5 × 2.31 ≈ 1.16 ft.
                                while (Math.Abs(fNew) > 0.005)//0.5%
                                {
                                    WaterEngineAPI.ENgetnodevalue(nNICJunction, NodeProperty.Pressure, out fVal);
                                    fP -= (fVal - pOption.MinPressure) * miniPress;
                                    WaterEngineAPI.ENsetnodevalue(iNode, NodeProperty.Elevation, fP);

                                    iRet = WaterEngineAPI.ENinitH(SaveOptions.SaveNone);
                                   
                                    iRet = WaterEngineAPI.ENrunH(out iTstep);

                                    WaterEngineAPI.ENgetnodevalue(nNICJunction, NodeProperty.Pressure, out fVal);
                                    fNew = (fVal - pOption.MinPressure) / pOption.MinPressure;

                                    iIter = iIter + 1;
                                    if (iIter > 5)
                                    {
                                        break;
                                    }
                                }
                                
                                // Max flow is the resulting demand minus the normal demand,
                                // floored at 0. It is written to the Junction object, not to the
                                // fire flow record.
                                WaterEngineAPI.ENgetnodevalue(iNode, NodeProperty.Demand, out fVal);
                                junction.MFFlow = (float)Math.Round((double)(fVal - fFireflowDemand), 2);
                                if (junction.MFFlow.GetValueOrDefault() < 0 && junction.MFFlow.HasValue)
                                    junction.MFFlow = 0;
                                #endregion
                            }
                            #region Calcuate Critical velocity, Critical pipe
                            else if ((nNICPipe > 0) && (nMaxCritVel > pOption.MaxVelocity) && !bExceedLimit)
                            {
                                float fDiameter = 0;
                                WaterEngineAPI.ENgetlinkvalue(nNICPipe, LinkProperty.Diameter, out fDiameter);
                                if (fDiameter == 0)
                                {
                                    continue;
                                }

                                float fRoughness = 0;
                                WaterEngineAPI.ENgetlinkvalue(nNICPipe, LinkProperty.Roughness, out fRoughness);
                                if (fRoughness == 0)
                                {
                                    continue;
                                }

                                // Flow through the critical pipe at the maximum velocity
                                double fQmax = 0;
                                double fQVmax = 0;
                                // Qmax = MaxVelocity × π × D² / 4, with D in feet or metres. An 8
                                // inch pipe at 5 ft/s gives about 1.745 cfs, roughly 783 gpm. A
                                // 200 mm pipe at 1.5 m/s gives 0.0471 m³/s, or 169.6 m³/h, before
                                // conversion to the model's flow unit.
                                if (ModelInfo.OptionHydraulic.FlowUnit < FlowUnit.LPS)
                                {
                                    fQmax = pOption.MaxVelocity * 3.14159 * (fDiameter / 12f) * (fDiameter / 12f) / 4d;
                                    fQVmax = ModelUtl.FlowUnitConversion(fQmax, FlowUnit.CFS, ModelInfo.OptionHydraulic.FlowUnit);
                                }
                                else
                                {
                                    fQmax = pOption.MaxVelocity * 3.14159 * (fDiameter / 1000f) * (fDiameter / 1000f) / 4d;
                                    fQVmax = ModelUtl.FlowUnitConversion(fQmax * 3600d, FlowUnit.CMH, ModelInfo.OptionHydraulic.FlowUnit);
                                }

                                // Hazen-Williams headloss of the critical pipe at that flow
                                float fLength = 0;
                                // The target headloss is 4.727 × L × (Q / C)^1.852 / D^4.871, with
                                // Qmax and D in the units chosen above and C the pipe's roughness.
                                // It is the value the iterations below try to reach.
                                WaterEngineAPI.ENgetlinkvalue(nNICPipe, LinkProperty.Length, out fLength);
                                double fQHeadloss = 0;
                                if (ModelInfo.OptionHydraulic.FlowUnit < FlowUnit.LPS)
                                {
                                    fQHeadloss = 4.727 * fLength * Math.Pow(fQmax / fRoughness, 1.852) / Math.Pow((double)(fDiameter / 12f), 4.871);
                                }
                                else
                                {
                                    fQHeadloss = 4.727 * fLength * Math.Pow(fQmax / fRoughness, 1.852) / Math.Pow((double)(fDiameter / 1000f), 4.871);
                                }

                                int nPipeStart = -1, nPipeEnd = -1;

                                WaterEngineAPI.ENgetlinknodes(nNICPipe, out nPipeStart, out nPipeEnd);
                                // The method depends on whether the critical pipe touches the fire
                                // node. Connectivity for the dead-end test comes from ModelInfo
                                // pipes that name the junction's asset ID.
                                if (nPipeStart == iNode || nPipeEnd == iNode) 
                                {
                                    // A fire node with fewer than two connected pipes is a dead
                                    // end, and its max flow is simply the pipe's flow at
                                    // MaxVelocity.
                                    List<Pipe> lPipeConnected = ModelInfo.Pipes.Where(p => p.FromNodeId == junction.AssetId || p.ToNodeId == junction.AssetId).ToList();
                                    if (lPipeConnected.Count < 2)
                                    {
                                        junction.MFFlow = (float)Math.Round(fQVmax, 2);
                                    }
                                    else
                                    {
                                        // Otherwise, the far end of the critical pipe is the
                                        // downstream node, and the fire node's elevation is set to
                                        // that node's head minus the target headloss. The critical
                                        // pipe is closed through its initial status, so the
                                        // closure applies when ENinitH reinitialises the solver.
                                        int nDownNode = -1;
                                        if (nPipeStart == iNode)
                                            nDownNode = nPipeEnd;
                                        else
                                            nDownNode = nPipeStart;

                                        float fDownNodeHead = 0;
                                        WaterEngineAPI.ENgetnodevalue(nDownNode, NodeProperty.Head, out fDownNodeHead);

                                        float fNewHead = fDownNodeHead - (float)fQHeadloss;

                                        WaterEngineAPI.ENsetnodevalue(iNode, NodeProperty.Elevation, fNewHead);
                                        float fLinkStatus = 1;

                                        iRet = WaterEngineAPI.ENgetlinkvalue(nNICPipe, LinkProperty.InitStatus, out fLinkStatus);
                                        iRet = WaterEngineAPI.ENsetlinkvalue(nNICPipe, LinkProperty.InitStatus, 0); //Closed

                                        iRet = WaterEngineAPI.ENinitH(SaveOptions.SaveNone);
                                        
                                        iRet = WaterEngineAPI.ENrunH(out iTstep);

                                        float fNewHeadLoss = 0;
                                        WaterEngineAPI.ENgetnodevalue(nDownNode, NodeProperty.Head, out fVal);
                                        fNewHeadLoss = fVal - fNewHead;

                                        int nLoop = 0;
                                        // Repeats while the observed head difference is more than
                                        // 50% off the target, with at most six re-solves. For
                                        // example, a target of 10 accepts any value from 5 to 15.
                                        while (Math.Abs((fNewHeadLoss - fQHeadloss) / fQHeadloss) > 0.5)//50%
                                        {
                                            WaterEngineAPI.ENgetnodevalue(nDownNode, NodeProperty.Head, out fVal);
                                            fNewHead = fVal - fNewHeadLoss;
                                                
                                            WaterEngineAPI.ENsetnodevalue(iNode, NodeProperty.Elevation, fNewHead);

                                            iRet = WaterEngineAPI.ENinitH(SaveOptions.SaveNone);
                                           
                                            iRet = WaterEngineAPI.ENrunH(out iTstep);

                                            WaterEngineAPI.ENgetnodevalue(nDownNode, NodeProperty.Head, out fVal);
                                            fNewHeadLoss = fVal - fNewHead;

                                            nLoop = nLoop + 1;
                                            if (nLoop > 5)
                                            {
                                                break;
                                            }
                                        }

                                        /* Finish. Now we get the MFflow*/
                                        WaterEngineAPI.ENgetnodevalue(iNode, NodeProperty.Demand, out fVal);

                                        // MFFlow is the sum of the probed demand, the normal
                                        // demand and the velocity-limited flow, made positive if
                                        // the sum is negative. The pipe's initial status is
                                        // restored afterwards.
                                        junction.MFFlow = (float)Math.Round(fVal + fFireflowDemand + fQVmax, 2);
                                        if (junction.MFFlow.GetValueOrDefault() < 0 && junction.MFFlow.HasValue)
                                            junction.MFFlow = -junction.MFFlow;

                                        iRet = WaterEngineAPI.ENsetlinkvalue(nNICPipe, LinkProperty.InitStatus, fLinkStatus);
                                    }
                                }
                                else
                                {
                                    // When the critical pipe is elsewhere, its upstream end
                                    // follows the sign of its flow. The fire node's elevation
                                    // starts at the junction's ModelInfo elevation plus the head
                                    // drop across that pipe, and the pipe is closed as in the
                                    // connected case.
                                    int nUpNode = -1;
                                    int nDownNode = -1;
                                    iRet = WaterEngineAPI.ENgetlinkvalue(nNICPipe, LinkProperty.Flow, out fVal);
                                    if (fVal >= 0)
                                    {
                                        nUpNode = nPipeStart;
                                        nDownNode = nPipeEnd;
                                    }
                                    else
                                    {
                                        nUpNode = nPipeEnd;
                                        nDownNode = nPipeStart;
                                    }

                                    float fStatHead1 = 0;
                                    float fStatHead2 = 0;
                                    WaterEngineAPI.ENgetnodevalue(nUpNode, NodeProperty.Head, out fStatHead1);
                                    WaterEngineAPI.ENgetnodevalue(nDownNode, NodeProperty.Head, out fStatHead2);

                                    float fStatAdjust = junction.Elevation + (fStatHead1 - fStatHead2);

                                    WaterEngineAPI.ENsetnodevalue(iNode, NodeProperty.Elevation, fStatAdjust);                                    
                                    float fLinkStatus = 1;

                                    iRet = WaterEngineAPI.ENgetlinkvalue(nNICPipe, LinkProperty.InitStatus, out fLinkStatus);
                                    iRet = WaterEngineAPI.ENsetlinkvalue(nNICPipe, LinkProperty.InitStatus, 0); //Closed

                                    iRet = WaterEngineAPI.ENinitH(SaveOptions.SaveNone);
                                    
                                    iRet = WaterEngineAPI.ENrunH(out iTstep);

                                    float fNewHeadLoss = 0;
                                    WaterEngineAPI.ENgetnodevalue(nUpNode, NodeProperty.Head, out fStatHead1);
                                    WaterEngineAPI.ENgetnodevalue(nDownNode, NodeProperty.Head, out fStatHead2);
                                    
                                    fNewHeadLoss = fStatHead1 - fStatHead2;
                                    int nLoop = 0;
                                    // Each pass raises the elevation by the observed head
                                    // difference and re-solves. It stops within 50% of the target
                                    // headloss or after six passes.
                                    while (Math.Abs((fNewHeadLoss - fQHeadloss) / fQHeadloss) > 0.5)//50%                                            
                                    {
                                        fStatAdjust += fNewHeadLoss;
                                            
                                        WaterEngineAPI.ENsetnodevalue(iNode, NodeProperty.Elevation, fStatAdjust);

                                        iRet = WaterEngineAPI.ENinitH(SaveOptions.SaveNone);
                                        
                                        iRet = WaterEngineAPI.ENrunH(out iTstep);

                                        WaterEngineAPI.ENgetnodevalue(nUpNode, NodeProperty.Head, out fStatHead1);
                                        WaterEngineAPI.ENgetnodevalue(nDownNode, NodeProperty.Head, out fStatHead2);
                                        fNewHeadLoss = fStatHead1 - fStatHead2;

                                        nLoop = nLoop + 1;
                                        if (nLoop > 5)
                                        {
                                            break;
                                        }
                                    }

                                    /*Finish. Now calculate the flow*/
                                    WaterEngineAPI.ENgetnodevalue(iNode, NodeProperty.Demand, out fVal);
                                    // Uses the same MFFlow rule as the connected case, and the
                                    // pipe's initial status is restored afterwards.
                                    junction.MFFlow = (float)Math.Round(fVal + fFireflowDemand + fQVmax, 2);
                                    if (junction.MFFlow.GetValueOrDefault() < 0 && junction.MFFlow.HasValue)
                                        junction.MFFlow = -junction.MFFlow;

                                    /*Restore stuffs. */
                                    iRet = WaterEngineAPI.ENsetlinkvalue(nNICPipe, LinkProperty.InitStatus, fLinkStatus);
                                }

                                string sCriticalVelNodeID = "";
                                float fCriticalPress = 0;

                                // The critical junction for this case comes from
                                // GetCritialJunction over the fire flow records. When one is
                                // found, it is stored on the Junction object.
                                if (GetCritialJunction(junction.AssetId, dicFFData, ref sCriticalVelNodeID, ref fCriticalPress))
                                {
                                    junction.CJnt = sCriticalVelNodeID;
                                    junction.CPress = (float)Math.Round((double)fCriticalPress, 2);
                                }
                            }
                            #endregion

                            /*
                             * Restore
                             */
                            WaterEngineAPI.ENsetnodevalue(iNode, NodeProperty.Elevation, fElevation);
                            WaterEngineAPI.ENsetnodevalue(iNode, NodeProperty.Emitter, fEmitter);
                        }
                    }

                    #region Residual pressure
                    /*
                     * Residual pressure
                     */
                    if (pOption.CalResPress && !bCanceled)
                    {
                        if (ProgressStatusInfo != null)
                        {
                            ProgressStatusInfo.HighestPercentageReached = 0;
                            ProgressStatusInfo.Message = "Computing residual pressure...";
                        }
                        bool bIndexing = false;
                        iIndex = 0;
                        foreach (Junction pJunction in ModelInfo.Junctions)
                        {
                            if (ProgressStatusInfo != null)
                            {
                                /*
                                 * Check if it is canceled
                                 */
                                if (ProgressStatusInfo.Worker.CancellationPending)
                                {
                                    ProgressStatusInfo.Canceled = true;
                                    ProgressStatusInfo.WorkEventArgs.Cancel = true;
                                    bCanceled = true;
                                    break;
                                }
                            }
                            if (!dicFFData.ContainsKey(pJunction.AssetId))
                            {
                                continue;
                            }
                            FireflowRecord pFF = dicFFData[pJunction.AssetId];
                            if (pFF == null)
                            {
                                continue;
                            }
                            pFF.FireflowDemand = pFF.Demand;
                            if (pFF.FireflowDemand <= 0)
                            {
                                continue;
                            }

                            /*
                            * Progress
                            */
                            if (ProgressStatusInfo != null)
                            {
                                int nPercentage = (100 * iIndex) / iTotal;
                                if (nPercentage > ProgressStatusInfo.HighestPercentageReached)
                                {
                                    ProgressStatusInfo.HighestPercentageReached = nPercentage;
                                    ProgressStatusInfo.Worker.ReportProgress(nPercentage);
                                }
                            }
                            iIndex = iIndex + 1;

                            int iNode = pJunction.NetworkIndex;
                            if (pOption.ApplyLateral)
                            {
                                WaterEngineAPI.ENgetnodeindex(pJunction.AssetId + "_AQUAHYD", out iNode);
                            }

                            if (iNode < 1)
                            {
                                continue;
                            }
                            float fBaseDemand = 0;
                            WaterEngineAPI.ENgetnodevalue(iNode, NodeProperty.BaseDemand, out fBaseDemand);

                            // The node's own demand pattern, read as a float and cast to an index,
                            // chooses the multiplier. With no pattern the default multiplier is
                            // kept, and a zero multiplier falls back to 1.
                            iRet = WaterEngineAPI.ENgetnodevalue(iNode, NodeProperty.PatternIndex, out fVal);

                            /*
                            * demand multiplier
                            */
                            float fFireMultiPattern = fMultiplierOfFirstPattern;
                            int nPattern = (int)fVal;
                            if (nPattern > 0)
                            {
                                fFireMultiPattern = GetFirstPatternMultiplier(nPattern);
                            }
                            if (fFireMultiPattern == 0)
                            {
                                fFireMultiPattern = 1;
                            }

                            // Fire demand is divided by the multiplier so that, once the engine
                            // applies it, the node carries normal plus fire demand. Base 20,
                            // multiplier 1.25 and fire demand 1000 give 20 + 800 = 820, and 820 ×
                            // 1.25 = 1025 = 25 + 1000. This fire demand comes from the Junction
                            // object, while the skip test above uses the record's value.
                            float fNewBaseDemand = fBaseDemand + pJunction.FireflowDemand / fFireMultiPattern;
                            iRet = WaterEngineAPI.ENsetnodevalue(iNode, NodeProperty.BaseDemand, fNewBaseDemand);

                            iRet = WaterEngineAPI.ENinitH(SaveOptions.SaveNone);
                            if (iRet != ErrorCode.Ok)
                            {                                
                                ServiceModule.ShowMsg("Unable to initialize hydraulic model. " + GetRunErrorMessage(iRet), MessageCategory.Critical, iRet);
                                return false;
                            }

                            iRet = WaterEngineAPI.ENrunH(out iTstep);

                            // Reads the pressure for the first time step, then restores the base
                            // demand for the next junction.
                            iRet = WaterEngineAPI.ENgetnodevalue(iNode, NodeProperty.Pressure, out fVal);
                            pFF.ResPress = (float)Math.Round((double)fVal, 2);                                

                            /*
                            * Restore
                            */
                            iRet = WaterEngineAPI.ENsetnodevalue(iNode, NodeProperty.BaseDemand, fBaseDemand);
                        }
                    }
                    #endregion

                    // Closes the session opened for available flow, which both passes used.
                    WaterEngineAPI.ENcloseH();
                }


                #region System Curve
                // System head curve. With the target pump closed, a flow is withdrawn at its
                // suction node and injected at its discharge node. The head difference between the
                // two nodes is the head the pump would have to add at that flow.
                if (bRunSystemCurve)
                {
                    // Stops quietly when the options are missing, and with a warning when no pump
                    // ID is set or no such pump exists. bOkay gates everything after this point.
                    bool bOkay = ModelInfo.OptionSystemCurve != null;

                    string sTargetPumpID = "";
                    if (bOkay)
                    {
                        sTargetPumpID = ModelInfo.OptionSystemCurve.PumpID;
                        if (string.IsNullOrEmpty(sTargetPumpID))
                        {
                            ServiceModule.ShowMsg("System Head Curve: the target pump ID is empty. ", MessageCategory.Warning, null);
                            bOkay = false;
                        }
                    }

                    int nFromNode = -1, nToNode = -1;                    
                    string sPumpCurveID = "";
                    Pump pTargetPump = null;
                    Curve pPumpCurve = null;
                    float X1 = 0, Y1 = 0, X2 = 0, Y2 = 0, H0 = 0;                    

                    bool noCurve = false;
                    if (bOkay)
                    {
                        pTargetPump = ModelInfo.Pumps.FirstOrDefault<Pump>(p => p.AssetId == sTargetPumpID);
                        if (pTargetPump == null)
                        {
                            ServiceModule.ShowMsg("System Head Curve: could not find pump record.", MessageCategory.Warning, null);
                            bOkay = false;
                        }
                        else
                        {
                            WaterEngineAPI.ENgetlinknodes(pTargetPump.NetworkIndex, out nFromNode, out nToNode);

                            /*
                             * Pump curve
                             */
                            sPumpCurveID = pTargetPump.PumpCurveId;
                            pPumpCurve = ModelInfo.Curves.FirstOrDefault<Curve>(p => p.ID == sPumpCurveID);

                            // Without a usable curve, the pump's present state becomes the single
                            // design point: Y2 takes its flow and X2 its absolute headloss.
                            if (pPumpCurve == null || pPumpCurve.Values.Length < 1)
                            {                                
                                WaterEngineAPI.ENgetlinkvalue(pTargetPump.NetworkIndex, LinkProperty.Flow, out fVal);
                                Y2 = fVal;
                               
                                WaterEngineAPI.ENgetlinkvalue(pTargetPump.NetworkIndex, LinkProperty.HeadLoss, out fVal); // its normally a negative number                                

                                X2 = fVal;
                                if (X2 < 0) X2 = -X2;

                                noCurve = true;
                            }
                        }
                    }

                    if (bOkay)
                    {
                        // The curve handling follows the point count. None or one point goes
                        // through CalculateSinglePointPumpCurve, two points are rejected, three go
                        // through powercurve, and more than three are used point by point below.
                        if (noCurve)
                        {
                            bOkay = CalculateSinglePointPumpCurve(Y2, X2, out X1, out Y1, out H0);
                        }
                        else if (pPumpCurve.Values.Length == 1)
                        {
                            // A single point is read as flow from the first column and head from
                            // the second.
                            Y2 = pPumpCurve.Values[0][0];
                            X2 = pPumpCurve.Values[0][1];

                            bOkay = CalculateSinglePointPumpCurve(Y2, X2, out X1, out Y1, out H0);
                        }
                        else if (pPumpCurve.Values.Length == 2)
                        {
                            ServiceModule.ShowMsg("System Head Curve: the pump curve is invalid.", MessageCategory.Warning, null);
                            bOkay = false;
                        }
                        else if (pPumpCurve.Values.Length == 3)
                        {
                            Y2 = pPumpCurve.Values[1][0];
                            X2 = pPumpCurve.Values[0][1];

                            float X0 = pPumpCurve.Values[0][1];
                            float X01 = pPumpCurve.Values[1][1];
                            float Y0 = pPumpCurve.Values[1][0];

                            float Y1_1 = pPumpCurve.Values[2][1];
                            float X1_1 = pPumpCurve.Values[2][0];

                            bOkay = powercurve(X0, X01, Y1_1, Y0, X1_1, out X1, out Y1, out H0);
                        }
                    }

                    /*Calculation*/
                    NodeType nSuctionType = NodeType.Reservoir;
                    float nFinalStatus = 1f;
                    float nSuctionBaseDemand = 0, nDischargeBaseDemand = 0;
                    
                    if (bOkay)
                    {
                        // An open pump is closed through its initial status so it adds no head
                        // while flows are forced. It is reopened at the end only if it started
                        // open.
                        WaterEngineAPI.ENgetlinkvalue(pTargetPump.NetworkIndex, LinkProperty.InitStatus, out nFinalStatus);
                        if (nFinalStatus == 1) iRet = WaterEngineAPI.ENsetlinkvalue(pTargetPump.NetworkIndex, LinkProperty.InitStatus, 0);

                        // A reservoir suction node has no demand to set, so only other node types
                        // take the suction withdrawal and have their base demand backed up.
                        WaterEngineAPI.ENgetnodetype(nFromNode, out nSuctionType);

                        if (nSuctionType != NodeType.Reservoir)
                            WaterEngineAPI.ENgetnodevalue(nFromNode, NodeProperty.BaseDemand, out nSuctionBaseDemand);                       

                        WaterEngineAPI.ENgetnodevalue(nToNode, NodeProperty.BaseDemand, out nDischargeBaseDemand);
                       
                        int nTstep = 0;
                        int nNext = 0;

                        iRet = WaterEngineAPI.ENopenH();
                        if (iRet != ErrorCode.Ok)
                        {
                            ServiceModule.ShowMsg("Unable to open hydraulic model. " + GetRunErrorMessage(iRet), MessageCategory.Critical, iRet);
                            return false;
                        }

                        iRet = WaterEngineAPI.ENinitH(SaveOptions.SaveNone);
                        if (iRet != ErrorCode.Ok)
                        {
                            ServiceModule.ShowMsg("Unable to initialize hydraulic model. " + GetRunErrorMessage(iRet), MessageCategory.Critical, iRet);
                            return false;
                        }

                        // With more than three points, the pump curve is returned as given. The
                        // system curve comes from solving at flows 0, MaxFlow/MaxInterval and so
                        // on up to MaxFlow. For example, MaxFlow 1000 and MaxInterval 10 give 11
                        // solves at steps of 100.
                        if (pPumpCurve != null && pPumpCurve.Values != null && pPumpCurve.Values.Length > 3)
                        {
                            List<CurvePoint> lPoint1 = new List<CurvePoint>();
                            List<CurvePoint> lPoint2 = new List<CurvePoint>();

                            for (int i = 0; i < pPumpCurve.Values.Length; i = i + 1)
                            {
                                X1 = pPumpCurve.Values[i][0];
                                Y1 = pPumpCurve.Values[i][1];

                                lPoint1.Add(new CurvePoint { X = X1, Y = Y1 });
                            }

                            for (int i = 0; i <= ModelInfo.OptionSystemCurve.MaxInterval; i = i + 1)
                            {
                                float fOwn = i * ModelInfo.OptionSystemCurve.MaxFlow / ModelInfo.OptionSystemCurve.MaxInterval;
                                float fHeadlossChanged = 0;
                                if (nSuctionType != NodeType.Reservoir)
                                    WaterEngineAPI.ENsetbasedemand(nFromNode, 1,fOwn);

                                WaterEngineAPI.ENsetbasedemand(nToNode, 1, fOwn * -1);

                                iRet = WaterEngineAPI.ENrunH(out nTstep);

                                WaterEngineAPI.ENgetnodevalue(nToNode, NodeProperty.Head, out fVal);
                                fHeadlossChanged = fVal;

                                WaterEngineAPI.ENgetnodevalue(nFromNode, NodeProperty.Head, out fVal);

                                fHeadlossChanged = fHeadlossChanged - fVal;

                                // Only positive head differences are kept, so flows the network
                                // can carry without added head leave no point.
                                if (fHeadlossChanged > 0) // skip minus pressure loss
                                {
                                    lPoint2.Add(new CurvePoint { X = fOwn, Y = fHeadlossChanged });
                                }
                            }

                            ModelInfo.OptionSystemCurve.PumpCurve = lPoint1;
                            ModelInfo.OptionSystemCurve.SystemCurve = lPoint2;
                        }
                        else
                        {
                            float Y11 = 0;
                            float minusY11 = 0;
                            float Y1111 = 0;
                            float X11 = 0;
                            float Hl = 0;

                            // Otherwise, a solve at zero forced flow comes first, to get the
                            // static head across the pump.
                            if (nSuctionType != NodeType.Reservoir)
                                WaterEngineAPI.ENsetbasedemand(nFromNode, 1, 0);

                            WaterEngineAPI.ENsetbasedemand(nToNode, 1, 0);

                            iRet = WaterEngineAPI.ENrunH(out nTstep);

                            float fNewDrm = 0;
                            WaterEngineAPI.ENgetlinkvalue(pTargetPump.NetworkIndex, LinkProperty.Flow, out fNewDrm);

                            // If the closed pump still carries flow, the curves are cleared,
                            // demands and pump status are restored, and the method returns false
                            // before the later stages.
                            if (Math.Abs(fNewDrm) >= 0.0001)
                            {
                                ModelInfo.OptionSystemCurve.PumpCurve = null;
                                ModelInfo.OptionSystemCurve.SystemCurve = null;

                                ServiceModule.ShowMsg("Could not compute system head curve. Disable all CONTROLS for the pump (simple/logic) and run again.", MessageCategory.Warning, null);

                                if (nSuctionType != NodeType.Reservoir)
                                    WaterEngineAPI.ENsetbasedemand(nFromNode, 1, nSuctionBaseDemand);
                               
                                WaterEngineAPI.ENsetbasedemand(nToNode, 1, nDischargeBaseDemand);

                                if (nFinalStatus == 1) WaterEngineAPI.ENsetlinkvalue(pTargetPump.NetworkIndex, LinkProperty.InitStatus, nFinalStatus);
                               
                                WaterEngineAPI.ENcloseH();
                                return false;
                            }

                            WaterEngineAPI.ENgetnodevalue(nToNode, NodeProperty.Head, out fVal);
                            
                            minusY11 = fVal;

                            WaterEngineAPI.ENgetnodevalue(nFromNode, NodeProperty.Head, out fVal);
                           
                            minusY11 = minusY11 - fVal;

                            List<CurvePoint> d1 = new List<CurvePoint>();

                            // A positive static lift at zero flow becomes the first point; the
                            // loop then starts at the first nonzero flow.
                            if (minusY11 > 0)
                            {
                                d1.Add(new CurvePoint { X = 0.0f, Y = minusY11 });
                            }

                            for (int i = 1; i <= ModelInfo.OptionSystemCurve.MaxInterval; i = i + 1)
                            {
                                // Flow for this point, for example 300 at i = 3 with MaxFlow 1000
                                // and MaxInterval 10.
                                float X = i * ModelInfo.OptionSystemCurve.MaxFlow / ModelInfo.OptionSystemCurve.MaxInterval;                                
                                minusY11 = 0;

                                if (nSuctionType != NodeType.Reservoir)
                                    WaterEngineAPI.ENsetbasedemand(nFromNode, 1, X);

                                WaterEngineAPI.ENsetbasedemand(nToNode, 1, X * -1);

                                iRet = WaterEngineAPI.ENrunH(out nTstep);

                                WaterEngineAPI.ENgetnodevalue(nToNode, NodeProperty.Head, out fVal);
                                minusY11 = fVal;

                                WaterEngineAPI.ENgetnodevalue(nFromNode, NodeProperty.Head, out fVal);
                                minusY11 = minusY11 - fVal;
                                
                                if (minusY11 > 0)
                                {
                                    d1.Add(new CurvePoint { X = X, Y = minusY11 });
                                }
                            }

                            // The pump curve is generated from the design values produced by the
                            // curve helpers above.
                            ModelInfo.OptionSystemCurve.PumpCurve = GetPumpCurve(Y2, X1, Y1, H0);

                            ModelInfo.OptionSystemCurve.SystemCurve = d1;
                        }

                        // Puts back the discharge base demand, the suction base demand for a
                        // non-reservoir suction node, and the pump status, so the fire flow curve
                        // below sees the original network.
                        if (nSuctionType != NodeType.Reservoir)
                            WaterEngineAPI.ENsetbasedemand(nFromNode, 1, nSuctionBaseDemand);                                               
                        WaterEngineAPI.ENsetbasedemand(nToNode, 1, nDischargeBaseDemand);
                        
                        if (nFinalStatus == 1) WaterEngineAPI.ENsetlinkvalue(pTargetPump.NetworkIndex, LinkProperty.InitStatus, nFinalStatus);
                       
                        WaterEngineAPI.ENcloseH();
                    }
                }
                #endregion

                #region Model Run: Fire Flow Curve

                if (bRunFileflowCapacityCurve)
                {
                    // The fire flow capacity curve receives miniPress, the pressure-to-head factor
                    // used by the fire flow stages above.
                    RunFFCapacityCurve(miniPress);
                }
                
                #endregion
                // Reaching here means every enabled stage finished, or was canceled, without an
                // error return.
                return true;
            }
            catch (Exception e)
            {
                // Any exception from a stage, such as a missing Pressure key in a result series,
                // shows its message as a warning and returns false.
                ServiceModule.ShowMsg(e.Message, MessageCategory.Warning, null);
                return false;
            }
            finally
            {
                // Closes the engine if it is still open, whichever path left the try block.
                if (bOpen)
                    WaterEngineAPI.ENclose();
            }
        }
    }
}
