/*
 * Links the in-memory Water and SWMM models held by this service (ModelInfo and SWMMModelInfo) to
 * file loading and to runs of the water engine. For the Water or SWMM side chosen by a flag, the
 * code reads or writes the WKid value, rewrites SWMM file references relative to a project folder,
 * and loads or merges an INP file into the held model. The private index routines ask the engine,
 * while it has a project open, for each asset's node or link index and store it on the asset. The
 * steady-state run exports the model to a fixed INP file, opens the engine, solves hydraulics and
 * reads junction pressures back by those stored indices. The pipe outage and fire flow runs write
 * their own side input files, call the engine's batch routines (passing ProgressRun only when
 * ProgressStatusInfo is set), and read the side output files back into the info objects they were
 * given.
 */
using CyneTra.Application.Engine;
using CyneTra.Core.Calibration;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Junction = CyneTra.Core.Water.Junction;
using Pump = CyneTra.Core.Water.Pump;
using CyneTra.Core.Water.Surge;
using CyneTra.Editor.SWMM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyneTra.Application
{
    /// <summary>
    /// Model service to manage project model
    /// </summary>
    public partial class ModelService : BaseService, IModelService
    {
        #region WaterModelInfo
        #endregion
      
        #region SWMMModelInfo


        #endregion

        #region GetWKid

        /// <summary>
        /// Get Source ID that originated this object 
        /// </summary>
        /// <param name="bIsWater">True if is Water model</param>
        /// <returns>Source ID that originated this object</returns>
        public int GetWKid(bool bIsWater)
        {
            // Starts at 0 and keeps it when the chosen model info is null, so callers cannot tell
            // "no model loaded" from a stored WKid of 0.
            int nWKid = 0;
            if (bIsWater)
            {
                if (ModelInfo != null)
                    nWKid = ModelInfo.WKid;
            }
            else
            {
                if (SWMMModelInfo != null)
                    nWKid = SWMMModelInfo.WKid;
            }

            return nWKid;
        }

        /// <summary>
        /// Set Source ID that originated this object 
        /// </summary>
        /// <param name="bIsWater">True if is Water model</param>
        /// <param name="nWKid">Source ID that originated this object</param>
        public void SetWKid(bool bIsWater, int nWKid)
        {
            // Does nothing when the chosen model info is null, so a value set before a model is
            // loaded is lost.
            if (bIsWater)
            {
                if (ModelInfo != null)
                    ModelInfo.WKid = nWKid;
            }
            else
            {
                if (SWMMModelInfo != null)
                    SWMMModelInfo.WKid = nWKid;
            }
        }

        #endregion

        #region ApplyRelativePath
        /// <summary>
        /// Apply relative path
        /// </summary>
        /// <param name="bIsWater">True if Water model</param>
        /// <param name="sPrjLocation">Project location</param>
        public void ApplyRelativePath(bool bIsWater, string sPrjLocation)
        {
            // The Water branch is empty, so only SWMM file references are rewritten; Water models
            // come back unchanged.
            if (bIsWater)
            {
            }
            else
            {
                // Reads the property once; with no SWMM model loaded the method returns without
                // changing anything.
                SWMMModelInfo pSWMMModelInfo = SWMMModelInfo;
                if (pSWMMModelInfo == null)
                    return;

                //Raingages
                if (pSWMMModelInfo.Raingages != null)
                {
                    foreach (var pRaingage in pSWMMModelInfo.Raingages)
                    {
                        string sFile = pRaingage.FileName;
                        // Empty names and "*" are left exactly as they are rather than being
                        // passed to GetRelativePath.
                        if (string.IsNullOrEmpty(sFile) || sFile == "*")
                            continue;

                        // Overwrites the stored name in place with the result of
                        // StringHandling.GetRelativePath against sPrjLocation.
                        pRaingage.FileName = StringHandling.GetRelativePath(sFile, sPrjLocation);
                    }
                }

                // The temperature file is only touched when both Climatology and its Temperature
                // section exist, and it follows the same empty/"*" rule as the rain gages.
                if (pSWMMModelInfo.Climatology != null && pSWMMModelInfo.Climatology.Temperature != null)
                {
                    string sFile = pSWMMModelInfo.Climatology.Temperature.File;
                    if (!string.IsNullOrEmpty(sFile) && sFile != "*")
                    {
                        pSWMMModelInfo.Climatology.Temperature.File = StringHandling.GetRelativePath(sFile, sPrjLocation);
                    }
                }

                //Time series
                if (pSWMMModelInfo.TimeSeries != null)
                {
                    // Time series files follow the same rule: entries with an empty name or "*"
                    // are skipped and the others are rewritten in place.
                    foreach (var pTimeseries in pSWMMModelInfo.TimeSeries)
                    {
                        string sFile = pTimeseries.File;
                        if (string.IsNullOrEmpty(sFile) || sFile == "*")
                            continue;

                        pTimeseries.File = StringHandling.GetRelativePath(sFile, sPrjLocation);
                    }
                }
            }
        }

        #endregion

        #region OpenInpFile

        /// <summary>
        /// Open the INP file
        /// </summary>
        /// <param name="bIsWater">True if Water model</param>
        /// <param name="bMergeModel">True to merge model</param>
        /// <param name="inpFile">INP file</param>
        /// <param name="sOutFile">Output file</param>
        /// <param name="sErrMessage">Error message</param>
        /// <returns>True if success</returns>
        public bool OpenInpFile(bool bIsWater, bool bMergeModel, string inpFile, string sOutFile, ref string sErrMessage)
        {
            // A missing file returns false without touching sErrMessage, so the caller keeps
            // whatever text it passed in.
            if (!System.IO.File.Exists(inpFile))
            {
                return false;
            }

            if (bIsWater)
            {
                // A Water file is parsed into a separate model first, so a failed parse leaves the
                // current ModelInfo untouched.
                WaterModelInfo pMergeModelInfo = GetEPANETModelInfo(inpFile, sOutFile, false);
                if (pMergeModelInfo == null)
                    return false;

                // Merges only when merging was asked for and a model is already loaded; in every
                // other case, including a merge request with no current model, the parsed model
                // replaces ModelInfo outright.
                if (bMergeModel && ModelInfo != null)
                {
                    //Merge
                    string sErrorMessage = "";
                    if (!ModelInfo.MergeModel(pMergeModelInfo, ref sErrorMessage))
                    {
                        // A merge failure replaces whatever MergeModel wrote to sErrorMessage with
                        // this fixed text.
                        sErrMessage = "Failed to merge model.";
                        return false;
                    }

                    // On success the caller receives MergeModel's own message, which stays empty
                    // unless MergeModel set one.
                    sErrMessage = sErrorMessage;
                }
                else
                    ModelInfo = pMergeModelInfo;
            }
            else
            {
                // The SWMM parser writes its errors straight into the caller's sErrMessage, unlike
                // the Water branch, which reports none on a failed parse.
                SWMMModelInfo pMergeModelInfo = SWMMModelInfo.GetSWMMModelInfo(inpFile, ref sErrMessage);
                if (pMergeModelInfo == null)
                    return false;

                // Same merge-or-replace rule as the Water branch, applied to SWMMModelInfo.
                if (bMergeModel && SWMMModelInfo != null)
                {
                    //Merge
                    string sErrorMessage = "";
                    if (!SWMMModelInfo.MergeModel(pMergeModelInfo, ref sErrorMessage))
                    {
                        sErrMessage = "Failed to merge model.";
                        return false;
                    }

                    sErrMessage = sErrorMessage;
                }
                else
                    SWMMModelInfo = pMergeModelInfo;
            }

            // Reached only after the held model has been replaced or merged.
            return true;
        }

        #endregion

        #region PopulateEPANETNectworkIndex

        /// <summary>
        /// Populate EPANET network index
        /// </summary>
        /// <param name="pModelInfo">Model Info</param>
        /// <returns>True if successful</returns>
        private bool PopulateEPANETNectworkIndex(WaterModelInfo pModelInfo)
        {
            // Fills NetworkIndex on every asset of the given model from the project the engine
            // currently has open, so the engine must already hold a project built from the same
            // asset IDs.
            if (pModelInfo == null)
                return false;

            int nNodeCount = 0;
            int nLinkCount = 0;
            int nIndex = 0;

            // Node indices are looked up only when the engine reports at least one node; with zero
            // nodes every node asset keeps its previous NetworkIndex.
            WaterEngineAPI.ENgetcount(CountType.EN_NODECOUNT, out nNodeCount);
            if (nNodeCount > 0)
            {
                //Junctions
                if (pModelInfo.Junctions != null)
                {
                    foreach (Junction pJunction in pModelInfo.Junctions)
                    {
                        string sAssetID = pJunction.AssetId;
                        if (string.IsNullOrEmpty(sAssetID))
                            continue;

                        // The ID is trimmed only for the lookup, so padded AssetId values still
                        // match engine IDs while the stored AssetId keeps its padding.
                        sAssetID = sAssetID.Trim();
                        WaterEngineAPI.ENgetnodeindex(sAssetID, out nIndex);
                        pJunction.NetworkIndex = nIndex;
                    }
                }

                //Tanks
                if (pModelInfo.Tanks != null)
                {
                    // Tanks and reservoirs share the node index space with junctions, so they use
                    // the same ENgetnodeindex call.
                    foreach (Tank pTank in pModelInfo.Tanks)
                    {
                        string sAssetID = pTank.AssetId;
                        if (string.IsNullOrEmpty(sAssetID))
                            continue;

                        sAssetID = sAssetID.Trim();
                        WaterEngineAPI.ENgetnodeindex(sAssetID, out nIndex);
                        pTank.NetworkIndex = nIndex;
                    }
                }

                //Reservoirs
                if (pModelInfo.Reservoirs != null)
                {
                    foreach (Reservoir pReservoir in pModelInfo.Reservoirs)
                    {
                        string sAssetID = pReservoir.AssetId;
                        if (string.IsNullOrEmpty(sAssetID))
                            continue;

                        sAssetID = sAssetID.Trim();
                        WaterEngineAPI.ENgetnodeindex(sAssetID, out nIndex);
                        pReservoir.NetworkIndex = nIndex;
                    }
                }
            }

            nLinkCount = 0;
            // Pipes, pumps and valves are links and are looked up with ENgetlinkindex, again only
            // when the engine reports at least one link.
            WaterEngineAPI.ENgetcount(CountType.EN_LINKCOUNT, out nLinkCount);
            if (nLinkCount > 0)
            {
                //Pipes
                if (pModelInfo.Pipes != null)
                {
                    foreach (Pipe pPipe in pModelInfo.Pipes)
                    {
                        string sAssetID = pPipe.AssetId;
                        if (string.IsNullOrEmpty(sAssetID))
                            continue;

                        sAssetID = sAssetID.Trim();
                        WaterEngineAPI.ENgetlinkindex(sAssetID, out nIndex);
                        pPipe.NetworkIndex = nIndex;
                    }
                }

                //Pumps
                if (pModelInfo.Pumps != null)
                {
                    foreach (Pump pPump in pModelInfo.Pumps)
                    {
                        string sAssetID = pPump.AssetId;
                        if (string.IsNullOrEmpty(sAssetID))
                            continue;

                        sAssetID = sAssetID.Trim();
                        WaterEngineAPI.ENgetlinkindex(sAssetID, out nIndex);
                        pPump.NetworkIndex = nIndex;
                    }
                }

                //Valves
                if (pModelInfo.Valves != null)
                {
                    foreach (Valve pValve in pModelInfo.Valves)
                    {
                        string sAssetID = pValve.AssetId;
                        if (string.IsNullOrEmpty(sAssetID))
                            continue;

                        sAssetID = sAssetID.Trim();
                        WaterEngineAPI.ENgetlinkindex(sAssetID, out nIndex);
                        pValve.NetworkIndex = nIndex;
                    }
                }
            }

            // Returns true whenever the model is not null; it does not depend on any lookup having
            // found its asset.
            return true;
        }

        /// <summary>
        /// Populate EPANET network index
        /// </summary>
        /// <param name="bResetMultiTrace">True to reset MultiTrace</param>
        /// <returns>True if successful</returns>
        private bool PopulateEPANETNectworkIndex(bool bResetMultiTrace = true)
        {
            // Works the same way as the overload above but on the held ModelInfo, and can also
            // clear each asset's TraceOutput first.
            if (ModelInfo == null)
                return false;

            int nNodeCount = 0;
            int nLinkCount = 0;
            int nIndex = 0;

            WaterEngineAPI.ENgetcount(CountType.EN_NODECOUNT, out nNodeCount);
            if (nNodeCount > 0)
            {
                //Junctions
                if (ModelInfo.Junctions != null)
                {
                    foreach (Junction pJunction in ModelInfo.Junctions)
                    {
                        // The clear happens before the empty-ID check, so assets with no AssetId
                        // lose their TraceOutput too; it sits inside the count check, so with zero
                        // nodes in the engine no node trace is cleared.
                        if (bResetMultiTrace)   //For cancel case
                            pJunction.TraceOutput = null;

                        string sAssetID = pJunction.AssetId;
                        if (string.IsNullOrEmpty(sAssetID))
                            continue;

                        sAssetID = sAssetID.Trim();
                        WaterEngineAPI.ENgetnodeindex(sAssetID, out nIndex);
                        pJunction.NetworkIndex = nIndex;
                    }
                }

                //Tanks
                if (ModelInfo.Tanks != null)
                {
                    foreach (Tank pTank in ModelInfo.Tanks)
                    {
                        if (bResetMultiTrace)   //For cancel case
                            pTank.TraceOutput = null;

                        string sAssetID = pTank.AssetId;
                        if (string.IsNullOrEmpty(sAssetID))
                            continue;

                        sAssetID = sAssetID.Trim();
                        WaterEngineAPI.ENgetnodeindex(sAssetID, out nIndex);
                        pTank.NetworkIndex = nIndex;
                    }
                }

                //Reservoirs
                if (ModelInfo.Reservoirs != null)
                {
                    foreach (Reservoir pReservoir in ModelInfo.Reservoirs)
                    {
                        if (bResetMultiTrace)   //For cancel case
                            pReservoir.TraceOutput = null;

                        string sAssetID = pReservoir.AssetId;
                        if (string.IsNullOrEmpty(sAssetID))
                            continue;

                        sAssetID = sAssetID.Trim();
                        WaterEngineAPI.ENgetnodeindex(sAssetID, out nIndex);
                        pReservoir.NetworkIndex = nIndex;
                    }
                }
            }

            nLinkCount = 0;
            WaterEngineAPI.ENgetcount(CountType.EN_LINKCOUNT, out nLinkCount);
            if (nLinkCount > 0)
            {
                //Pipes
                if (ModelInfo.Pipes != null)
                {
                    foreach (Pipe pPipe in ModelInfo.Pipes)
                    {
                        // Link traces are cleared under the same rules, and only when the engine
                        // reports at least one link.
                        if (bResetMultiTrace)   //For cancel case
                            pPipe.TraceOutput = null;

                        string sAssetID = pPipe.AssetId;
                        if (string.IsNullOrEmpty(sAssetID))
                            continue;

                        sAssetID = sAssetID.Trim();
                        WaterEngineAPI.ENgetlinkindex(sAssetID, out nIndex);
                        pPipe.NetworkIndex = nIndex;
                    }
                }

                //Pumps
                if (ModelInfo.Pumps != null)
                {
                    foreach (Pump pPump in ModelInfo.Pumps)
                    {
                        if (bResetMultiTrace)   //For cancel case
                            pPump.TraceOutput = null;

                        string sAssetID = pPump.AssetId;
                        if (string.IsNullOrEmpty(sAssetID))
                            continue;

                        sAssetID = sAssetID.Trim();
                        WaterEngineAPI.ENgetlinkindex(sAssetID, out nIndex);
                        pPump.NetworkIndex = nIndex;
                    }
                }

                //Valves
                if (ModelInfo.Valves != null)
                {
                    foreach (Valve pValve in ModelInfo.Valves)
                    {
                        if (bResetMultiTrace)   //For cancel case
                            pValve.TraceOutput = null;

                        string sAssetID = pValve.AssetId;
                        if (string.IsNullOrEmpty(sAssetID))
                            continue;

                        sAssetID = sAssetID.Trim();
                        WaterEngineAPI.ENgetlinkindex(sAssetID, out nIndex);
                        pValve.NetworkIndex = nIndex;
                    }
                }
            }

            // As in the other overload, true only means ModelInfo was present.
            return true;
        }

        #endregion

        #region RunSteadyState

        /// <summary>
        /// Run steady state
        /// </summary>
        /// <param name="pPressureDict">Junction pressure dictionary</param>
        /// <param name="sErrMsg">Error message</param>
        /// <returns>True if successful</returns>
        public bool RunWaterSteadyState(ref Dictionary<string, float> pPressureDict, ref string sErrMsg)
        {
            // Fails with a message when there is no model or no junction list, since the result is
            // keyed by junction.
            WaterModelInfo pModelInfo = ModelInfo;
            if (pModelInfo == null || pModelInfo.Junctions == null)
            {
                sErrMsg = "Digital Twin data is empty.";
                return false;
            }

            // The model is exported to a fixed file name in the asset data folder, so each call
            // writes to the same path.
            string sPath = AssetService.GetInstance().GetAssetDataPath(true);

            string sInpFile = Path.Combine(sPath, "Isolation.inp");
            if (!pModelInfo.ExportEPANETInpFile(sInpFile))
            {
                sErrMsg = "Could not create inp file.";
                return false;
            }

            bool bIsOpen = false;

            try
            {
                // The report and output names are built by swapping the extension, for example
                // Isolation.inp gives Isolation.rpt and Isolation.out.
                string sReportFile = sInpFile.Replace(".inp", ".rpt");
                string sOutFile = "";
                if (string.IsNullOrEmpty(sOutFile))
                    sOutFile = sInpFile.Replace(".inp", ".out");
                else
                    sReportFile = sOutFile.Replace(".out", ".rpt");

                ErrorCode ret = ErrorCode.Error_None;
                // ENopen reads the exported INP; any code other than Error_None is treated as
                // failure here.
                ret = WaterEngineAPI.ENopen(sInpFile, sReportFile, sOutFile);
                if (ret != ErrorCode.Error_None)
                {
                    // On a failed open the report is written and the project closed before the
                    // report is shown; bIsOpen stays false so the finally block does not close it
                    // a second time.
                    WaterEngineAPI.ENreport();
                    WaterEngineAPI.ENclose();
                    bIsOpen = false;

                    OpenReport(sReportFile);

                    ServiceModule.ShowMsg("Unable to read inp file. " + GetRunErrorMessage(ret), MessageCategory.Error, ret);
                    return false;
                }

                // From this point every exit, including returns and exceptions, goes through the
                // finally block, which calls ENclose.
                bIsOpen = true;

                //Water Engine API
                ret = WaterEngineAPI.ENopenH();
                // A failure to open the hydraulic solver returns false; the project itself is
                // still closed in the finally block.
                if (ret != ErrorCode.Error_None)
                {
                    ServiceModule.ShowMsg("Unable to open hydraulic model. " + GetRunErrorMessage(ret), MessageCategory.Error, ret);
                    return false;
                }

                int nStatus = 0;
                // EN_NOSAVE solves hydraulics without saving them to the hydraulics file, and
                // ENrunH solves a single time period; the returned codes of these two calls are
                // not checked.
                ret = WaterEngineAPI.ENinitH(SaveOptions.EN_NOSAVE);
                ret = WaterEngineAPI.ENrunH(out nStatus);

                //Node
                pPressureDict = new Dictionary<string, float>();
                // Inactive junctions are left out, so the dictionary only holds active ones; a
                // repeated AssetId keeps the last pressure read.
                foreach (Junction pJunction in pModelInfo.Junctions)
                {
                    if (!pJunction.Active)
                        continue;

                    float rPressure = 0;
                    // Reads by the NetworkIndex already stored on the junction; this method does
                    // not refresh it, so it relies on indices set earlier, for example by
                    // PopulateEPANETNectworkIndex, that match the exported file.
                    WaterEngineAPI.ENgetnodevalue(pJunction.NetworkIndex, NodeProperty.EN_PRESSURE, out rPressure);
                    pPressureDict[pJunction.AssetId] = rPressure;
                }

                //Close
                ret = WaterEngineAPI.ENcloseH();
            }
            catch (System.Exception ex)
            {
                // Any exception is shown as critical and returns false, and the finally block
                // still closes the project when it was opened.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Critical);
                return false;
            }
            finally
            {
                if (bIsOpen)
                    WaterEngineAPI.ENclose();
            }

            return true;
        }

        #endregion

        #region Progress Run


        #endregion

        #region Autocalibration


        #endregion

        #region Pipe Outage Analysis
        /// <summary>
        /// Run pipe outage
        /// </summary>
        /// <param name="inpFile">Input .inp file</param>
        /// <param name="pPipeOutageInfo">Pipe outage information</param>
        /// <param name="pPipeSelInfo">Pipes selection</param>
        /// <param name="pJunctionSelInfo">Junctions selection</param>
        /// <param name="pTankSelInfo">Tanks selection</param>
        /// <param name="sErrMsg">Error message</param>
        /// <param name="sOutfile">Output file, Optional</param>
        /// <returns>True if successful</returns>
        public bool RunPipeOutage(string inpFile, PipeOutageInfo pPipeOutageInfo, SelectionInfo pPipeSelInfo,
            SelectionInfo pJunctionSelInfo, SelectionInfo pTankSelInfo, ref string sErrMsg, string sOutfile = "")
        {
            // These two checks report through ShowMsg rather than sErrMsg, because sErrMsg is only
            // reset after them.
            WaterModelInfo pModelInfo = ModelInfo;
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin is empty.", MessageCategory.Critical);
                return false;
            }

            if (pPipeSelInfo == null)
            {
                ServiceModule.ShowMsg("Outage pipe saved selection is empty.", MessageCategory.Critical);
                return false;
            }

            bool bIsOpen = false;
            sErrMsg = "";
            try
            {
                // With no output file given, all four names come from the INP name; with one
                // given, they come from it instead, for example run1.out gives run1.rpt, run1.poi
                // and run1.poo.
                string sReportFile = inpFile.Replace(".inp", ".rpt");
                string sOutFile = sOutfile;
                string sPOIFile = "";
                string sPOOFile = "";
                if (string.IsNullOrEmpty(sOutFile))
                {
                    sOutFile = inpFile.Replace(".inp", ".out");
                    sPOIFile = inpFile.Replace(".inp", ".poi");
                    sPOOFile = inpFile.Replace(".inp", ".poo");
                }
                else
                {
                    sReportFile = sOutFile.Replace(".out", ".rpt");
                    sPOIFile = sOutFile.Replace(".out", ".poi");
                    sPOOFile = sOutFile.Replace(".out", ".poo");
                }

                // Checked after the names are built but before any file is written.
                if (pPipeOutageInfo == null)
                {
                    sErrMsg = "Pipe outage information is empty.";
                    return false;
                }


                //Create the Pipe Outage input file
                if (!pPipeOutageInfo.CreateInputFile(pModelInfo, pPipeOutageInfo,
                    pPipeSelInfo, pJunctionSelInfo, sPOIFile))
                {
                    sErrMsg = "Could not create pipe outage input file.";
                    return false;
                }


                ErrorCode ret = ErrorCode.Error_None;

                // The progress callback is passed only when a progress status object is set, so
                // runs without one get null.
                if (ProgressStatusInfo != null)
                {
                    ret = WaterEngineAPI.epanet_outagerun(inpFile, sReportFile, sPOIFile, sPOOFile, ProgressRun);
                }
                else
                {
                    ret = WaterEngineAPI.epanet_outagerun(inpFile, sReportFile, sPOIFile, sPOOFile, null);
                }


                // A cancel is only reported as a warning; the method goes on to clear and read the
                // output file.
                if (ret == ErrorCode.Err_Cancel)    //Canceled
                {
                    ServiceModule.ShowMsg("Pipe outage run canceled.", MessageCategory.Warning, ret);
                }
                else
                {
                    // Only codes above 100 count as failure; codes from 1 to 100 pass, so 6
                    // continues while 200 opens the report and returns false.
                    if ((int)ret > 100)
                    {
                        OpenReport(sReportFile);
                        ServiceModule.ShowMsg("Unable to run pipe outage. " + GetRunErrorMessage(ret), MessageCategory.Error, ret);
                        return false;
                    }
                }

                //Read the result
                pPipeOutageInfo.ClearResults();
                // The tank selection is applied while reading; a read failure reports the reader's
                // own message and returns false.
                if (!pPipeOutageInfo.ReadOutputFile(pModelInfo, pPipeOutageInfo, pTankSelInfo, sPOOFile, ref sErrMsg))
                {
                    ServiceModule.ShowMsg("Unable to read pipe outage output file. " + sErrMsg, MessageCategory.Error, ret);
                    return false;
                }

                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Critical);
                return false;
            }
            finally
            {
                if (bIsOpen)
                    WaterEngineAPI.ENclose();
            }
        }

        #endregion

        #region Fire Flow Analysis
        /// <summary>
        /// Run Fire Flow Analysis
        /// </summary>
        /// <param name="inpFile">Input .inp file</param>
        /// <param name="pFFZoneInfo">Fire flow information</param>
        /// <param name="sErrMsg">Error message</param>
        /// <param name="sOutfile">Output file, Optional</param>
        /// <returns>True if success</returns>
        public bool RunFireflow(string inpFile, FireflowZoneInfo pFFZoneInfo, ref string sErrMsg, string sOutfile = "")
        {
            // Runs the analysis on the held ModelInfo.
            return RunFireflow(ModelInfo, inpFile, pFFZoneInfo, ref sErrMsg, sOutfile);
        }

        /// <summary>
        /// Run Fire Flow Analysis
        /// </summary>
        /// <param name="pModelInfo">Water Model Information</param>
        /// <param name="inpFile">Input .inp file</param>
        /// <param name="pFFZoneInfo">Fire flow information</param>
        /// <param name="sErrMsg">Error message</param>
        /// <param name="sOutfile">Output file, Optional</param>
        /// <returns>True if success</returns>
        public bool RunFireflow(WaterModelInfo pModelInfo, string inpFile, FireflowZoneInfo pFFZoneInfo,
            ref string sErrMsg, string sOutfile = "")
        {
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin is empty.", MessageCategory.Critical);
                return false;
            }

            bool bIsOpen = false;
            sErrMsg = "";
            try
            {
                // From here to the end, every exception is shown as critical and returns false.
                DateTime startTime = DateTime.Now;

                //new core to get the FireFlow run and analysis
                string sReportFile = inpFile.Replace(".inp", ".rpt");
                string sOutFile = sOutfile;
                string sFFIFile = "";
                string sFFOFile = "";
                // Same naming scheme as the pipe outage run, with .ffi and .ffo side files derived
                // from the INP name or from the given output name.
                if (string.IsNullOrEmpty(sOutFile))
                {
                    sOutFile = inpFile.Replace(".inp", ".out");
                    sFFIFile = inpFile.Replace(".inp", ".ffi");
                    sFFOFile = inpFile.Replace(".inp", ".ffo");
                }
                else
                {
                    sReportFile = sOutFile.Replace(".out", ".rpt");
                    sFFIFile = sOutFile.Replace(".out", ".ffi");
                    sFFOFile = sOutFile.Replace(".out", ".ffo");
                }

                if (pFFZoneInfo == null)
                {
                    sErrMsg = "Fire flow information is empty.";
                    return false;
                }
                // Missing options are replaced with a default FireflowOption so every later option
                // read has an object to read from.
                if(pFFZoneInfo.FireflowOption == null)
                    pFFZoneInfo.FireflowOption = new FireflowOption();

                SelectionInfo pSelInfo = null;
                HashSet<string> pJunctionIDSet = null;
                HashSet<string> pPipeIDSet = null;
                // A saved selection is used only when ApplySelection is on and an ID is given; a
                // selection not found leaves both ID sets null.
                if (pFFZoneInfo.FireflowOption.ApplySelection && !string.IsNullOrEmpty(pFFZoneInfo.FireflowOption.SavedSelectionID))
                {
                    pSelInfo = AssetService.GetInstance().GetSelectionInfo(pFFZoneInfo.FireflowOption.SavedSelectionID);
                    if (pSelInfo != null)
                    {
                        pJunctionIDSet = pSelInfo.GetAssetIDs((int)WaterAssetType.Junction);
                        pPipeIDSet = pSelInfo.GetAssetIDs((int)WaterAssetType.Pipe);
                    }
                }

                // When the selection gave no junctions, the target junctions come from the fire
                // flow records instead.
                if (pJunctionIDSet == null || pJunctionIDSet.Count < 1)
                {
                    Dictionary<string, string> pJunctionHydrantDict = null;
                    if (pFFZoneInfo.FireflowOption == null)
                        pFFZoneInfo.FireflowOption = new FireflowOption();
                    // For hydrant targets a lookup from hydrant IDs to junction IDs is built from
                    // the model's junctions.
                    if (pFFZoneInfo.FireflowOption.FireflowTarget == FireflowTarget.Hydrant)
                    {
                        Dictionary<string, Junction> pJunctionDict = pModelInfo.GetJunctionDictionary();
                        pJunctionHydrantDict = pFFZoneInfo.GetJunctionHydrantDictionary(pJunctionDict);
                    }

                    pJunctionIDSet = new HashSet<string>();
                    if (pFFZoneInfo.FireflowRecords != null)
                    {
                        foreach (FireflowRecord pFFRecord in pFFZoneInfo.FireflowRecords)
                        {
                            string sAssetID = pFFRecord.AssetId;
                            if (pFFZoneInfo.FireflowOption.FireflowTarget == FireflowTarget.Hydrant)
                            {
                                // A record ID is prefixed with "HYDRANT_" and swapped for the
                                // mapped value when the lookup has it, so a record "12" that maps
                                // to junction "J5" adds "J5"; an unmapped record keeps the
                                // prefixed ID.
                                sAssetID = "HYDRANT_" + sAssetID;
                                if(pJunctionHydrantDict != null && pJunctionHydrantDict.ContainsKey(sAssetID))
                                    sAssetID = pJunctionHydrantDict[sAssetID];
                            }

                            // Each ID is added once, so several records on the same junction yield
                            // one entry.
                            if (pJunctionIDSet.Contains(sAssetID))
                                continue;

                            pJunctionIDSet.Add(sAssetID);
                        }
                    }
                }

                //Pipe to check the max. velocity if needed
                if (pPipeIDSet == null || pPipeIDSet.Count < 1)
                {
                    pPipeIDSet = new HashSet<string>();
                    if (pModelInfo.Pipes != null)
                    {
                        foreach (Pipe pPipe in pModelInfo.Pipes)
                        {
                            if (!pPipe.Active)
                                continue;
                            if (pPipeIDSet.Contains(pPipe.AssetId))
                                continue;

                            pPipeIDSet.Add(pPipe.AssetId);
                        }
                    }
                }

                //Create the Fire Flow input fiel
                if (!pFFZoneInfo.CreateInputFile(pModelInfo, sFFIFile, true, pJunctionIDSet, pPipeIDSet))
                {
                    sErrMsg = "Could not create fire flow input file.";
                    return false;
                }

                // A max-flow pass is planned only for a non-extended run with both available flow
                // and max flow asked for.
                bool bIsCalMax = false;
                if (pFFZoneInfo != null && pFFZoneInfo.FireflowOption != null 
                    && !pFFZoneInfo.FireflowOption.ExtendRun
                    && pFFZoneInfo.FireflowOption.CalAvaiFlow
                    && pFFZoneInfo.FireflowOption.CalMaxFlow)
                {
                    bIsCalMax = true;
                } 

                // Option 1 is used unless residual pressure is asked for: 2 when residual pressure
                // is wanted without available flow, 3 when both are wanted.
                int nFFCalOption = 1;
                if (!pFFZoneInfo.FireflowOption.CalAvaiFlow && pFFZoneInfo.FireflowOption.CalResPress)
                    nFFCalOption = 2;
                else if(pFFZoneInfo.FireflowOption.CalAvaiFlow && pFFZoneInfo.FireflowOption.CalResPress)
                    nFFCalOption = 3;

                // With a max-flow pass and option 1, the normal run and its output read are
                // skipped and only the max-flow pass runs; for example CalAvaiFlow and CalMaxFlow
                // on, CalResPress off and ExtendRun off gives skip.
                bool bSkip = false;
                if (bIsCalMax && nFFCalOption == 1)
                    bSkip = true;

                ErrorCode ret = ErrorCode.Error_None;

                // An extended run always uses the extended routine with a fixed value of 2 and
                // never has a max-flow pass.
                if (pFFZoneInfo.FireflowOption.ExtendRun)
                {
                    if (ProgressStatusInfo != null)
                    {
                        ret = WaterEngineAPI.epanet_fireflowrunext(inpFile, sReportFile, sFFIFile, sFFOFile, 2, ProgressRun);
                    }
                    else
                    {
                        ret = WaterEngineAPI.epanet_fireflowrunext(inpFile, sReportFile, sFFIFile, sFFOFile, 2, null);
                    }
                }
                else
                {
                    if (!bSkip)
                    {
                        if (ProgressStatusInfo != null)
                        {
                            ret = WaterEngineAPI.epanet_fireflowrun(inpFile, sReportFile, sFFIFile, sFFOFile, nFFCalOption, ProgressRun);
                        }
                        else
                        {
                            ret = WaterEngineAPI.epanet_fireflowrun(inpFile, sReportFile, sFFIFile, sFFOFile, nFFCalOption, null);
                        }
                    }
                }

                // On cancel only a warning is shown; the whole else block is skipped, so results
                // are neither cleared nor read and the method still returns true.
                if (ret == ErrorCode.Err_Cancel)    //Canceled
                {
                    ServiceModule.ShowMsg("Fire flow run canceled.", MessageCategory.Warning, ret);
                }
                else
                {
                    // Same rule as the pipe outage run: only codes above 100 are failures.
                    if ((int)ret > 100)
                    {
                        OpenReport(sReportFile);
                        ServiceModule.ShowMsg("Unable to run fire flow. " + GetRunErrorMessage(ret), MessageCategory.Error, ret);
                        return false;
                    }


                    // Results are cleared even when the normal run was skipped, so a max-flow-only
                    // run starts from empty results.
                    pFFZoneInfo.ClearFireflowResults();

                    //Read the result
                    if (!bSkip)
                    {
                        // The reader must match the routine that was run: extended output for
                        // ExtendRun, plain output otherwise.
                        if (pFFZoneInfo.FireflowOption.ExtendRun)
                        {
                            if (!pFFZoneInfo.ReadExtendFFOutputFile(pModelInfo, sFFOFile, ref sErrMsg))
                            {
                                ServiceModule.ShowMsg("Unable to read fire flow output file. " + sErrMsg, MessageCategory.Error, ret);
                                return false;
                            }
                        }
                        else
                        {
                            if (!pFFZoneInfo.ReadOutputFile(pModelInfo, sFFOFile, ref sErrMsg))
                            {
                                ServiceModule.ShowMsg("Unable to read fire flow output file. " + sErrMsg, MessageCategory.Error, ret);
                                return false;
                            }
                        }
                    }                

                    //Max Available run
                    if (bIsCalMax)
                    {
                        // Dual constraints take precedence, then the velocity constraint, then the
                        // pressure constraint; each passes a fixed 2 to its engine routine.
                        if (pFFZoneInfo.FireflowOption.DualConstraints)     //Pound Low Pressure Constaints
                        {
                            // The pipe set was filled with all active pipes when the selection
                            // gave none, so it can only be empty here when the model has no active
                            // pipes.
                            if (pPipeIDSet == null || pPipeIDSet.Count < 1)
                            {
                                sErrMsg = "Could not create the pipe list for max. velocity constraint.";
                                return false;
                            }

                            if (ProgressStatusInfo != null)
                            {
                                ret = WaterEngineAPI.epanet_maxfireflowrunpandv(inpFile, sReportFile, sFFIFile, sFFOFile, 2, ProgressRun);
                            }
                            else
                            {
                                ret = WaterEngineAPI.epanet_maxfireflowrunpandv(inpFile, sReportFile, sFFIFile, sFFOFile, 2, null);
                            }
                        }
                        else
                        {
                            if (pFFZoneInfo.FireflowOption.ApplyMaxVelocity)    //Velocity Constraints
                            {
                                if (pPipeIDSet == null || pPipeIDSet.Count < 1)
                                {
                                    sErrMsg = "Could not create the pipe list for max. velocity constraint.";
                                    return false;
                                }

                                if (ProgressStatusInfo != null)
                                {
                                    ret = WaterEngineAPI.epanet_maxfireflowrunv(inpFile, sReportFile, sFFIFile, sFFOFile, 2, ProgressRun);
                                }
                                else
                                {
                                    ret = WaterEngineAPI.epanet_maxfireflowrunv(inpFile, sReportFile, sFFIFile, sFFOFile, 2, null);
                                }
                            }
                            else       //Pressure Constraint
                            {
                                // The pressure constraint needs the junction set built from the
                                // selection or from the records.
                                if (pJunctionIDSet == null || pJunctionIDSet.Count < 1)
                                {
                                    sErrMsg = "Could not create the junction list for min. pressure constraint.";
                                    return false;
                                }

                                if (ProgressStatusInfo != null)
                                {
                                    ret = WaterEngineAPI.epanet_maxfireflowrunp(inpFile, sReportFile, sFFIFile, sFFOFile, 2, ProgressRun);
                                }
                                else
                                {
                                    ret = WaterEngineAPI.epanet_maxfireflowrunp(inpFile, sReportFile, sFFIFile, sFFOFile, 2, null);
                                }
                            }
                        }

                        // A cancel of the max-flow pass is only reported; unlike the first cancel,
                        // the method still reads the output and computes ratings.
                        if (ret == ErrorCode.Err_Cancel)    //Canceled
                        {
                            ServiceModule.ShowMsg("Fire flow flow run canceled.", MessageCategory.Warning, ret);
                        }
                        else
                        {
                            // Codes above 100 open the report and return false.
                            if ((int)ret > 100)
                            {
                                OpenReport(sReportFile);
                                ServiceModule.ShowMsg("Unable to calculate max. fire flow. " + GetRunErrorMessage(ret), MessageCategory.Error, ret);
                                return false;
                            }
                        }

                        //Read the result
                        if (pFFZoneInfo.FireflowOption.DualConstraints)
                        {
                            if (!pFFZoneInfo.ReadDualConstraintOutputFile(pModelInfo, sFFOFile, ref sErrMsg))
                            {
                                ServiceModule.ShowMsg("Unable to read max. fire flow output results. " + sErrMsg, MessageCategory.Error, ret);
                                return false;
                            }
                        }
                        else
                        {
                            if (!pFFZoneInfo.ReadMaxFlowOutputFile(pModelInfo, sFFOFile, ref sErrMsg))
                            {
                                ServiceModule.ShowMsg("Unable to read max. fire flow output results. " + sErrMsg, MessageCategory.Error, ret);
                                return false;
                            }
                        }
                    }       //If Available Max Flow?

                    // Ratings are computed after all reads; a cancel of the first run skips this
                    // step.
                    pFFZoneInfo.PopulateFFRating();
                }

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Critical);
                return false;
            }
            finally
            {
                if (bIsOpen)
                    WaterEngineAPI.ENclose();
            }
        }

        /// <summary>
        /// Get pound low pressure pipes
        /// </summary>
        /// <param name="pPipeList">Pipe list</param>
        /// <param name="pJunctionPressDict">Junction pressures dictionary</param>
        /// <param name="rMinPressure">Min. pressure</param>
        /// <param name="pExcludePipes">Exclude pipe set</param>
        /// <returns>List of pipe IDs</returns>
        private List<string> GetPoundLowPressurePipes(List<Pipe> pPipeList, Dictionary<string, float> pJunctionPressDict,
            float rMinPressure, HashSet<string> pExcludePipes)
        {
            // Returns null rather than an empty list when the pipe list or the pressure dictionary
            // is missing, or when the dictionary is empty.
            if (pPipeList == null || pJunctionPressDict == null || pJunctionPressDict.Count < 1)
                return null;

            List<string> pAssetIDs = new List<string>();
            foreach (Pipe pPipe in pPipeList)
            {
                // Pipes without an ID and pipes in the exclude set are never returned.
                if (string.IsNullOrEmpty(pPipe.AssetId))
                    continue;

                if (pExcludePipes != null && pExcludePipes.Contains(pPipe.AssetId))
                    continue;

                // An end node with no pressure in the dictionary counts as exactly the minimum, so
                // it does not push the average either way.
                float fromPress = rMinPressure;
                float toPress = rMinPressure;

                if (pJunctionPressDict.ContainsKey(pPipe.FromNodeId))
                {
                    fromPress = pJunctionPressDict[pPipe.FromNodeId];
                }
                if (pJunctionPressDict.ContainsKey(pPipe.ToNodeId))
                {
                    toPress = pJunctionPressDict[pPipe.ToNodeId];
                }

                // A pipe is kept when the average of its two end pressures is strictly below the
                // minimum; with minimum 30, ends 20 and missing give 25 and the pipe is kept,
                // while ends 40 and missing give 35 and it is not.
                if ((fromPress + toPress) * 0.5 < rMinPressure) 
                    pAssetIDs.Add(pPipe.AssetId);
            }

            // The IDs are returned in the order of the input pipe list.
            return pAssetIDs;
        }

        #endregion
    
    }
}
