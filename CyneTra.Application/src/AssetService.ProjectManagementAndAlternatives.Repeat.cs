/*
 * Reads and writes per-asset settings as indented JSON files through Newtonsoft.Json, covering
 * risk sensibility, demand management, project groupings, LOF items, saved selections, reports,
 * maps, scenarios, scenario push data, saved queries and query sets. Most readers follow one
 * pattern: resolve a folder through a GetAssetDataPath overload or a saved-path helper, return a
 * seed, default or empty value when the file is absent, deserialize it otherwise, and on an
 * exception show an error through ServiceModule.ShowMsg and return null. Project management data
 * is stored as one file per named scenario. Its read path resolves a name, then loads and
 * normalizes that file, or migrates two older files into it when it is missing. Alternative model
 * data is handled by the water or SWMM model object itself, with the scenario supplying a file
 * name for each alternative type.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Interface;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water;
using Newtonsoft.Json;

namespace CyneTra.Application
{
    /// <summary>
    /// This is used to implement Application service, set or get asset data.
    /// It implements interface IAssetService
    /// </summary>
    public partial class AssetService : BaseService, IAssetService
    {
        #region Probability Of Failure

        #region Risk Sensibility Mblity

        /// <summary>
        /// Loads the risk sensibility settings of the active asset type from
        /// RiskSensibilityInfo.json in that type's data folder. Returns null when no folder path is
        /// resolved, when reading fails, or when the file content deserializes to null.
        /// </summary>
        public RiskSensibilityInfo GetRiskSensibilityInfo()
        {
            int nAssetType = AssetRegInfo.GetActiveAssetType();

            // The read passes false to GetAssetDataPath, while SaveRiskSensibilityInfo passes true
            // for the same asset type.
            string sDataPath = GetAssetDataPath(nAssetType, false);

            if (string.IsNullOrEmpty(sDataPath))
                return null;

            string sFileName = Path.Combine(sDataPath, "RiskSensibilityInfo.json");

            // A missing file is not an error: callers get a fresh object already named "Base", so
            // a first run yields a usable default rather than null.
            if (!File.Exists(sFileName))
                return new RiskSensibilityInfo { Name = "Base" };

            try
            {
                using (StreamReader sr = new StreamReader(sFileName))
                {
                    string sLines = sr.ReadToEnd();

                    RiskSensibilityInfo info = JsonConvert.DeserializeObject<RiskSensibilityInfo>(sLines);

                    // Whatever name is stored in the file is discarded. Both the default and the
                    // loaded object always come back named "Base".
                    if (info != null) info.Name = "Base";

                    return info;
                }
            }
            catch (Exception)
            {
                // After the message, control falls through to the null return, so null here means
                // either a read failure or an unresolved folder.
                ServiceModule.ShowMsg("Could not read Risk Sensibility data.", MessageCategory.Error, null);
            }

            return null;
        }

        /// <summary>
        /// Writes the settings of the active asset type to RiskSensibilityInfo.json, replacing any
        /// previous file. Returns false without a message when the folder path is empty, and false
        /// with the exception text shown when serialization or writing fails.
        /// </summary>
        public bool SaveRiskSensibilityInfo(RiskSensibilityInfo pDataInfo)
        {
            int nAssetType = AssetRegInfo.GetActiveAssetType();

            string sDataPath = GetAssetDataPath(nAssetType, true);

            if (string.IsNullOrEmpty(sDataPath))
                return false;

            string sFileName = Path.Combine(sDataPath, "RiskSensibilityInfo.json");

            try
            {
                // The whole object is serialized and written in one step, so the file always holds
                // a single complete snapshot rather than merged edits.
                string dataString = JsonConvert.SerializeObject(pDataInfo, Formatting.Indented);

                File.WriteAllText(sFileName, dataString);

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save Risk Sensibility data. " + ex.Message, MessageCategory.Error, null);
            }

            return false;
        }

        #endregion

        #region Demand Management Info

        /// <summary>
        /// Writes the demand manager settings to DemandManagerSettings.json in the folder from
        /// GetAssetDataPath(true), overwriting any earlier file. Any failure is reported with the
        /// exception text and yields false.
        /// </summary>
        public bool SaveDemandManagementInfo(DemandManagementInfo pDemandMgrInfo)
        {
            try
            {
                string fileName = GetAssetDataPath(true) + "\\DemandManagerSettings.json";

                var saveString = JsonConvert.SerializeObject(pDemandMgrInfo, Formatting.Indented);

                System.IO.File.WriteAllText(fileName, saveString);

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save Demand Manager settings. " + ex.Message, MessageCategory.Error, null);
            }

            return false;
        }

        /// <summary>
        /// Reads DemandManagerSettings.json from the same folder that SaveDemandManagementInfo
        /// writes to. A missing file yields a new default DemandManagementInfo, and a read or parse
        /// failure yields null after an error message.
        /// </summary>
        public DemandManagementInfo GetDemandManagementInfo()
        {
            try
            {
                string fileName = GetAssetDataPath(true) + "\\DemandManagerSettings.json";

                if (!System.IO.File.Exists(fileName))
                {
                    var info = new DemandManagementInfo();
                    return info;
                }

                using (System.IO.StreamReader sr = new System.IO.StreamReader(fileName))
                {
                    var allLines = sr.ReadToEnd();

                    var tempDemandManagerInfo =
                        JsonConvert.DeserializeObject<DemandManagementInfo>(allLines);

                    // The deserialized value is returned as it is. No defaults are filled in here,
                    // unlike the project management readers below.
                    return tempDemandManagerInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read Demand Manager settings.", MessageCategory.Error, null);
            }

            return null;
        }

        #endregion

        #region ProjectGroupingInfo

        /// <summary>
        /// Replaces only the groupings of the current project management scenario and keeps its
        /// projects. If no scenario can be loaded, a new "Base" scenario is created first. For
        /// example, passing null stores an empty list, and SaveProjectManagementInfoToDB then swaps
        /// that empty list for the seed groupings before writing.
        /// </summary>
        public bool SaveProjectGroupInfosToDB(List<ProjectGrouping> pList)
        {
            var pInfo = GetProjectManagementInfo();

            if (pInfo == null)
                pInfo = CreateDefaultProjectManagementInfo(GetDefaultProjectManagementScenarioName());

            pInfo.Groupings = pList ?? new List<ProjectGrouping>();

            return SaveProjectManagementInfoToDB(pInfo);
        }

        /// <summary>
        /// Returns the groupings of the current scenario. The seed list from
        /// ProjectGrouping.GetProjectGroupingSeeds is returned when there is no scenario or when
        /// its grouping list is null or empty.
        /// </summary>
        public List<ProjectGrouping> GetProjectGroupInfos()
        {
            var pInfo = GetProjectManagementInfo();

            // The seeds returned on this path are not written to disk. Nothing is saved until a
            // save method is called.
            if (pInfo == null || pInfo.Groupings == null || pInfo.Groupings.Count < 1)
                return ProjectGrouping.GetProjectGroupingSeeds();

            return pInfo.Groupings;
        }

        /// <summary>
        /// Replaces only the project list of the current scenario, leaving its groupings as loaded,
        /// and saves the scenario. A null list is stored as an empty list.
        /// </summary>
        public bool SaveProjectGroupsToDB(List<ProjectContainer> pList)
        {
            var pInfo = GetProjectManagementInfo();

            if (pInfo == null)
                pInfo = CreateDefaultProjectManagementInfo(GetDefaultProjectManagementScenarioName());

            pInfo.Projects = pList ?? new List<ProjectContainer>();

            return SaveProjectManagementInfoToDB(pInfo);
        }

        /// <summary>
        /// Unlike GetProjectGroupInfos, this has no fallback: it returns null whenever
        /// GetProjectManagementInfo returns null.
        /// </summary>
        public List<ProjectContainer> GetProjectGroups()
        {
            var pInfo = GetProjectManagementInfo();

            return pInfo?.Projects;
        }

        /// <summary>
        /// The scenario name used whenever no name is given and no active project grouping name is
        /// found.
        /// </summary>
        private string GetDefaultProjectManagementScenarioName()
        {
            return "Base";
        }

        /// <summary>
        /// Builds an in-memory scenario with the seed groupings and an empty project list, without
        /// writing it to disk.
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
        /// Reads the two older per-folder files, ProjectGroupSettings.json and ProjectGroups.json,
        /// into one ProjectManagementInfo named sName, or "Base" when sName is empty. Returns null
        /// when neither file exists, when the folder is unresolved, or when reading fails.
        /// </summary>
        private ProjectManagementInfo GetLegacyProjectManagementInfo(string sName = "")
        {
            try
            {
                string dataPath = GetAssetDataPath(true);

                if (string.IsNullOrEmpty(dataPath))
                    return null;

                string fileGroupSettingsName = Path.Combine(dataPath, "ProjectGroupSettings.json");
                string fileGroupName = Path.Combine(dataPath, "ProjectGroups.json");

                // Both files are optional, but at least one must exist. If only one exists, the
                // other part keeps the defaults set by CreateDefaultProjectManagementInfo.
                if (!File.Exists(fileGroupSettingsName) && !File.Exists(fileGroupName))
                    return null;

                var pInfo = CreateDefaultProjectManagementInfo(string.IsNullOrEmpty(sName) ? GetDefaultProjectManagementScenarioName() : sName);

                if (File.Exists(fileGroupSettingsName))
                {
                    using (StreamReader sr = new StreamReader(fileGroupSettingsName))
                    {
                        var allLines = sr.ReadToEnd();

                        var tempInfoList = JsonConvert.DeserializeObject<List<ProjectGrouping>>(allLines);

                        // An empty stored grouping list is ignored so the seeds stay in place. An
                        // empty project list, by contrast, is accepted below because only null is
                        // rejected there.
                        if (tempInfoList != null && tempInfoList.Count > 0)
                            pInfo.Groupings = tempInfoList;
                    }
                }

                if (File.Exists(fileGroupName))
                {
                    using (StreamReader sr = new StreamReader(fileGroupName))
                    {
                        var allLines = sr.ReadToEnd();

                        var tempInfoList = JsonConvert.DeserializeObject<List<ProjectContainer>>(allLines);

                        if (tempInfoList != null)
                            pInfo.Projects = tempInfoList;
                    }
                }

                return pInfo;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not read project group data. " + ex.Message, MessageCategory.Error, null);
            }

            return null;
        }

        /// <summary>
        /// Returns the scenario stored as "&lt;name&gt;.json" in the ProjectGrouping folder of the
        /// given asset type. If that file is absent or deserializes to null, it falls back to the
        /// legacy files. Read and parse exceptions are not caught here; they propagate to
        /// GetProjectManagementInfo.
        /// </summary>
        private ProjectManagementInfo EnsureProjectManagementInfo(int nAssetType, string sName)
        {
            if (string.IsNullOrEmpty(sName))
                sName = GetDefaultProjectManagementScenarioName();

            string pFolder = GetAssetDataPath(nAssetType, AssetNameType.ProjectGrouping, true);
            string pFileName = Path.Combine(pFolder, sName + ".json");

            if (File.Exists(pFileName))
            {
                using (StreamReader sr = new StreamReader(pFileName))
                {
                    var allLines = sr.ReadToEnd();

                    var tempInfo = JsonConvert.DeserializeObject<ProjectManagementInfo>(allLines);

                    if (tempInfo != null)
                    {
                        // The file name, not the stored Name property, decides the scenario name.
                        // Null or empty groupings and a null project list are then filled in so
                        // callers can use the collections directly.
                        tempInfo.Name = sName;

                        if (tempInfo.Groupings == null || tempInfo.Groupings.Count < 1)
                            tempInfo.Groupings = ProjectGrouping.GetProjectGroupingSeeds();

                        if (tempInfo.Projects == null)
                            tempInfo.Projects = new List<ProjectContainer>();

                        return tempInfo;
                    }
                }
            }

            // Migration step: legacy data found under any requested name is written out as
            // "<name>.json" right away. The next call therefore reads the new file, and the legacy
            // files are left in place.
            var pLegacy = GetLegacyProjectManagementInfo(sName);

            if (pLegacy != null)
            {
                SaveProjectManagementInfoToDB(nAssetType, pLegacy);
                return pLegacy;
            }

            // Null here means neither the scenario file nor any legacy file holds data.
            return null;
        }

        /// <summary>
        /// Lists the scenario names for an asset type, taken from the file names in its
        /// ProjectGrouping analysis folder. When that folder has no files, legacy data is migrated
        /// under "Base" and that single name is returned. Otherwise the method returns null, which
        /// it also does after an error message.
        /// </summary>
        public string[] GetProjectManagementScenarioNames(int nAssetType)
        {
            try
            {
                var pAssetFiles = GetAssetAnalysisFiles(nAssetType, AssetNameType.ProjectGrouping);

                if (pAssetFiles != null && pAssetFiles.Length > 0)
                {
                    // Names are file names without extension, with empty results dropped. Their
                    // order is whatever order GetAssetAnalysisFiles returns.
                    return pAssetFiles
                        .Select(Path.GetFileNameWithoutExtension)
                        .Where(p => !string.IsNullOrEmpty(p))
                        .ToArray();
                }

                var pLegacy = GetLegacyProjectManagementInfo(GetDefaultProjectManagementScenarioName());

                if (pLegacy != null)
                {
                    SaveProjectManagementInfoToDB(nAssetType, pLegacy);
                    return new[] { pLegacy.Name };
                }

                return null;
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read project management scenarios.", MessageCategory.Error, null);
            }

            return null;
        }

        /// <summary>
        /// Produces the first "GroupN" name, counting from 1, that no existing scenario uses,
        /// comparing names without regard to case. For example, with existing names "Base",
        /// "group1" and "Group2", the method returns "Group3".
        /// </summary>
        public string GetNextProjectManagementScenarioName(int nAssetType)
        {
            var pNames = GetProjectManagementScenarioNames(nAssetType);

            // The case-insensitive set makes "GROUP1" block "Group1" as well.
            var pExisting = new HashSet<string>(StringComparer.OrdinalIgnoreCase);

            if (pNames != null)
            {
                foreach (var sName in pNames)
                {
                    if (!string.IsNullOrEmpty(sName))
                        pExisting.Add(sName);
                }
            }

            int nIndex = 1;
            string sFinal = "Group" + nIndex;

            while (pExisting.Contains(sFinal))
            {
                nIndex++;
                sFinal = "Group" + nIndex;
            }

            return sFinal;
        }

        /// <summary>
        /// Uses the active asset type and an empty name, so the name is resolved from the active
        /// analysis name or the "Base" default.
        /// </summary>
        public ProjectManagementInfo GetProjectManagementInfo()
        {
            return GetProjectManagementInfo(AssetRegInfo.GetActiveAssetType(), "");
        }

        public ProjectManagementInfo GetProjectManagementInfo(string sName)
        {
            return GetProjectManagementInfo(AssetRegInfo.GetActiveAssetType(), sName);
        }

        /// <summary>
        /// Resolves the scenario name in order: the given name, then the active ProjectGrouping
        /// analysis name for the asset type, then "Base". It then loads or migrates that scenario.
        /// Any exception from loading or migration is caught here, reported, and turned into null.
        /// </summary>
        public ProjectManagementInfo GetProjectManagementInfo(int nAssetType, string sName)
        {
            try
            {
                if (string.IsNullOrEmpty(sName))
                    sName = GetActiveAssetAnalysisName(nAssetType, AssetNameType.ProjectGrouping);

                if (string.IsNullOrEmpty(sName))
                    sName = GetDefaultProjectManagementScenarioName();

                return EnsureProjectManagementInfo(nAssetType, sName);
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read project grouping settings.", MessageCategory.Error, null);
            }

            return null;
        }

        /// <summary>
        /// Saves to the active asset type's ProjectGrouping folder under the scenario's own Name.
        /// </summary>
        public bool SaveProjectManagementInfoToDB(ProjectManagementInfo pInfo)
        {
            return SaveProjectManagementInfoToDB(AssetRegInfo.GetActiveAssetType(), pInfo);
        }

        /// <summary>
        /// Writes pInfo to "&lt;Name&gt;.json" in the asset type's ProjectGrouping folder. Returns
        /// false without a message when pInfo or its name is missing.
        /// </summary>
        public bool SaveProjectManagementInfoToDB(int nAssetType, ProjectManagementInfo pInfo)
        {
            try
            {
                if (pInfo == null || string.IsNullOrEmpty(pInfo.Name))
                    return false;

                // pInfo is modified in place before serializing. Callers see the seed groupings
                // and an empty project list on their own object after the call.
                if (pInfo.Groupings == null || pInfo.Groupings.Count < 1)
                    pInfo.Groupings = ProjectGrouping.GetProjectGroupingSeeds();

                if (pInfo.Projects == null)
                    pInfo.Projects = new List<ProjectContainer>();

                string pFolder = GetAssetDataPath(nAssetType, AssetNameType.ProjectGrouping, true);
                // The file name comes from pInfo.Name, so changing Name and saving creates a new
                // file; the file under the old name is not removed.
                string pFileName = Path.Combine(pFolder, pInfo.Name + ".json");

                var pOut = JsonConvert.SerializeObject(pInfo, Formatting.Indented);
                System.IO.File.WriteAllText(pFileName, pOut);

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save project grouping settings. " + ex.Message, MessageCategory.Error, null);
            }

            return false;
        }

        #endregion

        /// <summary>
        /// Reads the LOF settings from LOFSettings.json. A missing file returns
        /// LOFItemInfo.GetLOFSeeds(), and a failure returns null after a message. A file holding an
        /// empty list is returned as that empty list, not as the seeds.
        /// </summary>
        public List<COFItemInfo> GetLOFItemInfos()
        {
            try
            {
                string fileName = GetAssetDataPath(true) + "\\LOFSettings.json";

                if (!System.IO.File.Exists(fileName))
                    return LOFItemInfo.GetLOFSeeds();

                using (System.IO.StreamReader sr = new System.IO.StreamReader(fileName))
                {
                    var allLines = sr.ReadToEnd();

                    var tempInfoList =
                        JsonConvert.DeserializeObject<List<COFItemInfo>>(allLines);

                    if (tempInfoList != null && tempInfoList.Count > 0)
                    {
                        foreach (var pItemInfo in tempInfoList)
                        {
                            // Only items that are not unique-value and have classes are reordered.
                            // For example, classes with Breaker values 5, 1 and 3 come back in the
                            // order 1, 3, 5. Unique-value items keep their stored order.
                            if (!pItemInfo.UniqueValue &&
                                pItemInfo.Classes != null &&
                                pItemInfo.Classes.Count > 0)
                            {
                                pItemInfo.Classes = pItemInfo.Classes.OrderBy(p => p.Breaker).ToList();
                            }
                        }
                    }

                    return tempInfoList;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read LOF Settings.", MessageCategory.Error, null);
            }

            return null;
        }

        #endregion

        #region Analysis Data Management

        #region Selection

        /// <summary>
        /// Loads a saved selection from the Selection subfolder, named "&lt;sName&gt;.json".
        /// Returns null when the file is missing, without a message, and null after a message when
        /// reading fails.
        /// </summary>
        public SelectionInfo GetSelectionInfo(string sName)
        {
            try
            {
                string fileName = GetAssetDataPath(true) + "\\Selection\\" + sName + ".json";

                if (!System.IO.File.Exists(fileName))
                {
                    return null;
                }

                using (System.IO.StreamReader sr = new System.IO.StreamReader(fileName))
                {
                    var allLines = sr.ReadToEnd();

                    var tempInfo =
                        JsonConvert.DeserializeObject<SelectionInfo>(allLines);

                    // The requested name overwrites the stored one, so the file name is what
                    // identifies a selection. The same rule applies to saved reports and maps
                    // below.
                    if (tempInfo != null)
                        tempInfo.Name = sName;

                    return tempInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read the saved selection.", MessageCategory.Error, null);
            }

            return null;
        }

        #endregion

        #region Report

        /// <summary>
        /// Loads a saved report named "&lt;sName&gt;.json" from the folder given by
        /// GetSavedReportPath(true). A missing file gives null silently, and a read error gives
        /// null after a message.
        /// </summary>
        public ReportInfo GetSavedReportInfo(string sName)
        {
            try
            {
                string dataPath = GetSavedReportPath(true);

                string fileName = Path.Combine(dataPath, $"{sName}.json");

                if (!File.Exists(fileName))
                {
                    return null;
                }

                using (StreamReader sr = new StreamReader(fileName))
                {
                    var allLines = sr.ReadToEnd();

                    var tempInfo =
                        JsonConvert.DeserializeObject<ReportInfo>(allLines);

                    if (tempInfo != null)
                        tempInfo.Name = sName;

                    return tempInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read the saved report.", MessageCategory.Error, null);
            }

            return null;
        }

        #endregion

        #region Map

        /// <summary>
        /// Loads a saved map display named "&lt;sName&gt;.json" from the folder given by
        /// GetSavedMapPath(true), following the same missing-file and error rules as
        /// GetSavedReportInfo.
        /// </summary>
        public MapDisplayInfo GetSavedMapInfo(string sName)
        {
            try
            {
                string dataPath = GetSavedMapPath(true);

                string fileName = Path.Combine(dataPath, $"{sName}.json");

                if (!File.Exists(fileName))
                {
                    return null;
                }

                using (StreamReader sr = new StreamReader(fileName))
                {
                    var allLines = sr.ReadToEnd();

                    var tempInfo =
                        JsonConvert.DeserializeObject<MapDisplayInfo>(allLines);

                    if (tempInfo != null)
                        tempInfo.Name = sName;

                    return tempInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read the saved map.", MessageCategory.Error, null);
            }

            return null;
        }

        #endregion

        #region Alternative

        #region Water

        /// <summary>
        /// Has the water model write each alternative named in the scenario to its own file, then
        /// the demand set when the scenario applies demand. Returns false for a null model or
        /// scenario, and false with no message when any write throws. Alternatives written before
        /// the exception stay written.
        /// </summary>
        public bool SaveAlternativeModelData(ScenarioInfo pScenarioInfo, WaterModelInfo pModelInfo)
        {
            if (pModelInfo == null)
                return false;

            if (pScenarioInfo == null)
                return false;

            try
            {
                // Walks every enum value from 0 through WaterQuality inclusive and uses each as an
                // index into AlternativeInfo. Slots that are null or have no name are skipped, so
                // only named alternatives produce files.
                for (WaterAlternativeType eType = 0; eType <= WaterAlternativeType.WaterQuality; eType++)
                {
                    if (pScenarioInfo.AlternativeInfo[(int)eType] == null
                        || string.IsNullOrEmpty(pScenarioInfo.AlternativeInfo[(int)eType].Name))
                    {
                        continue;
                    }

                    string sFileName = GetAlternativeFile((int)eType, pScenarioInfo.AlternativeInfo[(int)eType].Name);

                    pModelInfo.SaveAlternative(eType, sFileName);
                }

                // The demand alternative's file is named by DemandSetID, not by an AlternativeInfo
                // entry. It is written only when ApplyDemand is set and the ID is not blank.
                if (pScenarioInfo.ApplyDemand)
                {
                    if (!string.IsNullOrWhiteSpace(pScenarioInfo.DemandSetID))
                    {
                        var sFileName = GetAlternativeFile((int)WaterAlternativeType.Demand,
                            pScenarioInfo.DemandSetID);

                        pModelInfo.SaveAlternative(WaterAlternativeType.Demand, sFileName);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Saves the water alternatives for the active scenario. Returns false when no active
        /// scenario can be found.
        /// </summary>
        public bool SaveAlternativeModelData(WaterModelInfo pModelInfo)
        {
            if (pModelInfo == null)
                return false;

            var pScenario = GetActiveScenarioInfo();

            if (pScenario == null)
                return false;

            return SaveAlternativeModelData(pScenario, pModelInfo);
        }

        #endregion

        #region Sewer 

        /// <summary>
        /// Mirrors the water overload for a SWMM model, looping over SewerAlternativeType from 0
        /// through WaterQuality. The integer value of each sewer type is what goes to
        /// GetAlternativeFile and what indexes AlternativeInfo.
        /// </summary>
        public bool SaveAlternativeModelData(ScenarioInfo pScenarioInfo, SWMMModelInfo pModelInfo)
        {
            if (pModelInfo == null)
                return false;

            if (pScenarioInfo == null)
                return false;

            try
            {
                for (SewerAlternativeType eType = 0; eType <= SewerAlternativeType.WaterQuality; eType++)
                {
                    if (pScenarioInfo.AlternativeInfo[(int)eType] == null
                        || string.IsNullOrEmpty(pScenarioInfo.AlternativeInfo[(int)eType].Name))
                    {
                        continue;
                    }

                    string sFileName = GetAlternativeFile((int)eType, pScenarioInfo.AlternativeInfo[(int)eType].Name);

                    pModelInfo.SaveAlternative(eType, sFileName);
                }

                if (pScenarioInfo.ApplyDemand)
                {
                    if (!string.IsNullOrWhiteSpace(pScenarioInfo.DemandSetID))
                    {
                        var sFileName = GetAlternativeFile((int)SewerAlternativeType.Demand,
                            pScenarioInfo.DemandSetID);

                        pModelInfo.SaveAlternative(SewerAlternativeType.Demand, sFileName);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// Saves the SWMM alternatives for the active scenario. Returns false when the model is
        /// null or no active scenario resolves.
        /// </summary>
        public bool SaveAlternativeModelData(SWMMModelInfo pModelInfo)
        {
            if (pModelInfo == null)
                return false;

            var pScenario = GetActiveScenarioInfo();

            if (pScenario == null)
                return false;

            return SaveAlternativeModelData(pScenario, pModelInfo);
        }

        #endregion

        #region Read

        /// <summary>
        /// Reverse of the water save. It asks the model to read each named alternative file, and
        /// the demand set when applied, using the given scenario or the active one when none is
        /// passed. Any exception stops reading and returns false without a message, leaving the
        /// model partly loaded.
        /// </summary>
        public bool ReadAlternativeModelData(WaterModelInfo pModelInfo, ScenarioInfo pScenarioInfo = null)
        {
            if (pModelInfo == null)
                return false;

            if (pScenarioInfo == null) pScenarioInfo = GetActiveScenarioInfo();

            if (pScenarioInfo == null)
                return false;

            try
            {
                for (WaterAlternativeType eType = 0; eType <= WaterAlternativeType.WaterQuality; eType++)
                {
                    if (pScenarioInfo.AlternativeInfo[(int)eType] == null
                        || string.IsNullOrEmpty(pScenarioInfo.AlternativeInfo[(int)eType].Name))
                    {
                        continue;
                    }

                    string sFileName = GetAlternativeFile((int)eType, pScenarioInfo.AlternativeInfo[(int)eType].Name);

                    pModelInfo.ReadAlternative(eType, sFileName);
                }

                if (pScenarioInfo.ApplyDemand)
                {
                    if (!string.IsNullOrWhiteSpace(pScenarioInfo.DemandSetID))
                    {
                        var sFileName = GetAlternativeFile((int)WaterAlternativeType.Demand,
                            pScenarioInfo.DemandSetID);

                        pModelInfo.ReadAlternative(WaterAlternativeType.Demand, sFileName);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        /// <summary>
        /// SWMM counterpart of the water read, with the same scenario fallback, skip rules and
        /// silent false on an exception.
        /// </summary>
        public bool ReadAlternativeModelData(SWMMModelInfo pModelInfo, ScenarioInfo pScenarioInfo = null)
        {
            if (pModelInfo == null)
                return false;

            if (pScenarioInfo == null) pScenarioInfo = GetActiveScenarioInfo();

            if (pScenarioInfo == null)
                return false;

            try
            {
                for (SewerAlternativeType eType = 0; eType <= SewerAlternativeType.WaterQuality; eType++)
                {
                    if (pScenarioInfo.AlternativeInfo[(int)eType] == null
                        || string.IsNullOrEmpty(pScenarioInfo.AlternativeInfo[(int)eType].Name))
                    {
                        continue;
                    }

                    string sFileName = GetAlternativeFile((int)eType, pScenarioInfo.AlternativeInfo[(int)eType].Name);

                    pModelInfo.ReadAlternative(eType, sFileName);
                }

                if (pScenarioInfo.ApplyDemand)
                {
                    if (!string.IsNullOrWhiteSpace(pScenarioInfo.DemandSetID))
                    {
                        var sFileName = GetAlternativeFile((int)SewerAlternativeType.Demand,
                            pScenarioInfo.DemandSetID);

                        pModelInfo.ReadAlternative(SewerAlternativeType.Demand, sFileName);
                    }
                }

                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        #endregion

        #region Scenario

        /// <summary>
        /// An empty active scenario name is treated as "Base". The result is null if no scenario
        /// with that name is stored.
        /// </summary>
        public ScenarioInfo GetActiveScenarioInfo()
        {
            string sScenarioName = AssetRegInfo.ActiveScenario;

            if (string.IsNullOrEmpty(sScenarioName))
                sScenarioName = "Base";

            return GetScenarioInfo(sScenarioName);
        }

        public ScenarioInfo GetScenarioInfo(string sScenarioName)
        {
            if (string.IsNullOrEmpty(sScenarioName))
                return null;

            var data = GetScenarioInfos();

            if (data == null || data.Count < 1)
                return null;

            // The match is exact and case-sensitive, unlike the query lookups, which compare names
            // in upper case.
            return data.FirstOrDefault(p => p.Name == sScenarioName);
        }

        /// <summary>
        /// Reads all scenarios from Scenarios.json. The seed list from
        /// ScenarioInfo.GetScenarioSeeds is returned when the data folder or the file does not
        /// exist, and null is returned after a message when reading fails.
        /// </summary>
        public List<ScenarioInfo> GetScenarioInfos()
        {
            try
            {
                string dataPath = GetAssetDataPath(false);

                // Directory.Exists returns false for a null or empty path, so an unresolved folder
                // also falls back to the seeds.
                if (!Directory.Exists(dataPath))
                    return ScenarioInfo.GetScenarioSeeds();

                string fileName = dataPath + "\\Scenarios.json";

                if (!File.Exists(fileName))
                {
                    return ScenarioInfo.GetScenarioSeeds();
                }

                using (StreamReader sr = new StreamReader(fileName))
                {
                    var allLines = sr.ReadToEnd();

                    var tempDemandManagerInfo =
                        JsonConvert.DeserializeObject<List<ScenarioInfo>>(allLines);

                    return tempDemandManagerInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read scenarios.", MessageCategory.Error, null);
            }

            return null;
        }

        /// <summary>
        /// Overwrites Scenarios.json with the whole list. A caller changing one scenario must pass
        /// every scenario, or the others are dropped from the file.
        /// </summary>
        public bool SaveScenarioInfoToDB(List<ScenarioInfo> pScenarios)
        {
            try
            {
                string fileName = GetAssetDataPath(true) + "\\Scenarios.json";

                string sValue = JsonConvert.SerializeObject(pScenarios, Formatting.Indented);

                File.WriteAllText(fileName, sValue);
                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save scenario data. " + ex.Message, MessageCategory.Error, null);
            }

            return false;
        }

        /// <summary>
        /// Reads ScenarioPushChangesInfo.json. A missing file gives a new default ScenarioPushInfo,
        /// and a read failure gives null after a message.
        /// </summary>
        public ScenarioPushInfo GetScenarioPushInfo()
        {
            try
            {
                string fileName = GetAssetDataPath(true) + "\\ScenarioPushChangesInfo.json";

                if (!File.Exists(fileName))
                {
                    var tempInfo = new ScenarioPushInfo();
                    return tempInfo;
                }

                using (StreamReader sr = new StreamReader(fileName))
                {
                    var allLines = sr.ReadToEnd();

                    var tempDemandManagerInfo =
                        JsonConvert.DeserializeObject<ScenarioPushInfo>(allLines);

                    return tempDemandManagerInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read scenarion update information.", MessageCategory.Error, null);
            }

            return null;
        }

        /// <summary>
        /// Overwrites ScenarioPushChangesInfo.json with the given object, reporting and returning
        /// false on failure.
        /// </summary>
        public bool SaveScenarioPushInfoToDB(ScenarioPushInfo pDataInfo)
        {
            try
            {
                string fileName = GetAssetDataPath(true) + "\\ScenarioPushChangesInfo.json";

                var saveString = JsonConvert.SerializeObject(pDataInfo, Formatting.Indented);

                File.WriteAllText(fileName, saveString);

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save scenarion update information. " + ex.Message, MessageCategory.Error, null);
            }

            return false;
        }

        #endregion

        #region SaveQuery Tool

        /// <summary>
        /// Finds a saved query by name, comparing both names in upper case so that "pipes" matches
        /// "PIPES". Any exception is swallowed without a message, including one from a null sName
        /// or a stored query with a null name, and the method then returns null.
        /// </summary>
        public QueryInfo GetQueryInfo(string sName)
        {
            try
            {
                var savedQueries = GetQueryInfos();

                if (savedQueries == null || savedQueries.Count < 1)
                    return null;

                return savedQueries.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
            }
            catch (Exception)
            {
            }

            return null;
        }

        public List<QueryInfo> GetQueryInfos()
        {
            try
            {
                string dataPath = GetAssetDataPath(false);
                // An unresolved or missing data folder, like a missing file, yields an empty list
                // rather than null. Null is returned only after a read error.
                if (!Directory.Exists(dataPath)) return new List<QueryInfo>();
                string fileName = dataPath + "\\SavedQueries.json";
                if (!File.Exists(fileName))
                {
                    return new List<QueryInfo>();
                }

                using (StreamReader sr = new StreamReader(fileName))
                {
                    var allLines = sr.ReadToEnd();

                    var tempInfo = JsonConvert.DeserializeObject<List<QueryInfo>>(allLines);

                    return tempInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read save queries.", MessageCategory.Error, null);
            }

            return null;
        }

        /// <summary>
        /// Filters the saved queries to one asset type. It returns null when reading failed, so
        /// callers must handle null and an empty list separately.
        /// </summary>
        public List<QueryInfo> GetQueryInfos(int nAssetType)
        {
            var infos = GetQueryInfos();

            if (infos == null)
                return null;

            return infos.Where(p => p.AssetType == nAssetType).ToList();
        }

        /// <summary>
        /// Overwrites SavedQueries.json with the full list, which holds queries of all asset types
        /// together.
        /// </summary>
        public bool SaveQueryInfoToDB(List<QueryInfo> pSavedQuries)
        {
            try
            {
                string fileName = GetAssetDataPath(true) + "\\SavedQueries.json";

                var allLines = JsonConvert.SerializeObject(pSavedQuries, Formatting.Indented);

                System.IO.File.WriteAllText(fileName, allLines);

                return true;
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save saved query data. " + ex.Message, MessageCategory.Error, null);
            }

            return false;
        }

        #endregion

        #region QuerySets Tool

        /// <summary>
        /// Finds a saved query set by name with the same upper-case comparison and silent
        /// null-on-exception behaviour as GetQueryInfo.
        /// </summary>
        public QuerySetInfo GetQuerySetInfo(string sName)
        {
            try
            {
                var savedSets = GetQuerySetInfos();

                if (savedSets == null || savedSets.Count < 1)
                    return null;

                return savedSets.FirstOrDefault(p => p.Name.ToUpper() == sName.ToUpper());
            }
            catch (Exception)
            {
            }

            return null;
        }

        /// <summary>
        /// Reads SavedQuerySets.json, returning an empty list when the folder or file is missing
        /// and null after a message when reading fails.
        /// </summary>
        public List<QuerySetInfo> GetQuerySetInfos()
        {
            try
            {
                string dataPath = GetAssetDataPath(false);
                if (!Directory.Exists(dataPath)) return new List<QuerySetInfo>();
                string fileName = dataPath + "\\SavedQuerySets.json";

                if (!File.Exists(fileName))
                {
                    return new List<QuerySetInfo>();
                }

                using (StreamReader sr = new StreamReader(fileName))
                {
                    var allLines = sr.ReadToEnd();

                    var tempInfo = JsonConvert.DeserializeObject<List<QuerySetInfo>>(allLines);

                    return tempInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read query sets.", MessageCategory.Error, null);
            }

            return null;
        }
        #endregion

        #endregion

        #endregion

    }
}
