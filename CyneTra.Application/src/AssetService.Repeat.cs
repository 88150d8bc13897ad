/*
 * Works out where the asset service keeps its per-project files, and reads and writes several
 * kinds of named JSON settings there. Most paths start from GetAssetDataPath, which uses the
 * registered asset data folder or, failing that, the project folder. Each feature then adds its
 * own subfolder: MSX, 2DModel, Temperature, RDIICalibration, RDIISensitivity, SubcatchCalibration,
 * WaterCalibrationData or FireflowTestData. For each feature a list method collects *.json names,
 * a getter deserializes one file with Newtonsoft.Json, and a saver writes it back, so a settings
 * object round-trips through a file named after its Name. The change log, help files and model
 * path are found from AssetRegInfo in the same way, and read and save errors are reported through
 * ServiceModule.ShowMsg and turned into null or false rather than thrown.
 */
using System;
using System.Collections.Generic;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Survey;
using CyneTra.Core.Risk;
using CyneTra.Editor.Surve;
using CyneTra.Editor;
using Prism.Events;
using CyneTra.EntityFrameworkCore;
using Microsoft.EntityFrameworkCore;
using CyneTra.EntityFrameworkCore.Entities;
using CyneTra.Editor.Asset.Digital;
using CyneTra.EntityFrameworkCore.Entities.Water;
using CyneTra.EntityFrameworkCore.Entities.LandBase;
using CyneTra.EntityFrameworkCore.Entities.Mgt;
using CyneTra.EntityFrameworkCore.Entities.Sewer;
using CyneTra.Core.Sewer.Mgt;
using CyneTra.EntityFrameworkCore.Entities.Sewer.Mgt;
using CyneTra.Core.Asset;
using CyneTra.EntityFrameworkCore.Entities.Survey;
using CyneTra.Core.Water.MSX;
using Newtonsoft.Json;
using System.IO;
using System.Linq;
using CyneTra.Core.Prioritization;
using CyneTra.EntityFrameworkCore.Entities.Energy;
using CyneTra.Core.Energy;
using CyneTra.EntityFrameworkCore.Entities.Coatings;
using CyneTra.Core.Asset.Coatings;
using CyneTra.Core.Calibration;
using CyneTra.Core.Flow.Monitor;
using CyneTra.Core.Loss;
using CyneTra.Core.Water.Fireflow;
using CyneTra.Core.Network;
using CyneTra.Core.Temperature.MSX;
using CyneTra.Editor.Asset;
using CyneTra.EntityFrameworkCore.Entities.Temperature;
using CyneTra.EntityFrameworkCore.Entities.Water.Fireflow;
using CyneTra.Core.Management;
using CyneTra.Core.KX;
using StopWatch = CyneTra.Core.Common.StopWatch;

namespace CyneTra.Application
{
	public partial class AssetService : BaseService, IAssetService
	{
		private const string ProjectManagementFolderName = "ProjectManagement";
		private const string LegacyProjectManagementFolderName = "Project";

		private IEventAggregator m_pEventAggregator;
		/// <summary>
		/// Holds the most recently constructed service. Both constructors overwrite it, so
		/// GetInstance returns null until one has run and afterwards returns whichever instance was
		/// created last.
		/// </summary>
		static AssetService m_pService;
		public AssetRegInfo AssetRegInfo { get; set; }
		public LiveSelectInfo LiveSelectInfo { get; set; }
		/// <summary>
		/// Get the asset service instance
		/// </summary>
		public static AssetService GetInstance()
		{
			return m_pService;
		}

		public bool IsDigitalTwinDirty { get; set; } = false;

		private CyneTraDbContext m_pDBContext = null;

		/// <summary>
		/// Cached inspection and risk data. ResetAssetAnalysisData clears both, while
		/// ResetInspectionData and ResetRiskData each clear only one of them.
		/// </summary>
		private PipeInspectionInfo m_pPipeInspInfo = null;
		private RiskInfo m_pRiskInfo = null;

        /// <summary>
        /// Starts with empty registration info and a live selection of type None over all asset
        /// IDs, then publishes itself as the shared instance returned by GetInstance.
        /// </summary>
        public AssetService(IEventAggregator eventAggregator) : base()
        {
            AssetRegInfo = new AssetRegInfo();
            LiveSelectInfo = new LiveSelectInfo(LiveSelectType.None, AssetIDType.All);

            m_pEventAggregator = eventAggregator;
			m_pService = this;
        }

        /// <summary>
        /// Same set-up without an event aggregator, so m_pEventAggregator stays null for instances
        /// built this way.
        /// </summary>
        public AssetService() : base()
        {
            AssetRegInfo = new AssetRegInfo();
            LiveSelectInfo = new LiveSelectInfo(LiveSelectType.None, AssetIDType.All);

            m_pService = this;
        }

