/*
 * Stores asset analysis records (pipe inspection, risk, likelihood and consequence of failure,
 * remaining useful life, rehab and failure-prediction input) as JSON files, and builds the file
 * paths used for hydraulic model scenarios. Each named record lives in its own JSON file inside
 * the folder that GetAssetDataPath returns for an asset type and name type. The named loaders
 * return null when the file is missing, and they set the loaded object's Name from the requested
 * name rather than from the JSON. Read and write errors inside their try blocks are shown through
 * ServiceModule.ShowMsg and turned into null or false. Risk files can also be read without their
 * large result arrays: a small text scanner cuts the JSON before the first bulky property. The
 * scenario methods send the base scenario to Base.* files in the data folder and every other
 * scenario to a subfolder named after it; saving writes a .run file and alternative data, then can
 * regenerate the .inp file.
 */
using CyneTra.Core.Analysis;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.ML;
using CyneTra.Core.Risk;
using CyneTra.Core.Rehab;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using CyneTra.EntityFrameworkCore;
using CyneTra.Core.Utl;
using Microsoft.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.IO;
using System.Collections.Generic;
using CyneTra.Core.Survey;

namespace CyneTra.Application
{
    public partial class AssetService : BaseService, IAssetService
    {
        /// <summary>
        /// Releases the lock on one asset data file. It returns at once when asset data locking is
        /// off in AssetRegInfo, so callers can call it without checking the lock setting first.
        /// </summary>
        public void RemoveLock(string sName, int nAssetType, AssetNameType nNameType)
        {
            if (this.AssetRegInfo.AssetDataLock == false) return;

            string sPath = this.GetAssetDataPath(nAssetType, nNameType);

            // The file being unlocked is the same <name>.json path that the loaders and savers
            // build for this asset type and name type.
            string sFile = Path.Combine(sPath, sName + ".json");
            if (string.IsNullOrEmpty(sFile)) return;

            Locker.UnlockFile(sFile);
        }
        /// <summary>
        /// Loads a pipe inspection record from the folder for asset type code 8 with no name type.
        /// Unlike the analysis loaders, an empty name is not replaced by an active analysis name.
        /// The result is null when the file is missing or cannot be parsed.
        /// </summary>
        public PipeInspectionInfo GetPipeInspectionInfo(string sName)
        {
            // Get the file path for pipe inspection
            string sPath = this.GetAssetDataPath(8, AssetNameType.None);
            string sFile = Path.Combine(sPath, sName + ".json");
            if (!File.Exists(sFile)) return null;

            try
            {
                using (StreamReader pReader = new StreamReader(sFile))
                {
                    string sJSON = pReader.ReadToEnd();
                    var pInspInfo = JsonConvert.DeserializeObject<PipeInspectionInfo>(sJSON);
                    // Name comes from the requested file name, not from the JSON, so the object
                    // always matches the file it was read from.
                    if (pInspInfo != null) pInspInfo.Name = sName;

                    return pInspInfo;
                }
            }
            catch (Exception)
            {
                // Read and parse errors both become a null result after the message is shown, so a
                // caller cannot tell a corrupt file from a missing one.
                ServiceModule.ShowMsg("Could not read pipe insepction data.", MessageCategory.Error);
                return null;
            }
        }
        /// <summary>
        /// Writes the record under its own Name into the folder GetPipeInspectionInfo reads,
        /// replacing any existing file. A failure shows the exception text and returns false.
        /// </summary>
        public bool SavePipeInspectionInfoToDB(PipeInspectionInfo pInspInfo)
        {
            try
            {
                // Get the file path for pipe inspection
                string sPath = this.GetAssetDataPath(8, AssetNameType.None);
                string sFile = Path.Combine(sPath, pInspInfo.Name + ".json");

                string sJSON = JsonConvert.SerializeObject(pInspInfo, Formatting.None);
                File.WriteAllText(sFile, sJSON);

                return true;
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not save pipe inspection data. " + pEx.Message, MessageCategory.Error);
                return false;
            }
        }
        /// <summary>
        /// Loads the active risk analysis of the active asset type, with its full results. It
        /// returns null when no risk analysis is active.
        /// </summary>
        public RiskInfo GetRiskInfo()
        {
            string sName = this.GetActiveAssetAnalysisName(this.AssetRegInfo.GetActiveAssetType(), AssetNameType.Risk);
            if (string.IsNullOrEmpty(sName)) return null;

            return GetRiskInfo(sName);
        }
        /// <summary>
        /// Does the same as the parameterless overload but for an explicit asset type. nAssetType
        /// drives both the name lookup and the folder, because it is passed straight to
        /// GetRiskInfoOfType.
        /// </summary>
        public RiskInfo GetRiskInfo(int nAssetType)
        {
            string sName = this.GetActiveAssetAnalysisName(nAssetType, AssetNameType.Risk);
            if (string.IsNullOrEmpty(sName)) return null;

            return GetRiskInfoOfType(nAssetType, sName, true);
        }
        public RiskInfo GetRiskInfo(string sName)
        {
            return GetRiskInfo(sName, true);
        }
        /// <summary>
        /// With bIncludeResults false, only metadata is returned (through GetRiskInfoMetadata), so
        /// the large item and result collections are never deserialized.
        /// </summary>
        public RiskInfo GetRiskInfo(string sName, bool bIncludeResults)
        {
            return GetRiskInfoOfType(this.AssetRegInfo.GetActiveAssetType(), sName, bIncludeResults);
        }
        /// <summary>
        /// Steps, in order: resolve an empty name to the active risk analysis, build the path under
        /// the Risk name type, return null if the file is missing, then load either metadata only
        /// or the whole object. Both branches set Name from sName.
        /// </summary>
        private RiskInfo GetRiskInfoOfType(int nAssetType, string sName, bool bIncludeResults)
        {
            if (string.IsNullOrEmpty(sName))
            {
                sName = this.GetActiveAssetAnalysisName(nAssetType, AssetNameType.Risk);
            }
            if (string.IsNullOrEmpty(sName)) return null;

            string sPath = this.GetAssetDataPath(nAssetType, AssetNameType.Risk);
            string sFile = Path.Combine(sPath, sName + ".json");
            if (!File.Exists(sFile)) return null;
            // The metadata branch comes after the existence check, so GetRiskInfoMetadata is only
            // ever given a file that exists.
            if (!bIncludeResults)
            {
                var pInfo = GetRiskInfoMetadata(sFile);
                if (pInfo != null) pInfo.Name = sName;
                return pInfo;
            }

            try
            {
                using (StreamReader pReader = new StreamReader(sFile))
                {
                    string sJSON = pReader.ReadToEnd();
                    var pRiskInfo = JsonConvert.DeserializeObject<RiskInfo>(sJSON);
                    if (pRiskInfo != null) pRiskInfo.Name = sName;

                    return pRiskInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read risk data.", MessageCategory.Error);
                return null;
            }
        }
        /// <summary>
        /// Builds a risk object that carries only the properties written before the first large
        /// collection. It cuts the raw JSON at that point, closes the object again, and
        /// deserializes that prefix. LOFList and COFList are then pulled out of the full text one
        /// by one.
        /// </summary>
        private RiskInfo GetRiskInfoMetadata(string sFile)
        {
            try
            {
                string sJSON = File.ReadAllText(sFile);
                // The cut point is the first quoted "LOFItems". If that is absent, it is
                // "RiskResults". If both are absent, it is the last closing brace, which keeps the
                // whole object. Any property serialized after the cut point is left out of the
                // metadata.
                int nTrimIndex = FindJsonPropertyIndex(sJSON, nameof(RiskInfo.LOFItems));
                if (nTrimIndex < 0) nTrimIndex = FindJsonPropertyIndex(sJSON, nameof(RiskInfo.RiskResults));
                if (nTrimIndex < 0) nTrimIndex = sJSON.LastIndexOf('}');
                if (nTrimIndex < 0) return null;

                // Example: {"Method":1,"LOFItems":[...],...} is cut to {"Method":1, and the
                // trailing comma is dropped below. Appending "}" then gives {"Method":1}.
                string sMetaData = sJSON.Substring(0, nTrimIndex).TrimEnd();
                if (sMetaData.EndsWith(",")) sMetaData = sMetaData.Substring(0, sMetaData.Length - 1);

                // The brace is added back so the prefix parses as a complete object. If the cut
                // fell inside nested data, deserialization throws, and the catch shows the error
                // and returns null.
                var pRiskInfo = JsonConvert.DeserializeObject<RiskInfo>(sMetaData + "}");
                if (pRiskInfo == null) return null;

                // Here Name is taken from the file name itself. The three large collections are
                // then cleared, so a metadata object never carries item or result data, even when
                // one of them appeared before the cut.
                pRiskInfo.Name = Path.GetFileNameWithoutExtension(sFile);
                pRiskInfo.LOFItems = null;
                pRiskInfo.COFItems = null;
                pRiskInfo.RiskResults = null;
                // LOFList and COFList may have been serialized after the cut point, so they are
                // read from the full text. Each stays null when its property is missing.
                pRiskInfo.LOFList = ExtractJsonProperty<List<string>>(sJSON, nameof(RiskInfo.LOFList));
                pRiskInfo.COFList = ExtractJsonProperty<List<string>>(sJSON, nameof(RiskInfo.COFList));

                return pRiskInfo;
            }
            catch
            {
                ServiceModule.ShowMsg("Could not read risk data.", MessageCategory.Error);
                return null;
            }
        }
        /// <summary>
        /// Reads one property's value by scanning text: find the quoted name, take the first colon
        /// after it, skip whitespace, find where the value ends, then deserialize just that
        /// substring as T. Any missing step yields default(T); a deserialization error is left for
        /// the caller to catch.
        /// </summary>
        private static T ExtractJsonProperty<T>(string sJSON, string sPropertyName)
        {
            int nPropertyIndex = FindJsonPropertyIndex(sJSON, sPropertyName);
            if (nPropertyIndex < 0) return default(T);

            // Example: in "COFList": ["A","B"], the colon search starts at the opening quote of
            // the name. After the colon, the whitespace skip leaves nValueStart on the '['.
            int nValueStart = sJSON.IndexOf(':', nPropertyIndex);
            if (nValueStart < 0) return default(T);

            nValueStart++;
            while (nValueStart < sJSON.Length && char.IsWhiteSpace(sJSON[nValueStart])) nValueStart++;
            if (nValueStart >= sJSON.Length) return default(T);

            int nValueEnd = FindJsonValueEndIndex(sJSON, nValueStart);
            if (nValueEnd <= nValueStart) return default(T);

            string sValue = sJSON.Substring(nValueStart, nValueEnd - nValueStart);
            return JsonConvert.DeserializeObject<T>(sValue);
        }
        /// <summary>
        /// Returns the index of the opening quote of the first ordinal, case-sensitive match of the
        /// quoted name, or -1 for empty input or no match. It does not check whether the match is a
        /// key or text inside a string value, and the match may be at any nesting level.
        /// </summary>
        private static int FindJsonPropertyIndex(string sJSON, string sPropertyName)
        {
            if (string.IsNullOrEmpty(sJSON) || string.IsNullOrEmpty(sPropertyName)) return -1;

            return sJSON.IndexOf("\"" + sPropertyName + "\"", StringComparison.Ordinal);
        }
        /// <summary>
        /// Returns the end index (exclusive) of the JSON value that starts at nStartIndex. It
        /// returns -1 when the start is out of range or a bracketed value never closes.
        /// </summary>
        private static int FindJsonValueEndIndex(string sJSON, int nStartIndex)
        {
            if (string.IsNullOrEmpty(sJSON) || nStartIndex < 0 || nStartIndex >= sJSON.Length) return -1;

            char chStart = sJSON[nStartIndex];
            // For arrays and objects, depth counts only the bracket kind that opened the value.
            // Brackets of the other kind inside it cannot close it, because only chEnd lowers the
            // depth.
            if (chStart == '[' || chStart == '{')
            {
                char chEnd = chStart == '[' ? ']' : '}';
                int nDepth = 0;
                bool bInString = false;
                bool bIsEscaped = false;

                for (int nIndex = nStartIndex; nIndex < sJSON.Length; nIndex++)
                {
                    char ch = sJSON[nIndex];
                    // Inside a string, a backslash marks the next character as literal. So \" does
                    // not end the string, and brackets inside strings are ignored. Example:
                    // ["a]","b\"]"] ends only after the final ].
                    if (bInString)
                    {
                        if (bIsEscaped)
                        {
                            bIsEscaped = false;
                        }
                        else if (ch == '\\')
                        {
                            bIsEscaped = true;
                        }
                        else if (ch == '"')
                        {
                            bInString = false;
                        }
                        continue;
                    }

                    if (ch == '"')
                    {
                        bInString = true;
                        continue;
                    }

                    if (ch == chStart) nDepth++;
                    if (ch == chEnd)
                    {
                        nDepth--;
                        // Returns one past the matching bracket, so Substring(start, end - start)
                        // includes it. Example: for [1,[2]] starting at 0, depth runs 1, 2, 1 and
                        // reaches 0 at index 6, so 7 is returned.
                        if (nDepth == 0) return nIndex + 1;
                    }
                }

                return -1;
            }

            // A scalar ends at the first ',' or '}' with no tracking of quotes. Whitespace before
            // the delimiter stays in the value, and a value running to the end of the text ends at
            // its length.
            int nValueEnd = nStartIndex;
            while (nValueEnd < sJSON.Length && sJSON[nValueEnd] != ',' && sJSON[nValueEnd] != '}') nValueEnd++;

            return nValueEnd;
        }
        /// <summary>
        /// Loads a likelihood-of-failure record for the active asset type, resolving an empty name
        /// to the active LOF analysis. It deserializes as COFItemInfo, the same class the COF
        /// loader uses, so both kinds share one shape.
        /// </summary>
        public COFItemInfo GetLOFInfo(string sName)
        {
            if (string.IsNullOrEmpty(sName))
            {
                sName = this.GetActiveAssetAnalysisName(this.AssetRegInfo.GetActiveAssetType(), AssetNameType.LOF);
            }
            if (string.IsNullOrEmpty(sName)) return null;

            string sPath = this.GetAssetDataPath(this.AssetRegInfo.GetActiveAssetType(), AssetNameType.LOF);
            string sFile = Path.Combine(sPath, sName + ".json");
            if (!File.Exists(sFile)) return null;

            try
            {
                using (StreamReader pReader = new StreamReader(sFile))
                {
                    string sJSON = pReader.ReadToEnd();
                    var pInfo = JsonConvert.DeserializeObject<COFItemInfo>(sJSON);
                    if (pInfo != null) pInfo.Name = sName;

                    return pInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read LOF data.", MessageCategory.Error);
                return null;
            }
        }
        /// <summary>
        /// This is the consequence-of-failure counterpart of GetLOFInfo. Only the name type used
        /// for the folder and the error text differ.
        /// </summary>
        public COFItemInfo GetCOFInfo(string sName)
        {
            if (string.IsNullOrEmpty(sName))
            {
                sName = this.GetActiveAssetAnalysisName(this.AssetRegInfo.GetActiveAssetType(), AssetNameType.COF);
            }
            if (string.IsNullOrEmpty(sName)) return null;

            string sPath = this.GetAssetDataPath(this.AssetRegInfo.GetActiveAssetType(), AssetNameType.COF);
            string sFile = Path.Combine(sPath, sName + ".json");
            if (!File.Exists(sFile)) return null;

            try
            {
                using (StreamReader pReader = new StreamReader(sFile))
                {
                    string sJSON = pReader.ReadToEnd();
                    var pInfo = JsonConvert.DeserializeObject<COFItemInfo>(sJSON);
                    if (pInfo != null) pInfo.Name = sName;

                    return pInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read COF data.", MessageCategory.Error);
                return null;
            }
        }
        /// <summary>
        /// Saves to the folder of the active asset type, through the overload that takes an
        /// explicit type.
        /// </summary>
        public bool SaveLOFCOFInfoToDB(bool bIsCOF, COFItemInfo pDataInfo)
        {
            return SaveLOFCOFInfoToDB(this.AssetRegInfo.GetActiveAssetType(), bIsCOF, pDataInfo);
        }
        /// <summary>
        /// bIsCOF chooses between the COF and LOF folders. The file is named after pDataInfo.Name
        /// and replaced if it exists, and any failure shows the exception text and returns false.
        /// </summary>
        public bool SaveLOFCOFInfoToDB(int nAssetType, bool bIsCOF, COFItemInfo pDataInfo)
        {
            try
            {
                string sPath = this.GetAssetDataPath(nAssetType, bIsCOF ? AssetNameType.COF : AssetNameType.LOF);
               
                string sFile = Path.Combine(sPath, pDataInfo.Name + ".json");

                string sJSON = JsonConvert.SerializeObject(pDataInfo, Formatting.None);
                File.WriteAllText(sFile, sJSON);

                return true;
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not save " + (bIsCOF ? "COF" : "LOF") + " data. " + pEx.Message, MessageCategory.Error);
                return false;
            }
        }
        public bool SaveRiskInfoToDB(RiskInfo pRiskInfo, bool bExportCSV = false)
        {
            return SaveRiskInfoToDB(this.AssetRegInfo.GetActiveAssetType(), pRiskInfo, bExportCSV);
        }
        /// <summary>
        /// Writes the whole risk object, results included, as one compact JSON line. This is why
        /// GetRiskInfoMetadata has to scan around the result arrays when it reads only metadata.
        /// </summary>
        public bool SaveRiskInfoToDB(int nAssetType, RiskInfo pRiskInfo, bool bExportCSV=false)
        {
            try
            {
                string sPath = this.GetAssetDataPath(nAssetType, AssetNameType.Risk);

                string sFile = Path.Combine(sPath, pRiskInfo.Name + ".json");

                string sJSON = JsonConvert.SerializeObject(pRiskInfo, Formatting.None);
                File.WriteAllText(sFile, sJSON);

                // The CSV is written only when requested and when results exist. It goes beside
                // the JSON with the same base name. Whether the CSV write succeeds does not change
                // the return value.
                if (bExportCSV)
                {
                    var pResults = pRiskInfo.RiskResults;
                    if (pResults != null && pResults.Count > 0)
                    {
                        string sCSVFile = Path.Combine(sPath, pRiskInfo.Name + ".csv");
                        if (IOUtl.WriteListToCSVFile(pResults.ToArray(), sCSVFile))
                        {
                        }
                    }
                }

                return true;
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not save risk data. " + pEx.Message, MessageCategory.Error);
                return false;
            }
        }
        /// <summary>
        /// Loads a remaining-useful-life record from the active asset type's RUL folder, resolving
        /// an empty name to the active RUL analysis.
        /// </summary>
        public RULInfo GetRULInfo(string sName )
        {
            if (string.IsNullOrEmpty(sName))
            {
                sName = this.GetActiveAssetAnalysisName(this.AssetRegInfo.GetActiveAssetType(), AssetNameType.RUL);
            }
            if (string.IsNullOrEmpty(sName)) return null;

            string sPath = this.GetAssetDataPath(this.AssetRegInfo.GetActiveAssetType(),AssetNameType.RUL);
            string sFile = Path.Combine(sPath, sName + ".json");
            if (!File.Exists(sFile)) return null;

            try
            {
                using (StreamReader pReader = new StreamReader(sFile))
                {
                    string sJSON = pReader.ReadToEnd();
                    var pInfo = JsonConvert.DeserializeObject<RULInfo>(sJSON);
                    if (pInfo != null) pInfo.Name = sName;

                    return pInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read Remaining Useful Life data.", MessageCategory.Error);
                return null;
            }
        }
        /// <summary>
        /// Always reads the RUL record named "Base" of the active asset type, whatever RUL analysis
        /// is active. It returns null when that record cannot be loaded.
        /// </summary>
        public List<RULResult> GetRULResults()
        {
            var pInfo = this.GetRULInfo("Base");
            if (pInfo == null) return null;

            return pInfo.RULResults;
        }
        /// <summary>
        /// Indexes the Base RUL results by AssetId. It returns null, not an empty dictionary, when
        /// there are no results.
        /// </summary>
        public Dictionary<string, RULResult> GetRULDictionary()
        {
            // 0. Check results
            var pList = GetRULResults();
            if (pList == null || pList.Count < 1) return null;

            // 1. Create dictionary
            var pDictionary = new Dictionary<string, RULResult>();
            // Later results overwrite earlier ones with the same AssetId. With two results for
            // asset "P1", the second is kept.
            foreach (var pResult in pList)
            {
                // Assume no need to protect duplicates, for development
                pDictionary[pResult.AssetId] = pResult;
            }

            return pDictionary;
        }
        public bool SaveRULInfoToDB(RULInfo pRULInfo)
        {
            return SaveRULInfoToDB(this.AssetRegInfo.GetActiveAssetType(), pRULInfo);
        }
        public bool SaveRULInfoToDB(int nAssetType, RULInfo pRULInfo)
        {
            try
            {
                string sPath = this.GetAssetDataPath(nAssetType,AssetNameType.RUL);

                string sFile = Path.Combine(sPath, pRULInfo.Name + ".json");

                string sJSON = JsonConvert.SerializeObject(pRULInfo, Formatting.None);
                File.WriteAllText(sFile, sJSON);

                return true;
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not save RUL data. " + pEx.Message, MessageCategory.Error);
                return false;
            }
        }
        /// <summary>
        /// Loads the active rehab analysis of the given asset type, or returns null when none is
        /// active.
        /// </summary>
        public RehabInfo GetRehabInfo(int nAssetType)
        {
            string sName = this.GetActiveAssetAnalysisName(nAssetType, AssetNameType.Rehab);
            if (string.IsNullOrEmpty(sName)) return null;

            return GetRehabInfo(nAssetType, sName);
        }
        /// <summary>
        /// Resolves the active rehab name for the active asset type and loads it through the
        /// name-only overload.
        /// </summary>
        public RehabInfo GetRehabInfo()
        {
            string sName = this.GetActiveAssetAnalysisName(this.AssetRegInfo.GetActiveAssetType(), AssetNameType.Rehab);
            if (string.IsNullOrEmpty(sName)) return null;

            return GetRehabInfo(sName);
        }
        /// <summary>
        /// This is the main rehab loader: resolve an empty name, return null if the file is
        /// missing, deserialize, and set Name from sName.
        /// </summary>
        public RehabInfo GetRehabInfo(int nAssetType, string sName)
        {
            if (string.IsNullOrEmpty(sName))
            {
                sName = this.GetActiveAssetAnalysisName(nAssetType, AssetNameType.Rehab);
            }
            if (string.IsNullOrEmpty(sName)) return null;

            string sPath = this.GetAssetDataPath(nAssetType, AssetNameType.Rehab);
            string sFile = Path.Combine(sPath, sName + ".json");
            if (!File.Exists(sFile)) return null;

            try
            {
                using (StreamReader pReader = new StreamReader(sFile))
                {
                    string sJSON = pReader.ReadToEnd();
                    var pRehabInfo = JsonConvert.DeserializeObject<RehabInfo>(sJSON);
                    if (pRehabInfo != null) pRehabInfo.Name = sName;

                    return pRehabInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read rehab data.", MessageCategory.Error);
                return null;
            }
        }
        /// <summary>
        /// Uses the active asset type for both the name lookup and the folder.
        /// </summary>
        public RehabInfo GetRehabInfo(string sName)
        {
            return GetRehabInfo(this.AssetRegInfo.GetActiveAssetType(), sName);
        }
        public bool SaveRehabInfoToDB(RehabInfo pRehabInfo)
        {
            return SaveRehabInfoToDB(this.AssetRegInfo.GetActiveAssetType(), pRehabInfo);
        }
        /// <summary>
        /// Writes the rehab record under its own Name in the given asset type's Rehab folder,
        /// replacing any existing file.
        /// </summary>
        public bool SaveRehabInfoToDB(int nAssetType, RehabInfo pRehabInfo)
        {
            try
            {
                string sPath = this.GetAssetDataPath(nAssetType, AssetNameType.Rehab);
                
                string sFile = Path.Combine(sPath, pRehabInfo.Name + ".json");

                string sJSON = JsonConvert.SerializeObject(pRehabInfo, Formatting.None);
                File.WriteAllText(sFile, sJSON);

                return true;
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not save R&R data. " + pEx.Message, MessageCategory.Error);
                return false;
            }
        }
        /// <summary>
        /// Stores the model input file path on AssetRegInfo. It is ignored when no AssetRegInfo is
        /// loaded.
        /// </summary>
        public void SetModelPath(string sInpFile)
        {
            if (this.AssetRegInfo == null) return;

            this.AssetRegInfo.ModelPath = sInpFile;
        }
        /// <summary>
        /// The base scenario is an empty name or any casing of "base" (compared with ToUpper). For
        /// base, the other GetModelPath overload is tried first, falling back to Base.inp in the
        /// data folder. Other scenarios map to &lt;data&gt;\&lt;scenario&gt;\model.inp, and this
        /// method does not create that subfolder.
        /// </summary>
        public string GetModelPath(string sScenarioName, bool bAutoCreate = true)
        {
            string sPath;
            if (string.IsNullOrEmpty(sScenarioName) || sScenarioName.ToUpper() == "BASE")
            {
                sPath = GetModelPath(bAutoCreate);
                if (string.IsNullOrEmpty(sPath))
                {
                    sPath = this.GetAssetDataPath(bAutoCreate);
                    sPath = Path.Combine(sPath, "Base.inp");
                }

                return sPath;
            }
            else
            {
                // Get the file path for Hydraulic Model
                sPath = this.GetAssetDataPath(bAutoCreate);
                sPath = Path.Combine(sPath, sScenarioName + "\\model.inp");

                return sPath;
            }
        }
        /// <summary>
        /// Points to InformationTables.json in the asset data folder. The folder is created only
        /// when bAutoCreate is true.
        /// </summary>
        public string GetInfoTablePath(bool bAutoCreate = true)
        {
            string sPath = this.GetAssetDataPath(bAutoCreate);
            if (!Directory.Exists(sPath))
            {
                if (bAutoCreate) Directory.CreateDirectory(sPath);
            }

            sPath = Path.Combine(sPath, "InformationTables.json");

            return sPath;
        }
        /// <summary>
        /// Example: "Fire" gives &lt;data&gt;\Fire\model.run, and "" or "Base" gives
        /// &lt;data&gt;\Base.run. For a named scenario the subfolder is created when bAutoCreate is
        /// true, so a later SaveData can write there.
        /// </summary>
        public string GetModelRunPath(string sScenarioName, bool bAutoCreate = true)
        {
            string sPath = this.GetAssetDataPath(bAutoCreate);

            if (string.IsNullOrEmpty(sScenarioName) || sScenarioName.ToUpper()=="BASE") sPath = Path.Combine(sPath, "Base.run");
            else
            {
                string sSub = Path.Combine(sPath, sScenarioName);
                if (!Directory.Exists(sSub))
                {
                    if (bAutoCreate) Directory.CreateDirectory(sSub);
                }

                sPath = Path.Combine(sPath, sScenarioName + "\\model.run");
            }


            return sPath;
        }
        /// <summary>
        /// The suffix is inserted with Replace, which changes every ".out" in the full path string,
        /// not only the extension. Example: "Fire" with suffix "_T" gives
        /// &lt;data&gt;\Fire\model_T.out.
        /// </summary>
        public string GetModelOutputPath(string sScenarioName,string sSurfix="",bool bAutoCreate = true)
        {
            string sPath = this.GetAssetDataPath(bAutoCreate);

            if (string.IsNullOrEmpty(sScenarioName) || sScenarioName.ToUpper() == "BASE") sPath = Path.Combine(sPath, "Base.out");
            else
                sPath = Path.Combine(sPath, sScenarioName + "\\model.out");

            if (!string.IsNullOrEmpty(sSurfix))
            {
                sPath = sPath.Replace(".out", sSurfix + ".out");
            }

            return sPath;
        }
        /// <summary>
        /// Gives the MultiTraceResult location for the base scenario or for the named scenario's
        /// subfolder. It always asks GetAssetDataPath to auto-create the data folder.
        /// </summary>
        public string GetModelMultiTraceOutputPath(string sScenarioName)
        {
            string sPath = this.GetAssetDataPath(true);

            if (string.IsNullOrEmpty(sScenarioName) || sScenarioName.ToUpper() == "BASE") sPath = Path.Combine(sPath, "MultiTraceResult");
            else
                sPath = Path.Combine(sPath, sScenarioName + "\\MultiTraceResult");

            return sPath;
        }
        /// <summary>
        /// Gives the group fire-flow result JSON path, following the same rule of base folder
        /// versus scenario subfolder.
        /// </summary>
        public string GetModelGroupFFOutputPath(string sScenarioName)
        {
            string sPath = this.GetAssetDataPath(true);

            if (string.IsNullOrEmpty(sScenarioName) || sScenarioName.ToUpper() == "BASE") sPath = Path.Combine(sPath, "GroupFireflowResult.json");
            else
                sPath = Path.Combine(sPath, sScenarioName + "\\GroupFireflowResult.json");

            return sPath;
        }
        /// <summary>
        /// Gives the valve resilience result JSON path, following the same rule of base folder
        /// versus scenario subfolder.
        /// </summary>
        public string GetModelValveResiliencePath(string sScenarioName)
        {
            string sPath = this.GetAssetDataPath(true);

            if (string.IsNullOrEmpty(sScenarioName) || sScenarioName.ToUpper() == "BASE") sPath = Path.Combine(sPath, "ValveResilienceResults.json");
            else
                sPath = Path.Combine(sPath, sScenarioName + "\\ValveResilienceResults.json");

            return sPath;
        }
        /// <summary>
        /// Gives the report file: Base.rpt for the base scenario, or model.rpt inside the scenario
        /// subfolder.
        /// </summary>
        public string GetModelReportPath(string sScenarioName)
        {
            string sPath = this.GetAssetDataPath(true);

            if (string.IsNullOrEmpty(sScenarioName) || sScenarioName.ToUpper() == "BASE") sPath = Path.Combine(sPath, "Base.rpt");
            else
                sPath = Path.Combine(sPath, sScenarioName + "\\model.rpt");

            return sPath;
        }
        /// <summary>
        /// Resolves the folder of the scenario named in AssetRegInfo.ActiveScenario. For the base
        /// scenario this is the data folder itself.
        /// </summary>
        public string GetActiveScenarioPath()
        {
            string sScenario = this.AssetRegInfo.ActiveScenario;
            return GetScenarioPath(sScenario);
        }
        public string GetScenarioPath(string sScenarioName)
        {
            string sPath = this.GetAssetDataPath(true);

            if (string.IsNullOrEmpty(sScenarioName) || sScenarioName.ToUpper() == "BASE") return sPath;
            else
            {
                sPath = Path.Combine(sPath, sScenarioName);
                return sPath;
            }
        }
        /// <summary>
        /// Builds the water model for a scenario, or returns null in the Wastewater category. A
        /// saved .run file is preferred. Without one, the .inp file is parsed through ModelService
        /// together with the output path. If neither file exists, an empty WaterModelInfo is used.
        /// In every case, the scenario's alternative data is then laid over the model.
        /// </summary>
        public WaterModelInfo OpenModelInfo(string sScenario)
        {
            // 0. Check current mode
            if (AssetRegInfo.AssetCategory == AssetCategory.Wastewater) return null;

            var pModelInfo = new WaterModelInfo();
            string sModelRunFile = GetInstance().GetModelRunPath(sScenario);
            if (File.Exists(sModelRunFile))
            {
                pModelInfo = WaterModelInfo.ReadData(sModelRunFile);
            }
            else
            {
                string sInpFile = GetInstance().GetModelPath(sScenario);
                if (File.Exists(sInpFile))
                {
                    string sRptFile = GetInstance().GetModelOutputPath(sScenario);
                    pModelInfo = ModelService.GetInstance().GetEPANETModelInfo(sInpFile, sRptFile);
                }
            }
            // Get Scenario Info
            var pScenarioInfo = GetInstance().GetScenarioInfo(sScenario);

            // Read alternative data and overlap data in Model Info
            GetInstance().ReadAlternativeModelData(pModelInfo, pScenarioInfo);

            return pModelInfo;
        }
        /// <summary>
        /// This is the SWMM counterpart of OpenModelInfo and returns null in the Water category.
        /// Without a .run file it parses the .inp file with SWMMModelInfo.GetSWMMModelInfo and
        /// ignores the message that comes back.
        /// </summary>
        public SWMMModelInfo OpenSWMMModelInfo(string sScenario)
        {
            // 0. Check current mode
            if (AssetRegInfo.AssetCategory == AssetCategory.Water) return null;

            var pModelInfo = new SWMMModelInfo();
            string sModelRunFile = GetInstance().GetModelRunPath(sScenario);
            if (File.Exists(sModelRunFile))
            {
                pModelInfo = SWMMModelInfo.ReadData(sModelRunFile);
            }
            else
            {
                string sInpFile = GetInstance().GetModelPath(sScenario);
                if (File.Exists(sInpFile))
                {
                    string sRptFile = GetInstance().GetModelOutputPath(sScenario);
                    string sMsg = "";
                    pModelInfo = SWMMModelInfo.GetSWMMModelInfo(sInpFile, ref sMsg);
                }
            }
            // Read alternative data and overlap data in Model Info
            var pScenarioInfo = GetInstance().GetScenarioInfo(sScenario);
            GetInstance().ReadAlternativeModelData(pModelInfo, pScenarioInfo);

            return pModelInfo;
        }
        /// <summary>
        /// Writes the model to the scenario's .run file, creating the scenario subfolder through
        /// GetModelRunPath's default, then saves alternative data. It returns false only for a null
        /// scenario or an empty path.
        /// </summary>
        public bool SaveScenarioData(ScenarioInfo pScenarioInfo, WaterModelInfo pModelInfo)
        {
            if (pScenarioInfo == null) return false;

            // Get the file path for Hydraulic Model
            string sPath = this.GetModelRunPath(pScenarioInfo.Name);
            if (string.IsNullOrEmpty(sPath)) return false;

            pModelInfo.SaveData(sPath);

            // Save alternative model data
            GetInstance().SaveAlternativeModelData(pScenarioInfo, pModelInfo);

            return true;
        }
        /// <summary>
        /// This is the SWMM overload, with the same order: .run file first, then alternative data.
        /// </summary>
        public bool SaveScenarioData(ScenarioInfo pScenarioInfo, SWMMModelInfo pModelInfo)
        {
            if (pScenarioInfo == null) return false;

            // Get the file path for Hydraulic Model
            string sPath = this.GetModelRunPath(pScenarioInfo.Name);
            if (string.IsNullOrEmpty(sPath)) return false;

            // Save data
            pModelInfo.SaveData(sPath);

            // Save alternative model data
            GetInstance().SaveAlternativeModelData(pScenarioInfo, pModelInfo);

            return true;
        }

        /// <summary>
        /// Saves the active scenario's in-memory model: ModelService.ModelInfo for water, otherwise
        /// ModelService.SWMMModelInfo. The order is the .run file, then alternative data, then the
        /// .inp export if requested. When bRecreateInpFile is true, the export's result is returned
        /// directly, so control never reaches the IsDigitalTwinDirty reset at the end.
        /// </summary>
        public bool SaveActiveScenarioData(bool bRecreateInpFile = true, System.Text.StringBuilder pAdditionSection = null, System.Text.StringBuilder pAdditionCurve = null, System.Text.StringBuilder pAdditionControl = null, double rMinPressure = -1, TemperatureModelInfo pTempModelInfo = null, TwoDAreaInfo p2DAreaInfo=null, bool bForceSteadState = false, FireflowZoneInfo pFFZoneInfo = null,SWMMOutageInfo pSWMMOutageInfo=null, IsolationInfo pIsolationInfo=null)
        {
            if (this.AssetRegInfo == null) return false;

            if (AssetRegInfo.IsWater())
            {
                var pModelInfo = ModelService.GetInstance().ModelInfo;
                if (pModelInfo == null) return false;

                // 1. Get the file path for Hydraulic Model
                string sPath = GetModelRunPath(AssetRegInfo.ActiveScenario);
                if (string.IsNullOrEmpty(sPath)) return false;

                // 2. Save Model data
                pModelInfo.SaveData(sPath);

                // Save alternative data
                GetInstance().SaveAlternativeModelData(pModelInfo);

                // 2. Create Inp file
                if (bRecreateInpFile)
                {
                    string sInpFile = GetModelPath(AssetRegInfo.ActiveScenario);
                    if (string.IsNullOrEmpty(sInpFile)) return false;

                    // Only the water-side options go to the EPANET export: extra sections, curves
                    // and controls, minimum pressure, the steady-state flag, the fire-flow zone
                    // and isolation info.
                    return pModelInfo.ExportEPANETInpFile(sInpFile, pAdditionSection, pAdditionCurve, pAdditionControl, rMinPressure, bForceSteadState,pFFZoneInfo, null,null, null, null,pIsolationInfo);
                }
            }
            else
            {
                var pModelInfo = ModelService.GetInstance().SWMMModelInfo;
                if (pModelInfo == null) return false;

                // 1. Get the file path for Hydraulic Model
                string sPath = GetModelRunPath(AssetRegInfo.ActiveScenario);
                if (string.IsNullOrEmpty(sPath)) return false;

                // 3. Save Model data
                pModelInfo.SaveData(sPath);

                // Save alternative data
                GetInstance().SaveAlternativeModelData(pModelInfo);

                // 4. Create Inp file
                if (bRecreateInpFile)
                {
                    string sInpFile = GetModelPath(AssetRegInfo.ActiveScenario);
                    if (string.IsNullOrEmpty(sInpFile)) return false;

                    // The project location is passed as the DXF argument of the SWMM export.
                    string sDxfFile = ProjectService.GetInstance().GetProjectLocation();

                    // Only the SWMM-side options reach this export: temperature model, 2D area and
                    // outage info. The water-only arguments are not used in this branch.
                    return pModelInfo.ExportInpFile(sInpFile, sDxfFile, false, pTempModelInfo,p2DAreaInfo, pSWMMOutageInfo);
                }
            }

            // Reached only when bRecreateInpFile is false.
            IsDigitalTwinDirty = false;
            return true;
        }
       
        /// <summary>
        /// Creates the database context on first use and caches it in m_pDBContext, using the
        /// current project's connection string. Later calls return the same context until Reset
        /// clears it.
        /// </summary>
        private CyneTraDbContext GetDBContext()
        {
            if (this.m_pDBContext == null)
            {
                // Connect database
                m_pDBContext = new CyneTraDbContext(ProjectService.GetInstance().GetProjectDBConnectionString());
                // The SQLite provider is registered before m_pDBContext.Create() runs, so it is in
                // place when the database is first created.
                SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
                
                // Ensure database is created
                m_pDBContext.Create();
            }
            return this.m_pDBContext;
        }
        /// <summary>
        /// Drops the cached context. The next GetDBContext call builds a new one from the project
        /// connection string in force at that time.
        /// </summary>
        public void Reset()
        {
            this.m_pDBContext = null;
        }
        
        /// <summary>
        /// When no file is given, the name is the project key plus ".ATD", with no folder added.
        /// </summary>
        public bool SaveAssetRegInfo(string sFile="")
        {
            if (string.IsNullOrEmpty(sFile)) sFile = ProjectService.GetInstance().GetProjectKey() + ".ATD";

            return this.AssetRegInfo.SaveData(sFile);
        }
        /// <summary>
        /// Saves the InfoTables held by ModelService to InformationTables.json without creating the
        /// folder. It returns false when no tables are loaded.
        /// </summary>
        public bool SaveInfoTables()
        {
            InfoTables pInfo = ModelService.GetInstance().InfoTables;
            if (pInfo == null) return false;

            string sPath = GetInstance().GetInfoTablePath(false);
            return pInfo.SaveData(sPath);
        }

        /// <summary>
        /// Writes the whole input list to FailurePredictionInput.json in the asset data folder,
        /// which is created if needed. Any existing file is replaced.
        /// </summary>
        public bool SaveFailurePredictionModelDataToDB(List<MLModelInput> list)
        {
            try
            {
                string sPath = GetInstance().GetAssetDataPath(true) + "\\FailurePredictionInput.json";

                string sJSON = JsonConvert.SerializeObject(list, Formatting.None);
                File.WriteAllText(sPath, sJSON);

                return true;
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not save Failure Prediction data. " + pEx.Message, MessageCategory.Error);
                return false;
            }
        }
        /// <summary>
        /// Reads back the list saved by SaveFailurePredictionModelDataToDB. It returns null both
        /// when the file is missing and when it cannot be read.
        /// </summary>
        public List<MLModelInput> GetFailurePredictionModelData()
        {
            try
            {
                string sPath = GetInstance().GetAssetDataPath(true) + "\\FailurePredictionInput.json";
                if (!File.Exists(sPath))
                {
                    return null;
                }


                using (StreamReader pReader = new StreamReader(sPath))
                {
                    string sJSON = pReader.ReadToEnd();
                    return JsonConvert.DeserializeObject<List<MLModelInput>>(sJSON);
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read Failure Prediction data.", MessageCategory.Error);
                return null;
            }

        }


        //---- Below are for debugging purpose
        public bool ProduceMLInputCSVFile(double rPercentageForTesting=0, string csvFilePath = "C:\\CyneTra")
        {
            // Writes the stored failure-prediction input as CSV under csvFilePath, through the
            // overload that takes a list. It returns false when no input is stored.
            var pInputList = this.GetFailurePredictionModelData();
            if (pInputList == null || pInputList.Count < 1) return false;

            if(rPercentageForTesting > 0)
            {
                int nTotalCount = pInputList.Count;
                // Example: 100 items at 0.2 give 20 testing items. Convert.ToInt32 rounds halves
                // to even, so 10 items at 0.25 give 2.
                int nForTestingCount = Convert.ToInt32(nTotalCount * rPercentageForTesting);

                List<MLModelInput> pListUsedForUnittesting = new List<MLModelInput>();
                // Randomly select data for unit testing
                Random pRand = new Random();
                int nItem = 0;
                // Moves randomly picked items into the testing list until the model list holds
                // total minus the testing count. Each pick is removed at once, so no item is
                // chosen twice. The percentage is expected to be a fraction between 0 and 1.
                while (pInputList.Count > (nTotalCount - nForTestingCount))
                {
                    nItem = pRand.Next(0, pInputList.Count);
                    pListUsedForUnittesting.Add(pInputList[nItem]);
                    pInputList.RemoveAt(nItem);
                }
               
                // Export file for model
                ProduceMLInputCSVFile(pInputList, csvFilePath + "\\model.csv");
                // The return values of the two exports are not checked. The method reports true
                // once both have run.
                ProduceMLInputCSVFile(pListUsedForUnittesting, csvFilePath + "\\testing.csv");

                return true;
            }
            else
            {
                // Export all to one file
                return ProduceMLInputCSVFile(pInputList, csvFilePath + "\\model.csv");
            }
        }

       
    }
}
