/*
 * Extracts per-period result series for one network asset from simulation output files.
 * ReadOutputTSData seeks into a fixed-layout binary results file and reads the asset's values for
 * each reporting period into one dictionary per period. For tanks, pumps, valves and a matching
 * break-analysis pipe, it then derives a sibling text report path and passes the list to
 * ReadAdditionReportTSData, which adds extra keys to the existing dictionaries by period index.
 * ReadMSXOutputTSData reads a separate binary file of species concentrations into the same
 * list-of-dictionaries shape. All three methods report failure through a false return and an error
 * string rather than by throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;

namespace CyneTra.Application
{
    public partial class ModelService : BaseService, IModelService
    {
        #region Process Output Methods

        /// <summary>
        /// Reads the simulation output file and extracts the corresponding time series depending on a given network's index
        /// </summary>
        public bool ReadOutputTSData(string sOutputFile, int nAssetType, long nNetworkIndex, float rLength, float rElevation, ref List<Dictionary<string, float>> pOutput,
            ref string sErrMessage, string sQualityField = "Quality", int nFlowPrecision = 2, int nOutputPrecision = 2, UnitInfo[] pUnitInfos = null)
        {
            // A missing file returns false and leaves the message empty; the message is filled
            // only for format problems or caught exceptions.
            sErrMessage = "";
            if (!File.Exists(sOutputFile))
                return (false);

            // FileShare.ReadWrite lets the file be opened while another process still holds it
            // open for writing. Both the stream and the reader are closed in the finally block on
            // every exit path, including the early returns inside try.
            FileStream outfile = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader readbinary = new BinaryReader(outfile);
            try
            {
                long nFileSize = outfile.Length;
                // The first 32-bit integer must equal a fixed identifier; any other value rejects
                // the file before any offsets are computed.
                int nID = readbinary.ReadInt32();
                if (nID != 516114521)
                {
                    sErrMessage = "Invalid output file.";
                    return (false);
                }

                // Header counts are read in this fixed order; the node, tank, link and pump counts
                // drive every offset computed below.
                int nVersionID = readbinary.ReadInt32();
                int nNodeCount = readbinary.ReadInt32();
                int nTankCount = readbinary.ReadInt32();
                int nLinkCount = readbinary.ReadInt32();
                int nPumpCount = readbinary.ReadInt32();
                int nValveCount = readbinary.ReadInt32();

                // Index to time parameters
                outfile.Seek(48, SeekOrigin.Begin);
                // Three consecutive integers at byte 48 give the report start time, the step and
                // the total duration, all in the same unit.
                int nStartReportTime = readbinary.ReadInt32();
                int nReportStep = readbinary.ReadInt32();
                int nTotalDuration = readbinary.ReadInt32();
                // A zero or negative step is rejected here because it is the divisor for the
                // period count.
                if (nReportStep <= 0)
                {
                    sErrMessage = "Invalid reporting time step.";
                    return (false);
                }
                // The period count includes both ends: start 0, step 3600 and duration 86400 give
                // 86400 / 3600 = 24, plus one = 25 periods. Integer division drops any remainder.
                int nReportPeriod = (nTotalDuration - nStartReportTime) / nReportStep;
                nReportPeriod += 1;

                // Junctions, reservoirs and tanks read from the node block of each period; every
                // other asset type reads from the link block that follows it.
                bool bIsTerminal = (nAssetType == AssetType.JUNCTION || nAssetType == AssetType.RESERVOIR || nAssetType == AssetType.TANK);

                //	Compute number of bytes occupied by energy usage data (if it was written)
                long nEnergyUsageBytes = 28 * nPumpCount + 4;

                //	Compute byte offset at start of data for the time period
                long nOffset = 884 + 32 * nNodeCount + 32 * nLinkCount
                    + 12 * nLinkCount + 8 * nTankCount + 4 * nNodeCount + 8 * nLinkCount;

                // Each period holds four 4-byte values per node (16 bytes) followed by eight
                // 4-byte values per link (32 bytes). For 10 nodes and 12 links that is 160 + 384 =
                // 544 bytes per period.
                long nBytesPerPeriod = 16 * nNodeCount + 32 * nLinkCount;

                // Without unit infos both factors stay 1. When unit infos are given, the array
                // must have at least two entries: index 0 scales node demand or flow, and index 1
                // scales link flow. No other value is scaled.
                float rFlowFactor = 1F;
                float rOtherFactor = 1F;
                if (pUnitInfos != null)
                {
                    rFlowFactor = (float)pUnitInfos[0].Factor;
                    rOtherFactor = (float)pUnitInfos[1].Factor;
                }

                // These arrays hold the raw per-period values; only the rounded copies placed in
                // the dictionaries leave the method.
                float[] rDemands = new float[nReportPeriod];
                float[] rHeads = new float[nReportPeriod];
                float[] rPressures = new float[nReportPeriod];
                float[] rQualities = new float[nReportPeriod];
                float[] rFlows = new float[nReportPeriod];
                float[] rVelocities = new float[nReportPeriod];
                float[] rHeadlosses = new float[nReportPeriod];
                float[] rLinkQualities = new float[nReportPeriod];
                float[] rStatuses = new float[nReportPeriod];
                float[] rSettings = new float[nReportPeriod];
                float[] rReactionRates = new float[nReportPeriod];
                float[] rFrictionFactors = new float[nReportPeriod];
                // The caller's list is replaced, not appended to, so any earlier content is
                // discarded.
                pOutput = new List<Dictionary<string, float>>();
                for (long i = 0; i < nReportPeriod; i++)
                {
                    // Period data starts after the header block and the energy block. With the
                    // 10-node, 12-link example and 2 pumps, period i begins at nOffset + 60 + 544
                    // * i.
                    long nPos = nOffset + nEnergyUsageBytes + nBytesPerPeriod * i;
                    //If current time beyond end of file, then terminates
                    if (!(nFileSize > nPos + nBytesPerPeriod * 1))
                    {
                        // Stopping early leaves pOutput shorter than nReportPeriod. Its Count then
                        // reflects the periods actually present, which also bounds the period
                        // indices accepted by ReadAdditionReportTSData.
                        break;
                    }
                    // Links skip past the whole node block of the period.
                    if (!bIsTerminal)
                        nPos += 16 * nNodeCount;

                    if (bIsTerminal)
                    {
                        // The network index is 1-based, so index 1 reads at offset 0 of each
                        // block. Each node variable occupies its own block of nNodeCount floats.
                        // With 10 nodes, node 3 reads demand at nPos + 8, head at nPos + 48,
                        // pressure at nPos + 88 and quality at nPos + 128.
                        outfile.Seek(nPos + (nNetworkIndex - 1) * 4, SeekOrigin.Begin);
                        rDemands[i] = readbinary.ReadSingle() * rFlowFactor;

                        outfile.Seek(nPos + (nNetworkIndex - 1) * 4 + 4 * nNodeCount, SeekOrigin.Begin);
                        rHeads[i] = readbinary.ReadSingle();

                        outfile.Seek(nPos + (nNetworkIndex - 1) * 4 + 8 * nNodeCount, SeekOrigin.Begin);
                        rPressures[i] = readbinary.ReadSingle();

                        outfile.Seek(nPos + (nNetworkIndex - 1) * 4 + 12 * nNodeCount, SeekOrigin.Begin);
                        rQualities[i] = readbinary.ReadSingle();

                        // Junctions report the first node value as Demand, while reservoirs and
                        // tanks report it as Flow. Flow-like values round with nFlowPrecision and
                        // the rest with nOutputPrecision.
                        Dictionary<string, float> oPeriodOutput = new Dictionary<string, float>();
                        if (nAssetType == AssetType.JUNCTION)
                            oPeriodOutput.Add("Demand", (float)System.Math.Round(rDemands[i], nFlowPrecision));
                        else
                            oPeriodOutput.Add("Flow", (float)System.Math.Round(rDemands[i], nFlowPrecision));

                        oPeriodOutput.Add("Head", (float)System.Math.Round(rHeads[i], nOutputPrecision));
                        oPeriodOutput.Add("Pressure", (float)System.Math.Round(rPressures[i], nOutputPrecision));
                        if (nAssetType == AssetType.TANK)
                        {
                            // Level is head minus the supplied elevation: a head of 105.5 with an
                            // elevation of 100 gives 5.5.
                            float rLevel = rHeads[i] - rElevation;
                            oPeriodOutput.Add("Level", (float)System.Math.Round(rLevel, nOutputPrecision));
                        }
                        // The quality key comes from the caller. If it equals one of the fixed
                        // keys, Dictionary.Add throws and the method returns false.
                        oPeriodOutput.Add(sQualityField, (float)System.Math.Round(rQualities[i], nOutputPrecision));

                        pOutput.Add(oPeriodOutput);
                    }
                    else
                    {
                        // Link variables use the same layout, eight blocks of nLinkCount floats
                        // each. With 12 links, link 2 reads flow at nPos + 4, velocity at nPos +
                        // 52, and each later variable 48 bytes further on.
                        outfile.Seek(nPos + (nNetworkIndex - 1) * 4, SeekOrigin.Begin);
                        rFlows[i] = readbinary.ReadSingle() * rOtherFactor;

                        outfile.Seek(nPos + (nNetworkIndex - 1) * 4 + 4 * nLinkCount, SeekOrigin.Begin);
                        rVelocities[i] = readbinary.ReadSingle();

                        outfile.Seek(nPos + (nNetworkIndex - 1) * 4 + 8 * nLinkCount, SeekOrigin.Begin);
                        rHeadlosses[i] = readbinary.ReadSingle();

                        outfile.Seek(nPos + (nNetworkIndex - 1) * 4 + 12 * nLinkCount, SeekOrigin.Begin);
                        rLinkQualities[i] = readbinary.ReadSingle();

                        outfile.Seek(nPos + (nNetworkIndex - 1) * 4 + 16 * nLinkCount, SeekOrigin.Begin);
                        rStatuses[i] = readbinary.ReadSingle();

                        outfile.Seek(nPos + (nNetworkIndex - 1) * 4 + 20 * nLinkCount, SeekOrigin.Begin);
                        rSettings[i] = readbinary.ReadSingle();

                        outfile.Seek(nPos + (nNetworkIndex - 1) * 4 + 24 * nLinkCount, SeekOrigin.Begin);
                        rReactionRates[i] = readbinary.ReadSingle();

                        outfile.Seek(nPos + (nNetworkIndex - 1) * 4 + 28 * nLinkCount, SeekOrigin.Begin);
                        rFrictionFactors[i] = readbinary.ReadSingle();

                        // Pipes report Velocity and store the headloss under UnitHeadloss; all
                        // other link types report Headloss without velocity.
                        Dictionary<string, float> oPeriodOutput = new Dictionary<string, float>();
                        if (nAssetType == AssetType.PIPE)
                        {
                            oPeriodOutput.Add("Flow", (float)System.Math.Round(rFlows[i], nFlowPrecision));
                            oPeriodOutput.Add("Velocity", (float)System.Math.Round(rVelocities[i], nOutputPrecision));
                            oPeriodOutput.Add("UnitHeadloss", (float)System.Math.Round(rHeadlosses[i], nOutputPrecision));
                            oPeriodOutput.Add("Status", (float)System.Math.Round(rStatuses[i], nOutputPrecision));
                            oPeriodOutput.Add(sQualityField, (float)System.Math.Round(rLinkQualities[i], nOutputPrecision));
                        }
                        else
                        {
                            oPeriodOutput.Add("Flow", (float)System.Math.Round(rFlows[i], nFlowPrecision));
                            oPeriodOutput.Add("Headloss", (float)System.Math.Round(rHeadlosses[i], nOutputPrecision));
                            oPeriodOutput.Add("Status", (float)System.Math.Round(rStatuses[i], nOutputPrecision));
                            oPeriodOutput.Add(sQualityField, (float)System.Math.Round(rLinkQualities[i], nOutputPrecision));
                        }

                        pOutput.Add(oPeriodOutput);
                    }
                }

                // After the period loop, some asset types get extra series from a text report
                // beside the binary file. Each branch first reads the asset's 32-character name
                // from the header so report lines can be matched by ID.
                if (nAssetType == AssetType.TANK)
                {
                    //Read additional tank information from output rpt2.
                    outfile.Seek(884 + 32 * (nNetworkIndex - 1), SeekOrigin.Begin);
                    // Node names start at byte 884, 32 characters each, so node index n is named
                    // at 884 + 32 * (n - 1). Trailing NUL padding is stripped, and a blank name
                    // skips the extra read.
                    string strName = new string(readbinary.ReadChars(32));
                    string strAssetID = strName.TrimEnd('\0');
                    if (!string.IsNullOrWhiteSpace(strAssetID))
                    {
                        string sRpt2File = "";
                        // A path containing .liveout maps to .liverpt2. Otherwise .out is replaced
                        // with .rpt2, and string.Replace substitutes every occurrence in the path.
                        if (sOutputFile.IndexOf(".liveout") >= 0)
                            sRpt2File = sOutputFile.Replace(".liveout", ".liverpt2");
                        else
                            sRpt2File = sOutputFile.Replace(".out", ".rpt2");
                        // A report file that does not exist is not an error; the binary series
                        // alone is returned.
                        if (File.Exists(sRpt2File))
                        {
                            string sAdditionReportErr = "";
                            // A failure while reading the report is shown as a warning and does
                            // not change the true result. Dictionaries already updated before the
                            // failure keep their added keys.
                            if (!ReadAdditionReportTSData(sRpt2File, nAssetType, strAssetID, ref pOutput, ref sAdditionReportErr, nFlowPrecision, nOutputPrecision, pUnitInfos))
                            {
                                ServiceModule.ShowMsg(sAdditionReportErr, Core.Common.MessageCategory.Warning, null);
                            }
                        }
                    }
                }
                else if (nAssetType == AssetType.PUMP)
                {
                    //Read additional pump information from output rpt2.
                    outfile.Seek(884 + 32 * nNodeCount + 32 * (nNetworkIndex - 1), SeekOrigin.Begin);
                    // Link names follow all node names, so link index n is named at 884 + 32 *
                    // nNodeCount + 32 * (n - 1).
                    string strName = new string(readbinary.ReadChars(32));
                    string strAssetID = strName.TrimEnd('\0');
                    if (!string.IsNullOrWhiteSpace(strAssetID))
                    {
                        string sRpt2File = "";
                        if (sOutputFile.IndexOf(".liveout") >= 0)
                            sRpt2File = sOutputFile.Replace(".liveout", ".liverpt2");
                        else
                            sRpt2File = sOutputFile.Replace(".out", ".rpt2");
                        if (File.Exists(sRpt2File))
                        {
                            string sAdditionReportErr = "";
                            if (!ReadAdditionReportTSData(sRpt2File, nAssetType, strAssetID, ref pOutput, ref sAdditionReportErr, nFlowPrecision, nOutputPrecision, pUnitInfos))
                            {
                                ServiceModule.ShowMsg(sAdditionReportErr, Core.Common.MessageCategory.Warning, null);
                            }
                        }
                    }
                }
                else if (nAssetType == AssetType.VALVE)
                {
                    //Read additional valve information from output rpt2.
                    outfile.Seek(884 + 32 * nNodeCount + 32 * (nNetworkIndex - 1), SeekOrigin.Begin);
                    // Valves use the same link-name lookup and report path as pumps.
                    string strName = new string(readbinary.ReadChars(32));
                    string strAssetID = strName.TrimEnd('\0');
                    if (!string.IsNullOrWhiteSpace(strAssetID))
                    {
                        string sRpt2File = "";
                        if (sOutputFile.IndexOf(".liveout") >= 0)
                            sRpt2File = sOutputFile.Replace(".liveout", ".liverpt2");
                        else
                            sRpt2File = sOutputFile.Replace(".out", ".rpt2");
                        if (File.Exists(sRpt2File))
                        {
                            string sAdditionReportErr = "";
                            if (!ReadAdditionReportTSData(sRpt2File, nAssetType, strAssetID, ref pOutput, ref sAdditionReportErr, nFlowPrecision, nOutputPrecision, pUnitInfos))
                            {
                                ServiceModule.ShowMsg(sAdditionReportErr, Core.Common.MessageCategory.Warning, null);
                            }
                        }
                    }
                }
                else if (nAssetType == AssetType.PIPE)
                {
                    //Read additional break analysis pipe information from output rpt2.
                    string sBreakAnalysisPipeID = GetBreakAnalysisPipeID();
                    // Pipes get extra data only when a break-analysis pipe ID is set and exactly
                    // equals this pipe's name; the string comparison is case-sensitive.
                    if (!string.IsNullOrEmpty(sBreakAnalysisPipeID))
                    {
                        outfile.Seek(884 + 32 * nNodeCount + 32 * (nNetworkIndex - 1), SeekOrigin.Begin);
                        string strName = new string(readbinary.ReadChars(32));
                        string strAssetID = strName.TrimEnd('\0');
                        if (!string.IsNullOrWhiteSpace(strAssetID) && strAssetID == sBreakAnalysisPipeID)
                        {
                            string sRpt2File = "";
                            if (sOutputFile.IndexOf(".liveout") >= 0)
                                sRpt2File = sOutputFile.Replace(".liveout", ".liverpt2");
                            else
                                sRpt2File = sOutputFile.Replace(".out", ".rpt2");
                            if (File.Exists(sRpt2File))
                            {
                                string sAdditionReportErr = "";
                                if (!ReadAdditionReportTSData(sRpt2File, nAssetType, strAssetID, ref pOutput, ref sAdditionReportErr, nFlowPrecision, nOutputPrecision, pUnitInfos))
                                {
                                    ServiceModule.ShowMsg(sAdditionReportErr, Core.Common.MessageCategory.Warning, null);
                                }
                            }
                        }
                    }
                }

                // Reaching here returns true even if the period loop read no periods and pOutput
                // is empty.
                return (true);
            }
            catch (Exception ex)
            {
                // Any exception, including a read past the end of a short file or a unit array
                // that is too small, becomes the error message and a false result.
                sErrMessage = ex.Message;
                return (false);
            }
            finally
            {
                readbinary.Close();
                outfile.Close();
            }
        }

        /// <summary>
        /// Reads output tss data from rpt2 extracting additional output variable
        /// </summary>
        public bool ReadAdditionReportTSData(string sRpt2File, int nAssetType, string sAssetID, ref List<Dictionary<string, float>> pOutput,
            ref string sErrMessage, int nFlowPrecision = 2, int nOutputPrecision = 2, UnitInfo[] pUnitInfos = null)
        {
            // Only existing period dictionaries are updated; this method never adds periods. A
            // null or empty list therefore returns true with nothing to do.
            sErrMessage = "";
            if (pOutput == null || pOutput.Count < 1)
                return (true); //There is no data. Nothing to read.

            // nPeriods bounds the period index on each report line; lines outside 0 to nPeriods -
            // 1 are skipped rather than treated as failures.
            int nPeriods = pOutput.Count;
            if (!File.Exists(sRpt2File))
            {
                sErrMessage = "Output file doesn't exist.";
                return (false);
            }

            try
            {
                // When unit infos are given, the array needs at least three entries. Index 1
                // scales leakage flow and index 2 scales tank overflow and volume; speed, cost,
                // setting, volume ratio and leakage volumes are stored unscaled.
                float rFlowFactor = 1F;
                float rOutputFactor = 1F;
                float rEnergyFactor = 1F;
                if (pUnitInfos != null)
                {
                    rFlowFactor = (float)pUnitInfos[0].Factor;
                    rOutputFactor = (float)pUnitInfos[1].Factor;
                    rEnergyFactor = (float)pUnitInfos[2].Factor;
                }

                string sRecord = "";
                bool bFoundLine = false;
                // Holds the cumulative leakage volume from the previous matching leak line,
                // starting at 0, so each period's volume can be taken as a difference.
                double rPrevIntegralVolume = 0;
                using (StreamReader reader = new StreamReader(sRpt2File))
                {
                    // Each line is trimmed and split on tabs as keyword, asset ID, period index,
                    // then values. Blank lines and lines without a first token are skipped.
                    while ((sRecord = reader.ReadLine()) != null)
                    {
                        sRecord = sRecord.Trim();
                        if (sRecord.Length < 1)
                            continue;

                        string strKeyword = StringHandling.GetFirstToken(sRecord, "\t");
                        if (string.IsNullOrWhiteSpace(strKeyword))
                            continue;

                        // Only keywords for the requested asset type are considered; lines for
                        // other types pass through without effect.
                        if (nAssetType == AssetType.TANK)
                        {
                            if (strKeyword == "Tank-overflow")
                            {
                                sRecord = StringHandling.TrimFirstToken(sRecord, "\t");
                                string strTankID = StringHandling.GetFirstToken(sRecord, "\t");
                                //! Not the same tank, skip.
                                if (strTankID != sAssetID)
                                    continue;

                                sRecord = StringHandling.TrimFirstToken(sRecord, "\t");
                                // The third token is used directly as the zero-based index into
                                // pOutput.
                                long nTimeInSeconds = StringHandling.Str2Int(StringHandling.GetFirstToken(sRecord, "\t"), 0);
                                if (nTimeInSeconds < 0 || nTimeInSeconds >= nPeriods)
                                    continue;

                                sRecord = StringHandling.TrimFirstToken(sRecord, "\t");
                                double rOverflow = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sRecord, "\t"), 0);
                                // Assigning through the indexer adds the key or overwrites it, so
                                // a later line for the same period replaces an earlier one instead
                                // of throwing.
                                pOutput[(int)nTimeInSeconds]["Overflow"] = (float)System.Math.Round(rOverflow * rEnergyFactor, nOutputPrecision);

                                sRecord = StringHandling.TrimFirstToken(sRecord, "\t");
                                rOverflow = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sRecord, "\t"), 0);
                                // The next value is stored as Volume, using the same factor and
                                // precision as Overflow.
                                pOutput[(int)nTimeInSeconds]["Volume"] = (float)System.Math.Round(rOverflow * rEnergyFactor, nOutputPrecision);

                                bFoundLine = true;
                            }
                            else if (strKeyword == "Tank-VolumeRatio")
                            {
                                sRecord = StringHandling.TrimFirstToken(sRecord, "\t");
                                string strTankID = StringHandling.GetFirstToken(sRecord, "\t");
                                //! Not the same tank, skip.
                                if (strTankID != sAssetID)
                                    continue;

                                sRecord = StringHandling.TrimFirstToken(sRecord, "\t");
                                long nTimeInSeconds = StringHandling.Str2Int(StringHandling.GetFirstToken(sRecord, "\t"), 0);
                                if (nTimeInSeconds < 0 || nTimeInSeconds >= nPeriods)
                                    continue;

                                sRecord = StringHandling.TrimFirstToken(sRecord, "\t");
                                double rVolumeRatio = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sRecord, "\t"), 0);
                                // The ratio becomes a percentage: 0.4567 is stored as 45.67 at
                                // precision 2.
                                pOutput[(int)nTimeInSeconds]["% Full"] = (float)System.Math.Round(rVolumeRatio * 100, nOutputPrecision);
                            }
                        }
                        else if (nAssetType == AssetType.PUMP)
                        {
                            if (strKeyword == "Pump-Speed")
                            {
                                sRecord = StringHandling.TrimFirstToken(sRecord, "\t");
                                string strPumpID = StringHandling.GetFirstToken(sRecord, "\t");
                                //! Not the same pump, skip.
                                if (strPumpID != sAssetID)
                                    continue;

                                sRecord = StringHandling.TrimFirstToken(sRecord, "\t");
                                long nTimeInSeconds = StringHandling.Str2Int(StringHandling.GetFirstToken(sRecord, "\t"), 0);
                                if (nTimeInSeconds < 0 || nTimeInSeconds >= nPeriods)
                                    continue;

                                sRecord = StringHandling.TrimFirstToken(sRecord, "\t");
                                double rSpeed = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sRecord, "\t"), 0);
                                // Speed is rounded to three decimals regardless of
                                // nOutputPrecision.
                                pOutput[(int)nTimeInSeconds]["Speed"] = (float)System.Math.Round(rSpeed, 3);
                            }
                            else if (strKeyword == "PumpCost")
                            {
                                sRecord = StringHandling.TrimFirstToken(sRecord, "\t");
                                string strPumpID = StringHandling.GetFirstToken(sRecord, "\t");
                                //! Not the same pump, skip.
                                if (strPumpID != sAssetID)
                                    continue;

                                sRecord = StringHandling.TrimFirstToken(sRecord, "\t");
                                long nTimeInSeconds = StringHandling.Str2Int(StringHandling.GetFirstToken(sRecord, "\t"), 0);
                                if (nTimeInSeconds < 0 || nTimeInSeconds >= nPeriods)
                                    continue;

                                sRecord = StringHandling.TrimFirstToken(sRecord, "\t");
                                double rCost = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sRecord, "\t"), 0);
                                // Cost is rounded with nOutputPrecision.
                                pOutput[(int)nTimeInSeconds]["Cost"] = (float)System.Math.Round(rCost, nOutputPrecision);
                            }
                        }
                        else if (nAssetType == AssetType.VALVE)
                        {
                            // Valve-Setting lines are parsed like the pump lines and write
                            // Setting.
                            if (strKeyword == "Valve-Setting")
                            {
                                sRecord = StringHandling.TrimFirstToken(sRecord, "\t");
                                string strValveID = StringHandling.GetFirstToken(sRecord, "\t");
                                //! Not the same valve, skip.
                                if (strValveID != sAssetID)
                                    continue;

                                sRecord = StringHandling.TrimFirstToken(sRecord, "\t");
                                long nTimeInSeconds = StringHandling.Str2Int(StringHandling.GetFirstToken(sRecord, "\t"), 0);
                                if (nTimeInSeconds < 0 || nTimeInSeconds >= nPeriods)
                                    continue;

                                sRecord = StringHandling.TrimFirstToken(sRecord, "\t");
                                double rSetting = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sRecord, "\t"), 0);
                                pOutput[(int)nTimeInSeconds]["Setting"] = (float)System.Math.Round(rSetting, nOutputPrecision);
                            }
                        }
                        else if (nAssetType == AssetType.PIPE)
                        {
                            if (strKeyword == "EPS-Leaking")
                            {
                                sRecord = StringHandling.TrimFirstToken(sRecord, "\t");
                                string strPipeID = StringHandling.GetFirstToken(sRecord, "\t");
                                //! Not the same pipe, skip.
                                if (strPipeID != sAssetID)
                                    continue;

                                sRecord = StringHandling.TrimFirstToken(sRecord, "\t");
                                long nTimeInSeconds = StringHandling.Str2Int(StringHandling.GetFirstToken(sRecord, "\t"), 0);
                                if (nTimeInSeconds < 0 || nTimeInSeconds >= nPeriods)
                                    continue;

                                sRecord = StringHandling.TrimFirstToken(sRecord, "\t");
                                double rLeakageFlow = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sRecord, "\t"), 0);
                                // Leakage flow is scaled by the second unit factor and rounded
                                // with the flow precision.
                                pOutput[(int)nTimeInSeconds]["Leakage Flow"] = (float)System.Math.Round(rLeakageFlow * rOutputFactor, nFlowPrecision);

                                sRecord = StringHandling.TrimFirstToken(sRecord, "\t");
                                double rLeakageVol = StringHandling.Str2Dbl(StringHandling.GetFirstToken(sRecord, "\t"), 0);
                                // The report gives a running total, so the per-period volume is
                                // the change since the previous leak line for this pipe. For
                                // example, totals of 10.0 then 14.5 yield 10.0 and then 4.5. This
                                // depends on the lines appearing in time order.
                                double rLeakageVol1 = rLeakageVol - rPrevIntegralVolume;
                                pOutput[(int)nTimeInSeconds]["Leakage Vol."] = (float)System.Math.Round(rLeakageVol1, 3);
                                pOutput[(int)nTimeInSeconds]["Total Leakage Vol."] = (float)System.Math.Round(rLeakageVol, 3);
                                // The total is updated only after both values are stored, so the
                                // next matching line is differenced against it.
                                rPrevIntegralVolume = rLeakageVol;
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // A parse or file error stops processing; periods updated before the error keep
                // their new keys.
                sErrMessage = ex.Message;
                return (false);
            }
            // True is returned even when no line matched the asset.
            return (true);
        }

        /// <summary>
        /// Reads the MSX output file and extracts the corresponding time series depending on a given node/link index
        /// </summary>
        public bool ReadMSXOutputTSData(string sOutputFile, int nAssetType, long nNetworkIndex, ref List<Dictionary<string, float>> pOutput,
            ref string sErrMessage, int nMSXPrecision = 3)
        {
            // As in ReadOutputTSData, a missing file returns false with an empty message.
            sErrMessage = "";
            if (!File.Exists(sOutputFile))
                return (false);

            FileStream outfile = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader readbinary = new BinaryReader(outfile);
            try
            {
                long nFileSize = outfile.Length;
                int nOutputVersionId = readbinary.ReadInt32();
                // The MSX file starts with the same fixed identifier check as the main output
                // file.
                if (nOutputVersionId != 516114521)
                {
                    sErrMessage = "Invalid MSX output file.";
                    return (false);
                }

                int nVersionID = readbinary.ReadInt32();
                // Six header integers (24 bytes) precede the species records; nodes, links and
                // species must each number at least 1.
                long nNodes = readbinary.ReadInt32();
                long nLinks = readbinary.ReadInt32();
                long nSpecies = readbinary.ReadInt32();
                int nReportingTimeStep = readbinary.ReadInt32();
                if (nNodes < 1)
                {
                    sErrMessage = "0 nodes found.";
                    return (false);
                }
                if (nLinks < 1)
                {
                    sErrMessage = "0 links found.";
                    return (false);
                }
                if (nSpecies < 1)
                {
                    sErrMessage = "0 species found.";
                    return (false);
                }

                // Each species record is a 4-byte name length, that many name characters and 16
                // unit characters, with NUL padding trimmed from the unit. speciessize totals the
                // name lengths for the offset below.
                string[] species = new string[nSpecies];
                string[] units = new string[nSpecies];
                int[] name_length = new int[nSpecies];
                long speciessize = 0;
                for (long i = 0; i < nSpecies; i++)
                {
                    name_length[i] = readbinary.ReadInt32();
                    species[i] = new string(readbinary.ReadChars(name_length[i]));
                    units[i] = new string(readbinary.ReadChars(16));
                    units[i] = units[i].Trim('\0');
                    speciessize += name_length[i];
                }

                //The number of reporting periods is saved near the end of the output file.
                //jump 12 bytes back from the end, and read it
                outfile.Seek(-12, SeekOrigin.End);
                int nReportPeriod = readbinary.ReadInt32();

                // Uses the same node/link split as the main reader: junctions, reservoirs and
                // tanks read node concentrations, and all other types read link concentrations.
                bool bIsTerminal = (nAssetType == AssetType.JUNCTION || nAssetType == AssetType.RESERVOIR || nAssetType == AssetType.TANK);

                //	Compute byte offset at start of data for the time period
                //	For each saved time period, the MSX output file contains the concentration of each species
                //	at each node followed by the concentration of each species at each link:
                //	 - Species at nodes are in the output in node order
                //	 - Species at links are in the output in link order
                long nOffset = 24 + speciessize + 20 * nSpecies;

                // Every period stores one float per species for every node and link: 3 nodes, 2
                // links and 2 species give 4 * 5 * 2 = 40 bytes.
                long nBytesPerPeriod = 4 * (nNodes + nLinks) * nSpecies;

                // Indexed as [species, period]; only the rounded values in the dictionaries leave
                // the method.
                float[,] rSpeciesWSList = new float[nSpecies, nReportPeriod];
                pOutput = new List<Dictionary<string, float>>();
                for (long j = 0; j < nReportPeriod; j++)
                {
                    long nPos = nOffset + j * nBytesPerPeriod;
                    //If current time beyond end of file, then terminates
                    if (!(nFileSize > nPos + nBytesPerPeriod))
                    {
                        // As in the main reader, the loop stops at the first period not fully
                        // followed by more data, so pOutput may be shorter than nReportPeriod.
                        break;
                    }
                    Dictionary<string, float> oPeriodOutput = new Dictionary<string, float>();
                    for (long i = 0; i < nSpecies; i++)
                    {
                        // Within a period, node data is grouped by species (all nodes for species
                        // 0, then species 1), followed by link data grouped the same way. With 3
                        // nodes, 2 links and 2 species, link 2 for species 1 reads at nPos + 24 +
                        // 8 + 4 = nPos + 36.
                        long nCalcPos = nPos;
                        if (!bIsTerminal)
                            nCalcPos += 4 * nNodes * nSpecies;

                        if (bIsTerminal)
                            nCalcPos += i * nNodes * 4;
                        else
                            nCalcPos += i * nLinks * 4;

                        outfile.Seek(nCalcPos + (nNetworkIndex - 1) * 4, SeekOrigin.Begin);
                        rSpeciesWSList[i, j] = readbinary.ReadSingle();
                        // Each key is the species name, with its unit appended in parentheses when
                        // a unit is present, so name A with unit B gives A (B). Two species
                        // producing the same key make Add throw, and the method returns false.
                        string sName = species[i];
                        if (!string.IsNullOrEmpty(units[i]))
                            sName = sName + " (" + units[i] + ")";

                        oPeriodOutput.Add(sName, (float)System.Math.Round(rSpeciesWSList[i, j], nMSXPrecision));
                    }

                    pOutput.Add(oPeriodOutput);
                }
                // Returns true with whatever periods were read, possibly none.
                return (true);
            }
            catch (Exception ex)
            {
                sErrMessage = ex.Message;
                return (false);
            }
            finally
            {
                readbinary.Close();
                outfile.Close();
            }
        }

        #endregion
    }
}
