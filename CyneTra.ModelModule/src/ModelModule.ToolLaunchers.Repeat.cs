/*
 * Static entry points that open the model tools' dialogs, export results to CSV files and run the
 * water model. The dialog launchers follow one pattern: check that the AssetService singleton and,
 * in most of them, its registration info exist, create a form, call its Init or InitAsync, and
 * show it modally only when that returns true. Shared state lives in the AssetService and
 * ModelService singletons and the AssetRegInfo they hold. RunWaterModelAsync writes the input file
 * for the chosen run type, runs the engine, reads the outputs back and saves the scenario record,
 * reporting each outcome through ServiceModule.ShowMsg or a message box.
 */
using ArcGIS.Core.Internal.Geometry;
using ArcGIS.Desktop.Framework.Contracts;
using DevExpress.XtraCharts;
using CyneTra.Application;
using CyneTra.AssetModule;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.ML;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.SWMM;
using CyneTra.Core.Utl;
using CyneTra.Core.Water;
using CyneTra.Editor.Command;
using CyneTra.ModelModule.DemandManagement;
using CyneTra.ModelModule.SWMM;
using TelraTec.Model;
using Prism.Modularity;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Documents;
using System.Windows.Forms;

namespace CyneTra.ModelModule
{
	public partial class ModelModule : IModule
	{
		/// <summary>
		/// Returns at once when there is no registration info. Each of the six result lists is
		/// written only when it is non-null and non-empty, to a fixed file name under the asset
		/// data folder, such as "&lt;asset data path&gt;\SummaryHistoricalFailures.csv". A message
		/// is shown only when WriteListToCSVFile returns true, so a failed write gives no message
		/// and the next export still runs.
		/// </summary>
		public static void ExportExportSummaryToCsv()
		{
			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null)
				return;
			string pPath = AssetService.GetInstance().GetAssetDataPath(true);

			string pFilePath = "";

			bool bIsWater = pRegInfo.IsWater();

			List<FailureCountInfo> pFailureCountList = CyneTra.AssetModule.AssetModule.GetHistoryFailureArrey();
			if (pFailureCountList != null && pFailureCountList.Count > 0)
			{
				pFilePath = pPath + "\\SummaryHistoricalFailures.csv";


				if (CyneTra.Core.Utl.IOUtl.WriteListToCSVFile(pFailureCountList.ToArray(), pFilePath))
				{
					ServiceModule.ShowMsg("Historical failure summary has been exported to " + pFilePath, MessageCategory.Normal);
				}

			}

			// The predicted-failure summary covers the project's prediction horizon; that horizon
			// is passed on together with a false flag.
			var nPredictHorizon = AssetService.GetInstance().GetPredictHorizon();
			List<FailureCountInfo> pFailurePredictList = CyneTra.AssetModule.AssetModule.GetPredictedFailureArrey(nPredictHorizon, false);
			if (pFailurePredictList != null && pFailurePredictList.Count > 0)
			{
				pFilePath = pPath + "\\SummaryPredictedFailure.csv";


				if (CyneTra.Core.Utl.IOUtl.WriteListToCSVFile(pFailurePredictList.ToArray(), pFilePath))
				{
					ServiceModule.ShowMsg("Predicted failure summary has been exported to " + pFilePath, MessageCategory.Normal);
				}

			}


			List<PFI> pPFIList = AssetService.GetInstance().GetPFIResult();
			if (pPFIList != null && pPFIList.Count > 0)
			{
				pFilePath = pPath + "\\SummaryRootCauses.csv";

				if (CyneTra.Core.Utl.IOUtl.WriteListToCSVFile(pPFIList.ToArray(), pFilePath))
				{
					ServiceModule.ShowMsg("Root cause summary of asset failure has been exported to " + pFilePath, MessageCategory.Normal);
				}
			}


