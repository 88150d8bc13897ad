/*
 * Runs a fire flow capacity sweep on the hydraulic engine for one target junction, and reads index
 * and timing data from binary result files. RunFFCapacityCurve first saves the junction's engine
 * values and runs a baseline solve. It then forces a large emitter to find an upper demand bound,
 * re-solves at rising base demands to collect demand and pressure points into the fire flow
 * option, and writes the saved values back. GetCritialJunction and the two
 * GetFirstPatternMultiplier overloads read the current engine solution and the model's patterns.
 * The report methods each open an output file for reading with shared access, seek to fixed or
 * computed offsets, and report failure through a false or sentinel return plus an error message;
 * all but the surge reader check a fixed marker value.
 */
using Unity; 
using CyneTra.Core; 
using CyneTra.Core.Utl;
using System; 
using System.Collections.Generic; 
using System.Linq; 
using System.Threading.Tasks; 
using System.Diagnostics; 
using System.Windows; 
using System.IO; 
using System.Text.Json; 
using Task= System.Threading.Tasks.Task;
using Application= System.Windows.Application;

using CyneTra.Core.Info; 
using CyneTra.Core.Water;
using Junction = CyneTra.Core.Water.Junction;
using CyneTra.EntityFrameworkCore;
using CyneTra.Application.Engine;
using CyneTra.Core.Common;
using CyneTra.Core.SWMM;

