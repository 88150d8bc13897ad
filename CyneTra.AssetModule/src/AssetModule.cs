/*
 * Static entry points of the asset module: project reload, database upgrades, and the launchers
 * for the risk, LOF/COF, RUL, rehab, inspection, score, defect code and cost windows. Most of them
 * read the shared AssetService singleton and its AssetRegInfo, which holds the active project's
 * registration, active asset type and database version. Most launchers first search the open
 * Windows Forms for a window already showing the same asset type and name, and bring that window
 * forward instead of opening a second one. Both inspection editors hold a per-name lock while
 * their modal dialog is open, and fall back to read-only when another user holds it. Slow risk
 * loads run on the progress dialog's background worker, and their result or exception comes back
 * through captured locals.
 */
using ArcGIS.Core.Data;
using ArcGIS.Core.Geometry;
using ArcGIS.Desktop.Mapping;
using CyneTra.Application;
using CyneTra.AssetModule.Risk;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using CyneTra.Core.Utl;
using TelraTec.Model;
using Prism.Modularity;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text.Json;

namespace CyneTra.AssetModule
{
	public partial class AssetModule : IModule
	{
		/// <summary>Brings an older project's asset and twin data up to the current layout.</summary>
		public static void UpgradeAssetDatabase()
		{
			// V3 runs first because UpgradeTwinDatabase sets DatabaseVersion to 4, and both steps
			// return early once the version is above 3. UpgradeTwinDatabase is async void, so this
			// call returns as soon as that method reaches its first unfinished await; it does not
			// wait for the field additions.
			UpgradeAssetDatabaseV3();
			UpgradeTwinDatabase();
		}

		/// <summary>Opens the asset registration (layers and fields of the project) and saves it on OK.</summary>
		public static async void RegisterAssetData()
		{
			// Without a service or registration info there is nothing to edit, so the method
			// returns without a message.
			AssetService pAssetService = AssetService.GetInstance();
			if (pAssetService?.AssetRegInfo == null)
				return;
			frmAssetRegistration frm = new frmAssetRegistration();
			// The dialog is shown only when InitAsync reports success; a failed init ends the
			// command with no window.
			if (await frm.InitAsync(pAssetService.AssetRegInfo))
				frm.ShowDialog();
		}

		/// <summary>
		/// Reads the project's settings file (.ATD beside the project key) again and refreshes the
		/// data window, as opening the project does.
		/// </summary>
		public static void ReloadProject()
		{
			AssetService pAssetService = AssetService.GetInstance();
			ProjectService pProjectService = ProjectService.GetInstance();
			if (pAssetService == null || pProjectService == null)
				return;
			// Example: a project key of Town gives the settings file Town.ATD.
			string sAssetRegFile = pProjectService.GetProjectKey() + ".ATD";
			// The service is reset before the file is read, so nothing from the previous load
			// survives. If the read then fails, the service stays reset and the upgrade and window
			// refresh are skipped.
			pAssetService.Reset();
			if (!pAssetService.InitializeAssetRegInfo(sAssetRegFile))
			{
				ServiceModule.ShowMsg("Could not read the AquaTwin project settings file: " + sAssetRegFile, MessageCategory.Error);
				return;
			}
			// The upgrade runs after the settings are read because both steps take their version
			// and water/sewer kind from the newly read AssetRegInfo.
			UpgradeAssetDatabase();
			DocWinData.Instance?.UpdateWindow();
		}

		/// <summary>Opens the summary report of the given kind.</summary>
		public static void LaunchReport(SummaryReportType nType)
		{
			frmSummaryReport frm = new frmSummaryReport();
			if (frm.Init(nType))
				frm.ShowDialog();
		}

		/// <summary>Opens the risk dialog on the project's base risk analysis.</summary>
		public static void LaunchRiskDialog()
		{
			EditRiskInfo("Base");
		}

