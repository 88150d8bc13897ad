/*
 * Runs the water engine for several analyses: valve criticality over pounds (groups of pipes
 * closed together), manual calibration with group factors, auto calibration, hydrant flow
 * calibration and surge. Each run works out its report and output paths from the input file or a
 * given output file, drives the static WaterEngineAPI, reports problems through
 * ServiceModule.ShowMsg and returns false on failure, often after opening the report. Valve
 * criticality keeps one hydraulic session open: it steps to a target time, then closes each
 * pound's pipes, solves, collects metrics and restores the pipes. The session is closed with
 * ENcloseH and the finally block's ENclose.
 */
using CyneTra.Core.Water;
using CyneTra.Core.Utl;
using System;
using System.Linq;
using System.Collections.Generic;
using System.Text;
using System.IO;
using CyneTra.Application.Engine;
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.Core.Calibration;
using static CyneTra.Application.Engine.EngineCallback;

namespace CyneTra.Application
{
    public partial class ModelService : BaseService, IModelService
    {

        /// <summary>
        /// For each pound, closes all of its pipes at once, solves hydraulics and writes the
        /// consequences onto that PoundInfo: low-pressure junctions and their demand, high-velocity
        /// and high-headloss pipes, demand, junctions and population affected by disconnection,
        /// service availability, resilience and disconnected links. When pPoundLowPressurePipeDict
        /// is given, it also gets each pound's low-pressure pipe list. Returns false when there are
        /// no pounds, the engine cannot open or initialize, or an exception occurs.
        /// </summary>
        public bool RunValveCriticality(string inpFile, ValveCriticalityInfo pDataInfo, Dictionary<string, List<string>> pPoundLowPressurePipeDict, ref string sErrMsg, string sOutfile = "")
        {
            // A null info, a null pound list or an empty pound list stops the run before any
            // engine call, so nothing needs closing.
            if (pDataInfo == null || pDataInfo.PoundInfos == null || pDataInfo.PoundInfos.Count < 1)
            {
                ServiceModule.ShowMsg("Pound information is empty.", MessageCategory.Warning);
                return false;
            }

            bool bRun = false;

            sErrMsg = "";

            try
            {
                // Every ".inp" in the path is replaced, so "net.inp" gives "net.rpt" and
                // "net.rpt2". The rpt2 file is read later for disconnected links.
                string sRptFile = inpFile.Replace(".inp", ".rpt");

                string sRpt2File = inpFile.Replace(".inp", ".rpt2");

                string sOutFile = sOutfile;

                string sFfi = "";

                string sFfo = "";

                // With no output file given, all side files come from the input path. Otherwise
                // they come from the output path, so "a.out" gives "a.rpt", "a.rpt2", "a.ffi" and
                // "a.ffo".
                if (string.IsNullOrEmpty(sOutFile))
                {
                    sOutFile = inpFile.Replace(".inp", ".out");

                    sFfi = inpFile.Replace(".inp", ".ffi");

                    sFfo = inpFile.Replace(".inp", ".ffo");
                }
                else
                {
                    sRptFile = sOutFile.Replace(".out", ".rpt");

                    sRpt2File = sOutFile.Replace(".out", ".rpt2");

                    sFfi = sOutFile.Replace(".out", ".ffi");

                    sFfo = sOutFile.Replace(".out", ".ffo");
                }

                ErrorCode errcode = ErrorCode.none;

                // If opening fails, the report is written and the engine closed here while bRun is
                // still false, so the finally block does not close it a second time.
                errcode = WaterEngineAPI.ENopen(inpFile, sRptFile, sOutFile, null, 1);

                if (errcode != ErrorCode.none)
                {
                    WaterEngineAPI.ENreport();

                    WaterEngineAPI.ENclose();

                    bRun = false;

                    OpenReport(sRptFile);

                    ServiceModule.ShowMsg("Unable to read inp file. " + GetRunErrorMessage(errcode), MessageCategory.Error, errcode);

                    return false;
                }

                // From here on the finally block closes the engine on every exit path, including
                // the early returns below.
                bRun = true;

                StringBuilder sbRptLines = new StringBuilder();

                float fVal = 0;

                // Default thresholds apply only when BreakConsequenceOption is null; otherwise
                // every one is taken from the options.
                float fMinPressure = 20;

                float fMaxVelocoty = 5;

                float fMaxHeadloss = 10;

                double dDmdPerCapita = 200;

                bool bComputeIdle = false;

                if (pDataInfo.BreakConsequenceOption != null)
                {
                    fMinPressure = pDataInfo.BreakConsequenceOption.MinPressure;

                    fMaxVelocoty = pDataInfo.BreakConsequenceOption.MaxVelocoty;

                    // This value is the upper limit for headloss per 1000 length units at the
                    // check near the end of the pipe loop.
                    fMaxHeadloss = (float)pDataInfo.BreakConsequenceOption.MinUnitHeadloss;

                    dDmdPerCapita = pDataInfo.BreakConsequenceOption.DemandPerCapital;

                    // A zero or negative per-capita demand would break the population division, so
                    // 200 is used in its place.
                    if (dDmdPerCapita <= 0)
                        dDmdPerCapita = 200;

                    bComputeIdle = pDataInfo.BreakConsequenceOption.ComputeIdle;
                }

                int nPoundCount = pDataInfo.PoundInfos.Count;

                if (nPoundCount < 1)
                {
                    ServiceModule.ShowMsg("Pound data is empty.", MessageCategory.Warning);

                    return false;
                }

                // Must run before the engine lookups below, which all use the NetworkIndex of
                // junctions and pipes.
                this.PopulateEPANETNectworkIndex(pDataInfo.ModelInfo);

                FlowUnit enumFlowUnit = FlowUnit.GPM;

                // The model's flow unit decides which conversion branch turns the disconnection
                // summary into demand and population.
                WaterEngineAPI.ENgetflowunits(out enumFlowUnit);

                int nJunctionCount = pDataInfo.ModelInfo.Junctions.Count;

                int nPipeCount = pDataInfo.ModelInfo.Pipes.Count;

                if (this.ProgressStatusInfo != null)
                {
                    if (nPoundCount > 0)
                    {
                        this.ProgressStatusInfo.NumberToCompute = nPoundCount;
                    }
                }

                // t is the current hydraulic time in seconds and dt the step to the next time;
                // both start at 0.
                int t = 0, dt = 0;

                // One hydraulic session serves every pound scenario and is closed with ENcloseH
                // after the loop.
                errcode = WaterEngineAPI.ENopenH();

                if (errcode != ErrorCode.none)
                {
                    ServiceModule.ShowMsg("Unable to open hydraulic model. " + GetRunErrorMessage(errcode), MessageCategory.Error, errcode);

                    return false;
                }

                errcode = WaterEngineAPI.ENinitH(SaveOptions.None);

                if (errcode != ErrorCode.none)
                {
                    ServiceModule.ShowMsg("Unable to initialize hydraulic model. " + GetRunErrorMessage(errcode), MessageCategory.Error, errcode);

                    return false;
                }

                // Maps pipe asset id to Pipe, so pound pipe ids can be checked and resolved to
                // engine indices.
                Dictionary<string, Pipe> dictPipe = pDataInfo.ModelInfo.GetPipeDictionary(false);

                bool bRecordIdLowPressurePipes = true;

                HashSet<string> lowPressurePipeSet = new HashSet<string>();

                if (pDataInfo.BreakConsequenceOption != null)
                    bRecordIdLowPressurePipes = pDataInfo.BreakConsequenceOption.ExcludeLowPressurePipes;

                int nTimeSeconds = 0;

                if (pDataInfo.BreakConsequenceOption != null)
                {
                    // Analysis time in seconds; without options it stays 0 and the scenarios run
                    // at the start of the simulation.
                    nTimeSeconds = ModelUtl.GetSeconds(pDataInfo.BreakConsequenceOption.Time);
                }

                // Steps through hydraulic time until the target is reached, runs all pound
                // scenarios once there, then leaves through the break.
                do
                {
                    // With a 3600 s target and 900 s steps, this holds once t is 2700 and dt is
                    // 900. With a 0 target it holds on the first pass, since t + dt = 0.
                    if (t + dt >= nTimeSeconds)
                    {
                        if (bRecordIdLowPressurePipes)
                        {
                            // Solves the unchanged network at the target time so the baseline
                            // low-pressure pipes reflect no closures. Codes below 101 are treated
                            // as usable results.
                            errcode = WaterEngineAPI.ENrunH(out t);

                            if ((int)errcode < 101)
                            {
                                lowPressurePipeSet = this.GetLowPressurePipeSet(pDataInfo.ModelInfo.Junctions, pDataInfo.ModelInfo.Pipes, fMinPressure);
                            }
                        }

                        int i = 0;

                        foreach (PoundInfo pi in pDataInfo.PoundInfos)
                        {
                            // i also counts pounds that are skipped later, so progress moves for
                            // every pound.
                            i++;
                            if (this.ProgressStatusInfo != null && this.ProgressStatusInfo.Worker != null)
                            {
                                // Cancellation and progress are only checked when the model has
                                // pipes and a background worker is attached.
                                if (nPipeCount > 0)
                                {
                                    if (this.ProgressStatusInfo.Worker.CancellationPending)
                                    {
                                        this.ProgressStatusInfo.Canceled = true;

                                        this.ProgressStatusInfo.WorkEventArgs.Cancel = true;

                                        // Leaves the pound loop only; the break after the loop
                                        // then ends the time loop, so the hydraulic session is
                                        // still closed.
                                        break;
                                    }

                                    // Integer percent, e.g. 3 of 8 pounds gives 100*3/8 = 37. It
                                    // is reported only when it goes above the highest value so
                                    // far.
                                    int nPercent = 100 * i / nPoundCount;

                                    if (nPercent > this.ProgressStatusInfo.HighestPercentageReached)
                                    {
                                        this.ProgressStatusInfo.HighestPercentageReached = nPercent;

                                        this.ProgressStatusInfo.Worker.ReportProgress(nPercent);
                                    }
                                }
                            }

                            HashSet<string> pMechClosePipeSet = pi.GetAllClosedPipes();

                            // A pound with no closable pipes gets no results and its fields keep
                            // earlier values.
                            if (pMechClosePipeSet == null || pMechClosePipeSet.Count < 1)
                                continue;

                            float[] openStatus = new float[pMechClosePipeSet.Count];

                            bool bSkip = false;
                            // The whole pound is skipped if any of its pipes is unknown, inactive
                            // or not open at start (initial status other than 1). This way every
                            // pipe changed below can be reset to open later.
                            for (int k = 0; k < pMechClosePipeSet.Count; k++)
                            {
                                string sPipe = pMechClosePipeSet.ElementAt(k);
                                if (!dictPipe.ContainsKey(sPipe))
                                {
                                    bSkip = true;
                                    break;
                                }
                                
                                if (!dictPipe[sPipe].Active)
                                {
                                    bSkip = true;
                                    break;
                                }

                                WaterEngineAPI.ENgetlinkvalue(dictPipe[sPipe].NetworkIndex, LinkProperty.InitStatus, out fVal);

                                if (fVal != 1)
                                {
                                    bSkip = true;
                                    break;
                                }
                            }

                            if (bSkip)
                            {
                                continue;
                            }

                            // Clears report contents from the previous scenario before this pound
                            // is solved.
                            errcode = WaterEngineAPI.ENclearreport();

                            for (int k = 0; k < pMechClosePipeSet.Count; k++)
                            {
                                string sPipe = pMechClosePipeSet.ElementAt(k);

                                // Setting InitStatus to 0 marks each pound pipe as closed for the
                                // scenario.
                                errcode = WaterEngineAPI.ENsetlinkvalue(dictPipe[sPipe].NetworkIndex, LinkProperty.InitStatus, 0); 
                            }

                            // At time zero the hydraulics are reinitialized so the new initial
                            // statuses take effect. For a later target time the closures apply to
                            // the already advanced state.
                            if (nTimeSeconds == 0)
                                errcode = WaterEngineAPI.ENinitH(SaveOptions.None);

                            bool bSimSuccess = false;

                            // Codes below 101 count as success; when the run fails, the
                            // disconnection figures keep the defaults set below.
                            errcode = WaterEngineAPI.ENrunH(out t);

                            if ((int)errcode < 101)
                            {
                                bSimSuccess = true;
                            }

                            int nLowPressureNodeCounter = 0;

                            double dbLowPressureDemand = 0;

                            int nHighVelCounter = 0;

                            int nHighLosCounter = 0;

                            // Pressures of every active junction in this scenario, keyed by asset
                            // id, used to work out the pound's low-pressure pipes.
                            Dictionary<string, float> nodePressureDict = new Dictionary<string, float>();

                            foreach (Junction j in pDataInfo.ModelInfo.Junctions)
                            {
                                if (!j.Active) continue;

                                WaterEngineAPI.ENgetnodevalue(j.NetworkIndex, NodeProperty.Pressure, out fVal);

                                float pres = fVal;

                                nodePressureDict[j.AssetId] = pres;

                                // A junction counts as low-pressure only if it is below the
                                // minimum and has positive demand. Its demand is added in model
                                // flow units.
                                if (pres < fMinPressure)
                                {
                                    WaterEngineAPI.ENgetnodevalue(j.NetworkIndex, NodeProperty.Demand, out fVal);

                                    if (fVal > 0)
                                    {
                                        nLowPressureNodeCounter++;

                                        dbLowPressureDemand += fVal;
                                    }
                                }
                            }

                            if (pPoundLowPressurePipeDict != null)
                            {
                                // Uses this scenario's pressures together with the baseline set
                                // taken before any closure. A pound is only stored when its list
                                // is non-empty.
                                List<string> pipeList = this.GetPoundLowPressurePipes(pDataInfo.ModelInfo.Pipes, nodePressureDict, fMinPressure, lowPressurePipeSet);

                                if (pipeList != null && pipeList.Count > 0)
                                    pPoundLowPressurePipeDict[pi.PoundID] = pipeList;
                            }

                            // Inactive pipes and pipes with zero or negative length are left out
                            // of the velocity and headloss counts.
                            foreach (Pipe pe in pDataInfo.ModelInfo.Pipes)
                            {
                                if (!pe.Active) continue;

                                WaterEngineAPI.ENgetlinkvalue(pe.NetworkIndex, LinkProperty.Velocity, out fVal);

                                if (fVal > fMaxVelocoty)
                                {
                                    nHighVelCounter++;
                                }

                                if (pe.Length > 0)
                                {
                                    WaterEngineAPI.ENgetlinkvalue(pe.NetworkIndex, LinkProperty.Headloss, out fVal);

                                    // Headloss is scaled to 1000 length units, e.g. 0.5 over a 250
                                    // pipe gives 1000*0.5/250 = 2.
                                    float fHL = 1000 * fVal / pe.Length;

                                    if (fHL > fMaxHeadloss)
                                    {
                                        nHighLosCounter++;
                                    }
                                }
                            }

                            // Reset before the summary so a failed run reads as no disconnection
                            // with 100 percent availability.
                            pi.ImpactedDmd = 0;

                            pi.ImpactedJunctions = 0;

                            pi.ImpactedPopulation = 0;

                            pi.ServAvail = 100;

                            pi.Resilience = 0;

                            if (bSimSuccess)
                            {
                                int nAffectedNodes = 0;

                                int nDisconnectedNodes = 0;

                                int nTotalNodes = 0;

                                double tDemandMax = 0;

                                double tDemandTotal = 0;

                                double tDemandUnaffected = 0;

                                double tResilience = 0;

                                // Engine summary of the network disconnected by the closures. A
                                // return of 0 means the figures are valid.
                                int nRetS = WaterEngineAPI.EXaw_GetDisconnectionSummary(out nAffectedNodes, out nDisconnectedNodes, out nTotalNodes, out tDemandMax, out tDemandTotal, out tDemandUnaffected, out tResilience);

                                if (nRetS == 0)
                                {
                                    // Flow-unit enum values below LPS take the CFS branch, the
                                    // rest the LPS branch. The unaffected-demand total is
                                    // converted from that base unit to the model's unit.
                                    if (enumFlowUnit < FlowUnit.LPS)
                                    {
                                        pi.ImpactedDmd = ModelUtl.FlowUnitConversion(tDemandUnaffected, FlowUnit.CFS, enumFlowUnit);

                                        // The value is converted to GPM and multiplied by 60*24
                                        // minutes per day. The population is then the ceiling of
                                        // that result divided by the per-capita demand.
                                        double CFStoMGD = ModelUtl.FlowUnitConversion(tDemandUnaffected, FlowUnit.CFS, FlowUnit.GPM) * 60 * 24;

                                        pi.ImpactedPopulation = (int)Math.Ceiling(CFStoMGD / dDmdPerCapita);
                                    }
                                    else
                                    {
                                        pi.ImpactedDmd = ModelUtl.FlowUnitConversion(tDemandUnaffected, FlowUnit.LPS, enumFlowUnit);

                                        // The fixed factor is applied to the unaffected demand
                                        // before the per-capita division; a product of 1000 with a
                                        // per-capita value of 200 gives a population of 5.
                                        double CMHtoLPD = tDemandUnaffected * 2446575.5457;

                                        pi.ImpactedPopulation = (int)Math.Ceiling(CMHtoLPD / dDmdPerCapita);
                                    }

                                    pi.ImpactedDmd = Math.Round(pi.ImpactedDmd, 2);

                                    // Junctions impacted are the total nodes minus the
                                    // disconnected nodes reported by the summary.
                                    pi.ImpactedJunctions = nTotalNodes - nDisconnectedNodes;

                                    if (pi.ImpactedJunctions > 0)
                                    {
                                        // Share of the maximum demand still served, e.g. 20
                                        // unaffected of 80 maximum gives (1 - 20/80)*100 = 75.
                                        pi.ServAvail = Math.Round((1 - tDemandUnaffected / tDemandMax) * 100, 2);

                                        // The rpt2 file is read again for each pound with impacted
                                        // junctions. A read failure stores null, and the message
                                        // in sMsg is not used.
                                        string sMsg = "";

                                        // disconnected link set.
                                        pi.DisconnectedLinks = ReadAdditionReportDisconnectedLinks(sRpt2File, ref sMsg);
                                    }

                                    pi.Resilience = Math.Round(tResilience, 2);
                                }
                            }

                            pi.LowPressureNode = nLowPressureNodeCounter;

                            pi.LowPresDmd = Math.Round(dbLowPressureDemand, 2);

                            pi.HighVelocityPipe = nHighVelCounter;

                            pi.HighHeadlossPipe = nHighLosCounter;

                            // Service counts as disrupted exactly when some junctions are
                            // impacted, so a failed run never marks disruption.
                            pi.ServiceDisrupted = pi.ImpactedJunctions > 0;

                            // Percentages use integer division over all junctions or pipes, active
                            // or not; e.g. 5 of 40 junctions gives 12.
                            if (nJunctionCount > 0) pi.PerLowPresNode = 100 * nLowPressureNodeCounter / nJunctionCount;

                            if (nPipeCount > 0)
                            {
                                pi.PerHighLossPipe = 100 * nHighLosCounter / nPipeCount;

                                pi.PerHighVelPipe = 100 * nHighVelCounter / nPipeCount;
                            }

                            // Reopens every pipe of the pound so the next scenario starts from the
                            // unchanged network. The skip check above guaranteed they were all
                            // open before.
                            for (int k = 0; k < pMechClosePipeSet.Count; k++)
                            {
                                string sPipe = pMechClosePipeSet.ElementAt(k);

                                // set link init status back
                                errcode = WaterEngineAPI.ENsetlinkvalue(dictPipe[sPipe].NetworkIndex, LinkProperty.InitStatus, 1);
                            }
                        }
                        // Ends the time loop right after the scenarios run at the target time.
                        break;
                    }

                    // Advances the simulation one step; the loop ends when ENnextH returns a zero
                    // step before the target is reached.
                    errcode = WaterEngineAPI.ENrunH(out t);

                    errcode = WaterEngineAPI.ENnextH(out dt);

                } while (dt > 0);

                // Only reached after the time loop; early returns and exceptions rely on the
                // finally block's ENclose alone.
                errcode = WaterEngineAPI.ENcloseH();

                return true;
            }
            catch (Exception eAny)
            {
                ServiceModule.ShowMsg(eAny.Message, MessageCategory.Warning);

                return false;
            }
            finally
            {
                // bRun is true only after a successful ENopen, so the engine is closed only when
                // it was opened here.
                if (bRun)
                    WaterEngineAPI.ENclose();
            }
        }