		/// <summary>
		/// Returns the full path of the change log file, or an empty string when ProjectLog is
		/// false or no usable folder exists. ReadLogFile, FlushLogs and AddLog all treat the empty
		/// string as a signal to skip logging.
		/// </summary>
		private string GetLogFile()
        {
			if (AssetRegInfo == null) return "";
			if (!AssetRegInfo.ProjectLog) return "";

			string sAssetDataPath = "";
			if (AssetRegInfo != null && !string.IsNullOrEmpty(AssetRegInfo.AssetDataPath))
				sAssetDataPath = AssetRegInfo.AssetDataPath;

			// A configured folder that is missing on disk is replaced by the project folder. This
			// method creates no folder itself, so if neither folder exists logging is simply
			// disabled.
			if (string.IsNullOrEmpty(sAssetDataPath) || !Directory.Exists(sAssetDataPath))
			{
				sAssetDataPath = ProjectService.GetInstance().GetProjectFolder(false);
			}

            if (!Directory.Exists(sAssetDataPath)) return "";

			return Path.Combine(sAssetDataPath, "ATPrjChangeLog.log");
        }

		public List<LogItemInfo> ReadLogFile()
        {
			string sFile = GetLogFile();
			// Returns null, not an empty list, when there is no log file path to read from.
			if (string.IsNullOrEmpty(sFile)) return null;

            return Logger.ReadData(sFile);
        }

		public void FlushLogs(Logger pLogger)
        {
			// Nothing to write; returning early also skips resolving the log path.
			if (pLogger == null || pLogger.Logs == null || pLogger.Logs.Count < 1)
				return;

			string sFile = GetLogFile();
			if (string.IsNullOrEmpty(sFile)) return;

            // Logs are cleared only after they are handed to the file. If no log file path could
            // be found, the early return above leaves them in pLogger for a later flush.
            Logger.AddLogs(sFile, pLogger.Logs);
			pLogger.Logs.Clear();
        }

		public void AddLog(string sArea, string sAction, string sDataType, string sName, string sDetails)
        {
			string sFile = GetLogFile();
			if (string.IsNullOrEmpty(sFile)) return;

			Logger.AddLog(sFile, sArea, sAction, sDataType, sName, sDetails);
        }

		/// <summary>
		/// Chooses the water or sewer help file from IsWater and joins it under AppHome\Help with
		/// literal backslashes. For example, an AppHome of C:\App yields C:\App\Help\ followed by
		/// the chosen file name.
		/// </summary>
		public string GetHelpFile()
        {
			AssetRegInfo assetInfo = AssetRegInfo;
			if (assetInfo == null) return "";

			if (AppService.GetInstance() == null) return "";
			AppInfo appInfo = AppService.GetInstance().AppInfo;
			if (appInfo == null) return "";

			string sName = "";
			if(assetInfo.IsWater())
				sName = "AquaTwin_Water_Help.chm";
			else
				sName = "AquaTwin_Sewer_Help.chm";

			return appInfo.AppHome + "\\Help\\" + sName;
		}

		/// <summary>
		/// Unlike GetHelpFile, this ignores AssetRegInfo and gives the same file for water and
		/// sewer projects.
		/// </summary>
		public string GetAssetHelpFile()
        {
			if (AppService.GetInstance() == null) return "";
			AppInfo appInfo = AppService.GetInstance().AppInfo;
			if (appInfo == null) return "";

			string sName = "AquaTwin_Asset_Help.chm";

			return appInfo.AppHome + "\\Help\\" + sName;
		}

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
		/// Get model file
		/// </summary>
		public string GetModelPath(bool bAutoCreate = true)
		{
			if (AssetRegInfo == null) return "";
			if (string.IsNullOrEmpty(AssetRegInfo.ModelPath)) return "";

			// A rooted ModelPath is returned untouched, which also skips GetAssetDataPath and any
			// folder it would create. A relative one such as Net.inp, with asset folder C:\Data,
			// becomes C:\Data\Net.inp.
			if (Path.IsPathRooted(AssetRegInfo.ModelPath))
				return AssetRegInfo.ModelPath;

            return Path.Combine(GetAssetDataPath(bAutoCreate), AssetRegInfo.ModelPath);
        }

		/// <summary>
		/// Get the model file path for the Active Scenario.
		/// Use when all scenarios are stored in the same file.
		/// </summary>
		public string GetActiveScenarioModelPath(bool bAutoCreate = true)
        {
			if (AssetRegInfo == null) return "";

			// The two-argument GetModelPath overload is given the active scenario name and works
			// out that scenario's file.
			string sActiveScenario = AssetRegInfo.ActiveScenario;
			return GetModelPath(sActiveScenario, bAutoCreate);
		}

		/// <summary>
		/// Get asset data folder
		/// </summary>
		public string GetAssetDataPath(bool bAutoCreate = true)
		{
			// Returns the registered AssetDataPath, otherwise the project folder, and creates it
			// on disk when bAutoCreate is true. It returns an empty string when no path can be
			// found. The list and load methods below pass false so they create nothing, while the
			// save and delete methods pass true.
			if (AssetRegInfo == null) return "";

			string sAssetDataPath = "";
			if (AssetRegInfo != null && !string.IsNullOrEmpty(AssetRegInfo.AssetDataPath))
				sAssetDataPath = AssetRegInfo.AssetDataPath;
			else
            {
				if (ProjectService.GetInstance() != null)
					sAssetDataPath = ProjectService.GetInstance().GetProjectFolder(false);
				else
					return "";
			}

			if (string.IsNullOrEmpty(sAssetDataPath))
				return "";

			string sFolder = sAssetDataPath;

            if (!Directory.Exists(sFolder))
            {
                if (bAutoCreate)
                    Directory.CreateDirectory(sFolder);
            }

			return sFolder;
        }