			List<ModelResult> pModelResultList = AssetService.GetInstance().GetMLPredictionData();
			if (pModelResultList != null && pModelResultList.Count > 0)
			{
				pFilePath = pPath + "\\DetailPredictedFailure.csv";

				if (CyneTra.Core.Utl.IOUtl.WriteListToCSVFile(pModelResultList.ToArray(), pFilePath))
				{
					ServiceModule.ShowMsg("Predicted failure data has been exported to " + pFilePath, MessageCategory.Normal);
				}
			}

			List<RiskResult> pRiskResultList = AssetService.GetInstance().GetRiskResults();
			if (pRiskResultList != null && pRiskResultList.Count > 0)
			{
				pFilePath = pPath + "\\RiskResults.csv";

				if (CyneTra.Core.Utl.IOUtl.WriteListToCSVFile(pRiskResultList.ToArray(), pFilePath))
				{
					ServiceModule.ShowMsg("Risk result data has been exported to " + pFilePath, MessageCategory.Normal);
				}
			}


			// Only rehab plans for the registration's pipe asset type are exported.
			List<RehabPlan> pRehabPlanList = AssetService.GetInstance().GetRehabPlans(pRegInfo.GetPipeAssetType());
			if (pRehabPlanList != null && pRehabPlanList.Count > 0)
			{
				pFilePath = pPath + "\\RehabPlan.csv";

				if (CyneTra.Core.Utl.IOUtl.WriteListToCSVFile(pRehabPlanList.ToArray(), pFilePath))
				{
					ServiceModule.ShowMsg("CIP data has been exported to " + pFilePath, MessageCategory.Normal);
				}
			}

			// The digital twin output comes from the water model info for water projects and from
			// the SWMM model info otherwise; either one writes into the folder itself, so the
			// message names the folder rather than a file.
			if (bIsWater)
			{
				WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
				if (pModelInfo != null)
				{
					if (pModelInfo.ExportOutputToCSV(pPath))
					{
						ServiceModule.ShowMsg("Digital twin output has been exported to " + pPath, MessageCategory.Normal);
					}
				}
			}
			else
			{
				SWMMModelInfo pModelInfo = ModelService.GetInstance().SWMMModelInfo;
				if (pModelInfo != null)
				{
					if (pModelInfo.ExportOutputToCSV(pPath))
					{
						ServiceModule.ShowMsg("Digital twin output has been exported to " + pPath, MessageCategory.Normal);
					}
				}
			}

		}
		/// <summary>
		/// Because this is async void, callers cannot await it and it hands control back at its
		/// first await. When no demand management info is stored, a new empty object is passed to
		/// the form.
		/// </summary>
		public static async void LuanchDemandManagementAsync()
		{
			if (AssetService.GetInstance() == null)
				return;

			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null)
				return;

			DemandManagementInfo? pDemandMgrInfo = AssetService.GetInstance().GetDemandManagementInfo();
			if (pDemandMgrInfo == null)
				pDemandMgrInfo = new DemandManagementInfo();

