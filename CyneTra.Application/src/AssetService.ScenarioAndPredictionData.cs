using System;
using System.Collections.Generic;
using System.Linq;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Water;
using CyneTra.Core.ML;
using CyneTra.Core.Survey;
using CyneTra.Core.Risk;
using System.IO;
using System.Web;
using Newtonsoft.Json;
using CyneTra.Core.SWMM;
using CyneTra.Core.Water.Surge;
using CyneTra.EntityFrameworkCore;
using System.Reflection;
using TelraTec.Model;

namespace CyneTra.Application
{
	public partial class AssetService : BaseService, IAssetService
	{
		public string GetModelReportPath(string sScenarioName, bool bAutoCreate = true)
		{
			string sPath = GetAssetDataPath(bAutoCreate);
			if (string.IsNullOrEmpty(sScenarioName) || sScenarioName.ToUpper() == "BASE")
				sPath = Path.Combine(sPath, "Base.rpt");
			else
				sPath = Path.Combine(sPath, sScenarioName + "\\model.rpt");
			return sPath;
		}

		public string GetActiveScenarioPath()
		{
			string sScenarioName = AssetRegInfo.ActiveScenario;
			return GetScenarioPath(sScenarioName);
		}

		public string GetScenarioPath(string sScenarioName)
		{
			string sPath = GetAssetDataPath(true);
			if (string.IsNullOrEmpty(sScenarioName) || sScenarioName.ToUpper() == "BASE")
				return sPath;
			else
			{
				sPath = Path.Combine(sPath, sScenarioName);
				return sPath;
			}
		}

		public WaterModelInfo OpenModelInfo(string sScenario)
		{
			if (AssetRegInfo.AssetCategory == AssetCategory.Sewer) return null;
			WaterModelInfo pModelInfo = new WaterModelInfo();
			string sModelDataFile = GetInstance().GetModelRunPath(sScenario);
			if (File.Exists(sModelDataFile))
			{
				pModelInfo = WaterModelInfo.ReadData(sModelDataFile);
			}
			else
			{
				string sInpFile = GetInstance().GetModelPath(sScenario);
				if (File.Exists(sInpFile))
				{
					string sRptFile = GetInstance().GetModelOutputPath(sScenario, "");
					pModelInfo = ModelService.GetInstance().GetEPANETModelInfo(sInpFile, sRptFile, false);
				}
			}
			ScenarioInfo pScenarioInfo = GetInstance().GetScenarioInfo(sScenario);
			GetInstance().ReadAlternativeModelData(pModelInfo, pScenarioInfo);
			return pModelInfo;
		}

		public string GetScenario2DModelName(string sScenario)
		{
			string sModelRunPath = GetModelRunPath(sScenario, false);
			if ( ! File.Exists(sModelRunPath ) ) return "";
			try
			{
			    long lineCount = 0;
			    using (StreamReader reader = new StreamReader(sModelRunPath))
			    using (JsonTextReader jsonReader = new JsonTextReader(reader))
			    {
			        while (jsonReader.Read())
			        {
		                lineCount++;
			            if (jsonReader.TokenType == JsonToken.PropertyName && 
			                string.Equals(jsonReader.Value?.ToString(), "TwoDModel", StringComparison.OrdinalIgnoreCase))
			            {
			            	if ( lineCount > 100 )
			            	{
			            		break;
			            	}
			                if (jsonReader.Read())
			                {
			                    return jsonReader.Value?.ToString() ?? "";
			                }
			            }
			        }
			    }
			}
			catch
			{
			    return "";
			}
			return "";
		}