		/// <summary>
		/// Converts a version 3 or older project's JSON settings into "Base" risk, pipe inspection
		/// and rehab records in the database. It returns without change in several cases: there is
		/// no project, the version is above 3, the data path is empty, the AssetData pipe folder
		/// already exists, or either the COF or the LOF settings file is missing. Any exception is
		/// shown as a message, and records saved before the failure stay saved.
		/// </summary>
		public static void UpgradeAssetDatabaseV3()
		{
			try
			{
				if (ProjectService.GetInstance() == null)
					return;

				AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
				if (pRegInfo == null || pRegInfo.DatabaseVersion > 3)
					return;

				string sDataPath = AssetService.GetInstance().GetAssetDataPath(false);
				if (string.IsNullOrEmpty(sDataPath))
					return;

				// An existing folder AssetData\<Pipe member name> is taken as proof that the data
				// is already in the new layout. The subfolder name is the name of the water or
				// sewer Pipe enum member.
				string sNewPath = Path.Combine(sDataPath, "AssetData");
				if (pRegInfo.IsWater())
					sNewPath = Path.Combine(sNewPath, WaterAssetType.Pipe.ToString());
				else
					sNewPath = Path.Combine(sNewPath, SewerAssetType.Pipe.ToString());
				if (Directory.Exists(sNewPath))
					return;

				string sCOFInfo = Path.Combine(sDataPath, "COFSettings.json");
				string sLOFInfo = Path.Combine(sDataPath, "LOFSettings.json");
				if (!File.Exists(sCOFInfo) || !File.Exists(sLOFInfo))
					return;

				//We must put it in Risk since in v3 we cannot copy these by hidden data
				RiskInfo pRiskInfo = new RiskInfo();
				pRiskInfo.Name = "Base";
				pRiskInfo.CopyProjectSettings(pRegInfo);
				pRiskInfo.COFItems = AssetService.GetInstance().GetCOFItemInfos();
				pRiskInfo.LOFItems = AssetService.GetInstance().GetLOFItemInfos();
				pRiskInfo.RiskResults = AssetService.GetInstance().GetOldRiskResults();
				pRiskInfo.RiskSummaries = AssetService.GetInstance().GetRiskSummaries();
				// Risk data is saved under the project's pipe asset type, whatever asset type is
				// active.
				AssetService.GetInstance().SaveRiskInfoToDB(pRegInfo.GetPipeAssetType(), pRiskInfo, false);

				List<Inspection> inspections = AssetService.GetInstance().GetInspectionData();
				// The inspection record is written only when both inspections and conditions are
				// non-empty; with no conditions, the inspection data is not carried over at all.
				if (inspections != null && inspections.Count > 0)
				{
					List<Condition> conditions = AssetService.GetInstance().GetConditionData();
					if (conditions != null && conditions.Count > 0)
					{
						//We must put it in pipe inspection since in v3 we cannot copy these by hidden data
						foreach (Inspection p in inspections)
						{
							// Conditions are attached to inspections by matching InspectionID. An
							// inspection with no matching condition gets an empty list, and a
							// condition whose ID matches no inspection is dropped.
							p.Conditions = conditions.Where(condition => condition.InspectionID == p.InspectionID).ToList();
						}

						PipeInspectionInfo pPipeInspection = new PipeInspectionInfo();
						pPipeInspection.Name = "Base";
						pPipeInspection.Inspections = inspections;
						AssetService.GetInstance().SavePipeInspectionInfoToDB(pPipeInspection);
					}
				}

				//We must put it in rehab since in v3 we cannot copy these by hidden data
				string sRehabProcesses = Path.Combine(sDataPath, "RehabProcesses.json");
				string sRehabResult = Path.Combine(sDataPath, "CIPResult.json");
				// Rehab is migrated only when both RehabProcesses.json and CIPResult.json exist;
				// otherwise the risk and inspection data stay migrated without a rehab record.
				if (File.Exists(sRehabProcesses) && File.Exists(sRehabResult))
				{
					RehabInfo pRehInfo = new RehabInfo();
					pRehInfo.Name = "Base";
					pRehInfo.RehabProcesses = AssetService.GetInstance().GetRehabProcesses();
					pRehInfo.RehabPlans = AssetService.GetInstance().GetOldRehabPlans();
					AssetService.GetInstance().SaveRehabInfoToDB(pRegInfo.GetPipeAssetType(), pRehInfo);
				}
			}
			catch (Exception ex)
			{
				ServiceModule.ShowMsg("Error on upgrading database: " + ex.Message);
			}
		}