namespace CyneTra.Application
{
    public partial class ModelService : BaseService, IModelService
    {
        #region model run
        /// <summary>
        /// Builds ffInfo.FireflowCapacityCurve as demand (X) against pressure (Y) points for the
        /// configured target junction. Returns false only when the engine cannot be opened or
        /// initialized. A missing option, an empty or unknown junction ID, a failed baseline, or a
        /// non-positive pressure or flow leaves the curve unset and still returns true.
        /// </summary>
        private bool RunFFCapacityCurve(float rElvUnitConverter)
        {
            OptionFireflowCapacityCurve ffInfo = ModelInfo.OptionFireflowCapacityCurve;
            // bGo starts as whether the option exists and is cleared by each failed precondition;
            // the engine block below runs only if the option exists, the ID is non-empty and the
            // junction is found.
            bool bGo = (ffInfo != null);

            string sTargetJunctionID = "";
            if (bGo) {
                sTargetJunctionID = ModelInfo.OptionFireflowCapacityCurve.JunctionID;
                if (string.IsNullOrEmpty(sTargetJunctionID)) {
                    ServiceModule.ShowMsg("Fire Flow Capacity Curve: the target junction ID is empty. ", MessageCategory.Error);
                    bGo = false;
                }
            }

            Junction targetJunction = null;
            if (bGo) {
                // Matches AssetId exactly; with duplicate IDs the first junction in
                // ModelInfo.Junctions wins.
                targetJunction = ModelInfo.Junctions.FirstOrDefault(p => p.AssetId == sTargetJunctionID);
                if (targetJunction == null) {
                    ServiceModule.ShowMsg("Fire Flow Capacity Curve: could not find the target junction record.", MessageCategory.Error);
                    bGo = false;
                }
            }

            // rEmitter, rBaseDemand and rPattern keep the junction's original engine values so
            // they can be written back after the sweep changes them.
            float rElv = 0, rEmitter = 0, rBaseDemand = 0, rPattern = 0, rFlow = 0, rPress = 0;
            ErrorCode err = ErrorCode.Ok;
            if (bGo) {
                // keep the target junction's original values
                WaterEngineAPI.ENgetnodevalue(targetJunction.NetworkIndex, NodeProperty.EN_ELEVATION, out rElv);
                WaterEngineAPI.ENgetnodevalue(targetJunction.NetworkIndex, NodeProperty.EN_EMITTER, out rEmitter);
                WaterEngineAPI.ENgetnodevalue(targetJunction.NetworkIndex, NodeProperty.EN_BASEDEMAND, out rBaseDemand);
                WaterEngineAPI.ENgetnodevalue(targetJunction.NetworkIndex, NodeProperty.EN_PATTERN, out rPattern);

                // running the model
                err = WaterEngineAPI.ENopenH();
                // Each solve below opens, initializes and runs the engine on its own. A failed
                // open or initialize returns false at once, before the saved junction values are
                // written back.
                if (err != ErrorCode.Ok) {
                    ServiceModule.ShowMsg("Unable to open hydraulic model. " + GetRunErrorMessage(err), MessageCategory.Debug, err);
                    return false;
                }
                err = WaterEngineAPI.ENinitH(SaveOptions.EN_NOSAVE);
                if (err != ErrorCode.Ok) {
                    ServiceModule.ShowMsg("Unable to initialize hydraulic model. " + GetRunErrorMessage(err), MessageCategory.Debug, err);
                    return false;
                }
                int iter;
                err = WaterEngineAPI.ENrunH(out iter);
                // Result codes comparing above Warning6NotConverged count as a failed baseline; Ok
                // and the warning codes up to that value let the run continue.
                if (err > ErrorCode.Warning6NotConverged) {
                    ServiceModule.ShowMsg("Unable to run fire flow capacity curve.", MessageCategory.Debug, err);
                    bGo = false;
                }

                if (bGo) {
                    err = WaterEngineAPI.ENgetnodevalue(targetJunction.NetworkIndex, NodeProperty.EN_DEMAND, out rFlow);
                    err = WaterEngineAPI.ENgetnodevalue(targetJunction.NetworkIndex, NodeProperty.EN_PRESSURE, out rPress);
                    // A baseline pressure of zero or below clears bGo. This skips the demand
                    // sweep, but the emitter test and the restore steps below still run.
                    if (rPress <= 0) {
                        ServiceModule.ShowMsg("Unable to run fire flow capacity curve due to target junction's nagative pressure.", MessageCategory.Debug, err);
                        bGo = false;
                    }
                }

                // Points are added in the order they are solved, so X rises from zero.
                List<CurvePoint> lstPoints = new List<CurvePoint>();

                // use a large emitter coefficient to test system's capacity
                err = WaterEngineAPI.ENsetnodevalue(targetJunction.NetworkIndex, NodeProperty.EN_EMITTER, 50000f);

                // running the model
                err = WaterEngineAPI.ENopenH();
                if (err != ErrorCode.Ok) {
                    ServiceModule.ShowMsg("Unable to open hydraulic model. " + GetRunErrorMessage(err), MessageCategory.Debug, err);
                    return false;
                }
                err = WaterEngineAPI.ENinitH(SaveOptions.EN_NOSAVE);
                if (err != ErrorCode.Ok) {
                    ServiceModule.ShowMsg("Unable to initialize hydraulic model. " + GetRunErrorMessage(err), MessageCategory.Debug, err);
                    return false;
                }
                // With the emitter coefficient forced to 50000, the demand read from this run
                // becomes rNoLeakageFlow. That value is the upper bound of both sweeps and the X
                // of the closing zero-pressure point.
                err = WaterEngineAPI.ENrunH(out iter);

                // get the no leakage demand
                float rNoLeakageFlow = 0;
                err = WaterEngineAPI.ENgetnodevalue(targetJunction.NetworkIndex, NodeProperty.EN_DEMAND, out rNoLeakageFlow);
                // A bound of zero or less leaves no demand range to sweep, so bGo is cleared.
                if (rNoLeakageFlow <= 0) {
                    ServiceModule.ShowMsg("Unable to run fire flow capacity curve due to target junction's nagative flow.", MessageCategory.Debug, err);
                    bGo = false;
                }

                // recover the emitter coefficient and clear the pattern
                err = WaterEngineAPI.ENsetnodevalue(targetJunction.NetworkIndex, NodeProperty.EN_EMITTER, rEmitter);
                // Pattern index 0 is set for the sweep, and the original pattern and base demand
                // are written back at the end.
                err = WaterEngineAPI.ENsetnodevalue(targetJunction.NetworkIndex, NodeProperty.EN_PATTERN, 0);

                if (bGo) {
                    // IntervalMethod splits the range into equal steps; otherwise fixed steps of
                    // ffInfo.Increment are used.
                    if (ffInfo.IntervalMethod) {
                        // running the model
                        int nInternals = ffInfo.Internals;
                        // Interval counts below 2 become 1, giving only the points at zero and at
                        // the full bound.
                        if (nInternals <= 1)
                            nInternals = 1;

                        float rLastHead = 0;
                        for (int i = 0; i < nInternals + 1; i++) {
                            // Worked example: rNoLeakageFlow 100 and 4 intervals give demands 0,
                            // 25, 50, 75 and 100, so there are at most nInternals + 1 points.
                            float rDemandX = rNoLeakageFlow * i / nInternals;
                            WaterEngineAPI.ENsetnodevalue(targetJunction.NetworkIndex, NodeProperty.EN_BASEDEMAND, rDemandX);

                            err = WaterEngineAPI.ENopenH();
                            if (err != ErrorCode.Ok) {
                                ServiceModule.ShowMsg("Unable to open hydraulic model. " + GetRunErrorMessage(err), MessageCategory.Debug, err);
                                return false;
                            }
                            err = WaterEngineAPI.ENinitH(SaveOptions.EN_NOSAVE);
                            if (err != ErrorCode.Ok) {
                                ServiceModule.ShowMsg("Unable to initialize hydraulic model. " + GetRunErrorMessage(err), MessageCategory.Debug, err);
                                return false;
                            }
                            err = WaterEngineAPI.ENrunH(out iter);

                            float rPressX = 0;
                            err = WaterEngineAPI.ENgetnodevalue(targetJunction.NetworkIndex, NodeProperty.EN_PRESSURE, out rPressX);

                            // The stop threshold shrinks as the interval count grows (0.1 / 4 =
                            // 0.025 in the example), so finer sweeps accept smaller pressure drops
                            // between steps.
                            float minDelta = 0.1f / nInternals;
                            // From the second point on, the sweep stops before recording a point
                            // whose pressure fell by less than minDelta from the previous one; a
                            // rise in pressure also stops it.
                            if (i != 0 && rLastHead - rPressX < minDelta) {
                                break;
                            }
                            rLastHead = rPressX;

                            lstPoints.Add(new CurvePoint() { X = rDemandX, Y = rPressX });
                        }

                        // The list replaces any earlier curve on the option object, even if it
                        // holds a single point.
                        ffInfo.FireflowCapacityCurve = lstPoints;

                    } else {
                        float rDemandMultiplier = ModelInfo.OptionHydraulic.DemandMultiplier;
                        rDemandMultiplier = GetFirstPatternMultiplier(
                            (ModelInfo.OptionHydraulic.DefaultDemandPatternId), rDemandMultiplier);
                        if (rDemandMultiplier <= 0) rDemandMultiplier = 1;

                        // Worked example: with rNoLeakageFlow 100 and Increment 30, the demands
                        // tried are 0, 30, 60 and 90; 120 reaches the bound and ends the loop.
                        float rIncrement = ffInfo.Increment;
                        float rDemandX0 = 0;
                        int nTimes = 0;
                        float rLastHead = 0;
                        bool bloop = true;
                        // The loop ends on reaching the bound, after 50 recorded points, or when
                        // pressure drops by less than 0.1 between steps. An Increment of zero
                        // repeats demand 0, so the pressure check ends the loop on the second
                        // pass.
                        while (bloop) {
                            if (rDemandX0 >= rNoLeakageFlow) {
                                break;
                            }
                            if (nTimes >= 50)
                                break;

                            float rDemandX = rDemandX0;
                            WaterEngineAPI.ENsetnodevalue(targetJunction.NetworkIndex, NodeProperty.EN_BASEDEMAND, rDemandX);

                            err = WaterEngineAPI.ENopenH();
                            if (err != ErrorCode.Ok) {
                                ServiceModule.ShowMsg("Unable to open hydraulic model. " + GetRunErrorMessage(err), MessageCategory.Debug, err);
                                return false;
                            }
                            err = WaterEngineAPI.ENinitH(SaveOptions.EN_NOSAVE);
                            if (err != ErrorCode.Ok) {
                                ServiceModule.ShowMsg("Unable to initialize hydraulic model. " + GetRunErrorMessage(err), MessageCategory.Debug, err);
                                return false;
                            }
                            err = WaterEngineAPI.ENrunH(out iter);

                            float rPressX = 0;
                            err = WaterEngineAPI.ENgetnodevalue(targetJunction.NetworkIndex, NodeProperty.EN_PRESSURE, out rPressX);

                            // Here the threshold is a fixed 0.1 rather than one scaled by a count,
                            // and the first point at demand 0 is always recorded.
                            if (nTimes != 0 && rLastHead - rPressX < 0.1) {
                                break;
                            }
                            rLastHead = rPressX;

                            lstPoints.Add(new CurvePoint() { X = rDemandX0, Y = rPressX });

                            rDemandX0 += rIncrement;
                            nTimes++;
                        }

                        // The closing point at the bound with zero pressure is added when the last
                        // recorded pressure is positive. rLastHead holds the last recorded point's
                        // pressure, because a break from the pressure check happens before it is
                        // updated.
                        if (rLastHead > 0 && nTimes <= 50) {
                            lstPoints.Add(new CurvePoint() { X = rNoLeakageFlow, Y = 0 });
                        }

                        // This branch restores the emitter, pattern and base demand itself; the
                        // pattern and base demand are written again after both branches.
                        err = WaterEngineAPI.ENsetnodevalue(targetJunction.NetworkIndex, NodeProperty.EN_EMITTER, rEmitter);
                        err = WaterEngineAPI.ENsetnodevalue(targetJunction.NetworkIndex, NodeProperty.EN_PATTERN, rPattern);
                        WaterEngineAPI.ENsetnodevalue(targetJunction.NetworkIndex, NodeProperty.EN_BASEDEMAND, rBaseDemand);

                        ffInfo.FireflowCapacityCurve = lstPoints;

                    }
                }

                // Runs on every path that reaches here, including when bGo was cleared, so the
                // junction's pattern and base demand return to their saved values; the emitter was
                // restored earlier.
                err = WaterEngineAPI.ENsetnodevalue(targetJunction.NetworkIndex, NodeProperty.EN_PATTERN, rPattern);
                WaterEngineAPI.ENsetnodevalue(targetJunction.NetworkIndex, NodeProperty.EN_BASEDEMAND, rBaseDemand);

                // Closes the hydraulic engine once, after all solves in this call.
                err = WaterEngineAPI.ENcloseH();
            }

            // True here means no open or initialize step failed, not that a curve was built;
            // ffInfo.FireflowCapacityCurve shows whether one was.
            return true;
        }

