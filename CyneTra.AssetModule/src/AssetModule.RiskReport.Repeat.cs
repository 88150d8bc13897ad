/*
 * Opens the asset module's inspection, fault view, defect code, rehab cost and detail report
 * dialogs, and writes and symbolizes risk values on the active asset feature layer in ArcGIS Pro.
 * The launchers read the shared AssetService singleton's registration info to choose manhole or
 * pipe data, and several of them refuse water applications. The inspection editors take a
 * per-inspection lock before opening a writable form and release it after the modal dialog closes;
 * if another user holds the lock, the form opens read-only instead. AssetRiskDetailReport builds a
 * column display layout for each report type and passes it with the data to the report form.
 * UpdateRiskDataAsync writes LOF, COF or risk level values into layer rows, and ColorCodeRiskAsync
 * then renders the field chosen by the same nRiskFld value.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using DevExpress.XtraEditors;
using DevExpress.XtraGrid.Columns;
using CyneTra.Application;
using CyneTra.AssetModule.Report;
using CyneTra.AssetModule.Risk;
using CyneTra.Core;
using CyneTra.Core.Common;
using CyneTra.Core.Info;
using CyneTra.Core.Rehab;
using CyneTra.Core.Risk;
using CyneTra.Core.Survey;
using Prism.Ioc;
using Prism.Modularity;
using ArcGIS.Desktop.Framework;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Core.Data;
using ArcGIS.Desktop.Framework.Threading.Tasks;
using ArcGIS.Core.CIM;
using System.Windows;
using ArcGIS.Desktop.Catalog;
using CyneTra.Core.Tool;
using System.Data;
using SymbologyTool.ArcMap;
using CyneTra.AssetModule.Tool;
using CyneTra.Core.Sewer;
using System.Windows.Media;
using System.Linq;
using ArcGIS.Desktop.Core;
using DevExpress.XtraRichEdit;
using ArcGIS.Desktop.Core.Geoprocessing;
using ColorThemeTool;
using ArcGIS.Desktop.Mapping.Events;
using ArcGIS.Desktop.Core.Events;
using NetTopologySuite.Geometries;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        public static void EditManholeInspection(string sName, long nFocusID = -1)
        {
            // The license check runs before any lock is touched, so a refused user leaves no lock
            // behind.
            if (!IsAssetProLicenseEligible())
            {
                ServiceModule.ShowMsg("It requires an AquaTwin Asset Pro license to run Manhole Inspection.", MessageCategory.Error);
                return;
            }

            bool bReadOnly = false;
            // CheckLocker returning false means another user holds the lock for this name. The
            // user can continue read-only or cancel, and cancelling returns before anything is
            // loaded.
            if (!AssetService.GetInstance().CheckLocker(sName))
            {                
                var result = MessageBox.Show($"Inspection {sName} has been opened by the other user and you will not be allowed to save any changes to it.  Do you want to open it in read-only mode?", "Inspection", MessageBoxButton.YesNo);
                if (result != MessageBoxResult.Yes)
                    return;
                bReadOnly = true;
            }

            // When no saved inspection exists under this name, the form edits a new empty one that
            // carries only the name, so Init always receives a non-null object.
            ManholeInspectionInfo pInfo = AssetService.GetInstance().GetManholeInspectionInfo(sName);
            if (pInfo == null)
            {
                pInfo = new ManholeInspectionInfo();
                pInfo.Name = sName;
            }

            // The lock is taken only for a writable session, so a read-only viewer never claims,
            // and later never releases, the lock held by the other user.
            if(!bReadOnly)
                AssetService.GetInstance().CreateLock(sName);

            frmManholeInspection frm = new frmManholeInspection();
            // nFocusID passes straight through to the form and defaults to -1. The log entry is
            // written only when Init succeeded, and only after the modal dialog has closed.
            if(frm.Init(pInfo, nFocusID, bReadOnly))
            {                
                frm.ShowDialog();                
                Logger.AddLog(LogArea.Inspection, LogAction.Edit, "Manhole Inspection", sName, "Edit inspection data.");
            }

            // This release mirrors the earlier CreateLock and runs whether or not Init succeeded,
            // so a rejected Init does not leave the inspection locked.
            if (!bReadOnly)
                AssetService.GetInstance().RemoveLock(sName);
        }

        public static void EditPipeInspection(string sName, long nFocusID = -1)
        {
            bool bReadOnly = false;
            // Uses the same check, load, lock and release sequence as the manhole editor, but
            // every lock call here passes the pipe asset type, while the manhole editor relies on
            // the calls' default.
            if (!AssetService.GetInstance().CheckLocker(sName, (int)AssetType.Pipe))
            {
                var result = MessageBox.Show($"Inspection {sName} has been opened by the other user and you will not be allowed to save any changes to it.  Do you want to open it in read-only mode?", "Inspection", MessageBoxButton.YesNo);
                if (result != MessageBoxResult.Yes)
                    return;
                bReadOnly = true;
            }

            PipeInspectionInfo pInfo = AssetService.GetInstance().GetPipeInspectionInfo(sName);
            if (pInfo == null)
            {
                pInfo = new PipeInspectionInfo();
                pInfo.Name = sName;
            }

            // Same rule as the manhole editor: only a writable session creates the lock it later
            // removes.
            if(!bReadOnly)
                AssetService.GetInstance().CreateLock(sName, (int)AssetType.Pipe);

            frmPipeInspection frm = new frmPipeInspection();
            if (frm.Init(pInfo, nFocusID, false, bReadOnly))
            {                
                frm.ShowDialog();                
            }

            // Runs after the dialog closes or after a failed Init, and releases only a lock this
            // call created.
            if (!bReadOnly)
                AssetService.GetInstance().RemoveLock(sName, (int)AssetType.Pipe);
        }

        /// <summary>
        /// Dispatches to the manhole or pipe inspection editor based on the registration's active
        /// sewer asset type. Any other asset type falls through both branches and does nothing.
        /// </summary>
        public static void LuanchInspectionManager(long nFocusID = -1)
        {
            AssetRegInfo pReg = AssetService.GetInstance().AssetRegInfo;
            if (pReg == null) return;

            if (pReg.IsWater())
            {
                ServiceModule.ShowMsg("Inspection is not available for water applications.", MessageCategory.Error);
                return;
            }

            if(pReg.SewerActiveAssetType == (int)AssetType.Manhole)
            {
                // Only the manhole branch is license-checked here, and EditManholeInspection
                // repeats the same check.
                if (!IsAssetProLicenseEligible())
                {
                    ServiceModule.ShowMsg("It requires an AquaTwin Asset Pro license to run Manhole Inspection.", MessageCategory.Error);
                    return;
                }

                string sName = AssetService.GetInstance().GetActiveAssetAnalysisName((int)AssetType.Manhole);
                // With no active analysis for this asset type there is nothing to edit, so the
                // new-analysis flow starts instead and the editor is not opened. The pipe branch
                // below follows the same rule.
                if (string.IsNullOrEmpty(sName))
                {
                    DocWinData.Instance.CreateNewAssetAnalysis();
                    return;
                }                
                EditManholeInspection(sName, nFocusID);
            }
            else if (pReg.SewerActiveAssetType == (int)AssetType.Pipe)
            {                               
                string sName = AssetService.GetInstance().GetActiveAssetAnalysisName((int)AssetType.Pipe);
                if (string.IsNullOrEmpty(sName))
                {
                    DocWinData.Instance.CreateNewAssetAnalysis();
                    return;
                }
                EditPipeInspection(sName, nFocusID);
            }                
        }

        public static void LuanchFaultView()
        {
            if (AssetService.GetInstance().AssetRegInfo.IsWater())
            {
                ServiceModule.ShowMsg("FaultView is not available for water applications.", MessageCategory.Error);
                return;
            }

            // Loads every fault view pipe from the service, and shows the form only when its Init
            // accepts the list.
            List<FaultViewPipe> listFaultViewPipe = AssetService.GetInstance().GetFaultViewPipes();
            frmFaultView frm = new frmFaultView();
            if(frm.Init(listFaultViewPipe))            
                frm.ShowDialog();            
        }

        public static void LuanchDefectCode()
        {
            AssetRegInfo pReg = AssetService.GetInstance().AssetRegInfo;
            if (pReg == null) return;

            if (AssetService.GetInstance().AssetRegInfo.IsWater())
            {
                ServiceModule.ShowMsg("Defect code table is not available for water applications.", MessageCategory.Error);
                return;
            }

            // Defect code tables exist only for manholes and pipes. The active type that passes
            // this check is handed directly to GetDefectCodes.
            if (pReg.SewerActiveAssetType != (int)AssetType.Manhole && pReg.SewerActiveAssetType != (int)AssetType.Pipe)
            {
                ServiceModule.ShowMsg("Defect code table is for junction (manhole) or pipe data.", MessageCategory.Error);
                return;
            }

            frmDefectCode frm = new frmDefectCode();
            if(frm.Init(AssetService.GetInstance().GetDefectCodes(pReg.SewerActiveAssetType)))
                frm.ShowDialog();            
        }

        public static void LuanchRehabCost()
        {
            AssetRegInfo pReg = AssetService.GetInstance().AssetRegInfo;
            if (pReg == null) return;

            frmAssetRehabCost frm = new frmAssetRehabCost();
            // Rehab costs load for whatever asset type is active; no water or sewer check is made
            // here.
            if(frm.Init(AssetService.GetInstance().GetRehabCosts((int)pReg.GetActiveAssetType())))
                frm.ShowDialog();
        }

        /// <summary>
        /// Because this method is async void, callers cannot await it. The surrounding try/catch
        /// turns any exception, including one from the awaited form Init, into an error message.
        /// pData, when given, replaces the data the service would otherwise load; sName selects the
        /// risk, rehab, LOF or COF record to load.
        /// </summary>
        public static async void AssetRiskDetailReport(DetailReportType nType, object pData = null, string sName = "")
        {
            object pList = null;
            FieldDisplayInfo[] pFieldDisplay = null;

            try
            {
                AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
                if (pRegInfo == null) return;

                // This is the default asset type for the form. Some cases reassign it: LCCA uses
                // the pipe asset type and pipe outage uses Storage.
                int nAssetType = pRegInfo.GetActiveAssetType();

                RehabInfo pRehabInfo = null;
                RiskInfo pRiskInfo = null;

                // Each case fills pList and, for some report types, pFieldDisplay. A case that
                // finds no data returns without opening the form. A report type with no case here
                // leaves pList null and still reaches Init.
                switch (nType)
                {
                    case DetailReportType.RiskResult:

                        pRiskInfo = AssetService.GetInstance().GetRiskInfo(sName);
                        if (pRiskInfo == null) return;
                        if(pRiskInfo.RiskResults == null)
                        {
                            ServiceModule.ShowMsg("Risk results are empty.", MessageCategory.Error);
                            return;
                        }
                        nAssetType = pRegInfo.GetActiveAssetType();

                        // The LOF and COF item info lists are rebuilt from the name lists on the
                        // loaded object. The form later receives that object through m_pRiskInfo.
                        pRiskInfo.LOFItems = RiskUtl.GetLOFCOFInfoList(true, pRiskInfo.LOFList);
                        pRiskInfo.COFItems = RiskUtl.GetLOFCOFInfoList(false, pRiskInfo.COFList);

                        if (pData != null)
                            pList = pData;
                        else
                        {
                            // The registration flag chooses between the stored weighted results
                            // and the unweighted ones produced by GetUnweightedResults.
                            if (pRegInfo.DisplayWeightedLOFCOF)
                                pList = pRiskInfo.RiskResults;
                            else
                                pList = pRiskInfo.GetUnweightedResults();
                        }

                        if (pList == null) return;

                        // The 110 slots index the risk grid columns. Slot 0 is hidden, slots 2 to
                        // 4 and 8 show two decimals, slots 9 to 68 are reserved for COF factors,
                        // and slots 70 onward hold LOF factors. Slot 69 is hidden only when the
                        // LOF data source is not 1.
                        pFieldDisplay = new FieldDisplayInfo[110];
                        List<string> pCOFItems = pRiskInfo.COFList;
                        if (pCOFItems == null)
                        {
                            ServiceModule.ShowMsg("COF settings are empty or have not been setup yet.", MessageCategory.Error);
                            return;
                        }

                        for (int i=0; i< pFieldDisplay.Length; i++)
                        {
                            pFieldDisplay[i] = new FieldDisplayInfo();
                        }
                        pFieldDisplay[0].Visible = false;
                        pFieldDisplay[2].DecimalPlaces = 2; // LOF
                        pFieldDisplay[3].DecimalPlaces = 2; // COF
                        pFieldDisplay[4].DecimalPlaces = 2; // Risk
                        pFieldDisplay[8].DecimalPlaces = 2; // BusinessRiskCost

                        // Example: a COF list of [A, B, C] gives slots 9, 10 and 11 the captions
                        // "A (COF)", "B (COF)" and "C (COF)". The next loop then hides slots 12
                        // through 68.
                        for (int i = 9; i < pCOFItems.Count+9; i++)
                            pFieldDisplay[i].Caption = $"{pCOFItems[i-9]} (COF)";


                        for(int i = pCOFItems.Count+9; i <= 68; i++)
                            pFieldDisplay[i].Visible= false;

                        // When the LOF data source is 1, LOF factor columns start at slot 70 and
                        // unused trailing slots are hidden. For example, 2 LOF items caption slots
                        // 70 and 71 and hide 72 to 109. A null LOF list leaves those slots at
                        // their defaults. Any other data source hides every slot from 69 onward.
                        if (pRiskInfo.LOFDataSource == 1)
                        {
                            List<string> pLOFItems = pRiskInfo.LOFList;
                            if (pLOFItems != null)
                            {
                                for (int i = 70; i < pLOFItems.Count+70; i++)
                                {
                                    pFieldDisplay[i].Caption = $"{pLOFItems[i - 70]} (LOF)";
                                }

                                for (int i = pLOFItems.Count + 70; i < pFieldDisplay.Length; i++)
                                    pFieldDisplay[i].Visible= false;
                            }
                        }
                        else
                        {
                            for (int i = 69; i < pFieldDisplay.Length; i++)
                                pFieldDisplay[i].Visible = false;
                        }                       
                        break;
                      
                    case DetailReportType.RehabResult:
                        // pData is cast directly to RehabInfo. A caller passing any other type
                        // causes an exception, which the outer catch reports.
                        if(pData != null)
                            pRehabInfo = (RehabInfo)pData;
                        else
                        {
                            pRehabInfo = AssetService.GetInstance().GetRehabInfo(sName);
                        }

                        if (pRehabInfo != null)
                            pList = pRehabInfo.RehabPlans;
                        // This case builds no display layout, so pFieldDisplay reaches Init as
                        // null.
                        if (pList == null) return;
                        break;

                    case DetailReportType.MLRootCauseRecommendation:
                        // Five slots for the PFI grid. The index column is forced visible, and
                        // weight (2) and count (3) are hidden.
                        pFieldDisplay = new FieldDisplayInfo[5];
                        for (int i = 0; i < pFieldDisplay.Length; i++)
                        {
                            pFieldDisplay[i] = new FieldDisplayInfo();
                        }
                        pFieldDisplay[0].Visible = true; // Index
                        pFieldDisplay[2].Visible = false; // Weight
                        pFieldDisplay[3].Visible = false; // Count

                        if (pData != null)
                            pList = pData;
                        else
                        {
                            List<CyneTra.Core.ML.PFI> pResult = AssetService.GetInstance().GetPFIResult();
                            // When there are more than five results, only the five with the
                            // highest Weight are kept. For example, 8 results are sorted by Weight
                            // descending and cut to 5, while 4 results stay unsorted in the order
                            // the service returned them.
                            if (pResult != null && pResult.Count > 5)
                                pResult = pResult.OrderByDescending(p => p.Weight).Take(5).ToList();
                            if (pResult != null)
                            {
                                foreach (var item in pResult)
                                {
                                    // Non-empty recommendations have the suffix appended in place
                                    // on each returned item; empty ones are left unchanged.
                                    if (!string.IsNullOrEmpty(item.Recommendation))
                                    {
                                        item.Recommendation = item.Recommendation + " of the high risk assets";
                                    }
                                }
                            }

                            pList = pResult;
                        }
                        if (pList == null) return;
                        break;

                    case DetailReportType.LCCARehabPlan:
                        // LCCA rehab plans use the pipe asset type regardless of which asset type
                        // is active.
                        nAssetType = pRegInfo.GetPipeAssetType();
                        //0 - Item,
                        //1 - ID,
                        //2 - AnalyzedYear,
                        //3 - CalculatedYear,
                        //4 - ShortLifeCost,
                        //5 - ShortMediumCost,
                        //6 - MediumShortCost,
                        //7 - MediumLifeCost,
                        //8 - LongShortCost,
                        //9 - LCCACost,
                        //10 - BestLCCARank,
                        //11 - CRTotalCost

                        pFieldDisplay = new FieldDisplayInfo[12];
                        for (int i = 0; i < pFieldDisplay.Length; i++)
                        {
                            pFieldDisplay[i] = new FieldDisplayInfo();
                        }
                        pFieldDisplay[0].Visible = false; // Item
                        pFieldDisplay[2].Visible = false; // AnalyzedYear
                        pFieldDisplay[3].Visible = false; // CalculatedYear
                        // Slots 6 and 8 show one decimal place.
                        pFieldDisplay[6].DecimalPlaces = 1;
                        pFieldDisplay[8].DecimalPlaces = 1;
                        pFieldDisplay[11].DecimalPlaces = 2; // CRTotalCost

                        if (pData != null)
                            pList = pData;
                        else
                        {
                            pList = AssetService.GetInstance().GetLCCARehabPlanData(true);
                        }

                        if (pList == null) return;
                        break;

                    case DetailReportType.FailurePredictResult:
                        // The 71 slots are 0 to 10 for the fixed columns, then a Failure and
                        // Probability pair for each of 30 future years in slots 11 to 70.
                        pFieldDisplay = new FieldDisplayInfo[71]; // predict horizon 30 years
                        for (int i = 0; i < pFieldDisplay.Length; i++)
                        {
                            pFieldDisplay[i] = new FieldDisplayInfo();
                        }
                        pFieldDisplay[0].Visible = false;
                        pFieldDisplay[4].Caption = "Predicted Failure";
                        pFieldDisplay[5].Caption = "Failure Probability";
                        pFieldDisplay[5].DecimalPlaces = 2;
                        pFieldDisplay[6].Visible = false;
                        pFieldDisplay[7].Visible = false;

                        pFieldDisplay[8].Visible = false;
                        pFieldDisplay[9].Visible = false;
                        pFieldDisplay[10].Visible = false;
                        int nRefYear = AssetService.GetInstance().AssetRegInfo.ReferenceYear;
                        int nPredictHorizon = AssetService.GetInstance().GetPredictHorizon();
                        // For year offset i, the pair sits at 10+2i-1 and 10+2i: i=1 gives slots
                        // 11 and 12, and i=30 gives 69 and 70. Captions count forward from the
                        // registration's reference year. Pairs beyond the predict horizon are
                        // hidden, so a horizon of 10 hides slots 31 to 70. A horizon of 30 or more
                        // shows all pairs.
                        for (int i = 1; i <= 30; i++)
                        {
                            pFieldDisplay[10 + i * 2 - 1].Caption = (nRefYear + i) + " Failure";
                            pFieldDisplay[10 + i * 2].Caption = (nRefYear + i) + " Probability";
                            pFieldDisplay[10 + i * 2].DecimalPlaces = 2;

                            if(i > nPredictHorizon)
                            {
                                pFieldDisplay[10 + i * 2 - 1].Visible = false;
                                pFieldDisplay[10 + i * 2].Visible = false;
                            }                            
                        }

                        if (pData != null)
                            pList = pData;
                        else
                        {
                            pList = AssetService.GetInstance().GetMLPredictionData(true);
                        }

                        if (pList == null) return;
                        break;

                    case DetailReportType.LoadForecastResult:
                        // Load forecast results get no display layout, so pFieldDisplay stays null
                        // for Init.
                        if (pData != null)
                            pList = pData;
                        else
                        {
                            pList = AssetService.GetInstance().GetLoadForecastResult();
                        }

                        if (pList == null) return;
                        break;

                    case DetailReportType.RULResult:
                        if (pData != null)
                            pList = pData;
                        else
                        {
                            // Without pData, the RUL record named "Base" is loaded; sName is not
                            // used here.
                            RULInfo pRULInfo = AssetService.GetInstance().GetRULInfo("Base");
                            if(pRULInfo == null)
                            {
                                ServiceModule.ShowMsg("The results of Remaining Useful Life are empty.", MessageCategory.Error);
                                return;
                            }
                            pList = pRULInfo.RULResults;
                        }

                        if (pList == null) return;
                        nAssetType = pRegInfo.GetActiveAssetType();
                        break;

                    case DetailReportType.LOFResult:
                        if (pData != null)
                            pList = pData;
                        else
                        {
                            // LOF results are held in a COFItemInfo, the same type the COF case
                            // uses. A missing record returns silently, while a record with null
                            // Results is reported to the user.
                            COFItemInfo pDataInfo = AssetService.GetInstance().GetLOFInfo(sName);
                            if (pDataInfo == null) return;
                            if (pDataInfo.Results == null)
                            {
                                ServiceModule.ShowMsg("LOF results are empty.", MessageCategory.Error);
                                return;
                            }

                            pList = pDataInfo.Results;
                        }
                        if(pList == null) return;

                        nAssetType = pRegInfo.GetActiveAssetType();
                        break;

                    case DetailReportType.COFResult:
                        if (pData != null)
                            pList = pData;
                        else
                        {
                            // Same rule as the LOF case: a missing COF record returns silently,
                            // while one with null Results is reported to the user.
                            COFItemInfo pDataInfo = AssetService.GetInstance().GetCOFInfo(sName);
                            if (pDataInfo == null) return;
                            if (pDataInfo.Results == null)
                            {
                                ServiceModule.ShowMsg("COF results are empty.", MessageCategory.Error);
                                return;
                            }

                            pList = pDataInfo.Results;
                        }

                        if (pList == null) return;

                        nAssetType = pRegInfo.GetActiveAssetType();
                        break;

                    case DetailReportType.PipeOutageTankResult:
                        // Six slots. Captions 1, 3 and 4 carry units chosen by the model's US unit
                        // setting: Mgal and ft, or m3 and m.
                        pFieldDisplay = new FieldDisplayInfo[6];
                        for (int i = 0; i < 6; i++)
                        {
                            pFieldDisplay[i] = new FieldDisplayInfo();
                        }
                        bool bUSUnit = ModelWrapper.IsUSUnit();
                        pFieldDisplay[1].Caption = $"Total Supply ({(bUSUnit ? "Mgal" : "m3")})";
                        pFieldDisplay[3].Caption = $"Pre-Outage Water Level ({(bUSUnit ? "ft" : "m")})";
                        pFieldDisplay[4].Caption = $"Post-Outage Water Level ({(bUSUnit ? "ft" : "m")})";

                        // Only caller-supplied data is shown; nothing is loaded from the service,
                        // so a null pData ends the call silently.
                        pList = pData;

                        if (pList == null) return;
                        nAssetType = (int)AssetType.Storage;
                        break;
                }

                frmAssetDetailReport frm = new frmAssetDetailReport();
                // The rehab or risk object is attached to the form only after Init succeeds and
                // before ShowDialog. Other report types leave both fields unset.
                if (await frm.Init(nType, pList, pFieldDisplay, nAssetType))
                {
                    if(nType == DetailReportType.RehabResult)
                        frm.m_pRehabInfo = pRehabInfo;
                    else if (nType == DetailReportType.RiskResult)
                        frm.m_pRiskInfo = pRiskInfo;

                    frm.ShowDialog();
                }
            }
            catch (Exception ex)
            {
                ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }

        /// <summary>
        /// Maps a risk level to a light background colour. Any value outside the five listed levels
        /// keeps the LightGreen default, which Negligible also uses.
        /// </summary>
        public static System.Drawing.Color GetRiskLevelColor(RiskLevel nValue)
        {
            System.Drawing.Color pColor = System.Drawing.Color.LightGreen;
            switch (nValue)
            {
                case RiskLevel.Negligible:
                    pColor = System.Drawing.Color.LightGreen;
                    break;
                case RiskLevel.Low:
                    pColor = System.Drawing.Color.LightBlue;
                    break;
                case RiskLevel.Medium:
                    pColor = System.Drawing.Color.LightYellow;
                    break;
                case RiskLevel.High:
                    pColor = System.Drawing.Color.LightSalmon;
                    break;
                case RiskLevel.Extreme:
                    pColor = System.Drawing.Color.LightPink;
                    break;
            }

            return pColor;
        }

        /// <summary>
        /// Layer and renderer work runs inside QueuedTask.Run, which ArcGIS Pro requires for map
        /// access. LOF and COF get a class break renderer on the field of that name and return
        /// early. Any other nRiskFld value, including the default 0, falls through to the risk
        /// level renderer on the Risk field.
        /// </summary>
        public static async Task ColorCodeRiskAsync(bool bIsWater, int nRiskFld = 0)
        {
            AssetRegInfo pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            int nAssetType = pRegInfo.GetActiveAssetType();

            await QueuedTask.Run(() =>
            {
                FeatureLayer pLayer = GetActiveAssetLayer();
                if (pLayer == null)
                    return;

                if(nRiskFld == (int)RiskColor.LOF)
                {
                    MappingTool.ClassBreakRendererAsync(pLayer, "LOF");
                    return;
                }
                else if (nRiskFld == (int)RiskColor.COF)
                {
                    MappingTool.ClassBreakRendererAsync(pLayer, "COF");
                    return;
                }               

                ColorCodeRiskLevelAsync(pRegInfo.IsWater(), nAssetType, pLayer, "Risk");
            });
        }

        /// <summary>
        /// Builds a unique value renderer on sField with five classes matching the string values
        /// "0" to "4", labelled Negligible to Extreme. Any other value gets the default symbol
        /// under "all other values". UpdateRiskDataAsync fills the Risk field with (int)RiskLevel,
        /// which is the value these classes match against.
        /// </summary>
        public static async Task ColorCodeRiskLevelAsync(bool bIsWater, int nAssetType, FeatureLayer flyr, string sField = "Risk")
        {
            var uniqueValueClassCat1 = new CIMUniqueValueClass
            {
                Editable = true,
                Label = "Negligible",
                Patch = ArcGIS.Core.CIM.PatchShape.Default,
                Symbol = MappingTool.GetDefaultSymbolRef(bIsWater, nAssetType, ColorFactory.Instance.CreateRGBColor(173, 216, 230, 100)),
                Visible = true,
                Values = new[] { new CIMUniqueValue { FieldValues = new string[] { "0" } } }
            };

            var uniqueValueClassCat2 = new CIMUniqueValueClass
            {
                Editable = true,
                Label = "Low",
                Patch = ArcGIS.Core.CIM.PatchShape.Default,
                Symbol = MappingTool.GetDefaultSymbolRef(bIsWater, nAssetType, ColorFactory.Instance.CreateRGBColor(144, 238, 144, 100)),
                Visible = true,
                Values = new[] { new CIMUniqueValue { FieldValues = new string[] { "1" } } }
            };

            var uniqueValueClassCat3 = new CIMUniqueValueClass
            {
                Editable = true,
                Label = "Medium",
                Patch = ArcGIS.Core.CIM.PatchShape.Default,
                Symbol = MappingTool.GetDefaultSymbolRef(bIsWater, nAssetType, ColorFactory.Instance.CreateRGBColor(204, 204, 0, 100)),
                Visible = true,
                Values = new[] { new CIMUniqueValue { FieldValues = new string[] { "2" } } }
            };

            var uniqueValueClassCat4 = new CIMUniqueValueClass
            {
                Editable = true,
                Label = "High",
                Patch = ArcGIS.Core.CIM.PatchShape.Default,
                Symbol = MappingTool.GetDefaultSymbolRef(bIsWater, nAssetType, ColorFactory.Instance.CreateRGBColor(255, 165, 0, 100)),
                Visible = true,
                Values = new[] { new CIMUniqueValue { FieldValues = new string[] { "3" } } }
            };

            var uniqueValueClassCat5 = new CIMUniqueValueClass
            {
                Editable = true,
                Label = "Extreme",
                Patch = ArcGIS.Core.CIM.PatchShape.Default,
                Symbol = MappingTool.GetDefaultSymbolRef(bIsWater, nAssetType, ColorFactory.Instance.CreateRGBColor(255, 127, 80, 100)),
                Visible = true,
                Values = new[] { new CIMUniqueValue { FieldValues = new string[] { "4" } } }
            };

            List<CIMUniqueValueClass> listUniqueValueClasses = new List<CIMUniqueValueClass>
            {
                uniqueValueClassCat1,
                uniqueValueClassCat2,
                uniqueValueClassCat3,
                uniqueValueClassCat4,
                uniqueValueClassCat5
            };
            // A single group holds all five classes.
            CIMUniqueValueGroup uvg = new CIMUniqueValueGroup { Classes = listUniqueValueClasses.ToArray() };

            List<CIMUniqueValueGroup> listUniqueValueGroups = new List<CIMUniqueValueGroup>
            {
                uvg//1 group only
            };
            CIMUniqueValueRenderer uvr = new CIMUniqueValueRenderer
            {
                UseDefaultSymbol = true,
                DefaultLabel = "all other values",
                DefaultSymbol = MappingTool.GetDefaultSymbolRef(bIsWater, nAssetType),
                Groups = listUniqueValueGroups.ToArray(),
                Fields = new[] { sField }
            };

            // Replaces whatever renderer the layer had. ColorCodeRiskAsync calls this from inside
            // QueuedTask.Run, which SetRenderer needs.
            flyr.SetRenderer(uvr);
        }

        /// <summary>
        /// Returns true only after every row has been visited and stored. Any reported error
        /// returns false. Rows already stored before an exception are not rolled back.
        /// </summary>
        public static async Task<bool> UpdateRiskDataAsync(List<RiskResult> pRiskResult, int nRiskFld = 0)
        {
            FeatureLayer pAssetLayer = GetActiveAssetLayer();
            if (pAssetLayer == null)
                return false;

            try
            {
                AssetRegInfo pAssetReginfo = AssetService.GetInstance().AssetRegInfo;

                string sIDField = pAssetReginfo.GetActiveAssetIDField();

                // The table definition and row cursor are fetched through LayerWrapper before
                // QueuedTask.Run starts; the cursor is then consumed inside it.
                TableDefinition pAssetDefinition = await LayerWrapper.GetDefinition(pAssetLayer);
                RowCursor pAssetCursor = null;

                RowCursor b = await LayerWrapper.Search(pAssetLayer);
                pAssetCursor = b;
                return await QueuedTask.Run(() =>
                {
                    int nID2Indx = pAssetDefinition.FindField(sIDField);
                    if (nID2Indx < 0)
                    {
                        ServiceModule.ShowMsg("Could not find asset ID field.", MessageCategory.Error);
                        return false;
                    }

                    // nRiskFld chooses the target field: LOF, COF, or Risk for any other value
                    // such as the default 0. This matches the field ColorCodeRiskAsync renders for
                    // the same nRiskFld.
                    int nFld = -1;
                    string sFld = "Risk";
                    if (nRiskFld == (int)RiskColor.LOF)
                        sFld = "LOF";
                    else if (nRiskFld == (int)RiskColor.COF)
                        sFld = "COF";

                    nFld = pAssetDefinition.FindField(sFld);
                    if (nFld < 0)
                    {
                        ServiceModule.ShowMsg($"Could not find {sFld} field.", MessageCategory.Error);
                        return false;
                    }

                    try
                    {
                        while (pAssetCursor.MoveNext())
                        {
                            Row pRow = pAssetCursor.Current;
                            string sID = "";
                            if (nID2Indx > -1)
                                sID = (string)pRow[nID2Indx];

                            // Every row is first reset to 0. Assets missing from pRiskResult, or
                            // with an empty ID, therefore end up at 0 rather than keeping an old
                            // value, and the risk level renderer shows them in its "0" class.
                            if (nFld > -1)
                                pRow[nFld] = 0;

                            if (!string.IsNullOrEmpty(sID))
                            {
                                // Each row does a linear search, so N rows and M results cost N×M
                                // comparisons. Only the first result with a matching AssetId is
                                // used; later duplicates of that ID are ignored.
                                RiskResult pResult = pRiskResult.Where(asset => asset.AssetId == sID).FirstOrDefault();

                                    if (pResult != null)
                                    {
                                    // LOF and COF values are written as they are; the Risk field
                                    // receives the integer value of the RiskLevel enum.
                                    if (nRiskFld == (int)RiskColor.LOF)
                                        pRow[nFld] = pResult.LOF;
                                    else if (nRiskFld == (int)RiskColor.COF)
                                        pRow[nFld] = pResult.COF;
                                    else
                                        pRow[nFld] = (int)pResult.RiskLevel;
                                }
                            }

                            // Store runs for every row, matched or not, which commits the reset
                            // value on unmatched rows.
                            pRow.Store();
                        }
                    }
                    catch (Exception ex)
                    {
                        // Catches failures while moving the cursor or storing rows, and returns
                        // false without attempting the remaining rows.
                        ServiceModule.ShowMsg($"Could not update risk data. {ex.Message}", MessageCategory.Error);
                        return false;
                    }

                    return true;
                });
            }
            catch (Exception ex)
            {
                // Catches failures outside the row loop, such as from GetDefinition, Search or
                // starting QueuedTask.Run.
                ServiceModule.ShowMsg($"Could not update risk field. {ex.Message}", MessageCategory.Error);

                return false;
            }           
        }
    }
}
