/*
 * Reads simulation results for one network asset, or for the whole system, from binary output
 * files and a tab-separated text report. Most methods return them as a list with one dictionary
 * per reporting step, mapping a result label to a rounded float; ReadOutputQualityData fills two
 * arrays instead. The binary readers check a leading header value and read element counts, then
 * seek straight to each step's record using offsets computed from those counts, so the values they
 * take do not depend on where earlier reads left the stream. Optional UnitInfo factors scale flow,
 * volume and length values before rounding. ReadSWMMOutputTSData builds a fresh list and may pass
 * it on to ReadOutput2TSData, while ReadAdditionReportTSData only fills dictionaries that are
 * already in the list, so a list-building reader must run before it. Exceptions raised while
 * parsing are caught and returned as false, with the exception message in sErrMessage.
 */
using CyneTra.Core.SWMM;
using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Utl;
using System.IO;
using CyneTra.Core.Info;

namespace CyneTra.Application
{
    public partial class ModelService : BaseService, IModelService
    {
        #region Members

        #endregion

        #region Properties


        #endregion

        #region Methods

        /// <summary>
        /// Adds extra per-step values for one asset from a tab-separated text report into the
        /// dictionaries already held in pOutput. Each useful line holds a keyword, an asset ID, a
        /// step index and one or two numbers, and a line is used only when its keyword belongs to
        /// nAssetType and its ID equals sAssetID. Values are stored through the indexer, so a key
        /// is added or overwritten. The number of entries in pOutput never changes.
        /// </summary>
        public bool ReadAdditionReportTSData(string sRpt2File, int nAssetType, string sAssetID, ref List<Dictionary<string, float>> pOutput, ref string sErrMessage, int nFlowPrecision = 2, int nOutputPrecision = 2, UnitInfo[] pUnitInfos = null)
        {
            sErrMessage = "";

            // With no step dictionaries there is nowhere to put values, so the report is not even
            // opened and the call counts as a success.
            if (pOutput == null || pOutput.Count < 1)
                return true;

            // Step numbers in the report are zero-based indexes into pOutput; any step outside
            // 0..nSteps-1 is skipped in every branch below.
            int nSteps = pOutput.Count;

            if (!File.Exists(sRpt2File))
            {
                sErrMessage = "Output file doesn't exist.";

                return false;
            }

            try
            {
                // Factors default to 1 so values pass through unscaled when no unit infos are
                // given. A non-null pUnitInfos must have at least three entries: index 1 scales
                // leakage flow and index 2 scales tank overflow and volume.
                float flotationDepth = 1;
                float volumeDepth = 1;
                float setDepth = 1;
                if(pUnitInfos!=null)
                {
                    flotationDepth = (float)pUnitInfos[0].Factor;

                    volumeDepth = (float)pUnitInfos[1].Factor;

                    setDepth = (float)pUnitInfos[2].Factor;
                }

                bool hasValue = false;

                // The using block closes the report even when parsing throws; the exception is
                // then handled by the catch below.
                using (StreamReader rptStream = new StreamReader(sRpt2File))
                {
                    string block;
                    // Holds the cumulative leakage of the last matching leak record across lines,
                    // so that each later record's increment can be worked out.
                    double total_leakage = 0;
                    while ((block = rptStream.ReadLine()) != null)
                    {
                        // Blank lines, and lines whose first tab-separated token is blank, are
                        // ignored.
                        block = block.Trim();

                        if (block.Length < 1)
                            continue;

                        string sKeyword = StringHandling.GetFirstToken(block, "\t");

                        if (string.IsNullOrWhiteSpace(sKeyword))
                        {
                            continue;
                        }

                        // Each asset type reacts only to its own keywords; lines with any other
                        // keyword, or for asset types other than 1, 3, 4 and 5, pass through
                        // untouched.
                        if (nAssetType == 1)    // Tank
                        {
                            if (sKeyword == "Tank-overflow")  // Tank-overflow
                            {
                                // The rest of the line is consumed field by field, in the order
                                // asset ID, step, first value, second value, by alternating
                                // GetFirstToken and TrimFirstToken.
                                block = StringHandling.TrimFirstToken(block, "\t");
                                
                                string assetId = StringHandling.GetFirstToken(block, "\t");

                                if (assetId != sAssetID)
                                    continue;

                                block = StringHandling.TrimFirstToken(block, "\t");

                                int step = StringHandling.Str2Int(StringHandling.GetFirstToken(block, "\t"), 0);

                                if (step < 0 || step >= nSteps)
                                    continue;

                                block = StringHandling.TrimFirstToken(block, "\t");

                                double val = StringHandling.Str2Dbl(StringHandling.GetFirstToken(block, "\t"), 0);

                                // Overflow and volume both use the factor from pUnitInfos[2] and
                                // are rounded to nOutputPrecision.
                                pOutput[step]["Overflow"] = (float)Math.Round(val * setDepth, nOutputPrecision);

                                block = StringHandling.TrimFirstToken(block, "\t");

                                val = StringHandling.Str2Dbl(StringHandling.GetFirstToken(block, "\t"), 0);

                                pOutput[step]["Volume"] = (float)Math.Round(val * setDepth, nOutputPrecision);

                                hasValue = true;
                            }
                            else if (sKeyword == "Tank-VolumeRatio")  // Tank-VolumeRatio
                            {
                                block = StringHandling.TrimFirstToken(block, "\t");

                                string assetId = StringHandling.GetFirstToken(block, "\t");

                                if (assetId != sAssetID)
                                    continue;

                                block = StringHandling.TrimFirstToken(block, "\t");

                                int step = StringHandling.Str2Int(StringHandling.GetFirstToken(block, "\t"), 0);

                                if (step < 0 || step >= nSteps)
                                    continue;

                                block = StringHandling.TrimFirstToken(block, "\t");

                                double val = StringHandling.Str2Dbl(StringHandling.GetFirstToken(block, "\t"), 0);

                                // The ratio is stored as a percentage, so 0.456 becomes 45.6
                                // before rounding; no unit factor applies.
                                pOutput[step]["% Full"] = (float)Math.Round(val * 100, nOutputPrecision);
                            }
                        }
                        else if(nAssetType==3) // pump
                        {
                            if (sKeyword == "Pump-Speed")
                            {
                                block = StringHandling.TrimFirstToken(block, "\t");

                                string assetId = StringHandling.GetFirstToken(block, "\t");

                                if (assetId != sAssetID)
                                    continue;

                                block = StringHandling.TrimFirstToken(block, "\t");

                                int step = StringHandling.Str2Int(StringHandling.GetFirstToken(block, "\t"), 0);

                                if (step < 0 || step >= nSteps)
                                    continue;

                                block = StringHandling.TrimFirstToken(block, "\t");

                                double val = StringHandling.Str2Dbl(StringHandling.GetFirstToken(block, "\t"), 0);

                                // Speed is always rounded to three decimals, whatever
                                // nOutputPrecision is, and is not scaled.
                                pOutput[step]["Speed"] = (float)Math.Round(val, 3);
                            }
                            else if (sKeyword == "PumpCost")
                            {
                                block = StringHandling.TrimFirstToken(block, "\t");

                                string assetId = StringHandling.GetFirstToken(block, "\t");

                                if (assetId != sAssetID)
                                    continue;

                                block = StringHandling.TrimFirstToken(block, "\t");

                                int step = StringHandling.Str2Int(StringHandling.GetFirstToken(block, "\t"), 0);

                                if (step < 0 || step >= nSteps)
                                    continue;

                                block = StringHandling.TrimFirstToken(block, "\t");

                                double val = StringHandling.Str2Dbl(StringHandling.GetFirstToken(block, "\t"), 0);

                                // Cost is stored unscaled with nOutputPrecision.
                                pOutput[step]["Cost"] = (float)Math.Round(val, nOutputPrecision);
                            }
                        }
                        else if (nAssetType == 4) // valve
                        {
                            if (sKeyword == "Valve-Setting")
                            {
                                block = StringHandling.TrimFirstToken(block, "\t");

                                string assetId = StringHandling.GetFirstToken(block, "\t");

                                if (assetId != sAssetID)
                                    continue;

                                block = StringHandling.TrimFirstToken(block, "\t");

                                int step = StringHandling.Str2Int(StringHandling.GetFirstToken(block, "\t"), 0);

                                if (step < 0 || step >= nSteps)
                                    continue;

                                block = StringHandling.TrimFirstToken(block, "\t");

                                double val = StringHandling.Str2Dbl(StringHandling.GetFirstToken(block, "\t"), 0);

                                // The valve setting is stored unscaled with nOutputPrecision.
                                pOutput[step]["Setting"] = (float)Math.Round(val, nOutputPrecision);
                            }
                        }
                        else if (nAssetType == 5)
                        {
                            if (sKeyword == "EPS-Leaking")
                            {
                                block = StringHandling.TrimFirstToken(block, "\t");

                                string assetId = StringHandling.GetFirstToken(block, "\t");

                                if (assetId != sAssetID)
                                    continue;

                                block = StringHandling.TrimFirstToken(block, "\t");

                                int step = StringHandling.Str2Int(StringHandling.GetFirstToken(block, "\t"), 0);

                                if (step < 0 || step >= nSteps)
                                    continue;

                                block = StringHandling.TrimFirstToken(block, "\t");

                                double val = StringHandling.Str2Dbl(StringHandling.GetFirstToken(block, "\t"), 0);

                                // Leakage flow is scaled by the factor from pUnitInfos[1] and
                                // rounded with the flow precision rather than the output
                                // precision.
                                pOutput[step]["Leakage Flow"] = (float)Math.Round(val * volumeDepth, nFlowPrecision);

                                block = StringHandling.TrimFirstToken(block, "\t");

                                val = StringHandling.Str2Dbl(StringHandling.GetFirstToken(block, "\t"), 0);

                                // The second value is cumulative, so the step volume is its
                                // difference from the previous matching record. Cumulative values
                                // 5.0 then 7.5 give step volumes of 5.0 and 2.5. The result
                                // depends on the asset's records appearing in step order, and the
                                // first record's increment equals its own cumulative value because
                                // the running total starts at 0.
                                double leakage = val - total_leakage;

                                // Both leakage volumes are rounded to three decimals, whatever the
                                // precision arguments are.
                                pOutput[step]["Leakage Vol."] = (float)Math.Round(leakage, 3);

                                pOutput[step]["Total Leakage Vol."] = (float)Math.Round(val, 3);

                                total_leakage = val;
                            }
                        }
                    }
                }
                    
            }
            catch (Exception ex)
            {
                // Dictionaries updated before the failure keep their new values; only the return
                // value and the message signal the error.
                sErrMessage = ex.Message;
                return false;
            }

            return true;
        }
        /// <summary>
        /// Reads one quality value per species for every reporting step of a node or link from a
        /// binary multi-species output file. It replaces pOutput with a new list whose dictionaries
        /// are keyed by species name and units. Here nNetworkIndex is one-based. A missing file
        /// returns false with an empty message.
        /// </summary>
        public bool ReadMSXOutputTSData(string sOutputFile, int nAssetType, long nNetworkIndex, ref List<Dictionary<string, float>> pOutput, ref string sErrMessage, int nMSXPrecision = 3)
        {
            sErrMessage = "";

            if (!File.Exists(sOutputFile))
                return false;

            // The file is opened with read-write sharing so it can be read while another process
            // holds it open; the reader and stream are closed in the finally block on every path
            // after this point.
            FileStream fileStream = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            BinaryReader binaryReader = new BinaryReader(fileStream);

            try
            {
                long fileLength = fileStream.Length;

                int magic_num = binaryReader.ReadInt32();
                // The leading integer must equal the expected header value, otherwise the file is
                // rejected before any counts are trusted.
                if (magic_num != 516114521)
                {
                    sErrMessage = "Invalid MSX output file.";
                    return false;
                }

                int verion = binaryReader.ReadInt32();
                // Counts are read as 32-bit integers but kept as long, so the offset products
                // below are worked out in 64 bits.
                long nodeCount = binaryReader.ReadInt32();
                long linkCount = binaryReader.ReadInt32();
                long speciesCount = binaryReader.ReadInt32();
                int unitType = binaryReader.ReadInt32();

                // Each count must be at least one, because the species loop and the offset
                // formulas below depend on all three.
                if (nodeCount < 1)
                {
                    sErrMessage = "0 nodes found.";
                    return false;
                }
                if (linkCount < 1)
                {
                    sErrMessage = "0 links found.";
                    return false;
                }
                if (speciesCount < 1)
                {
                    sErrMessage = "0 species found.";
                    return false;
                }

                string[] speciesNames = new string[speciesCount];
                string[] speciesUnits = new string[speciesCount];
                int[] speciesIDLength = new int[speciesCount];

                long speciesIDTotal = 0;
                // Each species entry is a 4-byte name length, the name itself, and a fixed
                // 16-character unit field whose trailing null padding is trimmed.
                for (long i = 0; i < speciesCount; i++)
                {
                    speciesIDLength[i] = binaryReader.ReadInt32();
                    speciesNames[i] = new string(binaryReader.ReadChars(speciesIDLength[i]));
                    speciesUnits[i] = new string(binaryReader.ReadChars(16));
                    speciesUnits[i] = speciesUnits[i].Trim("\0".ToCharArray());
                    speciesIDTotal += speciesIDLength[i];
                }

                // The number of stored steps sits 12 bytes before the end of the file, so it is
                // read with a seek relative to the end.
                fileStream.Seek(-12, SeekOrigin.End);

                int outputSteps = binaryReader.ReadInt32();


                // Asset types 0, 1 and 2 read from the node block of each step; every other type
                // reads from the link block.
                bool bNodeOutput = nAssetType == 0 || nAssetType == 1 || nAssetType == 2;

                // Step data begins after the six 4-byte header integers (24 bytes), the species
                // names, and 20 bytes per species for the length and unit fields. Two species with
                // 2- and 3-character names give 24 + 5 + 40 = 69.
                long dataStart = 24 + speciesIDTotal + 20 * speciesCount;
                // A step holds one 4-byte float per species for every node and every link.
                long stepLength = (4 * (nodeCount + linkCount) * speciesCount);

                float[,] quality = new float[speciesCount, outputSteps];

                pOutput = new List<Dictionary<string, float>>();

                for (long i = 0; i < outputSteps; i++)
                {
                    long nextDataStart = dataStart + i * stepLength;

                    // A step is kept only if the file extends beyond its end. This stops at the
                    // trailing bytes or at a truncated file, so pOutput can end up with fewer
                    // entries than outputSteps.
                    if (fileLength <= nextDataStart + stepLength)
                        break;

                    Dictionary<string, float> dataList = new Dictionary<string, float>();
                    for (long j = 0; j < speciesCount; j++)
                    {
                        // Inside a step all node values come first, grouped by species, followed
                        // by the link values grouped by species. With 10 nodes, 12 links and 2
                        // species, species 1 of link 3 lies at step start + 4*10*2 + 1*12*4 + 2*4
                        // = 80 + 48 + 8 = 136.
                        long quality_offset = nextDataStart;
                        if (!bNodeOutput)
                            quality_offset += 4 * nodeCount * speciesCount;

                        if (bNodeOutput)
                            quality_offset += j * nodeCount * 4;
                        else
                            quality_offset += j * linkCount * 4;

                        // Subtracting 1 makes nNetworkIndex one-based here, unlike the zero-based
                        // index used by ReadSWMMOutputTSData.
                        fileStream.Seek(quality_offset + (nNetworkIndex - 1) * 4, SeekOrigin.Begin);

                        quality[j, i] = binaryReader.ReadSingle();

                        // The key is the species name, followed by its units in parentheses when
                        // they are non-empty. Two species that give the same key make Add throw,
                        // and the call returns false.
                        string field = speciesNames[j];
                        if (!string.IsNullOrEmpty(speciesUnits[j]))
                            field += " (" + speciesUnits[j] + ")";

                        dataList.Add(field, (float)Math.Round(quality[j, i], nMSXPrecision));
                    }

                    pOutput.Add(dataList);
                }

                return true;
            }
            catch (Exception ex)
            {
                // pOutput has already been replaced, so it keeps the steps read before the
                // failure.
                sErrMessage = ex.Message;
                return false;
            }
            finally
            {
                binaryReader.Close();

                fileStream.Close();
            }
        }


