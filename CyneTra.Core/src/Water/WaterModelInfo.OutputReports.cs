/*
 * Loads simulation results from two kinds of files into the model's elements. A binary results
 * file is read by seeking to computed offsets: a fixed header gives element counts and timing, and
 * each reporting step is a block of node and link floats. Those floats are rounded and stored as
 * one dictionary per step in each active element's Output list. A tab-separated companion report
 * is then read line by line to patch extra tank, pump and valve values into Output[0] for one
 * chosen step, and optionally to blank disconnected junctions and pipes. Because the patch only
 * touches elements whose Output already has an entry, it depends on a prior single-step binary
 * read; a separate method pulls only junction pressures into a caller-supplied dictionary.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;

namespace CyneTra.Core.Water {
    /// <summary>Water model information</summary>
    public partial class WaterModelInfo {

        #region Read output report

        /// <summary>Read additional output report data</summary>
        /// <param name="sRpt2File">The addtional output report file(end with .rpt2)</param>
        /// <param name="sErrMessage">Error message</param>
        /// <returns>true: Success; false: Failed</returns>
        public bool ReadAdditionReport(string sRpt2File, ref string sErrMessage) {
            // The message is cleared first, so a true result always comes back with an empty
            // sErrMessage.
            sErrMessage = "";
            if (!File.Exists(sRpt2File)) {
                sErrMessage = "Output file doesn't exist.";
                return false;
            }

            //Get dictionary of models
            Dictionary<string, Pipe> pPipeDict = GetPipeDictionary(false);
            // Both lookups are built once, before reading and outside the try, so an exception
            // while building them reaches the caller instead of becoming sErrMessage.
            Dictionary<string, Tank> pTankDict = GetTankDictionary();

            try {
                // FileShare.ReadWrite lets the report be opened while another handle still has it
                // open for reading or writing; the using blocks close reader and stream on every
                // exit, including an exception caught below.
                using (FileStream fs = new FileStream(sRpt2File, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    using (StreamReader sr = new StreamReader(fs)) {
                        // The pattern binds each line and ends the loop at end of stream, when
                        // ReadLine returns null.
                        while (sr.ReadLine() is var sLine and not null) {
                            sLine = sLine.Trim();
                            // Lines that are empty after trimming are skipped, so blank separators
                            // never reach the per-line parser.
                            if (sLine.Length < 1) continue;

                            // Each remaining trimmed line is handed over together with the pipe
                            // and tank lookups; how a line is interpreted is decided there, and
                            // this loop only feeds it.
                            ReadAdditionRptData(sLine, pPipeDict, pTankDict);
                        }
                    }
                }
            }
            catch (Exception ex) {
                // Any exception while opening or reading, for example the file being removed after
                // the existence check, ends the read with its message and a false result; lines
                // already handled keep their effect.
                sErrMessage = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>Read additional output report data for time step</summary>
        /// <param name="sRpt2File">The addtional output report file(end with .rpt2)</param>
        /// <param name="nTimeStep">Time step</param>
        /// <param name="sErrMessage">Error message</param>
        /// <param name="bBlankDisconnected">Blank disconnected pipes</param>
        /// <param name="pUnitInfos">Unit infos</param>
        /// <returns>true: Success; false: Failed</returns>
        public bool ReadAdditionReportTimeStep(string sRpt2File, int nTimeStep, ref string sErrMessage, bool bBlankDisconnected = false, UnitInfo[] pUnitInfos = null) {
            sErrMessage = "";
            // With no tanks and no pumps there is little to patch, so unless blanking is requested
            // the method returns true at once, before it even checks that the file exists.
            if ((Tanks == null || Tanks.Count < 1) && (Pumps == null || Pumps.Count < 1)) {
                if (!bBlankDisconnected) return true;
            }
            if (!File.Exists(sRpt2File)) {
                sErrMessage = "Output file doesn't exist.";
                return false;
            }

            // Factors default to 1, so values pass unscaled when no unit information is given.
            float pVolFac = 1, pVelFac = 1, pFloFac = 1;
            // pUnitInfos must then hold at least three entries; this code sits outside the try, so
            // a shorter array throws to the caller. The third factor scales tank volume below.
            if (pUnitInfos != null) {
                pVolFac = (float)pUnitInfos[0].Factor;
                pVelFac = (float)pUnitInfos[1].Factor;
                pFloFac = (float)pUnitInfos[2].Factor;
            }

            // Lookups by asset id are built once for the whole file; the two sets collect
            // disconnected ids across every line, and a repeated id counts once.
            Dictionary<string, Tank> pTankDict = GetTankDictionary();
            Dictionary<string, Pump> pPumpDict = GetPumpDictionary();
            Dictionary<string, Valve> pValveDict = GetValveDictionary();
            HashSet<string> pDisNodes = new HashSet<string>();
            HashSet<string> pDisLinks = new HashSet<string>();

            try {
                using (FileStream fs = new FileStream(sRpt2File, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)) {
                    using (StreamReader sr = new StreamReader(fs)) {
                        while (sr.ReadLine() is var sLine and not null) {
                            sLine = sLine.Trim();
                            if (sLine.Length < 1) continue;

                            // Records are tab separated and the first token selects the kind; the
                            // chained TrimFirstToken and GetFirstToken calls walk the fields left
                            // to right, so fields must appear as tag, id, step, then values.
                            string sSub = StringHandling.GetFirstToken(sLine, "\t");
                            if (String.IsNullOrWhiteSpace(sSub)) continue;

                            // Overflow record: tag, tank id, step, overflow, volume. Example: a
                            // line for step 5 with values 1.234 and 80.5, read with nTimeStep 5
                            // and a factor of 1, sets Overflow to 1.23 and Volume to 80.5 on that
                            // tank.
                            if (sSub == "Tank-overflow") {
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                string sTankId = StringHandling.GetFirstToken(sLine, "\t");
                                if (String.IsNullOrWhiteSpace(sTankId)) continue;

                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                int nR4TimeStep = StringHandling.Str2Int(StringHandling.GetFirstToken(sLine, "\t"), 0);
                                // Records for any other step are ignored, so one file can hold
                                // every step while each call picks out just one.
                                if (nR4TimeStep != nTimeStep) continue;

                                // Unknown ids, and tanks with no Output entry yet, are skipped;
                                // values go only into Output[0], the sole entry left by a
                                // single-step binary read.
                                if (!pTankDict.TryGetValue(sTankId, out Tank? pTk)) continue;
                                if (pTk.Output == null || pTk.Output.Count < 1) continue;

                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                double fVal = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);
                                pTk.Output[0]["Overflow"] = (float)Math.Round(fVal, 2);

                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                fVal = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);
                                // Volume is multiplied by the third unit factor before rounding to
                                // two decimals.
                                pTk.Output[0]["Volume"] = (float)Math.Round((fVal * pFloFac), 2);
                            }
                            else if (sSub == "Tank-VolumeRatio") {
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                string sTankId = StringHandling.GetFirstToken(sLine, "\t");
                                if (String.IsNullOrWhiteSpace(sTankId)) continue;

                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                int nR4TimeStep = StringHandling.Str2Int(StringHandling.GetFirstToken(sLine, "\t"), 0);
                                if (nR4TimeStep != nTimeStep) continue;

                                if (!pTankDict.TryGetValue(sTankId, out Tank? pTk)) continue;
                                if (pTk.Output == null || pTk.Output.Count < 1) continue;

                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                double fVal = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);
                                pTk.Output[0]["% Full"] = (float)Math.Round((fVal * 100), 2);
                            }
                            else if (sSub == "Pump-Speed") {
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                string sPumpId = StringHandling.GetFirstToken(sLine, "\t");
                                if (String.IsNullOrWhiteSpace(sPumpId)) continue;

                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                int nR4TimeStep = StringHandling.Str2Int(StringHandling.GetFirstToken(sLine, "\t"), 0);
                                if (nR4TimeStep != nTimeStep) continue;

                                if (!pPumpDict.TryGetValue(sPumpId, out Pump? pPmp)) continue;
                                if (pPmp.Output == null || pPmp.Output.Count < 1) continue;

                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                double fVal = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);
                                pPmp.Output[0]["Speed"] = (float)Math.Round(fVal, 4);
                            }
                            else if (sSub == "PumpCost") {
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                string sPumpId = StringHandling.GetFirstToken(sLine, "\t");
                                if (String.IsNullOrWhiteSpace(sPumpId)) continue;

                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                int nR4TimeStep = StringHandling.Str2Int(StringHandling.GetFirstToken(sLine, "\t"), 0);
                                if (nR4TimeStep != nTimeStep) continue;

                                if (!pPumpDict.TryGetValue(sPumpId, out Pump? pPmp)) continue;
                                if (pPmp.Output == null || pPmp.Output.Count < 1) continue;

                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                double fVal = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);
                                pPmp.Output[0]["Cost"] = (float)Math.Round(fVal, 2);
                            }
                            else if (sSub == "Valve-Setting") {
                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                string sValveId = StringHandling.GetFirstToken(sLine, "\t");
                                if (String.IsNullOrWhiteSpace(sValveId)) continue;

                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                int nR4TimeStep = StringHandling.Str2Int(StringHandling.GetFirstToken(sLine, "\t"), 0);
                                if (nR4TimeStep != nTimeStep) continue;

                                if (!pValveDict.TryGetValue(sValveId, out Valve? pVlv)) continue;
                                if (pVlv.Output == null || pVlv.Output.Count < 1) continue;

                                sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                double fVal = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sLine, "\t"), 0);
                                pVlv.Output[0]["Setting"] = (float)Math.Round(fVal, 2);
                            }
                            else if (bBlankDisconnected) {
                                if (sSub == "DISCONNECTEDNODE") {
                                    // Two tokens are dropped, the tag and the field after it, so
                                    // the node id is the third field; no step filter applies, so a
                                    // node listed at any step is collected.
                                    sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                    sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                    string sNodeId = StringHandling.GetFirstToken(sLine, "\t");
                                    if (String.IsNullOrWhiteSpace(sNodeId)) continue;

                                    if (!pDisNodes.Contains(sNodeId)) pDisNodes.Add(sNodeId);
                                }
                                else if (sSub == "DISCONNECTEDLINK") {
                                    // Link records share the node layout: the third field is the
                                    // link id, with no step filter.
                                    sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                    sLine = StringHandling.TrimFirstToken(sLine, "\t");
                                    string sLinkId = StringHandling.GetFirstToken(sLine, "\t");
                                    if (String.IsNullOrWhiteSpace(sLinkId)) continue;

                                    if (!pDisLinks.Contains(sLinkId)) pDisLinks.Add(sLinkId);
                                }
                            }
                        }
                    }
                }

                // Blanking runs only after the whole file has been read, so every collected id is
                // known before any element is changed.
                if (bBlankDisconnected) {
                    // Only active junctions whose AssetId is in the node set are blanked; tanks,
                    // reservoirs and other nodes named in the set keep their values.
                    if (pDisNodes.Count > 0 && Junctions != null && Junctions.Count > 0) {
                        foreach (var pJc in Junctions) {
                            if (!pJc.Active) continue;

                            if (!pDisNodes.Contains(pJc.AssetId)) continue;

                            pJc.BlankOutputResult();
                        }
                    }

                    // Likewise only active pipes are matched against the link set; pumps and
                    // valves listed as disconnected keep their values.
                    if (pDisLinks.Count > 0 && Pipes != null && Pipes.Count > 0) {
                        foreach (var pPpe in Pipes) {
                            if (!pPpe.Active) continue;

                            if (!pDisLinks.Contains(pPpe.AssetId)) continue;

                            pPpe.BlankOutputResult();
                        }
                    }
                }
            }
            catch (Exception ex) {
                // A read or parse exception returns false with its message; tank, pump and valve
                // values already written stay, and no blanking is applied when the failure happens
                // while reading.
                sErrMessage = ex.Message;
                return false;
            }

            return true;
        }

        /// <summary>Read output binary file</summary>
        /// <param name="sOutputFile">Output file</param>
        /// <param name="nTimeStep">Time step, 0 is the first value, -1 is all time steps</param>
        /// <param name="sErrMessage">Error message</param>
        /// <param name="nFlowPrecision">The precision of flow value</param>
        /// <param name="nOutputPrecision">The precision of output value except flow</param>
        /// <param name="pUnitInfos">Unit infos</param>
        /// <returns>true: Success; false: Failed</returns>
        public bool ReadOutputBinary(string sOutputFile, int nTimeStep, ref string sErrMessage, int nFlowPrecision = 2, int nOutputPrecision = 2, UnitInfo[] pUnitInfos = null) {
            sErrMessage = "";
            if (!File.Exists(sOutputFile)) {
                sErrMessage = "Output file doesn't exist.";
                return false;
            }

            WaterModelInfo? pMdlInfo = this;
            if (pMdlInfo == null)
                return false;

            // The stream is opened outside the try, so an open failure throws to the caller; once
            // open, the finally block closes reader and stream on every path, including the early
            // false returns inside the try.
            FileStream fs = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader rdr = new BinaryReader(fs);

            try {
                // The file length is taken once to check, for each step, that its block fits in
                // the file.
                long lFileLength = fs.Length;
                //Magic number:4 bytes
                int nMagicNumber = rdr.ReadInt32();
                // The first four bytes must equal this constant; any other value rejects the file
                // before the counts are used.
                if (nMagicNumber != 516114521) {
                    sErrMessage = "Invalid output file.";
                    return false;
                }

                //Version number:4 bytes
                int nVersion = rdr.ReadInt32();

                //Node count:4 bytes
                int nNodeCount = rdr.ReadInt32();
                //Tank count:4 bytes
                int nTankCount = rdr.ReadInt32();

                //Link count:4 bytes
                int nLinkCount = rdr.ReadInt32();
                //Pump count:4 bytes
                int nPumpCount = rdr.ReadInt32();
                //Valve count:4 bytes
                int nValveCount = rdr.ReadInt32();

                //Report start time: change to 48
                fs.Seek(48, SeekOrigin.Begin);
                // The reads above took the version and the node, tank, link, pump and valve counts
                // from offsets 4 to 27; the seek skips the rest of the header to the timing fields
                // at offsets 48, 52 and 56.
                int nReportStartTime = rdr.ReadInt32();

                //Report time step:4 bytes
                int nReportTimeStep = rdr.ReadInt32();

                //Simulation duration:4 bytes
                int nDuration = rdr.ReadInt32();
                // Steps are counted by integer division: start 0, step 3600 and duration 86400
                // give 24, and because the loop end is inclusive that means blocks 0 to 24. A
                // report step of zero throws DivideByZeroException, which the catch turns into
                // false.
                int nTotalTimeStep = (nDuration - nReportStartTime) / nReportTimeStep;
                // Only the upper bound is checked; any negative value selects all steps.
                if (nTimeStep > nTotalTimeStep) {
                    sErrMessage = "Invalid time step index.";
                    return false;
                }

                //Position of variables
                long lPosition = 52 * 17 + 32 * nNodeCount + 32 * nLinkCount;
                // The offset skips 52*17 = 884 bytes and then 32 bytes per node and per link; with
                // 100 nodes and 120 links that is 884 + 3200 + 3840 = 7924, where the two arrays
                // of link end numbers begin.
                fs.Seek(lPosition, SeekOrigin.Begin);

                // Each array holds one 1-based node number per link, all from-ends first and then
                // all to-ends; they are read once and reused at every step to find the pressures
                // and heads at each link's ends.
                int[] pFromNodeIdx = new int[nLinkCount];
                int[] pToNodeIdx = new int[nLinkCount];
                for (int i = 0; i < nLinkCount; i++) {
                    pFromNodeIdx[i] = rdr.ReadInt32();
                }
                for (int i = 0; i < nLinkCount; i++) {
                    pToNodeIdx[i] = rdr.ReadInt32();
                }

                // Continuing past the end arrays, this adds 12 bytes per link, 8 per tank, 4 per
                // node and 8 per link; with the example plus 5 tanks: 7924 + 1440 + 40 + 400 + 960
                // = 10764.
                long lEnergyStart = 52 * 17 + 32 * nNodeCount + 32 * nLinkCount + 12 * nLinkCount + 8 * nTankCount + 4 * nNodeCount + 8 * nLinkCount;
                // Before the first step comes a further 28 bytes per pump plus 4, so 3 pumps add
                // 88 bytes.
                int nEneryLength = 28 * nPumpCount + 4;
                // Each step holds 4 floats per node and 8 per link, matching the twelve series
                // read below; 100 nodes and 120 links give 1600 + 3840 = 5440 bytes, so step k
                // starts at 10764 + 88 + 5440 * k.
                int nResultLength = 16 * nNodeCount + 32 * nLinkCount;

                //Send out all time steps results
                long lStartTimeStep = nTimeStep;
                long lEndTimeStep = nTimeStep;
                // A negative index widens the range to every step from 0 to the last; any other
                // accepted value reads exactly one step.
                if (nTimeStep < 0) {
                    lStartTimeStep = 0;
                    lEndTimeStep = nTotalTimeStep;
                }

                // Without unit information both factors stay 1; pUnitInfos needs at least two
                // entries, and a shorter array throws inside the try and yields false.
                float pVolumeFactor = 1, pFlowFactor = 1;
                if (pUnitInfos != null) {
                    pVolumeFactor = (float)pUnitInfos[0].Factor;
                    pFlowFactor = (float)pUnitInfos[1].Factor;
                }

                // The buffers are allocated once and overwritten for each step, because every
                // element copies the values it needs into its own new dictionary.
                float[] pDemands = new float[nNodeCount];
                float[] pHeads = new float[nNodeCount];
                float[] pPressures = new float[nNodeCount];
                float[] pQualities = new float[nNodeCount];
                float[] pFlows = new float[nLinkCount];
                float[] pVelocities = new float[nLinkCount];
                float[] pHeadLosses = new float[nLinkCount];
                float[] pLinkQualities = new float[nLinkCount];
                float[] pStatuses = new float[nLinkCount];
                float[] pSettings = new float[nLinkCount];
                float[] pReactionRates = new float[nLinkCount];
                float[] pFrictionFactors = new float[nLinkCount];

                for (long lTimeStep = lStartTimeStep; lTimeStep <= lEndTimeStep; lTimeStep++) {
                    long lPos = lEnergyStart + nEneryLength + nResultLength * lTimeStep;
                    // A step whose block does not fit in the file stops the loop; the message is
                    // set, yet the method still returns true, and elements keep the steps stored
                    // before it.
                    if (lFileLength <= lPos + nResultLength) {
                        sErrMessage = "No output results at time step: " + lTimeStep.ToString();
                        break;
                    }

                    fs.Seek(lPos, SeekOrigin.Begin);

                    // The read order must match the file layout: four node series, then eight link
                    // series, each with one float per element in network order. Only demand and
                    // flow are multiplied by unit factors.
                    for (int i = 0; i < nNodeCount; i++)
                        pDemands[i] = rdr.ReadSingle() * pVolumeFactor;
                    for (int i = 0; i < nNodeCount; i++)
                        pHeads[i] = rdr.ReadSingle();
                    for (int i = 0; i < nNodeCount; i++)
                        pPressures[i] = rdr.ReadSingle();
                    for (int i = 0; i < nNodeCount; i++)
                        pQualities[i] = rdr.ReadSingle();

                    for (int i = 0; i < nLinkCount; i++)
                        pFlows[i] = rdr.ReadSingle() * pFlowFactor;
                    for (int i = 0; i < nLinkCount; i++)
                        pVelocities[i] = rdr.ReadSingle();
                    for (int i = 0; i < nLinkCount; i++)
                        pHeadLosses[i] = rdr.ReadSingle();
                    for (int i = 0; i < nLinkCount; i++)
                        pLinkQualities[i] = rdr.ReadSingle();
                    for (int i = 0; i < nLinkCount; i++)
                        pStatuses[i] = rdr.ReadSingle();
                    for (int i = 0; i < nLinkCount; i++)
                        pSettings[i] = rdr.ReadSingle();
                    for (int i = 0; i < nLinkCount; i++)
                        pReactionRates[i] = rdr.ReadSingle();
                    for (int i = 0; i < nLinkCount; i++)
                        pFrictionFactors[i] = rdr.ReadSingle();

                    //Junction result
                    if (pMdlInfo.Junctions != null) {
                        foreach (Junction pJc in pMdlInfo.Junctions) {
                            if (!pJc.Active) continue;

                            // NetworkIndex is 1-based; an element whose index falls outside the
                            // node count is skipped and keeps its previous Output.
                            int nIdx = pJc.NetworkIndex - 1;
                            if (nIdx >= nNodeCount || nIdx < 0) continue;

                            // Output is replaced at the first step of the range and appended to
                            // afterwards, so Output[k] holds step lStartTimeStep + k, and a
                            // single-step read leaves exactly one entry.
                            if (lTimeStep == lStartTimeStep)
                                pJc.Output = new List<Dictionary<string, float>>();

                            Dictionary<string, float> pDic = new Dictionary<string, float>();
                            // Demand uses nFlowPrecision, while head, pressure and quality use
                            // nOutputPrecision.
                            pDic.Add("Demand", (float)Math.Round(pDemands[nIdx], nFlowPrecision));
                            pDic.Add("Head", (float)Math.Round(pHeads[nIdx], nOutputPrecision));
                            pDic.Add("Pressure", (float)Math.Round(pPressures[nIdx], nOutputPrecision));
                            pDic.Add("Quality", (float)Math.Round(pQualities[nIdx], nOutputPrecision));
                            pJc.Output.Add(pDic);
                        }
                    }

                    //Tank result
                    if (pMdlInfo.Tanks != null) {
                        foreach (Tank pTk in pMdlInfo.Tanks) {
                            if (!pTk.Active) continue;

                            int nIdx = pTk.NetworkIndex - 1;
                            if (nIdx >= nNodeCount || nIdx < 0) continue;

                            if (lTimeStep == lStartTimeStep)
                                pTk.Output = new List<Dictionary<string, float>>();

                            Dictionary<string, float> pDic = new Dictionary<string, float>();
                            // A tank's Flow is taken from the node demand series.
                            pDic.Add("Flow", (float)Math.Round(pDemands[nIdx], nFlowPrecision));
                            pDic.Add("Head", (float)Math.Round(pHeads[nIdx], nOutputPrecision));
                            pDic.Add("Pressure", (float)Math.Round(pPressures[nIdx], nOutputPrecision));
                            pDic.Add("Quality", (float)Math.Round(pQualities[nIdx], nOutputPrecision));
                            // Level is head minus elevation: a head of 105.3 over an elevation of
                            // 100 gives a level of 5.3.
                            float fLevel = pHeads[nIdx] - pTk.Elevation;
                            pDic.Add("Level", (float)Math.Round(fLevel, nOutputPrecision));
                            pTk.Output.Add(pDic);
                        }
                    }

                    //Reservoir result
                    if (pMdlInfo.Reservoirs != null) {
                        foreach (Reservoir pRsv in pMdlInfo.Reservoirs) {
                            if (!pRsv.Active) continue;

                            int nIdx = pRsv.NetworkIndex - 1;
                            if (nIdx >= nNodeCount || nIdx < 0) continue;

                            if (lTimeStep == lStartTimeStep)
                                pRsv.Output = new List<Dictionary<string, float>>();

                            Dictionary<string, float> pDic = new Dictionary<string, float>();
                            // Reservoirs store the same four keys as tanks, without Level.
                            pDic.Add("Flow", (float)Math.Round(pDemands[nIdx], nFlowPrecision));
                            pDic.Add("Head", (float)Math.Round(pHeads[nIdx], nOutputPrecision));
                            pDic.Add("Pressure", (float)Math.Round(pPressures[nIdx], nOutputPrecision));
                            pDic.Add("Quality", (float)Math.Round(pQualities[nIdx], nOutputPrecision));
                            pRsv.Output.Add(pDic);
                        }
                    }

                    //Pump result
                    if (pMdlInfo.Pumps != null) {
                        foreach (Pump pPmp in pMdlInfo.Pumps) {
                            if (!pPmp.Active) continue;

                            int nIdx = pPmp.NetworkIndex - 1;
                            // Link elements are checked against the link count and read from the
                            // link series.
                            if (nIdx >= nLinkCount || nIdx < 0) continue;

                            if (lTimeStep == lStartTimeStep)
                                pPmp.Output = new List<Dictionary<string, float>>();

                            Dictionary<string, float> pDic = new Dictionary<string, float>();
                            pDic.Add("Flow", (float)Math.Round(pFlows[nIdx], nFlowPrecision));
                            pDic.Add("Headloss", (float)Math.Round(pHeadLosses[nIdx], nOutputPrecision));
                            pDic.Add("Quality", (float)Math.Round(pLinkQualities[nIdx], nOutputPrecision));
                            pDic.Add("Status", (float)Math.Round(pStatuses[nIdx], nOutputPrecision));
                            float lUpPress = 0, lDownPress = 0;
                            float lUpHead = 0, lDownHead = 0;
                            // End numbers are 1-based; a zero or out-of-range number leaves that
                            // side's pressure and head at 0.
                            if (pFromNodeIdx[nIdx] > 0 && pFromNodeIdx[nIdx] <= nNodeCount) {
                                lUpPress = pPressures[pFromNodeIdx[nIdx] - 1];
                                lUpHead = pHeads[pFromNodeIdx[nIdx] - 1];
                            }
                            if (pToNodeIdx[nIdx] > 0 && pToNodeIdx[nIdx] <= nNodeCount) {
                                lDownPress = pPressures[pToNodeIdx[nIdx] - 1];
                                lDownHead = pHeads[pToNodeIdx[nIdx] - 1];
                            }
                            pDic.Add("UpPress", (float)Math.Round(lUpPress, nOutputPrecision));
                            pDic.Add("DownPress", (float)Math.Round(lDownPress, nOutputPrecision));
                            // Head gained is downstream head minus upstream head, so end heads of
                            // 50 and 80 give 30.
                            pDic.Add("HeadGained", (float)Math.Round((lDownHead - lUpHead), nOutputPrecision));
                            pPmp.Output.Add(pDic);
                        }

                    }

                    //Valve result
                    if (pMdlInfo.Valves != null) {
                        foreach (Valve pVlv in pMdlInfo.Valves) {
                            if (!pVlv.Active) continue;

                            int nIdx = pVlv.NetworkIndex - 1;
                            if (nIdx >= nLinkCount || nIdx < 0) continue;

                            if (lTimeStep == lStartTimeStep)
                                pVlv.Output = new List<Dictionary<string, float>>();

                            Dictionary<string, float> pDic = new Dictionary<string, float>();
                            pDic.Add("Flow", (float)Math.Round(pFlows[nIdx], nFlowPrecision));
                            pDic.Add("Headloss", (float)Math.Round(pHeadLosses[nIdx], nOutputPrecision));
                            pDic.Add("Quality", (float)Math.Round(pLinkQualities[nIdx], nOutputPrecision));
                            pDic.Add("Status", (float)Math.Round(pStatuses[nIdx], nOutputPrecision));
                            float lUpPress = 0, lDownPress = 0;
                            // Valves record the end pressures only, with no head gained.
                            if (pFromNodeIdx[nIdx] > 0 && pFromNodeIdx[nIdx] <= nNodeCount)
                                lUpPress = pPressures[pFromNodeIdx[nIdx] - 1];
                            if (pToNodeIdx[nIdx] > 0 && pToNodeIdx[nIdx] <= nNodeCount)
                                lDownPress = pPressures[pToNodeIdx[nIdx] - 1];
                            pDic.Add("UpPress", (float)Math.Round(lUpPress, nOutputPrecision));
                            pDic.Add("DownPress", (float)Math.Round(lDownPress, nOutputPrecision));
                            pVlv.Output.Add(pDic);
                        }

                    }

                    //Pipe result
                    if (pMdlInfo.Pipes != null) {
                        foreach (Pipe pPpe in pMdlInfo.Pipes) {
                            if (!pPpe.Active) continue;

                            int nIdx = pPpe.NetworkIndex - 1;
                            if (nIdx >= nLinkCount || nIdx < 0) continue;

                            if (lTimeStep == lStartTimeStep)
                                pPpe.Output = new List<Dictionary<string, float>>();

                            Dictionary<string, float> pDic = new Dictionary<string, float>();
                            pDic.Add("Flow", (float)Math.Round(pFlows[nIdx], nFlowPrecision));
                            pDic.Add("Velocity", (float)Math.Round(pVelocities[nIdx], nOutputPrecision));
                            // Headloss scales the series value by Length / 1000 and always rounds
                            // to two decimals, so 2.5 over a length of 400 gives 1.0; the raw
                            // series value is kept as UnitHeadloss.
                            pDic.Add("Headloss", (float)Math.Round(pHeadLosses[nIdx] * pPpe.Length / 1000, 2));
                            pDic.Add("UnitHeadloss", (float)Math.Round(pHeadLosses[nIdx], nOutputPrecision));
                            pDic.Add("Quality", (float)Math.Round(pLinkQualities[nIdx], nOutputPrecision));
                            pDic.Add("Status", (float)Math.Round(pStatuses[nIdx], nOutputPrecision));
                            float lUpPress = 0, lDownPress = 0;
                            if (pFromNodeIdx[nIdx] > 0 && pFromNodeIdx[nIdx] <= nNodeCount)
                                lUpPress = pPressures[pFromNodeIdx[nIdx] - 1];
                            if (pToNodeIdx[nIdx] > 0 && pToNodeIdx[nIdx] <= nNodeCount)
                                lDownPress = pPressures[pToNodeIdx[nIdx] - 1];
                            // Pipe pressure is the unrounded mean of its two end pressures, and a
                            // missing end counts as 0.
                            pDic.Add("Pressure", (lUpPress + lDownPress) / 2);
                            pPpe.Output.Add(pDic);
                        }

                    }
                }

                return true;
            }
            catch (Exception ex) {
                // Exceptions while reading, including reading past the end of a short file, return
                // false with the message; elements may already hold some steps.
                sErrMessage = ex.Message;
                return false;
            }
            finally {
                rdr.Close();
                fs.Close();
            }
        }

        /// <summary>Read junction pressure</summary>
        /// <param name="sOutputFile">Output file</param>
        /// <param name="nTimeStep">Time step, 0 is the first value, -1 is all time steps</param>
        /// <param name="pPressureDict">Pressure data collection</param>
        /// <param name="sErrMessage">Error message</param>
        /// <returns>true: Success; false: Failed</returns>
        public bool ReadOutputJunctionPressure(string sOutputFile, int nTimeStep, ref Dictionary<string, float> pPressureDict, ref string sErrMessage) {
            sErrMessage = "";
            if (!File.Exists(sOutputFile)) {
                sErrMessage = "Output file doesn't exist.";
                return false;
            }

            WaterModelInfo? pMdlInfo = this;
            if (pMdlInfo == null)
                return false;

            // Opening and header handling match the full binary read: an open failure throws to
            // the caller, and otherwise the finally block closes both objects.
            FileStream fs = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader rdr = new BinaryReader(fs);

            try {
                //Magic number:4 bytes
                int nMagicNumber = rdr.ReadInt32();
                if (nMagicNumber != 516114521) {
                    sErrMessage = "Invalid output file.";
                    return false;
                }

                //Version number:4 bytes
                int nVersion = rdr.ReadInt32();

                //Node count:4 bytes
                int nNodeCount = rdr.ReadInt32();
                //Tank count:4 bytes
                int nTankCount = rdr.ReadInt32();

                //Link count:4 bytes
                int nLinkCount = rdr.ReadInt32();
                //Pump count:4 bytes
                int nPumpCount = rdr.ReadInt32();
                //Valve count:4 bytes
                int nValveCount = rdr.ReadInt32();

                //Report start time: change to 48
                fs.Seek(48, SeekOrigin.Begin);
                // The timing fields sit at offsets 48, 52 and 56, after the counts read from
                // offsets 8 to 27.
                int nReportStartTime = rdr.ReadInt32();

                //Report time step:4 bytes
                int nReportTimeStep = rdr.ReadInt32();

                //Simulation duration:4 bytes
                int nDuration = rdr.ReadInt32();
                // The step count and its check are the same as in the full read, including the
                // DivideByZeroException caught when the report step is zero.
                int nTotalTimeStep = (nDuration - nReportStartTime) / nReportTimeStep;
                if (nTimeStep > nTotalTimeStep) {
                    sErrMessage = "Invalid time step index.";
                    return false;
                }

                //Position of variables
                long lPosition = 52 * 17 + 32 * nNodeCount + 32 * nLinkCount + 12 * nLinkCount + 8 * nTankCount + 4 * nNodeCount + 8 * nLinkCount;
                int nEneryLength = 28 * nPumpCount + 4;
                int nResultLength = 16 * nNodeCount + 32 * nLinkCount;

                //Send out all time steps results
                long lStartTimeStep = nTimeStep;
                long lEndTimeStep = nTimeStep;
                if (nTimeStep < 0) {
                    lStartTimeStep = 0;
                    lEndTimeStep = nTotalTimeStep;
                }

                float[] pDemands = new float[nNodeCount];
                float[] pHeads = new float[nNodeCount];
                float[] pPressures = new float[nNodeCount];
                float[] pQualities = new float[nNodeCount];

                // No file-length check is made; a step block beyond the end throws
                // EndOfStreamException, and the method returns false.
                for (long lTimeStep = lStartTimeStep; lTimeStep <= lEndTimeStep; lTimeStep++) {
                    long lPos = lPosition + nEneryLength + nResultLength * lTimeStep;
                    fs.Seek(lPos, SeekOrigin.Begin);

                    // Only the four node series are read, since each step begins with a fresh
                    // seek; values are neither scaled nor rounded.
                    for (int i = 0; i < nNodeCount; i++)
                        pDemands[i] = rdr.ReadSingle();
                    for (int i = 0; i < nNodeCount; i++)
                        pHeads[i] = rdr.ReadSingle();
                    for (int i = 0; i < nNodeCount; i++)
                        pPressures[i] = rdr.ReadSingle();
                    for (int i = 0; i < nNodeCount; i++)
                        pQualities[i] = rdr.ReadSingle();

                    //Junction result
                    if (pMdlInfo.Junctions != null) {
                        // The dictionary is replaced on each step, so after a range of steps it
                        // holds only the last step read; with Junctions null it is left as passed
                        // in.
                        pPressureDict = new Dictionary<string, float>();
                        foreach (Junction pJc in pMdlInfo.Junctions) {
                            if (!pJc.Active) continue;

                            // Junctions without an AssetId cannot be keyed and are skipped.
                            if (string.IsNullOrEmpty(pJc.AssetId)) continue;

                            int nIdx = pJc.NetworkIndex - 1;
                            // Elements whose index falls outside the node range are skipped.
                            if (nIdx >= nNodeCount || nIdx < 0) continue;
                            // The indexer overwrites rather than throws, so when two junctions
                            // share an AssetId the later one's pressure is kept.
                            pPressureDict[pJc.AssetId] = pPressures[nIdx];
                        }
                    }
                }

                return true;
            }
            catch (Exception ex) {
                // Any read exception returns false with its message; pPressureDict may already
                // have been replaced by a partly filled dictionary.
                sErrMessage = ex.Message;
                return false;
            }
            finally {
                rdr.Close();
                fs.Close();
            }
        }

        #endregion
    }
}
