/*
 * Stores and loads named analyses (inspection, risk, likelihood and consequence of failure,
 * remaining useful life, rehabilitation) as JSON files, one file per analysis, in folders keyed by
 * asset type and analysis kind, and builds related model file paths for scenarios. Every folder
 * comes from GetAssetDataPath, which appends the kind's subfolder and moves a legacy
 * project-management folder to its new name. Readers resolve an empty name to the active analysis
 * recorded in AssetRegInfo, falling back to the first JSON file found. Each reader sets Name from
 * the file name. Failures are shown through ServiceModule.ShowMsg and returned as null or false. A
 * risk file can be read without its result arrays by cutting the raw JSON text before the first
 * result property.
 */
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace CyneTra.Application
{
    public partial class AssetService : BaseService, IAssetService
    {
        #region Dual Drainage

        /// <summary>
        /// Asks for the base data path without creating it. No path gives null, a missing settings
        /// file gives a fresh default DualDrainageInfo that callers can fill in, and a read or
        /// parse failure shows a message and gives null. Callers therefore have to tell null apart
        /// from an empty settings object.
        /// </summary>
        public DualDrainageInfo GetDualDrainagelInfo()
        {
            string sPath = GetAssetDataPath(false);
            if (string.IsNullOrEmpty(sPath)) return null;
            
            string sFile = Path.Combine(sPath, "DualDrainageSettings.json");
            if (!File.Exists(sFile))
            {
                return new DualDrainageInfo();
            }
            else
            {
                try
                {
                    using (StreamReader sr = new StreamReader(sFile))
                    {
                        string sData = sr.ReadToEnd();
                        return JsonConvert.DeserializeObject<DualDrainageInfo>(sData);
                    }
                }
                catch (Exception)
                {
                    ServiceModule.ShowMsg("Could not read dual drainage data.", MessageCategory.Error);
                    return null;
                }
            }
        }

        /// <summary>
        /// Creates the data folder if needed and replaces the whole settings file with the
        /// serialized object. GetDualDrainagelInfo reads the same file name, so the two must stay
        /// in step.
        /// </summary>
        public bool SaveDualDrainageInfoToDB(DualDrainageInfo pModelInfo)
        {
            try
            {
                string sPath = GetAssetDataPath(true);
                if (string.IsNullOrEmpty(sPath)) return false;

                string sFile = Path.Combine(sPath, "DualDrainageSettings.json");
                string sData = JsonConvert.SerializeObject(pModelInfo);
                File.WriteAllText(sFile, sData);

                return true;
            }
            catch (Exception e)
            {
                ServiceModule.ShowMsg("Could not save Dual Drainage data. " + e.Message, MessageCategory.Error);
                return false;
            }
        }

        #endregion

        /// <summary>
        /// Builds &lt;asset data path&gt;\&lt;folder&gt;, where the folder is the enum name except
        /// for ProjectManagement, which uses ProjectManagementFolderName. For example, Risk gives
        /// ...\Risk. An empty base path gives "". With bAutoCreate false the path is still returned
        /// when the folder is missing, so callers must check that it exists.
        /// </summary>
        public string GetAssetDataPath(int nAssetType, AssetNameType nNameType, bool bAutoCreate = true)
        {
            string sPath = GetAssetDataPath(nAssetType, bAutoCreate);
            if (string.IsNullOrEmpty(sPath)) return "";

            string sFolderName = nNameType == AssetNameType.ProjectManagement ? ProjectManagementFolderName : nNameType.ToString();
            sPath = Path.Combine(sPath, sFolderName);
            // If the new project-management folder is missing but the legacy one exists, the
            // legacy folder is renamed in place. If the move fails, the legacy path is returned so
            // its data stays in use, and the move is tried again on a later call.
            if (nNameType == AssetNameType.ProjectManagement)
            {
                // The base path is asked for again because sPath already has the new folder name
                // appended.
                string sLegacyPath = Path.Combine(GetAssetDataPath(nAssetType, bAutoCreate), LegacyProjectManagementFolderName);
                if (!Directory.Exists(sPath) && Directory.Exists(sLegacyPath))
                {
                    try
                    {
                        Directory.Move(sLegacyPath, sPath);
                    }
                    catch
                    {
                        return sLegacyPath;
                    }
                }
            }
            // After a successful move the folder exists and nothing is created. Without
            // auto-create a missing folder stays missing.
            if (!Directory.Exists(sPath))
            {
                if (bAutoCreate) Directory.CreateDirectory(sPath);
            }

            return sPath;
        }

        /// <summary>
        /// Returns the full paths of the *.json files directly in the kind's folder, not in
        /// subfolders. It never creates the folder. It returns null when there is no project
        /// instance, when the folder is missing, or when listing fails, and the last case also
        /// shows a message.
        /// </summary>
        public string[] GetAssetAnalysisFiles(int nAssetType, AssetNameType nNameType)
        {
            try
            {
                if (ProjectService.GetInstance() == null) return null;

                string sPath = GetAssetDataPath(nAssetType, nNameType, false);
                if (!Directory.Exists(sPath)) return null;

                return Directory.GetFiles(sPath, "*.json");
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read asset analysis files.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Prefers the name stored in AssetRegInfo. If none is stored, it takes the first *.json in
        /// the folder, which is created as a side effect of the default auto-create, and stores
        /// that name so later calls give the same answer. For example, with Alt.json and Base.json
        /// present and nothing registered, the first listed file becomes active. Directory.GetFiles
        /// does not promise any order. With no files, whatever empty value AssetRegInfo returned
        /// comes back unchanged.
        /// </summary>
        public string GetActiveAssetAnalysisName(int nAssetType, AssetNameType nNameType)
        {
            string sActiveName = AssetRegInfo.GetActiveAssetAnalysis(nAssetType, nNameType);
            if (string.IsNullOrEmpty(sActiveName))
            {
                string sPath = GetAssetDataPath(nAssetType, nNameType);
                if (Directory.Exists(sPath))
                {
                    string[] sFiles = Directory.GetFiles(sPath, "*.json");
                    if (sFiles.Length > 0)
                    {
                        sActiveName = Path.GetFileNameWithoutExtension(sFiles[0]);
                        AssetRegInfo.SetActiveAssetAnalysis(nAssetType, nNameType, sActiveName);
                    }
                }
            }

            return sActiveName;
        }

        /// <summary>
        /// Deletes &lt;name&gt;.json. For inspections it also deletes the companion
        /// &lt;name&gt;.xml. Any exception is swallowed without a message, so a half-finished
        /// delete can go unnoticed by the caller.
        /// </summary>
        public void DeleteAssetAnalysis(int nAssetType, AssetNameType nNameType, string sName)
        {
            string sPath = GetAssetDataPath(nAssetType, nNameType);
            if (string.IsNullOrEmpty(sPath)) return;

            string sFile = Path.Combine(sPath, sName+".json");
            if (!File.Exists(sFile)) return;

            try 
            { 
                File.Delete(sFile);

                // The active name is cleared only after the JSON file is gone, so the next
                // GetActiveAssetAnalysisName falls back to another file instead of naming a
                // deleted one.
                string sActiveName = AssetRegInfo.GetActiveAssetAnalysis(nAssetType, nNameType);
                if (!string.IsNullOrEmpty(sActiveName) && sName == sActiveName)
                {
                    AssetRegInfo.SetActiveAssetAnalysis(nAssetType, nNameType, "");
                }

                if (nNameType == AssetNameType.Inspection)
                {
                    sFile = Path.Combine(sPath, sName + ".xml");
                    if (File.Exists(sFile)) File.Delete(sFile);
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Copies &lt;name&gt;.json to &lt;newName&gt;.json, and for inspections the .xml companion
        /// as well, overwriting any existing target. The active name is not changed. The JSON
        /// content is copied unchanged, and the readers here take Name from the file name. Errors
        /// are swallowed.
        /// </summary>
        public void CloneAssetAnalysis(int nAssetType, AssetNameType nNameType, string sName, string sNewName)
        {
            string sPath = GetAssetDataPath(nAssetType, nNameType);
            if (string.IsNullOrEmpty(sPath)) return;

            string sFile = Path.Combine(sPath, sName + ".json");
            if (!File.Exists(sFile)) return;

            try
            {
                string sNewFile = Path.Combine(sPath, sNewName + ".json");
                File.Copy(sFile, sNewFile, true);

                if (nNameType == AssetNameType.Inspection)
                {
                    sFile = Path.Combine(sPath, sName + ".xml");
                    if (File.Exists(sFile))
                    {
                        sNewFile = Path.Combine(sPath, sNewName + ".xml");
                        File.Copy(sFile, sNewFile, true);
                    }
                }
            }
            catch (Exception) { }
        }

        /// <summary>
        /// Manhole inspections always use asset type 0, whatever asset type is active.
        /// </summary>
        public ManholeInspectionInfo GetManholeInspectionInfo()
        {
            string sName = GetActiveAssetAnalysisName(0, AssetNameType.Inspection);
            if (string.IsNullOrEmpty(sName)) return null;

            return GetManholeInspectionInfo(sName);
        }

        /// <summary>
        /// Creates the inspection folder if it is missing. A missing file gives null, and a read or
        /// parse failure shows a message and gives null.
        /// </summary>
        public ManholeInspectionInfo GetManholeInspectionInfo(string sName)
        {
            string sPath = GetAssetDataPath(0, AssetNameType.Inspection, true);
            string sFile = Path.Combine(sPath, sName+".json");

            if (!File.Exists(sFile)) return null;

            try
            {
                using (StreamReader sr = new StreamReader(sFile))
                {
                    string sData = sr.ReadToEnd();
                    var pInfo = JsonConvert.DeserializeObject<ManholeInspectionInfo>(sData);
                    if (pInfo != null)
                    {
                        pInfo.Name = sName;
                        // The raw text is searched, not the object. A file with no
                        // DefectCodeStandardId key at all gets the migrated or default id. A key
                        // that is present, even with a null value, is left as deserialized.
                        if (sData.IndexOf("\"DefectCodeStandardId\"", StringComparison.OrdinalIgnoreCase) < 0)
                            pInfo.DefectCodeStandardId = GetMigratedOrDefaultDefectCodeStandardId(0);
                    }

                    return pInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read manhole insepction data.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// A blank or whitespace standard id is replaced with "macp-v7" on the caller's object
        /// before writing. A null argument throws inside the try and ends as a message and false.
        /// The file name comes from pInspInfo.Name.
        /// </summary>
        public bool SaveManholeInspectionInfoToDB(ManholeInspectionInfo pInspInfo)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(pInspInfo.DefectCodeStandardId))
                    pInspInfo.DefectCodeStandardId = "macp-v7";

                string sPath = GetAssetDataPath(0, AssetNameType.Inspection, true);
                string sFile = Path.Combine(sPath, pInspInfo.Name + ".json");
                string sData = JsonConvert.SerializeObject(pInspInfo);
                File.WriteAllText(sFile, sData);

                return true;
            }
            catch (Exception e)
            {
                ServiceModule.ShowMsg("Could not save manhole inspection data. " + e.Message, MessageCategory.Error);
                return false;
            }
        }

        #region Pipe Inspection

        /// <summary>
        /// Pipe inspections always use asset type 8.
        /// </summary>
        public PipeInspectionInfo GetPipeInspectionInfo()
        {
            string sName = GetActiveAssetAnalysisName(8, AssetNameType.Inspection);
            if (string.IsNullOrEmpty(sName)) return null;

            return GetPipeInspectionInfo(sName);
        }
        
        /// <summary>
        /// Returns true when the caller may edit. That is the case when locking is off, the
        /// analysis file does not exist yet, no user holds a lock, or the lock belongs to the
        /// current Windows user. It returns false only when another user name is recorded by
        /// Locker.
        /// </summary>
        public bool CheckLocker(string sName, int nAssetType, AssetNameType nNameType)
        {
            // A null AssetRegInfo and a false AssetDataLock both count as locking disabled.
            if (AssetRegInfo?.AssetDataLock != true) return true;
            string sPath = GetAssetDataPath(nAssetType, nNameType, true);
            string sFile = Path.Combine(sPath, sName + ".json");

            if (!File.Exists(sFile)) return true;

            string lockingUser = Locker.GetLockingUser(sFile);
            if (string.IsNullOrEmpty(lockingUser)) return true;
            if (System.Environment.UserName == lockingUser) return true;

            return false;
        }

        /// <summary>
        /// Does nothing until the analysis has been saved once, because only an existing JSON file
        /// can be locked.
        /// </summary>
        public void CreateLock(string sName, int nAssetType, AssetNameType nNameType)
        {
            if (AssetRegInfo?.AssetDataLock != true) return;
            string sPath = GetAssetDataPath(nAssetType, nNameType, true);
            string sFile = Path.Combine(sPath, sName + ".json");

            if (!File.Exists(sFile)) return;
            
            Locker.LockFileForEditing(sFile);
        }

        /// <summary>
        /// Unlike CreateLock, it does not check that the file exists before asking Locker to unlock
        /// it.
        /// </summary>
        public void RemoveLock(string sName, int nAssetType, AssetNameType nNameType)
        {
            if (AssetRegInfo?.AssetDataLock != true) return;
            
            string sPath = GetAssetDataPath(nAssetType, nNameType, true);
            string sFile = Path.Combine(sPath, sName + ".json");

            if (string.IsNullOrEmpty(sFile)) return;
            Locker.UnlockFile(sFile);
        }

        /// <summary>
        /// Mirrors the manhole reader for asset type 8, including the defect-code migration when
        /// the key is missing from the text.
        /// </summary>
        public PipeInspectionInfo GetPipeInspectionInfo(string sName)
        {
            string sPath = GetAssetDataPath(8, AssetNameType.Inspection, true);
            string sFile = Path.Combine(sPath, sName+".json");

            if (!File.Exists(sFile)) return null;

            try
            {
                using (StreamReader sr = new StreamReader(sFile))
                {
                    string sData = sr.ReadToEnd();
                    var pInfo = JsonConvert.DeserializeObject<PipeInspectionInfo>(sData);
                    if (pInfo != null)
                    {
                        pInfo.Name = sName;
                        if (sData.IndexOf("\"DefectCodeStandardId\"", StringComparison.OrdinalIgnoreCase) < 0)
                            pInfo.DefectCodeStandardId = GetMigratedOrDefaultDefectCodeStandardId(8);
                    }

                    return pInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read pipe insepction data.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Defaults a blank standard id to "pacp-v7" before writing, and changes the caller's
        /// object in doing so.
        /// </summary>
        public bool SavePipeInspectionInfoToDB(PipeInspectionInfo pInspInfo)
        {
            try
            {
                if (string.IsNullOrWhiteSpace(pInspInfo.DefectCodeStandardId))
                    pInspInfo.DefectCodeStandardId = "pacp-v7";

                string sPath = GetAssetDataPath(8, AssetNameType.Inspection, true);
                string sFile = Path.Combine(sPath, pInspInfo.Name + ".json");
                string sData = JsonConvert.SerializeObject(pInspInfo);
                File.WriteAllText(sFile, sData);

                return true;
            }
            catch (Exception e)
            {
                ServiceModule.ShowMsg("Could not save pipe inspection data. " + e.Message, MessageCategory.Error);
                return false;
            }
        }

        #endregion

        #region Risk

        /// <summary>
        /// Uses the active asset type and the active risk analysis. GetRiskInfo(string) then looks
        /// up the active asset type again.
        /// </summary>
        public RiskInfo GetRiskInfo()
        {
            string sName = GetActiveAssetAnalysisName(AssetRegInfo.GetActiveAssetType(), AssetNameType.Risk);
            if (string.IsNullOrEmpty(sName)) return null;

            return GetRiskInfo(sName);
        }

        /// <summary>
        /// Always loads the full file, results included.
        /// </summary>
        public RiskInfo GetRiskInfo(int nAssetType)
        {
            string sName = GetActiveAssetAnalysisName(nAssetType, AssetNameType.Risk);
            if (string.IsNullOrEmpty(sName)) return null;

            return GetRiskInfo(nAssetType, sName, true);
        }

        public RiskInfo GetRiskInfo(string sName)
        {
            return GetRiskInfo(sName, true);
        }

        /// <summary>
        /// A null or empty name is resolved to the active risk analysis in the main overload.
        /// </summary>
        public RiskInfo GetRiskInfo(string sName, bool bIncludeResults)
        {
            return GetRiskInfo(AssetRegInfo.GetActiveAssetType(), sName, bIncludeResults);
        }

        /// <summary>
        /// The main risk reader. An empty name becomes the active name. A missing file gives null.
        /// When bIncludeResults is false, the lighter metadata reader is used instead of a full
        /// deserialize.
        /// </summary>
        public RiskInfo GetRiskInfo(int nAssetType, string sName, bool bIncludeResults = true)
        {
            if (string.IsNullOrEmpty(sName))
            {
                sName = GetActiveAssetAnalysisName(nAssetType, AssetNameType.Risk);
            }
            if (string.IsNullOrEmpty(sName)) return null;

            string sPath = GetAssetDataPath(nAssetType, AssetNameType.Risk, true);
            string sFile = Path.Combine(sPath, sName+".json");

            if (!File.Exists(sFile)) return null;
            if (!bIncludeResults)
            {
                RiskInfo pMetadataInfo = GetRiskInfoMetadata(sFile);
                if (pMetadataInfo != null) pMetadataInfo.Name = sName;
                return pMetadataInfo;
            }

            try
            {
                using (StreamReader sr = new StreamReader(sFile))
                {
                    string sData = sr.ReadToEnd();
                    RiskInfo pInfo = JsonConvert.DeserializeObject<RiskInfo>(sData);
                    if (pInfo != null) pInfo.Name = sName;
                    return pInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read risk data.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Reads risk settings without parsing the large result arrays. The text is cut at the
        /// first "LOFItems" key, else at the first "RiskResults" key, else at the last '}', then
        /// closed and deserialized. This relies on the result properties being written after the
        /// settings. Properties serialized after the cut are lost, apart from the two lists that
        /// are pulled out again below. Any failure shows a message and gives null.
        /// </summary>
        private RiskInfo GetRiskInfoMetadata(string sFile)
        {
            try
            {
                string sData = File.ReadAllText(sFile);
                int nResultsPropertyIndex = FindJsonPropertyIndex(sData, nameof(RiskInfo.LOFItems));
                if (nResultsPropertyIndex < 0)
                    nResultsPropertyIndex = FindJsonPropertyIndex(sData, nameof(RiskInfo.RiskResults));
                if (nResultsPropertyIndex < 0)
                    nResultsPropertyIndex = sData.LastIndexOf('}');
                if (nResultsPropertyIndex < 0) return null;

                // For example, {"A":1,"LOFList":["x"],"LOFItems":[... is cut to
                // {"A":1,"LOFList":["x"], and then loses its trailing comma and gains '}', giving
                // {"A":1,"LOFList":["x"]}.
                string sMetadataData = sData.Substring(0, nResultsPropertyIndex).TrimEnd();
                if (sMetadataData.EndsWith(",")) sMetadataData = sMetadataData.Substring(0, sMetadataData.Length - 1);
                sMetadataData += "}";

                RiskInfo pInfo = JsonConvert.DeserializeObject<RiskInfo>(sMetadataData);
                if (pInfo == null) return null;

                pInfo.Name = Path.GetFileNameWithoutExtension(sFile);
                // These are nulled even when the cut fell at the last '}' and the whole object was
                // parsed, so metadata mode never returns results.
                pInfo.LOFItems = null;
                pInfo.COFItems = null;
                pInfo.RiskResults = null;
                // The lists are taken from the full text because they may have been serialized
                // after the cut point.
                pInfo.LOFList = ExtractJsonProperty<List<string>>(sData, nameof(RiskInfo.LOFList));
                pInfo.COFList = ExtractJsonProperty<List<string>>(sData, nameof(RiskInfo.COFList));

                return pInfo;
            }
            catch
            {
                ServiceModule.ShowMsg("Could not read risk data.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Finds the first "name" key, skips to the character after its colon and any whitespace,
        /// slices out the value with FindJsonValueEndIndex, and deserializes that slice alone. For
        /// example, "LOFList" : ["a","b"] gives the slice ["a","b"]. Any step that fails gives
        /// default(T). Parse errors propagate to the caller.
        /// </summary>
        private static T ExtractJsonProperty<T>(string sJson, string sPropertyName)
        {
            int nPropertyIndex = FindJsonPropertyIndex(sJson, sPropertyName);
            if (nPropertyIndex < 0)
                return default;

            int nColonIndex = sJson.IndexOf(':', nPropertyIndex);
            if (nColonIndex < 0)
                return default;

            int nValueStartIndex = nColonIndex + 1;
            while (nValueStartIndex < sJson.Length && char.IsWhiteSpace(sJson[nValueStartIndex]))
                nValueStartIndex++;

            if (nValueStartIndex >= sJson.Length)
                return default;

            int nValueEndIndex = FindJsonValueEndIndex(sJson, nValueStartIndex);
            if (nValueEndIndex <= nValueStartIndex)
                return default;

            string sPropertyJson = sJson.Substring(nValueStartIndex, nValueEndIndex - nValueStartIndex);
            return JsonConvert.DeserializeObject<T>(sPropertyJson);
        }

        /// <summary>
        /// An ordinal, case-sensitive search for the quoted name that returns the index of the
        /// opening quote. The first match anywhere in the text counts, including a match inside
        /// nested objects. Empty input gives -1.
        /// </summary>
        private static int FindJsonPropertyIndex(string sJson, string sPropertyName)
        {
            if (string.IsNullOrEmpty(sJson) || string.IsNullOrEmpty(sPropertyName))
                return -1;

            return sJson.IndexOf($"\"{sPropertyName}\"", StringComparison.Ordinal);
        }

        /// <summary>
        /// Returns the exclusive end index of the value that starts at nStartIndex, or -1. An array
        /// or object is matched by counting its own bracket kind and ignoring brackets inside
        /// strings. For example, [["a"],"]"] counts 1, 2, back to 1, skips the quoted bracket, and
        /// reaches 0 at the last ']'. Any other value runs to the next ',' or '}'.
        /// </summary>
        private static int FindJsonValueEndIndex(string sJson, int nStartIndex)
        {
            if (string.IsNullOrEmpty(sJson) || nStartIndex < 0 || nStartIndex >= sJson.Length)
                return -1;

            char cStartCharacter = sJson[nStartIndex];
            if (cStartCharacter == '[' || cStartCharacter == '{')
            {
                char cEndCharacter = cStartCharacter == '[' ? ']' : '}';
                int nDepth = 0;
                bool bIsInsideString = false;
                bool bIsEscaped = false;

                // The loop starts on the opening bracket itself, so the depth becomes 1 straight
                // away.
                for (int nIndex = nStartIndex; nIndex < sJson.Length; nIndex++)
                {
                    char cCurrent = sJson[nIndex];
                    if (bIsInsideString)
                    {
                        // The character after a backslash is skipped, so an escaped quote does not
                        // end the string.
                        if (bIsEscaped)
                        {
                            bIsEscaped = false;
                        }
                        else if (cCurrent == '\\')
                        {
                            bIsEscaped = true;
                        }
                        else if (cCurrent == '"')
                        {
                            bIsInsideString = false;
                        }

                        continue;
                    }

                    if (cCurrent == '"')
                    {
                        bIsInsideString = true;
                    }
                    else if (cCurrent == cStartCharacter)
                    {
                        nDepth++;
                    }
                    else if (cCurrent == cEndCharacter)
                    {
                        nDepth--;
                        if (nDepth == 0)
                            return nIndex + 1;
                    }
                }

                // The text ran out before the depth came back to zero, so the value is
                // unterminated.
                return -1;
            }

            // A scalar such as 12 in "Count": 12, ends at the comma. The slice can keep trailing
            // whitespace before a '}'.
            int nValueEndIndex = nStartIndex;
            while (nValueEndIndex < sJson.Length && sJson[nValueEndIndex] != ',' && sJson[nValueEndIndex] != '}')
                nValueEndIndex++;

            return nValueEndIndex;
        }

        #endregion

        #region Likelihood of Failure

        /// <summary>
        /// LOF and COF analyses share the COFItemInfo type. Only the folder, chosen by
        /// AssetNameType, tells them apart.
        /// </summary>
        public COFItemInfo GetLOFInfo(string sName)
        {
            return GetLOFInfo(AssetRegInfo.GetActiveAssetType(), sName);
        }

        /// <summary>
        /// An empty name resolves to the active LOF analysis. A missing file gives null, and a
        /// parse failure shows a message and gives null.
        /// </summary>
        public COFItemInfo GetLOFInfo(int nAssetType, string sName)
        {
            if (string.IsNullOrEmpty(sName))
            {
                sName = GetActiveAssetAnalysisName(nAssetType, AssetNameType.LOF);
            }
            if (string.IsNullOrEmpty(sName)) return null;

            string sPath = GetAssetDataPath(nAssetType, AssetNameType.LOF, true);
            string sFile = Path.Combine(sPath, sName + ".json");

            if (!File.Exists(sFile)) return null;

            try
            {
                using (StreamReader sr = new StreamReader(sFile))
                {
                    string sData = sr.ReadToEnd();
                    COFItemInfo pInfo = JsonConvert.DeserializeObject<COFItemInfo>(sData);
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
        
        #endregion

        #region Consequence of Failure

        public COFItemInfo GetCOFInfo(string sName)
        {
            return GetCOFInfo(AssetRegInfo.GetActiveAssetType(), sName);
        }

        /// <summary>
        /// Same flow as GetLOFInfo, but with the COF folder and the COF active name.
        /// </summary>
        public COFItemInfo GetCOFInfo(int nAssetType, string sName)
        {
            if (string.IsNullOrEmpty(sName))
            {
                sName = GetActiveAssetAnalysisName(nAssetType, AssetNameType.COF);
            }
            if (string.IsNullOrEmpty(sName)) return null;

            string sPath = GetAssetDataPath(nAssetType, AssetNameType.COF, true);
            string sFile = Path.Combine(sPath, sName + ".json");

            if (!File.Exists(sFile)) return null;

            try
            {
                using (StreamReader sr = new StreamReader(sFile))
                {
                    string sData = sr.ReadToEnd();
                    COFItemInfo pInfo = JsonConvert.DeserializeObject<COFItemInfo>(sData);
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

        #endregion

        #region LOF/COF

        public bool SaveLOFCOFInfoToDB(bool bIsCOF, COFItemInfo pDataInfo)
        {
            return SaveLOFCOFInfoToDB(AssetRegInfo.GetActiveAssetType(), bIsCOF, pDataInfo);
        }

        /// <summary>
        /// One writer serves both kinds. bIsCOF chooses the folder and the word used in the error
        /// message. The file is named after pDataInfo.Name and overwritten.
        /// </summary>
        public bool SaveLOFCOFInfoToDB(int nAssetType, bool bIsCOF, COFItemInfo pDataInfo)
        {
            try
            {
                AssetNameType nAssetNameType = bIsCOF ? AssetNameType.COF : AssetNameType.LOF;
                string sPath = GetAssetDataPath(nAssetType, nAssetNameType, true);
                string sFile = Path.Combine(sPath, pDataInfo.Name + ".json");
                string sData = JsonConvert.SerializeObject(pDataInfo);
                File.WriteAllText(sFile, sData);

                return true;
            }
            catch (Exception e)
            {
                ServiceModule.ShowMsg("Could not save " + (bIsCOF ? "COF" : "LOF") + " data. " + e.Message, MessageCategory.Error);
                return false;
            }
        }

        #endregion

        public bool SaveRiskInfoToDB(RiskInfo pRiskInfo, bool bExportCSV = false)
        {
            return SaveRiskInfoToDB(AssetRegInfo.GetActiveAssetType(), pRiskInfo, bExportCSV);
        }
        /// <summary>
        /// Writes the JSON first. When asked to, it also writes RiskResults to &lt;name&gt;.csv
        /// beside it, but only if there are results. The CSV helper's return value is ignored, so
        /// true means the JSON was written. An exception from the CSV step still gives false, even
        /// though the JSON was already saved.
        /// </summary>
        public bool SaveRiskInfoToDB(int nAssetType, RiskInfo pRiskInfo, bool bExportCSV = false)
        {
            try
            {
                string sPath = GetAssetDataPath(nAssetType, AssetNameType.Risk, true);
                string sFile = Path.Combine(sPath, pRiskInfo.Name + ".json");
                string sData = JsonConvert.SerializeObject(pRiskInfo);
                File.WriteAllText(sFile, sData);

                if (bExportCSV)
                {
                    List <RiskResult> pItems = pRiskInfo.RiskResults;
                    if (pItems!=null && pItems.Count > 0)
                    {
                        sFile = Path.Combine(sPath, pRiskInfo.Name + ".csv");
                        if (IOUtl.WriteListToCSVFile(pItems.ToArray(), sFile))
                        {
                        }
                    }
                }
                
                return true;
            }
            catch (Exception e)
            {
                ServiceModule.ShowMsg("Could not save risk data. " + e.Message, MessageCategory.Error);
                return false;
            }
        }

        #region RUL

        /// <summary>
        /// Always uses the active asset type, both for the name lookup and for the folder.
        /// </summary>
        public RULInfo GetRULInfo(string sName)
        {
            if (string.IsNullOrEmpty(sName))
            {
                sName = GetActiveAssetAnalysisName(AssetRegInfo.GetActiveAssetType(), AssetNameType.RUL);
            }
            if (string.IsNullOrEmpty(sName)) return null;

            string sPath = GetAssetDataPath(AssetRegInfo.GetActiveAssetType(), AssetNameType.RUL, true);
            string sFile = Path.Combine(sPath, sName + ".json");

            if (!File.Exists(sFile)) return null;

            try
            {
                using (StreamReader sr = new StreamReader(sFile))
                {
                    string sData = sr.ReadToEnd();
                    RULInfo pInfo = JsonConvert.DeserializeObject<RULInfo>(sData);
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
        /// Reads the analysis named "Base", not the active one, and gives null when that file is
        /// missing or unreadable.
        /// </summary>
        public List<RULResult> GetRULResults()
        {
            RULInfo pInfo = GetRULInfo("Base");
            if (pInfo == null) return null;

            return pInfo.RULResults;
        }

        /// <summary>
        /// Keys results by AssetId. A duplicate id keeps the later entry. No results gives null
        /// rather than an empty dictionary. A null AssetId makes the indexer throw, and nothing
        /// here catches it.
        /// </summary>
        public Dictionary<string, RULResult> GetRULDictionary()
        {
            List<RULResult> pItems = GetRULResults();
            if (pItems == null || pItems.Count < 1) return null;

            Dictionary<string, RULResult> dItems = new Dictionary<string, RULResult>();

            foreach (RULResult pItem in pItems)
            {
                dItems[pItem.AssetId] = pItem;
            }

            return dItems;
        }

        public bool SaveRULInfoToDB(RULInfo pRULInfo)
        {
            return SaveRULInfoToDB(AssetRegInfo.GetActiveAssetType(), pRULInfo);
        }

        /// <summary>
        /// Overwrites &lt;Name&gt;.json in the RUL folder for the given asset type.
        /// </summary>
        public bool SaveRULInfoToDB(int nAssetType, RULInfo pRULInfo)
        {
            try
            {
                string sPath = GetAssetDataPath(nAssetType, AssetNameType.RUL, true);
                string sFile = Path.Combine(sPath, pRULInfo.Name + ".json");
                string sData = JsonConvert.SerializeObject(pRULInfo);
                File.WriteAllText(sFile, sData);

                return true;
            }
            catch (Exception e)
            {
                ServiceModule.ShowMsg("Could not save RUL data. " + e.Message, MessageCategory.Error);
                return false;
            }
        }

        #endregion

        #region Rehabilitation

        /// <summary>
        /// Resolves the active rehab analysis for the given asset type, then loads it.
        /// </summary>
        public RehabInfo GetRehabInfo(int nAssetType)
        {
            string sName = GetActiveAssetAnalysisName(nAssetType, AssetNameType.Rehab);
            if (string.IsNullOrEmpty(sName)) return null;

            return GetRehabInfo(nAssetType, sName);
        }

        /// <summary>
        /// Goes through GetRehabInfo(string), which looks up the active asset type a second time.
        /// </summary>
        public RehabInfo GetRehabInfo()
        {
            string sName = GetActiveAssetAnalysisName(AssetRegInfo.GetActiveAssetType(), AssetNameType.Rehab);
            if (string.IsNullOrEmpty(sName)) return null;

            return GetRehabInfo(sName);
        }

        /// <summary>
        /// An empty name becomes the active rehab name. A missing file gives null, and a parse
        /// failure shows a message and gives null.
        /// </summary>
        public RehabInfo GetRehabInfo(int nAssetType, string sName)
        {
            if (string.IsNullOrEmpty(sName))
            {
                sName = GetActiveAssetAnalysisName(nAssetType, AssetNameType.Rehab);
            }
            if (string.IsNullOrEmpty(sName)) return null;

            string sPath = GetAssetDataPath(nAssetType, AssetNameType.Rehab, true);
            string sFile = Path.Combine(sPath, sName + ".json");

            if (!File.Exists(sFile)) return null;

            try
            {
                using (StreamReader sr = new StreamReader(sFile))
                {
                    string sData = sr.ReadToEnd();
                    RehabInfo pInfo = JsonConvert.DeserializeObject<RehabInfo>(sData);
                    if (pInfo != null) pInfo.Name = sName;
                    return pInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read rehab data.", MessageCategory.Error);
                return null;
            }
        }

        public RehabInfo GetRehabInfo(string sName)
        {
            return GetRehabInfo(AssetRegInfo.GetActiveAssetType(), sName);
        }

        public bool SaveRehabInfoToDB(RehabInfo pRehabInfo)
        {
            return SaveRehabInfoToDB(AssetRegInfo.GetActiveAssetType(), pRehabInfo);
        }

        /// <summary>
        /// Overwrites &lt;Name&gt;.json in the rehab folder for the given asset type.
        /// </summary>
        public bool SaveRehabInfoToDB(int nAssetType, RehabInfo pRehabInfo)
        {
            try
            {
                string sPath = GetAssetDataPath(nAssetType, AssetNameType.Rehab, true);
                string sFile = Path.Combine(sPath, pRehabInfo.Name + ".json");
                string sData = JsonConvert.SerializeObject(pRehabInfo);
                File.WriteAllText(sFile, sData);

                return true;
            }
            catch (Exception e)
            {
                ServiceModule.ShowMsg("Could not save R&R data. " + e.Message, MessageCategory.Error);
                return false;
            }
        }
        
        #endregion

        #region Paths
        /// <summary>
        /// Does nothing when AssetRegInfo is null.
        /// </summary>
        public void SetModelPath(string sInpFile)
        {
            if (AssetRegInfo == null) return;
            AssetRegInfo.ModelPath = sInpFile;
        }

        /// <summary>
        /// For an empty name or any casing of "Base", it uses GetModelPath(bool), falling back to
        /// &lt;asset data&gt;\Base.inp when that is empty. For any other scenario it returns
        /// &lt;asset data&gt;\&lt;scenario&gt;\model.inp, so "Storm1" gives ...\Storm1\model.inp.
        /// The scenario folder is not created here.
        /// </summary>
        public string GetModelPath(string sScenarioName, bool bAutoCreate = true)
        {
            string sPath;
            if (string.IsNullOrEmpty(sScenarioName) || sScenarioName.ToUpper() == "BASE")
            {
                sPath = GetModelPath(bAutoCreate);
                if (string.IsNullOrEmpty(sPath))
                {
                    string sPathProject = GetAssetDataPath(bAutoCreate);
                    sPath = Path.Combine(sPathProject, "Base.inp");
                }
                return sPath;
            }
            else
            {
                sPath = GetAssetDataPath(bAutoCreate);
                sPath = Path.Combine(sPath, sScenarioName + "\\model.inp");
            }
            return sPath;
        }

        /// <summary>
        /// Makes sure the data folder exists when allowed, and returns the path of
        /// InformationTables.json without creating the file.
        /// </summary>
        public string GetInfoTablePath(bool bAutoCreate = true)
        {
            string sPath = GetAssetDataPath(bAutoCreate);
            if (!Directory.Exists(sPath))
            {
                if (bAutoCreate) Directory.CreateDirectory(sPath);
            }
            sPath = Path.Combine(sPath, "InformationTables.json");
            return sPath;
        }

        /// <summary>
        /// Base gives &lt;asset data&gt;\Base.run. Any other scenario gets its folder created when
        /// bAutoCreate is set, and the path ...\&lt;scenario&gt;\model.run.
        /// </summary>
        public string GetModelRunPath(string sScenarioName, bool bAutoCreate = true)
        {
            string sPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(sScenarioName) || sScenarioName.ToUpper() == "BASE")
                sPath = Path.Combine(sPath, "Base.run");
            else
            {
                string sPath1 = Path.Combine(sPath, sScenarioName);
                if (!Directory.Exists(sPath1))
                {
                    if (bAutoCreate) Directory.CreateDirectory(sPath1);
                }
                sPath = Path.Combine(sPath, sScenarioName + "\\model.run");
            }
            return sPath;
        }

        /// <summary>
        /// The suffix is inserted by a text replace of ".out" over the whole path. For example,
        /// scenario "Storm1" with suffix "_max" gives ...\Storm1\model_max.out, and Base with
        /// "_max" gives ...\Base_max.out.
        /// </summary>
        public string GetModelOutputPath(string sScenarioName, string sSurfix="", bool bAutoCreate = true)
        {
            string sPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(sScenarioName) || sScenarioName.ToUpper() == "BASE")
                sPath = Path.Combine(sPath, "Base.out");
            else
                sPath = Path.Combine(sPath, sScenarioName + "\\model.out");

            if (!string.IsNullOrEmpty(sSurfix))
            {
                sPath = sPath.Replace(".out", sSurfix+".out");
            }
            return sPath;
        }

        /// <summary>
        /// Base uses &lt;asset data&gt;\MultiTraceResult. Other scenarios use
        /// &lt;scenario&gt;\MultiTraceResult. The returned folder is not created here.
        /// </summary>
        public string GetModelMultiTraceOutputPath(string sScenarioName)
        {
            string sPath = GetAssetDataPath(true);
            if (string.IsNullOrEmpty(sScenarioName) || sScenarioName.ToUpper() == "BASE")
                sPath = Path.Combine(sPath, "MultiTraceResult");
            else
                sPath = Path.Combine(sPath, sScenarioName + "\\MultiTraceResult");

            return sPath;
        }

        /// <summary>
        /// Same layout rule as the other scenario paths: the file sits at the data root for Base
        /// and in the scenario's subfolder otherwise.
        /// </summary>
        public string GetModelGroupFFOutputPath(string sScenarioName)
        {
            string sPath = GetAssetDataPath(true);
            if (string.IsNullOrEmpty(sScenarioName) || sScenarioName.ToUpper() == "BASE")
                sPath = Path.Combine(sPath, "GroupFireflowResult.json");
            else
                sPath = Path.Combine(sPath, sScenarioName + "\\GroupFireflowResult.json");

            return sPath;
        }
        /// <summary>
        /// Same scenario layout, for the valve resilience results file. Nothing is created here.
        /// </summary>
        public string GetModelValveResiliencePath(string sScenarioName)
        {
            string sPath = GetAssetDataPath(true);
            if (string.IsNullOrEmpty(sScenarioName) || sScenarioName.ToUpper() == "BASE")
                sPath = Path.Combine(sPath, "ValveResilienceResults.json");
            else
                sPath = Path.Combine(sPath, sScenarioName + "\\ValveResilienceResults.json");

            return sPath;
        }

        #endregion
    }
}