        /// <summary>
        /// Finds the lowest-pressure junction in the engine's current solution, so a hydraulic
        /// solve must already be loaded. Only active junctions other than sJctID whose AssetId is a
        /// key of pFFDict are considered. Returns false only when ModelInfo.FireflowDemands is
        /// null, leaving the ref outputs unchanged; if no junction qualifies, it returns true with
        /// an empty ID and pressure 0.
        /// </summary>
        private bool GetCritialJunction(string sJctID, Dictionary<string, FireflowRecord> pFFDict, ref string sCritialJct, ref float rCriticalPress)
        {
            if (ModelInfo.FireflowDemands == null)
                return false;

            sCritialJct = "";
            rCriticalPress = 0;

            foreach (Junction jctTmp in ModelInfo.Junctions) {
                if (!jctTmp.Active)
                    continue;

                if (jctTmp.AssetId == sJctID)
                    continue;

                if (!pFFDict.ContainsKey(jctTmp.AssetId))
                    continue;

                float rPress = 0;
                WaterEngineAPI.ENgetnodevalue(jctTmp.NetworkIndex, NodeProperty.EN_PRESSURE, out rPress);

                // The first qualifying junction seeds the minimum; the strict comparison keeps the
                // earlier junction on ties.
                if (string.IsNullOrEmpty(sCritialJct)) {
                    sCritialJct = jctTmp.AssetId;
                    rCriticalPress = rPress;

                } else if (rPress < rCriticalPress) {
                    sCritialJct = jctTmp.AssetId;
                    rCriticalPress = rPress;
                }
            }

            return true;
        }