        /// <summary>
        /// Collects the unique link ids from "DISCONNECTEDLINK" lines of the tab-separated rpt2
        /// file. Returns null if the file is missing or reading fails, with the reason in
        /// sErrMessage.
        /// </summary>
        private HashSet<string> ReadAdditionReportDisconnectedLinks(string sRpt2File, ref string sErrMessage)
        {
            sErrMessage = "";

            if (!File.Exists(sRpt2File))
            {
                sErrMessage = "Output file doesn't exist.";

                return null;
            }

            HashSet<string> dict = new HashSet<string>();

            try
            {
                // ReadWrite sharing lets the file be read even if another handle still has it open
                // for writing.
                using (FileStream fs = new FileStream(sRpt2File, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (StreamReader sw = new StreamReader(fs))
                {
                    string sLine;

                    while ((sLine = sw.ReadLine()) != null)
                    {
                        sLine = sLine.Trim();

                        if (sLine.Length < 1) continue;

                        // Blank lines and lines without a first tab token are ignored.
                        string sFirstToken = StringHandling.GetFirstToken(sLine, "\t");

                        if (string.IsNullOrWhiteSpace(sFirstToken))
                            continue;

                        if (sFirstToken == "DISCONNECTEDLINK")
                        {
                            // The tag and the next field are removed, so the link id is the third
                            // tab-separated field, e.g. "DISCONNECTEDLINK\tx\tP12" gives "P12".
                            sLine = StringHandling.TrimFirstToken(sLine, "\t");

                            sLine = StringHandling.TrimFirstToken(sLine, "\t");

                            string sLinkId = StringHandling.GetFirstToken(sLine, "\t");

                            if (string.IsNullOrWhiteSpace(sLinkId))
                                continue;

                            // The set removes duplicates, so a link listed many times is returned
                            // once.
                            if (!dict.Contains(sLinkId))
                                dict.Add(sLinkId);
                        }
                    }
                }

            }
            catch (Exception eAny)
            {
                sErrMessage = eAny.Message;

                return null;
            }

            return dict;
        }

        /// <summary>
        /// Applies calibration factors by group, solves hydraulics and then quality, and writes the
        /// report. Hydraulic codes below 100 are accepted as warnings; higher codes write the
        /// report, close the engine, open the report and return false.
        /// </summary>
        public bool RunWaterCalibration(string inpFile, WaterCalibrationInfo pWaterCalInfo, ref string sErrMsg, string sOutfile = "", bool bForceSilent = false)
        {
            bool bRun = false;

            sErrMsg = "";

            try
            {
                string sRptFile = inpFile.Replace(".inp", ".rpt");

                string sOutFile = sOutfile;

                if (string.IsNullOrEmpty(sOutFile))
                {
                    sOutFile = inpFile.Replace(".inp", ".out");
                }
                else
                {
                    sRptFile = sOutFile.Replace(".out", ".rpt");
                }

                ErrorCode errcode = ErrorCode.none;

                // A progress callback is attached only when progress tracking exists and the
                // caller has not asked for a silent run.
                if (this.ProgressStatusInfo != null && !bForceSilent)
                {
                    errcode = WaterEngineAPI.ENopen(inpFile, sRptFile, sOutFile, ProgressRun, 1);
                }
                else
                {
                    errcode = WaterEngineAPI.ENopen(inpFile, sRptFile, sOutFile, null, 1);
                }

                if (errcode != ErrorCode.none)
                {
                    WaterEngineAPI.ENreport();

                    WaterEngineAPI.ENclose();

                    bRun = false;

                    OpenReport(sRptFile);

                    ServiceModule.ShowMsg("Unable to read inp file. " + GetRunErrorMessage(errcode), MessageCategory.Error, errcode);

                    return false;
                }

                bRun = true;

                // Every pump group gets the same speed value, one array entry per group in list
                // order.
                if (pWaterCalInfo.PumpGroups != null && pWaterCalInfo.PumpGroups.Count > 0)
                {
                    int nGroupCount = pWaterCalInfo.PumpGroups.Count;

                    double[] pPumpSpeed = new double[nGroupCount];

                    for(int i=0; i< nGroupCount; i++)
                    {
                        pPumpSpeed[i] = pWaterCalInfo.PumpValue;
                    }

                    errcode = WaterEngineAPI.ENsetgrouppumpspeed(pPumpSpeed);
                }

                // Every valve group likewise gets the single ValveValue loss.
                if (pWaterCalInfo.ValveGroups != null && pWaterCalInfo.ValveGroups.Count > 0)
                {
                    int nGroupCount = pWaterCalInfo.ValveGroups.Count;

                    double[] pValveLoss = new double[nGroupCount];

                    for (int i = 0; i < nGroupCount; i++)
                    {
                        pValveLoss[i] = pWaterCalInfo.ValveValue;
                    }

                    errcode = WaterEngineAPI.ENsetgroupvalveloss(pValveLoss);
                }

                // Unlike pumps and valves, roughness is set per group from each group's own
                // Roughness.
                if (pWaterCalInfo.RoughnessGroups != null && pWaterCalInfo.RoughnessGroups.Count > 0)
                {
                    int nGroupCount = pWaterCalInfo.RoughnessGroups.Count;

                    double[] pRoughnessFactors = new double[nGroupCount];

                    for (int i = 0; i < nGroupCount; i++)
                    {
                        pRoughnessFactors[i] = pWaterCalInfo.RoughnessGroups[i].Roughness;
                    }

                    errcode = WaterEngineAPI.ENsetgrouproughness(pRoughnessFactors);
                }

                errcode = WaterEngineAPI.ENsolveH();

                // Here errcode is an error only when it is at least 100; anything lower falls
                // through to the quality solve.
                if (errcode != ErrorCode.none)
                {
                    if ((int)errcode < 100)
                    {
                    }
                    else
                    {
                        // The hydraulic session and the engine are closed here and bRun cleared,
                        // so the finally block skips a second ENclose.
                        WaterEngineAPI.ENreport();

                        WaterEngineAPI.ENcloseH();

                        WaterEngineAPI.ENclose();

                        bRun = false;

                        OpenReport(sRptFile);

                        ServiceModule.ShowMsg("Unable to run hydraulic model. " + GetRunErrorMessage(errcode), MessageCategory.Error, errcode);

                        return false;
                    }
                }

                // Quality is solved after hydraulics; its error code is not checked and the run
                // still returns true.
                errcode = WaterEngineAPI.ENsolveQ();

                // saved report file
                WaterEngineAPI.ENreport();

                return true;
            }
            catch (Exception eAny)
            {
                ServiceModule.ShowMsg(eAny.Message, MessageCategory.Warning);

                return false;
            }
            finally
            {
                if (bRun)
                    WaterEngineAPI.ENclose();
            }
        }

        /// <summary>
        /// Runs the whole extended-period auto calibration in one engine call, with a progress
        /// callback only when progress tracking exists. A user cancel shows an information message
        /// and still returns true; any code above none opens the report and returns false.
        /// </summary>
        public bool RunWaterAutoCalibration(string inpFile, ref string sErrMsg, string sOutfile = "")
        {
            bool bRun = false;

            sErrMsg = "";

            try
            {
                string sRptFile = inpFile.Replace(".inp", ".rpt");

                string sOutFile = sOutfile;

                if (string.IsNullOrEmpty(sOutFile))
                {
                    sOutFile = inpFile.Replace(".inp", ".out");
                }
                else
                {
                    sRptFile = sOutFile.Replace(".out", ".rpt");
                }

                ErrorCode errcode = ErrorCode.none;

                if (this.ProgressStatusInfo != null)
                {
                    errcode = WaterEngineAPI.epanet_calruneps(inpFile, sRptFile, sOutFile, ProgressRunAutoCal);
                }
                else
                {
                    errcode = WaterEngineAPI.epanet_calruneps(inpFile, sRptFile, sOutFile, null);
                }

                if (errcode == ErrorCode.UserCancel)
                {
                    ServiceModule.ShowMsg("Auto calibration run canceled.", MessageCategory.Information,errcode);
                }
                else if (errcode > ErrorCode.none)
                {
                    OpenReport(sRptFile);

                    ServiceModule.ShowMsg("Unable to run auto calibration. " + GetRunErrorMessage(errcode), MessageCategory.Error, errcode);

                    return false;
                }

                return true;
            }
            catch (Exception eAny)
            {
                ServiceModule.ShowMsg(eAny.Message, MessageCategory.Warning);

                return false;
            }
            finally
            {
                if (bRun)
                    WaterEngineAPI.ENclose();
            }
        }

        /// <summary>
        /// Hydrant flow calibration in one engine call, steady-state when bSteadState is set,
        /// extended-period otherwise. A cancel shows an information message and returns true; any
        /// other error opens the report and returns false.
        /// </summary>
        public bool RunWaterFireflowtTestCalibration(string inpFile,ref string sErrMsg,bool bSteadState, string sOutfile = "")
        {
            bool bRun = false;

            sErrMsg = "";

            try
            {
                string sRptFile = inpFile.Replace(".inp", ".rpt");

                string sOutFile = sOutfile;

                if (string.IsNullOrEmpty(sOutFile))
                {
                    sOutFile = inpFile.Replace(".inp", ".out");
                }
                else
                {
                    sRptFile = sOutFile.Replace(".out", ".rpt");
                }

                ErrorCode errcode = ErrorCode.none;

                if(bSteadState)
                {
                    if (this.ProgressStatusInfo != null)
                    {
                        errcode = WaterEngineAPI.epanet_calrunsteady(inpFile, sRptFile, sOutFile, ProgressRunAutoCal);
                    }
                    else
                    {
                        errcode = WaterEngineAPI.epanet_calrunsteady(inpFile, sRptFile, sOutFile, null);
                    }
                }
                else
                {
                    if (this.ProgressStatusInfo != null)
                    {
                        errcode = WaterEngineAPI.epanet_calruneps(inpFile, sRptFile, sOutFile, ProgressRunAutoCal);
                    }
                    else
                    {
                        errcode = WaterEngineAPI.epanet_calruneps(inpFile, sRptFile, sOutFile, null);
                    }
                }

                if (errcode == ErrorCode.UserCancel)
                {
                    ServiceModule.ShowMsg("Hydrant flow calibaration run canceled.", MessageCategory.Information, errcode);
                }
                else if (errcode > ErrorCode.none)
                {
                    OpenReport(sRptFile);

                    ServiceModule.ShowMsg("Unable to run hydrant flow calibaration. " + GetRunErrorMessage(errcode), MessageCategory.Error, errcode);

                    return false;
                }

                return true;
            }
            catch (Exception eAny)
            {
                ServiceModule.ShowMsg(eAny.Message, MessageCategory.Warning);

                return false;
            }
            finally
            {
                if (bRun)
                    WaterEngineAPI.ENclose();
            }
        }

        /// <summary>
        /// Runs a surge analysis in one engine call, writing ".surgerpt" and ".surgeout" files.
        /// Only codes above 100 count as failures, so lower codes and a user cancel return true.
        /// </summary>
        public bool RunSurge(string inpFile, ref string sErrMsg, string sOutfile = "")
        {
            bool bRun = false;

            sErrMsg = "";

            try
            {
                string sRptFile = inpFile.Replace(".inp", ".surgerpt");

                string sOutFile = sOutfile;

                if (string.IsNullOrEmpty(sOutFile))
                {
                    sOutFile = inpFile.Replace(".inp", ".surgeout");
                }
                else
                {
                    // When an output file is given, the report path is built by replacing
                    // ".surgeout" in it. An output path with another extension leaves the report
                    // path equal to it.
                    sRptFile = sOutFile.Replace(".surgeout", ".surgerpt");
                }

                ErrorCode errcode = ErrorCode.none;

                if (this.ProgressStatusInfo != null)
                {
                    errcode = WaterEngineAPI.epanet_surgerun(inpFile, sRptFile, sOutFile, ProgressRun);
                }
                else
                {
                    errcode = WaterEngineAPI.epanet_surgerun(inpFile, sRptFile, sOutFile, null);
                }

                if (errcode == ErrorCode.UserCancel)
                {
                    ServiceModule.ShowMsg("Surge run canceled.", MessageCategory.Information, errcode);
                }
                else if ((int)errcode > 100)
                {
                    OpenReport(sRptFile);

                    ServiceModule.ShowMsg("Unable to run surge. " + GetRunErrorMessage(errcode), MessageCategory.Error, errcode);

                    return false;
                }

                return true;
            }
            catch (Exception eAny)
            {
                ServiceModule.ShowMsg(eAny.Message, MessageCategory.Warning);

                return false;
            }
            finally
            {
                if (bRun)
                    WaterEngineAPI.ENclose();
            }
        }

    }
}