		/// <summary>
		/// Adds a small-integer Active field to each asset layer of a native digital twin that
		/// lacks one, then marks the registration as database version 4. It needs a registration at
		/// version 3 or lower and a project folder containing a Model.gdb directory; otherwise it
		/// returns without change. Because the method is async void, callers cannot await it, so
		/// exceptions are caught and shown here.
		/// </summary>
		public static async void UpgradeTwinDatabase()
		{
			try
			{
				if (ProjectService.GetInstance() == null)
					return;

				string sProjectPath = ProjectService.GetInstance().GetProjectFolder(false);
				if (string.IsNullOrEmpty(sProjectPath))
					return;

				AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
				if (pRegInfo == null || pRegInfo.DatabaseVersion > 3)
					return;

				string sPath = Path.Combine(sProjectPath, "Model.gdb");
				if (!Directory.Exists(sPath))
					return;

				//upgrade native DT only
				if (!await GISTools.IsNativeDigitalTwinAsync())
					return;

				if (pRegInfo.IsWater())
				{
					// Walks each integer value from Pipe's value down to 0, casting it to the
					// layer index that GetAssetLayer takes; a missing layer is skipped.
					for (WaterAssetType type = WaterAssetType.Pipe; type >= 0; type--)
					{
						FeatureLayer pAssetLayer = AssetModule.GetAssetLayer((int)type);
						if (pAssetLayer == null)
							continue;

						// A negative index means the field is absent, so the field is added only
						// when missing, and repeated runs add nothing.
						int nActiveFld = await LayerWrapper.FindFieldAsync(pAssetLayer, "Active");
						if (nActiveFld < 0)
						{
							LayerWrapper.AddValueField(pAssetLayer, "Active", FieldType.SmallInteger, 60);
						}
					}
				}
				else
				{
					// The sewer loop starts one value above Pipe and counts down to 0, so it
					// covers one more value than the water loop's starting point.
					for (SewerAssetType type = SewerAssetType.Pipe + 1; type >= 0; type--)
					{
						FeatureLayer pAssetLayer = AssetModule.GetAssetLayer((int)type);
						if (pAssetLayer == null)
							continue;

						int nActiveFld = await LayerWrapper.FindFieldAsync(pAssetLayer, "Active");
						if (nActiveFld < 0)
						{
							LayerWrapper.AddValueField(pAssetLayer, "Active", FieldType.SmallInteger, 60);
						}
					}
				}

				// The version is raised only after every layer is handled. An exception in the
				// loop skips this line, so both upgrade steps run again on the next reload.
				pRegInfo.DatabaseVersion = 4;
			}
			catch (Exception ex)
			{
				ServiceModule.ShowMsg("Error on upgrading database v4: " + ex.Message);
			}
		}

		/// <summary>
		/// Opens the risk editor for the active asset type and the named analysis, or brings
		/// forward the editor already open for them (names compared without case).
		/// </summary>
		public static async void EditRiskInfo(string sName)
		{
			int nAssetType = AssetService.GetInstance().AssetRegInfo.GetActiveAssetType();
			var existingForm = System.Windows.Forms.Application.OpenForms.OfType<frmCreateAssetRisk>().FirstOrDefault(p =>
				p.AssetType == nAssetType && string.Equals(p.RiskName, sName, StringComparison.OrdinalIgnoreCase));
			if (existingForm != null && !existingForm.IsDisposed)
			{
				ActivateOpenForm(existingForm);
				return;
			}

			// Loading runs behind a modal progress dialog. A null result means the dialog could
			// not start and nothing more happens; ErrorMessage carries any exception from the
			// load.
			EditRiskLoadResult pLoadResult = LoadEditRiskInfoWithProgress(sName, nAssetType);
			if (pLoadResult == null)
				return;

			if (!string.IsNullOrEmpty(pLoadResult.ErrorMessage))
			{
				ServiceModule.ShowMsg(pLoadResult.ErrorMessage);
				return;
			}

			// A result without a RiskInfo falls back to an empty record with the requested name.
			RiskInfo pRiskInfo = pLoadResult.RiskInfo ?? new RiskInfo { Name = sName };
			frmCreateAssetRisk frm = new frmCreateAssetRisk();
			if (await frm.InitAsync(pRiskInfo, pLoadResult.LOFItems, pLoadResult.COFItems, nAssetType))
			{
				// The log entry is written when the modeless editor closes, not when it opens.
				frm.FormClosed += (sender, e) =>
				{
					Logger.AddLog(LogArea.Risk, LogAction.Update, "Risk", sName, "Edit risk data.");
				};
				ShowModelessOwned(frm);
			}
		}

