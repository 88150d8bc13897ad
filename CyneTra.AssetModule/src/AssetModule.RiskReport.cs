/*
 * Builds the data and column layout behind the asset detail report window, and writes risk and
 * rehabilitation results back onto the asset map layer. LoadRiskReportData resolves risk rows and
 * a 110-slot column layout. CreateAssetRiskDetailReportAsync picks the data and layout for each
 * report type, turns load errors into exceptions and hands everything to the report form, which
 * AssetRiskDetailReport then shows. ColorCodeRiskAsync and ColorCodeRiskLevelAsync restyle the
 * asset layer from its Risk, LOF or COF field. UpdateRiskDataAsync and UpdateRRResultesAsync fill
 * those fields, or RehabPlan, row by row, matching each row to a result by asset ID. Shared state
 * comes from the AssetService singleton and its AssetRegInfo.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Ioc;
using Prism.Modularity;
using DevExpress.Charts.Model;
using DevExpress.XtraCharts;
using DevExpress.XtraPrinting.Design;
using ArcGIS.Core.CIM;
using ArcGIS.Core.Data;
using ArcGIS.Core.Data.DDL;
using ArcGIS.Desktop.Mapping;
using ArcGIS.Desktop.Framework.Threading.Tasks;

using CyneTra.Core;
using CyneTra.Core.Info;
using CyneTra.Core.Risk;
using CyneTra.Core.Rehab;
using CyneTra.Core.ML;
using CyneTra.Core.Common;

using CyneTra.Application;
using CyneTra.Editor;
using CyneTra.ArcGISNative;
using CyneTra.AssetModule.Risk;
using CyneTra.AssetModule.Report;

namespace CyneTra.AssetModule
{
    public partial class AssetModule : IModule
    {
        /// <summary>
        /// Returns null when there is no risk entry or no rows to show, a result carrying only
        /// ErrorMessage when the risk results or COF settings are missing, and otherwise the rows,
        /// a 110-slot column layout and the RiskInfo they came from.
        /// </summary>
        private static RiskReportLoadResult LoadRiskReportData(AssetRegInfo pRegInfo, 
            object pData, string sName, ProgressStatusInfo pProgressInfo, int nAssetType)
        {
            // A missing risk entry yields a plain null rather than an ErrorMessage result, so it
            // ends the load without any message text.
            RiskInfo? pRiskInfo = AssetService.GetInstance().GetRiskInfo(nAssetType, sName, true);
            if (pRiskInfo == null)
                return null;

            // Check if risk results are null (uncalculated)
            if (pRiskInfo.RiskResults == null)
            {
                return new RiskReportLoadResult
                {
                    ErrorMessage = "Risk results are empty."
                };
            }

            // The rows come from the caller's pData first, then the weighted RiskResults when
            // DisplayWeightedLOFCOF is set, and otherwise from unweighted results rebuilt here;
            // dynamic lets any of these list types pass through.
            dynamic? pList = null;
            if (pData != null)
            {
                pList = pData;
            }
            else
            {
                if (pRegInfo.DisplayWeightedLOFCOF == true)
                {
                    pList = pRiskInfo.RiskResults;
                }
                else
                {
                    // Progress is only reported when a progress object is supplied, and Worker may
                    // itself be null, which the null-conditional call skips.
                    if (pProgressInfo != null)
                    {
                        pProgressInfo.Status = "Preparing risk results";
                        pProgressInfo.Worker?.ReportProgress(60);
                    }
                    // The LOF and COF weight lists are rebuilt and stored on pRiskInfo immediately
                    // before the unweighted rows are requested from it.
                    pRiskInfo.LOFItems = RiskUtl.GetLOFCOFWeightInfoList(true, pRiskInfo.LOFList, nAssetType);
                    pRiskInfo.COFItems = RiskUtl.GetLOFCOFWeightInfoList(false, pRiskInfo.COFList, nAssetType);
                    pList = pRiskInfo.GetUnweightedResults();
                }
            }
            if (pList == null)
                return null;

            // One FieldDisplayInfo per report column, addressed by position: slots 0 to 8 are the
            // fixed columns, 9 to 68 the COF block and 69 to 109 the LOF block.
            FieldDisplayInfo[] pFieldDisplay = new FieldDisplayInfo[110];
            // This check runs only after the rows are resolved, so missing COF settings still
            // produce an ErrorMessage even when rows exist.
            var cofList = pRiskInfo.COFList;
            if (cofList == null)
                return new RiskReportLoadResult
                {
                    ErrorMessage = "COF settings are empty or have not been setup yet."
                };

            // Every slot gets a default FieldDisplayInfo first, so only the slots changed below
            // differ from the defaults.
            for (int i = 0; i < pFieldDisplay.Length; i++)
                pFieldDisplay[i] = new FieldDisplayInfo();
            // Slot 0 is hidden, and slots 2, 3, 4 and 8 show two decimal places.
            pFieldDisplay[0].Visible = false;
            pFieldDisplay[2].DecimalPlaces = 2;
            pFieldDisplay[3].DecimalPlaces = 2;
            pFieldDisplay[4].DecimalPlaces = 2;
            pFieldDisplay[8].DecimalPlaces = 2;

            // Each COF name captions one slot from 9 upward and the rest of the block up to 68 is
            // hidden; with three COF names, slots 9, 10 and 11 read "name (COF)" and slots 12 to
            // 68 are hidden.
            for (int i = 9; i < cofList.Count + 9; i++)
                pFieldDisplay[i].Caption = cofList[i - 9] + " (COF)";
            for (int i = cofList.Count + 9; i <= 68; i++)
                pFieldDisplay[i].Visible = false;

            // LOF columns only appear when LOFDataSource is 1; then LOF names caption slots from
            // 70 upward, the rest up to 109 are hidden and slot 69 keeps its default. If the LOF
            // list is null here, slots 69 to 109 all keep their defaults.
            if (pRiskInfo.LOFDataSource == 1)
            {
                var lofList = pRiskInfo.LOFList;
                if (lofList != null)
                {
                    for (int i = 70; i < lofList.Count + 70; i++)
                        pFieldDisplay[i].Caption = lofList[i - 70] + " (LOF)";
                    for (int i = lofList.Count + 70; i <= 109; i++)
                        pFieldDisplay[i].Visible = false;
                }
            }
            else
            {
                // Any other LOFDataSource hides the whole LOF block, slot 69 included.
                for (int i = 69; i <= 109; i++)
                    pFieldDisplay[i].Visible = false;
            }
            return new RiskReportLoadResult
            {
                DataList = pList,
                FieldDisplay = pFieldDisplay,
                RiskInfo = pRiskInfo
            };
        }

        /// <summary>
        /// Fire-and-forget entry point for the report window: any exception from building the form,
        /// including the InvalidOperationExceptions raised for empty results, is shown as an error
        /// message, and a null form shows nothing.
        /// </summary>
        public static async void AssetRiskDetailReport(DetailReportType nType, object pData = null, string sName = "",
            int nAssetType = -1)
        {
            try
            {
                var frm = await CreateAssetRiskDetailReportAsync(nType, pData, sName, false, nAssetType);
                if (frm != null)
                    ShowModelessOwned(frm);
            }
            catch (Exception ex)
            {
                CyneTra.Application.ServiceModule.ShowMsg(ex.Message, MessageCategory.Error);
            }
        }

        /// <summary>
        /// Chooses the rows and column layout for the requested report type, then initializes a
        /// report form with them. Returns null when registry info is missing, when no rows can be
        /// found, or when the form's Init returns false; throws InvalidOperationException when
        /// results exist but are empty or a load reports an error. A report type not handled below
        /// reaches Init with a null list and a null layout.
        /// </summary>
        public static async Task<CyneTra.AssetModule.Report.frmAssetDetailReport?> CreateAssetRiskDetailReportAsync(
            DetailReportType nType, 
            object? pData = null, 
            string sName = "", 
            bool bReadOnly = false, 
            int nAssetType = -1)
        {
            object? pList = null;
            FieldDisplayInfo[]? pFieldDisplay = null;
            AssetRegInfo? pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return null;

            // A negative asset type means the active asset type from the registry info.
            if (nAssetType < 0)
                nAssetType = pRegInfo.GetActiveAssetType();
            RehabInfo? pRehabInfo = null;
            RiskInfo? pRiskInfo = null;
            switch (nType)
            {
                case DetailReportType.RiskResult:
                    // A null load result ends quietly, while a result with ErrorMessage is turned
                    // into an exception for the caller to display.
                    var pLoadResult = LoadRiskReportWithProgress(pRegInfo, pData, sName, nAssetType);
                    if (pLoadResult == null) return null;
                    if (!string.IsNullOrEmpty(pLoadResult.ErrorMessage))
                    {
                        // Throw exception to be caught by UI layer
                        throw new InvalidOperationException(pLoadResult.ErrorMessage);
                    }
                    pRiskInfo = pLoadResult.RiskInfo;
                    pList = pLoadResult.DataList;
                    pFieldDisplay = pLoadResult.FieldDisplay;
                    break;
                case DetailReportType.RehabResult:
                    // Caller data is cast to RehabInfo, so an object of any other type throws
                    // InvalidCastException out of this method.
                    if (pData != null)
                    {
                        pRehabInfo = (RehabInfo)pData;
                    }
                    else
                    {
                        pRehabInfo = AssetService.GetInstance().GetRehabInfo(nAssetType, sName);
                    }
                    if (pRehabInfo != null)
                        pList = pRehabInfo.RehabPlans;
                    if (pList == null)
                        return null;
                    break;
                case DetailReportType.MLRootCauseRecommendation:
                    // Five-column layout with slot 0 shown and slots 2 and 3 hidden.
                    pFieldDisplay = new FieldDisplayInfo[5];
                    for (int i = 0; i < pFieldDisplay.Length; i++)
                        pFieldDisplay[i] = new FieldDisplayInfo();
                    pFieldDisplay[0].Visible = true;
                    pFieldDisplay[2].Visible = false;
                    pFieldDisplay[3].Visible = false;
                    if (pData != null)
                        pList = pData;
                    else
                    {
                        List<PFI>? pResult = AssetService.GetInstance().GetPFIResult();
                        // When the service returns more than five results, only the five with the
                        // highest Weight are kept; five or fewer pass through in their original
                        // order.
                        if (pResult != null && pResult.Count > 5)
                            pResult = pResult.OrderByDescending(p => p.Weight).Take(5).ToList();
                        if (pResult != null)
                        {
                            foreach (PFI item in pResult)
                            {
                                // Each non-empty Recommendation on the returned items gets the
                                // suffix appended; empty or null ones are left as they are.
                                if (!string.IsNullOrEmpty(item.Recommendation))
                                    item.Recommendation += " of the high risk assets";
                            }
                        }
                        pList = pResult;
                    }
                    if (pList == null)
                        return null;
                    break;
                case DetailReportType.LCCARehabPlan:
                    // This report always uses the pipe asset type, whatever nAssetType the caller
                    // passed.
                    nAssetType = pRegInfo.GetPipeAssetType();
                    pFieldDisplay = new FieldDisplayInfo[12];
                    for (int i = 0; i < pFieldDisplay.Length; i++)
                        pFieldDisplay[i] = new FieldDisplayInfo();
                    pFieldDisplay[0].Visible = false;
                    pFieldDisplay[2].Visible = false;
                    pFieldDisplay[3].Visible = false;
                    pFieldDisplay[6].DecimalPlaces = 1;
                    pFieldDisplay[8].DecimalPlaces = 1;
                    pFieldDisplay[11].DecimalPlaces = 2;             
                    if (pData != null)
                        pList = pData;
                    else
                    {                 
                        pList = AssetService.GetInstance().GetLCCARehabPlanData(true);
                    }
                    if (pList == null)
                        return null;
                    break;
                case DetailReportType.FailurePredictResult:
                    // 71 slots: slot 0 and slots 6 to 10 are hidden, slots 4 and 5 carry the
                    // predicted failure and probability captions, and slots 11 to 70 hold 30 year
                    // pairs.
                    pFieldDisplay = new FieldDisplayInfo[71];
                    for (int i = 0; i < pFieldDisplay.Length; i++)
                        pFieldDisplay[i] = new FieldDisplayInfo();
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
                    // Year i uses slot 9 + 2i for its failure column and slot 10 + 2i for its
                    // probability column; with reference year Y, i = 1 gives "Y+1 Failure" in slot
                    // 11 and "Y+1 Probability" in slot 12. Years beyond the prediction horizon are
                    // hidden, so with a horizon of 5, slots 21 to 70 are hidden.
                    for (int i = 1; i <= 30; i++)
                    {
                        FieldDisplayInfo dpi = pFieldDisplay[10 + i * 2 - 1];
                        dpi.Caption = (nRefYear + i).ToString() + " Failure";
                        pFieldDisplay[10 + i * 2].Caption = (nRefYear + i).ToString() + " Probability";
                        pFieldDisplay[10 + i * 2].DecimalPlaces = 2;
                        if (i > nPredictHorizon)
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
                    if (pList == null)
                        return null;
                    break;
                case DetailReportType.LoadForecastResult:
                    if (pData != null)
                        pList = pData;
                    else
                    {
                        pList = AssetService.GetInstance().GetLoadForecastResult();
                    }
                    if (pList == null)
                        return null;
                    break;
                case DetailReportType.RULResult:
                    if (pData != null)
                        pList = pData;
                    else
                    {
                        // Without caller data, the "Base" RUL entry is used, and a missing entry
                        // is reported by exception rather than by a null return.
                        RULInfo? pRULInfo = AssetService.GetInstance().GetRULInfo("Base");
                        if (pRULInfo == null)
                        {
                            throw new InvalidOperationException("The results of Remaining Useful Life are empty.");
                        }
                        pList = pRULInfo.RULResults;
                    }
                    if (pList == null)
                        return null;
                    break;
                case DetailReportType.LOFResult:
                    if (pData != null)
                        pList = pData;
                    else
                    {
                        // A missing LOF entry returns null quietly, while an entry whose Results
                        // are null raises an exception the caller shows to the user.
                        COFItemInfo? pDataInfo = AssetService.GetInstance().GetLOFInfo(nAssetType, sName);
                        if (pDataInfo == null)
                            return null;
                        if (pDataInfo.Results == null)
                        {
                            throw new InvalidOperationException("LOF results are empty.");
                        }
                        pList = pDataInfo.Results;
                    }
                    if (pList == null)
                        return null;
                    break;
                case DetailReportType.COFResult:
                    if (pData != null)
                        pList = pData;
                    else
                    {
                        // Same rule as the LOF case: a missing COF entry returns null, and null
                        // Results raise an exception.
                        COFItemInfo? pDataInfo = AssetService.GetInstance().GetCOFInfo(nAssetType, sName);
                        if (pDataInfo == null)
                            return null;
                        if (pDataInfo.Results == null)
                        {
                            throw new InvalidOperationException("COF results are empty.");
                        }
                        pList = pDataInfo.Results;
                    }
                    if (pList == null)
                        return null;
                    break;
                case DetailReportType.PipeOutageTankResult:
                    // Six columns whose volume and level captions take US or metric units from the
                    // model.
                    pFieldDisplay = new FieldDisplayInfo[6];
                    for (int i = 0; i < 6; i++)
                        pFieldDisplay[i] = new FieldDisplayInfo();
                    bool bUSUnit = ModelWrapper.IsUSUnit();
                    pFieldDisplay[1].Caption = "Total Supply (" + (bUSUnit ? "Mgal" : "m3") + ")";
                    pFieldDisplay[3].Caption = "Pre-Outage Water Level (" + (bUSUnit ? "ft" : "m") + ")";
                    pFieldDisplay[4].Caption = "Post-Outage Water Level (" + (bUSUnit ? "ft" : "m") + ")";
                    // This report has no service fallback, so it can only be shown from caller
                    // data.
                    pList = pData;
                    if (pList == null)
                        return null;
                    // The asset type passed to the form is fixed at 1 for this report, whatever
                    // the caller gave.
                    nAssetType = 1;
                    break;
            }

            CyneTra.AssetModule.Report.frmAssetDetailReport frm = new CyneTra.AssetModule.Report.frmAssetDetailReport();
            // The source RehabInfo or RiskInfo is attached to the form only after Init succeeds,
            // and only for the report type it belongs to.
            if (await frm.Init(nType, pList, pFieldDisplay, nAssetType, sName, bReadOnly))
            {
                if (nType == DetailReportType.RehabResult)
                    frm.m_pRehabInfo = pRehabInfo;
                else if (nType == DetailReportType.RiskResult)
                    frm.m_pRiskInfo = pRiskInfo;
                return frm;
            }
            return null;
        }


        /// <summary>
        /// Maps a risk level to a grid color; any value outside the five listed levels keeps the
        /// LightGreen default.
        /// </summary>
        public static System.Drawing.Color GetRiskLevelColor(RiskLevel nValue)
        {
            System.Drawing.Color clr = System.Drawing.Color.LightGreen;
            switch (nValue)
            {
                case RiskLevel.Negligible:
                    clr = System.Drawing.Color.LightGreen;
                    break;
                case RiskLevel.Low:
                    clr = System.Drawing.Color.LightBlue;
                    break;
                case RiskLevel.Medium:
                    clr = System.Drawing.Color.LightYellow;
                    break;
                case RiskLevel.High:
                    clr = System.Drawing.Color.LightSalmon;
                    break;
                case RiskLevel.Extreme:
                    clr = System.Drawing.Color.LightPink;
                    break;
            }
            return clr;
        }

        /// <summary>
        /// Restyles the asset layer from one of its result fields: nRiskFld 1 draws class breaks on
        /// LOF, 2 on COF, and any other value, including the default 0, draws the five risk levels
        /// from the Risk field. Returns quietly when registry info or the layer is missing.
        /// </summary>
        public static async Task ColorCodeRiskAsync(bool bIsWater, int nRiskFld = 0, int nAssetType = -1)
        {
            AssetRegInfo? pRegInfo = AssetService.GetInstance().AssetRegInfo;
            if (pRegInfo == null) return;

            if (nAssetType < 0)
                nAssetType = pRegInfo.GetActiveAssetType();

            // Layer lookup and renderer changes run on the ArcGIS Pro worker thread that
            // QueuedTask.Run provides.
            await QueuedTask.Run(() =>
            {
                FeatureLayer? flyr = GetAssetLayer(nAssetType);
                if (flyr == null) return;

                if (nRiskFld == 1)
                {
                    MappingTool.ClassBreakRendererAsync(flyr, "LOF");
                }
                else if (nRiskFld == 2)
                {
                    MappingTool.ClassBreakRendererAsync(flyr, "COF");
                }
                else
                {
                    ColorCodeRiskLevelAsync(pRegInfo.IsWater(), nAssetType, flyr, "Risk");
                }
            });
        }

        /// <summary>
        /// Builds a unique value renderer over sField with one class per risk level and sets it on
        /// flyr. The field values "0" to "4" are labelled Negligible to Extreme, which matches the
        /// integer levels that UpdateRiskDataAsync writes with its default nRiskFld.
        /// </summary>
        public static async Task ColorCodeRiskLevelAsync(bool bIsWater, int nAssetType, FeatureLayer flyr, string sField = "Risk")
        {
            // Unique values are matched as strings, so each class lists the field value in text
            // form.
            List<CIMUniqueValue> listUniqueValuesCat1 = new List<CIMUniqueValue>() { new CIMUniqueValue { FieldValues = new[] { "0" } } };
            CIMUniqueValueClass uniqueValueClassCat1 = new CIMUniqueValueClass
            {
                Editable = true,
                Label = "Negligible",
                Patch = PatchShape.Default,
                Symbol = MappingTool.GetDefaultSymbolRef(bIsWater, nAssetType, ColorFactory.Instance.CreateRGBColor(173, 216, 230, 100)),
                Visible = true,
                Values = listUniqueValuesCat1.ToArray()
            };

            List<CIMUniqueValue> listUniqueValuesCat2 = new List<CIMUniqueValue>() { new CIMUniqueValue { FieldValues = new[] { "1" } } };            
            CIMUniqueValueClass uniqueValueClassCat2 = new CIMUniqueValueClass
            {
                Editable = true,
                Label = "Low",
                Patch = PatchShape.Default,
                Symbol = MappingTool.GetDefaultSymbolRef(bIsWater, nAssetType, ColorFactory.Instance.CreateRGBColor(144, 238, 144, 100)),
                Visible = true,
                Values = listUniqueValuesCat2.ToArray()
            };

            List<CIMUniqueValue> listUniqueValuesCat3 = new List<CIMUniqueValue>() { new CIMUniqueValue { FieldValues = new[] { "2" } } };          
            CIMUniqueValueClass uniqueValueClassCat3 = new CIMUniqueValueClass
            {
                Editable = true,
                Label = "Medium",
                Patch = PatchShape.Default,
                Symbol = MappingTool.GetDefaultSymbolRef(bIsWater, nAssetType, ColorFactory.Instance.CreateRGBColor(204, 204, 0, 100)),
                Visible = true,
                Values = listUniqueValuesCat3.ToArray()
            };

			List<CIMUniqueValue> listUniqueValuesCat4 = new List<CIMUniqueValue>() { new CIMUniqueValue { FieldValues = new[] { "3" } } };          
			CIMUniqueValueClass uniqueValueClassCat4 = new CIMUniqueValueClass
			{
				Editable = true,
				Label = "High",
				Patch = PatchShape.Default,
				Symbol = MappingTool.GetDefaultSymbolRef(bIsWater, nAssetType, ColorFactory.Instance.CreateRGBColor(255, 165, 0, 100)),
				Visible = true,
				Values = listUniqueValuesCat4.ToArray()
			};

			List<CIMUniqueValue> listUniqueValuesCat5 = new List<CIMUniqueValue>() { new CIMUniqueValue { FieldValues = new[] { "4" } } };          
            CIMUniqueValueClass uniqueValueClassCat5 = new CIMUniqueValueClass
            {
                Editable = true,
                Label = "Extreme",
                Patch = PatchShape.Default,
                Symbol = MappingTool.GetDefaultSymbolRef(bIsWater, nAssetType, ColorFactory.Instance.CreateRGBColor(255, 127, 80, 100)),
                Visible = true,
                Values = listUniqueValuesCat5.ToArray()
            };

            // The five classes are listed in one group, in level order from Negligible to Extreme.
            List<CIMUniqueValueClass> listUniqueValueClasses = new List<CIMUniqueValueClass>()
            { uniqueValueClassCat1, uniqueValueClassCat2, uniqueValueClassCat3, uniqueValueClassCat4, uniqueValueClassCat5 };

            CIMUniqueValueGroup uvg = new CIMUniqueValueGroup() { Classes = listUniqueValueClasses.ToArray() };
            List<CIMUniqueValueGroup> listUniqueValueGroups = new List<CIMUniqueValueGroup>() { uvg };

            // Values other than "0" to "4" fall to the default symbol under the "all other values"
            // label.
            var uvr = new CIMUniqueValueRenderer()
            {
                UseDefaultSymbol = true,
                DefaultLabel = "all other values",
                DefaultSymbol = MappingTool.GetDefaultSymbolRef(bIsWater, nAssetType),
                Groups = listUniqueValueGroups.ToArray(),
                Fields = new string[] { sField }
            };

            // SetRenderer is a CIM change that ArcGIS Pro requires on its worker thread, which
            // ColorCodeRiskAsync supplies through QueuedTask.Run.
            flyr.SetRenderer(uvr);
        }

        /// <summary>
        /// Writes LOF, COF or the integer risk level into the matching field of every row of the
        /// asset layer, matched by asset ID. Returns false, after showing a message, when registry
        /// info, the layer, the ID field or the target field is missing, or when reading or storing
        /// rows fails.
        /// </summary>
        public static async Task<bool> UpdateRiskDataAsync(List<RiskResult> pRiskResult, int nRiskFld = 0, int nAssetType = -1)
        {
            AssetRegInfo? pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;

            if (nAssetType < 0)
                nAssetType = pAssetReginfo.GetActiveAssetType();
            var pAssetLayer = GetAssetLayer(nAssetType);
            if (pAssetLayer == null) return false;

            try
            {
                // The ID field name comes from the layer mapping for this asset type.
                string sIDField = pAssetReginfo.LayerMappingInfo(nAssetType).IDField;
                var pAssetDefinition = await LayerWrapper.GetDefinition(pAssetLayer);
                RowCursor? pAssetCursor = null;
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);

                // Row reads and writes through the cursor run inside QueuedTask.Run, as ArcGIS Pro
                // requires for geodatabase access.
                return await QueuedTask.Run(() =>
                {
                    int nIDFld = pAssetDefinition.FindField(sIDField);
                    if (nIDFld < 0)
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Could not find asset ID field.", MessageCategory.Error);
                        return false;
                    }

                    // Field choice follows the same nRiskFld codes as ColorCodeRiskAsync: 1 is
                    // LOF, 2 is COF and anything else is Risk.
                    int nRiskLvlFld = -1;
                    string sFieldName = "Risk";
                    if (nRiskFld == 1)
                        sFieldName = "LOF";
                    else if (nRiskFld == 2)
                        sFieldName = "COF";
                    nRiskLvlFld = pAssetDefinition.FindField(sFieldName);
                    if (nRiskLvlFld < 0)
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Could not find " + sFieldName + " field.", MessageCategory.Error);
                        return false;
                    }

                    try
                    {
                        // Every row in the cursor is visited and stored, including rows with no
                        // matching result.
                        while (pAssetCursor.MoveNext())
                        {
                            Row pCurAssetRow = pAssetCursor.Current;
                            string sID = "";
                            if (nIDFld > -1)
                                sID = (string)pCurAssetRow[nIDFld];

                            // The field is reset to 0 before matching, so assets missing from
                            // pRiskResult, or with an empty ID, end up at 0 rather than keeping an
                            // older value.
                            pCurAssetRow[nRiskLvlFld] = 0;
                            if (!string.IsNullOrEmpty(sID))
                            {
                                // Linear search per row, taking the first match when AssetIds
                                // repeat; a row with ID "A1" takes its values from the first
                                // result whose AssetId is "A1".
                                RiskResult? pRiskResult0 = pRiskResult.Where(asset => asset.AssetId == sID).FirstOrDefault();
                                if (pRiskResult0 != null)
                                {
                                    if (nRiskFld == 1)
                                        pCurAssetRow[nRiskLvlFld] = pRiskResult0.LOF;
                                    else if (nRiskFld == 2)
                                        pCurAssetRow[nRiskLvlFld] = pRiskResult0.COF;
                                    else
                                        pCurAssetRow[nRiskLvlFld] = (int)pRiskResult0.RiskLevel;
                                }
                            }
                            // Each row is stored as soon as its value is set.
                            pCurAssetRow.Store();
                        }
                    }
                    catch (Exception exRows)
                    {
                        // A failure partway through the rows shows a message and returns false
                        // without visiting the remaining rows.
                        CyneTra.Application.ServiceModule.ShowMsg("Could not update risk data. " + exRows.Message, MessageCategory.Error);
                        return false;
                    }

                    return true;
                });
            }
            catch (Exception ex)
            {
                // Covers failures before the row loop, such as reading the mapping, the layer
                // definition or the cursor.
                CyneTra.Application.ServiceModule.ShowMsg("Could not update risk field. " + ex.Message, MessageCategory.Error);
                return false;
            }
        }

        /// <summary>
        /// Writes each asset's rehabilitation Action into the layer's RehabPlan field by matching
        /// rows to plans on asset ID. It follows the same steps and failure returns as
        /// UpdateRiskDataAsync.
        /// </summary>
        public static async Task<bool> UpdateRRResultesAsync(List<RehabPlan> pResult, int nAssetType = -1)
        {
            AssetRegInfo? pAssetReginfo = AssetService.GetInstance().AssetRegInfo;
            if (pAssetReginfo == null) return false;

            if (nAssetType < 0)
                nAssetType = pAssetReginfo.GetActiveAssetType();
            var pAssetLayer = GetAssetLayer(nAssetType);
            if (pAssetLayer == null) return false;

            try
            {
                string sIDField = pAssetReginfo.LayerMappingInfo(nAssetType).IDField;
                var pAssetDefinition = await LayerWrapper.GetDefinition(pAssetLayer);
                RowCursor? pAssetCursor = null;
                pAssetCursor = await LayerWrapper.Search(pAssetLayer);

                return await QueuedTask.Run(() =>
                {
                    int nIDFld = pAssetDefinition.FindField(sIDField);
                    if (nIDFld < 0)
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Could not find asset ID field.", MessageCategory.Error);
                        return false;
                    }

                    int nRRPlanFld = -1;
                    nRRPlanFld = pAssetDefinition.FindField("RehabPlan");
                    if (nRRPlanFld < 0)
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Could not find RehabPlan field.", MessageCategory.Error);
                        return false;
                    }

                    try
                    {
                        while (pAssetCursor.MoveNext())
                        {
                            Row pCurAssetRow = pAssetCursor.Current;
                            string sID = "";
                            if (nIDFld > -1)
                                sID = (string)pCurAssetRow[nIDFld];

                            // The field is cleared to null first, so assets without a plan, or
                            // with an empty ID, end up with no action.
                            pCurAssetRow[nRRPlanFld] = null;
                            if (!string.IsNullOrEmpty(sID))
                            {
                                // As in UpdateRiskDataAsync, the first plan with a matching
                                // AssetId wins when IDs repeat.
                                RehabPlan? rrResult0 = pResult.Where(asset => asset.AssetId == sID).FirstOrDefault();
                                if (rrResult0 != null)
                                {
                                    pCurAssetRow[nRRPlanFld] = rrResult0.Action;
                                }
                            }
                            pCurAssetRow.Store();
                        }
                    }
                    catch (Exception exRows)
                    {
                        CyneTra.Application.ServiceModule.ShowMsg("Could not update R&R data. " + exRows.Message, MessageCategory.Error);
                        return false;
                    }

                    return true;
                });
            }
            catch (Exception ex)
            {
                CyneTra.Application.ServiceModule.ShowMsg("Could not update RehabPlan field. " + ex.Message, MessageCategory.Error);
                return false;
            }

        }


    }
}
