using CyneTra.Application.Engine;
using CyneTra.Core.Common;
using CyneTra.Core.Common.Controls;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CT = CyneTra.Core.Water.CountType;
using P = CyneTra.Core.Water.Property;
using Properties = CyneTra.Core.Water.Property;
using S = CyneTra.Core.Water.Status;

namespace CyneTra.Application
{
    public partial class ModelService : BaseService, IModelService
    {       
        /// <summary>
        /// Returns 0 when the chosen model is not loaded.
        /// </summary>
        public int GetWKid(bool bIsWater)
        {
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
        /// Does nothing when the chosen model is not loaded.
        /// </summary>
        public void SetWKid(bool bIsWater, int nWKid)
        {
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

        /// <summary>
        /// Only SWMM models are rewritten. Rain gauge, temperature and time-series file paths are
        /// made relative to sPrjLocation.
        /// </summary>
        public void ApplyRelativePath(bool bIsWater, string sPrjLocation)
        {
            if (bIsWater)
            {
            }
            else
            {
                if (SWMMModelInfo == null)
                    return;

                if (SWMMModelInfo.Raingages != null)
                {
                    foreach (var raingage in SWMMModelInfo.Raingages)
                    {
                        var sRainFilePath =  raingage.FileName;
                        // Empty paths and "*" are left unchanged.
                        if (string.IsNullOrEmpty(sRainFilePath) || sRainFilePath == "*")
                            continue;

                        raingage.FileName = CyneTra.Core.Utl.StringHandling.GetRelativePath(sRainFilePath, sPrjLocation);
                    }
                }

                if (SWMMModelInfo.Climatology != null && SWMMModelInfo.Climatology.Temperature != null)
                {
                    string sTempFilePath = SWMMModelInfo.Climatology.Temperature.File;
                    if (!string.IsNullOrEmpty(sTempFilePath) && sTempFilePath != "*")
                        SWMMModelInfo.Climatology.Temperature.File = CyneTra.Core.Utl.StringHandling.GetRelativePath(sTempFilePath, sPrjLocation);
                }
                
                if(SWMMModelInfo.TimeSeries != null)
                {
                    foreach(var s in SWMMModelInfo.TimeSeries)
                    {
                        var sFilePath = s.File;
                        if (string.IsNullOrEmpty(sFilePath) || sFilePath == "*")
                            continue;

                        s.File = CyneTra.Core.Utl.StringHandling.GetRelativePath(sFilePath, sPrjLocation);
                    }
                }
            }
        }

        /// <summary>
        /// Returns false without setting sErrMessage when the file does not exist. On a successful
        /// merge, sErrMessage receives the merge log instead of staying empty.
        /// </summary>
        public bool OpenInpFile(bool bIsWater, bool bMergeModel, string inpFile, string sOutFile, ref String sErrMessage)
        {
            if (!System.IO.File.Exists(inpFile))
            {
                return false;
            }

            if (bIsWater)
            {
                WaterModelInfo oModelInfo = GetEPANETModelInfo(inpFile, sOutFile, false, true, true);
                if (oModelInfo == null)
                    return false;

                // Merging happens only when requested and a model is already loaded. Otherwise the
                // parsed model replaces the current one.
                if(bMergeModel && ModelInfo != null)
                {
                    var sLog = "";
                    if (!ModelInfo.MergeModel(oModelInfo, ref sLog))
                    {
                        // On merge failure the parsed model is discarded and ModelInfo is not
                        // replaced.
                        sErrMessage = "Failed to merge model.";
                        return false;
                    }
                    sErrMessage = sLog;
                }
                else
                  ModelInfo = oModelInfo;

                return true;
            }
            else
            {
               
                SWMMModelInfo swmm = SWMMModelInfo.GetSWMMModelInfo(inpFile, ref sErrMessage);
                if (swmm == null)
                    return false;

               

                // Same merge-or-replace rule as for water models. Parse errors come back through
                // sErrMessage from GetSWMMModelInfo.
                if (bMergeModel && SWMMModelInfo != null)
                {
                    var sLog = "";
                    if (!SWMMModelInfo.MergeModel(swmm, ref sLog))
                    {
                        sErrMessage = "Failed to merge model.";
                        return false;
                    }
                    sErrMessage = sLog;
                }
                else
                    SWMMModelInfo = swmm;

                return true;
            }
           
        }

        /// <summary>
        /// Copies engine indexes onto the given model's elements. The engine must already hold the
        /// project. Nodes use node indexes and links use link indexes, because the two are numbered
        /// separately.
        /// </summary>
        private bool PopulateEPANETNectworkIndex(WaterModelInfo pModelInfo)
        {
            if (pModelInfo == null)
                return false;

            int nNetworkIndex = 0;
            int nCount = 0;
            WaterEngineAPI.ENgetcount(CT.EN_NODECOUNT, out nCount);
            // With no nodes in the engine, no node index is touched. The link pass below is gated
            // in the same way.
            if (nCount > 0)
            {
                if (pModelInfo.Junctions != null)
                {
                    foreach (var node in pModelInfo.Junctions)
                    {
                        String sAssetId = node.AssetId;

                        // Elements without an id keep their previous NetworkIndex.
                        if (String.IsNullOrEmpty(sAssetId))
                            continue;

                        // Ids are trimmed before lookup, so the engine sees them without
                        // surrounding spaces.
                        sAssetId = sAssetId.Trim();
                        WaterEngineAPI.ENgetnodeindex(sAssetId, out nNetworkIndex);
                        node.NetworkIndex = nNetworkIndex;
                    }
                }

                if (pModelInfo.Tanks != null)
                {
                    foreach (var node in pModelInfo.Tanks)
                    {
                        String sAssetId = node.AssetId;

                        if (String.IsNullOrEmpty(sAssetId))
                            continue;

                        sAssetId = sAssetId.Trim();
                        WaterEngineAPI.ENgetnodeindex(sAssetId, out nNetworkIndex);
                        node.NetworkIndex = nNetworkIndex;
                    }
                }

                if (pModelInfo.Reservoirs != null)
                {
                    foreach (var node in pModelInfo.Reservoirs)
                    {
                        String sAssetId = node.AssetId;

                        if (String.IsNullOrEmpty(sAssetId))
                            continue;

                        sAssetId = sAssetId.Trim();
                        WaterEngineAPI.ENgetnodeindex(sAssetId, out nNetworkIndex);
                        node.NetworkIndex = nNetworkIndex;
                    }
                }
            }


            nCount = 0;
            WaterEngineAPI.ENgetcount(CT.EN_LINKCOUNT, out nCount);
            if (nCount > 0)
            {
                if (pModelInfo.Pipes != null)
                {
                    foreach (var link in pModelInfo.Pipes)
                    {
                        String sAssetId = link.AssetId;

                        if (String.IsNullOrEmpty(sAssetId))
                            continue;

                        sAssetId = sAssetId.Trim();
                        WaterEngineAPI.ENgetlinkindex(sAssetId, out nNetworkIndex);
                        link.NetworkIndex = nNetworkIndex;
                    }
                }

                if (pModelInfo.Pumps != null)
                {
                    foreach (var link in pModelInfo.Pumps)
                    {
                        String sAssetId = link.AssetId;

                        if (String.IsNullOrEmpty(sAssetId))
                            continue;

                        sAssetId = sAssetId.Trim();
                        WaterEngineAPI.ENgetlinkindex(sAssetId, out nNetworkIndex);
                        link.NetworkIndex = nNetworkIndex;
                    }
                }

                if (pModelInfo.Valves != null)
                {
                    foreach (var link in pModelInfo.Valves)
                    {
                        String sAssetId = link.AssetId;

                        if (String.IsNullOrEmpty(sAssetId))
                            continue;

                        sAssetId = sAssetId.Trim();
                        WaterEngineAPI.ENgetlinkindex(sAssetId, out nNetworkIndex);
                        link.NetworkIndex = nNetworkIndex;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Same index assignment as the overload above, but for the current ModelInfo. With
        /// bResetMultiTrace it also clears trace output.
        /// </summary>
        private bool PopulateEPANETNectworkIndex(bool bResetMultiTrace = true)
        {
            if (ModelInfo == null)
                return false;

            int nNetworkIndex = 0;
            int nCount = 0;
            WaterEngineAPI.ENgetcount(CT.EN_NODECOUNT, out nCount);
            if (nCount > 0)
            {
                if (ModelInfo.Junctions != null)
                {
                    foreach (var node in ModelInfo.Junctions)
                    {
                        // Trace output is cleared before the empty-id check, so elements without
                        // an id are reset too.
                        if (bResetMultiTrace)
                            node.TraceOutput = null;

                        String sAssetId = node.AssetId;

                        if (String.IsNullOrEmpty(sAssetId))
                            continue;

                        sAssetId = sAssetId.Trim();
                        WaterEngineAPI.ENgetnodeindex(sAssetId, out nNetworkIndex);
                        node.NetworkIndex = nNetworkIndex;
                    }
                }

                if (ModelInfo.Tanks != null)
                {
                    foreach (var node in ModelInfo.Tanks)
                    {
                        if (bResetMultiTrace)
                            node.TraceOutput = null;

                        String sAssetId = node.AssetId;

                        if (String.IsNullOrEmpty(sAssetId))
                            continue;

                        sAssetId = sAssetId.Trim();
                        WaterEngineAPI.ENgetnodeindex(sAssetId, out nNetworkIndex);
                        node.NetworkIndex = nNetworkIndex;
                    }
                }

                if (ModelInfo.Reservoirs != null)
                {
                    foreach (var node in ModelInfo.Reservoirs)
                    {
                        if (bResetMultiTrace)
                            node.TraceOutput = null;

                        String sAssetId = node.AssetId;

                        if (String.IsNullOrEmpty(sAssetId))
                            continue;

                        sAssetId = sAssetId.Trim();
                        WaterEngineAPI.ENgetnodeindex(sAssetId, out nNetworkIndex);
                        node.NetworkIndex = nNetworkIndex;
                    }
                }
            }
           

            nCount = 0;
            WaterEngineAPI.ENgetcount(CT.EN_LINKCOUNT, out nCount);
            if (nCount > 0)
            {
                if (ModelInfo.Pipes != null)
                {
                    foreach (var link in ModelInfo.Pipes)
                    {
                        if (bResetMultiTrace)
                            link.TraceOutput = null;

                        String sAssetId = link.AssetId;

                        if (String.IsNullOrEmpty(sAssetId))
                            continue;

                        sAssetId = sAssetId.Trim();
                        WaterEngineAPI.ENgetlinkindex(sAssetId, out nNetworkIndex);
                        link.NetworkIndex = nNetworkIndex;
                    }
                }

                if (ModelInfo.Pumps != null)
                {
                    foreach (var link in ModelInfo.Pumps)
                    {
                        if (bResetMultiTrace)
                            link.TraceOutput = null;

                        String sAssetId = link.AssetId;

                        if (String.IsNullOrEmpty(sAssetId))
                            continue;

                        sAssetId = sAssetId.Trim();
                        WaterEngineAPI.ENgetlinkindex(sAssetId, out nNetworkIndex);
                        link.NetworkIndex = nNetworkIndex;
                    }
                }

                if (ModelInfo.Valves != null)
                {
                    foreach (var link in ModelInfo.Valves)
                    {
                        if (bResetMultiTrace)
                            link.TraceOutput = null;

                        String sAssetId = link.AssetId;

                        if (String.IsNullOrEmpty(sAssetId))
                            continue;

                        sAssetId = sAssetId.Trim();
                        WaterEngineAPI.ENgetlinkindex(sAssetId, out nNetworkIndex);
                        link.NetworkIndex = nNetworkIndex;
                    }
                }
            }

            return true;
        }

        public bool RunWaterSteadyState(ref Dictionary<string, float> pPressureDict, ref string sErrMsg)
        {
            var modelInfo = this.ModelInfo;
            // Junctions are required because the result is keyed by junction id.
            if (modelInfo == null || modelInfo.Junctions == null)
            {
                sErrMsg = "Digital Twin data is empty.";
                return false;
            }

            

            var sTempDataPath = AssetService.GetInstance().GetAssetDataPath(true);
            // A fixed file name under the asset data path, so each run overwrites the previous
            // export.
            var sTempInpPath = System.IO.Path.Combine(sTempDataPath, "Isolation.inp");
            if (!modelInfo.ExportEPANETInpFile(sTempInpPath, null, null, null, -1, false))
            {
                sErrMsg = "Could not create inp file.";
                return false;
            }

            var bENOpen = false;
            try
            {
                // String.Replace changes every ".inp" in the path, directories included, not only
                // the extension.
                var sTempRptPath = sTempInpPath.Replace(".inp", ".rpt");
                var sTempOutPath = "";

                if (string.IsNullOrEmpty(sTempOutPath))
                {
                    sTempOutPath = sTempInpPath.Replace(".inp", ".out");
                }
                else
                {
                    sTempRptPath = sTempOutPath.Replace(".out", ".rpt");
                }

                ErrorCode nCode = ErrorCode.Code_OK;


                nCode = WaterEngineAPI.ENopen(sTempInpPath, sTempRptPath, sTempOutPath, null, 1);
                // The engine is closed here and bENOpen stays false, so the finally block does not
                // close it a second time.
                if (nCode != ErrorCode.Code_OK)
                {
                    WaterEngineAPI.ENreport();
                    WaterEngineAPI.ENclose();
                    bENOpen = false;
                    OpenReport(sTempRptPath);
                    ServiceModule.ShowMsg("Unable to read inp file. " + GetRunErrorMessage(nCode), MessageCategory.Error, nCode);
                    return false;
                }

                // From here on the finally block owns ENclose, including the early return when
                // ENopenH fails.
                bENOpen = true;
                nCode = WaterEngineAPI.ENopenH();
                if (nCode != ErrorCode.Code_OK)
                {
                    ServiceModule.ShowMsg("Unable to open hydraulic model. " + GetRunErrorMessage(nCode), MessageCategory.Error, nCode);
                    return false;
                }

                int tstep = 0;
                nCode = WaterEngineAPI.ENinitH(SaveOptions.EN_NOSAVE);
                nCode = WaterEngineAPI.ENrunH(out tstep);

                // The caller's dictionary is replaced only after the engine opened successfully.
                // Earlier failures leave it as it was.
                pPressureDict = new Dictionary<string, float>();
                foreach (var node in modelInfo.Junctions)
                {
                    if (!node.Active)
                        continue;

                    var rPressure = 0f;
                    // Pressures are read by NetworkIndex, so indexes must already match the
                    // engine's numbering of the exported file. Inactive junctions are left out of
                    // the dictionary. With duplicate AssetIds the last value wins.
                    WaterEngineAPI.ENgetnodevalue(node.NetworkIndex, NodeProperty.Pressure, out rPressure);

                    pPressureDict[node.AssetId] = rPressure;
                }

                // The hydraulic solver is closed before the project is closed in the finally
                // block.
                nCode = WaterEngineAPI.ENcloseH();


            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Exception, null);
                return false;
            }
            finally
            {
                if (bENOpen)
                    WaterEngineAPI.ENclose();
            }

            return true;
        }

        void ProgressRun(int nPrecentage, string sMessage, out int nCancel)
        {
            ProgressRun(ProgressStatusInfo, nPrecentage, sMessage, out nCancel);
        }
        /// <summary>
        /// Writes progress to the given object so that callbacks built for another
        /// ProgressStatusInfo do not touch the property. A null object never cancels.
        /// </summary>
        static void ProgressRun(ProgressStatusInfo progressStatusInfo, int nPrecentage, string sMessage, out int nCancel)
        {
            nCancel = 0;
            if (progressStatusInfo != null)
            {
                // Cancellation is checked before anything is reported. Returning 1 in nCancel is
                // how the engine learns to stop, and a canceled call updates neither message nor
                // percentage.
                if (progressStatusInfo.Worker != null && progressStatusInfo.Worker.CancellationPending)
                {
                    progressStatusInfo.Canceled = true;
                    if (progressStatusInfo.WorkEventArgs != null)
                        progressStatusInfo.WorkEventArgs.Cancel = true;
                    nCancel = 1;
                }
                else
                {
                    progressStatusInfo.Message = sMessage;

                    var rValue = 100 * (nPrecentage) / 100;
                    progressStatusInfo.HighestPercentageReached = rValue;

                    if (progressStatusInfo.Worker != null)
                        progressStatusInfo.Worker.ReportProgress(rValue);
                }
            }
        }

        static Engine.EngineCallback.ProgressCallbackCancel CreateProgressCallback(ProgressStatusInfo progressStatusInfo)
        {
            if (progressStatusInfo == null)
                return null;
            else
                return delegate (int nPrecentage, string sMessage, out int nCancel) { ProgressRun(progressStatusInfo, nPrecentage, sMessage, out nCancel); };
        }


        void ProgressRunAutoCal(int rPercentage, int nGeneration, double rValue, string sMessage, out int nCancel)
        {
            nCancel = 0;
            if (ProgressStatusInfo != null)
            {
                if (ProgressStatusInfo.Worker.CancellationPending)
                {
                    ProgressStatusInfo.Canceled = true;
                    ProgressStatusInfo.WorkEventArgs.Cancel = true;
                    nCancel = 1;
                }
                else
                {
                    // Deviation is rounded to 4 decimals, for example 0.123456 shows as 0.1235.
                    String sDeviation = "Deviation: " + Math.Round(rValue, 4).ToString();
                    String sGenertion = "Generation no.: " + nGeneration.ToString();

                    // Auto-calibration shows the generation and deviation text instead of a
                    // percentage.
                    ProgressStatusInfo.ShowPercentage = false;
                    ProgressStatusInfo.Message = sGenertion;
                    ProgressStatusInfo.Status = sDeviation;

                    var rv = 100 * (rPercentage) / 100;
                    // Progress is reported only when it passes the highest value so far, so the
                    // bar never moves backwards between generations.
                    if (rv > ProgressStatusInfo.HighestPercentageReached)
                    {
                        ProgressStatusInfo.HighestPercentageReached = rv;

                        if (ProgressStatusInfo.Worker != null)
                            ProgressStatusInfo.Worker.ReportProgress(rv);

                    }
                }
            }
        }


        public bool RunPipeOutage(string inpFile, PipeOutageInfo pPipeOutageInfo, SelectionInfo pPipeSelInfo, SelectionInfo pJunctionSelInfo, SelectionInfo pTankSelInfo, ref string sErrMsg, string sOutfile = "")
        {
            WaterModelInfo modelInfo = this.ModelInfo;
            if (modelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin is empty.", MessageCategory.Exception, null);
                return false;
            }

            // Only the outage pipe selection is required. The junction and tank selections are
            // passed on even when null.
            if (pPipeSelInfo == null)
            {
                ServiceModule.ShowMsg("Outage pipe saved selection is empty.", MessageCategory.Exception, null);
                return false;
            }

            var bENOpen = false;
            sErrMsg = "";
            try
            {
                // When sOutfile is given, the report and exchange files are named after it instead
                // of after inpFile.
                String sRptFile = inpFile.Replace(".inp", ".rpt");
                String sOutFile = sOutfile;
                String sPOIFile = "";
                String sPOOFile = "";
                if (String.IsNullOrEmpty(sOutFile))
                {
                    sOutFile = inpFile.Replace(".inp", ".out");
                    sPOIFile = inpFile.Replace(".inp", ".poi");
                    sPOOFile = inpFile.Replace(".inp", ".poo");
                }
                else
                {
                    sRptFile = sOutFile.Replace(".out", ".rpt");
                    sPOIFile = sOutFile.Replace(".out", ".poi");
                    sPOOFile = sOutFile.Replace(".out", ".poo");
                }

                // This error goes back only through sErrMsg, and no message is shown.
                if (pPipeOutageInfo == null)
                {
                    sErrMsg = "Pipe outage information is empty.";
                    return false;
                }

                if (!pPipeOutageInfo.CreateInputFile(modelInfo, pPipeOutageInfo, pPipeSelInfo, pJunctionSelInfo, sPOIFile))
                {
                    sErrMsg = "Could not create pipe outage input file.";
                    return false;
                }

                ErrorCode nCode = ErrorCode.Code_OK;
                if (ProgressStatusInfo != null)
                {
                    // The instance overload reports to the ProgressStatusInfo property. Without
                    // progress info the engine gets no callback.
                    nCode = WaterEngineAPI.epanet_outagerun(inpFile, sRptFile, sPOIFile, sPOOFile, ProgressRun);

                }
                else
                {
                    nCode = WaterEngineAPI.epanet_outagerun(inpFile, sRptFile, sPOIFile, sPOOFile, null);

                }

                // As in the fire flow run, codes up to 100 pass. An abort only raises a warning
                // before the output file is read.
                if (nCode == ErrorCode.Code_UserAbort)
                {
                    ServiceModule.ShowMsg("Pipe outage run canceled.", MessageCategory.Warning, nCode);
                }
                else if ((int)nCode > 100)
                {
                    OpenReport(sRptFile);
                    ServiceModule.ShowMsg("Unable to run pipe outage. " + GetRunErrorMessage(nCode), MessageCategory.Error, nCode);
                    return false;
                }

                pPipeOutageInfo.ClearResults();
                if (!pPipeOutageInfo.ReadOutputFile(modelInfo, pPipeOutageInfo, pTankSelInfo, sPOOFile, ref sErrMsg))
                {
                    ServiceModule.ShowMsg("Unable to read pipe outage output file. " + sErrMsg, MessageCategory.Error, nCode);
                    return false;
                }

                return true;




            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Exception, null);
                return false;
            }
            finally
            {
                if (bENOpen)
                    WaterEngineAPI.ENclose();
            }
            
            
        }

        public bool RunFireflow(string inpFile, FireflowZoneInfo pFFZoneInfo, ref string sErrMsg, string sOutfile = "")
        {
            return RunFireflow(ModelInfo, inpFile, pFFZoneInfo, ref sErrMsg, sOutfile);
        }

        public bool RunFireflow(string inpFile, FireflowZoneInfo pFFZoneInfo, ref string sErrMsg, string sOutfile, ProgressStatusInfo progressStatusInfo)
        {
            return RunFireflow(ModelInfo, inpFile, pFFZoneInfo, ref sErrMsg, sOutfile, progressStatusInfo);
        }

        /// <summary>
        /// Defaults to the service's ProgressStatusInfo, as do the inpFile-only overloads above.
        /// </summary>
        public bool RunFireflow(WaterModelInfo pModelInfo, string inpFile, FireflowZoneInfo pFFZoneInfo, ref string sErrMsg, string sOutfile = "")
        {
            return RunFireflow(pModelInfo, inpFile, pFFZoneInfo, ref sErrMsg, sOutfile, ProgressStatusInfo);
        }

        public bool RunFireflow(WaterModelInfo pModelInfo, string inpFile, FireflowZoneInfo pFFZoneInfo, ref string sErrMsg, string sOutfile, ProgressStatusInfo progressStatusInfo)
        {
            if (pModelInfo == null)
            {
                ServiceModule.ShowMsg("Digital twin is empty.", MessageCategory.Exception, null);
                return false;
            }

            var bENOpen = false;
            sErrMsg = "";
            try
            {
                DateTime started = DateTime.Now;

                String sRptFile = inpFile.Replace(".inp", ".rpt");
                String sOutFile = sOutfile;
                String sFFIFile = "";
                String sFFOFile = "";
                if (String.IsNullOrEmpty(sOutFile))
                {
                    sOutFile = inpFile.Replace(".inp", ".out");
                    sFFIFile = inpFile.Replace(".inp", ".ffi");
                    sFFOFile = inpFile.Replace(".inp", ".ffo");
                }
                else
                {
                    sRptFile = sOutFile.Replace(".out", ".rpt");
                    sFFIFile = sOutFile.Replace(".out", ".ffi");
                    sFFOFile = sOutFile.Replace(".out", ".ffo");
                }

                if (pFFZoneInfo == null)
                {
                    sErrMsg = "Fire flow information is empty.";
                    return false;
                }

                // Guarantees a FireflowOption for all later option reads. A default one is stored
                // on the zone info.
                if (pFFZoneInfo.FireflowOption == null)
                    pFFZoneInfo.FireflowOption = new FireflowOption();

                var pSelInfo = (SelectionInfo)null;
                var fftHSSet = (HashSet<string>)null;
                var fftPipeSet = (HashSet<string>)null;
                // A selection is looked up only when ApplySelection is set and an id is present.
                if (pFFZoneInfo.FireflowOption.ApplySelection && !String.IsNullOrEmpty(pFFZoneInfo.FireflowOption.SavedSelectionID))
                {
                    pSelInfo = AssetService.GetInstance().GetSelectionInfo(pFFZoneInfo.FireflowOption.SavedSelectionID);
                    if (pSelInfo != null)
                    {
                        fftHSSet = pSelInfo.GetAssetIDs((int)ObjectType.Junction);
                        fftPipeSet = pSelInfo.GetAssetIDs((int)ObjectType.Pipe);
                    }
                }

                // Junctions from a saved selection take precedence. Fire flow records are used
                // only when no selection applies, when the selection id is unknown, or when it has
                // no junctions.
                if(fftHSSet == null || fftHSSet.Count < 1)
                {
                    var hydrantDict = (Dictionary<string, string>)null;
                    if (pFFZoneInfo.FireflowOption == null)
                        pFFZoneInfo.FireflowOption = new FireflowOption();

                    if (pFFZoneInfo.FireflowOption.FireflowTarget == FireflowTarget.Hydrant)
                    {
                        var juncDic = pModelInfo.GetJunctionDictionary();
                        hydrantDict = pFFZoneInfo.GetJunctionHydrantDictionary(juncDic);
                    }

                    fftHSSet = new HashSet<string>();
                    if (pFFZoneInfo.FireflowRecords != null)
                    {
                        foreach (var f in pFFZoneInfo.FireflowRecords)
                        {
                            var hsID = f.AssetId;

                            if (pFFZoneInfo.FireflowOption.FireflowTarget == FireflowTarget.Hydrant)
                            {
                                // For hydrant targets the record id is prefixed with "HYDRANT_"
                                // and looked up in the hydrant dictionary built above. If there is
                                // no match, the prefixed id itself goes into the set.
                                hsID = "HYDRANT_" + hsID;

                                if (hydrantDict != null && hydrantDict.ContainsKey(hsID))
                                    hsID = hydrantDict[hsID];
                            }

                            if (fftHSSet.Contains(hsID))
                                continue;

                            fftHSSet.Add(hsID);
                        }
                    }
                }

                // Without selected pipes, every active pipe is used. So this set is empty only
                // when the model has no active pipe with an id.
                if (fftPipeSet == null || fftPipeSet.Count < 1)
                {
                    fftPipeSet = new HashSet<string>();                    
                    if(pModelInfo.Pipes != null)
                    {
                        foreach (var pipe in pModelInfo.Pipes)
                        {
                            if (!pipe.Active)
                                continue;

                            if (fftPipeSet.Contains(pipe.AssetId))
                                continue;

                            fftPipeSet.Add(pipe.AssetId);
                        }
                    }
                }

                if (!pFFZoneInfo.CreateInputFile(pModelInfo, sFFIFile, true, fftHSSet, fftPipeSet))
                {
                    sErrMsg = "Could not create fire flow input file.";
                    return false;
                }

                ErrorCode nCode = ErrorCode.Code_OK;

                var bMaxFlow = false;
                // A max-flow run needs a non-extended run with both CalAvaiFlow and CalMaxFlow
                // set. An extended run never takes the max-flow branch.
                if (pFFZoneInfo != null && pFFZoneInfo.FireflowOption != null && !pFFZoneInfo.FireflowOption.ExtendRun && pFFZoneInfo.FireflowOption.CalAvaiFlow && pFFZoneInfo.FireflowOption.CalMaxFlow)
                {
                    bMaxFlow = true;
                }

                // Flag mapping: pressure only gives 2, both give 3, and available flow only gives
                // 1. If neither flag is set, the option also stays 1.
                var nAnalysisOption = 1; // available flow
                if (!pFFZoneInfo.FireflowOption.CalAvaiFlow && pFFZoneInfo.FireflowOption.CalResPress)
                    nAnalysisOption = 2; // residual pressure
                else if (pFFZoneInfo.FireflowOption.CalAvaiFlow && pFFZoneInfo.FireflowOption.CalResPress)
                    nAnalysisOption = 3; // both

                var bRunMax = false;
                // bRunMax is set only for a max-flow request with analysis option 1. In that case
                // the ordinary fire flow run and its output read are skipped, and only the
                // max-flow run below produces results. When residual pressure is also requested,
                // option 3 runs first and the max-flow run follows it, reusing the same .ffo path.
                if (bMaxFlow && nAnalysisOption == 1)
                    bRunMax = true;

                nCode = ErrorCode.Code_OK;
                // Null when there is no progress info, and the engine then runs without progress
                // or cancellation. The delegate captures the given object, not the
                // ProgressStatusInfo property.
                var callbackcancel = CreateProgressCallback(progressStatusInfo);

                if (pFFZoneInfo.FireflowOption.ExtendRun)
                {
                    nCode = WaterEngineAPI.epanet_fireflowrunext(inpFile, sRptFile, sFFIFile, sFFOFile, 2, callbackcancel);
                }
                else if (!bRunMax)
                {
                    nCode = WaterEngineAPI.epanet_fireflowrun(inpFile, sRptFile, sFFIFile, sFFOFile, nAnalysisOption, callbackcancel);
                }

                // Codes up to 100 are not treated as failures, so results are still read. A user
                // abort is reported as a warning and does not return; execution goes on to read
                // the output file.
                if (nCode == ErrorCode.Code_UserAbort)
                {                    
                    ServiceModule.ShowMsg("Fire flow run canceled.", MessageCategory.Warning, nCode);
                }
                else if ((int)nCode > 100)
                {
                    OpenReport(sRptFile);
                    ServiceModule.ShowMsg("Unable to run fire flow. " + GetRunErrorMessage(nCode), MessageCategory.Error, nCode);
                    return false;
                }

                // Read calcuation results
                pFFZoneInfo.ClearFireflowResults();

                if (!bRunMax)
                {
                    if (pFFZoneInfo.FireflowOption.ExtendRun)
                    {
                        if (!pFFZoneInfo.ReadExtendFFOutputFile(pModelInfo, sFFOFile, ref sErrMsg))
                        {
                            ServiceModule.ShowMsg("Unable to read fire flow output file. " + sErrMsg, MessageCategory.Error, nCode);
                            return false;
                        }
                    }
                    else
                    {
                        if (!pFFZoneInfo.ReadOutputFile(pModelInfo, sFFOFile, ref sErrMsg))
                        {
                            ServiceModule.ShowMsg("Unable to read fire flow output file. " + sErrMsg, MessageCategory.Error, nCode);
                            return false;
                        }
                    }
                    
                }

                if (bMaxFlow)
                {
                    // Each max-flow variant needs its constraint list. Dual constraints and max
                    // velocity need pipes, and min pressure needs junctions. These returns set
                    // sErrMsg without showing a message.
                    if (pFFZoneInfo.FireflowOption.DualConstraints)
                    {
                        if (fftPipeSet == null || fftPipeSet.Count < 1)
                        {
                            sErrMsg = "Could not create the pipe list for max. velocity constraint.";
                            return false;
                        }

                        nCode = WaterEngineAPI.epanet_maxfireflowrunpandv(inpFile, sRptFile, sFFIFile, sFFOFile, 2, callbackcancel);
                    }
                    else
                    {
                        if (pFFZoneInfo.FireflowOption.ApplyMaxVelocity)
                        {
                            if (fftPipeSet == null || fftPipeSet.Count < 1)
                            {
                                sErrMsg = "Could not create the pipe list for max. velocity constraint.";
                                return false;
                            }

                            nCode = WaterEngineAPI.epanet_maxfireflowrunv(inpFile, sRptFile, sFFIFile, sFFOFile, 2, callbackcancel);
                        }
                        else
                        {
                            if (fftHSSet == null || fftHSSet.Count < 1)
                            {
                                sErrMsg = "Could not create the junction list for min. pressure constraint.";
                                return false;
                            }
                            nCode = WaterEngineAPI.epanet_maxfireflowrunp(inpFile, sRptFile, sFFIFile, sFFOFile, 2, callbackcancel);
                        }
                    }
                    

                    if (nCode == ErrorCode.Code_UserAbort)
                    {                        
                        ServiceModule.ShowMsg("Fire flow flow run canceled.", MessageCategory.Warning, nCode);
                    }
                    else if ((int)nCode > 100)
                    {
                        OpenReport(sRptFile);
                        ServiceModule.ShowMsg("Unable to calculate max. fire flow. " + GetRunErrorMessage(nCode), MessageCategory.Error, nCode);
                        return false;
                    }

                    // The reader must match the variant that was run, because the dual-constraint
                    // output is read by its own method.
                    if (pFFZoneInfo.FireflowOption.DualConstraints)
                    {
                        if (!pFFZoneInfo.ReadDualConstraintOutputFile(pModelInfo, sFFOFile, ref sErrMsg))
                        {
                            ServiceModule.ShowMsg("Unable to read max. fire flow output results. " + sErrMsg, MessageCategory.Error, nCode);
                            return false;
                        }
                    }
                    else
                    {
                        if (!pFFZoneInfo.ReadMaxFlowOutputFile(pModelInfo, sFFOFile, ref sErrMsg))
                        {
                            ServiceModule.ShowMsg("Unable to read max. fire flow output results. " + sErrMsg, MessageCategory.Error, nCode);
                            return false;
                        }
                    }
                }

                // Ratings are computed only after every output file for this run has been read.
                pFFZoneInfo.PopulateFFRating();

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Exception, null);
                return false;
            }
            finally
            {
                if (bENOpen)
                    WaterEngineAPI.ENclose();
            }


        }

        private List<string> GetPoundLowPressurePipes(List<Core.Water.Pipe> pPipeList, Dictionary<string, float> pJunctionPressDict, float rMinPressure, HashSet<string> pExcludePipes)
        {
            // Returns null, not an empty list, when the pipe list or the pressure dictionary is
            // null, or when the dictionary is empty. A null pExcludePipes means no pipe is
            // excluded.
            if (!(pPipeList != null && pJunctionPressDict != null) || pJunctionPressDict.Count < 1)
                return null;

            var pLowPressurePipeList = new List<string>();
            foreach (var pipe in pPipeList)
            {
                if (String.IsNullOrEmpty(pipe.AssetId))
                    continue;

                if (pExcludePipes != null && pExcludePipes.Contains(pipe.AssetId))
                    continue;

                var rFromPress = rMinPressure;
                var rToPress = rMinPressure;
                if (pJunctionPressDict.ContainsKey(pipe.FromNodeId))
                {
                    rFromPress = pJunctionPressDict[pipe.FromNodeId];
                }

                if (pJunctionPressDict.ContainsKey(pipe.ToNodeId))
                {
                    rToPress = pJunctionPressDict[pipe.ToNodeId];
                }

                // The pipe's pressure is the mean of its two end-node pressures, and the test is
                // strictly below the minimum. An end node missing from the dictionary counts as
                // exactly rMinPressure. With rMinPressure 25, from 18 and to missing gives (18 +
                // 25) / 2 = 21.5, so the pipe is listed. From 30 and to missing gives 27.5, so it
                // is not listed.
                if ((rFromPress + rToPress) * 0.5 < rMinPressure)
                    pLowPressurePipeList.Add(pipe.AssetId);

            }

            return pLowPressurePipeList;
        }
    }
}
