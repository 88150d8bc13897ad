/*
 * Counts the links at each node, stores fireflow demands, copies a zone's fireflow records onto
 * matching junctions, clears those results, and writes each asset collection's output values to
 * CSV files. The CSV path starts at ExportOutputToCSV, which calls the generic ExportAssetOutput
 * once per asset type. ExportAssetOutput picks its columns with IsExportCategory and reads values
 * through TypeDescriptor property descriptors. While a row is written, an asset's writable
 * DisplayUnit property is set to false and restored afterwards, so the export briefly changes
 * asset state.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using CsvHelper;
using System.Globalization;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Editor;

namespace CyneTra.Core.Water
{
    /// <summary>
    /// EPANET model data
    /// </summary>
    public partial class WaterModelInfo
    {
        /// <summary>
        /// Node ID => num of links
        /// </summary>
        /// <returns></returns>
        public Dictionary<string, int> GetNodeLinkCountDictionary()
        {
            // Each pipe, pump and valve adds one to both its from-node and to-node count, so a
            // node joined by two pipes and one pump maps to 3. A link whose ends are the same node
            // adds 2 to that node. Nodes with no links are absent rather than mapped to 0, and
            // null collections are skipped.
            Dictionary<string, int> nodeLinksDict = new Dictionary<string, int>();
            if (Pipes != null)
            {
                foreach (Pipe pipe in Pipes)
                {
                    if (!nodeLinksDict.ContainsKey(pipe.FromNodeId))
                        nodeLinksDict[pipe.FromNodeId] = 1;
                    else
                        nodeLinksDict[pipe.FromNodeId]++;
                    if (!nodeLinksDict.ContainsKey(pipe.ToNodeId))
                        nodeLinksDict[pipe.ToNodeId] = 1;
                    else
                        nodeLinksDict[pipe.ToNodeId]++;
                }
            }
            if (Pumps != null)
            {
                foreach (var pump in Pumps)
                {
                    if (!nodeLinksDict.ContainsKey(pump.FromNodeId))
                        nodeLinksDict[pump.FromNodeId] = 1;
                    else
                        nodeLinksDict[pump.FromNodeId]++;
                    if (!nodeLinksDict.ContainsKey(pump.ToNodeId))
                        nodeLinksDict[pump.ToNodeId] = 1;
                    else
                        nodeLinksDict[pump.ToNodeId]++;
                }
            }
            if (Valves != null)
            {
                foreach (var va in Valves)
                {
                    if (!nodeLinksDict.ContainsKey(va.FromNodeId))
                        nodeLinksDict[va.FromNodeId] = 1;
                    else
                        nodeLinksDict[va.FromNodeId]++;
                    if (!nodeLinksDict.ContainsKey(va.ToNodeId))
                        nodeLinksDict[va.ToNodeId] = 1;
                    else
                        nodeLinksDict[va.ToNodeId]++;
                }
            }
            return nodeLinksDict;
        }

        /// <summary>
        /// Set the list of fireflow demands and, if given, the fireflow option
        /// </summary>
        /// <param name="pFFList"></param>
        public void SetFireflowDemands(List<FireflowDemand> pFFList,FireflowOption pFFOption=null)
        {
            // The list is stored by reference and replaces any previous list, while a null option
            // leaves the current FireflowOption unchanged.
            FireflowDemands = pFFList;
            if (pFFOption != null)
                this.FireflowOption = pFFOption;
        }

        /// <summary>
        /// save fireflow results of a fireflow zone to junctions
        /// </summary>
        public void SaveFireflowResultToJunctions(FireflowZoneInfo pFFZoneInfo)
        {
            // pFFZoneInfo itself must not be null. A null or empty record list or junction list
            // makes the call do nothing.
            if (pFFZoneInfo.FireflowRecords != null && pFFZoneInfo.FireflowRecords.Count > 0)
            {
                if (Junctions != null && Junctions.Count > 0)
                {
                    // Records with an empty AssetId or an id that matches no junction are skipped
                    // without error. If two records share an id, SetFireflowResult is called for
                    // each of them in list order.
                    Dictionary<string, Junction> juncDict = GetJunctionDictionary();
                    foreach (FireflowRecord record in pFFZoneInfo.FireflowRecords)
                    {
                        string juncId = record.AssetId;
                        if (string.IsNullOrEmpty(juncId))
                            continue;
                        if (!juncDict.ContainsKey(juncId))
                            continue;
                        //the zone name is passed along with the fireflow results
                        juncDict[juncId].SetFireflowResult(pFFZoneInfo.Name, record);
                    }
                }
            }
        }

        public void ClearFireflowResults()
        {
            if (Junctions == null)
                return;
            foreach(Junction junc in Junctions)
            {
                // Both the demand and the stored results are reset for every junction.
                junc.FireflowDemand = 0;
                junc.ClearFireflowResult();
            }
        }
        /// <summary>
        /// Returns false for a blank folder, when an export returns false, or when any exception is
        /// thrown, such as an IO error. Files already written before the failure stay on disk.
        /// CreateDirectory does nothing if the folder exists.
        /// </summary>
        public bool ExportOutputToCSV(string sFolder, bool bIncludeSummary)
        {
            if(string.IsNullOrWhiteSpace(sFolder))
                return false;
            try
            {
                Directory.CreateDirectory(sFolder);

                // The && chain stops at the first export that returns false, so the later files
                // are not written. An asset list that is null writes no file and does not stop
                // the chain.
                return ExportAssetOutput(Junctions, Path.Combine(sFolder, "Junction.csv"), bIncludeSummary) &&
                    ExportAssetOutput(Reservoirs, Path.Combine(sFolder, "Reservoir.csv"), bIncludeSummary) &&
                    ExportAssetOutput(Tanks, Path.Combine(sFolder, "Tank.csv"), bIncludeSummary) &&
                    ExportAssetOutput(Pipes, Path.Combine(sFolder, "Pipe.csv"), bIncludeSummary) &&
                    ExportAssetOutput(Pumps, Path.Combine(sFolder, "Pump.csv"), bIncludeSummary) &&
                    ExportAssetOutput(Valves, Path.Combine(sFolder, "Valve.csv"), bIncludeSummary);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Errors here are not turned into false; they surface as exceptions to the caller's catch.
        /// </summary>
        private static bool ExportAssetOutput<T>(IEnumerable<T> assets, string fileName, bool includeSummary)
        {
            if (assets == null)
                return true;

            // Columns come from the declared type T, not from each asset's runtime type. They are
            // AssetId plus every Output property, plus the Summary properties when includeSummary
            // is set, in TypeDescriptor order.
            var properties = TypeDescriptor.GetProperties(typeof(T))
                .Cast<PropertyDescriptor>()
                .Where(property => property.Name == "AssetId" || IsExportCategory(property.Category, includeSummary))
                .ToList();

            // Any existing file is overwritten and written as UTF-8 without a byte order mark. The
            // invariant culture keeps '.' as the decimal separator, and leaveOpen false makes
            // disposing the CsvWriter also close the StreamWriter.
            using (var writer = new StreamWriter(fileName, false, new UTF8Encoding(false)))
            using (var csv = new CsvHelper.CsvWriter(writer, System.Globalization.CultureInfo.InvariantCulture, false))
            {
                foreach (var property in properties)
                    csv.WriteField(property.DisplayName);
                csv.NextRecord();

                // This null fallback never applies, because a null list has already returned
                // early.
                foreach (var asset in assets ?? Enumerable.Empty<T>())
                {
                    // DisplayUnit is looked up on the asset's runtime type, so it is found even
                    // when T does not declare it. When it is absent, values are written unchanged.
                    var assetProperties = TypeDescriptor.GetProperties(asset);
                    var unitProperty = assetProperties["DisplayUnit"];
                    var originalUnit = unitProperty?.GetValue(asset);

                    try
                    {
                        if (unitProperty != null && !unitProperty.IsReadOnly)
                            unitProperty.SetValue(asset, false);

                        foreach (var property in properties)
                            csv.WriteField(property.GetValue(asset));
                        csv.NextRecord();
                    }
                    finally
                    {
                        // Because this runs in finally, the original unit is restored even if
                        // writing a field throws.
                        if (unitProperty != null && !unitProperty.IsReadOnly)
                            unitProperty.SetValue(asset, originalUnit);
                    }
                }
            }

            return true;
        }

        private static bool IsExportCategory(string category, bool includeSummary)
        {
            if (string.IsNullOrEmpty(category))
                return false;

            int colonIndex = category.IndexOf(':');
            // Only the text after the first colon counts: "2: Output" gives "Output" and matches,
            // "Input" fails, and "A:B:Output" gives "B:Output", which does not match.
            string group = colonIndex >= 0 ? category.Substring(colonIndex + 1).Trim() : category.Trim();
            return group.Equals("Output", StringComparison.OrdinalIgnoreCase) ||
                (includeSummary && group.Equals("Summary", StringComparison.OrdinalIgnoreCase));
        }
    }
}