		/// <summary>
		/// Runs the risk, LOF and COF loads on the progress form's BackgroundWorker and reports 10,
		/// 40, 70 and 95 percent between the steps. Results and any exception are kept in captured
		/// locals and read only after ShowDialog returns. Returns null if the progress form fails
		/// to init, an error-only result if the load threw, and otherwise the loaded data with both
		/// item lists non-null.
		/// </summary>
		private static EditRiskLoadResult LoadEditRiskInfoWithProgress(string sName, int nAssetType)
		{
			ProgressStatusInfo pProgressInfo = new ProgressStatusInfo("Risk Edit Status")
			{
				Message = "Loading risk settings...",
				Status = "Reading risk data",
				Cancelable = false,
				ShowPercentage = false
			};

			frmCreateProgressStatus frm = new frmCreateProgressStatus();
			EditRiskLoadResult pLoadResult = null;
			Exception pLoadException = null;
			frm.BackgroundWorker.DoWork += (sender, e) =>
			{
				BackgroundWorker bw = sender as BackgroundWorker;
				// The worker and its event args are stored on the same progress info object that
				// the dialog receives in Init below.
				pProgressInfo.Worker = bw;
				pProgressInfo.WorkEventArgs = e;
				bw?.ReportProgress(10);

				try
				{
					// A missing risk record becomes an empty one with the requested name, so the
					// LOF and COF lookups below still have a record to read.
					RiskInfo pRiskInfo = AssetService.GetInstance().GetRiskInfo(nAssetType, sName, false) ?? new RiskInfo { Name = sName };
					pProgressInfo.Status = "Loading LOF setup";
					bw?.ReportProgress(40);
					List<COFItemInfo> lofItems = RiskUtl.GetLOFCOFInfoList(true, pRiskInfo.LOFList, false, nAssetType) ?? new List<COFItemInfo>();
					pProgressInfo.Status = "Loading COF setup";
					bw?.ReportProgress(70);
					List<COFItemInfo> cofItems = RiskUtl.GetLOFCOFInfoList(false, pRiskInfo.COFList, false, nAssetType) ?? new List<COFItemInfo>();
					pLoadResult = new EditRiskLoadResult
					{
						RiskInfo = pRiskInfo,
						LOFItems = lofItems,
						COFItems = cofItems
					};
				}
				catch (Exception ex)
				{
					// The exception is not rethrown on the worker thread; it travels back through
					// pLoadException, and the caller turns it into an error message.
					pLoadException = ex;
				}

				// This status and the 95 percent report happen after both success and failure.
				pProgressInfo.Status = "Opening risk editor";
				bw?.ReportProgress(95);
			};

			if (!frm.Init(pProgressInfo, true))
				return null;

			frm.ShowDialog();
			if (pLoadException != null)
				return new EditRiskLoadResult { ErrorMessage = pLoadException.Message };

			return pLoadResult;
		}

		/// <summary>
		/// Opens the LOF editor for the active asset type. LOF and COF share one form class, told
		/// apart by IsCOF, and passing false as the first InitAsync argument selects LOF.
		/// </summary>
		public static async void EditLOFInfo(string sName)
		{
			int nAssetType = AssetService.GetInstance().AssetRegInfo.GetActiveAssetType();
			var existingForm = System.Windows.Forms.Application.OpenForms.OfType<frmCreateAssetCOFLOF>().FirstOrDefault(p =>
				p.AssetType == nAssetType && !p.IsCOF && string.Equals(p.AnalysisName, sName, StringComparison.OrdinalIgnoreCase));
			if (existingForm != null && !existingForm.IsDisposed)
			{
				ActivateOpenForm(existingForm);
				return;
			}

			// A missing LOF record opens as a new one with the requested name.
			COFItemInfo pDataInfo = AssetService.GetInstance().GetLOFInfo(nAssetType, sName);
			pDataInfo ??= new COFItemInfo() { Name = sName };

			frmCreateAssetCOFLOF frm = new frmCreateAssetCOFLOF();
			if (await frm.InitAsync(false, false, pDataInfo, nAssetType))
			{
				frm.FormClosed += (sender, e) =>
				{
					Logger.AddLog(LogArea.Risk, LogAction.Update, "LOF", sName, "Edit LOF data.");
				};
				ShowModelessOwned(frm);
			}
		}

		/// <summary>
		/// Same flow as EditLOFInfo but for COF: the open-form match requires IsCOF, and InitAsync
		/// gets true.
		/// </summary>
		public static async void EditCOFInfo(string sName)
		{
			int nAssetType = AssetService.GetInstance().AssetRegInfo.GetActiveAssetType();
			var existingForm = System.Windows.Forms.Application.OpenForms.OfType<frmCreateAssetCOFLOF>().FirstOrDefault(p =>
				p.AssetType == nAssetType && p.IsCOF && string.Equals(p.AnalysisName, sName, StringComparison.OrdinalIgnoreCase));
			if (existingForm != null && !existingForm.IsDisposed)
			{
				ActivateOpenForm(existingForm);
				return;
			}

			COFItemInfo pDataInfo = AssetService.GetInstance().GetCOFInfo(nAssetType, sName);
			pDataInfo ??= new COFItemInfo() { Name = sName };

			frmCreateAssetCOFLOF frm = new frmCreateAssetCOFLOF();
			if (await frm.InitAsync(true, false, pDataInfo, nAssetType))
			{
				frm.FormClosed += (sender, e) =>
				{
					Logger.AddLog(LogArea.Risk, LogAction.Update, "COF", sName, "Edit COF data.");
				};
				ShowModelessOwned(frm);
			}
		}
		
