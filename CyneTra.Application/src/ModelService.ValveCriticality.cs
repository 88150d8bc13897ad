/*
 * Runs hydraulic simulations through the native water engine to measure what happens when groups
 * of pipes, called pounds, are shut. RunValveCriticality adds UI progress, cancellation and
 * message display around RunValveCriticalityCore, which does the actual work. The core opens the
 * engine on the inp file, steps the hydraulics forward to the configured break time, and can first
 * record which pipes already have low pressure using GetLowPressurePipeSet. It then closes each
 * pound's pipes, solves again at that same time, stores the consequence figures on the pound and
 * reopens the pipes. All of these calls act on one open engine project, so the open, initialise,
 * run and close steps must happen in that order. RunLiveModel is separate: it runs a whole live
 * simulation with a single engine call and reports progress through a callback.
 */
namespace CyneTra.Application
{
    using CyneTra.Application.Engine;
    using CyneTra.Core;
    using CyneTra.Core.Calibration;
    using CyneTra.Core.Common;
    using CyneTra.Core.Info;
    using CyneTra.Core.Utl;
    using CyneTra.Core.Water;
    using Microsoft.Win32.SafeHandles;
    using Newtonsoft.Json;
    using Prism.Events;
    using Prism.Logging;
    using Prism.Unity;
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Threading;
    using System.Timers;
    using System.Windows;

    public partial class ModelService : BaseService, IModelService
    {
        /// <summary>
        /// get low pressure pipe IDs
        /// </summary>
        /// <param name="pJunctionList">Junctions whose pressures are read from the engine.</param>
        /// <param name="pPipeList">Pipes to check.</param>
        /// <param name="rMinPressure">Pressure below which a pipe counts as low pressure.</param>
        /// <returns>IDs of pipes whose average end node pressure is below the minimum.</returns>
        private HashSet<string> GetLowPressurePipeSet(List<Junction> pJunctionList, List<Pipe> pPipeList, float rMinPressure)
        {
            // The set is filled with pipe asset IDs; adding an ID that is already present does
            // nothing.
            HashSet<string> pPipeSet = new HashSet<string>();

            // Maps junction asset ID to its current engine pressure. Inactive junctions, and any
            // node that is not in pJunctionList, are left out.
            Dictionary<string, float> pNodePressureDict = new Dictionary<string, float>();

            foreach (var node in pJunctionList)
            {
                if (!node.Active)
                    continue;

                // This reads the pressure from the hydraulic state the engine solved most
                // recently, so the caller must call ENrunH before this method.
                WaterEngineAPI.ENgetnodevalue(node.NetworkIndex, NodeProperty.EN_PRESSURE, out float lValue);

                float rPressure = (float)lValue;
                pNodePressureDict[node.AssetId] = rPressure;
            }

            foreach (var pipe in pPipeList)
            {
                if (string.IsNullOrEmpty(pipe.AssetId))
                    continue;

                // The same asset ID can appear more than once in the list; once it is in the set,
                // later copies are skipped.
                if (pPipeSet.Contains(pipe.AssetId))
                    continue;

                // An end node that has no pressure entry counts as exactly the minimum. A pipe
                // with one unknown end is therefore flagged only when the known end is below the
                // minimum. Example: with a minimum of 20, a from pressure of 10 and no to
                // pressure, the average is (10 + 20) / 2 = 15, so the pipe is flagged.
                float fromPressure = rMinPressure;
                float toPressure = rMinPressure;
                if (pNodePressureDict.ContainsKey(pipe.FromNodeId))
                {
                    fromPressure = pNodePressureDict[pipe.FromNodeId];
                }

                if (pNodePressureDict.ContainsKey(pipe.ToNodeId))
                {
                    toPressure = pNodePressureDict[pipe.ToNodeId];
                }

                // The average is compared with a strict less-than. A pipe whose two end pressures
                // are both exactly at the minimum is not flagged.
                double averagePressure = (fromPressure + toPressure) * 0.5;
                if (averagePressure < rMinPressure)
                    pPipeSet.Add(pipe.AssetId);
            }

            return pPipeSet;
        }