        /// <summary>
        /// Returns the first value of the pattern whose ID matches. It returns rDefaultMuiplier
        /// when the ID is empty, the model or pattern list is null, no pattern matches, or the
        /// pattern has no values. A first value of 0 becomes 1, not the default: a pattern starting
        /// with 0 and a default of 2.5 yields 1.
        /// </summary>
        private float GetFirstPatternMultiplier(string sPatternID, float rDefaultMuiplier = 1)
        {
            float rMultiplier = rDefaultMuiplier;
            if (string.IsNullOrEmpty(sPatternID))
                return rMultiplier;
            if (ModelInfo == null)
                return rMultiplier;
            if (ModelInfo.Patterns == null)
                return rMultiplier;

            Pattern ptn = ModelInfo.Patterns.FirstOrDefault(p => p.ID == sPatternID);
            if (ptn == null)
                return rMultiplier;
            if (ptn.Values.Count() < 1)
                return rMultiplier;

            rMultiplier = ptn.Values[0];
            if (rMultiplier == 0)
                rMultiplier = 1;
            return rMultiplier;
        }

        /// <summary>
        /// Same lookup by 1-based position, so PatternIndex 1 reads ModelInfo.Patterns[0]. Indices
        /// below 1 or above the pattern count, missing data and a first value of 0 all give 1.
        /// </summary>
        private float GetFirstPatternMultiplier(int PatternIndex)
        {
            float rMultiplier = 1;
            if (PatternIndex < 1)
                return rMultiplier;
            if (ModelInfo == null)
                return rMultiplier;
            if (ModelInfo.Patterns == null)
                return rMultiplier;
            if (ModelInfo.Patterns.Count < PatternIndex)
                return rMultiplier;

            Pattern ptn = ModelInfo.Patterns[PatternIndex - 1];
            if (ptn == null)
                return rMultiplier;
            if (ptn.Values.Count() < 1)
                return rMultiplier;

            rMultiplier = ptn.Values[0];
            if (rMultiplier == 0)
                rMultiplier = 1;

            return rMultiplier;
        }
        #endregion