		/// <summary>
		/// Unlike the other editors, RUL has no open-form check and no asset type. The dialog is
		/// modal, and the log entry is written after it closes.
		/// </summary>
		public static async void EditRULInfo(string sName)
		{
			RULInfo pRULInfo = AssetService.GetInstance().GetRULInfo(sName);
			pRULInfo ??= new RULInfo() { Name = sName };

			frmRemainUsefulLife frm = new frmRemainUsefulLife();
			if (await frm.InitAsync(pRULInfo))
			{
				frm.ShowDialog();
				Logger.AddLog("RUL", "Edit", "RUL", sName, "Edit RUL data.");
			}
		}

		/// <summary>
		/// Rehab decision trees are matched on asset type and name. A new one is shown modeless and
		/// is logged right after it opens rather than when it closes.
		/// </summary>
		public static void EditRehabInfo(string sName)
		{
			int nAssetType = AssetService.GetInstance().AssetRegInfo.GetActiveAssetType();
			var pExistingForm = System.Windows.Forms.Application.OpenForms.OfType<Rehab.frmAssetDecisionTree>().FirstOrDefault(p => p.AssetType == nAssetType && string.Equals(p.RehabName, sName, StringComparison.OrdinalIgnoreCase));
			if (pExistingForm != null && !pExistingForm.IsDisposed)
			{
				ActivateOpenForm(pExistingForm);
			}
			else
			{
				RehabInfo pRehabInfo = AssetService.GetInstance().GetRehabInfo(nAssetType, sName);
				if (pRehabInfo == null)
				{
					pRehabInfo = new RehabInfo() { Name = sName };
				}

				Rehab.frmAssetDecisionTree pFrm = new Rehab.frmAssetDecisionTree();
				if (pFrm.Init(pRehabInfo, false, nAssetType))
				{
					pFrm.ShowModeless();
					Logger.AddLog(LogArea.Rehab, LogAction.Update, "Rehab", sName, "Edit rehab data.");
				}
			}
		}

		public static void LuanchInspectionQC()
		{
			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null)
				return;

			// Inspection QA opens only when the active asset type equals the project's pipe asset
			// type.
			if (pRegInfo.GetActiveAssetType() != pRegInfo.GetPipeAssetType())
			{
				ServiceModule.ShowMsg("Inspection QA is available for pipe assets only.");
				return;
			}

			frmInspectionQA pFrm = new frmInspectionQA();
			if (!pFrm.Init())
				return;

			pFrm.ShowDialog();
		}

		public static void EditManholeInspection(string sName, long nFocusID = -1)
		{
			// An editor already open for this name (compared without case) only gets the focus
			// filter, and the method returns before any license or lock check.
			frmManholeInspection pExistingForm = System.Windows.Forms.Application.OpenForms.OfType<frmManholeInspection>().FirstOrDefault(p =>
				string.Equals(p.InspectionInfoName, sName, StringComparison.OrdinalIgnoreCase));
			if (pExistingForm != null && !pExistingForm.IsDisposed)
			{
				pExistingForm.ApplyExternalInspectionFilter(nFocusID);
				return;
			}

			if (!IsAssetProLicenseEligible())
			{
				ServiceModule.ShowMsg("It requires an AquaTwin Asset Pro license to run Manhole Inspection.");
				return;
			}

			bool bReadOnly = false;
			// A false CheckLocker result sends the user to the read-only prompt. Only Yes opens
			// read-only; No or Cancel abandon the command. Manhole locks use asset type 0.
			if (!AssetService.GetInstance().CheckLocker(sName, 0, AssetNameType.Analysis))
			{
				var pResult = System.Windows.MessageBox.Show($"Inspection {sName} has been opened by the other user and you will not be allowed to save any changes to it.  Do you want to open it in read-only mode?",
					"Inspection",
					System.Windows.MessageBoxButton.YesNoCancel);
				if (pResult != System.Windows.MessageBoxResult.Yes)
					return;

				bReadOnly = true;
			}

			ManholeInspectionInfo pInfo = AssetService.GetInstance().GetManholeInspectionInfo(sName);
			if (pInfo == null)
			{
				pInfo = new ManholeInspectionInfo();
				pInfo.Name = sName;
			}

			// Only a writable session takes the lock, and the same condition guards its release
			// after the modal dialog closes. A read-only session therefore never removes a lock it
			// did not take.
			if (!bReadOnly)
				AssetService.GetInstance().CreateLock(sName, 0, AssetNameType.Analysis);

			frmManholeInspection pFrm = new frmManholeInspection();
			if (pFrm.Init(pInfo, nFocusID, false, bReadOnly))
			{
				pFrm.ShowDialog();
				Logger.AddLog(LogArea.Inspection, LogAction.Update, "Manhole Inspection", sName, "Edit inspection data.");
			}

			// The lock is removed even when Init fails and no dialog was shown.
			if (!bReadOnly)
				AssetService.GetInstance().RemoveLock(sName, 0, AssetNameType.Analysis);
		}

