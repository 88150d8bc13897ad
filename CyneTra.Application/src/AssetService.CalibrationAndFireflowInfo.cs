/*
 * Keeps a project's calibration, fire flow, UDF, surge and live model records as JSON files in
 * named subfolders under the folder returned by GetAssetDataPath. Most categories follow one
 * pattern. A path method builds the subfolder and creates it only when asked. A list method
 * returns file names without their extension. A read method deserializes one file and stamps the
 * file name onto the record's Name. A save method writes the record to a file named after its
 * Name, and a delete method removes that file. UDF data is laid out differently: each zone is a
 * folder holding a Settings.zone file and one JSON result file per sequence, and the shared UDF
 * model file sits beside the zone folders. Read and save failures are shown through
 * ServiceModule.ShowMsg and returned as null or false, while delete failures are dropped silently.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyneTra.Core.Info;
using CyneTra.Core.UDF;
using CyneTra.Core.Common;
using Newtonsoft.Json;

namespace CyneTra.Application
{
    public partial class AssetService : BaseService, IAssetService
    {
        #region Subcatchment Calibration Data

        /// <summary>
        /// Asks for the folder with bAutoCreate false, so a lookup requests no folder creation. A
        /// missing file returns null with no message. An unreadable or malformed file shows an
        /// error and also returns null, so the result alone does not tell the two cases apart.
        /// </summary>
        public CyneTra.Core.Calibration.SubcatchCalibrationInfo GetSubcatchCalibrationInfo(string sName)
        {
            string projName = GetSubcatchCalibrationDataPath(false);
            // For example, sName "Storm1" resolves to <calibration folder>/Storm1.json; the
            // ".json" extension is always added here, so callers pass bare names.
            string jsonFilePath = Path.Combine(projName, sName + ".json");
            if (!File.Exists(jsonFilePath))
            {
                return null;
            }

            try
            {
                using (StreamReader reader = new StreamReader(jsonFilePath))
                {
                    string jsonString = reader.ReadToEnd();
                    var pDataInfo = JsonConvert.DeserializeObject<CyneTra.Core.Calibration.SubcatchCalibrationInfo>(jsonString);
                    // The file name, not any name stored inside the JSON, becomes the record's
                    // Name. A renamed file therefore reads back under its new name, and a later
                    // save writes to that same file.
                    if (pDataInfo != null) pDataInfo.Name = sName;
                    return pDataInfo;
                }
            }
            catch (Exception)
            {
                // The exception detail is dropped here, unlike the save methods, which append
                // ex.Message to the shown text.
                ServiceModule.ShowMsg("Could not read subcatchment calibration data.", MessageCategory.Error, null);
                return null;
            }
        }
        /// <summary>
        /// Unlike the reader, this passes true for folder creation. A file that does not exist
        /// returns quietly, and any error thrown by File.Delete, such as a locked file or missing
        /// permission, is swallowed. The caller gets no signal of whether the file is actually
        /// gone.
        /// </summary>
        public void DeleteSubcatchCalibration(string sName)
        {
            string projName = GetSubcatchCalibrationDataPath(true);
            string jsonFilePath = Path.Combine(projName, sName + ".json");
            if (!File.Exists(jsonFilePath))
            {
                return;
            }

            try
            {
                File.Delete(jsonFilePath);
            }
            catch (Exception)
            {
            }
        }
        public bool SaveSubcatchCalibrationInfo(CyneTra.Core.Calibration.SubcatchCalibrationInfo pDataInfo)
        {
            // A null record is rejected before the file system is touched. Otherwise Name picks
            // the file, so two records with the same Name share one file and only the last save
            // survives.
            if (pDataInfo == null) return false;
            try
            {
                string dataPath = GetSubcatchCalibrationDataPath(true);
                string fileName = Path.Combine(dataPath, pDataInfo.Name + ".json");
                // Formatting.None writes compact single-line JSON, and File.WriteAllText replaces
                // any existing file of that name in full rather than merging.
                string json = JsonConvert.SerializeObject(pDataInfo, Formatting.None);
                File.WriteAllText(fileName, json);

                return true;

            }
            catch (Exception ex)

            {
                // The exception message is appended so the user sees the underlying IO or
                // serialization cause.
                ServiceModule.ShowMsg("Could not save Subcatchment Calibration data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }
        #endregion

        #region Water Calibration Data

        /// <summary>
        /// Returns &lt;asset data&gt;/WaterCalibrationData. An empty asset path gives an empty
        /// string instead of a relative folder name. With bAutoCreate false the path is returned
        /// even if the folder does not exist, so callers check Directory.Exists themselves, as the
        /// list method does.
        /// </summary>
        public string GetWaterCalibrationDataPath(bool bAutoCreate = true)
        {
            // The flag is forwarded to GetAssetDataPath as well as used for the subfolder below.
            string assetDataPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(assetDataPath)) return "";
            string calFilesPath = Path.Combine(assetDataPath, "WaterCalibrationData");
            if (!Directory.Exists(calFilesPath))
            {
                if (bAutoCreate) Directory.CreateDirectory(calFilesPath);
            }
            return calFilesPath;
        }
        public List<string> GetWaterCalibrationFiles()
        {
            try
            {
                // With no current project instance the method returns null. This differs from the
                // empty list returned when a project exists but has no calibration folder, so
                // callers must handle both results.
                if (ProjectService.GetInstance() == null) return null;
                List<string> pDataList = new List<string>();

                string calPath = GetWaterCalibrationDataPath(false);
                if (!Directory.Exists(calPath)) return pDataList;
                // Only the top level of the folder is searched, because no SearchOption is given,
                // and the file system does not guarantee the order of the returned files.
                var jsonFiles = Directory.GetFiles(calPath, "*.json");
                foreach (string file in jsonFiles)
                {
                    // For example, ".../WaterCalibrationData/Pump Test.json" yields "Pump Test". A
                    // file named only ".json" gives an empty name and is skipped.
                    string sName = Path.GetFileNameWithoutExtension(file);
                    if (string.IsNullOrEmpty(sName))
                    {
                        continue;
                    }
                    // Names are compared upper-cased, so on a case-sensitive file system
                    // "Test.json" and "test.json" give a single entry, keeping whichever GetFiles
                    // returned first. Each check scans the whole list, so the cost grows with the
                    // square of the file count.
                    if (pDataList.Any(p => p.ToUpper() == sName.ToUpper()))
                    {
                        continue;
                    }
                    pDataList.Add(sName);
                }

                return pDataList;
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read water calibration files.", MessageCategory.Error, null);
                return null;
            }
        }
        /// <summary>
        /// Same contract as the subcatchment reader: no folder is requested, a missing file gives a
        /// silent null, and a read or parse error gives a shown error plus null.
        /// </summary>
        public CyneTra.Core.Calibration.WaterCalibrationInfo GetWaterCalibrationInfo(string sName)
        {
            string projName = GetWaterCalibrationDataPath(false);
            // When GetWaterCalibrationDataPath returns an empty string because there is no asset
            // data path, Path.Combine yields just "<name>.json", which File.Exists then checks
            // against the process working directory.
            string jsonFilePath = Path.Combine(projName, sName + ".json");
            if (!File.Exists(jsonFilePath))
            {
                return null;
            }

            try
            {
                using (StreamReader reader = new StreamReader(jsonFilePath))
                {
                    string jsonString = reader.ReadToEnd();
                    var pDataInfo = JsonConvert.DeserializeObject<CyneTra.Core.Calibration.WaterCalibrationInfo>(jsonString);
                    // Stamping the file name keeps Name in step with the file the record came
                    // from, which is the file SaveWaterCalibrationInfo will overwrite.
                    if (pDataInfo != null) pDataInfo.Name = sName;
                    return pDataInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read water calibration data.", MessageCategory.Error, null);
                return null;
            }
        }
        /// <summary>
        /// Passing true means a delete can create an empty WaterCalibrationData folder even when
        /// there is nothing to delete. Errors from File.Delete are ignored.
        /// </summary>
        public void DeleteWaterCalibration(string sName)
        {
            string projName = GetWaterCalibrationDataPath(true);
            string jsonFilePath = Path.Combine(projName, sName + ".json");
            if (!File.Exists(jsonFilePath))
            {
                return;
            }

            try
            {
                File.Delete(jsonFilePath);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Writes &lt;WaterCalibrationData&gt;/&lt;Name&gt;.json, creating the folder on first
        /// save. Saving a record whose Name matches another replaces that file.
        /// </summary>
        public bool SaveWaterCalibrationInfo(CyneTra.Core.Calibration.WaterCalibrationInfo pDataInfo)
        {
            if (pDataInfo == null) return false;
            try
            {
                string dataPath = GetWaterCalibrationDataPath(true);
                string fileName = Path.Combine(dataPath, pDataInfo.Name + ".json");
                string json = JsonConvert.SerializeObject(pDataInfo, Formatting.None);
                File.WriteAllText(fileName, json);

                return true;

            }
            catch (Exception ex)

            {
                ServiceModule.ShowMsg("Could not save Water Calibration data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }
        #endregion

        #region Fire Flow Test Data

        /// <summary>
        /// Fire flow test records live in &lt;asset data&gt;/FireflowTestData. This is kept apart
        /// from the FireflowZoneData folder used by the fire flow zone methods further down.
        /// </summary>
        public string GetFireflowTestDataPath(bool bAutoCreate = true)
        {
            string assetDataPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(assetDataPath)) return "";
            string calFilesPath = Path.Combine(assetDataPath, "FireflowTestData");
            if (!Directory.Exists(calFilesPath))
            {
                if (bAutoCreate) Directory.CreateDirectory(calFilesPath);
            }
            return calFilesPath;
        }
        /// <summary>
        /// Returns null with no project, an empty list when the folder is absent, and otherwise
        /// distinct, case-insensitive file names without ".json".
        /// </summary>
        public List<string> GetFireflowTestFiles()
        {
            try
            {
                if (ProjectService.GetInstance() == null) return null;
                List<string> pDataList = new List<string>();

                // Passing false keeps a plain listing from creating the test folder; the
                // Directory.Exists check below covers the folder not being there.
                string calPath = GetFireflowTestDataPath(false);
                if (!Directory.Exists(calPath)) return pDataList;
                var jsonFiles = Directory.GetFiles(calPath, "*.json");
                foreach (string file in jsonFiles)
                {
                    string sName = Path.GetFileNameWithoutExtension(file);
                    if (string.IsNullOrEmpty(sName))
                    {
                        continue;
                    }
                    if (pDataList.Any(p => p.ToUpper() == sName.ToUpper()))
                    {
                        continue;
                    }
                    pDataList.Add(sName);
                }

                return pDataList;
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read fire flow test calibration files.", MessageCategory.Error, null);
                return null;
            }
        }
        /// <summary>
        /// A missing test file returns null silently. A file that cannot be parsed shows an error
        /// and also returns null.
        /// </summary>
        public CyneTra.Core.Calibration.FireflowTestCalInfo GetFireflowTestInfo(string sName)
        {
            string projName = GetFireflowTestDataPath(false);
            string jsonFilePath = Path.Combine(projName, sName + ".json");
            if (!File.Exists(jsonFilePath))
            {
                return null;
            }

            try
            {
                using (StreamReader reader = new StreamReader(jsonFilePath))
                {
                    string jsonString = reader.ReadToEnd();
                    var pDataInfo = JsonConvert.DeserializeObject<CyneTra.Core.Calibration.FireflowTestCalInfo>(jsonString);
                    // The record takes its Name from the file name, so the Name stored inside the
                    // JSON is ignored on load.
                    if (pDataInfo != null) pDataInfo.Name = sName;
                    return pDataInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read fire flow test calibration data.", MessageCategory.Error, null);
                return null;
            }
        }
        /// <summary>
        /// Deleting with bAutoCreate true can create the FireflowTestData folder. A missing file or
        /// a failed delete produces no message.
        /// </summary>
        public void DeleteFireflowTest(string sName)
        {
            string projName = GetFireflowTestDataPath(true);
            string jsonFilePath = Path.Combine(projName, sName + ".json");
            if (!File.Exists(jsonFilePath))
            {
                return;
            }

            try
            {
                File.Delete(jsonFilePath);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// A null record returns false without any message. Other failures show the exception text
        /// and return false.
        /// </summary>
        public bool SaveFireflowTestCalInfo(CyneTra.Core.Calibration.FireflowTestCalInfo pDataInfo)
        {
            if (pDataInfo == null) return false;
            try
            {
                string dataPath = GetFireflowTestDataPath(true);
                string fileName = Path.Combine(dataPath, pDataInfo.Name + ".json");
                string json = JsonConvert.SerializeObject(pDataInfo, Formatting.None);
                File.WriteAllText(fileName, json);

                return true;

            }
            catch (Exception ex)

            {
                ServiceModule.ShowMsg("Could not save Fireflow Test Calibration data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }

        #endregion

        #region Fire Flow Zone Data

        /// <summary>
        /// Data path for fire flow zone data
        /// </summary>
        /// <param name="bAutoCreate"></param>
        /// <returns></returns>
        public string GetFireflowDataPath(bool bAutoCreate = true)
        {
            // Fire flow zone records are stored as <asset data>/FireflowZoneData/<name>.json, one
            // file per scenario.
            string assetDataPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(assetDataPath)) return "";
            string udfFilesPath = Path.Combine(assetDataPath, "FireflowZoneData");
            if (!Directory.Exists(udfFilesPath))
            {
                if (bAutoCreate) Directory.CreateDirectory(udfFilesPath);
            }
            return udfFilesPath;
        }
        /// <summary>
        /// Uses the same listing rules as the calibration lists: null with no project instance,
        /// empty when the folder is absent, and duplicates differing only in case collapsed to the
        /// first one found.
        /// </summary>
        public List<string> GetFireflowFiles()
        {
            try
            {
                if (ProjectService.GetInstance() == null) return null;
                List<string> pDataList = new List<string>();

                string udfFilesPath = GetFireflowDataPath(false);
                if (!Directory.Exists(udfFilesPath)) return pDataList;
                var jsonFiles = Directory.GetFiles(udfFilesPath, "*.json");
                foreach (string file in jsonFiles)
                {
                    string sName = Path.GetFileNameWithoutExtension(file);
                    if (string.IsNullOrEmpty(sName))
                    {
                        continue;
                    }
                    if (pDataList.Any(p => p.ToUpper() == sName.ToUpper()))
                    {
                        continue;
                    }
                    pDataList.Add(sName);
                }

                return pDataList;
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read fire flow scenario files.", MessageCategory.Error, null);
                return null;
            }
        }
        /// <summary>
        /// The folder is looked up without creating it. A missing file is not treated as an error
        /// and returns null.
        /// </summary>
        public FireflowZoneInfo GetFireflowZoneInfo(string sName)
        {
            string dataPath = GetFireflowDataPath(false);
            string fileName = Path.Combine(dataPath, sName + ".json");
            if (!File.Exists(fileName))
            {
                return null;
            }

            try
            {
                using (StreamReader reader = new StreamReader(fileName))
                {
                    string jsonString = reader.ReadToEnd();
                    var pDataInfo = JsonConvert.DeserializeObject<FireflowZoneInfo>(jsonString);
                    // The scenario is named after its file, so listing, loading and saving all
                    // agree on one name.
                    if (pDataInfo != null) pDataInfo.Name = sName;
                    return pDataInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read fire flow scenario data.", MessageCategory.Error, null);
                return null;
            }
        }
        /// <summary>
        /// The folder may be created as a side effect, and delete errors are silently swallowed.
        /// </summary>
        public void DeleteFireflowZone(string sName)
        {
            string dataPath = GetFireflowDataPath(true);
            string fileName = Path.Combine(dataPath, sName + ".json");
            if (!File.Exists(fileName))
            {
                return;
            }

            try
            {
                File.Delete(fileName);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Name selects the target file, so renaming a scenario in memory and saving it writes a
        /// new file and leaves the old one in place.
        /// </summary>
        public bool SaveFireflowZoneInfo(FireflowZoneInfo pDataInfo)
        {
            if (pDataInfo == null) return false;
            try
            {
                string dataPath = GetFireflowDataPath(true);
                string fileName = Path.Combine(dataPath, pDataInfo.Name + ".json");
                string json = JsonConvert.SerializeObject(pDataInfo, Formatting.None);
                File.WriteAllText(fileName, json);

                return true;

            }
            catch (Exception ex)

            {
                ServiceModule.ShowMsg("Could not save fire flow scenario data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }

        #endregion

        #region UDF Asset Model

        /// <summary>
        /// UDFData full path
        /// </summary>
        /// <param name="bAutoCreate"></param>
        /// <returns></returns>
        public string GetUDFDataPath(bool bAutoCreate = true)
        {
            // UDFData is the root that holds the zone folders, the Images folder and
            // UDFAssetModel.json.
            string assetDataPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(assetDataPath)) return "";
            string udfFilesPath = Path.Combine(assetDataPath, "UDFData");
            if (!Directory.Exists(udfFilesPath))
            {
                if (bAutoCreate) Directory.CreateDirectory(udfFilesPath);
            }
            return udfFilesPath;
        }
        /// <summary>
        /// UDF Image directory path
        /// </summary>
        /// <param name="bAutoCreate"></param>
        /// <returns></returns>
        public string GetUDFImagePath(bool bAutoCreate = true)
        {
            // Builds UDFData first and then Images inside it, so with bAutoCreate true both levels
            // exist afterwards. With false the Images path is returned whether or not either
            // folder exists.
            string assetDataPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(assetDataPath)) return "";
            string udfFilesPath = Path.Combine(assetDataPath, "UDFData");
            if (!Directory.Exists(udfFilesPath))
            {
                if (bAutoCreate) Directory.CreateDirectory(udfFilesPath);
            }
            udfFilesPath = Path.Combine(udfFilesPath, "Images");
            if (!Directory.Exists(udfFilesPath))
            {
                if (bAutoCreate) Directory.CreateDirectory(udfFilesPath);
            }
            return udfFilesPath;
        }

        /// <summary>
        /// Get the list of UDF Zone names
        /// </summary>
        /// <returns></returns>
        public List<string> GetUDFFolders()
        {
            // Passes false so that listing zones never asks for UDFData to be created; a missing
            // root yields an empty list from the overload.
            return GetUDFFolders(GetUDFDataPath(false));
        }

        /// <summary>
        /// Get the list of UDF Zone names given the UDF data path
        /// </summary>
        /// <param name="udfDataPath"></param>
        /// <returns></returns>
        public List<string> GetUDFFolders(string udfDataPath)
        {
            try
            {
                List<string> pDataList = new List<string>();
                if (!Directory.Exists(udfDataPath)) return pDataList;
                // Zones are directories, not files: each subfolder name is a zone name, so
                // UDFAssetModel.json and other loose files in UDFData are never listed.
                var subFolders = Directory.GetDirectories(udfDataPath);
                foreach (string folder in subFolders)
                {
                    string sName = Path.GetFileName(folder);
                    if (string.IsNullOrEmpty(sName))
                    {
                        continue;
                    }
                    // The Images folder from GetUDFImagePath shares the UDFData root and is
                    // skipped case-insensitively, so a zone named Images would never be listed.
                    if(sName.ToUpper() == "IMAGES")
                    {
                        continue;
                    }
                    // Duplicate folder names that differ only in case collapse to the first one
                    // returned.
                    if (pDataList.Any(p => p.ToUpper() == sName.ToUpper()))
                    {
                        continue;
                    }
                    pDataList.Add(sName);
                }

                return pDataList;
            }
            catch (Exception)
            {
                // Unlike the empty list for a missing root, an error while enumerating returns
                // null after showing a message.
                ServiceModule.ShowMsg("Could not read UDF Zone files.", MessageCategory.Error, null);
                return null;
            }
        }

        /// <summary>
        /// Creates an empty UDFOptions on the shared AssetRegInfo object when none exists, so every
        /// caller gets and edits the same instance. Nothing here saves it to disk. The method
        /// returns null only when AssetRegInfo itself is null.
        /// </summary>
        public UDFOptions GetUDFOptions()
        {
            var assetRegInfo = AssetRegInfo;
            if (assetRegInfo == null) return null;
            if (assetRegInfo.UDFOptions == null) assetRegInfo.UDFOptions = new UDFOptions();
            return assetRegInfo.UDFOptions;
        }

        /// <summary>
        /// There are three outcomes. It returns null when the UDFData folder is missing, a new
        /// empty model when the folder exists but has no UDFAssetModel.json, and otherwise the
        /// deserialized model. A read or parse error also returns null after a message, so null
        /// does not mean only "no folder".
        /// </summary>
        public UDFAssetModelInfo GetUDFAssetModelInfo()
        {
            string udfPath = GetUDFDataPath(false);
            if (!Directory.Exists(udfPath))
            {
                return null;
            }
            string fileName = Path.Combine(udfPath, "UDFAssetModel.json");
            if (!File.Exists(fileName))
            {
                return new UDFAssetModelInfo();
            }

            try
            {
                using (StreamReader reader = new StreamReader(fileName))
                {
                    string jsonString = reader.ReadToEnd();
                    // Unlike the named records, no Name is assigned, since the model always uses
                    // the fixed file name UDFAssetModel.json. A file holding the JSON literal null
                    // returns null here.
                    return JsonConvert.DeserializeObject<UDFAssetModelInfo>(jsonString);
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read UDF model data.", MessageCategory.Error, null);
                return null;
            }
        }

        public bool SaveUDFAssetModelInfo(UDFAssetModelInfo pModelInfo)
        {
            try
            {
                string dataPath = GetUDFDataPath(true);
                // If GetUDFDataPath returned an empty string, CreateDirectory throws on the empty
                // path. The save then reports failure instead of writing into the working
                // directory.
                if (!Directory.Exists(dataPath))
                {
                    Directory.CreateDirectory(dataPath);
                }
                string fileName = Path.Combine(dataPath, "UDFAssetModel.json");
                // A null model is not rejected: it serializes to the JSON literal null, which
                // GetUDFAssetModelInfo reads back as null.
                string json = JsonConvert.SerializeObject(pModelInfo, Formatting.None);
                File.WriteAllText(fileName, json);

                return true;

            }
            catch (Exception ex)

            {
                ServiceModule.ShowMsg("Could not save UDF model data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }

        #endregion

        #region UDF Zone Data

        /// <summary>
        /// Get the UDF Zone Information given the name
        /// </summary>
        /// <param name="sName"></param>
        /// <returns></returns>
        public UDFZoneInfo GetUDFZoneInfo(string sName)
        {
            // Zone lookups default to the project's UDFData folder without creating it. The
            // overload that takes a path can read zones from any UDF data root.
            return GetUDFZoneInfo(GetUDFDataPath(false), sName);
        }

        /// <summary>
        /// Get the UDF Zone Information given the name and the UDF data path
        /// </summary>
        /// <param name="udfDataPath"></param>
        /// <param name="sName"></param>
        /// <returns></returns>
        public UDFZoneInfo GetUDFZoneInfo(string udfDataPath, string sName)
        {
            // For example, root ".../UDFData" and zone "North" read
            // ".../UDFData/North/Settings.zone". A missing zone folder means the zone does not
            // exist and returns null.
            string dataPath = Path.Combine(udfDataPath, sName);
            if (!Directory.Exists(dataPath))
            {
                return null;
            }
            string fileName = Path.Combine(dataPath, "Settings.zone");
            // A zone folder with no settings file still counts as a zone. A new UDFZoneInfo
            // carrying only the name is returned, so this method and GetUDFFolders agree on which
            // zones exist.
            if (!File.Exists(fileName))
            {
                var zInfo = new UDFZoneInfo();
                zInfo.Name = sName;
                return zInfo;
            }

            try
            {
                using (StreamReader reader = new StreamReader(fileName))
                {
                    string jsonString = reader.ReadToEnd();
                    var pDataInfo = JsonConvert.DeserializeObject<UDFZoneInfo>(jsonString);
                    // The folder name becomes Name, and ResizeParameters runs on every loaded
                    // sequence before the zone is returned. A null entry in Sequences would throw
                    // here and be reported as a read failure.
                    if (pDataInfo != null)
                    {
                        pDataInfo.Name = sName;
                        if (pDataInfo.Sequences != null)
                        {
                            foreach (var seqInfo in pDataInfo.Sequences)
                            {
                                seqInfo.ResizeParameters();
                            }
                        }
                    }
                    return pDataInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read UDF Zone data.", MessageCategory.Error, null);
                return null;
            }
        }

        /// <summary>
        /// Delete the UDF Zone folder and include the Zone Setting file and the seqence results folder
        /// </summary>
        /// <param name="sName"></param>
        public void DeleteUDFZone(string sName)
        {
            // A missing folder is a silent no-op. A recursive delete that fails part-way is
            // swallowed, which can leave some zone files behind with no message. Passing true can
            // create UDFData itself.
            string dataPath = GetUDFDataPath(true);
            dataPath = Path.Combine(dataPath, sName);
            if (!Directory.Exists(dataPath))
            {
                return;
            }

            try
            {
                Directory.Delete(dataPath, true);
            }
            catch (Exception)
            {
            }
        }
        /// <summary>
        /// Save the given UDF Zone setting to db
        /// </summary>
        /// <param name="pUDFZoneInfo"></param>
        /// <returns></returns>
        public bool SaveUDFZoneInfoToDB(UDFZoneInfo pUDFZoneInfo)
        {
            // Writes the zone settings as compact JSON to <UDFData>/<zone Name>/Settings.zone,
            // creating the zone folder on first save. A null zone or a null Name throws inside the
            // try and is reported as a failed save.
            try
            {
                string dataPath = GetUDFDataPath(true);
                dataPath = Path.Combine(dataPath, pUDFZoneInfo.Name);
                if (!Directory.Exists(dataPath))
                {
                    Directory.CreateDirectory(dataPath);
                }
                string fileName = Path.Combine(dataPath, "Settings.zone");
                string json = JsonConvert.SerializeObject(pUDFZoneInfo, Formatting.None);
                File.WriteAllText(fileName, json);

                return true;

            }
            catch (Exception ex)

            {
                ServiceModule.ShowMsg("Could not UDF Zone data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }
        /// <summary>
        /// Get the UDF Sequence results given the UDF Zone Name and Sequence Name
        /// </summary>
        /// <param name="sZone"></param>
        /// <param name="sName"></param>
        /// <returns></returns>
        public UDFSequenceResult GetUDFSequenceResult(string sZone, string sName)
        {
            // Uses the project's UDFData root, looked up without creating it.
            return GetUDFSequenceResult(GetUDFDataPath(false), sZone, sName);
        }

        /// <summary>
        /// Get the UDF Sequence results given the UDF data path, the UDF Zone Name and Sequence Name
        /// </summary>
        /// <param name="udfDataPath"></param>
        /// <param name="sZone"></param>
        /// <param name="sName"></param>
        /// <returns></returns>
        public UDFSequenceResult GetUDFSequenceResult(string udfDataPath, string sZone, string sName)
        {
            // Result files are <UDFData>/<zone>/<sequence name>.json, the same path
            // SaveUDFSeqResultToDB writes. A missing folder or file returns null with no message.
            string dataPath = Path.Combine(udfDataPath, sZone);
            if (!Directory.Exists(dataPath))
            {
                return null;
            }
            string fileName = Path.Combine(dataPath, sName + ".json");
            if (!File.Exists(fileName))
            {
                return null;
            }

            try
            {
                using (StreamReader reader = new StreamReader(fileName))
                {
                    string jsonString = reader.ReadToEnd();
                    // No Name is set on the result; it is identified only by the zone and sequence
                    // it was read for.
                    return JsonConvert.DeserializeObject<UDFSequenceResult>(jsonString);
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read UDF Sequence data.", MessageCategory.Error, null);
                return null;
            }
        }
        /// <summary>
        /// Get the result json files under the given UDF Zone folder
        /// </summary>
        /// <param name="sZone"></param>
        /// <returns></returns>
        public string[] GetUDFSeqResultFiles(string sZone)
        {
            try
            {
                // Passing true can create UDFData but never the zone folder, and a missing zone
                // returns null rather than an empty array. Full paths are returned, not bare
                // names, and the "*.json" pattern leaves Settings.zone out.
                string dataPath = GetUDFDataPath(true);
                dataPath = Path.Combine(dataPath, sZone);
                if (!Directory.Exists(dataPath))
                {
                    return null;
                }

                return Directory.GetFiles(dataPath, "*.json");
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read UDF sequence files.", MessageCategory.Error, null);
                return null;
            }
        }
        /// <summary>
        /// Add the seqence results to UDF seq info
        /// </summary>
        /// <param name="sZone"></param>
        /// <param name="pUDFSeqInfo"></param>
        /// <returns></returns>
        public bool GetUDFSequenceResult(string sZone, UDFSequenceInfo pUDFSeqInfo)
        {
            // Returns true whenever a sequence is given, even when no result file exists and
            // SeqResults is set to null. Callers must check SeqResults rather than the return
            // value. Any results already held in memory are replaced.
            if (pUDFSeqInfo == null) return false;
            pUDFSeqInfo.SeqResults = GetUDFSequenceResult(sZone, pUDFSeqInfo.Name);
            return true;
        }
        /// <summary>
        /// Save the UDF Sequence results to db
        /// </summary>
        /// <param name="sZone"></param>
        /// <param name="pUDFSeqInfo"></param>
        /// <returns></returns>
        public bool SaveUDFSeqResultToDB(string sZone, UDFSequenceInfo pUDFSeqInfo)
        {
            // Only SeqResults is written, not the sequence settings, to <UDFData>/<zone>/<sequence
            // Name>.json, matching the read path. A null SeqResults writes the JSON literal null,
            // which reads back as null. A null sequence throws inside the try and is reported as a
            // failure.
            try
            {
                string dataPath = GetUDFDataPath(true);
                dataPath = Path.Combine(dataPath, sZone);
                if (!Directory.Exists(dataPath))
                {
                    Directory.CreateDirectory(dataPath);
                }
                string fileName = Path.Combine(dataPath, pUDFSeqInfo.Name + ".json");
                string json = JsonConvert.SerializeObject(pUDFSeqInfo.SeqResults, Formatting.None);
                File.WriteAllText(fileName, json);

                return true;

            }
            catch (Exception ex)

            {
                ServiceModule.ShowMsg("Could not save UDF Sequence output data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }
        #endregion

        #region Surge Data
        /// <summary>
        /// Get the SurgeData directory path
        /// </summary>
        /// <param name="bAutoCreate"></param>
        /// <returns></returns>
        public string GetSurgeDataPath(bool bAutoCreate = true)
        {
            // Surge models are stored as <asset data>/SurgeData/<name>.json; the same folder also
            // holds the PumpFiles subfolder.
            string assetDataPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(assetDataPath)) return "";
            string surgeFilesPath = Path.Combine(assetDataPath, "SurgeData");
            if (!Directory.Exists(surgeFilesPath))
            {
                if (bAutoCreate) Directory.CreateDirectory(surgeFilesPath);
            }
            return surgeFilesPath;
        }

        /// <summary>
        /// Get the PumpFileData directory path
        /// </summary>
        /// <param name="bAutoCreate"></param>
        /// <returns></returns>
        public string GetSurgePumpFileDataPath(bool bAutoCreate = true)
        {
            // PumpFiles is nested in SurgeData, so it can only be created through the surge path,
            // and bAutoCreate false leaves both levels untouched.
            string surgeFilesPath = GetSurgeDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(surgeFilesPath)) return "";
            surgeFilesPath = Path.Combine(surgeFilesPath, "PumpFiles");
            if (!Directory.Exists(surgeFilesPath))
            {
                if (bAutoCreate) Directory.CreateDirectory(surgeFilesPath);
            }
            return surgeFilesPath;
        }
        /// <summary>
        /// Lists surge model names from SurgeData; the search is top level only, so files inside
        /// PumpFiles are never listed as surge models.
        /// </summary>
        public List<string> GetSurgeFiles()
        {
            try
            {
                if (ProjectService.GetInstance() == null) return null;
                List<string> pDataList = new List<string>();

                string surgeFilesPath = GetSurgeDataPath(false);
                if (!Directory.Exists(surgeFilesPath)) return pDataList;
                var jsonFiles = Directory.GetFiles(surgeFilesPath, "*.json");
                foreach (string file in jsonFiles)
                {
                    string sName = Path.GetFileNameWithoutExtension(file);
                    if (string.IsNullOrEmpty(sName))
                    {
                        continue;
                    }
                    if (pDataList.Any(p => p.ToUpper() == sName.ToUpper()))
                    {
                        continue;
                    }
                    pDataList.Add(sName);
                }

                return pDataList;
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read Surge model files.", MessageCategory.Error, null);
                return null;
            }
        }

        /// <summary>
        /// Get the PumpFile name list
        /// </summary>
        /// <returns></returns>
        public List<string> GetSurgePumpFiles()
        {
            try
            {
                if (ProjectService.GetInstance() == null) return null;
                List<string> pDataList = new List<string>();

                string surgeFilesPath = GetSurgePumpFileDataPath(false);
                if (!Directory.Exists(surgeFilesPath)) return pDataList;
                // Pump files are ".txt" files. Their names are returned without the extension and
                // de-duplicated case-insensitively, the same way as the JSON lists.
                var jsonFiles = Directory.GetFiles(surgeFilesPath, "*.txt");
                foreach (string file in jsonFiles)
                {
                    string sName = Path.GetFileNameWithoutExtension(file);
                    if (string.IsNullOrEmpty(sName))
                    {
                        continue;
                    }
                    if (pDataList.Any(p => p.ToUpper() == sName.ToUpper()))
                    {
                        continue;
                    }
                    pDataList.Add(sName);
                }

                return pDataList;
            }
            catch (Exception)
            {
                // Shows the same text as the surge model list on failure, then returns null.
                ServiceModule.ShowMsg("Could not read Surge model files.", MessageCategory.Error, null);
                return null;
            }
        }
        /// <summary>
        /// Get the Surge model info given the name
        /// </summary>
        /// <param name="sName"></param>
        /// <returns></returns>
        public CyneTra.Core.Water.Surge.SurgeModelInfo GetSurgeModelInfo(string sName)
        {
            // Looks up the file without creating SurgeData. A missing model returns null quietly,
            // while a parse or read error shows a message.
            string projName = GetSurgeDataPath(false);
            string jsonFilePath = Path.Combine(projName, sName + ".json");
            if (!File.Exists(jsonFilePath))
            {
                return null;
            }

            try
            {
                using (StreamReader reader = new StreamReader(jsonFilePath))
                {
                    string jsonString = reader.ReadToEnd();
                    var pDataInfo = JsonConvert.DeserializeObject<CyneTra.Core.Water.Surge.SurgeModelInfo>(jsonString);
                    // The model is named after its file, overriding any Name stored inside the
                    // JSON.
                    if (pDataInfo != null) pDataInfo.Name = sName;
                    return pDataInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read Surge model data.", MessageCategory.Error, null);
                return null;
            }
        }
        /// <summary>
        /// Save the surge model to db
        /// </summary>
        /// <param name="pModelInfo"></param>
        /// <returns></returns>
        public bool SaveSurgeModelInfoToDB(CyneTra.Core.Water.Surge.SurgeModelInfo pModelInfo)
        {
            // There is no null check here: a null model throws at pModelInfo.Name inside the try
            // and is reported as a failed save. SerializeObject without a Formatting argument also
            // writes compact JSON, so these files match the other save methods.
            try
            {
                string projName = GetSurgeDataPath(true);
                string jsonFilePath = Path.Combine(projName, pModelInfo.Name + ".json");
                string json = JsonConvert.SerializeObject(pModelInfo);
                File.WriteAllText(jsonFilePath, json);
                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save Surge model data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }
        /// <summary>
        /// Delete the surge model
        /// </summary>
        /// <param name="sName"></param>
        public void DeleteSurge(string sName)
        {
            // May create SurgeData as a side effect. Only the model's JSON file is removed; pump
            // files are left alone, and delete errors are ignored.
            string projName = GetSurgeDataPath(true);
            string jsonFilePath = Path.Combine(projName, sName + ".json");
            if (!File.Exists(jsonFilePath))
            {
                return;
            }

            try
            {
                File.Delete(jsonFilePath);
            }
            catch (Exception)
            {
            }

        }
        #endregion

        #region Live Data

        /// <summary>
        /// Live model records are stored as &lt;asset data&gt;/ATLiveData/&lt;name&gt;.json.
        /// </summary>
        public string GetLiveDataPath(bool bAutoCreate = true)
        {
            string assetDataPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(assetDataPath)) return "";
            string dataFilesPath = Path.Combine(assetDataPath, "ATLiveData");
            if (!Directory.Exists(dataFilesPath))
            {
                if (bAutoCreate) Directory.CreateDirectory(dataFilesPath);
            }
            return dataFilesPath;
        }
        /// <summary>
        /// Same listing rules as the other categories: null with no project, empty when the folder
        /// is absent, and names compared case-insensitively.
        /// </summary>
        public List<string> GetLiveFiles()
        {
            try
            {
                if (ProjectService.GetInstance() == null) return null;
                List<string> pDataList = new List<string>();

                string dataFilesPath = GetLiveDataPath(false);
                if (!Directory.Exists(dataFilesPath)) return pDataList;
                var jsonFiles = Directory.GetFiles(dataFilesPath, "*.json");
                foreach (string file in jsonFiles)
                {
                    string sName = Path.GetFileNameWithoutExtension(file);
                    if (string.IsNullOrEmpty(sName))
                    {
                        continue;
                    }
                    if (pDataList.Any(p => p.ToUpper() == sName.ToUpper()))
                    {
                        continue;
                    }
                    pDataList.Add(sName);
                }

                return pDataList;
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read ATLive model files.", MessageCategory.Error, null);
                return null;
            }
        }
        /// <summary>
        /// Get the Live model info given the name
        /// </summary>
        /// <param name="sName"></param>
        /// <returns></returns>
        public CyneTra.Core.Calibration.LiveModelInfo GetLiveModelInfo(string sName)
        {
            // Read-only lookup: the folder is not requested, a missing file gives null without a
            // message, and a corrupt file gives null with one.
            string projName = GetLiveDataPath(false);
            string jsonFilePath = Path.Combine(projName, sName + ".json");
            if (!File.Exists(jsonFilePath))
            {
                return null;
            }

            try
            {
                using (StreamReader reader = new StreamReader(jsonFilePath))
                {
                    string jsonString = reader.ReadToEnd();
                    var pDataInfo = JsonConvert.DeserializeObject<CyneTra.Core.Calibration.LiveModelInfo>(jsonString);
                    // The file name wins over any Name inside the JSON, keeping loads and saves
                    // aimed at one file.
                    if (pDataInfo != null) pDataInfo.Name = sName;
                    return pDataInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read ATLive model data.", MessageCategory.Error, null);
                return null;
            }
        }
        /// <summary>
        /// Save the Live model to json file
        /// </summary>
        /// <param name="pModelInfo"></param>
        /// <returns></returns>
        public bool SaveLiveModelInfoToDB(CyneTra.Core.Calibration.LiveModelInfo pModelInfo)
        {
            // Overwrites <ATLiveData>/<Name>.json. As with the surge save, a null model or a null
            // Name fails inside the try and returns false after a message.
            try
            {
                string projName = GetLiveDataPath(true);
                string jsonFilePath = Path.Combine(projName, pModelInfo.Name + ".json");
                string json = JsonConvert.SerializeObject(pModelInfo);
                File.WriteAllText(jsonFilePath, json);
                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save ATLive model data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }
        /// <summary>
        /// Delete the Live model
        /// </summary>
        /// <param name="sName"></param>
        public void DeleteLive(string sName)
        {
            // Deleting can create ATLiveData. A missing file or a failed delete is silently
            // ignored.
            string projName = GetLiveDataPath(true);
            string jsonFilePath = Path.Combine(projName, sName + ".json");
            if (!File.Exists(jsonFilePath))
            {
                return;
            }

            try
            {
                File.Delete(jsonFilePath);
            }
            catch (Exception)
            {
            }

        }
        #endregion
    }
}
