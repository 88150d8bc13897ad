/*
 * Reads one asset's time series from binary simulation result files into a list with one
 * dictionary per reporting period, keyed by result name. ReadSurgeTankOutputTSData and
 * ReadOutputTSData each compute byte offsets from the counts in the file header. For each period
 * they seek to the asset's slot, read one float per quantity, scale flows by the unit factors and
 * round the values. ReadOutputTSData can then hand the list to ReadAdditionReportTSData for a
 * companion report file, and uses GetBreakAnalysisPipeID to decide this for valves.
 * ReadOutput2TSData merges extra results into a list that has already been filled, so it must run
 * after the list holds one entry per period.
 */
using CyneTra.Core.Info;
using CyneTra.Core.Common;
using CyneTra.Core.Water;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyneTra.Core.SWMM;
using CyneTra.Core;
using CyneTra.Application;

namespace CyneTra.Application
{
    /*
     * ModelService.Model
     * Simulation model Related public Functions or interfaces
     */


    public partial class ModelService : BaseService, IModelService
    {





        /// <summary>
        /// Read results from surge tank
        /// </summary>
        /// <param name="sOutputFile">.OUT file</param>
        /// <param name="sAssetID">Surge tank ID</param>
        /// <param name="pOutput">Output container</param>
        /// <param name="sErrMessage">Error message</param>
        /// <param name="rStepTime">Time step</param>
        /// <param name="rStartTime">Start time</param>
        /// <param name="pUnitInfos">Unit info</param>
        /// <param name="nFlowPrecision">Precision for flow</param>
        public bool ReadSurgeTankOutputTSData(string sOutputFile, string sAssetID, ref List<Dictionary<string, float>> pOutput, ref string sErrMessage, ref double rStepTime, ref double rStartTime, FlowUnit nFlowUnit, int nFlowPrecision = 2, int nOutputPrecision = 2, UnitInfo[] pUnitInfos = null)
        {
            // The step defaults to 1.0 before any check, so callers still get a usable value on
            // the early returns; rStartTime is left unchanged until the header is read.
            sErrMessage = "";
            rStepTime = 1.0;
            if (!File.Exists(sOutputFile))
                return false;

            // FileShare.ReadWrite lets the file be opened while another process still holds it
            // open for writing.
            FileStream pFileStream = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader pBinaryReader = new BinaryReader(pFileStream);
            try
            {
                long nFileLength = pFileStream.Length;
                // The header is read in order: six Int32 counts, then three doubles. The first
                // count is the number of reporting periods and sizes the arrays below.
                long nDuration = pBinaryReader.ReadInt32();
                long nOrificeWeirPumpCount = pBinaryReader.ReadInt32();
                long nOrificeCount = pBinaryReader.ReadInt32();
                long nWeirCount = pBinaryReader.ReadInt32();
                long nPumpCount = pBinaryReader.ReadInt32();
                long nSurgeTankCount = pBinaryReader.ReadInt32();

                // A file with no surge-tank section cannot hold the requested asset, so the method
                // stops before any seeking.
                if (nSurgeTankCount <= 0)
                {
                    sErrMessage = "Surge tanks are empty in output file.";
                    return false;
                }

                rStartTime = pBinaryReader.ReadDouble();
                double rEndTime = pBinaryReader.ReadDouble();
                rStepTime = pBinaryReader.ReadDouble();

                // A zero or negative step fails here, before any results are read.
                if (rStepTime <= 0)
                {
                    sErrMessage = "Invalid reporting time step.";
                    return false;
                }

                // Locate suge tank index
                long nSurgeTankStartPos = 48 + 64 * (nOrificeWeirPumpCount + nOrificeCount + nWeirCount + nPumpCount);
                // Tank positions are 1-based, so 0 means the ID was not found.
                long nSurgeTankIndex = 0;
                pFileStream.Seek(nSurgeTankStartPos, SeekOrigin.Begin);
                // Every name is compared and the loop does not stop on a match, so when IDs repeat
                // the last matching position is used.
                for (int nIndex = 1; nIndex <= nSurgeTankCount; ++nIndex)
                {
                    string sTemp = String.Concat(pBinaryReader.ReadChars(64));
                    sTemp = sTemp.TrimEnd('\0');
                    if (sTemp == sAssetID)
                    {
                        nSurgeTankIndex = nIndex;
                    }
                }

                if (nSurgeTankIndex == 0)
                {
                    sErrMessage = "Could not locate surge tank " + sAssetID + " in output file.";
                    return false;
                }

                // Read outputs
                long nOutputStartPos = 48 + 64 * (nOrificeWeirPumpCount + nOrificeCount + nWeirCount + nPumpCount + nSurgeTankCount);
                // Results follow the 48-byte header (six ints and three doubles) and every 64-byte
                // name. With the counts above the names take 64*7 bytes and results start at 496.
                // A period is read only while the file holds its whole record, so a short file
                // yields fewer dictionaries and still returns true.
                long nRecordLength = 8 * nOrificeWeirPumpCount + 12 * nOrificeCount + 8 * nWeirCount + 4 * nPumpCount + 28 * nSurgeTankCount;
                // Without unit info the raw flow is kept; with it, pUnitInfos must hold at least
                // two entries because index 1 is read.
                float rFlowFactor = 1.0f;

                if (pUnitInfos != null)
                {
                    rFlowFactor = (float)pUnitInfos[1].Factor;
                }

                // A negative period count makes these allocations throw, and the catch below turns
                // that into a false return with the exception text.
                float[] pInternalHeads = new float[nDuration];
                float[] pInternalPresures = new float[nDuration];
                float[] pExternalHeads = new float[nDuration];
                float[] pExternalPresures = new float[nDuration];
                float[] pExternalFlows = new float[nDuration];
                float[] pVelocitys = new float[nDuration];
                float[] pAirVolumes = new float[nDuration];

                pOutput = new List<Dictionary<string, float>>();
                for (long nIndex = 0; nIndex < nDuration; ++nIndex)
                {
                    // Each period's record has the same length, so period n starts n records past
                    // the first. For example, with counts 0,0,0,0 and 2 tanks, a record is 56
                    // bytes and period 3 starts 168 bytes after nOutputStartPos.
                    long nPos = nOutputStartPos + (8 * nOrificeWeirPumpCount + 12 * nOrificeCount + 8 * nWeirCount + 4 * nPumpCount + 28 * nSurgeTankCount) * nIndex;
                    if (nFileLength < nPos + nRecordLength)
                        break;

                    // This skips the orifice, weir and pump values so that nPos points at the
                    // surge-tank block. That block holds seven arrays, one float per tank each.
                    // For tank 2 of 3, the seven reads land 4, 16, 28, 40, 52, 64 and 76 bytes in.
                    nPos = nPos + 8 * nOrificeWeirPumpCount + 12 * nOrificeCount + 8 * nWeirCount + 4 * nPumpCount;

                    // Read internal head
                    pFileStream.Seek(nPos + (nSurgeTankIndex - 1) * 4, SeekOrigin.Begin);
                    pInternalHeads[nIndex] = pBinaryReader.ReadSingle();
                    // Read internal pressure
                    pFileStream.Seek(nPos + (nSurgeTankIndex - 1) * 4 + nSurgeTankCount * 4 * 1, SeekOrigin.Begin);
                    pInternalPresures[nIndex] = pBinaryReader.ReadSingle();
                    // Read external head
                    pFileStream.Seek(nPos + (nSurgeTankIndex - 1) * 4 + nSurgeTankCount * 4 * 2, SeekOrigin.Begin);
                    pExternalHeads[nIndex] = pBinaryReader.ReadSingle();
                    // Read external pressure
                    pFileStream.Seek(nPos + (nSurgeTankIndex - 1) * 4 + nSurgeTankCount * 4 * 3, SeekOrigin.Begin);
                    pExternalPresures[nIndex] = pBinaryReader.ReadSingle();
                    // Read exernal flow
                    pFileStream.Seek(nPos + (nSurgeTankIndex - 1) * 4 + nSurgeTankCount * 4 * 4, SeekOrigin.Begin);
                    pExternalFlows[nIndex] = pBinaryReader.ReadSingle();
                    // Read velocity
                    pFileStream.Seek(nPos + (nSurgeTankIndex - 1) * 4 + nSurgeTankCount * 4 * 5, SeekOrigin.Begin);
                    pVelocitys[nIndex] = pBinaryReader.ReadSingle();
                    // Read air volume
                    pFileStream.Seek(nPos + (nSurgeTankIndex - 1) * 4 + nSurgeTankCount * 4 * 6, SeekOrigin.Begin);
                    pAirVolumes[nIndex] = pBinaryReader.ReadSingle();

                    // Only External Flow is scaled by the flow factor and rounded to
                    // nFlowPrecision; every other value is rounded to two decimals.
                    Dictionary<string, float> pAttrs = new Dictionary<string, float>();
                    pAttrs.Add("Internal Head", (float)Math.Round(pInternalHeads[nIndex], 2));
                    pAttrs.Add("Internal Pressure", (float)Math.Round(pInternalPresures[nIndex], 2));
                    pAttrs.Add("External Head", (float)Math.Round(pExternalHeads[nIndex], 2));
                    pAttrs.Add("External Pressure", (float)Math.Round(pExternalPresures[nIndex], 2));
                    pAttrs.Add("External Flow", (float)(Math.Round(pExternalFlows[nIndex] * rFlowFactor, nFlowPrecision)));
                    pAttrs.Add("Velocity", (float)Math.Round(pVelocitys[nIndex], 2));
                    pAttrs.Add("Air Volume", (float)Math.Round(pAirVolumes[nIndex], 2));

                    pOutput.Add(pAttrs);
                }

                return true;
            }
            catch (Exception pEx)
            {
                // Read or seek failures are reported through sErrMessage rather than thrown to the
                // caller.
                sErrMessage = pEx.Message;
                return false;
            }
            finally
            {
                // The finally block closes the reader and the stream on every return path inside
                // the try, including the early false returns.
                pBinaryReader.Close();
                pFileStream.Close();
            }
        }