		/// <summary>
		/// Get asset data path for specified asset type
		/// </summary>
		public string GetAssetDataPath(int nAssetType, bool bAutoCreate = true)
        {
			// Builds AssetData\<type name> under the asset folder. nAssetType is cast to
			// WaterAssetType or SewerAssetType according to IsWater, so the same number can map to
			// different folders in water and sewer projects.
			if (AssetRegInfo == null) return "";

			string sAssetDataPath = "";

			if (AssetRegInfo != null && !string.IsNullOrEmpty(AssetRegInfo.AssetDataPath))
				sAssetDataPath = AssetRegInfo.AssetDataPath;
			else
				sAssetDataPath = ProjectService.GetInstance().GetProjectFolder(false);

            if (string.IsNullOrEmpty(sAssetDataPath))
                return "";

            string sFolder = Path.Combine(sAssetDataPath, "AssetData");

			if (AssetRegInfo.IsWater())
			{
				// Enum ToString gives the member name. A number with no matching member gives its
				// digits instead, so 99 would become the folder AssetData\99.
				sFolder = Path.Combine(sFolder, ((WaterAssetType)nAssetType).ToString());
            }
			else
            {
				sFolder = Path.Combine(sFolder, ((SewerAssetType)nAssetType).ToString());
			}

            if (!Directory.Exists(sFolder))
            {
                if (bAutoCreate)
                    Directory.CreateDirectory(sFolder);
            }

            return sFolder;
        }

        /// <summary>
        /// Get project gis graphic file path
        /// </summary>
		public string GetGPFilePath()
		{
			if (AssetRegInfo == null) return "";

			// Appends .GPFiles to the project key, so a key of C:\Proj\Net gives the folder
			// C:\Proj\Net.GPFiles. That folder is always created, because this method has no
			// bAutoCreate switch.
			string sModelPath = ProjectService.GetInstance().GetProjectKey();
			if (string.IsNullOrEmpty(sModelPath)) return "";

			string sGISMapPath = sModelPath + ".GPFiles";
            if (!Directory.Exists(sGISMapPath))
            {
                Directory.CreateDirectory(sGISMapPath);
            }

			return sGISMapPath;
		}

		/// <summary>
		/// Get MSX data path which is a subfolder in the asset data folder.
		/// </summary>
        public string GetMSXDataPath(bool bAutoCreate = true)
        {
			// Returns empty when the asset folder cannot be found. With bAutoCreate false, the
			// returned MSX path may not exist yet.
			string sAssetPath = GetAssetDataPath(bAutoCreate);
			if(string.IsNullOrEmpty(sAssetPath)) return "";

			string sDataPath = Path.Combine(sAssetPath, "MSX");

            if (!Directory.Exists(sDataPath))
            {
                if(bAutoCreate)
					Directory.CreateDirectory(sDataPath);
            }
			return sDataPath;
        }

		/// <summary>
		/// Return a list of available MSX model names
		/// </summary>
		public List<string> GetMSXFiles()
		{
			try
			{
				// Returns null when there is no project service, and also (via the catch) on any
				// file system error. Callers must therefore handle null as well as an empty list.
				if (ProjectService.GetInstance() == null) return null;

				// automatically contains built-in's
				List<string> sNames = MSXModelInfo.GetBuiltInModelNames();

				// With no MSX folder, only the built-in names are returned.
				string sPath = GetMSXDataPath(false);
				if (!Directory.Exists(sPath))
				{
					return sNames;
				}

				// add any custom items
                string[] files = Directory.GetFiles(sPath, "*.json");
                foreach (string file in files)
                {
                    string sName = Path.GetFileNameWithoutExtension(file);
                    // A file named just .json has an empty name once the extension is removed, so
                    // it is skipped.
                    if (string.IsNullOrEmpty(sName))
                    {
                        continue;
                    }

                    // Names are compared upper-cased, so abc.json is dropped when ABC is already
                    // listed, whether as a built-in or an earlier file. The first spelling seen is
                    // kept.
                    if (sNames.Any(p => p.ToUpper() == sName.ToUpper()))
                    {
                        continue;
                    }

                    sNames.Add(sName);
                }

                return sNames;
			}
			catch (Exception t)
			{
				// The message is shown and the partial list is discarded, so one unreadable
				// directory fails the whole listing.
				ServiceModule.ShowMsg("Could not read MSX model files.", MessageCategory.Error);
				return null;
			}
		}

		/// <summary>
		/// Get the active MSX model name.
		/// </summary>
		public string GetActiveMSXModelName()
        {
			string sName = AssetRegInfo.MSXActiveModel;
			return sName;
		}

