/*
 * Reads the SWMM binary output file and turns its raw values into per-asset results.
 * ReadOutputHeader checks the magic number at both ends of the file, reads the object counts and
 * IDs, and skips the property records to reach the variable counts, start date and report step;
 * every reader then finds a period with ResultsOffset + PeriodSize * period. Each asset's
 * NetworkIndex is its AssetId's position in its file section, set by PopulateNetworkIndex or
 * inside ReadOutputSummary. ReadOutputBinary fills Output per period, ReadOutputSummary folds all
 * periods into Summary arrays, and UpdateDesignDD and UpdateDesignCapacity read those results
 * afterwards.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Editor.SWMM;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyneTra.Core.SWMM
{
    /// <summary>
    /// Reads results from the SWMM5 binary output file: opening records (magic number 516114522,
    /// version, flow units, object counts), object IDs, pollutant units, object properties, the
    /// reported variables, the start date and report step, one block per reporting period, and
    /// the closing records (IDs, properties and results offsets, period count, error code, magic
    /// number).
    /// </summary>
    public partial class SWMMModelInfo
    {
        /// <summary>
        /// Both the first and the last 4-byte integer of a valid file must equal this value.
        /// </summary>
        public const int SWMM_Output_Magic_Number = 516114522;

        /// <summary>The parts of an output file that locate each period's values.</summary>
        private class SWMMOutputFile
        {
            public int FlowUnit;
            /// <summary>
            /// Each array is in file order, so an ID's position is the NetworkIndex that
            /// SetNetworkIndex gives the matching asset.
            /// </summary>
            public string[] SubcatchIDs, NodeIDs, LinkIDs, PollutantIDs;
            /// <summary>
            /// Values stored per object of each kind in every period; ReadSection names the ones
            /// past its fixed name list after the pollutants.
            /// </summary>
            public int SubcatchVars, NodeVars, LinkVars, SysVars;
            public double StartDate;
            /// <summary>
            /// Used as a length in seconds: ReadOutputSummary multiplies rates by it and divides by
            /// 3600 for hours.
            /// </summary>
            public int ReportStep;
            /// <summary>
            /// Absolute byte position of the first period block, taken from the closing records.
            /// </summary>
            public long ResultsOffset;
            public int Periods;
            public int ErrorCode;

            /// <summary>
            /// Each period holds an 8-byte date and then one 4-byte float per variable per object,
            /// plus the system variables. For example, 2 subcatchments with 8 variables, 3 nodes
            /// with 6, 1 link with 5 and 15 system variables give 8 + 4 * 54 = 224 bytes.
            /// </summary>
            public long PeriodSize => 8 + 4L * (SubcatchIDs.Length * SubcatchVars + NodeIDs.Length * NodeVars + LinkIDs.Length * LinkVars + SysVars);
        }

        /// <summary>
        /// Reads the closing records before the opening ones, because the IDs offset, results
        /// offset and period count are stored only at the end. Returns null and sets sErrMessage on
        /// a bad magic number or a truncated file. Other read errors throw to the caller.
        /// </summary>
        private static SWMMOutputFile ReadOutputHeader(BinaryReader pReader, ref string sErrMessage)
        {
            Stream pStream = pReader.BaseStream;
            // 52 bytes is the seven opening integers (28 bytes) plus the six closing integers (24
            // bytes); a shorter file can't hold both.
            if (pStream.Length < 52)
            {
                sErrMessage = "Invalid output file.";
                return null;
            }
            // The closing records are six integers: IDs offset, properties offset (skipped),
            // results offset, period count, error code and magic number.
            pStream.Seek(-24, SeekOrigin.End);
            long nIDOffset = pReader.ReadInt32();
            pReader.ReadInt32();
            long nResultsOffset = pReader.ReadInt32();
            int nPeriods = pReader.ReadInt32();
            int nErrorCode = pReader.ReadInt32();
            int nEndMagic = pReader.ReadInt32();

            pStream.Seek(0, SeekOrigin.Begin);
            // The file is rejected unless both the leading and the trailing integer match.
            if (pReader.ReadInt32() != SWMM_Output_Magic_Number || nEndMagic != SWMM_Output_Magic_Number)
            {
                sErrMessage = "Invalid output file.";
                return null;
            }
            SWMMOutputFile pFile = new SWMMOutputFile();
            // The version is read only to move on to the flow unit.
            pReader.ReadInt32(); // version
            pFile.FlowUnit = pReader.ReadInt32();
            int nSubcatch = pReader.ReadInt32();
            int nNode = pReader.ReadInt32();
            int nLink = pReader.ReadInt32();
            int nPollut = pReader.ReadInt32();

            // IDs are length-prefixed and stored in the order subcatchments, nodes, links,
            // pollutants, so the four reads must keep this order.
            pStream.Seek(nIDOffset, SeekOrigin.Begin);
            pFile.SubcatchIDs = ReadIDs(pReader, nSubcatch);
            pFile.NodeIDs = ReadIDs(pReader, nNode);
            pFile.LinkIDs = ReadIDs(pReader, nLink);
            pFile.PollutantIDs = ReadIDs(pReader, nPollut);

            // The reporting variables and the start date stand just before the results.
            int nVarBytes = 0;
            // Rewinds to the IDs and skips each one by its length prefix, landing on the record
            // that follows the last pollutant ID.
            pStream.Seek(nIDOffset, SeekOrigin.Begin);
            for (int i = 0; i < nSubcatch + nNode + nLink + nPollut; i++) pStream.Seek(pReader.ReadInt32(), SeekOrigin.Current);
            // Skips one integer per pollutant, the pollutant units.
            pStream.Seek(4L * nPollut, SeekOrigin.Current);
            // Three property records follow, for subcatchments, nodes and links: a count, that
            // many property codes, then that many values per object. For example, 3 node
            // properties and 10 nodes skip 4*3 + 4*3*10 = 132 bytes.
            for (int i = 0; i < 3; i++)
            {
                int nProps = pReader.ReadInt32();
                int nCount = i == 0 ? nSubcatch : (i == 1 ? nNode : nLink);
                pStream.Seek(4L * nProps + 4L * nProps * nCount, SeekOrigin.Current);
            }
            int[] pVarCounts = new int[4];
            // Four variable records follow, for subcatchments, nodes, links and the system: a
            // count and then that many variable codes, which are skipped.
            for (int i = 0; i < 4; i++)
            {
                pVarCounts[i] = pReader.ReadInt32();
                pStream.Seek(4L * pVarCounts[i], SeekOrigin.Current);
                nVarBytes += 4 + 4 * pVarCounts[i];
            }
            pFile.SubcatchVars = pVarCounts[0];
            pFile.NodeVars = pVarCounts[1];
            pFile.LinkVars = pVarCounts[2];
            pFile.SysVars = pVarCounts[3];
            // The start date and report step follow the last variable record directly.
            pFile.StartDate = pReader.ReadDouble();
            pFile.ReportStep = pReader.ReadInt32();
            pFile.ResultsOffset = nResultsOffset;
            pFile.Periods = nPeriods;
            pFile.ErrorCode = nErrorCode;
            // Every period block must end before the 24 closing bytes. For example, ResultsOffset
            // 1000, PeriodSize 224 and 10 periods need the file to be at least 1000 + 2240 + 24
            // bytes long.
            if (pFile.ResultsOffset + pFile.PeriodSize * nPeriods > pStream.Length - 24)
            {
                sErrMessage = "The output file is incomplete.";
                return null;
            }
            return pFile;
        }

        /// <summary>
        /// Each ID is a 4-byte byte count followed by that many UTF-8 bytes; the reader is left
        /// just past the last ID.
        /// </summary>
        private static string[] ReadIDs(BinaryReader pReader, int nCount)
        {
            string[] pIDs = new string[nCount];
            for (int i = 0; i < nCount; i++)
            {
                int nLength = pReader.ReadInt32();
                pIDs[i] = System.Text.Encoding.UTF8.GetString(pReader.ReadBytes(nLength));
            }
            return pIDs;
        }

        /// <summary>
        /// Reads from the current position, so the caller must seek first; a short file throws, and
        /// every public caller catches that and reports it as sErrMessage.
        /// </summary>
        private static float[] ReadFloats(BinaryReader pReader, int nCount)
        {
            float[] pValues = new float[nCount];
            for (int i = 0; i < nCount; i++) pValues[i] = pReader.ReadSingle();
            return pValues;
        }

        /// <summary>Opens the output file and reads its header; null with sErrMessage when it can't.</summary>
        private static SWMMOutputFile OpenOutput(string sOutputFile, out BinaryReader pReader, ref string sErrMessage)
        {
            // The out parameter is assigned first, so the caller's finally can close whatever was
            // opened on every path.
            pReader = null;
            if (!File.Exists(sOutputFile))
            {
                sErrMessage = "Output file doesn't exist.";
                return null;
            }
            // FileShare.ReadWrite lets the file be read while another process still has it open
            // for writing.
            pReader = new BinaryReader(new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite));
            // On a header failure the reader is still handed back through pReader, and the caller
            // closes it.
            return ReadOutputHeader(pReader, ref sErrMessage);
        }

        /// <summary>
        /// Sets each asset's NetworkIndex to its zero-based position in its section of the output
        /// file (subcatchments, nodes or links); -1 for an asset the file doesn't hold.
        /// </summary>
        public bool PopulateNetworkIndex(string sOutputFile, ref string sErrMessage)
        {
            sErrMessage = "";
            BinaryReader pReader = null;
            try
            {
                SWMMOutputFile pFile = OpenOutput(sOutputFile, out pReader, ref sErrMessage);
                if (pFile == null) return false;
                // Each kind is matched only against its own section, so a node and a link with the
                // same ID get independent indexes.
                SetNetworkIndex(GetNodes().Select(n => n.Asset), pFile.NodeIDs);
                SetNetworkIndex(GetLinks().Select(l => l.Asset), pFile.LinkIDs);
                SetNetworkIndex(Subcatchments ?? new List<Subcatchment>(), pFile.SubcatchIDs);
                return true;
            }
            catch (Exception ex)
            {
                sErrMessage = ex.Message;
                return false;
            }
            finally
            {
                // Closes the reader on the early return, on success and after an exception alike.
                pReader?.Close();
            }
        }

        /// <summary>
        /// Maps each ID to its position in the file; with duplicate IDs the last position wins. An
        /// asset whose ID is absent gets -1. A null AssetId is looked up as an empty string,
        /// because Dictionary throws on a null key.
        /// </summary>
        private static void SetNetworkIndex(IEnumerable<IAsset> pAssets, string[] pIDs)
        {
            Dictionary<string, int> pIndex = new Dictionary<string, int>();
            for (int i = 0; i < pIDs.Length; i++) pIndex[pIDs[i]] = i;
            foreach (IAsset pAsset in pAssets)
                pAsset.NetworkIndex = pIndex.TryGetValue(pAsset.AssetId ?? "", out int n) ? n : -1;
        }

        /// <summary>
        /// Names of the leading variables of each kind, in file order; the scale lambdas in
        /// ReadOutputBinary and the v[...] reads in ReadOutputSummary depend on these positions.
        /// </summary>
        private static readonly string[] m_pSubcatchVarNames = { "Rainfall", "Snow Depth", "Evaporation", "Infiltration", "Runoff", "GW Flow", "GW Elv", "Soil Moisture" };
        private static readonly string[] m_pNodeVarNames = { "Depth", "Head", "Volume", "Lateral Inflow", "Total Inflow", "Flooding" };
        private static readonly string[] m_pLinkVarNames = { "Flow", "Depth", "Velocity", "Volume", "Capacity" };

        /// <summary>
        /// Reads the results of one reporting period (nTimeStep from 0), or of all periods when
        /// nTimeStep is -1, into each asset's Output: one dictionary per period keyed by the
        /// variable names and then the pollutant names. NetworkIndex must be set
        /// (PopulateNetworkIndex). pUnitInfos scales flows (slot 0), link volumes (1) and node
        /// volumes (2).
        /// </summary>
        public bool ReadOutputBinary(string sOutputFile, int nTimeStep, ref string sErrMessage, bool bNeedRefreshCache = false, int nFlowPrecision = 2, int nOutputPrecision = 2, UnitInfo[] pUnitInfos = null)
        {
            sErrMessage = "";
            BinaryReader pReader = null;
            try
            {
                SWMMOutputFile pFile = OpenOutput(sOutputFile, out pReader, ref sErrMessage);
                if (pFile == null) return false;
                // Valid values run from -1 to Periods - 1; with 96 periods, 95 is the last step
                // that can be read.
                if (nTimeStep >= pFile.Periods || nTimeStep < -1)
                {
                    sErrMessage = "Invalid time step index.";
                    return false;
                }
                // -1 expands to every period; otherwise only one period is read, so Output then
                // holds a single dictionary, at index 0.
                int nStart = nTimeStep < 0 ? 0 : nTimeStep;
                int nEnd = nTimeStep < 0 ? pFile.Periods - 1 : nTimeStep;

                float rFlowFactor = Factor(pUnitInfos, 0), rLinkVolFactor = Factor(pUnitInfos, 1), rNodeVolFactor = Factor(pUnitInfos, 2);
                var pNodes = GetNodes().Select(n => n.Asset).ToList();
                var pLinks = GetLinks().Select(l => l.Asset).ToList();
                var pSubcatchments = (Subcatchments ?? new List<Subcatchment>()).Cast<IAsset>().ToList();
                foreach (IAsset pAsset in pNodes.Concat(pLinks).Concat(pSubcatchments))
                {
                    // Every asset gets a new list, even one the file lacks, so results from an
                    // earlier read never remain; such an asset keeps an empty list.
                    pAsset.Output = new List<Dictionary<string, float>>();
                    pAsset.SetTimeStep(0);
                }

                for (int nPeriod = nStart; nPeriod <= nEnd; nPeriod++)
                {
                    // The added 8 skips the period's date; the sections follow in the order
                    // subcatchments, nodes, links, and the system values are never read.
                    long nPos = pFile.ResultsOffset + pFile.PeriodSize * nPeriod + 8;
                    // Runoff and GW Flow (indexes 4 and 5) are flows: they are scaled by the flow
                    // factor and rounded to nFlowPrecision. For example, 1.234 with factor 2
                    // becomes 2.47.
                    ReadSection(pReader, nPos, pFile.SubcatchVars, pFile.SubcatchIDs.Length, pSubcatchments, m_pSubcatchVarNames, pFile.PollutantIDs,
                        (i, r) => Math.Round(r * (i == 4 || i == 5 ? rFlowFactor : 1), i == 4 || i == 5 ? nFlowPrecision : nOutputPrecision));
                    // Advances past the whole subcatchment section, whichever assets matched, to
                    // reach the node section.
                    nPos += 4L * pFile.SubcatchVars * pFile.SubcatchIDs.Length;
                    // Lateral Inflow, Total Inflow and Flooding (indexes 3 to 5) take the flow
                    // factor and flow precision; Volume (index 2) takes the node volume factor.
                    ReadSection(pReader, nPos, pFile.NodeVars, pFile.NodeIDs.Length, pNodes, m_pNodeVarNames, pFile.PollutantIDs,
                        (i, r) => Math.Round(r * (i >= 3 && i <= 5 ? rFlowFactor : (i == 2 ? rNodeVolFactor : 1)), i >= 3 && i <= 5 ? nFlowPrecision : nOutputPrecision));
                    nPos += 4L * pFile.NodeVars * pFile.NodeIDs.Length;
                    // Flow (index 0) takes the flow factor and flow precision; Volume (index 3)
                    // takes the link volume factor.
                    ReadSection(pReader, nPos, pFile.LinkVars, pFile.LinkIDs.Length, pLinks, m_pLinkVarNames, pFile.PollutantIDs,
                        (i, r) => Math.Round(r * (i == 0 ? rFlowFactor : (i == 3 ? rLinkVolFactor : 1)), i == 0 ? nFlowPrecision : nOutputPrecision));
                }
                return true;
            }
            catch (Exception ex)
            {
                sErrMessage = ex.Message;
                return false;
            }
            finally
            {
                pReader?.Close();
            }
        }

        private static float Factor(UnitInfo[] pUnitInfos, int nIndex)
        {
            // A missing, null or zero slot gives 1, so values are left unscaled rather than
            // zeroed.
            if (pUnitInfos == null || pUnitInfos.Length <= nIndex || pUnitInfos[nIndex] == null || pUnitInfos[nIndex].Factor == 0) return 1;
            return (float)pUnitInfos[nIndex].Factor;
        }

        /// <summary>
        /// Seeks each asset's row on its own, at nPos + 4 * nVars * NetworkIndex; with 6 variables,
        /// index 3 starts 72 bytes in. An asset outside the section gets no dictionary for that
        /// period.
        /// </summary>
        private static void ReadSection(BinaryReader pReader, long nPos, int nVars, int nCount, List<IAsset> pAssets, string[] pNames, string[] pPollutants, Func<int, float, double> pScale)
        {
            foreach (IAsset pAsset in pAssets)
            {
                if (pAsset.NetworkIndex < 0 || pAsset.NetworkIndex >= nCount) continue;
                pReader.BaseStream.Seek(nPos + 4L * nVars * pAsset.NetworkIndex, SeekOrigin.Begin);
                float[] pValues = ReadFloats(pReader, nVars);
                Dictionary<string, float> pDict = new Dictionary<string, float>();
                for (int i = 0; i < nVars; i++)
                {
                    // Names past the fixed list go to the pollutants and then to "Var" + i. For
                    // example, with 6 node names and 2 pollutants, i = 6 is the first pollutant.
                    string sName = i < pNames.Length ? pNames[i] : (i - pNames.Length < pPollutants.Length ? pPollutants[i - pNames.Length] : "Var" + i);
                    pDict[sName] = (float)pScale(i, pValues[i]);
                }
                pAsset.Output.Add(pDict);
            }
        }

        /// <summary>
        /// Reads the run summaries of the report that sits beside the output file. The summaries
        /// are taken from the binary output file of the same name (.out), as ReadOutputSummary
        /// computes them; a missing report fails with a message.
        /// </summary>
        public bool ReadAdditionReport(string sRpt2File, int nFlowPrecision, int nOutputPrecision, ref string sErrMessage, UnitInfo[] pUnitInfos = null)
        {
            sErrMessage = "";
            // Only the report's existence is checked; the statistics come from the file whose last
            // extension is replaced by .out, so "run.rpt2" reads "run.out".
            if (!File.Exists(sRpt2File))
            {
                sErrMessage = "Output file doesn't exist.";
                return false;
            }
            return ReadOutputSummary(Path.ChangeExtension(sRpt2File, ".out"), ref sErrMessage, nFlowPrecision, nOutputPrecision, pUnitInfos);
        }

        /// <summary>
        /// Walks every reporting period of the output file and fills each asset's Summary with its
        /// run statistics (the slots the asset classes read): averages, maxima and the dates they
        /// occurred, inflow and flood volumes, and for conduits the slope and full-flow capacity.
        /// </summary>
        public bool ReadOutputSummary(string sOutputFile, ref string sErrMessage, int nFlowPrecision = 2, int nOutputPrecision = 2, UnitInfo[] pUnitInfos = null)
        {
            sErrMessage = "";
            BinaryReader pReader = null;
            try
            {
                SWMMOutputFile pFile = OpenOutput(sOutputFile, out pReader, ref sErrMessage);
                if (pFile == null) return false;
                // Sets NetworkIndex from this file, so PopulateNetworkIndex need not run first.
                PopulateIndexFromFile(pFile);

                double rStepSec = pFile.ReportStep, rStepDays = rStepSec / 86400.0;
                double rFlowFactor = Factor(pUnitInfos, 0);
                // Converts the model's flow unit to cubic feet or cubic meters per second; times
                // seconds this gives a cubic volume, which rVolume then rescales.
                double rToCubic = ToCubicPerSecond(GetFlowUnit());
                bool bUS = IsUSUnit();
                // 10^6 gal or 10^6 L from ft3 or m3.
                double rVolume = bUS ? 7.48052 / 1e6 : 1000.0 / 1e6;

                int nSub = pFile.SubcatchIDs.Length, nNode = pFile.NodeIDs.Length, nLink = pFile.LinkIDs.Length;
                // Subcatchment slots: 0 rainfall, 1 evaporation and 2 infiltration totals (rate
                // times hours), 3 peak runoff. A rate of 2 over a 900 s step adds 0.5.
                double[,] pSub = new double[nSub, 4];
                // Node slots: 0 average depth, 1 max depth and 3 its date, 2 max head, 4 max
                // lateral inflow, 5 max total inflow and 6 its date, 7 and 8 inflow volumes, 10
                // hours flooded, 11 max flooding and 12 its date, 13 flood volume, 14 max depth
                // above DepthMax, 15 hours and 16 max height above the crown. Slots 9 and 17 are
                // filled after the loop.
                double[,] pNode = new double[nNode, 18];
                // Link slots: 0 max absolute flow and 1 its date, 2 max absolute velocity, 4 max
                // depth, 5 max capacity, 10 average absolute flow, 11 average capacity, 13 average
                // absolute velocity, 14 signed flow volume. The named Summary index constants may
                // fill others later.
                double[,] pLink = new double[nLink, 15];
                // Indexed by NetworkIndex; node types without DepthMax stay 0, which turns off
                // slots 14 and 17.
                double[] pNodeDepthMax = new double[nNode];
                var pNodeList = GetNodes().ToList();
                foreach (var n in pNodeList)
                    if (n.Asset.NetworkIndex >= 0) pNodeDepthMax[n.Asset.NetworkIndex] = GetNodeDepthMax(n.Asset);
                double[] pCrown = GetNodeCrowns(pNodeList, nNode);

                for (int nPeriod = 0; nPeriod < pFile.Periods; nPeriod++)
                {
                    // Seeks to each period, then reads the date and every object's values in
                    // sequence; the next seek skips the system values.
                    pReader.BaseStream.Seek(pFile.ResultsOffset + pFile.PeriodSize * nPeriod, SeekOrigin.Begin);
                    double rDate = pReader.ReadDouble();
                    for (int i = 0; i < nSub; i++)
                    {
                        float[] v = ReadFloats(pReader, pFile.SubcatchVars);
                        pSub[i, 0] += v[0] * rStepSec / 3600.0;
                        pSub[i, 1] += v[2] * rStepSec / 3600.0;
                        pSub[i, 2] += v[3] * rStepSec / 3600.0;
                        pSub[i, 3] = Math.Max(pSub[i, 3], v[4]);
                    }
                    for (int i = 0; i < nNode; i++)
                    {
                        float[] v = ReadFloats(pReader, pFile.NodeVars);
                        pNode[i, 0] += v[0] / pFile.Periods;
                        // Max depth and max head are seeded from period 0, so a value that never
                        // rises above zero is still reported. Ties keep the earliest date.
                        if (v[0] > pNode[i, 1] || nPeriod == 0) { pNode[i, 1] = v[0]; pNode[i, 3] = rDate; }
                        pNode[i, 2] = nPeriod == 0 ? v[1] : Math.Max(pNode[i, 2], v[1]);
                        pNode[i, 4] = Math.Max(pNode[i, 4], v[3]);
                        if (v[4] > pNode[i, 5]) { pNode[i, 5] = v[4]; pNode[i, 6] = rDate; }
                        // Volume is rate × rToCubic × seconds × rVolume. For example, 10 cfs over
                        // 300 s adds 3000 ft3 × 7.48052e-6 = 0.0224.
                        pNode[i, 7] += v[3] * rToCubic * rStepSec * rVolume;
                        pNode[i, 8] += v[4] * rToCubic * rStepSec * rVolume;
                        // Any step with flooding counts its full length toward the hours flooded.
                        if (v[5] > 0) pNode[i, 10] += rStepSec / 3600.0;
                        if (v[5] > pNode[i, 11]) { pNode[i, 11] = v[5]; pNode[i, 12] = rDate; }
                        pNode[i, 13] += v[5] * rToCubic * rStepSec * rVolume;
                        // Measured only for nodes with a positive DepthMax.
                        if (pNodeDepthMax[i] > 0) pNode[i, 14] = Math.Max(pNode[i, 14], v[0] - pNodeDepthMax[i]);
                        // Counts time and height of head above the highest crown of the conduits
                        // at the node; a node without a crown is skipped.
                        if (pCrown[i] > 0 && v[1] > pCrown[i])
                        {
                            pNode[i, 15] += rStepSec / 3600.0;
                            pNode[i, 16] = Math.Max(pNode[i, 16], v[1] - pCrown[i]);
                        }
                    }
                    for (int i = 0; i < nLink; i++)
                    {
                        float[] v = ReadFloats(pReader, pFile.LinkVars);
                        // Absolute flow makes reverse flow count toward the max and the average,
                        // while slot 14 keeps the sign, giving net volume in the From-to-To
                        // direction.
                        double rFlow = Math.Abs(v[0]);
                        if (rFlow > pLink[i, 0]) { pLink[i, 0] = rFlow; pLink[i, 1] = rDate; }
                        pLink[i, 2] = Math.Max(pLink[i, 2], Math.Abs(v[2]));
                        pLink[i, 4] = Math.Max(pLink[i, 4], v[1]);
                        pLink[i, 5] = Math.Max(pLink[i, 5], v[4]);
                        pLink[i, 10] += rFlow / pFile.Periods;
                        pLink[i, 11] += v[4] / pFile.Periods;
                        pLink[i, 13] += Math.Abs(v[2]) / pFile.Periods;
                        pLink[i, 14] += v[0] * rToCubic * rStepSec * rVolume;
                    }
                }

                Dictionary<string, double> pSlopes = GetLinkSlopes();
                foreach (Subcatchment s in Subcatchments ?? new List<Subcatchment>())
                {
                    // A subcatchment not in the file gets a null Summary, so stale statistics are
                    // cleared.
                    if (s.NetworkIndex < 0 || s.NetworkIndex >= nSub) { s.Summary = null; continue; }
                    s.Summary = new double[4];
                    for (int k = 0; k < 3; k++) s.Summary[k] = Math.Round(pSub[s.NetworkIndex, k], nOutputPrecision);
                    s.Summary[3] = Math.Round(pSub[s.NetworkIndex, 3] * rFlowFactor, nFlowPrecision);
                }
                foreach (var n in pNodeList)
                {
                    int i = n.Asset.NetworkIndex;
                    if (i < 0 || i >= nNode) { n.Asset.Summary = null; continue; }
                    double[] pSummary = new double[18];
                    for (int k = 0; k < 18; k++)
                    {
                        // Flow slots take the flow factor and flow precision, and the date slots
                        // are kept unrounded; volumes are not scaled.
                        bool bFlow = k == 4 || k == 5 || k == 11;
                        bool bTime = k == 3 || k == 6 || k == 12;
                        pSummary[k] = bTime ? pNode[i, k] : Math.Round(pNode[i, k] * (bFlow ? rFlowFactor : 1), bFlow ? nFlowPrecision : nOutputPrecision);
                    }
                    // Continuity error in percent: (inflow volume - flood volume - net outflow) /
                    // inflow volume × 100. For example, 2.0, 0.1 and 1.8 give 5; zero inflow gives
                    // 0.
                    pSummary[9] = pSummary[8] > 0 ? Math.Round((pSummary[8] - pSummary[13] - OutflowVolume(n.Asset.AssetId, pLink, nLink, rToCubic, rStepSec, rVolume)) / pSummary[8] * 100, 3) : 0;
                    // Freeboard is DepthMax minus the unrounded max depth, floored at 0.
                    pSummary[17] = Math.Round(Math.Max(0, pNodeDepthMax[i] - pNode[i, 1]), nOutputPrecision);
                    n.Asset.Summary = pSummary;
                }
                foreach (var l in GetLinks())
                {
                    int i = l.Asset.NetworkIndex;
                    if (i < 0 || i >= nLink) { l.Asset.Summary = null; continue; }
                    double[] pSummary = new double[15];
                    for (int k = 0; k < 15; k++)
                    {
                        bool bFlow = k == 0 || k == 10;
                        // Slot 1 is the date of max flow and stays unrounded.
                        pSummary[k] = k == 1 ? pLink[i, k] : Math.Round(pLink[i, k] * (bFlow ? rFlowFactor : 1), bFlow ? nFlowPrecision : nOutputPrecision);
                    }
                    if (l.Asset is Conduit c)
                    {
                        double rSlope = pSlopes.TryGetValue(c.AssetId, out double r) ? r : 0;
                        pSummary[SWMM_Summary_Link_Slope_Index] = Math.Round(rSlope, 6);
                        // Uses the absolute slope, so an adverse slope still gets a full-flow
                        // capacity.
                        pSummary[SWMM_Summary_Link_Max_CapacityFull_Index] = Math.Round(FullFlow(c, Math.Abs(rSlope), bUS) * rFlowFactor, nFlowPrecision);
                        // Length over average velocity, divided by 60; a length of 120 at an
                        // average velocity of 2 gives 1. Zero average velocity gives 0.
                        pSummary[SWMM_Summary_Link_TravelTime_Index] = pLink[i, 13] > 0 ? Math.Round(c.Length / pLink[i, 13] / 60.0, nOutputPrecision) : 0;
                    }
                    l.Asset.Summary = pSummary;
                }
                return true;
            }
            catch (Exception ex)
            {
                sErrMessage = ex.Message;
                return false;
            }
            finally
            {
                pReader?.Close();
            }
        }

        private void PopulateIndexFromFile(SWMMOutputFile pFile)
        {
            SetNetworkIndex(GetNodes().Select(n => n.Asset), pFile.NodeIDs);
            SetNetworkIndex(GetLinks().Select(l => l.Asset), pFile.LinkIDs);
            SetNetworkIndex(Subcatchments ?? new List<Subcatchment>(), pFile.SubcatchIDs);
        }

        /// <summary>
        /// Adds the signed volume of links leaving the node and subtracts that of links entering
        /// it, using the unrounded, unscaled slot 14. Negative totals give 0. This scans every link
        /// for each node.
        /// </summary>
        private double OutflowVolume(string sNodeID, double[,] pLink, int nLink, double rToCubic, double rStepSec, double rVolume)
        {
            double rOut = 0;
            foreach (var l in GetLinks())
            {
                int i = l.Asset.NetworkIndex;
                if (i < 0 || i >= nLink) continue;
                if (l.From == sNodeID) rOut += pLink[i, 14];
                else if (l.To == sNodeID) rOut -= pLink[i, 14];
            }
            return Math.Max(0, rOut);
        }

        private static double GetNodeDepthMax(IAsset pNode)
        {
            // Node types not listed return 0.
            switch (pNode)
            {
                case Junction j: return j.DepthMax;
                case Divider d: return d.DepthMax;
                case Storage s: return s.DepthMax;
            }
            return 0;
        }

        /// <summary>The highest crown elevation of the conduits at each node; 0 when none.</summary>
        private double[] GetNodeCrowns(List<(IAsset Asset, SewerAssetType Type, double X, double Y, double Invert)> pNodes, int nNode)
        {
            // A crown is the invert at that conduit end plus G1: a from-end invert of 100.0 with
            // G1 1.5 gives 101.5. Conduits without an invert entry are skipped.
            double[] pCrown = new double[nNode];
            Dictionary<string, (double, double)> pInverts = GetLinkInverts();
            // Only nodes with an index in range are keyed; duplicate AssetIds make ToDictionary
            // throw, and ReadOutputSummary reports that as its error.
            Dictionary<string, int> pIndex = pNodes.Where(n => n.Asset.NetworkIndex >= 0 && n.Asset.NetworkIndex < nNode).ToDictionary(n => n.Asset.AssetId, n => n.Asset.NetworkIndex);
            foreach (Conduit c in Conduits ?? new List<Conduit>())
            {
                if (!pInverts.TryGetValue(c.AssetId, out var rInverts)) continue;
                double rDepth = c.XSection?.G1 ?? 0;
                if (c.FromNodeId != null && pIndex.TryGetValue(c.FromNodeId, out int nFrom)) pCrown[nFrom] = Math.Max(pCrown[nFrom], rInverts.Item1 + rDepth);
                if (c.ToNodeId != null && pIndex.TryGetValue(c.ToNodeId, out int nTo)) pCrown[nTo] = Math.Max(pCrown[nTo], rInverts.Item2 + rDepth);
            }
            return pCrown;
        }

        /// <summary>Cubic feet (US) or cubic meters (SI) per second of one unit of the flow unit.</summary>
        private static double ToCubicPerSecond(SWMMFlowUnit nFlowUnit)
        {
            // Units not listed return 1 and are taken as already in cubic units per second.
            switch (nFlowUnit)
            {
                case SWMMFlowUnit.GPM: return 1 / 448.831;
                case SWMMFlowUnit.MGD: return 1 / 0.646317;
                case SWMMFlowUnit.LPS: return 0.001;
                case SWMMFlowUnit.MLD: return 1 / 86.4;
            }
            return 1;
        }

        /// <summary>
        /// Manning full-flow capacity of a circular or rectangular conduit in the model's flow unit;
        /// 0 for other shapes or a flat or rough-less conduit.
        /// </summary>
        private double FullFlow(Conduit c, double rSlope, bool bUS)
        {
            XSection x = c.XSection;
            // Zero barrels count as one.
            if (x == null || rSlope <= 0 || c.Roughness <= 0 || x.G1 <= 0) return 0;
            double rArea, rPerimeter;
            // G1 is the diameter for circles; for rectangles G1 is the depth and G2 the width, and
            // an open rectangle's wetted perimeter leaves out the top.
            if (x.Shape == XsectType.CIRCULAR || x.Shape == XsectType.FORCE_MAIN)
            {
                rArea = Math.PI * x.G1 * x.G1 / 4;
                rPerimeter = Math.PI * x.G1;
            }
            else if (x.Shape == XsectType.RECT_CLOSED || x.Shape == XsectType.RECT_OPEN)
            {
                rArea = x.G1 * x.G2;
                rPerimeter = x.Shape == XsectType.RECT_CLOSED ? 2 * (x.G1 + x.G2) : 2 * x.G1 + x.G2;
            }
            else return 0;
            if (rPerimeter <= 0) return 0;
            // Manning's equation with 1.486 for US units and 1 for SI. A 1 m circle with n 0.013
            // and slope 0.01 gives about 2.398 m3/s, which becomes 2398 in LPS.
            double rQ = (bUS ? 1.486 : 1.0) / c.Roughness * rArea * Math.Pow(rArea / rPerimeter, 2.0 / 3) * Math.Sqrt(rSlope);
            return rQ * Math.Max(1, x.Barrels) / ToCubicPerSecond(GetFlowUnit());
        }

        /// <summary>
        /// After ReadOutputBinary: marks each conduit whose d/D at the step read exceeds its
        /// design d/D (from pCapacities by size, else rMaxDD); no mark without a result.
        /// </summary>
        public void UpdateDesignDD(double rMaxDD, List<ConduitCapacity> pCapacities)
        {
            foreach (Conduit c in Conduits ?? new List<Conduit>())
            {
                double rDepth = c.XSection?.G1 ?? 0;
                // The design d/D comes from the first capacity entry whose MaxDepth equals G1
                // within 1e-6; otherwise rMaxDD.
                double rDesignDD = pCapacities?.FirstOrDefault(p => Math.Abs(p.MaxDepth - rDepth) < 1e-6)?.MaxDD ?? rMaxDD;
                // TimeStep indexes the Output list, so after a single-step read only 0 is valid. A
                // design d/D of 0 or less never marks a conduit.
                if (c.Output == null || c.Output.Count <= c.TimeStep || c.TimeStep < 0 || !c.Output[c.TimeStep].TryGetValue("Capacity", out float rDD))
                    c.SetExceedDD(null);
                else
                    c.SetExceedDD(rDesignDD > 0 && rDD > rDesignDD ? 1 : 0);
            }
        }

        /// <summary>
        /// Reads the 2D mesh results the engine writes beside the output file: the period count
        /// and mesh count, then per period an 8-byte date and nine floats a mesh (depth, -, -,
        /// velocity, area, outflow, infiltration, rainfall, evaporation), and after the last
        /// period four floats a mesh of maxima (the second is the max depth). nTimeStep -1 reads
        /// only the maxima.
        /// </summary>
        public bool Read2DOutputBinary(string sOutputFile, long nTimeStep, bool bReadMaxDepth, ref string sErrMessage)
        {
            sErrMessage = "";
            if (!File.Exists(sOutputFile))
            {
                sErrMessage = "Output file doesn't exist.";
                return false;
            }
            try
            {
                using (BinaryReader pReader = new BinaryReader(new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
                {
                    int nSteps = pReader.ReadInt32();
                    int nMesh = pReader.ReadInt32();
                    if (nMesh < 1)
                    {
                        sErrMessage = "Invalid mesh number.";
                        return false;
                    }
                    if (nTimeStep > nSteps)
                    {
                        sErrMessage = "Invalid time step.";
                        return false;
                    }
                    MeshResult[] pResults = new MeshResult[nMesh];
                    for (int i = 0; i < nMesh; i++) pResults[i] = new MeshResult();
                    if (nTimeStep >= 0)
                    {
                        // An 8-byte header, then per period an 8-byte date and 36 bytes per mesh;
                        // the last 8 skips the date. With 100 meshes, step 2 starts at 8 + 2 ×
                        // 3608 + 8 = 7232.
                        pReader.BaseStream.Seek(8 + nTimeStep * (8 + 36L * nMesh) + 8, SeekOrigin.Begin);
                        foreach (MeshResult r in pResults)
                        {
                            float[] v = ReadFloats(pReader, 9);
                            r.D = v[0]; r.V = v[3]; r.A = v[4]; r.O = v[5]; r.I = v[6]; r.R = v[7]; r.E = v[8];
                        }
                    }
                    if (bReadMaxDepth)
                    {
                        // The maxima follow the last period; each mesh has 4 floats, and the
                        // second is the one kept.
                        pReader.BaseStream.Seek(8 + nSteps * (8 + 36L * nMesh), SeekOrigin.Begin);
                        foreach (MeshResult r in pResults) r.MD = ReadFloats(pReader, 4)[1];
                    }
                    // MeshResults is replaced only when every read succeeded; results for a step
                    // not read keep their defaults.
                    MeshResults = pResults;
                }
                return true;
            }
            catch (Exception ex)
            {
                sErrMessage = ex.Message;
                return false;
            }
        }

        /// <summary>Clears the steady-state peak results of the conduits before a new run.</summary>
        public void ResetPeakingResults()
        {
            foreach (Conduit c in Conduits ?? new List<Conduit>())
            {
                c.PFlow = 0;
                c.PVelocity = 0;
                c.PDepth = 0;
                c.Pdd = 0;
            }
        }

        /// <summary>
        /// After ReadOutputSummary: the design capacity of each conduit at its design d/D (from
        /// pCapacities by size, else rMaxDD), whether its max d/D exceeds it, its remaining
        /// full-flow capacity and, when it is over capacity or over the design d/D, the circular
        /// size that would carry its max flow, raised to the next size in pCapacities.
        /// </summary>
        public void UpdateDesignCapacity(double rMaxDD, List<ConduitCapacity> pCapacities, int nFlowPrecision = 2, UnitInfo[] pUnitInfos = null)
        {
            bool bUS = IsUSUnit();
            foreach (Conduit c in Conduits ?? new List<Conduit>())
            {
                // Skips conduits without a Summary long enough to hold the d/D slots.
                if (c.Summary == null || c.Summary.Length <= SWMM_Summary_Link_Exceed_DD_Index) continue;
                double rDepth = c.XSection?.G1 ?? 0;
                double rDesignDD = rMaxDD;
                ConduitCapacity pCapacity = pCapacities?.FirstOrDefault(p => Math.Abs(p.MaxDepth - rDepth) < 1e-6);
                if (pCapacity != null) rDesignDD = pCapacity.MaxDD;
                c.CalculateDesignCapacity(rDesignDD, nFlowPrecision);

                double rMaxFlow = c.Summary[SWMM_Summary_Link_Max_Flow_Index];
                double rFull = c.Summary[SWMM_Summary_Link_Max_CapacityFull_Index];
                // A design d/D of 0 or less never counts as exceeded.
                bool bExceed = rDesignDD > 0 && c.Summary[SWMM_Summary_Link_Max_DD_Index] > rDesignDD;
                c.Summary[SWMM_Summary_Link_Exceed_DD_Index] = bExceed ? 1 : 0;
                // Negative when max flow exceeds the full-flow capacity; 0 when that capacity is
                // unknown.
                c.Summary[SWMM_Summary_Link_Remain_Capacity_Index] = rFull > 0 ? Math.Round(rFull - rMaxFlow, nFlowPrecision) : 0;
                c.Summary[SWMM_Summary_Link_ProposedSize_Index] = 0;

                double rSlope = Math.Abs(c.Summary[SWMM_Summary_Link_Slope_Index]);
                bool bCircular = c.XSection != null && c.XSection.Shape == XsectType.CIRCULAR;
                // A size is proposed only for circular conduits with slope and roughness, and only
                // when the design d/D is exceeded or max flow is above full-flow capacity.
                if (!bCircular || rSlope <= 0 || c.Roughness <= 0 || (!bExceed && rMaxFlow <= rFull)) continue;
                // Manning for a full circle: Q = k/n * (pi D^2/4) * (D/4)^(2/3) * S^0.5, solved for D.
                double rQ = rMaxFlow / Math.Max(1, c.XSection.Barrels) * ToCubicPerSecond(GetFlowUnit()) / Factor(pUnitInfos, 0);
                double rK = (bUS ? 1.486 : 1.0) / c.Roughness * Math.PI / 4 * Math.Pow(0.25, 2.0 / 3) * Math.Sqrt(rSlope);
                // Since Q = rK × D^(8/3), D = (Q / rK)^(3/8); with rK 2.398 and Q 5 this gives
                // about 1.317.
                double rSize = Math.Pow(rQ / rK, 3.0 / 8);
                // The smallest listed size above the current depth and at least the computed size;
                // with none, the computed size is used, never below the current depth.
                double rNext = pCapacities?.Select(p => p.MaxDepth).Where(d => d > rDepth && d >= rSize).DefaultIfEmpty(0).Min() ?? 0;
                c.Summary[SWMM_Summary_Link_ProposedSize_Index] = rNext > 0 ? rNext : Math.Round(Math.Max(rSize, rDepth), 3);
            }
        }
    }
}
