/*
 * Finds the folders and files that belong to the current asset register and reads and writes the
 * JSON documents kept there. The root folder is the AssetRegInfo's AssetDataPath when it is set,
 * otherwise the project folder from ProjectService. The MSX, 2D model, temperature, RDII
 * calibration, RDII sensitivity and subcatchment calibration folders are subfolders of that root,
 * found through GetAssetDataPath. Most of these groups pair a path method, which creates the
 * folder only when asked, with list, read, save and delete methods; read and save failures are
 * reported through ServiceModule.ShowMsg. Replacing AssetRegInfo with a different object raises
 * ContextRevision, and each constructor stores itself as the static instance that GetInstance
 * returns.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using CyneTra.Core.Info;
using CyneTra.Core.Utl;
using CyneTra.Core.Water.MSX;
using CyneTra.EntityFrameworkCore;
using Prism.Events;

namespace CyneTra.Application
{
    public partial class AssetService : BaseService, IAssetService
    {
        private const string ProjectManagementFolderName = "ProjectManagement";
        private const string LegacyProjectManagementFolderName = "Project";

        /// <summary>
        /// Holds the current asset register; every path method below reads its AssetDataPath,
        /// ModelPath or IsWater() through the AssetRegInfo property.
        /// </summary>
        private AssetRegInfo m_pAssetRegInfo;
        public AssetRegInfo AssetRegInfo { 
            get
            {
                return m_pAssetRegInfo;
            }
            set
            {
                // The revision rises only when a different object is assigned, compared by
                // reference. Reassigning the same object, or changing a property on it, leaves
                // ContextRevision unchanged.
                if(!ReferenceEquals(m_pAssetRegInfo, value))
                {
                    // The counter starts at 1, and each constructor assigns a new AssetRegInfo
                    // over a null field, so ContextRevision is 2 once construction finishes.
                    Interlocked.Increment(ref m_contextRevision);
                }
                m_pAssetRegInfo = value;
            }
        }
        /// <summary>
        /// This field initializer runs before either constructor body, so the constructor's first
        /// AssetRegInfo assignment increments from 1.
        /// </summary>
        private long m_contextRevision = 1;
        /// <summary>
        /// Interlocked.Read gives an untorn 64-bit read even on a 32-bit process, to match the
        /// Interlocked.Increment in the setter.
        /// </summary>
        public long ContextRevision => Interlocked.Read(ref m_contextRevision);
        /// <summary>
        /// Set while a map display simulation is being prepared for a flood viewer export; the
        /// export clears it after every capture attempt.
        /// </summary>
        public bool IsSimulationInProgress { get; private set; }
        public void SetSimulationInProgress(bool bInProgress) => IsSimulationInProgress = bInProgress;
        public LiveSelectInfo LiveSelectInfo { get; set; }
        
        public bool IsDigitalTwinDirty { get; set; } = false;

        private CyneTraDbContext m_pDBContext = null;

        private IEventAggregator m_pEventAggregator;
        
        /// <summary>
        /// Cleared to null by ResetAssetAnalysisData and ResetInspectionData.
        /// </summary>
        private Core.Survey.PipeInspectionInfo m_pPipeInspInfo = null;

        /// <summary>
        /// Cleared to null by ResetAssetAnalysisData and ResetRiskData.
        /// </summary>
        private Core.Risk.RiskInfo m_pRiskInfo = null;

        private static AssetService m_pService;
        /// <summary>
        /// Returns whichever instance was constructed most recently, or null if no constructor has
        /// run yet.
        /// </summary>
        public static AssetService GetInstance()
        {
            return m_pService;
        }

        public AssetService(IEventAggregator eventAggregator)
        {
            AssetRegInfo = new AssetRegInfo();
            // The default live selection is node-based with the AllRelevant asset ID type; callers
            // may replace it through the setter.
            LiveSelectInfo = new LiveSelectInfo(Core.Info.LiveSelectType.Node, Core.Info.AssetIDType.AllRelevant);

            // This is the only place the aggregator is stored; with the parameterless constructor
            // it stays null.
            m_pEventAggregator = eventAggregator;

            // Each constructor overwrites the static reference, so constructing a second service
            // replaces the one GetInstance returns.
            m_pService = this;
        }

        // Parameterless constructor for use with WinForms, where no event aggregator is registered.
        public AssetService()
        {
            // Sets the same defaults as the other constructor but leaves m_pEventAggregator null.
            this.AssetRegInfo = new AssetRegInfo();
            this.LiveSelectInfo = new LiveSelectInfo(Core.Info.LiveSelectType.Node, Core.Info.AssetIDType.AllRelevant);

            m_pService = this;
        }

        /// <summary>
        /// Resolves the change log path, or returns "" to mean logging is off. That happens when
        /// there is no register, when ProjectLog is false, or when neither the asset data folder
        /// nor the project folder exists. ReadLogFile, FlushLogs and AddLog all rely on this
        /// empty-string signal.
        /// </summary>
        private string GetLogFile()
        {
            if (AssetRegInfo == null)
                return "";

            if (!AssetRegInfo.ProjectLog)
                return "";

            string sPath = "";
            if (AssetRegInfo != null && !string.IsNullOrEmpty(AssetRegInfo.AssetDataPath))
                sPath = AssetRegInfo.AssetDataPath;

            // Unlike GetAssetDataPath, this falls back to the project folder both when
            // AssetDataPath is empty and when it names a folder that does not exist.
            if (string.IsNullOrEmpty(sPath) || !Directory.Exists(sPath))
            {
                sPath = ProjectService.GetInstance().GetProjectFolder(false); // false means do not auto create folder
            }
            if (!Directory.Exists(sPath))
                return "";

            // The log sits directly in the chosen folder; nothing here creates the folder or the
            // file.
            return Path.Combine(sPath, "ATPrjChangeLog.log");
        }

        /// <summary>
        /// Returns null when logging is off rather than an empty list, so callers must check for
        /// null.
        /// </summary>
        public List<LogItemInfo> ReadLogFile()
        {
            string sLogFile = GetLogFile();
            if (string.IsNullOrEmpty(sLogFile))
                return null;

            return Logger.ReadData(sLogFile);
        }

        /// <summary>
        /// Appends the logger's buffered entries to the change log and then empties the buffer.
        /// When logging is off the method returns early, and the entries stay in pLogger.Logs.
        /// </summary>
        public void FlushLogs(Logger pLogger)
        {
            if (pLogger == null || pLogger.Logs == null || pLogger.Logs.Count < 1)
                return;

            string sLogFile = GetLogFile();
            if (string.IsNullOrEmpty(sLogFile))
                return;

            Logger.AddLogs(sLogFile, pLogger.Logs);
            // Clearing only after AddLogs returns means an exception from the write leaves the
            // buffered entries in place.
            pLogger.Logs.Clear();
        }

        /// <summary>
        /// Writes one entry straight to the file without buffering, and does nothing when logging
        /// is off.
        /// </summary>
        public void AddLog(string sArea, string sAction, string sDataType, string sName, string sDetails)
        {
            string sLogFile = GetLogFile();
            if (string.IsNullOrEmpty(sLogFile))
                return;

            Logger.AddLog(sLogFile, sArea, sAction, sDataType, sName, sDetails);
        }

        /// <summary>
        /// Picks the water help file when the register reports IsWater() and the sewer help file
        /// otherwise. The path is built by concatenation under AppHome\Help, and no check is made
        /// that the file exists.
        /// </summary>
        public string GetHelpFile()
        {
            AssetRegInfo info = AssetRegInfo;
            if (info == null)
                return "";

            if (AppService.GetInstance() == null)
                return "";

            AppInfo appInfo = AppService.GetInstance().AppInfo;
            if (appInfo == null)
                return "";

            string sHelpFile = "";
            if (info.IsWater())
                sHelpFile = "AquaTwin_Water_Help.chm";
            else
                sHelpFile = "AquaTwin_Sewer_Help.chm";

            return appInfo.AppHome + "\\Help\\" + sHelpFile;
        }

        /// <summary>
        /// Unlike GetHelpFile, this does not need an asset register and always names the asset help
        /// file under AppHome\Help.
        /// </summary>
        public string GetAssetHelpFile()
        {
            if (AppService.GetInstance() == null)
                return "";

            AppInfo appInfo = AppService.GetInstance().AppInfo;
            if (appInfo == null)
                return "";

            string sHelpFile = "AquaTwin_Asset_Help.chm";

            return appInfo.AppHome + "\\Help\\" + sHelpFile;
        }

        /// <summary>
        /// Drops both the inspection and the risk data at once; the two methods below each drop one
        /// of them.
        /// </summary>
        public void ResetAssetAnalysisData()
        {
            m_pPipeInspInfo = null;
            m_pRiskInfo = null;
        }

        public void ResetInspectionData()
        {
            m_pPipeInspInfo = null;
        }

        public void ResetRiskData()
        {
            m_pRiskInfo = null;
        }

        /// <summary>
        /// Returns a rooted ModelPath unchanged and joins a relative one to the asset data folder.
        /// If that folder resolves to "", Path.Combine returns the relative ModelPath as it stands.
        /// </summary>
        public string GetModelPath(bool bAutoCreate = true)
        {
            if (AssetRegInfo == null)
                return "";

            if (string.IsNullOrEmpty(AssetRegInfo.ModelPath))
                return "";

            if (Path.IsPathRooted(AssetRegInfo.ModelPath)) //backward compatible format
                return AssetRegInfo.ModelPath;

            return Path.Combine(GetAssetDataPath(bAutoCreate), AssetRegInfo.ModelPath);
        }

        public string GetActiveScenarioModelPath(bool bAutoCreate = true)
        {
            if (AssetRegInfo == null)
                return "";

            string sScenario = AssetRegInfo.ActiveScenario;
            // Passes the active scenario name to the scenario overload of GetModelPath; the
            // scenario may be null or empty if the register has none set.
            return GetModelPath(sScenario, bAutoCreate);
        }

        /// <summary>
        /// Chooses AssetDataPath when it is set, otherwise the project folder (asking
        /// ProjectService not to create it), otherwise "". The existence of AssetDataPath is not
        /// checked before it is used. With bAutoCreate false the returned folder may not exist,
        /// which is why the callers below test Directory.Exists themselves.
        /// </summary>
        public string GetAssetDataPath(bool bAutoCreate = true)
        {
            if (AssetRegInfo == null)
                return "";

            string sPath = "";
            if (AssetRegInfo != null && !string.IsNullOrEmpty(AssetRegInfo.AssetDataPath))
                sPath = AssetRegInfo.AssetDataPath;
            else if (ProjectService.GetInstance() != null)
                sPath =  ProjectService.GetInstance().GetProjectFolder(false); // false means do not auto create folder
            else
                return "";

            if (string.IsNullOrEmpty(sPath))
                return "";

            string sFolder = sPath;
            // With bAutoCreate true, the chosen root itself is created, including a configured
            // AssetDataPath that is missing on disk.
            if (!Directory.Exists(sFolder))
            {
                if (bAutoCreate)
                    Directory.CreateDirectory(sFolder);
            }

            return sFolder;
        }
        /// <summary>
        /// Builds root\AssetData\&lt;asset type name&gt;. The numeric type is read as a water or a
        /// sewer asset enum depending on IsWater(), so the same number can map to different folder
        /// names in the two kinds of project.
        /// </summary>
        public string GetAssetDataPath(int nAssetType, bool bAutoCreate = true)
        {
            if (AssetRegInfo == null)
                return "";

            string sPath = "";
            if (AssetRegInfo != null && !string.IsNullOrEmpty(AssetRegInfo.AssetDataPath))
                sPath = AssetRegInfo.AssetDataPath;
            else
                sPath = ProjectService.GetInstance().GetProjectFolder(false); // false means do not auto create folder

            if (string.IsNullOrEmpty(sPath))
                return "";

            string sFolder = System.IO.Path.Combine(sPath, "AssetData");
            if (AssetRegInfo.IsWater())
            {
                // Enum ToString gives the member name for a defined value and the plain number for
                // an undefined one; an unknown type of 99 would give the folder AssetData\99.
                sFolder = System.IO.Path.Combine(sFolder, ((Core.Common.WaterAssetType)nAssetType).ToString());
            }
            else
            {
                sFolder = System.IO.Path.Combine(sFolder, ((Core.Common.SewerAssetType)nAssetType).ToString());
            }
            if (!Directory.Exists(sFolder))
            {
                if (bAutoCreate)
                    Directory.CreateDirectory(sFolder);
            }

            return sFolder;
        }

        /// <summary>
        /// The GP files folder is a sibling of the project key path with ".GPFiles" appended, not a
        /// folder under the asset data root. It is created every time it is missing, because there
        /// is no bAutoCreate switch.
        /// </summary>
        public string GetGPFilePath()
        {
            if (AssetRegInfo == null)
                return "";

            string sProjectKeyFolderPath = ProjectService.GetInstance().GetProjectKey();
            if (string.IsNullOrEmpty(sProjectKeyFolderPath))
                return "";
            string sProjectKeyGPFilesPath = sProjectKeyFolderPath + ".GPFiles";
            if (!Directory.Exists(sProjectKeyGPFilesPath))
            {
                Directory.CreateDirectory(sProjectKeyGPFilesPath);
            }

            return sProjectKeyGPFilesPath;
        }

        public bool SaveTractiveForceDesignInfoToDB(TractiveForceDesignInfo pDataInfo)
        {
            try
            {
                // Creating the data folder first lets the write succeed in a new project. The file
                // is replaced whole on every save.
                string sFile = GetAssetDataPath(true) + "\\TractiveForceDesignInfo.json";
                string sText = Newtonsoft.Json.JsonConvert.SerializeObject(pDataInfo, Newtonsoft.Json.Formatting.None);
                System.IO.File.WriteAllText(sFile, sText);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save Tractive Force Design data. " + ex.Message, Core.Common.MessageCategory.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Returns null both when no file has been saved yet and when reading or parsing fails;
        /// only the failure case shows a message.
        /// </summary>
        public TractiveForceDesignInfo GetTractiveForceDesignInfo()
        {
            try
            {
                // Passing false means a read never creates folders on disk.
                string sFolder = GetAssetDataPath(false);
                if (string.IsNullOrEmpty(sFolder))
                    return null;

                string sFile = sFolder + @"\TractiveForceDesignInfo.json";
                if (!System.IO.File.Exists(sFile))
                {
                    return null;
                }

                using (StreamReader reader = new StreamReader(sFile))
                {
                    string sText = reader.ReadToEnd();
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<TractiveForceDesignInfo>(sText);
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read Tractive Force Design data.", Core.Common.MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Gives root\MSX, creating it only when bAutoCreate is true. It returns "" when the root
        /// itself cannot be resolved.
        /// </summary>
        public string GetMSXDataPath(bool bAutoCreate = true)
        {
            string sDataPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(sDataPath))
                return "";

            string sFolder = Path.Combine(sDataPath, "MSX");
            if (!Directory.Exists(sFolder))
            {
                if (bAutoCreate)
                    Directory.CreateDirectory(sFolder);
            }
            return sFolder;
        }

        /// <summary>
        /// Lists the built-in MSX model names first and then adds each saved JSON file whose name
        /// is not already in the list. It returns null when there is no ProjectService or when an
        /// error occurs, and only the built-in names when the MSX folder is missing.
        /// </summary>
        public List<string> GetMSXFiles()
        {
            try
            {
                if (ProjectService.GetInstance() == null)
                    return null;

                // The list from GetBuiltInModelNames is extended in place by the loop below.
                List<string> msxNames = MSXModelInfo.GetBuiltInModelNames();
                string sFolder = GetMSXDataPath(false);
                if (!Directory.Exists(sFolder))
                    return msxNames;

                string[] msxFiles = Directory.GetFiles(sFolder, "*.json");
                foreach (string msxFile in msxFiles)
                {
                    string sName = Path.GetFileNameWithoutExtension(msxFile);
                    if (string.IsNullOrEmpty(sName))
                        continue;

                    // Names are compared after upper-casing, so a saved file "base.json" is
                    // skipped when "BASE" is already listed. Built-in names therefore take
                    // priority over saved files with the same name.
                    if (msxNames.Any(p => p.ToUpper() == sName.ToUpper()))
                        continue;

                    msxNames.Add(sName);
                }

                return msxNames;
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read MSX model files.", Core.Common.MessageCategory.Error);
                return null;
            }
        }

        public string GetActiveMSXModelName()
        {
            return AssetRegInfo.MSXActiveModel;
        }

        /// <summary>
        /// Loads a saved MSX model by name, or falls back to the seed model for that name when no
        /// file exists.
        /// </summary>
        public MSXModelInfo GetMSXModelInfo(string sName)
        {
            string sFolder = GetMSXDataPath(false);
            string sMSXPath = Path.Combine(sFolder, sName + ".json");
            if (!File.Exists(sMSXPath))
            {
                // A name with no saved file, built-in or not, is handed to GetModelSeed, so the
                // result depends on that method rather than on anything on disk.
                return MSXModelInfo.GetModelSeed(sName);
            }

            try
            {
                using (StreamReader reader = new StreamReader(sMSXPath))
                {
                    string sText = reader.ReadToEnd();
                    MSXModelInfo pModelInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<MSXModelInfo>(sText);
                    // The file name overrides any Name stored inside the JSON, so a file copied to
                    // a new name reads back under the new name.
                    if (pModelInfo != null)
                        pModelInfo.Name = sName;

                    return pModelInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read MSX model data.", Core.Common.MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Writes the model as compact JSON to root\MSX\&lt;Name&gt;.json and overwrites any file
        /// of that name. The model's Name decides the file, so renaming a model before saving
        /// creates a second file rather than moving the first.
        /// </summary>
        public bool SaveMSXModelInfoToDB(MSXModelInfo pModelInfo)
        {
            try
            {
                string sFolder = GetMSXDataPath(true);
                string sMSXPath = Path.Combine(sFolder, pModelInfo.Name + ".json");
                string sText = Newtonsoft.Json.JsonConvert.SerializeObject(pModelInfo, Newtonsoft.Json.Formatting.None);
                System.IO.File.WriteAllText(sMSXPath, sText);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save MSX model data. " + ex.Message, Core.Common.MessageCategory.Error);
                return false;
            }

            return true;
        }

        public void DeleteMSX(string sName)
        {
            // The folder is resolved with auto-create on, so a delete can create an empty MSX
            // folder. Delete errors are swallowed and give no feedback.
            string sFolder = GetMSXDataPath(true);
            string sMSXPath = Path.Combine(sFolder, sName + ".json");
            if (!File.Exists(sMSXPath))
                return;

            try
            {
                File.Delete(sMSXPath);
            }
            catch (Exception) { }

            return;
        }


        /// <summary>
        /// Gives root\2DModel, or root\2DModel\&lt;sName&gt; when a name is given, creating each
        /// level only when bAutoCreate is true.
        /// </summary>
        public string Get2DModelDataPath(bool bAutoCreate = true, string sName = "")
        {
            string sDataPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(sDataPath))
                return "";

            string sFolder = System.IO.Path.Combine(sDataPath, "2DModel");
            if (!Directory.Exists(sFolder))
            {
                if (bAutoCreate)
                    Directory.CreateDirectory(sFolder);
            }

            if (!string.IsNullOrEmpty(sName))
            {
                // The base 2DModel folder is already created before the name is checked, so an
                // invalid name returns "" but may still leave that folder behind.
                if (!IsValid2DModelName(sName))
                    return "";

                sFolder = System.IO.Path.Combine(sFolder, sName);
                if (!Directory.Exists(sFolder))
                {
                    if (bAutoCreate)
                        Directory.CreateDirectory(sFolder);
                }
            }
            return sFolder;
        }

        /// <summary>
        /// A subfolder counts as a 2D model only if it contains Model.json. Names are de-duplicated
        /// and sorted without regard to case. The method returns an empty list when no 2DModel
        /// folder exists and null when an error occurs.
        /// </summary>
        public List<string> Get2DModelNames()
        {
            try
            {
                string sFolder = Get2DModelDataPath(false, "");
                if (!Directory.Exists(sFolder))
                    return new List<string>();

                return Directory.GetDirectories(sFolder)
                    .Where(p => File.Exists(Path.Combine(p, "Model.json")))
                    .Select(Path.GetFileName)
                    .Where(p => !string.IsNullOrWhiteSpace(p))
                    .Distinct(StringComparer.OrdinalIgnoreCase)
                    .OrderBy(p => p, StringComparer.OrdinalIgnoreCase)
                    .ToList();
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read 2D model folders.", Core.Common.MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// The active 2D model is the TwoDModel value of the current SWMM model, or null when no
        /// SWMM model is loaded.
        /// </summary>
        public string GetActive2DModelName()
        {
            Core.SWMM.SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
            return pModelInfo?.TwoDModel;
        }

        public string Get2DModelFile(string sName = "", bool bAutoCreate = true)
        {
            // A blank name falls back to the active model. If there is none, the validation below
            // rejects the null and the method returns "".
            if (string.IsNullOrWhiteSpace(sName))
                sName = GetActive2DModelName();
            if (!IsValid2DModelName(sName))
                return "";

            string sFolder = Get2DModelDataPath(bAutoCreate, sName);
            if (string.IsNullOrEmpty(sFolder))
                return "";

            return Path.Combine(sFolder, "Model.json");
        }

        /// <summary>
        /// Always creates the named model folder, but only returns the path of its Model subfolder
        /// without creating it.
        /// </summary>
        public string Get2DModelDirectory(string sName = "")
        {
            if (string.IsNullOrWhiteSpace(sName))
                sName = GetActive2DModelName();
            if (!IsValid2DModelName(sName))
                return "";

            string sFolder = Get2DModelDataPath(true, sName);
            if (string.IsNullOrEmpty(sFolder))
                return "";

            return Path.Combine(sFolder, "Model");
        }

        /// <summary>
        /// Reads root\2DModel\&lt;name&gt;\Model.json without creating folders, and returns null
        /// for an invalid name, a missing file or a parse failure.
        /// </summary>
        public Core.Info.TwoDModelInfo Get2DModelInfo(string sName = "")
        {
            if (string.IsNullOrWhiteSpace(sName))
                sName = GetActive2DModelName();
            if (!IsValid2DModelName(sName))
                return null;

            string sFolder = Get2DModelDataPath(false, sName);
            if (string.IsNullOrEmpty(sFolder))
                return null;

            string sTwoDModelPath = Path.Combine(sFolder, "Model.json");
            if (!File.Exists(sTwoDModelPath))
            {
                return null;
            }

            try
            {
                using (StreamReader reader = new StreamReader(sTwoDModelPath))
                {
                    string sText = reader.ReadToEnd();
                    // Unlike the MSX and temperature readers, the Name stored in the JSON is
                    // returned as is and is not replaced by the folder name.
                    return Newtonsoft.Json.JsonConvert.DeserializeObject<Core.Info.TwoDModelInfo>(sText);
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read 2D model data.", Core.Common.MessageCategory.Error);
                return null;
            }
        }

        public bool Save2DModelInfoToDB(Core.Info.TwoDModelInfo pModelInfo)
        {
            try
            {
                // An invalid name is rejected before any path is built, so no folder is created
                // for it.
                if (pModelInfo == null || !IsValid2DModelName(pModelInfo.Name))
                    return false;

                // Get2DModelFile with true creates the 2DModel and model folders before the write,
                // so saving a new model needs no earlier setup.
                string sTwoDModelPath = Get2DModelFile(pModelInfo.Name, true);
                string sText = Newtonsoft.Json.JsonConvert.SerializeObject(pModelInfo, Newtonsoft.Json.Formatting.None);
                System.IO.File.WriteAllText(sTwoDModelPath, sText);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save 2D model data. " + ex.Message, Core.Common.MessageCategory.Error);
                return false;
            }

            return true;
        }

        /// <summary>
        /// Copies one model folder to a new name and rewrites the copy's Model.json so its Name
        /// matches the new folder. Any failure after the copy removes the partial target folder.
        /// Both names must pass IsValid2DModelName.
        /// </summary>
        public bool Clone2DModel(string sSourceName, string sTargetName)
        {
            if (!IsValid2DModelName(sSourceName) || !IsValid2DModelName(sTargetName))
                return false;

            string sSourceFolder = Get2DModelDataPath(false, sSourceName);
            string sTargetFolder = Get2DModelDataPath(false, sTargetName);
            // The source must exist and the target must not. On a case-insensitive file system, a
            // target that differs from the source only by case already exists and is refused.
            if (!Directory.Exists(sSourceFolder) || Directory.Exists(sTargetFolder))
                return false;

            try
            {
                IOUtl.CopyFolder(sSourceFolder, sTargetFolder);

                // The copy is read back from its new location; a null here means the copied folder
                // had no readable Model.json.
                Core.Info.TwoDModelInfo pModelInfo = Get2DModelInfo(sTargetName);
                if (pModelInfo == null)
                {
                    Delete2DModel(sTargetName);
                    return false;
                }

                // The name inside the copied file still holds the source name until it is set here
                // and saved.
                pModelInfo.Name = sTargetName;
                if (Save2DModelInfoToDB(pModelInfo))
                    return true;

                Delete2DModel(sTargetName);
                return false;
            }
            catch (Exception ex)
            {
                Delete2DModel(sTargetName);
                ServiceModule.ShowMsg("Could not clone 2D model data. " + ex.Message, Core.Common.MessageCategory.Error);
                return false;
            }
        }

        /// <summary>
        /// Removes the whole model folder, including Model.json and the Model subfolder. It does
        /// nothing for an invalid name or a missing folder and swallows delete errors.
        /// </summary>
        public void Delete2DModel(string sName)
        {
            if (!IsValid2DModelName(sName))
                return;

            string sFolder = Get2DModelDataPath(false, sName);
            if (!Directory.Exists(sFolder))
                return;

            try
            {
                Directory.Delete(sFolder, true);
            }
            catch (Exception) { }

            return;
        }

        /// <summary>
        /// Accepts only a non-blank name that has no leading or trailing whitespace and no invalid
        /// file name characters, and that is a single path segment. For example, "Flood A" passes
        /// while " Flood A" fails the trim test.
        /// </summary>
        public bool IsValid2DModelName(string sName)
        {
            if (string.IsNullOrWhiteSpace(sName))
                return false;

            string sTrimmed = sName.Trim();
            // The trimmed copy must equal the original exactly, so any surrounding space or tab
            // fails instead of being trimmed away.
            if (!string.Equals(sTrimmed, sName, StringComparison.Ordinal))
                return false;
            if (sName.IndexOfAny(Path.GetInvalidFileNameChars()) >= 0)
                return false;

            // Path.GetFileName strips any directory part, so the name passes only if it has no
            // directory part at all.
            return string.Equals(Path.GetFileName(sName), sName, StringComparison.Ordinal);
        }

        /// <summary>
        /// Gives root\Temperature, creating it only when bAutoCreate is true.
        /// </summary>
        public string GetTemperatureModelDataPath(bool bAutoCreate = true)
        {
            string sDataPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(sDataPath))
                return "";

            string sFolder = System.IO.Path.Combine(sDataPath, "Temperature");
            if (!Directory.Exists(sFolder))
            {
                if (bAutoCreate)
                    Directory.CreateDirectory(sFolder);
            }
            return sFolder;
        }

        /// <summary>
        /// Lists saved temperature models by file name, with no built-in names added. It returns an
        /// empty list when the folder is missing and null when there is no ProjectService or an
        /// error occurs.
        /// </summary>
        public List<string> GetTemperatureModelFiles()
        {
            try
            {
                if (ProjectService.GetInstance() == null)
                    return null;

                List<string> tempNames = new List<string>();
                string sFolder = GetTemperatureModelDataPath(false);
                if (!Directory.Exists(sFolder))
                    return tempNames;

                string[] tempFiles = Directory.GetFiles(sFolder, "*.json");
                foreach (string tempFile in tempFiles)
                {
                    string sName = Path.GetFileNameWithoutExtension(tempFile);
                    if (string.IsNullOrEmpty(sName))
                        continue;

                    // Upper-cased comparison skips names that differ only by case, so the first
                    // file found wins.
                    if (tempNames.Any(p => p.ToUpper() == sName.ToUpper()))
                        continue;

                    tempNames.Add(sName);
                }

                return tempNames;
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read temperature model files.", Core.Common.MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Loads a temperature model by name; the default name is "Base".
        /// </summary>
        public TemperatureModelInfo GetTemperatureModelInfo(string sName = "Base")
        {
            string sFolder = GetTemperatureModelDataPath(false);
            string sTempPath = Path.Combine(sFolder, sName + ".json");
            if (!File.Exists(sTempPath))
            {
                // A missing file gives a fresh default model instead of null, so callers always
                // get an object unless parsing fails. Its Name is not set to sName.
                return new TemperatureModelInfo();
            }

            try
            {
                using (StreamReader reader = new StreamReader(sTempPath))
                {
                    string sText = reader.ReadToEnd();
                    TemperatureModelInfo pModelInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<TemperatureModelInfo>(sText);
                    // As with MSX, the file name replaces any Name stored in the JSON.
                    if (pModelInfo != null)
                        pModelInfo.Name = sName;

                    return pModelInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read Temperature model data.", Core.Common.MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Writes to root\Temperature\&lt;Name&gt;.json, creating the folder if needed and
        /// overwriting any file of that name.
        /// </summary>
        public bool SaveTemperatureModelInfoToDB(TemperatureModelInfo pModelInfo)
        {
            try
            {
                string sFolder = GetTemperatureModelDataPath(true);
                string sTempPath = Path.Combine(sFolder, pModelInfo.Name + ".json");
                string sText = Newtonsoft.Json.JsonConvert.SerializeObject(pModelInfo, Newtonsoft.Json.Formatting.None);
                System.IO.File.WriteAllText(sTempPath, sText);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save Temperature model data. " + ex.Message, Core.Common.MessageCategory.Error);
                return false;
            }

            return true;
        }

        public void DeleteTemperatureModel(string sName)
        {
            // Resolving with auto-create on may create an empty Temperature folder even when there
            // is nothing to delete.
            string sFolder = GetTemperatureModelDataPath(true);
            string sMSXPath = Path.Combine(sFolder, sName + ".json");
            if (!File.Exists(sMSXPath))
                return;

            try
            {
                File.Delete(sMSXPath);
            }
            catch (Exception) { }

            return;
        }


        #region RDII Calibration

        /// <summary>
        /// Gives root\RDIICalibration, creating it only when bAutoCreate is true.
        /// </summary>
        public string GetRDIIDataPath(bool bAutoCreate = true)
        {
            string sDataPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(sDataPath))
                return "";

            string sFolder = Path.Combine(sDataPath, "RDIICalibration");
            if (!Directory.Exists(sFolder))
            {
                if (bAutoCreate)
                    Directory.CreateDirectory(sFolder);
            }
            return sFolder;
        }

        /// <summary>
        /// Lists saved RDII calibrations by file name, skipping names that differ only by case. It
        /// returns an empty list when the folder is missing and null when there is no
        /// ProjectService or an error occurs.
        /// </summary>
        public List<string> GetRDIIFiles()
        {
            try
            {
                if (ProjectService.GetInstance() == null)
                    return null;

                List<string> msxNames = new List<string>();
                string sFolder = GetRDIIDataPath(false);
                if (!Directory.Exists(sFolder))
                    return msxNames;

                string[] msxFiles = Directory.GetFiles(sFolder, "*.json");
                foreach (string msxFile in msxFiles)
                {
                    string sName = Path.GetFileNameWithoutExtension(msxFile);
                    if (string.IsNullOrEmpty(sName))
                        continue;

                    if (msxNames.Any(p => p.ToUpper() == sName.ToUpper()))
                        continue;

                    msxNames.Add(sName);
                }

                return msxNames;
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read RDII calibration files.", Core.Common.MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Returns null when no file exists, unlike the MSX and temperature readers, which supply a
        /// default. When the file is read, its name replaces the stored Name.
        /// </summary>
        public CyneTra.Core.Calibration.RDIICalibrationInfo GetRDIICalibrationInfo(string sName)
        {
            string sFolder = GetRDIIDataPath(false);
            string sMSXPath = Path.Combine(sFolder, sName + ".json");
            if (!File.Exists(sMSXPath))
            {
                return null;
            }

            try
            {
                using (StreamReader reader = new StreamReader(sMSXPath))
                {
                    string sText = reader.ReadToEnd();
                    CyneTra.Core.Calibration.RDIICalibrationInfo pModelInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<CyneTra.Core.Calibration.RDIICalibrationInfo>(sText);
                    if (pModelInfo != null)
                        pModelInfo.Name = sName;

                    return pModelInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read RDII calibration data.", Core.Common.MessageCategory.Error);
                return null;
            }
        }

        public void DeleteRDIICalibration(string sName)
        {
            // Resolving with auto-create on may create an empty RDIICalibration folder; delete
            // errors are swallowed.
            string sFolder = GetRDIIDataPath(true);
            string sMSXPath = Path.Combine(sFolder, sName + ".json");
            if (!File.Exists(sMSXPath))
                return;

            try
            {
                File.Delete(sMSXPath);
            }
            catch (Exception) { }

            return;
        }

        /// <summary>
        /// A null object is refused without touching the disk. Otherwise the object's Name picks
        /// the file, and an existing file of that name is overwritten.
        /// </summary>
        public bool SaveRDIICalibrationInfo(CyneTra.Core.Calibration.RDIICalibrationInfo pRDIICalInfo)
        {
            if (pRDIICalInfo == null)
                return false;

            try
            {
                string sFolder = GetRDIIDataPath(true);
                string sMSXPath = Path.Combine(sFolder, pRDIICalInfo.Name + ".json");
                string sText = Newtonsoft.Json.JsonConvert.SerializeObject(pRDIICalInfo, Newtonsoft.Json.Formatting.None);
                System.IO.File.WriteAllText(sMSXPath, sText);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save RDII Calibration data. " + ex.Message, Core.Common.MessageCategory.Error);
                return false;
            }

            return true;
        }
        #endregion


        #region RDII Sensitivity

        /// <summary>
        /// Gives root\RDIISensitivity. Sensitivity runs use the same RDIICalibrationInfo type as
        /// calibrations but are kept in this separate folder.
        /// </summary>
        public string GetRDIISensitivityDataPath(bool bAutoCreate = true)
        {
            string sDataPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(sDataPath))
                return "";

            string sFolder = Path.Combine(sDataPath, "RDIISensitivity");
            if (!Directory.Exists(sFolder))
            {
                if (bAutoCreate)
                    Directory.CreateDirectory(sFolder);
            }
            return sFolder;
        }

        /// <summary>
        /// Same listing rules as GetRDIIFiles, applied to the RDIISensitivity folder.
        /// </summary>
        public List<string> GetRDIISensitivityFiles()
        {
            try
            {
                if (ProjectService.GetInstance() == null)
                    return null;

                List<string> msxNames = new List<string>();
                string sFolder = GetRDIISensitivityDataPath(false);
                if (!Directory.Exists(sFolder))
                    return msxNames;

                string[] msxFiles = Directory.GetFiles(sFolder, "*.json");
                foreach (string msxFile in msxFiles)
                {
                    string sName = Path.GetFileNameWithoutExtension(msxFile);
                    if (string.IsNullOrEmpty(sName))
                        continue;

                    if (msxNames.Any(p => p.ToUpper() == sName.ToUpper()))
                        continue;

                    msxNames.Add(sName);
                }

                return msxNames;
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read RDII Sensitivity files.", Core.Common.MessageCategory.Error);
                return null;
            }
        }

        /// <summary>
        /// Same loading rules as GetRDIICalibrationInfo: null when the file is missing, and the
        /// file name replaces the stored Name.
        /// </summary>
        public CyneTra.Core.Calibration.RDIICalibrationInfo GetRDIISensitivityInfo(string sName)
        {
            string sFolder = GetRDIISensitivityDataPath(false);
            string sMSXPath = Path.Combine(sFolder, sName + ".json");
            if (!File.Exists(sMSXPath))
            {
                return null;
            }

            try
            {
                using (StreamReader reader = new StreamReader(sMSXPath))
                {
                    string sText = reader.ReadToEnd();
                    CyneTra.Core.Calibration.RDIICalibrationInfo pModelInfo = Newtonsoft.Json.JsonConvert.DeserializeObject<CyneTra.Core.Calibration.RDIICalibrationInfo>(sText);
                    if (pModelInfo != null)
                        pModelInfo.Name = sName;

                    return pModelInfo;
                }
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read RDII Sensitivity data.", Core.Common.MessageCategory.Error);
                return null;
            }
        }

        public void DeleteRDIISensitivity(string sName)
        {
            // Resolving with auto-create on may create an empty RDIISensitivity folder; delete
            // errors are swallowed.
            string sFolder = GetRDIISensitivityDataPath(true);
            string sMSXPath = Path.Combine(sFolder, sName + ".json");
            if (!File.Exists(sMSXPath))
                return;

            try
            {
                File.Delete(sMSXPath);
            }
            catch (Exception) { }

            return;
        }

        /// <summary>
        /// A null object is refused. Otherwise the object's Name picks the file in the sensitivity
        /// folder, and the calibration folder is never touched.
        /// </summary>
        public bool SaveRDIISensitivityInfo(CyneTra.Core.Calibration.RDIICalibrationInfo pRDIICalInfo)
        {
            if (pRDIICalInfo == null)
                return false;

            try
            {
                string sFolder = GetRDIISensitivityDataPath(true);
                string sMSXPath = Path.Combine(sFolder, pRDIICalInfo.Name + ".json");
                string sText = Newtonsoft.Json.JsonConvert.SerializeObject(pRDIICalInfo, Newtonsoft.Json.Formatting.None);
                System.IO.File.WriteAllText(sMSXPath, sText);
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg("Could not save RDII Sensitivity data. " + ex.Message, Core.Common.MessageCategory.Error);
                return false;
            }

            return true;
        }
        #endregion



        #region Subcatchment Calibration

        /// <summary>
        /// Gives root\SubcatchCalibration, creating it only when bAutoCreate is true.
        /// </summary>
        public string GetSubcatchCalibrationDataPath(bool bAutoCreate = true)
        {
            string sDataPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(sDataPath))
                return "";

            string sFolder = Path.Combine(sDataPath, "SubcatchCalibration");
            if (!Directory.Exists(sFolder))
            {
                if (bAutoCreate)
                    Directory.CreateDirectory(sFolder);
            }
            return sFolder;
        }

        /// <summary>
        /// Lists saved subcatchment calibrations by file name with the same rules as the RDII
        /// lists: empty list when the folder is missing, null when there is no ProjectService or an
        /// error occurs.
        /// </summary>
        public List<string> GetSubcatchCalibrationFiles()
        {
            try
            {
                if (ProjectService.GetInstance() == null)
                    return null;

                List<string> msxNames = new List<string>();
                string sFolder = GetSubcatchCalibrationDataPath(false);
                if (!Directory.Exists(sFolder))
                    return msxNames;

                string[] msxFiles = Directory.GetFiles(sFolder, "*.json");
                foreach (string msxFile in msxFiles)
                {
                    string sName = Path.GetFileNameWithoutExtension(msxFile);
                    if (string.IsNullOrEmpty(sName))
                        continue;

                    if (msxNames.Any(p => p.ToUpper() == sName.ToUpper()))
                        continue;

                    msxNames.Add(sName);
                }

                return msxNames;
            }
            catch (Exception)
            {
                ServiceModule.ShowMsg("Could not read subcatchment calibration files.", Core.Common.MessageCategory.Error);
                return null;
            }
        }
        #endregion
    }
}
