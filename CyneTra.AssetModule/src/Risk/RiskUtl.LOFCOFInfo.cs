/*
 * Loads saved LOF/COF analysis items from per-asset-type JSON files and builds a peak LOF/COF
 * result from other saved items. AssetService supplies the files for an asset type. Items are
 * matched to files by file name without extension, ignoring case, and the item's Name is taken
 * from that file name. A file can be read in full, read only up to its Results property, or
 * scanned only for its Weight, so item lists can be built without results and HydrateLOFCOFResults
 * can fill the results in later. RunPeakLOFCOFAsync gathers each source item's saved results,
 * walks the asset layer on the ArcGIS queued thread, and keeps the highest source score for each
 * in-scope asset, scaled by the item's weight.
 */
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Editing.Attributes;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Mapping.Events;
using CyneTra.Application;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using TelraTec.Model;
using Newtonsoft.Json;
using System;
using Microsoft.VisualBasic;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Forms;
using UIArmorCore;

namespace CyneTra.AssetModule.Risk
{
    public partial class RiskUtl
    {
        /// <summary>
        /// Builds one result per in-scope asset whose ID appears in at least one source's saved
        /// results. The result's Value holds the winning source's name and its Score holds that
        /// source's score times pLOFCOFItem.Weight. Returns null with a message when there is no
        /// registration, no source, no usable saved result or no asset layer. Otherwise it returns
        /// whatever CollapseLOFCOFResults makes of the list, which may be partial after
        /// cancellation or an exception.
        /// </summary>
        private static async Task<List<COFResult>> RunPeakLOFCOFAsync(BackgroundWorker worker, DoWorkEventArgs e, COFItemInfo pLOFCOFItem, bool bIsLOF, int nAssetType)
        {
            AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null)
                return null;

            // The source names decide which other saved LOF or COF items are compared. An empty
            // list stops the run before any layer or file work.
            List<string> pSourceNames = pLOFCOFItem.GetSourceNameList();
            if (pSourceNames == null || pSourceNames.Count < 1)
            {
                ServiceModule.ShowMsg("No " + (bIsLOF ? "LOF" : "COF") + " sources are selected.", MessageCategory.Warning);
                return null;
            }

            List<Tuple<string, Dictionary<string, COFResult>>> pSourceResults = new List<Tuple<string, Dictionary<string, COFResult>>>();
            foreach (string sName in pSourceNames)
            {
                // An item listed as its own source is skipped, with names compared ignoring case,
                // so its own saved results never feed its peak.
                if (string.Equals(sName, pLOFCOFItem.Name, StringComparison.OrdinalIgnoreCase))
                    continue;

                // Sources are read in full, results included, for the same LOF/COF kind and asset
                // type. Missing, unreadable or result-less sources are silently dropped here; only
                // an all-empty outcome is reported below.
                COFItemInfo pSourceInfo = GetLOFCOFInfo(bIsLOF, nAssetType, sName);
                if (pSourceInfo == null || pSourceInfo.Results == null || pSourceInfo.Results.Count < 1)
                    continue;

                // Each source becomes a name-to-results dictionary keyed by asset ID, so the
                // per-row lookup below is a dictionary hit instead of a list scan.
                Dictionary<string, COFResult> pResultDict = pSourceInfo.GetResultDict();
                if (pResultDict == null || pResultDict.Count < 1)
                    continue;

                pSourceResults.Add(Tuple.Create(sName, pResultDict));
            }

            if (pSourceResults.Count < 1)
            {
                ServiceModule.ShowMsg("No saved results were found for the selected " + (bIsLOF ? "LOF" : "COF") + " sources.", MessageCategory.Warning);
                return null;
            }

            FeatureLayer assetlayer = AssetModule.GetAssetLayer(nAssetType);
            if (assetlayer == null)
            {
                System.Windows.Forms.MessageBox.Show("Could not open asset data.");
                return null;
            }

            // The scope and the field definition are resolved before entering QueuedTask, and the
            // lambda then reads them as captured values.
            AssetScopeSnapshot assetScope = await ResolveAssetScopeAsync(assetlayer, pAssetReginfo.LayerMappingInfo(nAssetType).IDField, nAssetType, pLOFCOFItem);
            FeatureClassDefinition pAssetDefinition = await LayerWrapper.GetFeatureClassDefinition(assetlayer);
            List<COFResult> pRiskList = new List<COFResult>();