		/// <summary>
		/// Return MSX options for the specified model name
		/// </summary>
		public MSXModelInfo GetMSXModelInfo(string sName)
		{
			// Looks up <name>.json in the MSX folder without creating folders. A missing file gets
			// an object from MSXModelInfo.GetModelSeed instead of from disk.
			string sPath = GetMSXDataPath(false);

			string sFile = Path.Combine(sPath, sName + ".json");
			if (!File.Exists(sFile))
			{
				// return nothing loaded model
				return MSXModelInfo.GetModelSeed(sName);
            }

			try
			{
                using (StreamReader sr = new StreamReader(sFile))
                {
                    string contents = sr.ReadToEnd();
                    // Null comes back when reading or parsing fails, or when the file holds no
                    // JSON object at all.
                    MSXModelInfo info = JsonConvert.DeserializeObject<MSXModelInfo>(contents);
					// Because the file name overrides any stored Name, a file renamed on disk
					// loads under its new name.
					if (info != null)
						info.Name = sName;  // set the name - config should not store it, but easier to include for deserializing
                    return info;
                }
			}
			catch (Exception t)
			{
				ServiceModule.ShowMsg("Could not read MSX model data.", MessageCategory.Error);
				return null;
			}
		}

		/// <summary>
		/// Save the MSX config to the data store
		/// </summary>
		public bool SaveMSXModelInfoToDB(MSXModelInfo pModelInfo)
		{
			try
			{
                string sPath = GetMSXDataPath(true);

                // The file is named from pModelInfo.Name, and File.WriteAllText replaces any
                // existing file, so saving under an existing name overwrites it. A null pModelInfo
                // throws here inside the try and is reported as a save failure.
                string sFile = Path.Combine(sPath, pModelInfo.Name + ".json");
                // Formatting.None writes compact JSON on a single line.
                string sJson = JsonConvert.SerializeObject(pModelInfo, Formatting.None);
                File.WriteAllText(sFile, sJson);

                return true;
            }
			catch(Exception t)
			{
				ServiceModule.ShowMsg("Could not save MSX model data. " + t.Message, MessageCategory.Error);
				return false;
			}
		}

		/// <summary>
		/// Delete MSX settings named by sName
		/// </summary>
		public void DeleteMSX(string sName)
        {
			// Uses GetMSXDataPath(true), so the asset and MSX folders are created if absent even
			// when there is then nothing to delete.
			string sPath = GetMSXDataPath(true);

			string sFile = Path.Combine(sPath, sName + ".json");
			if (!File.Exists(sFile)) return;

			// A file that cannot be deleted is left in place with no message and no return value
			// to show it.
			try
			{
				File.Delete(sFile);
			}
			catch(Exception ignored)
            {

            }
		}

		/// <summary>
		/// Get a 2D model data path which is a subfolder in the asset data folder.
		/// </summary>
		public string Get2DModelDataPath(bool bAutoCreate = true, string sName = "")
		{
			// Each named 2D model gets its own folder under 2DModel, so the name Base gives
			// <asset>\2DModel\Base. An empty name returns the 2DModel folder itself.
			string sAssetPath = GetAssetDataPath(bAutoCreate);
			if (string.IsNullOrEmpty(sAssetPath)) return "";

			string sDataPath = Path.Combine(sAssetPath, "2DModel");

			if (!Directory.Exists(sDataPath))
			{
				if (bAutoCreate)
					Directory.CreateDirectory(sDataPath);
			}

			if (!string.IsNullOrEmpty(sName))
			{
				// make subfolder
				sDataPath = Path.Combine(sDataPath, sName);
                if (!Directory.Exists(sDataPath))
                {
                    if (bAutoCreate)
                        Directory.CreateDirectory(sDataPath);
                }
			}
			return sDataPath;
		}

		public string Get2DModelFile(string sName = "Base")
		{
			// Passes true, so asking for the file path creates the model folder. Model.json itself
			// need not exist yet.
			string sPath = Get2DModelDataPath(true, sName);
			string sFile = Path.Combine(sPath, "Model.json");

			return sFile;
		}

		public string Get2DModelDirectory(string sName = "Base")
		{
			// Returns the path of a Model directory inside the model folder. Only the parent model
			// folder is created here, not Model itself.
			string sPath = Get2DModelDataPath(true, sName);
			string sFile = Path.Combine(sPath, "Model");

			return sFile;
		}

		/// <summary>
		/// Return 2D model info for the specified model name
		/// </summary>
		public TwoDModelInfo Get2DModelInfo(string sName = "Base")
		{
			// Looks without creating folders.
			string sPath = Get2DModelDataPath(false, sName);

			string sFile = Path.Combine(sPath, "Model.json");
			if (!File.Exists(sFile))
			{
				// return nothing loaded model
				return new TwoDModelInfo();
			}

			try
			{
				using (StreamReader sr = new StreamReader(sFile))
				{
					string contents = sr.ReadToEnd();
					TwoDModelInfo info = JsonConvert.DeserializeObject<TwoDModelInfo>(contents);
					return info;
				}
			}
			catch (Exception t)
			{
				ServiceModule.ShowMsg("Could not read 2D model data.", MessageCategory.Error);
				return null;
			}
		}