        /// <summary>
        /// Runs a valve criticality analysis: for each pound its pipes are closed, the hydraulics are solved
        /// at the break time and the impacted demand, impacted population, service availability, resilience,
        /// low pressure nodes, high velocity pipes and high head loss pipes are stored on the pound.
        /// </summary>
        /// <param name="pDataInfo">
        /// Contains the water model information, the pounds and the break consequence options.
        /// </param>
        /// <param name="pPoundLowPressurePipeDict">
        /// A dictionary to collect low pressure pipe results for each pound, keyed by pound ID.
        /// </param>
        /// <param name="sErrMsg">
        /// On exit, contains the message produced by the run.
        /// </param>
        /// <param name="sOutfile">
        /// Optional path for the simulation output file. If not provided, the output file path is the inp
        /// file path with the extension replaced with '.out'.
        /// </param>
        /// <returns>
        /// true when the criticality analysis completes successfully; otherwise false.
        /// </returns>
        public bool RunValveCriticality(string inpFile, ValveCriticalityInfo pDataInfo, Dictionary<string, List<string>> pPoundLowPressurePipeDict, ref string sErrMsg, string sOutfile = "", bool headless = false, CancellationToken cancellationToken = default(CancellationToken), Action checkCancellation = null, Action<int, int, string> reportProgress = null)
        {
            ValveCriticalityRunResult result;

            // In headless mode no default callbacks are created, so cancellation and progress come
            // only from the token and from whatever the caller passes in.
            if (!headless)
            {
                var progress = this.ProgressStatusInfo;
                // Callbacks the caller supplies take precedence; the ProgressStatusInfo-based
                // defaults fill only the missing ones.
                if (checkCancellation == null)
                    checkCancellation = () => Runtime.CheckIfCancellationPending(progress);
                if (reportProgress == null)
                    reportProgress = (percentage, totalCount, message) => Runtime.PublishProgress(progress, percentage, totalCount, message);
            }

            result = this.RunValveCriticalityCore(
                inpFile,
                pDataInfo,
                pPoundLowPressurePipeDict,
                sOutfile,
                cancellationToken,
                checkCancellation,
                reportProgress);

            // Headless callers get the diagnostic text, while interactive callers get the
            // user-facing message.
            sErrMsg = headless ? result.DiagnosticMessage : result.Message;
            if (!result.Succeeded && !headless)
            {
                // ReportFile is set only when the engine failed to open the inp file, so only that
                // failure opens the engine report.
                if (!string.IsNullOrEmpty(result.ReportFile))
                    this.OpenReport(result.ReportFile);

                // Exceptions caught in the core come back with ErrorCode.Success, so they are
                // shown as warnings rather than errors.
                if (result.ErrorCode != ErrorCode.Success)
                    ServiceModule.ShowMsg(result.Message, MessageCategory.Error, result.ErrorCode);
                else
                    ServiceModule.ShowMsg(result.Message, MessageCategory.Warning);
            }

            return result.Succeeded;
        }