        #region report



        /// <summary>
        /// Gets the asset's index in an out file
        /// </summary>
        /// <param name="sOutputFile">Output file path</param>
        /// <param name="bIsNode">TRUE is Node, otherwise: Link</param>
        /// <param name="sID">Node's or Link's ID</param>
        /// <returns>Node's or Link's index in output file, otherwise 0 </returns>
        public int GetAssetOutputIndex(string sOutputFile, bool bIsNode, string sID, ref string sErrMessage)
        {
            // 0 means not found because found indexes are 1-based. It is also returned for a
            // missing file, a wrong marker or a read error, and only the last two set sErrMessage.
            int nNodeIndex = 0;
            sErrMessage = "";
            if (!File.Exists(sOutputFile))
                return nNodeIndex;

            // FileShare.ReadWrite lets the file be read while another process has it open for
            // writing. The stream and reader are created before the try, so a failure to open
            // reaches the caller as an exception instead of through sErrMessage.
            FileStream fs = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader br = new BinaryReader(fs);

            try {
                int magicNum1 = br.ReadInt32();
                // The first int must equal this fixed marker value or the file is rejected.
                if (!(magicNum1 == 516114521)) {
                    sErrMessage = "Invalid output file.";
                    return nNodeIndex;
                }

                int iVersion;
                iVersion = br.ReadInt32();
                int iNodeCountNum;
                iNodeCountNum = br.ReadInt32();
                int iTankCountNum;
                iTankCountNum = br.ReadInt32();
                int iLinkCountNum;
                iLinkCountNum = br.ReadInt32();
                int iPumpCountNum;
                iPumpCountNum = br.ReadInt32();
                int iValveCountNum;
                iValveCountNum = br.ReadInt32();

                // Only the node and link counts from the header are used here; the seeks below set
                // the position directly.
                if (bIsNode) {
                    // Node IDs are expected from byte offset 884 as fixed 32-character records.
                    fs.Seek(884L, SeekOrigin.Begin);

                    char[] arrNodeID = new char[32];
                    for (int i = 1; i <= iNodeCountNum; i++) {
                        arrNodeID = br.ReadChars(32);
                        string sNodeID = string.Concat(arrNodeID);
                        // IDs shorter than 32 characters are padded with null characters, which
                        // are trimmed before the exact, case-sensitive comparison.
                        sNodeID = sNodeID.TrimEnd('\0');

                        if (sNodeID == sID)
                            return i;
                    }
                }
                // Link
                else {
                    // Link IDs follow all node IDs: with 10 nodes they start at 884 + 32 * 10 =
                    // 1204.
                    fs.Seek(884L + 32 * iNodeCountNum, SeekOrigin.Begin);

                    char[] arrLinkID = new char[32];
                    for (int i = 1; i <= iLinkCountNum; i++) {
                        arrLinkID = br.ReadChars(32);
                        string sLinkID = string.Concat(arrLinkID);
                        sLinkID = sLinkID.TrimEnd('\0');

                        if (sLinkID == sID)
                            return i;
                    }
                }
                // Reached when no ID matches, including when the relevant count is zero or
                // negative.
                return nNodeIndex;
            } catch (Exception ex) {
                sErrMessage = ex.Message;
                return nNodeIndex;
            } finally {
                // The finally block closes the reader and stream on every return inside the try,
                // including the early marker return.
                br.Close();
                fs.Close();
            }
        }