		public SWMMModelInfo OpenSWMMModelInfo(string sScenario)
		{
			if (AssetRegInfo.AssetCategory == AssetCategory.Water) return null;
			SWMMModelInfo pModelInfo = new SWMMModelInfo();
			string sModelDataFile = GetInstance().GetModelRunPath(sScenario);
			if (File.Exists(sModelDataFile))
			{
				pModelInfo = SWMMModelInfo.ReadData(sModelDataFile);
			}
			else
			{
				string sInpFile = GetInstance().GetModelPath(sScenario);
				if (File.Exists(sInpFile))
				{
					string sRptFile = GetInstance().GetModelOutputPath(sScenario, "");
					string sError = "";
					pModelInfo = SWMMModelInfo.GetSWMMModelInfo(sInpFile, ref sError);
				}
			}
			ScenarioInfo pScenarioInfo = GetInstance().GetScenarioInfo(sScenario);
			GetInstance().ReadAlternativeModelData(pModelInfo, pScenarioInfo);
			return pModelInfo;
		}

		public bool SaveScenarioData(ScenarioInfo pScenarioInfo, WaterModelInfo pModelInfo)
		{
			if (pScenarioInfo == null) return false;
			string modelRunPath = GetModelRunPath(pScenarioInfo.Name);
			if (string.IsNullOrEmpty(modelRunPath)) return false;
			return SaveWaterScenarioDataToTargets(pScenarioInfo, pModelInfo, modelRunPath, GetWaterAlternativeTargetPaths(pScenarioInfo), markDigitalTwinClean: false, requireSuccessfulWrites: false);
		}

		public bool SaveScenarioData(ScenarioInfo pScenarioInfo, SWMMModelInfo pModelInfo)
		{
			if (pScenarioInfo == null) return false;
			string modelRunPath = GetModelRunPath(pScenarioInfo.Name);
			if (string.IsNullOrEmpty(modelRunPath)) return false;
			return SaveSewerScenarioDataToTargets(pScenarioInfo, pModelInfo, modelRunPath, GetSewerAlternativeTargetPaths(pScenarioInfo), markDigitalTwinClean: false, requireSuccessfulWrites: false);
		}

		public bool SaveScenarioDataToApprovedTargets(ScenarioInfo pScenarioInfo, WaterModelInfo pModelInfo, string approvedModelRunFile, IReadOnlyDictionary<int, string> approvedAlternativeFiles, bool markDigitalTwinClean = true)
		{
			return SaveWaterScenarioDataToTargets(pScenarioInfo, pModelInfo, approvedModelRunFile, approvedAlternativeFiles, markDigitalTwinClean, requireSuccessfulWrites: true);
		}

		public bool SaveScenarioDataToApprovedTargets(ScenarioInfo pScenarioInfo, SWMMModelInfo pModelInfo, string approvedModelRunFile, IReadOnlyDictionary<int, string> approvedAlternativeFiles, bool markDigitalTwinClean = true)
		{
			return SaveSewerScenarioDataToTargets(pScenarioInfo, pModelInfo, approvedModelRunFile, approvedAlternativeFiles, markDigitalTwinClean, requireSuccessfulWrites: true);
		}

		private bool SaveWaterScenarioDataToTargets(ScenarioInfo pScenarioInfo, WaterModelInfo pModelInfo, string approvedModelRunFile, IReadOnlyDictionary<int, string> approvedAlternativeFiles, bool markDigitalTwinClean, bool requireSuccessfulWrites)
		{
			if (pModelInfo == null ||
				(requireSuccessfulWrites && pScenarioInfo == null) ||
				string.IsNullOrWhiteSpace(approvedModelRunFile) ||
				approvedAlternativeFiles == null)
			{
				return false;
			}

			bool savedBase = pModelInfo.SaveData(Path.GetFullPath(approvedModelRunFile));
			bool savedAlternatives = SaveWaterAlternativeModelDataToApprovedTargets(pModelInfo, approvedAlternativeFiles, requireSuccessfulWrites);
			if (requireSuccessfulWrites && (!savedBase || !savedAlternatives))
			{
				return false;
			}
			if (markDigitalTwinClean)
			{
				IsDigitalTwinDirty = false;
			}
			return true;
		}