		/// <summary>
		/// Save the Model info to the data store
		/// </summary>
		public bool Save2DModelInfoToDB(TwoDModelInfo pModelInfo)
		{
			try
			{
				// The model's Name picks the folder, so Name Base writes
				// <asset>\2DModel\Base\Model.json after Get2DModelFile creates that folder. A null
				// or empty Name writes Model.json directly in the 2DModel folder.
				string sFile = Get2DModelFile(pModelInfo.Name);

				string sJson = JsonConvert.SerializeObject(pModelInfo, Formatting.None);
				File.WriteAllText(sFile, sJson);

				return true;
			}
			catch (Exception t)
			{
				ServiceModule.ShowMsg("Could not save 2D model data. " + t.Message, MessageCategory.Error);
				return false;
			}
		}

		/// <summary>
		/// Delete 2d model named by sName
		/// </summary>
		public void Delete2DModel(string sName)
		{
			// Without creating anything, finds the model's folder and returns at once if it is
			// absent.
			string sPath = Get2DModelDataPath(false, sName);

			if (!Directory.Exists(sPath)) return;

			try
			{
				// Deletion is recursive only for a named model, removing its Model.json and
				// anything else in its folder. With an empty name the target is the 2DModel
				// folder, deleted non-recursively, which succeeds only if that folder is empty.
				// Any failure is ignored.
				Directory.Delete(sPath, !string.IsNullOrEmpty(sName));
			}
			catch (Exception ignored)
			{

			}
		}

		/// <summary>
		/// Get a Temperature data path which is a subfolder in the asset data folder.
		/// </summary>
		public string GetTemperatureModelDataPath(bool bAutoCreate = true)
		{
			// Same scheme as the MSX folder, using a Temperature subfolder of the asset folder.
			string sAssetPath = GetAssetDataPath(bAutoCreate);
			if (string.IsNullOrEmpty(sAssetPath)) return "";

			string sDataPath = Path.Combine(sAssetPath, "Temperature");

			if (!Directory.Exists(sDataPath))
			{
				if (bAutoCreate)
					Directory.CreateDirectory(sDataPath);
			}
			return sDataPath;
		}

		/// <summary>
		/// Return a list of available Temperature model names
		/// </summary>
		public List<string> GetTemperatureModelFiles()
		{
			try
			{
				if (ProjectService.GetInstance() == null) return null;

				// There are no built-in names here, so a missing folder yields an empty list
				// rather than defaults.
				List<string> sNames = new List<string>();

				string sPath = GetTemperatureModelDataPath(false);
				if (!Directory.Exists(sPath))
				{
					return sNames;
				}

				// add any custom items
				string[] files = Directory.GetFiles(sPath, "*.json");
				foreach (string file in files)
				{
					string sName = Path.GetFileNameWithoutExtension(file);
					if (string.IsNullOrEmpty(sName))
					{
						continue;
					}

					// Same upper-cased duplicate check as the MSX list; the first spelling found
					// on disk is kept.
					if (sNames.Any(p => p.ToUpper() == sName.ToUpper()))
					{
						continue;
					}

					sNames.Add(sName);
				}

				return sNames;
			}
			catch (Exception t)
			{
				ServiceModule.ShowMsg("Could not read temperature model files.", MessageCategory.Error);
				return null;
			}
		}

		/// <summary>
		/// Return Temperature info for the specified model name
		/// </summary>
		public TemperatureModelInfo GetTemperatureModelInfo(string sName = "Base")
		{
			string sPath = GetTemperatureModelDataPath(false);

			string sFile = Path.Combine(sPath, sName + ".json");
			// A missing file yields a fresh TemperatureModelInfo whose Name is not set from sName,
			// while a file that loads does take its Name from sName.
			if (!File.Exists(sFile))
			{
				// return nothing loaded model
				return new TemperatureModelInfo() ;
			}

			try
			{
				using (StreamReader sr = new StreamReader(sFile))
				{
					string contents = sr.ReadToEnd();
					TemperatureModelInfo info = JsonConvert.DeserializeObject<TemperatureModelInfo>(contents);
					if (info != null)
						info.Name = sName;  // set the name - config should not store it, but easier to include for deserializing
					return info;
				}
			}
			catch (Exception t)
			{
				ServiceModule.ShowMsg("Could not read Temperature model data.", MessageCategory.Error);
				return null;
			}
		}

		/// <summary>
		/// Save the Temperature info to the data store
		/// </summary>
		public bool SaveTemperatureModelInfoToDB(TemperatureModelInfo pModelInfo)
		{
			try
			{
				string sPath = GetTemperatureModelDataPath(true);

				// Stored as <Name>.json in the Temperature folder, replacing any earlier file with
				// that name.
				string sFile = Path.Combine(sPath, pModelInfo.Name + ".json");
				string sJson = JsonConvert.SerializeObject(pModelInfo, Formatting.None);
				File.WriteAllText(sFile, sJson);

				return true;
			}
			catch (Exception t)
			{
				ServiceModule.ShowMsg("Could not save Temperature model data. " + t.Message, MessageCategory.Error);
				return false;
			}
		}

		/// <summary>
		/// Delete Temperature settings named by sName
		/// </summary>
		public void DeleteTemperatureModel(string sName)
		{
			// Passing true means a delete request can create the asset and Temperature folders
			// even when no file is there.
			string sPath = GetTemperatureModelDataPath(true);

			string sFile = Path.Combine(sPath, sName + ".json");
			if (!File.Exists(sFile)) return;

			try
			{
				File.Delete(sFile);
			}
			catch (Exception ignored)
			{

			}
		}