        /// <summary>
        /// Gets the asset's index in an SWMM out file
        /// </summary>
        /// <param name="sOutputFile">Output file path</param>
        /// <param name="nSectionType">Section type</param>
        /// <param name="sID">Asset's ID</param>
        /// <returns>Index in out file</returns>
        public int GetAssetOutputIndex(string sOutputFile, SWMMOutputSectionType nSectionType, string sID, 
            ref string sErrMessage)
        {
            // This overload returns a 0-based position within the requested section. It returns -1
            // for a missing file, a wrong marker, an absent ID or a read error, and sets
            // sErrMessage for all of these except the absent ID.
            int nIndex = -1;
            sErrMessage = "";
            if (!File.Exists(sOutputFile)) {
                sErrMessage = "Output file doesn't exist.";
                return nIndex;
            }

            FileStream fs = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader br = new BinaryReader(fs);
            try {
                int magicNum1 = br.ReadInt32();
                // The first int must equal this fixed marker, which differs from the marker
                // checked for the water output file.
                if (!(magicNum1 == 516114522)) {
                    sErrMessage = "Invalid output file.";
                    return nIndex;
                }

                int iVersion;
                iVersion = br.ReadInt32();
                int iFlowUnitFlag;
                iFlowUnitFlag = br.ReadInt32();
                int iSubcatchmentCountNum;
                iSubcatchmentCountNum = br.ReadInt32();
                int iNodeCountNum;
                iNodeCountNum = br.ReadInt32();
                int iLinkCountNum;
                iLinkCountNum = br.ReadInt32();
                int iPollutantCountNum;
                iPollutantCountNum = br.ReadInt32();

                // sub-catchments
                string[] sSubCatIDs = null;
                float[,] objSubcatchVals = null;
                // Sections are read in order: subcatchments, nodes, links, then pollutants. Each
                // ID is an int length followed by that many characters, so reaching a later
                // section means reading every ID of the earlier ones.
                if (iSubcatchmentCountNum > 0) {
                    sSubCatIDs = new string[iSubcatchmentCountNum];
                    // Rainfall, Snow depth, Evap. losses, Infil loss, Runoff, Groundwater flow, Groundwater elevation, Soil Moisture, Pollutant Conc.
                    objSubcatchVals = new float[iSubcatchmentCountNum, 8 + iPollutantCountNum];

                    for (int i = 0; i < iSubcatchmentCountNum; i++) {
                        int nIDLength = br.ReadInt32();
                        sSubCatIDs[i] = new string(br.ReadChars(nIDLength));

                        if (nSectionType == SWMMOutputSectionType.eSubCatchment) {
                            if (sID == sSubCatIDs[i]) {
                                // Returns at the first match, so with duplicate IDs the earliest
                                // one in the section wins.
                                return i;
                            }
                        }
                    }
                }

                string[] sNodeIDs = null;
                float[,] objNodeVals = null;
                if (iNodeCountNum > 0) {
                    sNodeIDs = new string[iNodeCountNum];
                    // Depth, Head, Volume, Latoral Inflow, Total Inflow, Overflow, Pollutant Conc.
                    objNodeVals = new float[iNodeCountNum, 6 + iPollutantCountNum];

                    for (int i = 0; i < iNodeCountNum; i++) {
                        int nIDLength = br.ReadInt32();
                        sNodeIDs[i] = new string(br.ReadChars(nIDLength));

                        if (nSectionType == SWMMOutputSectionType.eNode) {
                            if (sID == sNodeIDs[i]) {
                                return i;
                            }
                        }
                    }
                }

                string[] sLinkIDs = null;
                float[,] objLinkVals = null;
                if (iLinkCountNum > 0) {
                    sLinkIDs = new string[iLinkCountNum];
                    // Flow, Velocity, Depth, Capacity, Pollutant Conc.
                    objLinkVals = new float[iLinkCountNum, 5 + iPollutantCountNum];

                    for (int i = 0; i < iLinkCountNum; i++) {
                        int nIDLength = br.ReadInt32();
                        sLinkIDs[i] = new string(br.ReadChars(nIDLength));

                        if (nSectionType == SWMMOutputSectionType.eLink) {
                            if (sID == sLinkIDs[i]) {
                                return i;
                            }
                        }
                    }
                }

                string[] sPollutantIDs = null;
                int[] iPollutantUnits = null;
                if (iPollutantCountNum > 0) {
                    sPollutantIDs = new string[iPollutantCountNum];
                    iPollutantUnits = new int[iPollutantCountNum];

                    for (int i = 0; i < iPollutantCountNum; i++) {
                        int nIDLength = br.ReadInt32();
                        sPollutantIDs[i] = new string(br.ReadChars(nIDLength));

                        if (nSectionType == SWMMOutputSectionType.ePollutant) {
                            if (sID == sPollutantIDs[i]) {
                                return i;
                            }
                        }
                    }

                    // Pollutant unit codes are read only when no pollutant ID matched the search.
                    for (int i = 0; i < iPollutantCountNum; i++) {
                        iPollutantUnits[i] = br.ReadInt32();
                    }

                }

                return nIndex;
            } catch (Exception ex) {
                sErrMessage = ex.Message;
                return nIndex;
            } finally {
                br.Close();
                fs.Close();
            }
        }