		/// <summary>
		/// Same lock and read-only flow as EditManholeInspection, keyed on the sewer Pipe type, but
		/// with no license check and no log entry. sPipeIDFilter goes to an already open editor as
		/// well as to a new one.
		/// </summary>
		public static void EditPipeInspection(string sName, long nFocusID = -1, string sPipeIDFilter = "")
		{
			frmPipeInspection pExistingForm = System.Windows.Forms.Application.OpenForms.OfType<frmPipeInspection>().FirstOrDefault(p =>
				string.Equals(p.InspectionInfoName, sName, StringComparison.OrdinalIgnoreCase));
			if (pExistingForm != null && !pExistingForm.IsDisposed)
			{
				pExistingForm.ApplyExternalInspectionFilter(nFocusID, sPipeIDFilter);
				return;
			}

			bool bReadOnly = false;
			if (!AssetService.GetInstance().CheckLocker(sName, (int)SewerAssetType.Pipe, AssetNameType.Analysis))
			{
				var pResult = System.Windows.MessageBox.Show($"Inspection {sName} has been opened by the other user and you will not be allowed to save any changes to it.  Do you want to open it in read-only mode?",
					"Inspection",
					System.Windows.MessageBoxButton.YesNoCancel);
				if (pResult != System.Windows.MessageBoxResult.Yes)
					return;

				bReadOnly = true;
			}

			PipeInspectionInfo pInfo = AssetService.GetInstance().GetPipeInspectionInfo(sName);
			if (pInfo == null)
			{
				pInfo = new PipeInspectionInfo();
				pInfo.Name = sName;
			}

			if (!bReadOnly)
				AssetService.GetInstance().CreateLock(sName, (int)SewerAssetType.Pipe, AssetNameType.Analysis);

			frmPipeInspection pFrm = new frmPipeInspection();
			if (pFrm.Init(pInfo, nFocusID, false, bReadOnly, sPipeIDFilter))
			{
				pFrm.ShowDialog();
			}

			if (!bReadOnly)
				AssetService.GetInstance().RemoveLock(sName, (int)SewerAssetType.Pipe, AssetNameType.Analysis);
		}

		public static void ShowPipeDraftRehab(string sName)
		{
			ShowDraftRehab(sName, (int)SewerAssetType.Pipe);
		}

		public static List<PipeScoreResult> GetActivePipeScoreResults()
		{
			// Uses the active pipe analysis name; when there is none, the result is an empty list.
			string sInspectionName = AssetService.GetInstance().GetActiveAssetAnalysisName((int)SewerAssetType.Pipe, AssetNameType.Analysis);
			return GetPipeScoreResults(sInspectionName);
		}

		/// <summary>
		/// Example: inspection "North" reads &lt;pipe data path&gt;\PipeScore\North.json. A blank
		/// name, a failed read and a null list all give an empty list, so callers never receive
		/// null.
		/// </summary>
		public static List<PipeScoreResult> GetPipeScoreResults(string sInspectionName)
		{
			if (string.IsNullOrWhiteSpace(sInspectionName))
				return new List<PipeScoreResult>();

			string sAnalysisPath = AssetService.GetInstance().GetAssetDataPath((int)SewerAssetType.Pipe, true);
			string sScorePath = Path.Combine(sAnalysisPath, "PipeScore", sInspectionName + ".json");
			if (!JsonUtl.TryReadFile(sScorePath, out List<PipeScoreResult> lstResults) || lstResults == null)
				return new List<PipeScoreResult>();

			return lstResults;
		}

		public static List<ManholeScoreResult> GetActiveManholeScoreResults()
		{
			string sInspectionName = AssetService.GetInstance().GetActiveAssetAnalysisName((int)SewerAssetType.Junction, AssetNameType.Analysis);
			return GetManholeScoreResults(sInspectionName);
		}

		/// <summary>
		/// Same as GetPipeScoreResults, but reads ManholeScore\&lt;name&gt;.json under the Junction
		/// data path.
		/// </summary>
		public static List<ManholeScoreResult> GetManholeScoreResults(string sInspectionName)
		{
			if (string.IsNullOrWhiteSpace(sInspectionName))
				return new List<ManholeScoreResult>();

			string sAnalysisPath = AssetService.GetInstance().GetAssetDataPath((int)SewerAssetType.Junction, true);
			string sScorePath = Path.Combine(sAnalysisPath, "ManholeScore", sInspectionName + ".json");
			if (!JsonUtl.TryReadFile(sScorePath, out List<ManholeScoreResult> lstResults) || lstResults == null)
				return new List<ManholeScoreResult>();

			return lstResults;
		}