			// Water projects get the water demand form and all others the SWMM form; both receive
			// the same info object and stay closed if their Init returns false.
			if(pRegInfo.IsWater())
			{
				CyneTra.ModelModule.DemandManagement.frmDemandManagement frm = new CyneTra.ModelModule.DemandManagement.frmDemandManagement();
				if (!await frm.Init(pDemandMgrInfo))
					return;

				frm.ShowDialog();
			}
			else
			{

				var frm = new CyneTra.ModelModule.DemandManagement.frmSWMMDemandManagement();
				if (!await frm.Init(pDemandMgrInfo))
					return;

				frm.ShowDialog();
			}
		
		}
		/// <summary>
		/// A missing CompensatedStorageInfo is created on the registration first, so the form
		/// receives the object the registration holds rather than a detached copy.
		/// </summary>
		public static async void RunStorageCompensation()
		{
			if (AssetService.GetInstance() == null)
				return;

			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null)
				return;

			if(pRegInfo.CompensatedStorageInfo == null)
				pRegInfo.CompensatedStorageInfo = new CompensatedStorageInfo();


			CyneTra.ModelModule.SWMM.frmStorageCompensation frm = new CyneTra.ModelModule.SWMM.frmStorageCompensation();
			
			if (!await frm.InitAsync(pRegInfo.CompensatedStorageInfo))
				return;

			frm.ShowDialog();
		}
		/// <summary>
		/// Unlike the other launchers, this one needs only the AssetService instance, not its
		/// registration info.
		/// </summary>
		public static async void PopulateConnectivity()
		{
			if (AssetService.GetInstance() == null)
				return;

			frmPopulateConnectivity frm = new frmPopulateConnectivity();
			if (!await frm.InitAsync())
				return;

			frm.ShowDialog();
		}
		public static async void LuanchElevationManagement()
		{
			if (AssetService.GetInstance() == null)
				return;

			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null)
				return;

			frmElevationManager frm = new frmElevationManager();
			if (!await frm.InitAsync(pRegInfo))
				return;

			frm.ShowDialog();
		}

        public static async void LuanchCalculateInvert()
        {
            if (AssetService.GetInstance() == null)
                return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            frmCalculateInvert frm = new frmCalculateInvert();
            if (!await frm.InitAsync(pRegInfo))
                return;

            frm.ShowDialog();
        }

        /// <summary>
        /// This launcher initialises its form synchronously; the others in this group await Init.
        /// </summary>
        public static void LuanchCalculateGeometry()
        {
            if (AssetService.GetInstance() == null)
                return;

            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null)
                return;

            frmCalculateGeometry frm = new frmCalculateGeometry();
            if (!frm.Init(pRegInfo))
                return;

            frm.ShowDialog();
        }

        public static async void CreateContourMap()
		{
			if (AssetService.GetInstance() == null)
				return;

			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null)
				return;

			frmCreateContourMap frm = new frmCreateContourMap();
			if (!await frm.Init(pRegInfo))
				return;

			frm.ShowDialog();
		}

		/// <summary>
		/// The dialog is owned by the main window. The three refreshes run only when the form sets
		/// m_bOK, in this order: output summary, active time step, then twin data.
		/// </summary>
		public static void LuanchCustomUnitManager()
		{
			if (AssetService.GetInstance() == null)
				return;

			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null)
				return;

			frmCustomUnitManager frm = new frmCustomUnitManager();
			if (!frm.Init())
				return;

			IWin32Window winForm = WinControl.GetMainWindow();
			frm.ShowDialog(winForm);

			if (!frm.m_bOK)
				return;

			//Refresh output overview
			CyneTra.AssetModule.AssetModule.RefreshSummaryOutput();

			//Refresh current time step
			DocWinData.Instance.RefreshActiveTimeStep();

			//Refresh twin data
			DocWinProperty.Instance.RefreshTwinData();
		}
		/// <summary>
		/// Water projects get frmRunOptions and all others get frmSWMMRunOptions; each is shown
		/// only when its Init returns true.
		/// </summary>
		public static async void LuanchRunOptions()
		{
			if (AssetService.GetInstance() == null)
				return;

			if (AssetService.GetInstance().AssetRegInfo == null)
				return;

			if (AssetService.GetInstance().AssetRegInfo.IsWater())
			{
				frmRunOptions frm = new frmRunOptions();
				if (await frm.Init(AssetService.GetInstance().AssetRegInfo))
				{
					frm.ShowDialog();
				}
			}
			else
			{
				// The flow precision is captured before the dialog so that a change made in it can
				// be detected afterwards; the summary and active time step are refreshed only when
				// the value differs, under a wait cursor.
				var nFlowPrecision = AssetService.GetInstance().AssetRegInfo.FlowPrecision;

				var frm = new frmSWMMRunOptions();
				if (await frm.Init(AssetService.GetInstance().AssetRegInfo))
				{
					frm.ShowDialog();
				}

				if (nFlowPrecision != AssetService.GetInstance().AssetRegInfo.FlowPrecision)
				{
					//Need to refresh the summary 
					Cursor.Current = Cursors.WaitCursor;

					//Refresh output overview
					CyneTra.AssetModule.AssetModule.RefreshSummaryOutput();

					//Refresh current time step
					DocWinData.Instance.RefreshActiveTimeStep();

					Cursor.Current = Cursors.Default;
				}


			}
		}
		
		/// <summary>
		/// Returns true only after the engine run succeeds and the output reading, spatial
		/// reference update and scenario save have all finished. Every early exit returns false,
		/// and an exception anywhere is shown as a message and also leaves the result false. Only
		/// the first true flag among outage, earthquake, isolation and break analysis selects how
		/// the input file is built.
		/// </summary>
		public static async Task<bool> RunWaterModelAsync(bool bForceFireflowRun, bool bForceRunSystemCurve, bool bForceRunFFCapacityCurve, int nWKid, bool bSilenceRun, bool bSkipMainSim, bool bRunSimuFF, bool bRunGroupFF, bool bRunResilence, bool bRunOutage, bool bRunEarthquake, bool bRunIsolation, double rMinPressure, List<ValvePipeInfo> pValvePipeList, bool bSkipPopupMsg, FireflowZoneInfo pFFZoneInfo, bool bRunBreakAnalysis)
		{
			if (AssetService.GetInstance() == null)
				return false;

			bool bRunSuccess = false;
			try
			{
				// Stops with a message if the engine library has not been loaded.
				if (!AppService.GetInstance().HasEngineDllLoaded())
				{
					ServiceModule.ShowMsg("Error: engine dll hasn't been loaded.", MessageCategory.Normal);
					return false;
				}

				AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;

				string pActiveScenario = pRegInfo.ActiveScenario;
				// An empty model path is reported in one of two ways: as "no model" when the
				// active scenario is empty or "BASE" in any case, otherwise as a missing input
				// file for that named scenario.
				string pModelPath = AssetService.GetInstance().GetModelPath(pActiveScenario, true);
				if (string.IsNullOrEmpty(pModelPath))
				{
					if (string.IsNullOrEmpty(pActiveScenario) || pActiveScenario.ToUpper() == "BASE")
						ServiceModule.ShowMsg("The project is not associated with any model.", MessageCategory.Normal);
					else
						ServiceModule.ShowMsg($"Could not find the associated input file for scenario '{pActiveScenario}'.", MessageCategory.Normal);

					return bRunSuccess;
				}

				// The input file must already exist only when nothing will regenerate it; outage,
				// earthquake and isolation runs always write their own input.
				if (!pRegInfo.RegenerateInput && !bRunOutage && !bRunEarthquake && !bRunIsolation)
				{
					if (!File.Exists(pModelPath))
					{
						ServiceModule.ShowMsg($"File '{pModelPath}' doesn't exist. To create an input file, please turn on option 'Re-generate input file before model run' on Digital Twin Options dialog box.", MessageCategory.Normal);
						return bRunSuccess;
					}
				}

				// pScenario is used only in messages; an empty scenario is shown as "Base".
				string pScenario = pActiveScenario;
				if (string.IsNullOrEmpty(pScenario))
					pScenario = "Base";

				if (bSilenceRun)
				{
					if (bForceFireflowRun && pFFZoneInfo != null)
						ServiceModule.ShowMsg($"Running simulation of Fire Flow Zone '{pFFZoneInfo.Name}'...", MessageCategory.Normal);
					else
						ServiceModule.ShowMsg($"Running simulation of scenario '{pScenario}'...", MessageCategory.Normal);
				}

				WaterModelInfo pModelInfo = ModelService.GetInstance().ModelInfo;
				string pErrorMsg = "";
				// bModelEmpty becomes false only when model info exists, the run file from
				// GetModelRunPath exists, and the model is not empty. It is passed to the engine
				// call and, after success, decides whether the vertex section is read.
				bool bModelEmpty = true;
				if (pModelInfo != null)
				{
					// Validation failures stop the run before any input file is written.
					if (!pModelInfo.ValidateModel(ref pErrorMsg))
					{
						ServiceModule.ShowMsg(pErrorMsg, MessageCategory.Normal);
						return false;
					}

					//Check for error file
					string pErrFilePath = AssetService.GetInstance().GetModelRunPath(pActiveScenario, true);
					if (!File.Exists(pErrFilePath))
					{
						bModelEmpty = true;
					}
					else
					{
						if (!pModelInfo.IsModelEmpty())
						{
							bModelEmpty = false;
						}
					}
				}


				//Reload or create water model
				if ((pModelInfo == null || pModelInfo.IsModelEmpty()) && File.Exists(pModelPath))
				{
					// Loads the existing input file when no usable model is in memory; the local
					// pModelInfo is not updated here and is fetched again after the run.
					ModelService.GetInstance().OpenEPANET(pModelPath, false, false, false, false, false, "", "", true, false, false, null, null);
				}

				// Defaults to a plain water run; only the outage, earthquake, isolation and
				// break-analysis branches change it, so fire flow and regenerate runs keep
				// WaterRun.
				pRegInfo.WaterRunType = WaterRunType.WaterRun;
				if (bRunOutage)
				{
					//create input file
					StringBuilder? pOULblock = GetOutageInpSection();
					if (pOULblock == null)
					{
						ServiceModule.ShowMsg("Could not create Outage input section.", MessageCategory.Normal);
						return false;
					}

					// Saves with the outage section and rMinPressure; a false return is reported
					// as failing to create the INP file.
					if (!AssetService.GetInstance().SaveActiveScenarioData(true, pOULblock, null, null, rMinPressure, null, null, false, null))
					{
						ServiceModule.ShowMsg($"Could not create INP file '{pModelPath}'.", MessageCategory.Normal);
						return false;
					}

					pRegInfo.WaterRunType = WaterRunType.OutageRun;
					pOULblock = null;
				}
				else if (bRunEarthquake)
				{
					//create input file
					StringBuilder? pOULblock = GetEarthquakeInpSection();
					if (pOULblock == null)
					{
						ServiceModule.ShowMsg("Could not create Outage input section.", MessageCategory.Normal);
						return false;
					}

					//FRG curve
					StringBuilder? pFRGBlock = GetEarthquakeFRGCurve();

					if (!AssetService.GetInstance().SaveActiveScenarioData(true, pOULblock, pFRGBlock, null, rMinPressure, null, null, false, null))
					{
						ServiceModule.ShowMsg($"Could not create INP file '{pModelPath}'.", MessageCategory.Normal);
						return false;
					}

					pRegInfo.WaterRunType = WaterRunType.EarthquakeRun;
					pOULblock = null;
					pFRGBlock = null;
				}
				else if (bRunIsolation)
				{
					// The pipe dictionary is taken from the model info when it exists and null
					// otherwise; the registration's IsolationInfo is passed to the save as well.
					var pPipeDict = (pModelInfo != null) ? pModelInfo.GetPipeDictionary() : null;
					StringBuilder? pISOptions = GetIsolationControls(pPipeDict);
					if (!AssetService.GetInstance().SaveActiveScenarioData(true, null, null, pISOptions, rMinPressure, null, null, false, null, null, pRegInfo.IsolationInfo))
					{
						ServiceModule.ShowMsg($"Could not create INP file '{pModelPath}'.", MessageCategory.Normal);
						return false;
					}

					pRegInfo.WaterRunType = WaterRunType.IsolationRun;
					pPipeDict = null;
					pISOptions = null;
				}
				else if (bRunBreakAnalysis)
				{
					StringBuilder? pBreakblock = GetPipeBreakAalysisSection();
					if (pBreakblock == null)
					{
						ServiceModule.ShowMsg("Could not create pipe break analysis input section.  Pipe break information may be empty.", MessageCategory.Normal);
						return false;
					}

					// This branch and the plain save at the end pass -1 as the minimum pressure;
					// the other branches pass rMinPressure.
					if (!AssetService.GetInstance().SaveActiveScenarioData(true, pBreakblock, null, null, -1))
					{
						ServiceModule.ShowMsg($"Could not create INP file '{pModelPath}'.", MessageCategory.Normal);
						return false;
					}

					pRegInfo.WaterRunType = WaterRunType.BreakAnalysisRun;
					pBreakblock = null;
				}
				else if (bForceFireflowRun && pFFZoneInfo != null && pFFZoneInfo.FireflowOption != null)
				{
					if (!AssetService.GetInstance().SaveActiveScenarioData(true, null, null, null, rMinPressure, null, null, false, pFFZoneInfo))
					{
						ServiceModule.ShowMsg($"Could not create INP file '{pModelPath}'.", MessageCategory.Normal);
						return false;
					}
				}
				else if (pRegInfo.RegenerateInput)
				{
					if (!AssetService.GetInstance().SaveActiveScenarioData(true, null, null, null, rMinPressure, null, null, false, null))
					{
						ServiceModule.ShowMsg($"Could not create INP file '{pModelPath}'.", MessageCategory.Normal);
						return false;
					}
				}
				else
				{
					// Without regeneration, the scenario data is saved with false and no blocks,
					// and its result is not checked.
					AssetService.GetInstance().SaveActiveScenarioData(false, null, null, null, -1);
				}

				string pOutputPath = "";
				// Group fire flow runs use the "_GroupFF" suffix when asking for the output path;
				// all other runs pass an empty suffix.
				if (bRunGroupFF)
				{
					pOutputPath = AssetService.GetInstance().GetModelOutputPath(pActiveScenario, "_GroupFF", true);
				}
				else
				{
					pOutputPath = AssetService.GetInstance().GetModelOutputPath(pActiveScenario, "", true);
				}

				string pRunBreakSelectionID = "";
				// A selection set ID reaches the engine only when the break target is SelectSet;
				// otherwise an empty string is passed.
				if (pRegInfo.RunBreakTarget == ResilienceTarget.SelectSet)
				{
					pRunBreakSelectionID = pRegInfo.RunBreakSelectionID;
				}



				Cursor.Current = Cursors.WaitCursor;

				bool bSucceess = false;

				// Fire flow runs go through RunFireflow with the zone; all other runs go through
				// OpenEPANET, where !bSkipMainSim decides whether the main simulation runs.
				if (bForceFireflowRun)
				{
					bSucceess = ModelService.GetInstance().RunFireflow(pModelPath, pFFZoneInfo, ref pErrorMsg, pOutputPath);
				}
				else
				{
					bSucceess = ModelService.GetInstance().OpenEPANET(pModelPath, !bSkipMainSim, bRunResilence, bForceFireflowRun, bForceRunSystemCurve, bForceRunFFCapacityCurve, pOutputPath, pRunBreakSelectionID, bModelEmpty, bRunSimuFF, bRunGroupFF, pValvePipeList, pFFZoneInfo);
				}

				if (bSucceess)
				{
					if (bModelEmpty)
						ReadVertixSection(pModelPath, null);

					// The model info is read again because the engine call may have replaced it.
					pModelInfo = ModelService.GetInstance().ModelInfo;
					if (pModelInfo != null)
					{
						// With SummaryRange off, -1 is passed for both start and end times.
						int nStartTime = -1;
						int nEndTime = -1;
						if (pRegInfo.SummaryRange)
						{
							nStartTime = pRegInfo.SummaryStartTime;
							nEndTime = pRegInfo.SummaryEndTime;
						}

						//read from output file
						pModelInfo.ReadOutputSummary(pOutputPath, ref pErrorMsg, pRegInfo.FlowPrecision, pRegInfo.OutputPrecision, pRegInfo.WaterUnitInfos, nStartTime, nEndTime);

						//read report 2
						string pReport2Path = "";
						// The second report path is derived by swapping the extension: "run.out"
						// becomes "run.rpt2", or "model.inp" becomes "model.rpt2" when there is no
						// output path.
						if (string.IsNullOrEmpty(pOutputPath))
							pReport2Path = pModelPath.Replace(".inp", ".rpt2");
						else
							pReport2Path = pOutputPath.Replace(".out", ".rpt2");

						pModelInfo.ReadAdditionReport(pReport2Path, ref pErrorMsg);
					}

					string pAllowExtraRunPath = "";
					string pAllowPath2 = AssetService.GetInstance().GetAssetDataPath(true);
					if (string.IsNullOrEmpty(pActiveScenario) || pActiveScenario.ToUpper() == "BASE")
					{
						pAllowExtraRunPath = pAllowPath2 + "\\Base.run";
					}
					else
					{
						pAllowExtraRunPath = pAllowPath2 + "\\" + pActiveScenario + "\\model.run";
					}

					// A positive nWKid is stored directly; otherwise the spatial reference WKID is
					// fetched asynchronously from the GIS side.
					if (nWKid > 0)
					{
						ModelService.GetInstance().ModelInfo.WKid = nWKid;
					}
					else
					{
						var pModelInfo2 = ModelService.GetInstance().ModelInfo;

						var nWKid2 = await GISTools.GetSpatialReferenceWkidAsync();
						pModelInfo2.WKid = nWKid2;
					}

					//Scenario has been run, save it in the asset data record.
					AssetService.GetInstance().SaveActiveScenarioData(false, null, null, null, -1);


					// For non-silent runs a cancelled run is reported as such; otherwise the
					// message notes warnings when SimulationStatus is Warning. bSkipPopupMsg sends
					// it to the message log instead of a desktop message box.
					if (!bSilenceRun)
					{
						var pProcessCalInfo = ModelService.GetInstance().ProgressStatusInfo;
						if (pProcessCalInfo != null && pProcessCalInfo.Canceled)
							ServiceModule.ShowMsg($"Run has been canceled.", MessageCategory.Normal);
						else
						{
							string pMsg = "Run was successful.";
							if (pModelInfo != null)
							{
								if (pModelInfo.SimulationStatus == SimulationStatus.Warning)
									pMsg = "Simulation completed with warnings.";
							}

							if (bSkipPopupMsg)
								ServiceModule.ShowMsg(pMsg, MessageCategory.Normal);
							else
								MessageBox.Show(pMsg, "Run Status", MessageBoxButtons.OK, MessageBoxIcon.None, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);

						}
					}
					else
					{
						if (bForceFireflowRun && pFFZoneInfo != null)
							ServiceModule.ShowMsg($"Run was successful on Fire Flow Scenario '{pFFZoneInfo.Name}'.", MessageCategory.Normal);
						else
							ServiceModule.ShowMsg($"Run was successful on scenario '{pScenario}'.", MessageCategory.Normal);
					}

					// Set only here, after every post-run step has finished, so an exception in
					// those steps still returns false.
					bRunSuccess = true;
				}
				else
				{
					// On failure in a non-silent run, the message goes to the log when progress
					// info exists and to a message box otherwise; silent runs name the scenario or
					// fire flow zone.
					if (!bSilenceRun)
					{
						var pProcessCalInfo = ModelService.GetInstance().ProgressStatusInfo;
						if (pProcessCalInfo != null)
						{
							ServiceModule.ShowMsg("Run failed.", MessageCategory.Normal);
						}
						else
						{
							MessageBox.Show("Run failed.", "Run Status");
						}
					}
					else
					{
						if (bForceFireflowRun && pFFZoneInfo != null)
							ServiceModule.ShowMsg($"Run failed on Fire Flow Scenario '{pFFZoneInfo.Name}'.", MessageCategory.Normal);
						else
							ServiceModule.ShowMsg($"Run failed on scenario '{pScenario}'.", MessageCategory.Normal);
					}
				}

			}
			catch (Exception ex)
			{
				// Exceptions are shown rather than rethrown, so callers see only the false result.
				ServiceModule.ShowMsg("Error on model run. " + ex.Message, MessageCategory.Normal);
			}

			// Restores the normal cursor after the wait cursor set before the run, whether the run
			// succeeded or threw.
			Cursor.Current = Cursors.Default;

			return bRunSuccess;
		}
	}
}