		public string GetRDIIDataPath(bool bAutoCreate = true)
        {
            // Gives the RDIICalibration subfolder of the asset folder, created only when
            // bAutoCreate is true.
            string sAssetPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(sAssetPath)) return "";

            string sDataPath = Path.Combine(sAssetPath, "RDIICalibration");

            if (!Directory.Exists(sDataPath))
            {
                if (bAutoCreate)
                    Directory.CreateDirectory(sDataPath);
            }
            return sDataPath;
        }

		/// <summary>
		/// Return a list of available RDII model names
		/// </summary>
		public List<string> GetRDIIFiles()
		{
            try
            {
                if (ProjectService.GetInstance() == null) return null;

                // The list holds only names found on disk, in whatever order Directory.GetFiles
                // returns them.
                List<string> sNames = new List<string>();

                string sPath = GetRDIIDataPath(false);
                if (!Directory.Exists(sPath))
                {
                    return sNames;
                }

                // add any custom items
                string[] files = Directory.GetFiles(sPath, "*.json");
                foreach (string file in files)
                {
                    string sName = Path.GetFileNameWithoutExtension(file);
                    if (string.IsNullOrEmpty(sName))
                    {
                        continue;
                    }

                    if (sNames.Any(p => p.ToUpper() == sName.ToUpper()))
                    {
                        continue;
                    }

                    sNames.Add(sName);
                }

                return sNames;
            }
            catch (Exception t)
            {
                ServiceModule.ShowMsg("Could not read RDII calibration files.", MessageCategory.Error);
                return null;
            }
        }

		public RDIICalibrationInfo GetRDIICalibrationInfo(string sName)
		{
            string sPath = GetRDIIDataPath(false);

            string sFile = Path.Combine(sPath, sName + ".json");
            // Unlike the MSX and Temperature loaders, a missing file returns null here rather than
            // a default object. So null can mean absent, empty or unreadable.
            if (!File.Exists(sFile))
            {
                return null;
            }

            try
            {
                using (StreamReader sr = new StreamReader(sFile))
                {
                    string contents = sr.ReadToEnd();
                    RDIICalibrationInfo info = JsonConvert.DeserializeObject<RDIICalibrationInfo>(contents);
					if (info != null)
						info.Name = sName;  // set the name - config should not store it, but easier to include for deserializing
                    return info;
                }
            }
            catch (Exception t)
            {
                ServiceModule.ShowMsg("Could not read RDII calibration data.", MessageCategory.Error);
                return null;
            }
        }

		public void DeleteRDIICalibration(string sName)
		{
			// As with the other deletes, the folder is created if absent and a failed delete is
			// ignored.
			string sPath = GetRDIIDataPath(true);

			string sFile = Path.Combine(sPath, sName + ".json");
			if (!File.Exists(sFile)) return;

			try
			{
				File.Delete(sFile);
			}
			catch (Exception ignored)
			{

			}
		}

		/// <summary>
		/// Save RDII Calibration Info to file
		/// </summary>
		public bool SaveRDIICalibrationInfo(Core.Calibration.RDIICalibrationInfo pRDIICalInfo)
		{
            // A null object is rejected before any folder is created.
            if (pRDIICalInfo == null) return false;

			try
			{
                string sPath = GetRDIIDataPath(true);
				string sFile = Path.Combine(sPath, pRDIICalInfo.Name + ".json");

				string sJson = JsonConvert.SerializeObject(pRDIICalInfo, Formatting.None);
				File.WriteAllText(sFile, sJson);

				return true;
			}
			catch (Exception t)
			{
				ServiceModule.ShowMsg("Could not save RDII Calibration data. " + t.Message, MessageCategory.Error);
				return false;
			}
		}

		public string GetRDIISensitivityDataPath(bool bAutoCreate = true)
        {
            // Sensitivity settings share the RDIICalibrationInfo type with calibration but are
            // kept in the separate RDIISensitivity folder. The same name can therefore exist in
            // both without one overwriting the other.
            string sAssetPath = GetAssetDataPath(bAutoCreate);
            if (string.IsNullOrEmpty(sAssetPath)) return "";

            string sDataPath = Path.Combine(sAssetPath, "RDIISensitivity");

            if (!Directory.Exists(sDataPath))
            {
                if (bAutoCreate)
                    Directory.CreateDirectory(sDataPath);
            }
            return sDataPath;
        }

		/// <summary>
		/// Return a list of available RDII Sensitivity Calibration names
		/// </summary>
		public List<string> GetRDIISensitivityFiles()
		{
            try
            {
                if (ProjectService.GetInstance() == null) return null;

                List<string> sNames = new List<string>();

                string sPath = GetRDIISensitivityDataPath(false);
                if (!Directory.Exists(sPath))
                {
                    return sNames;
                }

                // add any custom items
                string[] files = Directory.GetFiles(sPath, "*.json");
                foreach (string file in files)
                {
                    string sName = Path.GetFileNameWithoutExtension(file);
                    if (string.IsNullOrEmpty(sName))
                    {
                        continue;
                    }

                    if (sNames.Any(p => p.ToUpper() == sName.ToUpper()))
                    {
                        continue;
                    }

                    sNames.Add(sName);
                }

                return sNames;
            }
            catch (Exception t)
            {
                ServiceModule.ShowMsg("Could not read RDII Sensitivity files.", MessageCategory.Error);
                return null;
            }
        }