            try
            {
                await QueuedTask.Run(async () =>
                {
                    // FindField gives -1 when the mapped ID field is absent. In that case every ID
                    // below stays empty, and every row is skipped.
                    int nAssetIDField = pAssetDefinition.FindField(pAssetReginfo.LayerMappingInfo(nAssetType).IDField);
                    // A scope count of zero ends the run with an empty list, which also avoids a
                    // division by zero in the progress percentage.
                    int nCount = (int)assetScope.Count;
                    if (nCount < 1)
                        return;
                    // The cursor walks the whole feature class, and rows are filtered against the
                    // scope's ObjectId set one by one.
                    using (ArcGIS.Core.Data.FeatureClass scopedAssetFeatureClass = assetlayer.GetFeatureClass())
                    using (RowCursor pAssetCursor = scopedAssetFeatureClass.Search(null))
                        {
                        int nCounter = 0;
                        while (pAssetCursor.MoveNext())
                        {
                            // On cancellation the loop breaks, and results gathered so far are
                            // still collapsed and returned.
                            if (IsCancellationPending(worker, e))
                                break;

                            ArcGIS.Core.Data.Row pRow = pAssetCursor.Current;
                            if (!assetScope.ObjectIds.Contains(pRow.GetObjectID()))
                                continue;

                            // Only in-scope rows are counted, so the percentage runs against the
                            // scope count. With 3 of 8 rows done, for example, it is (100*3)/8 =
                            // 37 under integer division. Rows later skipped for an empty ID still
                            // count.
                            nCounter++;
                            ReportProgress(worker, "Calculating " + pLOFCOFItem.Name + "...", (100 * nCounter) / nCount);

                            // Convert.ToString turns a null or DBNull field into an empty string,
                            // so those rows fall to the blank-ID skip.
                            string sID = "";
                            if (nAssetIDField > -1)
                                sID = Convert.ToString(pRow[nAssetIDField]);

                            if (string.IsNullOrWhiteSpace(sID))
                                continue;

                            // The ID is trimmed before the lookup, so the saved result keys must
                            // match the trimmed text exactly, as the dictionaries come from
                            // GetResultDict.
                            sID = sID.Trim();

                            // Peak mode looks through the other selected LOF/COF sources
                            // and keeps the strongest score found for this asset ID.
                            bool bFound = false;
                            string sPeakSourceName = "";
                            float rPeakSourceScore = 0;

                            // Sources are checked in the order they were listed. The bFound test
                            // makes the first hit win even when its score is negative or zero.
                            // Later sources replace it only on a strictly higher score, so on a
                            // tie the earlier source stays.
                            foreach (Tuple<string, Dictionary<string, COFResult>> pSource in pSourceResults)
                            {
                                COFResult pSourceResult;
                                if (!pSource.Item2.TryGetValue(sID, out pSourceResult))
                                    continue;

                                if (pSourceResult == null)
                                    continue;

                                float rSourceScore = pSourceResult.Score;
                                if (bFound == false || rSourceScore > rPeakSourceScore)
                                {
                                    bFound = true;
                                    rPeakSourceScore = rSourceScore;
                                    sPeakSourceName = pSource.Item1;
                                }
                            }

                            // Assets with no result in any source get no entry at all, rather than
                            // a zero score.
                            if (bFound == false)
                                continue;

                            // Example: sources A and B hold scores 3 and 5 for asset "P-1" and the
                            // item weight is 0.5. The result is AssetId "P-1", Value "B", Score
                            // 2.5.
                            COFResult pRiskResult = new COFResult();
                            pRiskResult.AssetId = sID;
                            pRiskResult.Value = sPeakSourceName;
                            pRiskResult.Score = rPeakSourceScore * pLOFCOFItem.Weight;
                            pRiskList.Add(pRiskResult);
                        }
                    }
                });
            }
            catch (Exception ex)
            {
                // Any failure on the queued thread shows only the message text, and execution goes
                // on to collapse the rows gathered before the failure.
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }

            return CollapseLOFCOFResults(pRiskList);
        }

        /// <summary>
        /// Deserialize a single LOF/COF JSON file into a COFItemInfo object.
        /// </summary>
        private static COFItemInfo GetLOFCOFInfo(string sFile, bool bIncludeResults = true)
        {
            // A missing file returns null with no message. Read failures below show a message
            // naming the file.
            if (File.Exists(sFile) == false)
                return null;

            // Without results, reading stops at the Results property, so a large saved result set
            // is never parsed.
            if (bIncludeResults == false)
                return GetLOFCOFDefinitionInfo(sFile);

            try
            {
                // The file name, not any Name stored in the JSON, becomes the item's Name, keeping
                // lookups by file name consistent with what callers see.
                string sName = Path.GetFileNameWithoutExtension(sFile);
                using (JsonReader reader = new JsonTextReader(new StreamReader(sFile)))
                {
                    JsonSerializer jsonSerializer = JsonSerializer.CreateDefault();
                    COFItemInfo pInfo = jsonSerializer.Deserialize<COFItemInfo>(reader);
                    // A null object from the serializer is passed through as null without a
                    // message.
                    if (pInfo != null)
                        pInfo.Name = sName;

                    return pInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read LOF/COF data. " + sFile, MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Deserialize LOF/COF JSON file into COFItemInfo object using the LOF/COF name (e.g. LOF name or COF name)
        /// </summary>
        public static COFItemInfo GetLOFCOFInfo(bool bIsLOF, string sName, bool bIncludeResults = true)
        {
            // Uses the active asset type from the registration and then behaves like the overload
            // that takes an asset type.
            return GetLOFCOFInfo(bIsLOF, AssetService.GetInstance().AssetRegInfo.GetActiveAssetType(), sName, bIncludeResults);
        }

        public static COFItemInfo GetLOFCOFInfo(bool bIsLOF, int nAssetType, string sName, bool bIncludeResults = true)
        {
            // An empty name, a missing registration or no analysis files all return null without a
            // message.
            if (string.IsNullOrEmpty(sName))
                return null;

            AssetRegInfo info = AssetService.GetInstance().AssetRegInfo;
            if (info == null)
                return null;

            string[] files = AssetService.GetInstance().GetAssetAnalysisFiles(nAssetType, bIsLOF ? AssetNameType.LOF : AssetNameType.COF);
            if (files == null || files.Length < 1)
                return null;

            // The first file whose name without extension matches sName, ignoring case, is used.
            // Any later file with the same name is ignored.
            string sFile = files.FirstOrDefault(p => string.Equals(Path.GetFileNameWithoutExtension(p), sName, StringComparison.OrdinalIgnoreCase));
            if (string.IsNullOrEmpty(sFile))
                return null;

            return GetLOFCOFInfo(sFile, bIncludeResults);
        }

        /// <summary>
        /// Reads only the LOF/COF definition properties from the saved analysis JSON
        /// and stops once the Results property begins.
        /// </summary>
        private static COFItemInfo GetLOFCOFDefinitionInfo(string sFile)
        {
            try
            {
                // The name is set from the file up front, and the stored Name property is skipped,
                // so the name checks before each return only matter if this assignment is removed.
                COFItemInfo pInfo = new COFItemInfo
                {
                    Name = Path.GetFileNameWithoutExtension(sFile)
                };

                using (JsonReader reader = new JsonTextReader(new StreamReader(sFile)))
                {
                    JsonSerializer jsonSerializer = JsonSerializer.CreateDefault();
                    while (reader.Read())
                    {
                        // Each known value is consumed whole by Deserialize or Skip, so the next
                        // EndObject met is the root object's end. A file with no Results property
                        // therefore still returns its definition.
                        if (reader.TokenType == JsonToken.EndObject)
                            break;

                        if (reader.TokenType != JsonToken.PropertyName)
                            continue;

                        string sProperty = Convert.ToString(reader.Value);
                        // The reader is moved onto the value token, since Deserialize and Skip
                        // both start from the current token.
                        if (!reader.Read())
                            break;

                        switch (sProperty)
                        {
                            case "Classes":
                                // A null Classes or SourceNames value becomes an empty list, so
                                // callers can enumerate without a null check.
                                pInfo.Classes = jsonSerializer.Deserialize<List<ClassInfo>>(reader) ?? new List<ClassInfo>();
                                break;
                            case "ID":
                                pInfo.ID = jsonSerializer.Deserialize<Guid>(reader);
                                break;
                            case "AssetCategory":
                                pInfo.AssetCategory = jsonSerializer.Deserialize<string>(reader);
                                break;
                            case "AssetType":
                                pInfo.AssetType = jsonSerializer.Deserialize<WaterAssetType>(reader);
                                break;
                            case "Enable":
                                pInfo.Enable = jsonSerializer.Deserialize<bool>(reader);
                                break;
                            case "Name":
                                // The name is taken from the file name.
                                reader.Skip();
                                break;
                            case "Weight":
                                pInfo.Weight = jsonSerializer.Deserialize<float>(reader);
                                break;
                            case "COFType":
                                pInfo.COFType = jsonSerializer.Deserialize<COFType>(reader);
                                break;
                            case "FieldName":
                                pInfo.FieldName = jsonSerializer.Deserialize<string>(reader);
                                break;
                            case "LayerName":
                                pInfo.LayerName = jsonSerializer.Deserialize<string>(reader);
                                break;
                            case "LayerFieldName":
                                pInfo.LayerFieldName = jsonSerializer.Deserialize<string>(reader);
                                break;
                            case "MaxDistance":
                                pInfo.MaxDistance = jsonSerializer.Deserialize<float>(reader);
                                break;
                            case "UniqueValue":
                                pInfo.UniqueValue = jsonSerializer.Deserialize<bool>(reader);
                                break;
                            case "DefaultScore":
                                pInfo.DefaultScore = jsonSerializer.Deserialize<int>(reader);
                                break;
                            case "TimeStep":
                                pInfo.TimeStep = jsonSerializer.Deserialize<int>(reader);
                                break;
                            case "FieldIndex":
                                pInfo.FieldIndex = jsonSerializer.Deserialize<int>(reader);
                                break;
                            case "WhereClause":
                                pInfo.WhereClause = jsonSerializer.Deserialize<string>(reader);
                                break;
                            case "IDField":
                                pInfo.IDField = jsonSerializer.Deserialize<string>(reader);
                                break;
                            case "FieldType":
                                pInfo.FieldType = jsonSerializer.Deserialize<int>(reader);
                                break;
                            case "ApplyNullValue":
                                pInfo.ApplyNullValue = jsonSerializer.Deserialize<bool>(reader);
                                break;
                            case "NullValueScore":
                                pInfo.NullValueScore = jsonSerializer.Deserialize<float>(reader);
                                break;
                            case "Comment":
                                pInfo.Comment = jsonSerializer.Deserialize<string>(reader);
                                break;
                            case "Scope":
                                pInfo.Scope = jsonSerializer.Deserialize<RiskScope>(reader);
                                break;
                            case "SavedSelection":
                                pInfo.SavedSelection = jsonSerializer.Deserialize<string>(reader);
                                break;
                            case "SavedQuery":
                                pInfo.SavedQuery = jsonSerializer.Deserialize<string>(reader);
                                break;
                            case "SourceNames":
                                pInfo.SourceNames = jsonSerializer.Deserialize<List<string>>(reader) ?? new List<string>();
                                break;
                            // Properties that come after Results in the file are never read and
                            // keep their defaults.
                            case "Results":
                                if (string.IsNullOrEmpty(pInfo.Name))
                                    pInfo.Name = Path.GetFileNameWithoutExtension(sFile);
                                return pInfo;
                            default:
                                reader.Skip();
                                break;
                        }
                    }
                }

                if (string.IsNullOrEmpty(pInfo.Name))
                    pInfo.Name = Path.GetFileNameWithoutExtension(sFile);

                return pInfo;
            }
            catch
            {
                // Any parse or IO failure, such as a type mismatch in a known property, discards
                // the whole item and returns null.
                ServiceModule.ShowMsg("Could not read LOF/COF data. " + sFile, MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Reads only the LOF/COF weight property from the saved analysis JSON
        /// without reading the saved results.
        /// </summary>
        private static COFItemInfo GetLOFCOFWeightInfo(string sFile)
        {
            if (File.Exists(sFile) == false)
                return null;

            try
            {
                COFItemInfo pInfo = new COFItemInfo
                {
                    Name = Path.GetFileNameWithoutExtension(sFile),
                    Weight = 1F
                };

                using (JsonReader reader = new JsonTextReader(new StreamReader(sFile)))
                {
                    while (reader.Read())
                    {
                        if (reader.TokenType != JsonToken.PropertyName)
                            continue;

                        if (!string.Equals(Convert.ToString(reader.Value), "Weight", StringComparison.OrdinalIgnoreCase))
                            continue;

                        // A JSON number arrives as a boxed double or integer and is converted to
                        // float, so 0.5 gives 0.5F. A non-numeric string makes Convert.ToSingle
                        // throw, which ends in the error message and null.
                        if (reader.Read() && reader.Value != null)
                            pInfo.Weight = Convert.ToSingle(reader.Value);

                        // The scan stops at the first match whether or not a value was read.
                        break;
                    }
                }

                return pInfo;
            }
            catch
            {
                ServiceModule.ShowMsg("Could not read LOF/COF weight data. " + sFile, MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Returns current saved LOF/COF weights for the requested source-name list.
        /// </summary>
        public static List<COFItemInfo> GetLOFCOFWeightInfoList(bool bIsLOF, List<string> pFilterList, int nAssetType = -1)
        {
            if (pFilterList == null || pFilterList.Count < 1)
                return null;

            AssetRegInfo info = AssetService.GetInstance().AssetRegInfo;
            if (info == null)
                return null;

            // A negative asset type means the registration's active type.
            if (nAssetType < 0)
                nAssetType = info.GetActiveAssetType();

            string[] files = AssetService.GetInstance().GetAssetAnalysisFiles(nAssetType, bIsLOF ? AssetNameType.LOF : AssetNameType.COF);
            if (files == null || files.Length < 1)
                return null;

            // Files are keyed by name without extension, ignoring case. When two paths share a
            // name, such as the same name with two extensions, the first listed path is kept, so
            // ToDictionary never sees a duplicate key.
            Dictionary<string, string> pFileMap = files.Where(p => !string.IsNullOrEmpty(p))
                .GroupBy(p => Path.GetFileNameWithoutExtension(p), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(p => p.Key, p => p.First(), StringComparer.OrdinalIgnoreCase);

            List<COFItemInfo> pWeightList = new List<COFItemInfo>();
            foreach (string sName in pFilterList)
            {
                if (string.IsNullOrEmpty(sName))
                    continue;

                string sFile;
                if (!pFileMap.TryGetValue(sName, out sFile))
                    continue;

                COFItemInfo pInfo = GetLOFCOFWeightInfo(sFile);
                if (pInfo == null)
                    continue;

                pInfo.Enable = true;
                pWeightList.Add(pInfo);
            }

            return pWeightList;
        }

        /// <summary>
        /// Returns all the saved analysis LOF/COF items with saved results.
        /// </summary>
        public static List<COFItemInfo> GetLOFCOFInfoList(bool bIsLOF)
        {
            return GetLOFCOFInfoList(bIsLOF, true);
        }

        /// <summary>
        /// Reads with the active asset type from the registration.
        /// </summary>
        public static List<COFItemInfo> GetLOFCOFInfoList(bool bIsLOF, bool bIncludeResults)
        {
            return GetLOFCOFInfoList(bIsLOF, bIncludeResults, AssetService.GetInstance().AssetRegInfo.GetActiveAssetType());
        }

        public static List<COFItemInfo> GetLOFCOFInfoList(bool bIsLOF, bool bIncludeResults, int nAssetType)
        {
            // Returns null when there is no registration or no file, and otherwise one item per
            // readable file. Unreadable files are dropped after their read method shows its
            // message.
            AssetRegInfo info = AssetService.GetInstance().AssetRegInfo;
            if (info == null)
                return null;

            // List all files in working directory..
            string[] files = AssetService.GetInstance().GetAssetAnalysisFiles(nAssetType, bIsLOF ? AssetNameType.LOF : AssetNameType.COF);
            if (files == null || files.Length < 1)
                return null;

            List<COFItemInfo> pLOFCOFItems = new List<COFItemInfo>();
            foreach (string sFile in files)
            {
                if (string.IsNullOrEmpty(sFile))
                    continue;

                COFItemInfo pInfo = GetLOFCOFInfo(sFile, bIncludeResults);
                if (pInfo == null)
                    continue;

                // Every listed item starts enabled. The filtering overload below then turns off
                // those not in its filter.
                pInfo.Enable = true;
                pLOFCOFItems.Add(pInfo);
            }

            return pLOFCOFItems;
        }

        /// <summary>
        /// Reads the saved analysis LOF/COF files and enables the ones found in pFilterList.
        /// </summary>
        public static List<COFItemInfo> GetLOFCOFInfoList(bool bIsLOF, List<string> pFilterList)
        {
            // Results are included by default, as in the overload without a filter.
            return GetLOFCOFInfoList(bIsLOF, pFilterList, true);
        }

        public static List<COFItemInfo> GetLOFCOFInfoList(bool bIsLOF, List<string> pFilterList, bool bIncludeResults)
        {
            return GetLOFCOFInfoList(bIsLOF, pFilterList, bIncludeResults, AssetService.GetInstance().AssetRegInfo.GetActiveAssetType());
        }

        /// <summary>
        /// Enables only items whose name is in pFilterList. List.Contains compares
        /// case-sensitively, unlike the file lookups, which ignore case. A null filter leaves every
        /// item enabled, while an empty filter disables them all.
        /// </summary>
        public static List<COFItemInfo> GetLOFCOFInfoList(bool bIsLOF, List<string> pFilterList, bool bIncludeResults, int nAssetType)
        {
            List<COFItemInfo> pLOFCOFItems = GetLOFCOFInfoList(bIsLOF, bIncludeResults, nAssetType);
            if (pLOFCOFItems == null)
                return null;

            if (pFilterList != null)
            {
                foreach (COFItemInfo info in pLOFCOFItems)
                {
                    if (pFilterList.Contains(info.Name))
                        info.Enable = true;
                    else
                        info.Enable = false;
                }
            }

            return pLOFCOFItems;
        }

        /// <summary>
        /// Fills Results in place for items that were loaded without them. Items that already hold
        /// results, have no name or have no matching file are left unchanged.
        /// </summary>
        public static void HydrateLOFCOFResults(List<COFItemInfo> pLOFCOFItems, bool bIsLOF, int nAssetType = -1)
        {
            if (pLOFCOFItems == null || pLOFCOFItems.Count < 1)
                return;

            AssetRegInfo pAssetRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetRegInfo == null)
                return;

            // A negative asset type means the registration's active type, as in
            // GetLOFCOFWeightInfoList.
            if (nAssetType < 0)
                nAssetType = pAssetRegInfo.GetActiveAssetType();

            string[] files = AssetService.GetInstance().GetAssetAnalysisFiles(nAssetType, bIsLOF ? AssetNameType.LOF : AssetNameType.COF);
            if (files == null || files.Length < 1)
                return;

            Dictionary<string, string> pFileMap = files.Where(p => !string.IsNullOrEmpty(p))
                .GroupBy(p => Path.GetFileNameWithoutExtension(p), StringComparer.OrdinalIgnoreCase)
                .ToDictionary(p => p.Key, p => p.First(), StringComparer.OrdinalIgnoreCase);

            foreach (COFItemInfo pItem in pLOFCOFItems)
            {
                if (pItem == null || string.IsNullOrEmpty(pItem.Name))
                    continue;

                if (pItem.Results != null && pItem.Results.Count > 0)
                    continue;

                string sFile;
                if (!pFileMap.TryGetValue(pItem.Name, out sFile))
                    continue;

                // The full file is read again, but only its Results are copied over. The item's
                // other properties, including any weight or enable state set by the caller, are
                // kept.
                COFItemInfo pSaved = GetLOFCOFInfo(sFile);
                // A saved file with no results leaves the item's Results unchanged.
                if (pSaved?.Results == null || pSaved.Results.Count < 1)
                    continue;

                pItem.Results = pSaved.Results;
            }
        }
    }
}