		private bool SaveSewerScenarioDataToTargets(ScenarioInfo pScenarioInfo, SWMMModelInfo pModelInfo, string approvedModelRunFile, IReadOnlyDictionary<int, string> approvedAlternativeFiles, bool markDigitalTwinClean, bool requireSuccessfulWrites)
		{
			if (pModelInfo == null ||
				(requireSuccessfulWrites && pScenarioInfo == null) ||
				string.IsNullOrWhiteSpace(approvedModelRunFile) ||
				approvedAlternativeFiles == null)
			{
				return false;
			}

			bool savedBase = pModelInfo.SaveData(Path.GetFullPath(approvedModelRunFile));
			bool savedAlternatives = SaveSewerAlternativeModelDataToApprovedTargets(pModelInfo, approvedAlternativeFiles, requireSuccessfulWrites);
			if (requireSuccessfulWrites && (!savedBase || !savedAlternatives))
			{
				return false;
			}
			if (markDigitalTwinClean)
			{
				IsDigitalTwinDirty = false;
			}
			return true;
		}

		public bool SaveActiveScenarioData(
			bool bRecreateInpFile = true, 
			System.Text.StringBuilder? pAdditionSection = null,
			System.Text.StringBuilder? pAdditionCurve = null,
			System.Text.StringBuilder? pAdditionControl = null,
			double rMinPressure = -1,
			TemperatureModelInfo? pTempModelInfo = null,
			TwoDAreaInfo? p2DAreaInfo = null,
			bool bForceSteadState = false,
			FireflowZoneInfo? pFFZoneInfo = null,
			SWMMOutageInfo? pSWMMOutageInfo = null,
			IsolationInfo? pIsolationInfo = null
			)
		{
			if ( AssetRegInfo == null ) return false;
			if (AssetRegInfo.IsWater())
			{
				WaterModelInfo? pModelInfo = ModelService.GetInstance().ModelInfo;
				if (pModelInfo == null) return false;
				string modelRunPath = GetModelRunPath(AssetRegInfo.ActiveScenario);
				if (string.IsNullOrEmpty(modelRunPath)) return false;
				ScenarioInfo activeScenarioInfo = GetActiveScenarioInfo();
				if (!SaveWaterScenarioDataToTargets(activeScenarioInfo, pModelInfo, modelRunPath, GetWaterAlternativeTargetPaths(activeScenarioInfo), markDigitalTwinClean: false, requireSuccessfulWrites: false))
				{
					return false;
				}
				if (bRecreateInpFile)
				{
					string inpFilePath = GetModelPath(AssetRegInfo.ActiveScenario);
					if (string.IsNullOrEmpty(inpFilePath)) return false;
					return pModelInfo.ExportEPANETInpFile(inpFilePath, 
						pAdditionSection, pAdditionCurve, pAdditionControl, 
						rMinPressure, bForceSteadState, pFFZoneInfo, null, null,
						null, null, pIsolationInfo, false);
				}
			}
			else
			{
				SWMMModelInfo? pModelInfo = ModelService.GetInstance().SWMMModelInfo;
				if (pModelInfo == null) return false;
				string modelRunPath = GetModelRunPath(AssetRegInfo.ActiveScenario);
				if (string.IsNullOrEmpty(modelRunPath)) return false;
				ScenarioInfo activeScenarioInfo = GetActiveScenarioInfo();
				if (!SaveSewerScenarioDataToTargets(activeScenarioInfo, pModelInfo, modelRunPath, GetSewerAlternativeTargetPaths(activeScenarioInfo), markDigitalTwinClean: false, requireSuccessfulWrites: false))
				{
					return false;
				}
				if (bRecreateInpFile)
				{
					string inpFilePath = GetModelPath(AssetRegInfo.ActiveScenario);
					if (string.IsNullOrEmpty(inpFilePath)) return false;
					string sLocationPath = ProjectService.GetInstance().GetProjectLocation();
					return pModelInfo.ExportInpFile(inpFilePath, sLocationPath, false, pTempModelInfo, p2DAreaInfo, pSWMMOutageInfo);
				}
			}
			IsDigitalTwinDirty = false;
			return true;
		}