        /// <summary>
        /// Reads SWMM output timing from the end of the file: start time, reporting step and total
        /// step count. Returns false without setting sErrMessage when the file is missing.
        /// </summary>
        public bool ReadSWMMOutputTimeInfo(string sOutputFile, ref double nStartTime,
            ref long nStepTime, ref long nTotalStep, ref string sErrMessage)
        {
            if (!File.Exists(sOutputFile))
                return false;

            FileStream fs = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader br = new BinaryReader(fs);
            try {
                //read the total output step
                long flength = fs.Length;

                // The last 16 bytes hold four ints: a byte position, the step count, an error flag
                // and the marker. A file of 10000 bytes is read from byte 9984.
                fs.Seek(flength - 4 * 4, SeekOrigin.Begin);

                long iStart = br.ReadInt32();
                nTotalStep = br.ReadInt32();
                int iErrCodeFlag = br.ReadInt32();
                int iMagicNum = br.ReadInt32();
                // For this file the marker is taken from the end of the file, not from the start.
                if (!(iMagicNum == 516114522)) {
                    sErrMessage = "Invalid output file.";
                    return false;
                }

                // The start time double and step int sit in the 12 bytes just before the stored
                // position. With a position of 5000, the double is read at 4988 and the int at
                // 4996, ending at byte 5000.
                fs.Seek(iStart - 4 - 8, SeekOrigin.Begin);

                nStartTime = br.ReadDouble();
                nStepTime = br.ReadInt32();

                return true;
            } catch (Exception ex) {
                sErrMessage = ex.Message;
                return false;
            } finally {
                br.Close();
                fs.Close();
            }
        }