		public RDIICalibrationInfo GetRDIISensitivityInfo(string sName)
		{
            string sPath = GetRDIISensitivityDataPath(false);

            string sFile = Path.Combine(sPath, sName + ".json");
            // As for calibration, a missing sensitivity file gives null rather than a default
            // object.
            if (!File.Exists(sFile))
            {
                return null;
            }

            try
            {
                using (StreamReader sr = new StreamReader(sFile))
                {
                    string contents = sr.ReadToEnd();
                    RDIICalibrationInfo info = JsonConvert.DeserializeObject<RDIICalibrationInfo>(contents);
					if (info != null)
						info.Name = sName;  // set the name - config should not store it, but easier to include for deserializing
                    return info;
                }
            }
            catch (Exception t)
            {
                ServiceModule.ShowMsg("Could not read RDII Sensitivity data.", MessageCategory.Error);
                return null;
            }
        }

		public void DeleteRDIISensitivity(string sName)
		{
			string sPath = GetRDIISensitivityDataPath(true);

			string sFile = Path.Combine(sPath, sName + ".json");
			if (!File.Exists(sFile)) return;

			try
			{
				File.Delete(sFile);
			}
			catch (Exception ignored)
			{

			}
		}

		/// <summary>
		/// Save RDII Sensitivity Config to file
		/// </summary>
		public bool SaveRDIISensitivityInfo(Core.Calibration.RDIICalibrationInfo pRDIICalInfo)
		{
			// A null object is rejected before GetRDIISensitivityDataPath can create folders.
			if (pRDIICalInfo == null) return false;

			try
			{
				string sPath = GetRDIISensitivityDataPath(true);
				string sFile = Path.Combine(sPath, pRDIICalInfo.Name + ".json");

				string sJson = JsonConvert.SerializeObject(pRDIICalInfo, Formatting.None);
				File.WriteAllText(sFile, sJson);

				return true;
			}
			catch (Exception t)
			{
				ServiceModule.ShowMsg("Could not save RDII Sensitivity data. " + t.Message, MessageCategory.Error);
				return false;
			}
		}

		public string GetSubcatchCalibrationDataPath(bool bAutoCreate = true)
		{
			// Same pattern as the RDII folders, under SubcatchCalibration.
			string sAssetPath = GetAssetDataPath(bAutoCreate);
			if (string.IsNullOrEmpty(sAssetPath)) return "";

			string sDataPath = Path.Combine(sAssetPath, "SubcatchCalibration");

			if (!Directory.Exists(sDataPath))
			{
				if (bAutoCreate)
					Directory.CreateDirectory(sDataPath);
			}
			return sDataPath;
		}

		/// <summary>
		/// Return a list of available Subcatch model names
		/// </summary>
		public List<string> GetSubcatchCalibrationFiles()
		{
			try
			{
				if (ProjectService.GetInstance() == null) return null;

				// Holds only names found on disk; a missing folder yields an empty list, while an
				// error yields null.
				List<string> sNames = new List<string>();

				string sPath = GetSubcatchCalibrationDataPath(false);
				if (!Directory.Exists(sPath))
				{
					return sNames;
				}

				// add any custom items
				string[] files = Directory.GetFiles(sPath, "*.json");
				foreach (string file in files)
				{
					string sName = Path.GetFileNameWithoutExtension(file);
					if (string.IsNullOrEmpty(sName))
					{
						continue;
					}

					if (sNames.Any(p => p.ToUpper() == sName.ToUpper()))
					{
						continue;
					}

					sNames.Add(sName);
				}

				return sNames;
			}
			catch (Exception t)
			{
				ServiceModule.ShowMsg("Could not read subcatchment calibration files.", MessageCategory.Error);
				return null;
			}
		}

		public SubcatchCalibrationInfo GetSubcatchCalibrationInfo(string sName)
		{
			string sPath = GetSubcatchCalibrationDataPath(false);

			string sFile = Path.Combine(sPath, sName + ".json");
			// A missing file gives null, so callers cannot tell an absent file from an unreadable
			// one without checking the list.
			if (!File.Exists(sFile))
			{
				return null;
			}

			try
			{
				using (StreamReader sr = new StreamReader(sFile))
				{
					string contents = sr.ReadToEnd();
					SubcatchCalibrationInfo info = JsonConvert.DeserializeObject<SubcatchCalibrationInfo>(contents);
					if (info != null)
						info.Name = sName;  // set the name - config should not store it, but easier to include for deserializing
					return info;
				}
			}
			catch (Exception t)
			{
				ServiceModule.ShowMsg("Could not read subcatchment calibration data.", MessageCategory.Error);
				return null;
			}
		}

		public void DeleteSubcatchCalibration(string sName)
		{
			string sPath = GetSubcatchCalibrationDataPath(true);

			string sFile = Path.Combine(sPath, sName + ".json");
			if (!File.Exists(sFile)) return;

			try
			{
				File.Delete(sFile);
			}
			catch (Exception ignored)
			{

			}
		}