        /// <summary>
        /// Reads the results of one subcatchment, node or link for every reporting step from a
        /// binary output file into a new pOutput list, scaling and rounding each value. Afterwards,
        /// if a companion file named sOutputFile + "2" exists and the asset is a subcatchment or
        /// node, the list is passed to ReadOutput2TSData. Here nNetworkIndex is a zero-based
        /// position within the chosen section. Positive rMaxDepth or rMaxQ adds ratio fields for
        /// links.
        /// </summary>
        public bool ReadSWMMOutputTSData(string sOutputFile, int nAssetType, long nNetworkIndex, ref List<Dictionary<string, float>> pOutput, ref string sErrMessage, double rMaxDepth = 0, double rMaxQ = 0, int nFlowPrecision = 2, int nOutputPrecision = 2, UnitInfo[] pUnitInfos = null)
        {
            sErrMessage = "";

            if (!File.Exists(sOutputFile))
            {
                sErrMessage = "Output file doesn't exist.";

                return false;
            }

            // Opened with read-write sharing; both objects are closed in the finally block on
            // every return path, including the early ones inside try.
            FileStream ufileStream = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader ubinaryReader = new BinaryReader(ufileStream);

            try
            {
                int magic_num = ubinaryReader.ReadInt32();
                // The same header value must appear both at the start and in the last four bytes;
                // either mismatch rejects the file.
                if (magic_num != 516114522)
                {
                    sErrMessage = "Invalid output file.";
                    return false;
                }

                int verion = ubinaryReader.ReadInt32();

                int unit_type = ubinaryReader.ReadInt32();  //0 for CFS, 1 for SI

                int subcatchmentCount = ubinaryReader.ReadInt32();
                int nodeCount = ubinaryReader.ReadInt32();
                int linkCount = ubinaryReader.ReadInt32();
                int pollutantCount = ubinaryReader.ReadInt32();

                // The file is rejected only when all three element counts are below one; a
                // pollutant count of zero is allowed.
                if (subcatchmentCount < 1 && nodeCount < 1 && linkCount < 1)
                {
                    sErrMessage = "Output content is empty.";
                    return false;
                }

                string[] subcatchmentName = null;
                float[] subcatchmentOutput = null;
                // Names are kept in file order, so a zero-based index maps to a name. Each buffer
                // holds one element's floats for a step: 8 per subcatchment, 6 per node and 5 per
                // link, plus one per pollutant.
                if (subcatchmentCount > 0)
                {
                    subcatchmentName = new string[subcatchmentCount];
                    subcatchmentOutput = new float[8 + pollutantCount];
                    for (int i = 0; i < subcatchmentCount; i++)
                    {
                        int subcatchNameLength = ubinaryReader.ReadInt32();
                        subcatchmentName[i] = new string(ubinaryReader.ReadChars(subcatchNameLength));
                    }
                }


                string[] nodeName = null;
                float[] nodeOutput = null;
                double cumulate_rain = 0;
                if (nodeCount > 0)
                {
                    nodeName = new string[nodeCount];
                    nodeOutput = new float[6 + pollutantCount];

                    for (int i = 0; i < nodeCount; i++)
                    {
                        int nodeNameLength = ubinaryReader.ReadInt32();
                        nodeName[i] = new string(ubinaryReader.ReadChars(nodeNameLength));
                    }
                }

                string[] linkName = null;
                float[] linkoutput = null;
                if (linkCount > 0)
                {
                    linkName = new string[linkCount];
                    linkoutput = new float[5 + pollutantCount];
                    for (int i = 0; i < linkCount; i++)
                    {
                        int linkNameLength = ubinaryReader.ReadInt32();
                        linkName[i] = new string(ubinaryReader.ReadChars(linkNameLength));
                    }
                }

                string[] pollutantName = null;
                int[] pollutantUnit = null;
                // All pollutant names come first, followed by one integer unit code per pollutant.
                if (pollutantCount > 0)
                {
                    pollutantName = new string[pollutantCount];
                    pollutantUnit= new int[pollutantCount];
                    for (int i = 0; i < pollutantCount; i++)
                    {
                        int pollCodeLength = ubinaryReader.ReadInt32();
                        pollutantName[i] = new string(ubinaryReader.ReadChars(pollCodeLength));
                    }
                    for(int i=0;i<pollutantCount;i++)
                    {
                        pollutantUnit[i] = ubinaryReader.ReadInt32();
                    }
                }

                // The last 16 bytes hold four integers: the offset of the first step, the number
                // of steps, a length value and a repeat of the header value.
                ufileStream.Seek(-16, SeekOrigin.End);
                long start = ubinaryReader.ReadInt32();
                int steps = ubinaryReader.ReadInt32();
                int length = ubinaryReader.ReadInt32();
                int magic_num2 = ubinaryReader.ReadInt32();
                if (magic_num2 != 516114522)
                {
                    sErrMessage = "Invalid output file.";
                    return false;
                }

                // The 12 bytes just before the first step hold a double and an integer. The
                // integer is later divided by 3600 and multiplied by each step's rainfall to build
                // the cumulative total.
                ufileStream.Seek(start - 4 - 8, SeekOrigin.Begin);
                double reportTimeSecond = ubinaryReader.ReadDouble();

                long reportTimeHour = ubinaryReader.ReadInt32();

                // A non-null pUnitInfos must have at least four entries: index 0 scales flows,
                // index 1 link volume and index 2 node volume.
                float flowUnitConv = 1;
                float lengthUnitConv = 1;
                float volumeUnitConv = 1;
                float qualityUnitConv = 1;
                if(pUnitInfos!=null)
                {
                    flowUnitConv = (float)pUnitInfos[0].Factor;
                    volumeUnitConv = (float)pUnitInfos[2].Factor;
                    lengthUnitConv = (float)pUnitInfos[1].Factor;
                    qualityUnitConv = (float)pUnitInfos[3].Factor;
                }
 
                SWMMOutputSectionType outputType = SWMMModelInfo.GetOutputSectionType(nAssetType);// 0-subcat;1-node;2-link

                pOutput = new List<Dictionary<string, float>>();
                for (long i = 0; i < steps; i++)
                {
                    // Every step record has the same size: 8 bytes, then 4 bytes per value for
                    // every subcatchment, node and link, then 60 bytes. With 1 pollutant, 2
                    // subcatchments, 3 nodes and 4 links that is 8 + 72 + 84 + 96 + 60 = 320 bytes
                    // per step.
                    long nextStart = start + i * (8 + 4 * (8 + pollutantCount) * subcatchmentCount + 4 * (6 + pollutantCount) * nodeCount + 4 * (5 + pollutantCount) * linkCount + 20 * 3);

                    // The asset's record is reached by skipping the 8 leading bytes and every
                    // earlier section and element. In the example above, node index 1 starts 8 +
                    // 72 + 28 = 108 bytes into its step.
                    if (outputType == SWMMOutputSectionType.Subcatchment)
                        nextStart += 2 * 4 + 4 * (8 + pollutantCount) * nNetworkIndex;
                    else if (outputType == SWMMOutputSectionType.Node)
                        nextStart += 2 * 4 + 4 * (8 + pollutantCount) * subcatchmentCount + 4 * (6 + pollutantCount) * nNetworkIndex;
                    else
                        nextStart += 2 * 4 + 4 * (8 + pollutantCount) * subcatchmentCount + 4 * (6 + pollutantCount) * nodeCount + 4 * (5 + pollutantCount) * nNetworkIndex;

                    ufileStream.Seek(nextStart, SeekOrigin.Begin);
                    if (outputType == SWMMOutputSectionType.Subcatchment)
                    {
                        for (int ii = 0; ii < 8 + pollutantCount; ii++)
                            subcatchmentOutput[ii] = ubinaryReader.ReadSingle();

                        Dictionary<string, float> dataList = new Dictionary<string, float>();

                        dataList.Add("Rainfall", (float)Math.Round(subcatchmentOutput[0], nOutputPrecision));
                        // The cumulative value is stored before the current step is added, so step
                        // 0 shows 0 and each later step shows the total through the previous step.
                        // A rainfall of 2.0 with an interval value of 900 adds 2.0 * 0.25 = 0.5.
                        dataList.Add("Cumul. Rainfall", (float)Math.Round(cumulate_rain, nOutputPrecision));

                        cumulate_rain += subcatchmentOutput[0] * (reportTimeHour / 3600d);

                        dataList.Add("Snow Depth", (float)Math.Round(subcatchmentOutput[1], nOutputPrecision));
                        dataList.Add("Evaporation", (float)Math.Round(subcatchmentOutput[2], nOutputPrecision));
                        dataList.Add("Infiltration", (float)Math.Round(subcatchmentOutput[3], nOutputPrecision));
                        // Only the two flow values use the flow factor and flow precision; the
                        // other subcatchment values are rounded without scaling.
                        dataList.Add("Runoff", (float)Math.Round(subcatchmentOutput[4] * flowUnitConv, nFlowPrecision));
                        dataList.Add("GW Flow", (float)Math.Round(subcatchmentOutput[5] * flowUnitConv, nFlowPrecision));
                        dataList.Add("GW Elv", (float)Math.Round(subcatchmentOutput[6], nOutputPrecision));
                        dataList.Add("Soil Moisture", (float)Math.Round(subcatchmentOutput[7], nOutputPrecision));

                        for (int j = 0; j < pollutantCount; j++)
                        {
                            // Pollutant names become dictionary keys, so a name that repeats a
                            // fixed label or another pollutant makes Add throw, and the call
                            // returns false.
                            dataList.Add(pollutantName[j], (float)Math.Round(subcatchmentOutput[8 + j], nOutputPrecision));
                        }

                        pOutput.Add(dataList);
                    }
                    else if (outputType == SWMMOutputSectionType.Node)
                    {
                        for (int ii = 0; ii < 6 + pollutantCount; ii++)
                            nodeOutput[ii] = ubinaryReader.ReadSingle();

                        Dictionary<string, float> dataList = new Dictionary<string, float>();

                        dataList.Add("Depth", (float)Math.Round(nodeOutput[0], nOutputPrecision));
                        dataList.Add("Head", (float)Math.Round(nodeOutput[1], nOutputPrecision));
                        // Node volume uses the factor from index 2, and the three flows use index
                        // 0 with the flow precision.
                        dataList.Add("Volume", (float)Math.Round(nodeOutput[2] * volumeUnitConv, nOutputPrecision));
                        dataList.Add("Lateral Inflow", (float)Math.Round(nodeOutput[3] * flowUnitConv, nFlowPrecision));
                        dataList.Add("Total Inflow", (float)Math.Round(nodeOutput[4] * flowUnitConv, nFlowPrecision));
                        dataList.Add("Flooding", (float)Math.Round(nodeOutput[5] * flowUnitConv, nFlowPrecision));

                        for (int j = 0; j < pollutantCount; j++)
                        {
                            dataList.Add(pollutantName[j], (float)Math.Round(nodeOutput[6 + j], nOutputPrecision));
                        }

                        pOutput.Add(dataList);
                    }
                    else
                    {
                        // This branch handles every section type that is neither a subcatchment
                        // nor a node.
                        for (int ii = 0; ii < 5 + pollutantCount; ii++)
                            linkoutput[ii] = ubinaryReader.ReadSingle();

                        Dictionary<string, float> dataList = new Dictionary<string, float>();

                        dataList.Add("Flow", (float)Math.Round(linkoutput[0] * flowUnitConv, nFlowPrecision));
                        dataList.Add("Depth", (float)Math.Round(linkoutput[1], nOutputPrecision));
                        dataList.Add("Velocity", (float)Math.Round(linkoutput[2], nOutputPrecision));
                        // Link volume is scaled by the factor from pUnitInfos[1].
                        dataList.Add("Volume", (float)Math.Round(linkoutput[3] * lengthUnitConv, nOutputPrecision));
                        // With a positive rMaxDepth, Capacity is worked out as depth divided by
                        // rMaxDepth instead of taking the file's fifth link value. A depth of 0.3
                        // with rMaxDepth 0.6 gives 0.5, which is also stored as d/D.
                        if (rMaxDepth > 0)
                        {
                            dataList.Add("Capacity", (float)Math.Round((linkoutput[1] / rMaxDepth), nOutputPrecision));                      
                        }
                        else
                            dataList.Add("Capacity", (float)Math.Round(linkoutput[4], nOutputPrecision));

                        if (rMaxDepth > 0)
                        {
                            dataList.Add("d/D", (float)Math.Round((linkoutput[1] / rMaxDepth), nOutputPrecision)); 
                        }

                        // q/Q divides the flow exactly as read from the file, before flowUnitConv
                        // is applied.
                        if (rMaxQ > 0)
                        {
                            dataList.Add("q/Q", (float)Math.Round((linkoutput[0] / rMaxQ), nOutputPrecision));            
                        }

                        for (int j = 0; j < pollutantCount; j++)
                        {
                            dataList.Add(pollutantName[j], (float)Math.Round(linkoutput[5 + j], nOutputPrecision));
                        }

                        pOutput.Add(dataList);
                    }                   
                }

                // output2
                string sOutput2File = sOutputFile + "2";
                // Only subcatchments and nodes are looked up in the companion file. The asset name
                // comes from the zero-based index and stays null when the index is out of range.
                if (File.Exists(sOutput2File) && (outputType==SWMMOutputSectionType.Subcatchment || outputType==SWMMOutputSectionType.Node))
                {
                    string sAssetName = null;
                    if (outputType == SWMMOutputSectionType.Subcatchment)
                    {
                        if (nNetworkIndex >= 0 && nNetworkIndex < subcatchmentCount)
                            sAssetName = subcatchmentName[nNetworkIndex];
                    }
                    else if (outputType == SWMMOutputSectionType.Node)
                    {
                        if (nNetworkIndex >= 0 && nNetworkIndex < nodeCount)
                            sAssetName = nodeName[nNetworkIndex];
                    }

                    // The list built above is passed on by reference; a false result is returned
                    // as is, with whatever message was set in sErrMessage.
                    if (!ReadOutput2TSData(sOutput2File, nAssetType, nNetworkIndex, sAssetName, ref pOutput, ref sErrMessage, nFlowPrecision, nOutputPrecision, pUnitInfos))                 
                        return false;
                }
            }
            catch (Exception ex)
            {
                sErrMessage = ex.Message;
                return false;
            }
            finally
            {
                ubinaryReader.Close();
                ufileStream.Close();
            }
            return true;
        }