		public static void ShowManholeDraftRehab(string sName)
		{
			ShowDraftRehab(sName, (int)SewerAssetType.Junction);
		}

		/// <summary>
		/// Opens the draft rehab window of an inspection for the asset type (pipe or manhole), or
		/// brings forward the one already open for that name and type.
		/// </summary>
		private static void ShowDraftRehab(string sName, int nAssetType)
		{
			// Pipe and manhole draft rehab share frmPipeDraftRehab; IsPipeDraftRehabForm matches
			// on the asset type and name, so each pair has at most one window.
			var pExistingForm = System.Windows.Forms.Application.OpenForms.OfType<frmPipeDraftRehab>().FirstOrDefault(p => IsPipeDraftRehabForm(p, nAssetType, sName));
			if (pExistingForm != null && !pExistingForm.IsDisposed)
			{
				ActivateOpenForm(pExistingForm);
				return;
			}

			frmPipeDraftRehab pFrm = new frmPipeDraftRehab();
			// Show opens the window modeless, so the command returns while the window stays open.
			if (pFrm.Init(sName, nAssetType))
				pFrm.Show();
		}

		/// <summary>
		/// Opens the pipe score window of an inspection, or brings forward the one already open
		/// for that name.
		/// </summary>
		public static void ShowPipeScore(string sName)
		{
			var pExistingForm = System.Windows.Forms.Application.OpenForms.OfType<frmPipeScore>().FirstOrDefault(p => IsPipeScoreForm(p, sName));
			if (pExistingForm != null && !pExistingForm.IsDisposed)
			{
				ActivateOpenForm(pExistingForm);
				return;
			}

			frmPipeScore pFrm = new frmPipeScore();
			if (pFrm.Init(sName))
				pFrm.Show();
		}

		public static void ShowManholeScore(string sName)
		{
			// Manhole score windows follow the same one-per-name rule as ShowPipeScore.
			var pExistingForm = System.Windows.Forms.Application.OpenForms.OfType<frmManholeScore>().FirstOrDefault(p => IsManholeScoreForm(p, sName));
			if (pExistingForm != null && !pExistingForm.IsDisposed)
			{
				ActivateOpenForm(pExistingForm);
				return;
			}

			frmManholeScore pFrm = new frmManholeScore();
			if (pFrm.Init(sName))
				pFrm.Show();
		}

		/// <summary>
		/// Routes to the inspection editor of the active sewer asset type. Junctions need the Asset
		/// Pro license, pipes do not, and any other active type does nothing. With no active
		/// analysis name, a new analysis is created instead of opening an editor; otherwise
		/// nFocusID is passed on to the editor.
		/// </summary>
		public static void LuanchInspectionManager(long nFocusID = -1)
		{
			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null)
				return;

			if (pRegInfo.IsWater())
			{
				ServiceModule.ShowMsg("Inspection is not available for water applications.");
				return;
			}