        /// <summary>
        /// Get Pipe ID
        /// </summary>
        /// <returns>
        /// Pipe ID
        /// </returns>
        private string GetBreakAnalysisPipeID()
        {
            // Returns "" when there is no registry info, no break list, an empty list, or a first
            // break whose size is zero or negative. Only the first break entry is ever considered.
            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null) return "";

            if (pAssetRegInfo.PipeBreakAnalysisInfo is null || pAssetRegInfo.PipeBreakAnalysisInfo.PipeBraks is null) return "";
            if (pAssetRegInfo.PipeBreakAnalysisInfo.PipeBraks.Count < 1) return "";

            if (pAssetRegInfo.PipeBreakAnalysisInfo.PipeBraks[0].Size <= 0.0) return "";

            return pAssetRegInfo.PipeBreakAnalysisInfo.PipeBraks[0].AssetID;
        }

        /// <summary>
        /// Read results from simulation model.
        /// </summary>
        /// <param name="sOutputFile">Model result (Output) file path(.OUT)</param>
        /// <param name="nAssetType">Asset type</param>
        /// <param name="nNetworkIndex">Asset index in model</param>
        /// <param name="pOutput">Output container</param>
        /// <param name="sErrMessage">Error message</param>
        /// <param name="nFlowPrecision">Precision for flow</param>
        /// <param name="nOutputPrecision">Precision for result</param>
        /// <param name="pUnitInfos">Unit info</param>
        public bool ReadOutputTSData(string sOutputFile, int nAssetType, long nNetworkIndex, float rLength, float rElevation, ref List<Dictionary<string, float>> pOutput, ref string sErrMessage, string sQualityField = "Quality", int nFlowPrecision = 2, int nOutputPrecision = 2, UnitInfo[] pUnitInfos = null)
        {
            // Only the error text is reset here; pOutput keeps its old contents until the header
            // checks pass.
            sErrMessage = "";
            if (!File.Exists(sOutputFile))
                return false;

            // The file is opened with shared read/write access, as in the surge-tank reader.
            FileStream pFileStream = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader pBinaryReader = new BinaryReader(pFileStream);
            try
            {

                long nFileLength = pFileStream.Length;
                // The file is rejected unless its first Int32 equals this fixed value.
                int nMagicValue = pBinaryReader.ReadInt32();
                if (nMagicValue != 516114521)
                {
                    sErrMessage = "Invalid output file.";
                    return false;
                }

                int nVersion = pBinaryReader.ReadInt32();
                int nNumJunctions = pBinaryReader.ReadInt32();
                int nNumTanks = pBinaryReader.ReadInt32();
                int nNumLinks = pBinaryReader.ReadInt32();
                int nNumPumps = pBinaryReader.ReadInt32();
                int nNumValves = pBinaryReader.ReadInt32();

                // Go to the entry of the reporting time step
                pFileStream.Seek(48, SeekOrigin.Begin);

                // Get the total length of the reporting time step
                // Report start
                int nReportStart = pBinaryReader.ReadInt32();
                // These three Int32 values sit at byte 48: the report start, the step and the end
                // time, all in the same unit.
                int nReportStep = pBinaryReader.ReadInt32();
                int nReportTime = pBinaryReader.ReadInt32();

                if (nReportStep <= 0)
                {
                    sErrMessage = "Invalid reporting time step.";
                    return false;
                }

                // The period count includes both ends. For example, start 0, end 86400 and step
                // 3600 give 86400/3600 + 1 = 25 periods. Integer division drops any partial last
                // step.
                int nDuration = nReportTime - nReportStart;
                nDuration = nDuration / nReportStep;
                nDuration++;
                // Check if is node
                bool bIsNode = false;
                // Asset types 0, 1 and 2 read the node block; every other type reads the link
                // block.
                switch (nAssetType)
                {
                    case 0:
                    case 1:
                    case 2:
                        bIsNode = true;
                        break;
                }

                // The offset is computed only from counts. For example, with 10 junctions, 5
                // links, 1 tank and 0 pumps it is 884+320+160+60+8+40+40 = 1512. Adding
                // nLinkTypeBin (4) puts the first period at 1516, and each record is then 160+160
                // = 320 bytes.
                long nResultStartPos = 884 + (32 * nNumJunctions) + (32 * nNumLinks) + (10 + 2) * nNumLinks + 8 * nNumTanks + 4 * nNumJunctions + 8 * nNumLinks;
                long nLinkTypeBin = 28 * nNumPumps + 4;
                long nRecordLength = 16 * nNumJunctions + 32 * nNumLinks;
                float rDemandFactor = 1.0f;
                float rFlowFactor = 1.0f;

                // Index 0 scales node demand/flow and index 1 scales link flow, so a non-null
                // array needs at least two entries.
                if (pUnitInfos != null)
                {
                    rDemandFactor = (float)pUnitInfos[0].Factor;
                    rFlowFactor = (float)pUnitInfos[1].Factor;
                }

                float[] pDemands = new float[nDuration];
                float[] pHeads = new float[nDuration];
                float[] pPressures = new float[nDuration];

                float[] pLinkFlows = new float[nDuration];
                float[] pVelocitys = new float[nDuration];
                float[] pHeadLossess = new float[nDuration];
                float[] pQualitys = new float[nDuration];
                float[] pLinkSettings = new float[nDuration];
                float[] pStatuss = new float[nDuration];
                float[] pReactions = new float[nDuration];
                float[] pFrictions = new float[nDuration];

                pOutput = new List<Dictionary<string, float>>();
                for (long nIndex = 0; nIndex < nDuration; ++nIndex)
                {
                    long nPos = nResultStartPos + nLinkTypeBin + nRecordLength * nIndex;
                    // The loop stops before any period whose record would reach or pass the end of
                    // the file. The list can therefore be shorter than nDuration while the method
                    // still returns true.
                    if (nFileLength <= nPos + nRecordLength)
                        break;

                    // Move to the entry of the nIndex result
                    if (!bIsNode) nPos += 16 * nNumJunctions;

                    // Each record holds the node block first, with four float arrays of
                    // nNumJunctions each, then the link block. Nodes read from nPos and links
                    // start after 16 * nNumJunctions bytes.
                    if (bIsNode)
                    {
                        // Read demand
                        pFileStream.Seek(nPos + (nNetworkIndex - 1) * 4, SeekOrigin.Begin);
                        // The demand is scaled when it is read and is then rounded with
                        // nFlowPrecision.
                        pDemands[nIndex] = pBinaryReader.ReadSingle() * rDemandFactor;
                        // Read head
                        pFileStream.Seek(nPos + (nNetworkIndex - 1) * 4 + 4 * nNumJunctions, SeekOrigin.Begin);
                        pHeads[nIndex] = pBinaryReader.ReadSingle();
                        // Read pressure
                        pFileStream.Seek(nPos + (nNetworkIndex - 1) * 4 + 8 * nNumJunctions, SeekOrigin.Begin);
                        pPressures[nIndex] = pBinaryReader.ReadSingle();
                        // Quality
                        pFileStream.Seek(nPos + (nNetworkIndex - 1) * 4 + 12 * nNumJunctions, SeekOrigin.Begin);
                        pQualitys[nIndex] = pBinaryReader.ReadSingle();

                        // Type 0 stores the first node value as Demand; types 1 and 2 store the
                        // same value as Flow.
                        Dictionary<string, float> pAttrs = new Dictionary<string, float>();

                        // Demand
                        if (nAssetType == 0) pAttrs.Add("Demand", (float)Math.Round(pDemands[nIndex], nFlowPrecision));
                        else pAttrs.Add("Flow", (float)Math.Round(pDemands[nIndex], nFlowPrecision));
                        pAttrs.Add("Head", (float)Math.Round(pHeads[nIndex], nOutputPrecision));
                        pAttrs.Add("Pressure", (float)Math.Round(pPressures[nIndex], nOutputPrecision));

                        // For Storage, Calculate water level
                        if (nAssetType == 1)
                        {
                            // For storage the level is head minus the caller's elevation. For
                            // example, a head of 105.3 and an elevation of 100 give a level of
                            // 5.3.
                            float rLevel = pHeads[nIndex] - rElevation;
                            pAttrs.Add("Level", (float)Math.Round(rLevel, nOutputPrecision));
                        }

                        // sQualityField must not equal any other key in this dictionary, or Add
                        // throws and the method returns false.
                        pAttrs.Add(sQualityField, (float)Math.Round(pQualitys[nIndex], nOutputPrecision));

                        pOutput.Add(pAttrs);

                    }
                    else
                    {
                        // Read flow
                        pFileStream.Seek(nPos + (nNetworkIndex - 1) * 4, SeekOrigin.Begin);
                        // The link block has eight float arrays of nNumLinks each, so each
                        // quantity is one array further on: 4 * nNumLinks bytes apart.
                        pLinkFlows[nIndex] = pBinaryReader.ReadSingle() * rFlowFactor;
                        // Read velocity
                        pFileStream.Seek(nPos + (nNetworkIndex - 1) * 4 + 4 * nNumLinks, SeekOrigin.Begin);
                        pVelocitys[nIndex] = pBinaryReader.ReadSingle();
                        // Read headloss
                        pFileStream.Seek(nPos + (nNetworkIndex - 1) * 4 + 8 * nNumLinks, SeekOrigin.Begin);
                        pHeadLossess[nIndex] = pBinaryReader.ReadSingle();
                        // Quality
                        pFileStream.Seek(nPos + (nNetworkIndex - 1) * 4 + 12 * nNumLinks, SeekOrigin.Begin);
                        pQualitys[nIndex] = pBinaryReader.ReadSingle();
                        // Read status
                        pFileStream.Seek(nPos + (nNetworkIndex - 1) * 4 + 16 * nNumLinks, SeekOrigin.Begin);
                        pStatuss[nIndex] = pBinaryReader.ReadSingle();
                        // Read setting
                        pFileStream.Seek(nPos + (nNetworkIndex - 1) * 4 + 20 * nNumLinks, SeekOrigin.Begin);
                        pLinkSettings[nIndex] = pBinaryReader.ReadSingle();
                        // Read reaction
                        pFileStream.Seek(nPos + (nNetworkIndex - 1) * 4 + 24 * nNumLinks, SeekOrigin.Begin);
                        pReactions[nIndex] = pBinaryReader.ReadSingle();
                        // Read friction
                        pFileStream.Seek(nPos + (nNetworkIndex - 1) * 4 + 28 * nNumLinks, SeekOrigin.Begin);
                        pFrictions[nIndex] = pBinaryReader.ReadSingle();

                        Dictionary<string, float> pAttrs = new Dictionary<string, float>();

                        // Type 5 adds Velocity and stores head loss under UnitHeadloss; other link
                        // types store it under Headloss and add no velocity.
                        if (nAssetType == 5) // Valve
                        {
                            pAttrs.Add("Flow", (float)Math.Round(pLinkFlows[nIndex], nFlowPrecision));
                            pAttrs.Add("Velocity", (float)Math.Round(pVelocitys[nIndex], nOutputPrecision));
                            pAttrs.Add("UnitHeadloss", (float)Math.Round(pHeadLossess[nIndex], nOutputPrecision));
                            pAttrs.Add("Status", (float)Math.Round(pStatuss[nIndex], nOutputPrecision));
                            pAttrs.Add(sQualityField, (float)Math.Round(pQualitys[nIndex], nOutputPrecision));
                        }
                        else
                        {
                            pAttrs.Add("Flow", (float)Math.Round(pLinkFlows[nIndex], nFlowPrecision));
                            pAttrs.Add("Headloss", (float)Math.Round(pHeadLossess[nIndex], nOutputPrecision));
                            pAttrs.Add("Status", (float)Math.Round(pStatuss[nIndex], nOutputPrecision));
                            pAttrs.Add(sQualityField, (float)Math.Round(pQualitys[nIndex], nOutputPrecision));
                        }

                        pOutput.Add(pAttrs);
                    }
                }

                // After the period loop, types 1, 3, 4 and 5 may pull more values from a companion
                // report file. This happens only if an ID can be read for the asset and the
                // companion file exists.
                if (nAssetType == 1)
                {
                    // For Storage

                    // Check INFLOW, Overflow Attributes File
                    pFileStream.Seek(884 + 32 * (nNetworkIndex - 1), SeekOrigin.Begin);
                    // Node IDs sit in 32-byte slots starting at byte 884, and the 1-based network
                    // index picks the slot. Trailing NULs are trimmed away.
                    string sTemp = String.Concat(pBinaryReader.ReadChars(32));
                    string sStorageID = sTemp.TrimEnd('\0');

                    if (!(String.IsNullOrWhiteSpace(sStorageID)))
                    {
                        string sAddtionalFileName = "";
                        // The companion name replaces the extension text: run.out becomes
                        // run.rpt2, and a.liveout becomes a.liverpt2. Replace changes every
                        // occurrence in the whole path, not only the one at the end.
                        if (sOutputFile.IndexOf(".liveout") >= 0) sAddtionalFileName = sOutputFile.Replace(".liveout", ".liverpt2");
                        else sAddtionalFileName = sOutputFile.Replace(".out", ".rpt2");

                        if (File.Exists(sAddtionalFileName))
                        {
                            string sAddtionalFileErrMessage = "";
                            // The list is passed by ref, so the companion reader works on the
                            // periods read above. Its failure is only shown as a warning, and this
                            // method still returns true.
                            if (!(ReadAdditionReportTSData(sAddtionalFileName, nAssetType, sStorageID, ref pOutput, ref sAddtionalFileErrMessage, nFlowPrecision, nOutputPrecision, pUnitInfos)))
                            {
                                ServiceModule.ShowMsg(sAddtionalFileErrMessage, MessageCategory.Warning, null);
                            }
                        }
                    }
                    
                }else if (nAssetType == 3)
                {
                    // Check INFLOW, Overflow Attributes File
                    pFileStream.Seek(884 + 32 * nNumJunctions + 32 * (nNetworkIndex - 1), SeekOrigin.Begin);
                    // Link IDs follow the junction ID slots, so the slot is offset by 32 *
                    // nNumJunctions.
                    string sTemp = String.Concat(pBinaryReader.ReadChars(32));
                    string sStorageID = sTemp.TrimEnd('\0');

                    if (!(String.IsNullOrWhiteSpace(sStorageID)))
                    {
                        string sAddtionalFileName = "";
                        if (sOutputFile.IndexOf(".liveout") >= 0) sAddtionalFileName = sOutputFile.Replace(".liveout", ".liverpt2");
                        else sAddtionalFileName = sOutputFile.Replace(".out", ".rpt2");

                        if (File.Exists(sAddtionalFileName))
                        {
                            string sAddtionalFileErrMessage = "";
                            if (!(ReadAdditionReportTSData(sAddtionalFileName, nAssetType, sStorageID, ref pOutput, ref sAddtionalFileErrMessage, nFlowPrecision, nOutputPrecision, pUnitInfos)))
                            {
                                ServiceModule.ShowMsg(sAddtionalFileErrMessage, MessageCategory.Warning, null);
                            }
                        }
                    }

                } else if (nAssetType == 4)
                {
                    // Check INFLOW, Overflow Attributes File
                    pFileStream.Seek(884 + 32 * nNumJunctions + 32 * (nNetworkIndex - 1), SeekOrigin.Begin);
                    string sTemp = String.Concat(pBinaryReader.ReadChars(32));
                    string sStorageID = sTemp.TrimEnd('\0');

                    if (!(String.IsNullOrWhiteSpace(sStorageID)))
                    {
                        string sAddtionalFileName = "";
                        if (sOutputFile.IndexOf(".liveout") >= 0) sAddtionalFileName = sOutputFile.Replace(".liveout", ".liverpt2");
                        else sAddtionalFileName = sOutputFile.Replace(".out", ".rpt2");

                        if (File.Exists(sAddtionalFileName))
                        {
                            string sAddtionalFileErrMessage = "";
                            if (!(ReadAdditionReportTSData(sAddtionalFileName, nAssetType, sStorageID, ref pOutput, ref sAddtionalFileErrMessage, nFlowPrecision, nOutputPrecision, pUnitInfos)))
                            {
                                ServiceModule.ShowMsg(sAddtionalFileErrMessage, MessageCategory.Warning, null);
                            }
                        }
                    }

                } else if (nAssetType == 5)
                {
                    // Check if is break

                    string sValveID = GetBreakAnalysisPipeID();
                    // For type 5 the companion file is used only when a pipe break is registered
                    // and this link's ID matches that break's asset ID.
                    if (!string.IsNullOrEmpty(sValveID))
                    {
                        // Check INFLOW, Overflow Attributes File
                        pFileStream.Seek(884 + 32 * nNumJunctions + 32 * (nNetworkIndex - 1), SeekOrigin.Begin);
                        string sTemp = String.Concat(pBinaryReader.ReadChars(32));
                        string sAssetID = sTemp.TrimEnd('\0');

                        if (!(String.IsNullOrWhiteSpace(sAssetID)) && sAssetID == sValveID)
                        {
                            string sAddtionalFileName = "";
                            if (sOutputFile.IndexOf(".liveout") >= 0) sAddtionalFileName = sOutputFile.Replace(".liveout", ".liverpt2");
                            else sAddtionalFileName = sOutputFile.Replace(".out", ".rpt2");

                            if (File.Exists(sAddtionalFileName))
                            {
                                string sAddtionalFileErrMessage = "";
                                if (!(ReadAdditionReportTSData(sAddtionalFileName, nAssetType, sAssetID, ref pOutput, ref sAddtionalFileErrMessage, nFlowPrecision, nOutputPrecision, pUnitInfos)))
                                {
                                    ServiceModule.ShowMsg(sAddtionalFileErrMessage, MessageCategory.Warning, null);
                                }
                            }
                        }
                    }
                }

                // Reaching this point means the main file was read, even if fewer periods were
                // found or the companion read failed.
                return true;
            }
            catch (Exception pEx)
            {
                // The exception message becomes the error text and the method returns false.
                sErrMessage = pEx.Message;
                return false;
            }
            finally
            {
                pBinaryReader.Close();
                pFileStream.Close();
            }
        }