		private CyneTraDbContext GetDBContext()
		{
			if (m_pDBContext == null)
			{
				m_pDBContext = new CyneTraDbContext(ProjectService.GetInstance().GetProjectDBConnectionString());
				SQLitePCL.raw.SetProvider(new SQLitePCL.SQLite3Provider_e_sqlite3());
				m_pDBContext.Create();
			}
			return m_pDBContext;
		}

		public void Reset()
		{
			var pDBContext = m_pDBContext;
			m_pDBContext = null;
			try
			{
				if ( pDBContext == null )
				{
				}
				else pDBContext.Dispose();
			}
			catch
			{
				// Intentionally ignored: the stale context will be recreated on demand.
			}
			m_pPipeInspInfo = null;
			m_pRiskInfo = null;
			AssetRegInfo = null;
			LiveSelectInfo = new LiveSelectInfo(LiveSelectType.None, AssetIDType.All);
			IsDigitalTwinDirty = false;
		}

		public bool InitializeAssetRegInfo(string sFile)
		{
			AssetRegInfo = null;
			if (string.IsNullOrEmpty(sFile)) return false;
			if (!File.Exists(sFile))
			{
				AssetRegInfo = new AssetRegInfo();
				return true;
			}
			AssetRegInfo? pRegInfo = AssetRegInfo.ReadData(sFile);
			if (pRegInfo == null) return false;
			AssetRegInfo = pRegInfo;
			return true;
		}

		public bool SaveAssetRegInfo(string sFile = "")
		{
			if (string.IsNullOrEmpty(sFile)) sFile = ProjectService.GetInstance().GetProjectKey() + ".ATD";
			return AssetRegInfo.SaveData(sFile);
		}

		public bool SaveInfoTables()
		{
			InfoTables? pInfoTables = ModelService.GetInstance().InfoTables;
			if (pInfoTables == null || pInfoTables.IsEmpty()) return false;
			string sInfoTablePath = GetInstance().GetInfoTablePath(false);
			return pInfoTables.SaveData(sInfoTablePath);
		}

		public bool SaveFailurePredictionModelDataToDB(List<MLModelInput> list)
		{
			try
			{
				string sPath = GetInstance().GetAssetDataPath(true) + "\\FailurePredictionInput.json";
				string json = JsonConvert.SerializeObject(list, Formatting.None);
				File.WriteAllText(sPath, json);
				return true;
			} catch ( Exception ex )
			{
				ServiceModule.ShowMsg("Could not save Failure Prediction data. " + ex.Message, MessageCategory.Warning);
				return false;
			}
		}

		public List<MLModelInput>? GetFailurePredictionModelData()
		{
			try
			{
				string sPath = GetInstance().GetAssetDataPath(true) + "\\FailurePredictionInput.json";
				if (!File.Exists(sPath))
				{
#if DEBUG
					ServiceModule.ShowMsg("no Failure Prediction input data file found .", MessageCategory.Exception);
#endif
					return null;
				}
				using (StreamReader file = new StreamReader(sPath))
				{
					string json = file.ReadToEnd();

					// 使用 JsonConvert.DeserializeObject 来反序列化 JSON 字符串
					return JsonConvert.DeserializeObject<List<MLModelInput>>(json);
				}
			} catch ( Exception ex)
			{
				ServiceModule.ShowMsg("Could not read Failure Prediction data.", MessageCategory.Warning);
				return null;
			}
		}

