/*
 * Stores asset analysis data as JSON files in folders under the asset data path, with one group of
 * methods per data kind: fire flow test calibration, fire flow zones, UDF, surge, ATLive, dual
 * drainage and typed asset analyses. Most groups follow one pattern: a path method that can create
 * its folder, a listing that returns file names without extension, a reader that deserializes one
 * file, a save that serializes the whole object, and a delete. Readers overwrite the loaded
 * object's Name with the file name, so names and files stay paired when saved again. Read and save
 * failures go through ServiceModule.ShowMsg and return null or false. Analyses also track an
 * active name in AssetRegInfo and can be checked and locked per user.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Principal;
using System.Windows;

using CyneTra.Application.Locking;
using CyneTra.Core.Info;
using CyneTra.Core.Ringmain;
using CyneTra.Core.Survey;
using CyneTra.Core.Water.Surge;
using CyneTra.Core.UDF;
using CyneTra.Core.Calibration;
using Newtonsoft.Json;

namespace CyneTra.Application
{
    public partial class AssetService : BaseService, IAssetService
    {
        #region Assets

        #region Fireflow Test Calibration
        /// <summary>
        /// Lists the fire flow test calibrations as file names without the .json extension. The
        /// data path is taken with false, as the other listings here do, so listing never creates
        /// folders.
        /// </summary>
        public List<string> GetFireflowTestFiles()
        {
            try {
                // Check
                if (ProjectService.GetInstance() == null) {
                    // A missing project gives null, while a project without a data folder gives an
                    // empty list, so callers can tell the two apart.
                    return (null);
                }

                List<string> oList = new List<string>();

                // Get Fireflow Test Info list
                string sTestDataPath = GetFireflowTestDataPath(false);
                // An empty path string also fails Directory.Exists, so a project without an asset
                // data path lists nothing.
                if (!Directory.Exists(sTestDataPath)) {
                    return oList;
                }

                string[] oFiles = Directory.GetFiles(sTestDataPath, "*.json");
                foreach (string sFile in oFiles) {
                    string sName = Path.GetFileNameWithoutExtension(sFile);
                    if (string.IsNullOrEmpty(sName)) {
                        continue;
                    }

                    // Names that differ only in letter case are kept once, for example Test1.json
                    // and TEST1.json yield only the one Directory.GetFiles returns first. The Any
                    // check makes the loop quadratic in the file count.
                    if (oList.Any(p => p.ToUpper() == sName.ToUpper())) {
                        continue;
                    }

                    oList.Add(sName);
                }

                return (oList);
            }
            catch (Exception ex) {
                // Any I/O failure while listing, such as a denied folder, ends here with a message
                // and null rather than a partial list.
                ServiceModule.ShowMsg("Could not read fire flow test calibration files.", CyneTra.Core.Common.MessageCategory.Error);
                return (null);
            }
        }

        /// <summary>
        /// Loads one calibration from &lt;name&gt;.json in the test data folder. It returns null
        /// when the file is missing, the JSON is empty or the read fails.
        /// </summary>
        public FireflowTestCalInfo GetFireflowTestInfo(string sName)
        {
            string sZoneDataPath = GetFireflowTestDataPath(false);
            string sFilePath = Path.Combine(sZoneDataPath, sName + ".json");
            if (!File.Exists(sFilePath)) {
                return null;
            }

            try {
                using (StreamReader reader = new StreamReader(sFilePath)) {
                    string sValue = reader.ReadToEnd();
                    FireflowTestCalInfo pDataInfo = JsonConvert.DeserializeObject<FireflowTestCalInfo>(sValue);
                    // DeserializeObject returns null for empty or "null" content, hence the guard.
                    // Name comes from the file name, not from the JSON, so a renamed file loads
                    // under its new name.
                    if (pDataInfo != null)
                        pDataInfo.Name = sName;

                    return (pDataInfo);
                }
            }
            catch (Exception ex) {
                ServiceModule.ShowMsg("Could not read fire flow test calibration data.", CyneTra.Core.Common.MessageCategory.Error);
                return (null);
            }
        }

        /// <summary>
        /// Removes &lt;name&gt;.json if present. Passing true creates the data folder as a side
        /// effect even when there is nothing to delete, and a failed delete leaves the file without
        /// any message.
        /// </summary>
        public void DeleteFireflowTest(string sName)
        {
            string sZoneDataPath = GetFireflowTestDataPath(true);
            string sFilePath = Path.Combine(sZoneDataPath, sName + ".json");
            if (!File.Exists(sFilePath))
                return;
            try {
                File.Delete(sFilePath);
            }
            catch (Exception ex) {
            }
        }

        /// <summary>
        /// Writes the whole object to &lt;Name&gt;.json and replaces any existing file of that
        /// name. A null or empty Name produces a file called .json, which the listing skips because
        /// its name without extension is empty.
        /// </summary>
        public bool SaveFireflowTestCalInfo(FireflowTestCalInfo pDataInfo)
        {
            if (pDataInfo == null)
                return (false);

            try {
                string sZoneDataPath = GetFireflowTestDataPath(true);
                string sFilePath = Path.Combine(sZoneDataPath, pDataInfo.Name + ".json");

                // Formatting.None writes compact single-line JSON. The Name is also written, but
                // readers replace it with the file name on load.
                string jsonText = JsonConvert.SerializeObject(pDataInfo, Formatting.None);
                File.WriteAllText(sFilePath, jsonText);
                return (true);
            }
            catch (Exception ex) {
                ServiceModule.ShowMsg($"Could not save Fireflow Test Calibration data. {ex.Message}", CyneTra.Core.Common.MessageCategory.Error);
                return (false);
            }
        }
        #endregion

        #region FireFlow
        /// <summary>
        /// Builds &lt;asset data path&gt;\FireflowZoneData. With bAutoCreate false the path is
        /// returned even if the folder does not exist, so callers check Directory.Exists
        /// themselves. An empty asset data path gives "".
        /// </summary>
        public string GetFireflowDataPath(bool bAutoCreate = true)
        {
            string sAssetDataPaht = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(sAssetDataPaht))
                return ("");

            string sPath = Path.Combine(sAssetDataPaht, "FireflowZoneData");

            if (!Directory.Exists(sPath)) {
                if (bAutoCreate)
                    Directory.CreateDirectory(sPath);
            }

            return (sPath);
        }

        /// <summary>
        /// Lists fire flow scenarios as names of the *.json files in FireflowZoneData, in the same
        /// way and with the same null, empty and duplicate rules as the test calibration listing.
        /// </summary>
        public List<string> GetFireflowFiles()
        {
            try {
                // Check
                if (ProjectService.GetInstance() == null) {
                    return (null);
                }

                List<string> oList = new List<string>();

                // Get fire flow scenario name list
                string sZoneDataPath = GetFireflowDataPath(false);
                // GetFireflowDataPath(false) does not create the folder, so a project that never
                // saved a scenario lands here with an empty list.
                if (!Directory.Exists(sZoneDataPath)) {
                    return oList;
                }

                string[] oFiles = Directory.GetFiles(sZoneDataPath, "*.json");
                foreach (string sFile in oFiles) {
                    string sName = Path.GetFileNameWithoutExtension(sFile);
                    if (string.IsNullOrEmpty(sName)) {
                        continue;
                    }

                    if (oList.Any(p => p.ToUpper() == sName.ToUpper())) {
                        continue;
                    }

                    oList.Add(sName);
                }

                return (oList);
            }
            catch (Exception ex) {
                ServiceModule.ShowMsg("Could not read fire flow scenario files.", CyneTra.Core.Common.MessageCategory.Error);
                return (null);
            }
        }

        /// <summary>
        /// Reads one scenario from FireflowZoneData\&lt;name&gt;.json. A missing file returns null
        /// without a message, and only a read or JSON failure shows the error.
        /// </summary>
        public FireflowZoneInfo GetFireflowZoneInfo(string sName)
        {
            string sZoneDataPath = GetFireflowDataPath(false);
            string sFilePath = Path.Combine(sZoneDataPath, sName + ".json");
            if (!File.Exists(sFilePath)) {
                return null;
            }

            try {
                using (StreamReader reader = new StreamReader(sFilePath)) {
                    string sValue = reader.ReadToEnd();
                    FireflowZoneInfo pDataInfo = JsonConvert.DeserializeObject<FireflowZoneInfo>(sValue);
                    // Keeps the in-memory name equal to the file name, which SaveFireflowZoneInfo
                    // uses as its target, so a load and save round trip writes back to the same
                    // file.
                    if (pDataInfo != null)
                        pDataInfo.Name = sName;

                    return (pDataInfo);
                }
            }
            catch (Exception ex) {
                ServiceModule.ShowMsg("Could not read fire flow scenario data.", CyneTra.Core.Common.MessageCategory.Error);
                return (null);
            }
        }

        /// <summary>
        /// Deletes FireflowZoneData\&lt;name&gt;.json. The folder is created if needed before the
        /// existence check, and a delete failure is swallowed.
        /// </summary>
        public void DeleteFireflowZone(string sName)
        {
            string sZoneDataPath = GetFireflowDataPath(true);
            string sFilePath = Path.Combine(sZoneDataPath, sName + ".json");
            if (!File.Exists(sFilePath))
                return;
            try {
                File.Delete(sFilePath);
            }
            catch (Exception ex) {
            }
        }

        /// <summary>
        /// Serializes the whole zone object to FireflowZoneData\&lt;Name&gt;.json, creating the
        /// folder first and overwriting an existing file with the same name.
        /// </summary>
        public bool SaveFireflowZoneInfo(FireflowZoneInfo pDataInfo)
        {
            if (pDataInfo == null)
                return (false);

            try {
                string sZoneDataPath = GetFireflowDataPath(true);
                string sFilePath = Path.Combine(sZoneDataPath, pDataInfo.Name + ".json");

                string jsonText = JsonConvert.SerializeObject(pDataInfo, Formatting.None);
                File.WriteAllText(sFilePath, jsonText);
                return (true);
            }
            catch (Exception ex) {
                ServiceModule.ShowMsg($"Could not save fire flow scenario data. {ex.Message}", CyneTra.Core.Common.MessageCategory.Error);
                return (false);
            }
        }
        #endregion

        #region UDF
        /// <summary>
        /// Builds &lt;asset data path&gt;\UDFData, the root for the UDF model file, one subfolder
        /// per zone and the Images folder. An empty asset data path gives "".
        /// </summary>
        public string GetUDFDataPath(bool bAutoCreate = true)
        {
            string sAssetDataPaht = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(sAssetDataPaht))
                return ("");

            string sPath = Path.Combine(sAssetDataPaht, "UDFData");

            if (!Directory.Exists(sPath)) {
                if (bAutoCreate)
                    Directory.CreateDirectory(sPath);
            }

            return (sPath);
        }

        /// <summary>
        /// Builds UDFData\Images, creating each level in turn when bAutoCreate is true, since
        /// CreateDirectory is only reached when a level is missing.
        /// </summary>
        public string GetUDFImagePath(bool bAutoCreate = true)
        {
            string sAssetDataPaht = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(sAssetDataPaht))
                return ("");

            string sPath = Path.Combine(sAssetDataPaht, "UDFData");

            if (!Directory.Exists(sPath)) {
                if (bAutoCreate)
                    Directory.CreateDirectory(sPath);
            }

            sPath = Path.Combine(sPath, "Images");

            if (!Directory.Exists(sPath)) {
                if (bAutoCreate)
                    Directory.CreateDirectory(sPath);
            }

            return (sPath);
        }

        /// <summary>
        /// Lists UDF zones as the names of subfolders of UDFData rather than as files, because each
        /// zone keeps its settings and sequence results in its own folder.
        /// </summary>
        public List<string> GetUDFFolders()
        {
            try {
                // Check
                if (ProjectService.GetInstance() == null) {
                    return (null);
                }

                List<string> oList = new List<string>();

                // Get UDF zone name list
                string sZoneDataPath = GetUDFDataPath(false);
                if (!Directory.Exists(sZoneDataPath)) {
                    return oList;
                }

                string[] oDirs = Directory.GetDirectories(sZoneDataPath);
                foreach (string sDir in oDirs) {
                    string sName = Path.GetFileName(sDir);
                    if (string.IsNullOrEmpty(sName)) {
                        continue;
                    }

                    // Images holds the UDF pictures from GetUDFImagePath and is not a zone, so it
                    // is skipped in any letter case.
                    if (sName.ToUpper() == "IMAGES") {
                        continue;
                    }

                    if (oList.Any(p => p.ToUpper() == sName.ToUpper())) {
                        continue;
                    }

                    oList.Add(sName);
                }

                return (oList);
            }
            catch (Exception ex) {
                ServiceModule.ShowMsg("Could not read UDF Zone files.", CyneTra.Core.Common.MessageCategory.Error);
                return (null);
            }
        }

        /// <summary>
        /// Returns the UDF options stored on AssetRegInfo, or null when there is none. A missing
        /// options object is created and attached, so later calls return the same instance and
        /// edits on it change the registry object directly.
        /// </summary>
        public UDFOptions GetUDFOptions()
        {
            AssetRegInfo asset = AssetRegInfo;
            if (asset == null)
                return (null);

            if (asset.UDFOptions == null) 
                asset.UDFOptions = new UDFOptions();

            return (asset.UDFOptions);
        }

        /// <summary>
        /// Reads UDFData\UDFAssetModel.json. A missing UDFData folder gives null, while an existing
        /// folder with no model file gives a new default object, so null here means no UDF data at
        /// all or a read failure.
        /// </summary>
        public UDFAssetModelInfo GetUDFAssetModelInfo()
        {
            string sZoneDataPath = GetUDFDataPath(false);
            if (!Directory.Exists(sZoneDataPath)) {
                return null;
            }

            string sFilePath = Path.Combine(sZoneDataPath, "UDFAssetModel.json");
            if (!File.Exists(sFilePath)) {
                UDFAssetModelInfo oDeviceInfo = new();
                return oDeviceInfo;
            }

            try {
                using (StreamReader reader = new StreamReader(sFilePath)) {
                    string sValue = reader.ReadToEnd();
                    UDFAssetModelInfo modelinfo = JsonConvert.DeserializeObject<UDFAssetModelInfo>(sValue);
                    return (modelinfo);
                }
            } catch (Exception ex) {
                ServiceModule.ShowMsg("Could not read UDF model data.", CyneTra.Core.Common.MessageCategory.Error);
                return (null);
            }
        }

        /// <summary>
        /// Writes the UDF model to UDFData\UDFAssetModel.json, replacing the previous file.
        /// GetUDFDataPath(true) already creates the folder, and the Exists check repeats that step.
        /// </summary>
        public bool SaveUDFAssetModelInfo(UDFAssetModelInfo pModelInfo)
        {
            try {
                string sZoneDataPath = GetUDFDataPath(true);
                if (!Directory.Exists(sZoneDataPath)) {
                    Directory.CreateDirectory(sZoneDataPath);
                }

                string sFilePath = Path.Combine(sZoneDataPath, "UDFAssetModel.json");
                string jsonText = JsonConvert.SerializeObject(pModelInfo, Formatting.None);
                File.WriteAllText(sFilePath, jsonText);
                return (true);
            } catch (Exception ex) {
                ServiceModule.ShowMsg($"Could not save UDF model data. {ex.Message}", CyneTra.Core.Common.MessageCategory.Error);
                return (false);
            }
        }

        /// <summary>
        /// Loads UDFData\&lt;name&gt;\Settings.zone as JSON. A missing zone folder gives null,
        /// while a folder without Settings.zone gives a new zone that carries only the name.
        /// </summary>
        public UDFZoneInfo GetUDFZoneInfo(string sName)
        {
            string sZoneDataPath = GetUDFDataPath(false);
            sZoneDataPath = Path.Combine(sZoneDataPath, sName);
            if (!Directory.Exists(sZoneDataPath)) {
                return null;
            }

            string sFilePath = Path.Combine(sZoneDataPath, "Settings.zone");
            if (!File.Exists(sFilePath)) {
                UDFZoneInfo pDataInfo = new();
                pDataInfo.Name = sName;
                return pDataInfo;
            }

            try {
                using (StreamReader reader = new StreamReader(sFilePath)) {
                    string sValue = reader.ReadToEnd();
                    UDFZoneInfo pDataInfo = JsonConvert.DeserializeObject<UDFZoneInfo>(sValue);
                    if (pDataInfo != null) {
                        pDataInfo.Name = sName;

                        // Each loaded sequence has ResizeParameters called before the zone is
                        // returned, so callers only see sequences after that step. A null
                        // Sequences list is left as null.
                        if (pDataInfo.Sequences != null) {
                            foreach (UDFSequenceInfo OneSeq in pDataInfo.Sequences) {
                                OneSeq.ResizeParameters();
                            }
                        }
                    }

                    return (pDataInfo);
                }
            }
            catch (Exception ex) {
                ServiceModule.ShowMsg("Could not read UDF Zone data.", CyneTra.Core.Common.MessageCategory.Error);
                return (null);
            }
        }

        /// <summary>
        /// Removes the whole zone folder recursively, taking Settings.zone and every sequence
        /// result file with it. A folder that cannot be removed, for example because a file is
        /// open, is left without a message.
        /// </summary>
        public void DeleteUDFZone(string sName)
        {
            string sZoneDataPath = GetUDFDataPath(true);
            sZoneDataPath = Path.Combine(sZoneDataPath, sName);
            if (!Directory.Exists(sZoneDataPath))
                return;
            try {
                Directory.Delete(sZoneDataPath, true);
            }
            catch (Exception ex) {
            }
        }

        /// <summary>
        /// Saves zone settings to UDFData\&lt;Name&gt;\Settings.zone and creates the zone folder on
        /// first save. A null argument throws inside the try and ends in the error message and
        /// false.
        /// </summary>
        public bool SaveUDFZoneInfoToDB(UDFZoneInfo pUDFZoneInfo)
        {
            try {
                string sZoneDataPath = GetUDFDataPath(true);
                sZoneDataPath = Path.Combine(sZoneDataPath, pUDFZoneInfo.Name);
                if (!Directory.Exists(sZoneDataPath)) {
                    Directory.CreateDirectory(sZoneDataPath);
                }

                string sFilePath = Path.Combine(sZoneDataPath, "Settings.zone");
                // The .zone extension keeps the settings out of the *.json pattern used for
                // sequence results in the same folder.
                string jsonText = JsonConvert.SerializeObject(pUDFZoneInfo, Formatting.None);
                File.WriteAllText(sFilePath, jsonText);
                return (true);
            } catch (Exception ex) {
                ServiceModule.ShowMsg($"Could not UDF Zone data. {ex.Message}", CyneTra.Core.Common.MessageCategory.Error);
                return (false);
            }
        }

        /// <summary>
        /// Reads one sequence result from UDFData\&lt;zone&gt;\&lt;name&gt;.json. It returns null
        /// for a missing zone folder, a missing file, empty JSON or a read failure. It passes true
        /// to GetUDFDataPath, so the UDFData folder is created even on a read.
        /// </summary>
        public UDFSequenceResult GetUDFSequenceResult(string sZone, string sName)
        {
            string sZoneDataPath = GetUDFDataPath(true);
            sZoneDataPath = Path.Combine(sZoneDataPath, sZone);
            if (!Directory.Exists(sZoneDataPath)) {
                return null;
            }

            string sFilePath = Path.Combine(sZoneDataPath, sName + ".json");
            if (!File.Exists(sFilePath)) {
                return null;
            }

            try {
                using (StreamReader reader = new StreamReader(sFilePath)) {
                    string sValue = reader.ReadToEnd();
                    UDFSequenceResult pDataInfo = JsonConvert.DeserializeObject<UDFSequenceResult>(sValue);
                    return (pDataInfo);
                }
            }
            catch (Exception ex) {
                ServiceModule.ShowMsg("Could not read UDF Sequence data.", CyneTra.Core.Common.MessageCategory.Error);
                return (null);
            }
        }

        /// <summary>
        /// Returns full paths of the *.json result files in a zone folder, not bare names as the
        /// other listings do, or null when the zone folder is missing. Settings.zone does not match
        /// the pattern, so it is not included.
        /// </summary>
        public string[] GetUDFSeqResultFiles(string sZone)
        {
            try {
                string sZoneDataPath = GetUDFDataPath(true);
                sZoneDataPath = Path.Combine(sZoneDataPath, sZone);
                if (!Directory.Exists(sZoneDataPath)) {
                    return null;
                }

                string[] oFiles = Directory.GetFiles(sZoneDataPath, "*.json");
                return (oFiles);
            }
            catch (Exception ex) {
                ServiceModule.ShowMsg("Could not read UDF sequence files.", CyneTra.Core.Common.MessageCategory.Error);
                return (null);
            }
        }

        /// <summary>
        /// Fills the sequence's SeqResults from its result file and returns true for any non-null
        /// sequence, even when nothing was found and SeqResults is set to null.
        /// </summary>
        public bool GetUDFSequenceResult(string sZone, UDFSequenceInfo pUDFSeqInfo)
        {
            if (pUDFSeqInfo == null)
                return (false);

            pUDFSeqInfo.SeqResults = GetUDFSequenceResult(sZone, pUDFSeqInfo.Name);
            return (true);
        }

        /// <summary>
        /// Saves only SeqResults, not the sequence itself, to UDFData\&lt;zone&gt;\&lt;sequence
        /// name&gt;.json, the file that GetUDFSequenceResult reads back. The zone folder is created
        /// if it is missing.
        /// </summary>
        public bool SaveUDFSeqResultToDB(string sZone, UDFSequenceInfo pUDFSeqInfo)
        {
            try {
                string sZoneDataPath = GetUDFDataPath(true);
                sZoneDataPath = Path.Combine(sZoneDataPath, sZone);
                if (!Directory.Exists(sZoneDataPath)) {
                    Directory.CreateDirectory(sZoneDataPath);
                }

                string sFilePath = Path.Combine(sZoneDataPath, pUDFSeqInfo.Name + ".json");
                string jsonText = JsonConvert.SerializeObject(pUDFSeqInfo.SeqResults, Formatting.None);
                File.WriteAllText(sFilePath, jsonText);
                return (true);
            }
            catch (Exception ex) {
                ServiceModule.ShowMsg($"Could not save UDF Sequence output data. {ex.Message}", CyneTra.Core.Common.MessageCategory.Error);
                return (false);
            }
        }        
        #endregion

        #region Surge
        /// <summary>
        /// Builds &lt;asset data path&gt;\SurgeData, creating it only when bAutoCreate is true. An
        /// empty asset data path gives "".
        /// </summary>
        public string GetSurgeDataPath(bool bAutoCreate = true)
        {
            string sAssetDataPaht = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(sAssetDataPaht))
                return ("");

            string sPath = Path.Combine(sAssetDataPaht, "SurgeData");

            if (!Directory.Exists(sPath)) {
                if (bAutoCreate)
                    Directory.CreateDirectory(sPath);
            }

            return (sPath);
        }

        /// <summary>
        /// Lists surge models as *.json file names in SurgeData. It returns null when there is no
        /// project or the read fails, an empty list when the folder is missing, and keeps names
        /// that differ only by case once.
        /// </summary>
        public List<string> GetSurgeFiles()
        {
            try {
                // Check
                if (ProjectService.GetInstance() == null) {
                    return (null);
                }

                List<string> oList = new List<string>();

                // Get surge model name list
                string sSurgeDataPath = GetSurgeDataPath(false);
                if (!Directory.Exists(sSurgeDataPath)) {
                    return oList;
                }

                string[] oFiles = Directory.GetFiles(sSurgeDataPath, "*.json");
                foreach (string sFile in oFiles) {
                    string sName = Path.GetFileNameWithoutExtension(sFile);
                    if (string.IsNullOrEmpty(sName)) {
                        continue;
                    }

                    if (oList.Any(p => p.ToUpper() == sName.ToUpper())) {
                        continue;
                    }

                    oList.Add(sName);
                }

                return (oList);
            }
            catch (Exception ex) {
                ServiceModule.ShowMsg("Could not read Surge model files.", CyneTra.Core.Common.MessageCategory.Error);
                return (null);
            }
        }

        /// <summary>
        /// Loads SurgeData\&lt;name&gt;.json and sets Name from the file name. A missing file gives
        /// null without a message.
        /// </summary>
        public SurgeModelInfo GetSurgeModelInfo(string sName)
        {
            string sSurgeDataPath = GetSurgeDataPath(false);
            string sFilePath = Path.Combine(sSurgeDataPath, sName + ".json");
            if (!File.Exists(sFilePath)) {
                return null;
            }

            try {
                using (StreamReader reader = new StreamReader(sFilePath)) {
                    string sValue = reader.ReadToEnd();
                    SurgeModelInfo pModelInfo = JsonConvert.DeserializeObject<SurgeModelInfo>(sValue);
                    if (pModelInfo != null)
                        pModelInfo.Name = sName;

                    return (pModelInfo);
                }
            }
            catch (Exception ex) {
                ServiceModule.ShowMsg("Could not read Surge model data.", CyneTra.Core.Common.MessageCategory.Error);
                return (null);
            }
        }

        /// <summary>
        /// Writes the surge model to SurgeData\&lt;Name&gt;.json and overwrites an existing file. A
        /// null model throws inside the try and returns false with a message.
        /// </summary>
        public bool SaveSurgeModelInfoToDB(SurgeModelInfo pModelInfo)
        {
            try {
                string sSurgeDataPath = GetSurgeDataPath(true);
                string sFilePath = Path.Combine(sSurgeDataPath, pModelInfo.Name + ".json");

                string jsonText = JsonConvert.SerializeObject(pModelInfo, Formatting.None);
                File.WriteAllText(sFilePath, jsonText);
                return (true);
            }
            catch (Exception ex) {
                ServiceModule.ShowMsg($"Could not save Surge model data. {ex.Message}", CyneTra.Core.Common.MessageCategory.Error);
                return (false);
            }
        }

        /// <summary>
        /// Deletes SurgeData\&lt;name&gt;.json when it exists and ignores any failure. The folder
        /// is created as a side effect of the path lookup.
        /// </summary>
        public void DeleteSurge(string sName)
        {
            string sSurgeDataPath = GetSurgeDataPath(true);
            string sFilePath = Path.Combine(sSurgeDataPath, sName + ".json");
            if (!File.Exists(sFilePath))
                return;
            
            try {
                File.Delete(sFilePath);
            }
            catch (Exception ex) {
            }
        }
        #endregion

        #region Live
        /// <summary>
        /// Builds &lt;asset data path&gt;\ATLiveData in the same way as the other data paths. An
        /// empty asset data path gives "".
        /// </summary>
        public string GetLiveDataPath(bool bAutoCreate = true)
        {
            string sAssetDataPaht = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(sAssetDataPaht))
                return ("");

            string sPath = Path.Combine(sAssetDataPaht, "ATLiveData");

            if (!Directory.Exists(sPath)) {
                if (bAutoCreate)
                    Directory.CreateDirectory(sPath);
            }

            return (sPath);
        }

        /// <summary>
        /// Lists ATLive models from ATLiveData with the same null, empty-list and case-insensitive
        /// duplicate rules as the other listings.
        /// </summary>
        public List<string> GetLiveFiles()
        {
            try {
                // Check
                if (ProjectService.GetInstance() == null) {
                    return (null);
                }

                List<string> oList = new List<string>();

                string sLiveDataPath = GetLiveDataPath(false);
                if (!Directory.Exists(sLiveDataPath)) {
                    return oList;
                }

                string[] oFiles = Directory.GetFiles(sLiveDataPath, "*.json");
                foreach (string sFile in oFiles) {
                    string sName = Path.GetFileNameWithoutExtension(sFile);
                    if (string.IsNullOrEmpty(sName)) {
                        continue;
                    }

                    if (oList.Any(p => p.ToUpper() == sName.ToUpper())) {
                        continue;
                    }

                    oList.Add(sName);
                }

                return (oList);
            }
            catch (Exception ex) {
                ServiceModule.ShowMsg("Could not read ATLive model files.", CyneTra.Core.Common.MessageCategory.Error);
                return (null);
            }
        }

        /// <summary>
        /// Reads ATLiveData\&lt;name&gt;.json into a LiveModelInfo whose Name is set from the file
        /// name. It returns null when the file is missing or cannot be read.
        /// </summary>
        public LiveModelInfo GetLiveModelInfo(string sName)
        {
            string sLiveDataPath = GetLiveDataPath(false);
            string sFilePath = Path.Combine(sLiveDataPath, sName + ".json");
            if (!File.Exists(sFilePath)) {
                return null;
            }

            try {
                using (StreamReader reader = new StreamReader(sFilePath)) {
                    string sValue = reader.ReadToEnd();
                    LiveModelInfo pModelInfo = JsonConvert.DeserializeObject<LiveModelInfo>(sValue);
                    if (pModelInfo != null)
                        pModelInfo.Name = sName;

                    return (pModelInfo);
                }
            }
            catch (Exception ex) {
                ServiceModule.ShowMsg("Could not read ATLive model data.", CyneTra.Core.Common.MessageCategory.Error);
                return (null);
            }
        }

        /// <summary>
        /// Serializes the live model to ATLiveData\&lt;Name&gt;.json and replaces any earlier file.
        /// Failures show a message and return false.
        /// </summary>
        public bool SaveLiveModelInfoToDB(LiveModelInfo pModelInfo)
        {
            try {
                string sLiveDataPath = GetLiveDataPath(true);
                string sFilePath = Path.Combine(sLiveDataPath, pModelInfo.Name + ".json");

                string jsonText = JsonConvert.SerializeObject(pModelInfo, Formatting.None);
                File.WriteAllText(sFilePath, jsonText);
                return (true);
            }
            catch (Exception ex) {
                ServiceModule.ShowMsg($"Could not save ATLive model data. {ex.Message}", CyneTra.Core.Common.MessageCategory.Error);
                return (false);
            }
        }

        /// <summary>
        /// Deletes ATLiveData\&lt;name&gt;.json when present. Errors during the delete are caught
        /// and dropped.
        /// </summary>
        public void DeleteLive(string sName)
        {
            string sLiveDataPath = GetLiveDataPath(true);
            string sFilePath = Path.Combine(sLiveDataPath, sName + ".json");
            if (!File.Exists(sFilePath))
                return;

            try {
                File.Delete(sFilePath);
            }
            catch (Exception ex) {
            }
        }
        #endregion
        /// <summary>
        /// Reads DualDrainageSettings.json directly in the asset data folder, which holds a single
        /// settings object rather than a named set. It returns null when there is no asset data
        /// path or the read fails, and a new default object when the file does not exist yet.
        /// </summary>
        public DualDrainageInfo GetDualDrainagelInfo()
        {
            string sAssetDataPath = GetAssetDataPath(false);
            if (string.IsNullOrEmpty(sAssetDataPath))
                return null;

            string sFilePath = Path.Combine(sAssetDataPath, "DualDrainageSettings.json");
            if (!File.Exists(sFilePath)) {
                return new DualDrainageInfo();
            }

            try {
                using (StreamReader reader = new StreamReader(sFilePath)) {
                    string sValue = reader.ReadToEnd();
                    DualDrainageInfo modelinfo = JsonConvert.DeserializeObject<DualDrainageInfo>(sValue);
                    return (modelinfo);
                }
            }
            catch (Exception ex) {
                ServiceModule.ShowMsg("Could not read dual drainage data.", CyneTra.Core.Common.MessageCategory.Error);
                return (null);
            }
        }

        /// <summary>
        /// Writes the single dual drainage settings file and overwrites the previous one. It
        /// returns false without a message when no asset data path can be obtained.
        /// </summary>
        public bool SaveDualDrainageInfoToDB(DualDrainageInfo pModelInfo)
        {
            try {
                string sAssetDataPath = GetAssetDataPath(true);
                if (string.IsNullOrEmpty(sAssetDataPath)) return (false);

                string sFilePath = Path.Combine(sAssetDataPath, "DualDrainageSettings.json");
                string jsonText = JsonConvert.SerializeObject(pModelInfo, Formatting.None);
                File.WriteAllText(sFilePath, jsonText);
                return (true);
            }
            catch (Exception ex) {
                ServiceModule.ShowMsg($"Could not save Dual Drainage data. {ex.Message}", CyneTra.Core.Common.MessageCategory.Error);
                return (false);
            }
        }

        /// <summary>
        /// Builds the folder for one asset type and name type under the type's data path. The
        /// Project name type uses ProjectManagementFolderName, and any other type is named by
        /// nNameType.ToString().
        /// </summary>
        public string GetAssetDataPath(int nAssetType, AssetNameType nNameType, bool bAutoCreate = true)
        {
            string sAssetDataPath = GetAssetDataPath(nAssetType, bAutoCreate);
            if (string.IsNullOrEmpty(sAssetDataPath))
                return ("");

            string sProjectManagementFolderName = nNameType == AssetNameType.Project ? ProjectManagementFolderName : nNameType.ToString();
            string sPath = Path.Combine(sAssetDataPath, sProjectManagementFolderName);
            if (nNameType == AssetNameType.Project) {
                string sLegacyPath = Path.Combine(GetAssetDataPath(nAssetType, bAutoCreate), LegacyProjectManagementFolderName);
                // A legacy project folder is moved to the new name only when the new folder does
                // not exist yet, so existing data under the new name is never overwritten. If the
                // move fails, the legacy folder is returned so that existing data stays in use.
                if (!Directory.Exists(sPath) && Directory.Exists(sLegacyPath)) {
                    try {
                        Directory.Move(sLegacyPath, sPath);
                    } catch {
                        return (sLegacyPath);
                    }
                }
            }

            // The folder is only created when bAutoCreate is true. With false the path may not
            // exist, which the callers check.
            if (!Directory.Exists(sPath)) {
                if (bAutoCreate)
                    Directory.CreateDirectory(sPath);
            }

            return (sPath);
        }

        /// <summary>
        /// Returns full paths of the *.json analysis files for the type pair, or null when there is
        /// no project, the folder is missing, or listing fails. An existing empty folder gives an
        /// empty array.
        /// </summary>
        public string[] GetAssetAnalysisFiles(int nAssetType, AssetNameType nNameType)
        {
            try {
                // Check
                if (ProjectService.GetInstance() == null)
                    return (null);

                string sPath = GetAssetDataPath(nAssetType, nNameType, false);
                // False is passed above so that listing does not create the folder. Callers
                // therefore get null for a folder that has never been used.
                if (!Directory.Exists(sPath))
                    return null;

                string[] oFiles = Directory.GetFiles(sPath, "*.json");
                return (oFiles);
            }
            catch (Exception ex) {
                ServiceModule.ShowMsg("Could not read asset analysis files.", CyneTra.Core.Common.MessageCategory.Error);
                return (null);
            }
        }

        /// <summary>
        /// Returns the active analysis name stored in AssetRegInfo. When none is set, it picks the
        /// first *.json file that Directory.GetFiles returns, saves that as active and returns it,
        /// so the choice depends on the file system's order.
        /// </summary>
        public string GetActiveAssetAnalysisName(int nAssetType, AssetNameType nNameType)
        {
            string sName = AssetRegInfo.GetActiveAssetAnalysis(nAssetType, nNameType);
            if (string.IsNullOrEmpty(sName)) {
                // Try to get the first one.
                string sDataPath = GetAssetDataPath(nAssetType, nNameType);
                if (Directory.Exists(sDataPath)) {
                    string[] OFiles = Directory.GetFiles(sDataPath, "*.json");
                    if (OFiles.Length > 0) {
                        sName = Path.GetFileNameWithoutExtension(OFiles[0]);
                        AssetRegInfo.SetActiveAssetAnalysis(nAssetType, nNameType, sName);
                    }
                }
            }
            return (sName);
        }

        /// <summary>
        /// Deletes &lt;name&gt;.json for the type pair and clears the active name if it pointed at
        /// this analysis. The comparison is case-sensitive, so an active name that differs only in
        /// case stays set.
        /// </summary>
        public void DeleteAssetAnalysis(int nAssetType, AssetNameType nNameType, string sName)
        {
            string sDataPath = GetAssetDataPath(nAssetType, nNameType);
            if (string.IsNullOrEmpty(sDataPath))
                return;
            string sFilePath = Path.Combine(sDataPath, sName + ".json");
            if (!File.Exists(sFilePath))
                return;
            try {
                File.Delete(sFilePath);
                // The active name is cleared only after the delete succeeds. If File.Delete
                // throws, the active setting and any .xml file are left as they were.
                string sActiveName = AssetRegInfo.GetActiveAssetAnalysis(nAssetType, nNameType);
                if (!string.IsNullOrEmpty(sActiveName) && sName == sActiveName) {
                    AssetRegInfo.SetActiveAssetAnalysis(nAssetType, nNameType, "");
                }

                // Field analyses keep a companion <name>.xml next to the JSON, which is removed
                // with it when it exists.
                if (nNameType == AssetNameType.Field) {
                    sFilePath = Path.Combine(sDataPath, sName + ".xml");
                    if (File.Exists(sFilePath))
                        File.Delete(sFilePath);
                }
            }
            catch (Exception ex) {
            }
        }

        /// <summary>
        /// Copies &lt;name&gt;.json to &lt;newName&gt;.json in the same folder, and for Field
        /// analyses also the .xml companion. The overwrite flag replaces an existing target
        /// silently, the active name is not changed, and copy failures are swallowed.
        /// </summary>
        public void CloneAssetAnalysis(int nAssetType, AssetNameType nNameType, string sName, string sNewName)
        {
            string sDataPath = GetAssetDataPath(nAssetType, nNameType);
            if (string.IsNullOrEmpty(sDataPath))
                return;
            string sFilePath = Path.Combine(sDataPath, sName + ".json");
            if (!File.Exists(sFilePath))
                return;
            try {
                string sNewFilePath = Path.Combine(sDataPath, sNewName + ".json");
                File.Copy(sFilePath, sNewFilePath, true);

                if (nNameType == AssetNameType.Field) {
                    sFilePath = Path.Combine(sDataPath, sName + ".xml");
                    if (File.Exists(sFilePath)) {
                        sNewFilePath = Path.Combine(sDataPath, sNewName + ".xml");
                        File.Copy(sFilePath, sNewFilePath, true);
                    }
                }
            }
            catch (Exception ex) {
            }
        }

        /// <summary>
        /// Loads the active Field analysis for asset type 0. It returns null when no active name is
        /// set and the folder has no *.json files.
        /// </summary>
        public ManholeInspectionInfo GetManholeInspectionInfo()
        {
            string sName = GetActiveAssetAnalysisName(0, AssetNameType.Field);
            if (string.IsNullOrEmpty(sName)) return null;
            return GetManholeInspectionInfo(sName);
        }

        /// <summary>
        /// Reads &lt;name&gt;.json from the asset type 0 Field folder and sets Name from the file
        /// name. The path lookup uses the default auto-create, so the folder is created even when
        /// only reading.
        /// </summary>
        public ManholeInspectionInfo GetManholeInspectionInfo(string sName)
        {
            string sInspDataPath = GetAssetDataPath(0, AssetNameType.Field);
            string sFilePath = Path.Combine(sInspDataPath, sName + ".json");
            if (!File.Exists(sFilePath)) return null;

            try {
                using (StreamReader reader = new StreamReader(sFilePath)) {
                    string sValue = reader.ReadToEnd();
                    ManholeInspectionInfo oInspInfo = JsonConvert.DeserializeObject<ManholeInspectionInfo>(sValue);
                    if (oInspInfo != null) oInspInfo.Name = sName;
                    return (oInspInfo);
                }
            }
            catch (Exception ex) {
                ServiceModule.ShowMsg("Could not read manhole insepction data.", CyneTra.Core.Common.MessageCategory.Error);
                return (null);
            }
        }

        /// <summary>
        /// Writes the inspection object to &lt;Name&gt;.json in the asset type 0 Field folder,
        /// replacing an existing file. A null argument throws inside the try and returns false with
        /// a message.
        /// </summary>
        public bool SaveManholeInspectionInfoToDB(ManholeInspectionInfo pInspInfo)
        {
            try {
                string sInspDataPath = GetAssetDataPath(0, AssetNameType.Field);
                string sFilePath = Path.Combine(sInspDataPath, pInspInfo.Name + ".json");
                string jsonText = JsonConvert.SerializeObject(pInspInfo, Formatting.None);
                File.WriteAllText(sFilePath, jsonText);
                return (true);
            }
            catch (Exception ex) {
                ServiceModule.ShowMsg($"Could not save manhole inspection data. {ex.Message}", CyneTra.Core.Common.MessageCategory.Error);
                return (false);
            }
        }

        /// <summary>
        /// Looks up the active Field analysis name for asset type 8 and passes it to the name-based
        /// overload. With no active name and no files it returns null.
        /// </summary>
        public PipeInspectionInfo GetPipeInspectionInfo()
        {
            string sName = GetActiveAssetAnalysisName(8, AssetNameType.Field);
            if (string.IsNullOrEmpty(sName)) return null;
            return GetPipeInspectionInfo(sName);
        }

        #endregion
        #region Locker

        /// <summary>
        /// Returns true when the analysis may be edited by this user. That is the case when locking
        /// is off, the file does not exist, no lock user is recorded, or the lock belongs to the
        /// current Windows user name. Only a lock recorded for a different user name gives false.
        /// </summary>
        public bool CheckLocker(string sName, int nAssetType, AssetNameType nNameType)
        {
            if (!AssetRegInfo.AssetDataLock)
                return true;

            string sAssetBaseDataPath = GetAssetDataPath(nAssetType, nNameType);
            string sFileName = Path.Combine(sAssetBaseDataPath, sName + ".json");
            if (!File.Exists(sFileName))
                return true;

            string sUserName = Locker.GetLockingUser(sFileName);
            if (string.IsNullOrEmpty(sUserName))
                return true;

            // The user names are compared with ==, which is ordinal and case-sensitive, so a name
            // recorded with different letter case counts as another user.
            if (System.Environment.UserName == sUserName)
                return true;

            return false;
        }

        /// <summary>
        /// Locks an existing analysis file for editing when data locking is on. A new analysis must
        /// be saved before it can be locked, since missing files are skipped. Callers are expected
        /// to call CheckLocker first.
        /// </summary>
        public void CreateLock(string sName, int nAssetType, AssetNameType nNameType)
        {
            if (!AssetRegInfo.AssetDataLock)
                return;

            string sAssetBaseDataPath = GetAssetDataPath(nAssetType, nNameType);
            string sFileName = Path.Combine(sAssetBaseDataPath, sName + ".json");
            if (!File.Exists(sFileName))
                return;

            Locker.LockFileForEditing(sFileName);
        }

        #endregion
    }
}