        /// <summary>
        /// Reads system-wide totals for every reporting step into a new pOutput list. These are the
        /// 15 floats stored at the end of each step record, after all subcatchment, node and link
        /// values.
        /// </summary>
        public bool ReadSWMMsystemOutputTSData(string sOutputFile, ref List<Dictionary<string, float>> pOutput, ref string sErrMessage, int nFlowPrecision = 2, int nOutputPrecision = 2, UnitInfo[] pUnitInfos = null)
        {
            sErrMessage = "";

            if (!File.Exists(sOutputFile))
            {
                sErrMessage = "Output file doesn't exist.";

                return false;
            }

            FileStream ufileStream = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            BinaryReader ubinaryReader = new BinaryReader(ufileStream);

            try
            {
                int magic_num = ubinaryReader.ReadInt32();
                if (magic_num != 516114522)
                {
                    sErrMessage = "Invalid output file.";
                    return false;
                }

                int verion = ubinaryReader.ReadInt32();

                int unit_type = ubinaryReader.ReadInt32();  //0 for CFS, 1 for SI

                int num_subcatch = ubinaryReader.ReadInt32();
                int num_nodes = ubinaryReader.ReadInt32();
                int num_links = ubinaryReader.ReadInt32();
                int num_pollutants = ubinaryReader.ReadInt32();

                // As in the single-asset reader, the file is rejected only when all three element
                // counts are below one.
                if (num_subcatch < 1 && num_nodes < 1 && num_links < 1)
                {
                    sErrMessage = "Output content is empty.";
                    return false;
                }

                string[] outsubcatch = null;
                float[] output_subcatch = null;
                if (num_subcatch > 0)
                {
                    outsubcatch = new string[num_subcatch];
                    output_subcatch = new float[8 + num_pollutants];
                    for (int i = 0; i < num_subcatch; i++)
                    {
                        int subcatchNameLength = ubinaryReader.ReadInt32();
                        outsubcatch[i] = new string(ubinaryReader.ReadChars(subcatchNameLength));
                    }
                }

                string[] outnode = null;
                float[] output = null;
                if (num_nodes > 0)
                {
                    outnode = new string[num_nodes];
                    output = new float[6 + num_pollutants];

                    for (int i = 0; i < num_nodes; i++)
                    {
                        int nodeNameLength = ubinaryReader.ReadInt32();
                        outnode[i] = new string(ubinaryReader.ReadChars(nodeNameLength));
                    }
                }

                string[] outlink = null;
                float[] tmp_output_link = null;
                if (num_links > 0)
                {
                    outlink = new string[num_links];
                    tmp_output_link = new float[5 + num_pollutants];
                    for (int i = 0; i < num_links; i++)
                    {
                        int linkNameLength = ubinaryReader.ReadInt32();
                        outlink[i] = new string(ubinaryReader.ReadChars(linkNameLength));
                    }
                }

                string[] outpollutantName = null;
                int[] outpollutantUnit = null;
                if (num_pollutants > 0)
                {
                    outpollutantName = new string[num_pollutants];
                    outpollutantUnit = new int[num_pollutants];

                    for (int i = 0; i < num_pollutants; i++)
                    {
                        int pollCodeLength = ubinaryReader.ReadInt32();
                        outpollutantName[i] = new string(ubinaryReader.ReadChars(pollCodeLength));
                    }
                    for (int i = 0; i < num_pollutants; i++)
                    {
                        outpollutantUnit[i] = ubinaryReader.ReadInt32();
                    }
                }

                // The trailing 16 bytes give the offset of the first step, the step count and a
                // second copy of the header value, which must match.
                ufileStream.Seek(-16, SeekOrigin.End);
                long start = ubinaryReader.ReadInt32();
                int steps = ubinaryReader.ReadInt32();
                int length = ubinaryReader.ReadInt32();
                int magic_num2 = ubinaryReader.ReadInt32();
                if (magic_num2 != 516114522)
                {
                    sErrMessage = "Invalid output file.";
                    return false;
                }

                // A non-null pUnitInfos must have at least three entries: index 0 scales the flow
                // totals and index 2 scales storage.
                float flowUnitConv = 1;
                float volumeUnitConv = 1;
                if (pUnitInfos != null)
                {
                    flowUnitConv = (float)pUnitInfos[0].Factor;
                    volumeUnitConv = (float)pUnitInfos[2].Factor;
                }

                SWMMOutputSectionType outputType = SWMMOutputSectionType.System;

                pOutput = new List<Dictionary<string, float>>();

                float[] item_to_save = new float[15];
                for (long i = 0; i < steps; i++)
                {
                    // The step size uses the same formula as the single-asset reader; its last 60
                    // bytes are the 15 four-byte system values read below.
                    long nextStart = start + i * (8 + 4 * (8 + num_pollutants) * num_subcatch + 4 * (6 + num_pollutants) * num_nodes + 4 * (5 + num_pollutants) * num_links + 20 * 3);

                    // The system block starts after the 8 leading bytes and every element value.
                    // With the 320-byte steps of the earlier example it begins 8 + 72 + 84 + 96 =
                    // 260 bytes into each step.
                    nextStart += 2 * 4 + 4 * (8 + num_pollutants) * num_subcatch + 4 * (6 + num_pollutants) * num_nodes + 4 * (5 + num_pollutants) * num_links;

                    ufileStream.Seek(nextStart, SeekOrigin.Begin);

                    // The buffer is reused on every step; its values are copied into a new
                    // dictionary each time.
                    for (int ii = 0; ii < 15; ii++)
                        item_to_save[ii] = ubinaryReader.ReadSingle();

                    Dictionary<string, float> dataList = new Dictionary<string, float>();

                    dataList.Add("Temperature", (float)Math.Round(item_to_save[0], nOutputPrecision));
                    dataList.Add("Rainfall", (float)Math.Round(item_to_save[1], nOutputPrecision));
                    dataList.Add("Snow Depth", (float)Math.Round(item_to_save[2], nOutputPrecision));
                    dataList.Add("Loss Rate", (float)Math.Round(item_to_save[3], nOutputPrecision));
                    dataList.Add("Runoff", (float)Math.Round(item_to_save[4] * flowUnitConv, nFlowPrecision));
                    dataList.Add("DWF", (float)Math.Round(item_to_save[5] * flowUnitConv, nFlowPrecision));
                    dataList.Add("GW Inflow", (float)Math.Round(item_to_save[6] * flowUnitConv, nFlowPrecision));
                    dataList.Add("RDII", (float)Math.Round(item_to_save[7] * flowUnitConv, nFlowPrecision));
                    dataList.Add("Direct Inflow", (float)Math.Round(item_to_save[8] * flowUnitConv, nFlowPrecision));
                    dataList.Add("Total Inflow", (float)Math.Round(item_to_save[9] * flowUnitConv, nFlowPrecision));
                    dataList.Add("Flooding", (float)Math.Round(item_to_save[10] * flowUnitConv, nFlowPrecision));
                    dataList.Add("Outflow", (float)Math.Round(item_to_save[11] * flowUnitConv, nFlowPrecision));
                    dataList.Add("Storage", (float)Math.Round(item_to_save[12] * volumeUnitConv, nOutputPrecision));
                    dataList.Add("Evaporation", (float)Math.Round(item_to_save[13], nOutputPrecision));
                    dataList.Add("PET", (float)Math.Round(item_to_save[14], nOutputPrecision));

                    pOutput.Add(dataList);
                }
            }
            catch (Exception ex)
            {
                sErrMessage = ex.Message;
                return false;
            }
            finally
            {
                ubinaryReader.Close();
                ufileStream.Close();
            }
            return true;
        }