		public bool ProduceMLInputCSVFile(double rPercentageForTesting = 0, string csvFilePath = @"C:\CyneTra")
		{
			List<MLModelInput>? pInputList = GetFailurePredictionModelData();
			if ( pInputList == null || pInputList.Count < 1) return false;
			if ( rPercentageForTesting > 0 )
			{
				int nCount = pInputList.Count;
				int nTestCount = Convert.ToInt32(nCount * rPercentageForTesting);
				List<MLModelInput> pTestingList = new List<MLModelInput>();
				Random random = new Random();
				int rIndex = 0;
				while (pInputList.Count > nCount - nTestCount)
				{
					rIndex = random.Next(0, pInputList.Count);

					pTestingList.Add(pInputList[rIndex]);
					pInputList.RemoveAt(rIndex);
				}
				ProduceMLInputCSVFile(pInputList, csvFilePath + "\\model.csv");
				ProduceMLInputCSVFile(pTestingList, csvFilePath + "\\testing.csv");
				return true;
			}
			else
			{
				return ProduceMLInputCSVFile(pInputList, csvFilePath + "\\model.csv");
			}
		}

		public bool ProduceMLInputCSVFile(List<MLModelInput> modelInput, string csvFile)
		{
			if ( modelInput == null || modelInput.Count < 1) return false;

			var properties = modelInput.First().GetType().GetProperties();
			string header = string.Join(", ", properties.Select(prop => prop.Name));
			var sb = new System.Text.StringBuilder();
			sb.AppendLine(header);
			foreach (var entityObject in modelInput)
			{
				header = string.Join(", ", properties.Select(prop => (prop.GetValue(entityObject) ?? "").ToString()));
				sb.AppendLine(header);
			}
			File.WriteAllText(csvFile, sb.ToString());
			return true;
		}
		private List<E> ShuffleList<E>(List<E> inputList)
		{
			var randomList = new List<E>();

			var random = new Random();
			var randomIndex = 0;
			while (inputList.Count > 0)
			{
				randomIndex = random.Next(0, inputList.Count); //Choose a random object in the list
				randomList.Add(inputList[randomIndex]); //add it to the new, random list
				inputList.RemoveAt(randomIndex); //remove to avoid duplicates
			}

			return randomList; //return the new random list
		}
		public int GetPredictHorizon()
		{
			int nPredictHorizon = 10;
			if ( AssetRegInfo != null )
			{
				switch ( AssetRegInfo.PredictionHorizon )
				{
					case PredictionHorizon.Year5:
						nPredictHorizon = 5;break;
					case PredictionHorizon.Year10:
						nPredictHorizon = 10; break;
					case PredictionHorizon.Year15:
						nPredictHorizon = 15; break;
					case PredictionHorizon.Year20:
						nPredictHorizon = 20; break;
					case PredictionHorizon.Year30:
						nPredictHorizon = 30; break;
				}
			}
			return nPredictHorizon;
		}

		public int GetMLPredictionAssetType()
		{
			int nAssetType = AssetRegInfo.GetPipeAssetType();
			if (AssetRegInfo.FailurePredictionInfo != null)
			{
				nAssetType = AssetRegInfo.FailurePredictionInfo.AssetType;
			}
			return nAssetType;
		}

		public List<TelraTec.Model.ModelResult>? GetMLPredictionData(bool bShouldMsg = true)
		{
			try
			{
				string sPath = GetInstance().GetAssetDataPath(true) + "\\ModelResult.json";
				if (!File.Exists(sPath))
				{
					if ( bShouldMsg ) ServiceModule.ShowMsg("Failure prediction output file doen't exist.", MessageCategory.Warning);
					return null;
				}
				using (StreamReader file = new StreamReader(sPath))
				{
					string json = file.ReadToEnd();

					// 使用 JsonConvert.DeserializeObject 来反序列化 JSON 字符串
					return JsonConvert.DeserializeObject<List<TelraTec.Model.ModelResult>>(json);
				}
			}
			catch (Exception ex)
			{
				ServiceModule.ShowMsg("Could not read failure prediction output.", MessageCategory.Warning);
				return null;
			}
		}

