/*
 * Reads the results of a hydraulic run, for the active scenario or a named one, from the model
 * output file whose path comes from AssetService.GetModelOutputPath. It either loads them into the
 * shared model objects held by ModelService or returns them as one record per time step, keyed by
 * column name. Water networks go through WaterModelInfo and through side files whose paths swap
 * the ".out" text for ".surgeout", ".msxout" or ".rpt2"; other networks go through SWMMModelInfo.
 * The name-based readers find an asset's index in the output file and pass it to the index-based
 * readers, which add extra trace and chemical species columns to each record. The rest disposes
 * map overlays held in static fields and draws lines linking demand features to their pipe or
 * junction on the active map.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using Prism.Modularity;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        /// <summary>
        /// Loads whole-run summary results into the shared model object. It returns false when
        /// there is no model service or output path, when the SWMM output file is missing, or when
        /// the main read fails, and true otherwise. For water the main file may be absent and the
        /// surge and MSX summaries are still tried; their own failures are ignored.
        /// </summary>
        public static bool RefreshSummaryOutput()
        {
            // With no model service there is no shared model object to load into, so the call ends
            // with false.
            if (ModelService.GetInstance() == null) return false;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // An empty path ends the call before either network branch runs.
            string sOutputFile = AssetService.GetInstance().GetModelOutputPath(pRegInfo.ActiveScenario, "", false);
            if (string.IsNullOrEmpty(sOutputFile)) return false;

            if (pRegInfo.IsWater())
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return false;

                string sMessage = "";
                if (System.IO.File.Exists(sOutputFile))
                {
                    if (!pModelInfo.ReadOutputSummary(sOutputFile, ref sMessage, pRegInfo.FlowPrecision, pRegInfo.OutputPrecision, pRegInfo.WaterUnitInfos))
                    {
                        ServiceModule.ShowMsg(sMessage, MessageCategory.Warning);
                        return false;
                    }
                }

                // String.Replace swaps every ".out" in the path, so model.out becomes
                // model.surgeout. The surge and MSX reads below reuse sMessage, and their results
                // are not checked.
                string sSurgeFile = sOutputFile.Replace(".out", ".surgeout");
                if (System.IO.File.Exists(sSurgeFile))
                {
                    pModelInfo.ReadSurgeOutputSummary(sSurgeFile, ref sMessage, pRegInfo.FlowPrecision, pRegInfo.OutputPrecision, pRegInfo.WaterUnitInfos);
                }
                string sMSXFile = sOutputFile.Replace(".out", ".msxout");
                if (System.IO.File.Exists(sMSXFile))
                {
                    pModelInfo.ReadMSXOutputSummary(sMSXFile, ref sMessage, pRegInfo.MSXPrecision);
                }
            }
            else
            {
                // Unlike the water branch, SWMM requires the main output file, because both its
                // summary and the design capacity update come from it.
                if (!System.IO.File.Exists(sOutputFile))
                {
                    return false;
                }

                SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return false;

                string sMessage = "";
                if (!pModelInfo.ReadOutputSummary(sOutputFile, ref sMessage, pRegInfo.FlowPrecision, pRegInfo.OutputPrecision, pRegInfo.SWMMUnitInfos))
                {
                    ServiceModule.ShowMsg(sMessage, MessageCategory.Warning);
                    return false;
                }

                // Runs only after a successful summary read, so capacities are worked out from
                // freshly loaded results using pRegInfo.MaxDD and ConduitCapacities.
                pModelInfo.UpdateDesignCapacity(pRegInfo.MaxDD, pRegInfo.ConduitCapacities, pRegInfo.FlowPrecision, pRegInfo.SWMMUnitInfos);
            }

            return true;
        }

        /// <summary>
        /// Loads the results of the single step nTimeStepIndex into the shared model object. Only a
        /// failed main read or a missing model object returns false. Failures of the trace, MSX and
        /// report reads only show a warning, and any exception becomes false.
        /// </summary>
        public static bool RefreshTimeStepOutput(int nTimeStepIndex)
        {
            if (ModelService.GetInstance() == null) return false;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            string sOutputFile = AssetService.GetInstance().GetModelOutputPath(pRegInfo.ActiveScenario, "", false);
            if (!System.IO.File.Exists(sOutputFile))
            {
                return false;
            }

            try
            {
                if (pRegInfo.IsWater())
                {
                    WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                    if (pModelInfo == null) return false;

                    string sMessage = "";
                    if (!pModelInfo.ReadOutputBinary(sOutputFile, nTimeStepIndex, ref sMessage, pRegInfo.FlowPrecision, pRegInfo.OutputPrecision, pRegInfo.WaterUnitInfos))
                    {
                        ServiceModule.ShowMsg(sMessage, MessageCategory.Warning);
                        return false;
                    }

                    // Multi-trace results for the same step come from the scenario's multi-trace
                    // path. A false result with an empty message shows nothing, so a scenario
                    // without extra traces raises no warning.
                    string sCtrlFile = AssetService.GetInstance().GetModelMultiTraceOutputPath(pRegInfo.ActiveScenario);
                    if (!pModelInfo.ReadOutputMultiTraceResults(sCtrlFile, nTimeStepIndex, ref sMessage))
                    {
                        if (!string.IsNullOrEmpty(sMessage))
                            ServiceModule.ShowMsg(sMessage, MessageCategory.Warning);
                    }

                    string sMSXFile = sOutputFile.Replace(".out", ".msxout");
                    if (System.IO.File.Exists(sMSXFile))
                    {
                        if (!pModelInfo.ReadMSXOutputBinary(sMSXFile, nTimeStepIndex, ref sMessage, pRegInfo.MSXPrecision))
                        {
                            ServiceModule.ShowMsg(sMessage, MessageCategory.Warning);
                        }
                    }
                    // The .rpt2 report adds per-step values. bIsBDNode is true only for a backward
                    // run with WaterBlankDisconnect on, and it is handed to the reader.
                    string sRptFile = "";
                    sRptFile = sOutputFile.Replace(".out", ".rpt2");
                    if (System.IO.File.Exists(sRptFile))
                    {
                        bool bIsBDNode = pRegInfo.WaterRunType == WaterRunType.Backward && pRegInfo.WaterBlankDisconnect;
                        if (!pModelInfo.ReadAdditionReportTimeStep(sRptFile, nTimeStepIndex, ref sMessage, bIsBDNode, pRegInfo.WaterUnitInfos))
                        {
                            ServiceModule.ShowMsg(sMessage, MessageCategory.Warning);
                        }
                    }
                }
                else
                {
                    SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                    if (pModelInfo == null) return false;

                    string sMessage = "";
                    // After a good read, UpdateDesignDD recalculates design values from this step
                    // using MaxDD and ConduitCapacities; a failed read skips that update.
                    if (!pModelInfo.ReadOutputBinary(sOutputFile, nTimeStepIndex, ref sMessage, false, pRegInfo.FlowPrecision, pRegInfo.OutputPrecision, pRegInfo.SWMMUnitInfos))
                    {
                        ServiceModule.ShowMsg(sMessage, MessageCategory.Warning);
                        return false;
                    }
                    pModelInfo.UpdateDesignDD(pRegInfo.MaxDD, pRegInfo.ConduitCapacities);
                }
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Reads the start time, step length and step count of a SWMM output file into the ref
        /// arguments. bShowOutputErr controls only the missing-file warning. A reader failure
        /// returns false and leaves the reason in sErrMessage for the caller to show.
        /// </summary>
        public static bool ReadSWMMOutputTimeInfo(string sScenario, ref double nStartTime, ref long nStepTime, ref long nTotalStep, ref string sErrMessage, bool bShowOutputErr = true)
        {
            string sOutputFile = AssetService.GetInstance().GetModelOutputPath(sScenario, "");
            if (!System.IO.File.Exists(sOutputFile))
            {
                if (bShowOutputErr) ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Warning);
                return false;
            }

            if (!ModelService.GetInstance().ReadSWMMOutputTimeInfo(sOutputFile, ref nStartTime, ref nStepTime, ref nTotalStep, ref sErrMessage))
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Water counterpart of the time info reader, using int times. Both a missing file and a
        /// reader failure show a warning before returning false.
        /// </summary>
        public static bool ReadOutputTimeInfo(string sScenario, ref int nStartTime, ref int nStepTime, ref int nDuration)
        {
            string sOutputFile = AssetService.GetInstance().GetModelOutputPath(sScenario, "");
            if (!System.IO.File.Exists(sOutputFile))
            {
                ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Warning);
                return false;
            }

            string sMessage = "";
            if (!ModelService.GetInstance().ReadOutputTimeInfo(sOutputFile, ref nStartTime, ref nStepTime, ref nDuration, ref sMessage))
            {
                ServiceModule.ShowMsg(sMessage, MessageCategory.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Fills the supply and demand time series for the whole system, or shows a warning and
        /// returns false.
        /// </summary>
        public static bool ReadOutputSystemFlowData(string sScenario, ref List<TSPoint> pSupplyPoints, ref List<TSPoint> pDemandPoints)
        {
            string sOutputFile = AssetService.GetInstance().GetModelOutputPath(sScenario, "");
            if (!System.IO.File.Exists(sOutputFile))
            {
                ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Warning);
                return false;
            }
            //get quantity unit
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            // Without the registry there is no unit list to scale by, so the call gives up before
            // reading.
            if (pRegInfo == null) return false;
            // The reader receives the Factor of the first WaterUnitInfos entry, or 1.0 when the
            // registry has no unit list.
            float rFactor = 1.0f;
            if (pRegInfo.WaterUnitInfos != null) 
                rFactor = (float)pRegInfo.WaterUnitInfos[0].Factor;

            string sMessage = "";
            if (!ModelService.GetInstance().ReadOutputSystemFlowData(sOutputFile, ref pSupplyPoints, ref pDemandPoints, ref sMessage, rFactor))
            {
                ServiceModule.ShowMsg(sMessage, MessageCategory.Warning);
                return false;
            }
            return true;
        }

        /// <summary>
        /// Looks up an asset by its ID and returns its time series as one dictionary per time step,
        /// or null after a warning. The found index must be at least 1 for water and at least 0 for
        /// SWMM, matching the index-based readers it hands off to.
        /// </summary>
        public static List<Dictionary<string, float>> ReadOutputTSData(string sScenario, int nAssetType, string sID, 
            float rLength, float rElevation, bool bReadMultiTrace = false, double rMaxDepth = 0, 
            int nFlowPrecision = 2, int nOutputPrecision = 2)
        {
            string sOutputFile = AssetService.GetInstance().GetModelOutputPath(sScenario, "");
            if (!System.IO.File.Exists(sOutputFile))
            {
                ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Warning);
                return null;
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;

            //get network index
            if (pRegInfo.IsWater())
            {
                // Junctions and asset types 1 and 2 are looked up as nodes; every other type is
                // looked up as a link.
                bool bIsNode = nAssetType == AssetRegInfo.WaterNamespace.Junction 
                    || nAssetType == 1
                    || nAssetType == 2;
                
                string sErrMessage = "";
                int nIndex = ModelService.GetInstance().GetAssetOutputIndex(sOutputFile, bIsNode, sID, ref sErrMessage);
                if (nIndex < 1)
                {
                    ServiceModule.ShowMsg("Could not locate '" + sID + "' in output file. " + sErrMessage, MessageCategory.Warning);
                    return null;
                }
                // rMaxDepth plays no part on this path. The MSX precision and error display take
                // the defaults of the index-based overload.
                List<Dictionary<string, float>> pData = ReadOutputTSData(sScenario, nAssetType, nIndex, 
                    rLength, rElevation, bReadMultiTrace, nFlowPrecision, nOutputPrecision);
                return pData;
            }
            else
            {
                SWMMOutputSectionType type = SWMMModelInfo.GetOutputSectionType(nAssetType);
                string sErrMessage = "";
                int nIndex = ModelService.GetInstance().GetAssetOutputIndex(sOutputFile, type, sID, ref sErrMessage);
                if (nIndex < 0)
                {
                    ServiceModule.ShowMsg("Could not locate '" + sID + "' in output file. " + sErrMessage, MessageCategory.Warning);
                    return null;
                }
                
                // rMaxQ is passed as 0 here; ReadSWWMMOutputTSData is the entry point that
                // forwards a caller's rMaxQ.
                List<Dictionary<string, float>> pData = ReadSWMMOutputTSData(sScenario, nAssetType, nIndex, rMaxDepth,
                    0, nFlowPrecision, nOutputPrecision);
                return pData;
            }
        }

        /// <summary>
        /// Performs the same lookup as the SWMM branch of ReadOutputTSData, but skips the registry
        /// check and passes rMaxQ through to ReadSWMMOutputTSData.
        /// </summary>
        public static List<Dictionary<string, float>> ReadSWWMMOutputTSData(string sScenario, int nAssetType, string sID, 
            double rMaxDepth = 0, double rMaxQ = 0, int nFlowPrecision = 2, int nOutputPrecision = 2)
        {
            string sOutputFile = AssetService.GetInstance().GetModelOutputPath(sScenario, "");
            if (!System.IO.File.Exists(sOutputFile))
            {
                ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Warning);
                return null;
            }

            SWMMOutputSectionType type = SWMMModelInfo.GetOutputSectionType(nAssetType);
            string sErrMessage = "";
            int nIndex = ModelService.GetInstance().GetAssetOutputIndex(sOutputFile, type, sID, ref sErrMessage);
            if (nIndex < 0)
            {
                ServiceModule.ShowMsg("Could not locate '" + sID + "' in output file. " + sErrMessage, MessageCategory.Warning);
                return null;
            }
            List<Dictionary<string, float>> pData = ReadSWMMOutputTSData(sScenario, nAssetType, nIndex, rMaxDepth, 
                rMaxQ, nFlowPrecision, nOutputPrecision);
            return pData;
        }

        /// <summary>
        /// Reads SWMM time series for the asset at nNetworkIndex, a position already found in the
        /// output file, using the registry's SWMM unit list. Any failure returns null with a
        /// warning rather than a partial list.
        /// </summary>
        public static List<Dictionary<string, float>> ReadSWMMOutputTSData(string sScenario, 
            int nAssetType, int nNetworkIndex, double rMaxDepth = 0, double rMaxQ = 0, 
            int nFlowPrecision = 2, int nOutputPrecision = 2)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;

            string sOutputFile = AssetService.GetInstance().GetModelOutputPath(sScenario, "");

            if (!System.IO.File.Exists(sOutputFile))
            {
                ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Warning);
                return null;
            }

            List<Dictionary<string, float>> pData = new List<Dictionary<string, float>>();
            string sMessage = "";
            if (!ModelService.GetInstance().ReadSWMMOutputTSData(sOutputFile, nAssetType, nNetworkIndex, ref pData, ref sMessage, 
                rMaxDepth, rMaxQ, nFlowPrecision, nOutputPrecision, pRegInfo.SWMMUnitInfos))
            {
                ServiceModule.ShowMsg(sMessage, MessageCategory.Warning);
                return null;
            }
            return pData;
        }

        /// <summary>
        /// Reads system-wide SWMM time series, using the flow and output precisions stored in the
        /// registry rather than values from the caller.
        /// </summary>
        public static List<Dictionary<string, float>> ReadSWMMSystemTSData(string sScenario)
        {
            string sOutputFile = AssetService.GetInstance().GetModelOutputPath(sScenario, "");
            if (!System.IO.File.Exists(sOutputFile))
            {
                ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Warning);
                return null;
            }

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;

            List<Dictionary<string, float>> pData = new List<Dictionary<string, float>>();
            string sMessage = "";
            if (!ModelService.GetInstance().ReadSWMMsystemOutputTSData(sOutputFile, ref pData, ref sMessage, 
                pRegInfo.FlowPrecision, 
                pRegInfo.OutputPrecision, pRegInfo.SWMMUnitInfos))
            {
                ServiceModule.ShowMsg(sMessage, MessageCategory.Warning);
                return null;
            }
            return pData;
        }
        /// <summary>
        /// Builds water time series for the asset at the 1-based nNetworkIndex in three layers: the
        /// main output records, then one column per extra trace node from numbered JSON files, then
        /// chemical species columns from the .msxout file. Only the main read can make it return
        /// null; the later steps only add keys or show warnings.
        /// </summary>
        public static List<Dictionary<string, float>> ReadOutputTSData(string sScenario, int nAssetType, int nNetworkIndex,
            float rLength, float rElevation, bool bReadMultiTrace = false, int nFlowPrecision = 2, 
            int nOutputPrecision = 2, int nMSXPrecision = 2, bool bShowErrMsg = true)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;

            string sOutputFile = AssetService.GetInstance().GetModelOutputPath(sScenario, "");

            if (!System.IO.File.Exists(sOutputFile))
            {
                if (bShowErrMsg) ServiceModule.ShowMsg("Could not find the output file.", MessageCategory.Warning);
                return null;
            }
            //get trace node
            List<string> pTraceNodes = null;
            // Default quality column name. When trace nodes are found it is replaced by the first
            // trace node ID, and the main reader receives that value.
            string sQualityType = "Quality";
            List<MultiTraceResult> pList = new List<MultiTraceResult>();
            string sMsxOutputFolder = "";
            if (bReadMultiTrace)
            {
                WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo != null && pModelInfo.OptionQuality != null && !string.IsNullOrEmpty(pModelInfo.OptionQuality.TraceNodeId))
                {
                    // For water age, trace nodes are used only when the multi-trace folder holds
                    // 1.json, the file for the second trace node.
                    if (pModelInfo.OptionQuality.QualityType == QualType.Water_Age)
                    {
                        sMsxOutputFolder = AssetService.GetInstance().GetModelMultiTraceOutputPath(sScenario);
                        if (System.IO.File.Exists(sMsxOutputFolder + "1.json"))
                        {
                            pTraceNodes = StringHandling.Str2List(pModelInfo.OptionQuality.TraceNodeId, ",");
                        }
                    }
                    else if (pModelInfo.OptionQuality.QualityType == QualType.Chemical)
                    {
                        // For chemical quality, only the first token of the trace list, as
                        // GetFirstToken returns it, is turned into the list.
                        pTraceNodes = StringHandling.Str2List(StringHandling.GetFirstToken(pModelInfo.OptionQuality.TraceNodeId, ","), 
                            ",");
                    }
                }
                // Example: if the trace IDs split into N1, N2 and N3, the main read labels its
                // quality column N1, and files 1.json and 2.json supply columns N2 and N3.
                if (pTraceNodes != null && pTraceNodes.Count > 0)
                {
                    sQualityType = pTraceNodes[0];
                }
            }


            List<Dictionary<string, float>> pData = new List<Dictionary<string, float>>();
            string sMessage = "";
            if (!ModelService.GetInstance().ReadOutputTSData(sOutputFile, nAssetType, nNetworkIndex, rLength, 
                rElevation, ref pData, ref sMessage, sQualityType, nFlowPrecision, nOutputPrecision, 
                pRegInfo.WaterUnitInfos))
            {
                ServiceModule.ShowMsg(sMessage, MessageCategory.Warning);
                return null;
            }
            // The index starts at 1 because the main read already covers the first trace node;
            // file i belongs to pTraceNodes[i].
            if (pTraceNodes != null && pTraceNodes.Count > 1)
            {
                for (int i = 1; i<pTraceNodes.Count; i++)
                {
                    string sFileName = sMsxOutputFolder + i.ToString() + ".json";
                    MultiTraceResult pResult = null;
                    if (System.IO.File.Exists(sFileName))
                    {
                        pResult = MultiTraceResult.ReadData(sFileName);
                    }
                    pList.Add(pResult);
                }
            }
            if (pList.Count > 0)
            {
                // Node types read NodeQuality and other types read LinkQuality, both indexed as
                // [asset index - 1, time step], so record j takes step j, rounded to two decimals.
                // An out-of-range index or a key already in the record throws, and the empty catch
                // absorbs it, leaving any columns added before it in place.
                bool bIsNode = AssetService.GetInstance().AssetRegInfo.IsNode(nAssetType);
                try
                {
                    for (int j = 0; j < pData.Count; j++)
                    {
                        Dictionary<string, float> pRecord = pData[j];
                        for (int k = 0; k < pList.Count; k++)
                        {
                            // pList holds one entry per extra trace node, null where the file was
                            // missing or did not parse, so k+1 stays aligned with the trace node ID.
                            if (pList[k] == null) continue;
                            string sItemId = pTraceNodes[k + 1];
                            if (bIsNode)
                            {
                                pRecord.Add(sItemId, (float)System.Math.Round(pList[k].NodeQuality[nNetworkIndex - 1, j], 2));
                            }
                            else
                            {
                                pRecord.Add(sItemId, (float)System.Math.Round(pList[k].LinkQuality[nNetworkIndex - 1, j], 2));
                            }
                        }
                    }
                }
                catch(Exception)
                {

                }
            }

            //chemical species
            string sMsxFile = sOutputFile.Replace(".out", ".msxout");
            // Species columns are merged only for the steps both lists have: 24 main records and
            // 25 species records give 24 merged records. A failed species read shows a warning but
            // still returns the main data.
            if (System.IO.File.Exists(sMsxFile))
            {
                List<Dictionary<string, float>> pMsxData = new List<Dictionary<string, float>>();
                if (ModelService.GetInstance().ReadMSXOutputTSData(sMsxFile, nAssetType, nNetworkIndex, 
                    ref pMsxData, ref sMessage, nMSXPrecision))
                {
                    int nRecordCount = (pMsxData.Count > pData.Count) ? pData.Count : pMsxData.Count;
                    for (int i = 0; i < nRecordCount; i++)
                    {
                        Dictionary<string, float> pRecord = pData[i];
                        Dictionary<string, float>.KeyCollection keysMsx = pMsxData[i].Keys;
                        foreach (var msxID in keysMsx)
                        {
                            pRecord.Add(msxID, pMsxData[i][msxID]);
                        }
                    }
                }
                else
                {
                    ServiceModule.ShowMsg(sMessage, MessageCategory.Warning);
                }
            }
            return pData;
        }

        /// <summary>
        /// Disposes each overlay handle held in m_pGraphics, which removes that overlay from the
        /// map, then empties the list. Exceptions are ignored.
        /// </summary>
        public static void ClearGraphics()
        {
            try
            {
                if (m_pGraphics == null || m_pGraphics.Count < 1) return;
                foreach (IDisposable pItem in m_pGraphics)
                {
                    pItem.Dispose();
                }
                m_pGraphics.Clear();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Disposes the value of each entry in m_pSWMMLinkages and empties the collection, ignoring
        /// exceptions.
        /// </summary>
        public static void ClearSWMMLinkages()
        {
            try
            {
                if (m_pSWMMLinkages == null || m_pSWMMLinkages.Count < 1) return;
                foreach (var pItem in m_pSWMMLinkages)
                {
                    pItem.Value.Dispose();
                }
                m_pSWMMLinkages.Clear();
            }
            catch
            {
            }
        }

        /// <summary>
        /// Disposes m_pVideoLocation and sets it to null, so a second call returns at once.
        /// </summary>
        public static void ClearMapLocation()
        {
            try
            {
                if (m_pVideoLocation == null) return;
                m_pVideoLocation.Dispose();
                m_pVideoLocation = null;
            }
            catch
            {
            }
        }

        /// <summary>
        /// Draws a green line from each demand feature to the asset it belongs to, matching the
        /// demand layer's sAssetIDFld against the ID field of the pipe or junction layer. Assets
        /// come from a single ID when sAssetID is given, otherwise from the current selection,
        /// otherwise from the whole layer. The lines are map overlays whose handles go into
        /// m_pGraphics, replacing any lines drawn before.
        /// </summary>
        public static async Task DrawLinkagesAsync(bool bIsPipe, FeatureLayer pDemandLayer, string sAssetIDFld, string sAssetID = "")
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            string sMessageTitle = "";
            // The title only labels the message boxes shown below.
            if (pRegInfo.IsWater()) sMessageTitle = "Demand Builder";
            else sMessageTitle = "Inflow Builder";
            string sAssetLayer = "";
            string sField = "";
            if (bIsPipe)
            {
                sAssetLayer = pRegInfo.GetPipeLayerMappingInfo().LayerName;
                sField = pRegInfo.GetPipeLayerMappingInfo().IDField;
            }
            else
            {
                sAssetLayer = pRegInfo.GetJunctionLayerMappingInfo().LayerName;
                sField = pRegInfo.GetJunctionLayerMappingInfo().IDField;
            }

            if (string.IsNullOrEmpty(sAssetLayer))
            {
                MessageBox.Show("Asset layer is empty.", sMessageTitle);
                return;
            }
            if (string.IsNullOrEmpty(sField))
            {
                MessageBox.Show("Asset ID field is empty.", sMessageTitle);
                return;
            }

            if (MapView.Active == null) return;
            FeatureLayer pAssetLayer = MapView.Active.Map.FindLayers(sAssetLayer)
                .OfType<FeatureLayer>().FirstOrDefault();
            if (pAssetLayer == null) 
            {
                ServiceModule.ShowMsg("Could not find the asset layer.", MessageCategory.Warning);
                return;
            }

            // The ID field is resolved to its position once, so each row below reads it by index.
            int nAssetIDFld = await LayerWrapper.FindFieldAsync(pAssetLayer, sField);
            if (nAssetIDFld < 0)
            {
                ServiceModule.ShowMsg("Could not find asset ID field '" + sField + "'.", MessageCategory.Warning);
                return;
            }

            MapView mapView = MapView.Active;
            if (mapView == null) return;

            long nCount = 0;
            RowCursor pAssetCursor = null;
            if (string.IsNullOrEmpty(sAssetID))
            {
                // GetSelection must run on the ArcGIS Pro main CIM thread, hence QueuedTask.Run.
                // nCount and pAssetCursor are set inside the lambda and read after the await.
                await QueuedTask.Run(async () =>
                {
                    ArcGIS.Core.Data.Selection pSelection = pAssetLayer.GetSelection();
                    if (pSelection != null && pSelection.GetCount() > 0)
                    {
                        nCount = pSelection.GetCount();
                        pAssetCursor = await LayerWrapper.Search(pSelection, true);
                    }
                });

                // No selection, or an empty one, falls back to every feature in the layer.
                if (pAssetCursor == null)
                {
                    nCount = await LayerWrapper.GetCount(pAssetLayer);
                    pAssetCursor = await LayerWrapper.Search(pAssetLayer);
                }
            }
            else
            {
                //filter with asset ID
                int nAssetType = -1;
                // The filter uses the registry's ID field for a pipe or junction of this network
                // type. Single quotes in the ID are doubled so the SQL literal stays whole, so A'1
                // becomes A''1.
                if (pRegInfo.IsWater()) nAssetType = bIsPipe ? AssetRegInfo.WaterNamespace.Pipe : AssetRegInfo.WaterNamespace.Junction;
                else nAssetType = bIsPipe ? AssetRegInfo.SWMMNamespace.Conduit : AssetRegInfo.SWMMNamespace.Junction;
                string sIDField = pRegInfo.GetAssetIDField(nAssetType);

                pAssetCursor = await LayerWrapper.Search(pAssetLayer, sIDField + "='" + sAssetID.Replace("'", "''") + "'");
            }

            // A null cursor from any path ends the call with nothing drawn and the old overlays
            // left in place.
            if (pAssetCursor == null) return;
            // The 1000 limit checks nCount, which is set only on the selection and whole-layer
            // paths; a search by a single ID leaves nCount at 0.
            if (nCount > 1000)
            {
                ServiceModule.ShowMsg("Too many meters to draw on the map.  Please select less meters and try again.", MessageCategory.Warning);
                return;
            }

            try
            {
                // Old overlays are removed before the new list is created, so repeated calls do
                // not pile up lines.
                ClearGraphics();
                m_pGraphics = new List<IDisposable>();
                await QueuedTask.Run(async () =>
                {
                    CIMSymbolReference pSymRef = SymbolExtensionMethods.MakeSymbolReference(SymbolFactory.Instance.ConstructLineSymbol(ColorFactory.Instance.GreenRGB, 1.0, SimpleLineStyle.Solid));

                    // Each asset row with a non-empty ID triggers its own demand search. That
                    // cursor is disposed by the using declaration at the end of the loop body.
                    while (pAssetCursor.MoveNext())
                    {
                        Row pRow = pAssetCursor.Current;
                        string sJunctionID = StringHandling.DBObj2Str(pRow[nAssetIDFld]);
                        if (string.IsNullOrEmpty(sJunctionID)) continue;
                        using RowCursor pDemandCursor = await LayerWrapper.Search(pDemandLayer, sAssetIDFld + "='" + sJunctionID.Replace("'", "''") + "'");
                        if (pDemandCursor == null) continue;

                        Feature pAssetFeature = (Feature)pRow;
                        Geometry pGeo = pAssetFeature.GetShape();
                        MapPoint pAssetPt;
                        if (bIsPipe)
                        {
                            // Pipes are linked at the midpoint of their polyline and junctions at
                            // their point, so the asset layer's geometry type must match bIsPipe
                            // for these casts to succeed.
                            pAssetPt = GISTools.GetMidPoint((Polyline)pGeo);
                        }
                        else
                        {
                            pAssetPt = (MapPoint)pGeo;
                        }
                        if (pAssetPt == null) continue;
                        while (pDemandCursor.MoveNext())
                        {
                            using Feature pDemandFeature = (Feature)pDemandCursor.Current;
                            List<MapPoint> pList = new();
                            pList.Add((MapPoint)pDemandFeature.GetShape());
                            pList.Add(pAssetPt);

                            // Each line runs from the demand point to the asset point in the
                            // asset's spatial reference. The overlay handle is kept so
                            // ClearGraphics can remove it.
                            Polyline pLine = PolylineBuilderEx.CreatePolyline(pList, pAssetPt.SpatialReference);
                            m_pGraphics.Add(mapView.AddOverlay(pLine, pSymRef));
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // Any failure, including a failed cast, stops the drawing and shows its message;
                // overlays added before it stay in m_pGraphics.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Warning);
            }
        }

    }
}