        /// <summary>
        /// Looks assets up by index only, with two-decimal rounding and no unit scaling.
        /// </summary>
        internal bool ReadOutput2TSData(string sOutputFile, int nAssetType, long nNetworkIndex, ref List<Dictionary<string, float>> pOutput, ref string sErrMessage)
        {
            return ReadOutput2TSData(sOutputFile, nAssetType, nNetworkIndex, string.Empty, ref pOutput, ref sErrMessage, 2, 2, null);
        }

        private bool ReadOutput2TSData(string sOutputFile, int nAssetType, long nNetworkIndex, string sAssetId, ref List<Dictionary<string, float>> pOutput, ref string sErrMessage, int nFlowPrecision, int nOutputPrecision, UnitInfo[] pUnitInfos)
        {
            // The position of each name matches the order in which floats are read for that
            // section: seven subcatchment values, or two node values for links.
            string[] pSubcatchResultCodes = { "Soil Infiltration", "Evapotranspiration", "Percolation",
                                              "Rainfall I&I", "GW Recharge", "Baseflow Loss", "GW I&I" };
            string[] pLinkGuyanderResultCodes = { "Rainfall I&I", "GW I&I" };

            sErrMessage = "";
            // Unlike the other readers, a missing file sets an error message here.
            if (!File.Exists(sOutputFile))
            {
                sErrMessage = ".out2 file doesn't exist.";
                return false;
            }
            // The method merges into an existing list and does not build a new one, so pOutput
            // must already hold one entry per reporting period.
            if (pOutput == null)
            {
                sErrMessage = "The SWMM time-series output has not been initialized.";
                return false;
            }

            // Asset types that map to neither the Node nor the Link section get nothing from
            // .out2, and this counts as success.
            SWMMOutputSectionType eOutputSection = SWMMModelInfo.GetOutputSectionType(nAssetType);
            if (eOutputSection != SWMMOutputSectionType.Node && eOutputSection != SWMMOutputSectionType.Link)
                return true;

            try
            {
                // The using blocks dispose the reader and the stream on every path, including
                // exceptions turned into false below.
                using (FileStream pFileStream = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (BinaryReader pReader = new BinaryReader(pFileStream, System.Text.Encoding.UTF8))
                {
                    // The file must hold at least the 28-byte header (seven Int32) and the 24-byte
                    // trailer.
                    if (pFileStream.Length < 52)
                        throw new InvalidDataException("The .out2 file is too short.");

                    int nMagic = pReader.ReadInt32();
                    int nFlowUnitCode = pReader.ReadInt32();
                    int nInputSize = pReader.ReadInt32();
                    int nSubcatchCount = pReader.ReadInt32();
                    int nNodeCount = pReader.ReadInt32();
                    int nUnusedOutletCount = pReader.ReadInt32();
                    int nPollutantCount = pReader.ReadInt32();
                    // Outlet and pollutant counts must be zero, the input size must be between 0
                    // and 5, and the magic value must match. Each failure throws into the catch,
                    // which returns false.
                    if (nMagic != 516114523 || nInputSize < 0 || nInputSize > 5 ||
                        nSubcatchCount < 0 || nNodeCount < 0 || nUnusedOutletCount != 0 || nPollutantCount != 0)
                    {
                        throw new InvalidDataException("The .out2 header is invalid.");
                    }

                    // The trailer is the last six Int32 values. Its offsets must rise in order
                    // (IDs, then properties, then output), and output must start before the
                    // trailer.
                    long nTrailerStart = pFileStream.Length - 24;
                    pFileStream.Position = nTrailerStart;
                    int nIdOffset = pReader.ReadInt32();
                    int nPropertyOffset = pReader.ReadInt32();
                    int nOutputOffset = pReader.ReadInt32();
                    int nReportingPeriods = pReader.ReadInt32();
                    int nReportErrorCode = pReader.ReadInt32();
                    int nTrailerMagic = pReader.ReadInt32();
                    if (nTrailerMagic != 516114523 || nReportingPeriods < 0 || nIdOffset < 28 ||
                        nPropertyOffset < nIdOffset || nOutputOffset < nPropertyOffset ||
                        nOutputOffset > nTrailerStart)
                    {
                        throw new InvalidDataException("The .out2 trailer is invalid.");
                    }

                    if (nReportErrorCode != 0)
                        throw new InvalidDataException("The .out2 file reports simulation error code " + nReportErrorCode + ".");
                    // The .out2 periods map one-to-one onto the existing list entries by index, so
                    // the counts must be equal.
                    if (pOutput.Count != nReportingPeriods)
                        throw new InvalidDataException("The .out2 reporting-period count does not match the SWMM output.");

                    // Each period is 8 leading bytes, then seven floats per subcatchment, then two
                    // floats per node. For example, 2 subcatchments and 3 nodes give 8+56+24 = 88
                    // bytes. The checked block turns overflow into an exception.
                    long nRecordLength = checked(8L + 28L * nSubcatchCount + 8L * nNodeCount);
                    long nOutputEnd = checked(nOutputOffset + nRecordLength * nReportingPeriods);
                    if (nOutputEnd > nTrailerStart)
                        throw new InvalidDataException("The .out2 result records are incomplete.");

                    // Subcatchment IDs come first, then node IDs, and together they must fill the
                    // ID section exactly up to the property offset.
                    pFileStream.Position = nIdOffset;
                    string[] pSubcatchIds = ReadOutput2Ids(pReader, pFileStream, nSubcatchCount, nPropertyOffset);
                    string[] pNodeIds = ReadOutput2Ids(pReader, pFileStream, nNodeCount, nPropertyOffset);
                    if (pFileStream.Position != nPropertyOffset)
                        throw new InvalidDataException("The .out2 ID section does not match its offset.");

                    // A Node asset reads subcatchment rows and a Link asset reads node rows, so
                    // the asset index and ID are matched against that detail list.
                    int nDetailCount = eOutputSection == SWMMOutputSectionType.Node ? nSubcatchCount : nNodeCount;
                    string[] pDetailIds = eOutputSection == SWMMOutputSectionType.Node ? pSubcatchIds : pNodeIds;
                    int nAssetIndex;
                    // With an ID, the first exact match is used. Without one, nNetworkIndex is
                    // taken as a 0-based row index.
                    if (!string.IsNullOrEmpty(sAssetId))
                        nAssetIndex = Array.FindIndex(pDetailIds, id => id == sAssetId);
                    else
                        nAssetIndex = checked((int)nNetworkIndex);
                    // An ID that is not found leaves the list unchanged and returns true. An index
                    // out of range throws, and the catch reports it as false.
                    if (nAssetIndex < 0 || nAssetIndex >= nDetailCount)
                    {
                        if (string.IsNullOrEmpty(sAssetId))
                            throw new ArgumentOutOfRangeException("nNetworkIndex", "The requested asset index is outside the .out2 ID section.");
                        return true;
                    }

                    // Validation continues from the property offset where ID reading stopped, and
                    // it must end exactly at the output offset.
                    ValidateOutput2Metadata(pReader, pFileStream, nSubcatchCount, nNodeCount, nOutputOffset);

                    // Only Link-section values are scaled, by pUnitInfos[0], and rounded with
                    // nFlowPrecision; Node-section values keep nOutputPrecision.
                    float rDetailFactor = pUnitInfos == null ? 1.0f : (float)pUnitInfos[0].Factor;
                    int nValueCount = eOutputSection == SWMMOutputSectionType.Node ? 7 : 2;
                    string[] pResultCodes = eOutputSection == SWMMOutputSectionType.Node ? pSubcatchResultCodes : pLinkGuyanderResultCodes;
                    // For example, with 2 subcatchments, a Link asset at row 1 starts 8+56+8 = 72
                    // bytes into each record, and a Node asset at row 1 starts 8+28 = 36 bytes in.
                    long nDetailOffset = eOutputSection == SWMMOutputSectionType.Node
                        ? 8 + 28L * nAssetIndex
                        : 8 + 28L * nSubcatchCount + 8L * nAssetIndex;

                    for (int nPeriod = 0; nPeriod < nReportingPeriods; ++nPeriod)
                    {
                        // Each period seeks directly to its row, so the rows are read
                        // consecutively inside that period's record.
                        pFileStream.Position = checked(nOutputOffset + nRecordLength * nPeriod + nDetailOffset);
                        Dictionary<string, float> pAttributes = pOutput[nPeriod];
                        // A null entry is replaced with a new dictionary that is stored back into
                        // the list, so the results always land in the list.
                        if (pAttributes == null) pAttributes = pOutput[nPeriod] = new Dictionary<string, float>();
                        for (int nValue = 0; nValue < nValueCount; ++nValue)
                        {
                            float rValue = pReader.ReadSingle();
                            if (eOutputSection == SWMMOutputSectionType.Link) rValue *= rDetailFactor;
                            int nPrecision = eOutputSection == SWMMOutputSectionType.Link ? nFlowPrecision : nOutputPrecision;
                            // The indexer overwrites any existing key of the same name instead of
                            // throwing as Add would.
                            pAttributes[pResultCodes[nValue]] = (float)Math.Round(rValue, nPrecision);
                        }
                    }

                    return true;
                }
            }
            catch (Exception ex)
            {
                // The prefix marks errors from this reader apart from those of the main output
                // reader.
                sErrMessage = ".out2: " + ex.Message;
                return false;
            }
        }

        /// <summary>
        /// Reads count IDs, each an Int32 byte length followed by that many UTF-8 bytes. Every
        /// length is checked against sectionEnd before its bytes are read.
        /// </summary>
        private static string[] ReadOutput2Ids(BinaryReader reader, Stream stream, int count, int sectionEnd)
        {
            string[] ids = new string[count];
            for (int i = 0; i < count; ++i)
            {
                // There must be room for the length prefix before the section end; a shortfall
                // throws.
                if (stream.Position + sizeof(Int32) > sectionEnd)
                    throw new InvalidDataException("The .out2 ID section is incomplete.");
                int length = reader.ReadInt32();
                if (length < 0 || stream.Position + length > sectionEnd)
                    throw new InvalidDataException("The .out2 ID length is invalid.");
                byte[] bytes = reader.ReadBytes(length);
                if (bytes.Length != length)
                    throw new EndOfStreamException("The .out2 ID is incomplete.");
                // An ID of zero length decodes to an empty string and is kept in its slot.
                ids[i] = System.Text.Encoding.UTF8.GetString(bytes);
            }
            return ids;
        }

        /// <summary>
        /// Walks the property and code sections in a fixed order, only checking them and skipping
        /// their values. On success the stream must land exactly on outputStart with a positive
        /// report interval.
        /// </summary>
        private static void ValidateOutput2Metadata(BinaryReader reader, Stream stream, int subcatchCount, int nodeCount, int outputStart)
        {
            ReadOutput2Codes(reader, "subcatchment property", 1);
            for (int i = 0; i < subcatchCount; ++i) reader.ReadSingle();
            ReadOutput2Codes(reader, "node property", 0, 2, 3);
            // Each node property row is one Int32 and two floats, so 12 bytes per node are
            // skipped.
            for (int i = 0; i < nodeCount; ++i) { reader.ReadInt32(); reader.ReadSingle(); reader.ReadSingle(); }
            ReadOutput2Codes(reader, "link property", 0, 4, 4, 3, 5);
            ReadOutput2Codes(reader, "subcatchment result", 0, 1, 2, 3, 4, 5, 6);
            ReadOutput2Codes(reader, "node result", 0, 1);
            ReadOutput2Codes(reader, "link result");
            ReadOutput2Codes(reader, "system result");
            reader.ReadDouble(); // report start date/time
            // The interval is checked but not returned; periods are taken from the trailer count
            // instead.
            int reportInterval = reader.ReadInt32();
            if (reportInterval <= 0 || stream.Position != outputStart)
                throw new InvalidDataException("The .out2 reporting metadata is invalid.");
        }

        /// <summary>
        /// Reads an Int32 count followed by that many Int32 codes. Both the count and each code, in
        /// order, must equal expected, so a call with no expected values requires a count of zero.
        /// </summary>
        private static void ReadOutput2Codes(BinaryReader reader, string sectionName, params int[] expected)
        {
            int count = reader.ReadInt32();
            // The count must match before any codes are read, which keeps the reads aligned for
            // the sections that follow.
            if (count != expected.Length) throw new InvalidDataException("The .out2 " + sectionName + " count is invalid.");
            for (int i = 0; i < expected.Length; ++i)
                if (reader.ReadInt32() != expected[i]) throw new InvalidDataException("The .out2 " + sectionName + " codes are invalid.");
        }
    }
}