		public Dictionary<string, TelraTec.Model.ModelResult>? GetMLPredictionDictionary()
		{
			List<TelraTec.Model.ModelResult>? pResultList = GetMLPredictionData();
			if ( pResultList == null || pResultList.Count < 1) return null;
			Dictionary<string, TelraTec.Model.ModelResult> pResultDictionary = new Dictionary<string, TelraTec.Model.ModelResult>();
			foreach ( TelraTec.Model.ModelResult pResult in pResultList )
			{
				pResultDictionary[pResult.AssetId] = pResult;
			}
			return pResultDictionary;
		}

		public List<ManholeInspection>? GetManholeInspectionData(bool bActiveOnly = true)
		{
			if (AssetRegInfo.IsWater()) return null;
			ManholeInspectionInfo pInfo = GetManholeInspectionInfo();
			if ( pInfo == null) return null;
			if (bActiveOnly && pInfo.Inspections != null && pInfo.Inspections.Count > 0)
			{
				return pInfo.Inspections.Where(p => p.Active).ToList();
			}
			else
			{
				return pInfo.Inspections;
			}
		}

		public List<Inspection>? GetPipeInspectionData(bool bActiveOnly = true)
		{
			if (AssetRegInfo.IsWater()) return null;
			PipeInspectionInfo pInfo = GetPipeInspectionInfo();
			if (pInfo == null) return null;
			if (bActiveOnly && pInfo.Inspections != null )
			{
				return pInfo.Inspections.Where(p => p.Active).ToList();
			}
			else
			{
				return pInfo.Inspections;
			}
		}

		public Dictionary<string, ManholeInspection>? GetManholeInspectionDictionary(bool bActiveOnly = true)
		{
			List<ManholeInspection>? pList = GetManholeInspectionData(bActiveOnly);
			if (pList == null || pList.Count < 1) return null;
			Dictionary<string, ManholeInspection> pDictionary = new Dictionary<string, ManholeInspection>();
			foreach (ManholeInspection pInspection in pList)
			{
				if (string.IsNullOrEmpty(pInspection.AssetId))
				{
					continue;
				}
				pDictionary[pInspection.AssetId] = pInspection;
			}
			return pDictionary;
		}

		public Dictionary<string, List<Inspection>>? GetPipeInspectionDictionary(bool bActiveOnly = true)
		{
			List<Inspection>? pList = GetPipeInspectionData(bActiveOnly);
			if (pList == null || pList.Count < 1) return null;
			Dictionary<string, List<Inspection>> pDictionary = new Dictionary<string, List<Inspection>>();
			foreach (Inspection pInspection in pList)
			{
				if (string.IsNullOrWhiteSpace(pInspection.PipeID))
				{
					continue;
				}
				if (!pDictionary.ContainsKey(pInspection.PipeID))
					pDictionary[pInspection.PipeID] = new List<Inspection>();
				if (pDictionary[pInspection.PipeID] == null)
					pDictionary[pInspection.PipeID] = new List<Inspection>();
				pDictionary[pInspection.PipeID].Add(pInspection);
			}
			return pDictionary;
		}


		public List<Inspection>? GetInspectionData()
		{
			var pDBContext = GetDBContext();
			return pDBContext.Inspections.ToList();
		}

		public List<Condition>? GetConditionData()
		{
			var pDBContext = GetDBContext();
			return pDBContext.Conditions.ToList();
		}

		public Inspection? GetInspectionByID(long nID)
		{
			if (m_pPipeInspInfo == null)
			{
				m_pPipeInspInfo = GetPipeInspectionInfo();
			}
			if ( m_pPipeInspInfo == null) return null;
			if ( m_pPipeInspInfo.Inspections == null || m_pPipeInspInfo.Inspections.Count < 1) return null;
			return m_pPipeInspInfo.Inspections.FirstOrDefault(p => p.InspectionID == nID);
		}

