/*
 * Persists and reloads the asset service's saved items: query sets, graphs, saved selections,
 * reports and maps, symbology, alternative sets, risk settings and summaries, LCCA rehab plans,
 * telemetry sources, scoring, pressure zone and valve prioritization data. Almost every save
 * serializes an object or list with Newtonsoft JSON and overwrites one fixed-name file under the
 * folder from GetAssetDataPath, and the matching reader deserializes it back. Path helpers build
 * subfolders under that folder and create them only when asked, while list methods return the
 * *.json files found there. Risk results alone go to the database through the EF context. Failures
 * are reported through ServiceModule.ShowMsg and turned into false or null rather than thrown, and
 * readers differ on a missing file: some return seeds, some an empty object or list, some null.
 */
using CyneTra.Core;
using CyneTra.Core.Calibration;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using CyneTra.EntityFrameworkCore;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CyneTra.Application
{
    public partial class AssetService : BaseService, IAssetService
    {
        /// <summary>
        /// Writes the whole list as compact JSON to SavedQuerySets.json, replacing any earlier
        /// content. Returns true on success; any exception, including a failed path lookup, is
        /// shown to the user with its message and gives false.
        /// </summary>
        public bool SaveQuerySetInfoToDB(List<QuerySetInfo> pSavedQuerySets)
        {
            try
            {
                string sPath = GetAssetDataPath(true) + "\\SavedQuerySets.json";
                string txtValue = JsonConvert.SerializeObject(pSavedQuerySets, Newtonsoft.Json.Formatting.None);
                File.WriteAllText(sPath, txtValue);
                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save saved query set data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }

        /// <summary>
        /// Looks up one graph by name, ignoring case by upper-casing both sides, so "flow" finds a
        /// graph named "Flow". Returns the first match, or null when none matches or the stored
        /// list is null or empty.
        /// </summary>
        public GraphInfo GetGraphInfo(string sName)
        {
            try
            {
                var sGraphInfos = GetGraphInfos();
                if (sGraphInfos == null || sGraphInfos.Count < 1)
                {
                    return null;
                }
                // A null sName or a stored graph with a null Name throws here; the catch below
                // turns that into null with no message.
                return sGraphInfos.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
            }
            catch (System.Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Returns an empty list when the asset folder or SavedGraphes.json does not exist, and
        /// null only after a read or parse error, which is also shown to the user.
        /// </summary>
        public List<GraphInfo> GetGraphInfos()
        {
            try
            {
                string sAssetDataPath = GetAssetDataPath(false);
                if (!Directory.Exists(sAssetDataPath))
                {
                    return new List<GraphInfo>();
                }
                string sPath = sAssetDataPath + "\\SavedGraphes.json";

                if (!File.Exists(sPath))
                {
                    return new List<GraphInfo>();
                }
                using (StreamReader reader = new StreamReader(sPath))
                {
                    string sJson = reader.ReadToEnd();
                    // A file holding the JSON literal null deserializes to null, so callers must
                    // handle null even when the file exists.
                    return JsonConvert.DeserializeObject<List<GraphInfo>>(sJson);
                }

            }
            catch (System.Exception)
            {
                ServiceModule.ShowMsg("Could not read save graphes.", MessageCategory.Error, null);
                return null;
            }
        }

        /// <summary>
        /// Overwrites SavedGraphes.json with the whole list in compact form; this is the file
        /// GetGraphInfos reads back.
        /// </summary>
        public bool SaveGraphInfoToDB(List<GraphInfo> pSavedGraphes)
        {
            try
            {
                string sPath = GetAssetDataPath(true) + "\\SavedGraphes.json";
                string txtValue = JsonConvert.SerializeObject(pSavedGraphes, Newtonsoft.Json.Formatting.None);
                File.WriteAllText(sPath, txtValue);
                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save saved graph data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }



        /// <summary>
        /// Builds the list from the given JSON file paths; a null or empty array gives null rather
        /// than an empty list.
        /// </summary>
        public List<SavedItemInfo> GetSavedItemInfos(string[] pFiles)
        {
            if (pFiles == null || pFiles.Length < 1)
            {
                return null;
            }

            List<SavedItemInfo> sReturn = new List<SavedItemInfo>();
            foreach (string sFilePath in pFiles)
            {
                // Each file is read on its own, so a missing, locked or malformed file is skipped
                // silently and the rest are still returned.
                try
                {
                    using (StreamReader reader = new StreamReader(sFilePath))
                    {
                        string sJson = reader.ReadToEnd();
                        SavedItemInfo sSavedReportInfo = JsonConvert.DeserializeObject<SavedItemInfo>(sJson);
                        if (sSavedReportInfo == null)
                        {
                            continue;
                        }
                        // The stored Name is replaced by the file name without extension, so the
                        // file name wins over whatever the JSON holds.
                        sSavedReportInfo.Name = System.IO.Path.GetFileNameWithoutExtension(sFilePath);
                        sReturn.Add(sSavedReportInfo);
                    }
                }
                catch (System.Exception)
                {

                }
            }
            // Sorts by that file-derived name, so files "b.json" and "a.json" come back as "a",
            // "b".
            sReturn = sReturn.OrderBy(p => p.Name).ToList();
            return sReturn;
        }

        /// <summary>
        /// Returns the Selection subfolder of the asset folder, or "" when no asset path is
        /// available. With bAutoCreate false the returned folder may not exist yet.
        /// </summary>
        public string GetSavedSelectionPath(bool bAutoCreate = true)
        {

            string sAssetDataPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(sAssetDataPath))
            {
                return "";
            }
            string sSavedReportPath = System.IO.Path.Combine(sAssetDataPath, "Selection");

            if (!Directory.Exists(sSavedReportPath))
            {
                if (bAutoCreate)
                    Directory.CreateDirectory(sSavedReportPath);
            }
            return sSavedReportPath;
        }

        /// <summary>
        /// Lists full paths of *.json files in the Selection folder. Returns null when there is no
        /// ProjectService instance, when the asset folder does not exist, or when the Selection
        /// folder does not exist.
        /// </summary>
        public string[] GetSelectionFiles()
        {
            try
            {
                if (ProjectService.GetInstance() == null)
                {
                    return null;
                }
                // The asset folder is checked first so that a project without data returns null
                // before the Selection path is built.
                string sAssetDataPath = GetAssetDataPath(false);
                if (!Directory.Exists(sAssetDataPath))
                {
                    return null;
                }
                string sSavedReportPath = GetAssetDataPath(true) + "\\Selection\\";
                if (!Directory.Exists(sSavedReportPath))
                {
                    return null;
                }
                return Directory.GetFiles(sSavedReportPath, "*.json");
            }
            catch (System.Exception)
            {
                ServiceModule.ShowMsg("Could not read save selections.", MessageCategory.Error, null);
                return null;
            }
        }

        /// <summary>
        /// Returns the SavedReportData subfolder, or "" when no asset path is available; the folder
        /// is created only when bAutoCreate is true.
        /// </summary>
        public string GetSavedReportPath(bool bAutoCreate = true)
        {

            string sAssetDataPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(sAssetDataPath))
            {
                return "";
            }
            string sSavedReportPath = System.IO.Path.Combine(sAssetDataPath, "SavedReportData");

            if (!Directory.Exists(sSavedReportPath))
            {
                if (bAutoCreate)
                    Directory.CreateDirectory(sSavedReportPath);
            }
            return sSavedReportPath;
        }
        /// <summary>
        /// Lists the *.json files in SavedReportData, the same folder GetSavedReportPath returns.
        /// Null means no project instance, no asset folder or no report folder.
        /// </summary>
        public string[] GetSavedReportFiles()
        {
            try
            {
                if (ProjectService.GetInstance() == null)
                {
                    return null;
                }
                string sAssetDataPath = GetAssetDataPath(false);
                if (!Directory.Exists(sAssetDataPath))
                {
                    return null;
                }
                string sSavedReportPath = GetAssetDataPath(true) + "\\SavedReportData\\";
                if (!Directory.Exists(sSavedReportPath))
                {
                    return null;
                }
                return Directory.GetFiles(sSavedReportPath, "*.json");
            }
            catch (System.Exception)
            {
                ServiceModule.ShowMsg("Could not read saved reports.", MessageCategory.Error, null);
                return null;
            }
        }

        /// <summary>
        /// Removes both the .json and the .xml file stored under this report name. Each delete is
        /// tried independently and its failure ignored, so a locked .json does not stop the .xml
        /// from being removed.
        /// </summary>
        public void DeleteSavedReport(string sName)
        {
            // Uses the default bAutoCreate of true, so deleting can create an empty
            // SavedReportData folder when none existed.
            string sSavedReportPath = GetSavedReportPath();


            string sJsonFilePath = System.IO.Path.Combine(sSavedReportPath, sName + ".json");
            if (File.Exists(sJsonFilePath))
            {
                try
                {
                    System.IO.File.Delete(sJsonFilePath);
                }
                catch (Exception)
                {
                }
            }
            sJsonFilePath = System.IO.Path.Combine(sSavedReportPath, sName + ".xml");
            if (File.Exists(sJsonFilePath))
            {
                try
                {
                    System.IO.File.Delete(sJsonFilePath);
                }
                catch (Exception)
                {
                }
            }

        }

        /// <summary>
        /// Returns the SavedMapData subfolder, or "" when no asset path is available. It is also
        /// the parent of the per-type symbology folders.
        /// </summary>
        public string GetSavedMapPath(bool bAutoCreate = true)
        {
            string sAssetDataPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(sAssetDataPath))
            {
                return "";
            }
            string sSavedMapPath = System.IO.Path.Combine(sAssetDataPath, "SavedMapData");

            if (!Directory.Exists(sSavedMapPath))
            {
                if (bAutoCreate)
                    Directory.CreateDirectory(sSavedMapPath);
            }
            return sSavedMapPath;
        }
        /// <summary>
        /// Lists the *.json files directly in SavedMapData; files in the symbology subfolders are
        /// not included because GetFiles here does not search subfolders.
        /// </summary>
        public string[] GetSavedMapFiles()
        {
            try
            {
                if (ProjectService.GetInstance() == null)
                {
                    return null;
                }

                string sAssetDataPath = GetAssetDataPath(false);
                if (!Directory.Exists(sAssetDataPath))
                {
                    return null;
                }

                string sSavedMapPath = GetAssetDataPath(true) + "\\SavedMapData\\";

                if (!Directory.Exists(sSavedMapPath))
                {
                    return null;
                }
                return Directory.GetFiles(sSavedMapPath, "*.json");
            }
            catch (System.Exception)
            {
                ServiceModule.ShowMsg("Could not read saved maps.", MessageCategory.Error, null);
                return null;
            }
        }

        /// <summary>
        /// Only the .json file for the map name is removed; a failed delete is ignored and the
        /// method gives no result.
        /// </summary>
        public void DeleteSavedMap(string sName)
        {
            string sSavedMapPath = GetSavedMapPath();


            string sJsonFilePath = System.IO.Path.Combine(sSavedMapPath, sName + ".json");
            if (File.Exists(sJsonFilePath))
            {
                try
                {
                    System.IO.File.Delete(sJsonFilePath);
                }
                catch (Exception)
                {
                }
            }

        }



        /// <summary>
        /// Nests a folder per symbology type under SavedMapData, named by the enum member's name,
        /// so a member named Line gives ...\SavedMapData\Line. Returns "" when the map folder path
        /// is empty, and creates folders only when bAutoCreate is true.
        /// </summary>
        public string GetSavedSymbologyPath(SymbologyType nType, bool bAutoCreate = true)
        {
            string sAssetDataPath = GetSavedMapPath(bAutoCreate);
            if (string.IsNullOrEmpty(sAssetDataPath))
            {
                return "";
            }
            string sSavedEnumsPath = System.IO.Path.Combine(sAssetDataPath, nType.ToString());

            if (!Directory.Exists(sSavedEnumsPath))
            {
                if (bAutoCreate)
                    Directory.CreateDirectory(sSavedEnumsPath);
            }
            return sSavedEnumsPath;
        }

        /// <summary>
        /// Stores one symbology definition as indented JSON in its type's folder, named after
        /// pDataInfo.Name, overwriting a file of the same name. A null pDataInfo throws inside the
        /// try and gives false with a message.
        /// </summary>
        public bool Save2DModelInfoToDB(SymbologyInfo pDataInfo)
        {
            try
            {
                // The default bAutoCreate of true creates the SavedMapData and type folders if
                // they are missing, so the write does not fail on a fresh project.
                string sSavedEnumsPath = GetSavedSymbologyPath(pDataInfo.SymbologyType);

                string sJsonFilePath = System.IO.Path.Combine(sSavedEnumsPath, pDataInfo.Name + ".json");
                string txtValue = JsonConvert.SerializeObject(pDataInfo, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(sJsonFilePath, txtValue);
                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save symbology information. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }

        /// <summary>
        /// Loads one symbology definition by type and name, returning null when its file does not
        /// exist or on a read error.
        /// </summary>
        public SymbologyInfo GetSavedSymbologyInfo(SymbologyType nType, string sName)
        {
            try
            {

                // Passes false so a lookup never creates folders; a missing folder simply means
                // the file check below fails.
                string sSavedEnumsPath = GetSavedSymbologyPath(nType, false);

                string sJsonFilePath = System.IO.Path.Combine(sSavedEnumsPath, sName + ".json");
                if (!File.Exists(sJsonFilePath))
                {
                    return null;
                }
                using (StreamReader reader = new StreamReader(sJsonFilePath))
                {
                    string sJson = reader.ReadToEnd();
                    SymbologyInfo sSavedReportInfo = JsonConvert.DeserializeObject<SymbologyInfo>(sJson);
                    if (sSavedReportInfo != null)
                        sSavedReportInfo.Name = sName;
                    return sSavedReportInfo;
                }
            }
            catch (System.Exception)
            {
                ServiceModule.ShowMsg("Could not read the saved report.", MessageCategory.Error, null);
                return null;
            }
        }

        /// <summary>
        /// Lists the *.json files of one symbology type without creating folders; null when there
        /// is no project instance or the type folder does not exist.
        /// </summary>
        public string[] GetSavedSymbologyFiles(SymbologyType nType)
        {
            try
            {
                if (ProjectService.GetInstance() == null)
                {
                    return null;
                }

                string sSavedEnumsPath = GetSavedSymbologyPath(nType, false);
                if (!Directory.Exists(sSavedEnumsPath))
                {
                    return null;
                }
                return Directory.GetFiles(sSavedEnumsPath, "*.json");
            }
            catch (System.Exception)
            {
                ServiceModule.ShowMsg("Could not read saved symbology files.", MessageCategory.Error, null);
                return null;
            }
        }

        /// <summary>
        /// Removes both the .json definition and a .lyrx file of the same name from the type
        /// folder, ignoring each delete's failure independently.
        /// </summary>
        public void DeleteSavedSymbology(SymbologyType nType, string sName)
        {
            string sSavedEnumsPath = GetSavedSymbologyPath(nType);


            string sJsonFilePath = System.IO.Path.Combine(sSavedEnumsPath, sName + ".json");
            if (File.Exists(sJsonFilePath))
            {
                try
                {
                    System.IO.File.Delete(sJsonFilePath);
                }
                catch (Exception)
                {
                }
            }

            sJsonFilePath = System.IO.Path.Combine(sSavedEnumsPath, sName + ".lyrx");
            if (File.Exists(sJsonFilePath))
            {
                try
                {
                    System.IO.File.Delete(sJsonFilePath);
                }
                catch (Exception)
                {
                }
            }

        }

        /// <summary>
        /// Builds the full path AlternativeSets\&lt;type name&gt;\&lt;sName&gt;.json under the
        /// asset folder and creates both folder levels if needed; the file itself is not created or
        /// checked.
        /// </summary>
        public string GetAlternativeFile(int nAlterType, string sName)
        {
            string sAlternativeFolderPath = GetAssetDataPath(true) + "\\AlternativeSets";
            if (!Directory.Exists(sAlternativeFolderPath))
            {
                Directory.CreateDirectory(sAlternativeFolderPath);
            }

            // The same integer is read as a water or a sewer alternative type depending on the
            // asset register, so one value maps to different folders in the two modes. An integer
            // with no named member gives its digits as the folder name.
            if (AssetRegInfo.IsWater())
            {
                WaterAlternativeType nAlType = (WaterAlternativeType)nAlterType;
                sAlternativeFolderPath = sAlternativeFolderPath + "\\" + nAlType.ToString();
            }
            else
            {
                SewerAlternativeType nAlType = (SewerAlternativeType)nAlterType;
                sAlternativeFolderPath = sAlternativeFolderPath + "\\" + nAlType.ToString();
            }
            if (!Directory.Exists(sAlternativeFolderPath))
            {
                Directory.CreateDirectory(sAlternativeFolderPath);
            }
            sAlternativeFolderPath = System.IO.Path.Combine(sAlternativeFolderPath, sName + ".json");
            return sAlternativeFolderPath;
        }

        /// <summary>
        /// Returns the names, without extension, of the saved alternative sets of one type; null
        /// when there is no project instance, the type folder is missing, or reading fails.
        /// </summary>
        public List<string> GetAlternativeList(bool bIsWater, int nAlterType)
        {
            try
            {
                if (ProjectService.GetInstance() == null)
                {
                    return null;
                }
                string sPath = "";
                // The folder is chosen with the same water or sewer rule as GetAlternativeFile, so
                // both methods point at the same folder for a given nAlterType.
                if (AssetRegInfo.IsWater())
                {
                    WaterAlternativeType nAlType = (WaterAlternativeType)nAlterType;
                    sPath = GetAssetDataPath(true) + "\\AlternativeSets\\" + nAlType.ToString() + "\\";
                }
                else
                {
                    SewerAlternativeType nAlType = (SewerAlternativeType)nAlterType;
                    sPath = GetAssetDataPath(true) + "\\AlternativeSets\\" + nAlType.ToString() + "\\";
                }
                if (!Directory.Exists(sPath))
                {
                    return null;
                }
                string[] sFiles = Directory.GetFiles(sPath, "*.json");
                List<string> sReturn = new List<string>();
                foreach (string p in sFiles)
                {
                    string sName = System.IO.Path.GetFileNameWithoutExtension(p);
                    if (string.IsNullOrEmpty(sName))
                    {
                        continue;
                    }
                    sReturn.Add(sName);
                }
                return sReturn;
            }
            catch (System.Exception)
            {
                ServiceModule.ShowMsg("Could not read twin set data.", MessageCategory.Error, null);
                return null;
            }
        }

        #region Risk Methods

        /// <summary>
        /// Returns the built-in seed list when COFSettings.json does not exist, otherwise the
        /// stored items; null only after a read or parse error.
        /// </summary>
        public List<COFItemInfo> GetCOFItemInfos()
        {
            try
            {
                string sPath = GetAssetDataPath(true) + "\\COFSettings.json";
                if (!File.Exists(sPath))
                {
                    List<COFItemInfo> sSeeds = COFItemInfo.GetCOFSeeds();
                    return sSeeds;
                }
                using (StreamReader reader = new StreamReader(sPath))
                {

                    string sJson = reader.ReadToEnd();
                    List<COFItemInfo> sItems = JsonConvert.DeserializeObject<List<COFItemInfo>>(sJson);
                    if (sItems != null && sItems.Count > 0)
                    {
                        foreach (var item in sItems)
                        {
                            // Only items that are not UniqueValue and have classes get their
                            // classes sorted; unique-value items keep their stored order.
                            if (!item.UniqueValue && item.Classes != null && item.Classes.Count > 0)
                            {
                                // Sorts classes by their Breaker value ascending, so breakers
                                // stored as 30, 10, 20 come back as 10, 20, 30; equal breakers
                                // keep their relative order.
                                item.Classes = item.Classes.OrderBy(p => p.Breaker).ToList();
                            }
                        }
                    }
                    return sItems;
                }
            }
            catch (System.Exception)
            {
                ServiceModule.ShowMsg("Could not read COF Settings.", MessageCategory.Error, null);
                return null;
            }
        }

        /// <summary>
        /// Writes LOF settings to LOFSettings.json, a file separate from COFSettings.json although
        /// both hold COFItemInfo lists.
        /// </summary>
        public bool SaveLOFInfoToDB(List<COFItemInfo> pLOFs)
        {
            try
            {
                string sPath = GetAssetDataPath(true) + "\\LOFSettings.json";
                string txtValue = JsonConvert.SerializeObject(pLOFs, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(sPath, txtValue);
                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save LOF data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }

        public bool SaveCOFInfoToDB(List<COFItemInfo> pCOFs)
        {
            try
            {
                string sPath = GetAssetDataPath(true) + "\\COFSettings.json";
                string txtValue = JsonConvert.SerializeObject(pCOFs, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(sPath, txtValue);
                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save COF data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }

        /// <summary>
        /// Unlike the other savers in this class, risk results are stored in the database through
        /// the context from GetDBContext rather than in a JSON file.
        /// </summary>
        public bool SaveRiskResultToDB(List<RiskResult> pRiskResult)
        {
            try
            {
                CyneTraDbContext pDBContext;

                pDBContext = GetDBContext();

                // Clears every stored risk result before adding the new list, so the table always
                // holds exactly one run. The removal and the insert run in one transaction, so if
                // AddRange or the second SaveChanges fails, the old rows are kept and the method
                // returns false.
                using var pTransaction = pDBContext.Database.BeginTransaction();
                // RemoveRange over the set enumerates it, so every existing row is loaded and
                // marked for deletion before the first SaveChanges sends the deletes.
                pDBContext.RiskResults.RemoveRange(pDBContext.RiskResults);
                pDBContext.SaveChanges();

                pDBContext.RiskResults.AddRange(pRiskResult);
                pDBContext.SaveChanges();
                // Without this Commit, disposing the transaction at the end of the scope rolls
                // back both the deletes and the inserts.
                pTransaction.Commit();

                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save risk results. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }

        #endregion

        #region RiskSummary

        /// <summary>
        /// Overwrites RiskSummary.json with the whole list as indented JSON.
        /// </summary>
        public bool SaveRiskSummaryToDB(List<RiskSummary> pRiskSummaries)
        {
            try
            {
                string sPath = GetAssetDataPath(true) + "\\RiskSummary.json";
                string txtValue = JsonConvert.SerializeObject(pRiskSummaries, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(sPath, txtValue);
                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save risk summary data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }

        /// <summary>
        /// Returns null both when RiskSummary.json does not exist and after a read error; only the
        /// error shows a message.
        /// </summary>
        public List<RiskSummary> GetRiskSummaries()
        {
            try
            {
                string sPath = GetAssetDataPath(true) + "\\RiskSummary.json";
                if (!File.Exists(sPath))
                {
                    return null;
                }
                using (StreamReader reader = new StreamReader(sPath))
                {
                    string sJson = reader.ReadToEnd();
                    return JsonConvert.DeserializeObject<List<RiskSummary>>(sJson);
                }
            }
            catch (System.Exception)
            {
                ServiceModule.ShowMsg("Could not read risk summary data.", MessageCategory.Error, null);
                return null;
            }
        }

        #endregion

        #region LCCA Data

        /// <summary>
        /// Reads the LCCA rehab plans through the service returned by GetInstance rather than
        /// through this instance's path. A missing file returns null and shows a message only when
        /// bShouldMsg is true.
        /// </summary>
        public List<LCCARehabPlan> GetLCCARehabPlanData(bool bShouldMsg = true)
        {
            try
            {
                string sPath = GetInstance().GetAssetDataPath(true) + "\\LCCARehabPlans.json";
                if (!File.Exists(sPath))
                {
                    if (bShouldMsg)
                        ServiceModule.ShowMsg("LCCA result is empty.", MessageCategory.Error, null);
                    return null;
                }
                using (StreamReader reader = new StreamReader(sPath))
                {
                    string sJson = reader.ReadToEnd();
                    return JsonConvert.DeserializeObject<List<LCCARehabPlan>>(sJson);
                }
            }
            catch (System.Exception)
            {
                ServiceModule.ShowMsg("Could not read Failure Prediction data.", MessageCategory.Error, null);
                return null;
            }
        }

        /// <summary>
        /// Indexes the LCCA plans by AssetId; returns null when there are no plans or they cannot
        /// be read, and asks the reader to show its message.
        /// </summary>
        public Dictionary<string, LCCARehabPlan> GetLCCARehabPlanDictionary()
        {
            List<LCCARehabPlan> sLCCARehabPlans = GetLCCARehabPlanData(true);
            if (sLCCARehabPlans == null || sLCCARehabPlans.Count < 1)
                return null;

            Dictionary<string, LCCARehabPlan> pReturn = new Dictionary<string, LCCARehabPlan>();
            foreach (var item in sLCCARehabPlans)
            {
                // Assignment by indexer lets a later plan with the same AssetId replace an earlier
                // one, so two plans for "P1" leave only the second. A null AssetId throws, and
                // this method has no catch.
                pReturn[item.AssetId] = item;
            }
            return pReturn;
        }

        /// <summary>
        /// Overwrites LCCARehabPlans.json with the whole list in compact form, using the same
        /// GetInstance path as the reader.
        /// </summary>
        public bool SaveLCCARehabPlanToDB(List<LCCARehabPlan> pLCCARehabPlans)
        {
            try
            {
                string sPath = GetInstance().GetAssetDataPath(true) + "\\LCCARehabPlans.json";

                string txtValue = JsonConvert.SerializeObject(pLCCARehabPlans, Newtonsoft.Json.Formatting.None);
                File.WriteAllText(sPath, txtValue);
                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save LCCA data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }

        #endregion

        #region Telmetry Data Source
        /// <summary>
        /// Returns the first source whose Parameter equals sParameter exactly, with case counted,
        /// or null when there is none or no list.
        /// </summary>
        public TelemetryDataSourceInfo GetTelemetryDatasource(string sParameter)
        {
            var sReturn = GetTelemetryDatasources();
            if (sReturn == null || sReturn.Count < 1)
                return null;

            return sReturn.FirstOrDefault(p => p.Parameter == sParameter);



        }
        /// <summary>
        /// Returns the stored telemetry sources, or the seeds when no asset path or no
        /// TelemetryDatasources.json exists. After loading, any expected parameter missing from the
        /// file is appended with an empty URL.
        /// </summary>
        public List<TelemetryDataSourceInfo> GetTelemetryDatasources()
        {
            try
            {

                // With no asset register loaded, the water set of parameters is used.
                bool bIsWater = AssetRegInfo == null || AssetRegInfo.IsWater();
                string sPath = GetAssetDataPath(false);
                if (string.IsNullOrEmpty(sPath))
                {
                    return TelemetryDataSourceInfo.GetTelemetryDataSourceSeeds(bIsWater);
                }
                sPath = sPath + "\\TelemetryDatasources.json";
                if (!File.Exists(sPath))
                {
                    return TelemetryDataSourceInfo.GetTelemetryDataSourceSeeds(bIsWater);
                }
                using (StreamReader reader = new StreamReader(sPath))
                {
                    string sJson = reader.ReadToEnd();
                    List<TelemetryDataSourceInfo> sReturn = JsonConvert.DeserializeObject<List<TelemetryDataSourceInfo>>(sJson);

                    // Water data always ends up with Level, Status, Pump Speed and Valve Settings;
                    // names present in the file are not duplicated. A file whose JSON yields null
                    // makes Any throw, which the catch turns into null with a message.
                    if (bIsWater)
                    {
                        if (!sReturn.Any(p => p.Parameter == "Level"))
                        {
                            sReturn.Add(new TelemetryDataSourceInfo()
                            {
                                Parameter = "Level",
                                URL = ""
                            });
                        }
                        if (!sReturn.Any(p => p.Parameter == "Status"))
                        {
                            sReturn.Add(new TelemetryDataSourceInfo()
                            {
                                Parameter = "Status",
                                URL = ""
                            });
                        }
                        if (!sReturn.Any(p => p.Parameter == "Pump Speed"))
                        {
                            sReturn.Add(new TelemetryDataSourceInfo()
                            {
                                Parameter = "Pump Speed",
                                URL = ""
                            });
                        }
                        if (!sReturn.Any(p => p.Parameter == "Valve Settings"))
                        {
                            sReturn.Add(new TelemetryDataSourceInfo()
                            {
                                Parameter = "Valve Settings",
                                URL = ""
                            });
                        }
                    }
                    else
                    {
                        // Sewer data only needs TotalInflow, which is added with its description
                        // when absent.
                        if (!sReturn.Any(p => p.Parameter == "TotalInflow"))
                        {
                            sReturn.Add(new TelemetryDataSourceInfo()
                            {
                                Parameter = "TotalInflow",
                                Description = "Node Total Inflow",
                                URL = ""
                            });
                        }
                    }
                    return sReturn;
                }
            }
            catch (System.Exception)
            {
                ServiceModule.ShowMsg("Could not read SCADA datasource information.", MessageCategory.Error, null);
                return null;
            }
        }

        /// <summary>
        /// Overwrites TelemetryDatasources.json with the full list, including any defaults the
        /// reader appended.
        /// </summary>
        public bool SaveTelemetryDatasourcesToDB(List<TelemetryDataSourceInfo> pList)
        {
            try
            {

                string sPath = GetAssetDataPath(true) + "\\TelemetryDatasources.json";

                string txtValue = JsonConvert.SerializeObject(pList, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(sPath, txtValue);
                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save SCADA datasource information data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }
        #endregion

        #region DDM Scoring

        /// <summary>
        /// Writes the whole scoring object to FaultViewScorings.json as indented JSON, replacing
        /// the previous file.
        /// </summary>
        public bool SaveFaultViewSoringsToDB(FaultViewScoring pFVScoring)
        {
            try
            {
                string sPath = GetAssetDataPath(true) + "\\FaultViewScorings.json";
                string txtValue = JsonConvert.SerializeObject(pFVScoring, Newtonsoft.Json.Formatting.Indented);
                File.WriteAllText(sPath, txtValue);
                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save DDM Scoring. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }

        /// <summary>
        /// Returns the seed scoring when FaultViewScorings.json does not exist, the stored scoring
        /// otherwise, and null after a read error.
        /// </summary>
        public FaultViewScoring GetFaultViewSorings()
        {
            try
            {
                string sPath = GetAssetDataPath(true) + "\\FaultViewScorings.json";
                if (!File.Exists(sPath))
                {
                    FaultViewScoring sSeed = FaultViewScoring.GetFaultViewScoringSeeds();
                    return sSeed;
                }
                using (StreamReader reader = new StreamReader(sPath))
                {

                    string sJson = reader.ReadToEnd();
                    var sReturn = JsonConvert.DeserializeObject<FaultViewScoring>(sJson);
                    return sReturn;
                }
            }
            catch (System.Exception)
            {
                ServiceModule.ShowMsg("Could not read DDM Scoring.", MessageCategory.Error, null);
                return null;
            }
        }
        #endregion


        /// <summary>
        /// Overwrites PressureZoneAnalysisInfo.json with the object as compact JSON.
        /// </summary>
        public bool SavePZAInfoToDB(PZAInfo pPZAInfo)
        {
            try
            {
                string sPath = GetAssetDataPath(true) + "\\PressureZoneAnalysisInfo.json";

                string txtValue = JsonConvert.SerializeObject(pPZAInfo, Newtonsoft.Json.Formatting.None);
                File.WriteAllText(sPath, txtValue);
                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not Pressure Zone Analysis data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }

        /// <summary>
        /// Returns a new empty PZAInfo when there is no asset path or no saved file, so callers get
        /// an object in those cases; null means a read or parse error.
        /// </summary>
        public PZAInfo GetPZAInfo()
        {
            try
            {
                string sAssetDataPath = GetAssetDataPath(false);
                if (string.IsNullOrEmpty(sAssetDataPath))
                    return new PZAInfo();
                string sPath = sAssetDataPath + "\\PressureZoneAnalysisInfo.json";

                if (!File.Exists(sPath))
                {
                    return new PZAInfo();
                }
                using (StreamReader reader = new StreamReader(sPath))
                {

                    string sJson = reader.ReadToEnd();
                    var sReturn = JsonConvert.DeserializeObject<PZAInfo>(sJson);
                    return sReturn;
                }
            }
            catch (System.Exception)
            {
                ServiceModule.ShowMsg("Could not read Pressure Zone Analysis data.", MessageCategory.Error, null);
                return null;
            }
        }


        /// <summary>
        /// Overwrites ValvePrioritizationInfo.json with the object as compact JSON.
        /// </summary>
        public bool SaveValvePrioritizationInfoToDB(ValvePrioritizationInfo pDataInfo)
        {
            try
            {
                string sPath = GetAssetDataPath(true) + "\\ValvePrioritizationInfo.json";

                string txtValue = JsonConvert.SerializeObject(pDataInfo, Newtonsoft.Json.Formatting.None);
                File.WriteAllText(sPath, txtValue);
                return true;
            }
            catch (System.Exception ex)
            {
                ServiceModule.ShowMsg("Could not save Valve Prioritization data. " + ex.Message, MessageCategory.Error, null);
                return false;
            }
        }

        /// <summary>
        /// Unlike GetPZAInfo, returns null both when nothing has been saved and after a read error;
        /// only the error shows a message.
        /// </summary>
        public ValvePrioritizationInfo GetValvePrioritizationInfo()
        {
            try
            {
                string sAssetDataPath = GetAssetDataPath(false);
                if (string.IsNullOrEmpty(sAssetDataPath))
                    return null;

                string sPath = sAssetDataPath + "\\ValvePrioritizationInfo.json";

                if (!File.Exists(sPath))
                {
                    return null;
                }
                using (StreamReader reader = new StreamReader(sPath))
                {

                    string sJson = reader.ReadToEnd();
                    var sReturn = JsonConvert.DeserializeObject<ValvePrioritizationInfo>(sJson);
                    return sReturn;
                }
            }
            catch (System.Exception)
            {
                ServiceModule.ShowMsg("Could not read Valve Prioritization data.", MessageCategory.Error, null);
                return null;
            }
        }
    }
}
