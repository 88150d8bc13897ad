/*
 * Reads and writes per-asset JSON settings for risk results, risk sensitivity, demand management,
 * project management scenarios, LOF settings, saved selections, reports, maps, workspaces and
 * model scenarios, and moves alternative data between scenarios and water or sewer model objects.
 * Most readers build a path under an asset data folder, return a seed or default when the file is
 * absent, deserialize with Newtonsoft.Json, stamp the requested name into Name, and turn
 * exceptions into an error message plus null or false. Project management data passes through
 * EnsureProjectManagementInfo, which loads a named scenario file or migrates older group files
 * into one, and every project management save goes through SaveProjectManagementInfoToDB. Saving
 * alternatives first builds a type-to-path map from the scenario, then writes each entry into the
 * model in ascending type order.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.IO;

using Newtonsoft.Json;

using CyneTra.Core.Common;
using CyneTra.Core.Info;

using CyneTra.EntityFrameworkCore;
using CyneTra.Core.Risk;
using CyneTra.Core.Water;
using CyneTra.Core.SWMM;
using CyneTra.Core.Rehab;

namespace CyneTra.Application
{
    public partial class AssetService : BaseService, IAssetService
    {
        public List<RiskResult> GetRiskResults(int nAssetType)
        {
            // Risk results come from the asset type passed in, not from the cached m_pRiskInfo
            // used by GetRiskResult.
            RiskInfo pRiskInfo = GetRiskInfo(nAssetType);
            // A missing risk info gives null rather than an empty list, so callers must tell "no
            // analysis" apart from "no results".
            if (pRiskInfo is null) return null;
            else return pRiskInfo.RiskResults;
        }
        /// <summary>
        /// Looks up one asset's risk result and hands back the COF and LOF lists from the same risk
        /// info. Both out lists stay null whenever the method returns null, so callers can test the
        /// return value alone.
        /// </summary>
        public RiskResult GetRiskResult(out List<string> pCOFInfos, out List<string> pLOFInfos, string sAssetID)
        {
            pCOFInfos = null;
            pLOFInfos = null;
            // m_pRiskInfo is loaded once and then reused, so later calls keep seeing that same
            // risk info until something else resets the field.
            if (m_pRiskInfo is null) m_pRiskInfo = GetRiskInfo();
            if (m_pRiskInfo is null) return null;
            else
            {
                // An empty result list is treated like no risk info, which is why the out lists
                // are only filled past this point.
                if (m_pRiskInfo.RiskResults is null || m_pRiskInfo.RiskResults.Count < 1) return null;
                else
                {
                    pCOFInfos = m_pRiskInfo.COFList;
                    pLOFInfos = m_pRiskInfo.LOFList;

                    // Asset IDs are compared with ordinal, case-sensitive string equality; when no
                    // asset matches, the COF and LOF lists are still returned alongside a null
                    // result.
                    return m_pRiskInfo.RiskResults.FirstOrDefault(p => p.AssetId == sAssetID);
                }
            }
        }
        public RiskSensibilityInfo GetRiskSensibilityInfo()
        {
            int nAssetType = AssetRegInfo.GetActiveAssetType();
            // The false flag is passed here while the save path passes true, so reading and
            // writing can resolve the folder differently; an empty path means no data folder and
            // gives null, not a default.
            string sPath = GetAssetDataPath(nAssetType, false);
            if (string.IsNullOrEmpty(sPath)) return null;
            string sFileName = Path.Combine(sPath, "RiskSensibilityInfo.json");
            // A missing file is not an error: a fresh object named Base comes back, matching the
            // name given to loaded data below.
            if (!File.Exists(sFileName)) return new RiskSensibilityInfo { Name = "Base" }; 
          
            try
            {
                using (StreamReader reader = new StreamReader(sFileName))
                {
                    string json = reader.ReadToEnd();
                    var pInfo = JsonConvert.DeserializeObject<RiskSensibilityInfo>(json);
                    // The stored name is ignored and always replaced with Base, so one sensitivity
                    // set per asset type is assumed.
                    if (pInfo != null) pInfo.Name = "Base";
                    return pInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read Risk Sensibility data.", MessageCategory.Error, null);
                return null;
            }
        }
       
        public bool SaveRiskSensibilityInfo(RiskSensibilityInfo pDataInfo)
        {
            int nAssetType = AssetRegInfo.GetActiveAssetType();
            // Resolves the same folder as the reader but with the true flag; an empty result
            // aborts the save with false and no message.
            string sPath = GetAssetDataPath(nAssetType, true);
            if (string.IsNullOrEmpty(sPath)) return false;
            string sFileName = Path.Combine(sPath, "RiskSensibilityInfo.json");
            try
            {

                string json = JsonConvert.SerializeObject(pDataInfo, Formatting.Indented);
                // WriteAllText replaces the whole file, so the entire sensitivity object is the
                // unit of saving.
                File.WriteAllText(sFileName, json);

                return true;
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not save Risk Sensibility data. " + pEx.Message, MessageCategory.Error, null);
                return false;
            }
        }
        public bool SaveDemandManagementInfo(DemandManagementInfo pDemandMgrInfo)
        {
            try
            {
                // The file name is appended with a literal backslash instead of Path.Combine, so
                // this path assumes Windows separators.
                string sFileName = GetAssetDataPath(true) + @"\DemandManagerSettings.json";
                string json = JsonConvert.SerializeObject(pDemandMgrInfo, Formatting.Indented);
                File.WriteAllText(sFileName, json);

                return true;
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not save Demand Manager settings. " + pEx.Message, MessageCategory.Error, null);
                return false;
            }
        }
        public DemandManagementInfo GetDemandManagementInfo()
        {
            try
            {
                string sFileName = GetAssetDataPath(true) + @"\DemandManagerSettings.json";
                // With no settings file yet, a default DemandManagementInfo is returned so the
                // demand screen can start empty; null is kept for read failures.
                if (!File.Exists(sFileName))
                {
                    return new DemandManagementInfo();
                }

                using (StreamReader reader = new StreamReader(sFileName))
                {
                    string json = reader.ReadToEnd();
                    return JsonConvert.DeserializeObject<DemandManagementInfo>(json);
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read Demand Manager settings.", MessageCategory.Error, null);
                return null;
            }
        }
        /// <summary>
        /// Read-modify-write: loads the current project management scenario, swaps only its
        /// Groupings and keeps its Projects. Passing null or an empty list ends up saving the
        /// grouping seeds, because SaveProjectManagementInfoToDB replaces an empty Groupings with
        /// seeds.
        /// </summary>
        public bool SaveProjectGroupInfosToDB(List<ProjectGrouping> pList)
        {
            var pInfo = GetProjectManagementInfo();
            // GetProjectManagementInfo returns null both on failure and when no scenario file or
            // older group file exists; the new info is then named Base even if the active analysis
            // name is different, so it is written to Base.json.
            if (pInfo is null) pInfo = CreateDefaultProjectManagementInfo(GetDefaultProjectManagementScenarioName());
            pInfo.Groupings = pList ?? new List<ProjectGrouping>();
            return SaveProjectManagementInfoToDB(pInfo);
        }
        public List<ProjectGrouping> GetProjectGroupInfos()
        {
            var pInfo = GetProjectManagementInfo();
            // Falls back to the grouping seeds without saving them, so the seeds only reach disk
            // when some save happens later.
            if (pInfo?.Groupings is null || pInfo.Groupings.Count < 1) return ProjectGrouping.GetProjectGroupingSeeds();
            return pInfo.Groupings;
        }
        /// <summary>
        /// Counterpart of SaveProjectGroupInfosToDB that replaces Projects and keeps the scenario's
        /// existing Groupings.
        /// </summary>
        public bool SaveProjectGroupsToDB(List<ProjectContainer> pList)
        {
            var pInfo = GetProjectManagementInfo();
            if (pInfo is null) pInfo = CreateDefaultProjectManagementInfo(GetDefaultProjectManagementScenarioName());
            pInfo.Projects = pList ?? new List<ProjectContainer>();
            return SaveProjectManagementInfoToDB(pInfo);
        }
        public List<ProjectContainer> GetProjectGroups()
        {
            var pInfo = GetProjectManagementInfo();
            // Unlike groupings there is no fallback here: with no scenario data the result is
            // null, otherwise the list from EnsureProjectManagementInfo, which is never null.
            return pInfo?.Projects;
        }
        private string GetDefaultProjectManagementScenarioName()
        {
            return "Base";
        }
        /// <summary>
        /// Default scenario content: seeded groupings and an empty project list, so callers can add
        /// to Projects without a null check.
        /// </summary>
        private ProjectManagementInfo CreateDefaultProjectManagementInfo(string sName)
        {
            return new ProjectManagementInfo
            {
                Name = sName,
                Groupings = ProjectGrouping.GetProjectGroupingSeeds(),
                Projects = new List<ProjectContainer>()
            };
        }
        /// <summary>
        /// Builds a ProjectManagementInfo from the older pair of files ProjectGroupSettings.json
        /// and ProjectGroups.json in the asset data folder. Either file alone is enough; a file
        /// that is missing or deserializes to nothing leaves that part at its default. Returns null
        /// when neither file exists, the folder path is empty, or reading fails.
        /// </summary>
        private ProjectManagementInfo GetLegacyProjectManagementInfo(string sName = "")
        {
            try
            {
                string sFilePath = GetAssetDataPath(false);
                if (string.IsNullOrEmpty(sFilePath)) return null;
                string sSettingsFileName = Path.Combine(sFilePath, "ProjectGroupSettings.json");
                string sProjectsFileName = Path.Combine(sFilePath, "ProjectGroups.json");
                if (!File.Exists(sSettingsFileName) && !File.Exists(sProjectsFileName)) return null;

                // An empty sName gives Base, so a call with no argument still yields a named
                // scenario that SaveProjectManagementInfoToDB will accept.
                var pInfo = CreateDefaultProjectManagementInfo(string.IsNullOrEmpty(sName) ? GetDefaultProjectManagementScenarioName() : sName);

                if (File.Exists(sSettingsFileName))
                {
                    using (StreamReader reader = new StreamReader(sSettingsFileName))
                    {
                        string json = reader.ReadToEnd();
                        var pGroupings = JsonConvert.DeserializeObject<List<ProjectGrouping>>(json);
                        // An empty groupings array in the old file keeps the seeds rather than
                        // saving a scenario with no groupings.
                        if (pGroupings != null && pGroupings.Count > 0) pInfo.Groupings = pGroupings;
                    }
                }

                if (File.Exists(sProjectsFileName))
                {
                    using (StreamReader reader = new StreamReader(sProjectsFileName))
                    {
                        string json = reader.ReadToEnd();
                        var pProjects = JsonConvert.DeserializeObject<List<ProjectContainer>>(json);
                        // An empty projects array is kept as is, since having no projects is a
                        // valid state, unlike having no groupings.
                        if (pProjects != null) pInfo.Projects = pProjects;
                    }
                }

                return pInfo;
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not read project group data. " + pEx.Message, MessageCategory.Error, null);
                return null;
            }
        }
        /// <summary>
        /// Loads scenario sName for the asset type from the project management folder, normalizing
        /// missing groupings to seeds and missing projects to an empty list. Has no try block of
        /// its own, so read and parse errors reach the catch in GetProjectManagementInfo.
        /// </summary>
        private ProjectManagementInfo EnsureProjectManagementInfo(int nAssetType, string sName)
        {
            if (string.IsNullOrEmpty(sName)) sName = GetDefaultProjectManagementScenarioName();
            // The true flag is also used by the save path, so reads and writes both resolve to the
            // same project management folder.
            string sFilePath = GetAssetDataPath(nAssetType, AssetNameType.ProjectManagement, true);
            string sFileName = Path.Combine(sFilePath, sName + ".json");
            if (File.Exists(sFileName))
            {
                using (StreamReader reader = new StreamReader(sFileName))
                {
                    string json = reader.ReadToEnd();
                    // A file whose content deserializes to null does not end the lookup; control
                    // falls through to the older files below.
                    var pInfo = JsonConvert.DeserializeObject<ProjectManagementInfo>(json);
                    if (pInfo != null)
                    {
                        // The file name wins over any Name stored inside the JSON, so renaming the
                        // file renames the scenario.
                        pInfo.Name = sName;
                        if (pInfo.Groupings is null || pInfo.Groupings.Count < 1) pInfo.Groupings = ProjectGrouping.GetProjectGroupingSeeds();
                        if (pInfo.Projects is null) pInfo.Projects = new List<ProjectContainer>();
                        return pInfo;
                    }
                }
            }

            // Migration step: when no scenario file exists but the older files do, their content
            // is saved as sName.json and returned. Any requested name that has no file of its own
            // gets a copy of the older data, and after the first save later calls read the new
            // file instead.
            var pLegacyInfo = GetLegacyProjectManagementInfo(sName);
            if (pLegacyInfo is not null)
            {
                SaveProjectManagementInfoToDB(nAssetType, pLegacyInfo);
                return pLegacyInfo;
            }

            return null;
        }
        public string[] GetProjectManagementScenarioNames(int nAssetType)
        {
            try
            {
                // Scenario names are the file names without extension of the project management
                // files; for example Base.json and Group1.json give Base and Group1.
                string[] files = GetAssetAnalysisFiles(nAssetType, AssetNameType.ProjectManagement);
                if (files is not null && files.Length > 0)
                {
                    return files.Select(Path.GetFileNameWithoutExtension).Where(p => !string.IsNullOrEmpty(p)).ToArray();
                }

                // With no scenario files, the older files are migrated as Base so the caller still
                // sees one scenario; as a side effect this writes Base.json.
                var pLegacyInfo = GetLegacyProjectManagementInfo(GetDefaultProjectManagementScenarioName());
                if (pLegacyInfo is not null)
                {
                    SaveProjectManagementInfoToDB(nAssetType, pLegacyInfo);
                    return new[] { pLegacyInfo.Name };
                }

                // Null, not an empty array, signals that neither scenario files nor older files
                // exist.
                return null;
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read project management scenarios.", MessageCategory.Error, null);
                return null;
            }
        }
        /// <summary>
        /// Picks the first free name of the form GroupN, starting at 1. Existing names are compared
        /// ignoring case, so with Base, group1 and Group2 present the loop tries Group1, then
        /// Group2, and returns Group3. Listing the names may migrate the older files as a side
        /// effect.
        /// </summary>
        public string GetNextProjectManagementScenarioName(int nAssetType)
        {
            var pNames = GetProjectManagementScenarioNames(nAssetType);
            var pExistingNames = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
            if (pNames is not null)
            {
                foreach (string sName in pNames)
                {
                    if (!string.IsNullOrEmpty(sName)) pExistingNames.Add(sName);
                }
            }

            int nIndex = 1;
            string sResult = "Group" + nIndex.ToString();
            while (pExistingNames.Contains(sResult))
            {
                nIndex++;
                sResult = "Group" + nIndex.ToString();
            }

            return sResult;
        }
        public ProjectManagementInfo GetProjectManagementInfo()
        {
            return GetProjectManagementInfo(AssetRegInfo.GetActiveAssetType(), "");
        }
        public ProjectManagementInfo GetProjectManagementInfo(string sName)
        {
            return GetProjectManagementInfo(AssetRegInfo.GetActiveAssetType(), sName);
        }
        /// <summary>
        /// Name resolution order is the given name, then the active project management analysis for
        /// the asset type, then Base; the first non-empty one is loaded or migrated by
        /// EnsureProjectManagementInfo.
        /// </summary>
        public ProjectManagementInfo GetProjectManagementInfo(int nAssetType, string sName)
        {
            try
            {
                if (string.IsNullOrEmpty(sName)) sName = GetActiveAssetAnalysisName(nAssetType, AssetNameType.ProjectManagement);
                if (string.IsNullOrEmpty(sName)) sName = GetDefaultProjectManagementScenarioName();
                return EnsureProjectManagementInfo(nAssetType, sName);
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read project grouping settings.", MessageCategory.Error, null);
                return null;
            }
        }
        public bool SaveProjectManagementInfoToDB(ProjectManagementInfo pInfo)
        {
            return SaveProjectManagementInfoToDB(AssetRegInfo.GetActiveAssetType(), pInfo);
        }
        /// <summary>
        /// Saves pInfo as pInfo.Name.json in the project management folder for the asset type,
        /// overwriting any file of that name. The normalizing steps change the caller's object in
        /// place, so after a successful call its Groupings and Projects are never null.
        /// </summary>
        public bool SaveProjectManagementInfoToDB(int nAssetType, ProjectManagementInfo pInfo)
        {
            try
            {
                // A name is required because it becomes the file name; a nameless info is rejected
                // with false and no message.
                if (pInfo is null || string.IsNullOrEmpty(pInfo.Name)) return false;
                if (pInfo.Groupings is null || pInfo.Groupings.Count < 1) pInfo.Groupings = ProjectGrouping.GetProjectGroupingSeeds();
                if (pInfo.Projects is null) pInfo.Projects = new List<ProjectContainer>();
                string sFilePath = GetAssetDataPath(nAssetType, AssetNameType.ProjectManagement, true);
                string sFileName = Path.Combine(sFilePath, pInfo.Name + ".json");

                string json = JsonConvert.SerializeObject(pInfo, Formatting.Indented);
                File.WriteAllText(sFileName, json);
                return true;
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not save project grouping settings. " + pEx.Message, MessageCategory.Error, null);
                return false;
            }
        }

        /// <summary>
        /// Reads the LOF settings file, or returns the LOF seeds when it does not exist. Items
        /// deserialize as COFItemInfo, so LOF and COF items share one shape.
        /// </summary>
        public List<COFItemInfo> GetLOFItemInfos()
        {
            try
            {
                string sFilePath = GetAssetDataPath(true) + @"\LOFSettings.json";
                if (!File.Exists(sFilePath))
                {
                    return LOFItemInfo.GetLOFSeeds();
                }

                using (StreamReader reader = new StreamReader(sFilePath))
                {
                    string json = reader.ReadToEnd();
                    var pInfos = JsonConvert.DeserializeObject<List<COFItemInfo>>(json);
                    if (pInfos != null && pInfos.Count > 0)
                    {
                        foreach (var pInfo in pInfos)
                        {
                            // Only range-based items, those without UniqueValue, have their
                            // classes sorted ascending by Breaker; OrderBy is stable, so classes
                            // with equal breakers keep file order. Unique-value items keep their
                            // stored class order. For example breakers 50, 10, 30 become 10, 30,
                            // 50.
                            if (!pInfo.UniqueValue && pInfo.Classes is not null && pInfo.Classes.Count > 0)
                            {
                                pInfo.Classes = pInfo.Classes.OrderBy(p => p.Breaker).ToList();
                            }
                        }
                    }
                    // An empty or null result from the file is returned as is, not replaced by
                    // seeds.
                    return pInfos;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read LOF Settings.", MessageCategory.Error, null);
                return null;
            }
        }
        public SelectionInfo GetSelectionInfo(string sName)
        {
            try
            {
                // Saved selections live in a Selection subfolder, one file per name; sName goes
                // into the path unchanged, so it must already be a valid file name.
                string sFilePath = GetAssetDataPath(true) + @$"\Selection\{sName}.json";
                if (!File.Exists(sFilePath))
                {
                    // A missing selection is reported as null without a message, the same value a
                    // read failure gives after its message.
                    return null;
                }

                using (StreamReader reader = new StreamReader(sFilePath))
                {
                    string json = reader.ReadToEnd();
                    var pInfo= JsonConvert.DeserializeObject<SelectionInfo>(json);
                    if (pInfo != null) pInfo.Name = sName;    
                    return pInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read the saved selection.", MessageCategory.Error, null);
                return null;
            }
        }
          
        public ReportInfo GetSavedReportInfo(string sName)
        {
            try
            {
                // Reports are addressed by file name only; the Name inside the JSON is overwritten
                // with sName after loading.
                string sFilePath = GetSavedReportPath(true);
                string sFileName = Path.Combine(sFilePath, sName + ".json");
                if (!File.Exists(sFileName))
                {
                    return null;
                }

                using (StreamReader reader = new StreamReader(sFileName))
                {
                    string json = reader.ReadToEnd();
                    var pInfo = JsonConvert.DeserializeObject<ReportInfo>(json);
                    if (pInfo != null) pInfo.Name = sName;
                    return pInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read the saved report.", MessageCategory.Error, null);
                return null;
            }
        }
        public MapDisplayInfo GetSavedMapInfo(string sName)
        {
            try
            {
                // Same pattern as saved reports, but rooted at the saved map folder.
                string sFilePath = GetSavedMapPath(true);
                string sFileName = Path.Combine(sFilePath, sName + ".json");
                if (!File.Exists(sFileName))
                {
                    return null;
                }

                using (StreamReader reader = new StreamReader(sFileName))
                {
                    string json = reader.ReadToEnd();
                    var pInfo = JsonConvert.DeserializeObject<MapDisplayInfo>(json);
                    if (pInfo != null) pInfo.Name = sName;
                    return pInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read the saved map.", MessageCategory.Error, null);
                return null;
            }
        }
        public GraphWorkspaceInfo GetSavedWorkspaceInfo(string sName)
        {
            try
            {
                // Unlike reports and maps this passes false and checks for an empty path, so an
                // unset workspace folder yields null quietly instead of failing in Path.Combine.
                string sFilePath = GetSavedWorkspacePath(false);
                if (string.IsNullOrEmpty(sFilePath)) return null;
                string sFileName = Path.Combine(sFilePath, sName + ".json");
                if (!File.Exists(sFileName)) return null;

                using (StreamReader reader = new StreamReader(sFileName))
                {
                    string json = reader.ReadToEnd();
                    var pInfo = JsonConvert.DeserializeObject<GraphWorkspaceInfo>(json);
                    if (pInfo != null) pInfo.Name = sName;
                    return pInfo;
                }
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not read the saved workspace. " + pEx.Message, MessageCategory.Error, null);
                return null;
            }
        }
        /// <summary>
        /// Saves the model's alternative data into the files named by the scenario. Failed
        /// individual writes are not required to fail the call, so true means no exception
        /// occurred, not that every write succeeded. Null inputs and any exception while building
        /// paths give false.
        /// </summary>
        public bool SaveAlternativeModelData(ScenarioInfo pScenarioInfo, WaterModelInfo pModelInfo)
        {
            if (pModelInfo is null) return false;
            if (pScenarioInfo is null) return false;
            try
            {
                return SaveWaterAlternativeModelDataToApprovedTargets(
                    pModelInfo,
                    GetWaterAlternativeTargetPaths(pScenarioInfo),
                    false);
            }
            catch
            {
                return false;
            }
        }
        /// <summary>
        /// Uses the active scenario, so saving follows whichever scenario
        /// AssetRegInfo.ActiveScenario names, defaulting to Base.
        /// </summary>
        public bool SaveAlternativeModelData(WaterModelInfo pModelInfo)
        {
            if (pModelInfo == null) return false;
            var pScenarioInfo = GetActiveScenarioInfo();
            if (pScenarioInfo is null) return false;
            return SaveAlternativeModelData(pScenarioInfo, pModelInfo);
        }
        /// <summary>
        /// Sewer overload: same flow as the water version, using the sewer type map and the SWMM
        /// model.
        /// </summary>
        public bool SaveAlternativeModelData(ScenarioInfo pScenarioInfo, SWMMModelInfo pModelInfo)
        {
            if (pModelInfo is null) return false;
            if (pScenarioInfo is null) return false;
            try
            {
                return SaveSewerAlternativeModelDataToApprovedTargets(
                    pModelInfo,
                    GetSewerAlternativeTargetPaths(pScenarioInfo),
                    false);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Maps alternative type to file path for every type from Junction to Status (Run) that has a
        /// non-blank name in the scenario. With no AlternativeInfo the map is empty, and saving
        /// then writes nothing and reports true.
        /// </summary>
        private IReadOnlyDictionary<int, string> GetWaterAlternativeTargetPaths(ScenarioInfo pScenarioInfo)
        {
            // Keys are the numeric values of WaterAlternativeType, so the map can be passed to the
            // type-neutral save helper.
            var alternativeFiles = new Dictionary<int, string>();
            if (pScenarioInfo?.AlternativeInfo is null)
            {
                return alternativeFiles;
            }

            for (int nType = (int)WaterAlternativeType.Junction;
                nType <= (int)WaterAlternativeType.Status;
                nType++)
            {
                // AlternativeInfo may be shorter than the type range; reaching its end stops the
                // scan rather than indexing past it.
                if (nType >= pScenarioInfo.AlternativeInfo.Length)
                {
                    break;
                }

                string sName = pScenarioInfo.AlternativeInfo[nType]?.Name;
                // Whitespace-only names are skipped here, while the readers only skip null or
                // empty names.
                if (!string.IsNullOrWhiteSpace(sName))
                {
                    alternativeFiles[nType] = GetAlternativeFile(nType, sName);
                }
            }

            // Demand is keyed by its own type and named by DemandSetID rather than by an
            // AlternativeInfo entry, and it only applies when ApplyDemand is set; it replaces any
            // earlier entry under the Demand key.
            if (pScenarioInfo.ApplyDemand && !string.IsNullOrWhiteSpace(pScenarioInfo.DemandSetID))
            {
                alternativeFiles[(int)WaterAlternativeType.Demand] =
                    GetAlternativeFile((int)WaterAlternativeType.Demand, pScenarioInfo.DemandSetID);
            }

            return alternativeFiles;
        }

        /// <summary>
        /// Sewer counterpart of the water target map, covering types Junction to Run, with the
        /// same length cut-off and demand rule.
        /// </summary>
        private IReadOnlyDictionary<int, string> GetSewerAlternativeTargetPaths(ScenarioInfo pScenarioInfo)
        {
            var alternativeFiles = new Dictionary<int, string>();
            if (pScenarioInfo?.AlternativeInfo is null)
            {
                return alternativeFiles;
            }

            for (int nType = (int)SewerAlternativeType.Junction;
                nType <= (int)SewerAlternativeType.Run;
                nType++)
            {
                if (nType >= pScenarioInfo.AlternativeInfo.Length)
                {
                    break;
                }

                // Slots that are null or carry a blank name are left out, so the model only writes
                // alternatives the scenario actually names.
                string sName = pScenarioInfo.AlternativeInfo[nType]?.Name;
                if (!string.IsNullOrWhiteSpace(sName))
                {
                    alternativeFiles[nType] = GetAlternativeFile(nType, sName);
                }
            }

            if (pScenarioInfo.ApplyDemand && !string.IsNullOrWhiteSpace(pScenarioInfo.DemandSetID))
            {
                // Sewer demand uses the same ApplyDemand and DemandSetID rule as water.
                alternativeFiles[(int)SewerAlternativeType.Demand] =
                    GetAlternativeFile((int)SewerAlternativeType.Demand, pScenarioInfo.DemandSetID);
            }

            return alternativeFiles;
        }

        /// <summary>
        /// Writes each mapped alternative into its file in ascending type order. With
        /// requireSuccessfulWrites set, the first false from SaveAlternative stops the loop and
        /// returns false; otherwise a false result is ignored and later types are still written. An
        /// exception stops at that point and returns false, leaving earlier files written.
        /// </summary>
        private static bool SaveWaterAlternativeModelDataToApprovedTargets(
            WaterModelInfo pModelInfo,
            IReadOnlyDictionary<int, string> approvedAlternativeFiles,
            bool requireSuccessfulWrites)
        {
            try
            {
                foreach (var item in approvedAlternativeFiles.OrderBy(item => item.Key))
                {
                    bool saved = pModelInfo.SaveAlternative(
                        (WaterAlternativeType)item.Key,
                        Path.GetFullPath(item.Value));
                    if (!saved && requireSuccessfulWrites) return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Sewer twin of the water writer: same ordering, stop rules and exception handling, with
        /// keys cast to SewerAlternativeType.
        /// </summary>
        private static bool SaveSewerAlternativeModelDataToApprovedTargets(
            SWMMModelInfo pModelInfo,
            IReadOnlyDictionary<int, string> approvedAlternativeFiles,
            bool requireSuccessfulWrites)
        {
            try
            {
                foreach (var item in approvedAlternativeFiles.OrderBy(item => item.Key))
                {
                    bool saved = pModelInfo.SaveAlternative(
                        (SewerAlternativeType)item.Key,
                        Path.GetFullPath(item.Value));
                    if (!saved && requireSuccessfulWrites) return false;
                }

                return true;
            }
            catch
            {
                return false;
            }
        }
        public bool SaveAlternativeModelData(SWMMModelInfo pModelInfo)
        {
            if (pModelInfo == null) return false;
            var pScenarioInfo = GetActiveScenarioInfo();
            if (pScenarioInfo is null) return false;
            return SaveAlternativeModelData(pScenarioInfo, pModelInfo);
        }
        /// <summary>
        /// Loads the scenario's alternatives, Junction through Status, into pModelInfo, then demand
        /// when ApplyDemand and a DemandSetID are set. A null scenario means the active one. An
        /// AlternativeInfo array that is null or shorter than the type range throws and the catch
        /// returns false, but alternatives read before that stay in the model.
        /// </summary>
        public bool ReadAlternativeModelData(WaterModelInfo pModelInfo, ScenarioInfo pScenarioInfo = null)
        {
            if (pModelInfo is null)
                return false;

            if (pScenarioInfo is null)
                pScenarioInfo = GetActiveScenarioInfo();
            if (pScenarioInfo is null)
                return false;

            try
            {
                for (WaterAlternativeType type = WaterAlternativeType.Junction; type <= WaterAlternativeType.Status; type++)
                {
                    // A null slot means no alternative of this type is chosen, so the model keeps
                    // its current data for that type.
                    if (pScenarioInfo.AlternativeInfo[(int)type] is null)
                        continue;

                    string sAlternativeName = pScenarioInfo.AlternativeInfo[(int)type].Name;
                    if (string.IsNullOrEmpty(sAlternativeName))
                        continue;

                    // The file path comes from the same GetAlternativeFile mapping the save path
                    // uses, so reading and saving agree on file names.
                    string sFileName = GetAlternativeFile((int)type, sAlternativeName);
                    pModelInfo.ReadAlternative(type, sFileName);
                }

                // Read demand if needed
                if (pScenarioInfo.ApplyDemand && !string.IsNullOrWhiteSpace(pScenarioInfo.DemandSetID))
                {
                    string demandFile = GetAlternativeFile((int)WaterAlternativeType.Demand, pScenarioInfo.DemandSetID);
                    pModelInfo.ReadAlternative(WaterAlternativeType.Demand, demandFile);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// Sewer counterpart: reads types Junction to Run, then demand under the same ApplyDemand
        /// and DemandSetID rule. Any exception returns false.
        /// </summary>
        public bool ReadAlternativeModelData(SWMMModelInfo pModelInfo, ScenarioInfo pScenarioInfo = null)
        {
            if (pModelInfo is null)
                return false;

            if (pScenarioInfo is null)
                pScenarioInfo = GetActiveScenarioInfo();
            if (pScenarioInfo is null)
                return false;

            try
            {
                // As in the water reader, this indexes AlternativeInfo without a length check, so
                // a short array ends the loop through the catch.
                for (SewerAlternativeType type = SewerAlternativeType.Junction; type <= SewerAlternativeType.Run; type++)
                {
                    if (pScenarioInfo.AlternativeInfo[(int)type] is null)
                        continue;

                    string sAlternativeName = pScenarioInfo.AlternativeInfo[(int)type].Name;
                    if (string.IsNullOrEmpty(sAlternativeName))
                        continue;

                    string sFileName = GetAlternativeFile((int)type, sAlternativeName);
                    pModelInfo.ReadAlternative(type, sFileName);
                }

                // Read demand if needed
                if (pScenarioInfo.ApplyDemand && !string.IsNullOrWhiteSpace(pScenarioInfo.DemandSetID))
                {
                    string demandFile = GetAlternativeFile((int)SewerAlternativeType.Demand, pScenarioInfo.DemandSetID);
                    pModelInfo.ReadAlternative(SewerAlternativeType.Demand, demandFile);
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }
        /// <summary>
        /// An unset active scenario falls back to Base, matching the name used elsewhere for
        /// defaults.
        /// </summary>
        public ScenarioInfo GetActiveScenarioInfo()
        {
            string sName = AssetRegInfo.ActiveScenario;
            if (string.IsNullOrEmpty(sName)) sName = "Base";
            return GetScenarioInfo(sName);
        }
        public ScenarioInfo GetScenarioInfo(string sScenarioName)
        {
            if (string.IsNullOrEmpty(sScenarioName)) return null;
            var pInfos = GetScenarioInfos();
            if (pInfos is null || pInfos.Count < 1) return null;
            // Scenario names match exactly and case-sensitively, and the first match wins if names
            // repeat.
            return pInfos.FirstOrDefault(p => p.Name == sScenarioName);
        }
        public List<ScenarioInfo> GetScenarioInfos()
        {
            try
            {
                string sFilePath = GetAssetDataPath(false);
                // Directory.Exists is false for a null or empty path, so a missing data folder
                // yields the scenario seeds instead of an error.
                if (!Directory.Exists(sFilePath)) return ScenarioInfo.GetScenarioSeeds();

                string sFileName = sFilePath + @"\Scenarios.json";
                if (!File.Exists(sFileName))
                {
                    // The seeds are returned but not saved; they reach disk only through
                    // SaveScenarioInfoToDB.
                    return ScenarioInfo.GetScenarioSeeds();
                }

                using (StreamReader reader = new StreamReader(sFileName))
                {
                    string json = reader.ReadToEnd();
                    // The stored list is returned as parsed, so a file holding null gives a null
                    // list and GetScenarioInfo then returns null.
                    return JsonConvert.DeserializeObject<List<ScenarioInfo>>(json);
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read scenarios.", MessageCategory.Error, null);
                return null;
            }
        }
        /// <summary>
        /// Replaces the whole scenario file with the given list; callers must pass every scenario,
        /// since any scenario left out is dropped from the file.
        /// </summary>
        public bool SaveScenarioInfoToDB(List<ScenarioInfo> pScenarios)
        {
            try
            {
                string sFilePath = GetAssetDataPath(true);
                string fileName = sFilePath + @"\Scenarios.json";
                string json = JsonConvert.SerializeObject(pScenarios, Formatting.Indented);
                File.WriteAllText(fileName, json);
                return true;
            }
            catch (Exception pEx)
            {
                ServiceModule.ShowMsg("Could not save scenario data. " + pEx.Message, MessageCategory.Error, null);
                return false;
            }
        }
        public ScenarioPushInfo GetScenarioPushInfo()
        {
            try
            {
                string sFilePath = GetAssetDataPath(true) + @"\ScenarioPushChangesInfo.json";
                if (!File.Exists(sFilePath))
                {
                    // A missing file gives an empty ScenarioPushInfo, so callers only see null
                    // after a read failure.
                    return new ScenarioPushInfo();
                }

                using (StreamReader reader = new StreamReader(sFilePath))
                {
                    string json = reader.ReadToEnd();
                    return JsonConvert.DeserializeObject<ScenarioPushInfo>(json);
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read scenarion update information.", MessageCategory.Error, null);
                return null;
            }
        }
    }
}