		public Inspection? GetInspectionByPipeID(string sPipeID)
		{
			if (m_pPipeInspInfo == null)
			{
				m_pPipeInspInfo = GetPipeInspectionInfo();
			}
			if (m_pPipeInspInfo == null) return null;
			if (m_pPipeInspInfo.Inspections == null || m_pPipeInspInfo.Inspections.Count < 1) return null;
			List<Inspection>? list = m_pPipeInspInfo.Inspections.Where(p => p.PipeID == sPipeID).ToList();
			if (list == null || list.Count < 1) return null;
			if (list.Count > 1)
			{
				if (list.Any(p => p.Active == true))
					return list.FirstOrDefault(p => p.Active == true);
				else return list[0];
			}
			else
				return list[0];
		}

		public List<DefectCode>? GetDefectCodes(string sFile)
		{
			try
			{
				if (!File.Exists(sFile))
				{
					ServiceModule.ShowMsg("Defect code file doen't exist.", MessageCategory.Warning);
					return null;
				}
				if (string.Equals(Path.GetExtension(sFile), ".csv", StringComparison.OrdinalIgnoreCase))
				{
					return DefectCodeStandardSeeds.ReadCsvFile(sFile);
				}
				using (StreamReader file = new StreamReader(sFile))
				{
					string json = file.ReadToEnd();

					// 使用 JsonConvert.DeserializeObject 来反序列化 JSON 字符串
					return JsonConvert.DeserializeObject<List<DefectCode>>(json);
				}
			}
			catch (Exception)
			{
				ServiceModule.ShowMsg("Could not read defect code file.", MessageCategory.Warning);
				return null;
			}
		}

		public List<DefectCode>? GetDefectCodes(int nAssetType)
		{
			return GetDefectCodes(nAssetType, GetDefaultDefectCodeStandardId(nAssetType));
		}

		public List<DefectCode>? GetActiveInspectionDefectCodes(int nAssetType)
		{
			string? standardId = null;
			if (nAssetType == 8) standardId = GetPipeInspectionInfo()?.DefectCodeStandardId;
			else if (nAssetType == 0) standardId = GetManholeInspectionInfo()?.DefectCodeStandardId;
			if (string.IsNullOrWhiteSpace(standardId)) standardId = GetDefaultDefectCodeStandardId(nAssetType);
			return GetDefectCodes(nAssetType, standardId);
		}

		public List<DefectCode>? GetDefectCodes(int nAssetType, string? standardId)
		{
			DefectCodeStandard? standard = GetDefectCodeStandard(nAssetType, standardId);
			return standard?.DefectCodes ?? new List<DefectCode>();
		}

		public string GetDefaultDefectCodeStandardId(int nAssetType)
		{
			return nAssetType == 0 ? "macp-v7" : "pacp-v7";
		}

		public List<DefectCodeStandard>? GetDefectCodeStandards(int nAssetType)
		{
			DefectCodeStandardAssetType standardType = GetDefectCodeStandardAssetType(nAssetType);
			List<DefectCodeStandard> standards = DefectCodeStandardSeeds.GetBuiltIns(standardType);
			bool customFileExists = File.Exists(GetDefectCodeStandardsFile(nAssetType));
			List<DefectCodeStandard> customStandards = ReadCustomDefectCodeStandards(nAssetType);
			if (!customFileExists)
			{
				DefectCodeStandard? migrated = CreateMigratedDefectCodeStandard(nAssetType, standards);
				if (migrated != null) customStandards.Add(migrated);
				WriteCustomDefectCodeStandards(nAssetType, customStandards);
			}
			standards.AddRange(customStandards.Where(item => item != null && !item.IsBuiltIn));
			return standards;
		}

		public DefectCodeStandard? GetDefectCodeStandard(int nAssetType, string? standardId)
		{
			List<DefectCodeStandard> standards = GetDefectCodeStandards(nAssetType);
			DefectCodeStandard? selected = standards.FirstOrDefault(item => string.Equals(item.Id, standardId, StringComparison.OrdinalIgnoreCase));
			if (selected != null) return selected;
			return standards.FirstOrDefault(item => string.Equals(item.Id, GetDefaultDefectCodeStandardId(nAssetType), StringComparison.OrdinalIgnoreCase));
		}
	}
}