		/// <summary>
		/// Save SubcatchCalibration Info to file
		/// </summary>
		public bool SaveSubcatchCalibrationInfo(SubcatchCalibrationInfo pDataInfo)
		{
			if (pDataInfo == null) return false;

			try
			{
				string sPath = GetSubcatchCalibrationDataPath(true);
				// The file name comes from pDataInfo.Name, so saving a renamed object writes a new
				// file and leaves the old one in place.
				string sFile = Path.Combine(sPath, pDataInfo.Name + ".json");

				string sJson = JsonConvert.SerializeObject(pDataInfo, Formatting.None);
				File.WriteAllText(sFile, sJson);

				return true;
			}
			catch (Exception t)
			{
				ServiceModule.ShowMsg("Could not save Subcatchment Calibration data. " + t.Message, MessageCategory.Error);
				return false;
			}
		}

		public string GetWaterCalibrationDataPath(bool bAutoCreate = true)
		{
			// Same pattern as the other data folders, under WaterCalibrationData.
			string sAssetPath = GetAssetDataPath(bAutoCreate);
			if (string.IsNullOrEmpty(sAssetPath)) return "";

			string sDataPath = Path.Combine(sAssetPath, "WaterCalibrationData");

			if (!Directory.Exists(sDataPath))
			{
				if (bAutoCreate)
					Directory.CreateDirectory(sDataPath);
			}
			return sDataPath;
		}

		/// <summary>
		/// Return a list of available Water model names
		/// </summary>
		public List<string> GetWaterCalibrationFiles()
		{
			try
			{
				if (ProjectService.GetInstance() == null) return null;

				List<string> sNames = new List<string>();

				string sPath = GetWaterCalibrationDataPath(false);
				if (!Directory.Exists(sPath))
				{
					return sNames;
				}

				// add any custom items
				string[] files = Directory.GetFiles(sPath, "*.json");
				foreach (string file in files)
				{
					string sName = Path.GetFileNameWithoutExtension(file);
					if (string.IsNullOrEmpty(sName))
					{
						continue;
					}

					// The upper-cased comparison keeps one entry per name even on file systems
					// where file names differ only by case.
					if (sNames.Any(p => p.ToUpper() == sName.ToUpper()))
					{
						continue;
					}

					sNames.Add(sName);
				}

				return sNames;
			}
			catch (Exception t)
			{
				ServiceModule.ShowMsg("Could not read water calibration files.", MessageCategory.Error);
				return null;
			}
		}

		public WaterCalibrationInfo GetWaterCalibrationInfo(string sName)
		{
			string sPath = GetWaterCalibrationDataPath(false);

			string sFile = Path.Combine(sPath, sName + ".json");
			// A missing file gives null rather than a default object.
			if (!File.Exists(sFile))
			{
				return null;
			}

			try
			{
				using (StreamReader sr = new StreamReader(sFile))
				{
					string contents = sr.ReadToEnd();
					WaterCalibrationInfo info = JsonConvert.DeserializeObject<WaterCalibrationInfo>(contents);
					if (info != null)
						info.Name = sName;  // set the name - config should not store it, but easier to include for deserializing
					return info;
				}
			}
			catch (Exception t)
			{
				ServiceModule.ShowMsg("Could not read water calibration data.", MessageCategory.Error);
				return null;
			}
		}

		public void DeleteWaterCalibration(string sName)
		{
			// As with the other deletes, the folder is created if absent and a failed delete is
			// ignored.
			string sPath = GetWaterCalibrationDataPath(true);

			string sFile = Path.Combine(sPath, sName + ".json");
			if (!File.Exists(sFile)) return;

			try
			{
				File.Delete(sFile);
			}
			catch (Exception ignored)
			{

			}
		}

		/// <summary>
		/// Save WaterCalibration Info to file
		/// </summary>
		public bool SaveWaterCalibrationInfo(WaterCalibrationInfo pDataInfo)
		{
			if (pDataInfo == null) return false;

			try
			{
				string sPath = GetWaterCalibrationDataPath(true);
				// The file name comes from pDataInfo.Name; any existing file with that name is
				// replaced.
				string sFile = Path.Combine(sPath, pDataInfo.Name + ".json");

				string sJson = JsonConvert.SerializeObject(pDataInfo, Formatting.None);
				File.WriteAllText(sFile, sJson);

				return true;
			}
			catch (Exception t)
			{
				ServiceModule.ShowMsg("Could not save Water Calibration data. " + t.Message, MessageCategory.Error);
				return false;
			}
		}

		public string GetFireflowTestDataPath(bool bAutoCreate = true)
		{
			// Finds the FireflowTestData subfolder the same way as the other data folders,
			// creating it only when bAutoCreate is true.
			string sAssetPath = GetAssetDataPath(bAutoCreate);
			if (string.IsNullOrEmpty(sAssetPath)) return "";

			string sDataPath = Path.Combine(sAssetPath, "FireflowTestData");

			if (!Directory.Exists(sDataPath))
			{
				if (bAutoCreate)
					Directory.CreateDirectory(sDataPath);
			}
			return sDataPath;
		}
	}
}
