/*
 * Reads multi-species water quality results from a binary output file onto the model's nodes and
 * links, and builds lookup sets and dictionaries over the model's element collections. The two
 * readers walk the same file layout. It has a header of six 32-bit integers, then a name and
 * 16-character unit block per species, then period blocks of single-precision values, with the
 * period count read 12 bytes before the end of the file. One reader stores a dictionary per period
 * on each active element, and the other stores min, max and mean over a range of periods. Elements
 * find their row through NetworkIndex minus one: junctions, tanks and reservoirs share the node
 * rows, and pumps, valves and pipes share the link rows.
 */
using CyneTra.Core.GraphTree;
using Prism.Mvvm;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyneTra.Core.Water
{
    public partial class WaterModelInfo
    {
        /// <summary>
        /// Loads concentrations for one reporting period, or for every period when nTimeStep is
        /// negative, into MsxResults of each active node and link element. It returns false with
        /// sErrMessage set on a missing file, wrong signature, zero counts, an out-of-range step or
        /// any exception. Elements filled before an exception keep their new results. nMSXPrecision
        /// is the decimal count passed to Math.Round.
        /// </summary>
        public bool ReadMSXOutputBinary(string sOutputFile, long nTimeStep, ref string sErrMessage, int nMSXPrecision = 3)
        {
            // Cleared first so a true return always leaves an empty message.
            sErrMessage = "";
            if (!File.Exists(sOutputFile))
            {
                sErrMessage = "MSX output file doesn't exist.";
                return false;
            }

            // FileShare.ReadWrite lets the file be opened even while another handle holds it open
            // for writing.
            using var fs = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var br = new BinaryReader(fs);

            try
            {
                // The file is opended and read successfully
                int fileSignature = br.ReadInt32();
                // Check the magic number.
                if (fileSignature != 516114521)
                {
                    sErrMessage = "Invalid MSX output file.";
                    return false;
                }

                // Version and report start are read only to move the reader past them. The header
                // is six 32-bit integers, 24 bytes, which the period offset formula below relies
                // on.
                int nMsxVersion = br.ReadInt32();
                // Counts are widened to long so the period offset product below is computed in 64
                // bits.
                long nNumNodes = br.ReadInt32();
                long nNumLinks = br.ReadInt32();
                long nNumSpecies = br.ReadInt32();
                int nReportStart = br.ReadInt32();

                // A zero or negative count is rejected before any array is sized from it.
                if (nNumNodes < 1)
                {
                    sErrMessage = "0 nodes found.";
                    return false;
                }

                if (nNumLinks < 1)
                {
                    sErrMessage = "0 links found.";
                    return false;
                }

                if (nNumSpecies < 1)
                {
                    sErrMessage = "0 species found.";
                    return false;
                }

                string[] sSpeciesName = new string[nNumSpecies];    // Species names 
                string[] sSpeciesUnit = new string[nNumSpecies];    // Species units
                int[] nNameLength = new int[nNumSpecies];   // Names of Species lengths
                long nNameLength2 = 0;


                // Each species entry is a 4-byte name length, that many characters, then a fixed
                // 16-character unit field padded with nulls.
                for (long i = 0; i < nNumSpecies; i++)
                {
                    nNameLength[i] = br.ReadInt32();
                    // ReadChars counts characters decoded with the reader's default UTF-8
                    // encoding, while the offset math adds the name length as bytes; the two agree
                    // for single-byte text.
                    sSpeciesName[i] = new String(br.ReadChars(nNameLength[i]));
                    sSpeciesUnit[i] = new String(br.ReadChars(16));
                    sSpeciesUnit[i] = sSpeciesUnit[i].Trim('\0');
                    // A unit of "0" is treated as no unit, so the result key becomes the bare
                    // species name.
                    if (sSpeciesUnit[i] == "0") sSpeciesUnit[i] = "";
                    // The total name length is kept because the name block has variable size and
                    // every period offset starts after it.
                    nNameLength2 += nNameLength[i];
                }

                // The period count is the 32-bit value 12 bytes before the end of the file.
                // Reading it moves the stream, so each period block below seeks to an absolute
                // offset instead of reading on.
                fs.Seek(-12, SeekOrigin.End);
                int nMsxHourNum = br.ReadInt32();

                // Valid steps are 0 to nMsxHourNum minus one. A negative step passes this check
                // and selects all periods below.
                if (nTimeStep >= nMsxHourNum || nMsxHourNum < 1)
                {
                    sErrMessage = "Invalid MSX time step.";
                    return false;
                }


                long nStartTime = nTimeStep;
                long nEndTime = nTimeStep;

                // Negative step example: with nMsxHourNum 24, periods 0 through 23 are read in
                // order.
                if (nTimeStep < 0)
                {
                    nStartTime = 0;
                    nEndTime = nMsxHourNum - 1;
                }

                for (long h = nStartTime; h <= nEndTime; h++)
                {
                    // The offset is the 24-byte header, plus the name characters, plus 20 bytes
                    // per species (4-byte length and 16-byte unit), plus h whole periods of 4-byte
                    // floats. Example: names of 3 and 5 characters, 10 nodes, 12 links, 2 species
                    // and h = 2 give 24 + 8 + 40 + 2 * (4 * 22 * 2) = 424.
                    long offset = 24 + nNameLength2 + 20 * nNumSpecies + h * (4 * (nNumNodes + nNumLinks) * nNumSpecies);
                    fs.Seek(offset, SeekOrigin.Begin);
                    float[,] SpeciesConcentrationAtJunctions = new float[nNumNodes, nNumSpecies];
                    float[,] SpeciesConcentrationAtLinks = new float[nNumLinks, nNumSpecies];

                    // Within a period the values run species by species, with all nodes of a
                    // species before the next species, so the node loop sits inside the species
                    // loop.
                    for (int j = 0; j < nNumSpecies; j++)
                    {
                        for (int k = 0; k < nNumNodes; k++)
                        {
                            SpeciesConcentrationAtJunctions[k, j] = br.ReadSingle();
                        }
                    }

                    // The link values of the same period follow all node values, again species by
                    // species.
                    for (int j = 0; j < nNumSpecies; j++)
                    {
                        for (int k = 0; k < nNumLinks; k++)
                        {
                            SpeciesConcentrationAtLinks[k, j] = br.ReadSingle();
                        }
                    }

                    // Node rows feed junctions here, and tanks and reservoirs below.
                    if (Junctions != null)
                    {
                        foreach (var junc in Junctions)
                        {
                            if (!junc.Active) continue;
                            // NetworkIndex is one-based and rows are zero-based, so index 1 reads
                            // row 0. Elements with index 0 or past the file's node count are
                            // skipped and keep their earlier MsxResults.
                            int nIndex = junc.NetworkIndex - 1;
                            if (nIndex >= nNumNodes || nIndex < 0) continue;

                            // The list is replaced only at the first period read. A multi-period
                            // load therefore appends one dictionary per period in time order, and
                            // a single-step load leaves exactly one.
                            if (h == nStartTime)
                                junc.MsxResults = new List<Dictionary<string, double>>();

                            Dictionary<string, double> results = new Dictionary<string, double>();
                            for (int i = 0; i < nNumSpecies; i++)
                            {
                                string sName = sSpeciesName[i];
                                // The key is "name (unit)" when a unit exists. Dictionary.Add
                                // throws on a repeated species key, and the catch turns that into
                                // a false return.
                                if (!string.IsNullOrEmpty(sSpeciesUnit[i]))
                                    sName += " (" + sSpeciesUnit[i] + ")";
                                // The float is widened to double and rounded to nMSXPrecision
                                // decimals, so 0.123456 with precision 3 becomes 0.123.
                                results.Add(sName, Math.Round(SpeciesConcentrationAtJunctions[nIndex, i], nMSXPrecision));
                            }
                            junc.MsxResults.Add(results);
                        }
                    }

                    // Tanks read from the same node rows as junctions, since all node types share
                    // one network index space.
                    if (Tanks != null)
                    {
                        foreach (var tk in Tanks)
                        {
                            if (!tk.Active) continue;
                            int nIndex = tk.NetworkIndex - 1;
                            if (nIndex >= nNumNodes || nIndex < 0) continue;

                            if (h == nStartTime)
                                tk.MsxResults = new List<Dictionary<string, double>>();

                            Dictionary<string, double> results = new Dictionary<string, double>();
                            for (int i = 0; i < nNumSpecies; i++)
                            {
                                string sName = sSpeciesName[i];
                                if (!string.IsNullOrEmpty(sSpeciesUnit[i]))
                                    sName += " (" + sSpeciesUnit[i] + ")";
                                results.Add(sName, Math.Round(SpeciesConcentrationAtJunctions[nIndex, i], nMSXPrecision));
                            }
                            tk.MsxResults.Add(results);
                        }
                    }

                    // Reservoirs also take their values from the node rows, with the same index
                    // rule.
                    if (Reservoirs != null)
                    {
                        foreach (var res in Reservoirs)
                        {
                            if (!res.Active) continue;
                            int nIndex = res.NetworkIndex - 1;
                            if (nIndex >= nNumNodes || nIndex < 0) continue;

                            if (h == nStartTime)
                                res.MsxResults = new List<Dictionary<string, double>>();

                            Dictionary<string, double> results = new Dictionary<string, double>();
                            for (int i = 0; i < nNumSpecies; i++)
                            {
                                string sName = sSpeciesName[i];
                                if (!string.IsNullOrEmpty(sSpeciesUnit[i]))
                                    sName += " (" + sSpeciesUnit[i] + ")";
                                results.Add(sName, Math.Round(SpeciesConcentrationAtJunctions[nIndex, i], nMSXPrecision));
                            }
                            res.MsxResults.Add(results);
                        }
                    }

                    // Pumps, valves and pipes share the link rows and are checked against the link
                    // count instead of the node count.
                    if (Pumps != null)
                    {
                        foreach (var pump in Pumps)
                        {
                            if (!pump.Active) continue;
                            int nIndex = pump.NetworkIndex - 1;
                            if (nIndex >= nNumLinks || nIndex < 0) continue;

                            if (h == nStartTime)
                                pump.MsxResults = new List<Dictionary<string, double>>();

                            Dictionary<string, double> results = new Dictionary<string, double>();
                            for (int i = 0; i < nNumSpecies; i++)
                            {
                                string sName = sSpeciesName[i];
                                if (!string.IsNullOrEmpty(sSpeciesUnit[i]))
                                    sName += " (" + sSpeciesUnit[i] + ")";
                                results.Add(sName, Math.Round(SpeciesConcentrationAtLinks[nIndex, i], nMSXPrecision));
                            }
                            pump.MsxResults.Add(results);
                        }
                    }

                    // Valves use the same link rows and reset rule as pumps.
                    if (Valves != null)
                    {
                        foreach (var val in Valves)
                        {
                            if (!val.Active) continue;
                            int nIndex = val.NetworkIndex - 1;
                            if (nIndex >= nNumLinks || nIndex < 0) continue;

                            if (h == nStartTime)
                                val.MsxResults = new List<Dictionary<string, double>>();

                            Dictionary<string, double> results = new Dictionary<string, double>();
                            for (int i = 0; i < nNumSpecies; i++)
                            {
                                string sName = sSpeciesName[i];
                                if (!string.IsNullOrEmpty(sSpeciesUnit[i]))
                                    sName += " (" + sSpeciesUnit[i] + ")";
                                results.Add(sName, Math.Round(SpeciesConcentrationAtLinks[nIndex, i], nMSXPrecision));
                            }
                            val.MsxResults.Add(results);
                        }
                    }

                    // Pipes use the same link rows and reset rule as pumps and valves.
                    if (Pipes != null)
                    {
                        foreach (var pp in Pipes)
                        {
                            if (!pp.Active) continue;
                            int nIndex = pp.NetworkIndex - 1;
                            if (nIndex >= nNumLinks || nIndex < 0) continue;

                            if (h == nStartTime)
                                pp.MsxResults = new List<Dictionary<string, double>>();

                            Dictionary<string, double> results = new Dictionary<string, double>();
                            for (int i = 0; i < nNumSpecies; i++)
                            {
                                string sName = sSpeciesName[i];
                                if (!string.IsNullOrEmpty(sSpeciesUnit[i]))
                                    sName += " (" + sSpeciesUnit[i] + ")";
                                results.Add(sName, Math.Round(SpeciesConcentrationAtLinks[nIndex, i], nMSXPrecision));
                            }
                            pp.MsxResults.Add(results);
                        }
                    }
                }

                // Reached only after every requested period has been assigned to every matching
                // element.
                return true;
            }
            catch (Exception ex)
            {
                // Reads past the end of the file or a bad index are reported through the message
                // instead of propagating.
                sErrMessage = ex.Message;
                return false;
            }
            finally
            {
                br.Close();
                fs.Close();
            }
        }

        /// <summary>
        /// Computes per-species min, max and mean over a range of periods and stores them in
        /// MsxSummary of each active element. nSummaryStartStep and nSummaryEndStep are inclusive
        /// period numbers, and a value of zero or less means from the first or to the last period.
        /// Header checks and error reporting follow ReadMSXOutputBinary.
        /// </summary>
        public bool ReadMSXOutputSummary(string sOutputFile, ref string sErrMessage,
            int nMSXPrecision = 3, int nSummaryStartStep = -1, int nSummaryEndStep = -1)
        {
            sErrMessage = "";
            if (!File.Exists(sOutputFile))
            {
                sErrMessage = "MSX output file doesn't exist.";
                return false;
            }

            using var fs = new FileStream(sOutputFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);
            using var br = new BinaryReader(fs);

            try
            {
                // The file is opended and read successfully
                int fileSignature = br.ReadInt32();
                // Check the magic number.
                if (fileSignature != 516114521)
                {
                    sErrMessage = "Invalid MSX output file.";
                    return false;
                }

                int nMsxVersion = br.ReadInt32();
                long nNumNodes = br.ReadInt32();
                long nNumLinks = br.ReadInt32();
                long nNumSpecies = br.ReadInt32();
                int nReportStart = br.ReadInt32();

                if (nNumNodes < 1)
                {
                    sErrMessage = "0 nodes found.";
                    return false;
                }

                if (nNumLinks < 1)
                {
                    sErrMessage = "0 links found.";
                    return false;
                }

                if (nNumSpecies < 1)
                {
                    sErrMessage = "0 species found.";
                    return false;
                }

                string[] sSpeciesName = new string[nNumSpecies];    // Species names 
                string[] sSpeciesUnit = new string[nNumSpecies];    // Species units
                int[] nNameLength = new int[nNumSpecies];   // Names of Species lengths
                long nNameLength2 = 0;
                // Species parsing matches ReadMSXOutputBinary, and nNameLength2 again locates the
                // first period block.
                for (long i = 0; i < nNumSpecies; i++)
                {
                    nNameLength[i] = br.ReadInt32();
                    sSpeciesName[i] = new String(br.ReadChars(nNameLength[i]));
                    sSpeciesUnit[i] = new String(br.ReadChars(16));
                    sSpeciesUnit[i] = sSpeciesUnit[i].Trim('\0');
                    if (sSpeciesUnit[i] == "0") sSpeciesUnit[i] = "";
                    nNameLength2 += nNameLength[i];
                }

                fs.Seek(-12, SeekOrigin.End);
                int nMsxHourNum = br.ReadInt32();
                // Only the period count is checked here; summary bounds outside the file's range
                // are clamped below instead of rejected.
                if (nMsxHourNum < 1)
                {
                    sErrMessage = "Invalid msx output file.";
                    return false;
                }

                long nStartTime = 0;
                // A start step outside 1 to nMsxHourNum is ignored, so the range starts at period
                // 0. A start equal to nMsxHourNum gives an empty range: no period is read and
                // every summary value stays zero.
                if (nSummaryStartStep > 0 && nSummaryStartStep <= nMsxHourNum) nStartTime = nSummaryStartStep;

                long nEndTime = nMsxHourNum;
                // The end step is inclusive, so one is added to make the exclusive loop bound,
                // which is then clamped to the period count. Example: with 24 periods and start 5,
                // end 10 reads periods 5 through 10 (six periods), and end 30 is clamped to 24 and
                // reads 5 through 23. An end below the start is ignored, so the range runs to the
                // last period.
                if (nSummaryEndStep > 0 && nSummaryEndStep >= nStartTime) nEndTime = nSummaryEndStep + 1;
                if (nEndTime > nMsxHourNum) nEndTime = nMsxHourNum;

                // Each array is indexed [row, species], with node and link rows kept apart. Sums
                // accumulate in float across periods.
                float[,] jminValues = new float[nNumNodes, nNumSpecies];
                float[,] lminValues = new float[nNumLinks, nNumSpecies];
                float[,] jmaxValues = new float[nNumNodes, nNumSpecies];
                float[,] lmaxValues = new float[nNumLinks, nNumSpecies];
                float[,] jmeanValues = new float[nNumNodes, nNumSpecies];
                float[,] lmeanValues = new float[nNumLinks, nNumSpecies];

                float[,] jsumValues = new float[nNumNodes, nNumSpecies];
                float[,] lsumValues = new float[nNumLinks, nNumSpecies];

                // The number of periods in the range is the divisor for every mean. It is raised
                // to 1 so an empty range never divides by zero.
                long nRealTimeNum = nEndTime - nStartTime;

                if (nRealTimeNum <= 0) nRealTimeNum = 1;

                for (long h = nStartTime; h < nEndTime; h++)
                {
                    // Uses the same absolute offset formula as ReadMSXOutputBinary.
                    long offset = 24 + nNameLength2 + 20 * nNumSpecies + h * (4 * (nNumNodes + nNumLinks) * nNumSpecies);
                    fs.Seek(offset, SeekOrigin.Begin);
                    float[,] SpeciesConcentrationAtJunctions = new float[nNumNodes, nNumSpecies];
                    float[,] SpeciesConcentrationAtLinks = new float[nNumLinks, nNumSpecies];

                    for (int j = 0; j < nNumSpecies; j++)
                    {
                        for (int k = 0; k < nNumNodes; k++)
                        {
                            SpeciesConcentrationAtJunctions[k, j] = br.ReadSingle();
                            jsumValues[k, j] += SpeciesConcentrationAtJunctions[k, j];
                            // The first period in the range seeds min and max, and later values
                            // only widen them. The else-if is enough because a value above the
                            // current max cannot also be below the current min.
                            if (h == nStartTime)
                            {
                                jminValues[k, j] = SpeciesConcentrationAtJunctions[k, j];
                                jmaxValues[k, j] = SpeciesConcentrationAtJunctions[k, j];
                            }
                            else if (jmaxValues[k, j] < SpeciesConcentrationAtJunctions[k, j])
                                jmaxValues[k, j] = SpeciesConcentrationAtJunctions[k, j];
                            else if (jminValues[k, j] > SpeciesConcentrationAtJunctions[k, j])
                                jminValues[k, j] = SpeciesConcentrationAtJunctions[k, j];

                            // The mean is written only on the last period of the range, once the
                            // sum holds every value. Example: values 1, 2 and 6 over three periods
                            // give a sum of 9 and a mean of 3.
                            if (h == nEndTime - 1)
                            {
                                jmeanValues[k, j] = jsumValues[k, j] / nRealTimeNum;
                            }
                        }
                    }

                    for (int j = 0; j < nNumSpecies; j++)
                    {
                        for (int k = 0; k < nNumLinks; k++)
                        {
                            SpeciesConcentrationAtLinks[k, j] = br.ReadSingle();
                            lsumValues[k, j] += SpeciesConcentrationAtLinks[k, j];
                            // Link rows follow the same seeding, widening and final-period mean
                            // steps as the node rows above.
                            if (h == nStartTime)
                            {
                                lminValues[k, j] = SpeciesConcentrationAtLinks[k, j];
                                lmaxValues[k, j] = SpeciesConcentrationAtLinks[k, j];
                            }
                            else if (lmaxValues[k, j] < SpeciesConcentrationAtLinks[k, j])
                                lmaxValues[k, j] = SpeciesConcentrationAtLinks[k, j];
                            else if (lminValues[k, j] > SpeciesConcentrationAtLinks[k, j])
                                lminValues[k, j] = SpeciesConcentrationAtLinks[k, j];

                            if (h == nEndTime - 1)
                            {
                                lmeanValues[k, j] = lsumValues[k, j] / nRealTimeNum;
                            }
                        }
                    }
                }

                // Summaries are assigned only after every period has been scanned, from the node
                // arrays for junctions, tanks and reservoirs and from the link arrays for pumps,
                // valves and pipes.
                if (Junctions != null)
                {
                    foreach (var junc in Junctions)
                    {
                        if (!junc.Active) continue;
                        int nIndex = junc.NetworkIndex - 1;
                        if (nIndex >= nNumNodes || nIndex < 0) continue;

                        // A fresh dictionary replaces any earlier summary. Inactive or
                        // out-of-range elements keep whatever summary they had.
                        junc.MsxSummary = new Dictionary<string, (double min, double max, double mean)>();
                        for (int i = 0; i < nNumSpecies; i++)
                        {
                            string sName = sSpeciesName[i];
                            if (!string.IsNullOrEmpty(sSpeciesUnit[i]))
                                sName += " (" + sSpeciesUnit[i] + ")";

                            // Each statistic is rounded to nMSXPrecision, and the key format
                            // matches the per-period results.
                            double dMin = Math.Round(jminValues[nIndex, i], nMSXPrecision);
                            double dMax = Math.Round(jmaxValues[nIndex, i], nMSXPrecision);
                            double dMean = Math.Round(jmeanValues[nIndex, i], nMSXPrecision);
                            junc.MsxSummary.Add(sName, (dMin, dMax, dMean));
                        }
                    }
                }

                // Tanks read the node statistics by the same one-based index as junctions.
                if (Tanks != null)
                {
                    foreach (var tank in Tanks)
                    {
                        if (!tank.Active) continue;
                        int nIndex = tank.NetworkIndex - 1;
                        if (nIndex >= nNumNodes || nIndex < 0) continue;

                        tank.MsxSummary = new Dictionary<string, (double min, double max, double mean)>();
                        for (int i = 0; i < nNumSpecies; i++)
                        {
                            string sName = sSpeciesName[i];
                            if (!string.IsNullOrEmpty(sSpeciesUnit[i]))
                                sName += " (" + sSpeciesUnit[i] + ")";

                            double dMin = Math.Round(jminValues[nIndex, i], nMSXPrecision);
                            double dMax = Math.Round(jmaxValues[nIndex, i], nMSXPrecision);
                            double dMean = Math.Round(jmeanValues[nIndex, i], nMSXPrecision);
                            tank.MsxSummary.Add(sName, (dMin, dMax, dMean));
                        }
                    }
                }

                // Reservoirs also use the node statistics.
                if (Reservoirs != null)
                {
                    foreach (var res in Reservoirs)
                    {
                        if (!res.Active) continue;
                        int nIndex = res.NetworkIndex - 1;
                        if (nIndex >= nNumNodes || nIndex < 0) continue;

                        res.MsxSummary = new Dictionary<string, (double min, double max, double mean)>();
                        for (int i = 0; i < nNumSpecies; i++)
                        {
                            string sName = sSpeciesName[i];
                            if (!string.IsNullOrEmpty(sSpeciesUnit[i]))
                                sName += " (" + sSpeciesUnit[i] + ")";

                            double dMin = Math.Round(jminValues[nIndex, i], nMSXPrecision);
                            double dMax = Math.Round(jmaxValues[nIndex, i], nMSXPrecision);
                            double dMean = Math.Round(jmeanValues[nIndex, i], nMSXPrecision);
                            res.MsxSummary.Add(sName, (dMin, dMax, dMean));
                        }
                    }
                }

                // Pumps, valves and pipes read the link statistics and are checked against the
                // link count.
                if (Pumps != null)
                {
                    foreach (var pump in Pumps)
                    {
                        if (!pump.Active) continue;
                        int nIndex = pump.NetworkIndex - 1;
                        if (nIndex >= nNumLinks || nIndex < 0) continue;

                        pump.MsxSummary = new Dictionary<string, (double min, double max, double mean)>();
                        for (int i = 0; i < nNumSpecies; i++)
                        {
                            string sName = sSpeciesName[i];
                            if (!string.IsNullOrEmpty(sSpeciesUnit[i]))
                                sName += " (" + sSpeciesUnit[i] + ")";

                            double dMin = Math.Round(lminValues[nIndex, i], nMSXPrecision);
                            double dMax = Math.Round(lmaxValues[nIndex, i], nMSXPrecision);
                            double dMean = Math.Round(lmeanValues[nIndex, i], nMSXPrecision);
                            pump.MsxSummary.Add(sName, (dMin, dMax, dMean));
                        }
                    }
                }

                if (Valves != null)
                {
                    foreach (var valve in Valves)
                    {
                        if (!valve.Active) continue;
                        int nIndex = valve.NetworkIndex - 1;
                        if (nIndex >= nNumLinks || nIndex < 0) continue;

                        valve.MsxSummary = new Dictionary<string, (double min, double max, double mean)>();
                        for (int i = 0; i < nNumSpecies; i++)
                        {
                            string sName = sSpeciesName[i];
                            if (!string.IsNullOrEmpty(sSpeciesUnit[i]))
                                sName += " (" + sSpeciesUnit[i] + ")";

                            double dMin = Math.Round(lminValues[nIndex, i], nMSXPrecision);
                            double dMax = Math.Round(lmaxValues[nIndex, i], nMSXPrecision);
                            double dMean = Math.Round(lmeanValues[nIndex, i], nMSXPrecision);
                            valve.MsxSummary.Add(sName, (dMin, dMax, dMean));
                        }
                    }
                }

                if (Pipes != null)
                {
                    foreach (var pipe in Pipes)
                    {
                        if (!pipe.Active) continue;
                        int nIndex = pipe.NetworkIndex - 1;
                        if (nIndex >= nNumLinks || nIndex < 0) continue;

                        pipe.MsxSummary = new Dictionary<string, (double min, double max, double mean)>();
                        for (int i = 0; i < nNumSpecies; i++)
                        {
                            string sName = sSpeciesName[i];
                            if (!string.IsNullOrEmpty(sSpeciesUnit[i]))
                                sName += " (" + sSpeciesUnit[i] + ")";

                            double dMin = Math.Round(lminValues[nIndex, i], nMSXPrecision);
                            double dMax = Math.Round(lmaxValues[nIndex, i], nMSXPrecision);
                            double dMean = Math.Round(lmeanValues[nIndex, i], nMSXPrecision);
                            pipe.MsxSummary.Add(sName, (dMin, dMax, dMean));
                        }
                    }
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
                br.Close();
                fs.Close();
            }
        }


        /// <summary>
        /// Builds FixedPressurePump records for pumps flagged FixedPressurePump. It returns null
        /// when there are no pumps, when none are flagged or when any exception occurs; otherwise
        /// it returns a list, which may be empty.
        /// </summary>
        public List<FixedPressurePump>? GetFixedPressurePumps()
        {
            try
            {
                if (Pumps == null || Pumps.Count < 1) return null;

                var fixedPressurePumps = Pumps.Where(p => p.FixedPressurePump).ToList();
                if (fixedPressurePumps.Count < 1) return null;

                // variables
                var joinList = new List<FixedPressurePump>();

                // process each fixed pressure pump
                foreach (var fixedPum in fixedPressurePumps)
                {
                    // The target falls back to the pump's downstream node when TargetNode is blank
                    // or whitespace.
                    string sJunction = fixedPum.TargetNode;
                    if (string.IsNullOrWhiteSpace(sJunction))
                    {
                        sJunction = fixedPum.ToNodeId;
                    }

                    var fpElevation = 0.0f;
                    if (!string.IsNullOrEmpty(sJunction))
                    {
                        // The target is looked up among junctions only. With Junctions null this
                        // throws, and the catch returns null for the whole call.
                        var junction = Junctions!.FirstOrDefault(p => p.AssetId == sJunction);
                        if (junction == null)
                        {
                            // A target that is not a known junction is cleared, and its elevation
                            // stays 0.
                            sJunction = "";
                        }
                        else
                            fpElevation = junction.Elevation;
                    }

                    var sDS = fixedPum.ToNodeId;
                    // A pump that is also fixed-flow is dropped when its target flow is zero or
                    // negative.
                    if (fixedPum.FixedFlowPump && fixedPum.TargetFlow <= 0) continue;

                    // The fixed-flow flag, target flow and flow pattern are copied along with the
                    // pressure target and downstream node.
                    joinList.Add(new FixedPressurePump
                    {
                        AssetID = fixedPum.AssetId,
                        TargetNode = sJunction,
                        TargetPressure = fixedPum.TargetPressure,
                        NodeElevation = fpElevation,
                        DSNode = sDS,
                        FixFlowPump = fixedPum.FixedFlowPump,
                        TargetFlow = fixedPum.TargetFlow,
                        FlowPatternID = fixedPum.FlowPattern,
                    });
                }

                return joinList;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Collects the asset ids of pumps, valves and pipes. An id shared across link types
        /// appears once, and bActiveOnly leaves out inactive links.
        /// </summary>
        public HashSet<string> GetLinkHashSet(bool bActiveOnly = false)
        {
            HashSet<string> dicLinks = new HashSet<string>();
            if (Pumps != null)
            {
                foreach (Pump pum in Pumps)
                {
                    if (bActiveOnly && !pum.Active) continue;
                    dicLinks.Add(pum.AssetId);
                }
            }

            if (Valves != null)
            {
                foreach (Valve val in Valves)
                {
                    if (bActiveOnly && !val.Active) continue;
                    dicLinks.Add(val.AssetId);
                }
            }

            if (Pipes != null)
            {
                foreach (Pipe pipe in Pipes)
                {
                    if (bActiveOnly && !pipe.Active) continue;
                    dicLinks.Add(pipe.AssetId);
                }
            }

            return dicLinks;
        }

        /// <summary>
        /// Maps each junction, tank and reservoir id to its Active flag. Assigning through the
        /// indexer means a repeated id keeps the later collection's value, so a reservoir overrides
        /// a junction with the same id.
        /// </summary>
        public Dictionary<string, bool> GetNodeStatusDictionary()
        {
            Dictionary<string, bool> dicNodes = new Dictionary<string, bool>();
            if (Junctions != null)
            {
                foreach (Junction junc in Junctions)
                {
                    dicNodes[junc.AssetId] = junc.Active;
                }
            }

            if (Tanks != null)
            {
                foreach (Tank tank in Tanks)
                {
                    dicNodes[tank.AssetId] = tank.Active;
                }
            }

            if (Reservoirs != null)
            {
                foreach (Reservoir res in Reservoirs)
                {
                    dicNodes[res.AssetId] = res.Active;
                }
            }

            return dicNodes;
        }

        /// <summary>
        /// Maps link ids to Active flags in the order pipes, pumps, then valves, so on a repeated
        /// id the valve's flag wins.
        /// </summary>
        public Dictionary<string, bool> GetLinkStatusDictionary()
        {
            Dictionary<string, bool> dicLinks = new Dictionary<string, bool>();

            if (Pipes != null)
            {
                foreach (Pipe pipe in Pipes)
                {
                    dicLinks[pipe.AssetId] = pipe.Active;
                }
            }
            
            if(Pumps != null)
            {
                foreach (Pump pum in Pumps)
                {
                    dicLinks[pum.AssetId] = pum.Active;
                }
            }

            if (Valves != null)
            {
                foreach (Valve val in Valves)
                {
                    dicLinks[val.AssetId] = val.Active;
                }
            }

            return dicLinks;
        }

        /// <summary>
        /// Each call builds new GraphTree.Node objects from asset id and X/Y coordinates. Later
        /// collections override earlier ones on a repeated id, and bActiveOnly skips inactive
        /// nodes.
        /// </summary>
        public Dictionary<string, CyneTra.Core.GraphTree.Node> GetNodeDictionary(bool bActiveOnly = false)
        {
            Dictionary<string, CyneTra.Core.GraphTree.Node> dicNodes = new Dictionary<string, CyneTra.Core.GraphTree.Node>();

            if (Junctions != null)
            {
                foreach (Junction junc in Junctions)
                {
                    if (bActiveOnly && !junc.Active) continue;
                    CyneTra.Core.GraphTree.Node junction = new GraphTree.Node(junc.AssetId, junc.X, junc.Y);
                    dicNodes[junc.AssetId] = junction;
                }
            }

            if (Tanks != null)
            {
                foreach (Tank tank in Tanks)
                {
                    if (bActiveOnly && !tank.Active) continue;
                    CyneTra.Core.GraphTree.Node tnk = new GraphTree.Node(tank.AssetId, tank.X, tank.Y);
                    dicNodes[tank.AssetId] = tnk;
                }
            }

            if (Reservoirs != null)
            {
                foreach (Reservoir res in Reservoirs)
                {
                    if (bActiveOnly && !res.Active) continue;
                    CyneTra.Core.GraphTree.Node resrv = new GraphTree.Node(res.AssetId, res.X, res.Y);
                    dicNodes[res.AssetId] = resrv;
                }
            }

            return dicNodes;
        }

        /// <summary>
        /// Keys fireflow demands by asset id; when ids repeat, the last demand in the list is kept.
        /// </summary>
        public Dictionary<string, FireflowDemand> GetFireflowDictionary()
        {
            Dictionary<string, FireflowDemand> dicFires = new Dictionary<string, FireflowDemand>();

            if (FireflowDemands != null)
            {
                foreach (FireflowDemand demand in FireflowDemands)
                {
                    dicFires[demand.AssetId] = demand;
                }
            }

            return dicFires;
        }

        /// <summary>
        /// Keys pipes by asset id; the last pipe with a given id wins, and bActiveOnly skips
        /// inactive pipes.
        /// </summary>
        public Dictionary<string, Pipe> GetPipeDictionary(bool bActiveOnly = false)
        {
            Dictionary<string, Pipe> dicPipes = new Dictionary<string, Pipe>();

            if (Pipes != null)
            {
                foreach (Pipe pipe in Pipes)
                {
                    if (bActiveOnly && !pipe.Active) continue;
                    dicPipes[pipe.AssetId] = pipe;
                }
            }

            return dicPipes;
        }

        /// <summary>
        /// Keys pumps by asset id, including inactive ones; the last pump with a given id wins.
        /// </summary>
        public Dictionary<string, Pump> GetPumpDictionary()
        {
            Dictionary<string, Pump> dicPumps = new Dictionary<string, Pump>();

            if (Pumps != null)
            {
                foreach (Pump pump in Pumps)
                {
                    dicPumps[pump.AssetId] = pump;
                }
            }

            return dicPumps;
        }


        /// <summary>
        /// Keys valves by asset id, including inactive ones; the last valve with a given id wins.
        /// </summary>
        public Dictionary<string, Valve> GetValveDictionary()
        {
            Dictionary<string, Valve> dicValves = new Dictionary<string, Valve>();

            if (Valves != null)
            {
                foreach (Valve valve in Valves)
                {
                    dicValves[valve.AssetId] = valve;
                }
            }

            return dicValves;
        }

        /// <summary>
        /// Gathers the node ids to exclude from fireflow: both ends of every pump and valve, and
        /// the far end of every pipe touching a tank. Inactive links count the same as active ones.
        /// </summary>
        public HashSet<string> GetFireflowExclusionNodes()
        {
            HashSet<string> exclusionNodes = new HashSet<string>();
            // add nodes that are added by pumps and valves
            if (Pumps != null && Pumps.Count > 0)
            {
                foreach (Pump pump in Pumps)
                {
                    if (!exclusionNodes.Contains(pump.FromNodeId)) exclusionNodes.Add(pump.FromNodeId);
                    if (!exclusionNodes.Contains(pump.ToNodeId)) exclusionNodes.Add(pump.ToNodeId);
                }
            }

            if (Valves != null && Valves.Count > 0)
            {
                foreach (Valve valve in Valves)
                {
                    if (!exclusionNodes.Contains(valve.FromNodeId)) exclusionNodes.Add(valve.FromNodeId);
                    if (!exclusionNodes.Contains(valve.ToNodeId)) exclusionNodes.Add(valve.ToNodeId);
                }
            }

            // add nodes that are physically connected to a tank through pipes.
            var dicTanks = GetTankDictionary();
            // The tank dictionary is built once so each pipe end check is a hash lookup. Without
            // tanks the pipe pass is skipped entirely.
            if (dicTanks.Count > 0)
            {
                if (Pipes != null && Pipes.Count > 0)
                {
                    foreach(Pipe pipe in Pipes)
                    {
                        // When both ends of a pipe are tanks, only the To end is added, because
                        // the else branch never runs.
                        if(!string.IsNullOrEmpty(pipe.FromNodeId) &&
                            dicTanks.ContainsKey(pipe.FromNodeId))
                        {
                            if (!exclusionNodes.Contains(pipe.ToNodeId)) exclusionNodes.Add(pipe.ToNodeId);
                        }
                        else if (!string.IsNullOrEmpty(pipe.ToNodeId) &&
                            dicTanks.ContainsKey(pipe.ToNodeId))
                        {
                            if (!exclusionNodes.Contains(pipe.FromNodeId)) exclusionNodes.Add(pipe.FromNodeId);
                        }
                    }
                }
            }

            return exclusionNodes;
        }

        /// <summary>
        /// Maps each junction id to the value GetOutputValue returns for "Pressure" at call time.
        /// Tanks and reservoirs are not included.
        /// </summary>
        public Dictionary<string, float> GetPressureDictionary()
        {
            Dictionary<string, float> dicPressures = new Dictionary<string, float>();

            if (Junctions != null)
            {
                foreach (Junction junc in Junctions)
                {
                    dicPressures[junc.AssetId] = junc.GetOutputValue("Pressure");
                }
            }

            return dicPressures;
        }

        /// <summary>
        /// Keys junctions by asset id; the last junction with a given id wins.
        /// </summary>
        public Dictionary<string, Junction> GetJunctionDictionary()
        {
            Dictionary<string, Junction> dicNodes = new Dictionary<string, Junction>();

            if (Junctions != null)
            {
                foreach (Junction junc in Junctions)
                {
                    dicNodes[junc.AssetId] = junc;
                }
            }

            return dicNodes;
        }

        /// <summary>
        /// Keys tanks by asset id. GetFireflowExclusionNodes uses it to test pipe ends.
        /// </summary>
        public Dictionary<string, Tank> GetTankDictionary()
        {
            Dictionary<string, Tank> dicNodes = new Dictionary<string, Tank>();

            if (Tanks != null)
            {
                foreach (Tank tank in Tanks)
                {
                    dicNodes[tank.AssetId] = tank;
                }
            }

            return dicNodes;
        }

        /// <summary>
        /// Keys reservoirs by asset id; the last reservoir with a given id wins.
        /// </summary>
        public Dictionary<string, Reservoir> GetReservoirDictionary()
        {
            Dictionary<string, Reservoir> dicNodes = new Dictionary<string, Reservoir>();

            if (Reservoirs != null)
            {
                foreach (Reservoir reservoir in Reservoirs)
                {
                    dicNodes[reservoir.AssetId] = reservoir;
                }
            }

            return dicNodes;
        }

        /// <summary>
        /// Patterns are keyed by ID instead of AssetId, and values are stored as object, so callers
        /// cast back to Pattern.
        /// </summary>
        public Dictionary<string, object> GetPatternDictionary()
        {
            Dictionary<string, object> dicPatterns = new Dictionary<string, object>();

            if (Patterns != null)
            {
                foreach (Pattern pattern in Patterns)
                {
                    dicPatterns[pattern.ID] = pattern;
                }
            }

            return dicPatterns;
        }

        /// <summary>
        /// Curves are keyed by ID and stored as object, the same way as patterns.
        /// </summary>
        public Dictionary<string, object> GetCurveDictionary()
        {
            Dictionary<string, object> dicCurves = new Dictionary<string, object>();

            if (Curves != null)
            {
                foreach (Curve curve in Curves)
                {
                    dicCurves[curve.ID] = curve;
                }
            }

            return dicCurves;
        }

        /// <summary>
        /// Returns the same ids as GetLinkHashSet with no active filter, gathered pipes first. The
        /// set holds each id once even when link types share an id.
        /// </summary>
        public HashSet<string> GetLinkList()
        {
            HashSet<string> dicLinks = new HashSet<string>();
            if (Pipes != null)
            {
                foreach (Pipe pipe in Pipes)
                {
                    if (!dicLinks.Contains(pipe.AssetId))
                        dicLinks.Add(pipe.AssetId);
                }
            }

            if (Pumps != null)
            {
                foreach (Pump pump in Pumps)
                {
                    if (!dicLinks.Contains(pump.AssetId))
                        dicLinks.Add(pump.AssetId);
                }
            }

            if (Valves != null)
            {
                foreach (Valve valve in Valves)
                {
                    if (!dicLinks.Contains(valve.AssetId))
                        dicLinks.Add(valve.AssetId);
                }
            }

            return dicLinks;
        }

        /// <summary>
        /// Maps each node id to the first link found touching it, searching pipes, then pumps, then
        /// valves. A node joined to both a pipe and a pump therefore maps to the pipe, and only one
        /// adjacent link is kept per node.
        /// </summary>
        public Dictionary<string, string> GetNodeLinkDictionary()
        {
            Dictionary<string, string> dicNodeLinks = new Dictionary<string, string>();
            if (Pipes != null)
            {
                foreach (Pipe pipe in Pipes)
                {
                    if(!dicNodeLinks.ContainsKey(pipe.FromNodeId))
                        dicNodeLinks[pipe.FromNodeId] = pipe.AssetId;
                    if (!dicNodeLinks.ContainsKey(pipe.ToNodeId))
                        dicNodeLinks[pipe.ToNodeId] = pipe.AssetId;
                }
            }

            if (Pumps != null)
            {
                foreach (Pump pump in Pumps)
                {
                    if (!dicNodeLinks.ContainsKey(pump.FromNodeId))
                        dicNodeLinks[pump.FromNodeId] = pump.AssetId;
                    if (!dicNodeLinks.ContainsKey(pump.ToNodeId))
                        dicNodeLinks[pump.ToNodeId] = pump.AssetId;
                }
            }

            if (Valves != null)
            {
                foreach (Valve valve in Valves)
                {
                    if (!dicNodeLinks.ContainsKey(valve.FromNodeId))
                        dicNodeLinks[valve.FromNodeId] = valve.AssetId;
                    if (!dicNodeLinks.ContainsKey(valve.ToNodeId))
                        dicNodeLinks[valve.ToNodeId] = valve.AssetId;
                }
            }

            return dicNodeLinks;
        }
    }
}