        /// <summary>
        /// Reads one quality float per node and per link for every reporting step from a binary
        /// network output file into two new arrays indexed [element, step]. A missing file returns
        /// false with an empty message.
        /// </summary>
        public bool ReadOutputQualityData(string sOutputFile, ref float[,] rNodeQuality, ref float[,] rLinkQuality, ref string sErrMessage)
        {
            sErrMessage = "";

            if (!File.Exists(sOutputFile))
                return false;

            FileStream fileStream = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

            BinaryReader binaryReader = new BinaryReader(fileStream);

            try
            {
                long fileLength = fileStream.Length;

                int magicNumber = binaryReader.ReadInt32();
                // The leading integer must equal the expected header value before any of the
                // counts are trusted.
                if (magicNumber != 516114521)
                {
                    sErrMessage = "Invalid output file.";

                    return false;
                }

                // The seven header integers are read in sequence; the node, tank, link and pump
                // counts drive the offsets below.
                int version = binaryReader.ReadInt32();
                int nodeCount = binaryReader.ReadInt32();
                int tankCount = binaryReader.ReadInt32();
                int linkCount = binaryReader.ReadInt32();
                int pumpCount = binaryReader.ReadInt32();
                int valveCount = binaryReader.ReadInt32();

                // The three reporting-time integers are read from the fixed byte position 48.
                fileStream.Seek(48, SeekOrigin.Begin);

                int reportStart = binaryReader.ReadInt32();
                int reportStep = binaryReader.ReadInt32();
                int reportDuration = binaryReader.ReadInt32();

                // A zero step would make the division below throw, and a negative one would give a
                // meaningless step count.
                if (reportStep <= 0)
                {
                    sErrMessage = "Invalid reporting time step.";

                    return false;
                }

                // Both ends of the period are counted: a start of 0, a step of 3600 and a duration
                // of 86400 give 86400 / 3600 + 1 = 25 steps.
                int steps = (reportDuration - reportStart) / reportStep;
                steps++;

                // The offset where results begin is computed from the element counts. section1Len
                // adds 28 bytes per pump plus 4 further bytes before the first step.
                long dataStartOffset = (884 + 32 * nodeCount + 32 * linkCount + 12 * linkCount + 8 * tankCount + 4 * nodeCount + 8 * linkCount);
                long section1Len = (28 * pumpCount + 4);

                // Each step holds 16 bytes per node and 32 bytes per link, so 5 nodes and 6 links
                // give 80 + 192 = 272 bytes per step.
                long outputLen = (16 * nodeCount + 32 * linkCount);

                // Both arrays are replaced before reading, so columns for steps that are never
                // read stay zero.
                rNodeQuality = new float[nodeCount, steps];
                rLinkQuality = new float[linkCount, steps];

                for (long stepIdx = 0; stepIdx < steps; stepIdx++)
                {
                    long stepStartOffset = dataStartOffset + section1Len + outputLen * stepIdx;

                    // Reading stops once the file does not extend past the end of a step, which
                    // leaves the remaining columns at zero.
                    if (fileLength <= stepStartOffset + outputLen)
                        break;

                    // Node quality values begin after 12 bytes per node in the step, that is,
                    // after three earlier 4-byte values for every node.
                    fileStream.Seek(stepStartOffset + 12 * nodeCount, SeekOrigin.Begin);

                    long nodeIdx = 0;
                    while (nodeIdx < nodeCount)
                    {
                        rNodeQuality[nodeIdx, stepIdx] = binaryReader.ReadSingle();
                        nodeIdx++;
                    }

                    // Link quality values begin after the 16 bytes per node and three 4-byte
                    // values for every link.
                    fileStream.Seek(stepStartOffset + 16 * nodeCount + 12 * linkCount, SeekOrigin.Begin);

                    long linkIdx = 0;
                    while (linkIdx < linkCount)
                    {
                        rLinkQuality[linkIdx, stepIdx] = binaryReader.ReadSingle();
                        linkIdx++;
                    }
                }


                return true;
            }
            catch (Exception ex)
            {
                // The arrays have already been assigned, so they keep whatever was read before the
                // failure.
                sErrMessage = ex.Message;
                return false;
            }
            finally
            {
                binaryReader.Close();

                fileStream.Close();
            }
        } 
        #endregion
    }
}