        public ValveCriticalityRunResult RunValveCriticalityCore(string inpFile, ValveCriticalityInfo pDataInfo, Dictionary<string, List<string>> pPoundLowPressurePipeDict, string sOutfile = "", CancellationToken cancellationToken = default(CancellationToken), Action checkCancellation = null, Action<int, int, string> reportProgress = null)
        {
            // This check runs before the engine is opened, so no engine cleanup is needed when it
            // returns early.
            if (pDataInfo == null || pDataInfo.PoundInfos == null || pDataInfo.PoundInfos.Count < 1)
            {
                return new ValveCriticalityRunResult(false, "Pound information is empty.");
            }

            bool bInit = false;
            try
            {
                // Replace changes every occurrence of ".inp" anywhere in the path. Example:
                // model.inp gives model.rpt, model.rpt2 and model.out.
                string sRptFile = inpFile.Replace(".inp", ".rpt");
                string sRptFile2 = inpFile.Replace(".inp", ".rpt2");
                string sOutFile = sOutfile;
                string sFFiFile = "";
                string sFFoFile = "";
                if (string.IsNullOrEmpty(sOutFile))
                {
                    sOutFile = inpFile.Replace(".inp", ".out");
                    sFFiFile = inpFile.Replace(".inp", ".ffi");
                    sFFoFile = inpFile.Replace(".inp", ".ffo");
                }
                else
                {
                    // When an output path is given, the report paths are built from it instead.
                    // Example: run.out gives run.rpt and run.rpt2.
                    sRptFile = sOutFile.Replace(".out", ".rpt");
                    sRptFile2 = sOutFile.Replace(".out", ".rpt2");
                    sFFiFile = sOutFile.Replace(".out", ".ffi");
                    sFFoFile = sOutFile.Replace(".out", ".ffo");
                }


                cancellationToken.ThrowIfCancellationRequested();
                checkCancellation?.Invoke();

                ErrorCode eErrorCode = ErrorCode.Success;

                // If the open fails, bInit stays false, so the finally block does not close the
                // project a second time after the close below.
                eErrorCode = WaterEngineAPI.ENopen(inpFile, sRptFile, sOutFile, null, 1);
                if (eErrorCode != ErrorCode.Success)
                {
                    WaterEngineAPI.ENreport();
                    WaterEngineAPI.ENclose();

                    bInit = false;
                    // The report path is passed back so the interactive wrapper can open it for
                    // the user.
                    return new ValveCriticalityRunResult(false, string.Format("Unable to read inp file. {0}", GetRunErrorMessage(eErrorCode)), eErrorCode, sRptFile);
                }

                // From here on every exit path, including exceptions, goes through the finally
                // block, which closes the engine project.
                bInit = true;

                // These defaults apply only when no BreakConsequenceOption is given: 20 for
                // minimum pressure, 5 for velocity, 10 for head loss per 1000 length units and 200
                // for demand per capita.
                float rCriticalPressure = 20f;

                float rHighFlowVelocity = 5f;

                float rHighFlowPer1000 = 10f;

                double rDemandPerCapital = 200;
                bool bComputeIdle = false;
                if (pDataInfo.BreakConsequenceOption != null)
                {
                    rCriticalPressure = (float)pDataInfo.BreakConsequenceOption.MinPressure;
                    rHighFlowVelocity = pDataInfo.BreakConsequenceOption.MaxVelocoty;
                    rHighFlowPer1000 = pDataInfo.BreakConsequenceOption.MinUnitHeadloss;

                    rDemandPerCapital = pDataInfo.BreakConsequenceOption.DemandPerCapital;

                    // A demand per capita of zero or less is replaced by 200, which keeps the
                    // population division below finite.
                    if (rDemandPerCapital <= 0)
                        rDemandPerCapital = 200;

                    bComputeIdle = pDataInfo.BreakConsequenceOption.ComputeIdle;
                }

                int nTotalCount = pDataInfo.PoundInfos.Count;
                if (nTotalCount < 1)
                {
                    return new ValveCriticalityRunResult(false, "Pound data is empty.");
                }

                // This is called once the engine has the inp file open and before any NetworkIndex
                // value is passed to the engine below.
                this.PopulateEPANETNectworkIndex(pDataInfo.ModelInfo);

                FlowUnit eFlowUnit = FlowUnit.GPM;
                // The flow unit is read from the opened project and decides which conversion
                // branch is used for impacted demand later on.
                WaterEngineAPI.ENgetflowunits(out eFlowUnit);

                int nJunCount = pDataInfo.ModelInfo.Junctions.Count;
                int nPipeCount = pDataInfo.ModelInfo.Pipes.Count;

                reportProgress?.Invoke(0, nTotalCount, "Running Valve Criticality simulation...");

                int nHydraulicStep = 0;
                int nTimeStep = 0;

                eErrorCode = WaterEngineAPI.ENopenH();
                if (eErrorCode != ErrorCode.Success)
                {
                    return new ValveCriticalityRunResult(false, string.Format("Unable to open hydraulic model. {0}", GetRunErrorMessage(eErrorCode)), eErrorCode);
                }

                // Hydraulic results are not saved to the output file, because results are read
                // straight from the engine at the break time.
                eErrorCode = WaterEngineAPI.ENinitH(SaveOptions.EN_NOSAVE);
                if (eErrorCode != ErrorCode.Success)
                {
                    return new ValveCriticalityRunResult(false, string.Format("Unable to initialize hydraulic model. {0}", GetRunErrorMessage(eErrorCode)), eErrorCode);
                }

                Dictionary<string, Pipe> pPipeDict = pDataInfo.ModelInfo.GetPipeDictionary(false);
                bool bRunModelFirst = true;

                HashSet<string> pPipeLowPressureSet = new HashSet<string>();

                // The baseline low-pressure pass runs by default and is turned off only when an
                // option exists with ExcludeLowPressurePipes set to false.
                if (pDataInfo.BreakConsequenceOption != null)
                    bRunModelFirst = pDataInfo.BreakConsequenceOption.ExcludeLowPressurePipes;

                int nBreakDuration = 0;
                if (pDataInfo.BreakConsequenceOption != null)
                {
                    // Break time in seconds. With no option set it stays 0, so the pounds are
                    // evaluated at the very first step.
                    nBreakDuration = ModelUtl.GetSeconds(pDataInfo.BreakConsequenceOption.Time);
                }

                do
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    checkCancellation?.Invoke();

                    // nHydraulicStep holds the current time returned by ENrunH and nTimeStep holds
                    // the step returned by ENnextH, so their sum is the time the next solve will
                    // land on. Example: with a break time of 3600 and hourly steps, the first pass
                    // runs at 0 with a next step of 3600, and the second pass meets the condition.
                    if (nHydraulicStep + nTimeStep >= nBreakDuration)
                    {
                        if (bRunModelFirst)
                        {
                            // This first solve at the break time, with all pipes in their original
                            // state, gives the baseline pressures for GetLowPressurePipeSet.
                            eErrorCode = WaterEngineAPI.ENrunH(out nHydraulicStep);

                            // Only codes below 101 are accepted, which follows the engine
                            // convention that codes above 100 are errors and lower codes are
                            // warnings.
                            if ((int)eErrorCode < 101)
                            {
                                pPipeLowPressureSet = this.GetLowPressurePipeSet(pDataInfo.ModelInfo.Junctions, pDataInfo.ModelInfo.Pipes, rCriticalPressure);
                            }
                        }

                        int nFinishedCount = 0;
                        foreach (PoundInfo p in pDataInfo.PoundInfos)
                        {
                            cancellationToken.ThrowIfCancellationRequested();
                            checkCancellation?.Invoke();

                            // Progress moves forward before any skip test, so skipped pounds still
                            // count toward the total.
                            reportProgress?.Invoke(++nFinishedCount, nTotalCount, "Running Valve Criticality simulation...");

                            HashSet<string> pAllClosedPipes = p.GetAllClosedPipes();
                            if (pAllClosedPipes == null || pAllClosedPipes.Count < 1)
                                continue;

                            bool bSkipPipe = false;

                            // A pound is evaluated only if every one of its pipes is known, active
                            // and has an initial status of 1, which is open. If any check fails,
                            // the pound keeps the result values it already had.
                            for (int i = 0; i < pAllClosedPipes.Count; i++)
                            {
                                string sClosedPipeID = pAllClosedPipes.ElementAt(i);
                                if (!pPipeDict.ContainsKey(sClosedPipeID))
                                {
                                    bSkipPipe = true;
                                    break;
                                }

                                if (!pPipeDict[sClosedPipeID].Active)
                                {
                                    bSkipPipe = true;
                                    break;
                                }

                                WaterEngineAPI.ENgetlinkvalue(pPipeDict[sClosedPipeID].NetworkIndex, LinkProperty.EN_INITSTATUS, out float rPipeStatus);

                                if (rPipeStatus != 1)
                                {
                                    bSkipPipe = true;
                                    break;
                                }
                            }

                            if(bSkipPipe)
                            {
                                continue;
                            }

                            // From here on, the return codes of the engine calls are stored in eEC
                            // but never checked.
                            ErrorCode eEC = WaterEngineAPI.ENclearreport();

                            for (int i = 0; i < pAllClosedPipes.Count; i++)
                            {
                                string sClosedPipeID = pAllClosedPipes.ElementAt(i);

                                // Status 0 closes the pipe. Every pipe closed here is reopened
                                // after the pound is evaluated.
                                eEC = WaterEngineAPI.ENsetlinkvalue(pPipeDict[sClosedPipeID].NetworkIndex, LinkProperty.EN_INITSTATUS, 0);
                            }


                            // When the break time is 0, the hydraulics are initialised again so
                            // that the closed statuses apply to the solve at time 0.
                            if (nBreakDuration == 0)
                                eErrorCode = WaterEngineAPI.ENinitH(SaveOptions.EN_NOSAVE);

                            bool bSkipCurPipe = false;

                            // No ENnextH is called between pounds, so each pound is solved at the
                            // same clock time as the baseline.
                            eErrorCode = WaterEngineAPI.ENrunH(out nHydraulicStep);

                            if (eErrorCode != ErrorCode.Success)
                            {
                                bSkipCurPipe = true;
                            }

                            int nLowPressureNodes = 0;
                            double rLowPressureDemand = 0;
                            int nHighFlowPipes = 0;
                            int nHighHeadlossPipes = 0;

                            Dictionary<string, float> pNodePressureDict = new Dictionary<string, float>();

                            foreach (var node in pDataInfo.ModelInfo.Junctions)
                            {
                                if (!node.Active)
                                    continue;

                                WaterEngineAPI.ENgetnodevalue(node.NetworkIndex, NodeProperty.EN_PRESSURE, out float lValue);

                                float rPressure = (float)lValue;
                                pNodePressureDict[node.AssetId] = rPressure;

                                // A junction counts as low pressure only if it is below the
                                // critical pressure and also has a positive demand. Its demand is
                                // added to the low-pressure demand total.
                                if (lValue < rCriticalPressure)
                                {
                                    WaterEngineAPI.ENgetnodevalue(node.NetworkIndex, NodeProperty.EN_DEMAND, out lValue);

                                    if (lValue > 0)
                                    {
                                        nLowPressureNodes++;
                                        rLowPressureDemand += lValue;
                                    }
                                }
                            }

                            // Only pounds that have at least one low-pressure pipe get an entry.
                            // The baseline set built earlier is passed in along with the pressures
                            // for this pound.
                            if (pPoundLowPressurePipeDict != null)
                            {
                                List<string> lowPressurePipes = this.GetPoundLowPressurePipes(pDataInfo.ModelInfo.Pipes, pNodePressureDict, rCriticalPressure, pPipeLowPressureSet);
                                if (lowPressurePipes != null && lowPressurePipes.Count > 0)
                                    pPoundLowPressurePipeDict[p.PoundID] = lowPressurePipes;
                            }

                            foreach (var pipe in pDataInfo.ModelInfo.Pipes)
                            {
                                if (!pipe.Active)
                                    continue;

                                WaterEngineAPI.ENgetlinkvalue(pipe.NetworkIndex, LinkProperty.EN_VELOCITY, out float lValue);
                                if (lValue > rHighFlowVelocity)
                                {
                                    nHighFlowPipes++;
                                }

                                // Pipes with zero length are skipped here, which avoids a division
                                // by zero. Example: a head loss of 3 over a length of 200 gives 3
                                // * 1000 / 200 = 15, which is above the default of 10, so the pipe
                                // is counted.
                                if (pipe.Length > 0)
                                {
                                    WaterEngineAPI.ENgetlinkvalue(pipe.NetworkIndex, LinkProperty.EN_HEADLOSS, out lValue);

                                    if (((float)lValue * 1000 / pipe.Length) > rHighFlowPer1000)
                                    {
                                        nHighHeadlossPipes++;
                                    }
                                }
                            }

                            // The results are reset before the disconnection summary is read. If
                            // the summary call fails, the pound shows no impacted demand and 100
                            // percent service availability.
                            p.ImpactedDmd = 0;
                            p.ImpactedJunctions = 0;
                            p.ImpactedPopulation = 0;
                            p.ServAvail = 100;
                            p.Resilience = 0;

                            bSkipCurPipe = true;

                            int nNumE100 = 0;
                            int nNumE200 = 0;
                            int nNumE300 = 0;

                            double rServLoss = 0;
                            double rNetworkDmdDelivered = 0;
                            double rImpactedDemand = 0;
                            double rRsilience = 0;

                            if (bSkipCurPipe)
                            {
                                // All outputs of this call are used only when it returns 0.
                                int nError = WaterEngineAPI.EXaw_GetDisconnectionSummary(out nNumE100, out nNumE200, out nNumE300,
                                    out rServLoss, out rNetworkDmdDelivered, out rImpactedDemand, out rRsilience);

                                if (nError == 0)
                                {
                                    // Flow units that come before LPS in the enum are the US
                                    // units. In that case the impacted demand is converted from
                                    // CFS; otherwise it is converted from LPS.
                                    if (eFlowUnit < FlowUnit.LPS)
                                    {
                                        p.ImpactedDmd = ModelUtl.FlowUnitConversion(rImpactedDemand, FlowUnit.CFS, eFlowUnit);

                                        //CFS to gallons per day
                                        double rGpd = ModelUtl.FlowUnitConversion(rImpactedDemand, FlowUnit.CFS, FlowUnit.GPM) * 60 * 24;
                                        // Example: an impacted demand equal to 1 GPM gives 1 * 60
                                        // * 24 = 1440 gallons per day. At 200 per capita that is
                                        // 7.2, which rounds up to 8 people.
                                        p.ImpactedPopulation = (int)Math.Ceiling(rGpd / rDemandPerCapital);
                                    }
                                    else
                                    {
                                        p.ImpactedDmd = ModelUtl.FlowUnitConversion(rImpactedDemand, FlowUnit.LPS, eFlowUnit);
                                        // For SI units the raw impacted demand is scaled by a
                                        // fixed factor before it is divided by the per-capita
                                        // demand.
                                        double rGpd = rImpactedDemand * 2.4465755457e+6;
                                        p.ImpactedPopulation = (int)Math.Ceiling(rGpd / rDemandPerCapital);
                                    }

                                    p.ImpactedDmd = Math.Round(p.ImpactedDmd, 2);

                                    // The impacted junction count is the difference between two of
                                    // the counts returned by the summary. Only a positive
                                    // difference sets service availability and reads the
                                    // disconnected links.
                                    p.ImpactedJunctions = nNumE300 - nNumE200;
                                    if (p.ImpactedJunctions > 0)
                                    {
                                        // Example: an impacted demand of 2 with rServLoss of 10
                                        // gives (1 - 0.2) * 100 = 80.
                                        p.ServAvail = Math.Round((1 - rImpactedDemand / rServLoss) * 100, 2);

                                        string sErrorMesg = "";
                                        // The disconnected links are read from the second report
                                        // file that was derived from the inp or output path. Any
                                        // error text from this read is discarded.
                                        p.DisconnectedLinks = this.ReadAdditionReportDisconnectedLinks(sRptFile2, ref sErrorMesg);
                                    }

                                    p.Resilience = Math.Round(rRsilience, 2);
                                }


                            }

                            p.LowPressureNode = nLowPressureNodes;
                            p.LowPresDmd = Math.Round(rLowPressureDemand, 2);
                            p.HighVelocityPipe = nHighFlowPipes;
                            p.HighHeadlossPipe = nHighHeadlossPipes;
                            // A pound counts as disrupting service only when the summary reported
                            // at least one impacted junction.
                            p.ServiceDisrupted = p.ImpactedJunctions > 0;

                            // Integer division truncates these percentages. Example: 3
                            // low-pressure nodes out of 40 junctions gives 300 / 40 = 7, not 7.5.
                            if (nJunCount > 0)
                                p.PerLowPresNode = 100 * nLowPressureNodes / nJunCount;

                            if (nPipeCount > 0)
                            {
                                p.PerHighLossPipe = 100 * nHighHeadlossPipes / nPipeCount;
                                p.PerHighVelPipe = 100 * nHighFlowPipes / nPipeCount;
                            }

                            for (int i = 0; i < pAllClosedPipes.Count; i++)
                            {
                                string sClosedPipeID = pAllClosedPipes.ElementAt(i);

                                // Every closed pipe is set back to status 1. This matches the open
                                // status checked earlier, so the next pound starts from the same
                                // network.
                                eEC = WaterEngineAPI.ENsetlinkvalue(pPipeDict[sClosedPipeID].NetworkIndex, LinkProperty.EN_INITSTATUS, 1);
                            }

                        }

                        // Only the single break time is analysed. If the simulation ends before
                        // reaching that time, no pound is evaluated and the run still reports
                        // success.
                        break;
                    }

                    // Before the break time is reached, the hydraulics are solved and advanced one
                    // step at a time. The loop ends when ENnextH returns a step of 0.
                    WaterEngineAPI.ENrunH(out nHydraulicStep);
                    WaterEngineAPI.ENnextH(out nTimeStep);
                }
                while (nTimeStep > 0);

                WaterEngineAPI.ENcloseH();
                return new ValveCriticalityRunResult(true, string.Empty);
            }
            catch (OperationCanceledException)
            {
                // Cancellation is passed on to the caller instead of being turned into a failed
                // result.
                throw;
            }
            catch (Exception ex)
            {
                // Other exceptions become a failed result that carries ErrorCode.Success and a
                // fixed diagnostic message.
                return new ValveCriticalityRunResult(false, ex.Message, ErrorCode.Success, null, "Valve Criticality native simulation failed.");
            }
            finally
            {
                if (bInit)
                    WaterEngineAPI.ENclose();
            }
        }