        /// <summary>
        /// Get surge output time information
        /// </summary>
        /// <param name="sOutputFile">surge output file path</param>
        /// <param name="rStartTime">start time of simulation</param>
        /// <param name="rStepTime">reporting time step</param>
        /// <param name="nTotalStep">report step number</param>
        /// <param name="sErrMessage">error message</param>
        /// <returns>true/false: succeed/fail</returns>
        public bool ReadSurgeOutputTimeInfo(string sOutputFile, ref double rStartTime, ref double rStepTime,
            ref long nTotalStep, ref string sErrMessage)
        {
            sErrMessage = "";
            if (!File.Exists(sOutputFile)) {
                sErrMessage = "Output file doesn't exist.";
                return false;
            }

            FileStream fs = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader br = new BinaryReader(fs);
            try {
                long lngFileLength = fs.Length;

                // No marker is checked here: the step count is the first int, followed by five
                // ints that only advance the position.
                nTotalStep = br.ReadInt32();

                long i1, i2, i3, i4, i5; // values not used by the interface, but useful to identify the struct and the file.
                i1 = br.ReadInt32();     //  #Nodes
                i2 = br.ReadInt32();     //  #Links
                i3 = br.ReadInt32();     //  #Pumps
                i4 = br.ReadInt32();     //  #Valves
                i5 = br.ReadInt32();
                // The reads put the start time at byte 24, the double held in dblTS at 32 and the
                // reporting step at 40, all as 8-byte doubles.
                rStartTime = br.ReadDouble();
                double dblTS = br.ReadDouble();
                rStepTime = br.ReadDouble();
                // A step of zero or less is rejected, but nTotalStep and rStartTime have already
                // been written to the caller's variables.
                if (rStepTime <= 0) {
                    sErrMessage = "Invalid reporting time step.";
                    return false;
                }

                return true;
            } catch (Exception ex) {
                sErrMessage = ex.Message;
                return false;
            } finally {
                br.Close();
                fs.Close();
            }
        }

        /// <summary>
        /// Reads the water output file's start time, reporting step and duration as ints. Returns
        /// false without setting sErrMessage when the file is missing.
        /// </summary>
        public bool ReadOutputTimeInfo(string sOutputFile, ref int nStartTime, ref int nStepTime, ref int nDuration, ref string sErrMessage)
        {
            sErrMessage = "";
            if (!File.Exists(sOutputFile))
                return false;

            FileStream fs = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader br = new BinaryReader(fs);
            try {
                int MagicNum1;
                MagicNum1 = br.ReadInt32();
                if (!(MagicNum1 == 516114521)) {
                    sErrMessage = "Invalid output file.";
                    return false;
                }

                int Version;
                Version = br.ReadInt32();
                int NodeCountNum;
                NodeCountNum = br.ReadInt32();
                int TankCountNum;
                TankCountNum = br.ReadInt32();
                int LinkCountNum;
                LinkCountNum = br.ReadInt32();
                int PumpCountNum;
                PumpCountNum = br.ReadInt32();
                int ValveCountNum;
                ValveCountNum = br.ReadInt32();
                // The seven header ints end at byte 28, and the reader then jumps to byte 48, so
                // the start time, step and duration come from bytes 48, 52 and 56.
                fs.Seek(48L, SeekOrigin.Begin);

                nStartTime = br.ReadInt32();
                nStepTime = br.ReadInt32();
                nDuration = br.ReadInt32();
                // The outputs are written before the step check, so callers must test the return
                // value before using them.
                if (nStepTime <= 0) {
                    sErrMessage = "Invalid reporting time step.";
                    return false;
                }

                return true;
            } catch (Exception ex) {
                sErrMessage = ex.Message;
                return false;
            } finally {
                br.Close();
                fs.Close();
            }
        }

        #endregion
    }
}
