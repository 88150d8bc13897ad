/*
 * Stores an asset project's saved artefacts as JSON files under the folder from GetAssetDataPath:
 * queries, query sets, graphs, selections, reports, maps, workspaces, symbology, alternative sets,
 * COF/LOF settings, risk summaries and LCCA rehab plans. Risk results go to the database instead.
 * Most readers work the same way: locate the folder, return an empty list or null when the folder
 * or file is missing, and otherwise read the whole file and deserialize it with Newtonsoft.Json.
 * Writers serialize the whole collection and overwrite the file, so callers load the full list,
 * change it and save it back. Most failures are caught, shown through ServiceModule.ShowMsg, and
 * returned as false or null.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.EntityFrameworkCore;
using Newtonsoft.Json;
using Microsoft.EntityFrameworkCore;
using CyneTra.Core.Risk;
using CyneTra.Core.Rehab;
using CyneTra.Core.Calibration;
using CyneTra.Core.Common;

namespace CyneTra.Application
{
    public partial class AssetService : BaseService, IAssetService
    {
        /// <summary>
        /// Writes the object as indented JSON to ScenarioPushChangesInfo.json in the asset data
        /// folder, replacing any earlier content. Nothing goes to a database. If serialization or
        /// the write throws, the method shows the exception text and returns false.
        /// </summary>
        public bool SaveScenarioPushInfoToDB(ScenarioPushInfo pDataInfo)
        {
            try
            {
                string strFile = GetAssetDataPath(true);
                // The separator is appended by hand, as in the other flat-file methods here, so
                // the path uses a Windows backslash rather than going through Path.Combine.
                strFile += "\\ScenarioPushChangesInfo.json";
                string content = JsonConvert.SerializeObject(pDataInfo, Newtonsoft.Json.Formatting.Indented);
                System.IO.File.WriteAllText(strFile, content);
                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save scenarion update information. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }

        #region Saved Query
        /// <summary>
        /// Matches names without regard to case by upper-casing both sides, so "flow check" finds a
        /// saved "Flow Check"; if two queries share a name, the first in file order wins. The
        /// result is null when the list could not be read, is empty, or has no match. A null sName,
        /// or a stored query whose Name is null, throws inside the lambda, and the catch turns that
        /// into null as well.
        /// </summary>
        public QueryInfo GetQueryInfo(string sName)
        {
            try
            {
                List<QueryInfo> pQueries = GetQueryInfos();
                if (pQueries == null || pQueries.Count < 1) return null;

                return pQueries.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads every saved query from SavedQueries.json. A missing folder or file gives an empty
        /// list, while a read or parse failure gives null, so callers can tell "nothing saved yet"
        /// from "could not read". The path is requested with false, the same flag value the
        /// symbology and workspace readers pass to their non-creating calls.
        /// </summary>
        public List<QueryInfo> GetQueryInfos()
        {
            try
            {
                string sPath = GetAssetDataPath(false);
                // A null or empty path also fails Directory.Exists, so it lands here and yields an
                // empty list rather than an exception.
                if (!Directory.Exists(sPath)) return new List<QueryInfo>();

                string sFile = sPath + "\\" + "SavedQueries.json";
                if (!File.Exists(sFile))
                {
                    return new List<QueryInfo>();
                }

                using (StreamReader pFileStream = new StreamReader(sFile))
                {
                    string line = pFileStream.ReadToEnd();
                    // A file that holds the JSON literal null deserializes to null, which goes
                    // back to the caller unchanged.
                    return JsonConvert.DeserializeObject<List<QueryInfo>>(line);
                }
            }
            catch (System.Exception ex)
            {
                // Unlike the save methods, this message leaves out ex.Message.
                ServiceModule.ShowMsg("Could not read save queries.", MessageCategory.Error);
                return null;
            }
        }
        /// <summary>
        /// Filters the full list by AssetType. A failed read passes through as null, while no
        /// matching queries gives an empty list. There is no try block here because GetQueryInfos
        /// already catches its own errors.
        /// </summary>
        public List<QueryInfo> GetQueryInfos(int nAssetType)
        {
            List<QueryInfo> pQueries = GetQueryInfos();
            if (pQueries == null) return null;

            return pQueries.Where(p => p.AssetType == nAssetType).ToList();
        }

        /// <summary>
        /// Overwrites SavedQueries.json with exactly the list passed in, so any query left out of
        /// the list is gone after the save. A null list is written as the JSON literal null, which
        /// GetQueryInfos later reads back as null.
        /// </summary>
        public bool SaveQueryInfoToDB(List<QueryInfo> pSavedQuries)
        {
            try
            {
                string strFile = GetAssetDataPath(true);
                strFile += "\\SavedQueries.json";
                string content = JsonConvert.SerializeObject(pSavedQuries, Newtonsoft.Json.Formatting.Indented);
                System.IO.File.WriteAllText(strFile, content);
                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save saved query data. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }
        #endregion

        #region Saved Query Set
        /// <summary>
        /// Same lookup as GetQueryInfo, but over the saved query sets: case-insensitive, first
        /// match wins, and null on any failure or when nothing matches.
        /// </summary>
        public QuerySetInfo GetQuerySetInfo(string sName)
        {
            try
            {
                List<QuerySetInfo> pQuerySets = GetQuerySetInfos();
                if (pQuerySets == null || pQuerySets.Count < 1) return null;

                return pQuerySets.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads SavedQuerySets.json using the same rules as GetQueryInfos: an empty list when the
        /// folder or file is missing, and null with a message when reading or parsing fails.
        /// </summary>
        public List<QuerySetInfo> GetQuerySetInfos()
        {
            try
            {
                string sPath = GetAssetDataPath(false);
                if (!Directory.Exists(sPath)) return new List<QuerySetInfo>();

                string sFile = sPath + "\\" + "SavedQuerySets.json";
                if (!File.Exists(sFile))
                {
                    return new List<QuerySetInfo>();
                }

                using (StreamReader pFileStream = new StreamReader(sFile))
                {
                    string line = pFileStream.ReadToEnd();
                    return JsonConvert.DeserializeObject<List<QuerySetInfo>>(line);
                }
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not read query sets.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Replaces the whole SavedQuerySets.json with the list given. The JSON is written without
        /// indentation, which makes no difference to the reader.
        /// </summary>
        public bool SaveQuerySetInfoToDB(List<QuerySetInfo> pSavedQuerySets)
        {
            try
            {
                string strFile = GetAssetDataPath(true);
                strFile += "\\SavedQuerySets.json";
                string content = JsonConvert.SerializeObject(pSavedQuerySets);
                System.IO.File.WriteAllText(strFile, content);
                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save saved query set data. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }
        #endregion

        #region Saved Graph
        /// <summary>
        /// Same case-insensitive, first-match lookup as GetQueryInfo, applied to saved graphs.
        /// </summary>
        public GraphInfo GetGraphInfo(string sName)
        {
            try
            {
                List<GraphInfo> pGraphes = GetGraphInfos();
                if (pGraphes == null || pGraphes.Count < 1) return null;

                return pGraphes.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Reads SavedGraphes.json using the same empty-list and null rules as GetQueryInfos.
        /// </summary>
        public List<GraphInfo> GetGraphInfos()
        {
            try
            {
                string sPath = GetAssetDataPath(false);
                if (!Directory.Exists(sPath)) return new List<GraphInfo>();

                string sFile = sPath + "\\" + "SavedGraphes.json";
                if (!File.Exists(sFile))
                {
                    return new List<GraphInfo>();
                }

                using (StreamReader pFileStream = new StreamReader(sFile))
                {
                    string line = pFileStream.ReadToEnd();
                    return JsonConvert.DeserializeObject<List<GraphInfo>>(line);
                }
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not read save graphes.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Replaces the whole SavedGraphes.json with the given list, in compact JSON.
        /// </summary>
        public bool SaveGraphInfoToDB(List<GraphInfo> pSavedGraphes)
        {
            try
            {
                string strFile = GetAssetDataPath(true);
                strFile += "\\SavedGraphes.json";
                string content = JsonConvert.SerializeObject(pSavedGraphes);
                System.IO.File.WriteAllText(strFile, content);
                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save saved graph data. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }
        #endregion

        #region Selections and Saved Reports
        /// <summary>
        /// Reads each path as one SavedItemInfo and names it after its file. For example,
        /// ...\Selection\Main Pipes.json gets Name "Main Pipes", whatever name was stored inside
        /// the JSON. Files that cannot be opened or parsed, or that hold JSON null, are skipped
        /// without a message, so the result can be shorter than pFiles. Null or empty input returns
        /// null, but if every file is skipped the result is an empty list.
        /// </summary>
        public List<SavedItemInfo> GetSavedItemInfos(string[] pFiles)
        {
            if (pFiles == null || pFiles.Length < 1) return null;

            List<SavedItemInfo> pLOFs = new List<SavedItemInfo>();
            foreach (string file in pFiles)
            {
                try
                {
                    using (StreamReader pFileStream = new StreamReader(file))
                    {
                        string line = pFileStream.ReadToEnd();
                        SavedItemInfo pInfo = JsonConvert.DeserializeObject<SavedItemInfo>(line);
                        if (pInfo == null)  continue;

                        pInfo.Name = Path.GetFileNameWithoutExtension(file);
                        pLOFs.Add(pInfo);
                    }
                }
                catch (System.Exception)
                {
                }
            }
            // Directory.GetFiles gives no order guarantee, so sorting by name here is what keeps
            // the list stable.
            return pLOFs.OrderBy(p => p.Name).ToList();
        }
        /// <summary>
        /// Returns the Selection subfolder of the asset data folder and creates it only when
        /// bAutoCreate is true. With false, the path comes back even if the folder does not exist,
        /// so callers must check. An empty string is returned when the asset data path is null or
        /// empty.
        /// </summary>
        public string GetSavedSelectionPath(bool bAutoCreate = true)
        {
            string path = GetAssetDataPath(bAutoCreate);
            if (String.IsNullOrEmpty(path)) return "";

            string savedPath = Path.Combine(path, "Selection");
            if (!Directory.Exists(savedPath))
            {
                if (bAutoCreate) Directory.CreateDirectory(savedPath);
            }
            return savedPath;
        }
        /// <summary>
        /// Lists the full paths of the saved selection JSON files, ready to pass to
        /// GetSavedItemInfos. The result is null when there is no project instance, no asset data
        /// folder, no Selection folder, or an error.
        /// </summary>
        public string[] GetSelectionFiles()
        {
            try
            {
                if (ProjectService.GetInstance() == null) return null;

                string sPath = GetAssetDataPath(false);
                if (!Directory.Exists(sPath)) return null;
                // This line runs only after the folder from GetAssetDataPath(false) has been
                // found. The Selection subfolder is not created here, so a missing one returns
                // null on the next line.
                sPath = GetAssetDataPath(true) + "\\" + "Selection" + "\\";
                if (!Directory.Exists(sPath)) return null;
                
                return Directory.GetFiles(sPath, "*.json"); ;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not read save selections.", MessageCategory.Error);
                return null;
            }
        }
        /// <summary>
        /// Same contract as GetSavedSelectionPath, for the SavedReportData subfolder.
        /// </summary>
        public string GetSavedReportPath(bool bAutoCreate = true)
        {
            string path = GetAssetDataPath(bAutoCreate);
            if (String.IsNullOrEmpty(path)) return "";

            string savedPath = Path.Combine(path, "SavedReportData");
            if (!Directory.Exists (savedPath))
            {
                if (bAutoCreate) Directory.CreateDirectory (savedPath);
            }
            return savedPath;
        }
        /// <summary>
        /// Lists the saved report JSON files, using the same null cases as GetSelectionFiles.
        /// </summary>
        public string[] GetSavedReportFiles()
        {
            try
            {
                if (ProjectService.GetInstance() == null) return null;

                string sPath = GetAssetDataPath(false);
                if (!Directory.Exists(sPath)) return null;
                sPath = GetAssetDataPath(true) + "\\" + "SavedReportData" + "\\";
                if (!Directory.Exists(sPath)) return null;

                return Directory.GetFiles(sPath, "*.json");
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not read saved reports.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Deletes a saved report's .json file and its .xml file of the same name, each on its own.
        /// Delete failures are swallowed, so a locked .json file does not stop the .xml deletion,
        /// and the caller gets no signal either way. Because the path is fetched with true, the
        /// SavedReportData folder may be created just to look inside it.
        /// </summary>
        public void DeleteSavedReport(string sName)
        {
            string path = GetSavedReportPath(true);

            string file = Path.Combine(path, sName + ".json");
            if (File.Exists(file))
            {
                try { File.Delete(file); }
                catch (Exception) { }
            }

            file = Path.Combine(path, sName + ".xml");
            if (File.Exists(file))
            {
                try { File.Delete(file); }
                catch (Exception) { }
            }
        }
        #endregion

        #region Saved Map
        /// <summary>
        /// Returns the SavedMapData folder, which also serves as the parent of the symbology
        /// folders from GetSavedSymbologyPath. The folder is created only when bAutoCreate is true,
        /// and an empty string is returned when there is no asset data path.
        /// </summary>
        public string GetSavedMapPath(bool bAutoCreate = true)
        {
            string path = GetAssetDataPath(bAutoCreate);
            if (String.IsNullOrEmpty(path)) return "";

            string savedPath = Path.Combine(path, "SavedMapData");
            if (!Directory.Exists(savedPath))
            {
                if (bAutoCreate) Directory.CreateDirectory(savedPath);
            }
            return savedPath;
        }

        /// <summary>
        /// Returns the SavedWorkspaceData folder. It is created only when bAutoCreate is true and
        /// it does not already exist. An empty string is returned when the asset data path is null
        /// or empty.
        /// </summary>
        public string GetSavedWorkspacePath(bool bAutoCreate = true)
        {
            string path = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(path)) return "";

            string saveddir = Path.Combine(path, "SavedWorkspaceData");
            if (!Directory.Exists(saveddir) & bAutoCreate) System.IO.Directory.CreateDirectory(saveddir);
            return saveddir;
        }

        /// <summary>
        /// Passes false, so listing workspaces never creates folders. The result is null when the
        /// folder is missing or the search throws.
        /// </summary>
        public string[] GetSavedWorkspaceFiles()
        {
            try
            {
                string sPath = GetSavedWorkspacePath(false);
                if (string.IsNullOrEmpty(sPath) || !System.IO.Directory.Exists(sPath)) return null;
                return System.IO.Directory.GetFiles(sPath, "*.json");

            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not read saved workspaces. " + ex.Message, MessageCategory.Error);
                return null;
            }


        }

        // write json in temp file, then replace the target file
        public bool SaveWorkspaceInfo(GraphWorkspaceInfo pDataInfo)
        {
            // A null workspace, or one with a blank name, is rejected before any file work,
            // because Name becomes the file name.
            if (pDataInfo == null || string.IsNullOrWhiteSpace(pDataInfo.Name)) return false;

            try
            {
                string dir = GetSavedWorkspacePath(true);
                // Name is used unchanged as the file name, so a name with characters that are not
                // allowed in file names makes the write throw, and the method returns false.
                string fp = System.IO.Path.Combine(dir, pDataInfo.Name + ".json");
                string tmp = fp + ".tmp";

                string content = JsonConvert.SerializeObject(pDataInfo, Newtonsoft.Json.Formatting.Indented);
                System.IO.File.WriteAllText(tmp, content);
                // The existing workspace file stays untouched until this move, so a failed write
                // leaves the last saved version readable. The temporary file ends in .tmp, which
                // keeps it out of the *.json search in GetSavedWorkspaceFiles.
                System.IO.File.Move(tmp, fp, true);
                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save workspace data. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }

        /// <summary>
        /// Unlike DeleteSavedReport and DeleteSavedMap, this passes false, so deleting never
        /// creates the folder, and a failure is reported instead of swallowed.
        /// </summary>
        public void DeleteSavedWorkspace(string sName)
        {
            string path = GetSavedWorkspacePath(false);
            if (string.IsNullOrEmpty(path)) return;

            string file = Path.Combine(path, sName + ".json");
            try { if (File.Exists(file)) File.Delete(file); }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not delete saved workspace. " + ex.Message, MessageCategory.Error);
            }
        }

        /// <summary>
        /// Lists the saved map JSON files, using the same checks and null cases as
        /// GetSelectionFiles.
        /// </summary>
        public string[] GetSavedMapFiles()
        {
            try
            {
                if (ProjectService.GetInstance() == null) return null;

                string sPath = GetAssetDataPath(false);
                if (!Directory.Exists(sPath)) return null;
                sPath = GetAssetDataPath(true) + "\\" + "SavedMapData" + "\\";
                if (!Directory.Exists(sPath)) return null;

                return Directory.GetFiles(sPath, "*.json");
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not read saved maps.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Removes only the map's .json file and ignores delete failures. The symbology subfolders
        /// under SavedMapData are not touched.
        /// </summary>
        public void DeleteSavedMap(string sName)
        {
            string path = GetSavedMapPath(true);

            string file = Path.Combine(path, sName + ".json");
            if (File.Exists(file))
            {
                try 
                { 
                    File.Delete(file); 
                }
                catch (Exception) 
                { 
                }
            }
        }
        #endregion

        #region Symbology
        /// <summary>
        /// Builds SavedMapData\&lt;type name&gt;, using the enum member name from ToString(). A
        /// SymbologyType value with no named member produces its number as the folder name.
        /// </summary>
        public string GetSavedSymbologyPath(SymbologyType nType, bool bAutoCreate = true)
        {
            string path = GetSavedMapPath(bAutoCreate);
            if (String.IsNullOrEmpty(path)) return "";

            string savedPath = Path.Combine(path, nType.ToString());
            if (!Directory.Exists(savedPath))
            {
                if (bAutoCreate) Directory.CreateDirectory(savedPath);
            }
            return savedPath;
        }

        /// <summary>
        /// Writes the symbology as indented JSON to &lt;Name&gt;.json inside the folder for its own
        /// SymbologyType, replacing any entry with the same name and type. A null pDataInfo throws
        /// on the first line, which the catch turns into false.
        /// </summary>
        public bool Save2DModelInfoToDB(SymbologyInfo pDataInfo)
        {
            try
            {
                string sPath = GetSavedSymbologyPath(pDataInfo.SymbologyType, true);
                string strFile = Path.Combine(sPath, pDataInfo.Name + ".json");
                string content = JsonConvert.SerializeObject(pDataInfo, Newtonsoft.Json.Formatting.Indented);
                System.IO.File.WriteAllText(strFile, content);

                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save symbology information. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }

        /// <summary>
        /// Loads &lt;sName&gt;.json from the folder for nType and sets Name to sName, as
        /// GetSavedItemInfos does, so the file name overrides any name stored in the file. Passing
        /// false means a lookup never creates folders, and a missing file simply returns null
        /// without a message.
        /// </summary>
        public SymbologyInfo GetSavedSymbologyInfo(SymbologyType nType, string sName)
        {
            try
            {
                string sPath = GetSavedSymbologyPath(nType, false);
                string sFile = Path.Combine(sPath, sName + ".json");
                if (!File.Exists(sFile))
                {
                    return null;
                }

                using (StreamReader pFileStream = new StreamReader(sFile))
                {
                    string line = pFileStream.ReadToEnd();
                    SymbologyInfo pReport = JsonConvert.DeserializeObject<SymbologyInfo>(line);
                    if (pReport != null) pReport.Name = sName;
                    return pReport;
                }
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not read the saved report.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Lists the symbology JSON files for one type. The result is null when there is no project
        /// instance, the folder is missing, or the search fails.
        /// </summary>
        public string[] GetSavedSymbologyFiles(SymbologyType nType)
        {
            try
            {
                if (ProjectService.GetInstance() == null) return null;

                string sPath = GetSavedSymbologyPath(nType, false);
                if (!Directory.Exists(sPath)) return null;

                return Directory.GetFiles(sPath, "*.json");
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not read saved symbology files.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Deletes both the .json file and the .lyrx companion with the same name, and ignores
        /// failures for each. Because the path is fetched with true, the folders may be created
        /// along the way.
        /// </summary>
        public void DeleteSavedSymbology(SymbologyType nType, string sName)
        {
            string path = GetSavedSymbologyPath(nType, true);

            string file = Path.Combine(path, sName + ".json");
            if (File.Exists(file))
            {
                try { File.Delete(file); }
                catch (Exception) { }
            }
            file = Path.Combine(path, sName + ".lyrx");
            if (File.Exists(file))
            {
                try { File.Delete(file); }
                catch (Exception) { }
            }
        }
        #endregion

        /// <summary>
        /// Builds AssetData\AlternativeSets\&lt;type name&gt;\&lt;sName&gt;.json and creates both
        /// folders if needed. It returns the path without checking whether the file exists. The
        /// folder name comes from WaterAlternativeType or SewerAlternativeType depending on
        /// AssetRegInfo.IsWater(), so the same nAlterType number can lead to different folders for
        /// water and sewer networks.
        /// </summary>
        public string GetAlternativeFile(int nAlterType, string sName)
        {
            string sPath = GetAssetDataPath(true);
            sPath = sPath + "\\" + "AlternativeSets";
            if (!Directory.Exists(sPath))
            {
                Directory.CreateDirectory(sPath);
            }

            if (AssetRegInfo.IsWater())
            {
                WaterAlternativeType nType = (WaterAlternativeType)nAlterType;
                sPath = sPath + "\\" + nType.ToString();
            }
            else
            {
                SewerAlternativeType nType = (SewerAlternativeType)nAlterType;
                sPath = sPath + "\\" + nType.ToString();
            }

            if (!Directory.Exists(sPath))
            {
                Directory.CreateDirectory(sPath);
            }

            sPath = Path.Combine(sPath, sName + ".json");
            return sPath;
        }

        /// <summary>
        /// Returns the names, without extension, of the alternative-set JSON files for nAlterType,
        /// in the order Directory.GetFiles gives them. The result is null when there is no project
        /// instance, the type folder is missing, or an error occurs. The type folder is not created
        /// here.
        /// </summary>
        public List<string> GetAlternativeList(bool bIsWater, int nAlterType)
        {
            try
            {
                if (ProjectService.GetInstance() == null) return null;

                string sPath = "";

                // The water or sewer choice is made from AssetRegInfo.IsWater(), exactly as in
                // GetAlternativeFile, so both methods resolve the same folder.
                if (AssetRegInfo.IsWater())
                {
                    WaterAlternativeType nType = (WaterAlternativeType)nAlterType;
                    sPath = GetAssetDataPath(true) + "\\" + "AlternativeSets" + "\\" + nType.ToString() + "\\";
                }
                else
                {
                    SewerAlternativeType nType = (SewerAlternativeType)nAlterType;
                    sPath = GetAssetDataPath(true) + "\\" + "AlternativeSets" + "\\" + nType.ToString() + "\\";
                }
                
                if (!Directory.Exists(sPath)) return null;

                string[] pFiles = Directory.GetFiles(sPath, "*.json");

                List<string> pList = new List<string>();
                foreach (string file in pFiles)
                {
                    string sName = Path.GetFileNameWithoutExtension(file);
                    // A file named just ".json" has an empty name without its extension and is
                    // skipped, so it cannot appear as a blank entry.
                    if (String.IsNullOrEmpty(sName))
                    {
                        continue;
                    }
                    pList.Add(sName);
                }
                return pList;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not read twin set data.", MessageCategory.Error);
                return null;
            }
        }

        // under AlternativeSets, under each alternative type directory, we have one json per twin/tiwinning set plus child and companion folders
        public string GetAlternativeTypeDirectory(int nAlterType)
        {
            // Unlike GetAlternativeFile, this neither creates nor checks the folder: it returns
            // the path even if the folder is absent. It returns an empty string only when the
            // asset data path is null or empty.
            string baseDir = GetAssetDataPath(false);
            if (string.IsNullOrEmpty(baseDir)) return "";

            string typeName = AssetRegInfo.IsWater()
               ? ((WaterAlternativeType)nAlterType).ToString()
               : ((SewerAlternativeType)nAlterType).ToString();

            return Path.Combine(baseDir, "AlternativeSets", typeName);
        }

        /// <summary>
        /// Returns the built-in seeds from COFItemInfo.GetCOFSeeds when COFSettings.json does not
        /// exist yet. Otherwise it returns the stored list, or null with a message when reading or
        /// parsing fails. Saving once through SaveCOFInfoToDB makes the stored list take over from
        /// the seeds.
        /// </summary>
        public List<COFItemInfo> GetCOFItemInfos()
        {
            try
            {
                string strFile = GetAssetDataPath(true);
                strFile += "\\COFSettings.json";

                if (!File.Exists(strFile))
                {
                    return COFItemInfo.GetCOFSeeds();
                }

                using (StreamReader pFileStream = new StreamReader(strFile))
                {
                    string line = pFileStream.ReadToEnd();
                    List<COFItemInfo> pCOFs = JsonConvert.DeserializeObject<List<COFItemInfo>>(line);
                    if (pCOFs != null && pCOFs.Count > 0)
                    {
                        foreach (COFItemInfo pItem in pCOFs)
                        {
                            // For items that are not unique-value, the classes are sorted by
                            // Breaker after loading, whatever order they were saved in. For
                            // example, breakers 50, 10, 30 come back as 10, 30, 50. Unique-value
                            // items keep their stored order.
                            if (!pItem.UniqueValue && pItem.Classes != null && pItem.Classes.Count > 0) pItem.Classes = pItem.Classes.OrderBy(p => p.Breaker).ToList();
                        }
                    }
                    return pCOFs;
                }
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not read COF Settings.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Overwrites LOFSettings.json. GetCOFItemInfos reads COFSettings.json, not this file, even
        /// though both hold lists of COFItemInfo.
        /// </summary>
        public bool SaveLOFInfoToDB(List<COFItemInfo> pLOFs)
        {
            try
            {
                string strFile = GetAssetDataPath(true);
                strFile += "\\LOFSettings.json";
                string content = JsonConvert.SerializeObject(pLOFs, Newtonsoft.Json.Formatting.Indented);
                System.IO.File.WriteAllText(strFile, content);
                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save LOF data. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }

        /// <summary>
        /// Overwrites COFSettings.json, the file GetCOFItemInfos reads. The Classes are written in
        /// the order given and sorted again when loaded.
        /// </summary>
        public bool SaveCOFInfoToDB(List<COFItemInfo> pCOFs)
        {
            try
            {
                string strFile = GetAssetDataPath(true);
                strFile += "\\COFSettings.json";
                string content = JsonConvert.SerializeObject(pCOFs, Newtonsoft.Json.Formatting.Indented);
                System.IO.File.WriteAllText(strFile, content);
                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save COF data. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }

        /// <summary>
        /// Replaces every row of the RiskResults table with the given list, inside one database
        /// transaction.
        /// </summary>
        public bool SaveRiskResultToDB(List<RiskResult> pRiskResult)
        {
            try
            {
                CyneTraDbContext dbContext = GetDBContext();
                // The delete and the insert run in one transaction, so if the insert fails the
                // method returns false and the old rows are kept.
                using var transaction = dbContext.Database.BeginTransaction();
                // Passing the DbSet itself enumerates the table, so every existing row is loaded
                // and marked for deletion. The SaveChanges call that follows sends those deletes
                // inside the open transaction.
                dbContext.RiskResults.RemoveRange(dbContext.RiskResults);
                dbContext.SaveChanges();

                // A null list makes AddRange throw, which is caught below and returns false, and
                // the delete is rolled back.
                dbContext.RiskResults.AddRange(pRiskResult);
                dbContext.SaveChanges();
                // Nothing is committed before this line, so the deletes and inserts become visible
                // together or not at all.
                transaction.Commit();

                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save risk results. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }

        /// <summary>
        /// Overwrites RiskSummary.json, the file GetRiskSummaries reads.
        /// </summary>
        public bool SaveRiskSummaryToDB(List<RiskSummary> pRiskSummaries)
        {
            try
            {
                string strFile = GetAssetDataPath(true);
                strFile += "\\RiskSummary.json";
                string content = JsonConvert.SerializeObject(pRiskSummaries, Newtonsoft.Json.Formatting.Indented);
                System.IO.File.WriteAllText(strFile, content);
                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save risk summary data. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }

        /// <summary>
        /// Returns null both when no summary has been saved and when reading fails. Only the
        /// failure shows a message. This differs from the query readers, which return an empty list
        /// for a missing file.
        /// </summary>
        public List<RiskSummary> GetRiskSummaries()
        {
            try
            {
                string strFile = GetAssetDataPath(true);
                strFile += "\\RiskSummary.json";
                if (!File.Exists(strFile))
                {
                    return null;
                }

                using (StreamReader pFileStream = new StreamReader(strFile))
                {
                    string line = pFileStream.ReadToEnd();
                    return JsonConvert.DeserializeObject<List<RiskSummary>>(line);
                }
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not read risk summary data.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// A missing LCCARehabPlans.json returns null, and shows a message only when bShouldMsg is
        /// true. A read or parse failure always shows its message, whatever the flag says.
        /// </summary>
        public List<LCCARehabPlan> GetLCCARehabPlanData(bool bShouldMsg = true)
        {
            try
            {
                string strFile = GetInstance().GetAssetDataPath(true);
                strFile += "\\LCCARehabPlans.json";
                if (!File.Exists(strFile))
                {
                    if (bShouldMsg) ServiceModule.ShowMsg("LCCA result is empty.", MessageCategory.Error);
                    return null;
                }

                using (StreamReader pFileStream = new StreamReader(strFile))
                {
                    string line = pFileStream.ReadToEnd();
                    return JsonConvert.DeserializeObject<List<LCCARehabPlan>>(line);
                }
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not read Failure Prediction data.", MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Indexes the plans by AssetId. Because the indexer assigns, a duplicate id keeps the
        /// later plan: two plans for asset "P-1" leave only the second one. The default bShouldMsg
        /// is used, so a missing file still shows the "LCCA result is empty." message. The result
        /// is null when there are no plans.
        /// </summary>
        public Dictionary<string, LCCARehabPlan> GetLCCARehabPlanDictionary()
        {
            List<LCCARehabPlan> pPlans = GetLCCARehabPlanData();
            if (pPlans == null || pPlans.Count < 1) return null;

            Dictionary<string, LCCARehabPlan> pDictionary = new Dictionary<string, LCCARehabPlan>();
            foreach (LCCARehabPlan info in pPlans)
            {
                pDictionary[info.AssetId] = info;
            }
            return pDictionary;
        }

        /// <summary>
        /// Overwrites LCCARehabPlans.json in compact JSON with exactly the list given.
        /// </summary>
        public bool SaveLCCARehabPlanToDB(List<LCCARehabPlan> pLCCARehabPlans)
        {
            try
            {
                string strFile = GetInstance().GetAssetDataPath(true);
                strFile += "\\LCCARehabPlans.json";
                string content = JsonConvert.SerializeObject(pLCCARehabPlans);
                System.IO.File.WriteAllText(strFile, content);
                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save LCCA data. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }


        /// <summary>
        /// Unlike the name lookups above, this matches Parameter with case-sensitive string
        /// equality and returns the first hit. It returns null when the list is null or empty, or
        /// when nothing matches.
        /// </summary>
        public TelemetryDataSourceInfo GetTelemetryDatasource(string sParameter)
        {
            List<TelemetryDataSourceInfo> pDataInfos = GetTelemetryDatasources();
            if (pDataInfos == null || pDataInfos.Count < 1) return null;

            return pDataInfos.FirstOrDefault(p => p.Parameter == sParameter);
        }
    }
}