        /// <summary>
        /// Runs the live model and reports its progress.
        /// </summary>
        /// <param name="inpFile">The inp file to run.</param>
        /// <param name="sErrMsg">Receives an error message.</param>
        /// <param name="sOutfile">Optional output file path.</param>
        /// <param name="bLiveOutputName">Whether the live report and output extensions are used.</param>
        /// <param name="bSilentRun">Whether the report is not opened on failure.</param>
        /// <param name="nAppendFlag">Append flag passed to the engine.</param>
        /// <returns>true when the run succeeded or was canceled; otherwise false.</returns>
        public bool RunLiveModel(string inpFile, ref string sErrMsg, string sOutfile = "", bool bLiveOutputName = true, bool bSilentRun = false, int nAppendFlag = 0)
        {
            bool bInit = false;
            sErrMsg = "";

            // The callback copies the engine's message and percentage into ProgressStatusInfo and
            // reports the percentage through its Worker. It is passed to the engine only when
            // ProgressStatusInfo exists.
            CyneTra.Application.Engine.EngineCallback.ProgressCallback progressCallback = new CyneTra.Application.Engine.EngineCallback.ProgressCallback((nPrecentage, sMessage) =>
            {
                if (this.ProgressStatusInfo != null)
                {
                    this.ProgressStatusInfo.Message = sMessage;

                    int progressPercentage = 100 * nPrecentage / 100;
                    this.ProgressStatusInfo.HighestPercentageReached = progressPercentage;
                    this.ProgressStatusInfo.Worker.ReportProgress(progressPercentage);
                }
            }
            );

            try
            {
                string sRptFile = "";
                string sOutFile = "";
                if (bLiveOutputName)
                {
                    // With live names, model.inp gives model.liverpt and model.liveout. If an
                    // output path is given, the report path is taken from it by replacing
                    // ".liveout".
                    sRptFile = inpFile.Replace(".inp", ".liverpt");
                    sOutFile = sOutfile;
                    if (string.IsNullOrEmpty(sOutFile))
                    {
                        sOutFile = inpFile.Replace(".inp", ".liveout");
                    }
                    else
                    {
                        sRptFile = sOutFile.Replace(".liveout", ".liverpt");
                    }
                }
                else
                {
                    // Without live names, the standard rpt and out extensions are used, following
                    // the same rules.
                    sRptFile = inpFile.Replace(".inp", ".rpt");
                    sOutFile = sOutfile;
                    if (string.IsNullOrEmpty(sOutFile))
                    {
                        sOutFile = inpFile.Replace(".inp", ".out");
                    }
                    else
                    {
                        sRptFile = sOutFile.Replace(".out", ".rpt");
                    }
                }

                ErrorCode eErrorCode = ErrorCode.Success;

                if (this.ProgressStatusInfo != null)
                {
                    // One engine call runs the whole simulation, so no separate open, initialise
                    // or close steps happen in this method.
                    eErrorCode = WaterEngineAPI.epanet_liverun(inpFile, sRptFile, sOutFile, nAppendFlag, progressCallback);
                }
                else
                {
                    eErrorCode = WaterEngineAPI.epanet_liverun(inpFile, sRptFile, sOutFile, nAppendFlag, null);
                }

                // A canceled run shows an information message and still returns true.
                if (eErrorCode == ErrorCode.CANCELED)
                {
                    ServiceModule.ShowMsg("ATLive run canceled.", MessageCategory.Information, eErrorCode);
                }
                else if ((int)eErrorCode > 100)
                {
                    WaterEngineAPI.ENreport();
                    WaterEngineAPI.ENclose();

                    bInit = false;
                    // In a silent run the report is not opened, but the error message is still
                    // shown.
                    if (!bSilentRun)
                        this.OpenReport(sRptFile);

                    ServiceModule.ShowMsg(string.Format("Unable to run live model. {0}", GetRunErrorMessage(eErrorCode)), MessageCategory.Error, eErrorCode);
                    return false;
                }

                return true;
            }
            catch (Exception ex)
            {
                // Exceptions are shown as warnings and the method returns false.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
                return false;
            }
            finally
            {
                if (bInit)
                    WaterEngineAPI.ENclose();
            }
        }

    }
}