			if (pRegInfo.SewerActiveAssetType == (int)SewerAssetType.Junction)
			{
				if (!IsAssetProLicenseEligible())
				{
					ServiceModule.ShowMsg("It requires an AquaTwin Asset Pro license to run Manhole Inspection.");
					return;
				}

				string sName = AssetService.GetInstance().GetActiveAssetAnalysisName((int)SewerAssetType.Junction, AssetNameType.Analysis);
				if (string.IsNullOrEmpty(sName))
				{
					DocWinData.Instance.CreateNewAssetAnalysis(AssetNameType.Analysis);
				}
				else
					EditManholeInspection(sName, nFocusID);
			}
			else if (pRegInfo.SewerActiveAssetType == (int)SewerAssetType.Pipe)
			{
				string sName = AssetService.GetInstance().GetActiveAssetAnalysisName((int)SewerAssetType.Pipe, AssetNameType.Analysis);
				if (string.IsNullOrEmpty(sName))
				{
					DocWinData.Instance.CreateNewAssetAnalysis(AssetNameType.Analysis);
				}
				else
					EditPipeInspection(sName, nFocusID);
			}
		}

		public static void LuanchFaultView()
		{
			if (AssetService.GetInstance().AssetRegInfo.IsWater())
			{
				ServiceModule.ShowMsg("FaultView is not available for water applications.");
				return;
			}

			// Water projects have no FaultView; sewer projects load the FaultView pipes before the
			// modal form opens.
			List<FaultViewPipe> lstFVPipes = AssetService.GetInstance().GetFaultViewPipes();
			frmFaultView frm = new frmFaultView();
			if (!frm.Init(lstFVPipes))
				return;

			frm.ShowDialog();
		}

		public static void LuanchDefectCode(string standardId = null)
		{
			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null)
				return;

			if (AssetService.GetInstance().AssetRegInfo.IsWater())
			{
				ServiceModule.ShowMsg("Defect code table is not available for water applications.");
				return;
			}

			// Only the Conduit and Junction sewer types reach the defect code table.
			if (pRegInfo.SewerActiveAssetType != (int)SewerAssetType.Conduit && 
				pRegInfo.SewerActiveAssetType != (int)SewerAssetType.Junction)
			{
				ServiceModule.ShowMsg("Defect code table is for junction (manhole) or pipe data.");
				return;
			}

			// A blank standardId falls back to the default standard for the active type. If no
			// standard is found, the method returns without a message.
			DefectCodeStandard pStandard = AssetService.GetInstance().GetDefectCodeStandard(pRegInfo.SewerActiveAssetType,
				string.IsNullOrWhiteSpace(standardId) ? AssetService.GetInstance().GetDefaultDefectCodeStandardId(pRegInfo.SewerActiveAssetType) : standardId);
			if (pStandard == null)
				return;

			// Matching on both asset type and standard Id lets windows for different standards
			// stay open side by side, while a second request for the same standard brings its
			// window forward.
			frmDefectCode pExistingForm = System.Windows.Forms.Application.OpenForms.OfType<frmDefectCode>().FirstOrDefault(p =>
				p.AssetType == pRegInfo.SewerActiveAssetType && string.Equals(p.StandardId, pStandard.Id, StringComparison.OrdinalIgnoreCase));
			if (pExistingForm != null && !pExistingForm.IsDisposed)
			{
				ActivateOpenForm(pExistingForm);
				return;
			}

			frmDefectCode pFrm = new frmDefectCode();
			if (pFrm.Init(pStandard, pRegInfo.SewerActiveAssetType))
				ShowModelessOwned(pFrm);
		}

		public static void LuanchRehabCost()
		{
			AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
			if (pRegInfo == null)
				return;

			int nAssetType = pRegInfo.GetActiveAssetType();
			// One rehab cost window per asset type; the costs are loaded only when a new window is
			// created.
			frmAssetRehabCost pExistingForm = System.Windows.Forms.Application.OpenForms.OfType<frmAssetRehabCost>().FirstOrDefault(p => p.AssetType == nAssetType);
			if (pExistingForm != null && !pExistingForm.IsDisposed)
			{
				ActivateOpenForm(pExistingForm);
			}
			else
			{
				frmAssetRehabCost pFrm = new frmAssetRehabCost();
				if (pFrm.Init(AssetService.GetInstance().GetRehabCosts(nAssetType), nAssetType))
					ShowModelessOwned(pFrm);
			}
		}

		/// <summary>
		/// Same background-worker pattern as LoadEditRiskInfoWithProgress. It returns null when the
		/// progress form fails to init, an error-only result when LoadRiskReportData throws, and
		/// otherwise that loader's result. pProgressInfo is passed to the loader as well as to the
		/// dialog.
		/// </summary>
		private static RiskReportLoadResult LoadRiskReportWithProgress(AssetRegInfo pRegInfo, object pData, string sName, int nAssetType)
		{
			ProgressStatusInfo pProgressInfo = new ProgressStatusInfo("Risk Report Status")
			{
				Message = "Loading risk results...",
				Status = "Reading risk data",
				Cancelable = false,
				ShowPercentage = false
			};

			frmCreateProgressStatus frm = new frmCreateProgressStatus();
			RiskReportLoadResult pLoadResult = null;
			Exception pLoadException = null;
			frm.BackgroundWorker.DoWork += (sender, e) =>
			{
				BackgroundWorker bw = sender as BackgroundWorker;
				pProgressInfo.Worker = bw;
				pProgressInfo.WorkEventArgs = e;
				bw?.ReportProgress(10);

				try
				{
					pLoadResult = LoadRiskReportData(pRegInfo, pData, sName, pProgressInfo, nAssetType);
				}
				catch (Exception ex)
				{
					pLoadException = ex;
				}

				pProgressInfo.Status = "Opening report";
				bw?.ReportProgress(95);
			};

			if (!frm.Init(pProgressInfo, true))
				return null;

			frm.ShowDialog();
			if (pLoadException != null)
				return new RiskReportLoadResult { ErrorMessage = pLoadException.Message };

			return pLoadResult;
		}
		
	}
}
